/*
 * Drives a side bar for the earth camera: a five-position slider that sets camera dolly, a cursor
 * knob, a north button that toggles a fixed-north mode, a camera button that opens another scene,
 * and pitch-button handlers that tilt or rotate the camera by drag. SceneMain loads and
 * instantiates the UI, binds touch and slider callbacks, builds the snap table and the
 * slider-to-dolly curve, then loops once per frame. Each pass handles held input, finishes taps
 * and drags, snaps the slider after release and otherwise resyncs the slider from the camera.
 * Slider values pass through an AnimationCurve into a normalized dolly range before reaching
 * earthUI, and CamDollyToSliderValue maps the other way. Flags shared by the event handlers, the
 * loop and LateUpdate, such as isPlay, slider_isPress, bUpdateValue and updatePosition, keep user
 * input and camera sync from fighting over the slider.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System;

public class euiMapScaleBar : euiScene 
{
	/// <summary>
	/// Holds references to the bar's child objects, looked up by fixed hierarchy paths. Touch
	/// handlers are registered only when both the child and the euiMapScaleBar scene are found;
	/// otherwise the components are still cached but without those handlers.
	/// </summary>
	private class CacheEuiMSB : NCache.ObjCache
	{
		public EarthUISprite barSprite{ get; private set; }
		public Transform sliderTrans{ get; private set; }
		public UISlider slider{ get; private set; }
		public UIButtonMessage sliderButtonMessage{ get; private set; }
		public BoxCollider sliderCollider{ get; private set; }
		public Transform cursorTrans{ get; private set; }
		public EarthUISprite cursorSprite{ get; private set; }
		public UIButtonMessage cursorButtonMessage{ get; private set; }
		public BoxCollider cursorCollider{ get; private set; }
		public Transform northTrans{ get; private set; }
		public Transform northChildTrans{ get; private set; }
		public EarthUISprite northSprite{ get; private set; }
		public UIButtonMessage northButtonMessage{ get; private set; }
		public BoxCollider northCollider{ get; private set; }
		public Transform cameraTrans{ get; private set; }
		public BoxCollider cameraCollider{ get; private set; }
		public EarthUILabel cameraLabel{ get; private set; }
		public Transform textFixTrans{ get; private set; }
		public EarthUILabel textFixLabel{ get; private set; }
		public Transform[] sliderScaleTransArr{ get; private set; }

		override protected void FindCache( GameObject go )
		{
			// The scene instance supplies the handler methods. When GetScene returns null the
			// lookups below still run, but no touch event is added.
			euiMapScaleBar scene = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiMapScaleBar>() as euiMapScaleBar;
			//Find
			barSprite = base.FindChildComponent< EarthUISprite >( go , "Offset/Btn_Direct" );
			sliderTrans = go.transform.FindChild( "Offset/Tele_Line/Slider" );
			if( sliderTrans != null && scene != null )
			{
				euiButton.AddTouchEvent( sliderTrans.gameObject , EarthUIButton.Trigger.OnPress , scene.Slider_OnPress );
				sliderButtonMessage = base.FindChildComponent< UIButtonMessage >( go , "Offset/Tele_Line/Slider" );
			}
			slider = base.FindChildComponent< UISlider >( go , "Offset/Tele_Line/Slider" );
			if( slider != null )
			{
				// The slider starts at 1, the far end, which matches the last snap index that
				// GetSnapIndex reports before setup. Its foreground widget is deactivated.
				slider.value = 1f;
				if( slider.foregroundWidget != null )
				{
		            uiUtil.SetActive( slider.foregroundWidget.gameObject , false );
				}
			}
			sliderCollider = base.FindChildComponent< BoxCollider >( go , "Offset/Tele_Line/Slider" );
			
			cursorTrans = go.transform.FindChild( "Offset/Tele_Line/Slider/Telescope" );
			if( cursorTrans != null && scene != null )
			{			
				euiButton.AddTouchEvent( cursorTrans.gameObject , EarthUIButton.Trigger.OnPress , scene.Button_OnPress );
				cursorButtonMessage = base.FindChildComponent< UIButtonMessage >( go , "Offset/Tele_Line/Slider/Telescope" );
			}
			cursorSprite = base.FindChildComponent< EarthUISprite >( go , "Offset/Tele_Line/Slider/Telescope" );
			cursorCollider = base.FindChildComponent< BoxCollider >( go , "Offset/Tele_Line/Slider/Telescope" );
			northTrans = go.transform.FindChild( "Offset/Btn_Direct" );
			if( northTrans != null && scene != null )
			{
				euiButton.AddTouchEvent( northTrans.gameObject , EarthUIButton.Trigger.OnPress , scene.NorthButton_OnClick );
				northButtonMessage = base.FindChildComponent< UIButtonMessage >( go , "Offset/Btn_Direct" );
				northChildTrans = northTrans.FindChild( "Direct_N" );
			}
			northSprite = base.FindChildComponent< EarthUISprite >( go , "Offset/Btn_Direct" );
			northButtonMessage = base.FindChildComponent< UIButtonMessage >( go , "Offset/Btn_Direct" );
			northCollider = base.FindChildComponent< BoxCollider >( go , "Offset/Btn_Direct" );
			cameraTrans = go.transform.FindChild("Offset/Btn_Camera");
			if( cameraTrans != null && scene != null )
			{
				euiButton.AddTouchEvent( cameraTrans.gameObject , EarthUIButton.Trigger.OnPress , scene.TapOpenButton_OnClick );
			}
			cameraCollider = base.FindChildComponent<BoxCollider>( go , "Offset/Btn_Camera" );
			cameraLabel = base.FindChildComponent<EarthUILabel>( go , "Offset/Btn_Camera/Camera_Label" );
			euiLayoutBase.SetLabelMsg( cameraLabel , "SYS_MAPBAR_TEXT_CAMERA" );
			textFixTrans = go.transform.FindChild( "Offset/N_Hold" );
			if( textFixTrans != null )
			{
				textFixLabel = textFixTrans.GetComponent< EarthUILabel >();
			}
			// There is one marker per snap position of a five-step SnapData.
			// GetSliderScaleScreenPos clamps its index into this array, and entries stay null when
			// the slider child or a dot is absent.
			sliderScaleTransArr = new Transform[ 5 ];
			if( sliderTrans != null )
			{
				sliderScaleTransArr[ 0 ] = sliderTrans.FindChild( "Dot_Plus" );
				sliderScaleTransArr[ 1 ] = sliderTrans.FindChild( "Dot1" );
				sliderScaleTransArr[ 2 ] = sliderTrans.FindChild( "Dot2" );
				sliderScaleTransArr[ 3 ] = sliderTrans.FindChild( "Dot3" );
				sliderScaleTransArr[ 4 ] = sliderTrans.FindChild( "Dot_Minus" );
			}
		}
	}
	
	/// <summary>
	/// Divides the range into count evenly spaced snap positions and rounds values to the nearest
	/// one. With count 5, min 0 and max 1, scale is 0.25 and the positions, computed as scale*i
	/// from zero, are 0, 0.25, 0.5, 0.75 and 1. count must be at least 2, since Init divides by
	/// count - 1.
	/// </summary>
	private class SnapData
	{
		public SnapData( int _count , float _min , float _max )
		{
			count = _count;
			min = _min;
			max = _max;
			Init();
		}
		public int count { get; private set; }
		private float min{ get; set; }
		private float max{ get; set; }
		public float scale { get; private set; }
		
		private float[] scaleList;
		public float[] snapPosArr{ get{ return scaleList; } }
		
		/// <summary>
		/// This is the fraction of one step used as the rounding threshold; 0.5 rounds to the
		/// nearest position.
		/// </summary>
		private float snapDistance = 0.5f;
		
		private void Init()
		{
			scale = ( max - min ) / ( count - 1 );
			scaleList = new float[count];
			for( int i = 0 ; i < count ; ++i )
			{
				scaleList[ i ] = scale * i;
			}
		}
		
		public float GetValue( float val )
		{
			return scaleList[ GetIndex( val )];
		}
		
		/// <summary>
		/// Out-of-range indexes are clamped, so callers that step idx by one past either end stay
		/// on the first or last position.
		/// </summary>
		public float GetValueFromIndex( int index )
		{
			index = Mathf.Clamp( index , 0 , count - 1 );
			return scaleList[ index ];
		}
		
		/// <summary>
		/// Returns the first index whose next position is more than half a step above val, which is
		/// the nearest position with ties going down. In the five-step table, 0.3 fails 0.3 &lt;=
		/// 0.125 at index 0 and passes 0.3 &lt;= 0.375 at index 1, so 1 (0.25) is returned. 0.125
		/// returns 0, and anything above 0.875 returns 4. Out-of-range values are clamped first.
		/// </summary>
		public int GetIndex( float val )
		{
			val = Mathf.Clamp( val , min , max );
			int size = scaleList.Length;
			int index = 0;
			for( ; index < size - 1 ; ++index )
			{
				if( val <= (scaleList[index+1] - scale * snapDistance) )
					break;
			}
			return index;
		}
	}
	
	// グリッド画像の情報　
	private struct GridData
	{
		public string spriteName;
		public string msgId;
		
		public GridData( string spriteName , string msgId )
		{
			this.spriteName = spriteName;
			this.msgId = msgId;
		}
	}

	/// <summary>
	/// This is the window in seconds for a tap. A press held longer, or one whose finger moves, is
	/// not a tap, and camera-to-slider sync waits this long after a press or release.
	/// </summary>
	private const float slider_TAP_TIME = 0.5f;
	private float pitchButtonSmoothTime = 0.5f;
	/// <summary>
	/// These are the elevation targets that PitchButton_OnClick cycles through in turn.
	/// </summary>
	private float[] pitchArr = new float[]{
		0.0f , GAMEDEFINE.EARTH_DEFAULT_ELEVATION
	};
	
	/// <summary>
	/// Copied from pitchArr.Length in SceneMain. PitchButton_OnClick takes its index modulo this
	/// value, so that method relies on SceneMain having run first.
	/// </summary>
	private int pitchArrLength;
	private CameraMoveMode cameraMoveMode;
	private CtrlMode ctrlMode;
	
	private CacheEuiMSB cacheEuiMSB = new CacheEuiMSB();
	private nguiObject loader = null;
	/// <summary>
	/// UpdatePos and Slider_OnChange clear this around their own slider writes, so a change event
	/// raised by such a write doesn't move the camera.
	/// </summary>
	private bool bUpdateValue = true;

	/// <summary>
	/// Set by the cursor or slider press handlers and cleared when a drag finishes. Slider_OnChange
	/// and Slider_OnDragFinished ignore events while it is false, and camera-to-slider sync in
	/// SceneMain is skipped while it is true.
	/// </summary>
	private bool isPlay = false;
	
	/// <summary>
	/// Slider_OnChange clears this. SceneMain then sets it back on the next pass instead of
	/// syncing, so one pass of camera-to-slider sync is skipped after each slider change.
	/// </summary>
	private bool updatePosition;
	
	/// <summary>
	/// These bound the slider's range in earthUI's normalized dolly space; SetMode overwrites the
	/// defaults.
	/// </summary>
	private float camDollyMin = 0.00334f;
	private float camDollyMax = 0.55f;
	
	private FirstFrameUpdateType updateSliderFirstFrameType = FirstFrameUpdateType.None;
	private SnapData snap;
	/// <summary>
	/// Maps slider values to normalized dolly values and is built by SetSliderAnimationFrame. keys
	/// mirrors its keyframes for the inverse mapping in CamDollyToSliderValue.
	/// </summary>
	public AnimationCurve curve;
	public Keyframe[] keys;
	private float saveSliderPos;
	private int snapNum = 5;
	/// <summary>
	/// Index into pitchArr of the elevation last chosen by PitchButton_OnClick.
	/// </summary>
	private int pitchButton_BeforeIdx = 0;
	private bool pitchButton_onPress = false;
	/// <summary>
	/// Elevation and rotation are captured at PitchButton_OnPress. Each frame, the drag offset is
	/// added to these rather than accumulated, and the last applied values are kept for the release
	/// handling in SceneMain.
	/// </summary>
	private float pitchButton_pressElevation;
	private float pitchButton_lastUpdateElevation;
	private float pitchButton_pressRot;
	private float pitchButton_lastUpdateAddRot;
	private float slider_tapTime;
	/// <summary>
	/// slider_pressValue is the slider value when Slider_OnPress fired; it restores the slider when
	/// a press stops being a tap and, compared with slider_lastUpdateValue, picks a tap's step
	/// direction. slider_pressSaveValue is the resting value at press time and is the base of that
	/// step.
	/// </summary>
	private float slider_pressValue;
	private float slider_pressSaveValue;
	private float slider_lastUpdateValue;
	private bool slider_isPress = false;
	private bool isSpecialMode = false;
	
	private PointingMng input;
	private earthUI.CameraMode latestMode;
	private PointingMng.InputData latestInputData;

	public bool isWaitCam { get; private set; }

	// デバッグ
	public bool debugSliderCtrlWarpCamera = false;
	
	// 北極点表示のためのグリッド画像
	private GridData[] gridDatas = new GridData[]{
		new GridData( "pitch_grid_top" , "SYS_MAPBAR_TEXT_ELV_VL" ),
		new GridData( "pitch_grid_oblique" , "SYS_MAPBAR_TEXT_ELV_HL" ),
	};

	override public int loadPriority{ get{ return 10; } }
	
	private float camDollyOfs
	{
		get
		{
			return camDollyMax - camDollyMin;
		}
	}
	
	/// <summary>
	/// Raises the slider's drag-finished callback, which SceneMain binds to Slider_OnDragFinished.
	/// That method does nothing unless a press has set isPlay.
	/// </summary>
	public void UIReset()
	{
		cacheEuiMSB.slider.onDragFinished.Invoke();
	}
	#region 視点制御
	/// <summary>
	/// カメラモードを変更する
	/// </summary>
	/// <param name="mode">Mode.</param>
	public void SetMode( earthUI.CameraMode mode )
	{
		// Besides switching earthUI's mode, this sets the slider's dolly bounds and rebuilds its
		// curve for that mode. Other modes leave both unchanged but still update latestMode, which
		// SetCameraDorry checks.
		SingletonMonoBehaviour<earthUI>.instance.SetCameraMode( mode );
		switch( mode )
		{
		case earthUI.CameraMode.EARTH:
			// In EARTH mode the bounds are the normalized positions of two fixed dolly distances
			// within earthUI's CAM_DOLLY_MIN to CAM_DOLLY_MAX range. The three inner curve values
			// are normalized positions within that range scaled by CAM_DOLLY_OFFSET, and the ends
			// are pinned at 0 and 1.
			camDollyMin = CalcSetupDollyValue( 
				SingletonMonoBehaviour<earthUI>.instance.CAM_DOLLY_MIN ,
				SingletonMonoBehaviour<earthUI>.instance.CAM_DOLLY_MAX , 
				140.0f );
			camDollyMax = CalcSetupDollyValue( 
				SingletonMonoBehaviour<earthUI>.instance.CAM_DOLLY_MIN,
				SingletonMonoBehaviour<earthUI>.instance.CAM_DOLLY_MAX , 
				5483.0f );
			//
			float camRawDollyMin = camDollyMin * SingletonMonoBehaviour<earthUI>.instance.CAM_DOLLY_OFFSET;
			float camRawDollyMax = camDollyMax * SingletonMonoBehaviour<earthUI>.instance.CAM_DOLLY_OFFSET;
			SetSliderAnimationFrame( new float[] {
				0.0f,
				CalcSetupDollyValue( 
					camRawDollyMin , 
					camRawDollyMax , 
					493.0f - SingletonMonoBehaviour<earthUI>.instance.CAM_DOLLY_MIN ) ,
				CalcSetupDollyValue( 
					camRawDollyMin , 
					camRawDollyMax , 
					883.0f - SingletonMonoBehaviour<earthUI>.instance.CAM_DOLLY_MIN ) ,
				CalcSetupDollyValue( 
					camRawDollyMin , 
					camRawDollyMax , 
					2345.0f - SingletonMonoBehaviour<earthUI>.instance.CAM_DOLLY_MIN ) , 
				1.0f
			} );
			break;
		case earthUI.CameraMode.HOME:
			BaseMng baseMng =SingletonMonoBehaviour<nguiMng>.instance.GetScene<BaseMng>();
			// Without a BaseMng scene, the HOME slider maps linearly over the whole 0 to 1 dolly
			// range; otherwise BaseMng supplies the bounds and keyframe values.
			if( baseMng == null )
			{
				camDollyMin = 0.0f;
				camDollyMax = 1.0f;
				SetSliderAnimationFrame( new float[] {
					0.0f ,
					0.25f ,
					0.5f ,
					0.75f ,
					1.0f
				} );
			}
			else
			{
				camDollyMin = baseMng.camDollyMin;
				camDollyMax = baseMng.camDollyMax;
				SetSliderAnimationFrame( baseMng.sliderAnimFrame );
			}
			break;
			
		default:
			break;
		}
		latestMode = mode;
	}
	
	/// <summary>
	/// This is an unclamped inverse linear interpolation: min 0, max 100 and cameraDollyZ 25 give
	/// 0.25, and inputs outside the range give results below 0 or above 1.
	/// </summary>
	private float CalcSetupDollyValue( float dollyMin , float dollyMax , float cameraDollyZ )
	{
		return ( cameraDollyZ - dollyMin ) / ( dollyMax - dollyMin );
	}
	
	#endregion
	#region 座標に必要な値
	/// <summary>
	/// カーソルのスクリーン上での座標を取得します。
	/// </summary>
	/// <returns>The cursor screen position.</returns>
	public Vector2 GetCursorScreenPos()
	{
		return uiUtil.GetScreenPos( cacheEuiMSB.cursorTrans );
	}
	
	/// <summary>
	/// スライダーの目盛りの画面座標を取得
	/// </summary>
	/// <returns>The slider scale screen position.</returns>
	/// <param name="scaleIdx">Scale index.</param>
	public Vector2 GetSliderScaleScreenPos( int scaleIdx )
	{
		// The index is clamped so any value maps to an existing marker, from Dot_Plus at 0 to
		// Dot_Minus at 4.
		scaleIdx = Mathf.Clamp( scaleIdx , 0 , cacheEuiMSB.sliderScaleTransArr.Length - 1 );
		return uiUtil.GetScreenPos(cacheEuiMSB.sliderScaleTransArr[scaleIdx]);
	}

	/// <summary>
	/// 目盛りIndexの取得
	/// </summary>
	/// <returns>The slider scale index.</returns>
	public int GetSliderScaleIdx()
	{
		if( cacheEuiMSB.slider != null )
		{	
			return GetSnapIndex( cacheEuiMSB.slider.value );
		}
		return 0;
	}
	
	/// <summary>
	/// 目盛りIndexの取得
	/// </summary>
	/// <param name="f">F.</param>
	public int GetSnapIndex( float f )
	{
		// Before setup finishes snap is null, so the last index is reported, which matches the
		// slider's initial value of 1.
		if( !isInit ) return 4;
		return snap.GetIndex( f );
	}
	
	/// <summary>
	/// 渡されたインデックスの地点を返す
	/// </summary>
	/// <returns>The index value.</returns>
	/// <param name="idx">Index.</param>
	public float GetIdxValue( int idx )
	{
		// Likewise 1 is returned before setup, which is the value of the last snap position.
		if( !isInit ) return 1.0f;
		return snap.GetValueFromIndex(idx);
	}
	#endregion
	
	override protected void FinalizeScene()
	{
		// Releases the loaded UI and the grid sprites that LoadPitchGridSprite requested.
		if( loader != null )
		{
			loader.Unload();
			loader = null;
		}
		
		UnloadPitchGridSprite();
	}
	
	/// <summary>
	/// Sets up the bar once, then runs for the life of the scene, yielding until the end of each
	/// frame. isInit stays false until both the snap table and the curve exist, and
	/// CamDollyToSliderValue, GetSnapIndex and GetIdxValue rely on that flag.
	/// </summary>
	override protected IEnumerator SceneMain()
	{
		isInit = false;
		
		pitchArrLength = pitchArr.Length;
		
		this.m_isPlay = false;
		
		if( loader == null )
		{
			loader = LoadObject( "Side_UI2" );
		}
		if( !loader.isLoaded )
		{
			yield return WaitLoadObject( loader );
		}
		if( loader.isError ) EndScene();
		
		// The UI is instantiated only when the loader has no instance yet. That is also the only
		// path that creates snap, builds the curve and sets isInit.
		if( loader.gameObject == null )
		{
			GameObject go = loader.Instantiate( gameObject );
			go.transform.localScale *= euiLayoutBase.screenScale;
			
			// The UI is scaled for the screen and placed at half the screen width from the
			// parent's origin.
			go.transform.localPosition = new Vector3( euiLayoutBase.screenWidth / 2f , 0 );
			cacheEuiMSB.Initialize( go );
			if( cacheEuiMSB.textFixTrans != null )
			{
				cacheEuiMSB.textFixTrans.gameObject.SetActive( false );
			}
			if( cacheEuiMSB.textFixLabel != null )
			{
				cacheEuiMSB.textFixLabel.text = SingletonMonoBehaviour< msgMng >.instance.GetMsg( "SYS_MAPBAR_TEXT_FIX" );
			}
			// The slider callbacks and SetMode read cacheEuiMSB, so Initialize runs before them.
			// snap and the curve are both in place before isInit becomes true.
			EventDelegate ed = new EventDelegate( Slider_OnChange );
			cacheEuiMSB.slider.onChange.Add( ed );
			cacheEuiMSB.slider.onDragFinished = Slider_OnDragFinished;

			snap = new SnapData( snapNum , 0.0f , 1.0f );
			SetMode( earthUI.CameraMode.EARTH );
			UpdateVisible();

			isInit = true;
		}
		// グリッド画像の読込
		yield return StartCoroutine( LoadPitchGridSprite() );
		
		// Pointer input comes from this scene's own PointingMng. It is queried only while a press
		// is held and again after the press ends.
		input = gameObject.AddComponent< PointingMng >();
		input.Initialize( 0.02f );
		bool beforeCheckInput = false;
		
		// Each pass handles, in order, held input, the frames just after input ends, the
		// post-release slider state machine and the north indicator's rotation.
		while( true )
		{
			// スライダーつまみのパッドを押し続けている
			if( slider_isPress || pitchButton_onPress )
			{
				this.latestInputData = input.Get();
				// タッチを行ったとき
				if( latestInputData.fingers.Length > 0 )
				{
					PointingMng.InputFinger finger = latestInputData.fingers[ 0 ];
					// つまみタッチ中、ソフトウェアキーボードとかが出たりして入力を奪われたときはスライダーの値を戻すようにする
					if( slider_isPress )
					{
						// タップ中にDragなどが発生したとき、タップとして判定しない
						// 現在は不要な機能ではあるが残しておく
						bool isTimeOver = Time.realtimeSinceStartup - slider_tapTime >= slider_TAP_TIME;
						// A press held past the tap window or dragged is no longer a tap. The
						// slider is put back to its value at press time, and slider_isPress is
						// cleared so LateUpdate stops pinning it.
						if( isTimeOver || finger.moveState != PointingMng.MoveStatus.Stay )
						{
							slider_isPress = false;
							
							if( cacheEuiMSB != null )
								cacheEuiMSB.slider.value = slider_pressValue;
						}
					}

					if( pitchButton_onPress )
					{
						// Offsets are measured from where the finger went down, so each frame
						// recomputes the total change from the values captured at press instead of
						// accumulating.
						Vector2 offset = finger.pos - finger.downPos;
						float addElevation = 0.0f;
						float addRot = 0.0f;
						
						switch( cameraMoveMode )
						{
						// The axis is chosen once, on the first frame the finger moves, from the
						// larger component of the offset. It is kept until the next
						// PitchButton_OnPress.
						case CameraMoveMode.None:
							if( finger.moveState != PointingMng.MoveStatus.Stay )
							{
								if( Mathf.Abs( offset.x ) > Mathf.Abs( offset.y ) )
								{
									cameraMoveMode = CameraMoveMode.Horizontal;
								}
								else
								{
									cameraMoveMode = CameraMoveMode.Vertical;
								}
							}
							break;
						case CameraMoveMode.Horizontal:
							// Rotation scales with horizontal travel as a share of screen width,
							// capped at half the width for 120 degrees. A drag of a quarter width
							// gives 60, and the sign is opposite the drag direction.
							float per = 0.5f;
							float maxAngle = 120.0f;
							float temp = Mathf.Min( Mathf.Abs( offset.x ) / uiUtil.screenWidth , per ) / per * maxAngle;
							addRot = offset.x >= 0.0f ? -temp : temp;
							break;
						case CameraMoveMode.Vertical:
							// Elevation uses a tenth of screen height as the cap for 70 degrees. A
							// drag of 5% of the height gives 35, again with the sign opposite the
							// offset.
							float per2 = 0.1f;
							float maxAngle2 = 70.0f;
							temp = Mathf.Min( Mathf.Abs( offset.y ) / uiUtil.screenHeight , per2 ) / per2 * maxAngle2;
							addElevation = offset.y >= 0.0f ? -temp : temp;
							break;
						default:
							break;
						}

						pitchButton_lastUpdateElevation = pitchButton_pressElevation + addElevation;
						pitchButton_lastUpdateAddRot = addRot;
						SetCameraAngle(
							pitchButton_lastUpdateElevation,
							pitchButton_pressRot + addRot,
							pitchButtonSmoothTime
						);
					}
					
					beforeCheckInput = true;
				}
			}
			else
			{
				// 入力動作が終わったとき
				if( beforeCheckInput )
				{
					// Runs on the frames after a press ends. If no finger is reported yet,
					// beforeCheckInput stays true and this is retried on the next pass; ctrlMode
					// and the input are reset only once a finger record is read.
					this.latestInputData = input.Get();
					
					if( latestInputData.fingers.Length > 0 )
					{
						switch( ctrlMode )
						{
						case CtrlMode.Dorry:
							if( !CheckSliderTap() )
								break;
							// つまみタッチ終了時、既に値の変化を検出している
							// 離した位置に渡された値ではちらつきがあるので値を渡す
							int idx = snap.GetIndex( slider_pressSaveValue );
							// A tap steps exactly one snap from the resting value saved at press
							// time, in the direction of the press value relative to the last held
							// value. For example, resting at 0.5 gives index 2; a press value of
							// 0.7 against 0.5 steps up to index 3, and the slider moves to 0.75.
							// GetValueFromIndex clamps at both ends.
							if( slider_pressValue <= slider_lastUpdateValue ){
								idx-= 1;
							}else{
								idx+= 1;
							}
							cacheEuiMSB.slider.value = snap.GetValueFromIndex( idx );
							SetSnapIndex( idx );
							break;
						case CtrlMode.Rotation:
							if( pitchButton_isClick ) break;//クリックの場合は呼び出し済みなのでスキップ
							// 回転
							float ADDROT_MAX = 90.0f;
							// rotをフリック開始時から考慮する
							// 終わり際だけのフリカじゃないとこの値の計算がおかしくなる。
							float tempRot = pitchButton_lastUpdateAddRot;
							float nowCamRot = SingletonMonoBehaviour<earthUI>.instance.getCameraPos().z;//Cameraの回転値
							//一周した！
							// 上にスワイプで160->120に回したとき→360-上にスワイプで90回したときの値
							// 下にスワイプで200->240に回したとき→下にスワイプで40回したときの値
							if( pitchButton_pressRot < ADDROT_MAX && nowCamRot > 360.0f - ADDROT_MAX )
							{
								tempRot = 360.0f + ( pitchButton_pressRot + tempRot );
							}
							else if( pitchButton_pressRot > 360.0f - ADDROT_MAX && nowCamRot < ADDROT_MAX )
							{
								tempRot = tempRot + ( pitchButton_pressRot - 360.0f );
							}
							else
							{
								tempRot = pitchButton_pressRot + pitchButton_lastUpdateAddRot;
							}
							// Elevation and rotation are both set halfway between the camera's
							// present values and the last drag targets.
							SetCameraAngle(
								( SingletonMonoBehaviour<earthUI>.instance.getElevation() + pitchButton_lastUpdateElevation ) / 2 ,
								( SingletonMonoBehaviour<earthUI>.instance.getCameraPos().z + tempRot ) / 2 ,//Camera角度とCamera角度+ドラッグの角度の中央あたりを向いている
								pitchButtonSmoothTime
							);
							break;
						}
						pitchButton_isClick = false;
						beforeCheckInput = false;
						// Resetting ctrlMode together with beforeCheckInput means this block acts
						// once per release.
						ctrlMode = CtrlMode.None;
						input.Flush();
					}
				}
				else
				{
					// While nothing is held, this keeps recording the slider's resting value.
					// LateUpdate and Slider_OnChange pin the slider to it during a press, and
					// Slider_OnPress saves it as the tap's base.
					slider_lastUpdateValue = cacheEuiMSB.slider.value;
				}
				
			}
			// m_isPlay, set by UpdateCtrlTime, is cleared on the following pass.
			if( m_isPlay )
			{
				m_isPlay = false;
			}
			// After a release (Snap), the slider is snapped one pass later (SnapImpl). After a
			// press (Normal), one pass is skipped. Otherwise (None), the slider is resynced from
			// the camera.
			switch( updateSliderFirstFrameType )
			{
			case FirstFrameUpdateType.Snap:
				updateSliderFirstFrameType = FirstFrameUpdateType.SnapImpl;
				break;
			case FirstFrameUpdateType.SnapImpl:
				updateSliderFirstFrameType = FirstFrameUpdateType.None;
				if( cacheEuiMSB != null )
				{
					// この部分でスライダーを目盛りで合わさせている
					cacheEuiMSB.slider.value = snap.GetValue(cacheEuiMSB.slider.value) ;
					// The camera eases to the curve value of the snapped position.
					SetCameraDorry( curve.Evaluate(cacheEuiMSB.slider.value) , true );
				}
				break;
			case FirstFrameUpdateType.Normal:
				updateSliderFirstFrameType = FirstFrameUpdateType.None;
				break;
			case FirstFrameUpdateType.None:
				// Sync is skipped while a release's camera move is pending (isWaitCam), while a
				// press is active, and within the tap window after a press or release.
				if( updatePosition )
				{	
					// 再生中 or 振動中 or (内部的に)カメラ移動中 or タップ中の時はスライダーの値を合わせたくないのでreturn
					if( m_isPlay || isPlay || isWaitCam
						|| Time.realtimeSinceStartup - slider_tapTime < slider_TAP_TIME )
						break;

					//強制同期
					ForceUpdateSlider();
				}
				else{
					updatePosition = true;
				}
				break;
			}

			// グリッド画像の角度更新
			if(
				cacheEuiMSB != null &&
				cacheEuiMSB.northSprite != null &&
				cacheEuiMSB.northChildTrans != null
			){
				Vector3 euler = cacheEuiMSB.northSprite.transform.localEulerAngles;
				Vector3 euler2 = cacheEuiMSB.northChildTrans.localEulerAngles;

				// グリッド画像の親である背景UIにはカメラの向いている角度，
				// その子である文字面は逆ベクトルで補正して正規表記させる
				euler.z = SingletonMonoBehaviour<earthUI>.instance.GetCameraLookDirection();
				euler2.z = -euler.z;

				cacheEuiMSB.northSprite.transform.localEulerAngles = euler;
				cacheEuiMSB.northChildTrans.localEulerAngles = euler2;
			}

			yield return new WaitForEndOfFrame();
		}
	}

	private void LateUpdate()
	{
		// UIProgressBarの数値に値が入るフレームの前の時間に制御しないと
		// スライダーが動いてしまうのを値入る前に跳ね返さないとOnChangeが発火してしまう
		if( slider_isPress )
		{
			// スライダーがタッチされているとき、値が書き換わらないようにする
			// 差し戻すとき、OnValueChangeが発火しないように，
			// bUpdateValueで従来どおり何もしないように制御する
			cacheEuiMSB.slider.value = slider_lastUpdateValue;
		}
	}

	// スライダーがタップされたかどうか
	private bool CheckSliderTap()
	{
		// Returns true only when the latest input has a first finger that stayed still and the
		// time since slider_tapTime is under the tap window. It returns false when there is no
		// input data or finger.
		if( latestInputData != null && latestInputData.fingers != null && latestInputData.fingers.Length > 0 )
		{
			PointingMng.InputFinger finger = latestInputData.fingers[ 0 ];
			if( finger != null )
			{
				return !( Time.realtimeSinceStartup - slider_tapTime >= slider_TAP_TIME || finger.moveState != PointingMng.MoveStatus.Stay );
			}
		}
		return false;
	}
	
#region カメラ
	/// <summary>
	/// 強制的にスライダーの位置をカメラの位置から算出する
	/// </summary>
	public void ForceUpdateSlider()
	{
		// Reads earthUI's current normalized dolly and moves the slider there through UpdatePos,
		// without driving the camera. Outside EARTH mode the conversion is still computed, but the
		// slider is left alone.
		float f = CamDollyToSliderValue( SingletonMonoBehaviour< earthUI >.instance.nowCameraDolly01 );
		if( SingletonMonoBehaviour< earthUI >.instance.cameraMode == earthUI.CameraMode.EARTH )
		{
			UpdatePos( f );
		}
	}
	
	/// <summary>
	/// カメラが停止したか
	/// </summary>
	public void OnStayCamera()
	{
		// Clearing isWaitCam lets SceneMain resume camera-to-slider sync.
		isWaitCam = false;
	}
	
	/// <summary>
	/// 地球写真コマンド終了時に呼び出すための関数
	/// </summary>
	public void OnCloseTopCamera()
	{
		SetOpenButton( true );
	}
	
	private void TapOpenButton_OnClick( GameObject obj )
	{
		// The camera button is hidden while the top-camera scene is shown, and OnCloseTopCamera
		// shows it again.
		SetOpenButton( false );

	    euiTopCamera gui = SingletonMonoBehaviour<nguiMng>.instance.StartMissingScene<euiTopCamera>( -1 );
	    if( gui != null ) gui.Disp();
		
		euiObjInfo objInfo = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiObjInfo>();
		if( objInfo != null ) objInfo.DispOff();
	}

    public void SetOpenButton(bool enable)
    {
		cacheEuiMSB.cameraTrans.gameObject.SetActive( enable );
    }
	
	/// <summary>
	/// スライダー自体の判定をオンオフするメソッド。
	/// </summary>
	/// <param name="enable">If set to <c>true</c> enable.</param>
	public void SetSliderEnable( bool enable )
	{
		if( cacheEuiMSB != null )
		{
			if( cacheEuiMSB.sliderCollider != null )
				cacheEuiMSB.sliderCollider.enabled = enable;
			if( cacheEuiMSB.cursorCollider )
				cacheEuiMSB.cursorCollider.enabled = enable;
		}
	}
	
	/// <summary>
	/// EarthMode時の設定 つまみ以外は制御できない
	/// </summary>
	public void SetOnlyCursorEnable()
	{
		// Only the cursor collider stays on; the slider, north and camera colliders are switched
		// off.
		bool enable = true;
		if( cacheEuiMSB != null )
		{
			cacheEuiMSB.sliderCollider.enabled = !enable;
			cacheEuiMSB.cursorCollider.enabled = enable;
			cacheEuiMSB.northCollider.enabled = !enable;
			cacheEuiMSB.cameraCollider.enabled = !enable;		
		}
	}
	
	public void UpdatePos( float distance01 )
	{
		// bUpdateValue is false during the write so that Slider_OnChange, if the assignment raises
		// it, does not send this value back to the camera.
		bUpdateValue = false;
	
		if( cacheEuiMSB != null )
		{
			cacheEuiMSB.slider.value = distance01;
		}
		
		bUpdateValue = true;
	}

	/// <summary>
	/// スライダーの値を取得.見えていないときは1
	/// </summary>
	public float GetSliderValue()
	{
		// Returns 1, the far end, when the slider isn't cached.
		if( cacheEuiMSB != null && cacheEuiMSB.slider != null )
		{
			return cacheEuiMSB.slider.value;
		}
		return 1;
	}
	
	public float CamRawDollyToSliderValue( float f ){
		// Converts a raw earthUI dolly value to its normalized form first, then to a slider value.
		return CamDollyToSliderValue( SingletonMonoBehaviour< earthUI >.instance.CameraDollyTo01( f ) );
	}
	/// <summary>
	/// カメラの引きの値をスライダーの値に変換する
	/// カメラのCAM_DOLLY_OFFSET係数はかけず
	/// min0max1の値だから
	/// </summary>
	/// <returns>The dolly to slider value.</returns>
	/// <param name="f">F.</param>
	public float CamDollyToSliderValue( float f )
	{
		if( !isInit )
		{
			return 1;
		}

		// The value is clamped to the slider's dolly bounds and rescaled to 0 to 1, which is the
		// inverse of SliderValueToCamDorry.
		f = Mathf.Clamp( f , camDollyMin , camDollyMax );
		
		// あくまでもスライダーはCamDollyMinからCamDollyMaxで
		// 0から1の値にしているので、カメラデータの値を変換する。
		f = ( f - camDollyMin ) / ( camDollyMax - camDollyMin );
		
		float calData = 0.0f;
		float cacheFrameValue = 0.0f;
		float scaleSize = 0.0f;
		float Size = keys.Length;
		int i = 1;
		// Inverts the curve piecewise. It finds the first keyframe whose value exceeds f, then
		// places f proportionally within that snap interval. With keyframe values 0, 0.25, 0.5,
		// 0.75 and 1, f = 0.6 stops at i = 3 with calData 0.1 over a span of 0.25, giving 0.5 +
		// 0.25 * 0.4 = 0.6. When f reaches the last value, the loop ends with i = keys.Length and
		// calData 0, returning the last snap position. Keyframe values must rise, and keys may not
		// outnumber the snap positions.
		for( ; i < Size ; ++ i )
		{
			scaleSize = keys[i-1].value;
			cacheFrameValue = keys[i].value;
			
			if( f < keys[i].value )
			{
				calData = f - scaleSize;
				break;
			}
		}
		f = snap.snapPosArr[i-1];
		float snapValue = cacheFrameValue - scaleSize;
		f += snap.scale * ( calData / snapValue );
		
		return f;
	}

	/// <summary>
	/// Camの引きに応じてスライダーの値を返す(スナップ有り)
	/// 2つの引数を比べてギョーン動く方向に長くする
	/// </summary>
	public float CamRawDollyToSliderValueDirectionSnap( float f_befor , float f_after )
	{
		return CamDollyToSliderValueDirectionSnap(
			SingletonMonoBehaviour< earthUI >.instance.CameraDollyTo01( f_befor ),
			SingletonMonoBehaviour< earthUI >.instance.CameraDollyTo01( f_after )
		);
	}

	/// <summary>
	/// Camの引きに応じてスライダーの値を返す(スナップ有り)
	/// 2つの引数を比べてギョーン動く方向に長くする
	/// </summary>
	public float CamDollyToSliderValueDirectionSnap( float f_befor , float f_after )
	{
		// Rounds f_after to a snap position in the direction of travel rather than to the nearest
		// one. Going from 0.3 to 0.55, the nearest index is 2 (0.5), which lies below 0.55, so
		// index 3 (0.75) is used. Equal arguments keep the nearest index. The chosen position is
		// written to the slider, and the camera eases to it through SetSnapIndex.
		int idx = snap.GetIndex( f_after );
		if( f_befor < f_after )
		{
			if( snap.GetValueFromIndex( idx ) < f_after )
				idx+= 1;
		}else if( f_befor > f_after ){
			if( snap.GetValueFromIndex( idx ) > f_after )
				idx-= 1;
		}
		
		float f = snap.GetValueFromIndex( idx );
		if( cacheEuiMSB != null )
		{
			cacheEuiMSB.slider.value = f;
		}
		SetSnapIndex( idx );
		
		return f;
	}

	/// <summary>
	/// スライダーの値をカメラに渡して演算できるように換算
	/// </summary>
	/// <returns>The value to dorry.</returns>
	/// <param name="f">F.</param>
	public float SliderValueToCamDorry( float f )
	{
		// Maps slider space 0 to 1 linearly into the dolly bounds; inputs outside 0 to 1
		// extrapolate. With bounds 0.1 and 0.5, an input of 0.5 gives 0.3.
		return camDollyMin + f * ( camDollyMax - camDollyMin );
	}
	
	//カメラ制御
	private void SetCameraDorry( float distance01 , bool easing )
	{
		// 下の二行はイージングをなくす都合上追加
        SingletonMonoBehaviour<earthUI>.instance.setTarget_Self();
        // Without easing, the dolly is set at once. The target distance is set either way.
        if (!easing)
        {
            // Easingなしでセットする
            SingletonMonoBehaviour<earthUI>.instance.SetCameraDolly01(SliderValueToCamDorry(distance01));
        }
		SingletonMonoBehaviour< earthUI >.instance.setTarget_Distance( SingletonMonoBehaviour< earthUI >.instance.CameraDollyToDistance( SliderValueToCamDorry(distance01 ) ) );
		
		// In EARTH mode, reaching the far end also turns the camera north, and the elevation
		// target uses both the dolly value and the slider value. Other modes use the dolly value
		// alone.
		if( latestMode == earthUI.CameraMode.EARTH )
		{
			// 引いたらもとの方角に向くように
			if( distance01 >= 1 )TurnAroundToNorth( false , false );
			SingletonMonoBehaviour< earthUI >.instance.setTarget_Elevation( 
				SingletonMonoBehaviour< earthUI >.instance.GetShouldCameraElevation( SliderValueToCamDorry(distance01) , distance01 ) );			
		}
		else{
			SingletonMonoBehaviour< earthUI >.instance.setTarget_Elevation( 
				SingletonMonoBehaviour< earthUI >.instance.GetShouldCameraElevation( SliderValueToCamDorry(distance01) ) );
		}
		// The start call is chosen by the tracking state: follow with no target when nothing is
		// tracked, otherwise ForceStartTarget_NoChange.
		if( SingletonMonoBehaviour<earthUI>.instance.trackingState.Is(earthUI.CameraTrackingState.CameraTrackingMode.NONE ) )
		{
			SingletonMonoBehaviour<earthUI>.instance.ForceStartTarget_Follow(null);
		}else{
			SingletonMonoBehaviour<earthUI>.instance.ForceStartTarget_NoChange();
		}
		//ズームアップのときは寄り目の補正を行う
		SingletonMonoBehaviour<earthUI>.instance.trackingState.SetCamRotSmoothTime(0.1f);
	}
	
	/// <summary>
	/// カメラの視点に関する値を一つだけ指定する
	/// </summary>
	/// <param name="elevation">Elevation.</param>
	/// <param name="smoothTime">Smooth time.</param>
	private void SetCameraAngle( float elevation , float smoothTime )
	{
		// Keeps the camera's current rotation, the z of getCameraPos, and changes only the
		// elevation.
		SetCameraAngle( elevation , SingletonMonoBehaviour<earthUI>.instance.getCameraPos().z , smoothTime );
	}
	
	
	/// <summary>
	/// カメラの視点を制御
	/// </summary>
	/// <param name="elevation">Elevation.</param>
	/// <param name="rot">Rot.</param>
	private void SetCameraAngle( float elevation , float rot , float smoothTime )
	{
		// Targets the camera itself and restarts follow before setting elevation and rotation.
		// smoothTime sets how fast the rotation eases.
		SingletonMonoBehaviour<earthUI>.instance.setTarget_Self();
		SingletonMonoBehaviour<earthUI>.instance.ForceStartTarget_Follow(null);
		
		SingletonMonoBehaviour<earthUI>.instance.setTarget_Elevation( elevation );
		SingletonMonoBehaviour<earthUI>.instance.setTarget_Rot( rot );
		//ズームアップのときは寄り目の補正を行う
		SingletonMonoBehaviour<earthUI>.instance.trackingState.SetCamRotSmoothTime( smoothTime );
	}

	/// <summary>
	/// スライダーの引数に応じたフレームの計算を行って
	/// カメラに渡すのを一括してやる
	/// </summary>
	/// <returns>The curve dorry value.</returns>
	/// <param name="f">F.</param>
	public float SliderValueToCurveDorryValue( float f )
	{
		// Without a curve, the slider value maps linearly.
		if( curve != null )
		{
			return SliderValueToCamDorry( curve.Evaluate(f) );
		}
		return SliderValueToCamDorry( f );
	}
	
	/// <summary>
	/// Sets the snap index.
	/// </summary>
	/// <param name="index">Index.</param>
	public void SetSnapIndex( int index )
	{
		// Moves the camera, with easing, to the curve value of the snap position; the slider
		// itself is not moved.
		SetCameraDorry( curve.Evaluate( snap.GetValueFromIndex( index ) ) , true );
	}
#endregion

	//デコード、エンコードしたあとの演出用のPreFade
	public void PreFadeProcess()
	{
		bool enable = false;
	
		// Switches off every cached collider. PreHomeSceneProcess turns only the slider and cursor
		// back on.
		if( cacheEuiMSB == null )
		{
			return;
		}		
		
		cacheEuiMSB.sliderCollider.enabled = enable;
		cacheEuiMSB.cursorCollider.enabled = enable;
		cacheEuiMSB.northCollider.enabled = enable;
		cacheEuiMSB.cameraCollider.enabled = enable;		
	}

	public void PreHomeSceneProcess()
	{
		bool enable = true;
		
		if( cacheEuiMSB == null )
		{
			return;
		}
		
		cacheEuiMSB.sliderCollider.enabled = enable;
		cacheEuiMSB.cursorCollider.enabled = enable;
	}
	
	private void UpdateCtrlTime()
	{
		// isWaitCam stays true, pausing camera-to-slider sync in SceneMain, until OnStayCamera,
		// OnFallThroughPress, TurnAroundToNorth or PitchButton_OnClick clears it.
		this.m_isPlay = true;
		this.isWaitCam = true;
	}
	
	/// <summary>
	/// スライダーのアニメーションカーブを作成する
	/// </summary>
	/// <param name="frameValue">Frame value.</param>
	public void SetSliderAnimationFrame( float[] frameValue )
	{
		// Builds one key per value at evenly spaced times i / (n - 1); with n = 5, the key times
		// 0, 0.25, 0.5, 0.75 and 1 fall on the snap positions. Each key's in and out tangents
		// equal the slopes of the adjoining segments, so the curve runs straight between keys. For
		// example, values 0 and 0.2 at times 0 and 0.25 give a slope of 0.8. The first in-tangent
		// and the last out-tangent are 0, and at least two values are needed because n - 1 is a
		// divisor.
		int frameNum = frameValue.Length;
		Keyframe[] keys = new Keyframe[ frameNum ];
		for( int i = 0; i < frameNum; ++i )
		{
			keys[ i ] = new Keyframe(
				i * ( 1.0f / ( frameNum - 1 ) ) ,
				frameValue[ i ]
			);
		}
		{
			Vector2 before = new Vector2();
			Vector2 target = new Vector2();
			Vector2 next = new Vector2();
			for( int i = 0 ; i < frameNum ; ++ i )
			{
				bool existBefor = i > 0;
				bool existneXt = i < frameNum - 1;
				
				float xBefore = 0.0f;
				float xNext = 0.0f;
				
				if( existBefor )
				{
					before.x = keys[ i - 1 ].time;
					before.y = keys[ i - 1 ].value;
					target.x = keys[ i ].time;
					target.y = keys[ i ].value;
					next = target - before;
					xBefore = next.y / next.x;
				}
				
				if( existneXt )
				{
					before.x = keys[ i ].time;
					before.y = keys[ i ].value;
					target.x = keys[ i + 1 ].time;
					target.y = keys[ i + 1 ].value;
					next = target - before;
					xNext = next.y / next.x;
				}
				
				keys[ i ].inTangent = xBefore;
				keys[ i ].outTangent = xNext;
			}
		}
		this.curve = new AnimationCurve( keys );
		// keys is kept for CamDollyToSliderValue, which reads key values directly.
		this.keys = this.curve.keys;
	}
	
	public bool IsSpecialMode()
	{
		return this.isSpecialMode;
	}
	
	public void SetSpecialMode( bool enable )
	{
		this.isSpecialMode = enable;
		// Special mode shows the fixed-north label. Button_OnPress and Slider_OnPress turn it off
		// once the camera no longer faces north.
		if( cacheEuiMSB != null && cacheEuiMSB.textFixTrans != null )
		{
			cacheEuiMSB.textFixTrans.gameObject.SetActive( enable );
		}
	}
	
	override public void OnFallThroughPress( bool isDown )
	{
		// Any pass-through press ends the wait, so slider sync can resume.
		isWaitCam = false;
	}

	override protected void SetVisible( bool visible )
	{
		// The active state is reapplied to the loaded UI only on a real change.
		if( m_visible != visible )
		{
			m_visible = visible;
			UpdateVisible();
		}
	}
	
	private void UpdateVisible()
	{
		if( loader != null && loader.transform != null )
	    {
			uiUtil.SetActive( loader.transform , m_visible );
	    }
	}
	
	override public bool IsActive()
	{
		return uiUtil.IsActive( loader );
	}
	
	private void Pri_OnTapUI()
	{	
		// Each button handler calls this so that a touch on the bar stops an ongoing slide flick
		// of the earth.
		SingletonMonoBehaviour<earthUI>.instance.StopSlideFlick();
	}

	#region スライダーのアクション
	
	/// <summary>
	/// スライダーの数値がかわったとき
	/// </summary>
	public void Slider_OnChange()
	{
		// Changes are ignored until a press handler sets isPlay, so slider writes made outside a
		// press never move the camera from here.
		if ( !isPlay ) {
			return;
		}
		if( cacheEuiMSB == null )
		{
			return;
		}
		
		updatePosition = false;
		// カーブを描くような変化に補正
		saveSliderPos = curve.Evaluate( cacheEuiMSB.slider.value );

		// スライダーの数値が変わったが，それはタッチ中ではないとき，
        // カメラをスライダーの示す数値から定める
		if ( isPlay )
		{
			// With no press held, or past the tap window, the change counts as a drag. The camera
			// then follows the curve value unless bUpdateValue is false, and the debug flag makes
			// it jump without easing.
			if( !slider_isPress || 
				Time.realtimeSinceStartup - slider_tapTime >= slider_TAP_TIME )
			{
				if( bUpdateValue )
				{
					if( debugSliderCtrlWarpCamera)
					{
						SetCameraDorry( saveSliderPos , false  );
					}else{
						SetCameraDorry( saveSliderPos , true );
					}
				}
				return;
			}
		}
		
		// タップ中にスライダーの値を変これたり書き換わらないようにする
		if( slider_isPress )
		{
			// Within the tap window the slider is held at its resting value; SceneMain applies the
			// tap's single step after release.
			bUpdateValue = false;
			// タッチ中はスライダーが動いたと解釈 スライダーがジャーって動くのを制御する
			cacheEuiMSB.slider.value = slider_lastUpdateValue;
			bUpdateValue = true;
		}
	}
	/// <summary>
	/// スライダーのうえに指をおいて離したとき
	/// </summary>
	public void Slider_OnDragFinished()
	{
		if ( !isPlay ) {
			return;
		}
		if( cacheEuiMSB == null )
		{
			return;
		}
		
		// Ending the press here and scheduling Snap makes SceneMain snap the slider two passes
		// later. Resetting slider_tapTime and setting isWaitCam keep resync off while the camera
		// settles.
		isPlay = false;
				
		saveSliderPos = curve.Evaluate( cacheEuiMSB.slider.value );
				
		slider_isPress = false;
				
		// スナップ動作にするか指定してやらないといけない
		updateSliderFirstFrameType = FirstFrameUpdateType.Snap;
		
		// The tap is judged before slider_tapTime is reset, so the window still counts from the
		// press.
		if( CheckSliderTap() )
			SingletonMonoBehaviour< SoundMng >.instance.PlaySE( "MAP_BAR_SLIDER_TAP" , -1 , -1 );
		
		UpdateCtrlTime();
	
		slider_tapTime = Time.realtimeSinceStartup;
		
		SingletonMonoBehaviour< earthUI >.instance.trackingState.SetCamSmoothFactor( 100.0f );
		SingletonMonoBehaviour< ScenarioMng >.instance.CallTrigger( Scenario.TRIGGER_TYPE.UI_TAP , "MAPSCALEBAR_SLIDER" , null );
	}
#endregion
	
	//ボタンのイベント
	public void Button_OnPress( GameObject obj )
	{
		// Any touch on the cursor leaves special mode when the camera isn't facing north. A second
		// press while isPlay is set is ignored.
		if( SingletonMonoBehaviour< earthUI >.instance.IsNotDirNorth() )
		{
			SetSpecialMode( false );
		}
		
		if( this.isPlay ) { return; }
		isPlay = true;
		Pri_OnTapUI();
	}
	
	public void Slider_OnPress( GameObject obj )
	{
		if( SingletonMonoBehaviour< earthUI >.instance.IsNotDirNorth() )
		{
			SetSpecialMode( false );
		}
		
		if( this.isPlay ) { return; }
		if( cacheEuiMSB == null )
		{
			return;
		}
		isPlay = true;
		
		
		// タッチ中はスライダーの値を保持しつづける
		// 再生開始時のスライダーの位置を保存
		updateSliderFirstFrameType = FirstFrameUpdateType.Normal;

		// Records the press start for the tap window, plus the live and resting slider values used
		// to undo drags and to compute a tap's step.
		slider_tapTime = Time.realtimeSinceStartup;
		slider_isPress = true;
		slider_pressValue = cacheEuiMSB.slider.value;
		slider_pressSaveValue = slider_lastUpdateValue;

		// Tells SceneMain's release handling to treat the end of this input as a slider action.
		ctrlMode = CtrlMode.Dorry;
		Pri_OnTapUI();
	}
	
	public void NorthButton_OnClick( GameObject obj )
	{
		// Entering special mode turns the camera north first; leaving it only clears the flag.
		if( !isSpecialMode )
		{
			TurnAroundToNorth( false );
		}
		SetSpecialMode( !isSpecialMode );
		Pri_OnTapUI();
	}
	
	private void TurnAroundToNorth( bool setElevation = false , bool isTargetSelf = true )
	{
		// The position target copies the camera's current vector with y turned by 180 and x
		// zeroed, and the rotation target is earthUI's north direction. Passing isTargetSelf as
		// false, as SetCameraDorry does, skips setTarget_Self.
		float north = SingletonMonoBehaviour<earthUI>.instance.GetLookAtDirection( earthUI.Direction.NORTH );
		Vector3 euler = SingletonMonoBehaviour<earthUI>.instance.getCameraPos();
		if( isTargetSelf )
			SingletonMonoBehaviour<earthUI>.instance.setTarget_Self();
		SingletonMonoBehaviour<earthUI>.instance.ForceStartTarget_Follow(null);
		euler.y += 180;euler.x = 0.0f;
		SingletonMonoBehaviour<earthUI>.instance.setTarget_NWH( euler );
		SingletonMonoBehaviour<earthUI>.instance.setTarget_Rot( north );
		if( setElevation )
		{
			SingletonMonoBehaviour< earthUI >.instance.setTarget_Elevation( 0.0f );
		}
		SingletonMonoBehaviour<earthUI>.instance.trackingState.SetCamRotSmoothTime( 0.5f );
		
		this.isWaitCam = false;
	}
	
	public void PitchButton_OnClick( GameObject obj )
	{
		int pitchButtonBeforeIndex = -1;
		
		// With two pitchArr entries, the index alternates between 1 and 0. Starting from 0, the
		// first click selects GAMEDEFINE.EARTH_DEFAULT_ELEVATION.
		pitchButtonBeforeIndex = ( pitchButton_BeforeIdx + 1 ) % pitchArrLength;
		
		SetCameraAngle( pitchArr[pitchButtonBeforeIndex] , pitchButtonSmoothTime );
		pitchButton_BeforeIdx = pitchButtonBeforeIndex;
		isWaitCam = false;
		
		// Marks this as a click so that SceneMain's release handling doesn't also apply a drag
		// rotation.
		pitchButton_isClick = true;
		ctrlMode = CtrlMode.Rotation;
		Pri_OnTapUI();
	}
	
	/// <summary>
	/// Set by PitchButton_OnClick and cleared by PitchButton_OnPress and after each release in
	/// SceneMain.
	/// </summary>
	private bool pitchButton_isClick = false;
	
	public void PitchButton_OnPress( GameObject obj )
	{
		// Snapshot of the elevation and rotation at press time. SceneMain adds the total drag
		// offset to these each frame while pitchButton_onPress is set.
		pitchButton_pressElevation = SingletonMonoBehaviour<earthUI>.instance.getElevation();
		pitchButton_lastUpdateElevation = pitchButton_pressElevation;
		pitchButton_pressRot = SingletonMonoBehaviour<earthUI>.instance.getCameraPos().z;
		pitchButton_lastUpdateAddRot = 0.0f;
		
		pitchButton_onPress = true;
		pitchButton_isClick = false;
		cameraMoveMode = CameraMoveMode.None;
		
		ctrlMode = CtrlMode.Rotation;
		Pri_OnTapUI();
	}
	
	public void PitchButton_OnRelease( GameObject obj )
	{
		// SceneMain then sees no held input and applies the release handling on the next pass that
		// reports a finger.
		pitchButton_onPress = false;
	}
	
	// グリッド画像の読み込み
	private IEnumerator LoadPitchGridSprite()
	{
		// Sprites are loaded one at a time, checking once per frame until each is ready; empty
		// names are skipped.
		for( int i = 0 ; i < gridDatas.Length ; ++i )
		{
			var data = gridDatas[ i ];
			if( !string.IsNullOrEmpty( data.spriteName ) )
			{
				LoadSprite( data.spriteName );
				while( !IsLoadedSprite( data.spriteName ) )
				{
					yield return null;
				}
			}
		}	
	}
	
	// グリッド画像のアンロード
	private void UnloadPitchGridSprite()
	{
		for( int i = 0 ; i < gridDatas.Length ; ++i )
		{
			var data = gridDatas[ i ];
			if( !string.IsNullOrEmpty( data.spriteName ) )
			{
				UnloadSprite( data.spriteName );
			}
		}	
	}

	/// <summary>
	/// The drag axis for the pitch button, chosen from the first movement.
	/// </summary>
	private enum CameraMoveMode
	{
		None = 0,
		Vertical = 1,
		Horizontal = 2,
	}

	/// <summary>
	/// Which control began the current input; SceneMain reads it once when the input ends.
	/// </summary>
	private enum CtrlMode
	{
		None = 0,
		Dorry = 1,
		Rotation = 2,
	}

	/// <summary>
	/// Snap is set on release and becomes SnapImpl on the next pass, which snaps the slider. Normal
	/// is set on press and only skips one pass. None resyncs the slider from the camera.
	/// </summary>
	private enum FirstFrameUpdateType
	{
		None = 0,
		Normal = 1,
		Snap = 2,
		SnapImpl = 3,
	}
}
