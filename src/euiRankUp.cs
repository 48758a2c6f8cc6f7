/*
 * Shows a rank-up popup for the rank chosen by SetRank. SceneMain loads the "RankUp_UI" window and
 * adds a child euiRankUpList scene, waits for both and for a rank, then waits until no
 * euiRankUpUnlock scene remains before Init lays out the window and parents the list into it.
 * SetVisible restarts WaitVisible; on show it opens the window, reveals the stamina label, waits
 * for the gem box and stamina effects, then enables OK, and on hide it plays the close animation.
 * OK scatters the reward icons and calls DispOff; the "close" animation event fades back in and
 * ends the scene, and FinalizeScene reports the rank and tears down the child list scene.
 */
using System.Collections;
using System.Collections.Generic;

public class euiRankUp : euiScene
{
	/// <summary>
	/// Null until SetRank finds a rank; SceneMain waits on it.
	/// </summary>
	private entityRank m_entRank;
	/// <summary>
	/// Set at the end of Load; WaitVisible waits for it before changing load priorities.
	/// </summary>
	private bool isLoadStart;
	/// <summary>
	/// A separate scene added through nguiMng, so it has to be ended explicitly in FinalizeScene.
	/// </summary>
	private euiRankUpList m_euiList = null;
	private nguiObject m_nguiWin;
	private EffectBunch.Bunch m_effect;
	private UnityEngine.Transform m_okButton;

	private UnityEngine.GameObject m_winOffset;
	private IEnumerator			m_WaitVisibleCor = null;

	//=======================================================================
	// ユーザコード
	//=======================================================================
	//------------------------------------------------------------
	/*! このシーンが持つ内部データをすべて解放する
	 * @param	void
	 * @return	void */
	//------------------------------------------------------------
	protected override void FinalizeScene()
	{
		//通知終了したよ
		if(m_entRank!=null)
		{
			// The end of the rank-up is reported only when a rank was set.
			Earth.RankUp.OnEndPlay(m_entRank.rank);
		}

		StopVisible();
		Unload();
		m_euiList.EndScene();
		// Destroys this scene's own GameObject after the child list scene has been ended.
		Destroy( gameObject );
	}

	//------------------------------------------------------------
	/*! このシーンが必要とするリソースを解放すると共に
	 *	関係するデータのセットアップを解放する
	 * @param	void
	 * @return	void */
	//------------------------------------------------------------
	private void Unload()
	{
		UnloadObject(ref m_nguiWin);
	}

	//------------------------------------------------------------
	/*! ロードの優先度を変更する
	 * @param	pri	優先度
	 * @return	void */
	//------------------------------------------------------------
	public void ChangeLoadPriority( int pri )
	{
		if(m_nguiWin!=null){
			euiLayoutBase.ChangeLoadPriority(m_nguiWin,pri);

		}
		// The list is always raised to priority 10, whatever pri is.
		if(m_euiList!=null)m_euiList.ChangeLoadPriority(10);
	}

	//------------------------------------------------------------
	/*! シーンのメイン部分
	 * @param	void
	 * @return	IEnumerator 次フレームに持ち越す際に使用する */
	//------------------------------------------------------------
	protected override IEnumerator SceneMain()
	{
		Earth.RankUp.CloseUnlock();
		isInit = false;

		m_transform.localScale = UnityEngine.Vector3.one * uiUtil.screenScale;

		Load();

		// Keeps waiting until the window has loaded, the list has initialised and SetRank has
		// found a rank.
		while(!m_nguiWin.isLoaded ||!m_euiList.isInit || m_entRank==null)
		{
			yield return null;
		}

		// Init waits until no euiRankUpUnlock scene exists.
		while(SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiRankUpUnlock>()!=null)
		{

			yield return null;
		}
		Init();
		isInit = true;
		yield break;
	}

