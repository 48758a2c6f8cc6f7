using System;
using UnityEngine;

namespace Earth.PartyUI
{
	/// <summary>
	/// 友情ポイント獲得演出
	/// </summary>
	public static class FriendPointGetPopup
	{
		/// <summary>
		/// 開く
		/// </summary>
		/// <param name="data"> 具体的な数字 </param>
		/// <param name="onCloseUIAction"> 閉じた後に呼ばれるコールバック </param>
		public static void Open(euiFriendPointGetPopup.PointData data, Action onCloseUIAction)
		{
			// The scene is added only when missing; data and callback are set before StartScene so
			// SceneMain sees them.
			var scene			= SingletonMonoBehaviour<nguiMng>.
				instance.			AddMissingScene<euiFriendPointGetPopup>(-1);
			scene.data			= data;
			scene.OnCloseUIAction = onCloseUIAction;
			scene.StartScene();
		}

		/// <summary>
		/// 閉じる
		/// </summary>
		public static void Close()
		{
			var scene				= nguiMng.instance.
				GetScene<euiFriendPointGetPopup>();
			if (scene == null)		return;
			// Cleared first so closing from code does not run the caller's callback.
			scene.OnCloseUIAction	= null;
			scene.EndScene();
		}
	}
}
