/*
 * Lets social UI scripts show a text message by adding or reusing the euiFriendPopup scene,
 * setting it to MSG mode and showing it.
 */
using Earth.FriendUI;

namespace Earth.FriendUI
{
	/// <summary>
	/// ソーシャルUIのスクリプトから気軽に使えるように
	/// シーンクラスへのインターフェイスとなるクラスを定義しておく
	/// </summary>
	public static class MsgBox
	{
		public static void Disp(string msg)
		{
			var scene = SingletonMonoBehaviour<nguiMng>.instance.AddMissingScene<euiFriendPopup>();
			if (scene != null)
			{
				scene.PopupType = (int)euiFriendPopup.eType.MSG;
				scene.TextInfo = msg;
				scene.StartScene();
				scene.Disp();
			}
		}
	}
}
