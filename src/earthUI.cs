/*
 * Moves a camera rig around a planet, driven by touch gestures and by scripted targets. The rig
 * has three transforms: an outer joint whose rotation picks the point looked at on the sphere, an
 * inner joint whose local X rotation is the elevation and whose local Z position is the height
 * above the centre, and the camera, whose local Z is the dolly distance. Each frame Update sets
 * the shadow distance, runs one automatic tracking step from UpdateCamera while the target flag is
 * set, then reads one- and two-finger input for slide, twist, elevation and pinch, keeps the look
 * point inside the terrain limit, and applies slide inertia. The setTarget methods fill the target
 * fields and choose a CameraTrackingState mode, and UpdateCamera reads both. CameraModeCtrl saves
 * the rig when leaving EARTH and restores it on return; FIELD entry expects PreFieldMissionCamera
 * to have run first.
 */
using UnityEngine;
using System.Collections;

public class earthUI : SingletonMonoBehaviour<earthUI>
{
	/// <summary>
	/// Defaults that CameraLimiter(true) copies into the live limit fields. The dolly values are
	/// multiplied by the planet's radius_rate in SetupPlanetCameraValue before they become
	/// CAM_DOLLY_MAX and CAM_DOLLY_MIN.
	/// </summary>
	private const float __DEFAULT_CAM_DOLLY_MAX = 346.0f;
	private const float __DEFAULT_CAM_DOLLY_MIN = 6.0f;
	/// <summary>
	/// Copied into __EDIT_CAM_DOLLY_MAX_VALUE, which SetupPlanetCameraValue uses as the closest
	/// dolly distance when the system EDIT flag is set.
	/// </summary>
	private const float __DEFAULT_EDIT_CAM_DOLLY_MIN = 0.5f;
	/// <summary>
	/// Restored into CAM_ELEVATION_MAX when the limiter is turned on; with the limiter off the cap
	/// rises to 85.
	/// </summary>
	private const float __DEFAULT_CAM_ELEVATION_MAX = 60.0f;

	private bool _enableTouchMove = false;		// 作品によってカメラの移動可否を調整
	/// <summary>
	/// The getter ANDs the stored value with !forceDisableTouch, so forcing touch off does not
	/// overwrite the per-feature setting, and clearing the force flag brings the earlier setting
	/// back.
	/// </summary>
	public bool enableTouchMove 
	{ 
		get { return !forceDisableTouch && _enableTouchMove; }
		set { _enableTouchMove = value; } 
	}

    private bool _enableTouchObject = false;	// 作品によってオブジェクトのタッチ判定を変更
	public bool enableTouchObject
	{ 
		get { return !forceDisableTouch && _enableTouchObject; }
		set { _enableTouchObject = value; } 
	}

	private bool _enableDropPin = false;	// 作品によってドロップピン可否を変更
	public bool enableDropPin 
	{ 
		get { return !forceDisableTouch && _enableDropPin; }
		set { _enableDropPin = value; } 
	}

	/// <summary>
	/// When true, enableTouchMove, enableTouchObject and enableDropPin all read false, whatever
	/// their stored values are.
	/// </summary>
	public bool forceDisableTouch;

	public bool isPlayGenzaichi;

	/// <summary>
	/// Supplies timeUpdate_requiredTime, the curve-scale table and the three time curves.
	/// UpdateCamera reads timeUpdate_requiredTime on every call in any tracking mode, so this must
	/// be assigned before tracking starts.
	/// </summary>
	public earthUIParams prefabParam;

	/////////////////////////////////
	GameObject	m_objCamJoint;		// 視点移動用オブジェクト
	GameObject	m_objCamJoint2;		// 視線上下角度移動用オブジェクト
	GameObject	m_objCamera;		// カメラ

	////////////////////////////////////////
	//カメラ
	public float CAM_DOLLY_MAX { get; private set; }
	/// <summary>
	/// Farthest dolly distance. SetupPlanetCameraValue sets it per camera mode, and SetCameraDolly,
	/// setTarget and CameraDollyToDistance clamp against it.
	/// </summary>
	public float CAM_DOLLY_MIN { get; private set; }
	/// <summary>
	/// Span of the dolly range. With the EARTH defaults and radius_rate 1 it is 346 − 6 = 340.
	/// </summary>
	public float CAM_DOLLY_OFFSET { get { return CAM_DOLLY_MAX - CAM_DOLLY_MIN; } }
	public float nowCameraDolly { get; private set; }
	/// <summary>
	/// nowCameraDolly mapped onto 0..1 by CameraDollyTo01. With the EARTH defaults, a dolly of 176
	/// gives (176 − 6) / 340 = 0.5.
	/// </summary>
	public float nowCameraDolly01 { get; private set; }

	/// <summary>
	/// Multiplied by 1500 in the double-tap zoom step; SetupPlanetCameraValue scales it with
	/// radius_rate.
	/// </summary>
	private float CAM_DOLLY_RATE = 0.1f;
	/// <summary>
	/// RecalculateCameraClipPlane interpolates the clip planes between these MIN and MAX values by
	/// dolly / CAM_DOLLY_MAX.
	/// </summary>
	private float CAM_FARCLIP_MAX = 1500.0f;
	private float CAM_FARCLIP_MIN = 300.0f;
	private float CAM_NEARCLIP_MAX = 50.0f;
	private float CAM_NEARCLIP_MIN = 0.01f;
	/// <summary>
	/// Maximum length of every touch raycast (terrain layer 8 and object layer 9).
	/// </summary>
	private float CAM_TOUCH_DIS = 600.0f;
	/// <summary>
	/// Upper and lower clamp for AngleElevation in the two-finger vertical gesture and in every
	/// setTarget variant; CameraLimiter rewrites the maximum.
	/// </summary>
	public float CAM_ELEVATION_MAX  = 60.0f;					//カメラ移動最大角
	public float CAM_ELEVATION_MIN = 0.0f;					//カメラ移動最小角


	/// <summary>
	/// Sizes the per-slot touch arrays. The two-finger code reads slots 0 and 1 directly, so it
	/// must stay at least 2. The touch loop stops after this many entries, so a third finger is not
	/// stored.
	/// </summary>
	private int TOUCH_COUNT_MAX = 2;			//同時に感知するタッチの上限
	//タッチ入力の判断中
    /// <summary> 画面の触れているフラグ </summary>
	private bool[] viewer;
	/// <summary> 画面に触れたらtrue </summary>
	bool touchDown = false;
    /// <summary> 画面に触れた座標 </summary>
	Vector3 touchDownScr = Vector3.zero;
    /// <summary> 画面に触れた時のレイ情報 </summary>
	Ray touchDownRay = new Ray();
    /// <summary> 画面に触れたときにレイがぶつかった情報 </summary>
	RaycastHit touchDownHit = new RaycastHit();
    /// <summary> touchDownHitのポジション </summary>
	Vector3 touchDownPos = Vector3.zero;
    /// <summary> 画面を移動したらtrue </summary>
	bool touchMove = false;
    /// <summary> 画面を移動した座標 </summary>
	Vector3 touchMoveScr = Vector3.zero;
    /// <summary> 画面を移動した時のレイ情報 </summary>
	Ray touchMoveRay = new Ray();
    /// <summary> 画面を移動したときにレイがぶつかった情報 </summary>
	RaycastHit touchMoveHit = new RaycastHit();
    /// <summary> touchMoveHitのポジション </summary>
	Vector3 touchMovePos = Vector3.zero;
    /// <summary> UIを触れたらtrue </summary>
	private bool touchUIPressed = false;
    /// <summary> 画面を触れている間に地形から外れたらtrue </summary>
	bool kurun = false;
    /// <summary> カメラの現在の角度 </summary>
	float AngleElevation = 0.0f;							//視線上下角度
	private bool bRollBegan = false;
	private bool bRollMoved = false;
	private Vector3 vRollPosPrev;
	private Vector3 vRollPos;
	private Vector3 vRollPosDelta;
	private float fPinchDelta = 0.0f;
	/// <summary> 2点時、前回の2点間の方向 </summary>
	private Vector2 m_vDirPre;
    /// <summary> 起動時の初期軸 </summary>
	private Quaternion m_quaCenter;

    /// <summary> 操作ID単位のタッチしたらtrue </summary>
	private bool[] touchBegan;
    /// <summary> 操作ID単位でスワイプ可能ならtrue </summary>
	private bool[] touchMoved;
    /// <summary> 操作ID単位の前にタッチした位置 </summary>
	private Vector3[] touchPosPrev;
    /// <summary> 操作ID単位の今回タッチした位置 </summary>
	private Vector3[] touchPosNext;
    /// <summary> タッチ間の距離 </summary>
	private float touchDistance = 0;

    /// <summary> 前回のピンチの距離 </summary>
	float beforeDorryPinchDistance = 0;
	Vector3 beforeElevPinchCenterPos = Vector3.zero;

    /// <summary> タッチ操作開始座標0 </summary>
	private Vector3 originPos0;
    /// <summary> タッチ操作開始座標1 </summary>
	private Vector3 originPos1;
    /// <summary> 2点タッチの中点 </summary>
	private Vector3 originPos;
    /// <summary> 2点タッチ開始時の2点間の方向 </summary>
	private Vector3 originDir;

    /// <summary> ダブルタップ検証中のフラグ </summary>
	private bool doubleEnable = false;
    /// <summary> ダブルタップ検証時の前回のポジション情報 </summary>
	private Vector3 doublePosPrev;
    /// <summary> ダブルタップ時のタッチ間隔計測用 </summary>
	private float doubleTime = 0;
	/// <summary>
	/// Set by a second touch-down that lands within 0.3 s while doubleEnable holds.
	/// SingleTouchProcess_Up consumes it to zoom toward doublePosPrev.
	/// </summary>
	private bool doubleReserve = false;

	/// <summary>
	/// One-shot request for UpdateCamera. Update clears it before the call, and UpdateCamera sets
	/// it again only while a tracking mode should keep running.
	/// </summary>
	private bool target = false;

    /// <summary> 自動移動で見る対象 </summary>
	private objMap targetObject = null;
    /// <summary> 自動移動で見る対象の座標 </summary>
	private Vector3 targetPos = Vector3.zero;
    /// <summary> 自動移動で見る対象のRot </summary>
	private float targetRot = 0.0f;
    /// <summary> 自動移動で見る対象の角度 </summary>
	private float targetElevation = 0.0f;
    /// <summary> 自動移動で見る対象の距離 </summary>
	private float targetDis = 0.0f;
    /// <summary> 自動移動で見る対象（チュートリアル用） </summary>
	private objMap targetObject2 = null;
    /// <summary> 自動移動で見る対象（チュートリアル用） </summary>
	private Vector3 targetPos2 = Vector3.zero;
    /// <summary> 自動移動で見る対象（チュートリアル用） </summary>
	private float targetRot2 = 0.0f;
    /// <summary> 自動移動で見る対象（チュートリアル用） </summary>
	private float targetElevation2 = 0.0f;
    /// <summary> 自動移動で見る対象（チュートリアル用） </summary>
	private float targetDis2 = 0.0f;
    /// <summary> 自動移動で見る対象（チュートリアル用） </summary>
	private float tutDefaultCameraRange = 0.0f;
    /// <summary> 自動移動で見る対象（チュートリアル用） </summary>
	private float tutDefaultCameraRot = 0.0f;
    /// <summary> 自動移動で見る対象（チュートリアル用） </summary>
	private float tutDefaultCameraElevation = 0.0f;
    /// <summary> 自動移動で見る対象（チュートリアル用） </summary>
	private float tutBetweenTarget1and2Range = 0.0f;

	/// <summary>
	/// Deferred request from RequestLookAt, carried out by LookAtDirection at the next Update and
	/// then cleared. A pitch or distance below zero means "leave as is".
	/// </summary>
	private bool reqLookAt = false;
	private Direction reqLookAtDirection = Direction.NORTH;
	private float reqLookAtPitch = -1f;
	private float reqLookAtDistance = -1f;
	
	/// <summary>
	/// Added to the followed object's rot.y in UpdateTargetRotParam. Start loads it from the Scene.
	/// </summary>
	private float followCamRotOffset = 0.0f;	//頭部横の回転オフセット
	/// <summary>
	/// SmoothDamp velocity shared by UpdateCamRot_Tracking and the tutorial rotation step, so a
	/// switch between them keeps the current angular speed.
	/// </summary>
	private float followCamRotSpeed = 0.0f;
	private float followCamRotSmoothTime = 0.5f; 

	/// <summary>
	/// World position of the look point before this frame's moves. MoveCheck uses it as the start
	/// of the segment it tests against the terrain limit planes.
	/// </summary>
	private Vector3 preLookPos = Vector3.zero;

	/// <summary>
	/// Last angle to the slide target. When the newly measured angle is exactly equal to it, the
	/// slide steps skip rotating, which stops a repeated step when the value no longer changes.
	/// </summary>
	private float beforeCameraAngleOffset = 0.0f;		//視界の回転割合

	/// <summary>
	/// Long-press state: holdFunc stays true while the finger remains within 30 px of holdScr, and
	/// holdTime adds up deltaTime for PinFall.
	/// </summary>
	private bool holdFunc = false;
	private Vector3 holdScr = Vector3.zero;
	private float holdTime = 0.0f;

	private Vector3 m_latestSlideAxis;
	/// <summary>
	/// Direction lock for one-handed sliding. It is reset on each touch-down and fixed on the first
	/// 5 px of motion in SingleTouchProcess_Press.
	/// </summary>
	private SlideCtrlMode m_slideCtrlMode = SlideCtrlMode.DEFAULT;

	/// <summary>
	/// When non-empty, taps only reach this object id and the children listed in its map data; it
	/// also blocks pin requests on touch-down.
	/// </summary>
	public string touchableObjectId;

	/// <summary>
	/// Compared with a squared distance in UpdateCamera, so 25 means the look point moved 5 units
	/// during the first moving step.
	/// </summary>
	private float cameraPlaySoundThreshold = 25.0f;
	/// <summary>
	/// Start pose saved by setTarget_InitParabolaUpdateMode. The TIME_UPDATE slide measures and
	/// applies its rotation relative to these instead of the current pose.
	/// </summary>
	private Matrix4x4 __camslide_BeginMatrix = Matrix4x4.identity;
	private Quaternion __camslide_BeginQuat = Quaternion.identity;


	/// <summary>
	/// Shared between the setTarget methods, which choose a mode, and UpdateCamera, Update and
	/// CheckStopTargetFollow, which read it.
	/// </summary>
	public CameraTrackingState trackingState = new CameraTrackingState();
	
	/// <summary>自動位置調整の状態クラス</summary>
	public class CameraTrackingState
	{
        /// <summary> 自動位置調整モードの種類 </summary>
		public enum CameraTrackingMode
		{
			/// <summary>
			/// No automatic motion. IsCtrl returns true, and finger sliding of the globe runs only
			/// in this mode.
			/// </summary>
			NONE,
			FOLLOW,
			FOLLOW_TUTORIAL,
			FOLLOW_NO_ROT,
			/// <summary>
			/// Follows a party object without the height step. Neither disconnect flag is set, so
			/// only another mode change ends it.
			/// </summary>
			TRACKING,
			/// <summary>
			/// Drives the camera from elapsed time through UpdateCameraFromTime rather than by
			/// easing toward the target.
			/// </summary>
			TIME_UPDATE,
		}
		private CameraTrackingMode mode = CameraTrackingMode.NONE;
		/// <summary>
		/// Per-component switches checked by UpdateCamera. Two or more fingers in FOLLOW_NO_ROT
		/// clear all three, freezing angles while the position keeps following.
		/// </summary>
		public bool isUpdateDolly = true;
		public bool isUpdateElevation = true;
		public bool isUpdateRot = true;
        /// <summary>親ID</summary>
		private int partyNum = -1;
        /// <summary>親の位置を常時反映するかどうか</summary>
		private bool isParty = false;

        /// <summary>ユーザー操作有り</summary>
		private bool isCtrl = false;
        /// <summary>親オブジェクトとの連動状態を解除したいか</summary>
		private bool isTouchDisconnect = false;
        /// <summary>自動位置調整が完了したら自動解除するかどうか</summary>
		private bool autoDisconnect = false;
    
		private bool isUseChangeCamRotSmoothTime = false;
		private float camRotSmoothTime = 0.0f;
		private bool isUseChangeCamSmoothTime = false;
		private float camSmoothTime = 0.0f;
		private bool isUseChangeSmoothFactor = false;
		private float camSmoothFactor = 1.0f;
    
		/// <summary>
		/// Every mode setter goes through here. It clears the three override flags, so values left
		/// from earlier SetCam*Time calls are ignored until set again. It resets the rotation
		/// smooth time to the Scene default and arms the one-time rotation unwrap.
		/// </summary>
		public void Set(CameraTrackingMode trackingMode,
				 int _partyNum, bool _isParty, bool _isCtrl, bool _isTouchDisconnect, bool _autoDisconnect)
		{
			this.mode = trackingMode;
			this.partyNum = _partyNum;
			this.isParty = _isParty;
			this.isCtrl = _isCtrl;
			this.isTouchDisconnect = _isTouchDisconnect;
			this.autoDisconnect = _autoDisconnect;
        
			this.isUseChangeCamRotSmoothTime = false;
			this.isUseChangeCamSmoothTime = false;
			this.isUseChangeSmoothFactor = false;
			this.camRotSmoothTime = SingletonMonoBehaviour<Scene>.instance.m_fCamSmoothTime;
			this.updateCamRot_first = true;
		}
    
        /// <summary>
        /// 自動位置調整無しモードにセットする.
        /// </summary>
		public void SetNoneMode()
		{
			// Makes IsCtrl true and stops UpdateCamera from setting target again.
			Set(CameraTrackingMode.NONE,
				-1, false, false, false, false);
		}
    
        /// <summary>
        /// 進行状況ベース初期化モードにセットする.
        /// </summary>
		public void SetTimeUpdateMode()
		{
			// Auto-disconnect ends the mode on the first step in which nothing moves, and touch
			// disconnect ends it on any touch-driven move.
			Set(CameraTrackingMode.TIME_UPDATE,
				-1, true, false, true, true);
		}
    
        /// <summary>
        /// 追跡モードにセットする.
        /// </summary>
        /// <param name="ctrl">true:ユーザー操作有り</param>
		public void SetFollowMode(bool ctrl = false)
		{
			// With ctrl true, two-finger gestures still work while following. Both disconnect
			// flags are set, so a touch move or reaching the target returns to NONE.
			Set(CameraTrackingMode.FOLLOW,
				-1, false, ctrl, true, true);
		}


        /// <summary>
        /// Roll回転を除外した追跡モードにセットする.
        /// </summary>
        public void SetFollowNoRotMode()
        {
            Set(CameraTrackingMode.FOLLOW_NO_ROT,
                -1, false, false, true, true);
        }


        /// <summary>
        /// プレイヤーを追跡するモードにセットする.
        /// </summary>
        public void SetPlayerFollowMode(int _partyNum)
		{
			// Keeps following after the target is reached (no auto-disconnect), but any
			// touch-driven camera move ends it.
			Set(CameraTrackingMode.FOLLOW,
				_partyNum, true, true, true, false);
		}
    
        /// <summary>
        /// プレイヤーを追跡するだけのモードにセットする.
        /// </summary>
		public void SetPlayerTrackingMode()
		{
			// Keeps the party number set before; with neither disconnect flag, touches and arrival
			// do not end it.
			Set(CameraTrackingMode.TRACKING,
				partyNum, true, true, false, false);
		}
    
