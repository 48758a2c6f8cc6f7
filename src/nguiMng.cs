using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// NGUIを起動して管理
/// </summary>
public class nguiMng : SingletonMonoBehaviour<nguiMng>
{
	public static readonly bool IsNULL = false;

	/// <summary>
	/// NGUIを起動しているか
	/// </summary>
	public bool isInit{get; private set;}

	/// <summary>
	/// ウインドウ作成時に呼ぶUIパーツのプレハブ
	/// </summary>
	public GameObject prefabUI;
	
	/// <summary>
	/// ウインドウ作成時に呼ぶパネルのプレハブ
	/// </summary>
	public GameObject prefabPanel;

	/// <summary>
	/// フェイド用プレハブ
	/// </summary>
	public GameObject prefabFade;

	/// <summary>
	/// 内部依存スプライト用プレハブ
	/// </summary>
	public GameObject prefabSprite;

	/// <summary>
	/// バトル開始時にTrue、バトル終了後はFalse。UI側の3DモデルをOFFにする
	/// </summary>
	public bool dispOK = false;

	UnityEngine.Transform m_transform = null;
	public UnityEngine.Transform thisTrans
	{
		get
		{
			if(m_transform == null) {
				m_transform = transform;
			}
			return m_transform;
		}
	}

	UnityEngine.Transform m_ui = null;
	euiFadeMng m_fade = null;
	
	UnityEngine.Transform m_panelParent = null;
	public UnityEngine.Transform panelParent
	{
		get
		{
			if(m_panelParent == null) {
				GameObject objAnchor = GameObject.Find("UI/Root (2D)/UICamera_Default/Anchor");
				if (objAnchor != null)
				{
					m_panelParent = objAnchor.transform;
				}
			}
			return m_panelParent;
		}
	}

	int? m_layerU3D = null;
	public int layerUI
	{
		get
		{
			if(m_layerU3D == null) {
				m_layerU3D = LayerMask.NameToLayer("ui");
			}
			return m_layerU3D.Value;
		}
	}

	int? m_layerO3D = null;
	public int layerUIAfter3D
	{
		get
		{
			if(m_layerO3D == null) {
				m_layerO3D = LayerMask.NameToLayer("ui_after3d");
			}
			return m_layerO3D.Value;
		}
	}

	/// <summary>
	/// Panel
	/// </summary>
	List<UIPanel> m_panels = null;
	/// <summary>
	/// obsolete ： Sceneをスタック管理したい可能性
	/// </summary>
	List<euiScene> m_scenes = null;

	/// <summary>
	/// main loopでタッチ。何度もcallbackをさせない。
	/// </summary>
	bool m_touchFlag = false;
	/// <summary>
	/// main loopでタッチ。何度もcallbackをさせない。
	/// </summary>
	bool m_pressBackKey = false;
	/// <summary>
	/// NGUIイベント、有効無効でカメラは使っているらしい
	/// </summary>
	UICamera[] m_uiCameras;

	bool m_loadedSkillIcon = false;
	nguiObject m_scrollBar = null;
	nguiLoaderBase[] m_font = null;
	nguiObject[] m_preloadMsgUI = null;

	public string missionObjID;
	public string missionLabelID;
	public entityDungeon missionEntity;

	public bool useOffsetMainCam = false;

	bool m_active3D = false;

	public objUnit touchedUnit;

	public bool forceCanSlide = false;

	public void Clear() 
	{
		Scene.instance.cbMaintenance = null;

		if(QuestMng.IsInstance()) {
			QuestMng.instance.RegisterCallbackAchieve(null);
		}

		if(SubPartyMng.IsInstance()) {
			SubPartyMng.instance.startCallback -= euiSceneMng.instance.OnStartMission;
			SubPartyMng.instance.endCallback -= euiSceneMng.instance.OnEndMission;
		}

		nguiObject.onInstantiate = null;

		msgMng.getMemberName = null;

		if(m_update != null) {
			StopCoroutine(m_update);
			m_update = null;
		}

		if(m_start != null) {
			StopCoroutine(m_start);
			m_start = null;
		}

		while(m_scenes != null) {
			if(m_scenes.Count == 0) break;
			euiScene scene = m_scenes[0];
			m_scenes.RemoveAt(0);
			scene.EndScene();
		}
		m_scenes = null;

		while(m_panels != null) {
			if(m_panels.Count == 0) break;
			RemoveScenePanel(m_panels[0]);
		}
		m_panels = null;

		missionObjID = null;
		missionLabelID = null;
		missionEntity = null;

		if(m_backButtons != null) {
			m_backButtons.Clear();
			m_backButtons = null;
		}
		if(m_closeButtons != null) {
			m_closeButtons.Clear();
			m_closeButtons = null;
		}

		if(IsFade()){
			FadeIn(DefaultFadeTime);
		}

		if(m_loadedSkillIcon) {
			uiUtil.UnloadSkillIcons();
			uiUtil.UnloadSkillIconsMini();
			uiUtil.UnloadSkillIconsRank();
			m_loadedSkillIcon = false;
		}

		if(m_scrollBar != null) {
			m_scrollBar.Unload();
			m_scrollBar = null;
		}

		if(m_preloadMsgUI != null) {
			for(int i=m_preloadMsgUI.Length-1; 0<=i; i--) {
				m_preloadMsgUI[i].Unload();
			}
			m_preloadMsgUI = null;
		}

		if(nguiSpriteMng.IsInstance()){ nguiSpriteMng.instance.UnloadAll(); }
		if(nguiResourceMng.IsInstance()){ nguiResourceMng.instance.UnloadAll(); }
		if(euiAvatarSpriteMng.IsInstance()) { euiAvatarSpriteMng.instance.UnloadAll(); }

		m_font = null;

		EarthUISprite.prefabSprite = null;
		EarthUISprite.UnloadMaterialAll();

		EarthUIAnimator.OnLateUpdate = null;
		EarthUISlider.CanSlide = null;

		EarthUIUtil.ClearNameId();
		Earth.UI.buyStamina = false;

		useOffsetMainCam = false;

		ResetTouchFlag();

		dispOK = false;
		isInit = false;
	}

