/*
 * Bundles a byte array with the texture width and height it is meant to fill. The dimensions are
 * fixed once constructed.
 */
using UnityEngine;

/// <summary>
/// GPUに渡す時のデータとして使用
/// </summary>
public class RawData
{
	public RawData(byte[] _data, int _textureWidth, int _textureHeight)
	{
		this.data = _data;
		this.textureWidth = _textureWidth;
		this.textureHeight = _textureHeight;
	}

	public byte[]	data;

	public int textureWidth	{ get; private set; }	//!<	land,heightテクスチャの解像度 x
	public int textureHeight{ get; private set; }	//!<	land,heightテクスチャの解像度 y
}
