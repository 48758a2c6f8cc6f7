/*
 * Holds encounter-team records in memory, indexed by team id and also bucketed by group id, and
 * picks teams at random by weight. LoadCache reads JSON text and LoadMessagePack reads a binary
 * file, and both fill the two indexes through Add, which keeps them in step. Clear empties both
 * and runs in Awake. RandomMonster draws from every team in an area, RandomGroupArea draws from
 * one group, and GetExpectedValue turns groups into an expected count per enemy id, sorted largest
 * first. Both draws build a candidate list with a weight total, then walk it subtracting weights
 * from one random number.
 */
using System.Collections.Generic;

using MiniJSON;
using MsgPack;

/// <summary>
/// EncounterEnemy DB.
/// </summary>
public class dbEncounterEnemy : SingletonMonoBehaviour<dbEncounterEnemy>
{
	/// <summary>
	/// Maps team id to record; the first record added under a team id is the one kept.
	/// </summary>
	Dictionary<string, entityEncounterEnemy>					m_cache = new Dictionary<string, entityEncounterEnemy>();
	/// <summary>
	/// Maps group id to that group's records in the order Add received them; GetGroup hands out
	/// these same lists, so callers that change one change the DB.
	/// </summary>
	Dictionary<string, List<entityEncounterEnemy>>				m_group = new Dictionary<string, List<entityEncounterEnemy>>();


	//================================================================
	//
	public void	Clear()
	{
		m_cache.Clear();
		m_group.Clear();
	}
	
	protected override void Awake()
	{
		base.Awake();
		Clear();
	}

	// 指定したアイテムが存在するかどうか.
	public bool	Is(string id)
	{
		if(string.IsNullOrEmpty(id) == true) {
			return false;
		}
		return m_cache.ContainsKey(id);
	}


	//================================================================
	/**
	 * エンカウント敵エンティティ追加.
	 */
	public void				Add(entityEncounterEnemy entity)
	{
		// A duplicate team id is dropped before either index is touched, so a team never appears
		// twice in a group list; teamId and groupId serve as dictionary keys and must not be null.
		if(m_cache.ContainsKey(entity.teamId) == true) {
			return;
		}

		m_cache.Add(entity.teamId, entity);

		// A group's list is created on the first record that names the group.
		if(m_group.ContainsKey(entity.groupId) == false) {
			m_group.Add(entity.groupId, new List<entityEncounterEnemy>());
		}

		m_group[entity.groupId].Add(entity);
	}

	/**
	 * エンカウント敵エンティティ取得.
	 */
	public entityEncounterEnemy	Get(string id)
	{
		if(id != null && m_cache.ContainsKey(id) == true)
			return m_cache[id];
		return null;
	}

	/// <summary>
	///  リストがあるかどうか.
	/// </summary>
	public bool					IsGroup(string groupId)
	{
		if(string.IsNullOrEmpty(groupId) == true) {
			return false;
		}
		return m_group.ContainsKey(groupId);
	}

	/// <summary>
	///  リスト内容取得.
	/// </summary>
	public List<entityEncounterEnemy>		GetGroup(string groupId)
	{
		if(m_group.ContainsKey(groupId) == true) {
			return m_group[groupId];
		}
		return null;
	}
	
	//================================================================
	/**
	 * Load.
	 */
	void	AddFromJson(string text)
	{
		SharedString	sharedString = new SharedString();

		// The text is expected to be a JSON array of objects, and each element becomes one record.
		List<object> json = Json.Deserialize(text) as List<object>;

		for (int i = 0; i < json.Count; i++) {
			Dictionary<string, object> data = json[i] as Dictionary<string, object>;
			entityEncounterEnemy entity = new entityEncounterEnemy();
			
	        entity.teamId				= sharedString.Get(dbUtil.GetString(data, "teamId"));
	        entity.groupId				= sharedString.Get(dbUtil.GetString(data, "groupId"));
			entity.area					= sharedString.Get(dbUtil.GetString(data, "area"));
	        entity.rare					= dbUtil.GetInt(data, "rare");
	        entity.weight				= dbUtil.GetInt(data, "weight");
	        entity.enemy1				= sharedString.Get(dbUtil.GetString(data, "enemy1"));
	        entity.enemy2				= sharedString.Get(dbUtil.GetString(data, "enemy2"));
	        entity.enemy3				= sharedString.Get(dbUtil.GetString(data, "enemy3"));
			// The rows carry no fourth enemy, so enemy4 is left null and only three enemy slots
			// are filled.
			entity.enemy4				= null;
	        entity.dropProb				= dbUtil.GetInt(data, "dropProb");
	        entity.dropGroupId			= sharedString.Get(dbUtil.GetString(data, "dropGroupId"));

            Add(entity);
        }
	}

