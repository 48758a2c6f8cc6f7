/*
 * Provides helpers for the result screens. ScatterItem describes an item scattering out from a
 * world position, and its properties are set only through the nested Builder: a constructor sets
 * the origin, then info, gold, gem or item sets the id, count and effect type, and Build returns
 * the result. ResultUI loads a prefab asynchronously through its scene. The load callback
 * instantiates the prefab, resolves the root and animation transforms and sets isInit, so Open,
 * Close and the path lookups depend on that callback having run. AnimTagSet names the open and
 * close animation states.
 */
using System;
using UnityEngine;
using UnityEngine.Extentions;

using Earth.Primitive;

namespace Earth.BattleUI {
    namespace ResultInternal {
        public sealed class ScatterItem {
            public class Builder {
                /// <summary>
                /// The builder writes straight into one instance, and Build returns that same
                /// object, so builder calls made after Build still change the item already handed
                /// out.
                /// </summary>
                private ScatterItem result;

                public Builder(Vector3 fromPos) {
                    this.result = new ScatterItem();
                    this.result.from = fromPos;
                }
                public Builder(Transform from) : this(from.position) {}
                /// <summary>
                /// The chained constructor first sets the origin from the transform's world
                /// position, then applies the info and, in the next overload, the panel.
                /// </summary>
                public Builder(Transform from, infoItem2 info) : this(from.position) {
                    this.info(info);
                }
                public Builder(Transform from, infoItem2 info, GameObject panelObjct) : this(from.position) {
                    this.info(info);
                    this.panelObjct(panelObjct);
                }

                /// <summary>
                /// Stores the record and copies its item id and reward count through item(), so a
                /// later item, gold or gem call overrides the id and count but keeps this info.
                /// </summary>
                public ScatterItem.Builder info(infoItem2 info) {
                    this.result.info = info;
                    this.item(info.itemId, info.rewardNum);
                    return this;
                }
                public ScatterItem.Builder panelObjct(GameObject panelObjct) {
                    this.result.panelObjct = panelObjct;
                    return this;
                }

                public ScatterItem.Builder gold(int num) {
                    this.item("ITMG0001", currencySetLimit("ITMG0001", num));
                    return this;
                }
                public ScatterItem.Builder gem(int num) {
                    this.item("ITMG0002", currencySetLimit("ITMG0002", num));
                    return this;
                }
                
                /// <summary>
                /// When the user's stock plus addNum would pass the item's max, the result becomes
                /// max minus stock: with stock 950, max 1000 and addNum 100, val is 1050 and the
                /// return is -(1050-1000-100) = 50. With stock 1200 and addNum 10 it returns -200.
                /// With no user item or no master data, addNum comes back unchanged.
                /// </summary>
                private int currencySetLimit(string id, int addNum) {
                    infoItem item = SingletonMonoBehaviour<dbUser>.instance.GetItem(id);
                    if (item != null) {
                        if (item.mItem != null) {
                            var val = item.num + addNum;
                            var valMax = item.mItem.max;
                            if (val > valMax) {
                                addNum = -(val - valMax - addNum);
                            }
                        }
                    }
                    return addNum;
                }

                public ScatterItem.Builder item(string id, int num) {
                    // A null or empty id is replaced by "ITMG0000". The effect type is then
                    // derived from whichever id gets stored.
                    if (string.IsNullOrEmpty(id)) { id = "ITMG0000"; }
                    this.result.itemId = id;
                    this.result.itemNum = num;
                    this.result.itemType = euiScatterEffect.GetItemType(id);
                    return this;
                }

                /// <summary>
                /// SetActive later passes this target and the flag to the action. Without an
                /// action, SetActive does nothing.
                /// </summary>
                public ScatterItem.Builder activeChangeAction(Transform target, System.Action<Transform, bool> activeChangeAction) {
                    this.result.activeChangeTarget = target;
                    this.result.activeChangeAction = activeChangeAction;
                    return this;
                }

                public ScatterItem Build() { return this.result; }
            }

