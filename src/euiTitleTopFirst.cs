/*
 * Runs the first title screen: it loads a menu UI and a logo UI, keeps only the menu's "Seq001"
 * block, wires its buttons, and stores the player's choice in the public result field. When the
 * screen is shown, the logo plays "open". Its "open" event, or a release tap that skips it, starts
 * the menu's "open" and enables the buttons only if the storage capacity check passes. Hiding
 * plays "close", and each object deactivates itself on its own "close" event. The back key quits
 * the application unless a dialog, a dialog error or a full-screen web view is up.
 */
using System.Collections;
using System.Collections.Generic;
using Earth;
using UnityEngine;

public class euiTitleTopFirst : euiScene {
    /// <summary>
    /// Name of the one child of "Offset" kept by Init; every other child is destroyed.
    /// </summary>
    private const string Seq = "Seq001";
    private const string BtnNewData = "Btn_Start";
    private const string BtnLoadData = "Btn_Data";
    private const string BtnContact = "Btn_Inquiry";
    private const string BtnFullDownload = "Btn_Download";
    private const float LogoY = 130.0f;

    private nguiObject m_ui;
    private nguiObject m_logoDQ = null;

    private Transform m_seq = null;

    public eResult result;

    /// <summary>
    /// True while the logo's open animation plays; during that time a released tap can skip it.
    /// </summary>
    private bool m_isPlayAnimOpen;
    /// <summary>
    /// Per button, whether it may ever be enabled; SetTouchEnabled combines this with the storage
    /// check.
    /// </summary>
    private Dictionary<Transform, bool> buttonInitialTouchStateTable = new Dictionary<Transform, bool>();

    public enum eResult {
        None,
        NewData,
        LoadData,
        Contact,
        FullDownload,
    }

    protected override IEnumerator SceneMain() {
        isInit = false;

        Load();
        while (!IsLoaded()) {
            yield return null;
        }

        // Failure of either object ends the scene before Init touches it.
        if (IsError()) {
            EndScene();
            yield break;
        }

        Init();

        isInit = true;
    }


    protected override void FinalizeScene() {
        Unload();
    }



    /// <summary>
    /// Loads only objects not already requested, so repeated calls do not load twice.
    /// </summary>
    public void Load() {
        if (m_ui == null) {
            m_ui = LoadObject("Title_UI_2");
        }
        
        if (m_logoDQ == null) {
            m_logoDQ = LoadObject("Title_Anime_UI");
        }
    }

    public void Unload() {
        if (this.buttonInitialTouchStateTable != null) {
            this.buttonInitialTouchStateTable.Clear();
        }

        if (m_ui != null) {
            m_ui.Unload();
            m_ui = null;
        }

        if (m_logoDQ != null) {
            m_logoDQ.Unload();
            m_logoDQ = null;
        }
    }

    /// <summary>
    /// A null object counts as loaded, and IsError ignores it as well.
    /// </summary>
    public bool IsLoaded() {
        if (m_ui != null) {
            if (!m_ui.isLoaded) {
                return false;
            }
        }
        if (m_logoDQ != null) {
            if (!m_logoDQ.isLoaded) {
                return false;
            }
        }
        return true;
    }

    public bool IsError() {
        if (m_ui != null) {
            if (m_ui.isError) {
                return true;
            }
        }
        if (m_logoDQ != null) {
            if (m_logoDQ.isError) {
                return true;
            }
        }
        return false;
    }

    protected override void SetVisible(bool visible) {
        if (m_visible == visible) {
            return;
        }
        m_visible = visible;
        UpdateVisible();
    }

    private void UpdateVisible() {
        string anim = m_visible ? "open" : "close";

        if (m_ui != null && m_ui.transform != null) {
            // The menu only plays "close" here; its "open" is started from the logo's "open"
            // event.
            if (!m_visible) {
                uiUtil.PlayAnim(m_ui.transform, anim);
            }
        }
        
        if (m_logoDQ != null && m_logoDQ.transform != null) {
            m_isPlayAnimOpen = m_visible;
            uiUtil.PlayAnim(m_logoDQ.transform, anim);
        }
    }

    public override bool IsActive() {
        return true;
    }

