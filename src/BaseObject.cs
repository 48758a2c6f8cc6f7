/*
 * Drives a MonoBehaviour through a per-frame state machine that requests a GameObject asset from
 * ExternalMng, waits for it, instantiates it under an attach point and later unloads it.
 * SetBaseObject must be called first: it copies the settings from a BaseObjInfo and resets the
 * state to INIT. Update then calls the virtual Obj handler for the current state, and subclasses
 * can override any handler. Other objects can be listed in a wait list, so callers can check
 * whether they are loaded or set up and fetch their assets by resource name.
 */
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

/// <summary>
/// ベースの物体の基底クラス
/// </summary>
public class BaseObject : MonoBehaviour {

	//===================================================================================================
	//	定数定義
	//===================================================================================================
	/// <summary>
	/// ステート
	/// </summary>
	protected enum STATE {
		/// <summary>
		/// Update runs these in order, INIT, LOAD, WAITLOAD, SETUP and then UPDATE; once FINALIZE
		/// is set it moves on to UNLOAD and DESTROY, and DESTROY has no handler, so the object
		/// stays idle.
		/// </summary>
		INIT = 0,
		LOAD,
		WAITLOAD,
		SETUP,
		UPDATE,
		FINALIZE,
		UNLOAD,
		DESTROY,
	}
	/// <summary>
	/// 情報
	/// </summary>
	public class BaseObjInfo {
		public string name;
		public int priority;
		public string[] prefab_list;
		public GameObject root;
		public string offset;
		public List<BaseObject> wait_list;
		public string asset_name;
		public bool create_object = true;

		public BaseObjInfo(string _name, int _priority, GameObject _root, string _offset, List<BaseObject> _wait_list, bool _create_object, string _asset_name = null) {
			name = _name;
			priority = _priority;
			prefab_list = null;
			root = _root;
			offset = _offset;
			wait_list = _wait_list;
			create_object = _create_object;
			asset_name = _asset_name;
		}

		public string Name {
			get {
				// Returns asset_name when it is set and name otherwise; ResName applies the same
				// fallback to the copied fields.
				return asset_name == null ? name : asset_name;
			}
		}
	}

	//===================================================================================================
	//	メンバ変数宣言
	//===================================================================================================
	/// <summary>
	/// ステート
	/// </summary>
	protected STATE	m_state;
	/// <summary>
	/// モデルアセット
	/// </summary>
	protected ExternalRequest	m_asset;
	/// <summary>
	/// モデル読み込み優先度
	/// </summary>
	protected int m_asset_priority;
	/// <summary>
	/// オブジェクト名
	/// </summary>
	protected string m_name;
	/// <summary>
	/// インスタンス
	/// </summary>
	public GameObject m_instance;
	/// <summary>
	/// アタッチ親
	/// </summary>
	protected GameObject m_attach_root;
	/// <summary>
	/// アタッチオフセット
	/// </summary>
	protected string m_attach_offset;
	/// <summary>
	/// 待機オブジェクト
	/// </summary>
	List<BaseObject> m_wait_load_list;
	/// <summary>
	/// アセットファイル名
	/// </summary>
	protected string m_asset_name;

	//===================================================================================================
	//プロパティ
	//===================================================================================================

	public GameObject Instance {
		get { return m_instance; }
		set { }
	}

	public void SetWaitList(List<BaseObject> _list) {
		m_wait_load_list = _list;
	}

	public List<BaseObject> GetWaitList() {
		return m_wait_load_list;
	}

	public string ResName {
		get {
			return m_asset_name ?? m_name;
		}
	}

	/// <summary>
	/// ベースオブジェクト設定
	/// </summary>
	public void SetBaseObject(BaseObjInfo info)
	{
		// Resetting to INIT makes the next Update restart the whole sequence, and ObjInit then
		// drops the reference to any earlier request.
		m_state				= STATE.INIT;
		m_name				= info.name;
		m_asset_priority = info.priority;

		m_attach_root		= info.root;
		m_attach_offset		= info.offset;
		m_wait_load_list	= info.wait_list;
		m_create_object		= info.create_object;
		m_asset_name		= info.asset_name;

		// After this the info no longer refers to the list, so it is reached only through this
		// object, and ObjUnload clears it in place.
		info.wait_list = null;
	}

