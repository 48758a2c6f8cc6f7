using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class euiBaseCommon : euiScene {
	private const int WarningRare = 3;
	private const int WarningRareItem = 3;
	private const int WarningBuildup = 1;
	private const int WarningSkillLevel = 2;
	private const int WarningSkillRank = 2;
	private const int WarningSetNum = 2;

	public enum BASE_UI_STATE
	{
		NONE,
		INIT,
		PRELOAD,
		LOAD,
		SETUP,
		UPDATE,
		FINALIZE,
	};

	public enum RESOLUTION_ALIGN
	{
		CENTER		= 0x00,
		TOP			= 0x01,
		BOTTOM		= 0x02,
		RIGHT		= 0x04,
		LEFT		= 0x08,
		TOP_RIGHT	= TOP | RIGHT,
		TOP_LEFT	= TOP | LEFT,
		BOTTOM_RIGHT = BOTTOM | RIGHT,
		BOTTOM_LEFT	= BOTTOM | LEFT,
	};

	/// <summary>
	/// UIObject.
	/// </summary>
	public class BaseObject {
		public nguiObject m_obj;
		public GameObject m_go;
		public Transform m_tr;
		public euiBasePlayAnim m_anim;
		public bool m_setup;
		public bool m_is_anim;

		/// <summary>
		/// Gets the nguiobject.
		/// @retval nguiObject UIオブジェクト.
		/// </summary>
		public nguiObject nguiobject { get{ return m_obj; } }

		/// <summary>
		/// Gets the transform.
		/// @retval Transform UIオブジェクトのトランスフォーム.
		/// </summary>
		public Transform transform { get{ return m_tr; } }

		/// <summary>
		/// Gets the gameobject.
		/// @retval GameObject UIオブジェクトのゲームオブジェクト.
		/// </summary>
		public GameObject gameobject { get{ return m_go; } }
	};

	public class cacheTransform
	{
		public string Name {
			get;
			set;
		}
		public string AB {
			get;
			set;
		}
		public string Path {
			get;
			set;
		}
	}

	public class AddGameObjectInfo
	{
		public GameObject m_root;
		public string m_parent_offset_path;
		public string m_add_object_name;
		public AddGameObjectInfo(GameObject _root, string _parent_offset_path, string _add_object_name) {
			m_root = _root;
			m_parent_offset_path = _parent_offset_path;
			m_add_object_name = _add_object_name;
		}
	}

	protected euiBaseCommon.BASE_UI_STATE State {
		get { return(m_State); }
		set { m_State = value; }
	}

	public bool Play {
		get { return(m_isPlay && State == euiBaseCommon.BASE_UI_STATE.UPDATE); }
		set { m_isPlay = value; }
	}

	public bool Ready {
		get { return(State == euiBaseCommon.BASE_UI_STATE.PRELOAD); }
	}

	public bool Updating {
		get {
			return(State == euiBaseCommon.BASE_UI_STATE.UPDATE || 
				State != euiBaseCommon.BASE_UI_STATE.PRELOAD && State != euiBaseCommon.BASE_UI_STATE.INIT);
		}
	}
	
	public euiBaseResource Resources {
		get { return(m_resource); }
	}

	public euiBaseResource Instances {
		get { return(m_instance); }
	}

	public euiBaseCommon.BASE_UI_STATE m_State;
	private bool isSceneFullGc=false;

	private List<euiBaseCommon.BaseObject> m_BaseObjects = new List<euiBaseCommon.BaseObject>();
	private euiBaseResource m_resource;
	private euiBaseResource m_instance;
	
	private float m_fade_value;
	public float FadeValue {
		get { return(m_fade_value); }
		set { m_fade_value = value; }
	}

	protected GameObject m_offset;
	public GameObject GetOffset() {
		return this.m_offset;
	}

	public Transform GetOffsetTrans() {
		return m_offset != null ? m_offset.transform : null;
	}
	
	private Vector3 _offsetPos;
	public Vector3 OffsetPos {
		get {
			return _offsetPos;
		}
		set {
			_offsetPos = value;
		}
	}

	protected bool isSetupExec;

	private Dictionary<string, Transform> cacheTransformList = new Dictionary<string, Transform>(); 

	public static euiBaseCommon.cacheTransform CreateCacheTransformData(string name, string ab, string path)
	{
		return new euiBaseCommon.cacheTransform
		{
			Name = name,
			AB = ab,
			Path = path
		};
	}
	
	public Transform GetTransform(string key)
	{
		Transform trans;
		if (cacheTransformList.TryGetValue(key, out trans))
		{
			return trans;
		}
		return null;
	}

	public void CacheTransform(GameObject abGameObject, List<euiBaseCommon.cacheTransform> _cacheTransformList)
	{
		if (abGameObject == null)
		{
			return;
		}
		
		foreach (euiBaseCommon.cacheTransform cacheTranform in _cacheTransformList)
		{
			if (string.IsNullOrEmpty(cacheTranform.Name))
			{
				continue;
			}

			if (cacheTranform.AB == abGameObject.name)
			{
				string keyName = cacheTranform.Name;
				if (string.IsNullOrEmpty(cacheTranform.Path))
				{
					cacheTransformList[keyName] = abGameObject.transform;
				}
				else
				{
					cacheTransformList[keyName] = abGameObject.transform.FindChild(cacheTranform.Path);
				}
			}
		}
	}

	/// <summary>@~english
	/// Judgement if Active
	/// @retval bool active or not
	/// @~japanese
	/// アクティブかの判定.
	/// @retval bool アクティブか否か(true:アクティブ false:非アクティブ).
	/// @~
	/// </summary>
	public override bool IsActive()
	{
		return(State == euiBaseCommon.BASE_UI_STATE.UPDATE && IsPlay());
	}

	private int _loadPriority = 50;

	public void ChangePreloadPriority () {
		_loadPriority = 50;
	}

	public virtual void ChangeLoadPriority() {
		_loadPriority = 10;
	}
	
	public override int loadPriority { get { return _loadPriority; } }
	
	private bool m_touchUI = true;

	/// <summary>@~english
	/// Scene Main
	/// @~japanese
	/// シーンメイン.
	/// @~
	/// </summary>
	protected override IEnumerator SceneMain()
	{
		// 念のため
		if(!SingletonMonoBehaviour<dbRecipe>.instance.IsValid())
		{
			yield return null;
		}

		if(!SingletonMonoBehaviour<dbPlant>.instance.IsValid())
		{
			yield return null;
		}

		Type type = GetType();
		if(	type == typeof(euiEquipmentBuildup) ||
			type == typeof(euiSkillBuildup) ||
			type == typeof(euiEquipmentBreak) ||
			type == typeof(euiItemSell) ||
			type == typeof(euiBase)||
			type == typeof(euiMapObjGradeUp)||
			type == typeof(euiAchievement)
		){
			isSceneFullGc=true;
		}
		
		State = BASE_UI_STATE.INIT;

		Init();
		PreLoad();

		yield return null;
		
		isInit = true;
	}

	protected virtual void PreLoad() {
		State = euiBaseCommon.BASE_UI_STATE.LOAD;
	}

	protected virtual void Load() {
		State = euiBaseCommon.BASE_UI_STATE.SETUP;
	}

	private void OnDestroy() {
		if (cacheTransformList != null) {
			cacheTransformList.Clear();
			cacheTransformList = null;
		}
	}

	public void EndEui() {
		StartCoroutine(StartEndEui());
	}

	public IEnumerator StartEndEui()
	{
		EndScene();
		yield return (0);
	}

	protected virtual void StopCoroutines() {

	}

	protected override void FinalizeScene()
	{
		var baseMng = SingletonMonoBehaviour<nguiMng>.instance.GetScene<BaseMng>();
		RemoveObjects();
		RemoveProc();
		Instances.Unload();
		Resources.Unload();

		var uiBaseGoldFail = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiBaseGoldFail>();
		if(uiBaseGoldFail!=null){
			uiBaseGoldFail.EndScene();
		}


		if(isSceneFullGc){
#if !UNITY_EDITOR
			SystemUtil.RunFullGC();
#endif
		}

		if(baseMng != null && baseMng.IsPlayEndBase() == false && SingletonMonoBehaviour<nguiMng>.instance.IsFade()) {
			SingletonMonoBehaviour<nguiMng>.instance.FadeIn((euiScene)this, 0.375f);
		}
		Play = false;
	}

	protected virtual void RemoveProc() {
		Play = false;
	}

	protected virtual void SetupProc() {
		Play = true;
	}
	
	public delegate void cbUICloseFinish();

	public delegate void setDispCB(bool disp);
	
	public void UIOpenStart(bool notFadeOut = false) {
		if (coroutineUIOpen == null && !Play) {
			finishChangeSceneState = false;
			coroutineUIOpen = UIOpen(notFadeOut);
			CoroutineMng.Start(coroutineUIOpen);
		}
	}
	
	public IEnumerator UICloseStart(bool notFadeIn = false) {
		if (coroutineUIClose == null && Play) {
			coroutineUIClose = UIClose(notFadeIn);
			CoroutineMng.Start(coroutineUIClose);
			return coroutineUIClose;
		}
		return null;
	}
	
	public bool IsCloseNow() {
		if (coroutineUIClose == null) {
			return false;
		}
		
		return true;
	}
	
	protected IEnumerator coroutineUIOpen;
	protected IEnumerator coroutineUIClose;
	public float closeTimeWiat = 0f;
	public euiBaseCommon.cbUICloseFinish m_cbUICloseFinish;
	protected bool finishChangeSceneState = false;

	public virtual IEnumerator UIOpen(bool notFadeOut = false) {
		Play = true;
		if (!notFadeOut) {
			if (FadeValue != 1f) {
				SingletonMonoBehaviour<nguiMng>.instance.FadeOut(this, 1f, 0.375f);
			}
		}
		
		while (m_State == BASE_UI_STATE.NONE) {
			yield return null;
		}
		ChangeLoadPriority();
		State = BASE_UI_STATE.LOAD;
		SetupProc();
		coroutineUIOpen = null;
		Disp();
	}
	
	public virtual IEnumerator UIClose(bool notFadeIn = false) {
		if (Updating) {
			if (closeTimeWiat > 0f) {
				while (closeTimeWiat > 0f) {
					yield return new WaitForEndOfFrame();
					closeTimeWiat -= Time.deltaTime;
				}
				closeTimeWiat = 0f;
			}
			if (!notFadeIn) {
				if (FadeValue != 1f) {
					SingletonMonoBehaviour<nguiMng>.instance.FadeIn(this, 0.375f);
				} else {
					SingletonMonoBehaviour<nguiMng>.instance.FadeIn(this, 0f);
				}
			}
			StopCoroutines();
			UIDispOff();
			RemoveProc();
			RemoveObjects();
			while (SingletonMonoBehaviour<nguiMng>.instance.IsFadePlay()) {
				yield return(0);
			}
			
			FadeValue = 1f;
			var base_mng = SingletonMonoBehaviour<nguiMng>.instance.GetScene<BaseMng>();
			if (base_mng != null) {
				base_mng.CameraClampMode = true;
			}
			
			State = euiBaseCommon.BASE_UI_STATE.PRELOAD;
			Play = false;
			coroutineUIClose = null;
			if (m_cbUICloseFinish != null) {
				m_cbUICloseFinish();
			}
			if (finishChangeSceneState) {
				BaseMng.ChangeUISceneState(BaseMng.UI_SCENE_STATE.TOP);
			}
		}
		
		yield return null;
	}

	private void Init() {
		RefreshPostion(Vector3.zero);
	}

	// Call every screen resolution
	private void RefreshScale(euiBaseCommon.RESOLUTION_ALIGN align) {
	}

	// Call every screen resolution
	public void RefreshPostion(Vector3 ofs_pos) {
		if (m_resource == null) {
			m_resource = new euiBaseResource(this);
		}
		
		if (m_instance == null) {
			m_instance = new euiBaseResource(this);
		}

		float scale = euiLayoutBase.screenScale;
		m_offset = AddGameObject(new euiBaseCommon.AddGameObjectInfo(gameObject, string.Empty, "offset"));
		if (m_offset == null) {
			return ;
		}
		if (scale > 1.0f) {
				m_offset.transform.localScale = new Vector3(scale, scale, scale);
		} else {
				transform.localScale = new Vector3(scale, scale, scale);
		}

		Vector2 centerPos = new Vector2(uiUtil.screenBaseWidth, uiUtil.screenBaseHeight);
		if (centerPos.y < euiLayoutBase.screenHeight) {
			centerPos.y = euiLayoutBase.screenHeight;
		}

		centerPos.y = centerPos.y / 2;
		centerPos.x = 0f;
		m_offset.transform.localPosition = new Vector3(centerPos.x + ofs_pos.x, centerPos.y + ofs_pos.y, 0f);
	}
	
	// Scene Setup.
	protected virtual void Setup() {
	}
	
	public virtual void Refresh() {
		
	}

	public virtual void UIDispOff() {

	}

	private void Update() {

		isSetupExec = false;

		BASE_UI_STATE state;
		do {
			state = State;

			switch(State) {
			case BASE_UI_STATE.INIT :
				if(Resources.IsLoadCompleted()) {
					State = BASE_UI_STATE.PRELOAD;
				}
				break;

			case BASE_UI_STATE.PRELOAD :
				break;

			case BASE_UI_STATE.LOAD :
				Load();
				break;

			case BASE_UI_STATE.SETUP :
				Setup();
				break;

			case BASE_UI_STATE.FINALIZE :
				break;

			case BASE_UI_STATE.UPDATE :
				UpdateProc();
				break;

			default :
				break;
			}
		} while(State != state);
	}

	protected virtual void UpdateProc() {
	}

	public static nguiListPanel CreateListObject<T>(string list_name, GameObject parent, float w, float h, float ofs_x, float ofs_y, int xNum, int yNum, 
	                                                euiBaseCommon.RESOLUTION_ALIGN align = RESOLUTION_ALIGN.CENTER, bool _childOffset = true) where T : euiBaseCommon
	{
		nguiListInfo info = new nguiListInfo();
		info.xNum = xNum;
		info.yNum = yNum;
		info.clipRange = Vector4.zero;

		float _screenH = uiUtil.screenBaseHeight;
		float _screenW = h;
		var DELTA_TAB_SIZE = w - 40f;
		
		if (uiUtil.screenBaseHeight < euiLayoutBase.screenHeight) {
			_screenH = euiLayoutBase.screenHeight / euiLayoutBase.screenScale;
			_screenW = _screenH - ofs_y - 15f;
		} 
		
		info.clipRange.x = 0f;
		info.clipRange.y = -(_screenW / 2f) - ofs_y;
		info.clipRange.z = DELTA_TAB_SIZE;
		info.clipRange.w = _screenW;
		info.softness = new Vector2(1f, 5f);			// Softness.
		info.movement = eNguiListMovement.Vertical;
		if (xNum == 0 && yNum == 1) {
			info.pivot = UIWidget.Pivot.Left; // Horizon Left
		} else if (xNum == 1 && yNum == 0) {
			info.pivot = UIWidget.Pivot.Top; // Vertical Top
		} else {
			info.pivot = UIWidget.Pivot.TopLeft;// Default:TopLeft
		}
		info.addPos = eNguiListAddPos.BottomRight;
		info.padding = Vector2.zero;
		info.fitItem = false;
		info.scrollBar = true;
		info.scrollBarScale = 1.0f;
		info.sortByIndex = true;
		info.childOffset = _childOffset;

		int ui_render_Q = (euiSceneRenderQueue.GetDefault<T>() + 50) ;
		
		var list = Earth.ListUI.Create(list_name, parent.transform, info, ui_render_Q);
		list.colliderDepth = 0;
		list.transform.localPosition = Vector3.zero;
		return(list);
	}
	
	protected GameObject AddGameObject(euiBaseCommon.AddGameObjectInfo info) {
		if (info.m_root == null) {
			return(null);
		}
		Transform parent = info.m_root.transform.FindChild(info.m_parent_offset_path);
		if (parent == null) {
			return(null);
		}
		Transform add_object = parent.FindChild(info.m_add_object_name);
		if (add_object == null) {
			add_object = new GameObject(info.m_add_object_name).transform;
		}
		uiUtil.SetParent(add_object, parent);
		
		return(add_object.gameObject);
	}
	
	public IEnumerator EntryObject(euiBaseCommon.BaseObject base_obj, string asset_name, bool is_anim = false) {
		base_obj.m_setup = false;
		base_obj.m_is_anim = is_anim;
		base_obj.m_anim = null;
		m_BaseObjects.Add(base_obj);
		
		var obj = Instances.EntryLoadObject(asset_name, 10);
		if (obj.isLoaded == false) {
			yield return(WaitLoadObject(obj));
		}
		
		base_obj.m_obj = obj;
		base_obj.m_go = obj.Instantiate();
		base_obj.m_tr = base_obj.m_go.transform;
		
		uiUtil.SetParent(base_obj.transform, m_offset.transform);

		if(base_obj.m_is_anim) {
			base_obj.m_anim = base_obj.m_go.AddComponent<euiBasePlayAnim>();
		} 
		
		SetupObjectProc(base_obj);
	}
	
	public virtual void SetupObjectProc(euiBaseCommon.BaseObject base_obj) {
		base_obj.m_setup = true;
	}

	public bool IsCompleteSetupObject()
	{
		bool is_complete = true;
		
		foreach (euiBaseCommon.BaseObject base_obj in m_BaseObjects) {
			if (base_obj.m_setup == false) {
				is_complete = false;
				break;
			}
		}
		
		return(is_complete);
	}

	public bool IsCompleteSetupObject(out bool isError)
	{
		bool is_complete = true;
		isError = false;
		
		foreach (euiBaseCommon.BaseObject base_obj in m_BaseObjects) {
			if(base_obj.m_obj!=null){
				if(base_obj.m_obj.isError){
					isError = true;
				}
			}

			if (base_obj.m_setup == false) {
				is_complete = false;
				break;
			}
		}
		
		return(is_complete);
	}

	private void RemoveObjects()
	{
		foreach (euiBaseCommon.BaseObject base_obj in m_BaseObjects) {
			if (base_obj.m_setup) {
				UnityEngine.Object.Destroy(base_obj.gameobject);
			}
		}
		m_BaseObjects.Clear();
	}
	
	public void PlayAnimAll(string anim_tag) {
		foreach (euiBaseCommon.BaseObject base_obj in m_BaseObjects) {
			PlayAnimOne(base_obj, anim_tag);
		}
	}
	
	private void PlayAnimOne(euiBaseCommon.BaseObject obj, string anim_tag) {
		if (obj.m_setup == false) {
			return ;
		}
		if (obj.m_is_anim == false) {
			return;
		}
		
		if (obj.m_anim == null) {
			return;
		}
		
		obj.m_anim.Invoke(anim_tag, 0f);
	}
	
	public void SetActiveAll(bool flag) {
		foreach (euiBaseCommon.BaseObject base_obj in m_BaseObjects) {
			if (base_obj.m_setup) {
				base_obj.m_go.SetActive(flag);
			}
		}
	}
	
	public void RefreshObjct() {
		foreach (euiBaseCommon.BaseObject base_obj in m_BaseObjects) {
			if (base_obj.m_setup) {
				RefreshObjectProc(base_obj);
			}
		}
	}
	
	public virtual void RefreshObjectProc(euiBaseCommon.BaseObject obj) {
		
	}

	public static int SetWindowSize(Transform trans_window, string win_path, string inside_win_path, float startOfsY, float endOfsY, int insideSizeOfs = 0) {
		Transform winTrans = null;
		Transform insideTrans = null;
		EarthUISprite es = null;
		EarthUISprite insideEs = null;
		int winSize = 0;
		int insideWinSize = 0;

		if (!string.IsNullOrEmpty(win_path)) {
			winTrans = trans_window.FindChild(win_path);
			if (winTrans != null) {
				es = winTrans.GetComponent<EarthUISprite>();
				if (es != null) {
					winSize = es.height;
				}
			}
		}
		
		if (!string.IsNullOrEmpty(inside_win_path)) {
			insideTrans = trans_window.FindChild(inside_win_path);
			if (insideTrans != null) {
				insideEs = insideTrans.GetComponent<EarthUISprite>();
				if (insideEs != null) {
					insideWinSize = insideEs.height;
				}
			}
		}
		
		int wingSizeH = 0;
		if (uiUtil.screenBaseHeight < euiLayoutBase.screenHeight) {
			Vector3 pos = GetAligmentPosition(new Vector3(0f, startOfsY, 0), euiBaseCommon.RESOLUTION_ALIGN.TOP);
			Vector3 pos2 = GetAligmentPosition(new Vector3(0f, endOfsY, 0), euiBaseCommon.RESOLUTION_ALIGN.BOTTOM);
			wingSizeH = ((int)(pos.y - pos2.y)) * 2;
			winSize = wingSizeH;
			insideWinSize = wingSizeH;
		} else {
			wingSizeH = (int)((uiUtil.screenBaseHeight - startOfsY - endOfsY) * 2f);
			winSize = wingSizeH;
			insideWinSize = wingSizeH - insideSizeOfs;
		}
		if (es != null) {
			es.height = winSize;
		}
		if (insideEs != null) {
			insideEs.height = insideWinSize;
		}

		return wingSizeH;
	}
	
	public static float ScreenScale() {
		
		return uiUtil.screenScale < 1f ? 1f : uiUtil.screenScale;
	}
	
	public static float ScreenHeight() {
		
		return uiUtil.screenScale < 1f ? uiUtil.screenBaseHeight : uiUtil.screenHeight;
	}
	
	public static Vector3 GetAligmentPosition(Vector3 ofs, euiBaseCommon.RESOLUTION_ALIGN aligment) {
		
		Vector3 base_pos = Vector3.zero;
		float 	_height = ScreenHeight() / ScreenScale();
		
		if((aligment & RESOLUTION_ALIGN.BOTTOM) == RESOLUTION_ALIGN.BOTTOM) {//decimal 2nd Bit
			
			var bottom = (-_height) + ofs.y; 
			base_pos.y = bottom;
		} else if((aligment & RESOLUTION_ALIGN.TOP) == RESOLUTION_ALIGN.TOP) {
			
			var top = -ofs.y;
			base_pos.y = top;
		}
		
		return base_pos;
	}

	public static void GetListRectInfo(float top, float bottom, out float list_size_h, out float list_center_y) {
		float headerSize = 0f;
		float footerSize = 0f;

		Vector3 topPos = GetAligmentPosition(new Vector3(0f, top, 0), euiBaseCommon.RESOLUTION_ALIGN.TOP);
		Vector3 bottomPos = GetAligmentPosition(new Vector3(0f, bottom, 0), euiBaseCommon.RESOLUTION_ALIGN.BOTTOM);
		float listUiRange = topPos.y - bottomPos.y;
		
		Vector3 basePos1 = GetAligmentPosition(new Vector3(0f, 0, 0), euiBaseCommon.RESOLUTION_ALIGN.TOP);
		Vector3 basePos2 = GetAligmentPosition(new Vector3(0f, 0, 0), euiBaseCommon.RESOLUTION_ALIGN.BOTTOM);
		Vector3 listTop = GetAligmentPosition(new Vector3(0f, top + listUiRange / 2f + headerSize + footerSize, 0), euiBaseCommon.RESOLUTION_ALIGN.TOP);
		listTop.y -= (basePos2.y - basePos1.y) / 2f;
		list_center_y = listTop.y;

		list_size_h = listUiRange;
	}

	public static float GetTopUIHeight() {
		return (float)Earth.TopUI.Menu.GetHeight() / uiUtil.screenScale;
	}

	protected void GetListTopPosition(out Vector3 winPos, out Vector3 listPos, int infoTextNumLine = 1,
		                              bool useTab = false, bool tabTypeItem = false) {
		winPos = Vector3.zero;
		listPos = Vector3.zero;
		winPos.y = 100 + 30 * (infoTextNumLine - 1);
		if (useTab) {
			if (tabTypeItem) {
				winPos.y = -420;
				listPos.y = 190;
			} else {
				// 上のtabを使用している場合は、listをtabに合わせた位置に調節が必要。(この分-20した方で調整済み)
				listPos.y = winPos.y + 75;
			}
		}
	}

	public static void SetFooterDisp(euiItemListFotter footer, bool disp) {
		if (footer != null) {
			if (disp) {
				footer.Disp();
			} else {
				footer.DispOff();
			}
		}
	}
	public static void SetEquipListDisp(euiEquipIconList list, bool disp) {
		if (list != null) {
			if (disp) {
				list.Disp();
			} else {
				list.DispOff();
			}
		}
	}

	public static void SetSkillListDisp(euiSkillIconList list, bool disp) {
		if (list != null) {
			if (disp) {
				list.Disp();
			} else {
				list.DispOff();
			}
		}
	}

	public static void SetIconSkillDisp(euiIconItem icon, bool disp) {
		if (icon != null) {
			if (disp) {
				icon.Disp();
			} else {
				icon.DispOff();
			}
		}
	}
	public static void SetIconEquipDisp(euiIconItem icon, bool disp) {
		if (icon != null) {
			if (disp) {
				icon.Disp();
			} else {
				icon.DispOff();
			}
		}
	}

	/// <summary>
	/// 位置調整
	/// </summary>
	/// <param name="trans"></param>
	/// <param name="x"></param>
	/// <param name="y"></param>
	/// <param name="z"></param>
	protected void AddPosOfs(Transform trans, float x, float y, float z) {
		if (trans != null) {
			Vector3 pos = trans.localPosition;
			pos.x += x;
			pos.y += y;
			pos.z += z;
			trans.localPosition = pos;
		}
	}

	protected void SetPosY(GameObject obj, float y) {
		if (obj != null) {
			Vector3 pos = obj.transform.localPosition;
			pos.y = y;
			obj.transform.localPosition = pos;
		}
	}

	protected void SetPosY(Transform trans, float y) {
		if (trans != null) {
			Vector3 pos = trans.localPosition;
			pos.y = y;
			trans.localPosition = pos;
		}
	}

	protected void AddPosY(Transform trans, float y) {
		if (trans != null) {
			Vector3 pos = trans.localPosition;
			pos.y += y;
			trans.localPosition = pos;
		}
	}

	public void SetMsg(string transName, string msgLabel) {
		Transform windowTrans = GetTransform(transName);
		if (windowTrans != null) {
			uiUtil.SetLabelMsg(windowTrans, msgLabel);
		}
	}

	public void SetMsg(string transName, string msgLabel, Color color) {
		Transform windowTrans = GetTransform(transName);
		if (windowTrans != null) {
			uiUtil.SetLabelColor(windowTrans, color);
			uiUtil.SetLabelMsg(windowTrans, msgLabel);
		}
	}

	protected void SetTransSprite (string transName, string sprite_name) {
		Transform windowTrans = GetTransform(transName);
		if (windowTrans != null) {
			uiUtil.SetSprite(windowTrans, sprite_name);
		}
	}

	public void SetTransActive(string transName, bool active) {
		Transform trans = GetTransform(transName);
		if (trans != null) {
			trans.gameObject.SetActive(active);
		}
	}

	protected void SetTransPosition(string transName, Vector3 ofs) {
		Transform trans = GetTransform(transName);
		if (trans != null) {
			Vector3 pos = trans.localPosition;
			pos += ofs;
			trans.localPosition = pos;
		}
	}

	protected void SetTransPlayAnim(string transName, string tag) {
		Transform trans = GetTransform(transName);
		if (trans != null) {
			uiUtil.PlayAnim(trans, tag);
		}
	}

	protected void AddSpriteHeight(Transform trans, int h) {
		EarthUISprite es = uiUtil.FindComponent<EarthUISprite>(trans, null);
		if (es != null) {
			es.height += h;
		}
	}

	public static void SetMaterialColor(GameObject go, string name, Color col) {
		if (go == null || string.IsNullOrEmpty(name)) {
			return;
		}
		
		var color = go.transform.GetComponentsInChildren<MeshRenderer>();
		foreach (var col2 in color) {
			if (col2.material == null) {
				continue;
			}
			
			col2.material.SetColor(name, col);
		}
	}

	public static void SetButtonValid(Transform btn_sprite, euiButton.eType type, bool valid, bool change_col = true) {
		if (change_col) {
			euiButton.SetSprite(btn_sprite, type, valid);
			if (btn_sprite.childCount > 0) {
				euiButton.SetLabel(btn_sprite.GetChild(0), type, valid);
			}
		}

		var col = btn_sprite.GetComponent<BoxCollider>();
		if (col != null) {
			col.enabled = valid;
		}
	}

	public static bool CheckWarnigEquip(infoEquipmentUnique infoEquip, bool rare, bool buildup, bool set, bool skillLv, bool skillRank) {
		bool isGet = false;
		if (infoEquip == null) {
			return false;
		}
		string itemId = null;
		entityItem itemData = null;
		if (infoEquip.isWeapon && infoEquip.mEquipmentWeapon != null) {
			itemId = infoEquip.mEquipmentWeapon.itemId;
		} else if (infoEquip.mEquipmentProtector != null) {
			itemId = infoEquip.mEquipmentProtector.itemId;
		}
		if (!string.IsNullOrEmpty(itemId)) {
			itemData = SingletonMonoBehaviour<dbItem>.instance.Get(itemId);
		}
		if (itemData != null) {
			// Check 2set.
			int setCnt = 0;
			int setNum = infoEquip.isWeapon ? 1 : 2;
			for (int i = 0; i < setNum; i++) {
				if (infoEquip.skillOrbCategorys[i] != eSKILL_CATEGORY.NONE && infoEquip.skillOrbIds[i] > 0) {
					setCnt++;
					infoSkillOrb skillOrb = SingletonMonoBehaviour<dbUser>.instance.GetSkillOrb(null, infoEquip.skillOrbCategorys[i], infoEquip.skillOrbIds[i]);
					if (skillOrb != null) {
						// Check skill Lv.
						if (skillLv && skillOrb.level >= WarningSkillLevel) {
							isGet = true;
						}
						
						// Check skill Rank.
						if (skillOrb.mTriggerSkill != null) {
							// Trgger skill.
							if (skillRank && skillOrb.mTriggerSkill.skillRank >= WarningSkillRank) {
								isGet = true;
							}
						} else if (skillOrb.mPassiveSkill != null) {
							// Passive skill.
							if (skillRank && skillOrb.mPassiveSkill.skillRank >= WarningSkillRank) {
								isGet = true;
							}
						}
					}
				}
			}
			
			// Check Rare.
			if (rare && itemData.rare >= WarningRare) {
				isGet = true;
			}
			
			// Check buildup.
			if (buildup && infoEquip.buildup >= WarningBuildup) {
				isGet = true;
			}
			
			// Check set.
			if (set && setCnt >= WarningSetNum) {
				isGet = true;
			}
		}
		return isGet;
	}


	public static bool CheckWarnigSkill(infoSkillOrb infoSkill, bool rare, bool skillLv, bool skillRank) {
		bool isGet = false;
		if (infoSkill == null) {
			return false;
		}
		string itemId = infoSkill.skillId;
		if (string.IsNullOrEmpty(itemId)) {
			return false;
		}
		entityItem itemData = null;
		if (!string.IsNullOrEmpty(itemId)) {
			itemData = SingletonMonoBehaviour<dbItem>.instance.Get(itemId);
		}
		if (itemData != null) {
			// Check skill Rank.
			int rank = (infoSkill.mPassiveSkill != null) ? infoSkill.mPassiveSkill.skillRank : infoSkill.mTriggerSkill.skillRank;
			if (skillRank && rank >= WarningSkillRank) {
				isGet = true;
			}
			
			// Check Rare.
			if (rare && itemData.rare >= WarningRare) {
				isGet = true;
			}
			
			// Check skill Lv.
			if (skillLv && infoSkill.level >= WarningSkillLevel) {
				isGet = true;
			}
		}
		return isGet;
	}

	public static bool CheckWarningItem(infoItem infoItem) {
		bool is_get = false;
		
		if(infoItem == null) {
			return(false);
		}
		
		var item_data = SingletonMonoBehaviour<dbItem>.instance.Get(infoItem.mItem.id);
		if(item_data != null) {
			if(item_data.rare >= WarningRareItem) {
				is_get = true;
			}
		}
		return(is_get);
	}

	protected void AddColliderButton(Transform trans, EarthUIButton.TouchAction act) {
		if (trans == null || act == null) {
			return;
		}
		float bw = uiUtil.screenWidth;
		float bh = uiUtil.screenHeight;

		var btnCol = uiUtil.AddComponent<BoxCollider>(trans, true);
		btnCol.size = new Vector3(bw / trans.localScale.x * 2, bh / trans.localScale.y * 2, 1f);
		euiButton.AddTouchEvent(trans, act);
	}

	// UIのタッチ有効無効処理
	public void ChangeColEnable(bool enable) {
		if (m_touchUI == true && enable == false) {
			UnsetEnabledColliders();
			m_touchUI = false;
		} else if (m_touchUI == false && enable == true) {
			ResetEnabledColliders();
			m_touchUI = true;
		}
	}
}
