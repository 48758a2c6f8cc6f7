/*
 * Shows the confirmation popup for a received present: the "Mail_Popup_UI2" window, a
 * "Notice_Title_UI" title and, when ItemId is non-empty, an item icon. The caller sets Title, Body
 * and ItemId before StartScene, because Load, Init and DispWait read them. SceneMain waits for
 * every load and then builds the popup, title and icon. Showing the popup starts an
 * euiPresentConfirmList scene that displays Body, and hiding it ends that scene.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class euiPresentConfirm : euiScene
{
	public string Title{ get; set; }
	
	public string Body{ get; set; }
	
	public string ItemId{ get; set; }

	//	--Define Field.--
	private nguiObject m_ConfirmUi;
	private Transform mTrans;
	private nguiObject m_TitleUi;
	private Transform transTitle;
	
	/// <summary>
	/// Null whenever ItemId is empty, so every use of it checks for null first.
	/// </summary>
	private euiIconItem m_ItemIcon;

	public Transform cachedTransform{ get{ return mTrans; } }

	//	--Define Method.--protected
	protected override void FinalizeScene()
	{
		Unload();
	}
	
	protected override IEnumerator SceneMain()
	{
		m_transform.localScale = new Vector3( uiUtil.screenScale, uiUtil.screenScale, uiUtil.screenScale );
		
		isInit = false;
		
		Load();
		
		if ( !m_ConfirmUi.isLoaded ){ yield return WaitLoadObject( m_ConfirmUi ); }
		if ( !m_TitleUi.isLoaded   ){ yield return WaitLoadObject( m_TitleUi ); }
		// Waits until the icon layout reports itself enabled. The property is only read when the
		// icon exists.
		if ( m_ItemIcon != null ){ while( !isItemIconLoaded ){ yield return null; } }
		
		//	エラー処理.
		if ( m_ConfirmUi.isError ){ EndScene(); yield break; }
		// A load error ends the scene without building anything; icon loading has no error check
		// here.
		if ( m_TitleUi.isError   ){ EndScene(); yield break; }
		
		Init();
		InitTitle();
		if ( m_ItemIcon != null ){ InitItemIcon(); }
		
		isInit = true;
	}
	
	protected override void SetVisible(bool visible)
	{
		if ( m_visible == visible ){ return; }
		
		m_visible = visible;
		
		if( visible )
		{
			ChangeLoadPriority( m_ConfirmUi );
			ChangeLoadPriority( m_TitleUi );
			
			// The icon has its own loader, so its priority is raised separately from the two UI
			// objects.
			if ( m_ItemIcon != null ){ m_ItemIcon.ChangeLoadPriority( 10 ); }
			
			if ( m_DispWaitCor == null ){ m_DispWaitCor = DispWait(); CoroutineMng.Start( m_DispWaitCor ); }
		}
		else
		{
			if ( m_DispWaitCor != null ){ CoroutineMng.Stop( m_DispWaitCor ); m_DispWaitCor = null; }
			DispOffWait();
		}
	}
	
	private IEnumerator m_DispWaitCor = null;
	
	private IEnumerator DispWait()
	{
		SingletonMonoBehaviour< nguiMng >.instance.FadeOut( this, 1f, 0.375f );
		
		while ( !isInit ){ yield return null; }
		
		uiUtil.SetActive( mTrans, true );
		uiUtil.SetActive( transTitle, true );
		uiUtil.PlayAnim( mTrans, "open" );
		uiUtil.PlayAnim( transTitle, "open" );
		
		if ( m_ItemIcon != null ){ m_ItemIcon.Disp(); }
		
		// Body is shown by this child list scene rather than by a label on the popup.
		euiPresentConfirmList listUi = SingletonMonoBehaviour< nguiMng >.instance.StartMissingScene< euiPresentConfirmList >();
		if ( listUi != null )
		{
			listUi.Body = Body;
			listUi.Disp();
		}
		
		m_DispWaitCor = null;
	}

	private void DispOffWait()
	{
		euiPresentConfirmList listUi = SingletonMonoBehaviour< nguiMng >.instance.GetScene< euiPresentConfirmList >();
		if ( listUi != null )
		{
			listUi.EndScene();
		}
		
		// These null checks cover a hide that happens before Init has assigned the transforms.
		if ( mTrans != null ){ uiUtil.PlayAnim( mTrans, "close" ); }
		if ( transTitle != null ){ uiUtil.PlayAnim( transTitle, "close" ); }
		
		if ( mTrans != null ){ uiUtil.SetActive( mTrans, false ); }
		if ( transTitle != null ){ uiUtil.SetActive( transTitle, false ); }
		
		SingletonMonoBehaviour< nguiMng >.instance.FadeIn( this, 0.375f );
	}

	public override bool IsActive()
	{
		return uiUtil.IsActive( m_ConfirmUi );
	}
	
	//	--Define Method.--private
	private void Load()
	{
		if ( m_ConfirmUi == null ){ m_ConfirmUi = LoadObject( "Mail_Popup_UI2" ); }
		if ( m_TitleUi   == null ){ m_TitleUi   = LoadObject( "Notice_Title_UI" ); }
		
		// An icon layout is created only for a non-empty ItemId, which is converted through
		// Earth.Item.GetItemId.
		if ( string.IsNullOrEmpty( ItemId ) ){ m_ItemIcon = null; }
		else
		{
			m_ItemIcon = AddLayout< euiIconItem >();
			m_ItemIcon.Load();
			m_ItemIcon.UpdateIconPanel( Earth.Item.GetItemId( ItemId ) );
		}
	}
	
	private bool isItemIconLoaded{ get{ if ( !m_ItemIcon.isEnable ){ return false; } return true; } }
	
	private void Unload()
	{
		DestroyObject( ref m_ConfirmUi );
		DestroyObject( ref m_TitleUi );
		
		if ( m_ItemIcon != null )
		{
			m_ItemIcon.Unload();
			m_ItemIcon = null;
		}
	}
	
	private void Init()
	{
		m_ConfirmUi.Instantiate( gameObject );

		Transform trans = mTrans = m_ConfirmUi.transform;
		
		uiUtil.SetActive( trans, false );
		
        trans.localPosition = new Vector3(0f,0f);
        
		euiButton.AddTouchEventOnce( trans, "Offset/Popup_001/Button_Back", OnTouchBack );
        euiButton.SetBackButton( trans, "Offset/Popup_001/Button_Back" );
        
		uiUtil.SetActive( trans, "Offset/Popup_001", true );
		uiUtil.SetActive( trans, "Offset/Popup_002", false );
		uiUtil.SetActive( trans, "Offset/Popup_004", false );
		
		// The placeholder image is shown only when no item icon takes its place in the popup.
		if ( string.IsNullOrEmpty( ItemId ) ){ uiUtil.SetActive( trans, "Offset/Popup_001/Rabbit_Img", true ); }
		else{ uiUtil.SetActive( trans, "Offset/Popup_001/Rabbit_Img", false ); }
        
		uiUtil.InitAnim( trans, new string[]{ "idle_out", "open", "close" } );

		uiUtil.SetLabelText( trans, "Offset/Popup_001/label_Txt", Title );
		
		uiUtil.SetLabelMsg( trans, "Offset/Popup_001/Button_Back/Back_Label", "SYS_CLOSE" );
	}
	
	private void InitTitle()
	{
		// The title is parented under the popup's "Offset" so it moves with the popup. Its depth
		// is set one above Message_Win so it draws over that window.
		m_TitleUi.Instantiate( m_ConfirmUi.transform.FindChild( "Offset" ).gameObject );
        
		Transform trans = transTitle = m_TitleUi.transform;

		uiUtil.SetActive( trans, false );

		trans.localPosition = new Vector3(0f,176f);

		uiUtil.InitAnim( trans, new string[]{ "idle_out", "open", "close" } );

		Transform tmpTrans = m_ConfirmUi.transform.FindChild( "Offset/Popup_001/Window/Message_Win" );
		if ( tmpTrans != null )
		{
			UIWidget comp = tmpTrans.GetComponent<UIWidget>();
			if ( comp != null )
			{
				uiUtil.SetDepthMin( trans, "Offset/Img_Title", comp.depth + 1 );
			}
		}

		uiUtil.SetLabelMsg( trans, "Offset/Img_Title/Label", "SYS_CONFIRM" );
	}
	
	private void InitItemIcon()
	{
		Transform popUiTrans = mTrans.FindChild( "Offset/Popup_001" );
		
		uiUtil.SetParent( m_ItemIcon.trans, popUiTrans );
		m_ItemIcon.trans.localPosition = new Vector3( -188f, 82f ); //	場所がアイテム画像にかぶるので変更.
		
		// Renames the icon object after its item id and turns off every icon extra, including
		// touch.
		m_ItemIcon.gameObject.name = m_ItemIcon.GetItemId;
		
		m_ItemIcon.useSkillPanel = true;
		
		m_ItemIcon.dispSetting.dispNew         = false;
		m_ItemIcon.dispSetting.dispCount       = false;
		m_ItemIcon.dispSetting.dispName        = false;
		m_ItemIcon.dispSetting.dispRare        = false;
		m_ItemIcon.dispSetting.touchEnable     = false;
	}
	
	private void OnTouchBack( GameObject obj )
	{
		EndScene();
	}
}
