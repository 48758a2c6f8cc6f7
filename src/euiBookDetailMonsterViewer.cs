/*
 * Draws a single monster model through its own camera into a fixed rectangle around the screen
 * centre, for the detail popup. LoadModel looks up the kind, releases the previous model and
 * requests its asset. Update polls that request, setting m_loadState to IDLE after instantiating
 * and fitting the model, or to ERROR. Each frame it also applies animation speed and rotation,
 * turns mostly horizontal drags into spins, and treats a short tap as a trigger for the magic
 * animation. Init creates the camera and the shared MonsterViewerRoot object, and FinalizeScene
 * destroys them.
 */
using UnityEngine;
using System.Collections;

public class euiBookDetailMonsterViewer : euiScene
{
	private struct MonsterViewerData
	{
		public string id;
		public string name;

		public Vector3 chara_rot;
		public Vector3 cam_pos;
		public float fov;

		public string trigger;
		public float stop_time;

		public bool has_data;
	}

	/// <summary>
	/// Default view parameters, copied into m_param on every model load so rotation starts at zero
	/// for each monster.
	/// </summary>
	private MonsterViewerData INIT_PARAM;

	private GameObject m_camGO;
	private Camera m_cam;

	private MonsterViewerData m_param;

	public MV_LOAD_STATE m_loadState;

	private float m_anim_ctrl_speed;
	private float m_animator_speed = 1.0f;
	private objKind m_kind = new objKind();
	private ExternalRequest m_unit;
	private GameObject m_monster;
	private objModel m_objModel;

	/// <summary>
	/// Root under which the camera and model are placed. Init reuses an existing object with the
	/// same name instead of creating a second one.
	/// </summary>
	static private Transform m_monsterRoot = null;

	private PointingMng m_pointingMng;
	private PointingMng.InputData m_input;

	/// <summary>
	/// Counts model unloads since the last forced collection; it is reset to 0 after 100.
	/// </summary>
	private int UnloadNum = 0;
	/// <summary>
	/// Frames the current touch has been held, capped at 100, and reset to 0 when the finger lifts.
	/// </summary>
	private int oldTouchLength = 0; // 操作の時間 オーバーフローしたらいけない
	/// <summary>
	/// Tap cooldown. It counts up by one per frame while negative, and a tap is only accepted at 0
	/// or above.
	/// </summary>
	private int touchWait = -30;

	public enum MV_LOAD_STATE
	{
		IDLE,
		LOADING,
		ERROR,
	};

	private void Awake()
	{
		INIT_PARAM.id = string.Empty;
		INIT_PARAM.name = string.Empty;
		INIT_PARAM.chara_rot = Vector3.zero;
		INIT_PARAM.cam_pos = Vector3.zero;
		INIT_PARAM.fov = 60.0f;
		INIT_PARAM.trigger = "StartIdle";
		INIT_PARAM.stop_time = -1.0f;
		INIT_PARAM.has_data = false;
	}

	protected override void FinalizeScene()
	{
		UnloadNum = 0;
		UnloadModel();

		if (m_camGO != null)
		{
			Object.Destroy(m_camGO);
			m_camGO = null;
		}

		if (m_monsterRoot != null)
		{
			Object.Destroy(m_monsterRoot.gameObject);
			m_monsterRoot = null;
		}

		SystemUtil.RunFullGC();
	}

