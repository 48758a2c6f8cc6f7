using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using UnityEngine;
using Xunit;

namespace Earth.Tests
{
	/// <summary>
	/// A server on this machine for one test: answers every request on http://127.0.0.1:&lt;free port&gt;/ from
	/// another thread and keeps what it was sent.
	/// </summary>
	sealed class TestServer : IDisposable
	{
		internal sealed class Request
		{
			public string Method;
			public string Path;
			public NameValueCollection Form;
		}

		internal sealed class Reply
		{
			public int Status = 200;
			public byte[] Body = new byte[0];

			public static Reply Text(string text, int status = 200)
			{
				return new Reply { Status = status, Body = Encoding.UTF8.GetBytes(text) };
			}
		}

		private readonly HttpListener m_listener = new HttpListener();
		private readonly Func<Request, Reply> m_answer;
		private readonly List<Request> m_requests = new List<Request>();

		public readonly string Url;

		public TestServer(Func<Request, Reply> answer)
		{
			m_answer = answer;
			var probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			int port = ((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();
			Url = "http://127.0.0.1:" + port;
			m_listener.Prefixes.Add(Url + "/");
			m_listener.Start();
			new Thread(Serve) { IsBackground = true }.Start();
		}

		public List<Request> Requests
		{
			get { lock (m_requests) { return new List<Request>(m_requests); } }
		}

		private void Serve()
		{
			while (m_listener.IsListening)
			{
				HttpListenerContext context;
				try
				{
					context = m_listener.GetContext();
				}
				catch (Exception)
				{
					return;
				}
				var request = new Request { Method = context.Request.HttpMethod, Path = context.Request.Url.AbsolutePath };
				using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
				{
					request.Form = System.Web.HttpUtility.ParseQueryString(reader.ReadToEnd());
				}
				lock (m_requests)
				{
					m_requests.Add(request);
				}
				Reply reply = m_answer(request);
				context.Response.StatusCode = reply.Status;
				context.Response.OutputStream.Write(reply.Body, 0, reply.Body.Length);
				context.Response.Close();
			}
		}

		public void Dispose()
		{
			m_listener.Close();
		}
	}

	public class SessionTests
	{
		/// <summary>
		/// Runs the engine's frames until the condition holds. Each frame also gives the loopback reply a
		/// moment of real time, so that it arrives within the game's request timeout.
		/// </summary>
		internal static int RunUntil(Func<bool> done, int maxFrames = 1500)
		{
			int frames = 0;
			while (!done() && frames < maxFrames)
			{
				EngineLoop.RunFrame();
				Thread.Sleep(1);
				frames++;
			}
			return frames;
		}

		static string FromHex(string hex)
		{
			return Encoding.UTF8.GetString(Convert.FromHexString(hex));
		}

		/// <summary>The scene's "System" root as the program builds it, up to the session manager.</summary>
		internal static SessionMng NewSession()
		{
			EngineLoop.Reset();
			var system = new GameObject("System");
			// Without the hidden module the program runs on its failure path (the saved data keeps less).
			system.AddComponent<DynamicScriptMng>();
			return system.AddComponent<SessionMng>();
		}

		/// <summary>
		/// A request of the game's session API (its parameters go out encoded) to the test server. Lobby
		/// requests can't be formed without the hidden module: their form is chosen by comparing the API path
		/// with URL_API's, and both read null.
		/// </summary>
		static void Send(SessionMng session, TestServer server, CBCommData cb)
		{
			session.persistentData.url = server.Url;
			session.persistentData.sessionId = "session-1";
			session.EmotionalStampRegister(cb, "stamp01");
		}

		[Fact]
		public void ARequestGoesOutEncodedAndSignedAndItsReplyIsHandedToTheCallback()
		{
			SessionMng session = NewSession();
			string json = "{\"status\":\"0\",\"vp\":7,\"handling\":0,\"cav\":0,\"time\":1700000000,\"data\":{\"registered\":true}}";
			using (var server = new TestServer(r => TestServer.Reply.Text(json)))
			{
				CommData reply = null;
				Send(session, server, d => reply = d);
				RunUntil(() => reply != null);

				Assert.NotNull(reply);
				Assert.Equal(ConnectState.SUCCESS, reply.state);
				Assert.False(reply.handling);
				Assert.Equal(7, reply.vp);
				IDictionary data = (IDictionary)((IDictionary)MiniJSON.Json.Deserialize(reply.response))["data"];
				Assert.Equal(true, data["registered"]);

				TestServer.Request request = Assert.Single(server.Requests);
				Assert.Equal("POST", request.Method);
				Assert.Equal("session-1", request.Form["s"]);
				string param = FromHex(request.Form["d"]);
				Assert.Equal("stamp01", ((IDictionary)MiniJSON.Json.Deserialize(param))["emotionalStampId"]);
				// The signature is taken over the plain JSON, not the encoded text.
				Assert.Equal(NetworkUtil.GetHash(param), request.Form["h"]);
			}
		}

		[Fact]
		public void AMaintenanceReplyWithHandlingShowsTheMaintenanceMessageInsteadOfCallingBack()
		{
			SessionMng session = NewSession();
			string json = "{\"status\":\"HDQ-999-999\",\"handling\":1,\"vp\":0,\"cav\":0,\"data\":{\"beginDt\":1,\"endDt\":2,\"message\":\"Down for maintenance\"}}";
			using (var server = new TestServer(r => TestServer.Reply.Text(json)))
			{
				bool called = false;
				MaintenanceDialog.bodyText = null;
				SingletonMonoBehaviour<SoundMng>.instance.ToString();
				Send(session, server, d => called = true);
				RunUntil(() => MaintenanceDialog.bodyText != null, 300);

				Assert.Equal("Down for maintenance", MaintenanceDialog.bodyText);
				Assert.False(called);
				Assert.Equal(Scene.eBootMode.Initial, Scene.BootMode);
			}
		}

		[Fact]
		public void AnErrorStatusWithoutHandlingDropsTheSessionAndEveryLaterRequest()
		{
			SessionMng session = NewSession();
			string json = "{\"status\":\"HDQ-999-999\",\"handling\":0,\"data\":{\"message\":\"Down for maintenance\"}}";
			using (var server = new TestServer(r => TestServer.Reply.Text(json)))
			{
				bool called = false;
				Send(session, server, d => called = true);
				RunUntil(() => session.IsError(), 300);
				session.EmotionalStampRegister(d => called = true, "stamp02");
				RunUntil(() => false, 30);

				Assert.True(session.IsError());
				Assert.False(called);
				Assert.Null(session.persistentData.sessionId);
				Assert.Single(server.Requests);
			}
		}

		[Fact]
		public void ANetworkErrorIsRetriedAfterThreeSecondsAndTheRetryIsHandedToTheCallback()
		{
			SessionMng session = NewSession();
			int count = 0;
			string json = "{\"status\":\"0\",\"vp\":0,\"cav\":0,\"time\":1700000000,\"data\":{}}";
			using (var server = new TestServer(r => Interlocked.Increment(ref count) == 1 ? TestServer.Reply.Text("busy", 503) : TestServer.Reply.Text(json)))
			{
				var replies = new List<CommData>();
				Send(session, server, d => replies.Add(d));
				RunUntil(() => server.Requests.Count == 1);
				int frames = RunUntil(() => replies.Count > 0);
				RunUntil(() => false, 10);

				Assert.Equal(2, server.Requests.Count);
				Assert.Single(replies);
				Assert.Equal(ConnectState.SUCCESS, replies[0].state);
				// The engine's frames are 1/30 s: the second try waits out three seconds.
				Assert.InRange(frames, 90, 200);
			}
		}

		/// <summary>
		/// The game-over screen's recommended items, as the screen asks for them (its party comes from
		/// SubPartyMng, which reads the hidden module): the request carries the config it is handed and the
		/// reply's items come back as the list the screen fills (an error reply goes the session's error way, as
		/// AnErrorStatusWithoutHandlingDropsTheSessionAndEveryLaterRequest shows).
		/// </summary>
		[Fact]
		public void TheGameOverRequestCarriesItsConfigAndItsReplyGivesTheItemList()
		{
			SessionMng session = NewSession();
			TestData.WritePersistent("dbm/item_mast", TestData.Table(new object[] { "id", "ITM0001", "valid", 1 }, new object[] { "id", "ITM0002", "valid", 1 }));
			Assert.True(SingletonMonoBehaviour<dbItem>.instance.LoadMessagePack("dbm/item_mast"));
			string json = "{\"status\":\"0\",\"items\":[{\"itemId\":\"ITM0002\",\"itemCnt\":3},{\"itemId\":\"ITM0001\",\"itemCnt\":1}]}";
			using (var server = new TestServer(r => TestServer.Reply.Text(json)))
			{
				session.persistentData.url = server.Url;
				session.persistentData.sessionId = "session-1";
				CommData data = session.API_DungeonItemRecomDeed("config-1");
				RunUntil(() => !data.IsConnecting());

				Assert.True(data.IsSuccess());
				string param = FromHex(Assert.Single(server.Requests).Form["d"]);
				Assert.Equal("config-1", ((IDictionary)MiniJSON.Json.Deserialize(param))["config"]);
				List<infoItem2> items = SessionUtil.JsonToInfoItem2List(data);
				Assert.Equal(2, items.Count);
				Assert.Equal("ITM0002", items[0].id);
				Assert.Equal(3, items[0].num);
				Assert.Equal("ITM0001", items[1].id);
			}
		}
	
		//------------------------------------------------------------------------
		// Asset files
		//------------------------------------------------------------------------
		static string Md5(string text)
		{
			return Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(text))).ToLowerInvariant();
		}