        /// <summary>
        /// チュートリアル用:プレイヤー追跡するモードにセットする.
        /// </summary>
		public void SetPlayerFollowTutorialMode(int _partyNum)
		{
			// Set before Set, which does not touch this flag; the first tutorial step clears it
			// after a one-time camera offset.
			isTutorialFirstUpdate = true;
			Set(CameraTrackingMode.FOLLOW_TUTORIAL,
				_partyNum, true, true, true, false);
		}
    
		/// <summary>
		/// Called by PostSetTarget, so each new target enables dolly, elevation and rotation.
		/// Callers that want one off must clear it afterwards.
		/// </summary>
		public void SetAllUpdateFlag(bool enable)
		{
			this.isUpdateDolly = enable;
			this.isUpdateElevation = enable;
			this.isUpdateRot = enable;
			this.updateCamRot_first = true;
		}
    
		/// <summary>
		/// Overrides the smooth times read by UpdateCamera until the next mode setter clears the
		/// flag; the tutorial mode rewrites both every step.
		/// </summary>
		public void SetCamRotSmoothTime(float time)
		{
			this.isUseChangeCamRotSmoothTime = true;
			this.camRotSmoothTime = time;
		}
		public void SetCamSmoothTime(float time)
		{
			this.isUseChangeCamSmoothTime = true;
			this.camSmoothTime = time;
		}

		/// <summary>
		/// Multiplies the 0.01 arrival threshold; for example 5 makes it 0.05.
		/// </summary>
		public void SetCamSmoothFactor(float factor)
		{
			this.isUseChangeSmoothFactor = true;
			this.camSmoothFactor = factor;
		}
    
        /// <summary>
        /// 個別の追跡速度が指定されているかどうか.
        /// </summary>
		public bool IsUseChangeCamRotSmoothTime()
		{
			return this.isUseChangeCamRotSmoothTime;
		}

        /// <summary>
        /// 個別の追跡速度が指定されているかどうか.
        /// </summary>
		public bool IsUseChangeCamSmoothTime()
		{
			return this.isUseChangeCamSmoothTime;
		}

		public bool IsUseChangeCamSmoothFactor()
		{
			return this.isUseChangeSmoothFactor;
		}
    
		public float GetCamRotSmoothTime()
		{
			return this.camRotSmoothTime;
		}
		public float GetCamSmoothTime()
		{
			return this.camSmoothTime;
		}
		public float GetCamSmoothFactor()
		{
			return this.camSmoothFactor;
		}
    
        /// <summary>
        /// When true, the next UpdateCamRot_Tracking unwraps targetRot once before measuring, so
        /// the first turn takes the shorter way round.
        /// </summary>
        public bool updateCamRot_first = true;
    
        public bool isTutorialFirstUpdate = false;
        

        /// <summary>
        /// 位置調整モードを取得する.
        /// </summary>
		public CameraTrackingMode Get()
		{
			return mode;
		}
    
        /// <summary>
        /// 親IDを取得する.
        /// </summary>
		public int GetPartyNum()
		{
			return this.partyNum;
		}

        /// <summary>
        /// 位置調整モードを確認する.
        /// </summary>
        /// <param name="trackingMode">確認したいモード</param>
		public bool Is(CameraTrackingMode trackingMode)
		{
			return mode == trackingMode;
		}
    
        /// <summary>
        /// 親ありモードかどうか.
        /// </summary>
		public bool IsParty()
		{
			return this.isParty;
		}

        /// <summary>
        /// 指定IDの親ありモードかどうか.
        /// </summary>
		public bool IsParty(int _partyNum)
		{
			return this.isParty && this.partyNum == _partyNum;
		}

        /// <summary>
        /// UI操作を受け付けるかどうか.
        /// </summary>
		public bool IsCtrl()
		{
			// NONE always accepts two-finger gestures; other modes accept them only when set with
			// ctrl.
			return mode == CameraTrackingMode.NONE || isCtrl;
		}

        /// <summary> 位置調整を完了して自動解除するかどうか</summary>
		public bool IsAutoDisconnect()
		{
			return this.autoDisconnect;
		}
        
        /// <summary> Touchによる移動要求によって解除するかどうか </summary>
		public bool IsTouchDisconnect()
		{
			return this.isTouchDisconnect;
		}
	}

	/// <summary>
	/// Saves rig state when leaving EARTH and restores it on return. mode starts as EARTH, the enum
	/// value 0.
	/// </summary>
	private class CameraModeCtrl
	{
		public CameraMode mode;
		
		Vector3 joint2_rot;
		Vector3 joint2_pos;
		Vector3 cam_pos;
		float cam_dolly01;
		float nearClipPlane;
		float fieldOfView;


		/// <summary>
		/// Only FIELD needs a pre-step: Cache_Field skips the camera position, so it has to be
		/// saved here before the switch.
		/// </summary>
		public void PreChangeMode(CameraMode mode, earthUI ui)
		{
			switch (mode)
			{
				case CameraMode.FIELD:
					
					cam_pos = ui.m_objCamera.transform.localPosition;
					break;
				default:
					break;
			}
		}
		/// <summary>
		/// Does nothing if the mode is unchanged. Otherwise it first undoes the old mode (leaving
		/// HOME puts the camera back), then sets up the new one, then records it.
		/// </summary>
		public void ChangeMode(CameraMode mode, earthUI ui)
		{
			if (this.mode != mode)
			{
				var oldmode = this.mode;

				//戻る方向はこちらで判定して、
				//進む時はPreChangeModeで書き出し
				switch (oldmode)
				{
					case CameraMode.HOME:
						
						// Restores the camera before the EARTH branch below also reapplies the
						// rest of the cached pose.
						ui.m_objCamera.transform.localPosition = cam_pos;
						ui.nowCameraDolly = cam_pos.z;
						ui.nowCameraDolly01 = cam_dolly01;
						break;

					default:break;
				}
				switch (mode)
				{
					case CameraMode.EARTH:
						// Sets the stored switch; forceDisableTouch can still hide it.
						ui.enableTouchMove = true;

						switch (oldmode)
						{
							case CameraMode.HOME:
								BackFromHomeToEarth(ui);

								break;
							case CameraMode.FIELD:
								

								BackFromFieldToEarth(ui);
								

								break;

						}

						// Reapplies the cached dolly; for EARTH-to-EARTH via OTHER this is the
						// value Cache stored.
						ui.nowCameraDolly = cam_pos.z;
						ui.nowCameraDolly01 = cam_dolly01;
						break;


					case CameraMode.HOME:

						ui.enableTouchMove = false;
						// Cache runs before SetHome so the saved values are the EARTH pose, not
						// the HOME one.
						Cache(ui);
						SetHome(ui);
						break;

					case CameraMode.FIELD:
						Cache_Field(ui);

						ToField(ui);

						break;



					default:

						// OTHER only saves the pose; the rig is left where it is.
						Cache(ui);
						break;
				}

				this.mode = mode;
			}
		}
		void Cache(earthUI ui)
		{
			joint2_rot = ui.m_objCamJoint2.transform.localEulerAngles;
			joint2_pos = ui.m_objCamJoint2.transform.localPosition;
            cam_pos = ui.m_objCamera.transform.localPosition;
            cam_dolly01 = ui.nowCameraDolly01;
			nearClipPlane = ui.m_objCamera.camera.nearClipPlane;
			fieldOfView = ui.m_objCamera.camera.fieldOfView;
		}
		void Cache_Field(earthUI ui)
		{
			joint2_rot = ui.m_objCamJoint2.transform.localEulerAngles;
			joint2_pos = ui.m_objCamJoint2.transform.localPosition;
			cam_dolly01 = ui.nowCameraDolly01;
			nearClipPlane = ui.m_objCamera.camera.nearClipPlane;
			fieldOfView = ui.m_objCamera.camera.fieldOfView;
		}


		/// <summary>
		/// Points the inner joint straight down its pitch range (90°) and moves it out by 10000
		/// units beyond the camera's local position.
		/// </summary>
		void SetHome(earthUI ui)
		{
			//視線上下角度
			var jc2_rot = ui.m_objCamJoint2.transform.localEulerAngles;
			// The value read just above is discarded; the pitch is set to a fixed 90°.
			jc2_rot = new Vector3(90.0f,0,0);
			ui.m_objCamJoint2.transform.localEulerAngles = jc2_rot;
            
            Vector3 campos = ui.m_objCamera.transform.localPosition;
            campos += new Vector3(0, 0, 10000.0f);
            ui.m_objCamJoint2.transform.localPosition = campos;
		}


		/// <summary>
		/// Drops tracking first so UpdateCamera does not move the restored pose on the next frame.
		/// </summary>
		void BackFromHomeToEarth(earthUI ui)
		{
			ui.trackingState.SetNoneMode();


			//視線上下角度
			ui.m_objCamJoint2.transform.localEulerAngles = joint2_rot;

			ui.m_objCamJoint2.transform.localPosition = joint2_pos;
            ui.m_objCamera.transform.localPosition = cam_pos;

            // The camera's local rotation is reset to a fixed −180° yaw, not restored from cache.
            ui.m_objCamera.transform.localRotation = Quaternion.Euler(0, -180, 0);
			ui.m_objCamera.camera.nearClipPlane = nearClipPlane;
			ui.m_objCamera.camera.fieldOfView = fieldOfView;

            if (ui.euiMSB != null)
            {
                // Moves the scale bar slider to match the restored dolly.
                ui.euiMSB.UpdatePos(ui.euiMSB.CamDollyToSliderValue(cam_dolly01));
            }
		}

		void ToField(earthUI ui)
		{
			ui.WarpCameraToFieldMission();
		}

		/// <summary>
		/// Restores the EARTH pose, then turns off the goal's absolute flag and removes the
		/// LookupObj before warping. If the goal id has no map data it returns after the pose
		/// restore, and the LookupObj stays on the camera.
		/// </summary>
		void BackFromFieldToEarth(earthUI ui)
		{
			ui.m_objCamJoint2.transform.localEulerAngles = joint2_rot;
			ui.m_objCamJoint2.transform.localPosition = joint2_pos;
			ui.m_objCamera.transform.localPosition = cam_pos;

			ui.m_objCamera.transform.localRotation = Quaternion.Euler(0, -180, 0);
			ui.m_objCamera.camera.nearClipPlane = nearClipPlane;
			ui.m_objCamera.camera.fieldOfView = fieldOfView;


			var mapData = SingletonMonoBehaviour<dbObjMap>.instance.Get(ui.cameraModeField_LookObjectId);
			if (mapData == null) { return; }

			// Reverses the SetAbsolute(true) done in InitializeFieldMission.
			SingletonMonoBehaviour<dbObjMap>.instance.SetAbsolute(mapData, false);


			var look = ui.m_objCamera.GetComponent<LookupObj>();
			if(look != null)
			{
				GameObject.Destroy(look);
			}


			// Two instant warps in a row: first to the start node with elevation and rotation 0,
			// then to the goal at the default elevation. Each WarpCamera runs UpdateCam_Warp at
			// once, so the second starts from the result of the first.
			SingletonMonoBehaviour<earthUI>.instance.WarpCamera(ui.cameraModeField_StartNodePosition, 1, 
				0.0f, 0.0f);

			SingletonMonoBehaviour<earthUI>.instance.WarpCamera(mapData.pos, 
				1, 
				GAMEDEFINE.EARTH_DEFAULT_ELEVATION, 0.0f);
		}
	}

	public CameraMode cameraMode { get { return cameraModeCtrl.mode; } }
	public string cameraModeField_LookObjectId { get; private set; }
	public Vector3 cameraModeField_StartNodePosition { get; private set; }
	/// <summary>
	/// Holds the current mode, and the pose cached for going back to EARTH.
	/// </summary>
	private CameraModeCtrl cameraModeCtrl = new CameraModeCtrl();

	private bool onceUI = true;

	public enum CameraMode
	{
		EARTH = 0,
		HOME = 1,
		FIELD = 2,
		OTHER = 3,
	}

    /// <summary>
    /// Turns twist, two-finger elevation and pinch back on after callers disabled some of them.
    /// </summary>
    public void ResetMultiCtrl()
    {
        this.enableTouchRot = true;
        this.enableTouchElevation = true;
        this.enableTouchDolly = true;
    }

	/// <summary>
	/// Heading of the outer joint (local Z Euler angle, 0..360).
	/// </summary>
	public float cameraRot
	{
		get { return m_objCamJoint.transform.localEulerAngles.z; }
	}

	public float cameraElevation
	{
		get { return m_objCamJoint2.transform.localEulerAngles.x; }
	}

	public bool IsTarget()
	{
		return target;
	}

	public objMap GetTargetMap()
	{
		return targetObject;
	}

	public float GetTargetDis()
	{
		return targetDis;
	}

	public float GetTargetElevation()
	{
		return targetElevation;
	}

	/// <summary>
	/// Only changes the mode. If target is still set, UpdateCamera runs once more but does nothing
	/// in NONE.
	/// </summary>
	public void UnsetTarget()
	{
		trackingState.SetNoneMode();
	}

	public bool IsManipulate()
	{
		// True between a single-finger touch-down and its release or reset.
		return touchDown;
	}


    /// <summary>
    /// CameraMode.FIELDへの切り替え前に呼ぶ.
    /// </summary>
	public void PreFieldMissionCamera()
	{
		// Must be called before SetCameraMode(FIELD), because that path caches everything except
		// the camera position.
		this.cameraModeCtrl.PreChangeMode(CameraMode.FIELD, this);
	}

    /// <summary>
    /// HOME stops tracking and snapshots the current pose as the target. Every mode change clears
    /// targetObject, switches the rig, and recomputes the limits; only EARTH and HOME change the
    /// limits, so FIELD and OTHER keep the previous ones.
    /// </summary>
    public void SetCameraMode(CameraMode mode)
    {
		
        if (mode == CameraMode.HOME)
        {
            trackingState.SetNoneMode();
            setTarget_Self();
        }

		targetObject = null;
		cameraModeCtrl.ChangeMode(mode, this);
		SetupPlanetCameraValue(SingletonMonoBehaviour<Scene>.instance.m_planetEntity, mode);

        touchEffect.End(0);
    }
    
	/// <summary>
	/// Set true by PostSetTarget and set to each UpdateCamera result; IsFinishChangeCameraMode
	/// reports its inverse.
	/// </summary>
	private bool movingCamera = false;
	public bool isEnablePlaySound
	{
		get
		{
			return _isEnablePlaySound;	
		}
		set
		{
			this._isEnablePlaySound = value;
		}
	}
	
	public bool IsFinishChangeCameraMode()
	{
		return !this.movingCamera;
	}
    
    /// <summary>
    /// マップ画面でオブジェクトに飛ぶボタンから呼ばれる.
    /// </summary>
    /// <param name="objMapId">jump to position.</param>
    /// <param name="dorryMapScaleBarIndex">指定のscalebar index.</param>
	public void WarpCameraToObjMap(string objMapId, int dorryMapScaleBarIndex)
	{
		var euiMSB = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiMapScaleBar>();
		if (euiMSB != null)
		{
			var data = SingletonMonoBehaviour<dbObjMap>.instance.Get(objMapId);
			if(data != null)
			{
				WarpCamera(data.pos, dorryMapScaleBarIndex, 0.0f, 0.0f);
			}
		}
	}
	/// <summary>
    /// field-mission用のカメラ設定.
    /// </summary>
	public void WarpCameraToFieldMission()
	{
		// Only changes the lens; both values come back from the cache when returning to EARTH.
		this.m_objCamera.camera.fieldOfView = 54;
		this.m_objCamera.camera.nearClipPlane = 15;
	}
    /// <summary>
    /// 指定座標へカメラを即時移動する.
    /// </summary>
    /// <param name="nwh">ジャンプ先の座標.</param>
    /// <param name="dorryMapScaleBarIndex">指定のscalebar index.</param>
    /// <param name="elevation">カメラの仰角.</param>
    /// <param name="rot">カメラの回転。引数省略時：-Infinity.</param>
	public void WarpCamera(Vector3 nwh, int dorryMapScaleBarIndex, float elevation = Mathf.NegativeInfinity, float rot = Mathf.NegativeInfinity)
	{
		var euiMSB = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiMapScaleBar>();
		if (euiMSB != null)
		{
			euiMSB.SetSnapIndex(dorryMapScaleBarIndex);
			
			setTarget_NWH(nwh);
			if (elevation != Mathf.NegativeInfinity)
			{
				setTarget_Elevation(elevation);
			}
			if (rot != Mathf.NegativeInfinity)
			{
				setTarget_Rot(rot);
			}
			this.target = true;
			UpdateCam_Warp();
		}
	}
    /// <summary> field-mission end. </summary>
	public void FinalizeFieldMission()
	{
		
	}
    /// <summary>
    /// field-mission start.
    /// </summary>
	public void InitializeFieldMission(string startObjectId, string goalObjectId, Vector3 startNodePosition, bool isContinue)
	{
		cameraModeField_LookObjectId = goalObjectId;
		cameraModeField_StartNodePosition = startNodePosition;

		// The field mission uses party 1.
		int partyNum = 1;
		var mgr = SingletonMonoBehaviour<objMng>.instance;
		mgr.SetPartyNwh(partyNum, cameraModeField_StartNodePosition);
		var user = SingletonMonoBehaviour<navMng>.instance.GetUser(partyNum);
		if (user == null) return;




		// Reuses an existing LookupObj so repeated starts do not stack components.
		m_lookUpObj = this.m_objCamera.GetComponent<LookupObj>();
		if(m_lookUpObj == null)
		{
			m_lookUpObj = this.m_objCamera.AddComponent<LookupObj>();
		}


		var targetMapData = SingletonMonoBehaviour<dbObjMap>.instance.Get(cameraModeField_LookObjectId);
		if(targetMapData == null)
		{
			return;
		}
		SingletonMonoBehaviour<dbObjMap>.instance.SetAbsolute(targetMapData, true);



		var targetUnit = SingletonMonoBehaviour<objMng>.instance.GetUnit(cameraModeField_LookObjectId);
		if(targetUnit == null)
		{
			return;
		}


		// Hands the goal id and the user to LookupObj, then warps it straight into place.
		m_lookUpObj.Initialize(cameraModeField_LookObjectId, user.objectId, user, isContinue);

		m_lookUpObj.Warp();
		
	}

	private LookupObj m_lookUpObj;
    /// <summary>
    /// field-mission演出終了時のコールバック.
    /// </summary>
    public delegate void cbFieldMissionProduction();
	/// <summary>
	/// Runs cor_FieldMissionProduction, which calls the callback once the LookupObj sequence ends.
	/// </summary>
	public void StartFieldMissionProduction(cbFieldMissionProduction callbackFunction)
	{
		CoroutineMng.Start(cor_FieldMissionProduction(callbackFunction));
	}

	IEnumerator cor_FieldMissionProduction(cbFieldMissionProduction callbackFunction)
	{
		// With no LookupObj, the callback runs without waiting.
		if(m_lookUpObj != null)
		{
			while (m_lookUpObj.IsPlayingFieldMissionProduction())
			{
				// Waits one frame per check until the sequence stops.
				yield return 0;
			}
		}

		if(callbackFunction != null)
		{
			callbackFunction();
		}
		
	}


