/*
 * Shows a popup that holds either a plain text message or a found user's details with a friend
 * request button. SceneMain loads the prefab, instantiates it hidden, wires the close button and
 * sets isInit only when loading succeeds. SetVisible starts DispWait when the popup is shown, and
 * DispWait waits for isInit before it calls UpdateInfo and plays "open". Hiding the popup stops
 * that wait, plays "close" and fades back. UpdateInfo is the only place that reads PopupType,
 * TextInfo and UserInfo, so they must be set before it runs.
 */
using UnityEngine;
using System;
using System.Collections;

/// <summary>
/// フレンド画面のポップアップ。StartSceneで読み込みを始め、内容(PopupType/TextInfo/UserInfo)を
/// セットしてからDispで表示する。MSG:テキストのみ、USER:検索でヒットしたユーザーの詳細と申請ボタン。
/// </summary>
public class euiFriendPopup : euiScene
{
    public enum eType : int {
        MSG,        // メッセージ
        USER,       // ユーザー詳細（フレンド申請）
    }

    private nguiObject m_PopupUi;
    private Transform mTrans;
    private IEnumerator m_DispWaitCor;

    /// <summary>
    /// Stored as an int and compared with (int)eType.USER, so every other value gets the message
    /// layout.
    /// </summary>
    public int PopupType = (int)eType.MSG;
    public string TextInfo;
    public commMember UserInfo;

    protected override void FinalizeScene()
    {
        if (UserInfo != null) {
            UserInfo.UnloadFaceImage();
        }
        DestroyObject(ref m_PopupUi);
        mTrans = null;
    }

    protected override IEnumerator SceneMain()
    {
        m_transform.localScale = new Vector3(uiUtil.screenScale, uiUtil.screenScale, uiUtil.screenScale);

        // If loading fails, EndScene runs and isInit stays false, so DispWait never shows the
        // popup.
        isInit = false;
        if (m_PopupUi == null) m_PopupUi = LoadObject("Friend_Popup_UI");

        if (!m_PopupUi.isLoaded) yield return WaitLoadObject(m_PopupUi);
        if (m_PopupUi.isError) {
            EndScene();
            yield break;
        }

        m_PopupUi.Instantiate(gameObject);
        mTrans = m_PopupUi.transform;
        uiUtil.SetActive(mTrans, false);
        uiUtil.InitAnim(mTrans, "idle_out", "open", "close");

        euiButton.AddTouchEvent(mTrans, "Offset/Popup/Button_Break", OnTouchClose);
        euiButton.SetBackButton(mTrans, "Offset/Popup/Button_Break");

        isInit = true;
    }

    protected override void SetVisible(bool visible)
    {
        if (m_visible == visible) return;

        m_visible = visible;
        if (visible) {
            ChangeLoadPriority(m_PopupUi);
            nguiMng.instance.FadeOut(this, 1f, 0.375f);
            // Allows one pending DispWait at a time. DispWait clears the field when it finishes,
            // so a later show starts a new one.
            if (m_DispWaitCor == null) {
                m_DispWaitCor = DispWait();
                CoroutineMng.Start(m_DispWaitCor);
            }
        }
        else {
            if (m_DispWaitCor != null) {
                CoroutineMng.Stop(m_DispWaitCor);
                m_DispWaitCor = null;
            }
            // mTrans is still null if the popup is hidden before loading finishes, so the close
            // step is skipped.
            if (mTrans != null) {
                uiUtil.PlayAnim(mTrans, "close");
                uiUtil.SetActive(mTrans, false);
            }
            nguiMng.instance.FadeIn(this, 0.375f);
        }
    }

    private IEnumerator DispWait()
    {
        while (!isInit) yield return null;

        UpdateInfo();
        uiUtil.SetActive(mTrans, true);
        uiUtil.PlayAnim(mTrans, "open");
        m_DispWaitCor = null;
    }

    public override bool IsActive()
    {
        return uiUtil.IsActive(m_PopupUi);
    }

    // 内容を表示に反映
    private void UpdateInfo()
    {
        // USER with a null UserInfo falls back to the message layout.
        bool isUser = (PopupType == (int)eType.USER) && (UserInfo != null);

        uiUtil.SetActive(mTrans, "Offset/Popup/Msg_Label", !isUser);
        uiUtil.SetActive(mTrans, "Offset/Popup/User_Set", isUser);
        uiUtil.SetActive(mTrans, "Offset/Popup/Btn_Request", isUser);

        if (!isUser) {
            uiUtil.SetLabelText(mTrans, "Offset/Popup/Msg_Label", TextInfo != null ? TextInfo : string.Empty);
            return;
        }

        Transform trans = mTrans.FindChild("Offset/Popup/User_Set");
        if (trans != null) {
            UserInfo.UpdateFaceImage();
            if (UserInfo.faceImage != null) {
                uiUtil.SetSprite(trans, "Chara_Set/Chara_Img", UserInfo.faceImage, true);
            }
            uiUtil.SetLabelText(trans, "Name_Label", UserInfo.name);
            // The level comes from the class and exp. If no entry is found, the label shows 1.
            entityLevel ent = SingletonMonoBehaviour<dbLevel>.instance.GetLevel((eCLASS)UserInfo.classId, UserInfo.exp);
            uiUtil.SetLabelText(trans, "Level_Label", ((ent != null) ? ent.level : 1).ToString());
            Earth.Class.SetName(trans, "job_Label", (eCLASS)UserInfo.classId);
            uiUtil.SetLabelText(trans, "ID_Label", UserInfo.userCode);
        }

        // フレンド申請（euiFriendが申請してポップアップを閉じる）
        uiUtil.SetLabelMsg(mTrans, "Offset/Popup/Btn_Request/Label", "SYS_FRIEND_REQUEST");
        euiButton.Set(mTrans, "Offset/Popup/Btn_Request", euiButton.eType.Yellow, true);
        // The request button uses the euiFriend scene's handler. If that scene is not open, no
        // handler is added.
        euiFriend friend = nguiMng.instance.GetScene<euiFriend>();
        if (friend != null) {
            euiButton.AddTouchEvent(mTrans, "Offset/Popup/Btn_Request", friend.OnTouchRequest);
        }
    }

    private void OnTouchClose(GameObject obj)
    {
        EndScene();
    }
}
