/*
 * Drives a horizontal bar gauge that shows a value against a maximum split into one or more
 * stacked segments, and can animate from the shown value to a new one. One Init overload must run
 * first: it stores the frame and main bar sprites and derives the full bar width, while optional
 * sub and back bars, labels, a sound effect and callbacks are attached through the other Init
 * methods. SetValue turns the value into a 1-based segment number and a fill fraction, and the old
 * count and percent fields hold the position currently drawn, with -1 meaning none. A coroutine
 * moves the drawing from old toward new once a StartAnimation variant enables motion, and
 * EndAnimation snaps sprites, label and sound to the final state.
 */
using System.Collections;
using UnityEngine;

public class euiGaugeAnimator : euiLayout
{
	/// <summary>
	/// Role a bar sprite currently plays: hidden, the plain fill, or the part marking a decrease or
	/// an increase.
	/// </summary>
	public enum ColorType
	{
		NONE,
		NORMAL,
		MINUS,
		PLUS
	}

	/// <summary>
	/// Returns how far, as a fraction of one segment, the drawn position moves in one frame for the
	/// given speed and frame rate.
	/// </summary>
	public delegate float GaugeCalculateAction(float vel, int frame);

	/// <summary>
	/// Receives the value and maximum whenever the remaining-amount label would be redrawn.
	/// </summary>
	public delegate void UpdateGaugeLabelCB(int now, int max);

	/// <summary>
	/// Transform shifted by the width setter when the frame is resized; stays null when an Init
	/// overload without an offset is used.
	/// </summary>
	protected Transform m_offset;

	protected EarthUISprite m_frame;

	protected EarthUISprite m_frameBack;

	protected EarthUISprite m_frameGloss;

	protected bool isInit;

	protected string m_dispMsgId;

	protected bool m_dispLeft;

	/// <summary>
	/// Frame width in scaled pixels, taken at Init from the sprite width times its x scale.
	/// </summary>
	protected int m_frameW;

	protected int m_frameH;

	/// <summary>
	/// Frame width minus main bar width at Init, so m_frameW - m_gaugeDW is the width of a
	/// completely full bar.
	/// </summary>
	protected int m_gaugeDW;

	protected int m_gaugeDH;

	protected int m_valueNow;

	protected int m_valueMax;

	/// <summary>
	/// Fill fraction of the current segment, 0 to 1, for the target value.
	/// </summary>
	protected float m_nowPercent;

	/// <summary>
	/// 1-based number of the segment the target value falls in.
	/// </summary>
	protected int m_nowCount;

	protected int m_countMax = 1;

	/// <summary>
	/// Fraction and segment currently drawn during animation; -1 marks that no drawn position is
	/// held, which SetValueCaluculate replaces with the target from before the change.
	/// </summary>
	protected float m_oldPercent = -1f;

	protected int m_oldCount = -1;

	protected System.Action m_ColorChangeCallBack;

	/// <summary>
	/// Bar sprites by index: 0 main fill, 1 sub bar marking the change, 2 back bar drawn full under
	/// the current segment.
	/// </summary>
	protected EarthUISprite[] m_gaugeSpr = new EarthUISprite[3];

	protected EarthUILabel[] m_gaugelabel = new EarthUILabel[2];

	/// <summary>
	/// Current role of each of the three bars, read by the color change callback through
	/// GetColorType.
	/// </summary>
	protected ColorType[] m_colorType = new ColorType[3]
	{
		ColorType.NORMAL,
		ColorType.MINUS,
		ColorType.NORMAL
	};

	/// <summary>
	/// Segment number each bar's color stands for, so a callback can tint every layer to match its
	/// segment.
	/// </summary>
	protected int[] m_colorCount = new int[3];

	private string m_animSELabel;

	/// <summary>
	/// Id returned by the sound manager for the animation effect; -1 means none is held.
	/// </summary>
	private int m_playingSoundId = -1;

	private bool m_seResume;

	private float m_sePlayStartTime;

	private float m_seMinimumPlaySESecond = -1f;

	public UpdateGaugeLabelCB m_cbUpdateGaugeLabel;

	/// <summary>
	/// Last value and maximum written to the label, used to skip redrawing text that has not
	/// changed.
	/// </summary>
	protected int oldNOW = -999;

	protected int oldMAX = -999;

	/// <summary>
	/// Sprite depths captured when the animation coroutine starts, restored by EndAnimation; a zero
	/// entry is treated as not captured.
	/// </summary>
	private int[] gaugeDepth = new int[3];

	/// <summary>
	/// Speed handed to m_GaugeCalculateAction; with the default step at 30 target frames per
	/// second, 0.9 moves 0.03 of a segment per frame.
	/// </summary>
	private float GaugeMoveSpeed = 0.9f;

	private GaugeCalculateAction m_GaugeCalculateAction;

	/// <summary>
	/// Callback run once by the next EndAnimation, then cleared.
	/// </summary>
	private System.Action onOneShotAnimationEndAction;

	private IEnumerator m_GaugeAnimationCor;

	/// <summary>
	/// Set by the StartAnimation variants; until then the coroutine redraws the old position
	/// without moving it.
	/// </summary>
	private bool isPlayAnim;

	protected EarthUISprite m_frameFlash;

	public int GetValue()
	{
		return m_valueNow;
	}

	public int GetValueMax()
	{
		return m_valueMax;
	}

	public int GetCount()
	{
		// Returns the number of segments, not the current segment.
		return m_countMax;
	}

	public ColorType GetColorType(int gaugeNumber = 0)
	{
		if (gaugeNumber >= 0 && gaugeNumber < 3)
		{
			return m_colorType[gaugeNumber];
		}
		return ColorType.NONE;
	}

	public int GetColorCount(int gaugeNumber = 0)
	{
		if (gaugeNumber >= 0 && gaugeNumber < 3)
		{
			return m_colorCount[gaugeNumber];
		}
		return 0;
	}

