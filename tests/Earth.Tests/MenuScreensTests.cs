using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using UnityEngine;
using Xunit;

namespace Earth.Tests
{
	public class MenuScreensTests
	{
		// The scene's roots the screens stand on: the managers on "System" and nguiMng's prefabs, as the host sets them.
		static void LoadScene()
		{
			EngineLoop.Reset();
			GameObject system = new GameObject("System");
			system.SetActive(false);
			// Without the hidden module its manager fails first, as at boot, and the game's reads of it answer null.
			system.AddComponent<DynamicScriptMng>();
			system.AddComponent<system>();
			system.AddComponent<SessionMng>();
			system.AddComponent<msgMng>();
			nguiMng ngui = system.AddComponent<nguiMng>();
			ngui.prefabUI = Program.UIPrefab();
			ngui.prefabPanel = GameObject.CreatePlaceholder("Panel");
			ngui.prefabFade = GameObject.CreatePlaceholder("Fade");
			ngui.prefabSprite = GameObject.CreatePlaceholder("Sprite");
			system.AddComponent<euiSceneMng>();
			system.AddComponent<ExternalMng>();
			system.SetActive(true);
			EngineLoop.RunFrame();
		}

		// Runs frames until the condition holds; each frame gives the loopback reply a moment of real time, more while a
		// request is on the wire, so that it arrives within the game's timeout however busy the machine is.
		static bool RunUntil(Func<bool> done, int maxFrames = 1500)
		{
			for (int i = 0; i < maxFrames && !done(); i++)
			{
				EngineLoop.RunFrame();
				Thread.Sleep(SingletonMonoBehaviour<SessionMng>.instance.isConnecting ? 5 : 1);
			}
			return done();
		}

		/// <summary>The game server on 127.0.0.1: answers each request with the next reply, in the order the game sends them.</summary>
		sealed class Server : IDisposable
		{
			readonly HttpListener m_listener = new HttpListener();
			readonly Queue<string> m_replies = new Queue<string>();
			public readonly List<Dictionary<string, object>> Requests = new List<Dictionary<string, object>>();
			public readonly string Url;

			public Server()
			{
				TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
				probe.Start();
				int port = ((IPEndPoint)probe.LocalEndpoint).Port;
				probe.Stop();
				Url = "http://127.0.0.1:" + port + "/";
				m_listener.Prefixes.Add(Url);
				m_listener.Start();
				m_listener.BeginGetContext(OnContext, null);
			}

			// A reply of the game server: success, the version check passed, the server's clock, and the fields given.
			public void Reply(string fields)
			{
				lock (m_replies)
				{
					m_replies.Enqueue(Envelope(fields.Substring(1, fields.Length - 2)));
				}
			}

			static string Envelope(string fields)
			{
				string head = "{\"status\":\"0\",\"vp\":1,\"time\":" + DateTimeOffset.UtcNow.ToUnixTimeSeconds();
				return fields.Length == 0 ? head + "}" : head + "," + fields + "}";
			}

			void OnContext(IAsyncResult ar)
			{
				HttpListenerContext ctx;
				try
				{
					ctx = m_listener.EndGetContext(ar);
				}
				catch (Exception)
				{
					return;
				}
				m_listener.BeginGetContext(OnContext, null);
				string body = new System.IO.StreamReader(ctx.Request.InputStream).ReadToEnd();
				Dictionary<string, object> param = new Dictionary<string, object>();
				foreach (string pair in body.Split('&'))
				{
					int eq = pair.IndexOf('=');
					if (eq > 0 && pair.Substring(0, eq) == "d")
					{
						// The request's parameters as the engine stand-in's encoder leaves them: hex of the JSON.
						string hex = WebUtility.UrlDecode(pair.Substring(eq + 1));
						byte[] bytes = Convert.FromHexString(hex);
						param = (Dictionary<string, object>)MiniJSON.Json.Deserialize(Encoding.UTF8.GetString(bytes));
					}
				}
				string reply;
				lock (m_replies)
				{
					Requests.Add(param);
					reply = m_replies.Count > 0 ? m_replies.Dequeue() : Envelope("");
				}
				byte[] outBytes = Encoding.UTF8.GetBytes(reply);
				ctx.Response.ContentLength64 = outBytes.Length;
				ctx.Response.OutputStream.Write(outBytes, 0, outBytes.Length);
				ctx.Response.Close();
			}

