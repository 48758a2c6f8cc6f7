/*
 * Launches another Android app from the current Unity activity when it appears among the device's
 * launcher activities, and otherwise opens a store URL. IsAppInstalled asks the PackageManager for
 * every activity answering a MAIN intent in the launcher category, reads each entry's package name
 * through GetAppPackageName and compares it with the given id. Each JNI method attaches the
 * current thread and wraps its Java calls in a local reference frame that its finally block pops,
 * so the frame is released on return and on exception alike. Exceptions are swallowed: a failed
 * launch does nothing and a failed query reports false.
 */
using UnityEngine;

// android固有の処理
public static class AndroidUtil {
	// アプリを起動する
	// 無ければdlする(PlayServices)
	public static void RunApp( string bundleId,  string activityName, string storeUrl ){
		
		// Only packages with a launcher activity count as installed here, so an installed package
		// without one falls through to the store URL.
		if( IsAppInstalled( bundleId ) ){
		

			AndroidJNI.AttachCurrentThread();
			AndroidJNI.PushLocalFrame(0); // ⇒解放しない
			try{
				using( AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer") )
				using( AndroidJavaObject jo = jc.GetStatic<AndroidJavaObject>("currentActivity") )
				using( AndroidJavaObject intent = new AndroidJavaObject("android.content.Intent",
					"android.intent.action.MAIN", null) )
				{
					// setClassName makes the intent explicit, so the activity named by
					// activityName inside package bundleId is started rather than any MAIN
					// handler.
					intent.Call<AndroidJavaObject>("setClassName", bundleId, activityName);
					jo.Call("startActivity", intent);
				}
			 } catch { 
			} finally {
				AndroidJNI.PopLocalFrame(System.IntPtr.Zero); // ⇒解放
			}	
		} else {
			Application.OpenURL( storeUrl );
		}	
	}
		
	
	// アプリがインストールされているか
	public static bool IsAppInstalled( string bundleId ) {

		AndroidJNI.AttachCurrentThread();
		AndroidJNI.PushLocalFrame(0); // ⇒解放しない

		try{
			using( AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer") )
			using( AndroidJavaObject jo = jc.GetStatic<AndroidJavaObject>("currentActivity") )
			using( AndroidJavaObject pm = jo.Call<AndroidJavaObject>("getPackageManager") )
			using( AndroidJavaObject intent = new AndroidJavaObject("android.content.Intent", 
				"android.intent.action.MAIN", null) )
			{
				// Adding CATEGORY_LAUNCHER, read from the Intent class's static field, narrows the
				// query to activities the launcher shows.
				string category_launcher = intent.GetStatic<string>("CATEGORY_LAUNCHER");
				intent.Call<AndroidJavaObject>("addCategory", category_launcher);
				
				
				using( AndroidJavaObject activities = pm.Call<AndroidJavaObject>("queryIntentActivities", intent, 0) )
				{
					int activitiesCount = activities.Call<int>("size");
					for(int i = 0 ; i < activitiesCount ; i ++ )
					{
						string packageName = GetAppPackageName( activities, i );
						if (packageName.Equals( bundleId ))
						{
							// Returning from inside the try still runs the finally block, so the
							// local frame is popped on a match too.
							return true;
						}
					}
				}
			}
			
		}
		catch{
		}
		finally {
			AndroidJNI.PopLocalFrame(System.IntPtr.Zero); // ⇒解放
		}
		return false;
	}
	
	
	
	private static string GetAppProcessName( AndroidJavaObject objAppList, int i ){
		AndroidJNI.AttachCurrentThread();
		AndroidJNI.PushLocalFrame(0); // ⇒解放しない
		try{
			using( AndroidJavaObject raInfo = objAppList.Call<AndroidJavaObject>("get",i) )
			{
				return raInfo.Get<string>("processName");
			}
			
		} catch { 
		} finally {
			AndroidJNI.PopLocalFrame(System.IntPtr.Zero); // ⇒解放
		}
		return null;
	}

	/// <summary>
	/// Reads packageName from the i-th entry's activityInfo and returns null if any JNI call
	/// throws; the entry's references live in this method's own local frame.
	/// </summary>
	private static string GetAppPackageName( AndroidJavaObject objAppList, int i ){
		AndroidJNI.AttachCurrentThread();
		AndroidJNI.PushLocalFrame(0); // ⇒解放しない
		try{

			using( AndroidJavaObject raInfo = objAppList.Call<AndroidJavaObject>("get",i) )
			using( AndroidJavaObject acInfo = raInfo.Get<AndroidJavaObject>("activityInfo") )
			{
				return acInfo.Get<string>("packageName");
			}
			
		} catch { 
		} finally {
			AndroidJNI.PopLocalFrame(System.IntPtr.Zero); // ⇒解放
		}
		return null;
	}
	
	private static string GetAppActivityName( AndroidJavaObject objAppList, int i ){
		AndroidJNI.AttachCurrentThread();
		AndroidJNI.PushLocalFrame(0); // ⇒解放しない
		try{
		
			using( AndroidJavaObject raInfo = objAppList.Call<AndroidJavaObject>("get",i) )
			using( AndroidJavaObject acInfo = raInfo.Get<AndroidJavaObject>("activityInfo") )
			{
				return acInfo.Get<string>("name");
			}
			
		} catch { 
		} finally {
			AndroidJNI.PopLocalFrame(System.IntPtr.Zero); // ⇒解放
		}
		return null;
	}

}