	/// <summary>
	/// Does nothing, leaving isInit false, unless both the main bar and the frame are given; every
	/// animation start then just calls EndAnimation.
	/// </summary>
	public void Init(Transform gaugeOffset, EarthUISprite mainGauge, EarthUISprite gaugeFrame, EarthUISprite gaugeFrameBack = null, EarthUISprite gaugeFrameGloss = null)
	{
		if (!(mainGauge == null) && !(gaugeFrame == null))
		{
			m_offset = gaugeOffset;
			m_gaugeSpr[0] = mainGauge;
			m_frame = gaugeFrame;
			m_frameBack = gaugeFrameBack;
			m_frameGloss = gaugeFrameGloss;
			m_frameW = FloatToInt((float)gaugeFrame.width * gaugeFrame.transform.localScale.x);
			m_frameH = FloatToInt((float)gaugeFrame.height * gaugeFrame.transform.localScale.y);
			// Example: a frame 200 wide and a main bar 190 wide give 10, so a full bar is 190.
			m_gaugeDW = (0 - FloatToInt((float)mainGauge.width * mainGauge.transform.localScale.x)) + m_frameW;
			m_gaugeDH = (0 - FloatToInt((float)mainGauge.height * mainGauge.transform.localScale.y)) + m_frameH;
			// Passing null installs the default per-frame step.
			RegisterGaugeCalculateAction(null);
			isInit = true;
		}
	}

	/// <summary>
	/// Resolves each sprite by path under trans and the offset through FindChild, then defers to
	/// the sprite overload.
	/// </summary>
	public void Init(Transform trans, string pathOffset, string pathGauge, string pathFrame, string pathBack, string pathGloss)
	{
		if (!(trans == null))
		{
			EarthUISprite mainGauge = uiUtil.FindComponent<EarthUISprite>(trans, pathGauge);
			EarthUISprite gaugeFrame = uiUtil.FindComponent<EarthUISprite>(trans, pathFrame);
			EarthUISprite gaugeFrameBack = uiUtil.FindComponent<EarthUISprite>(trans, pathBack);
			EarthUISprite gaugeFrameGloss = uiUtil.FindComponent<EarthUISprite>(trans, pathGloss);
			Init(trans.FindChild(pathOffset), mainGauge, gaugeFrame, gaugeFrameBack, gaugeFrameGloss);
		}
	}

	public void Init(EarthUISprite mainGauge, EarthUISprite gaugeFrame)
	{
		Init(null, mainGauge, gaugeFrame);
	}

	/// <summary>
	/// Uses no offset transform, so resizing through the width setter moves nothing.
	/// </summary>
	public void Init(Transform trans, string pathGauge, string pathFrame)
	{
		if (!(trans == null))
		{
			EarthUISprite mainGauge = uiUtil.FindComponent<EarthUISprite>(trans, pathGauge);
			EarthUISprite gaugeFrame = uiUtil.FindComponent<EarthUISprite>(trans, pathFrame);
			Init(null, mainGauge, gaugeFrame);
		}
	}

	public void InitSubGauge(EarthUISprite subGauge)
	{
		m_gaugeSpr[1] = subGauge;
	}

	public void InitBackGauge(EarthUISprite backGauge = null)
	{
		m_gaugeSpr[2] = backGauge;
	}

	public void InitColorChangeCallBack(System.Action ColorChangeCallBack)
	{
		m_ColorChangeCallBack = ColorChangeCallBack;
	}

	/// <summary>
	/// With dispDenominator the label is filled through the "SYS_NUM_2" message with the value and
	/// maximum inserted; otherwise only the number is shown.
	/// </summary>
	public void InitLabel(EarthUILabel label1, bool dispDenominator)
	{
		m_gaugelabel[0] = label1;
		m_dispMsgId = (dispDenominator ? "SYS_NUM_2" : null);
	}

	public void InitLabel(Transform trans, string path, bool dispDenominator)
	{
		if (trans != null)
		{
			InitLabel(uiUtil.FindComponent<EarthUILabel>(trans, path), dispDenominator);
		}
	}

	/// <summary>
	/// With a second label, UpdateLabel writes the value and the maximum as plain numbers into the
	/// two labels.
	/// </summary>
	public void InitLabel(EarthUILabel label1, EarthUILabel label2)
	{
		m_gaugelabel[0] = label1;
		m_gaugelabel[1] = label2;
		m_dispMsgId = "SYS_NUM_2";
	}

	public void InitLabel(EarthUILabel label1, string msgId)
	{
		m_gaugelabel[0] = label1;
		m_dispMsgId = msgId;
	}

	public void InitLabel(Transform trans, string path, string msgId)
	{
		if (!(trans != null))
		{
			return;
		}
		// An empty path takes the label component from trans itself.
		if (string.IsNullOrEmpty(path))
		{
			InitLabel(trans.GetComponent<EarthUILabel>(), msgId);
		}
		else
		{
			InitLabel(uiUtil.FindComponent<EarthUILabel>(trans, path), msgId);
		}
	}

	/// <summary>
	/// Switches the label to showing maximum minus value; the callback is called with the value and
	/// maximum whenever that text would change.
	/// </summary>
	public void InitLabelLeft(EarthUILabel label1, UpdateGaugeLabelCB cbUpdateGaugeLabel = null)
	{
		m_gaugelabel[0] = label1;
		m_dispLeft = true;
		m_cbUpdateGaugeLabel = cbUpdateGaugeLabel;
	}

	public void InitLabelLeft(Transform trans, string path, UpdateGaugeLabelCB cbUpdateGaugeLabel = null)
	{
		if (trans != null)
		{
			InitLabelLeft(uiUtil.FindComponent<EarthUILabel>(trans, path), cbUpdateGaugeLabel);
		}
	}

	/// <summary>
	/// With resume, the effect is paused at the end of an animation and resumed at the next start
	/// instead of being restarted; this clears any minimum play time set earlier, so
	/// InitMinimumPlaySESeconds must come after it.
	/// </summary>
	public void InitSELabel(string label, bool resume = false)
	{
		m_animSELabel = label;
		m_seResume = resume;
		m_seMinimumPlaySESecond = -1f;
	}

