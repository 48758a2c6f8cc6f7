/*
 * Boots the game and then keeps its world state running each frame. Start sets the frame rate and
 * random seed, then runs one long coroutine. That coroutine waits through the title screens and
 * any downloads, gets or creates a server session, and loads the master tables in groups through
 * once-only guards. It then creates characters if needed, applies the user sync payload in
 * CBUserSync and picks the first screen. After boot, Update and LateUpdate drive the shader
 * globals, the cloud render-queue switch, the stamina and kirakira refill timers and the unload
 * and GC cool-downs, while a maintenance coroutine polls the server. Stamina and kirakira counts
 * live as items in dbUser; this class keeps only their last refill times and the flags that stop
 * duplicate refill requests.
 */
#define ASSET_DL_MINIMUM
#define EARTH_RESUME

using UnityEngine;
using System.Collections;
using System.Collections.Generic;

using Earth;

using User = Earth.User;
using UI = Earth.UI;
using Equip = Earth.Equip;
using CharaMake = Earth.CharaMake;
using Title = Earth.TitleUI;
using Download = Earth.Download;

/// <summary>
/// Scene-wide singleton that boots the game, keeps the per-frame shader globals and refill timers,
/// and owns the maintenance polling loop. Update does nothing until CBUserSync has finished and set
/// m_sync.
/// </summary>
public class Scene : SingletonMonoBehaviour<Scene>
{
	// UUA(Unloading Unused Assets).
	private const int UUASpan = 3600;
	/// <summary>
	/// Starts at the full span so the first unload request is honoured at once; counted in
	/// LateUpdate frames, so 3600 is two minutes at the 30 fps set in Start.
	/// </summary>
	private int m_uuaTime = UUASpan;

	// GC(Garbage Collection).
	private const int GCSpan = 1800;
	/// <summary>
	/// Starts at the full span so the first GC request is not delayed; 1800 frames is one minute at
	/// 30 fps.
	/// </summary>
	private int m_gcTime = GCSpan;

	public float PLANET_STANDARD_RADIUS = 100.0f;

	// 星
	public string m_planetID = "earth";
	/// <summary>
	/// Looked up by m_planetID in MinimumStartAfterForOther and null until then; the cloud check in
	/// Update, GetPlanetRadiusRate and IsPlanetEntityExist all branch on it being null.
	/// </summary>
	public entityPlanet m_planetEntity;
	/// <summary>
	/// Floor in force for terrain and camera. ChangeFloor compares against it to ignore a request
	/// for the current floor, and CoroutineChangeFloor writes the new floor before it waits for any
	/// earlier change to finish.
	/// </summary>
	public int m_eFloor = (int)eUG_FLOOR.FLOOR1F;

	/// <summary>
	/// Found by its scene path in MinimumStartAfterForCharamake. Update reads its local Z Euler
	/// angle as the camera yaw, which is only safe because Update waits for m_sync, and m_sync is
	/// set after both setup steps.
	/// </summary>
	private GameObject m_camJoint;
	/// <summary>
	/// Inner camera joint whose position is the camera target for the lighting;
	/// UpdateMainLightingParameter returns early while it is still null.
	/// </summary>
	private GameObject m_camJoint2;
	/// <summary>
	/// Its colour, intensity and forward vector feed the camera light shader globals in both
	/// lighting updates.
	/// </summary>
	private Light m_camLight;
	/// <summary>
	/// Its colour and intensity are used for the world light and the cloud light in both lighting
	/// updates, each tinted by its own time colour.
	/// </summary>
	private Light m_terrainLightMorning;
	/// <summary>
	/// Its forward vector is the world light direction used by the main lighting update, both as
	/// the base and as the far-camera target of the blend.
	/// </summary>
	private Light m_terrainLightNoon;


	// 色
	public Color m_camHemiColor = GetColor(60f, 99f, 174f);
	/// <summary>
	/// Multiplied by the time colour for _CameraAmbientColor, except while a base scene is playing,
	/// when it is sent untinted.
	/// </summary>
	public Color m_camAmbient = GetColor(47f, 47f, 47f);
	/// <summary>
	/// Multiplied by the time colour and sent as _WorldLightBottomColor.
	/// </summary>
	public Color m_terrainHemiColor = GetColor(60f, 99f, 174f);
	/// <summary>
	/// Multiplied by the time colour and sent as _WorldAmbientColor.
	/// </summary>
	public Color m_terrainAmbient = GetColor(47f, 47f, 47f);
	/// <summary>
	/// Sent unchanged as _OuterLightBottomColor by both lighting updates.
	/// </summary>
	public Color m_outerHemiColor = GetColor(20f, 35f, 60f);
	/// <summary>
	/// Sent unchanged as _OuterAmbientColor by both lighting updates.
	/// </summary>
	public Color m_outerAmbient = GetColor(10f, 10f, 10f);
	public Color m_unknownColor = GetColor(76f, 89f, 111f);
	/// <summary>
	/// Morning, noon, evening and night colours are the key points that UpdateSubLightingParameter
	/// blends between by hour. The main update uses only the noon colour.
	/// </summary>
	public Color m_morningColor = GetColor(128f, 164f, 240f);
	/// <summary>
	/// The main lighting update always uses this colour as its light colour, so in that path it
	/// tints every ambient and light colour.
	/// </summary>
	public Color m_noonColor = GetColor(255f, 255f, 255f);
	/// <summary>
	/// Target of the noon-to-evening blend and start of the evening-to-night blend in the sub
	/// lighting update.
	/// </summary>
	public Color m_eveningColor = GetColor(240f, 57f, 10f);
	/// <summary>
	/// Used outright before ST_night2morning and after END_evening2night in the sub lighting
	/// update.
	/// </summary>
	public Color m_nightColor = GetColor(0f, 23f, 135f);
	/// <summary>
	/// Sent as _OuterLightColor by the main update; the sub update sends black instead.
	/// </summary>
	public Color m_outerLightColor = GetColor(255f, 255f, 255f);
	public Color m_morningCloudCol = GetColor(128f, 164f, 240f);
	/// <summary>
	/// Only this cloud colour reaches the shaders, as the tint for _CloudLightColor in the main
	/// lighting update.
	/// </summary>
	public Color m_noonCloudCol = GetColor(255f, 255f, 255f);
	public Color m_eveningCloudCol = GetColor(245f, 20f, 5f);
	public Color m_nightCloudCol = GetColor(0f, 10f, 60f);
	/// <summary>
	/// Per-period SSAO tints, blended by hour in UpdateSubLightingParameter and sent as
	/// _WorldLightTreeBottomColor. All four defaults are the same colour, so the blend shows no
	/// change unless they are edited.
	/// </summary>
	public Color m_morningSSAO = GetColor(60f, 99f, 174f);
	public Color m_noonSSAO = GetColor(60f, 99f, 174f);
	public Color m_eveningSSAO = GetColor(60f, 99f, 174f);
	public Color m_nightSSAO = GetColor(60f, 99f, 174f);

	// 空
	public Color m_bgMorningTop = GetColor(35f, 72f, 197f);
	public Color m_bgMorningMid = GetColor(108f, 192f, 238f);
	public Color m_bgMorningBtm = GetColor(218f, 238f, 255f);
	/// <summary>
	/// Only the three noon sky colours reach Environment.SetBgColor, as top, middle and bottom,
	/// from UpdateMainLightingParameter.
	/// </summary>
	public Color m_bgNoonTop = GetColor(35f, 72f, 197f);
	public Color m_bgNoonMid = GetColor(108f, 192f, 238f);
	public Color m_bgNoonBtm = GetColor(218f, 238f, 255f);
	public Color m_bgEveningTop = GetColor(197f, 114f, 35f);
	public Color m_bgEveningMid = GetColor(239f, 118f, 109f);
	public Color m_bgEveningBtm = GetColor(255f, 255f, 218f);
	public Color m_bgNightTop = GetColor(50f, 39f, 99f);
	public Color m_bgNightMid = GetColor(80f, 91f, 128f);
	public Color m_bgNightBtm = GetColor(135f, 137f, 149f);

	// 輝度
	public float ST_night2morning = 4f;
	/// <summary>
	/// Hours on the 0 to 24 clock for the sub lighting bands. They must rise in this order, because
	/// UpdateSubLightingParameter tests them as consecutive bands and divides by each END minus ST
	/// inside a band.
	/// </summary>
	public float END_night2morning = 6f;
	public float ST_morning2noon = 10f;
	public float END_morning2noon = 12f;
	public float ST_noon2evening = 17f;
	public float END_noon2evening = 19f;
	public float ST_evening2night = 20f;
	public float END_evening2night = 22f;

	// 太陽運行
	public float m_sunRotSpeed = 10f;
	public float m_sunXRotSpeed = 1f;
	/// <summary>
	/// Sent as _OuterLightOffset by both lighting updates; MinimumStartAfterForOther overwrites the
	/// inspector value with 100.
	/// </summary>
	public float m_outerLightOffset = 0.5f;
	/// <summary>
	/// Sent unchanged as _OuterLightScale by both lighting updates.
	/// </summary>
	public float m_outerLightScale = 1f;

	// カメラの幅のオフセット値
	public float m_fCamRotOffset = 12f;
	public float m_fCamSmoothTime = 1f;  // フォローカメラの補完移動速度

	// 木や草、布、旗化のZ方向回転用　変数
	public float m_treeTiltMax = 60f; // フィールド
	/// <summary>
	/// Grass tilt at zero elevation. With 60 and the camera at 30 degrees elevation, grass tilts (1
	/// - 30/90) * 60 = 40 degrees.
	/// </summary>
	public float m_grassTiltMax = 60f; // フィールド

	// terrain
	private int m_cloud_defaultRenderQueue;
	/// <summary>
	/// Side of the cloud layer the camera was on last frame. Update compares the new side against
	/// it so the render-queue handlers fire only on a crossing. It starts false, so a camera that
	/// begins below the layer fires OnCameraIsLowerThanTheCloud on the first checked frame.
	/// </summary>
	private bool m_cloud_camIsLower;
	/// <summary>
	/// Found by the name PtclCloud in MinimumStartAfterForOther; while it is null Update skips the
	/// altitude check altogether.
	/// </summary>
	private Cloud m_cloud;

	// terrainライティングパラメータ
	public Color m_terrainRimColor = GetColor(19f, 235f, 255f);
	/// <summary>
	/// Sent unchanged as _TerrainRimPower.
	/// </summary>
	public float m_terrainRimPower = 1.75f;
	/// <summary>
	/// With m_outerFogEnd, the band of camera distance ratio over which the rim colour fades in. At
	/// the defaults, a ratio of 0.45 gives (0.45 - 0.2) / 0.5 = 0.5 of m_terrainRimColor.
	/// </summary>
	public float m_outerFogStart = 0.2f;
	public float m_outerFogEnd = 0.7f;

	// 内部データ
	private float m_timeParam; // 夜0 - 昼1
	/// <summary>
	/// Written by UpdateMainLightingParameter from Environment.GetLightAndShade at the camera
	/// target, so it follows the light at that point and not a wall clock.
	/// </summary>
	public float m_time; // 0.0f - 24.0f
	/// <summary>
	/// Light colour from the last main lighting update, returned by GetCurrentTimeColor. It stays
	/// white until the first call.
	/// </summary>
	private Color m_currentTimeColor = new Color(1, 1, 1, 1);
	/// <summary>
	/// Camera distance ratio saved by the previous main lighting update, between 0 and 1. It starts
	/// at 1, so the first call fades as if the camera were at its farthest.
	/// </summary>
	private float m_cameraDistanceRatio = 1.0f;

	/// <summary>
	/// Snapshot of the hour thresholds, taken in MinimumStartAfterForOther before they are
	/// overwritten; ResetTimeValue writes it back onto this component.
	/// </summary>
	private TimeValue cacheInitialTimeValue = new TimeValue();

	// opening
	public bool isPlayOpeningMovie;

	/// <summary>
	/// Set up with 2 in Start, before the boot coroutine runs.
	/// </summary>
	private PartyNumCtrl _partyNumCtrl = new PartyNumCtrl();
	public PartyNumCtrl partyNumCtrl { get { return _partyNumCtrl; } }

	/// <summary>
	/// チュートリアルデバッグ用強制レアリティ
	/// </summary>
	public bool debugSpecialtyProducts = false;
	public int debugSpecialtyProductsMarginSec = 0;

	/// <summary>
	/// Frames LoadDatabase waits after each table. At 0, WaitForFrameCount returns null and every
	/// table in a group loads without yielding.
	/// </summary>
	private int databaseYieldCount = 0;

	/// <summary>
	/// Once-only guards for the two MinimumStartAfter steps. MinimumDLSetupTitle clears only the
	/// isMinimum flags below, not these, so the scene lookups and planet setup run once for the
	/// life of the component.
	/// </summary>
	private bool startAfterSettingCharaMake = false;
	private bool startAfterSettingOther = false;
	/// <summary>
	/// Guards that make each table group load once per boot. MinimumDLSetupTitle clears both, so
	/// the next boot loads the charamake and other groups again.
	/// </summary>
	private bool isMinimumCharamakeSetup;
	private bool isMinimumOtherSetup;

	/// <summary>
	/// Written only through the debugAssetDLState setter, which also passes the stage name to the
	/// external manager.
	/// </summary>
	private eLOAD_FILEMAP _debugAssetDLState;

	// 現在地
	private string m_currentObjectId;

	// スタミナ
	private int m_staminaMax;
	/// <summary>
	/// Unix seconds of the last stamina refill; the next refill is due at this value plus
	/// STAMINA_REFILL_TIME.
	/// </summary>
	private long m_staminaLastRefillDt;
	/// <summary>
	/// Armed while stamina is below its maximum. RefillStamina clears it when it sends a request,
	/// and SetStamina or SubStamina arm it again.
	/// </summary>
	private bool m_staminaUpdate;
	/// <summary>
	/// True while a refill request is pending. Until DisableStaminaComm clears it,
	/// GetStaminaSeconds returns 0 and RefillStamina sends nothing.
	/// </summary>
	private bool m_staminaComm;

	// キラキラ
	private bool m_kirakiraUpdate;
	/// <summary>
	/// Unix seconds of the last kirakira refill. Kirakira has no separate pending flag:
	/// m_kirakiraUpdate is cleared when a request is sent and serves both purposes.
	/// </summary>
	private long m_kirakiraLastRefillDt;

	/// <summary>
	/// Default avatar IDs looked up in dbAvatarDefault. The first PARTY_PLAYER_MEMBER_MAX entries
	/// seed the player characters, and InitFriendMemberInfo indexes it by member order, so it needs
	/// at least as many entries as dbMember holds.
	/// </summary>
	private InitMemberInfo[] MEMBER_INFO = new InitMemberInfo[]
	{
		new InitMemberInfo("AVIM_0001"),
		new InitMemberInfo("AVIM_0002"),
		new InitMemberInfo("AVIM_0003"),
		new InitMemberInfo("AVFR_0001"),
		new InitMemberInfo("AVFR_0002"),
		new InitMemberInfo("AVFR_0003"),
		new InitMemberInfo("AVFR_0004"),
		new InitMemberInfo("AVFR_0005"),
		new InitMemberInfo("AVFR_0009"),
	};

	/// <summary>
	/// Maps a skill ID to the single category it counts as a material for.
	/// IsSkillEnhancementMaterial returns false for any ID not listed here.
	/// </summary>
	public static readonly Dictionary<string, eSKILL_CATEGORY> SkillMaterialList = new Dictionary<string, eSKILL_CATEGORY>
	{
		{ "ac981", eSKILL_CATEGORY.WEAPON },
		{ "ac982", eSKILL_CATEGORY.WEAPON },
		{ "ac983", eSKILL_CATEGORY.WEAPON },
		{ "ac984", eSKILL_CATEGORY.MATERIAL },
		{ "ac985", eSKILL_CATEGORY.MATERIAL },
		{ "ac986", eSKILL_CATEGORY.MATERIAL },
		{ "ac987", eSKILL_CATEGORY.ACCESSORY },
		{ "ac988", eSKILL_CATEGORY.ACCESSORY },
		{ "ac989", eSKILL_CATEGORY.ACCESSORY },
		{ "ac990", eSKILL_CATEGORY.YOUKAI },
		{ "ac991", eSKILL_CATEGORY.YOUKAI },
		{ "ac992", eSKILL_CATEGORY.YOUKAI },
		{ "ps981", eSKILL_CATEGORY.PROTECTORS },
		{ "ps982", eSKILL_CATEGORY.PROTECTORS },
		{ "ps983", eSKILL_CATEGORY.PROTECTORS },
	};

	public bool IsReady()
	{
		// True only after CBUserSync has applied the whole server sync payload.
		return m_sync;
	}

	/// <summary>
	/// Static, so it is shared across instances. CoroutineGameInitialize sets it to Title just
	/// before it is tested, so the branches for other modes run only if the title code changes it
	/// in the meantime.
	/// </summary>
	public static eBootMode BootMode { get; private set; }
	/// <summary>
	/// Puts the static boot mode back to Initial.
	/// </summary>
	public static void InitializeBootMode()
	{
		BootMode = eBootMode.Initial;
	}

	public enum eBootMode
	{
		Initial,
		Title,
		Home,
		Map,
	}

	/// <summary>
	/// Holds one default avatar ID for MEMBER_INFO.
	/// </summary>
	private struct InitMemberInfo
	{
		public string id;

		public InitMemberInfo(string id)
		{
			this.id = id;
		}
	}

	/// <summary>
	/// Splits the rank point from the server into a seed, which CBUserSync adds at once, and an
	/// offset, which RunRankPointInitialize adds once the top status screen is ready. The seed
	/// always lies inside the rank the server reports.
	/// </summary>
	class RankInitializer
	{
		/// <summary>
		/// Zero unless Initialize clamped the seed. It is negative when the payload points lie
		/// below the seed.
		/// </summary>
		int rankPointOffset;
		int initializeRankPoint;

		public RankInitializer()
		{
		}

		/// <summary>
		/// Works out the rank point to seed from the server's rank and point values. When the
		/// master table places the points in a different rank than the server reports, the seed is
		/// clamped to one below the next rank's threshold and the rest is kept as an offset for
		/// Run.
		/// </summary>
		public void Initialize(int rank, int rankPoint)
		{
			initializeRankPoint = rankPoint;
			rankPointOffset = 0;

			// payloadより現在ランクを算出。
			entityRank cprank = SingletonMonoBehaviour<dbRank>.instance.GetRank(rankPoint);
			// If no table entry matches the points, the raw value is kept as the seed and the
			// offset stays 0.
			if (cprank == null)
			{
				return;
			}

			// Server rank and table rank agree, so the raw point value is used and the offset
			// stays zero.
			if (rank == cprank.rank)
			{
				return;
			}

			// サーバーの計算ランクで再計算
			entityRank rank2 = SingletonMonoBehaviour<dbRank>.instance.GetRank2(rank + 1);
			// If the rank above the server rank has no entry, the raw value is kept as well.
			if (rank2 == null)
			{
				return;
			}

			// 目標値-1をポイントとし取得
			initializeRankPoint = rank2.point - 1;
			// Example: the server reports rank 3 but 950 points fall in rank 4. If
			// GetRank2(4).point is 900, the seed is 899 and the offset is 51.
			rankPointOffset = rankPoint - initializeRankPoint;
		}

		// Returns the initialize rank point.
		public int GetInitializeRankPoint()
		{
			return initializeRankPoint;
		}

		// 差異の反映
		public void Run()
		{
			// Adds the held-back difference, which may be negative when the payload points sit
			// below the server rank's threshold.
			SingletonMonoBehaviour<dbUser>.instance.AddItem("ITMG0004", rankPointOffset);
		}
	}

	/// <summary>
	/// Created with the component and used by CBUserSync. RunRankPointInitialize drops it after
	/// running, so that call has to come after the sync.
	/// </summary>
	private RankInitializer rankInitializer = new RankInitializer();

	/// <summary>
	/// ランクポイントの差異を反映する
	/// </summary>
	public void RunRankPointInitialize()
	{
		// Runs once. The initializer is dropped after use so the offset cannot be added twice;
		// until the top status screen has initialised the call is a no-op and can be retried.
		if (rankInitializer != null)
		{
			// Looks up the top status screen on every call, so a caller can keep retrying until
			// the screen exists and has initialised.
			euiTopStatus topStatus = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiTopStatus>();
			if (topStatus != null && topStatus.isInit)
			{
				rankInitializer.Run();
				rankInitializer = null;
			}
		}
	}


	// フィールドのデバッグ情報
	public string[] tbDebugClowd = new string[] { "B1", "F1" }; // B1,F1
	/// <summary>
	/// Toolbar indices for tbDebugClowd; the order must match the labels in that array.
	/// </summary>
	enum eDEBUG_CLOWD
	{
		B1 = 0,
		F1,
	};
	/// <summary>
	/// Starts on F1 to match the initial value of debugFuncClowd.
	/// </summary>
	private eDEBUG_CLOWD eDebugClowd = eDEBUG_CLOWD.F1;

	public string[] tbDebugRoute = new string[] { "NONE", "VIEW" };
	enum eDEBUG_ROUTE
	{
		NONE = 0,
		VIEW,
	};
	private eDEBUG_ROUTE eDebugRoute = eDEBUG_ROUTE.VIEW;
	/// <summary>
	/// Floor reported by GetDebugClowd. Both the debug toolbar and CoroutineChangeFloor write it.
	/// </summary>
	private int debugFuncClowd = (int)eUG_FLOOR.FLOOR1F;

	// 座標系のデバッグ情報
	public string[] tbDebugCoordinates = new string[] { "NONE", "VIEW" };
	enum eDEBUG_COORDINATES
	{
		NONE = 0,
		VIEW,
	};
	eDEBUG_COORDINATES eDebugCoordinates = eDEBUG_COORDINATES.NONE;
	public bool debugFuncCoordinates = false;
	Vector3 debugCoordinates = new Vector3();
  
	// Called when the maintenance time signal.
	public delegate void callbackMaintenance(euiTopInfomationMsg.DispMode dispMode = euiTopInfomationMsg.DispMode.fade);

	// Maintenance span.
	public callbackMaintenance cbMaintenance = null;
	/// <summary>
	/// Unix seconds of the last maintenance fetch. It is reset to 0 when CoroutineMaintenance
	/// starts, so the first pass always fetches.
	/// </summary>
	private long maintenanceSyncTime = 0;
	/// <summary>
	/// Latest warning point already announced. It is reset to 0 once no warning window is active,
	/// so the next maintenance warns again from its first point.
	/// </summary>
	private long maintenanceDispTime = 0;
	/// <summary>
	/// Last list fetched from the server. It is rescanned on every pass, even when no new fetch was
	/// due.
	/// </summary>
	private List<SessionUtil.commMaintenance> maintenanceInfo;
	/// <summary>
	/// Start and end of the maintenance behind the latest warning, converted from the server's Unix
	/// seconds.
	/// </summary>
	public System.DateTime beginMaintenance;
	public System.DateTime endMaintenance;
	/// <summary>
	/// Index of the last warning point that fired, cast to eMAINTENANCE. It stays Max until a
	/// warning fires.
	/// </summary>
	public eMAINTENANCE dispMaintenance = eMAINTENANCE.Max;
	/// <summary>
	/// Set to true each time CoroutineMaintenance starts.
	/// </summary>
	public bool firstMaintenance;
	public SessionUtil.commMaintenance maintenanceMultiBattle = null;  // きまぐれマルチバトルのメンテナンス情報

	public bool m_EventHit = false;

