/*
 * Builds and drives a layered background: a field scene made of four generated planes with
 * scrolling UVs, a battle scene taken from a prefab whose child renderers receive textures, and an
 * optional boss background model. Calls go in order. Setup creates the root, instantiates the
 * battle prefab, registers layer textures in SubBG loaders and builds the planes; Load starts the
 * loaders and IsLoaded is polled. Create then builds materials and the boss instance, ChangeBG and
 * Update run per mode and per frame, and Clear releases loaders and planes and restores the shared
 * battle materials. The plane, material and renderer arrays are indexed by SubBG.ePos cast to int.
 */
using UnityEngine;

/// <summary>
/// サブパーティー背景クラス.
/// 2Dの背景を３D空間に配置して管理する。
/// </summary>
public class SubPartyBG : ObjectBase {

	/// <summary>
	/// 背景なしの時の背景名.
	/// </summary>
	private const string DummyBGName = null;

	/// <summary>
	/// 戦闘時の背景オブジェクト.
	/// </summary>
	private GameObject m_battleBGObject;

	/// <summary>
	/// ボス背景モデル.
	/// </summary>
	private GameObject m_battleBossBGObject;

	/// <summary>
	/// フィールド用背景データ.
	/// </summary>
	private SubBG m_subBG;

	/// <summary>
	/// 戦闘用背景データ.
	/// </summary>
	private SubBG m_battleBG;

	/// <summary>
	/// 戦闘BGボス用モデルクラス.
	/// </summary>
	private SubModel m_battleBossBG;

		/// <summary>
	/// フィールド用背景プレーンのマテリアル配列.
	/// </summary>
	private Material[] m_bgMaterials;

	/// <summary>
	/// 戦闘用背景プレーンのマテリアル配列.
	/// </summary>
	private Material[] m_battleMaterials;

	/// <summary>
	/// 戦闘用背景プレーンの倍率配列.
	/// </summary>
	private Vector2[] m_battleMaterialsScale;

	/// <summary>
	/// フィールド背景プレーンオブジェクト配列..
	/// </summary>
	private GameObject[] m_bgPlanes;

	/// <summary>
	/// フィールド背景プレーンレンダラー配列..
	/// </summary>
	private Renderer[] m_bgRenderers;

	/// <summary>
	/// 戦闘用背景プレーンレンダラー配列..
	/// </summary>
	private Renderer[] m_battleRenderers;

	/// <summary>
	/// 背景プレーンルートのTransform.
	/// </summary>
	public Transform m_bgRoot;

	/// <summary>
	/// 背景プレーンのレイヤー番号.
	/// </summary>
	private int m_layer;

	/// <summary>
	/// UVシフトShader用プロパティ.
	/// </summary>
	private int m_UVID = Shader.PropertyToID("_UV");

	/// <summary>
	/// 接近背景のスクロールした量.
	/// </summary>
	private float m_uv_near;

	/// <summary>
	/// 中間距離背景のスクロールした量.
	/// </summary>
	private float m_uv_mid;

	/// <summary>
	/// 遠方背景のスクロールした量.
	/// </summary>
	private float m_uv_far;

	/// <summary>
	/// 戦闘背景の開始トリガー.
	/// </summary>
	private string m_battleAnimTrigger;

	/// <summary>
	/// Ctor.
	/// </summary>
	public SubPartyBG() :
	base () {
	}

	#region OverrideMethods
	/// <summary>
	/// 基本的なセットアップ.
	/// 戦闘基本パーツの準備
	/// </summary>
	/// <param name="entity">依頼データ.</param>
	/// <param name="isMission">依頼中かどうか.</param>
	/// <param name="layer">レイヤー番号.</param>
	/// <param name="root">親になるTransform.</param>
	public void Setup(entityDungeon entity, bool isMission, int layer, Transform root) {
		// With a null entity nothing is created at all; a FIELD-type mission is passed on in field
		// mode, which registers null names for the field layers.
		string bgID = null;
		if(entity != null) {
			bgID = entity.bg;
			Setup(bgID, isMission, layer, root, null, entity.type == eMISSION_TYPE.FIELD);
		}
	}

