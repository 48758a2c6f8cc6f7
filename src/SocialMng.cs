/*
 * Runs Google Play Games sign-in and achievements as a singleton component. Start resets state and
 * starts a coroutine that waits for the achievement, achievement-user and user data stores and for
 * Play services. It then signs in automatically only when the saved CONFIG_GOOGLEPLAY flag is on.
 * A successful sign-in loads achievements into a dictionary keyed by id, and IsReady blocks
 * progress reports until initialization, sign-in and that first load have all happened. Each
 * asynchronous operation keeps a single pending callback that fires once and is then cleared,
 * while failed sign-ins and UI results write the flag back and save it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SocialPlatforms;
using GooglePlayGames;
using GooglePlayGames.BasicApi;

public class SocialMng : SingletonMonoBehaviour<SocialMng> {
	public delegate void cbSignInResult( bool success );
	public delegate void cbLoadAchievement();
	public delegate void cbReportResult( bool success );
	
	const int NONE 			= 0;
	const int DISCONNECTED 	= 1;
	const int CONNECTED 	= 2;
	
	bool isSignIn			= false;
	bool isInitilized		= false;
	
	cbSignInResult 		m_cbSignInResult = null;
	public cbLoadAchievement   m_cbLoadAchievement = null;
	cbReportResult 		m_cbReportResult = null;
	
	// Achievementの情報を格納
	Dictionary< string, IAchievement > m_Achievements = null;
	
	// ログインしているかどうか
	public bool IsSignIn() { return isSignIn; }
	
	// 1回目のAchievementの読み込みが済んだかどうか
	public bool IsFirstLoadedAchievement() 	{ return m_Achievements != null; }
	
	/// <summary>
	/// True only after Initialize, a successful sign-in and at least one finished achievement load;
	/// an empty load result still counts, because it creates the dictionary.
	/// </summary>
	public bool IsReady() { return isInitilized && IsSignIn() && IsFirstLoadedAchievement();  }
	
	// Use this for initialization
	void Start () {
		Initialize();
	}
	
	void Initialize() {
		m_cbSignInResult	= null;
		m_cbLoadAchievement = null;
		m_cbReportResult	= null;
		
		m_Achievements	= null;
		
		isSignIn		= false;
		
		isInitilized	= true;
		
		//実績ユーザのデータが取得できたらサインイン処理を開始
		StartCoroutine(StartSignIn());
	}
	//一度設定したらなんどもやらない（端末の容量を使うので）
	IEnumerator StartSignIn()
	{
		//必要なデータが揃うまで待つ
		while( !dbAchievement.instance.IsValid() || !dbAchievementUser.instance.IsValid() || !dbUser.instance.IsValid() )
		{
			yield return new WaitForEndOfFrame();
		}
		
		//Google Servisが使えるまで待つ
		while( NotificationMng.instance.isGooglePlayServiseAvailable == false )
		{
			yield return new WaitForEndOfFrame();
		}
		
		// Auto sign-in runs only when the saved flag is on; a failed attempt turns the flag off
		// and saves it, so later starts skip sign-in until something sets the flag again.
		if ( IsConnected() ) {
			m_cbLoadAchievement = delegate(){
			};
			
			SignIn( delegate( bool success ) {
				
				
				if ( !success ) {
					dbUser.instance.userFlags.Set( eFLAGID.CONFIG_GOOGLEPLAY, false );
					dbUser.instance.SaveGeneralText();
				}
			} );
		}
	}
	//サインインしてたらgpsしていたとの判定
	public bool IsConnected() { return dbUser.instance.userFlags.Get( eFLAGID.CONFIG_GOOGLEPLAY ); }
	
	
	// サインインを行うファンクション
	public void SignIn( cbSignInResult cb ) {
		// The callback is stored before the availability check, so the failure path reports false
		// through the same slot. A later SignIn replaces any callback that is still pending.
		m_cbSignInResult = cb;
		
		if ( NotificationMng.instance.isGooglePlayServiseAvailable == false )
		{
			m_cbSignInResult(false);
			return;
		}
		// Activate makes PlayGamesPlatform the Social.Active platform, which SignOut,
		// ReportProgress and ShowAchievements cast to, so it must run before any of them.
		PlayGamesPlatform.Activate();
		Social.localUser.Authenticate(ProcessSignIn);
	}
	
	// サインイン時のコールバック
	void ProcessSignIn(bool success) {
		
		// isSignIn is set before the callback runs, so the retry inside ShowAchievements sees the
		// signed-in state and opens the UI instead of signing in again.
		isSignIn = success;
		
		if ( m_cbSignInResult != null ) {
			m_cbSignInResult( success );
			m_cbSignInResult = null;
		}
		
		if ( success ) {
			LoadAchievements( m_cbLoadAchievement );
			
			//ユーザーのもってるアチーブメントでないといけないらしい
			dbAchievementUser.instance.StartSyncSorcialAchievement();
		}
	}
	
	// サインアウト
	public void SignOut() {
		
		if ( NotificationMng.instance.isGooglePlayServiseAvailable == false )
		{
			return;
		}
		
		(Social.Active as PlayGamesPlatform).SignOut();
		isSignIn = false;
	}
	
	// 実績を更新
	public void ReportProgress(string achievementId, double progress, cbReportResult cb) {
		// When not ready, the method returns without ever calling cb.
		if ( !IsReady() ) {
			return;
		}
		
		// Single slot: a second report sent before the first result arrives replaces cb, and only
		// the newer callback is called.
		m_cbReportResult = cb;
		IAchievement ach = GetAchievement(achievementId);
		(Social.Active as PlayGamesPlatform).ReportProgress(achievementId, progress, ReportProgressResult);
	}
	//情報の取得ができたか
	void ReportProgressResult(bool success) 	{
		if ( m_cbReportResult != null ) {
			m_cbReportResult( success );
			m_cbReportResult = null;
		}
	}
	
	// 実績のロード
	public void LoadAchievements(cbLoadAchievement cb = null ) {
		if ( !isInitilized || !IsSignIn() ){
			return;
		}
		
		m_cbLoadAchievement = cb;
		
		Social.LoadAchievements (ProcessLoadedAchievements);
	}
	
	// 実績のロード完了時のコールバック
	void ProcessLoadedAchievements( IAchievement[] achievements ) 	{
		
		// Results are merged: a load that returns A and B, followed by one that returns a newer B,
		// leaves A and the newer B.
		if ( m_Achievements == null ) {
			m_Achievements = new Dictionary<string, IAchievement>();
		}
		
		foreach ( IAchievement ach in achievements ) {
			m_Achievements[ach.id] = ach;
		}
		
		if ( m_cbLoadAchievement != null ) {
			m_cbLoadAchievement();
			m_cbLoadAchievement = null;
		}
	}
	
	// ロードした実績一覧を取得
	public Dictionary< string, IAchievement > GetAchievements(){
		if ( !IsSignIn() ){
			return null;
		}
		
		return m_Achievements;
	}
	
	// 指定した実績を取得
	public IAchievement GetAchievement(string achievementId) {
		if ( !IsSignIn() || m_Achievements == null ){
			return null;
		}
		
		IAchievement ach = null;
		
		m_Achievements.TryGetValue(achievementId, out ach );
		
		return ach;
	}
	
	public bool CheckDiffSorcial( IAchievement data, int stepNum, int clearStepNum )
	{
		// For example, an incomplete achievement with stepNum 5 and clearStepNum 5 gives true;
		// stepNum 4, or a completed achievement, gives false.
		if(!data.completed && stepNum >= clearStepNum)
		{
			return true;
		}else
		{
			return false;
		}
	}
	// 実績一覧画面の表示
	public void ShowAchievements() {
		if ( !isInitilized ){
			return;
		}
		
		if ( !IsSignIn() ) {
			SignIn(delegate(bool success){
				// The flag follows the sign-in outcome. On success the recursive call finds
				// isSignIn already true and opens the UI.
				dbUser.instance.userFlags.Set( eFLAGID.CONFIG_GOOGLEPLAY, success );
				dbUser.instance.SaveGeneralText();
				
				if (success) {
					ShowAchievements();
				}
			});
			return;
		}
		
		(Social.Active as PlayGamesPlatform).ShowAchievementsUI(ShowAchievementsUIResult);
	}
	
	public void ShowAchievementsUIResult(UIStatus status) {
		switch ( status ) {
		case UIStatus.UserClosedUI:
		case UIStatus.UiBusy:
		case UIStatus.VersionUpdateRequired:
			break;
		// Only NotAuthorized changes state: it signs out and clears the flag, so the next start
		// does not sign in automatically. Every other status is ignored.
		case UIStatus.NotAuthorized:
			SignOut();
			
			dbUser.instance.userFlags.Set( eFLAGID.CONFIG_GOOGLEPLAY, false );
			dbUser.instance.SaveGeneralText();
			
			break;
		case UIStatus.InternalError:
		case UIStatus.LeftRoom:
		case UIStatus.Timeout:
		case UIStatus.Valid:
			break;
		}
	}
}
