/*
 * Gives static access to the BasePreLoad scene only while SystemUtil.CanUseCacheOnMemory is true;
 * otherwise PreLoad and GetPreLoad return null and PreUnload does nothing.
 */
namespace Earth.BaseUI
{
	using UnityEngine;

	public static class Resource
	{
		public static BasePreLoad PreLoad()
		{
			if(SystemUtil.CanUseCacheOnMemory() == true){
				// ロードシーンの確保
				return SingletonMonoBehaviour<nguiMng>.instance.StartMissingScene<BasePreLoad>();				
			}
			return null;
		}

		public static void PreUnload()
		{
			if(SystemUtil.CanUseCacheOnMemory() == true){
				BasePreLoad baseMenu = SingletonMonoBehaviour<nguiMng>.instance.GetScene<BasePreLoad>();
				// Nothing is ended when the preload scene is absent.
				if(baseMenu != null){
					baseMenu.EndScene();
				}
			}
		}

		//-------------- 通信リクエストデータの取得 -------------

		// ロードシーンの取得
		public static BasePreLoad GetPreLoad()
		{
			if(SystemUtil.CanUseCacheOnMemory() == true){
				return SingletonMonoBehaviour<nguiMng>.instance.GetScene<BasePreLoad>();
			}
			return null;
		}
	}
}
