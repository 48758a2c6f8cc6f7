/*
 * Stores placement tuning for up to four party avatars in a Unity asset and applies it to a
 * character. SetupAvatar reads the character's party order and uses the order-indexed getters to
 * look up that slot's position, scale, yaw and idle motion. It writes the first three to the
 * character's root transform, then switches the idle motion. Orders outside 1–4 get neutral
 * defaults rather than an error.
 */
using UnityEngine;
using System;
using Object = UnityEngine.Object;
using Earth.PartyUI;

public class MultiPartyAvatarSettings : ScriptableObject
{
	[Serializable]
	private class Settings {
		public Vector3 position = Vector3.zero;
		public Vector3 scale = Vector3.one;

		[Range(-360f, 360f)]
		public float rotation;

		[Range(0f, 2f)]
		public float animSpeed = 1f;

		public HomeChara.IdleMotionType idleMotion = HomeChara.IdleMotionType.Player;
	}

	[SerializeField] private Settings avatar1;
	[SerializeField] private Settings avatar2;
	[SerializeField] private Settings avatar3;
	[SerializeField] private Settings avatar4;


	/// <summary>
	/// Resources.Load finds the asset by this name under a Resources folder and returns null if
	/// none exists, so callers must handle null.
	/// </summary>
	public static MultiPartyAvatarSettings LoadSettings() {
		return Resources.Load<MultiPartyAvatarSettings>("MultiPartyAvatarSettings");
	}

	/// <summary>
	/// Order is 1-based; order 0 or 5 falls through to Vector3.zero.
	/// </summary>
	public Vector3 avatarPosition(int order) {
		switch (order) {
		case 1: return avatar1.position;
		case 2: return avatar2.position;
		case 3: return avatar3.position;
		case 4: return avatar4.position;
		default: return Vector3.zero;
		}
	}

	/// <summary>
	/// Unknown orders return Vector3.one, so an unplaced avatar keeps unit scale instead of
	/// shrinking to nothing.
	/// </summary>
	public Vector3 avatarScale(int order) {
		switch (order) {
		case 1: return avatar1.scale;
		case 2: return avatar2.scale;
		case 3: return avatar3.scale;
		case 4: return avatar4.scale;
		default: return Vector3.one;
		}
	}

	public float avatarRotation(int order) {
		switch (order) {
		case 1: return avatar1.rotation;
		case 2: return avatar2.rotation;
		case 3: return avatar3.rotation;
		case 4: return avatar4.rotation;
		default: return 0f;
		}
	}

	public float avatarAnimSpeed(int order) {
		switch (order) {
		case 1: return avatar1.animSpeed;
		case 2: return avatar2.animSpeed;
		case 3: return avatar3.animSpeed;
		case 4: return avatar4.animSpeed;
		default: return 1f;
		}
	}

	public HomeChara.IdleMotionType avatarMotion(int order) {
		switch (order) {
		case 1: return avatar1.idleMotion;
		case 2: return avatar2.idleMotion;
		case 3: return avatar3.idleMotion;
		case 4: return avatar4.idleMotion;
		default: return HomeChara.IdleMotionType.Player;
		}
	}

	/// <summary>
	/// Values are set in local space, relative to the root's parent. For order 2 with rotation 90,
	/// localEulerAngles becomes (0, 90, 0).
	/// </summary>
	public void SetupAvatar(HomeChara chara) {
		var order = chara.partyOrder;
		var trans = chara.rootTrans;
		
		trans.localPosition = avatarPosition(order);
		trans.localScale = avatarScale(order);
		trans.localEulerAngles = new Vector3(0f, avatarRotation(order), 0f);
		chara.ChangeIdleMotion(avatarMotion(order));
	}


	/// <summary>
	/// Per-slot accessors return the same values as the order-indexed getters for orders 1–4.
	/// </summary>
	public Vector3 avatar1Position { get { return avatar1.position; } }
	public Vector3 avatar1Scale { get { return avatar1.scale; } }
	public float avatar1Rotation { get { return avatar1.rotation; } }
	public float avatar1AnimSpeed { get { return avatar1.animSpeed; } }
	public HomeChara.IdleMotionType avatar1IdleMotion { get { return avatar1.idleMotion; } }

	public Vector3 avatar2Position { get { return avatar2.position; } }
	public Vector3 avatar2Scale { get { return avatar2.scale; } }
	public float avatar2Rotation { get { return avatar2.rotation; } }
	public float avatar2AnimSpeed { get { return avatar2.animSpeed; } }
	public HomeChara.IdleMotionType avatar2IdleMotion { get { return avatar2.idleMotion; } }

	public Vector3 avatar3Position { get { return avatar3.position; } }
	public Vector3 avatar3Scale { get { return avatar3.scale; } }
	public float avatar3Rotation { get { return avatar3.rotation; } }
	public float avatar3AnimSpeed { get { return avatar3.animSpeed; } }
	public HomeChara.IdleMotionType avatar3IdleMotion { get { return avatar3.idleMotion; } }

	public Vector3 avatar4Position { get { return avatar4.position; } }
	public Vector3 avatar4Scale { get { return avatar4.scale; } }
	public float avatar4Rotation { get { return avatar4.rotation; } }
	public float avatar4AnimSpeed { get { return avatar4.animSpeed; } }
	public HomeChara.IdleMotionType avatar4IdleMotion { get { return avatar4.idleMotion; } }
}