    /// <summary>
    /// Allocates the gesture arrays, adds a disabled PointingMng, turns on the three touch switches
    /// and looks up the rig. Start runs CacheJoint again for references that were not found yet.
    /// </summary>
    protected override void Awake()
    {
		base.Awake();

        //////////////////

        // EARTHでの使用用処理を記述

        // state初期化
        viewer = new bool[5];
        for (int i = 0; i < viewer.Length; i++)
        {
            viewer[i] = false;
        }

		// One slot per tracked finger; all four arrays are indexed by a touch's position in
		// Input.touches.
		touchBegan = new bool[TOUCH_COUNT_MAX];
		touchMoved = new bool[TOUCH_COUNT_MAX];
		touchPosPrev = new Vector3[TOUCH_COUNT_MAX];
		touchPosNext = new Vector3[TOUCH_COUNT_MAX];

		// タッチしたフラグをすべてfalseにする
		for (int i = 0; i < TOUCH_COUNT_MAX; i++)
		{
			touchBegan[i] = false;
			touchMoved[i] = false;
		}

        // PointingMng is added with 0.005 and left disabled here.
        pinInput = this.gameObject.AddComponent<PointingMng>();
        pinInput.Initialize(0.005f);
        pinInput.enabled = false;

        //////////////////
		enableTouchMove = true;
		enableTouchObject = true;
		enableDropPin = true;

		CacheJoint();
	}

	/// <summary>
	/// Goal for UpdateCamJoint2Pos; SetCamJoint2Height sets it to radius plus height on the local Z
	/// axis.
	/// </summary>
	private Vector3 camJoint2PosTarget = new Vector3(0, 0, 2000);
	public void SetCamJoint2Height(float height)
	{
		var entity = SingletonMonoBehaviour<Scene>.instance.m_planetEntity;
		
		this.camJoint2PosTarget = new Vector3(0, 0, entity.radius + height);
	}
	/// <summary>
	/// Moves the inner joint part of the way to the goal. A factor of 0.5 halves the remaining gap
	/// per call, and a factor of 1 snaps to it.
	/// </summary>
	void UpdateCamJoint2Pos(float factor)
	{
		Vector3 toBefore = this.m_objCamJoint2.transform.localPosition;

		this.m_objCamJoint2.transform.localPosition = Vector3.Lerp(toBefore, camJoint2PosTarget, factor);
	}

	// Use this for initialization
	void Start ()
	{
		// Finds any rig reference still null after Awake.
		CacheJoint();


		// Baseline rotation that Update restores when the outer joint's Euler angles become NaN.
		m_quaCenter = m_objCamJoint.transform.rotation;

		m_vDirPre = Vector2.zero;
		AngleElevation = 0.0f;
		// Turns on the depth texture for the main camera.
		Camera.main.depthTextureMode |= DepthTextureMode.Depth;

		followCamRotOffset = SingletonMonoBehaviour<Scene>.instance.m_fCamRotOffset;
		followCamRotSmoothTime = SingletonMonoBehaviour<Scene>.instance.m_fCamSmoothTime;

		// Starts the dolly values from the camera's scene position; the limits in effect at this
		// point decide the 0..1 value.
		this.nowCameraDolly = this.m_objCamera.transform.localPosition.z;
		this.nowCameraDolly01 = CameraDollyTo01(this.nowCameraDolly);
	}

	/// <summary>
	/// Each reference is searched only while null. The joints are found by absolute hierarchy path,
	/// and the camera comes from StaticComponentMng.
	/// </summary>
	void CacheJoint()
	{
		if(m_objCamJoint == null)
		{
            m_objCamJoint = GameObject.Find("/CamJoint");
		}
		
		if(m_objCamJoint2 == null)
		{
            m_objCamJoint2 = GameObject.Find("/CamJoint/CamJoint");
		}

		if(this.m_objCamera == null)
		{
			var cm = SingletonMonoBehaviour<StaticComponentMng>.instance;
			if( cm.mainCamera != null )
			{
				this.m_objCamera = cm.mainCamera.gameObject;
			}
		}
	}



    // 惑星オブジェクトのエンティティを渡してタッチ判定等の設定に使用
    public void SetupPlanet(entityPlanet entity)
    {
		// A null entity leaves the rig and the limits unchanged.
		if (entity == null)
		{
			return;
		}


		CacheJoint();
		
		// Limits are set before the camera is placed, so SetCameraDolly below clamps against the
		// new planet's range.
		SetupPlanetCameraValue(entity, this.cameraModeCtrl.mode);


		if(m_objCamJoint2 != null)
		{
			// Puts the look point on the sphere surface.
			m_objCamJoint2.transform.localPosition = new Vector3(0, 0, entity.radius);
		}
        

		// カメラ位置はデフォルトがアースの原寸大にあわせてるので、計算する必要がある
		this.m_objCamera.transform.localPosition = new Vector3(0, 0, 275.675f * entity.radius_rate);		// アース = 自分とアースの中心の距離


		// Clamps the placed distance, sets the clip planes and fills nowCameraDolly and
		// nowCameraDolly01.
		SetCameraDolly(m_objCamera.transform.localPosition.z);
		


		// インカメラ用
		SphereCollider collider = m_objCamJoint.GetComponent<SphereCollider>();
		// Sizes the sphere collider on the outer joint to the planet radius.
		collider.radius = entity.radius;
    }

	[ContextMenu("limit on")]
    void On()
    {
		CameraLimiter(true);
    }
	[ContextMenu("limit off")]
    void Off()
    {
        CameraLimiter(false);
    }
	/// <summary>
	/// On restores the defaults; off lowers the closest dolly to 0.2 (also in edit mode) and lets
	/// elevation reach 85°. Either way the limits are then recomputed for the current mode.
	/// </summary>
	public void CameraLimiter(bool enable)
	{

		if(enable)
		{
			__CAM_DOLLY_MAX_VALUE = __DEFAULT_CAM_DOLLY_MAX;
			__CAM_DOLLY_MIN_VALUE = __DEFAULT_CAM_DOLLY_MIN;
			__EDIT_CAM_DOLLY_MAX_VALUE = __DEFAULT_EDIT_CAM_DOLLY_MIN;
			CAM_ELEVATION_MAX = __DEFAULT_CAM_ELEVATION_MAX;	// カメラ移動最大角
		}
		else
		{
			__CAM_DOLLY_MAX_VALUE = __DEFAULT_CAM_DOLLY_MAX;
			__CAM_DOLLY_MIN_VALUE = 0.2f;
			__EDIT_CAM_DOLLY_MAX_VALUE = 0.2f;// デバッグ用にギリギリまでズームモードで近づく対応。
			CAM_ELEVATION_MAX = 85.0f;	// カメラ移動最大角
		}

		var entity = SingletonMonoBehaviour<Scene>.instance.m_planetEntity;
		SetupPlanetCameraValue(entity, this.cameraMode);
    }

	/// <summary>
	/// EARTH scales the base values by radius_rate; with radius_rate 2 that gives max 692, min 12
	/// and rate 0.2. HOME takes BaseMng's values when that scene exists, else fixed ones. Other
	/// modes leave every limit unchanged.
	/// </summary>
	public void SetupPlanetCameraValue(entityPlanet entity, CameraMode cameraMode)
	{
        switch (cameraMode)
        {
            case CameraMode.EARTH:
                this.CAM_DOLLY_MAX = this.__CAM_DOLLY_MAX_VALUE * entity.radius_rate;
                // In edit mode the closest distance comes from the edit value instead.
                if (!SingletonMonoBehaviour<system>.instance.EDIT)
                {
                    this.CAM_DOLLY_MIN = this.__CAM_DOLLY_MIN_VALUE * entity.radius_rate;
                }
                else
                {
                    this.CAM_DOLLY_MIN = this.__EDIT_CAM_DOLLY_MAX_VALUE * entity.radius_rate;
                }
                this.CAM_DOLLY_RATE = 0.1f * entity.radius_rate;
                this.CAM_FARCLIP_MAX = 1500 * entity.radius_rate;
                this.CAM_FARCLIP_MIN = 300 * entity.radius_rate;
				this.CAM_NEARCLIP_MAX = 50 * entity.radius_rate;
				this.CAM_NEARCLIP_MIN = 0.01f * entity.radius_rate;
                this.CAM_TOUCH_DIS = 600 * entity.radius_rate;
                break;
            
			case CameraMode.HOME:

				var baseMng = SingletonMonoBehaviour<nguiMng>.instance.GetScene<BaseMng>();
				if (baseMng == null)
				{
					this.CAM_DOLLY_MAX = 100 * entity.radius_rate;
					this.CAM_DOLLY_MIN = 1.5f * entity.radius_rate;
					this.CAM_DOLLY_RATE = 0.1f * entity.radius_rate;
					this.CAM_FARCLIP_MAX = 1500 * entity.radius_rate;
					this.CAM_FARCLIP_MIN = 300 * entity.radius_rate;
					this.CAM_NEARCLIP_MAX = 50 * entity.radius_rate;
					this.CAM_NEARCLIP_MIN = 0.01f * entity.radius_rate;

					this.CAM_TOUCH_DIS = 600 * entity.radius_rate;
				}
				else
				{

					this.CAM_DOLLY_MAX = baseMng.CAM_DOLLY_MAX * entity.radius_rate;
					this.CAM_DOLLY_MIN = baseMng.CAM_DOLLY_MIN * entity.radius_rate;
					this.CAM_DOLLY_RATE = baseMng.CAM_DOLLY_RATE * entity.radius_rate;
					this.CAM_FARCLIP_MAX = baseMng.CAM_FARCLIP_MAX * entity.radius_rate;
					this.CAM_FARCLIP_MIN = baseMng.CAM_FARCLIP_MIN * entity.radius_rate;
					this.CAM_NEARCLIP_MAX = baseMng.CAM_NEARCLIP_MAX * entity.radius_rate;
					this.CAM_NEARCLIP_MIN = baseMng.CAM_NEARCLIP_MIN * entity.radius_rate;

					this.CAM_TOUCH_DIS = baseMng.CAM_TOUCH_DIS * entity.radius_rate;
				}
				break;
        }
	}

    /// <summary>
    /// プレーヤー追跡モードの解除条件指定。
    /// </summary>
	void CheckStopTargetFollow(int fingerCount)
	{
		// Compares the touch-down point with the last move point in screen pixels.
		Vector2 touchDown = touchDownScr;
		Vector2 touchMove = touchMoveScr;

		// Two or more fingers freeze dolly, elevation and rotation but keep the mode. One finger
		// dragged more than 30 px from its down point ends tracking altogether.
		if (fingerCount >= 2)
		{
			// マルチタッチ時は角度維持.
			trackingState.isUpdateDolly = false;
			trackingState.isUpdateElevation = false;
			trackingState.isUpdateRot = false;
		}
		else
		{
			if (Vector2.Distance(touchDown, touchMove) > 30.0f)
			{
				//OBJに設定したターゲット情報のリンクと解除
				trackingState.SetNoneMode();
			}
		}
	}

	/// <summary>
	/// Indices 0..3 of touchScrollDistanceArr, summed by CalcTouchScrollDistance over releases
	/// until reset.
	/// </summary>
	public float GetTouchScrollDistanceUp()
	{
		return touchScrollDistanceArr[0];
	}
	public float GetTouchScrollDistanceDown()
	{
		return touchScrollDistanceArr[1];
	}
	public float GetTouchScrollDistanceLeft()
	{
		return touchScrollDistanceArr[2];
	}
	public float GetTouchScrollDistanceRight()
	{
		return touchScrollDistanceArr[3];
	}

	public void ResetTouchScrollDistance()
    {
		ForceSetTouchScrollDistance(0);
    }
	/// <summary>
	/// Sets all four totals to the same value.
	/// </summary>
	public void ForceSetTouchScrollDistance(float distance)
    {
		int max = touchScrollDistanceArr.Length;
		for (int i = 0; i < max; i++)
		{
			touchScrollDistanceArr[i] = distance;
		}
    }

	float[] touchScrollDistanceArr = new float[4];

	/// <summary>
	/// Runs on each single-finger release. It splits the down-to-last-move vector by sign into four
	/// totals, each measured in screen widths. On a 1000 px wide screen, a y change of −300 adds
	/// 0.3 to index 0.
	/// </summary>
	void CalcTouchScrollDistance()
	{
		Vector3 down = touchDownScr;
		Vector3 move = touchMoveScr;

		Vector3 def = move - down;
		// Takes the screen-space y difference; a negative value goes to index 0 and zero or more
		// to index 1.
		var distX = def.y;
		if (distX < 0)
        {
			touchScrollDistanceArr[0] += Mathf.Abs(distX) / uiUtil.screenWidth;
		}
		else
        {
			touchScrollDistanceArr[1] += Mathf.Abs(distX) / uiUtil.screenWidth;
		}

		// Takes the screen-space x difference; a negative value goes to index 2 and zero or more
		// to index 3.
		var distY = def.x;
		if (distY < 0)
        {
			touchScrollDistanceArr[2] += Mathf.Abs(distY) / uiUtil.screenWidth;
		}
		else
        {
			touchScrollDistanceArr[3] += Mathf.Abs(distY) / uiUtil.screenWidth;
		}
	}

    /// <summary>
    /// Without an argument it reads the elevation back from the inner joint, so a two-finger
    /// gesture starts from the real angle even after tracking or LookAtDirection moved it.
    /// </summary>
    public void ForceUpdateAngleElevation(float angleElevation = Mathf.NegativeInfinity)
    {
        if (m_objCamJoint2 != null && m_objCamJoint2.transform != null)
        {
            if (angleElevation == Mathf.NegativeInfinity)
            {
                AngleElevation = m_objCamJoint2.transform.localEulerAngles.x;
            }
            else
            {
                AngleElevation = angleElevation;
            }
        }
    }

    PointingMng pinInput = null;
    /// <summary>
    /// Set on a touch-down over terrain higher than ground level. A 30 px slide clears it; a long
    /// press (PinFall) or the release (PinDecide) turns it into isPinDropped.
    /// </summary>
    bool requestPinDrop = false;
    bool isPinDropped = false;
    /// <summary>
    /// Advanced on every UpdateCamera call and reset by setTarget_InitParabolaUpdateMode; a skip
    /// can jump it forward.
    /// </summary>
    public float timeUpdate_elapsedTime;
	euiMapScaleBar _euiMSB = null;
	/// <summary>
	/// Queries the scene again while it is null and keeps the first non-null result.
	/// </summary>
	euiMapScaleBar euiMSB
    {
        get
        {
			if (_euiMSB == null)
			{
				_euiMSB = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiMapScaleBar>();
			}
            return _euiMSB;
        }
    }


    /// <summary>
    /// Advanced once per UpdateCamera call: Stay → OnMove → Move while moving, then OnStay → Stay
    /// when still. OnMove and OnStay each last one step and trigger the sound and the scale bar
    /// notice.
    /// </summary>
    enum CameraAutoUpdateState
    {
        Stay,       //移動をしていない状態
        OnMove,     //移動を開始した時
        Move,       //しばらく移動している状態
        OnStay,     //移動をやめた時
    }
    CameraAutoUpdateState m_autoUpdateState = CameraAutoUpdateState.Stay;

    /// <summary>
    /// Middle values of the three-point elevation and distance curves in time mode; the begin
    /// values are captured at its start.
    /// </summary>
    float parabola_PeekDistance;
    float parabola_PeekElevation;
    float __camrot_BeginAngle;
    float __camelevation_BeginAngle;
    float __camdistance_BeginDistance;

    public AnimationCurve cameraClippingPlaneCurve = new AnimationCurve();
    public AnimationCurve cameraElevationCurve = new AnimationCurve();
    /// <summary>
    /// Plays only when sound is enabled; 0.5 and 500 are passed through to SoundMng.
    /// </summary>
    private void PlaySERotation()
    {
        if (isEnablePlaySound)
        {
			SingletonMonoBehaviour<SoundMng>.instance.PlaySEOneShotBySec("EARTH_ROTATION", 0.5f, 500);
        }
    }

	/// <summary>
	/// When true, Update stops right after the tracking step and skips touch, pins, the terrain
	/// limit and inertia.
	/// </summary>
	public bool cameraUpdateOnly { get; set; }

