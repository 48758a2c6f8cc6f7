/*
 * Shows a two-page dialog inside the euiGemShop parent for raising the equipment and skill
 * category caps at a cost of COST_EXPAND ITMG0002 items. SceneMain waits for the parent's init and
 * then borrows the parent's shared title and expand windows. Every open or close goes through
 * StartVisible, whose single coroutine waits for the parent to start loading and for this scene's
 * init, then calls Open or Close depending on m_visible. Page 1 shows the held count, the cost and
 * the caps before and after, and OK requests the upgrade. Page 2 shows the new caps and can loop
 * back to page 1.
 */
using UnityEngine;
using System.Collections;

public class euiGemShopExpand : euiScene 
{
	private const float TITLE_Y = 282f;
	// Title
	private const float TITLE_Y2 = 282f;
	// Title
	private const string white = "[-]";
	/// <summary>
	/// NGUI color markup: a hex tag colors the text after it and [-] ends the latest color. So the
	/// constant named white restores the label's own color rather than forcing white.
	/// </summary>
	private const string red = "[FF0000]";
	private const string green = "[00e000]";

	/// <summary>
	/// 閉じ際のコールバック
	/// </summary>
	public System.Action m_closeCB = null;

	public euiGemShop m_parent = null;
	public bool isLoadStart = false;
	
	#region var
	
	private euiGemShop.TITLE m_title = null;
	private euiGemShop.WIN m_win = null;
	private euiGemShop.WIN m_win2 = null;

	/// <summary>
	/// Holds the pending WaitVisible coroutine. While it is non-null, StartVisible drops new
	/// requests, including their page number, and StopVisible must stop it.
	/// </summary>
	private IEnumerator m_WaitVisibleCor = null;
	#endregion

	#region Scene
	protected override void FinalizeScene()
	{
		StopVisible();
		Object.Destroy(gameObject);
	}
	
	/// <summary>
	/// Polls each frame until m_parent is assigned and the parent reports isInit, and only then
	/// copies its parts. This way WaitVisible cannot open before the parent's objects exist.
	/// </summary>
	protected override IEnumerator SceneMain()
	{
		isInit	= false;
		while(m_parent==null)
		{
			yield return new WaitForEndOfFrame();
		}		
		while(m_parent.isInit==false)
		{
			yield return new WaitForEndOfFrame();
		}
		Init();
		isInit	= true;
		yield break;
	}
	
	private void Init() 
	{
		renderQueue		= m_parent.renderQueue;
		m_transform.localScale	= Vector3.one*euiLayoutBase.screenScale;
		GetObjectParts();
	}

	/// <summary>
	/// These objects belong to the parent and are shared, so the title is reparented into whichever
	/// window is being opened.
	/// </summary>
	private void GetObjectParts()
	{
		m_title = m_parent.m_title;
		m_win	= m_parent.m_winExpand;
		m_win2	= m_parent.m_winExpand2;
	}

