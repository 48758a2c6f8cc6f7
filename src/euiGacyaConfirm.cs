/*
 * Shows the confirmation window for one gacha, checks the player's balance of the purchase item
 * and sends the draw request. A caller must set GacyaInfo and GacyaType before StartScene.
 * SceneMain derives the gacha id, purchase item, count and price from them, loads the
 * Shop_Chest_Detail1_UI prefab and sprites, and runs Init. SetVisible starts DispWait, which waits
 * for isInit and lays the window out for an affordable or an unaffordable price. The open button
 * leads through GacyaExec to RequestGacyaExec, whose callback tracks the request in m_eStateList,
 * deducts the price, shuffles the results and starts the draw sequence through GacyaMng, ending
 * this scene on a normal draw.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// ガチャ確認ウインドウの処理クラス
/// </summary>
public class euiGacyaConfirm : euiScene
{
	/// <summary>
	/// リクエストの種類
	/// </summary>
	private enum eRequest
	{
		EXEC,

		MAX
	}

	/// <summary>
	/// リクエスト状態
	/// </summary>
	private enum eState
	{
		/// <summary>
		/// NONE after a successful reply, CONNECT while MysteryOpen is pending, and FAILED after an
		/// unsuccessful reply.
		/// </summary>
		NONE,
		CONNECT,
		FAILED,
	}

	/// <summary>
	/// ガチャの設定
	/// </summary>
	private nguiObject m_ConfirmUi;

	/// <summary>
	/// Transform
	/// </summary>
	private Transform mTrans;

	/// <summary>
	/// 選択したガチャのID
	/// </summary>
	private string GacyaId;

	/// <summary>
	/// 使用アイテムID
	/// </summary>
	private string PurchaseId;

	/// <summary>
	/// 選択したガチャの回数
	/// </summary>
	private int GacyaCnt;

	/// <summary>
	/// ガチャの必要な値段
	/// </summary>
	private int GacyaPrice;

	/// <summary>
	/// ガチャ 1回or5回オープン押したときの処理
	/// </summary>
	public Action OnOneMoreAction = null;

	/// <summary>
	/// 使用アイテムからのNGUIのデータを読みこんだ
	/// </summary>
	private List<string> m_nguiSpriteList = new List<string>();

	/// <summary>
	/// ウェイト中のコルーチン
	/// </summary>
	private IEnumerator m_DispWaitCor = null;

	/// <summary>
	/// リクエスト状態のマネジメント
	/// </summary>
	private Dictionary<eRequest, eState> m_eStateList = new Dictionary<eRequest, eState>();

	/// <summary>
	/// ガチャの結果ステータス
	/// </summary>
	private commMysteryOepn m_GetInfo = new commMysteryOepn();

	/// <summary>
	/// TransformをPublic化
	/// </summary>
	public Transform cachedTransform { get { return mTrans; } }

	/// <summary>
	/// ガチャ情報用変数
	/// </summary>
	public commMysteryInfo GacyaInfo { get; set; }

	/// <summary>
	/// ガチャの種類の取得 A or B
	/// </summary>
	public string GacyaType { get; set; }

	/// <summary>
	/// 通信を連続で行われないようにブロック
	/// </summary>
	private bool isConnect
	{
		get
		{
			// True while any tracked request is in CONNECT. The button handlers return early on
			// it, so a second draw cannot be sent meanwhile.
			foreach(eState value in m_eStateList.Values)
			{
				if(value == eState.CONNECT)
				{
					return true;
				}
			}

			return false;
		}
	}

	/// <summary>
	/// 現在の動作をしているステータスがすべて成功したかどうか
	/// </summary>
	private bool isSuccess
	{
		get
		{
			// True unless some request is FAILED, so an empty dictionary counts as success.
			foreach(eState value in m_eStateList.Values)
			{
				if(value == eState.FAILED)
				{
					return false;
				}
			}

			return true;
		}
	}

	/// <summary>
	/// 終了時の後始末
	/// </summary>
	protected override void FinalizeScene()
	{
		Unload();
	}

	/// <summary>
	/// シーンのメイン
	/// </summary>
	/// <returns></returns>
	protected override IEnumerator SceneMain()
	{
		// 画面スケール計算
		m_transform.localScale = new Vector3(uiUtil.screenScale, uiUtil.screenScale, uiUtil.screenScale);

		// GacyaInfo is read without a null check, so it must be assigned before StartScene.
		isInit = false;

		//ガチャの種類がAかBかで回数と値段を決める
		GacyaId		= GacyaInfo.id;
		PurchaseId	= GacyaInfo.purchaseId;
		// Only the exact string "A" selects cntA and priceA; any other value, null included,
		// selects the B values. For GacyaType "B" with priceB 500, GacyaPrice becomes 500.
		GacyaCnt	= (GacyaType == "A") ? GacyaInfo.cntA : GacyaInfo.cntB;
		GacyaPrice	= (GacyaType == "A") ? GacyaInfo.priceA : GacyaInfo.priceB;

		// Load uses GacyaId and PurchaseId, so they have to be derived first.
		Load();

		//ガチャ画面のロード待ち
		if(m_ConfirmUi.isLoaded == false)
		{
			yield return WaitLoadObject(m_ConfirmUi);
		}
		if(m_ConfirmUi.isError == true)
		{
			// A load error ends the scene before Init, leaving isInit false.
			EndScene();
			yield break;
		}

		Init();
		isInit = true;
	}

	/// <summary>
	/// シーンのビジビリティ設定
	/// </summary>
	/// <param name="visible"></param>
	protected override void SetVisible(bool visible)
	{
		// 表示する状態が同じなら何もしないで終わる
		if(m_visible == visible)
		{
			return;
		}
		m_visible = visible;

		if(visible == true)
		{
			// ロードしてて、ロード完了していない物の優先度を高くする
			this.ChangeLoadPriority(m_ConfirmUi);

			// Spriteの場合、まだロード完了していない物の方が優先度を高くする
			foreach(string name in m_nguiSpriteList)
			{
				// Raises the load priority of each sprite that Load queued for the banner and the
				// purchase item.
				this.ChangeSpriteLoadPriority(name);
			}

			// Only one DispWait runs at a time. It clears its own handle at the end, and hiding
			// stops it if it is still waiting.
			if(m_DispWaitCor == null)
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

	/// <summary>
	/// シーンの表示待ち→表示コルーチン
	/// </summary>
	/// <returns></returns>
	private IEnumerator DispWait()
	{
		//演出: ホワイトアウト
		SingletonMonoBehaviour<nguiMng>.instance.FadeOut(this, 1f, 0.375f);
		
		while(isInit == false)
		{
			yield return null;
		}

		// The window is filled in only after Init, because it looks up children of the
		// instantiated prefab through mTrans.
		UpdateConfirmWindow();
		uiUtil.PlayAnim(mTrans, "open");
		
		m_DispWaitCor = null;
	}

	/// <summary>
	/// シーンの非表示待ち→非表示コルーチン
	/// </summary>
	private void DispOffWait()
	{
		uiUtil.PlayAnim(mTrans, "close");
		uiUtil.SetActive(mTrans, false);

		//演出：非表示実行かつアニメ完了後処理
		SingletonMonoBehaviour<nguiMng>.instance.FadeIn(this, 0.375f);
	}

	/// <summary>
	/// シーン動作中か？
	/// </summary>
	/// <returns></returns>
	public override bool IsActive()
	{
		return uiUtil.IsActive(m_ConfirmUi);
	}

	//-----------------------------------------------------------

	/// <summary>
	/// リソースロード
	/// </summary>
	private void Load()
	{
		//ガチャのバナーと使用アイテムのデータ読み込んでる
		if (m_ConfirmUi == null)
		{
			m_ConfirmUi = LoadObject("Shop_Chest_Detail1_UI");
		}
		// Null or empty ids are skipped and duplicates are loaded once, so a banner id equal to
		// the item id adds a single list entry.
		LoadSpriteAndAddList(GacyaId);
		LoadSpriteAndAddList(PurchaseId);
	}

	/// <summary>
	/// リソースアンロード
	/// </summary>
	private void Unload()
	{
		// オブジェクト削除
		DestroyObject(ref m_ConfirmUi);
		UnloadSprites(ref m_nguiSpriteList);

		//管理してた通信の結果をクリア
		if(m_eStateList != null)
		{
			m_eStateList.Clear();
			m_eStateList = null;
		}

	}

	/// <summary>
	/// 指定されたスプライトをロードし、スプライトリストに登録する
	/// </summary>
	/// <param name="spritename">指定するスプライト名</param>
	private void LoadSpriteAndAddList(string spritename)
	{
		// Each new name is loaded with the value 50 and recorded, so SetVisible can raise its
		// priority and Unload can pass it to UnloadSprites.
		if(string.IsNullOrEmpty(spritename) == false)
		{
			if (m_nguiSpriteList == null)
			{
				m_nguiSpriteList = new List<string>();
			}
			if( !m_nguiSpriteList.Contains(spritename) )
			{
				LoadSprite(spritename, 50);
				m_nguiSpriteList.Add(spritename);
			}
		}
	}

	/// <summary>
	/// 初期化
	/// </summary>
	private void Init()
	{
		// プレハブ化
		m_ConfirmUi.Instantiate(gameObject);
		// Instantiates the prefab under this gameObject and caches its transform for
		// UpdateConfirmWindow and the animations.
		var trans = mTrans = m_ConfirmUi.transform;

		// 初期化
		uiUtil.SetActive(trans, false);

		//ガチャ詳細の予告ボタンは非表示
		uiUtil.SetActive(trans, "Offset/Open_Info/Button_Open2", false);

		//ウインドウのポジションは原点
		trans.localPosition = new Vector3(0.0f, 0.0f, 0.0f);

		// 選択ボタンの登録
		euiButton.AddTouchEventOnce(trans, "Offset/Button_Back", new EarthUIButton.TouchAction(OnTouchBack));
		// Button_Back gets a one-shot touch handler and is registered as the back button. The open
		// and gem buttons keep their handlers for repeated taps.
		euiButton.SetBackButton(trans, "Offset/Button_Back");

		euiButton.AddTouchEvent(trans, "Offset/Open_Info/Button_Open1", new EarthUIButton.TouchAction(OnTouchOpenOnce));
		euiButton.AddTouchEvent(trans, "Offset/Open_Info/Button_Gem", new EarthUIButton.TouchAction(OnTouchBuyGem));

		// アニメ初期化
		uiUtil.InitAnim(trans, new string[] {
			"idle_out",
			"open",
			"close"
		});

		//------------------------------------
		// 戻るボタン
		uiUtil.SetLabelMsg(trans, "Offset/Button_Back/Back_Label", "SYS_BACK");
		//Open
		uiUtil.SetLabelMsg(trans, "Offset/Open_Info/Button_Open1/Label", "SYS_GACYA_OPEN");
		//ジェムを買う
		uiUtil.SetLabelMsg(trans, "Offset/Open_Info/Button_Gem/Label", "SYS_GACYA_BUY_GEM");
	}

	/// <summary>
	/// 確認画面の中身を更新
	/// </summary>
	private void UpdateConfirmWindow()
	{
		// Every element is looked up first. The window sprites, the back button and the open
		// button are null-checked further down.
		EarthUISprite window1 = euiLayoutBase.FindComponent<EarthUISprite>(
									mTrans,	"Offset/Popup_Window/Message_Win");
		EarthUISprite window2 = euiLayoutBase.FindComponent<EarthUISprite>(
									mTrans,	"Offset/Popup_Window/Message_InsideWin");
		Transform back = mTrans.FindChild("Offset/Button_Back");
		Transform button1 = mTrans.FindChild("Offset/Open_Info/Button_Open1");
		Transform button2 = mTrans.FindChild("Offset/Open_Info/Button_Gem");
		Transform label3 = mTrans.FindChild("Offset/Open_Info/Label3");
		// The banner and icon sprites are named after the gacha id and the purchase item id that
		// Load requested.
		uiUtil.SetSprite(mTrans, "Offset/Banner", GacyaId);
		uiUtil.SetSprite(mTrans, "Offset/Open_Info/Icon", PurchaseId);
		uiUtil.SetSprite(mTrans, "Offset/Open_Info/Icon", PurchaseId);
		//プレイヤの所持している値段 / ガチャの値段
		SingletonMonoBehaviour<msgMng>.instance.InsertMsg("item", PurchaseId, eMsgKind.Item);
		// The owned count of the purchase item is inserted as num before the SYS_GACYA_ITEM_NUM
		// label is set.
		SingletonMonoBehaviour<msgMng>.instance.InsertMsg("num", SingletonMonoBehaviour<dbUser>.instance.CountItem(PurchaseId));
		SingletonMonoBehaviour<msgMng>.instance.InsertMsg("unit", Earth.Item.GetUnitMsgID(PurchaseId), eMsgKind.Item);
		//ガチャの所持している値段
		uiUtil.SetLabelMsg(mTrans, "Offset/Open_Info/Label1", "SYS_GACYA_ITEM_NUM");

		//A end
		if(GacyaType == "A")
		{
			// Type A inserts the price as num2 for SYS_GACYA_EXEC_INFO. The other branch also
			// inserts the draw count as num and uses SYS_GACYA_EXEC_INFO_MULTIPLE.
			SingletonMonoBehaviour<msgMng>.instance.InsertMsg("item", PurchaseId, eMsgKind.Item);
			SingletonMonoBehaviour<msgMng>.instance.InsertMsg("num2", GacyaPrice);
			SingletonMonoBehaviour<msgMng>.instance.InsertMsg("unit", Earth.Item.GetUnitMsgID(PurchaseId), eMsgKind.Item);
			uiUtil.SetLabelMsg(mTrans, "Offset/Open_Info/Label2", "SYS_GACYA_EXEC_INFO");
		}
		//B start
		else
		{
			SingletonMonoBehaviour<msgMng>.instance.InsertMsg("num", GacyaCnt);
			SingletonMonoBehaviour<msgMng>.instance.InsertMsg("item", PurchaseId, eMsgKind.Item);
			SingletonMonoBehaviour<msgMng>.instance.InsertMsg("num2", GacyaPrice);
			SingletonMonoBehaviour<msgMng>.instance.InsertMsg("unit", Earth.Item.GetUnitMsgID(PurchaseId), eMsgKind.Item);
			uiUtil.SetLabelMsg(mTrans, "Offset/Open_Info/Label2", "SYS_GACYA_EXEC_INFO_MULTIPLE");
		}

		//所持ポイント数
		int itemNum = SingletonMonoBehaviour<dbUser>.instance.CountItem(PurchaseId);

		//十分持ってる場合
		if(itemNum >= GacyaPrice)
		{
			//ウインドウサイズ調整
			if(window1 != null)
			{
				// Equality counts as affordable. Owning 300 against a price of 300 takes this
				// branch, with a 540/370 window and the back button at y -150.
				window1.SetDimensions(window1.width, 540);
			}
			if(window2 != null)
			{
				window2.SetDimensions(window2.width, 370);
			}

			//戻るボタンの位置変更
			if(back != null)
			{
				back.localPosition = new Vector3(-180, -150, 0.0f);
			}
			if(button1 != null) {
				//オープンボタンの位置変更
				button1.localPosition = new Vector3(0, -128, 0.0f);
			}

			//ボタン表示
			uiUtil.SetActive(button1, true);
			// Only the open button shows; the purchase button and the shortage label are hidden.
			uiUtil.SetActive(button2, false);
			uiUtil.SetActive(label3, false);
		}
		//持っていない場合
		else
		{
			//ウインドウサイズ調整
			if(window1 != null)
			{
				// Owning 200 against a price of 300 lands here. The window grows to 620/450, the
				// back button drops to y -190 and the open button is hidden.
				window1.SetDimensions(window1.width, 620);
			}
			if(window2 != null)
			{
				window2.SetDimensions(window2.width, 450);
			}

			//戻るボタンの位置変更
			if(back != null)
			{
				back.localPosition = new Vector3(-180, -190, 0.0f);
			}
			if(button1 != null) {
				//オープンボタンの位置変更
				button1.localPosition = new Vector3(0, -128, 0.0f);
			}

			//ジェムボタン表示
			uiUtil.SetActive(button1, false);
			// Label3 shows the SYS_GACYA_NOT_ENOUGH message in red, with the item inserted just
			// before it.
			uiUtil.SetActive(button2, true);
			uiUtil.SetActive(label3, true);

			SingletonMonoBehaviour<msgMng>.instance.InsertMsg("item", PurchaseId, eMsgKind.Item);
			uiUtil.SetLabelMsg(label3, "SYS_GACYA_NOT_ENOUGH");
			uiUtil.SetLabelColor(label3, new nguiColor(255, 40, 40));
		}

		//ジェム以外はジェム購入ボタンを出さない
		if(PurchaseId != "ITMG0002")
		{
			// Runs after both branches, so for any purchase id other than "ITMG0002" Button_Gem
			// stays hidden even when the balance is short, leaving only the back button.
			uiUtil.SetActive(button2, false);
		}
	}

	//--------------------------------------------------------------
	/// <summary>
	/// 戻るボタン
	/// </summary>
	/// <param name="obj"></param>
	private void OnTouchBack(GameObject obj)
	{
		// Ignored while a request is pending, so the window cannot close while a reply is
		// outstanding.
		if(isConnect)
		{
			return;
		}

		EndScene();
	}

	/// <summary>
	/// ジェム購入ボタン
	/// </summary>
	/// <param name="obj"></param>
	private void OnTouchBuyGem(GameObject obj)
	{
		if(isConnect)
		{
			return;
		}

		// Opens the shop with a callback that reruns UpdateConfirmWindow, so the layout is checked
		// again against the new balance.
		Earth.GemShop.Open(() => UpdateConfirmWindow());
	}

	/// <summary>
	/// オープンボタン
	/// </summary>
	/// <param name="obj"></param>
	public void OnTouchOpenOnce(GameObject obj)
	{
		if(isConnect)
		{
			return;
		}

		GacyaExec();
	}

	//--------------------------------------------------------------------------------
	/// (ブロック)
	/// <summary>
	/// ガチャする直前のリクエスト
	/// </summary>
	private void GacyaExec()
	{
		//ブロック
		bool isEmptyItem = SingletonMonoBehaviour<dbUser>.instance.IsItemCategoryFull(
																eITEMCATEGORY.MATERIAL);
		// If either category reports full, the draw is not sent. Touch input stays enabled in that
		// case, because canTouch has not been changed yet.
		bool isEmptyRice = SingletonMonoBehaviour<dbUser>.instance.IsItemCategoryFull(
																eITEMCATEGORY.GACHA_TICKET);
		//アイテムか食糧のどっちかの上限いっぱいのため通信できない
		if(isEmptyItem || isEmptyRice)
		{
			return;
		}

		//通信がスタートしたのでお引つけ
		//ガチャが終わったらシーンボタンマネージャーで制御できるようなる
		SingletonMonoBehaviour<nguiMng>.instance.canTouch = false;

		// When OnOneMoreAction is set, that callback takes the place of the request; canTouch has
		// already been set to false by then.
		if(OnOneMoreAction == null)
		{
			RequestGacyaExec(false, GacyaType);
		}
		else
		{
			OnOneMoreAction();
		}
	}

	/// (ブロック)
	/// <summary>
	/// ガチャ実行処理
	/// </summary>
	/// <param name="isOneMore">もう一回引くか</param>
	/// <param name="gacyaType">Aの上限のガチャか、Bの上限ガチャか</param>
	private void RequestGacyaExec(bool isOneMore, string gacyaType)
	{
		// Marked CONNECT before sending, so isConnect blocks the buttons until the callback
		// replaces the state.
		m_eStateList[eRequest.EXEC] = eState.CONNECT;
		SingletonMonoBehaviour<SessionMng>.instance.MysteryOpen(
			new CBCommData((data) =>
			{
				// On success the state returns to NONE. The purchase item count is then lowered
				// locally by GacyaPrice (300 owned at price 300 leaves 0), and non-empty result
				// lists are shuffled before the sequence starts.
				if(data.IsSuccess())
				{
					//通信終了
					m_eStateList[eRequest.EXEC] = eState.NONE;

					// A handled response stops after showing data.response in a dialog, so nothing
					// is deducted and no draw starts.
					if(data.handling)
					{
						// お知らせウインドウ
						SingletonMonoBehaviour<nguiMng>.instance.canTouch = true;
						Earth.Dialog.Disp(data.response);
						return;
					}

					//ガチャの結果取得
					m_GetInfo = SessionUtil.JsonToMysteryOpen(data);

					//使用したチケット分の数値計算
					SingletonMonoBehaviour<dbUser>.instance.AddItem(PurchaseId, -GacyaPrice, 0);

					//ガチャを行ったら、アイテムの結果をシャッフルする
					if(m_GetInfo.idList.Count > 0)
					{
						//シャッフル処理してる
						uiUtil.Shuffle(m_GetInfo.idList);
					}

					//ガチャ演出登録はSingletonMonoBehaviourでコルーチン制御してるので一回だけでいい
					//もう一回から呼ばれてる
					if(isOneMore)
					{
						// A one-more draw skips GacyaSetup, leaves the current scenes as they are
						// and starts the sequence directly.
						OnBaseMagicEffectEnd();
					}
					//通常実行時は画面を片付けてから演出開始
					else
					{
						// A normal draw first hides or ends the surrounding screens, this scene
						// included, and then starts the sequence.
						GacyaSetup();
						OnBaseMagicEffectEnd();
					}

					// フレチュチュのガチャ開封か?
					if( GacyaId == Earth.GacyaSession.TutorialGacyaID )
					{
						// チュチュガチャを開封フラグを更新
						SingletonMonoBehaviour<dbUser>.instance.userFlags.Set( eFLAGID.TUTORIAL_GACYA, true );
					}
				}
				else
				{
					// On failure touch input is restored and the state becomes FAILED, which no
					// longer counts as connecting, so the buttons respond again.
					SingletonMonoBehaviour<nguiMng>.instance.canTouch = true;
					//リクエストが失敗したので、ボタン切り替えは行われない
					m_eStateList[eRequest.EXEC] = eState.FAILED;
				}
			})
			, GacyaId
			, gacyaType
		);
	}

	/// <summary>
	/// ガチャを実行するための準備
	/// </summary>
	private void GacyaSetup()
	{
		//上部、下部ウインドウ消える
		SingletonMonoBehaviour<nguiMng>.instance.DispOffScene<euiTopStatus>();
		SingletonMonoBehaviour<nguiMng>.instance.DispOffScene<euiTopMenu>();

		// フレチュチュガチャは一回目を引けば終了なので､土台は残す
		if( GacyaId == Earth.GacyaSession.TutorialGacyaID )
		{
			// For the tutorial gacha id the top screen is only hidden and kept; every other id
			// ends it.
			SingletonMonoBehaviour<nguiMng>.instance.DispOffScene<euiGacya>();
		}
		//ガチャ終了ボタン
		else
		{
			SingletonMonoBehaviour<nguiMng>.instance.EndScene<euiGacya>();
		}

		//ガチャアイテム購入要求ステータスからの脱退
		SingletonMonoBehaviour<nguiMng>.instance.EndScene<euiGacyaConfirm>();
	}

	/// (ブロック)
	/// <summary>
	/// ガチャ演出スタート処理
	/// </summary>
	private void OnBaseMagicEffectEnd()
	{
		//リクエスト終了
		SingletonMonoBehaviour<nguiMng>.instance.canTouch = true;

		//ガチャの演出開始
		SingletonMonoBehaviour<GacyaMng>.instance.StartGacyaScene(m_GetInfo, GacyaId, (PurchaseId == "ITMG0007"));
	}

	/// <summary>
	/// ガチャ1回or5回オープン押したとき
	/// </summary>
	public void OneMoreRequestGacyaExec()
	{
		// Used by GacyaConfirm.OneMore. It sends the request with isOneMore true and the stored
		// GacyaType, without GacyaExec's category checks or the buttons' isConnect guard.
		RequestGacyaExec(true, GacyaType);
	}
}