    void Update()
    {
        AppTerrainUtil.PrepareFrustomCulling();

        // Shadow distance grows with dolly and elevation. With distance 100, elevation 30 and max
        // 60: 150 + 50 × 0.5 = 175, inside the 30..600 clamp. FIELD multiplies the distance by 6
        // first.
        var nowCamDistance = this.m_objCamera.transform.localPosition.z;
		var elev = this.AngleElevation;
        
        if(this.cameraMode == CameraMode.FIELD)
        {
            nowCamDistance *= 6.0f;
        }
        float shadowDis = Mathf.Clamp(nowCamDistance*1.5f + nowCamDistance * 0.5f * (elev/this.CAM_ELEVATION_MAX), 30.0f, 600.0f);
        
		QualitySettings.shadowDistance = shadowDis;


		if (this.cameraMode == CameraMode.FIELD)
		{
			// In FIELD only the dolly values are refreshed and targetDis is held at the closest
			// distance; no input or tracking runs.
			this.nowCameraDolly = this.m_objCamera.transform.localPosition.z;
			this.nowCameraDolly01 = CameraDollyTo01(this.nowCameraDolly);
			targetDis = CAM_DOLLY_MIN;
			return;
		}
		
		// While COMMON_UPDATE_FLAG is false the frame ends after the shadow setup.
		if (COMMON_UPDATE_FLAG == false)
		{
			return;
		}


		float deltaTime = Time.deltaTime;



		if (m_objCamJoint2 == null)
			return;

		//軸移動前の位置を保存しておく
		preLookPos = m_objCamJoint2.transform.position;
		//オートの動きかタッチ操作を参照する
		if (target)
		{
			// Cleared before the call so tracking runs once per request; UpdateCamera sets it
			// again when the mode should continue.
			target = false;
			//スムーズに動く部分(追跡中も使用）
			UpdateCamera(deltaTime);
		}

		if (cameraUpdateOnly)
			return;

	
		// Becomes true for any touch-driven camera move this frame; at the end of Update it can
		// end tracking through IsTouchDisconnect.
		bool touchCtrl_Move = false;





		// While Lua runs (unless ignored), while a UI is open before any finger is down, or during
		// a fade, all gesture state is dropped so a touch never resumes after the interruption.
		if (
			(!isIgnoreLua && SingletonMonoBehaviour<LuaMng>.instance.IsRunning()) ||
			((touchDown == false) && SingletonMonoBehaviour<nguiMng>.instance.IsRunning(false)) || SingletonMonoBehaviour<nguiMng>.instance.IsFade()
		)
		{
			//LUAの実行中や触れていない時にUIが展開されていたらタッチ操作を完全に終了しておく
			touchDown = false;
			touchMove = false;
			bRollBegan = false;
			bRollMoved = false;
			fPinchDelta = 0.0f;
			for (int i = 0; i < TOUCH_COUNT_MAX; i++)
			{
				touchBegan[i] = false;
				touchMoved[i] = false;
			}
			doubleEnable = false;
			doubleReserve = false;

			touchEffect.End(0);
		}
		else
		{
			// Looks for the touch whose fingerId was stored at touch-down. If that finger has
			// lifted, the loop leaves the last touch selected with another id, so notActive stays
			// true and single-finger handling stops until all fingers lift.
			if (Input.touchCount >= 1)
			{
				//タッチ操作

				Touch touch = Input.GetTouch(0);
				int touchCount = Input.touchCount;

				//touchBeganした指のみを想定
				if (downFingerId >= 0)
				{
					for (int i = 0; i < touchCount; ++i)
					{
						touch = Input.GetTouch(i);

						if (downFingerId == touch.fingerId)
						{
							break;
						}
					}
				}

				//指の優先順位を考慮する。最初に触れた指(downFingerId)以外は移動に使用しない.
				var notActive = (downFingerId >= 0) && (downFingerId != touch.fingerId);

				// A non-leading finger gets no single-touch handling.
				if (notActive)
				{

				}
				else if (touchDown == false)
				{
					// A press starts only when exactly one finger is on the screen, so putting two
					// down at once never starts a slide.
					switch (touch.phase)
					{
						case TouchPhase.Began:
						case TouchPhase.Moved:
						case TouchPhase.Stationary:
							{
								if (touchCount == 1)
								{
									SingleTouchProcess_Down(deltaTime, touch.position);
									downFingerId = touch.fingerId;
								}
							}
							break;
						case TouchPhase.Canceled:
						case TouchPhase.Ended:
							{
								if (touchCount == 1)
								{
									// Releasing a lone finger that never started a press still
									// releases any touched model.
									if (nguiMng.IsNULL == false)
                                        SingletonMonoBehaviour<nguiMng>.instance.TouchObjectModelRelease((objUnit)null);
								}
							}
							break;
					}
				}
				else if (touchDown == true)
				{
					// Release is handled whatever the finger count. Pressing continues only with
					// one finger, so a second finger freezes the slide until it lifts.
					switch (touch.phase)
					{
						case TouchPhase.Canceled:
						case TouchPhase.Ended:
							{//指が離された瞬間は周りの状況によって単一タッチによる操作を行うのか判定
								SingleTouchProcess_Up(deltaTime);
							}
							break;
						case TouchPhase.Began:
						case TouchPhase.Moved:
						case TouchPhase.Stationary:
							{//離れていなければ単一タッチを継続処理
								if (touchCount == 1)
								{
									SingleTouchProcess_Press(deltaTime, touch.position);
									downFingerId = touch.fingerId;
								}
							}
							break;
					}

				}
			}
			else if (Input.touchCount <= 0)
			{
				//アップデートを跨いでのタッチが無いない時は全てのタッチの状態を検索し直すようにしておく
				touchDown = false;
				touchMove = false;

				// Clears the leading finger so the next touch can take over.
				downFingerId = -1;


			}

			// If moving is disabled, only the elevation value is synced from the joint.
			if (enableTouchMove)
			{
				// Finger sliding runs only in NONE mode, so while tracking the drag does not fight
				// the automatic motion.
				if (touchMove && trackingState.Is(CameraTrackingState.CameraTrackingMode.NONE))
				{
					EarthCtrl_Slide(deltaTime, touchDownPos, touchMovePos);
					touchCtrl_Move = true;
				}
            
                
				{
					{
						// Counts entries of Input.touches, which fill slots 0 and 1 in order.
						int iCount = 0;

						//タッチ操作が１点か２点の時
						if (Input.touchCount <= 2)
						{
							// 2点以上触れてたら片手スライドは禁止
							if (Input.touchCount == 2)
							{
								// Two fingers turn off one-handed slide mode.
								if (euiMSB != null)
								{
									euiMSB.SetSpecialMode(false);
								}
							}

							//それぞれのタッチ情報の数だけ行う
							iCount = 0;
							foreach (Touch touch in Input.touches)
							{
								//タッチ情報がはじめての場合
								if (touch.phase == TouchPhase.Began)
								{

									//タッチ操作が始まったフラグをON
									touchBegan[iCount] = true;

									// A new touch starts with prev equal to next, so its first
									// delta is zero.
									touchPosNext[iCount] = new Vector3(touch.position.x, touch.position.y, 0);
									touchPosPrev[iCount] = touchPosNext[iCount];
								}
								//タッチ情報が継続している場合
								else if (touch.phase == TouchPhase.Moved)
								{
									//タッチ操作が移動フラグをON
									touchMoved[iCount] = true;

									touchPosPrev[iCount] = touchPosNext[iCount];
									touchPosNext[iCount] = new Vector3(touch.position.x, touch.position.y, 0);
								}
								else if (touch.phase == TouchPhase.Stationary)
								{
									//タッチ操作が移動フラグをON
									touchMoved[iCount] = true;

									// A stationary finger still counts as moved, which lets a
									// gesture continue when one finger pauses.
									touchPosPrev[iCount] = touchPosNext[iCount];
								}
								else if (touch.phase == TouchPhase.Ended || touch.phase == TouchPhase.Canceled)
								{

								}
								iCount++;
								if (iCount >= TOUCH_COUNT_MAX)
								{
									break;
								}
							}

							//タッチ操作が初めてだった場合の処理
							if (touchBegan[0] || touchBegan[1])
							{
								// Baseline for deciding the gesture. viewer[1] locks pinch,
								// viewer[3] locks twist and viewer[4] locks vertical elevation;
								// all three are cleared so each new touch decides again.
								originPos0 = touchPosNext[0];
								originPos1 = touchPosNext[1];
								originPos = (touchPosNext[0] + touchPosNext[1]) / 2;
								originDir = Vector3.Normalize(touchPosNext[0] - touchPosNext[1]);

								touchDistance = Vector3.Distance(touchPosNext[0], touchPosNext[1]);

								//回転の判断をするためのフラグ用配列を初期化
								viewer[1] = false;			//カメラ前後移動
								viewer[3] = false;			//回転判断
								viewer[4] = false;			//上下移動判断
								touchCtrl_Move = true;
							}

							// タッチの２点データが正しくないと、壊滅的なブレ挙動を起こしていた。
							if (enableTouchRot && !IsEnableSpecialSlide())
							{
								// Twist is not checked once the elevation gesture has been locked.
								if (!viewer[4])
								{
									// Needs both slots reported this frame; the arrays are cleared
									// at the end of each frame.
									if (touchMoved[0] && touchMoved[1])
									{
										if (trackingState.IsCtrl())
										{
											// タッチ位置を配列に保管
											Vector2[] pos = new Vector2[TOUCH_COUNT_MAX];
											// Reads the raw positions of the first two touches
											// again for the direction vector.
											pos[0] = Input.GetTouch(0).position;
											pos[1] = Input.GetTouch(1).position;

											// ベクトル生成、正規化
											Vector2 vDir1 = pos[0] - pos[1];
											vDir1.Normalize();

											// ベクトル回転
											if (viewer[3] == true)
											{
												// ２点間の角度を計算して回転
												float cos = Vector2.Dot(m_vDirPre, vDir1);
												// Acos of the dot of two unit vectors gives an
												// unsigned angle; the sign of the 2D cross product
												// gives its direction. From (1,0) to (0.996,0.087):
												// about 5°, cross 0.087 > 0, so angle becomes −5 and
												// the joint turns +5° about Z.
												float angle = Mathf.Acos(cos) * Mathf.Rad2Deg;
												float cross = m_vDirPre.x * vDir1.y - m_vDirPre.y * vDir1.x;

												if (cross > float.Epsilon)
												{
													angle *= -1.0f;
												}

												Vector3 rot = new Vector3(0, 0, -angle);
												m_objCamJoint.transform.Rotate(rot);

												//移動の方向を更新しておく
												m_vDirPre = vDir1;

												// Each frame applies only the change since the last
												// frame because m_vDirPre is updated just before.
												touchCtrl_Move = true;
											}
											else
											{
												//２点間の角度を計算して指定以上の角度がついたらtrueに設定し回転を有効化
												float cos = Vector2.Dot(originDir, vDir1);
												// Twist locks once the finger line has turned more
												// than 10° from its starting direction.
												if (cos < Mathf.Cos(10.0f * Mathf.Deg2Rad))
												{
													viewer[3] = true;

													m_vDirPre = vDir1;
												}
											}
										}
									}
								}
							}

							if (enableTouchElevation)
							{
								//viewer[3]は２点タッチの回転移動フラグ
								if (!viewer[3])
								{
									// Elevation is not checked while twist or pinch is locked.
									if (!viewer[1] && touchMoved[0] && touchMoved[1])
									{
										if (trackingState.IsCtrl())
										{
											Vector3 middle = (touchPosNext[0] + touchPosNext[1]) / 2;

											if (viewer[4] == true)
											{
												//カメラの上下移動を行う場合
												Vector3 push = middle - originPos;

												// Each pixel the midpoint moves changes elevation by
												// −0.1°: moving 50 px up gives −5°, then clamped to
												// the elevation range. originPos is reset so the
												// next frame applies only new motion.
												if (push.y < -float.Epsilon || float.Epsilon < push.y)
												{
													//移動量からカメラの角度を更新
													AngleElevation += -(push.y) * 0.1f;

													if (AngleElevation > CAM_ELEVATION_MAX)
													{
														AngleElevation = CAM_ELEVATION_MAX;
													}
													if (AngleElevation < CAM_ELEVATION_MIN)
													{
														AngleElevation = CAM_ELEVATION_MIN;
													}
													m_objCamJoint2.transform.localRotation = Quaternion.Euler(AngleElevation, 0, 0);

													originPos = middle;
													touchCtrl_Move = true;
												}
											}
											else
											{
												//2点が同じ方向に縦スワイプした場合に縦移動フラグを立てる
												if ((touchPosNext[0].y - originPos0.y < -30.0f) && (touchPosNext[1].y - originPos1.y < -30.0f) ||
													(touchPosNext[0].y - originPos0.y > 30.0f) && (touchPosNext[1].y - originPos1.y > 30.0f))
												{
													// Both fingers more than 30 px from their start in
													// the same vertical direction lock the elevation
													// gesture.
													viewer[4] = true;
												}
                                                // Until locked, AngleElevation keeps following the
                                                // joint so the gesture starts from the real angle.
                                                ForceUpdateAngleElevation();
                                            }
                                        }
                                        else
                                        {
                                            ForceUpdateAngleElevation();
                                        }
                                    }
                                    else
                                    {
                                        ForceUpdateAngleElevation();
                                    }
                                }
                                else
                                {
                                    ForceUpdateAngleElevation();
                                }
                            }

							// Pinch is not checked once the elevation gesture is locked.
							if (enableTouchDolly && !viewer[4] && touchMoved[0] && touchMoved[1])
							{
								if (trackingState.IsCtrl())
								{
									float dis = Vector3.Distance(touchPosNext[0], touchPosNext[1]);
									if (viewer[1] == true)
									{


										float cameraDis = this.m_objCamera.transform.localPosition.z;
										// The distance scales by the inverse finger-spread ratio.
										// Fingers going from 200 to 250 px apart at dolly 100 give
										// 80, so spreading moves closer. touchDistance is then
										// updated, so later steps use only the change since the
										// last frame.
										cameraDis = cameraDis * touchDistance / dis;

										cameraDis = SetCameraDolly(cameraDis);

										touchDistance = dis;
										touchCtrl_Move = true;
									}
									else
									{
										//ピンチによる寄り引き操作のタッチによる操作を有効にする
										if (touchDistance / dis <= 0.9f || 1.1f <= touchDistance / dis)
										{
											// Locks when the spread ratio leaves (0.9, 1.1).
											// touchDistance is not updated here, so the first
											// applied step includes the change made before
											// locking.
											viewer[1] = true;
										}
									}
								}
							}
						}

						// Cleared every frame so "began" and "moved" describe this frame only.
						for (iCount = 0; iCount < TOUCH_COUNT_MAX; iCount++)
						{
							touchBegan[iCount] = false;
							touchMoved[iCount] = false;
						}
					}
				}
			}
			else
			{
				// With moving disabled, the elevation is still read back from the joint.
				ForceUpdateAngleElevation();
			}
		}
		if (Input.touchCount >= 2)
		{
			// Two or more fingers end the touch effect.
			touchEffect.End(0);
		}
		// プレイヤー追跡状態ならば、Touchの情報から、追跡の解除を判定。
		if (trackingState.Is(CameraTrackingState.CameraTrackingMode.FOLLOW_NO_ROT) && Input.touchCount >= 1)
		{
			// Only FOLLOW_NO_ROT checks whether a touch should end tracking here.
			CheckStopTargetFollow(Input.touchCount);
		}



		if (doubleEnable)
		{
			// Time since the last first tap; SingleTouchProcess_Down compares it with 0.3 s.
			doubleTime += deltaTime;
		}




        // Checked every frame as well as on press, so a request is still cleared or confirmed when
        // no press call runs.
        PinSlideCheck();
		PinFall();

		if (touchCtrl_Move)
		{
			// In modes with touch disconnect, any touch-driven move this frame ends tracking.
			if (trackingState.IsTouchDisconnect())
			{
				trackingState.SetNoneMode();
			}
		}



		//　要求された方向へ回転する処理
		
		if (reqLookAt)
		{
			// Applies a pending RequestLookAt at once, without easing.
			LookAtDirection(reqLookAtDirection);
		}
		
		// Runs after every move this frame, so it tests the full step from preLookPos.
		MoveCheck();


		Vector3 v = m_objCamJoint.transform.localEulerAngles;
		// NaN Euler angles put the joint back to the last good rotation; otherwise the current one
		// is saved as the new fallback.
		if (float.IsNaN(v.x) || float.IsNaN(v.y) || float.IsNaN(v.z))
		{
			m_objCamJoint.transform.rotation = m_quaCenter;
		}
		else
		{
			m_quaCenter = m_objCamJoint.transform.rotation;
		}



		this.touchEffect.MyUpdate();




		{
			// Inertia strength comes from a curve over the scale bar slider (1 without a bar). A
			// playing scale bar cancels the inertia.
			var val = 1.0f;
			if(euiMSB != null)
            {
				val = m_slideAngleCurve.Evaluate( euiMSB.GetSliderValue() );

				if (euiMSB.IsPlay())
				{
					this.StopSlideFlick();
				}
            }

			// Inertia runs when no finger is down, or when the finger has left the terrain
			// (kurun).
			if( touchDown == false || kurun == true )
			{
				// 慣性分更新し、カメラ処理
				if ( m_slideAngleFlickValue.GetUpdateValue( val*m_slideAngleAttenuation, out val ) )
				{
					// Keeps turning about the last slide axis by the decaying amount from
					// FlickValue.
					m_objCamJoint.transform.Rotate(m_latestSlideAxis, val);
					if ( euiMSB != null  )
					{
						// 減衰中に真北から外れた時は片手モードも禁止
						if( euiMSB.IsSpecialMode() && this.IsNotDirNorth() )
						{
							// Leaving north during inertia also turns off one-handed mode.
							euiMSB.SetSpecialMode(false);
						}
					}
				}
			}
		}
	}


