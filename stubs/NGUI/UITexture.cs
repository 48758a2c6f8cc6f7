// Stand-in for the NGUI widget kit: UITexture, a widget that shows a texture. It keeps the
// texture, material and UV rectangle and fills one quad.
using System;
using UnityEngine;

// In the game the kit's widgets stand on the game's EarthUIWidget (render types); built into the
// game's own assembly with NGUI_EARTH_WIDGET, they do so here too.
#if NGUI_EARTH_WIDGET
public class UITexture : EarthUIWidget
#else
public class UITexture : UIWidget
#endif
{
	[SerializeField]
	Rect mRect = new Rect(0f, 0f, 1f, 1f);

	[SerializeField]
	Texture mTexture;

	[SerializeField]
	Material mMat;

	[SerializeField]
	Shader mShader;

	[SerializeField]
	Vector4 mBorder = Vector4.zero;

	public override Texture mainTexture
	{
		get
		{
			if (mTexture != null)
			{
				return mTexture;
			}
			if (mMat != null)
			{
				return mMat.mainTexture;
			}
			return null;
		}
		set
		{
			if (mTexture != value)
			{
				mTexture = value;
				MarkAsChanged();
			}
		}
	}

	public override Material material
	{
		get { return mMat; }
		set
		{
			if (mMat != value)
			{
				mShader = null;
				mMat = value;
				MarkAsChanged();
			}
		}
	}

	public override Shader shader
	{
		get
		{
			if (mMat != null)
			{
				return mMat.shader;
			}
			if (mShader == null)
			{
				mShader = Shader.Find("Unlit/Transparent Colored");
			}
			return mShader;
		}
		set
		{
			if (mShader != value)
			{
				mShader = value;
				mMat = null;
				MarkAsChanged();
			}
		}
	}

	public virtual bool premultipliedAlpha
	{
		get
		{
			Shader sh = shader;
			return sh != null && sh.name != null && sh.name.Contains("Premultiplied");
		}
	}

	public override Vector4 border
	{
		get { return mBorder; }
		set
		{
			if (mBorder != value)
			{
				mBorder = value;
				MarkAsChanged();
			}
		}
	}

	/// <summary>The part of the texture shown, as 0..1.</summary>
	public Rect uvRect
	{
		get { return mRect; }
		set
		{
			if (mRect != value)
			{
				mRect = value;
				MarkAsChanged();
			}
		}
	}

	/// <summary>The widget takes the shown part's size in texels.</summary>
	public override void MakePixelPerfect()
	{
		base.MakePixelPerfect();
		Texture tex = mainTexture;
		if (tex == null)
		{
			return;
		}
		int w = Mathf.RoundToInt(tex.width * mRect.width);
		int h = Mathf.RoundToInt(tex.height * mRect.height);
		if ((w & 1) == 1)
		{
			++w;
		}
		if ((h & 1) == 1)
		{
			++h;
		}
		width = w;
		height = h;
	}

	public override void OnFill(BetterList<Vector3> verts, BetterList<Vector2> uvs, BetterList<Color32> cols)
	{
		if (mainTexture == null && mMat == null)
		{
			return;
		}
		Color c = color;
		c.a = finalAlpha;
		Color32 c32 = premultipliedAlpha ? NGUITools.ApplyPMA(c) : c;
		Vector4 v = drawingDimensions;
		verts.Add(new Vector3(v.x, v.y));
		verts.Add(new Vector3(v.x, v.w));
		verts.Add(new Vector3(v.z, v.w));
		verts.Add(new Vector3(v.z, v.y));
		uvs.Add(new Vector2(mRect.xMin, mRect.yMin));
		uvs.Add(new Vector2(mRect.xMin, mRect.yMax));
		uvs.Add(new Vector2(mRect.xMax, mRect.yMax));
		uvs.Add(new Vector2(mRect.xMax, mRect.yMin));
		cols.Add(c32);
		cols.Add(c32);
		cols.Add(c32);
		cols.Add(c32);
	}
}