	public void InitMinimumPlaySESeconds(float minimumPlaySESecond)
	{
		m_seMinimumPlaySESecond = minimumPlaySESecond;
	}

	public void ResetSE()
	{
		SingletonMonoBehaviour<SoundMng>.instance.Stop(m_playingSoundId);
		m_playingSoundId = -1;
	}

	/// <summary>
	/// Sets the target value, and optionally the maximum and segment count, where -1 keeps the
	/// current one and a count of 0 is treated as 1.
	/// </summary>
	public void SetValue(int valueNow, bool animation = false, int valueMax = -1, int countMax = -1)
	{
		if (m_GaugeAnimationCor == null)
		{
			isPlayAnim = false;
		}
		if (animation)
		{
			// With animation, nothing is recomputed when this test finds no difference; otherwise
			// the coroutine is started, or left running, and picks up the new target on its next
			// frame.
			if (m_valueNow != valueNow || (valueMax != -1 && m_countMax != countMax) || (countMax != -1 && m_valueMax != valueMax))
			{
				onOneShotAnimationEndAction = null;
				SetValueCaluculate(valueNow, valueMax, countMax);
				StartGaugeAnimationCor();
			}
		}
		else
		{
			// Without animation, any pending one-shot callback is dropped before EndAnimation
			// snaps the display to the new value.
			onOneShotAnimationEndAction = null;
			SetValueCaluculate(valueNow, valueMax, countMax);
			EndAnimation();
		}
	}

	/// <summary>
	/// Enables motion at the default speed; the callback runs when the animation ends.
	/// </summary>
	public void StartAnimation(System.Action onOneShotAnimationEndAction = null)
	{
		this.onOneShotAnimationEndAction = onOneShotAnimationEndAction;
		if (!isInit)
		{
			EndAnimation();
			return;
		}
		GaugeMoveSpeed = 0.9f;
		isPlayAnim = true;
		OnStartAnimation();
	}

	public void StartAnimationSpeed(float speed, System.Action onOneShotAnimationEndAction = null)
	{
		this.onOneShotAnimationEndAction = onOneShotAnimationEndAction;
		if (!isInit)
		{
			EndAnimation();
		}
		else if (speed <= 0f)
		{
			EndAnimation();
		}
		else
		{
			GaugeMoveSpeed = speed;
			isPlayAnim = true;
			OnStartAnimation();
		}
	}

	/// <summary>
	/// Picks the speed that covers the distance in the given time. Example: target segment 2 at 0.5
	/// and drawn segment 3 at 0.25 give a distance of 0.75 segments; with time 0.5 the speed is
	/// 1.5.
	/// </summary>
	public void StartAnimationTime(float time, System.Action onOneShotAnimationEndAction = null)
	{
		this.onOneShotAnimationEndAction = onOneShotAnimationEndAction;
		if (!isInit)
		{
			EndAnimation();
			return;
		}
		float distance = (float)m_nowCount + m_nowPercent - ((float)m_oldCount + m_oldPercent);
		if (time <= 0f)
		{
			EndAnimation();
			return;
		}
		GaugeMoveSpeed = Mathf.Abs(distance) / time;
		isPlayAnim = true;
		OnStartAnimation();
	}

	public void StartAnimationSpeed_MaxTime(float speed, float timeMax, System.Action onOneShotAnimationEndAction = null)
	{
		this.onOneShotAnimationEndAction = onOneShotAnimationEndAction;
		if (!isInit)
		{
			EndAnimation();
			return;
		}
		// Distance in segments between target and drawn position; only its size is used.
		float distance = (float)m_nowCount + m_nowPercent - ((float)m_oldCount + m_oldPercent);
		if (speed <= 0f)
		{
			EndAnimation();
		}
		else if (timeMax <= 0f)
		{
			EndAnimation();
		}
		else
		{
			// Example: a distance of 2 at speed 0.9 needs about 2.2, more than a timeMax of 1, so
			// the speed is raised to 2.
			if (Mathf.Abs(distance) / speed > timeMax)
			{
				GaugeMoveSpeed = Mathf.Abs(distance) / timeMax;
			}
			else
			{
				GaugeMoveSpeed = speed;
			}
			isPlayAnim = true;
			OnStartAnimation();
		}
	}

	public bool IsAnimation()
	{
		// True only while the coroutine exists and motion has been enabled.
		if (m_GaugeAnimationCor == null)
		{
			return false;
		}
		return isPlayAnim;
	}

	private void OnStartAnimation()
	{
		if (!string.IsNullOrEmpty(m_animSELabel))
		{
			// In resume mode a sound id that is still valid is resumed; otherwise a held sound is
			// stopped before a new one is played.
			if (m_seResume && SingletonMonoBehaviour<SoundMng>.instance.IsValidId(m_playingSoundId))
			{
				SingletonMonoBehaviour<SoundMng>.instance.Resume(m_playingSoundId);
			}
			else
			{
				if (m_playingSoundId >= 0)
				{
					SingletonMonoBehaviour<SoundMng>.instance.Stop(m_playingSoundId);
					m_playingSoundId = -1;
				}
				m_playingSoundId = SingletonMonoBehaviour<SoundMng>.instance.PlaySE(m_animSELabel);
			}
			// Start time is kept so EndAnimation can honor the minimum play time.
			m_sePlayStartTime = Time.realtimeSinceStartup;
		}
	}

