/*
 * Holds one server request's type, URL, command, parameters, encryption flag and shared callback,
 * together with its response text and connection state. Callers poll that state until it leaves
 * CONNECTING. ReadyWWW clears the response and puts the state back to CONNECTING so the object can
 * be sent again.
 */
using System.Collections.Generic;

public class CommData
{
	public eCOMMTYPE				eCommType;                      // 通信タイプ       求人、ランキングなど
	public string					url;                            // URL
	public string					api;                            // apiを呼び出す際のコマンド
	public CBCommData				cb;                             // 共通コールバック
	public eParamEnc				paramEnc;                       // 暗号化フラグ
	public Dictionary<string, object> param;                        // パラメータ情報

	// Response
	public string response = null;
	public bool handling = false;
	public int vp;
	public ConnectState state = ConnectState.CONNECTING;// 通信の状態

	public CommData()
	{
		param = new Dictionary<string, object>();
	}

	public void SetUrlLobby(string url, string lobby)
	{
		this.url	 = url;
		this.api = lobby;
	}

	public void SetUrlApi(string url, string api)
	{
		this.url	 = url;
		this.api = api;
	}

	public void AddParam(string name, object value)
	{
		// Dictionary.Add throws on a duplicate key, so each parameter name can be added only once
		// per request.
		param.Add(name, value);
	}

	public bool IsConnecting()
	{
		// Polling while connecting also raises the scene manager's sessionWaiting flag; this
		// method never lowers it.
		if(state == ConnectState.CONNECTING) {
			SingletonMonoBehaviour<euiSceneMng>.instance.sessionWaiting = true;
			return true;
		}else {
			return false;
		}
	}

	public bool IsSuccess()
	{
		if(state == ConnectState.SUCCESS) {
			return true;
		}else {
			return false;
		}
	}

	public void ReadyWWW()
	{
		this.response	= null;
		this.state		= ConnectState.CONNECTING;
	}
}