	/// <summary>
	/// 基本的なセットアップ.
	/// 戦闘基本パーツの準備
	/// </summary>
	/// <param name="bgID">背景ID.</param>
	/// <param name="isMission">依頼中かどうか.</param>
	/// <param name="layer">レイヤー番号.</param>
	/// <param name="root">親になるTransform.</param>
	/// <param name="basePrefabPath">基本Prefebパス.</param>
	/// <param name="isFieldMission">フィールド依頼かどうか.</param>
	public void Setup(string bgID, bool isMission, int layer, Transform root, string basePrefabPath = null, bool isFieldMission = false) {
		// A null or empty path falls back to the default battle background prefab loaded from
		// Resources.
		if(string.IsNullOrEmpty(basePrefabPath)){
			basePrefabPath = "Prefab/BattleBGObject";
		}
		m_layer = layer;
		
		// A fresh root is made on each call and parented under the caller's transform; the battle
		// prefab, the planes and the boss model all hang under it.
		var rootObj = new GameObject();
		rootObj.name = "subBGRoot";
		rootObj.layer = layer;
		this.m_bgRoot = rootObj.transform;
		EarthUtil.SetGameObjectParent(this.m_bgRoot, root);

		// The whole hierarchy of the battle prefab instance is moved onto the layer, not only its
		// root object.
		var src = Resources.Load(basePrefabPath,typeof(GameObject)) as GameObject;
		this.m_battleBGObject = Object.Instantiate(src) as GameObject;
		var battleBGTransform = this.m_battleBGObject.transform;
		EarthUtil.SetGameObjectParent(battleBGTransform, this.m_bgRoot);
		SystemUtil.ChangeLayer(battleBGTransform, this.m_layer);

		// DummyBGName is null, so a null background ID forces field mode.
		if( bgID == DummyBGName ) {
			isFieldMission = true;
		}
		else if (SingletonMonoBehaviour<dbBG>.instance.Get(bgID)==null) {
		}

		// Both loaders are recreated on every Setup; even in field mode a mission still reads its
		// battle layers, scroll speeds and boss model from the database entry.
		m_subBG = new SubBG();
		m_battleBG = new SubBG();

		if(isMission) {
			entityBG bg = SingletonMonoBehaviour<dbBG>.instance.Get(bgID);
			// In field mode all four field layers are registered with the null name instead of the
			// entry's file names.
			string ground = isFieldMission ? DummyBGName : bg.nearFilename;
			string near = isFieldMission ? DummyBGName : bg.nearFilename;
			string mid = isFieldMission ? DummyBGName : bg.midFilename;
			string far = isFieldMission ? DummyBGName : bg.farFilename;
			m_subBG.SetBG(SubBG.ePos.Ground, ground);
			m_subBG.SetBG(SubBG.ePos.Near, near);
			m_subBG.SetBG(SubBG.ePos.Mid, mid);
			m_subBG.SetBG(SubBG.ePos.Far, far);
			// Battle layers are registered only when a file name is set; unset layers get no
			// sprite, and Create then disables their renderers.
			if(!string.IsNullOrEmpty(bg.battleGroundFilename)){
				m_battleBG.SetBG(SubBG.ePos.Ground, bg.battleGroundFilename);
			}
			if(!string.IsNullOrEmpty(bg.battleNearFilename)){
				m_battleBG.SetBG(SubBG.ePos.Near, bg.battleNearFilename);
			}
			if(!string.IsNullOrEmpty(bg.battleMidFilename)){
				m_battleBG.SetBG(SubBG.ePos.Mid, bg.battleMidFilename);
			}
			if(!string.IsNullOrEmpty(bg.battleFarFilename)){
				m_battleBG.SetBG(SubBG.ePos.Far, bg.battleFarFilename);
			}
			// The mid and far scroll multipliers are stored on SubPartyMng, where Update reads
			// them every frame.
			SubPartyMng.instance.BGScrScaleMid = bg.midSpeed;
			SubPartyMng.instance.BGScrScaleFar = bg.farSpeed;
			m_battleAnimTrigger = bg.battleAnimTrigger;
			if(!string.IsNullOrEmpty(bg.battleBossBgFilename)){
				// The boss bundle's folder and file share the configured name, e.g. name X gives
				// object_system/BattleBG/X/X.unity3d.
				var assetPath = "object_system/BattleBG/" + bg.battleBossBgFilename + "/" + bg.battleBossBgFilename + ".unity3d";
				m_battleBossBG = new SubModel(SubModel.eType.BG, assetPath, bg.battleBossBgFilename);
			}
		} else {
			// Outside a mission only a fixed ground and near sprite are registered; mid, far,
			// every battle layer and the boss model stay unset.
			m_subBG.SetBG(SubBG.ePos.Ground, "p_bg00003_a");
			m_subBG.SetBG(SubBG.ePos.Near, "p_bg00003_a");
		}

		// GetComponentsInChildren skips inactive objects by default, so the prefab is activated
		// before its renderers are gathered and hidden again afterwards until ChangeBG enters
		// battle.
		this.m_battleBGObject.SetActive(true);
		m_battleMaterials = new Material[4];
		m_battleRenderers = new Renderer[4];
		m_battleMaterialsScale = new Vector2[4];
		// Renderers are sorted into slots by name, checked in the order mesh, near, mid, far; the
		// first match wins and others are ignored. Lower render queues draw first, so far (1002)
		// is behind mid, near and the mesh slot (1005). These are shared materials, so each one's
		// original _MainTex tiling is saved for Create to multiply by and for Clear to write back.
		foreach(var renderer in this.m_battleBGObject.GetComponentsInChildren<Renderer>()){
			var materialName = renderer.name.ToLower();
			var material = renderer.sharedMaterial;
			if(materialName.Contains("mesh")){
				material.renderQueue = 1005;
				m_battleMaterials[0] = material;
				m_battleRenderers[0] = renderer;
				m_battleMaterialsScale[0] = material.GetTextureScale("_MainTex");
			}else if(materialName.Contains("near")){
				material.renderQueue = 1004;
				m_battleMaterials[1] = material;
				m_battleRenderers[1] = renderer;
				m_battleMaterialsScale[1] = material.GetTextureScale("_MainTex");
			}else if(materialName.Contains("mid")){
				material.renderQueue = 1003;
				m_battleMaterials[2] = material;
				m_battleRenderers[2] = renderer;
				m_battleMaterialsScale[2] = material.GetTextureScale("_MainTex");
			}else if(materialName.Contains("far")){
				material.renderQueue = 1002;
				m_battleMaterials[3] = material;
				m_battleRenderers[3] = renderer;
				m_battleMaterialsScale[3] = material.GetTextureScale("_MainTex");
			}
		}

		// The animator sits on the prefab's first child; the trigger is set here and again each
		// time ChangeBG shows the battle background.
		if(!string.IsNullOrEmpty(this.m_battleAnimTrigger)){
			var animator = this.m_battleBGObject.transform.GetChild(0).GetComponent<Animator>();
			animator.enabled = true;
			animator.SetTrigger(this.m_battleAnimTrigger);
		}
		this.m_battleBGObject.SetActive(false);
		//背景の準備.
		SetupBGPlanes();
	}