    /**
     * Load.
     */
    public bool	LoadCache(string filename)
	{
		// Clearing comes before the file check, so a missing file leaves the DB empty and returns
		// false.
		Clear();

		string fullpath = ExternalUtil.CreateFullpath(filename, eLOAD_PATH.eLOAD_RESOURCE, false);

        TextReader reader = new TextReader(fullpath, filename);
        
        if (reader.Exist() == true)
        {
            AddFromJson(reader.text);

			return true;
        }
		return false;
	}

	//================================================================
	/**
	 * メッセージパックからリストを追加.
	 */
	void	AddFromMsgPack(byte[] bytes)
	{
		ObjectPacker packer = new ObjectPacker();
		encounter_enemy_mast_raw[] array = packer.Unpack<encounter_enemy_mast_raw[]>(bytes);
		for(int i = 0; i < array.Length; i++) {
			entityEncounterEnemy entity = new entityEncounterEnemy();
			
			entity.SetFromRaw(array[i]);
			
			Add(entity);
		}
	}

    /**
     * Load.
     */
    public bool	LoadMessagePack(string filename)
	{
		CacheReader reader = new CacheReader();
		reader.Initialize(filename, eLOAD_PATH.eLOAD_RESOURCE, true);
		
		// Unlike LoadCache, existing records are cleared only when the file exists, so a failed
		// load keeps the previous contents; Terminate runs on both paths.
		if (reader.Exist() == true) {
			Clear();
			AddFromMsgPack(reader.GetAllBytes());
			reader.Terminate();
			return true;
		}

		reader.Terminate();

		return false;
	}

	//================================================================
	/** ランダム.
	 */
	public entityEncounterEnemy	RandomMonster(string area, int category, string guarantee)
	{
		// The first pass collects candidates and sums their weights. If nothing qualifies, or
		// every weight is 0, total stays 0 and the method returns null.
		List<entityEncounterEnemy>	list = new List<entityEncounterEnemy>();
		int		total	= 0;
		int		rnd		= 0;

		entityEncounterEnemy	encounEnemy	= null;

		foreach(var val in m_cache.Values) {
			// The area must equal the argument exactly, unlike RandomGroupArea, where a team with
			// an empty area matches any area.
			if(val.area != area) {
				continue;
			}

			// With no guarantee, every team in the area is a candidate; otherwise a team qualifies
			// only if one of its first three enemy slots equals the guarantee id.
			if(guarantee == null) {
				list.Add(val);
				total += val.weight;
			}
			else if(val.enemy1 == guarantee || val.enemy2 == guarantee || val.enemy3 == guarantee) {
				list.Add(val);
				total += val.weight;
			}
		}

		// 重み十分.
		if(total > 0) {
			// 乱数値を決める.
			rnd = UnityEngine.Random.Range(0, total);
				
			// 一覧内容を調べる.
			foreach(var val in list) {
				// 乱数値が重みを下回れば当選.
				if(rnd < val.weight) {
					// A team wins when the random number, drawn from 0 up to but not including
					// total, falls inside its slice. With weights 3, 5 and 2 (total 10) and a draw
					// of 6, the first team fails (6 is not below 3) and leaves 3, which is below
					// 5, so the second team wins. A team of weight 0 owns no slice and cannot win.
					encounEnemy = val;
					break;
				}
				// 加算.
				rnd -= val.weight;
			}

			if(encounEnemy != null) {
				return encounEnemy;
			}
		}

		// その他.
		return null;
	}

