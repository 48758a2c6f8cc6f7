using System.Collections.Generic;

/// <summary>
/// Connection results in order: success, in-progress, three recoverable error kinds, an
/// unrecoverable error, then suspension.
/// </summary>
public enum ConnectState
{
	SUCCESS,	// 接続成功
	CONNECTING,	// 接続中
	ERR_NET_WORK,	// 通信エラー
	ERR_SESSION,	// セッションエラー
	ERR_APP_DATA,	// アプリデータエラー
	ERROR,	// 回復不可能なエラー
	SYNC_SUSPEND,	// 中断
}
/// <summary>
/// Explicit values match codes reported by the file sync layer; NUM is a count of reasons, not a
/// reason.
/// </summary>
public enum FileSynchronizeErrorReason
{
	OTHER                 = 0, // エラーが発生しています。
	STORAGE_SPACE_LOW     = 1, // 空き容量がありません。
	FILE_CONCAT_FAIL      = 2, // 結合に失敗しました。
	ABORT_BEFORE_FINISH   = 3, // 中断されました。 
	ILLEGAL_FILE_LENGTH   = 4, // ダウンロードに失敗しました。
	ILLEGAL_FILE_HASH     = 5, // ダウンロードに失敗しました。
	EXTRACT_FAIL          = 6, // 展開に失敗しました。
	NO_ENTRY_FILE_ID      = 7, // ダウンロードに失敗しました。
	PATH_IS_NULL          = 8, // ダウンロードに失敗しました。
	EXCEPTION             = 9, // ダウンロードに失敗しました。
	NUM                   = 10
};

/// <summary>
/// 通信データソース
/// </summary>
/// 
public struct URL_NAME {
	public const string HOST = "";
}

/// <summary>
/// （共通←ロビー）招待情報取得
/// </summary>
public struct	commRoomInfo
{
	/// <summary>
	/// ルームID
	/// </summary>
	public string roomId;
	
	/// <summary>
	/// ソケットサーバURL
	/// SocketIOサーバURL
	/// </summary>
	public string socketUrl;
	
	/// <summary>
	/// ポート
	/// </summary>
	public string socketSubPort;
	
	/// <summary>
	/// オブジェクトID
	/// </summary>
	public string objectId;
	
	/// <summary>
	/// インデックス
	/// </summary>
	public int index;
	
	/// <summary>
	/// キーワード
	/// </summary>
	public string keyword;
	
	/// <summary>
	/// 参加状況
	/// -1：サーバー判定
	/// 1：ルーム一覧から参加
	/// 2：招待により参加
	/// 3：バナークリックにより参加
	/// </summary>
	public int recruiting;

	/// <summary>
	/// 強制受注クエストのイベント系クエストID
	/// </summary>
	public int target;

	/// <summary>
	/// ストーリーに関わるヌシのモンスターID
	/// </summary>
	public string storyLeader;
	
	/// <summary>
	/// パーティカウンター
	/// </summary>
	public int partyCount;
	
	/// <summary>
	/// ルーム参加キャラクター情報
	/// </summary>
	/// 
	public List<commMember> character;


	/// <summary>
	/// 発見した食材ID
	/// </summary>
	public List<string> foodID;

	/// <summary>
	/// ワールド情報
	/// </summary>
	public string world;
	
}

/// <summary>
/// （ロビー←API）チャージ情報取得
/// </summary>
public struct commChargeInfo
{
	/// <summary>
	/// 今月あと OOO 課金可能
	/// </summary>
	public int chargeMoneyThisMonth;
	
	/// <summary>
	/// いままでで OOO を超えたら警告
	/// </summary>
	public int chargeLimit;
	
	/// <summary>
	/// ユーザ生年
	/// </summary>
	public int birthYear;
	
	/// <summary>
	/// ユーザ生月
	/// </summary>
	public int birthMonth;
	
}

/// <summary>
/// （共通←API）ガシャコイン情報
/// </summary>
public struct commGemInfo
{
	/// <summary>
	/// 総ジェム（無償＋有償)
	/// ガシャコイン所持数
	/// </summary>
	public int hasCoins;
	
	/// <summary>
	/// 有償ジェム数
	/// ガシャコイン（有償）所持数
	/// </summary>
	public int hasPaidCoins;
	
	/// <summary>
	/// 無償ジェム数
	/// ガシャコイン（無償）所持数
	/// </summary>
	public int hasFreeCoins;
}

/// <summary>
/// （共通←API）ショップ情報取得
/// </summary>
public struct commShopInfo
{
	/// <summary>
	/// アイテムID
	/// </summary>
	public string itemId;
	
	/// <summary>
	/// 商品ID
	/// </summary>
	public string productId;
	
	/// <summary>
	/// 値段
	/// </summary>
	public int price;
	