	void Start() 
	{
		isInit = false;
		Init();
	}
	void Init()
	{
		ClearLoadingOP();

		if(prefabUI == null){ return; }

		if(m_ui == null) {
			GameObject uiRoot = Instantiate(prefabUI);
			uiRoot.name = "UI";
			m_ui = uiRoot.transform;

			m_uiCameras = m_ui.GetComponentsInChildren<UICamera>(true);
			for(int i=m_uiCameras.Length-1; 0<=i; i--) {
				m_uiCameras[i].allowMultiTouch = false;
			}

			int maxHeight = Mathf.CeilToInt(uiUtil.screenHeight);
			UIRoot[] roots = m_ui.GetComponentsInChildren<UIRoot>(true);
			for(int i=roots.Length-1; 0<=i; i--) {
				roots[i].maximumHeight = maxHeight;
			}

			UICameraParamSetup();
		}

		CameraSwitcher[] switchers = m_ui.GetComponentsInChildren<CameraSwitcher>();
		if(switchers != null) {
			for(int i=0, count= switchers.Length; i<count; i++) {
				if (switchers[i].name == "MissionCamera")
				{
					Switcher.instance.missionCam = switchers[i];
					break;
				}
			}
		}

		CreateFadePanel();

		TextAsset info = null;
		info = Resources.Load<TextAsset>("UI/Info/uiapp_info_res");
		if(info != null) {
			if(nguiResourceMng.resInfoInApp == null) {
				nguiResourceMng.resInfoInApp = new EarthUIResInfo();
			}
			nguiResourceMng.resInfoInApp.SetInfoData(info.bytes);
			Resources.UnloadAsset(info);
			info = null;
		}
		info = Resources.Load<TextAsset>("UI/Info/uiapp_info_sprite");
		if(info != null) {
			EarthUISpriteInfoMng.instance.SetInfoData(info.bytes);
			Resources.UnloadAsset(info);
			info = null;
		}

		EarthUISprite.prefabSprite = prefabSprite;

		EarthUILabel.OutlineScale = uiUtil.screenScale;

		EarthUIButton.callbackAlways = euiButtonMng.instance.OnTouchButton;
		EarthUIButton.isValid = euiButtonMng.instance.IsValidButton;

		EarthUISlider.CanSlide = CanSlide;

		euiSceneRenderQueue.Init();

		nguiObject.onInstantiate = OnInstantiate;
		nguiObject.setParentOfInstance = SetParentOfInstance;
		msgMng.getMemberName = GetMemberName;
	}
	
	bool CanLoad()
	{
		if(m_ui == null){return false;}
		if(m_update != null){return false;}
		if(isInit){ return false; }
		return true;
	}

	//読み中はTrue
	public bool IsLoading()
	{
		return m_update != null;
	}

	IEnumerator m_update = null;
	IEnumerator m_start = null;

	/// <summary>
	/// 起動時に共通で呼ぶ項目を先読み
	/// </summary>
	public void Load() 
	{
		if(CanLoad()) {
			
			ClearLoadingOP();

			m_update = UpdateLoad();
			StartCoroutine(m_update);
		}
	}

	public int preLoadPri = 20;

	private IEnumerator UpdateLoad()
	{
		nguiLoaderBase infoLoader = nguiResourceMng.instance.Load("uiinfo_sprite", eUIResType.InfoSprite, 10);
		while(infoLoader != null) {
			if(infoLoader.isLoaded) {
				if(infoLoader.isSuccess) {
					TextAsset data = (infoLoader.asset as TextAsset);
					if(data != null) {
						EarthUISpriteInfoMng.instance.AddInfoData(data.bytes);
					}
					nguiResourceMng.instance.Unload(infoLoader);
				}
				break;
			}
			yield return null;
		}

		while(!msgMng.instance.isEnable) {
			yield return null;
		}
		Scene.instance.cbMaintenance = euiSceneMng.instance.DispInfomationMsg;

		QuestMng.instance.RegisterCallbackAchieve(Earth.UI.UpdateQuest);

		SubPartyMng.instance.startCallback += euiSceneMng.instance.OnStartMission;
		SubPartyMng.instance.endCallback += euiSceneMng.instance.OnEndMission;

        dbPlantUser.instance.CBProductComplete(OnChangeProducts);
        dbPlantUser.instance.CBProductOutOfStock(OnChangeProducts);

		if(m_scrollBar == null) {
			m_scrollBar = new nguiObject("Scroll_Bar", preLoadPri);
			while(!m_scrollBar.isLoaded) yield return null;
		}

		for(int i=euiButton.ButtonSprites.Length-1; 0<=i; i--) {
			string button = euiButton.ButtonSprites[i];
			nguiSpriteMng.instance.PreLoad(button);
			while(!nguiSpriteMng.instance.IsLoaded(button)) yield return null;
		}

		if(m_font == null) 
		{
			m_font = new nguiLoaderBase[2];
			m_font[0] = nguiResourceMng.instance.Load(Earth.FontName.Get(eFontDynamic.bold), eUIResType.Font, preLoadPri);
			m_font[1] = nguiResourceMng.instance.Load(Earth.FontName.Get(eFontDynamic.normal), eUIResType.Font, preLoadPri);

			while(!m_font[0].isLoaded) { yield return null; }
			while(!m_font[1].isLoaded) { yield return null; }
		}

		m_update = null;
	}

	public void LoadAfterTitle()
	{
		if(CanLoad()) {
			m_update = UpdateLoadAfterTitle();
			StartCoroutine(m_update);
		}
	}

	private IEnumerator UpdateLoadAfterTitle()
	{
		if(!m_loadedSkillIcon) {
			m_loadedSkillIcon = true;
			uiUtil.LoadSkillIcons(preLoadPri);
			uiUtil.LoadSkillIconsMini(preLoadPri);
			uiUtil.LoadSkillIconsRank(preLoadPri);
			while(!uiUtil.IsLoadedSkillIcons() || !uiUtil.IsLoadedSkillIconsMini() || !uiUtil.IsLoadedSkillIconsRank()) {
				yield return null;
			}
		}

		if(m_preloadMsgUI == null) {
			string[] filenames = euiMsgWindow.GetLoadList();
			if(filenames != null) {
				int count = filenames.Length;
				m_preloadMsgUI = new nguiObject[count];
				for(int i=0; i<count; ++i) {
					m_preloadMsgUI[i] = new nguiObject(filenames[i], preLoadPri);
				}
			}
		}

		eITEMCATEGORY[] cats = {
			eITEMCATEGORY.NONE,     eITEMCATEGORY.HIDDEN_TREASURE,
			eITEMCATEGORY.USE,      eITEMCATEGORY.FACE,         eITEMCATEGORY.TITLE,
		};

		List<infoItem> list = null;
		List<string> itemIds = new List<string>();

		while(!dbUser.instance.IsValid()){ yield return null; }
		for(int i=cats.Length-1; 0<=i; i--) {
			list = dbUser.instance.GetItems(cats[i]);
			if(list != null) {
				for(int j=list.Count-1; 0<=j; j--) {
					itemIds.Add(list[j].mItem.iconFilename);
				}
			}
			list = null;
		}

		for(int i=itemIds.Count-1; 0<=i; i--) {
			nguiSpriteMng.instance.PreLoad(itemIds[i]);
		}

		while(itemIds != null) {
			
			bool loaded = true;
			for(int i=itemIds.Count-1; 0<=i; i--) {
				if(!nguiSpriteMng.instance.IsLoaded(itemIds[i])) {
					loaded = false;
					break;
				}
			}

			if(loaded) break;
			yield return null;
		}

		isInit = true;
		m_update = null;
	}

	void Update() 
	{
		if(isInit) {
			euiSceneMng.instance.UpdateScenes(m_scenes);
		}
		
		OnPressBackKey(Input.GetKey(KeyCode.Escape));

		euiSceneMng.instance.UpdateSessionView();

		if(OnUpdate != null) {
			OnUpdate();
		}
	}

