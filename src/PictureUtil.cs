/*
 * Estimates a texture's memory use in bytes. A Texture2D sums every mip level using its format's
 * bits per pixel, a RenderTexture uses its format's bytes per pixel plus its depth bits, and any
 * other texture counts 4 bytes per pixel.
 */
using UnityEngine;

/// <summary>
/// 画像関連のユーティリティ
/// </summary>
public static class PictureUtil
{
	/// <summary>
	/// テクスチャが使うメモリのバイト数（ミップマップ込み）。RenderTextureは深度バッファも含む。
	/// </summary>
	public static int CalculateTextureSizeBytes(Texture tex)
	{
		if(tex == null)
		{
			return 0;
		}
		int width = tex.width;
		int height = tex.height;

		Texture2D tex2d = tex as Texture2D;
		if(tex2d != null)
		{
			int bits = GetBitsPerPixel(tex2d.format);
			long size = 0;
			for(int mip = 0; mip < tex2d.mipmapCount; mip++)
			{
				// Each mip level halves both sides but never goes below 1 pixel; for example,
				// 256x64 gives 4x1 at level 6, 2x1 at level 7 and 1x1 at level 8.
				long w = Mathf.Max(1, width >> mip);
				long h = Mathf.Max(1, height >> mip);
				// Multiplying before dividing by 8 keeps sub-byte formats exact; a 4x4 DXT1 mip is
				// 16*4/8 = 8 bytes.
				size += w * h * bits / 8;
			}
			return (int)size;
		}

		RenderTexture rt = tex as RenderTexture;
		if(rt != null)
		{
			// depth is given in bits, so a 24-bit depth buffer adds 3 bytes to a default-format
			// pixel's 4, making 7 bytes in all.
			int bytes = GetBytesPerPixel(rt.format) + rt.depth / 8;
			return width * height * bytes;
		}

		// その他は32bitとみなす
		return width * height * 4;
	}

	static int GetBitsPerPixel(TextureFormat format)
	{
		switch(format)
		{
		case TextureFormat.Alpha8:
			return 8;
		case TextureFormat.ARGB4444:
		case TextureFormat.RGBA4444:
		case TextureFormat.RGB565:
			return 16;
		case TextureFormat.RGB24:
			return 24;
		case TextureFormat.DXT1:
		case TextureFormat.PVRTC_RGB4:
		case TextureFormat.PVRTC_RGBA4:
		case TextureFormat.ETC_RGB4:
		case TextureFormat.ATC_RGB4:
			return 4;
		case TextureFormat.PVRTC_RGB2:
		case TextureFormat.PVRTC_RGBA2:
			return 2;
		case TextureFormat.DXT5:
		case TextureFormat.ATC_RGBA8:
			return 8;
		default:
			// Formats not listed here, such as RGBA32, count as 32 bits.
			return 32;
		}
	}

	static int GetBytesPerPixel(RenderTextureFormat format)
	{
		switch(format)
		{
		case RenderTextureFormat.Depth:
		case RenderTextureFormat.Shadowmap:
			return 0;
		case RenderTextureFormat.R8:
			return 1;
		case RenderTextureFormat.RGB565:
		case RenderTextureFormat.ARGB4444:
		case RenderTextureFormat.ARGB1555:
		case RenderTextureFormat.RHalf:
			return 2;
		case RenderTextureFormat.ARGBHalf:
		case RenderTextureFormat.DefaultHDR:
		case RenderTextureFormat.RGFloat:
			return 8;
		case RenderTextureFormat.ARGBFloat:
			return 16;
		default:
			return 4;
		}
	}
}