	/// <summary>
	/// ガシャコイン（有償）
	/// </summary>
	public int coin;
	
	/// <summary>
	/// ガシャコイン（無償）
	/// </summary>
	public int coinFree;
}

/// <summary>
/// （共通←API）フォーリンガチャ情報（期間情報）取得
/// </summary>
public struct commMysteryInfo
{
	/// <summary>
	/// 期間ID
	/// </summary>
	public string id;
	
	/// <summary>
	/// 順序値
	/// </summary>
	public int order;
	
	/// <summary>
	/// 開始日時（ミリ秒単位UNIXタイムスタンプ 13桁レンジ）
	/// </summary>
	public long startDt;
	
	/// <summary>
	/// 終了日時（ミリ秒単位UNIXタイムスタンプ 13桁レンジ)
	/// </summary>
	public long endDt;
	
	/// <summary>
	/// 購入情報ID
	/// </summary>
	public string purchaseId;

	/// <summary>
	/// 1回プランの回数
	/// </summary>
	public int cntA;

	/// <summary>
	/// 1回プランの料金
	/// </summary>
	public int priceA;

	/// <summary>
	/// 指定回数プランの回数
	/// </summary>
	public int cntB;

	/// <summary>
	/// 指定回数プランの料金
	/// </summary>
	public int priceB;

	/// <summary>
	/// info.jsonのリンクファイル名
	/// </summary>
	public int infoId;

	/// <summary>
	/// 部隊長吹き出し用のフラグ
	/// </summary>
	public bool balloonFlag;
	
	/// <summary>
	/// 獲得できるアイテムリスト
	/// </summary>
	public List<string> featureList;
	
	/// <summary>
	/// セットアイテムリスト
	/// </summary>
	public Dictionary<string, List<string>> setList;

	/// <summary>
	/// 1回プランの初回プレイフラグ
	/// </summary>
	public byte firstTimeOnlyTypeB;
}

/// <summary>
/// （共通←API）フォーリンガチャ転送　対象service.json　items取得
/// </summary>
public struct commMysteryItemList
{
	/// <summary>
	/// レア度情報（レア度・排出Pt）
	/// </summary>
	public List<commMysteryRareList> rareList;
	
	/// <summary>
	/// アイテムリスト
	/// </summary>
	public List<string> itemList;
}

/// <summary>
/// レア度情報
/// </summary>
public struct commMysteryRareList
{
	/// <summary>
	/// レア度
	/// </summary>
	public int rare;
	
	/// <summary>
	/// 排出Pt
	/// </summary>
	public int point;
}

/// <summary>
/// （共通←API）フォーリンガチャ開封
/// </summary>
public struct commMysteryOepn
{
	/// <summary>
	/// アイテムID情報
	/// </summary>
	public List<commUniqueItem> idList;
	
	/// <summary>
	/// アイテムリスト
	/// </summary>
	public List<entityIdVal> bonusItemList;
}

/// <summary>
/// （共通←API）プレゼントボックス情報 
/// </summary>
public struct commPresentInfo
{
	/// <summary>
	/// プレゼントボックスNoID
	/// </summary>
	public long id;
	
	/// <summary>
	/// 有効期限
	/// </summary>
	public long limitDt;
	
	/// <summary>
	/// ボックス更新日時
	/// </summary>
	public long modDt;

	/// <summary>
	/// アイテムID
	/// </summary>
	public string itemId;

	/// <summary>
	/// 個数
	/// </summary>
	public int cnt;
	
	/// <summary>
	/// タイトル
	/// </summary>
	public string title;
	
	/// <summary>
	/// 説明文
	/// </summary>
	public string body;
}

/// <summary>
/// （共通←API）プレゼントボックス情報 全取得
/// </summary>
public struct commPresentGet
{
	/// <summary>
	/// 取得成功したNoIDリスト
	/// </summary>
	public List<long> successList;
	
	/// <summary>
	/// 取得に成功したプレゼントボックス付随アイテム
	/// <nowiki>
	/// key:プレゼントボックスNoID
	/// value:プレゼントボックスNoIDで取ってきたアイテムリスト
	/// </nowiki>
	/// </summary>
	public Dictionary<long, List<commUniqueItem>> idList;
	
	/// <summary>
	/// 取得失敗した原因
	/// 
	/// 取得失敗したプレゼントボックスのNoIDリスト
	/// 取得失敗した理由
	/// <nowiki>
	/// key:取得失敗プレゼントボックスNoID
	/// value:取得失敗理由
	/// </nowiki>
	/// </summary>
	public Dictionary<long, string> failList;
}

/// <summary>
/// （共通←API）フレンド情報
/// </summary>
public struct commFriendInfo
{
	/// <summary>
	/// 所持しているフレンド数
	/// 受諾フレンド人数
	/// </summary>
	public int friendCnt;
	