	// Called every frame during the game.
	void Update()
	{
		if (!m_sync)
		{
			return;
		}

		// Unix seconds, compared with the server-supplied last refill times.
		long now = EarthUtil.NowUnixTime();

		// スタミナ(10分毎に自動回復)
		RefillStamina();

		// キラキラ(1時間毎に自動回復)
		if (m_kirakiraUpdate && m_kirakiraLastRefillDt + KIRAKIRA_REFILL_TIME <= now) {
			// Cleared before the request so only one refill is sent. Only SetKirakira or
			// SubKirakira arm it again, through EnableKirakiraUpdate.
			m_kirakiraUpdate = false;
			SingletonMonoBehaviour<SessionMng>.instance.KirakiraRefill();
		}

		// メイン太陽ライト強度の設定 terrain
		bool isChange = false;
		// The cloud layer is tracked only once a planet entry exists, because the threshold is
		// scaled by that planet's radius rate.
		if (m_planetEntity != null)
		{
			// 地平線まで一定距離より下か,上かを判定
			if (m_cloud != null)
			{
				Vector3 planetPos = new Vector3(0.0f, 0.0f, 0.0f);
				Vector3 camPos = AppTerrainUtil.camPos;
				// Threshold radius for the cloud layer, scaled by the planet's radius rate so it
				// follows the planet's size.
				float dist = (m_cloud.BaseHeight + m_cloud.AddHeight + m_cloud.VerticalRange) * m_planetEntity.radius_rate;
				isChange = false;
				// The planet sits at the origin, so distance from the origin is the camera's
				// altitude.
				if (Vector3.Distance(planetPos, camPos) < dist)
				{
					if (!m_cloud_camIsLower)
					{
						isChange = true;
					}
					m_cloud_camIsLower = true;
				}
				else
				{
					if (m_cloud_camIsLower)
					{
						isChange = true;
					}
					m_cloud_camIsLower = false;
				}
			}

			// Fires the render-queue switch only on the frame the camera crosses the cloud layer,
			// not every frame.
			if (isChange)
			{
				if (m_cloud_camIsLower)
				{
					OnCameraIsLowerThanTheCloud();
				}
				else
				{
					OnCameraIsHigherThanTheCloud();
				}
			}
		}

		// シェーダーで木やごみの回転軸を切り替えるための加工
		if (earthUI.instance != null)
		{
			float elevation = earthUI.instance.getElevation(); // 0(h)～90(v)
			// Example: 45 degrees of elevation gives 0.5, so trees tilt by half of m_treeTiltMax.
			float elevationRatio = elevation / 90.0f;              // 0(0°)～1(90°)
			float rotateAngle = (1.0f - elevationRatio) * m_treeTiltMax;
			float rotateAngle2 = (1.0f - elevationRatio) * m_grassTiltMax;
			// Camera yaw is read from the joint's local Z Euler angle and then applied about the
			// world up axis in the matrices below.
			float rotateAngleOnY = m_camJoint.transform.localRotation.eulerAngles.z;

			// Rotate into camera yaw, tilt about X, then rotate back, so boards lean toward the
			// viewer whatever the heading.
			Matrix4x4 curRot = Matrix4x4.TRS(Vector3.zero, Quaternion.AngleAxis(rotateAngleOnY, Vector3.up), Vector3.one);
			Matrix4x4 boardTreeMtx = Matrix4x4.identity;

			// Inside a dungeon the tree boards are left upright; grass still tilts.
			if (!SingletonMonoBehaviour<SubPartyMng>.instance.isDungeon)
			{
				boardTreeMtx = curRot * Matrix4x4.TRS(Vector3.zero, Quaternion.AngleAxis(rotateAngle, Vector3.right), Vector3.one);
				boardTreeMtx *= Matrix4x4.TRS(Vector3.zero, Quaternion.AngleAxis(-rotateAngleOnY, Vector3.up), Vector3.one);
			}
			else {
				// 回転させない
				boardTreeMtx = Matrix4x4.TRS(Vector3.zero, Quaternion.identity, Vector3.one);
			}

			// Global shader matrices reach every material at once, so setting them once per frame
			// reorients all boards.
			Shader.SetGlobalMatrix("_BoardTreeMatrix", boardTreeMtx);

			Matrix4x4 boardGrassMtx = curRot * Matrix4x4.TRS(Vector3.zero, Quaternion.AngleAxis(rotateAngle2, Vector3.right), Vector3.one);
			boardGrassMtx *= Matrix4x4.TRS(Vector3.zero, Quaternion.AngleAxis(-rotateAngleOnY, Vector3.up), Vector3.one);
			Shader.SetGlobalMatrix("_BoardGrassMatrix", boardGrassMtx);

			Matrix4x4 billboardMtx = Matrix4x4.TRS(Vector3.zero, Quaternion.AngleAxis(rotateAngleOnY, Vector3.up), Vector3.one);
			// Billboards turn by elevation minus 90, so they lie flat when the camera looks
			// straight down.
			billboardMtx *= Matrix4x4.TRS(Vector3.zero, Quaternion.AngleAxis(elevation - 90.0f, Vector3.right), Vector3.one);
			Shader.SetGlobalMatrix("_BillboardMatrix", billboardMtx);

			// The raw 0 to 1 elevation ratio is also exposed, for shaders that blend by it
			// directly.
			Shader.SetGlobalFloat("_CamElevationRatio", elevationRatio);
		}
	}

	// Called every frame, after every Update is ended.
	void LateUpdate()
	{
		// Runs on every frame, including frames before the sync, because Update's m_sync check
		// does not cover LateUpdate.
		UpdateGC();
	}

	// Update the GC.
	void UpdateGC()
	{
		// Runs every frame. An asset unload and a GC request are each allowed only after their
		// cool-down has run out, and only one of them runs per frame, with the unload taking
		// priority.
		bool uuaUnlocked = false;
		byte gcLevel = 0;

		// Each counter climbs to its span and stops there, so a request is honoured within one
		// span of the last unload or GC.
		bool uuaAvailable = (UUASpan <= m_uuaTime);
		bool gcAvailable = (GCSpan <= m_gcTime);

		if (!uuaAvailable)
		{
			++m_uuaTime;
		}
		if (!gcAvailable)
		{
			++m_gcTime;
		}

		// A gc-sound-off request forces both an unload and level-2 GC, and is used up here.
		if (SystemUtil.gcSoundOff)
		{
			uuaUnlocked = true;
			gcLevel = 2;
			SystemUtil.gcSoundOff = false;
		}
		else
		{
			// The pending flags are cleared below only when their action actually runs, so a
			// request that arrives during a cool-down is picked up again every frame until it can
			// run.
			uuaUnlocked = SystemUtil.gcUUA;
			gcLevel = SystemUtil.gcLevel;
		}

		if (uuaUnlocked && uuaAvailable)
		{
			// Restarts only the unload cool-down; the GC counter keeps counting up on its own.
			Resources.UnloadUnusedAssets();
			SystemUtil.gcUUA = false;
			m_uuaTime = 0;
		}
		else if (gcLevel != 0 && gcAvailable)
		{
			SystemUtil.gcLevel = 0;
			m_gcTime = 0;
		}
	}

	protected override void Awake()
	{
		base.Awake();

		// Refill state is reset before Start so that Update reads sane values even before the sync
		// has finished.
		m_staminaMax = 0;
		m_staminaLastRefillDt = 0;
		m_staminaUpdate = false;
		m_staminaComm = false;

		m_kirakiraUpdate = false;
		m_kirakiraLastRefillDt = 0;
	}

	private IEnumerator Start()
	{
		Crittercism.Init(SingletonMonoBehaviour<system>.instance.version);

		// The UUA and GC frame spans above assume this frame rate.
		Application.targetFrameRate = 30;
		// Random seed taken from uptime, so runs do not repeat.
		UnityEngine.Random.seed = System.Environment.TickCount;

		partyNumCtrl.Initialize(2);

		// The rest of boot runs inside this coroutine, and Start finishes only when it does.
		yield return StartCoroutine(CoroutineGameInitialize());
	}

	private IEnumerator LoadDatabaseAll()
	{
		return LoadDatabase(eLOAD_FILEMAP.All);
	}

	private IEnumerator LoadDatabaseForTitle()
	{
		return LoadDatabase(eLOAD_FILEMAP.Title);
	}

	private IEnumerator LoadDatabaseForCharamake()
	{
		return LoadDatabase(eLOAD_FILEMAP.Charamake);
	}

	private IEnumerator LoadDatabaseOther()
	{
		return LoadDatabase(eLOAD_FILEMAP.Other);
	}

	/// <summary>
	/// Returns null for zero so callers can skip yielding; with databaseYieldCount at 0 every table
	/// loads in a single frame.
	/// </summary>
	private UnityEngine.Coroutine WaitForFrameCount(int count)
	{
		// Any count above 0 waits that many frames in a separate coroutine, which the caller
		// yields on.
		if (count > 0)
		{
			return StartCoroutine(cor_WaitForFrameCount(count));
		}

		return null;
	}

	/// <summary>
	/// Yields null once per frame, so a count of 3 resumes the caller three frames later.
	/// </summary>
	private IEnumerator cor_WaitForFrameCount(int count)
	{
		for (int i = 0; i < count; i++)
		{
			yield return null;
		}
	}
	/// <summary>
	/// Loads the master tables for the chosen group in a fixed order. The first table that fails to
	/// load ends the coroutine quietly, so callers cannot tell a partial load from a full one.
	/// </summary>
	private IEnumerator LoadDatabase(eLOAD_FILEMAP map)
	{
		// Title, Charamake and Other are subsets of All; the groups are spread through the
		// sequence, not kept as blocks.
		bool downloadedDBTitle = map == eLOAD_FILEMAP.All || map == eLOAD_FILEMAP.Title;
		bool downloadedCharamakeDB = map == eLOAD_FILEMAP.All || map == eLOAD_FILEMAP.Charamake;
		bool downloadedOtherDB = map == eLOAD_FILEMAP.All || map == eLOAD_FILEMAP.Other;

		// master data
		string directoryPath = "dbm/";

		// Holds the latest table's result. Every block below checks it straight after its own
		// load, so a failure stops the load before the next table.
		bool result = false;
		bool useMsgPack = false;

		// MessagePack is always used, so the LoadCache branches never run.
		useMsgPack = true;

		if (useMsgPack)
		{
			directoryPath = "dbm/";
		}

		// GENERAL ------------------------------
		if (downloadedDBTitle)
		{

			// HardWare
			if (useMsgPack)
			{
				// The hardware table is the first load in every Title or All pass. Its Get() later
				// supplies the hang-up timeout for the watchdog.
				result = SingletonMonoBehaviour<dbHardWare>.instance.LoadMessagePack(directoryPath + "hardware_mast");
			}
			else
			{
				result = SingletonMonoBehaviour<dbHardWare>.instance.LoadCache(directoryPath + "hardware_mast", EarthUtil.getHardwareString());
			}
			if (result == false) { yield break; }
			{
				// The braces give each block its own cor variable. The frame wait happens after
				// the success check, so a failed table never waits.
				UnityEngine.Coroutine cor = WaitForFrameCount(databaseYieldCount);
				if (cor != null) { yield return cor; }
			}

			// Variable
			if (useMsgPack)
			{
				// The variable table is read during boot for the official-site flag and later for
				// refill times, maxima and the maintenance interval, so it has to be in the Title
				// group.
				result = SingletonMonoBehaviour<dbVariableMast>.instance.LoadMessagePack(directoryPath + "variable_mast");
			}
			else
			{
				result = SingletonMonoBehaviour<dbVariableMast>.instance.LoadCache(directoryPath + "variable_mast");
			}
			if (result == false) { yield break; }
			{
				UnityEngine.Coroutine cor = WaitForFrameCount(databaseYieldCount);
				if (cor != null) { yield return cor; }
			}
		}

		if (downloadedCharamakeDB)
		{
			// Item
			if (useMsgPack)
			{
				// CBUserSync checks item IDs against this table before adding them, so it has to
				// be loaded before the sync.
				result = SingletonMonoBehaviour<dbItem>.instance.LoadMessagePack(directoryPath + "item_mast");
			}
			else
			{
				result = SingletonMonoBehaviour<dbItem>.instance.LoadCache(directoryPath + "item_mast");
			}
			if (result == false) { yield break; }
			{
				UnityEngine.Coroutine cor = WaitForFrameCount(databaseYieldCount);
				if (cor != null) { yield return cor; }
			}

			// Exp
			if (useMsgPack)
			{
				// SetEquipSkill turns orb experience into a level through the curves in this
				// table.
				result = SingletonMonoBehaviour<dbExp>.instance.LoadMessagePack(directoryPath + "exp_mast");
			}
			else
			{
				result = SingletonMonoBehaviour<dbExp>.instance.LoadCache(directoryPath + "exp_mast");
			}
			if (result == false) { yield break; }
			{
				UnityEngine.Coroutine cor = WaitForFrameCount(databaseYieldCount);
				if (cor != null) { yield return cor; }
			}

			// Status Change
			if (useMsgPack)
			{
				result = SingletonMonoBehaviour<dbStatusChange>.instance.LoadMessagePack(directoryPath + "cacheStatusChange");
			}
			else
			{
				result = SingletonMonoBehaviour<dbStatusChange>.instance.LoadCache(directoryPath + "cacheStatusChange");
			}
			if (result == false) { yield break; }
			{
				UnityEngine.Coroutine cor = WaitForFrameCount(databaseYieldCount);
				if (cor != null) { yield return cor; }
			}

			// Skill Trigger Action
			if (useMsgPack)
			{
				result = SingletonMonoBehaviour<dbTriggerSkillAction>.instance.LoadMessagePack(directoryPath + "cacheTriggerSkillAction");
			}
			else
			{
				result = SingletonMonoBehaviour<dbTriggerSkillAction>.instance.LoadCache(directoryPath + "cacheTriggerSkillAction");
			}
			if (result == false) { yield break; }
			{
				UnityEngine.Coroutine cor = WaitForFrameCount(databaseYieldCount);
				if (cor != null) { yield return cor; }
			}

			// Skill Trigger
			if (useMsgPack)
			{
				// Trigger skills. CBUserSync uses this table to tell active orbs from passive
				// ones, and SetEquipSkill uses it for weapon slots.
				result = SingletonMonoBehaviour<dbTriggerSkill>.instance.LoadMessagePack(directoryPath + "active_skill_mast");
			}
			else
			{
				result = SingletonMonoBehaviour<dbTriggerSkill>.instance.LoadCache(directoryPath + "active_skill_mast");
			}
			if (result == false) { yield break; }
			{
				UnityEngine.Coroutine cor = WaitForFrameCount(databaseYieldCount);
				if (cor != null) { yield return cor; }
			}

			// Skill Trigger Set
			if (useMsgPack)
			{
				result = SingletonMonoBehaviour<dbTriggerSkillSet>.instance.LoadMessagePack(directoryPath + "active_skill_set_mast");
			}
			else
			{
				result = SingletonMonoBehaviour<dbTriggerSkillSet>.instance.LoadCache(directoryPath + "active_skill_set_mast");
			}
			if (result == false) { yield break; }
			{
				UnityEngine.Coroutine cor = WaitForFrameCount(databaseYieldCount);
				if (cor != null) { yield return cor; }
			}

			// Skill Passive
			if (useMsgPack)
			{
				// Passive skills, used for protector slots and passive orbs.
				result = SingletonMonoBehaviour<dbPassiveSkill>.instance.LoadMessagePack(directoryPath + "passive_skill_mast");
			}
			else
			{
				result = SingletonMonoBehaviour<dbPassiveSkill>.instance.LoadCache(directoryPath + "passive_skill_mast");
			}
			if (result == false) { yield break; }
			{
				UnityEngine.Coroutine cor = WaitForFrameCount(databaseYieldCount);
				if (cor != null) { yield return cor; }
			}
		}

		if (downloadedOtherDB)
		{
			// Food
			if (useMsgPack)
			{
				result = SingletonMonoBehaviour<dbFoodMaster>.instance.LoadMessagePack(directoryPath + "food_mast");
			}
			else
			{
				result = SingletonMonoBehaviour<dbFoodMaster>.instance.LoadCache(directoryPath + "food_mast");
			}
			if (result == false) { yield break; }
			{
				UnityEngine.Coroutine cor = WaitForFrameCount(databaseYieldCount);
				if (cor != null) { yield return cor; }
			}

			// FoodSet
			if (useMsgPack)
			{
				result = SingletonMonoBehaviour<dbFoodSetMast>.instance.LoadMessagePack(directoryPath + "food_set_mast");
			}
			else
			{
				result = SingletonMonoBehaviour<dbFoodSetMast>.instance.LoadCache(directoryPath + "food_set_mast");
			}
			if (result == false) { yield break; }
			{
				UnityEngine.Coroutine cor = WaitForFrameCount(databaseYieldCount);
				if (cor != null) { yield return cor; }
			}

			// BattleAi
			if (useMsgPack)
			{
				result = SingletonMonoBehaviour<dbBattleAI>.instance.LoadMessagePack(directoryPath + "battle_ai_mast");
			}
			else
			{
				result = SingletonMonoBehaviour<dbBattleAI>.instance.LoadCache(directoryPath + "battle_ai_mast");
			}
			if (result == false) { yield break; }
			{
				UnityEngine.Coroutine cor = WaitForFrameCount(databaseYieldCount);
				if (cor != null) { yield return cor; }
			}

			// Monster
			if (useMsgPack)
			{
				result = SingletonMonoBehaviour<dbMonster>.instance.LoadMessagePack(directoryPath + "monster_mast");
			}
			else
			{
				result = SingletonMonoBehaviour<dbMonster>.instance.LoadCache(directoryPath + "monster_mast");
			}
			if (result == false) { yield break; }
			{
				UnityEngine.Coroutine cor = WaitForFrameCount(databaseYieldCount);
				if (cor != null) { yield return cor; }
			}
		}

		if (downloadedCharamakeDB)
		{
			// Level
			if (useMsgPack)
			{
				// Level is part of the Charamake group, though it sits after the first Other
				// block; order matters only among the groups a pass loads.
				result = SingletonMonoBehaviour<dbLevel>.instance.LoadMessagePack(directoryPath + "level_mast");
			}
			else
			{
				result = SingletonMonoBehaviour<dbLevel>.instance.LoadCache(directoryPath + "level_mast");
			}
			if (result == false) { yield break; }
			{
				UnityEngine.Coroutine cor = WaitForFrameCount(databaseYieldCount);
				if (cor != null) { yield return cor; }
			}
		}

		// Planet setup takes no file path and its result is not checked, so it never ends the load
		// early.
		if (downloadedOtherDB)
		{
			// Planet
			dbPlanet.instance.Setup();

			// Area
			if (useMsgPack)
			{
				result = SingletonMonoBehaviour<dbArea>.instance.LoadMessagePack(directoryPath + "area_mast");
			}
			else
			{
				result = SingletonMonoBehaviour<dbArea>.instance.LoadCache(directoryPath + "area_mast");
			}
			if (result == false) { yield break; }
			{
				UnityEngine.Coroutine cor = WaitForFrameCount(databaseYieldCount);
				if (cor != null) { yield return cor; }
			}

			// Plant
			if (useMsgPack)
			{
				result = SingletonMonoBehaviour<dbPlant>.instance.LoadMessagePack(directoryPath + "plant_mast");
			}
			else
			{
				result = SingletonMonoBehaviour<dbPlant>.instance.LoadCache(directoryPath + "plant_mast");
			}
			if (result == false) { yield break; }
			{
				UnityEngine.Coroutine cor = WaitForFrameCount(databaseYieldCount);
				if (cor != null) { yield return cor; }
			}

			// Recipe
			if (useMsgPack)
			{
				result = SingletonMonoBehaviour<dbRecipe>.instance.LoadMessagePack(directoryPath + "recipe_mast");
			}
			else
			{
				result = SingletonMonoBehaviour<dbRecipe>.instance.LoadCache(directoryPath + "recipe_mast");
			}
			if (result == false) { yield break; }
			{
				UnityEngine.Coroutine cor = WaitForFrameCount(databaseYieldCount);
				if (cor != null) { yield return cor; }
			}

			// Rank
			if (useMsgPack)
			{
				// RankInitializer and SetStaminaMax read this table during CBUserSync.
				result = SingletonMonoBehaviour<dbRank>.instance.LoadMessagePack(directoryPath + "rank_mast");
			}
			else
			{
				result = SingletonMonoBehaviour<dbRank>.instance.LoadCache(directoryPath + "rank_mast");
			}
			if (result == false) { yield break; }
			{
				UnityEngine.Coroutine cor = WaitForFrameCount(databaseYieldCount);
				if (cor != null) { yield return cor; }
			}
		}

		if (downloadedCharamakeDB)
		{
			// Equipment
			if (useMsgPack)
			{
				result = SingletonMonoBehaviour<dbEquipment>.instance.LoadMessagePack(directoryPath + "equipment_mast");
			}
			else
			{
				result = SingletonMonoBehaviour<dbEquipment>.instance.LoadCache(directoryPath + "equipment_mast");
			}
			if (result == false) { yield break; }
			{
				UnityEngine.Coroutine cor = WaitForFrameCount(databaseYieldCount);
				if (cor != null) { yield return cor; }
			}

			// Equipment Weapon
			if (useMsgPack)
			{
				result = SingletonMonoBehaviour<dbEquipmentWeapon>.instance.LoadMessagePack(directoryPath + "equipment_weapon_mast");
			}
			else
			{
				result = SingletonMonoBehaviour<dbEquipmentWeapon>.instance.LoadCache(directoryPath + "equipment_weapon_mast");
			}
			if (result == false) { yield break; }
			{
				UnityEngine.Coroutine cor = WaitForFrameCount(databaseYieldCount);
				if (cor != null) { yield return cor; }
			}

			// Equipment Protectors
			if (useMsgPack)
			{
				result = SingletonMonoBehaviour<dbEquipmentProtectors>.instance.LoadMessagePack(directoryPath + "equipment_protectors_mast");
			}
			else
			{
				result = SingletonMonoBehaviour<dbEquipmentProtectors>.instance.LoadCache(directoryPath + "equipment_protectors_mast");
			}
			if (result == false) { yield break; }
			{
				UnityEngine.Coroutine cor = WaitForFrameCount(databaseYieldCount);
				if (cor != null) { yield return cor; }
			}

			// AvatarDefault
			if (useMsgPack)
			{
				// Default avatars used for the fake members during character creation, for
				// MEMBER_INFO and as the base for friend members.
				result = SingletonMonoBehaviour<dbAvatarDefault>.instance.LoadMessagePack(directoryPath + "avatar_default_mast");
			}
			else
			{
				result = SingletonMonoBehaviour<dbAvatarDefault>.instance.LoadCache(directoryPath + "avatar_default_mast");
			}
			if (result == false) { yield break; }
			{
				UnityEngine.Coroutine cor = WaitForFrameCount(databaseYieldCount);
				if (cor != null) { yield return cor; }
			}
		}

		if (downloadedOtherDB)
		{
			// EncounterEnemy
			if (useMsgPack)
			{
				// ResumeServerSaveData reads enemy teams from this table when it rebuilds resume
				// data.
				result = SingletonMonoBehaviour<dbEncounterEnemy>.instance.LoadMessagePack(directoryPath + "encounter_enemy_mast");
			}
			else
			{
				result = SingletonMonoBehaviour<dbEncounterEnemy>.instance.LoadCache(directoryPath + "encounter_enemy_mast");
			}
			if (result == false) { yield break; }
			{
				UnityEngine.Coroutine cor = WaitForFrameCount(databaseYieldCount);
				if (cor != null) { yield return cor; }
			}

			// BG
			if (useMsgPack)
			{
				result = SingletonMonoBehaviour<dbBG>.instance.LoadMessagePack(directoryPath + "bg_mast");
			}
			else
			{
				result = SingletonMonoBehaviour<dbBG>.instance.LoadCache(directoryPath + "bg_mast");
			}
			if (result == false) { yield break; }
			{
				UnityEngine.Coroutine cor = WaitForFrameCount(databaseYieldCount);
				if (cor != null) { yield return cor; }
			}

			// MissionTarget
			if (useMsgPack)
			{
				result = SingletonMonoBehaviour<dbMissionTarget>.instance.LoadMessagePack(directoryPath + "mission_mast");
			}
			else
			{
				result = SingletonMonoBehaviour<dbMissionTarget>.instance.LoadCache(directoryPath + "mission_mast");
			}
			if (result == false) { yield break; }
			{
				UnityEngine.Coroutine cor = WaitForFrameCount(databaseYieldCount);
				if (cor != null) { yield return cor; }
			}

			// Dungeon
			if (useMsgPack)
			{
				// CBUserSync and the first-screen choice both read dungeon entries and clear state
				// from this table.
				result = SingletonMonoBehaviour<dbDungeon>.instance.LoadMessagePack(directoryPath + "dungeon_mast");
			}
			else
			{
				result = SingletonMonoBehaviour<dbDungeon>.instance.LoadCache(directoryPath + "dungeon_mast");
			}
			if (result == false) { yield break; }
			{
				UnityEngine.Coroutine cor = WaitForFrameCount(databaseYieldCount);
				if (cor != null) { yield return cor; }
			}

			// ObjScale
			if (useMsgPack)
			{
				result = SingletonMonoBehaviour<dbObjScale>.instance.LoadMessagePack(directoryPath + "obj_scale_mast");
			}
			else
			{
				result = SingletonMonoBehaviour<dbObjScale>.instance.LoadCache(directoryPath + "obj_scale_mast");
			}
			if (result == false) { yield break; }
			{
				UnityEngine.Coroutine cor = WaitForFrameCount(databaseYieldCount);
				if (cor != null) { yield return cor; }
			}

			// ObjKind
			if (useMsgPack)
			{
				result = SingletonMonoBehaviour<dbObjKind>.instance.LoadMessagePack(directoryPath + "obj_kind_mast");
			}
			else
			{
				result = SingletonMonoBehaviour<dbObjKind>.instance.LoadCache(directoryPath + "obj_kind_mast");
			}
			if (result == false) { yield break; }
			{
				UnityEngine.Coroutine cor = WaitForFrameCount(databaseYieldCount);
				if (cor != null) { yield return cor; }
			}

			// ObjDiscovery
			if (useMsgPack)
			{
				result = SingletonMonoBehaviour<dbObjDiscovery>.instance.LoadMessagePack(directoryPath + "cacheObjDiscovery");
			}
			else
			{
				result = SingletonMonoBehaviour<dbObjDiscovery>.instance.LoadCache(directoryPath + "cacheObjDiscovery");
			}
			if (result == false) { yield break; }
			{
				UnityEngine.Coroutine cor = WaitForFrameCount(databaseYieldCount);
				if (cor != null) { yield return cor; }
			}

			// ObjChange
			if (useMsgPack)
			{
				result = SingletonMonoBehaviour<dbObjChange>.instance.LoadMessagePack(directoryPath + "obj_change_mast");
			}
			else
			{
				result = SingletonMonoBehaviour<dbObjChange>.instance.LoadCache(directoryPath + "obj_change_mast");
			}
			if (result == false) { yield break; }
			{
				UnityEngine.Coroutine cor = WaitForFrameCount(databaseYieldCount);
				if (cor != null) { yield return cor; }
			}

			// ObjGrade
			if (useMsgPack)
			{
				result = SingletonMonoBehaviour<dbObjGrade>.instance.LoadMessagePack(directoryPath + "obj_grade_mast");
			}
			else
			{
				result = SingletonMonoBehaviour<dbObjGrade>.instance.LoadCache(directoryPath + "obj_grade_mast");
			}
			if (result == false) { yield break; }
			{
				UnityEngine.Coroutine cor = WaitForFrameCount(databaseYieldCount);
				if (cor != null) { yield return cor; }
			}

			// ChapterMast
			if (useMsgPack)
			{
				result = SingletonMonoBehaviour<dbChapterMast>.instance.LoadMessagePack(directoryPath + "chapter_mast");
			}
			else
			{
				result = SingletonMonoBehaviour<dbChapterMast>.instance.LoadCache(directoryPath + "chapter_mast");
			}
			if (result == false) { yield break; }
			{
				UnityEngine.Coroutine cor = WaitForFrameCount(databaseYieldCount);
				if (cor != null) { yield return cor; }
			}

			// Quest
			if (useMsgPack)
			{
				result = SingletonMonoBehaviour<dbQuest>.instance.LoadMessagePack(directoryPath + "quest_mast");
			}
			else
			{
				result = SingletonMonoBehaviour<dbQuest>.instance.LoadCache(directoryPath + "quest_mast");
			}
			if (result == false) { yield break; }
			{
				UnityEngine.Coroutine cor = WaitForFrameCount(databaseYieldCount);
				if (cor != null) { yield return cor; }
			}

			// Achievement
			if (useMsgPack)
			{
				result = SingletonMonoBehaviour<dbAchievement>.instance.LoadMessagePack(directoryPath + "achievement_mast");
			}
			else
			{
				result = SingletonMonoBehaviour<dbAchievement>.instance.LoadCache(directoryPath + "achievement_mast");
			}
			if (result == false) { yield break; }
			{
				UnityEngine.Coroutine cor = WaitForFrameCount(databaseYieldCount);
				if (cor != null) { yield return cor; }
			}

			// Effect
			if (useMsgPack)
			{
				result = SingletonMonoBehaviour<dbEffect>.instance.LoadMessagePack(directoryPath + "effect_mast");
			}
			else
			{
				result = SingletonMonoBehaviour<dbEffect>.instance.LoadCache(directoryPath + "effect_mast");
			}
			if (result == false) { yield break; }
			{
				UnityEngine.Coroutine cor = WaitForFrameCount(databaseYieldCount);
				if (cor != null) { yield return cor; }
			}
		}

		if (downloadedDBTitle)
		{
			// Sound
			if (useMsgPack)
			{
				// The sound tables belong to the Title group, so they are available during the
				// title screens before the other groups load.
				result = SingletonMonoBehaviour<dbSound>.instance.LoadMessagePack(directoryPath + "cacheSound");
			}
			else
			{
				result = SingletonMonoBehaviour<dbSound>.instance.LoadCache(directoryPath + "cacheSound");
			}
			if (result == false) { yield break; }
			{
				UnityEngine.Coroutine cor = WaitForFrameCount(databaseYieldCount);
				if (cor != null) { yield return cor; }
			}

			// SoundId
			if (useMsgPack)
			{
				result = SingletonMonoBehaviour<dbSoundId>.instance.LoadMessagePack(directoryPath + "cacheSoundId");
			}
			else
			{
				result = SingletonMonoBehaviour<dbSoundId>.instance.LoadCache(directoryPath + "cacheSoundId");
			}
			if (result == false) { yield break; }
			{
				UnityEngine.Coroutine cor = WaitForFrameCount(databaseYieldCount);
				if (cor != null) { yield return cor; }
			}

			// SoundRegist
			if (useMsgPack)
			{
				result = SingletonMonoBehaviour<dbSoundRegist>.instance.LoadMessagePack(directoryPath + "cacheSoundRegist");
			}
			else
			{
				result = SingletonMonoBehaviour<dbSoundRegist>.instance.LoadCache(directoryPath + "cacheSoundRegist");
			}
			if (result == false) { yield break; }
			{
				UnityEngine.Coroutine cor = WaitForFrameCount(databaseYieldCount);
				if (cor != null) { yield return cor; }
			}
		}

		if (downloadedOtherDB)
		{
			// ObjDispMast
			if (useMsgPack)
			{
				result = SingletonMonoBehaviour<dbObjDispMast>.instance.LoadMessagePack(directoryPath + "obj_disp_mast");
			}
			else
			{
				result = SingletonMonoBehaviour<dbObjDispMast>.instance.LoadCache(directoryPath + "obj_disp_mast");
			}
			if (result == false) { yield break; }
			{
				UnityEngine.Coroutine cor = WaitForFrameCount(databaseYieldCount);
				if (cor != null) { yield return cor; }
			}

			// DungeonDispMast
			if (useMsgPack)
			{
				result = SingletonMonoBehaviour<dbDungeonDispMast>.instance.LoadMessagePack(directoryPath + "dungeon_disp_mast");
			}
			else
			{
				result = SingletonMonoBehaviour<dbDungeonDispMast>.instance.LoadCache(directoryPath + "dungeon_disp_mast");
			}
			if (result == false) { yield break; }
			{
				UnityEngine.Coroutine cor = WaitForFrameCount(databaseYieldCount);
				if (cor != null) { yield return cor; }
			}

			// QuestDispMast
			if (useMsgPack)
			{
				// MinimumStartAfterForOther copies this table's data into dbQuest, so it has to
				// load in the same pass as quest_mast.
				result = SingletonMonoBehaviour<dbQuestDispMast>.instance.LoadMessagePack(directoryPath + "quest_disp_mast");
			}
			else
			{
				result = SingletonMonoBehaviour<dbQuestDispMast>.instance.LoadCache(directoryPath + "quest_disp_mast");
			}
			if (result == false) { yield break; }
			{
				UnityEngine.Coroutine cor = WaitForFrameCount(databaseYieldCount);
				if (cor != null) { yield return cor; }
			}

			// BuildupMast
			if (useMsgPack)
			{
				result = SingletonMonoBehaviour<dbBuildupMast>.instance.LoadMessagePack(directoryPath + "buildup_mast");
			}
			else
			{
				result = SingletonMonoBehaviour<dbBuildupMast>.instance.LoadCache(directoryPath + "buildup_mast");
			}
			if (result == false) { yield break; }
			{
				UnityEngine.Coroutine cor = WaitForFrameCount(databaseYieldCount);
				if (cor != null) { yield return cor; }
			}

			// ログボスタンプ一覧データ
			if (useMsgPack)
			{
				result = SingletonMonoBehaviour<dbLoginReward>.instance.LoadMessagePack(directoryPath + "login_bonus_stamp_mast");
			}
			else
			{
				result = SingletonMonoBehaviour<dbLoginReward>.instance.LoadCache(directoryPath + "login_bonus_stamp_mast");
			}
			if (result == false) { yield break; }
			{
				UnityEngine.Coroutine cor = WaitForFrameCount(databaseYieldCount);
				if (cor != null) { yield return cor; }
			}

			// ログボスタンプカード一覧
			if (useMsgPack)
			{
				result = SingletonMonoBehaviour<dbLoginRewardSet>.instance.LoadMessagePack(directoryPath + "login_bonus_card_mast");
			}
			else
			{
				result = SingletonMonoBehaviour<dbLoginRewardSet>.instance.LoadCache(directoryPath + "login_bonus_card_mast");
			}
			if (result == false) { yield break; }
			{
				UnityEngine.Coroutine cor = WaitForFrameCount(databaseYieldCount);
				if (cor != null) { yield return cor; }
			}

			// お知らせバナーデータ
			if (useMsgPack)
			{
				result = SingletonMonoBehaviour<dbNoticeBanner>.instance.LoadMessagePack(directoryPath + "notice_banner_mast");
			}
			else
			{
				result = SingletonMonoBehaviour<dbNoticeBanner>.instance.LoadCache(directoryPath + "notice_banner_mast");
			}
			if (result == false) { yield break; }
			{
				UnityEngine.Coroutine cor = WaitForFrameCount(databaseYieldCount);
				if (cor != null) { yield return cor; }
			}

			// MsgBG
			if (useMsgPack)
			{
				result = SingletonMonoBehaviour<dbMsgBG>.instance.LoadMessagePack(directoryPath + "cacheMsgBG");
			}
			else
			{
				result = SingletonMonoBehaviour<dbMsgBG>.instance.LoadCache(directoryPath + "cacheMsgBG");
			}
			if (result == false) { yield break; }
			{
				UnityEngine.Coroutine cor = WaitForFrameCount(databaseYieldCount);
				if (cor != null) { yield return cor; }
			}

			// 乗り物
			if (useMsgPack)
			{
				result = SingletonMonoBehaviour<dbVehicle>.instance.LoadMessagePack(directoryPath + "cacheVehicle");
			}
			else
			{
				result = SingletonMonoBehaviour<dbVehicle>.instance.LoadCache(directoryPath + "cacheVehicle");
			}
			if (result == false) { yield break; }
			{
				UnityEngine.Coroutine cor = WaitForFrameCount(databaseYieldCount);
				if (cor != null) { yield return cor; }
			}

			// 感情スタンプマスター
			if (useMsgPack)
			{
				result = SingletonMonoBehaviour<dbEmotionalStampMast>.instance.LoadMessagePack(directoryPath + "emotional_stamp_mast");
			}
			else
			{
				result = SingletonMonoBehaviour<dbEmotionalStampMast>.instance.LoadCache(directoryPath + "emotional_stamp_mast");
			}
			if (result == false) { yield break; }
			{
				UnityEngine.Coroutine cor = WaitForFrameCount(databaseYieldCount);
				if (cor != null) { yield return cor; }
			}

			// 職業マスター
			if (useMsgPack)
			{
				result = SingletonMonoBehaviour<dbClassMast>.instance.LoadMessagePack(directoryPath + "class_mast");
			}
			else
			{
				result = SingletonMonoBehaviour<dbClassMast>.instance.LoadCache(directoryPath + "class_mast");
			}
			if (result == false) { yield break; }
			{
				UnityEngine.Coroutine cor = WaitForFrameCount(databaseYieldCount);
				if (cor != null) { yield return cor; }
			}

			// 土地
			if (useMsgPack)
			{
				result = SingletonMonoBehaviour<dbTerrain>.instance.LoadMessagePack(directoryPath + "terrain_mast");
			}
			else
			{
				result = SingletonMonoBehaviour<dbTerrain>.instance.LoadCache(directoryPath + "terrain_mast");
			}
			if (result == false) { yield break; }
			{
				UnityEngine.Coroutine cor = WaitForFrameCount(databaseYieldCount);
				if (cor != null) { yield return cor; }
			}

			// キラキラ
			if (useMsgPack)
			{
				// SetKirakira picks an entry from this table by the current count.
				result = SingletonMonoBehaviour<dbKirakiraMast>.instance.LoadMessagePack(directoryPath + "kirakira_mast");
			}
			else
			{
				result = SingletonMonoBehaviour<dbKirakiraMast>.instance.LoadCache(directoryPath + "kirakira_mast");
			}
			if (result == false) { yield break; }
			{
				UnityEngine.Coroutine cor = WaitForFrameCount(databaseYieldCount);
				if (cor != null) { yield return cor; }
			}

			// トレード
			if (useMsgPack)
			{
				result = SingletonMonoBehaviour<dbTradeMast>.instance.LoadMessagePack(directoryPath + "trade_mast");
			}
			else
			{
				result = SingletonMonoBehaviour<dbTradeMast>.instance.LoadCache(directoryPath + "trade_mast");
			}
			if (result == false) { yield break; }
			{
				UnityEngine.Coroutine cor = WaitForFrameCount(databaseYieldCount);
				if (cor != null) { yield return cor; }
			}

			// クラススキル
			if (useMsgPack)
			{
				result = SingletonMonoBehaviour<dbClassSkillMast>.instance.LoadMessagePack(directoryPath + "class_skill_mast");
			}
			else
			{
				result = SingletonMonoBehaviour<dbClassSkillMast>.instance.LoadCache(directoryPath + "class_skill_mast");
			}
			if (result == false) { yield break; }
			{
				UnityEngine.Coroutine cor = WaitForFrameCount(databaseYieldCount);
				if (cor != null) { yield return cor; }
			}
		}

		yield break;
	}

