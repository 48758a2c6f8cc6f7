/*
 * Edits party recruitment settings: a keyword of four or more digits, a recruiting choice and a
 * target choice, all kept in SessionMng.persistentData. Init loads the saved indices into
 * multiSetting components on the two choice buttons and creates a keyboard scene bound to the
 * keyword field. Touching a choice button opens euiMultiSelectList, and that scene's end callback
 * writes the chosen label and index back onto the button. Save checks the keyword, copies all
 * three values into persistentData and saves. Back compares the current values with persistentData
 * and asks for confirmation when any of them differs.
 */
using System.Collections;
using UnityEngine;

public class euiMultiSetting : euiScene
{
    nguiObject m_SettingUi = null;
    Transform mTrans;
    public Transform cachedTransform
    {
        get { return mTrans; }
    }


    /// <summary>
    /// Both choice buttons carry a multiSetting whose index is the current, not yet saved,
    /// selection.
    /// </summary>
    GameObject m_recruitingButton = null;//募集ボタン
    GameObject m_targetButton = null;  //募集対象ボタン
    euiKeyboard m_keyboard = null;

    //----------------------------------

    public System.Action OnEndAction;

    /// <summary>
    /// シーンを終了
    /// </summary>
    protected override void FinalizeScene()
    {
        nguiMng mng = SingletonMonoBehaviour<nguiMng>.instance;

         // The list and keyboard are separate scenes, so they are ended here before this scene's
         // asset is destroyed.
         mng.EndScene<euiMultiSelectList>();

        if (m_keyboard != null)
        {
            m_keyboard.EndScene();
        }
        Unload();
    }

    /// <summary>
    /// 初期化待ち→初期化処理
    /// </summary>
    protected override IEnumerator SceneMain()
    {
        m_transform.localScale = new Vector3(uiUtil.screenScale, uiUtil.screenScale, uiUtil.screenScale);

        isInit = false;
        this.Load();
        if (!m_SettingUi.isLoaded) yield return WaitLoadObject(m_SettingUi);

        if (m_SettingUi.isError)
        {
            EndScene();
            yield break;
        }

        this.Init();
        isInit = true;
    }

    protected override void SetVisible(bool visible)
    {
        if (m_visible == visible) return;
        m_visible = visible;

        if (visible)
        {
            ChangeLoadPriority(m_SettingUi);
            if (m_DispWaitCor == null)
            {
                m_DispWaitCor = DispWait();
                CoroutineMng.Start(m_DispWaitCor);
            }
        }
        else
        {
            if (m_DispWaitCor != null)
            {
                CoroutineMng.Stop(m_DispWaitCor);
                m_DispWaitCor = null;
            }
            DispOffWait();
        }
    }

    System.Collections.IEnumerator m_DispWaitCor = null;
    /// <summary>
    /// ディスプレイ Wait
    /// </summary>
    private IEnumerator DispWait()
    {
        nguiMng mng = SingletonMonoBehaviour<nguiMng>.instance;
        mng.FadeOut(this, 1f, 0.375f);
        while (!isInit) yield return null;
        uiUtil.PlayAnim(mTrans, "open");
        // Init has run by this point, so m_keyboard exists.
        m_keyboard.Disp();
        m_DispWaitCor = null;
    }
    /// <summary>
    /// ディスプレイ OFF Wait
    /// </summary>
    void DispOffWait()
    {
        if (OnEndAction != null)
        {
            // Called before the close animation plays, matching euiMultiSelectList.
            OnEndAction();
        }

        uiUtil.PlayAnim(mTrans, "close");
        uiUtil.SetActive(mTrans, false);
        nguiMng mng = SingletonMonoBehaviour<nguiMng>.instance;
        mng.FadeIn(this, 0.375f);
    }

    public override bool IsActive()
    {
        // Returns false before loading or after the asset has been destroyed.
        if (m_SettingUi == null) return false;
        if (m_SettingUi.gameObject == null) return false;

        return m_SettingUi.gameObject.activeSelf;
    }

    /// <summary>
    /// ロード
    /// </summary>
    private void Load()
    {
        if (m_SettingUi == null)
            m_SettingUi = LoadObject("Multi_Setting_UI");
    }

    /// <summary>
    /// 開放
    /// </summary>
    private void Unload()
    {
        DestroyObject(ref m_SettingUi);
    }