	/// <summary>
	/// 毎フレーム更新
	/// </summary>
	void Update() {
		STATE old_state;

		// Handlers run again in the same frame as long as they keep changing the state. On the
		// first frame INIT moves to LOAD, ObjLaod moves to WAITLOAD and requests the asset, and
		// ObjLoadWait leaves the state unchanged unless the asset is already loaded, which ends
		// the loop. UPDATE and DESTROY never change the state here, so each later frame makes one
		// pass.
		do {
			old_state = m_state;

			switch (m_state) {
			case STATE.INIT:
				ObjInit();
				break;
			case STATE.LOAD:
				ObjLaod();
				break;
			case STATE.WAITLOAD:
				ObjLoadWait();
				break;
			case STATE.SETUP:
				ObjSetup();
				break;
			case STATE.UPDATE:
				ObjUpdate();
				break;
			case STATE.FINALIZE:
				ObjFinalize();
				break;
			case STATE.UNLOAD:
				ObjUnload();
				break;
			default:
				break;
			}
		} while (old_state != m_state);
	}
	/// <summary>
	/// 初期化
	/// </summary>
	virtual public void ObjInit() {
		m_state = STATE.LOAD;
		m_asset = null;
		m_basePreLoad = Earth.BaseUI.Resource.GetPreLoad();
	}

	ExternalRequest LoadAsset(string path, string name, int priority) {
		// The returned request is polled with IsLoaded and IsError and is released through
		// ExternalMng.Unload.
		return SingletonMonoBehaviour<ExternalMng>.instance.LoadAsset(
		  path,
		  name,
		  typeof(GameObject),
		  priority
		);
	}

	/// <summary>
	/// ロード
	/// </summary>
	virtual public void ObjLaod() {
		// The state moves to WAITLOAD before the request is made, and an existing request is
		// reused. For m_name "tree" the bundle path is object_base/tree/tree.unity3d, and the
		// asset taken from it is m_asset_name if that is set, otherwise m_name.
		m_state = STATE.WAITLOAD;

		if (m_asset == null) {
			string asset_name = m_asset_name ?? m_name;
			m_asset = LoadAsset(
				"object_base/" + m_name + "/" + m_name + ".unity3d",
				asset_name, 
				m_asset_priority
			);
		}
	}

	/// <summary>
	/// ロード待ち
	/// </summary>
	virtual public void ObjLoadWait() {
		// A failed request leaves the state at WAITLOAD, so the request is checked again every
		// frame and the object never reaches SETUP.
		if (m_asset.IsError()) {
			return;
		}

		if (!m_asset.IsLoaded()) {
			return;
		}

		m_state = STATE.SETUP;
	}

	IEnumerator ObjLoad_Coroutine() {
		if (m_asset == null) {
			string asset_name = m_asset_name ?? m_name;
			m_asset = LoadAsset(
				"object_base/"+m_name+"/"+m_name+".unity3d",
				asset_name,
				m_asset_priority
			);
		}

		if (!m_asset.IsLoaded()) {
			while (!m_asset.IsLoaded()) {
				yield return 0;
			}
		}

		m_state = STATE.SETUP;
	}

	/// <summary>
	/// セットアップ
	/// </summary>
	virtual public void ObjSetup() {
		// SetupHierarchy reads m_asset.asset, so this step runs only after the load wait has
		// passed.
		if(m_create_object)
		{
			SetupHierarchy(m_attach_root.transform, m_attach_offset);
		}
		m_state = STATE.UPDATE;
	}
	/// <summary>
	/// 更新
	/// </summary>
	virtual public void ObjUpdate() {
	}
	/// <summary>
	/// 終了処理
	/// </summary>
	virtual public void ObjFinalize()
	{
		m_state = STATE.UNLOAD;
	}

	/// <summary>
	/// アンロード
	/// </summary>
	[Obfuscation(Exclude = true)]
	virtual public void ObjUnload()
	{
		// The instance is destroyed only when a request exists, since SetupHierarchy builds the
		// instance from that request's asset.
		if (m_asset != null) {
		  SingletonMonoBehaviour<ExternalMng>.instance.Unload(m_asset);
		  if (m_instance != null) {
			GameObject.Destroy(m_instance);
		  }
		}
		// Clear empties the shared list object itself, so any other holder of the same list also
		// sees it empty.
		if (m_wait_load_list != null) {
			m_wait_load_list.Clear();
			m_wait_load_list = null;
		}

		PlayWorkSe(null, false);

		m_state = STATE.DESTROY;
	}

	/// <summary>
	/// セットアップ
	/// </summary>
	protected GameObject SetupHierarchy(Transform attach_root, string attach_offset_path) {
		GameObject make_object = null;

		// Instantiation happens only once, and later calls return the existing instance. The local
		// transform is reset before the clone is parented under the child of attach_root found at
		// attach_offset_path, and the clone is renamed to the asset's name.
		if (m_instance == null) {
			Object asset = m_asset.asset;

			make_object = GameObject.Instantiate(asset) as GameObject;

			make_object.transform.localPosition = Vector3.zero;
			make_object.transform.localRotation = Quaternion.identity;
			make_object.transform.localScale = Vector3.one;
			EarthUtil.SetGameObjectParent(make_object.transform, attach_root.FindChild(attach_offset_path));
			make_object.name = asset.name;

			GraphicsUtil.ReplaceShaders(make_object);
			m_instance = make_object;
		}
		else {
			make_object = m_instance;
		}

		
		return make_object;
	}