			public void Dispose()
			{
				m_listener.Close();
			}
		}

		// The game's requests go to the saved server address; the paths come from the hidden module, so they are empty.
		static Server StartServer()
		{
			Server server = new Server();
			SingletonMonoBehaviour<SessionMng>.instance.persistentData.url = server.Url;
			return server;
		}

		// A tap as the UI camera delivers it: OnClick sent to the object under the finger.
		static void Tap(Transform trans, string path)
		{
			Transform button = trans.Find(path);
			Assert.NotNull(button);
			button.gameObject.SendMessage("OnClick", SendMessageOptions.DontRequireReceiver);
		}

		static Transform FindRow(euiScene scene, string name)
		{
			return scene.GetComponentsInChildren<Transform>(true).FirstOrDefault(t => t.name == name);
		}

		[Fact]
		public void PresentBoxListsThePresentsOfTheReplyAndReceivesOne()
		{
			LoadScene();
			using (Server server = StartServer())
			{
				server.Reply("{\"presentList\":["
					+ "{\"presentId\":11,\"limitDt\":1900000000,\"title\":\"Welcome\",\"body\":\"Thanks for playing\"},"
					+ "{\"presentId\":12,\"limitDt\":1900000000,\"title\":\"Gift\",\"body\":\"A gift\",\"itemId\":\"ITMG0002\",\"cnt\":5}]}");
				server.Reply("{\"successList\":[{\"presentId\":12}]}");
				euiPresent present = nguiMng.instance.StartMissingScene<euiPresent>();
				present.OnClosePresentUIAction = () => { };
				present.Disp();

				euiSceneMng scenes = SingletonMonoBehaviour<euiSceneMng>.instance;
				euiPresentList list = null;
				Assert.True(RunUntil(() => (list = nguiMng.instance.GetScene<euiPresentList>()) != null && FindRow(list, "12") != null));
				Assert.Equal(new long[] { 11, 12 }, scenes.PresentList.Keys.ToArray());

				Tap(FindRow(list, "12"), "Offset/List_Button");
				Assert.True(RunUntil(() => !scenes.PresentList.ContainsKey(12)));
				Assert.Equal(2, server.Requests.Count);
				Assert.Equal(new List<object> { 12L }, server.Requests[1]["presentIdList"]);
				Assert.Equal(new long[] { 11 }, scenes.PresentList.Keys.ToArray());
			}
		}

		static euiLoginRewardItem[] SheetItems(euiLoginRewardSheet sheet)
		{
			// The tiles in use stand in the sheet's tables; the pool's spare tiles wait under "hidden".
			return sheet.GetComponentsInChildren<euiLoginRewardItem>(true).Where(item => item.transform.parent.name != "hidden").OrderBy(item => item.day).ToArray();
		}

		[Fact]
		public void LoginBonusSheetMarksTheReceivedDaysAndStampsToday()
		{
			TestData.WritePersistent("dbm/login_bonus_card_mast", TestData.Table(
				new object[] { "id", "CARD1", "valid", 1, "totalCnt", 5, "sortOrder", 1 }));
			TestData.WritePersistent("dbm/login_bonus_stamp_mast", TestData.Table(
				new object[] { "cardId", "CARD1", "day", 1, "valid", 1, "itemId1", "ITMG0001", "itemCnt1", 100 },
				new object[] { "cardId", "CARD1", "day", 2, "valid", 1, "itemId1", "ITMG0001", "itemCnt1", 200 },
				new object[] { "cardId", "CARD1", "day", 3, "valid", 1, "itemId1", "ITMG0002", "itemCnt1", 5 },
				new object[] { "cardId", "CARD1", "day", 4, "valid", 1, "itemId1", "ITMG0001", "itemCnt1", 400 },
				new object[] { "cardId", "CARD1", "day", 5, "valid", 1, "itemId1", "ITMG0002", "itemCnt1", 10 }));
			// The skill table always holds its "none" row, which the reward icons fall back to.
			TestData.WritePersistent("dbm/active_skill_mast", TestData.Table(new object[] { "id", "ac000" }));
			LoadScene();
			Assert.True(SingletonMonoBehaviour<dbTriggerSkill>.instance.LoadMessagePack("dbm/active_skill_mast"));
			Assert.True(SingletonMonoBehaviour<dbLoginReward>.instance.LoadMessagePack("dbm/login_bonus_stamp_mast"));
			Assert.True(SingletonMonoBehaviour<dbLoginRewardSet>.instance.LoadMessagePack("dbm/login_bonus_card_mast"));

			// The login reply's card: the third stamp of CARD1 is today's.
			bool closed = false;
			Earth.LoginUI.LoginBonus.Open(new List<Earth.Login.ApiInfo> { new Earth.Login.ApiInfo("CARD1") { totalStampCount = 3 } }, () => closed = true);

			euiLoginRewardSheet sheet = null;
			Assert.True(RunUntil(() => (sheet = nguiMng.instance.GetScenes<euiLoginRewardSheet>().FirstOrDefault(s => SheetItems(s).Length > 0)) != null));
			euiLoginRewardItem[] items = SheetItems(sheet);
			Assert.Equal(new[] { 1, 2, 3, 4, 5 }, items.Select(item => item.day));
			// The days received before are marked; today's waits for its stamp.
			Assert.Equal(new[] { true, true, false, false, false }, items.Select(item => item.isStamp));

			// The stamp, as the screen presses it after showing the card (its timings asset isn't in the project: see the report).
			Assert.Equal(3, sheet.AddStamp());
			Assert.Equal(new[] { true, true, true, false, false }, items.Select(item => item.isStamp));
			Assert.False(closed);
		}

