/*
 * Fades an Animator face layer and a HeadLookController's effect together between 0 and 1 over
 * behold_time seconds along an ease-in-out curve. Each Update caches layer 0's state info for
 * IsState, consumes the two trigger flags, locates the face layer once, then advances the fade.
 * StartBehold ramps up and EndBehold ramps down. Both restart the timer from zero, so calling one
 * mid-fade jumps to its starting value.
 */
using UnityEngine;

public class BaseUsagiBehold : MonoBehaviour {
	
	/// <summary>
	/// One-shot trigger that Update resets. If both flags are set in one frame, EndBehold runs
	/// second and wins.
	/// </summary>
	public bool isStartBehold = false;
	public bool isEndBehold = false;
	private bool isBehold = false;
	private bool isPlayBehold = false;
	private float playTime = 0f;
	private float factor = 0f;
	
	private float behold_time = 0.4f;
	
	private HeadLookController headLockController = null;
	private Animator animator = null;
	
	private int face_layer_idx = -1;
	
	private AnimatorStateInfo info;
	
	private void Start() {
		headLockController = GetComponent<HeadLookController>();
		animator = GetComponent<Animator>();
	}
	
	private void Update() {
		info = animator.GetCurrentAnimatorStateInfo(0);
		
		if (isStartBehold) {
			isStartBehold = false;
			
			StartBehold();
		}
		
		if (isEndBehold) {
			isEndBehold = false;
			
			EndBehold();
		}
		
		SetupFaceLayerIndex();
		UpdateBehold();
	}
	
	private void SetupFaceLayerIndex() {
		
		if (this.face_layer_idx < 0) {	// 顔の動きをコントロールしているleyer を探しておく
			// The index stays -1 until a layer with exactly this name exists, so the search
			// repeats every frame until it is found.
			for (int i=0; i<this.animator.layerCount; i++) {
				if (this.animator.GetLayerName(i).CompareTo("NormalFace Layer") == 0) {
					this.face_layer_idx = i;
					break;
				}
			}
		}
	}
	
	private void UpdateBehold() {
		if (isPlayBehold) {
			// Without the face layer the fade is held: isPlayBehold stays true and playTime does
			// not advance.
			if (this.face_layer_idx >= 0) {
				float init = 0f;
				float diff = 0f;
				if (isBehold) {
					init = 0f;
					diff = 1f;
				}
				else {
					init = 1f;
					diff = -1f;
				}
				// playTime is normalized to 0..1 against a total of 1. For example, at 0.2 s of
				// 0.4 s the curve gives 0.5.
				this.factor = Easing.CalcEaseInOut(this.playTime / behold_time, init, diff, 1f);
				this.animator.SetLayerWeight(this.face_layer_idx, this.factor);
				this.headLockController.effect = this.factor;
				
				// Clamping makes the last frame apply exactly the end value, and playback stops on
				// the frame after that.
				if (playTime < behold_time) {
					playTime+= Time.deltaTime;
					
					if (playTime> behold_time) {
						playTime= behold_time;
					}
				}
				else {
					isPlayBehold = false;
				}
			}
		}
	}
	
	/// <summary>
	/// じぃー開始時に呼び出す
	/// </summary>
	public void StartBehold() {
		isPlayBehold = true;
		
		isBehold = true;
		playTime = 0f;
	}
	
	/// <summary>
	/// じぃー終了時に呼び出す
	/// </summary>
	public void EndBehold() {
		isPlayBehold = true;
		
		isBehold = false;
		playTime = 0f;
	}
	
	/// <summary>
	/// じぃー状態か
	/// </summary>
	public bool IsBehold() {
		return isBehold;
	}
	
	/// <summary>
	/// じぃーの効果係数0.0-1.0を取得する
	/// </summary>
	public float GetFactor() {
		return factor;
	}
	
	/// <summary>
	/// じぃーを再生中か
	/// </summary>
	public bool IsPlay() {
		return isPlayBehold;
	}
	
	/// <summary>
	/// 指定したステートか？
	/// </summary>
	public bool IsState(string state_name) {
		if (info.IsName(state_name)) {
			return true;
		}
		return false;
	}
}
