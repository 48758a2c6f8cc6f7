using System;
using System.Collections.Generic;
using System.IO;
using MsgPack;
using Scenario;
using Scenario.Command;
using UnityEngine;
using Xunit;

namespace Earth.Tests
{
	public class AvatarBaseSoundTests
	{
		// The scene's roots that these jobs stand on: the managers on "System" and the UI prefab nguiMng instantiates.
		static GameObject Roots(bool afterTitle = true)
		{
			EngineLoop.Reset();
			GameObject system = new GameObject("System");
			system.SetActive(false);
			system.AddComponent<msgMng>();
			nguiMng ngui = system.AddComponent<nguiMng>();
			ngui.prefabUI = Program.UIPrefab();
			ngui.prefabPanel = GameObject.CreatePlaceholder("Panel");
			ngui.prefabFade = GameObject.CreatePlaceholder("Fade");
			ngui.prefabSprite = GameObject.CreatePlaceholder("Sprite");
			system.AddComponent<euiSceneMng>();
			system.AddComponent<ExternalMng>();
			system.AddComponent<SoundMng>();
			system.AddComponent<ScenarioMng>();
			system.SetActive(true);
			EngineLoop.RunFrame();
			if (!afterTitle)
			{
				return system;
			}
			// After the title: the UI's first data, and the screens start switching.
			SingletonMonoBehaviour<euiSceneMng>.instance.EndTitleSeq();
			SingletonMonoBehaviour<nguiMng>.instance.LoadAfterTitle();
			for (int i = 0; i < 30 && !SingletonMonoBehaviour<nguiMng>.instance.isInit; i++)
			{
				EngineLoop.RunFrame();
			}
			return system;
		}

		static SceneCmdInfo Scene(string id, DelegateBuildProcess init, DelegateBuildProcess build)
		{
			var info = new SceneCmdInfo();
			info.SetValue(id, -1, null, TRIGGER_TYPE.EXECONLY, string.Empty, false);
			info.initProcess = init;
			info.buildProcess = build;
			return info;
		}

		[Fact]
		public void AScenarioShowsItsLineInTheMessageWindowAndBranchesOnTheFlagItsInitListSet()
		{
			Roots();
			// The message window's prefabs, as a download leaves the UI bundle.
			TestData.WritePersistent("ui/prefab/uipfab_ui.unity3d", new byte[] { 1 });
			ScenarioMng scenario = ScenarioMng.instance;
			// Every unlock starts on; the init list turns one off before the build list is made.
			Assert.True(scenario.IsUnlock(eUnlock.MonsterGenerator));
			SceneCmdInfo scene = Scene("TEST_TALK",
				args => new Cmd[] { new LoadWnd(), new SetUnlock(eUnlock.MonsterGenerator, false) },
				args =>
				{
					var line = new euiMsgParam();
					line.msgId = scenario.IsUnlock(eUnlock.MonsterGenerator) ? "APP_RETRY" : "APP_OK";
					line.btnMsgId = "APP_OK";
					return new Cmd[] { new PushWnd(euiMsgCommand.Open, line), new WaitForTapMsgWindowOK(euiMsgCommand.Open) };
				});
			bool finished = false;
			var a = new ScenarioArgs();
			a.finishCallback = () => finished = true;

			Assert.NotNull(scenario.ExecCmd(scene, a));
			EngineLoop.Run(10);

			// The line is on the window's label and waits for its OK button; the same scenario is not started twice meanwhile.
			euiMsgWindow window = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiMsg>().windowUI;
			EarthUILabel label = window.GetComponentsInChildren<EarthUILabel>(true)[0];
			Assert.Equal(SingletonMonoBehaviour<msgMng>.instance.GetMsg("APP_OK"), label.text);
			Assert.True(Earth.MsgUI.IsRequestWindow());
			Assert.False(finished);
			Assert.Null(scenario.ExecCmd(scene, a));

			window.OnTouchOK(null);
			for (int i = 0; i < 30 && !finished; i++)
			{
				EngineLoop.RunFrame();
			}

			Assert.False(Earth.MsgUI.IsRequestWindow());
			Assert.True(finished);
			// Once it has ended it may run again.
			EngineLoop.RunFrame();
			Assert.NotNull(scenario.ExecCmd(scene, a));
			// The window left the buttons' callbacks off; the scene's end clears that in the game, so the test does it
			// for the tests after it (euiButtonMng is no game object: EngineLoop.Reset leaves it as it is).
			euiButtonMng.ClearInstance();
		}

