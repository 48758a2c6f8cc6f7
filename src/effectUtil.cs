using UnityEngine;

/// <summary>
/// エフェクト参照クラス
/// </summary>
public static class EffectUtil
{
    #region カラー変更処理

    /// <summary>
    /// Color変更処理
    /// </summary>
    /// <param name="ps"> 対象パーティクル </param>
    /// <param name="col"> 変更カラー </param>
    public static void SetColor(ParticleSystem ps, Color col)
    {
        if (ps != null)
        {
            // startColor only seeds newly emitted particles; particles already alive keep the
            // colour they were born with.
            ps.startColor = col;
        }
    }

    /// <summary>
    /// カラー変更処理
    /// </summary>
    /// <param name="trans"> 対象親Parent </param>
    /// <param name="col"> 変更カラー </param>
    public static void SetColor(Transform trans, Color col)
    {
        if (trans != null)
        {
            // Passing true also collects systems under inactive children, so hidden parts of the
            // effect are recoloured before they are shown.
            ParticleSystem[] ary = trans.GetComponentsInChildren<ParticleSystem>(true);
            // Each system is handled independently, so iterating from the end gives the same
            // result as iterating forwards.
            for (int i = ary.Length - 1; 0 <= i; --i)
            {
                SetColor(ary[i], col);
            }
        }
    }

    /// <summary>
    /// カラー変更処理
    /// </summary>
    /// <param name="trans"> 対象親Parent </param>
    /// <param name="path"> 対象Child </param>
    /// <param name="col"> 変更カラー </param>
    public static void SetColor(Transform trans, string path, Color col)
    {
        if (trans != null)
        {
            if (string.IsNullOrEmpty(path))
            {
                // An empty or null path applies the change to the whole hierarchy under trans,
                // including any system on trans itself.
                SetColor(trans, col);
            }
            else
            {
                // When FindChild finds nothing it yields null, which the overload above ignores,
                // so a wrong path is a silent no-op.
                SetColor(trans.FindChild(path), col);
            }
        }
    }

    #endregion

    #region UE

    public static void CreateNewMaterial(ParticleSystem ps)
    {
        if (ps != null)
        {
            Renderer ren = ps.renderer;
            if (ren != null && ren.sharedMaterial != null)
            {
                // Reading ren.material gives this renderer its own material instance, after which
                // it no longer shares changes made to the shared material. The shader is looked up
                // again by name, and Diffuse is the fallback when the shared material has none.
                ren.material.shader = ren.sharedMaterial.shader != null ? Shader.Find(ren.sharedMaterial.shader.name) : Shader.Find("Diffuse");
            }
        }
    }

    public static void CreateNewMaterial(Transform trans)
    {
        if (trans != null)
        {
            // Inactive children are included, as in SetColor.
            ParticleSystem[] ary = trans.GetComponentsInChildren<ParticleSystem>(true);
            for (int i = ary.Length - 1; 0 <= i; --i)
            {
                CreateNewMaterial(ary[i]);
            }
        }
    }

    public static void CreateNewMaterial(Transform trans, string path)
    {
        if (trans != null)
        {
            if (string.IsNullOrEmpty(path))
            {
                CreateNewMaterial(trans);
            }
            else
            {
                // A path that matches no child is silently ignored.
                CreateNewMaterial(trans.FindChild(path));
            }
        }
    }

    #endregion

    #region RenderQueue変更処理

    /// <summary>
    /// RenderQueue変更処理
    /// </summary>
    /// <param name="ps"> 対象パーティクル </param>
    /// <param name="rq"> 変更RenderQueue </param>
    public static void SetRenderQueue(ParticleSystem ps, int rq)
    {
        if (ps != null)
        {
            Renderer ren = ps.renderer;
            if (ren != null && ren.sharedMaterial != null)
            {
                // This writes to the shared material, so every renderer using that material asset
                // moves to the new queue. Call CreateNewMaterial first to limit the change to one
                // effect.
                ren.sharedMaterial.renderQueue = rq;
            }
        }
    }

    /// <summary>
    /// RenderQueue変更処理
    /// </summary>
    /// <param name="trans"> 対象親Parent </param>
    /// <param name="rq"> 変更RenderQueue </param>
    public static void SetRenderQueue(Transform trans, int rq)
    {
        if (trans != null)
        {
            ParticleSystem[] ary = trans.GetComponentsInChildren<ParticleSystem>(true);
            for (int i = ary.Length - 1; 0 <= i; --i)
            {
                // Each system on this path edits its shared material.
                SetRenderQueue(ary[i], rq);
            }
        }
    }

    /// <summary>
    /// RenderQueue変更処理
    /// </summary>
    /// <param name="trans"> 対象親Parent </param>
    /// <param name="path"> 対象Child </param>
    /// <param name="rq"> 変更RenderQueue </param>
    public static void SetRenderQueue(Transform trans, string path, int rq)
    {
        if (trans != null)
        {
            if (string.IsNullOrEmpty(path))
            {
                SetRenderQueue(trans, rq);
            }
            else
            {
                SetRenderQueue(trans.FindChild(path), rq);
            }
        }
    }