            /// <summary>
            /// The private constructor means instances come only from Builder.
            /// </summary>
            ScatterItem() {}

            public Vector3 from { get; private set; }
            public string itemId { get; private set; }
            public int itemNum { get; private set; }
            public euiScatterEffect.eTYPE itemType { get; private set; }
            public GameObject panelObjct { get; private set; }

            private infoItem2 info;

            private Transform activeChangeTarget;
            private System.Action<Transform, bool> activeChangeAction;
            public void SetActive(bool active) {
                if(activeChangeAction != null) {
                    activeChangeAction(activeChangeTarget, active);
                }
            }

            public bool IsGold { get {return this.itemId == "ITMG0001";} }
            public bool IsGem { get {return this.itemId == "ITMG0002";} }
            
            /// <summary>
            /// Items built without info report not unique, and each read returns a newly
            /// constructed commUniqueItem.
            /// </summary>
            public bool IsUnique { get { return info != null ? info.isUnique : false; } }
            public commUniqueItem UniqueItem { get { return info != null ? info.uniqueItem : new commUniqueItem(); } }
            
            /// <summary>
            /// Items made only through gold(), gem() or item(), with no info, are never valid.
            /// </summary>
            public bool IsValid() {
                if(info == null) { return false; }
                if(info.mItem == null) { return false; }
                return true;
            }              
            
            /// <summary>
            /// Static forms of IsGold and IsGem that can be passed as method groups.
            /// </summary>
            public static bool HasGold(ScatterItem item) { return item.IsGold; }
            public static bool HasGem(ScatterItem item) { return item.IsGem; }

        }

        public sealed class ResultUI : IDisposable {
            /// <summary>
            /// The transforms are null until the prefab arrives and the callback attached below
            /// runs. Until then isInit stays false.
            /// </summary>
            public ResultUI(euiScene scene, string prefabName,
                string rootPath = null, string animPath = null, AnimTagSet animTagSet = null,
                EarthUIAnimator.CallBackAnimEvent onAnimAction = null) {

                this.scene = scene;
                this.animTags = animTagSet;
                // A null tag set falls back to a new "open"/"close" pair.
                if(this.animTags == null) { this.animTags = AnimTagSet.Identity; }

                this.uiObject = scene.LoadObject(prefabName);
                this.uiObject.callback += (loadedUI) => {
                    // The instance is parented under the scene's transform, and both root and anim
                    // transforms start as the instance root.
                    var trans = this.animTrans = loadedUI.Instantiate(scene.transform).transform;
                    var t = trans;
                    this.rootTrans = t;

                    // rootPath and animPath pick children of the instance. A path that does not
                    // resolve falls back to the instance root instead of leaving null.
                    if (string.IsNullOrEmpty(rootPath) == false) {
                        this.rootTrans = trans.FindChild(rootPath);
                        if (this.rootTrans == null) { this.rootTrans = trans; }
                    }
                    if (string.IsNullOrEmpty(animPath) == false) {
                        this.animTrans = trans.FindChild(animPath);
                        if (this.animTrans == null) { this.animTrans = trans; }
                    }

                    // Animations start from "idle_out" and the root is deactivated. While
                    // animTrans lies inside the root, Open and Close return false until the root
                    // is activated again, for example through SetActive.
                    uiUtil.InitAnim(this.animTrans, null, "idle_out", animTags.open, animTags.close);
                    uiUtil.RegisterAnimCallBack(this.animTrans, onAnimAction);
                    uiUtil.SetActive(this.rootTrans, false);

                    this.isInit = true;
                };

            }
            euiScene scene;
            nguiObject uiObject;
            
            public Transform rootTrans { get; private set; }
            Transform animTrans;
            AnimTagSet animTags;
            
            public bool isInit { get; private set; }