	/// <summary>
	/// Conditional methods: when ASSET_DL_MINIMUM is not defined, calls to them are removed at
	/// compile time.
	/// </summary>
	[System.Diagnostics.Conditional("ASSET_DL_MINIMUM")]
	private void MinimumStartAfterForCharamake()
	{
		// Runs once; the charamake setup and the full boot path both call it.
		if (startAfterSettingCharaMake)
		{
			return;
		}
		startAfterSettingCharaMake = true;

		Equip.Initialize();

		// Boot always starts on the ground floor.
		m_eFloor = (int)eUG_FLOOR.FLOOR1F;
		m_camJoint = GameObject.Find("/CamJoint");
		// The child joint has the same name as its parent, so it is reached by its full path.
		m_camJoint2 = GameObject.Find("/CamJoint/CamJoint");
		// Looks the scene objects up by name, so renaming them breaks the lighting code that reads
		// these lights.
		m_camLight = GameObject.Find("camLight").GetComponent<Light>();
		m_terrainLightMorning = GameObject.Find("terrainLightMorning").GetComponent<Light>();
		m_terrainLightNoon = GameObject.Find("terrainLightNoon").GetComponent<Light>();
	}

	[System.Diagnostics.Conditional("ASSET_DL_MINIMUM")]
	private void MinimumStartAfterForOther()
	{
		if (startAfterSettingOther)
		{
			return;
		}
		startAfterSettingOther = true;

		// MasterDataをQuestDispMastに置かずに完結させるための処理
		dbQuestDispMast.instance.DataSettingToDBQuest();
		
		// The planet table must be loaded first, since this runs after LoadDatabaseOther.
		m_planetEntity = dbPlanet.instance.Get(m_planetID);
		// The planet object is shown even without a planet entry; only the environment and UI
		// setup depend on finding one.
		ASSET_FLOW_OBJ_PLANET.SetActive(true);
		if (m_planetEntity != null)
		{
			Environment.instance.SetupPlanet(m_planetEntity);

			earthUI.instance.SetupPlanet(m_planetEntity);
		}

		// Saves the inspector time thresholds before they are overridden, so ResetTimeValue can
		// put them back.
		cacheInitialTimeValue.Cache(this);
		// Squeezes night, morning and evening out of UpdateSubLightingParameter: with these values
		// every time of day from 0 to 24 falls in the plain noon band.
		ST_night2morning = 0.0f;
		END_night2morning = 0.0f;
		ST_morning2noon = 0.0f;
		END_morning2noon = 0.0f;
		ST_noon2evening = 24f;
		END_noon2evening = 24f;
		ST_evening2night = 24f;
		END_evening2night = 24f;
		m_outerLightOffset = 100.0f;

		// The cloud is optional. Without it, Update never tracks which side of the cloud layer the
		// camera is on.
		string name = "PtclCloud";
		GameObject cloudObj = GameObject.Find(name);
		if (cloudObj != null)
		{
			m_cloud = cloudObj.GetComponent<Cloud>();
			if (m_cloud != null)
			{
				Renderer rend = m_cloud.renderer;
				if (rend != null)
				{
					if (rend.material)
					{
						// Stored so OnCameraIsHigherThanTheCloud can restore the cloud's original
						// render queue.
						m_cloud_defaultRenderQueue = rend.material.renderQueue;
					}
				}
			}
		}
	}
	private void StartAfter()
	{
		MinimumStartAfterForCharamake();
		MinimumStartAfterForOther();
	}

	/// <summary>
	/// Clears both once-only guards so a later boot loads the charamake and other tables again.
	/// </summary>
	private IEnumerator MinimumDLSetupTitle()
	{
		isMinimumCharamakeSetup = false;
		isMinimumOtherSetup = false;

		yield return StartCoroutine(LoadDatabaseForTitle());
	}
	private IEnumerator MinimumDLSetupCharamake()
	{
		// Guards against loading twice: the charamake path and the final setup both call this.
		if (isMinimumCharamakeSetup)
		{
			yield break;
		}
		isMinimumCharamakeSetup = true;

		yield return StartCoroutine(LoadDatabaseForCharamake());
		// The scene lookups run only after the charamake tables have been loaded.
		MinimumStartAfterForCharamake();
	}
	private IEnumerator MinimumDLSetupOther()
	{
		if (isMinimumOtherSetup)
		{
			yield break;
		}
		isMinimumOtherSetup = true;

		yield return StartCoroutine(LoadDatabaseOther());
		// Looks up the planet, which LoadDatabaseOther has just set up.
		MinimumStartAfterForOther();
	}

	/// <summary>
	/// Luaを開始する
	/// </summary>
	private UnityEngine.Coroutine StartLuaMng()
	{
		// The Lua manager component is enabled first; Setup returns the coroutine that boot yields
		// on.
		uiUtil.ScriptEnable<LuaMng>(ASSET_FLOW_OBJ_MNGS, true);
		return SingletonMonoBehaviour<LuaMng>.instance.Setup();
	}

	/// <summary>
	/// 装備したスキルに値を設定する
	/// </summary>
	/// <param name="equip">装備詳細</param>
	/// <param name="ins">装備</param>
	/// <param name="weapon">武器？</param>
	private static void SetEquipSkill(Earth.Json.Equipment equip, EquipmentInstance ins, bool weapon)
	{
		// スキル未定義の装備（ただのアバター）は何もしない
		if (ins.skills == null)
		{
			return;
		}

		// Weapons and protectors have different slot counts. Every slot up to the right maximum is
		// either filled or cleared, so no earlier skill stays in place.
		int max = GAMEDEFINE.EQUIPMENT_SKILL_NUM_MAX;
		// 防具の場合は防具最大数に切り替え
		if (!weapon)
		{
			max = GAMEDEFINE.EQUIPMENT_PROTECTOR_SKILL_NUM_MAX;
		}
		// skillOrbExp and skillOrbId are read with the same index, so they must be at least this
		// long.
		int skillnum = equip.skillOrbItemId.Count;

		for (int i = 0; i < max; i++)
		{
			// 最大数より要素が小さい => スキルとして登録されていない状態なのでスキルを初期化しておく
			if (skillnum <= i)
			{
				// Slots past the end of the orb list are set to null.
				ins.skills[i] = null;
				continue;
			}

			// カテゴリに応じて取得するスキルIDを変更する
			string id = null;
			entityExp exp = null;
			if (weapon)
			{
				entityTriggerSkill detail = SingletonMonoBehaviour<dbTriggerSkill>.instance.Get(equip.skillOrbItemId[i]);
				id = detail.id;
				// The skill entry's expType chooses which experience curve converts the orb's
				// experience.
				exp = dbExp.instance.Get(detail.expType);
			}
			else
			{
				entityPassiveSkill detail = SingletonMonoBehaviour<dbPassiveSkill>.instance.Get(equip.skillOrbItemId[i]);
				id = detail.id;
				exp = dbExp.instance.Get(detail.expType);
			}
			// The skill level comes from the orb's experience through its experience curve.
			ins.skills[i] = new SkillInstance(id, exp.GetLevel(equip.skillOrbExp[i]), true, equip.skillOrbId[i]);
		}
	}

	/// <summary>
	/// Crittercismで送るデータを取得する
	/// </summary>
	/// <returns></returns>
	public string GetCrittercismSendString()
	{

		entityUser user = dbUser.instance.GetUser();
		if (user != null)
		{
			// Version and user code are joined with no separator.
			return (SingletonMonoBehaviour<system>.instance.version + user.userCode);
		}
		return (SingletonMonoBehaviour<system>.instance.version + "UNKNOWN");
	}

	/// <summary>
	/// Write-only. Each boot stage sets it, and every set also passes the stage name to
	/// AddRequestPathTag on the external manager.
	/// </summary>
	public eLOAD_FILEMAP debugAssetDLState
	{
		set
		{ _debugAssetDLState = value; SingletonMonoBehaviour<ExternalMng>.instance.AddRequestPathTag(_debugAssetDLState.ToString()); }
	}

	/// <summary>
	/// フレンド情報をメンバーに設定する
	/// </summary>
	public IEnumerator SubResumeFriendToMember(entityMember member, Earth.Json.Friend friend, bool NotItem = false)
	{
		// The member takes the friend's IDs first, because registration below uses member.userid.
		member.userid = friend.userId;
		member.characterId = friend.characterId;

		// Starts from a copy of the default avatar stored under PARTY_MEMBER_MAX, then overwrites
		// it with the friend's look and equipment.
		entityAvatarDefault ead = SingletonMonoBehaviour<dbAvatarDefault>.instance.Get(GAMEDEFINE.PARTY_MEMBER_MAX).Duplicate();
		ead.name = friend.name;
		ead.level = friend.level;
		// Appearance values are narrowed to bytes; a value above 255 wraps around.
		ead.sex = (byte)friend.sex;
		ead.hair = (byte)friend.hair;
		ead.hairColorType = (byte)friend.hairColorType;
		ead.face = (byte)friend.face;
		ead.skinColorType = (byte)friend.skinColorType;
		ead.decalColorType = (byte)friend.decalColorType;
		ead.job = (byte)friend.job;

		// 装備
		ead.weapon.InitDefaultData(friend.weapon.id, true);
		ead.shield.InitDefaultData(friend.shield.id, false);
		ead.head.InitDefaultData(friend.head.id, false);
		ead.upper.InitDefaultData(friend.upper.id, false);
		ead.lower.InitDefaultData(friend.lower.id, false);
		ead.accessory1.InitDefaultData(friend.accessory1.id, false);
		ead.accessory2.InitDefaultData(friend.accessory2.id, false);

		ead.weapon.level = friend.weapon.level;
		ead.shield.level = friend.shield.level;
		ead.head.level = friend.head.level;
		ead.upper.level = friend.upper.level;
		ead.lower.level = friend.lower.level;
		ead.accessory1.level = friend.accessory1.level;
		ead.accessory2.level = friend.accessory2.level;

		// スキル
		SetEquipSkill(friend.weapon, ead.weapon, true);
		SetEquipSkill(friend.shield, ead.shield, false);
		SetEquipSkill(friend.head, ead.head, false);
		SetEquipSkill(friend.upper, ead.upper, false);
		SetEquipSkill(friend.lower, ead.lower, false);
		SetEquipSkill(friend.accessory1, ead.accessory1, false);
		SetEquipSkill(friend.accessory2, ead.accessory2, false);

		if (!NotItem)
		{
			// Registers the friend's equipment as unique items on the server unless NotItem is
			// set; this has to finish before the dress-up IDs are resolved below.
			yield return CoroutineMng.Start(ead.AddToUnique(member.userid, true));
		}

		// Runs after the registration above has finished.
		member.SetDressupIdtoUnique(friend.dressup, ead);
		member.SetFromAvatarDefault(ead, true, false);
		dispAvatar.SetDirty();
	}

	/// <summary>
	/// フレンド情報をメンバーに設定する(通信なし)
	/// </summary>
	public void SubResumeFriendToMemberNoSession(entityMember member, Earth.Json.Friend friend, bool NotItem = false)
	{
		// Same steps as SubResumeFriendToMember, but registration uses AddToUniqueNoSession, so
		// the whole method runs without yielding.
		member.userid = friend.userId;
		member.characterId = friend.characterId;

		entityAvatarDefault ead = SingletonMonoBehaviour<dbAvatarDefault>.instance.Get(GAMEDEFINE.PARTY_MEMBER_MAX).Duplicate();
		ead.name = friend.name;
		ead.level = friend.level;
		ead.sex = (byte)friend.sex;
		ead.hair = (byte)friend.hair;
		ead.hairColorType = (byte)friend.hairColorType;
		ead.face = (byte)friend.face;
		ead.skinColorType = (byte)friend.skinColorType;
		ead.decalColorType = (byte)friend.decalColorType;
		ead.job = (byte)friend.job;

		// 装備
		ead.weapon.InitDefaultData(friend.weapon.id, true);
		ead.shield.InitDefaultData(friend.shield.id, false);
		ead.head.InitDefaultData(friend.head.id, false);
		ead.upper.InitDefaultData(friend.upper.id, false);
		ead.lower.InitDefaultData(friend.lower.id, false);
		ead.accessory1.InitDefaultData(friend.accessory1.id, false);
		ead.accessory2.InitDefaultData(friend.accessory2.id, false);

		ead.weapon.level = friend.weapon.level;
		ead.shield.level = friend.shield.level;
		ead.head.level = friend.head.level;
		ead.upper.level = friend.upper.level;
		ead.lower.level = friend.lower.level;
		ead.accessory1.level = friend.accessory1.level;
		ead.accessory2.level = friend.accessory2.level;

		// スキル
		SetEquipSkill(friend.weapon, ead.weapon, true);
		SetEquipSkill(friend.shield, ead.shield, false);
		SetEquipSkill(friend.head, ead.head, false);
		SetEquipSkill(friend.upper, ead.upper, false);
		SetEquipSkill(friend.lower, ead.lower, false);
		SetEquipSkill(friend.accessory1, ead.accessory1, false);
		SetEquipSkill(friend.accessory2, ead.accessory2, false);

		if (!NotItem)
		{
			// Registers the friend's equipment without a server round trip unless NotItem is set.
			ead.AddToUniqueNoSession(member.userid, true);
		}

		member.SetDressupIdtoUnique(friend.dressup, ead);
		member.SetFromAvatarDefault(ead, true, false);
		dispAvatar.SetDirty();
	}

