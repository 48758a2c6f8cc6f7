/*
 * Wraps the multiplayer screens in static helpers, and implements the screen where the party
 * adjusts its food and drink. Scene, Session and GPS look up the euiMulti scene through nguiMng
 * and forward to it, or do nothing when it is absent. Session.Close unwinds a session in order:
 * close the room if this user is host, reset member slots, refresh faces, keep music going, clear
 * MultiPlayMng, then optionally end every multiplayer screen. euiMultiFoodResetting loads its UI
 * and two sub-scenes, initializes them after loading, and reports the decide button through
 * OnEndAction.
 */
using UnityEngine;
using System.Collections;

namespace Earth
{
	namespace Multi
	{
		/// <summary>
		/// Most helpers here fetch euiMulti via GetScene and silently skip the call when that scene
		/// is not running.
		/// </summary>
		public static class Scene
		{
			/// <summary>
			/// With isBack the scenes already exist and only need showing again, ending on the play
			/// screen. Otherwise each scene is created if missing, started, and shown.
			/// </summary>
			public static void DispTop(bool isBack)
			{
				if (isBack)
				{
					// 戻ってきたときはマルチプレイのトップ画面から再開
					SingletonMonoBehaviour<nguiMng>.instance.DispScene<euiMulti>();//自身を先に戻す
					SingletonMonoBehaviour<nguiMng>.instance.DispScene<euiMultiModel>();
					SingletonMonoBehaviour<nguiMng>.instance.DispScene<euiMultiTop>();
					SingletonMonoBehaviour<nguiMng>.instance.DispScene<euiMultiPlay>();
				}
				else
				{
					// トップ画面表示
					euiMulti euiMulti = SingletonMonoBehaviour<nguiMng>.instance.AddMissingScene<euiMulti>();
					if (euiMulti)
					{
						euiMulti.StartScene();
						euiMulti.Disp();
					}

					euiMultiModel euiMultiModel = SingletonMonoBehaviour<nguiMng>.instance.AddMissingScene<euiMultiModel>();
					if (euiMultiModel)
					{
						euiMultiModel.StartScene();
						euiMultiModel.Disp();
					}

					euiMultiTop euiMultiTop = SingletonMonoBehaviour<nguiMng>.instance.AddMissingScene<euiMultiTop>();
					if (euiMultiTop)
					{
						euiMultiTop.StartScene();
						euiMultiTop.Disp();
					}

					euiMultiLobby euiMultiLobby = SingletonMonoBehaviour<nguiMng>.instance.AddMissingScene<euiMultiLobby>();
					// The lobby is only started here, not shown; LobbyOpen displays it later
					// together with the model scene.
					if(euiMultiLobby != null)
					{
						euiMultiLobby.StartScene();
					}
				}
			}
			/// <summary>
			/// Hides the top-level screens, with euiMulti, the base scene, hidden last.
			/// </summary>
			public static void DispOffTop()
			{
				// トップ画面非表示
				SingletonMonoBehaviour<nguiMng>.instance.DispOffScene<euiMultiModel>();
				SingletonMonoBehaviour<nguiMng>.instance.DispOffScene<euiMultiLobby>();
				SingletonMonoBehaviour<nguiMng>.instance.DispOffScene<euiMultiTop>();
				SingletonMonoBehaviour<nguiMng>.instance.DispOffScene<euiMultiPlay>();
				SingletonMonoBehaviour<nguiMng>.instance.DispOffScene<euiMulti>();
			}
			public static void LobbyOpen()
			{
				SingletonMonoBehaviour<nguiMng>.instance.DispScene<euiMultiModel>();
				SingletonMonoBehaviour<nguiMng>.instance.DispScene<euiMultiLobby>();
			}
			/// <summary>
			/// Ends every multiplayer screen, then refreshes the top menu so it reflects leaving
			/// multiplayer.
			/// </summary>
			public static void End()
			{
				SingletonMonoBehaviour<nguiMng>.instance.EndScene<euiMulti>();
				SingletonMonoBehaviour<nguiMng>.instance.EndScene<euiMultiFoodResetting>();
				SingletonMonoBehaviour<nguiMng>.instance.EndScene<euiMultiFoodSelect>();
				SingletonMonoBehaviour<nguiMng>.instance.EndScene<euiMultiFoodSetEffect>();
				SingletonMonoBehaviour<nguiMng>.instance.EndScene<euiMultiLobby>();
				SingletonMonoBehaviour<nguiMng>.instance.EndScene<euiMultiModel>();
				SingletonMonoBehaviour<nguiMng>.instance.EndScene<euiMultiPlay>();
				SingletonMonoBehaviour<nguiMng>.instance.EndScene<euiMultiReady>();
				SingletonMonoBehaviour<nguiMng>.instance.EndScene<euiMultiSetting>();
				SingletonMonoBehaviour<nguiMng>.instance.EndScene<euiMultiSelectList>();
				SingletonMonoBehaviour<nguiMng>.instance.EndScene<euiMultiStampSetting>();
				SingletonMonoBehaviour<nguiMng>.instance.EndScene<euiMultiStampWindow>();
				SingletonMonoBehaviour<nguiMng>.instance.EndScene<euiMultiStampWindow>();
				SingletonMonoBehaviour<nguiMng>.instance.EndScene<euiMultiTop>();
				SingletonMonoBehaviour<nguiMng>.instance.EndScene<euiStamp>();
				SingletonMonoBehaviour<nguiMng>.instance.EndScene<euiStampList>();
				SingletonMonoBehaviour<nguiMng>.instance.EndScene<euiMemberView>();//マップに戻ったときIconが有効になる
				SingletonMonoBehaviour<nguiMng>.instance.EndScene<euiDialogLabel>();
				// メニュー更新
				SingletonMonoBehaviour<euiSceneMng>.instance.UpdateTopMenu();
			}
			/// <summary>
			/// Ends only the in-play and settings screens; euiMulti, the top, lobby and model
			/// scenes stay alive so play can return to them.
			/// </summary>
			public static void ReturnTop()
			{
				SingletonMonoBehaviour<nguiMng>.instance.EndScene<euiMultiPlay>();
				SingletonMonoBehaviour<nguiMng>.instance.EndScene<euiMultiSetting>();
				SingletonMonoBehaviour<nguiMng>.instance.EndScene<euiMultiSelectList>();
				SingletonMonoBehaviour<nguiMng>.instance.EndScene<euiMultiStampSetting>();
				SingletonMonoBehaviour<nguiMng>.instance.EndScene<euiMultiStampWindow>();
				SingletonMonoBehaviour<nguiMng>.instance.EndScene<euiMultiStampWindow>();
			}
			public static void SetStoryLeaderId(string userCode)
			{
				euiMulti con = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiMulti>();

				if(con != null)
				{
					con.StoryLeader = userCode;
				}
			}
			/// <summary>
			/// Returns null when euiMulti is not running, as well as when no leader was set.
			/// </summary>
			public static string GetStoryLeaderId()
			{
				string userCode = null;

				euiMulti con = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiMulti>();

				if(con != null)
				{
					userCode = con.StoryLeader;
				}

				return userCode;
			}
			public static void ShareBaggage()
			{
				euiMulti con = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiMulti>();

				if(con != null)
				{
					con.SendBaggageUpdate(true);
				}
			}
			/// <summary>
			/// Returns null instead of an empty list when euiMulti is absent, so callers must
			/// check.
			/// </summary>
			public static System.Collections.Generic.List<string> GetBaggageFood()
			{
				euiMulti con = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiMulti>();

				if(con != null)
				{
					return con.GetPartyBaggageFood();
				}

				return null;
			}
			public static void MissionStart()
			{
				euiMulti con = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiMulti>();

				if(con != null)
				{
					con.SendMissionStart();
				}
			}
			public static void SetPartyOrder(int partyOrder)
			{
				euiMulti con = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiMulti>();

				if(con != null)
				{
					con.charaOrder = partyOrder;
				}
			}
			public static void OnMultiLeaveDialog(int err)
			{
				euiMulti con = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiMulti>();

				if(con != null)
				{
					con.MultiErrorEnd(eMULTI_LEAVE_ERROR.LEAVE);
				}
			}
		}

