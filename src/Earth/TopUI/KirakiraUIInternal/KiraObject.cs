/*
 * Drives one sparkle icon slot, a UI object placed under a given root, through three states
 * (initial, gained, out) using its "gain", "out" and "idle_out" animations. Gain and Out record
 * the new state even while the object is inactive, so a later DispStart can pick the clip that
 * matches it. Out also moves the given out effect under this icon, raises its render queue and
 * plays it. CheckState replays the last clip when the "Icon" child's active flag does not match
 * it. Dispose destroys the object.
 */
using UnityEngine;
using UnityEngine.Extentions;

namespace Earth.TopUI.KirakiraUIInternal {   
    public class KiraObject : System.IDisposable {

        private const int DepthObject = 10;
        /// <summary>
        /// Added to the render queue the slot was given, so the out effect sorts after that queue.
        /// </summary>
        private const int EffectDepth = 20;

        private const int StateInit = 0;
        private const int StateGain = 1;
        private const int StateOut = 2;

        private Transform instanceTrans;
        /// <summary>
        /// The "Icon" child whose active flag CheckState compares against the last played
        /// animation.
        /// </summary>
        private Transform activeIconTrans;
        private int state = StateInit;

        private Transform outEffect;
        private int renderQueue;

        public KiraObject(
            GameObject origin,
            Transform root,
            Transform outEffect,
            int renderQueue
            ) : this(origin, root, outEffect, renderQueue, true) {
        }

        /// <summary>
        /// With createInstance false, the origin object itself is adopted and reparented, and
        /// Dispose later destroys it.
        /// </summary>
        public KiraObject(
            GameObject origin,
            Transform root,
            Transform outEffect,
            int renderQueue,
            bool createInstance
            ) {
            GameObject o = origin;
            if (createInstance) {
                o = Object.Instantiate(origin) as GameObject;
            }

            this.outEffect = outEffect;
            this.renderQueue = renderQueue;

            instanceTrans = o.transform;
            activeIconTrans = uiUtil.FindTransform(instanceTrans, "Icon");

            uiUtil.SetParent(instanceTrans, root);
            uiUtil.InitAnim(instanceTrans, null, new string[] {
                "gain", "idle", "out", "idle_out",
            });
            // Any animation event from this object goes to OnAnimEvent, which stops the animation.
            uiUtil.RegisterAnimCallBack(instanceTrans, OnAnimEvent);
            uiUtil.SetDepthMin(instanceTrans, DepthObject);

            // Stopped right after setup, so nothing plays until DispStart, Gain or Out is called.
            uiUtil.StopAnim(instanceTrans);
            state = StateInit;
        }

        public void DispStart() {
            string anim = null;
            // State chooses the clip: a gained slot shows "gain", and both the initial and the out
            // state show "idle_out".
            if (IsGain) {
                anim = "gain";
            } else {
                anim = "idle_out";
            }

            if (!string.IsNullOrEmpty(anim)) {
                uiUtil.PlayAnim(instanceTrans, anim);
                uiUtil.StopAnim(instanceTrans);
            }
        }

        public void DispOff() {
            uiUtil.StopAnim(instanceTrans);
            uiUtil.SetActive(instanceTrans, false);
        }

        public void Gain() {
            if (IsGain) {
                return;
            }

            // State is set before the active check, so an inactive slot still remembers it was
            // gained for the next DispStart.
            state = StateGain;

            if (!uiUtil.IsActive(instanceTrans)) {
                return;
            }
            uiUtil.PlayAnim(instanceTrans, "gain");
        }

        public void Out() {
            if (IsOut) {
                return;
            }

            state = StateOut;

            // While inactive, only the state changes; no animation or effect plays.
            if (!uiUtil.IsActive(instanceTrans)) {
                return;
            }

            uiUtil.PlayAnim(instanceTrans, "out");

            // The effect object is reparented rather than copied, so it ends up under whichever
            // slot called Out most recently.
            uiUtil.SetParent(outEffect, instanceTrans);
            EffectUtil.SetRenderQueue(outEffect, renderQueue + EffectDepth);
            EffectUtil.Play(outEffect);
        }

        public void SetPosition(Vector2 position) {
            instanceTrans.localPosition = position;
        }

        /// <summary>
        /// Example: last clip "gain" while Icon is inactive replays "gain"; last clip "out" while
        /// Icon is still active replays "out"; any other case does nothing.
        /// </summary>
        public void CheckState() {
            string anim = null;
            string current = uiUtil.GetLastAnim(instanceTrans);

            bool isActive = activeIconTrans.ActiveSelf();
            if (current == "gain" && !isActive) {
                anim = "gain";
            } else if (current == "out" && isActive) {
                anim = "out";
            }
            
            if (!string.IsNullOrEmpty(anim)) {
                uiUtil.PlayAnim(instanceTrans, anim);
            }
        }

        public bool IsGain {
            get { return state == StateGain; }
        }

        public bool IsOut {
            get { return state == StateOut; }
        }

        public void Dispose() {
            GameObject.Destroy(instanceTrans.gameObject);
            instanceTrans = null;
        }

        /// <summary>
        /// Every event tag is handled the same way; the tag is not checked.
        /// </summary>
        private void OnAnimEvent(GameObject sender, string tag) {
            uiUtil.StopAnim(instanceTrans);
        }
    }
}
