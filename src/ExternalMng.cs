/*
 * Queues loads of external files (AssetBundle assets, atlas sprites, text files and files read
 * through WWW) and frees them again, all from one endless coroutine started in Start. Each load
 * call finds or creates a shared ExternalFile per path and an ExternalAsset per asset key in
 * m_dictFile, then appends a new ExternalRequest to m_listLoad. The coroutine sorts that list by
 * priority and request order when flagged, handles one request per step, and reports through the
 * request's fields and callback. Unload queues a request into m_listUnload, and each loop pass
 * drains that queue before any load starts. When a file is missing, CoroutineRealtimeDownload runs
 * the download callbacks one at a time, and the load is retried once.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;

public class ExternalMng : SingletonMonoBehaviour<ExternalMng>
{
	/// <summary>
	/// Unload count at which m_runGCUnloadCount is reset, but only if the unload queue is empty at
	/// that moment.
	/// </summary>
	private const int m_runGCUnloadMaxCount = 100;

    /// <summary>
    /// Every file the manager knows, keyed by the relative path passed to the load calls; an entry
    /// is removed only when its last asset is unloaded, or in OnDestroy.
    /// </summary>
    private Dictionary<string, ExternalFile> m_dictFile = null;
	/// <summary>
	/// Pending load requests, taken from the front; they are re-sorted only while m_bSort is set.
	/// </summary>
	private List<ExternalRequest> m_listLoad = null;
	/// <summary>
	/// Requests waiting to be released, handled first in, first out by UnloadFile.
	/// </summary>
	private List<ExternalRequest> m_listUnload = null;
	
	/// <summary>レクエスト順</summary>
	private System.Int32 requestno;
	/// <summary>ソートするか</summary>
	private bool m_bSort;
    /// <summary>
    /// Set each frame by Update once countOpenFile reaches IOS_FILE_AMOUNT_MAX, and read through
    /// IsFileAmountMax.
    /// </summary>
    private bool m_is_file_amount_max;
    /// <summary>
    /// When true, every asset load is synchronous and loads are batched like high-priority ones,
    /// whatever their priority.
    /// </summary>
    private bool m_loadSpeedUp;
    /// <summary>
    /// Set in Awake and not changed elsewhere in this class; it lets queued unloads run in batches
    /// instead of yielding after each one.
    /// </summary>
    private bool m_unloadSpeedUp;
    /// <summary>
    /// Held while one realtime download is running, so other download coroutines wait their turn.
    /// </summary>
    private bool m_lockRealtimeDownload;

    public callbackVerifyFileHash cbVerifyFileHash = null;
	/// <summary>
	/// Both this and cbDownloadEnd must be set for a realtime download to do anything: begin is
	/// called once with the path, then end is polled each frame until it returns true.
	/// </summary>
	public callbackDownloadBegin cbDownloadBegin = null;
	public callbackDownloadEnd cbDownloadEnd = null;


    /// <summary>開いているAssetBundleの数</summary>
    public int countOpenFile = 0;
	/// <summary>ロード待ちリストの数</summary>
	public int countLoadingList = 0;
	/// <summary>読み込み完了しているダウンロード済みファイルの数</summary>
	public int countLoadedFile = 0;
	/// <summary>アンロード待ちリストの数</summary>
	public int countUnloadingList = 0;

	int m_runGCUnloadCount = 0;
	/// <summary>
	/// Open-bundle limit that Update compares against countOpenFile.
	/// </summary>
	int IOS_FILE_AMOUNT_MAX = 240;

  /// <summary>
  /// Only a true argument has an effect; a false argument leaves the flag unchanged, so it cannot
  /// be switched off here.
  /// </summary>
  public void ChangeLoadSpeedUp(bool mode)
  {
    if (mode==true){
      m_loadSpeedUp = mode;
    }
  }

  /// <summary>
  /// True while any release queued by Unload is still waiting for the load coroutine to process it.
  /// </summary>
  public bool IsUnloading()
  {
    return m_listUnload.Count > 0;
  }

    /// <summary>
    /// Creates the collections that the load and unload calls rely on and resets all counters and
    /// callbacks; base.Awake registers this component as the singleton if none is set yet.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();
        m_dictFile = new Dictionary<string, ExternalFile>();
		m_listLoad = new List<ExternalRequest>();
		m_listUnload = new List<ExternalRequest>();
        requestno = 0;
        m_bSort = false;
        m_is_file_amount_max = false;
        m_loadSpeedUp = false;
        m_unloadSpeedUp = true;
        m_lockRealtimeDownload = false;
        
        cbVerifyFileHash = null;
        cbDownloadBegin = null;
        cbDownloadEnd = null;

        countOpenFile = 0;
        countLoadingList = 0;
        countLoadedFile = 0;
		countUnloadingList = 0;
    }

	/// <summary>
	/// Raises the start event.
	/// </summary>
	void Start()
	{
        // コルーチンの処理を開始する
        StartCoroutine(CoroutineLoad());
    }

    /// <summary>
    /// Recomputed every frame, so IsFileAmountMax can lag behind countOpenFile by up to one frame.
    /// </summary>
    void Update()
    {
        // AssetBundleの使用上限かどうか判定
        if (countOpenFile >= IOS_FILE_AMOUNT_MAX)
        {
            m_is_file_amount_max = true;
        }else{
            m_is_file_amount_max = false;
        }
    }
	
	/// <summary>
	/// コルーチンの処理
	/// </summary>
	/// <returns></returns>
	private IEnumerator CoroutineLoad()
	{
		// Never exits. Each pass either releases one queued unload or handles one load request.
		// yieldCnt is shared by both paths and counts 1, 2 … 31; at 31 it resets and yields, so up
		// to 31 quick steps run per frame.
		ExternalRequest exRequest = null;
        AssetBundleRequest abRequest = null;
        int yieldCnt = 0;
		while(true)
		{
			// アンロードしていれば待つ
            if(UnloadFile() && m_unloadSpeedUp)
            {
                // Unloads always come first: with m_unloadSpeedUp the loop goes straight back for
                // the next unload, so no load starts until the unload queue is empty.
                yieldCnt++;
                if(yieldCnt>30){
                    yieldCnt = 0;
                    yield return null;
                }
                continue;
            }

			// ロードしていれば待つ
			if(m_listLoad.Count>0)
			{
                // ソート
                if (m_bSort)
                {
                    // Lower priority values come first, and equal priorities keep request order;
                    // for example, priorities 30, 5, 30 with request numbers 1, 2, 3 sort to 2, 1,
                    // 3.
                    m_listLoad.Sort((ExternalRequest a, ExternalRequest b) => {
                        if (a.priority == b.priority) return a.requestno - b.requestno;
                        return a.priority - b.priority;
                    });
                    // Cleared so the list is sorted again only after a new request or a priority
                    // change sets the flag.
                    m_bSort = false;
                }
				
				// 先頭のアセットバンドルファイルを処理
				exRequest = m_listLoad[0];
                // 先頭を削除
                m_listLoad.RemoveAt(0);
				
				if(exRequest.unit.loadMode == eLOAD_MODE.ASSET)
                {
                    // An asset already loaded under this key by an earlier request is reused
                    // through the else branch, without touching the bundle.
                    if(exRequest.exAsset.asset==null){
                        if(exRequest.unit.ab==null){
                            // Opened on first use and kept on the shared file, so later requests
                            // for other assets in the same file reuse the open bundle.
                            exRequest.unit.ab = AssetBundle.CreateFromFile(exRequest.unit.fullpath);
                            if(exRequest.unit.ab==null){
                                // リアルタイムダウンロードをかける
                                yield return StartCoroutine(CoroutineRealtimeDownload(exRequest.unit.path));
                                // Retried exactly once after the download coroutine finishes; a
                                // second failure marks the request as an error just below.
                                exRequest.unit.ab = AssetBundle.CreateFromFile(exRequest.unit.fullpath);
                            }
                            if (exRequest.unit.ab != null)
                            {
                                // Counted only when a bundle was actually opened here;
                                // ReleaseAssetBundle and UnloadFile decrement it when they unload
                                // that bundle.
                                countOpenFile++;
                            }
                        }
                        if(exRequest.unit.ab==null){
                            exRequest.error = true;
                        }else if (string.IsNullOrEmpty(exRequest.exAsset.name))
                        {
                            // A null or empty asset name selects the bundle's main asset, which
                            // matches the mainAsset key used by GetAssetName.
                            exRequest.exAsset.asset = exRequest.unit.ab.mainAsset;
                        }
                        else
                        {
                            // Priority 10 or less, or the speed-up flag, loads synchronously in
                            // this frame; larger numbers use LoadAsync and wait for it across
                            // frames.
                            var loadSync = this.m_loadSpeedUp || !(exRequest.priority > 10);
                            // Spriteかどうか
                            if (exRequest.unit as ExternalAtlas != null && !exRequest.exAsset.name.StartsWith("uimask_"))
                            {
                                // Atlas
                                var atlas = exRequest.unit as ExternalAtlas;
                                if (atlas.texture == null)
                                {
                                    // The texture name is the path with its first 16 characters
                                    // dropped and .unity3d removed; a path shorter than 16
                                    // characters makes Substring throw.
                                    var texName = atlas.path.Substring(16).Replace(".unity3d", "");
                                    if (loadSync)
                                    {
                                        atlas.texture = atlas.ab.Load(texName, typeof(Texture2D));
                                    }
                                    else
                                    {
                                        abRequest = atlas.ab.LoadAsync(texName, typeof(Texture2D));
                                        yield return abRequest;
                                        if (abRequest != null)
                                        {
                                            atlas.texture = abRequest.asset;
                                        }
                                    }
                                }
                                if(atlas.texture==null){
                                    exRequest.error = true;
                                }else{
                                    if(atlas.sprites==null){
                                        // All sprites in the bundle are loaded once and cached on
                                        // the atlas, so later sprite requests only search this
                                        // array.
                                        atlas.sprites = exRequest.unit.ab.LoadAll(typeof(Sprite));
                                    }
                                    if(atlas.sprites==null){
                                        exRequest.error = true;
                                    }else{
                                        // The search runs from the end, so if two sprites share a
                                        // name, the one later in the array is returned.
                                        for(int i = atlas.sprites.Length-1; 0 <= i; --i)
                                        {
                                            Sprite spr = atlas.sprites[i] as Sprite;
                                            if(spr!=null && spr.name==exRequest.exAsset.name)
                                            {
                                                exRequest.exAsset.asset = (UnityEngine.Object)spr;
                                                break;
                                            }
                                        }
                                        if (exRequest.exAsset.asset == null)
                                        {
                                            exRequest.error = true;
                                        }
                                    }
                                }
                            }
                            else if (exRequest.unit.ab.Contains(exRequest.exAsset.name))
                            {
                                // その他
                                if (loadSync)
                                {
                                    exRequest.exAsset.asset = (UnityEngine.Object)exRequest.unit.ab.Load(exRequest.exAsset.name, exRequest.type);
                                }
                                else
                                {
                                    abRequest = exRequest.unit.ab.LoadAsync(exRequest.exAsset.name, exRequest.type);
                                    yield return abRequest;
                                    if (abRequest == null)
                                    {
                                        exRequest.error = true;
                                    }
                                    else
                                    {
                                        exRequest.exAsset.asset = abRequest.asset;
                                    }
                                }
                            }
                            else
                            {
                                // A named asset that the bundle does not contain fails without
                                // anything being loaded.
                                exRequest.error = true;
                            }
                        }
                        // Every delivered object is also added to the file's assetList, which
                        // UnloadFile destroys when the file is released; a reused asset is
                        // appended once per request.
                        if(exRequest.exAsset.asset!=null){
                            exRequest.asset = exRequest.exAsset.asset;
                            exRequest.unit.assetList.Add(exRequest.asset);
                        }
                    }else{
                        exRequest.asset = exRequest.exAsset.asset;
                        exRequest.unit.assetList.Add(exRequest.asset);
                    }
                } else if (exRequest.unit.loadMode == eLOAD_MODE.TEXT) {
                    // テキストファイル読み込み
                    if (exRequest.unit.www != null) {
                        // 古いWWWが残っている
                        yield return null;
                    } else {
                        // A missing file triggers one realtime download and a second read; empty
                        // text counts as an error in both attempts.
                        var file = new TextReader(exRequest.unit.fullpath, exRequest.unit.path);
                        if (file.Exist()) {
                            if (String.IsNullOrEmpty(file.text)) {
                                exRequest.error = true;
                            } else {
                                exRequest.unit.text = file.text;
                            }
                        } else {
                            file = null;
                            // リアルタイムダウンロード
                            yield return StartCoroutine(CoroutineRealtimeDownload(exRequest.unit.path));
                            file = new TextReader(exRequest.unit.fullpath, exRequest.unit.path);
                            if (file.Exist()) {
                                if (String.IsNullOrEmpty(file.text)) {
                                    exRequest.error = true;
                                } else {
                                    exRequest.unit.text = file.text;
                                }
                            } else {
                                exRequest.error = true;
                            }
                        }
                        file = null;
                    }
                } else {
                    // 特殊ファイルは、WWWで読み込み
                    if (exRequest.unit.www != null) {
                        // 古いWWWが残っている
                        yield return null;
                    } else {
                        // WWW準備
                        exRequest.unit.www = new WWW("file:///"+Uri.EscapeUriString(exRequest.unit.fullpath));
                        // On success, the WWW object is left on the shared file and request.asset
                        // stays null.
                        if(exRequest.unit.www!=null){
                            yield return exRequest.unit.www;
                            if(exRequest.unit.www.error!=null){
                                // A failed WWW is disposed and cleared before the download, so the
                                // retry gets a fresh one.
                                exRequest.unit.www.Dispose();
                                exRequest.unit.www = null;

                                // リアルタイムダウンロードをかける
                                yield return StartCoroutine(CoroutineRealtimeDownload( exRequest.unit.path ));
                                exRequest.unit.www = new WWW("file:///"+Uri.EscapeUriString(exRequest.unit.fullpath));
                                if (exRequest.unit.www != null) {
                                    yield return exRequest.unit.www;
                                    if (exRequest.unit.www.error != null) {
                                        exRequest.unit.www.Dispose();
                                        exRequest.unit.www = null;
                                        exRequest.error = true;
                                    }
                                } else {
                                    exRequest.error = true;
                                }
                            }
                        }else{
                            exRequest.error = true;
                        }
                    }
                }
                // ロード完了
                exRequest.loading = false;
                // The callback runs on this coroutine right after loading is cleared, so it
                // already sees the final error and asset values.
                if(exRequest.cb!=null){
                    exRequest.cb(exRequest);
                }
				
				// Requests with priority 10 or less, or any request under the speed-up flag, are
				// batched like unloads; any other request gives up the frame once it completes.
				if (m_loadSpeedUp || exRequest.priority <= 10)
				{
                    yieldCnt++;
                    if(yieldCnt>30){
                        yieldCnt = 0;
                        yield return null;
                    }
				}
				else
				{
					yield return null;
				}
            }else{
                yield return null;
            }
        }			
	}
	
	/// <summary>
	/// Starts a download only when the file is not found through the AUTO lookup and returns null
	/// when it already exists; the coroutine runs on CoroutineMng rather than on this component.
	/// </summary>
	public Coroutine RealtimeDownload(string relativePath)
	{
		if (ExternalUtil.IsExist(relativePath, eLOAD_PATH.AUTO) == false)
		{
			return CoroutineMng.Start(CoroutineRealtimeDownload(relativePath));
		}
		return null;
	}

	/// <summary>
	/// The argument is forwarded unchanged to both callbacks; CoroutineLoad passes the request's
	/// relative path here.
	/// </summary>
	public IEnumerator CoroutineRealtimeDownload(string fullpath)
	{
		// The flag is polled once per frame; coroutines all run on the main thread, so only one
		// download passes this point at a time.
		while (this.m_lockRealtimeDownload) {
			// リアルタイムダウンロードを直列に実行
			yield return null;
		}
		this.m_lockRealtimeDownload = true;

		// Without both callbacks, the coroutine just releases the flag and finishes at once.
		if (this.cbDownloadBegin != null && this.cbDownloadEnd != null) {
			this.cbDownloadBegin(fullpath);
			while (!this.cbDownloadEnd(fullpath)) {
				yield return null;
			}
		}
		this.m_lockRealtimeDownload = false;
	}

    /// <summary>
    /// DestroyAsset
    /// </summary>
    /// <param name="asset"></param>
	private void DestroyAsset(UnityEngine.Object asset)
	{
		// Null returns at once; otherwise the first matching type among GameObject, Material,
		// Texture and Sprite decides what is destroyed along with the object.
		if (asset == null) return;

		GameObject go = asset as GameObject;
		if (go != null) {
			var isScrDestroy = false;
			// Material取得
			Material[] mats = SystemUtil.GetAllMaterial(go);
			// Materials are collected before ReleaseGameObjectAsset, so they can still be
			// destroyed after the hierarchy has dropped its references to them.
			int mCount = mats.Length;
			// 不正シェーダー取得
			SystemUtil.ReplaceInvalidShader(go);
			// 子オブジェクトも解放
			SystemUtil.ReleaseGameObjectAsset(go, isScrDestroy);
			// Materialの参照削除後は不正シェーダーも削除
			for( int i = 0 ; i < mCount ; ++i){
				SystemUtil.Destroy( mats[i], true );
			}
			// メモリ解放
			SystemUtil.Destroy (go, true);
		}
		else
		{
			Material tMaterial	= asset as UnityEngine.Material;
			if(tMaterial != null )
			{
				// The material returned by ReplaceInvalidShader is destroyed together with the
				// original.
				Material srcShader = SystemUtil.ReplaceInvalidShader(tMaterial);
				SystemUtil.RemoveDependenciesMaterial( tMaterial );
				SystemUtil.Destroy(srcShader , true);
				SystemUtil.Destroy(tMaterial , true);
			}
			else
			{
				Texture t = asset as Texture;
				if (t != null) {
					SystemUtil.Destroy(t, true);
				} else {
					Sprite s = asset as Sprite;
					if (s != null) {
						if (s.texture != null) {
							// The material that EarthUISprite.DestroyMaterial handles for this
							// texture is removed first, then the texture, then the sprite itself.
							EarthUISprite.DestroyMaterial(s.texture);
							SystemUtil.Destroy(s.texture, true);
						}
						SystemUtil.Destroy(s, true);
					}
					else {
						SystemUtil.Destroy(asset, true);
					}
				}
			}
		}
	}
	
	/// <summary>アンロードを実行
	/// <para>false:処理できなかった</para>
	/// <para>true:アンロードを実行</para>
	/// </summary>
	private bool UnloadFile()
	{
		// Processes at most one queued release per call and reports whether it did; CoroutineLoad
		// uses that result to decide whether to keep unloading.
		ExternalRequest exRequest = null;

		// アンロードがあれば後はOK
		if (m_listUnload.Count > 0)
		{
            m_runGCUnloadCount++;
			
            // 先頭を取得
			exRequest = m_listUnload[0];

            // タスクから削除
			m_listUnload.RemoveAt(0);

            // AssetBundleの参照カウンタを減らす
            if (exRequest.abRefer)
            {
                // Drops this request's hold on the bundle unless the caller already did so through
                // ReleaseAssetBundle; abRefer prevents a double decrement.
                ReleaseAssetBundle(exRequest);
            }
            
			// リクエストを解除
			exRequest.loading = false;
			// Marked as failed so code still holding the request stops treating it as usable.
			exRequest.error = true;
            exRequest.exAsset.requests.Remove(exRequest);
            
			// アセットのリクエストが０になれば、アセット情報を削除
			if (exRequest.exAsset.requests.Count <= 0)
			{
				// Removed under the same key rule as in LoadAssetBase, so an unnamed asset is
				// removed as mainAsset.
				exRequest.unit.assets.Remove(GetAssetName(exRequest.exAsset.name));
                
				// ファイルのアセットが０になれば、ファイル情報を削除
				if (exRequest.unit.assets.Count <= 0)
				{
                    // The file's last asset is gone, so every loaded object, the WWW, the text and
                    // the bundle are released, and the path is forgotten so a later load starts
                    // afresh.
                    int assetCount = exRequest.unit.assetList.Count;
                    for (int i = 0; i < assetCount; i++) {
                        UnityEngine.Object asset = exRequest.unit.assetList[i];
                        DestroyAsset(asset);
                        exRequest.unit.assetList[i] = null;
                    }
                    exRequest.unit.assetList.Clear();

					if (exRequest.unit.www != null)
					{
						exRequest.unit.www.Dispose();
						exRequest.unit.www = null;
					}

					exRequest.unit.text = null;

					if (exRequest.unit.ab != null)
					{
						exRequest.asset = null;
						// Unload has set isDeleteInstances to true, so this call also destroys
						// objects loaded from the bundle.
						exRequest.unit.ab.Unload(exRequest.unit.isDeleteInstances);
						exRequest.unit.ab = null;

                        countOpenFile--;
                    }
					
					m_dictFile.Remove(exRequest.unit.path);
				}
				else
				{
                    // 只のAtlasはここでは解放しない
					var atlas = exRequest.unit as ExternalAtlas;
					// For a non-atlas file that still has other assets, only this request's object
					// is destroyed and taken off assetList; DestroyAsset on a sprite would also
					// destroy its texture.
					if (atlas == null){
						DestroyAsset(exRequest.asset);
						exRequest.unit.assetList.Remove(exRequest.asset);
					}
				}
			}
			if (m_runGCUnloadCount >= m_runGCUnloadMaxCount && m_listUnload.Count <= 0) {
				m_runGCUnloadCount = 0;
			}
			return true;
		}
		return false;
	}
	
	public override void OnDestroy()
	{
		Dictionary<string, ExternalFile> tmpDict = this.m_dictFile;
		if (tmpDict != null) {
			foreach (var pair in tmpDict) {
				if (pair.Value == null) continue;
				if (pair.Value.ab == null) continue;
				pair.Value.ab.Unload(true);
				pair.Value.ab = null;
			}
			tmpDict.Clear();
		}
		base.OnDestroy();
	}
	
	/// <summary>アセットの呼び名を取得</summary>
	/// <param name="name">アセット名</param>
	/// <returns>アセットの呼び名（名前が無ければ mainAsset）</returns>
	private string GetAssetName(string name)
	{
		// Null and empty names share the key mainAsset, and so does an asset literally named
		// mainAsset.
		if (String.IsNullOrEmpty(name) == true) return "mainAsset";
		return name;
	}

	[ContextMenu("request path")]
	public void OutputRequestPath()
	{
	}

	public void AddRequestPathTag(string tag)
	{
	}

	public void AddOtherRequestPath(string path)
	{
	}

	/// <summary>読み込み系の実装</summary>
    private ExternalRequest LoadAssetBase<T>(eLOAD_MODE mode, string path, string name, Type type, int priority, eLOAD_PATH loadpath) where T : ExternalFile, new()
    {
        // Uses one shared ExternalFile per path, one ExternalAsset per asset key and a new
        // ExternalRequest per call; mode, loadpath and the concrete type T only take effect when
        // the path is seen for the first time.
        var file = null as ExternalFile;

        // ファイルがすでに読み込まれていないか検索
        if (m_dictFile.TryGetValue(path, out file))
        {
            // すでに登録されている場合
            file.countReferAssetBundle += 1;
        }
        else
        {
            // ファイル情報がない場合
            // 登録
            file = new T();
            file.path = path;
            file.fullpath = ExternalUtil.CreateFullpath(path, loadpath, false);
            file.size = 0;
            file.loading = true;
            file.ab = null;
            // Starts at 1 for this first request; each later request on the same path adds one,
            // and ReleaseAssetBundle subtracts one per request.
            file.countReferAssetBundle = 1;
            file.isDeleteInstances = false;
            file.loadMode = mode;
            file.www = null;
            file.assets = new Dictionary<string, ExternalAsset>();
            file.assetList = new List<UnityEngine.Object>();

            m_dictFile.Add(path, file);
        }
            
        // ファイルアセットがすでに読み込まれていないか検索
        var fname = GetAssetName(name);
        var item = null as ExternalAsset;
        if (file.assets.TryGetValue(fname, out item))
        {
			
        }
		else
        {
            // アセット情報が無い場合、新規登録
            item = new ExternalAsset();
            // The raw name is stored, possibly null or empty; CoroutineLoad reads it to choose the
            // main asset.
            item.name = name;
            item.asset = null;
            item.requests = new List<ExternalRequest>();
            file.assets.Add(fname, item);
        }
          
        // リクエストを登録
        ExternalRequest request = new ExternalRequest();
        {
            // Gives every request a unique, increasing number, used to break ties when sorting
            // equal priorities.
            this.requestno++;

            request.unit = file;
            request.exAsset = item;
            request.type = type;
            request.priority = priority;
	
			request.requestno = this.requestno;

            request.cb = null;
            request.loading = true;
            request.error = false;
            request.asset = null;
            request.abRefer = true;

            // Even when the asset is already loaded, the request still goes through the queue and
            // CoroutineLoad completes it from the cached asset.
            item.requests.Add(request);

            m_listLoad.Add(request);
            m_bSort = true;
        }
        return request;
    }

    /// <summary>AssetBundleのアセットの読み込み予約</summary>
    public ExternalRequest LoadAsset(string path, string name, Type type, int priority = 30, eLOAD_PATH loadpath = eLOAD_PATH.AUTO)
    {
        return LoadAssetBase<ExternalFile>(eLOAD_MODE.ASSET, path, name, type, priority, loadpath);
    }

    public ExternalRequest LoadAssetText(string path, int priority = 30, eLOAD_PATH loadpath = eLOAD_PATH.AUTO)
    {
        // The type argument is not read for TEXT requests; the result arrives in unit.text.
        return LoadAssetBase<ExternalFile>(eLOAD_MODE.TEXT, path, null, typeof(GameObject), priority, loadpath);
    }

    public ExternalRequest LoadAssetWWW(string path, int priority = 30, eLOAD_PATH loadpath = eLOAD_PATH.AUTO)
    {
        return LoadAssetBase<ExternalFile>(eLOAD_MODE.ETC, path, null, typeof(GameObject), priority, loadpath);
    }

    /// <summary>アトラスの読み込み予約</summary>
    public ExternalRequest LoadAssetAtlas(string path, string name, int priority)
    {
        // Only a path not yet known gets an ExternalAtlas; a path first loaded through another
        // call keeps its plain ExternalFile and skips the sprite lookup.
        return LoadAssetBase<ExternalAtlas>(eLOAD_MODE.ASSET, path, name, typeof(Sprite), priority, eLOAD_PATH.AUTO);
    }

    /// <summary>読込みの完了を通知する関数を登録する。</summary>
    public void RegisterCallBack(ExternalRequest exRequest, callbackLoaded cb)
	{
        // If the asset is already set, the callback fires at once; otherwise CoroutineLoad fires
        // it on completion. A request that already finished with an error or without an asset,
        // such as a text request, never receives it.
        exRequest.cb = cb;
        // すでにロード済みならすぐに発動
        if (exRequest.asset != null)
        {
            // 発動
            if (exRequest.cb != null)
            {
                exRequest.cb(exRequest);
            }
        }
	}

	/// <summary>読み込みの優先度を変更する
	/// <para>注意！かならずLoadAssetの復帰値をわたしてください</para>
	/// </summary>
	/// <param name="asset">リクエストのあったアセット</param>
	/// <param name="priority">優先度</param>
	public void ChangePriority(ExternalRequest asset, int priority)
	{
		// A null request or an unchanged priority leaves the sort flag alone; otherwise the queue
		// is sorted again before the next load is taken.
		if (asset == null) return;
		if (asset.priority == priority) return;
		asset.priority = priority;
        m_bSort = true;
    }		
	

	/// <summary>アンロード</summary>
	public void ReleaseAssetBundle(ExternalRequest exRequest)
	{
		// Each request releases its hold at most once; when the count reaches zero, the bundle is
		// closed with Unload(false), which keeps objects already loaded from it.
		if (exRequest.abRefer == false) return;

		exRequest.abRefer = false;
		exRequest.unit.countReferAssetBundle -=1;

		if (exRequest.unit.countReferAssetBundle <= 0)
		{
            if (exRequest.unit.ab != null)
            {
                exRequest.unit.ab.Unload(false);
                exRequest.unit.ab = null;

                countOpenFile--;
            }
		}
	}

	/// <summary>アンロード</summary>
	public void Unload(ExternalRequest exRequest)
	{
		// Ignores null requests, already released requests and requests whose asset entry is gone;
		// a load still pending is removed from the queue so it never starts.
		if (exRequest == null) return;

		// リクエストがなければ何もしない
		if (exRequest.exAsset.requests.Contains(exRequest) == false) return;

		// ファイルデータにアセット情報がなれば何もしない
		if (exRequest.unit.assets.ContainsKey(GetAssetName(exRequest.exAsset.name)) == false) return;

        // リクエストリストから消しておく
        if (m_listLoad != null)
        {
            int count = m_listLoad.IndexOf(exRequest);
            if (count != -1)
            {
                m_listLoad.RemoveAt(count);
            }
        }
		
		// Set on the whole file, so the final bundle unload in UnloadFile also destroys loaded
		// objects.
		exRequest.unit.isDeleteInstances = true;
		m_listUnload.Add(exRequest);
	}

	public void SetIOSNonbackupFlag()
	{
	}

	/// <summary>キャッシュされているAssetBundleを返す</summary>
	public UnityEngine.Object Get(string path, string name)
	{
		// Returns null both for unknown entries and for assets still loading.
		var file = null as ExternalFile;
		var item = null as ExternalAsset;
		if (m_dictFile.TryGetValue(path, out file))
		{
			var fname = this.GetAssetName(name);
			if (file.assets.TryGetValue(fname, out item))
			{
				return item.asset;
			}
		}

		return null;
	}

	/// <summary>指定するパスに存在するファイル名の一覧を返す関数</summary>
	public string[] GetDirectoryFileList(string filepath)
	{
		// Directory.GetFiles returns the full paths of files directly in that directory and throws
		// if the directory does not exist.
		return System.IO.Directory.GetFiles (filepath);
	}
	
	/// <summary>ロード中のファイルが最大開け、数かどうか判定</summary>
	public bool IsFileAmountMax()
	{
        return m_is_file_amount_max;
    }
    
}