    private void Init() {
        // Builds the menu only once, while it has no instance yet.
        if (m_ui != null && m_ui.gameObject == null) {
            m_ui.Instantiate(m_transform);
            m_ui.transform.localScale = Vector3.one * uiUtil.screenScale;
            
            Transform offset = m_ui.transform.FindChild("Offset");
            if (offset != null) {
                Transform child;
                // Walks children from the last index down, so a child removed at once cannot shift
                // the indices still to visit.
                for (int childIndex = offset.childCount - 1; childIndex >= 0; childIndex--) {
                    child = offset.GetChild(childIndex);
                    if (child != null) {
                        if (child.name == Seq) {
                            m_seq = child;
                            uiUtil.SetActive(child, true);
                        } else {
                            SystemUtil.Destroy(child.gameObject, true);
                        }
                    }
                }
            }

            if (m_seq != null) {
                Transform transBtn;

                transBtn = m_seq.FindChild(BtnNewData);
                if (transBtn != null) {
                    buttonInitialTouchStateTable.Add(transBtn, true);
                    euiButton.AddTouchEventOnce(transBtn, OnTouchNewData);
                    euiButton.Set(transBtn, euiButton.eType.Yellow, true);
                    uiUtil.SetLabelMsg(transBtn, "Label", "SYS_TITLE_NEWGAME");
                }

                transBtn = m_seq.FindChild(BtnLoadData);
                if (transBtn != null) {
                    buttonInitialTouchStateTable.Add(transBtn, true);
                    euiButton.AddTouchEventOnce(transBtn, OnTouchLoadData);
                    euiButton.Set(transBtn, euiButton.eType.LightGreen, true);
                    uiUtil.SetLabelMsg(transBtn, "Label", "SYS_TITLE_LOADGAME");
                }

                transBtn = m_seq.FindChild(BtnContact);
                if (transBtn != null) {
                    // The contact button is shown only when this value is 1; otherwise it is
                    // hidden and kept out of the table, so it is never enabled.
                    if (URL.DALTALOR_WEB_DISP_SUPPORT == 1) {
                        buttonInitialTouchStateTable.Add(transBtn, true);
                        euiButton.AddTouchEvent(transBtn, OnTouchContact);
                        euiButton.Set(transBtn, euiButton.eType.Red, true);
                        uiUtil.SetLabelMsg(transBtn, "Label", "SYS_TITLE_CONTACT");
                    } else {
                        uiUtil.SetActive(transBtn, false);
                    }
                }

                transBtn = m_seq.FindChild(BtnFullDownload);
                bool isActive = false;
                euiButton.AddTouchEvent(transBtn, OnTouchFullDownload);
                // The download button is always entered as enabled.
                isActive = true;
                buttonInitialTouchStateTable.Add(transBtn, isActive);
                euiButton.Set(transBtn, euiButton.eType.Green, isActive);
                uiUtil.SetLabelMsg(transBtn, "Label", "SYS_TITLE_FULLDOWNLOAD");

                uiUtil.SetLabelMsg(m_seq, "Win_Attention/Label01", "SYS_TITLE_FIRST_TEXT");
            }

            uiUtil.InitAnim(m_ui.transform, new string[]{
                "idle_out",
                "open",
                "close",
            });
            uiUtil.RegisterAnimCallBack(m_ui.transform, OnAnimEventTitleUI);
            // Stays inactive until the logo finishes opening and starts the menu's animation.
            uiUtil.SetActive(m_ui, false);
        }

        if (m_logoDQ != null && m_logoDQ.gameObject == null) {

            // m_logoDQ はエアリアルスケールで作成されているが、 
            // アスペクト比を超えていると見切れるという問題がある。
            // そのため、倍率を取り直してスケールしつつ、 y だけ少し下げておく。

            float airScale = uiUtil.GetFullScreenScaleAir();

            m_logoDQ.Instantiate(m_transform);
            m_logoDQ.transform.localScale = Vector3.one * airScale;
            // The logo's y offset scales too: with an air scale of 1.2, y is 130 × 1.2 = 156.
            m_logoDQ.transform.localPosition = new Vector3(0f, LogoY * airScale);

            uiUtil.InitAnim(m_logoDQ.transform, new string[] {
                "open",
                "close",
                "idle",
                "idle_out",
            });
            uiUtil.RegisterAnimCallBack(m_logoDQ.transform, OnAnimEventLogo);
            uiUtil.SetActive(m_logoDQ, false);
        }
    }

    void OnAnimEventTitleUI(GameObject obj, string t) {
        if (t == "close") {
            uiUtil.SetActive(obj, false);
        }
    }

    void OnAnimEventLogo(GameObject obj, string t) {
        // When the logo finishes opening, the menu opens, and buttons work only if the storage
        // capacity check passes.
        if (t == "open") {
            m_isPlayAnimOpen = false;
            if (m_ui != null && m_ui.transform != null) {
                uiUtil.PlayAnim(m_ui.transform, t);
            }
            SetTouchEnabled(Earth.StorageCapacity.Check());
        } else if (t == "close") {
            uiUtil.SetActive(obj, false);
        }
    }

    /// <summary>
    /// Button handlers only record the choice in result, apart from contact, which opens the help
    /// scene without changing it.
    /// </summary>
    void OnTouchNewData(GameObject obj) {
        result = eResult.NewData;
    }

    void OnTouchLoadData(GameObject obj) {
        result = eResult.LoadData;
    }

    void OnTouchContact(GameObject obj) {
        nguiMng.instance.StartMissingScene<euiMenuHelp>(-1);
    }

    void OnTouchFullDownload(GameObject obj) {
        result = eResult.FullDownload;
    }
    
    private void SetTouchEnabled(bool flag) {
        if (this.buttonInitialTouchStateTable == null) {
            return;
        }
        foreach (var pair in this.buttonInitialTouchStateTable) {
            // Example: with the check true, a button whose table value is true is enabled; with
            // the check false, every listed button is disabled.
            euiButton.SetTouchEventEnable(pair.Key, (flag && pair.Value), true);
        }
    }

    public override void OnFallThroughPress(bool isDown) {
        // A release during the logo's opening jumps the logo to "idle" and runs the open handler
        // directly, skipping the rest of the animation.
        if (m_isPlayAnimOpen && !isDown) {
            if (m_logoDQ != null && m_logoDQ.transform != null) {
                uiUtil.PlayAnim(m_logoDQ.transform, "idle");
                OnAnimEventLogo(m_logoDQ.gameObject, "open");
            }
        }
    }

    public override void OnPressBackKey(bool isDown) {
        // Acts on the key press only, not on its release.
        if (isDown == false) {
            return;
        }
        if (Dialog.IsDisp() == true || Dialog.isError == true) {
            return;
        }
        if (nguiMng.instance.IsActiveScene<euiFullScreenWebView>() == true) {
            return;
        }
        EarthUtil.QuitApplication();
    }
}
