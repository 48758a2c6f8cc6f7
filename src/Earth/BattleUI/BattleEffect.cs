/*
 * Static entry points that start battle UI effects for a party. Each one, directly or through
 * another overload, looks up the party's battle window with Window.Get and takes its effectUI.
 * When both exist it starts the matching effect; a missing window or effect UI makes the call do
 * nothing. Overloads that take a world position or Transform first convert it with the window's
 * BattlePosToScreenPos, so the effect appears over the target on the canvas. EffectNObject, in the
 * second namespace, bundles a loaded object, optional child objects and an animation-end target,
 * so the effect UI can check their loading, match animation senders and unload them together.
 */
using System.Collections.Generic;

using UnityEngine;



namespace Earth.BattleUI
{
    public static class Effect
    {

        /// <summary>
        /// Starts the focus effect without a target position, using the shared Get lookup.
        /// </summary>
        public static void Focus( int partyNum )
        {
            euiBattleEffect effectUI;
            if ( Get( partyNum, out effectUI ) )
                effectUI.StartFocusEffect();
        }
        /// <summary>
        /// Expects a non-null transform; only its world position is used, passed to the Vector3
        /// overload.
        /// </summary>
        public static void Focus( int partyNum, Transform trans )
        {
            Focus( partyNum, trans.position );
        }
        public static void Focus( int partyNum, Vector3 worldPos )
        {
            euiBattleWindow window;
            if ( !Window.Get( partyNum, out window ) ) return;

            euiBattleEffect effectUI = window.effectUI;
            if ( effectUI != null )
            {
                // ターゲットの座標を Canvas 向きに
                Vector3 perspSpace = window.BattlePosToScreenPos( worldPos );
                effectUI.StartFocusEffect( perspSpace );
            }
        }

        public static void SpeedClear( int partyNum, int turnCount )
        {
            euiBattleEffect effectUI;
            if ( Get( partyNum, out effectUI ) )
                 effectUI.StartSpeedClearEffect( turnCount );
        }

        public static void SpeedClearTargetTurn( int partyNum, int turnCount )
        {
            euiBattleEffect effectUI;
            if ( Get( partyNum, out effectUI ) )
                 effectUI.StartSpeedClearTargetTurnEffect( turnCount );
        }

        /// <summary>
        /// Forwards the transform's position to the Vector3 overload further down, so the transform
        /// must be non-null.
        /// </summary>
        public static void SkillRushDamage( int partyNum, int damage, Transform trans ) 
        {
            SkillRushDamage( partyNum, damage, trans.position );
        }
        /// <summary>
        /// Starts the skill rush damage effect without a position, unlike the other two overloads.
        /// </summary>
        public static void SkillRushDamage( int partyNum, int damage )
        {
            euiBattleWindow window;
            if ( !Window.Get( partyNum, out window ) ) return;

            euiBattleEffect effectUI = window.effectUI;
            if ( effectUI != null )
            {
                effectUI.StartSkillRushDamageEffect( damage );
            }
        }

        public static void InitiativeAttack( int partyNum )
        {
            euiBattleWindow window;
            if ( !Window.Get( partyNum, out window ) ) return;

            euiBattleEffect effectUI = window.effectUI;
            if ( effectUI != null )
            {
                effectUI.StartInitiativeAttackEffect();
            }
        }

        public static void BackAttack( int partyNum )
        {
            euiBattleWindow window;
            if ( !Window.Get( partyNum, out window ) ) return;

            euiBattleEffect effectUI = window.effectUI;
            if ( effectUI != null )
            {
                effectUI.StartBackAttackEffect();
            }
        }

        public static void SkillRushDamage( int partyNum, int damage, Vector3 worldPos )
        {
            euiBattleWindow window;
            if ( !Window.Get( partyNum, out window ) ) return;

            euiBattleEffect effectUI = window.effectUI;
            if ( effectUI != null )
            {
                // ターゲットの座標を Canvas 向きに
                Vector3 perspSpace = window.BattlePosToScreenPos( worldPos );
                // 乱舞のダメージエフェクトを出す
                effectUI.StartSkillRushDamageEffect( damage, perspSpace );
            }
        }

