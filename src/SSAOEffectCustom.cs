/*
 * Renders screen-space ambient occlusion as a post effect. The sample pass writes occlusion into a
 * reduced-size temporary texture, an optional two-step blur smooths it at half that size, and the
 * render pass combines the result with the source image. Settings reach the shader through the
 * _Params, _NoiseScale and _TexelOffsetScale vectors on every EffectProcess call. ProcSwitch asks
 * the main camera for depth-normals while the effect is on, and Start marks the effect unsupported
 * when the platform or shader cannot run it.
 */
using UnityEngine;

public class SSAOEffectCustom : CustomEffectBase
{
    /// <summary>
    /// Last state passed to ProcSwitch, so the camera's depth mode is only touched when the state
    /// actually changes.
    /// </summary>
    private bool m_switch;

    public Texture2D m_RandomTexture;

    private float m_Radius = 0.3f;

    private float m_MinZ = 0.1f;

    private float m_OcclusionIntensity = 4f;

    private float m_OcclusionAttenuation = 0.5f;

    private float m_Blur = 2f;

    /// <summary>
    /// One less than the divisor for the occlusion texture size: 2 means the source size is divided
    /// by 3.
    /// </summary>
    private int m_DownSampling = 2;

    public float Radius
    {
        get
        {
            return this.m_Radius;
        }
        set
        {
            this.m_Radius = value;
        }
    }

    public float MinZ
    {
        get
        {
            return this.m_MinZ;
        }
        set
        {
            this.m_MinZ = value;
        }
    }

    public float Intensity
    {
        get
        {
            return this.m_OcclusionIntensity;
        }
        set
        {
            this.m_OcclusionIntensity = value;
        }
    }

    public float Attenuation
    {
        get
        {
            return this.m_OcclusionAttenuation;
        }
        set
        {
            this.m_OcclusionAttenuation = value;
        }
    }

    public float BlurDist
    {
        get
        {
            return this.m_Blur;
        }
        set
        {
            this.m_Blur = value;
        }
    }

    public int DownSampling
    {
        get
        {
            return this.m_DownSampling;
        }
        set
        {
            this.m_DownSampling = value;
        }
    }

    public override void ProcSwitch(bool flag)
    {
        base.ProcSwitch(flag);
        if (this.m_switch != flag)
        {
            this.m_switch = flag;
            // DepthNormals is added only when switching on with post effects enabled; any other
            // change clears just that flag and leaves other depth flags as they were.
            if (flag && GraphicsUtil.enablePostEffects)
            {
                Camera.main.depthTextureMode |= DepthTextureMode.DepthNormals;
            }
            else
            {
                Camera.main.depthTextureMode &= ~DepthTextureMode.DepthNormals;
            }
        }
    }

    protected override void Start()
    {
        base.Start();
        if (!this.m_is_supported)
        {
            return;
        }
        // Without depth render texture support, or with a shader holding fewer than five passes
        // (PassCount), the effect is marked unsupported; otherwise the noise texture is bound once
        // here.
        if (!SystemInfo.SupportsRenderTextureFormat(RenderTextureFormat.Depth))
        {
            this.m_is_supported = false;
        }
        else
        {
            if (this.material.passCount < (int)SSAOEffectCustom.SSAOPass.PassCount)
            {
                this.m_is_supported = false;
            }
            else
            {
                this.material.SetTexture("_RandomTexture", this.m_RandomTexture);
                this.m_is_supported = true;
            }
        }
    }

    public override void MyUpdate()
    {
        base.MyUpdate();
    }

    public override void EffectProcess(RenderTexture source, RenderTexture destination)
    {
        this.EffectProcess(source, destination, this.m_defaultOffset, this.m_defaultOffset);
    }

