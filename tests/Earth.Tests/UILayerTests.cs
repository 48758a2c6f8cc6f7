using System.Reflection;
using System.Text;
using UnityEngine;
using Xunit;

namespace Earth.Tests
{
	public class UILayerTests
	{
		// The scene as the program loads it, one frame on: nguiMng has made the UI from its prefab.
		static void LoadScene()
		{
			EngineLoop.Reset();
			Program.LoadScene();
			EngineLoop.RunFrame();
		}

		[Fact]
		public void DialogLabelOpensThroughNguiMngAndShowsTheMessageWithItsInsertedValue()
		{
			LoadScene();
			var info = new msgInfo("APP_ERR_BOOT");
			info.InsertMsg("UserID", 12345);

			Earth.DialogLabel.Disp(info);
			EngineLoop.Run(3);

			euiDialogLabel scene = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiDialogLabel>();
			Assert.True(scene.IsActive());
			Assert.True(Earth.DialogLabel.IsDisp());
			EarthUILabel label = Assert.Single(scene.GetComponentsInChildren<EarthUILabel>(true));
			Assert.Equal("topLabel", label.name);
			// The message from the app's own file, its UserID tag filled with the value.
			string message = SingletonMonoBehaviour<msgMng>.instance.GetMsg("APP_ERR_BOOT");
			Assert.Equal(message + "12345", label.text);

			// While it is shown, another label dialog is refused and the first one's text stays.
			Earth.DialogLabel.Disp(new msgInfo("APP_OK"));
			EngineLoop.Run(3);
			Assert.Single(SingletonMonoBehaviour<nguiMng>.instance.GetScenes<euiDialogLabel>());
			Assert.Equal(message + "12345", label.text);
		}

		// A list made as the screens make theirs: a horizontal list of pages of 2 x 2 items of 100 x 100.
		static nguiListPanel PagedList(int count)
		{
			LoadScene();
			var info = new nguiListInfo();
			info.clipRange = new Vector4(0f, 0f, 200f, 200f);
			info.movement = eNguiListMovement.Horizontal;
			info.addPos = eNguiListAddPos.BottomRight;
			info.pivot = UIWidget.Pivot.TopLeft;
			info.xNum = 2;
			info.yNum = 2;
			GameObject parent = SingletonMonoBehaviour<nguiMng>.instance.CreateGameObject("Parent");
			nguiListPanel list = Earth.ListUI.Create("List", parent.transform, info, 3000);
			for (int i = 0; i < count; i++)
			{
				list.Add(new GameObject("Item" + i), new Bounds(Vector3.zero, new Vector3(100f, 100f, 0f)));
			}
			list.Reposition();
			return list;
		}

		[Fact]
		public void ListPanelLaysOutItsItemsPageByPageAndFindsThemByIndex()
		{
			nguiListPanel list = PagedList(9);

			Assert.Equal(9, list.Count);
			Vector3 first = list.GetItem(1).localPosition;
			// Page 1: items 1-4 fill two rows of two, left to right, top to bottom.
			Assert.Equal(first + new Vector3(100f, 0f), list.GetItem(2).localPosition);
			Assert.Equal(first + new Vector3(0f, -100f), list.GetItem(3).localPosition);
			Assert.Equal(first + new Vector3(100f, -100f), list.GetItem(4).localPosition);
			// Page 2 stands to the right of page 1 and starts again at its top row; page 3 after it.
			Assert.Equal(first + new Vector3(200f, 0f), list.GetItem(5).localPosition);
			Assert.Equal(first + new Vector3(200f, -100f), list.GetItem(7).localPosition);
			Assert.Equal(first + new Vector3(400f, 0f), list.GetItem(9).localPosition);
			// Selecting by transform gives the item's index back.
			Assert.Equal(7, list.GetItemIndex(list.GetItem(7)));
		}

		[Fact]
		public void RemovingAListItemNumbersTheRestAgainAndTheNearestItemIsSelected()
		{
			nguiListPanel list = PagedList(4);
			Transform second = list.GetItem(2);
			Transform third = list.GetItem(3);

			list.Remove(second.gameObject);
			list.Reposition();

			Assert.Equal(3, list.Count);
			Assert.Same(third, list.GetItem(2));
			Assert.Null(list.GetItem(4));
			// The item nearest a point (as a fitting list asks after a drag) is the one there.
			Vector3 near = list.GetItem(3).localPosition + new Vector3(10f, 10f);
			Assert.Same(list.GetItem(3), list.table.GetNearItem(near).trans);
		}