	/// <summary>
	/// クリア.
	/// </summary>
	public void Clear() {
		// Each loader is cleared and dropped, so IsLoaded, Load and Create skip it until Setup
		// runs again.
		if(m_subBG != null) {
			m_subBG.Clear();
			m_subBG = null;
		}

		if(m_battleBG != null) {
			m_battleBG.Clear();
			m_battleBG = null;
		}

		// Create changed the tiling of shared materials; the saved scales are written back to both
		// _MainTex and _Mask so the next use of the prefab starts from its original tiling.
		if(m_battleMaterials != null){
		if(m_battleMaterialsScale != null)
		{
			for(int i = m_battleMaterials.Length - 1; 0 <= i; i--)
			{
				Material mat = m_battleMaterials[i];
				if(mat != null) {
					mat.SetTextureScale("_MainTex", m_battleMaterialsScale[i]);
					mat.SetTextureScale("_Mask", m_battleMaterialsScale[i]);
				}
			}
			m_battleMaterialsScale = null;
		}
		m_battleMaterials = null;
		}

		ClearPlanes();

		// The boss bundle is released before its loader is cleared.
		if(m_battleBossBG != null) {
			m_battleBossBG.ReleaseAssetBundle();
			m_battleBossBG.Clear();
			m_battleBossBG = null;
		}
	}

