/// <summary>
/// メンバーの滞在位置 (dbMember.GetMember の partynum)
/// </summary>
public static class eMemberLoc
{
	public const int NPC = 0;		// パーティ外(マルチでは自分の残りのキャラがお手伝いに回る)
	public const int PARTY = 1;		// パーティ
}
