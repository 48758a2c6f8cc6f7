/*
 * Shows an agree/disagree prompt for the terms, built from Title_UI_2, and reports the choice to
 * the caller as an int. SceneMain keeps the Seq002 prompt panel and the Seq003 rule panel, wires
 * four buttons, hides Seq003 and shows itself. The Rule and Back buttons swap which panel is
 * active without leaving the scene. Agree or Dissent stores a code and hides the scene, the end of
 * the 'close' animation ends it, and FinalizeScene passes the code to OnCloseUIAction.
 */
using System;
using UnityEngine;
using System.Collections;


//---------------------------------
//規約への同意
//---------------------------------
public class euiTitlePolicy : euiScene
{
	// ------------------------------------------------------------------------
	// parameter
	// ------------------------------------------------------------------------
	public const int CloseAgree = 1;
	/// <summary>
	/// Codes sent to OnCloseUIAction. closeActionInt stays 0, which matches neither code, until a
	/// button sets it.
	/// </summary>
	public const int CloseDontAgree = 2;

	public Action<int> OnCloseUIAction;
	

    // ------------------------------------------------------------------------
    // field
    // ------------------------------------------------------------------------
    private int              closeActionInt;
    private nguiObject       policyUI;
    private Transform        policyUITrans;
    private readonly string[] PolicySeqUINames = new string[] {
        "Seq002", "Seq003",
    };
	
	
	// ------------------------------------------------------------------------
	// Scene
	// ------------------------------------------------------------------------
	protected override IEnumerator SceneMain()
	{
		// An already initialized scene skips setup, so the asset is not instantiated twice.
		if(isInit) {
			yield break;
		}
		
		// m_transform は初期化済みなので、scaleだけ変更するだけでOK
		m_transform.localScale = Vector3.one * euiLayoutBase.screenScale;

		// ロード待ち
		policyUI = LoadObject("Title_UI_2");
		if(policyUI.isLoaded == false) {
			yield return WaitLoadObject(policyUI);
		}

        // エラーになってしまっていました
        if (policyUI.isError) {
            // A failed load ends the scene before anything is instantiated.
            EndScene();
            yield break;
        }

        //-----------------------------
        // AssetBundleのロードから解放までを制御
        //-----------------------------

        // インスタンス化
        policyUITrans = policyUI.Instantiate(m_transform).transform;

        // 親のトランスフォーム
        Transform offsetRoot = policyUITrans.FindChild("Offset");

        //-------  不必要なSEQを非表示、
        foreach (Transform offset in offsetRoot) {
            if (null == offset) { continue; }

            // Both Seq002 and Seq003 are kept and activated here; every other child of Offset is
            // destroyed.
            bool isContinue = false;
            for (int i = 0; i < PolicySeqUINames.Length; ++i) {
                if (offset.name == PolicySeqUINames[i]) {
                    isContinue = true;
                    uiUtil.SetActive(offset, true);

                    break;
                }
            }

            if (isContinue) { continue; }

            uiUtil.Destroy(offset);
        }

        uiUtil.InitAnim(policyUITrans, "idle_out", new string[] {
            "open", "close"
        });

        // アニメーションが終わったタイミングで、実行される
        uiUtil.RegisterAnimCallBack(policyUITrans, OnPolicyUIAnimEndAction);



        // ボタンイベント
        euiButton.AddTouchEvent(policyUITrans, "Offset/Seq002/Btn_Agree", OnTapAgree);
        euiButton.AddTouchEvent(policyUITrans, "Offset/Seq002/Btn_Dissent", OnTapDissent);
        euiButton.AddTouchEvent(policyUITrans, "Offset/Seq002/Btn_Rule", OnTapRule);
        euiButton.AddTouchEvent(policyUITrans, "Offset/Seq003/Btn_Back", OnTapBack);

        // The loop above activated Seq003, so it is switched off here to make the scene open on
        // the prompt panel.
        uiUtil.SetActive(policyUITrans, "Offset/Seq003", false);

        // 非表示にしておく
        uiUtil.SetActive(policyUITrans, false);

        // Forced to false after hiding, so the following Disp is seen as a change and plays
        // 'open'.
        m_visible = false;		// 表示状態であるか
		isInit = true;			// 初期化完了をマーク

		// 自分を表示するか
		Disp();
	}

	protected override void SetVisible(bool visible)
	{
		if(m_visible == visible)
			return;		// 表示状態が変わっていなければ何もしない
		m_visible = visible;

		// アニメーションを再生
		uiUtil.PlayAnim(policyUITrans, visible ? "open" : "close");

		// 非表示に直ったら、操作できないように
		if(visible == false) {
			// Colliders are disabled while the scene closes, so a second choice cannot be tapped.
			uiUtil.SetColliderEnabled(m_transform, false);
		}
	}


	protected override void FinalizeScene() {
		// 終了時に実行
		if (OnCloseUIAction != null) {
			// Receives the last stored code, and the asset is unloaded afterwards.
			OnCloseUIAction(closeActionInt);
		}

        // ( ロードしたものを破棄 )
        UnloadObject(ref policyUI);
	}


	// ------------------------------------------------------------------------
	// Button
	// ------------------------------------------------------------------------

	void OnTapAgree(GameObject sender) {
		closeActionInt = CloseAgree;
        DispOff();
    }
	void OnTapDissent(GameObject sender) {
		closeActionInt = CloseDontAgree;
        DispOff();
    }

    void OnTapRule(GameObject sender) {
		// 規約画面を表示
		uiUtil.SetActive(policyUITrans, "Offset/Seq002", false);
		uiUtil.SetActive(policyUITrans, "Offset/Seq003", true);
    }
    void OnTapBack(GameObject sender) {
		// 説明画面へ戻る
		uiUtil.SetActive(policyUITrans, "Offset/Seq003", false);
		uiUtil.SetActive(policyUITrans, "Offset/Seq002", true);
    }

    // ------------------------------------------------------------------------
    // Callback
    // ------------------------------------------------------------------------
    void OnPolicyUIAnimEndAction(GameObject sender, string tag)
	{
		// Only the end of the 'close' animation ends the scene.
		if(tag == "close") {
			EndScene();
		}
	}
}
