/*
 * Builds the reward summary for a party's mission in progress, plus a helper that picks an
 * animation speed. TryGetRewards loads the party's progress record and dungeon, then walks its
 * progress details, gathering item drops and the exp and gold of defeated enemies. If mission
 * session data exists, it adds the mission, leader and luck bonus items. Every item passes through
 * AddItemToList, which turns the gold item id into the gold total and merges repeated non-unique
 * items. Party rates then scale exp and gold, and CheckLimitOverItems records which quest and
 * treasure item ids would take held counts past their limits.
 */
namespace Earth.Battle
{
	/// <summary>
	/// バトル進行中のミッションに関するモジュール
	/// </summary>
	public static class CurrentMission
	{
		/// <summary>
		/// ミッションの演出速度を取得する
		/// </summary>
		/// <param name="flag">既定の設定に対して演出速度を加算させるか</param>
		/// <returns></returns>
		public static float GetMissionSpeed(bool flag, eBattleStatus state)
		{
			// Battle state chooses between the battle speeds and any other state between the move
			// speeds; flag picks the high variant in either case.
			return state == eBattleStatus.Battle
				? flag
					? GAMEDEFINE_EXT.BATTLE_SPEED_HIGH
					: GAMEDEFINE_EXT.BATTLE_SPEED_NORMAL
					: flag
						? GAMEDEFINE_EXT.MOVE_SPEED_HIGH
						: GAMEDEFINE_EXT.MOVE_SPEED_NORMAL;
		}

