/*
 * Drives the equipment window's 3D avatar: it fits the 3D UI camera to a widget, loads the
 * selected member's avatar, and rotates or tilts the avatar by dragging. Initialize does the
 * one-time camera and touch setup, then calls Set. Set's DoSet coroutine waits for initialization,
 * rebuilds a friend's avatar when needed, switches AvatarMng to equipment display and fades the
 * avatar in once it is ready. Press and release events on the widget set pressState, which Update
 * reads each frame, and the zoom slider calls OnChangeSliderValue.
 */
using UnityEngine;
using System.Collections;
using System.Text;

[RequireComponent(typeof(PointingMng))]
public class EquipmentAvaterUtil : MonoBehaviour, euiPartyEquipZoomBar.IChangeSliderValueEventListener {
	/// <summary>
	/// Party order treated as a friend's party; DoSet rebuilds its avatar when it differs.
	/// </summary>
	private const int FriendPartyOrder = 4;

	private const uint PressStateIdle = 0;
	private const uint PressStatePress = 1;
	private const uint PressStateRelease = 2;
	private const uint PressStatePinch = 3;

	entityMember targetMember;
	PointingMng pointingMng;

	public int partyNum = 1;//パーティ番号
	[SerializeField] float avatarScale = 0.18f;

	public bool isInit { get ; private set; } //! 初期化が完了しているとtrue

	public bool isUpdate = false; //! アバター回転が動いているか

	void Update() {
	
		//ドラッグ関連
		
		if(isUpdate == false){
			return;
		}
		
		if(pointingMng == null){
			pointingMng = GetComponent<PointingMng>();
		}
		
		if(pointingMng.enabled == false){
			return;
		}

		if(pressState == PressStateIdle){
			return;
		}

		PointingMng.InputData pointing = pointingMng.Get();

		if(pointing.fingers.Length == 0){
			return;
		}
		
		PointingMng.InputFinger finger = pointing.fingers[0];		
		
		// Drag delta since the previous frame. x turns the avatar by -0.75 per pixel and y changes
		// look height by -0.0075 per pixel, so a 10 px move right turns it by -7.5.
		Vector2 fingerMove = finger.pos - finger.beforePos;
		// The last delta is applied once with inertia and the state returns to idle, so one
		// release gives exactly one inertial push.
		if(pressState == PressStateRelease){
			//指を話したら慣性をつける
			
			SingletonMonoBehaviour<AvatarMng>.instance.AddEquipmentAvatarRotation( -fingerMove.x * 0.75f,  true);
			SingletonMonoBehaviour<AvatarMng>.instance.AddEquipmentAvatarLookHeight(-fingerMove.y * 0.0075f,true);
			pressState = PressStateIdle;

		}else if (pressState == PressStatePress && finger.moveState == PointingMng.MoveStatus.Drag) {
			//指を動かしたままアバターを回転させた時は、慣性なし
			SingletonMonoBehaviour<AvatarMng>.instance.AddEquipmentAvatarRotation(-fingerMove.x * 0.75f,  false);
			SingletonMonoBehaviour<AvatarMng>.instance.AddEquipmentAvatarLookHeight(-fingerMove.y * 0.0075f,false);
}	

	}

	uint pressState = PressStateIdle;
	void OnPressAvaterRect(GameObject sender){
		pressState = PressStatePress;
	}
	void OnReleaseAvaterRect(GameObject sender){
		pressState = PressStateRelease;
	}
	
	public void Initialize(EarthUIWidget windowRect, entityMember member){
		Initialize(windowRect, member, 1.30f, 0.70f, avatarScale, false);
	}
	
