/*
 * Animates a label's experience count from one value to another over a set time. SetupCounter
 * stores the range and duration and shows the start value. StartCount enables the component, and
 * Update then raises the shown number each frame until the run completes, shows the end value and
 * disables itself.
 */
using UnityEngine;

/// <summary>
/// バトルリザルトで入手した経験値を増やしていく演出.
/// </summary>
public class BattleResultExpCounter : MonoBehaviour
{
	private int startCount;
	private int endCount;
	private EarthUILabel expLabel;

	private float progressSecond;
	private float currentProgressSec;
	private float progressDelta;

	void Awake()
	{
		enabled = false;	// 基本OFF.
	}

	/// <summary>
	/// カウンターの設定.
	/// </summary>
	public void SetupCounter(EarthUILabel label, int startCount, int endCount, float sec)
	{
		if(label == null)
		{
			return ;
		}
		
		expLabel = label;
		this.startCount = startCount;
		this.endCount = endCount;
		progressSecond = sec;
		currentProgressSec = 0;
		// This is the fraction of the run gained per second. With sec 2, progress grows by 0.5 per
		// second and reaches 1 after two seconds.
		progressDelta = 1.0f / progressSecond;
		
		this.setViewCount(startCount);
	}

	/// <summary>
	/// カウント開始.
	/// </summary>
	public void StartCount()
	{
		if(startCount == endCount)
		{
			return ;
		}
		
		if(expLabel == null)
		{
			return ;
		}
		
		if(enabled)
		{
			return ;
		}
		
		enabled = true;
	}

	/// <summary>
	/// 動作中かどうかを判定します.
	/// </summary>
	public bool isActive()
	{
		return enabled;
	}

	void Update()
	{
		currentProgressSec += progressDelta * Time.deltaTime;
		
		float counter = Mathf.Lerp(startCount, endCount, currentProgressSec);
		// The cast truncates, so a run from 0 to 100 at progress 0.255 shows 25.
		this.setViewCount((int)counter);
		
		if(currentProgressSec < 1)
		{
			return ;
		}
		
		this.setViewCount(endCount);
		enabled = false;
	}

	private void setViewCount(int count)
	{
		if(expLabel == null)
		{
			return ;
		}
		uiUtil.SetLabelText(expLabel, count.ToString());
	}
}