	public Action OnUpdate;
	public Action OnLateUpdate;

	void LateUpdate()
	{
		UpdateScenePanels();

		if(OnLateUpdate != null) {
			OnLateUpdate();
		}

		if(EarthUIAnimator.OnLateUpdate != null) {
			EarthUIAnimator.OnLateUpdate();
		}
	}

	public void OnEnable()
	{
		UICamera.fallThrough = gameObject;
		UICamera.onPress += OnUICameraPress;
	}

	public void OnDisable()
	{
		UICamera.fallThrough = null;
		UICamera.onPress -= OnUICameraPress;
	}

	public UIPanel CreatePanelObject(int renderQueue)
	{
		return CreatePanelObject("Panel_"+renderQueue, renderQueue);
	}
	public UIPanel CreatePanelObject(string objName, int renderQueue)
	{
		int layer = euiRenderQueue.ToLayer(renderQueue);

		GameObject panelObj = (prefabPanel != null) ? Instantiate(prefabPanel) :null;
		if(panelObj == null){ panelObj = new GameObject(); }

		Transform trans = panelObj.transform;
		trans.parent = panelParent;

		InitGameObject(panelObj, layer);
		panelObj.name = objName;

		UIPanel panel = panelObj.GetComponent<UIPanel>();
        if(panel == null) {
			panel = panelObj.AddComponent<UIPanel>();
		}
		panel.renderQueue = UIPanel.RenderQueue.StartAt;
		panel.startingRenderQueue = renderQueue;
		panel.depth = renderQueue;

		return panel;
	}

	public UIPanel GetScenePanel(int renderQueue)
	{
		if(m_panels != null) {
			for(int i=m_panels.Count-1; 0<=i; i--) {
				if(m_panels[i].startingRenderQueue == renderQueue) {
					return m_panels[i];
				}
			}
		}
		return null;
	}

	public UIPanel AddScenePanel(int renderQueue)
	{
		UIPanel panel = GetScenePanel(renderQueue);
		if(panel == null) {
			panel = CreatePanelObject(renderQueue);
			if(m_panels == null) m_panels = new List<UIPanel>();
			m_panels.Add(panel);
		}
		return panel;
	}

	public void RemoveScenePanel(UIPanel panel)
	{
		if(m_panels != null && panel != null) {
			m_panels.Remove(panel);
			Destroy(panel.gameObject);
		}
	}

	public T AddScene<T>(int renderQueue = -1) where T : euiScene
	{
		if(renderQueue < 0){ renderQueue = euiSceneRenderQueue.GetDefault<T>(); }

		GameObject sceneObj = CreateGameObject(typeof(T).Name, euiRenderQueue.ToLayer(renderQueue));
		T scene = sceneObj.AddComponent<T>();
		scene.InitLayout();

		if(m_scenes == null) m_scenes = new List<euiScene>();
		m_scenes.Add(scene);

		SetRenderQueue(scene, renderQueue);

		return scene;
	}

	public T StartScene<T>(int renderQueue = -1) where T : euiScene
	{
		T scene = AddScene<T>(renderQueue);
		scene.StartScene();
		return scene;
	}

	public T GetScene<T>() where T : euiScene
	{
		if(m_scenes != null) {
			for(int i=0; i<m_scenes.Count; ++i) {
				T t = m_scenes[i] as T;
				if(t != null) {
					return t;
				}
			}
		}
		return null;
	}

	public euiScene GetScene(string typename)
	{
		if(m_scenes != null) 
		{
			if(string.IsNullOrEmpty(typename)) {
#if UNITY_EDITOR
				Logger.LogWarning("[euiScene]typename is empty.");
#endif
			}
			else {
				euiScene scene;
				for(int i=m_scenes.Count-1; 0<=i; i--) {
					scene = m_scenes[i];
					if( scene != null && scene.name == typename ) {
						return scene;
					}
				}
			}
		}
		return null;
	}

	public T[] GetScenes<T>() where T : euiScene
	{
		List<T> vals = new List<T>();
		if(m_scenes != null) {
			T t = null;
			foreach(euiScene scene in m_scenes) {
				t = scene as T;
				if(t != null) {
					vals.Add(t);
				}
			}
		}

		T[] ret = vals.ToArray();
		vals.Clear();
		vals = null;
		return ret;
	}

	public euiScene[] GetScenes(string typename)
	{
		List<euiScene> vals = new List<euiScene>();
		if(m_scenes != null) 
		{
			euiScene scene;
			for(int i=m_scenes.Count-1; 0<=i; i--) {
				scene = m_scenes[i];
				if( scene != null && scene.name == typename ) {
					vals.Add(scene);
				}
			}
		}

		euiScene[] ret = vals.ToArray();
		vals.Clear();
		vals = null;
		return ret;
	}

	public List<euiScene> GetScenes()
	{
		return m_scenes;
	}

	private euiScene[] GetScenesCallOK()
	{
		List<euiScene> vals = euiButtonMng.instance.callbackEnabled ? m_scenes : m_validScenes;
		return (vals != null) ? vals.ToArray() : null;
	}
	
	public void RemoveScene(euiScene scene)
	{
		if(m_scenes != null && scene != null) {
			UIPanel panel = scene.panel;

			bool remove = true;
			
			for(int i=m_scenes.Count-1; 0<=i; i--) {
				if(m_scenes[i] == scene) {
					m_scenes.RemoveAt(i);
				}
				else if(m_scenes[i].panel == panel) {
					remove = false;
				}
			}

			uiUtil.SetActive(scene.gameObject, false);
			Destroy(scene.gameObject);

			if(remove) {
				RemoveScenePanel(panel);
			}
		}
	}

	public void RemoveScene<T>() where T : euiScene
	{
		T scene = GetScene<T>();
		if(scene != null) {
			RemoveScene(scene);
		}
	}

	public T AddMissingScene<T>(int renderQueue = -1) where T : euiScene
	{
		T t = GetScene<T>();
		if(t == null) {
			t = AddScene<T>(renderQueue);
		}
		return t;
	}

	public T StartMissingScene<T>(int renderQueue = -1) where T : euiScene
	{
		T t = GetScene<T>();
		if(t == null) {
			t = AddScene<T>(renderQueue);
			t.StartScene();
		}
		return t;
	}

	public void EndScene<T>() where T : euiScene
	{
		T scene = GetScene<T>();
		if(scene != null) {
			scene.EndScene();
		}
	}

	public int GetRenderQueue<T>() where T : euiScene
	{
		T scene = GetScene<T>();
		if(scene != null) {
			return scene.renderQueue;
		}
		return euiSceneRenderQueue.GetDefault<T>();
	}
	
	public void SetRenderQueue<T>(int renderQueue) where T : euiScene
	{
		T[] scenes = GetScenes<T>();
		if(scenes != null) {
			foreach(var ele in scenes) {
				SetRenderQueue(ele, renderQueue);
			}
		}
	}