	public void Initialize(EarthUIWidget windowRect, entityMember member, float offsetRateX, float offsetRateY, float avatarScale, bool friendWindowAvatarMode ) {
		// Camera, viewport and touch setup run only on the first call after construction or after
		// Dispose; later calls just switch members.
		if (isInit == false) {
			AvatarModel model = null;
			
			SingletonMonoBehaviour<AvatarMng>.instance.SetupEquipmentWindowAvatar(false, 0.5f);
			
			//アバター初期化（アクセサリーつけ済みだと、装備が表示仕切れないケースがあるので…装備ウィンドウ用初期化時に仮装備状態に）
			if (friendWindowAvatarMode == true) {
				Set(member);
			}
			
			model = SingletonMonoBehaviour<AvatarMng>.instance.GetEquipmentAvatar();
			
			if(model != null){
				model.SetWholeVisible(true); //まだタイミングが速いので、visible属性を書き換えるだけのtrue。アニメーション・フェードイン開始時にプロパティによる非表示は消える
			}

			float screenScale = uiUtil.screenScale;

			//中心点
			Vector3 leftTop = uiUtil.GetPointPos(windowRect, uiUtil.Point.Center);
			Vector3 rightBottom = leftTop;

			Vector2 size = new Vector2(windowRect.width, windowRect.height);
			size.Scale(windowRect.transform.localScale);
			
			// Example with a 1280x720 screen, screenScale 1, a 400x300 widget and a center point
			// of (0,0): the shifted center is (640,360), the pixel bounds are 440..840 and
			// 210..510, and the rect becomes (0.344, 0.292, 0.313, 0.417).
			rightBottom.x = Screen.width / 2f + rightBottom.x;
			rightBottom.y = Screen.height / 2f + rightBottom.y;
			
			int minX = (int)(rightBottom.x - screenScale * size.x/2);
			int minY = (int)(rightBottom.y - screenScale * size.y/2);
			int maxX = (int)(rightBottom.x + screenScale * size.x/2);
			int maxY = (int)(rightBottom.y + screenScale * size.y/2);
			
			// Camera.rect takes fractions of the screen, so the pixel bounds are divided by the
			// screen size.
			Rect rect = new Rect(((float)minX) / (float)Screen.width, ((float)minY) / (float)Screen.height,
			                     ((float)(maxX - minX)) / (float)Screen.width, ((float)(maxY - minY))/ (float)Screen.height);
			
			Camera		  uCamera											= SingletonMonoBehaviour<uiCameraMng>.instance.Get3DCamera();
			uCamera.rect = rect;
			uCamera.orthographicSize = 0.32f;

			SingletonMonoBehaviour<AvatarMng>.instance.SetEquipmentAvatarCenter(offsetRateX * 0.5f * Screen.width, offsetRateY * 0.5f * Screen.height);
			SingletonMonoBehaviour<AvatarMng>.instance.SetEquipmentAvatarDef(avatarScale);
			SingletonMonoBehaviour<AvatarMng>.instance.SetEquipmentAvatarAlpha(0.0f);

			euiButton.AddTouchEvent(windowRect.gameObject, EarthUIButton.Trigger.OnPress, OnPressAvaterRect);
			euiButton.AddTouchEvent(windowRect.gameObject, EarthUIButton.Trigger.OnRelease, OnReleaseAvaterRect);
			
			isUpdate = true;

		}
		Set(member);

		// Set ran just before this, so its coroutine is still waiting on isInit until here.
		isInit = true;
	}
	
	/// <summary>
	/// Clearing isInit makes the next Initialize redo the full setup.
	/// </summary>
	public void Dispose() {
		targetMember = null;
		
		SingletonMonoBehaviour<AvatarMng>.instance.EndEquipmentWindowAvatar(true);

		isInit = false;
	}
	
#region アバター操作

	public void Set(entityMember member) {
		targetMember = member;
		// isUpdate turns on here only when a member is given after initialization.
		if (member != null && isInit) {
			isUpdate = true;
		}
		StartCoroutine(DoSet());
	}
	
	IEnumerator DoSet() {
		SingletonMonoBehaviour<AvatarMng>.instance.SetEquipmentAvatarAlpha(0.0f);

		while (isInit == false) {
			yield return null;
		}

		// Waits one extra frame after initialization before reading the member.
		yield return null;

		if (targetMember == null) {
			yield break;
		}
		
		// For this order, the avatar named "avatar1" plus the order is rebuilt only when its info
		// differs from the member's avatarDesc, and DoSet waits until it is ready and idle.
		if (targetMember.partyorder == FriendPartyOrder) {
			//●友人パーティなので、アバターの外見情報が仮パーティ以上に分岐しているかもしれないので、仮パーティアバターを更新

			string	strAvatarPartyName												= new StringBuilder("avatar1").Append(targetMember.partyorder).ToString();
			AvatarModel model = SingletonMonoBehaviour<AvatarMng>.instance.GetAvatar(strAvatarPartyName);
			if (model != null) {
				var info = AvatarUtil.CreateAvatarInfo(targetMember.avatarDesc);
				if (model.IsSameAvatarInfo(info) == false) {
					model.DestroyModels(true);
					model.SetAvatarInfo(info);
					model.StartCreate();
					
					while (model.IsReady() == false || model.IsProcessing() == true) {
						yield return null;
					}
				}
			}

		}
		
		// partyorder is one-based, so party order 1 maps to index 0.
		SingletonMonoBehaviour<AvatarMng>.instance.SetEquipmentAvatarIndex(targetMember.partyorder - 1);
		SingletonMonoBehaviour<AvatarMng>.instance.ChangeDispMode(AvatarModel.DispMode.Equipment);
		// Alpha stays 0, so the avatar remains hidden until StartFadeInEquipmentAvatar.
		SingletonMonoBehaviour<AvatarMng>.instance.SetEquipmentAvatarAlpha(0.0f);

		yield return null;

		AvatarModel equipAvatar = SingletonMonoBehaviour<AvatarMng>.instance.GetEquipmentAvatar();
		if (equipAvatar != null) {
			while (equipAvatar.IsReady() == false || equipAvatar.IsProcessing() == true) {
				yield return null;
			}
		}

		SingletonMonoBehaviour<AvatarMng>.instance.StartFadeInEquipmentAvatar();
	}
	
	/// <summary>
	/// Does nothing until Update has fetched PointingMng; resetting pressState drops any press in
	/// progress.
	/// </summary>
	public void TouchEnable(bool enable) {
		if (pointingMng == null) {
			return;
		}
		
		pointingMng.enabled = enable;
		pressState = PressStateIdle;
	}
	
	public void SetDispMpde(AvatarModel.DispMode mode) {
		SingletonMonoBehaviour<AvatarMng>.instance.ChangeDispMode(mode);
	}

#endregion

#region IChangeSliderValueEventListener

	public void OnChangeSliderValue(float value) {
		SingletonMonoBehaviour<AvatarMng>.instance.SetEquipmentAvatarZoom(value);
	}

#endregion
	
}
