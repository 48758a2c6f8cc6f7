/*
 * Keeps a prefab name and a list of (file name, resource type) pairs for a UI app, reads and
 * writes them as named chunks through EarthUIInfoUtil, and can render the list as a sorted CSV.
 * Loading goes through SetInfoValue, one chunk per call, which adds pairs with AddRes. Saving
 * writes the prefab name and then one RFNM/RTYP pair per resource. The list is created on the
 * first AddRes and dropped by Clear, so each reader treats a null list as empty.
 */
using System.Collections.Generic;
using UnityEngine;
using Earth.Util.Extentions;

/// <summary>
/// UIアプリ読み込みで使用リソース情報
/// </summary>
public class EarthUIResInfo : EarthUIInfo
{
	private List<Res>	m_resList;	// リソースリスト
	private string		m_prefabname = null;	// プリハブ名

	// セーブチャンク名テーブル
	private static readonly string[] ChunkNames = new string[] { "NAME", "RNUM", "RFNM", "RTYP" };

	/// <summary>
	/// One resource entry. The same file name may appear under several types.
	/// </summary>
	private class Res
	{
		public string		filename;
		public eUIResType	type;
	};

	//---------------------------------------------
	//!	セーブチャンク
	//---------------------------------------------
	private struct eChunk
	{
		public const int NAME = 0;	// プリハブ名
		public const int RNUM = 1;	// リソース数
		public const int RFNM = 2;	// リソースファイル名
		public const int RTYP = 3;	// リソースタイプ
	};

	/// <summary>
	/// インフォシート情報破棄
	/// </summary>
	public override void Clear()
	{
		base.Clear();
		m_prefabname = null;
		if(m_resList != null){
			m_resList.Clear();
			m_resList = null;
		}
	}

	//---------------------------------------------
	//!	プロパティ操作
	//---------------------------------------------
	public string prefabname {
		get { return m_prefabname; }
		set {
			// Assigning the current name again leaves isChanged untouched.
			if (m_prefabname != value) {
				m_prefabname = value;
				isChanged = true;
			}
		}
	}

	/// <summary>
	///	使用リソース情報追加
	/// </summary>
	public bool AddRes(string filename, eUIResType type)
	{
		if (m_resList == null) {
			m_resList = new List<Res>();
		}
		// A pair that is already present is not added again, and false is returned. The same name
		// with another type is a separate entry.
		foreach (Res res in m_resList) {
			if (res.filename == filename && res.type == type) {
				return false;
			}
		}

		Res r = new Res();
		r.filename = filename;
		r.type = type;
		m_resList.Add(r);
		return true;
	}

	/// <summary>
	///	リソース数
	/// </summary>
	public int resCount {
		get { return (m_resList != null) ? m_resList.Count : 0; }
	}

	/// <summary>
	///	リソース情報取得
	/// </summary>
	public bool GetRes(int index, out string filename, out eUIResType type)
	{
		// An out-of-range index or a missing list yields an empty string, eUIResType.Unknown and
		// false.
		if (m_resList != null && 0 <= index && index < m_resList.Count) {
			Res res = m_resList[index];
			filename = res.filename;
			type = res.type;
			return true;
		}
		filename = string.Empty;
		type = eUIResType.Unknown;
		return false;
	}

	/// <summary>
	///	リソースタイプに含まれているかチェック
	/// </summary>
	public bool Contains(string filename, eUIResType type)
	{
		if (m_resList != null) {
			for (int i = m_resList.Count-1; 0 <= i; i--) {
				if (m_resList[i].type == type && m_resList[i].filename == filename) {
					return true;
				}
			}
		}
		return false;
	}

