/*
 * Feeds asset download and verification progress to the title screen and to pack download UIs, and
 * chooses which download packs to request. It also holds small effect helpers: the warp coroutine,
 * calls into the effect bunch scene, and a treasure-box icon counter. Progress is polled: each
 * UpdateProgress variant returns true while work remains and false once it has pinned the display
 * at its final values. Byte progress comes from GetDownloadedFileSize against AssetDownloader's
 * total, and file counts come from AssetSynchronizer. Pack file maps are read from numbered DL_n
 * entries in the variable master, starting at 2.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Earth.DownloadUI;

namespace Earth {

public static class Download {
//----------------------------------------------
//
//----------------------------------------------
	public static bool IsDownloaded(eLOAD_FILEMAP filemap) {
		return AssetDownloader.instance.IsAssetLoaded(filemap);
	}
	public static bool IsFullDownloaded() {
		return false;
	}
	public static bool IsFirstDownloading() {
		return AssetDownloader.instance.CheckFirstDownloaing();
	}
	
	//中断からの再開時等に使用
	public static bool ExistDataToContinue() {
		return AssetDownloader.instance.CheckDownloadContinue();
	}
	
	//----------------------------------------------
	//
	//----------------------------------------------
	//FileSizeは「GetDownloadedFileSize()（現在のダウンロード済(含詠み込み中)ファイルのサイズの総和）」「Amount（ダウンロード対象または対象となる可能性のあるファイルのサイズの総和）」。
	private static long GetDownloadedFileSize() {
		// また優先度ダウンロードで小さなファイルを落としているときに過小評価になる
		// ※進捗割合は合致しないので、ファイル数で進捗を割り出す必要がある
		double downloadedFileSize =  //現在DL中のファイルに対するダウンロード済みサイズの想定値
			//読込中も含めるという理不尽仕様
			System.Math.Floor( AssetDownloader.instance.GetCurrentDownlodingFileSize() * AssetSynchronizer.instance.getWWWProgress(0 ) );
		// Completed files are added on top of the partial estimate. With a 2000-byte current file
		// at WWW progress 0.25 and 10000 bytes already finished, this gives 500 + 10000 = 10500.
		downloadedFileSize += //ダウンロード済ファイルのサイズの総和
			AssetDownloader.instance.downloadedFileSize;
		
		// Floors again and truncates to long so the bar gets a whole byte count.
		return (long)System.Math.Floor( downloadedFileSize );
	}

//----------------------------------------------
//タイトル進捗
//----------------------------------------------
	public static bool UpdateProgress() {
		// Callers keep polling while this returns true. The bar is driven by bytes and the counter
		// by file counts.
		if ( ! euiTitleSeqCommon.IsDownloaded() ){

			Earth.TitleUI.Progress.SetProgress(
				GetDownloadedFileSize(),
				AssetDownloader.instance.amountDownloadFileSize
			);

			Earth.TitleUI.Progress.SetFileCount(
				(long)AssetSynchronizer.instance.progressCur,
				(long)AssetSynchronizer.instance.progressMax
			);
			return true;
		}
		else {
			//必要なデータがある
			Earth.TitleUI.Progress.SetProgress(100,100);
			// Once the data is present, both the bar and the counter are pinned at their maximum
			// so the display reads complete.
			Earth.TitleUI.Progress.SetFileCount(
				(long)AssetSynchronizer.instance.progressMax,
				(long)AssetSynchronizer.instance.progressMax
			);
			return false; //終了
		}
	}

//----------------------------------------------
//検証付き進捗
//----------------------------------------------
	public static bool UpdateProgressFull() {

		// The flags are checked in order, so verification progress shows until titleEndFileVerify
		// is set, then download progress shows until titleEndAllDownload is set.
		if( ! SingletonMonoBehaviour<euiSceneMng>.instance.titleEndFileVerify){
			Earth.TitleUI.Progress.ChangeViewMode( euiTitleProgress.ViewType.FileCheck );
			// During verification the verified-file counts drive both the bar and the counter.
			Earth.TitleUI.Progress.SetProgress(
				(long)AssetSynchronizer.instance.verifyAsyncProgress,
				(long)AssetSynchronizer.instance.verifyAsyncMax
			);
			Earth.TitleUI.Progress.SetFileCount(
				(long)AssetSynchronizer.instance.verifyAsyncProgress,
				(long)AssetSynchronizer.instance.verifyAsyncMax
			);
			return true;
		}
		else if( ! SingletonMonoBehaviour<euiSceneMng>.instance.titleEndAllDownload ){
			// The view switches to download mode only after verification is done.
			Earth.TitleUI.Progress.ChangeViewMode( euiTitleProgress.ViewType.Download );
			Earth.TitleUI.Progress.SetProgress(
				GetDownloadedFileSize(),
				AssetDownloader.instance.amountDownloadFileSize
			);
			
			Earth.TitleUI.Progress.SetFileCount(
				(long)AssetSynchronizer.instance.progressCur,
				(long)AssetSynchronizer.instance.progressMax
			);
			return true;
		}
		else {
			//必要なデータがある
			Earth.TitleUI.Progress.SetProgress(100,100);
			Earth.TitleUI.Progress.SetFileCount(
				(long)AssetSynchronizer.instance.progressMax,
				(long)AssetSynchronizer.instance.progressMax
			);
			return false; //終了
		}
	}

	//----------------------------
	//パック(優先度付き)ダウンロード時
	//----------------------------
	public static bool UpdateProgress(IDownloadUpdater updater,eLOAD_FILEMAP filemap) {
		// Same polling contract, but for one pack, reported through the given updater and finished
		// by that pack's loaded state rather than the title flags.
		if( ! IsDownloaded( filemap)){
			updater.UpdateProgress(
				GetDownloadedFileSize(),
				AssetDownloader.instance.amountDownloadFileSize
			);
			updater.UpdateFileCount(
				(long)AssetSynchronizer.instance.progressCur,
				(long)AssetSynchronizer.instance.progressMax
			);
			return true;
		}else{
			// SetComplete is called on every poll that finds the pack loaded. Callers should stop
			// polling once this returns false.
			updater.SetComplete();
			return false; //終了
		}
	}

	//----------------------------
	// タイトル
	//----------------------------
	public static class Title {
		public static void Init() {
			// The parameterless form treats the player as an existing user.
			Init(true);
		}

		//----------------------------
		//優先度付きダウンロードの初期化とダウンロード開始
		public static void Init(bool isExistUser) {
			// GetFileMap may return null, and null is passed straight to SetAdditionalPriority.
			AssetDownloader.instance.SetAdditionalPriority( GetFileMap(isExistUser) );
		}
		/// <summary>
		/// True while the download total is still negative, meaning the priority download has not
		/// yet computed its size. Progress should not be shown until this turns false.
		/// </summary>
		public static bool WaitForInit() {
			//Swith語でAdditionalDownloadが初期化矢田後でないと進捗を表示させないように
			return (AssetDownloader.instance.amountDownloadFileSize < 0);
		}
		
		//更新の必用があるか
		public static bool IsNeedDownload() {
			// A download is needed only when the synchronizer reports at least one file to
			// process.
			return 0 < AssetSynchronizer.instance.progressMax;
		}
		
		public static eLOAD_FILEMAP[] GetFileMap(bool isExistUser) {
			//タイトル中はデータベースだけが取れる
			if( isExistUser && SingletonMonoBehaviour<SessionMng>.instance.persistentData.duplication ) {
				List<eLOAD_FILEMAP> FilemapList = new List<eLOAD_FILEMAP>();
				//VariableMst内のDLパック情報をFilemapにしてreturnする
				int DL_START = 2;
				// Pack entries are numbered from 2. With DL_CNT = 3, the loop reads DL_2_FILEMAP,
				// DL_3_FILEMAP and DL_4_FILEMAP. With DL_CNT = 0, DL_LAST is 1, so the loop never
				// runs.
				int DL_LAST = DL_START + SingletonMonoBehaviour<dbVariableMast>.instance.GetInt("DL_CNT",0 ) - 1;
				for(int i = DL_START;i <= DL_LAST;i++){
					FilemapList.Add( (eLOAD_FILEMAP)Variable.Int( "DL_" + i + "_FILEMAP") );
				}
				// An empty pack list is returned as null, the same as the non-duplication case.
				if( FilemapList.Count == 0) return null;
				return FilemapList.ToArray();
			}

			return null;
		}
	}

	//----------------------------
	// 各クエスト
	//----------------------------
	public static class Mission {
		public static eLOAD_FILEMAP GetFileMap(string missionId,int index) {
			// A pack is looked up only for a mission whose clear count at this index is zero.
			if( 0 == Glue.Mission.GetClearCount( missionId,index) ){
				int DL_START = 2;
				int DL_LAST = DL_START + SingletonMonoBehaviour<dbVariableMast>.instance.GetInt("DL_CNT",0 ) - 1;
				for(int i = DL_START;i <= DL_LAST;i++){
					// An entry matches when the string value of DL_n_MISSION equals missionId and
					// its integer value equals index. The first match wins.
					if( Variable.String("DL_" + i + "_MISSION") == missionId && Variable.Int("DL_" + i + "_MISSION") == index ) {
						return (eLOAD_FILEMAP)Variable.Int("DL_" + i + "_FILEMAP");
					}
				}
			}
			// Zero is returned when the mission was already cleared or no entry matched.
			return (eLOAD_FILEMAP)0;
		}
	}
}

public static class Effect {
	// ルーラー演出
	//------------------
	public static class Loula {

		/// <summary>
		/// Set for the whole run of Play and used to reject overlapping warps. ResetableUtil clears
		/// it on scene changes.
		/// </summary>
		public static bool isPlaying { get; private set;}

		public static IEnumerator Play(string targetObjectId,bool isLocalOnly = false ) {
			// Every guard exits before isPlaying is set, so a rejected call leaves no state
			// behind.
			if ( isPlaying ) yield break;//発動中
			if ( string.IsNullOrEmpty(targetObjectId) ) yield break; //ロケーションが指定されてない

			objMap map_data = dbObjMap.instance.Get(targetObjectId);
			if ( map_data == null ) yield break; //位置データがない
			// Local-only warps skip both the friendly-camp check and the discovered check.
			if ( ! isLocalOnly &&  map_data.camp != 1 ) yield break; //友好勢力でない
			if ( ! isLocalOnly &&  map_data.discovery != (int)eDISCOVERY.exist ) yield break; //発見していない。クエストなどのロケーションを通常ロケーションに変えないため
			
			isPlaying = true;

			//サーバーリクエストを発行する
			CommData comm = null;
			if ( ! isLocalOnly ) {
				// The server request is issued before the effect starts, so the response can
				// arrive while the animation plays. It is awaited only at the end.
				comm = SingletonMonoBehaviour<SessionMng>.instance.UserLoula(null, targetObjectId);
			}
		
			//演出
			WarpEffect warpEffect = new WarpEffect();
			warpEffect.Load(); //非同期ロードなのでひたすらWaitForLoading()
			// Load is asynchronous, so the coroutine waits here before hiding the UI.
			yield return CoroutineMng.Start(warpEffect.WaitLoading()); //ロード待ち
			//UIを消す
			SingletonMonoBehaviour<nguiMng>.instance.DispOffTopUI(null);
			SingletonMonoBehaviour<SoundMng>.instance.PlaySE("seRURA", -1f, -1f);

			AvatarModel avatar = SingletonMonoBehaviour<AvatarMng>.instance.GetAvatar(0);
			// Without an avatar, the warp animation and route refresh are skipped, but the UI is
			// still hidden and shown again.
			if ( avatar != null ) {
				//開始アニメーション
				avatar.SetWholeVisible(false);
				// The route is refreshed between the start and arrival animations, while the
				// avatar is hidden.
				yield return CoroutineMng.Start( warpEffect.Start(avatar.transform) ); //出現開始
				//ルート切り替え
				SingletonMonoBehaviour<navRouteMng>.instance.RefreshRoute(targetObjectId );
				//終了アニメーション
				yield return CoroutineMng.Start( warpEffect.Arrival(avatar.transform) ); //出現終了
			
				//プレイヤー表示に改めて変更
				avatar.SetWholeVisible(true);
			}
			//UIを出す
			SingletonMonoBehaviour<nguiMng>.instance.DispTopUI(null);
			//エフェクトを解けるだけ解いておく
			warpEffect.Unload();
			//ルート表示
			navUtil.AvatarVisible( true );

			//サーバーからのレスポンス待ち
			//ローカルのみの場合はサーバーリクエストを発行しないのでチェックしない
			if ( comm != null ) {
				while ( comm.IsConnecting() ) yield return (0);
				if ( !comm.IsSuccess() ) {
					//Loulaマイナス処理失敗
				}
			}
		
			// This is reached only when the coroutine runs to its end. A Play stopped part-way by
			// a scene change relies on ResetableUtil to clear the flag.
			isPlaying = false;
		}

		//==============================
		//Resetable
		public class ResetableUtil : Resetable {
			//画面初期化時
			public override void OnStartScene_Impl() {
				// Clearing the flag on scene start and end keeps an interrupted warp from blocking
				// every later Play call.
				Earth.Effect.Loula.isPlaying = false;
			}
			//画面終了時
			public override void OnEndScene_Impl() {
				Earth.Effect.Loula.isPlaying = false;
			}
		}
	}

	// 演出バンチシーンが出したエフェクトを、依頼元が制御したいときに使う
	//------------------
	public static class BunchSelfManaged {

		public static void RequestClose() {
			euiEffectBunch sceneBunch = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiEffectBunch>();
			// Every member returns early, or reports false, when no effect bunch scene is open.
			if ( sceneBunch == null ) return;

			sceneBunch.RequestCloseManagedBunch();
		}
		
		public static void CreateDungeonClear() {
			euiEffectBunch sceneBunch = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiEffectBunch>();
			if ( sceneBunch == null ) return;
			
			// The dungeon-clear kind is requested with both remaining descriptor arguments null.
			EffectBunch.Desc desc = 
				new EffectBunch.Desc(
				    euiEffectBunch.eKind.DUNGEON_CLEAR
				    ,null
				    ,null
				    );
			// Played as self-managed, so the bunch stays until the requester calls RequestClose.
			sceneBunch.PlayWithManageSelf( desc );
		}

		/// <summary>
		/// True while the effect bunch scene holds bunches it plays for their requester.
		/// </summary>
		public static bool IsPlaying() {
			euiEffectBunch sceneBunch = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiEffectBunch>();
			if ( sceneBunch == null ) return false;

			return sceneBunch.IsPlayingManagedBunch();
		}
	}

	// 宝箱アイコン演出
	//------------------
	public static class ContainerIcon {
		/// <summary>
		/// Number of treasure-box icons still in their effect; the battle result waits while any are.
		/// </summary>
		public static int IsContener { get; set; }
	}
	

}
	
}