		[Fact]
		public void PresentBoxKeepsAPresentTheServerRefusesForTheLimitAndShowsWhy()
		{
			LoadScene();
			using (Server server = StartServer())
			{
				server.Reply("{\"presentList\":["
					+ "{\"presentId\":21,\"limitDt\":1900000000,\"title\":\"Gems\",\"body\":\"Gems\",\"itemId\":\"ITMG0002\",\"cnt\":50}]}");
				// The one asked for fails: the player holds as many as allowed.
				server.Reply("{\"failList\":[{\"presentId\":21,\"status\":\"SYS_PRESENT_LIMIT_OVER\"}]}");
				euiPresent present = nguiMng.instance.StartMissingScene<euiPresent>();
				present.OnClosePresentUIAction = () => { };
				present.Disp();

				euiSceneMng scenes = SingletonMonoBehaviour<euiSceneMng>.instance;
				euiPresentList list = null;
				Assert.True(RunUntil(() => (list = nguiMng.instance.GetScene<euiPresentList>()) != null && FindRow(list, "21") != null));
				Tap(FindRow(list, "21"), "Offset/List_Button");

				Assert.True(RunUntil(() => server.Requests.Count == 2 && DialogShows("SYS_PRESENT_LIMIT_OVER")));
				Assert.Null(nguiMng.instance.GetScene<euiPresentConfirm>());
				Assert.Equal(new long[] { 21 }, scenes.PresentList.Keys.ToArray());
			}
		}

		[Fact]
		public void HomeScreenWithoutItsModelControllerEndsAndLeavesTheSceneList()
		{
			LoadScene();
			// Without the hidden module nguiMng holds no 3D model controller, so the home screen ends at once.
			nguiMng.instance.StartScene<euiPartyTop>();
			Assert.True(RunUntil(() => nguiMng.instance.GetScene<euiPartyTop>() == null, 100));
		}

		[Fact]
		public void PresentListLeftWhileItsRequestIsOnTheWireTakesTheLateReplyAndAsksAgainNextTime()
		{
			LoadScene();
			using (Server server = StartServer())
			{
				server.Reply("{\"presentList\":[{\"presentId\":31,\"limitDt\":1900000000,\"title\":\"Late\",\"body\":\"Late\"}]}");
				euiSceneMng scenes = SingletonMonoBehaviour<euiSceneMng>.instance;
				bool? answered = null;
				scenes.RequestPresentList(ret => answered = ret);
				// Leaving the party screen clears the lists while the request is on the wire.
				scenes.AllClearPresentList();

				Assert.True(RunUntil(() => answered != null));
				Assert.True(answered);
				Assert.Null(scenes.PresentList);
			}
		}