	/// <summary>
	/// Snaps to the target, stops the coroutine, fires the one-shot callback and ends or pauses the
	/// sound; it is also how SetValue without animation and a failed start apply the value.
	/// </summary>
	public void EndAnimation()
	{
		m_oldPercent = -1f;
		m_oldCount = -1;
		isPlayAnim = false;
		if (isInit)
		{
			for (int i = 0; i < 3; i++)
			{
				if (m_gaugeSpr[i] != null && gaugeDepth[i] != 0)
				{
					m_gaugeSpr[i].depth = gaugeDepth[i];
				}
			}
			// Same formula as GetPercentWidth: floor of full width times fraction, at least 1
			// pixel when the fraction is above 0.
			int gaugeWidth = ((!(0f < m_nowPercent)) ? 0 : Mathf.Max(1, Mathf.FloorToInt((float)(m_frameW - m_gaugeDW) * m_nowPercent)));
			if (m_gaugeSpr[0] != null)
			{
				SetWidth(m_gaugeSpr[0], gaugeWidth);
			}
			if (m_gaugeSpr[1] != null)
			{
				SetWidth(m_gaugeSpr[1], gaugeWidth);
			}
			if (m_gaugeSpr[2] != null)
			{
				// The back bar is always set to full width; SetActiveAllGauge then decides whether
				// it shows.
				SetWidth(m_gaugeSpr[2], Mathf.FloorToInt((float)(m_frameW - m_gaugeDW) * 1f));
			}
			m_colorCount[0] = m_nowCount;
			m_colorCount[1] = m_nowCount;
			// The back bar stands for the segment below the current one.
			m_colorCount[2] = m_nowCount - 1;
			UpdateLabel();
			SetActiveAllGauge();
		}
		if (m_GaugeAnimationCor != null)
		{
			CoroutineMng.Stop(m_GaugeAnimationCor);
			m_GaugeAnimationCor = null;
		}
		// The callback is cleared before it runs, so it runs once even if it starts a new
		// animation.
		if (this.onOneShotAnimationEndAction != null)
		{
			System.Action action = this.onOneShotAnimationEndAction;
			this.onOneShotAnimationEndAction = null;
			action();
		}
		if (!SingletonMonoBehaviour<SoundMng>.instance.IsValidId(m_playingSoundId))
		{
			return;
		}
		// In resume mode the sound is paused, not stopped, so the next start can continue it.
		if (m_seResume)
		{
			SingletonMonoBehaviour<SoundMng>.instance.Pause(m_playingSoundId);
		}
		else if (m_seMinimumPlaySESecond > 0f && Time.realtimeSinceStartup - m_sePlayStartTime < m_seMinimumPlaySESecond)
		{
			CoroutineMng.Start(DoExtendPlaySE());
		}
		else
		{
			SingletonMonoBehaviour<SoundMng>.instance.Stop(m_playingSoundId);
			m_playingSoundId = -1;
		}
	}

	private IEnumerator DoExtendPlaySE()
	{
		while (Time.realtimeSinceStartup - m_sePlayStartTime < m_seMinimumPlaySESecond)
		{
			yield return null;
		}
		if (m_playingSoundId >= 0)
		{
			SingletonMonoBehaviour<SoundMng>.instance.Stop(m_playingSoundId);
			m_playingSoundId = -1;
		}
	}

	private int FloatToInt(float f)
	{
		return Mathf.RoundToInt(f);
	}

	public bool IsNoChange(int valueNow, int valueMax)
	{
		if (valueNow == m_valueNow)
		{
			return valueMax == m_valueMax;
		}
		return false;
	}

	/// <summary>
	/// Order matters: the maximum is changed first so the drawn position is re-expressed under it,
	/// the drawn position is then seeded from the target as it was before this call when none is
	/// held, and only then the new target is computed.
	/// </summary>
	private void SetValueCaluculate(int valueNow, int valueMax, int countMax)
	{
		if (countMax == 0)
		{
			countMax = 1;
		}
		m_valueNow = valueNow;
		if ((valueMax != -1 && m_countMax != countMax) || (countMax != -1 && m_valueMax != valueMax))
		{
			ChangeMaxValue(valueMax, countMax);
		}
		if (m_oldPercent == -1f)
		{
			m_oldPercent = m_nowPercent;
		}
		if (m_oldCount == -1)
		{
			m_oldCount = m_nowCount;
		}
		SetPercentAndCount();
	}

	/// <summary>
	/// Derives the 1-based segment and fill fraction from value, maximum and count. Example with
	/// maximum 300 and 3 segments, so each is 100: 250 gives segment 3 at 0.5; 200 gives remainder
	/// 0, so segment 3 becomes segment 2 at 1; 50 gives segment 1 at 0.5.
	/// </summary>
	private void SetPercentAndCount()
	{
		int segmentSize = 0;
		if (m_valueMax > 0 && m_countMax > 0)
		{
			segmentSize = m_valueMax / m_countMax;
			if (m_valueNow > segmentSize)
			{
				m_nowCount = m_valueNow / segmentSize + 1;
			}
			else
			{
				m_nowCount = 1;
			}
			m_nowPercent = (float)(m_valueNow % segmentSize) / (float)segmentSize;
			// An exact segment boundary is drawn as the lower segment full rather than the next
			// segment empty; for 100 this gives count 0, which the check below raises to 1.
			if (m_nowPercent == 0f && m_valueNow >= 0)
			{
				m_nowPercent = 1f;
				m_nowCount--;
			}
			// Values at or above the maximum are clamped to it, and values at or below 0 to an
			// empty first segment.
			if (m_valueNow >= m_valueMax)
			{
				m_nowPercent = 1f;
				m_nowCount = m_countMax;
				m_valueNow = m_valueMax;
			}
			if (m_nowCount > m_countMax)
			{
				m_nowCount = m_countMax;
			}
			if (m_valueNow <= 0)
			{
				m_nowPercent = 0f;
				m_nowCount = 1;
				m_valueNow = 0;
			}
			if (m_nowCount < 1)
			{
				m_nowCount = 1;
			}
		}
		else
		{
			m_nowCount = 1;
			m_nowPercent = 0f;
		}
	}