	/// <summary>
	/// Rebuilt on every page-1 open so the held count, cost and caps reflect current user data.
	/// Button 0 ends the whole parent shop and also acts as the back button.
	/// </summary>
	private void InitWin()
	{
		//タイトル
		uiUtil.SetParent(m_title.obj, m_win.offset);
		uiUtil.SetLabelMsg(m_title.label, "SYS_MENU_GSP_0002");
		m_title.obj.transform.localPosition = new Vector3(0f, TITLE_Y);

		//いいえ
		uiUtil.SetActive(m_win.btn[0].offset, true);
		euiButton.AddTouchEvent(m_win.btn[0].btn, OnTouchBack);
		euiButton.SetBackButton(m_win.btn[0].btn);
		uiUtil.SetLabelMsg(m_win.btn[0].label, "SYS_NO");
		
		//はい
		uiUtil.SetActive(m_win.btn[1].offset, true);
		euiButton.AddTouchEvent(m_win.btn[1].btn, OnTouchOk);
		uiUtil.SetLabelMsg(m_win.btn[1].label, "SYS_YES");

		int gem = 0;
		infoItem item = SingletonMonoBehaviour<dbUser>.instance.GetItem("ITMG0002");
		if(item != null)
		{
			gem = item.num;
		}
    
		//所持数
		uiUtil.SetLabelMsg(m_win.label[0], "SYS_MENU_GSP_0501");
		uiUtil.SetLabelMsg(m_win.label[1], "SYS_MENU_GSP_0502");
		m_win.label[1].text += ":";
		uiUtil.SetLabelText(m_win.label[2], "" + gem);
		uiUtil.SetLabelMsg(m_win.label[3], Earth.Item.GetUnitMsgID("ITMG0002"));
		//消費数
		uiUtil.SetLabelMsg(m_win.label[4], "SYS_MENU_GSP_0503");
		m_win.label[4].text += ":";
		uiUtil.SetLabelText(m_win.label[5], "" + m_parent.COST_EXPAND);
		uiUtil.SetLabelMsg(m_win.label[6], Earth.Item.GetUnitMsgID("ITMG0002"));

		//拡張前後の数値
		int setMax = 0;
		// The preview adds MAX_UP_EQUIP only while the equipment cap is still below MAX_EQUIP; at
		// or above it, the increase shown is 0.
		if(SingletonMonoBehaviour<dbUser>.instance.GetItemCategoryMax(eITEMCATEGORY.IT_EQUIP)<m_parent.MAX_EQUIP)
		{
			setMax = m_parent.MAX_UP_EQUIP;
		}
		// The green increase is inserted under the key plus just before the message that uses it
		// is set. The skill row reuses the same key, so each insert must stay directly before its
		// own SetLabelMsg.
		SingletonMonoBehaviour<msgMng>.instance.InsertMsg("plus", green+"+"+setMax);
		uiUtil.SetLabelMsg(m_win.label[7], "SYS_MENU_GSP_0504");
		int use = SingletonMonoBehaviour<dbUser>.instance.GetItemCategoryCnt(eITEMCATEGORY.IT_EQUIP);
		int max = SingletonMonoBehaviour<dbUser>.instance.GetItemCategoryMax(eITEMCATEGORY.IT_EQUIP);
		string msg = null;
		// Red marks a count above the cap. Worked example: use 95, max 100 and setMax 10 give
		// [-]95[-]/100 before and [-]95[-]/[00e000]110 after. With use 120 and max 100, both rows
		// start red, since 120 exceeds both 100 and 110.
		if(use > max)
		{
			msg = red+use+white+"/"+max;
		}
		else
		{
			msg = white+use+white+"/"+max;
		}
		uiUtil.SetLabelText(m_win.label[8], msg);
		if(use > max+setMax)
		{
			msg = red+use+white+"/"+green+(max+setMax);
		}
		else
		{
			msg = white+use+white+"/"+green+(max+setMax);
		}
		uiUtil.SetLabelText(m_win.label[9], msg);

		int setMax2 = 0;
		if(SingletonMonoBehaviour<dbUser>.instance.GetItemCategoryMax(eITEMCATEGORY.IT_SKILL)<m_parent.MAX_SKILL)
		{
			setMax2 = m_parent.MAX_UP_SKILL;
		}
		SingletonMonoBehaviour<msgMng>.instance.InsertMsg("plus", green+"+"+setMax2);
		uiUtil.SetLabelMsg(m_win.label[10], "SYS_MENU_GSP_0505");
		use = SingletonMonoBehaviour<dbUser>.instance.GetItemCategoryCnt(eITEMCATEGORY.IT_SKILL);
		max = SingletonMonoBehaviour<dbUser>.instance.GetItemCategoryMax(eITEMCATEGORY.IT_SKILL);
		string msg2 = null;
		if(use > max)
		{
			msg2 = red+use+white+"/"+max;
		}
		else
		{
			msg2 = white+use+white+"/"+max;
		}
		uiUtil.SetLabelText(m_win.label[11], msg2);
		if(use > max+setMax2)
		{
			msg2 = red+use+white+"/"+green+(max+setMax2);
		}
		else
		{
			msg2 = white+use+white+"/"+green+(max+setMax2);
		}
		uiUtil.SetLabelText(m_win.label[12], msg2);
	}

