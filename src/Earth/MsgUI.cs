/*
 * Each call fetches the message scene afresh from the nguiMng singleton through GetScene, or its
 * window through GetWindow, and forwards to it. Load and Unload go straight to nguiMng. Every
 * other call is null-guarded at the scene or window level, so nothing is cached between calls.
 */
using UnityEngine;

namespace Earth
{
	/// <summary>
	/// 会話ウインドウ(euiMsg)の操作
	/// Lua(Glue)とシナリオコマンドから使う。シーンは Load で開始し、Unload で終了する。
	/// シーンが無いときの操作は何もせず、問い合わせは false を返す。
	/// </summary>
	public static class MsgUI
	{
		/// <summary>
		/// Nothing is cached: each call asks nguiMng again, so the result follows whichever euiMsg
		/// scene it holds at that moment.
		/// </summary>
		static euiMsg GetScene()
		{
			return SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiMsg>();
		}

		static euiMsgWindow GetWindow()
		{
			euiMsg scene = GetScene();
			// Passes null on when there is no scene, so the window-based calls below fall back the
			// same way as the scene-based ones.
			return (scene != null) ? scene.windowUI : null;
		}

		/// <summary>
		/// 読み込み(シーン開始)
		/// </summary>
		public static void Load()
		{
			SingletonMonoBehaviour<nguiMng>.instance.StartMissingScene<euiMsg>();
		}

		/// <summary>
		/// 解放(シーン終了)
		/// </summary>
		public static void Unload()
		{
			SingletonMonoBehaviour<nguiMng>.instance.EndScene<euiMsg>();
		}

		/// <summary>
		/// 終了演出のあとシーンを終了する
		/// </summary>
		public static void End()
		{
			euiMsg scene = GetScene();
			if (scene != null)
			{
				scene.End();
			}
		}

		/// <summary>
		/// 終了処理の中かどうか
		/// </summary>
		public static bool IsEnd()
		{
			euiMsg scene = GetScene();
			// The && short-circuits, so scene.IsEnd is called only when a scene exists; the other
			// queries use the same pattern.
			return (scene != null) && scene.IsEnd();
		}

		/// <summary>
		/// ウインドウへのコマンド要求
		/// </summary>
		public static void RequestWindow(euiMsgCommand command, euiMsgParam param)
		{
			euiMsg scene = GetScene();
			if (scene != null)
			{
				scene.RequestWindow(command, param);
			}
		}

		/// <summary>
		/// 要求の処理中かどうか
		/// </summary>
		public static bool IsRequestWindow()
		{
			euiMsg scene = GetScene();
			return (scene != null) && scene.IsRequestWindow();
		}

		/// <summary>
		/// ウインドウか本が表示されているかどうか
		/// </summary>
		public static bool IsActive()
		{
			euiMsg scene = GetScene();
			return (scene != null) && scene.IsActive();
		}

		/// <summary>
		/// ウインドウのアニメーション中かどうか
		/// </summary>
		public static bool IsAnimWindow()
		{
			// Asks the window rather than the scene, so this is also false when a scene exists but
			// its windowUI is null.
			euiMsgWindow window = GetWindow();
			return (window != null) && window.IsPlayingAnim();
		}

		/// <summary>
		/// スキップ状態かどうか
		/// </summary>
		public static bool IsSkip()
		{
			euiMsg scene = GetScene();
			return (scene != null) && scene.IsSkip();
		}

		/// <summary>
		/// スキップ状態を取り消す
		/// </summary>
		public static void CancelSkip()
		{
			euiMsg scene = GetScene();
			if (scene != null)
			{
				scene.CancelSkip();
			}
		}

		/// <summary>
		/// 立ち絵を退場させる。名前が空なら左右とも
		/// </summary>
		public static void BustupOut(string nameId)
		{
			euiMsgWindow window = GetWindow();
			if (window != null)
			{
				// nameId is passed on unchanged; how an empty or null one is treated is up to
				// CloseChara.
				window.CloseChara(nameId);
			}
		}

		/// <summary>
		/// アイコンを閉じる
		/// </summary>
		public static void IconOut()
		{
			euiMsgWindow window = GetWindow();
			if (window != null)
			{
				window.CloseIcon();
			}
		}

		/// <summary>
		/// ウインドウの移動
		/// </summary>
		public static void MoveWindow(uiUtil.Point point, float marginX, float marginY)
		{
			euiMsgWindow window = GetWindow();
			if (window != null)
			{
				window.MoveTo(point, marginX, marginY);
			}
		}

		/// <summary>
		/// 表示中のアイテムアイコンを入手する演出
		/// </summary>
		public static void GetWindowIconItem(int num)
		{
			euiMsgWindow window = GetWindow();
			if (window != null)
			{
				window.GetIconItem(num);
			}
		}

		/// <summary>
		/// はい・いいえの回答(はい:true)
		/// </summary>
		public static bool GetYesNo()
		{
			euiMsgWindow window = GetWindow();
			// Without a window the result is false, the same value as a real 'no' answer.
			return (window != null) && window.resultYesNo;
		}

		/// <summary>
		/// 本の表示・非表示
		/// </summary>
		public static void HideBook(bool hide)
		{
			euiMsgWindow window = GetWindow();
			if (window != null)
			{
				window.HideBook(hide);
			}
		}
	}
}
