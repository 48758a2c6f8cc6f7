/*
 * Pushes HP and experience values into gauge widgets, and computes the fill fraction and segment
 * index for gauges split into several segments. The experience coroutine replays a gain level by
 * level: it fills the gauge to the end of each level passed, waits for the animation, then runs
 * the level-up hooks and a jingle before the next pass. ExpAnimActions bundles the optional
 * callbacks, and each is called only when set. GetPercent and GetCount share one calculation and
 * differ only in which result they return.
 */
using System.Collections;
using UnityEngine;


public static class euiGaugeUtil {
	public static void SetValueHP(euiGauge gaugeUI, entityMember member, bool anim = false, int gaugeCount = 1) {
		if (gaugeUI != null && member != null) {

            gaugeUI.SetValue(member.hp, anim, member.GetHpMax(), gaugeCount);
		}
	}

	public static void StartAnimHP(euiGauge gaugeUI) {
		if (gaugeUI != null) {
			gaugeUI.StartAnimation();
		}
	}

    public static void SetValueExp(euiGauge gaugeUI, entityMember member, bool anim = false) {
        if (gaugeUI != null && member != null) {
            entityClassMast classMast = SingletonMonoBehaviour<dbClassMast>.instance.Get(member.classid);
            // A missing class entry counts as not capped.
            var lvCap = classMast != null ? member.GetLevel() >= classMast.levelCap : false;

            var exp = member.GetExp();
            var expMax = member.GetExpMax();

            // At the level cap the gauge shows full as 1 of 1, whatever exp remains.
            if (lvCap) {
                exp = 1;
                expMax = 1;
            }
            gaugeUI.SetValue(exp, anim, expMax);
        }
    }


    public static IEnumerator StartAnimExp(euiGauge gaugeUI, int prev, entityMember member, System.Action onEnd) {
        return StartAnimExp(gaugeUI, prev, member, new euiGaugeUtil.ExpAnimActions(onEnd));
    }
    /// <summary>
    /// prev is a cumulative exp point, and each loop pass covers one level. The loop stops when
    /// prev reaches the member's point, when the level lookup fails, or when gaugeUI or member is
    /// null. onEnd runs after any of these as long as actions is non-null.
    /// </summary>
    public static IEnumerator StartAnimExp(euiGauge gaugeUI, int prev, entityMember member, euiGaugeUtil.ExpAnimActions actions) {
        if (actions != null) actions.onStartGaugeAnim();

        while (gaugeUI != null && member != null && actions != null) {
            if (prev == member.GetExpPoint()) {
                SetValueExp(gaugeUI, member, false);
                actions.onGaugeAnimEnd();
                break;
            }

            var prevLevel = SingletonMonoBehaviour<dbLevel>.instance.GetLevel(member.classid, prev);
            if (prevLevel == null) break;

            // This turns cumulative points into progress within the level: with point 100, next
            // 250 and prev 130, the gauge starts at 30 of 150.
            int prevNow = prev - prevLevel.point;
            int prevMax = prevLevel.next - prevLevel.point;


            gaugeUI.SetValue(prevNow, false, prevMax);

            // If the member is still in this level, the gauge animates to the current exp and prev
            // becomes the current point, so the next pass ends. Otherwise the bar fills completely
            // and prev moves to the next level's first point.
            if (member.mLevel == prevLevel) {
                gaugeUI.SetValue(member.GetExp(), true, member.GetExpMax());
                prev = member.GetExpPoint();
            } else {
                gaugeUI.SetValue(prevMax, true, prevMax);
                prev = prevLevel.next;
            }

            gaugeUI.StartAnimation();

            // This polls once per frame until the gauge reports that its animation is over.
            while (gaugeUI != null) {
                if (!gaugeUI.IsAnimation()) break;
                yield return null;
            }

            actions.onGaugeAnimEnd();

            if (member.mLevel != prevLevel) {
                if (actions.syncLevelup != null) yield return actions.syncLevelup();

                SingletonMonoBehaviour<SoundMng>.instance.PlayJingle("jingleLEVELUP");

                // Waits until the sound manager reports a jingle, giving up after about three
                // seconds of frame time.
                var timeOut = 3.0f;
                while (!SingletonMonoBehaviour<SoundMng>.instance.IsJingle()) {
                    if (timeOut <= 0) break;
                    timeOut -= Time.deltaTime;
                    yield return 0;
                }

                // prevLevel.next - 1 is passed as now, and the level-up is always counted as 1.
                if (actions.onLevelup != null) yield return actions.onLevelup(prevLevel.next - 1, 1);
            }
        }

        if (actions != null) actions.onEnd();
        yield break;
    }


