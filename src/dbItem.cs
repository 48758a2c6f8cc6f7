/*
 * Keeps item master records keyed by item id, loaded from a JSON text file or a MessagePack file
 * into entityItem objects through Add, where a duplicate id overwrites. The JSON loader merges
 * into existing entries; the MessagePack loader clears the cache once the file is found.
 * entityItem turns its integer fields into yes/no checks. dbItem adds lookups and two static
 * helpers: one sorts an id into a sub-category, the other reads an evolution number from the id's
 * last letter.
 */
using System.Collections;
using System.Collections.Generic;
using MiniJSON;
using MsgPack;

public class entityItem
{
	public string id;
	public int category;
	public string iconFilename;
	public int referenceBookNo;
	public int max;
	public int unit;
	public int rare;
	public int sell;
	public int useBattle;
	public int baggageMax;
	public int buyingGoldPrice;
	public int sellingGoldPrice;

	public entityItem()
	{

	}

	public void SetFromRaw(item_mast_raw raw)
	{
		id = raw.id;
		category = raw.category;
		iconFilename = raw.iconFilename;
		referenceBookNo = raw.referenceBookNo;
		max = raw.max;
		unit = raw.unit;
		rare = raw.rare;
		sell = raw.sell;
		useBattle = raw.useBattle;
		baggageMax = raw.baggageMax;
		buyingGoldPrice = raw.buyingGoldPrice;
		sellingGoldPrice = raw.sellingGoldPrice;
	}

	public bool isUseBattle()
	{
		// Any nonzero bit counts, so an item with only the MAP bit (useBattle 2) also returns
		// true.
		return useBattle != 0;
	}

	public int GetSellGoldPrice()
	{
		return sellingGoldPrice;
	}

	public bool IsSell()
	{
		return sell != 0;
	}
}

public class dbItem : SingletonMonoBehaviour<dbItem>
{
	/// <summary>
	/// Bits of entityItem.useBattle: where the item can be used, and whether it revives the whole
	/// party (such items are used automatically, so the battle item list doesn't let them be
	/// tapped).
	/// </summary>
	[System.Flags]
	public enum eItemUseMode
	{
		BATTLE = 1 << 0,
		MAP = 1 << 1,
		RESURECT_ALL = 1 << 2,
	}

	private Dictionary<string, entityItem> m_cache = new Dictionary<string, entityItem>();
	public Dictionary<string, entityItem> dict { get { return m_cache; } }
	public readonly string[] TREASURE_BOX_ITEM_ID_ARR = new string[] { "ITMG1500", "ITMG1501", "ITMG1502", "ITMG1503" };

	public void Clear()
	{
		m_cache.Clear();
	}

	protected override void Awake()
	{
		base.Awake();
		Clear();
	}

	public bool Is(string id)
	{
		if(string.IsNullOrEmpty(id))
			return false;

		return m_cache.ContainsKey(id);
	}

	public void Add(entityItem entity)
	{
		m_cache[entity.id] = entity;
	}

	/// <summary>
	/// An unknown id returns null rather than a placeholder.
	/// </summary>
	public entityItem Get(string id)
	{
		entityItem param;
		if (m_cache.TryGetValue(id, out param))
			return param;
		return null;
	}

	/// <summary>
	/// Returns the live cache, the same instance as dict, not a copy.
	/// </summary>
	public Dictionary<string, entityItem> Get()
	{
		return this.m_cache;
	}

	public void Del(string id)
	{
		if(m_cache.ContainsKey(id))
		{
			m_cache.Remove(id);
		}
	}

