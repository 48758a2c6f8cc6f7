/*
 * Sends game server requests one at a time from a queue, then decides for each reply whether to
 * run the caller's callback or to clear the session and soft-reset the app. Each public request
 * method builds a CommData through one of the CreateCommData helpers, adds parameters, appends it
 * to m_listCommData and returns it so the caller can poll it. CoroutineUpdate takes the head of
 * that list, runs Request to completion, and only then removes it. Request picks the form layout
 * from paramEnc and the endpoint, retries network failures behind a user prompt, and reads status,
 * vp and cav from the reply. Quest notices and gem box moves are collected in fields and turned
 * into queued requests later, and the last decode value kept after a reply is written to
 * persistent data on pause or destroy.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using Earth;
using Earth.Json;
using MiniJSON;

/// <summary>
/// Singleton component. Awake must run before any request method is used, because it creates the
/// queue, the quest dictionaries, the reference book list and persistentData, which every request
/// builder reads or appends to.
/// </summary>
public class SessionMng : SingletonMonoBehaviour<SessionMng>
{
	/// <summary>
	/// Path constants kept on the class. The kirakira request methods further down take their
	/// endpoints from URL_API, not from these constants.
	/// </summary>
	public const string KIRAKIRA_REFILL = "/api/kirakira/refill";
	public const string KIRAKIRA_PICKUP = "/api/kirakira/pickup";

	/// <summary>
	/// Holds the value returned by NetworkUtil.GetDD after the latest successful reply. Request
	/// sets it to null before every send. OnApplicationPause and OnDestroy copy a non-empty value
	/// into persistentData.wt, save, and null it again.
	/// </summary>
	private string saveDecodeDesc;
	/// <summary>
	/// Set to true by each reset path in Request: negative vp, newer asset version, or a failed
	/// reply. While it is true, CoroutineUpdate empties the queue at the top of every pass. The
	/// field is private and no member of this class sets it back to false.
	/// </summary>
	private bool errReset = false;

	public void OutputLog()
	{
		return;
	}

	public string GetOutputText()
	{
		string debugText = string.Empty;

		return (debugText);
	}

	/// <summary>
	/// CoroutineUpdate calls this on every pass to decide whether to drop all pending requests.
	/// </summary>
	public bool IsError()
	{
		return errReset;
	}

	/// <summary>
	/// base.Awake runs first so the singleton instance is registered. The remaining lines give each
	/// shared collection, host string and counter its starting value. Any request method called
	/// before this point would append to a null list.
	/// </summary>
	protected override void Awake()
	{
		base.Awake();

		NetworkUtil.Init();

		///リクエストキュー初期化
		m_listCommData = new List<CommData>();

		///ロビーサーバー名クリア
		isConnecting = false;
		m_lobbyHOST = string.Empty;
		// Request compares data.url with these exact strings to decide whether a reply is plain
		// JSON. A lobby host that is changed later must therefore still equal the url stored in
		// CommData for lobby replies to be read on the plain path.
		m_lobbyFQDN_HTTPS = "https://lobby.game.example";
		m_lobbyFQDN_HTTP = "http://lobby.game.example";

		///データ管理初期化
		persistentData = new PersistentData();

		///保存用データ初期化
		saveDecodeDesc = null;

		///未受け取りギフトボックスの報酬渡す処理制御
		m_bGemBox = false;
		// Gem box state starts idle: no moves pending and nothing accumulated for either
		// destination.
		m_MoveGemBox = 0;
		m_MovedToBridge = 0;
		m_MovedToPresent = 0;
		///最低通信バージョンチェック
		m_checkCav = false;
		///タグ管理
		m_rv = 0;

		m_missionObjectId = null;
		m_missionIndex = 0;
		m_referenceBookMonsterId = new List<string>();
		m_questAccept = new Dictionary<string, eQUEST_NOTICE>();
		m_questUpdateGeneric = new Dictionary<string, eQUEST_NOTICE>();
	}

	private void Start()
	{
		// The queue-draining coroutine is started once, in Start, after Awake has built the queue.
		// It runs for as long as this component is alive.
		StartCoroutine(CoroutineUpdate());
	}

	private void Update()
	{
	}

	/// <summary>
	/// Runs forever and sends one request at a time. Each pass first turns any collected quest
	/// notices into queued requests. If anything is queued, it sends the head and waits for Request
	/// to finish before removing it, so requests reach the server in the order they were added and
	/// never overlap.
	/// </summary>
	public IEnumerator CoroutineUpdate()
	{
		CommData data = null;

		while (true)
		{
			// Once a reset path has set errReset, everything still queued is discarded instead of
			// sent, on this pass and every later one.
			if (this.IsError())
			{
				this.m_listCommData.Clear();
			}

			// The quest flushes run before the empty check, so a batch built here is sent in this
			// same pass when the queue was otherwise empty.
			this.QuestAccept();
			this.QuestUpdateGeneric();

			// With nothing queued, the coroutine waits one frame and checks again, so new requests
			// are noticed at most one frame after they are added.
			if (m_listCommData.Count <= 0)
			{
				yield return null;
				continue;
			}

			// The head stays in the list while it is in flight. Requests added during the send
			// line up behind it, and RemoveAt(0) afterwards removes exactly the one that was sent.
			data = m_listCommData[0];

			yield return StartCoroutine(Request(data));

			m_listCommData.RemoveAt(0);
		}
	}

	/// <summary>
	/// Sends one CommData and settles its outcome. It builds the form, posts it with retries,
	/// classifies the reply into a ConnectState, and then either sets data.state and calls data.cb
	/// in the SUCCESS branch or runs one of the reset paths that clear the session and soft-reset.
	/// The failure branch at the end never calls data.cb and leaves data.state untouched.
	/// </summary>
	private IEnumerator Request(CommData data)
	{
		float comm_timeout_seconds;
		int comm_timeout_retry;
		// The retry count drives the loop below. With N retries there are N+1 silent attempts
		// before the user is asked whether to try again.
		if (SingletonMonoBehaviour<dbVariableMast>.IsInstance())
		{
			comm_timeout_seconds = SingletonMonoBehaviour<dbVariableMast>.instance.comm_timeout_seconds;
			comm_timeout_retry = SingletonMonoBehaviour<dbVariableMast>.instance.comm_timeout_retry;
		}
		else
		{
			// 仮(dbVariableMast読み込み中用)
			comm_timeout_seconds = 60.0f;
			comm_timeout_retry = 1;
		}

		/// リクエスト用のオブジェクト作成
		WWWForm form = new WWWForm();

		//リクエストのJSON文字列を取得
		string param = Json.Serialize(data.param);

		// Encoded requests carry the JSON under d and a hash under h. They also carry one identity
		// field: the multi token t, plus room r, for MULTI requests, or otherwise the session id s
		// when one exists. Before login there is neither s nor t, only d and h.
		if (data.paramEnc == eParamEnc.Encode)
		{
			/// フォームパラメータにデータ格納
			string paramEncode = null;
			// EncodeHex receives true as its second argument before a session exists and for every
			// MULTI request. With a session on the API server, the one-argument overload is used
			// instead.
			if ((string.IsNullOrEmpty(persistentData.sessionId)) ||
				(data.eCommType == eCOMMTYPE.MULTI))
			{
				paramEncode = NetworkUtil.EncodeHex(param, true);
			}
			else
			{
				paramEncode = NetworkUtil.EncodeHex(param);
			}

			//リクエストのJSON文字列のハッシュ値を計算しておく
			string requestHash = NetworkUtil.GetHash(param);

			if (data.eCommType == eCOMMTYPE.MULTI)
			{
				form.AddField("t", m_multiToken);

				// The room field is added only while MultiPlayMng holds a non-empty room name.
				if (SingletonMonoBehaviour<MultiPlayMng>.instance.sRoomName != string.Empty)
				{
					form.AddField("r", SingletonMonoBehaviour<MultiPlayMng>.instance.sRoomName);
				}
			}
			else if (!string.IsNullOrEmpty(persistentData.sessionId))
			{//API通信
				form.AddField("s", persistentData.sessionId);
			}
			form.AddField("d", paramEncode);
			form.AddField("h", requestHash);
		}
		else if( data.paramEnc == eParamEnc.MultiEncode )
		{
			// Multi-encoded requests pass the room password from NetworkUtil to the encoder and
			// always add t. That is m_multiToken, or the t stored in the params when m_multiToken
			// is the empty string, with an empty string as the final fallback.
			string paramEncode = NetworkUtil.EncodeHex_Multi_Debug(param, NetworkUtil.GetRoomPassword());
			form.AddField("d", paramEncode);

			string token = m_multiToken;
			if (token == string.Empty) {
				token = dbUtil.GetString(data.param, "t", string.Empty);
			}
			form.AddField("t", token);

			//createRoomかjoinRoomが入っているAPIはroomidが入らないので除外
			string roomId = dbUtil.GetString(data.param, "roomId", null);
			// Precedence for r: MultiPlayMng's room name first, then the roomId parameter. When
			// neither exists, no r field is sent.
			if (SingletonMonoBehaviour<MultiPlayMng>.instance.sRoomName != string.Empty)
			{
				roomId = SingletonMonoBehaviour<MultiPlayMng>.instance.sRoomName;
			}
			if (roomId != null)
			{
				form.AddField("r", roomId);
			}
		}
		else if (data.api == URL_API.GET_PUBLIC_KEY) {
			//マルチ用公開鍵取得API
			form.AddField("t", (string)data.param["t"]);
		}
		else if (data.api == URL_API.ROOM_CREATEROOM_NEW)
		{
			//roomId、tを「input」配下に含めず格納
			string paramEncode = "{\"key\":\"" + (string)data.param["key"] + "\"}";
			// Here d is a hand-built JSON object with the single member key, not the serialized
			// param. t goes alongside as a plain form field, and no encode or hash step applies.
			form.AddField("d", paramEncode);
			form.AddField("t", (string)data.param["t"]);
		}
		else if (data.api == URL_API.ROOM_SEARCHROOM)
		{
			//if target OR offer OR magicword
			StringBuilder sb = new StringBuilder();
			// d is built by hand from whichever search keys are present, in the fixed order
			// lat/lon, offer, target, magicWord, with a comma only between members actually
			// written. Example: lat 35.5, lon 139.7 and offer 2 give
			// {"lat":35.5,"lon":139.7,"offer":2}. magicWord abc alone gives {"magicWord":"abc"}.
			// With none of the five keys, d is left out and only t is sent.
			if (data.param.ContainsKey("lat") ||
			    data.param.ContainsKey("lon") ||
			    data.param.ContainsKey("magicWord") ||
			    data.param.ContainsKey("offer") ||
			    data.param.ContainsKey("target"))
			{
				bool isSet = false;
				sb.Append("{");
				// lat and lon are written only as a pair. If just one of them is present, the
				// outer test still passes, and with no other keys d becomes {}.
				if (data.param.ContainsKey("lat") && data.param.ContainsKey("lon"))
				{
					sb.Append("\"lat\":");
					sb.Append(data.param["lat"]);
					sb.Append(",");
					sb.Append("\"lon\":");
					sb.Append(data.param["lon"]);
					isSet = true;
				}

				// isSet records whether a member has already been written, so each later member
				// knows to prefix a comma.
				if (data.param.ContainsKey("offer"))
				{
					if (isSet)
					{
						sb.Append(",");
					}
					sb.Append("\"offer\":");
					sb.Append(data.param["offer"]);
					isSet = true;
				}

				if (data.param.ContainsKey("target"))
				{
					if (isSet)
					{
						sb.Append(",");
					}
					sb.Append("\"target\":");
					sb.Append(data.param["target"]);
					isSet = true;
				}

				if (data.param.ContainsKey("magicWord"))
				{
					if (isSet)
					{
						sb.Append(",");
					}
					// magicWord is the only quoted value. This branch also writes the closing
					// brace, which is why the else below closes the object when magicWord is
					// absent.
					sb.Append("\"magicWord\":\"");
					sb.Append(data.param["magicWord"]);
					sb.Append("\"}");
					isSet = true;
				}
				else
				{
					sb.Append("}");
				}

				form.AddField("d", sb.ToString());
			}
			// t is added for every search request, whether or not d was built.
			form.AddField("t", (string)data.param["t"]);
		}
		else
		{
			/// フォームパラメータにデータ格納
			foreach (string key in data.param.Keys)
			{
				// Every other request goes out as ordinary form fields, one per parameter. Strings
				// are added only when non-empty, and ints are added as numbers. Values of any
				// other type, such as long, float, bool, lists or dictionaries, add no field in
				// this branch.
				if (data.param[key] is string)
				{
					if (!string.IsNullOrEmpty((string)data.param[key]))
					{
						form.AddField(key, (string)data.param[key]);
					}
				}
				else if (data.param[key] is int)
				{
					form.AddField(key, (int)data.param[key]);
				}
			}
		}

		Hashtable headers = form.headers;
		ConnectState state = ConnectState.CONNECTING;
		string maintenanceMessage = null;
		long cav = 0;

		// KeepALiveを切る：dsp対策
		{
			// Connection: close overwrites any existing value, so each attempt opens a new
			// connection instead of reusing a kept-alive one.
			string key = "Connection";
			string value = "close";
			if (headers.Contains(key))
			{
				headers[key] = value;
			}
			else
			{
				headers.Add(key, value);
			}
		}

		// 保存用データ
		saveDecodeDesc = null;

		// commCnt counts attempts since the last prompt. The network-error branch below explains
		// how it is reset and how that changes later retries.
		int commCnt = 0;
		bool finish;
		bool retry;

		/// 通信エラー時に一定回数再通信する。
		while (commCnt <= comm_timeout_retry)
		{
			//通信中画面を表示するか旧同期呼出しの場合は本来なしで行きたい
			if (data.cb != null)
			{
				// The waiting flag is raised only for requests that have a callback, once per
				// attempt. It is lowered unconditionally after the loop.
				SingletonMonoBehaviour<euiSceneMng>.instance.sessionWaiting = true;
			}

			/// URL、POSTパラメータなどの文字コードをUTF8に設定
			data.ReadyWWW();

			// State goes back to CONNECTING at the start of every attempt, so nothing from a
			// previous attempt carries into the checks below.
			state = ConnectState.CONNECTING;
			isConnecting = true;

			// A new WWW is created for each attempt from the same form bytes and headers.
			// Disposing it at the end of the using block also covers a timed-out attempt that is
			// abandoned before it finishes.
			using (WWW www = new WWW(data.url + data.api, form.data, EarthUtil.HashtableToDictionary(headers)))
			{
				// The timeout uses Time.time, which is scaled game time checked once per frame. It
				// therefore stretches, or stops, with Time.timeScale.
				float requestTime = Time.time;
				while (!www.isDone)
				{
					if (Time.time >= requestTime + comm_timeout_seconds)
					{
						state = ConnectState.ERR_NET_WORK;
						break;
					}

					yield return null;
				}

				// A timeout stores the text timeout as the response and is then handled exactly
				// like an HTTP error: it is retried.
				if (state == ConnectState.ERR_NET_WORK)
				{
					data.response = "timeout";
				}
				else if (www.error == null)
				{
					//返ってきたデータの復号化を行う
					var domainStr = data.url;
					// The reply is parsed as JSON here even when it will be decoded below, because
					// status chooses the branch. A missing status reads as "error", which matches
					// neither of the listed codes.
					IDictionary dicRes = (IDictionary)Json.Deserialize(www.text);
					var status = dbUtil.GetString(dicRes, "status", "error");
					// The reply is treated as plain JSON for the two lobby hosts, for the two
					// listed status codes on any host, and for every MULTI request. Everything
					// else goes to the NetworkUtil decoders.
					if (domainStr.Equals(m_lobbyFQDN_HTTP) ||
						domainStr.Equals(m_lobbyFQDN_HTTPS) ||
						status.Equals("HDQ-999-999") ||
						status.Equals("HDQ-999-002") ||
						(data.eCommType == eCOMMTYPE.MULTI)
					)
					{
						// On the plain path, status "0" is success. In that case vp, cav and the
						// server time are taken from the reply, and the whole body becomes
						// data.response.
						if (status.Equals("0"))
						{
							state = ConnectState.SUCCESS;
							data.response = www.text;
							data.vp = dbUtil.GetInt(dicRes, "vp", 0);
							cav = dbUtil.GetLong(dicRes, "cav", 0);
							EarthUtil.SetupTime(dbUtil.GetLong(dicRes, "time", 0));
						}
						else
						{
							// Any other status still counts as SUCCESS when handling is 1.
							// data.handling is set so the checks after the loop and the callback
							// can tell the two cases apart. Otherwise the state is ERR_APP_DATA.
							// In both cases data.response holds the status code, not the body, and
							// the server time is not applied.
							int handling = dbUtil.GetInt(dicRes, "handling", 0);
							if(handling == 1)
							{
								state = ConnectState.SUCCESS;
								data.handling = true;
							}
							else
							{
								state = ConnectState.ERR_APP_DATA;
							}
							data.response = status;
							data.vp = dbUtil.GetInt(dicRes, "vp", 0);
							cav = dbUtil.GetLong(dicRes, "cav", 0);

							// The maintenance message is captured only for these two codes. It is
							// acted on after the loop only if handling was also 1.
							if(status.Equals("HDQ-999-999") ||
								status.Equals("HDQ-999-002"))
							{
								SessionUtil.commMaintenance maintenance = SessionUtil.JsonToInfoGetMaintenanceInfo((IDictionary)dicRes["data"]);
								maintenanceMessage = maintenance.message;
							}
						}
					}
					else
					{
						string decode = null;
						// On the encoded path, the common-key decoder is used before a session
						// exists and the session decoder afterwards. The NetworkUtil getters below
						// report on the decode just performed, so they are read right after it.
						if (string.IsNullOrEmpty(persistentData.sessionId))
						{
							decode = NetworkUtil.DecodeResponseTextCommonKey(www.text);
						}
						else
						{
							decode = NetworkUtil.DecodeResponseText(www.text);
						}

						// The decode counts as success when it raised no error, or when handling
						// is 1 despite an error. Unlike the plain path, data.handling is written
						// in both directions here. On ERR_APP_DATA, data.response still receives
						// the decoded text.
						if ((NetworkUtil.GetIsLastError() == false) ||
							(NetworkUtil.GetLastHandling() == 1))
						{
							state = ConnectState.SUCCESS;
							data.response = decode;
							data.vp = NetworkUtil.GetLastVp();
							cav = NetworkUtil.GetLastCav();
							EarthUtil.SetupTime(NetworkUtil.GetLastUnixTime());
							if(NetworkUtil.GetLastHandling() == 1)
							{
								data.handling = true;
							}
							else
							{
								data.handling = false;
							}
						}
						else
						{
							state = ConnectState.ERR_APP_DATA;
							data.response = decode;
						}
					}
					// The parsed dictionary is emptied once state, response, vp and cav have been
					// copied out.
					dicRes.Clear();
					dicRes = null;
					status = null;
				}
				else
				{
					// An HTTP-level error is treated like a timeout, so it is retried. The WWW
					// error text goes into data.response.
					state = ConnectState.ERR_NET_WORK;
					data.response = www.error;
				}
			}

			// isConnecting is true only while a WWW is in flight and goes false after every
			// attempt, including failed ones.
			isConnecting = false;

			// Network failures are retried after a three-second wait, and the user is asked only
			// once commCnt reaches the retry count. Trace with comm_timeout_retry 1: failures at
			// commCnt 0 and 1, then a prompt; commCnt is reset to 0 and incremented to 1, so each
			// later failure prompts again after one attempt. With comm_timeout_retry 0, the
			// increment after the prompt makes commCnt 1, the loop condition fails, and
			// ERR_NET_WORK falls through to the failure branch.
			if (state == ConnectState.ERR_NET_WORK)
			{
				if (commCnt >= comm_timeout_retry)
				{
					//リトライオーバー
					bool dispError = true;

					// If a dialog is already open, the coroutine waits for it to close first. If
					// that dialog was an error dialog, no retry prompt is shown and the counter is
					// simply reset, so sending continues without asking.
					if (Dialog.IsDisp()) {
						if (Dialog.isError) {
							dispError = false;
						}

						// モーダルのダイアログ「以外」が出ている時は、そちらを優先するためここで抜ける
						while (Dialog.IsDisp()) {
							yield return null;
						}
					}

					// The waiting flag is raised again here regardless of data.cb, so the screen
					// stays blocked while the retry prompt is open.
					if (dispError) {
						finish = false;
						retry = false;

						SingletonMonoBehaviour<euiSceneMng>.instance.sessionWaiting = true;

						// The ErrorRetry callback sets finish and retry. The loop below polls
						// finish every frame, so the coroutine stays here for as long as the
						// prompt is open.
						Dialog.ErrorRetry("APP_ERR_CONNECT_2", eMsgKind.SYSTEM_ERROR_CONTINUE, delegate(bool result)
						{
							finish = true;
							retry = result;
						});

						while (!finish)
						{
							yield return null;
						}

						// Declining the retry clears and saves the session, returns to boot mode
						// and soft-resets. The coroutine itself then continues to the counter
						// reset below.
						if (!retry)
						{	///途中終了
							//セッション開放
							persistentData.ClearSession();
							persistentData.Save();
							Scene.InitializeBootMode();
							EarthUtil.SoftResetImmediate();
							yield return null;
						}
					}

					// Resetting to 0 is followed by the increment at the end of the loop, so after
					// a prompt the next attempt runs with commCnt 1, not 0.
					commCnt = 0;
				}

				// タイムアウトの場合は、数秒待ってから再度通信。
				yield return new WaitForSeconds(3);
			}
			else
			{
				// Any non-network outcome, SUCCESS or ERR_APP_DATA, ends the loop, so application
				// errors are never retried.
				break;
			}
			commCnt++;
		}

		//通信中画面を表示するか旧同期呼出しの場合は本来なしで行きたい
		SingletonMonoBehaviour<euiSceneMng>.instance.sessionWaiting = false;

		// From here on, only state decides the path: SUCCESS runs the maintenance, vp and
		// asset-version checks and then the callback, and every other state runs the failure
		// reset.
		if (state == ConnectState.SUCCESS)
		{
			// The maintenance path applies only when the reply was accepted through handling 1 and
			// carried one of the two maintenance codes on the plain path. yield break here ends
			// Request before the callback, so data.cb is not run for such a reply.
			if ((data.handling == true) && (maintenanceMessage != null))
			{
				////ダイアログが表示されていたら閉じるまで処理を止める
				while (Dialog.IsDisp())
				{
					yield return null;
				}
				//保存しているIDを初期化
				Scene.InitializeBootMode();
				// The maintenance dialog's enumerator is stepped by hand, so whatever it yields,
				// including nested waits, passes through this coroutine as if it were inline.
				IEnumerator update = MaintenanceDialog.DispAndSoftReset(maintenanceMessage, true);
				while (update.MoveNext())
				{
					yield return update.Current;
				}
				update = null;
				yield break;
			}

			// A negative vp from the reply forces an update. The session is cleared and saved and
			// errReset is set, so the queue is dropped. A dialog whose button opens the store page
			// is shown, followed by a soft reset.
			if (data.vp < 0)
			{
				////セッション開放
				persistentData.ClearSession();
				persistentData.Save();

				errReset = true;

				////ダイアログが表示されていたら閉じるまで処理を止める
				while (Dialog.IsDisp())
				{
					yield return null;
				}

				var storeUrl = string.Empty;
				// The store address comes from dbVariableMast when that master is loaded, and from
				// the constant below otherwise.
				if (SingletonMonoBehaviour<dbVariableMast>.IsInstance())
				{
					storeUrl = SingletonMonoBehaviour<dbVariableMast>.instance.GetString("URL_GOOGLEPLAYSTORE");
				}
				else
				{
					storeUrl = "https://play.google.com/store/apps/details?id=com.example.app";
				}
				// Automatic closing is switched off for this dialog and switched back on only
				// after it has been closed.
				Dialog.isCloseAuto = false;
				Dialog.Disp("APP_ERR_CONNECT_3", eMsgKind.SYSTEM_ERROR_CONTINUE,"APP_UPDATE",eMsgKind.SYSTEM_ERROR_CONTINUE,delegate(bool yes) {
					Application.OpenURL( storeUrl );
				});

				////ダイアログが表示されていたら閉じるまで処理を止める
				while (Dialog.IsDisp())
				{
					yield return null;
				}

				Dialog.isCloseAuto = true;
				//強制終了
				EarthUtil.SoftResetImmediate();
				yield return null;
			}
			// With m_checkCav on, a cav in the reply above the stored assetVersion forces a reset:
			// session cleared, error 4 shown, the multi room closed when in multiplayer, then boot
			// mode and soft reset. Example: assetVersion 120 and cav 121 reset. cav 0, or a stored
			// assetVersion of 0, never resets.
			if(m_checkCav == true) {
				if((persistentData.assetVersion > 0) && (cav > persistentData.assetVersion)) {
					//セッション開放
					persistentData.ClearSession();
					persistentData.Save();

					errReset = true;

					////ダイアログが表示されていたら閉じるまで処理を止める
					while (Dialog.IsDisp())
					{
						yield return null;
					}

					Dialog.Error("APP_ERR_CONNECT_4", eMsgKind.SYSTEM_ERROR_CONTINUE);

					if(SingletonMonoBehaviour<SubPartyMng>.instance.connect.IsMulti() == true) {
						SingletonMonoBehaviour<MultiPlayMng>.instance.Close();
					}

					////ダイアログが表示されていたら閉じるまで処理を止める
					while (Dialog.IsDisp())
					{
						yield return null;
					}

					//保存しているIDを初期化
					Scene.InitializeBootMode();

					//強制終了
					EarthUtil.SoftResetImmediate();
					yield return null;
				}
			}

			///保存用データがあれば保存しておく
			saveDecodeDesc = NetworkUtil.GetDD();

			//コールバック実行
			data.state = state;
			// A null data.cb is allowed. The caller then learns the outcome only by polling the
			// returned CommData.
			if (data.cb != null)
			{
				data.cb(data);
			}
		}
		else
		{
			//不正な理由で返ってきた場合は処理停止と保存しているIDを初期化
			//セッション開放
			persistentData.ClearSession();
			persistentData.Save();

			// ERR_APP_DATA lands here, and so does ERR_NET_WORK when the retry loop runs out. The
			// session is cleared and saved, errReset is set, error 1 is shown, the multi room is
			// closed if in multiplayer, and the app returns to boot mode and soft-resets.
			errReset = true;

			////ダイアログが表示されていたら閉じるまで処理を止める
			while (Dialog.IsDisp())
			{
				yield return null;
			}

			Dialog.Error("APP_ERR_CONNECT_1", eMsgKind.SYSTEM_ERROR_CONTINUE);

			if(SingletonMonoBehaviour<SubPartyMng>.instance.connect.IsMulti() == true) {
				SingletonMonoBehaviour<MultiPlayMng>.instance.Close();
			}

			////ダイアログが表示されていたら閉じるまで処理を止める
			while (Dialog.IsDisp())
			{
				yield return null;
			}

			///強制終了
			Scene.InitializeBootMode();
			EarthUtil.SoftResetImmediate();
			yield return null;
		}

		////ダイアログが表示されていたら閉じるまで処理を止める
		while (Dialog.IsDisp())
		{
			yield return null;
		}

		/// ポップアップ要求があればここでチェックして表示する
		Dialog.DispOffError();
	}

	/// <summary>
	/// Counts requested gem box moves. Only the first call while idle starts CoroutineGemBox; later
	/// calls just raise m_MoveGemBox so the running coroutine sends one more move. Example: three
	/// calls in one frame start a single coroutine that sends three CoinBoxMove requests one after
	/// another.
	/// </summary>
	public void MoveGemBox()
	{
		if (!m_bGemBox)
		{
			m_bGemBox = true;
			m_MoveGemBox++;
			StartCoroutine(CoroutineGemBox());
		}
		else
		{
			m_MoveGemBox++;
		}
	}

	/// <summary>
	/// Drains m_MoveGemBox one move at a time. Each move is queued like any other request and
	/// waited on, and m_bGemBox goes false only after the counter reaches 0.
	/// </summary>
	public IEnumerator CoroutineGemBox()
	{
		while (m_MoveGemBox > 0)
		{
			CommData data = CoinBoxMove(null);
			// The request is sent by CoroutineUpdate in queue order. This loop only polls until
			// that send has finished.
			while (data.IsConnecting())
			{
				yield return null;
			}

			// An amount whose moveTo is 0 is added to the bridge total, and any other destination
			// is added to the present total. The result is parsed whatever the request's outcome.
			SessionUtil.commCoinBoxMove move = SessionUtil.JsonToCoinBoxMove(data);
			if (move.moveTo == 0)
			{
				m_MovedToBridge += move.moveAmount;
			}
			else
			{
				m_MovedToPresent += move.moveAmount;
			}
			m_MoveGemBox--;
		}
		m_bGemBox = false;
	}

	public bool IsMovingGemBox()
	{
		return m_bGemBox;
	}

	/// <summary>
	/// Result of SubGemBox: how much of the taken amount came from each of the two totals.
	/// </summary>
	public struct commGemBox
	{
		public int bridge;
		public int present;
	}

	/// <summary>
	/// Takes cnt from the moved totals, bridge first and then present, and returns how much came
	/// from each. Example: bridge 5, present 10, cnt 8 gives bridge 5 and present 3, leaving 0 and
	/// 7. If cnt exceeds both totals combined, both drop to 0 and the returned parts add up to less
	/// than cnt.
	/// </summary>
	public commGemBox SubGemBox(int cnt)
	{
		commGemBox box = new commGemBox();
		box.bridge = 0;
		box.present = 0;
		if (m_MovedToBridge >= cnt)
		{
			m_MovedToBridge -= cnt;
			box.bridge += cnt;
			cnt = 0;
		}
		else
		{
			cnt -= m_MovedToBridge;
			box.bridge += m_MovedToBridge;
			m_MovedToBridge = 0;
			if (m_MovedToPresent >= cnt)
			{
				m_MovedToPresent -= cnt;
				box.present += cnt;
				cnt = 0;
			}
			else
			{
				cnt -= m_MovedToPresent;
				box.present += m_MovedToPresent;
				m_MovedToPresent = 0;
			}
		}
		return box;
	}

	/// <summary>
	/// Adds only to the bridge total. The present total changes only through CoroutineGemBox,
	/// SubGemBox and ClearGemBox.
	/// </summary>
	public void AddGemBox(int cnt)
	{
		m_MovedToBridge += cnt;
	}

	public int GetGemBoxToBridge()
	{
		return m_MovedToBridge;
	}

	public int GetGemBoxToPresent()
	{
		return m_MovedToPresent;
	}

	/// <summary>
	/// The bridge total is credited to the user as item ITMG0002. The present total is set to 0
	/// without being credited here.
	/// </summary>
	public void ClearGemBox()
	{
		SingletonMonoBehaviour<dbUser>.instance.AddItem("ITMG0002", m_MovedToBridge);
		m_MovedToBridge = 0;
		m_MovedToPresent = 0;
	}

	private string insertCR(string source, int strLen = 40)
	{
		string result = source;
		int lastCR = source.Length;
		while (lastCR > strLen)
		{
			lastCR -= (strLen + 1);
			result = result.Insert(result.Length - lastCR, "\n");
		}
		return (result);
	}

	/// <summary>
	/// The four factories fix the server and eCommType that Request later relies on. LOBBY targets
	/// the lobby host fields, API targets persistentData.url, and MULTI targets m_multiFQDN and
	/// selects the multi-only encode and reply paths.
	/// </summary>
	private CommData CreateCommDataLobbyHTTPS(string api, CBCommData cb = null)
	{
		CommData data = new CommData();
		data.eCommType = eCOMMTYPE.LOBBY;
		data.SetUrlLobby(m_lobbyFQDN_HTTPS, api);
		data.cb = cb;
		return data;
	}
	private CommData CreateCommDataLobbyHTTP(string api, CBCommData cb = null)
	{
		CommData data = new CommData();
		data.eCommType = eCOMMTYPE.LOBBY;
		data.SetUrlLobby(m_lobbyFQDN_HTTP, api);
		data.cb = cb;
		return data;
	}
	private CommData CreateCommData(string api, CBCommData cb = null)
	{
		CommData data = new CommData();
		//暗号化の為通信タイプを追加
		data.eCommType = eCOMMTYPE.API;
		// persistentData.url is read when the request is built, not when it is sent, so a url
		// change does not affect requests already queued.
		data.SetUrlApi(persistentData.url, api);
		data.cb = cb;
		return data;
	}
	private CommData CreateCommDataMulti(string api, CBCommData cb = null)
	{
		CommData data = new CommData();
		data.eCommType = eCOMMTYPE.MULTI;
		// m_multiFQDN is not set in Awake, so it must be assigned before any multi request is
		// built.
		data.SetUrlApi(m_multiFQDN, api);
		data.cb = cb;
		return data;
	}


	//凍結解除
	void OnApplicationPause(bool suspend) {
		// On suspend, the latest saveDecodeDesc is written to persistentData.wt and saved, unless
		// a Lua script is running. In that case it stays in memory for the next pause or
		// OnDestroy.
		if (suspend)
		{
			// サスペンド時
			if (!SingletonMonoBehaviour<LuaMng>.instance.IsRunning() && !string.IsNullOrEmpty(saveDecodeDesc))
			{
				SingletonMonoBehaviour<SessionMng>.instance.persistentData.wt = saveDecodeDesc;
				SingletonMonoBehaviour<SessionMng>.instance.persistentData.Save();
				saveDecodeDesc = null;
			}
		}
		else
		{
			//サスペンド解除時
			if (!string.IsNullOrEmpty(persistentData.sessionId))
			{
				// On resume with a session: a stored wt is cleared unless Lua is running, and
				// CommonTime is queued to resync time. Outside the title screen, stamina is
				// refilled and a fresh login is requested.
				if (!SingletonMonoBehaviour<LuaMng>.instance.IsRunning() && !string.IsNullOrEmpty(instance.persistentData.wt))
				{
					instance.persistentData.wt = null;
					instance.persistentData.Save();
				}

				instance.CommonTime();
				if (!euiSceneMng.instance.isTitle)
				{
					SingletonMonoBehaviour<Scene>.instance.RefillStamina();
					euiSceneMng.instance.RequestLogin();
				}
			}
		}
	}

	/// <summary>
	/// Repeats the suspend-time save on shutdown, with the same Lua condition, so a pending value
	/// is not lost when the app closes.
	/// </summary>
	void OnDestroy() {

		//アプリケーション終了時も保存する
		if (!string.IsNullOrEmpty(saveDecodeDesc))
		{
			if (!SingletonMonoBehaviour<LuaMng>.instance.IsRunning())
			{
				SingletonMonoBehaviour<SessionMng>.instance.persistentData.wt = saveDecodeDesc;
				SingletonMonoBehaviour<SessionMng>.instance.persistentData.Save();
				saveDecodeDesc = null;
			}
		}
	}


	///General
	/// <summary>
	/// ロビーサーバー所属コード：
	/// </summary>
	public CommData GeneralGetWorldId(CBCommData cb)
	{
		// Lobby requests go unencoded as plain form fields, so every parameter must be a string or
		// an int to reach the server.
		CommData data = CreateCommDataLobbyHTTP( URL_LOBBY.GENERAL_GETWORLDID, cb );
		data.paramEnc = eParamEnc.None;

		data.AddParam("ks", SingletonMonoBehaviour<system>.instance.review_code);

		m_listCommData.Add(data);
		return data;
	}

	/// <summary>
	/// チケット取得
	/// </summary>
	public CommData TicketGet(CBCommData cb, string device_id, int entry_type, string user_code,
		string staticDeviceId = null)
	{
		// The HTTPS lobby host is used here, while GeneralGetWorldId uses the HTTP one. Both take
		// the plain-JSON reply path in Request.
		CommData data = CreateCommDataLobbyHTTPS(URL_LOBBY.TICKET_GET, cb);
		data.paramEnc = eParamEnc.None;
		data.AddParam("sh", SingletonMonoBehaviour<system>.instance.deviceType);
		data.AddParam("ri", SingletonMonoBehaviour<system>.instance.version);
		data.AddParam("ks", SingletonMonoBehaviour<system>.instance.review_code);
		data.AddParam("ym", device_id);
		data.AddParam("as", entry_type);
		if (!string.IsNullOrEmpty(user_code))
		{
			data.AddParam("ts", user_code);
		}
		// nt is sent only when entry_type is TICKET_AS.NEW and a static device id is given, and ts
		// only for a non-empty user code.
		if (entry_type == (int)TICKET_AS.NEW
			&& !string.IsNullOrEmpty(staticDeviceId))
		{
			data.AddParam("nt", staticDeviceId);
		}

		m_listCommData.Add(data);
		return data;
	}

	///Common
	///Common
	///Common
	///Common
	public CommData CommonTime()
	{
		// The reply is always handled by SessionUtil.JsonToCommonTime. EarthUtil.StopTime is
		// called as soon as the request is queued, before it is sent, and Request applies the
		// server time through EarthUtil.SetupTime on success.
		CommData data = CreateCommData(URL_API.COMMON_TIME, new CBCommData(SessionUtil.JsonToCommonTime));
		m_listCommData.Add(data);

		//通信の最短を確認するためにタイマー停止
		EarthUtil.StopTime();

		return data;
	}
	/// <summary>
	/// Marks every monster collected in m_referenceBookMonsterId as discovered, then follows each
	/// one's metamoMonsterId through dbMonster, marking each successor too. The list is not cleared
	/// here; ExplorationInit clears it.
	/// </summary>
	public void RegisterReferenceBook()
	{
		entityUser user = SingletonMonoBehaviour<dbUser>.instance.GetUser();

		foreach (string id in m_referenceBookMonsterId)
		{
			user.AddReferenceBookMonster(id, ReferenceBook.eSTATE.DISCOVERY);

			entityMonster monster;
			string prevId = id;
			// At most ten successors are followed per monster. A lookup that returns null adds
			// nothing for that step, and the next step looks up the same id again.
			for (int i = 0; i < 10; i++)
			{
				monster = SingletonMonoBehaviour<dbMonster>.instance.Get(prevId);
				if (monster != null)
				{
					prevId = monster.metamoMonsterId;
					user.AddReferenceBookMonster(prevId, ReferenceBook.eSTATE.DISCOVERY);
				}
			}
		}
	}

	///Asset
	///Asset
	///Asset
	///Asset
	public CommData GetUpdateFileListNoSession(CBCommData cb, int deviceType, int assetVersion)
	{
		// Sent unencoded, so deviceType and assetVersion go out as plain int form fields.
		CommData data = CreateCommData(URL_API.ASSET_GETUPDATEFILELISTNOSESSION, cb);
		data.paramEnc = eParamEnc.None;
		data.AddParam("deviceType", deviceType);
		data.AddParam("assetVersion", assetVersion);

		m_listCommData.Add(data);
		return data;
	}


	///Session
	///Session
	///Session
	///Session
	public CommData SessionCreate(CBCommData cb, string t)
	{
		// Unencoded: the ticket t and the device model and OS name from SystemInfo go as plain
		// fields. Until persistentData.sessionId is set, encoded requests use the no-session
		// encode and common-key decode paths.
		CommData data = CreateCommData(URL_API.SESSION_CREATE, cb);
		data.paramEnc = eParamEnc.None;
		data.AddParam("t", t);
		data.AddParam("h", SystemInfo.deviceModel);
		data.AddParam("o", SystemInfo.operatingSystem);
		m_listCommData.Add(data);
		return data;
	}

	///User
	///User
	///User
	///User
	public CommData UserSync(CBCommData cb)
	{
		// Most API requests, like this one, leave paramEnc as CommData sets it and pass only the
		// caller's callback.
		CommData data = CreateCommData(URL_API.USER_SYNC, cb);
		m_listCommData.Add(data);

		return data;
	}

	public CommData UserVcDetail(CBCommData cb)
	{
		CommData data = CreateCommData(URL_API.USER_VCDETAIL, cb);
		m_listCommData.Add(data);

		return data;
	}
  public CommData UserChargeInfo(CBCommData cb)
  {
      CommData data = CreateCommData(URL_API.USER_CHARGEINFO, cb);
      m_listCommData.Add(data);

      return data;
  }

	public CommData UserSaveTutorial(CBCommData cb, int phase)
	{
		CommData data = CreateCommData(URL_API.USER_SAVETUTORIAL, cb);
		data.AddParam("phase", phase);
		m_listCommData.Add(data);

		return data;
	}

	public CommData UserGetTutorialReward(CBCommData cb, string tutorialId)
	{
		CommData data = CreateCommData(URL_API.USER_GETTUTORIALREWARD, cb);
		data.AddParam("tutorialId", tutorialId);
		m_listCommData.Add(data);

		return data;
	}

	public CommData UserRefillStamina()
	{
		// The reply handler is fixed here instead of coming from the caller. The same pattern
		// applies to UserPurchaseStamina, UserCheckRankup, FieldBeginFacility and KirakiraRefill.
		CommData data = CreateCommData(URL_API.USER_REFILLSTAMINA, new CBCommData(SessionUtil.JsonToUserRefillStamina));
		m_listCommData.Add(data);

		return data;
	}

	public CommData UserPurchaseStamina()
	{
		CommData data = CreateCommData(URL_API.USER_PURCHASESTAMINA, new CBCommData(SessionUtil.JsonToUserPurchaseStamina));
		m_listCommData.Add(data);

		return data;
	}

	public CommData UserCheckRankup()
	{
		CommData data = CreateCommData(URL_API.USER_CHECKRANKUP, new CBCommData(SessionUtil.JsonToUserCheckRankup));
		m_listCommData.Add(data);

		return data;
	}

	public CommData UserRegisterBirthYearMonth(CBCommData cb, int year, int month)
	{
		CommData data = CreateCommData(URL_API.USER_REGISTERBIRTHYEARMONTH, cb);
		data.AddParam("year", year);
		data.AddParam("month", month);
		m_listCommData.Add(data);
		// The local registered flag is set as soon as the request is queued, not when the server
		// confirms it, and only if dbUser already has a user.
		var entityData = SingletonMonoBehaviour<dbUser>.instance.GetUser();
		if (entityData != null)
		{
			entityData.isBirthYearMonthRegistered = 1;
		}

		return data;
	}

	public CommData UserLoula(CBCommData cb, string objectId)
	{
		CommData data = CreateCommData(URL_API.USER_LOULA, cb);
		data.AddParam("objectId", objectId);
		m_listCommData.Add(data);

		return data;
	}

	public void UserSaveGeneralText(string generalText)
	{
		// Empty or null text sends nothing. The request carries no callback and is not returned,
		// so its outcome is visible only through Request's reset paths.
		if (string.IsNullOrEmpty(generalText))
		{
			return;
		}
		CommData data = CreateCommData(URL_API.USER_SAVEGENERALTEXT);
		data.AddParam("generalText", generalText);


		m_listCommData.Add(data);
	}

	public CommData UserGetDALTALORBridgeAccStatus(CBCommData cb = null)
	{
		CommData data = CreateCommData(URL_API.USER_GETSQEXBRIDGEACCSTATUS, cb);
		m_listCommData.Add(data);

		return data;
	}

	public CommData UserGetDALTALORBridgeAccReward(CBCommData cb)
	{
		CommData data = CreateCommData(URL_API.USER_GETSQEXBRIDGEACCREWARD, cb);
		m_listCommData.Add(data);
		return data;
	}

	/// <summary>
	/// ログイン処理実行
	/// </summary>
	/// <param name="debugPrevTime"></param>
	/// <returns></returns>
	public CommData LoginDoExec(CBCommData cb, long debugPrevTime)
	{
		// now is added only for a positive debugPrevTime.
		CommData data = CreateCommData(URL_API.LOGIN_DOEXEC, cb);

		//デバック用
		if (debugPrevTime > 0)
		{
			data.AddParam("now", debugPrevTime);
		}

		m_listCommData.Add(data);
		return data;
	}
	/// <summary>
	/// Passes 0, so this overload never sends now.
	/// </summary>
	public CommData LoginDoExec(CBCommData cb = null)
	{
		return LoginDoExec(cb, 0);
	}

	/// <summary>
	/// プッシュ通知用デバイストークン更新
	/// </summary>
	/// <param name="deviceToken"></param>
	/// <returns></returns>
	public CommData SettingUpdateDeviceToken(CBCommData cb, string deviceToken)
	{
		CommData data = CreateCommData(URL_API.SETTING_UPDATEDEVICETOKEN, cb);

		// An empty or null token sends the request without a deviceToken field.
		if (!string.IsNullOrEmpty(deviceToken))
		{
			data.AddParam("deviceToken", deviceToken);
		}

		m_listCommData.Add(data);
		return data;
	}

	/// <summary>
	/// キャラクター名チェック
	/// </summary>
	/// <param name="cb"></param>
	/// <param name="name"></param>
	/// <returns></returns>
	public CommData CharacterCheckName(CBCommData cb, string name)
	{
		CommData data = CreateCommData(URL_API.CHARACTER_CHECKNAME, cb);
		data.AddParam("name", name);
		m_listCommData.Add(data);
		return data;
	}

	/// <summary>
	/// Builds one character's parameter dictionary for CharacterCreateCharacters, with sex cast to
	/// its int value.
	/// </summary>
	public Dictionary<string, object> CharacterCreate(eSEX sex, int hair, int hairColorType, int face, int skinColorType, int decalColorType, string name)
	{
		return new Dictionary<string, object> {
			{ "sex", (int)sex },
			{ "hair", hair },
			{ "hairColorType", hairColorType },
			{ "face", face },
			{ "skinColorType", skinColorType },
			{ "decalColorType", decalColorType },
			{ "name", name },
		};
	}

	/// <summary>
	/// キャラクター作成
	/// </summary>
	/// <param name="character1"></param>
	/// <param name="character2"></param>
	/// <param name="character3"></param>
	/// <returns></returns>
	public CommData CharacterCreateCharacters(CBCommData cb, Dictionary<string, object> character1, Dictionary<string, object> character2, Dictionary<string, object> character3)
	{
		// Each character dictionary is nested as its own parameter. Whether nested values reach
		// the server depends on the encoding, because Request's plain form branch skips anything
		// that is not a string or an int.
		CommData data = CreateCommData(URL_API.CHARACTER_CREATECHARACTERS, cb);
		data.AddParam("character1", character1);
		data.AddParam("character2", character2);
		data.AddParam("character3", character3);

		m_listCommData.Add(data);
		return data;
	}

	/// <summary>
	/// キャラクター変更
	/// </summary>
	/// <param name="characterId"></param>
	/// <returns></returns>
	public CommData ChangeCharacter(CBCommData cb, long characterId, eSEX sex, int hair, int hairColorType,
		int face, int skinColorType, int decalColorType, string name)
	{
		CommData data = CreateCommData(URL_API.CHARACTER_CHANGECHARACTER, cb);

		data.AddParam("characterId", (long)characterId);
        data.AddParam("sex", (int)sex);
		data.AddParam("hair", hair);
		data.AddParam("hairColorType", (int)hairColorType);
		data.AddParam("face", face);
		data.AddParam("skinColorType", (int)skinColorType);
		data.AddParam("decalColorType", (int)decalColorType);
		data.AddParam("name", name);
		m_listCommData.Add(data);
		return data;
	}

	/// <summary>
	/// キャラクター装備変更
	/// </summary>
	/// <param name="characterId"></param>
	/// <param name="weaponId"></param>
	/// <param name="shieldId"></param>
	/// <param name="headId"></param>
	/// <param name="upbodyId"></param>
	/// <param name="lowbodyId"></param>
	/// <param name="accessaryId1"></param>
	/// <param name="accessaryId2"></param>
	/// <returns></returns>
	public CommData CharacterEquip(CBCommData cb, long characterId, long weaponId, long shieldId, long headId,
		long upbodyId, long lowbodyId, long accessaryId1, long accessaryId2)
	{
		return null;
	}

	/// <summary>
	/// Pairs one character's equipment dictionary with three stat numbers. CharacterChangeEquip
	/// sends the dictionaries as character1 to character3 and the stats together as list k.
	/// </summary>
	public class CharacterChangeEquipParameter
	{
		public Dictionary<string, object> equip;
		public long h;
		public long a;
		public long d;

		public Dictionary<string, long> GetParamDict()
		{
			return new Dictionary<string, long> {
				{"h", h},
				{"a", a},
				{"d", d}
			};
		}
	};

	/// <summary>
	/// Holds one encounter entry, built from two ints, for the multi and mission start requests.
	/// </summary>
	public struct commEncouter
	{
		public int no;
		public int type;

		public commEncouter(int no, int type)
		{
			this.no = no;
			this.type = type;
		}

		/// <summary>
		/// Produces JSON member text without braces. Example: no 3 and type 2 give
		/// "no":3,"type":"2", where type is quoted and no is not.
		/// </summary>
		public override string ToString()
		{
			StringBuilder sb = new StringBuilder();
			sb.Append("\"no\":");
			sb.Append(no.ToString());
			sb.Append(",");
			sb.Append("\"type\":\"");
			sb.Append(type);
			sb.Append("\"");
			return sb.ToString();
		}
	}

	/// <summary>
	/// キャラクター装備変更
	/// </summary>
	/// <param name="cb"></param>
	/// <param name="c1"></param>
	/// <param name="c2"></param>
	/// <param name="c3"></param>
	/// <returns></returns>
	public CommData CharacterChangeEquip(CBCommData cb, CharacterChangeEquipParameter c1, CharacterChangeEquipParameter c2, CharacterChangeEquipParameter c3)
	{
		// The stats list keeps the order c1, c2, c3 to line up with character1 to character3. A
		// null argument throws before anything is queued.
		CommData data = CreateCommData(URL_API.CHARACTER_CHANGEEQUIP, cb);
		data.AddParam("character1", c1.equip);
		data.AddParam("character2", c2.equip);
		data.AddParam("character3", c3.equip);

		List<Dictionary<string, long>> list = new List<Dictionary<string, long>>();
		list.Add(c1.GetParamDict());
		list.Add(c2.GetParamDict());
		list.Add(c3.GetParamDict());
		data.AddParam("k", list);

		m_listCommData.Add(data);
		return data;
	}

	/// <summary>
	/// Builds the equipment dictionary in a fixed key set of id, seven equipped ids and seven
	/// v-prefixed ids, and stores the three stats beside it.
	/// </summary>
	public CharacterChangeEquipParameter CreateEquip(long id, long weaponId, long shieldId, long headId,
		long upbodyId, long lowbodyId, long accessaryId1, long accessaryId2,
		long vWeaponId, long vShieldId, long vHeadId, long vUpbodyId, long vLowbodyId, long vAccessaryId1, long vAccessaryId2,
		long hp, long atk, long def
		)
	{
		CharacterChangeEquipParameter ret = new CharacterChangeEquipParameter();

		Dictionary<string, object> eq = new Dictionary<string, object>();

		eq.Add("id", id);

		eq.Add("weaponId", weaponId);
		eq.Add("shieldId", shieldId);
		eq.Add("headId", headId);
		eq.Add("upbodyId", upbodyId);
		eq.Add("lowbodyId", lowbodyId);
		// The dictionary keys are spelled accessoryId while the parameters are spelled accessary;
		// the keys are what the server receives.
		eq.Add("accessoryId1", accessaryId1);
		eq.Add("accessoryId2", accessaryId2);

		eq.Add("vWeaponId", vWeaponId);
		eq.Add("vShieldId", vShieldId);
		eq.Add("vHeadId", vHeadId);
		eq.Add("vUpbodyId", vUpbodyId);
		eq.Add("vLowbodyId", vLowbodyId);
		eq.Add("vAccessoryId1", vAccessaryId1);
		eq.Add("vAccessoryId2", vAccessaryId2);
		ret.equip = eq;

		ret.h = hp;
		ret.a = atk;
		ret.d = def;

		return ret;
	}

	/// <summary>
	/// キャラクター状態取得
	/// </summary>
	/// <param name="cb"></param>
	/// <returns></returns>
	public CommData CharacterCheckCharacter(CBCommData cb)
	{
		CommData data = CreateCommData(URL_API.CHARACTER_CHECKCHARACTER, cb);
		m_listCommData.Add(data);
		return data;
	}

	/// <summary>
	/// クラス習得（未発見クラス追加）
	/// </summary>
	/// <param name="classIdList"></param>
	/// <returns></returns>
	public CommData CharacterLearnClass(List<eCLASS> classIdList)
	{
		// Class enums are converted to their int values, since the list is sent as numbers.
		List<int> intList = new List<int>();
		for (int i = 0; i < classIdList.Count; i++)
		{
			intList.Add((int)classIdList[i]);
		}

		// No callback is given. The result is visible only through the returned CommData.
		CommData data = CreateCommData(URL_API.CHARACTER_LEARNCLASS);
		data.AddParam("classIdList", intList);
		m_listCommData.Add(data);
		return data;
	}

	/// <summary>
	/// キャラクタ転職：
	/// </summary>
	/// <param name="characterId"></param>
	/// <param name="classId"></param>
	/// <returns></returns>
	public CommData CharacterChangeClass(long characterId, eCLASS classId)
	{
		CommData data = CreateCommData(URL_API.CHARACTER_CHANGECLASS);
		data.AddParam("characterId", characterId);
		data.AddParam("classId", (int)classId);
		m_listCommData.Add(data);
		return data;
	}

	///Field
	///Field
	///Field
	///Field
	/// <summary>
	/// 施設レベルアップ更新：
	/// </summary>
	/// <returns></returns>
	public CommData FieldUpgradeFacility(string objectId)
	{
		CommData data = CreateCommData(URL_API.FIELD_UPGRADEFACILITY);
		data.AddParam("objectId", objectId);
		m_listCommData.Add(data);
		return data;
	}

	/// <summary>
	/// 施設アイテム受け取り
	/// </summary>
	/// <param name="objectId"></param>
	/// <returns></returns>
	public CommData FieldGetFacilityItem(CBCommData cb, string objectId)
	{
		CommData data = CreateCommData(URL_API.FIELD_GETFACILITYITEM, cb);
		data.AddParam("objectId", objectId);
		m_listCommData.Add(data);
		return data;
	}

	/// <summary>
	/// 施設共通データ更新
	/// </summary>
	/// <param name="cb"></param>
	/// <param name="objectId"></param>
	/// <param name="generalData"></param>
	/// <returns></returns>
	public CommData FieldUpdateGeneralData(CBCommData cb, string objectId, string generalData)
	{
		CommData data = CreateCommData(URL_API.FIELD_UPDATEGENERALDATA, cb);
		data.AddParam("objectId", objectId);
		data.AddParam("generalData", generalData);
		m_listCommData.Add(data);
		return data;
	}

	/// <summary>
	/// 施設ゲームスタート
	/// </summary>
	/// <param name="objectId"></param>
	/// <returns></returns>
	public CommData FieldBeginFacility(string objectId)
	{
		CommData data = CreateCommData(URL_API.FIELD_BEGINFACILITY, new CBCommData(SessionUtil.JsonToFieldBeginFacility));
		data.AddParam("objectId", objectId);
		m_listCommData.Add(data);
		return data;
	}

	///Friend
	///Friend
	///Friend
	///Friend
	/// <summary>
	/// フレンド情報取得
	/// </summary>
	/// <returns></returns>
	public CommData FriendGetDetail(CBCommData cb, string userCode)
	{
		CommData data = CreateCommData(URL_API.FRIEND_GETDETAIL, cb);
		data.AddParam("userCode", userCode);
		m_listCommData.Add(data);
		return data;
	}

	/// <summary>
	/// フレンド一覧取得
	/// </summary>
	/// <returns></returns>
	public CommData FriendGetFriendInfo(CBCommData cb)
	{
		CommData data = CreateCommData(URL_API.FRIEND_GETFRIENDINFO, cb);
		m_listCommData.Add(data);
		return data;
	}

	/// <summary>
	/// 申請中リスト取得
	/// </summary>
	/// <returns></returns>
	public CommData FriendApplyList(CBCommData cb)
	{
		CommData data = CreateCommData(URL_API.FRIEND_APPLYLIST, cb);
		m_listCommData.Add(data);
		return data;
	}

	/// <summary>
	/// 申請中された取得
	/// </summary>
	/// <returns></returns>
	public CommData FriendAppliedList(CBCommData cb)
	{
		CommData data = CreateCommData(URL_API.FRIEND_APPLIEDLIST, cb);
		m_listCommData.Add(data);
		return data;
	}

	/// <summary>
	/// フレンド申請送る
	/// </summary>
	/// <param name="userCode"></param>
	/// <returns></returns>
	public CommData FriendApply(CBCommData cb, string userCode)
	{
		CommData data = CreateCommData(URL_API.FRIEND_APPLY, cb);
		data.AddParam("userCode", userCode);
		m_listCommData.Add(data);
		return data;
	}

	/// <summary>
	/// フレンド申請許諾
	/// </summary>
	/// <param name="idList"></param>
	/// <returns></returns>
	public CommData FriendAccept(CBCommData cb, List<string> idList)
	{
		CommData data = CreateCommData(URL_API.FRIEND_ACCEPT, cb);
		data.AddParam("userCodeList", idList);
		m_listCommData.Add(data);
		return data;
	}

	/// <summary>
	/// フレンド申請辞退
	/// </summary>
	/// <param name="idList"></param>
	/// <returns></returns>
	public CommData FriendDecline(CBCommData cb, List<string> idList)
	{
		CommData data = CreateCommData(URL_API.FRIEND_DECLINE, cb);
		data.AddParam("userCodeList", idList);
		m_listCommData.Add(data);
		return data;
	}

	/// <summary>
	/// 申請取消
	/// </summary>
	/// <param name="cb"></param>
	/// <param name="userCode"></param>
	/// <returns></returns>
	public CommData FriendCancel(CBCommData cb, string userCode)
	{
		CommData data = CreateCommData(URL_API.FRIEND_CANCEL, cb);
		data.AddParam("userCode", userCode);
		m_listCommData.Add(data);
		return data;
	}

	/// <summary>
	/// フレンド解除
	/// </summary>
	/// <param name="cb"></param>
	/// <param name="userCode"></param>
	/// <returns></returns>
	public CommData FriendByebye(CBCommData cb, string userCode)
	{
		CommData data = CreateCommData(URL_API.FRIEND_BYEBYE, cb);
		data.AddParam("userCode", userCode);
		m_listCommData.Add(data);
		return data;
	}


	///Exploration
	///Exploration
	///Exploration
	///Exploration

	/// <summary>
	/// 探索ボス復活チェック
	/// </summary>
	/// <param name="cb"></param>
	/// <returns></returns>
	public CommData ExplorationCheckBossDrop(CBCommData cb, string objectId, int index)
	{
		CommData data = CreateCommData(URL_API.EXPLORATION_CHECKBOSSDROP, cb);
		data.AddParam("objectId", objectId);
		data.AddParam("index", index);
		m_listCommData.Add(data);
		return data;
	}

	/// <summary>
	/// フレンドサポート候補取得
	/// </summary>
	/// <param name="cb"></param>
	/// <param name="classId"></param>
	/// <returns></returns>
	public CommData ExplorationFieldGetSupportMemberList(CBCommData cb, int classId)
	{
		CommData data = CreateCommData(URL_API.EXPLORATION_FIELD_GETSUPPORTMEMBERLIST, cb);
		data.AddParam("classId", classId);
		m_listCommData.Add(data);
		return data;
	}

	/// <summary>
	/// アイテム拡張：
	/// </summary>
	/// <returns></returns>
	public CommData ItemUpgrade(CBCommData cb)
	{
		CommData data = CreateCommData(URL_API.ITEM_UPGRADE, cb);
		m_listCommData.Add(data);

		// The gem cost from dbVariableMast is deducted and both item categories are expanded
		// locally right after queueing, without waiting for the reply.
		SingletonMonoBehaviour<dbUser>.instance.AddItem("ITMG0002", -SingletonMonoBehaviour<dbVariableMast>.instance.GetInt("ITEM_CATEGORY_EXPAND_GEM_COST"));
		SingletonMonoBehaviour<dbUser>.instance.ExpandItemCategoryMax(eITEMCATEGORY.CAT_EQUIPMENT);
		SingletonMonoBehaviour<dbUser>.instance.ExpandItemCategoryMax(eITEMCATEGORY.CAT_STUDIO);
		return data;
	}

	/// <summary>
	/// アイテム売却：
	/// </summary>
	/// <param name="itemId"></param>
	/// <param name="cnt"></param>
	/// <returns></returns>
	public CommData ItemSellItem(CBCommData cb, string itemId, int cnt)
	{
		CommData data = CreateCommData(URL_API.ITEM_SELLITEM, cb);
		data.AddParam("itemId", itemId);
		data.AddParam("cnt", cnt);
		m_listCommData.Add(data);
		return data;
	}


	///Quest
	///Quest
	///Quest
	///Quest


	private Dictionary<string, eQUEST_NOTICE> m_questAccept;

	/// <summary>
	/// クエスト受注情報を送る為のコマンド発行
	/// </summary>
	/// <param name="questId"></param>
	/// <param name="generic"></param>
	public void QuestAccept(string questId, eQUEST_NOTICE generic)
	{
		//既に登録されている場合は内容をマージする
		eQUEST_NOTICE find;
		// Repeated notices for one quest are merged with bitwise OR instead of being queued
		// separately. Example: A and then B for the same quest become A|B. The batch is sent later
		// by the parameterless QuestAccept.
		if (m_questAccept.TryGetValue(questId, out find))
		{
			m_questAccept[questId] = find | generic;
		}
		else
		{
			m_questAccept.Add(questId, generic);
		}
	}

	/// <summary>
	/// クエスト受注情報を送る為のコマンド発行
	/// </summary>
	public void QuestAccept()
	{
		// Called by CoroutineUpdate on every pass. It sends nothing while the batch is empty or a
		// Lua script is running, so notices wait in m_questAccept until both conditions clear.
		if (this.m_questAccept.Count == 0)
		{
			return;
		}

		//Luaが動いている時は遅らせる
		if (LuaMng.instance.IsRunning())
		{
			return;
		}

		//クエスト情報をリストに詰める
		List<Dictionary<string, object>> param = new List<Dictionary<string, object>>();
		foreach (string questId in this.m_questAccept.Keys)
		{
			Dictionary<string, object> quest = new Dictionary<string, object>();
			quest.Add("questId", questId);
			quest.Add("generic", (int)this.m_questAccept[questId]);
			param.Add(quest);
		}
		// The batch is cleared before its request is queued. If that request later fails, these
		// notices are not collected again.
		this.m_questAccept.Clear();

		// All collected quests go out as one request with no callback, as a list of questId and
		// generic pairs.
		CommData data = CreateCommData(URL_API.QUEST_ACCEPT);
		data.AddParam("quests", param);
		m_listCommData.Add(data);
	}

	/// <summary>
	/// クエスト達成を通知
	/// </summary>
	/// <param name="cb"></param>
	/// <param name="questId"></param>
	/// <param name="generic"></param>
	/// <returns></returns>
	public CommData QuestAchieve(CBCommData cb, string questId, eQUEST_NOTICE generic)
	{
		CommData data = CreateCommData(URL_API.QUEST_ACHIEVE, cb);
		data.AddParam("questId", questId);
		data.AddParam("generic", (int)generic);
		m_listCommData.Add(data);

		return data;
	}

	/// <summary>
	/// クエストクリアを通知
	/// </summary>
	/// <param name="cb"></param>
	/// <param name="questId"></param>
	/// <param name="generic"></param>
	/// <returns></returns>
	public CommData QuestClear(CBCommData cb, string questId, eQUEST_NOTICE generic)
	{
		CommData data = CreateCommData(URL_API.QUEST_CLEAR, cb);
		data.AddParam("questId", questId);
		data.AddParam("generic", (int)generic);
		m_listCommData.Add(data);
		// If the quest's rewards in dbQuest include ITMG0002, a gem box move is scheduled. Its
		// CoinBoxMove request is queued behind this clear request.
		var mast = SingletonMonoBehaviour<dbQuest>.instance.Get(questId);
		if(mast != null) {
			var isFind = false;
			for(int i = 0;i < mast.reward_id.Count;i++) {
				if(!string.IsNullOrEmpty(mast.reward_id[i]) && mast.reward_id[i].Equals("ITMG0002")) {
					isFind = true;
				}
			}
			if(isFind) {
				MoveGemBox();
			}
		}
		return data;
	}

	private Dictionary<string, eQUEST_NOTICE> m_questUpdateGeneric;

	/// <summary>
	/// クエスト進捗を通知
	/// </summary>
	/// <param name="cb"></param>
	/// <param name="questId"></param>
	/// <param name="generic"></param>
	public void QuestUpdateGeneric(CBCommData cb, string questId, eQUEST_NOTICE generic)
	{
		//既に登録されている場合は内容をマージする。
		eQUEST_NOTICE find;
		// Progress notices are merged per quest with bitwise OR, the same way as accept notices.
		if (m_questUpdateGeneric.TryGetValue(questId, out find))
		{
			m_questUpdateGeneric[questId] = find | generic;
		}
		else
		{
			m_questUpdateGeneric.Add(questId, generic);
		}
	}

	public void QuestUpdateGeneric()
	{
		// Flushed from CoroutineUpdate under the same empty-batch and Lua conditions as
		// QuestAccept.
		if (this.m_questUpdateGeneric.Count == 0)
		{
			return;
		}

		//Luaが動いている時は遅らせる
		if (LuaMng.instance.IsRunning())
		{
			return;
		}

		//クエスト情報をリストに詰める
		List<Dictionary<string, object>> param = new List<Dictionary<string, object>>();
		foreach (string questId in this.m_questUpdateGeneric.Keys)
		{
			Dictionary<string, object> quest = new Dictionary<string, object>();
			quest.Add("questId", questId);
			quest.Add("generic", (int)this.m_questUpdateGeneric[questId]);
			param.Add(quest);
		}
		// The batch is emptied before the request is queued, as in QuestAccept.
		this.m_questUpdateGeneric.Clear();

		CommData data = CreateCommData(URL_API.QUEST_UPDATEGENERIC);
		data.AddParam("quests", param);
		m_listCommData.Add(data);
	}


	///Exploration Field Dungeon
	///Exploration Field Dungeon
	///Exploration Field Dungeon
	///Exploration Field Dungeon
	private List<string> m_referenceBookMonsterId;

	/// <summary>
	/// Starts a new run. It drops the collected monster ids and records the mission object and
	/// index that the goal methods later pass to QuestMng.CommandClearMission.
	/// </summary>
	public void ExplorationInit(string objectId, int index)
	{
		m_referenceBookMonsterId.Clear();
		m_missionObjectId = objectId;
		m_missionIndex = index;
	}

	/// <summary>
	/// 探索／スタート
	/// </summary>
	/// <param name="cb"></param>
	/// <param name="objectId"></param>
	/// <param name="index"></param>
	/// <param name="supportUserCode"></param>
	/// <param name="items"></param>
	/// <param name="food"></param>
	/// <param name="partyStatus"></param>
	/// <param name="isFriend"></param>
	/// <param name="isVehicle"></param>
	/// <returns></returns>
	public CommData ExplorationFieldStart(CBCommData cb, string objectId, int index, string supportUserCode, List<infoItem> items, string food, string partyStatus, bool isFriend = false,
		int isVehicle = 0)
	{
		// Optional values are added only when set: supportUserCode and food when non-empty, items
		// when non-null, isFriend when true, and isVehicle only when it is exactly 1.
		CommData data = CreateCommData(URL_API.EXPLORATION_FIELD_START, cb);
		data.AddParam("objectId", objectId);
		data.AddParam("index", index);
		if (!string.IsNullOrEmpty(supportUserCode)) {
			data.AddParam("supportUserCode", supportUserCode);
		}
		if (items != null)
		{
			int itemCount = items.Count;
			List<Earth.Json.Item> itemList = new List<Earth.Json.Item>();
			for (int i = 0; i < itemCount; i++)
			{
				// Each infoItem becomes an Item made of its master id and count.
				itemList.Add(new Earth.Json.Item(items[i].mItem.id, items[i].num));
			}
			data.AddParam("items", itemList);
		}
		if (!string.IsNullOrEmpty(food))
		{
			data.AddParam("food", food);
		}
		data.AddParam("partyStatus", partyStatus);
		if (isFriend)
		{
			data.AddParam("isFriend", isFriend);
		}
		if (isVehicle == 1)
		{
			data.AddParam("isVehicle", isVehicle);
		}

		m_listCommData.Add(data);

		// ExplorationInit and the save run at queue time, before the start request reaches the
		// server.
		ExplorationInit(objectId, index);

		//セッション情報を保存
		persistentData.Save();

		return data;
	}

	/// <summary>
	/// 探索／エンカウント終了
	/// </summary>
	/// <param name="cb"></param>
	/// <param name="progressId"></param>
	/// <param name="no"></param>
	/// <param name="teamId"></param>
	/// <param name="items"></param>
	/// <param name="partyStatus"></param>
	/// <param name="giveup"></param>
	/// <returns></returns>
	public CommData ExplorationFieldEndencounter(CBCommData cb, long progressId, int no, int type, string teamId, List<infoItem> items, string partyStatus, bool giveup, List<string> defeatedEnemy, List<commMonsterIdCnt> additionalMonster, string debugDropTeamId)
	{
		CommData data = CreateCommData(URL_API.EXPLORATION_FIELD_ENDENCOUNTER, cb);
		data.AddParam("progressId", progressId);
		data.AddParam("no", no);
		data.AddParam("type", type);
		data.AddParam("teamId", teamId);
		if (items != null)
		{
			int itemCount = items.Count;
			List<Earth.Json.Item> itemList = new List<Earth.Json.Item>();
			for (int i = 0; i < itemCount; i++)
			{
				itemList.Add(new Earth.Json.Item(items[i].mItem.id, items[i].num));
			}
			data.AddParam("items", itemList);
		}
		// A null partyStatus is replaced with the text DEBUG so the key is always present.
		if (partyStatus == null)
		{
			partyStatus = "DEBUG";
		}
		data.AddParam("partyStatus", partyStatus);
		if (giveup)
		{
			data.AddParam("giveup", 1);
		}
		if (additionalMonster != null)
		{
			data.AddParam("additionalMonster", additionalMonster);
		}

		// Defeated and additional monsters are collected for RegisterReferenceBook at queue time,
		// whatever the request's outcome.
		if (defeatedEnemy != null)
		{
			foreach (string monsterId in defeatedEnemy)
			{
				m_referenceBookMonsterId.Add(monsterId);
			}
		}

		if (additionalMonster != null)
		{
			foreach (commMonsterIdCnt cmic in additionalMonster)
			{
				m_referenceBookMonsterId.Add(cmic.monsterId);
			}
		}

		m_listCommData.Add(data);
		return data;
	}

	/// <summary>
	/// 探索／ゴール
	/// </summary>
	/// <param name="cb"></param>
	/// <param name="progressId"></param>
	/// <param name="characterAliveList"></param>
	/// <returns></returns>
	public CommData ExplorationFieldGoal(CBCommData cb, long progressId, List<long> characterAliveList, int isVehicle)
	{
		CommData data = CreateCommData(URL_API.EXPLORATION_FIELD_GOAL, cb);
		data.AddParam("progressId", progressId);
		if (characterAliveList != null)
		{
			data.AddParam("characterAliveList", characterAliveList);
		}
		data.AddParam("isVehicle", isVehicle);

		m_listCommData.Add(data);

		// The mission clear is recorded at queue time with the ids stored by the last
		// ExplorationInit.
		SingletonMonoBehaviour<QuestMng>.instance.CommandClearMission(m_missionObjectId, m_missionIndex);

		return data;
	}

	/// <summary>
	/// 探索／逃げる
	/// </summary>
	/// <param name="cb"></param>
	/// <param name="progressId"></param>
	/// <returns></returns>
	public CommData ExplorationFieldWipeout(CBCommData cb, long progressId, string battleLog, int encNo)
	{
		CommData data = CreateCommData(URL_API.EXPLORATION_FIELD_WIPEOUT, cb);
		data.AddParam("progressId", progressId);
		data.AddParam("battleLog", battleLog);
		data.AddParam("no", encNo);

		m_listCommData.Add(data);
		return data;
	}

	/// <summary>
	/// 探索／生存帰還
	/// </summary>
	/// <param name="cb"></param>
	/// <param name="progressId"></param>
	/// <returns></returns>
	public CommData ExplorationFieldReturnalive(CBCommData cb, long progressId, string partyStatus, int encNo)
	{
		CommData data = CreateCommData(URL_API.EXPLORATION_FIELD_RETURNALIVE, cb);
		data.AddParam("progressId", progressId);
		data.AddParam("partyStatus", partyStatus);
		data.AddParam("no", encNo);

		m_listCommData.Add(data);
		return data;
	}

	/// <summary>
	/// 探索／中断
	/// </summary>
	/// <param name="cb"></param>
	/// <param name="progressId"></param>
	/// <returns></returns>
	public CommData ExplorationFieldGiveup(CBCommData cb, long progressId)
	{
		CommData data = CreateCommData(URL_API.EXPLORATION_FIELD_GIVEUP, cb);
		data.AddParam("progressId", progressId);
		m_listCommData.Add(data);
		return data;
	}

	/// <summary>
	/// ミッションダンジョン／スタート
	/// </summary>
	/// <param name="cb"></param>
	/// <param name="objectId"></param>
	/// <param name="index"></param>
	/// <param name="supportUserCode"></param>
	/// <param name="items"></param>
	/// <param name="food"></param>
	/// <param name="encounters"></param>
	/// <param name="partyStatus"></param>
	/// <param name="isFriend"></param>
	/// <returns></returns>
	public CommData MissionDungeonStart(CBCommData cb, string objectId, int index, string supportUserCode, List<infoItem> items, string food, List<commEncouter> encounters, string partyStatus, bool isFriend = false)
	{
		CommData data = CreateCommData(URL_API.MISSION_DUNGEON_START, cb);
		data.AddParam("objectId", objectId);
		data.AddParam("index", index);
		if (!string.IsNullOrEmpty(supportUserCode)) {
			data.AddParam("supportUserCode", supportUserCode);
		}
		if (items != null)
		{
			int itemCount = items.Count;
			List<Earth.Json.Item> itemList = new List<Earth.Json.Item>();
			for (int i = 0; i < itemCount; i++)
			{
				itemList.Add(new Earth.Json.Item(items[i].mItem.id, items[i].num));
			}
			data.AddParam("items", itemList);
		}
		if (!string.IsNullOrEmpty(food))
		{
			data.AddParam("food", food);
		}
		if (isFriend)
		{
			data.AddParam("isFriend", isFriend);
		}
		data.AddParam("encounters", encounters);
		data.AddParam("partyStatus", partyStatus);
		m_listCommData.Add(data);

		ExplorationInit(objectId, index);

		//セッション情報を保存
		persistentData.Save();

		return data;
	}

	/// <summary>
	/// ミッションダンジョン／エンカウント終了
	/// </summary>
	/// <param name="cb"></param>
	/// <param name="progressId"></param>
	/// <param name="no"></param>
	/// <param name="teamId"></param>
	/// <param name="items"></param>
	/// <param name="partyStatus"></param>
	/// <param name="giveup"></param>
	/// <returns></returns>
	public CommData MissionDungeonEndencounter(CBCommData cb, long progressId, int no, int type, string teamId, List<infoItem> items, string partyStatus, bool giveup, List<string> defeatedEnemy, List<commMonsterIdCnt> additionalMonster, bool openFlag, string debugDropTeamId)
	{
		CommData data = CreateCommData(URL_API.MISSION_DUNGEON_ENDENCOUNTER, cb);
		data.AddParam("progressId", progressId);
		data.AddParam("no", no);
		if (items != null)
		{
			int itemCount = items.Count;
			List<Earth.Json.Item> itemList = new List<Earth.Json.Item>();
			for (int i = 0; i < itemCount; i++)
			{
				itemList.Add(new Earth.Json.Item(items[i].mItem.id, items[i].num));
			}
			data.AddParam("items", itemList);
		}
		if (additionalMonster != null)
		{
			data.AddParam("additionalMonster", additionalMonster);
		}

		// defeatedEnemy is sent only for an encounter that exists in dbEncounterEnemy, is not the
		// boss team and has rare 1. In that case a null list is sent as an empty list, so the key
		// is always present.
		if ((teamId != GAMEDEFINE.dungeonMissionBossTeamId) &&
			(SingletonMonoBehaviour<dbEncounterEnemy>.instance.Is(teamId)))
		{
			entityEncounterEnemy encounter = SingletonMonoBehaviour<dbEncounterEnemy>.instance.Get(teamId);
			if (encounter.rare == 1)
			{	//絵、倒した敵
				if (defeatedEnemy != null)
				{
					data.AddParam("defeatedEnemy", defeatedEnemy);
				}
				else
				{
					data.AddParam("defeatedEnemy", new List<string>());
				}
			}
		}

		if (partyStatus == null)
		{
			partyStatus = "DEBUG";
		}
		data.AddParam("partyStatus", partyStatus);
		if (giveup)
		{
			data.AddParam("giveup", 1);
		}
		// openFlag is sent as 1 only for the TREAABLE encounter type with openFlag true.
		if ((type == (int)eENCOUNT_TYPE.TREAABLE) && (openFlag == true))
		{
			data.AddParam("openFlag", 1);
		}

		m_listCommData.Add(data);

		// Monster ids are collected after the request is queued, in the same way as in the field
		// variant.
		if (defeatedEnemy != null)
		{
			foreach (string monsterId in defeatedEnemy)
			{
				m_referenceBookMonsterId.Add(monsterId);
			}
		}

		if (additionalMonster != null)
		{
			foreach (commMonsterIdCnt cmic in additionalMonster)
			{
				m_referenceBookMonsterId.Add(cmic.monsterId);
			}
		}

		return data;
	}

	/// <summary>
	/// ミッションダンジョン／ゴール
	/// </summary>
	/// <param name="cb"></param>
	/// <param name="progressId"></param>
	/// <param name="characterAliveList"></param>
	/// <returns></returns>
	public CommData MissionDungeonGoal(CBCommData cb, long progressId, List<long> characterAliveList, List<string> clearMissionTargetList)
	{
		CommData data = CreateCommData(URL_API.MISSION_DUNGEON_GOAL, cb);
		data.AddParam("progressId", progressId);
		if (characterAliveList != null)
		{
			data.AddParam("characterAliveList", characterAliveList);
		}
		if ((clearMissionTargetList != null) &&
			(clearMissionTargetList.Count > 0))
		{
			data.AddParam("clearMissionTargetList", clearMissionTargetList);
		}
		m_listCommData.Add(data);

		SingletonMonoBehaviour<QuestMng>.instance.CommandClearMission(m_missionObjectId, m_missionIndex);

		return data;
	}

	/// <summary>
	/// ミッションダンジョン／逃げる
	/// </summary>
	/// <param name="cb"></param>
	/// <param name="progressId"></param>
	/// <returns></returns>
	public CommData MissionDungeonWipeout(CBCommData cb, long progressId, string battleLog, int encNo)
	{
		CommData data = CreateCommData(URL_API.MISSION_DUNGEON_WIPEOUT, cb);
		data.AddParam("progressId", progressId);
		data.AddParam("battleLog", battleLog);
		data.AddParam("no", encNo);

		m_listCommData.Add(data);
		return data;
	}

	/// <summary>
	/// ミッションダンジョン／生存帰還
	/// </summary>
	/// <param name="cb"></param>
	/// <param name="progressId"></param>
	/// <returns></returns>
	public CommData MissionDungeonReturnalive(CBCommData cb, long progressId, string partyStatus, int encNo)
	{
		CommData data = CreateCommData(URL_API.MISSION_DUNGEON_RETURNALIVE, cb);
		data.AddParam("progressId", progressId);
		data.AddParam("partyStatus", partyStatus);
		data.AddParam("no", encNo);

		m_listCommData.Add(data);
		return data;
	}

	/// <summary>
	/// ミッションダンジョン／中断
	/// </summary>
	/// <param name="cb"></param>
	/// <param name="progressId"></param>
	/// <returns></returns>
	public CommData MissionDungeonGiveup(CBCommData cb, long progressId)
	{
		CommData data = CreateCommData(URL_API.MISSION_DUNGEON_GIVEUP, cb);
		data.AddParam("progressId", progressId);
		m_listCommData.Add(data);
		return data;
	}


	///Exploration Multibattle
	///Exploration Multibattle
	///Exploration Multibattle
	///Exploration Multibattle

	/// <summary>
	/// マルチ探索／スタート
	/// </summary>
	/// <param name="cb"></param>
	/// <param name="objectId"></param>
	/// <param name="index"></param>
	/// <param name="userList"></param>
	/// <param name="encounters"></param>
	/// <param name="partyStatus"></param>
	/// <param name="roomId"></param>
	/// <returns></returns>
	public CommData ExplorationMultibattleStart(CBCommData cb, string objectId, int index, List<commMultiInfo> userList, List<commEncouter> encounters, string partyStatus, string roomId)
	{
		// Multi requests set MultiEncode and go to m_multiFQDN. Start also runs ExplorationInit
		// and saves persistentData at queue time.
		CommData data = CreateCommDataMulti(URL_API.EXPLORATION_MULTIBATTLE_START, cb);
		data.paramEnc = eParamEnc.MultiEncode;
		data.AddParam("objectId", objectId);
		data.AddParam("index", index);
		data.AddParam("userList", userList);
		data.AddParam("roomId", roomId);
		// t is copied into the params. Request falls back to it when m_multiToken is the empty
		// string.
		data.AddParam("t", SingletonMonoBehaviour<SessionMng>.instance.m_multiToken);
		data.AddParam("encounters", encounters);
		data.AddParam("type", 1);
		data.AddParam("partyStatus", partyStatus);

		m_listCommData.Add(data);

		ExplorationInit(objectId, index);

		//セッション情報を保存
		persistentData.Save();

		return data;
	}

	/// <summary>
	/// マルチ探索／エンカウント終了
	/// </summary>
	/// <param name="cb"></param>
	/// <param name="progressId"></param>
	/// <param name="no"></param>
	/// <param name="teamId"></param>
	/// <param name="userList"></param>
	/// <param name="partyStatus"></param>
	/// <param name="giveup"></param>
	/// <returns></returns>
	public CommData ExplorationMultibattleEndencounter(CBCommData cb, long progressId, int no, string teamId,
				List<commMultiInfo> userList,
				string partyStatus, bool giveup, List<string> defeatedEnemy, List<commMonsterIdCnt> additionalMonster, string debugDropTeamId)
	{
		CommData data = CreateCommDataMulti(URL_API.EXPLORATION_MULTIBATTLE_ENDENCOUNTER, cb);
		data.paramEnc = eParamEnc.MultiEncode;
		data.AddParam("progressId", progressId);
		data.AddParam("no", no);
		//HP0の人間も含めて、すべてのユーザーの情報を入れたリストを入れる
		data.AddParam("userList", userList);

		// A null partyStatus becomes DEBUG, and giveup is sent as 1 only when true.
		if (partyStatus == null)
		{
			partyStatus = "DEBUG";
		}
		data.AddParam("partyStatus", partyStatus);
		if (giveup)
		{
			data.AddParam("giveup", 1);
		}

		//絵、倒した敵
		if ((teamId != GAMEDEFINE.dungeonMissionBossTeamId) &&
			(SingletonMonoBehaviour<dbEncounterEnemy>.instance.Is(teamId)))
		{
			entityEncounterEnemy encounter = SingletonMonoBehaviour<dbEncounterEnemy>.instance.Get(teamId);
			if (encounter.rare == 1)
			{
				if (defeatedEnemy != null)
				{
					data.AddParam("defeatedEnemy", defeatedEnemy);
				}
				else
				{
					data.AddParam("defeatedEnemy", new List<string>());
				}
			}
		}
		if (additionalMonster != null)
		{
			data.AddParam("additionalMonster", additionalMonster);
		}

		if (defeatedEnemy != null)
		{
			foreach (string monsterId in defeatedEnemy)
			{
				m_referenceBookMonsterId.Add(monsterId);
			}
		}

		if (additionalMonster != null)
		{
			foreach (commMonsterIdCnt cmic in additionalMonster)
			{
				m_referenceBookMonsterId.Add(cmic.monsterId);
			}
		}

		data.AddParam("t", SingletonMonoBehaviour<SessionMng>.instance.m_multiToken);

		m_listCommData.Add(data);

		return data;
	}

	/// <summary>
	/// フェイク探索／エンカウント終了
	/// </summary>
	/// <param name="defeatedEnemy"></param>
	/// <param name="additionalMonster"></param>
	public void FakeExplorationMultibattleEndencounter(List<string> defeatedEnemy, List<commMonsterIdCnt> additionalMonster)
	{
		// Collects the monsters for the reference book without queuing any server request.
		if (defeatedEnemy != null)
		{
			foreach (string monsterId in defeatedEnemy)
			{
				m_referenceBookMonsterId.Add(monsterId);
			}
		}

		if (additionalMonster != null)
		{
			foreach (commMonsterIdCnt cmic in additionalMonster)
			{
				m_referenceBookMonsterId.Add(cmic.monsterId);
			}
		}
	}

	/// <summary>
	/// 探索／ゴール
	/// </summary>
	/// <param name="cb"></param>
	/// <param name="progressId"></param>
	/// <param name="characterAliveList"></param>
	/// <returns></returns>
	public CommData ExplorationMultibattleGoal(CBCommData cb, long progressId, List<string> characterAliveList, List<string> onlineList, List<string> clearMissionTargetList, Dictionary<string, List<long>> distCharacter)
	{
		CommData data = CreateCommDataMulti(URL_API.EXPLORATION_MULTIBATTLE_GOAL, cb);
		data.paramEnc = eParamEnc.MultiEncode;
		data.AddParam("progressId", progressId);
		// userOnlineList is sent only together with userAliveList, when characterAliveList is
		// non-null.
		if (characterAliveList != null)
		{
			//alivlistだけでなく
			//HP０だった人も含めて、全員が一覧でいる、
			data.AddParam("userAliveList", characterAliveList);
			//オンラインリストも入れてとの仕様追加らしい。
			data.AddParam("userOnlineList", onlineList);
		}
		if ((clearMissionTargetList != null) &&
			(clearMissionTargetList.Count > 0))
		{
			data.AddParam("clearMissionTargetList", clearMissionTargetList);
		}
		// distCharacter is added even when null.
		data.AddParam("distCharacter", distCharacter);

		data.AddParam("t", SingletonMonoBehaviour<SessionMng>.instance.m_multiToken);

		m_listCommData.Add(data);

		return data;
	}

	/// <summary>
	/// 探索／逃げる
	/// </summary>
	/// <param name="cb"></param>
	/// <param name="progressId"></param>
	/// <returns></returns>
	public CommData ExplorationMultibattleWipeout(CBCommData cb, long progressId, string battleLog)
	{
		CommData data = CreateCommDataMulti(URL_API.EXPLORATION_MULTIBATTLE_WIPEOUT, cb);
		data.paramEnc = eParamEnc.MultiEncode;
		data.AddParam("progressId", progressId);
		data.AddParam("battleLog", battleLog);
		data.AddParam("t", SingletonMonoBehaviour<SessionMng>.instance.m_multiToken);

		m_listCommData.Add(data);
		return data;
	}

	/// <summary>
	/// 探索／生存帰還
	/// </summary>
	/// <param name="cb"></param>
	/// <param name="progressId"></param>
	/// <returns></returns>
	public CommData ExplorationMultibattleReturnalive(CBCommData cb, long progressId)
	{
		CommData data = CreateCommDataMulti(URL_API.EXPLORATION_MULTIBATTLE_RETURNALIVE, cb);
		data.paramEnc = eParamEnc.MultiEncode;
		data.AddParam("progressId", progressId);
		data.AddParam("t", SingletonMonoBehaviour<SessionMng>.instance.m_multiToken);

		m_listCommData.Add(data);
		return data;
	}

	/// <summary>
	/// 探索／中断
	/// </summary>
	/// <param name="cb"></param>
	/// <param name="progressId"></param>
	/// <returns></returns>
	public CommData ExplorationMultibattleGiveup(CBCommData cb, long progressId)
	{
		CommData data = CreateCommDataMulti(URL_API.EXPLORATION_MULTIBATTLE_GIVEUP, cb);
		data.paramEnc = eParamEnc.MultiEncode;
		data.AddParam("progressId", progressId);
		data.AddParam("t", SingletonMonoBehaviour<SessionMng>.instance.m_multiToken);

		m_listCommData.Add(data);
		return data;
	}


	///Room
	///Room
	///Room
	///Room

	/// <summary>
	/// ルーム作成：
	/// </summary>
	/// <param name="cb"></param>
	/// <param name="lat"></param>
	/// <param name="lon"></param>
	/// <returns></returns>
	public CommData RoomCreateRoom(CBCommData cb, float lat, float lon, long characterId = 0, string foodId = null, string objectId = null, int index = 1, string dbgRoomId=null)
	{
		// Party filters from persistentData are added only when partySetting is on, and each only
		// when set: a non-empty magicWord, a non-zero offer and a non-zero target. A non-empty
		// objectId brings index with it.
		CommData data = CreateCommDataMulti(URL_API.ROOM_CREATEROOM, cb);
		data.AddParam("lat", lat);
		data.AddParam("lon", lon);
		// The same party-filter block appears in RoomModifyRoom and RoomSearchRoom, so a change to
		// the rules must be made in all three.
		if (SingletonMonoBehaviour<SessionMng>.instance.persistentData.partySetting)
		{
			string magicWord = SingletonMonoBehaviour<SessionMng>.instance.persistentData.partyKeyWord;
			int offer = SingletonMonoBehaviour<SessionMng>.instance.persistentData.partyRecruiting;
			int target = SingletonMonoBehaviour<SessionMng>.instance.persistentData.partyTarget;

			if (!string.IsNullOrEmpty(magicWord))
			{
				data.AddParam("magicWord", magicWord);
			}
			if(offer != 0)
			{
				data.AddParam("offer", offer);
			}
			if (target != 0)
			{
				data.AddParam("target", target);
			}
		}

		if (characterId != 0)
		{
			data.AddParam("characterId", characterId);
		}
		if (!string.IsNullOrEmpty(objectId))
		{
			data.AddParam("objectId", objectId);
			data.AddParam("index", index);
		}
		if (!string.IsNullOrEmpty(foodId))
		{
			data.AddParam("foodId", foodId);
		}
		data.AddParam("t", SingletonMonoBehaviour<SessionMng>.instance.m_multiToken);
		m_listCommData.Add(data);
		return data;
	}

	/// <summary>
	/// ルーム作成：
	/// </summary>
	/// <param name="cb"></param>
	/// <param name="key"></param>
	/// <returns></returns>
	public CommData RoomCreateRoom(CBCommData cb, string key)
	{
		// Unencoded. Request recognizes ROOM_CREATEROOM_NEW and sends key inside a hand-built d,
		// with t beside it.
		CommData data = CreateCommDataMulti(URL_API.ROOM_CREATEROOM_NEW, cb);
		data.paramEnc = eParamEnc.None;
		data.AddParam("key", key);
		data.AddParam("t", SingletonMonoBehaviour<SessionMng>.instance.m_multiToken);
		m_listCommData.Add(data);
		return data;
	}

	/// <summary>
	/// ルーム条件変更
	/// </summary>
	/// <param name="cb"></param>
	/// <param name="lat"></param>
	/// <param name="lon"></param>
	/// <returns></returns>
	public CommData RoomModifyRoom(CBCommData cb, float lat, float lon, string RoomId, long characterId = 0, string foodId = null, string objectId = null, int index = 1, bool isLocation = false)
	{
		// lat and lon are sent only when isLocation is true. No t parameter is added, so the token
		// comes from m_multiToken alone.
		CommData data = CreateCommDataMulti(URL_API.ROOM_MODIFYROOM, cb);
		data.paramEnc = eParamEnc.MultiEncode;
		if (isLocation == true)
		{
			data.AddParam("lat", lat);
			data.AddParam("lon", lon);
		}
		if (SingletonMonoBehaviour<SessionMng>.instance.persistentData.partySetting)
		{
			string magicWord = SingletonMonoBehaviour<SessionMng>.instance.persistentData.partyKeyWord;
			int offer = SingletonMonoBehaviour<SessionMng>.instance.persistentData.partyRecruiting;
			int target = SingletonMonoBehaviour<SessionMng>.instance.persistentData.partyTarget;

			if (!string.IsNullOrEmpty(magicWord))
			{
				data.AddParam("magicWord", magicWord);
			}
			if (offer != 0)
			{
				data.AddParam("offer", offer);
			}
			if (target != 0)
			{
				data.AddParam("target", target);
			}
		}

		if (characterId != 0)
		{
			data.AddParam("characterId", characterId);
		}
		if (!string.IsNullOrEmpty(objectId))
		{
			data.AddParam("objectId", objectId);
			data.AddParam("index", index);
		}
		if (!string.IsNullOrEmpty(foodId))
		{
			data.AddParam("foodId", foodId);
		}
		m_listCommData.Add(data);
		return data;
	}
	/// <summary>
	/// ルーム検索
	/// </summary>
	/// <param name="cb"></param>
	/// <param name="lat"></param>
	/// <param name="lon"></param>
	/// <param name="isLocation"></param>
	/// <returns></returns>
	public CommData RoomSearchRoom(CBCommData cb, float lat, float lon, int isLocation = 0)
	{
		// Unencoded, so Request builds d itself from the search keys and sends t separately.
		CommData data = CreateCommDataMulti(URL_API.ROOM_SEARCHROOM, cb);
		data.paramEnc = eParamEnc.None;

		// Here isLocation 0 is the case that sends lat and lon, the reverse of RoomModifyRoom's
		// bool.
		if (isLocation == 0)
		{
			data.AddParam("lat", lat);
			data.AddParam("lon", lon);
		}

		if (SingletonMonoBehaviour<SessionMng>.instance.persistentData.partySetting)
		{
			string magicWord = SingletonMonoBehaviour<SessionMng>.instance.persistentData.partyKeyWord;
			int offer = SingletonMonoBehaviour<SessionMng>.instance.persistentData.partyRecruiting;
			int target = SingletonMonoBehaviour<SessionMng>.instance.persistentData.partyTarget;

			if (!string.IsNullOrEmpty(magicWord))
			{
				data.AddParam("magicWord", magicWord);
			}
			if (offer != 0)
			{
				data.AddParam("offer", offer);
			}
			if (target != 0)
			{
				data.AddParam("target", target);
			}
		}



		// t is always present, and Request sends it as its own field.
		data.AddParam("t", SingletonMonoBehaviour<SessionMng>.instance.m_multiToken);
		m_listCommData.Add(data);
		return data;
	}

	/// <summary>
	/// マルチ ルーム 閉じる
	/// </summary>
	/// <param name="cb"></param>
	/// <param name="roomId"></param>
	/// <returns></returns>
	public CommData MultibattleCloseRoom(CBCommData cb, string roomId)
	{
		CommData data = CreateCommDataMulti(URL_API.MULTIBATTLE_CLOSEROOM, cb);
		data.paramEnc = eParamEnc.MultiEncode;
		data.AddParam("roomId", roomId);
		data.AddParam("t", SingletonMonoBehaviour<SessionMng>.instance.m_multiToken);
		m_listCommData.Add(data);
		return data;
	}


	/// <summary>
	/// マルチ ユーザー取得
	/// </summary>
	/// <param name="cb"></param>
	/// <param name="roomId"></param>
	/// <param name="userCodeList"></param>
	/// <returns></returns>
	public CommData RoomSyncUser(CBCommData cb, string roomId, List<commMultiSyncUser> userCodeList)
	{
		CommData data = CreateCommDataMulti(URL_API.ROOM_SYNC_USER, cb);
		data.paramEnc = eParamEnc.MultiEncode;
		data.AddParam("roomId", roomId);
		data.AddParam("userCodeList", userCodeList);
		data.AddParam("t", SingletonMonoBehaviour<SessionMng>.instance.m_multiToken);
		m_listCommData.Add(data);
		return data;
	}

	/// <summary>
	/// マルチ ルーム へや
	/// </summary>
	/// <param name="cb"></param>
	/// <param name="roomId"></param>
	/// <returns></returns>
	public CommData RoomReadyRoom(CBCommData cb, string roomId, bool isSearch)
	{
		CommData data = CreateCommDataMulti(URL_API.ROOM_READYROOM, cb);
		data.paramEnc = eParamEnc.MultiEncode;
		data.AddParam("roomId", roomId);
		// isSearch is sent as the lowercase text true or false, not as a bool.
		data.AddParam("isSearch", isSearch.ToString().ToLower());
		data.AddParam("t", SingletonMonoBehaviour<SessionMng>.instance.m_multiToken);
		m_listCommData.Add(data);
		return data;
	}

	/// <summary>
	/// マルチバトル：トークン作成
	/// </summary>
	/// <param name="cb"></param>
	/// <returns></returns>
	public CommData MultibattleCreateToken(CBCommData cb)
	{
		// Goes to the API server through CreateCommData, unlike the room calls, so it uses the
		// session encoding.
		CommData data = CreateCommData(URL_API.MULTIBATTLE_CREATETOKEN, cb);
		m_listCommData.Add(data);
		return data;
	}

	/// <summary>
	/// マルチミッション：ミッション開始
	/// </summary>
	/// <param name="cb"></param>
	/// <param name="roomId"></param>
	/// <returns></returns>
	public CommData MultibattleMissionStart(CBCommData cb, string roomId, List<infoItem> items, string food)
	{
		// The mission start uses the API server, and items and food are optional as in the
		// single-player starts.
		CommData data = CreateCommData(URL_API.MULTIBATTLE_MISSION_START, cb);
		data.AddParam("roomId", roomId);
		if (items != null)
		{
			int itemCount = items.Count;
			List<Earth.Json.Item> itemList = new List<Earth.Json.Item>();
			for (int i = 0; i < itemCount; i++)
			{
				itemList.Add(new Earth.Json.Item(items[i].mItem.id, items[i].num));
			}
			data.AddParam("items", itemList);
		}
		if (!string.IsNullOrEmpty(food))
		{
			data.AddParam("food", food);
		}
		m_listCommData.Add(data);
		return data;
	}

	/// <summary>
	/// マルチミッション：ミッションゴール
	/// </summary>
	/// <param name="cb"></param>
	/// <param name="roomId"></param>
	/// <param name="list"></param>
	/// <returns></returns>
	public CommData MultibattleMissionGoal(CBCommData cb, string roomId, List<Earth.Json.Item> list)
	{
		CommData data = CreateCommData(URL_API.MULTIBATTLE_MISSION_GOAL, cb);
		data.AddParam("roomId", roomId);
		// list must not be null. An empty list leaves out the items key.
		if (list.Count != 0)
		{
			data.AddParam("items", list);
		}
		m_listCommData.Add(data);

		// The mission clear is recorded with the ids from the last ExplorationInit.
		SingletonMonoBehaviour<QuestMng>.instance.CommandClearMission(m_missionObjectId, m_missionIndex);

		return data;
	}

	/// <summary>
	/// ゲームオーバー推奨アイテム取得
	/// </summary>
	public CommData API_DungeonItemRecomDeed(string config)
	{
		CommData data = CreateCommData(URL_API.DUNGEON_ITEMRECOMDEED);
		data.AddParam("config", config);
		m_listCommData.Add(data);
		return data;
	}

	/// <summary>
	/// マルチミッション：ミッション中断
	/// </summary>
	/// <param name="cb"></param>
	/// <param name="roomId"></param>
	/// <param name="list"></param>
	/// <returns></returns>
	public CommData MultibattleMissionGiveup(CBCommData cb, string roomId, List<Earth.Json.Item> list)
	{
		CommData data = CreateCommData(URL_API.MULTIBATTLE_MISSION_GIVEUP, cb);
		data.AddParam("roomId", roomId);
		if (list.Count != 0)
		{
			data.AddParam("items", list);
		}
		m_listCommData.Add(data);
		return data;
	}

	/// <summary>
	/// アイテムドロップ成功処理
	/// </summary>
	/// <param name="cb"></param>
	/// <param name="progressId"></param>
	/// <param name="list"></param>
	/// <returns></returns>
	public CommData MultibattleMissionGiveup(CBCommData cb, long progressId, List<Earth.Json.Item> list)
	{
		// Same endpoint as the overload above, but keyed by progressId instead of roomId.
		CommData data = CreateCommData(URL_API.MULTIBATTLE_MISSION_GIVEUP, cb);
		data.AddParam("progressId", progressId);
		if (list.Count != 0)
		{
			data.AddParam("items", list);
		}
		m_listCommData.Add(data);
		return data;
	}

	/// <summary>
	/// マルチミッション：RoomKey取得
	/// </summary>
	/// <param name="cb"></param>
	/// <param name="roomId"></param>
	/// <returns></returns>
	public CommData MultibattleGetRoomKey(CBCommData cb, string roomId)
	{
		CommData data = CreateCommData(URL_API.MULTIBATTLE_GETROOMKEY, cb);
		data.AddParam("roomId", roomId);
		m_listCommData.Add(data);
		return data;
	}


	/// <summary>
	/// マルチバトル用公開鍵取得
	/// </summary>
	/// <param name="cb"></param>
	/// <returns></returns>
	public CommData GetPublicKey(CBCommData cb)
	{
		// Unencoded. Request recognizes GET_PUBLIC_KEY and sends only t.
		CommData data = CreateCommDataMulti(URL_API.GET_PUBLIC_KEY, cb);
		data.paramEnc = eParamEnc.None;
		data.AddParam("t", SingletonMonoBehaviour<SessionMng>.instance.m_multiToken);
		m_listCommData.Add(data);
		return data;
	}

	/// <summary>
	/// マルチ探索：オンラインユーザーの状態を更新する
	/// </summary>
	/// <param name="cb"></param>
	/// <param name="progressId"></param>
	/// <param name="userOnlineList"></param>
	/// <returns></returns>
	public CommData ExplorationMultibattleUpdateUser(CBCommData cb, long progressId, List<string> userOnlineList)
	{
		CommData data = CreateCommDataMulti(URL_API.EXPLORATION_UPDATE_USER, cb);
		data.paramEnc = eParamEnc.MultiEncode;
		data.AddParam("progressId", progressId);
		// userOnlineList must not be null. An empty list leaves out the key.
		if (userOnlineList.Count != 0)
		{
			data.AddParam("userOnlineList", userOnlineList);
		}
		data.AddParam("t", SingletonMonoBehaviour<SessionMng>.instance.m_multiToken);

		m_listCommData.Add(data);

		return data;
	}

	/// <summary>
	/// アチーブメント取得
	/// </summary>
	/// <param name="cb"></param>
	/// <param name="achievementIds"></param>
	/// <returns></returns>
	public CommData AchievementGetClearAchievement(CBCommData cb, List<string> achievementIds)
	{
		CommData data = CreateCommData(URL_API.ACHIEVEMENT_GETCLEARACHIEVEMENT, cb);
		data.AddParam("achievementIds", achievementIds);
		m_listCommData.Add(data);

		// Always schedules a gem box move after queueing, without looking at which achievements
		// are cleared.
		MoveGemBox();
		return data;
	}

	public CommData StudioGetStudioInfo(CBCommData cb, string plantId)
	{
		CommData data = CreateCommData(URL_API.STUDIO_GETSTUDIOINFO, cb);
		data.AddParam("plantId", plantId);
		m_listCommData.Add(data);
		return data;
	}

	public CommData StudioGetStudioInfo(CBCommData cb, List<string> plantIds)
	{
		CommData data = CreateCommData(URL_API.STUDIO_GETSTUDIOINFO, cb);
		data.AddParam("plantIds", plantIds);
		m_listCommData.Add(data);
		return data;
	}

	public CommData StudioProduce(CBCommData cb, string plantId, string recipeId)
	{
		CommData data = CreateCommData(URL_API.STUDIO_PRODUCE, cb);
		data.AddParam("plantId", plantId);
		data.AddParam("recipeId", recipeId);
		m_listCommData.Add(data);
		return data;
	}

	public CommData StudioCompleteProduct(CBCommData cb, string plantId, long seqno)
	{
		CommData data = CreateCommData(URL_API.STUDIO_COMPLETEPRODUCT, cb);
		data.AddParam("plantId", plantId);
		data.AddParam("seqno", seqno);
		m_listCommData.Add(data);
		return data;
	}

	public CommData StudioTake(CBCommData cb, string plantId, long seqno)
	{
		CommData data = CreateCommData(URL_API.STUDIO_TAKE, cb);
		data.AddParam("plantId", plantId);
		data.AddParam("seqno", seqno);
		m_listCommData.Add(data);
		return data;
	}

	public CommData StudioExplandSlot(CBCommData cb, string plantId)
	{
		CommData data = CreateCommData(URL_API.STUDIO_EXPANDSLOT, cb);
		data.AddParam("plantId", plantId);
		m_listCommData.Add(data);
		return data;
	}

	public CommData StudioLearn(string recipeId)
	{
		CommData data = CreateCommData(URL_API.STUDIO_LEARN);
		data.AddParam("recipeId", recipeId);
		m_listCommData.Add(data);
		return data;
	}

	/// <summary>
	/// プレゼントボックス：受信ボックスに未受取を含む受信基地があるか
	/// </summary>
	/// <param name="cb"></param>
	/// <returns></returns>
	public CommData MailboxExistsNotReceived(CBCommData cb)
	{
		CommData data = CreateCommData(URL_API.MAILBOX_EXISTSNOTRECEIVED, cb);
		m_listCommData.Add(data);
		return data;
	}

	/// <summary>
	/// プレゼントボックス：受信一覧取得
	/// </summary>
	/// <param name="cb"></param>
	/// <returns></returns>
	public CommData PresentGetList(CBCommData cb)
	{
		CommData data = CreateCommData(URL_API.MAILBOX_INBOX, cb);
		m_listCommData.Add(data);
		return data;
	}

	/// <summary>
	/// プレゼントボックス：受け取り
	/// </summary>
	/// <param name="cb"></param>
	/// <param name="presentIdList"></param>
	/// <returns></returns>
	public CommData PresentGetPresent(CBCommData cb, List<long> presentIdList)
	{
		CommData data = CreateCommData(URL_API.MAILBOX_RECEIVE, cb);
		data.AddParam("presentIdList", presentIdList);
		m_listCommData.Add(data);
		return data;
	}

	/// <summary>
	/// プレゼントボックス：履歴一覧取得
	/// </summary>
	/// <param name="cb"></param>
	/// <param name="offset"></param>
	/// <returns></returns>
	public CommData PresentGetHistoryList(CBCommData cb, long offset)
	{
		CommData data = CreateCommData(URL_API.MAILBOX_ARCHIVES, cb);
		data.AddParam("offset", offset);
		m_listCommData.Add(data);
		return data;
    }
  
	/// <summary>
	/// ギフトボックス：本領実行
	/// </summary>
	/// <param name="cb"></param>
	/// <returns></returns>
	public CommData CoinBoxMove(CBCommData cb)
	{
		CommData data = CreateCommData(URL_API.COINBOX_MOVE, cb);
		m_listCommData.Add(data);
		return data;
	}

	/// <summary>
	/// 装備分解
	/// </summary>
	/// <param name="cb"></param>
	/// <param name="position"></param>
	/// <param name="id"></param>
	/// <returns></returns>
	public CommData EquipmentBreakup(CBCommData cb, eEQUIPMENT_PART position, long id)
	{
		CommData data = CreateCommData(URL_API.EQUIPMENT_BREAKUP, cb);

		data.AddParam("position", (int)position);
		data.AddParam("id", id);

		m_listCommData.Add(data);
		return data;
	}

	/// <summary>
	/// 装備強化
	/// </summary>
	/// <param name="cb"></param>
	/// <param name="position"></param>
	/// <param name="id"></param>
	/// <param name="equipmentIdList"></param>
	/// <returns></returns>
	public CommData EquipmentBuildup(CBCommData cb, eEQUIPMENT_PART position, long id, List<commPositionId> equipmentIdList)
	{
		CommData data = CreateCommData(URL_API.EQUIPMENT_BUILDUP, cb);

		data.AddParam("position", (int)position);
		data.AddParam("id", id);
		data.AddParam("equipmentIdList", equipmentIdList);

		m_listCommData.Add(data);
		return data;
	}

	/// <summary>
	/// 装備お気に入り設定
	/// </summary>
	/// <param name="cb"></param>
	/// <returns></returns>
	public CommData EquipmentChangeFavorite(CBCommData cb, eEQUIPMENT_PART position, long id, int favorite)
	{
		CommData data = CreateCommData(URL_API.EQUIPMENT_CHANGEFAVORITE, cb);

		data.AddParam("position", (int)position);
		data.AddParam("id", id);
		data.AddParam("favorite", favorite);

		m_listCommData.Add(data);
		return data;
	}

	/// <summary>
	/// 装備売却
	/// </summary>
	/// <param name="cb"></param>
	/// <param name="sellIdList"></param>
	/// <returns></returns>
	public CommData EquipmentSellEquipment(CBCommData cb, List<commPositionId> sellIdList)
	{
		CommData data = CreateCommData(URL_API.EQUIPMENT_SELLEQUIPMENT, cb);

		data.AddParam("sellIdList", sellIdList);

		m_listCommData.Add(data);
		return data;
	}

	/// <summary>
	/// 装備進化
	/// </summary>
	/// <param name="cb"></param>
	/// <param name="equip"></param>
	/// <param name="materialIdList"></param>
	/// <returns></returns>
	public CommData EquipmentEvolve(CBCommData cb, commPositionId equip, List<long> materialIdList)
	{
		CommData data = CreateCommData(URL_API.EQUIPMENT_EVOLVE, cb);

		data.AddParam("position", equip.position);
		data.AddParam("baseId", equip.id);
		data.AddParam("materialIdList", materialIdList);

		m_listCommData.Add(data);
		return data;
	}

	/// <summary>
	/// スキルオーブ装備状態変更
	/// </summary>
	/// <param name="cb"></param>
	/// <param name="setEquipmentId"></param>
	/// <param name="slotNo"></param>
	/// <param name="id"></param>
	/// <returns></returns>
	public CommData EquipmentSetSkillOrb(CBCommData cb, long setEquipmentId, int slotNo, long id)
	{
		CommData data = CreateCommData(URL_API.EQUIPMENT_SETSKILLORB, cb);

		data.AddParam("setEquipmentId", setEquipmentId);
		data.AddParam("slotNo", slotNo);
		// An id of 0 or below sends no id field.
		if (id > 0)
		{
			data.AddParam("id", id);
		}

		m_listCommData.Add(data);
		return data;
	}

	/// <summary>
	/// スキルオーブ合成
	/// </summary>
	/// <param name="cb"></param>
	/// <param name="isActive"></param>
	/// <param name="baseId"></param>
	/// <param name="idList"></param>
	/// <returns></returns>
	public CommData EquipmentBuildupSkillOrb(CBCommData cb, bool isActive, long baseId, List<long> idList)
	{
		CommData data = CreateCommData(URL_API.EQUIPMENT_BUILDUPSKILLORB, cb);

		// The bool is sent as the text active or passive.
		data.AddParam("orbType", isActive ? "active" : "passive");
		data.AddParam("baseId", baseId);
		data.AddParam("idList", idList);

		m_listCommData.Add(data);
		return data;
	}

	/// <summary>
	/// スキルオーブお気に入り設定
	/// </summary>
	/// <param name="cb"></param>
	/// <returns></returns>
	public CommData EquipmentChangeSkillFavorite(CBCommData cb, bool isActive, long id, int favorite)
	{
		CommData data = CreateCommData(URL_API.EQUIPMENT_CHANGESKILLFAVORITE, cb);

		data.AddParam("orbType", isActive ? "active" : "passive");
		data.AddParam("id", id);
		data.AddParam("favorite", favorite);

		m_listCommData.Add(data);
		return data;
	}

	/// <summary>
	/// スキルオーブ売却
	/// </summary>
	/// <param name="cb"></param>
	/// <param name="sellIdList"></param>
	/// <returns></returns>
	public CommData EquipmentSellSkillOrb(CBCommData cb, bool isActive, long baseId, List<commSkillOrb> sellIdList)
	{
		CommData data = CreateCommData(URL_API.EQUIPMENT_SELLSKILLORB, cb);

		data.AddParam("sellIdList", sellIdList);

		m_listCommData.Add(data);
		return data;
	}
	/// <summary>
	/// ミステリーボックス情報取得
	/// </summary>
	/// <param name="cb"></param>
	/// <returns></returns>
	public CommData MysteryGetMysteryInfo(CBCommData cb)
	{
		CommData data = CreateCommData(URL_API.MYSTERY_GETMYSTERYINFO, cb);
		m_listCommData.Add(data);
		return data;
	}

	/// <summary>
	/// ミステリーボックスオープン宣言
	/// </summary>
	/// <returns></returns>
	public CommData MysteryOpen(CBCommData cb, string mysteryId, string type)
	{
		CommData data = CreateCommData(URL_API.MYSTERY_OPEN, cb);
		data.AddParam("mysteryId", mysteryId);
		data.AddParam("type", type);

		m_listCommData.Add(data);
		return data;
	}

	/// <summary>
	/// ミステリーボックス確定アイテム登録
	/// </summary>
	/// <returns></returns>
	public CommData MysteryGetItemList(CBCommData cb, string mysteryId)
	{
		CommData data = CreateCommData(URL_API.MYSTERY_GETITEMLIST, cb);
		data.AddParam("mysteryId", mysteryId);

		m_listCommData.Add(data);
		return data;
	}

	public CommData MysteryOpenHistory(CBCommData cb, List<string> mysteryIds)
	{
		CommData data = CreateCommData(URL_API.MYSTERY_OPEN_HISTORY, cb);
		data.AddParam("mysteryIds", mysteryIds);

		m_listCommData.Add(data);
		return data;
	}

	/// <summary>
	/// ショップ情報取得
	/// </summary>
	/// <param name="cb"></param>
	/// <returns></returns>
	public CommData ShopGetStoreItemList(CBCommData cb)
	{
		CommData data = CreateCommData(URL_API.SHOP_GETSTOREITEMLIST, cb);
		m_listCommData.Add(data);
		return data;
	}

	/// <summary>
	/// 購入中取引ID一覧取得
	/// </summary>
	/// <param name="cb"></param>
	/// <returns></returns>
	public CommData ShopGetActiveTransIdList(CBCommData cb)
	{
		CommData data = CreateCommData(URL_API.SHOP_GETACTIVETRANSIDLIST, cb);
		m_listCommData.Add(data);
		return data;
	}

	/// <summary>
	/// 取引の開始
	/// </summary>
	/// <param name="cb"></param>
	/// <param name="itemId"></param>
	/// <returns></returns>
	public CommData ShopReadyForDeposit(CBCommData cb, string itemId)
	{
		CommData data = CreateCommData(URL_API.SHOP_READYFORDEPOSIT, cb);

		data.AddParam("itemId", itemId);

		m_listCommData.Add(data);
		return data;
	}

	/// <summary>
	/// 購入結果判定
	/// </summary>
	/// <param name="cb"></param>
	/// <param name="transId"></param>
	/// <param name="receiptData"></param>
	/// <returns></returns>
	public CommData ShopDeposit(CBCommData cb, long transId, string receiptData, string purchaseData, string dataSignature)
	{
		CommData data = CreateCommData(URL_API.SHOP_DEPOSIT, cb);

		// The fields depend on SystemUtil.os: iPhone sends the receipt, and Android sends the
		// purchase data and signature. The request is queued only in those two cases; on any other
		// OS the returned CommData is not queued here.
		switch (SystemUtil.os)
		{
			case eOSKind.IPHONE:
				data.AddParam("transId", transId);
				data.AddParam("receiptData", receiptData);
				m_listCommData.Add(data);
				break;
			case eOSKind.ANDROID:
				data.AddParam("transId", transId);
				data.AddParam("purchaseData", purchaseData);
				data.AddParam("dataSignature", dataSignature);
				m_listCommData.Add(data);
				break;
		}

		return data;
	}

	/// <summary>
	/// 取引のキャンセル
	/// </summary>
	/// <param name="cb"></param>
	/// <param name="transId"></param>
	/// <returns></returns>
	public CommData ShopCancel(CBCommData cb, long transId)
	{
		CommData data = CreateCommData(URL_API.SHOP_CANCEL, cb);

		data.AddParam("transId", transId);

		m_listCommData.Add(data);
		return data;
	}

	/// <summary>
	/// 交換所：交換リクエスト
	/// </summary>
	/// <returns></returns>
	public CommData TradeExchange(CBCommData cb, string tradeId, int cnt)
	{
		CommData data = CreateCommData(URL_API.TRADE_EXCHANGE, cb);
		data.AddParam("tradeId", tradeId);
		data.AddParam("cnt", cnt);
		m_listCommData.Add(data);
		return data;
	}

	public CommData InfoList(CBCommData cb, int offset)
	{
		CommData data = CreateCommData(URL_API.INFO_LIST, cb);
		data.AddParam("offset", offset);
		m_listCommData.Add(data);
		return data;
	}

	public CommData InfoDetail(CBCommData cb, int infoId)
	{
		CommData data = CreateCommData(URL_API.INFO_DETAIL, cb);
		data.AddParam("infoId", infoId);
		m_listCommData.Add(data);
		return data;
	}

	public CommData InfoGetMaintenanceInfo(CBCommData cb = null)
	{
		CommData data = CreateCommData(URL_API.INFO_GETMAINTENANCEINFO, cb);
		m_listCommData.Add(data);
		return data;
	}

	public CommData EmotionalStampRegister(CBCommData cb, string emotionalStampId)
	{
		CommData data = CreateCommData(URL_API.EMOTIONALSTAMP_REGISTER, cb);
		data.AddParam("emotionalStampId", emotionalStampId);
		m_listCommData.Add(data);
		return data;
	}

	public CommData EmotionalStampList(CBCommData cb, List<string> favoriteList)
	{
		CommData data = CreateCommData(URL_API.EMOTIONALSTAMP_UPDATEFAVORITE, cb);
		data.AddParam("favoriteList", favoriteList);
		m_listCommData.Add(data);
		return data;
	}

	/// <summary>
	/// お問い合わせ情報取得
	/// </summary>
	/// <param name="cb"></param>
	/// <returns></returns>
	public CommData InquiryGetInfo(CBCommData cb)
	{
		CommData data = CreateCommData(URL_API.INQUIRY_GETINFO, cb);
		m_listCommData.Add(data);
		return data;
	}


	///キラキラ関連
	public CommData KirakiraRefill()
	{
		// The reply handler is fixed to SessionUtil.JsonToKirakiraRefill.
		CommData data = CreateCommData(URL_API.KIRAKIRA_REFILL, new CBCommData(SessionUtil.JsonToKirakiraRefill));
		m_listCommData.Add(data);

		return data;
	}

	public CommData KirakiraPickup(CBCommData cb, string objectId)
	{
		CommData data = CreateCommData(URL_API.KIRAKIRA_PICKUP, cb);
		data.AddParam("objectId", objectId);
		m_listCommData.Add(data);

		return data;
	}


	///ユーザーホーム
	public CommData UserHome(CBCommData cb = null)
	{
		CommData data = CreateCommData(URL_API.USER_HOME, cb);
		m_listCommData.Add(data);

		return data;
	}


	/// リクエストキュー
	private List<CommData> m_listCommData;
	/// <summary>
	/// True only while a WWW attempt is in flight, and cleared after every attempt, including
	/// retries.
	/// </summary>
	public bool isConnecting;
	/// ロビーサーバー
	public string m_lobbyHOST;
	/// <summary>
	/// Read by the lobby factories and compared with data.url in Request to choose the plain-JSON
	/// reply path.
	/// </summary>
	public string m_lobbyFQDN_HTTPS;	//通信確立後、URL変更
	public string m_lobbyFQDN_HTTP;	    //通信確立後、URL変更
	public string m_multiFQDN;			//通信確立後、URL変更
	/// <summary>
	/// Sent as t by MULTI requests. An empty value makes MultiEncode requests fall back to the t
	/// stored in their params.
	/// </summary>
	public string m_multiToken;			//通信確立後、URL変更
										/// データ管理
	public PersistentData persistentData;

	///未受け取りギフトボックスの報酬渡す処理制御
	private bool m_bGemBox;
	/// <summary>
	/// m_MoveGemBox counts moves still to send. The two Moved totals collect amounts per
	/// destination until SubGemBox or ClearGemBox takes them.
	/// </summary>
	private int m_MoveGemBox;
	private int m_MovedToBridge;
	private int m_MovedToPresent;

	///最低通信バージョンのチェック
	public bool m_checkCav;

	///タグ管理
	public int m_rv;

	///クエスト受注周り用
	public string m_missionObjectId = null;
	/// <summary>
	/// Set by ExplorationInit and read by the goal methods when they record a mission clear.
	/// </summary>
	public int m_missionIndex = 0;

	public char[] chTrims = { '"', };
}
