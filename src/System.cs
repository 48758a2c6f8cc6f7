using UnityEngine;
using System;

public class system : SingletonMonoBehaviour<system> {

	/// <summary>
	/// デバイス種別
	/// </summary>
	public int deviceType;

	/// <summary>
	/// システムバージョン
	/// </summary>
	public string version;

	/// <summary>
	/// レビュー用コード
	/// </summary>
	public string review_code;

	/// <summary>
	/// 経過時間：基準
	/// </summary>
	public float dtBase;

	/// <summary>
	/// 経過時間：ミッション
	/// </summary>
	public float dtMission;

	/// <summary>
	/// 経過時間：戦闘
	/// </summary>
	public float dtBattle;

	/// <summary>
	/// ミッションの処理速度
	/// </summary>
	public float speedMission = 1.0f;

	/// <summary>
	/// 戦闘の処理速度
	/// </summary>
	public float speedBattle = 1.0f;

	/// <summary>
	/// ミッション車両の処理速度
	/// </summary>
	public float speedMissionVehicle = 1.0f;

	/// <summary>
	/// 経過時間：ミッション - TimeSpan
	/// </summary>
	public System.TimeSpan dtMissionTS = System.TimeSpan.Zero;

	/// <summary>
	/// 経過時間：戦闘　- TimeSpan
	/// </summary>
	public System.TimeSpan dtBattleTS = System.TimeSpan.Zero;

	/// <summary>
	/// パーティトラック
	/// </summary>
	private readonly int PartyTrackAppId = 0;
	private readonly string PartyTrackAppKey = "YOUR_PARTYTRACK_APP_KEY";
    private static bool ptInited;
   

	/// <summary>
	/// バージョン
	/// </summary>
    public static readonly string m_version = "1.0.3";

	/// <summary>
	/// レビュー用コード
	/// </summary>
    public static readonly string m_review_code = "YOUR_REVIEW_CODE";

	/// <summary>
	/// アプリケーションの起動時間
	/// </summary>
	public string ApplicationStartUpTime { get; private set; }

	/// <summary>
	/// EditorのHost名称
	/// </summary>
	[HideInInspector]
	public string HOSTURL_EDIT
	{
		get
		{
			return "http://devhost.example/"; // 開発
		}
	}

	/// <summary>
	/// EditorのHost名称使用フラグ
	/// </summary>
	public bool EDIT
	{
		get
		{
			return false;
		}
	}

	/// <summary>
	/// 実際に反映される戦闘の処理速度
	/// </summary>
	public float speedBattleTrue
	{
		get{return speedBattle;}
	}
	
	/// <summary>
	/// 実際に反映されるミッションの処理速度
	/// </summary>
	public float speedMissionTrue
	{
		get{return speedMission;}
	}

	/// <summary>
	/// 実際に反映される戦闘車両の処理速度
	/// </summary>
	public float speedBattleVehicleTrue
	{
		// Battle delta uses battle speed times vehicle speed; for example 2.0 times 1.5 runs
		// battle time at 3x.
		get{return speedBattle * speedMissionVehicle;}
	}


    protected override void Awake() {
        base.Awake();

		switch( SystemUtil.os ) {
		case eOSKind.IOS:
			deviceType	= 1;	//	iOS
			break;
		case eOSKind.ANDROID:
			deviceType	= 2;	//	Android
			break;
		// Any platform other than iOS is reported with the Android device type 2.
		default:
			deviceType	= 2;	//	その他
			break;
		}
		version			= m_version;
		review_code		= m_review_code;

		// Captured once in Awake in local time at minute precision, e.g. 2024_01_05_09_30 style,
		// so it is usable in file names.
		ApplicationStartUpTime = DateTime.Now.ToString("yyyy_MM_dd_HH_mm");
	}


	/// <summary>
	/// Use this for initialization
	/// </summary>
	void Start ()
	{
		// Static flag keeps tracking from starting twice if another instance of this singleton
		// runs Start, for example after a scene reload.
		if( ptInited == false )
		{
			Partytrack.start( PartyTrackAppId, PartyTrackAppKey );
			ptInited = true;
		}
	}

	
	/// <summary>
	/// Update is called once per frame
	/// </summary>
	void Update ()
	{
		EarthUtil.UpdateTime();

		// Mission and battle deltas are scaled from the same frame delta each frame; at 60 fps
		// (about 0.0167 s) and mission speed 2 the mission advances about 0.033 s.
		dtBase	= Time.deltaTime;
		dtMission	= dtBase * speedMissionTrue;
		dtMissionTS = TimeSpan.FromSeconds( dtMission );

		// Battle time uses speedBattleVehicleTrue, not speedBattleTrue, so the vehicle multiplier
		// also scales battle.
		dtBattle	= dtBase * speedBattleVehicleTrue;
		dtBattleTS  = TimeSpan.FromSeconds( dtBattle );

	}
	
	public bool IsOpenDbgWindow()
	{
		return false;
	}
	
	/// <summary>
	/// メモリ解放処理を実行します.
	/// </summary>
	/// <param name="message">システムメッセージ</param>
	public void ExecuteMemoryRelease( string message	)
	{
		// Garbage collection runs before unloading so that assets held only by collected objects
		// can also be released; the message argument is not used.
		System.GC.Collect();
		Resources.UnloadUnusedAssets();
	}

}