	public void SetRenderQueueDefault<T>() where T : euiScene
	{
		SetRenderQueue<T>(euiSceneRenderQueue.GetDefault<T>());
	}
	public void SetRenderQueueDefault(euiScene scene)
	{
		SetRenderQueue(scene, euiSceneRenderQueue.GetDefault(scene.GetType()));
	}

	class RenderQueueUpdater
	{
		public euiScene scene;
		public IEnumerator ie;
		public RenderQueueUpdater(euiScene _scene, IEnumerator _ie)
		{
			scene = _scene; ie = _ie;
		}
	}
	List<RenderQueueUpdater> m_rqUpdater = new List<RenderQueueUpdater>();

	private void StopRenderQueueUpdate(euiScene scene)
	{
		RenderQueueUpdater rqu;
		for(int i=m_rqUpdater.Count-1; 0<=i; i--) {
			rqu = m_rqUpdater[i];
			if(rqu.scene == scene || rqu.scene == null) {
				StopCoroutine(rqu.ie);
				rqu.ie = null;
				rqu.scene = null;
				m_rqUpdater.RemoveAt(i);
			}
		}
	}

	public void SetRenderQueue(euiScene scene, int renderQueue)
	{
		//changeしないと新規作成などもしたいので=入れない
		if(scene != null && scene.renderQueue != renderQueue) {
			UIPanel panelPrev = scene.panel;

			UIPanel panelNext = AddScenePanel(renderQueue);

			scene.InitPanel(renderQueue, panelNext);

			if(m_scenes != null) {
				m_scenes.Sort(CompareScenes);
			}

			// 削除途中で、Panelが移動するとスプライトカリングがズレるので更新を待つ

			StopRenderQueueUpdate(scene);
			if(CanSetRenderQueue(scene, panelPrev, panelNext)) {
				SetRenderQueueImpl(scene, renderQueue, panelPrev, panelNext);
			}
			else {
				var ie = SetRenderQueueUpdate(scene, renderQueue, panelPrev, panelNext);
				var rqu = new RenderQueueUpdater(scene, ie);
				m_rqUpdater.Add(rqu);
				StartCoroutine(ie);
			}
		}
	}

	private bool CanSetRenderQueue(euiScene scene, UIPanel panelPrev, UIPanel panelNext) 
	{
		bool ret = 
				scene != null 	 	// null sceneは不可
			&& ((panelPrev == null) 	// 移動元のpanelがnullなら大丈夫
			|| ((panelNext != null) 	// 移動先のpanelがnullなら不可
			&& (panelNext.IsStarted() // updateが走ったことがある（=active状態でのupdateが起きている）ならもう大丈夫
			|| !scene.IsActive())))  	// 非アクティブなら大丈夫
			;
		return ret;
	}


	private IEnumerator SetRenderQueueUpdate(euiScene scene, int renderQueue, UIPanel panelPrev, UIPanel panelNext)
	{
		while(scene != null && panelNext != null) {
			if(CanSetRenderQueue(scene, panelPrev, panelNext)) {
				SetRenderQueueImpl(scene, renderQueue, panelPrev, panelNext);
				break; //while loop
			}
			yield return null;
		}
		StopRenderQueueUpdate(scene);
		yield break;
	}

	private void SetRenderQueueImpl(euiScene scene, int renderQueue, UIPanel panelPrev, UIPanel panelNext)
	{
		if(scene != null && panelNext != null) {
			uiUtil.ChangeUIPanel(scene.trans, panelNext);
			if(panelPrev != null) {
				if(panelPrev.transform.childCount == 0) {
					RemoveScenePanel(panelPrev);
				}
			}
		}
	}

	private void UpdateScenePanels()
	{
		if(m_scenes != null && m_panels != null) {
			UIPanel panelCur = null;

			bool act3d;
			act3d = m_fade == null ? false : m_fade.IsActiveAfter3D();

			bool panelCurActive = false;
			bool panelNextActive;
			for(int i=m_scenes.Count-1; 0<=i; i--) {
				panelNextActive = m_scenes[i].IsActive();
				if(panelCur == null) {
					panelCur = m_scenes[i].panel;
					panelCurActive = panelNextActive;
				}

				if(panelCur != m_scenes[i].panel) {
					if(panelCur != null) {
						panelCur.enabled = panelCurActive;
						if(panelCurActive && panelCur.gameObject.layer == layerUIAfter3D) {
							act3d = true;
						}
					}
					panelCur = m_scenes[i].panel;
					panelCurActive = panelNextActive;
				}
				else if(panelNextActive) {
					panelCurActive = true;
				}
			}
			if(panelCur != null) {
				panelCur.enabled = panelCurActive;
				if(panelCurActive && panelCur.gameObject.layer == layerUIAfter3D) {
					act3d = true;
				}
			}

			if(m_active3D != act3d) {
				m_active3D = act3d;
				if(m_active3D) {
					uiCameraMng.instance.StartAfter3DCamera();
				}
				else {
					uiCameraMng.instance.EndAfter3DCamera();
				}
			}
		}
	}
	int CompareScenes(euiScene s1, euiScene s2)
	{
		return s1.renderQueue.CompareTo(s2.renderQueue);
	}

	public GameObject CreateGameObject(int layer = -1)
	{
		GameObject newObject = new GameObject();
		InitGameObject(newObject, layer);
		return newObject;
	}

	public GameObject CreateGameObject(string name, int layer = -1)
	{
		GameObject newObject = new GameObject(name);
		InitGameObject(newObject, layer);
		return newObject;
	}

	public void InitGameObject(GameObject obj, int layer = -1)
	{
		Transform trans = obj.transform;
		trans.localPosition = Vector3.zero;
		trans.localRotation = Quaternion.identity;
		trans.localScale = Vector3.one;

		int l = (layer < 0) ? gameObject.layer : layer;
		uiUtil.SetLayer(obj, l);
	}

	/// <summary>
	/// GameObjectをPrefabとしてインスタンスを生成した時にnguiMngの影響がつくように<br/>
	/// 有効なUISprite, UILabelがあるがダミーになっているので実体が読まれていない場合は<br/>
	/// ダミーのスプライトを貼る
	/// </summary>
	/// <param name="trans">inst.transform</param>
	/// <param name="inApp">inst is fixed inApp</param>
	private void OnInstantiate(Transform trans, bool inApp)
	{
		trans.localPosition = Vector3.zero;
		trans.localRotation = Quaternion.identity;
		trans.localScale = Vector3.one;

		EarthUISprite[] sprs = trans.GetComponentsInChildren<EarthUISprite>(true);
		foreach(var spr in sprs) {
			if(spr != null) {
				if(!inApp) {
					uiUtil.SetSpriteDummy(spr);
				}
				spr.fWidth = 0f;
				spr.fHeight = 0f;
			}
		}
	}

	private void SetParentOfInstance(Transform trans, Transform parent)
	{
		if(parent == null) {
			parent = nguiMng.instance.panelParent;
		}
		if(parent != null) {
			uiUtil.SetParent(trans, parent);
		}
	}

	private string GetMemberName(int index)
	{
		if(dbMember.IsInstance()) {
			entityMember member = dbMember.instance.Get(index-1);
			if(member != null) {
				return member.name;
			}
		}
		return null;
	}

