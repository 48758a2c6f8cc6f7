/// <summary>
///  entityProduct.cs
/// </summary>
using MiniJSON;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

/// <summary>
/// One store product row from the server's JSON, holding the store product id and its price and
/// coin amounts.
/// </summary>
public class entityProduct {

	public string	itemId;						//アイテムID
	public int		deviceType;					//端末種類で分ける(0:apple 1:google)
	public string	productId;					//商品ID

	public int		yen;
	public int		coin;
	public int		coinFree;
}
/// <summary>
///  dbProduct.cs
/// </summary>
public class dbProduct : SingletonMonoBehaviour<dbProduct> {

	/// <summary>
	/// Created only in Awake, so any call made before Awake would meet a null dictionary.
	/// </summary>
	private Dictionary<string, entityProduct> m_cache;

	protected override void Awake()
	{
		base.Awake();

		m_cache = new Dictionary<string, entityProduct>();
	}

	// 辞書を返す.
	public Dictionary<string, entityProduct> GetDictionary() {return m_cache;}

	public virtual int				GetCount() { return m_cache.Count; }
	public virtual bool				Is( string id ) { return m_cache.ContainsKey( id ); }
	/// <summary>
	/// Returns null for an unknown itemId.
	/// </summary>
	public entityProduct			Get( string id ){ if( m_cache.ContainsKey(id) ) { return m_cache[id]; } return null; }

	public void UpdateFromJson(string text)
	{
		// Replaces the whole cache on each call. If the JSON has no "storeItemList" key, the cache
		// is left empty.
		m_cache.Clear();

		IDictionary dict = (IDictionary)Json.Deserialize(text);
		
		if (dict.Contains("storeItemList")) {
			IList array = (IList)dict["storeItemList"];
			
			// Each element must be a JSON object, because the foreach casts every element to
			// IDictionary.
			foreach (IDictionary data	in	array) {
				entityProduct entity = new entityProduct();

				entity.itemId				= dbUtil.GetString(data, "itemId");
				entity.productId			= dbUtil.GetString(data, "productId");

				entity.yen				= (int)dbUtil.GetInt(data, "yen", 0);
				entity.coin				= (int)dbUtil.GetInt(data, "coin", 0);
				entity.coinFree			= (int)dbUtil.GetInt(data, "coinFree", 0);

				// Dictionary.Add throws on a repeated itemId and stops the loop, so only the
				// entries added before that one remain.
				m_cache.Add(entity.itemId, entity);

				// 端末種類(apple:0 google:1)
				entity.deviceType		= (int)dbUtil.GetInt(data, "deviceType", -1);
			}
		}
	}
}