	/// <summary>
	/// プレーンの解放.
	/// </summary>
	private void ClearPlanes() {
		// Null plane entries are skipped and all three arrays end up null, so a second call does
		// nothing, and Create, ChangeBG and Update then skip the field planes.
		m_bgRenderers = null;
		m_bgMaterials = null;
		if(m_bgPlanes != null) {
			for(int i = 0; i < m_bgPlanes.Length; i++) {
				GameObject plane = m_bgPlanes[i];
				if(plane != null) {
					Object.Destroy(plane);
				}
			}
		}
		m_bgPlanes = null;
	}

	/// <summary>
	/// ロード開始.
	/// </summary>
	public void Load() {
		// Only starts loading; completion must be polled with IsLoaded before calling Create.
		if(m_subBG != null) {
			m_subBG.Load();
		}

		if(m_battleBG != null) {
			m_battleBG.Load();
		}

		if(m_battleBossBG != null) {
			m_battleBossBG.Load();
		}
	}

	/// <summary>
	/// ロード済みかどうか.
	/// </summary>
	/// <returns>ロードできていたら<c>true</c>, そうでない場合は<c>false</c>.</returns>
	public bool IsLoaded() {
		// A loader that was never set counts as loaded, so with no loaders at all the result is
		// true.
		if(m_subBG != null && ! m_subBG.IsLoaded()) {
			return false;
		}

		if(m_battleBG != null && ! m_battleBG.IsLoaded()) {
			return false;
		}

		if(m_battleBossBG != null && ! m_battleBossBG.IsLoaded()) {
			return false;
		}
		return true;
	}

