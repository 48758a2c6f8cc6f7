/*
 * Drives the 3D model view behind the multiplayer lobby through the shared model controller taken
 * from nguiMng. SceneMain sets the controller up for one lobby party, swaps in a unique
 * background, waits for loading, places every member's avatar, hides all avatars and then sets
 * isInit. The display coroutines and the per-member reveal coroutines all wait on isInit before
 * they touch the controller. Hiding the scene restores field avatar display and turns the camera
 * off, and FinalizeScene puts the default background back and disables the controller.
 */
using UnityEngine;
using Earth;

using System.Collections;

/// <summary>
/// マルチ用モデル表示シーン
/// </summary>
public class euiMultiModel : euiScene
{
	//--------------------------------------------------------
	// パブリック定義
	//--------------------------------------------------------

	//--------------------------------------------------------
	// プライベート定義
	//--------------------------------------------------------
	private PartyTopModelController m_ModelCtrl;
	/// <summary>
	/// Pending camera-activation coroutine; while it is non-null, SetVisible(true) starts no second
	/// one.
	/// </summary>
	private IEnumerator m_DispWaitCor;
	/// <summary>
	/// One reveal coroutine slot per party member, indexed by party order minus one; a non-null
	/// slot blocks a second reveal for that member.
	/// </summary>
	private IEnumerator[] m_AvatarWaitCor = new IEnumerator[GAMEDEFINE.PARTY_MEMBER_MAX];

	//--------------------------------------------------------
	// パブリック関数
	//--------------------------------------------------------
	/// <summary>
	/// デストラクタ
	/// </summary>
	protected override void FinalizeScene()
	{
		this.Unload();
	}

	/// <summary>
	/// メインシーン
	/// </summary>
	protected override IEnumerator SceneMain()
	{
		//スケール合わせ
		m_transform.localScale = new Vector3( uiUtil.screenScale, uiUtil.screenScale, uiUtil.screenScale );
		isInit = false;

		this.m_ModelCtrl = nguiMng.instance.modelController;
		// Without a controller the scene ends here and isInit stays false.
		if( this.m_ModelCtrl == null ){
			this.EndScene();
			yield break;
		}

		this.m_ModelCtrl.partyNum = 1;
		this.m_ModelCtrl.capture = false;
		this.m_ModelCtrl.InitalizeMultiLobby();
		// Poll each frame until lobby setup finishes, because the background is only swapped after
		// that.
		while( !this.m_ModelCtrl.isInit ){
			yield return 0;
		}
		this.m_ModelCtrl.UnloadBackground();
		this.m_ModelCtrl.SetupUniqueBackground( "bgMulti01" );
		while( this.m_ModelCtrl.WaitLoading() ){
			yield return 0;
		}
		for( int i=0; i<GAMEDEFINE.PARTY_MEMBER_MAX; ++i ){
			// Member order is one-based, so slot i takes member i+1 of party 1.
			this.m_ModelCtrl.SetupMultiLobbyAvatar( 1, dbMember.instance.GetMember( 1, i+1 ) );
		}

		// Every avatar starts hidden until DispAvater reveals one.
		AvatarMng.instance.ChangeDispMode( AvatarModel.DispMode.Hidden );

		isInit = true;
	}

	/// <summary>
	/// 表示切替
	/// </summary>
	protected override void SetVisible( bool visible )
	{
		if( m_visible == visible ) return;
		m_visible = visible;

		if( visible ){
			if( m_DispWaitCor == null ){
				m_DispWaitCor = this.DispWait();
				CoroutineMng.Start( m_DispWaitCor );
			}
		} else {
			if( m_DispWaitCor != null ){
				CoroutineMng.Stop( m_DispWaitCor );
				m_DispWaitCor = null;
			}
			this.DispOffWait();
		}
	}