	//------------------------------------------------------------
	//------------------------------------------------------------
	private void Load()
	{
		if(m_nguiWin==null){
			m_nguiWin = LoadObject("RankUp_UI");
		}
		if(m_euiList==null)
		{
			// The list scene gets this scene's renderQueue.
			m_euiList = SingletonMonoBehaviour<nguiMng>.instance.AddScene<euiRankUpList>(renderQueue);
			m_euiList.StartScene();
		}
		isLoadStart = true;
	}
	//------------------------------------------------------------
	/*! このシーンが必要とするリソースのロードを行うと共に
	 *	関係するデータのセットアップを行う
	 * @param	void
	 * @return	void */
	//------------------------------------------------------------
	private void Init()
	{

		m_nguiWin.Instantiate(m_transform );
		m_nguiWin.transform.localPosition = new UnityEngine.Vector3(0f,-28f);
		m_winOffset  = euiLayoutBase.FindGameObject( m_nguiWin.transform, "Offset");
		m_winOffset.transform.Find("RankUp").localPosition = new UnityEngine.Vector3(0f,320f);
		m_winOffset.transform.Find("Label_Offset").localPosition = new UnityEngine.Vector3(0f,246f);
		m_winOffset.transform.Find("Stamina_Window").localPosition = new UnityEngine.Vector3(0f,190f);
		EarthUISprite window = euiLayoutBase.FindComponent<EarthUISprite>(m_winOffset.transform,"Window");
		// Overrides the layout's window sizes and positions with fixed values, 1060 by 1630 for
		// the outer window.
		window.SetDimensions(1060 ,1630);
		window.transform.localPosition = new UnityEngine.Vector3(0f,-16f);
		EarthUISprite winInside = euiLayoutBase.FindComponent<EarthUISprite>(m_winOffset.transform,"Window_Inside");
		winInside.SetDimensions(980 ,1130);
		winInside.transform.localPosition = new UnityEngine.Vector3(0f,-74f);
		m_okButton = m_nguiWin.transform.FindChild("Offset/Btn_OK");
		// Registered with AddTouchEventOnce and also made the back button, so back behaves like a
		// click on OK.
		euiButton.AddTouchEventOnce(m_okButton, EarthUIButton.Trigger.OnClick, OnTouchOk);
		euiButton.SetBackButton(m_okButton);
		m_okButton.localPosition = new UnityEngine.Vector3(0f,-376f);

		uiUtil.SetLabelMsg(euiLayoutBase.FindComponent<EarthUILabel>(m_okButton,"Label"),"SYS_OK");

		uiUtil.InitAnim(m_nguiWin.transform,new string[]{ "open","close" });
		uiUtil.RegisterAnimCallBack(m_nguiWin.transform, OnWindowAnimEvent);
		// The window and OK button stay hidden until Open and WaitVisible reveal them.
		uiUtil.SetActive(m_nguiWin.gameObject, false);
		uiUtil.SetActive(m_okButton, false);
		
		// Puts the list inside the window's Offset object and hands it the same rank entity.
		uiUtil.SetParent(m_euiList.gameObject,m_winOffset);
		m_euiList.SetRank(m_entRank);
	}

	//------------------------------------------------------------
	public bool SetRank(int rank = 1)
	{
		// A failed lookup returns false and overwrites any earlier rank with null.
		m_entRank = SingletonMonoBehaviour<dbRank>.instance.GetRank2(rank);
		if(m_entRank==null)
		{
			return false;
		}
		return true;
	}
	//------------------------------------------------------------
	/*! シーンが現在アクティブな状態になっているか否かを取得する
	 * @param	void
	 * @return	bool true:アクティブ false:非アクティブ */
	//------------------------------------------------------------
	public override bool IsActive()
	{
		return m_visible;
	}

	//------------------------------------------------------------
	/*! 現在このシーンは表示されているかを設定する
	 * @param	visible	表示するか否か */
	//------------------------------------------------------------
	protected override void SetVisible( bool visible )
	{
		if(m_visible == visible)
			return;
		m_visible = visible;
		// Each change restarts WaitVisible; StopVisible cancels a running show sequence, so a hide
		// partway through runs Close instead.
		StartVisible();
	}

	private void StartVisible()
	{
		StopVisible();
		if( m_WaitVisibleCor == null ) {
			m_WaitVisibleCor = WaitVisible();
			CoroutineMng.Start( m_WaitVisibleCor );
		}
	}
	private void StopVisible()
	{
		if( m_WaitVisibleCor != null ) {
			CoroutineMng.Stop( m_WaitVisibleCor );
			m_WaitVisibleCor = null;
		}
	}

	private IEnumerator WaitVisible()
	{
		while(!isLoadStart)//読み込み完了するまで
		{
			yield return new UnityEngine.WaitForEndOfFrame();
		}
		ChangeLoadPriority(10);

		while( !isInit ){
			yield return new UnityEngine.WaitForEndOfFrame();
		}

		// Reads m_visible only after both waits, so the most recent state decides between Open and
		// Close.
		if(m_visible)
		{
			//----------以下、表示時処理-----------
			SingletonMonoBehaviour<ScenarioMng>.instance.CallTrigger( Scenario.TRIGGER_TYPE.OPEN_RANK_UP, m_entRank.rank.ToString(), null );
			//開く

			Open();
			// The stamina label appears 1 s after Open, and the gem box and stamina checks start
			// 0.8 s later, so OK appears no sooner than 1.8 s after opening.
			yield return new UnityEngine.WaitForSeconds(1f);

			uiUtil.SetActive(m_nguiWin.transform.FindChild("Offset/Stamina_Label"),true);
			yield return new UnityEngine.WaitForSeconds(0.8f);

			while(SingletonMonoBehaviour<SessionMng>.instance.IsMovingGemBox())
			{
				yield return null;
			}
			while(Earth.UI.IsPlayStamina())
			{
				yield return null;
			}

			//OKボタン表示
			uiUtil.SetActive(m_okButton,true);
			// Re-enables the touch input that Open turned off.
			euiButton.SetTouchEventEnable(m_transform,true);//終了待機してOkチェックもできる。

			//開放OK通知
			SingletonMonoBehaviour<dbUser>.instance.rankupReserved.Disable();
			LuaMng.LuaInfo info;
			// When a Lua display event is sent, the coroutine stays alive until it reports
			// finished.
			if(Earth.LuaEvent.Scene.SendDispEvent(this, out info))
			{
				while(true)
				{
					if (info.isFinish)
					{
						break;
					}
					yield return 0;
				}
			}
		}
		else
		{
			//----------以下、消去時処理-----------
			//閉じる
			Close();
		}

		m_WaitVisibleCor = null;
	}
	//------------------------------------------------------------
	private void OnWindowAnimEvent(UnityEngine.GameObject obj, string tag)
	{
		 if(tag == "open"){

		}else if(tag == "close"){
			//フェードインさせる
			SingletonMonoBehaviour<nguiMng>.instance.FadeIn(this,0.375f);
			EndScene();
		}
	}