	//================================================================
	/**.
	 * 指定したグループIDから期待値を算出.
	 * ※この処理は時間がかかるので結果を保存しておくべき.
	 */
	public List<entityIdFloat>	GetExpectedValue(List<string> groupIds, string area)
	{
		// itemIdTotal sums the per-group expectations across all groups; averageTable holds one
		// group's weight sums per enemy id and is emptied at the start of each group.
		Dictionary<string, entityIdFloat>	itemIdTotal		= new Dictionary<string, entityIdFloat>();
		Dictionary<string, entityIdFloat>	averageTable	= new Dictionary<string, entityIdFloat>();
		List<entityIdFloat>					averageList		= new List<entityIdFloat>();

		// groupTotal is reset for each group, so each group divides by its own total weight.
		int			groupTotal = 0;
		// Group ids that are not loaded are skipped, and an id listed twice is counted twice.
		foreach(var val in groupIds) {
			// 存在しなければ無視.
			if(IsGroup(val) == false) {
				continue;
			}

			// アイテム重み.
			averageTable.Clear();
			groupTotal = 0;

			// リスト内を調べる.
			List<entityEncounterEnemy>	list	= GetGroup(val);
			// An entry counts only if its area is empty or equals the argument and its weight is
			// positive. Each non-empty enemy slot then gets the entry's full weight, so an enemy
			// filling two slots of one entry gets it twice, while groupTotal takes the weight only
			// once.
			foreach(var enemyData in list) {
				// 現在のエリアのものでなければ無視.
				if(!string.IsNullOrEmpty(enemyData.area) && enemyData.area != area) {
					continue;
				}

				if(enemyData.weight <= 0) {
					continue;
				}

				if(!string.IsNullOrEmpty(enemyData.enemy1)) {
					if(averageTable.ContainsKey(enemyData.enemy1) == true) {
						averageTable[enemyData.enemy1].val += enemyData.weight;
					}
					else {
						averageTable.Add(enemyData.enemy1, new entityIdFloat(enemyData.enemy1, enemyData.weight));
					}
				}
				if(!string.IsNullOrEmpty(enemyData.enemy2)) {
					if(averageTable.ContainsKey(enemyData.enemy2) == true) {
						averageTable[enemyData.enemy2].val += enemyData.weight;
					}
					else {
						averageTable.Add(enemyData.enemy2, new entityIdFloat(enemyData.enemy2, enemyData.weight));
					}
				}
				if(!string.IsNullOrEmpty(enemyData.enemy3)) {
					if(averageTable.ContainsKey(enemyData.enemy3) == true) {
						averageTable[enemyData.enemy3].val += enemyData.weight;
					}
					else {
						averageTable.Add(enemyData.enemy3, new entityIdFloat(enemyData.enemy3, enemyData.weight));
					}
				}	

				groupTotal += enemyData.weight;
			}

			// 重み十分.
			foreach(var avg in averageTable.Values) {
				// 期待値を算出.
				if(groupTotal > 0) {
					// An enemy's weight sum divided by the group's total weight is its expected
					// count per encounter from that group. Entry A (enemy1 X, enemy2 Y, weight 3)
					// and entry B (enemy1 X, weight 1) give X 4/4 = 1.0 and Y 3/4 = 0.75.
					avg.val /= groupTotal;
					if(itemIdTotal.ContainsKey(avg.id) == true) {
						itemIdTotal[avg.id].val += avg.val;
					}
					else {
						itemIdTotal.Add(avg.id, new entityIdFloat(avg.id, avg.val));
					}
				}
			}
		}
		// 期待値を少し少なくする（アイテムの場合は特殊ドロップ等が含まれているためもう少し多め）.
		foreach(var avg in itemIdTotal.Values) {
			// Every total is scaled to 60 percent, so the 1.0 and 0.75 of the example above come
			// out as 0.6 and 0.45.
			avg.val *= 0.6f;
			averageList.Add(avg);
		}

		// 多い順にソート.
		averageList.Sort(
			delegate(entityIdFloat a, entityIdFloat b) {
				// Larger values sort first.
				if(a.val > b.val) return -1;
			return 1;
			}
		);

		// Unknown or empty groups give an empty list, not null.
		return averageList;
	}

	/** ランダム.
	 */
	public entityEncounterEnemy	RandomGroupArea(string groupId, string area, List<entityIdVal> guarantees)
	{
		// Only one group is searched; an unknown group id skips everything and returns null.
		List<entityEncounterEnemy>	grouped = GetGroup(groupId);
		List<entityEncounterEnemy>	list = new List<entityEncounterEnemy>();
		int		total	= 0;
		int		rnd		= 0;

		entityEncounterEnemy	encounEnemy	= null;


		// リストがないのは確定で無効.
		if(grouped != null) {
			// 最低条件１：リストのグループ内に指定したエリア」のエネミーが登録されているかどうか.
			foreach(var val in grouped) {
				// Here an empty team area matches any area, and weights of 0 or less are excluded
				// before they can reach total.
				if(!string.IsNullOrEmpty(val.area) && val.area != area ) {
					continue;
				}

				if(val.weight <= 0) {
					continue;
				}

				if(guarantees == null) {
					list.Add(val);
					total += val.weight;
				}
				// 最低条件は保証テーブルが存在する場合は保証対象を含めたエネミーをリストに登録させる.
				else {
					// 保証テーブルと比較してカウント.
					// 最初に見つかれば処理を抜ける.
					foreach(var gt in guarantees) {
						// A team joins the draw if any guarantee with a non-null id and a positive
						// val names one of its first three enemies. The break stops at the first
						// hit, so the team and its weight are added only once.
						if(gt.id == null) {
							continue;
						}
						if(gt.id == val.enemy1 || gt.id == val.enemy2 || gt.id == val.enemy3) {
							if(gt.val > 0) {
								list.Add(val);
								total += val.weight;
								break;
							}
						}
					}
				}
			}


			// 重み十分.
			if(total > 0) {
				// 乱数値を決める.
				rnd = UnityEngine.Random.Range(0, total);
				
				// 一覧内容を調べる.
				foreach(var val in list) {
					// 乱数値が重みを下回れば当選.
					if(rnd < val.weight) {
						// This is the same weighted walk as RandomMonster: the first team whose
						// weight exceeds what is left of the random number wins.
						encounEnemy = val;
						break;
					}
					// 加算.
					rnd -= val.weight;
				}

				if(encounEnemy != null) {
					return encounEnemy;
				}
			}
		}

		// その他.
		return null;
	}
}