    /// <summary>
    /// 初期化
    /// </summary>
    private void Init()
    {
        m_SettingUi.Instantiate(this.gameObject);
        Transform root = mTrans = m_SettingUi.transform;
        uiUtil.SetActive(root, false);
        root.localPosition = new Vector3(0, 350);

        // Saved indices, where 0 means "none".
        int recruitingindex = SingletonMonoBehaviour<SessionMng>.instance.persistentData.partyRecruiting;
        int targetindex = SingletonMonoBehaviour<SessionMng>.instance.persistentData.partyTarget;

        m_recruitingButton = uiUtil.FindGameObject(root, "Offset/Setting_Offset/Setting2/Btn");
        m_recruitingButton.AddComponent<multiSetting>().index = recruitingindex;
        m_targetButton = uiUtil.FindGameObject(root, "Offset/Setting_Offset/Setting3/Btn");
        m_targetButton.AddComponent<multiSetting>().index = targetindex;

        // Label keys follow the list's own scheme: index 3 gives "SYS_MULTI_RECRUITING_3" and
        // index 0 gives "SYS_MULTI_SETTING_NON".
        uiUtil.SetLabelMsg(m_recruitingButton.transform, "Label", recruitingindex == 0 ? "SYS_MULTI_SETTING_NON" : "SYS_MULTI_RECRUITING_" + recruitingindex);
        uiUtil.SetLabelMsg(m_targetButton.transform, "Label", targetindex == 0 ? "SYS_MULTI_SETTING_NON" : "SYS_MULTI_TARGET_" + targetindex);

        // アニメーションイベントを登録
        uiUtil.InitAnim(root, new string[] { "idle_out", "open", "close", "idle" });

        euiButton.AddTouchEvent(m_recruitingButton, OnTouchSelect);
        euiButton.AddTouchEvent(m_targetButton, OnTouchSelect);
        euiButton.AddTouchEvent(root, "Offset/Setting_Offset/Btn_Save", OnTouchSave);

        //戻るボタン
        euiButton.AddTouchEvent(root, "Offset/Setting_Offset/Btn_Back", OnTouchBack);
        euiButton.SetBackButton(root, "Offset/Setting_Offset/Btn_Back");

        //表示文言
        uiUtil.SetLabelMsg(root, "Offset/Head_Offset/Head_Label", "SYS_MULTI_PARTY_SETTING");
        uiUtil.SetLabelMsg(root, "Offset/Setting_Offset/Setting1/Set_Label", "SYS_MULTI_KEYWORD");
        uiUtil.SetLabelMsg(root, "Offset/Setting_Offset/Setting2/Set_Label", "SYS_MULTI_RECRUITING");
        uiUtil.SetLabelMsg(root, "Offset/Setting_Offset/Setting3/Set_Label", "SYS_MULTI_TARGET");

        // The keyboard scene is created only once for this screen.
        if (m_keyboard == null)
        {
            m_keyboard = AddInput();
        }

    }

    euiKeyboard AddInput()
    {
        // Creates a keyboard scene that takes input through a 490×132 collider on the keyword
        // window and writes into the gradient-coloured label. It is set to a number pad, digits
        // only, at most 4 characters, and seeded with the saved keyword.
        euiKeyboard scene = SingletonMonoBehaviour<nguiMng>.instance.AddScene<euiKeyboard>(-1);
        scene.StartScene();

        Transform root = m_SettingUi.transform;
        EarthUILabel inputLabel = root.FindChild("Offset/Setting_Offset/Setting1/Btn/Label").gameObject.GetComponent<EarthUILabel>();
        BoxCollider ins_Col = root.FindChild("Offset/Setting_Offset/Setting1/Btn/Window").gameObject.AddComponent<BoxCollider>();
        ins_Col.size = new Vector3(490, 132, 0);
        inputLabel.applyGradient = true;
        inputLabel.gradientBottom = Color.yellow;
        inputLabel.gradientTop = new Color(1f, 0.765f, 0f, 1f);

        scene.Init(ins_Col, inputLabel);
        scene.DispOff();
        //設定
        scene.SetKeyboardType(UIInput.KeyboardType.NumberPad);
        scene.SetDefaultMsg(string.Empty);
        scene.SetHankakuZenkakuOnly(1);
        scene.useAlphabet = false;
        scene.useNumber = true;
        scene.useKana = false;
        scene.useAnything = false;
        scene.SetLimit(4);
        scene.SetValue(SingletonMonoBehaviour<SessionMng>.instance.persistentData.partyKeyWord);
        // Run once on the saved keyword so the Save button colour is correct when the screen
        // opens.
        InputChangeCB(false, SingletonMonoBehaviour<SessionMng>.instance.persistentData.partyKeyWord, true);
        // The same check runs both while typing and on change.
        scene.SetInputCB(InputChangeCB);
        scene.SetChangeCB(InputChangeCB);
        //キーボード起動ボタンと連動を設定
        scene.SetBtnKeyboardScene(m_recruitingButton);
        scene.SetBtnKeyboardScene(m_targetButton);
        scene.SetBtnKeyboardScene(root, "Offset/Setting_Offset/Btn_Save");
        scene.SetBtnKeyboardScene(root, "Offset/Setting_Offset/Btn_Back");
        return scene;
    }

