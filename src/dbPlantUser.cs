/*
 * Keeps one entityPlantUser per plant slot, keyed by its slot number as a string, and drives
 * production in those slots from the server's studio data. CoroutineSync first runs
 * UpdateStudioInfo, which sends a request and waits until CBCommStudioInfos has stored each
 * plant's product list in m_setupStudioData and marked it in m_setupCoroutine. It then rebuilds
 * every slot from that data. While products exist, MonitorProductionStatusItem runs every second:
 * ShiftsCompleteState moves finished items to the completed side and fills productList. When
 * something finished, the data is fetched again and UpdateCompleteProduct copies item results into
 * the completed entries. The slot queries and monitoring below assume CoroutineSync has finished.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class dbPlantUser : dbTemplate<dbPlantUser, entityPlantUser, dummy_mast_raw>
{
	/// <summary>
	/// Used here only as the starting capacity of productList; the list can still grow past it.
	/// </summary>
	public const int SlotCapacity = 10;

	#region On Delegate list
	/// <summary>
	/// Per-slot callbacks keyed by slot number; registering again for a slot replaces the earlier
	/// one. UpdateCompleteProduct calls them for built slots.
	/// </summary>
	public Dictionary<int, OnComplete> CBOnComplete_Base = new Dictionary<int, OnComplete>();
	/// <summary>
	/// Listeners called whenever ShiftsCompleteState completes something, and once when monitoring
	/// starts.
	/// </summary>
	public List<OnComplete> CBOnComplete = new List<OnComplete>();
	/// <summary>
	/// Listeners run in registration order by CBOutOfStockFunc.
	/// </summary>
	public List<OutOfStock> CBOutOfStock = new List<OutOfStock>();
	/// <summary>
	/// Keyed by slot number; a new registration for a slot replaces the old one.
	/// </summary>
	public Dictionary<int, OnBuildComplete> CBOnBuildComplete_Base = new Dictionary<int, OnBuildComplete>();
	#endregion

	/// <summary>
	/// Set by CurrentProductShorten when a PLT_ITEM product is shortened before the
	/// TUT_ItemBuild_001 flag is set. While that flag stays unset, monitoring then finishes
	/// PLT_ITEM products locally without asking the server.
	/// </summary>
	private bool m_tutorialShotcut = false;

	/// <summary>
	/// Built lazily by TimeCrunchData and kept for the life of this object.
	/// </summary>
	private SortedDictionary<int, TimeSpan> m_time_crunch_data = null;
	/// <summary>
	/// Holds the first product of each built slot that is producing. ShiftsCompleteState rebuilds
	/// it on every pass, and IsProduct() and GetNextCompleteProduct read it.
	/// </summary>
	private List<entityPlantUser.productData> productList = new List<entityPlantUser.productData>(SlotCapacity);

	/// <summary>
	/// The last product list the server sent for each plant id. A plant's entry is replaced, not
	/// merged, on each response.
	/// </summary>
	private Dictionary<string, List<commStudioProduct>> m_setupStudioData = new Dictionary<string, List<commStudioProduct>>();
	/// <summary>
	/// Request state per plant id: 0 while a request is pending, 2 once its response arrived.
	/// UpdateStudioInfo keeps waiting while any entry, including one left by an earlier call, is
	/// below 2.
	/// </summary>
	private Dictionary<string, int> m_setupCoroutine = new Dictionary<string, int>();
	/// <summary>
	/// -1 means unset; see UseDbgBaseSize.
	/// </summary>
	protected int m_dbgBaseSizeMax = -1;

	public dbPlantUser() 
	{
		// The base template uses this name for this table's cache file.
		cacheFileName = "cachePlantUser";
		productList.Clear();
	}

	public int DbgBaseSizeMax
	{
		get	
		{
			return this.m_dbgBaseSizeMax;
		}
		set 
		{
			this.m_dbgBaseSizeMax = value;
		}
	}

	/// <summary>
	/// True only for positive values, so both the default -1 and zero mean off.
	/// </summary>
	public bool UseDbgBaseSize()
	{
		return (DbgBaseSizeMax > 0);
	}

	/// <summary>
	/// Maps a gold cost to the largest remaining time it can shorten, read from dbVariableMast on
	/// first use. Costs come from COMPLETE_PRODUCT_COST_1 to _7 and times, in minutes, from
	/// COMPLETE_PRODUCT_TIME_1 to _6. SortedDictionary keeps costs in ascending order for
	/// GetGoldNumTimeCrunch.
	/// </summary>
	private SortedDictionary<int, TimeSpan> TimeCrunchData
	{
		get
		{
			// Built once. Master values that change after the first read are not picked up.
			if (null == m_time_crunch_data)
			{
				SortedDictionary<int, TimeSpan> timeCrunchData = new SortedDictionary<int, TimeSpan>();
				{
					for(int i = 1; i <= 7; i++) {
						string key_price = "COMPLETE_PRODUCT_COST_" + i.ToString();
						string key_time  = "COMPLETE_PRODUCT_TIME_" + i.ToString();
						// The seventh tier ignores its time key and uses 8760 hours, so almost any
						// remaining time finds a cost.
						if (i == 7) {
							timeCrunchData[SingletonMonoBehaviour<dbVariableMast>.instance.GetInt(key_price, 0)] = new TimeSpan(8760, 0, 0);
						} else {
							// The master value is minutes; for example, 30 gives a TimeSpan of
							// 0:30:00. Two tiers with the same cost share one key, and the later
							// tier overwrites the earlier one.
							timeCrunchData[SingletonMonoBehaviour<dbVariableMast>.instance.GetInt(key_price, 0)] = new TimeSpan(0, SingletonMonoBehaviour<dbVariableMast>.instance.GetInt(key_time, 0), 0);
						}
					}
				}
				m_time_crunch_data = timeCrunchData;
			}
			return m_time_crunch_data;
		}
	}

	///////////////////////////////////////////////////////
	///	override
	///////////////////////////////////////////////////////					
	public override entityPlantUser Get(string _plant_id) 
	{
		// Linear search by plant id. It returns the first match in the cache's enumeration order,
		// or null.
		foreach (var val in m_cache)
		{
			if (val.Value.PlantID == _plant_id)
			{
				return val.Value;
			}
		}
		return null;
	}
	
	/// <summary>
	/// Linear search over all slots by SlotNo; null when no slot has that number.
	/// </summary>
	public override entityPlantUser Get(int _slot_no) 
	{
		foreach(var val in m_cache.Values)
		{
			if (val.SlotNo == _slot_no)
			{
				return val;
			}
		}
		return null;
	}

	///////////////////////////////////////////////////////
	///	public
	///////////////////////////////////////////////////////
	/// <returns>スロット数</returns>
	public int GetSlotNum()
	{
		// Loops that call Get(i) for i below this count and use the result unchecked rely on slots
		// being numbered 0 to count-1 with none missing.
		if (null != m_cache) return m_cache.Count;
		return 0;
	}

	/// <summary>
	/// Response handler for the request sent in UpdateStudioInfo. For each plant in the reply it
	/// stores the product list, marks the plant done, and copies the item id, count and rarity into
	/// the slot's completed entry with the same seqno. Plants absent from the reply keep their
	/// marker unchanged.
	/// </summary>
	void CBCommStudioInfos(CommData data) 
	{
		Dictionary<string, List<commStudioProduct>> studioData = SessionUtil.JsonToStudioGetStudioInfos(data);
		foreach(string plant_id in studioData.Keys)
		{
			m_setupStudioData[plant_id] = studioData[plant_id];
			// The value 2 is what UpdateStudioInfo waits for.
			m_setupCoroutine[plant_id] = 2;

			entityPlantUser entityUser = Get(plant_id);
			if (null != entityUser)
			{
				foreach(commStudioProduct product in studioData[plant_id])
				{
					// Only completed entries are matched by seqno; products still running are left
					// as they are.
					entityPlantUser.productData productdata = entityUser.GetCompleteFromSeqNo(product.seqno);
					if (null != productdata)
					{
						productdata.product_id = product.productItemId;
						productdata.product_num = product.productItemCnt;			
						productdata.rare = product.rare;
					}
				}
			}
		}
	}

	/// <summary>
	/// 拠点成長したプレイヤーかどうか
	/// </summary>
	/// <returns><c>true</c> if this instance is first growth; otherwise, <c>false</c>.</returns>
	public bool IsFirstGrowth()
	{
		int rank = 1;
		entityRank nowrank_data = null;
		entityRank myrank_data = SingletonMonoBehaviour<dbUser>.instance.GetRank();
		// A player with no rank, or whose rank has no base size, cannot be in first growth.
		if(myrank_data == null || myrank_data.basesize == 0)
		{
			return false;
		}
		
		// ランク強化してbasesizeのあるランクに到達したかどうかチェック
		for (rank = myrank_data.rank - 1;rank >= 1; rank--)
		{
			// Walks down to the nearest lower rank whose base size is smaller. Example: ranks 1 to
			// 4 have base size 0, and ranks 5 and 6 have 2. At rank 6, rank 5 is skipped as equal,
			// and rank 4 is smaller and zero, so the result is true. If rank 5 had 1 instead, the
			// result would be false. Ranks that GetRank2 cannot find are skipped.
			nowrank_data = SingletonMonoBehaviour<dbRank>.instance.GetRank2(rank);
			if(nowrank_data != null)
			{
				if(nowrank_data.basesize < myrank_data.basesize)
				{
					if(nowrank_data.basesize == 0)
					{
						return true;
					}
					else
					{
						return false;
					}
				}
			}
		}
		return false;
	}

	/// <summary>
	/// Coroutine that refreshes studio data and returns only after every tracked plant has its
	/// response.
	/// </summary>
	public IEnumerator UpdateStudioInfo(string plant_id=null)
	{
		if (null == plant_id)
		{
			// With no plant id given, all three plants are marked pending. Otherwise only the
			// given plant is.
			m_setupCoroutine["PLT_ITEM"] = 0;
			m_setupCoroutine["PLT_COOK"] = 0;
			m_setupCoroutine["PLT_ACCESSARY"] = 0;
		}
		else
		{
			m_setupCoroutine[plant_id] = 0;
		}
		
		SessionMng sessionmng = SingletonMonoBehaviour<SessionMng>.instance;
		CBCommData cbData  = new CBCommData(CBCommStudioInfos);
		List<string> plantIdList = new List<string>();
		plantIdList.Add("PLT_ITEM");
		plantIdList.Add("PLT_COOK");
		plantIdList.Add("PLT_ACCESSARY");
		// The request names all three plants whatever the argument, so the response refreshes all
		// three lists.
		sessionmng.StudioGetStudioInfo(cbData, plantIdList);

		bool exec_comm = true;
		// The check runs before the yield, so at least one frame passes even when every marker is
		// already 2.
		while (exec_comm)
		{
			exec_comm = false;
			foreach(int val in m_setupCoroutine.Values)
			{
				if (val < 2) {
					exec_comm = true;
					break;
				}
			}
			yield return new WaitForEndOfFrame();
		}
		yield return null;
	}

	/// <summary>
	/// Applies the stored server products to the completed entries of one plant, or of all three
	/// when plant_id is null or empty. It then fires each built slot's registered per-slot
	/// callback.
	/// </summary>
	public void UpdateCompleteProduct(string plant_id)
	{
		List<string> plant_id_list = GetPlantIdList(plant_id);
		if (null == plant_id_list)
			return;

		foreach(string plant_id_univ in plant_id_list)
		{
			// For a specific plant id, this returns that plant's list only if a slot holds that
			// plant and data was received for it.
			List<commStudioProduct> product_list = GetCommStudioProductList(plant_id_univ);
			entityPlantUser entityUser = Get(plant_id_univ);
			if ((null == entityUser) || (null == product_list))
				continue;

			foreach(commStudioProduct product in product_list)
			{
				string productItemId = product.productItemId;
				int productItemCnt = product.productItemCnt;
				int rare = product.rare;

				// Entries with no item or a zero count are skipped, so they do not overwrite
				// values already set.
				if (string.IsNullOrEmpty(productItemId) || (0 == productItemCnt))
				{
					continue;
				}

				entityPlantUser.productData productdata = entityUser.GetCompleteFromSeqNo(product.seqno);
				if (null != productdata)
				{
					productdata.product_id = productItemId;
					productdata.product_num = productItemCnt;
					productdata.rare = rare;
				}
			}
		}
		// These callbacks fire for every built slot that has one, even when no entry changed.
		int slot_num = GetSlotNum();
		for (int i = 0; i < slot_num; i++)
		{
			entityPlantUser _plantUser = SingletonMonoBehaviour<dbPlantUser>.instance.Get(i);
			if (_plantUser.IsBuild())
			{
				if (CBOnComplete_Base.ContainsKey(i))
				{
					CBOnComplete_Base[i]();
				}
			}
		}
	}

	/// <summary>
	/// Null or empty expands to the three fixed plant ids; any other value is used alone.
	/// </summary>
	List<string> GetPlantIdList(string plant_id)
	{
		List<string> plant_id_list = new List<string>();
		if (string.IsNullOrEmpty(plant_id))
		{
			plant_id_list.Add("PLT_ITEM");
			plant_id_list.Add("PLT_COOK");
			plant_id_list.Add("PLT_ACCESSARY");
		}
		else
		{
			plant_id_list.Add(plant_id);
		}
		return plant_id_list;
	}

	/// <summary>
	/// With a null or empty id, this returns only the first of the three plants that has both a
	/// slot and stored data, not a merged list. It returns null when none qualifies.
	/// </summary>
	public List<commStudioProduct> GetCommStudioProductList(string plant_id)
	{
		List<string> plant_id_list = GetPlantIdList(plant_id);
		foreach(string plant_id_univ in plant_id_list)
		{
			entityPlantUser entityUser = Get(plant_id_univ);
			if ((null != entityUser) && m_setupStudioData.ContainsKey(plant_id_univ))
			{
				return m_setupStudioData[plant_id_univ];
			}
		}
		return null;
	}
	
	/// <summary>
	/// Rebuilds every slot from scratch. It fetches studio data first, because Clear removes the
	/// existing slots and the new ones are built from m_setupStudioData. Slots follow dbPlant's
	/// display order, so slot i holds the i-th plant id.
	/// </summary>
	public override IEnumerator CoroutineSync(IDictionary res)
	{
		yield return StartCoroutine(UpdateStudioInfo());

		bool monitor = false;

		Clear();
		
		string[] plant_id_list = SingletonMonoBehaviour<dbPlant>.instance.GetSortDispIDList();
		entityRank rank = SingletonMonoBehaviour<dbUser>.instance.GetRank();
		// With no rank, one slot counts as built.
		int base_size = (null != rank)? rank.basesize: 1;
		
		bool first_growth = IsFirstGrowth();

		// When user flag 30 is set, one fewer slot counts as built.
		if(SingletonMonoBehaviour<dbUser>.instance.userFlags.Get(30) == true)
		{
			base_size--;
		}
		int maxCount = plant_id_list.Length;

		for(int i = 0; i < maxCount; i++)
		{
			entityPlantUser.SLOT_STATE slot_state = entityPlantUser.SLOT_STATE.RUN;
			string plant_id = plant_id_list[i];
			List<entityPlantUser.productData> pro_list = new List<entityPlantUser.productData>();
			pro_list.Clear();

			List<entityPlantUser.productData> comp_list = new List<entityPlantUser.productData>();
			comp_list.Clear();
			
			// PROGRESS sets base_time to its end time, and each later READY entry adds its
			// required time. Example: start 1000 and required time 60 ends at 1060. READY entries
			// of 30 and 45 then end at 1090 and 1135. This relies on the server listing the
			// running item before the queued ones.
			if (m_setupStudioData.ContainsKey(plant_id))
			{
				long base_time = 0;
				foreach(commStudioProduct product in m_setupStudioData[plant_id])
				{
					entityRecipe recipe = null;
					// Set for any entry, whatever its status, so monitoring starts as soon as the
					// server reports any product.
					monitor = true;
					switch (product.status)
					{
					case "COMPLETE":
						{
							// Completed items get a new recipe with no id that carries only the
							// plant, item and count. They are stamped with the current time.
							recipe = new entityRecipe();
              recipe.id = null;
							recipe.plant_id = plant_id;
							recipe.product_id = product.productItemId;
							recipe.product_num = product.productItemCnt;
							comp_list.Add(new entityPlantUser.productData(product.seqno, recipe, EarthUtil.NowDateTime(), product.productItemId, product.productItemCnt, product.rare));
						}
						break;
					case "PROGRESS":
						{
							recipe = SingletonMonoBehaviour<dbRecipe>.instance.GetRecipeFromProductId(plant_id, product.productItemId);
							base_time = product.startDt + product.requiredTime;
							var compTime = EarthUtil.FromUnixTime(product.startDt + product.requiredTime);
							pro_list.Add(new entityPlantUser.productData(product.seqno, recipe, compTime));
						}
						break;
					case "READY":
						{
							recipe = SingletonMonoBehaviour<dbRecipe>.instance.GetRecipeFromProductId(plant_id, product.productItemId);
							base_time += product.requiredTime;
							var compTime = EarthUtil.FromUnixTime(base_time);
							pro_list.Add(new entityPlantUser.productData(product.seqno, recipe, compTime));
						}
						break;
					}
				}
			}

			if (!string.IsNullOrEmpty(plant_id))
			{
				slot_state = entityPlantUser.SLOT_STATE.RUN;
			}

			// Example: base_size 3 with flag 30 set gives 2, so slots 0 and 1 run and later slots
			// are NOT_GROWTH. During first growth, slot 0 is also NOT_GROWTH.
			if ((i == 0 && first_growth) || (i >= base_size))
			{
				slot_state = entityPlantUser.SLOT_STATE.NOT_GROWTH;
			}
			int open_slot = 1;
			// OpenSlot starts at 1 here and may be replaced from res below.
			Add(new entityPlantUser(i.ToString(), plant_id, i, open_slot, pro_list, comp_list, slot_state));
		}

		// The server's slot count is stored minus one, with zero left as zero. For example,
		// slotCnt 3 gives OpenSlot 2. Lookup is by plant id, so only the first slot with that
		// plant is updated.
		if( (null != res) && res.Contains("studioInfo") )
		{
			IList studioInfo = (IList)res["studioInfo"];
			foreach (IDictionary map in studioInfo)
			{
				string plantId = dbUtil.GetString(map, "plantId", null);
				int slotCnt = dbUtil.GetInt(map, "slotCnt", 0);
				if(slotCnt != 0)
				{
					slotCnt--;
				}
				entityPlantUser plant_user = SingletonMonoBehaviour<dbPlantUser>.instance.Get(plantId);
				if (null != plant_user)
				{
					plant_user.OpenSlot = slotCnt;
				}
			}
		}
		if(monitor)
		{
			SingletonMonoBehaviour<dbPlantUser>.instance.StartMonitorProductionStatusItem();
		}
		// These are set only after every step above has finished.
		m_bValid = true;
		m_coroutineSync = null;
	}

	/// <summary>
	/// スロットのリセット
	/// </summary>
	public void SetupSlotState()
	{
		// Recomputes slot states with the same rule as CoroutineSync, but each slot is found by
		// plant id. Entries with an empty id are skipped, and when two slots share a plant only
		// the first is updated.
		string[] ids = SingletonMonoBehaviour<dbPlant>.instance.GetSortDispIDList();
		entityRank myrank_data = SingletonMonoBehaviour<dbUser>.instance.GetRank();
		int basesize = (myrank_data != null) ? myrank_data.basesize : 1;
		bool isFirstGrowth = IsFirstGrowth();

		if(SingletonMonoBehaviour<dbUser>.instance.userFlags.Get(30) == true)
		{
			basesize--;
		}

		int maxCount = ids.Length;
		for(int i = 0;i < maxCount;i++)
		{
			entityPlantUser.SLOT_STATE setState	= entityPlantUser.SLOT_STATE.RUN;

			string no = ids[i];
			if(!string.IsNullOrEmpty(no))
			{
				entityPlantUser entityUser = Get(no);

				if((i == 0 && isFirstGrowth) || (i >= basesize))
				{
					setState = entityPlantUser.SLOT_STATE.NOT_GROWTH;
				}
				
				if(entityUser != null)
				{
					entityUser.SlotState = setState;
				}
			}
		}
	}

	public void Add(int slot_no, string add_plant_id = "")
	{
		// 他で空のものを追加する際の対応
		var p = Get(slot_no);
		// Creates an empty NOT_GROWTH slot only when the number is free. An existing slot is left
		// untouched, and the plant id defaults to empty.
		if(p == null)
		{
			entityPlantUser.SLOT_STATE _setState;
			string plant_id	= add_plant_id;
			int open_slot = 1;

			// dicをclear　空で作成している。
			List<entityPlantUser.productData> _proList = new List<entityPlantUser.productData>();
			_proList.Clear();
			
			List<entityPlantUser.productData> _compList = new List<entityPlantUser.productData>();
			_compList.Clear();

			_setState = entityPlantUser.SLOT_STATE.NOT_GROWTH;
			Add(new entityPlantUser(slot_no.ToString(), plant_id, slot_no, open_slot, _proList, _compList, _setState));
		}
	}
	
	/// <summary>
	/// 作成物をすべて完成状態にする
	/// </summary>
	/// <param name="_slot_no"></param>
	public void CompleteProduct(int _slot_no)
	{
		// This and the following per-slot wrappers return false or 0 when no slot has that number.
		entityPlantUser p = Get(_slot_no);
		if (null != p)
		{
			p.CompleteProduct();
		}
	}

	/// <summary>
	/// 作っているかどうか
	/// </summary>
	/// <param name="_slot_no"></param>
	/// <returns></returns>
	public bool IsProduct(int _slot_no)
	{
		entityPlantUser p = Get(_slot_no);
		if (null != p)
		{
			return p.IsProduct();
		}
		return false;
	}

	/// <summary>
	/// 完成状態かどうか
	/// </summary>
	/// <param name="_slot_no"></param>
	/// <returns></returns>
	public bool IsCompleted(int _slot_no)
	{
		entityPlantUser p = Get(_slot_no);
		if (null != p)
		{
			return p.IsCompleted();
		}
		return false;
	}
	
	/// <summary>
	/// 完成している数を返す
	/// </summary>
	/// <param name="_slot_no"></param>
	/// <returns></returns>
	public int GetCompletedNum(int _slot_no)
	{
		entityPlantUser p = Get(_slot_no);
		if (null != p)
		{
			return p.GetCompletedNum();
		}
		return 0;
	}

	/// <summary>
	/// その番号の施設がキューにあるすべてが完成済かどうか
	/// </summary>
	/// <param name="_slot_no"></param>
	/// <returns></returns>
	public bool IsCompleteCurrentProduct(int _slot_no)
	{
		entityPlantUser p = Get(_slot_no);
		if (null != p)
		{
			return p.IsCompleteCurrentProduct();
		}
		return false;
	}


	/// <summary>
	/// 制作短縮
	/// </summary>
	/// <param name="_slot_no"></param>
	public void CurrentProductShorten(int _slot_no)
	{
		entityPlantUser p = Get(_slot_no);
		if (null != p)
		{
			// After shortening, a PLT_ITEM slot shortened before the item-build tutorial flag is
			// set switches monitoring to local completion through m_tutorialShotcut.
			p.CurrentProductShorten();
			if (false == SingletonMonoBehaviour<dbUser>.instance.userFlags.Get(eFLAGID.TUT_ItemBuild_001))
			{
				if (p.PlantID.CompareTo("PLT_ITEM") == 0)
				{
					m_tutorialShotcut = true;
				}
			}
		}
	}

	/// <summary>
	/// 拡張したスロット数
	/// </summary>
	/// <param name="_slot_no"></param>
	public int GetExpandSlotNum(int _slot_no)
	{
		entityPlantUser p = Get(_slot_no);
		if (null != p)
		{
			// Reports OpenSlot, as set by CoroutineSync from the server and raised by
			// ExpansionSlot.
			return p.OpenSlot;
		}
		return 0;
	}

	/// <summary>
	/// 元からあるスロット数
	/// </summary>
	/// <param name="_slot_no"></param>
	public int GetNumSlotBase(int _slot_no)
	{
		entityPlantUser p = Get(_slot_no);
		if (null != p)
		{
			// Reads the plant's init_slot from master data, with 1 as the fallback when the slot
			// or the master entry is missing.
			entityPlant e = ((dbTemplate<dbPlant, entityPlant, plant_mast_raw>)SingletonMonoBehaviour<dbPlant>.instance).Get(p.PlantID);
			if (null != e)
			{
				return e.init_slot;
			}
		}
		return 1;
	}

	/// <summary>
	/// 拡張できるか
	/// </summary>
	/// <param name="_slot_no"></param>
	/// <returns></returns>
	public bool IsPossibleReserve(int _slot_no)
	{
		entityPlantUser p = Get(_slot_no);
		if (null != p)
		{
			return p.IsPossibleReserve();
		}
		return false;
	}
	
	/// <summary>
	/// スロットの拡張
	/// </summary>
	public void ExpansionSlot(int _slot_no)
	{
		// Each call opens one slot.
		int expand_num = 1;

		entityPlantUser p = Get(_slot_no);
		if (null != p)
		{
			if (expand_num > 0)
			{
				// The local count rises before the request is sent, and the request passes no
				// callback, so nothing here waits for the server's result.
				p.OpenSlot += expand_num;
				// ネットワーク通信
				SingletonMonoBehaviour<SessionMng>.instance.StudioExplandSlot(null, p.PlantID);
			}
		}
	}

	/// <summary>
	/// スロットを拡張するのにかかるゴールド
	/// 不明な場合は-1を返す
	/// </summary>
	public int GetExpandGold(int _slot_no, int expand_num)
	{
		// Returns 0 when no slot has that number. It returns -1 when the master entry is missing
		// or expand_num is at or above GAMEDEFINE.PLNAT_EXPAND_MAX. Otherwise it returns the cost
		// at that index of expandGold.
		entityPlantUser p = Get(_slot_no);
		if (null == p)
		{
			return 0;
		}
		
		entityPlant e = ((dbTemplate<dbPlant, entityPlant, plant_mast_raw>)SingletonMonoBehaviour<dbPlant>.instance).Get(p.PlantID);
		if ((null != e) && (expand_num < GAMEDEFINE.PLNAT_EXPAND_MAX))
		{
			return e.expandGold[expand_num];
		}
		return -1;
	}
	
	/// <summary>
	/// One monitoring tick. In the tutorial shortcut, finished items are moved and applied locally
	/// without contacting the server. Otherwise, only when something finished this tick, it
	/// refetches studio data and waits for it, stops the repeating monitor if nothing is still
	/// producing, and applies the results.
	/// </summary>
	IEnumerator UpdateProductionStatus(string plant_id)
	{
		if (false == SingletonMonoBehaviour<dbUser>.instance.userFlags.Get(eFLAGID.TUT_ItemBuild_001))
		{
			if (m_tutorialShotcut)
			{
				if (ShiftsCompleteState())
				{
					UpdateCompleteProduct(plant_id);
				}
				yield break;
			}
		}

		if (ShiftsCompleteState())
		{
			yield return StartCoroutine(UpdateStudioInfo(plant_id));

			if (false == CheckProductionStatus())
			{
				if (IsInvoking("MonitorProductionStatusItem"))
				{
					CancelInvoke("MonitorProductionStatusItem");
				}
			}
			UpdateCompleteProduct(plant_id);
		}
	}

	/// <summary>
	/// Skips slots that are not built or whose current product is already complete. It returns true
	/// once a remaining slot reports a product count above nNum.
	/// </summary>
	bool CheckProductionStatus()
	{
		int slot_num = GetSlotNum();
		bool bProductionProcess = false;
		
		int nNum = 0;
		for (int i = 0; i < slot_num; i++)
		{
			entityPlantUser _plantUser = SingletonMonoBehaviour<dbPlantUser>.instance.Get(i);
			if( !_plantUser.IsBuild() ) 
			{
				continue;
			}
			if( SingletonMonoBehaviour<dbPlantUser>.instance.IsCompleteCurrentProduct(i) ) 
			{
				continue;
			}
			while(_plantUser.IsCompleteCurrentProduct())
			{
				++nNum;	
			}
			if (_plantUser.GetProductCount() > nNum)
			{
				bProductionProcess = true;
			}
		}

		return bProductionProcess;
	}

	/// <summary>
	/// For every built slot, it calls CompleteProduct until the current product is no longer
	/// finished, and records the slot's first product in productList. It returns whether anything
	/// was completed.
	/// </summary>
	bool ShiftsCompleteState()
	{
		int slot_num = GetSlotNum();
		bool bComplete = false;
		// Cleared first so the list reflects only this pass.
		productList.Clear();
		for (int i = 0; i < slot_num; i++)
		{
			entityPlantUser _plantUser = SingletonMonoBehaviour<dbPlantUser>.instance.Get(i);
			if( _plantUser.IsBuild() ) 
			{
				// 完成物があるかどうかチェック
				if( SingletonMonoBehaviour<dbPlantUser>.instance.IsCompleteCurrentProduct(i) )
				{
					// Drains every item already past its time. Two queued items that both ended
					// before this tick move in the same pass.
					while(_plantUser.IsCompleteCurrentProduct())
					{
						_plantUser.CompleteProduct();
						bComplete = true;
					}
				}		
				// フキダシ用
				if (_plantUser.IsProduct())
				{
					productList.Add(_plantUser.GetProduct(0));
				}
			}
			// bComplete stays true once set and is checked inside the loop. The sound and
			// callbacks therefore run for the completing slot and again for each later slot in the
			// pass. For example, with three slots and slot 1 finishing, they run twice.
			if (bComplete)
			{
				SingletonMonoBehaviour<SoundMng>.instance.PlaySE("seHOME_ITEM_PRODUCE");
				CBProductCompleteExec ();
			}
		}
		return bComplete;
	}
	
	/// <summary>
	/// Called by name through InvokeRepeating, IsInvoking and CancelInvoke strings, so renaming it
	/// breaks those calls. A null plant id means all plants; the tutorial shortcut narrows it to
	/// PLT_ITEM.
	/// </summary>
	[System.Reflection.Obfuscation(Exclude=true)]
	public void MonitorProductionStatusItem()
	{
		string plant_id = null;
		if (false == SingletonMonoBehaviour<dbUser>.instance.userFlags.Get(eFLAGID.TUT_ItemBuild_001))
		{
			if (m_tutorialShotcut)
			{
				plant_id = "PLT_ITEM";
			}
		}
		StartCoroutine(UpdateProductionStatus(plant_id));
	}

	public void StartMonitorProductionStatusItem()
	{
		// Listeners run once immediately. The one-second repeat starts only if it is not already
		// running, so repeated calls do not stack.
		CBProductCompleteExec ();
		if( !IsInvoking("MonitorProductionStatusItem") )
		{
			InvokeRepeating("MonitorProductionStatusItem", 1f, 1f);
		}
	}

	public void RestartMonitorProductionStatusItem()
	{
		// Cancels any running repeat, runs one tick now, then repeats every second after a
		// one-second delay.
		if( IsInvoking("MonitorProductionStatusItem") )
		{
			CancelInvoke("MonitorProductionStatusItem");
		}
		MonitorProductionStatusItem ();
		InvokeRepeating("MonitorProductionStatusItem", 1f, 1f);
	}
	
	public delegate void OnComplete();
	public void CBProductCompleteBase(OnComplete func, int slot_no)
	{
		// One callback per slot; a later registration replaces the earlier one.
		CBOnComplete_Base[slot_no] = func;
	}
	public void CBProductComplete(OnComplete func)
	{
		// A delegate equal to one already registered is ignored.
		if( !CBOnComplete.Contains (func) )
		{
			CBOnComplete.Add (func);
		}
	}

	public void CBProductCompleteExec()
	{
		// A listener that registers another listener during this loop changes the list
		// mid-enumeration, which List reports with an InvalidOperationException.
		foreach (OnComplete func in CBOnComplete) 
		{
			func ();
		}
	}

	public delegate void OutOfStock();
	public void CBProductOutOfStock(OutOfStock func)
	{
		// A delegate equal to one already registered is ignored.
		if( !CBOutOfStock.Contains (func) )
		{
			CBOutOfStock.Add (func);
		}
	}
	public void CBOutOfStockFunc()
	{
		foreach (OutOfStock func in CBOutOfStock) 
		{
			func ();
		}
	}
	
	public delegate void OnBuildComplete();
	public void CBBuildCompleteBase(OnBuildComplete func, int slot_no)
	{
		CBOnBuildComplete_Base[slot_no] = func;
	}
	
	/// <summary>
	/// キューにあるすべての製作物の完成しているものを合計する
	/// </summary>
	public int GetCompletedNumAll()
	{
		int slot_num = GetSlotNum();
		int completeNum = 0;
		// Counts only built slots.
		for (int i = 0; i < slot_num; i++)
		{
			entityPlantUser _plantUser = SingletonMonoBehaviour<dbPlantUser>.instance.Get(i);
			if( _plantUser.IsBuild() ) 
			{
				// 完成物があるかどうかチェック
				completeNum += _plantUser.GetCompletedNum();
			}
		}
		
		return completeNum;
	}
	
	/// <summary>
	/// キューにあるすべての製作物の完成しているものがあるかどうか
	/// </summary>
	public bool IsCompletedAll()
	{
		return (GetCompletedNumAll() > 0);
	}
	
	public int GetGoldNumTimeCrunch(TimeSpan crunch_time)
	{
		// Walks costs in ascending order and returns the first whose time limit exceeds the
		// remaining time. Example with limits 10 gold for 5 minutes and 20 gold for 30 minutes: 12
		// minutes left fails 5 and passes 30, so it returns 20. It returns 0 when no limit is
		// larger.
		SortedDictionary<int, TimeSpan> data = TimeCrunchData;
		foreach(int tmp_gold in data.Keys)
		{
			if (crunch_time < data[tmp_gold])
			{
				return tmp_gold;
			}
		}
		return 0;
	}

	public List<entityPlantUser.productData> GetProductList()
	{
		// Returns the live list itself, which the next ShiftsCompleteState clears and refills.
		return this.productList;
	}
	
	public bool IsProduct()
	{
		// Unlike IsProduct(int), this checks only the first products gathered in productList. It
		// is true if any of them is unfinished.
		if (null != this.productList)
		{
			for (int i = productList.Count - 1; 0 <= i; i--)
			{
				if (!this.productList[i].IsCompleted())
				{
					return true;
				}
            }
		}
		return false;
	}

	/// <summary>
	/// 次の完成アイテムを取得
	/// </summary>
	/// <returns></returns>
	public entityPlantUser.productData GetNextCompleteProduct()
	{
		entityPlantUser.productData ret = null;

		if (null != this.productList)
		{
			// Picks the unfinished entry with the earliest comp_time. Scanning runs backwards and
			// only a strictly earlier time replaces the current choice, so on a tie the entry
			// later in the list wins. It returns null when nothing is unfinished.
			for (int i = productList.Count - 1; 0 <= i; i--)
			{
				if (!this.productList[i].IsCompleted())
				{
					if (null == ret)
					{
						ret = this.productList[i];
					}
					else if (this.productList[i].comp_time < ret.comp_time)
					{
						ret = this.productList[i];
					}
				}
			}
		}

		return ret;
	}
	
	public int GetConfirmedCount()
	{
		int ret = 0;

		Dictionary<string, entityPlantUser> cache = SingletonMonoBehaviour<dbPlantUser>.instance.GetCache();
		foreach (KeyValuePair<string, entityPlantUser> kvp in cache)
		{
			if (kvp.Value.ConfirmedGrowth)
			{
				ret++;
			}
		}

		return ret;
	}

	/// <summary>
	/// 建設確認フラグを一括で立てる
	/// </summary>
	public void AllGrowthConfirmed()
	{
		int  tmpNum = 0;
		entityRank nRankData = SingletonMonoBehaviour<dbUser>.instance.GetRank();
		if(nRankData == null)
		{
			return;
		}
		// Confirms at most basesize slots, counted in the cache dictionary's enumeration order
		// rather than by SlotNo. Unlike CoroutineSync, user flag 30 does not lower this limit.
		int  nMaxBaseSize = nRankData.basesize;
		
		Dictionary<string, entityPlantUser> cache = SingletonMonoBehaviour<dbPlantUser>.instance.GetCache();
		foreach (var val in cache.Values)
		{
			// 作成済み
			if(tmpNum < nMaxBaseSize)
			{
				if (!val.ConfirmedGrowth)
				{
					val.GrowthConfirmed();
				}
			}
			tmpNum++;
		}
	}

	/// <summary>
	/// 建設確認フラグを全リセットする
	/// </summary>
	public void AllResetGrowthConfirmed()
	{
		Dictionary<string, entityPlantUser> cache = SingletonMonoBehaviour<dbPlantUser>.instance.GetCache();
		foreach (var val in cache.Values)
		{
			// Only slots with no plant are reset; slots holding a plant keep their confirmation.
			if (string.IsNullOrEmpty(val.PlantID))
			{
				val.ResetGrowthConfirmed();
			}
		}
	}

	/// <summary>
	/// 建設を監視
	/// </summary>
	public void StartMonitorBuildPlantStatus()
	{
		// The repeat looks up MonitorBuildPlantStatus by name and is not started twice.
		if( !IsInvoking("MonitorBuildPlantStatus") )
		{
			InvokeRepeating("MonitorBuildPlantStatus", 1f, 1f);
		}
	}

	/// <summary>
	/// 建設
	/// </summary>
	/// <param name="slot_no"></param>
	/// <param name="plant_id"></param>
	public void ConstructionPlant(int slot_no, string plant_id)
	{
		// Nothing changes unless the id is non-empty, the slot exists, the slot is confirmed and
		// empty, and the plant is in master data.
		if (string.IsNullOrEmpty(plant_id))
		{
			return;
		}

		// スロットを取得
		entityPlantUser slotUser = Get(slot_no);
		if (null == slotUser)
		{
			return;
		}

		// マップに設置済みで、且つ空きスロットのとき実行
		if (slotUser.ConfirmedGrowth && slotUser.InStateEmpty()) 
		{
			entityPlant plant = ((dbTemplate<dbPlant, entityPlant, plant_mast_raw>)SingletonMonoBehaviour<dbPlant>.instance).Get(plant_id);
			if(null != plant)
			{
				// 建設
				slotUser.PlantID = plant_id;
				// The plant is assigned first, then the slot enters its construction state. Both
				// are local changes only.
				slotUser.SetStateConstruction();
			}
		}
	}

	/// <summary>
	/// 通知情報生成
	/// </summary>
	public class NotificationProduceInfo
	{
		public string plantId;
		/// <summary>
		/// Completion time as Unix time, from the product's comp_time.
		/// </summary>
		public long   time;
		public string msg;

		public NotificationProduceInfo(string _id, long _time, string _msg)
		{
			plantId = _id;
			time = _time;
			msg = _msg;
		}

		/// <summary>
		/// アイテム制作完了時の判定結果を返す
		/// </summary>
		/// <returns></returns>
		public bool IsProduce()
		{
			// True only for a negative time.
			return (time < 0);
		}
	}

	/// <summary>
	/// 通知情報生成
	/// </summary>
	/// <returns></returns>
	public List<NotificationProduceInfo> CreateNotificationProduceInfoList()
	{
		// Returns null when nothing is producing, but an empty list when products exist and none
		// qualifies. A built slot qualifies when it has a plant and an unfinished first product,
		// and a message exists under SYS_PRODUCE_NOTIFICATION_ plus its plant id.
		if (CheckProductionStatus())
		{
			List<NotificationProduceInfo> retList = new List<NotificationProduceInfo>();
			int slot_num = GetSlotNum();
			for (int i = 0; i < slot_num; i++)
			{
				entityPlantUser _plantUser = SingletonMonoBehaviour<dbPlantUser>.instance.Get(i);
				if (!_plantUser.IsBuild())
				{
					continue;
				}
				entityPlantUser.productData productData = _plantUser.GetProduct(0);
				if (null == productData)
				{
					continue;
				}

				if (String.IsNullOrEmpty(_plantUser.PlantID))
				{
					continue;
				}
				if (productData.IsCompleted())
				{
					continue;
				}

				string ROMessageKey = "SYS_PRODUCE_NOTIFICATION_" + _plantUser.PlantID;

				string sEllipsisMsg;
				int nEllipsisMsgLength;
				if( !uiUtil.GetLabelMsg(ROMessageKey, Color.white, false, out sEllipsisMsg, out nEllipsisMsgLength) ) {
					continue;
				}

				retList.Add(new NotificationProduceInfo(_plantUser.PlantID, EarthUtil.ToUnixTime(productData.comp_time), sEllipsisMsg));
			}
			return retList;
		}
		return null;
	}

	/// <summary>
	/// 解放されているランクかどうか
	/// </summary>
	/// <param name="plant_id"></param>
	/// <returns></returns>
	public bool IsUnlocked(string plant_id)
	{
		entityPlant entityPlant = ((dbTemplate<dbPlant, entityPlant, plant_mast_raw>)SingletonMonoBehaviour<dbPlant>.instance).Get(plant_id);
		entityRank entityRank = SingletonMonoBehaviour<dbUser>.instance.GetRank();

		if ((null != entityPlant) && (null != entityRank)) {
			// A plant is unlocked once the player's rank reaches its dispRank; for example,
			// dispRank 5 at rank 5 is unlocked. It is false when either record is missing.
			return entityPlant.dispRank <= entityRank.rank;
		}

		return false;
	}
}