		/// <summary>
		/// Before fetching a file the download step checks the copy in the data folder against the file map:
		/// one whose size and hash match isn't fetched again; one that differs, or a file the map doesn't
		/// list, is not taken as present. (Fetching itself first reads a storage margin from the hidden
		/// module, and the file map's own file is read only through the module's decoder: the test hands the
		/// map its entry.)
		/// </summary>
		[Fact]
		public void TheDownloadStepTakesALocalFileAsPresentOnlyWhenItMatchesTheFileMap()
		{
			SessionMng session = NewSession();
			GameObject system = session.gameObject;
			AssetSynchronizer synchronizer = system.AddComponent<AssetSynchronizer>();
			system.AddComponent<FileExtractor>();
			dbEncryptFileMap map = system.AddComponent<dbEncryptFileMap>();
			EngineLoop.RunFrame();
			map.Add(new entityEncryptFileMap { srcPath = "dbm/item", fullpath = "dbm/item", size = 10, hash = Md5("item table") });
			TestData.WritePersistent("dbm/item", Encoding.UTF8.GetBytes("item table"));

			var states = new List<ConnectState>();
			var reasons = new List<FileSynchronizeErrorReason>();
			Action<ConnectState, FileSynchronizeErrorReason, string> done = (state, reason, name) => { states.Add(state); reasons.Add(reason); };
			synchronizer.insertOneFileSync(synchronizer.getCheckInfo("dbm/item", eLOAD_PATH.AUTO), done);
			Assert.Equal(ConnectState.SUCCESS, Assert.Single(states));
			Assert.True(synchronizer.verifyFileHash("dbm/item"));

			// Same size, one letter off.
			TestData.WritePersistent("dbm/item", Encoding.UTF8.GetBytes("item tabl?"));
			Assert.False(synchronizer.verifyFileHash("dbm/item"));

			synchronizer.insertOneFileSync(synchronizer.getCheckInfo("dbm/other", eLOAD_PATH.AUTO), done);
			Assert.Equal(ConnectState.ERROR, states[1]);
			Assert.Equal(FileSynchronizeErrorReason.NO_ENTRY_FILE_ID, reasons[1]);
			Assert.False(synchronizer.verifyFileHash("dbm/other"));
		}

