using System.Collections.Generic;
using System.Runtime.Serialization;						// シリアライズ / デシリアライズ用

#if UNITY_EDITOR
	using UnityEditor;
#endif

// ==============================
//! dbの設定
// ==============================

// Second copy of the eBAI_* enums: the build uses the fuller copy in BattleEquipmentAndItemEnums.cs (README, "Files left out").
#if EARTH_SECOND_COPY
public enum eBAI_TYPE{
	NORMAL = 0,
	BOSS,
	NUM,
};

// 対象
public enum eBAI_WHO{
	SELF 		= 0,	// 自分
	RANDOM1,			// ランダム1体
	RANDOM2,			// ランダム2体（重複なし）
	ANY1,				// すべて指定1体
	ANY2,				// すべて指定2体
	LIFE_LOW,			// HP50%未満。最大体力率高い順
	LIFE_HIGH,			// HP50%以上。最大体力率低い順
	SPEED_LOW,			// Speed低い順
	SPEED_HIGH,			// Speed速い順
	STR_LOW,			// Str低い順
	STR_HIGH,			// Str高い順
	INT_LOW,			// Int低い順
	INT_HIGH,			// Int高い順
	DEXT_LOW,			// Dext低い順
	DEXT_HIGH,			// Dext高い順
	VIT_LOW,			// Vit低い順
	VIT_HIGH,			// Vit高い順
	AGI_LOW,			// Agi低い順
	AGI_HIGH,			// Agi高い順
	LUCKY_LOW,			// Lucky低い順
	LUCKY_HIGH,			// Lucky高い順
	DROP_LOW,			// ExpItem低い順
	DROP_HIGH,			// ExpItem高い順
	BUFF,				// バフ付きの敵
	DEBUFF,				// デバフ付きの敵
	NUM,
}

// AI選択行動
public enum eBAI_PLAN{
	NONE   = 0,	// なし
	LIFE   = 1,	// 体力
	SPEED  = 2,	// すばやさ
	STR    = 3,	// 力
	INT    = 4,	// 賢さ
	DEXT   = 5,	// 器用
	VIT    = 6,	// 頑丈
	AGI    = 7,	// 素早さ
	LUCKY  = 8,	// 運
	DROP   = 9,	// 経験値 アイテム
	BUFF   = 10,	// 強化状態
	DEBUFF = 11,	// 弱体状態
	NUM,
}

// 各行動
public enum eBAI_DOACTION{
	ATTACK      = 0,	// 通常攻撃
	SKILL       = 1,	// スキル
	ESCAPE      = 2,	// 逃げる
	SCR         = 3,	// スクリプト
	NEXT_AI     = 4,	// 行動せずに次のAI読み込みモード
	AGAIN_AI    = 5,	// 行動せずに同じAIをループする
	CHANGE_BASE = 6,	// ベース変更　BattleAIBaseのIDが記述されている
	CIRCLE_BASE = 7,	// ベース一巡　BattleAIBaseのIDが記述されている
	NUM,
}
#endif

// ==============================
//! DataBase用Entity
// 作る時はお約束でilcs用の__const.hに書くこと！
// ==============================
public class entityBattleAI {
	public string id;				//!< AIのID.
	public int no;					//!< No.
	public int prob;				//!< 行動確率（1/10000）
	public eBAI_WHO who;			//!< 行動対象タイプ
	public eBAI_PLAN plan;			//!< AI選択行動 ステータス等のデータで比較する。
	public int planX;				//!< AI選択行動 モードによってデータが変わるがその許容範囲。±1とかだったり10%以内とかだったり
	public string planId;			//!< AI選択行動 BUFF、DEBUFFの時のIDを入れる。
	public eBAI_DOACTION doAction;	//!< 各行動
	public int doNum;				//!< 攻撃回数
	public string doSkill;			//!< 使用スキル	IDにする
	public string doAI;				//!< 次のAI		IDにする
	public eBAI_TYPE type;			//!< 戦闘タイプ

	// コンストラクタ
	public entityBattleAI(){
	}
	
	public void SetFromRaw(battle_ai_mast_raw raw){
		id = raw.aiid;
		type	= (eBAI_TYPE)(int)raw.type;
		no		= (int)raw.no;
		prob	= (int)raw.prob;
		who		= (eBAI_WHO)(int)raw.who;
		plan	= (eBAI_PLAN)(int)raw.plan;
		planX	= (int)raw.planX;
		planId	= raw.planId;
		doAction= (eBAI_DOACTION)(int)raw.doAction;
		doNum	= (int)raw.doNum;
		doSkill	= raw.doSkill;
		doAI	= raw.doAI;
	}
}

/*
=========================================================================
=========================================================================
*/
public class dbBattleAI : SingletonMonoBehaviour<dbBattleAI> {
	string noneID = "BAI_ZAKO";	// これだけは絶対必要

