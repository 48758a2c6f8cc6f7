/*
 * Static graphics-settings hub: public statics hold the quality flags, and the methods map
 * material shaders to runtime shaders and toggle global and per-material keywords for sea, shadow,
 * lighting and terrain. Initialize caches the shader property IDs and applies the hardware shadow
 * bias. ChangeGraphicsLevel writes a preset through the setters, then UpdateLimitGraphicsSetting
 * lowers anything above the dbHardWare record. The ReplaceShaders family walks renderers to
 * materials, resolves a name with GetReplaceShaderName, loads it with Shader.Find and resets
 * colors and keywords. ResetableUtil restores defaults, so Initialize must run again afterwards.
 */
using UnityEngine;
/// <summary>
/// グラフィック関連の補助クラス
/// </summary>
public class GraphicsUtil
{
    private const float DefaultTerrainObjDistanceScale = 1.2f; //「1.15」だと一画面分だけ抜ける方向があるため、バッファを増量
    private const bool DefaultPostEffects = false;
    /// <summary>
    /// Equals the length of EXPONENT; the exponent helpers read EXPONENT[MaxExponent - 1] as their
    /// cap of 2048, so the constant and the table must change together.
    /// </summary>
    private const int MaxExponent = 12;

    /// <summary>
    /// These shader property IDs stay 0 until Initialize fills them, and ResetableUtil sets most of
    /// them back to 0; every helper below that passes one of them depends on Initialize having run
    /// since the last reset.
    /// </summary>
    private static int AddColorID = 0;
    private static int SubColorID = 0;
    private static int ColorID = 0;
    private static int ColorOffsetID = 0;
    private static int ZOffsetID = 0;
    /// <summary>
    /// Every SSAO setter returns early while this is null, so they have no effect until it holds an
    /// effect instance.
    /// </summary>
    private static SSAOEffectCustom ssao = null;
    public static bool bReceiveShadow = true;
    public static bool isMultiLight = false;
    public static float terrainObjDistanceScale = DefaultTerrainObjDistanceScale;
    public static float objectAngleScale = 1f;
    public static bool enableTerrainNormalMap = false;
    public static bool enablePostEffects = DefaultPostEffects;
    /// <summary>
    /// ChangeGraphicsLevel writes 0, 3 or 10 here, and UpdateLimitGraphicsSetting can only lower it
    /// to the hardware value before asking TerrainUpdater to rebuild objects.
    /// </summary>
    public static int terrainObjDensity = 10;
    public static bool enableKeyword_SIMPLE_TERRAIN_SHADER = false;
    public static bool isUIAnimation = true;
    /// <summary>
    /// Kept in 0..3 by SetPtclCloudsPerGroup; UpdateLimitGraphicsSetting also uses it as the
    /// ceiling for the hardware cloud count.
    /// </summary>
    public static int ptclCloudPerGroup = 3;
    public static int shadowCascades = 4;
    public static float shadowDistanceMin = 30f;
    public static float shadowDistanceMax = 600f;
    /// <summary>
    /// bSeaRimEnable and bSeaShoalEnable cache the last requested state, which SwitchSeaRim and
    /// SwitchSeaShoal invert.
    /// </summary>
    public static bool bSeaRimEnable = true;
    public static bool bSeaShoalEnable = true;
    /// <summary>
    /// Current sea bump level, kept in 0..2 by SetSeaBump; AddSeaBump and SubSeaBump cycle it, and
    /// UpdateLimitGraphicsSetting uses it as the upper bound for the hardware value.
    /// </summary>
    public static int nSeaBumpNum = 2;
    public static bool enableNightLight = false;
    public static bool enableWaterReflection = false;
    /// <summary>
    /// Five per-level flags read by CheckBump; SetTerrainBumpEnable writes them either one by one
    /// or from a min..max range.
    /// </summary>
    public static bool bTerrainBumpEnableL0 = true;
    public static bool bTerrainBumpEnableL1 = true;
    public static bool bTerrainBumpEnableL2 = true;
    public static bool bTerrainBumpEnableL3 = true;
    public static bool bTerrainBumpEnableL4 = true;
    /// <summary>
    /// The range last passed to SetTerrainBumpEnable(int, int), after clamping to -1..4; the
    /// boolean overload leaves these two untouched.
    /// </summary>
    public static int nTerrainBumpEnableMin = 0;
    public static int nTerrainBumpEnableMax = 4;
    /// <summary>
    /// When false, UpdateTerrainBumpEnable turns on the simple terrain keyword for levels without
    /// bump, instead of only disabling the terrain normal map.
    /// </summary>
    public static bool bTerrainDiffuse = true;
    /// <summary>
    /// Powers of two from 1 (2^0) to 2048 (2^11), scanned in ascending order by the GetExponent
    /// helpers.
    /// </summary>
    private static readonly int[] EXPONENT = new int[] { 1, 2, 4, 8, 16, 32, 64, 128, 256, 512, 1024, 2048 };

    /// <summary>
    /// 初期化
    /// シェーダープロパティをキャッシュ
    /// </summary>
    public static void Initialize()
	{
		// The cached IDs let SetColor and SetFloat skip the string lookup on each call; they must
		// be set before ReplaceShaders or the color helpers run.
		AddColorID = Shader.PropertyToID( "_AddColor" );
		SubColorID = Shader.PropertyToID( "_SubColor" );
		ColorID = Shader.PropertyToID( "_Color" );
		ColorOffsetID = Shader.PropertyToID( "_ColorOffset" );
		ZOffsetID = Shader.PropertyToID( "_ZOffset" );
		// The hardware setup runs after the IDs are cached, so this one call prepares both.
		InitializeGraphicsSetting();
    }

    /// <summary>
    /// 初期状態の設定を行う
    /// </summary>
    public static void InitializeGraphicsSetting()
    {
        // Apply.
        entityHardWare hw = SingletonMonoBehaviour<dbHardWare>.instance.Get();
        // A bias of zero or less in the hardware record leaves the light's existing bias
        // untouched.
        if (hw.shadowBias > 0f)
        {
            SetShadowBias(hw.shadowBias);
        }
    }

    /// <summary>
    /// グラフィック設定下限値の設定
    /// </summary>
    public static void UpdateLimitGraphicsSetting()
    {
        // The hardware record acts as a floor on quality: each check below can only turn a feature
        // off or lower a count, never raise it. Running this after a level change therefore caps
        // that level to the device.
        entityHardWare hw = SingletonMonoBehaviour<dbHardWare>.instance.Get();

        // Apply
        if (hw.SSAO == 0)
        {
            // SSAOはOFF
            Environment.UseSSAO = false;
        }
        if (hw.shadow == 0)
        {
            // シャドウはOFF
            Environment.UseShadowLight = false;
        }
        if (hw.objShadow == 0)
        {
            // 影はOFF
            Environment.UseObjShadow = false;
        }
        if (hw.charaShadow == 0)
        {
            // キャラは影を受けない
            SetReceiveShadow(false);
        }
        // With the bound check, a value of -1, or one at or above the current level, leaves the
        // sea bump alone. With current 2 and hardware 1 the level drops to 1; with hardware 2
        // nothing changes.
        if (0 <= hw.seaBump && hw.seaBump < nSeaBumpNum)
        {
            // 海の立体効果の下限値
            SetSeaBump(hw.seaBump);
        }
        if (hw.seaShoal == 0)
        {
            // 海の浅瀬はOFF
            SetSeaShoal(false);
        }
        if (hw.seaRim == 0)
        {
            // 海の縁はOFF
            SetSeaRim(false);
        }
        // Clouds follow the same lowering rule: with 3 per group and a hardware count of 1, this
        // sets 1 and raises the cloud recreate flag.
        if (0 <= hw.cloudCount && hw.cloudCount < ptclCloudPerGroup)
        {
            SetPtclCloudsPerGroup(hw.cloudCount);
        }
        // A density change only takes effect once TerrainUpdater resets its objects, so the reset
        // follows the assignment.
        if (0 <= hw.terrainObjDensity && hw.terrainObjDensity < terrainObjDensity)
        {
            // 背景オブジェクト生成数の下限値
            terrainObjDensity = hw.terrainObjDensity;
            SingletonMonoBehaviour<TerrainUpdater>.instance.ResetTerrainObject();
        }
    }

