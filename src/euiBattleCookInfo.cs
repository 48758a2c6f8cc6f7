/**
 *	バトルクックインフォ
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Battle panel of cook info lines. In multiplayer it loads one "Battle_Cook_Info_Multi" prefab
/// with a label and a button, and the button toggles CookInfoWindow over the msgInfo list gathered
/// by AddCookInfo. Otherwise it loads "Battle_Cook_Info" as a hidden template and clones it once
/// per added line, stacking the clones upward. The whole panel slides between a shown and a hidden
/// Y through MoveTo.
/// </summary>
public class euiBattleCookInfo : euiLayout {
	// path.
	const string PathLabel = "Offset/Label";

	/**
	 * パラメータ
	 */

	const float CookInfoHeight = 34f;
    /// <summary>
    /// Serves both as the multi UI's local Y and as the slide distance in multiplayer, whatever the
    /// number of lines.
    /// </summary>
    const float CookInfoMultiUIHeight = 82f;
	const int CookInfoDepth = 55;
	/// <summary>
	/// Clones made by AddCookInfoCore; the count sets where the next clone goes and how far the
	/// single-play panel slides.
	/// </summary>
	List<GameObject> cookInfoInsntanceList = new List<GameObject>();
	/// <summary>
	/// When true, the shown position leaves out IconBottomY.
	/// </summary>
	bool isFieldMission = false;

	/**
	 * UI Objects
	 */

	private nguiObject m_objCookInfoUI;

	/**
	 * UIアニメカーブオブジェクト関係
	 */
	// 元となるインスタンス
	GameObject originCookInfoInstance;

	bool m_isInit = false;

	private float IconTopY { get { return euiProgressBar.ProgressBarTop; } }
	private float IconBottomY { get { return euiProgressBar.ProgressBarBottom; } }

	/**
	 * マルチクックUI関係
	 */
	Transform cookInfoMultiTrans = null;
    nguiObject cookInfoMultiUI = null;
	Transform cookInfoMultiSetInfoLabelTrans = null;
	Transform cookInfoMultiButtonTrans = null;
	/// <summary>
	/// Pairs of message and isSet flag, created on the first AddCookInfo(msgInfo) and handed to
	/// CookInfoWindow.Disp on tap.
	/// </summary>
	List<KeyValuePair<msgInfo, bool>> cookInfoDataList = null;

	/// <summary>
	/// Only the prefab for the mode active at call time is requested. The other field stays null,
	/// which isLoaded and isError treat as ready and not failed.
	/// </summary>
	public void Load() {
		if(Earth.Battle.Multi.Enable) {
            if (cookInfoMultiUI == null) {
                cookInfoMultiUI = LoadObject("Battle_Cook_Info_Multi");
            }
		} else {
	        if (m_objCookInfoUI == null) {
	            m_objCookInfoUI = LoadObject("Battle_Cook_Info");
	        }
		}
    }

	/// <summary>
	/// StopMove runs first so any running slide coroutine is stopped and the panel snaps to its
	/// target. Clones are destroyed, and m_isInit is reset so Init must run again after the next
	/// Load.
	/// </summary>
	public override void Unload() {
		StopMove();

		if(cookInfoDataList != null) {
			cookInfoDataList.Clear();
			cookInfoDataList = null;
		}
		foreach(var instance in cookInfoInsntanceList) {
			UnityEngine.Object.Destroy(instance);
		}
		cookInfoInsntanceList.Clear();
		originCookInfoInstance = null;
		UnloadObject(ref m_objCookInfoUI);
        UnloadObject(ref cookInfoMultiUI);
		m_isInit = false;
		base.Unload();
	}

	public override bool isLoaded
	{
        get
        {
            if (m_objCookInfoUI != null && !m_objCookInfoUI.isLoaded)
            {
                return false;
            }
            if (cookInfoMultiUI != null && !cookInfoMultiUI.isLoaded)
            {
                return false;
            }
            return true;
        }
    }

    public override bool isError
    {
        get
        {
            if (m_objCookInfoUI != null && m_objCookInfoUI.isError)
            {
                return true;
            }
            if (cookInfoMultiUI != null && cookInfoMultiUI.isError)
            {
                return true;
            }
            return false;
        }
    }

    public override void ChangeLoadPriority(int pri)
    {
        if (m_objCookInfoUI != null)
        {
            uiUtil.ChangeLoadPriority(m_objCookInfoUI, pri);
        }
        if (cookInfoMultiUI != null)
        {
            uiUtil.ChangeLoadPriority(cookInfoMultiUI, pri);
        }
    }

    /// <summary>
    /// An empty id hides the label. Otherwise the id is inserted into msgMng under the key "id"
    /// with kind SKILL, and then SYS_BTL_COOK_SET_INFO is set on the label. The label transform
    /// exists only after Init has built the multi UI.
    /// </summary>
    public void SetCookSetInfo(string cookInfoId)
    {
	    if(string.IsNullOrEmpty(cookInfoId))
	    {
			uiUtil.SetActive(cookInfoMultiSetInfoLabelTrans, false);
	    }
	    else
	    {
			uiUtil.SetActive(cookInfoMultiSetInfoLabelTrans, true);
			SingletonMonoBehaviour<msgMng>.instance.InsertMsg("id", cookInfoId, eMsgKind.SKILL);
			uiUtil.SetLabelMsg(cookInfoMultiSetInfoLabelTrans, "SYS_BTL_COOK_SET_INFO");
	    }
    }

    public void SetActiveCookSetInfoUI(bool active)
    {
		uiUtil.SetActive(cookInfoMultiTrans, active);
    }

    /// <summary>
    /// Only stores the entry, duplicates included; nothing appears until the button is tapped.
    /// </summary>
    public void AddCookInfo(msgInfo info, bool isSet = false)
    {
	    if(cookInfoDataList == null)
	    {
			cookInfoDataList = new List<KeyValuePair<msgInfo, bool>>();
	    }
	    cookInfoDataList.Add(new KeyValuePair<msgInfo, bool>(info, isSet));
    }

    // クックマルチプレイ用、入力はメッセージ用テーブルID
    public void AddCookInfo(string cookInfoId)
	{
		// The id is used both as the message table key for the label text and as the clone's name.
		AddCookInfoCore(
			label => uiUtil.SetLabelMsg(label, cookInfoId),
			cookInfoId);
	}
	// クックシングルプレイ用、入力はフリーテキスト
	public void AddCookInfoFreeText(string text)
	{
		AddCookInfoCore(
			label => uiUtil.SetLabelText(label, text),
			text);
	}
	/// <summary>
	/// Returns without effect until the single-play template is loaded and Init has made the origin
	/// clone.
	/// </summary>
	private void AddCookInfoCore(Action<EarthUILabel> SetLabelFunc, string infoname)
	{
		if(m_objCookInfoUI == null) {
			return;
		}
		if(!m_objCookInfoUI.isLoaded) {
			return;
		}
		if(originCookInfoInstance == null) {
			return;
		}

		GameObject tmpObj = GameObject.Instantiate(originCookInfoInstance) as GameObject;
		tmpObj.name = infoname;
		Transform cookInfoTrans = tmpObj.transform;
		uiUtil.SetParent(cookInfoTrans, this.m_transform);
		uiUtil.SetActive(cookInfoTrans, true);
		int count = cookInfoInsntanceList.Count;
		float baseY = CookInfoHeight;
		if(cookInfoTrans != null) {
			// Each line sits one height above the last: with two lines already present, count is 2
			// and the new line goes to 34 + 34 * 2 = 102.
			cookInfoTrans.localPosition = new Vector3(0f, baseY + CookInfoHeight * count, 0f);
			Transform cookInfoLabelTrans = cookInfoTrans.FindChild( PathLabel );
			if(cookInfoLabelTrans != null) {
				SetLabelFunc(cookInfoLabelTrans.GetComponent<EarthUILabel>());
			}
		}
		cookInfoInsntanceList.Add(tmpObj);
		// Snaps the panel without animation to the shown position for the new line count.
		move(true, false);
	}

	protected override void SetVisible(bool visible) {
		if(m_visible != visible) {
			m_visible = visible;
			UpdateVisible();
		}
	}

	public override bool IsActive () {
		return gameObject.activeSelf;
	}

	public void UpdateVisible() {
		move(m_visible);
	}

	public void SetEnableTouch(bool enable)
	{
		euiButton.Set(cookInfoMultiButtonTrans, euiButton.eType.Yellow, enable);
	}

    /// <summary>
    /// Target Y for single play with 3 lines, not a field mission: shown gives IconBottomY - 102,
    /// hidden gives 102 + IconTopY. In multiplayer y is fixed at 82. Before Init, movement is never
    /// animated.
    /// </summary>
    private void move(bool visible, bool anim = true)
	{
		if(!isLoaded) {
			return;
		}

		int count = cookInfoInsntanceList.Count;
		float y = 0f;
		if(Earth.Battle.Multi.Enable) {
			y = CookInfoMultiUIHeight;
		} else {
			y = CookInfoHeight * count;
		}

		float value = 0f;
		if(!isFieldMission && visible) {
			value += IconBottomY;
		}
		value += visible? -y : ( y + IconTopY );

		if(isInit) {
			MoveTo(0f, value, anim);
		} else {
			MoveTo(0f, value, false);
		}
	}

	protected override void SetActive (bool active)
	{
		uiUtil.SetActive(gameObject, active);
	}

	/// <summary>
	/// Each template is instantiated only while its nguiObject has no gameObject, so a second Init
	/// does not duplicate it. The list is cleared without destroying any clones.
	/// </summary>
	public void Init(bool isFieldMission, BattleWindowTapTarget target)
	{
		this.isFieldMission = isFieldMission;
		cookInfoInsntanceList.Clear();

		if(m_objCookInfoUI != null) {
			if(m_objCookInfoUI.gameObject == null) {
				// The origin is kept inactive and depth-raised; AddCookInfoCore clones it for each
				// line.
				originCookInfoInstance = m_objCookInfoUI.Instantiate(m_transform);
				originCookInfoInstance.name += "_origin";
				originCookInfoInstance.SetActive(false);
				uiUtil.SetDepthMin(originCookInfoInstance, CookInfoDepth);
			}
		}

        if (cookInfoMultiUI != null)
        {
			if(cookInfoMultiUI.gameObject == null) {
				cookInfoMultiTrans = cookInfoMultiUI.Instantiate(m_transform).transform;
				cookInfoMultiTrans.localPosition = new Vector3(-24f, CookInfoMultiUIHeight, 0f);

				cookInfoMultiSetInfoLabelTrans = cookInfoMultiTrans.FindChild(PathLabel);
				cookInfoMultiButtonTrans = cookInfoMultiTrans.FindChild("Offset/Btn_Cook");

				// A collider sized to the button's widget is parented under the button, and both
				// are registered with the tap target so battle taps ignore them.
				var size = uiUtil.GetWidgetDimensions(cookInfoMultiButtonTrans);
				var colTrans = uiUtil.CreateColliderWidget(size.x, size.y, null);
				uiUtil.SetParent(colTrans.transform, cookInfoMultiButtonTrans);
				uiUtil.SetDepthMin(cookInfoMultiButtonTrans, 45);
				uiUtil.SetDepthMin(cookInfoMultiButtonTrans, CookInfoDepth);

				// The multi UI stays hidden until SetActiveCookSetInfoUI, and its label stays
				// hidden until SetCookSetInfo receives a non-empty id.
				uiUtil.SetActive(cookInfoMultiTrans, false);
				uiUtil.SetActive(cookInfoMultiSetInfoLabelTrans, false);

				euiButton.AddTouchEvent(cookInfoMultiButtonTrans, OnTapCheckCookInfo);
				euiButton.Set(cookInfoMultiButtonTrans, euiButton.eType.Yellow, true);
				target.RegisterIgnoreTapObject(cookInfoMultiButtonTrans.gameObject);
				target.RegisterIgnoreTapObject(colTrans.gameObject);
			}
        }

        // Called while m_isInit is still false, so the first placement is instant.
        UpdateVisible();
		m_isInit = true;
	}

	public bool isInit {
		get { return m_isInit; }
	}

	private eui.Move.Param m_moveParam;
	private IEnumerator m_moveUpdate;

	/// <summary>
	/// The slide parameters are built on first use, starting at zero and using
	/// euiProgressBar.SlideTimeMax for duration.
	/// </summary>
	private void MoveTo(float x, float y, bool anim)
	{
		if(m_moveParam == null) {
			m_moveParam = new eui.Move.Param();
			m_moveParam.posNow = Vector3.zero;
			m_moveParam.posNext = m_moveParam.posNow;
			m_moveParam.time = 0f;
			m_moveParam.timeMax = euiProgressBar.SlideTimeMax;
			m_moveParam.onUpdate = OnMoveUpdate;
			m_moveParam.onEnd = OnMoveEnd;
		}
		// Only a changed target restarts the timer. OnMoveEnd calls UpdateVisible, which calls
		// back into MoveTo with the same target, and this check keeps that call from recursing.
		if(m_moveParam.posNext.x != x || m_moveParam.posNext.y != y) {
			m_moveParam.posNext.x= x;
			m_moveParam.posNext.y= y;
			m_moveParam.time = 0f;
			if(anim) {
				StartMove();
			} else {
				m_moveParam.posNow = m_moveParam.posNext;
				OnMoveEnd(0);
			}
		}
	}

	public void MoveTo(ref Vector3 pos, bool anim)
	{
		MoveTo(pos.x, pos.y, anim);
	}

	private void OnMoveUpdate(int i)
	{
		if(m_moveParam != null) {
			m_transform.localPosition = m_moveParam.posNow;
		}
    }

	/// <summary>
	/// Clearing the handle lets StartMove start again. UpdateVisible then re-applies the current
	/// visibility in case it changed during the slide.
	/// </summary>
	private void OnMoveEnd(int i)
	{
		OnMoveUpdate(i);
		m_moveUpdate = null;
		UpdateVisible();
    }

    private void StartMove()
	{
		// Only one slide coroutine runs at a time; a call while one is running starts nothing new.
		if(m_moveUpdate == null && m_moveParam != null) {
			m_moveUpdate = eui.Move.Update(m_moveParam);
			CoroutineMng.Start(m_moveUpdate);
		}
	}

	private void StopMove()
	{
		if(m_moveUpdate != null) {
			CoroutineMng.Stop(m_moveUpdate);
			m_moveUpdate = null;
		}
		if(m_moveParam != null) {
			m_moveParam.posNow = m_moveParam.posNext;
			OnMoveEnd(0);
		}
	}

    public bool IsMoving()
	{
		return (m_moveUpdate != null);
	}

	public Vector3 posNext
    {
		get { return (m_moveParam != null)? m_moveParam.posNext : Vector3.zero; }
	}

    /// <summary>
    /// Toggles the cook info window: closes it if shown, otherwise opens it with the collected
    /// entries, which may still be null.
    /// </summary>
    private void OnTapCheckCookInfo(GameObject sender)
    {
		if (Earth.BattleUI.CookInfoWindow.IsDisp()) {
			Earth.BattleUI.CookInfoWindow.DispOff();
		} else {
			Earth.BattleUI.CookInfoWindow.Disp(cookInfoDataList);
		}
    }
}
