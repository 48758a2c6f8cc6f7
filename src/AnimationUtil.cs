/*
 * Controls animation playback for a GameObject hierarchy by setting Animator speeds and starting
 * or pausing ParticleSystems. A shared static speed is reapplied by Play and by the SetSpeed
 * overloads that take no speed. Pausing sets Animator speed to zero instead of disabling
 * components, so Play restores motion by writing globalSpeed back. The nested Resetable subclass
 * puts that shared speed back to 1 at scene start and end.
 */
using UnityEngine;

public class AnimationUtil
{
	/// <summary>
	/// Shared by every overload here; SetSpeed(GameObject, float) overwrites it even when parent is
	/// null.
	/// </summary>
	public static float globalSpeed = 1.0f;

	public static void Play(GameObject parent) {
		foreach(var animator in parent.GetComponentsInChildren<Animator>()) {
			animator.speed = globalSpeed;
		}
		foreach(var ps in parent.GetComponentsInChildren<ParticleSystem>()) {
			ps.Play();
		}
	}
	public static void Play(Animator animator) {
		animator.speed = globalSpeed;
	}
	public static void Pause(GameObject parent) {
		foreach(var animator in parent.GetComponentsInChildren<Animator>()) {
			animator.speed = 0.0f;
		}
		foreach(var ps in parent.GetComponentsInChildren<ParticleSystem>()) {
			ps.Pause();
		}
	}
	public static void Pause(Animator animator) {
		animator.speed = 0.0f;
	}
	public static void SetSpeed(GameObject parent, float speed) {
		globalSpeed = speed;

		if(parent == null) {
			return;
		}
		var animation = parent.GetComponent<Animator>();
		if(animation != null) {
			animation.speed = globalSpeed;
		}
		// Passing true includes inactive children, unlike Play and Pause, so objects activated
		// later already carry the speed.
		foreach(var animator in parent.GetComponentsInChildren<Animator>(true)) {
			animator.speed = globalSpeed;
		}
		foreach(var ps in parent.GetComponentsInChildren<ParticleSystem>(true)) {
			// ParticleSystems take the speed as playbackSpeed but are neither played nor paused
			// here.
			ps.playbackSpeed = globalSpeed;
		}
	}
	public static void SetSpeed(GameObject parent) {
		SetSpeed(parent, globalSpeed);
	}
	public static void SetSpeed(Animator animator, float speed) {
		animator.speed = speed;
	}
	public static void SetSpeed(Animator animator) {
		SetSpeed(animator, globalSpeed);
	}

	public class ResetableUtil : Resetable {
		public override void OnStartScene_Impl() {
			AnimationUtil.globalSpeed = 1.0f;
		}
		public override void OnEndScene_Impl() {
			AnimationUtil.globalSpeed = 1.0f;
		}
	}
}