		static nguiListItem ChainItem(nguiListPanel list, int index)
		{
			var obj = new GameObject("Item" + index);
			new GameObject("Child_Offset").transform.parent = obj.transform;
			return list.Add(obj, new Bounds(Vector3.zero, new Vector3(100f, 100f, 0f)), index);
		}

		[Fact]
		public void AChainedListHangsItemsInIndexOrderAndKeepsTheRestInTheTableWhenTheFirstGoes()
		{
			LoadScene();
			// A list as the base screens make theirs: each item hangs at the Child_Offset of the one before.
			GameObject parent = SingletonMonoBehaviour<nguiMng>.instance.CreateGameObject("Parent");
			nguiListPanel list = euiBaseCommon.CreateListObject<euiBase>("List", parent, 400f, 400f, 0f, 0f, 1, 0);
			nguiListItem five = ChainItem(list, 5), seven = ChainItem(list, 7), two = ChainItem(list, 2), six = ChainItem(list, 6);

			Assert.Same(list.table.transform, two.trans.parent);
			Assert.Same(two.childOffset, five.trans.parent);
			Assert.Same(five.childOffset, six.trans.parent);
			Assert.Same(six.childOffset, seven.trans.parent);

			// Without the first, the next one heads the chain in the table.
			list.Remove(two);
			list.Reposition();
			Assert.Same(list.table.transform, five.trans.parent);
			Assert.Same(five.trans, list.GetItem(1));
		}

		[Fact]
		public void RecipeTabsShowTheOpeningTabsListAndHideEveryListWhenTheWindowCloses()
		{
			LoadScene();
			// The food tabs of a cooking plant, built as euiBase builds its recipe window.
			var tabs = new euiProduceUtil.TabList();
			tabs.m_fadeControler = new GameObject("Fade").AddComponent<euiLadelFadeAnimControler>();
			tabs.SetupList(eITEMCATEGORY.MATERIAL, GameObject.CreatePlaceholder("Window"), null, 3000, null, null);
			EngineLoop.Run(3);
			euiItemIconList[] lists = SingletonMonoBehaviour<nguiMng>.instance.GetScenes<euiItemIconList>();
			Assert.Equal(5, lists.Length);
			// The first tab's list opens, as none has a learned recipe.
			Assert.True(lists[0].IsDisp());

			// Closing the window hides them all, the opening tab's too.
			tabs.ListDispOff();
			Assert.All(lists, list => Assert.False(list.IsDisp()));
		}

		[Fact]
		public void FitToWidgetPutsOnePointOfAWidgetOnAPointOfAnotherThroughScaledParents()
		{
			EngineLoop.Reset();
			var parent = new GameObject("Parent");
			parent.transform.localPosition = new Vector3(10f, 20f, 0f);
			parent.transform.localScale = new Vector3(0.5f, 0.5f, 1f);
			UIWidget moved = new GameObject("Moved").AddComponent<UIWidget>();
			moved.transform.parent = parent.transform;
			moved.pivot = UIWidget.Pivot.Center;
			moved.width = 100;
			moved.height = 40;
			UIWidget target = new GameObject("Target").AddComponent<UIWidget>();
			target.pivot = UIWidget.Pivot.TopLeft;
			target.width = 60;
			target.height = 30;
			target.transform.localPosition = new Vector3(200f, 100f, 0f);

			Assert.Equal(new Vector3(260f, 70f, 0f), uiUtil.GetPointPos(target.transform, uiUtil.Point.BottomRight));
			uiUtil.FitToWidget(moved.transform, uiUtil.Point.TopLeft, target.transform, uiUtil.Point.BottomRight);

			// The move is made in the parent's half scale: local (550, 80) is screen (260, 70) less half the size.
			Assert.Equal(new Vector3(550f, 80f, 0f), moved.transform.localPosition);
			Assert.Equal(new Vector3(260f, 70f, 0f), uiUtil.GetPointPos(moved.transform, uiUtil.Point.TopLeft));
		}

