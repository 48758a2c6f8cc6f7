/*
 * Switches the scene between play modes by enabling or disabling a fixed set of cameras, UI,
 * terrain and object managers, and by calling several singleton managers per mode. Set(Mode)
 * records nowMode and applies one branch per mode; a value with no branch, such as Num, only
 * changes nowMode. The nested FieldObject caches planet scenery found by path and turns it on or
 * off within the same switch, so its Initialize must run before Set for the scenery to be
 * affected.
 */
using System;
using UnityEngine;

public class Switcher : SingletonMonoBehaviour<Switcher>
{
	#region Enum
	public enum Mode
	{
		Field,			// フィールド
		Mission,		// ミッション
		FieldMission,	// フィールドのミッション(カット中など).
		Battle,			// バトル
		PlayMovie,		// バトルパート以外のアニメシーン
		Menu,			// メニュー
		Base,			// 拠点

		Num,			// モード構成数.
	}
	#endregion // Enum

	/// <summary>
	/// フィールド用オブジェクト群.
	/// </summary>
	public class FieldObject
	{
		/// <summary>
		/// フィールドオブジェクト.
		/// </summary>
		enum ObjectType
		{
			Atmosphere,
			Sea,
			PtclCloud,
			Moon,
			Outer,
			SunBloom,
			CamJoint,
			Num,
		}
		GameObject[] objects;
		string planetID = string.Empty;


		/// <summary>
		/// 惑星IDを参考にオブジェクトを探す.
		/// </summary>
		/// <param name="planetID"></param>
		public void Initialize( string planetID )
		{
			this.planetID = planetID;
			// One slot per ObjectType value, seven in all, indexed by the enum.
			objects = new GameObject[(int)ObjectType.Num];
			SearchObjects();
		}

		/// <summary>
		/// オブジェクトを探す.
		/// 入っていないのもあります(GameObject.Findだと検索できない)
		/// </summary>
		void SearchObjects()
		{
			// GameObject.Find returns null for paths it cannot resolve, inactive objects included,
			// so any slot may stay null and is skipped later.
			objects[(int)ObjectType.Atmosphere] = GameObject.Find("Planet/" + planetID + "/atmosphere");
			objects[(int)ObjectType.Sea] = GameObject.Find("Planet/" + planetID + "/sea");
			objects[(int)ObjectType.PtclCloud] = GameObject.Find("Planet/" + planetID + "/PtclCloud");
			objects[(int)ObjectType.Moon] = GameObject.Find("Planet/" + planetID + "/Moon");
			objects[(int)ObjectType.Outer] = GameObject.Find("Planet/" + planetID + "/Outer");
			objects[(int)ObjectType.SunBloom] = GameObject.Find("Planet/" + planetID + "/SunBloom");
			// CamJoint is looked up at the scene root, independent of the planet ID.
			objects[(int)ObjectType.CamJoint] = GameObject.Find("/CamJoint");
		}

		/// <summary>
		/// モードがなくてもオブジェクトを切り替える
		/// </summary>
		public void ObjectOn( Mode mode = Mode.Num )
		{
			// Until Initialize has run, the array is null and the call does nothing.
			if( objects == null ) return;
			switch( mode )
			{
			case Mode.Base:
				// ベースは特殊
				for( int ii = 0; ii < (int)ObjectType.Num; ii ++ )
				{
					if( objects[ii] != null )
					{
						// In Base only CamJoint is activated and every other found object is
						// turned off; for example, Moon is deactivated while CamJoint stays on.
						objects[ii].SetActive( ii == (int)ObjectType.CamJoint );
					}
				}
				break;
			default:
				// Every other mode, including the default Num, turns on every found object.
				for( int ii = 0; ii < (int)ObjectType.Num; ii ++ )
				{
					if( objects[ii] != null )
					{
						objects[ii].SetActive( true );
					}
				}
				break;
			}
		}
		public void ObjectOff( Mode mode = Mode.Num )
		{
			if( objects == null ) return;
			// The mode argument is not consulted, and every found object is turned off.
			for( int ii = 0; ii < (int)ObjectType.Num; ii ++ )
			{
				if( objects[ii] != null )
				{
					objects[ii].SetActive( false );
				}
			}
		}
	}
	public FieldObject objectBundle = new FieldObject();

