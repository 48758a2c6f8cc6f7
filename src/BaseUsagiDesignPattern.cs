/*
 * Dresses a rabbit model. SetMaterial swaps face and body materials on its skinned mesh by number,
 * choosing replacements from matList. GetRuntimeAnimatorController finds an animator controller by
 * name, as the construction show uses it, and SetEffect spawns extra effect prefabs through
 * BaseEffectBuilder.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

public class BaseUsagiDesignPattern : MonoBehaviour
{
    public List<Material> matList;            // マテリアルリスト
    public List<RuntimeAnimatorController> animCtrlList;    // アニメーションリスト
    public List<UnityEngine.Object> effectPrefab;            // 追加エフェクトリスト
    private SkinnedMeshRenderer mesh_renderer;  // 対象のレンダラー

    public int set_material_no;     // 設定するマテリアル番号
    public int set_material_no_body;// 設定するマテリアル番号

    /// <summary>
    /// Looked up from the mo_model01 child on first use and then cached.
    /// </summary>
    private SkinnedMeshRenderer Renderer
    {
        get
        {
            if (mesh_renderer == null)
            {
                mesh_renderer = transform.FindChild("mo_model01").GetComponent<SkinnedMeshRenderer>();
            }
            return mesh_renderer;
        }
    }

    //-------------------------------------------------------
    // 廃棄処理
    //-------------------------------------------------------
    private void OnDestroy()
    {
        if (matList != null)
        {
            matList.Clear();
            matList = null;
        }

        if (animCtrlList != null)
        {
            animCtrlList.Clear();
            animCtrlList = null;
        }
    }

    //-------------------------------------------------------
    // 指定の名前からモーションを取得
    //-------------------------------------------------------
    public RuntimeAnimatorController GetRuntimeAnimatorController(string name)
    {
        if (animCtrlList == null)
        {
            return null;
        }
        // Returns the first controller whose name contains the text, so the list order decides
        // when several names match.
        foreach (RuntimeAnimatorController rac in animCtrlList)
        {
            if (rac.name.Contains(name))
            {
                return rac;
            }
        }
        return null;
    }

    //-------------------------------------------------------
    // 順位設定マテリアルへ
    //-------------------------------------------------------
    public void SetMaterial(int no,int no_body)
    {
        int matNum = 0;
        // Both numbers must be below the list count, even though they are used to build names
        // rather than as indices.
        if (matList == null || no >= matList.Count || no_body >= matList.Count)
        {
            return;
        }
        foreach (Material mat in Renderer.materials)
        {
            string srcMatName = null;
            string srcMatNameBody = null;

            // 名前チェック
            if (mat.name.Contains("mo_face"))
            {
                // Face slots map to mo_face plus the number in two digits, so 3 gives mo_face03;
                // body slots use mo_body with no_body in the same way.
                srcMatName = "mo_face" + no.ToString("00");
            }
            else
				if (mat.name.Contains("mo_body"))
				{
					srcMatNameBody = "mo_body" + no_body.ToString("00");
				}

            // 名前一致したらマテリアルを切り替える
            if (srcMatName != null || srcMatNameBody != null)
            {
                // マテリアルリストから検索する
                foreach (Material srcMat in matList)
                {
                    // 名前が一致するか
                    if (srcMatName != null ? srcMat.name == srcMatName : srcMat.name == srcMatNameBody)
                    {
                        {
                            // The materials array is fetched, changed and assigned back because
                            // the Renderer.materials getter returns a copy, so changing one
                            // element in place would not reach the renderer.
                            Material[] dstMats = Renderer.materials;
                            dstMats[matNum] = srcMat;
                            Renderer.materials = dstMats;
                        }
                    }
                }
            }
            // matNum tracks the slot index for the replacement above.
            matNum++;
        }
        GraphicsUtil.ReplaceShaders(Renderer.gameObject, false, null, false, Single.NegativeInfinity);
    }

    //-----------------------------------------------------------------------------
    // 追加エフェクト生成
    //-----------------------------------------------------------------------------
    public void SetEffect()
    {
        foreach(UnityEngine.Object effect_object in effectPrefab)
        {
            if (effect_object != null)
            {
                // An effect is built only when no BaseEffectBuilder exists yet. Once the first
                // non-null prefab adds one, later prefabs build nothing, and a builder that
                // already exists blocks them all.
                BaseEffectBuilder builder = GetComponent<BaseEffectBuilder>();
                if (builder == null)
                {
                    builder = gameObject.AddComponent<BaseEffectBuilder>();
                    builder.m_effectDataList = new List<effectData>();
                    effectData data = new effectData();
                    data.parent = gameObject;
                    data.prefab = effect_object;
                    builder.m_effectDataList.Add(data);
                    builder.BuildEffect2();
                }
            }
        }
    }
}
