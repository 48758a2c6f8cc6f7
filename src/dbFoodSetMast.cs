/*
 * Groups food set records by their first food id in sorted order, so that a chosen group of foods
 * can be matched to a set id. Each record loaded from JSON or MessagePack has its blank food ids
 * dropped and the rest sorted. Add discards any set whose endDt is already past at load time and
 * files the others in a list keyed by foodId[0]. GetSetFoodId sorts the caller's list the same
 * way, takes the bucket for its first id, and tests each candidate for a time-window and
 * subsequence match. Awake creates the dictionary, so it must run before Clear or either loader.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using MiniJSON;
using MsgPack;

public class entityFoodSetMast
{
	public string id;         //食材IDセットID
	public long startDt;
	public long endDt;
	/// <summary>
	/// Kept sorted with string.Compare, so foodId[0] is the bucket key used by Add and
	/// GetSetFoodId.
	/// </summary>
	public List<string> foodId;

	public entityFoodSetMast()
	{
	}

	public void SetFromRaw(food_set_mast_raw raw)
	{
		id = raw.id;
		startDt = raw.startDt;
		endDt = raw.endDt;
		foodId = new List<string>();

		if (!string.IsNullOrEmpty(raw.foodId1))
			foodId.Add(raw.foodId1);
		if (!string.IsNullOrEmpty(raw.foodId2))
			foodId.Add(raw.foodId2);
		if (!string.IsNullOrEmpty(raw.foodId3))
			foodId.Add(raw.foodId3);
		if (!string.IsNullOrEmpty(raw.foodId4))
			foodId.Add(raw.foodId4);
		// Sorting makes the order of foodId1 to foodId4 irrelevant and gives the same first
		// element that GetSetFoodId derives from a caller's list.
		foodId.Sort((a, b) =>
		{
			return string.Compare(a, b);
		});
	}
}

public class dbFoodSetMast : SingletonMonoBehaviour<dbFoodSetMast>
{
	private Dictionary<string, List<entityFoodSetMast>> m_cache;

	public void Clear()
	{
		this.m_cache.Clear();
	}
	protected override void Awake()
	{
		base.Awake();
		this.m_cache = new Dictionary<string, List<entityFoodSetMast>>();
	}

	public bool LoadCache(string filename)
	{
		this.Clear();
		string loadpath = ExternalUtil.CreateFullpath(filename, eLOAD_PATH.PERMANENT, false);
		var cache = new TextReader(loadpath, filename);
		if (cache.Exist())
		{
			AddFromJson(cache.text);
			return true;
		}
		return false;
	}

	private void AddFromJson(string text)
	{
		string set_id;
		IList root = Json.Deserialize(text) as IList;
		foreach (IDictionary item in root)
		{
			entityFoodSetMast entity = new entityFoodSetMast();

			entity.id = dbUtil.GetString(item, "id");
			entity.foodId = new List<string>();
			for (int i = 0; i < GAMEDEFINE.FOODSET_FOOD_MAX; ++i)
			{
				set_id = dbUtil.GetString(item, "foodId" + (1 + i));
				if (!string.IsNullOrEmpty(set_id))
				{
					entity.foodId.Add(set_id);
				}
			}
			entity.foodId.Sort((a, b) =>
			{
				return string.Compare(a, b);
			});
			// A missing startDt or endDt defaults to 1, so a record with no endDt has endDt 1,
			// which is below the current unix time, and Add drops it.
			entity.startDt = dbUtil.GetLong(item, "startDt", 1);
			entity.endDt = dbUtil.GetLong(item, "endDt", 1);

			this.Add(entity);
		}
	}
	
	private void AddFromMsgPack(byte[] bytes)
	{
		var msgpack = new ObjectPacker();
		var unpacked = msgpack.Unpack<food_set_mast_raw[]>(bytes);
		for(int i = 0, imax = unpacked.Length; i < imax; i++)
		{
			var entity = new entityFoodSetMast();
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
			this.Clear();
			AddFromMsgPack(cache.GetAllBytes());
			cache.Terminate();
			return true;
		}
		cache.Terminate();
		return false;
	}

	private void Add(entityFoodSetMast entity)
	{
		// Expiry is checked once, at load; sets that expire later are caught by the window check
		// in GetSetFoodId. A set with no food ids would make foodId[0] throw
		// ArgumentOutOfRangeException.
		if(entity.endDt < EarthUtil.NowUnixTime())
		{
			return;
		}

		List<entityFoodSetMast> list;
		if (!this.m_cache.TryGetValue(entity.foodId[0], out list))
		{
			list = new List<entityFoodSetMast>();
			this.m_cache.Add(entity.foodId[0], list);
		}
		list.Add(entity);
	}

	private List<entityFoodSetMast> Get(string foodId1)
	{
		List<entityFoodSetMast> list;
		if(this.m_cache.TryGetValue(foodId1, out list))
		{
			return list;
		}

		// An unknown key gives a new empty list, so callers can loop without a null check.
		return new List<entityFoodSetMast>();
	}

	public string GetSetFoodId(List<string> list, long nowUnixTime)
	{
		// The caller's list is sorted in place, so its order changes after this call.
		int chosenCount = list.Count;
		if (chosenCount == 0)
		{
			return null;
		}

		//foodIDもids.SortするとfoodIdListと同じ並びになる。

		list.Sort((a, b) =>
		{
			return string.Compare(a, b);
		});

		var lists = this.Get(list[0]);

		int condCnt;


		for(int i = 0, imax = lists.Count; i < imax; i++)
		{
			var lm = lists[i];
			int ids = lm.foodId.Count;
			// A set needing more foods than were chosen cannot match.
			if (chosenCount < ids)
			{
				continue;
			}
			// A set outside its start and end window cannot match.
			if (nowUnixTime < lm.startDt || lm.endDt < nowUnixTime)
			{
				continue;
			}
			// Starts at 1 because the bucket was chosen by list[0], which already equals
			// lm.foodId[0].
			condCnt = 1;



			// Each chosen id after the first advances condCnt when it equals the next id the set
			// still needs, and extra chosen ids are skipped; e.g. chosen [A,B,C] against set
			// [A,C]: B is skipped, C matches, condCnt reaches 2, which equals the set's count.
			for (int j = 1; j < chosenCount; j++)
			{
				if(condCnt < ids && list[j] == lm.foodId[condCnt])
				{
					++condCnt;
				}
			}

			// The first set in the bucket that fully matches wins, so bucket order, which is load
			// order, breaks ties.
			if(condCnt == ids)
			{
				return lm.id;
			}
		}
		return null;
	}
}
