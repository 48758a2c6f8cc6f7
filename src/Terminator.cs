/*
 * Runs a watchdog thread that ends the app when the main thread stops calling FixedUpdate for too
 * long. The thread sets stop, sleeps for hangupTime seconds, and leaves its loop if nothing
 * cleared stop in the meantime; FixedUpdate, focus and pause events clear it through ContinueApp.
 */
using System;
using UnityEngine;

/// <summary>別スレッドで待ち受けて強制終了命令を下す（時間推移で最大一周遅く終了時間を伸ばす想定）</summary>
public class Terminator : MonoBehaviour
{
  public bool enable = true; 
	private volatile bool isFocused = true;   // 注意: このスレッドは共有メモリを持つ事になる

	[NonSerialized]
	public volatile int hangupTime;  // この秒数を超えたらハングアップ と見なします

	private System.Threading.Thread m_Thread = null;
	private volatile bool stop ;
	private volatile bool finish;

	private volatile bool isPaused;

	private void ResetParameter()
	{
		// With 90 seconds, a hang is declared between 90 and 180 seconds after the last
		// FixedUpdate, because the thread checks only at the end of each sleep.
		hangupTime = 90;
		
		this.stop = false;
		this.finish = false;
	}

	private void Awake()
	{
		this.ResetParameter();

		// 別途スレッド開始
		this.m_Thread = new System.Threading.Thread(ThreadWork);
		this.m_Thread.Start();
	}
	private void OnDestroy()
	{
		if (this.m_Thread != null) this.m_Thread = null;

		this.stop = true;
		// finish stops ContinueApp from clearing stop and blocks the report, so the thread leaves
		// quietly after its current sleep.
		this.finish = true;
	}

	private void FixedUpdate()
	{
		this.ContinueApp();
	}

	private void OnApplicationFocus(bool focused)
	{
		this.isFocused = focused;
		this.ContinueApp ();
	}

	private void OnApplicationPause( bool paused)
	{
		this.isPaused = paused;
		this.ContinueApp ();
	}

	private bool IsSuspend()
	{
		return this.isPaused || !this.isFocused;
  }

	/// <summary>停止中でなければ、継続する事を通達する</summary>
	private void ContinueApp()
	{
		if (!this.finish)
			this.stop = false;
	}


	void MyOnHangUp()
	{
		try
		{
			SystemUtil.OutputReport(SystemUtil.ReportType.Crash, "hangup has been detected.", "hTime="+hangupTime );
		}
		catch( Exception e)
		{
			Debug.Log("Exception MyOnHangUp() : " + e);
		}
		// Runs on the watchdog thread: after the crash report, it calls a static Terminate method
		// on an app-specific Java class through the Unity player's current activity; a Java
		// exception from that call is ignored.
		using(AndroidJavaClass cls_UnityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
		using(AndroidJavaObject obj_Activity = cls_UnityPlayer.GetStatic<AndroidJavaObject>("currentActivity")) 
		{
			try
			{
				using( AndroidJavaClass Finalizer = new AndroidJavaClass("com.lanritix.hoshinodq.Terminator") )
				{
					Finalizer.CallStatic( "Terminate" );
				}
			}
			catch( AndroidJavaException )
			{
			}
		}
	}

	private void ThreadWork()
	{
		// While the app is paused or unfocused the thread never sets stop, so suspension cannot
		// trip the watchdog.
		while (!this.stop)
		{

			// 中断ステータスなら停止させない
			if(!this.IsSuspend())
				this.stop = true;

			System.Threading.Thread.Sleep((int)this.hangupTime * 1000);	 // 何秒間待つか
		}

		// 強制終了
		if (!this.finish && this.enable) //Applicationからの終了確認でなく、
			this.MyOnHangUp();
	}

}
