/*
 * Runs the asset downloads on top of AssetSynchronizer, mostly from one long-lived coroutine.
 * CoroutineDownload fetches the server file list, then the file map's own files, loads the map,
 * checks every priority and fetches dbm. After that it loops forever, taking priorities from the
 * front of m_queue, but only while not suspended and while no plan is being computed.
 * SetAdditionalPriority and DownloadByPriority rebuild that queue through CoroutineSetQueue, and
 * SuspendRelease or WaitDownload let the loop go on. m_loaded and m_needFiles are filled by
 * CoroutineCheckPriority and cleared by CoroutineDownloadPriority or AllFilesDownload, and
 * m_realtime answers ExternalMng's per-file callbacks.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using Earth;

/// <summary>
/// 起動時のダウンロード手順。AssetSynchronizer の上で、ファイル一覧の取得、難読化ファイルマップの取得と読み込み、
/// dbm の取得までを起動時に行い、残りの優先度（eLOAD_FILEMAP）ごとのファイルはタイトルで確認を取ってから
/// （SuspendRelease で）順に取得する。ExternalMng のリアルタイムダウンロードもここで受ける。
/// </summary>
public class AssetDownloader : SingletonMonoBehaviour<AssetDownloader>
{
	/// <summary>
	/// ファイルマップの読み込み名。ExternalUtil.IsEncryptFileMap が管理ファイルと判定し、難読化後のパスに置き換える。
	/// </summary>
	private const string FILEMAP_NAME = "cacheEncryptFileMap";

	/// <summary>一覧の確認で何ファイルごとに１フレーム待つか</summary>
	private const int CHECK_INTERVAL = 100;

	/// <summary>
	/// ダウンロード対象の総サイズ。負の間は対象の計算中（初期化前）。
	/// </summary>
	public long amountDownloadFileSize = -1;

	/// <summary>予定したダウンロードがすべて終わったか</summary>
	public bool isFinishDownload = false;

	/// <summary>今回の予定のうち、終わった優先度のファイルのサイズ</summary>
	private long m_downloadedSize = 0;
	/// <summary>サーバーにある全ファイルのサイズ（RefreshServerUpdateInfo で更新）</summary>
	private long m_serverUpdateAssetFileSize = 0;

	/// <summary>優先度ごとの取得済みフラグ</summary>
	private bool[] m_loaded = null;
	/// <summary>優先度ごとの取得が必要なファイル（計算済みのもの）</summary>
	private Dictionary<eLOAD_FILEMAP, HashSet<string>> m_needFiles = new Dictionary<eLOAD_FILEMAP, HashSet<string>>();
	/// <summary>取得予定の優先度（先頭から順に取得する）</summary>
	private List<eLOAD_FILEMAP> m_queue = new List<eLOAD_FILEMAP>();
	/// <summary>DownloadByPriority で割り込んだ優先度</summary>
	private eLOAD_FILEMAP m_priority = eLOAD_FILEMAP.NUM;

	/// <summary>ファイル一覧とファイルマップの準備ができたか</summary>
	private bool m_ready = false;
	/// <summary>予定の取得を止めているか（タイトルの確認待ち）</summary>
	private bool m_suspend = true;
	/// <summary>予定を計算し直している間は取得を始めない</summary>
	private int m_planning = 0;
	/// <summary>優先度を取得中か</summary>
	private bool m_downloading = false;
	/// <summary>リアルタイムダウンロード中のファイル（値：終了したか）</summary>
	private Dictionary<string, bool> m_realtime = new Dictionary<string, bool>();

	/// <summary>ダウンロード済みファイルのサイズの総和（取得中の優先度の分を含む）</summary>
	public long downloadedFileSize
	{
		// Completed priorities live in m_downloadedSize, and the synchronizer's running count is
		// added only while a priority is in progress. For example, 300 finished plus 50 in
		// progress reads 350.
		get
		{
			long size = m_downloadedSize;
			if (m_downloading)
			{
				size += SingletonMonoBehaviour<AssetSynchronizer>.instance.amountDownloadedFileSize;
			}
			return size;
		}
	}

	/// <summary>
	/// m_loaded is sized to the smaller of the enum count and fmAVersion's length, so every index
	/// that passes a check against m_loaded is also valid for fmAVersion. SessionMng's
	/// persistentData must already exist when this Awake runs.
	/// </summary>
	protected override void Awake()
	{
		base.Awake();
		// 優先度ごとの保存場所（PersistentData.fmAVersion など）の数を超えない
		m_loaded = new bool[Mathf.Min((int)eLOAD_FILEMAP.NUM, SingletonMonoBehaviour<SessionMng>.instance.persistentData.fmAVersion.Length)];
	}

	/// <summary>
	/// Replaces whatever begin and end callbacks ExternalMng held; real-time downloads are answered
	/// by this component from its first frame on.
	/// </summary>
	void Start()
	{
		// ExternalMngで見つからなかったファイルはここで１つずつ取得する
		SingletonMonoBehaviour<ExternalMng>.instance.cbDownloadBegin = BeginRealtimeDownload;
		SingletonMonoBehaviour<ExternalMng>.instance.cbDownloadEnd = IsEndRealtimeDownload;
	}

	//------------------------------------------------------------------------
	// 起動時
	//------------------------------------------------------------------------
	/// <summary>
	/// 起動時のダウンロード。ファイル一覧、ファイルマップ、dbm を取得し、残りは SuspendRelease まで待つ。
	/// </summary>
	public void Download()
	{
		// Returns at once; callers watch isFinishDownload, IsAssetLoaded or WaitDownload for
		// progress.
		StartCoroutine(CoroutineDownload());
	}

	private IEnumerator CoroutineDownload()
	{
		// m_suspend starts true, so the queue loop at the end of this coroutine waits for
		// SuspendRelease or WaitDownload.
		isFinishDownload = false;
		m_suspend = true;

		// ファイル一覧
		yield return StartCoroutine(CoroutineRefreshFileList());

		// ファイルマップ（dbEncryptFileMap.Initialize が自分のパスだけを優先度に登録している）
		for (int i = 0; i < m_loaded.Length; i++)
		{
			// Priorities with no registered files are skipped. Passing false means hashes are
			// checked only when the stored version for that priority differs from the one being
			// downloaded.
			HashSet<string> set = SingletonMonoBehaviour<dbEncryptFileMap>.instance.GetPriorityMap((eLOAD_FILEMAP)i);
			if (set == null || set.Count == 0)
			{
				continue;
			}
			// サーバーのバージョンが上がっていれば取り直す
			yield return StartCoroutine(CoroutineCheckPriority((eLOAD_FILEMAP)i, false));
			yield return StartCoroutine(CoroutineDownloadPriority((eLOAD_FILEMAP)i));
		}
		// The full map can be read only after its own files are present. m_ready releases
		// CoroutinePlan, CoroutinePriority and CoroutineAllFilesDownload, which all wait for it.
		SingletonMonoBehaviour<dbEncryptFileMap>.instance.LoadCache(FILEMAP_NAME);
		m_ready = true;

		// 取得済みの優先度を調べる
		for (int i = 0; i < m_loaded.Length; i++)
		{
			// Second pass over every priority, now against the full map, so m_loaded and
			// m_needFiles describe everything still missing.
			yield return StartCoroutine(CoroutineCheckPriority((eLOAD_FILEMAP)i, false));
		}

		// マスターデータはタイトルより前に必要
		yield return StartCoroutine(CoroutineDownloadPriority(eLOAD_FILEMAP.dbm));

		// 残りは予定が立ってSuspendReleaseされてから
		while (true)
		{
			// Idles a frame while suspended, while a plan is being computed, or while nothing is
			// queued. The loop never exits, so it runs for the component's lifetime.
			if (m_suspend || m_planning > 0 || m_queue.Count == 0)
			{
				yield return null;
				continue;
			}
			// The head of the queue is downloaded, then removed by value, and
			// CoroutineDownloadPriority returns at once for a priority that is already loaded.
			eLOAD_FILEMAP priority = m_queue[0];
			yield return StartCoroutine(CoroutineDownloadPriority(priority));
			m_queue.Remove(priority);
			// Once the interrupting priority has been fetched it is forgotten, so a later
			// CancelDownloadByPriority has nothing to remove.
			if (priority == m_priority)
			{
				m_priority = eLOAD_FILEMAP.NUM;
			}
			// Finished only when the queue drains here; CoroutineSetQueue and
			// CancelDownloadByPriority also set the flag from the queue length.
			if (m_queue.Count == 0)
			{
				isFinishDownload = true;
			}
		}
	}

	/// <summary>
	/// サーバーのファイル一覧を取得する。失敗したら少し待って取り直す。
	/// </summary>
	private IEnumerator CoroutineRefreshFileList()
	{
		// Retries every 3 seconds until the list request reports SUCCESS; the error code passed to
		// the callback is not used.
		while (true)
		{
			bool wait = true;
			ConnectState result = ConnectState.CONNECTING;
			SingletonMonoBehaviour<AssetSynchronizer>.instance.refreshUpdateFileList((ConnectState state, int code) =>
			{
				result = state;
				wait = false;
			});
			while (wait)
			{
				yield return null;
			}
			if (result == ConnectState.SUCCESS)
			{
				yield break;
			}
			yield return new WaitForSeconds(3f);
		}
	}

	/// <summary>
	/// 優先度のファイルのうち取得が必要なものを調べる。バージョンが上がっていればハッシュも確かめる。
	/// 必要なファイルが無ければ取得済みにする。
	/// </summary>
	private IEnumerator CoroutineCheckPriority(eLOAD_FILEMAP priority, bool verify)
	{
		// Callers pass values below m_loaded.Length, so this index is valid for m_loaded and
		// fmAVersion.
		int pIdx = (int)priority;
		HashSet<string> set = SingletonMonoBehaviour<dbEncryptFileMap>.instance.GetPriorityMap(priority);
		// A priority with no files in the map counts as loaded.
		if (set == null || set.Count == 0)
		{
			m_needFiles.Remove(priority);
			m_loaded[pIdx] = true;
			yield break;
		}

		PersistentData persistentData = SingletonMonoBehaviour<SessionMng>.instance.persistentData;
		// For example, fmAVersion[3] = 10 while 11 is being downloaded makes versionUp true, so
		// getDownloadFileSet also verifies hashes.
		bool versionUp = persistentData.fmAVersion[pIdx] != persistentData.assetVersionDownloading;

		bool wait = true;
		AssetSynchronizer.DownloadFilesStruct result = default(AssetSynchronizer.DownloadFilesStruct);
		SingletonMonoBehaviour<AssetSynchronizer>.instance.getDownloadFileSet(set, verify || versionUp, true, CHECK_INTERVAL, (AssetSynchronizer.DownloadFilesStruct ret) =>
		{
			result = ret;
			wait = false;
		});
		while (wait)
		{
			yield return null;
		}

		// Nothing missing: the priority is marked loaded, and a changed version is recorded and
		// saved so the next start skips the hash check. Otherwise the missing set replaces any
		// earlier one.
		if (result.fileSet.Count == 0)
		{
			m_needFiles.Remove(priority);
			m_loaded[pIdx] = true;
			if (versionUp)
			{
				persistentData.fmAVersion[pIdx] = persistentData.assetVersionDownloading;
				persistentData.Save();
			}
		}
		else
		{
			m_needFiles[priority] = result.fileSet;
			m_loaded[pIdx] = false;
		}
	}

	/// <summary>
	/// 優先度の必要なファイルを取得する。取得に失敗したら確認ダイアログを出して取り直す。
	/// </summary>
	private IEnumerator CoroutineDownloadPriority(eLOAD_FILEMAP priority)
	{
		int pIdx = (int)priority;
		HashSet<string> files;
		// Leaves without downloading when the index is out of range, the priority is already
		// loaded, or no missing set was computed. dbm takes this path when the check found nothing
		// missing.
		if (pIdx < 0 || m_loaded.Length <= pIdx || m_loaded[pIdx] || !m_needFiles.TryGetValue(priority, out files))
		{
			yield break;
		}

		AssetSynchronizer synchronizer = SingletonMonoBehaviour<AssetSynchronizer>.instance;
		PersistentData persistentData = SingletonMonoBehaviour<SessionMng>.instance.persistentData;

		// 必要なファイルだけを渡すので、中断位置は毎回先頭から
		persistentData.fmADownloadingVersion[pIdx] = persistentData.assetVersionDownloading;
		persistentData.fmADownloadingIndex[pIdx] = 0;

		List<string> sortedList = synchronizer.getSortedDownloadFileList(files);
		// Size is taken before the download so it can be added to m_downloadedSize afterwards.
		long size = synchronizer.getDownloadFileSize(files);

		// While true, downloadedFileSize includes the synchronizer's progress, and
		// CoroutineSetQueue and CoroutineAllFilesDownload wait.
		m_downloading = true;
		bool finish = false;
		// Any state other than SUCCESS opens the retry dialog and leaves finish false, so the loop
		// below keeps polling until a later SUCCESS.
		synchronizer.StartUpdateDownload(sortedList, (ConnectState state, FileSynchronizeErrorReason reason, string fileName) =>
		{
			if (state == ConnectState.SUCCESS)
			{
				finish = true;
				return;
			}
			AskRetry();
		}, true, true, priority);

		while (!finish)
		{
			yield return null;
		}
		m_downloading = false;

		// Bookkeeping happens only after success: the size is counted, the missing set dropped and
		// the priority marked loaded.
		synchronizer.finish(priority, false, false);
		m_downloadedSize += size;
		m_needFiles.Remove(priority);
		m_loaded[pIdx] = true;
	}

	/// <summary>
	/// 止まっている取得は、答えを待ってから同じファイルを取り直す。取り直さなければタイトルからやり直す。
	/// </summary>
	private void AskRetry()
	{
		// Retrying releases the synchronizer's block so the same files are requested again;
		// declining resets to boot mode and soft-resets.
		Dialog.ErrorRetry("APP_ERR_CONNECT_2", eMsgKind.SYSTEM_ERROR_CONTINUE, delegate(bool retry)
		{
			if (retry)
			{
				SingletonMonoBehaviour<AssetSynchronizer>.instance.blockingOff();
			}
			else
			{
				Scene.InitializeBootMode();
				EarthUtil.SoftResetImmediate();
			}
		});
	}

	//------------------------------------------------------------------------
	// 予定
	//------------------------------------------------------------------------
	/// <summary>
	/// タイトルで取得する予定を立てる。追加パック以外のまだ取得していない優先度と、指定された追加パック。
	/// 計算が終わるまで amountDownloadFileSize は負のまま。取得は SuspendRelease で始まる。
	/// </summary>
	public void SetAdditionalPriority(eLOAD_FILEMAP[] additional)
	{
		// The order matters: -1 tells the UI sizes are being computed, and m_planning is raised
		// before the coroutine starts so the download loop cannot take from the old queue
		// meanwhile. CoroutinePlan lowers it again when done.
		amountDownloadFileSize = -1;
		m_suspend = true;
		m_planning++;
		StartCoroutine(CoroutinePlan(additional));
	}

	private IEnumerator CoroutinePlan(eLOAD_FILEMAP[] additional)
	{
		while (!m_ready)
		{
			yield return null;
		}

		// The queue is every unloaded non-pack priority in index order, then each in-range,
		// unloaded, not yet queued additional entry in the order given. For example, with six
		// priorities, packs {4,5} and 0 and 1 loaded, the queue is 2,3; additional [5,3] makes it
		// 2,3,5.
		HashSet<int> packs = GetPackPriorities();
		List<eLOAD_FILEMAP> queue = new List<eLOAD_FILEMAP>();
		for (int i = 0; i < m_loaded.Length; i++)
		{
			if (!packs.Contains(i) && !m_loaded[i])
			{
				queue.Add((eLOAD_FILEMAP)i);
			}
		}
		if (additional != null)
		{
			for (int i = 0; i < additional.Length; i++)
			{
				int pIdx = (int)additional[i];
				if (0 <= pIdx && pIdx < m_loaded.Length && !m_loaded[pIdx] && !queue.Contains(additional[i]))
				{
					queue.Add(additional[i]);
				}
			}
		}

		yield return StartCoroutine(CoroutineSetQueue(queue));
		m_planning--;
	}

	/// <summary>
	/// 予定を置き換え、合計サイズと件数を出す。
	/// </summary>
	private IEnumerator CoroutineSetQueue(List<eLOAD_FILEMAP> queue)
	{
		// 取得中の優先度が終わってから
		while (m_downloading)
		{
			yield return null;
		}

		// Sums size and file count over queued priorities that have a missing set; a priority
		// without one adds nothing.
		long amount = 0;
		int count = 0;
		for (int i = 0; i < queue.Count; i++)
		{
			HashSet<string> files;
			if (m_needFiles.TryGetValue(queue[i], out files))
			{
				amount += SingletonMonoBehaviour<AssetSynchronizer>.instance.getDownloadFileSize(files);
				count += files.Count;
			}
		}

		// The old plan is replaced, downloaded size restarts at zero, and progress counters are
		// reset. amountDownloadFileSize is written last, so a non-negative value means the plan is
		// complete.
		m_queue = queue;
		m_downloadedSize = 0;
		isFinishDownload = (m_queue.Count == 0);

		AssetSynchronizer synchronizer = SingletonMonoBehaviour<AssetSynchronizer>.instance;
		synchronizer.progressCur = 0;
		synchronizer.progressMax = count;
		amountDownloadFileSize = amount;
	}

	/// <summary>
	/// 追加パック（variable の DL_n_FILEMAP）の優先度。起動時の予定には入れない。
	/// </summary>
	private HashSet<int> GetPackPriorities()
	{
		HashSet<int> packs = new HashSet<int>();
		if (!SingletonMonoBehaviour<dbVariableMast>.IsInstance())
		{
			return packs;
		}
		// Packs are numbered from 2; DL_CNT = 3 reads DL_2_FILEMAP, DL_3_FILEMAP and DL_4_FILEMAP,
		// and DL_CNT = 0 reads none. Without the variable master the set is empty, so every
		// unloaded priority gets planned.
		int DL_START = 2;
		int DL_LAST = DL_START + SingletonMonoBehaviour<dbVariableMast>.instance.GetInt("DL_CNT", 0) - 1;
		for (int i = DL_START; i <= DL_LAST; i++)
		{
			packs.Add(SingletonMonoBehaviour<dbVariableMast>.instance.GetInt("DL_" + i + "_FILEMAP", 0));
		}
		return packs;
	}

	/// <summary>
	/// 止めていた予定の取得を始める。
	/// </summary>
	public void SuspendRelease()
	{
		// Only clears the flag; the loop still waits while m_planning is above zero.
		m_suspend = false;
	}

	/// <summary>
	/// 優先度を１つ割り込ませる。サイズの計算中は amountDownloadFileSize が負。取得は SuspendRelease で始まる。
	/// </summary>
	public void DownloadByPriority(eLOAD_FILEMAP priority)
	{
		int pIdx = (int)priority;
		// Out-of-range priorities are ignored without touching any state.
		if (pIdx < 0 || m_loaded.Length <= pIdx)
		{
			return;
		}
		amountDownloadFileSize = -1;
		m_suspend = true;
		m_priority = priority;
		m_planning++;
		StartCoroutine(CoroutinePriority(priority));
	}

	private IEnumerator CoroutinePriority(eLOAD_FILEMAP priority)
	{
		while (!m_ready)
		{
			yield return null;
		}
		// The current queue is copied, the priority is taken out and, if unloaded, put at the
		// front, while the others keep their order; [2,3,5] with 5 becomes [5,2,3].
		List<eLOAD_FILEMAP> queue = new List<eLOAD_FILEMAP>(m_queue);
		queue.Remove(priority);
		if (!m_loaded[(int)priority])
		{
			queue.Insert(0, priority);
		}
		yield return StartCoroutine(CoroutineSetQueue(queue));
		// 割り込んだ優先度の分だけを表示する
		HashSet<string> files;
		// Overrides the totals from CoroutineSetQueue so only this priority's size and file count
		// are shown.
		if (m_needFiles.TryGetValue(priority, out files))
		{
			amountDownloadFileSize = SingletonMonoBehaviour<AssetSynchronizer>.instance.getDownloadFileSize(files);
			SingletonMonoBehaviour<AssetSynchronizer>.instance.progressMax = files.Count;
		}
		else
		{
			amountDownloadFileSize = 0;
			SingletonMonoBehaviour<AssetSynchronizer>.instance.progressMax = 0;
		}
		m_planning--;
	}

	/// <summary>
	/// DownloadByPriority で割り込ませた優先度を予定から外す。
	/// </summary>
	public void CancelDownloadByPriority()
	{
		// During a download it is left in the queue and the main loop removes it after it
		// completes; the shown size drops to 0 either way.
		if (m_priority != eLOAD_FILEMAP.NUM && !m_downloading)
		{
			m_queue.Remove(m_priority);
		}
		m_priority = eLOAD_FILEMAP.NUM;
		amountDownloadFileSize = 0;
		isFinishDownload = (m_queue.Count == 0);
	}

	//------------------------------------------------------------------------
	// 状態
	//------------------------------------------------------------------------
	/// <summary>
	/// 優先度のファイルが揃っているか。範囲外（全体など）はすべて揃っているか。
	/// </summary>
	public bool IsAssetLoaded(eLOAD_FILEMAP priority)
	{
		// In range, the priority's own flag decides; any other value, such as NUM, is true only
		// when every flag is true, and true when m_loaded is empty.
		int pIdx = (int)priority;
		if (0 <= pIdx && pIdx < m_loaded.Length)
		{
			return m_loaded[pIdx];
		}
		for (int i = 0; i < m_loaded.Length; i++)
		{
			if (!m_loaded[i])
			{
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// 優先度が揃うまで待つコルーチン。揃っていれば null。
	/// </summary>
	public Coroutine WaitDownload(eLOAD_FILEMAP priority)
	{
		// Already loaded returns null without starting anything.
		if (IsAssetLoaded(priority))
		{
			return null;
		}
		// 止まっていたら取得を始める
		m_suspend = false;
		return StartCoroutine(CoroutineWaitDownload(priority));
	}

	private IEnumerator CoroutineWaitDownload(eLOAD_FILEMAP priority)
	{
		while (!IsAssetLoaded(priority))
		{
			yield return null;
		}
	}

	/// <summary>
	/// 予定の取得がまだ残っているか。
	/// </summary>
	public bool CheckUpdateDownload()
	{
		return !isFinishDownload;
	}

	/// <summary>
	/// 初めてのダウンロードか（まだ一度もアセットを揃えたことが無い）。
	/// </summary>
	public bool CheckFirstDownloaing()
	{
		// An assetVersion of 0 means assets have never been completed.
		return SingletonMonoBehaviour<SessionMng>.instance.persistentData.assetVersion == 0;
	}

	/// <summary>
	/// 途中で止まったダウンロードが残っているか。
	/// </summary>
	public bool CheckDownloadContinue()
	{
		PersistentData persistentData = SingletonMonoBehaviour<SessionMng>.instance.persistentData;
		for (int i = 0; i < m_loaded.Length; i++)
		{
			// A priority counts as interrupted when its saved index is past the start and its
			// completed version differs from the version it was downloading.
			if (persistentData.fmADownloadingIndex[i] > 0 && persistentData.fmAVersion[i] != persistentData.fmADownloadingVersion[i])
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// 取得中のファイルのサイズ。
	/// </summary>
	public long GetCurrentDownlodingFileSize()
	{
		// Returns 0 when no priority download is running.
		if (!m_downloading)
		{
			return 0;
		}
		return SingletonMonoBehaviour<AssetSynchronizer>.instance.currentFileInfo.fileSize;
	}

	/// <summary>
	/// 画面を止めてファイルを取得しているか（リアルタイムダウンロード）。
	/// </summary>
	public bool GetSyncDownloading()
	{
		// True while any real-time entry remains; entries leave only through
		// IsEndRealtimeDownload.
		return m_realtime.Count > 0;
	}

	//------------------------------------------------------------------------
	// 全ファイル
	//------------------------------------------------------------------------
	/// <summary>
	/// サーバーのファイル一覧を取り直し、全ファイルのサイズを返す。
	/// </summary>
	public void RefreshServerUpdateInfo(Action<int> callback)
	{
		StartCoroutine(CoroutineRefreshServerUpdateInfo(callback));
	}

	private IEnumerator CoroutineRefreshServerUpdateInfo(Action<int> callback)
	{
		yield return StartCoroutine(CoroutineRefreshFileList());
		// The callback receives the total as an int, so it is truncated to 32 bits.
		m_serverUpdateAssetFileSize = SingletonMonoBehaviour<AssetSynchronizer>.instance.amountUpdateFileSize;
		if (callback != null)
		{
			callback((int)m_serverUpdateAssetFileSize);
		}
	}

	/// <summary>サーバーにある全ファイルのサイズ</summary>
	public long GetServerUpdateAssetFileSize()
	{
		return m_serverUpdateAssetFileSize;
	}

	/// <summary>手元に無いファイルのサイズ</summary>
	public long GetUpdateAssetFileSize()
	{
		return SingletonMonoBehaviour<AssetSynchronizer>.instance.calcDownloadFileSize();
	}

	/// <summary>
	/// 全ファイルを検証し、壊れているものと無いものを取得する。
	/// </summary>
	/// <param name="onVerifyEnd">検証が終わった時（0）</param>
	/// <param name="onDownloadEnd">取得が終わった時（成功したか）</param>
	public void AllFilesDownload(Action<int> onVerifyEnd, Action<bool> onDownloadEnd)
	{
		StartCoroutine(CoroutineAllFilesDownload(onVerifyEnd, onDownloadEnd));
	}

	private IEnumerator CoroutineAllFilesDownload(Action<int> onVerifyEnd, Action<bool> onDownloadEnd)
	{
		// -1 while verifying; it waits until the file map is ready and no priority download is
		// running.
		amountDownloadFileSize = -1;
		while (!m_ready || m_downloading)
		{
			yield return null;
		}
		AssetSynchronizer synchronizer = SingletonMonoBehaviour<AssetSynchronizer>.instance;

		// 全ファイル（グループはまとめて１つ）
		HashSet<string> allFiles = new HashSet<string>();
		// Grouped entries collapse into one "group/<name>" key, so a whole group counts once
		// toward verifyAsyncMax.
		foreach (entityEncryptFileMap entity in SingletonMonoBehaviour<dbEncryptFileMap>.instance.GetAllItems())
		{
			allFiles.Add(string.IsNullOrEmpty(entity.group) ? entity.fullpath : "group/" + entity.group);
		}

		// 検証（無いファイル、ハッシュの合わないファイル）
		bool wait = true;
		AssetSynchronizer.DownloadFilesStruct result = default(AssetSynchronizer.DownloadFilesStruct);
		synchronizer.verifyAsyncProgress = 0;
		synchronizer.verifyAsyncMax = allFiles.Count;
		synchronizer.getDownloadFileSet(allFiles, true, true, CHECK_INTERVAL, (AssetSynchronizer.DownloadFilesStruct ret) =>
		{
			result = ret;
			wait = false;
		});
		while (wait)
		{
			// Only completion is reported, so progress is held at half while waiting; with 400
			// entries it shows 200, then 400.
			synchronizer.verifyAsyncProgress = synchronizer.verifyAsyncMax / 2;
			yield return null;
		}
		synchronizer.verifyAsyncProgress = synchronizer.verifyAsyncMax;
		if (onVerifyEnd != null)
		{
			onVerifyEnd(0);
		}

		// 取得
		List<string> sortedList = synchronizer.getSortedDownloadFileList(result.fileSet);
		// The verify result gives the total. After the download, downloaded size is set to it, so
		// downloadedFileSize reports the whole amount.
		amountDownloadFileSize = result.amountSize;
		m_downloadedSize = 0;
		m_downloading = true;
		bool finish = false;
		synchronizer.StartUpdateDownload(sortedList, (ConnectState state, FileSynchronizeErrorReason reason, string fileName) =>
		{
			if (state == ConnectState.SUCCESS)
			{
				finish = true;
				return;
			}
			AskRetry();
		}, true, true);
		while (!finish)
		{
			yield return null;
		}
		m_downloading = false;
		m_downloadedSize = amountDownloadFileSize;

		// Every priority is marked loaded and the plan cleared, so the main loop idles;
		// onDownloadEnd is called only with true.
		synchronizer.finishAllDownload();
		for (int i = 0; i < m_loaded.Length; i++)
		{
			m_loaded[i] = true;
		}
		m_needFiles.Clear();
		m_queue.Clear();
		isFinishDownload = true;

		if (onDownloadEnd != null)
		{
			onDownloadEnd(true);
		}
	}

	//------------------------------------------------------------------------
	// リアルタイムダウンロード（ExternalMng）
	//------------------------------------------------------------------------
	private void BeginRealtimeDownload(string filename)
	{
		// The entry starts as false before the request, and the callback marks it finished
		// whatever the result.
		m_realtime[filename] = false;
		AssetSynchronizer synchronizer = SingletonMonoBehaviour<AssetSynchronizer>.instance;
		AssetSynchronizer.FileCheckInfoStruct checkInfo = synchronizer.getCheckInfo(filename, eLOAD_PATH.AUTO);
		// 結果に関わらず終了にする。ExternalMngは取り直した後にもう一度開いて成否を決める
		synchronizer.insertOneFileSync(checkInfo, (ConnectState state, FileSynchronizeErrorReason reason, string name) =>
		{
			m_realtime[filename] = true;
		});
	}

	/// <summary>
	/// An unknown or finished file is removed and reported as ended, so ExternalMng stops polling
	/// it; a running one returns false.
	/// </summary>
	private bool IsEndRealtimeDownload(string filename)
	{
		bool end;
		if (!m_realtime.TryGetValue(filename, out end) || end)
		{
			m_realtime.Remove(filename);
			return true;
		}
		return false;
	}
}