		/// <summary>
		/// Session entry points; Connect forwards to euiMulti only while that scene exists.
		/// </summary>
		public static class Session
		{
			public static void Connect(string en, bool isHost)
			{
				euiMulti con = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiMulti>();

				if(con != null)
				{
					con.Connect(en, isHost);
				}
			}

			/// <summary>
			/// Tears down a multiplayer session. Host data and the room name are read before
			/// MultiPlayMng.Close and Clear run at the end, because those calls reset them.
			/// </summary>
			public static void Close(bool bEnd = true)
			{
				// ここでリーダーマルチを切る

				string userCode = SingletonMonoBehaviour<dbUser>.instance.GetUserCode();

				// Only the host closes the room; other members just leave locally.
				PlayerInfo host = SingletonMonoBehaviour<MultiPlayMng>.instance.GetHostPlayer();
				// 解散（自分がリーダーだった場合）
				if(host != null && host.userCode == SingletonMonoBehaviour<dbUser>.instance.GetUserCode())
				{
					SingletonMonoBehaviour<SessionMng>.instance.MultibattleCloseRoom(null, SingletonMonoBehaviour<MultiPlayMng>.instance.sRoomName);
				}

				// プレイヤー装備一時情報クリア
				for(int i = 0; i < 4; ++i)
				{
					// Party slots are read as GetMember(1, 1..4). Temporary equipment is cleared
					// only for other users' slots with a non-empty user id.
					entityMember mem = SingletonMonoBehaviour<dbMember>.instance.GetMember(1, 1 + i);
					if(mem != null && mem.userid != userCode && !string.IsNullOrEmpty(mem.userid))
					{
						// ユーザー装備情報も一時修正分クリア
						SingletonMonoBehaviour<dbUser>.instance.ClearUserEquipment(mem.userid);
					}
				}

				// いろんな情報をクリア
				for(int i = 0; i < 4; ++i)
				{
					// 自分以外のメンバー
					entityMember mem = SingletonMonoBehaviour<dbMember>.instance.GetMember(1, 1 + i);
					if(mem != null)
					{
						// Another user's slot gets partyorder 5 + i, so slot i = 2 becomes 7.
						if(mem.userid != userCode)
						{
							// マルチプレイのパーティICONを「**様」に
							mem.partyorder = 5 + i;	//他のユーザーが入っていれば「？？？？様」
						}
						else
						{
							// The own slot leaves the party and takes back its place in the member
							// list: the first entry j with the same characterId gives partyorder j
							// + 1. If no entry matches, partyorder is unchanged.
							mem.partynum = 0;
							for(int j = 0; j < SingletonMonoBehaviour<dbMember>.instance.Count(); ++j)
							{
								if(SingletonMonoBehaviour<dbMember>.instance.Get(j).characterId == mem.characterId)
								{
									mem.partyorder = j + 1;
									break;
								}
							}
						}
					}
				}
				// Slots from GetMember(0, 1..4) get partynum 1, restoring the placeholder icons.
				for(int i = 0; i < 4; ++i)
				{
					// 「？～様」ICONクリア
					entityMember mem = SingletonMonoBehaviour<dbMember>.instance.GetMember(0, 1 + i);
					if(mem != null)
					{
						mem.partynum = 1;
					}
				}
				// Marks the avatars for redraw after the party changes above.
				dispAvatar.SetDirty();

				// 顔画像更新
				for(int i = 1; i <= GAMEDEFINE.PARTY_MEMBER_MAX; i++)
				{
					// Reloads each party slot's face image so faces from the session are replaced.
					entityMember member = SingletonMonoBehaviour<dbMember>.instance.GetMember(1, i);
					if(member != null)
					{
						member.UnloadFaceImage();
						member.UpdateFaceImage();
					}
				}

				// BGM再生
				if (!SingletonMonoBehaviour<SoundMng>.instance.IsPlayingBGM())
				{
					// Music restarts only when nothing is playing, so a running track is not cut
					// off.
					SingletonMonoBehaviour<SoundMng>.instance.PushBGM("bgmEARTH", false, 1100);

				}

				SingletonMonoBehaviour<MultiPlayMng>.instance.Close();
				SingletonMonoBehaviour<MultiPlayMng>.instance.Clear();

				// 各種マルチプレイ画面を終了する
				if(bEnd == true)
				{
					// Passing false keeps the multiplayer screens open while the session data is
					// already cleared.
					Earth.Multi.Scene.End();
				}
			}
		}