	/// <summary>
	/// Keeps the drawn position at the same absolute value when the maximum or segment count
	/// changes, so an animation continues from what is on screen.
	/// </summary>
	private void ChangeMaxValue(int valueMax = -1, int countMax = -1)
	{
		if ((valueMax == -1 || m_valueMax == valueMax) && (countMax == -1 || m_countMax == countMax))
		{
			return;
		}
		int segmentSize = 0;
		int shownValue = 0;
		if (m_valueMax > 0 && m_countMax > 0)
		{
			segmentSize = m_valueMax / m_countMax;
			int shownCount = m_oldCount;
			if (shownCount < 0)
			{
				shownCount = m_nowCount;
			}
			float shownPercent = m_oldPercent;
			if (shownPercent < 0f)
			{
				shownPercent = m_nowPercent;
			}
			// Absolute value currently on screen under the old segment size, using the drawn
			// position or the target when none is drawn. Example: segment 100, drawn segment 2 at
			// 0.5 gives 150.
			shownValue = segmentSize * (shownCount - 1) + (int)((float)segmentSize * shownPercent);
		}
		if (valueMax != -1 && m_valueMax != valueMax)
		{
			m_valueMax = valueMax;
			if (m_valueNow > m_valueMax)
			{
				m_valueNow = m_valueMax;
			}
		}
		if (countMax != -1 && m_countMax != countMax)
		{
			m_countMax = countMax;
			if (m_nowCount > m_countMax)
			{
				m_nowCount = m_countMax;
			}
		}
		segmentSize = 0;
		if (m_valueMax > 0 && m_countMax > 0)
		{
			segmentSize = m_valueMax / m_countMax;
			if (m_oldCount != -1)
			{
				if (m_valueNow > segmentSize)
				{
					m_oldCount = shownValue / segmentSize + 1;
				}
				else
				{
					m_oldCount = 1;
				}
			}
			if (m_oldPercent != -1f)
			{
				// Example: 150 under a new segment size of 200 becomes a fraction of 0.75.
				m_oldPercent = (float)(shownValue % segmentSize) / (float)segmentSize;
			}
			if (m_oldPercent == 0f && shownValue >= 0)
			{
				m_oldPercent = 1f;
				m_oldCount--;
			}
			if (m_valueNow >= m_valueMax)
			{
				m_oldPercent = 1f;
				m_oldCount = m_countMax;
				shownValue = m_valueMax;
			}
			if (m_nowCount > m_countMax)
			{
				m_nowCount = m_countMax;
			}
			if (shownValue <= 0)
			{
				m_oldPercent = 0f;
				m_oldCount = 1;
				shownValue = 0;
			}
			if (m_oldCount < 1)
			{
				m_oldCount = 1;
			}
		}
		else
		{
			m_oldCount = 1;
			m_oldPercent = 0f;
		}
	}

	/// <summary>
	/// Resizing moves the offset by half the change, for example 20 wider moves it 10 to the left,
	/// then resizes the frame, back, gloss and all bars; the gloss and bars use the width minus
	/// m_gaugeDW.
	/// </summary>
	public int width
	{
		get
		{
			return m_frameW;
		}
		set
		{
			if (!isInit || m_frameW == value)
			{
				return;
			}
			if (m_offset != null)
			{
				Vector3 localPosition = m_offset.localPosition;
				localPosition.x -= (float)(value - m_frameW) / 2f;
				m_offset.localPosition = localPosition;
			}
			m_frameW = value;
			if (!isInit)
			{
				return;
			}
			if (m_frame != null)
			{
				SetWidth(m_frame, m_frameW);
			}
			if (m_frameBack != null)
			{
				SetWidth(m_frameBack, m_frameW);
			}
			if (m_frameGloss != null)
			{
				SetWidth(m_frameGloss, m_frameW - m_gaugeDW);
			}
			int percentWidth = GetPercentWidth();
			for (int i = 0; i < 3; i++)
			{
				if (m_gaugeSpr[i] != null)
				{
					SetWidth(m_gaugeSpr[i], percentWidth);
				}
			}
		}
	}

	/// <summary>
	/// w is in scaled pixels, so it is divided by the x scale: 95 at scale 0.5 sets a sprite width
	/// of 190. A zero scale gives width 0, and with autoActiveChange the sprite is hidden when w is
	/// 0.
	/// </summary>
	private void SetWidth(EarthUISprite spr, int w, bool autoActiveChange = true)
	{
		if (spr != null)
		{
			spr.width = ((spr.transform.localScale.x != 0f) ? FloatToInt((float)w / spr.transform.localScale.x) : 0);
			if (autoActiveChange)
			{
				uiUtil.SetActive(spr.gameObject, 0 < w);
			}
		}
	}

	private int GetPercentWidth()
	{
		return (!(0f < m_nowPercent)) ? 0 : Mathf.Max(1, Mathf.FloorToInt((float)(m_frameW - m_gaugeDW) * m_nowPercent));
	}

	private void UpdateLabel()
	{
		if (m_dispLeft)
		{
			UpdateLabelLeft();
			return;
		}
		if (m_gaugelabel[0] == null)
		{
			return;
		}
		int valueMax = m_valueMax;
		int valueNow = m_valueNow;
		// While animating, the label follows the drawn position rather than the target, so the
		// number counts up or down with the bar. Example: segment 100, drawn segment 2 at 0.37
		// shows 137.
		if (m_GaugeAnimationCor != null && m_oldCount != -1 && m_oldPercent != -1f)
		{
			int segmentSize = m_valueMax / m_countMax;
			valueNow = segmentSize * (m_oldCount - 1) + (int)((float)segmentSize * m_oldPercent);
		}
		if (oldNOW != valueNow || oldMAX != valueMax)
		{
			oldNOW = valueNow;
			oldMAX = valueMax;
			if (m_gaugelabel[1] == null)
			{
				if (string.IsNullOrEmpty(m_dispMsgId))
				{
					uiUtil.SetLabelNum(m_gaugelabel[0], valueNow);
					return;
				}
				SingletonMonoBehaviour<msgMng>.instance.InsertMsg("num", valueNow);
				SingletonMonoBehaviour<msgMng>.instance.InsertMsg("max", valueMax);
				uiUtil.SetLabelMsg(m_gaugelabel[0], m_dispMsgId);
			}
			else
			{
				uiUtil.SetLabelNum(m_gaugelabel[0], valueNow);
				uiUtil.SetLabelNum(m_gaugelabel[1], valueMax);
			}
		}
	}