    /// <summary>
    /// グラフィック設定レベル
    /// </summary>
    /// <param name="level">Level.</param>
    public static void ChangeGraphicsLevel(int level)
    {
        // Each level sets every feature it covers explicitly, so the result does not depend on the
        // previous level, except that level 2 skips SetTerrainDiffuse. A level other than 0, 1 or
        // 2 changes nothing here, and only the hardware limits at the end run.
        if (level == 0)
        {
            // SSAO=OFF, バンプ=OFF, ライティング=OFF, 影=OFF, キャラへの影=OFF, 
            Environment.UseSSAO = false;
            // The bump flags and the diffuse flag must be written before UpdateTerrainBumpEnable,
            // which reads them to choose each terrain material's keywords; (-1, -1) clears all
            // five flags.
            GraphicsUtil.SetTerrainBumpEnable(-1, -1);
            GraphicsUtil.SetTerrainDiffuse(false);
            GraphicsUtil.UpdateTerrainBumpEnable();
            Environment.UseShadowLight = false;
            Environment.UseObjShadow = false;
            GraphicsUtil.SetReceiveShadow(false);
            GraphicsUtil.SetSeaBump(1);
            GraphicsUtil.SetSeaShoal(false);
            GraphicsUtil.SetSeaRim(true);
            GraphicsUtil.SetPtclCloudsPerGroup(1);
            // Density is assigned before ResetTerrainObject and RunObjMng, so the rebuilt objects
            // use the new value; the other levels keep the same order.
            GraphicsUtil.terrainObjDensity = 0;
            SingletonMonoBehaviour<TerrainUpdater>.instance.ResetTerrainObject();
            SingletonMonoBehaviour<TerrainUpdater>.instance.RunObjMng();
            SetWaterReflection(false);
            SetDepthTexture(false);
        }
        else if (level == 1)
        {
            // SSAO=OFF, バンプ=最初のレベルのみ, ライティング=ON, 影=ON, キャラへの影=OFF, 
            Environment.UseSSAO = false;
            // (0, 0) enables only L0, which CheckBump maps to each root node's minimum LOD level.
            GraphicsUtil.SetTerrainBumpEnable(0, 0);
            GraphicsUtil.SetTerrainDiffuse(true);
            GraphicsUtil.UpdateTerrainBumpEnable();
            Environment.UseShadowLight = true;
            Environment.UseObjShadow = true;
            GraphicsUtil.SetReceiveShadow(false);
            GraphicsUtil.SetSeaBump(2);
            GraphicsUtil.SetSeaShoal(true);
            GraphicsUtil.SetSeaRim(true);
            GraphicsUtil.SetPtclCloudsPerGroup(2);
            GraphicsUtil.terrainObjDensity = 3;
            SingletonMonoBehaviour<TerrainUpdater>.instance.ResetTerrainObject();
            SingletonMonoBehaviour<TerrainUpdater>.instance.RunObjMng();
            SetWaterReflection(false);
            SetDepthTexture(true);
        }
        else if (level == 2)
        {
            // SSAO=ON, バンプ=ON, ライティング=ON, 影=ON, キャラへの影=ON, 
            Environment.UseSSAO = true;
            // (0, 4) enables all five flags. bTerrainDiffuse is not set at this level, so it keeps
            // whatever an earlier call left, and it only affects levels that CheckBump rejects.
            GraphicsUtil.SetTerrainBumpEnable(0, 4);
            GraphicsUtil.UpdateTerrainBumpEnable();
            Environment.UseShadowLight = true;
            Environment.UseObjShadow = true;
            GraphicsUtil.SetReceiveShadow(true);
            GraphicsUtil.SetSeaBump(2);
            GraphicsUtil.SetSeaShoal(true);
            GraphicsUtil.SetSeaRim(true);
            GraphicsUtil.SetPtclCloudsPerGroup(3);
            GraphicsUtil.terrainObjDensity = 10;
            SingletonMonoBehaviour<TerrainUpdater>.instance.ResetTerrainObject();
            SingletonMonoBehaviour<TerrainUpdater>.instance.RunObjMng();
            SetWaterReflection(true);
            SetDepthTexture(true);
        }
        // Runs last so that the device's hardware limits override any feature the chosen level
        // turned on.
        GraphicsUtil.UpdateLimitGraphicsSetting();
    }

	/// <summary>
	/// 常時アニメーション 指定されたGameObject以下の全ての Animator.cullingMode を AnimatorCullingMode.AlwaysAnimate に設定する
	/// </summary>
	/// <param name="go"></param>
	public static void SetAlwaysAnimation(GameObject go)
	{
		if (go == null)
		{
			return;
		}

		// Toggling the object off and on re-initializes its Animators, as ResetAnimation also
		// does, before their culling modes are changed.
		go.SetActive (false);
		go.SetActive (true);

		Animator[] anims = go.GetComponents<Animator> ();
		for (int i = 0; i < anims.Length; i++)
		{
			anims[i].cullingMode = AnimatorCullingMode.AlwaysAnimate;
		}
		// Passing true includes Animators on inactive descendants, so they also animate once
		// shown.
		anims = go.GetComponentsInChildren<Animator> (true);
		for (int i = 0; i < anims.Length; i++)
		{
			anims[i].cullingMode = AnimatorCullingMode.AlwaysAnimate;
		}
	}

    // 再生成したAnimatorがアクティブ中だと、モデルがスライドしてしまうので、
    // 非アクティブ化して再起動させます。
	public static void ResetAnimation( GameObject go )
	{
		if ( go == null )
		{
			return;
		}

        // Only an object that is active itself is toggled: the off/on pair would otherwise leave
        // an inactive object active.
        if (go.activeSelf == true)
        {
            go.SetActive(false);
            go.SetActive(true);
        }
	}

	/// <summary>
	/// 指定されたTransformをリセットする
	/// </summary>
	/// <param name="trans"></param>
	public static void ResetTransform( Transform trans )
	{
		if ( trans == null )
		{
			return;
		}
		// Resets to parent-relative identity (origin, no rotation, unit scale); world placement
		// still follows the parent.
		trans.localPosition = Vector3.zero;
		trans.localRotation = Quaternion.identity;
		trans.localScale = Vector3.one;
	}

