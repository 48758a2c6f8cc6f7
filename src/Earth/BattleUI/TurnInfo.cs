/*
 * Forwards a party's turn counter update to its battle window's turn info UI, and drops requests
 * whose current turn is past the target.
 */
using UnityEngine;


namespace Earth.BattleUI
{
    public static class TurnInfo
    {

        public static void RequestUpdateTurnCount( int partyNum, int now, int target )
        {
            if( now > target ) return;

            euiBattleWindow window;
            if ( Window.Get( partyNum, out window ) )
            {
                window.turnInfoUI.RequestUpdateTurnCount( now, target );
            }
        }

    }

}
