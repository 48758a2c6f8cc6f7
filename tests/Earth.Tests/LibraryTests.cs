using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;
using Xunit;

namespace Earth.Tests
{
	public class LibraryTests
	{
		// Runs frames until the condition holds (at most five seconds of wall time, for the loopback socket).
		static void RunUntil(Func<bool> done)
		{
			var watch = Stopwatch.StartNew();
			while (!done() && watch.ElapsedMilliseconds < 5000)
			{
				EngineLoop.RunFrame();
				Thread.Yield();
			}
		}

		// A Lua state set up as LuaMng sets up each script's: the game's glue registered, and a read-only
		// table of defines as RegisterGlobalDefines makes them (its GAMEDEFINE values are in the hidden module).
		static LuaInterface.Lua GameLua()
		{
			var lua = new LuaInterface.Lua();
			Earth.Lua.RegisterROTable(lua.luaState, "OS_KIND",
				new Dictionary<string, int>() {
				{ "ANDROID", 1 },
				{ "IPHONE", 2 },
			});
			LuaMng.RegistCommonFunctions(lua);
			return lua;
		}

		[Fact]
		public void AScriptReadsTheReadOnlyTableAndCallsTheGamesGlue()
		{
			EngineLoop.Reset();
			using (LuaInterface.Lua lua = GameLua())
			{
				object[] result = lua.DoString(
					"UI_ButtonCtrl(false)\n" +
					"return OS_KIND.IPHONE, UI_IsButtonCtrl(), Obj_FlagGet('no_such_object', 3), Obj_FlagGet('no_such_object')");

				// Numbers come back as double, as Lua 5.1 gave them.
				Assert.Equal(2.0, result[0]);
				// The glue reached the game's button manager, and read it back.
				Assert.Equal(false, result[1]);
				Assert.False(euiButtonMng.instance.callbackEnabled);
				// A stack glue function: no object answers false; a missing argument answers nothing.
				Assert.Equal(false, result[2]);
				Assert.Equal(3, result.Length);

				lua.DoString("UI_ButtonCtrl(true)");
				Assert.True(euiButtonMng.instance.callbackEnabled);
			}
		}

		[Fact]
		public void WritingOrMisreadingTheReadOnlyTableIsALuaErrorThatReachesOnError()
		{
			EngineLoop.Reset();
			var errors = new List<string>();
			LuaInterface.Lua.onError = errors.Add;
			try
			{
				using (LuaInterface.Lua lua = GameLua())
				{
					Assert.Null(lua.DoString("OS_KIND.IPHONE = 5"));
					Assert.Null(lua.DoString("return OS_KIND.WINDOWS"));
					// setmetatable can't strip the guard either.
					Assert.Null(lua.DoString("setmetatable(OS_KIND, nil)"));

					Assert.Equal(3, errors.Count);
					Assert.Contains("Attempt to modify read-only table", errors[0]);
					Assert.Contains("Attempt to access undefined key:WINDOWS", errors[1]);
					Assert.Equal(2.0, lua.DoString("return OS_KIND.IPHONE")[0]);
				}
			}
			finally
			{
				LuaInterface.Lua.onError = null;
			}
		}

		// A multiplayer room server on this machine: answers the first message with the replies given, then
		// waits for the client to close.
		sealed class RoomServer : IDisposable
		{
			readonly HttpListener m_listener = new HttpListener();
			public readonly string url;
			readonly TaskCompletionSource<string> m_received = new TaskCompletionSource<string>();
			public readonly Task serving;

			public RoomServer(params string[] replies)
			{
				var probe = new TcpListener(IPAddress.Loopback, 0);
				probe.Start();
				int port = ((IPEndPoint)probe.LocalEndpoint).Port;
				probe.Stop();
				m_listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
				m_listener.Start();
				url = "ws://127.0.0.1:" + port + "/multibattle/room";
				serving = Task.Run(() => Serve(replies));
			}

			// The first message the client sent.
			public Task<string> received
			{
				get { return m_received.Task; }
			}

