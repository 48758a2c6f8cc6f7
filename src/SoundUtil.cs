/*
 * Wraps a native sound library loaded from "sdlib_android" and manages, for each sound clip,
 * loading its bank, playing it and releasing it, together with two small stack helpers and a text
 * log used for debugging. SoundUtil only declares the P/Invoke entry points. AudioClipInfo reaches
 * them by reading bank data from Resources, StreamingAssets or a downloaded file, registering it
 * to get a bank ID, creating sounds from that bank, and removing the bank and freeing its
 * unmanaged buffer when the last reference is gone. Each PlaySound attempt writes the clip label
 * into one of SoundMng's per-kind debug queues.
 */
using UnityEngine;
using System;
using System.IO;
using System.Text;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;

// サウンド

public class SoundUtil
{
	/// <summary>
	/// Zero is the failure value for bank and sound IDs returned by the native calls, and it is
	/// also the value bankID holds before loading and after UnregisterBank, so PlaySound checks
	/// against it.
	/// </summary>
	public const int INVALID_BANK_ID = 0;
	public const int INVALID_SOUND_ID = 0;

	[DllImport("sdlib_android")]
	public static extern int SdSoundSystem_Create(string config);

	[DllImport("sdlib_android")]
	public static extern void SdSoundSystem_Release();

	[DllImport("sdlib_android")]
	public static extern int SdSoundSystem_Suspend();
	[DllImport("sdlib_android")]
	public static extern int SdSoundSystem_Resume();

	[DllImport("sdlib_android")]
	public static extern void SdSoundSystem_StartTimerMSEC(int intervalTimeMSec, int priority);

	[DllImport("sdlib_android")]
	public static extern void SdSoundSystem_StartTimerVSYNC(int intervalTimeMSec, int priority);

	/// <summary>
	/// Takes a pointer to unmanaged memory, not a path. Both callers fill a buffer from
	/// AllocHGlobal, keep it in scdBin while the bank is registered, and free it only in
	/// UnregisterBank.
	/// </summary>
	[DllImport("sdlib_android")]
	public static extern int SdSoundSystem_AddData(System.IntPtr akbFilePath);

	[DllImport("sdlib_android")]
	public static extern int SdSoundSystem_AddStreamDataFromPath(string scdpath);
	[DllImport("sdlib_android")]
	public static extern int SdSoundSystem_AddStreamDataFromFile(string scdPath);

	[DllImport("sdlib_android")]
	public static extern int SdSoundSystem_RemoveData(int bankID);

	[DllImport("sdlib_android")]
	public static extern int SdSoundSystem_CreateSound(int bankID, int soundIndex);

	[DllImport("sdlib_android")]
	public static extern int SdSoundSystem_SoundCtrl_Start(int soundID, int transTimeMSec);

	[DllImport("sdlib_android")]
	public static extern void SdSoundSystem_SoundCtrl_Stop(int soundID, int transTimeMSec);

	[DllImport("sdlib_android")]
	public static extern int SdSoundSystem_SoundCtrl_IsExist(int soundID);

	[DllImport("sdlib_android")]
	public static extern void SdSoundSystem_SoundCtrl_SetPause(int soundID, int pauseOn, int transTimeMSec);

	[DllImport("sdlib_android")]
	public static extern int SdSoundSystem_SoundCtrl_IsPaused(int soundID);

	[DllImport("sdlib_android")]
	public static extern void SdSoundSystem_SoundCtrl_SetVolume(int soundID, float volume, int transTimeMSec);

	[DllImport("sdlib_android")]
	public static extern float SdSoundSystem_SoundCtrl_GetVolume(int soundID);

	[DllImport("sdlib_android")]
	public static extern void SdSoundSystem_SoundCtrl_SetPitch(int soundID, float pitch, int transTimeMSec);

	[DllImport("sdlib_android")]
	public static extern void SdSoundSystem_SoundCtrl_SetPanning(int soundID, float panning, int transTimeMSec);

