/*
 * Plays the charge bonus effect with a percentage on a party's front battle window, adding a new
 * effect layout under that window on each successful lookup.
 */
using UnityEngine;



namespace Earth.BattleUI.WindowEffect
{
    public static class SkillChargeBonus
    {

        public static void Play( int partyNum, int percent )
        {
            euiBattleWindowFront window;
            if ( Window.Front( partyNum, out window ) )
            {
                euiBattleChargeBonusEffect effect = window.AddLayout<euiBattleChargeBonusEffect>( window.trans );
                effect.Play( percent );
            }
        }
    }

}
