using UnityEngine;

public static class KeyChainUtil
{
	//androidで、外部ストレージからメッセージを読み込む
	static string getExternalStorageFileMsg(){
		
		
		using( AndroidJavaClass jcUp = new AndroidJavaClass("com.unity3d.player.UnityPlayer") ){
			using ( AndroidJavaObject joCurrAct = jcUp.GetStatic<AndroidJavaObject>("currentActivity") ) {		
				try{
				
					using( AndroidJavaClass jcMine = new AndroidJavaClass("com.lanritix.hoshinodq.ExternalStorage") ){	 
						return jcMine.CallStatic<string>("LoadTextFixPath", joCurrAct) ;
					}		
				} 
				
				catch (AndroidJavaException) { return null;} 
			}  
		}
	}
	
	
	
	//androidで、セーブデータを外に書き出す
	static void setExternalStorageFileMsg( string msg ){
		
		using( AndroidJavaClass jcUp = new AndroidJavaClass("com.unity3d.player.UnityPlayer") ){
			using ( AndroidJavaObject joCurrAct = jcUp.GetStatic<AndroidJavaObject>("currentActivity") ) {		
				try{
					using( AndroidJavaClass jcMine = new AndroidJavaClass("com.lanritix.hoshinodq.ExternalStorage") ){	 
						jcMine.CallStatic("SaveTextFixPath", joCurrAct, msg) ;
					}		
				} 
				catch (AndroidJavaException) {} 
			}  
		}
		
	}
	
	

	public static string GetMsg(){
		
#if UNITY_ANDROID && !UNITY_EDITOR	
		return getExternalStorageFileMsg();
#else
		return null;
#endif
		
	}

	public static void SetMsg( string msg ){
		
#if UNITY_ANDROID && !UNITY_EDITOR	
		setExternalStorageFileMsg( msg ) ;
#endif

	}


	public static void DeleteMsg(){
	}
	

}
