/*
 * Opens the terms-of-use scene through the nguiMng singleton and reports how it closed. Open hands
 * the close callback to the scene, and that callback receives an int that the two helpers compare
 * against euiTitlePolicy.CloseAgree and euiTitlePolicy.CloseDontAgree.
 */
using UnityEngine;

namespace Earth.TitleUI {
	/// <summary>
	/// 規約表示シーン
	/// </summary>
	public static class Policy {
		/// <summary>
		/// 表示
		/// </summary>
		public static euiTitlePolicy Open(System.Action<int> onCloseAction) {
			// 【依存注意】euiTitlePolicyはeuiScene継承の為、nguiMngを経由して表示
			euiTitlePolicy scene = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiTitlePolicy>();
			// If a policy scene already exists, it is returned unchanged and onCloseAction is not
			// attached to it, so only the call that creates the scene gets notified on close.
			if(scene == null) {
				scene = SingletonMonoBehaviour<nguiMng>.instance.AddScene<euiTitlePolicy>();
				// 終了時のコールバック
				scene.OnCloseUIAction = onCloseAction;
				scene.StartScene();
			}

			return scene;
		}

		/// <summary>
		/// クローズアクションで「了承」だったかの判定
		/// </summary>
		public static bool CloseActionIsAgree(int actionInt) {
			return actionInt == euiTitlePolicy.CloseAgree;
		}

		/// <summary>
		/// クローズアクションで「キャンセル」だったかの判定
		/// </summary>
		public static bool CloseActionIsDontAgree(int actionInt) {
			return actionInt == euiTitlePolicy.CloseDontAgree;
		}
	}
}