	private void InitWin2()
	{
		//タイトル
		uiUtil.SetParent(m_title.obj, m_win2.offset);
		uiUtil.SetLabelMsg(m_title.label, "SYS_MENU_GSP_0002");
		m_title.obj.transform.localPosition = new Vector3(0f, TITLE_Y2);
		
		//完了
		uiUtil.SetActive(m_win2.btn[0].offset, true);
		euiButton.AddTouchEvent(m_win2.btn[0].btn, OnTouchOk2);
		euiButton.SetBackButton(m_win2.btn[0].btn);
		uiUtil.SetLabelMsg(m_win2.btn[0].label, "SYS_BTN_FINISH");
		(m_win2.btn[0].spr as UIWidget).SetDimensions(400, 148);

		//次の解放へ
		uiUtil.SetActive(m_win2.btn[1].offset, true);
		euiButton.AddTouchEvent(m_win2.btn[1].btn, OnTouchNext);
		uiUtil.SetLabelMsg(m_win2.btn[1].label, "SYS_MENU_GSP_0509");
		(m_win2.btn[1].spr as UIWidget).SetDimensions(480, 148);

		#region	上限ならば灰色画像
		// Only the look of the next button changes at the equipment cap. It keeps its touch event,
		// and OnTouchNext repeats the cap check.
		if(SingletonMonoBehaviour<dbUser>.instance.GetItemCategoryMax(eITEMCATEGORY.IT_EQUIP) >= m_parent.MAX_EQUIP)
		{
			euiButton.SetSprite(m_win2.btn[1].btn.transform, euiButton.eType.Gray, false);
		}
		#endregion

		//メッセージ
		//保管庫の収容量が上限～回拡大されました
		uiUtil.SetLabelMsg(m_win2.label[0], "SYS_MENU_GSP_0508");

		//解放拡張後の数値
		SingletonMonoBehaviour<msgMng>.instance.InsertMsg("plus", green+"+"+m_parent.MAX_UP_EQUIP);
		uiUtil.SetLabelMsg(m_win2.label[1], "SYS_MENU_GSP_0504");
		// Page 2 reads the caps as they are now and paints them green. The plus text above always
		// uses the full MAX_UP_EQUIP with no cap check.
		int use = SingletonMonoBehaviour<dbUser>.instance.GetItemCategoryCnt(eITEMCATEGORY.IT_EQUIP);
		int max = SingletonMonoBehaviour<dbUser>.instance.GetItemCategoryMax(eITEMCATEGORY.IT_EQUIP);
		string msg = null;
		if(use > max)
		{
			msg = red+use+white+"/"+green+max;
		}
		else
		{
			msg = white+use+white+"/"+green+max;
		}		
		uiUtil.SetLabelText(m_win2.label[2], msg);

		//スキルリング所持数		
		SingletonMonoBehaviour<msgMng>.instance.InsertMsg("plus", green+"+"+m_parent.MAX_UP_SKILL);
		uiUtil.SetLabelMsg(m_win2.label[3], "SYS_MENU_GSP_0505");
		use = SingletonMonoBehaviour<dbUser>.instance.GetItemCategoryCnt(eITEMCATEGORY.IT_SKILL);
		max = SingletonMonoBehaviour<dbUser>.instance.GetItemCategoryMax(eITEMCATEGORY.IT_SKILL);
		string msg2 = null;
		if(use > max)
		{
			msg2 = red+use+white+"/"+green+max;
		}
		else
		{
			msg2 = white+use+white+"/"+green+max;
		}
		uiUtil.SetLabelText(m_win2.label[4], msg2);
	}
	
	/// <summary>
	/// Only a real change of visibility starts the coroutine, always for page 1. WaitVisible reads
	/// m_visible only after its waits, so the latest value decides between Open and Close.
	/// </summary>
	protected override void SetVisible(bool visible)
	{
		if(m_visible != visible)
		{
			m_visible = visible;
			StartVisible();
		}
	}
	
	public override bool IsActive()
	{
		if(m_win == null)
		{
			return false;
		}
		if(m_win.offset == null)
		{
			return false;
		}
		return m_win.offset.activeSelf;
	}
	#endregion
	
	//! StartVisible:Close:Open分割
	#region SplitVisible
	private void StartVisible(int page=1)
	{
		if(m_WaitVisibleCor == null)
		{
			m_WaitVisibleCor = WaitVisible(page);
			CoroutineMng.Start(m_WaitVisibleCor);
		}
	}

	private void StopVisible()
	{
		if(m_WaitVisibleCor != null)
		{
			CoroutineMng.Stop(m_WaitVisibleCor);
			m_WaitVisibleCor = null;			
		}
		m_visible   = false;
		//オブジェクト無効化
		if(m_win != null && m_win.offset != null)
		{
			uiUtil.SetActive(m_win.offset, false);
		}

		SingletonMonoBehaviour<nguiMng>.instance.FadeIn(this, 0.375f);
	}
	
	private IEnumerator WaitVisible(int page)
	{
		while(m_parent == null)
		{
			yield return new WaitForEndOfFrame();
		}
		while(m_parent.isLoadStart == false)
		{
			yield return new WaitForEndOfFrame();
		}
		m_parent.ChangeLoadPriority(10);

		while(isInit == false)
		{
			yield return new WaitForEndOfFrame();
		}
		if(m_visible == true)
		{
			Open(page);
			// Only page 2 waits 0.2 seconds and then plays the extension sound, skipping it when
			// that sound is already playing.
			if (page != 1) {
				yield return new WaitForSeconds (0.2f);
				if (!SingletonMonoBehaviour<SoundMng>.instance.IsPlaying ("EXTEND_INVENTORY_EQUIP")) {
						SingletonMonoBehaviour<SoundMng>.instance.PlaySE ("EXTEND_INVENTORY_EQUIP", -1f, -1f);
				}
			}
		}
		else
		{
			Close();
		}

		m_WaitVisibleCor = null;
		yield break;
	}
	