    /// <summary>
    /// 指定されたマテリアルに対応するシェーダ名を取得する
    /// </summary>
    /// <param name="mat"></param>
    /// <returns></returns>
    public static string GetReplaceShaderName(Material mat)
    {
        // A null material, or a key with no case below, yields null, which ReplaceShaders treats
        // as no mapping.
        if (mat != null)
        {
            // Flag materials are matched by material name before anything else, so they get
            // "Custom/Toon/BgObj/Basic NL" regardless of their current shader.
            if (mat.name.Contains("FlagRed") ||
                mat.name.Contains("FlagBlue"))
            {
                return "Custom/Toon/BgObj/Basic NL";
            }

            string shaderName = null;
            // A material whose name contains '@' names its target shader itself: leading '@'
            // characters are stripped, along with the " (Instance)" suffix Unity appends to
            // instantiated materials. "@Custom/Toon/Hair (Instance)" becomes "Custom/Toon/Hair".
            // Otherwise the current shader's name is the key.
            if (mat.name.Contains("@"))
            {
                shaderName = mat.name.TrimStart(new char[] { '@' }).Replace(" (Instance)", string.Empty);
            }
            else if (mat.shader != null)
            {
                shaderName = mat.shader.name;
            }

            // If shaderName stayed null, a switch on a null string matches no case and falls to
            // default, so the method returns null. Most cases map a shader and its " REPLACE" twin
            // to the plain name.
            switch (shaderName)
            {
                case "Custom/Billboard/Basic": return "Custom/Billboard/Basic";
                case "Custom/Billboard/Bumped": return "Custom/Billboard/Bumped";

                case "Diffuse":
                case "Custom/Diffuse/Light": return "Custom/Diffuse/Light";
                case "Custom/Toon/BgObj/Basic":
                case "Custom/Toon/BgObj/Basic REPLACE": return "Custom/Toon/BgObj/Basic";
                case "Custom/Toon/BgObj/Emit":
                case "Custom/Toon/BgObj/Emit REPLACE"		: return "Custom/Toon/BgObj/Emit";
                case "Custom/Toon/BgObj/Basic NL":
                case "Custom/Toon/BgObj/Basic NL REPLACE"		: return "Custom/Toon/BgObj/Basic NL";
                case "Custom/Toon/BgObj/Basic NL DS":
                case "Custom/Toon/BgObj/Basic NL DS REPLACE"		:
                    {
                        // The DS variants are still mapped, but every match is logged as an error.
                        Debug.LogError("DS Shader found!");
                        return "Custom/Toon/BgObj/Basic NL DS";
                    }
                case "Custom/Toon/BgObj/Basic VC":
                case "Custom/Toon/BgObj/Basic VC REPLACE": return "Custom/Toon/BgObj/Basic VC";
                case "Custom/Toon/BgObj/Punch VC":
                case "Custom/Toon/BgObj/Punch VC REPLACE": return "Custom/Toon/BgObj/Punch VC";
                case "Custom/Toon/BgObj/Basic VC First":
                case "Custom/Toon/BgObj/Basic VC First REPLACE": return "Custom/Toon/BgObj/Basic VC First";
                case "Custom/Toon/BgObj/Punch":
                case "Custom/Toon/BgObj/Punch REPLACE": return "Custom/Toon/BgObj/Punch";
                case "Custom/Toon/BgObj/Ground":
                case "Custom/Toon/BgObj/Ground REPLACE": return "Custom/Toon/BgObj/Ground";
                case "Custom/Toon/BgObj/Tree":
                case "Custom/Toon/BgObj/Tree REPLACE"			: return "Custom/Toon/BgObj/Tree";
                case "Custom/Toon/BgObj/Trans":
                case "Custom/Toon/BgObj/Trans REPLACE"			: return "Custom/Toon/BgObj/Trans";
                case "Custom/Toon/BgObj/Trans NoShadow":
                case "Custom/Toon/BgObj/Trans NoShadow REPLACE"	: return "Custom/Toon/BgObj/Trans NoShadow";
                case "Custom/Toon/BgObj/TransMultiply":
                case "Custom/Toon/BgObj/TransMultiply REPLACE"	: return "Custom/Toon/BgObj/TransMultiply";
                case "Custom/Toon/BgObj/BillBoard":
                case "Custom/Toon/BgObj/BillBoard REPLACE"	: return "Custom/Toon/BgObj/BillBoard";

                case "Custom/Toon/BgSeaObj/Punch":
                case "Custom/Toon/BgSeaObj/Punch REPLACE"	: return "Custom/Toon/BgSeaObj/Punch";

                case "Custom/Toon/BgObj/Volcano"			: return "Custom/Toon/BgObj/Volcano";
                case "Custom/Toon/BgObj/Discovery"			: return "Custom/Toon/BgObj/Discovery";
                case "Custom/Toon/BgObj/Discovery VC"		: return "Custom/Toon/BgObj/Discovery VC";

                case "Custom/Toon/Outline"			:
                case "Custom/Toon/Outline MultiVtxColor":
                case "Custom/Toon/Outline Sea"			:
                case "Custom/Toon/Outline Transparent"		:
                case "Custom/Toon/Outline PunchThrough"		:
                case "Custom/Toon/Outline PunchThrough Sea"	:
                case "Custom/Toon/Outline PunchThrough VC"	:
                case "Custom/LightedBumpedOutline":
                // These outline shaders return the material's current shader name rather than the
                // key; the two can differ when the key came from an '@' material name.
                case "Custom/Toon/Outline Bumped": return mat.shader.name;
                case "Custom/Toon/Outline Unit":
                case "Custom/Toon/Outline Unit REPLACE"			: return "Custom/Toon/Outline Unit";
                case "Custom/Toon/Outline Unit Skin":
                case "Custom/Toon/Outline Unit Skin REPLACE"	: return "Custom/Toon/Outline Unit Skin";
                case "Custom/Toon/Outline Unit DS":
                case "Custom/Toon/Outline Unit DS REPLACE"		: return "Custom/Toon/Outline Unit DS";
                case "Custom/Toon/Outline Unit PT":
                case "Custom/Toon/Outline Unit PT REPLACE"		: return "Custom/Toon/Outline Unit PT";
                case "Custom/Toon/Outline Unit PT DS":
                case "Custom/Toon/Outline Unit PT DS REPLACE"	: return "Custom/Toon/Outline Unit PT DS";
                case "Custom/Toon/Outline Unit TR":
                case "Custom/Toon/Outline Unit TR REPLACE"		: return "Custom/Toon/Outline Unit TR";
                case "Custom/Toon/Outline Unit TR UVA":
                case "Custom/Toon/Outline Unit TR UVA REPLACE"	: return "Custom/Toon/Outline Unit TR UVA";
                case "Custom/Toon/Outline Unit TR DS":
                case "Custom/Toon/Outline Unit TR DS REPLACE"	: return "Custom/Toon/Outline Unit TR DS";
                case "Custom/Toon/Outline Unit MaskedSpec":
                case "Custom/Toon/Outline Unit MaskedSpec REPLACE"	: return "Custom/Toon/Outline Unit MaskedSpec";
                case "Custom/Toon/Outline Unit Icon":
                    return "Custom/Toon/Outline Unit Icon";

                case "Custom/Toon/Hair":
                case "Custom/Toon/Hair REPLACE"			: return "Custom/Toon/Hair";

                case "Custom/Toon/Unlit TR UVA":
                case "Custom/Toon/Unlit TR UVA REPLACE"			: return "Custom/Toon/Unlit TR UVA";

                #region Terrain
                // Grass and tree shaders collapse to their Obj variants, so board and non-board
                // trees share "Custom/Terrain/TreeShader Obj".
                case "Custom/Terrain/BoardGrassShader":
                case "Custom/Terrain/BoardGrassShader Obj"			: return "Custom/Terrain/BoardGrassShader Obj";
                case "Custom/Terrain/TreeShader":
                case "Custom/Terrain/TreeShader Obj":
                case "Custom/Terrain/BoardTreeShader":
                case "Custom/Terrain/BoardTreeShader Obj"			: return "Custom/Terrain/TreeShader Obj";
                case "Custom/Terrain/RiverShader"					: return "Custom/Terrain/RiverShader";
                case "Custom/Terrain/LavaShader"					: return "Custom/Terrain/LavaShader";
                case "Custom/Terrain/SwampShader"					: return "Custom/Terrain/SwampShader";
                #endregion

                #region Particle SHADERS
                // Built-in particle shader names are redirected to the Custom/Particles shader of
                // the same name.
                case "Particles/Additive":
                case "Custom/Particles/Additive":
                    return "Custom/Particles/Additive";
                case "Custom/Particles/Additive FarFade":
                    return "Custom/Particles/Additive FarFade";
                case "Particles/Additive Front":
                case "Custom/Particles/Additive Front":
                    return "Custom/Particles/Additive Front";
                case "Particles/Additive (Soft)":
                case "Custom/Particles/Additive (Soft)":
                    return "Custom/Particles/Additive (Soft)";
                case "Custom/Particles/Additive Front(Soft)":
                    return "Custom/Particles/Additive Front(Soft)";
                case "Particles/Alpha Blended":
                case "Custom/Particles/Alpha Blended":
                    return "Custom/Particles/Alpha Blended";
                case "Custom/Particles/Alpha Blended FarFade":
                    return "Custom/Particles/Alpha Blended FarFade";
                case "Custom/Particles/Alpha Blended Front":
                    return "Custom/Particles/Alpha Blended Front";
                case "Particles/Alpha Blended Premultiply":
                case "Custom/Particles/Alpha Blended Premultiply":
                    return "Custom/Particles/Alpha Blended Premultiply";
                case "Custom/Particles/Alpha Blended Premultiply Front":
                    return "Custom/Particles/Alpha Blended Premultiply Front";
                case "Custom/Particles/Multiply":
                    return "Custom/Particles/Multiply";
                case "Custom/Particles/Multiply Front":
                    return "Custom/Particles/Multiply Front";
                case "Custom/Particles/Multiply (Double)":
                    return "Custom/Particles/Multiply (Double)";
                case "Custom/Particles/Multiply Front(Double)":
                    return "Custom/Particles/Multiply Front(Double)";
                case "Custom/Particles/VertexLit Blended":
                    return "Custom/Particles/VertexLit Blended";
                case "Custom/UI/Texture":
                    return "Custom/UI/Texture";
                case "Custom/Diffuse/AddVtxColor Transparent":
                    return "Custom/Diffuse/AddVtxColor Transparent";
                #endregion

                case "Unlit/Transparent":
                case "Custom/Unlit/Transparent"		:
                case "Custom/Unlit/Transparent REPLACE"	: return "Custom/Unlit/Transparent";
                case "Custom/Unlit/Additive"			:
                case "Custom/Unlit/Additive REPLACE": return "Custom/Unlit/Additive";
                case "Transparent/Diffuse": return "Transparent/Diffuse";
                case "Custom/Crystal": return "Custom/Crystal";
                case "Custom/Noop": return "Custom/Noop";
                case "Custom/NoopFixed": return "Custom/NoopFixed";
                case "Custom/ObjectShadow": return "Custom/ObjectShadow";
                case "Custom/SubWindow/Shadow": return "Custom/SubWindow/Shadow";
                case "Custom/SubWindow/Background": return "Custom/SubWindow/Background";
                case "Custom/SubWindow/Background VC": return "Custom/SubWindow/Background VC";
                case "Custom/SubWindow/Background VC ZOffset": return "Custom/SubWindow/Background VC ZOffset";
                default:
                    break;
            }
        }
        return null;
    }
    