    public delegate YieldInstruction OnLevelupAction(int now, int plus);
    public delegate YieldInstruction SyncLevelupAction();

    /// <summary>
    /// Holds the callbacks for StartAnimExp; the wrapper methods let the coroutine call them
    /// without null checks.
    /// </summary>
    public class ExpAnimActions {
        private System.Action onEnd_ = null;
        private System.Action onStartGaugeAnim_ = null;
        private System.Action onGaugeAnimEnd_ = null;
        public OnLevelupAction onLevelup = null;
        public SyncLevelupAction syncLevelup = null;

        public ExpAnimActions(System.Action onEnd) {
            onEnd_ = onEnd;
        }
        public ExpAnimActions(System.Action onEnd, 
                              System.Action onStartGaugeAnim,
                              OnLevelupAction onLevelup, 
                              SyncLevelupAction syncLevelup, 
                              System.Action onGaugeAnimEnd
                              ) {
            onEnd_  = onEnd;
            this.onLevelup =onLevelup;
            this.syncLevelup =syncLevelup;
            onStartGaugeAnim_ = onStartGaugeAnim;
            onGaugeAnimEnd_ = onGaugeAnimEnd;
        }

        public void onEnd() {
            if (onEnd_ != null) {
                onEnd_();
            }
        }
        public void onStartGaugeAnim() {
            if (onStartGaugeAnim_ != null) onStartGaugeAnim_();
        }
        public void onGaugeAnimEnd() {
            if (onGaugeAnimEnd_ != null) onGaugeAnimEnd_();
        }


    }



    public static float GetPercent(int valueMax, int valueNow, int countMax=1) {
        float percent = 0;
        int count = 1;
        CaluculatePercentCount(ref percent, ref count, valueMax, valueNow, countMax);
        return percent;
    }


    public static int GetCount(int valueMax, int valueNow, int countMax=1) {
        float percent = 0;
        int count = 1;
        CaluculatePercentCount(ref percent, ref count, valueMax, valueNow, countMax);
        return count;
    }


    /// <summary>
    /// Splits valueMax into countMax equal segments. With max 300, count 3 and now 250, the size is
    /// 100, count is 3 and percent is 0.5. An exact boundary such as 200 yields count 2 with
    /// percent 1 rather than count 3 at 0.
    /// </summary>
    private static void CaluculatePercentCount(ref float nowPercent, ref int nowCount, int valueMax, int valueNow, int countMax=1) {
        if (valueMax > 0 && countMax > 0) {
            int countInc = 0;
            countInc = valueMax / countMax;
            if (valueNow > countInc) {
                nowCount = valueNow / countInc + 1;
            } else {
                nowCount = 1;
            }
            nowPercent = (float)valueNow % (float)countInc / countInc;
            if (nowPercent == 0 && valueNow >= 0) {
                nowPercent = 1;
                nowCount -= 1;
            }
            // At or above the maximum, the last segment shows full.
            if (valueNow >= valueMax) {
                nowPercent = 1;
                nowCount = countMax;
                valueNow = valueMax;
            }
            if (nowCount > countMax) nowCount = countMax;
            // Zero or negative values show an empty first segment.
            if (valueNow <= 0) {
                nowPercent = 0;
                nowCount = 1;
                valueNow = 0;
            }
            if (nowCount < 1) nowCount = 1;

        } else {
            // A non-positive maximum or segment count gives an empty first segment.
            nowCount = 1;
            nowPercent = 0;
        }
    }
}