	/// <summary>
	/// 申請中のフレンド数
	/// 受諾申請中の人数
	/// </summary>
	public int applyCnt;
	
	/// <summary>
	/// フレンド最大値
	/// </summary>
	public int maxFriendCnt;
	
	/// <summary>
	/// 所持しているフレンド
	/// </summary>
	public List<commMember> friends;
}

/// <summary>
/// （共通←API）フレンド承認
/// </summary>
public struct	commFriendAccept
{
	/// <summary>
	/// Each list holds userCode strings; the failure and error lists are separate outcome buckets
	/// alongside success.
	/// </summary>
	public List<string> success; // 承認が成功したuserCodeリスト
	public List<string> failure;
	public List<string> error;
}

/// <summary>
/// （共通←API）モジュールID設定変更
/// </summary>
public class commDALTALORBridgeRegist
{
	/// <summary>
	/// 登録済みかどうか
	/// </summary>
	public bool	isRegist;

	/// <summary>
	/// 報酬を受け取ったかどうか
	/// </summary>
	public bool	isGetReward;
}


/// <summary>
/// （共通←API）フォーリンガチャ景品確率情報（天井 注意！）
/// </summary>
public struct commStackPoint
{
	/// <summary>
	/// 天井までのスタックポイント
	/// </summary>
	public int stackPoint;
	
	/// <summary>
	/// 残り天井までの回数
	/// </summary>
	public int stackCnt;
}

/// <summary>
/// （共通←API）マイショップ　品物リスト取得
/// </summary>
public struct commMyShopEntryItem
{
	/// <summary>
	/// エントリーリスト用ID
	/// </summary>
	public int id;
	
	/// <summary>
	/// アイテムID
	/// </summary>
	public string itemId;
	
	/// <summary>
	/// 出品数
	/// </summary>
	public int itemNum;
	
	/// <summary>
	/// アイテムの出品値段
	/// </summary>
	public int price;
	
	/// <summary>
	/// 店番ID
	/// </summary>
	public int ad;
}

/// <summary>
/// （共通←API）マイショップ　販売状況確認
/// </summary>
public struct commMyShopPurchasedItem
{
	/// <summary>
	/// エントリーID
	/// </summary>
	public int entryId;
	
	/// <summary>
	/// ユーザーコード（購入者）
	/// </summary>
	public string buyerUserCode;
}

/// <summary>
/// （共通←API）マイショップ　バザー品物リスト取得
/// </summary>
public struct commMyShopBazaarItem
{
	/// <summary>
	/// エントリーID
	/// </summary>
	public int entryId;
	
	/// <summary>
	/// アイテムID
	/// </summary>
	public string itemId;
	
	/// <summary>
	/// 出品数
	/// </summary>
	public int itemNum;
	
	/// <summary>
	/// 値段
	/// </summary>
	public int price;
}

/// <summary>
/// （共通←API）クエスト報酬 報酬情報
/// </summary>
public struct commMissionReward
{
	/// <summary>
	/// 報酬アイテム
	/// </summary>
	public List<commMissionItem> rewardItems;

	/// <summary>
	/// ドロップアイテム
	/// </summary>
	public List<commMissionItem> dropItems;
	
	/// <summary>
	/// 小クエスト全てのチャレンジ達成報酬
	/// </summary>
	public List<commMissionItem> missionTargetAllCompletedItem;
	
	/// <summary>
	///  小クエストのチャレンジ達成報酬
	/// </summary>
	public List<commMissionItem> missionTargetItems;	
	
	/// <summary>
	/// リーダーボーナス
	/// </summary>
	public List<commMissionItem> leaderBounus;
	
	/// <summary>
	/// ラッキーボーナス
	/// </summary>
	public List<commMissionItem> luckyBounus;
}

/// <summary>
/// （共通←API）装備獲得
/// </summary>
public struct commEquip
{
	public long id;
	public string itemId;
	public int exp;
	/// <summary>
	/// The three skill orb lists are parallel: entry i in each describes the same orb, so they must
	/// keep the same length and order.
	/// </summary>
	public List<long> skillOrbId; // スキルオーブのキー
	public List<string> skillOrbItemId;	// スキルオーブのテーブルID
	public List<int> skillOrbExp; // スキルオーブの経験値
}

/// <summary>
/// （共通←API）スタジオ作成状態取得
/// </summary>
public struct commStudioProduct
{
	/// <summary>
	/// Time fields are kept as long values like the other timestamp fields in these records.
	/// </summary>
	public long seqno;
	public string productItemId;
	public int productItemCnt;
	public int rare;
	public string status;
	public long regdt;
	public long requiredTime;
	public long startDt;
}

/// <summary>
/// （共通←API）問い合わせ情報
/// </summary>
public struct commInquiryInfo
{
	public string url;
	public string tagname;
	public string k;
}