	protected override IEnumerator SceneMain()
	{
		m_transform.localScale = Vector3.one * euiLayoutBase.screenScale;

		// Awake is called explicitly here so INIT_PARAM is filled before any load copies it.
		Awake();

		Init();

		m_pointingMng = gameObject.AddComponent<PointingMng>();

		yield break;
	}
	private void Init()
	{
		// モンスター表示用
		GameObject monsterRootObject = GameObject.Find("MonsterViewerRoot");
		if (monsterRootObject == null)
		{
			monsterRootObject = new GameObject("MonsterViewerRoot");
		}
		m_monsterRoot = monsterRootObject.transform;

		if (m_cam == null)
		{
			GameObject camAsset = Resources.Load<GameObject>("Prefab/MonsterViewerCamera");

			if (camAsset == null)
			{
				// Without the camera prefab the viewer cannot draw, so the scene ends and isInit
				// stays false.
				EndScene();
				return;
			}
			m_camGO = Instantiate(camAsset) as GameObject;
			m_camGO.name = camAsset.name;
			uiUtil.SetParent(m_camGO.transform, m_monsterRoot);
			m_cam = m_camGO.GetComponent<Camera>();
			if (m_cam == null)
			{
				return;
			}

			// Stays off until SetVisible enables it.
			m_cam.enabled = false;
			m_cam.transform.localPosition = new Vector3(0, 1.9f, -7);
			// カメラ位置設定
			float width = 226.0f * uiUtil.screenScale; // プレビューの横サイズ
			float height = 186.0f * uiUtil.screenScale;  // プレビューの縦サイズ
			// The viewport spans 2·width by 2·height around the screen centre, raised by 10
			// pixels. For example, with a 1000-pixel-wide screen and scale 1: width 226, viewPosX
			// 274, viewSizeW 452, giving a rect x of 0.274 and a width of 0.452.
			int viewPosX = (int)(uiUtil.screenWidth * 0.5f - width);
			int viewPosY = (int)(uiUtil.screenHeight * 0.5f - height + 10.0f);
			int viewSizeW = (int)(uiUtil.screenWidth * 0.5f + width - viewPosX);
			int viewSizeH = (int)(uiUtil.screenHeight * 0.5f + height + 10.0f - viewPosY);
			m_cam.rect = new Rect((float)viewPosX / uiUtil.screenWidth,
								  (float)viewPosY / uiUtil.screenHeight,
								  (float)viewSizeW / uiUtil.screenWidth,
								  (float)viewSizeH / uiUtil.screenHeight);
		}

		isInit = true;
	}

	protected override void SetVisible(bool visible)
	{
		if (m_visible != visible)
		{
			m_visible = visible;
		}

		// カメラ描画切替
		if (m_cam != null)
		{
			// The camera renders only while the scene is visible.
			m_cam.enabled = m_visible;
		}
	}
	public void LoadModel(string kindId)
	{
		m_kind = dbObjKind.instance.Get(kindId);
		LoadModel();
	}
	// モデル削除
	private void UnloadModel()
	{
		if (m_objModel != null)
		{
			Object.Destroy(m_objModel);
		}
		if (m_monster != null)
		{
			SystemUtil.ReleaseGameObjectAsset(m_monster, true);
			Object.Destroy(m_monster);
		}
		if (m_unit != null)
		{
			ExternalMng.instance.ReleaseAssetBundle(m_unit);
			ExternalMng.instance.Unload(m_unit);
		}

		m_unit = null;
		m_monster = null;
		m_objModel = null;

		// After the 100th unload, a full collection runs and the counter restarts.
		UnloadNum += 1;

		// 100回アンロードしたら強制GC
		if (UnloadNum > 99)
		{
			SystemUtil.RunFullGC();
			UnloadNum = 0;
		}
	}
	public void LoadModel()
	{
		oldTouchLength = 100;
		touchWait = -20;

		if (m_kind == null)
		{
			return;
		}

		// A request that is still loading is not replaced, so a call during LOADING is ignored.
		if (m_loadState == MV_LOAD_STATE.LOADING)
		{
			return;
		}

		UnloadModel();
		m_loadState = MV_LOAD_STATE.LOADING;

		// 3Dデータ読み込み開始
		m_unit = ExternalMng.instance.LoadAsset(m_kind.path + m_kind.lodFile[0] + ".unity3d", m_kind.lodPrefab[0],
			typeof(GameObject), 10, eLOAD_PATH.CACHE);

		m_param = INIT_PARAM;
	}

	// アセットの読み込みが完了
	private void OnLoaded()
	{
		// Called once from Update when the asset has loaded.
		m_monster = Instantiate(m_unit.asset) as GameObject;

		// UI用3Dレイヤーに設定する
		GraphicsUtil.SetLayerRecursive(m_monster, "ui_3d");

		// UI用のシェーダを張る
		GraphicsUtil.ReplaceShaders(m_monster, false, null, false);

		Transform t = m_monster.transform;
		t.parent = m_monsterRoot;
		t.position = Vector3.zero;
		t.localScale = Vector3.one;
		t.localPosition = new Vector3(0, 0, 0);
		t.localRotation = new Quaternion(0, 180.0f, 0, 0);
		t = null;

		// 見た目の初期化
		m_objModel = m_monster.AddComponent<objModel>();
		
		Animator a = m_monster.GetComponentInChildren<Animator>();
		if (a == null)
		{
			return;
		}
		a.gameObject.AddComponent<objEvent>();
		// Keeps the model animating regardless of the camera's culling.
		a.cullingMode = AnimatorCullingMode.AlwaysAnimate;
		a = null;
		AutoFixCameraPosition();
	}

