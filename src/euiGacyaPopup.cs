/*
 * Shows a yes/no dialog before a gacha draw, filling its message from ItemId, Num and the item's
 * unit. Those properties are read only in Init, so they must be set before loading finishes.
 * Showing fades the screen and plays "open", and hiding closes the dialog and fades back in.
 * Either button reports the choice through OnGacyaEndAction and then ends the scene.
 */
using UnityEngine;
using System.Collections;
using System;

/// <summary>
/// ガチャシーン:確認ダイアログ.
/// </summary>
public class euiGacyaPopup : euiScene
{
	private nguiObject m_PopupUi;
	private Transform mTrans;
	/// <summary>
	/// Receives true for Yes and false for No, before EndScene runs.
	/// </summary>
	public Action<bool> OnGacyaEndAction;

	private IEnumerator m_DispWaitCor;

	public Transform cachedTransform{ get {return mTrans;} }

	/// <summary>
	/// Read only in Init; later changes do not update the dialog text.
	/// </summary>
	public string ItemId{get; set;}
	public int Num{get; set;}

	//----------------------

	//シーン終了
	protected override void FinalizeScene()
	{
		Unload();
	}

	//シーンメイン
	protected override IEnumerator SceneMain()
	{
		{
			m_transform.localScale = new Vector3
				(
					uiUtil.screenScale,
					uiUtil.screenScale,
					uiUtil.screenScale
			        );
		}
		
		isInit = false;

		Load();

		if (!m_PopupUi.isLoaded)
		{
			yield return WaitLoadObject(m_PopupUi);
		}
		
		if (m_PopupUi.isError)
		{
			EndScene();
			yield break;
		}

		Init();

		isInit = true;
	}

	//表示切替
	protected override void SetVisible(bool visible)
	{
		if (m_visible == visible) return;
		
		m_visible = visible;
		

		if(visible)
		{
			this.ChangeLoadPriority(m_PopupUi);//ロードの優先順を戻す

			if (m_DispWaitCor == null)
			{
				m_DispWaitCor = DispWait();
				CoroutineMng.Start(m_DispWaitCor);
			}
		}
		else
		{
			if(m_DispWaitCor != null)
			{
				CoroutineMng.Stop(m_DispWaitCor);
				m_DispWaitCor = null;
			}
			DispOffWait();
		}
	}

	private IEnumerator DispWait()
	{
		// The fade begins at once, even while the dialog is still loading.
		nguiMng.instance.FadeOut(this, 1.0f, 0.375f);
		
		while(!isInit)
		{
			yield return null;
		}

		uiUtil.PlayAnim(mTrans, "open");
		m_DispWaitCor = null;
	}

	private void DispOffWait()
	{
		uiUtil.PlayAnim(mTrans, "close");
		uiUtil.SetActive(mTrans, false);
		
		// Undoes the fade started in DispWait.
		nguiMng.instance.FadeIn(this, 0.375f);
	}

	/// <summary>
	/// 表示判定.
	/// </summary>
	public override bool IsActive()
	{
		return uiUtil.IsActive(m_PopupUi);
	}
	
	//ロード
	private void Load()
	{
		if(m_PopupUi == null)
		{
			m_PopupUi = LoadObject("Shop_Chest_Dialog");
		}
	}

	//アンロード
	//シーンの終了時に呼ばれる
	private void Unload()
	{
		DestroyObject (ref m_PopupUi);
	}

	//初期化
	private void Init()
	{
		m_PopupUi.Instantiate(base.gameObject);
		Transform ub = mTrans = m_PopupUi.transform;

		uiUtil.SetActive(ub, false);
		ub.localPosition = new Vector3(0, 0);
		uiUtil.InitAnim(ub, new string[]{"idle_out", "open", "close"});

		euiButton.AddTouchEvent(ub, "Offset/backButton", OnTouchNo);
		euiButton.AddTouchEvent(ub, "Offset/nextButton", OnTouchYes);

		// The values are inserted before SYS_GACYA_CONFIRM is set so that the confirmation text
		// uses them.
		msgMng.instance.InsertMsg("item", ItemId);
		msgMng.instance.InsertMsg("num", Num);
		msgMng.instance.InsertMsg("unit", Earth.Item.GetUnitMsgID(ItemId));
		uiUtil.SetLabelMsg(ub, "Offset/Label", "SYS_GACYA_CONFIRM");
		uiUtil.SetLabelMsg(ub, "Offset/backButton/backLabel", "SYS_NO");
		uiUtil.SetLabelMsg(ub, "Offset/nextButton/nextLabel", "SYS_YES");
		uiUtil.SetLabelMsg(ub, "Offset/Popup_Window/Img_Title/label_Title", "SYS_CONFIRM");
	}

	private void OnTouchNo(GameObject obj)
	{
		// The callback runs before the scene is ended.
		if(OnGacyaEndAction != null) OnGacyaEndAction(false);
		EndScene();
	}
	
	private void OnTouchYes(GameObject obj)
	{
		if(OnGacyaEndAction != null) OnGacyaEndAction(true);
		EndScene();
	}
}
