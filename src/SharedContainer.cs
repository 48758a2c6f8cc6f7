/*
 * Wraps a dictionary so that adding, removing and reading report missing or duplicate keys instead
 * of throwing.
 */
using System;
using System.Collections.Generic;

using UnityEngine;
/// <summary>共通型の状態の為の辞書クラス(シングルトン推奨)</summary>
public class SharedContainer<TKey, TValue> where TKey : class where TValue : UnityEngine.Object
{
	public SharedContainer(){}

	readonly Dictionary<TKey, TValue> dict = new Dictionary<TKey, TValue>();

	/// <summary>
	/// Exposes the live dictionary, so changes made through it bypass these checks.
	/// </summary>
	public Dictionary<TKey, TValue> dictionary{
		get{ return dict; }
	}

	/// <summary>追加</summary>
	public bool Add(TKey key, TValue val)
	{
		// An existing key keeps its value; false is returned instead of overwriting it.
		if (IsExist(key)) return false;

		dict.Add(key, val);

		return true;
	}
	/// <summary>削除</summary>
	public bool Remove(TKey key)
	{
		if (!IsExist(key)) return false;

		dict.Remove(key);

		return true;
	}
	/// <summary>指定のキーと対になる値が含まれているか判定する</summary>
	public bool IsExist(TKey key)
	{
		// Null keys count as absent, so Add, Remove and Get never pass null to the dictionary.
		if(key==null) return false;
		return dict.ContainsKey(key);
	}
	/// <summary>キーから値を取得する</summary>
	public TValue Get(TKey key)
	{
		if (IsExist(key)) return dict[key];

		return null;
	}
}
