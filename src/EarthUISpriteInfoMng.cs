/*
 * Maps sprite names to EarthUISpriteInfo and serializes the whole table as a sequence of chunk
 * groups, one group per sprite. Reading is driven by SetInfoValue: a NAME chunk starts a new info,
 * and the TYPE, BORD, PACK and MASK chunks that follow fill it. Writing emits the groups in key
 * order using that same layout. UpdateAtlasInfo derives from the packed entries which sprites each
 * atlas uses, and GetAtlasSpriteNames answers from that derived table.
 */
using System.Collections.Generic;

using Earth.Util.Extentions;

/// <summary>
/// UIスプライト情報の管理
/// </summary>
public class EarthUISpriteInfoMng : EarthUIInfoMng<EarthUISpriteInfoMng, string, EarthUISpriteInfo> 
{
	private static readonly string[] ChunkNames =
	{
		"NAME", "TYPE", "BORD", "PACK", "MASK"
	};
	
	private struct eChunk {
		public const int NAME = 0;	// リソース名
		public const int TYPE = 1;	// スプライトタイプ
		public const int BORD = 2;	// ボーダーデータ
		public const int PACK = 3;	// パッキング情報
		public const int MASK = 4;	// マスク情報
	};
	
	// アトラスデータ
	private struct AtlasInfo
	{
		public string atlasName;
		public string[] spriteNames;
	}
	/// <summary>
	/// Built by UpdateAtlasInfo and not refreshed when infos change until that is called again. It
	/// is null when no sprite is packed.
	/// </summary>
	private AtlasInfo[] m_atlasInfo;

	//----------------------------------------------
	//! @brief 情報取得
	//----------------------------------------------
	public EarthUISpriteInfo GetInfo(UnityEngine.Sprite sprite)
	{
		// Entries are keyed by the sprite's name, so two sprites with the same name share one
		// info.
		return (sprite != null) ? GetInfo(sprite.name) : null;
	}

	//----------------------------------------------
	//! @brief 情報設定
	//----------------------------------------------
	public void SetInfo(UnityEngine.Sprite sprite, EarthUISpriteInfo info)
	{
		if (sprite != null) {
			SetInfo(sprite.name, info);
		}
	}

	/// <summary>
	///	インフォ情報の値を登録する
	/// </summary>
	protected override void SetInfoValue(ref EarthUISpriteInfo info, byte[] data, ref int i)
	{
		switch (EarthUIInfoUtil.GetChunk(data, ref i, ChunkNames)) {
		case eChunk.NAME: // リソース名
			// The new object is handed back through info so that later chunks in the same group
			// fill it. If the name is already registered, the existing entry stays in the table
			// and the new object is filled but not stored.
			info = new EarthUISpriteInfo();
			string resourceName = EarthUIInfoUtil.GetText(data, ref i);
			if (!m_infoList.ContainsKey(resourceName)) {
				m_infoList.Add(resourceName, info);
			}
			break;

		case eChunk.TYPE: // スプライトタイプ
			// 1 and 2 select the window types, and any other number falls back to Simple,
			// mirroring the values WriteInfoData writes.
			switch (EarthUIInfoUtil.GetInt(data, ref i)) {
			case 1:
				info.spriteType = EarthUISpriteInfo.eType.Window;
				break;
			case 2:
				info.spriteType = EarthUISpriteInfo.eType.WindowRepeat;
				break;
			default:
				info.spriteType = EarthUISpriteInfo.eType.Simple;
				break;
			}
			break;

		case eChunk.BORD:	// ボーダーデータ
			// The four values are read in the order left, bottom, right, top, the same order
			// WriteInfoData writes them.
			info.borderLeft = EarthUIInfoUtil.GetInt(data, ref i);
			info.borderBottom = EarthUIInfoUtil.GetInt(data, ref i);
			info.borderRight = EarthUIInfoUtil.GetInt(data, ref i);
			info.borderTop = EarthUIInfoUtil.GetInt(data, ref i);
			break;

		case eChunk.PACK:	// パッキングデータ
			info.fileName = EarthUIInfoUtil.GetText(data, ref i);
			info.atlasName = EarthUIInfoUtil.GetText(data, ref i);
			break;

		case eChunk.MASK:	// マスクデータ
			info.hasMask = EarthUIInfoUtil.GetBool(data, ref i);
			break;

		default:
			// An unknown tag moves the position to the end of data, so nothing after it is read.
			i = data.Length;
			break;
		}
	}