		public static class GPS
		{
			public static void Set(bool isUse)
			{
				euiMulti con = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiMulti>();

				if(con != null)
				{
					// Stores the flag inverted: true becomes 0 and false becomes 1.
					con.Gps = isUse ? 0 : 1;
				}
			}
			public static int Is()
			{
				euiMulti con = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiMulti>();

				if(con != null)
				{
					return con.Gps;
				}

				// 2 is the third state, meaning no euiMulti scene is running.
				return 2;
			}
			/// <summary>
			/// Coroutine that reports through Callback whether the location service could start.
			/// Every exit calls Callback once and stops the service if it was started.
			/// </summary>
			public static IEnumerator Search(System.Action<bool> Callback)
			{
			   // ロケーションを使用しているかチェックする
			   if (Input.location.isEnabledByUser == false)
			   {
					// 使用不可
				  Callback(false);
				  yield break;
			   }

			   // ロケーションサービスを開始する
			   Input.location.Start();

			   // 初期化が完了するまで30秒間待つ
			   int maxWait = 30;
			   // Polls once a second for up to 30 seconds while the service is still initializing.
			   while (Input.location.status == LocationServiceStatus.Initializing && maxWait > 0)
			   {
				  yield return new WaitForSeconds(1);
				  maxWait--;
			   }

			   // タイムアウト
			   if (maxWait < 1)
			   {
				  Callback(false);

				  Input.location.Stop();

				  yield break;
			   }

			   // 接続失敗
			   if (Input.location.status == LocationServiceStatus.Failed)
			   {
					// サービス終了
				  Callback(false);

				  Input.location.Stop();
				  yield break;
			   }
			   else
			   {
				// 更新一回見て終了
				  Callback(true);
				  // On success the service is stopped right after the callback, so GetLocation
				  // should be read from inside that callback.
				  Input.location.Stop();

				  yield break;
			   }
		   }
		   /// <summary>
		   /// Reads Input.location.lastData; the values mean something only after Search has
		   /// reported true.
		   /// </summary>
		   public static void GetLocation(out float flat, out float flon)
		   {
				// 取得した位置情報
				flat = Input.location.lastData.latitude;
				flon = Input.location.lastData.longitude;
		   }
	   }
   }
}

