using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using UnityEngine;
using Xunit;

namespace Earth.Tests
{
	public class CharaMakeTests
	{
		// A game server on this machine: takes each request's form and answers with the reply the test gives.
		sealed class LoopbackServer : IDisposable
		{
			readonly HttpListener m_listener = new HttpListener();
			readonly string m_reply;
			public readonly List<NameValueCollection> forms = new List<NameValueCollection>();
			public readonly string url;

			public LoopbackServer(string reply)
			{
				var probe = new TcpListener(IPAddress.Loopback, 0);
				probe.Start();
				int port = ((IPEndPoint)probe.LocalEndpoint).Port;
				probe.Stop();
				url = "http://127.0.0.1:" + port + "/";
				m_reply = reply;
				m_listener.Prefixes.Add(url);
				m_listener.Start();
				m_listener.BeginGetContext(OnRequest, null);
			}

			void OnRequest(IAsyncResult ar)
			{
				HttpListenerContext context;
				try
				{
					context = m_listener.EndGetContext(ar);
				}
				catch (Exception)
				{
					return;
				}
				string body = new StreamReader(context.Request.InputStream, Encoding.UTF8).ReadToEnd();
				lock (forms)
				{
					forms.Add(System.Web.HttpUtility.ParseQueryString(body));
				}
				byte[] bytes = Encoding.UTF8.GetBytes(m_reply);
				context.Response.ContentLength64 = bytes.Length;
				context.Response.OutputStream.Write(bytes, 0, bytes.Length);
				context.Response.Close();
				m_listener.BeginGetContext(OnRequest, null);
			}

			public int Count
			{
				get { lock (forms) { return forms.Count; } }
			}

			// The request's parameters: the form's "d" is the JSON written as hex.
			public IDictionary<string, object> Param(int i)
			{
				string hex;
				lock (forms)
				{
					hex = forms[i]["d"];
				}
				return (IDictionary<string, object>)MiniJSON.Json.Deserialize(Encoding.UTF8.GetString(Convert.FromHexString(hex)));
			}

			public void Dispose()
			{
				m_listener.Close();
			}
		}

		// Runs frames until the condition holds (at most five seconds of wall time, for the loopback reply);
		// a frame with a request on the wire gives the reply a moment of real time, within the game's timeout.
		static void RunUntil(Func<bool> done)
		{
			var watch = Stopwatch.StartNew();
			while (!done() && watch.ElapsedMilliseconds < 5000)
			{
				EngineLoop.RunFrame();
				if (SingletonMonoBehaviour<SessionMng>.instance.isConnecting)
				{
					System.Threading.Thread.Sleep(5);
				}
			}
		}

		// The scene as the program loads it, then character creation opened through nguiMng as Earth.CharaMake.Load
		// does past its party-size read (GAMEDEFINE is in the hidden module), standing at the name step.
		static euiCharaMakeName OpenNameStep(LoopbackServer server)
		{
			EngineLoop.Reset();
			Program.LoadScene();
			EngineLoop.RunFrame();
			SingletonMonoBehaviour<SessionMng>.instance.persistentData.url = server.url;

			euiCharaMake make = SingletonMonoBehaviour<nguiMng>.instance.AddScene<euiCharaMake>(-1);
			make.saloonMode = true;
			make.StartScene();
			RunUntil(() => SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiCharaMakeName>() != null
				&& SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiCharaMakeName>().isInit);
			make.m_step = euiCharaMake.STEP.NAME;
			euiCharaMakeName name = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiCharaMakeName>();
			Assert.True(name.isInit);
			return name;
		}

		[Fact]
		public void CharaMakeNameCheckRefusesEmptyAndLongNamesAndAsksTheServerForAGoodOne()
		{
			using (var server = new LoopbackServer("{\"status\":\"0\"}"))
			{
				euiCharaMakeName name = OpenNameStep(server);
				euiCharaMake make = name.m_parent;
				EarthUILabel label = Array.Find(name.GetComponentsInChildren<EarthUILabel>(true), l => l.name == "Name Label");

				// An empty name is never sent (else it would be the first request the server sees).
				make.m_name[0] = string.Empty;
				name.InitInput(0);
				name.TouchDecide(null);

				// A name is kept to six full-width characters: the seventh is refused, half-width letters widen.
				make.m_name[0] = "ABCDEFG";
				name.InitInput(0);
				Assert.Equal("ＡＢＣＤＥＦ", label.text);
				name.TouchDecide(null);
				Assert.Equal("ＡＢＣＤＥＦ", make.m_name[0]);
				RunUntil(() => make.m_step != euiCharaMake.STEP.NAME);

				Assert.Equal(1, server.Count);
				Assert.Equal("ＡＢＣＤＥＦ", server.Param(0)["name"]);
				// The server took the name: on to the check step.
				Assert.Equal(euiCharaMake.STEP.CHECK, make.m_step);
			}
		}

		[Fact]
		public void CharaMakeNameRefusedByTheServerStaysAtTheNameStep()
		{
			using (var server = new LoopbackServer("{\"status\":\"0\",\"code\":1}"))
			{
				euiCharaMakeName name = OpenNameStep(server);
				euiCharaMake make = name.m_parent;
				EarthUILabel decide = Array.Find(name.GetComponentsInChildren<EarthUILabel>(true), l => l.name == "Decide Label");

				make.m_name[0] = "ゆうしゃ";
				name.InitInput(0);
				name.TouchDecide(null);
				// The answer carries a code: the decide button turns to the red "can't use" text.
				RunUntil(() => decide.text.StartsWith("[FF0000]"));

				Assert.Equal(1, server.Count);
				Assert.Equal("ゆうしゃ", server.Param(0)["name"]);
				Assert.StartsWith("[FF0000]", decide.text);
				Assert.Equal(euiCharaMake.STEP.NAME, make.m_step);
			}
		}
	}
}