    /// <summary>
    /// 指定されたマテリアルに対応するシェーダ名を取得する
    /// </summary>
    /// <param name="mat"></param>
    /// <returns></returns>
    public static string GetReplaceShaderName_BaseObj(Material mat)
    {
        if (mat != null)
        {
            // Base objects use their own mapping for these four names. "Transparent/Diffuse" maps
            // to "Custom/BaseObj/Diffuse" here, whereas GetReplaceShaderName keeps it as is, and
            // every other name falls through to the general mapping.
            switch(mat.shader.name)
            {
                case "Custom/Toon/Outline Unit"			:
                case "Custom/Toon/Outline Unit REPLACE"			: return "Custom/Toon/Outline Unit";
                case "Custom/Toon/Outline Unit DS"			:
                case "Custom/Toon/Outline Unit DS REPLACE"		: return "Custom/Toon/Outline Unit DS";
                case "Transparent/Diffuse"			: return "Custom/BaseObj/Diffuse";
                case "Custom/BaseObj/BGScroll"			: return "Custom/BaseObj/BGScroll";
                default: return GraphicsUtil.GetReplaceShaderName(mat);
            }
        }
        return null;
    }

    /// <summary>
    /// 手持ちのシェーダを使用できるシェーダに置き換える
    /// </summary>
    /// <param name="obj"></param>
    public static void ReplaceShaders(GameObject obj, bool isTerrainLight = false, RenderPreset.PresetParam renderPresetParam = null, bool isBaseObj = false, float zOffset = float.NegativeInfinity)
    {
        if (obj == null)
        {
            return;
        }

        // Passing true includes inactive renderers, so hidden parts are converted too. Reading
        // materials gives each renderer its own material instances, so the edits stay off the
        // shared assets.
        Renderer[] renderers = obj.GetComponentsInChildren<Renderer>(true);
        foreach (Renderer rend in renderers)
        {
            ReplaceShaders(rend.materials, isTerrainLight, renderPresetParam, isBaseObj, zOffset);
        }
    }

    /// <summary>
    /// 手持ちのマテリアルに対して、シェーダ置き換え、各種調整を行う
    /// </summary>
    /// <param name="mats"></param>
    /// <param name="isTerrainLight"></param>
    /// <param name="renderPresetParam"></param>
    /// <param name="isBaseObj"></param>
    /// <param name="zOffset"></param>
    public static void ReplaceShaders(Material[] mats, bool isTerrainLight = false, RenderPreset.PresetParam renderPresetParam = null, bool isBaseObj = false, float zOffset = float.NegativeInfinity)
    {
        // Each material goes through one of four shader branches. The background keyword, naming,
        // render queue and z offset steps below follow, whichever branch was taken.
        foreach (var m in mats)
        {
            // isBaseObj selects the base-object table, which checks its own four names before
            // falling back to the general one.
            string name = (!isBaseObj) ? GetReplaceShaderName(m) : GetReplaceShaderName_BaseObj(m);
            if (name != null)
            {
                // Shader.Find returns null for a shader not available at runtime, so "Diffuse" is
                // tried next; the color and light setup runs only once a shader was found.
                m.shader = Shader.Find(name);
                if (m.shader == null)               // Default
                {
                    m.shader = Shader.Find("Diffuse");
                }
                if( m.shader != null )
                {
                    // Every converted material gets a white _SubColor and a black _AddColor with
                    // alpha 1, so the later alpha and color helpers start from known values.
                    m.SetColor(SubColorID, new Color(1, 1, 1, 1));
                    m.SetColor( AddColorID, new Color(0, 0, 0, 1));
                    SetTerrainLight(m, isTerrainLight);
                }
            }
            else if (m.shader.name == string.Empty)
            {
                if (!isTerrainLight)
                {
                    m.shader = Shader.Find("Custom/Toon/Outline Unit");
                }
                else
                {
                    m.shader = Shader.Find("Custom/Toon/BgObj/Basic");
                }
                m.SetColor(SubColorID, new Color(1, 1, 1, 1));
                m.SetColor(AddColorID, new Color(0, 0, 0, 1));
                SetTerrainLight(m, isTerrainLight);
            }
            else if (Shader.Find(m.shader.name) != null)
            {
                m.shader = Shader.Find(m.shader.name);
                m.SetColor(SubColorID, new Color(1, 1, 1, 1));
                m.SetColor(AddColorID, new Color(0, 0, 0, 1));
                SetTerrainLight(m, isTerrainLight);
            }
            else
            {
                // Unknown shaders are logged and left as they are; the steps below still apply.
                Debug.LogWarning("UNKNOWN SHADER [" + m.shader.name + "]\nMATERIAL [" + m.name + "]");
            }

            // 背景テクスチャ上書き
            if (name != null && name.Contains("Toon/Bg")
                && !name.Contains("Volcano")
                && !name.Contains("Tree")
				&& !name.Contains("Decr")
				&& !name.Contains("Multiply")
                )
            {
                EnableNightTexture(m, m.GetTexture("_NightTex") != null);
				// Non-billboard materials without a _NormalMap texture get the normal map
				// disabled; materials that have one keep their keywords.
				if( !name.Contains( "Bill" ) && m.GetTexture( "_NormalMap") == null )
                {
                    DisableNormalMap(m);
                }
            }

            // Terrain-lit materials are renamed to their shader name, which is what
            // SetShaderFromMaterialName later passes to Shader.Find.
            if (isTerrainLight)
            {
                m.name = m.shader.name;
            }

            // A preset changes the queue only when its change flag is set and its queue is zero or
            // more; otherwise the material's queue stays as it was.
            if (renderPresetParam != null && renderPresetParam.change)
            {
                // Replace render queue.
                if (0 <= renderPresetParam.renderQueue)
                {
                    m.renderQueue = renderPresetParam.renderQueue;
                }
            }

            // Negative infinity is the default and means leave _ZOffset alone, so any finite
            // offset, 0 included, is written.
            if (!float.IsNegativeInfinity(zOffset))
            {
                m.SetFloat(ZOffsetID, zOffset);
            }
        }
    }

	/// <summary>
	/// 手持ちのシェーダを使用できるシェーダに置き換える
	/// </summary>
	/// <param name="obj"></param>
	public static void ReplaceSkinShaders(GameObject obj, bool isTerrainLight = false, RenderPreset.PresetParam renderPresetParam = null, bool isBaseObj = false, float zOffset = float.NegativeInfinity)
	{
		if (obj == null)
		{
			return;
		}

		// Unlike ReplaceShaders, this edits sharedMaterials, so the change reaches every renderer
		// that uses the same material asset.
		Renderer[] renderers = obj.GetComponentsInChildren<Renderer>(true);
		foreach (Renderer rend in renderers)
		{
			// 通常のシェーダを置き換える
			foreach (var m in rend.sharedMaterials)
			{
				var replace_name = GetReplaceShaderName(m);
		        // Only materials that map to the unit outline shader and whose names contain
		        // "skin" or "_fc_" switch to the skin variant; every other material keeps its
		        // shader.
		        if (replace_name == "Custom/Toon/Outline Unit")
		        {
		            if (m.name.Contains("skin") || m.name.Contains("_fc_") )
		            {
		                m.shader = Shader.Find("Custom/Toon/Outline Unit Skin");
		            }
		        }
			}
	    }
	}

    /// <summary>
    /// 手持ちのシェーダを使用できるシェーダに置き換え、レンダリング順番を調整する
    /// </summary>
    /// <param name="obj">Object.</param>
    /// <param name="renderQueue">Render queue.</param>
    public static void ReplaceShaders(GameObject obj, int renderQueue, float zOffset = float.NegativeInfinity)
    {
        // A negative queue means no preset; otherwise RenderPreset.GetParam supplies the preset
        // for that queue.
        if (renderQueue < 0)
        {
            ReplaceShaders(obj, false, null, false, zOffset);
        }
        else
        {
            ReplaceShaders(obj, false, RenderPreset.GetParam(renderQueue), false, zOffset);
        }
    }