	[SerializeField] GarbageCollector garbageCollector = null;

	[SerializeField] CameraSwitcher mainCam = null;
	public CameraSwitcher missionCam = null;

	[SerializeField] earthUI objEarthUI = null;
	[SerializeField] TerrainUpdater terrainUpdater = null;
	[SerializeField] objMng objObjMng = null;
	[SerializeField] PseudoSunBloom sunBloom = null;

	public Mode nowMode;

	/// <summary>
	/// 強制的に戻させる
	/// </summary>
	/// <param name="enable"></param>
	public void ForceSetObjMng( bool enable )
	{
		// Toggles only objObjMng and leaves nowMode and the other components as they are.
		Set(objObjMng,enable);
	}

	/// <summary>
	/// モード切替.
	/// </summary>
	/// <param name="mode"></param>
	public void Set(Mode mode)
	{
		nowMode = mode;
		switch (nowMode)
		{
		case Mode.Field:
			Set(garbageCollector, true);
			Set(mainCam, true);
			Set(missionCam, false);

			Set(objEarthUI, true);
			sunBloom.enabled = true;
			if (objEarthUI != null)
			{
				objEarthUI.cameraUpdateOnly = false;
				objEarthUI.SetCameraMode(earthUI.CameraMode.EARTH);
			}
			if (terrainUpdater != null)
			{
				Set(terrainUpdater, true);
				terrainUpdater.SetLowestTerrainMode(false);
			}
			Set(objObjMng, true);
			SingletonMonoBehaviour<EarthViewSwitch>.instance.ViewSwitch(EarthViewSwitch.eViewType.Field);
			SingletonMonoBehaviour<CustomEffectMng>.instance.ResetCameraSetting();
			SingletonMonoBehaviour<nguiMng>.instance.SetRenderQueueDefault<euiMapObjMng>();
			SingletonMonoBehaviour<nguiMng>.instance.useOffsetMainCam = false;
			// Passes an empty name array with NORMAL for both terrain modes. Mission and Battle
			// pass SIMPLE instead.
			SingletonMonoBehaviour<TerrainUpdater>.instance.SwitchTerrainMode(new string[0], TerrainUpdater.TerrainMode.NORMAL, TerrainUpdater.TerrainMode.NORMAL, true, true);
			// Field and FieldMission revert the unit deletion that Base and Menu force through
			// ForceDeleteAndSuppressUnit.
			SingletonMonoBehaviour<objMng>.instance.RevertDeleteAndSuppressUnit();

			objectBundle.ObjectOn(nowMode);
			break;

		// Mission and Battle share one branch. The mission camera replaces the main camera, and
		// the field scenery is turned off.
		case Mode.Mission:
		case Mode.Battle:
			Set(garbageCollector, false);
			Set(mainCam, false);
			Set(missionCam, true);
			Set(objEarthUI, false);
			sunBloom.enabled = false;
			if (objEarthUI != null)
			{
				objEarthUI.cameraUpdateOnly = false;
			}
			if (terrainUpdater != null)
			{
				Set(terrainUpdater, false);
				terrainUpdater.SetLowestTerrainMode(false);
			}
			Set(objObjMng, false);
			SingletonMonoBehaviour<nguiMng>.instance.SetRenderQueueDefault<euiMapObjMng>();
			SingletonMonoBehaviour<nguiMng>.instance.useOffsetMainCam = false;
			// 現在地だと何も描画しない(処理が無駄なので更新止める)
			if( !SingletonMonoBehaviour<EarthViewSwitch>.instance.isMissionTypeField )
			{
				SingletonMonoBehaviour<TerrainUpdater>.instance.SwitchTerrainMode(new string[0], TerrainUpdater.TerrainMode.SIMPLE, TerrainUpdater.TerrainMode.SIMPLE, true, false);
			}

			objectBundle.ObjectOff(nowMode);
			break;

		// Keeps the field's main camera and terrain, but disables the garbage collector and earth
		// UI and puts the earth UI camera in FIELD mode.
		case Mode.FieldMission:
			Set(garbageCollector, false);
			Set(mainCam, true);
			Set(missionCam, false);
			Set(objEarthUI, false);
			sunBloom.enabled = true;
			if (objEarthUI != null)
			{
				objEarthUI.cameraUpdateOnly = false;
				objEarthUI.SetCameraMode(earthUI.CameraMode.FIELD);
			}
			if (terrainUpdater != null)
			{
				Set(terrainUpdater, true);
				terrainUpdater.SetLowestTerrainMode(false);
			}
			Set(objObjMng, true);
			SingletonMonoBehaviour<EarthViewSwitch>.instance.ViewSwitch(EarthViewSwitch.eViewType.Mission);
			SingletonMonoBehaviour<CustomEffectMng>.instance.ResetCameraSetting();
			SingletonMonoBehaviour<objMng>.instance.RevertDeleteAndSuppressUnit();
			
			objectBundle.ObjectOn(nowMode);
			break;

		// Disables both cameras and leaves objectBundle untouched, so the scenery keeps whatever
		// state the previous mode set.
		case Mode.PlayMovie:
			Set(garbageCollector, false);
			Set(mainCam, false);
			Set(missionCam, false);
			sunBloom.enabled = false;
			if (objEarthUI != null)
			{
				Set(objEarthUI, false);
				objEarthUI.cameraUpdateOnly = true;
			}
			if (terrainUpdater != null)
			{
				Set(terrainUpdater, true);
				terrainUpdater.SetLowestTerrainMode(false);
			}
			Set(objObjMng, true);
			break;

		// Base keeps the main camera with minimal terrain textures and shows only CamJoint from
		// objectBundle.
		case Mode.Base:
			Set(garbageCollector, true);
			Set(mainCam, true);
			Set(missionCam, false);
			sunBloom.enabled = false;
			if (objEarthUI != null)
			{
				Set(objEarthUI, true);
				objEarthUI.cameraUpdateOnly = true;
			}
			if (terrainUpdater != null)
			{
				Set(terrainUpdater, true);
				terrainUpdater.SetLowestTerrainMode(true);	// ベースではテクスチャを最低限にする
			}
			Set(objObjMng, false);
			SingletonMonoBehaviour<objMng>.instance.ForceDeleteAndSuppressUnit();

			objectBundle.ObjectOn(nowMode);
			break;

		// Menu matches Base, except that the main camera and earth UI are off and every
		// objectBundle object is turned off.
		case Mode.Menu:
			Set(garbageCollector, true);
			Set(mainCam, false);
			Set(missionCam, false);
			sunBloom.enabled = false;
			if (objEarthUI != null)
			{
				Set(objEarthUI, false);
				objEarthUI.cameraUpdateOnly = true;
			}
			if (terrainUpdater != null)
			{
				Set(terrainUpdater, true);
				terrainUpdater.SetLowestTerrainMode(true);	// メニューではテクスチャを最低限にする
			}
			Set(objObjMng, false);
			SingletonMonoBehaviour<objMng>.instance.ForceDeleteAndSuppressUnit();

			objectBundle.ObjectOff(nowMode);
			break;
		}
	}

	#region private function

	/// <summary>
	/// 有効無効はコールバック関数あり.
	/// </summary>
	/// <param name="exMono"></param>
	/// <param name="enable"></param>
	void Set(ExMonoBehaviour exMono, bool enable)
	{
		// Null references are skipped, so unassigned serialized components do not stop a mode
		// switch. Toggling goes through SWITCH_ENABLE rather than the enabled flag.
		if (exMono != null)
		{
			exMono.SWITCH_ENABLE(enable);
		}
	}
	#endregion // private function
}