	/// <summary>
	/// 表示待機
	/// </summary>
	IEnumerator DispWait()
	{
		while( !isInit ){
			yield return null;
		}
		m_ModelCtrl.CameraActivate();

		// Cleared on completion so a later show can start a fresh wait.
		m_DispWaitCor = null;
	}

	/// <summary>
	/// 非表示待機
	/// </summary>
	void DispOffWait()
	{
		AvatarMng.instance.ChangeDispMode( AvatarModel.DispMode.Field );

		if( m_ModelCtrl != null ) m_ModelCtrl.CameraDeactivate();
	}

	private void Load()
	{
	}

	private void Unload()
	{
		// Only acts if SceneMain obtained a controller.
		if( m_ModelCtrl == null ) return;
		m_ModelCtrl.UnloadBackground();
		m_ModelCtrl.SetupBackground();
		m_ModelCtrl.Unload();
		m_ModelCtrl.enabled = false;
	}

	private void Init()
	{

	}

	public void DispAvater( int partyorder )
	{
		AvatarMng.instance.ChangeDispMode( AvatarModel.DispMode.SubWindow_Multi );

		// ロビー
		int index = partyorder - 1;
		// partyorder is one-based, so 1 maps to slot 0, and 0 or anything above PARTY_MEMBER_MAX
		// is ignored.
		if( index < 0 || m_AvatarWaitCor.Length <= index ) return;
		if( m_AvatarWaitCor[index] == null ){
			m_AvatarWaitCor[index] = DispWaitInit( partyorder );
			CoroutineMng.Start( m_AvatarWaitCor[index] );
		}
	}

	private IEnumerator DispWaitInit( int partyorder )
	{
		// The avatar name is built from the party order; for example, partyorder 2 gives
		// "avatar12".
		AvatarModel avatar = AvatarMng.instance.GetAvatar( string.Format("avatar1{0}",partyorder) );

	 	if( avatar != null ){

			while( !isInit ){
				yield return null;
			}

			entityMember member = dbMember.instance.GetMember( 1, partyorder );
			this.m_ModelCtrl.SetupMultiLobbyAvatar( partyorder, member );
			dispAvatar.SetDirty(partyorder-1);

			// The avatar is kept hidden at alpha 0 while it is rebuilt, so it is not seen half set
			// up.
			avatar.SetDispMode( AvatarModel.DispMode.Hidden );
			avatar.SetWholeVisible(false);
			avatar.SetFixedAlpha(0f);

			// Two frames pass before readiness is polled.
			yield return null;
			yield return null;
			while( !avatar.IsReady() || avatar.IsProcessing() ){
				yield return null;
			}

			yield return null;

			// The avatar is switched to the visible sub-window mode only if nothing else has made
			// it visible, and alpha stays 0 for the fade.
			if( !avatar.IsWholeVisible() ){
				avatar.SetDispMode( AvatarModel.DispMode.SubWindow_Multi );
				avatar.SetWholeVisible(true);
				avatar.SetFixedAlpha(0f);
			}

			yield return null;
			while( !avatar.IsReady() || avatar.IsProcessing() ){
				yield return null;
			}
			avatar.StartFadeIn();
		}
		// The slot is cleared even when no avatar was found, so DispAvater can start again.
		m_AvatarWaitCor[partyorder-1] = null;


	}

	public void DispOffAvater()
	{
		// Each pending reveal is stopped and avatars avatar11 onward are hidden.
		for( int i=0; i<GAMEDEFINE.PARTY_MEMBER_MAX; ++i ){
			if( m_AvatarWaitCor[i] != null ){
				CoroutineMng.Stop( m_AvatarWaitCor[i] );
				m_AvatarWaitCor[i] = null;
			}
			AvatarModel avatar = AvatarMng.instance.GetAvatar( string.Format("avatar1{0}",i+1) );
			if( avatar != null ){
				avatar.SetDispMode( AvatarModel.DispMode.Hidden );
			}
		}
	}
}