	/// <summary>
	/// 諸々の初期化を行う
	/// </summary>
	/// <returns></returns>
	public IEnumerator CoroutineGameInitialize()
	{
		// Reused for every request below, and each request is polled with IsConnecting until it
		// finishes.
		CommData response = null;
		// Starts as whether this device has a saved user. After the character check it means
		// whether the server has a character, and a data-inheritance entry sets it to true.
		bool cachedata = false;
		// Cleared after a fresh character creation, which keeps the terrain object manager off for
		// this boot.
		bool runTerrainObjMng = true;

		// Cached once so later code can read it without asking the device again.
		SystemUtil.cacheDeviceModel = SystemUtil.getHardwareString();

		// The fade manager is created by another component, so boot waits for it before the first
		// fade.
		while (SingletonMonoBehaviour<nguiMng>.instance.fadeMng == null)
		{
			yield return null;
		}

		// 起動画面 フェードアウト
		SingletonMonoBehaviour<nguiMng>.instance.FadeTo(false, 0, 1.0f, 0f);

		// A failed script load shows a boot error that can only quit; the user code is included so
		// support can find the account.
		if (DynamicScriptMng.failure)
		{
			// Loads saved data only to show the user code; boot stops after this dialog.
			SingletonMonoBehaviour<SessionMng>.instance.persistentData.Load();

			string userid = SingletonMonoBehaviour<SessionMng>.instance.persistentData.userCode;
			// Waits until a dialog can be shown.
			while (Earth.Dialog.CanDisp() == false)
			{
				yield return null;
			}
			msgInfo message_0 = null;
			if (!string.IsNullOrEmpty(userid))
			{
				message_0 = new msgInfo("APP_ERR_BOOT");
				message_0.InsertMsg("UserID", userid);
			}
			else
			{
				message_0 = new msgInfo("APP_ERR_BOOT_NOUSER");
			}
			
			msgInfo message_1 = new msgInfo("APP_QUIT");
			// Whatever the answer, the app quits at once.
			Earth.Dialog.Disp(message_0, message_1, (bool ok) => { EarthUtil.QuitApplicationImmediate(); });
			yield break;
		}
		// A maintenance message left by a soft reset is shown once and then cleared, and the
		// dialog resets the game again.
		if (!string.IsNullOrEmpty(MaintenanceDialog.bodyText))
		{
			string message = MaintenanceDialog.bodyText;
			MaintenanceDialog.bodyText = null;
			// Steps the dialog's enumerator by hand, so each of its yields passes straight through
			// this coroutine.
			IEnumerator dispEnumerator = MaintenanceDialog.DispAndSoftReset(message, false);
			while (dispEnumerator.MoveNext())
			{
				yield return dispEnumerator.Current;
			}
			yield break;
		}

		// タイトルのモードを切替
		BootMode = eBootMode.Title;
		// The title scene is set up before the caution screen opens.
		SingletonMonoBehaviour<euiSceneMng>.instance.InitTitle();
		// タイトル シーケンス
		if (BootMode == eBootMode.Title)
		{
			// The caution screen's callback shows the loading view only when the base archive is
			// already present; otherwise the download UI below takes over.
			Title.Caution.Open(() =>
			{
				if (Download.IsDownloaded(eLOAD_FILEMAP.dbm))
				{
					// 地球オブジェクトへの影響を減らす
					LoadingView.Disp(true);
				}
			});
		}
		else
		{
			// Any other boot mode shows the loading view straight away.
			LoadingView.Disp(true);
		}

		// バージョン
		SingletonMonoBehaviour<SessionMng>.instance.persistentData.Load();
		// Whether a saved user exists decides between a new account and continuing an old one; a
		// new install gets a fresh uuid.
		cachedata = SingletonMonoBehaviour<SessionMng>.instance.persistentData.IsExistUser();
		if (cachedata == false)
		{
			// A new GUID is made on each boot until the first Save, which for a new account
			// happens after the title sequence.
			SingletonMonoBehaviour<SessionMng>.instance.persistentData.uuid = System.Guid.NewGuid().ToString();
		}
		// A pending wt value is handed to the network layer once and then wiped from saved data.
		if (string.IsNullOrEmpty(SingletonMonoBehaviour<SessionMng>.instance.persistentData.wt))
		{
			SingletonMonoBehaviour<SessionMng>.instance.persistentData.ClearSession();
		}
		else
		{
			NetworkUtil.SetDD(SingletonMonoBehaviour<SessionMng>.instance.persistentData.wt);
			SingletonMonoBehaviour<SessionMng>.instance.persistentData.wt = null;
			SingletonMonoBehaviour<SessionMng>.instance.persistentData.Save();
		}
		// With no world URL saved, one is fetched before any other request.
		if (string.IsNullOrEmpty(SingletonMonoBehaviour<SessionMng>.instance.persistentData.url))
		{
			// Boot waits only for the request to end; the callback stores the world ID result.
			response = SingletonMonoBehaviour<SessionMng>.instance.GeneralGetWorldId(new CBCommData(SessionUtil.JsonToGeneralGetWorldId));
			while (response.IsConnecting())
			{
				yield return null;
			}
		}

		//------------------------
		// DB
		ASSET_FLOW_OBJ_DB.SetActive(true);
		// Downloads start in the background while the caution screen is still up; the loop below
		// waits for that screen to close.
		SingletonMonoBehaviour<AssetDownloader>.instance.Download();

		// ダウンロード確認
		while (Title.Caution.IsActive())
		{
			yield return null;
		}

		// The base master data archive has to be present before any tables load; without it the
		// user goes through the download UI first.
		if (!Download.IsDownloaded(eLOAD_FILEMAP.dbm))
		{ 
			// The loading view has to be hidden and fully gone before the download UI opens.
			LoadingView.DispOff(true);
			while (LoadingView.IsActive())
			{
				yield return null;
			}
			// Stepped inline, so boot continues only after the update UI has finished.
			IEnumerator enumerator = Earth.DownloadUI.CommonDownload.CreateUpdate(eLOAD_FILEMAP.dbm);
			while (enumerator.MoveNext())
			{
				yield return enumerator.Current;
			}
		}

		LoadingView.Disp(true);

		// DBが整ったので動作可能に
		debugAssetDLState = eLOAD_FILEMAP.Title;

		// サウンド管理始動
		ASSET_FLOW_OBJ_SOUNDMNG.SetActive(true);
		// カスタムエフェクト管理
		ASSET_FLOW_OBJ_CUSTOMEFFECT.SetActive(true);
		// The camera joint and managers are activated before the charamake lookups, because
		// GameObject.Find returns active objects only.
		ASSET_FLOW_OBJ_CAMJOINT.SetActive(true);
		ASSET_FLOW_OBJ_MNGS.SetActive(true);

		// UI and title messages start loading now; the loop below waits for the UI load after the
		// title tables are in.
		SingletonMonoBehaviour<nguiMng>.instance.Load();
		SingletonMonoBehaviour<msgMng>.instance.Load(eMsgFile.Title);

		// Loads the Title group only: hardware, variables and the three sound tables.
		yield return StartCoroutine(MinimumDLSetupTitle());
		// Load speed-up stays on until near the end of boot, where it is switched off again.
		SingletonMonoBehaviour<ExternalMng>.instance.ChangeLoadSpeedUp(true);

		while (SingletonMonoBehaviour<nguiMng>.instance.IsLoading())
		{
			yield return null;
		}

		// A saved session is dropped after 16 hours from its creation time, for example after
		// 57600 seconds.
		if (!string.IsNullOrEmpty(SingletonMonoBehaviour<SessionMng>.instance.persistentData.sessionId) && !string.IsNullOrEmpty(SingletonMonoBehaviour<SessionMng>.instance.persistentData.url) && SingletonMonoBehaviour<SessionMng>.instance.persistentData.scut > 0)
		{
			if (SingletonMonoBehaviour<SessionMng>.instance.persistentData.scut + 16 * 3600 <= EarthUtil.NowUnixTime())
			{
				SingletonMonoBehaviour<SessionMng>.instance.persistentData.ClearSession();
			}
		}
		else
		{
			// A session that lacks its ID, its URL or its creation time is cleared.
			SingletonMonoBehaviour<SessionMng>.instance.persistentData.ClearSession();
		}

		// duplication: 0 is a new install, 1 has cached data, 2 is a data-inheritance entry from
		// the title.
		int duplication = cachedata ? 1 : 0;
		// Read after the Title tables have loaded, because both the flag and the URL come from the
		// variable table.
		if (SingletonMonoBehaviour<dbVariableMast>.instance.GetInt("DALTALOR_WEB_DISP_GAME", 0) == 1)
		{
			// 公式サイトへのリンク
			SingletonMonoBehaviour<SessionMng>.instance.persistentData.urlOfficialSite = SingletonMonoBehaviour<dbVariableMast>.instance.GetString("URL_OFFICIALSITE");
		}
		else
		{
			SingletonMonoBehaviour<SessionMng>.instance.persistentData.urlOfficialSite = null;
		}

		// The title loop repeats only after a pre-download, which soft-resets and comes back here;
		// any other pass breaks out at the bottom.
		while (true)
		{
			if (BootMode == eBootMode.Title)
			{
				// エラーダイアログ表示中に延長し続けてしまう防止
				while (Title.Caution.IsActive())
				{
					yield return null;
				}
				// LoadTitle plays first on every pass through the loop.
				UI.StartTitle(eUITitleMode.LoadTitle);
				while (UI.IsTitleUpdate())
				{
					yield return null;
				}
			}

			// New accounts get the first-time top menu.
			if (!cachedata && BootMode == eBootMode.Title)
			{
				// The title can ask for a restart, which shows the caution screen again before the
				// top menu comes back.
				while (true)
				{
					// Cleared before each top menu, so an earlier restart request does not repeat.
					SingletonMonoBehaviour<euiSceneMng>.instance.titleRestart = false;
					UI.StartTitle(eUITitleMode.TopFirst);
					while (UI.IsTitleUpdate())
					{
						if (SingletonMonoBehaviour<euiSceneMng>.instance.titleRestart)
						{
							// A restart leaves the wait at once instead of waiting for the title
							// to finish.
							break;
						}
						yield return null;
					}
					if (SingletonMonoBehaviour<euiSceneMng>.instance.titleRestart)
					{
						UI.StartTitle(eUITitleMode.Caution);
						while (UI.IsTitleUpdate())
						{
							yield return null;
						}
						continue;
					}
					break;
				}

				// A data-inheritance choice on the title turns the ticket request into an
				// inheritance request.
				if (SingletonMonoBehaviour<euiSceneMng>.instance.titleDataInheritEntry)
				{
					duplication = 2;
				}
			}

			// 所持者が存在しない？
			if (string.IsNullOrEmpty(SingletonMonoBehaviour<SessionMng>.instance.persistentData.sessionId) && !SingletonMonoBehaviour<euiSceneMng>.instance.titlePreDownload)
			{
				// Reached only with no saved session and no pre-download request; a pre-download
				// skips account creation here.
				string iPhoneUniqueIdentifier = null;
				if (duplication == 0)
				{
					// The device identifier from the key chain is sent only on a new install.
					iPhoneUniqueIdentifier = KeyChainUtil.GetMsg();
				}
				if (duplication == 2)
				{
					// Saved so the download confirmation later chooses the Bridge wording for this
					// account.
					SingletonMonoBehaviour<SessionMng>.instance.persistentData.duplication = true;
				}
				// Sends the uuid, the duplication mode and the saved user code, plus the device
				// identifier on a new install only.
				response = SingletonMonoBehaviour<SessionMng>.instance.TicketGet(
					null,
					SingletonMonoBehaviour<SessionMng>.instance.persistentData.uuid,
					duplication,
					SingletonMonoBehaviour<SessionMng>.instance.persistentData.userCode,
					iPhoneUniqueIdentifier
					);
				while (response.IsConnecting())
				{
					yield return null;
				}
				if (!response.IsSuccess())
				{
					// On a failed request the boot coroutine ends here.
					yield break;
				}
				// Waits for response handling to finish before the ticket is read.
				while (response.handling)
				{
					yield return null;
				}
				SessionUtil.commTicketGet ticketGet = SessionUtil.JsonToTicketGet(response);
				// The ticket response supplies the world URL that SessionCreate goes to.
				SingletonMonoBehaviour<SessionMng>.instance.persistentData.url = ticketGet.world;
				// Tries up to 10 times. The loop ends when the last cipher reports 1; otherwise
				// the world URL the server returns is taken and the request is sent again.
				for (int i = 0; i < 10; ++i)
				{
					// Each pass sends the same ticket, possibly to an updated world URL.
					response = SingletonMonoBehaviour<SessionMng>.instance.SessionCreate(null, ticketGet.ticket);
					while (response.IsConnecting())
					{
						yield return null;
					}
					if (!response.IsSuccess())
					{
						yield break;
					}
					// A response that needed extra handling counts as a data error and stops the
					// boot at the title error screen.
					if (response.handling)
					{
						UI.StartTitle(eUITitleMode.TopFirst, euiTitleSeqFirst.eBootMode.DataError);
						yield break;
					}
					if (NetworkUtil.GetLastCipher() == 1)
					{
						break;
					}
					// The raw response is parsed again only to pick up a new world URL; without
					// one, the saved URL is kept for the next try.
					IDictionary dic = (IDictionary)MiniJSON.Json.Deserialize(response.response);
					if (dic.Contains("world"))
					{
						SingletonMonoBehaviour<SessionMng>.instance.persistentData.url = dbUtil.GetString(dic, "world", SingletonMonoBehaviour<SessionMng>.instance.persistentData.url);
					}
				}
				// After ten passes without a cipher of 1, the last response is used anyway.
				SessionUtil.commSessionCreate sessionCreate = SessionUtil.JsonToSessionCreate(response);
				// This creation time is what the 16-hour check compares against on the next boot.
				SingletonMonoBehaviour<SessionMng>.instance.persistentData.scut = EarthUtil.NowUnixTime();
				SingletonMonoBehaviour<SessionMng>.instance.persistentData.sessionId = sessionCreate.s;
				// Saving the user code lets a later boot send it with TicketGet.
				SingletonMonoBehaviour<SessionMng>.instance.persistentData.userCode = sessionCreate.c;

				// デバイス識別シードの保存
				if (!string.IsNullOrEmpty(sessionCreate.sd))
				{
					// The device seed is kept in the key chain so later installs can send it.
					KeyChainUtil.SetMsg(sessionCreate.sd);
				}
			}

			if (cachedata && BootMode == eBootMode.Title)
			{
				while (true)
				{
					SingletonMonoBehaviour<euiSceneMng>.instance.titleRestart = false;
					// Returning players get the continue top menu, with the same restart handling
					// as new ones.
					UI.StartTitle(eUITitleMode.TopContinue);
					while (UI.IsTitleUpdate())
					{
						if (SingletonMonoBehaviour<euiSceneMng>.instance.titleRestart)
						{
							break;
						}
						yield return null;
					}
					if (SingletonMonoBehaviour<euiSceneMng>.instance.titleRestart)
					{
						UI.StartTitle(eUITitleMode.Caution);
						while (UI.IsTitleUpdate())
						{
							yield return null;
						}
						continue;
					}
					break;
				}
			}

			// An inheritance entry is then treated as an existing account.
			if (duplication == 2)
			{
				cachedata = true;
			}
			// Both callbacks set title flags that the download screen watches.
			if (BootMode == eBootMode.Title && SingletonMonoBehaviour<euiSceneMng>.instance.titlePreDownload)
			{
				bool requestAllDLFiles = true;
				SingletonMonoBehaviour<euiSceneMng>.instance.titleEndFileVerify = false;
				SingletonMonoBehaviour<euiSceneMng>.instance.titleEndAllDownload = false;
				SingletonMonoBehaviour<AssetDownloader>.instance.AllFilesDownload(
					(int verifyEndCode) =>
					{
						SingletonMonoBehaviour<euiSceneMng>.instance.titleEndFileVerify = true;
					},
					(bool isDownloadSuccess) =>
					{
						SingletonMonoBehaviour<euiSceneMng>.instance.titleEndAllDownload = true;
						requestAllDLFiles = false;
					}
					);
				// ダウンロード画面へ移動
				UI.StartTitle(eUITitleMode.WaitFileVerifyAndDownload);
				// Waits for the UI and for the download callback; requestAllDLFiles is cleared
				// only by the completion callback.
				while (UI.IsTitleUpdate() || requestAllDLFiles)
				{
					yield return null;
				}

				// 最後の確認が終わったので再起動
				EarthUtil.SoftResetImmediate();
				yield return null;
				continue;
			}
			// Any pass without a pre-download leaves the loop here.
			break;
		}

		// デバイストークンの更新
		SingletonMonoBehaviour<NotificationMng>.instance.RequestGetDeviceToken(() =>
		{
			if (SingletonMonoBehaviour<NotificationMng>.instance.isDeviceTokenChanged)
			{
				SingletonMonoBehaviour<SessionMng>.instance.SettingUpdateDeviceToken(new CBCommData((CommData tokenData) => { }), SingletonMonoBehaviour<NotificationMng>.instance.currentDeviceToken);
			}
		});

		if (!cachedata)
		{
			// New accounts are saved only now, after the session fields above have been filled in.
			SingletonMonoBehaviour<SessionMng>.instance.persistentData.Save();
		}
		if (cachedata)
		{
			// キャラクタが存在するか確認
			response = SingletonMonoBehaviour<SessionMng>.instance.CharacterCheckCharacter(null);
			while (response.IsConnecting())
			{
				yield return null;
			}
			// A stored session may still have no character on the server, and then character
			// creation runs.
			cachedata = SessionUtil.JsonToCharacterCheckCharacter(response);
		}

		// キャラ制作
		if (!cachedata && BootMode == eBootMode.Title)
		{
			// Character creation needs the base archive; this waits for it rather than starting a
			// download.
			while (!Download.IsDownloaded(eLOAD_FILEMAP.dbm))
			{
				yield return null;
			}
			Download.Title.Init(false);
			while (Download.Title.WaitForInit())
			{
				yield return null;
			}
			if (Download.Title.IsNeedDownload())
			{
				Title.ConfirmDownload.eKind kind = Title.ConfirmDownload.eKind.CharaMake;
				// Confirmation wording: Resume when an interrupted download can continue, NewData
				// when no first download is under way, otherwise CharaMake.
				if (Download.ExistDataToContinue())
				{
					kind = Title.ConfirmDownload.eKind.Resume;
				}
				else if (!Download.IsFirstDownloading())
				{
					kind = Title.ConfirmDownload.eKind.NewData;
				}
				UI.StartTitle(eUITitleMode.ConfirmDownload, kind);
				while (UI.IsTitleUpdate())
				{
					yield return null;
				}
				SingletonMonoBehaviour<AssetDownloader>.instance.SuspendRelease();
				SingletonMonoBehaviour<euiSceneMng>.instance.titleEndFileVerify = true;
				// Unlike the returning-player path, the wait screen does not show loading by
				// itself here.
				SingletonMonoBehaviour<euiSceneMng>.instance.titleAutoDispLoading = false;
				UI.StartTitle(eUITitleMode.WaitDownload);
				debugAssetDLState = eLOAD_FILEMAP.dbm;
				while (UI.IsTitleUpdate())
				{
					yield return null;
				}
			}
			else
			{
				SingletonMonoBehaviour<AssetDownloader>.instance.SuspendRelease();
			}

			debugAssetDLState = eLOAD_FILEMAP.Charamake;
			LoadingView.Disp(true);
			// A one-second pause with loading shown, before the charamake tables load.
			yield return new WaitForSeconds(1f);
			// Loads the charamake tables and runs the camera and light lookups before the
			// character screen needs them.
			yield return StartCoroutine(MinimumDLSetupCharamake());

			UI.LoadTitleCharaMake();

			// 仮のメンバーを作成
			InitMemberInfo[] memberInfo = MEMBER_INFO;
			// Uses the first PARTY_PLAYER_MEMBER_MAX entries of MEMBER_INFO; the defaults that are
			// missing are skipped.
			for (int i = 0; i < GAMEDEFINE.PARTY_PLAYER_MEMBER_MAX; i++)
			{
				entityAvatarDefault ead = SingletonMonoBehaviour<dbAvatarDefault>.instance.Get(memberInfo[i].id);
				if (ead == null)
				{
					continue;
				}
				// Fake members go into party 1, numbered from 1, one for each default avatar
				// found.
				SingletonMonoBehaviour<dbMember>.instance.CreateFakeMember(ead, 1, i + 1);
			}
			// High-priority mode is on only while the core avatar resources load.
			SingletonMonoBehaviour<AvatarMng>.instance.isHIPriorityMode = true;
			SingletonMonoBehaviour<AvatarMng>.instance.LoadAvatarResources();
			while (!SingletonMonoBehaviour<AvatarMng>.instance.m_isLoadedResourceCore)
			{
				yield return null;
			}
			SingletonMonoBehaviour<AvatarMng>.instance.isHIPriorityMode = false;

			UI.StartTitle(eUITitleMode.Charamake);
			// Waits until the character screen has produced valid info.
			while (!CharaMake.IsValidInfo())
			{
				yield return null;
			}
			// The fake members are removed before the real characters are created on the server.
			SingletonMonoBehaviour<dbMember>.instance.Clear();
			// The terrain object manager is not started after a fresh character creation.
			runTerrainObjMng = false;

			euiCharaMakeInfo charaMakeInfo = CharaMake.GetInfo();
			if (charaMakeInfo != null)
			{
				Dictionary<string, object>[] characters = new Dictionary<string, object>[GAMEDEFINE.PARTY_PLAYER_MEMBER_MAX];
				for (int no = 1; no <= GAMEDEFINE.PARTY_PLAYER_MEMBER_MAX; no++)
				{
					euiCharaMakeInfo.Member makeMember = charaMakeInfo.GetInfo(no);
					if (makeMember == null)
					{
						continue;
					}
					AvatarBase.DESC desc = makeMember.desc;
					// Member numbers start at 1, so member no fills index no - 1.
					characters[no - 1] = SingletonMonoBehaviour<SessionMng>.instance.CharacterCreate((eSEX)desc.sex, desc.hair, desc.hairColor, desc.face, desc.skinColor, desc.eyeColor, makeMember.name);
				}
				// Always sends three slots; a member skipped above goes as null.
				response = SingletonMonoBehaviour<SessionMng>.instance.CharacterCreateCharacters(null, characters[0], characters[1], characters[2]);
				while (response.IsConnecting())
				{
					yield return null;
				}
				// The info is cleared once the request ends.
				CharaMake.ClearInfo();
			}
			LoadingView.Disp(true);
		}

		// Existing player, or booting outside the title: check for and confirm asset updates.
		if (cachedata || BootMode != eBootMode.Title)
		{
			// Init() works out which assets still need downloading before the confirmation.
			Download.Title.Init();
			while (Download.Title.WaitForInit())
			{
				yield return null;
			}
			if (Download.Title.IsNeedDownload())
			{
				PersistentData persistentData = SingletonMonoBehaviour<SessionMng>.instance.persistentData;
				// Picks the wording: update when an asset version is saved, otherwise inherit or
				// new data.
				Title.ConfirmDownload.eKind kind = persistentData.assetVersion != 0 ? Title.ConfirmDownload.eKind.NewData : (persistentData.duplication ? Title.ConfirmDownload.eKind.Bridge : Title.ConfirmDownload.eKind.NewData);
				UI.StartTitle(eUITitleMode.ConfirmDownload, kind);
				while (UI.IsTitleUpdate())
				{
					yield return null;
				}
				SingletonMonoBehaviour<AssetDownloader>.instance.SuspendRelease();
				SingletonMonoBehaviour<euiSceneMng>.instance.titleEndFileVerify = true;
				SingletonMonoBehaviour<euiSceneMng>.instance.titleAutoDispLoading = true;
				UI.StartTitle(eUITitleMode.WaitDownload);
				while (UI.IsTitleUpdate())
				{
					yield return null;
				}
			}
			else
			{
				SingletonMonoBehaviour<AssetDownloader>.instance.SuspendRelease();
			}
		}

		LoadingView.Disp(true);
		// If an update download is running, boot waits for the Other group's files.
		if (SingletonMonoBehaviour<AssetDownloader>.instance.CheckUpdateDownload())
		{
			UnityEngine.Coroutine waitDownload = SingletonMonoBehaviour<AssetDownloader>.instance.WaitDownload(eLOAD_FILEMAP.Other);
			if (waitDownload != null)
			{
				yield return waitDownload;
			}
		}

		debugAssetDLState = eLOAD_FILEMAP.Other;
		// Loads both groups; the once-only guards skip any group already loaded during character
		// creation.
		yield return StartCoroutine(MinimumDLSetupCharamake());
		yield return StartCoroutine(MinimumDLSetupOther());

		// The route manager starts after both table groups have loaded.
		SingletonMonoBehaviour<navRouteMng>.instance.Startup();
		SingletonMonoBehaviour<msgMng>.instance.Load(eMsgFile.Main);
		// Main messages have to be ready before any screen below uses them.
		while (!SingletonMonoBehaviour<msgMng>.instance.isEnable)
		{
			yield return null;
		}

		// タイトルを経由しない場合は初期メンバーで作成
		if (!cachedata && BootMode != eBootMode.Title)
		{
			// Any slot whose default avatar is missing is sent as null.
			InitMemberInfo[] memberInfo = MEMBER_INFO;
			Dictionary<string, object>[] characters = new Dictionary<string, object>[GAMEDEFINE.PARTY_PLAYER_MEMBER_MAX];
			for (int i = 0; i < GAMEDEFINE.PARTY_PLAYER_MEMBER_MAX; i++)
			{
				entityAvatarDefault ead = SingletonMonoBehaviour<dbAvatarDefault>.instance.Get(memberInfo[i].id);
				if (ead == null)
				{
					continue;
				}
				// decalColorType goes in the position where character creation passes the eye
				// colour.
				characters[i] = SingletonMonoBehaviour<SessionMng>.instance.CharacterCreate((eSEX)ead.sex, ead.hair, ead.hairColorType, ead.face, ead.skinColorType, ead.decalColorType, ead.name);
			}
			response = SingletonMonoBehaviour<SessionMng>.instance.CharacterCreateCharacters(null, characters[0], characters[1], characters[2]);
			while (response.IsConnecting())
			{
				yield return null;
			}
		}

		// Terrain is activated only after the characters exist on the server.
		ASSET_FLOW_OBJ_TERRAIN.SetActive(true);
		GraphicsUtil.Initialize();

		SingletonMonoBehaviour<SessionMng>.instance.m_checkCav = true;
		// A failed sync ends boot with m_sync still false, so Update stays idle.
		response = SingletonMonoBehaviour<SessionMng>.instance.UserSync(null);
		while (response.IsConnecting())
		{
			yield return null;
		}
		if (!response.IsSuccess())
		{
			yield break;
		}

		// UI系に一発目のデータ設定
		SingletonMonoBehaviour<nguiMng>.instance.LoadAfterTitle();

		bool isMissionContinue = false;
		ReturnValue<bool> returnValue = new ReturnValue<bool>();
		// CBUserSync applies the payload and reports whether an interrupted mission can resume.
		yield return StartCoroutine(CBUserSync(response, returnValue));
		isMissionContinue = returnValue.output;
		returnValue = null;

		// Reports the version plus user code, now that the sync has set up the user.
		Crittercism.SetUserName(SingletonMonoBehaviour<Scene>.instance.GetCrittercismSendString());

		if (!cachedata)
		{
			// Both branches set up friend defaults; a new account also calls TestData.Beginning.
			UnityEngine.Coroutine cor = CoroutineMng.Start(InitFriendMemberInfo());
			if (cor != null)
			{
				yield return cor;
			}
			TestData.Beginning();
		}
		else
		{
			UnityEngine.Coroutine cor = CoroutineMng.Start(InitFriendMemberInfo());
			if (cor != null)
			{
				yield return cor;
			}
			// Returning players may claim the bridge registration reward once, after which its
			// flag is cleared.
			if (SingletonMonoBehaviour<euiSceneMng>.instance.IsCheckBridgeRegisterRewardCheck())
			{
				SingletonMonoBehaviour<SessionMng>.instance.UserGetDALTALORBridgeAccReward(null);
				SingletonMonoBehaviour<euiSceneMng>.instance.SetFlagBridgeRegisterRewardCheck(false);
			}
		}

		// 中断データのフレンドを復帰
		if (SubResumeParty.instance.IsContinue())
		{
			// Member 3 is the friend slot when restoring an interrupted party.
			entityMember friendMember = SingletonMonoBehaviour<dbMember>.instance.Get(3);
			Earth.Json.Friend friend = SubResumeParty.instance.friend;
			// A resume file without a friend user ID leaves slot 3 as it is.
			if (friendMember != null && !string.IsNullOrEmpty(friend.userId))
			{
				yield return CoroutineMng.Start(SubResumeFriendToMember(friendMember, friend, false));
				// The friend is put last in the party order and back into party 1.
				friendMember.partyorder = GAMEDEFINE.PARTY_MEMBER_MAX;
				friendMember.partynum = 1;
			}
		}

		if (cachedata || BootMode != eBootMode.Title)
		{
			LoadingView.Disp(true);
			// Returning players load avatar resources here; new accounts already loaded them
			// during character creation.
			SingletonMonoBehaviour<AvatarMng>.instance.isHIPriorityMode = true;
			SingletonMonoBehaviour<AvatarMng>.instance.LoadAvatarResources();
			while (!SingletonMonoBehaviour<AvatarMng>.instance.m_isLoadedResourceCore)
			{
				yield return null;
			}
			SingletonMonoBehaviour<AvatarMng>.instance.isHIPriorityMode = false;
		}

		dispAvatar.SetDirty();
		// The route manager is initialised at once; boot then waits for its setup and for party
		// 1's unit on the map.
		SingletonMonoBehaviour<navRouteMng>.instance.SetInitImmediate();
		// The party's map unit must exist before the route manager can start.
		while (!navRouteMng.isSetup)
		{
			yield return null;
		}
		string partyObjectId = SingletonMonoBehaviour<objMng>.instance.GetObjectIDFromParty(1);
		while (SingletonMonoBehaviour<objMng>.instance.GetUnit(partyObjectId) == null)
		{
			yield return null;
		}
		// ReadyGo is called only after that unit exists.
		SingletonMonoBehaviour<navRouteMng>.instance.ReadyGo();
		while (UI.IsTitleUpdate())
		{
			yield return null;
		}

		// Boot continues only after Lua setup has finished.
		yield return StartLuaMng();
		debugAssetDLState = eLOAD_FILEMAP.TOPMENU;
		SingletonMonoBehaviour<SoundMng>.instance.Preload(eSOUND_PRELOAD_KIND.Common);

		while (SingletonMonoBehaviour<nguiMng>.instance.IsLoading())
		{
			yield return null;
		}
		// Title resources are unloaded once the UI has finished loading.
		euiTitleSeqCommon.Unload();
		SingletonMonoBehaviour<nguiResourceMng>.instance.UnloadUnused();
		SingletonMonoBehaviour<nguiMng>.instance.FadeTo(false, euiSceneRenderQueue.titleFadeRQ, 1f, 0f);

		// Mission UI assets are loaded early so the resumed mission can start without a pause.
		if (cachedata && isMissionContinue)
		{
			SubPartyUI.PreLoadMission(1);
		}
		// The system initialisation script runs once per boot.
		SingletonMonoBehaviour<LuaMng>.instance.CreateFromScene(GAMEDEFINE.SCENENAME_SYSTEM, LuaMng.eReservedFunction.System_Initialize);

		// Waits until the gem box move started by a positive coin balance in CBUserSync has
		// finished.
		while (SingletonMonoBehaviour<SessionMng>.instance.IsMovingGemBox())
		{
			yield return null;
		}
		// The box is cleared after its move and before the scenes start.
		SingletonMonoBehaviour<SessionMng>.instance.ClearGemBox();
		// The current screen is captured for the fade into the scenes.
		SingletonMonoBehaviour<nguiMng>.instance.FadeCapture();
		UI.StartScenes();
		while (SingletonMonoBehaviour<nguiMng>.instance.IsFadePlay())
		{
			yield return null;
		}

		// ミッション継続
		if (cachedata && isMissionContinue)
		{
			// The camera aims at the resumed mission's objects, and boot waits for the mode
			// change.
			List<string> missionObjects = SingletonMonoBehaviour<dbDungeon>.instance.GetObjects(SubResumeParty.instance.missionId, SubResumeParty.instance.missionIndex);
			navUtil.SetCameraTargetObjects(missionObjects, 0f, 50f);
			while (!SingletonMonoBehaviour<earthUI>.instance.IsFinishChangeCameraMode())
			{
				yield return null;
			}

			// The bag contents come from the resume data as item ID and count pairs.
			List<infoItem> baggageItems = new List<infoItem>();
			if (SubResumeParty.instance.item != null)
			{
				foreach (var item in SubResumeParty.instance.item)
				{
					baggageItems.Add(new infoItem(item.Key, item.Value));
				}
			}
			while (SingletonMonoBehaviour<nguiMng>.instance.IsLoadingOP())
			{
				yield return null;
			}
			// The first cooking entry, if there is one, becomes the selected one.
			string cookingId = null;
			if (SubResumeParty.instance.cooking.Count != 0)
			{
				cookingId = SubResumeParty.instance.cooking[0];
			}
			SubPartyUI.SetupMission(1, baggageItems, SubResumeParty.instance.cooking, cookingId, false, null);
		}

		SingletonMonoBehaviour<ExternalMng>.instance.ChangeLoadSpeedUp(false);
		while (SingletonMonoBehaviour<nguiMng>.instance.IsLoadingOP())
		{
			yield return null;
		}

		// The camera warps to the avatar object while touch is off and a fade runs.
		EarthUtil.MoveCameraToObject_Warp(GAMEDEFINE.AVATAR_OBJECT_ID);
		SingletonMonoBehaviour<nguiMng>.instance.canTouch = false;
		SingletonMonoBehaviour<nguiMng>.instance.FadeTo(false, 1, 1f, 0f);
		yield return null;

		SingletonMonoBehaviour<CustomEffectMng>.instance.StartFadeIn(0f);
		// A terrain object density of 0 keeps the object manager off as well.
		if (GraphicsUtil.terrainObjDensity > 0 && runTerrainObjMng)
		{
			SingletonMonoBehaviour<TerrainUpdater>.instance.RunObjMng();
		}
		SingletonMonoBehaviour<TerrainUpdater>.instance.GenerateTargetTree();
		// Object creation is allowed again after the target tree has been generated.
		SingletonMonoBehaviour<objMng>.instance.noCreate = false;

		if (isMissionContinue)
		{
			// Resumed mission: fade in, allow touch and switch to the mission scene.
			SingletonMonoBehaviour<nguiMng>.instance.FadeTo(true, 0, 1f, 0f);
			yield return null;
			SingletonMonoBehaviour<nguiMng>.instance.canTouch = true;
			UI.SceneMode = eUISceneMode.Mission;
			SingletonMonoBehaviour<euiSceneMng>.instance.EndTitleSeq();
		}
		else
		{
			LuaMng.eReservedFunction function = LuaMng.eReservedFunction.DUMMY;
			SingletonMonoBehaviour<nguiMng>.instance.FadeTo(false, euiSceneRenderQueue.titleFadeRQ, 1f, 0f);

			// Set when the map is chosen from the saved position; the object's arrival script then
			// runs below.
			bool isArrival = false;
			if (cachedata)
			{
				// The player's saved position decides the first screen: the dungeon view for a
				// dungeon that is fully cleared with no pending event, otherwise the map with an
				// arrival event unless it is a facility.
				objMap currentObj = SingletonMonoBehaviour<dbObjMap>.instance.Get(m_currentObjectId);
				if (currentObj != null)
				{
					bool isDispDungeon = false;
					if (SingletonMonoBehaviour<dbDungeon>.instance.Is(m_currentObjectId))
					{
						// An empty dungeon list counts as all cleared.
						List<entityDungeon> dungeons = SingletonMonoBehaviour<dbDungeon>.instance.Get(m_currentObjectId, true);
						if (dungeons != null)
						{
							bool isAllCleared = true;
							int dungeonCount = dungeons.Count;
							for (int i = 0; i < dungeonCount; i++)
							{
								if (!dungeons[i].isCleared)
								{
									isAllCleared = false;
									break;
								}
							}
							isDispDungeon = isAllCleared && !currentObj.GetFlag(eOBJ_FLAG.EVENT002);
						}
					}

					if (isDispDungeon)
					{
						SingletonMonoBehaviour<EarthViewSwitch>.instance.isMissionTypeField = false;
						// The field mission type is switched off before the dungeon view opens.
						Earth.DungeonUI.Disp.Dungeon(currentObj.id, currentObj.labelid, false);
					}
					else if (!currentObj.GetFlag(eOBJ_FLAG.FACILITY))
					{
						UI.SceneMode = eUISceneMode.Map;
						isArrival = true;
					}
				}
			}

			// Nothing picked yet and the tutorial is done: open the party top. Otherwise the earth
			// Lua hooks run in order before, first-after and after display.
			if (UI.SceneMode == eUISceneMode.None && User.IsEndTutorial())
			{
				euiPartyTop partyTop = SingletonMonoBehaviour<nguiMng>.instance.StartMissingScene<euiPartyTop>(-1);
				// Waits for the party top to initialise; a null scene skips the wait.
				while (partyTop != null && !partyTop.isInit)
				{
					yield return null;
				}
				UI.SceneMode = eUISceneMode.Party;
				if (partyTop != null)
				{
					function = LuaMng.eReservedFunction.Scene_AfterDisplay;
					SingletonMonoBehaviour<euiSceneMng>.instance.partyTopLuaInfo = SingletonMonoBehaviour<LuaMng>.instance.CreateFromScene(partyTop.GetType().ToString(), function);
				}
				// Ends the party top if the Lua started above has already switched the scene mode
				// away.
				if (UI.SceneMode != eUISceneMode.Party && partyTop != null)
				{
					partyTop.EndScene();
				}
			}
			else
			{
				function = LuaMng.eReservedFunction.Scene_FirstBeforeDisplay;
				SingletonMonoBehaviour<euiSceneMng>.instance.earthLuaInfo = SingletonMonoBehaviour<LuaMng>.instance.CreateFromScene(GAMEDEFINE.SCENENAME_EARTH, function);
				// Each earth hook runs to completion before the next; the last one is left
				// running.
				while (Earth.Lua.IsRunning(SingletonMonoBehaviour<euiSceneMng>.instance.earthLuaInfo))
				{
					yield return null;
				}
				SingletonMonoBehaviour<euiSceneMng>.instance.earthLuaInfo = null;

				// The map is the default when the before-display hook chose no scene.
				if (UI.SceneMode == eUISceneMode.None)
				{
					UI.SceneMode = eUISceneMode.Map;
				}

				function = LuaMng.eReservedFunction.Scene_FirstAfterDisplay;
				SingletonMonoBehaviour<euiSceneMng>.instance.earthLuaInfo = SingletonMonoBehaviour<LuaMng>.instance.CreateFromScene(GAMEDEFINE.SCENENAME_EARTH, function);
				while (Earth.Lua.IsRunning(SingletonMonoBehaviour<euiSceneMng>.instance.earthLuaInfo))
				{
					yield return null;
				}
				SingletonMonoBehaviour<euiSceneMng>.instance.earthLuaInfo = null;

				function = LuaMng.eReservedFunction.Scene_AfterDisplay;
				SingletonMonoBehaviour<euiSceneMng>.instance.earthLuaInfo = SingletonMonoBehaviour<LuaMng>.instance.CreateFromScene(GAMEDEFINE.SCENENAME_EARTH, function);
			}

			if (isArrival)
			{
				function = LuaMng.eReservedFunction.Object_Arrival;
				SingletonMonoBehaviour<LuaMng>.instance.CreateFromObjectId(m_currentObjectId, function);
			}

			SingletonMonoBehaviour<euiSceneMng>.instance.EndTitleSeq();
			// Waits for any scene change started above before the loading view is hidden.
			while (UI.IsSceneChanging())
			{
				yield return null;
			}
			LoadingView.DispOff(true);
			SingletonMonoBehaviour<nguiMng>.instance.FadeTo(false, euiSceneRenderQueue.titleFadeRQ, 0f, 0.375f);
			// Touch stays off when the party screen or a Lua script is still running.
			if (UI.SceneMode != eUISceneMode.Party && !SingletonMonoBehaviour<LuaMng>.instance.IsRunning())
			{
				SingletonMonoBehaviour<nguiMng>.instance.canTouch = true;
			}
		}

		debugAssetDLState = eLOAD_FILEMAP.All;
		// Earth background music starts once the first screen is up.
		SingletonMonoBehaviour<SoundMng>.instance.PushBGM("bgmEARTH", true, 1100);
		// Starts polling for maintenance notices, which runs for as long as this component lives.
		StartCoroutine(CoroutineMaintenance());
		SingletonMonoBehaviour<euiSceneMng>.instance.PreRequestFriendList(true);

		// Face images are refreshed for the three player members of party 1.
		for (int no = 1; no <= 3; no++)
		{
			entityMember member = SingletonMonoBehaviour<dbMember>.instance.GetUser(1, no);
			if (member != null)
			{
				member.UpdateFaceImage();
			}
		}

		// Sound is enabled unless Lua has taken over that switch.
		if (!SingletonMonoBehaviour<earthUI>.instance.isEnablePlaySoundChangeFromLua)
		{
			SingletonMonoBehaviour<earthUI>.instance.isEnablePlaySound = true;
		}
		SingletonMonoBehaviour<euiSceneMng>.instance.QuestDispMode = euiQuest.eDispMode.EventTop;
		// Object bundles are set up for the current planet ID.
		SingletonMonoBehaviour<Switcher>.instance.objectBundle.Initialize(m_planetID);

		// ハングアップ監視
		GameObject terminatorPrefab = (GameObject)Resources.Load("Prefab/Terminator", typeof(GameObject));
		// A missing prefab or component leaves the watchdog out without an error.
		if (terminatorPrefab != null)
		{
			GameObject terminatorObj = (GameObject)Instantiate(terminatorPrefab);
			if (terminatorObj != null)
			{
				terminatorObj.name = terminatorPrefab.name;
				Terminator terminator = terminatorObj.GetComponent<Terminator>();
				if (terminator != null)
				{
					// A hang watchdog is made with the timeout from the hardware table.
					terminator.hangupTime = SingletonMonoBehaviour<dbHardWare>.instance.Get().hangupTime;
				}
			}
		}
	}