	/// <summary>
	/// 作成処理.
	/// </summary>
	public void Create() {
		//背景プレーンを作成.
		if(m_subBG != null && m_bgPlanes != null) {
			// Runs only when Setup built the planes, since m_bgPlanes stays null if the plane
			// prefab is missing. Each layer with a sprite gets its own new material; layers
			// without one keep a null material entry and a disabled renderer, both of which Update
			// and ChangeBG tolerate.
			m_bgMaterials = new Material[4];
			for(int i = 0; i < 4; i++) {
				SubBG.ePos pos = (SubBG.ePos)i;
				var sprite = m_subBG.GetSprite(pos);
				var plane = m_bgPlanes[i];
				var renderer = m_bgRenderers[i];
				if(sprite != null && plane != null) {
					string shaderName = "Custom/SubWindow/BGPlane";
					Material newMat = new Material(Shader.Find(shaderName));
					plane.renderer.sharedMaterial = newMat;
					this.m_bgMaterials[(int)pos] = newMat;
					// Repeat wrap lets the growing _UV value written by Update scroll past the
					// texture edge instead of clamping to it.
					sprite.texture.wrapMode = TextureWrapMode.Repeat;
					newMat.SetTexture("_Tex", sprite.texture);
					var mask = m_subBG.GetMask(pos);
					// A layer may have no mask; the null mask is still assigned to the material.
					if(mask != null) {
						mask.wrapMode = TextureWrapMode.Repeat;
					}
					newMat.SetTexture("_Mask", mask);
					uiUtil.SetSpriteUV(newMat, sprite, "_Tex", "_Mask");

					// Ground draws last (4) and far first (1), so nearer layers cover farther
					// ones.
					switch(pos) {
					case SubBG.ePos.Ground:
						newMat.renderQueue = 4;
						break;
					case SubBG.ePos.Near:
						newMat.renderQueue = 3;
						break;
					case SubBG.ePos.Mid:
						newMat.renderQueue = 2;
						break;
					case SubBG.ePos.Far:
						newMat.renderQueue = 1;
						break;
					}
					// Each shown plane is stretched to twice its width along X.
					float plusSize = 2;
					plane.transform.localScale = new Vector3(plusSize, 1f, 1f);
					plane.SetActive(true);
					renderer.enabled = true;
				}
			}
		}
		// Battle slots that have both a sprite and a prefab material get textures; a slot missing
		// either has its renderer hidden.
		if(m_battleBG != null && this.m_battleBGObject != null){
			for(int i = 0; i < 4; i++){
				SubBG.ePos pos = (SubBG.ePos)i;
				var sprite = m_battleBG.GetSprite(pos);
				var mat = m_battleMaterials[i];
				if(sprite != null && mat != null) {
					sprite.texture.wrapMode = TextureWrapMode.Repeat;
					mat.SetTexture("_MainTex", sprite.texture);
					var mask = m_battleBG.GetMask(pos);
					mat.SetTexture("_Mask", mask);
					uiUtil.SetSpriteUV(mat, sprite, "_MainTex", "_Mask");
					// The tiling left by SetSpriteUV is multiplied by the prefab's saved tiling,
					// e.g. (0.5, 1) times a saved (4, 1) gives (2, 1), and the mask gets the same
					// tiling.
					Vector2 tiling = mat.GetTextureScale("_MainTex");
					tiling.Scale(m_battleMaterialsScale[i]);
					mat.SetTextureScale("_MainTex", tiling);
					mat.SetTextureScale("_Mask", tiling);
				}else{
					m_battleRenderers[i].enabled = false;
				}
			}
		}

		// The boss model is built only if its bundle finished loading, and the bundle is released
		// as soon as the instance exists.
		if( m_battleBossBG != null && m_battleBossBG.loader != null && m_battleBossBG.loader.asset != null) {
			m_battleBossBGObject = Object.Instantiate(m_battleBossBG.loader.asset) as GameObject;

			m_battleBossBG.ReleaseAssetBundle();

			GraphicsUtil.ReplaceShaders(this.m_battleBossBGObject, false);
			// Setting layer changes only the boss root; its children keep their own layers.
			m_battleBossBGObject.layer = this.m_bgRoot.gameObject.layer;
			EarthUtil.SetGameObjectParent(this.m_battleBossBGObject.transform, this.m_bgRoot);
			// Stays hidden until ChangeBG is called for a boss battle.
			this.m_battleBossBGObject.SetActive(false);
		}

	}

	/// <summary>
	/// 背景の変更
	/// フィールドか戦闘か
	/// </summary>
	/// <param name="mode">モード.</param>
	/// <param name="isBoss">ボスかどうか.</param>
	public void ChangeBG(eBattleMode mode, bool isBoss=false) {

		// Any mode other than Battle is treated as field.
		bool isBattle = mode == eBattleMode.Battle;

		//フィールド用背景の表示切り替え
		if( m_subBG != null && m_bgPlanes != null ) {
			// All four plane slots are toggled together, so each slot must hold a plane;
			// SetupBGPlanes fills all four.
			for(int i = 0; i < 4; i++) {
				//ground は無いかも……
				GameObject plane = m_bgPlanes[i];
				plane.SetActive(!isBattle);
			}
		}

		//戦闘用背景の表示切り替え
		if(isBattle) {
			//戦闘用背景(ボスかどうかで表示を変える)

			if(isBoss) {
				//ボス背景
				if(this.m_battleBossBGObject != null){
					this.m_battleBossBGObject.SetActive(true);
				}else{
					//背景用の戦闘背景を表示
					this.m_battleBGObject.SetActive(true);
					// A boss battle without a boss model falls back to the normal battle
					// background; restarting the animator on every show replays its start
					// animation.
					if(!string.IsNullOrEmpty(this.m_battleAnimTrigger)){
						var animator = this.m_battleBGObject.transform.GetChild(0).GetComponent<Animator>();
						animator.enabled = true;
						animator.SetTrigger(this.m_battleAnimTrigger);
					}
				}
			} else {
				//通常の戦闘背景
				this.m_battleBGObject.SetActive(true);
				if(!string.IsNullOrEmpty(this.m_battleAnimTrigger)){
					var animator = this.m_battleBGObject.transform.GetChild(0).GetComponent<Animator>();
					animator.enabled = true;
					animator.SetTrigger(this.m_battleAnimTrigger);
				}
			}
		} else {
			//フィールド
			this.m_battleBGObject.SetActive(false);
			// Returning to the field hides both battle backgrounds; the boss model may not exist.
			if(this.m_battleBossBGObject != null){
				this.m_battleBossBGObject.SetActive(false);
			}
		}
	}