		/// <summary>
		/// 進行中ミッションの成果物を取得する
		/// </summary>
		/// <returns><c>true</c>, if try get rewards was gotten, <c>false</c> otherwise.</returns>
		/// <param name="partyNum">Party number.</param>
		/// <param name="rewards">Rewards.</param>
		public static bool TryGetRewards(int partyNum, out System.Collections.Generic.Dictionary<string, object> rewards, bool checkAllProgress = true, bool bResult = false)
		{
			// Assigned before any early return, so callers always receive a fresh dictionary, and
			// it is empty whenever the method returns false.
			rewards = new System.Collections.Generic.Dictionary<string, object>();

			entityProgress progressEntity = SingletonMonoBehaviour<dbProgress>.instance.Get(partyNum);
			if (progressEntity == null)
			{
				return false;
			}
			// An empty dungeon id is treated like a missing progress record, and no rewards are
			// built.
			if (string.IsNullOrEmpty(progressEntity.dungeonid))
			{
				return false;
			}
			entityDungeon dungeonEntity = SingletonMonoBehaviour<dbDungeon>.instance.Get(progressEntity.dungeonid, progressEntity.dungeonindex);
			if (dungeonEntity == null)
			{
				return false;
			}

			System.Collections.Generic.List<infoItem2> questItems = new System.Collections.Generic.List<infoItem2>();
			System.Collections.Generic.List<infoItem2> treasureItems = new System.Collections.Generic.List<infoItem2>();
			System.Collections.Generic.List<infoItem2> leaderItems = new System.Collections.Generic.List<infoItem2>();
			System.Collections.Generic.List<infoItem2> luckItems = new System.Collections.Generic.List<infoItem2>();
			int exp = 0;
			int gold = 0;
			int gem = 0;
			System.Collections.Generic.List<entityProgressDetails> progressDetailsList = SingletonMonoBehaviour<dbProgressDetails>.instance.Get(partyNum);
			System.TimeSpan progressTime = SingletonMonoBehaviour<svProgressMng>.instance.GetTime();
			bool isRareDrop = false;
			foreach (entityProgressDetails entity in progressDetailsList)
			{
				// With checkAllProgress true every detail counts; otherwise details hidden from
				// the list, or not yet passed by the current progress time, are left out.
				if (!checkAllProgress && isSkipProgressDetail(progressTime, entity))
				{ // 経過時間が現在のProgress以上なら処理しない
					continue;
				}

				switch (entity.type)
				{
					// Type 3 details add only their own drop, and only when it is not a box; the
					// friend drops, added when bResult is true, skip boxes in the same way.
					case 3:
						if (Item.IsBox(entity.itemid1) == false)
						{
							AddItemToList(ref treasureItems, ref gold, ref gem, ItemDrop(entity));
						}
						if (bResult)
						{
							for (int i = 0; (i < entity.frienditemid1.Count); ++i)
							{
								if (Item.IsBox(entity.frienditemid1[i]))
									continue;

								AddItemToList(ref treasureItems, ref gold, ref gem, FriendItemDrop(entity, i));
							}
						}
						break;

					// Type 2 details add defeated-enemy exp and gold plus the drop with no box
					// check, and friend drops here are not box-filtered either.
					case 2:
						CalcEnemyExpAndGold(entity, ref exp, ref gold);
						AddItemToList(ref treasureItems, ref gold, ref gem, ItemDrop(entity));
						if (bResult)
						{
							for (int i = 0; (i < entity.frienditemid1.Count); ++i)
							{
								AddItemToList(ref treasureItems, ref gold, ref gem, FriendItemDrop(entity, i));
							}
						}
						break;

					default:
						break;
				}

				// The rare flag is read for every detail that was not skipped, including types
				// that add no items.
				if (entity.rareItem == 1)
				{
					isRareDrop = true;
				}
			}

			// Without session data, the quest, leader and luck lists stay empty.
			SessionData_Mission sessionData = SingletonMonoBehaviour<svProgressMng>.instance.sessionData;
			if (sessionData != null)
			{
				// Fills in the treasure box ids on the mission reward items before they are
				// converted below.
				AppendRewardItemsInfo(sessionData.rewardResult.rewardItems);

				// These three lists are filled in step, so index i pairs a source list with its
				// destination list and the ItemData factory to use. The leader entry exists only
				// for the story leader, so indexes shift, which is why the type is stored rather
				// than inferred from i.
				System.Collections.Generic.List<System.Collections.Generic.List<commMissionItem>> missionItemList = new System.Collections.Generic.List<System.Collections.Generic.List<commMissionItem>>();
				System.Collections.Generic.List<System.Collections.Generic.List<infoItem2>> targetItemList = new System.Collections.Generic.List<System.Collections.Generic.List<infoItem2>>();
				System.Collections.Generic.List<ItemData.Type> typeList = new System.Collections.Generic.List<ItemData.Type>();
				missionItemList.Add(sessionData.rewardResult.rewardItems);
				targetItemList.Add(questItems);
				typeList.Add(ItemData.Type.Mission);

				if (Multi.IsStoryLeader)
				{
					missionItemList.Add(sessionData.rewardResult.leaderBounus);
					targetItemList.Add(leaderItems);
					typeList.Add(ItemData.Type.Leader);
				}

				missionItemList.Add(sessionData.rewardResult.luckyBounus);
				targetItemList.Add(luckItems);
				typeList.Add(ItemData.Type.Luck);

				for (int i = 0; i < missionItemList.Count; i++)
				{
					// A null bonus list is skipped, and so are entries whose factory returns null.
					if (missionItemList[i] != null)
					{
						var list = missionItemList[i];
						var targetItemInfoList = targetItemList[i];

						for (int itemCnt = list.Count, j = 0; j < itemCnt; j++)
						{
							ItemData itemData = null;
							switch (typeList[i])
							{
								case ItemData.Type.Mission:
									itemData = ItemData.Mission(list[j]);
									break;

								case ItemData.Type.Leader:
									itemData = ItemData.Leader(list[j]);
									break;

								case ItemData.Type.Luck:
									itemData = ItemData.Luck(list[j]);
									break;
							}

							if (itemData != null)
							{
								// Bonus entries are never merged, so each one keeps its own row; a
								// gold-id entry still goes to the gold total unless it is a leader
								// item.
								AddItemToListNonCombine(ref targetItemInfoList, ref gold, ref gem, itemData);
							}
						}
					}
				}
			}

			// スキルパッシブによる経験値上昇
			exp += dungeonEntity.rewardExp;
			// Rates default to 1, leaving values unchanged when the party has no sub party.
			float partyExpRate = 1f;
			float partyGoldRate = 1f;
			SubParty subParty = SingletonMonoBehaviour<SubPartyMng>.instance.Get(partyNum);
			if (subParty != null)
			{
				partyExpRate = subParty.GetPartyInvoke(SubParty.ePartyInvoke.ExpRate);
				partyGoldRate = subParty.GetPartyInvoke(SubParty.ePartyInvoke.GoldRate);
			}

			// Rounds up, so exp 101 at rate 1.5 gives 151.5 and then 152.
			int iFinalExp = UnityEngine.Mathf.CeilToInt(exp * partyExpRate);

			rewards["questItems"] = questItems;
			rewards["treasureItems"] = treasureItems;
			rewards["leaderItems"] = leaderItems;
			rewards["luckItems"] = luckItems;
			rewards["exp"] = iFinalExp;
			// The rate is applied to the full total, which includes gold from enemies, drops and
			// bonus gold items.
			rewards["gold"] = UnityEngine.Mathf.CeilToInt(gold * partyGoldRate);
			rewards["gem"] = gem;
			rewards["missionNameLabelId"] = SingletonMonoBehaviour<nguiMng>.instance.missionLabelID;
			rewards["dungeonCaptionId"] = dungeonEntity.caption;
			rewards["isRareDrop"] = isRareDrop;

			// Must run after the questItems and gold keys are set, because it reads them back from
			// the dictionary.
			CheckLimitOverItems(rewards);

			return true;
		}

