/*
 * Merges touch input into at most two tracked fingers, and each finger moves through a Release,
 * Push, Press, Pull cycle. Update polls Unity touches once per frame, writes the raw position and
 * down flag into the fingers array, and lists the fingers that are touching or still winding down.
 * Get then advances each finger's state, works out its movement and drag status, updates the
 * two-finger pinch, returns copies and stores the current positions as the next baseline. States
 * advance only inside Get, so it should be called once per frame, after Initialize has set the
 * drag threshold.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// タッチ & マウス操作をシームレスに扱うクラス.
/// </summary>
public class PointingMng : MonoBehaviour
{
	/// <summary>
	/// 入力管理クラスの状態.
	/// </summary>
	public enum Status
	{
		/// <summary>
		/// 入力なし.
		/// </summary>
		Release,
		/// <summary>
		/// 押した瞬間の空情報.
		/// </summary>
		Push,
		/// <summary>
		/// 入力が継続されている.
		/// </summary>
		Press,
		/// <summary>
		/// 離した瞬間の空情報.
		/// </summary>
		Pull,
	}

	/// <summary>
	/// 入力管理クラスの移動状態.
	/// </summary>
	public enum MoveStatus
	{
		/// <summary>
		/// 動いていない、または微弱。
		/// </summary>
		Stay,
		/// <summary>
		/// ある一点から動いている。
		/// </summary>
		Drag,
		/// <summary>
		/// ある一点から動いた後、戻ってきて微弱になっている。
		/// </summary>
		Roundtrip,
	}

	/// <summary>
	/// 入力管理クラスについて
	/// </summary>
	public class InputFinger
	{
		/// <summary>
		/// プッシュフラグ.
		/// </summary>
		public bool isDown;

		/// <summary>
		/// 入力ステータス.
		/// </summary>
		public Status state;

		/// <summary>
		/// 移動ステータス.
		/// </summary>
		public MoveStatus moveState;

		/// <summary>
		/// 指のID(プレビューデバック用)
		/// </summary>
		public int fingerId;

		/// <summary>
		/// 現在のポジション.
		/// </summary>
		public Vector2 pos;

		/// <summary>
		/// 一つ前のポジション
		/// </summary>
		public Vector2 beforePos;

		/// <summary>
		/// 今回の移動力
		/// </summary>
		public Vector2 offsetPos;

		/// <summary>
		/// プッシュされた最初の場所
		/// </summary>
		public Vector2 downPos;

		/// <summary>
		/// 移動距離
		/// </summary>
		public float offsetDistance;

		/// <summary>
		/// コンストラクタ
		/// </summary>
		public InputFinger()
		{
			Reset();
		}

		/// <summary>
		/// 複製用メソッド
		/// </summary>
		/// <returns></returns>
		public InputFinger Duplicate()
		{
			return new InputFinger
			{
				isDown = this.isDown,
				state = this.state,
				moveState = this.moveState,
				fingerId = this.fingerId,
				pos = this.pos,
				beforePos = this.beforePos,
				offsetPos = this.offsetPos,
				downPos = this.downPos,
				offsetDistance = this.offsetDistance,
			};
		}

		/// <summary>
		/// 初期化用
		/// </summary>
		public void Reset()
		{
			isDown = false;
			state = Status.Release;
			moveState = MoveStatus.Stay;
			pos = Vector2.zero;
			beforePos = Vector2.zero;
			offsetPos = Vector2.zero;
			downPos = Vector2.zero;
			offsetDistance = 0f;
		}

		/// <summary>
		/// 指定されたステータスになっているか
		/// </summary>
		/// <param name="state"></param>
		/// <returns></returns>
		public bool StateIs(Status state)
		{
			return this.state == state;
		}
	}

	/// <summary>
	/// 入力管理クラスのマグネットジェスチャーについて。
	/// </summary>
	public class MGPinch
	{
		/// <summary>
		/// ジェスチャーが有効かどうか.
		/// </summary>
		public bool isEnable;

		/// <summary>
		/// 押した最初の距離.
		/// </summary>
		public float downDistance;

		/// <summary>
		/// 現在の距離.
		/// </summary>
		public float nowDistance;

		/// <summary>
		/// 直前の距離.
		/// </summary>
		public float beforeDistance;

		/// <summary>
		/// 距離差分.
		/// </summary>
		public float offsetDistance;

		/// <summary>
		/// 押した最初の中間位置.
		/// </summary>
		public Vector2 downCenterPos;

		/// <summary>
		/// 現在の中間位置.
		/// </summary>
		public Vector2 centerPos;

		/// <summary>
		/// 直前の中間位置.
		/// </summary>
		public Vector2 beforeCenterPos;

		/// <summary>
		/// 複製用メソッド
		/// </summary>
		/// <returns></returns>
		public MGPinch Duplicate()
		{
			return new MGPinch
			{
				isEnable = this.isEnable,
				downDistance = this.downDistance,
				nowDistance = this.nowDistance,
				beforeDistance = this.beforeDistance,
				offsetDistance = this.offsetDistance,
				downCenterPos = this.downCenterPos,
				centerPos = this.centerPos,
				beforeCenterPos = this.beforeCenterPos,
			};
		}
	}

	/// <summary>
	/// 入力管理クラス.
	/// </summary>
	public class InputData
	{
		/// <summary>
		/// タッチ、マウス1が登録される配列.
		/// </summary>
		public InputFinger[] fingers;
		
		/// <summary>
		/// マグネットジェスチャー用ステータス.
		/// </summary>
		public MGPinch pinch;
	}
	
	/// <summary>
	/// Sets the fingers array length, the slot loops in Get, Flush and UpdateInput, and the highest
	/// touch fingerId that is kept.
	/// </summary>
	private static readonly int TOUCH_COUNT_MAX = 2;
	private static readonly int MOUSE_WHEEL_DURATION_FRAME = 10;

	private InputFinger[] fingers = new InputFinger[TOUCH_COUNT_MAX];
	private MGPinch pinchData = new MGPinch();

	private bool mouseWheelInput = false;
	private int nowWheelDurationFrame = 0;
	private float dragThreshold = 0f;

	/// <summary>
	/// Rebuilt on every Update; it holds the live finger objects rather than copies, so Get reads
	/// and changes the same instances.
	/// </summary>
	List<InputFinger> tempFingerList = new List<InputFinger>();

	private GUIText _gtText;
	/// <summary>
	/// Finds a GUIText on this object on first use, or adds one; only DebugOutput writes to it.
	/// </summary>
	private GUIText gtText
	{
		get
		{
			if (_gtText == null)
			{
				_gtText = GetComponent<GUIText>();
				if (_gtText == null)
				{
					_gtText = gameObject.AddComponent<GUIText>();
				}
			}

			return _gtText;
		}
	}

	void Awake()
	{
		for (int i = 0; i < TOUCH_COUNT_MAX; i++)
		{
			fingers[i] = new InputFinger();
			// fingerId must equal the array index, because UpdateInput looks fingers up by touch
			// fingerId and matches listed entries back to slots by it.
			fingers[i].fingerId = i;
		}
	}

	void Update()
	{
		UpdateInput();
	}

	/// <summary>
	/// 初期化
	/// </summary>
	/// <param name="dragThreshold">dragThresholdに設定したパーセント、
	/// この処理以上Offsetしたら、操作フラグをドラッグに変更。</param>
	public void Initialize(float dragThreshold = 0f)
	{
		// Stores a squared pixel distance so CheckMoveStatus can compare it against sqrMagnitude.
		// Example: a 1080×1920 screen with 0.05 gives 54 pixels, stored as 2916. With the default
		// 0, every frame that is not Push counts as a drag.
		this.dragThreshold = Mathf.Pow(Mathf.Min(Screen.width, Screen.height) * dragThreshold, 2f);
	}

	/// <summary>
	/// 現在の情報を取得する.
	/// </summary>
	/// <returns>現在の情報</returns>
	public InputData Get()
	{
		InputData inputData = new InputData();

		// Fingerの更新
		for (int i = 0; i < TOUCH_COUNT_MAX; i++)
		{
			InputFinger finger = fingers[i];
			// Because state advances here and not in Update, each Get call moves Push to Press or
			// Pull to Release, so a second call in the same frame skips a state.
			finger.state = CheckStatus(finger.state, finger.isDown);
			switch (finger.state)
			{
			case Status.Release:
				finger.beforePos = finger.pos;
				finger.offsetPos = Vector2.zero;
				finger.offsetDistance = 0;
				break;

			case Status.Push:
				finger.beforePos = finger.pos;
				// A new press starts here: downPos becomes the origin for drag detection.
				finger.downPos = finger.pos;
				finger.offsetPos = Vector2.zero;
				finger.offsetDistance = 0;
				break;

			case Status.Press:
				// The offset is previous minus current, so it points against the motion: moving
				// from (100,100) to (110,100) gives (-10,0). beforePos is the position at the end
				// of the last Get.
				finger.offsetPos = finger.beforePos - finger.pos;
				finger.offsetDistance = finger.offsetPos.magnitude;
				break;

			case Status.Pull:
				finger.offsetPos = finger.beforePos - finger.pos;
				finger.offsetDistance = finger.offsetPos.magnitude;
				break;
			}

			// Drag is measured from where the press started, not from the previous frame.
			finger.moveState = CheckMoveStatus(finger.moveState, finger.state, finger.pos - finger.downPos);
		}

		if (!mouseWheelInput)
		{
			ChackMGesture(tempFingerList.ToArray());
		}

		// 管理下の指情報をコピー
		InputFinger[] fingerInfo = new InputFinger[tempFingerList.Count];

		for (int i = 0; i < tempFingerList.Count; i++)
		{
			fingerInfo[i] = tempFingerList[i].Duplicate();
		}

		inputData.fingers = fingerInfo;

		// The pinch is copied as well, so a later Get does not change data already handed out.
		inputData.pinch = pinchData.Duplicate();

		// Runs after the copies are made, so the returned fingers keep this frame's beforePos
		// while the next Get measures movement from the current position.
		for (int i = 0; i < TOUCH_COUNT_MAX; i++)
		{
			InputFinger finger = fingers[i];
			finger.beforePos = finger.pos;
		}

		return inputData;
	}

	public void Flush()
	{
		for (int i = 0; i < TOUCH_COUNT_MAX; i++)
		{
			InputFinger finger = fingers[i];
			// Reset leaves fingerId alone, so slot indices stay valid; pinch data is not cleared
			// here.
			finger.Reset();
		}
	}

	private void UpdateInput()
	{
		tempFingerList.Clear();
		// タッチ検知
		int InputCount = Input.touchCount;

		if (InputCount > 0)
		{
			for (int i = 0; i < InputCount; i++)
			{
				Touch t = Input.touches[i];
				Vector2 tPos = t.position;

				if (t.fingerId >= TOUCH_COUNT_MAX)
				{
					continue;
				}

				InputFinger finger = fingers[t.fingerId];

				bool isDown = false;

				// Only the down flag is recorded here; the Push, Press or Pull transition it
				// causes happens later in Get.
				switch (t.phase)
				{
				case TouchPhase.Began:		//1本の指が触れた
					isDown = true;
					break;
				case TouchPhase.Moved:		//1本の指が移動
					isDown = true;
					break;
				case TouchPhase.Stationary:   //1本の指が触れている（動いていない）
					isDown = true;
					break;
				case TouchPhase.Canceled:	 //システムが、タッチの追跡をキャンセルした
					isDown = false;
					break;
				case TouchPhase.Ended:		//1本の指が離れた
					isDown = false;
					break;
				}

				// Every branch does the same thing, so position and down flag come from the touch
				// whatever the current state.
				switch (finger.state)
				{
				case Status.Release:
					finger.pos = tPos;
					finger.isDown = isDown;
					break;

				case Status.Push:
					finger.pos = tPos;
					finger.isDown = isDown;
					break;

				case Status.Press:
					finger.pos = tPos;
					finger.isDown = isDown;
					break;

				case Status.Pull:
					finger.pos = tPos;
					finger.isDown = isDown;
					break;
				}

				tempFingerList.Add(finger);
			}
		}
			
		int fingerCount = tempFingerList.Count;

		// 入力が無い時、pullを作って入れる
		for (int i = 0; i < TOUCH_COUNT_MAX; i++)
		{
			InputFinger finger = fingers[i];

			bool find = false;

			for (int j = 0; j < fingerCount; j++)
			{
				if (tempFingerList[j].fingerId == i)
				{
					find = true;
					break;
				}
			}

			if (find)
			{
				continue;
			}

			bool bExist = false;
			bool isDown = false;
			
			// A finger with no touch this frame gets isDown false and stays listed while its state
			// is Push, Press or Pull. A lifted finger therefore appears until a Get has moved it
			// to Release: from Press it is listed and Get gives Pull, then it is listed again and
			// Get gives Release, then it is dropped.
			switch (finger.state)
			{
			case Status.Release:
				finger.isDown = isDown;
				bExist = false;
				break;

			case Status.Push:
				finger.isDown = isDown;
				bExist = true;
					break;
			
			case Status.Press:
				finger.isDown = isDown;
				bExist = true;
					break;
			
			case Status.Pull:
				finger.isDown = isDown;
				bExist = true;
					break;
			}
			if (!bExist)
			{
				continue;
			}
			tempFingerList.Add(finger);
		}
	}

	
	/// <summary>
	/// ２本指入力の情報を更新処理.
	/// </summary>
	/// <param name="fingerArr"></param>
	private void ChackMGesture(InputFinger[] fingerArr)
	{
		int fingerCount = fingerArr.Length;

		// The count includes lifted fingers that are still winding down, so a pinch can last up to
		// two frames after a finger leaves.
		if (fingerCount >= 2)
		{
			Vector2 center = Vector2.zero;

			for (int i = 0; i < fingerCount; i++)
			{
				InputFinger f = fingerArr[i];

				center += f.pos;
			}

			center /= fingerCount;

			float distance = 0f;

			// Distance is the sum of each finger's distance from the center, so with two fingers
			// it equals their separation. Example: (0,0) and (100,0) give center (50,0) and
			// distance 50 + 50 = 100.
			for (int i = 0; i < fingerCount; i++)
			{
				InputFinger f = fingerArr[i];

				distance += (f.pos - center).magnitude;
			}

			// On the first two-finger frame every baseline is set to the current values, so
			// offsetDistance starts at 0.
			if (!pinchData.isEnable)
			{
				pinchData.downCenterPos = center;
				pinchData.beforeCenterPos = center;
				pinchData.centerPos = center;

				pinchData.downDistance = distance;
				pinchData.nowDistance = distance;
				pinchData.beforeDistance = distance;
				pinchData.offsetDistance = 0f;

				pinchData.isEnable = true;
			}
			else
			{
				pinchData.beforeCenterPos = pinchData.centerPos;
				pinchData.centerPos = center;

				pinchData.beforeDistance = pinchData.nowDistance;
				pinchData.nowDistance = distance;
				// Positive when the fingers spread apart since the last Get, negative when they
				// close.
				pinchData.offsetDistance = pinchData.nowDistance - pinchData.beforeDistance;

				pinchData.isEnable = true;
			}
		}
		else
		{
			// Switching off here makes the next two-finger frame restart with fresh down values.
			pinchData.isEnable = false;
		}
	}

	/// <summary>
	/// Push and Pull each last exactly one Get, and touching again while in Pull skips Release and
	/// goes straight to Push.
	/// </summary>
	private Status CheckStatus(Status state, bool isDown)
	{
		if (isDown)
		{
			switch (state)
			{
			case Status.Release:
				return Status.Push;

			case Status.Push:
				return Status.Press;

			case Status.Press:
				return Status.Press;

			case Status.Pull:
				return Status.Push;
			}
		}
		else
		{
			switch (state)
			{
			case Status.Release:
				return Status.Release;

			case Status.Push:
				return Status.Pull;

			case Status.Press:
				return Status.Pull;

			case Status.Pull:
				return Status.Release;
			}
		}

		// 存在しない
		return Status.Release;
	}

	private MoveStatus CheckMoveStatus(MoveStatus state, Status fingerState, Vector2 offsetPos)
	{
		// A Push frame always resets to Stay, so each new press begins undragged. Otherwise
		// crossing the threshold gives Drag, and falling back inside it after a Drag gives
		// Roundtrip, which lasts until the threshold is crossed again.
		if (fingerState != Status.Push)
		{
			bool bPullAndDrag = false;
			bPullAndDrag = offsetPos.sqrMagnitude >= dragThreshold;
			if (bPullAndDrag)
			{
				switch (state)
				{
				case MoveStatus.Stay:
					return MoveStatus.Drag;

				case MoveStatus.Drag:
					return MoveStatus.Drag;

				case MoveStatus.Roundtrip:
					return MoveStatus.Drag;

				default:
					break;
				}
			}
			else
			{
				switch (state)
				{
				case MoveStatus.Stay:
					return MoveStatus.Stay;

				case MoveStatus.Drag:
					return MoveStatus.Roundtrip;

				case MoveStatus.Roundtrip:
					return MoveStatus.Roundtrip;

				default:
					break;
				}
			}
		}

		// 存在しない
		return MoveStatus.Stay;
	}

	/// <summary>
	/// Calls Get, which advances finger states, so running it alongside another Get caller in the
	/// same frame skips states.
	/// </summary>
	private void DebugOutput()
	{
		InputFinger[] fingerInfo = Get().fingers;

		string str = string.Empty;

		for (int i = 0; i < fingerInfo.Length; i++)
		{
			InputFinger finger = fingerInfo[i];

			str += "//---------------------------------------------\n";
			str += "isDown : " + finger.isDown + "\n";
			str += "state : " + finger.state + "\n";
			str += "pos : " + finger.pos + "\n";
			str += "beforePos : " + finger.beforePos + "\n";
			str += "downPos : " + finger.downPos + "\n";
			str += "offsetPos : " + finger.offsetPos + "\n";
			str += "offsetDistance : " + finger.offsetDistance + "\n";
		}

		str += "//---------------------------------------------\n";

		str += "Pinch\n";
		str += "isEnable : " + pinchData.isEnable + "\n";
		str += "downDistance : " + pinchData.downDistance + "\n";
		str += "nowDistance : " + pinchData.nowDistance + "\n";
		str += "beforeDistance : " + pinchData.beforeDistance + "\n";
		str += "offsetDistance : " + pinchData.offsetDistance + "\n";
		str += "downCenterPos : " + pinchData.downCenterPos + "\n";
		str += "centerPos : " + pinchData.centerPos + "\n";

		gtText.text = str;
	}
}
