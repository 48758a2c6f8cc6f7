/*
 * Starts the class-change effect scene from a Property that carries the party slot, class, mode
 * and completion callback. Both public entry points build a Property through its factory methods
 * and pass it to the private Play. Play asks the UI manager for an existing euiClassChangeEffect
 * scene: if one is found, the callback fires at once and no second scene is made. Otherwise it
 * adds a scene, hands it the Property and starts it. IsActive reports whether such a scene
 * currently exists.
 */
using System;
using Earth.Util.Extentions;
using UnityEngine;

namespace Earth.PartyUI
{
    public static class ClassChangeEffect
    {
        public static void Play(int partyOrder, eCLASS classValue, Action OnEffectEnd)
        {
            var p = Property.Normal(partyOrder, classValue, OnEffectEnd);
            Play(p);
        }

        public static void PlayForTutorial(int partyOrder, eCLASS classValue, Action OnEffectEnd)
        {
            var p = Property.Tutorial(partyOrder, classValue, OnEffectEnd);
            Play(p);
        }

        private static void Play(Property property)
        {
            euiClassChangeEffect scene = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiClassChangeEffect>();
            if (scene != null)
            {
                // The callback runs immediately, so a caller waiting on it still continues, while
                // the running scene keeps its own Property and callback.
                if (property.OnEffectEnd != null)
                {
                    property.OnEffectEnd();
                }
                return; //再生中。
            }
            scene = SingletonMonoBehaviour<nguiMng>.instance.AddMissingScene<euiClassChangeEffect>();
            // The Property is assigned before StartScene so the scene's load and init steps see
            // the party order and mode.
            scene.property = property;
            scene.StartScene();
        }


        /// <summary>
        /// クラスチェンジ演出中かどうか
        /// </summary>
        /// <returns></returns>
        public static bool IsActive()
        {
            return SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiClassChangeEffect>() != null;
        }


        /// <summary>
        /// The factories leave the three Transform fields unset; the scene fills them in as it
        /// instantiates each UI object.
        /// </summary>
        public struct Property
        {
            public int partyOrder;
            public eCLASS classValue;
            public euiClassChangeEffect.Mode mode;
            public System.Action OnEffectEnd;
            public Transform talkUIRootTrans;
            public Transform textUIRootTrans;
            public Transform kirakiraUIRootTrans;


            public static Property Normal(int partyOrder, eCLASS classValue, Action OnEffectEnd)
            {
                return new Property() { partyOrder = partyOrder, classValue = classValue, OnEffectEnd = OnEffectEnd, mode = euiClassChangeEffect.Mode.Normal };
            }

            public static Property Tutorial(int partyOrder, eCLASS classValue, Action OnEffectEnd)
            {

                return new Property() { partyOrder = partyOrder, classValue = classValue, OnEffectEnd = OnEffectEnd, mode = euiClassChangeEffect.Mode.Tutorial };
            }
        }
    }
}
