/*
 * Holds avatar layout for three party slots in a ScriptableObject loaded from Resources, and
 * applies it to a home character. SetupAvatar reads the character's party order and looks up that
 * slot's position, scale, Y rotation, idle motion and animation speed through the order-based
 * lookups. It then writes these to the character's root transform and avatar. Orders other than 1
 * to 3 fall back to neutral defaults.
 */
using UnityEngine;

public class PartyTopAvatarSettings : ScriptableObject
{
	[SerializeField]
	Settings avatar1;

	[SerializeField]
	Settings avatar2;

	[SerializeField]
	Settings avatar3;


	/// <summary>
	/// Serializable so each slot's values can be edited in the inspector; rotation is a Y angle in
	/// degrees limited to -360..360, and animSpeed is limited to 0..2.
	/// </summary>
	[System.Serializable]
	class Settings
	{
		public Vector3 position = Vector3.zero;
		public Vector3 scale = Vector3.one;
		[Range(-360.0f, 360.0f)]
		public float rotation;
		[Range(0.0f, 2.0f)]
		public float animSpeed = 1.0f;
		public Earth.PartyUI.HomeChara.IdleMotionType idleMotion = Earth.PartyUI.HomeChara.IdleMotionType.Player;
	}


	public static PartyTopAvatarSettings LoadSettings()
	{
		// Resources.Load returns null when no asset of this name and type exists in a Resources
		// folder.
		return Resources.Load<PartyTopAvatarSettings>("PartyTopAvatarSettings");
	}


	public Vector3 avatarPosition( int order)
	{
		switch( order)
		{
		case 1: return avatar1.position;
		case 2: return avatar2.position;
		case 3: return avatar3.position;
		}

		// Any order outside 1 to 3 gets the origin; the other lookups likewise return unit scale,
		// zero rotation, speed 1 and the Player motion.
		return Vector3.zero;
	}

	public Vector3 avatarScale( int order)
	{
		switch( order)
		{
		case 1: return avatar1.scale;
		case 2: return avatar2.scale;
		case 3: return avatar3.scale;
		}

		return Vector3.one;
	}

	public float avatarRotation( int order)
	{
		switch( order)
		{
		case 1: return avatar1.rotation;
		case 2: return avatar2.rotation;
		case 3: return avatar3.rotation;
		}

		return 0.0f;
	}

	public float avatarAnimSpeed( int order)
	{
		switch( order)
		{
		case 1: return avatar1.animSpeed;
		case 2: return avatar2.animSpeed;
		case 3: return avatar3.animSpeed;
		}

		return 1.0f;
	}


	public Earth.PartyUI.HomeChara.IdleMotionType avatarMotion( int order )
	{
		switch( order)
		{
		case 1: return avatar1.idleMotion;
		case 2: return avatar2.idleMotion;
		case 3: return avatar3.idleMotion;
		}

		return Earth.PartyUI.HomeChara.IdleMotionType.Player;
	}


	public void SetupAvatar( Earth.PartyUI.HomeChara chara )
	{
		int order = chara.partyOrder;
		Transform rootTrans = chara.rootTrans;

		rootTrans.localPosition = this.avatarPosition( order);
		rootTrans.localScale = this.avatarScale( order);
		// Only the Y axis is rotated; for example, a slot rotation of 30 gives Euler angles (0,
		// 30, 0).
		rootTrans.localEulerAngles = new Vector3(0.0f, this.avatarRotation( order), 0.0f);

		chara.ChangeIdleMotion( this.avatarMotion( order) );


		AnimationUtil.SetSpeed(chara.avatarObject, this.avatarAnimSpeed( order) );
	}


	// *******************************************

	// パーティ1
	public Vector3 avatar1Position
	{
		// These per-slot getters return the raw serialized values, without going through the order
		// switch.
		get { return avatar1.position;}
	}

	public Vector3 avatar1Scale
	{
		get { return avatar1.scale; }
	}

	public float avatar1Rotation
	{
		get { return avatar1.rotation; }
	}

	public float avatar1AnimSpeed
	{
		get { return avatar1.animSpeed; }
	}

	public Earth.PartyUI.HomeChara.IdleMotionType avatar1IdleMotion
	{
		get { return avatar1.idleMotion; }
	}

	// パーティ2
	public Vector3 avatar2Position
	{
		get { return avatar2.position;}
	}

	public Vector3 avatar2Scale
	{
		get { return avatar2.scale; }
	}

	public float avatar2Rotation
	{
		get { return avatar2.rotation; }
	}

	public float avatar2AnimSpeed
	{
		get { return avatar2.animSpeed; }
	}

	public Earth.PartyUI.HomeChara.IdleMotionType avatar2IdleMotion
	{
		get { return avatar2.idleMotion; }
	}


	// パーティ3
	public Vector3 avatar3Position
	{
		get { return avatar3.position;}
	}

	public Vector3 avatar3Scale
	{
		get { return avatar3.scale; }
	}

	public float avatar3Rotation
	{
		get { return avatar3.rotation; }
	}

	public float avatar3AnimSpeed
	{
		get { return avatar3.animSpeed; }
	}

	public Earth.PartyUI.HomeChara.IdleMotionType avatar3IdleMotion
	{
		get { return avatar3.idleMotion; }
	}

}
