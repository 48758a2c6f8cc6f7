/*
 * Turns taps on the skill list collider into scroll steps. A tap above the centre band moves the
 * list one way and a tap below it moves the list the other way, and IsReverseScrollDirection picks
 * which. The band extends half a skill frame on each side of the collider's centre in screen
 * space, measured in Start.
 */
using UnityEngine;

public class SkillListScrollDrag : euiScrollDrag {
	private const float SkillFrameHeight = 133.0f;
	private const float SkillFrameMargin = -24.0f;

	public static bool IsReverseScrollDirection = true;
	
	public enum TouchType {
		None,	//無効
		Up,		//上
		Down,	//下
		Center,	//中央
	}

	private Vector3 touchMargin = Vector3.zero;
	private Vector3 center = Vector3.zero;
	public SkillListPanel listPanel;
	private Transform myTrans;
	private float hScreenHeight;

	private void Start() {

		BoxCollider col = collider as BoxCollider;

		if (col == null) {
			return;
		}
		
		// When Earth.Battle.Multi.Enable is false the collider is disabled, so this object
		// receives no taps.
		if (!Earth.Battle.Multi.Enable) {
			col.enabled = false;
		}

		myTrans = transform;
		
		// Half the frame height scaled to the screen: with screenScale 1 the band reaches 66.5 on
		// each side of the centre.
		touchMargin = new Vector3(0.0f, SkillFrameHeight * uiUtil.screenScale / 2.0f, 0.0f);
		hScreenHeight = uiUtil.screenHeight/2.0f;

		center = myTrans.localPosition + col.center;

		uiUtil.LocalPosToScreenPos(ref center, myTrans.parent);
	}

	private void OnClick() {
		TouchType type;
		if (!TouchCheck(out type)) {
			return;
		}
		// With the default reverse setting, a tap on Up calls MoveItem(-1) and a tap on Down calls
		// MoveItem(1).
		int dir = IsReverseScrollDirection ? -1 : 1;
		if (type == TouchType.Up) {
			listPanel.MoveItem(dir);
		}else if (type == TouchType.Down) {
			listPanel.MoveItem(-dir);
		}
	}

	public bool TouchCheck(out TouchType type) {
		type = TouchType.None;
		if (listPanel == null) {
			return false;
		}
		
		//スキル詳細のタッチ時はクリックしない.
		if(SingletonMonoBehaviour<nguiMng>.instance.IsActiveScene<euiBattleSkillDetailPopup>()) {
			return false;
		}

		UICamera.MouseOrTouch touch = EarthUIButton.currentTouch;
		if (touch == null) {
			return false;
		}
		
		//スキルフレームのローカル座標を画面座標で取得
		Vector3 touchPos = (Vector3)touch.pos;
		touchPos.y -= hScreenHeight;
		float distance = touchPos.y - center.y;
		uiUtil.ScreenPosToLocalPos(ref touchPos, myTrans);
		
		// With a margin of 66.5, distance 80 is Up, -80 is Down and 30 is Center.
		if(distance > touchMargin.y) {
			type = TouchType.Up;
		}else if(distance < -touchMargin.y) {
			type = TouchType.Down;
		}else {
			type = TouchType.Center;
		}
		return true;
	}
}