    /// <summary>
    /// Sets each material's queue relative to its shader's default rather than its current queue,
    /// so repeated calls don't accumulate: a shader queue of 2000 with offset 5 gives 2005 every
    /// time.
    /// </summary>
    public static void SetRenderQueueOffset(GameObject obj, int offset)
    {
        if (obj == null)
        {
            return;
        }

        Renderer[] renderers = obj.GetComponentsInChildren<Renderer>(true);
        foreach (Renderer rend in renderers)
        {
            foreach (var m in rend.materials)
            {
                m.renderQueue = m.shader.renderQueue + offset;
            }
        }
    }
    /// <summary>
    /// Writes one absolute queue to every material on every renderer, inactive ones included.
    /// </summary>
    public static void SetRenderQueue(GameObject obj, int queue)
    {
        if (obj == null)
        {
            return;
        }

        Renderer[] renderers = obj.GetComponentsInChildren<Renderer>(true);
        foreach (Renderer rend in renderers)
        {
            foreach (var m in rend.materials)
            {
                m.renderQueue = queue;
            }
        }
    }

    /// <summary>
    /// Swaps background materials to a discovery shader, skipping tree and unit shaders. A shader
    /// name containing "VC" selects the VC variant, so "Custom/Toon/BgObj/Basic VC" becomes
    /// "Custom/Toon/BgObj/Discovery VC".
    /// </summary>
    public static void SetShaderOnDiscovery(Material[] mat)
    {
        for (int m = 0; m < mat.Length; m++)
        {
            if (mat[m].shader.name.Contains("Tree"))
            {
                continue;
            }
            if( mat[m].shader.name.Contains( "Unit" ) )
            {
            	continue;
            }

            bool vc = mat[m].shader.name.Contains("VC");
            mat[m].shader = Shader.Find(vc ? "Custom/Toon/BgObj/Discovery VC" : "Custom/Toon/BgObj/Discovery");
        }
    }

    /// <summary>
    /// Restores shaders by treating each material's name as a shader name, which holds for
    /// materials ReplaceShaders renamed in terrain-light mode. Unit shaders are skipped, and for a
    /// name that is not a shader, Shader.Find returns null.
    /// </summary>
    public static void SetShaderFromMaterialName(Material[] mat, bool isTerrainLight=false)
    {
        for (int m = 0; m < mat.Length; m++)
        {
            if (mat[m].shader.name.Contains("Unit"))
            {
                continue;
            }
            mat[m].shader = Shader.Find(mat[m].name);
            SetTerrainLight(mat[m], isTerrainLight);
        }
    }
    
    /// <summary>
    /// Only mat[0] decides the path for the whole array, so at least one material is required. Unit
    /// or particle materials go through the normal replacement; the rest become emit or billboard
    /// shaders.
    /// </summary>
    public static void SetEmissionShader(Material[] mat)
    {
        if (mat[0].shader.name.Contains("Unit"))
        {
            ReplaceShaders(mat);
            return;
        }

        if (mat[0].name.Contains("Particle") || mat[0].shader.name.Contains("Particle"))
        {
            ReplaceShaders(mat);
            return;
        }

        // Both shaders are looked up once before the loop and shared by every material.
        Shader emit = Shader.Find("Custom/Toon/BgObj/Emit");
        Shader bill = Shader.Find("Custom/Toon/BgObj/BillBoard");

        for (int m = 0; m < mat.Length; m++)
        {
            // "Bill" in either the material name or the shader name selects the billboard shader;
            // every other material gets emit.
            if (!mat[m].name.Contains("Bill") && !mat[m].shader.name.Contains("Bill"))
            {
                mat[m].shader = emit;
            }
            else
            {
                mat[m].shader = bill;
            }
        }
    }

    /// <summary>
    /// Applies the array version per renderer, so each renderer is judged by its own first
    /// material.
    /// </summary>
    public static void SetEmissionShader(GameObject obj)
    {
        if (obj == null)
        {
            return;
        }

        Renderer[] renderers = obj.GetComponentsInChildren<Renderer>(true);
        foreach (Renderer rend in renderers)
        {
            SetEmissionShader(rend.materials);
        }
    }

    /// <summary>
    /// TintColor変更
    /// </summary>
    /// <param name="obj"></param>
    public static void SetTintColor(GameObject obj, Color col)
    {
        if (obj == null)
        {
            return;
        }

        Renderer[] renderers = obj.GetComponentsInChildren<Renderer>(true);
        foreach (Renderer rend in renderers)
        {
            foreach (Material m in rend.materials)
            {
                // _TintColor is written by name rather than through a cached ID, on every
                // material, including those on inactive renderers.
                m.SetColor("_TintColor", col);
            }
        }
    }

    /// <summary>
    /// 背景テクスチャ切り替え
    /// </summary>
    public static void EnableNightTexture(Material mat, bool isUseNightTexture)
    {
        // Each keyword pair here is kept exclusive: one keyword is enabled and its partner
        // disabled, so the shader sees exactly one of them. DisableNormalMap and SetTerrainLight
        // follow the same pattern.
        if (isUseNightTexture)
        {
            mat.DisableKeyword("_IGNORE_NIGHT_TEX_");
            mat.EnableKeyword("_USE_NIGHT_TEX_");
        }
        else
        {
            mat.DisableKeyword("_USE_NIGHT_TEX_");
            mat.EnableKeyword("_IGNORE_NIGHT_TEX_");
        }
    }

	/// <summary>
	/// 法線マップ無視
	/// </summary>
	/// <param name="mat"></param>
	public static void DisableNormalMap( Material mat )
	{
		mat.DisableKeyword( "_ENABLE_NORMALMAP_" );
		mat.EnableKeyword( "_DISABLE_NORMALMAP_" );
	}

    /// <summary>
    /// ライティング切り替え
    /// </summary>
    public static void SetTerrainLight(Material mat, bool isTerrainLight)
    {
        if (isTerrainLight)
        {
            mat.DisableKeyword("_USE_CAMERA_LIGHT_");
            mat.EnableKeyword("_USE_WORLD_LIGHT_");
        }
        else
        {
            mat.DisableKeyword("_USE_WORLD_LIGHT_");
            mat.EnableKeyword("_USE_CAMERA_LIGHT_");
        }
    }

    /// <summary>
    /// マルチライティング変更
    /// </summary>
    /// <param name="flag">If set to <c>true</c> flag.</param>
    public static void SwitchMultiLight(bool flag)
    {
        // Returns early when the requested state matches the cache; since isMultiLight starts
        // false, a first call with false sets no keywords.
        if (isMultiLight == flag)
        {
            return;
        }

        if (flag)
        {
            Shader.DisableKeyword("_INNER_LIGHTING_");
            Shader.EnableKeyword("_OUTER_LIGHTING_");
        }
        else
        {
            Shader.DisableKeyword("_OUTER_LIGHTING_");
            Shader.EnableKeyword("_INNER_LIGHTING_");
        }

        isMultiLight = flag;
    }

    /// <summary>
    /// 海の縁に波を作るかどうか
    /// </summary>
    /// <param name="enable"></param>
    public static void SetSeaRim(bool enable)
    {
        if (enable)
        {
            Shader.EnableKeyword("_SEA_RIM_ON_");
            Shader.DisableKeyword("_SEA_RIM_OFF_");
        }
        else
        {
            Shader.DisableKeyword("_SEA_RIM_ON_");
            Shader.EnableKeyword("_SEA_RIM_OFF_");
        }
        bSeaRimEnable = enable;
    }

    /// <summary>
    /// 海の浅瀬表示の切り替え
    /// </summary>
    /// <param name="enable"></param>
    public static void SetSeaShoal(bool enable)
    {
        // The shoal keyword needs ARGB32 render texture support, and without it the off keyword is
        // used. bSeaShoalEnable still records the requested value, so SwitchSeaShoal toggles the
        // request rather than the visible state.
        if (enable && SystemInfo.SupportsRenderTextureFormat(RenderTextureFormat.ARGB32))
        {
            Shader.EnableKeyword("_SEA_SHOAL_ON_");
            Shader.DisableKeyword("_SEA_SHOAL_OFF_");
        }
        else
        {
            Shader.DisableKeyword("_SEA_SHOAL_ON_");
            Shader.EnableKeyword("_SEA_SHOAL_OFF_");
        }
        bSeaShoalEnable = enable;
    }

    /// <summary>
    /// 海の立体効果（凹凸）レベルの設定
    /// </summary>
    /// <param name="num"></param>
    public static void SetSeaBump(int num)
    {
        // Out-of-range levels are clamped first, so 5 becomes 2 and -1 becomes 0, and exactly one
        // of the three keywords ends up enabled.
        num = Mathf.Clamp(num, 0, 2);
        switch (num)
        {
            case 2:
                Shader.EnableKeyword("_SEA_BUMP_2_");
                Shader.DisableKeyword("_SEA_BUMP_1_");
                Shader.DisableKeyword("_SEA_BUMP_0_");
                break;
            case 1:
                Shader.DisableKeyword("_SEA_BUMP_2_");
                Shader.EnableKeyword("_SEA_BUMP_1_");
                Shader.DisableKeyword("_SEA_BUMP_0_");
                break;
            case 0:
                Shader.DisableKeyword("_SEA_BUMP_2_");
                Shader.DisableKeyword("_SEA_BUMP_1_");
                Shader.EnableKeyword("_SEA_BUMP_0_");
                break;
        }
        nSeaBumpNum = num;
    }