		[Fact]
		public void NoticeBoardListsTheNoticesOfTheReplyAndMarksTheUnreadOnes()
		{
			LoadScene();
			using (Server server = StartServer())
			{
				server.Reply("{\"totalResults\":2,\"entry\":["
					+ "{\"infoId\":101,\"infoCategoryId\":1,\"infoTitle\":\"Maintenance done\",\"startAt\":\"2020-01-01 10:00:00\"},"
					+ "{\"infoId\":102,\"infoCategoryId\":2,\"infoTitle\":\"New event\",\"startAt\":\"2020-01-02 10:00:00\"}]}");
				// The player has read the first one before.
				SingletonMonoBehaviour<SessionMng>.instance.persistentData.newNotice["101"] = true;
				Earth.NoticeUI.NoticeTop.Disp(false);

				euiNoticeList list = null;
				Assert.True(RunUntil(() => (list = nguiMng.instance.GetScene<euiNoticeList>()) != null && FindRow(list, "102") != null));
				RunUntil(() => false, 5);
				Transform read = FindRow(list, "101");
				Transform unread = FindRow(list, "102");
				Assert.NotNull(read);
				Assert.Equal("Maintenance done", read.Find("Offset/Panel_Set/txt_Label").GetComponent<EarthUILabel>().text);
				Assert.Equal("New event", unread.Find("Offset/Panel_Set/txt_Label").GetComponent<EarthUILabel>().text);
				Assert.False(read.Find("Offset/Panel_Set/Info_Icon/Icon_New").gameObject.activeSelf);
				Assert.True(unread.Find("Offset/Panel_Set/Info_Icon/Icon_New").gameObject.activeSelf);
				Assert.Single(server.Requests);
			}
		}

		[Fact]
		public void FriendSearchPopupShowsTheFoundUserWithTheApplyButton()
		{
			LoadScene();
			using (Server server = StartServer())
			{
				server.Reply("{\"detail\":{\"userCode\":\"U0042\",\"name\":\"Alice\",\"classId\":1,\"equipment\":\"{}\"}}");
				// The search as euiFriend makes it (the friend screen itself stops earlier, at the player's data, which
				// needs the hidden module): the popup starts loading, and the reply's user fills it.
				euiFriendPopup popup = nguiMng.instance.AddMissingScene<euiFriendPopup>();
				popup.StartScene();
				SingletonMonoBehaviour<SessionMng>.instance.FriendGetDetail(data => {
					commMember user = null;
					SessionUtil.JsonToFriendGetDetail(data, ref user);
					popup.PopupType = (int)euiFriendPopup.eType.USER;
					popup.UserInfo = user;
					popup.Disp();
				}, "U0042");

				Assert.True(RunUntil(() => popup.IsActive()));
				Transform trans = FindRow(popup, "Popup");
				Assert.Equal("Alice", trans.Find("User_Set/Name_Label").GetComponent<EarthUILabel>().text);
				Assert.True(trans.Find("Btn_Request").gameObject.activeSelf);
			}
		}

		[Fact]
		public void BaseOpensTheProductionWindowOfAPlant()
		{
			TestData.WritePersistent("dbm/recipe_mast", TestData.Table(
				new object[] { "id", "RCP_1", "valid", 1, "plantId", "PLT_ITEM" }));
			LoadScene();
			Assert.True(SingletonMonoBehaviour<dbRecipe>.instance.LoadMessagePack("dbm/recipe_mast"));

			// The town starts its plant screen; a tap on the item workshop opens it for that plant, as BasePlant does.
			BaseMng town = nguiMng.instance.AddMissingScene<BaseMng>();
			euiBase plant = null;
			Assert.True(RunUntil(() => (plant = nguiMng.instance.GetScene<euiBase>()) != null && plant.Ready));
			town.PlantID = "PLT_ITEM";
			town.SlotNo = 0;
			plant.UIOpenStart(false);
			// The production window stands under the plant screen; filling its slots reads the hidden module
			// (GAMEDEFINE.PLNAT_EXPAND_MAX), where it stops.
			Assert.True(RunUntil(() => plant.GetEuiProduct() != null));
		}

		// The dialog up shows the message of the key.
		static bool DialogShows(string key)
		{
			string text = SingletonMonoBehaviour<msgMng>.instance.GetMsg(key);
			Assert.False(string.IsNullOrEmpty(text));
			euiDialog dialog = nguiMng.instance.GetScene<euiDialog>();
			return dialog != null && dialog.GetComponentsInChildren<EarthUILabel>(true).Any(label => label.text == text);
		}