    /// <summary>
    /// Manage "Elevation,Distance,Rot-Angle".
    /// </summary>
    /// <param name="deltaTime"></param>
    public void UpdateCamera(float deltaTime)
    {
        // Performs one easing step toward the target for the current tracking mode and records
        // whether anything moved. That result advances the movement state machine, may play the
        // rotation sound, sets movingCamera, and decides whether target stays set for the next
        // frame.
        bool update = false;


        // Divisor for the linear easers: each step closes 1/8 of the gap, so a 40° elevation gap
        // moves 5° first, then 4.375°.
        float easeFactor = 8.0f;
        if (trackingState.IsUseChangeCamSmoothTime())
        {
            easeFactor = trackingState.GetCamSmoothTime();
        }
        // Arrival threshold; the smooth factor override multiplies it.
        float datum_threshold_offset = 0.01f;

        // Rotation uses SmoothDamp, so this is a smooth time in seconds, not a divisor.
        float rotEaseFactor = followCamRotSmoothTime;
        if (trackingState.IsUseChangeCamRotSmoothTime())
        {
            rotEaseFactor = trackingState.GetCamRotSmoothTime();
        }

        if (trackingState.IsUseChangeCamSmoothFactor())
        {
            datum_threshold_offset *= trackingState.GetCamSmoothFactor();
        }

		// World position of the look point before this step, used for the sound distance check.
		var tmpPos = this.m_objCamJoint2.transform.position;
        var timeScale = 1.0f;
        var timeUpdate_elapsedTime01 = 0.0f;
        // Advances in every tracking mode, not only TIME_UPDATE.
        timeUpdate_elapsedTime += deltaTime * timeScale;
        if (prefabParam.timeUpdate_requiredTime > 0)
        {
            // With a required time of 0 or less the fraction stays 0.
            timeUpdate_elapsedTime01 = Mathf.Clamp01(timeUpdate_elapsedTime / prefabParam.timeUpdate_requiredTime);
        }

        switch (trackingState.Get())
        {
            case CameraTrackingState.CameraTrackingMode.FOLLOW:
                {
                    // Pulls the position and heading from targetObject when one is set.
                    UpdateTargetPosParam();
                    UpdateTargetRotParam();


                    // A height change alone does not count as movement.
                    if (UpdateCamHeight_Tracking(datum_threshold_offset))
                    {
                    }
                    if (UpdateCamSlide_Tracking(easeFactor, datum_threshold_offset))
                    {
                        update = true;
                    }


                    if (this.trackingState.isUpdateRot)
                    {
                        // Rotation arrives at 5 × the threshold, 0.05° by default.
                        if (UpdateCamRot_Tracking(rotEaseFactor, datum_threshold_offset*5.0f))
                        {
                            update = true;
                        }
                    }
                    if (this.trackingState.isUpdateElevation)
                    {
                        if (UpdateCamElevation_Tracking(easeFactor, datum_threshold_offset))
                        {
                            update = true;
                        }
                    }
                    if (trackingState.isUpdateDolly)
                    {
                        if (UpdateCamDistance_Tracking(easeFactor, datum_threshold_offset))
                        {
                            update = true;
                        }
                    }
                }
                break;
            case CameraTrackingState.CameraTrackingMode.FOLLOW_TUTORIAL:
                {
                    UpdateTargetPosParam();
                    UpdateTargetRotParam();
                    // The second target position also follows its object.
                    if (targetObject2 != null)
                    {
                        Vector3 pos = targetObject2.pos;

                        targetPos2 = pos;
                    }

                    float range = 0;
                    if (targetObject != null && targetObject2 != null)
                    {
                        // Current distance between the two tutorial objects.
                        range = Vector3.Distance(targetObject.pos, targetObject2.pos);
                    }

                    //座標の距離から、0.0f-1.0fに変換する.
                    float progress = 1.0f - range / tutBetweenTarget1and2Range;
                    float t = 0.96f;
                    if (progress > t)
                    {
                        progress = 1.0f;
                    }
                    else
                    {
                        progress = progress / t;
                    }


                    float t1 = 0.6f;
                    float easedProgress = progress / t1;
                    float rateElevation = 0.0f;
                    float rateRot = 0.0f;
                    float rateScore = 0.0f;
                    float rateDistance = 0.0f;
                    if (easedProgress > 1.0f)
                    {
                        easedProgress = 1.0f;
                    }
                    else
                    {
                        // easedProgress is an ease-out on the first 60 percent of progress: 1 - (1
                        // - r/0.6)^4. Example: r = 0.3 gives 1 - 0.5^4 = 0.9375. From r = 0.6
                        // upward it stays at 1.
                        easedProgress = 1.0f - easedProgress;
                        easedProgress = (easedProgress) * (easedProgress) *
                                        (easedProgress) * (easedProgress);
                        easedProgress = 1.0f - easedProgress;
                    }

                    //進行度に応じて追跡速度を変える.
                    float speedTH1 = 0.3f;
                    float speedTH2 = 0.7f;
                    float easeFactor_min = 50.0f;
                    float easeFactor_max = 8.0f;
                    float rotEaseFactor_max = 10.0f;
                    float rotEaseFactor_min = 0.8f;
                    float easeFactor2 = 0.0f;
                    float rotEaseFactor2 = 0.0f;

                    // Speed depends on progress. Below 0.3 the easers use 50 and rotation 10 s;
                    // above 0.7 they use 8 and 0.8 s; in between both blend linearly. At 0.5: 50 ×
                    // 0.5 + 8 × 0.5 = 29 and 10 × 0.5 + 0.8 × 0.5 = 5.4.
                    if (progress < speedTH1)
                    {
                        easeFactor2 = easeFactor_min;
                        rotEaseFactor2 = rotEaseFactor_max;
                    }
                    else if (progress < speedTH2)
                    {
                        float t01 = (progress - speedTH1) / (speedTH2 - speedTH1);
                        easeFactor2 = easeFactor_min * (1.0f - t01) + easeFactor_max * (t01);
                        rotEaseFactor2 = rotEaseFactor_max * (1.0f - t01) + rotEaseFactor_min * (t01);
                    }
                    else
                    {
                        //収束の仕方はこっちで固定
                        easeFactor2 = easeFactor_max;
                        rotEaseFactor2 = rotEaseFactor_min;
                    }
                    // Stored as overrides, so they take effect on the next call; easeFactor and
                    // rotEaseFactor were read at the top of this one.
                    trackingState.SetCamSmoothTime(easeFactor2);
                    trackingState.SetCamRotSmoothTime(rotEaseFactor2);

                    // Maps progress × eased progress to the distance and elevation blend: 0 below
                    // 0.4, rising quadratically to 0.5 at 0.95, holding 0.5 up to 0.988, then
                    // rising linearly to 1. For example 0.675 gives ((0.275 / 0.55)²) × 0.5 =
                    // 0.125.
                    rateScore = progress*easedProgress;
                    if (rateScore < 0.4f)
                    {
                        rateScore = 0.0f;
                    }
                    else if (rateScore < 0.95f)
                    {
                        float t03 = (rateScore - 0.4f) / (0.95f - 0.4f);
                        t03 *= t03;
                        rateScore = t03 * 0.5f;
                    }
                    else if (rateScore < 0.988f)
                    {
                        rateScore = 0.5f;
                    }
                    else
                    {
                        float t04 = (rateScore - 0.988f) / (1.0f - 0.988f);
                        rateScore = 0.5f + t04 * 0.5f;
                    }
                    // Rotation blend: linear up to 0.5 at 0.75, held at 0.5 until 0.95, then
                    // linear to 1. For example 0.6 gives 0.4.
                    rateElevation = progress*easedProgress;
                    if (rateElevation < 0.75f)
                    {
                        float t03 = rateElevation / 0.75f;
                        rateElevation = t03 * 0.5f;
                    }
                    else if(rateElevation < 0.95f)
                    {
                        rateElevation = 0.5f;
                    }
                    else
                    {
                        float t04 = (rateElevation - 0.95f) / (1.0f - 0.95f);
                        rateElevation = t04 * 0.5f + 0.5f;
                    }

                    // Height blend stays 0 until progress 0.85, then rises linearly: 0.925 gives
                    // 0.5.
                    rateRot = progress;
                    if (rateRot < 0.85f)
                    {
                        rateRot = 0.0f;
                    }
                    else
                    {
                        float t04 = (rateRot - 0.85f) / (1.0f - 0.85f);
                        rateRot = t04;
                    }

                    // Centre-point blend stays 0 until progress 0.95: 0.975 gives 0.5.
                    rateDistance = progress;
                    if (rateDistance < 0.95f)
                    {
                        rateDistance = 0.0f;
                    }
                    else
                    {
                        float t04 = (rateDistance - 0.95f) / (1.0f - 0.95f);
                        rateDistance = t04;
                    }

                    //カメラ位置の補間
                    Vector3 fromHeight = this.m_objCamJoint2.transform.localPosition;
                    // Height blends between the two targets' heights above the radius by the
                    // rotation-stage rate.
                    Vector3 toHeight1 = new Vector3(0, 0, SingletonMonoBehaviour<Scene>.instance.m_planetEntity.radius + targetPos.z);
                    Vector3 toHeight2 = new Vector3(0, 0, SingletonMonoBehaviour<Scene>.instance.m_planetEntity.radius + targetPos2.z);
                    Vector3 smoothHeight = Vector3.Lerp(toHeight1, toHeight2, rateRot);

                    if (Vector3.Distance(smoothHeight, fromHeight) >= datum_threshold_offset)
                    {
                        if (trackingState.isTutorialFirstUpdate)
                        {
                            // Once per tutorial start, the camera's local position is shifted by
                            // the opposite of the joint's height jump, then the flag is cleared.
                            var heightJump = (smoothHeight - this.m_objCamJoint2.transform.localPosition);
                            this.m_objCamera.transform.localPosition = this.m_objCamera.transform.localPosition - heightJump;
                            trackingState.isTutorialFirstUpdate = false;
                        }
                        this.m_objCamJoint2.transform.localPosition = smoothHeight;
                    }

                    //中心点の移動を補間
                    var unit_front = new Vector3(0, 0, 1);
                    var unit_targetDisabled = new Vector3(0, 0, -1);
                    // Blends the look centre between the two targets, then turns 1/easeFactor of
                    // the remaining angle, like UpdateCamSlide_Tracking but without the minimum
                    // step.
                    float smoothPosX = targetPos.x * (1.0f - rateDistance) + targetPos2.x * rateDistance;
                    float smoothPosY = targetPos.y * (1.0f - rateDistance) + targetPos2.y * rateDistance;
                    unit_targetDisabled = Quaternion.Euler(smoothPosX, 0, 0) * unit_targetDisabled;
                    unit_targetDisabled = Quaternion.Euler(0, smoothPosY, 0) * unit_targetDisabled;
                    unit_targetDisabled = m_objCamJoint.transform.worldToLocalMatrix.MultiplyVector(unit_targetDisabled);


                    float smooth_dotRad = Mathf.Acos(Vector3.Dot(unit_targetDisabled, unit_front)) * Mathf.Rad2Deg;


                    if(smooth_dotRad > datum_threshold_offset)
                    {
                        //浮動小数点誤差で2回目がdthreshold値が反転しないように
                        if (beforeCameraAngleOffset != smooth_dotRad)
                        {
                            Vector3 cross = Vector3.Normalize(Vector3.Cross(unit_front, unit_targetDisabled));
                            m_objCamJoint.transform.rotation *= Quaternion.AngleAxis(smooth_dotRad / easeFactor, cross);
                            update = true;
                        }
                        beforeCameraAngleOffset = smooth_dotRad;
                    }

                    //回転の補間
                    if (this.trackingState.isUpdateRot)
                    {
                        float targetRot0 = tutDefaultCameraRot;
                        // Rotation target blends from the starting heading to the first target
                        // over rate 0..0.5, then from the first to the second over 0.5..1.
                        if (rateElevation < 0.5f)
                        {
                            float t05 = (rateElevation / 0.5f);
                            targetRot0 = targetRot0 * (1.0f - t05) + (targetRot * t05);
                        }
                        else
                        {
                            float t05 = ((rateElevation - 0.5f) / 0.5f);
                            targetRot0 = targetRot * (1.0f - t05) + (targetRot2 * t05);
                        }

                        float from = m_objCamJoint.transform.localEulerAngles.z;
                        float dif = targetRot0 - from;
                        if (Mathf.Abs(dif) > datum_threshold_offset*5.0f)
                        {
                            // Unwraps for the shorter way: target 10 with current 350 gives dif
                            // −340, so the target becomes 370 and SmoothDamp turns +20°.
                            if (dif > 180.0f)
                            {
                                targetRot0 -= 360.0f;
                            }
                            if (dif < -180.0f)
                            {
                                targetRot0 += 360.0f;
                            }

                            float smoothedRot = Mathf.SmoothDamp(from, targetRot0, ref followCamRotSpeed, rotEaseFactor);
                            dif = smoothedRot - from;

                            m_objCamJoint.transform.Rotate(0, 0, dif);

                            update = true;
                        }
                    }

                    //角度操作の補間
                    if (this.trackingState.isUpdateElevation)
                    {
                        // Elevation blends default → first → second over rateScore, halfway at
                        // 0.5.
                        float targetElevation0 = tutDefaultCameraElevation;
                        if (rateScore < 0.5f)
                        {
                            float t05 = (rateScore / 0.5f);
                            targetElevation0 = targetElevation0 * (1.0f - t05) + (targetElevation * t05);
                        }
                        else
                        {
                            float t05 = ((rateScore - 0.5f) / 0.5f);
                            targetElevation0 = targetElevation * (1.0f - t05) + (targetElevation2 * t05);
                        }

                        float dif = targetElevation0 - AngleElevation;
                        if (Mathf.Abs(dif) > datum_threshold_offset)
                        {
                            AngleElevation += dif / easeFactor;
                            m_objCamJoint2.transform.localRotation = Quaternion.Euler(AngleElevation, 0, 0);

                            update = true;
                        }
                    }

                    //ズーム操作の補間
                    if (trackingState.isUpdateDolly)
                    {
                        // Distance blends the same way; SetCameraDolly clamps each step.
                        float targetRange0 = tutDefaultCameraRange;
                        if (rateScore < 0.5f)
                        {
                            float t05 = (rateScore / 0.5f);
                            targetRange0 = targetRange0 * (1.0f - t05) + (targetDis * t05);
                        }
                        else
                        {
                            float t05 = ((rateScore - 0.5f) / 0.5f);
                            targetRange0 = targetDis * (1.0f - t05) + (targetDis2 * t05);
                        }

                        float dif = targetRange0 - this.m_objCamera.transform.localPosition.z;
                        if (Mathf.Abs(dif) > datum_threshold_offset)
                        {
                            float now = this.m_objCamera.transform.localPosition.z;
                            now += dif / easeFactor;

                            SetCameraDolly(now);

                            update = true;
                        }
                    }
                }
                break;

            case CameraTrackingState.CameraTrackingMode.FOLLOW_NO_ROT:
                {
                    // FOLLOW_NO_ROT tracks position, height, distance and elevation, but does not
                    // update or apply the heading.
                    UpdateTargetPosParam();

                    if (UpdateCamHeight_Tracking(datum_threshold_offset))
                    {

                    }

					if (UpdateCamSlide_Tracking(easeFactor, datum_threshold_offset))
					{
						update = true;
					}

					if (this.trackingState.isUpdateDolly)
                    {
                        if (UpdateCamDistance_Tracking(easeFactor, datum_threshold_offset))
                        {
                            update = true;
                        }
                    }
                    if (trackingState.isUpdateElevation)
                    {
                        if (UpdateCamElevation_Tracking(easeFactor, datum_threshold_offset))
                        {
                            update = true;
                        }
                    }
                }
                break;

            case CameraTrackingState.CameraTrackingMode.TRACKING:
                {
                    // TRACKING skips the height step and does not refresh targetRot from the
                    // object, so the heading eases toward the last stored value.
                    UpdateTargetPosParam();

					if (UpdateCamSlide_Tracking(easeFactor, datum_threshold_offset))
					{
						update = true;
					}




                    if (trackingState.isUpdateDolly)
                    {
                        if (UpdateCamDistance_Tracking(easeFactor, datum_threshold_offset))
                        {
                            update = true;
                        }
                    }
                    if (trackingState.isUpdateElevation)
                    {
                        if (UpdateCamElevation_Tracking(easeFactor, datum_threshold_offset))
                        {
                            update = true;
                        }
                    }

                    if (trackingState.isUpdateRot)
                    {
                        if (UpdateCamRot_Tracking(rotEaseFactor, datum_threshold_offset))
                        {
                            update = true;
                        }
                    }
                }
                break;

            case CameraTrackingState.CameraTrackingMode.TIME_UPDATE:
                {
					// Time mode replaces the easing steps with curve-driven positions.
					update = UpdateCameraFromTime(timeUpdate_elapsedTime01, timeScale);
                }
                break;
        }
        // Moving advances toward Move; a still step moves toward Stay through OnStay.
        if (update)
        {
            switch (m_autoUpdateState)
            {
                case CameraAutoUpdateState.Stay:
                    m_autoUpdateState = CameraAutoUpdateState.OnMove;
                    break;
                case CameraAutoUpdateState.OnMove:
                    m_autoUpdateState = CameraAutoUpdateState.Move;
                    break;
                case CameraAutoUpdateState.Move:
                    m_autoUpdateState = CameraAutoUpdateState.Move;
                    break;
                case CameraAutoUpdateState.OnStay:
                    m_autoUpdateState = CameraAutoUpdateState.OnMove;
                    break;
            }
        }
        else
        {
            switch (m_autoUpdateState)
            {
                case CameraAutoUpdateState.Stay:
                    m_autoUpdateState = CameraAutoUpdateState.Stay;
                    break;
                case CameraAutoUpdateState.OnMove:
                    m_autoUpdateState = CameraAutoUpdateState.OnStay;
                    break;
                case CameraAutoUpdateState.Move:
                    m_autoUpdateState = CameraAutoUpdateState.OnStay;
                    break;
                case CameraAutoUpdateState.OnStay:
                    m_autoUpdateState = CameraAutoUpdateState.Stay;
                    break;
            }
        }
        // The sound plays only on the first moving step, and only if the look point moved at least
        // 5 units (squared 25).
        if (m_autoUpdateState == CameraAutoUpdateState.OnMove)
        {
            //移動量の判断
			Vector3 nowPos = this.m_objCamJoint2.transform.position;
			float dis = (tmpPos - nowPos).sqrMagnitude;
            if (dis >= cameraPlaySoundThreshold)
            {
                PlaySERotation();
            }
        }

        if (m_autoUpdateState == CameraAutoUpdateState.OnStay)
        {
            // Tells a waiting scale bar on the first still step.
            if (euiMSB && euiMSB.isWaitCam)
            {
                euiMSB.OnStayCamera();
            }
        }

        // Modes with auto-disconnect end on the first step in which nothing moved. Other non-NONE
        // modes keep target set even when still, so they keep running every frame.
        if (!trackingState.Is(CameraTrackingState.CameraTrackingMode.NONE))
        {
            if (trackingState.IsAutoDisconnect())
            {
                if (!update)
                {
                    trackingState.SetNoneMode();
                    target = false;
                }
                else
                {
                    target = true;
                }
            }
            else
            {
                target = true;
            }
        }

		movingCamera = update;
    }


	/// <summary>
	/// 経過時間の割合からカメラを動かす.
	/// </summary>
	public bool UpdateCameraFromTime(float elapsedTime01, float timeScale = 1.0f)
	{
		// Poses are computed from the begin values saved by setTarget_InitParabolaUpdateMode, so
		// the result depends only on elapsed fraction, not on earlier steps. Each component's
		// fraction passes through its own prefab curve. Height, slide, elevation and distance are
		// driven here; rotation is not.
		var update = false;

		float datum_threshold_offset = 0.01f;
		if (trackingState.IsUseChangeCamSmoothFactor())
		{
			datum_threshold_offset *= trackingState.GetCamSmoothFactor();
		}

		earthUIParams.CurveScaleData curveScale = null;
		if (trackingState.Get() == CameraTrackingState.CameraTrackingMode.TIME_UPDATE)
		{
			// Looks up the curve-scale entry for the current fraction.
			curveScale = prefabParam.GetCurveScale(elapsedTime01);
			if (curveScale != null)
			{
				timeScale = curveScale.timeScale;
			}
		}

		// plzSkip is overwritten by each of the three calls and checked right after each.
		bool plzSkip = false;
		bool skip = false;
		float skipCheckOffsetTime = curveScale != null ? curveScale.skipCheckOffsetTime : 0.0f;

		{
            UpdateTargetPosParam();
            UpdateTargetRotParam();

			if (UpdateCamHeight_Tracking(datum_threshold_offset))
			{
			}
		
			// Returns true while the curve value is below 1.
			if (UpdateCamSlide_Tracking_Time(out plzSkip, prefabParam.curveTimeUpdate_Slide.Evaluate(elapsedTime01)))
			{
				update = true;
			}
			// A component already at its target can end the motion early once the fraction passes
			// the offset, if the entry allows it.
			if (elapsedTime01 >= skipCheckOffsetTime && plzSkip && curveScale != null && curveScale.skip_NoSlide)
			{
				skip = true;
			}

            if (UpdateCamElevation_Tracking_Time(out plzSkip, prefabParam.curveTimeUpdate_Elevation.Evaluate(elapsedTime01)))
			{
				update = true;
			}
			if (elapsedTime01 >= skipCheckOffsetTime && plzSkip && curveScale != null && curveScale.skip_NoElevation)
			{
				skip = true;
			}

            if (UpdateCamDistance_Tracking_Time(out plzSkip, prefabParam.curveTimeUpdate_Distance.Evaluate(elapsedTime01)))
			{
				update = true;
			}
			if (elapsedTime01 >= skipCheckOffsetTime && plzSkip && curveScale != null && curveScale.skip_NoDistance)
			{
				skip = true;
			}
		}

		if (skip && curveScale != null)
		{
			// Jumps elapsed time to the entry's finish point: required 2 s with finish 0.9 gives
			// 1.8 s.
			timeUpdate_elapsedTime = prefabParam.timeUpdate_requiredTime * curveScale.finishTimePosition;
		}
        
		return update;
	}

	/// <summary>
	/// Also called on every touch-down, so a finger stops the spin.
	/// </summary>
	public void StopSlideFlick()
    {
		m_slideAngleFlickValue.Reset();
	}

    /// <summary>
    /// マップ画面の片手スライド操作を使用できるかどうかを判定する
    /// </summary>
    /// <returns>判定結果</returns>
    bool IsEnableSpecialSlide()
    {
		// One-handed slide works only while the scale bar reports special mode; without a scale
		// bar it is off.
		if (euiMSB != null && euiMSB.IsSpecialMode() )
		{
			return true;
		}

		return false;
	}

	/// <summary>
	/// Slider value 1 or more blocks pin drops; without a scale bar drops are allowed.
	/// </summary>
	bool CanPinDrop()
	{
		if(euiMSB != null)
		{
			var v = euiMSB.GetSliderValue();
			if (v >= 1.0f)
			{
				return false;
			}
		}
		
		return true;
	}
	
	void RecalculateCameraClipPlane(Camera cam, float camDolly)
	{
		if (cam != null)
		{
			// Both planes scale linearly with dolly / CAM_DOLLY_MAX. With the EARTH defaults at
			// dolly 173 of 346: far 300 + 1200 × 0.5 = 900, near 0.01 + 49.99 × 0.5 ≈ 25.
			cam.farClipPlane = CAM_FARCLIP_MIN + (CAM_FARCLIP_MAX - CAM_FARCLIP_MIN) * (camDolly / CAM_DOLLY_MAX);
			cam.nearClipPlane = CAM_NEARCLIP_MIN + (CAM_NEARCLIP_MAX - CAM_NEARCLIP_MIN) * (camDolly / CAM_DOLLY_MAX);
		}
	}