	private void UpdateLabelLeft()
	{
		if (m_gaugelabel[0] == null)
		{
			return;
		}
		int valueMax = m_valueMax;
		int valueNow = m_valueNow;
		if (m_GaugeAnimationCor != null && m_oldCount != -1 && m_oldPercent != -1f)
		{
			int segmentSize = m_valueMax / m_countMax;
			// Unlike UpdateLabel, this rounds the fraction part instead of truncating it.
			valueNow = segmentSize * (m_oldCount - 1) + (int)Mathf.Round((float)segmentSize * m_oldPercent);
		}
		if (oldNOW == valueNow && oldMAX == valueMax)
		{
			return;
		}
		oldNOW = valueNow;
		oldMAX = valueMax;
		// The label shows what is still missing to the maximum.
		int leftValue = valueMax - valueNow;
		if (m_cbUpdateGaugeLabel != null)
		{
			m_cbUpdateGaugeLabel(valueNow, valueMax);
		}
		if (m_gaugelabel[1] == null)
		{
			uiUtil.SetLabelNum(m_gaugelabel[0], leftValue);
		}
	}

	public void RegisterGaugeCalculateAction(GaugeCalculateAction action)
	{
		if (action == null)
		{
			m_GaugeCalculateAction = DefaultGaugeCalculateAction;
		}
		else
		{
			m_GaugeCalculateAction = action;
		}
	}

	/// <summary>
	/// Converts a per-second speed into a per-frame step by dividing by the frame rate.
	/// </summary>
	private float DefaultGaugeCalculateAction(float force, int frameRate)
	{
		return force / (float)frameRate;
	}

	private void SetActiveGauge(int gaugeNumber, bool active)
	{
		if (!(m_gaugeSpr[gaugeNumber] == null) && m_gaugeSpr[gaugeNumber].gameObject.activeSelf != active)
		{
			uiUtil.SetActive(m_gaugeSpr[gaugeNumber].gameObject, active);
		}
	}

	/// <summary>
	/// Sets visibility and role of each bar for a still display. When called from EndAnimation the
	/// old fields are already -1, so a visible sub bar is tagged PLUS there, and the back bar shows
	/// only above the first segment.
	/// </summary>
	private void SetActiveAllGauge()
	{
		int gaugeNumber = 0;
		if (m_gaugeSpr[gaugeNumber] != null)
		{
			if (m_nowPercent == 0f && (m_gaugeSpr[1] != null || !(m_oldPercent > 0f) || m_colorType[1] != ColorType.MINUS))
			{
				SetActiveGauge(gaugeNumber, false);
				m_colorType[gaugeNumber] = ColorType.NONE;
			}
			else
			{
				SetActiveGauge(gaugeNumber, true);
				m_colorType[gaugeNumber] = ColorType.NORMAL;
			}
		}
		gaugeNumber = 1;
		if (m_gaugeSpr[gaugeNumber] != null)
		{
			if (m_nowPercent == 0f)
			{
				SetActiveGauge(gaugeNumber, false);
				m_colorType[gaugeNumber] = ColorType.NONE;
			}
			else if (m_nowCount < m_oldCount || (m_nowPercent < m_oldPercent && m_nowCount == m_oldCount))
			{
				SetActiveGauge(gaugeNumber, true);
				m_colorType[gaugeNumber] = ColorType.MINUS;
			}
			else
			{
				SetActiveGauge(gaugeNumber, true);
				m_colorType[gaugeNumber] = ColorType.PLUS;
			}
		}
		gaugeNumber = 2;
		if (m_gaugeSpr[gaugeNumber] != null)
		{
			if (m_nowCount <= 1)
			{
				SetActiveGauge(gaugeNumber, false);
				m_colorType[gaugeNumber] = ColorType.NONE;
			}
			else
			{
				SetActiveGauge(gaugeNumber, true);
				m_colorType[gaugeNumber] = ColorType.NORMAL;
			}
		}
		if (m_ColorChangeCallBack != null)
		{
			m_ColorChangeCallBack();
		}
	}

	/// <summary>
	/// When the coroutine is already running, it is left as is and reads the updated target on its
	/// next frame.
	/// </summary>
	private void StartGaugeAnimationCor()
	{
		if (!isInit)
		{
			EndAnimation();
		}
		else if (m_GaugeAnimationCor == null)
		{
			m_GaugeAnimationCor = GaugeAnimation();
			CoroutineMng.Start(m_GaugeAnimationCor);
		}
	}

	/// <summary>
	/// Waits for the end of the current frame, captures sprite depths, then each frame clamps both
	/// positions to valid ranges and draws a decrease or an increase step until the drawn position
	/// reaches the target while motion is enabled.
	/// </summary>
	private IEnumerator GaugeAnimation()
	{
		if (isInit)
		{
			yield return new WaitForEndOfFrame();
		}
		for (int i = 0; i < 3; i++)
		{
			if (m_gaugeSpr[i] != null)
			{
				gaugeDepth[i] = m_gaugeSpr[i].depth;
			}
		}
		while (true)
		{
			if (m_countMax < 1)
			{
				m_countMax = 1;
			}
			if (m_nowCount > m_countMax)
			{
				m_nowCount = m_countMax;
			}
			if (m_nowCount < 1)
			{
				m_nowCount = 1;
			}
			if ((double)m_nowPercent > 1.0)
			{
				m_nowPercent = 1f;
			}
			if (m_oldCount > m_countMax)
			{
				m_oldCount = m_countMax;
			}
			if (m_oldCount < 1)
			{
				m_oldCount = 1;
			}
			if (m_oldPercent > 1f)
			{
				m_oldPercent = 1f;
			}
			// Before a StartAnimation call the loop keeps running without ending, holding the
			// drawn position still.
			if (m_nowPercent == m_oldPercent && m_nowCount == m_oldCount)
			{
				if (isPlayAnim)
				{
					break;
				}
			}
			else if (m_nowCount < m_oldCount || (m_nowPercent < m_oldPercent && m_nowCount == m_oldCount))
			{
				AnimationMinus();
			}
			else
			{
				AnimationPlus();
			}
			if (m_nowPercent == m_oldPercent && m_nowCount == m_oldCount && isPlayAnim)
			{
				break;
			}
			// A missing or inactive frame ends the animation at once.
			if (m_frame == null)
			{
				EndAnimation();
			}
			else if (!m_frame.gameObject.activeSelf)
			{
				EndAnimation();
			}
			yield return 0;
		}
		EndAnimation();
	}

