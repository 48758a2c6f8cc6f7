/*
 * Builds the detail footer with a back button and two favorite buttons. Load starts loading the
 * footer object and restarts InitPanelObject, which waits for the load, instantiates the footer
 * inactive, finds each button's object, sprite and label and sets their default texts before
 * setting isInit. Each SetBtn method returns false and does nothing until isInit is true, so
 * callers should wait for isEnable. SetVisible shows or hides this layout and the footer together,
 * and Unload stops pending work before releasing the footer.
 */
using System.Collections;
using UnityEngine;

public class euiItemDetailFotter : euiLayout
{
    protected bool isInit = false;

    protected nguiObject m_fotter;

    protected IEnumerator m_ColInitpanel;

    /// <summary>
    /// Indexed by casting BtnType to int: Back 0, FavOn 1, FavOff 2, the same order InitPanelObject
    /// fills them in.
    /// </summary>
    private Btn[] m_btn = new Btn[] { new Btn(), new Btn(), new Btn()};

    public enum BtnType
    {
        Back = 0,
        FavOn,
        FavOff,
    };

    public UnityEngine.Transform Trans
    {
        // Null until Load has created the footer and again after Unload.
        get { return null != m_fotter ? m_fotter.transform : null ; }
    }

    public bool SetBtnLabel(BtnType btn, string msg)
    {
        if (!isInit)
            return false;

        SetLabelMsg(m_btn[(int)btn].label, msg);
        return true;
    }

    public bool SetBtnSprite(BtnType btn, string spr)
    {
        if (!isInit)
            return false;

        SetSprite(m_btn[(int)btn].spr, spr);
        return true;
    }

    public bool SetBtnEvent(BtnType btn, EarthUIButton.TouchAction action)
    {
        if (!isInit)
            return false;

        // A null action registers nothing but the method still returns true; a non-null one also
        // marks Back as the back button and gives each favorite button its own sound-effect name.
        if (null != action)
        {
            euiButton.AddTouchEvent(m_btn[(int)btn].obj, EarthUIButton.Trigger.OnClick, action);
            if (btn == BtnType.Back) euiButton.SetBackButton(m_btn[(int)btn].obj);
			if (btn == BtnType.FavOff) euiButton.SetSE(m_btn[(int)btn].obj, "EQUIP_UNEQUIP");
			if (btn == BtnType.FavOn) euiButton.SetSE(m_btn[(int)btn].obj, "seEQUIP_SET");
		}
        return true;
    }

    public bool SetBtnActive(BtnType btn, bool active)
    {
        if (!isInit)
            return false;
        uiUtil.SetActive(m_btn[(int)btn].obj, active);
        return true;
    }

    // 解放
    public override void Unload()
    {
        // Coroutines are stopped before the footer is released so InitPanelObject cannot reach an
        // unloaded object.
        StopWaitLoad();
        if (null != m_ColInitpanel)
        {
            CoroutineMng.Stop(m_ColInitpanel);
        }
        UnloadPanel();

        base.Unload();
    }

    private void UnloadPanel()
    {
        if (null != m_fotter)
        {
            m_fotter.Unload();
            m_fotter = null;
        }
    }

    public void Load()
    {
        // Cleared so the setters refuse calls while the panel is rebuilt.
        isInit = false;
        if (null == m_fotter)
        {
            m_fotter = LoadObject("Weapon_Dti_Footer", 50);
        }
        // Any pending InitPanelObject is stopped before a fresh one starts, so at most one runs.
        if (null != m_ColInitpanel)
        {
            CoroutineMng.Stop(m_ColInitpanel);
            m_ColInitpanel = null;
        }
        if(null == m_ColInitpanel)
        {
            m_ColInitpanel = InitPanelObject();
            CoroutineMng.Start(m_ColInitpanel);
        }
    }

    private IEnumerator InitPanelObject()
    {
        while (null == m_fotter)
        {
            yield return new WaitForEndOfFrame();
        }
        // This is the override below, true once the footer has finished loading.
        while (!isLoaded)
        {
            yield return new WaitForEndOfFrame();
        }
        m_fotter.Instantiate(m_transform);
        uiUtil.SetActive(m_fotter, false);

        m_btn[0].obj = FindGameObject(m_fotter.transform, "Offset/Button_Back");
        m_btn[0].spr = FindComponent<EarthUISprite>(m_fotter.transform, "Offset/Button_Back");
        m_btn[0].label = FindComponent<EarthUILabel>(m_fotter.transform, "Offset/Button_Back/Back_Label");				       				    
        uiUtil.SetLabelMsg(m_btn[0].label, "SYS_BACK");					
						  
        m_btn[1].obj = FindGameObject(m_fotter.transform, "Offset/Btn_Favorite");
        m_btn[1].spr = FindComponent<EarthUISprite>(m_fotter.transform, "Offset/Btn_Favorite");
        m_btn[1].label = FindComponent<EarthUILabel>(m_fotter.transform, "Offset/Btn_Favorite/Favorite_Label");						       				    
        uiUtil.SetLabelMsg(m_btn[1].label, "SYS_ITEM_DETL_0101");

		m_btn[2].obj = FindGameObject(m_fotter.transform, "Offset/Btn_FavoriteOff");
		m_btn[2].spr = FindComponent<EarthUISprite>(m_fotter.transform, "Offset/Btn_FavoriteOff");
		m_btn[2].label = FindComponent<EarthUILabel>(m_fotter.transform, "Offset/Btn_FavoriteOff/Favorite_Label");
		uiUtil.SetLabelMsg(m_btn[2].label, "SYS_ITEM_DETL_0103");

		// The handle is cleared before isInit so a later Unload or Load finds nothing left to
		// stop.
		m_ColInitpanel = null;
        isInit = true;
        yield break;
    }


    public override bool isLoaded
    {
        get
        {
            // A footer that was never requested counts as loaded.
            if ( m_fotter != null && m_fotter.isLoaded == false)
                return false;
            return true;
        }
    }
    public override bool isEnable
    {
        get
        {
            // Unlike isLoaded, this also needs InitPanelObject to have found the buttons.
            if (m_fotter != null && m_fotter.isEnable == false)
                return false;
            if (isInit == false)
                return false;
            return true;
        }
    }
    public override bool isError
    {
        get
        {
            if ( (m_fotter != null && m_fotter.isError == true) )
                return true;
            return false;
        }
    }

    public override void ChangeLoadPriority(int pri)
    {
        if (null != m_fotter)
            m_fotter.ChangeLoadPriority(pri);
    }

    protected override void SetVisible(bool visible)
    {
        if (m_visible != visible)
        {
            m_visible = visible;
            // The layout transform and the footer are toggled together so neither stays visible
            // alone.
            uiUtil.SetActive(m_transform, m_visible);
            uiUtil.SetActive(m_fotter, m_visible);
        }
    }

    class Btn
    {
        public GameObject obj;
        public EarthUISprite spr;
        public EarthUILabel label;
    }
}
