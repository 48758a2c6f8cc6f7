// Stand-in for the NGUI widget kit: UIFont, a font asset for labels (a bitmap font, or a
// reference to a dynamic font). It keeps its settings; glyphs are not read.
using UnityEngine;

public class UIFont : MonoBehaviour
{
	[SerializeField]
	Material mMat;

	[SerializeField]
	Rect mUVRect = new Rect(0f, 0f, 1f, 1f);

	[SerializeField]
	UIFont mReplacement;

	[SerializeField]
	Font mDynamicFont;

	[SerializeField]
	int mDynamicFontSize = 16;

	[SerializeField]
	int mDefaultSize = 16;

	/// <summary>Another font that stands in for this one (its settings are read instead).</summary>
	public UIFont replacement
	{
		get { return mReplacement; }
		set
		{
			UIFont rep = value;
			if (rep == this)
			{
				rep = null;
			}
			mReplacement = rep;
		}
	}

	public Material material
	{
		get
		{
			if (mReplacement != null)
			{
				return mReplacement.material;
			}
			if (mDynamicFont != null && mMat == null)
			{
				return mDynamicFont.material;
			}
			return mMat;
		}
		set
		{
			if (mReplacement != null)
			{
				mReplacement.material = value;
			}
			else if (mMat != value)
			{
				mMat = value;
			}
		}
	}

	public Texture2D texture
	{
		get
		{
			Material mat = material;
			return (mat != null) ? mat.mainTexture as Texture2D : null;
		}
	}

	public Rect uvRect
	{
		get { return (mReplacement != null) ? mReplacement.uvRect : mUVRect; }
		set
		{
			if (mReplacement != null)
			{
				mReplacement.uvRect = value;
			}
			else
			{
				mUVRect = value;
			}
		}
	}

	public bool isDynamic
	{
		get { return (mReplacement != null) ? mReplacement.isDynamic : (mDynamicFont != null); }
	}

	public Font dynamicFont
	{
		get { return (mReplacement != null) ? mReplacement.dynamicFont : mDynamicFont; }
		set
		{
			if (mReplacement != null)
			{
				mReplacement.dynamicFont = value;
			}
			else
			{
				mDynamicFont = value;
			}
		}
	}

	public int defaultSize
	{
		get
		{
			if (mReplacement != null)
			{
				return mReplacement.defaultSize;
			}
			return isDynamic ? mDynamicFontSize : mDefaultSize;
		}
		set
		{
			if (mReplacement != null)
			{
				mReplacement.defaultSize = value;
			}
			else if (isDynamic)
			{
				mDynamicFontSize = value;
			}
			else
			{
				mDefaultSize = value;
			}
		}
	}

	/// <summary>Whether the font's glyphs are packed into colour channels (never, here).</summary>
	public bool packedFontShader
	{
		get { return false; }
	}

	public bool premultipliedAlphaShader
	{
		get
		{
			Material mat = material;
			return mat != null && mat.shader != null && mat.shader.name.Contains("Premultiplied");
		}
	}
}