    /// <summary>
    /// パーティクルの雲（小さい）の表示個数
    /// </summary>
    public static void SetPtclCloudsPerGroup(int num)
    {
        // Clamps to 0..3 and then raises Cloud.RECREATE_CLOUDS.
        ptclCloudPerGroup = Mathf.Clamp(num, 0, 3);
        Cloud.RECREATE_CLOUDS = true;
    }

    /// <summary>
    /// 海の縁切り替え
    /// </summary>
    public static void SwitchSeaRim()
    {
        SetSeaRim(!bSeaRimEnable);
    }

    /// <summary>
    /// 海の浅瀬切り替え
    /// </summary>
    public static void SwitchSeaShoal()
    {
        SetSeaShoal(!bSeaShoalEnable);
    }

    /// <summary>
    /// 海の立体効果のレベルを上げる
    /// </summary>
    public static void AddSeaBump()
    {
        // Adding 3 before the modulo makes the level wrap: 2 goes to 0. SubSeaBump wraps the other
        // way, taking 0 to 2.
        SetSeaBump((nSeaBumpNum + 1 + 3) % 3);
    }
    /// <summary>
    /// 海の立体効果のレベルを下げる
    /// </summary>
    public static void SubSeaBump()
    {
        SetSeaBump((nSeaBumpNum - 1 + 3) % 3);
    }

    /// <summary>
    /// ライティング切り替え
    /// </summary>
    public static void SetTerrainLight(GameObject obj, bool isTerrainLight)
    {
        if (obj == null)
        {
            return;
        }

        // Without the includeInactive argument, only active renderers are touched, unlike in
        // ReplaceShaders. SetCastShadow and SetReceiveShadow(GameObject) behave the same way.
        Renderer[] renderers = obj.GetComponentsInChildren<Renderer>();
        foreach (Renderer rend in renderers)
        {
            foreach (Material m in rend.materials)
            {
                SetTerrainLight(m, isTerrainLight);
            }
        }
    }

    /// <summary>
    /// 影を発生させるかどうか
    /// </summary>
    public static void SetCastShadow(GameObject obj, bool isCast)
    {
        if (obj == null)
        {
            return;
        }

        Renderer[] renderers = obj.GetComponentsInChildren<Renderer>();
        foreach (Renderer rend in renderers)
        {
            rend.castShadows = isCast;
        }
    }

    /// <summary>
    /// 影の受取を切り替え
    /// </summary>
    public static void SetReceiveShadow(GameObject obj, bool isReceive)
    {
        if (obj == null)
        {
            return;
        }

        // These per-material keywords are separate from the global ones SetReceiveShadow(bool)
        // sets, and this overload does not update bReceiveShadow.
        Renderer[] renderers = obj.GetComponentsInChildren<Renderer>();

        // マテリアルごとに影を受けるキーワードを切り替え
        if (isReceive)
        {
            foreach (Renderer rend in renderers)
            {
                foreach (var m in rend.materials)
                {
                    m.EnableKeyword("_RECEIVE_SHADOW_");
                    m.DisableKeyword("_IGNORE_SHADOW_");
                }
            }
        }
        else
        {
            foreach (Renderer rend in renderers)
            {
                foreach (var m in rend.materials)
                {
                    m.DisableKeyword("_RECEIVE_SHADOW_");
                    m.EnableKeyword("_IGNORE_SHADOW_");
                }
            }
        }

    }

    /// <summary>
    /// Sets the global shadow keyword pair and caches the choice in bReceiveShadow;
    /// ChangeGraphicsLevel and UpdateLimitGraphicsSetting use this overload.
    /// </summary>
    public static void SetReceiveShadow(bool isReceive)
    {
        if (isReceive)
        {
            Shader.EnableKeyword("_RECEIVE_SHADOW_");
            Shader.DisableKeyword("_IGNORE_SHADOW_");
        }
        else
        {
            Shader.DisableKeyword("_RECEIVE_SHADOW_");
            Shader.EnableKeyword("_IGNORE_SHADOW_");
        }
        bReceiveShadow = isReceive;
    }

    /// <summary>
    /// シャドウバイアスを設定
    /// </summary>
    /// <param name="bias"></param>
    private static void SetShadowBias(float bias)
    {
        // Expects a scene object named "camLight". The bool test on the component is Unity's
        // object check, false when the Light is missing or destroyed.
        Light light = GameObject.Find("camLight").GetComponent<Light>();
        if (light == true)
        {
            light.shadowBias = bias;
        }
    }

    /// <summary>
    /// オブジェクトと子レイヤーを指定レイヤーに移動
    /// </summary>
    /// <param name="obj"></param>
    /// <param name="layer"></param>
    public static void SetLayerRecursive(GameObject obj, string layer)
    {
        // LayerMask.NameToLayer returns -1 for a name that has no layer.
        SetLayerRecursive(obj, LayerMask.NameToLayer(layer));
    }

    public static void SetLayerRecursive(GameObject obj, int layer)
    {
        SetLayerRecursiveSub(obj.transform, layer);
    }
	
	/// <summary>
	/// Walks the transform tree depth-first; enumerating a Transform yields all its direct
	/// children, inactive ones included.
	/// </summary>
	private static void SetLayerRecursiveSub(Transform trans, int layer)
	{
		trans.gameObject.layer = layer;
		foreach (Transform child in trans)
		{
			SetLayerRecursiveSub(child, layer);
		}
	}

    /// <summary>
    /// マスクオフセット設定 GameObject
    /// </summary>
	public static void SetZOffset( GameObject obj, float offset )
	{
		if ( obj == null )
		{
			return;
		}
		// Covers the object's own renderers and its active descendants; GetComponentsInChildren
		// also returns the root's renderers, which then receive the same value twice.
		SetZOffset( obj.GetComponents<Renderer>(), offset );
		SetZOffset(obj.GetComponentsInChildren<Renderer>(), offset);
	}

    /// <summary>
    /// マスクオフセット設定 Renderer
    /// </summary>
    /// <param name="renderers"></param>
    /// <param name="offset"></param>
	public static void SetZOffset( Renderer[] renderers, float offset )
	{
		if ( renderers == null )
		{
			return;
		}
		foreach ( var rend in renderers )
		{
			SetZOffset( rend.materials, offset );
		}
	}

    /// <summary>
    /// マスクオフセット設定 Material
    /// </summary>
    /// <param name="materials"></param>
    /// <param name="offset"></param>
	public static void SetZOffset( Material[] materials, float offset )
	{
		if ( materials == null )
		{
			return;
		}
		foreach ( Material mat in materials )
		{
			// Null entries are skipped, so arrays with empty material slots are handled.
			if ( mat != null )
			{
				mat.SetFloat( ZOffsetID, offset );
			}
		}
	}

	/// <summary>
	/// Sets only the alpha of _SubColor on the object's own and child renderers (inactive ones
	/// included), leaving its RGB as is; SetObjectAlpha2 does the same for _Color.
	/// </summary>
	public static void SetObjectAlpha(GameObject obj, float alpha)
	{
        if (obj == null)
        {
            return;
        }
		Renderer[] renderers = obj.GetComponents<Renderer>();
		foreach (Renderer rend in renderers)
		{
            foreach (Material m in rend.materials)
            {
                SetAlpha(m, GraphicsUtil.SubColorID, alpha);
            }
		}
		renderers = obj.GetComponentsInChildren<Renderer>(true);
		foreach (Renderer rend in renderers)
		{
			foreach (Material m in rend.materials)
			{
				SetAlpha(m, GraphicsUtil.SubColorID, alpha);
			}
		}
	}

    public static void SetObjectAlpha2(GameObject obj, float alpha)
    {
        if (obj == null)
        {
            return;
        }
        Renderer[] renderers = obj.GetComponents<Renderer>();
        foreach (Renderer rend in renderers)
        {
            foreach (Material m in rend.materials)
            {
                SetAlpha(m, GraphicsUtil.ColorID, alpha);
            }
        }
        renderers = obj.GetComponentsInChildren<Renderer>(true);
        foreach (Renderer rend in renderers)
        {
            foreach (Material m in rend.materials)
            {
                SetAlpha(m, GraphicsUtil.ColorID, alpha);
            }
        }
    }