	/// <summary>
	/// NGUIが動いているかどうか
	/// </summary>
	public bool IsRunning(bool usagiya = false)
	{
		if(IsPlayScene<euiMapScaleBar>()){ return true; }

		if(IsPlayScene<euiBase>() || (!usagiya && IsPlayScene<BaseMng>())){
			return true;
		}
		if(euiSceneMng.instance.isTitle){ return true; }
		if(IsPlayScene<euiCharaMake>()){ return true; }
		if(!SingletonMonoBehaviour<GacyaMng>.instance.IsSequenceEnd()){
			return true;
		}
		if(IsFade()){ return true; }

		return m_touchFlag;
	}

	public bool IsRunnningMapUI()
	{
		return IsPlayScene<euiMapObjMng>();
	}

	private void OnUICameraPress(GameObject obj, bool isPress)
	{
		m_touchFlag = false;
		if(isPress) {
			if(obj != null && obj.GetComponent<UIRoot>() == null && obj.GetComponentInParent<euiMapObjMng>() == null) {
				m_touchFlag = true;
			}
		}
		euiSceneMng.instance.OnUICameraPress(obj, isPress);
	}
	private void ResetTouchFlag()
	{
		m_touchFlag = false;
	}


	public bool IsPlayScene<T>() where T : euiScene
	{
		T scene = GetScene<T>();
		if(scene != null) {
			return scene.IsPlay();
		}
		return false;
	}

	private bool m_canTouch = true;
	private bool m_canTouchCache = true;
	public bool canTouch
	{
		get
		{
			return m_canTouch;
		}
		set
		{
			bool tempCT = value;
			m_canTouchCache = tempCT;

			if(canTouchForce) { tempCT = true; }
			m_canTouch = tempCT;

			if(m_uiCameras != null) {
				bool useTouch = tempCT ? (SystemUtil.IsOS(eOSKind.iPhone) || SystemUtil.IsOS(eOSKind.Android)) : false;
				bool useMouse = tempCT ? (!useTouch) : false;
				foreach(UICamera uiCam in m_uiCameras) {
					if(uiCam != null) {
						uiCam.useTouch = useTouch;
						uiCam.useMouse = useMouse;
					}
				}
				ResetTouchFlag();
			}
		}
	}

	public bool canTouchForce
	{
		get
		{
			return Earth.Dialog.IsDisp();
		}
	}

	public void UpdateCanTouch()
	{
		canTouch = m_canTouchCache;
	}

	public Vector3 offsetMainCam = Vector3.zero;
	/// <summary>
	/// highTimevalueのスライダーが同時に動くのを防ぐ
	/// </summary>
	public bool CanSlide()
	{
		return !EarthUIButton.IsLongPress() && (euiButtonMng.instance.callbackEnabled || forceCanSlide);
	}

	public void WaitSceneOP(euiScene scene)
	{
		if(scene != null) {
			if(m_opScenes == null) {
				m_opScenes = new List<euiScene>();
			}
			if(!m_opScenes.Contains(scene)) {
				m_opScenes.Add(scene);
			}
			m_opStart = true;
		}
	}

	bool m_opStart = false;
	List<euiScene> m_opScenes = null;
	public bool IsLoadingOP()
	{
		if(!m_opStart) {return true;}
		if(m_opScenes != null) {
			euiScene scene;
			for(int i=m_opScenes.Count-1; 0<=i; i--) {
				scene = m_opScenes[i];
				if(scene != null && !scene.isInit){ return true; }
			}
			m_opScenes.Clear();
			m_opScenes = null;
		}
		return false;
	}
	public void EndLoadingOP()
	{
		m_opStart = true;
		if(m_opScenes != null) {
			m_opScenes.Clear();
			m_opScenes = null;
		}
	}
	public void ClearLoadingOP()
	{
		m_opStart = false;
		if(m_opScenes != null) {
			m_opScenes.Clear();
			m_opScenes = null;
		}
	}

	public T StartSceneOP<T>(int renderQueue = -1) where T : euiScene
	{
		T scene = StartScene<T>(renderQueue);
		WaitSceneOP(scene);
		return scene;
	}
	public T StartMissingSceneOP<T>(int renderQueue = -1) where T : euiScene
	{
		T scene = GetScene<T>();
		WaitSceneOP(scene);
		return (scene != null) ? scene : StartSceneOP<T>(renderQueue);
	}

	public bool IsInitScene<T>() where T : euiScene
	{
		T scene = GetScene<T>();
		return (scene != null) ? scene.isInit : true;
	}

	public void DispScene<T>() where T : euiScene
	{
		T scene = GetScene<T>();
		if(scene != null) {
			scene.Disp();
		}
	}
	public void DispOffScene<T>() where T : euiScene
	{
		T scene = GetScene<T>();
		if(scene != null) {
			scene.DispOff();
		}
	}
	public void DispSceneByLua<T>() where T : euiScene
	{
		T scene = GetScene<T>();
		if(scene != null) {
			scene.DispByLua();
		}
	}
	public void DispOffSceneByLua<T>() where T : euiScene
	{
		T scene = GetScene<T>();
		if(scene != null) {
			scene.DispOffByLua();
		}
	}
	public bool IsDispScene<T>() where T : euiScene
	{
		T scene = GetScene<T>();
		return (scene != null) ? scene.IsDisp() : false;
	}
	public bool IsActiveScene<T>() where T : euiScene
	{
		T scene = GetScene<T>();
		return (scene != null) ? scene.IsActive() : false;
	}
	
	public void DispScenes()
	{
		if(m_scenes != null) {
			euiScene scene;
			for(int i=m_scenes.Count-1; 0<=i; i--) {
				scene = m_scenes[i];
				if(scene != null) {
					scene.Disp();
				}
			}
		}
	}
	public void DispOffScenes()
	{
		DispOffScenesWithout(null);	
	}
	public void DispOffScenesWithout(euiScene sceneDisp)
	{
		if(m_scenes != null) {	
			euiScene scene;
			for(int i=m_scenes.Count-1; 0<=i; i--) {
				scene = m_scenes[i];
				if(scene != null) {

					if(sceneDisp == null || scene != sceneDisp) {
						scene.DispOff();
					}
				}
			}
		}
	}

	//フェードを持つパネルを作る
	private void CreateFadePanel()
	{
		if(prefabFade != null && m_fade == null) {
			m_fade = new euiFadeMng();
			
			UIPanel panelFade = CreatePanelObject("FadePanel", 0);
			euiFadePanel eFade = panelFade.gameObject.AddComponent<euiFadePanel>();
			GameObject objFade = Instantiate(prefabFade) as GameObject;
			eFade.SetFadeObject(objFade, panelFade);
			eFade.FadeTo(DefaultFadeTo, 0f);

			UIPanel panelBlur = CreatePanelObject("BlurPanel", 0);
			if(DynamicScriptMng.failure) {
				modelController = null;
			}
			else {
				modelController = panelBlur.gameObject.AddComponent<PartyTopModelController>();
				modelController.partyNum = 1;
				modelController.capture = true;
				modelController.Initialize();
			}

			euiBlurPanel eBlur = panelBlur.gameObject.AddComponent<euiBlurPanel>();
			GameObject objBlur = Instantiate(prefabFade) as GameObject;
			eBlur.SetFadeObject(objBlur, panelBlur, modelController);
			eBlur.FadeTo(0f, 0f);

			if(modelController != null) {
				modelController.Unload();
			}

			m_fade.SetPanel(eFade, eBlur);
			m_fade.SetObject(objFade, objBlur);
		}
	}