		[Fact]
		public void SoundMngSwitchesBGMBySceneAppliesTheVolumeSettingAndMutesOnlyTheKindAsked()
		{
			TestData.WritePersistent("dbm/cacheSound", TestData.Table(
				new object[] { "filename", "bgm/title.scd", "valid", 1, "kind", (int)eSOUNDKIND.BGM, "loadType", (int)eSOUNDLOADTYPE.STREAM, "volume", 0.8f, "includeApp", 1 },
				new object[] { "filename", "bgm/earth.scd", "valid", 1, "kind", (int)eSOUNDKIND.BGM, "loadType", (int)eSOUNDLOADTYPE.STREAM, "volume", 1f, "includeApp", 1 },
				new object[] { "filename", "se/ok.scd", "valid", 1, "kind", (int)eSOUNDKIND.SE, "loadType", (int)eSOUNDLOADTYPE.STREAM, "volume", 0.8f, "includeApp", 1 }));
			TestData.WritePersistent("dbm/cacheSoundId", TestData.Table(
				new object[] { "soundId", "bgmTITLE", "valid", 1, "play", 1, "filename", "bgm/title.scd" },
				new object[] { "soundId", "bgmEARTH", "valid", 1, "play", 1, "filename", "bgm/earth.scd" },
				new object[] { "soundId", "seOK", "valid", 1, "play", 1, "filename", "se/ok.scd" }));
			TestData.WritePersistent("dbm/cacheSoundRegist", TestData.Table(
				new object[] { "id", "1", "valid", 1, "soundId", "bgmTITLE" }));
			// Reading a table wakes the file map, which reads the hidden module: without it the game quits two seconds
			// (60 frames) later and the sound engine is released, so this job runs within that.
			Roots(false);
			Assert.True(SingletonMonoBehaviour<dbSound>.instance.LoadMessagePack("dbm/cacheSound"));
			Assert.True(SingletonMonoBehaviour<dbSoundId>.instance.LoadMessagePack("dbm/cacheSoundId"));
			Assert.True(SingletonMonoBehaviour<dbSoundRegist>.instance.LoadMessagePack("dbm/cacheSoundRegist"));
			SoundMng sound = SoundMng.instance;
			// Once the tables are in, SoundMng registers their sounds and preloads the opening's.
			EngineLoop.Run(3);
			AudioClipInfo title = sound.audioDict["bgmTITLE"];
			AudioClipInfo earth = sound.audioDict["bgmEARTH"];
			Assert.True(title.isLoaded);
			Assert.False(earth.isLoaded);

			// The title screen's BGM: master 1 x BGM 0.5 x the clip's own 0.8.
			sound.PushBGM("bgmTITLE", false, 1100);
			EngineLoop.Run(20);
			int titleId = title.GetLatestSoundID();
			Assert.True(sound.IsPlayingBGM());
			Assert.Equal(0.4f, SoundUtil.SdSoundSystem_SoundCtrl_GetVolume(titleId), 3);

			// Entering the earth (a quick switch, as battles make it): the title pauses, the earth's BGM plays.
			sound.PushBGM("bgmEARTH", true, 10);
			EngineLoop.Run(20);
			int earthId = earth.GetLatestSoundID();
			Assert.True(sound.CheckPlayingBGMTag("bgmEARTH"));
			Assert.Equal(1, SoundUtil.SdSoundSystem_SoundCtrl_IsPaused(titleId));
			Assert.Equal(0, SoundUtil.SdSoundSystem_SoundCtrl_IsPaused(earthId));
			Assert.Equal(0.5f, SoundUtil.SdSoundSystem_SoundCtrl_GetVolume(earthId), 3);

			// The volume setting, saved as 0..255 in the user's works, as the scene applies it: every unit follows.
			sound.BGMVolume = 51 / 255f;
			Assert.Equal(0.2f, SoundUtil.SdSoundSystem_SoundCtrl_GetVolume(earthId), 3);
			Assert.Equal(0.16f, SoundUtil.SdSoundSystem_SoundCtrl_GetVolume(titleId), 3);

			// The opening mission mutes the BGM kind only (SubEvent): a sound effect played then still sounds at
			// master 1 x SE 0.5 x its own 0.8.
			sound.Mute(eSOUNDKIND.BGM, false);
			sound.PlaySE("seOK");
			EngineLoop.Run(5);
			Assert.Equal(0f, SoundUtil.SdSoundSystem_SoundCtrl_GetVolume(earthId), 3);
			Assert.Equal(0.4f, SoundUtil.SdSoundSystem_SoundCtrl_GetVolume(sound.audioDict["seOK"].GetLatestSoundID()), 3);

			// Once the earth's BGM has ended (stopped here at once, as a track that doesn't loop ends), pushing it again
			// plays it anew.
			sound.Stop(earthId, -1, true);
			sound.PushBGM("bgmEARTH", true, 10);
			EngineLoop.Run(2);
			Assert.Equal(1, SoundUtil.SdSoundSystem_SoundCtrl_IsExist(earth.GetLatestSoundID()));
		}