    /// <summary>
    /// The result depends only on msg. Null or empty input gives yellow; otherwise the button is
    /// yellow only if msg parses as an int and has at least 4 characters. For example, "12" is grey
    /// and "1234" is yellow.
    /// </summary>
    private void InputChangeCB(bool inputNow, string msg = null, bool check = true)
    {
        if(msg == null)
        {
            ChangeBtnColor(true);
            return;
        }

        if(msg.Length <=0)
        {
            ChangeBtnColor(true);
            return;
        }

        int iret = 0;
        //数字でないか4桁未満の時はNG表示
        if (!int.TryParse(msg, out iret) || msg.Length < 4)
        {
            ChangeBtnColor(false);
        }
        else
        {
            ChangeBtnColor(true);
        }
    }

    private void ChangeBtnColor(bool enable)
    {
        // Does nothing before loading or after the asset is released.
        if (m_SettingUi == null) return;

        if (enable)
        {
            euiButton.SetSprite(m_SettingUi.transform, "Offset/Setting_Offset/Btn_Save", euiButton.eType.Yellow, true);
            euiButton.SetLabel(m_SettingUi.transform, "Offset/Setting_Offset/Btn_Save/Label", euiButton.eType.Yellow, true);
        }
        else
        {
            euiButton.SetSprite(m_SettingUi.transform, "Offset/Setting_Offset/Btn_Save", euiButton.eType.Gray, true);
            euiButton.SetLabel(m_SettingUi.transform, "Offset/Setting_Offset/Btn_Save/Label", euiButton.eType.Gray, true);
        }

    }

    //保存する数字を取得する関数
    //trans = 必要なパーティーの情報が入っているボタン, b = 募集(true)か対象(false)
    public int GetIndex(GameObject trans, bool b)
    {
        // Returns the button's index when it is 0–5 (b true) or 0–7 (b false), and 0 otherwise.
        // For example, index 6 returns 0 with b true and 6 with b false.
        multiSetting settingData;
        settingData = trans.GetComponent<multiSetting>();
        if (b)
        {
            for (int i = 0; i < 6; i++)
            {
                if (i == settingData.index)
                {
                    return i;
                }
            }
        }
        else
        {
            for (int i = 0; i < 8; i++)
            {
                if (i == settingData.index)
                {
                    return i;
                }
            }
        }
        return 0;
    }
    public void Open(System.Action onEndAction)
    {
        OnEndAction = onEndAction;
        Disp();
    }

    void OnTouchSelect(GameObject obj)
    {
        // If no scene comes back, the touch does nothing.
        euiMultiSelectList scene = SingletonMonoBehaviour<nguiMng>.instance.AddMissingScene<euiMultiSelectList>(-1);
        if (scene != null)
        {
            scene.m_parent = this;
            // Ten above this screen's renderQueue, and the list panel adds one more.
            scene.renderQueue = renderQueue + 10;
            //ボタンの名前を取得
            var label = uiUtil.FindComponent<EarthUILabel>(obj.transform, "Label");
            scene.m_buttanLabel = SingletonMonoBehaviour<msgMng>.instance.GetMsg(label.text);
            if (m_recruitingButton == obj)
            {
                scene.m_listFlag = true;
                // The list starts on this button's current index, so closing it with its back
                // button hands the same index back through UpdateLable.
                scene.m_ListIndex = obj.GetComponent<multiSetting>().index;
            }
            else
            {
                scene.m_listFlag = false;
                scene.m_ListIndex = obj.GetComponent<multiSetting>().index;
            }
            scene.StartScene();
            // The lambda reads the scene's fields only when OnEndAction fires, so it receives the
            // user's final choice rather than the values set here.
            scene.Open(() => UpdateLable(scene.m_buttanLabel, scene.m_ListIndex, scene.m_listFlag));
        }
    }

    //ボタンの名前を変更
    void UpdateLable(string str, int index, bool b)
    {
        // b comes from m_listFlag: true updates the recruiting button and false updates the target
        // button.
        if (b)
        {
            uiUtil.SetLabelMsg(m_recruitingButton.transform, "Label", str);
            m_recruitingButton.GetComponent<multiSetting>().index = index;
        }
        else
        {
            uiUtil.SetLabelMsg(m_targetButton.transform, "Label", str);
            m_targetButton.GetComponent<multiSetting>().index = index;
        }
    }

