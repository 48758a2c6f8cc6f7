/*
 * Scene that builds a bunch of effect parts for each eKind and runs it through CoroutineMng.
 * CreateBunch maps a kind to its parts, positions and load priority and attaches the Desc; Play,
 * PlayInstance, LoadInstance and PlayWithManageSelf differ in whether the bunch unloads itself and
 * whether the caller gets it back. The static playingCount, changed by Bunch, decides IsActive and
 * is reset by ResetableUtil at scene start and end. Bunches started with PlayWithManageSelf stay
 * in a list until this scene closes or unloads them.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using EffectBunch;


public class euiEffectBunch : euiScene
{
	public enum eKind
	{
		DISCOVERY,
		DISCOVERY_LAND,
		DISCOVERY_BUILD,

		MISSION_START   ,
		MISSION_SUCCESS ,
		MISSION_LEAVE ,
		MISSION_ARRIVAL ,
		
		DUNGEON_CLEAR,
		COMMON_CONFETTI,
		COMMON_SHINING
	}




	//debug
	public eKind debugKind;

	/// <summary>
	/// Unity inspector context menu entry that plays debugKind with sample parameters.
	/// </summary>
	[ContextMenu("Run")]
	void DebugRun()
	{
		Desc desc = new Desc( debugKind, "L005_A02", "DUNGEON_CAPTION_L05_012_2" );
		Play( desc );
	}

	//##################
	public euiEffectBunch()
	{
	}

	/// <summary>
	/// Shared by every instance; Bunch raises and lowers it directly.
	/// </summary>
	public static int playingCount = 0;
	
	
	//#####################
	
	public override bool IsActive()
	{
		return playingCount > 0;
	}

	/// <summary>
	/// Kinds with no case, such as MISSION_SUCCESS, give null. Heights are a fraction of a 415-unit
	/// window scaled by WindowScale, measured from WindowBottom: with WindowScale 1 and
	/// WindowBottom -300, the 0.2 factor gives 83 - 300 = -217.
	/// </summary>
	EffectBunch.Bunch CreateBunch( Desc desc ,eKind kind)
	{
		EffectBunch.Bunch createBunch = null;

		switch( kind )
		{
		case eKind.DISCOVERY:
		{
			EffectBunch.Bunch bunch = new EffectBunch.Bunch( this, loadPriority );
			float y = 415f * euiBattleWindow.WindowScale * 0.2f + euiBattleWindow.WindowBottom;
			bunch.Add( new BunchPartUIWithClose( "Info_Found2" , new Vector3(0,y,0) )
			           	.AddLabelMsg( "Paper_Offset/Place Label", "str_01" )
			           );
			bunch.Add( new BunchPartUIPtcl( "ef_ItemShine", true , new Vector3(0,y,0) ) );
			
			createBunch = bunch;
		}
			break;
		case eKind.DISCOVERY_LAND:
			{
				EffectBunch.Bunch bunch = new EffectBunch.Bunch( this, loadPriority );
				bunch.Add( new BunchPartUI( "Info_Landing" , new Vector3(0,0,0) )
				           	.AddLabelMsg( "Paper_Offset/Place Label", "str_01" )
				          );
				bunch.Add( new BunchPartUIPtcl( "ef_ItemShine", true , new Vector3(0,0,0) ) );
				bunch.Add( new BunchPart_Wait( 2.5f ) );
				
				createBunch = bunch;
			}
			break;
		case eKind.DISCOVERY_BUILD:
			{
				EffectBunch.Bunch bunch = new EffectBunch.Bunch( this, loadPriority );
				bunch.Add( new BunchPartUI( "Info_Exclamation" , new Vector3(0,0,0) ) );
				bunch.Add( new BunchPart_Wait( 2.5f ) );
				
				createBunch = bunch;
			}
			break;

		case eKind.MISSION_START:
			{
				// Uses a fixed load priority of 10 instead of the scene's loadPriority.
				EffectBunch.Bunch bunch = new EffectBunch.Bunch( this, 10 );
				float y = 415f * euiBattleWindow.WindowScale * 0.3f + euiBattleWindow.WindowBottom;
				bunch.Add( new BunchPartUI( "Info_Start" , new Vector3(0,y,0) )
					.AddLabelMsg( "Paper_Offset/Place Label", "str_01" )
					.AddLabelMsg( "Place2_Offset/Place2 Label", "str_02" )
					
				);
				bunch.Add( new BunchPartUIPtcl( "ef_ItemShine", true , new Vector3(0,y,0) ) );
				bunch.Add( new BunchPart_Wait( 3f ) );
				
				createBunch = bunch;
			}
			break;

		case eKind.MISSION_LEAVE:
			{
				EffectBunch.Bunch bunch = new EffectBunch.Bunch( this, 10 );
				float y = 415f * euiBattleWindow.WindowScale * 0.3f + euiBattleWindow.WindowBottom;
				bunch.Add( new BunchPartUI( "Info_Leave" , new Vector3(0,y,0) )
					.AddLabelMsg( "Paper_Offset/Place Label", "str_01" )
				);
				bunch.Add( new BunchPartUIPtcl( "ef_ItemShine", true , new Vector3(0,y,0) ) );
				bunch.Add( new BunchPart_Wait( 3f ) );
				
				createBunch = bunch;
			}
			break;

		case eKind.MISSION_ARRIVAL:
			{
				EffectBunch.Bunch bunch = new EffectBunch.Bunch( this, loadPriority );
				float y = 415f * euiBattleWindow.WindowScale * 0.2f + euiBattleWindow.WindowBottom;
				bunch.Add( new BunchPartUIWithClose( "Info_Arrival" , new Vector3(0,y,0) )
					.AddLabelMsg( "Paper_Offset/Place Label", "str_01" )
				);
				bunch.Add( new BunchPartUIPtcl( "ef_ItemShine", true , new Vector3(0,y,0) ) );
				
				createBunch = bunch;
			}
			break;
			
		case eKind.DUNGEON_CLEAR:
			{
				// ダンジョンクリア演出
				float y = 415f * euiBattleWindow.WindowScale * 0.6f + euiBattleWindow.WindowBottom;
				EffectBunch.Bunch bunch = new EffectBunch.Bunch( this, 10 );
				bunch.Add( new BunchPartUIWithClose( "Dungeon_Clear_Info" , new Vector3(0,y,0) ) );
				bunch.Add( new BunchPartUIPtcl( "ef_DugeonClearShine", true , new Vector3(0,y,0) ) );
				createBunch = bunch;
			}
			break;

			//##########################
		case eKind.COMMON_CONFETTI:
			{
				EffectBunch.Bunch bunch = new EffectBunch.Bunch( this, loadPriority );
				// The infinite y is turned into the top screen edge by BunchPart, and the bunch
				// keeps running until Destroy is called on it.
				bunch.Add( new BunchPartUIPtcl( "ef_confetti", true , new Vector3(0,float.PositiveInfinity,0) ) );
				bunch.Add( new BunchPart_WaitForDestroy() );
				
				createBunch = bunch;
			}
			break;
		case eKind.COMMON_SHINING:
			{
				EffectBunch.Bunch bunch = new EffectBunch.Bunch( this, loadPriority );
				bunch.Add( new BunchPartUIPtcl( "ef_ItemShine", true , new Vector3(0,0,0) ) );
				bunch.Add( new BunchPart_WaitForDestroy() );
				
				createBunch = bunch;
			}
			break;
		}

		if( createBunch != null ) createBunch.m_desc = desc;

		return createBunch;
	}

	protected override IEnumerator SceneMain()
	{
		Disp();
		
		
		yield return 0;
		isInit = true;
	}

	
	/// <summary>
	/// Runs the full load, play and unload cycle; the returned Coroutine can be yielded on to wait
	/// for the end, and null means the kind has no bunch.
	/// </summary>
	public Coroutine Play( Desc desc )
	{
		Bunch bunch = CreateBunch( desc, desc.kind );
		if( bunch == null ) return null;
		
		return CoroutineMng.Start( bunch.PlayLife() );
	}
	/// <summary>
	/// Returns the bunch so the caller can Destroy it, which is the only way to end kinds that
	/// finish with BunchPart_WaitForDestroy.
	/// </summary>
	public Bunch PlayInstance( Desc desc )
	{
		Bunch bunch = CreateBunch( desc, desc.kind );
		if( bunch == null ) return null;

		CoroutineMng.Start( bunch.PlayLife() );
		
		return bunch;
	}
	/// <summary>
	/// Loads only; calling PlayLifeAfterLoad on the result then plays and unloads it.
	/// </summary>
	public Bunch LoadInstance( Desc desc )
	{
		Bunch bunch = CreateBunch( desc, desc.kind );
		if( bunch == null ) return null;
		
		CoroutineMng.Start( bunch.Load() );
		
		return bunch;
	}



	/// <summary>
	/// LoadAndPlay never unloads, so the bunch stays until RequestCloseManagedBunch or
	/// RequestUnloadManagedBunch ends it.
	/// </summary>
	public void PlayWithManageSelf( Desc desc )
	{
		Bunch bunch = CreateBunch( desc, desc.kind );
		if( bunch == null ) return;

		if( bunch != null )
		{
			if( manageBunchList == null ) manageBunchList = new List<Bunch>();
			manageBunchList.Add( bunch );
		}
		
		CoroutineMng.Start( bunch.LoadAndPlay() );
	}
	/// <summary>
	/// Bunches not yet loaded are unloaded directly and loaded ones are closed so close animations
	/// can run. The list is dropped right away, so IsPlayingManagedBunch turns false even while
	/// those animations finish.
	/// </summary>
	public void RequestCloseManagedBunch()
	{
		if( manageBunchList == null ) return;
		foreach( Bunch bunch in manageBunchList )
		{
			if( !bunch.isLoaded )
			{
				bunch.Unload();
			}
			else
			{
				bunch.Close();
			}
		}
		manageBunchList.Clear();
		manageBunchList = null;
	}
	/// <summary>
	/// Unloads every managed bunch at once, with no close animations.
	/// </summary>
	public void RequestUnloadManagedBunch()
	{
		if( manageBunchList == null ) return;
		foreach( Bunch bunch in manageBunchList )
		{
			bunch.Unload();
		}
		manageBunchList.Clear();
		manageBunchList = null;
	}

	public bool IsPlayingManagedBunch()
	{
		return manageBunchList != null && manageBunchList.Count > 0;
	}

	List<Bunch> manageBunchList;
	//#############################
	//obj
	
	protected override void FinalizeScene()
	{
		// Unloads any reserved bunches when the scene ends.
		if( dictLookaheadBunch != null )
		{
			foreach( KeyValuePair<eKind, BunchReference> pair in dictLookaheadBunch )
			{
				if( pair.Value != null &&
				    pair.Value.bunch != null )
				{
					pair.Value.bunch.Unload();
				}
			}
			dictLookaheadBunch.Clear();
		}
	}
	//取り置きバンチ
	Dictionary<eKind, BunchReference> dictLookaheadBunch = new Dictionary<eKind, BunchReference>();
	//取り置きバンチ参照クラス
	class BunchReference
	{
		public Bunch bunch;
		/// <summary>
		/// Starts at 1 for the bunch's first holder.
		/// </summary>
		public int count;
		public BunchReference( Bunch bunch )
		{
			this.bunch = bunch;
			this.count = 1;
		}
	}


	protected override void SetVisible( bool visible )
	{
	}






	/// <summary>
	/// Clears playingCount at scene start and end so each scene's IsActive starts from zero.
	/// </summary>
	public class ResetableUtil : Resetable
	{
		public override void OnStartScene_Impl()
		{
			//リセット
			playingCount = 0;
		}

		public override void OnEndScene_Impl()
		{
			playingCount = 0;
		}

	}
}
