/*
 * Shows a confirmation popup with consumable and skill counts against their limits, offering sell,
 * build, expand and back buttons. SceneMain fades out, loads the window prefab, waits for it, then
 * finds the parts and wires the buttons in GetObjectParts. A visibility change runs WaitVisible,
 * which waits for loading and init, raises load priority, and either plays the open animation
 * after filling in the counts or plays the close animation. When the close animation ends the
 * scene ends, and FinalizeScene fades in, unloads and destroys the object. Sell and build either
 * report a code to OnEndAction or, with no listener, open the matching menu directly.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Earth;
using Earth.GacyaUI;

public class euiDungeonLimitOver : euiScene
{
	//========================================================
	//【部品】
	private class WIN
	{
		public GameObject     obj;
		public EarthUILabel   labelTitle;
		public EarthUILabel   labelMsg1;
		public EarthUILabel   labelMsg2;
		public EarthUILabel   labelHaveE1;
		public EarthUILabel   labelHaveE2;
		public EarthUILabel   labelHaveE3;
		public EarthUILabel   labelHaveS1;
		public EarthUILabel   labelHaveS2;
		public EarthUILabel   labelHaveS3;
		public BTN btnSell;
		public BTN btnBuild;
		public BTN btnExpand;
		public BTN btnBack;
	}
	private class BTN
	{
		public GameObject      obj;
		public EarthUISprite   spr;
		public EarthUILabel    label;
	}
	//========================================================



	public struct ePushBtn
	{
		public const int NONE   = 0;
		public const int SELL   = 1;
		public const int BUILD  = 2;
		public const int VALUE_MAX = 3;
	}

	/// <summary>
	/// Set right after Load, so WaitVisible does not change load priority before m_nguiWin exists.
	/// </summary>
	private bool isLoadStart = false;

	private nguiObject m_nguiWin;

	private WIN m_win;

	private nguiObject m_nguiLabel;

	public Action<int> OnEndAction;

	private IEnumerator m_WaitVisibleCor;
	/// <summary>
	/// Sprites loaded through LoadSpriteAddList, so that Unload can release each of them once.
	/// </summary>
	private List<string>  m_spriteList = new List<string>();



	//--------------------------------------------------------------

	public void LoadSpriteAddList(string sprite)
	{
		// The Contains check stops a sprite from being loaded or listed twice.
		if (!m_spriteList.Contains(sprite))
		{
			LoadSprite(sprite);
			m_spriteList.Add(sprite);
		}
	}
	protected override void FinalizeScene()
	{
		// The fade in is paired with the FadeOut in SceneMain, and StopVisible runs before Unload
		// so the coroutine cannot touch objects that have been unloaded.
		SingletonMonoBehaviour<nguiMng>.instance.FadeIn(this);
		StopVisible();
		Unload();
		GameObject.Destroy(base.gameObject);
	}

	public void Unload()
	{
		UnloadObject(ref m_nguiWin);
		UnloadObject(ref m_nguiLabel);
		UnloadIconSprites(ref m_spriteList);
	}

	public void ChangeLoadPriority(int pri)
	{
		// The null checks let this be called before Load or after Unload.
		if (m_nguiWin != null) euiLayoutBase.ChangeLoadPriority(m_nguiWin, pri);
		if (m_nguiLabel != null) euiLayoutBase.ChangeLoadPriority(m_nguiLabel, pri);
	}

	private void Load()
	{
		if (m_nguiWin == null) m_nguiWin = LoadObject("Dungeon_ItemSell_Popup");
	}

	protected override IEnumerator SceneMain()
	{
		isInit = false;
		SingletonMonoBehaviour<nguiMng>.instance.FadeOut(this);

		Load();
		isLoadStart = true;
		Disp();

		// This polls once per frame end and does not look at a load error.
		while(!m_nguiWin.isLoaded)
		{
			yield return new WaitForEndOfFrame();
		}

		Init();
		isInit = true;
		yield break;
	}

	private void Init()
	{
		m_transform.localScale = (Vector3.one * euiLayoutBase.screenScale);
		GetObjectParts();
	}

	private void GetObjectParts()
	{
		m_nguiWin.Instantiate(m_transform);
		uiUtil.SetActive(m_nguiWin, false);

		m_win                  = new WIN();
		m_win.obj              = m_nguiWin.gameObject;
		m_win.obj.transform.localPosition = new Vector3(0f,98f);

		uiUtil.InitAnim(m_win.obj.transform, "idle_out", "open", "close");
		// Animation end events go to OnEndWinAnim, which turns the end of the close animation into
		// EndScene.
		uiUtil.RegisterAnimCallBack(m_win.obj.transform, OnEndWinAnim);

		m_win.labelTitle       = euiLayoutBase.FindComponent<EarthUILabel>(m_nguiWin.transform, "Offset/Popup/Title_Set/Label");
		uiUtil.SetLabelMsg(m_win.labelTitle, "SYS_CONFIRM");

		// label
		m_win.labelMsg1        = euiLayoutBase.FindComponent<EarthUILabel>(m_nguiWin.transform, "Offset/Popup/Num_Obj/Txt01_Label");
		m_win.labelMsg2        = euiLayoutBase.FindComponent<EarthUILabel>(m_nguiWin.transform, "Offset/Popup/Num_Obj/Txt03_Label");
		uiUtil.SetLabelMsg(m_win.labelMsg2, "SYS_ITEM_OVER_1");

		// 所持数.
		m_win.labelHaveE1      = euiLayoutBase.FindComponent<EarthUILabel>(m_nguiWin.transform, "Offset/Popup/Num_Obj/Have_Info/Static_Label");
		uiUtil.SetLabelMsg(m_win.labelHaveE1, "SYS_ITEM_OVER_2");
		m_win.labelHaveE2      = euiLayoutBase.FindComponent<EarthUILabel>(m_nguiWin.transform, "Offset/Popup/Num_Obj/Have_Info/Have01_Label");
		m_win.labelHaveE3      = euiLayoutBase.FindComponent<EarthUILabel>(m_nguiWin.transform, "Offset/Popup/Num_Obj/Have_Info/Have03_Label");
		m_win.labelHaveS1      = euiLayoutBase.FindComponent<EarthUILabel>(m_nguiWin.transform, "Offset/Popup/Num_Obj/Have_Info/Have_Skill/Static_Label");
		uiUtil.SetLabelMsg(m_win.labelHaveS1, "SYS_ITEM_OVER_3");
		m_win.labelHaveS2      = euiLayoutBase.FindComponent<EarthUILabel>(m_nguiWin.transform, "Offset/Popup/Num_Obj/Have_Info/Have_Skill/Skill01_Label");
		m_win.labelHaveS3      = euiLayoutBase.FindComponent<EarthUILabel>(m_nguiWin.transform, "Offset/Popup/Num_Obj/Have_Info/Have_Skill/Skill03_Label");

		// btn back
		BTN btnBack             = new BTN();
		btnBack.obj             = euiLayoutBase.FindGameObject(m_nguiWin.transform, "Offset/Popup/Button_Back");
		btnBack.spr             = euiLayoutBase.FindComponent<EarthUISprite>(btnBack.obj.transform, null);
		btnBack.label           = euiLayoutBase.FindComponent<EarthUILabel>(btnBack.obj.transform, "Back_Label");
		euiButton.AddTouchEvent(btnBack.obj, EarthUIButton.Trigger.OnClick, TouchClose);
		// Back is also registered as the popup's back button target.
		euiButton.SetBackButton(btnBack.obj);
		m_win.btnBack = btnBack;

		// btn sell
		BTN btnSell               = new BTN();
		btnSell.obj               = euiLayoutBase.FindGameObject(m_nguiWin.transform, "Offset/Popup/Button_Sell");
		btnSell.spr               = euiLayoutBase.FindComponent<EarthUISprite>(btnSell.obj.transform, null);
		btnSell.label             = euiLayoutBase.FindComponent<EarthUILabel>(btnSell.obj.transform, "Break_Label");
		euiLayoutBase.SetLabelMsg(btnSell.label, "SYS_SERV_SELL");
		euiButton.AddTouchEvent(btnSell.obj, EarthUIButton.Trigger.OnClick, TouchSell);
		m_win.btnSell = btnSell;

		// btn build
		BTN btnBuild               = new BTN();
		btnBuild.obj               = euiLayoutBase.FindGameObject(m_nguiWin.transform, "Offset/Popup/Button_Strength");
		btnBuild.spr               = euiLayoutBase.FindComponent<EarthUISprite>(btnBuild.obj.transform, null);
		btnBuild.label             = euiLayoutBase.FindComponent<EarthUILabel>(btnBuild.obj.transform, "Break_Label");
		euiLayoutBase.SetLabelMsg(btnBuild.label, "SYS_PLT_EQUIP");
		// The build button gets its touch handler only in the unlocked branch below.
		m_win.btnBuild = btnBuild;

		// 開放ランクチェック
		// 開放ランクから見えないプラントなら、グレーアウトにしてボタンを無効化する
		if (SingletonMonoBehaviour<dbUser>.instance.GetRank().rank < SingletonMonoBehaviour<dbPlant>.instance.Get("PLT_EQUIP").dispRank)
		{
			btnBuild.spr.color = Color.gray;
			btnBuild.label.color = Color.gray;
			btnBuild.obj.GetComponent<BoxCollider>().enabled = false;

			if (m_nguiLabel == null)
			{
				// The reserving label is only loaded here; WaitVisible places it once the load has
				// finished.
				m_nguiLabel = LoadObject("Alchemy_Equip_Slot_Label");
			}
		}
		// 見える場合は、タッチイベントを登録する
		else
		{
			euiButton.AddTouchEvent(btnBuild.obj, EarthUIButton.Trigger.OnClick, TouchBuild);
		}

		// btn expand
		BTN btnExpand             = new BTN();
		btnExpand.obj             = euiLayoutBase.FindGameObject(m_nguiWin.transform, "Offset/Popup/Button_Plus");
		btnExpand.spr             = euiLayoutBase.FindComponent<EarthUISprite>(btnExpand.obj.transform, null);
		btnExpand.label           = euiLayoutBase.FindComponent<EarthUILabel>(btnExpand.obj.transform, "Break_Label");
		euiLayoutBase.SetLabelMsg(btnExpand.label, "SYS_MENU_GSP_0002");	// 拡張
		euiButton.AddTouchEvent(btnExpand.obj, EarthUIButton.Trigger.OnClick, TouchExpand);
		m_win.btnExpand = btnExpand;
	}

	// [euiScene] 表示切替.
	protected override void SetVisible(bool visible)
	{
		// Any real change restarts WaitVisible, so the latest requested state is the one that
		// wins.
		if (m_visible != visible)
		{
			m_visible = visible;
			StartVisible();
		}
	}

	public override bool IsActive()
	{
		return(uiUtil.IsActive(m_nguiWin));
	}

	private void StartVisible()
	{
		// StopVisible always clears the handle, so the check below always passes and a fresh
		// coroutine starts.
		StopVisible();
		if (m_WaitVisibleCor == null)
		{
			m_WaitVisibleCor = WaitVisible();
			CoroutineMng.Start(m_WaitVisibleCor);
		}
	}
	private void StopVisible()
	{
		if (m_WaitVisibleCor != null)
		{
			CoroutineMng.Stop(m_WaitVisibleCor);
			m_WaitVisibleCor = null;
		}
	}
	private IEnumerator WaitVisible()
	{
		while (!isLoadStart) yield return new WaitForEndOfFrame();
		// Priority is raised as soon as loading has begun, before init is done.
		ChangeLoadPriority(10);
		while (!isInit) yield return new WaitForEndOfFrame();

		// m_visible is read only after the waits, so it reflects the state at the time init
		// finished.
		if (m_visible)
		{
			if (m_nguiLabel != null)
			{
				// Called again so the label object, which now exists, gets the raised priority
				// too.
				ChangeLoadPriority(10);
				while (!m_nguiLabel.isLoaded)
				{
					yield return new WaitForEndOfFrame();
				}
				// The label is parented under the locked build button and set to read as
				// reserving.
				m_nguiLabel.Instantiate(m_win.btnBuild.obj);
				var label = euiLayoutBase.FindComponent<EarthUILabel>(m_nguiLabel.transform, "Offset/Label");
				uiUtil.SetLabelMsg(label, "SYS_RESERVING");
				uiUtil.SetDepthMin(label.transform, 210);
				label.transform.localPosition = new Vector3(0, 5);
				label.transform.localScale = Vector3.one * 2.0f;
			}
			Open();
		}
		else
		{
			Close();
		}

		m_WaitVisibleCor = null;

		yield break;
	}

	private void Open()
	{
		// メッセージを変える必要がある.
		int itemNum    = SingletonMonoBehaviour<dbUser>.instance.GetItemCategoryCnt(eITEMCATEGORY.CONSUME);
		int itemNumMax = SingletonMonoBehaviour<dbUser>.instance.GetItemCategoryMax(eITEMCATEGORY.CONSUME);
		int skillNum    = SingletonMonoBehaviour<dbUser>.instance.GetItemCategoryCnt(eITEMCATEGORY.SKILL);
		int skillNumMax = SingletonMonoBehaviour<dbUser>.instance.GetItemCategoryMax(eITEMCATEGORY.SKILL);

		// Only consumables over the limit selects message 4, only skills over selects message 5,
		// and both over or neither over selects message 6; for example, 52 of 50 items with 10 of
		// 20 skills gives message 4.
		if (itemNum > itemNumMax && skillNum <= skillNumMax)
		{
			uiUtil.SetLabelMsg(m_win.labelMsg1, "SYS_ITEM_OVER_4");	// アイテムの
		}
		else
		if (itemNum <= itemNumMax && skillNum > skillNumMax)
		{
			uiUtil.SetLabelMsg(m_win.labelMsg1, "SYS_ITEM_OVER_5");	// スキルの
		}
		else
		{
			uiUtil.SetLabelMsg(m_win.labelMsg1, "SYS_ITEM_OVER_6");	// アイテム・スキルの
		}

		// アイテム数.
		uiUtil.SetLabelText(m_win.labelHaveE2, "" + itemNum);
		uiUtil.SetLabelText(m_win.labelHaveE3, "" + itemNumMax);
		// A count above its limit is shown in red, and otherwise in white.
		if (itemNum > itemNumMax)
		{
			m_win.labelHaveE2.color = Color.red;
		}
		else
		{
			m_win.labelHaveE2.color = Color.white;
		}
		// スキル数.
		uiUtil.SetLabelText(m_win.labelHaveS2, "" + skillNum);
		uiUtil.SetLabelText(m_win.labelHaveS3, "" + skillNumMax);
		if (skillNum > skillNumMax)
		{
			m_win.labelHaveS2.color = Color.red;
		}
		else
		{
			m_win.labelHaveS2.color = Color.white;
		}

		uiUtil.PlayAnim(m_win.obj.transform, "open");
	}

	private void Close()
	{
		uiUtil.PlayAnim(m_win.obj.transform, "close");
	}

	private void OnEndWinAnim(GameObject obj, string tag)
	{
		// Only the close animation ends the scene; the end of the open animation needs no action.
		if (tag == "close")
		{
			EndScene();
		}
	}

	private void TouchClose(GameObject obj)
	{
		// The scene ends through OnEndWinAnim once this close animation finishes.
		uiUtil.PlayAnim(m_win.obj.transform, "close");
	}

	// BackKeyがタッチされた時の処理.
	public override void OnFallThroughPress(bool isDown)
	{
	}

	private void TouchSell(GameObject obj)
	{
		// With no listener, the popup hides the gacha top and opens the sell menu itself; with
		// one, it reports SELL. Both paths then play the close animation, which ends the scene.
		if (OnEndAction == null)
		{
			GacyaTop.DispOff();
			SingletonMonoBehaviour<euiSceneMng>.instance.OpenSellMenu();
			Close();
		}
		else
		{
			OnEndAction(ePushBtn.SELL);
			Close();
		}
	}

	private void TouchBuild(GameObject obj)
	{
		// Same split as sell, using the build-up menu and the BUILD code.
		if (OnEndAction == null)
		{
			GacyaTop.DispOff();
			SingletonMonoBehaviour<euiSceneMng>.instance.OpenBuildupMenu();
			Close();
		}
		else
		{
			OnEndAction(ePushBtn.BUILD);
			Close();
		}
	}

	private void TouchExpand(GameObject obj)
	{
		GemShop.OpenExpand();
		// Expand ends the scene at once, without the close animation and without telling
		// OnEndAction.
		EndScene();
	}
}