// マルチプレイ飲食物調整画面
public class euiMultiFoodResetting : euiScene
{
	// トップ画面
	private nguiObject m_TopUi = null;
	// 選択表示制御クラス
	private euiMultiFoodSelect m_SelectUi = null;
	// エフェクト制御クラス
	private euiMultiFoodSetEffect m_EffectUi = null;
	// 表示制御コルーチン管理変数
	System.Collections.IEnumerator m_DispWaitCor;

	// 決定が押されたときに呼ぶアクション
	public System.Action<GameObject> OnEndAction = null;

	// シーン破棄時の後処理
	protected override void FinalizeScene()
	{
		// オブジェクトリソースの破棄
		Unload();
	}
	// シーン制御メッソド
	protected override IEnumerator SceneMain()
	{
		// 画面サイズに合わせてスケールを設定
		this.m_transform.localScale = new Vector3(uiUtil.screenScale,uiUtil.screenScale, uiUtil.screenScale);
		// DispWait polls isInit, so display holds back until Init below finishes.
		isInit = false;

		// ゲームシーンに利用するリソースを取得
		Load();

		// 画像の読み込み待ち
		if(!m_TopUi.isLoaded)
		{
			// コルーチン終了まで待機
			yield return WaitLoadObject(m_TopUi);
		}

		// エラーチェック
		if(m_TopUi.isError)
		{
			// シーンを終了する
			EndScene();
			// On a load error the scene ends without running Init, so isInit stays false.
			yield break;
		}

		// 初期化
		Init();
		isInit = true;
	}
	// 表示・非表示切り替え
	protected override void SetVisible(bool visible)
	{
		// 値が違わなければ
		if(m_visible == visible) return;
		// Repeated calls with the same value return early and start no second fade or animation.
		m_visible = visible;

		// 表示の時
		if(visible == true)
		{
			// Raises the top UI's load priority because it is about to be shown.
			ChangeLoadPriority(m_TopUi);
			// 表示コルーチンを登録
			if(m_DispWaitCor == null)
			{
				// At most one DispWait runs; the field is cleared when it finishes or is stopped.
				m_DispWaitCor = DispWait();
				CoroutineMng.Start(m_DispWaitCor);
			}
		}
		else
		{
			// 表示コルーチンの停止
			if(m_DispWaitCor != null)
			{
				// Stops a pending display so hiding cannot be overtaken by a late open.
				CoroutineMng.Stop(m_DispWaitCor);
				m_DispWaitCor = null;
			}
			// 表示オフ
			DispOffWait();
		}
	}
	// 画面表示
	private IEnumerator DispWait()
	{
		// フェードの後に表示
		SingletonMonoBehaviour<nguiMng>.instance.FadeOut(this, 1.0f, 0.375f);
		while(isInit == false) yield return null;

		// アニメーション開始
		uiUtil.PlayAnim(m_TopUi.transform, "open");
		// The sub-scenes are shown only after the top UI's open animation starts.
		m_SelectUi.Disp();
		m_EffectUi.Disp();

		// 表示コルーチンの終了
		m_DispWaitCor = null;
	}
	// 画面表示OFF
	private void DispOffWait()
	{
		// Hides everything immediately and fades back in; nothing here waits.
		m_SelectUi.DispOff();
		m_EffectUi.DispOff();
		uiUtil.PlayAnim(m_TopUi.transform, "close");
		uiUtil.SetActive(m_TopUi, false);
		SingletonMonoBehaviour<nguiMng>.instance.FadeIn(this, 0.375f);
	}
	// アクティブチェック
	public override bool IsActive()
	{
		return uiUtil.IsActive(m_TopUi);
	}
	// シーンに必要なモジュールの読み込み処理
	private void Load()
	{
		// Each resource is created only when missing, so repeated Load calls do not duplicate it.
		if(m_TopUi == null) m_TopUi = LoadObject("Dungeon_UI_2");
		// マルチプレイ飲食物選択このシーン専用のユーザーインターフェース
		if(m_SelectUi == null)
		{
			// Sub-scenes get renderQueue offsets of +10 and +30, which keeps them ordered relative
			// to this scene and to each other.
			m_SelectUi = SingletonMonoBehaviour<nguiMng>.instance.StartMissingScene<euiMultiFoodSelect>();
			// 描画順を設定
			m_SelectUi.renderQueue = renderQueue + 10;
		}
		// マルチプレイ飲食物演出このシーン専用のユーザーインターフェース
		if(m_EffectUi == null)
		{
			m_EffectUi = SingletonMonoBehaviour<nguiMng>.instance.StartMissingScene<euiMultiFoodSetEffect>();
			// 描画順を設定
			m_EffectUi.renderQueue = renderQueue + 30;
		}
	}
	// シーンに必要なモジュールの破棄処理
	private void Unload()
	{
		// Sub-scenes started in Load are ended together with this scene.
		m_SelectUi.EndScene();
		m_EffectUi.EndScene();

		// モジュール解放
		DestroyObject(ref m_TopUi);
	}
	// 入力や表示などの初期化処理等
	private void Init()
	{
		// The top UI is instantiated under this object and kept hidden until DispWait plays
		// "open".
		m_TopUi.Instantiate(this.gameObject);
		Transform node = m_TopUi.transform;

		// 一度非表示
		uiUtil.SetActive(node, false);

		// 基準位置の調整
		node.localPosition = new Vector3(0,0);

		// The header and OK button are moved to fixed positions, 385 above and 360 below the
		// centre.
		Transform offset = node.FindChild("Head_Offset");
		offset.localPosition = new Vector3(0,385);
		Transform label_back = node.FindChild("Btn_OK");
		label_back.localPosition = new Vector3(0,-360);

		// Only the header is shown; the other parts of the shared layout are hidden for this
		// screen.
		uiUtil.SetActive(node, "Head_Offset", true);
		uiUtil.SetActive(node, "Offset", false);
		uiUtil.SetActive(node, "Txt_Label", false);
		uiUtil.SetActive(node, "Btn_Update", false);
		uiUtil.SetActive(node, "Button_Back", false);

		// 閉じる
		euiButton.AddTouchEventOnce(node, "Btn_OK", OnTouchDecide);
		// The back button is mapped to OK, so going back acts like pressing decide.
		euiButton.SetBackButton(node, "Btn_OK");

		uiUtil.InitAnim(node, new string[]{"idle_out", "open", "close"});

		// 飲食物選択時の警告文を変更
		uiUtil.SetLabelMsg(node, "Head_Offset/Head_Label", "SYS_MULTI_FOOD_CONFIRM");
	}
	// 飲食物の選択情報を変更したら呼ぶ
	public void UpdateFood()
	{
		// 飲食物選択欄の更新
		if(m_SelectUi != null) m_SelectUi.UpdateFoodInfo();
		// 演出情報の更新
		if(m_EffectUi != null) m_EffectUi.UpdateFoodSetEffect();
	}
	// 決定が押されたら
	private void OnTouchDecide(GameObject obj)
	{
		// Passes the touched button object to the caller; with no action set, nothing happens.
		if(OnEndAction != null) OnEndAction(obj);
	}
}