	[DllImport("sdlib_android")]
	public static extern int SdSoundSystem_BankCtrl_IsLoop(int bankID, int soundID);

	[DllImport("sdlib_android")]
	public static extern int SdSoundSystem_SetAssetManagerFromJava(System.IntPtr assetMgr);
}

public class AudioClipInfo : ObjectBase
{
	public AudioClipInfo(string label, bool play, eSOUNDKIND kind, eSOUNDLOADTYPE loadType, string resourcePath, bool isIncludeApp)
	{
		this.label = label;
		this.play = play;
		this.kind = kind;
		this.loadType = loadType;
		this.resourcePath = resourcePath;
		this.isIncludeApp = isIncludeApp;
		isLoaded = false;
	}

	public string label
	{
		get;
		private set;
	}

	public bool play
	{
		get;
		private set;
	}

	public eSOUNDKIND kind
	{
		get;
		private set;
	}

	/// <summary>
	/// The entity is looked up from dbSound by resourcePath on first use and cached. While no
	/// entity is found, the lookup is repeated on every access, the getter returns 1.0, and the
	/// setter does nothing. The setter clamps, so 1.5 is stored as 1.0 and -0.2 as 0.
	/// </summary>
	public float volume
	{
		get
		{
			if(cacheEntity == null) {
				cacheEntity = SingletonMonoBehaviour<dbSound>.instance.Get(resourcePath);
			}

			if(cacheEntity != null) {
				return cacheEntity.volume;
			}

			return 1.0f;
		}

		set
		{
			if(cacheEntity == null) {
				cacheEntity = SingletonMonoBehaviour<dbSound>.instance.Get(resourcePath);
			}

			if(cacheEntity != null) {
				cacheEntity.volume = Mathf.Clamp01(value);
			}
		}
	}

	public string resourcePath
	{
		get;
		private set;
	}

	public bool isLoaded
	{
		get;
		private set;
	}

	public bool isResident
	{
		get;
		private set;
	}

	string GetPath(string path)
	{
		return ExternalUtil.CreateFullpath(path, eLOAD_PATH.eLOAD_PATH_CORE, false);
	}

	string GetPathStreamingAssets(string path)
	{
		// Returns the path unchanged; the native stream call takes it as given.
		string filepath = string.Empty;
		filepath = path;
		return filepath;
	}

	/// <summary>
	/// Strips the extension because Resources.Load takes extensionless paths, so "se/click.bytes"
	/// becomes "se/click".
	/// </summary>
	string GetPathResources(string path)
	{
		return path.Replace(Path.GetExtension(path), string.Empty);
	}

