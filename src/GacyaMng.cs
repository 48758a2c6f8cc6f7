/*
 * Runs the gacha reveal scene. StartGacyaScene turns the server result into per-item display data,
 * starts the asset and model loads, and launches CoroutineUpdate; each frame that coroutine polls
 * touch input, advances the SceneSequence state machine in UpdateScene and ticks the local fade
 * timers. Items are revealed one at a time through m_itemIndex: a touch opens the box, PopItem
 * shows the item, the rarity UI follows, and a later touch moves through WaitJingle either to the
 * next item or to the bonus and result screens. Animation and UI callbacks set shared flags such
 * as m_isOpened, m_isRealityEnd and m_isDispTouch, and the state machine reads them. The skip
 * button hands control to ExecGacyaSkip, which parks the machine in WaitSkip and jumps to the last
 * item. EndGacyaScene must run before StartGacyaScene is accepted again.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using Earth;

/// <summary>ガチャシーン管理.</summary>
public class GacyaMng : SingletonMonoBehaviour<GacyaMng> {

	/// <summary>
	/// One entry per obtained item that has an equipment model; index points back into
	/// m_GacyaInfo.idList, so an entry can still reach its server record after entries without a
	/// model have been dropped.
	/// </summary>
	public struct GacyaItemData {
		public int index;          //データインデックス
		public string item_id;     //itemTable (prefix ITME)
		public string equip_id;    //equipmentTable (prefix EQMT)
		public long unique_id;     //アイテムのユニークID
		public RarlityType rarityType; //レアリティ
		public entityEquipment equip;  //装備データ
		public entityItem item;    //アイテムデータ
		public AvatarEquipmentPart part;       //アイテム形状
		public bool isHeadband;    //ガチャ演出メッシュ変更用フラグ
	}

	//ガチャの状態
	public enum SceneSequence {
		WaitFO,
		StartFI,
		LoopBeforeOpen,
		PopItem,
		WaitJingle,
		DispBonus,
		DispResult,
		LocalFO,
		WaitFade,
		LocalFI,
		WaitEnd,
		End,
		/// <summary>
		/// While the sequence is WaitSkip, CoroutineUpdate stops calling input, scene and fade
		/// updates, so ExecGacyaSkip alone drives the scene until it sets DispBonus or DispResult.
		/// </summary>
		WaitSkip,
	}
	//アイテムレアリティ
	public enum RarlityType {
		Normal,
		Rare,
		Giga,
		Super,
		/// <summary>
		/// Max is the rarity count: it sizes the effect arrays, and Normal through Super index
		/// them.
		/// </summary>
		Max
	}

	//ガチャの状態
	private bool m_isStarted = false;

	//解析アイテムのインデックス番号
	private int m_itemIndex = 0;

	//アイテムの解析数
	private int m_itemCount = 0;

	//シーケンスカウンタ
	private float m_timer = 0f;

	//サブシーケンスカウンタ
	private float m_subTimer = 0f;

	//画面タッチ
	private PointingMng m_pointingMng = null;
	/// <summary>
	/// Touch state is edge-detected in UpdateInput; m_isRelease starts false, so a finger already
	/// down when the scene starts only counts after it has been lifted once.
	/// </summary>
	private PointingMng.InputData m_input = null;
	private bool m_isTouch;
	private bool m_isRelease = false;
	
	//背景モデル
	private GameObject m_bg = null;

	//カメラモデル
	private GameObject m_cam = null;
	
	//宝箱モデル
	private GameObject m_box = null;

	//装備モデル
	private AvatarEquipmentPart m_headMesh = null;

	//エフェクト
	private GameObject m_baseEffect = null;
	/// <summary>
	/// Indexed by (int)RarlityType; Setup fills them from m_req[4..7] and m_req[8..11] in enum
	/// order.
	/// </summary>
	private GameObject[] m_openEffect = new GameObject[(int)RarlityType.Max];
	private GameObject[] m_loopEffect = new GameObject[(int)RarlityType.Max];
	/// <summary>
	/// Fade priority passed to every nguiMng.FadeTo call that hides or blocks the UI for this
	/// scene.
	/// </summary>
	private int m_fade_prio = euiSceneRenderQueue.GetDefault<euiBase>() + 5000;

	//リクエスト
	private List<ExternalRequest> m_req = null;

	//カメラ
	private Camera m_camera;

	//レアリティ演出終了
	private bool m_isRealityEnd = false;

	//ガチャ結果終了
	private bool m_isResultEnd = false;
	//もう一度聞く
	private bool m_isOneMore = false;

	//NEXTタッチ有効
	private bool m_isDispTouch = false;

	//ボーナスアイテム演出有効
	private bool m_isDispResultBonus = false;

	//性別
	private bool m_isBoy = false;

	//頭装備の有無
	private bool m_isIncludeHeadItem = false;

	//ガチャ結果
	private commMysteryOepn m_GacyaInfo;

	//ガチャId
	private string m_GacyaId = null;

	//押したボタン情報
	private int m_PushBtn = 0;

	//各アイテム位置のオフセット
	public GacyaItemOffset m_itemOffset;

	//アイテム情報
	private List<GacyaItemData> m_itemData = new List<GacyaItemData>();

	//ガチャ状態
	private SceneSequence m_sequence = SceneSequence.End;

	//宝箱開放するかどうか
	private bool m_isOpened = false;
	//宝箱開放イベントによるオープン
	private bool m_isEventOpen = false;

	//宝箱ループActiveフラグ
	private bool isLooping = false;

	//先読みするアイテム数
	private readonly byte PRELOAD_COUNT = 2;

	//フェードインフラグ
	private int m_fadeMode = 0;

	//フェードまでの時間
	private float m_fadeTime = 0f;

	//フェード開始経過時間
	private float m_fadeTimer = 0f;

	//レアリティ数
	private const int RarlityCount = (int)RarlityType.Max;

	//レアリティ情報表示フラグ
	private bool m_isDispRarlityUI = false;

	//ガチャ演出用箱モデル回転速度
	[SerializeField]
	private float m_rotationSpeed = 20f;

	//アニメーションの速度を一度に変更できるよう、Animatorをここに入れておく
	private List<Animator> m_anims = new List<Animator>();

	/// <summary>ローカルフェードアウト.</summary>
	private void LocalFadeOut() {
		// Local fades only run timers (see UpdateFade); LocalFO and LocalFI poll IsEndFade to know
		// when 0.2s or 0.15s have passed.
		FadeOut(0.2f);
	}

	/// <summary>ローカルフェードイン.</summary>
	private void LocalFadeIn() {
		FadeIn(0.15f);
	}

	/// <summary>
	/// Rarity of the item currently being revealed; callers must keep m_itemIndex below
	/// m_itemData.Count.
	/// </summary>
	private RarlityType CurrentRarlityType() {
		return m_itemData[m_itemIndex].rarityType;
	}

	/// <summary>ジングルを取得.</summary>
	/// <returns>ジングル名.</returns>
	private string GetJingleName () {
		// Normal and Rare share the first jingle, so only Giga and Super get their own sounds.
		switch (CurrentRarlityType()) {
		case RarlityType.Normal:
		case RarlityType.Rare:
			return "GACYA_GET_01";
		case RarlityType.Giga:
			return "GACYA_GET_02";
		case RarlityType.Super:
			return "GACYA_GET_03";
		default:
			return "GACYA_GET_01";
		}
	}

	#region スクリプトからのイベント呼び出し

	/// <summary> 宝箱を開ける（エフェクト再生開始）.</summary>
    public void OnEventOpen() {
		// Called from the box animation through the public event hook; m_isEventOpen is a
		// one-frame signal that PopItem consumes, while m_isOpened stays true until WaitJingle
		// clears it.
		SingletonMonoBehaviour<SoundMng>.instance.PlaySE("GACYA_OPEN_BOX_01");
		SingletonMonoBehaviour<SoundMng>.instance.PlaySE("GACYA_OPEN_BOX_02");
		m_isEventOpen = true;
		m_isOpened = true;
    }

	#endregion 

	#region メインシーケンス

	/// <summary> ガチャシーン開始 </summary>
	/// <param name="getInfo"> serverからの結果 </param>
	public void StartGacyaScene(commMysteryOepn getInfo, string gacyaId, bool isFriendGacya = false) {
		// Guard against a second start; only EndGacyaScene clears m_isStarted.
		if (m_isStarted) {
			return;
		}

		//BGM音源

		SingletonMonoBehaviour<SoundMng>.instance.PushBGM("GACYA", false, 1100);
		SingletonMonoBehaviour<SoundMng>.instance.PlayBGM();

      	m_GacyaId = gacyaId;

		// With no id list, ten placeholder entries with count 1 are built; for example i = 3 gives
		// itemId "ITME" + "0173".
		if (getInfo.idList == null) {
			getInfo.idList = new List<commUniqueItem>();
			for (int i = 0; i < 10; i++) {
				commUniqueItem item;
				item.cnt = 1;
				item.id = 0;
				item.lastAvailableDt = 0;
				item.skillOrbList = null;
				item.itemId = "ITME" + (170 + i).ToString("0000");
				getInfo.idList.Add(item);
			}
		}
    	m_GacyaInfo = getInfo;

		//もらったアイテム情報をまとめる
		SetupItemData(m_GacyaInfo);

		//ガチャUIのカメラを取得
		m_camera = GetComponent<Camera>();

		//すべてのUIを隠す
		SingletonMonoBehaviour<nguiMng>.instance.FadeTo(false, m_fade_prio, 1f, 0.375f);

		//進行値初期化
		m_itemIndex = 0;
		// Counts m_itemData, not idList, so dropped items without equipment models are never
		// revealed.
		m_itemCount = m_itemData.Count;

		//フラグ初期化
		m_isEventOpen = false;
		m_isOpened = false;
		m_isDispRarlityUI = false;
		m_isStarted = true;

		//タッチ入力を作成
		m_pointingMng = gameObject.AddComponent<PointingMng>();

		//カウンタ初期化
		m_sequence = SceneSequence.WaitFO;
		m_timer = 0;
		m_subTimer = 0;

		//必要なアセットをDL
		string prefix = "object_system/Gacya/";
		// The request order is a fixed layout that Setup reads by index: 0 background, 1 camera
		// rig, 2 box, 3 base effect, 4 to 7 open effects for Normal, Rare, Giga and Super (Normal
		// and Rare both load open01), then 8 to 11 loop effects in the same rarity order.
		if (m_req == null) {
			m_req = new List<ExternalRequest>();
		}
		ExternalMng external = SingletonMonoBehaviour<ExternalMng>.instance;
		m_req.Add( external.LoadAsset (prefix+"gacya_bg_001.unity3d", null, typeof(GameObject), 10) );
		m_req.Add( external.LoadAsset (prefix+"gacya_cam_001.unity3d", null, typeof(GameObject), 10) );
		// The friend gacha flag only changes the box model and the base circle effect.
		string asset = isFriendGacya ? "tbox_B.unity3d" : "tbox_A.unity3d";
		m_req.Add( external.LoadAsset (prefix+asset, null, typeof(GameObject), 10) );
		asset = isFriendGacya ? "ef_gatya_mahoujin.unity3d" : "ef_gatya_mahoujin02.unity3d";
		m_req.Add( external.LoadAsset (prefix+asset, null, typeof(GameObject), 10) );
		m_req.Add( external.LoadAsset (prefix+"ef_gacya_open01.unity3d", null, typeof(GameObject), 10) );
		m_req.Add( external.LoadAsset (prefix+"ef_gacya_open01.unity3d", null, typeof(GameObject), 10) );
		m_req.Add( external.LoadAsset (prefix+"ef_gacya_open02.unity3d", null, typeof(GameObject), 10) );
		m_req.Add( external.LoadAsset (prefix+"ef_gacya_open03.unity3d", null, typeof(GameObject), 10) );
		m_req.Add( external.LoadAsset (prefix+"ef_gatya_normal.unity3d", null, typeof(GameObject), 10) );
		m_req.Add( external.LoadAsset (prefix+"ef_gatya_rare.unity3d", null, typeof(GameObject), 10) );
		m_req.Add( external.LoadAsset (prefix+"ef_gatya_gigarare.unity3d", null, typeof(GameObject), 10) );
		m_req.Add( external.LoadAsset (prefix+"ef_gatya_supergigarare.unity3d", null, typeof(GameObject), 10) );
		
		//頭装備の有無
		if (m_isIncludeHeadItem) {
			//頭装備用メッシュを先読みする
			m_headMesh = AvatarEquipmentPart.CreateInstance();
			m_headMesh.SetID("9999_head", false, m_isBoy);
			m_headMesh.SetLoadPriority(10);
			m_headMesh.StartCreate();
		}

		//ガチャシーン制御コルーチン開始
		StartCoroutine(CoroutineUpdate());
	}

	/// <summary>ガチャ結果からランダム箱オブジェクトに渡す情報を作成.</summary>
	/// <param name="info">ガチャ結果情報.</param>
	private void SetupItemData (commMysteryOepn info) {
		// Rebuilds m_itemData from scratch and recomputes m_isBoy and m_isIncludeHeadItem from the
		// current avatar and the result list.
		int resultCount = info.idList.Count;
		m_itemData.Clear();

		//モデルは現在自分が選択しているアバターのモデルを読む
		AvatarModel av = SingletonMonoBehaviour<AvatarMng>.instance.GetAvatar(0);
		//性別
		m_isBoy = (av != null ? av.GetAvatarInfo().type.Contains("plb") : true);
		m_isIncludeHeadItem = false;

		//獲得分の情報をまとめる
		for (int i = 0; i < resultCount; i++) {
			//装備データを取得
			string itemId = Item.GetItemId(info.idList[i].itemId);
			GacyaItemData itemData = new GacyaItemData();
			itemData.index = i;
			itemData.equip_id = info.idList[i].itemId;
			itemData.unique_id = info.idList[i].id;
			itemData.item_id = itemId;
			itemData.equip = dbEquipment.instance.Get(itemId);
			itemData.item = dbItem.instance.Get(itemId);
			if (itemData.equip.position == eEQUIPMENT_PART.HEAD) {
				m_isIncludeHeadItem = true;
			}

			// Server rarity values 1 and 2, and any unknown value, all map to Normal, so only 3, 4
			// and 5 get distinct effects and jingles.
			switch (itemData.item.rare) {
			case 1://銅
				itemData.rarityType = RarlityType.Normal;
				break;
			case 2://銀
				itemData.rarityType = RarlityType.Normal;
				break;
			case 3://金
				itemData.rarityType = RarlityType.Rare;
				break;
			case 4://USR
				itemData.rarityType = RarlityType.Giga;
				break;
			case 5://S-USR
				itemData.rarityType = RarlityType.Super;
				break;
			default:
				itemData.rarityType = RarlityType.Normal;
				break;
			}
			//ガチャ演出用の箱が変わる
			int id = int.Parse(itemId.Substring(4));
			switch (id) {
			case 1019:
			case 1022:
			case 1024:
			case 1061:
			case 1066:
			case 1073:
			case 1079:
				itemData.isHeadband = true;
				break;
			default:
				itemData.isHeadband = false;
				break;
			}
			//モデル作成
			string equipment_id = AvatarUtil.GetEquipmentID(itemId);
			// An item with no equipment id is dropped here, so m_itemData can be shorter than
			// idList. EndRarlityUI and the skip loop therefore reach m_GacyaInfo.idList through
			// each entry's index rather than through m_itemIndex.
			if (!string.IsNullOrEmpty(equipment_id)) {
				itemData.part = AvatarEquipmentPart.CreateInstance();
				bool isBoy = true;
				// equip.sex 0 follows the current avatar's gender, 1 loads the boy model, and any
				// other value loads the girl model.
				if (itemData.equip.sex == 0) {
					//性別共通の装備は現在自分が選択しているアバターの性別で読む
					isBoy = m_isBoy;
				}
				else {
					isBoy = itemData.equip.sex == 1;
				}
				itemData.part.SetID(equipment_id, AvatarUtil.IsWeapon(itemId), isBoy);
				
				//決められた数だけロードしておく
				if (i < PRELOAD_COUNT) {
					itemData.part.SetLoadPriority(10);
					itemData.part.StartCreate ();
				}
				m_itemData.Add(itemData);
			}
		}
	}

	private void DestroyGacyaItem (int index) {
		// Out-of-range indexes are ignored, which lets EndGacyaScene loop over every entry without
		// extra checks.
		if (index < m_itemData.Count) {
			if (m_itemData[index].part != null) {
				m_itemData[index].part.DestroyModel();
				Destroy(m_itemData[index].part);
			}
		}
	}

	/// <summary> ガチャシーン終了 </summary>
	public void EndGacyaScene() {
		// Stops CoroutineUpdate, so no more state updates run once teardown begins.
		StopAllCoroutines();

		if (m_req != null) {
			for (int i = 0; i < m_req.Count; i++) {
				if (m_req[i] == null) {
					continue;
				}
				// Requests still in m_req are unloaded through ExternalMng; null slots are
				// skipped.
				SingletonMonoBehaviour<ExternalMng>.instance.Unload(m_req[i]);
			}
			m_req.Clear();
			m_req = null;
		}

		for (int i = 0; i < m_itemData.Count; i++) {
			DestroyGacyaItem(i);
		}
		m_anims.Clear();

		if (m_headMesh != null) {
			m_headMesh.DestroyModel();
			Destroy(m_headMesh);
		}
		
		//unity3dを破棄
		Destroy(m_bg);
		Destroy(m_cam);
		Destroy(m_box);
		Destroy(m_baseEffect);
		for (int i = 0; i < RarlityCount; i++) {
			Destroy(m_openEffect[i]);
		}
		for (int i = 0; i < RarlityCount; i++) {
			Destroy(m_loopEffect[i]);
		}
		Destroy(m_pointingMng);

		m_isStarted = false;
		m_isRealityEnd = false;
		m_isResultEnd = false;
		m_isDispTouch = false;
		m_isDispResultBonus = false;
		// The effect sound id goes back to -1 so the next scene can play GACYA_EFFECT once again;
		// m_isOneMore and m_PushBtn are not reset here.
		m_WorkSoundId = -1;
		m_GacyaId = null;

		//すべて表示
		SingletonMonoBehaviour<nguiMng>.instance.FadeTo(true, 0, 1f, 0.375f);
		// IsSequenceEnd reports true from this point.
		m_sequence = SceneSequence.End;
	}

	/// <summary> メインシーケンス </summary>
	private IEnumerator CoroutineUpdate() {
		while (true) {
			// The loop never ends by itself; it stops only through StopAllCoroutines in
			// EndGacyaScene. During WaitSkip it keeps yielding without updating anything.
			if (m_sequence != SceneSequence.WaitSkip) {
				UpdateInput();
				UpdateScene();
				UpdateFade();
			}
			yield return null;
		}
	}

	/// <summary>局所入力の更新.</summary>
	private void UpdateInput() {
		//入力取得
		if (m_pointingMng == null) {
			// Without new input data the method returns before clearing m_isTouch, so the previous
			// frame's value stays in effect.
			return;
		}
		m_input = m_pointingMng.Get();
		if (m_input == null) {
			return;
		}
		//タッチ検出
		m_isTouch = false;
		// m_isTouch is true for exactly one frame: the first frame finger 0 is down after a frame
		// with it up or with no fingers.
		if (m_input.fingers.Length > 0) {
			if (m_input.fingers [0].isDown) {
				if (m_isRelease == true) {
					m_isTouch = true;
					m_isRelease = false;
				}
			} else {
				m_isRelease = true;
			}
		} else {
			m_isRelease = true;
		}
	}

	/// <summary>回転.</summary>
	private void RotateItem () {
		//箱が回転するは左から右に（上から見て時計回り）
		AvatarEquipmentPart part = m_itemData[m_itemIndex].part;
		// Turns by m_rotationSpeed degrees per second; at the default 20, one turn takes 18
		// seconds whatever the frame rate.
		part.GetTransform().transform.Rotate(0, Time.deltaTime * m_rotationSpeed, 0);
		// The shared head mesh turns in step with the part so the two pieces stay aligned.
		if (part.IsNeedHeadMesh()) {
			m_headMesh.GetTransform().Rotate(0, Time.deltaTime * m_rotationSpeed, 0);
		}
	}

	/// <summary>
	/// Id of the GACYA_EFFECT sound; -1 means it has not played yet in this scene.
	/// </summary>
	private int m_WorkSoundId = -1;

	/// <summary> シーケンス </summary>
	private void UpdateScene () {
		// m_timer always advances here, so each state measures its delay from wherever the state
		// machine last set it to zero.
		m_timer += Time.deltaTime;

		//アニメーションの再生状況を取得
		if (m_anims.Count > 0) {
			AnimationClip clip = null;
			// m_anims[0] is the camera rig animator, because Setup adds it first; its current clip
			// name decides isLooping for the whole scene.
			Animator anim = m_anims[0];
			AnimationInfo[] infos = anim.GetCurrentAnimationClipState(0);
			if (infos != null && infos.Length > 0) {
				AnimationInfo info = infos[0];
				clip = info.clip;
			}
			if (clip != null) {
				//loopアニメーション開始時に音を流す
				if (m_WorkSoundId < 0 && clip.name.Contains("second")) {
					m_WorkSoundId = SingletonMonoBehaviour<SoundMng>.instance.PlaySE("GACYA_EFFECT");
				}
				isLooping = clip.name.Contains("loop");
			}
			else {
				isLooping = false;
			}
		}

		switch (m_sequence) {
		case SceneSequence.WaitFO:
			// Waits at least one second and until every request, the first item model and any head
			// mesh are ready. A failed request ends the scene at once and never reaches Setup.
			if (m_timer >= 1.0f && IsLoaded()) {
				if (IsError()) {
					EndGacyaScene();
					break;
				}
				BaseMng.BaseStop();
				//次のフレームでフェード開始指定を行う。
				SingletonMonoBehaviour<nguiMng>.instance.FadeTo(false, m_fade_prio, 0.0f, 0.375f);
				//カメラを初めて有効にする
				m_camera.enabled = true;

				//セーブデータから取得したものをガチャシーンに渡される情報として統一し、
				//ウインドウを初期化
				Setup();

				//アニメーションを止める
				SetAnimationSpeed(0);

				//空箱表示
				m_timer = 0;
				SingletonMonoBehaviour<SoundMng>.instance.PlaySE("GACYA_FLY_BOX");
				// The skip button appears only when more than one item was obtained and the gacha
				// is not the tutorial one.
				if (m_itemCount > 1 && m_GacyaId != Earth.GacyaSession.TutorialGacyaID) {
					DispSkipBtn();
				}
				m_sequence = SceneSequence.StartFI;
			}
			break;
		case SceneSequence.StartFI:
			UpdateCamera();
			// After 0.1s the animations start and the scene waits for the box to reach its loop
			// clip.
			if (m_timer >= 0.1f) {
				//アニメーションを再生開始
				SetAnimationSpeed(1.0f);
				m_timer = 0;
				//箱＆カメラループアニメーション（ループアニメ）
				m_sequence = SceneSequence.LoopBeforeOpen;
			}
			break;
		case SceneSequence.LoopBeforeOpen:
			UpdateCamera();
			// The speed is set again every frame, which undoes the zero speed left by WaitFO.
			SetAnimationSpeed(1.0f);
			//その後箱はループアニメーション
			if (isLooping) {
				//一定間隔でジングル再生
				m_subTimer += Time.deltaTime;
				// While the box loops, a shake sound plays about once per second of accumulated
				// frame time.
				if (m_subTimer >= 1.0f) {
					SingletonMonoBehaviour<SoundMng>.instance.PlaySE("GACYA_SHAKE_BOX");
					m_subTimer = 0;
				}
			}
			//ループアニメ中
			if (isLooping && !m_isDispTouch) {
				//next表示
				DispTouchNext();
			}
			//タッチ開放
			if (m_isTouch) {
				//next消去
				DispOffTouchNext();
				//ループ中タッチは即時開放
				if (isLooping) {
					m_timer = 0;
					m_sequence = SceneSequence.PopItem;
					SetTrigger(GetTriggerFromRarlity(m_itemData[m_itemIndex].rarityType));
				}
				//ループ前のタッチはローカルフェード
				else {
					LocalFadeOut();
					m_timer = 0;
					m_sequence = SceneSequence.LocalFO;
				}
			}
			break;
		case SceneSequence.LocalFO:
			//フェードアウト中はカメラのみ更新
			UpdateCamera();
			//フェードアウト完了を受けてループアニメ、フェードイン開始
			if (IsEndFade()) {
				m_timer = 0;
				m_sequence = SceneSequence.WaitFade;
				SetLoopAnimation();
			}
			break;
		case SceneSequence.WaitFade:
			// Lasts a single frame: LocalFadeIn resets the fade timer, and UpdateFade runs later
			// in the same frame.
			UpdateCamera();
			LocalFadeIn();
			m_timer = 0;
			m_sequence = SceneSequence.LocalFI;
			break;
		case SceneSequence.LocalFI:
			UpdateCamera();
			if (IsEndFade()) {
				SetTrigger(GetTriggerFromRarlity(CurrentRarlityType()));
				//アニメーションを再生開始
				SetAnimationSpeed(1.0f);
				m_timer = 0;
				m_sequence = SceneSequence.PopItem;
			}
			break;
		case SceneSequence.PopItem:
			// isNextEnd reads the next part's load state; the next prompt waits for it so the
			// following item can appear without a loading gap.
			bool isLast = m_itemIndex == m_itemCount - 1;
			bool isNextEnd = false;
			if (!isLast) {
				isNextEnd = m_itemData[m_itemIndex + 1].part.IsReady();
			}
			//その後箱は開きアニメーション、装備が出現
			UpdateCamera();
			// One-shot open event: shows the item and effects, hides the skip button while the
			// reveal plays, and restarts m_subTimer so the one-second rarity UI delay counts from
			// the opening.
			if (m_isEventOpen) {
				DispOffSkipBtn();
				m_isEventOpen = false;
				PopItem();
				m_subTimer = 0;
			}

			//開いている場合
			if (m_isOpened) {
				//開いてからの経過時間
				{
					m_subTimer += Time.deltaTime;
				}
			}

			//まだ表示していない条件が揃った場合レアリティ表示
			if (!m_isDispRarlityUI && m_subTimer >= 1.0f) {
				StartRarlityUI();
			}

			//演出終了時の処理
			if (m_isRealityEnd && !m_isDispTouch 
				&& !SoundMng.instance.IsJingle(true))
			{
				//最後のアイテムもしくは次のアイテムの準備ができていた場合
				if (isLast || isNextEnd) {
					//スキップボタン
					if (m_itemCount > 1 && m_GacyaId != Earth.GacyaSession.TutorialGacyaID) {
						DispSkipBtn();
					}
					//next表示
					DispTouchNext();

					//最後のアイテムはスキップボタンを避ける
					if (m_itemCount - 1 <= m_itemIndex) {
						DispOffSkipBtn();
					}
				}
			}

			// Advancing needs the box opened, the rarity effect finished, the prompt shown, a
			// fresh touch, and at least 0.5s since opening, so a tap carried over cannot skip an
			// item too fast.
			if (m_isOpened && m_isRealityEnd && m_isDispTouch && m_isTouch && m_subTimer>=0.5f) {
				//ジングルカット
				SoundMng.instance.StopJingle(-1, false);
				//next消去
				DispOffTouchNext();
				m_sequence = SceneSequence.WaitJingle;
			}
			if (m_isOpened) {
				RotateItem();
			}
			break;
		case SceneSequence.WaitJingle:
			//最後のアイテムならボーナスアイテム有無で分岐
			if (m_itemIndex == m_itemCount - 1) {
				if (m_GacyaInfo.bonusItemList.Count > 0) {
					m_sequence = SceneSequence.DispBonus;
				}
				else {
					m_sequence = SceneSequence.DispResult;
				}
			}
			//最後のアイテムではない場合
			else {
				// For example, finishing item 0 of 5 destroys its model, starts loading item 2,
				// records item 0 through EndRarlityUI, then moves to item 1 and sets its rarity
				// trigger.
				DestroyGacyaItem (m_itemIndex);
				//次は早めにロードしておく
				if (m_itemIndex + PRELOAD_COUNT < m_itemCount) {
					m_itemData[m_itemIndex + PRELOAD_COUNT].part.SetLoadPriority(10);
					m_itemData[m_itemIndex + PRELOAD_COUNT].part.StartCreate();
				}
				m_itemData[m_itemIndex].part.m_object.SetActive(false);
				if (m_headMesh != null) {
					m_headMesh.m_object.SetActive(false);
				}
				//アニメーション初期化
				ResetAnimation();
				StopEffects();
				//UIを一度消す
				EndRarlityUI();
				//次のアイテムを作る
				m_itemIndex++;
				SetTrigger(GetTriggerFromRarlity(CurrentRarlityType()));
				m_sequence = SceneSequence.PopItem;
			}
			//サウンドをカットしたあとの処理
			m_subTimer = 0f;
			m_timer = 0f;
			m_isRealityEnd = false;
			m_isEventOpen = false;
			m_isOpened = false;
			m_isDispRarlityUI = false;
			//宝箱回転
			if (m_isOpened) {
				RotateItem();
			}
			break;
		case SceneSequence.DispBonus:
			UpdateCamera();
			// The flag ensures the bonus UI opens only once; OnResultBonusEnd clears it and moves
			// on to DispResult.
			if (!m_isDispResultBonus) {
				m_isDispResultBonus = true;
				Earth.GacyaUI.GacyaResultBonus.Disp(m_GacyaInfo.bonusItemList, OnResultBonusEnd);
			}
			break;
		case SceneSequence.DispResult:
			UpdateCamera();
			// Records the last revealed item in dbUser before the result UI opens; this state
			// lasts one frame.
			EndRarlityUI();
			//状態推移
			Earth.GacyaUI.GacyaResult.Disp(m_GacyaInfo, OnResultEnd);
			m_sequence = SceneSequence.WaitEnd;
			//宝箱回転
			RotateItem();
			break;
		case SceneSequence.WaitEnd:
			// Waits for the result UI callback and at least one second on m_timer, which keeps
			// counting from its last reset.
			if (m_timer >= 1.0f && m_isResultEnd) {
				m_camera.enabled = false;
				//BGM戻す
				SingletonMonoBehaviour<SoundMng>.instance.PopBGM(true);
				SingletonMonoBehaviour<SoundMng>.instance.StopBGM();

				// EndGacyaScene does not clear m_isOneMore, so it is cleared here before the same
				// gacha is requested again.
				if (m_isOneMore) {
					//タッチをブロック
					SingletonMonoBehaviour<nguiMng>.instance.FadeTo(false, m_fade_prio, 1f, 0f);
					//シーンは終了＋同一ガチャ呼び出し
					EndGacyaScene();
					m_isOneMore = false;
					Earth.GacyaUI.GacyaConfirm.OneMore();
				}
				else {
					//一つ前のレイヤに戻って
					SingletonMonoBehaviour<nguiMng>.instance.FadeTo(false, m_fade_prio, 0f, 0.375f);
					BaseMng.BasePlay();
					//シーンは終了
					EndGacyaScene();
					//BGM再生
					SingletonMonoBehaviour<SoundMng>.instance.PlayBGM();
					//ボタンの押下結果情報をマイページメニューに持っていかせる
					if (m_PushBtn == 1) {
						//売却の遷移
						euiSceneMng.instance.OpenSellMenu();
					}
					else if (m_PushBtn == 2) {
						//強化の遷移
						euiSceneMng.instance.OpenBuildupMenu();
					}
					else {
						//ボタン押下後、必ずトップに戻す
						euiSceneMng.instance.OnTouchTopMenu(eUISceneMode.Gacya);
					}
				}
			}
			RotateItem();
			break;
		}
	}

	/// <summary>アイテムレアリティ名を返す.</summary>
	/// <param name="type">アイテムレアリティ</param>
	/// <returns>アイテムレアリティ名.</returns>
	private string GetTriggerFromRarlity (RarlityType type) {
		// Normal and any value outside the enum both give "normal"; these strings must match the
		// triggers cleared in ResetAnimation.
		switch (type) {
		case RarlityType.Normal:
		default:
			return "normal";
		case RarlityType.Rare:
			return "rare";
		case RarlityType.Giga:
			return "giga";
		case RarlityType.Super:
			return "super";
		}
	}

	/// <summary>アニメトリガー設定.</summary>
	/// <param name="trigger">実行アニメトリガー名.</param>
	private void SetTrigger (string trigger) {
		// Camera and box animators get the same trigger so their reveal clips stay in sync.
		foreach (Animator anim in m_anims) {
			anim.SetTrigger(trigger);
		}
	}
	/// <summary>アニメスピード設定.</summary>
	/// <param name="speed">アニメスピード.</param>
	private void SetAnimationSpeed (float speed) {
		foreach (Animator anim in m_anims) {
			anim.speed = speed;
		}
	}
	/// <summary>アニメをリセットする.</summary>
	private void ResetAnimation () {
		foreach (Animator anim in m_anims) {
			// Layer -1 restarts "loop" on whichever layer has that state, and all four rarity
			// triggers are cleared so a pending one cannot fire again.
			anim.Play("loop", -1, 0);
			anim.ResetTrigger("normal");
			anim.ResetTrigger("rare");
			anim.ResetTrigger("giga");
			anim.ResetTrigger("super");
		}
	}
	/// <summary>アニメをループ用にする.</summary>
	private void SetLoopAnimation () {
		foreach (Animator anim in m_anims) {
			// Plays the loop state, steps the animator twice by one second, then restarts the loop
			// at time 0 and evaluates a zero step, so the loop pose is applied within this frame.
			anim.Play("loop", 0, 0);
			anim.Update(1);
			anim.Update(1);
			anim.Play("loop", 0, 0);
			anim.Update(0);
		}
	}

	/// <summary>ロード完了フラグ.</summary>
	/// <returns>リソース読み込みが終わったかどうか.</returns>
	private bool IsLoaded () {
		//リソース読み込みが終わっていない
		for (int i = 0; i < m_req.Count; i++) {
			// Any request still loading keeps the scene waiting; m_req must be non-null, which
			// StartGacyaScene ensures.
			if (!m_req[i].IsLoaded()) {
				return false;
			}
		}
		//1個目のアイテムモデルが作成できていなかったら待つ
		if (m_itemData[0].part == null) {
			return false;
		}
		if (!m_itemData[0].part.IsReady()) {
		   return false;
		}
		//頭装備が含まれていたら
		if (m_isIncludeHeadItem && !m_headMesh.IsReady()) {
			return false;
		}
		return true;
	}

	/// <summary>エラー読みフラグ.</summary>
	/// <returns>リソース読み込みに失敗したかどうか.</returns>
	private bool IsError () {
		for (int i = 0; i < m_req.Count; i++) {
			if (m_req[i].IsError()) {
				return true;
			}
		}
		return false;
	}

	/// <summary>シーンの各オブジェクトをセットアップ.</summary>
	private void Setup () {
		//モデルオブジェクトを作成
		m_bg = Instantiate(m_req[0].asset) as GameObject;
		m_cam = Instantiate(m_req[1].asset) as GameObject;
		m_box = Instantiate(m_req[2].asset) as GameObject;

		//エフェクトオブジェクトを作成
		m_baseEffect = Instantiate(m_req[3].asset) as GameObject;
		for (int i = 0; i < RarlityCount; i++) {
			m_openEffect[i] = Instantiate(m_req[4 + i].asset) as GameObject;
		}
		for (int i = 0; i < RarlityCount; i++) {
			m_loopEffect[i] = Instantiate(m_req[4 + i + RarlityCount].asset) as GameObject;
		}

		//箱にアニメーションイベント受け取り用コンポーネントを追加
		m_box.AddComponent<GacyaAnimEvent>();

		//表示レイヤーを設定
		GraphicsUtil.SetLayerRecursive(m_bg, "object");
		GraphicsUtil.SetLayerRecursive(m_box, "object");
		GraphicsUtil.SetLayerRecursive(m_baseEffect, "object");
		for (int i = 0; i < RarlityCount; i++) {
			GraphicsUtil.SetLayerRecursive(m_openEffect[i], "object");
		}
		for (int i = 0; i < RarlityCount; i++) {
			GraphicsUtil.SetLayerRecursive(m_loopEffect[i], "object");
		}

		//背景は宇宙
		m_bg.GetComponent<Renderer>().material = Resources.Load("Skyboxes/Astro") as Material;
		m_bg.GetComponent<Renderer>().material.SetPass(5);

		//箱のシェーダーを差し替え
		ReplaceBoxShader(m_box);

		//エフェクトはカスタムシェーダーに変更しないと頂点カラーの関係で一色表示となる
		GraphicsUtil.ReplaceShaders(m_baseEffect);
		for (int i = 0; i < RarlityCount; i++) {
			GraphicsUtil.ReplaceShaders(m_openEffect[i]);
			GraphicsUtil.SetZOffset(m_openEffect[i], 0.5f);
		}
		for (int i = 0; i < RarlityCount; i++) {
			GraphicsUtil.ReplaceShaders(m_loopEffect[i]);
			GraphicsUtil.SetZOffset(m_loopEffect[i], 0.5f);
			// Normal's loop effect sits in front of the box at z 0.2, while the other rarities sit
			// lower and behind it; Rare and Giga are also tinted at 0.25 and 0.3.
			switch (i) {
			case (int)RarlityType.Normal:
				m_loopEffect[i].transform.localPosition = new Vector3(0f, 0f, 0.2f);
				break;
			case (int)RarlityType.Rare:
				m_loopEffect[i].transform.localPosition = new Vector3(0f, -0.1f, -0.4f);
				GraphicsUtil.SetTintColor(m_loopEffect[i], new Color(0.25f, 0.25f, 0.25f, 0.25f));
				break;
			case (int)RarlityType.Giga:
				m_loopEffect[i].transform.localPosition = new Vector3(0f, -0.1f, -0.4f);
				GraphicsUtil.SetTintColor(m_loopEffect[i], new Color(0.3f, 0.3f, 0.3f, 0.3f));
				break;
			case (int)RarlityType.Super:
				m_loopEffect[i].transform.localPosition = new Vector3(0f, -0.1f, -0.4f);
				break;
			}
		}
		//アニメーションの速度を一度に変更できるよう、ここに入れておく
		m_anims.Clear();
		// The order matters: UpdateScene reads m_anims[0] as the camera animator.
		m_anims.Add(m_cam.GetComponent<Animator>());
		m_anims.Add(m_box.GetComponent<Animator>());

		//エフェクトは各レアリティごとにオブジェクトを作って使いまわす
		m_baseEffect.SetActive(true);
		for (int i = 0; i < RarlityCount; i++) {
			m_openEffect[i].SetActive(false);
		}
		for (int i = 0; i < RarlityCount; i++) {
			m_loopEffect[i].SetActive(false);
		}
		//アニメーションをリセットしておく
		GraphicsUtil.ResetAnimation(m_box);
		GraphicsUtil.ResetAnimation(m_cam);
		// Bundles are released through ExternalMng once everything has been instantiated; the
		// request objects stay in m_req until EndGacyaScene unloads them.
		for (int i = 0; i < m_req.Count; i++) {
			if (m_req[i] == null) {
				continue;
			}
			SingletonMonoBehaviour<ExternalMng>.instance.ReleaseAssetBundle(m_req[i]);
		}

		//頭装備用メッシュのシェーダを変更しておく
		if (m_headMesh != null) {
			m_headMesh.ForceReplaceShader();
			m_headMesh.ForceSetBlack ();
		}

		//各アイテムオブジェクトを作成
		SetupItem(0);
	}

	private ItemOffset GetItem (string id, int category) {
		ItemOffset retval = null;

		if (!string.IsNullOrEmpty(id)) {
			// A uniqueItems entry whose name equals the part id wins. Otherwise items[category] is
			// used when category is in range, and otherwise null, which the getters below turn
			// into Vector3.zero.
			retval = m_itemOffset.uniqueItems.Find(e => { return e.name == id; });
		}
		if (retval == null) {
			if (category >= 0 && m_itemOffset.items.Length > category) {
				retval = m_itemOffset.items[category];
			}
		}

		return retval;
	}

	public Vector3 GetItemPosition(string id, int category) {
		ItemOffset retval = GetItem(id, category);
		return (retval != null) ? retval.position : Vector3.zero;
	}

	public Vector3 GetItemEularAngle(string id, int category) {
		ItemOffset retval = GetItem(id, category);
		return (retval != null) ? retval.eular : Vector3.zero;
	}

	public Vector3 GetItemOffset(string id, int category) {
		ItemOffset retval = GetItem(id, category);
		return (retval != null) ? retval.offset : Vector3.zero;
	}

	/// <summary>各アイテム用オブジェクトを作成.</summary>
	private void SetupItem (int index) {
		// The part must already be created: Setup calls this for index 0 only after IsLoaded has
		// confirmed item 0 is ready, and PopItem calls it for later items.
		AvatarEquipmentPart part = m_itemData[index].part;

		GraphicsUtil.SetZOffset(part.m_object, 0.6f);
		part.m_object.SetActive (false);
		// Scales the model to 0.325 and places it from m_itemOffset by part id, falling back to
		// equipment category.
		part.GetOffsetTransform().localScale = Vector3.one * 0.325f;

		GraphicsUtil.SetLayerRecursive(part.m_object, "object");
		
		Vector3 position = Vector3.zero;
		Quaternion euler = Quaternion.identity;
		int category = m_itemData[index].equip.category;
		position = GetItemPosition(part.m_id, category);
		euler = Quaternion.Euler(GetItemEularAngle(part.m_id, category));
		Vector3 offset = GetItemOffset(part.m_id, category);

		part.GetTransform().localPosition = position;
		part.GetOffsetTransform().localRotation = euler;
		part.GetOffsetTransform().localPosition = offset;
		part.ForceAnimEvent();

		// The shared head mesh is hidden first, then shown only for parts that need it, using the
		// same position, rotation and offset as the part.
		if (!m_isIncludeHeadItem) {
			return;
		}
		//頭用のメッシュは差し替え方式
		if (m_headMesh != null) {
			m_headMesh.m_object.SetActive(false);
		}
		//頭用メッシュが必要なアイテムかどうか
		if (!m_itemData[index].part.IsNeedHeadMesh()) {
			return;
		}
		if (m_headMesh != null) {
			part = m_headMesh;

			GraphicsUtil.SetZOffset(part.m_object, 0.6f);
			part.GetOffsetTransform().localScale = Vector3.one * 0.325f;

			GraphicsUtil.SetLayerRecursive(part.m_object, "object");
		
			part.GetTransform().localPosition = position;
			part.GetTransform().localRotation = Quaternion.identity;
			part.GetOffsetTransform().localRotation = euler;
			part.GetOffsetTransform().localPosition = offset;
			part.ForceAnimEvent();
		}
	}

	/// <summary>エフェクトを全部オフにする.</summary>
	private void StopEffects () {
		for (int i = 0; i < RarlityCount; i++) {
			m_openEffect[i].SetActive(false);
		}
		for (int i = 0; i < RarlityCount; i++) {
			m_loopEffect[i].SetActive(false);
		}
	}

	/// <summary>現在レアリティに応じた演出エフェクトを表示し、対応するアイテムオブジェクトを表示する.</summary>
	private void PopItem() {
		// The rarity value indexes both effect arrays directly, so effects from the previous item
		// are cleared before this rarity's pair is turned on.
		int index = (int)CurrentRarlityType();

		StopEffects();
		//エフェクト展開
		m_openEffect[index].SetActive(true);
		m_loopEffect[index].SetActive(true);

		//対応するアイテムオブジェクトを表示
		SetupItem(m_itemIndex);
		m_itemData[m_itemIndex].part.m_object.SetActive(true);
		// Both the part and the head mesh pop in over 0.25.
		m_itemData[m_itemIndex].part.StartPop(0.25f);
		//頭装備は特別扱い
		if (m_itemData[m_itemIndex].part.IsNeedHeadMesh()) {
			if (m_headMesh != null) {
				m_headMesh.m_object.SetActive(true);
				m_headMesh.StartPop(0.25f);
			}
		}

		//レアリティに応じたジングルを流す
		SingletonMonoBehaviour<SoundMng>.instance.PlayJingle(GetJingleName());
	}

	/// <summary>カメラ位置を同期.</summary>
	private void UpdateCamera() {
		Transform src = m_camera.transform;
		// Copies the pose of the first child's first child of the camera rig onto this component's
		// Camera, then turns it 180 degrees around Y.
		Transform dest = m_cam.transform.GetChild(0).GetChild(0);
		src.position = dest.position;
		src.rotation = dest.rotation;
		src.rotation *= Quaternion.Euler(0f, 180f, 0f);
	}

	/// <summary>箱シェーダーの差し替え.</summary>
	/// <param name="obj">シェーダーを差し替えるオブジェクト.</param>
	private void ReplaceBoxShader(GameObject obj) {
		//箱専用シェーダーに差し替える
		Renderer[] ren = obj.GetComponentsInChildren<Renderer>(true);
		foreach (Renderer r in ren) {
			Array.ForEach(r.materials, d=> { 
				//box01とbox03はスペキュラ付きに差し替え
				if (d.name.Contains("box01") || d.name.Contains("box03")) {
					d.shader = Shader.Find("Custom/TresureBox Spec"); 
				}
				else {
					d.shader = Shader.Find("Custom/TresureBox"); 
				}
			});
		}	
	}

	/// <summary>演出終了通知.</summary>
	private void OnRealityEnd() {
		m_isRealityEnd = true;
	}

	/// <summary>演出終了通知.</summary>
	private void OnResultEnd(bool isOneMore, int btn) {
		// Called by the result UI; WaitEnd uses these values to choose between ending, one more
		// pull, or a menu transition.
		m_isResultEnd = true;
		m_isOneMore = isOneMore;
		m_PushBtn = btn;
	}

	/// <summary>演出終了通知.</summary>
	private void OnResultBonusEnd() {
		m_isDispResultBonus = false;
		m_sequence = SceneSequence.DispResult;
	}

	/// <summary>NEXT表示開始.</summary>
	private void DispTouchNext() {
		m_isDispTouch = true;
		Earth.GacyaUI.GacyaTouchNext.Disp(-400, true);
	}
	/// <summary>NEXT表示終了.</summary>
	private void DispOffTouchNext() {
		m_isDispTouch = false;
		Earth.GacyaUI.GacyaTouchNext.DispOff();
	}

	/// <summary>スキップボタン設定.</summary>
	private void DispSkipBtn () {
		Earth.GacyaUI.GacyaSkip.Disp(OnGacyaSkip);
	}

	/// <summary>スキップボタン表示オフ.</summary>
	private void DispOffSkipBtn () {
		Earth.GacyaUI.GacyaSkip.End();
	}

	/// <summary>ガチャスキップ開始.</summary>
	private void OnGacyaSkip () {
		CoroutineMng.Start(ExecGacyaSkip());
	}

	/// <summary>ガチャスキップ実行.</summary>
	private IEnumerator ExecGacyaSkip () {
		//フェード開始
		SingletonMonoBehaviour<nguiMng>.instance.FadeTo(false, m_fade_prio, 1f, 0.1f);
		// Waits one frame end after starting the fade, then parks the state machine in WaitSkip so
		// CoroutineUpdate stops touching the scene.
		yield return new WaitForEndOfFrame();
		//シーケンスを飛ばす
		m_sequence = SceneSequence.WaitSkip;

		SingletonMonoBehaviour<SoundMng>.instance.StopJingle(-1,false);
		Earth.GacyaUI.GacyaEffect.End();
		Earth.GacyaUI.GacyaTouchNext.End();
		m_isDispRarlityUI = false;
		m_isDispTouch = false;
		//動画再生終了
		ResetAnimation();
		StopEffects();
		// When the box is not in its loop clip, the animation is snapped to the loop and the
		// camera is synced, so the Normal trigger below can play the open animation.
		if (!isLooping) {
			//ループ状態にしないともろもろ大事なロジックが動かないので
			//非ループ状態だったら最後のアニメーションフレームまで進めてしまう
			SetLoopAnimation();
			UpdateCamera();
		}
		SetAnimationSpeed(1.0f);
		//アイテム解放状態に見せかける
		SetTrigger(GetTriggerFromRarlity(RarlityType.Normal));
		if (m_itemData[m_itemIndex].part != null) {
			m_itemData[m_itemIndex].part.m_object.SetActive(false);
		}
		if (m_headMesh != null) {
			m_headMesh.m_object.SetActive(false);
		}

		//最後のアイテム以外だったら
		bool isLast = m_itemIndex == m_itemCount -1;
		if (!isLast) {
			//残りスキップするぶんのアイテムを登録しておく
			for (int i = m_itemIndex; i < m_itemCount - 1; i++) {
				 SingletonMonoBehaviour<dbUser>.instance.AddIdList(m_GacyaInfo.idList[m_itemData[i].index]);
			}
			m_itemIndex = m_itemCount - 1;
			m_itemData[m_itemIndex].part.SetLoadPriority(10);
			m_itemData[m_itemIndex].part.StartCreate ();
			//アイテムをロードしておく
			while (!m_itemData[m_itemIndex].part.IsReady()) {
				yield return null;
			}
		}
		//アイテム登場
		PopItem();
		//ここで少し演出する
		yield return new WaitForSeconds(0.5f);
		//フェードをインする
		SingletonMonoBehaviour<nguiMng>.instance.FadeTo(false, m_fade_prio, 0f, 0.375f);
		//シーケンスをもとに戻す
		if (m_GacyaInfo.bonusItemList.Count > 0) {
			m_sequence = SceneSequence.DispBonus;
		}
		else {
			m_sequence = SceneSequence.DispResult;
		}
	}

	/// <summary>フェードアウト.</summary>
	/// <param name="time">フェードアウトさせたい時間.</param>
	private void FadeOut (float time) {
		// Mode 1 is fade out, mode 2 fade in, 0 idle; only the timers are driven, and no drawing
		// is done here.
		m_fadeMode = 1;
		m_fadeTimer = 0;
		m_fadeTime = time;
	}

	/// <summary>フェード終了判定取得.</summary>
	/// <returns>フェードが終わったかどうか.</returns>
	private bool IsEndFade () {
		// Compares elapsed time with the requested length; for example FadeOut(0.2f) at 60 fps
		// ends after about 12 frames.
		return m_fadeTimer >= m_fadeTime;
	}

	/// <summary>フェードイン.</summary>
	/// <param name="time">フェードインさせたい時間.</param>
	private void FadeIn (float time) {
		m_fadeMode = 2;
		m_fadeTimer = 0;
		m_fadeTime = time;
	}

	/// <summary>フェードイン・アウト中の処理.</summary>
	private void UpdateFade () {
		switch (m_fadeMode) {
		case 0:
			break;
		case 1://Out
			m_fadeTimer += Time.deltaTime;
			// Fade out clamps the timer and stays in mode 1, so IsEndFade keeps returning true
			// until the next fade starts.
			if (m_fadeTimer > m_fadeTime) {
				m_fadeTimer = m_fadeTime;
			}
			break;
		case 2://In
			m_fadeTimer += Time.deltaTime;
			// Fade in returns to mode 0 once the timer passes the length, while the timer keeps
			// the value that made IsEndFade true.
			if (m_fadeTimer > m_fadeTime) {
				m_fadeMode = 0;
			}
			break;
		}
	}

	/// <summary>レアリティアイテム情報表示を表示.</summary>
	private void StartRarlityUI() {
		// The GacyaEffect UI gets OnRealityEnd as its completion callback, which is what unlocks
		// the next prompt in PopItem.
		Earth.GacyaUI.GacyaEffect.Start(OnRealityEnd, m_itemData[m_itemIndex].item_id);
		m_isDispRarlityUI = true;
	}

	/// <summary>レアリティアイテム情報表示を終了.</summary>
	private void EndRarlityUI () {
		// Records the current item in dbUser through its stored idList index, then closes the
		// rarity and next UIs.
		SingletonMonoBehaviour<dbUser>.instance.AddIdList(m_GacyaInfo.idList[m_itemData[m_itemIndex].index]);
		Earth.GacyaUI.GacyaEffect.End();
		Earth.GacyaUI.GacyaTouchNext.End();
		m_isDispRarlityUI = false;
	}

	/// <summary>シーケンスが終了しているかどうか.</summary>
	public bool IsSequenceEnd() {
		return m_sequence == SceneSequence.End;
	}

	/// <summary>結果表示を初めているかどうか.</summary>
	public bool IsDispResult() {
		return m_sequence == SceneSequence.WaitEnd;
	}

	/// <summary>アイテムを表示したタイミングを取得</summary>
	public bool IsDispPopItem() {
		return m_sequence == SceneSequence.PopItem;
	}

	/// <summary>アイテムを取得するタイミングを取得.</summary>
	public bool IsGetItem() {
		return m_sequence == SceneSequence.WaitJingle;
	}

	#endregion
}