		/// <summary>
		/// 敵モンスターから獲得できる経験値・ゴールドの加算処理
		/// </summary>
		/// <param name="enemyId">Enemy identifier.</param>
		/// <param name="exp">Exp.</param>
		/// <param name="gold">Gold.</param>
		public static void AddEnemyExpAndGold(string enemyId, ref int exp, ref int gold)
		{
			// An unknown monster id adds nothing.
			entityMonster monsterEntity = SingletonMonoBehaviour<dbMonster>.instance.Get(enemyId);
			if (monsterEntity == null)
			{
				return;
			}

			gold += monsterEntity.gold;
			exp += monsterEntity.exp;
		}

		/// <summary>
		/// 敵モンスターから獲得できる経験値・ゴールドの加算処理
		/// </summary>
		/// <param name="entity">Entity.</param>
		/// <param name="exp">Exp.</param>
		/// <param name="gold">Gold.</param>
		private static void CalcEnemyExpAndGold(entityProgressDetails entity, ref int exp, ref int gold)
		{
			// 敵がセットされていて かつ 敵が倒されていれば処理を行う
			if (entity.enemyid1 != null && entity.defeatEnemys[0])
			{
				// defeatEnemys slots 0 to 2 line up with enemyid1 to enemyid3; a regular enemy
				// counts only if its id is set and that slot is true.
				AddEnemyExpAndGold(entity.enemyid1, ref exp, ref gold);
			}
			if (entity.enemyid2 != null && entity.defeatEnemys[1])
			{
				AddEnemyExpAndGold(entity.enemyid2, ref exp, ref gold);
			}
			if (entity.enemyid3 != null && entity.defeatEnemys[2])
			{
				AddEnemyExpAndGold(entity.enemyid3, ref exp, ref gold);
			}

			if (entity.additionEnemies.Count > 0)
			{
				for (int i = 0; i < entity.additionEnemies.Count; i++)
				{
					// Per-monster values start at zero so that one monster's exp and gold can be
					// multiplied by the summon count.
					int expPer = 0;
					int goldPer = 0;
					string monsterID = entity.additionEnemies[i].monsterId;

					AddEnemyExpAndGold(monsterID, ref expPer, ref goldPer);

					int cnt = entity.additionEnemies[i].monsterCnt;  // 召還したモンスター数
					// Counts how many regular slots, enemyid4 included, hold the same monster as
					// this summon.
					int sameCnt = 0; // 同じ召還モンスター有無

					// 既に通常枠に配置されたモンスターと同じかチェック
					if (monsterID == entity.enemyid1)
					{
						sameCnt++;
					}
					if (monsterID == entity.enemyid2)
					{
						sameCnt++;
					}
					if (monsterID == entity.enemyid3)
					{
						sameCnt++;
					}
					if (monsterID == entity.enemyid4)
					{
						sameCnt++;
					}
					// Caps summoned plus matching regular monsters at CALL_ENEMY_MAX. For example,
					// with a cap of 3, three summons plus one matching slot are paid as 2 summons.
					if (cnt + sameCnt > GAMEDEFINE.CALL_ENEMY_MAX)
					{
						cnt = GAMEDEFINE.CALL_ENEMY_MAX - sameCnt;// 操作可能キャラ数を超える経験値の除外
					}

					exp += (expPer * cnt);
					gold += (goldPer * cnt);
				}
			}
		}