    public static void SetOutlineEmission(GameObject obj, bool is_on)
    {
        if (obj == null)
        {
            return;
        }
        // On writes white and off writes black into _AddColor, both with alpha 0, replacing the
        // alpha 1 that ReplaceShaders writes.
        Color col = (is_on) ? new Color(1, 1, 1, 0) : new Color(0, 0, 0, 0);
		Renderer[] renderers = obj.GetComponentsInChildren<Renderer>();
		foreach (Renderer rend in renderers)
		{
			foreach (Material m in rend.materials)
			{
				m.SetColor(AddColorID, col);
            }
		}
    }

    public static void SetUnknownColor(GameObject obj, bool is_on)
    {
        if (obj == null)
        {
            return;
        }
        // The highlight color comes from the Scene singleton, and turning it off writes white, the
        // RGB ReplaceShaders gives _SubColor. SetRGB keeps the current alpha, so this does not
        // undo SetObjectAlpha.
        Color color = (is_on) ? SingletonMonoBehaviour<Scene>.instance.m_unknownColor : new Color(1, 1, 1, 0);
        Renderer[] renderers = obj.GetComponentsInChildren<Renderer>();
        foreach (Renderer rend in renderers)
        {
            foreach (Material m in rend.materials)
            {
                SetRGB(m, GraphicsUtil.SubColorID, color);
            }
        }
    }

    public static void SetShadowAlpha(Material mat, float alpha)
    {
        // The offset is the complement of alpha: alpha 0.25 writes (0.75, 0.75, 0.75, 0) to
        // _ColorOffset, and alpha 1 writes zeros.
        float offset = 1 - alpha;
        mat.SetColor(GraphicsUtil.ColorOffsetID, new Color(offset, offset, offset, 0));
    }

    /// <summary>
    /// RGBを変更
    /// </summary>
    /// <param name="mat"></param>
    /// <param name="col"></param>
    private static void SetRGB(Material mat, int id, Color col)
    {
        col.a = mat.GetColor(id).a;
        mat.SetColor(id, col);
    }

    /// <summary>
    /// アルファ値を変更
    /// </summary>
    /// <param name="mat"></param>
    /// <param name="alpha"></param>
    private static void SetAlpha(Material mat, int id, float alpha)
    {
        // Materials without the property are skipped instead of having it added.
        if (mat.HasProperty(id))
        {
            Color col = mat.GetColor(id);
            col.a = alpha;
            mat.SetColor(id, col);
        }
    }


    // ビルボードボーンの有無を判定
    public static bool IsContainBillboardBone(Transform parent)
    {
        if (parent == null)
        {
            return false;
        }
        // "_bb" anywhere in a name counts as a billboard bone; the search is depth-first and stops
        // at the first match.
        if (parent.name.Contains("_bb"))
        {
            return true;
        }

        for (int i = 0; i < parent.childCount; ++i)
        {
            if (IsContainBillboardBone(parent.GetChild(i)))
            {
                return true;
            }
        }
        return false;
    }

    public static void SetSimpleTerrainShader(bool enable)
    {
        if (enable)
        {
            Shader.EnableKeyword("_SIMPLE_TERRAIN_SHADER_");
        }
        else
        {
            Shader.DisableKeyword("_SIMPLE_TERRAIN_SHADER_");
        }
        enableKeyword_SIMPLE_TERRAIN_SHADER = enable;
    }

    // Bump適用レベル
    public static bool CheckBump(int level, int terrainMinLevel)
    {
        bool isSetBump = false;

        // lv starts at the root node's minimum LOD level. Because && short-circuits, lv++ runs
        // only for enabled flags, so each enabled flag claims the next level in turn: with min 2
        // and only L1 and L3 set, levels 2 and 3 get bump. With every flag set, levels min to
        // min+4 qualify; with none set, no level does.
        int lv = terrainMinLevel;

        isSetBump |= (GraphicsUtil.bTerrainBumpEnableL0 && level == lv++);
        isSetBump |= (GraphicsUtil.bTerrainBumpEnableL1 && level == lv++);
        isSetBump |= (GraphicsUtil.bTerrainBumpEnableL2 && level == lv++);
        isSetBump |= (GraphicsUtil.bTerrainBumpEnableL3 && level == lv++);
        isSetBump |= (GraphicsUtil.bTerrainBumpEnableL4 && level == lv++);

        return isSetBump;
    }

