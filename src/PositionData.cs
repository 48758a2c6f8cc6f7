/*
 * Serializable placement values: four slots p1–p4 at positive X and three enemy slots m1–m3 at
 * negative X, which SubPartyData offsets by BasePos. It also holds facing angles, scales, and
 * camera position, pitch and field-of-view arrays that have no initializer and start null.
 */
using UnityEngine;
using System;

/// <summary>
/// 位置情報データのクラスです
/// </summary>
[Serializable]
public class PositionData
{
	public string TYPE = string.Empty;
	public Vector3 BasePos = new Vector3(5,0,0);

	public Vector3 p1Pos = new Vector3(1.5f, 0.0f, 0.0f);
	public Vector3 p2Pos = new Vector3(3.5f, 0.0f, 0.75f);
	public Vector3 p3Pos = new Vector3(5.5f, 0.0f, -0.75f);
	public Vector3 p4Pos = new Vector3(6.5f, 0.0f, 0.75f);
	public float playerRotY = 270;
	public Vector3 pScl = new Vector3(1,1,1);
	public Vector3[] CamPos;
	public float[] CamPitch;
	public float camRotY = 270;
	public float[] Fov;
	public float enemyRotY = 90;
	
	public Vector3 m1Pos = new Vector3(-1.5f, 0.0f, 0.0f);
	public Vector3 m2Pos = new Vector3(-3.5f, 0.0f, 0.75f);
	public Vector3 m3Pos = new Vector3(-5.5f, 0.0f, -0.75f);
	public Vector3 mScl = new Vector3(1.5f,1.5f,1.5f);

}