	/// <summary>
	/// エラーダイアログを表示中か
	/// </summary>
	private bool IsDispErrorDialogs()
	{
		// True when any of the four error dialog kinds is on screen.
		if (Earth.Dialog.IsDisp())
		{
			return true;
		}
		if (MaintenanceDialog.IsDisp())
		{
			return true;
		}
		if (Title.DataError.IsDisp())
		{
			return true;
		}
		if (Title.LoginFailed.IsDisp())
		{
			return true;
		}
		return false;
	}

	/// <summary>
	/// フレンドメンバーの初期情報を設定する
	/// </summary>
	private IEnumerator InitFriendMemberInfo()
	{
		// Walks the members by order and indexes MEMBER_INFO by the same order; orders 0 to 2 are
		// the player's own members and are skipped.
		InitMemberInfo[] memberInfo = MEMBER_INFO;
		for (int order = 0; order < SingletonMonoBehaviour<dbMember>.instance.Count(); order++)
		{
			entityMember member = SingletonMonoBehaviour<dbMember>.instance.Get(order);
			entityAvatarDefault ead = SingletonMonoBehaviour<dbAvatarDefault>.instance.Get(memberInfo[order].id);
			bool isFriend = order >= 3;
			if (ead == null)
			{
				continue;
			}
			if (!isFriend)
			{
				continue;
			}
			// Friend defaults are registered as unique items before the member copies them.
			UnityEngine.Coroutine cor = CoroutineMng.Start(ead.AddToUnique(member.userid, false));
			if (cor != null)
			{
				yield return cor;
			}
			member.SetFromAvatarDefault(ead, isFriend, false);
		}
	}

	/// <summary>
	/// サーバーに保存された探索データを中断データに反映する
	/// </summary>
	private void ResumeServerSaveData(IDictionary dicExplorationInfo, int encounterNo)
	{
		// The server's team ID replaces the enemy team of the detail being resumed, found by
		// matching timespan to detailId.
		string teamId = dbUtil.GetString(dicExplorationInfo, "teamId");
		if (!string.IsNullOrEmpty(teamId))
		{
			entityProgressDetails detail = SubResumeParty.instance.progressDetail.Find((entityProgressDetails e) => e.timespan == SubResumeParty.instance.detailId);
			// Details whose eventid is "b" keep their enemy team.
			if (detail != null && detail.eventid != "b")
			{
				detail.enemyTeamId = teamId;
				// Enemy IDs are overwritten only when the team exists in the encounter table.
				if (SingletonMonoBehaviour<dbEncounterEnemy>.instance.Is(teamId))
				{
					entityEncounterEnemy encounterEnemy = SingletonMonoBehaviour<dbEncounterEnemy>.instance.Get(teamId);
					if (encounterEnemy != null)
					{
						detail.enemyid1 = encounterEnemy.enemy1;
						detail.enemyid2 = encounterEnemy.enemy2;
						detail.enemyid3 = encounterEnemy.enemy3;
					}
				}
			}
		}

		// 報酬
		if (dicExplorationInfo.Contains("encounterRewardList"))
		{
			IList encounterRewardList = (IList)dicExplorationInfo["encounterRewardList"];
			// encounterNo indexes the reward list without a bounds check, and only the first
			// reward item is applied.
			IDictionary encounterReward = (IDictionary)encounterRewardList[encounterNo];
			if (encounterReward.Contains("rewardItem"))
			{
				IList rewardItems = (IList)encounterReward["rewardItem"];
				IDictionary rewardItem = (IDictionary)rewardItems[0];
				// A missing count or rarity defaults to 0.
				int itemCnt = dbUtil.GetInt(rewardItem, "itemCnt", 0);
				string itemId = dbUtil.GetString(rewardItem, "itemId");
				int rare = dbUtil.GetInt(rewardItem, "rare", 0);

				// The counter advances only for regular details, so it lines up with
				// currentEventIdx.
				int eventIdx = 0;
				int detailCount = SubResumeParty.instance.progressDetail.Count;
				for (int i = 0; i < detailCount; i++)
				{
					entityProgressDetails progressDetail = SubResumeParty.instance.progressDetail[i];
					if (progressDetail == null || !progressDetail.IsRegularData())
					{
						continue;
					}
					if (SubResumeParty.instance.currentEventIdx == eventIdx)
					{
						// A box goes into treasureBoxId with no item ID; any other item goes into
						// itemid1.
						if (Earth.Item.IsBox(itemId))
						{
							progressDetail.treasureBoxId = itemId;
							progressDetail.itemid1 = null;
							progressDetail.itemnum1 = itemCnt;
						}
						else
						{
							progressDetail.treasureBoxId = null;
							progressDetail.itemid1 = itemId;
							progressDetail.itemnum1 = itemCnt;
						}
						progressDetail.rareItem = rare;
						break;
					}
					eventIdx++;
				}
			}
		}

		// 宝箱
		if (dicExplorationInfo.Contains("treasure"))
		{
			// Treasure is attached to the same current detail as a new begin record.
			IDictionary treasure = (IDictionary)dicExplorationInfo["treasure"];
			entityProgressDetails detail = SubResumeParty.instance.progressDetail.Find((entityProgressDetails e) => e.timespan == SubResumeParty.instance.detailId);
			if (detail != null)
			{
				detail.commDungeonData = new SessionUtil.commDungeonBeginencounter();
				// teamId is read from the exploration block, not from the treasure.
				detail.commDungeonData.teamId = dbUtil.GetString(dicExplorationInfo, "teamId");
				detail.commDungeonData.treasure = new SessionUtil.commTreasure();
				detail.commDungeonData.treasure.rare = dbUtil.GetInt(treasure, "rare", 0);
				detail.commDungeonData.treasure.treasureBox = dbUtil.GetString(treasure, "treasureBox");
				detail.commDungeonData.treasure.itemType = dbUtil.GetString(treasure, "itemType");
				detail.commDungeonData.treasure.itemId1 = dbUtil.GetString(treasure, "itemId1");
				detail.commDungeonData.treasure.itemNum1 = dbUtil.GetInt(treasure, "itemNum1", 0);
			}
		}
	}

	/// <summary>
	/// Seconds between stamina refills, from the variable table; 0 when the key is missing.
	/// </summary>
	public long STAMINA_REFILL_TIME
	{
		get
		{
			return SingletonMonoBehaviour<dbVariableMast>.instance.GetInt("STAMINA_REFILL_TIME", 0);
		}
	}

	/// <summary>
	/// Same key read as a float, used for the total-time product.
	/// </summary>
	public float STAMINA__REFILL_TIME
	{
		get
		{
			return SingletonMonoBehaviour<dbVariableMast>.instance.GetFloat("STAMINA_REFILL_TIME", 0f);
		}
	}

	/// <summary>
	/// Seconds between kirakira refills, from the variable table. At 0 a refill falls due as soon
	/// as the timer is armed.
	/// </summary>
	public long KIRAKIRA_REFILL_TIME
	{
		get
		{
			return SingletonMonoBehaviour<dbVariableMast>.instance.GetInt("KIRAKIRA_REFILL_TIME", 0);
		}
	}

	/// <summary>
	/// Read from the variable table on every access. At 0, no refill is armed while the count is 0
	/// or more.
	/// </summary>
	public int KIRAKIRA_MAX																							// キラキラ最大値
	{
		get
		{
			return SingletonMonoBehaviour<dbVariableMast>.instance.GetInt("KIRAKIRA_MAX", 0);
		}
	}

