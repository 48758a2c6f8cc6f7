/// <summary>
///  entityRank.cs
/// </summary>
using MsgPack;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

/// <summary>
/// One row of the rank table. It holds the rank number, the point threshold at which it starts, the
/// per-rank limits, and up to three rewards.
/// </summary>
public class entityRank {

	//--------------------------------------------------------------
	//	memberArea

	public int rank;

	public int point;	// point of demand.

	public int staminaMax;
	public int transport;
	public int use_horse;
	public int use_ship;
	public int use_airship;
	public int basesize;

	/// <summary>
	/// Not read from the data. The dbRank loaders set it to the point value of the following row,
	/// or 10000000 on the row for the top rank.
	/// </summary>
	public int next_point;

	/// <summary>
	/// Fixes the reward arrays at three slots. SetFromRaw fills exactly slots 0 to 2, and the JSON
	/// loader reads the keys rewardId1..3 and rewardNum1..3.
	/// </summary>
	public static readonly int reward_max = 3;
	public string[] reward_id = new string[reward_max];
	public int[] reward_num = new int[reward_max];

	//--------------------------------------------------------------
	//	functionArea

	public void SetFromRaw(rank_mast_raw raw)
	{
		// Copies the raw MessagePack columns field by field with int casts. next_point is left for
		// dbRank to fill in.
		rank = (int	)raw.rank;
		point = (int)raw.point;
		staminaMax = (int)raw.staminaMax;
		transport = (int)raw.transport;
		use_horse = (int)raw.useHorse;
		use_ship = (int)raw.useShip;
		use_airship = (int)raw.useAirship;
		basesize = (int)raw.baseSize;

		reward_id[0] = raw.rewardId1;
		reward_id[1] = raw.rewardId2;
		reward_id[2] = raw.rewardId3;
		reward_num[0] = (int)raw.rewardNum1;
		reward_num[1] = (int)raw.rewardNum2;
		reward_num[2] = (int)raw.rewardNum3;
	}
}
/// <summary>
///  dbRank.cs
/// </summary>
public class dbRank : SingletonMonoBehaviour<dbRank> {

	//////////////////////////////////////////////////////////
	//
	// キャッシュされた全アイテム一覧
	//
	//////////////////////////////////////////////////////////
	private List<entityRank> m_cache = new List<entityRank>();

	//--------------------------------------------------------------
	//	functionArea

	public void Clear()
	{
		m_cache.Clear();
	}

	protected override void Awake()
	{
		base.Awake();
		Clear();
	}

	/// <summary>
	/// Appends with no duplicate check. List order is file order, and GetRank depends on that
	/// order.
	/// </summary>
	public void Add(entityRank entity)
	{
		m_cache.Add(entity);
	}

	/// <summary>
	/// Tracks the highest rank seen while loading, but after every load it ends up equal to
	/// RANK_MAX from dbVariableMast. Clear does not reset it.
	/// </summary>
	public int MAX_VALUE { get; private set; }

	//データ(json)をAddする
	private void AddFromJson(string text)
	{
		IList json = (IList)MiniJSON.Json.Deserialize(text);
		int count = json.Count;

		// Links each row to the next one. For rows with points 0, 100 and 250, the next_point
		// values become 100, 250 and 0 before the top-rank cap is applied.
		entityRank prev = null;
		for (int i = 0; i < count; i++)
		{
			Dictionary<string, object> dict = json[i] as Dictionary<string, object>;

			entityRank entity = new entityRank();

			// rank falls back to 1 when the key is missing. The other columns are read without a
			// fallback argument.
			entity.rank = (int)dbUtil.GetInt(dict, "rank", 1);
			entity.point = (int)dbUtil.GetInt(dict, "point");

			entity.staminaMax = (int)dbUtil.GetInt(dict, "staminaMax");
			entity.transport = (int)dbUtil.GetInt(dict, "transport");
			entity.use_horse = (int)dbUtil.GetInt(dict, "useHorse");
			entity.use_ship = (int)dbUtil.GetInt(dict, "useShip");
			entity.use_airship = (int)dbUtil.GetInt(dict, "useAirship");
			entity.basesize = (int)dbUtil.GetInt(dict, "baseSize");

			for (int j = 0; j < entityRank.reward_max; j++)
			{
				int no = (j + 1);
				entity.reward_id[j] = dbUtil.GetString(dict, "rewardId" + no);
				entity.reward_num[j] = (int)dbUtil.GetInt(dict, "rewardNum" + no);
			}

			entity.next_point = 0;	// init. 

			if (prev != null) {
				prev.next_point = entity.point;
			}
			prev = entity;

			if (entity.rank > MAX_VALUE) {
				MAX_VALUE = entity.rank;
			}

			Add(entity);
		}

		// RANK_MAX is read from the dbVariableMast singleton, so that table is expected to be
		// loaded before this one.
		int max_value = SingletonMonoBehaviour<dbVariableMast>.instance.GetInt("RANK_MAX" );

		if (MAX_VALUE != max_value) {
			MAX_VALUE = max_value;
		}

		// The row whose rank equals MAX_VALUE gets a next_point of 10000000, so GetRank stops on
		// it for any point below that. If no row has that rank, nothing changes.
		entityRank last = GetRank2(MAX_VALUE);
		if (last != null) {
			last.next_point = 10000000;	// tmp.
		}
	}

