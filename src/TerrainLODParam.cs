/*
 * Holds a camera distance maximum, minimum and margin for terrain LOD, set once in the constructor
 * and read-only afterwards because the setters are private.
 */
using UnityEngine;

public class TerrainLODParam
{
	private float _cameraLengthMax;
	private float _cameraLengthMin;
	private float _cameraLengthMargin;

	public TerrainLODParam(float camLenMax, float camLenMin, float camLenMgn)
	{
		cameraLengthMax	 = camLenMax;
		cameraLengthMin	 = camLenMin;
		cameraLengthMargin  = camLenMgn;
	}
	public float cameraLengthMax
	{
		get { return _cameraLengthMax; }
		private set { _cameraLengthMax = value; }
	}
	public float cameraLengthMin
	{
		get { return _cameraLengthMin; }
		private set { _cameraLengthMin = value; }
	}
	public float cameraLengthMargin
	{
		get { return _cameraLengthMargin; }
		private set { _cameraLengthMargin = value; }
	}
}