	//------------------------------------------------------------
	private void Open()
	{
		SingletonMonoBehaviour<nguiMng>.instance.FadeOut(this,1f,0.375f);

		//エフェクトを作成する
		{
			euiEffectBunch euiSce = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiEffectBunch>();
			if(euiSce!=null){
				// Destroys any previous confetti before playing a new one, so repeated opens do
				// not pile up effects.
				if(m_effect!=null){
					m_effect.Destroy();
					m_effect=null;
				}
				EffectBunch.Desc desc = new EffectBunch.Desc(euiEffectBunch.eKind.COMMON_CONFETTI, null, null);
				m_effect = euiSce.PlayInstance(desc);
			}
		}

		//ラベル設定
		euiLayoutBase.SetLabelMsg(m_nguiWin.transform,"Offset/Label_Offset/Num_Label",m_entRank.rank.ToString());
		EarthUILabel stam = euiLayoutBase.FindComponent<EarthUILabel>(
			m_nguiWin.transform,"Offset/Stamina_Label");
		stam.transform.localPosition = new UnityEngine.Vector3(0f,110f);
		// With a stamina gain, msg, msg2 and num2 are filled for SYS_RANKUP_012; otherwise only
		// msg for SYS_RANKUP_001. Either way the label stays hidden until WaitVisible shows it.
		if(m_euiList.staminaUp>0)
		{
			//増えるよ
			SingletonMonoBehaviour<msgMng>.instance.InsertMsg("msg", "ITMG0006", eMsgKind.NONE);
			SingletonMonoBehaviour<msgMng>.instance.InsertMsg("msg2", "ITMG0006", eMsgKind.NONE);
			SingletonMonoBehaviour<msgMng>.instance.InsertMsg("num2", m_euiList.staminaUp);
			euiLayoutBase.SetLabelMsg(stam,"SYS_RANKUP_012");
			uiUtil.SetActive(stam.transform,false);
		}else{
			//ラベルしか出さないよ
			SingletonMonoBehaviour<msgMng>.instance.InsertMsg("msg", "ITMG0006", eMsgKind.NONE);
			euiLayoutBase.SetLabelMsg(stam,"SYS_RANKUP_001");
			uiUtil.SetActive(stam.transform,false);
		}

		// Touch stays off until WaitVisible enables the OK button.
		euiButton.SetTouchEventEnable(m_transform,false);
		//アニメ起動
		uiUtil.PlayAnim(m_nguiWin.transform, "open");
		m_euiList.Disp();
	}
	private void Close()
	{
		if(m_effect!=null){
			m_effect.Destroy();
			m_effect=null;
		}

		euiButton.SetTouchEventEnable(m_transform,false);
		//アニメ起動
		uiUtil.PlayAnim(m_nguiWin.transform, "close");
		m_euiList.DispOff();
	}
	//------------------------------------------------------------
	[System.Reflection.ObfuscationAttribute(Exclude=true)]
	private void OnTouchOk(UnityEngine.GameObject obj)
	{
		//アイテムだけ発射してやる
		if(m_euiList.list_rewardNum.Count==m_euiList.list_reward.Count)
		{
			euiScatterEffect scatter = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiScatterEffect>();
			int rewardCount = m_euiList.list_reward.Count;
			int iconBegin = m_euiList.GetItemIconBeginIdx();
			for(int i = 0;i<rewardCount;i++)
			{
				if(scatter!=null){

					//演出用をつくる
					UnityEngine.Vector3 originPos = m_euiList.m_icons[iconBegin+i].obj.transform.position;

					euiScatterEffect.Desc scatterDesc = euiScatterEffect.GenerateDesc.Item.Generate(
						euiScatterEffect.GetItemType(Earth.Item.GetItemId(m_euiList.list_reward[i])),
						originPos,
						null,
						Earth.Item.GetItemId(m_euiList.list_reward[i]), 
						m_euiList.list_rewardNum[i]);
					scatter.CreateFromUI(scatterDesc);
				}
			}
		}

		// DispOff runs whether or not any rewards were scattered.
		DispOff();
	}

}
