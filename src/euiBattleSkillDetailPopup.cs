/*
 * Shows a skill detail popup scene. It loads the popup prefab and a balloon arrow, fills a
 * SkillDetailInfo view from either an orb or plain SkillData, and then places the arrow. Touch is
 * enabled only after the view's "open" animation ends, a release outside the popup hides it, and
 * the end of the "close" animation removes the scene. FinalizeScene runs the one-shot close
 * callback and releases every part.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

using Earth.PartyUI.ClassParam;
using Earth.BattleUI.View;



public class euiBattleSkillDetailPopup : euiScene {
	[NonSerialized]
	public infoSkillOrb     info;
	[NonSerialized]
	public int              deployIndex;
	[NonSerialized]
	public float            deployPositionX = 0f;
	[NonSerialized]
	public float            deployPositionY = 0f;

	[NonSerialized]
	public SkillData        data = new SkillData ();

	private nguiObject      battleSkillDetailPopupUI;
	private SkillDetailInfo skillDetailInfoView;

	private euiBattleBaloonArrow baloonArrowUI;

	[NonSerialized]public System.Action OnUICloseAction = null;
	
	// タッチイベントの有効化
	private bool touchEnable;

	#region シーン管理
	// 読み込み優先度
	public override int loadPriority   {
											get {
												return 10;
											}
										}

	protected override IEnumerator SceneMain()
	{
		trans.localScale    = Vector3.one * screenScale;
		// Only Y comes from deployPositionY; deployPositionX positions the arrow instead.
		trans.localPosition = new Vector3( 0f, deployPositionY, 0f );

		battleSkillDetailPopupUI = LoadObject( "Battle_Skill_Detail_Popup" );

		// 気球型矢印
		baloonArrowUI = AddLayout<euiBattleBaloonArrow>( trans );
		baloonArrowUI.Load();
		// Waits for both loads, and ends the scene if either part reports an error.
		if( ( !battleSkillDetailPopupUI.isLoaded ) ) {
			yield return WaitLoadObject( battleSkillDetailPopupUI );
		}
		while( ( !baloonArrowUI.isLoaded ) ) {
			yield return 0;
		}

		if( ( battleSkillDetailPopupUI.isError ) ) { EndScene(); yield break; }
		if( ( baloonArrowUI.isError       ) ) { EndScene(); yield break; }

		Transform rootTrans = battleSkillDetailPopupUI.Instantiate( trans ).transform;

		skillDetailInfoView = new SkillDetailInfo( this, rootTrans, OnUIAnimEnd );
		// info takes priority; data is used only when info is null.
		if( info != null ) {
			skillDetailInfoView.orbInfo = info;
		}
		else {
			skillDetailInfoView.skillData = data;
		}

		// A deployIndex of -1 or lower selects the X-position form.
		if( ( deployIndex > -1 ) ) {
			baloonArrowUI.Setup( deployIndex );
		}
		else {
			baloonArrowUI.Setup( deployPositionX );
		}
		baloonArrowUI.DispOff();

		// Starts hidden with touch off; Disp then opens the view.
		touchEnable = false;

		m_visible = false;
		isInit    = true;
			
		Disp();
	}

	// アニメ終了イベント
	private void OnUIAnimEnd(GameObject sender, string tag)
	{
		// 閉じるアニメ終了後、シーンを外す
		if( ( tag == "close" ) ) {
			// The end of "close" removes the scene; the end of "open" shows the arrow and allows
			// touch.
			EndScene();
		}
		else if( ( tag == "open" ) ) {
			if( ( baloonArrowUI != null ) ) {
				baloonArrowUI.Disp();
			}
			// タッチ有効化
			touchEnable = true;
		}
	}

	// 外タッチ
	public override void OnFallThroughPress(bool isDown)
	{
		// アニメ再生中はタッチ出来ない
		if( ( touchEnable != true ) ) {return;}

		// 指を離した時のみ反応
		if( ( isDown != true ) ) {
			// Only a finger-up outside the popup hides it.
			DispOff();
		}
	}

	protected override void SetVisible(bool visible)
	{
		if( ( m_visible == visible ) ) { return; }

		m_visible = visible;

		// 閉じる時はタッチ無効
		if( ( visible == false ) ) {
			touchEnable = false;
		}

		if( ( baloonArrowUI != null ) ) {
			if( ( visible != false ) ) {
				baloonArrowUI.Disp();
			} else {
				baloonArrowUI.DispOff();
			}
		}

		if( skillDetailInfoView != null ){
			skillDetailInfoView.active = visible;
		}
	}

	protected override void FinalizeScene()
	{
		if( ( OnUICloseAction != null ) ) {
			// The callback is cleared before it runs, so it fires only once even if finalize
			// repeats.
			System.Action action = OnUICloseAction;

			OnUICloseAction = null;

			action();
		}

		if( skillDetailInfoView != null ){
			skillDetailInfoView.Dispose();
			skillDetailInfoView = null;
		}

		UnloadObject( ref battleSkillDetailPopupUI );

		if( ( baloonArrowUI != null ) ) {
			baloonArrowUI.Unload();
			baloonArrowUI = null;
		}
	}
	
	#endregion
}