	/// <summary>
	/// 戦闘背景をすべて非表示にする
	/// </summary>
	public void DispOff() {
		// Hides only the battle backgrounds; the field planes keep their current state.
		if(this.m_battleBGObject != null){
			this.m_battleBGObject.SetActive(false);
		}
		if(this.m_battleBossBGObject != null){
			this.m_battleBossBGObject.SetActive(false);
		}
	}

	/// <summary>
	/// 移動量に応じて背景をスクロールさせる。
	/// </summary>
	/// <param name="isWalking">歩行状態かどうか.</param>
	public void Update(bool isWalking) {
		// Scrolling needs both the planes and the materials from Create and only advances while
		// walking; when standing still the offsets keep their last value.
		if( m_bgPlanes != null && m_bgMaterials != null ) {

			if (isWalking) {
				// Near moves at the base speed, mid and far at this background's own multipliers,
				// e.g. a base delta of 0.02 with a mid multiplier of 0.5 moves mid by 0.01.
				float delta = EarthUtil.GetBattleDeltaTime() * SubPartyMng.instance.BGScrSpeed;
				m_uv_near += delta;
				m_uv_mid += delta * SubPartyMng.instance.BGScrScaleMid;
				m_uv_far += delta * SubPartyMng.instance.BGScrScaleFar;

				// Each offset is wrapped once per frame, e.g. 0.98 + 0.05 = 1.03 becomes 0.03; the
				// Repeat wrap set in Create keeps the jump seamless.
				if(m_uv_near > 1) {
					m_uv_near -= 1;
				}

				if(m_uv_mid > 1) {
					m_uv_mid -= 1;
				}

				if(m_uv_far > 1) {
					m_uv_far -= 1;
				}

				// Ground uses the near offset, so the floor and the near layer slide together.
				Material curMat = m_bgMaterials[0];	// ground
				if(curMat != null) {
					curMat.SetVector(m_UVID, new Vector2(m_uv_near, 0));
				}
				curMat = m_bgMaterials[1];		// near
				if(curMat != null) {
					curMat.SetVector(m_UVID, new Vector2(m_uv_near, 0));
				}
				curMat = m_bgMaterials[2];		// mid
				if(curMat != null) {
					curMat.SetVector(m_UVID, new Vector2(m_uv_mid, 0));
				}
				curMat = m_bgMaterials[3];		// far
				if(curMat != null) {
					curMat.SetVector(m_UVID, new Vector2(m_uv_far, 0));
				}
			}
		}
	}