	// 3Dモデルの表示スケールと位置を設定する
	private void AutoFixCameraPosition()
	{
		// モデルデータがない
		if (m_monster == null)
		{
			return;
		}

		Renderer r = m_monster.GetComponentInChildren<Renderer>();
		if (r == null)
		{
			return;
		}

		//モデルをスケールで大きさをあわせて調整
		m_monster.transform.localScale = Vector3.one * m_kind.bookScale;
		m_monster.transform.localPosition = new Vector3(0,0.7f + m_kind.bookOffsetY,0);
	}

	// 毎フレームの更新
	private void Update()
	{
		// 3Dデータ読み込み中
		if (m_unit != null)
		{
			if (m_loadState == MV_LOAD_STATE.LOADING)
			{
				// アセット(3Dデータ)読み込み失敗
				if (m_unit.IsError())
				{
					m_unit = null;
					m_loadState = MV_LOAD_STATE.ERROR;
				}
				// アセット読み込み終了
				else if (m_unit.IsLoaded())
				{
					OnLoaded();
					m_loadState = MV_LOAD_STATE.IDLE;
				}

				// 更新処理がスキップされるタイミング対策
				oldTouchLength = 100;
				touchWait = -20;
			}
		}

		UpdateAnim();
		UpdateTouchMove();
	}

	// アニメーション開始トリガー
	public void AnimTrigger(string trigger)
	{
		if (m_monster == null || m_objModel == null || trigger == null)
		{
			return;
		}
		m_objModel.AnimationTrigger(trigger);
	}

	// アニメーション移動速度
	private void AnimCtrlSpeed()
	{
		if (m_monster == null || m_objModel == null)
		{
			return;
		}
		m_objModel.AnimationFloat( "Speed", m_anim_ctrl_speed );
	}

	//------------------------------------------------------------
	//
	//	毎フレームの更新
	//
	//------------------------------------------------------------

	// 毎フレーム呼ばれるアニメの更新
	private void UpdateAnim()
	{
		if (m_monster == null)
		{
			return;
		}
		// アニメーション移動速度
		AnimCtrlSpeed();

		// アニメ速度
		Animator a = m_monster.GetComponentInChildren<Animator>();
		if( a != null )
		{
			a.speed = m_animator_speed;
		}
		
		// 回転角度
		trans.eulerAngles = m_param.chara_rot;

		// 入力状況で magicアニメーション反映
		if( m_input != null )
		{
			if( touchWait < 0 )
			{
				touchWait++;
			}
			if( m_input.fingers.Length > 0 && oldTouchLength < 100 )
			{
					oldTouchLength++;
			}
			if( oldTouchLength > 0 && m_input.fingers.Length <= 0 )
			{
				// A tap is a touch released after fewer than 10 held frames with the cooldown at 0
				// or above. It triggers StartMagic and then blocks further taps for 40 frames.
				if( oldTouchLength < 10 && touchWait >= 0 )
				{
					AnimTrigger( "StartMagic" );
					touchWait = -40;
				}
				oldTouchLength = 0;
			}
		}
	}

	//------------------------------------------------------------

	public void ResetRotation()
	{
		if (m_monster == null)
		{
			return;
		}
		m_param.chara_rot = Vector3.zero;
		m_monster.transform.localRotation = Quaternion.identity;
	}
	private void UpdateTouchMove()
	{
		if (m_monster == null)
		{
			return;
		}
		if (m_pointingMng == null)
		{
			return;
		}

		m_input = m_pointingMng.Get();

		Vector2 m = GetMove();
		Transform t = m_monster.transform;

		// Only moves with a squared length above 0.5 that are mostly horizontal turn the model.
		// Each unit of x movement gives 0.7 degrees, in the opposite direction. The change is
		// mirrored into chara_rot.
		if (m.sqrMagnitude > 0.5f)
		{
			if (Mathf.Abs(m.x) >= Mathf.Abs(m.y))
			{
				t.Rotate(0.0f, -m.x * 0.7f, 0.0f);
				m_param.chara_rot.y -= m.x * 0.7f;
			}
		}
	}

	// 移動量取得
	private Vector2 GetMove()
	{
		Vector2 m = Vector2.zero;

		if (m_input != null && m_input.fingers.Length > 0)
		{
			// The first finger's movement since its previous sample; the result is zero when no
			// finger is down.
			m = m_input.fingers[0].pos - m_input.fingers[0].beforePos;
		}
		return m;
	}
}