    #endregion

    #region テクスチャ変更処理

    /// <summary>
    /// テクスチャ変更処理
    /// </summary>
    /// <param name="ps"> 対象パーティクル </param>
    /// <param name="tex"> 変更テクスチャ </param>
    public static void SetTexture(ParticleSystem ps, Texture tex)
    {
        if (ps != null)
        {
            Renderer ren = ps.renderer;
            // The comparison skips the write when the texture is already assigned. Like the render
            // queue, the texture lives on the shared material and affects every user of it.
            if (ren != null && ren.sharedMaterial != null && ren.sharedMaterial.mainTexture != tex)
            {
                ren.sharedMaterial.mainTexture = tex;
            }
        }
    }

    /// <summary>
    /// テクスチャ変更処理
    /// </summary>
    /// <param name="trans"> 対象親Parent </param>
    /// <param name="tex"> 変更テクスチャ </param>
    public static void SetTexture(Transform trans, Texture tex)
    {
        if (trans != null)
        {
            ParticleSystem[] ary = trans.GetComponentsInChildren<ParticleSystem>(true);
            for (int i = ary.Length - 1; 0 <= i; --i)
            {
                SetTexture(ary[i], tex);
            }
        }
    }

    /// <summary>
    /// テクスチャ変更処理
    /// </summary>
    /// <param name="trans"> 対象親Parent </param>
    /// <param name="path"> 対象Child </param>
    /// <param name="tex"> 変更テクスチャ </param>
    public static void SetTexture(Transform trans, string path, Texture tex)
    {
        if (trans != null)
        {
            if (string.IsNullOrEmpty(path))
            {
                SetTexture(trans, tex);
            }
            else
            {
                SetTexture(trans.FindChild(path), tex);
            }
        }
    }

    #endregion

    #region サイズ変更処理

    /// <summary>
    /// サイズ変更処理
    /// </summary>
    /// <param name="ps"> 対象パーティクル </param>
    /// <param name="scale"> 変更サイズ </param>
    public static void SetScale(ParticleSystem ps, float scale)
    {
        if (ps != null)
        {
            // The factor multiplies the current size rather than setting it, so calls accumulate.
            // For example, two calls with 2.0 on a size of 1 give 4, and a factor of 0 leaves
            // later calls with nothing to scale.
            ps.startSize *= scale;
        }
    }

    /// <summary>
    /// サイズ変更処理
    /// </summary>
    /// <param name="trans"> 対象親Parent </param>
    /// <param name="scale"> 変更サイズ </param>
    public static void SetScale(Transform trans, float scale)
    {
        if (trans != null)
        {
            // Repeated calls on the same hierarchy compound for every system found, inactive ones
            // included.
            ParticleSystem[] ary = trans.GetComponentsInChildren<ParticleSystem>(true);
            for (int i = ary.Length - 1; 0 <= i; --i)
            {
                SetScale(ary[i], scale);
            }
        }
    }

    /// <summary>
    /// サイズ変更処理
    /// </summary>
    /// <param name="trans"> 対象親Parent </param>
    /// <param name="path"> 対象Child </param>
    /// <param name="scale"> 変更サイズ </param>
    public static void SetScale(Transform trans, string path, float scale)
    {
        if (trans != null)
        {
            if (string.IsNullOrEmpty(path))
            {
                SetScale(trans, scale);
            }
            else
            {
                SetScale(trans.FindChild(path), scale);
            }
        }
    }

    #endregion

    /// <summary>
    /// プレイ再生処理
    /// </summary>
    /// <param name="ps"> 対象パーティクル </param>
    public static void Play(ParticleSystem ps)
    {
        if (ps == null)
        {
            return;
        }

        // Stopping first makes Play restart the effect from the beginning instead of continuing a
        // running emission.
        ps.Stop();
        ps.Play();
    }

    /// <summary>
    /// プレイ再生処理
    /// </summary>
    /// <param name="trans"> 対象Parent </param>
    public static void Play(Transform trans)
    {
        if (trans == null)
        {
            return;
        }

        // The hierarchy is activated before playing, since systems on inactive objects do not
        // emit.
        uiUtil.SetActive(trans, true);

        ParticleSystem[] ary = trans.GetComponentsInChildren<ParticleSystem>(true);
        // This loop runs forwards, unlike the others, and each system is restarted in hierarchy
        // order.
        for (int i = 0; i < ary.Length; i++)
        {
            Play(ary[i]);
        }
    }

    /// <summary>
    /// プレイ再生処理
    /// </summary>
    /// <param name="ps"> ルートtransform </param>
    /// <param name="trans"> 対象Parent </param>
    /// <param name="path"> 対象Child </param>
    public static void Play(Transform ps, Transform trans, string path)
    {
        // The ps argument is never read; only trans and path decide what is played.
        if (string.IsNullOrEmpty(path))
        {
            Play(trans);
        }
        else
        {
            // Lookup goes through uiUtil.FindTransform here, while the other helpers use
            // FindChild.
            Play(uiUtil.FindTransform(trans, path));
        }
    }
}
