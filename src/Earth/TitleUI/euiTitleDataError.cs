/*
 * Shows a one-button error popup built from the shared Title_UI_2 asset and tells the caller when
 * it has closed. DataError.Open creates and starts the scene only when none exists. SceneMain
 * loads and instantiates the asset, keeps just the Seq007 panel, wires the back button and message
 * label, then shows itself. Tapping the button hides the popup, the end of the 'close' animation
 * ends the scene, and the FinalizeScene override runs the stored callback before unloading the
 * asset.
 */
using System;
using UnityEngine;
using System.Collections;

namespace Earth.TitleUI {
    public static class DataError {
        // ------------------------------------------------------------------------
        // SystemUtil
        // ------------------------------------------------------------------------
        public static euiTitleDataError Open(Action onCloseAction) {
            // Passes a null message id, which SceneMain later replaces with the default
            // SYS_TITLE_DATA_ERR text.
            return Open(null, onCloseAction);
        }

        //	引数で渡されたメッセージをポップアップ表示する
        public static euiTitleDataError Open(string contetnMsgId, Action onCloseAction) {
            // If a popup already exists it is returned unchanged, so a second Open neither
            // restarts it nor replaces its message id or callback.
            euiTitleDataError scene = nguiMng.instance.GetScene<euiTitleDataError>();
            if (scene == null) {
                scene = nguiMng.instance.AddScene<euiTitleDataError>();
                // Both values must be set before StartScene, because SceneMain reads the message
                // id when filling the label and FinalizeScene reads the callback.
                scene.contentMsgId    = contetnMsgId;
                scene.OnCloseUIAction = onCloseAction;

                scene.StartScene();
            }
            return scene;
        }

        public static bool IsDisp() {
            euiTitleDataError scene = null;
            // The manager is asked for the scene only when nguiMng.IsInstance reports one;
            // otherwise the answer is false.
            if(nguiMng.IsInstance()) {
                scene = nguiMng.instance.GetScene<euiTitleDataError>();
            }
            return (scene != null) ? scene.IsActive() : false;
        }
    }
}

public class euiTitleDataError : euiScene {
    // ------------------------------------------------------------------------
    // parameter
    // ------------------------------------------------------------------------
    public string contentMsgId;
    public Action OnCloseUIAction;

    // ------------------------------------------------------------------------
    // field
    // ------------------------------------------------------------------------
    private nguiObject       titleUI;
    private Transform        titleUITrans;
    private readonly string[] UseSeqUINames = new string[] {
        "Seq007",
    };

    // ------------------------------------------------------------------------
    // Scene
    // ------------------------------------------------------------------------
    protected override IEnumerator SceneMain() {
        // A scene that is already built skips all setup, so running SceneMain again cannot
        // instantiate the asset a second time.
        if(isInit) {
            yield break;
        }

        // m_transform は初期化済みなので、scaleだけ変更するだけでOK
        m_transform.localScale = Vector3.one * euiLayoutBase.screenScale;

        // ロード待ち
        titleUI = LoadObject("Title_UI_2");
        if(titleUI.isLoaded == false) {
            yield return WaitLoadObject(titleUI);
        }

        // エラーになってしまっていました
        if(titleUI.isError) {
            // On a failed load the scene ends at once, without building any UI or wiring the
            // button.
            EndScene();
            yield break;
        }

        //-----------------------------
        // AssetBundleのロードから解放までを制御
        //-----------------------------

        // インスタンス化
        titleUITrans = titleUI.Instantiate(m_transform).transform;

        // 親のトランスフォーム
        Transform offsetRoot = titleUITrans.FindChild("Offset");

        //-------  不必要なSEQを非表示、
        foreach (Transform offset in offsetRoot) {
            if (null == offset) { continue; }

            // Children named in UseSeqUINames are activated and kept, and every other child of
            // Offset is destroyed, which leaves only the Seq007 panel.
            bool isContinue = false;
            for (int i = 0; i < UseSeqUINames.Length; ++i) {
                if (offset.name == UseSeqUINames[i]) {
                    isContinue = true;
                    uiUtil.SetActive(offset, true);

                    break;
                }
            }

            if (isContinue) { continue; }

            uiUtil.Destroy(offset);
        }

        // Registers the 'open' and 'close' animations. OnTitleUIAnimEndAction relies on the
        // 'close' tag to end the scene.
        uiUtil.InitAnim(titleUITrans, "idle_out", new string[] {
            "open", "close"
        });

        // アニメーションが終わったタイミングで、実行される
        uiUtil.RegisterAnimCallBack(titleUITrans, OnTitleUIAnimEndAction);

        // ボタンイベント
        euiButton.AddTouchEvent(titleUITrans, "Offset/Seq007/Btn_Titleback", OnTapTitleBack);
        // 戻るボタン
        euiButton.SetBackButton(titleUITrans, "Offset/Seq007/Btn_Titleback");

        // Win_Attention/Label   SYS_TITLE_DATA_ERR
        if (string.IsNullOrEmpty(contentMsgId)) {
            contentMsgId = "SYS_TITLE_DATA_ERR";
        }
        // The label always gets a message id: either the caller's own or the default set just
        // above.
        uiUtil.SetLabelMsg(titleUITrans, "Offset/Seq007/Win_Attention/Label", contentMsgId);

        // 非表示にしておく
        uiUtil.SetActive(titleUITrans, false);

        // m_visible is forced to false after the object is hidden, so the following Disp counts as
        // a real change and SetVisible does not return early.
        m_visible = false;        // 表示状態であるか
        isInit = true;            // 初期化完了をマーク

        // 自分を表示するか
        Disp();
    }

    protected override void SetVisible(bool visible) {
        if(m_visible == visible) return;		// 表示状態が変わっていなければ何もしない
        m_visible = visible;

        // アニメーションを再生
        uiUtil.PlayAnim(titleUITrans, visible ? "open" : "close");

        if(visible) {
            // Showing calls the manager's FadeOut for this scene and hiding calls FadeIn, so each
            // visibility change is paired with one fade call.
            SingletonMonoBehaviour<nguiMng>.instance.FadeOut(this, 0.5f, 0.375f);
        }
        else {
            SingletonMonoBehaviour<nguiMng>.instance.FadeIn(this, 0.375f);
        }

        // 非表示に直ったら、操作できないように
        if(visible == false) {
            // Colliders are switched off as soon as hiding starts, so the button cannot be tapped
            // again while the 'close' animation plays.
            uiUtil.SetColliderEnabled(m_transform, false);
        }
    }


    protected override void FinalizeScene() {
        // 終了時に実行
        if (OnCloseUIAction != null) {
            // The caller's callback runs first, and only then is the loaded asset released through
            // UnloadObject.
            OnCloseUIAction();
        }

        // ( ロードしたものを破棄 )
        UnloadObject(ref titleUI);
    }

    // ------------------------------------------------------------------------
    // Button
    // ------------------------------------------------------------------------
    void OnTapTitleBack(GameObject sender) {
        DispOff();
    }

    // ------------------------------------------------------------------------
    // Callback
    // ------------------------------------------------------------------------
    void OnTitleUIAnimEndAction(GameObject sender, string tag) {
        // Only the end of the 'close' animation ends the scene; the end of 'open' does nothing.
        if (tag == "close") {
            EndScene();
        }
    }
}
