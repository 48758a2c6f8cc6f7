/*
 * Static entry point that forwards requests for the top-level status UI to the euiTopStatus scene
 * held by the nguiMng singleton. Disp and DispOff show and remove the scene through the manager.
 * Every other call looks the scene up again and does nothing, or returns zero or false, when that
 * lookup gives null, so callers may use them whether or not the scene is up. Effects are bracketed
 * by StartEffect and EndEffect around PlayAnim and PlayCount, and IsPlayCount lets callers poll
 * until the counters finish. canOpenGemShop is the one value kept on the euiSceneMng singleton
 * rather than on the scene.
 */
using UnityEngine;

namespace Earth.TopUI
{
    /// <summary>
    /// トップレベル共通ステータス
    /// </summary>
    public static class Status
    {
        /// <summary>
        /// 表示
        /// </summary>
        public static void Disp()
        {
            SingletonMonoBehaviour<nguiMng>.instance.DispScene<euiTopStatus>();
        }

        /// <summary>
        /// 終了
        /// </summary>
        public static void DispOff()
        {
            SingletonMonoBehaviour<nguiMng>.instance.DispOffScene<euiTopStatus>();
        }

        /// <summary>
        /// 左側表示
        /// </summary>
        public static void DispLeft()
        {
            // Each accessor below fetches the scene fresh on every call instead of caching it, and
            // skips the forwarded call when null comes back.
            euiTopStatus instance = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiTopStatus>();
            if (instance != null)
            {
                instance.SetVisibleL(true);
            }
        }

        /// <summary>
        /// 左側非表示
        /// </summary>
        public static void DispOffLeft()
        {
            euiTopStatus instance = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiTopStatus>();
            if (instance != null)
            {
                instance.SetVisibleL(false);
            }
        }

        /// <summary>
        /// 右側表示
        /// </summary>
        public static void DispRight()
        {
            euiTopStatus instance = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiTopStatus>();
            if (instance != null)
            {
                instance.SetVisibleR(true);
            }
        }

        /// <summary>
        /// 右側非表示
        /// </summary>
        public static void DispOffRight()
        {
            euiTopStatus instance = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiTopStatus>();
            if (instance != null)
            {
                instance.SetVisibleR(false);
            }
        }

        /// <summary>
        /// ゴールドアイコン位置
        /// </summary>
        public static Vector2 GetGoldIconPos()
        {
            euiTopStatus instance = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiTopStatus>();
            if (instance != null)
            {
                return instance.GetGoldIconPos();
            }
            // Vector2.zero is returned when there is no scene, which callers cannot tell apart
            // from a real position at the origin.
            return Vector2.zero;
        }

        /// <summary>
        /// ジェムアイコン位置
        /// </summary>
        public static Vector2 GetGemIconPos()
        {
            euiTopStatus instance = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiTopStatus>();
            if (instance != null)
            {
                return instance.GetGemIconPos();
            }
            // Same fallback as the gold icon: zero when the scene lookup yields null.
            return Vector2.zero;
        }

        /// <summary>
        /// ランクアイコン位置
        /// </summary>
        public static Vector2 GetRankIconPos()
        {
            euiTopStatus instance = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiTopStatus>();
            if (instance != null)
            {
                return instance.GetRankIconPos();
            }
            // Same fallback again, so all three icon-position getters agree when the scene is
            // missing.
            return Vector2.zero;
        }

        /// <summary>
        /// 演出開始
        /// </summary>
        public static void StartEffect(euiScatterEffect.eTYPE type)
        {
            euiTopStatus instance = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiTopStatus>();
            if (instance != null)
            {
                // true switches the given effect type into effect mode; EndEffect passes false for
                // the same type to leave it.
                instance.SetEffectMode(type, true);
            }
        }

        /// <summary>
        /// 演出再生
        /// </summary>
        public static void PlayAnim(euiScatterEffect.eTYPE type)
        {
            euiTopStatus instance = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiTopStatus>();
            if (instance != null)
            {
                instance.PlayAnim(type);
            }
        }

        /// <summary>
        /// 演出終了
        /// </summary>
        public static void EndEffect(euiScatterEffect.eTYPE type)
        {
            euiTopStatus instance = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiTopStatus>();
            if (instance != null)
            {
                instance.SetEffectMode(type, false);
            }
        }

        /// <summary>
        /// カウンタアニメ再生
        /// </summary>
        public static void PlayCount(euiScatterEffect.eTYPE type, int num)
        {
            euiTopStatus instance = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiTopStatus>();
            if (instance != null)
            {
                // num is forwarded unchanged; this wrapper neither clamps it nor checks its sign.
                instance.PlayCount(type, num);
            }
        }

        /// <summary>
        /// カウンタアニメ終了チェック
        /// </summary>
        public static bool IsPlayCount(euiScatterEffect.eTYPE type)
        {
            euiTopStatus instance = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiTopStatus>();
            if (instance != null)
            {
                return instance.IsPlayCount(type);
            }
            return false;
        }

        /// <summary>
        /// カウンタアニメ終了チェック
        /// </summary>
        public static bool IsPlayCount()
        {
            euiTopStatus instance = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiTopStatus>();
            if (instance != null)
            {
                // True if any of the GEM, GOLD or RANK counters is still running. The || chain
                // stops at the first true, and only these three types are checked.
                return instance.IsPlayCount(euiScatterEffect.eTYPE.GEM) ||
                       instance.IsPlayCount(euiScatterEffect.eTYPE.GOLD) ||
                       instance.IsPlayCount(euiScatterEffect.eTYPE.RANK);
            }
            return false;
        }

        /// <summary>
        /// ジェム購入ボタン更新
        /// </summary>
        public static void UpdateBuyGemButton()
        {
            euiTopStatus instance = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiTopStatus>();
            if (instance != null)
            {
                instance.UpdateBuyGemButton();
            }
        }

        /// <summary>
        /// ジェムショップOK状態
        /// </summary>
        public static bool canOpenGemShop
        {
            // Backed by euiSceneMng, not euiTopStatus, so this can be read and set even when the
            // status scene does not exist.
            get { return SingletonMonoBehaviour<euiSceneMng>.instance.canOpenGemShop; }
            set { SingletonMonoBehaviour<euiSceneMng>.instance.canOpenGemShop = value; }
        }

        /// <summary>
        /// 毎フレーム更新
        /// </summary>
        public static void Update()
        {
            euiTopStatus instance = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiTopStatus>();
            if (instance != null)
            {
                // Unlike UpdateBuyGemButton, which refreshes only the gem button, the per-frame
                // update refreshes both the gem button and the rank button.
                instance.UpdateBuyGemButton();
                instance.UpdateRankButton();
            }
        }
    }

} // Earth.TopUI