	/// <summary>
	/// Linear exact-match search of the configured list; only listed IDs get a private copy before
	/// streaming.
	/// </summary>
	bool IsCacheData(string resourceId)
	{
		int Length = GAMEDEFINE.SOUND_CACHE_FILEPATH_LIST.Length;
		for(int i = 0; i < Length; ++i)
		{
			if(resourceId == GAMEDEFINE.SOUND_CACHE_FILEPATH_LIST[i])
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Copies the file beside itself with an underscore prefix, overwriting any earlier copy, so
	/// "/data/bgm01.scd" yields "/data/_bgm01.scd".
	/// </summary>
	string CacheData(string finallyAbsolutePath)
	{
		string fileName = Path.GetFileName(finallyAbsolutePath);
		string newAbsolutePath = finallyAbsolutePath.Replace(fileName, "_" + fileName);
		File.Copy(finallyAbsolutePath, newAbsolutePath, true);
		return newAbsolutePath;
	}

	public bool IsBGM()
	{
		return kind == eSOUNDKIND.BGM;
	}

	public bool IsJingle()
	{
		return kind == eSOUNDKIND.JINGLE;
	}

	public bool IsSE()
	{
		return kind == eSOUNDKIND.SE;
	}

	/// <summary>
	/// PreLoad must come before Load. Load acts only while refcnt is exactly 1, so only the first
	/// holder's Load starts loading and later holders share the bank.
	/// </summary>
	public void PreLoad()
	{
		refcnt++;
	}

	public Coroutine Load()
	{
		if(refcnt == 1)
		{
			return ForceLoad();
		}

		return null;
	}

	/// <summary>
	/// Ignores the reference count and loads whenever nothing is loaded yet.
	/// </summary>
	public Coroutine LoadResident()
	{
		if(isLoaded == false)
		{
			return ForceLoad();
		}
		return null;
	}

	private Coroutine ForceLoad()
	{
		// MEMORY with isIncludeApp loads synchronously and returns null. All other combinations
		// return a coroutine that callers can yield on. Unknown load types load nothing.
		switch(loadType)
		{
		case eSOUNDLOADTYPE.MEMORY:
			if(isIncludeApp)
			{
				RegisterBankFromResources(resourcePath);
				break;
			}
			return CoroutineMng.Start(RegisterBank(resourcePath));
		case eSOUNDLOADTYPE.STREAM:
			if(isIncludeApp)
			{
				return CoroutineMng.Start(RegisterStreamBankFromStreamingAssets(resourcePath));
			}
			return CoroutineMng.Start(RegisterStreamBank_File(resourcePath));
		default:
			break;
		}
		return null;
	}

	/// <summary>
	/// Releases only when the count reaches exactly zero, so each PreLoad needs one matching
	/// Unload.
	/// </summary>
	public void Unload()
	{
		refcnt--;
		if(refcnt == 0)
		{
			ForceUnload();
		}
	}

	private void ForceUnload()
	{
		// For STREAM nothing is removed, and latestSoundID is not reset. For every other type the
		// bank and its unmanaged buffer are released.
		switch(loadType)
		{
		case eSOUNDLOADTYPE.STREAM:
			break;
		default:
			UnregisterBank();
			latestSoundID = -1;
			break;
		}
	}

	/// <summary>
	/// Reflects only whether a sound ID has been stored since the last unload; it does not ask the
	/// native side whether the sound is still playing.
	/// </summary>
	public bool IsPlay()
	{
		return latestSoundID >= 0;
	}

	public int GetLatestSoundID()
	{
		return latestSoundID;
	}

	public int PlaySound(bool getLatestSoundId = false)
	{
		// バンクが用意できていない
		if(bankID == SoundUtil.INVALID_BANK_ID)
		{
			switch(kind)
			{
			case eSOUNDKIND.BGM: SingletonMonoBehaviour<SoundMng>.instance.debugQueueBGM.Add("Fatal ERR. " + label); break;
			case eSOUNDKIND.JINGLE: SingletonMonoBehaviour<SoundMng>.instance.debugQueueME.Add("Fatal ERR. " + label); break;
			case eSOUNDKIND.SE: SingletonMonoBehaviour<SoundMng>.instance.debugQueueSE.Add("Fatal ERR. " + label); break;
			}
			return SoundUtil.INVALID_SOUND_ID;
		}

		// Soundを新規作成せずに、再生済みの最新IDを要求された場合
		if(getLatestSoundId && latestSoundID >= 0 && SoundUtil.SdSoundSystem_SoundCtrl_IsExist(latestSoundID) != 0)
		{
			switch(kind)
			{
			case eSOUNDKIND.BGM: SingletonMonoBehaviour<SoundMng>.instance.debugQueueBGM.Add(label); break;
			case eSOUNDKIND.JINGLE: SingletonMonoBehaviour<SoundMng>.instance.debugQueueME.Add(label); break;
			case eSOUNDKIND.SE: SingletonMonoBehaviour<SoundMng>.instance.debugQueueSE.Add(label); break;
			}
			return latestSoundID;
		}

		int id = SoundUtil.SdSoundSystem_CreateSound(bankID, soundIndex);
		if(id == SoundUtil.INVALID_SOUND_ID)
		{
			switch(kind)
			{
			case eSOUNDKIND.BGM: SingletonMonoBehaviour<SoundMng>.instance.debugQueueBGM.Add("ERR. " + label); break;
			case eSOUNDKIND.JINGLE: SingletonMonoBehaviour<SoundMng>.instance.debugQueueME.Add("ERR. " + label); break;
			case eSOUNDKIND.SE: SingletonMonoBehaviour<SoundMng>.instance.debugQueueSE.Add("ERR. " + label); break;
			}
			return 0;
		}

		switch(kind)
		{
		case eSOUNDKIND.BGM: SingletonMonoBehaviour<SoundMng>.instance.debugQueueBGM.Add(label); break;
		case eSOUNDKIND.JINGLE: SingletonMonoBehaviour<SoundMng>.instance.debugQueueME.Add(label); break;
		case eSOUNDKIND.SE: SingletonMonoBehaviour<SoundMng>.instance.debugQueueSE.Add(label); break;
		}
		latestSoundID = id;
		return id;
	}

	private bool CheckLoad()
	{
		// Returns true when there is no pending request or the request has finished. On a request
		// error it still returns true, and bankID keeps its previous value.
		if(myWWW == null)
		{
			return true;
		}

		if(myWWW.isDone)
		{
			if(myWWW.error != null)
			{
			}
			else
			{
				// Setup akbBin
				byte[] data = myWWW.bytes;
				// Copies the downloaded bytes into unmanaged memory, because AddData takes a
				// pointer. The buffer is kept in scdBin so that UnregisterBank can free it.
				IntPtr p = System.Runtime.InteropServices.Marshal.AllocHGlobal(myWWW.bytes.Length);
				System.Runtime.InteropServices.Marshal.Copy(data, 0, p, myWWW.bytes.Length);
				bankID = SoundUtil.SdSoundSystem_AddData(p);
				scdBin = p;
				myWWW.Dispose();
				myWWW = null;
			}
			return true;
		}
		return false;
	}

	IEnumerator RegisterBank(string resourceID)
	{
		var filepath = GetPath(resourceID);

		// サーバーにファイルがあれば取得する
		Coroutine cor = SingletonMonoBehaviour<ExternalMng>.instance.RealtimeDownload(resourceID);
		if(cor != null)
		{
			yield return cor;
		}

		// ファイルが存在すること
		if(File.Exists(filepath))
		{
			// ファイルへの参照ができたので、ダウンロード経路から削除
			SingletonMonoBehaviour<ExternalMng>.instance.AddOtherRequestPath(resourceID);

			// Load AKB File
			filepath = "file:///" + filepath;
			myWWW = new WWW(System.Uri.EscapeUriString(filepath));
			yield return myWWW;
			// The request has already been yielded to completion, so this loop normally runs
			// CheckLoad once, which registers the bank.
			do { } while(!CheckLoad());
			isLoaded = true;
		}

		yield break;
	}

	void RegisterBankFromResources(string resourceID)
	{
		var filepath = GetPathResources(resourceID);

		UnityEngine.Object ret = Resources.Load(filepath);
		TextAsset tex = ret as TextAsset;
		
		// A missing or non-TextAsset resource only logs an error, leaving bankID invalid so that
		// PlaySound reports the failure.
		if(null == tex)
		{
			Debug.LogError("■■■サウンド担当にご連絡ください■■■\nサウンドの再生に失敗しました。\nファイル[" + filepath + "]が見つかりません。\nresourceID[" + resourceID + "]");
			return;
		}

		byte[] data = tex.bytes;
		IntPtr p = System.Runtime.InteropServices.Marshal.AllocHGlobal(tex.bytes.Length);
		System.Runtime.InteropServices.Marshal.Copy(data, 0, p, tex.bytes.Length);
		bankID = SoundUtil.SdSoundSystem_AddData(p);
		scdBin = p;
		isLoaded = true;
	}

	IEnumerator RegisterStreamBank(string resourceID)
	{
		var filepath = GetPath(resourceID);

		// サーバーにファイルがあれば取得する
		Coroutine cor = SingletonMonoBehaviour<ExternalMng>.instance.RealtimeDownload(resourceID);
		if(cor != null)
		{
			yield return cor;
		}

		// Listed files are streamed from their underscore copy instead of the downloaded file.
		if(IsCacheData(resourceID)) {
			// キャッシュファイルの作成
			filepath = CacheData(filepath);
		}

		bankID = SoundUtil.SdSoundSystem_AddStreamDataFromPath(filepath);
		isLoaded = true;

		// ファイルへの参照ができたので、ダウンロード経路から削除
		SingletonMonoBehaviour<ExternalMng>.instance.AddOtherRequestPath(resourceID);
		yield break;
	}

	IEnumerator RegisterStreamBank_File(string resourceID)
	{
		var filepath = GetPath(resourceID);

		// サーバーにファイルがあれば取得する
		Coroutine cor = SingletonMonoBehaviour<ExternalMng>.instance.RealtimeDownload(resourceID);
		if(cor != null)
		{
			yield return cor;
		}

		if(IsCacheData(resourceID)) {
			// キャッシュファイルの作成
			filepath = CacheData(filepath);
			}

		bankID = SoundUtil.SdSoundSystem_AddStreamDataFromFile(filepath);
		isLoaded = true;

		// ファイルへの参照ができたので、ダウンロード経路から削除
		SingletonMonoBehaviour<ExternalMng>.instance.AddOtherRequestPath(resourceID);
		yield break;
	}

	// StreamingAssets
	IEnumerator RegisterStreamBankFromStreamingAssets(string resourceID)
	{
		// 各OSから直接読み込めるので、キャッシュも限定ダウンロード検閲も不要
		var filepath = GetPathStreamingAssets(resourceID);

		bankID = SoundUtil.SdSoundSystem_AddStreamDataFromPath(filepath);
		isLoaded = true;
		yield break;
	}

	// バンクの解除
	private void UnregisterBank()
	{
		// The bank is removed before its buffer is freed. Each field is reset so that a second
		// call does nothing.
		if(bankID != SoundUtil.INVALID_BANK_ID) {
			SoundUtil.SdSoundSystem_RemoveData(bankID);
			bankID = 0;
		}

		if(IntPtr.Zero != scdBin) {
			System.Runtime.InteropServices.Marshal.FreeHGlobal(scdBin);
			scdBin = IntPtr.Zero;
		}
		isLoaded = false;
	}

	private eSOUNDLOADTYPE loadType;
	private bool isIncludeApp;
	private entitySound cacheEntity;

	private IntPtr scdBin = IntPtr.Zero;

	private int bankID;
	private int soundIndex;
	/// <summary>
	/// -1 means no sound created since construction or the last non-stream unload.
	/// </summary>
	private int latestSoundID = -1;	// 直前に再生したサウンドのID
	/// <summary>
	/// Count of PreLoad calls minus Unload calls; Load and Unload act on the values 1 and 0.
	/// </summary>
	private int refcnt;

	private WWW myWWW;
}

/// <summary>
/// Keeps the top item outside the inner Stack, in peek. The inner stack holds only the items below
/// it, and peek holds emptyValue when the stack is empty.
/// </summary>
public class ExtendStack<T>
{
	public ExtendStack(T emptyValue)
	{
		isEmpty = true;
		peek = emptyValue;
		this.emptyValue = emptyValue;
	}

	public bool isEmpty
	{
		get;
		private set;
	}

	public T peek
	{
		get;
		private set;
	}

	public int Count
	{
		get
		{
			// After pushing A then B, peek is B and the inner stack holds A, so Count is 1 + 1 =
			// 2.
			return stack.Count + (isEmpty ? 0 : 1);
		}
	}

	public void Push(T data)
	{
		if(isEmpty)
		{
			peek = data;
			isEmpty = false;
		}
		else
		{
			stack.Push(peek);
			peek = data;
		}
	}

	/// <summary>
	/// Returns the item that becomes the new top, not the one removed. After pushing A then B, the
	/// first Pop returns A, and the next returns emptyValue and sets isEmpty.
	/// </summary>
	public T Pop()
	{
		if(stack.Count > 0)
		{
			peek = stack.Pop();
			return peek;
		}

		isEmpty = true;
		peek = emptyValue;
		return emptyValue;
	}

	/// <summary>
	/// Replaces the top without changing Count. On an empty stack it sets peek but leaves isEmpty
	/// true, so the value is not counted.
	/// </summary>
	public void Swap(T data)
	{
		peek = data;
	}

	public void Clear()
	{
		stack.Clear();
		isEmpty = true;
		peek = emptyValue;
	}

	private T emptyValue;
	private Stack<T> stack = new Stack<T>();
}

// 容量を上回ったら古いデータから削除していく
public class LimitedStack<T>
{
	public LimitedStack(int capacity)
	{
		this.capacity = capacity;
		list = new List<T>(capacity);
	}

	public int capacity
	{
		get;
		private set;
	}

	public List<T> GetAll()
	{
		return list;
	}

	/// <summary>
	/// When the list is full the oldest item at index 0 is dropped: with capacity 3, pushing 1, 2,
	/// 3 and 4 leaves [2, 3, 4]. Capacity must be at least 1, because at 0 RemoveAt(0) runs on an
	/// empty list and throws.
	/// </summary>
	public void Push(T data)
	{
		if(list.Count >= capacity)
		{
			list.RemoveAt(0);
		}
		list.Add(data);
	}

	/// <summary>
	/// Throws ArgumentOutOfRangeException when empty; call IsStacked first.
	/// </summary>
	public T Pop()
	{
		int length = list.Count - 1;
		T data = list[length];
		list.RemoveAt(length);
		return data;
	}

	/// <summary>
	/// Throws on an empty list, like Pop.
	/// </summary>
	public T Peek()
	{
		int length = list.Count;
		return list[length-1];
	}

	public bool IsStacked()
	{
		return list.Count > 0;
	}

	private List<T> list;
}

// コンソールデバッグ用に「番号:ラベル」を新しい順に並べた文字列を作る
public class LabelQueue
{
	public LabelQueue(int capacity)
	{
		this.capacity = capacity;
		overflowCount = 0;
	}

	/// <summary>
	/// When full, the oldest entry is dropped and overflowCount is raised, so the numbers keep
	/// rising. With capacity 2, adding a, b and c yields "1:b" and "2:c".
	/// </summary>
	public void Add(string label)
	{
		if(queue.Count < capacity) {
			Enqueue(label);
		} else {
			overflowCount++;
			queue.Dequeue();
			Enqueue(label);
		}
		dirty = true;
	}

	private void Enqueue(string label) {
		// label = 「100:ほげふがぴよ」
		queue.Enqueue(queue.Count + overflowCount + ":" + label);
	}

	public string GetString() {
		// The string is rebuilt only after an Add. Before the first Add it returns null.
		if(dirty) {
			StringBuilder builder = new StringBuilder();
			Queue<string>.Enumerator e = queue.GetEnumerator();
			while(e.MoveNext()) {
				// Inserting each entry at the front reverses queue order, so the newest entry
				// comes first.
				builder.Insert(0, e.Current + "\n");
			}
			cachedLabel = builder.ToString();
			dirty = false;
		}

		return cachedLabel;
	}

	private Queue<string> queue = new Queue<string>();
	private int capacity;
	private string cachedLabel;
	private bool dirty;
	private int overflowCount;	// あふれた回数
}
