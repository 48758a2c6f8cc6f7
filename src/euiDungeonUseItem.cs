/*
 * Scene that shows a yes or no popup for using an item in a dungeon, with the owned count, the
 * amount to use and the count left afterwards. SceneMain loads the popup prefab and the item
 * sprite, builds the popup hidden and sets isInit; SetVisible then fades the screen, waits for
 * isInit, fills in the item details and shows the popup. The answer goes to OnEndAction before the
 * scene ends. SetUseItemInfo must be called before the scene starts so Load requests the item's
 * sprite.
 */
using System;
using System.Collections;
using UnityEngine;

public class euiDungeonUseItem : euiScene
{
	//################################################################

	//prefab
	nguiObject m_PopUi;

	Transform mTrans;



	/// <summary>
	/// Set once through SetUseItemInfo; when null the popup shows no item and counts of 0.
	/// </summary>
	public Earth.Json.Item m_UseItem = null;


	public Action<bool> OnEndAction = null;




	//################################################################
	public euiDungeonUseItem()
	{
	}


	public Transform cachedTransform { get { return mTrans; } }

	//################################################################

	protected override void FinalizeScene()
	{
		Unload();
	}

	/// <summary>
	/// If the popup fails to load, the scene ends without calling Init, so isInit stays false.
	/// </summary>
	protected override IEnumerator SceneMain()
	{
		m_transform.localScale = new Vector3( uiUtil.screenScale, uiUtil.screenScale, uiUtil.screenScale );
		isInit = false;

		Load();


		if( !m_PopUi.isLoaded )
		{
			yield return WaitLoadObject( m_PopUi );
		}
		
		if( m_UseItem != null )
		{
			if( !IsLoadedSprite(m_UseItem.itemId) )
			{
				yield return WaitLoadSprite( m_UseItem.itemId );
			}
		}
		
		
		//失敗時は戻る
		if( m_PopUi.isError )
		{
			EndScene();
			yield break;
		}

		Init();
		
		isInit = true;
	}

	/// <summary>
	/// Showing starts DispWait unless one is already pending; hiding stops a pending one so it
	/// cannot show the popup after the hide.
	/// </summary>
	protected override void SetVisible( bool visible )
	{
		if( m_visible == visible ) return;
		m_visible = visible;

		if( visible )
		{
			ChangeLoadPriority( m_PopUi );

			if( DispWaitCor == null )
			{
				DispWaitCor = DispWait();
				CoroutineMng.Start( DispWaitCor );
			}



		}
		else
		{
			if( DispWaitCor != null )
			{
				CoroutineMng.Stop( DispWaitCor );
				DispWaitCor = null;
			}

			DispOffWait();
		}
	}
	IEnumerator DispWaitCor = null;
	/// <summary>
	/// Keeps waiting until Init has built the popup, so a show request made during loading only
	/// delays the display.
	/// </summary>
	IEnumerator DispWait()
	{
		//start fadeout
		SingletonMonoBehaviour<nguiMng>.instance.FadeOut( this, 1f, 0.375f );

		//書き換わるまで待つ
		while( !isInit ) yield return null;

		
		//表示設定
		UpdateUseItemInfo();
		
		uiUtil.SetActive( mTrans, true );


		// Cleared so the next SetVisible(true) can start a new wait.
		DispWaitCor = null;
	}
	
	void DispOffWait()
	{
		uiUtil.SetActive( mTrans, false );
		
		//start fadein
		SingletonMonoBehaviour<nguiMng>.instance.FadeIn( this, 0.375f );
	}

	public override bool IsActive()
	{
		return uiUtil.IsActive( m_PopUi );
	}


	//################################################################
	void Load()
	{
		if( m_PopUi == null )
		{
			m_PopUi = LoadObject( "Starting_Use_Popup" );
		}
		if( m_UseItem != null )
		{
			LoadSprite( m_UseItem.itemId , 10 );
		}
		
	}

	void Unload()
	{
		DestroyObject( ref m_PopUi  );
	}