		/// <summary>
		/// アイテムリストに加算を行う(合算無し)
		/// </summary>
		/// <param name="items">Items.</param>
		/// <param name="gold">Gold.</param>
		/// <param name="gem">Gem.</param>
		/// <param name="itemData">Item data.</param>
		private static void AddItemToListNonCombine(ref System.Collections.Generic.List<infoItem2> items, ref int gold, ref int gem, ItemData itemData)
		{
			// Always appends a new row; gold handling and box checks are the same as in
			// AddItemToList.
			AddItemToList(ref items, ref gold, ref gem, itemData, withCombine: false);
		}

		/// <summary>
		/// アイテムリストに加算を行う
		/// </summary>
		/// <param name="infoItemList">Items.</param>
		/// <param name="gold">Gold.</param>
		/// <param name="gem">Gem.</param>
		/// <param name="itemData">Item data.</param>
		/// <param name="withCombine">Combine with an existing item.</param>
		private static void AddItemToList(ref System.Collections.Generic.List<infoItem2> infoItemList, ref int gold, ref int gem, ItemData itemData, bool withCombine = true)
		{
			// A null list or an invalid item adds nothing, and gold is left unchanged.
			if (object.ReferenceEquals(infoItemList, null) == true)
			{
				return;
			}

			if (itemData.IsValid() == false)
			{
				return;
			}

			// ダンジョン報酬or敵から出たゴールドの箱はゴールド扱いにする
			CheckGoldInBox(itemData);

			bool isLeader = itemData.type == ItemData.Type.Leader;

			// A gold item adds to the gold total instead of a row, except a leader gold item,
			// which stays a visible row.
			if (itemData.id == "ITMG0001" && isLeader == false)
			{
				gold += itemData.num;
			}
			else if (itemData.IsInBox() == false)
			{
				// アイテムリスト内に同じIDのデータがあれば加算を行う
				infoItem2 existItemInfo = infoItemList.Find((target) =>
				{
					if (target.isUnique)
					{
						return false;
					}
					else
					{
						if (target.userCode != itemData.userCode)
						{
							return false;
						}

						if (target.id != itemData.id)
						{
							return false;
						}

						return true;
					}
				});

				// A merge needs a match, combining turned on, and a non-leader item; it raises
				// both the count and the recorded reward count.
				if (existItemInfo != null && withCombine && isLeader == false)
				{
					existItemInfo.num += itemData.num;
					existItemInfo.AddRewardNum(itemData.num);
				}
				else
				{
					infoItemList.Add(itemData.CreateInfoItem_New());
				}
			}
			else
			{
				// Items still in a box are always added as separate rows.
				infoItemList.Add(itemData.CreateInfoItem_New());
			}
		}

		/// <summary>
		/// ドロップアイテムデータの作成
		/// </summary>
		/// <returns></returns>
		private static ItemData ItemDrop(string addItemId, int addItemNum, string addTreasureBoxId, commUniqueItem uniqueItem = default(commUniqueItem), string userCode = null)
		{
			ItemData itemDrop = ItemData.Drop(addItemId, addItemNum, userCode);

			// The box id is copied only when one is given, so boxless drops keep whatever Drop
			// set.
			if (string.IsNullOrEmpty(addTreasureBoxId) == false)
			{
				itemDrop.treasureBoxId = string.Copy(addTreasureBoxId);
			}

			// Unique data is applied only when the passed item reports isUnique.
			if (uniqueItem.isUnique)
			{
				itemDrop.SetUniqueItem(uniqueItem);
			}

			return itemDrop;
		}

