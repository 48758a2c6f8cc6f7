/*
 * Shows the login-failure popup from Title_UI_2 with two choices and passes the chosen one to the
 * caller as an int. LoginFailed.Open creates and starts the scene only when none exists. SceneMain
 * keeps only the Seq009 panel, wires its two buttons and shows the popup. Each button stores its
 * code in closeActionInt and hides the popup; the end of the 'close' animation ends the scene, and
 * FinalizeScene hands the code to the callback, which the caller can test with
 * CloseActionIsFromBegin and CloseActionIsContinue.
 */
using System;
using UnityEngine;
using System.Collections;

namespace Earth.TitleUI {
	public static class LoginFailed
	{
		// ------------------------------------------------------------------------
		// SystemUtil
		// ------------------------------------------------------------------------
		public static euiTitleLoginFailed Open(Action<int> onCloseAction) {
			// An existing popup is returned as it is, and the callback passed to a later Open is
			// ignored.
			euiTitleLoginFailed scene = nguiMng.instance.GetScene<euiTitleLoginFailed>();
            if (scene == null) {
				scene = nguiMng.instance.AddScene<euiTitleLoginFailed>();

                scene.OnCloseUIAction = onCloseAction;
				scene.StartScene();
			}
			return scene;
		}

		public static bool IsDisp() {
			euiTitleLoginFailed scene = null;
			// Returns false without asking the manager for the scene when nguiMng.IsInstance
			// reports no instance.
			if (nguiMng.IsInstance()) {
				scene = nguiMng.instance.GetScene<euiTitleLoginFailed>();
			}
			return (scene != null) ? scene.IsActive() : false;
		}


		public static bool CloseActionIsFromBegin(int actionInt)
		{
			// closeActionInt starts at 0, so a code delivered before any button was tapped makes
			// both of these tests false.
			return (actionInt == euiTitleLoginFailed.CloseActionFromBegin);
		}

		public static bool CloseActionIsContinue(int actionInt)
		{
			return (actionInt == euiTitleLoginFailed.CloseActionContinue);
		}
	}
}

//---------------------------------
//ログイン失敗
//---------------------------------
public class euiTitleLoginFailed : euiScene
{

    // ------------------------------------------------------------------------
    // parameter
    // ------------------------------------------------------------------------

    public const int CloseActionFromBegin = 1;
    /// <summary>
    /// Non-zero codes passed to OnCloseUIAction, distinct from closeActionInt's default value of 0.
    /// </summary>
    public const int CloseActionContinue = 2;

    public Action<int> OnCloseUIAction;


    // ------------------------------------------------------------------------
    // field
    // ------------------------------------------------------------------------
    private nguiObject       titleUI;
    private Transform        titleUITrans;
    private int              closeActionInt;
    private readonly string[] UseSeqUINames = new string[] {
        "Seq009",
    };


    // ------------------------------------------------------------------------
    // Scene
    // ------------------------------------------------------------------------
    protected override IEnumerator SceneMain() {
        // Skips setup when the scene is already initialized, so the asset is never instantiated
        // twice.
        if (isInit) {
            yield break;
        }

        // m_transform は初期化済みなので、scaleだけ変更するだけでOK
        m_transform.localScale = Vector3.one * euiLayoutBase.screenScale;

        // ロード待ち
        titleUI = LoadObject("Title_UI_2");
        if (titleUI.isLoaded == false) {
            yield return WaitLoadObject(titleUI);
        }

        // エラーになってしまっていました
        if (titleUI.isError) {
            // A failed load ends the scene before any button is wired, leaving closeActionInt at
            // 0.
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

            // Only children listed in UseSeqUINames (Seq009) are kept and activated; all other
            // children of Offset are destroyed.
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

        uiUtil.InitAnim(titleUITrans, "idle_out", new string[] {
            "open", "close",
        });

        // アニメーションが終わったタイミングで、実行される
        uiUtil.RegisterAnimCallBack(titleUITrans, OnTitleUIAnimEndAction);


        // ボタンイベント
        euiButton.AddTouchEvent(titleUITrans, "Offset/Seq009/Btn_Start", this.OnTapFromBegin);
        // The two handlers differ only in the code they record before calling DispOff. No back
        // button is registered for this popup.
        euiButton.AddTouchEvent(titleUITrans, "Offset/Seq009/Btn_continu", this.OnTapContinue);


        // 非表示にしておく
        uiUtil.SetActive(titleUITrans, false);

        // Forced to false after hiding, so the next Disp counts as a change and SetVisible plays
        // 'open'.
        m_visible = false;        // 表示状態であるか
        isInit = true;            // 初期化完了をマーク

        // 自分を表示するか
        Disp();
    }

    protected override void SetVisible(bool visible) {
        if (m_visible == visible)
            return; // 表示状態が変わっていなければ何もしない
        m_visible = visible;

        // アニメーションを再生
        uiUtil.PlayAnim(titleUITrans, visible ? "open" : "close");

        // 非表示に直ったら、操作できないように
        if (visible == false) {
            // Colliders go off as soon as hiding starts, so no further tap can reach a button and
            // change closeActionInt while the popup closes.
            uiUtil.SetColliderEnabled(m_transform, false);
        }
    }


    protected override void FinalizeScene() {
        // 終了時に実行
        if (OnCloseUIAction != null) {
            // The callback receives whichever code was set last, and the asset is unloaded after
            // it.
            OnCloseUIAction(closeActionInt);
        }

        // ( ロードしたものを破棄 )
        UnloadObject(ref titleUI);
    }


    // ------------------------------------------------------------------------
    // Button
    // ------------------------------------------------------------------------

    void OnTapFromBegin(GameObject sender) {
        closeActionInt = CloseActionFromBegin;
        DispOff();
    }
    void OnTapContinue(GameObject sender) {
        closeActionInt = CloseActionContinue;
        DispOff();
    }

    // ------------------------------------------------------------------------
    // Callback
    // ------------------------------------------------------------------------
    void OnTitleUIAnimEndAction(GameObject sender, string tag) {
        // Only the end of the 'close' animation ends the scene.
        if (tag == "close") {
            EndScene();
        }
    }
}
