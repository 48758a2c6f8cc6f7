/** エンカウント敵.
 */


/// <summary>
/// entity encounter enemy.
/// </summary>
public partial class entityEncounterEnemy
{
    /* メンバ変数 */
	public string			teamId;			// 管理ID.
	public string	 		groupId;		// 出現リスト.
	public string			area;			// 出現エリア.
	/// <summary>
	/// Rarity exists so that merged weak enemies can still leave a chance of a boss.
	/// </summary>
	public int			 	rare;			// 出現統合レア度：雑魚を合成してボスが発生する可能性を残すため、レア度を導入.
	public int			 	weight;			// 出現重み.
	public string			enemy1;			// エネミー１.
	public string			enemy2;			// エネミー２.
	public string			enemy3;			// エネミー３.
	public string			enemy4;			// エネミー４.
	public int			 	dropProb;		// ドロップ確率.
	public string			dropGroupId;	// ドロップリストID.
}