	/// <summary>
	/// ユーザー同期データを反映する
	/// </summary>
	public IEnumerator CBUserSync(CommData data, ReturnValue<bool> returnValue)
	{
		// The response is parsed once; each top-level block below is applied only when it is
		// present.
		IDictionary res = (IDictionary)MiniJSON.Json.Deserialize(data.response);
		// Taken from the user block and used at the end to place the user.
		string currentVehicleId = null;

		// 世界のLuaで使用するグラフィックレベルを設定
		SingletonMonoBehaviour<dbUser>.instance.LoadGeneralText(dbUtil.GetString(res, "generalText"));
		// The graphics level comes from a user work value, so generalText has to be loaded first.
		int level = dbUser.instance.userWorks.Get((int)eWORKID.USERSET_GRAPHICLEVEL);
		GraphicsUtil.ChangeGraphicsLevel(level);

		// Read before the blocks and used by several of them, so it has to exist before the sync.
		entityUser user = dbUser.instance.GetUser();

		///////////////////////////////////
		/// userInfo
		///////////////////////////////////
		if (res.Contains("userInfo"))
		{
			IDictionary userInfo = (IDictionary)res["userInfo"];

			// ユーザーコード
			SingletonMonoBehaviour<dbUser>.instance.SetUserCode(dbUtil.GetString(userInfo, "userCode"));

			// 招待コード
			SingletonMonoBehaviour<dbUser>.instance.SetInviteCode(dbUtil.GetString(userInfo, "inviteCode"));

			// Without the user block, rank, stamina, gold and position are left unset.
			if (userInfo.Contains("user"))
			{
				IDictionary dicUser = (IDictionary)userInfo["user"];

				/// ランク
				int rank = dbUtil.GetInt(dicUser, "rank", 0);

				// ランクポイント
				int rankPoint = dbUtil.GetInt(dicUser, "rankPoint", 0);

				// お金
				int gold = dbUtil.GetInt(dicUser, "gold", 0);

				// Must run before the rank point is added so the initial value can be clamped.
				rankInitializer.Initialize(rank, rankPoint);

				// The stamina maximum comes from the rank; without a rank entry it falls back to
				// 20.
				SetStaminaMax(dbRank.instance.GetRank2(rank));
				// Set after the maximum, so EnableStaminaUpdate compares against the new maximum.
				SetStamina(dbUtil.GetInt(dicUser, "stamina", 0), dbUtil.GetLong(dicUser, "lastRefillDt"));

				// Only the clamped rank point is added here; RunRankPointInitialize later adds the
				// difference.
				dbUser.instance.AddItem("ITMG0004", rankInitializer.GetInitializeRankPoint());
				// Added rather than set, so the totals are right only if the item starts empty.
				dbUser.instance.AddItem("ITMG0001", gold);

				// 現在地
				m_currentObjectId = dbUtil.GetString(dicUser, "currentObjectId");
				currentVehicleId = dbUtil.GetString(dicUser, "vehicleId");

				// チュートリアル進行ベースフラグ
				dbUser.instance.userFlags.Set((int)eFLAGID.FlagTutorialGacha, dbUtil.GetInt(dicUser, "tutorialGacha", 1) == 1);
				// Each tutorial entry is recorded and can turn on up to two user flags; flags
				// already on are left alone.
				if (userInfo.Contains("newTutorialStatus"))
				{
					IList tutorialList = (IList)userInfo["newTutorialStatus"];
					foreach (IDictionary map in tutorialList)
					{
						string id = dbUtil.GetString(map, "tutorialId");
						if (!string.IsNullOrEmpty(id))
						{
							dbUser.instance.tutorialStatus.Add(id);
							// tutorialStatusからユーザーフラグ用に置き換え
							int flagNo1 = dbUtil.GetInt(map, "flagNo1");
							// Flag number 0 or below means the entry has no flag.
							if (flagNo1 > 0 && !dbUser.instance.userFlags.Get(flagNo1))
							{
								dbUser.instance.userFlags.Set(flagNo1, true);
							}

							int flagNo2 = dbUtil.GetInt(map, "flagNo2");
							if (flagNo2 > 0 && !dbUser.instance.userFlags.Get(flagNo2))
							{
								dbUser.instance.userFlags.Set(flagNo2, true);
							}
						}
					}
				}

				// The tutorial phase defaults to 0 when missing.
				dbUser.instance.tutorialPhase = dbUtil.GetInt(dicUser, "tutorial", 0);
			}

			// 諸々統合したので必ず存在する
			dbUser.instance.AddItem("ITMG0002", dbUtil.GetInt(userInfo, "coin", 0));

			// Stored as an int, 0 when missing.
			user.isBirthYearMonthRegistered = dbUtil.GetInt(userInfo, "isBirthYearMonthRegistered", 0);
		}

		///////////////////////////////////
		/// coinbox
		///////////////////////////////////
		if (res.Contains("coinbox"))
		{
			IDictionary dicCoinbox = (IDictionary)res["coinbox"];

			// 残高
			int balance = dbUtil.GetInt(dicCoinbox, "balance", 0);
			// A zero or missing balance leaves the gem box alone.
			if (balance > 0)
			{
				SingletonMonoBehaviour<SessionMng>.instance.MoveGemBox();
			}
		}

		///////////////////////////////////
		/// 感情スタンプマスター
		///////////////////////////////////
		if (res.Contains("emotionalStampInfo"))
		{
			// Stamps are registered from the server copy. A status block without favoriteList
			// resets favourites by passing null.
			IDictionary emotionalStampInfo = (IDictionary)res["emotionalStampInfo"];
			//サーバー情報でdbに登録
			SingletonMonoBehaviour<dbEmotionalStampMast>.instance.Registers((IList)emotionalStampInfo["stampList"]);

			if (emotionalStampInfo.Contains("stampStatus")) {
				IDictionary stampStatus = (IDictionary)emotionalStampInfo["stampStatus"];
				if (stampStatus.Contains("favoriteList")) {
					SingletonMonoBehaviour<dbEmotionalStampMast>.instance.UpdateFavorite((IList)stampStatus["favoriteList"]);
				}
				else {
					SingletonMonoBehaviour<dbEmotionalStampMast>.instance.UpdateFavorite(null);
				}
			}
		}

		///////////////////////////////////
		/// キラキラ
		///////////////////////////////////
		if (res.Contains("kirakiraInfo"))
		{
			IDictionary kirakiraInfo = (IDictionary)res["kirakiraInfo"];
			// Count and last refill time arm the kirakira timer through SetKirakira.
			SetKirakira(dbUtil.GetInt(kirakiraInfo, "kirakiraCnt", 0), dbUtil.GetLong(kirakiraInfo, "lastRefillDt"));
		}

		///////////////////////////////////
		/// トレードポイント
		///////////////////////////////////
		if (res.Contains("tradeInfo"))
		{
			IDictionary tradeInfo = (IDictionary)res["tradeInfo"];
			// Trade points are added to their item.
			dbUser.instance.AddItem("ITMG0009", dbUtil.GetInt(tradeInfo, "point", 0));
		}

		///////////////////////////////////
		/// ログインボーナス
		///////////////////////////////////
		if (res.Contains("loginStampCardInfo"))
		{
			SingletonMonoBehaviour<dbLoginRewardSet>.instance.Sync((IList)res["loginStampCardInfo"]);
		}

		///////////////////////////////////
		/// objMap
		///////////////////////////////////
		objMng.instance.Setup(null);

		///////////////////////////////////
		/// INFO_SORT
		///////////////////////////////////
		for (int i = 0; i < (int)eINFOSORTID.Max; ++i)
		{
			// Each sort slot has a block of eINFOPOINT.Max flags and one work ID.
			user.infoSorts[i].Setup((eFLAGID)((int)eFLAGID.FlagInformation0 + (int)eINFOPOINT.Max * i), (eWORKID)((int)eWORKID.UserInfoSort0 + i));
		}

		///////////////////////////////////
		/// 原質図鑑
		///////////////////////////////////
		user.UpdateAllReferenceBook(ReferenceBook.eSTATE.UNKNOWN);
		// Every entry is reset to unknown first, so only the listed ones become discovered.
		if (res.Contains("equipmentList"))
		{
			foreach (IDictionary map in (IList)res["equipmentList"])
			{
				user.AddReferenceBookEquipment(dbUtil.GetString(map, "itemId"), ReferenceBook.eSTATE.DISCOVERY);
			}
		}
		if (res.Contains("skillOrbList"))
		{
			foreach (IDictionary map in (IList)res["skillOrbList"])
			{
				string skillId = dbUtil.GetString(map, "itemId");
				// Anything not a trigger skill is assumed to be passive.
				if (dbTriggerSkill.instance.Is(skillId))
				{
					user.AddReferenceBookSkillOrbA(dbTriggerSkill.instance.Get(skillId), ReferenceBook.eSTATE.DISCOVERY);
				}
				else
				{
					user.AddReferenceBookSkillOrbP(dbPassiveSkill.instance.Get(skillId), ReferenceBook.eSTATE.DISCOVERY);
				}
			}
		}
		if (res.Contains("monsterList"))
		{
			foreach (IDictionary map in (IList)res["monsterList"])
			{
				user.AddReferenceBookMonster(dbUtil.GetString(map, "monsterId"), ReferenceBook.eSTATE.DISCOVERY);
			}
		}
		///////////////////////////////////
		/// アイテム
		///////////////////////////////////
		if (res.Contains("itemInfo"))
		{
			IDictionary res2 = (IDictionary)res["itemInfo"];

			// Category maxima are applied before items are added; a missing or negative category
			// is skipped.
			if (res2.Contains("itemCategory"))
			{
				IList itemCategorys = (IList)res2["itemCategory"];
				foreach (IDictionary itemCategory in itemCategorys)
				{
					int category = dbUtil.GetInt(itemCategory, "category", -1);
					int max = dbUtil.GetInt(itemCategory, "max", 0);

					if (category >= 0)
					{
						dbUser.instance.SetItemCategoryMax((eITEMCATEGORY)category, max);
					}
				}
			}

			if (res2.Contains("item"))
			{
				IList res3 = (IList)res2["item"];

				foreach (IDictionary res4 in res3)
				{
					string itemId = dbUtil.GetString(res4, "itemId");
					int cnt = dbUtil.GetInt(res4, "cnt");
					long lastAvailableDt = dbUtil.GetLong(res4, "lastAvailableDt");

					// Items not in the item table are dropped.
					if (dbItem.instance.Is(itemId))
					{
						dbUser.instance.AddItem(itemId, cnt, lastAvailableDt);
					}
				}
			}
		}
		///////////////////////////////////
		/// スキルオーブ
		///////////////////////////////////
		if (res.Contains("skillInfo"))
		{
			IDictionary skillInfo = (IDictionary)res["skillInfo"];

			if (skillInfo.Contains("skillOrbActiveInfo"))
			{
				IList listSkillOrbActiveInfo = (IList)skillInfo["skillOrbActiveInfo"];
				foreach (IDictionary map in listSkillOrbActiveInfo)
				{
					// A missing orb ID defaults to 0.
					long id = dbUtil.GetLong(map, "id", 0);
					string itemId = dbUtil.GetString(map, "itemId");
					int exp = dbUtil.GetInt(map, "exp", 0);
					int favorite = dbUtil.GetInt(map, "favorite", 0);
					long lastAvailableDt = dbUtil.GetLong(map, "lastAvailableDt");

					// An active orb is added only if it is a trigger skill; the passive list
					// checks the passive table in the same way.
					if (dbTriggerSkill.instance.Is(itemId))
					{
						dbUser.instance.AddSkillOrb(dbUser.instance.GetUserCode(null), id, itemId, exp, favorite, lastAvailableDt);
					}
				}
			}
			if (skillInfo.Contains("skillOrbPassiveInfo"))
			{
				IList listSkillOrbPassiveInfo = (IList)skillInfo["skillOrbPassiveInfo"];
				foreach (IDictionary map in listSkillOrbPassiveInfo)
				{
					long id = dbUtil.GetLong(map, "id", 0);
					string itemId = dbUtil.GetString(map, "itemId");
					int exp = dbUtil.GetInt(map, "exp", 0);
					int favorite = dbUtil.GetInt(map, "favorite", 0);
					long lastAvailableDt = dbUtil.GetLong(map, "lastAvailableDt");

					if (dbPassiveSkill.instance.Is(itemId))
					{
						dbUser.instance.AddSkillOrb(dbUser.instance.GetUserCode(null), id, itemId, exp, favorite, lastAvailableDt);
					}
				}
			}

		}
		///////////////////////////////////
		/// 装備
		///////////////////////////////////
		if (res.Contains("equipmentInfo"))
		{
			// Orbs are loaded before equipment, because equipment slots look orbs up by ID.
			IDictionary equipmentInfo = (IDictionary)res["equipmentInfo"];
			if (equipmentInfo.Contains("weapon"))
			{
				IList listWeapon = (IList)equipmentInfo["weapon"];
				foreach (IDictionary map in listWeapon)
				{
					long id = dbUtil.GetLong(map, "id", 0);
					string itemId = dbUtil.GetString(map, "itemId");
					int exp = dbUtil.GetInt(map, "exp", 0);
					int favorite = dbUtil.GetInt(map, "favorite", 0);
					long lastAvailableDt = dbUtil.GetLong(map, "lastAvailableDt");
					string skillInfo_ = dbUtil.GetString(map, "skillInfo");

					// Weapons not in the weapon table are skipped together with their orbs.
					if (dbEquipmentWeapon.instance.Is(itemId))
					{
						infoEquipmentUnique info = dbUser.instance.AddEquipmentWeapon(dbUser.instance.GetUserCode(null), id, itemId, exp, favorite, lastAvailableDt);
						// skillInfo is a separate JSON string; the loop reads each element as a
						// long.
						IList listSkillOrbs = (IList)MiniJSON.Json.Deserialize(skillInfo_);
						int iSlot = 0;
						// skillInfo is a JSON array of orb IDs, one per slot; 0 or below leaves
						// the slot empty while still using up its index.
						foreach (long skillOrbId in listSkillOrbs)
						{
							if (skillOrbId > 0)
							{
								// Weapon slots take the category from the orb itself; protector
								// slots always use PROTECTORS.
								infoSkillOrb infoSkillOrb_ = dbUser.instance.GetSkillOrb(dbUser.instance.GetUserCode(null), true, skillOrbId);
								dbUser.instance.UpdEquipmentWeaponSkillOrb(info.uniqueId, iSlot, infoSkillOrb_.uniqueCategory, skillOrbId);
							}
							++iSlot;
						}
					}
				}
			}

			// 防具
			List<string> listProtectors = new List<string>();
			listProtectors.Add("shield");
			listProtectors.Add("head");
			listProtectors.Add("upbody");
			listProtectors.Add("lowbody");
			listProtectors.Add("accessory");
			foreach (string part in listProtectors)
			{
				if (equipmentInfo.Contains(part))
				{
					eEQUIPMENT_PART ePart;
					switch (part)
					{
						case "shield":
							ePart = eEQUIPMENT_PART.SHIELD;
							break;
						case "head":
							ePart = eEQUIPMENT_PART.HEAD;
							break;
						case "upbody":
							ePart = eEQUIPMENT_PART.UPBODY;
							break;
						case "lowbody":
							ePart = eEQUIPMENT_PART.LOWBODY;
							break;
						// Accessories are stored under the UPBODY part.
						case "accessory":
							ePart = eEQUIPMENT_PART.UPBODY;
							break;
						default:
							ePart = eEQUIPMENT_PART.NONE;
							break;
					}
					IList listHead = (IList)equipmentInfo[part];
					foreach (IDictionary map in listHead)
					{
						long id = dbUtil.GetLong(map, "id", 0);
						string itemId = dbUtil.GetString(map, "itemId");
						int exp = dbUtil.GetInt(map, "exp", 0);
						int favorite = dbUtil.GetInt(map, "favorite", 0);
						long lastAvailableDt = dbUtil.GetLong(map, "lastAvailableDt");
						string skillInfo_ = dbUtil.GetString(map, "skillInfo");

						if (dbEquipmentProtectors.instance.Is(itemId))
						{
							// The part chosen from the key above is stored with each protector.
							infoEquipmentUnique info = dbUser.instance.AddEquipmentProtector(dbUser.instance.GetUserCode(null), id, itemId, ePart, exp, favorite, lastAvailableDt);
							IList listSkillOrbs = (IList)MiniJSON.Json.Deserialize(skillInfo_);
							int iSlot = 0;
							foreach (long skillOrbId in listSkillOrbs)
							{
								if (skillOrbId > 0)
								{
									dbUser.instance.UpdEquipmentProtectorSkillOrb(info.uniquePart, info.uniqueId, iSlot, eSKILL_CATEGORY.PROTECTORS, skillOrbId);
								}
								++iSlot;
							}
						}
					}
				}
			}

		}
		///////////////////////////////////
		/// キャラクタ
		///////////////////////////////////

		if (res.Contains("characterInfo"))
		{
			IDictionary dicCharacterInfo = (IDictionary)res["characterInfo"];
			// Party and member syncs are requested here; an empty member list still requests a
			// member sync with null.
			dbParty.instance.RequestSync(null);
			if (dicCharacterInfo.Contains("characterInfoList"))
			{
				dbMember.instance.RequestSync((IList)dicCharacterInfo["characterInfoList"], null);
			}
			else
			{
				dbMember.instance.RequestSync(null, null);
			}
		}

		// The object map must be ready before the field data can be applied to it.
		while (!dbObjMap.instance.IsValid())
		{
			yield return null;
		}
		///////////////////////////////////
		/// フィールド
		///////////////////////////////////

		if (res.Contains("fieldInfo"))
		{
			IDictionary dicFieldInfo = (IDictionary)res["fieldInfo"];

			// An area sync is requested whenever field info is present.
			dbArea.instance.RequestSync(null);

			///////////////////////////////////
			/// discoveryObjectList
			///////////////////////////////////
			if (dicFieldInfo.Contains("discoveryObjectList"))
			{
				IList listDiscoveryObjectList = (IList)dicFieldInfo["discoveryObjectList"];

				foreach (IDictionary dicDiscoveryObject in listDiscoveryObjectList)
				{
					string objId = dbUtil.GetString(dicDiscoveryObject, "objectId");

					// Objects not in the object map are ignored.
					objMap obj = dbObjMap.instance.Get(objId);
					if (obj != null)
					{
						string status = dbUtil.GetString(dicDiscoveryObject, "status");
						// Any other status leaves discovery unchanged; grade, production and flags
						// are updated all the same.
						switch (status)
						{
							case "UNKNOWN_KIRA":
								{
									obj.discovery = (int)eDISCOVERY.DISCOVERED;
									break;
								}
							case "UNKNOWN_ICON":
								{
									obj.discovery = (int)eDISCOVERY.DISCOVERED_KNOW;
									break;
								}
							case "UNKNOWN_OBJ":
								{
									obj.discovery = (int)eDISCOVERY.REVIVAL;
									break;
								}
							case "COMPLETED":
								{
									obj.discovery = (int)eDISCOVERY.COMPLETED;
									break;
								}
						}
						obj.grade = dbUtil.GetInt(dicDiscoveryObject, "grade", 0);
						// Production timing starts from the object's last refill time.
						obj.SetupProduce(dbUtil.GetLong(dicDiscoveryObject, "lastRefillDt"));
						obj.GeneralDataToObjFlag(dbUtil.GetString(dicDiscoveryObject, "generalData"));
					}
				}
			}
		}

		// モデル情報設定
		Dictionary<string, objMap>.ValueCollection objMaps = dbObjMap.instance.GetAllItems();
		// Only completed objects need their model updated.
		foreach (objMap objMap in objMaps)
		{
			if (objMap.discovery != (int)eDISCOVERY.COMPLETED)
			{
				continue;
			}
			// Tells the object manager to update each completed object's model.
			objMng.instance.ChangeDiscovery(objMap.id, (eDISCOVERY)objMap.discovery);
		}


		///////////////////////////////////
		/// クエスト
		///////////////////////////////////
		if (res.Contains("questInfo"))
		{
			IDictionary dicQuestInfo = (IDictionary)res["questInfo"];

			///////////////////////////////////
			/// ダンジョン制覇
			///////////////////////////////////
			if (dicQuestInfo.Contains("dungeonClears"))
			{
				// Clears are synced before the dungeon entries, so GetClearIndex below already
				// sees them.
				dbDungeon.instance.SyncDungeonClears((IList)dicQuestInfo["dungeonClears"]);
			}

			///////////////////////////////////
			/// ダンジョン
			///////////////////////////////////
			if (dicQuestInfo.Contains("dungeons"))
			{
				IList listDungeons = (IList)dicQuestInfo["dungeons"];

				foreach (IDictionary dicDungeon in listDungeons)
				{

					string objId = dbUtil.GetString(dicDungeon, "objectId");
					int index = dbUtil.GetInt(dicDungeon, "index", 0);

					// Dungeons not in the table are skipped.
					entityDungeon dungeon = dbDungeon.instance.Get(objId, index);
					if (dungeon != null)
					{

						// 個別挑戦のボスバトル有無
						dungeon.bossBattleDt = dbUtil.GetLong(dicDungeon, "bossBattleDt", 0);

						dungeon.lastClearedDt = dbUtil.GetLong(dicDungeon, "lastClearedDt");
						dungeon.clear_count = dbUtil.GetInt(dicDungeon, "clearCnt", 0);
						// Any clear at all resets notice to 0.
						if (dungeon.clear_count > 0)
						{
							dungeon.notice = 0;
						}

						// 前のダンジョンをクリアしていたら現在のダンジョンは解放中
						if (dungeon.index <= dbDungeon.instance.GetClearIndex(dungeon.objectId) + 1)
						{
							// Example: if GetClearIndex returns 2, indexes up to 3 are enabled and
							// index 4 is not.
							dungeon.enable = true;    // 解放中
						}
						else
						{
							dungeon.enable = false;
						}

						///////////////////////////////////
						/// ミッション進捗(人数分)
						///////////////////////////////////
						for (int mn = 1; mn <= GAMEDEFINE.MISSION_TARGET_NUM; mn++)
						{
							// Keys are missionTargetDt1 to missionTargetDtN; any value above 0
							// counts as cleared.
							long mt = dbUtil.GetLong(dicDungeon, "missionTargetDt" + ( mn ));	// 0以上はクリア済み

							if (mt > 0)
							{
								// Only clears are set; targets without a time keep the progress
								// they already had.
								dungeon.missionTargetsProgress[mn - 1] = (int)dbDungeon.Missions.eProgress.CLEAR;
							}
						}
					}
				}
			}


			if (dicQuestInfo.Contains("quests"))
			{
				dbQuestUser.instance.RequestSync((IList)dicQuestInfo["quests"]);
			}
		}

		///////////////////////////////////
		/// 植物
		///////////////////////////////////
		dbPlantUser.instance.RequestSync(res);


		///////////////////////////////////
		/// レシピ
		///////////////////////////////////
		if (res.Contains("recipeInfo"))
		{
			IList list_0 = (IList)res["recipeInfo"];

			foreach (IDictionary map in list_0)
			{
				string str_0 = dbUtil.GetString(map, "recipeId");
				if( !string.IsNullOrEmpty(str_0) ) {
					// Empty recipe IDs are skipped.
					dbRecipe.instance.Learn(str_0);
				}
			}
		}

		// Achievements read their own block from the whole response.
		dbAchievementUser.instance.RequestSync(res);

		///////////////////////////////////
		/// EXPLORE
		///////////////////////////////////
		bool isMissionContinue = false;
		if (res.Contains("explorationInfo"))
		{
			IDictionary dicExplorationInfo = (IDictionary)res["explorationInfo"];

			// A nonzero multibattle ID takes priority over any ordinary exploration in the same
			// block.
			long multibattleProgressId = dbUtil.GetLong(dicExplorationInfo, "multibattleProgressId", 0);
			// A multibattle in progress is never resumed: local item use is totalled, the battle
			// is given up on the server and the local resume data is deleted.
			if (multibattleProgressId > 0)
			{
				// きまぐれマルチバトルの途中参加者が途中終了させた場合
				List<Earth.Json.Item> itemDataList = new List<Earth.Json.Item>();
				// Local item use is totalled only when a resume file exists; otherwise the give-up
				// is sent with an empty list.
				if (SubResumeParty.instance.CheckHeader())
				{
					// きまぐれバトルの戦闘中
					SubResumeParty.LoadAndCreate();

					// Each bag item starts at 0 and grows by what each progress detail used.
					Dictionary<string, int> itemDic = new Dictionary<string, int>();
					List<infoItem> baggageItems = new List<infoItem>();

					if (null != SubResumeParty.instance.item)
					{
						foreach (var item in SubResumeParty.instance.item)
						{
							baggageItems.Add(new infoItem(item.Key, item.Value));
						}
						if (null != baggageItems)
						{
							foreach (infoItem baggageItem in baggageItems)
							{
								// Dictionary.Add throws on a duplicate item ID in the baggage.
								itemDic.Add(baggageItem.mItem.id, 0);
							}
						}

						foreach (entityProgressDetails ditail in SubResumeParty.instance.progressDetail)
						{
							foreach (string itemId in ditail.useItems.Keys)
							{
								// Only items in the bag are counted; use of any other item is
								// ignored.
								for (int count = 0; count < baggageItems.Count; count++)
								{
									if (baggageItems[count].mItem.id == itemId)
									{
										itemDic[itemId] += ditail.useItems[itemId];
										break;
									}
								}
							}
						}
					}

					if (itemDic.Count > 0)
					{
						foreach (var Allitem in itemDic)
						{
							itemDataList.Add(new Earth.Json.Item(Allitem.Key, Allitem.Value));
						}
					}
				}

				// Returned items are added by cb_ExplorationMultiMissionGiveup; the resume file is
				// deleted without waiting for that reply.
				SingletonMonoBehaviour<SessionMng>.instance.MultibattleMissionGiveup(new CBCommData(cb_ExplorationMultiMissionGiveup), multibattleProgressId, itemDataList);

				SubResumeParty.instance.Delete();
			}
			else
			{
				if (dicExplorationInfo.Contains("explorationHistoryList"))
				{
					IList explorationHistoryList = (IList)dicExplorationInfo["explorationHistoryList"];
					foreach (IDictionary explorationHistory in explorationHistoryList)
					{
						string toUserCode = dbUtil.GetString(explorationHistory, "toUserCode");
						long explorationDt = dbUtil.GetLong(explorationHistory, "explorationDt", 0);

						// Each history entry is stored under its target user code with its time.
						user.UpdateExplorationHistory(toUserCode, explorationDt);
					}
				}

				long progressId = dbUtil.GetLong(dicExplorationInfo, "progressId", 0);
				// A positive progress ID means an ordinary mission was in progress on the server.
				if (progressId > 0)
				{
					string objectId = dbUtil.GetString(dicExplorationInfo, "objectId");
					int index = dbUtil.GetInt(dicExplorationInfo, "index", 0);

					int encounterNo = dbUtil.GetInt(dicExplorationInfo, "encounterNo", 0);
					int encounterStatus = dbUtil.GetInt(dicExplorationInfo, "encounterStatus", 0);
					string partyStatus = dbUtil.GetString(dicExplorationInfo, "partyStatus");
					string battleLog = dbUtil.GetString(dicExplorationInfo, "battleLog");

					// The mission object and index are stored on the session manager before the
					// dungeon check.
					SingletonMonoBehaviour<SessionMng>.instance.m_missionObjectId = objectId;
					SingletonMonoBehaviour<SessionMng>.instance.m_missionIndex = index;

					// An unknown dungeon leaves the resume data untouched, and no mission
					// continues.
					entityDungeon dungeon = dbDungeon.instance.Get(objectId, index);
					if (dungeon != null)
					{
						// 99 is replaced with the dungeon's total of battles plus pots.
						if (encounterNo == 99)
						{
							// 追加終了基準不整合対応
							encounterNo = dungeon.battleCnt + dungeon.tuboCnt;
						}

						// During the tutorial local resume data is thrown away.
						if (!User.IsEndTutorial())
						{
							SubResumeParty.instance.Delete();
						}

						bool status = false;
						bool no = false;
						if (SubResumeParty.instance.CheckHeader())
						{
							SubResumeParty.LoadAndCreate();
							// Local and server data have to agree on both the encounter status and
							// the encounter number.
							status = (SubResumeParty.instance.encounterStatus == encounterStatus);
							no = (SubResumeParty.instance.encounterNo == encounterNo);
							// The local all-dead state has to agree with whether the server sent a
							// battle log.
							status &= dicExplorationInfo.Contains("battleLog") == SubResumeParty.instance.isAllDead;
						}

						// ダンジョンに入って未戦闘
						if (dicExplorationInfo.Contains("partyStatus") == false && dicExplorationInfo.Contains("battleLog") == false)
						{
							// Any local data is dropped in this case.
							SubResumeParty.instance.Delete();
						}
						else
						{
							if (status && no)
							{
								// データが一致しているので何もしない
							}
							else
							{
								// Local data disagrees, so it is rebuilt from the server's battle
								// log, or failing that its party status, and kept only when that
								// matches.
								if (dicExplorationInfo.Contains("battleLog")) 
								{
									// バトルログに切り替え
									SubResumeParty.instance.FromBase64(battleLog);
									// After decoding, the rebuilt data is checked again against
									// the server's status and number.
									status = (SubResumeParty.instance.encounterStatus == encounterStatus);
									no = (SubResumeParty.instance.encounterNo == encounterNo);

									// The encounter list is rebuilt from the server, so the
									// resumed mission has each team and its treasure.
									SessionUtil.commDungeonStart result = new SessionUtil.commDungeonStart();
									result.progressId = progressId;
									result.encounters = new List<SessionUtil.commDungeonBeginencounter>();

									if (dicExplorationInfo.Contains("encounters"))
									{
										IList encounters = (IList)dicExplorationInfo["encounters"];
										foreach (IDictionary map in encounters)
										{
											SessionUtil.commDungeonBeginencounter info = new SessionUtil.commDungeonBeginencounter();

											info.teamId = dbUtil.GetString(map, "teamId");
											// An encounter without treasure gets null.
											if (map.Contains("treasure"))
											{
												info.treasure = SessionUtil.JsonToExplorationTreasure((IDictionary)map["treasure"]);
											}
											else
											{
												info.treasure = null;
											}
											result.encounters.Add(info);
										}
									}
									SubResumeParty.instance.commDungeonStartData = result;

									if (status && no)
									{
										// データが一致しているので「バトルログ」に切り替え
									}
									else
									{
										// データがなく残骸と思われるので削除
										SubResumeParty.instance.Delete();
									}
								}
								else if (dicExplorationInfo.Contains("partyStatus"))
								{
									// partyStatusに入れ直し
									SubResumeParty.instance.FromBase64(partyStatus);
									status = (SubResumeParty.instance.encounterStatus == encounterStatus);
									no = (SubResumeParty.instance.encounterNo == encounterNo);

									SessionUtil.commDungeonStart result = new SessionUtil.commDungeonStart();
									result.progressId = progressId;
									result.encounters = new List<SessionUtil.commDungeonBeginencounter>();

									if (dicExplorationInfo.Contains("encounters"))
									{
										IList encounters = (IList)dicExplorationInfo["encounters"];
										foreach (IDictionary map in encounters)
										{
											SessionUtil.commDungeonBeginencounter info = new SessionUtil.commDungeonBeginencounter();

											info.teamId = dbUtil.GetString(map, "teamId");
											if (map.Contains("treasure"))
											{
												info.treasure = SessionUtil.JsonToExplorationTreasure((IDictionary)map["treasure"]);
											}
											else
											{
												info.treasure = null;
											}
											result.encounters.Add(info);
										}
									}
									SubResumeParty.instance.commDungeonStartData = result;

									if (status && no)
									{
										// データが一致しているので「パーティー状態」に戻して「スキル選択時継続」から「戦闘中継続」へ向かう
									}
									else
									{
										SubResumeParty.instance.Delete();
										Debug.LogWarning("復帰不能！");
									}

									// Only the party-status path copies the server's current team,
									// reward and treasure into the resume data.
									if( SubResumeParty.instance.IsContinue() ) {
										ResumeServerSaveData(dicExplorationInfo, encounterNo);
									}
								}
							}
						}

						// Resumes when the data survived and navigation accepts it; otherwise the
						// progress is given up on the server by mission type.
						if (SubResumeParty.instance.IsContinue() && false == SingletonMonoBehaviour<navMng>.instance.IsInvalidContinueData(dungeon))
						{
							// 続行可能なのでスキル選択まで移行
							SubResumeParty.instance.progressId = progressId;
							isMissionContinue = true;
							SubResumeParty.instance.missionId = dungeon.objectId;
							SubResumeParty.instance.missionIndex = dungeon.index;
							// The progress counter carries on from the resume data's count ID.
							SingletonMonoBehaviour<dbProgress>.instance.countID = SubResumeParty.instance.countID;
							SubPartyUI.InitMissionOnGameStart(1, dungeon, objectId);
						}
						else
						{
							// Mission types other than overland and dungeon send no give-up; the
							// resume data is deleted in every case.
							switch (dungeon.type)
							{
								case eMISSION_TYPE.OVERLAND:
									// 無効データなので破棄
									SingletonMonoBehaviour<SessionMng>.instance.ExplorationFieldGiveup(null, progressId);
									break;
								case eMISSION_TYPE.DUNGEON:
									SingletonMonoBehaviour<SessionMng>.instance.MissionDungeonGiveup(null, progressId);
									break;
							}
							SubResumeParty.instance.Delete();
						}
					}
				}
			}
		}

		if (null != returnValue)
		{
			// Reports the result only when the caller passed a holder.
			returnValue.output = isMissionContinue;
		}

		objMap mapCurrentObjectId = dbObjMap.instance.Get(m_currentObjectId);
		if (null != mapCurrentObjectId)
		{
			// The position includes the vehicle read from the user block.
			SingletonMonoBehaviour<navRouteMng>.instance.SetCurrentUserPosition(mapCurrentObjectId.id, currentVehicleId);
		}
		else
		{
			// Falls back to a fixed object ID when the saved position is unknown.
			SingletonMonoBehaviour<navRouteMng>.instance.SetCurrentUserPosition("null_007", null);
		}

		// Quest progress is updated, and the sync waits until it has finished.
		SingletonMonoBehaviour<QuestMng>.instance.ChangeProgress();
		while (SingletonMonoBehaviour<QuestMng>.instance.IsWorking())
		{
			yield return null;
		}


		// サウンドのチューニング
		SoundMng SM = SingletonMonoBehaviour<SoundMng>.instance;
		// Volumes are saved as 0 to 255; for example 128 gives about 0.5.
		float soundWork = (float)dbUser.instance.userWorks.Get((int)eWORKID.USERSET_SOUND_BGM) / 255.0f;
		// BGM and jingles share the BGM volume setting.
		SoundMng.instance.BGMVolume = soundWork;
		SM.JingleVolume = soundWork;
		SingletonMonoBehaviour<SoundMng>.instance.SEVolume = ((float)dbUser.instance.userWorks.Get((int)eWORKID.USERSET_SOUND_SE) / 255.0f);
		SingletonMonoBehaviour<SoundMng>.instance.ReloadParam();

		///////////////////////////////////
		/// baggageItems
		///////////////////////////////////
		for (int i = 0; i < SingletonMonoBehaviour<SessionMng>.instance.persistentData.baggageItemIds.Count; i++)
		{
			// Bag items come from saved device data, with the ID and count lists read in step, so
			// both lists must be the same length.
			dbUser.instance.SetBaggageItem(i, SingletonMonoBehaviour<SessionMng>.instance.persistentData.baggageItemIds[i], SingletonMonoBehaviour<SessionMng>.instance.persistentData.baggageItemCnts[i]);
		}

		// Base UI resources preload only when no mission resumes; a resumed mission preloads
		// mission UI during boot instead.
		if (!isMissionContinue)
		{
			// プリロード処理
			Earth.BaseUI.Resource.PreLoad();
		}

		// ここまできてやっと終わり
		m_sync = true;
	}