	public euiFadeMng fadeMng { get { return m_fade; } }

	/// <summary>
	/// フェイド中かどうか
	/// </summary>
	public bool IsFade()
	{
		if(m_fade != null) {
			return m_fade.IsActive();
		}
		return false;
	}
	public bool IsFade(euiScene scene)
	{
		return (m_fade != null) ? m_fade.SceneExists(scene) && m_fade.IsActive() : false;
	}

	/// <summary>
	/// フェイド中かどうか
	/// </summary>
	public bool IsFadeBlur()
	{
		return (m_fade != null) ? m_fade.IsActive(true) : false;
	}
	public bool IsFadeBlack()
	{
		return (m_fade != null) ? m_fade.IsActive(false) : false;
	}
	public bool IsFadePlay()
	{
		if(m_fade != null) {
			return m_fade.IsPlay();
		}
		return false;
	}

	private const float DefaultFadeTo = 1f;
	private const float DefaultFadeTime = 0.375f;

	/// <summary>
	/// fadeTo : 1 で黒画面になる
	/// </summary>
	public void FadeOut(euiScene scene, float fadeTo = DefaultFadeTo, float fadeTime = DefaultFadeTime)
	{
		if(m_fade != null) {
			m_fade.FadeOut(scene, fadeTo, fadeTime);
		}
	}

	public void FadeOut(int renderQueue, float fadeTo = DefaultFadeTo, float fadeTime = DefaultFadeTime)
	{
		if(m_fade != null) {
			m_fade.FadeOut(renderQueue, fadeTo, fadeTime);
		}
	}

	public void FadeIn(euiScene scene, float fadeTime = DefaultFadeTime)
	{
		if(m_fade != null) {
			m_fade.FadeIn(scene, fadeTime);
		}
	}

	public void FadeIn(float fadeTime = DefaultFadeTime)
	{
		if(m_fade != null) {
			m_fade.FadeIn(fadeTime);
		}
	}

	public void FadeTo(bool blur, int renderQueue, float fadeTo = DefaultFadeTo, float fadeTime = DefaultFadeTime)
	{
		if(m_fade != null) {
			m_fade.FadeTo(blur, fadeTo, fadeTime, renderQueue);
		}
	}

	public bool GetFadeRenderQueue(bool blur, out int rq)
	{
		if(m_fade != null) {
			if(blur) {
				if(m_fade.blurPanel != null) {
					rq = m_fade.blurPanel.renderQueue;
					return true;
				}
			}
			else {
				if(m_fade.fadePanel != null) {
					rq = m_fade.fadePanel.renderQueue;
					return true;
				}
			}
		}
		rq = -1;
		return false;
	}

	public bool GetFadeAlpha(bool blur, out float a)
	{
		if(m_fade != null) {
			if(blur) {
				if(m_fade.blurPanel != null) {
					a = m_fade.blurPanel.alphaNext;
					return true;
				}
			}
			else {
				if(m_fade.fadePanel != null) {
					a = m_fade.fadePanel.alphaNext;
					return true;
				}
			}
		}
		a = -1f;
		return false;
	}

	public void FadeCapture()
	{
		if(m_fade != null && m_fade.blurPanel != null) {
			m_fade.blurPanel.Capture();
		}
	}

	public void FadeOutDialog(euiScene dialog)
	{
		if(m_fade != null && dialog != null) {
			m_fade.FadeDialog(dialog, true);
		}
	}

	public void FadeInDialog(euiScene dialog)
	{
		if(m_fade != null && dialog != null) {
			m_fade.FadeDialog(dialog, false);
		}
	}

	public static float GetDefaultFadeTime()
	{
		return DefaultFadeTime;
	}

	public void TouchObjectModelPress(GameObject modelObj)
	{
		
	}
	public void TouchObjectModelRelease(GameObject modelObj)
	{
	}

	/// <summary>
	/// objUnitのタッチ　について野良オブジェは（仮に）mapBuilderから直接飛んでくるのでここが使われる
	/// </summary>
	/// <param name="unit"></param>
	public void TouchObjectModelRelease(objUnit unit = null)
	{
		if(unit == null) {
			return;
		}

		Transform trans = unit.transform;
		nguiInfoWinData data = new nguiInfoWinData {
			objType = nguiInfoWinData.ObjType.ObjModel,
			goalPos = trans.position,
			objId = trans.parent.parent.parent.gameObject.name,
		};

		// 先にトリガー呼んで情報ウインドウ変更されたら、トリガー無しにする
		ScenarioMng.instance.CallTrigger(Scenario.TRIGGER_TYPE.OBJECT_TOUCH, data.objId);

		// 野良ポイントならば、情報じゃなくてタイトルだけ出す
		objMap map = dbObjMap.instance.Get(data.objId);
		if(map != null) {
			int partyNum = GetPartyNum(data.objId);
			objKind kind = unit.GetKind();
			if(kind.id == "FloatBase" || kind.id == "treasurebox01" || 0 < partyNum) {
				return;
			}
			else {
				bool isDispPinInfo = true;
				
				data.msgId = unit.GetLabelID();
				
				nav.navRouteUser user = navMng.instance.GetUser(1);
				if(user.IsTravel()) {
					isDispPinInfo = false;
				}

				if(!earthUI.instance.enableDropPin){
					isDispPinInfo = false;
				}
				
				if(isDispPinInfo) {
					euiObjInfo win = StartMissingScene<euiObjInfo>();
                    if(win != null){ win.Disp(unit, data); }
				}
			}
		}
	}


	private int GetPartyNum(string objid)
	{
		if(!string.IsNullOrEmpty(objid)) {
			if(objid == objMng.instance.GetObjectIDFromParty(1)) {
				return 1;
			}
		}
		return 0;
	}

	public void TouchPin()
	{
		nguiInfoWinData data = new nguiInfoWinData {
			objType = nguiInfoWinData.ObjType.ObjModel,
			msgId = "SYS_TABI_GOAL",
			infoType = nguiInfoWinData.InfoType.NAVI_PIN
		};
		
		euiObjInfo win = StartMissingScene<euiObjInfo>();
		if(win != null) {
			data.goalPos = win.pinPosition;
            win.Disp();
		}
	}

