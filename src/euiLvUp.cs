/*
 * Shows a level-up banner for one party member, then one pop-up for each stat that grew. A caller
 * picks a layout with DispTopMenuMode, DispSubPartyMode or DispOnPos. Each stores a base position
 * and five pop-up offsets, then starts LvUpStart. LvUpStart turns the experience before and after
 * into levels, builds a Diff and creates a hidden pop-up for each stat that went up. SceneMain
 * loads the banner. Once the scene is visible, DispWait runs the banner once per level gained,
 * waits for the jingle, reveals the pop-ups half a second apart and ends the scene.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class euiLvUp : euiScene
{
	/// <summary>
	/// Holds how much each stat changed between two level entries, as after minus before. Only
	/// positive values get a pop-up.
	/// </summary>
	class Diff
	{
		public enum ParamType
		{
			STR,
			AGI,
			VIT,
			DEX,
			MAXHP,
			MATK,
			MHEAL,
			LUCK
		};

		public int str { get; set; }
		public int agi { get; set; }
		public int vit { get; set; }
		public int dex { get; set; }
		public int maxhp { get; set; }
		public int matk { get; set; }
		public int mheal { get; set; }
		public int luck { get; set; }

		/// <summary>
		/// Number of levels gained. The constructor leaves it unset, so LvUpStart fills it in.
		/// CallBackLvUpAnime counts it down to decide when the banner is finished.
		/// </summary>
		public int lvup { get; set; }

		public Diff( entityLevel before, entityLevel after ){
			str   = after.str   - before.str;
			agi   = after.agi   - before.agi;
			vit   = after.vit   - before.vit;
			dex   = after.dex   - before.dex;
			maxhp = after.maxhp - before.maxhp;
			matk  = after.matk  - before.matk;
			mheal = after.mheal - before.mheal;
			luck  = after.luck  - before.luck;
		}
	}

	/// <summary>
	/// Banner prefab, loaded in Load and instantiated in Init.
	/// </summary>
	private nguiObject m_LvUpUi;
	/// <summary>
	/// Loaded only so the pop-up prefab is ready early. LvUpStart waits on it before CreatePopUpObj
	/// loads its own copy of each pop-up.
	/// </summary>
	private nguiObject m_preLoadUi;
	/// <summary>
	/// Banner root transform, set in Init. DispWait and CallBackLvUpAnime show and hide it.
	/// </summary>
	private Transform mLvUpTrans = null;

	/// <summary>
	/// Pop-ups in the order they were created. The count also sets the depth and the position rule
	/// for the next pop-up.
	/// </summary>
	private List<nguiObject> m_PopUpObjList = new List<nguiObject>();

	/// <summary>
	/// Set by CallBackLvUpAnime after the last level's banner cycle; DispWait polls it.
	/// </summary>
	private bool m_LvUpEnd = false;
	/// <summary>
	/// Pop-ups still showing. DispWait sets it to the list count, and each pop-up's animation
	/// callback lowers it by one.
	/// </summary>
	private int m_PopUpDispCnt = 0;
	/// <summary>
	/// Five offsets from m_BasePos, filled by whichever Disp* method was called. Index 0 is always
	/// used for the first pop-up.
	/// </summary>
	private Vector3[] m_PopupPos;

	private Diff m_ParamDiff;

	/// <summary>
	/// Non-null while DispWait is running, so SetVisible neither starts a second copy nor stops one
	/// that has ended.
	/// </summary>
	private IEnumerator m_DispWaitCor = null;

	/// <summary>
	/// Index chosen for the current pop-up. m_AfterSeed keeps the previous index so that two
	/// pop-ups in a row never share a spot.
	/// </summary>
	private int m_RandSeed = 0;
	private int m_AfterSeed = 0;

	/// <summary>
	/// Screen position of the banner. Pop-up positions are built from it.
	/// </summary>
	private Vector3 m_BasePos = new Vector3();

	/// <summary>
	/// Party slot passed to dbMember.GetUser when looking up the member's class.
	/// </summary>
	public int PartyOrder { get; set; }

	protected override void FinalizeScene()
	{
		Unload();
	}

	public override int loadPriority
	{
		get
		{
			return	10;
		}
	}

	/// <summary>
	/// Sets isInit only after the banner has loaded and been instantiated. DispWait waits on that
	/// flag, so showing the scene early is safe. If loading fails, the scene ends without Init.
	/// </summary>
	protected override IEnumerator SceneMain()
	{
		isInit = false;

		Load();

		if( !m_LvUpUi.isLoaded ){
			yield return WaitLoadObject( m_LvUpUi );
		}

		if( m_LvUpUi.isError ){
			EndScene();
			yield break;
		}

		Init();

		isInit = true;
	}

	/// <summary>
	/// Showing the scene starts DispWait at most once. Hiding it stops DispWait and hides the
	/// banner. Pop-ups already shown are left as they are.
	/// </summary>
	protected override void SetVisible( bool visible )
	{	
		if( m_visible == visible ){
			return;
		}
		m_visible = visible;

		if( visible == true ){
			if( m_DispWaitCor == null ){
				m_DispWaitCor = DispWait();
				CoroutineMng.Start( m_DispWaitCor );
			}
		} else {
			if( m_DispWaitCor != null ){
				CoroutineMng.Stop( m_DispWaitCor );
				m_DispWaitCor = null;
			}
			uiUtil.SetActive( mLvUpTrans,  false );
		}
	}

	/// <summary>
	/// Runs the display in order: banner, jingle, pop-ups, end. Each stage waits on a flag or timer
	/// that other members set.
	/// </summary>
	private IEnumerator DispWait()
	{
		while( isInit == false ){
			yield return null;
		}

		// Uses the base position stored by whichever Disp* method was called.
		mLvUpTrans.localPosition = m_BasePos;

		uiUtil.SetActive( mLvUpTrans,  true );

		m_LvUpEnd = false;
		// Released by CallBackLvUpAnime once each level gained has had its banner cycle.
		while( m_LvUpEnd == false ){
			yield return null;
		}
		uiUtil.SetActive( mLvUpTrans,  false );

		//SE終了待ち
		while( SingletonMonoBehaviour<SoundMng>.instance.IsJingle( true ) == true ){
			yield return null;
		}

		// Set before any pop-up is shown, so CallBackPopUpAnime counts down from the full number.
		// With three pop-ups, DispOff runs when the third one finishes.
		m_PopUpDispCnt = m_PopUpObjList.Count;

		// Loops over a copy of the list, so nothing that changes the list during the half-second
		// waits can break the loop.
		List<nguiObject> tmp = new List<nguiObject>( m_PopUpObjList ); 
		foreach( nguiObject obj in tmp ){
			yield return new WaitForSeconds( 0.5f );
			SingletonMonoBehaviour<SoundMng>.instance.PlaySE( "LV_FUKIDASHI", -1.0f, -1.0f );
			uiUtil.SetActive( obj.transform,  true );
		}

		// Cleared before the last wait. A later hide then no longer stops this coroutine, and
		// EndScene still runs.
		m_DispWaitCor = null;

		//全てのポップアップ表示終了を待つ
		yield return new WaitForSeconds( 0.5f );
		
		EndScene();
	}

	public override bool IsActive()
	{
		return ( uiUtil.IsActive( m_LvUpUi ) );
	}

	private void Load()
	{
		if( m_LvUpUi == null ){
			m_LvUpUi = LoadObject( "LvUP" );
		}
		if( m_preLoadUi == null ){
			m_preLoadUi = LoadObject( "LvUP_Param" );
		}
	}

	private void Unload()
	{
		DestroyObject( ref m_LvUpUi );
		DestroyObject( ref m_preLoadUi );
		DestroyObjects( ref m_PopUpObjList );
	}

	/// <summary>
	/// Instantiates the banner under this scene hidden and scaled to the screen, and hooks its
	/// animation callback.
	/// </summary>
	private void Init()
	{	
		m_LvUpUi.Instantiate( this.gameObject );
		uiUtil.SetActive( m_LvUpUi.transform,  false );

		Transform root = mLvUpTrans = m_LvUpUi.transform;
		root.localScale = Vector3.one * euiLayoutBase.screenScale;

		uiUtil.RegisterAnimCallBack( root, CallBackLvUpAnime );
	}

	/// <summary>
	/// Hides the banner after each animation and counts one level off. If levels remain, it turns
	/// the banner back on for another cycle. With lvup 2 the banner runs twice before m_LvUpEnd is
	/// set.
	/// </summary>
	private void CallBackLvUpAnime( GameObject obj, string tag )
	{
		uiUtil.SetActive( mLvUpTrans,  false );
		m_ParamDiff.lvup--;
		if( m_ParamDiff.lvup > 0 ){
			uiUtil.SetActive( mLvUpTrans,  true );
		} else {
			m_LvUpEnd = true;
		}
	}

	/// <summary>
	/// Hides the finished pop-up. When the last one is done, DispOff is called.
	/// </summary>
	private void CallBackPopUpAnime( GameObject obj, string tag )
	{
		uiUtil.SetActive( obj, false );
		m_PopUpDispCnt--;
		if( 0 >= m_PopUpDispCnt ){
			DispOff();
		}
	}

	/// <summary>
	/// Works out how many levels and stats were gained, sets up the pop-ups, then calls Disp. It
	/// returns without showing anything if the member is not found or no level was gained.
	/// </summary>
	private IEnumerator LvUpStart( int beforeExp, int afterExp )
	{
		if( !m_preLoadUi.isLoaded ){
			euiLayoutBase.ChangeLoadPriority( m_preLoadUi, 10 );
			yield return WaitLoadObject( m_preLoadUi );
		} 

		if( m_preLoadUi.isError ){
			EndScene();
			yield break;
		}

		//stata.classidを取得するため
		entityMember stata = SingletonMonoBehaviour<dbMember>.instance.GetUser( 1, PartyOrder );
		if (stata == null)
		{
			yield break;
		}

		if (m_PopUpObjList == null) {
			m_PopUpObjList = new List<nguiObject>();
		}
		
		entityLevel beforeLevel = SingletonMonoBehaviour<dbLevel>.instance.GetLevel( stata.classid, beforeExp );
		entityLevel afterLevel = SingletonMonoBehaviour<dbLevel>.instance.GetLevel( stata.classid, afterExp );
		// Both levels use the same class, so the difference counts only levels gained from
		// experience. Before level 4 and after level 6 gives 2.
		int lvup = afterLevel.level - beforeLevel.level;

		// No level gained: nothing is created and Disp is not called. Unlike a load error, this
		// does not end the scene.
		if( 0 >= lvup ){
			yield break;
		}
		
		//レベルアップトリガー設定
		SingletonMonoBehaviour<ScenarioMng>.instance.CallTrigger(Scenario.TRIGGER_TYPE.OPEN_LEVEL_UP, afterLevel.level.ToString(), null);

		m_ParamDiff = new Diff( beforeLevel, afterLevel );
		// Set here rather than in the constructor. CallBackLvUpAnime counts this value down.
		m_ParamDiff.lvup = lvup;

		// Pop-ups are created in this fixed stat order. DispWait reveals them in the same order.
		CreatePopUpObj( m_ParamDiff.str, Diff.ParamType.STR );
		CreatePopUpObj( m_ParamDiff.agi, Diff.ParamType.AGI );
		CreatePopUpObj( m_ParamDiff.vit, Diff.ParamType.VIT );
		CreatePopUpObj( m_ParamDiff.dex, Diff.ParamType.DEX );
		CreatePopUpObj( m_ParamDiff.maxhp, Diff.ParamType.MAXHP );
		CreatePopUpObj( m_ParamDiff.matk, Diff.ParamType.MATK );
		CreatePopUpObj( m_ParamDiff.mheal, Diff.ParamType.MHEAL );
		CreatePopUpObj( m_ParamDiff.luck, Diff.ParamType.LUCK );

		Disp();
	}

	/// <summary>
	/// Builds one hidden pop-up for a stat that rose. A diff of zero or less creates nothing.
	/// Position, depth and callback all depend on how many pop-ups already exist.
	/// </summary>
	private void CreatePopUpObj( int diff, Diff.ParamType type )
	{
		if( 0 >= diff ){
			return;
		}
		// Each pop-up loads its own copy of the prefab, and that copy goes into m_PopUpObjList.
		nguiObject popUpObj = LoadObject( "LvUP_Param" );
		popUpObj.Instantiate( this.gameObject );
		uiUtil.SetActive( popUpObj.transform,  false );

		Transform root = popUpObj.transform;

		// Every case fills the same label message with a stat name and the gain. The cases differ
		// only in the stat name key and the three tint colours.
		switch( type ){
		case Diff.ParamType.STR:
			// Both InsertMsg calls come before SetLabelMsg, so their values are already inserted
			// when the label is filled from SYS_LVUP_PARAM.
			SingletonMonoBehaviour<msgMng>.instance.InsertMsg( "param", SingletonMonoBehaviour<msgMng>.instance.GetMsg( "SYS_JOB_PARAM_STR" ), eMsgKind.NONE);
			SingletonMonoBehaviour<msgMng>.instance.InsertMsg( "num", diff );

			uiUtil.SetLabelMsg( root, "Offset/ParamInfo_Img/Param Label", "SYS_LVUP_PARAM" );
			uiUtil.SetSpriteColor( root, "Offset/ParamInfo_Img", (Color)( new Color32( 255, 184, 184, 255 ) ) );
			uiUtil.SetLabelOutlineColor( root, "Offset/ParamInfo_Img/Param Label", (Color)( new Color32( 255, 82, 82, 255 ) ) );
			uiUtil.SetSpriteColor( root, "Offset/ParamInfo_Img/ParamInfo_Img_Add", (Color)( new Color32( 255, 184, 184, 255 ) ) );
			break;
		case Diff.ParamType.AGI:
			SingletonMonoBehaviour<msgMng>.instance.InsertMsg( "param", SingletonMonoBehaviour<msgMng>.instance.GetMsg( "SYS_JOB_PARAM_AGI" ), eMsgKind.NONE);
			SingletonMonoBehaviour<msgMng>.instance.InsertMsg( "num", diff );

			uiUtil.SetLabelMsg( root, "Offset/ParamInfo_Img/Param Label", "SYS_LVUP_PARAM" );
			uiUtil.SetSpriteColor( root, "Offset/ParamInfo_Img", (Color)( new Color32( 180, 255, 130, 255 ) ) );
			uiUtil.SetLabelOutlineColor( root, "Offset/ParamInfo_Img/Param Label", (Color)( new Color32( 100, 146, 0, 255 ) ) );
			uiUtil.SetSpriteColor( root, "Offset/ParamInfo_Img/ParamInfo_Img_Add", (Color)( new Color32( 180, 255, 130, 255 ) ) );
			break;
		case Diff.ParamType.VIT:
			SingletonMonoBehaviour<msgMng>.instance.InsertMsg( "param", SingletonMonoBehaviour<msgMng>.instance.GetMsg( "SYS_JOB_PARAM_VIT" ), eMsgKind.NONE);
			SingletonMonoBehaviour<msgMng>.instance.InsertMsg( "num", diff );

			uiUtil.SetLabelMsg( root, "Offset/ParamInfo_Img/Param Label", "SYS_LVUP_PARAM" );
			uiUtil.SetSpriteColor( root, "Offset/ParamInfo_Img", (Color)( new Color32( 178, 200, 255, 255 ) ) );
			uiUtil.SetLabelOutlineColor( root, "Offset/ParamInfo_Img/Param Label", (Color)( new Color32( 56, 168, 204, 255 ) ) );
			uiUtil.SetSpriteColor( root, "Offset/ParamInfo_Img/ParamInfo_Img_Add", (Color)( new Color32( 178, 200, 255, 255 ) ) );
			break;
		case Diff.ParamType.DEX:
			SingletonMonoBehaviour<msgMng>.instance.InsertMsg( "param", SingletonMonoBehaviour<msgMng>.instance.GetMsg( "SYS_JOB_PARAM_DEX" ), eMsgKind.NONE);
			SingletonMonoBehaviour<msgMng>.instance.InsertMsg( "num", diff );

			uiUtil.SetLabelMsg( root, "Offset/ParamInfo_Img/Param Label", "SYS_LVUP_PARAM" );
			uiUtil.SetSpriteColor( root, "Offset/ParamInfo_Img", (Color)( new Color32( 255, 174, 255, 255 ) ) );
			uiUtil.SetLabelOutlineColor( root, "Offset/ParamInfo_Img/Param Label", (Color)( new Color32( 204, 88, 220, 255 ) ) );
			uiUtil.SetSpriteColor( root, "Offset/ParamInfo_Img/ParamInfo_Img_Add", (Color)( new Color32( 255, 174, 255, 255 ) ) );
			break;
		case Diff.ParamType.MAXHP:
			SingletonMonoBehaviour<msgMng>.instance.InsertMsg( "param", SingletonMonoBehaviour<msgMng>.instance.GetMsg( "SYS_JOB_PARAM_MAXHP" ), eMsgKind.NONE);
			SingletonMonoBehaviour<msgMng>.instance.InsertMsg( "num", diff );

			uiUtil.SetLabelMsg( root, "Offset/ParamInfo_Img/Param Label", "SYS_LVUP_PARAM" );
			uiUtil.SetSpriteColor( root, "Offset/ParamInfo_Img", (Color)( new Color32( 130, 255, 165, 255 ) ) );
			uiUtil.SetLabelOutlineColor( root, "Offset/ParamInfo_Img/Param Label", (Color)( new Color32( 0, 178, 54, 255 ) ) );
			uiUtil.SetSpriteColor( root, "Offset/ParamInfo_Img/ParamInfo_Img_Add", (Color)( new Color32( 130, 255, 165, 255 ) ) );
			break;
		case Diff.ParamType.MATK:
			SingletonMonoBehaviour<msgMng>.instance.InsertMsg( "param", SingletonMonoBehaviour<msgMng>.instance.GetMsg( "SYS_JOB_PARAM_MATK" ), eMsgKind.NONE);
			SingletonMonoBehaviour<msgMng>.instance.InsertMsg( "num", diff );

			uiUtil.SetLabelMsg( root, "Offset/ParamInfo_Img/Param Label", "SYS_LVUP_PARAM" );
			uiUtil.SetSpriteColor( root, "Offset/ParamInfo_Img", (Color)( new Color32( 255, 176, 134, 255 ) ) );
			uiUtil.SetLabelOutlineColor( root, "Offset/ParamInfo_Img/Param Label", (Color)( new Color32( 182, 94, 36, 255 ) ) );
			uiUtil.SetSpriteColor( root, "Offset/ParamInfo_Img/ParamInfo_Img_Add", (Color)( new Color32( 255, 176, 134, 255 ) ) );
			break;
		case Diff.ParamType.MHEAL:
			SingletonMonoBehaviour<msgMng>.instance.InsertMsg( "param", SingletonMonoBehaviour<msgMng>.instance.GetMsg( "SYS_JOB_PARAM_MHEAL" ), eMsgKind.NONE);
			SingletonMonoBehaviour<msgMng>.instance.InsertMsg( "num", diff );

			uiUtil.SetLabelMsg( root, "Offset/ParamInfo_Img/Param Label", "SYS_LVUP_PARAM" );
			uiUtil.SetSpriteColor( root, "Offset/ParamInfo_Img", (Color)( new Color32( 130, 255, 165, 255 ) ) );
			uiUtil.SetLabelOutlineColor( root, "Offset/ParamInfo_Img/Param Label", (Color)( new Color32( 0, 140, 178, 255 ) ) );
			uiUtil.SetSpriteColor( root, "Offset/ParamInfo_Img/ParamInfo_Img_Add", (Color)( new Color32( 130, 255, 165, 255 ) ) );
			break;
		case Diff.ParamType.LUCK:
			SingletonMonoBehaviour<msgMng>.instance.InsertMsg( "param", SingletonMonoBehaviour<msgMng>.instance.GetMsg( "SYS_JOB_PARAM_LUCK" ), eMsgKind.NONE);
			SingletonMonoBehaviour<msgMng>.instance.InsertMsg( "num", diff );

			uiUtil.SetLabelMsg( root, "Offset/ParamInfo_Img/Param Label", "SYS_LVUP_PARAM" );
			uiUtil.SetSpriteColor( root, "Offset/ParamInfo_Img", (Color)( new Color32( 130, 180, 255, 255 ) ) );
			uiUtil.SetLabelOutlineColor( root, "Offset/ParamInfo_Img/Param Label", (Color)( new Color32( 0, 154, 234, 255 ) ) );
			uiUtil.SetSpriteColor( root, "Offset/ParamInfo_Img/ParamInfo_Img_Add", (Color)( new Color32( 130, 180, 255, 255 ) ) );
			break;
		}

		root.localScale = Vector3.one * euiLayoutBase.screenScale;

		Vector3 pos = m_BasePos;
		Vector3 offsetPos = new Vector3();
		// The first pop-up goes at index 0 and resets the seeds. Each later one takes a random
		// offset that differs from the one before.
		if( m_PopUpObjList.Count == 0 ){
			offsetPos = InitDrowPos();
		} else {
			offsetPos = RandomDrowPos();
		}
		// Offsets are scaled by the screen scale, while m_BasePos already holds screen
		// coordinates.
		pos.x += offsetPos.x * uiUtil.screenScale;
		pos.y += offsetPos.y * uiUtil.screenScale;
		root.localPosition = pos;

		// Each new pop-up gets a depth 5 higher than the one before: 0, 5, 10 and so on.
		int coef = m_PopUpObjList.Count * 5;
		uiUtil.SetDepth( root.gameObject, coef );

		uiUtil.RegisterAnimCallBack( root, CallBackPopUpAnime );

		m_PopUpObjList.Add( popUpObj );
	}

	Vector3 InitDrowPos(){
		m_RandSeed = 0;
		m_AfterSeed = 0;
		return m_PopupPos[ 0 ];
	}
	
	/// <summary>
	/// Random.Range with int arguments excludes the upper bound, so the index is 0 to 4. If it
	/// repeats the previous index, it steps to the next one, wrapping to 0. Previous 4, roll 4
	/// gives 0. After InitDrowPos the previous index is 0, so a roll of 0 for the second pop-up
	/// becomes 1.
	/// </summary>
	Vector3 RandomDrowPos(){
		m_RandSeed = Random.Range( 0, m_PopupPos.Length );
		if( m_AfterSeed == m_RandSeed ){
			if( m_RandSeed == m_PopupPos.Length - 1 ){
				m_RandSeed = 0;
			} else {
				m_RandSeed++;
			}
		}
		m_AfterSeed = m_RandSeed;
		return m_PopupPos[ m_RandSeed ];
	}

	public void DispTopMenuMode( int beforeExp, int afterExp )
	{
		// Base position is measured from the screen's top-left corner and moved in by
		// screen-scaled amounts.
		m_BasePos = new Vector3( uiUtil.screenLeft, uiUtil.screenTop );
		m_BasePos.x += 130.0f * uiUtil.screenScale;
		m_BasePos.y -= 140.0f * uiUtil.screenScale;

		// The five offsets form a centre spot and four corners around it.
		m_PopupPos = new Vector3[ 5 ];
		m_PopupPos[ 0 ] = new Vector3(  75.0f, 150.0f );
		m_PopupPos[ 1 ] = new Vector3(  50.0f, 120.0f );
		m_PopupPos[ 2 ] = new Vector3(  50.0f, 180.0f );
		m_PopupPos[ 3 ] = new Vector3( 100.0f, 120.0f );
		m_PopupPos[ 4 ] = new Vector3( 100.0f, 180.0f );
		
		// The base position and offsets must be set before LvUpStart starts, because
		// CreatePopUpObj reads them.
		CoroutineMng.Start( LvUpStart( beforeExp, afterExp ) );
	}

	public void DispSubPartyMode( int beforeExp, int afterExp )
	{
		m_BasePos = new Vector3( uiUtil.screenLeft, uiUtil.screenTop );
		m_BasePos.x += 80.0f * uiUtil.screenScale;
		m_BasePos.y -= 480.0f * uiUtil.screenScale;
		
		m_PopupPos = new Vector3[ 5 ];
		m_PopupPos[ 0 ] = new Vector3(  75.0f, 180.0f );
		m_PopupPos[ 1 ] = new Vector3(  50.0f, 150.0f );
		m_PopupPos[ 2 ] = new Vector3(  50.0f, 210.0f );
		m_PopupPos[ 3 ] = new Vector3( 100.0f, 150.0f );
		m_PopupPos[ 4 ] = new Vector3( 100.0f, 210.0f );

		CoroutineMng.Start( LvUpStart( beforeExp, afterExp ) );
	}

	/// <summary>
	/// 指定した座標に表示する
	/// </summary>
	public void DispOnPos( int beforeExp, int afterExp, Vector3 pos )
	{
		// Unlike the other two modes, the position is used as given, with no extra offset, and the
		// offsets are centred on it.
		m_BasePos = pos;

		m_PopupPos = new Vector3[ 5 ];
		m_PopupPos[ 0 ] = new Vector3(   0.0f,  0.0f );
		m_PopupPos[ 1 ] = new Vector3( -25.0f, 30.0f );
		m_PopupPos[ 2 ] = new Vector3( -25.0f,-30.0f );
		m_PopupPos[ 3 ] = new Vector3(  25.0f, 30.0f );
		m_PopupPos[ 4 ] = new Vector3(  25.0f,-30.0f );

		CoroutineMng.Start( LvUpStart( beforeExp, afterExp ) );
	}
}
