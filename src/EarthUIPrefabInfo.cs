/*
 * Captures UI objects into string-keyed property tables and a serialisable list of resource
 * references, and applies the tables back onto live components. EarthUIPrefabObjectInfo takes a
 * snapshot of one transform. It builds one EarthUIPrefabComponentInfo for the transform and one
 * for each recognised component on it. Each of those stores values in typed dictionaries through
 * AddProperty and writes them back through the matching GetProperty overload. Vectors and colours
 * are split into suffixed float keys, and assets are kept only as names for the caller to resolve.
 * EarthUIPrefabInfo walks a whole hierarchy, collects sprite, blink texture and font names with
 * their relative paths, and writes or reads them as NAME and RINF chunks through EarthUIInfoUtil.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Flat property bag for one component. Each value type has its own dictionary, created on the
/// first AddProperty of that type, so a component with no int values keeps intProperties null.
/// Dictionary.Add throws ArgumentException on a repeated key, so each key, and each widget, can be
/// captured only once per info object unless Clear runs first.
/// </summary>
public class EarthUIPrefabComponentInfo
{
    public string name;

    public Dictionary<string, int> intProperties;
    public Dictionary<string, float> floatProperties;
    public Dictionary<string, string> stringProperties;
    public Dictionary<string, bool> boolProperties;

    public EarthUIPrefabComponentInfo(string name)
    {
        this.name = name;
    }

    /// <summary>
    /// Empties the dictionaries but keeps them allocated; dictionaries that were never created stay
    /// null.
    /// </summary>
    public void Clear()
    {
        if (null != intProperties)
            intProperties.Clear();
        if (null != floatProperties)
            floatProperties.Clear();
        if (null != stringProperties)
            stringProperties.Clear();
        if (null != boolProperties)
            boolProperties.Clear();
    }

    public void AddProperty(string key, int val)
    {
        if (null == intProperties)
            intProperties = new Dictionary<string, int>();
        intProperties.Add(key, val);
    }

    /// <summary>
    /// Lookups don't throw on a missing dictionary or key. They return false and set the out value
    /// to the type's default: 0 here, and 0f, null and false in the other overloads. The compound
    /// readers below rely on that.
    /// </summary>
    public bool GetProperty(string key, out int val)
    {
        if (null != intProperties && intProperties.ContainsKey(key))
        {
            val = intProperties[key];
            return true;
        }
        val = 0;
        return false;
    }

    public void AddProperty(string key, float val)
    {
        if (null == floatProperties)
            floatProperties = new Dictionary<string, float>();
        floatProperties.Add(key, val);
    }

    public bool GetProperty(string key, out float val)
    {
        if (null != floatProperties && floatProperties.ContainsKey(key))
        {
            val = floatProperties[key];
            return true;
        }
        val = 0;
        return false;
    }

    public void AddProperty(string key, string val)
    {
        if (null == stringProperties)
            stringProperties = new Dictionary<string, string>();
        stringProperties.Add(key, val);
    }

    public bool GetProperty(string key, out string val)
    {
        if (null != stringProperties && stringProperties.ContainsKey(key))
        {
            val = stringProperties[key];
            return true;
        }
        val = null;
        return false;
    }

    public void AddProperty(string key, bool b)
    {
        if (null == boolProperties)
            boolProperties = new Dictionary<string, bool>();
        boolProperties.Add(key, b);
    }

    public bool GetProperty(string key, out bool b)
    {
        if (null != boolProperties && boolProperties.ContainsKey(key))
        {
            b = boolProperties[key];
            return true;
        }
        b = false;
        return false;
    }

    /// <summary>
    /// Stored as three float entries. For example, key "box_size" with (2, 1, 0.5) yields
    /// box_size_x=2, box_size_y=1 and box_size_z=0.5. A Vector2 with the same key would collide on
    /// _x and _y and throw.
    /// </summary>
    public void AddProperty(string key, Vector3 vec)
    {
        AddProperty(key + "_x", vec.x);
        AddProperty(key + "_y", vec.y);
        AddProperty(key + "_z", vec.z);
    }

    /// <summary>
    /// Each component that was never recorded reads as 0 on its own, so a partly stored key gives a
    /// partial vector and an absent key gives (0, 0, 0).
    /// </summary>
    public void GetProperty(string key, out Vector3 vec)
    {
        float v;
        vec.x = GetProperty(key + "_x", out v) ? v : 0;
        vec.y = GetProperty(key + "_y", out v) ? v : 0;
        vec.z = GetProperty(key + "_z", out v) ? v : 0;
    }

    public void AddProperty(string key, Vector2 vec)
    {
        AddProperty(key + "_x", vec.x);
        AddProperty(key + "_y", vec.y);
    }

    public void GetProperty(string key, out Vector2 vec)
    {
        float v;
        vec.x = GetProperty(key + "_x", out v) ? v : 0;
        vec.y = GetProperty(key + "_y", out v) ? v : 0;
    }

    /// <summary>
    /// Channels go into float entries suffixed _r, _g, _b and _a, so a colour that was never
    /// recorded reads back as (0, 0, 0, 0), which is fully transparent.
    /// </summary>
    public void AddProperty(string key, Color color)
    {
        AddProperty(key + "_r", color.r);
        AddProperty(key + "_g", color.g);
        AddProperty(key + "_b", color.b);
        AddProperty(key + "_a", color.a);
    }

    public void GetProperty(string key, out Color color)
    {
        float v;
        color.r = GetProperty(key + "_r", out v) ? v : 0;
        color.g = GetProperty(key + "_g", out v) ? v : 0;
        color.b = GetProperty(key + "_b", out v) ? v : 0;
        color.a = GetProperty(key + "_a", out v) ? v : 0;
    }

    /// <summary>
    /// Captures local values and Euler angles, not world values, so the restored pose is relative
    /// to whatever parent the target has.
    /// </summary>
    public void AddProperty(Transform trans)
    {
        if (null != trans)
        {
            AddProperty("trans_pos", trans.localPosition);
            AddProperty("trans_scale", trans.localScale);
            AddProperty("trans_rot", trans.localEulerAngles);
        }
    }

    /// <summary>
    /// Writes all three values whether or not they were captured. An info without trans_* keys sets
    /// position and rotation to zero and scale to zero.
    /// </summary>
    public void GetProperty(Transform trans)
    {
        if (null != trans)
        {
            Vector3 v;
            GetProperty("trans_pos", out v);
            trans.localPosition = v;
            GetProperty("trans_scale", out v);
            trans.localScale = v;
            GetProperty("trans_rot", out v);
            trans.localEulerAngles = v;
        }
    }

    public void AddProperty(BoxCollider box)
    {
        if (null != box)
        {
            AddProperty("box_center", box.center);
            AddProperty("box_size", box.size);
        }
    }

    public void GetProperty(BoxCollider box)
    {
        if (null != box)
        {
            Vector3 v;
            GetProperty("box_center", out v);
            box.center = v;
            GetProperty("box_size", out v);
            box.size = v;
        }
    }

    /// <summary>
    /// Pivot and the other enums in this class are stored as their int values and cast back on
    /// read, so the stored numbers only keep their meaning while the enum members keep their
    /// values.
    /// </summary>
    public void AddProperty(UIWidget widget)
    {
        if (null != widget)
        {
            AddProperty("widget_color", widget.color);
            AddProperty("widget_pivot", (int)widget.pivot);
            AddProperty("widget_depth", widget.depth);
            AddProperty("widget_width", widget.width);
            AddProperty("widget_height", widget.height);
            AddProperty("widget_resizeCollider", widget.autoResizeBoxCollider);
        }
    }

    public void GetProperty(UIWidget widget)
    {
        if (null != widget)
        {
            Color color;
            int i;
            bool b;
            // The local position is read before pivot is assigned and written back right after it.
            // Whatever the pivot assignment does to the transform is therefore undone, and only
            // the pivot itself changes.
            Vector3 p = widget.transform.localPosition;
            GetProperty("widget_pivot", out i);
            widget.pivot = (UIWidget.Pivot)i;
            widget.transform.localPosition = p;
            GetProperty("widget_color", out color);
            widget.color = color;
            // Depth, width and height are applied after the pivot, so they act on a widget whose
            // pivot is already restored.
            GetProperty("widget_depth", out i);
            widget.depth = i;
            GetProperty("widget_width", out i);
            widget.width = i;
            GetProperty("widget_height", out i);
            widget.height = i;
            GetProperty("widget_resizeCollider", out b);
            widget.autoResizeBoxCollider = b;
        }
    }

    /// <summary>
    /// The as-cast gives null when the object isn't a UIWidget. In that case only the render type
    /// is recorded.
    /// </summary>
    public void AddProperty(EarthUIWidget widget)
    {
        if (null != widget)
        {
            UIWidget uiWidget = widget as UIWidget;
            if (null != uiWidget)
            {
                AddProperty(uiWidget);
            }
            AddProperty("widget_renderType", (int)widget.renderType);
        }
    }

    /// <summary>
    /// Widget values are applied before the render type, mirroring the capture order.
    /// </summary>
    public void GetProperty(EarthUIWidget widget)
    {
        if (null != widget)
        {
            UIWidget uiWidget = widget as UIWidget;
            if (null != uiWidget)
            {
                GetProperty(uiWidget);
            }
            int i;
            GetProperty("widget_renderType", out i);
            widget.renderType = (EarthUIWidget.eRenderType)i;
        }
    }

    /// <summary>
    /// An explicit null flag is kept beside the name, because a missing sprite and a sprite with an
    /// empty name would otherwise both be stored as an empty string.
    /// </summary>
    public void AddProperty(SpriteRenderer sr)
    {
        if (null != sr)
        {
            AddProperty("sprite_img_null", null == sr.sprite);
            AddProperty("sprite_img_name", null != sr.sprite ? sr.sprite.name : string.Empty);
        }
    }

    /// <summary>
    /// Returns null when the sprite was captured as absent. If nothing was captured at all, the
    /// flag reads false and the name lookup also yields null, so the caller sees both cases alike.
    /// </summary>
    public void GetSpriteName(out string name)
    {
        bool b;
        GetProperty("sprite_img_null", out b);
        if (b)
        {
            name = null;
        }
        else
        {
            GetProperty("sprite_img_name", out name);
        }
    }

    /// <summary>
    /// The sprite asset is recorded only by name, through the SpriteRenderer overload.
    /// GetProperty(EarthUISprite) restores the pivot settings and widget values but doesn't assign
    /// a sprite; the caller gets the name from GetSpriteName.
    /// </summary>
    public void AddProperty(EarthUISprite spriteUI)
    {
        if (null != spriteUI)
        {
            AddProperty(spriteUI.spriteRenderer);
            AddProperty("sprite_usePivot", spriteUI.useOriginalPivot);
            AddProperty("sprite_pivotX", spriteUI.pivotX);
            AddProperty("sprite_pivotY", spriteUI.pivotY);
            EarthUIWidget widget = spriteUI as EarthUIWidget;
            if (null != widget)
            {
                AddProperty(widget);
            }
        }
    }

    public void GetProperty(EarthUISprite spriteUI)
    {
        if (null != spriteUI)
        {
            bool b;
            GetProperty("sprite_usePivot", out b);
            spriteUI.useOriginalPivot = b;
            float x;
            GetProperty("sprite_pivotX", out x);
            spriteUI.pivotX = x;
            GetProperty("sprite_pivotY", out x);
            spriteUI.pivotY = x;
            EarthUIWidget widget = spriteUI as EarthUIWidget;
            if (null != widget)
            {
                GetProperty(widget);
            }
        }
    }

    /// <summary>
    /// No null guard is needed, since the null state is exactly what font_null records; a null font
    /// stores true and an empty name.
    /// </summary>
    public void AddProperty(Font font)
    {
        AddProperty("font_null", null == font);
        AddProperty("font_name", null != font ? font.name : string.Empty);
    }

    public void GetFontName(out string name)
    {
        bool b;
        GetProperty("font_null", out b);
        if (b)
        {
            name = null;
        }
        else
        {
            GetProperty("font_name", out name);
        }
    }

    /// <summary>
    /// Only trueTypeFont is recorded here, through font_null and font_name;
    /// GetProperty(EarthUILabel) leaves font assignment to the caller via GetFontName.
    /// </summary>
    public void AddProperty(EarthUILabel labelUI)
    {
        if (null != labelUI)
        {
            AddProperty(labelUI.trueTypeFont);
            AddProperty("label_text", labelUI.text);
            AddProperty("label_font_size", labelUI.fontSize);
            AddProperty("label_overflow", (int)labelUI.overflowMethod);
            AddProperty("label_spacingX", labelUI.spacingX);
            AddProperty("label_spacingY", labelUI.spacingY);
            AddProperty("label_maxLines", labelUI.maxLineCount);
            AddProperty("label_gradient", labelUI.applyGradient);
            AddProperty("label_gradientT", labelUI.gradientTop);
            AddProperty("label_gradientB", labelUI.gradientBottom);
            AddProperty("label_effect", (int)labelUI.effectStyle);
            AddProperty("label_effectC", labelUI.effectColor);
            AddProperty("label_effectD", labelUI.effectDistance);
            EarthUIWidget widget = labelUI as EarthUIWidget;
            if (null != widget)
            {
                AddProperty(widget);
            }
        }
    }

    /// <summary>
    /// Label settings are applied before the widget values, so width, height and the other widget_*
    /// entries are written last.
    /// </summary>
    public void GetProperty(EarthUILabel labelUI)
    {
        if (null != labelUI)
        {
            int i;
            string s;
            GetProperty("label_text", out s);
            labelUI.text = s;
            GetProperty("label_font_size", out i);
            labelUI.fontSize = i;
            GetProperty("label_overflow", out i);
            labelUI.overflowMethod = (UILabel.Overflow)i;
            GetProperty("label_spacingX", out i);
            labelUI.spacingX = i;
            GetProperty("label_spacingY", out i);
            labelUI.spacingY = i;
            GetProperty("label_maxLines", out i);
            labelUI.maxLineCount = i;
            bool b;
            GetProperty("label_gradient", out b);
            labelUI.applyGradient = b;
            Color color;
            GetProperty("label_gradientT", out color);
            labelUI.gradientTop = color;
            GetProperty("label_gradientB", out color);
            labelUI.gradientBottom = color;
            GetProperty("label_effect", out i);
            labelUI.effectStyle = (UILabel.Effect)i;
            GetProperty("label_effectC", out color);
            labelUI.effectColor = color;
            Vector2 v;
            GetProperty("label_effectD", out v);
            labelUI.effectDistance = v;
            EarthUIWidget widget = labelUI as EarthUIWidget;
            if (null != widget)
            {
                GetProperty(widget);
            }
        }
    }

    /// <summary>
    /// Records the name of the animator's controller, not the component itself. A null Animator
    /// records nothing, and GetAnimatorName then returns null.
    /// </summary>
    public void AddProperty(Animator anim)
    {
        if (null != anim)
        {
            RuntimeAnimatorController rac = anim.runtimeAnimatorController;
            AddProperty("anim_null", null == rac);
            AddProperty("anim_name", null != rac ? rac.name : string.Empty);
        }
    }

    public void GetAnimatorName(out string name)
    {
        bool b;
        GetProperty("anim_null", out b);
        if (b)
        {
            name = null;
        }
        else
        {
            GetProperty("anim_name", out name);
        }
    }

    /// <summary>
    /// Builds a slash path from trans up to root, and the root's own name is included. For example,
    /// Fill under Bg under root Slider goes "Fill", then "Bg/Fill", then "Slider/Bg/Fill". With
    /// parent "UI/Panel" it becomes "UI/Panel/Slider/Bg/Fill". If trans equals root, the path is
    /// just the root's name.
    /// </summary>
    public void AddPath(string key, Transform trans, Transform root, string parent)
    {
        if (null != trans && null != root)
        {
            string path = trans.name;
            while (null != trans && trans != root)
            {
                trans = trans.parent;
                if (null != trans)
                {
                    path = trans.name + "/" + path;
                }
            }
            // trans equals root here only when the walk reached it. If trans isn't under root, the
            // walk runs to the top of the scene, trans ends as null, and the full path is stored
            // without the parent prefix.
            if (trans == root && !string.IsNullOrEmpty(parent))
            {
                path = parent + "/" + path;
            }
            AddProperty(key, path);
        }
        else
        {
            // With a null trans or root, the parent string itself is stored, which may be null or
            // empty.
            AddProperty(key, parent);
        }
    }

    public void GetPath(string key, out string path)
    {
        GetProperty(key, out path);
    }

    /// <summary>
    /// Records the fill settings, and records the foreground, background and thumb as hierarchy
    /// paths instead of references. GetProperty hands those paths back for the caller to look up.
    /// </summary>
    public void AddProperty(UISlider slider, string parent)
    {
        if (null != slider)
        {
            AddProperty("slider_value", slider.value);
            AddProperty("slider_alpha", slider.alpha);
            AddProperty("slider_steps", slider.numberOfSteps);
            AddProperty("slider_direction", (int)slider.fillDirection);
            Transform fg = null == slider.foregroundWidget ? null : slider.foregroundWidget.transform;
            Transform bg = null == slider.backgroundWidget ? null : slider.backgroundWidget.transform;
            Transform thumb = slider.thumb;
            Transform root = slider.transform;
            AddPath("slider_fg", fg, root, parent);
            AddPath("slider_bg", bg, root, parent);
            AddPath("slider_thumb", thumb, root, parent);
        }
    }

    /// <summary>
    /// Outputs empty strings for a null slider. For a slider whose paths were never recorded, the
    /// lookups give null instead.
    /// </summary>
    public void GetProperty(UISlider slider, out string fgPath, out string bgPath, out string thumbPath)
    {
        if (null != slider)
        {
            float v;
            GetProperty("slider_value", out v);
            slider.value = v;
            GetProperty("slider_alpha", out v);
            slider.alpha = v;
            int i;
            GetProperty("slider_steps", out i);
            slider.numberOfSteps = i;
            GetProperty("slider_direction", out i);
            slider.fillDirection = (UIProgressBar.FillDirection)i;
            GetPath("slider_fg", out fgPath);
            GetPath("slider_bg", out bgPath);
            GetPath("slider_thumb", out thumbPath);
        }
        else
        {
            fgPath = string.Empty;
            bgPath = string.Empty;
            thumbPath = string.Empty;
        }
    }
    
    public void AddProperty(EarthUIAlpha alpha)
    {
        if (null != alpha)
        {
            // Only fAlpha is kept, so a missing alpha_value restores 0.
            AddProperty("alpha_value", alpha.fAlpha);
        }
    }
    
    public void GetProperty(EarthUIAlpha alpha)
    {
        if (null != alpha)
        {
            float v;
            GetProperty("alpha_value", out v);
            alpha.fAlpha = v;
        }
    }

    /// <summary>
    /// A UITexture is captured only through its UIWidget values; the texture itself isn't recorded.
    /// </summary>
    public void AddProperty(UITexture texture)
    {
        if (null != texture)
        {
            UIWidget widget = texture as UIWidget;
            if (null != widget)
            {
                AddProperty(widget);
            }
        }
    }

    public void GetProperty(UITexture texture)
    {
        if (null != texture)
        {
            UIWidget widget = texture as UIWidget;
            if (null != widget)
            {
                GetProperty(widget);
            }
        }
    }
}

/// <summary>
/// Resource list for a whole prefab hierarchy, keyed by prefab name. It is filled from live objects
/// by SetPrefab, or from bytes chunk by chunk by SetInfoValue, and WriteInfoData turns it back into
/// bytes.
/// </summary>
public class EarthUIPrefabInfo : EarthUIInfo
{
    public string prefabname;
    public List<ResInfo> resList;

    /// <summary>
    /// One resource reference. path is relative to the prefab root and is null for the root itself;
    /// filename is the asset's name; type says how the name is used.
    /// </summary>
    public class ResInfo
    {
        public string path;
        public string filename;
        public eUIResType type = eUIResType.Unknown;

        public ResInfo(string path, string filename, eUIResType type)
        {
            this.path = path;
            this.filename = filename;
            this.type = type;
        }

        public ResInfo()
        {
        }
    }

    public EarthUIPrefabInfo()
    {
    }

    #region 文件格式

    /// <summary>
    /// Chunk tags indexed by the eChunk constants. Writing uses ChunkNames[eChunk.X] and reading
    /// compares GetChunk's result with the same constants, so the array order and the constants
    /// must stay aligned.
    /// </summary>
    private static readonly string[] ChunkNames = new string[] { "NAME", "RINF" };

    /// <summary>
    /// Holds constants only and is never instantiated.
    /// </summary>
    private struct eChunk
    {
        public const int NAME = 0;
        public const int RINF = 1;
    }

    #endregion

    public override void Clear()
    {
        base.Clear();
        if (null != resList)
            resList.Clear();
    }

    /// <summary>
    /// Returns without changes on an empty name or a null transform. Entries are appended to
    /// resList, so calling this twice without Clear lists each resource twice.
    /// </summary>
    public void SetPrefab(string name, Transform trans)
    {
        if (string.IsNullOrEmpty(name))
            return;
        if (null == trans)
            return;
        prefabname = name;
        SetObjectInfo(trans);
    }

    // 设置层级信息，根节点为transform(其实不需要知道根节点，相对的位置关系并不在这里保存)
    private void SetObjectInfo(Transform trans, string path = null)
    {
        // Depth-first: a node's own resources are added before its children's, so resList follows
        // hierarchy order. The root gets a null path and each child extends its parent's. For
        // example, the root is null, child "Panel" is "Panel" and its child "Icon" is
        // "Panel/Icon", so the root's own name never appears.
        if (null != trans)
        {
            // 设置资源信息
            AddResInfo(trans, path);

            int c = trans.childCount;
            for (int i = 0; i < c; ++i)
            {
                Transform child = trans.GetChild(i);
                SetObjectInfo(child, string.IsNullOrEmpty(path) ? child.name : path + "/" + child.name);
            }
        }
    }

    /// <summary>
    /// Sprite and label are checked independently, so one object can add entries from both. A
    /// sprite alone can add two: its sprite and its blink texture.
    /// </summary>
    private void AddResInfo(Transform trans, string path)
    {
        EarthUISprite spriteUI = trans.GetComponent<EarthUISprite>();
        if (null != spriteUI)
        {
            SpriteRenderer sr = spriteUI.spriteRenderer;
            if (null != sr && null != sr.sprite)
            {
                ResInfo res = new ResInfo(path, sr.sprite.name, eUIResType.Sprite);
                AddResInfo(res);
            }

            Texture2D blinkTex = spriteUI.blinkTex;
            if (null != blinkTex)
            {
                ResInfo res = new ResInfo(path, blinkTex.name, eUIResType.SpriteBlink);
                AddResInfo(res);
            }
        }

        EarthUILabel labelUI = trans.GetComponent<EarthUILabel>();
        if (null != labelUI)
        {
            // A TrueType font takes precedence; the bitmap font is recorded only when there is no
            // TrueType font.
            Font font = labelUI.trueTypeFont;
            if (null != font)
            {
                ResInfo res = new ResInfo(path, font.name, eUIResType.Font);
                AddResInfo(res);
            }
            else
            {
                UIFont bitmapFont = labelUI.bitmapFont;
                if (null != bitmapFont)
                {
                    ResInfo res = new ResInfo(path, bitmapFont.name, eUIResType.BitmapFont);
                    AddResInfo(res);
                }
            }
        }
    }

    /// <summary>
    /// Entries with a null or empty filename are dropped both when capturing and when loading, so
    /// the list never holds them.
    /// </summary>
    private void AddResInfo(ResInfo info)
    {
        if (!string.IsNullOrEmpty(info.filename))
        {
            if (null == resList)
                resList = new List<ResInfo>();
            resList.Add(info);
        }
    }

    /// <summary>
    /// Reads one chunk per call and advances i past the tag and its fields. A RINF chunk must hold
    /// path, filename and the int type in that order, matching WriteInfoData. An unrecognised tag
    /// moves i to length, which abandons the rest of the data.
    /// </summary>
    protected override void SetInfoValue(byte[] data, ref int i, int length)
    {
        int c = EarthUIInfoUtil.GetChunk(data, ref i, ChunkNames);
        switch (c)
        {
            case eChunk.NAME:
                {
                    prefabname = EarthUIInfoUtil.GetText(data, ref i);
                }
                break;

            case eChunk.RINF:
                {
                    ResInfo info = new ResInfo();
                    info.path = EarthUIInfoUtil.GetText(data, ref i);
                    info.filename = EarthUIInfoUtil.GetText(data, ref i);
                    info.type = (eUIResType)EarthUIInfoUtil.GetInt(data, ref i);
                    AddResInfo(info);
                }
                break;

            default:
                i = length;
                break;
        }
    }

    /// <summary>
    /// Writes the NAME chunk first and then one RINF chunk per resource in list order. A null or
    /// empty resList yields the name alone.
    /// </summary>
    protected override void WriteInfoData(out List<byte> data)
    {
        data = new List<byte>();

        EarthUIInfoUtil.SetChunk(data, ChunkNames[eChunk.NAME]);
        EarthUIInfoUtil.SetValue(data, prefabname);

        if (null != resList)
        {
            int c = resList.Count;
            for (int i = 0; i < c; ++i)
            {
                EarthUIInfoUtil.SetChunk(data, ChunkNames[eChunk.RINF]);
                EarthUIInfoUtil.SetValue(data, resList[i].path);
                EarthUIInfoUtil.SetValue(data, resList[i].filename);
                EarthUIInfoUtil.SetValue(data, (int)resList[i].type);
            }
        }
    }
}

/// <summary>
/// Snapshot of one GameObject: its name, the parent string supplied by the caller, and one
/// EarthUIPrefabComponentInfo per recognised component.
/// </summary>
public class EarthUIPrefabObjectInfo
{
    public string name;
    public string parent;
    public List<EarthUIPrefabComponentInfo> components;

    public EarthUIPrefabObjectInfo(string name, string parent)
    {
        this.name = name;
        this.parent = parent;
    }

    /// <summary>
    /// A null transform leaves name, parent and components null. Otherwise the Transform entry is
    /// always first, and the others follow in a fixed order only when present, so a component's
    /// index in the list varies between objects.
    /// </summary>
    public EarthUIPrefabObjectInfo(Transform trans, string parent)
    {
        if (null == trans)
            return;
        name = trans.gameObject.name;
        this.parent = parent;

        EarthUIPrefabComponentInfo transCompInfo = new EarthUIPrefabComponentInfo("Transform");
        transCompInfo.AddProperty(trans);
        AddComponentInfo(transCompInfo);

        BoxCollider bmi = trans.GetComponent<BoxCollider>();
        if (null != bmi)
        {
            EarthUIPrefabComponentInfo compInfo = new EarthUIPrefabComponentInfo("BoxCollider");
            compInfo.AddProperty(bmi);
            AddComponentInfo(compInfo);
        }

        EarthUISprite spriteUI = trans.GetComponent<EarthUISprite>();
        if (null != spriteUI)
        {
            EarthUIPrefabComponentInfo compInfo = new EarthUIPrefabComponentInfo("EarthUISprite");
            compInfo.AddProperty(spriteUI);
            AddComponentInfo(compInfo);
        }

        EarthUILabel labelUI = trans.GetComponent<EarthUILabel>();
        if (null != labelUI)
        {
            EarthUIPrefabComponentInfo compInfo = new EarthUIPrefabComponentInfo("EarthUILabel");
            compInfo.AddProperty(labelUI);
            AddComponentInfo(compInfo);
        }

        Animator anim = trans.GetComponent<Animator>();
        if (null != anim)
        {
            EarthUIPrefabComponentInfo compInfo = new EarthUIPrefabComponentInfo("Animator");
            compInfo.AddProperty(anim);
            AddComponentInfo(compInfo);
        }

        UISlider slider = trans.GetComponent<UISlider>();
        if (null != slider)
        {
            EarthUIPrefabComponentInfo compInfo = new EarthUIPrefabComponentInfo("UISlider");
            // parent is forwarded so that the slider's fg, bg and thumb paths get it as a prefix.
            compInfo.AddProperty(slider, parent);
            AddComponentInfo(compInfo);
        }

        EarthUIAlpha alpha = trans.GetComponent<EarthUIAlpha>();
        if (null != alpha)
        {
            EarthUIPrefabComponentInfo compInfo = new EarthUIPrefabComponentInfo("EarthUIAlpha");
            compInfo.AddProperty(alpha);
            AddComponentInfo(compInfo);
        }

        UITexture textureUI = trans.GetComponent<UITexture>();
        if (null != textureUI)
        {
            EarthUIPrefabComponentInfo compInfo = new EarthUIPrefabComponentInfo("UITexture");
            compInfo.AddProperty(textureUI);
            AddComponentInfo(compInfo);
        }
    }

    /// <summary>
    /// Empties each component's dictionaries before emptying the list, so component infos still
    /// referenced elsewhere come back empty too.
    /// </summary>
    public void Clear()
    {
        if (null != components)
        {
            foreach (var c in components)
            {
                if (null != c)
                    c.Clear();
            }
            components.Clear();
        }
    }

    /// <summary>
    /// Null components are ignored, and the list is created on the first real add.
    /// </summary>
    private void AddComponentInfo(EarthUIPrefabComponentInfo comp)
    {
        if (null != comp)
        {
            if (null == components)
                components = new List<EarthUIPrefabComponentInfo>();
            components.Add(comp);
        }
    }
}