		[Fact]
		public void LabelMessagesFillTheirTagsOnceAndShowUnknownIdsAsThemselves()
		{
			LoadScene();
			msgMng msg = SingletonMonoBehaviour<msgMng>.instance;
			EarthUILabel label = new GameObject("Label").AddComponent<EarthUILabel>();

			msg.InsertMsg("hour1", 10);
			msg.InsertMsg("minute1", "00", eMsgKind.Text);
			msg.InsertMsg("hour2", 12);
			msg.InsertMsg("minute2", 30);
			uiUtil.SetLabelMsg(label, "APP_INFO_MAINTENANCE");
			Assert.Equal("10:00～12:30の間メンテナンスを行います。", label.text);

			// The values were used up: the next time the tags are only taken out.
			uiUtil.SetLabelMsg(label, "APP_INFO_MAINTENANCE");
			Assert.Equal(":～:の間メンテナンスを行います。", label.text);

			// A tag may take another message by its id.
			msg.InsertMsg("title", "APP_LOADING", eMsgKind.MsgID);
			msg.InsertMsg("process", 50);
			uiUtil.SetLabelMsg(label, "APP_PROGRESS_TITLE");
			Assert.Equal("読み込み中50", label.text);

			uiUtil.SetLabelMsg(label, "NO_SUCH_ID");
			Assert.Equal("NO_SUCH_ID", label.text);
			uiUtil.SetLabelMsg(label, null);
			Assert.Equal(string.Empty, label.text);
			Assert.Equal("1,234,567", uiUtil.GetCurrencyNumString(1234567));
		}

		[Fact]
		public void ATypingLabelShowsACharacterAFrameWaitsAtItsPauseAndSkipsTheRubyReading()
		{
			EngineLoop.Reset();
			SingletonMonoBehaviour<msgMng>.instance.typingPerSec = 7.5f;
			var typed = new StringBuilder();
			EarthUIText.OnTyping se = EarthUIText.onTyping;
			EarthUIText.onTyping = c => typed.Append(c);
			try
			{
				EarthUILabel label = new GameObject("Label").AddComponent<EarthUILabel>();
				label.text = "[r]空[/r=そら]は[w=0.5]青い";
				label.isTyping = true;

				// A quarter of a character a frame (7.5 a second at 30 frames).
				EngineLoop.Run(8);
				Assert.Equal("空は", typed.ToString());
				// [w=0.5] waits ceil(7.5 * 0.5) = 4 characters' time before the next one.
				EngineLoop.Run(12);
				Assert.Equal("空は", typed.ToString());
				Assert.True(label.isTyping);
				EngineLoop.Run(14);
				Assert.Equal("空は青い", typed.ToString());
				Assert.False(label.isTyping);
			}
			finally
			{
				EarthUIText.onTyping = se;
			}
		}