		// Opens the gem shop from the top status bar's button as the game does, on a store list of one product.
		static euiGemShop OpenGemShop(Server server)
		{
			TestData.WritePersistent("dbm/variable_mast", TestData.Table(
				new object[] { "id", "PLAYER_AGE_ADULT", "valid", 1, "i", 20 },
				new object[] { "id", "PLAYER_AGE_CHILD", "valid", 1, "i", 15 },
				new object[] { "id", "ITEM_GEM_MAX", "valid", 1, "i", 99999 }));
			Assert.True(SingletonMonoBehaviour<dbVariableMast>.instance.LoadMessagePack("dbm/variable_mast"));
			server.Reply("{\"storeItemList\":[{\"itemId\":\"GEMSET100\",\"productId\":\"earth.gem.100\",\"yen\":1000,\"coin\":100,\"deviceType\":1}]}");
			Earth.GemShop.Open();
			euiGemShop shop = nguiMng.instance.GetScene<euiGemShop>();
			Assert.True(RunUntil(() => shop.isInit && SingletonMonoBehaviour<dbProduct>.instance.Get("GEMSET100") != null));
			// Next the shop reads the player's registered birth date: the player's data needs the hidden module
			// (dbUser wakes through GAMEDEFINE), so the age stays unknown and no list or buy window opens.
			RunUntil(() => false, 10);
			Assert.Equal(-1, shop.GetPlayerAge());
			Assert.Null(nguiMng.instance.GetScene<euiGemShopList>());
			Assert.Null(nguiMng.instance.GetScene<euiGemShopBuy>());

			// The store's products, as the shop asks for them after the age step; the server holds no open transaction.
			server.Reply("{\"transIdList\":[]}");
			shop.SetPurchaseInfoList();
			Assert.True(RunUntil(() => shop.GetProductInfoDictionary() != null && server.Requests.Count == 2));
			RunUntil(() => false, 5);
			shop.SetBuyEntityPurchase("GEMSET100");
			return shop;
		}

		[Fact]
		public void GemShopRefusesABirthDateThatIsUnsetOrToComeAndAMinorOverTheMonthlyLimitAndBuysNothing()
		{
			LoadScene();
			using (Server server = StartServer())
			{
				euiGemShop shop = OpenGemShop(server);
				int year = EarthUtil.NowDateTime().Year;
				// The birth date input's rule: an unset month, a year before 1900 and a date to come are refused.
				Assert.False(shop.SetPlayerAge(0, 0, true));
				Assert.False(shop.SetPlayerAge(1899, 5, true));
				Assert.False(shop.SetPlayerAge(year + 1, 1, true));
				// The birthday counts from the month after the birth month.
				Assert.True(shop.SetPlayerAge(year - 12, 12, true));
				Assert.Equal(EarthUtil.NowDateTime().Month > 12 ? 12 : 11, shop.GetPlayerAge());

				// A twelve-year-old with 4,950 of this month's 5,000 spent: the 100-gem set is over what is left.
				shop.SetMonthlySumLimit(5000);
				shop.SetMonthlySum(4950);
				Assert.False(shop.CheckMonthlySumLimit(100));
				Assert.True(shop.CheckMonthlySumLimit(50));
				shop.PurchaseReady2();
				Assert.True(RunUntil(() => DialogShows("ERROR_MENU_GSP_0006")));

				// Nothing was bought: no server transaction, no store purchase, no gems.
				Assert.Equal(2, server.Requests.Count);
				Assert.Empty(GooglePlayBilling.BillingStore.QueryPurchases());
				Assert.Equal(0, SingletonMonoBehaviour<dbUser>.instance.CountItem("ITMG0002"));
			}
		}

		[Fact]
		public void GemShopPurchaseOfAnAdultEndsUnpaidWhileTheStoreAnswersUnpaid()
		{
			LoadScene();
			using (Server server = StartServer())
			{
				euiGemShop shop = OpenGemShop(server);
				Assert.True(shop.SetPlayerAge(EarthUtil.NowDateTime().Year - 30, 1));
				shop.PurchaseReady2();
				Assert.True(RunUntil(() => DialogShows("ERROR_MENU_GSP_0014")));
				// No deposit was sent and the store holds nothing to finish.
				Assert.Equal(2, server.Requests.Count);
				Assert.Empty(GooglePlayBilling.BillingStore.QueryPurchases());
				Assert.Equal(0, SingletonMonoBehaviour<dbUser>.instance.CountItem("ITMG0002"));
			}
		}