			async Task Serve(string[] replies)
			{
				HttpListenerContext context = await m_listener.GetContextAsync();
				WebSocket ws = (await context.AcceptWebSocketAsync(null)).WebSocket;
				var buffer = new byte[8192];
				WebSocketReceiveResult r = await ws.ReceiveAsync(new ArraySegment<byte>(buffer), CancellationToken.None);
				m_received.SetResult(Encoding.UTF8.GetString(buffer, 0, r.Count));
				foreach (string reply in replies)
				{
					await ws.SendAsync(new ArraySegment<byte>(Encoding.UTF8.GetBytes(reply)), WebSocketMessageType.Text, true, CancellationToken.None);
				}
				r = await ws.ReceiveAsync(new ArraySegment<byte>(buffer), CancellationToken.None);
				if (r.MessageType == WebSocketMessageType.Close)
				{
					await ws.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, "", CancellationToken.None);
				}
			}

			public void Dispose()
			{
				m_listener.Close();
			}
		}

		[Fact]
		public void MultiPlayMngSendsAProtocolToTheRoomAndHandsTheRepliesToItsCallback()
		{
			using (var server = new RoomServer(
				"{\"pid\":\"SS_PLAYER_LIVE\",\"userCode\":\"u2\"}",
				"{\"pid\":\"SS_PLAYER_JOIN\",\"userCode\":\"u2\"}"))
			{
				EngineLoop.Reset();
				MultiPlayMng mng = SingletonMonoBehaviour<MultiPlayMng>.instance;
				mng.url = server.url;
				var replies = new List<IDictionary>();
				bool opened = false;
				mng.Connect(replies.Add, () => opened = true);
				RunUntil(() => opened);
				Assert.Equal(MultiPlayMng.eNetState.Open, mng.NetState);

				mng.CreateProtocol("SS_TEST", d => mng.AddParam(d, "turn", 3));
				mng.SendMsg();
				RunUntil(() => replies.Count == 2);

				// The message as the room gets it: {m:{uid}, d:{pid, ...}}.
				Assert.True(server.received.Wait(2000));
				var sent = (IDictionary<string, object>)MiniJSON.Json.Deserialize(server.received.Result);
				var m = (IDictionary<string, object>)sent["m"];
				var d = (IDictionary<string, object>)sent["d"];
				Assert.Equal(32, ((string)m["uid"]).Length);
				Assert.Equal("SS_TEST", d["pid"]);
				Assert.Equal(3L, d["turn"]);

				// Every reply reaches the callback in order; the heartbeat is kept out of the log and the count.
				Assert.Equal("SS_PLAYER_LIVE", replies[0]["pid"]);
				Assert.Equal("SS_PLAYER_JOIN", replies[1]["pid"]);
				Assert.Equal(1, mng.GetLogCount());
				Assert.Single(mng.GetMessageLog());

				// Closing: the room sees the close and ends.
				mng.Close();
				Assert.Equal(MultiPlayMng.eNetState.Close, mng.NetState);
				RunUntil(() => server.serving.IsCompleted);
				Assert.True(server.serving.IsCompletedSuccessfully);
			}
		}

		[Fact]
		public void EachReasonForLeavingTheRoomShowsItsOwnText()
		{
			foreach (var (reason, key) in new[] {
				(eMULTI_LEAVE_ERROR.HOST_INTERRUPTION, "SYS_MULTI_LEAVE_KICK"),
				(eMULTI_LEAVE_ERROR.MEMBER_LOBBY, "SYS_MULTI_LEAVE_ROOM"),
				(eMULTI_LEAVE_ERROR.NOT_STATUS, "SYS_MULTI_ROOM_ENTER_NOT_STATUS") })
			{
				EngineLoop.Reset();
				nguiMng.instance.prefabUI = Program.UIPrefab();
				nguiMng.instance.prefabPanel = GameObject.CreatePlaceholder("Panel");
				EngineLoop.RunFrame();
				new GameObject("Multi").AddComponent<euiMulti>().MultiErrorEnd(reason);

				// Only the app's own messages are loaded here, so the dialog shows the key itself.
				string text = SingletonMonoBehaviour<msgMng>.instance.GetMsg(key);
				EngineLoop.Run(5);
				euiDialog dialog = nguiMng.instance.GetScene<euiDialog>();
				Assert.Contains(dialog.GetComponentsInChildren<EarthUILabel>(true), label => label.text == text);
			}
		}