		[Fact]
		public void AResidentClipShippedWithTheAppRegistersOneBankAndItsUnloadReleasesItsSounds()
		{
			Roots(false);
			// A sound effect kept in memory and shipped in the app's Resources.
			string root = Path.Combine(Application.temporaryCachePath, "resources-sound");
			Directory.CreateDirectory(Path.Combine(root, "se"));
			File.WriteAllBytes(Path.Combine(root, "se", "tap.bytes"), new byte[] { 1, 2, 3, 4 });
			Resources.RootFolder = root;
			try
			{
				var clip = new AudioClipInfo("seTAP", true, eSOUNDKIND.SE, eSOUNDLOADTYPE.MEMORY, "se/tap.bytes", true);
				clip.PreLoad();
				Assert.Null(clip.LoadResident());
				int id = clip.PlaySound();
				Assert.True(id > 0);

				// Asked again, the resident clip is already loaded: its bank is the one the sound plays from.
				Assert.Null(clip.LoadResident());
				clip.Unload();
				Assert.Equal(0, SoundUtil.SdSoundSystem_SoundCtrl_IsExist(id));
			}
			finally
			{
				Resources.RootFolder = null;
			}
		}

		// The equipment master: a sword, a shield, and armour whose mail names a set for the lower body.
		static void WriteEquipment()
		{
			TestData.WritePersistent("dbm/equipment", TestData.Table(
				new object[] { "id", "EQ_SWORD", "valid", 1, "category", (int)eEQUIPMENT_CATEGORY.WP_SWORD, "position", (int)eEQUIPMENT_PART.WEAPON, "abId", "0101", "setAbId", "" },
				new object[] { "id", "EQ_SHIELD", "valid", 1, "category", (int)eEQUIPMENT_CATEGORY.EQ_SHIELD, "position", (int)eEQUIPMENT_PART.SHIELD, "abId", "0102", "setAbId", "" },
				new object[] { "id", "EQ_HELM", "valid", 1, "category", (int)eEQUIPMENT_CATEGORY.EQ_LIGHT_HELMET, "position", (int)eEQUIPMENT_PART.HEAD, "abId", "0103", "setAbId", "" },
				new object[] { "id", "EQ_MAIL", "valid", 1, "category", (int)eEQUIPMENT_CATEGORY.EQ_LIGHT_UP_ARMOR, "position", (int)eEQUIPMENT_PART.UPBODY, "abId", "0104", "setAbId", "0105" },
				new object[] { "id", "EQ_PANTS", "valid", 1, "category", (int)eEQUIPMENT_CATEGORY.EQ_LIGHT_LOW_ARMOR, "position", (int)eEQUIPMENT_PART.LOWBODY, "abId", "0106", "setAbId", "" },
				new object[] { "id", "EQ_RING", "valid", 1, "category", 0, "position", (int)eEQUIPMENT_PART.ACCESSORY, "abId", "0107", "setAbId", "" }));
		}

		static AvatarBase.DESC Hero()
		{
			return new AvatarBase.DESC("plb_0000", 1, 1, 2, 3, 1, 2,
				new string[] { "EQ_SWORD", "EQ_SHIELD", "EQ_HELM", "EQ_MAIL", "EQ_PANTS", "EQ_RING", null }, false);
		}

		[Fact]
		public void AnAvatarAsksForThePartsItsEquipmentNamesAndWaitsWhileTheirDownloadIsMissing()
		{
			WriteEquipment();
			Roots();
			Assert.True(SingletonMonoBehaviour<dbEquipment>.instance.LoadMessagePack("dbm/equipment"));

			// The parts come from the equipment master: the weapon's category, the mail's set for the lower body.
			AvatarBase.AvatarInfo info = AvatarUtil.CreateAvatarInfo(Hero());
			Assert.Equal("plb_0000_01", info.GetHairBundleName());
			Assert.Equal("plb_0000_02", info.GetFaceBundleName());
			Assert.Equal("plb_0103", info.GetHeadBundleName());
			Assert.Equal("plb_0104", info.GetUpperBundleName());
			Assert.Equal("plb_0105", info.GetLowerBundleName());
			Assert.Equal("wep01_0101", info.GetWeaponBundleName());
			Assert.Equal("weps_0102", info.GetShieldBundleName());
			Assert.Equal("acs01_0107", info.GetAccessoryBundleName(0));
			Assert.Equal("", info.GetAccessoryBundleName(1));

			// None of the part bundles is on the device: each goes to the realtime download, which brings nothing.
			var asked = new List<string>();
			ExternalMng.instance.cbDownloadBegin = path => asked.Add(path);
			ExternalMng.instance.cbDownloadEnd = path => true;
			new GameObject("Avatar_Chara");
			new GameObject("AvatarMng").AddComponent<AvatarMng>();
			EngineLoop.RunFrame();
			AvatarModel avatar = AvatarMng.instance.GetAvatar(0);
			avatar.SetAvatarInfo(info);
			avatar.StartCreate();
			EngineLoop.Run(90);

			foreach (string part in new[] {
				"object_chara/skins/plb_0000_characterbase.assetbundle",
				"object_chara/equipments/plb_0103.assetbundle",
				"object_chara/equipments/plb_0104.assetbundle",
				"object_chara/equipments/plb_0105.assetbundle",
				"object_chara/weapons/wep01_0101.assetbundle",
				"object_chara/weapons/weps_0102.assetbundle",
				"object_chara/accessories/acs01_0107.assetbundle" })
			{
				Assert.True(asked.Contains(part), part + " not in: " + string.Join(", ", asked));
			}
			Assert.DoesNotContain(asked, path => path.Contains("plb_0106"));
			// Without its body the avatar is never assembled: still processing, not ready.
			Assert.True(avatar.IsProcessing());
			Assert.False(avatar.IsReady());
		}