	//////////////////////////////////////////////////////
	//キャッシュからエンティティ情報の取り出し
	public bool LoadCache(string filename)
	{
		// Clears before checking the file, so a missing file leaves the table empty and returns
		// false.
		Clear();

		string filepath = ExternalUtil.CreateFullpath(filename, eLOAD_PATH.COMMON, false);

		TextReader file = new TextReader(filepath, filename);

		if (file.Exist())
		{
			AddFromJson(file.text);

			return true;
		}

		return false;
	}

	////////////////////////////////////////////////////////
	private void AddFromMsgPack(byte[] bytes)
	{
		ObjectPacker packer = new ObjectPacker();

		rank_mast_raw[] items = packer.Unpack<rank_mast_raw[]>(bytes);

		int count = items.Length;

		entityRank prev = null;
		for (int i = 0; i < count; i++)
		{
			entityRank entity = new entityRank();

			entity.SetFromRaw(items[i]);

			entity.next_point = 0;	// init. 

			if (prev != null) {
				prev.next_point = entity.point;
			}
			prev = entity;

			if (entity.rank > MAX_VALUE) {
				MAX_VALUE = entity.rank;
			}

			Add(entity);
		}

		int max_value = SingletonMonoBehaviour<dbVariableMast>.instance.GetInt("RANK_MAX" );

		if (MAX_VALUE != max_value) {
			MAX_VALUE = max_value;
		}

		entityRank last = GetRank2(MAX_VALUE);
		if (last != null) {
			last.next_point = 10000000;	// tmp.
		}
	}

	public bool LoadMessagePack(string filename)
	{
		CacheReader file = new CacheReader();
		file.Initialize(filename, eLOAD_PATH.COMMON, true);

		if (file.Exist())
		{
			//既存データを削除
			Clear();

			AddFromMsgPack(file.GetAllBytes());

			file.Terminate();
			return true;
		}
		file.Terminate();

		return false;
	}

	/// <summary>
	/// Remembers the last GetRank point and its result. -1 means nothing has been looked up yet.
	/// </summary>
	int m_cacheEntityPoint = -1;
	entityRank m_cacheEntity = null;

	public entityRank GetRank(int point)
	{
		// A repeat call with the same point returns the remembered entity without scanning the
		// list.
		if (m_cacheEntityPoint == point) {
			return m_cacheEntity;
		}

		foreach (entityRank entity in m_cache) {
			// Returns the first row, in load order, whose next_point is above the point or is 0.
			// With next_point values 100, 250 and 0, point 120 fails the first row and matches the
			// second. It returns null only when the list is empty or every next_point is nonzero
			// and no greater than the point, and a null result is not remembered.
			if (point < entity.next_point || entity.next_point == 0) {
				m_cacheEntityPoint = point;
				m_cacheEntity = entity;
				return entity;
			}
		}
		return null;
	}

	public entityRank GetRank2(int rank)
	{
		// Linear search by rank number that returns the first match, or null.
		foreach (entityRank entity in m_cache) {
			if (rank == entity.rank) {
				return entity;
			}
		}
		return null;
	}
}