	/// <summary>
	///	リソースタイプに含まれているかチェック
	/// </summary>
	public bool Contains(string filename, eUIResType type, int index)
	{
		// Matches filename against the tail of a stored name starting at position index, and only
		// when the stored name ends exactly there. With filename "btn" and index 4, "ico_btn"
		// (length 7 = 4+3) matches because characters 4..6 are "btn", but "ico_btn2" does not. The
		// first index characters are never compared.
		if (!string.IsNullOrEmpty(filename)) {
			int fl = filename.Length;
			int pos = index;

			if (m_resList != null) {
				Res res;
				for (int i = m_resList.Count-1; 0 <= i; i--) {
					res = m_resList[i];
					if (res.type == type && res.filename.Length == (pos+fl)) {
						// index is reused as the character counter, and reaching fl means every
						// character matched.
						for (index = 0; index < fl; index++) {
							if (res.filename[pos+index] != filename[index]) {
								break;
							}
						}
						if (index == fl) {
							return true;
						}
					}
				}
			}
		}
		return false;
	}

	/// <summary>
	///	インフォ情報の値を登録する
	/// </summary>
	protected override void SetInfoValue(byte[] data, ref int i, int length)
	{
		// Each call consumes one chunk tag and its value, advancing i.
		switch (EarthUIInfoUtil.GetChunk(data, ref i, ChunkNames)) {
		case eChunk.NAME: // プリハブ名設定
			prefabname = EarthUIInfoUtil.GetText(data, ref i);
			break;

		case eChunk.RNUM:	// リソース数設定
			// The stored count is only read to move past it; the list is built from the RFNM
			// entries instead.
			EarthUIInfoUtil.GetInt(data, ref i);
			break;

		case eChunk.RFNM: {	// リソースファイル名設定
			string fileName = EarthUIInfoUtil.GetText(data, ref i);
			// A file name counts only when an RTYP chunk follows it directly. Entries with an
			// empty name or an Unknown type are dropped, and AddRes rejects duplicates.
			if (EarthUIInfoUtil.GetChunk(data, ref i, ChunkNames) == eChunk.RTYP) {
				eUIResType type = (eUIResType)EarthUIInfoUtil.GetInt(data, ref i);
				if (type != eUIResType.Unknown && !string.IsNullOrEmpty(fileName)) {
					AddRes(fileName, type);
				}
			}
		}
			break;

		case eChunk.RTYP:	// リソースタイプ設定
			// A type chunk that is not paired with RFNM is read and discarded.
			EarthUIInfoUtil.GetInt(data, ref i);
			break;

		default:
			// An unknown tag moves the position to length, so nothing after it in this block is
			// read.
			i = length;
			break;
		}
	}

	/// <summary>
	///	管理しているデータをリストに変換
	/// </summary>
	protected override void WriteInfoData(out List<byte> data)
	{
		data = new List<byte>();

		// No RNUM chunk is written, and reading does not need one.
		EarthUIInfoUtil.SetChunk(data, ChunkNames[eChunk.NAME]);
		EarthUIInfoUtil.SetValue(data, prefabname);

		int cnt = resCount;
		string filename;
		eUIResType type;
		for (int i = 0; i < cnt; i++) {
			if (GetRes(i, out filename, out type)) {
				EarthUIInfoUtil.SetChunk(data, ChunkNames[eChunk.RFNM]);
				// Only the bare name is saved, so a stored "atlas/ui_main.png" is written as
				// "ui_main" and loads back without its folder or extension.
				EarthUIInfoUtil.SetValue(data, System.IO.Path.GetFileNameWithoutExtension(filename));
				EarthUIInfoUtil.SetChunk(data, ChunkNames[eChunk.RTYP]);
				EarthUIInfoUtil.SetValue(data, (int)type);
			}
		}
	}

