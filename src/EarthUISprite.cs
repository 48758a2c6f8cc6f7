/*
 * Draws a Unity Sprite through NGUI widget geometry instead of through the SpriteRenderer. It
 * picks a shader from the render type, an optional mask and an optional blink texture, and shares
 * materials between instances through a static reference-counted cache keyed by atlas and shader
 * name. Each LateUpdate reads the sprite, color, size, depth and blink settings from the
 * SpriteRenderer and the public fields, and hides the renderer. It then rebuilds the material when
 * the sprite or blink texture changed, or only refreshes the blink shader values when other blink
 * settings changed. OnFill emits a single quad or a nine-slice grid, optionally with tiled middle
 * parts, according to the sprite info looked up by name. Every material taken from LoadMaterial
 * has to be handed back through UnloadMaterial so the shared count can reach zero.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// Displays a sprite within the scene.
/// </summary>

[RequireComponent(typeof(SpriteRenderer))]
[ExecuteInEditMode]
public class EarthUISprite : UI2DSprite
{
	/// <summary>
	/// Hook that supplies a mask texture for a sprite whose info has hasMask. LoadMaterial calls it
	/// only when it is assigned, and Clear sets it back to null.
	/// </summary>
	public delegate Texture2D GetMaskDelegate(string spritename, EarthUISpriteInfo info);

	/// <summary>
	/// Shared materials keyed by "spr=&lt;atlas&gt;,sdr=&lt;shader&gt;". The dictionary is created
	/// on the first shared load and set back to null whenever it becomes empty, so every reader
	/// checks it for null first.
	/// </summary>
	static Dictionary<string, EarthUISpriteMaterial> m_materials = null;

	/// <summary>
	/// Cache entry that pairs a material with the number of LoadMaterial calls that received it. A
	/// new entry starts at one.
	/// </summary>
	class EarthUISpriteMaterial
	{
		public EarthUISpriteMaterial(Material mat)
		{ this.mat = mat; count = 1; }
		
		public Material mat;
		public int count;
	};

	public static GetMaskDelegate GetMask = null;

	/// <summary>
	/// Static scratch arrays for the four grid lines, in position and in UV. They hold meaningful
	/// values only during a single FillWindow call.
	/// </summary>
	static Vector2[] m_tempPos = new Vector2[4];
	static Vector2[] m_tempUVs = new Vector2[4];

	/// <summary>
	/// When this is set, Create instantiates the prefab instead of creating a bare widget.
	/// </summary>
	public static GameObject prefabSprite = null;


	/// <summary>
	/// Destroys every cached material whatever its count and drops the mask hook. Components that
	/// hold one of those materials see it as a destroyed object afterwards.
	/// </summary>
	public static void Clear()
	{
		UnloadMaterialAll();
		GetMask = null;
	}

	/// <summary>
	/// Looks up the sprite info by name and uses its atlasName, or the sprite info name when that
	/// is empty, as the key. It then picks a shader and either returns the cached material with its
	/// count raised, or creates a new one. Sharing applies only when share is true and blink is
	/// null, so a blink material is always new and belongs to the caller. The result is null for a
	/// null sprite or when Shader.Find finds nothing, and in that case nothing is cached.
	/// </summary>
	public static Material LoadMaterial(bool share, Sprite spr, EarthUIWidget.eRenderType renderType, Texture2D blink = null)
	{
		Material rtn = null;
		if(spr != null)
		{
			Texture2D mask = null;
			string spriteinfoname = GetSpriteInfoName(spr);
			EarthUISpriteInfo info = GetSpriteInfo(spriteinfoname);

			string atlas = info != null ? info.atlasName : null;
			if(string.IsNullOrEmpty(atlas)) atlas = spriteinfoname;

			// generate mask texture
			if(info != null && info.hasMask && GetMask != null)
			{
				mask = GetMask(spriteinfoname, info);
			}

			// find shader
			string shaderName = null;
			// A blink texture overrides the render type. For example, Add combined with a blink
			// texture still gets a blink shader, not the additive one.
			if(blink != null)
			{
				shaderName = mask != null ? "Custom/UISpriteWithMaskBlink" : "Custom/UISpriteSimpleBlink";
			}
			else
			{
				switch(renderType)
				{
				// The additive shader has no mask variant in this choice. A mask from GetMask is
				// still set on the material further down.
				case EarthUIWidget.eRenderType.Add:
					shaderName = "Custom/UISpriteAdditive";
					break;
				case EarthUIWidget.eRenderType.ZOffset:
					shaderName = mask != null ? "Custom/UISpriteWithMaskZOffset" : "Custom/UISpriteSimpleZOffset";
					break;
				case EarthUIWidget.eRenderType.Scaling:
					shaderName = mask != null ? "Custom/UISpriteWithMaskScaling" : "Custom/UISpriteSimpleScaling";
					break;
				default:
					shaderName = mask != null ? "Custom/UISpriteWithMask" : "Custom/UISpriteSimple";
					break;
				}
			}

			// Example: atlas "ui_main" with the default render type and no mask gives
			// "spr=ui_main,sdr=Custom/UISpriteSimple". Every shared load with the same atlas and
			// shader therefore receives the same material.
			string nameParam = "spr=" + atlas + ",sdr=" + shaderName;

			bool bNew = true;
			if(share && blink == null)
			{
				if(m_materials == null) m_materials = new Dictionary<string, EarthUISpriteMaterial>();
				EarthUISpriteMaterial t;
				if(m_materials.TryGetValue(nameParam, out t))
				{
					rtn = t.mat;
					t.count++;
					bNew = false;
				}
			}
			if(bNew)
			{
				Shader shader = !string.IsNullOrEmpty(shaderName) ? Shader.Find(shaderName) : null;
				if(shader != null)
				{
					rtn = new Material(shader);
					// DontSave keeps the runtime material out of saved scenes, so it has to be
					// destroyed explicitly through the unload methods.
					rtn.hideFlags = HideFlags.DontSave | HideFlags.NotEditable;
					if(spr != null) rtn.mainTexture = spr.texture;
					if(mask != null)
					{
						EarthUIUtil.InitNameId();
						rtn.SetTexture(EarthUIUtil.NameId_MaskTex, mask);
					}
					// This is the same condition as the lookup above, so m_materials already
					// exists when the new entry is added.
					if(share && blink == null)
					{
						m_materials.Add(nameParam, new EarthUISpriteMaterial(rtn));
					}
				}
			}
		}

		return rtn;
	}

	static void UnloadMaterialImpl(Material mat)
	{
		if(mat != null) NGUITools.DestroyImmediate(mat, false);
	}

	/// <summary>
	/// Takes one reference off a cached material and destroys it when the count reaches zero. A
	/// material that is not in the cache is left untouched. The loop breaks right after Remove, so
	/// the dictionary is never enumerated after it has been modified.
	/// </summary>
	public static void UnloadMaterial(Material mat)
	{
		if(mat != null && m_materials != null)
		{
			foreach(KeyValuePair<string, EarthUISpriteMaterial> p in m_materials)
			{
				if(p.Value.mat == mat)
				{
					p.Value.count--;
					if(p.Value.count == 0)
					{
						m_materials.Remove(p.Key);
						UnloadMaterialImpl(mat);
					}
					break;
				}
			}

			if(m_materials.Count == 0)
			{
				m_materials = null;
			}
		}
	}

	/// <summary>
	/// Removes and destroys the first cached material whose main texture is tex, whatever its
	/// count. A component holding it then sees a destroyed object, which Unity compares equal to
	/// null, so its next LateUpdate loads a new material.
	/// </summary>
	public static void DestroyMaterial(Texture tex)
	{
		if(tex != null && m_materials != null)
		{
			foreach(KeyValuePair<string, EarthUISpriteMaterial> p in m_materials)
			{
				if(p.Value.mat != null && p.Value.mat.mainTexture == tex)
				{
					m_materials.Remove(p.Key);
					UnloadMaterialImpl(p.Value.mat);
					break;
				}
			}

			if(m_materials.Count == 0)
			{
				m_materials = null;
			}
		}
	}

	/// <summary>
	/// Destroys every cached material whatever its count and discards the cache.
	/// </summary>
	public static void UnloadMaterialAll()
	{
		if(m_materials != null)
		{
			foreach(KeyValuePair<string, EarthUISpriteMaterial> p in m_materials)
			{
				UnloadMaterialImpl(p.Value.mat);
			}

			m_materials.Clear();
			m_materials = null;
		}
	}

	public static EarthUISpriteInfo GetSpriteInfo(Sprite spr)
	{
		return GetSpriteInfo(GetSpriteInfoName(spr));
	}

	/// <summary>
	/// Returns null for an empty name, when the info manager has no instance, or for a name that
	/// starts with "[a]". Such sprites therefore fall back to Simple filling.
	/// </summary>
	public static EarthUISpriteInfo GetSpriteInfo(string spriteInfoName)
	{
		if(string.IsNullOrEmpty(spriteInfoName)) return null;
		if(!EarthUISpriteInfoMng.isInstance) return null;
		if(spriteInfoName.StartsWith("[a]")) return null;

		return EarthUISpriteInfoMng.instance.GetInfo(spriteInfoName);
	}

	public static string GetSpriteInfoName(Sprite spr)
	{
		if(spr == null) return null;
		// Strips a leading "uiapp_", so "uiapp_button" and "button" both resolve to the info entry
		// "button".
		return spr.name.StartsWith("uiapp_") ? spr.name.Substring(6) : spr.name;
	}


	//! member

	EarthUISpriteInfo m_spriteInfo;
	/// <summary>
	/// Cached lookup of the sprite info. It is cleared when there is no sprite and looked up again
	/// on any access while it is null. The sprite2D setter refreshes it whenever the sprite
	/// changes.
	/// </summary>
	public EarthUISpriteInfo spriteInfo
	{
		get
		{
			if(sprite2D == null)
			{
				m_spriteInfo = null;
			}
			else if(m_spriteInfo == null)
			{
				m_spriteInfo = GetSpriteInfo(sprite2D);
			}

			return m_spriteInfo;
		}
	}

	/// <summary>
	/// Hides the base property so that setting a different sprite also refreshes the info and
	/// clears the cached pivot. Assigning the same sprite again does nothing.
	/// </summary>
	public new Sprite sprite2D
	{
		get { return base.sprite2D; }
		set
		{
			if(base.sprite2D != value)
			{
				base.sprite2D = value;
				m_spriteInfo = GetSpriteInfo(value);
				m_pivotOffset = null;
			}
		}
	}

	/// <summary>
	/// Float size requests, where zero means unused. LateUpdate rounds a non-zero value into width
	/// or height, and m_sizeLog remembers the last value applied so it can tell which side changed.
	/// </summary>
	public float fWidth;
	public float fHeight;
	/// <summary>
	/// Float depth request. It is rounded into depth whenever it differs from m_nextDepthLog, and
	/// the first update seeds it from the current depth.
	/// </summary>
	[HideInInspector] public float nextDepth;
	float? m_nextDepthLog;
	Vector2? m_pivotOffset;
	Vector2 m_sizeLog = Vector2.zero;

	/// <summary>
	/// The pivot fields are read only when m_useOriginalPivot is true. Each setter clears the
	/// cached pivot so the next access recomputes it.
	/// </summary>
	[SerializeField][HideInInspector] protected float m_pivotX = 0.5f;
	public float pivotX { get { return m_pivotX; } set { m_pivotX = value; m_pivotOffset = null; } }
	[SerializeField][HideInInspector] protected float m_pivotY = 0.5f;
	public float pivotY { get { return m_pivotY; } set { m_pivotY = value; m_pivotOffset = null; } }
	[SerializeField][HideInInspector] protected bool m_useOriginalPivot;
	public bool useOriginalPivot { get { return m_useOriginalPivot; } set { m_useOriginalPivot = value; m_pivotOffset = null; } }
	/// <summary>
	/// Texels trimmed from the sprite rect: x and y at the minimum edges, z and w at the maximum
	/// edges. They shrink the UV rect and serve as minimum padding in both fill paths.
	/// </summary>
	Vector4 m_cutBorder = Vector4.zero;
	public Vector4 cutBorder { get { return m_cutBorder; } set { m_cutBorder = value; } }
	Color m_spriteColor = Color.white;
	/// <summary>
	/// LateUpdate keeps this value in step with the widget color, and the setter writes through to
	/// color only when the value changes.
	/// </summary>
	public Color spriteColor { get { return m_spriteColor; } set { if(m_spriteColor != value) { m_spriteColor = value; color = m_spriteColor; } } }

	SpriteRenderer m_spriteRenderer;
	/// <summary>
	/// Cached GetComponent. RequireComponent makes sure a SpriteRenderer exists on the object.
	/// </summary>
	public SpriteRenderer spriteRenderer
	{
		get
		{
			if(m_spriteRenderer == null)
			{
				m_spriteRenderer = GetComponent<SpriteRenderer>();
			}

			return m_spriteRenderer;
		}
	}

	public override Vector2 pivotOffset
	{
		get
		{
			if(sprite2D == null)
			{
				return base.pivotOffset;
			}

			if(!m_pivotOffset.HasValue)
			{
				Vector2 v;
				// Without the original pivot, the pivot is derived from the sprite bounds; with
				// it, from pivotX and pivotY.
				if(!m_useOriginalPivot)
				{
					Bounds b = sprite2D.bounds;
					// Gives the pivot as a fraction of the bounds, e.g. extents 50, center 0, size
					// 100 gives 0.5. A center of 50 gives 0, the left edge. The result is cached
					// until the sprite or pivot settings change.
					v = new Vector2((b.extents.x - b.center.x) / b.size.x, (b.extents.y - b.center.y) / b.size.y);
				}
				else
				{
					v = new Vector2(m_pivotX, m_pivotY);
				}

				// Both sources are clamped, so a pivotX of 1.3 becomes 1 and a negative value
				// becomes 0.
				v.x = Mathf.Clamp01(v.x);
				v.y = Mathf.Clamp01(v.y);

				m_pivotOffset = v;
			}

			return m_pivotOffset.Value;
		}
	}

	public override Vector4 border
	{
		// Non-Simple sprite types take their border from the sprite info. Simple sprites and
		// sprites without info use the base border.
		get
		{
			EarthUISpriteInfo info = spriteInfo;
			if(info != null && info.spriteType != EarthUISpriteInfo.eType.Simple)
				return info.border;

			return base.border;
		}
	}

	public override int minWidth
	{
		// Adds the left and right borders, rounds the sum and bumps an odd result up to even. For
		// example 5 + 6 = 11 becomes 12. The result is never below base.minWidth.
		get
		{
			EarthUISpriteInfo info = spriteInfo;
			if(info != null && (info.spriteType != EarthUISpriteInfo.eType.Simple))
			{
				Vector4 b = info.border;
				int horizontal = Mathf.RoundToInt(b.x + b.z);
				return Mathf.Max(base.minWidth, ((horizontal & 1) == 1) ? (horizontal + 1) : horizontal);
			}

			return base.minWidth;
		}
	}

	public override int minHeight
	{
		// Same as minWidth, using the bottom and top borders (y and w).
		get
		{
			EarthUISpriteInfo info = spriteInfo;
			if(info != null && (info.spriteType != EarthUISpriteInfo.eType.Simple))
			{
				Vector4 b = info.border;
				int vertical = Mathf.RoundToInt(b.y + b.w);
				return Mathf.Max(base.minHeight, ((vertical & 1) == 1) ? (vertical + 1) : vertical);
			}

			return base.minHeight;
		}
	}

	public Rect spriteRect
	{
		get
		{
			return GetSpriteRect(sprite2D);
		}
	}

	/// <summary>
	/// Uses the packed texture rect for rectangle-packed sprites and rect otherwise. Each axis
	/// wider than 2 is then pulled in to whole texels: xMin 10 becomes ceil(10.1) = 11 and xMax 50
	/// becomes floor(49.9) = 49, so a 40-wide rect becomes 38. A null sprite gives the unit rect.
	/// </summary>
	public static Rect GetSpriteRect(Sprite s)
	{
		if(s != null)
		{
			Rect r = (s.packed && s.packingMode == SpritePackingMode.Rectangle) ? s.textureRect : s.rect;

			if(2f < r.width)
			{
				r.xMin = Mathf.Ceil(r.xMin + 0.1f);
				r.xMax = Mathf.Floor(r.xMax - 0.1f);
			}

			if(2f < r.height)
			{
				r.yMin = Mathf.Ceil(r.yMin + 0.1f);
				r.yMax = Mathf.Floor(r.yMax - 0.1f);
			}
			
			return r;
		}

		return (new Rect(0f, 0f, 1f, 1f));
	}

	public Vector4 spritePadding
	{
		get
		{
			return GetSpritePadding(sprite2D);
		}
	}

	/// <summary>
	/// Gives the texels removed by rectangle packing on each side. For example, a rect 100 wide
	/// with a texture rect 80 wide at offset 5 gives left 5 and right 15. The result is zero when
	/// the sprite is not rectangle-packed.
	/// </summary>
	public static Vector4 GetSpritePadding(Sprite s)
	{
		Vector4 padding = Vector4.zero;
		if(s != null && s.packed && s.packingMode == SpritePackingMode.Rectangle)
		{
			padding.x = s.textureRectOffset.x;
			padding.y = s.textureRectOffset.y;
			padding.z = s.rect.width  - s.textureRect.width  - s.textureRectOffset.x;
			padding.w = s.rect.height - s.textureRect.height - s.textureRectOffset.y;
		}
		return padding;
	}

	public void GetSpriteOriginalSize(out int w, out int h)
	{
		GetSpriteOriginalSize(sprite2D, out w, out h);
	}

	/// <summary>
	/// Original size is the sprite rect rounded to whole pixels. Without a sprite it falls back to
	/// the widget's current size.
	/// </summary>
	public void GetSpriteOriginalSize(Sprite spr, out int w, out int h)
	{
		if(spr != null)
		{
			w = Mathf.RoundToInt(spr.rect.width);
			h = Mathf.RoundToInt(spr.rect.height);
		}
		else
		{
			w = mWidth;
			h = mHeight;
		}
	}



	public Rect uvEarthRect
	{
		get
		{
			return GetUVRect(sprite2D, cutBorder);
		}
	}

	/// <summary>
	/// Converts the trimmed sprite rect, minus the cut border, into 0..1 texture coordinates. For
	/// example, xMin 64 on a 256-wide texture becomes 0.25. A missing sprite or texture gives the
	/// unit rect.
	/// </summary>
	public static Rect GetUVRect(Sprite s, Vector4 cut)
	{
		if(s != null)
		{
			Texture tex = s.texture;
			if(tex != null)
			{
				Rect r = GetSpriteRect(s);

				if(!IsZeroVector(cut))
				{
					r.xMin += cut.x;
					r.xMax -= cut.z;
					r.yMin += cut.y;
					r.yMax -= cut.w;
				}

				r.xMin /= tex.width;
				r.xMax /= tex.width;
				r.yMin /= tex.height;
				r.yMax /= tex.height;
				
				return r;
			}
		}

		return (new Rect(0f, 0f, 1f, 1f));
	}


	public override Shader shader
	{
		get
		{
			// Reports the current material's shader rather than the base field. The setter still
			// passes the value on to the base class.
			return (material != null) ? material.shader : null;
		}
		set
		{
			base.shader = value;
		}
	}


	public override Texture mainTexture
	{
		get
		{
			return (sprite2D != null) ? sprite2D.texture : null;
		}
	}


	public override Vector4 drawingDimensions
	{
		get
		{
			// Places the rect around the pivot. For example, width 100 with pivot x 0.5 gives left
			// -50 and right 50.
			Vector2 offset = pivotOffset;

			float left = -offset.x * mWidth;
			float top  = -offset.y * mHeight;
			float right  = left + mWidth;
			float bottom = top  + mHeight;

			// If this sprite is pixel-perfect, we need to round the corners to the nearest pixel.
			int hvx, hvy;
			GetSpriteOriginalSize(out hvx, out hvy);
			// For an original width of 101 drawn at width 100, the right edge moves in by 100 /
			// 101, about 0.99.
			if((hvx & 1) != 0)
			{
				right -= 1f / hvx * mWidth;
			}

			if((hvy & 1) != 0)
			{
				bottom -= 1f / hvy * mHeight;
			}

			// For a partial draw region, each edge is interpolated over a span shortened by the
			// total border. For example, left 0, right 100, borders 10 + 10 and region x 0.5 give
			// Lerp(0, 80, 0.5) = 40.
			Vector4 padding = border;
			float paddingX = (padding.x + padding.z);
			float paddingY = (padding.y + padding.w);

			return new Vector4(
				(mDrawRegion.x == 0f ? left : Mathf.Lerp(left, right - paddingX, mDrawRegion.x)),
				(mDrawRegion.y == 0f ? top  : Mathf.Lerp(top , bottom - paddingY, mDrawRegion.y)),
				(mDrawRegion.z == 1f ? right  : Mathf.Lerp(left + paddingX, right, mDrawRegion.z)),
				(mDrawRegion.w == 1f ? bottom : Mathf.Lerp(top + paddingY, bottom, mDrawRegion.w)));
		}
	}

	/// <summary>
	/// Runs the widget's OnUpdate on demand, outside the normal LateUpdate cycle.
	/// </summary>
	public void ForceUpdate()
	{
		OnUpdate();
	}

	/// <summary>
	/// Sizes the widget to the SpriteRenderer's sprite, rounded up to even, so 33x20 becomes 34x20.
	/// Even sizes avoid the odd-size trim in drawingDimensions.
	/// </summary>
	public override void MakePixelPerfect()
	{
		int hvx, hvy;
		GetSpriteOriginalSize(spriteRenderer.sprite, out hvx, out hvy);

		if((hvx & 1) == 1) hvx++;
		if((hvy & 1) == 1) hvy++;

		width = hvx;
		height = hvy;
	}

	public bool IsCutBorder()
	{
		return !IsZeroVector(cutBorder);
	}

	/// <summary>
	/// Uses exact float comparison, so only a border of exactly zero on all four sides counts as no
	/// cut.
	/// </summary>
	public static bool IsZeroVector(Vector4 v)
	{
		return (v.x == 0f && v.y == 0f
			 && v.z == 0f && v.w == 0f);
	}

	#region Monobehaviour functions

	/// <summary>
	/// Order matters here. The values are synced first, which hides the renderer and stages a new
	/// sprite. Next, a material whose shader is gone is dropped. Finally the material and geometry
	/// are rebuilt when the sprite or blink texture changed or no material exists; otherwise only
	/// the blink shader values are refreshed.
	/// </summary>
	public void LateUpdate()
	{
		bool isChangeSprite;
		bool isChangeParam;
		UpdateAnimationValues(out isChangeSprite, out isChangeParam);

		// keepMaterial と鉢合わせた時にmaterialがleakしないようの対策
		if(material != null && material.shader == null)
		{
			// Released through the usual path and cleared, so the branch below loads a fresh
			// material.
			UnloadMaterial();
			material = null;
		}

		if(isChangeSprite || material == null)
		{
			UpdateMaterial();
			base.OnUpdate();
			// Cleared after base.OnUpdate, where the staged nextSprite is applied, so the pivot is
			// recomputed for the new sprite.
			if(isChangeSprite) m_pivotOffset = null;
		}
		else if(isChangeParam)
		{
			UpdateBlinkMaterial();
			base.OnUpdate();
		}
	}

	/// <summary>
	/// Compares the public fields with stored copies and applies any change to the widget.
	/// isChangeSprite means the material must be rebuilt; it is seeded by UpdateRenderType and set
	/// by a sprite or blink texture change. isChangeParam means only the blink shader values need
	/// refreshing.
	/// </summary>
	protected void UpdateAnimationValues(out bool isChangeSprite, out bool isChangeParam)
	{
		isChangeSprite = false;
		isChangeParam = false;

		isChangeSprite = UpdateRenderType();

		// The SpriteRenderer serves only as the sprite source. It is disabled and its material
		// cleared on every call so that only the widget draws. The loop repeats until
		// sharedMaterial reads null.
		if(spriteRenderer != null)
		{
			Sprite spr = m_spriteRenderer.sprite;

			if(m_spriteRenderer.enabled)
			{ m_spriteRenderer.enabled = false; }
			while(m_spriteRenderer.sharedMaterial != null)
			{ m_spriteRenderer.sharedMaterial = null; }

			// A new sprite is staged in nextSprite for the base class to apply. A removed sprite
			// clears both fields at once.
			if(sprite2D != spr)
			{
				if(spr == null)
				{
					nextSprite = null;
					sprite2D = null;
				}
				else
				{
					nextSprite = spr;
				}
				isChangeSprite = true;
			}
		}

		// The swap ends by passing the widget's previous color to the spriteColor setter, which
		// writes it back through color. Both then hold the widget's color.
		if(m_spriteColor != mColor)
		{
			Color c = mColor;
			mColor = spriteColor;
			spriteColor = c;
			mChanged = true;
		}

		// If fWidth changed since it was last applied, for example to 120.6, width becomes 121. If
		// fWidth is unchanged but width was changed elsewhere, for example to 90, fWidth follows
		// to 90.
		if(fWidth != 0f)
		{
			if(m_sizeLog.x != fWidth)
			{
				m_sizeLog.x = fWidth;
				width = Mathf.RoundToInt(fWidth);
				mChanged = true;
			}
			else if(mWidth != Mathf.RoundToInt(fWidth))
			{
				fWidth = mWidth;
				m_sizeLog.x = fWidth;
			}
		}

		if(fHeight != 0f)
		{
			if(m_sizeLog.y != fHeight)
			{
				m_sizeLog.y = fHeight;
				height = Mathf.RoundToInt(fHeight);
				mChanged = true;
			}
			else if(mHeight != Mathf.RoundToInt(fHeight))
			{
				fHeight = mHeight;
				m_sizeLog.y = fHeight;
			}
		}

		// The first call seeds nextDepth from depth so the depth does not jump. Later, a changed
		// nextDepth of 3.6 sets depth to 4.
		if(m_nextDepthLog == null)
		{
			nextDepth = depth;
			m_nextDepthLog = (float?)nextDepth;
		}
		else if(nextDepth != m_nextDepthLog || m_nextDepthLog == null)
		{
			m_nextDepthLog = nextDepth;
			depth = Mathf.RoundToInt(nextDepth);
			mChanged = true;
		}




		// A change of blink texture counts as a sprite change, because the texture decides both
		// the shader and whether the material is shared.
		if(m_blinkTex != blinkTex)
		{
			m_blinkTex = blinkTex;
			isChangeSprite = true;
		}

		if(m_blinkScroll.x != blinkSpeedX)
		{ m_blinkScroll.x = blinkSpeedX; isChangeParam = true; }

		if(m_blinkScroll.y != blinkSpeedY)
		{ m_blinkScroll.y = blinkSpeedY; isChangeParam = true; }

		if(m_blinkScroll.z != blinkDelayX)
		{ m_blinkScroll.z = blinkDelayX; isChangeParam = true; }

		if(m_blinkScroll.w != blinkDelayY)
		{ m_blinkScroll.w = blinkDelayY; isChangeParam = true; }

		// Turning blinkAnim on restarts the blink clock at Time.time; turning it off resets the
		// clock to zero.
		if(m_blinkAnim != blinkAnim)
		{
			m_blinkAnim = blinkAnim;
			m_blinkTime = (m_blinkAnim ? Time.time : 0f);
			isChangeParam = true;
		}

		if(m_blinkColor != blinkColor)
		{
			m_blinkColor = blinkColor;
			isChangeParam = true;
		}

		if(isChangeParam)
		{
			mChanged = true;
		}
	}

	/// <summary>
	/// Copies of the blink fields as last applied. m_blinkMat is this component's own blink
	/// material, which is never cached.
	/// </summary>
	protected Material m_blinkMat = null;
	protected Texture2D m_blinkTex = null;
	protected Vector4 m_blinkScroll = Vector4.zero;
	protected bool m_blinkAnim = true;
	protected Color m_blinkColor = Color.white;
	protected float m_blinkTime = 0f;

	/// <summary>
	/// Public blink settings. The speeds and delays are packed into m_blinkScroll as (speedX,
	/// speedY, delayX, delayY).
	/// </summary>
	[SerializeField][HideInInspector] public bool blinkAnim = true;
	[HideInInspector][SerializeField] public Texture2D blinkTex = null;
	[SerializeField][HideInInspector] public float blinkSpeedX = 0f;
	[SerializeField][HideInInspector] public float blinkSpeedY = 0f;
	[SerializeField][HideInInspector] public float blinkDelayX = 0f;
	[HideInInspector][SerializeField] public float blinkDelayY = 0f;
	[SerializeField][HideInInspector] public Color blinkColor = Color.white;

	/// <summary>
	/// A blink material is destroyed outright because it is never cached. A current material that
	/// differs from it is released through the cache count. Without a blink material, the current
	/// material goes through the cache.
	/// </summary>
	void UnloadMaterial()
	{
		if(m_blinkMat != null)
		{
			if(m_blinkMat != material)
			{
				UnloadMaterial(material);
			}

			UnloadMaterialImpl(m_blinkMat);
			m_blinkMat = null;
		}
		else
		{
			UnloadMaterial(material);
		}
	
		material = null;
	}

	/// <summary>
	/// Loads the material for the staged sprite, or the current one. If the same shared material
	/// comes back, the extra count just taken is returned, so each component holds exactly one
	/// reference. A different material replaces the old one after the old one is released. With a
	/// blink texture, the new material becomes m_blinkMat and gets its blink values filled in.
	/// Without a sprite, both the sprite and the material are cleared.
	/// </summary>
	void UpdateMaterial()
	{
		Sprite spr = (nextSprite != null ? nextSprite : sprite2D);

		if(spr != null)
		{
			Material oldMaterial = material;
			Material newMaterial = LoadMaterial(true, spr, m_renderType, m_blinkTex);

			if(oldMaterial != newMaterial)
			{
				UnloadMaterial();

				oldMaterial = null;
				material = newMaterial;
				shader = (newMaterial != null ? newMaterial.shader : null);

				if(m_blinkTex != null)
				{
					m_blinkMat = newMaterial;
					UpdateBlinkMaterial();
				}
			}
			else
			{
				UnloadMaterial(oldMaterial);
				oldMaterial = null;
			}

			newMaterial = null;
		}
		else
		{
			sprite2D = null;
			UnloadMaterial();
			
			shader = null;
		}
	}

	void UpdateBlinkMaterial()
	{
		// Writes the blink texture, scroll, offsets, color, start time and UV mapping. The UV
		// mapping uses the sprite's min UV and the reciprocal of its size: uv xMin 0.25 with width
		// 0.5 gives MinUVX 0.25 and AxcelUVX 2.
		if(m_blinkMat != null && m_blinkTex != null)
		{
			if(material != m_blinkMat)
			{
				material = m_blinkMat;
				shader = (m_blinkMat != null ? m_blinkMat.shader : null);
			}

			bool noScrollX = (m_blinkScroll.x == 0f);
			bool noScrollY = (m_blinkScroll.y == 0f);

			EarthUIUtil.InitNameId();
			m_blinkMat.SetTexture(EarthUIUtil.NameId_BlinkTex, m_blinkTex);

			// Scrolls only when animation is on and some speed is non-zero. The start time is
			// seeded on first use.
			if(m_blinkAnim && (!noScrollX || !noScrollY))
			{
				if(m_blinkTime == 0f) m_blinkTime = Time.time;

				Vector4 scroll = m_blinkScroll;
				CalcBlinkValue(ref scroll.x, ref scroll.z, m_blinkTex.wrapMode);
				CalcBlinkValue(ref scroll.y, ref scroll.w, m_blinkTex.wrapMode);
				m_blinkMat.SetVector(EarthUIUtil.NameId_Scroll, scroll);
			}
			else
			{
				m_blinkMat.SetVector(EarthUIUtil.NameId_Scroll, Vector4.zero);
				m_blinkTime = 0f;
			}

			// A Clamp-mode blink texture gets an offset of -1 on each axis that scrolls. Any other
			// wrap mode, or a still axis, gets 0.
			float d = (m_blinkTex.wrapMode == TextureWrapMode.Clamp ? -1f : 0f);
			m_blinkMat.SetFloat(EarthUIUtil.NameId_OffsetX, noScrollX ? 0f : d);
			m_blinkMat.SetFloat(EarthUIUtil.NameId_OffsetY, noScrollY ? 0f : d);

			m_blinkMat.SetColor(EarthUIUtil.NameId_Color, m_blinkColor);

			m_blinkMat.SetFloat(EarthUIUtil.NameId_StartTime, m_blinkTime);

			Sprite spr = (nextSprite != null ? nextSprite : sprite2D);
			Rect uv = GetUVRect(spr, cutBorder);
			m_blinkMat.SetFloat(EarthUIUtil.NameId_MinUVX, uv.xMin);
			m_blinkMat.SetFloat(EarthUIUtil.NameId_MinUVY, uv.yMin);
			m_blinkMat.SetFloat(EarthUIUtil.NameId_AxcelUVX, 1f / uv.width);
			m_blinkMat.SetFloat(EarthUIUtil.NameId_AxcelUVY, 1f / uv.height);

			// The same values are copied onto the draw call's dynamic material, which is the one
			// actually rendered.
			if(drawCall != null && drawCall.dynamicMaterial != null)
			{
				drawCall.dynamicMaterial.CopyPropertiesFromMaterial(m_blinkMat);
			}
		}
	}

	/// <summary>
	/// A is a speed and b a delay. On return b holds the length and a is divided by it. With zero
	/// delay the length is 2 for Clamp and 1 otherwise, so a speed of 1 with Clamp gives a = 0.5.
	/// With speed 2, delay 3 and Repeat, the length is 2 * 3 + 1 = 7 and a becomes 2/7. A zero
	/// speed leaves both values as they are.
	/// </summary>
	static void CalcBlinkValue(ref float a, ref float b, TextureWrapMode mode)
	{
		if(a != 0f)
		{
			// b = length
			if(b == 0f)
			{
				b = (mode == TextureWrapMode.Clamp ? 2f : 1f);
				a = a / b;
			}
			else
			{
				b = Mathf.Abs(b);	// length
				
				float l = Mathf.Abs(a) * b + (mode == TextureWrapMode.Clamp ? 2f : 1f);
				a /= l;
				b = l;
			}
		}
	}

	/// <summary>
	/// Gives the drawn size per source texel. For example, 200 wide drawn from a 100-texel sprite
	/// gives 2. It converts texel padding into local units, and it returns one when there is no
	/// sprite or the sprite has zero size.
	/// </summary>
	protected Vector2 GetDrawingScale(ref Vector4 v)
	{
		if(sprite2D != null)
		{
			if((sprite2D.rect.width != 0f) && (sprite2D.rect.height != 0f))
			{
				return new Vector2((v.z - v.x) / sprite2D.rect.width, (v.w - v.y) / sprite2D.rect.height);
			}
		}

		return Vector2.one;
	}

	/// <summary>
	/// Emits one quad. The packing padding is raised to at least the cut border, scaled, and used
	/// to inset the corners. Vertices go min-min, min-max, max-max, max-min, with matching UVs and
	/// four colors.
	/// </summary>
	protected virtual void FillSimple(BetterList<Vector3> verts, BetterList<Vector2> uvs, BetterList<Color32> cols)
	{
		Color colF = color;
		colF.a = finalAlpha;
		Color32 colo = (Color32)(premultipliedAlpha ? NGUITools.ApplyPMA(colF) : colF);
		Vector4 v = drawingDimensions;
		Rect r = uvEarthRect;
		Vector4 padding = spritePadding;
		Vector2 scale = GetDrawingScale(ref v);

		if(IsCutBorder())
		{
			padding.x = Mathf.Max(padding.x, cutBorder.x);
			padding.y = Mathf.Max(padding.y, cutBorder.y);
			padding.z = Mathf.Max(padding.z, cutBorder.z);
			padding.w = Mathf.Max(padding.w, cutBorder.w);
		}

		padding.x *= scale.x;
		padding.y *= scale.y;
		padding.z *= scale.x;
		padding.w *= scale.y;

		v.x += padding.x;
		v.y += padding.y;
		v.z -= padding.z;
		v.w -= padding.w;

		verts.Add(new Vector3(v.x, v.y));
		verts.Add(new Vector3(v.x, v.w));
		verts.Add(new Vector3(v.z, v.w));
		verts.Add(new Vector3(v.z, v.y));

		uvs.Add(new Vector2(r.xMin, r.yMin));
		uvs.Add(new Vector2(r.xMin, r.yMax));
		uvs.Add(new Vector2(r.xMax, r.yMax));
		uvs.Add(new Vector2(r.xMax, r.yMin));

		cols.Add(colo);
		cols.Add(colo);
		cols.Add(colo);
		cols.Add(colo);
	}

	/// <summary>
	/// Nine-slice fill. Without info or without a border it falls back to FillSimple. Nothing is
	/// emitted when there is no sprite, the rect is empty or the texture has zero size.
	/// </summary>
	protected virtual void FillWindow(BetterList<Vector3> verts, BetterList<Vector2> uvs, BetterList<Color32> cols, bool repeat)
	{
		EarthUISpriteInfo info = spriteInfo;
		if(info == null || !info.hasBorder)
		{
			FillSimple(verts, uvs, cols);
		}
		else if(sprite2D != null)
		{
			Rect r = spriteRect;

			if(r.width != 0f && r.height != 0f)
			{
				Texture2D texture = sprite2D.texture;
				if(texture != null && texture.width != 0 && texture.height != 0)
				{
					// 有効UV
					if(IsCutBorder())
					{
						r.xMin += cutBorder.x;
						r.xMax -= cutBorder.z;
						r.yMin += cutBorder.y;
						r.yMax -= cutBorder.w;
					}

					Vector4 padding = spritePadding;
					Vector4 b = info.border;


					if(IsCutBorder())
					{
						padding.x = Mathf.Max(padding.x, cutBorder.x);
						padding.y = Mathf.Max(padding.y, cutBorder.y);
						padding.z = Mathf.Max(padding.z, cutBorder.z);
						padding.w = Mathf.Max(padding.w, cutBorder.w);
					}

					// Borders are reduced by the trimmed padding so they are measured within the
					// remaining texels. For example, a border of 20 with 5 trimmed becomes 15; the
					// result never goes below 0.
					b.x = Mathf.Max(0f, b.x - padding.x);
					b.y = Mathf.Max(0f, b.y - padding.y);
					b.z = Mathf.Max(0f, b.z - padding.z);
					b.w = Mathf.Max(0f, b.w - padding.w);

					// The middle rect is inset by b.x on the left, b.z on the right, b.w at the
					// bottom and b.y at the top, the same pairing the positions use below.
					Rect rMid = new Rect(r.xMin + b.x, r.yMin + b.w, r.width - b.x - b.z, r.height - b.y - b.w);
					r.xMin /= texture.width;
					r.xMax /= texture.width;
					r.yMin /= texture.height;
					r.yMax /= texture.height;
					rMid.xMin /= texture.width;
					rMid.xMax /= texture.width;
					rMid.yMin /= texture.height;
					rMid.yMax /= texture.height;

					Vector4 v = drawingDimensions;
					Vector2 scale = GetDrawingScale(ref v);

					padding.x *= scale.x;
					padding.y *= scale.y;
					padding.z *= scale.x;
					padding.w *= scale.y;

					v.x += padding.x;
					v.y += padding.y;
					v.z -= padding.z;
					v.w -= padding.w;

					// Grid lines: index 0 is the outer minimum, 1 the inner minimum, 2 the inner
					// maximum and 3 the outer maximum, on each axis.
					m_tempPos[0].x = v.x;
					m_tempPos[0].y = v.y;
					m_tempPos[3].x = v.z;
					m_tempPos[3].y = v.w;
					m_tempPos[1].x = m_tempPos[0].x + b.x;
					m_tempPos[1].y = m_tempPos[0].y + b.w;
					m_tempPos[2].x = m_tempPos[3].x - b.z;
					m_tempPos[2].y = m_tempPos[3].y - b.y;

					m_tempUVs[0].x = r.xMin;
					m_tempUVs[0].y = r.yMin;
					m_tempUVs[1].x = rMid.xMin;
					m_tempUVs[1].y = rMid.yMin;
					m_tempUVs[2].x = rMid.xMax;
					m_tempUVs[2].y = rMid.yMax;
					m_tempUVs[3].x = r.xMax;
					m_tempUVs[3].y = r.yMax;

					Color colF = color;
					colF.a = finalAlpha;
					Color32 col = (Color32)(premultipliedAlpha ? NGUITools.ApplyPMA(colF) : colF);

					if(repeat)
					{
						// Counts whole middle tiles. A middle span of 100 with a 30-texel tile
						// gives 3 tiles and a remainder of 10, which is drawn with a UV width of
						// 10 / texture width.
						float width_remain = m_tempPos[2].x - m_tempPos[1].x;
						float height_remain = m_tempPos[2].y - m_tempPos[1].y;
						float u_width = (m_tempUVs[2].x - m_tempUVs[1].x) * texture.width;
						float u_height = (m_tempUVs[2].y - m_tempUVs[1].y) * texture.height;
						int repeatX = (0f < u_width ? Mathf.FloorToInt(width_remain / u_width) : 0);
						int repeatY = (0f < u_height ? Mathf.FloorToInt(height_remain / u_height) : 0);

						float offset_width = width_remain - u_width * repeatX;
						float offset_height = height_remain - u_height * repeatY;
						float tileU = offset_width / texture.width;
						float tileV = offset_height / texture.height;

						int total = 0;

						// Apply stretched corners.
						int x, y;
						// Y and x each take the values 0 and 2, giving the four corner quads. Y
						// indexes the horizontal lines and x the vertical ones.
						for(y = 0; y < 3; y += 2)
						{
							for(x = 0; x < 3; x += 2)
							{
								verts.Add(new Vector3(m_tempPos[y].x, m_tempPos[x].y));
								verts.Add(new Vector3(m_tempPos[y].x, m_tempPos[x + 1].y));
								verts.Add(new Vector3(m_tempPos[y + 1].x, m_tempPos[x + 1].y));
								verts.Add(new Vector3(m_tempPos[y + 1].x, m_tempPos[x].y));
								uvs.Add(new Vector2(m_tempUVs[y].x, m_tempUVs[x].y));
								uvs.Add(new Vector2(m_tempUVs[y].x, m_tempUVs[x + 1].y));
								uvs.Add(new Vector2(m_tempUVs[y + 1].x, m_tempUVs[x + 1].y));
								uvs.Add(new Vector2(m_tempUVs[y + 1].x, m_tempUVs[x].y));
								total += 4;
							}
						}

						// Left and right edge strips are repeated repeatY + 1 times. The last
						// piece takes the remainder, and a zero-height remainder is skipped.
						for(x = 0; x <= repeatY; x++)
						{
							float fromY = u_height * x + m_tempPos[1].y;
							float toY   = (x == repeatY) ? fromY + offset_height : fromY + u_height;
							float fromV = m_tempUVs[1].y;
							float toV   = (x == repeatY) ? fromV + tileV : m_tempUVs[2].y;

							if(fromY == toY) continue;

							verts.Add(new Vector3(m_tempPos[0].x, fromY));
							verts.Add(new Vector3(m_tempPos[0].x, toY));
							verts.Add(new Vector3(m_tempPos[1].x, toY));
							verts.Add(new Vector3(m_tempPos[1].x, fromY));
							uvs.Add(new Vector2(m_tempUVs[0].x, fromV));
							uvs.Add(new Vector2(m_tempUVs[0].x, toV));
							uvs.Add(new Vector2(m_tempUVs[1].x, toV));
							uvs.Add(new Vector2(m_tempUVs[1].x, fromV));

							verts.Add(new Vector3(m_tempPos[2].x, fromY));
							verts.Add(new Vector3(m_tempPos[2].x, toY));
							verts.Add(new Vector3(m_tempPos[3].x, toY));
							verts.Add(new Vector3(m_tempPos[3].x, fromY));
							uvs.Add(new Vector2(m_tempUVs[2].x, fromV));
							uvs.Add(new Vector2(m_tempUVs[2].x, toV));
							uvs.Add(new Vector2(m_tempUVs[3].x, toV));
							uvs.Add(new Vector2(m_tempUVs[3].x, fromV));
							total += 8;
						}

						// Bottom and top edge strips are tiled the same way along x.
						for(x = 0; x <= repeatX; x++)
						{
							float fromX = u_width * x + m_tempPos[1].x;
							float toX   = (x == repeatX) ? fromX + offset_width : fromX + u_width;
							float fromU = m_tempUVs[1].x;
							float toU   = (x == repeatX) ? (m_tempUVs[1].x + tileU) : m_tempUVs[2].x;

							if(fromX == toX) continue;

							verts.Add(new Vector3(fromX, m_tempPos[0].y));
							verts.Add(new Vector3(fromX, m_tempPos[1].y));
							verts.Add(new Vector3(toX, m_tempPos[1].y));
							verts.Add(new Vector3(toX, m_tempPos[0].y));
							uvs.Add(new Vector2(fromU, m_tempUVs[0].y));
							uvs.Add(new Vector2(fromU, m_tempUVs[1].y));
							uvs.Add(new Vector2(toU, m_tempUVs[1].y));
							uvs.Add(new Vector2(toU, m_tempUVs[0].y));

							verts.Add(new Vector3(fromX, m_tempPos[2].y));
							verts.Add(new Vector3(fromX, m_tempPos[3].y));
							verts.Add(new Vector3(toX, m_tempPos[3].y));
							verts.Add(new Vector3(toX, m_tempPos[2].y));
							uvs.Add(new Vector2(fromU, m_tempUVs[2].y));
							uvs.Add(new Vector2(fromU, m_tempUVs[3].y));
							uvs.Add(new Vector2(toU, m_tempUVs[3].y));
							uvs.Add(new Vector2(toU, m_tempUVs[2].y));
							total += 8;
						}

						// vertex
						for(x = 0; x <= repeatX; x++)
						{
							float fromX = u_width * x + m_tempPos[1].x;
							float toX   = (x == repeatX) ? fromX + offset_width : fromX + u_width;
							float fromU = m_tempUVs[1].x;
							float toU   = (x == repeatX) ? (m_tempUVs[1].x + tileU) : m_tempUVs[2].x;
							
							if(fromX == toX) continue;

							for(y = 0; y <= repeatY; y++)
							{
								float fromY = u_height * y + m_tempPos[1].y;
								float toY   = (y == repeatY) ? fromY + offset_height : fromY + u_height;
								float fromV = m_tempUVs[1].y;
								float toV   = (y == repeatY) ? (m_tempUVs[1].y + tileV) : m_tempUVs[2].y;

								if(fromY == toY) continue;

								verts.Add(new Vector3(fromX, fromY));
								verts.Add(new Vector3(fromX, toY));
								verts.Add(new Vector3(toX, toY));
								verts.Add(new Vector3(toX, fromY));
								uvs.Add(new Vector2(fromU, fromV));
								uvs.Add(new Vector2(fromU, toV));
								uvs.Add(new Vector2(toU, toV));
								uvs.Add(new Vector2(toU, fromV));
								total += 4;
							}
						}

						// color
						for(x = 0; x < total; x++)
						{
							cols.Add(col);
						}
					}
					else
					{
						// Without repeat, the grid is 3x3 stretched quads: 36 vertices.
						for(int i = 0; i < 3; i++)
						{
							for(int j = 0; j < 3; j++)
							{
								verts.Add(new Vector3(m_tempPos[i].x, m_tempPos[j].y));
								verts.Add(new Vector3(m_tempPos[i].x, m_tempPos[j + 1].y));
								verts.Add(new Vector3(m_tempPos[i + 1].x, m_tempPos[j + 1].y));
								verts.Add(new Vector3(m_tempPos[i + 1].x, m_tempPos[j].y));
								
								uvs.Add(new Vector2(m_tempUVs[i].x, m_tempUVs[j].y));
								uvs.Add(new Vector2(m_tempUVs[i].x, m_tempUVs[j + 1].y));
								uvs.Add(new Vector2(m_tempUVs[i + 1].x, m_tempUVs[j + 1].y));
								uvs.Add(new Vector2(m_tempUVs[i + 1].x, m_tempUVs[j].y));
								
								cols.Add(col);
								cols.Add(col);
								cols.Add(col);
								cols.Add(col);
							}
						}
					}
				}
			}
		}
	}

	public override void OnFill(BetterList<Vector3> verts, BetterList<Vector2> uvs, BetterList<Color32> cols)
	{
		EarthUISpriteInfo info = spriteInfo;
		// Without sprite info the sprite fills as Simple.
		EarthUISpriteInfo.eType type = (info == null ? EarthUISpriteInfo.eType.Simple : info.spriteType);
		
		switch(type)
		{
		case EarthUISpriteInfo.eType.Simple:
			FillSimple(verts, uvs, cols);
			break;
			
		case EarthUISpriteInfo.eType.Window:
			FillWindow(verts, uvs, cols, false);
			break;
			
		case EarthUISpriteInfo.eType.WindowRepeat:
			FillWindow(verts, uvs, cols, true);
			break;
		}
	}

	/// <summary>
	/// Creates a bare widget, or instantiates the prefab under parent with an identity local
	/// transform and parent's layer, adding the component if it is missing and setting depth to 0.
	/// The sprite is then set on both the renderer and the widget before the widget is sized
	/// pixel-perfect.
	/// </summary>
	public static EarthUISprite Create(GameObject parent, Sprite sprite)
	{
		EarthUISprite rtn = null;
		
		// Create a new gameobject
		if(prefabSprite == null)
		{
			rtn = EarthUIUtil.CreateWidget<EarthUISprite>(parent);
		}
		else
		{
			// Create a new gameobject with a pre-determined name
			GameObject go = Instantiate(prefabSprite) as GameObject;

			// Set defaults
			Transform t = go.transform;
			t.parent = parent.transform;
			t.localPosition = Vector3.zero;
			t.localRotation = Quaternion.identity;
			t.localScale = Vector3.one;
			
			// Match the layer
			go.layer = parent.layer;
			
			// Create the button
			rtn = go.GetComponent<EarthUISprite>();

			if(rtn == null)
			{
				rtn = go.AddComponent<EarthUISprite>();
			}

			rtn.depth = 0;
		}

		// Set the sprite
		rtn.spriteRenderer.enabled = false;	// for compatibility of initializing UI2DSprite (occur NullPointer error when Create() called)
		rtn.spriteRenderer.sprite = sprite;
		rtn.sprite2D = sprite;
		rtn.MakePixelPerfect();

		return rtn;
	}

	public void UpdateSomething()
	{
		// Routes through the width setter twice and ends at the same size.
		int w = width;
		width = w + 1;
		width = w;
	}

	protected override void Awake()
	{
		base.Awake();

		bool isSSC;
		bool isSAV;
		// Seeds the stored copies once on Awake. The flags can be ignored here because LateUpdate
		// rebuilds whenever no material exists.
		UpdateAnimationValues(out isSSC, out isSAV);
	}

	protected override void OnEnable()
	{
		Sprite spr = spriteRenderer.sprite;

		// Adopts the renderer's sprite through the new setter, which refreshes the info and pivot,
		// before the base class enables.
		if(sprite2D != spr)
		{
			sprite2D = spr;
		}

		base.OnEnable();
	}

	protected override void OnDisable()
	{
		// Releases the material so shared counts drop. After re-enabling, the material is null and
		// LateUpdate loads it again.
		UnloadMaterial();

		base.OnDisable();
	}

	#endregion //functions
}