	public int GetLodLevel()
	{
		// Maps the slider into bands of 0.25 centred on 0.25, 0.5 and 0.75: below 0.125 gives 4,
		// up to 0.375 gives 3, and so on. At 0.875 or more, or without a scale bar, the result is
		// 0.
		var euiMSB = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiMapScaleBar>();
		if(euiMSB != null)
		{
			var v = euiMSB.GetSliderValue();
			if (v < 0.125f ) { //	level 4
				return 4;
			} else if (v < 0.375f) {	//level 3
				return 3;
			} else if (v < 0.625f) {	//level 2
				return 2;
			} else if (v < 0.875f) {	//level 1
				return 1;
			}
		}
		return 0;
	}

	/// <summary>
	/// カメラとterrainの距離・大きさからLodLevelを取得する
	/// </summary>
	public int GetLodLevel(Vector3 terrainPos, float terrainAngleDeg, int nowlod)
	{
		// Compares the view width at the terrain's distance with the terrain chord. FOV 60 at
		// distance 100 sees 2 × 100 × tan 30° ≈ 115.5; a 60° patch on radius 100 is 2 × 100 × sin
		// 30° = 100, ratio 1.155. One level changes per call, and each level's way up and way down
		// use different thresholds (level 1 goes to 2 below 0.25, but 2 returns to 1 only above
		// 0.3), which stops flicker at a border.
		Camera cam = m_objCamera.GetComponent(typeof(Camera)) as Camera;
		Vector3 posDier = terrainPos - m_objCamera.transform.position;
		float dis = posDier.magnitude;

		//カメラの角度
		float halfang = cam.fieldOfView * 0.5f;
		float camwidth = 2.0f * dis * Mathf.Tan(halfang * Mathf.Deg2Rad);

		//terrainの直径
		float terrainwidth = 2.0f * SingletonMonoBehaviour<Scene>.instance.m_planetEntity.radius * Mathf.Sin(terrainAngleDeg * 0.5f * Mathf.Deg2Rad);

		var toRateScale = camwidth / terrainwidth;


		int lod = nowlod;

		switch (lod)
		{
			case 0:
				if (toRateScale < 0.5f)
				{
					lod = 1;
				}

				break;

			case 1:
				if( toRateScale > 0.6f )
				{
					lod = 0;
				}
				if( toRateScale < 0.25f )
				{
					lod = 2;
				}
				break;

			case 2:
				if( toRateScale > 0.3f )
				{
					lod = 1;
				}
				if( toRateScale < 0.125f )
				{
					lod = 3;
				}
				break;

			case 3:
				if (toRateScale > 0.15f)
				{
					lod = 2;
				}
				if( toRateScale < 0.0625f )
				{
					lod = 4;
				}
				break;

			case 4:
				if( toRateScale > 0.075f )
				{
					lod = 3;
				}
				if( toRateScale < 0.0313f )
				{
					lod = 5;
				}
				break;

			case 5:
				if (toRateScale > 0.0325f)
				{
					lod = 4;
				}
				break;
		}

		return lod;
	}

    /// <summary>
    /// 現在カメラが向いている地点の座標を取得する。
    /// </summary>
    public Vector3 GetCenter()
    {
        // MultiplyVector ignores translation, so the point is relative to the joint's origin.
        Vector3 center = new Vector3(0, 0, SingletonMonoBehaviour<Scene>.instance.m_planetEntity.radius);
        center = m_objCamJoint.transform.localToWorldMatrix.MultiplyVector(center);
        return center;
    }

	public float GetRadius()
	{
		Vector3 pos = m_objCamera.transform.localPosition;
        
        // The 100 / 100 cancels, so this is dolly plus half the elevation: 50 and 30° give 65.
        float rad = 100 * pos.z / 100 + AngleElevation /2.0f;
        return rad;
	}

    /// <summary>
    /// カメラのAngleElevation値を取得する。
    /// </summary>
	public float getElevation()
	{
		return AngleElevation;
	}

    /// <summary>
    /// カメラのオブジェクトのローテーションを取得する
    /// </summary>
	public Vector3 getCameraPos()
    {
        return m_objCamJoint.transform.localEulerAngles;
    }

    /// <summary>
    /// カメラが見ているポジションを取得する
    /// </summary>
	public Vector3 getCameraLookPos()
	{
		return m_objCamJoint2.transform.position;
	}
	public void ForceUpdateJointAngle(Vector3 worldXYZPos)
    {
		// Aims the outer joint's forward at a world position.
		m_objCamJoint.transform.localRotation = Quaternion.LookRotation(worldXYZPos - m_objCamJoint.transform.position);
	}

    /// <summary>
    /// Clamps distance and elevation, fixes the target to this point with no object, and starts
    /// FOLLOW without user control, ending on arrival or on a touch move.
    /// </summary>
    public void setTarget(Vector3 pos, float dis, float elevation, float rot = 0.0f)
    {
		if (dis > CAM_DOLLY_MAX)
		{
			dis = CAM_DOLLY_MAX;
		}
		if (dis < CAM_DOLLY_MIN)
		{
			dis = CAM_DOLLY_MIN;
		}
		if (elevation > CAM_ELEVATION_MAX)
		{
			elevation = CAM_ELEVATION_MAX;
		}
		if (elevation < CAM_ELEVATION_MIN)
		{
			elevation = CAM_ELEVATION_MIN;
		}

        target = true;

        this.targetObject = null;

        this.targetPos = pos;       //対象の中心軸（左右回転、縦回転用）
        this.targetRot = rot;		//対象の横の回転
        this.targetElevation = elevation;		//対象の縦移動軸（縦回転操作用）
        this.targetDis = dis;		//対象との距離

        trackingState.SetFollowMode();
        this.PostSetTarget();
    }

    /// <summary> 現在のカメラ状態をターゲットにする</summary>
    public void setTarget_Self()
    {
        // With x shifted by 180, the direction UpdateCamSlide_Tracking builds from targetPos
        // equals the joint's current forward, so no slide happens. The roll goes into targetRot
        // and is then cleared from targetPos.
        targetPos = this.m_objCamJoint.transform.localEulerAngles;
        targetPos.x += 180;
        targetRot = targetPos.z;
        targetElevation = this.m_objCamJoint2.transform.localEulerAngles.x;
        targetDis = this.m_objCamera.transform.localPosition.z;

        targetPos.z = 0;
    }

    public void setTarget_NWH(Vector3 pos)
    {
        // Changes only the look point; the other target values stay.
        this.targetPos = pos;       //対象の中心軸（左右回転、縦回転用）
    }

    public void setTarget_Rot(float rot)
    {
        this.targetRot = rot;		//対象の横の回転
        // Each single-value setter also re-enables its component, which setTarget(objMap) or a
        // multi-touch may have turned off.
        trackingState.isUpdateRot = true;
    }

    public void setTarget_Distance(float dis)
    {
        dis = Mathf.Clamp(dis, this.CAM_DOLLY_MIN, this.CAM_DOLLY_MAX);
        this.targetDis = dis;		//対象との距離
        trackingState.isUpdateDolly = true;
    }

    public void setTarget_Elevation(float elevation)
    {
        elevation = Mathf.Clamp(elevation, this.CAM_ELEVATION_MIN, this.CAM_ELEVATION_MAX);
		targetElevation = elevation;		//対象の縦移動軸（縦回転操作用）
		trackingState.isUpdateElevation = true;
    }

    /// <summary>
    /// 予定している到達地点で強制スタート.
    /// </summary>
    public void ForceStartTarget_Follow(objMap targetObj = null)
    {
        // Starts FOLLOW with user control; a null object leaves the target at the stored position.
        target = true;
		this.targetObject = targetObj;
        trackingState.SetFollowMode(true);
        this.PostSetTarget();

    }
	/// <summary>
    /// 予定している到達地点で強制スタート(モード変更なし).
	/// </summary>
	public void ForceStartTarget_NoChange()
	{
		// Reapplies the current target under the current mode and resets touch state.
		target = true;
		this.PostSetTarget();
	}

	/// <summary>
	/// 経過時間に対して、進行状況ベースの位置調整開始.
	/// </summary>
	public void setTarget_InitParabolaUpdateMode(float peekDistance, float peekElevation)
    {
		// Saves the start of every component and zeroes elapsed time. The world-to-local matrix
		// and rotation are frozen so the slide angle is measured against and applied to the start
		// pose.
		target = true;

		trackingState.SetTimeUpdateMode();

		this.parabola_PeekDistance = peekDistance;
		this.parabola_PeekElevation = peekElevation;

		this.timeUpdate_elapsedTime = 0.0f;

		__camslide_BeginMatrix = m_objCamJoint.transform.worldToLocalMatrix;
		__camslide_BeginQuat = m_objCamJoint.transform.rotation;
		__camrot_BeginAngle = m_objCamJoint.transform.localEulerAngles.z;
		__camelevation_BeginAngle = this.m_objCamJoint2.transform.localEulerAngles.x;
		__camdistance_BeginDistance = this.m_objCamera.transform.localPosition.z;
    }

    /// <summary>
    /// mapオブジェクトを参照する画面遷移
    /// </summary>
    public void setTarget(objMap map, float dis, float elevation)
    {
        // Clamped like the position version.
        if (dis > CAM_DOLLY_MAX)
        {
            dis = CAM_DOLLY_MAX;
        }
        if (dis < CAM_DOLLY_MIN)
        {
            dis = CAM_DOLLY_MIN;
        }
        if (elevation > CAM_ELEVATION_MAX)
        {
            elevation = CAM_ELEVATION_MAX;
        }
        if (elevation < CAM_ELEVATION_MIN)
        {
            elevation = CAM_ELEVATION_MIN;
        }

        target = true;

		this.targetObject = map;

        // Zeroed, then filled from the object on each tracking step.
        this.targetPos = Vector3.zero;       //対象の中心軸（左右回転、縦回転用）
        this.targetRot = 0;		//対象の横の回転
        this.targetElevation = elevation;		//対象の縦移動軸（縦回転操作用）
        this.targetDis = dis;		//対象との距離

        trackingState.SetFollowMode();
        this.PostSetTarget();

        this.beforeCameraAngleOffset = 0.0f;
        // Comes after PostSetTarget, which turns every component on; in the other order heading
        // tracking would stay enabled.
        trackingState.isUpdateRot = false;
    }
    /// <summary>
    /// 指定したパーティ番号のオブジェクトをTrackingする
    /// </summary>
    public void setTargetParty(int partyNum, float dis, float elevation)
    {

        // Looks up the party's object id and tracks it with that party number.
        this.setTargetTracking(SingletonMonoBehaviour<objMng>.instance.GetObjectIDFromParty(partyNum), dis, elevation, partyNum);
    }

	/// <summary>
	/// 指定したパーティ番号でmapオブジェクトをTrackingする.
	/// objectId直指定.
	/// </summary>
	public void setTargetTracking(string objectId, float dis, float elevation, int partyNum = 1)
	{
		// An unknown id changes nothing.
		var map = SingletonMonoBehaviour<dbObjMap>.instance.Get(objectId);
		if(map != null)
		{
			if (dis > CAM_DOLLY_MAX)
			{
				dis = CAM_DOLLY_MAX;
			}
			if (dis < CAM_DOLLY_MIN)
			{
				dis = CAM_DOLLY_MIN;
			}
			if (elevation > CAM_ELEVATION_MAX)
			{
				elevation = CAM_ELEVATION_MAX;
			}
			if (elevation < CAM_ELEVATION_MIN)
			{
				elevation = CAM_ELEVATION_MIN;
			}
        
			target = true;

			targetObject = map;

			targetPos = Vector3.zero;       //対象の中心軸（左右回転、縦回転用）
			targetRot = 0;		//対象の横の回転
			targetElevation = elevation;		//対象の縦移動軸（縦回転操作用）
			targetDis = dis;		//対象との距離

			trackingState.SetPlayerFollowMode(partyNum);

			this.beforeCameraAngleOffset = 0.0f;

			// 現在表示中のフロアと対象のフロアが違うようなら変更する
			int m_eFloor = SingletonMonoBehaviour<dbParty>.instance.GetUser(partyNum).eFloor;
			// Switches the displayed floor when the party user is on another one.
			if (m_eFloor != SingletonMonoBehaviour<Scene>.instance.m_eFloor)
			{
				SingletonMonoBehaviour<Scene>.instance.ChangeFloor(m_eFloor, false);
			}
			
			if (euiMSB != null)
			{
				euiMSB.SetSpecialMode(false);
			}

			this.PostSetTarget();
		}
	}
    
	/// <summary>
	/// 始点のオブジェクトから終点のオブジェクトへ視点を移動する(チュートリアル用)
	/// </summary>
	public void setTargetTrackingToTutorial(string stObjectId, float stDis, float stRot, float stElevation, 
		string edObjectId, float edDis, float edRot, float edElevation, int partyNum = 1)
	{
        // If either object is missing, it falls back to plain tracking of whichever exists, or
        // does nothing. The defaults come from the current dolly and the previous target heading
        // and elevation, not from the joints.
        var ob = SingletonMonoBehaviour<dbObjMap>.instance;
		var st = ob.Get(stObjectId);
		var ed = ob.Get(edObjectId);
		if (st == null || ed == null)
		{
			if (st != null)
			{
				setTargetTracking(stObjectId, stDis, stElevation, partyNum);
			}
			else if (ed != null)
			{
				setTargetTracking(edObjectId, edDis, edElevation, partyNum);
			}
			return;
		}
		else
        {
			tutDefaultCameraRange = this.m_objCamera.transform.localPosition.z;
			tutDefaultCameraRot = targetRot;
			tutDefaultCameraElevation = targetElevation;

			target = true;
            
			targetObject = st;
            
			targetPos = Vector3.zero;
			targetRot = stRot;
            targetElevation = stElevation;
			targetDis = stDis;

			targetObject2 = ed;

			targetPos2 = Vector3.zero;
			targetRot2 = edRot;
			targetElevation2 = edElevation;
			targetDis2 = edDis;

			// Start distance between the objects; UpdateCamera measures tutorial progress against
			// it.
			tutBetweenTarget1and2Range = Vector3.Distance(targetObject.pos, targetObject2.pos);

			trackingState.SetPlayerFollowTutorialMode(partyNum);

			this.beforeCameraAngleOffset = 0.0f;

            //現在視聴中のフロアと移動対象のフロアが違うようなら変更する
			int m_eFloor = SingletonMonoBehaviour<dbParty>.instance.GetUser(partyNum).eFloor;
			if (m_eFloor != SingletonMonoBehaviour<Scene>.instance.m_eFloor)
			{
				SingletonMonoBehaviour<Scene>.instance.ChangeFloor(m_eFloor, false);
			}

			if (euiMSB != null)
			{
				euiMSB.SetSpecialMode(false);
			}

			this.PostSetTarget();
		}
	}

	/// <summary>
	/// Only stores values; with save true they are also written to the TerrainUpdater layer.
	/// </summary>
	public void setTargetParam(float dis, float elevation, bool save = false)
    {
        targetDis = dis;
        targetElevation = elevation;
        if (save == true)
        {
			var layer = SingletonMonoBehaviour<TerrainUpdater>.instance.layer;
			if (layer != null)
            {
				layer.Set(dis, elevation);
            }
        }
	}

	public void setDefaultTargetParam()
    {
		var layer = SingletonMonoBehaviour<TerrainUpdater>.instance.layer;
		if (layer != null)
		{
			layer.SetDefaultParam();
			// Loads the layer's defaults and copies its latest follow distance and elevation into
			// the target without saving back.
			SingletonMonoBehaviour<earthUI>.instance.setTargetParam(layer.latestCamFollowDistance, layer.latestCamFollowElevation, false);
		}
	}

    void PostSetTarget()
    {
		// Ends any gesture and hold so they do not fight the new target, and enables all
		// components with the one-time heading unwrap.
		movingCamera = true;

        touchDown = false;
        touchMove = false;
        touchUIPressed = false;
        holdFunc = false;

		touchEffect.End(0);

		trackingState.SetAllUpdateFlag(true);
    }

	/// <summary>
	/// Clamps to the dolly range, moves the camera, updates the clip planes and both dolly values,
	/// and returns the clamped distance.
	/// </summary>
	public float SetCameraDolly(float distance)
	{
		Vector3 dis = this.m_objCamera.transform.localPosition;
		dis.z = distance = Mathf.Clamp(distance, this.CAM_DOLLY_MIN, this.CAM_DOLLY_MAX);
		this.m_objCamera.transform.localPosition = dis;

		// カメラの手前位置を距離で修正
		Camera cam = m_objCamera.GetComponent(typeof(Camera)) as Camera;
		this.RecalculateCameraClipPlane(cam, distance);

		this.nowCameraDolly = distance;
		this.nowCameraDolly01 = CameraDollyTo01(distance);

		return distance;
	}
	public float SetCameraDolly01(float distance01)
	{
		// A direct dolly set cancels any pending tracking step.
		this.target = false;
		return SetCameraDolly(CameraDollyToDistance(distance01));
    }

    public float CameraDollyTo01(float distance)
    {
		// With 6..346: 91 gives 0.25.
		return Mathf.Clamp01((distance - this.CAM_DOLLY_MIN) / this.CAM_DOLLY_OFFSET);
    }
    public float CameraDollyToDistance(float distance01)
    {
        // Inverse of CameraDollyTo01: 0.25 gives 91 with the EARTH defaults.
        return Mathf.Clamp(CAM_DOLLY_MIN + (distance01 * CAM_DOLLY_OFFSET),
                           CAM_DOLLY_MIN,
                           CAM_DOLLY_MAX);
    }

	public float GetShouldCameraElevation(float distance01)
    {
		// Returns the current elevation; distance01 does not change the result.
		return this.getElevation();
    }

	public float GetShouldCameraElevation(float distance01, float sliderDistance01)
	{
		// At the slider's end (1 or more) it returns 0.
		if(sliderDistance01 >= 1.0f)
        {
			return 0.0f;
        }

		return this.getElevation();
	}
	public float GetShouldCameraElevation()
    {
		return GetShouldCameraElevation(this.nowCameraDolly01);
    }
    
    public int GetCameraDorryMapScaleIndex()
    {
        if (this.euiMSB != null)
        {
            return this.euiMSB.GetSnapIndex(this.euiMSB.CamDollyToSliderValue(this.nowCameraDolly01));
        }
		// 4 is returned when no scale bar scene exists.
		var ret = 4;
        return ret;
    }
    
    /// <summary>
    /// targetObjectを参照しているとき、その座標をターゲット座標にする。
    /// </summary>
    public void UpdateTargetPosParam()
    {
		// With no object the stored position is kept.
		if (targetObject != null)
		{
			Vector3 pos = targetObject.pos;
			targetPos = pos;
		}
	}

    public void UpdateTargetRotParam()
	{
		if( targetObject != null)
		{
            // Heading is the object's Y rotation plus the scene offset.
            targetRot = targetObject.rot.y + followCamRotOffset;
        }
	}