	/// <summary>
	/// 3D足場の準備.
	/// </summary>
	private void SetupBGPlanes() {
		// Any previous planes are destroyed first. If the plane prefab is missing nothing is
		// built, and Create, ChangeBG and Update skip the field layers.
		ClearPlanes();

		var src = Resources.Load("Prefab/BGPlane", typeof(GameObject)) as GameObject;
		if(src == null) {
			return;
		}

		// Four planes, one per SubBG.ePos value, each starting hidden until Create gives it a
		// material.
		m_bgPlanes = new GameObject[4];
		m_bgRenderers = new Renderer[4];
		for(int i = 0; i < 4; i++) {
			var plane = Object.Instantiate(src) as GameObject;
			plane.name = "BGPlane_" + i;
			plane.layer = m_layer;

			Transform planeTransform = plane.transform;
			EarthUtil.SetGameObjectParent(planeTransform, this.m_bgRoot);
			planeTransform.localPosition = Vector3.zero;
			planeTransform.localRotation = Quaternion.AngleAxis(0, Vector3.right);
			planeTransform.localRotation = Quaternion.AngleAxis(180, Vector3.up);
			planeTransform.localScale = new Vector3(2, 1, 1);

			//------------------------ ここでプレーンのスケールを　Config からSubPartyMngで取る

			Mesh mesh = new Mesh();
			mesh.name = "bgPlane";
			mesh.MarkDynamic();

			// A 2 by 2 grid gives 4 vertices and 6 triangle indices, one quad. Both resolutions
			// must stay at least 2: the UV steps divide by resolution minus one, and at 1 no
			// triangles are produced.
			int vResolution = 2;    // X axis
			int hResolution = 2;    // Z azis

			int vCount = hResolution * vResolution;
			int tCount = (hResolution - 1) * 6 * (vResolution - 1);

			Vector3[] vtxBuffer = new Vector3[vCount];
			Vector2[] uvBuffer  = new Vector2[vCount];
			int[] triangleBuffer = new int[tCount];

			// Ground and near use BGPlaneSize, mid and far use BGPlaneSizeMF; x is width, y is
			// height and z is depth.
			float w = SubPartyMng.instance.BGPlaneSize.x;
			float d = SubPartyMng.instance.BGPlaneSize.z;
			float h = SubPartyMng.instance.BGPlaneSize.y;

			float wmf = SubPartyMng.instance.BGPlaneSizeMF.x;
			float dmf = SubPartyMng.instance.BGPlaneSizeMF.z;
			float hmf = SubPartyMng.instance.BGPlaneSizeMF.y;

			float uvx1 = 1.0f / (vResolution - 1);
			float uvz1 = 1.0f / (hResolution - 1);

			float uvx2 = 1.0f / (vResolution - 1);
			float uvz2 = 1.0f / (hResolution - 1);

			int index = 0;

			// BGGroundUV splits the texture height: ground takes V 0..BGGroundUV and the upright
			// layers take BGGroundUV..1, e.g. 0.25 gives the ground the bottom quarter.
			float bgGndUV = SubPartyMng.instance.BGGroundUV;

			Vector3 PlaneSize = new Vector3( w, h, d );
			Vector3 PlaneSizeMF = new Vector3( wmf, hmf, dmf );
			switch((SubBG.ePos)i) {
				case SubBG.ePos.Ground:
					{
						for(int v = 0; v < vResolution; v++) {
							float xx1 = v * uvx2;
							float uv_x1 = uvx1 * v;

							for(int hh = 0; hh < hResolution; hh++) {
								float zz1 = hh * uvz2;
								float uv_z1 = uvz1 * hh;

								
								// A flat quad at y = 0: x runs from +w/2 to -w/2 as v goes from 0
								// to 1, and z from +d/2 to -d/2 as hh does.
								Vector3 vtx = new Vector3(
							                          	-(xx1 - 0.5f) * PlaneSize.x, 
							                          	0 * PlaneSize.y, 
							                          	-(zz1 - 0.5f) * PlaneSize.z
							                          );

								vtxBuffer[index] = vtx;
								uvBuffer[index] = new Vector2(uv_x1, uv_z1 * bgGndUV);
								index++;
							}
						}
					}
					break;

				case SubBG.ePos.Near:		// Near
					{
						for(int v = 0; v < vResolution; v++) {
							float xx1 = v * uvx2;
							float uv_x1 = uvx1 * v;
							for(int hh = 0; hh < hResolution; hh++) {
								float zz1 = hh * uvz2;
								float uv_z1 = uvz1 * hh;

								
								// An upright quad standing on the z = -d/2 edge and rising from 0
								// to h, so its lower edge meets the ground's edge and its V range
								// continues where the ground's stops.
								Vector3 vtx = new Vector3(
							                          	-(xx1 - 0.5f) * PlaneSize.x, 
							                          	zz1 * PlaneSize.y, 
							                          	-0.5f * PlaneSize.z
							                          );

								vtxBuffer[index] = vtx;
								uvBuffer[index] = new Vector2(uv_x1, uv_z1 * (1.0f-bgGndUV) + bgGndUV);
								index++;
							}
						}
					}
					break;

				case SubBG.ePos.Mid:
				case SubBG.ePos.Far:
					{
						// Mid/Far.
						for(int v = 0; v < vResolution; v++) {
							float xx1 = v * uvx2;
							float uv_x1 = uvx1 * v;
							for(int hh = 0; hh < hResolution; hh++) {
								float zz1 = hh * uvz2;
								float uv_z1 = uvz1 * hh;

								
								// Same upright shape but sized by BGPlaneSizeMF, so mid and far
								// can be wider, taller or further back than near.
								Vector3 vtx = new Vector3(
							                         	 	-(xx1 - 0.5f) * PlaneSizeMF.x, 
							                          		zz1 * PlaneSizeMF.y, 
							                          		-0.5f * PlaneSizeMF.z
							                          	);

								vtxBuffer[index] = vtx;
								
								// make UV wider to get AA.
								if(SubPartyMng.instance.m_HALF_BGTEX){
									// The V range is stretched downward: addi = (0.5 - BGGroundUV)
									// * 2, so for BGGroundUV 0.25 the bottom edge gets V -0.5
									// while the top stays at 1.
									float addi = (0.5f-bgGndUV) * 2;
									uvBuffer[index] = new Vector2(uv_x1, uv_z1 * (1.0f + addi) - addi );
								}else{
									uvBuffer[index] = new Vector2(uv_x1, uv_z1 * (1.0f-bgGndUV) + bgGndUV );
								}
								index++;
							}
						}
					}
					break;
			}



			// Indices are written out of order so each quad becomes triangles (0, 1, 2) and (2, 1,
			// 3) for the vertex layout index = v * hResolution + hh; changing the order would flip
			// the winding and the visible face.
			index = 0;

			for(int v = 0; v < (vResolution - 1); v++) {
				for(int j = 0; j < (hResolution - 1); j++) {
					int v00 = v * hResolution + j;
					triangleBuffer[index + 0] = v00;
					triangleBuffer[index + 2] = v00 + hResolution;			// full width
					triangleBuffer[index + 1] = v00 + 1;			// +1

					triangleBuffer[index + 3] = v00 + hResolution;	// full width
					triangleBuffer[index + 5] = v00 + hResolution + 1;	// full width + 1
					triangleBuffer[index + 4] = v00 + 1;			// + 1
					
					index += 6;
				}
			}

			// Vertices are assigned before triangles because Unity checks triangle indices against
			// the current vertex count.
			mesh.vertices = vtxBuffer;
			mesh.triangles = triangleBuffer;
			mesh.uv = uvBuffer;

			mesh.Optimize();
			// UploadMeshData(true) frees the CPU-side copy, so the mesh can no longer be read from
			// script afterwards.
			mesh.UploadMeshData(true);

			Bounds b = new Bounds();
			b.center = Vector3.zero;
			// Fixed bounds: a cube with side 100 times m_planetEntity.radius_rate, centred on the
			// plane, replacing the vertex-based bounds used for culling.
			float size = 100 * Scene.instance.m_planetEntity.radius_rate;
			b.size = new Vector3(size, size, size);
			mesh.bounds = b;

			MeshFilter mf = plane.GetComponent<MeshFilter>();
			// Any mesh already on the filter is destroyed before the generated one replaces it.
			if(mf.mesh != null) {
				Object.Destroy(mf.mesh);
			}
			mf.mesh = mesh;

			m_bgPlanes[i] = plane;
			m_bgRenderers[i] = plane.GetComponent<Renderer>();
			// Hidden until Create finds a sprite for this layer.
			m_bgRenderers[i].enabled = false;
		}
	}
	#endregion
}