		// ---- the scatter effect's bullets (Bullet) ----

		static Bullet.DESC Straight(float targetTime)
		{
			return new Bullet.DESC { kind = Bullet.eKIND.STRAIGHT, initRadian = 0f, initSpeed = 100f, maxSpeed = 100f, multiSpeed = 1f, targetTime = targetTime };
		}

		[Fact]
		public void ABulletHitsATargetItPassesInOneStepAndOtherwiseFliesForItsStagesWholeTime()
		{
			// One step of a second carries it from 0 to 100 along x, past the target at 70.
			var bullet = new Bullet();
			bullet.Initialize(Vector2.zero, new Vector2(70f, 0f), 5f, new[] { Straight(10f) });
			bullet.Update(1f);
			Assert.False(bullet.IsEnable());

			// Off its path, the bullet ends with its one-second stage: at the fourth quarter second.
			bullet.Initialize(Vector2.zero, new Vector2(0f, 500f), 5f, new[] { Straight(1f) });
			Assert.Equal(new[] { -1, -1, -1, 1 }, new[] { bullet.Update(0.25f), bullet.Update(0.25f), bullet.Update(0.25f), bullet.Update(0.25f) });
		}

		// ---- the list table (nguiListTable) ----

		[Fact]
		public void AListGrowingLeftLaysItsItemsEdgeToEdgeWhereverTheirPivotLies()
		{
			EngineLoop.Reset();
			Program.LoadScene();
			EngineLoop.RunFrame();
			var info = new nguiListInfo();
			info.clipRange = new Vector4(0f, 0f, 400f, 100f);
			info.movement = eNguiListMovement.Horizontal;
			info.addPos = eNguiListAddPos.BottomLeft;
			GameObject parent = SingletonMonoBehaviour<nguiMng>.instance.CreateGameObject("Parent");
			nguiListPanel list = Earth.ListUI.Create("List", parent.transform, info, 3000);
			// Two items 100 wide: the first with its pivot at its left edge, the second at its centre.
			var leftPivot = new Bounds(new Vector3(50f, 0f), new Vector3(100f, 100f, 0f));
			var centred = new Bounds(Vector3.zero, new Vector3(100f, 100f, 0f));
			list.Add(new GameObject("Item1"), leftPivot);
			list.Add(new GameObject("Item2"), centred);
			list.Reposition();

			// The second stands left of the first, its right edge at the first's left edge.
			Assert.Equal(list.GetItem(1).localPosition.x + leftPivot.min.x, list.GetItem(2).localPosition.x + centred.max.x);
		}

		// ---- the game's sprite widget (EarthUISprite) ----

		[Fact]
		public void ASpriteWidgetIsDrawnAroundThePivotOfItsCurrentSprite()
		{
			EngineLoop.Reset();
			var texture = new Texture2D(64, 64);
			EarthUISprite widget = new GameObject("Sprite").AddComponent<EarthUISprite>();
			widget.width = 64;
			widget.height = 64;
			widget.sprite2D = Sprite.Create(texture, new Rect(0f, 0f, 64f, 64f), new Vector2(0.5f, 0.5f));
			Assert.Equal(new Vector4(-32f, -32f, 32f, 32f), widget.drawingDimensions);

			// The same art with its pivot at the bottom left corner, then the widget's own pivot.
			widget.sprite2D = Sprite.Create(texture, new Rect(0f, 0f, 64f, 64f), Vector2.zero);
			Assert.Equal(new Vector4(0f, 0f, 64f, 64f), widget.drawingDimensions);
			widget.useOriginalPivot = true;
			widget.pivotX = 1f;
			Assert.Equal(new Vector4(-64f, -32f, 0f, 32f), widget.drawingDimensions);
		}
	}
}