    void OnTouchSave(GameObject obj)
    {
        //キーボードで入力したキーワードを保存
        string Keyword = m_keyboard.GetValue();
        // A null or empty keyword skips the check and is saved as it is. A non-empty one must have
        // at least 4 characters and parse as an int, so "12a4" shows the error dialog and nothing
        // is saved.
        if (Keyword != null && Keyword.Length>0)
        {
            int iret = 0;
            //数字でないか4桁未満の時は保存しない
            if (Keyword.Length < 4 || !int.TryParse(Keyword, out iret))
            {
                Earth.Dialog.Disp("SYS_MULTI_SETTING_PASS_NG", null);
                return;
            }
        }

        //フリックを無効にする
        euiButton.SetTouchEventEnable(m_SettingUi.transform, "Offset/Setting_Offset/Btn_Save", false, true);
        // Save and Back stop taking touches before the values are written and the scene ends.
        euiButton.SetTouchEventEnable(m_SettingUi.transform, "Offset/Setting_Offset/Btn_Back", false, true);

        SingletonMonoBehaviour<SessionMng>.instance.persistentData.partyKeyWord = Keyword;
        // The saved indices pass through GetIndex, so out-of-range values are stored as 0.
        SingletonMonoBehaviour<SessionMng>.instance.persistentData.partyRecruiting = GetIndex(m_recruitingButton, true);
        SingletonMonoBehaviour<SessionMng>.instance.persistentData.partyTarget = GetIndex(m_targetButton, false);
        SingletonMonoBehaviour<SessionMng>.instance.persistentData.Save();

        //戻る
        EndScene();
    }

    /// <summary>
    /// Leaves without a prompt only when the keyword needs no saving and both indices equal the
    /// saved ones. The keyword needs no saving when the saved keyword is empty and the current one
    /// is empty or invalid, or when the two are equal. For example, saved "1234", current "1234"
    /// and recruiting changed from 0 to 2 shows the dialog.
    /// </summary>
    void OnTouchBack(GameObject obj)
    {
        //基本設定データ変更チェック
        bool noSave = false;
        int iret = 0;

        //初期化時キーボード文字ブランク かつ 現在のキーボード文字ブランク → チェック不要(保存の必要無し)
        if (string.IsNullOrEmpty(SingletonMonoBehaviour<SessionMng>.instance.persistentData.partyKeyWord))
        {
            if (string.IsNullOrEmpty(m_keyboard.GetValue()))
            {
                // With no saved keyword, an empty or invalid entry would not be stored by Save
                // either, so it counts as unchanged.
                noSave = true;
            }
            //数字でないか、4文字未満
            else if (m_keyboard.GetValue().Length < 4 || !int.TryParse(m_keyboard.GetValue(), out iret))
            {
                noSave = true;
            }
        }
        //初期化時キーボード文字と現在のキーボード文字が同じ→チェック不要
        else if (SingletonMonoBehaviour<SessionMng>.instance.persistentData.partyKeyWord == m_keyboard.GetValue())
        {
            noSave = true;
        }

        //初期化時設定と現在設定が同じ かつ キーボードで文字が入力していない →　終了

        if (noSave && 
            (SingletonMonoBehaviour<SessionMng>.instance.persistentData.partyRecruiting== GetIndex(m_recruitingButton, true)) &&
            (SingletonMonoBehaviour<SessionMng>.instance.persistentData.partyTarget == GetIndex(m_targetButton, false)) )
        {
            //フリックを無効にする
            euiButton.SetTouchEventEnable(m_SettingUi.transform, "Offset/Setting_Offset/Btn_Save", false, true);
            euiButton.SetTouchEventEnable(m_SettingUi.transform, "Offset/Setting_Offset/Btn_Back", false, true);

            EndScene();
        }
        else
        {
            //保存してない設定（キー・募集・対象）が1つでもあれば、確認ダイアログ表示
            Earth.Dialog.Disp("SYS_MULTI_SETTING_NOT_SAVE", "SYS_YES", "SYS_NO", (yes) =>
            {
                // Only "yes" ends the scene, and it does so without saving. "No" keeps the screen
                // open with the edits intact.
                if (yes)//戻るを選択
                {
                    //フリックを無効にする
                    euiButton.SetTouchEventEnable(m_SettingUi.transform, "Offset/Setting_Offset/Btn_Save", false, true);
                    euiButton.SetTouchEventEnable(m_SettingUi.transform, "Offset/Setting_Offset/Btn_Back", false, true);

                    EndScene();
                }
            });
        }
    }
}
