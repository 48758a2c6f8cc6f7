/*
 * Drives the attached Animator through named triggers. InitAnim records trigger names, and
 * PlayAnim activates this object and all its ancestors, enables the Animator, clears every
 * recorded trigger and then sets the requested one. StopAnim does not stop anything at once: it
 * subscribes MyLateUpdate to the static OnLateUpdate action, which must be invoked from outside
 * each frame, and the Animator is disabled after a countdown. OnEnable replays the last tag when
 * the object comes back without a new PlayAnim. Animation events reach the registered callback
 * through Action, which passes on tagNow.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

[ExecuteInEditMode, RequireComponent(typeof(Animator))]
public class EarthUIAnimator : MonoBehaviour
{
	public delegate void CallBackAnimEvent(GameObject obj, string tag);
	/// <summary>
	/// Number of MyLateUpdate calls StopAnim waits before it may disable the Animator.
	/// </summary>
	private const int StopAnimFrame = 30;

	/// <summary>
	/// Static hook shared by every instance. MyLateUpdate runs only when something outside this
	/// class invokes it, so the stop countdown is measured in invocations of this action.
	/// </summary>
	public static Action OnLateUpdate = null;

	[HideInInspector]
	public string tagNow;

	/// <summary>
	/// Trigger names registered through InitAnim, with no duplicates. ResetAnim clears each of them
	/// before PlayAnim sets a new one.
	/// </summary>
	private List<string> m_tags;
	private Animator m_anim;
	private CallBackAnimEvent m_cb;

	private bool m_enabled = true;
	/// <summary>
	/// Set by PlayAnim and cleared by OnDisable. OnEnable replays tagNow only when this is false,
	/// meaning the object was re-enabled without a fresh PlayAnim.
	/// </summary>
	private bool m_enabledPrev;
	private bool m_stop;
	private int m_stopFrames;

	public Animator anim
	{
		get
		{
			if (m_anim == null)
			{
				m_anim = GetComponent<Animator>();
			}
			return m_anim;
		}
	}

	public List<string> tags
	{
		get
		{
			return m_tags;
		}
	}



	private void AddTag(string tag)
	{
		if (m_tags == null)
		{
			m_tags = new List<string>();
		}
		if (!m_tags.Contains(tag))
		{
			m_tags.Add(tag);
		}
	}

	public void InitAnim(string[] tags)
	{
		if (anim == null)
		{
			return;
		}
		if (tags == null)
		{
			return;
		}
		// CheckController lets a null Animator through but rejects one that has no runtime
		// controller.
		if (!CheckController(anim))
		{
			return;
		}
		bool activeInHierarchy = anim.gameObject.activeInHierarchy;
		foreach (string tag in tags)
		{
			if (string.IsNullOrEmpty(tag))
			{
				continue;
			}
			// Triggers are reset only while the object is active in the hierarchy. The tag is
			// recorded either way, so later ResetAnim calls include it.
			if (activeInHierarchy)
			{
				anim.ResetTrigger(tag);
			}
			AddTag(tag);
		}
	}

	public void InitAnim(string tag)
	{
		if (anim == null)
		{
			return;
		}
		if (!CheckController(anim))
		{
			return;
		}
		if (string.IsNullOrEmpty(tag))
		{
			return;
		}
		bool activeInHierarchy = anim.gameObject.activeInHierarchy;
		if (activeInHierarchy)
		{
			anim.ResetTrigger(tag);
		}
		AddTag(tag);
	}

	public void ResetAnim()
	{
		if (anim == null)
		{
			return;
		}
		if (m_tags == null)
		{
			return;
		}
		if (!CheckController(anim))
		{
			return;
		}
		if (!anim.gameObject.activeInHierarchy)
		{
			return;
		}
		foreach (string tag in m_tags)
		{
			anim.ResetTrigger(tag);
		}
	}

	public bool isPlaying
	{
		get
		{
			if (anim == null)
			{
				return false;
			}
			AnimationInfo[] animationInfo = anim.GetCurrentAnimationClipState(0);
			if (animationInfo == null || animationInfo.Length < 1)
			{
				return false;
			}
			// True whenever the first clip on layer 0 has a weight other than exactly 1, so a clip
			// that is blending in or out counts as playing.
			return animationInfo[0].weight != 1f;
		}
	}

	public int currentAnimHash
	{
		get
		{
			if (anim != null && anim.runtimeAnimatorController != null)
			{
				return anim.GetCurrentAnimatorStateInfo(0).nameHash;
			}
			return 0;
		}
	}

	public void PlayAnim(string t)
	{
		if (string.IsNullOrEmpty(t))
		{	
			return;
		}
		if (anim == null)
		{
			return;
		}
		if (!CheckController(anim))
		{
			return;
		}
		this.tagNow = t;
		// Set before the ancestors are activated, because SetActive below can run OnEnable, which
		// would otherwise call PlayAnim again with the same tag.
		m_enabledPrev = true;

		// アクティブフラグの変更は上位階層も行う
		Transform tr = transform;
		while (tr != null)
		{
			if (!tr.gameObject.activeSelf)
			{
				tr.gameObject.SetActive(true);
			}
			tr = tr.parent;
		}

		if (!anim.enabled)
		{
			anim.enabled = true;
		}
		// Clears every registered trigger so that one left pending from an earlier call cannot
		// fire after the new one.
		ResetAnim();
		anim.SetTrigger(tagNow);
		// Cancels a pending StopAnim. The next MyLateUpdate call then unsubscribes itself.
		m_stop = false;
	}

	public void ResetfAlpha(string tag)
	{
		// Only "idle_out" and tags starting with "open" reset alpha, and inactive children are
		// included.
		if (string.Compare(tag, "idle_out") == 0 || tag.StartsWith("open"))
		{
			EarthUIAlpha[] a = transform.GetComponentsInChildren<EarthUIAlpha>(true);
			foreach (EarthUIAlpha _a in a)
			{
				// 開始時には透明
				_a.fAlpha = 0f;
			}
		}
	}

	void OnAnimatorMove()
	{
	}

	/// <summary>
	/// While disabled, the countdown restarts from zero but the subscription stays. After
	/// StopAnimFrame counted calls, the Animator is disabled only once layer 0 is out of a
	/// transition; otherwise it is retried on the next call.
	/// </summary>
	private void MyLateUpdate()
	{
		if (!m_enabled)
		{
			m_stopFrames = 0;
			return;
		}
		if(m_stop)
		{
			if(m_stopFrames < StopAnimFrame)
			{
				m_stopFrames++;
				return;
			}
			if (anim != null && !anim.IsInTransition(0))
			{
				anim.enabled = false;
				m_stop = false;
			}
			return;
		}
		StopLateUpdate();
	}

	private void StartLateUpdate()
	{
		OnLateUpdate -= MyLateUpdate;
		OnLateUpdate += MyLateUpdate;
	}

	private void StopLateUpdate()
	{
		OnLateUpdate -= MyLateUpdate;
	}
    
	[System.Reflection.ObfuscationAttribute(Exclude = true)]
    public void Action()
    {
        CallBack(tagNow);
    }

	/// <summary>
	/// Holds a single callback, and a new registration replaces the previous one. When none is
	/// registered, CallBack does nothing.
	/// </summary>
	public void RegisterCallBack(CallBackAnimEvent cb)
	{
		m_cb = cb;
	}

	public void CallBack(string t)
	{
		if (m_cb != null)
		{
			m_cb(gameObject, t);
		}
	}

	public bool CheckController(Animator anim)
	{
		if (anim != null && anim.runtimeAnimatorController == null)
		{
			return false;
		}
		return true;
	}

	void OnDestroy()
	{
		StopLateUpdate();
	}

	void OnDisable()
	{
		m_enabled = false;
		m_enabledPrev = false;
	}

	void OnEnable()
	{
		m_enabled = true;
		if(!m_enabledPrev && !string.IsNullOrEmpty(tagNow))
		{
			PlayAnim(tagNow);
		}
	}

	/// <summary>
	/// A second call while a stop is pending is ignored, so the countdown is not restarted.
	/// </summary>
	public void StopAnim()
	{
		if (m_stop)
		{
			return;
		}
		m_stop = true;
		m_stopFrames = 0;
		StartLateUpdate();
	}

	[System.Reflection.ObfuscationAttribute(Exclude = true)]
	public void SetSpriteByAnim (string argsText) {
		if (string.IsNullOrEmpty (argsText)) {
			return;
		}
		var target = this.transform;
		var list = argsText.Split (','); // 分解
		for (int ii = list.Length - 1; 0 <= ii; ii--) { // 逆順に
			if (string.IsNullOrEmpty (list [ii])) {
				continue;
			}
			var nn = list [ii].Split ('&'); // #Label(2つのみ対応)
			if (nn.Length == 2) {
				uiUtil.SetSprite (target, nn [0], nn [1]);
			}
		}
	}
}