	private void Open(int page)
	{
		m_parent.SetActiveAllObject(false,false);
		m_parent.FadeSetting(true);
		// On page 1, an equipment cap already at MAX_EQUIP shows a notice instead of the window.
		// CBHaveMax runs while the argument is evaluated, so the parent's EndScene is called as
		// the dialog is requested, and the dialog receives a null callback.
		if(page==1&&SingletonMonoBehaviour<dbUser>.instance.GetItemCategoryMax(eITEMCATEGORY.IT_EQUIP)>=m_parent.MAX_EQUIP)
		{
			msgInfo msg = new msgInfo("SYS_MENU_GSP_0703");
			msgInfo ok = new msgInfo("SYS_OK");
			Earth.Dialog.Disp(msg, ok, CBHaveMax());
		}
		else
		{
			uiUtil.SetActive(m_title.obj,true);
			if(page==1)
			{
				InitWin();
				uiUtil.SetActive(m_win.offset, true);
			}
			else
			{
				InitWin2();
				uiUtil.SetActive(m_win2.offset, true);
			}
		}
	}
	
	private void Close()
	{
		if(m_closeCB != null)
		{
			m_closeCB();        
			m_closeCB = null;
		}
		EndScene();
	}
	#endregion

	//! コールバック
	#region CB
	/// <summary>
	/// もどるボタンが押された時の処理.
	/// </summary>
	/// <param name="obj">オブジェクト.</param>
	private void OnTouchBack(GameObject obj)
	{
		m_parent.EndScene();
	}
	
	/// <summary>
	/// OKボタンが押された時の処理.
	/// </summary>
	/// <param name="obj">オブジェクト.</param>
	private void OnTouchOk(GameObject obj)
	{
		if(SingletonMonoBehaviour<dbUser>.instance.GetItemCategoryMax(eITEMCATEGORY.IT_EQUIP)>=m_parent.MAX_EQUIP)
		{
			msgInfo msg = new msgInfo("SYS_MENU_GSP_0703");
			msgInfo ok = new msgInfo("SYS_OK");
			m_parent.FadeSetting(false);
			Earth.Dialog.Disp(msg, ok, CBHaveMax());
		}
		else
		{
			// The shortage flag covers both a missing ITMG0002 entry and a held count below
			// COST_EXPAND.
			bool cost = false;
			infoItem item = SingletonMonoBehaviour<dbUser>.instance.GetItem("ITMG0002");
			if(item == null){cost = true;}
			if(item != null)
			{
				if(item.num < m_parent.COST_EXPAND){cost = true;}
			}
			if(cost == true)
			{
				msgInfo msg = new msgInfo("SYS_MENU_GSP_0701");
				msgInfo yes = new msgInfo("SYS_YES");
				msgInfo no = new msgInfo("SYS_NO");
				m_parent.FadeSetting(false);
				// Yes hands control to the parent's LIST window and marks this scene hidden
				// directly, without starting a coroutine. No restores the fade that was turned off
				// for the dialog.
				Earth.Dialog.Disp(msg, yes, no, (_yes) => {
					if(_yes)
					{
						m_parent.nowWindow = euiGemShop.eWIN.LIST;
						m_parent.StartVisible();
						m_visible = false;
					}
					else
					{
						m_parent.FadeSetting(true);
					}
				});
			}
			else
			{
				// With enough items, the upgrade request is made and page 2 follows. Because
				// m_visible is still true, WaitVisible calls Open(2), and InitWin2 reads the caps
				// at that moment.
				SingletonMonoBehaviour<SessionMng>.instance.ItemUpgrade(null);
				StartVisible(2);
			}
		}
	}

	/// <summary>
	/// NEXTボタンが押された時の処理.
	/// </summary>
	/// <param name="obj">オブジェクト.</param>
	private void OnTouchNext(GameObject obj)
	{
		// At the cap, the notice has no callback, so the finished page stays open. Otherwise page
		// 1 is rebuilt for another raise.
		if(SingletonMonoBehaviour<dbUser>.instance.GetItemCategoryMax(eITEMCATEGORY.IT_EQUIP)>=m_parent.MAX_EQUIP)
		{
			msgInfo msg = new msgInfo("SYS_MENU_GSP_0703");
			msgInfo ok = new msgInfo("SYS_OK");
			Earth.Dialog.Disp(msg, ok, null);
		}
		else
		{
			StartVisible(1);
		}
	}


	/// <summary>
	/// OKボタン②が押された時の処理.
	/// </summary>
	/// <param name="obj">オブジェクト.</param>
	private void OnTouchOk2(GameObject obj)
	{
		m_parent.EndScene();
	}

	/// <summary>
	/// ダイアログのCB.
	/// </summary>
	public euiDialog.CallBack CBHaveMax()
	{
		// Ends the parent scene as soon as it is called and returns null, so any dialog given its
		// result gets no callback.
		m_parent.EndScene();
		return null;
	}
	#endregion
}