        /// <summary>
        /// Sets effectUI to null first so the out value is defined on every path, and returns true
        /// only when the window exists and has an effect UI.
        /// </summary>
        static bool Get( int partyNum, out euiBattleEffect effectUI )
        {
            effectUI = null;
            euiBattleWindow window;
            if ( !Window.Get( partyNum, out window ) ) 
                return false;

            effectUI = window.effectUI;
            return effectUI != null;
        }
    }

}


namespace Earth.BattleUI.EffectInternal
{
    using System.Collections.Generic;

    /// <summary>
    /// Groups one loaded nguiObject with its child objects and the GameObject whose animation end
    /// is watched, so they can be tested and released as one unit.
    /// </summary>
    public class EffectNObject
    {
        public nguiObject  nObject;
        public GameObject  animEndTarget;
        /// <summary>
        /// Stays null until the first AddChild; null children are never added.
        /// </summary>
        public List<nguiObject> childNObjectList = null;

        public EffectNObject( nguiObject nObject )
        {
            this.nObject  = nObject; 
        }

        /// <summary>
        /// True when obj is the loaded object's GameObject or the registered animation-end target,
        /// so an animation event's sender can be matched to this entry.
        /// </summary>
        public bool Equals( GameObject obj )
        {
            if ( ( nObject != null ) && ( nObject.gameObject == obj ) ) return true;
            if ( animEndTarget == obj ) return true;
            return false;
        }

        /// <summary>
        /// Releases the main object and every child through the owning effect UI, then drops the
        /// child list so a later AddChild starts a fresh one.
        /// </summary>
        public void Unload( euiBattleEffect scene )
        {
            animEndTarget = null;

            scene.UnloadObject( ref nObject );

            if ( childNObjectList != null )
            {
                for ( int idx = 0; idx < childNObjectList.Count; ++idx )
                {
                    nguiObject obj = childNObjectList[ idx ];
                    scene.UnloadObject( ref obj );
                }

                childNObjectList.Clear();
                childNObjectList = null;
            }
        }

        public void AddChild( nguiObject child )
        {
            if ( child == null ) return;

            if ( childNObjectList == null )
            {
                childNObjectList = new List<nguiObject>();
            }

            childNObjectList.Add( child );
        }

        /// <summary>
        /// A null main object and a missing child list both count as loaded; otherwise every
        /// present object must report isLoaded.
        /// </summary>
        public bool IsLoaded()
        {
            if ( nObject != null )
            {
                if ( nObject.isLoaded == false ) return false;
            }

            if ( childNObjectList != null )
            {
                foreach ( nguiObject obj in childNObjectList )
                {
                    if ( obj.isLoaded == false ) return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Adds a BattleEffectPauseListener to the main object if it is missing and sets its speed
        /// from the EffectPlaySpeed battle variable before the callback is registered, so nObject
        /// must be non-null here. The transform's GameObject becomes animEndTarget, which Equals
        /// then matches.
        /// </summary>
        public void RegisterAnimCallBack( Transform trans, EarthUIAnimator.CallBackAnimEvent callback )
        {
            if ( trans == null ) return;

            var script = NGUITools.AddMissingComponent<BattleEffectPauseListener>( nObject.gameObject );
            script.OnBattleEffectSetSpeed( Battle.LuaEvent.BattleVariables.GetFloat( Battle.LuaEvent.BattleVariables.EffectPlaySpeed ) );

            uiUtil.RegisterAnimCallBack( trans, callback );
            animEndTarget = trans.gameObject;
        }

        /// <summary>
        /// If the path finds no child, trans2 is null and the other overload returns without
        /// registering anything.
        /// </summary>
        public void RegisterAnimCallBack( Transform trans, string path, EarthUIAnimator.CallBackAnimEvent callback )
        {
	        Transform trans2 = trans.FindChild( path );
            RegisterAnimCallBack( trans2, callback );
        }
    }
}