    public override void EffectProcess(RenderTexture source, RenderTexture destination, Vector4 posOffset, Vector4 uvOffset)
    {
        this.m_material.SetVector(this.m_posOffsetId, posOffset);
        this.m_material.SetVector(this.m_uvOffsetId, uvOffset);
        // Example: DownSampling 2 and a 1920x1080 source give 640x360 before GetExponentLE; the
        // blur textures then use half of those results.
        int divisor = this.m_DownSampling + 1;
        int ssaoWidth = GraphicsUtil.GetExponentLE(source.width / divisor);
        int ssaoHeight = GraphicsUtil.GetExponentLE(source.height / divisor);
        RenderTexture ssaoTexture = RenderTextureMng.GetTemporary(ssaoWidth, ssaoHeight, 0);
        int randomWidth;
        int randomHeight;
        // A missing random texture counts as 1x1 so the noise scale below never divides by zero.
        if (this.m_RandomTexture)
        {
            randomWidth = this.m_RandomTexture.width;
            randomHeight = this.m_RandomTexture.height;
        }
        else
        {
            randomWidth = 1;
            randomHeight = 1;
        }
        // Noise scale is how many times the random texture tiles across the occlusion texture,
        // e.g. a 256-wide occlusion texture and 4-wide noise give 64.
        this.material.SetVector("_NoiseScale", new Vector3((float)ssaoTexture.width / (float)randomWidth, (float)ssaoTexture.height / (float)randomHeight, 0f));
        // Attenuation is sent as its reciprocal, so the default 0.5 becomes 2.
        this.material.SetVector("_Params", new Vector4(this.m_Radius, this.m_MinZ, 1f / this.m_OcclusionAttenuation, this.m_OcclusionIntensity));
        bool doBlur = this.m_Blur > 0f;
        // The sample pass takes no source texture; it writes occlusion straight into the
        // temporary.
        Graphics.Blit(null, ssaoTexture, this.material, (int)SSAOEffectCustom.SSAOPass.MobileSamplePass);
        if (doBlur)
        {
            // The default blur of 2 becomes a step of 5, measured against the full source size,
            // e.g. 5/1920 horizontally.
            float blurDist = this.m_Blur;
            blurDist *= 2.5f;
            int blurWidth = GraphicsUtil.GetExponentLE(ssaoWidth / 2);
            int blurHeight = GraphicsUtil.GetExponentLE(ssaoHeight / 2);
            RenderTexture blurTextureH = RenderTextureMng.GetTemporary(blurWidth, blurHeight, 0);
            blurTextureH.filterMode = FilterMode.Bilinear;
            this.material.SetVector("_TexelOffsetScale", new Vector4(blurDist / (float)source.width, 0f, 0f, 0f));
            // Horizontal step: the blur pass reads _SSAO, here the sample result, and the sample
            // texture is released right after.
            this.material.SetTexture("_SSAO", ssaoTexture);
            Graphics.Blit(blurTextureH, blurTextureH, this.material, (int)SSAOEffectCustom.SSAOPass.BlurPass);
            RenderTextureMng.ReleaseTemporary(ssaoTexture);
            RenderTexture blurTextureV = RenderTextureMng.GetTemporary(blurWidth, blurHeight, 0);
            blurTextureV.filterMode = FilterMode.Bilinear;
            this.material.SetVector("_TexelOffsetScale", new Vector4(0f, blurDist / (float)source.height, 0f, 0f));
            // Vertical step reads the horizontal result; afterwards ssaoTexture points at the
            // vertical texture, so the single release at the end frees whichever texture was
            // composited.
            this.material.SetTexture("_SSAO", blurTextureH);
            Graphics.Blit(blurTextureV, blurTextureV, this.material, (int)SSAOEffectCustom.SSAOPass.BlurPass);
            RenderTextureMng.ReleaseTemporary(blurTextureH);
            ssaoTexture = blurTextureV;
        }
        this.material.SetTexture("_SSAO", ssaoTexture);
        Graphics.Blit(source, destination, this.material, (int)SSAOEffectCustom.SSAOPass.RenderPass);
        RenderTextureMng.ReleaseTemporary(ssaoTexture);
    }

    /// <summary>
    /// Values are shader pass indices and must follow the shader's pass order; PassCount (5) is the
    /// minimum pass count checked in Start.
    /// </summary>
    public enum SSAOPass
    {
        SamplePass,
        MobileSamplePass,
        BlurPass,
        RenderPass,
        DebugPass,
        PassCount
    }
}
