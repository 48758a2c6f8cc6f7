/*
 * Builds and runs a 3D party scene under one root object: a camera prefab, a background loaded by
 * coroutine onto a per-party layer, and up to MemberCount avatars placed in slots that can be
 * rotated around the centre. Initialize (or InitalizeMultiLobby) must run first, because it
 * creates the root, picks bgLayer and loads the camera that most later calls dereference.
 * SetupBackground and SetupHomeAvatar then fill the scene, and isEndOfSetup turns true once both
 * have finished. Update does nothing until a camera exists. After that it advances the camera lift
 * tween and any running avatar rotation each frame. homeCharaTable (keyed by member order) and
 * avaterMoveTranses (ordered by slot, index 0 being the centre) are shared by the avatar, tap and
 * rotation methods.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using Earth.PartyUI;
using Earth.PartyUI.Extentions;


public class PartyTopModelController : MonoBehaviour {
	/// <summary>
	/// Selects the party read from dbMember and dbParty, and forms the layer name
	/// "sub{partyNum}_scene" and the avatar names "avatar{partyNum}{order}".
	/// </summary>
	public int partyNum = 1;
	private const string DefaultRootObject = "PartyTopRoot";
	private const string DefaultCameraPrefab = "HomeCamera";
	private Camera partyTopCamera = null;
	/// <summary>
	/// Set after InitializeImpl returns, whether or not a camera was created; SetupMultiLobbyAvatar
	/// checks only this flag.
	/// </summary>
	public bool isInit {
		get;
		private set;
	}
	public bool isEndOfSetup {
		get {
			if( !isSetupBackground ) {
				return false;
			}
			if( !isSetupAvatar ) {
				return false;
			}
			return true;
		}
	}
	private GameObject partyTopRootObject = null;
	private Transform partyTopCameraTrans = null;
	private Quaternion partyTopCameraDefaultAngle;
	private Vector3 partyTopCameraDefaultPosition;
	private float partyTopCameraDefaultFov;

	/// <summary>
	/// Lift-up target pose in the camera parent's local space, used by LiftUpHomeCamera.
	/// </summary>
	private Vector3 LiftUpPosition = new Vector3( -0.0f, 0.1f, -1.6f );
	private Quaternion LiftUpEuler = Quaternion.Euler( 7.0f, 0.0f, 0 );
	private float LiftUpFov = 70.0f;

	public void Initialize()
	{
		InitializeImpl( DefaultCameraPrefab );
		isInit = true;
	}

	/// <summary>
	/// Reuses a root object found by name or creates one, resolves bgLayer, and loads the camera
	/// prefab from Resources only while no camera is held. The camera's default rotation, position
	/// and FOV are recorded here for LiftDownHomeCamera and the CopyTo methods.
	/// </summary>
	private void InitializeImpl( string cameraPrefab )
	{
		if( string.IsNullOrEmpty( cameraPrefab ) ) {
			cameraPrefab = DefaultCameraPrefab;
		}

		if( partyTopRootObject == null ) {
			GameObject tmp = GameObject.Find( DefaultRootObject );
			if( tmp == null ) {
				tmp = new GameObject( DefaultRootObject );
			}
			partyTopRootObject = tmp;
		}

		UpdateBGLayer();
		// NameToLayer gives -1 for an undefined layer name; no camera is then loaded, so Update
		// stays idle.
		if( bgLayer == -1 ) {
			return;
		}

		if( partyTopCamera == null ) {
			UnityEngine.Object loadObject = Resources.Load( cameraPrefab );
			if( loadObject != null ) {
				GameObject cameraObject = Instantiate( loadObject ) as GameObject;
				cameraObject.transform.parent = partyTopRootObject.transform;
				partyTopCamera = cameraObject.camera;
				if( partyTopCamera == null ) {
					return;
				}
				// Visible view size in pixels, used by HomePosToScreenPos; e.g. screenWidth 1136
				// with rect width 0.5 gives 568.
				homeViewWidth = uiUtil.screenWidth * partyTopCamera.rect.width;
				homeViewHeight = uiUtil.screenHeight * partyTopCamera.rect.height;
				// Kept off until CameraActivate is called.
				partyTopCamera.enabled = false;
				partyTopCameraTrans = partyTopCamera.transform;
				partyTopCameraDefaultAngle = partyTopCameraTrans.localRotation;
				partyTopCameraDefaultPosition = partyTopCameraTrans.localPosition;
				partyTopCameraDefaultFov = partyTopCamera.fieldOfView;
			}
		}

		// Sets time to 0, which CameraUpdate treats as no tween running.
		InitializeCameraMoveParam();
	}

	public void Unload()
	{
		// The setter re-layers the scene onto "capture" only if capture was false, before the
		// background root is hidden.
		capture = true;

		// Background objects are only hidden here; UnloadBackground destroys them.
		SetActiveBackground( false );

		if( partyTopCamera != null ) {
			Destroy( partyTopCamera.gameObject );
			partyTopCamera = null;
		}

		// With the flag false, the turn methods refuse to start until SetupHomeAvatar runs again.
		isSetupAvatar = false;
		if( avatarSettings != null ) {
			avatarSettings = null;
		}
		if( homeCharaTable != null ) {
			homeCharaTable.Dispose();
			homeCharaTable = null;
		}
	}

	public void CameraActivate()
	{
		if( partyTopCamera != null ) {
			partyTopCamera.enabled = true;
		}
	}

	public void CameraDeactivate()
	{
		if( partyTopCamera != null ) {
			partyTopCamera.enabled = false;
		}
	}

	/// <summary>
	/// True while the background preload coroutine is held; DoPreloadBG and StopPreloadBG clear it.
	/// </summary>
	public bool WaitLoading()
	{
		if( doPreloadBG_ != null ) {
			return true;
		}
		return false;
	}

	private void Update()
	{
		if( partyTopCamera == null ) {
			return;
		}
		CameraUpdate();
		AvaterUpdate();
	}

	private bool isSetupAvatar
	{
		get;
		set;
	}
	/// <summary>
	/// Builds the avatar table only when none exists, so repeated calls only set the flag. Members
	/// or avatars that are missing leave their slot null and get no table entry. Rotation counters
	/// and any pending move are reset with the table.
	/// </summary>
	public void SetupHomeAvatar()
	{
		if( avatarSettings == null ) {
			avatarSettings = PartyTopAvatarSettings.LoadSettings();
		}
		if( homeCharaTable == null ) {
			avaterRotationParam = 0;
			nextAvaterRotationParam = 0;
			avatarMoveParam = null;
			avaterMoveTranses = new Transform[MemberCount];
			homeCharaTable = new Dictionary<int, HomeChara>();

			int memberOrder = 1;
			// i stays memberOrder - 1, so order 1 lands in slot 0, the centre slot.
			for( int i = 0; memberOrder <= MemberCount; memberOrder++, i++ ) {
				entityMember member = SingletonMonoBehaviour<dbMember>.instance.GetMember( partyNum, memberOrder );
				if( member == null ) {
					continue;
				}
				string avatarName = string.Format( "avatar{0}{1}", partyNum, memberOrder );
				AvatarModel avatar = SingletonMonoBehaviour<AvatarMng>.instance.GetAvatar( avatarName );
				if( avatar != null ) {
					avatar.SetSubParent( partyTopRootObject.transform );
					avatar.SetDispMode( AvatarModel.DispMode.SubWindow_Home );
					HomeChara homeChara = new HomeChara( this, member, avatarName, avatar, partyTopCamera );
					avatarSettings.SetupAvatar( homeChara );

					avaterMoveTranses[i] = homeChara.rootTrans;
					homeCharaTable.Add( memberOrder, homeChara );
				}
			}
		}
		isSetupAvatar = true;
	}

	/// <summary>
	/// Reapplies settings only to charas reporting CheckDirty, then asks AvatarMng to switch to the
	/// SubWindow_Home display mode.
	/// </summary>
	public void UpdateHomeAvatarSettings()
	{
		if( homeCharaTable == null || avatarSettings == null ) {
			return;
		}

		foreach( KeyValuePair<int, HomeChara> kv in homeCharaTable ) {
			HomeChara homeChara = kv.Value;
			if( !homeChara.CheckDirty ) {
				continue;
			}
			avatarSettings.SetupAvatar( homeChara );
		}

		SingletonMonoBehaviour<AvatarMng>.instance.ChangeDispMode( AvatarModel.DispMode.SubWindow_Home );
	}

	/// <summary>
	/// order is the member order key (1-based); returns null when there is no table or no entry.
	/// </summary>
	public HomeChara GetHomeChara( int order )
	{
		if( homeCharaTable == null ) {
			return null;
		}
		HomeChara chara;
		homeCharaTable.TryGetValue( order, out chara );
		return chara;
	}
	/// <summary>
	/// Returns a new array in dictionary enumeration order, or an empty array before setup.
	/// </summary>
	public HomeChara[] GetHomeCharas()
	{
		if( homeCharaTable == null ) {
			return new HomeChara[] { };
		}

		List<HomeChara> fooList = new List<HomeChara>( homeCharaTable.Values );
		return fooList.ToArray();
	}
	public void RegisterHomeAvatarTapAction( Action<int> onTapAction )
	{
		if( homeCharaTable == null ) {
			return;
		}

		foreach( KeyValuePair<int, HomeChara> kv in homeCharaTable ) {
			kv.Value.SetTapAction( onTapAction );
		}
	}

	public void SetupFemaleSpecialEquip()
	{
		if( homeCharaTable == null ) {
			return;
		}

		foreach( KeyValuePair<int, HomeChara> kv in homeCharaTable ) {
			kv.Value.SetupFemaleSpecialEquip();
		}
	}

	/// <summary>
	/// Casts from the current mouse position through the camera for up to 1000 units, against
	/// bgLayer only. The first chara whose avatarCollider is the collider that was hit gets OnTap,
	/// and the method then returns true.
	/// </summary>
	public bool CheckHitCharaOnTap( Vector2 pos )
	{
		if( homeCharaTable == null ) {
			return false;
		}

		Ray ray = partyTopCamera.ScreenPointToRay( Input.mousePosition );
		RaycastHit hit;

		if( Physics.Raycast( ray, out hit, 1000, 1 << bgLayer ) ) {
			foreach( KeyValuePair<int, HomeChara> kv in homeCharaTable ) {
				HomeChara homeChara = kv.Value;
				BoxCollider core = homeChara.avatarCollider;
				if( core != hit.collider ) {
					continue;
				}
				homeChara.listener.OnTap();
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// order must be a key in homeCharaTable, or the indexer throws KeyNotFoundException. work
	/// counts slots scanned from the front up to and including the target, and lDistance counts
	/// them from the back. With 3 slots, a target in slot 1 gives 2 against 2 and turns right,
	/// while slot 2 gives 3 against 1 and turns left. Either way one step brings the target to slot
	/// 0.
	/// </summary>
	public bool ChangeCenterCharacter( int order )
	{
		if( !isSetupAvatar ) {
			return false;
		}
		if( avatarMoveParam != null ) {
			return false;
		}

		Transform transPriest = homeCharaTable[order].rootTrans;
		if( avaterMoveTranses[0] == transPriest ) {
			// 指定キャラクターは既に中心のキャラ
			return false;
		}
		int work = 0;
		int lDistance = 0;

		for( int i = 0; i < MemberCount; i++ ) {
			work++;
			if( avaterMoveTranses[i] == transPriest ) {
				break;
			}
		}
		for( int i = MemberCount - 1; i >= 0; i-- ) {
			lDistance++;
			if( avaterMoveTranses[i] == transPriest ) {
				break;
			}
		}

		bool turnLeft = work > lDistance;
		if( turnLeft ) {
			return TurnLeftCharacter();
		} else {
			return TurnRightCharacter();
		}
	}

	/// <summary>
	/// Decrements the rotation target and starts a clockwise MoveParam, which moves slot 2 to the
	/// centre. It returns false while a move is running or before setup.
	/// </summary>
	public bool TurnLeftCharacter()
	{
		if( !isSetupAvatar ) {
			return false;
		}
		if( avatarMoveParam != null ) {
			return false;
		}

		nextAvaterRotationParam--;
		if( OnMoveStartCharacter != null ) {
			OnMoveStartCharacter();
		}
		avatarMoveParam = new MoveParam( avatarSettings, true, avaterMoveTranses );
		return true;
	}

	/// <summary>
	/// Increments the rotation target and starts a counter-clockwise MoveParam, which moves slot 1
	/// to the centre.
	/// </summary>
	public bool TurnRightCharacter()
	{
		if( !isSetupAvatar ) {
			return false;
		}

		if( avatarMoveParam != null ) {
			return false;
		}

		nextAvaterRotationParam++;
		if( OnMoveStartCharacter != null ) {
			OnMoveStartCharacter();
		}
		avatarMoveParam = new MoveParam( avatarSettings, false, avaterMoveTranses );

		return true;
	}

	/// <summary>
	/// Steps the running move; once Move reports it has settled, avaterMoveTranses is reordered to
	/// match and OnMoveEndCharacter fires.
	/// </summary>
	public void AvaterUpdate()
	{
		if( avatarMoveParam == null ) {
			return;
		}
		if( !avatarMoveParam.Move() ) {
			// Only one move runs at a time, so diff is +1 after a left turn and -1 after a right
			// turn.
			int diff = avaterRotationParam - nextAvaterRotationParam;

			Transform[] works = new Transform[MemberCount];
			// With 3 slots, diff > 0 starts at 2 and gives [old2, old0, old1]; otherwise it starts
			// at 1 and gives [old1, old2, old0]. These orders match the destinations MoveParam
			// used.
			int start = diff > 0 ? MemberCount - 1 : 1;
			for( int i = 0; i < MemberCount; ) {
				start %= MemberCount;
				works[i] = avaterMoveTranses[start];
				i++;
				start++;
			}

			avaterMoveTranses = works;
			avaterRotationParam = nextAvaterRotationParam;
			avatarMoveParam = null;
			if( OnMoveEndCharacter != null ) {
				OnMoveEndCharacter();
			}
		}
	}

	public Action OnMoveStartCharacter;
	public Action OnMoveEndCharacter;

	/// <summary>
	/// Caches an object found by name anywhere in the scene. If none exists, it creates one under
	/// the root at avatar1Position in world space, loading avatarSettings first if needed.
	/// </summary>
	public Transform FindAvater1SettingPositionTrans()
	{
		if( partyTopRootObject == null ) {
			return null;
		}
		if( avatar1SettingPosObject == null ) {
			avatar1SettingPosObject = GameObject.Find( "Avatar1SettingPositionObject" );
			if( avatar1SettingPosObject == null ) {
				if( avatarSettings == null ) {
					avatarSettings = PartyTopAvatarSettings.LoadSettings();
				}
				avatar1SettingPosObject = SingletonMonoBehaviour<nguiMng>.instance.CreateGameObject( "Avatar1SettingPositionObject", -1 );
				uiUtil.SetParent( avatar1SettingPosObject, partyTopRootObject );
				avatar1SettingPosObject.transform.position = avatarSettings.avatar1Position;
			}
		}
		return avatar1SettingPosObject.transform;
	}

	public bool isSetupBackground {
		get;
		private set;
	}
	/// <summary>
	/// Takes the background id from the party user's base object map entry, falling back to
	/// "bgMapplain01" when there is no user, no entry or an empty id.
	/// </summary>
	public void SetupBackground()
	{
		string bgName = null;
		entityParty user = SingletonMonoBehaviour<dbParty>.instance.GetUser( partyNum );
		if( user != null ) {
			objMap info = SingletonMonoBehaviour<dbObjMap>.instance.Get( user.baseObjid );
			if( info != null ) {
				bgName = info.bgid;
			}
		}
		if( string.IsNullOrEmpty( bgName ) ) {
			bgName = "bgMapplain01";
		}
		SetupBackground( bgName );
	}

	public void SetupBackground( string bgName )
	{
		SetupBackgroundImpl( bgName );
	}

	public void SetupUniqueBackground( string bgName )
	{
		SetupBackgroundImpl( bgName, true );
	}

	/// <summary>
	/// Replaces any previous SubPartyBG, sets the new one up on bgLayer under the BG root, then
	/// loads it asynchronously.
	/// </summary>
	private void SetupBackgroundImpl( string bgName, bool useUniqueBG = false )
	{
		SetupBGRoot();

		if( partyBG != null ) {
			partyBG.Clear();
			partyBG = null;
		}

		partyBG = new SubPartyBG();
		partyBG.Setup( bgName, true, bgLayer, bgLayerRoot, ResPath_PrefabHomeBGObject, false );

		StartPreloadBG( useUniqueBG );
	}

	/// <summary>
	/// Polls once per frame end until loading finishes, then creates the background, shows it in
	/// Battle mode and marks setup done.
	/// </summary>
	IEnumerator DoPreloadBG( bool useUniqueBG )
	{
		partyBG.Load();
		while( !partyBG.IsLoaded() ) {
			yield return new WaitForEndOfFrame();
		}
		partyBG.Create();
		partyBG.ChangeBG( eBattleMode.Battle, useUniqueBG );

		isSetupBackground = true;

		doPreloadBG_ = null;
	}

	void StartPreloadBG( bool useUniqueBG = false )
	{
		// Only one preload runs at a time. A second call while loading stops the first coroutine
		// and starts a new one with its own useUniqueBG value.
		if( doPreloadBG_ != null ) {
			StopPreloadBG();
		}
		doPreloadBG_ = DoPreloadBG( useUniqueBG );

		StartCoroutine( doPreloadBG_ );
	}

	/// <summary>
	/// Stopping mid-load leaves isSetupBackground false, so isEndOfSetup stays false until a new
	/// load completes.
	/// </summary>
	void StopPreloadBG()
	{
		if( doPreloadBG_ == null ) {
			return;
		}
		StopCoroutine( doPreloadBG_ );

		isSetupBackground = false;
		doPreloadBG_ = null;
	}

	/// <summary>
	/// Created once, at the root's origin; only this object's own layer is set here, while
	/// UpdateBGLayer re-layers the whole subtree.
	/// </summary>
	private void SetupBGRoot()
	{
		if( bgLayerRoot == null ) {
			bgLayerRoot = new GameObject( "BGRoot" ).transform;
			bgLayerRoot.gameObject.layer = bgLayer;
			bgLayerRoot.parent = partyTopRootObject.transform;
			bgLayerRoot.localPosition = Vector3.zero;
			bgLayerRoot.localScale = Vector3.one;
		}
	}

	public void UnloadBackground()
	{
		isSetupBackground = false;

		if( partyBG != null ) {
			// The preload is stopped only when a background object exists.
			StopPreloadBG();

			partyBG.Clear();
			partyBG = null;
		}
		if( bgLayerRoot != null ) {
			Destroy( bgLayerRoot.gameObject );
			bgLayerRoot = null;
		}
	}

	private int bgLayer = 0;
	private Transform bgLayerRoot = null;
	private IEnumerator doPreloadBG_ = null;
	/// <summary>
	/// Uses "capture" or, e.g., "sub2_scene" for partyNum 2. The camera's culling mask is set to
	/// that single layer, so it renders only the background and avatars placed there.
	/// </summary>
	void UpdateBGLayer()
	{
		layerName = capture ? "capture" : new StringBuilder( "sub" ).Append( partyNum ).Append( "_scene" ).ToString();
		bgLayer = LayerMask.NameToLayer( layerName );

		if( bgLayerRoot != null ) {
			SystemUtil.ChangeLayer( bgLayerRoot, bgLayer );
		}
		if( partyTopCamera != null ) {
			partyTopCamera.cullingMask = 1 << bgLayer;
		}
	}

	/// <summary>
	/// On showing a loaded background, ChangeBG is reapplied with the unique flag false.
	/// </summary>
	public void SetActiveBackground( bool active )
	{
		uiUtil.SetActive( bgLayerRoot, active );

		if( active && partyBG != null && partyBG.IsLoaded() ) {
			partyBG.ChangeBG( eBattleMode.Battle, false );
		}
	}

	/// <summary>
	/// Copies every camera setting but restores the default FOV, not the current tweened one.
	/// </summary>
	public void CopyToCamera( Camera cam )
	{
		if( cam != null && partyTopCamera != null ) {
			cam.CopyFrom( partyTopCamera );
			cam.fieldOfView = partyTopCameraDefaultFov;
		}
	}
	/// <summary>
	/// Applies the recorded default pose, not the current one.
	/// </summary>
	public void CopyToCameraTrans( Transform trans )
	{
		if( trans != null ) {
			trans.localPosition = partyTopCameraDefaultPosition;
			trans.localRotation = partyTopCameraDefaultAngle;
		}
	}

	public void InitializeCameraMoveParam()
	{
		time = 0.0f;
		currentTime = 0.0f;
		workVel = 0.0f;
	}

	/// <summary>
	/// Tweens from the current pose, so an interrupted lift continues smoothly; the camera must
	/// already exist.
	/// </summary>
	public void LiftUpHomeCamera()
	{
		cameraFromEuler = partyTopCameraTrans.localRotation;
		cameraToEuler = LiftUpEuler;
		cameraFromPosition = partyTopCameraTrans.localPosition;
		cameraToPosition = LiftUpPosition;
		cameraFromFov = partyTopCamera.fieldOfView;
		cameraToFov = LiftUpFov;

		time = 0.3f;
		currentTime = 0.0f;
		workVel = 0.0f;
	}

	public void LiftDownHomeCamera()
	{
		cameraFromEuler = partyTopCameraTrans.localRotation;
		cameraToEuler = partyTopCameraDefaultAngle;
		cameraFromPosition = partyTopCameraTrans.localPosition;
		cameraToPosition = partyTopCameraDefaultPosition;
		cameraFromFov = partyTopCamera.fieldOfView;
		cameraToFov = partyTopCameraDefaultFov;

		time = 0.3f;
		currentTime = 0.0f;
		workVel = 0.0f;
	}

	private Vector3 cameraFromPosition;
	private Vector3 cameraToPosition;
	private Quaternion cameraFromEuler;
	private Quaternion cameraToEuler;
	private float cameraFromFov;
	private float cameraToFov;
	float time = 0.0f;
	float currentTime = 0.0f;
	float workVel = 0.0f;
	/// <summary>
	/// Applies the pose at currentTime, then advances currentTime toward 1 with a 0.3 s SmoothDamp.
	/// On the first frame the velocity becomes positive, so the tween ends only once it drops below
	/// 0.01; it then snaps to the targets.
	/// </summary>
	private void CameraUpdate()
	{
		if( time == 0.0f ) {
			return;
		}
		partyTopCameraTrans.localPosition = Vector3.Lerp( cameraFromPosition, cameraToPosition, currentTime );
		partyTopCameraTrans.localRotation = Quaternion.Slerp( cameraFromEuler, cameraToEuler, currentTime );
		partyTopCamera.fieldOfView = Mathf.Lerp( cameraFromFov, cameraToFov, currentTime );
		currentTime = Mathf.SmoothDamp( currentTime, 1.0f, ref workVel, time );

		if( workVel < 0.01f ) {
			partyTopCameraTrans.localPosition = cameraToPosition;
			partyTopCameraTrans.localRotation = cameraToEuler;
			partyTopCamera.fieldOfView = cameraToFov;
			time = 0.0f;
		}
	}

	//マルチロビー用召喚カメラ
	private const string MultiLobbyCameraPrefab = "MultiLobbyCamera";

	/// <summary>
	/// Same as Initialize but loads the MultiLobbyCamera prefab.
	/// </summary>
	public void InitalizeMultiLobby()
	{
		InitializeImpl( MultiLobbyCameraPrefab );
		isInit = true;
	}

	/// <summary>
	/// Fills only homeCharaTable. avaterMoveTranses and isSetupAvatar are left unchanged, and the
	/// avatar stays Hidden.
	/// </summary>
	public void SetupMultiLobbyAvatar( int order, entityMember member )
	{
		if( !isInit ) {
			return;
		}
		if( member == null ) {
			return;
		}

		if( multiPartyAvatarSettings == null ) {
			multiPartyAvatarSettings = MultiPartyAvatarSettings.LoadSettings();
		}

		if( homeCharaTable == null ) {
			homeCharaTable = new Dictionary<int, HomeChara>();
		}

		HomeChara homeChara = null;
		//プレイヤー位置が異なる場合は同じメンバーでも作り直す
		foreach( KeyValuePair<int, HomeChara> kv in homeCharaTable ) {
			if( kv.Key != order && kv.Value.member != member ) {
				continue;
			}

			kv.Value.Dispose();
			homeCharaTable.Remove( kv.Value.partyOrder );
			break;
		}

		//プレイヤー位置が同じ場合は作り直す
		if( homeCharaTable.TryGetValue( order, out homeChara ) ) {
			homeChara.Dispose();
			homeCharaTable.Remove( order );
		}

		string avatarName = string.Format( "avatar{0}{1}", partyNum, order );
		AvatarModel avatar = SingletonMonoBehaviour<AvatarMng>.instance.GetAvatar( avatarName );
		if( avatar != null ) {
			avatar.SetSubParent( partyTopRootObject.transform );
			HomeChara hChara = new HomeChara( this, member, avatarName, avatar, partyTopCamera );
			avatar.SetDispMode( AvatarModel.DispMode.Hidden );
			multiPartyAvatarSettings.SetupAvatar( hChara );
			homeCharaTable.Add( order, hChara );
		}
	}

	// ユーティリティ
	public Vector3 HomePosToScreenPos( ref Vector3 pos, Transform uiRootTrans )
	{
		if( partyTopCamera != null ) {
			pos = partyTopCamera.WorldToViewportPoint( pos );
		}

		// −（画面幅）/ 2 〜　＋（画面幅）/ 2の範囲にピクセル座標を変換する
		// 画面の左上 （-width/2 , height/2）
		// 画面の右下 （ width/2 , -height/2）
		// 画面の中心 （ 0, 0) 

		pos.x = ( pos.x * homeViewWidth ) - ( homeViewWidth * 0.5f );
		pos.y = ( pos.y * homeViewHeight ) - ( homeViewHeight * 0.5f );
		return pos;
	}
	/// <summary>
	/// Same conversion as the overload above, writing the result back into pos as well as returning
	/// it.
	/// </summary>
	public Vector3 HomePosToScreenPos( ref Vector3 pos )
	{
		if( partyTopCamera != null ) {
			pos = partyTopCamera.WorldToViewportPoint( pos );
		}

		// −（画面幅）/ 2 〜　＋（画面幅）/ 2の範囲にピクセル座標を変換する
		// 画面の左上 （-width/2 , height/2）
		// 画面の右下 （ width/2 , -height/2）
		// 画面の中心 （ 0, 0) 

		pos.x = ( pos.x * homeViewWidth ) - ( homeViewWidth / 2f );
		pos.y = ( pos.y * homeViewHeight ) - ( homeViewHeight / 2f );
		return pos;
	}

	/// <summary>
	/// One rotation of the avatars between the fixed slot poses from settings. It fills exactly
	/// three slots: clockwise moves slot 0 to 1, 1 to 2 and 2 to 0, and counter-clockwise goes the
	/// reverse way.
	/// </summary>
	class MoveParam {
		private Transform[] targets;
		private Vector3[] fromPos;
		private Vector3[] toPos;
		private Quaternion[] fromRotation;
		private Quaternion[] toRotation;
		private int currentParam = 0;
		private int nextParam = 0;
		private float workTime;
		private float workVel;

		public MoveParam( PartyTopAvatarSettings settings, bool cw, params Transform[] targets )
		{
			this.targets = targets;
			this.fromPos = new Vector3[MemberCount];
			this.toPos = new Vector3[MemberCount];
			this.fromRotation = new Quaternion[MemberCount];
			this.toRotation = new Quaternion[MemberCount];

			this.fromPos[0] = settings.avatar1Position;
			this.fromPos[1] = settings.avatar2Position;
			this.fromPos[2] = settings.avatar3Position;

			this.fromRotation[0] = Quaternion.Euler( 0.0f, settings.avatar1Rotation, 0.0f );
			this.fromRotation[1] = Quaternion.Euler( 0.0f, settings.avatar2Rotation, 0.0f );
			this.fromRotation[2] = Quaternion.Euler( 0.0f, settings.avatar3Rotation, 0.0f );

			if( cw ) {
				this.toPos[0] = settings.avatar2Position;
				this.toPos[1] = settings.avatar3Position;
				this.toPos[2] = settings.avatar1Position;

				this.toRotation[0] = Quaternion.Euler( 0.0f, settings.avatar2Rotation, 0.0f );
				this.toRotation[1] = Quaternion.Euler( 0.0f, settings.avatar3Rotation, 0.0f );
				this.toRotation[2] = Quaternion.Euler( 0.0f, settings.avatar1Rotation, 0.0f );
			} else {
				this.toPos[0] = settings.avatar3Position;
				this.toPos[1] = settings.avatar1Position;
				this.toPos[2] = settings.avatar2Position;

				this.toRotation[0] = Quaternion.Euler( 0.0f, settings.avatar3Rotation, 0.0f );
				this.toRotation[1] = Quaternion.Euler( 0.0f, settings.avatar1Rotation, 0.0f );
				this.toRotation[2] = Quaternion.Euler( 0.0f, settings.avatar2Rotation, 0.0f );
			}

			workTime = 0.0f;
			workVel = 0.0f;
		}

		/// <summary>
		/// Applies the poses at workTime, then advances it with a 0.1 s SmoothDamp. It returns true
		/// while the speed is above 0.01, and on the first call the speed has just become positive.
		/// Null slots are skipped.
		/// </summary>
		public bool Move()
		{
			for( int i = 0; i < MemberCount; i++ ) {
				if( targets[i] != null ) {
					targets[i].localPosition = Vector3.Lerp( fromPos[i], toPos[i], workTime );
					targets[i].localRotation = Quaternion.Slerp( fromRotation[i], toRotation[i], workTime );
				}
			}
			workTime = Mathf.SmoothDamp( workTime, 1f, ref workVel, 0.1f );
			return workVel > 0.01f;
		}
	};

	private MoveParam avatarMoveParam = null;
	private Dictionary<int, HomeChara> homeCharaTable = null;
	/// <summary>
	/// Slot count shared by the rotation code and MoveParam.
	/// </summary>
	private static int MemberCount = GAMEDEFINE.PARTY_PLAYER_MEMBER_MAX;
	private Transform[] avaterMoveTranses;
	/// <summary>
	/// Each turn moves nextAvaterRotationParam by one; AvaterUpdate copies it here when the move
	/// ends, and the sign of their difference picks the reorder direction.
	/// </summary>
	private int avaterRotationParam = 0;
	private int nextAvaterRotationParam = 0;

	PartyTopAvatarSettings avatarSettings = null;
	MultiPartyAvatarSettings multiPartyAvatarSettings = null;

	GameObject avatar1SettingPosObject = null;

	/// <summary>
	/// Placeholder sizes used until InitializeImpl reads them from the camera rect.
	/// </summary>
	private float homeViewWidth = 100f;
	private float homeViewHeight = 100f;

	private SubPartyBG partyBG = null;
	private const string ResPath_PrefabHomeBGObject = "Prefab/HomeBGObject";
	private bool m_capture = false;
	/// <summary>
	/// Calls UpdateBGLayer only when the value actually changes.
	/// </summary>
	public bool capture {
		get {
			return m_capture;
		}
		set {
			if( m_capture != value ) {
				m_capture = value;
				UpdateBGLayer();
			}
		}
	}
	private string layerName = null;
}
