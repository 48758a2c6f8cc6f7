/*
 * Sets a party's large turn counter to the given turn and displays it, and does nothing when the
 * party has no battle window.
 */
using UnityEngine;



namespace Earth.BattleUI
{
    public static class TurnLargeInfo
    {

        public static void RequestUpdateTurnLargeCount( int partyNum, int now )
        {
            euiBattleWindow window;
            if ( Window.Get( partyNum, out window ) )
            {
                window.turnLargeInfoUI.RequestUpdateTurnCount( now );

                window.turnLargeInfoUI.Disp();
            }
        }

    }

}
