/*
 * Steps a party order forward or back, wrapping between 1 and PARTY_PLAYER_MEMBER_MAX. For
 * example, GetNextOrder on the maximum returns 1, and GetPrevOrder on 1 returns the maximum.
 */
namespace Earth.PartyUI.Extentions
{
    public static class PartyMemberOrderExtentions
    {
        public static int GetNextOrder(this int nowOrder)
        {
            nowOrder++;
            if (nowOrder > GAMEDEFINE.PARTY_PLAYER_MEMBER_MAX)
            {
                return 1;
            }
            return nowOrder;
        }

        public static int GetPrevOrder(this int nowOrder)
        {
            nowOrder--;
            if (nowOrder < 1)
            {
                return GAMEDEFINE.PARTY_PLAYER_MEMBER_MAX;
            }
            return nowOrder;
        }
    }
}