	/// <summary>
	/// Creates the popup under this scene's object and caches its transform in mTrans, which
	/// DispWait, DispOffWait and UpdateUseItemInfo use. The root stays hidden until DispWait shows
	/// it.
	/// </summary>
	void Init()
	{
		m_PopUi.Instantiate( gameObject );

		Transform t = mTrans = m_PopUi.transform;
		

		uiUtil.SetActive( t, false );
		
		uiUtil.SetActive( t, "Offset/Return_set",     false );
		uiUtil.SetActive( t, "Offset/Title_set",      true );
		uiUtil.SetActive( t, "Offset/Use_Item_set",   true );

		//######
		t.localPosition = new Vector3( 0f , 250f );
		
		euiButton.AddTouchEventOnce( t, "Offset/Use_Item_set/Btn_GiveUp01", OnTouchNo );
		euiButton.AddTouchEventOnce( t, "Offset/Use_Item_set/Btn_GiveUp02", OnTouchYes );

		
		//セットデータ
		uiUtil.SetLabelMsg( t, "Offset/Title_set/Label", "SYS_CONFIRM" );

		uiUtil.SetLabelMsg( t, "Offset/Use_Item_set/Btn_GiveUp01/Label", "SYS_NO" );
		uiUtil.SetLabelMsg( t, "Offset/Use_Item_set/Btn_GiveUp02/Label", "SYS_YES" );

	}
	/// <summary>
	/// Owned counts come from the user's inventory for the item id. Owning 5 and using 2 shows 5 as
	/// the base count and 3 as the count after use; an item not owned shows 0 and -2.
	/// </summary>
	void UpdateUseItemInfo()
	{
		string gemID = null;
		int gemVal = 0;
		if( m_UseItem != null )
		{
			gemID = m_UseItem.itemId;
			gemVal = m_UseItem.itemCnt;
		}
		
		string bef_gemID = null;
		int bef_gemVal = 0;
		
		infoItem inf = SingletonMonoBehaviour<dbUser>.instance.GetItem( gemID );
		if( inf != null ) 
		{
			bef_gemID = inf.mItem.id;
			bef_gemVal = inf.num;
		}
		
		
		uiUtil.SetSprite( mTrans, "Offset/Use_Item_set/Info_Set/Num_Obj/TicketIcon1" , gemID );

		//お使いのアイテム[<item:{item}> <num:{num}>個]
		msgMng.instance.InsertMsg( "item" , gemID , eMsgKind.Item );
		// Each group of InsertMsg calls supplies the placeholder values for the SetLabelMsg that
		// follows it.
		msgMng.instance.InsertMsg( "num" , gemVal );
		uiUtil.SetLabelMsg( mTrans, "Offset/Use_Item_set/Giveup_Label03", "SYS_DUNGEON_USE_ITEM_CONFIRM" );


		//所持数
		msgMng.instance.InsertMsg( "item" , gemID , eMsgKind.Item );
		uiUtil.SetLabelMsg( mTrans, "Offset/Use_Item_set/Info_Set/Have_Info/Gem_Label", "SYS_GACYA_ITEM_NUM_2" );

		uiUtil.SetLabelNum( mTrans, "Offset/Use_Item_set/Info_Set/Have_Info/Num_Label", bef_gemVal );

		//ユニット
		uiUtil.SetLabelMsg( mTrans, "Offset/Use_Item_set/Info_Set/Have_Info/Static_Label", Earth.Item.GetUnitMsgID( bef_gemID ) );


		uiUtil.SetLabelMsg( mTrans, "Offset/Use_Item_set/Info_Set/Num_Obj/Txt01_Label", "SYS_SORT_HAVE_ASC" );
		msgMng.instance.InsertMsg( "item" , bef_gemID , eMsgKind.Item );
		
		//使用数[<item:{item}>使用]
		msgMng.instance.InsertMsg( "item" , gemID , eMsgKind.Item );
		uiUtil.SetLabelMsg( mTrans, "Offset/Use_Item_set/Info_Set/Use_Info/Use_Label", "SYS_DUNGEON_USE_ITEM_EXEC" );

		uiUtil.SetLabelNum( mTrans, "Offset/Use_Item_set/Info_Set/Use_Info/Num_Label", gemVal );

		//ユニット
		uiUtil.SetLabelMsg( mTrans, "Offset/Use_Item_set/Info_Set/Use_Info/Static_Label", Earth.Item.GetUnitMsgID( gemID ) );

		//使用前個数表示
		uiUtil.SetLabelNum( mTrans, "Offset/Use_Item_set/Info_Set/Num_Obj/Base_Label" , bef_gemVal );

		//使用後個数表示
		uiUtil.SetLabelNum( mTrans, "Offset/Use_Item_set/Info_Set/Num_Obj/Plus_Label" , (bef_gemVal - gemVal)  );
	}

	/// <summary>
	/// Tells the caller false (declined) before ending the scene.
	/// </summary>
	void OnTouchNo( GameObject obj )
	{
		if( OnEndAction != null ) OnEndAction(false);
		EndScene();
	}

	/// <summary>
	/// Tells the caller true (accepted) before ending the scene.
	/// </summary>
	void OnTouchYes( GameObject obj )
	{
		if( OnEndAction != null ) OnEndAction(true);
		EndScene();
	}

	//#############################
	//obj
	public void SetUseItemInfo( string itemId , int itemCnt )
	{
		// Only the first call takes effect; later calls are ignored while an item is already set.
		if( m_UseItem == null )
		{
			m_UseItem = new Earth.Json.Item( itemId , itemCnt );
		
		}
	}
	
	//default
	public void Open( Action<bool> onEndAction = null )
	{
		// Replaces any earlier callback, so only the latest caller of Open receives the answer.
		OnEndAction = onEndAction;

		Disp();
	}
}