    public static void UpdateTerrainBumpEnable()
    {
        // Walks every terrain root, level and node, deciding bump once per level. It edits
        // sharedMaterials, so every renderer that uses those materials changes with them.
        foreach (TerrainRootNode node in SingletonMonoBehaviour<TerrainUpdater>.instance.GetRootNodeArr())
        {
            foreach (TerrainLevelInfo terrainLevelInfo in node.levelInfo)
            {
                bool isSetBump = CheckBump(terrainLevelInfo.level, node.baseInfo.minLodLevel);

                foreach (TerrainLevelInfo.NodeInfo nodeInfo in terrainLevelInfo.nodeArr)
                {
                    // Empty node slots, nodes without a draw object or renderer, and destroyed
                    // materials (through the bool test on m) are skipped.
                    if (nodeInfo != null && nodeInfo.node != null)
                    {
                        TerrainNode terrainNode = nodeInfo.node;
                        if (terrainNode.drawObject != null && terrainNode.drawObject.renderer != null)
                        {
                            foreach (Material m in terrainNode.drawObject.renderer.sharedMaterials)
                            {
                                if (m)
                                {
                                    // Each material has three outcomes. Bump levels clear both
                                    // keywords. Other levels disable the terrain normal map when
                                    // bTerrainDiffuse is set, or enable the simple terrain keyword
                                    // when it is not.
                                    if (isSetBump)
                                    {
                                        m.DisableKeyword("_SIMPLE_TERRAIN_SHADER_");
                                        m.DisableKeyword("_DISABLE_TERRAIN_NORMALMAP_");
                                    }
                                    else
                                    {
                                        if (GraphicsUtil.bTerrainDiffuse)
                                        {
                                            m.EnableKeyword("_DISABLE_TERRAIN_NORMALMAP_");
                                            m.DisableKeyword("_SIMPLE_TERRAIN_SHADER_");
                                        }
                                        else
                                        {
                                            m.EnableKeyword("_SIMPLE_TERRAIN_SHADER_");
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Sets the five flags directly without touching nTerrainBumpEnableMin and Max; materials
    /// change only at the next UpdateTerrainBumpEnable.
    /// </summary>
    public static void SetTerrainBumpEnable(bool L0, bool L1, bool L2, bool L3, bool L4)
    {
        GraphicsUtil.bTerrainBumpEnableL0 = L0;
        GraphicsUtil.bTerrainBumpEnableL1 = L1;
        GraphicsUtil.bTerrainBumpEnableL2 = L2;
        GraphicsUtil.bTerrainBumpEnableL3 = L3;
        GraphicsUtil.bTerrainBumpEnableL4 = L4;
    }

    public static void SetTerrainBumpEnable(int min, int max)
    {
        // Clamping to -1..4 lets -1 mean none: (-1, -1) clears every flag, and (1, 3) sets L1 to
        // L3 only. A min greater than max also leaves every flag false.
        min = Mathf.Clamp(min, -1, 4);
        max = Mathf.Clamp(max, -1, 4);

        GraphicsUtil.bTerrainBumpEnableL0 = (min <= 0 && 0 <= max);
        GraphicsUtil.bTerrainBumpEnableL1 = (min <= 1 && 1 <= max);
        GraphicsUtil.bTerrainBumpEnableL2 = (min <= 2 && 2 <= max);
        GraphicsUtil.bTerrainBumpEnableL3 = (min <= 3 && 3 <= max);
        GraphicsUtil.bTerrainBumpEnableL4 = (min <= 4 && 4 <= max);

        nTerrainBumpEnableMin = min;
        nTerrainBumpEnableMax = max;
    }

    /// <summary>
    /// Only stores the flag; it takes effect at the next UpdateTerrainBumpEnable.
    /// </summary>
    public static void SetTerrainDiffuse(bool diffuse)
    {
        bTerrainDiffuse = diffuse;
    }

    public static void SetWaterReflection(bool enable)
    {
        // Get
        ReflectionWater rw = SingletonMonoBehaviour<StaticComponentMng>.instance.mainCamera.GetComponent<ReflectionWater>();
        // The flag is cached only when the main camera has a ReflectionWater component; without
        // it, enableWaterReflection keeps its old value.
        if (rw != null)
        {
            // Set
            rw.SetReflection(enable);
            rw.enabled = enable;
            // Cache
            enableWaterReflection = enable;
        }
    }
    
	public static void SetDepthTexture( bool enable )
	{
		// The depth mode is assigned outright, so any other depth texture flags on the main camera
		// are cleared.
		SingletonMonoBehaviour<StaticComponentMng>.instance.mainCamera.depthTextureMode = (enable == true) ? DepthTextureMode.Depth : DepthTextureMode.None;
	}

    public static void SetSSAOActive(bool enable)
    {
        // Every SSAO setter below shares this null guard and otherwise just forwards its value to
        // the effect.
        if (ssao == null)
        {
            return;
        }
        ssao.ProcSwitch(enable);
    }

    public static void SetSSAORadius(float radius)
    {
        if (ssao == null)
        {
            return;
        }
        ssao.Radius = radius;
    }

    public static void SetSSAOOcclusionIntensity(float intensity)
    {
        if (ssao == null)
        {
            return;
        }
        ssao.Intensity = intensity;
    }

    public static void SetSSAOBlur(float blurDist)
    {
        if (ssao == null)
        {
            return;
        }
        ssao.BlurDist = blurDist;
    }

    public static void SetSSAODownSampling(int sampleCount)
    {
        if (ssao == null)
        {
            return;
        }
        ssao.DownSampling = sampleCount;
    }

    public static void SetSSAOOcclusionAttenuation(float atten)
    {
        if (ssao == null)
        {
            return;
        }
        ssao.Attenuation = atten;
    }

    public static void SetSSAOMinZ(float min_z)
    {
        if (ssao == null)
        {
            return;
        }
        ssao.MinZ = min_z;
    }

    public static void SetSSAOAffect(GameObject obj, bool affect)
    {
    }

    public static int GetExponentNearest(int num)
    {
        // Finds the first power above num and returns whichever neighbour is closer, with ties
        // going to the lower one. 12 lies 4 from both 8 and 16 and returns 8, while 13 returns 16.
        // Zero or any negative returns 1, and 2048 or more returns the cap 2048.
        for (int n = 1; n < MaxExponent; n++)
        {
            int exponent = EXPONENT[n];
            if (exponent > num)
            {
                int exa = EXPONENT[n - 1];
                int exb = exponent;
                int da = exb - num;
                int db = num - exa;
                return (da < db) ? exb : exa;
            }
        }
        return EXPONENT[MaxExponent - 1];
    }
    public static int GetExponentLE(int num)
    {
        // Returns the largest power of two not above num: 12 gives 8 and 16 gives 16. Values below
        // 2 give 1, and anything from 2048 up gives 2048.
        for (int n = 1; n < MaxExponent; n++)
        {
            int exponent = EXPONENT[n];
            if (exponent > num)
            {
                return EXPONENT[n - 1];
            }
        }
        return EXPONENT[MaxExponent - 1];
    }
    public static int GetExponentGE(int num)
    {
        // Builds on the nearest power and doubles it when that lies below num: for 12 the nearest
        // is 8, so the result is 16, while 13 already gives 16. Past the table it doubles the cap,
        // so 3000 returns 4096.
        int leastTwo = GetExponentNearest(num);
        if (leastTwo >= num)
        {
            return leastTwo;
        }
        else
        {
            return leastTwo * 2;
        }
    }

    /// <summary>
    /// マトリックスをクォータニオンに変換して返す
    /// </summary>
    /// <param name="mat"></param>
    /// <returns></returns>
    public static Quaternion MatrixToQuaternion (Matrix4x4 mat)
    {
		Quaternion q;
		float temp;
		// The trace plus one equals 4w², so when the trace is non-negative w is large enough to
		// divide by. The identity gives 4, hence temp 0.25, w 1, and x, y and z 0.
		float tracePlusOne = mat.m00 + mat.m11 + mat.m22 + 1;
		// This uses m00, m11, m22 as the diagonal, which is the 3x3 rotation block of Unity's
		// Matrix4x4.
		if (tracePlusOne >= 1f)
		{
			// temp is 1/(4w): w = 0.5 * sqrt(trace + 1), and 0.25 / temp recovers it.
			temp = 0.5f / Mathf.Sqrt( tracePlusOne );
			q.w = 0.25f / temp;
			q.x = ( mat.m21 - mat.m12 ) * temp;
			q.y = ( mat.m02 - mat.m20 ) * temp;
			q.z = ( mat.m10 - mat.m01 ) * temp;
			return q;
		}

		float maxYZ;
		// Otherwise the largest diagonal entry picks which component comes from the square root,
		// keeping the divisor away from zero. A 180° turn about X has diagonal (1, -1, -1): trace
		// plus one is 0 and m00 is largest, so temp is sqrt(4) = 2, x is 1, and y, z and w come
		// out 0.
		if (mat.m11 > mat.m22)
		{
			maxYZ = mat.m11;
		}
		else
		{
			maxYZ = mat.m22;
		}			
		if( maxYZ < mat.m00 )
		{
			temp = Mathf.Sqrt( (mat.m00 - ( mat.m11 + mat.m22 )) + 1f );
			float x = temp * 0.5f;
			temp = 0.5f / temp;
			q.x = x;
			q.y = (mat.m01 + mat.m10) * temp;
			q.z = (mat.m20 + mat.m02) * temp;
			q.w = (mat.m21 - mat.m12) * temp;
		}
		else if (maxYZ == mat.m11)
		{
			temp = Mathf.Sqrt( (mat.m11 - ( mat.m22 + mat.m00 )) + 1f );
			float y = temp * 0.5f;
			temp = 0.5f / temp;
			q.x = (mat.m01 + mat.m10) * temp;
			q.y = y;
			q.z = (mat.m12 + mat.m21) * temp;
			q.w = (mat.m02 - mat.m20) * temp;
		}
		else
		{
			temp = Mathf.Sqrt( (mat.m22 - ( mat.m00 + mat.m11 )) + 1f );
			float z = temp * 0.5f;
			temp = 0.5f / temp;
			q.x = (mat.m20 + mat.m02) * temp;
			q.y = (mat.m12 + mat.m21) * temp;
			q.z = z;
			q.w = (mat.m10 - mat.m01) * temp;
		}
		return q;
    }

    /// <summary>
    /// Restores the static settings to their field defaults and zeroes the cached shader IDs, so
    /// Initialize must run again before the material helpers use them. Both overrides assign the
    /// same values. ColorID and the sea and shadow-distance fields are not among them and keep
    /// their values.
    /// </summary>
    public class ResetableUtil : Resetable
    {
        public override void OnStartScene_Impl()
        {
            AddColorID = 0;
            SubColorID = 0;
            ColorOffsetID = 0;
            ZOffsetID = 0;
            ssao = null;
            bReceiveShadow = true;
            isMultiLight = false;
            terrainObjDistanceScale = DefaultTerrainObjDistanceScale;
            objectAngleScale = 1f;
            enableTerrainNormalMap = false;
            enablePostEffects = DefaultPostEffects;
            terrainObjDensity = 10;
            enableKeyword_SIMPLE_TERRAIN_SHADER = false;
            isUIAnimation = true;
            ptclCloudPerGroup = 3;
            bTerrainBumpEnableL0 = true;
            bTerrainBumpEnableL1 = true;
            bTerrainBumpEnableL2 = true;
            bTerrainBumpEnableL3 = true;
            bTerrainBumpEnableL4 = true;
            nTerrainBumpEnableMin = 0;
            nTerrainBumpEnableMax = 4;
            bTerrainDiffuse = true;
            enableNightLight = false;
            enableWaterReflection = false;
        }

        public override void OnEndScene_Impl()
        {
            AddColorID = 0;
            SubColorID = 0;
            ColorOffsetID = 0;
            ZOffsetID = 0;
            ssao = null;
            bReceiveShadow = true;
            isMultiLight = false;
            terrainObjDistanceScale = DefaultTerrainObjDistanceScale;
            objectAngleScale = 1f;
            enableTerrainNormalMap = false;
            enablePostEffects = DefaultPostEffects;
            terrainObjDensity = 10;
            enableKeyword_SIMPLE_TERRAIN_SHADER = false;
            isUIAnimation = true;
            ptclCloudPerGroup = 3;
            bTerrainBumpEnableL0 = true;
            bTerrainBumpEnableL1 = true;
            bTerrainBumpEnableL2 = true;
            bTerrainBumpEnableL3 = true;
            bTerrainBumpEnableL4 = true;
            nTerrainBumpEnableMin = 0;
            nTerrainBumpEnableMax = 4;
            bTerrainDiffuse = true;
            enableNightLight = false;
            enableWaterReflection = false;
        }
    }
}