	Dictionary<string, List<entityBattleAI>>[] m_cache = new Dictionary<string, List<entityBattleAI>>[(int)eBAI_TYPE.NUM];

	// ------------------------------------
	public void Clear(){
		foreach( Dictionary<string, List<entityBattleAI>> c in m_cache )
		{
			c.Clear();
		}
	}
	// ------------------------------------

	protected override void Awake()
	{
		base.Awake();

		for( int i = 0; i < m_cache.Length; i++)
		{
			m_cache[i] = new Dictionary<string, List<entityBattleAI>>();
		}

		Clear();
	}
	// ------------------------------------

	// AIを追加する
	void Add(entityBattleAI entity){
		int typeNo = (int)entity.type;

		Dictionary<string, List<entityBattleAI>> targetCache = m_cache[typeNo];

		if( !targetCache.ContainsKey( entity.id ) ){
			targetCache.Add( entity.id, new List<entityBattleAI>() );
		}

		targetCache[entity.id].Add( entity );
	}

	public bool Is(string id, eBAI_TYPE type = eBAI_TYPE.NORMAL){

		if( id == null ) return false;

		Dictionary<string, List<entityBattleAI>> targetCache = m_cache[(int)type];
		if( targetCache.ContainsKey( id ) ) return true;
		
		return false;
	}
	
	// ------------------------------------

	public List<entityBattleAI> Get(string id, eBAI_TYPE type = eBAI_TYPE.NORMAL){

		if(id == null) return m_cache[0][noneID];

		Dictionary<string, List<entityBattleAI>> targetCache = m_cache[(int)type];

		if( targetCache.ContainsKey( id ) )
		{
			return targetCache[id];
		}else{
			if(type == eBAI_TYPE.NORMAL) return targetCache[noneID];
		}
		return null;
	}

	// ------------------------------------
	private void AddFromJson(string text)
	{
		List<object> list = MiniJSON.Json.Deserialize(text) as List<object>;
		int cnt = list.Count;
		for( int i = 0 ; i < cnt ; i++ )
		{
			Dictionary<string, System.Object> dict = list[i] as Dictionary<string, System.Object>;

			entityBattleAI e = new entityBattleAI();
			e.id		= dbUtil.GetString( dict, "aiid" );
			e.no		= dbUtil.GetInt( dict, "no" );
			e.prob		= dbUtil.GetInt( dict, "prob" );
			e.who		= (eBAI_WHO)dbUtil.GetInt( dict, "who" );
			e.plan		= (eBAI_PLAN)dbUtil.GetInt( dict, "plan" );
			e.planX		= dbUtil.GetInt( dict, "planX" );
			e.planId	= dbUtil.GetString( dict, "planId" );
			e.doAction	= (eBAI_DOACTION)dbUtil.GetInt( dict, "doAction" );
			e.doNum		= dbUtil.GetInt( dict, "doNum" );
			e.doSkill	= dbUtil.GetString( dict, "doSkill" );
			e.doAI		= dbUtil.GetString( dict, "doAI" );
			e.type		= (eBAI_TYPE)System.Enum.ToObject( typeof( eBAI_TYPE ), dbUtil.GetInt( dict, "type" ) );

			Add( e );
		}
	}
	// ------------------------------------

	// キャッシュデータ読込
	public bool LoadCache(string filename){
		
		Clear();

		string path = ExternalUtil.CreateFullpath( filename, eLOAD_PATH.COMMON, false );
		
		TextReader reader = new TextReader(path, filename);
		if (reader.Exist()) {
			AddFromJson(reader.text);
			return true;
		}
		return false;
	}
	// ------------------------------------
	// 高速キャッシュ用に変更
	private void AddFromMsgPack(byte[] bytes)
	{
		MsgPack.ObjectPacker packer = new MsgPack.ObjectPacker();
		battle_ai_mast_raw[] rawArray = packer.Unpack<battle_ai_mast_raw[]>(bytes);

		for( int i = 0 , iMax = rawArray.Length; i < iMax; i++)
		{
			entityBattleAI e = new entityBattleAI();
			e.SetFromRaw(rawArray[i]);
			
			Add( e );
		}
	}
	
	public bool LoadMessagePack(string filename){
		
		CacheReader cacheReader = new CacheReader();
		cacheReader.Initialize(filename, eLOAD_PATH.COMMON, true);
		if(cacheReader.Exist()){
			Clear();
			AddFromMsgPack(cacheReader.GetAllBytes());
			cacheReader.Terminate();
			return true;
		}
		cacheReader.Terminate();
		return false;
	}

	/*
=================================
タイプに対応したBattleAIの辞書を返す
=================================
*/
	public Dictionary<string, List<entityBattleAI>> GetCache(eBAI_TYPE type = eBAI_TYPE.NORMAL){
		Dictionary<string, List<entityBattleAI>> targetCache = m_cache[(int)type];
		return targetCache;
	}
}