	/// <summary>
	///	管理しているデータをリストに変換
	/// </summary>
	protected override void WriteInfoData(out List<byte> data)
	{
		data = new List<byte>();

		// キー順に並び変える
		SortedDictionary<string, EarthUISpriteInfo> sorted = new SortedDictionary<string, EarthUISpriteInfo>(m_infoList);
		// Copying into a SortedDictionary makes the output follow key order whatever the insertion
		// order. NAME leads each group because the reader creates the info object on it.
		foreach (var info in sorted) {
			// 設定名
			EarthUIInfoUtil.SetChunk(data, ChunkNames[eChunk.NAME]);
			EarthUIInfoUtil.SetValue(data, info.Key);

			// スプライトタイプ
			EarthUIInfoUtil.SetChunk(data, ChunkNames[eChunk.TYPE]);
			switch (info.Value.spriteType) {
			case EarthUISpriteInfo.eType.Window:
				EarthUIInfoUtil.SetValue(data, 1);
				break;
			case EarthUISpriteInfo.eType.WindowRepeat:
				EarthUIInfoUtil.SetValue(data, 2);
				break;
			default:
				EarthUIInfoUtil.SetValue(data, 0);
				break;
			}

			// ボーダーデータ
			EarthUIInfoUtil.SetChunk(data, ChunkNames[eChunk.BORD]);
			EarthUIInfoUtil.SetValue(data, info.Value.borderLeft);
			EarthUIInfoUtil.SetValue(data, info.Value.borderBottom);
			EarthUIInfoUtil.SetValue(data, info.Value.borderRight);
			EarthUIInfoUtil.SetValue(data, info.Value.borderTop);

			// パッキング
			EarthUIInfoUtil.SetChunk(data, ChunkNames[eChunk.PACK]);
			EarthUIInfoUtil.SetValue(data, info.Value.fileName);
			EarthUIInfoUtil.SetValue(data, info.Value.atlasName);

			// マスク情報
			EarthUIInfoUtil.SetChunk(data, ChunkNames[eChunk.MASK]);
			EarthUIInfoUtil.SetValue(data, info.Value.hasMask);
		}
	}

	/// <summary>
	///	アトラス情報を更新
	/// </summary>
	public void UpdateAtlasInfo()
	{
		if (m_infoList != null) {
			Dictionary<string, List<string>> dic = new Dictionary<string, List<string>>();
			List<string> list;

			// リソースを検索
			foreach (var info in m_infoList) {
				// Sprites "a" and "b" in atlas "X" and "c" in atlas "Y" give two AtlasInfo
				// entries: X with {a, b} and Y with {c}.
				if (info.Value.packed) {
					if (dic.TryGetValue(info.Value.atlasName, out list) == false) {
						list = new List<string>();
						dic.Add(info.Value.atlasName, list);
					}
					if (list != null) {
						list.Add(info.Key);
					}
					list = null;
				}
			}

			// アトラス情報を作成
			int size = dic.Count;
			if ( size == 0 ){
				m_atlasInfo = null;
			} else {
				// The order of m_atlasInfo follows the dictionary's enumeration order.
				m_atlasInfo = new AtlasInfo[size];
				int i = 0;
				foreach (var kvp in dic) {
					if (i < size) {
						m_atlasInfo[i] = new AtlasInfo();
						m_atlasInfo[i].atlasName = kvp.Key;
						m_atlasInfo[i].spriteNames = kvp.Value.ToArray();
						++i;
					}
					kvp.Value.Clear();
				}
			}
			// 全て削除
			dic.Clear();
		}
	}

	/// <summary>
	///	指定アトラスが使用しているスプライトを取得
	/// </summary>
	/// <param name="atlasName">"アトラス名(拡張子抜き)"</param>
	/// <returns>スプライト名配列</returns>
	public string[] GetAtlasSpriteNames(string atlasName)
	{
		if (m_atlasInfo != null) {
			for (int i = m_atlasInfo.Length - 1; 0 <= i; --i) {
				// Returns the stored array itself rather than a copy. The result is null when no
				// atlas has that name or the table was never built.
				if (m_atlasInfo[i].atlasName == atlasName) {
					return m_atlasInfo[i].spriteNames;
				}
			}
		}

		return null;
	}

}
