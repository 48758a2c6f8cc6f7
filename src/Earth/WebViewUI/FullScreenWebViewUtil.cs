/*
 * Opens at most one full-screen web view scene, euiFullScreenWebView, through nguiMng. Each Open
 * overload packs its arguments into a Property. Open(Property) creates the scene, gives it the
 * property and starts it, or, when a scene already exists, only calls the new close callback.
 * Close, IsDisp and WindowBtnEnable look up that same scene and do nothing when it is absent.
 * Bridge builds the registration and data-inherit URLs from the session uuid and the device type,
 * then opens them with fixed title and back-button message ids.
 */
using System;
using System.Collections.Generic;

// WEBVIEW呼び出し用仲介クラス
namespace Earth.WebViewUI
{
	public static class FullScreen {

		/// <summary>
		/// Because this is a struct, assigning it to the scene copies it, so changes the caller
		/// makes after Open do not reach the scene. postData and onCloseUIAction are references and
		/// are still shared.
		/// </summary>
		public struct Property {
			/// <summary>
			/// 描画先URL
			/// </summary>
			public string url;
			/// <summary>
			/// ポストデータ
			/// </summary>
			public Dictionary<string, string> postData;
			/// <summary>
			/// タイトルに表示するメッセージ.nullの場合タイトルは表示しない
			/// </summary>
			public string titleMsgId;
			/// <summary>
			/// 戻るボタンに表示するメッセージ
			/// </summary>
			public string backBtnMsgId;
			/// <summary>
			/// WEBVIEW表示に利用するRenderQueue
			/// </summary>
			public int renderQueue;
			/// <summary>
			/// WEBVIEW閉じる時通知のイベント
			/// </summary>
			public System.Action onCloseUIAction;

			public Property(string url, Dictionary<string, string> _postData, string titleMsgId, string backBtnMsgId, int renderQueue, System.Action onCloseUIAction)
			{
				this.url = url;
				this.titleMsgId = titleMsgId;
				this.backBtnMsgId = backBtnMsgId;
				this.renderQueue = renderQueue;
				this.onCloseUIAction = onCloseUIAction;
				this.postData = _postData;
			}

			/// <summary>
			/// These shortcuts leave both message ids null, so no title bar is shown and the back
			/// label keeps its prefab text.
			/// </summary>
			public Property(string url, int renderQueue, System.Action onCloseUIAction) : this(url, null, null, null, renderQueue, onCloseUIAction) {}
			public Property(string url, Dictionary<string, string> _postData, int renderQueue, System.Action onCloseUIAction) : this(url, _postData, null, null, renderQueue, onCloseUIAction) {}


			public bool HasTitle() {
				// An empty string also counts as no title.
				return !string.IsNullOrEmpty(titleMsgId);
			}

			public void SetBackButtonLabel(UnityEngine.Transform labelTrans, string path) {
				if(string.IsNullOrEmpty(backBtnMsgId)) {
					return;
				}
				uiUtil.SetLabelMsg(labelTrans, path, backBtnMsgId);
			}

		};

		public static void Open(string url, string titleMsgId, string backBtnMsgId, int renderQueue, System.Action onCloseUIAction)
		{
			Open(new Property(url, null, titleMsgId, backBtnMsgId, renderQueue, onCloseUIAction));
		}

		public static void Open(string url, Dictionary<string, string> _postData, string titleMsgId, string backBtnMsgId, int renderQueue, System.Action onCloseUIAction)
		{
			Open(new Property(url, _postData, titleMsgId, backBtnMsgId, renderQueue, onCloseUIAction));
		}

		public static void Open(string url, int renderQueue, System.Action onCloseUIAction)
		{
			Open(new Property(url, renderQueue, onCloseUIAction));
		}
		public static void Open(string url, Dictionary<string, string> _postData, int renderQueue, System.Action onCloseUIAction)
		{
			Open(new Property(url, _postData, renderQueue, onCloseUIAction));
		}


		public static void Open(Property property)
		{
			var scene = nguiMng.instance.GetScene<euiFullScreenWebView>();
			// A second Open does not replace the running view. Its callback runs immediately, as
			// if closed, and the running scene's own callback fires later when that scene
			// finishes.
			if (scene != null)
			{
				// 実行中の場合Closeと動作
				if (property.onCloseUIAction != null)
				{
					property.onCloseUIAction();
				}
				return;
			}	
			scene = nguiMng.instance.AddMissingScene<euiFullScreenWebView>(-1);
			// The property must be set before StartScene because SceneMain reads it to decide on
			// the title bar and the margins.
			scene.property = property;
			scene.StartScene();
		}

		public static void Close()
		{
			var scene = nguiMng.instance.GetScene<euiFullScreenWebView>();
			if (scene == null){ return; }
			scene.EndScene();
		}

		public static bool IsDisp()
		{
			return nguiMng.instance.IsDispScene<euiFullScreenWebView>();
		}
		
		/// <summary>
		/// Toggles the back button collider. Before SceneMain has found the collider, this has no
		/// effect.
		/// </summary>
		public static void WindowBtnEnable(bool enable)
		{
			var scene = nguiMng.instance.GetScene<euiFullScreenWebView>();
			if (scene == null){ return; }

			scene.SetBackBtnEnable(enable);
		}
	}

	public static class Bridge {
		public static void OpenRegistURL(int renderQueue, System.Action onCloseUIAction)
		{
			FullScreen.Open(
			    URL.CreateRegisterDataInheritURI(SingletonMonoBehaviour<SessionMng>.instance.persistentData.uuid, SingletonMonoBehaviour<system>.instance.deviceType)
				, "SYS_MENU_TOP_0009"
				, "SYS_BACK"
				, renderQueue
				, onCloseUIAction);
		}
		public static void OpenInheritURL(int renderQueue, System.Action onCloseUIAction)
		{
			FullScreen.Open(
				URL.CreateDataInheritURI(SingletonMonoBehaviour<SessionMng>.instance.persistentData.uuid, SingletonMonoBehaviour<system>.instance.deviceType)
				, "SYS_TITLE_LOADGAME"
				, "SYS_BACK"
				, renderQueue
				, onCloseUIAction);

		}

		public static bool IsDisp()
		{
			return FullScreen.IsDisp();
		}
	}
}
