/*
 * Drives the battle skill list on top of the shared list panel base. A long press on the centred
 * entry opens that skill's detail popup, and the release closes it and snaps the centre item back
 * into place. Taps from the drag collider arrive as MoveItem steps, which one coroutine sums and
 * applies once after a 0.1 second delay. The list-stop sound plays on fit starts at most once per
 * five frames, and SkillListScrollView plays the same sound when its scroll starts moving.
 */
using UnityEngine;
using System.Collections;

//=====================================================================
//スキルリスト
//=====================================================================
public class SkillListPanel : nguiListPanelBase<SkillListScrollView, SkillListScrollDrag> {

	
	private SkillListScrollDrag scrollDrag;

	//ダブルドラム停止のSEがあまりに引っかかるので念のための処置
	private const int WaitDramSEFrame = 5;
	private IEnumerator m_MoveStartCoroutine;
	private int reserveMoveCount = 0;
	/// <summary>
	/// Frame of the last list-stop sound; 0 means none has played yet, which turns off the
	/// throttle.
	/// </summary>
	private int playDramSEFrame;

	protected override float FitCenterThreshold {
		get { return 35.0f; }
	}

	protected override float MomentumAmount {
		get { return 25.0f; }
	}

	protected override void SetupUIPanel() {
		base.SetupUIPanel();
	}

	protected override void SetupScrollDrag() {
		base.SetupScrollDrag();

		// Links the drag component back to this panel so its taps can call MoveItem, and routes
		// long press and release on the same collider to the popup handlers.
		if (m_colObj != null) {
			scrollDrag = m_colObj.GetComponent<SkillListScrollDrag>();
			if (scrollDrag != null) {
				scrollDrag.listPanel = this;
			}
			euiButton.AddTouchEvent(m_colObj, EarthUIButton.Trigger.OnLongPress, OnLongPress);
			euiButton.AddTouchEvent(m_colObj, EarthUIButton.Trigger.OnRelease, OnRelease);
			uiUtil.SetLongPressCheck(m_colObj, true );
		}
	}

	private void OnLongPress(GameObject sender) {

		//詳細なスキル情報を出す
		if (scrollDrag == null) {
			return;
		}

		SkillListScrollDrag.TouchType type;
		if (!scrollDrag.TouchCheck(out type)) {
			return;
		}
		//センター以外の場合は何もしない
		if (type != SkillListScrollDrag.TouchType.Center) {
			return;
		}
		
		nguiListItem item = GetCenterItem();
		if (item == null) {
			return;
		}
		
		euiBattleSkillButton skillButton = item.GetComponent<euiBattleSkillButton>();
		if (skillButton == null) {
			return;;
		}

		var skillOrb = skillButton.skillOrb;
		if( skillOrb == null ) {
			return;
		}

		Earth.BattleUI.Window.OpenDetailPopup(1, skillOrb, skillButton, null);
	}

	private void OnRelease(GameObject sender) {
		// Releasing also re-fits the centre item, so a drag stopped midway still settles on an
		// entry.
		Earth.BattleUI.Window.CloseSkillDetailPopup();
		FitItemToCenter(GetCenterItem(), true);
	}

	protected override void InitFitItem() {
		base.InitFitItem();

		if (m_view != null) {
			// スクロールの勢いを調整する.
			m_view.momentumAmount = MomentumAmount;

			m_view.iOSDragEmulation = true;
		}
	}

	public void MoveItem(int count) {

		//移動中の場合は、予約をかける

		reserveMoveCount += count;

		// Calls made while a move is pending only add to reserveMoveCount, so two +1 taps within
		// 0.1 seconds become one jump of 2.
		if (m_MoveStartCoroutine == null) {
			m_MoveStartCoroutine = moveImplCoroutine();
			CoroutineMng.Start(m_MoveStartCoroutine);
		}
	}

	private void StopMoveItem() {
		if (m_MoveStartCoroutine == null) {
			return;
		}

		CoroutineMng.Stop(m_MoveStartCoroutine);
		m_MoveStartCoroutine = null;
	}

	IEnumerator moveImplCoroutine() {
		yield return new WaitForSeconds(0.1f);

		nguiListItem item = GetCenterItem();
		int index = m_lists.IndexOf(item);
		int count = m_lists.Count - 1;
		index += reserveMoveCount;
		// The target is clamped to the list: with 5 items, centre index 3 plus a reserved 2 gives
		// 5, which lands on index 4.
		index = Mathf.Clamp(index, 0, count);
		
		FitItemToCenter(m_lists[index], true);

		// Clearing the handle lets the next MoveItem start a fresh coroutine.
		m_MoveStartCoroutine = null;

		reserveMoveCount = 0;
    }

	//ドラッグ中に呼ばれる関数.
	protected override void OnFitItemStart(float moveDelta) {

		//移動量が小さい場合は何もしない
		if (moveDelta < 20.0f) {
			return;
		}

		//戦闘中でないなら何もしない
		//戦闘中でないというより、ディスプレイされていない場合
		if (!IsDisp ()) {
			return;
		}

		//タッチ用のドラッグで動いているのであれば音を出さない
		if (view != null && view.IsDragStarted) {
			return;
		}

		// Throttle: a sound at frame 100 blocks frames 101 to 104 and allows frame 105.
		if(playDramSEFrame > 0 && Time.frameCount - playDramSEFrame < WaitDramSEFrame){
			return;
		}
		playDramSEFrame = Time.frameCount;
		
		SingletonMonoBehaviour<SoundMng>.instance.PlaySE("SKILL_LIST_STOP", -1.0f, -1.0f);
	}

	public override void SetTouchEnable(bool touchEnabled) {
		base.SetTouchEnable(touchEnabled);
		
		if(touchEnabled == false) {
			// Disabling touch ends any drag in progress, so the list is not left mid-drag.
			OnDragList(eUIDragState.End);
		}
	}

	public override void Unload() {
		// Stopping first keeps a pending delayed move from fitting items after the list has been
		// unloaded.
		StopMoveItem();
		base.Unload();
	}

	public bool ViewIsMoving() {
		if (view == null)
			return false;
		return view.IsMoving();
	}
}



//=====================================================================
// スキルリストのスクロール
//=====================================================================
[ExecuteInEditMode]
[RequireComponent(typeof(UIPanel))]
public class SkillListScrollView : euiScrollView {
	public override float moveStrength {
		get { return 20.0f; }	//スクロールの移動の強さ
	}

	protected override void OnMoveStartAction() {
		SingletonMonoBehaviour<SoundMng>.instance.PlaySE("SKILL_LIST_STOP", -1.0f, -1.0f);
	}
}