		[Fact]
		public void NoticeDetailEndsWhenTheServerHandlesTheRequestWithADialog()
		{
			LoadScene();
			using (Server server = StartServer())
			{
				// The server answers the detail with a status the game handles by showing a dialog, as for a withdrawn notice.
				server.Reply("{\"handling\":1}");
				Earth.NoticeUI.NoticeDetail.Disp(101, euiNoticeDetail.eDispMode.NORMAL);

				Assert.True(RunUntil(() => server.Requests.Count == 1 && nguiMng.instance.GetScene<euiNoticeDetail>() == null));
			}
		}

		[Fact]
		public void StampWindowOfAMultiBattleShowsThePlayersFewStamps()
		{
			LoadScene();
			// The player owns two stamps and has saved no favourites, so the two become the favourites.
			dbEmotionalStampMast stamps = SingletonMonoBehaviour<dbEmotionalStampMast>.instance;
			stamps.Add(new entityEmotionalStampMast { id = "ITMP00001" });
			stamps.Add(new entityEmotionalStampMast { id = "ITMP00002" });
			stamps.Registers(new List<string> { "ITMP00001", "ITMP00002" });
			stamps.UpdateFavorite(null);

			// The stamp button of the battle opens the window as euiBattleMultiSwitch does.
			euiMultiStampWindow window = nguiMng.instance.AddScene<euiMultiStampWindow>();
			window.m_mode = euiMultiStampWindow.eMode.Stamp;
			window.m_pageMax = 3;
			window.StartScene();

			Assert.True(RunUntil(() => window.isInit));
			Assert.Equal(new List<string> { "ITMP00001", "ITMP00002" }, window.m_stampIdList);
			// Its one page of eight slots is built, the six past the player's stamps hidden.
			Assert.True(RunUntil(() => window.m_stampList.isInit));
		}

		[Fact]
		public void StampSettingsKeepTheOrderThePlayerSavedForTheirFewStamps()
		{
			LoadScene();
			// The player owns two stamps and swapped them before: the login reply gives them back in that order.
			dbEmotionalStampMast stamps = SingletonMonoBehaviour<dbEmotionalStampMast>.instance;
			stamps.Add(new entityEmotionalStampMast { id = "ITMP00001" });
			stamps.Add(new entityEmotionalStampMast { id = "ITMP00002" });
			stamps.Registers(new List<string> { "ITMP00001", "ITMP00002" });
			stamps.UpdateFavorite(new List<string> { "ITMP00002", "ITMP00001" });

			// The stamp button of the multi menu starts the settings screen as euiMultiTop does.
			euiMultiStampSetting setting = nguiMng.instance.AddMissingScene<euiMultiStampSetting>(-1);
			setting.StartScene();

			Assert.True(RunUntil(() => setting.isInit));
			Assert.Equal(new List<string> { "ITMP00002", "ITMP00001" }, setting.m_stampCustomizeIdList);
		}

		[Fact]
		public void ABlurFadeStartedDuringTheBackgroundCaptureCapturesAndFadesIn()
		{
			LoadScene();
			euiBlurPanel blur = nguiMng.instance.fadeMng.blurPanel;
			// As the game does after its data sync: the background is captured, then a screen fades it in behind itself.
			nguiMng.instance.FadeCapture();
			nguiMng.instance.FadeTo(true, 3000, 0.75f, 0.375f);

			Assert.True(RunUntil(() => !blur.IsPlay(), 100));
			Assert.False(blur.IsCapture());
			Assert.False(uiCameraMng.instance.usedCaptureLayer);
			Assert.True(blur.IsActive());
		}

		[Fact]
		public void AnItemPanelShownWithTheAllFlagShowsItsNameCountAndMarks()
		{
			LoadScene();
			nguiObject panel = new nguiObject("Item_Panel");
			Assert.True(RunUntil(() => panel.isLoaded, 100));
			panel.Instantiate();

			euiItemUtil.SetIconPanel(panel, "ITMG0001", null, null, euiItemUtil.eDispFlag.All);
			Assert.True(panel.transform.FindChild("Btn_Item/Name_Label").gameObject.activeSelf);
			Assert.True(panel.transform.FindChild("Btn_Item/Num_Label").gameObject.activeSelf);
			Assert.True(panel.transform.FindChild("Btn_Item/E_Mark").gameObject.activeSelf);
			Assert.True(panel.transform.FindChild("Btn_Item/New").gameObject.activeSelf);
		}
	}
}
