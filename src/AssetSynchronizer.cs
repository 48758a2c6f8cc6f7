/*
 * Keeps local asset files in step with a server manifest. refreshUpdateFileList loads the JSON
 * file list into updateFileListDict and fileNameIndexerList and sets the download domain and
 * target versions, and every size, selection and download method then reads those.
 * getDownloadFileSet and verifyLocalFilesAsync pick the files that are missing or fail their hash
 * check, getSortedDownloadFileList puts them in manifest order, and StartUpdateDownload or
 * StartDownload fetch them one at a time in a coroutine, store each to a cache path and hand it to
 * FileExtractor. Progress indices and versions live in SessionMng.persistentData so an interrupted
 * run can resume; the finish methods commit the new version and can drop the manifest tables,
 * after which refreshUpdateFileList must run again. insertOneFileSync is a separate path that
 * checks and fetches a single file through its file map entry.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.IO;
using MiniJSON;
using System;

/// <summary>
/// Singleton component; the coroutines it starts run on this object, so they stop when it is
/// disabled or destroyed.
/// </summary>
public class AssetSynchronizer : SingletonMonoBehaviour<AssetSynchronizer>
{
	/// <summary>
	/// Base URL that server file names are appended to. dataRefresh fills it from the persisted
	/// assetUrl, and refreshUpdateFileList fills it from the manifest's url plus a trailing slash.
	/// </summary>
	private string domain;
	private bool waiting;
	private bool errorBreak;

	/// <summary>
	/// Null until refreshUpdateFileList succeeds, and null again after a finish call with
	/// disposeCache. Entries whose valid is not Y keep fileSize 0, so they add nothing to any size
	/// sum.
	/// </summary>
	private Dictionary<string,TargetFileInfoStruct> updateFileListDict;	// 座標差分リストのデータをテーブル化
	/// <summary>
	/// The persisted resume index of StartUpdateDownload counts positions in this order, through
	/// getSortedDownloadFileList.
	/// </summary>
	private List<string> fileNameIndexerList;	// ファイル名 - returnで渡されるリストの並びが保証されないためリストでインデックス固定
	/// <summary>
	/// Sum of the sizes of the Y entries in the last manifest that parsed fully.
	/// </summary>
	public long amountUpdateFileSize;
	/// <summary>
	/// Reset when each download run starts and raised by a file's manifest size as soon as its
	/// response arrives, before it is stored or extracted. StartUpdateDownload first adds the sizes
	/// of the files before the resume index.
	/// </summary>
	public long amountDownloadedFileSize;

	public int progressCur = 0;
	public int progressMax = 0;
	/// <summary>
	/// Only SyncListedFilesCoroutine adds to it, using the byte length of each stored response.
	/// </summary>
	private long downloadSizeCur = 0;	// 進捗表示用のダウンロード済みサイズ
	/// <summary>
	/// Extractions requested and not yet called back. Both download runs wait for this to reach
	/// zero before they report success, so extractions that complete later still finish first.
	/// </summary>
	public int extractFileCount = 0;
	/// <summary>
	/// Items handled and total items of the running verifyLocalFilesAsync pass, for progress
	/// display.
	/// </summary>
	public int verifyAsyncProgress = 0;
	public int verifyAsyncMax = 0;

	/// <summary>
	/// Set while a download run is held by blocking. It is cleared when a run starts and before
	/// each file of StartUpdateDownload.
	/// </summary>
	public bool retrying;	// 再取得中か -> 再取得中に他のダイアログが表示されないようにする。
	/// <summary>
	/// Requests in flight from the download runs. After each file a run waits while this is at or
	/// above wwwMax, so with wwwMax at 1 no new file starts until the last response callback has
	/// run.
	/// </summary>
	public int wwwCount = 0;
	public int wwwMax = 1;
	/// <summary>
	/// Manifest entry of the file the running download is on; its fileSize sets the request time
	/// value passed to callWwwRequest.
	/// </summary>
	public TargetFileInfoStruct currentFileInfo = default(TargetFileInfoStruct);
	
	/// <summary>
	/// Set when a download error is reported and the run should wait for the user. The run's wait
	/// loop keeps the current file until blockingOff clears this, and then requests the same file
	/// again because its retryCount is still 1.
	/// </summary>
	private bool blocking = false;

	//------------------------------------------------------------------------
	public struct FileCheckInfoStruct
	{
		public string fileName;
		public string fullPath;
		/// <summary>
		/// Checked after download in successOneFileDownload; a mismatch turns the result into
		/// ILLEGAL_FILE_HASH.
		/// </summary>
		public bool checkHash;
		/// <summary>
		/// Checked before download on an existing local file; a mismatch forces the download.
		/// </summary>
		public bool checkLocalHash;
		/// <summary>
		/// Compares the local file length with the file map size before download.
		/// </summary>
		public bool checkFileSize;
		/// <summary>
		/// When false, the file is downloaded without looking at the local copy.
		/// </summary>
		public bool checkExist;
		/// <summary>
		/// Passed on unchanged to FileExtractor.RequestExtract.
		/// </summary>
		public bool syncExtruct;
		public string groupName;
		public Action<ConnectState, FileSynchronizeErrorReason, string> callback;	// 同期化終了時に呼ばれるコールバック
	}
	//------------------------------------------------------------------------
	public struct TargetFileInfoStruct
	{
		public string fileId;	// ファイルID
		public string url;		// ファイルURL
		public string valid;	// 更新容認フラグ 有効(Y) / 無効(N)
		/// <summary>
		/// Taken from the manifest's s value only when valid is Y; otherwise 0.
		/// </summary>
		public long fileSize;
	}
	//------------------------------------------------------------------------
	public struct FileDownloadWorkStruct
	{
		public bool waitWWW;	// WWW処理の終了を待っているかどうか
		/// <summary>
		/// A file starts at 1 and leaves its loop when extraction succeeds and sets this to 0. A
		/// value of 0 from the start skips a file that is not in the manifest.
		/// </summary>
		public int retryCount;	// リトライカウント
	}
	//------------------------------------------------------------------------
	private struct SyncListedFilesArgumentStruct
	{
		/// <summary>
		/// Server file names for StartDownload. StartUpdateDownload leaves this null and takes an
		/// ordered list instead.
		/// </summary>
		public HashSet<string> fileIdSet;
		public bool afterVerify;		// 検証後処理
		public bool afterVeriLength;	// 検証後にファイルサイズチェック
		public bool checkStoregeRemain;	// 残容量チェック有無
		public bool syncUnzip;
		/// <summary>
		/// When true, errors set blocking so the run waits for blockingOff before retrying.
		/// </summary>
		public bool retryUI;
		public bool compareServer;	// JSONのファイルの一覧と合致しているか
		/// <summary>
		/// Files handled between progress index updates and yields; both Start methods set it to 1.
		/// </summary>
		public int intervalCount;
		public Action<ConnectState, FileSynchronizeErrorReason, string> callback;

		/// <summary>
		/// MAX selects the global assetVersion fields; any other value indexes the per-map fm
		/// arrays.
		/// </summary>
		public eLOAD_FILEMAP priority;
	}

	//------------------------------------------------------------------------
	public struct DownloadFilesStruct
	{
		/// <summary>
		/// Server file names chosen for download. amountSize is the sum of their manifest sizes and
		/// counts only names found in the manifest.
		/// </summary>
		public HashSet<string> fileSet;
		public long amountSize;
		public bool error;
	}

	//------------------------------------------------------------------------
	void Start ()
	{
	}

	//------------------------------------------------------------------------
	public long getFileSize(string serverFileName)
	{
		// Returns -1 when no manifest is loaded or the name is not in it, and 0 for a listed entry
		// that is not flagged Y.
		long ret = -1;

		TargetFileInfoStruct updInfo;
		if (updateFileListDict != null && updateFileListDict.TryGetValue(serverFileName, out updInfo))
		{
			ret = updInfo.fileSize;
		}

		return ret;
	}

	//------------------------------------------------------------------------
	public void dataRefresh()
	{
		// Restores the base URL saved by refreshUpdateFileList or finish, so single-file requests
		// can run before a new manifest is fetched.
		domain = SingletonMonoBehaviour<SessionMng>.instance.persistentData.assetUrl;
	}

	//------------------------------------------------------------------------
	public FileCheckInfoStruct getCheckInfo(string fileName, eLOAD_PATH pathType, bool checkExist = true, bool checkHash = false,
		bool checkLocalFileHash = true, bool checkSize = true, bool syncExtruct = true)
	{
		FileCheckInfoStruct checkInfo = new FileCheckInfoStruct();
		string fullpath = ExternalUtil.CreateFullpath(fileName, pathType, false);
		checkInfo.fileName = fileName;
		checkInfo.fullPath = fullpath;
		checkInfo.checkExist = checkExist;
		checkInfo.checkHash = checkHash;
		checkInfo.checkLocalHash = checkLocalFileHash;
		checkInfo.checkFileSize = checkSize;
		checkInfo.syncExtruct = syncExtruct;
		// A caller sets the callback afterwards or passes one to insertOneFileSync.
		checkInfo.callback = null;
		checkInfo.groupName = SingletonMonoBehaviour<dbEncryptFileMap>.instance.GetCacheFullpath(fileName);
		return checkInfo;
	}

	//------------------------------------------------------------------------
	public void insertOneFileSync(FileCheckInfoStruct checkInfo, Action<ConnectState, FileSynchronizeErrorReason, string> callback = null)
	{
		// A null callback argument keeps whatever callback the struct already holds.
		if (callback != null)
		{
			checkInfo.callback = callback;
		}

		requestOneFileSync(checkInfo);
	}

	//------------------------------------------------------------------------
	// １ファイルのリクエストとダウンロード
	private void requestOneFileSync(FileCheckInfoStruct reqInfo)
	{
		bool download = false;
		string fullpath = ExternalUtil.CreateFullpath(reqInfo.fileName, eLOAD_PATH.DOKAN_PATH, false);

		// The file map entry supplies the size, hash, server path and group used below; without
		// one the file cannot be located.
		entityEncryptFileMap fileMap = SingletonMonoBehaviour<dbEncryptFileMap>.instance.Get(reqInfo.fileName);
		if (fileMap == null)
		{
			if (reqInfo.callback != null)
			{
				reqInfo.callback(	ConnectState.ERROR, FileSynchronizeErrorReason.NO_ENTRY_FILE_ID, reqInfo.fileName );
			}
			return;
		}

		long range = 0;
		long rangeEnd = 0;

		// A download is needed when the file is missing, when its length differs from the file map
		// size, or, with checkLocalHash, when its hash fails. Any one of these is enough.
		if ( reqInfo.checkExist )
		{
			if ( !File.Exists(fullpath) )
			{
				download = true;
			}
			else
			{
				FileInfo fileInfo = new FileInfo(fullpath);
				if (reqInfo.checkFileSize)
				{
					long remoteFileSize = fileMap.size;
					if (remoteFileSize != fileInfo.Length)
					{
						download = true;
					}
				}
				if (reqInfo.checkLocalHash && !verifyFileHash(reqInfo.fileName, eLOAD_PATH.DOKAN_PATH))
				{
					download = true;
				}
			}
		}
		else
		{
			download = true;
		}

		if (download)
		{
			// Without a base URL no request URL can be built.
			if (string.IsNullOrEmpty(domain) && reqInfo.callback != null)
			{
				reqInfo.callback(ConnectState.ERROR, FileSynchronizeErrorReason.OTHER, reqInfo.fileName);
				return;
			}

			float neednumSize = fileMap.size * 1.7f; // 展開するファイルは圧縮したファイルの最大1.7倍くらいと見積もって領域を確保しておく
			// For a 10,000,000-byte file this asks for 17,000,000 bytes plus STOREGE_REMAIN_MARGIN
			// of free space.
			long needBytes = (long)neednumSize + GAMEDEFINE.STOREGE_REMAIN_MARGIN;
			bool stsAvailable = EarthUtil.checkStoreAvailable(needBytes);
			if (!stsAvailable && reqInfo.callback != null)
			{
				reqInfo.callback(ConnectState.ERROR, FileSynchronizeErrorReason.STORAGE_SPACE_LOW, reqInfo.fileName);
				return;
			}

			// Grouped files are fetched as their group archive, group/ plus the group name; other
			// files use their own server path.
			string finalFileName = fileMap.fullpath;
			if (!string.IsNullOrEmpty(fileMap.group))
			{
				finalFileName = "group/" + fileMap.group;
			}

			string url = domain + finalFileName;
			// Range 0 means a plain GET. Half the file size is passed as the size for the request
			// time, so a 2 MiB file gives 10 s.
			callWwwRequest(url, range, rangeEnd, (err, retWWW) =>
			{
				if (err)
				{
					if (reqInfo.callback != null)
					{
						reqInfo.callback(ConnectState.ERR_NET_WORK, FileSynchronizeErrorReason.OTHER, reqInfo.fileName);
					}
				}
				else
				{
					// The response is written to the cache path first. Extraction is then
					// requested with finalFileName, which is the group archive name for grouped
					// files.
					string filePath = ExternalUtil.CreateCacheFullpath(reqInfo.fileName, eLOAD_PATH.DOKAN_PATH);
					if (filePath == null)
					{
						if (reqInfo.callback != null)
						{
							reqInfo.callback(ConnectState.ERROR, FileSynchronizeErrorReason.OTHER, reqInfo.fileName);
						}
						return;
					}

					LocalFileUtil.StoreFile(filePath, retWWW.bytes);

					SingletonMonoBehaviour<FileExtractor>.instance.RequestExtract(finalFileName, (stat) =>
					{
						// A failed extraction is reported as an error. Otherwise only the optional
						// hash check can turn this into an error.
						if (stat)
						{
							if (reqInfo.callback != null)
							{
								reqInfo.callback(ConnectState.ERROR, FileSynchronizeErrorReason.EXTRACT_FAIL, reqInfo.fileName);
							}
							return;
						}
						// Success still goes through the optional post-download hash check.
						successOneFileDownload(reqInfo);
					}, reqInfo.syncExtruct);
				}
			}, fileMap.size/2);
		}
		else
		{
			// The local copy passed every requested check, so success is reported without any
			// request.
			if (reqInfo.callback != null)
			{
				reqInfo.callback(ConnectState.SUCCESS, FileSynchronizeErrorReason.OTHER, reqInfo.fileName);
			}
		}
	}

	//------------------------------------------------------------------------
	private void successOneFileDownload(FileCheckInfoStruct info)
	{
		// OTHER is the reason paired with success throughout this class.
		ConnectState status = ConnectState.SUCCESS;
		FileSynchronizeErrorReason reason = FileSynchronizeErrorReason.OTHER;

		if (info.checkHash && !verifyFileHash(info.fileName, eLOAD_PATH.DOKAN_PATH))
		{
			status = ConnectState.ERROR;
			reason = FileSynchronizeErrorReason.ILLEGAL_FILE_HASH;
		}

		if (info.callback != null)
		{
			info.callback(status, reason, info.fileName);
		}
	}

	//------------------------------------------------------------------------
	public float getWWWProgress(int keyNum = 0)
	{
		// Reads whatever request WwwUtil currently tracks. keyNum does not change the result, and
		// 0 is returned when no request is active.
		WWW www = WwwUtil.currentWWW;
		float ret = 0;
		if (www != null)
		{
			ret = www.progress;
		}

		return ret;
	}

	//------------------------------------------------------------------------
	public long calcDownloadFileSize()
	{
		long needTotalSize = 0;
		// Both the file map cache and a loaded manifest are required; otherwise 0 is returned.
		if (SingletonMonoBehaviour<dbEncryptFileMap>.instance.IsAvailable() && updateFileListDict != null)
		{
			Dictionary<string, entityEncryptFileMap> cacheDict = SingletonMonoBehaviour<dbEncryptFileMap>.instance.m_cache;

			// Tracks group archives already counted, so several missing files of one group add the
			// group size once. For example, three missing files in group a add the size of group/a
			// one time.
			HashSet<string> groupedData = new HashSet<string>();
			foreach (var fileName in cacheDict)
			{
				string fName = fileName.Key;

				string localFullpath = ExternalUtil.CreateFullpath(fName, eLOAD_PATH.DOKAN_PATH, false);
				// Only files missing locally count here; files that are present are not hash
				// checked.
				if (!File.Exists(localFullpath))
				{
					TargetFileInfoStruct fileInfo;
					if (string.IsNullOrEmpty(fileName.Value.group))
					{
						string serverFileName = fileName.Value.fullpath;
						if (updateFileListDict.TryGetValue(serverFileName, out fileInfo))
						{
							needTotalSize += fileInfo.fileSize;
						}
					}
					else
					{
						string serverFileName = "group/" + fileName.Value.group;
						if (updateFileListDict.TryGetValue(serverFileName, out fileInfo))	// dl対象のディレクトリのみ
						{
							if (!groupedData.Contains(serverFileName))	// すでに加算済みは無視
							{
								needTotalSize += fileInfo.fileSize;
								groupedData.Add(serverFileName);
							}
						}
					}
				}
				else
				{
					// The plain file map entry is always counted when it is present locally. Its
					// server path must be in the manifest, because the indexer throws
					// KeyNotFoundException otherwise.
					string EFM_PLAIN_PATH_NAME = URL_API.EFM_PLAIN_PATH_NAME;
					if (fileName.Key.Equals(EFM_PLAIN_PATH_NAME))
					{
						needTotalSize += updateFileListDict[fileName.Value.fullpath].fileSize;
					}
				}
			}
		}

		return needTotalSize;
	}

	//------------------------------------------------------------------------
	public void verifyLocalFilesAsync(HashSet<string> fileIdSet, Action<DownloadFilesStruct> callback = null, bool legal = true, int yieldNum = 100)
	{
		// Copied to a list so the coroutine can walk it by index.
		List<string> fileIdList = new List<string>(fileIdSet);

		StartCoroutine(verifyLocalFileAsyncCoroutine(fileIdList, callback, legal, yieldNum));
	}

	//------------------------------------------------------------------------
	// ハッシュ検証結果がlegalと一致するファイルを集める
	private IEnumerator verifyLocalFileAsyncCoroutine(List<string> fileIdList, Action<DownloadFilesStruct> callback, bool legal, int yieldNum)
	{
		HashSet<string> fileSet = new HashSet<string>();
		int yieldCount = 0;
		long amountSize = 0;

		verifyAsyncProgress = 0;
		verifyAsyncMax = fileIdList.Count;

		for (int i = 0; i < fileIdList.Count; i++)
		{
			string fileId = fileIdList[i];
			// A group entry is selected when any member file is missing or fails its hash; legal
			// does not apply to groups.
			if (fileId.StartsWith("group/"))
			{
				bool add = false;
				string[] groupFiles = SingletonMonoBehaviour<dbEncryptFileMap>.instance.GetGroupedFileID(fileId);
				for (int j = 0; j < groupFiles.Length; j++)
				{
					string checkFilePath = ExternalUtil.CreateFullpath(groupFiles[j], eLOAD_PATH.DOKAN_PATH, false);
					if (File.Exists(checkFilePath))
					{
						if (!verifyFileHash(fidUtil(groupFiles[j])))
						{
							add = true;
							break;
						}
					}
					else // 存在すらしてないときもエラー
					{
						add = true;
						break;
					}
					// Yields after each member that passed, which spreads the hash work over
					// frames.
					yield return 0;
				}

				TargetFileInfoStruct targetFile;
				// A selected group is kept only if its name is in the manifest.
				if (add && updateFileListDict.TryGetValue(fileIdList[i], out targetFile))
				{
					amountSize += targetFile.fileSize;
					fileSet.Add(fileIdList[i]);
				}
			}
			else
			{
				// Maps the server name back to the local file id. An empty result, or a name
				// missing from the manifest, skips the entry.
				fileId = SingletonMonoBehaviour<dbEncryptFileMap>.instance.GetReversePath(fileId);
				TargetFileInfoStruct targetFile;
				if (!string.IsNullOrEmpty(fileId) && updateFileListDict.TryGetValue(fileIdList[i], out targetFile))
				{
					// The plain file map entry is always selected, whatever its hash.
					if (fileId.Equals(URL_API.EFM_PLAIN_PATH_NAME))
					{
						amountSize += targetFile.fileSize;
						fileSet.Add(fileIdList[i]);
					}
					else if (verifyFileHash(fileId) == legal)
					{
						// Reached when the hash result equals legal. With legal true the pass
						// collects files that pass their hash; with legal false it collects files
						// that fail.
						amountSize += targetFile.fileSize;
						fileSet.Add(fileIdList[i]);
					}
				}
			}

			yieldCount++;
			verifyAsyncProgress++;
			// The check runs after the increment, so with yieldNum 100 the loop yields once per
			// 101 entries.
			if (yieldCount > yieldNum)
			{
				yield return 0;
				yieldCount = 0;
			}
		}

		if (callback != null)
		{
			// error is false here, and the result is handed over only when a callback was given.
			DownloadFilesStruct ret = new DownloadFilesStruct();
			ret.fileSet = fileSet;
			ret.amountSize = amountSize;
			ret.error = false;
			callback(ret);
		}
	}

	//------------------------------------------------------------------------
	// ビギニングで呼出。
	public void finish(bool disposeCache = true)
	{
		//レジューム用の情報をクリア
		if(updateFileListDict.Count > 0)
		{
			// Storing the manifest count marks the run as complete, since checkVersionUp reads
			// index 0 as an interrupted download.
			SingletonMonoBehaviour<SessionMng>.instance.persistentData.assetVersionDownloadingIndex = (uint)updateFileListDict.Count;
		}

		// An empty manifest would leave 0, so the index is raised to 1 for the same reason.
		if(SingletonMonoBehaviour<SessionMng>.instance.persistentData.assetVersionDownloadingIndex == 0)
		{
			SingletonMonoBehaviour<SessionMng>.instance.persistentData.assetVersionDownloadingIndex = 1;
		}

		// Commits the downloading version as the current assetVersion together with the base URL,
		// and saves.
		storeAssetSyncData(SingletonMonoBehaviour<SessionMng>.instance.persistentData.assetVersionDownloading, domain);

		// After disposal, every method that reads the manifest tables needs refreshUpdateFileList
		// to run again.
		if (disposeCache)
		{
			updateFileListDict.Clear();
			updateFileListDict = null;
			fileNameIndexerList.Clear();
			fileNameIndexerList = null;
		}
	}

	/// <summary>
	/// Per-map form of finish. On a run that was not cancelled it marks the slot complete, commits
	/// fmADownloadingVersion to fmAVersion and saves; cancel skips all persistence but still
	/// honours disposeCache.
	/// </summary>
	public void finish(eLOAD_FILEMAP priority, bool cancel, bool disposeCache = true)
	{
		int pIdx = (int)priority;
		if (!cancel)
		{
			//レジューム用の情報をクリア
			if(updateFileListDict.Count > 0)
			{
				SingletonMonoBehaviour<SessionMng>.instance.persistentData.fmADownloadingIndex[pIdx] = (uint)updateFileListDict.Count;
			}

			if(SingletonMonoBehaviour<SessionMng>.instance.persistentData.fmADownloadingIndex[pIdx] == 0)
			{
				SingletonMonoBehaviour<SessionMng>.instance.persistentData.fmADownloadingIndex[pIdx] = 1;
				
			}

			SingletonMonoBehaviour<SessionMng>.instance.persistentData.fmAVersion[pIdx] = SingletonMonoBehaviour<SessionMng>.instance.persistentData.fmADownloadingVersion[pIdx];

			SingletonMonoBehaviour<SessionMng>.instance.persistentData.Save();
		}

		if (disposeCache)
		{
			updateFileListDict.Clear();
			updateFileListDict = null;
			fileNameIndexerList.Clear();
			fileNameIndexerList = null;
		}
	}

	/// <summary>
	/// Marks every per-map slot complete at the global downloading version, then commits the global
	/// version through finish. cancel only drops the manifest tables.
	/// </summary>
	public void finishAllDownload(bool cancel = false)
	{
		if (!cancel)
		{
			for (int pIdx = 0, pMax = (int)eLOAD_FILEMAP.MAX; pIdx < pMax; pIdx++)
			{
				if (SingletonMonoBehaviour<SessionMng>.instance.persistentData.fmADownloadingIndex[pIdx] == 0)
				{
					SingletonMonoBehaviour<SessionMng>.instance.persistentData.fmADownloadingIndex[pIdx] = 1;
				}
				SingletonMonoBehaviour<SessionMng>.instance.persistentData.fmAVersion[pIdx] = SingletonMonoBehaviour<SessionMng>.instance.persistentData.assetVersionDownloading;
			}

			finish();
		}
		else
		{
			updateFileListDict.Clear();
			updateFileListDict = null;
			fileNameIndexerList.Clear();
			fileNameIndexerList = null;
		}
	}

	//------------------------------------------------------------------------
	private void callWwwRequest(string url, long range = 0, long range_end = 0, WwwUtil.httpDelegate callback = null, long fileSize = 0)
	{
		WwwUtil.httpDelegate dlg = callback;

		// The seconds scale with size: 3,145,728 bytes gives 30 s, and a size of 0 gives 0.
		float retryTime = ((float)fileSize / 1048576f) * 10.0f; // 1Mbytesで10s

		// A positive range start asks for a partial body, for example bytes=100-199, or bytes=100-
		// through to the end when range_end is 0.
		if (range > 0)
		{
			Dictionary<string, string> header = new Dictionary<string, string>();
			if (range_end > 0)
			{
				header.Add("Range", "bytes=" + range + "-" + range_end);
			}
			else
			{
				header.Add("Range", "bytes=" + range + "-");
			}
			// Every request, ranged or not, asks the server to close the connection.
			header.Add("Connection", "close");

			SingletonMonoBehaviour<WwwUtil>.instance.RequestGet(url, dlg, header, retryTime);
		}
		else
		{
			Dictionary<string, string> header = new Dictionary<string, string>();
			header.Add("Connection", "close");
			SingletonMonoBehaviour<WwwUtil>.instance.RequestGet(url, dlg, header, retryTime);
		}
	}

	//------------------------------------------------------------------------
	public bool checkVersionUp()
	{
		bool ret = false;
		// For example, assetVersion 5 with downloading version 6 counts as an update; after finish
		// commits 6 with a nonzero index, it does not.
		if (SingletonMonoBehaviour<SessionMng>.instance.persistentData.assetVersion != SingletonMonoBehaviour<SessionMng>.instance.persistentData.assetVersionDownloading)
		{
			ret = true;
		}

		//	ダウンロード途中でアプリが死んだ場合の判定が面倒でDLが終わっても更新判定をしてしまうので
		//	中断していた場合はバージョンが進んでいなくても進んでいることにする
		if (SingletonMonoBehaviour<SessionMng>.instance.persistentData.assetVersionDownloadingIndex == 0)
		{
			ret = true;
		}		

		return ret;
	}

	/// <summary>
	/// Same test against the per-map version and index arrays at priority's slot.
	/// </summary>
	public bool checkVersionUp(eLOAD_FILEMAP priority)
	{
		bool ret = false;

		int pIdx = (int)priority;

		if (SingletonMonoBehaviour<SessionMng>.instance.persistentData.fmAVersion[pIdx] != SingletonMonoBehaviour<SessionMng>.instance.persistentData.fmADownloadingVersion[pIdx])
		{
			ret = true;
		}

		//	ダウンロード途中でアプリが死んだ場合の判定が面倒でDLが終わっても更新判定をしてしまうので
		//	中断していた場合はバージョンが進んでいなくても進んでいることにする
		if (SingletonMonoBehaviour<SessionMng>.instance.persistentData.fmADownloadingIndex[pIdx] == 0)
		{
			ret = true;
		}

		return ret;
	}

	//	FileIDを指定し、ファイルの整合性を最優先に判定する。
	public bool verifyFileHash(string fileId, eLOAD_PATH pathType = eLOAD_PATH.DOKAN_PATH )
	{
		// A file id with no file map entry counts as failing.
		entityEncryptFileMap fileMap = SingletonMonoBehaviour<dbEncryptFileMap>.instance.Get(fileId);
		if (fileMap == null)
		{
			return false;
		}

		string fullpath = ExternalUtil.CreateFullpath(fileId, pathType, false);
		// The local file hash is compared with the hash stored in the file map entry; equal
		// strings pass.
		string localHash = LocalFileUtil.GetLocalFileHash(fullpath);

		string tgtHash = fileMap.hash;
		bool ret = localHash.Equals(tgtHash); 

		return ret;
	}

    //------------------------------------------------------------------------
	public long getDownloadFileSize(HashSet<string> targetSet)
	{
		// Names not in the manifest add nothing.
		long downloadFileSize = 0;
		foreach (var assetFileName in targetSet)
		{
			string serverFileName = assetFileName;
			TargetFileInfoStruct fileInfo;
			if (updateFileListDict.TryGetValue(serverFileName, out fileInfo))	// dl対象のディレクトリのみ
			{
				downloadFileSize += fileInfo.fileSize;
			}
		}

		return downloadFileSize;
	}

    //------------------------------------------------------------------------
    public List<string> getSortedDownloadFileList( HashSet<string> targetSet )
    {
		List<string> sortedFileList = new List<string>();

		// Walking the manifest list rather than the set gives a stable manifest order, which
		// StartUpdateDownload's resume index depends on. Names in the set that are not in the
		// manifest are dropped.
		for (int i = 0; i < fileNameIndexerList.Count; i++)
		{
			string fileId = fileNameIndexerList[i];
			if (targetSet.Contains(fileId))
			{
				sortedFileList.Add(fileId);
			}
		}
        return sortedFileList;
    }

    //------------------------------------------------------------------------
	private bool checkFileLength(string filePath, long legalFileSize) 
	{
		// A missing file never matches, even when legalFileSize is 0.
		if (!File.Exists(filePath))
		{
			return false;
		}

		FileInfo fileInfo = new FileInfo(filePath);

		long localFileSize =  fileInfo.Length;

		return localFileSize == legalFileSize;
	}
	//------------------------------------------------------------------------
	// リクエスト中だけど、エラー止めしたい場合

	private void breakAndReturn(SyncListedFilesArgumentStruct args, ConnectState stat, FileSynchronizeErrorReason reason, string strParam)
	{
		errorBreak = true;	// 止まっていた場合は終了の合図をださせる

		callEndCallback(args, stat, reason, strParam);
	}

	//------------------------------------------------------------------------
	private void callEndCallback(SyncListedFilesArgumentStruct args, ConnectState stat, FileSynchronizeErrorReason reason, string strParam)
	{
		// Every status of a download run, errors and final success alike, goes through this one
		// callback, so it can fire several times per run.
		if (args.callback != null)
		{
			args.callback(stat, reason, strParam);
		}
	}

	//------------------------------------------------------------------------
	private string fidUtil(string fileId) // 引数のfileIdをGetReversePathして返す簡易サブ
	{
		return SingletonMonoBehaviour<dbEncryptFileMap>.instance.GetReversePath(fileId);
	}

	//------------------------------------------------------------------------
	private void storeAssetSyncData(uint assetVerNum, string url)
	{
		// Writes and saves in one step, so the URL and the version are committed together.
		SingletonMonoBehaviour<SessionMng>.instance.persistentData.assetUrl = url;
		SingletonMonoBehaviour<SessionMng>.instance.persistentData.assetVersion = assetVerNum;
		SingletonMonoBehaviour<SessionMng>.instance.persistentData.Save();
	}

    //	転送アイテム一覧を取得
	public void refreshUpdateFileList(Action<ConnectState, int> callback, int revNum = -1, eLOAD_FILEMAP priority = eLOAD_FILEMAP.MAX, bool skipVersionCheck = false)
	{
		// Without a revision, the currently committed asset version is sent along with the device
		// type.
		if (revNum < 0)
		{
			revNum = (int)SingletonMonoBehaviour<SessionMng>.instance.persistentData.assetVersion;
		}

		long tmpUpdateFileSize = 0;
		SingletonMonoBehaviour<SessionMng>.instance.GetUpdateFileListNoSession(new CBCommData((apiData) =>
																				{
																					int assetLoadIdx = -1;
																					if (priority != eLOAD_FILEMAP.MAX)
																					{
																						assetLoadIdx = (int)priority;
																					}

																					// Any failed call reports ERR_NET_WORK with 0, and
																					// the tables keep what they held before.
																					if (apiData.state != ConnectState.SUCCESS)
																					{
																						callback(ConnectState.ERR_NET_WORK, 0);
																						return;
																					}
																					else
																					{
																						try
																						{
																							if (!string.IsNullOrEmpty(apiData.response))
																							{
																								// The tables are replaced before parsing. A failure
																								// part way through leaves the new, partly filled
																								// table in place and reports ERR_APP_DATA.
																								updateFileListDict = null;

																								// The response must be an object with files, url and
																								// version. A missing key or a wrong type throws and
																								// lands in the catch below.
																								var obj = Json.Deserialize(apiData.response) as Dictionary<string, object>;
																								var fileListObj = (List<object>)obj["files"];

																								updateFileListDict = new Dictionary<string, TargetFileInfoStruct>();
																								fileNameIndexerList = new List<string>();

																								for (int idx = 0; idx < fileListObj.Count; idx++)
																								{
																									var data = fileListObj[idx] as Dictionary<string, object>;
																									TargetFileInfoStruct assetFileInfo = new TargetFileInfoStruct();
																									assetFileInfo.fileId = ((string)data["n"]).Substring(1);	// 先頭の/が邪魔なので1文字目から
																									// valid is Y or N; N entries are the ones
																									// StartDelete removes locally.
																									assetFileInfo.valid = string.Copy((string)data["v"]);

																									assetFileInfo.fileSize = 0;
																									if (assetFileInfo.valid == "Y")
																									{
																										// MiniJSON parses integer values as long.
																										// Convert.ToInt32 throws OverflowException for a
																										// size beyond the int range, and the catch reports
																										// that as ERR_APP_DATA.
																										assetFileInfo.fileSize = Convert.ToInt32((long)data["s"]);
																										tmpUpdateFileSize += assetFileInfo.fileSize;
																									}

																									// A repeated name makes Dictionary.Add throw, which
																									// also ends in ERR_APP_DATA.
																									updateFileListDict.Add(assetFileInfo.fileId, assetFileInfo);

																									fileNameIndexerList.Add(assetFileInfo.fileId);
																								}

																								// The slash is added here so server names can be
																								// appended directly.
																								domain = (string)obj["url"] + "/";

																								// Set here but saved only by the version step below
																								// or by a later Save.
																								SingletonMonoBehaviour<SessionMng>.instance.persistentData.assetUrl = domain;

																								//	マスターデータが持っているアセットのバージョン
																								long serverAssetVersion = (long)obj["version"];

																								if (!skipVersionCheck)
																								{
																									if (assetLoadIdx < 0)
																									{
																										// A newer server version starts a fresh run: index 0
																										// makes the download begin at the first file and
																										// makes checkVersionUp report an update. The same
																										// version keeps the saved index, so the run resumes.
																										// For example, downloading 6 with server 7 resets
																										// the index and records 7.
																										if ((long)SingletonMonoBehaviour<SessionMng>.instance.persistentData.assetVersionDownloading < serverAssetVersion)
																										{
																											SingletonMonoBehaviour<SessionMng>.instance.persistentData.assetVersionDownloadingIndex = 0;
																										}

																										SingletonMonoBehaviour<SessionMng>.instance.persistentData.assetVersionDownloading = (uint)serverAssetVersion;
																									}
																									else
																									{
																										if ((long)SingletonMonoBehaviour<SessionMng>.instance.persistentData.fmADownloadingVersion[assetLoadIdx] < serverAssetVersion)
																										{
																											SingletonMonoBehaviour<SessionMng>.instance.persistentData.fmADownloadingIndex[assetLoadIdx] = 0;
																										}

																										SingletonMonoBehaviour<SessionMng>.instance.persistentData.fmADownloadingVersion[assetLoadIdx] = (uint)serverAssetVersion;																		
																									}

																									SingletonMonoBehaviour<SessionMng>.instance.persistentData.Save();
																								}

																								// Updated only when the whole list has parsed.
																								amountUpdateFileSize = tmpUpdateFileSize;
																							}
																							else
																							{
																								// An empty body is reported with the value 10, and a
																								// parse failure with 0.
																								callback(ConnectState.ERR_APP_DATA, 10);
																								return;
																							}
																						}
																						catch
																						{
																							callback( ConnectState.ERR_APP_DATA, 0 );
																							return;
																						}

																						callback(ConnectState.SUCCESS, 0);
																					}
																				}), SingletonMonoBehaviour<system>.instance.deviceType, revNum);

	}

	//------------------------------------------------------------------------
	public void getDownloadFileSet(HashSet<string> checkFileSet, bool verify, bool fileCheck, int intervalCount, Action<DownloadFilesStruct> callback)
	{
		// intervalCount is the number of files checked per frame.
		StartCoroutine(getDownloadFilsSetCoroutine(checkFileSet, verify, fileCheck, intervalCount, callback));
	}

	//------------------------------------------------------------------------
	private IEnumerator getDownloadFilsSetCoroutine(HashSet<string> checkFileSet, bool verify, bool fileCheck, int intervalCnt, Action<DownloadFilesStruct> callback)
	{
		DownloadFilesStruct ret = new DownloadFilesStruct();

		HashSet<string> retSet = new HashSet<string>();
		long sizeCount = 0;

		int breakCnt = 0;
		int breakCntMax = intervalCnt;

		foreach ( string fileId in checkFileSet )
		{
			// The existence check can choose a file first; the hash check runs only for files not
			// yet chosen.
			bool add = false;

			//	localの存在チェック
			if (fileCheck)
			{
				// For a group, any missing member selects the whole group.
				if (fileId.StartsWith("group/"))
				{
					string[] groupFiles = SingletonMonoBehaviour<dbEncryptFileMap>.instance.GetGroupedFileID(fileId);

					for (int i = 0; i < groupFiles.Length; i++)
					{
						string dokantPath = ExternalUtil.CreateFullpath(groupFiles[i], eLOAD_PATH.DOKAN_PATH, false);
						if (!File.Exists(dokantPath))
						{
							add = true;
							break;
						}
					}
				}
				else
				{
					string dokantPath = ExternalUtil.CreateFullpath(fileId, eLOAD_PATH.DOKAN_PATH, false);
					if (!File.Exists(dokantPath))
					{
						add = true;
					}
				}
			}

			//	ハッシュ検証
			if (verify && !add)
			{
				// Group members are hashed after mapping back to their local ids, and a missing
				// member also selects the group.
				if (fileId.StartsWith("group/"))
				{
					string[] groupFiles = SingletonMonoBehaviour<dbEncryptFileMap>.instance.GetGroupedFileID(fileId);
					for (int i = 0; i < groupFiles.Length; i++)
					{
						// DokantPath取得
						string checkFilePath = ExternalUtil.CreateFullpath(groupFiles[i], eLOAD_PATH.DOKAN_PATH, false);
						if (File.Exists(checkFilePath))
						{
							if (!verifyFileHash(fidUtil(groupFiles[i])))
							{
								add = true;
								break;
							}
						}
						else // 存在すらしてないときもエラーにして下の方に統一
						{
							add = true;
							break;
						}
					}
				}
				else
				{
					// A single file is hashed under the local id that GetReversePath returns.
					var srcPath = SingletonMonoBehaviour<dbEncryptFileMap>.instance.GetReversePath(fileId);
					if (!verifyFileHash(srcPath))
					{
						add = true;
					}
				}
			}

			if (add)
			{
				TargetFileInfoStruct targetFile;
				// Chosen names are kept even when they are absent from the manifest; they just add
				// no size.
				if (updateFileListDict.TryGetValue(fileId, out targetFile))
				{
					sizeCount += targetFile.fileSize;
				}

				retSet.Add(fileId);
			}

			// forを処理単位にする。
			breakCnt++;
			// With intervalCnt at 0 or below the test holds every time, so the loop yields after
			// each file.
			if (breakCnt >= breakCntMax)
			{
				breakCnt = 0;
				yield return 0;
			}
		}

		ret.fileSet = retSet;
		ret.amountSize = sizeCount;
		ret.error = false;

		yield return 0;	// 最後のエラー表示をするため1フレーム待機

		if (callback != null)
		{
			callback(ret);
		}
	}

	public void StartDelete(Action<int> callback)
	{
		// Removes the local copies of manifest entries flagged N; the manifest must be loaded.
		StartCoroutine(DeleteListerFilesCoroutine(callback));
	}

	IEnumerator DeleteListerFilesCoroutine(Action<int> callback)
	{
		int yieldCount = 0;
		int yieldCountMax = 100;

		// 削除
		yieldCount = yieldCountMax;
		foreach (var kvp in updateFileListDict)
		{
			// Only deletions count toward the yield, so one frame handles up to 100 of them.
			if (kvp.Value.valid.Equals("N"))
			{
				string fullpath = ExternalUtil.CreateFullpath(kvp.Key, eLOAD_PATH.DOKAN_PATH, false);

				LocalFileUtil.Delete(fullpath);

				yieldCount--;
				if (yieldCount <= 0)
				{
					yieldCount = yieldCountMax;
					yield return 0;
				}
			}
		}

		if (callback != null)
		{
			// Always reports 0.
			callback(0);
		}
	}

	public void blockingOff()
	{
		// Called after the user answers an error dialog; the held download run then requests the
		// current file again.
		blocking = false;
	}
	/// <summary>
	/// Runs the resumable ordered download. The list is expected in manifest order from
	/// getSortedDownloadFileList, since the saved index counts positions in it.
	/// </summary>
	public void StartUpdateDownload(List<string> sortedFileIdList, Action<ConnectState, FileSynchronizeErrorReason, string> callback,
			bool syncUnzip = true, bool retryUI = true, eLOAD_FILEMAP priority = eLOAD_FILEMAP.MAX, int intervalCount = 1)
	{
		SyncListedFilesArgumentStruct arg = new SyncListedFilesArgumentStruct();

		arg.fileIdSet = null;
		arg.syncUnzip = syncUnzip;
		arg.afterVerify = false;
		arg.retryUI = retryUI;
		arg.priority = priority;
		arg.callback = callback;
		// Fixed at 1, so the resume index is updated and a frame is yielded after every file.
		arg.intervalCount = 1;
		retrying = false;

		StartCoroutine(SyncListedFilesUpdateCoroutine(arg, sortedFileIdList, callback));
	}

	private IEnumerator SyncListedFilesUpdateCoroutine(SyncListedFilesArgumentStruct arg, List<string> sortedTargetFileId, Action<ConnectState, FileSynchronizeErrorReason, string> callback)
	{
		// -1 selects the global resume index; any other value selects the per-map slot.
		int assetLoadIdx = -1;
		if (arg.priority != eLOAD_FILEMAP.MAX)
		{
			assetLoadIdx = (int)arg.priority;
		}

		int progressIdx = 0;
		if (assetLoadIdx < 0)
		{
			progressIdx = (int)SingletonMonoBehaviour<SessionMng>.instance.persistentData.assetVersionDownloadingIndex;
		}
		else
		{
			progressIdx = (int)SingletonMonoBehaviour<SessionMng>.instance.persistentData.fmADownloadingIndex[assetLoadIdx];
		}

		progressCur = 0;			// 総数でカウント
		progressMax = sortedTargetFileId.Count;

		int yieldCount = arg.intervalCount;

		amountDownloadedFileSize = 0;	// すでに終了しているファイルの容量を足しこんで初期化
		// Files before the saved index count as done: index 3 adds the sizes of files 0, 1 and 2,
		// and the download starts with file 3. Each of those names must be in the manifest,
		// because the indexer throws KeyNotFoundException otherwise.
		for (int i = 0; i < progressIdx; i++)
		{
			progressCur++;
			amountDownloadedFileSize += updateFileListDict[sortedTargetFileId[i]].fileSize;
		}

		for (int i = progressIdx; i < sortedTargetFileId.Count; i++)
		{
			FileDownloadWorkStruct work = new FileDownloadWorkStruct();
			string fileName = sortedTargetFileId[i];	// fileId == fileName
			long targetFileSize = 0;
			// Free space needed is the file map size of the local copy, plus
			// STOREGE_REMAIN_MARGIN, plus the download size. A name not in the manifest is skipped
			// with no request.
			if (updateFileListDict.ContainsKey(fileName))
			{
				currentFileInfo = updateFileListDict[fileName];
				var fileId = SingletonMonoBehaviour<dbEncryptFileMap>.instance.GetReversePath(fileName);
				targetFileSize += SingletonMonoBehaviour<dbEncryptFileMap>.instance.GetFileSize(fileId) + GAMEDEFINE.STOREGE_REMAIN_MARGIN;
				targetFileSize += currentFileInfo.fileSize;
				work.retryCount = 1;
			}
			else
			{
				work.retryCount = 0;	// そもそも存在しないファイル
			}

			retrying = false;
			// work is captured by the callbacks below, so their writes to waitWWW and retryCount
			// are what end the wait and this loop.
			while (work.retryCount > 0)
			{
				// Free space is checked on every attempt, so a retry can go ahead once the user
				// has freed space.
				if (EarthUtil.checkStoreAvailable(targetFileSize))
				{
					string url = domain + fileName;
					wwwCount++;
					blocking = false;	
					work.waitWWW = true;
					callWwwRequest(url, 0, 0, (err, www) =>
					{
						wwwCount--;
						bool reportDialog = false;
						ConnectState errorState = ConnectState.ERROR;
						FileSynchronizeErrorReason errorReason = FileSynchronizeErrorReason.OTHER;

						if (err)
						{
							reportDialog = true;
							errorState = ConnectState.ERR_NET_WORK;
							errorReason = FileSynchronizeErrorReason.OTHER;
						}
						else
						{
							try
							{
								// Counted as soon as the body arrives, before storing or
								// extraction.
								amountDownloadedFileSize += updateFileListDict[fileName].fileSize;

								string fullpath = ExternalUtil.CreateCacheFullpath(fileName, eLOAD_PATH.DOKAN_PATH);	// 一時ディレクトリに保存して解凍終了後に置き換え

								byte[] streamBinary = null;
								if (fullpath != null)
								{
									streamBinary = www.bytes;

									// パスにファイルがあったら削除
									if (File.Exists(fullpath))
									{
										// An old cache copy is removed before the new body is
										// written.
										LocalFileUtil.Delete(fullpath);
									}
									// Creates the parent folder, everything before the last slash,
									// in case it does not exist yet.
									int idx = fullpath.LastIndexOf("/");
									if (idx > -1)
									{
										string dirPath = fullpath.Substring(0, idx);
										LocalFileUtil.makeDir(dirPath);
									}
									LocalFileUtil.StoreFile(fullpath, streamBinary);
									extractFileCount++;
									SingletonMonoBehaviour<FileExtractor>.instance.RequestExtract(fileName, (extructErr) =>
									{
										extractFileCount--;
										// With retryUI, a failed extraction holds the run for
										// blockingOff. Without it, waitWWW is cleared and the same
										// file is requested again straight away.
										if (extructErr)
										{
											if (arg.retryUI)
											{
												blocking = true;
											}
											callEndCallback(arg, ConnectState.ERROR, FileSynchronizeErrorReason.EXTRACT_FAIL, fileName);
										}
										else
										{
											work.retryCount = 0;
										}
										work.waitWWW = false;
									}, arg.syncUnzip);
								}
								else
								{
									//	ファイルパス生成に失敗
									reportDialog = true;
									errorState = ConnectState.ERROR;
									errorReason = FileSynchronizeErrorReason.PATH_IS_NULL;
								}
							}
							catch
							{
								reportDialog = true;
								errorState = ConnectState.ERROR;
								errorReason = FileSynchronizeErrorReason.EXCEPTION;
							}
						}
						// Network, path and exception errors are reported through the run's
						// callback while the run keeps going, so the caller can get several errors
						// and still a final SUCCESS.
						if(reportDialog)
						{
							if (arg.retryUI)
							{
								blocking = true;
							}
							callEndCallback(arg, errorState, errorReason, fileName);
							work.waitWWW = false;
						}
					}, currentFileInfo.fileSize);
				}
				else
				{
					// Low storage is reported without any request. With retryUI the run waits for
					// blockingOff and then checks the space again.
					if (arg.retryUI)
					{
						blocking = true;
					}
					callEndCallback(arg, ConnectState.ERROR, FileSynchronizeErrorReason.STORAGE_SPACE_LOW, fileName);
				}

				while (work.waitWWW || blocking)
				{
					if (blocking)
					{
						retrying = true;
					}
					yield return 0;
				}
			}

			if (arg.retryUI)
			{
				// Closes the error dialog once the file has been fetched.
				Earth.Dialog.DispOffError();
			}

			while( wwwCount >= wwwMax ) {
				yield return 	0;
			}

			yieldCount--;
			if( yieldCount <= 0 ) {
				yieldCount	= arg.intervalCount;
				if (assetLoadIdx < 0)
				{
					// Stores the index of the file just finished, so a resumed run fetches that
					// file again.
					SingletonMonoBehaviour<SessionMng>.instance.persistentData.assetVersionDownloadingIndex = (uint)i;
				}
				else
				{
					SingletonMonoBehaviour<SessionMng>.instance.persistentData.fmADownloadingIndex[assetLoadIdx] = (uint)i;
				}

				// Saved only when i is a multiple of 5. If index 10 was saved and the run stops at
				// file 13, it resumes from 10.
				if (i % 5 == 0)
				{
					SingletonMonoBehaviour<SessionMng>.instance.persistentData.Save();	//	ダウンロード途中に、アプリが死ぬと途中までの再ダウンロードが必要にになるので5個おきに保存。
				}
				yield return 0;
			}

			if (progressCur >= progressMax)
			{
				break;
			}

			progressCur++;
		}

		// Extractions still running must finish before success is reported.
		while (extractFileCount > 0)
		{
			yield return 0;
		}

		// Success is reported with an empty name once every listed file is done.
		callEndCallback(arg, ConnectState.SUCCESS, FileSynchronizeErrorReason.OTHER, string.Empty);
	}

    //------------------------------------------------------------------------
	public void StartDownload(HashSet<string> fileIdSet, Action<ConnectState, FileSynchronizeErrorReason, string> callback,
			bool syncUnzip = true, bool retryUI = true, bool compareServerList = false, int intervalCount = 1)
	{
		// Runs an unordered download of a set, with no resume position.
		SyncListedFilesArgumentStruct arg = new SyncListedFilesArgumentStruct();

		arg.fileIdSet = fileIdSet;
		arg.syncUnzip = syncUnzip;
		arg.afterVerify = false;
		arg.retryUI = retryUI;
		arg.compareServer = compareServerList;
		arg.callback = callback;
		// Fixed at 1, as in StartUpdateDownload.
		arg.intervalCount = 1;
		retrying = false;

		StartCoroutine(SyncListedFilesCoroutine(arg, callback));
	}

	//------------------------------------------------------------------------
	// ビギニング以外ではこっちを使用
	private IEnumerator SyncListedFilesCoroutine(SyncListedFilesArgumentStruct arg, Action<ConnectState, FileSynchronizeErrorReason, string> callback)
	{
		progressCur = 0;			// 総数でカウント
		// Files are taken in the set's enumeration order.
		progressMax = arg.fileIdSet.Count;
		int yieldCount = arg.intervalCount;
		amountDownloadedFileSize = 0;
		foreach (string fileName in arg.fileIdSet)
		{
			FileDownloadWorkStruct work = new FileDownloadWorkStruct();
			long targetFileSize = 0;
			if (updateFileListDict.ContainsKey(fileName))
			{
				currentFileInfo = updateFileListDict[fileName];
				var fileId = SingletonMonoBehaviour<dbEncryptFileMap>.instance.GetReversePath(fileName);
				targetFileSize += SingletonMonoBehaviour<dbEncryptFileMap>.instance.GetFileSize(fileId) + GAMEDEFINE.STOREGE_REMAIN_MARGIN;
				targetFileSize += currentFileInfo.fileSize;
				work.retryCount = 1;
			}
			else
			{
				work.retryCount = 0;	// そもそも存在しないファイル
			}

			while (work.retryCount > 0)
			{

				if (EarthUtil.checkStoreAvailable(targetFileSize))
				{
					string url = domain + fileName;
					wwwCount++;
					blocking = false;
					work.waitWWW = true;
					callWwwRequest(url, 0, 0, (err, www) =>
					{
						wwwCount--;
						bool reportDialog = false;
						ConnectState errorState = ConnectState.ERROR;
						FileSynchronizeErrorReason errorReason = FileSynchronizeErrorReason.OTHER;

						if (err)
						{
							reportDialog = true;
							errorState = ConnectState.ERR_NET_WORK;
							errorReason = FileSynchronizeErrorReason.OTHER;
						}
						else
						{
							try
							{
								amountDownloadedFileSize += updateFileListDict[fileName].fileSize;	// ダウンロード済みサイズにリクエストのファイルサイズ追加

								string fullpath = ExternalUtil.CreateCacheFullpath(fileName, eLOAD_PATH.DOKAN_PATH);	// 一時ディレクトリに保存して解凍終了後に置き換え

								byte[] streamBinary = null;
								if (fullpath != null)
								{
									streamBinary = www.bytes;

									// パスにファイルがあったら削除
									if (File.Exists(fullpath))
									{
										LocalFileUtil.Delete(fullpath);
									}
									int idx = fullpath.LastIndexOf("/");
									if (idx > -1)
									{
										string dirPath = fullpath.Substring(0, idx);
										LocalFileUtil.makeDir(dirPath);
									}
									LocalFileUtil.StoreFile(fullpath, streamBinary);
									// Adds the stored byte count rather than the manifest size.
									downloadSizeCur += streamBinary.Length;
									extractFileCount++;
									SingletonMonoBehaviour<FileExtractor>.instance.RequestExtract(fileName, (extructErr) =>
									{
										extractFileCount--;
										if (extructErr)
										{
											// Unlike StartUpdateDownload, a failed extraction here
											// holds the run for blockingOff whether or not retryUI
											// is set.
											blocking = true;
											callEndCallback(arg, ConnectState.ERROR, FileSynchronizeErrorReason.EXTRACT_FAIL, fileName);
										}
										else
										{
											work.retryCount = 0;
										}
										work.waitWWW = false;
									}, arg.syncUnzip);
								}
								else
								{
									//	ファイルパス生成に失敗
									reportDialog = true;
									errorState = ConnectState.ERROR;
									errorReason = FileSynchronizeErrorReason.PATH_IS_NULL;
								}
							}
							catch
							{
								reportDialog = true;
								errorState = ConnectState.ERROR;
								errorReason = FileSynchronizeErrorReason.EXCEPTION;
							}
						}
						if (reportDialog)
						{
							if (arg.retryUI)
							{
								blocking = true;
							}
							callEndCallback(arg, errorState, errorReason, fileName);
							work.waitWWW = false;
						}
					}, currentFileInfo.fileSize);
				}
				else
				{
					// Low storage also holds the run for blockingOff regardless of retryUI.
					blocking = true;
					callEndCallback(arg, ConnectState.ERROR, FileSynchronizeErrorReason.STORAGE_SPACE_LOW, fileName);
				}

				while (work.waitWWW || blocking)
				{
					if (blocking)
					{
						retrying = true;
					}
					yield return 0;
				}
			}

			while (wwwCount >= wwwMax)
			{
				yield return 0;
			}

			yieldCount--;
			if (yieldCount <= 0)
			{
				yieldCount = arg.intervalCount;
				// The global index is only counted up here, one per file, and saved each time; it
				// is not a position in an ordered list.
				SingletonMonoBehaviour<SessionMng>.instance.persistentData.assetVersionDownloadingIndex++;
				SingletonMonoBehaviour<SessionMng>.instance.persistentData.Save();
				yield return 0;
			}
			progressCur++;
		}

		// ダウンロードが終了するまで待機
		while (extractFileCount > 0)
		{
			yield return 0;
		}
		callEndCallback(arg, ConnectState.SUCCESS, FileSynchronizeErrorReason.OTHER, string.Empty);
	}
}
