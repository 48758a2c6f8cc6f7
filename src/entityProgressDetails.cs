/*
 * Records per-event battle progress and caches it per party in a singleton table.
 * entityProgressDetails holds one event's data: up to four starting enemy IDs, drop and treasure
 * results, defeat marks, called enemies, item use counts and unique item data. dbProgressDetails
 * keeps one list of these per party, created in Awake. It finds an entry by party number plus its
 * accumulated timespan, and callers use that pair as the key for marking defeats, counting called
 * enemies and recording item use. Party numbers are 1-based.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

//----------------------------------------------------------
// イベントによって更新される進行状況詳細 
//----------------------------------------------------------
public class entityProgressDetails
{
	// 時間.関連
	public TimeSpan timespan = TimeSpan.Zero;	// 累積経過時間/

	// 共通関連
	public int type = (int)eDispDetailsType.NORMAL;	//イベント種別(DISABLE0:何も設定されていない場合、NORMAL1:普通の戦闘、REGULARありカウント：2、REGULARなしカウント：3	// イベント種別
	public string eventid = null;		// イベントID

	// 戦闘に関する項目
	public string enemyTeamId;			// 敵のチーム
	public string enemyid1;		// 敵1のID
	public string enemyid2;
	public string enemyid3;
	public string enemyid4;
	public string treasureBoxId;		// 宝箱から手に入れたアイテム追加ここから
	public List<string> friendtreasureBoxId = new List<string>();//友情コンボで獲得したアイテムも追加
	public string itemid1;				// ドロップ品ID
	public int itemnum1;				// ドロップ品数
	public List<string> frienditemid1 = new List<string>();//友情コンボで獲得したアイテムも追加
	public List<int> frienditemnum1 = new List<int>();
	public List<string> frienduserCode = new List<string>();
	public List<bool> defeatEnemys = new List<bool>();//ここまで
	public bool getListDispOff;			// フロアマップへの宝箱アイコンの表示をOFFにするフラグ
	public bool openTreasure = false;		// 宝箱を獲得したかどうか
	public string logid;				// 履歴ID
	public TimeSpan logspan;			// 履歴時間
	public List<commMonsterIdCnt>	additionEnemies;	// ｺｰﾙをした時の敵ﾘｽﾄ 

	public Dictionary<string, int> useItems;	// 使用したアイテム

	// レアアイテム情報
	public int rareItem;		// レアアイテム

	// 初回戦闘のデータ
	public SessionUtil.commDungeonBeginencounter commDungeonData	= null;
	public int enemyHp1 = 0;
	public int enemyHp2 = 0;
	public int enemyHp3 = 0;
	public int enemyHp4 = 0;
	public bool[] isfrendUnique = new bool[3];
	public bool isUnique = false;
	// ユニークアイテム情報
	private commUniqueItem[] uniqueItems;
	/// <summary>
	/// One slot for each friend index from 0 to 2, each holding a single item, filled by
	/// SetUniquefrendItem and read through uniquefrendItem.
	/// </summary>
	private commUniqueItem[,] uniquefrendItems = new commUniqueItem[3, 1];
	// コンストラクタ
	public entityProgressDetails()
	{
		this.timespan = TimeSpan.Zero;
		this.type	= (int)eDispDetailsType.NORMAL;
		this.eventid = null;

		this.enemyTeamId	= null;
		this.enemyid1	= null;
		this.enemyid2	= null;
		this.enemyid3	= null;
		this.enemyid4	= null;
		this.treasureBoxId		= null;
		this.itemid1		= null;
		this.itemnum1		= 0;
		this.logid	= null;
		this.logspan	= TimeSpan.Zero;
		// Four false entries are added so that defeatEnemy and GetDefeatEnemyIdList can index
		// slots 0 to 3 without growing the list; the list from the field initializer is replaced
		// here.
		this.defeatEnemys = new List<bool>();
		this.openTreasure = false;
		this.additionEnemies = new List<commMonsterIdCnt>();
		for(int i = 0 ; i < 4 ; i++)
		{
			this.defeatEnemys.Add(false);
		}
		this.useItems = new Dictionary<string, int>();
		this.enemyHp1 = 0;
		this.enemyHp2 = 0;
		this.enemyHp3 = 0;
		this.enemyHp4 = 0;
	}

	//-------------------------------------------------------------------------
	#region プロパティ
	
	// ユニークアイテム情報
	public commUniqueItem uniqueItem { get { return this.uniqueItems[0]; } }
	public commUniqueItem uniquefrendItem(int no) { return this.uniquefrendItems[no,0]; }

	#endregion

	//-------------------------------------------------------------------------

	// 常設データか？
	public bool IsRegularData() { return (type == (int)eDispDetailsType.REGULAR||type== (int)eDispDetailsType.REGULAR_NON); }

	// 指定した敵を倒したマークを打つ
	public void defeatEnemy(int num)
	{
		// Only 1 to 3 are accepted and shifted to slots 0 to 2; any other number, including 4,
		// leaves the marks unchanged.
		if(1 <= num && num <= 3) {
			this.defeatEnemys[num - 1] = true;
		}
	}

	// 倒した敵のリストを作る
	public List<string> GetDefeatEnemyIdList()
	{
		List<string> idList = new List<string>();

		string[] enemyIdArray = new string[]
		{
			this.enemyid1, this.enemyid2, this.enemyid3, this.enemyid4
		};

		// Walks slots 0 to 2 only, pairing each defeat mark with the enemy ID at the same
		// position; for example marks true, false, true give enemyid1 and enemyid3.
		for(int i = 1 ; i <= 3 ; i++)
		{
			int enemyIndex = i - 1;
			if(defeatEnemys[enemyIndex]){
				idList.Add(enemyIdArray[enemyIndex]);
			}
		}
		// An empty result becomes null, so callers must check for null rather than for an empty
		// list.
		if(0 < idList.Count) {
			return idList;
		}

		return null;
	}

	// アイテムを使った
	public void useItem(string itemId)
	{
		// Counts uses per item ID: calling twice with the same ID leaves a value of 2 under that
		// key.
		if(useItems.ContainsKey(itemId)) {
			useItems[itemId]++;
		} else {
			useItems.Add(itemId, 1);
		}
	}

	// 使用したアイテムのリストを作る
	public List<infoItem> UseItemToList()
	{
		// Returns null both when nothing was used and when no count is at least 1, never an empty
		// list.
		if( 0 < useItems.Count ) {
			List<infoItem> items = new List<infoItem>();
			foreach( var pair in useItems ) {
				if(1<=pair.Value){//1個以上
					infoItem item = new infoItem( 
						pair.Key,		// アイテムID紐付け
						pair.Value		// 使用した個数
						);
					items.Add(item);
				}
			}
			if(1<=items.Count){
				return items;
			}
		}

		return null;
	}

	// ドロップアイテムを取得する
	public void GetBattleDropItem(out string id, out int num)
	{
		// A non-empty treasure box ID wins over the drop ID, but the count always comes from
		// itemnum1; for example treasureBoxId "a" with itemid1 "b" and itemnum1 3 yields ("a", 3).
		id = ((string.IsNullOrEmpty(treasureBoxId)) ? itemid1 :treasureBoxId);
		num = itemnum1;
	}

	// ユニークアイテム情報を設置する
	public void SetUniqueItem(commUniqueItem[] uniqueItems)
	{ 
		// isUnique marks that uniqueItems has been assigned; the uniqueItem property reads element
		// 0 of this array.
		this.isUnique = true;
		this.uniqueItems = uniqueItems; 
	}

	// 呼んだユニークアイテム情報を設置する
	public void SetUniquefrendItem(int no, commUniqueItem[] uniqueItems)
	{ 
		this.isfrendUnique[no] = true;
		// Only the first element of the passed array is kept for friend index no.
		this.uniquefrendItems[no,0] = uniqueItems[0]; 
	}

}

//----------------------------------------------------------
// 進行状況詳細
//----------------------------------------------------------
public class dbProgressDetails : SingletonMonoBehaviour<dbProgressDetails>
{
	// 変数
	private List<List<entityProgressDetails>> m_party;	// 全てのパーティ

	// コンストラクタ
	public dbProgressDetails()
	{
	}

	// キャッシュクリア
	private void Clear()
	{
		// 配列確保
		m_party = new List<List<entityProgressDetails>>();

		// One empty list per party, so party number n maps to index n - 1 for n from 1 to
		// PARTYMAX.
		for (int i = 0; i < GAMEDEFINE.PARTYMAX; i ++) {
			m_party.Add(new List<entityProgressDetails>());		// 中の配列
		}
	}

	// 初期化
	protected override void Awake()
	{
		base.Awake();

		// リセット
		Clear();
	}

	//-------------------------------------------------------------------------

	// 進行状況詳細を追加する
	public void Add(int partynum, entityProgressDetails entity, bool makebattle = true)
	{
		// Out-of-range party numbers are ignored silently; Count returns 0 and the Get overloads
		// return null for the same check.
		if (partynum <= 0 || GAMEDEFINE.PARTYMAX < partynum) {
			return;
		}

		// キャッシュに追加
		m_party[partynum - 1].Add(entity);
	}

	// 進行状況詳細数を取得
	public int Count(int partynum)
	{
		if (partynum <= 0 || GAMEDEFINE.PARTYMAX < partynum) {
			return 0;
		}

		return m_party[partynum - 1].Count;
	}

	// 進行状況詳細を取得
	public List<entityProgressDetails> Get(int partynum)
	{
		if (partynum <= 0 || GAMEDEFINE.PARTYMAX < partynum) {
			return null;
		}

		// The cached list itself is returned, so changes made by the caller alter the stored
		// entries.
		return m_party[partynum - 1];
	}

	// 進行状況詳細を取得
	public entityProgressDetails Get(int partynum, int index)
	{
		if (partynum <= 0 || GAMEDEFINE.PARTYMAX < partynum) {
			return null;
		}
		if (index < 0 || m_party[partynum - 1].Count <= index) {
			return null;
		}

		return m_party[partynum - 1][index];
	}

	// 進行状況詳細を取得
	public entityProgressDetails Get(int partynum, TimeSpan timespan)
	{
		List<entityProgressDetails> lists = this.Get(partynum);
		if(lists != null) {
			// Linear search that returns the first entry whose timespan equals the key; a later
			// entry with the same timespan is never reached.
			for (int i = 0, Max = lists.Count; i < Max; i ++) {
				if (lists[i].timespan == timespan) {
					return lists[i];
				}
			}
		}

		return null;
	}

	// 進行状況詳細を削除
	public void Del(int partynum)
	{
		if (partynum <= 0 || GAMEDEFINE.PARTYMAX < partynum) {
			return;
		}

		// Empties the party's list but keeps the list object, so a list obtained earlier from
		// Get(partynum) is emptied too.
		m_party[partynum - 1].Clear();
	}

	// 指定した敵を倒したマークを打つ
	public void defeatEnemy(int partynum, TimeSpan timespan, int num)
	{
		entityProgressDetails entity = this.Get(partynum, timespan);
		if(entity != null) {
			entity.defeatEnemy(num);
		}
	}

	//初期配置の敵のIDから、指定した敵がいくらいるか数える
	public int GetStartingEnemyCount(entityProgressDetails entity, string name) 
	{
		int count = 0;

		// Each starting slot equal to name adds one, so the result ranges from 0 to 4; a null name
		// matches slots that are null.
		if(entity.enemyid1 == name) {
			count++;
		}
		if(entity.enemyid2 == name) {
			count++;
		}
		if(entity.enemyid3 == name) {
			count++;
		}
		if(entity.enemyid4 == name) {
			count++;
		}

		return count;
	}

	// ｺｰﾙをした時の敵ﾘｽﾄを追加する
	public void additionEnemies(int partynum, TimeSpan timespan, string addId)
	{
		entityProgressDetails entity = this.Get(partynum, timespan);
		if (entity != null) {
			commMonsterIdCnt cnt = entity.additionEnemies.Find(p => p.monsterId == addId);
			if (cnt!= null) {
				// A repeat call raises the count, then caps it so starting and called enemies of
				// this ID together stay within CALL_ENEMY_MAX; for example with a cap of 4 and two
				// starting slots holding addId, the count stops at 2.
				cnt.monsterCnt++;
				//同じモンスターidを呼んでいるとオーバーする場合の処理
				int count = GetStartingEnemyCount(entity, addId);
				if(cnt.monsterCnt > GAMEDEFINE.CALL_ENEMY_MAX - count) {
					cnt.monsterCnt = GAMEDEFINE.CALL_ENEMY_MAX - count;
				}
			} else {
				// The first call for an ID always starts at 1 without applying the cap.
				cnt = new commMonsterIdCnt(addId, 1);
				entity.additionEnemies.Add(cnt);
			}
		}

		return;
	}

	// アイテムを使った
	public void useItem(int partynum, TimeSpan timespan, string itemId)
	{
		entityProgressDetails entity = this.Get(partynum, timespan);
		if(entity != null) {
			entity.useItem(itemId);
		}
	}


}