	/// <summary>
	/// 1 until a planet entry is found.
	/// </summary>
	public float GetPlanetRadiusRate()
	{
		return (m_planetEntity != null) ? (m_planetEntity.radius_rate) : (1.0f);
	}
	public bool IsPlanetEntityExist()
	{
		return (m_planetEntity != null);
	}

	/// <summary>
	/// Nothing changes yet when the camera goes below the clouds; going above restores the default
	/// render queue.
	/// </summary>
	void OnCameraIsLowerThanTheCloud()
	{
		Renderer rend = m_cloud.renderer;
		if (rend != null && rend.material != null)
		{
		}
	}

	void OnCameraIsHigherThanTheCloud()
	{
		Renderer rend = m_cloud.renderer;
		if (rend != null && rend.material != null)
		{
			rend.material.renderQueue = m_cloud_defaultRenderQueue;
		}
	}

	/// <summary>
	/// フィールドチェンジ
	/// </summary>
	/// <param name="eFloor">変更先のフィールドフロア</param>
	/// <param name="pos">変更先の座標</param>
	public void ChangeFloor(int eFloor, Vector3 pos, bool isMapJump)
	{
		// A change to the current floor, or while terrain cannot boot, is ignored.
		if (m_eFloor != eFloor && TerrainUpdater.instance.CanBoot())
		{
			StartCoroutine(CoroutineChangeFloor(new ParamChangeFloor(eFloor, pos, isMapJump)));
		}
	}

	/// <summary>
	/// フィールドチェンジ
	/// </summary>
	/// <param name="eFloor">変更先のフィールドフロア</param>
	public void ChangeFloor(int eFloor, bool isMapJump)
	{
		if (m_eFloor != eFloor && TerrainUpdater.instance.CanBoot())
		{
			StartCoroutine(CoroutineChangeFloor(new ParamChangeFloor(eFloor, isMapJump)));
		}
	}

	/// <summary>
	/// Floor change request. target is true only when a position was given, and only then does the
	/// camera warp to it.
	/// </summary>
	public class ParamChangeFloor
	{
		public int eFloor;
		public bool target;
		public Vector3 pos;
		public bool isMapJump;

		public ParamChangeFloor(int eFloor, Vector3 pos, bool isMapJump)
		{
			this.eFloor = eFloor;
			this.target = true;
			this.pos = pos;
			this.isMapJump = isMapJump;
		}

		public ParamChangeFloor(int eFloor, bool isMapJump)
		{
			this.eFloor = eFloor;
			this.target = false;
			this.isMapJump = isMapJump;
		}
	}
	/// <summary>
	/// True while a floor change holds the fade and the terrain; later changes wait for it.
	/// </summary>
	private bool nowFloorChange;

	/// <summary>
	/// フィールドチェンジ
	/// </summary>
	private IEnumerator CoroutineChangeFloor(ParamChangeFloor param)
	{
		// Stays -1 when this is not a map jump.
		int nPartyNum = -1;
		if (param.isMapJump)
		{
			// マップジャンプなのでマップ上のパーティを飛ばす
			nPartyNum = earthUI.instance.trackingState.GetPartyNum();
			// The party is marked as jumping before the wait below, even if another change is
			// still running.
			dbParty.instance.ChangeEvent(nPartyNum, ePARTY_EVENT.JUMPING);
		}
		// The floor is recorded at once, so ChangeFloor ignores a repeat request for it while this
		// change waits.
		m_eFloor = param.eFloor;

		// Changes run one at a time; the next one starts after the current one clears the flag.
		while (nowFloorChange) { yield return null; }
		nowFloorChange = true;


		// フェード開始
		SingletonMonoBehaviour<SoundMng>.instance.PlaySE("seMAPCHANGE", -1f, -1f);
		nguiMng.instance.FadeOut(14999, 1.0f, 1.0f);


		// Two frame ends go by before waiting on the fade.
		yield return new WaitForEndOfFrame();
		yield return new WaitForEndOfFrame();

		while (nguiMng.instance.IsFadePlay()) { yield return null; }

		//  Terrainの更新
		debugFuncClowd = param.eFloor;
		// The bunch index is set to the floor number, and booting it swaps the terrain.
		if (TerrainUpdater.instance != null)
		{
			TerrainUpdater.instance.bunchCtrl.nowIdx = param.eFloor;
			TerrainUpdater.instance.Boot(TerrainUpdater.instance.bunchCtrl.nowBunchName, SystemUtil.IsOS(eOSKind.nx));
		}

		// メインカメラの設定、太陽、空、雲
		Environment.instance.Change(param.eFloor);


		// 指定したターゲットまで一瞬でワープさせる
		if (param.target)
		{
			switch (param.eFloor)
			{
				case (int)eUG_FLOOR.BASEMENT1F:
					// The basement warp uses a closer camera distance, 6 against 30.
					earthUI.instance.setTarget(param.pos, 6f, 30f, 0.0f);
					break;

				case (int)eUG_FLOOR.FLOOR1F:
					earthUI.instance.setTarget(param.pos, 30f, 30f, 0.0f);
					break;
			}
		}

		// 対象物が描画されるまで待機
		while (!TerrainUpdater.instance.state.IsRun())
		{
			yield return null;
		}

		// カメラの設定をTerrainLayerParamから取得した値に差し替える
		if (!earthUI.instance.trackingState.Is(earthUI.CameraTrackingState.CameraTrackingMode.NONE))
		{
			// A tracking camera takes its fade distance and elevation from the new layer, then
			// warps to them.
			NTerrain.Param.TerrainLayerParam.Param layerParam = TerrainUpdater.instance.layer.nowLayerParam;
			if (layerParam != null)
			{
				earthUI.instance.setTargetParam(
					layerParam.camFadeDistance,
					layerParam.camFadeElevation,
					false);
				earthUI.instance.UpdateTargetPosParam();

				earthUI.instance.UpdateCam_Warp();
			}
		}

		nguiMng.instance.FadeIn(1.0f);
		while (nguiMng.instance.IsFadePlay()) { yield return null; }

		// Cleared only after the fade-in has ended.
		nowFloorChange = false;
	}



	////////////////////////////////////////
	// ステータスと経験値関係

	/// <summary>
	/// スタミナの最大値を設定
	/// </summary>
	/// <param name="entity">ランク</param>
	public void SetStaminaMax(entityRank entity)
	{
		if (entity != null)
		{
			m_staminaMax = entity.staminaMax;
		}
		else
		{
			m_staminaMax = 20;
		}
	}

	public int GetStaminaMax()
	{
		return m_staminaMax;
	}
	/// <summary>
	/// Arms the timer only below the maximum and never disarms it; RefillStamina is what clears it.
	/// </summary>
	private void EnableStaminaUpdate()
	{
		if (dbUser.instance.CountItem("ITMG0006") < m_staminaMax) {
			m_staminaUpdate = true;
		}
	}

	/// <summary>
	/// スタミナの補充通信無効化（重複送信防止）
	/// </summary>
	public void DisableStaminaComm()
	{
		m_staminaComm = false;
	}

	/// <summary>
	/// スタミナを設定
	/// </summary>
	/// <param name="stamina">スタミナ</param>
	/// <param name="lastRefillDt">最終補充時間(UNIX時間)</param>
	public void SetStamina(int stamina, long lastRefillDt = 0)
	{
		// A missing time means now, so the next refill is a full interval away.
		if (lastRefillDt <= 0)
		{
			lastRefillDt = EarthUtil.NowUnixTime();
		}

		// Adds the difference so the count ends at stamina; for example 12 held and 15 sent adds
		// 3.
		dbUser.instance.AddItem("ITMG0006", (stamina - dbUser.instance.CountItem("ITMG0006")), lastRefillDt);
		m_staminaLastRefillDt = lastRefillDt;

		EnableStaminaUpdate();
	}

	/// <summary>
	/// スタミナを消費
	/// </summary>
	/// <param name="stamina">スタミナ</param>
	public void SubStamina(int stamina)
	{
		// 現在所持数が最大値から減ったら自動回復開始
		if (dbUser.instance.CountItem("ITMG0006") >= m_staminaMax)
		{
			// タイマー開始(サーバーと二重管理にならないようにクライアントでもこのタイミング取ります)
			m_staminaLastRefillDt = EarthUtil.NowUnixTime();
		}

		// Example: with a maximum of 20 and 20 held, spending 5 starts the timer now; with 18
		// held, the running timer is kept.
		dbUser.instance.AddItem("ITMG0006", -stamina);

		EnableStaminaUpdate();
	}

	/// <summary>
	/// スタミナの残り回復時間を取得
	/// </summary>
	public long GetStaminaSeconds()
	{
		// Returns 0 while a refill request is pending or stamina is full.
		if (m_staminaUpdate && m_staminaComm == false)
		{
			// Example: with an interval of 600 and the last refill 450 seconds ago, this gives
			// 150; once the refill is due it returns 0.
			long second = (STAMINA_REFILL_TIME - (EarthUtil.NowUnixTime() - m_staminaLastRefillDt));
			if (second > 0)
			{
				return second;
			}
		}

		return 0;
	}

	/// <summary>
	/// スタミナの最大値に達するまでの合計時間を取得
	/// </summary>
	/// <returns></returns>
	public long StaminaMaxTotalSeconds()
	{
		int staminaCount = dbUser.instance.CountItem("ITMG0006");
		if (staminaCount < m_staminaMax)
		{
			// The remaining full intervals plus what is left of the current one. Example: max 20,
			// held 17, refill 600 s, 100 s gone gives 600*2+500 = 1700.
			long second = (long)((STAMINA__REFILL_TIME) * (m_staminaMax - staminaCount - 1) + (STAMINA_REFILL_TIME - (EarthUtil.NowUnixTime() - m_staminaLastRefillDt)));
			if (second > 0)
			{
				return second;
			}
		}
		return 0;
	}

	/// <summary>
	/// スタミナ補充リクエスト
	/// </summary>
	public void RefillStamina()
	{
		// 最終回復時刻より、回復時間が過ぎたら回復
		if (m_staminaUpdate && m_staminaComm == false && m_staminaLastRefillDt + STAMINA_REFILL_TIME <= EarthUtil.NowUnixTime() ) {
			// Blocks new requests until SetStamina re-arms the flag and DisableStaminaComm clears
			// the pending-request flag.
			m_staminaUpdate = false;
			m_staminaComm = true;
			SingletonMonoBehaviour<SessionMng>.instance.UserRefillStamina();
		}
	}

	// キラキラ
	private void EnableKirakiraUpdate()
	{
		// Reads KIRAKIRA_MAX from the table on each call.
		if (dbUser.instance.CountItem("ITMG0008") < KIRAKIRA_MAX) {
			m_kirakiraUpdate = true;
		}
	}

	/// <summary>
	/// キラキラの補充通信無効化（重複送信防止）
	/// </summary>
	public void DisableKirakiraUpdate()
	{
		// Unlike stamina, kirakira uses this one flag both to arm the timer and to block duplicate
		// requests.
		m_kirakiraUpdate = false;
	}

	/// <summary>
	/// キラキラを設定
	/// </summary>
	/// <param name="cnt">キラキラ</param>
	/// <param name="lastRefillDt">最終補充時間(UNIX時間)</param>
	public void SetKirakira(int cnt, long lastRefillDt = 0)
	{
		if (lastRefillDt <= 0)
		{
			lastRefillDt = EarthUtil.NowUnixTime();
		}
		// Sets the count to cnt the same way as SetStamina, then chooses the kirakira entry for
		// that count.
		dbUser.instance.AddItem("ITMG0008", (cnt - dbUser.instance.CountItem("ITMG0008")), lastRefillDt);
		m_kirakiraLastRefillDt = lastRefillDt;
		SingletonMonoBehaviour<dbKirakiraMast>.instance.Choose(cnt);
		EnableKirakiraUpdate();
	}

	/// <summary>
	/// キラキラを消費
	/// </summary>
	public void SubKirakira()
	{
		// 現在所持数が最大値から減ったら自動回復開始
		if (dbUser.instance.CountItem("ITMG0008") >= KIRAKIRA_MAX)
		{
			// タイマー開始
			m_kirakiraLastRefillDt = EarthUtil.NowUnixTime();
		}

		// Spends exactly one.
		dbUser.instance.AddItem("ITMG0008", -1);

		EnableKirakiraUpdate();
	}

	/// <summary>
	/// キラキラの残り回復時間を取得
	/// </summary>
	public float GetKirakiraTime()
	{
		if ( m_kirakiraUpdate ) {
			// Returns whole seconds as a float; 0 when the timer is not armed or the refill is
			// already due.
			long second = ( KIRAKIRA_REFILL_TIME - ( EarthUtil.NowUnixTime() - m_kirakiraLastRefillDt ) );
			if( second > 0 ) {
				return second;
			}
		}

		return 0;
	}

	/// <summary>
	/// キラキラの最大値に達するまでの合計時間を取得
	/// </summary>
	/// <returns></returns>
	public long KirakiraMaxTotalSeconds()
	{
		int kirakiraCount = dbUser.instance.CountItem("ITMG0008");
		if (kirakiraCount < KIRAKIRA_MAX)
		{
			// Same formula as StaminaMaxTotalSeconds using the kirakira interval and maximum.
			long second = KIRAKIRA_REFILL_TIME * (KIRAKIRA_MAX - kirakiraCount - 1) + (KIRAKIRA_REFILL_TIME - (EarthUtil.NowUnixTime() - m_kirakiraLastRefillDt));
			if (second > 0)
			{
				return second;
			}
		}
		return 0;
	}

