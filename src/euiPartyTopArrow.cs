/*
 * Shows left and right character-select arrows that follow a model's position on screen and report
 * taps as a direction. Setup takes the model controller, instantiates the arrow prefab once under
 * this layout's transform, wires both arrow buttons and the animation callback, and leaves the
 * arrows hidden; SetVisible then shows or hides them. While visible, Update converts the followed
 * transform's position to screen space every frame. The tap handlers pass 0 or 1 to the callback,
 * and IsTapLeft and IsTapRight decode it.
 */
using UnityEngine;

public class euiPartyTopArrow : euiLayout
{

    /// <summary>
    /// Direction codes sent to ArrowTapAction; receivers test them with IsTapLeft and IsTapRight.
    /// </summary>
    private const int TapLeft = 0;
    private const int TapRight = 1;

    nguiObject charaSelArrowUI = null;
    private Transform uiRootTrans = null;
    private Transform followTrans = null;
    private PartyTopModelController controller = null;
    private ArrowTapAction arrowTapAction = null;

    public delegate void ArrowTapAction(int dir);

    private bool isUIAnimEnd_ = true;
    public bool IsUIAnimEnd
    {
        get { return isUIAnimEnd_; }
    }
    public void Load()
    {
    }

    /// <summary>
    /// followしているTransformを変更・更新します
    /// </summary>
    public void Setup(PartyTopModelController controller, Vector3 positionOffset, ArrowTapAction arrowTapAction) {
        this.followTrans = controller.FindAvater1SettingPositionTrans();
        this.controller = controller;
        this.arrowTapAction = arrowTapAction;
        // The prefab is instantiated only if the arrow object exists and has no gameObject yet, so
        // repeat calls just retarget the followed transform, controller and callback.
        if (charaSelArrowUI != null && charaSelArrowUI.gameObject == null)
        {
            var prefab = charaSelArrowUI.Instantiate(m_transform);
            uiRootTrans = prefab.transform;
            // Scaled by the screen scale like the other layouts.
            uiRootTrans.localScale = Vector3.one * euiLayoutBase.screenScale;
            uiRootTrans.localPosition = positionOffset;

            euiButton.AddTouchEvent(uiRootTrans, "Offset/Arrow_Offset/Arrow_L", OnTapLeftArrow);
            euiButton.AddTouchEvent(uiRootTrans, "Offset/Arrow_Offset/Arrow_R", OnTapRightArrow);

            uiUtil.InitAnim(uiRootTrans, null, new string[] { "idle_out", "open", "close", "idle" });
            uiUtil.RegisterAnimCallBack(uiRootTrans, OnUIAnimationEnd);
            isUIAnimEnd_ = true;
        }
        // Left hidden in every case; SetVisible(true) has to follow for the arrows to appear.
        uiUtil.SetActive(charaSelArrowUI, false);
        m_visible = false;
    }

    protected override void SetVisible(bool visible)
    {
        // Before the prefab exists there is nothing to toggle, and a repeated value is ignored.
        if (uiRootTrans == null)
        {
            return;
        }

        if (m_visible == visible)
        {
            return;
        }

        m_visible = visible;
        uiUtil.SetActive(charaSelArrowUI, visible);
    }

    public override void Unload()
    {
        followTrans = null;
        controller = null;
        // Cleared references make Update return early after unload.
        isUIAnimEnd_ = true;
        UnloadObject(ref charaSelArrowUI);
        base.Unload();
    }

    void Update()
    {
        if (followTrans == null)
        {
            return;
        }

        if (controller == null)
        {
            return;
        }

        if (m_visible == false)
        {
            return;
        }

        // The controller converts the world position in place, and the result becomes this
        // layout's local position.
        Vector3 followScreenPosition = followTrans.position;
        controller.HomePosToScreenPos(ref followScreenPosition);
        this.transform.localPosition = followScreenPosition;
    }

    public override bool isLoaded
    {
        get
        {
            if (charaSelArrowUI != null && charaSelArrowUI.isLoaded == false)
            {
                return false;
            }

            return true;
        }
    }

    public override void ChangeLoadPriority(int pri)
    {
        if (charaSelArrowUI != null)
        {
            charaSelArrowUI.ChangeLoadPriority(pri);
        }
    }

    public override bool isError
    {
        get
        {
            if (charaSelArrowUI != null && charaSelArrowUI.isError)
            {
                return true;
            }
            return false;
        }
    }
    public static bool IsTapLeft(int dir)
    {
        return dir == euiPartyTopArrow.TapLeft;
    }
    public static bool IsTapRight(int dir)
    {
        return dir == euiPartyTopArrow.TapRight;
    }
    //=========================================================================================
    //  TouchEvents
    //=========================================================================================
    #region TouchEvents
    private void OnTapLeftArrow(GameObject sender)
    {
        if (arrowTapAction != null)
        {
            arrowTapAction(TapLeft);
        }
    }

    private void OnTapRightArrow(GameObject sender)
    {
        if (arrowTapAction != null)
        {
            arrowTapAction(TapRight);
        }
    }
    #endregion

    #region Anim
    /// <summary>
    /// Any animation end marks the UI animation as finished.
    /// </summary>
    private void OnUIAnimationEnd(GameObject sender, string tag)
    {
        isUIAnimEnd_ = true;
    }
    #endregion
}
