/*
 * Holds a GameObject with its Transform, MeshFilter and Renderer. The GameObject constructor fills
 * all three at once; with the empty constructor, set go first and then call CacheComponent.
 */
using System;
using UnityEngine;

/// <summary>
/// 描画対象
/// </summary>
[Serializable]
public class DrawObject
{
	public GameObject	go;
	public DrawObject(){}
	public DrawObject(GameObject gameObject)
	{
		this.go = gameObject;
		this.CacheComponent();
	}

	public Transform	trans					{ get; private set; }
	public MeshFilter	meshFilter				{ get; private set; }
	public Renderer		renderer				{ get; private set; }
	
	public void CacheComponent()
	{
		if (this.go != null)
		{
			this.trans		= this.go.transform;
			this.meshFilter	= this.go.GetComponent< MeshFilter >();
			this.renderer	= this.go.renderer;
		}
	}
}