	public bool UpdateCam_Warp()
	{
		// easeFactor 1 closes the whole gap in one step and rotation uses zero smooth time, so the
		// warp does not blend. Nothing happens unless target is set.
		float easeFactor = 1.0f;
		float rotEaseFactor = 0.0f;

		//補間してたらぶれるので、即時で移動
		if (this.target)
		{
			UpdateCamHeight_Tracking(0.01f);
			UpdateCamSlide_Tracking(easeFactor, 0.01f);
			UpdateCamRot_Tracking(rotEaseFactor, 0.01f);
			UpdateCamElevation_Tracking(easeFactor, 0.01f);
			UpdateCamDistance_Tracking(easeFactor, 0.01f);

			return true;
		}

		return false;
	}
	bool UpdateCamHeight_Tracking(float threshold = 0.01f)
    {
		// With an object set, the inner joint snaps to radius plus targetPos.z without easing;
		// without one it is left alone.
		if (targetObject != null)
        {
			Vector3 c2 = this.m_objCamJoint2.transform.localPosition;

            Vector3 smoothMyPosition = new Vector3(0, 0, SingletonMonoBehaviour<Scene>.instance.m_planetEntity.radius + targetPos.z);
            
            if (Vector3.Distance(smoothMyPosition, c2) < threshold)
            {
                return false;
            }

            m_objCamJoint2.transform.localPosition = smoothMyPosition;
			return true;
        }
        return false;


	}


	bool UpdateCamSlide_Tracking(float easeFactor, float threshold = 0.01f)
	{
		bool result = false;
		// The target counts as reached when it equals the joint's Euler angles.
		if (targetPos == getCameraPos())
		{
			return result;
		}
		//原点からの中心軸をターゲットの角度で回転させていく
		Vector3 unit_front = new Vector3(0, 0, 1);
		Vector3 unit_targetDisabled = new Vector3(0, 0, -1);
		unit_targetDisabled = Quaternion.Euler(targetPos.x, 0, 0) * unit_targetDisabled;
		unit_targetDisabled = Quaternion.Euler(0, targetPos.y, 0) * unit_targetDisabled;


		unit_targetDisabled = m_objCamJoint.transform.worldToLocalMatrix.MultiplyVector(unit_targetDisabled);


		// Turns the target direction into the joint's local frame, takes its angle from local
		// forward, and rotates about their cross product.
		float smooth_dotRad = Mathf.Acos(Vector3.Dot(unit_targetDisabled, unit_front)) * Mathf.Rad2Deg;

		// A dot a little over 1 makes Acos return NaN; that is treated as 0°, arrived.
		if (float.IsNaN(smooth_dotRad))
		{
			smooth_dotRad = 0;
		}
		if (smooth_dotRad > threshold)
		{
			//浮動小数点誤差で2回目がdthreshold値が反転しないように
			if (beforeCameraAngleOffset != smooth_dotRad)
			{
				// Each step is at least 0.1°, or the whole remainder if smaller: 0.5° with
				// easeFactor 8 gives 0.0625, raised to 0.1; 0.05° moves 0.05 and lands.
				float smooth_dotRadEZ = 0.1f;
				float smooth_dotRad1 = smooth_dotRad / easeFactor;
				if (Mathf.Abs(smooth_dotRad1) < smooth_dotRadEZ)
				{
					if (smooth_dotRad >= 0.0f)
					{
						//0度付近に収束する時は最小移動量を確保
						smooth_dotRad1 = Mathf.Min(smooth_dotRadEZ, smooth_dotRad);
					}
					else
						smooth_dotRad1 = Mathf.Max(-smooth_dotRadEZ, smooth_dotRad);
				}


				Vector3 cross = Vector3.Normalize(Vector3.Cross(unit_front, unit_targetDisabled));
				m_objCamJoint.transform.rotation *= Quaternion.AngleAxis(smooth_dotRad1, cross);

				result = true;
			}
			beforeCameraAngleOffset = smooth_dotRad;
		}
		return result;
	}

	public float GetCameraRot()
	{
		// x=90かつ、z=0の時はyを戻す
		Vector3 euler = m_objCamJoint.transform.localEulerAngles;
		// At pitch 90 or 270 with roll 0, Unity reports the turn in Y instead of Z, so Y is
		// returned.
		if (euler.x == 90 || euler.x == 270f)
		{
			if (euler.z == 0)
			{
				return euler.y;
			}
		}

		return euler.z;
	}

	float calc_RotDif(float targetRot, float currentRot, bool isSPole)
	{
		// Plain difference; isSPole does not affect it.
		return (targetRot - currentRot);
	}

	void calc_UpdateTargetRot(float rotDif, ref float targetRot, bool isSPole)
	{
		//180を超える時は逆回りにする
		if (rotDif > 180.0f)
		{
			targetRot = targetRot - 360.0f;
		}
		if (rotDif < -180.0f)
		{
			targetRot = targetRot + 360.0f;
		}
	}

	public bool IsSPole()
	{
		// Exact float comparison against 90 and 0.
		return m_objCamJoint.transform.localEulerAngles.x == 90 &&  m_objCamJoint.transform.localEulerAngles.z == 0;
	}

    bool UpdateCamRot_Tracking(float easeFactor, float threshold = 0.01f)
	{
		// Unwraps the target once per new target, and again whenever the gap exceeds half a turn,
		// then moves by SmoothDamp. At the pole the sign of the step is flipped. It returns false
		// when SmoothDamp reaches the target exactly, even though that step still rotated.
		bool rereturn = false;
		float curRot = GetCameraRot();


        bool isSPole = m_objCamJoint.transform.localEulerAngles.x == 90 && m_objCamJoint.transform.localEulerAngles.z == 0;
        bool v3 = (m_objCamJoint.transform.localEulerAngles.x == 90 || m_objCamJoint.transform.localEulerAngles.x == 270f) && m_objCamJoint.transform.localEulerAngles.z == 0;
        if (v3)
            curRot = m_objCamJoint.transform.localEulerAngles.y;

        float dif = calc_RotDif(targetRot, curRot, isSPole);

        if (trackingState.updateCamRot_first)
		{
            calc_UpdateTargetRot(dif, ref targetRot, isSPole);
            trackingState.updateCamRot_first = false;
        }

        dif = calc_RotDif(targetRot, curRot, isSPole);

		if (Mathf.Abs(dif) > threshold)
		{
			calc_UpdateTargetRot(dif, ref targetRot, isSPole);

			rereturn = true;
			float smoothRot = Mathf.SmoothDamp(curRot, targetRot, ref followCamRotSpeed, easeFactor);
			float easeRot = smoothRot - curRot;
			if (isSPole)
			{
				easeRot = curRot - smoothRot;
			}
			if(targetRot == smoothRot)
            {
				rereturn = false;
            }
			m_objCamJoint.transform.Rotate(0, 0, easeRot);
		}
		return rereturn;
	}

    bool UpdateCamElevation_Tracking(float easeFactor, float threshold = 0.01f)
	{
		bool result = false;

		// Closes 1/easeFactor of the gap: target 40 from 0 with 8 gives 5, then 4.375.
		float fromElevation = targetElevation - AngleElevation;

        if (Mathf.Abs(fromElevation) > threshold)
		{
			AngleElevation += fromElevation / easeFactor;
			m_objCamJoint2.transform.localRotation = Quaternion.Euler(AngleElevation, 0, 0);

			result = true;
		}
		return result;
	}

	bool UpdateCamDistance_Tracking(float easeFactor, float threshold = 0.01f)
	{
		bool result = false;

		// Closes 1/easeFactor of the gap, but any step under 1 unit becomes the whole remainder: a
		// gap of 6 with 8 gives 0.75, so it jumps 6.
		float to = targetDis - this.m_objCamera.transform.localPosition.z;
		if (Mathf.Abs(to) > threshold)
		{
			float now = this.m_objCamera.transform.localPosition.z;
			float smoothRot = to / easeFactor;

            float distEZ = 1.0f;
			//収束しそうになったら残りを一度に移動する
			if (Mathf.Abs(smoothRot) < distEZ)
			{
				smoothRot = to;
			}
			now += smoothRot;
			SetCameraDolly(now);

			result = true;
		}
		return result;
	}



	bool UpdateCamSlide_Tracking_Time(out bool plzSkip, float time01)
	{
		// The angle is measured against the frozen start matrix and applied to the start rotation,
		// not added: 40° at fraction 0.5 gives 20° from the start. It returns true while the
		// fraction is below 1 and flags a skip when the total angle is 0.01° or less.
		bool result = false;
		Vector3 unit_front = new Vector3(0, 0, 1);
		Vector3 unit_targetDisabled = new Vector3(0, 0, -1);
		unit_targetDisabled = Quaternion.Euler(targetPos.x, 0, 0) * unit_targetDisabled;
		unit_targetDisabled = Quaternion.Euler(0, targetPos.y, 0) * unit_targetDisabled;


		unit_targetDisabled = __camslide_BeginMatrix.MultiplyVector(unit_targetDisabled);

		float smooth_dotRad = Mathf.Acos(Vector3.Dot(unit_targetDisabled, unit_front)) * Mathf.Rad2Deg;

		if(time01 >= 1.0f)
        {
			time01 = 1.0f;
        }
		else
        {
			result = true;
        }

		if (Mathf.Abs(smooth_dotRad) <= 0.01f)
		{
			plzSkip = true;
		}
		else
		{
			plzSkip = false;
		}

		// A NaN angle leaves the joint unchanged.
		if (!float.IsNaN(smooth_dotRad))
		{
			Vector3 cross = Vector3.Normalize(Vector3.Cross(unit_front, unit_targetDisabled));
			m_objCamJoint.transform.rotation = __camslide_BeginQuat * Quaternion.AngleAxis(smooth_dotRad * time01, cross);
		}
	
		return result;
	}

	bool UpdateCamRot_Tracking_Time(out bool plzSkip, float time01)
	{
		// Adds dif × time01 to the joint's current rotation on each call. targetRot is unwrapped
		// after dif has already been taken from its old value.
		bool result = false;

		float from = __camrot_BeginAngle;
		float dif = targetRot - from;

		if(time01 >= 1.0f)
        {
			time01 = 1.0f;
        }
		else
        {
			result = true;
        }

		if (dif > 180.0f)
		{
			targetRot -= 360.0f;
		}
		if (dif < -180.0f)
		{
			targetRot += 360.0f;
		}
		float curDif = dif * time01;
		dif = curDif;
        
		m_objCamJoint.transform.Rotate(0, 0, dif);

		plzSkip = false;
		return result;
	}

	bool UpdateCamElevation_Tracking_Time(out bool plzSkip, float time01)
	{
		bool result = false;

		// Three points: start, peak and target elevation. MathUtil gives both the value at time01
		// and the stage offset that triggers the skip.
		float[] points = new float[] { __camelevation_BeginAngle, parabola_PeekElevation, targetElevation };
		float dif = MathUtil.Interpolation(time01, points) - __camelevation_BeginAngle;
		float stageOffset = MathUtil.StageOffset(time01, points);


		if(time01 >= 1.0f)
        {
			time01 = 1.0f;
        }
		else
        {
			result = true;
        }

		if (Mathf.Abs(stageOffset) < 0.01f)
		{
			plzSkip = true;
		}
		else
		{
			plzSkip = false;
		}

		// Set as start plus offset, not eased from the current angle.
		AngleElevation = __camelevation_BeginAngle + dif;
		m_objCamJoint2.transform.localRotation = Quaternion.Euler(AngleElevation, 0, 0);
		return result;
	}
	
	bool UpdateCamDistance_Tracking_Time(out bool plzSkip, float time01)
	{
		bool result = false;

		// Same scheme as elevation for distance; SetCameraDolly clamps the result.
		float[] points = new float[] { __camdistance_BeginDistance, parabola_PeekDistance, targetDis };
		float dif = MathUtil.Interpolation(time01, points) - __camdistance_BeginDistance;
		float stageOffset = MathUtil.StageOffset(time01, points);


		if (time01 >= 1.0f)
		{
			time01 = 1.0f;
		}
		else
		{
			result = true;
		}

		if (Mathf.Abs(stageOffset) < 0.01f)
		{
			plzSkip = true;
		}
		else
		{
			plzSkip = false;
		}

		float now = __camdistance_BeginDistance + dif;
		SetCameraDolly(now);

		return result;
	}


	void MoveCheck()
	{
		// Without a limiting terrain nothing is clamped.
		TerrainRootNode terrain = AppTerrainUtil.GetTerrainForMoveLimit(0);
		if (terrain == null)
		{
			return;
		}


		Transform camJoint = m_objCamJoint.transform;
		Transform camJoint2 = m_objCamJoint2.transform;
		Transform camera = m_objCamera.transform;

		Vector3 center = terrain.GetCenter();
		Vector3 upVec = terrain.GetUp();
		Vector3 frontVec = terrain.GetFront();
		Vector3 rightVec = terrain.GetRight();
		float radius = terrain.GetRadius();


		var danger_r = 0.45f;

		//移動可能範囲の矩形
		float distance = radius * danger_r;

		Vector3 leftCenter = center - rightVec * distance;
		Vector3 rightCenter = center + rightVec * distance;
		Vector3 topCenter = center + upVec * distance;
		Vector3 bottomCenter = center - upVec * distance;

		//矩形の各辺の面
		Plane left = new Plane();
		Plane right = new Plane();
		Plane top = new Plane();
		Plane bottom = new Plane();

		// Each plane is built from three points; a point on its negative side counts as outside.
		left.Set3Points(leftCenter, leftCenter + frontVec, leftCenter - upVec);
		right.Set3Points(rightCenter, rightCenter + frontVec, rightCenter + upVec);
		top.Set3Points(topCenter, topCenter + frontVec, topCenter - rightVec);
		bottom.Set3Points(bottomCenter, bottomCenter + frontVec, bottomCenter + rightVec);
		

		Vector3 posTemp = preLookPos;
		Vector3 posNext = camJoint2.position;
		Vector3 mP = Vector3.zero;
		float offset = 0.01f;
		float out_param = 0.0f;
		bool normalized = false;
		// Outside a side whose segment from preLookPos crosses it, the point is moved onto the
		// plane plus 0.01 inward. The later checks use the corrected point, so a corner is handled
		// one side at a time. A segment that starts outside gets no correction.
		if (left.GetDistanceToPoint(posNext) <= 0.0f)
		{
			if (IntersectLP(posTemp, posNext, left, out out_param, out mP) == true)
			{
				posNext = mP + left.normal * offset;
				normalized = true;
			}
		}
		if (right.GetDistanceToPoint(posNext) <= 0.0f)
		{
			if (IntersectLP(posTemp, posNext, right, out out_param, out mP) == true)
			{
				posNext = mP + right.normal * offset;
				normalized = true;
			}
		}
		if (top.GetDistanceToPoint(posNext) <= 0.0f)
		{
			if (IntersectLP(posTemp, posNext, top, out out_param, out mP) == true)
			{
				posNext = mP + top.normal * offset;
				normalized = true;
			}
		}
		if (bottom.GetDistanceToPoint(posNext) <= 0.0f)
		{
			if (IntersectLP(posTemp, posNext, bottom, out out_param, out mP) == true)
			{
				posNext = mP + bottom.normal * offset;
				normalized = true;
			}
		}
		if (normalized == true)
		{
			// Aims the joint along the direction from the world origin to the corrected point,
			// keeping the current heading.
			Vector3 angle = GetEulerFromPosition(posNext);
			angle.z = camJoint.localEulerAngles.z;
			camJoint.localRotation = Quaternion.Euler(angle);
		}


		//カメラが離れ過ぎたら位置を戻す
		if (camera.localPosition.z > radius)
		{
			// The dolly cannot go beyond the terrain radius; this writes the local position
			// directly.
			Vector3 p = camera.localPosition;
			p.z = radius;
			camera.localPosition = p;
		}
	}

    /// <summary>
    /// 線分と平面の交点を求める.
    /// </summary>
	bool IntersectLP(Vector3 p1, Vector3 p2, Plane plane, out float out_param, out Vector3 intersectPoint)
	{
		// Signed distances on the same side, or either exactly 0, mean no crossing. Otherwise the
		// fraction is |d1| / (|d1| + |d2|): 3 and −1 give 0.75.
		float tu = plane.GetDistanceToPoint(p1);
		float k = plane.GetDistanceToPoint(p2);
		if (tu * k >= 0.0f)
		{
			out_param = 0.0f;
			intersectPoint = Vector3.zero;
			return false;
		}

		float param01 = Mathf.Abs(tu) / (Mathf.Abs(tu) + Mathf.Abs(k));

		Vector3 dir = p2 - p1;

		out_param = param01;
		intersectPoint = p1 + dir * param01;

		return true;
	}

	float RoundAngle(float angle)
	{
		// Wraps by one turn only: 370 gives 10 and −10 gives 350.
		if (angle >= 360.0f)
		{
			return angle - 360.0f;
		}
		else if (angle < 0.0f)
		{
			return angle + 360.0f;
		}
		else
		{
			return angle;
		}
	}

	Vector3 GetEulerFromPosition(Vector3 position)
	{
		// Gives the Euler angles that aim forward at the point.
		Vector3 angle = Quaternion.LookRotation(position).eulerAngles;
		angle.x = RoundAngle(angle.x);
		angle.y = RoundAngle(angle.y);

		return angle;
	}

	Vector3 GetPositionFromEuler(Vector3 euler, float length)
	{
		// Point at the given length along the rotated forward axis.
		return Quaternion.Euler(euler) * Vector3.forward * length;
	}

	public float GetCameraLookDirection()
	{
		return m_objCamJoint.transform.localEulerAngles.z;
	}

	public enum Direction
	{
		EAST,
		WEST,
		SOUTH,
		NORTH,
	}

	/// <summary>
	/// 指定方向を向く要求を出す関数
	/// </summary>
	public void RequestLookAt(Direction dir, float pitch = -1f, float distance = -1f)
	{
		// Carried out in the next Update; −1 leaves pitch or distance unchanged.
		reqLookAt = true;
		reqLookAtDirection = dir;
		reqLookAtPitch = pitch;
		reqLookAtDistance = distance;
	}

	/// <summary>
	/// 要求された方向を向かせる関数
	/// </summary>
	public void LookAtDirection(Direction reqDir)
	{
		// Sets the heading at once. The pitch is clamped to 0..90 and written to the inner joint
		// without updating AngleElevation. The distance is clamped to 1.5..500 and written
		// straight to the camera's local position, so the dolly limits, clip planes and
		// nowCameraDolly are not touched. The request is then cleared.
		float rotDirection = GetLookAtDirection(reqDir);

		Transform transform = m_objCamJoint.transform;
		Vector3 rot = transform.localEulerAngles;
		rot.z = rotDirection;
		transform.localRotation = Quaternion.Euler(rot);

		if(reqLookAtPitch >= 0f)
		{
			float clampPitch = Mathf.Clamp(reqLookAtPitch, 0f, 90f);
			
            transform = m_objCamJoint2.transform;
			rot = transform.localEulerAngles;
			rot.x = clampPitch;
			transform.localRotation = Quaternion.Euler(rot);
		}

		if(reqLookAtDistance >= 0f)
		{
			float clampDist = Mathf.Clamp(reqLookAtDistance, 1.5f, 500f);
			
            transform = m_objCamera.transform;
			rot = transform.localPosition;
			rot.z = clampDist;
			transform.localPosition = rot;
		}

		reqLookAt = false;
		reqLookAtPitch = -1f;
		reqLookAtDistance = -1f;
	}