		[Fact]
		public void TextTagsAreReadAsColourAlphaPauseAndRubyAndNonHexBracketsStayText()
		{
			float alpha = 1f;
			Color invisible = Color.clear;
			var colors = new BetterList<Color>();
			colors.Add(new Color(1f, 1f, 1f, 0.5f));
			int ruby = 0;
			float speed = 1f;
			int index = 0;

			// A colour: pushed with the alpha of the one under it; [-] pops it.
			Assert.True(EarthUIText.ParseSymbol("[ff0000]x", ref index, ref alpha, ref invisible, colors, false, ref ruby, ref speed));
			Assert.Equal(8, index);
			Assert.Equal(new Color(1f, 0f, 0f, 0.5f), colors[colors.size - 1]);
			index = 0;
			Assert.True(EarthUIText.ParseSymbol("[-]", ref index, ref alpha, ref invisible, colors, false, ref ruby, ref speed));
			Assert.Equal(1, colors.size);
			// [-] never pops the last colour.
			index = 0;
			EarthUIText.ParseSymbol("[-]", ref index, ref alpha, ref invisible, colors, false, ref ruby, ref speed);
			Assert.Equal(1, colors.size);

			// Not hex: the bracket is printed as it stands.
			index = 0;
			Assert.False(EarthUIText.ParseSymbol("[button]", ref index, ref alpha, ref invisible, colors, false, ref ruby, ref speed));
			Assert.Equal(0, index);

			// Alpha in two hex digits, and speed.
			index = 0;
			Assert.True(EarthUIText.ParseSymbol("[80]", ref index, ref alpha, ref invisible, colors, false, ref ruby, ref speed));
			Assert.Equal(128f / 255f, alpha);
			index = 0;
			Assert.True(EarthUIText.ParseSymbol("[s=2.5]", ref index, ref alpha, ref invisible, colors, false, ref ruby, ref speed));
			Assert.Equal(2.5f, speed);

			// Ruby: [r] base [/r=reading] steps through its modes; [/r=...] without [r] is skipped whole.
			string text = "[r]空[/r=そら]";
			index = 0;
			EarthUIText.ParseSymbol(text, ref index, ref alpha, ref invisible, colors, false, ref ruby, ref speed);
			Assert.Equal(1, ruby);
			index = 4;
			EarthUIText.ParseSymbol(text, ref index, ref alpha, ref invisible, colors, false, ref ruby, ref speed);
			Assert.Equal(2, ruby);
			Assert.Equal(8, index);
			index = 10;
			Assert.True(EarthUIText.ParseSymbol(text, ref index, ref alpha, ref invisible, colors, false, ref ruby, ref speed));
			Assert.Equal(3, ruby);
			ruby = 0;
			index = 0;
			Assert.True(EarthUIText.ParseSymbol("[/r=そら]x", ref index, ref alpha, ref invisible, colors, false, ref ruby, ref speed));
			Assert.Equal(0, ruby);
			Assert.Equal(7, index);
		}

		// One glyph as four corners (bottom-left, top-left, top-right, bottom-right).
		static void Glyph(BetterList<Vector3> verts, float x0, float x1, float y0, float y1)
		{
			verts.Add(new Vector3(x0, y0));
			verts.Add(new Vector3(x0, y1));
			verts.Add(new Vector3(x1, y1));
			verts.Add(new Vector3(x1, y0));
		}

		[Fact]
		public void TheRubyReadingIsHalvedAndCentredAboveItsBaseAndShrinksNoFurtherThanItsMinimum()
		{
			// Base 40 wide, reading 40 wide: half size (20 wide), centred over the base, lifted by its height.
			var verts = new BetterList<Vector3>();
			Glyph(verts, 0f, 40f, 0f, 20f);
			Glyph(verts, 100f, 140f, 0f, 20f);
			EarthUIText.Ruby(verts, 0, 4);
			Assert.Equal(new Vector3(10f, 20f), verts[4]);
			Assert.Equal(new Vector3(10f, 30f), verts[5]);
			Assert.Equal(new Vector3(30f, 30f), verts[6]);

			// Reading 100 wide over a base 40 wide: scale 0.5 * 40 / 50 = 0.4, so 40 wide and flush.
			verts = new BetterList<Vector3>();
			Glyph(verts, 0f, 40f, 0f, 20f);
			Glyph(verts, 0f, 50f, 0f, 20f);
			Glyph(verts, 50f, 100f, 0f, 20f);
			EarthUIText.Ruby(verts, 0, 4);
			Assert.Equal(0f, verts[4].x, 3);
			Assert.Equal(40f, verts[10].x, 3);

			// Reading 200 wide: 0.2 would be too small, it stays at 0.375 (75 wide) and overhangs evenly.
			verts = new BetterList<Vector3>();
			Glyph(verts, 0f, 40f, 0f, 20f);
			Glyph(verts, 0f, 200f, 0f, 20f);
			EarthUIText.Ruby(verts, 0, 4);
			Assert.Equal(-17.5f, verts[4].x, 3);
			Assert.Equal(57.5f, verts[6].x, 3);
		}

