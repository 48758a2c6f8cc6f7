// =======================
// ObjectBase 派生用
// =======================

public class entityParty : ObjectBase {
	// --------------------------------------------------
	// 変数
	// --------------------------------------------------
	public string userid;				// ユーザID
	/// <summary>
	/// Party number; starts at 1 for the user's own parties.
	/// </summary>
	public int   num;					// 部隊番号
	public string name;					// 自パーティ名
	/// <summary>
	/// The meaning depends on the owner: the home base for player parties, the party's appearance
	/// for others.
	/// </summary>
	public string baseObjid;			// プレイヤーパーティ：本拠地　その他：パーティ容姿
	public float  tx;					// マップ座標
	public float  ty;
	public float  tz;
	public string vehicleDBId;			// パーティ表示に使用する乗り物
	public ePARTY_STRATEGY eStrategy;	// 遠征方針

	/// <summary>
	/// Holds the event for the current frame only.
	/// </summary>
	public ePARTY_EVENT eEvent;			// 遠征イベント（そのフレーム中のイベント）
	public int eFloor;					// 階層情報

	public string objectid;				// 対象アイテムID（イベントIDをよんでも）
	public string progressid;			// 処理中の遠征目的ID
}
