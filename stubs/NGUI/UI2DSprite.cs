// Stand-in for the NGUI widget kit: UI2DSprite, a widget that shows a Unity sprite. It keeps the
// sprite and material and fills one quad (or none without a sprite).
using System;
using UnityEngine;

// In the game the kit's widgets stand on the game's EarthUIWidget (render types); built into the
// game's own assembly with NGUI_EARTH_WIDGET, they do so here too.
#if NGUI_EARTH_WIDGET
public class UI2DSprite : EarthUIWidget
#else
public class UI2DSprite : UIWidget
#endif
{
	public enum Type
	{
		Simple,
		Sliced,
		Tiled,
		Filled,
		Advanced,
	}

	public enum Flip
	{
		Nothing,
		Horizontally,
		Vertically,
		Both,
	}

	[SerializeField]
	Sprite mSprite;

	[SerializeField]
	Material mMat;

	[SerializeField]
	Shader mShader;

	[SerializeField]
	Vector4 mBorder = Vector4.zero;

	[SerializeField]
	protected Type mType = Type.Simple;

	[SerializeField]
	protected Flip mFlip = Flip.Nothing;

	[SerializeField]
	bool mFixedAspect = false;

	[SerializeField]
	float mPixelSize = 1f;

	/// <summary>The sprite that will be shown next (a sprite being changed to, e.g. by an animation).</summary>
	public Sprite nextSprite;

	public Type type
	{
		get { return mType; }
		set
		{
			if (mType != value)
			{
				mType = value;
				MarkAsChanged();
			}
		}
	}

	public Flip flip
	{
		get { return mFlip; }
		set
		{
			if (mFlip != value)
			{
				mFlip = value;
				MarkAsChanged();
			}
		}
	}

	public Sprite sprite2D
	{
		get { return mSprite; }
		set
		{
			if (mSprite != value)
			{
				mSprite = value;
				nextSprite = null;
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
				if (mMat == null)
				{
					MarkAsChanged();
				}
			}
		}
	}

	public override Texture mainTexture
	{
		get
		{
			if (mSprite != null)
			{
				return mSprite.texture;
			}
			if (mMat != null)
			{
				return mMat.mainTexture;
			}
			return null;
		}
		set { }
	}

	/// <summary>Whether the shader expects colours with the alpha multiplied in.</summary>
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

	public float pixelSize
	{
		get { return mPixelSize; }
		set
		{
			if (mPixelSize != value)
			{
				mPixelSize = value;
				MarkAsChanged();
			}
		}
	}

	public bool fixedAspect
	{
		get { return mFixedAspect; }
		set
		{
			if (mFixedAspect != value)
			{
				mFixedAspect = value;
				MarkAsChanged();
			}
		}
	}

	/// <summary>The sprite's rectangle on its texture, as 0..1.</summary>
	public Rect uvRect
	{
		get
		{
			Texture tex = mainTexture;
			if (tex != null && mSprite != null && tex.width > 0 && tex.height > 0)
			{
				Rect rect = mSprite.textureRect;
				rect.xMin /= tex.width;
				rect.xMax /= tex.width;
				rect.yMin /= tex.height;
				rect.yMax /= tex.height;
				return rect;
			}
			return new Rect(0f, 0f, 1f, 1f);
		}
	}

	/// <summary>The widget takes the sprite's own size in pixels.</summary>
	public override void MakePixelPerfect()
	{
		base.MakePixelPerfect();
		if (mSprite == null)
		{
			return;
		}
		Rect rect = mSprite.rect;
		int w = Mathf.RoundToInt(rect.width * mPixelSize);
		int h = Mathf.RoundToInt(rect.height * mPixelSize);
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

	/// <summary>One quad over the drawn rectangle with the sprite's UVs.</summary>
	public override void OnFill(BetterList<Vector3> verts, BetterList<Vector2> uvs, BetterList<Color32> cols)
	{
		if (mSprite == null)
		{
			return;
		}
		Color c = color;
		c.a = finalAlpha;
		Color32 c32 = premultipliedAlpha ? NGUITools.ApplyPMA(c) : c;
		Vector4 v = drawingDimensions;
		Rect uv = uvRect;
		float u0 = uv.xMin;
		float u1 = uv.xMax;
		float v0 = uv.yMin;
		float v1 = uv.yMax;
		if (mFlip == Flip.Horizontally || mFlip == Flip.Both)
		{
			float t = u0;
			u0 = u1;
			u1 = t;
		}
		if (mFlip == Flip.Vertically || mFlip == Flip.Both)
		{
			float t = v0;
			v0 = v1;
			v1 = t;
		}
		verts.Add(new Vector3(v.x, v.y));
		verts.Add(new Vector3(v.x, v.w));
		verts.Add(new Vector3(v.z, v.w));
		verts.Add(new Vector3(v.z, v.y));
		uvs.Add(new Vector2(u0, v0));
		uvs.Add(new Vector2(u0, v1));
		uvs.Add(new Vector2(u1, v1));
		uvs.Add(new Vector2(u1, v0));
		cols.Add(c32);
		cols.Add(c32);
		cols.Add(c32);
		cols.Add(c32);
	}
}
