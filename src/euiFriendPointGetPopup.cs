/*
 * Shows a popup with the friend points gained, built from a PointData that clamps the gain to the
 * item's maximum. SceneMain loads the UI, darkens the background, fills the labels and starts
 * hidden. The OK button hides the popup, and the end of the close animation ends the scene.
 * FinalizeScene restores the brightness, unloads the UI and runs the close callback once.
 */
using Earth;
using System;
using System.Collections;
using UnityEngine;

public class euiFriendPointGetPopup : euiScene {

	public struct PointData {
		public int	peapleCount;
		public int	current;
		public int	total;
		public int	add;

		public PointData(int peapleCount, int current, int total, int add) {
			this.peapleCount	= peapleCount;
			this.current		= current;
			this.total			= total;
			this.add			= add;
		}

		/// <summary>
		/// The gain is clamped so the total reaches at most the item's max: with max 100, current
		/// 90 and stackPoint 25, add is 10 and total is 100. With current at max, add is 0. Without
		/// the item entity, stackPoint is used unclamped.
		/// </summary>
		public PointData(commStackPoint comm, int current) {
			var item			= Item.GetEntity("ITMG0007");
			var add				= comm.stackPoint;
			if (item != null)	add = Mathf.Clamp(comm.stackPoint, 0, item.max - current);
			peapleCount			= comm.stackCnt;
			this.current		= current;
			this.total			= current + add;
			this.add			= add;
		}

		/// <summary>
		/// False when nothing was added, which SceneMain shows as the maximum-reached message.
		/// </summary>
		public bool IsAdd() {
			return add > 0;
		}
	}

	public Action		OnCloseUIAction;
	public PointData	data;
	
	nguiObject			friendPointPopupUI			= null;
	Transform			friendPointPopupUITrans		= null;

	readonly string		FriendPointPopupUI			= "Friend_Point_Popup";

	protected override IEnumerator SceneMain()
	{
        // UIをロードする
		this.friendPointPopupUI = this.LoadObject(FriendPointPopupUI);
        if (!this.friendPointPopupUI.isLoaded)
			yield return this.WaitLoadObject(friendPointPopupUI);
        // On a load error the scene ends before any UI is built.
        if (this.friendPointPopupUI.isError)
		{
			EndScene();
			yield break;
		}

		// 画面の後ろを暗くする
		nguiMng.instance.FadeOut(this, 1f, 0.375f);

		m_transform.localScale			= Vector3.one * euiLayoutBase.screenScale;
		friendPointPopupUITrans			= friendPointPopupUI.Instantiate(m_transform).transform;

		uiUtil.InitAnim(friendPointPopupUITrans, "open", "close", "idle_out");
		uiUtil.RegisterAnimCallBack(friendPointPopupUITrans, OnUIAnimationEndAction);

		// ボタン処理の登録
		euiButton.AddTouchEventOnce(friendPointPopupUITrans,
				"Offset/Popup/Button_Break", OnTouchOkButton);

		// Each SetLabelMsg below follows an InsertMsg of num, so each label is filled with the
		// value inserted just before it.
		if (data.IsAdd())
		{
			uiUtil.SetActive(friendPointPopupUITrans, "Offset/Popup/Max_Label", false);
			uiUtil.SetActive(friendPointPopupUITrans, "Offset/Popup/Num_Obj", true);
			SingletonMonoBehaviour	<msgMng> .instance.
				InsertMsg("num", data.current);
			uiUtil.SetLabelMsg(friendPointPopupUITrans,
				"Offset/Popup/Num_Obj/Point_Set/Base_Label", "SYS_NUM_3");
			SingletonMonoBehaviour	<msgMng> .instance.
				InsertMsg("num", data.total);
			uiUtil.SetLabelMsg(friendPointPopupUITrans,
				"Offset/Popup/Num_Obj/Point_Set/Num_Label", "SYS_NUM_3");
			SingletonMonoBehaviour	<msgMng> .instance.
				InsertMsg("num", data.add);
			uiUtil.SetLabelMsg(friendPointPopupUITrans,
				"Offset/Popup/Num_Obj/Txt01_Label", "SYS_HOME_GETFRIENDPOINT_POINT");
			SingletonMonoBehaviour	<msgMng> .instance.
				InsertMsg("num", data.peapleCount);
			uiUtil.SetLabelMsg(friendPointPopupUITrans,
				"Offset/Popup/Num_Obj/Txt03_Label", "SYS_HOME_GETFRIENDPOINT_PEAPLECOUNT");
		}
        else
        {	// 増えないのは最大のとき
	   		uiUtil.SetActive(friendPointPopupUITrans, "Offset/Popup/Max_Label", true);
	   		uiUtil.SetActive(friendPointPopupUITrans, "Offset/Popup/Num_Obj", false);

			uiUtil.SetLabelMsg(friendPointPopupUITrans, "Offset/Popup/Max_Label", "SYS_HOME_FAILED_GETFRIENDPOINT_DIALOG");
		}
		
		// ポップアップの表示が終わるまでは入力を受け付けない
		uiUtil.SetActive(friendPointPopupUI, false);
		// Starting hidden keeps the equality check in SetVisible from skipping a later request to
		// show, which plays the open animation.
		m_visible = false;

		this.isInit = true;
		Disp();
	}

	/// <summary>
	/// Only the close animation ends the scene, so the popup is removed after it finishes animating
	/// out.
	/// </summary>
	void OnUIAnimationEndAction(GameObject sender, string tag)
	{
		if (tag == "close")
			EndScene();
	}

	void OnTouchOkButton(GameObject sender)
	{
		this.DispOff();
	}

	protected override void SetVisible(bool visible)
	{
		if (this.m_visible == visible)
			return;
		
		m_visible	= visible;
		if (visible)		uiUtil.PlayAnim(friendPointPopupUITrans, "open");
		else				uiUtil.PlayAnim(friendPointPopupUITrans, "close");
	}

	protected override void FinalizeScene()
	{
		// 画面の暗さを戻す
		nguiMng.instance.FadeIn(this, 0.375f);

		// UIを片付ける
		this.UnloadObject(ref friendPointPopupUI);
		// The callback is cleared after the call so it runs at most once. Close clears it
		// beforehand, which ends the scene without running it.
		if (OnCloseUIAction != null)
		{
			OnCloseUIAction();
			OnCloseUIAction = null;
		}
	}
}
