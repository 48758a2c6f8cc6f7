/*
 * Holds one raycast result; distance starts at infinity, so any real hit is nearer.
 */
using UnityEngine;

public class NRaycastHit
{
	public Transform transform;
    public Transform subTransform;
	public string terrainName;
	public bool intersect;
	public Vector3 point = Vector3.zero;
	// UVに該当するテリトリ座標
	public Vector2 uv = Vector3.zero;
	// テリトリまでの距離
	public float distance = Mathf.Infinity;

	public NRaycastHit(){}
}