	private List<euiScene> m_validScenes = null;
	public void AddValidScene(euiScene scene)
	{
		if(scene != null) {
			if(m_validScenes == null) {
				m_validScenes = new List<euiScene>();
			}
			if(!m_validScenes.Contains(scene)) {
				m_validScenes.Add(scene);
			}
		}
	}
	public void AddValidScene<T>() where T : euiScene
	{
		AddValidScene(GetScene<T>());
	}
	public void ClearValidScene()
	{
		if(m_validScenes != null) {
			m_validScenes.Clear();
			m_validScenes = null;
		}
	}

	public void OnPress(bool isDown)
	{
		euiScene[] list = GetScenesCallOK();
		if(list != null) {
			euiScene scene;
			for(int i=list.Length-1; 0<=i; i--) {
				scene = list[i];
				if(scene != null) {
					scene.OnFallThroughPress(isDown);
				}
			}
		}

		ResetTouchFlag();
	}

	public euiCharaMakeInfo charaMakeInfo;
	
	public bool BaseDontTouch = false;
	
	public PartyTopModelController modelController;


	public void OnPressBackKey(bool isDown)
	{
		if(m_pressBackKey != isDown) {
			m_pressBackKey = isDown;
			if(canTouch && !IsFadePlay() &&
			   (Earth.Dialog.IsDisp() || euiSceneMng.instance.isTitle || !Earth.UI.IsSceneChanging())
			) {

				if(!EarthUIButton.IsUpdate()) {
					if(euiButtonMng.instance.callbackEnabled) {
						euiScene[] list = GetScenesCallOK();
						if(list != null) {
							euiScene scene;
							for(int i=list.Length-1; 0<=i; i--) {
								scene = list[i];
								if(scene != null) {
									scene.OnPressBackKey(isDown);
								}
							}
						}
					}

					GameObject notifyBtn;
					GetActiveBackButton(out notifyBtn);
					if(notifyBtn != null) {
						OnUICameraPress(notifyBtn, isDown);
						UICamera.Notify(notifyBtn, "OnPress", isDown);
						if(!isDown) {
							UICamera.Notify(notifyBtn, "OnClick", null);
						}
					}

					if(euiButtonMng.instance.callbackEnabled && !isDown && notifyBtn == null 
						&& euiSceneMng.instance.mode == eUISceneMode.Map && !nguiMng.instance.IsFade())
					{
						euiNavFieldMission mission = GetScene<euiNavFieldMission>();
						if(mission != null) {
							if(!mission.IsPlayOpenAnim()) {
								mission = null;
							}
						}
						if(mission == null) {
							EarthUtil.QuitApplication();
						}
					}

				}
			}
		}
	}
	
	List<GameObject> m_backButtons = null;

	public void AddBackButton(GameObject obj)
	{
		if(m_backButtons == null) { m_backButtons = new List<GameObject>(); }
		if(!m_backButtons.Contains(obj)) { m_backButtons.Add(obj); }
	}
	
	public void RemoveBackButton(GameObject obj)
	{
		if(m_backButtons != null) {
			int index = m_backButtons.IndexOf(obj);
			if(0 <= index) {
				m_backButtons.RemoveAt(index);
			}
		}
	}
	
	public bool IsBackButton(GameObject obj)
	{
		return m_backButtons != null ? m_backButtons.Contains(obj) : false;
	}

	List<GameObject> m_closeButtons = null;
	
	public void AddCloseButton(GameObject obj)
	{
		if(m_closeButtons == null) { m_closeButtons = new List<GameObject>(); }
		if(!m_closeButtons.Contains(obj)) { m_closeButtons.Add(obj); }
	}
	
	public bool IsCloseButton(GameObject obj)
	{
		return m_closeButtons != null ? m_closeButtons.Contains(obj) : false;
	}

	private void GetActiveBackButton(out GameObject notifyBtn)
	{
		notifyBtn = null;

		int rq;
		int maxRQ = 0;
		if(IsFadeBlur() && GetFadeRenderQueue(true, out rq)) {
			if(maxRQ < rq) {
				maxRQ = rq;
			}
		}
		if(IsFadeBlack() && GetFadeRenderQueue(false, out rq)) {
			if(maxRQ < rq) {
				maxRQ = rq;
			}
		}

		GetActiveBackButton(m_backButtons, ref maxRQ, ref notifyBtn);
		if(m_backButtons != null && m_backButtons.Count == 0) {
			m_backButtons = null;
		}

		GetActiveBackButton(m_closeButtons, ref maxRQ, ref notifyBtn);
		if(m_closeButtons != null && m_closeButtons.Count == 0) {
			m_closeButtons = null;
		}
	}

	private static void GetActiveBackButton(List<GameObject> list, ref int maxRQ, ref GameObject notifyBtn)
	{
		if(list != null) {
			GameObject btn;
			EarthUIButton btnE;
			BoxCollider bc;
			UIPanel panel;
			int rq;
			for(int i=list.Count-1; 0<=i; i--) {
				btn = list[i];
				if(btn == null) {
					list.RemoveAt(i);
				}
				else if(uiUtil.IsActiveInHierarchy(btn)) {
					panel = btn.GetComponentInParent<UIPanel>();
					if(panel != null) {
						rq = panel.startingRenderQueue;
						if(maxRQ < rq) {
							btnE = btn.GetComponent<EarthUIButton>();
							if(btnE != null && btnE.enabled) {
								bc = btn.GetComponent<BoxCollider>();
								if(bc != null && bc.enabled) {
									maxRQ = rq;
									notifyBtn = btn;
								}
							}
						}
					}
				}
			}
		}
	}

	public Vector3 PositionW2U(Vector3 worldPos, Camera cam)
	{
		Vector3 pos = Vector3.zero;
		if(cam != null) {
			pos = cam.WorldToScreenPoint(worldPos);
			pos.x -= uiUtil.screenWidth  / 2f;
			pos.y -= uiUtil.screenHeight / 2f;
			pos.z = 0f;
		}
		return pos;
	}

	Camera m_cacheCameraMain = null;
	/// <summary>
	/// main cameraを取得して、ワールド座標をスクリーン座標に変換
	/// </summary>
	public Vector3 PositionW2U(Vector3 globalPosition)
	{
		if(m_cacheCameraMain == null) {
			m_cacheCameraMain = Camera.main;
		}
		return useOffsetMainCam ? PositionW2U(globalPosition, m_cacheCameraMain) + offsetMainCam : PositionW2U(globalPosition, m_cacheCameraMain);
	}

	Camera m_cacheCameraUI = null;
	/// <summary>
	/// UI cameraを取得して、ワールド座標をスクリーン座標に変換
	/// </summary>
	public Vector3 PositionUW2U(Vector3 globalPosition)
	{
		if(m_cacheCameraUI == null) {
			if(m_uiCameras != null && 0 < m_uiCameras.Length) {
				m_cacheCameraUI = m_uiCameras[0].camera;
			}
		}
		return PositionW2U(globalPosition, m_cacheCameraUI);
	}

	public void DispOffTopUI(euiScene scene = null)
	{
		SetVisibleTopUI(false, scene);
	}

	public void DispTopUI(euiScene scene = null)
	{
		SetVisibleTopUI(true, scene);
	}

