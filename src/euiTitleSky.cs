/*
 * Title-screen background scene that loads a sky object and a shooting-star effect, then
 * instantiates both hidden under the scene transform. SceneMain calls Load, polls IsLoaded each
 * frame, and ends the scene on any load error; otherwise Init runs and sets isInit. SetVisible
 * shows or hides both objects together, and FinalizeScene unloads them and clears the handles.
 */
using UnityEngine;
using System.Collections;

public class euiTitleSky : euiScene
{
    private nguiObject m_objSky = null;
    private nguiObject m_efStar = null;

    public euiTitleSky() { }

    protected override IEnumerator SceneMain()
    {
        isInit = false;
        Load();
        // Waits one frame per check; a null handle counts as loaded.
        while (!IsLoaded()) { yield return null; }
        if (IsError()) { EndScene(); yield break; }
        Init();
    }

    protected override void FinalizeScene()
    {
        Unload();
    }

    private void Load()
    {
        // The null checks let a repeated Load reuse handles it already holds.
        if (m_objSky == null) m_objSky = LoadObject("Title_Sky");
        if (m_efStar == null) m_efStar = LoadObject("ef_Title_shooting_star");
    }

    private void Unload()
    {
        if (m_objSky != null)
        {
            m_objSky.Unload();
            m_objSky = null;
        }
        if (m_efStar != null)
        {
            m_efStar.Unload();
            m_efStar = null;
        }
    }

    private bool IsLoaded()
    {
        if (m_objSky != null && !m_objSky.isLoaded) return false;
        if (m_efStar != null && !m_efStar.isLoaded) return false;
        return true;
    }

    private bool IsError()
    {
        if (m_objSky != null && m_objSky.isError) return true;
        if (m_efStar != null && m_efStar.isError) return true;
        return false;
    }

    protected override void SetVisible(bool visible)
    {
        // Does nothing when the visibility is unchanged.
        if (m_visible != visible)
        {
            m_visible = visible;
            uiUtil.SetActive(m_objSky, m_visible);
            uiUtil.SetActive(m_efStar, m_visible);
        }
    }

    public override bool IsActive() { return true; }

    private void Init()
    {
        Vector3 scl = Vector3.one * uiUtil.GetFullScreenScaleAir();

        // Instantiates only when no game object exists yet, so a second Init does not create
        // duplicates; both start inactive until SetVisible shows them.
        if (m_objSky != null && m_objSky.gameObject == null)
        {
            m_objSky.Instantiate(m_transform);
            m_objSky.transform.localScale = scl;
            uiUtil.SetActive(m_objSky, false);
        }
        if (m_efStar != null && m_efStar.gameObject == null)
        {
            m_efStar.Instantiate(m_transform);
            m_efStar.transform.localPosition = new Vector3(uiUtil.screenRight, uiUtil.screenTop);
            // Higher render queue values draw later, so the effect draws after anything at the
            // scene's own renderQueue.
            EffectUtil.SetRenderQueue(m_efStar.transform, renderQueue + 50);
            EffectUtil.SetScale(m_efStar.transform, scl.x);
            uiUtil.SetActive(m_efStar, false);
        }

        isInit = true;
    }
}