            /// <summary>
            /// Starts the open animation only when animTrans is active in the hierarchy and open
            /// was not the last animation played. It returns whether it started, so repeated calls
            /// do not restart it.
            /// </summary>
            public bool Open() {
                if(animTrans.ActiveInHierarchy() && 
                    uiUtil.GetLastAnim(animTrans) != animTags.open) {

                    uiUtil.PlayAnim(animTrans, animTags.open);
                    return true;
                }
                return false;
            }
            /// <summary>
            /// Mirrors Open for the close tag.
            /// </summary>
            public bool Close() {
                if(animTrans.ActiveInHierarchy() &&
                    uiUtil.GetLastAnim(animTrans) != animTags.close) {

                    uiUtil.PlayAnim(animTrans, animTags.close);
                    return true;
                }
                return false;
            }
            
            /// <summary>
            /// After Dispose nulls uiObject, the UI counts as loaded and not in error.
            /// </summary>
            public bool isLoaded { get { return this.uiObject == null || this.uiObject.isLoaded; } }
            public bool isError { get { return this.uiObject != null && this.uiObject.isError; } }

            /// <summary>
            /// Unloads through the owning scene and clears rootTrans, so the path-based helpers
            /// afterwards work from a null root.
            /// </summary>
            public void Dispose() {
                scene.UnloadObject(ref uiObject);
                this.uiObject = null;
                rootTrans = null;
            }

            public Transform FindTransform(string path = null) { return uiUtil.FindTransform(this.rootTrans, path); }

            /// <summary>
            /// Adds the action to the transform at path and to an "_extend" child, creating that
            /// child when it is absent. A missing path does nothing.
            /// </summary>
            public void AddButtonEvent(EarthUIButton.TouchAction action, string path) {
                var trans = uiUtil.FindTransform(this.rootTrans, path);
                if(trans == null) { return; }

                euiButton.AddTouchEvent(trans, action);

                // An existing "_extend" child only receives the action, so repeated calls do not
                // add further children.
                if(trans.FindChild("_extend") != null) {
                    euiButton.AddTouchEvent(trans, "_extend", action);
                    return;
                }

                var newObj = new GameObject("_extend");
                uiUtil.SetParent(newObj.transform, trans);
                newObj.SetTransformIdentity();
                // Cancels the parent's scale using only its x component for all three axes: a
                // parent at 0.5 gives the child a scale of 2.
                newObj.transform.localScale = Vector3.one / trans.localScale.x;
                uiUtil.SetDepthMin(newObj, -10);

                // The gray button area is half the screen width by a twelfth of its height,
                // divided by screenScale. At 1280x720 with screenScale 2 this traces to Point(320,
                // 30).
                euiButton.Add(newObj.transform,
                    euiButton.eType.Gray, true, new Point((int)(Screen.width / 2 / uiUtil.screenScale), (int)(Screen.height / 12 / uiUtil.screenScale)));

                euiButton.AddTouchEvent(newObj, action);
            }
            public void SetActive(bool active, string path = null) { uiUtil.SetActive(this.rootTrans, path, active); }

            #region label
            public void SetLabelMsg(string msg, string path) { uiUtil.SetLabelMsg(this.rootTrans, path, msg); }
            public void SetLabelText(string text, string path) { uiUtil.SetLabelText(this.rootTrans, path, text); }
            public void SetLabelNum(int num, string path) { uiUtil.SetLabelNum(this.rootTrans, path, num); }
            #endregion

        }

        /// <summary>
        /// The parameterless constructor leaves both tags null, which IsValid rejects. Identity
        /// builds a new instance on each read, so changing one copy does not affect others.
        /// </summary>
        public class AnimTagSet {
            public AnimTagSet() {
                this.open = null;
                this.close = null;
            }
            public AnimTagSet(string open_, string close_) {
                this.open = open_;
                this.close = close_;
            }
            public bool IsValid() { return string.IsNullOrEmpty(this.open) == false && string.IsNullOrEmpty(this.close) == false; }

            public string open;
            public string close;

            public static AnimTagSet Identity {
                get {
                    return new AnimTagSet {
                        open = "open",
                        close = "close",
                    };
                }
            }
        }
    }
}