		[Fact]
		public void AnItemPreviewEndedWhileAFaceIsBeingCapturedLeavesTheCaptureLayerToTheFace()
		{
			WriteEquipment();
			GameObject system = Roots();
			Assert.True(SingletonMonoBehaviour<dbEquipment>.instance.LoadMessagePack("dbm/equipment"));
			system.AddComponent<uiCameraMng>();
			new GameObject("Avatar_Chara");
			new GameObject("AvatarMng").AddComponent<AvatarMng>();
			EngineLoop.RunFrame();

			// The face waits for its parts, which never come, and holds the one capture layer meanwhile.
			AvatarMng.instance.CreateFaceTexture(AvatarUtil.CreateAvatarInfo(Hero()));
			EngineLoop.Run(5);
			Assert.True(uiCameraMng.instance.IsCapture());

			// A gacha preview of an item starts, waits for the layer, and ends.
			AvatarMng.instance.CreateItemTexture("EQ_SWORD", true);
			EngineLoop.Run(5);
			AvatarMng.instance.DestroyItemTexture();
			EngineLoop.Run(1);
			Assert.True(uiCameraMng.instance.IsCapture());
		}

		[Fact]
		public void ShorteningACraftFinishesTheHeadNowAndChainsTheRestByTheirRecipeTimes()
		{
			EngineLoop.Reset();
			EngineLoop.Run(2);
			// The server's clock.
			long now = 1700000000;
			EarthUtil.SetupTime(now);
			dbPlantUser plants = SingletonMonoBehaviour<dbPlantUser>.instance;
			var products = new List<entityPlantUser.productData>();
			foreach (int minutes in new[] { 10, 20, 30 })
			{
				var recipe = new entityRecipe();
				recipe.id = "RCP_" + minutes;
				recipe.time = new TimeSpan(0, minutes, 0);
				products.Add(new entityPlantUser.productData(minutes, recipe, EarthUtil.FromUnixTime(now + 3600 * minutes)));
			}
			plants.Add(new entityPlantUser("0", "PLT_ITEM", 0, 2, products, new List<entityPlantUser.productData>(), entityPlantUser.SLOT_STATE.RUN));

			// Nothing is done before its time.
			plants.CompleteProduct(0);
			Assert.False(plants.IsCompleteCurrentProduct(0));
			Assert.Equal(0, plants.GetCompletedNum(0));

			// The slot's own rule; dbPlantUser.CurrentProductShorten runs it, then reads a tutorial flag whose
			// range check is in the hidden module (GAMEDEFINE.FLAGS_MAX), where it stops.
			plants.Get(0).CurrentProductShorten();
			long done = EarthUtil.NowUnixTime();
			Assert.InRange(done, now - 1, now + 1);
			Assert.Equal(done, EarthUtil.ToUnixTime(products[0].comp_time));
			Assert.Equal(done + 20 * 60, EarthUtil.ToUnixTime(products[1].comp_time));
			Assert.Equal(done + 50 * 60, EarthUtil.ToUnixTime(products[2].comp_time));

			// Only the head is finished, and it moves to the completed list once.
			Assert.True(plants.IsCompleteCurrentProduct(0));
			plants.CompleteProduct(0);
			plants.CompleteProduct(0);
			Assert.Equal(1, plants.GetCompletedNum(0));
			Assert.True(plants.IsProduct(0));
			Assert.Equal("RCP_20", plants.Get(0).GetProduct().recipe.id);
		}
	}
}
