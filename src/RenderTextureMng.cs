/*
 * Tracks render textures in two static lists. New creates and records persistent textures that
 * Release destroys, while GetTemporary borrows from Unity's temporary pool and records the loan
 * until ReleaseTemporary returns it. Both release paths first clear RenderTexture.active if it
 * points at the texture being freed. At scene end, ResetableUtil returns every loan still recorded
 * and logs how many there were.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// レンダーテクスチャの生成・解放の窓口
/// New/Release は常駐するテクスチャ、GetTemporary/ReleaseTemporary は一時テクスチャ(プールから借りて返す)。
/// 一時テクスチャの返し忘れはシーン終了時(ResetableUtil)に回収する。
/// </summary>
public static class RenderTextureMng
{
	/// <summary>
	/// シーン終了時に返されていない一時テクスチャを回収する
	/// </summary>
	public class ResetableUtil : Resetable
	{
		public override void OnStartScene_Impl()
		{
		}

		public override void OnEndScene_Impl()
		{
			RenderTextureMng.ReleaseAllTemporary();
		}
	}

	// New で作ったテクスチャ
	static List<RenderTexture> s_textures = new List<RenderTexture>();

	// 貸し出し中の一時テクスチャ
	static List<RenderTexture> s_temporaries = new List<RenderTexture>();

	/// <summary>
	/// レンダーテクスチャの生成。使えないフォーマットは既定のフォーマットで作る
	/// </summary>
	public static RenderTexture New(int width, int height, int depth, RenderTextureFormat format)
	{
		if (!SystemInfo.SupportsRenderTextureFormat(format))
		{
			// Falling back avoids a failed creation, but the caller may get a different format
			// from the one requested, so check rt.format if it matters.
			format = RenderTextureFormat.Default;
		}
		RenderTexture rt = new RenderTexture(width, height, depth, format);
		rt.Create();
		s_textures.Add(rt);
		return rt;
	}

	/// <summary>
	/// New で作ったテクスチャの破棄
	/// </summary>
	public static void Release(RenderTexture rt)
	{
		if (rt == null)
		{
			return;
		}
		// Remove does nothing for a texture not made by New, and that texture is still released
		// and destroyed.
		s_textures.Remove(rt);
		if (RenderTexture.active == rt)
		{
			RenderTexture.active = null;
		}
		rt.Release();
		Object.Destroy(rt);
	}

	public static RenderTexture GetTemporary(int width, int height, int depth)
	{
		return GetTemporary(width, height, depth, RenderTextureFormat.Default);
	}

	/// <summary>
	/// 一時テクスチャを借りる。使い終わったら ReleaseTemporary で返す
	/// </summary>
	public static RenderTexture GetTemporary(int width, int height, int depth, RenderTextureFormat format)
	{
		RenderTexture rt = RenderTexture.GetTemporary(width, height, depth, format);
		s_temporaries.Add(rt);
		return rt;
	}

	public static void ReleaseTemporary(RenderTexture rt)
	{
		if (rt == null)
		{
			return;
		}
		s_temporaries.Remove(rt);
		if (RenderTexture.active == rt)
		{
			RenderTexture.active = null;
		}
		RenderTexture.ReleaseTemporary(rt);
	}

	static void ReleaseAllTemporary()
	{
		// A non-zero count means some caller did not call ReleaseTemporary during the scene.
		if (0 < s_temporaries.Count)
		{
			Debug.LogWarning("RenderTextureMng: " + s_temporaries.Count + " temporary texture(s) not released");
		}
		for (int i = s_temporaries.Count - 1; 0 <= i; --i)
		{
			RenderTexture.ReleaseTemporary(s_temporaries[i]);
		}
		s_temporaries.Clear();
	}
}