	/// <summary>
	/// 特定の方向を角度で返す関数
	/// </summary>
	public float GetLookAtDirection(Direction reqDir)
	{
		// East 90, south 180, west 270; north and any other value give 0.
		float rotDirection = 0;

		switch (reqDir)
		{
			case Direction.EAST:
				rotDirection = 90.0f;
				break;

			case Direction.WEST:
				rotDirection = 270.0f;
				break;

			case Direction.SOUTH:
				rotDirection = 180.0f;
				break;

			case Direction.NORTH:
			default:
				rotDirection = 0.0f;
				break;
		}

		return rotDirection;
	}

	private void PinDecide()
    {
        // On release a pending request becomes a drop if drops are allowed.
        if (enableDropPin && requestPinDrop)
        {
            isPinDropped = true;
        }

    }
    private void PinSlideCheck()
    {
        // スライドしたらピンの要求を取り消す
        if (requestPinDrop && Vector3.Distance(touchDownScr, touchMoveScr) >= 30.0f)
        {
            requestPinDrop = false;
            if (isPinDropped)
            {
                
                SingletonMonoBehaviour<nguiMng>.instance.DispOffScene<euiObjInfo>();
            }
        }
    }

    /// <summary> 長押しでのピン設置 </summary>
    private void PinFall()
    {
		// Holding at least PIN_HOLD_SEC without a map UI running turns the request into a drop
		// during the press.
		if (enableDropPin && requestPinDrop && !isPinDropped && holdTime >= PIN_HOLD_SEC && !SingletonMonoBehaviour<nguiMng>.instance.IsRunnningMapUI())
		{
			isPinDropped = true;
		}
	}

	/// <summary> PIN設置可能判定 </summary>
	bool CheckUnitDropPin(objUnit unit)
    {
		// True if any extension is not a pin. An empty list, or drops disabled, gives false.
		bool result = false;
		if (enableDropPin)
		{
			for (int i = 0; i < unit.objExtension.Count; i++)
			{
				if (!unit.objExtension[i].IsPin())
				{
					result = true;
				}
			}
		}
		return result;
	}

	bool IsTouchableObject(string objectId)
	{
		// With no restriction every object is touchable; otherwise only the id itself or a listed
		// non-empty child id matches.
		var ret = true;
		if(string.IsNullOrEmpty(this.touchableObjectId))
        {
			return ret;
        }

		if( this.touchableObjectId.Equals(objectId) )
        {
			return ret;
        }


		var earthMapData = SingletonMonoBehaviour<dbObjMap>.instance.Get(this.touchableObjectId);
		if(earthMapData != null)
		{
			if(earthMapData.touchChilds!=null)
			{
				var childLength = earthMapData.touchChilds.Count;
				for(var i=0;i<childLength;i++)
				{
					var id = earthMapData.touchChilds[i];
                    if (!string.IsNullOrEmpty(id))
                    {
                        if (id.Equals(objectId))
                        {
                            return true;
                        }
                    }
				}
			}
		}

		return false;
    }


    /// <summary>
    /// When true, a running Lua script no longer resets touch state in Update.
    /// </summary>
    public bool isIgnoreLua = false;

	bool _isEnablePlaySound = false;
	public bool isEnablePlaySoundChangeFromLua = false;
	/// <summary> single_Touch_Down </summary>
	public void SingleTouchProcess_Down(float deltaTime, Vector2 nowScrPoint)
	{
        // Each new touch clears both pin states.
        requestPinDrop = isPinDropped = false;

        touchDown = true;

        touchDownScr = nowScrPoint;
        touchDownRay = Camera.main.ScreenPointToRay(touchDownScr);

        touchMove = false;
        touchMoveScr = touchDownScr;
        
        if (Physics.Raycast(touchDownRay, out touchDownHit, CAM_TOUCH_DIS, 1 << 8)) // 地形のレイヤ
        {
			if(SingletonMonoBehaviour<Scene>.instance.IsDebugCoordinates() == true)
			{
				NRaycastHit hit;
				if(AppTerrainUtil.RaycastTerrain(touchDownRay,CAM_TOUCH_DIS,out hit,false) == true){
                    var hitNwh = EarthUtil.XYZ2NWH(hit.point);
                    SingletonMonoBehaviour<Scene>.instance.debugCoordinatesSet(hitNwh.x, hitNwh.y, hitNwh.z);
                }else{
                    SingletonMonoBehaviour<Scene>.instance.debugCoordinatesSet(0, 0, 0);
                }
			}

			// The hit point is stored in the outer joint's frame as a direction (MultiplyVector
			// ignores translation), which EarthCtrl_Slide compares between frames.
			touchDownPos = m_objCamJoint.transform.worldToLocalMatrix.MultiplyVector(touchDownHit.point);

			// A second touch within 0.3 s arms the zoom; otherwise this touch becomes the new
			// first tap.
			if (doubleEnable && doubleTime <= 0.3f)
			{
				doubleReserve = true;
			}
			else
			{
				doublePosPrev = touchDownHit.point;
				doubleTime = 0.0f;
			}
		}


        if (enableTouchObject)
        {
            // A unit the UI already marked wins and is consumed. Otherwise a layer 9 hit looks for
            // objUnit two levels up, then one.
            objUnit unit = SingletonMonoBehaviour<nguiMng>.instance.touchedUnit;
            SingletonMonoBehaviour<nguiMng>.instance.touchedUnit = null;
            RaycastHit hit;
            if (unit == null && Physics.Raycast(touchDownRay, out hit, CAM_TOUCH_DIS, 1 << 9))
            {
                unit = hit.transform.parent.parent.GetComponent<objUnit>();
				if(unit == null)
                {
					unit = hit.transform.parent.GetComponent<objUnit>();
                }
            }
			// A pin request needs no unit, no touchable restriction, search enabled, an active
			// user not travelling, and a hit farther from the origin than ground height. The check
			// is squared: height 100 needs sqrMagnitude above 10000.
			if (unit == null && string.IsNullOrEmpty(touchableObjectId))
            {
                NRaycastHit hit1;
                if (AppTerrainUtil.RaycastTerrain(touchDownRay, CAM_TOUCH_DIS, out hit1, false))
                {
                    bool use1 = true;
                    Transform t = hit1.subTransform;
                    if (SingletonMonoBehaviour<navMng>.instance.useSearch == false)
                    {
                        use1 = false;
                    }

                    var user1 = SingletonMonoBehaviour<navMng>.instance.GetActiveUser();
                    if (user1 != null)
                    {
                        if (user1.IsTravel())
                        {
                            use1 = false;
                        }
                    }
                    
                    if (use1) {
                        var trn = t.GetComponent<TerrainRootNode>();
                        if (trn != null) {
                            // 地面より高い位置に触れた時のみ
                            if (hit1.point.sqrMagnitude > Mathf.Pow(trn.GetLayerParam().groundHeight, 2))
                            {
                                requestPinDrop = true;
                            }
                        }
                    }
                }
            }
        }

		// Starts the hold timer for this touch.
		holdFunc = true;
		holdScr = nowScrPoint;
		holdTime = 0.0f;

		onceUI = true;

		// Each touch decides its one-handed direction again.
		m_slideCtrlMode = SlideCtrlMode.DEFAULT;


		if (nguiMng.IsNULL == false)
		{
			touchEffect.Begin(0, touchEffect.ScreenToEffectCamera(touchDownScr));
			touchEffect.BeginHold(0, touchEffect.ScreenToEffectCamera(touchDownScr));
		}


        // Stops any spin so the finger catches the globe.
        StopSlideFlick();
	}

	/// <summary>
	/// −1 means no leading finger.
	/// </summary>
	int downFingerId = -1;
	/// <summary> single_Touch_Up </summary>
	public void SingleTouchProcess_Up(float deltaTime, bool fromUI = false)	
	{
		// Releases are ignored while EarthUIButton is updating, unless called with fromUI.
		if (!fromUI && EarthUIButton.IsUpdate())
        {
			return;
        }

		touchDown = false;
		touchMove = false;


		CalcTouchScrollDistance();

		if (enableTouchObject || (SingletonMonoBehaviour<nguiMng>.instance.touchedUnit != null))
		{
			// In edit mode taps, pins and double-tap zoom are skipped.
			if(SingletonMonoBehaviour<system>.instance.EDIT == false)
			{
				if (onceUI)
				{
					objUnit unit = SingletonMonoBehaviour<nguiMng>.instance.touchedUnit;
					SingletonMonoBehaviour<nguiMng>.instance.touchedUnit = null;
					RaycastHit hit;
					//スライドした時は反応しない
					if (unit == null && (Vector3.Distance(touchDownScr, touchMoveScr) < 30.0f) && Physics.Raycast(touchDownRay, out hit, CAM_TOUCH_DIS, 1 << 9))
					{
						unit = hit.transform.parent.parent.GetComponent<objUnit>();
                        if (unit == null)
                        {
                            unit = hit.transform.parent.GetComponent<objUnit>();
                        }
                    }
					if (unit != null)
					{
						// The object id is the name of the unit's great-grandparent.
						string objectId = unit.transform.parent.parent.parent.name;

                        if (IsTouchableObject(objectId))
                        {
                            euiButtonMng.instance.OnTouchEarthObject(objectId);

                            // The chain runs in order: the unit reacts, then the scene trigger
                            // must not consume it, then droppable units fire the scenario touch
                            // trigger; others release the model and cancel the pin request.
                            if (unit.touchReaction())
                            {
                                if (Scene.instance.ObjectTrigger(objectId) == false)
                                {
                                    if (CheckUnitDropPin(unit))
                                    {
                                        SingletonMonoBehaviour<ScenarioMng>.instance.CallTrigger(Scenario.TRIGGER_TYPE.OBJECT_TOUCH, objectId, null);
                                    }
                                    else
                                    {
                                        if (nguiMng.IsNULL == false)
                                            SingletonMonoBehaviour<nguiMng>.instance.TouchObjectModelRelease(unit.gameObject);

                                        requestPinDrop = false;
                                    }
                                }

                            }
                        }
                    }
                    if (nguiMng.IsNULL == false)
                    {
                        touchEffect.Tap(0, touchEffect.ScreenToEffectCamera(touchMoveScr));
                    }
				}

                // Runs after the object handling, so a tap that cancelled the request does not
                // drop a pin.
                PinDecide();

				//ダブルタップ時はその地点へズーム
				if (doubleReserve)
				{
					Vector3 cameraPosition = m_objCamera.transform.localPosition;

					// Zooms in by a share of the current distance. With the EARTH values the
					// subtraction is 375/346 of z, more than z, so the result clamps to
					// CAM_DOLLY_MIN.
					cameraPosition.z -= 2.5f * (cameraPosition.z / CAM_DOLLY_MAX) * CAM_DOLLY_RATE * 1500;
					if (cameraPosition.z > CAM_DOLLY_MAX)
					{
						cameraPosition.z = CAM_DOLLY_MAX;
					}
					if (cameraPosition.z < CAM_DOLLY_MIN)
					{
						cameraPosition.z = CAM_DOLLY_MIN;
					}

					// Targets the tapped point at the new distance with the current elevation and
					// north heading.
					setTarget(EarthUtil.XYZ2NWH(doublePosPrev), cameraPosition.z, AngleElevation, 0.0f);

					doubleReserve = false;
				}
			}

        }

		//触れた瞬間にUI押しっぱなし状態で、タッチによりイベントが発生した時の判定フラグをリセット
		touchUIPressed = false;
		// The hold ends with the release.
		holdFunc = false;

		touchEffect.End(0);

		// After leaving the terrain the inertia check was already made in Press, so it is not
		// repeated.
		if( kurun == true )
        {

        }
        else
		{
			// The threshold is scaled by a curve over the slider.
			float rate = m_slideStartThreshold;
			if (euiMSB != null)
			{
				rate = m_slideStartThresholdCurve.Evaluate(euiMSB.GetSliderValue()) * m_slideStartThreshold;
			}
			var inertiaStarted = m_slideAngleFlickValue.Check(rate);
			if (inertiaStarted)
			{
				this.PlaySERotation();
			}
			
		}

		kurun = false;

	}

	/// <summary> single_Touch_Press </summary>
	void SingleTouchProcess_Press(float deltaTime, Vector2 nowScrPoint)
	{
        // While the finger is off the terrain no slide happens.
        if (kurun == false)
            touchMove = true;

        touchMoveScr = nowScrPoint;
        touchMoveRay = Camera.main.ScreenPointToRay(touchMoveScr);
		// A terrain hit resumes sliding from the new point. The first miss marks the finger
		// off-terrain, stops sliding and checks inertia so the globe keeps spinning.
		if (Physics.Raycast(touchMoveRay, out touchMoveHit, CAM_TOUCH_DIS, 1 << 8)) // 地形のレイヤ
        {
			touchMovePos = m_objCamJoint.transform.worldToLocalMatrix.MultiplyVector(touchMoveHit.point);
			kurun = false;
		}
		else if(kurun == false)
        {
			kurun = true;
			touchMove = false;

			float rate = m_slideStartThreshold;
			if (euiMSB != null)
			{
				rate = m_slideStartThresholdCurve.Evaluate(euiMSB.GetSliderValue()) * m_slideStartThreshold;
			}
			m_slideAngleFlickValue.Check(rate);
			
		}

		if (touchUIPressed == false)
		{
			// Latches once a map UI is seen during this touch.
			touchUIPressed = SingletonMonoBehaviour<nguiMng>.instance.IsRunnningMapUI();
		}




		if (holdFunc)
		{
			// Staying within 30 px adds to the hold time; leaving ends the hold for the rest of
			// this touch.
			if (Vector3.Distance(holdScr, touchMoveScr) < 30.0f)
			{
				holdTime += deltaTime;
			}
			else
			{
				holdFunc = false;
				touchEffect.EndHold(0);
			}
		}
		

        // 片手スライドの方向を決定する
		if ( IsEnableSpecialSlide() && 
			 (m_slideCtrlMode == SlideCtrlMode.DEFAULT) &&
			 ( Vector3.Distance( touchDownScr, touchMoveScr ) >= 5.0f ) )
		{
			Vector3 defaultDir = Vector3.up;
			Vector3 control = touchMoveScr - touchDownScr;
			control.Normalize();
			float dot = Vector3.Dot( defaultDir, control );
			// 0.78は縦か横か判定する角度
			if ( Mathf.Abs(dot) < 0.78f )
			{
				m_slideCtrlMode = SlideCtrlMode.HORIZONTAL;
			}
			else
            {
				m_slideCtrlMode = SlideCtrlMode.VERTICAL;
			}
		}

		PinSlideCheck();

		PinFall();

		if (nguiMng.IsNULL == false)
		{
			touchEffect.Move(0, touchEffect.ScreenToEffectCamera(touchMoveScr));
		}
	}


    public bool IsNotDirNorth()
    {
        // True when the heading is beyond 5° from north on either side: 3° gives false and 10°
        // gives true.
        float direction = SingletonMonoBehaviour<earthUI>.instance.GetCameraLookDirection();
        float angle = 5.0f;
        return (direction > angle) && (360.0f - angle > direction);
    }

    /// <summary>
    /// タッチのスライドで地球を回転させる.
    /// </summary>
	void EarthCtrl_Slide(float deltaTime, Vector3 downPos, Vector3 movePos)
	{
		Vector3 realTouchDownPos = downPos;
		Vector3 realTouchMovePos = movePos;

		// One-handed mode ends as soon as the view is not facing north.
		if ( euiMSB != null &&
			 euiMSB.IsSpecialMode() &&
			 this.IsNotDirNorth() )
		{
			euiMSB.SetSpecialMode(false);
		}
		if( euiMSB != null && euiMSB.IsSpecialMode() )
		{
			// 片手操作モードに応じて、それぞれの出力
			switch (m_slideCtrlMode)
			{
				case SlideCtrlMode.DEFAULT:
					break;
				case SlideCtrlMode.VERTICAL:
					realTouchDownPos.x = 0.0f;
					realTouchMovePos.x = 0.0f;
					break;
				case SlideCtrlMode.HORIZONTAL:
					realTouchDownPos.y = 0.0f;
					realTouchMovePos.y = 0.0f;
					break;
			}
		}

		Vector3 preDownPos = Vector3.Normalize(realTouchDownPos);
		Vector3 nextPos = Vector3.Normalize(realTouchMovePos);
		// Angle between the two local directions; the joint turns by it about their cross product.
		float dotRad = Mathf.Acos(Vector3.Dot(preDownPos, nextPos)) * Mathf.Rad2Deg;

		if (dotRad > float.Epsilon)
		{
			Vector3 cross = Vector3.Normalize(Vector3.Cross(nextPos, preDownPos));
			m_objCamJoint.transform.Rotate(cross, dotRad);

			// The move point becomes the new down point, so each frame applies only new motion,
			// and a frame without change feeds 0 to the inertia.
			touchDownRay = touchMoveRay;
			touchDownHit = touchMoveHit;
			touchDownPos = touchMovePos;

            // 減衰時の回転軸に渡すように取得しておく.
            m_latestSlideAxis = cross;

			// Feeds this frame's angle to the inertia tracker.
			m_slideAngleFlickValue.Update(dotRad);
		}
		else
		{
			m_slideAngleFlickValue.Update(0.0f);
		}
	}


public enum SlideCtrlMode
{
	DEFAULT,		// デフォルト
	VERTICAL,		// 横の移動を禁止し縦移動のみ
	HORIZONTAL,	// 縦の移動を禁止し横移動のみ
}

/// <summary> Slide減衰率 </summary>
private float m_slideAngleAttenuation = 0.9f;
/// <summary> Slide慣性開始の閾値 </summary>
private float m_slideStartThreshold = 1.0f;
/// <summary> スケールに応じたSlide量のカーブ </summary>
[SerializeField]
private AnimationCurve m_slideAngleCurve = new AnimationCurve();
/// <summary> スケールに応じたSlide慣性開始の閾値のカーブ </summary>
[SerializeField]
private AnimationCurve m_slideStartThresholdCurve = new AnimationCurve();



/// <summary> 摩擦無し </summary>
[ContextMenu("SetFrictionless")]
public void SetFrictionless()
{
	// Turns off decay and sets the slide curve to a flat 1, so the spin keeps its speed.
	m_slideAngleAttenuation = 1.0f;
	m_slideAngleCurve = new AnimationCurve();
	m_slideAngleCurve.AddKey(new Keyframe(0.0f, 1.0f));
}

/// <summary>
/// Inertia tracker; Update feeds it angles, and Check and GetUpdateValue start it and read its
/// decaying value.
/// </summary>
FlickValue		m_slideAngleFlickValue         = new FlickValue(0.9f,0.1f,1.0f);


/// <summary>
/// Switches for twist, two-finger elevation and pinch; ResetMultiCtrl turns all three back on.
/// </summary>
public bool enableTouchRot = true;
public bool enableTouchElevation = true;
public bool enableTouchDolly = true;

/// <summary>
/// Touch feedback effect; many paths end its slot 0 when control passes elsewhere.
/// </summary>
public TouchEffect touchEffect = new TouchEffect();


/// <summary>
/// Live base limits that CameraLimiter rewrites and SetupPlanetCameraValue scales.
/// </summary>
private float __CAM_DOLLY_MAX_VALUE = __DEFAULT_CAM_DOLLY_MAX;
private float __CAM_DOLLY_MIN_VALUE = __DEFAULT_CAM_DOLLY_MIN;
private float __EDIT_CAM_DOLLY_MAX_VALUE = __DEFAULT_EDIT_CAM_DOLLY_MIN;

/// <summary>
/// Seconds of holding before PinFall drops a pin.
/// </summary>
private float PIN_HOLD_SEC = 0.5f;
}
