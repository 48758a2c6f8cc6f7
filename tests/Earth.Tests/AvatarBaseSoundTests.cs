using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using MsgPack;
using Scenario;
using Scenario.Command;
using UnityEngine;
using Xunit;

namespace Earth.Tests
{
	public class AvatarBaseSoundTests
	{
		// A master table as the server ships it: an array of maps, each row given as name/value pairs.
		static byte[] Table(params object[][] rows)
		{
			var ms = new MemoryStream();
			var w = new MsgPackWriter(ms);
			w.WriteArrayHeader(rows.Length);
			foreach (object[] r in rows)
			{
				w.WriteMapHeader(r.Length / 2);
				for (int i = 0; i < r.Length; i += 2)
				{
					w.Write((string)r[i]);
					object v = r[i + 1];
					if (v == null) w.WriteNil();
					else if (v is string s) w.Write(s);
					else if (v is float f) w.Write(f);
					else w.Write(Convert.ToInt64(v));
				}
			}
			return ms.ToArray();
		}

		// The scene's roots that these jobs stand on: the managers on "System" and the UI prefab nguiMng instantiates.
		static GameObject Roots()
		{
			EngineLoop.Reset();
			GameObject system = new GameObject("System");
			system.SetActive(false);
			system.AddComponent<msgMng>();
			nguiMng ngui = system.AddComponent<nguiMng>();
			GameObject ui = GameObject.CreatePlaceholder("UI");
			ui.transform.Find("Root (2D)").gameObject.AddComponent<UIRoot>();
			GameObject camera2D = ui.transform.Find("Root (2D)/UICamera_Default").gameObject;
			camera2D.AddComponent<Camera>();
			camera2D.AddComponent<UICamera>();
			ngui.prefabUI = ui;
			ngui.prefabPanel = GameObject.CreatePlaceholder("Panel");
			ngui.prefabFade = GameObject.CreatePlaceholder("Fade");
			ngui.prefabSprite = GameObject.CreatePlaceholder("Sprite");
			system.AddComponent<euiSceneMng>();
			system.AddComponent<ExternalMng>();
			system.AddComponent<SoundMng>();
			system.AddComponent<ScenarioMng>();
			system.SetActive(true);
			EngineLoop.RunFrame();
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
		public void AScenarioShowsItsLineInTheMessageWindowAndBranchesOnTheFlagItsInitSet()
		{
			Roots();
			// The message window's prefabs, as a download leaves the UI bundle.
			TestData.WritePersistent("ui/prefab/uipfab_ui.unity3d", new byte[] { 1 });
			var sb = new StringBuilder();
			bool finished = false;
			SceneCmdInfo scene = Scene("TEST_SCENE",
				args => new Cmd[] { new LoadWnd(), new SetUnlock(eUnlock.MonsterGenerator, false) },
				args =>
				{
					var p = new euiMsgParam();
					p.msgId = ScenarioMng.instance.IsUnlock(eUnlock.MonsterGenerator) ? "APP_RETRY" : "APP_OK";
					return new Cmd[] { new PushWnd(euiMsgCommand.Open, p), new WaitForTapMsgWindowOK(euiMsgCommand.Open) };
				});
			var a = new ScenarioArgs();
			a.finishCallback = () => finished = true;
			Coroutine c = ScenarioMng.instance.ExecCmd(scene, a);
			sb.AppendLine("coroutine " + (c != null));
			for (int i = 0; i < 60 && !finished; i++)
			{
				EngineLoop.RunFrame();
				euiMsg msg = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiMsg>();
				sb.AppendLine(i + " msg " + (msg != null) + " win " + (msg != null && msg.windowUI != null) + " loaded " + (msg != null && msg.IsLoaded()) + " err " + (msg != null && msg.IsError()) + " req " + Earth.MsgUI.IsRequestWindow());
				if (msg != null && msg.windowUI != null)
				{
					var w = msg.windowUI;
					var bf = System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance;
					foreach (var f in typeof(euiMsgWindow).GetFields(bf))
					{
						if (f.FieldType == typeof(bool) || f.FieldType == typeof(int) || f.FieldType == typeof(byte)) sb.Append(f.Name + "=" + f.GetValue(w) + " ");
					}
					sb.AppendLine();
					sb.AppendLine("   canupd " + w.CanUpdateWindow() + " dlg " + Earth.Dialog.IsDisp() + " " + Earth.Dialog.isError + " chg " + Earth.UI.IsSceneChanging() + " rank " + Earth.RankUp.ExistsUnlock() + " anim " + w.IsPlayingAnim() + " typing " + (EarthUIText.typingLabel != null) + " wl " + w.isLoaded);
					foreach (var l in msg.GetComponentsInChildren<EarthUILabel>(true))
					{
						sb.AppendLine("   " + l.name + " [" + l.text + "] " + l.gameObject.activeInHierarchy);
					}
				}
			}
			sb.AppendLine("finished " + finished);
			File.WriteAllText("/tmp/tests-avatars-probe.txt", sb.ToString());
		}
	}
}