	/// <summary>
	/// すべてロードしているか検査
	/// </summary>
	public bool IsObjLoaded() {
		bool result = true;

		// Returns false when no request exists yet or when the request reports that it is not
		// loaded.
		if (m_asset == null || !m_asset.IsLoaded()) {
			result = false;
		}
		return result;
	}

	/// <summary>
	/// セットアップ済みか検査
	/// </summary>
	public bool IsObjSetup() {
		bool ret = false;

		// Only the UPDATE state counts, so an object in FINALIZE or any later state reads as not
		// set up.
		if (m_state == STATE.UPDATE) {
			ret = true;
		}
		return ret;
	}


	/// <summary>
	/// ウェイトリストすべてロードしているか検査
	/// </summary>
	public bool IsWaitListLoaded() {
		bool result = true;

		// A null list gives false, while an empty list gives true because no member fails the
		// check.
		if (m_wait_load_list == null) {
			result = false;
		}
		else {
			foreach (BaseObject obj in m_wait_load_list) {
				if (!obj.IsObjLoaded()) {
					result = false;
					break;
				}
			}
		}

		return result;
	}

	/// <summary>
	/// ウェイトリストすべてセットアップ済みか検査
	/// </summary>
	public bool IsWaitListSetuped() {
		return IsWaitListSetuped(m_wait_load_list);
	}

	/// <summary>
	/// ウェイトリストすべてセットアップ済みか検査
	/// </summary>
	public static bool IsWaitListSetuped(List<BaseObject> wait_list) {
		bool result = true;

		// As with the instance form, a null list gives false and an empty list gives true.
		if (wait_list == null) {
			result = false;
		}
		else {
			foreach (BaseObject obj in wait_list) {
				if (!obj.IsObjSetup()) {
					result = false;
					break;
				}
			}
		}

		return result;
	}

	/// <summary>
	/// ウェイトリストの中から名前がnameと一致するアセットを返す
	/// </summary>
	public Object FindWaitList(string name) {
		Object obj_asset = null;

		// Returns the asset of the first loaded member whose ResName equals name and skips members
		// that are still loading. It returns null when nothing matches or when the list is null.
		if (m_wait_load_list != null) {
			foreach (BaseObject obj in m_wait_load_list) {
				if (obj.IsObjLoaded()) {
					if (obj.ResName == name) {
						obj_asset = obj.m_asset.asset;
						break;
					}
				}
			}
		}

		return obj_asset;
	}

	/// <summary>
	/// ウェイトリストの中から名前がnameと一致するアセットを返す
	/// </summary>
	public bool TryFindWaitList(out Object asset, string name) {
		return (asset = FindWaitList(name)) != null;
	}

// プリロード

	/// <summary>
	/// プリロード
	/// </summary>
	public BasePreLoad _BasePreLoad {
		get {
			return m_basePreLoad;
		}
	}

	/// <summary>
	/// 作業SEの再生・停止
	/// </summary>
	/// <param name="se_label">再生するSEのラベル</param>
	/// <param name="play">再生するならtrue、停止するならfalse</param>
	protected void PlayWorkSe(string se_label, bool play)
	{
		// A sound starts only when no loop id is held and a label is given, so repeated play calls
		// don't stack sounds. Stopping needs a positive id that SoundMng still reports as valid,
		// and afterwards the id is reset to -1.
		if( play ) {
			if(work_se_loop < 0 && !string.IsNullOrEmpty(se_label) ) {
				work_se_loop = SingletonMonoBehaviour<SoundMng>.instance.PlaySE(se_label, -1, -1);
			}
		}
		else {
			if(work_se_loop > 0 && SingletonMonoBehaviour<SoundMng>.instance.IsValidId(work_se_loop) ) {
				SingletonMonoBehaviour<SoundMng>.instance.Stop(work_se_loop,-1,false);
				work_se_loop = -1;
			}
		}
	}

	// 床のY座標
	protected float m_base_slot_pos_y = 3213.0f;
	// 床の大きさ
	protected float m_base_slot_height = 885.0f;
	// プリロード
	BasePreLoad m_basePreLoad = null;

	// オブジェクトを生成するか.
	private bool	m_create_object = true;
	/// <summary>
	/// SE再生用
	/// </summary>
	private int work_se_loop = -1;
}