		/// <summary>
		/// ドロップアイテムデータの作成
		/// </summary>
		/// <param name="entity"></param>
		/// <returns></returns>
		private static ItemData ItemDrop(entityProgressDetails entity)
		{
			if (entity.isUnique)
			{
				return ItemDrop(entity.itemid1, entity.itemnum1, entity.treasureBoxId, entity.uniqueItem, null);
			}
			else
			{
				return ItemDrop(entity.itemid1, entity.itemnum1, entity.treasureBoxId, new commUniqueItem(), null);
			}
		}

		/// <summary>
		/// Reads position index from the parallel friend lists: item id, count, box id, user code
		/// and uniqueness flag. Each of them must have an entry there. The user code carried along
		/// keeps drops from different users from merging.
		/// </summary>
		private static ItemData FriendItemDrop(entityProgressDetails entity, int index)
		{
			ItemData resultItem = null;
			if (entity.isfrendUnique[index])
			{
				resultItem = ItemDrop(entity.frienditemid1[index], entity.frienditemnum1[index], entity.friendtreasureBoxId[index], entity.uniquefrendItem(index), entity.frienduserCode[index]);
			}
			else
			{
				string userCode = entity.frienduserCode[index];
				resultItem = ItemDrop(entity.frienditemid1[index], entity.frienditemnum1[index], entity.friendtreasureBoxId[index], new commUniqueItem(), userCode);
			}
			return resultItem;
		}

		/// <summary>
		/// 報酬アイテムリストにボックスID情報を追加する
		/// </summary>
		/// <param name="list"></param>
		private static void AppendRewardItemsInfo(System.Collections.Generic.List<commMissionItem> list)
		{
			// Always reads sub party 1, whatever party number TryGetRewards was given.
			SubParty subParty = SingletonMonoBehaviour<SubPartyMng>.instance.Get(1);
			if (subParty == null)
			{
				return;
			}

			if (list == null)
			{
				return;
			}

			// A dungeon never cleared uses the first-clear item ids and boxes; otherwise it uses
			// the replay ones.
			System.Collections.Generic.List<string> itemIdList = subParty.dungeonInfo.clear_count == 0 ? subParty.dungeonInfo.firstItemId : subParty.dungeonInfo.replayItemId;
			System.Collections.Generic.List<byte> boxList = (subParty.dungeonInfo.clear_count == 0 ? subParty.dungeonInfo.firstBox : subParty.dungeonInfo.replayBox);
			if (itemIdList == null)
			{
				return;
			}

			if (boxList == null)
			{
				return;
			}

			// 空のアイテムIDを除いたボックス数と list.Count が一致しなかったら抜ける
			System.Collections.Generic.List<byte> itemBoxList = new System.Collections.Generic.List<byte>();
			// Box entries line up with item ids by index, and empty ids are dropped so the
			// remaining boxes follow the reward order. For example, ids A, empty, B with boxes 1,
			// 2, 3 give boxes 1 and 3.
			for (int i = 0; i < itemIdList.Count; i++)
			{
				if (string.IsNullOrEmpty(itemIdList[i]))
				{
					continue;
				}

				itemBoxList.Add(boxList[i]);
			}


			// On a count mismatch, the rewards are left without box ids rather than risk pairing
			// items with the wrong boxes.
			if (list.Count != itemBoxList.Count)
				return;

			for (int i = 0; i < list.Count; i++)
			{
				commMissionItem item = list[i];

				// 報酬アイテムのボックスIDを報酬アイテムリストに設定する
				item.treasureBox = dbDungeon.RewardBoxIndexToItemID(itemBoxList[i]);

				// Writing the item back into its slot keeps the change even if commMissionItem is
				// a value type.
				list[i] = item;
			}
		}