	private void SetVisibleTopUI(bool visible, euiScene scene)
	{
		Type type = (scene != null) ? scene.GetType() : null;

		if(type == typeof(BaseMng)) {
            if(visible) {
                DispScene<euiMapObjMng>();
                DispScene<euiMapScaleBar>();
            }
            else {
                DispOffScene<euiMapObjMng>();
                DispOffScene<euiMapScaleBar>();
            }
		}
        else if(type == typeof(euiCharaMake)) {
            if(visible) {
                DispScene<euiMapObjMng>();
                DispScene<euiTopMenu>();
                DispScene<euiTopStatus>();
                DispScene<euiMapScaleBar>();
                DispScene<euiTopPreLocation>();
            }
            else {
                DispOffScene<euiMapObjMng>();
                DispOffScene<euiTopMenu>();
                DispOffScene<euiTopStatus>();
                DispOffScene<euiMapScaleBar>();
                DispOffScene<euiTopPreLocation>();
            }
        }
		else if(type == typeof(euiNavFieldMission)) {
			if(visible) {
				DispScene<euiTopMenu>();
                DispScene<euiMapScaleBar>();
                DispScene<euiTopPreLocation>();
			}
			else {
				DispOffScene<euiTopMenu>();
				DispOffScene<euiMapScaleBar>();
				DispOffScene<euiTopPreLocation>();
			}
		}
        else if(type == typeof(euiDungeon)) {
            if(visible) {
                DispScene<euiTopMenu>();
                DispScene<euiTopStatus>();
                DispScene<euiTopPreLocation>();
            }
            else {
                DispOffScene<euiTopMenu>();
                DispOffScene<euiTopStatus>();
                DispOffScene<euiMapScaleBar>();
                DispOffScene<euiTopPreLocation>();
            }
        }
		else if(type == typeof(euiDungeonList)) {
            if(visible) {
                DispScene<euiTopMenu>();
                DispScene<euiTopStatus>();
                DispScene<euiTopPreLocation>();
            }
            else {
                DispOffScene<euiTopMenu>();
                DispOffScene<euiTopStatus>();
                DispOffScene<euiMapScaleBar>();
                DispOffScene<euiTopPreLocation>();
            }
		}
        else if(type == typeof(euiDungeonFriend)) {
			if(visible) {
				DispScene<euiTopMenu>();
			}
			else {
				DispOffScene<euiTopMenu>();
			}
        }
        else if(type == typeof(euiDungeonItemSelect)) {
            if(visible) {
				DispScene<euiTopStatus>();
                DispScene<euiTopMenu>();
            }
            else {
				DispOffScene<euiTopStatus>();
                DispOffScene<euiTopMenu>();
            }
        }
        else if(type == typeof(euiMenu)) {
            if(visible) {
                DispScene<euiTopMenu>();
                DispScene<euiTopStatus>();
                DispScene<euiTopPreLocation>();
            }
            else {
                DispOffScene<euiTopMenu>();
                DispOffScene<euiTopStatus>();
                DispOffScene<euiTopPreLocation>();
            }
        }
        else if(type == typeof(euiFriend)) {
            if(visible) {
                DispScene<euiTopMenu>();
                DispScene<euiTopStatus>();
                DispScene<euiTopPreLocation>();
                DispScene<euiTopKirakira>();
            }
            else {
                DispOffScene<euiTopMenu>();
                DispOffScene<euiTopStatus>();
                DispOffScene<euiTopPreLocation>();
                DispOffScene<euiTopKirakira>();
            }
        }
        else if(type == typeof(euiQuest)) {
            if(visible) {
                DispScene<euiTopMenu>();
                DispScene<euiTopStatus>();
                DispScene<euiTopPreLocation>();
            }
            else {
                DispOffScene<euiMapScaleBar>();
            }
        }
		else if(type == typeof(euiMultiLobby)) {
			if(visible) {
				DispScene<euiTopMenu>();
			}
			else {
				DispOffScene<euiTopMenu>();
			}
		}
		else if(type == typeof(euiGacya)) {
			if(visible) {
				DispScene<euiTopMenu>();
				DispScene<euiTopStatus>();
			}
			else {
				DispOffScene<euiTopMenu>();
				DispOffScene<euiTopStatus>();
			}
		}
		else {
			if(visible) {
				DispScene<euiTopMenu>();
				DispScene<euiMapScaleBar>();
				DispScene<euiTopStatus>();
				DispScene<euiTopPreLocation>();
			}
			else {
				DispOffScene<euiTopMenu>();
				DispOffScene<euiMapScaleBar>();
				DispOffScene<euiTopStatus>();
				DispOffScene<euiTopPreLocation>();
			}
		}
	}
	
	/// <param name="beforeExp">表示前のEXP値</param>
	/// <param name="plusExp">増加したEXP値</param>
	/// <param name="partyOrder">表示するEXPindex</param>
	public void PlayLvUP(int beforeExp, int plusExp, int partyOrder = 1)
	{
		int endExp = beforeExp + plusExp;
		
		euiLvUp expUI = null;
		
		euiLvUp[] expUIs = GetScenes<euiLvUp>();
		if(expUIs != null)
		{
			for( int i = expUIs.Length-1; i >= 0; i-- )
			{
				if(expUIs[i] != null && expUIs[i].PartyOrder == partyOrder) {
					expUI = expUIs[i];
					break;
				}
			}
		}
		
		if(expUI == null) {
			expUI = AddScene<euiLvUp>();
			expUI.PartyOrder = partyOrder;
			expUI.StartScene();
		}
		
		euiBattleWindow bw;
		
		if( expUI != null
		   && Earth.BattleUI.Window.Get(1, out bw, false))
		{
			//枠とだいたい同じ高さにする
			expUI.renderQueue = SingletonMonoBehaviour<nguiMng>.instance.GetRenderQueue<euiBattleWindowFront>();
			expUI.DispOnPos(beforeExp, endExp, bw.GetMemberPos(partyOrder));
		}
	}
	
	/// <summary>
	/// LvUPUIが動いているかどうか
	/// </summary>
	public bool IsPlayLvUP()
	{
		euiLvUp[] es = GetScenes<euiLvUp>();
		foreach(euiLvUp e in es) {
			if(!e.isInit || e.IsDisp()) {
				return true;
			}
		}
		return false;
	}
    
	public void OnChangeProducts()
    {
        var topmenu = GetScene<euiTopMenu>();
        if(topmenu != null)
            topmenu.UpdateProduct();
    }

	public bool IsQuestPaperDetail(string questId)
	{
		return false;
	}

	/// <summary>
	/// UICameraのタッチ関連のパラメータがDefault綺麗なわけじゃないので値を決定
	/// </summary>
	private void UICameraParamSetup()
	{
		UICamera uiCam = UICamera.eventHandler;
		if(uiCam != null) {
			float dpi = Screen.dpi;
			uiCam.touchDragThreshold = Mathf.Round(dpi * 0.1355f);
			uiCam.touchClickThreshold = Mathf.Round(dpi * 0.1016f);
		}
	}

	public void AddLog(params string[] val)
	{
	}

	public void LogToCsv()
	{
	}
}