	private void AddFromJson(string text)
	{
		//ルートをリスト型にキャストする
		IList rootList = Json.Deserialize(text) as IList;

		//リストのカウント分ループ
		int count = rootList.Count;
		for (int i = 0; i < count; ++i)
		{
			//Jsonから任意のクラスへの変換
			Dictionary<string, object> item = rootList[i] as Dictionary<string, object>;
			entityItem entity = new entityItem();

			entity.id = dbUtil.GetString(item, "id");
			// JSON defaults when a key is missing: category 1, rare 1, baggageMax 9, and 0 for the
			// other numbers; the MessagePack path copies raw values as they are.
			entity.category = dbUtil.GetInt(item, "category", 1);
			entity.iconFilename = dbUtil.GetString(item, "iconFilename");
			entity.referenceBookNo = dbUtil.GetInt(item, "referenceBookNo", 0);
			entity.max = dbUtil.GetInt(item, "max", 0);
			entity.unit = dbUtil.GetInt(item, "unit", 0);
			entity.rare = dbUtil.GetInt(item, "rare", 1);
			entity.sell = dbUtil.GetInt(item, "sell", 0);
			entity.useBattle = dbUtil.GetInt(item, "useBattle", 0);
			entity.baggageMax = dbUtil.GetInt(item, "baggageMax", 9);
			entity.buyingGoldPrice = dbUtil.GetInt(item, "buyingGoldPrice", 0);
			entity.sellingGoldPrice = dbUtil.GetInt(item, "sellingGoldPrice", 0);

			this.Add(entity);
		}
	}

	public bool LoadCache(string filename)
	{
		// Nothing is cleared here, so the JSON entries merge over what is already loaded.
		string loadpath = ExternalUtil.CreateFullpath(filename, eLOAD_PATH.PERMANENT, false);
		var cache = new TextReader(loadpath, filename);
		if(cache.Exist())
		{
			AddFromJson(cache.text);
			return true;
		}
		return false;
	}

	private void AddFromMsgPack(byte[] bytes)
	{
		var msgpack = new ObjectPacker();
		var unpacked = msgpack.Unpack<item_mast_raw[]>(bytes);

		for(int i = 0, imax = unpacked.Length; i < imax; i++)
		{
			var entity = new entityItem();
			entity.SetFromRaw(unpacked[i]);
			this.Add(entity);
		}
	}

	public bool LoadMessagePack(string filename)
	{
		var cache = new CacheReader();
		cache.Initialize(filename, eLOAD_PATH.PERMANENT, true);
		if(cache.Exist())
		{
			// Clearing waits until the file is found, so a missing file keeps the current items.
			this.Clear();
			AddFromMsgPack(cache.GetAllBytes());
			cache.Terminate();
			return true;
		}
		cache.Terminate();
		return false;
	}

	public eITEMCATEGORY_SUB GetItemCategorySub(string itemId)
	{
		// The fixed ids are checked before the Earth.Item queries, so they take priority. ITMG0001
		// and ITMG0005 both map to MAGICSTONE, and any id matching no branch becomes ITEM.
		if (itemId == "ITMG0001" || itemId == "ITMG0005")
		{
			return eITEMCATEGORY_SUB.MAGICSTONE;
		}
		else if (itemId == "ITMG0002")
		{
			return eITEMCATEGORY_SUB.GET_MONEY;
		}
		else if (itemId == "ITMG0003")
		{
			return eITEMCATEGORY_SUB.GET_FRIENDPOINT;
		}
		else if (itemId == "ITMG0004")
		{
			return eITEMCATEGORY_SUB.GET_BATTLEPOINT;
		}
		else if(Earth.Item.IsQuest(itemId))
		{
			return eITEMCATEGORY_SUB.QUESTITEM;
		}
		else if (Earth.Item.IsBox(itemId))
		{
			return eITEMCATEGORY_SUB.BOX;
		}
		return eITEMCATEGORY_SUB.ITEM;
	}

	public static int GetNumFromGemRare(string item_id)
	{
		return 1;
	}

	public static int GetEvolutionNum(string item_id)
	{
		int evoNum = 0;
		if (!string.IsNullOrEmpty(item_id))
		{
			// The last character decides the result: an uppercase letter from 'A' (65) to 'Z' (90)
			// gives 1 plus its offset from 'A', so 'A' gives 1, 'C' gives 3 and 'Z' gives 26. Any
			// other final character, or a null or empty id, gives 0.
			int nLength = item_id.Length;
			char evo = item_id[nLength - 1];
			if (65 <= evo && evo <= 90)
			{
				evoNum = 1;
				for (int i = 0; i < 26; i++)
				{
					if ((char)(65 + i) == evo)
					{
						evoNum += i;
						break;
					}
				}

			}
		}
		return evoNum;
	}
}