		//------------------------------------------------------------------------
		// Saved data
		//------------------------------------------------------------------------
		[Fact]
		public void SavedDataLoadsBackAndFallsBackToItsSecondCopyWhenTheFirstIsDamaged()
		{
			NewSession();
			var saved = new PersistentData();
			saved.Delete();
			saved.uuid = "uuid-1";
			saved.userCode = "user-1";
			saved.url = "http://127.0.0.1:1/";
			saved.sessionId = "session-1";
			saved.scut = 42;
			saved.duplication = true;
			saved.assetVersion = 9;
			saved.Save();

			var loaded = new PersistentData();
			Assert.True(loaded.Load());
			Assert.Equal("uuid-1", loaded.uuid);
			Assert.Equal("user-1", loaded.userCode);
			Assert.Equal("http://127.0.0.1:1/", loaded.url);
			Assert.Equal("session-1", loaded.sessionId);
			Assert.Equal(42, loaded.scut);
			Assert.True(loaded.duplication);
			// Without the hidden module only the account and session part is restored.
			Assert.Equal(0u, loaded.assetVersion);

			// A damaged first copy fails its hash: the second copy is read.
			string first = ExternalUtil.CreateFullpath(saved.GetFilenameFromIdx(0, 0), eLOAD_PATH.DEFAULT, false);
			byte[] bytes = File.ReadAllBytes(first);
			bytes[bytes.Length / 2] ^= 1;
			File.WriteAllBytes(first, bytes);
			var second = new PersistentData();
			Assert.True(second.Load());
			Assert.Equal("session-1", second.sessionId);

			saved.Delete();
			Assert.False(new PersistentData().Load());
		}
	}
}
