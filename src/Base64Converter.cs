/*
 * Converts text to and from Base64 through the character encoding named in the constructor, so a
 * round trip needs the same encoding for Encode and Decode.
 */
using System;
using UnityEngine;

// String→Base64
public class Base64Converter
{
	private System.Text.Encoding enc;
	
	public Base64Converter(string encStr)
	{
		// Encoding.GetEncoding throws for a name the runtime does not know.
		enc = System.Text.Encoding.GetEncoding(encStr);
	}

	// エンコード
	public string Encode(string str)
	{
		//文字列をバイト型配列に変換
		byte[] raw = enc.GetBytes(str);
		return Convert.ToBase64String(raw);
	}
	
	// デコード
	public string Decode(string str)
	{
		byte[] raw = Convert.FromBase64String(str);
		return enc.GetString(raw);
	}
}
