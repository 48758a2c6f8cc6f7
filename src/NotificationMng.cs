/*
 * Schedules device-local notifications around app suspension and manages the push device token.
 * initialize loads the message texts, assigns numeric IDs to tags and cancels anything already
 * sent. After that, each suspend sends notifications for the enabled user flags plus entries
 * queued through QueueingLocalNotification, and each resume cancels them and drops queued entries
 * whose time has passed. Every notification goes through SetLocalNotification, which keeps one
 * ELANNotification per tag so a tag reuses its instance and ID. RequestGetDeviceToken runs
 * initialize, then a coroutine that asks ECPNManager for a token and stores it in session data
 * when it differs from the saved one.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// 【ローカル通知】
/// ローカル通知は、アプリケーションが保持している情報に基づいて通知を表示する機能です。「今から5分後に通知」「1時間後に通知」...等に使用できます。
/// 【指定時刻起動通知】
/// 指定時刻起動通知は、指定した時刻にアプリケーションに通知を表示する機能です。「夕方の18時に通知」「深夜の1時に通知」...等に使用できます。
/// でまぁ、ローカル通知いいかなと。
/// </summary>

// 通知を管理する
//
// シーン間で値を共有しやすいようにシングルトンにしてみました(不具合の元..かも)
public class NotificationMng : SingletonMonoBehaviour<NotificationMng>{
    /// <summary>
    /// Queued notification held until suspend. invokeTime is an absolute time so the delay can be
    /// recomputed at the moment the app actually goes to the background.
    /// </summary>
    private struct LocalNotificationDataStruct
    {
        public string title;
        public string text;
        public DateTime invokeTime;
    }

    // トークンをサーバで管理していない(クライアントローカルで保持する)
    // ためにこの処理をコケて送ることはないけど念のため
    public string currentDeviceToken = string.Empty;

    // デバイストークンが変わったかどうか
    public bool isDeviceTokenChanged = false;

    // 外部からモジュールとのやり取りをconnectするためのcallback関数
    private Action requestCallback = null;


	/// <summary>
	/// Cleared in Start and set to true by RegisterDeviceToken right after the token request is
	/// issued, without waiting for its result.
	/// </summary>
	public bool isGooglePlayServiseAvailable = false;

    //----------------------------------------------------------------------------------------------

    // ローカル通知のデフォルトのタイトル（これをシーン開始した時に開いてもらう）
    private string CommonNotificationTitle = string.Empty;
    private string staminaMaxMsg = string.Empty;
    private string kirakiraMaxMsg = string.Empty;

    // 後から使用できるようにセットする通知データを保持する
    private Dictionary<string, LocalNotificationDataStruct> dataDict = new Dictionary<string, LocalNotificationDataStruct>();

    // 管理するイベント毎の通知の内部Instance群
    private Dictionary<string, ELANNotification> elanInstanceDict = new Dictionary<string, ELANNotification>();
    
    // tag名を数値IDで管理する
    // 毎回数値変換するのもバカっぽいので、一旦ここで取得する方式に
    private Dictionary<string, int> tagNameDict = null;
    /// <summary>
    /// Gives each new tag the next ID, starting at 100 in registration order: after initialize,
    /// "Stamina" is 100, "kirakira" 101, and plant keys follow from 102. A tag already present
    /// keeps its ID, and the map is created on first use.
    /// </summary>
    private void redistTagName(string tagName){
        if(tagNameDict == null){
            tagNameDict = new Dictionary<string, int>();
        }
        if(!tagNameDict.ContainsKey(tagName)){
            int tagId = tagNameDict.Count + 100;   // IDは100から順に割り当てる
            tagNameDict.Add(tagName, tagId);
        }
    }
    private int getTagToID(string tag){
        int tagId = 0;
        // A tag that was never registered is registered here, so it gets its own ID.
        redistTagName(tag);
        // TryGetValue cannot miss here, since the tag was registered on the previous line.
        tagNameDict.TryGetValue(tag, out tagId);
        return tagId;
    }

    #region  //unityReDefine
    //---------------------------------------------------------------------
    //	Start
    //---------------------------------------------------------------------
    void Start()
    {
		isGooglePlayServiseAvailable = false;
    }
    
    #endregion

    /// <summary>
	/// Initializes this instance.
	/// 通知メッセージとタグIDを準備し、
    /// セット済みの通知を全て解除します。
	/// </summary>
    public void initialize()
    {
        // The message manager must be ready before this runs. The common title also acts as the
        // "initialized" marker checked in OnApplicationPause.
        CommonNotificationTitle = SingletonMonoBehaviour<msgMng>.instance.GetMsg("SYS_APPLICATION_TITLE");
        staminaMaxMsg           = SingletonMonoBehaviour<msgMng>.instance.GetMsg("SYS_PUSHNOTICE_STAMINA_MAX");
        kirakiraMaxMsg          = SingletonMonoBehaviour<msgMng>.instance.GetMsg("SYS_PUSHNOTICE_KIRAKIRA_MAX");

        // 固定通知用のＩＤを設定しておく
        redistTagName("Stamina");
        redistTagName("kirakira");
        // 植物は成長しきった時間がわかるので、そこにローカル通知をセット
        if(dbPlant.instance.IsValid()){
            // Plant keys get IDs here only when the plant database is ready. Otherwise they are
            // numbered on first use in getTagToID, in whatever order they arrive.
            foreach(var pair in dbPlant.instance.GetCache()){
                redistTagName(pair.Key);
            }
        }

        // ローカル通知を解除(全通知を一旦解除)
        CalncelLocalNotifyAll();
    }

    // アプリが起動している状態と停止しかない
    /// <summary>
    /// Raises the application pause event.
    /// </summary>
    void OnApplicationPause(bool suspend)
    {
        // Does nothing until initialize has stored a non-empty title, so earlier pauses schedule
        // and cancel nothing.
        if(string.IsNullOrEmpty(CommonNotificationTitle))return;

        if (suspend == true)
        {
            // Flag-driven notifications go out first and queued ones after. Both use the per-tag
            // instances, so a queued entry with the same tag as one of these is the one sent last.
            innerSetEarthLocalNotification();
            // アプリが閉じられるのに合わせて通知をセットする
            setQueuedLocalNotification();
        }
        else
        {
            // アプリが開くのに合わせて通知を解除する
            CalncelLocalNotifyAll();
            // 起動した時に過ぎた分を空にする
            clearEarthLocalNotification();
        }
        return;
    }
    /// <summary>
    /// いろんな設定が入ったらここに書いていこうかと。
    /// </summary>
    private void innerSetEarthLocalNotification()
    {
        // スタミナ
        if (dbUser.instance.userFlags.Get(eFLAGID.CONFIG_PUSH_STAMINA))
        {
			// Only a positive remaining time is scheduled; zero or less means nothing to wait for.
			long staminaSec = Scene.instance.StaminaMaxTotalSeconds();
			if (staminaSec > 0)
			{
				SetLocalNotification(
				      CommonNotificationTitle, staminaMaxMsg, staminaSec, "Stamina");
			}
        }

        // 育成情報
        if (dbUser.instance.userFlags.Get(eFLAGID.CONFIG_PUSH_PRODUCT))
        {
            List<dbPlantUser.NotificationProduceInfo> info = dbPlantUser.instance.CreateNotificationProduceInfoList();
            if (info != null)
            {
                foreach (var notificationInfo in info)
                {
                    // Converts the plant's absolute Unix time into whole seconds from now,
                    // dropping the fraction. Each plant uses its plantId as tag, so each plant has
                    // its own notification slot.
                    TimeSpan span = EarthUtil.FromUnixTime(notificationInfo.time) - EarthUtil.NowDateTime();
                    long deltaSec = (long)span.TotalSeconds;

                    SetLocalNotification(CommonNotificationTitle,
						notificationInfo.msg, deltaSec, notificationInfo.plantId);
                }
            }
        }

        // キラキラ
        if (dbUser.instance.userFlags.Get(eFLAGID.CONFIG_PUSH_KIRAKIRA))
        {
			long kirakiraSec = Scene.instance.KirakiraMaxTotalSeconds();
			if (kirakiraSec > 0)
			{
				SetLocalNotification(
				      CommonNotificationTitle, kirakiraMaxMsg, kirakiraSec, "kirakira");
			}
        }
    }

    //---------------------------------------------------------------------
    //  通知のデバイストークンを取得する(これがいっちゃん大事)
    //---------------------------------------------------------------------
    public void RequestGetDeviceToken(Action callback = null)
	{
       // The callback is stored before initialize so the token delegate in the coroutine can
       // invoke it later.
       requestCallback = callback;
       initialize();
       
       StartCoroutine(RegisterDeviceToken());
	}
	
    //---------------------------------------------------------------------
    //  デバイストークン登録
    //---------------------------------------------------------------------
    public IEnumerator RegisterDeviceToken()
    {
        // Reset so the flag reports only a change found by this request.
        isDeviceTokenChanged = false;

		// クリア前にセットしておく
        currentDeviceToken = SessionMng.instance.persistentData.deviceToken;
        
		// A missing stored token is turned into an empty string so the comparison in the delegate
		// has a value to compare against.
		if (currentDeviceToken == null)
        {
            currentDeviceToken = "";
        }
        // Waits one frame before contacting the token module.
        yield return 0;

        checkECPNInstance();
        ecpnInstance.RequestDeviceToken(
		    delegate(string devToken) {
                // A token is accepted only when it is non-empty and differs from the stored one,
                // and it is then saved to session data. The request callback runs on every
                // delegate invocation, whether the token changed or not.
                if (!string.IsNullOrEmpty(devToken) && !devToken.Equals(currentDeviceToken))
                {
                    currentDeviceToken = devToken;
                    // デバイスが変更するまでは使われていたら変更になります。
                    // そういう意味では新規ですが
                    isDeviceTokenChanged = true;
            	    SessionMng.instance.persistentData.deviceToken = devToken;
                }
                if(requestCallback != null){
                   // ここで通知つかってね。というのを返す
                   requestCallback();
                }    
            }
        );
        //-----------------------------------------------------
        // Google Play Service .
        //-----------------------------------------------------
        isGooglePlayServiseAvailable = true;
    }
    //---------------------------------------------------------------------
    //  通知のデバイストークンを解除する
    //---------------------------------------------------------------------
    public void UnregisterDeviceToken()
    {
        checkECPNInstance();
        // The stored token is cleared only inside the completion delegate, whatever string it
        // receives.
        ecpnInstance.RequestUnregisterDevice(delegate( string retStr ) {
		    SessionMng.instance.persistentData.deviceToken = string.Empty;
        });
    }

    // 後にストックしてある通知をセットする
    private void setQueuedLocalNotification()
    {
        // 二重で通知を行わないようにローカル管理しているものを優先する

        foreach (var pair in dataDict)
        {
            var data = pair.Value;

            DateTime nowTime = data.invokeTime;

            // Remaining time is measured now, at suspend. Entries due within five seconds, or
            // already past, are skipped but stay in the dictionary until a resume removes past
            // ones. Example: an entry for 18:00 suspended at 17:59:00 is sent with a 60-second
            // delay.
            var span = nowTime - EarthUtil.NowDateTime();
            // 残り時間がマイナスだのに０秒は意味ないだろ
            if (span.TotalSeconds > 5)
            {
                // Convert.ToInt64 rounds the seconds to the nearest whole number.
                SetLocalNotification(data.title, data.text, Convert.ToInt64(span.TotalSeconds), pair.Key);
            }
        }
    }
    

    private ECPNManager ecpnInstance;

    //--------------------------------------------
    bool checkECPNInstance()
    {
        // Looks up ECPNManager on this GameObject once and caches it; the result reports whether
        // one was found.
        if (ecpnInstance == null)
        {
            ecpnInstance = this.gameObject.GetComponent<ECPNManager>();
        }
        return (ecpnInstance == null ? false : true);
    }


    //---------------------------------------------------------------------
    // 時刻を過ぎたストック済み通知の削除
    //---------------------------------------------------------------------
    private void clearEarthLocalNotification() {
        // Keys are copied first because removing from a Dictionary while enumerating it throws.
        string[] keys = new string[dataDict.Count];
        dataDict.Keys.CopyTo(keys, 0);
        foreach(string key in keys)
        {
            DateTime nowTime = dataDict[key].invokeTime;
            var span = nowTime - EarthUtil.NowDateTime();
            // Only entries whose time has already passed are dropped; future ones stay queued for
            // the next suspend.
            if(span.TotalSeconds < 0)
            {
                dataDict.Remove(key);
            }
        }
    }

    //---------------------------------------------------------------------
    // ローカル通知（プッシュ通知）のセット
    //---------------------------------------------------------------------
    private void SetLocalNotification(string title, string text, long secAfter, string tagName = "")
    {
        ELANNotification localInstance;
        // One ELANNotification per tag is kept and reused, so resending a tag updates the same
        // instance and CalncelLocalNotifyAll can cancel it. The default empty tag also gets its
        // own instance and ID.
        if (!elanInstanceDict.TryGetValue(tagName, out localInstance))
        {
            localInstance = new ELANNotification();
            elanInstanceDict.Add(tagName, localInstance);
        }

        // 同じインスタンスを使えば通知の個別キャンセルが可能になるみたいなので。
        localInstance.title = title;  // 通知バーのタイトル
        localInstance.ID = getTagToID(tagName); // tagごとのIDで管理
        localInstance.message = text;       // 通知内容
        // The delay is narrowed from long to int seconds.
        localInstance.delay = (int)secAfter;// secAfter秒後に通知
        localInstance.fullClassName = "com.unity3d.player.UnityPlayerNativeActivity";
        localInstance.send();
    }
    /// <summary>
    /// Same as above with the common title.
    /// </summary>
    private void SetLocalNotification(string text, long secAfter, string tagName = "")
    {
        SetLocalNotification(CommonNotificationTitle, text, secAfter, tagName);
    }
    public void QueueingLocalNotification(string tagName, string title, string text, long secAfter)
    {
        // Stores an absolute time so the delay is recomputed at suspend. Queuing 600 seconds at
        // 12:00 and suspending at 12:04 sends the notification with 360 seconds left.
        DateTime invTime = EarthUtil.NowDateTime().AddSeconds(secAfter);
        LocalNotificationDataStruct qstruct = new LocalNotificationDataStruct();
        qstruct.title = title;
        qstruct.text  = text;
        qstruct.invokeTime = invTime;

        // Queuing a tag that is already queued replaces its entry.
        if (dataDict.ContainsKey(tagName))
        {
            dataDict[tagName] = qstruct;
        }
        else
        {
            dataDict.Add(tagName, qstruct);
        }
    }
    public void QueueingLocalNotification(string tagName, string text, long secAfter)
    {
        // The common title is read at queue time, so an entry queued before initialize has an
        // empty title.
        QueueingLocalNotification(tagName, CommonNotificationTitle, text, secAfter);
    }
    public void QueueingLocalNotificationAt(string tagName, string title, string text, int hour, int minuit)
    {
        // Converts a clock time into seconds until its next occurrence, then queues it like a
        // relative delay.
        long delaySec = CalcAbsoluteDelaySecond(hour, minuit);
        QueueingLocalNotification(tagName, title, text, delaySec);
    }
    public void QueueingLocalNotificationAt(string tagName, string text, int hour, int minuit)
    {
        long delaySec = CalcAbsoluteDelaySecond(hour, minuit);
        QueueingLocalNotification(tagName, CommonNotificationTitle, text, delaySec);
    }

    //---------------------------------------------------------------------
    // ローカル通知のキャンセル（全通知が止まる)
    //---------------------------------------------------------------------
    public void CalncelLocalNotifyAll()
    {
        // Cancels each instance created by SetLocalNotification in this session; queued entries in
        // dataDict are left alone.
        foreach (var pair in elanInstanceDict)
        {
            pair.Value.cancel();
        }
    }


    // --------------------------------------------------------------------
    // 指定した時間（時、分）が現在の時間との経過時間を秒で返します
    // absHour   指定時刻の時間です。必ず0以上にしてください
    // absMinuit 指定時刻の分です。必ず0以上にしてください
    // --------------------------------------------------------------------
    public long CalcAbsoluteDelaySecond(int absHour, int absMinuit)
    {
        // A negative hour or minute yields 0. An hour above 23 or a minute above 59 makes the
        // DateTime constructor below throw.
        if (absHour < 0 || absMinuit < 0)
        {
            return 0;
        }

        // いまの時間を取得
        DateTime nowDate = EarthUtil.NowDateTime();
        // 指定時刻を生成
        DateTime notfyDate = new DateTime(nowDate.Year, nowDate.Month, nowDate.Day, absHour, absMinuit, 0);
        // A time at or before now moves to tomorrow. Example: at 20:30:15, a target of 18:00
        // becomes tomorrow 18:00, a gap of 21:29:45, giving 21*3600 + 29*60 + 45 = 77385 seconds.
        if (notfyDate <= nowDate)
        {
            notfyDate = notfyDate.AddDays(1);
        }

        // 差分を取得して
        TimeSpan deltaDate = notfyDate - nowDate;
        // 秒数に変換
        long totalSec = deltaDate.Hours * 60L * 60L + deltaDate.Minutes * 60L + deltaDate.Seconds;

        return totalSec;
    }

    // --------------------------------------------------------------------
    // 指定時間分の秒数を返します。０以下は０
    // relHour 指定した時間分を秒数にして返します。マイナスは処理しないので必ず0以上を指定
    // relMinuit 指定した分を秒数にして返します。マイナスは処理しないので必ず0以上を指定
    // --------------------------------------------------------------------
    public long CalcRelativeDelaySecond(int relHour, int relMinuit)
    {
        // Negative parts are clamped to zero rather than rejected; 1 hour 30 minutes gives 3600 +
        // 1800 = 5400 seconds.
        if (relHour < 0)
        {
            relHour = 0;
        }
        if (relMinuit < 0)
        {
            relMinuit = 0;
        }

        // The long literals make the multiplication run in long, so large hour values do not
        // overflow int.
        long totalSec = relHour * 60L * 60L + relMinuit * 60L;

        return totalSec;
    }

}
