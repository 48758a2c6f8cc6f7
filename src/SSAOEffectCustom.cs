using UnityEngine;

/// <summary>
/// Screen-space ambient occlusion post effect. Occlusion is sampled into a reduced-size target,
/// optionally blurred in two separable passes, then composited over the source.
/// </summary>
public class SSAOEffectCustom : CustomEffectBase
{
    private bool m_switch;

    public Texture2D m_RandomTexture;

    private float m_Radius = 0.3f;

    private float m_MinZ = 0.1f;

    private float m_OcclusionIntensity = 4f;

    private float m_OcclusionAttenuation = 0.5f;

    private float m_Blur = 2f;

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

    /// <summary>
    /// Adds or removes the DepthNormals texture request on the main camera only when the switch
    /// state actually changes. Repeated calls with the same flag do nothing.
    /// </summary>
    public override void ProcSwitch(bool flag)
    {
        base.ProcSwitch(flag);
        bool flag2 = this.m_switch == flag;
        if (!flag2)
        {
            this.m_switch = flag;
            // Depth-normals are requested only while the effect is on and post effects are
            // globally enabled. Otherwise the flag is cleared so the camera stops producing them.
            bool flag3 = flag && GraphicsUtil.enablePostEffects;
            if (flag3)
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
        bool flag = !this.m_is_supported;
        if (flag)
        {
            return;
        }
        // Support needs a depth render texture format and a material with at least five passes.
        // The enum below places passes 0 to 4 at SamplePass through DebugPass.
        bool flag2 = !SystemInfo.SupportsRenderTextureFormat(RenderTextureFormat.Depth);
        if (flag2)
        {
            this.m_is_supported = false;
        }
        else
        {
            bool flag3 = this.material.passCount < 5;
            if (flag3)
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
        // The divisor is DownSampling + 1. For example, DownSampling 2 with a 1920-wide source
        // gives 1920 / 3 = 640 before GetExponentLE is applied.
        int num = this.m_DownSampling + 1;
        int exponentLE = GraphicsUtil.GetExponentLE(source.width / num);
        int exponentLE2 = GraphicsUtil.GetExponentLE(source.height / num);
        RenderTexture renderTexture = RenderTextureMng.GetTemporary(exponentLE, exponentLE2, 0);
        // With no random texture, the noise scale falls back to a 1x1 divisor, which avoids
        // dividing by zero.
        bool flag = this.m_RandomTexture;
        int num4;
        int num5;
        if (flag)
        {
            num4 = this.m_RandomTexture.width;
            num5 = this.m_RandomTexture.height;
        }
        else
        {
            num4 = 1;
            num5 = 1;
        }
        // Noise scale is the number of times the random texture tiles across the occlusion target.
        // A 256-wide target with a 64-wide texture gives 4.
        this.material.SetVector("_NoiseScale", new Vector3((float)renderTexture.width / (float)num4, (float)renderTexture.height / (float)num5, 0f));
        // The z component is 1 / attenuation, so an attenuation of 0 makes it infinite.
        this.material.SetVector("_Params", new Vector4(this.m_Radius, this.m_MinZ, 1f / this.m_OcclusionAttenuation, this.m_OcclusionIntensity));
        bool flag2 = this.m_Blur > 0f;
        // Pass 1 is MobileSamplePass in SSAOPass. It writes raw occlusion into the reduced-size
        // target.
        Graphics.Blit(null, renderTexture, this.material, 1);
        bool flag3 = flag2;
        if (flag3)
        {
            float num6 = this.m_Blur;
            // The blur distance is scaled by 2.5 and then divided by the full source size, not the
            // blur target size. For example, blur 2 gives 5 / 1920 on a 1920-wide source.
            num6 *= 2.5f;
            int exponentLE3 = GraphicsUtil.GetExponentLE(exponentLE / 2);
            int exponentLE4 = GraphicsUtil.GetExponentLE(exponentLE2 / 2);
            RenderTexture renderTexture2 = RenderTextureMng.GetTemporary(exponentLE3, exponentLE4, 0);
            renderTexture2.filterMode = FilterMode.Bilinear;
            this.material.SetVector("_TexelOffsetScale", new Vector4(num6 / (float)source.width, 0f, 0f, 0f));
            this.material.SetTexture("_SSAO", renderTexture);
            // Horizontal blur pass. _SSAO is bound before the blit, and each temporary is released
            // as soon as the next stage no longer reads it.
            Graphics.Blit(renderTexture2, renderTexture2, this.material, 2);
            RenderTextureMng.ReleaseTemporary(renderTexture);
            RenderTexture renderTexture3 = RenderTextureMng.GetTemporary(exponentLE3, exponentLE4, 0);
            renderTexture3.filterMode = FilterMode.Bilinear;
            this.material.SetVector("_TexelOffsetScale", new Vector4(0f, num6 / (float)source.height, 0f, 0f));
            this.material.SetTexture("_SSAO", renderTexture2);
            Graphics.Blit(renderTexture3, renderTexture3, this.material, 2);
            RenderTextureMng.ReleaseTemporary(renderTexture2);
            // The vertically blurred target replaces the raw one, so the final composite and
            // release below work the same with or without blur.
            renderTexture = renderTexture3;
        }
        this.material.SetTexture("_SSAO", renderTexture);
        // Pass 3 (RenderPass) combines the source with the occlusion in _SSAO.
        Graphics.Blit(source, destination, this.material, 3);
        RenderTextureMng.ReleaseTemporary(renderTexture);
    }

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
