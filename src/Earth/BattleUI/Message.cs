/*
 * Looks up a party's battle message UI through its battle window, and offers two calls on it:
 * ending a staying message and checking whether messages are still being shown.
 */
using UnityEngine;


namespace Earth.BattleUI
{
    public static class Message
    {

        /// <summary>
        /// Returns true only when the window exists and has a message UI; otherwise messageUI is
        /// null. logError is passed on to Window.Get.
        /// </summary>
        public static bool Get( int partyNum, out euiBattleMessage messageUI, bool logError )
        {
            euiBattleWindow win;
            if ( Window.Get( partyNum, out win, logError ) )
            {
                messageUI = win.messageUI;
                if ( messageUI != null ) return true;
            }

            messageUI = null;
            return false;
        }

        // サポートフラグ用
		public static void EndStaying( int partyNum )
        {
			euiBattleMessage message;
            if ( Get( partyNum, out message, logError: true ) )
            {
				message.EndStaying();
			}
		}

        /// <summary>
        /// True only while the message object is active and its update coroutine is running.
        /// </summary>
        public static bool IsWorking( int partyNum )
        {
            euiBattleMessage message;
            if ( Get( partyNum, out message, logError: true ) )
            {
                return message.IsActive() && message.IsUpdateMessage();
            }

            return false;
        }
	}

}
