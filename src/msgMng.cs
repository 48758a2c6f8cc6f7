/*
 * Holds display messages keyed by ID, built from chunked binary files that come either from
 * bundled Resources or, through a coroutine, from external files first passed through
 * NetworkUtil.DecodeFile. SetMsgData fills one shared dictionary, so a later file replaces earlier
 * entries with the same ID. Callers register tag values with InsertMsg, then GetMsgBytes or GetMsg
 * splices those values and member names into a stored UTF-16LE message. The registered values are
 * discarded after that call unless the caller says otherwise. Awake also hooks EarthUIText typing
 * so that a sound callback fires at a throttled rate while text appears.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.IO;
using System.Text;
using UnityEngine;

/// <summary>
/// メッセージ管理
/// </summary>
public class msgMng : SingletonMonoBehaviour<msgMng>
{
	//--------------------------------------------------
	// 変数
	//--------------------------------------------------
	/// <summary>デフォルトID</summary>
	public static readonly string EmptyMsgId = "SYS_NULL";

	/// <summary>初期化済みか</summary>
	public bool isEnable{ get; private set; }

	/// <summary>更新順</summary>
	[HideInInspector]
	public int loadPriority = 10;

	/// <summary>キー:メッセージID, 値:変換済みデータ</summary>
	Dictionary<string, byte[]> m_dicMsg;

	/// <summary>キー:タグ, 値:挿入したいメッセージの変換済みデータ</summary>
	Dictionary<string, byte[]> m_dicTemp;

	/// <summary>UIカラー設定情報</summary>
	public EarthUIColorInfo colorInfo { get; private set; }


	//--------------------------------------------------
	// タイピング
	//--------------------------------------------------
	/// <summary>タイピングSE再生間隔(秒)</summary>
	const float TypingSeTime = 0.05f;

	/// <summary>タイピングSE処理</summary>
	public static Action onPlayTypingSE = null;

	/// <summary>メンバー名取得処理 メンバーIDを引数に渡します</summary>
	public static Func<int, string> getMemberName = null;

	/// <summary>前回、タイピングSEを再生した時刻</summary>
	float m_typingSeTime;

	/// <summary>読み飛ばしして良い文字配列</summary>
	char[] m_listSENG;

	/// <summary>1秒あたりの表示文字数(HD基準値)</summary>
	float m_typingPerSec = 45;

	/// <summary>タイピング速度</summary>
	float m_typingSpeed = 1;




	//--------------------------------------------------
	// メソッド
	//--------------------------------------------------
	/// <summary>開始時に1回呼ばれる(有効時のみ）</summary>
	protected override void Awake()
	{
		base.Awake();
		isEnable = false;
		// Bundled messages are read here, so lookups work without calling Load.
		LoadFromResources();
		InitTyping();
	}

	/// <summary>アプリ組み込みのメッセージデータを反映させる</summary>
	void LoadFromResources()
	{
		// Each listed name maps to Resources path Msg/msg_<name>; empty names and missing assets
		// are skipped.
		string[] list = msgFile.GetList(eMsgFile.InApp);
		foreach(var filename in list)
		{
			if(string.IsNullOrEmpty(filename) == false)
			{
				var data = Resources.Load<TextAsset>("Msg/msg_" + filename);
				if(data != null)
				{
					// Passing false uses the bytes without DecodeFile. SetMsgData copies each
					// message out, so the asset can be unloaded right after.
					SetMsgData(data.bytes, false);
					Resources.UnloadAsset(data);
				}
			}
		}
	}

	/// <summary>ロード開始</summary>
	public void Load(eMsgFile file)
	{
		if(file == eMsgFile.InApp)
		{
			LoadFromResources();
		}
		else
		{
			// Other sets are read from disk inside a coroutine that also waits for the color info.
			StartCoroutine(UpdateLoad(msgFile.GetList(file)));
		}
	}


	/// <summary>ロードコルーチン</summary>
	IEnumerator UpdateLoad(string[] filenames)
	{
		// Cleared while loading and set true only after the color info wait ends.
		isEnable = false;

		// メッセージファイルを読み込んでデータを変換
		int fileCount = filenames.Length;
		for(int i = 0; i < fileCount; i++)
		{
			// Files are read synchronously in list order, so a later file overrides IDs from an
			// earlier one.
			LoadMsgFile("msg/msg_" + filenames[i] + ".bin");
		}

		// 色情報の読み込みを開始
		nguiLoader infoLoader = null;
		// Polls once per frame until color info exists; if an earlier load already set it, the
		// loop is skipped.
		while(colorInfo == null)
		{
			if(SingletonMonoBehaviour<nguiResourceMng>.IsInstance())
			{
				if(infoLoader == null)
				{
					// The loader is requested once and then checked on later frames.
					infoLoader = SingletonMonoBehaviour<nguiResourceMng>.instance.Load("uiinfo_color", eUIResType.InfoColor) as nguiLoader;
				}
				else if(infoLoader.isLoaded)
				{
					if(infoLoader.isSuccess)
					{
						TextAsset data = infoLoader.asset as TextAsset;
						if(data != null)
						{
							colorInfo = new EarthUIColorInfo();
							colorInfo.SetInfoData(data.bytes);
						}
						SingletonMonoBehaviour<nguiResourceMng>.instance.Unload(infoLoader);
					}
					// Leaves once loading finishes, even on failure, so colorInfo can stay null
					// and a later Load will request it again.
					break;
				}
			}
			yield return null;
		}

		isEnable = true;
	}

	/// <summary>メッセージファイルを読み込んでデータを変換</summary>
	void LoadMsgFile(string filename)
	{
		string fullpath = ExternalUtil.CreateFullpath(filename, eLOAD_PATH.COMMON);
		SingletonMonoBehaviour<ExternalMng>.instance.AddOtherRequestPath(filename);

		// Any exception, such as a missing file, is swallowed and the file contributes nothing.
		try
		{
			using(FileStream stream = new FileStream(fullpath, FileMode.Open, FileAccess.Read))
			{
				int length = (int)stream.Length;
				if(0 < length)
				{
					byte[] data = new byte[length];
					int read;
					int pos = 0;
					int remain = length;
					while(0 < remain)
					{
						// Reads blocks of at most 1024 bytes until the whole file length is
						// filled.
						read = stream.Read(data, pos, Math.Min(1024, remain));
						pos += read;
						remain -= read;
					}
					stream.Dispose();
					SetMsgData(data);
				}
			}
		}
		catch{}
	}

	/// <summary>データをセットする</summary>
	void SetMsgData(byte[] data, bool obfuscate = true)
	{
		// When the flag is true, a non-empty DecodeFile result replaces the input; a null or empty
		// result drops the data entirely.
		if(obfuscate && data != null && 0 < data.Length)
		{
			byte[] decoded = NetworkUtil.DecodeFile(data, true, 32);
			if(decoded != null && 0 < decoded.Length)
			{
				data = decoded;
			}
			else
			{
				data = null;
			}
		}

		if(data != null && 0 < data.Length)
		{
			int chunk = 0;
			int cmp = 0;
			List<string> list_id = null;

			if(m_dicMsg == null) m_dicMsg = new Dictionary<string, byte[]>();
			// Each chunk has a four-byte name and a little-endian four-byte size that includes the
			// eight header bytes, because bodies are read from offset 8 and the next chunk starts
			// at chunk + size. For example, size bytes 0x20,0x01,0,0 give 0x120 = 288.
			for( ; chunk <= data.Length - 8; chunk += cmp)
			{
				// チャンク名とサイズ
				cmp = data[chunk + 4] + (data[chunk + 5] << 8) + (data[chunk + 6] << 16) + (data[chunk + 7] << 24);
				if(data[chunk] == 0x4D && data[chunk + 1] == 0x53 && data[chunk + 2] == 0x47 && data[chunk + 3] == 0x48)
				{
					// MSGH メッセージファイルのバージョン＆言語
					continue;
				}
				else if(data[chunk] == 0x4D && data[chunk + 1] == 0x53 && data[chunk + 2] == 0x49 && data[chunk + 3] == 0x44)
				{
					// MSID メッセージファイル内のメッセージIDリスト
					list_id = new List<string>();
					// IDs are UTF-8 strings, each ended by a zero byte. An empty one is stored as
					// null so later positions still line up with their messages.
					for(int i = 8, pos = i; i < cmp; i++)
					{
						if(data[chunk + i] == 0)
						{
							int length = i - pos;
							list_id.Add(0 < length ? Encoding.UTF8.GetString(data, chunk + pos, length) : null);
							pos = i + 1;
						}
					}
				}
				else if(data[chunk] == 0x4D && data[chunk + 1] == 0x45 && data[chunk + 2] == 0x53 && data[chunk + 3] == 0x47)
				{
					// メッセージファイル内のメッセージ部分
					int counter = (list_id != null ? list_id.Count : 0);
					int index = 0;
					// Messages are UTF-16LE, each ended by two zero bytes at an even offset. The
					// n-th message pairs with the n-th ID, and its stored bytes include the
					// terminator. Messages whose ID is null or past the end of the ID list are
					// skipped.
					for(int i = 8, pos = i; i < cmp - 1; i += 2)
					{
						if(data[chunk + i] == 0 && data[chunk + i + 1] == 0)
						{
							if(index < counter && string.IsNullOrEmpty(list_id[index]) == false)
							{
								string tag = list_id[index];
								byte[] msg = GetBytes(data, chunk + pos, i - pos + 2);
								if(m_dicMsg.ContainsKey(tag))
								{
									// A duplicate ID overwrites the earlier entry, so the last
									// loaded file wins.
									m_dicMsg[tag] = msg;
								}
								else
								{
									m_dicMsg.Add(tag, msg);
								}
							}
							pos = i + 2;
							index++;
						}
					}
				}
				else
				{
					// 不明なチャンク
					break;
				}
			}

			// 要素をクリアする
			if(list_id != null)
			{
				list_id.Clear();
				list_id = null;
			}
		}
	}

	/// <summary>バイナリデータ配列の部分切り出し</summary>
	byte[] GetBytes(byte[] data, int idx, int length)
	{
		byte[] ret = new byte[length];
		for(int i = 0; i < length; i++)
		{
			ret[i] = data[idx + i];
		}
		return ret;
	}

	/// <summary>メッセージデータ取得(指定したIDのデータがなかった場合はIDそのものを返す)</summary>
	public byte[] GetMsgBytes(string msg_id, bool clearTemp = true)
	{
		// 指定したIDのメッセージデータを取得
		byte[] msg = null;
		if(m_dicMsg != null && string.IsNullOrEmpty(msg_id) == false)
		{
			m_dicMsg.TryGetValue(msg_id, out msg);
		}

		if(msg != null)
		{
			// 反映用データ
			List<byte> list = new List<byte>(msg);

			// 挿入処理
			int length = msg.Length;
			int tpos = 0;
			// Walks backwards in two-byte steps, reading a code pair (kind, func). Edits to the
			// copy happen only at or after i, so the offsets still to be visited in msg remain
			// valid in the list.
			for(int i = length - 4; 0 <= i; i -= 2)
			{
				ushort kind = (ushort)(msg[i] + (msg[i + 1] << 8));
				ushort func = (ushort)(msg[i + 2] + (msg[i + 3] << 8));

				if(kind == 0x0003)
				{
					if(func == 0x0001)
					{
						// 挿入してくるタグ
						int tsize = tpos - (i + 4) + 1;
						// tpos holds the last payload byte, which the closing marker set. Example:
						// opening pair at 10, payload at 14..17, closing pair at 18. At 18, tpos
						// became 17; here tsize = 17 - 14 + 1 = 4 and tpos becomes 14.
						tpos = i + 4;

						if(0 < tsize)
						{
							// Removes the opening pair, the payload and the closing pair (12 bytes
							// from offset 10 in the example), then puts the registered bytes in
							// their place; an unregistered tag just disappears.
							list.RemoveRange(tpos - 4, tsize + 8); // 挿入タグ削除
							if(m_dicTemp != null)
							{
								string tag = Encoding.Unicode.GetString(msg, tpos, tsize);

								byte[] insert;
								if(m_dicTemp.TryGetValue(tag, out insert))
								{
									if(insert != null)
									{
										list.InsertRange(tpos - 4, insert); // メッセージ挿入
									}
								}
							}
						}
					}
					else if(func == 0x0002)
					{
						// 挿入確認終端
						tpos = i - 1;
					}
				}
				else if(kind == 0x0018)
				{
					// メンバーの名前を自動で挿入
					if(func == 0x0001)
					{
						// 挿入してくるメンバーID
						int tsize = tpos - (i + 4) + 1;
						tpos = i + 4;

						if(0 < tsize)
						{
							list.RemoveRange(tpos - 4, tsize + 8); // 挿入する値を削除
							if(getMemberName != null)
							{
								string tag = Encoding.Unicode.GetString(msg, tpos, tsize);
								int member_id;
								// The payload must parse as an int. If it does not, or there is no
								// callback, or the name is empty, the placeholder is removed with
								// nothing in its place.
								if(int.TryParse(tag, out member_id))
								{
									string insert = getMemberName(member_id);
									if(string.IsNullOrEmpty(insert) == false)
									{
										byte[] bytes = Encoding.Unicode.GetBytes(insert);
										list.InsertRange(tpos - 4, bytes); // メッセージ挿入
									}
								}
							}
						}
					}
					else if(func == 0x0002)
					{
						// 挿入確認終端
						tpos = i - 1;
					}
				}

				// 制御コードなので2Byte分余分に減らす
				if(0 < kind && kind <= 0x001F && 0 < func && func <= 0x0003)
				{
					// Skips the other half of a matched pair so the next read does not straddle
					// it.
					i -= 2;
				}
			}

			// Inserted values last for one lookup. InsertMsg passes false so that building one
			// value does not clear the others already registered.
			if(clearTemp) ClearTemp();
			return list.ToArray();
		}

		// 指定したIDのデータがなかったので未登録を示すデフォルトを返す
		if(clearTemp) ClearTemp();
		// An unknown ID comes back as the ID text itself; an empty ID gives null.
		return string.IsNullOrEmpty(msg_id) ? null : Encoding.Unicode.GetBytes(msg_id);
	}

	/// <summary>挿入用データをクリアする</summary>
	public void ClearTemp()
	{
		if(m_dicTemp != null)
		{
			m_dicTemp.Clear();
			m_dicTemp = null;
		}
	}

	/// <summary>指定したメッセージIDが存在するか</summary>
	public bool ExistsId(string msg_id)
	{
		bool isRet = false;
		if(m_dicMsg != null && string.IsNullOrEmpty(msg_id) == false)
		{
			isRet = m_dicMsg.ContainsKey(msg_id);
		}

		return isRet;
	}

	/// <summary>指定したメッセージ指定取得</summary>
	public string GetMsg(string msg_id)
	{
		// GetMsgBytes returns null only for an empty ID, so that ID is returned as is.
		byte[] data = GetMsgBytes(msg_id);
		if(data == null) return msg_id;

		string rmsg = string.Empty;
		int length = data.Length;
		bool isRead = false;

		// Converts the spliced bytes two at a time. Units above 0x1F are characters; lower ones
		// are control codes, and the unit after each is read as func.
		for(int i = 0; i <= length - 2; i += 2)
		{
			ushort kind = (ushort)(data[i] + (data[i + 1] << 8));

			if(0x001F < kind)
			{
				// 制御コード以外
				if(isRead == false) rmsg += Encoding.Unicode.GetString(data, i, 2);
				continue;
			}

			ushort func = (ushort)((i <= length - 4) ? data[i + 2] + (data[i + 3] << 8) : 0);

			if(kind == 0x0001)
			{
				if(func == 0x0001) // ルビ開始
				{
					i += 2;
				}
				else if(func == 0x0002) // ルビ親終了
				{
					isRead = true;
					i += 2;
				}
				else if(func == 0x0003) // ルビ終了
				{
					isRead = false;
					i += 2;
				}
			}
			else if(kind == 0x0003) // 挿入タグ
			{
				if(func == 0x0001) // 挿入階層始まり
				{
					isRead = true;
					i += 2;
				}
				else if(func == 0x0002) // 挿入階層終わり
				{
					isRead = false;
					i += 2;
				}
			}
			else if(kind == 0x000A || kind == 0x000D) // \r\n 環境毎に挙動が違うので明示
			{
				// Both CR and LF become CRLF, and a CR followed by LF is consumed as a single
				// break.
				rmsg += "\r\n";
				if(kind == 0x000D && func == 0x000A)
				{
					// 改行コードの終わりを飛ばす
					i += 2;
				}
			}
			else
			{
				if(kind == 0x000C || kind == 0x000E)
				{
					// \f などは除外
					continue;
				}
				else if(0x0009 <= kind && kind <= 0x000F)
				{
					// \t \v 未使用なので除外
					continue;
				}

				// Any other control kind uses func 1 and 2 to start and stop skipping text.
				if(func == 0x0001)
				{
					isRead = true;
					i += 2;
				}
				else if(func == 0x0002)
				{
					isRead = false;
					i += 2;
				}
			}
		}

		return rmsg;
	}

	/// <summary>挿入文字をバイナリ形式で登録</summary>
	void InsertMsgBytes(string tag, byte[] bytes)
	{
		// An empty tag or null bytes are ignored; a repeated tag replaces the earlier value.
		if(string.IsNullOrEmpty(tag) == false && bytes != null)
		{
			if(m_dicTemp == null) m_dicTemp = new Dictionary<string, byte[]>();

			if(m_dicTemp.ContainsKey(tag))
			{
				m_dicTemp[tag] = bytes;
			}
			else
			{
				m_dicTemp.Add(tag, bytes);
			}
		}
	}


	/// <summary>挿入文字を登録</summary>
	public void InsertMsg(string tag, string msg, eMsgKind kind = eMsgKind.MsgID)
	{
		if(string.IsNullOrEmpty(tag) == false)
		{
			switch(kind)
			{
			case eMsgKind.MsgID:
				{
					// MsgID resolves the value as another message, or as the ID text if unknown,
					// without clearing pending inserts.
					InsertMsgBytes(tag, GetMsgBytes(msg, false));
				}
				break;

			case eMsgKind.Text:
				{
					// Empty text registers nothing, so at lookup that tag is removed with no
					// replacement.
					if(string.IsNullOrEmpty(msg) == false)
					{
						// 数字もしくは文字列
						byte[] temp = Encoding.Unicode.GetBytes(msg);
						InsertMsgBytes(tag, temp);
					}
				}
				break;
			}
		}
		else
		{
			Debug.LogWarning("先頭文字列を指定してください");
		}
	}

	/// <summary>挿入文字を登録</summary>
	public void InsertMsg(string tag, int num)
	{
		// Numbers are inserted as their decimal text; for example, 1500 becomes "1500".
		InsertMsg(tag, num.ToString(), eMsgKind.Text);
	}

	//--------------------------------------------------
	// タイピング
	//--------------------------------------------------
	/// <summary>タイピング処理</summary>
	void InitTyping()
	{
		// Registers the callback and resets both factors, so the effective rate starts at 45
		// characters per second.
		EarthUIText.onTyping = OnTyping;
		m_typingPerSec = 45;
		m_typingSpeed = 1;
		UpdateTypingSpeed();
		m_listSENG = msgSE.GetNG();
	}


	/// <summary>1秒あたりの表示文字数(HD基準値)</summary>
	public float typingPerSec
	{
		set { m_typingPerSec = value; UpdateTypingSpeed(); }
		get { return m_typingPerSec; }
	}

	/// <summary>タイピング速度</summary>
	public float typingSpeed
	{
		set { m_typingSpeed = value; UpdateTypingSpeed(); }
		get { return m_typingSpeed; }
	}

	/// <summary>タイピング速度を反映する</summary>
	public void UpdateTypingSpeed()
	{
		// EarthUIText uses the product of the two; for example, 45 * 1.5 = 67.5 characters per
		// second.
		EarthUIText.typingPerSec = m_typingPerSec * m_typingSpeed;
	}

	/// <summary>タイピング中に呼ばれる関数</summary>
	void OnTyping(char c)
	{
		if(IsTypingSENG(c) == false)
		{
			// The sound plays at most once every 0.05 s of real time, not once per character. The
			// timestamp advances even when no callback is set.
			if(TypingSeTime <= Time.realtimeSinceStartup - m_typingSeTime)
			{
				if(onPlayTypingSE != null)
				{
					onPlayTypingSE();
				}
				m_typingSeTime = Time.realtimeSinceStartup;
			}
		}
	}

	/// <summary>指定した文字がタイピングSE処理を行わない設定か</summary>
	public bool IsTypingSENG(char c)
	{
		// Linear search from the end; with no list, every character may play the sound.
		if(m_listSENG != null)
		{
			for(int i = m_listSENG.Length-1; 0 <= i; i--)
			{
				if(m_listSENG[i] == c)
				{
					return true;
				}
			}
		}
		return false;
	}
}