	/// <summary>
	/// Shows the back bar at full width whenever either the target or drawn segment is above 1,
	/// writes the three widths, sets each bar visible according to its role and refreshes the label
	/// and the color callback.
	/// </summary>
	private void AnimationCommon(int[] w)
	{
		if (1 < m_nowCount || 1 < m_oldCount)
		{
			w[2] = Mathf.FloorToInt((float)(m_frameW - m_gaugeDW) * 1f);
		}
		else
		{
			m_colorType[2] = ColorType.NONE;
		}
		for (int i = 0; i < 3; i++)
		{
			if (i == 0 && m_gaugeSpr[i] != null)
			{
				// The main bar's visibility comes from its role, not from its width.
				SetWidth(m_gaugeSpr[i], w[i], autoActiveChange: false);
			}
			else if (m_gaugeSpr[i] != null)
			{
				SetWidth(m_gaugeSpr[i], w[i]);
			}
			if (m_gaugeSpr[i] != null)
			{
				SetActiveGauge(i, (m_colorType[i] == ColorType.NONE) ? false : true);
			}
		}
		UpdateLabel();
		if (m_ColorChangeCallBack != null)
		{
			m_ColorChangeCallBack();
		}
	}

	/// <summary>
	/// Draws a decrease: the main bar shows the target fill while the sub bar, tagged MINUS, shows
	/// the drawn fill being eaten away. When the drawn position is one segment above the target,
	/// the sub bar is raised over the main bar so the draining part stays visible.
	/// </summary>
	private void AnimationMinus()
	{
		m_colorType[0] = ColorType.NORMAL;
		m_colorType[1] = ColorType.MINUS;
		m_colorType[2] = ColorType.NORMAL;
		m_colorCount[0] = m_oldCount;
		m_colorCount[1] = m_oldCount;
		m_colorCount[2] = m_oldCount - 1;
		int[] widths = new int[3];
		widths[0] = ((!(0f < m_nowPercent)) ? 0 : Mathf.Max(1, Mathf.FloorToInt((float)(m_frameW - m_gaugeDW) * m_nowPercent)));
		widths[1] = ((!(0f < m_oldPercent)) ? 0 : Mathf.Max(1, Mathf.FloorToInt((float)(m_frameW - m_gaugeDW) * m_oldPercent)));
		if (m_nowCount < m_oldCount)
		{
			if (m_nowCount == m_oldCount - 1)
			{
				if (m_gaugeSpr[1] != null)
				{
					m_gaugeSpr[1].depth = gaugeDepth[0] + 1;
				}
				m_colorCount[0] = m_oldCount - 1;
			}
			else
			{
				if (m_gaugeSpr[1] != null)
				{
					m_gaugeSpr[1].depth = gaugeDepth[1];
				}
				if (m_gaugeSpr[1] != null || !(m_oldPercent > 0f) || m_colorType[1] != ColorType.MINUS)
				{
					m_colorType[0] = ColorType.NONE;
				}
			}
			m_colorType[2] = ColorType.MINUS;
			m_colorCount[2] = m_oldCount - 1;
		}
		else if (m_gaugeSpr[1] != null)
		{
			m_gaugeSpr[1].depth = gaugeDepth[1];
		}
		if (m_nowCount == m_oldCount && m_nowPercent == 0f)
		{
			if (m_gaugeSpr[1] != null || !(m_oldPercent > 0f) || m_colorType[1] != ColorType.MINUS)
			{
				m_colorType[0] = ColorType.NONE;
			}
		}
		// The step moves the drawn position; when it crosses into a lower segment, the sub bar is
		// drawn full for that frame.
		if (isPlayAnim && GaugeMove_Minus())
		{
			widths[1] = Mathf.FloorToInt((float)(m_frameW - m_gaugeDW) * 1f);
			m_colorCount[1] = m_oldCount;
			if (m_nowCount == m_oldCount)
			{
				m_colorCount[0] = m_nowCount;
				if (m_gaugeSpr[1] != null)
				{
					m_gaugeSpr[1].depth = gaugeDepth[1];
				}
				if (m_nowCount > 0)
				{
					m_colorCount[2] = m_nowCount - 1;
				}
			}
		}
		// Without a sub bar, the main bar itself shows the drawn, shrinking fill.
		if (m_gaugeSpr[1] == null)
		{
			widths[0] = widths[1];
		}
		AnimationCommon(widths);
	}

	/// <summary>
	/// Subtracts one step from the drawn fraction; going below 0 moves to the previous segment at
	/// 1, or stops at segment 1 empty. Returns true only when a segment was crossed and the target
	/// has not been reached; reaching or passing the target snaps onto it.
	/// </summary>
	private bool GaugeMove_Minus()
	{
		bool result = false;
		m_oldPercent -= m_GaugeCalculateAction(GaugeMoveSpeed, Application.targetFrameRate);
		if (m_oldPercent < 0f)
		{
			m_oldCount--;
			if (m_oldCount < 1)
			{
				m_oldPercent = 0f;
				m_oldCount = 1;
			}
			else
			{
				m_oldPercent = 1f;
			}
			result = true;
		}
		if (m_oldPercent <= m_nowPercent && m_oldCount <= m_nowCount)
		{
			m_oldPercent = m_nowPercent;
			m_oldCount = m_nowCount;
			result = false;
		}
		return result;
	}