	/// <summary>
	///	リソース情報 CSV 取得
	/// </summary>
	public byte[] GetResInfoCsv()
	{
		if (m_resList != null) {
			int i, c;
			// tpath holds the CSV folder column for each enum value, and values not listed below
			// get "不明".
			System.Array typeList = System.Enum.GetValues(typeof(eUIResType));
			c = typeList.Length;
			string[] tpath = new string[c];

			for(i=0; i<c; i++) {
				switch((eUIResType)typeList.GetValue(i)){
				case eUIResType.Atlas:
					tpath[i] = "data/atlas/";
					break;
				case eUIResType.Prefab:
					tpath[i] = "prefab/";
					break;
				case eUIResType.Font:
				case eUIResType.BitmapFont:
				case eUIResType.BitmapFontTexture:
					tpath[i] = "data/font/";
					break;
				case eUIResType.Sprite:
					tpath[i] = "data/sprite/";
					break;
				case eUIResType.SpriteMask:
					tpath[i] = "data/mask/";
					break;
				case eUIResType.SpriteBlink:
					tpath[i] = "data/blink/";
					break;
				case eUIResType.EffectTexture:
					tpath[i] = "data/effect_mat/";
					break;
				case eUIResType.Animator:
					tpath[i] = "prefab/ui/";
					break;
				case eUIResType.Shader:
					tpath[i] = "Plugins/EarthUI/Resources/Shaders/";
					break;
				case eUIResType.InfoSprite:
				case eUIResType.InfoRes:
				case eUIResType.InfoPrefab:
				case eUIResType.InfoColor:
					tpath[i] = "data/info/";
					break;
				default:
					tpath[i] = "不明";
					break;
				}
			}

			typeList = null;

			c = resCount;
			if (0 < c) {
				List<string> list = new List<string>();
				Res r;
				System.Text.StringBuilder sb = new System.Text.StringBuilder();
				for (i = 0; i < c; i++) {
					r = m_resList[i];
					string fn = r.filename;
					// The prefix rules run in order: "uiapp_" is stripped, then "mask_" names gain
					// "ui", then "pfab_" is stripped. So "uiapp_mask_a" becomes "uimask_a".
					if (fn.StartsWith("uiapp_")) {
						fn = fn.Substring(6);
					}
					if (fn.StartsWith("mask_")) {
						fn = "ui" + fn;
					}
					if (fn.StartsWith("pfab_")) {
						fn = fn.Substring(5);
					}
					sb.Append('\"').Append(tpath[(int)r.type]);
					if (r.type == eUIResType.Prefab) {
						// Prefab rows go under "effect/" when the trimmed name starts with "ef_"
						// and under "ui/" otherwise. A Prefab "pfab_ef_fire" gives the row
						// "prefab/effect/","ef_fire".
						sb.Append(fn.StartsWith("ef_") ? "effect/" : "ui/");
					}
					sb.Append('\"').Append(',');
					sb.Append('\"').Append(fn).Append('\"');
					sb.Append('\r').Append('\n');
					list.Add(sb.ToString());
					// sb is reused for each row, and setting Length to 0 empties it.
					sb.Length = 0;
				}

				// Sorting whole rows orders them by folder and then by name. The header is added
				// only afterwards, so it stays first.
				list.Sort();

				sb.Length = 0;
				sb.Append("\"Type\",\"FileName\"\r\n");

				c = list.Count;
				for (i = 0; i < c; i++) {
					sb.Append(list[i]);
				}

				// ソートしてファイル情報を作成
				return System.Text.Encoding.UTF8.GetBytes(sb.ToString());
			}
		}
		// Reached when there is no list or it holds no entries.
		return null;
	}

	/// <summary>
	/// エフェクトマテリアル情報削除
	/// </summary>
	public void RemoveEffectInfo()
	{
		Res r;
		// Walks backwards so that RemoveAt does not shift entries still to be checked. Only
		// EffectTexture entries whose name ends in ".mat" are removed.
		for (int i = resCount - 1; 0 <= i; i--) {
			r = m_resList[i];
			if (r.type == eUIResType.EffectTexture && r.filename.EndsWith(".mat")) {
				r.filename = null;
				m_resList.RemoveAt(i);
			}
		}
	}

}
