/*
 * Shows the favorite-weapon text for a class in an animated panel. Load requests the prefab, and
 * Init instantiates it once, hides it, sets up its open and close animations and sets the label to
 * the "none" message. The UpdateViewInfo overloads turn a party slot or a member into a class and
 * queue DoSetup on the runner, which waits for rootTrans before writing the text. Showing plays
 * the open animation and hiding plays close.
 */
using Earth;
using Earth.Util.Extentions;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class euiClassFavWeapon : euiLayout
{

    nguiObject favariteUI;
    Transform rootTrans;
    Transform favEquipLabelTrans;

    /// <summary>
    /// Party number that UpdateViewInfo(int) uses for its member lookup.
    /// </summary>
    public int partyNum = 1;
    Earth.Util.CoroutineRunner runner = new Earth.Util.CoroutineRunner();

    public euiClassFavWeapon()
    {
    }

    public void Load()
    {
        if (favariteUI == null) { favariteUI = base.LoadObject("Home_Favorite_UI"); }
    }

    public void Init()
    {
        // The prefab is instantiated only while it has no instance yet, so later Init calls do
        // nothing.
        if (favariteUI != null && favariteUI.gameObject == null)
        {
            rootTrans = favariteUI.Instantiate(m_transform).transform;
            favEquipLabelTrans = rootTrans.FindChild("Offset/Favorite_Weapon/Weapon_Label");

            uiUtil.SetActive(rootTrans, false);
            uiUtil.InitAnim(rootTrans, null, "idle_out", "open", "close", "idle");
            uiUtil.RegisterAnimCallBack(rootTrans, OnAnimEvent);

            uiUtil.SetLabelMsg(favEquipLabelTrans, "SYS_NONE");
        }
    }

    #region 表示更新関係

    public void UpdateViewInfo(eCLASS classValue)
    {
        runner.DoExec(DoSetup(classValue));
    }

    public void UpdateViewInfo(entityMember member)
    {
        // A null member is passed on as eCLASS.INVALID.
        var value = eCLASS.INVALID;
        if (member != null) { value = (eCLASS)member.classid; }
        UpdateViewInfo(value);
    }

    public void UpdateViewInfo(int order)
    {
        UpdateViewInfo(SingletonMonoBehaviour<dbMember>.instance.GetMember(partyNum, order));
    }

    private IEnumerator DoSetup(eCLASS classValue)
    {
        // Updates made before Init wait here until the prefab exists.
        while (rootTrans == null)
        {
            yield return 0;
        }
        
        Class.SetFavText(favEquipLabelTrans, classValue);
    }
    #endregion

    public override void Unload()
    {
        // The runner is disposed and dropped before the prefab is unloaded.
        runner.Dispose();
        runner = null;
        UnloadObject(ref favariteUI);

        base.Unload();
    }


    protected override void SetVisible(bool visible)
    {
        // Returning on an unchanged value keeps repeated calls from replaying the animation.
        if (m_visible == visible)
        {
            return;
        }
        m_visible = visible;

        if (visible)
        {
            runner.DoExec(DoDisp());
        }
        else
        {
            DoDispOff();
        }
    }

    private IEnumerator DoDisp()
    {
        while (rootTrans == null)
        {
            yield return 0;
        }
        uiUtil.PlayAnim(rootTrans, "open");
    }

    void DoDispOff()
    {
        uiUtil.PlayAnim(rootTrans, "close");
    }


    #region 共通処理


    /// <summary>
    /// Before Load the prefab is null and this reports true.
    /// </summary>
    public override bool isLoaded
    {
        get
        {
			if (favariteUI != null && !favariteUI.isLoaded) { return false; }

            return true;            
        }
    }

    public override bool isError
    {
        get
        {
			if (favariteUI != null && favariteUI.isError) { return true; }

            return false;

        }
    }

    public override void ChangeLoadPriority(int pri)
    {
		if (favariteUI != null)
		{
			favariteUI.ChangeLoadPriority(pri);
		}
    }

    #endregion

    #region コールバック

    /// <summary>
    /// Any animation event stops the root's animation, whatever its tag.
    /// </summary>
    void OnAnimEvent(GameObject sender, string tag)
    {
        uiUtil.StopAnim(rootTrans);
    }

    #endregion
}