		/// <summary>
		/// ゴールドの箱情報をゴールド報酬として扱うよう情報を修正
		/// </summary>
		/// <returns>The gold in box.</returns>
		/// <param name="data">Data.</param>
		private static bool CheckGoldInBox(ItemData data)
		{
			// Returns false only for a gold item found in a box, after clearing its box id.
			if (data.id != "ITMG0001")
			{
				return true;
			}

			if (TreasureRewards.IsBox(data))
			{
				data.treasureBoxId = null;
				return false;
			}
			return true;
		}

		/// <summary>
		/// Progressから該当のProgressDetailsをスキップしてよいかの確認
		/// </summary>
		/// <param name="progressTime"></param>
		/// <param name="entity"></param>
		/// <returns></returns>
		private static bool isSkipProgressDetail(System.TimeSpan progressTime, entityProgressDetails entity)
		{
			if (entity.getListDispOff)
			{
				return true;
			}
			// Compare returns zero or less when progressTime is not later than the detail's time.
			// So a detail at exactly the current time is also skipped.
			if (System.TimeSpan.Compare(progressTime, entity.timespan) <= 0)
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// キーアイテムの所持数上限オーバー確認
		/// </summary>
		/// <param name="rewards"></param>
		private static void CheckLimitOverItems(System.Collections.Generic.Dictionary<string, object> rewards)
		{
			// キーアイテム報酬
			System.Collections.Generic.List<infoItem2> rewardItems = rewards["questItems"] as System.Collections.Generic.List<infoItem2>;
			// Gold is checked against the held gold item, using the same id used for gold rewards.
			// Leader and luck items are not limit-checked.
			int gold = (int)rewards["gold"];
			System.Collections.Generic.List<string> limitOverList = new System.Collections.Generic.List<string>();
			CheckLimitOverItemList(limitOverList, rewardItems);
			CheckLimitOverItem(limitOverList, "ITMG0001", gold);
			rewards["questLimitOverItems"] = limitOverList;
			// 宝箱内アイテム報酬
			System.Collections.Generic.List<infoItem2> treasureItems = rewards["treasureItems"] as System.Collections.Generic.List<infoItem2>;
			System.Collections.Generic.List<string> limitOverListTreasure = new System.Collections.Generic.List<string>();
			CheckLimitOverItemList(limitOverListTreasure, treasureItems);
			rewards["treasureLimitOverItems"] = limitOverListTreasure;
		}

		private static void CheckLimitOverItemList(System.Collections.Generic.List<string> limitOverList, System.Collections.Generic.List<infoItem2> list)
		{
			if (list == null)
			{
				return;
			}
			for (int i = 0; i < list.Count; i++)
			{
				// Unique items are left out of the limit check.
				if (list[i].isUnique)
				{
					continue;
				}	
				CheckLimitOverItem(limitOverList, list[i].itemId, list[i].num);
			}
		}

		private static void CheckLimitOverItem(System.Collections.Generic.List<string> limitOverList, string itemId, int num)
		{
			infoItem item = SingletonMonoBehaviour<dbUser>.instance.GetItem(itemId);
			if (item == null)
			{ // アイテムデータがない
				return;
			}
			if (!item.HasLimit())
			{ // 上限がない
				return ;	
			}
			// A limit is exceeded only when held plus rewarded is above max. For example, with 95
			// held, 10 rewarded and a max of 99, the total is 105 and the id is listed once.
			int total = (item.num + num);
			int limit = item.mItem.max;
			if (total > limit)
			{ // 上限オーバー
				if (limitOverList.Contains(itemId))
				{ // 既に上限報告済み
					return;
				}
				limitOverList.Add(itemId);
			}
		}

		/// <summary>
		/// dictionaryを文字列化
		/// </summary>
		/// <param name="rewards"></param>
		/// <returns></returns>
		public static string ToString(System.Collections.Generic.Dictionary<string, object> rewards)
		{
			return string.Empty;
		}
	}
}
