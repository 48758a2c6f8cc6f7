/*
 * Shows one row of the class-change list: a button prefab with a class's icon, name, description,
 * level label and EXP gauge. The list calls Load, waits on isLoaded and isError, then calls Setup
 * with the class; UpdateMemberInfo later fills in level and gauge for a member. Methods that touch
 * the instantiated prefab run through a CoroutineRunner and first wait until rootTrans exists, so
 * they can be called before Setup. Taps are passed to mainScene, and Unload releases the runner,
 * icon sprite, gauge and prefab.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Earth;
using Earth.Util;
using Earth.Util.Extentions;
using Earth.SpriteUtil;
using Earth.PartyUI.Extentions;

public class euiClassChangeItemPanel : euiLayout
{
    const string PATH_ClassIcon = "Offset/Btn/Icon";
    const string PATH_ClassNameLabel = "Offset/Btn/Icon/Label";
    const string PATH_ClassLvLabel= "Offset/Btn/Lv_Label";
    const string PATH_ClassReplaylabel= "Offset/Btn/Lv_Label/Label";
    const string PATH_ClassLvMaxLabel= "Offset/Btn/LvMax_Label";
    const string PATH_ClassInfoLabel = "Offset/Btn/Ex_Label";
    const string PATH_Dark = "Offset/Btn/Btn_Dark";
    const string PATH_Cursor = "Offset/Btn/Cursor";
    const string PATH_CurrentClass = "Offset/Btn/Curent_Label";

    /// <summary>
    /// Minimum depth given to the gauge's widgets after it is moved under the button.
    /// </summary>
    const int GaugeUIDepth = 10;

    nguiObject itemUI;
    public euiClassChange mainScene;
    eCLASS _class;
    Transform rootTrans;

    SpriteUseHelper iconSprite;
    euiGauge gaugeUI;
    CoroutineRunner runner = new CoroutineRunner();

    public euiClassChangeItemPanel()
    {
    }

    public eCLASS classValue{ get { return _class ; } }

    public void Load()
    {
        // Each object is requested only if it is not already held, so repeated Load calls do not
        // request again.
        if (itemUI == null) { itemUI = LoadObject("JobSelect_Btn"); }

        if (gaugeUI == null)
        {
            gaugeUI = AddLayout<euiGauge>();
            gaugeUI.Load(euiGauge.GaugeType.EXP);
        }
    }

    public void Setup(eCLASS value)
    {
        // The prefab is instantiated only while it has no instance yet; a later Setup call only
        // resets the gauge and stores the class.
        if (itemUI != null && itemUI.gameObject == null)
        { 
            rootTrans = itemUI.Instantiate(m_transform).transform;
            Class.SetName(rootTrans, PATH_ClassNameLabel, value);
            Class.SetText(rootTrans, PATH_ClassInfoLabel, value);
            iconSprite = new SpriteUseHelper();
            Class.SetIcon(rootTrans, PATH_ClassIcon, loadPriority, iconSprite, value);

            // The row stays hidden until SetVisible(true) runs DoDisp.
            m_visible = false;
            uiUtil.SetActive(rootTrans, false);
            euiButton.AddTouchEvent(rootTrans, "Offset/Btn", OnTapClassButton);
        }
        // The gauge is reset to empty, reparented under the LvMax label and hidden until member
        // info arrives.
        if (gaugeUI != null && gaugeUI.isLoaded)
        {
            gaugeUI.Init(0, 1, 1, null, -1f); // 初期化
            uiUtil.SetParent(gaugeUI.trans, rootTrans.FindChild(PATH_ClassLvMaxLabel));
            uiUtil.SetDepthMin(gaugeUI.trans, GaugeUIDepth); // EXP GaugeUIの深さを変更。
            gaugeUI.SetValue(0, false, 1, 1); // 値を更新。
            gaugeUI.DispOff();
        }

        _class = value;
    }

    public void UpdateMemberInfo(entityMember member)
    {
        runner.DoExec(DoUpdateMemberInfo(member));
    }

    private IEnumerator DoUpdateMemberInfo(entityMember member)
    {
        // Waits until Setup has created rootTrans.
        while (rootTrans == null)
        {
            yield return 0;
        }

        int level = 0;
        int lvmax = 0;
        int exp = 0;
        int next = 0;
        IDictionary<string, int> info = new Dictionary<string, int>();
        // If the member has no level info for this class, all four values stay 0, so level 0 >=
        // lvmax 0 takes the max branch and the gauge shows full.
        if (member.GetClassCurrentLevelInfo(classValue, ref info))
        {
            level = info["level"];
            exp = info["exp"];
            next = info["next"];
            lvmax = info["lvmax"];
        }

        SingletonMonoBehaviour<msgMng>.instance.InsertMsg("level", level);
        uiUtil.SetLabelMsg(rootTrans, PATH_ClassLvLabel, "SYS_MEMBER_LV");

        gaugeUI.Disp();
        // At or above the max level the LvMax label is enabled and the gauge filled as 1 of 1;
        // otherwise it shows exp against next, for example 30 of 100.
        if (level >= lvmax)
        {
            uiUtil.ScriptEnable<EarthUILabel>(rootTrans, PATH_ClassLvMaxLabel, true);
            gaugeUI.SetValue(1, false, 1, 1); // 値を更新。
        }
        else
        {
            uiUtil.ScriptEnable<EarthUILabel>(rootTrans, PATH_ClassLvMaxLabel, false);
            gaugeUI.SetValue(exp, false, next, 1); // 値を更新。
        }

        uiUtil.SetActive(rootTrans, PATH_ClassReplaylabel, false);

        // The member's current class row is darkened and marked with the current-class label;
        // every other row is cleared of both.
        var isMine = member.classid == classValue;
        Dark(isMine);
        uiUtil.SetActive(rootTrans, PATH_CurrentClass, isMine);
    }

    public void Select(bool flag)
    {
        runner.DoExec(DoSelect(flag));
    }

    private IEnumerator DoSelect(bool flag)
    {
        while (rootTrans == null)
        {
            yield return 0;
        }
        uiUtil.SetActive(rootTrans, PATH_Cursor, flag);
    }

    public void Dark(bool flag)
    {
        runner.DoExec(DoDark(flag));
    }

    private IEnumerator DoDark(bool flag)
    {
        while (rootTrans == null)
        {
            yield return 0;
        }
        uiUtil.SetActive(rootTrans, PATH_Dark, flag);
    }

    protected override void SetVisible(bool visible)
    {
        // Returning on an unchanged value keeps repeated calls from queueing extra display
        // coroutines.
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
        uiUtil.SetActive(rootTrans, true);
        gaugeUI.Disp();
    }

    void DoDispOff()
    {
        uiUtil.SetActive(rootTrans, false);
        if (gaugeUI != null)
        {
            gaugeUI.DispOff();
        }
   }

	public override void Unload()
	{
        // The runner is finalized before the objects its coroutines use are released.
        runner.DoFinalize();

        if (iconSprite != null)
        {
            iconSprite.Dispose();
			iconSprite = null;
        }

        if (gaugeUI != null)
		{
			gaugeUI.Unload();
            gaugeUI = null;
        }

		UnloadObject(ref itemUI);

		base.Unload();
	}

    /// <summary>
    /// Only objects that were requested are checked, so before Load both are null and this reports
    /// true.
    /// </summary>
    public override bool isLoaded { get {
        if(itemUI != null && !itemUI.isLoaded) { return false; }
        if (gaugeUI != null && !gaugeUI.isLoaded) { return false; }

		return true;
    } }

    public override bool isError { get {
		if (itemUI != null && itemUI.isError) { return true; }
		if (gaugeUI != null && gaugeUI.isError) { return true; }

		return false;
    } }

    public override void ChangeLoadPriority(int pri)
    {
        if(itemUI != null)
        {
            itemUI.ChangeLoadPriority(pri);
        }
    }

    #region コールバック

    private void OnTapClassButton(GameObject sender)
    {
        // With no mainScene set, taps are ignored.
        if (mainScene != null)
        {
            mainScene.OnTapClassButton(this);
        }
    }

    #endregion
}