	/// <summary>
	/// 光源環境の更新
	/// </summary>
	public void UpdateMainLightingParameter()
	{
		if (m_camJoint2 == null)
		{
			return;
		}

		// カメラ位置
		Vector3 camPos = Camera.main.transform.position;
		// カメラのターゲット位置
		Vector3 camTargetPos = m_camJoint2.transform.position;
		// カメラのターゲット位置の惑星からみた太陽の位置
		Vector3 sunPos = Environment.instance.GetSunPosition();
		// The light-and-shade value at the camera target is stored in m_time at the end.
		float lightAndShade = Environment.instance.GetLightAndShade(camTargetPos);
		Vector3 sunVec = sunPos.normalized;
		// Distance from the origin, which is the planet centre.
		float cameraDist = camPos.magnitude;

		Color lightColor = Color.white;
		Color cloudLightColor = Color.white;
		Color outerColor1 = Color.white;
		Color outerColor2 = Color.white;
		Color outerColor3 = Color.white;
		Color SSAO = Color.white;

		Vector3 worldLightForward = Vector3.forward;

		float timeParam = 0f;

		BaseMng mngBase = nguiMng.instance.GetScene<BaseMng>();
		bool isChangeValueToday = false;
		// While a base scene is playing, camera ambient and light colour are left untinted and the
		// world light follows the camera.
		if (mngBase != null && mngBase.IsPlay())
		{
			// 強制正午
			isChangeValueToday = true;
		}

		// 強制正午
		lightColor = m_noonColor;
		// All time-of-day inputs are fixed to the noon set, and timeParam stays 0.
		cloudLightColor = m_noonCloudCol;
		outerColor1 = m_bgNoonTop;
		outerColor2 = m_bgNoonMid;
		outerColor3 = m_bgNoonBtm;
		SSAO = m_noonSSAO;
		worldLightForward = m_terrainLightNoon.transform.forward;
		timeParam = 0f;

		// The sky gradient uses the noon top, middle and bottom colours.
		Environment.instance.SetBgColor(outerColor1, outerColor2, outerColor3);

		Shader.SetGlobalFloat("_OuterLightOffset", m_outerLightOffset);
		Shader.SetGlobalFloat("_OuterLightScale", m_outerLightScale);
		Shader.SetGlobalFloat("_TimeParam", timeParam);

		// Both lights' inspector intensities scale the colours below.
		float tmpIntensity = m_camLight.intensity;
		float tmpIntensity2 = m_terrainLightMorning.intensity;

		// ライトデータの格納
		Shader.SetGlobalColor("_CameraLightBottomColor", m_camHemiColor * lightColor);
		Shader.SetGlobalColor("_WorldLightBottomColor", m_terrainHemiColor * lightColor);
		Shader.SetGlobalColor("_WorldLightTreeBottomColor", SSAO);
		Shader.SetGlobalColor("_OuterLightBottomColor", m_outerHemiColor);

		if (isChangeValueToday)
		{
			Shader.SetGlobalColor("_CameraAmbientColor", m_camAmbient);
		}
		else
		{
			Shader.SetGlobalColor("_CameraAmbientColor", m_camAmbient * lightColor);
		}
		Shader.SetGlobalColor("_WorldAmbientColor", m_terrainAmbient * lightColor);
		Shader.SetGlobalColor("_OuterAmbientColor", m_outerAmbient);

		if (isChangeValueToday)
		{
			Shader.SetGlobalColor("_CameraLightColor", m_camLight.color);
		}
		else
		{
			Shader.SetGlobalColor("_CameraLightColor", m_camLight.color * tmpIntensity * lightColor);
		}
		Shader.SetGlobalVector("_CameraLightDirection", -m_camLight.transform.forward);

		// World and cloud light share the morning light's colour and intensity, each tinted by its
		// own time colour.
		Shader.SetGlobalColor("_WorldLightColor", m_terrainLightMorning.color * tmpIntensity2 * lightColor);
		Shader.SetGlobalColor("_CloudLightColor", m_terrainLightMorning.color * tmpIntensity2 * cloudLightColor);
		Shader.SetGlobalColor("_OuterLightColor", m_outerLightColor);
		// The sun position comes from the environment, and its direction points from the sun
		// toward the origin.
		Shader.SetGlobalVector("_OuterLightPosition", sunPos);
		Shader.SetGlobalVector("_OuterLightPosition_normalized", sunPos.normalized);
		Shader.SetGlobalVector("_OuterLightDirection", -sunVec);

		// 惑星の半径比
		Shader.SetGlobalFloat("_PlanetRadiusRate", GetPlanetRadiusRate());

		// カメラの距離
		float ratio = 0f;
		// Example with radius rate 1: camera at 300 gives (300-100)/400 = 0.5.
		float furthestDist = (100 * GetPlanetRadiusRate());
		// The ratio is 0 at or inside 100 units and 1 at or beyond 500, both scaled by the radius
		// rate.
		float nearestDist = (500 * GetPlanetRadiusRate());

		// カメラの距離を惑星半径で割った比
		ratio = Mathf.Clamp01((cameraDist - furthestDist) / (nearestDist - furthestDist));
		Shader.SetGlobalFloat("_CameraDistanceRatio", ratio);

		// ゲームの背景色と地面の下に遠くにある光のフェード のパラメータ
		float borderMin = 0.1f;
		// Example: an old ratio of 0.175 gives (0.175 - 0.1) / 0.15 = 0.5 for the outer fade and
		// 0.5 for the inner one.
		float borderMax = 0.25f;
		// Uses the ratio kept from the last call, so these fades run one call behind.
		float outerRatio = Mathf.Clamp01((m_cameraDistanceRatio - borderMin) / (borderMax - borderMin));
		Shader.SetGlobalFloat("_OuterRatio", outerRatio);
		Shader.SetGlobalFloat("_InnerRatio", 1.0f - outerRatio);
		// Multi-light is switched on when the outer fade passes 1 percent.
		GraphicsUtil.SwitchMultiLight(outerRatio >= 0.01f);

		// ライトの向き
		// カメラが一定以上離れると、カメラに向かって光っている状態を平行光源にする
		borderMin = 0.3f;
		borderMax = 0.85f;
		// Between ratios 0.3 and 0.85 the direction blends toward the noon light; beyond 0.85 it
		// is the noon direction alone.
		float noonRatio = Mathf.Clamp01((m_cameraDistanceRatio - borderMin) / (borderMax - borderMin));
		worldLightForward = (worldLightForward * (1.0f - noonRatio)) + (m_terrainLightNoon.transform.forward * noonRatio);
		worldLightForward.Normalize();
		if (isChangeValueToday)
		{
			Vector3 cameraForward = Camera.main.transform.forward;
			Shader.SetGlobalVector("_WorldLightDirection", -cameraForward);
		}
		else
		{
			Shader.SetGlobalVector("_WorldLightDirection", -worldLightForward);
		}

		// 地形の下に遠くにある光のフェード のパラメータ
		borderMin = 0.15f;
		borderMax = 0.8f;
		// Example: a ratio of 0.475 gives (0.475 - 0.15) / 0.65 = 0.5.
		float mOuterRatio_ForIgnore = Mathf.Clamp01((m_cameraDistanceRatio - borderMin) / (borderMax - borderMin));
		Shader.SetGlobalFloat("_OuterRatio_ForIgnore", mOuterRatio_ForIgnore);
		Shader.SetGlobalFloat("_InnerRatio_ForIgnore", 1.0f - mOuterRatio_ForIgnore);

		borderMin = m_outerFogStart;
		borderMax = m_outerFogEnd;
		float ratioFog = Mathf.Clamp01((m_cameraDistanceRatio - borderMin) / (borderMax - borderMin));
		Shader.SetGlobalColor("_TerrainRimColor", m_terrainRimColor * ratioFog);
		Shader.SetGlobalFloat("_TerrainRimPower", m_terrainRimPower);

		// 値を保存.
		m_time = lightAndShade;
		m_timeParam = timeParam;
		// Saved last, so the next call's fades use this call's ratio.
		m_cameraDistanceRatio = ratio;
		m_currentTimeColor = lightColor;
	}

	/// <summary>
	/// 光源環境の更新
	/// </summary>
	public void UpdateSubLightingParameter(Vector3 charaLightDir, Vector3 objLightDir, float time, float colorScale = 1.0f)
	{
		// Band lengths. Each blend divides by one of these, so a zero length is safe only when its
		// band can never be entered.
		float StEd_night2morning = END_night2morning - ST_night2morning;	// 夜から朝への変更時間
		float StEd_morning2noon = END_morning2noon - ST_morning2noon;	// 朝から昼への変更時間
		float StEd_noon2evening = END_noon2evening - ST_noon2evening;	// 昼から夕への変更時間
		float StEd_evening2night = END_evening2night - ST_evening2night;	// 夕から夜への変更時間

		// 輝度
		Color color = Color.white;
		Color ssao = Color.white;
		float setTmp = 0.0f;

		float tmp_time = time;

		// 輝度
		if (tmp_time <= ST_night2morning || tmp_time >= END_evening2night)
		{
			// Full night sends _TimeParam 1, morning and evening 0.5 and noon 0, with linear
			// blends in between.
			color = m_nightColor;
			ssao = m_nightSSAO;
			setTmp = 1.0f;
		}
		else if (tmp_time < END_night2morning)
		{
			// Example with the inspector defaults: time 5 gives (5-4)/2 = 0.5, halfway from night
			// to morning.
			float rate = (tmp_time - ST_night2morning) / StEd_night2morning;
			color = Color.Lerp(m_nightColor, m_morningColor, rate);
			ssao = Color.Lerp(m_nightSSAO, m_morningSSAO, rate);
			setTmp = 1.0f - (rate * 0.5f);
		}
		else if (tmp_time <= ST_morning2noon)
		{
			color = m_morningColor;
			ssao = m_morningSSAO;
			setTmp = 0.5f;
		}
		else if (tmp_time < END_morning2noon)
		{
			// Example: time 11 gives (11 - 10) / 2 = 0.5, so _TimeParam is 0.25.
			float rate = (tmp_time - ST_morning2noon) / StEd_morning2noon;
			color = Color.Lerp(m_morningColor, m_noonColor, rate);
			ssao = Color.Lerp(m_morningSSAO, m_noonSSAO, rate);
			setTmp = 0.5f - (rate * 0.5f);
		}
		else if (tmp_time <= ST_noon2evening)
		{
			color = m_noonColor;
			ssao = m_noonSSAO;
			setTmp = 0.0f;
		}
		else if (tmp_time < END_noon2evening)
		{
			float rate = (tmp_time - ST_noon2evening) / StEd_noon2evening;
			color = Color.Lerp(m_noonColor, m_eveningColor, rate);
			ssao = Color.Lerp(m_noonSSAO, m_eveningSSAO, rate);
			setTmp = rate * 0.5f;
		}
		else if (tmp_time <= ST_evening2night)
		{
			color = m_eveningColor;
			ssao = m_eveningSSAO;
			setTmp = 0.5f;
		}
		else if (tmp_time < END_evening2night)
		{
			// Example: time 21 gives a rate of 0.5 and a _TimeParam of 0.75.
			float rate = (tmp_time - ST_evening2night) / StEd_evening2night;
			color = Color.Lerp(m_eveningColor, m_nightColor, rate);
			ssao = Color.Lerp(m_eveningSSAO, m_nightSSAO, rate);
			setTmp = 0.5f + (rate * 0.5f);
		}

		Shader.SetGlobalFloat("_TimeParam", setTmp);

		float tmpIntensity = m_camLight.intensity;
		float tmpIntensity2 = m_terrainLightMorning.intensity;

		// ライトデータの格納
		Shader.SetGlobalColor("_CameraLightBottomColor", m_camHemiColor * color);
		Shader.SetGlobalColor("_WorldLightBottomColor", m_terrainHemiColor * color);
		Shader.SetGlobalColor("_WorldLightTreeBottomColor", ssao);
		Shader.SetGlobalColor("_OuterLightBottomColor", m_outerHemiColor);
		Shader.SetGlobalColor("_CameraAmbientColor", m_camAmbient * color);
		Shader.SetGlobalColor("_WorldAmbientColor", m_terrainAmbient * color);
		Shader.SetGlobalColor("_OuterAmbientColor", m_outerAmbient);
		// colorScale scales only the camera and world light colours.
		Shader.SetGlobalColor("_CameraLightColor", m_camLight.color * tmpIntensity * color * colorScale);
		// Light directions come from the caller, not from the scene lights.
		Shader.SetGlobalVector("_CameraLightDirection", charaLightDir);

		Shader.SetGlobalColor("_WorldLightColor", m_terrainLightMorning.color * tmpIntensity2 * color * colorScale);
		Shader.SetGlobalVector("_WorldLightDirection", objLightDir);

		Shader.SetGlobalFloat("_OuterLightOffset", m_outerLightOffset);
		Shader.SetGlobalFloat("_OuterLightScale", m_outerLightScale);

		// The outer sun light is turned off with black and given a fixed overhead position.
		Shader.SetGlobalColor("_OuterLightColor", Color.black);
		Vector3 sunPos = new Vector3(0.0f, 5000.0f, 0.0f);
		Shader.SetGlobalVector("_OuterLightPosition", sunPos);
		Shader.SetGlobalVector("_OuterLightPosition_normalized", sunPos.normalized);
		Shader.SetGlobalVector("_OuterLightDirection", -sunPos.normalized);

		// 惑星の半径比
		Shader.SetGlobalFloat("_PlanetRadiusRate", GetPlanetRadiusRate());

		// カメラの距離
		Shader.SetGlobalFloat("_CameraDistanceRatio", 0f);
		// Distance fades are pinned to the nearest state: outer 0, inner 1. m_cameraDistanceRatio
		// is left unchanged.
		Shader.SetGlobalFloat("_OuterRatio", 0f);
		Shader.SetGlobalFloat("_InnerRatio", 1.0f);
		Shader.SetGlobalFloat("_OuterRatio_ForIgnore", 0f);
		Shader.SetGlobalFloat("_InnerRatio_ForIgnore", 1.0f);
	}

	// カメラの距離を惑星半径で割った比
	public float GetCameraDistanceRatio()
	{
		return m_cameraDistanceRatio;
	}

	/// <summary>
	/// Always 0, since the main lighting update is its only writer and it stores 0.
	/// </summary>
	public float GetTimeParam()
	{
		return m_timeParam;
	}

	public Color GetCurrentTimeColor()
	{
		return m_currentTimeColor;
	}

	/// <summary>
	/// オブジェクトのトリガー
	/// </summary>
	/// <param name="objid">オブジェクトID</param>
	public bool ObjectTrigger(string objid)
	{
		return false;
	}

	public void ResetTimeValue()
	{
		// Restores the values cached in MinimumStartAfterForOther.
		cacheInitialTimeValue.SetToScene(this);
	}

	// フィールドデバッグ関数群

	/// <summary>
	/// デバッグクラウド変更
	/// </summary>
	/// <returns></returns>
	public int GetDebugClowd()
	{
		return debugFuncClowd;
	}

	/// <summary>
	/// manager座標系デバッグ描画
	/// </summary>
	/// <returns></returns>
	public bool IsDebugCoordinates()
	{
		return debugFuncCoordinates;
	}
	public void debugCoordinatesSet( float x, float y, float z )
	{
		debugCoordinates.x = x;
		debugCoordinates.y = y;
		debugCoordinates.z = z;
	}

	/// <summary>
	/// デバッグ画面を表示
	/// </summary>
	/// <param name="windowID"></param>
	void DoDebugWindow(int windowID)
	{
		// Draws three toolbars and a button stacked 90 pixels apart; each toolbar acts only when
		// its selection changes.
		Vector2 debugGuiPos = new Vector2(20, 20);
		GUIStyle buttonDebug = new GUIStyle(GUI.skin.button);
		buttonDebug.fontSize = 30;
		GUIStyle guiStyle = new GUIStyle(GUI.skin.label);
		guiStyle.fontSize = 20;

		GUI.Label(new Rect(debugGuiPos.x, debugGuiPos.y, 400, 20), "FLOOR");
		{
			eDEBUG_CLOWD work = (eDEBUG_CLOWD)GUI.Toolbar(new Rect(debugGuiPos.x, debugGuiPos.y + 20, 200, 60), (int)eDebugClowd, tbDebugClowd);

			if (work != eDebugClowd)
			{
				eDebugClowd = work;

				switch (eDebugClowd)
				{
					case eDEBUG_CLOWD.B1:
						debugFuncClowd = (int)eUG_FLOOR.BASEMENT1F;
						break;

					case eDEBUG_CLOWD.F1:
						debugFuncClowd = (int)eUG_FLOOR.FLOOR1F;
						break;
				}
			}
		}

		debugGuiPos.y += 90;

		GUI.Label(new Rect(debugGuiPos.x, debugGuiPos.y, 400, 20), "Route");
		{
			eDEBUG_ROUTE work = (eDEBUG_ROUTE)GUI.Toolbar(new Rect(debugGuiPos.x, debugGuiPos.y + 20, 200, 60), (int)eDebugRoute, tbDebugRoute);
			if (work != eDebugRoute)
			{
				eDebugRoute = work;

				switch (eDebugRoute)
				{
					case eDEBUG_ROUTE.NONE:
						// Toggles route drawing on the navigation manager.
						navMng.instance.visible = false;
						break;

					case eDEBUG_ROUTE.VIEW:
						navMng.instance.visible = true;
						break;
				}
			}
		}

		debugGuiPos.y += 90;

		GUI.Label(new Rect(debugGuiPos.x, debugGuiPos.y, 400, 20), "coordinates");
		{
			eDEBUG_COORDINATES work = (eDEBUG_COORDINATES)GUI.Toolbar(new Rect(debugGuiPos.x, debugGuiPos.y + 20, 200, 60), (int)eDebugCoordinates, tbDebugCoordinates);
			if (work != eDebugCoordinates)
			{
				eDebugCoordinates = work;

				switch (eDebugCoordinates)
				{
					case eDEBUG_COORDINATES.NONE:
						debugFuncCoordinates = false;
						break;

					case eDEBUG_COORDINATES.VIEW:
						debugFuncCoordinates = true;
						break;
				}
			}
		}

		debugGuiPos.y += 90;

		if (GUI.Button(new Rect(debugGuiPos.x, debugGuiPos.y, 200, 60), "All Discovery", buttonDebug))
		{
			objMng.instance.DiscoveryAll();
		}

		// The top 20 pixels act as the drag handle.
		GUI.DragWindow(new Rect(0, 0, 10000, 20));
	}

	// Set color.
	private static Color GetColor(float r, float g, float b)
	{
		// Converts 0 to 255 components to the 0 to 1 range with full alpha; for example 255 gives
		// 1 and 128 about 0.502.
		return new Color(r / 255f, g / 255f, b / 255f, 1f);
	}

	/// <summary>
	/// プレイヤーのメンバーを取得する
	/// </summary>
	public entityMember GetPlayerMember()
	{
		// Party 1, member 1.
		return SingletonMonoBehaviour<dbMember>.instance.GetUser(1, 1);
	}

	/// <summary>
	/// 装備カテゴリのアイコン名を取得する
	/// </summary>
	public string GetSpriteNameEquipCategory(eEQUIPMENT_CATEGORY category)
	{
		// Indexed directly by the category value, so the table order must follow
		// eEQUIPMENT_CATEGORY.
		string[] table =
		{
			string.Empty,
			"itemicon_weapon_01",
			"itemicon_weapon_02",
			"itemicon_weapon_03",
			"itemicon_weapon_04",
			"itemicon_weapon_05",
			"itemicon_weapon_06",
			"itemicon_weapon_07",
			"itemicon_weapon_08",
			"itemicon_weapon_09",
			"itemicon_weapon_10",
			"itemicon_weapon_11",
			"itemicon_weapon_12",
			"itemicon_blue_helm",
			"itemicon_blue_armor1",
			"itemicon_blue_armor2",
			"itemicon_blue_helm",
			"itemicon_blue_armor1",
			"itemicon_blue_armor2",
			"itemicon_blue_shield",
			"itemicon_blue_accesary",
			string.Empty,
		};

		// Out-of-range categories return null; the empty entries return an empty string.
		if (table.Length <= (int)category)
		{
			return null;
		}
		return table[(int)category];
	}

	/// <summary>
	/// 成功可能性を係数で返す
	/// </summary>
	/// <param name="result"></param>
	/// <returns></returns>
	public float GetBuildSuccessFactor(eBUILD_RESULT result)
	{
		// Indexed by result in enum order.
		float[] factorTable = { 
			// 成功
			1.0f,
			// 大成功
			1.5f,
			// 超成功
			2.0f
		};

		// Out-of-range results are clamped into the table.
		if((int)result >= (int)eBUILD_RESULT.num || (int)result < 0)
		{
			// Example: a value of 5 at or past num is clamped to 2 and returns 2.0; -1 returns
			// 1.0.
			result = (eBUILD_RESULT)Mathf.Clamp( (int)result , 0 , factorTable.Length - 1 );
		}
		return factorTable[(int)result];
	}

	/// <summary>
	/// 実績の種類を取得する
	/// </summary>
	/// <param name="type">実績の種類列挙</param>
	/// <returns></returns>
	public string GetAchievementType(eACHIEVEMENT_TYPE type)
	{
		// Maps each enum value to its string by position; values past the table return null.
		string[] table=
		{ 
			"CLEAR_QUEST",
			"BUILDUP_WEAPON",			// 武器の超錬成
			"BUILDUP_PROTECTOR",	// 防具の超錬成
			"BUILDUP_SKILLORB",		// オーブの超錬成
			"GET_GOLD",						// ゴールド
			"GET_SILVER_TREASUREBOX",// シルバー以上のトレジャーを入手する
		};

		if(table.Length <= (int)type ) {
			return null;
		}
		return table[(int)type];
	}

	/// <summary>
	/// 素材用スキルか
	/// </summary>
	public bool IsSkillEnhancementMaterial(string skillId, eSKILL_CATEGORY category)
	{
		eSKILL_CATEGORY listCategory;
		// Both the ID and the category must match; an ID listed under another category gives
		// false.
		if (SkillMaterialList.TryGetValue(skillId, out listCategory))
		{
			return listCategory == category;
		}
		return false;
	}

	/// <summary>
	/// きまぐれマルチバトル途中終了の結果
	/// </summary>
	private void cb_ExplorationMultiMissionGiveup(CommData data)
	{
		// Returned rewards are added one by one; a null list adds nothing.
		IList rewardList = SessionUtil.JsonToExplorationMultiMissionGiveup(data);
		if (rewardList != null)
		{
			foreach (IDictionary reward in rewardList)
			{
				string itemId = dbUtil.GetString(reward, "itemId", string.Empty);
				int itemCnt = dbUtil.GetInt(reward, "itemCnt", 0);
				SingletonMonoBehaviour<dbUser>.instance.AddItem(itemId, itemCnt);
			}
		}
	}

	#region Maintenance

	// Sync maintenance data from the server. (IEnumerator)
	public IEnumerator CoroutineMaintenance()
	{
		// Warning points before a maintenance starts: 60, 30, 10, 5 and 1 minutes.
		long[] timeAgo = new long[] { 60L * 60L, 60L * 30L, 60L * 10L, 60L * 5L, 60L * 1L };

		// Resets all maintenance state, so a restarted coroutine begins with a fresh fetch.
		maintenanceSyncTime = 0L;
		maintenanceDispTime = 0L;
		maintenanceInfo = new List<SessionUtil.commMaintenance>();

		dispMaintenance = eMAINTENANCE.Max;
		firstMaintenance = true;

		maintenanceMultiBattle = null;		// きまぐれマルチバトルのメンテナンス情報

		while (true)
		{
			long nowTime = EarthUtil.NowUnixTime();
			// Fetches again once the interval from the variable table has passed since the last
			// fetch; the first pass always fetches.
			if (nowTime >= maintenanceSyncTime + SingletonMonoBehaviour<dbVariableMast>.instance.maintenance_sync_interval)
			{
				CommData response = SingletonMonoBehaviour<SessionMng>.instance.InfoGetMaintenanceInfo();
				while (response.IsConnecting())
				{
					yield return null;
				}
				maintenanceInfo = SessionUtil.JsonToInfoGetMaintenanceInfo(response);
				maintenanceSyncTime = nowTime;
			}
			// Multibattle maintenance is rebuilt from the list on every pass.
			maintenanceMultiBattle = null; 

			bool timeIn = false;
			// The sleep starts at the full interval and is shortened to the next warning point or
			// multibattle start.
			long timeSleep = SingletonMonoBehaviour<dbVariableMast>.instance.maintenance_sync_interval;
			int indexAgo = -1;
			foreach (SessionUtil.commMaintenance entity in maintenanceInfo)
			{
				switch (entity.packageName)
				{
					case "all":
						{
							if (nowTime < entity.beginDt)
							{
								for (int i = 0; i < timeAgo.Length; i++)
								{
									// The first warning point still ahead sets the sleep; every
									// point already passed counts as inside the window, and the
									// latest one becomes the message shown.
									if (nowTime < entity.beginDt - timeAgo[i])
									{
										// Example: maintenance at T and now at T - 2000 s. The
										// 60-minute point has passed and fires, the 30-minute
										// point is 200 s ahead, so the loop sleeps for 200 s.
										if (entity.beginDt - timeAgo[i] - nowTime < timeSleep)
										{
											timeSleep = entity.beginDt - timeAgo[i] - nowTime;
										}
										break;
									}
									timeIn = true;
									// maintenanceDispTime grows only, so each warning point fires
									// the callback once.
									if (maintenanceDispTime < entity.beginDt - timeAgo[i])
									{
										maintenanceDispTime = entity.beginDt - timeAgo[i];
										indexAgo = i;
										dispMaintenance = (eMAINTENANCE)indexAgo;
										beginMaintenance = EarthUtil.FromUnixTime(entity.beginDt);
										endMaintenance = EarthUtil.FromUnixTime(entity.endDt);
									}
								}
							}
							break;
						}
					case "multibattle": 
						{
							// きまぐれマルチバトルのメンテナンス情報
							if (null == maintenanceMultiBattle)
							{
								maintenanceMultiBattle = entity;
							}
							else if(maintenanceMultiBattle.beginDt > entity.beginDt)
							{
								// より近い方のメンテナンスを保存
								maintenanceMultiBattle = entity;
							}

							break;
						}
				}
			}
			if (timeIn)
			{
				// Fires only in a pass where a new warning point was reached.
				if (indexAgo >= 0 && cbMaintenance != null)
				{
					cbMaintenance(euiTopInfomationMsg.DispMode.fade);
				}
			}
			else
			{
				// Outside every warning window the announced point resets, so the next maintenance
				// warns from its first point.
				maintenanceDispTime = 0L;
			}

			if (null == maintenanceMultiBattle)
			{
				// The menu's multibattle state is set on every pass.
				Earth.TopUI.Menu.MaintenanceMulti(false);
			}
			else
			{
				Earth.TopUI.Menu.MaintenanceMulti(IsMaintenanceMultiBattle());

				// A multibattle start before the next wake shortens the sleep, so the menu
				// switches on time.
				if (nowTime < maintenanceMultiBattle.beginDt && maintenanceMultiBattle.beginDt - nowTime < timeSleep)
				{
					// メンテナンス時刻に合わせてスリープ時間を調整
					timeSleep = maintenanceMultiBattle.beginDt - nowTime;
				}
			}
			// Sleeps in real seconds between passes.
			yield return new WaitForSeconds(timeSleep);
		}
	}

	/// <summary>
	/// きまぐれマルチバトルのメンテナンス確認
	/// </summary>
	/// <returns></returns>
	public bool IsMaintenanceMultiBattle()
	{
		// Treated as under maintenance until the first sync has finished.
		if (0 == maintenanceSyncTime || (null != maintenanceMultiBattle && maintenanceMultiBattle.beginDt <= EarthUtil.NowUnixTime()))
		{
			// メンテナンスマスターがまだ未取得または、メンテナンス時刻を過ぎている
			return true;
		}

		return false;
	}
	#endregion

	/// <summary>
	/// Scene objects switched on one by one during boot, so their components start only when their
	/// stage is reached.
	/// </summary>
	public GameObject ASSET_FLOW_OBJ_DEBUG,
										ASSET_FLOW_OBJ_DB,
										ASSET_FLOW_OBJ_SOUNDMNG,
										ASSET_FLOW_OBJ_MNGS,
										ASSET_FLOW_OBJ_CAMJOINT,
										ASSET_FLOW_OBJ_PLANET,
										ASSET_FLOW_OBJ_TERRAIN,
										ASSET_FLOW_OBJ_CUSTOMEFFECT;

	/// <summary>
	/// Set only at the end of CBUserSync; IsReady and Update both read it.
	/// </summary>
	private bool m_sync = false;
}
