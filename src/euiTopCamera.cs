/*
 * Drives an on-screen panel with a pitch toggle button and two rotation buttons for the globe
 * camera reached through earthUI. SceneMain loads the layout and two icon sprites, waits until the
 * layout has loaded, wires the touch handlers in Init, then starts a per-frame coroutine. That
 * coroutine keeps the pitch button's icon and label in step with the camera's real elevation. It
 * also turns a held rotation button into repeated small turns once the hold passes PRESS_TIME.
 * Visibility requests go through WaitVisible, which waits for loading and init before opening the
 * panel or ending the scene.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class euiTopCamera : euiScene
{
	/// <summary>
	/// Smooth time for every camera move made from this panel, including the repeated long-press
	/// turns.
	/// </summary>
	private readonly float PITCH_BTN_SMOOTH_TIME = 0.5f;
	/// <summary>
	/// Elevations the top button cycles through; MyUpdate treats index 0 as the top view.
	/// </summary>
	private readonly float[] PITCH_ARR = {0f, 48f};
	private readonly float ROT_DEGREE = 45f;
	private readonly float ROT_PRESS_DEGREE = 15f;
	/// <summary>
	/// Seconds a rotation button must be held before the press counts as long; measured with
	/// realtimeSinceStartup.
	/// </summary>
	private readonly float PRESS_TIME = 0.5f;
	
	private float pressBeginTime = -1f;
	private int pitchArrLength;
	/// <summary>
	/// Index into PITCH_ARR of the current pitch; both OnClickTop and MyUpdate write it.
	/// </summary>
	private int pitchButton_BeforeIdx;
	
	/// <summary>
	/// Long-press turn direction: 1 for left, -1 for right, 0 once released.
	/// </summary>
	private int rotPressUpdateIdx;
	/// <summary>
	/// Reserve is set on press and becomes Confirm after PRESS_TIME; releasing a confirmed press
	/// gives After, any other release gives None; click handlers rotate only in None.
	/// </summary>
	private enum LongPressState
	{
		None,
		Reserve,
		Confirm,
		After,
	}
	
	private LongPressState	longPressState;
	
	public bool isTop = true;
	
	/// <summary>
	/// Set once Load has run, so WaitVisible can raise the load priority.
	/// </summary>
	private bool isLoadStart;
	
	private nguiObject m_nguiCamera;
	
	/// <summary>
	/// Parts of one button; offset and btn hold the same object.
	/// </summary>
	private class BTN
	{
		public GameObject offset;
		public GameObject btn;
		public EarthUILabel label;
		public EarthUISprite icon;
	}
	
	private BTN m_btnLeft;
	private BTN m_btnRight;
	private BTN m_btnTop;
	
	private List<string> m_spriteList = new List<string>();
	
	
	protected override void FinalizeScene()
	{
		// The update loop is stopped before the layout and sprites are unloaded.
		StopMyUpdate();
		
		Unload();
		
		UnityEngine.Object.Destroy(this.gameObject);
		SystemUtil.RunFullGC();
	}
	
	public void Unload()
	{
		UnloadObject( ref m_nguiCamera );
		
		UnloadIconSprites( ref m_spriteList );
	}
	
	public void ChangeLoadPriority(int pri)
	{
		if ( m_nguiCamera != null )
			euiLayoutBase.ChangeLoadPriority( m_nguiCamera, pri );
	}
	
	protected override IEnumerator SceneMain()
	{
		isInit = false;
		
		pitchArrLength = PITCH_ARR.Length;
		
		Load();
		
		isLoadStart = true;
		// Init looks up objects inside the layout, so it must wait until loading is done; checked
		// once per frame.
		while ( m_nguiCamera.isLoaded == false )
			yield return new WaitForEndOfFrame();
		
		Init();
		
		isInit = true;
		
		// SetSpriteTopBtn returns early until isInit is true, so it must come after the flag is
		// set.
		SetSpriteTopBtn();
		
		StartMyUpdate();
	}
	
	private void Load()
	{
		if ( m_nguiCamera == null )
		{
			m_nguiCamera = LoadObject("Top_Camera_Control");
		}
		
		LoadSpriteAddList( "pitch_grid_top" );
		LoadSpriteAddList( "pitch_grid_oblique" );
	}
	
	public void LoadSpriteAddList(string sprite)
	{
		// Names are recorded once so Unload can release each sprite; repeated names are skipped.
		if ( m_spriteList.Contains( sprite ) == false )
		{
			LoadSprite( sprite );
			m_spriteList.Add( sprite );
		}
	}

	
	private void Init()
	{
		m_transform.localScale = Vector3.one * euiLayoutBase.screenScale;
		// For example, with a screen height of 1080 and a scale of 1, y = -540 + 120 = -420.
		m_transform.localPosition = new Vector3(0f, -uiUtil.screenHeight/2f + 120f*euiLayoutBase.screenScale);
		
		GetObjectParts();
		
		euiButton.AddTouchEvent( m_btnTop.btn, OnClickTop );
		
		euiButton.AddTouchEvent( m_btnLeft.btn, OnClickLeft );
		// Press and release drive the long-press state; the click gives the single 45 degree step.
		euiButton.AddTouchEvent( m_btnLeft.btn, EarthUIButton.Trigger.OnPress, OnPressLeft );
		euiButton.AddTouchEvent( m_btnLeft.btn, EarthUIButton.Trigger.OnRelease, OnReleaseLeft );
		
		euiButton.AddTouchEvent( m_btnRight.btn, OnClickRight );
		euiButton.AddTouchEvent( m_btnRight.btn, EarthUIButton.Trigger.OnPress, OnPressRight );
		euiButton.AddTouchEvent( m_btnRight.btn, EarthUIButton.Trigger.OnRelease, OnReleaseRight );
		
		GameObject closeButton = euiLayoutBase.FindGameObject( m_nguiCamera.transform, "Offset/Close_Button" );
		euiButton.AddTouchEventOnce( closeButton, OnTouchBack );
		euiButton.SetBackButton( closeButton );
	}
	
	private void GetObjectParts()
	{
		// The Btn_Offset lookups below only work after the layout is instantiated here.
		m_nguiCamera.Instantiate( m_transform );
		
		// Btn_Offset1 is the pitch button, 2 is left and 3 is right.
		m_btnTop = GetBtnParts(1);
		m_btnLeft = GetBtnParts(2);
		m_btnRight = GetBtnParts(3);
		
		euiLayoutBase.SetLabelMsg( m_btnLeft.label, "SYS_TOP_CAMERA_01" );
		euiLayoutBase.SetLabelMsg( m_btnRight.label, "SYS_TOP_CAMERA_02" );
	}
	
	private BTN GetBtnParts(int num)
	{
		BTN btn_parts = new BTN();
		
		btn_parts.offset = euiLayoutBase.FindGameObject( m_nguiCamera.transform, "Offset/Btn_Offset" + num );
		
		btn_parts.btn = btn_parts.offset;
		
		btn_parts.label = euiLayoutBase.FindComponent<EarthUILabel>(btn_parts.offset.transform, "Label");
		btn_parts.icon = euiLayoutBase.FindComponent<EarthUISprite>(btn_parts.offset.transform, "Icon");
		
		return btn_parts;
	}
	
	protected override void SetVisible(bool visible)
	{
		// Only a change starts WaitVisible; later changes just update m_visible, which WaitVisible
		// reads when it finishes.
		if (m_visible != visible )
		{
			m_visible = visible;
			
			StartVisible();
		}
	}
	
	public override bool IsActive()
	{
		return uiUtil.IsActive(m_nguiCamera);
	}
	
	IEnumerator m_WaitVisibleCor;

	private void StartVisible()
	{
		// At most one WaitVisible runs at a time.
		if (m_WaitVisibleCor == null)
		{
			m_WaitVisibleCor = WaitVisible();
			CoroutineMng.Start(m_WaitVisibleCor);
		}
	}
	
	private void StopVisible()
	{
		if (m_WaitVisibleCor != null)
		{
			CoroutineMng.Stop(m_WaitVisibleCor);
			m_WaitVisibleCor = null;
		}
		
		m_visible = false;
		
		if ( m_nguiCamera != null && m_nguiCamera.gameObject != null )
			uiUtil.SetActive(m_nguiCamera.gameObject, false);
	}
	
	private IEnumerator WaitVisible()
	{
		while (isLoadStart == false)
			yield return new WaitForEndOfFrame();
		
		// Priority is raised as soon as loading has begun, before init finishes.
		ChangeLoadPriority( 10 );
		
		while (isInit == false)
			yield return new WaitForEndOfFrame();
		
		if (m_visible == true)
			Open();
		else
			Close();
		
		m_WaitVisibleCor = null;
	}
	
	private void Open()
	{
		uiUtil.SetActive(m_nguiCamera, true);
	}
	
	private void Close()
	{
		EndScene();
		
		euiMapScaleBar scaleBar = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiMapScaleBar>();
		if ( scaleBar != null )
			scaleBar.OnCloseTopCamera();
	}
	
	public void OnTouchBack( GameObject obj )
	{
		DispOff();
	}

	public System.Action CbTouchLeft;
	
	private void OnClickLeft(GameObject obj)
	{
		if ( longPressState == LongPressState.None )
			SetCameraRotY( ROT_DEGREE * (earthUI.instance.IsSPole()?-1:1), PITCH_BTN_SMOOTH_TIME );
		
		if ( CbTouchLeft != null ) CbTouchLeft();
	}
	
	private void OnPressLeft(GameObject obj)
	{
		rotPressUpdateIdx = 1;
		longPressState = LongPressState.Reserve;
		
		// Start of the hold; MyUpdate compares elapsed time against it.
		pressBeginTime = Time.realtimeSinceStartup;
		
		euiMapScaleBar scaleBar = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiMapScaleBar>();
		if ( scaleBar != null )
			scaleBar.SetSpecialMode(false);
	}
	
	private void OnReleaseLeft(GameObject obj)
	{
		ReleaseRotButton(obj);
	}

	public System.Action CbTouchRight;
	
	private void OnClickRight(GameObject obj)
	{
		if ( longPressState == LongPressState.None )
			SetCameraRotY( -ROT_DEGREE * (earthUI.instance.IsSPole()?-1:1), PITCH_BTN_SMOOTH_TIME );
		
		if ( CbTouchRight != null ) CbTouchRight();
	}
	
	private void OnPressRight(GameObject obj)
	{
		rotPressUpdateIdx = -1;
		longPressState = LongPressState.Reserve;
		
		pressBeginTime = Time.realtimeSinceStartup;
		
		euiMapScaleBar scaleBar = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiMapScaleBar>();
		if ( scaleBar != null )
			scaleBar.SetSpecialMode(false);
	}
	
	private void OnReleaseRight(GameObject obj)
	{
		ReleaseRotButton(obj);
	}
	
	private void ReleaseRotButton(GameObject obj)
	{
		// Clearing the direction stops MyUpdate's repeated turns at once.
		rotPressUpdateIdx = 0;
		
		if (longPressState == LongPressState.Confirm)
		{
			longPressState = LongPressState.After;
		}
		else
		{
			longPressState = LongPressState.None;
		}
	}
	
	public System.Action CbTouchTop;
	
	private void OnClickTop(GameObject obj)
	{
		if ( earthUI.instance.IsNotDirNorth() )
		{
			euiMapScaleBar scaleBar = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiMapScaleBar>();
			if ( scaleBar != null )
				scaleBar.SetSpecialMode(false);
		}
		
		// MyUpdate later derives isTop again from the actual elevation.
		isTop = !isTop;
		
		int p = -1;
		// The index wraps: with two entries, 0 goes to 1 (48 degrees) and 1 goes to 0 (0 degrees).
		p = (pitchButton_BeforeIdx+1) % pitchArrLength;
		
		SetCameraElevation( PITCH_ARR[p], PITCH_BTN_SMOOTH_TIME );
		
		pitchButton_BeforeIdx = p;
		
		if ( CbTouchTop != null ) CbTouchTop();
	}
	
	public System.Action CbTouchPlaceName;
	
	private void OnTouchPlaceName(GameObject obj)
	{
		if ( CbTouchPlaceName != null ) CbTouchPlaceName();
	}
	
	
	private void SetSpriteTopBtn()
	{
		if ( isInit == false )
			return;
		
		if ( isTop )
		{
			SetSprite( m_btnTop.icon, "pitch_grid_top" );
			euiLayoutBase.SetLabelMsg( m_btnTop.label, "SYS_TOP_CAMERA_03" );
		}
		else
		{
			SetSprite( m_btnTop.icon, "pitch_grid_oblique" );
			euiLayoutBase.SetLabelMsg( m_btnTop.label, "SYS_TOP_CAMERA_04" );
		}
	}
	
	private void SetCameraElevation(float elevation, float smoothTime)
	{
		// getCameraPos().z is passed as the rotation argument.
		SetCameraAngle(elevation, earthUI.instance.getCameraPos().z, smoothTime);
	}
	
	private void SetCameraRotY(float rotY, float smoothTime)
	{
		// Rotation is relative: the current GetCameraRot() plus rotY.
		SetCameraAngle(earthUI.instance.getElevation(), earthUI.instance.GetCameraRot() + rotY, smoothTime);
	}
	
	private void SetCameraAngle(float elevation, float rot, float smoothTime)
	{
		// Targeting is set to self and follow is cleared before the new elevation and rotation are
		// set.
		earthUI.instance.setTarget_Self();
		earthUI.instance.ForceStartTarget_Follow(null);
		earthUI.instance.setTarget_Elevation(elevation);
		earthUI.instance.setTarget_Rot(rot);

		earthUI.instance.trackingState.SetCamRotSmoothTime(smoothTime);
	}
	
	private void StartMyUpdate()
	{
		// Stopping first means a restart replaces any running loop, so the null check below always
		// passes.
		StopMyUpdate();
		
		if ( MyUpdateCor == null )
		{
			MyUpdateCor = MyUpdate();
			CoroutineMng.Start(MyUpdateCor);
		}
	}
	
	private void StopMyUpdate()
	{
		if ( MyUpdateCor != null )
		{
			CoroutineMng.Stop(MyUpdateCor);
			MyUpdateCor = null;
		}
	}

	IEnumerator MyUpdateCor;
	
	private IEnumerator MyUpdate()
	{
		while(true)
		{
			float e = earthUI.instance.getElevation();
			
			int temp = pitchButton_BeforeIdx;
			// Elevation above 10 maps to the last index and anything else to 0; for example, 30
			// gives index 1 and isTop false. This catches pitch changes made elsewhere.
			if ( e > 10f )
				temp = pitchArrLength-1;
			else
				temp = 0;
			
			
			if ( pitchButton_BeforeIdx != temp )
			{
				pitchButton_BeforeIdx = temp;
				isTop = (temp == 0);
				SetSpriteTopBtn();
			}
			
			
			if ( longPressState == LongPressState.Reserve )
			{
				// For example, a press at 3.0 s becomes Confirm on the first frame after 3.5 s.
				if ( (Time.realtimeSinceStartup-pressBeginTime) > PRESS_TIME )
				{
					longPressState = LongPressState.Confirm;
				}
			}
			
			if ( longPressState == LongPressState.Confirm )
			{
				// Each frame while confirmed and held, the camera turns 15 degrees times the
				// direction from its current rotation, with no IsSPole flip.
				if ( rotPressUpdateIdx != 0 )
					SetCameraRotY( ROT_PRESS_DEGREE*rotPressUpdateIdx, PITCH_BTN_SMOOTH_TIME );
			}
			
			yield return new WaitForEndOfFrame();
		}
	}
	
}