		[Fact]
		public void APreloadedPauseMenuStaysHiddenAndAnOpenedOneClosesByItsResumeButtonAndReportsTheResume()
		{
			LoadScene();
			nguiMng ngui = SingletonMonoBehaviour<nguiMng>.instance;
			// A preload builds the menu but does not show it.
			Earth.BattleUI.PauseMenu.Preload(1);
			EngineLoop.Run(5);
			euiBattlePauseMenu menu = ngui.GetScene<euiBattlePauseMenu>();
			Assert.False(menu.IsActive());
			Assert.False(menu.IsDisp());
			Earth.BattleUI.PauseMenu.Unload(1);
			EngineLoop.Run(1);

			bool? retired = null;
			Earth.BattleUI.PauseMenu.Open(1, isRetire => retired = isRetire);
			EngineLoop.Run(5);
			menu = ngui.GetScene<euiBattlePauseMenu>();
			Assert.True(menu.IsActive());
			Assert.True(menu.IsDisp());
			Transform window = menu.transform.GetChild(0);
			EarthUIAnimator anim = window.GetComponent<EarthUIAnimator>();
			// The open animation's event marks the menu open.
			anim.CallBack("open");
			Assert.True(Earth.BattleUI.PauseMenu.IsOpened(1));

			// Resume: the close animation plays, and its event ends the scene and reports no retire.
			Transform resume = window.Find("Offset/Btn_Resume");
			Assert.NotNull(resume);
			resume.gameObject.SendMessage("OnClick", SendMessageOptions.DontRequireReceiver);
			EngineLoop.Run(10);
			Assert.False(menu.IsDisp());
			anim.CallBack("close");
			EngineLoop.Run(1);
			Assert.Equal(false, retired);
			Assert.Null(ngui.GetScene<euiBattlePauseMenu>());
		}

		// A battle party as SubPartyMng makes one, seen through the given camera.
		class CameraParty : SubParty
		{
			public void See(int party, Camera camera)
			{
				partyNum = party;
				m_camera = camera.transform;
			}
		}

		[Fact]
		public void AnEnemyGaugeOutsideTheBattleWindowIsPulledInsideOnceAndStaysThereOnTheNextOffsetUpdate()
		{
			LoadScene();
			SubPartyMng parties = SingletonMonoBehaviour<SubPartyMng>.instance;
			var party = (CameraParty)typeof(SubPartyMng).GetMethod("Create", BindingFlags.NonPublic | BindingFlags.Instance)
				.MakeGenericMethod(typeof(CameraParty)).Invoke(parties, new object[] { 1 });
			party.See(1, new GameObject("BattleCamera").AddComponent<Camera>());
			EarthUIWidget window = new GameObject("Window").AddComponent<EarthUIWidget>();
			window.width = 1000;
			window.height = 500;
			// An enemy right of the camera's view, so its gauge would stand past the window's right edge.
			Transform enemy = new GameObject("Enemy").transform;
			enemy.position = new Vector3(20f, 0f, 10f);
			Transform gauge = new GameObject("Gauge").transform;
			var updater = gauge.gameObject.AddComponent<Earth.BattleUI.EnemyStatus.EnemyStatusViewPositionUpdater>();
			updater.Initialize(1, enemy, gauge, window, Vector3.zero, new Bounds(Vector3.zero, new Vector3(150f, 125f)));

			updater.UpdateOffset();
			Vector3 shown = gauge.localPosition;
			Assert.Equal(euiBattleWindow.WindowRight - 75f * uiUtil.screenScale, shown.x, 3);
			// The turn's next offset update finds it inside and leaves it where it is.
			updater.UpdateOffset();
			Assert.Equal(shown, gauge.localPosition);
		}

		[Fact]
		public void AWarpWithNoAvatarShowsTheTopUIAgainWhenItEnds()
		{
			LoadScene();
			euiTopStatus bar = SingletonMonoBehaviour<nguiMng>.instance.AddScene<euiTopStatus>();
			bar.Disp();
			var town = new objMap();
			town.id = "OBJ_TOWN";
			dbObjMap.instance.Add(town);
			Assert.Null(SingletonMonoBehaviour<AvatarMng>.instance.GetAvatar(0));

			// The map's object root, as the scene holds it.
			SingletonMonoBehaviour<objMng>.instance.m_RootObj = new GameObject("ObjRoot");

			// The top UI is hidden while the warp plays, and shown again at its end.
			CoroutineMng.Start(Earth.Effect.Loula.Play("OBJ_TOWN", true));
			for (int i = 0; i < 100 && Earth.Effect.Loula.isPlaying; i++)
			{
				EngineLoop.RunFrame();
			}
			Assert.False(Earth.Effect.Loula.isPlaying);
			Assert.True(bar.IsDisp());
		}
	}
}