	/// <summary>
	/// Draws an increase: the main bar holds the drawn fill while the sub bar, tagged PLUS, shows
	/// the target fill ahead of it; when the target is in a higher segment, the sub bar is raised
	/// over the main bar.
	/// </summary>
	private void AnimationPlus()
	{
		m_colorType[0] = ColorType.NORMAL;
		m_colorType[1] = ColorType.PLUS;
		m_colorType[2] = ColorType.NORMAL;
		m_colorCount[0] = m_oldCount;
		m_colorCount[1] = m_nowCount;
		m_colorCount[2] = m_oldCount - 1;
		int[] widths = new int[3];
		widths[0] = ((!(0f < m_oldPercent)) ? 0 : Mathf.Max(1, Mathf.FloorToInt((float)(m_frameW - m_gaugeDW) * m_oldPercent)));
		widths[1] = ((!(0f < m_nowPercent)) ? 0 : Mathf.Max(1, Mathf.FloorToInt((float)(m_frameW - m_gaugeDW) * m_nowPercent)));
		if (m_oldPercent == 1f || m_oldPercent == 0f)
		{
			m_colorType[0] = ColorType.NONE;
		}
		if (m_nowCount >= m_oldCount + 1 && (m_nowCount != m_oldCount + 1 || m_oldPercent != 1f))
		{
			if (m_nowCount > m_oldCount + 1)
			{
				m_colorType[0] = ColorType.NONE;
			}
			if (m_gaugeSpr[1] != null)
			{
				m_gaugeSpr[1].depth = gaugeDepth[0] + 1;
			}
			m_colorType[2] = ColorType.PLUS;
			m_colorCount[2] = m_colorCount[1] - 1;
		}
		else if (m_gaugeSpr[1] != null)
		{
			m_gaugeSpr[1].depth = gaugeDepth[1];
		}
		if (m_nowCount == m_oldCount + 1 && m_oldPercent == 1f)
		{
			m_colorType[2] = ColorType.NORMAL;
			m_colorCount[2] = m_oldCount;
		}
		// An empty first segment gets a sliver of 1% of the full width so the bar does not vanish
		// as it starts to fill.
		if (m_oldPercent == 0f && m_oldCount == 1 && isPlayAnim)
		{
			widths[0] = Mathf.FloorToInt((float)(m_frameW - m_gaugeDW) * 0.01f);
		}
		if (isPlayAnim && GaugeMove_Plus())
		{
			if (m_nowCount == m_oldCount && m_gaugeSpr[1] != null)
			{
				m_gaugeSpr[1].depth = gaugeDepth[1];
			}
			if (!(m_oldPercent >= m_nowPercent) || m_oldCount < m_nowCount)
			{
				widths[0] = Mathf.FloorToInt((float)(m_frameW - m_gaugeDW) * 0.01f);
				if (m_nowCount <= m_oldCount + 1)
				{
					m_colorType[0] = ColorType.NORMAL;
					m_colorCount[0] = m_oldCount;
				}
				if (m_oldCount > 0)
				{
					m_colorType[2] = ColorType.NORMAL;
					m_colorCount[2] = m_oldCount - 1;
				}
			}
		}
		AnimationCommon(widths);
	}

	/// <summary>
	/// Adds one step to the drawn fraction; going above 1 moves to the next segment starting at
	/// 0.01, or stops at the last segment full. Returns true only when a segment was crossed and
	/// the target has not been reached; reaching or passing the target snaps onto it.
	/// </summary>
	private bool GaugeMove_Plus()
	{
		bool result = false;
		m_oldPercent += m_GaugeCalculateAction(GaugeMoveSpeed, Application.targetFrameRate);
		if (m_oldPercent > 1f)
		{
			m_oldCount++;
			if (m_oldCount > m_countMax)
			{
				m_oldPercent = 1f;
				m_oldCount = m_countMax;
			}
			else
			{
				m_oldPercent = 0.01f;
			}
			result = true;
		}
		if (m_oldPercent >= m_nowPercent && m_oldCount >= m_nowCount)
		{
			m_oldPercent = m_nowPercent;
			m_oldCount = m_nowCount;
			result = false;
		}
		return result;
	}

	/// <summary>
	/// Looks up a sibling of the frame named "Frame_Glow" and sizes it 20 wider and 32 taller than
	/// the frame at a fixed scale; it reads m_frame, so Init must have succeeded first.
	/// </summary>
	private void InitGaugeFlash()
	{
		if (m_frameFlash == null)
		{
			m_frameFlash = euiLayoutBase.FindComponent<EarthUISprite>(m_frame.transform.parent, "Frame_Glow");
		}
		if (m_frameFlash != null)
		{
			m_frameFlash.transform.localScale = new Vector3(0.5f, 0.4f);
			m_frameFlash.SetDimensions(m_frame.width + 20, m_frame.height + 32);
		}
	}

	public void StartGaugeFlash()
	{
		InitGaugeFlash();
		if (m_frameFlash != null)
		{
			uiUtil.SetActive(m_frameFlash.transform, true);
		}
	}

	public void StopGaugeFlash()
	{
		if (m_frameFlash != null)
		{
			uiUtil.SetActive(m_frameFlash.transform, false);
		}
	}

	/// <summary>
	/// Loaded and error state both follow whether Init succeeded.
	/// </summary>
	public override bool isLoaded
	{
		get
		{
			return isInit;
		}
	}

	public override bool isError
	{
		get
		{
			return !isInit;
		}
	}

	/// <summary>
	/// Load priority has no effect on this gauge.
	/// </summary>
	public override void ChangeLoadPriority(int pri)
	{
	}
}
