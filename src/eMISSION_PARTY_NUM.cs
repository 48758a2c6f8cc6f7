/// <summary>
/// ミッションのパーティ番号 (dbMember.GetMember の partynum)
/// </summary>
public enum eMISSION_PARTY_NUM
{
	MY = 1,		// 自分のパーティ
}

/// <summary>
/// ミッションのパーティ内の順番 (entityMember.partyorder)
/// </summary>
public enum eMISSION_PARTY_ORDER
{
	FOURTH = 4,	// 4番目(お手伝いの枠)
}
