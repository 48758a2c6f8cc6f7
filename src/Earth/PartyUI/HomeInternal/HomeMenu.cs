/*
 * Builds and drives the home menu strip on the party top screen: the menu, gift, news, friend and
 * reward buttons, four count badges and a limited-time production bonus notice. The constructor
 * queues the prefab and badge loads; once every part has loaded, OnLoadSucceeded instantiates the
 * menu, wires the tap callbacks passed in, fills the bonus notice and anchors each badge. Showing
 * or hiding the view runs DoChangeActive, which waits for the instantiated root, toggles it and,
 * the first time for each instance, checks news, gifts and friend requests against the home info
 * held by the scene manager. Badge counts arrive through write-only properties, and
 * achievementCount is deferred until the menu root exists.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Earth.PartyUI.View;

namespace Earth.PartyUI.HomeInternal
{
    using Earth.PartyUI.Extentions;
    using Earth.Util;
    using Earth.Util.Extentions;

    // ホームメニューUIです.
    public class HomeMenu : BaseUIView
    {
        /// <summary>
        /// Indexes badgeUIes; Num is the array length and never stands for a real badge.
        /// </summary>
        enum Badge
        {
            News,
            Gift,
            Friend,
            Achievement,
            Num
        }

        readonly string PATH_GiftButton = "Offset/Btn_Gift";		    //プレゼント
        readonly string PATH_NewsButton = "Offset/Btn_News";		    //お知らせ
        readonly string PATH_MenuButton = "Offset/Button_Menu";		    //ホームメニュー
        readonly string PATH_FriendButton = "Offset/Btn_Friend";        //リクエスト通知
        readonly string PATH_RewardButton = "Offset/Btn_Reward";        //報酬ボタン

        // UIが上下移動すると画面内に収まらないので制限を付ける
        readonly float TopStatusUIHeight = 64f;
        /// <summary>
        /// Together with TopStatusUIHeight these place the menu vertically in OnLoadSucceeded; each
        /// is multiplied by screenScale there.
        /// </summary>
        readonly float UIPadding = 50f; 
        readonly float UIMargin = 10f;
        readonly float UIHeight = 100f;

        nguiObject homeMenuUI;
        nguiObject factoryBonusTimeUI;
        Transform homeMenuUIRootTrans;
        Transform homeMenuNewsButtonTrans;
        Transform homeMenuGiftButtonTrans;
        Transform homeMenuFriendButtonTrans;
        /// <summary>
        /// One badge per Badge value, indexed by its int.
        /// </summary>
        euiBadge[] badgeUIes;

        /// <summary>
        /// Holds whether unreceived presents exist, not a number.
        /// </summary>
        bool presentCount_ = false;
        int newsCount_ = 0;
        int friendCount_ = 0;
        int achievementCount_ = 0;
        /// <summary>
        /// Set in OnLoadSucceeded when a bonus period is found; DoChangeActive shows the notice
        /// only while it is true.
        /// </summary>
        bool isBuildupBonusTime = false;
        EarthUIButton.TouchAction onTapMenuAction = null;
        EarthUIButton.TouchAction onTapGiftAction = null;
        EarthUIButton.TouchAction onTapNewsAction = null;
        EarthUIButton.TouchAction onTapFriendAction = null;
        EarthUIButton.TouchAction onTapRewardAction = null;

        CoroutineRunner coroutineRunner;
        /// <summary>
        /// The running DoChangeActive coroutine, or null; it is cleared when that coroutine ends or
        /// is stopped.
        /// </summary>
        IEnumerator doChangeActive_ = null;

        /// <summary>
        /// Each flag makes its server-derived check run once per HomeMenu instance; later
        /// activations only re-show badges from stored values.
        /// </summary>
        bool isCheckedNoticeListInScene = false;
        bool isCheckedPresentInScene = false;
        bool IsCheckedFriendInScene = false;

        public HomeMenu(
              euiPartyTop layout 
            , Transform uiRoot 
            , EarthUIButton.TouchAction onTapMenuAction 
            , EarthUIButton.TouchAction onTapGiftAction 
            , EarthUIButton.TouchAction onTapNewsAction
            , EarthUIButton.TouchAction onTapFriendAction
            , EarthUIButton.TouchAction onTapRewardAction
            )
            : base(layout, uiRoot)
        {
            this.onTapMenuAction = onTapMenuAction;
            this.onTapGiftAction = onTapGiftAction;
            this.onTapNewsAction = onTapNewsAction;
            this.onTapFriendAction = onTapFriendAction;
            this.onTapRewardAction = onTapRewardAction;

            homeMenuUI = layout.LoadObject("Home_Menu_UI");
            factoryBonusTimeUI = layout.LoadObject("Info_Probability");

            // Badges are created and loaded up front, but their placement waits for
            // OnLoadSucceeded.
            badgeUIes = new euiBadge[(int)Badge.Num];
            for (int i = 0; i < (int)Badge.Num; i++)
            {
                badgeUIes[i] = layout.AddLayout<euiBadge>(root);
                badgeUIes[i].Load();
            }

            this.coroutineRunner = new CoroutineRunner();

            this.StartWaitLoading();
        }

        protected override string RootPath { get { return null; } }

        protected override bool InitialActive { get { return false; } }

        //-----------------------------------------------------------------------------------
        // 各種プロパティ
        //-----------------------------------------------------------------------------------
        #region 各種プロパティ

        public int newsCount
        {
            set
            {
                newsCount_ = value;

                // Zero hides the badge; a nonzero count is written to the badge and shown only
                // while the view itself is active.
                if (newsCount_ == 0)
                {
                    SetBadgeActive(Badge.News, false);
                }
                else
                {
                    SetBadgeActive(Badge.News, this.active);
                    SetBadgeCount(Badge.News, newsCount_);
                }
            }
        }

        /// <summary>
        /// プレゼント取得の反映
        /// </summary>
        public bool presentCount
        {
            set
            {
                presentCount_ = value;

                // False swaps the gift button to btn_gift01 and hides the badge; true uses
                // btn_gift02 and shows a "!" badge while the view is active.
                if( !presentCount_ )
                {
                    // プレゼントの獲得の報酬はないので非アクティブ
                    setPresentSprite(0);
                    SetBadgeActive(Badge.Gift, false);
                }
                else
                {
                    // プレゼントの獲得の報酬がある場合、BADGE表示
                    setPresentSprite(1);
                    SetBadgeActive(Badge.Gift, this.active);
                    SetBadgeStr(Badge.Gift, "!");
                }
            }
        }

        /// <summary>
        /// プレゼントのボタンGFX反映
        /// </summary>
        private void setPresentSprite( int count )
        {
            // btn_gift01~btn_gift02
            string spriteName = String.Format("btn_gift{0:00}", count > 0 ? 2 : 1);

            // The format pads to two digits, so count 0 gives btn_gift01 and any positive count
            // gives btn_gift02; when TrySetupSprite fails, StartSetupSprite is used instead.
            if (!TrySetupSprite(homeMenuGiftButtonTrans, spriteName))
            {
                StartSetupSprite(homeMenuGiftButtonTrans, spriteName);
            }
        }

        public int friendCount
        {
            set
            {
                friendCount_ = value;

                // Same rule as newsCount, applied to the friend badge.
                if (friendCount_ == 0)
                {
                    SetBadgeActive(Badge.Friend, false);
                }
                else
                {
                    SetBadgeActive(Badge.Friend, this.active);
                    SetBadgeCount(Badge.Friend, friendCount_);
                }
            }
        }

        public int achievementCount
        {
            // The value is applied by a coroutine, so a count set before the menu is instantiated
            // is held until OnLoadSucceeded has created the root.
            set
            {
                // フレームをまたいでOnLoadSucceededが呼ばれるので
                this.coroutineRunner.DoExec(DoSetAchievementCount(value));
            }
        }

        /// <summary>
        /// achievementCount_ is written only after the root exists, so DoChangeActive reads zero
        /// until then.
        /// </summary>
        IEnumerator DoSetAchievementCount(int value)
        {
            while (this.homeMenuUIRootTrans == null)
            {
                yield return null;
            }

            achievementCount_ = value;
            if (achievementCount_ == 0)
            {
                SetBadgeActive(Badge.Achievement, false);
            }
            else
            {
                SetBadgeActive(Badge.Achievement, this.active);
                SetBadgeCount(Badge.Achievement, achievementCount_);
            }
        }

        void SetBadgeActive(Badge type, bool active)
        {
            euiBadge badgeUI = getBadgeUI(type);
            if (badgeUI == null) { return; }

            if (active)
            {
                badgeUI.Disp();
            }
            else
            {
                badgeUI.DispOff();
            }
        }

        void SetBadgeCount(Badge type, int count)
        {
            euiBadge badgeUI = getBadgeUI(type);
            if (badgeUI == null) { return; }

            badgeUI.count = count;
        }

        void SetBadgeStr(Badge type, string str)
        {
            euiBadge badgeUI = getBadgeUI(type);
            if (badgeUI == null) { return; }

            badgeUI.str = str;
        }

        /// <summary>
        /// Guards Num, which has no badge; every other value indexes straight into badgeUIes.
        /// </summary>
        euiBadge getBadgeUI(Badge type)
        {
            if (type == Badge.Num)
            {
                return null;
            }
            return this.badgeUIes[(int)type];
        }

        #endregion

        //-----------------------------------------------------------------------------------
        // ロードに関する処理
        //-----------------------------------------------------------------------------------
        #region ロードに関する処理

        protected override void OnUpdateLoadPriority(int prio)
        {
			//オブジェクトデータのロード
			if (homeMenuUI != null)
			{
				// The new priority is forwarded to every part that isLoaded checks.
				homeMenuUI.ChangeLoadPriority(prio);
			}
			for (int i = 0; i < (int)Badge.Num; ++i)
			{
				if (badgeUIes[i] != null)
				{
					badgeUIes[i].ChangeLoadPriority(prio);
				}
			}
		}

        protected override void OnLoadSucceeded()
        {
			float scale = uiUtil.screenScale;
			// Screen top minus the status bar, plus padding, minus margin and half the menu
			// height, all scaled; at scale 1 with screenTop 640 this is 640 - 64 + 50 - 10 - 50 =
			// 566, the menu's centre.
			float y = uiUtil.screenTop - TopStatusUIHeight * scale + UIPadding * scale - UIMargin * scale - UIHeight / 2 * scale;

			{
				// ホームメニューUIの複製
				if (homeMenuUI != null && homeMenuUI.gameObject == null)
				{
					// Runs only once: a gameObject already present means the menu was instantiated
					// before. The root is scaled by screenScale to match the scaled y above.
					Transform rootTrans = homeMenuUIRootTrans = homeMenuUI.Instantiate(root).transform;
					rootTrans.localScale = Vector3.one * scale;
					rootTrans.localPosition = new Vector3(0, y, 0);

					// タッチ登録
					GameObject _obj = uiUtil.FindGameObject(rootTrans, PATH_MenuButton);

					if (onTapMenuAction != null)
					{
						euiButton.AddTouchEvent(_obj, onTapMenuAction);
					}

					// The menu, friend and reward buttons appear only once the TUTORIAL flag is
					// on; the gift and news buttons follow their own flags.
					uiUtil.SetActive(_obj, User.FlagIsOn(eFLAGID.TUTORIAL));

					//----

					_obj = uiUtil.FindGameObject(rootTrans, PATH_GiftButton);

					// Kept so the sprite swap and collider toggling can reach the gift button
					// later; the news and friend transforms below are kept for the same reason.
					homeMenuGiftButtonTrans = _obj.transform;

					if (onTapGiftAction != null)
					{
						euiButton.AddTouchEvent(_obj, onTapGiftAction);
					}

					uiUtil.SetActive(_obj, User.FlagIsOn(eFLAGID.HOME_PRESENT));

					//----

					_obj = uiUtil.FindGameObject(rootTrans, PATH_NewsButton);

					homeMenuNewsButtonTrans = _obj.transform;

					if (onTapNewsAction != null)
					{
                        euiButton.AddTouchEvent(rootTrans, PATH_NewsButton, onTapNewsAction);
					}

					uiUtil.SetActive(_obj, User.FlagIsOn(eFLAGID.HOME_NOTIFICATION));

					//----

					_obj = uiUtil.FindGameObject(rootTrans, PATH_FriendButton);

					homeMenuFriendButtonTrans = _obj.transform;

					if (onTapFriendAction != null)
					{
						euiButton.AddTouchEvent(_obj, onTapFriendAction);
					}

					uiUtil.SetActive(_obj, User.FlagIsOn(eFLAGID.TUTORIAL));

					//---

					_obj = uiUtil.FindGameObject(rootTrans, PATH_RewardButton);

					if (onTapRewardAction != null)
					{
						euiButton.AddTouchEvent(_obj, onTapRewardAction);
					}

					uiUtil.SetActive(_obj, User.FlagIsOn(eFLAGID.TUTORIAL));

					//----

					uiUtil.SetActive(rootTrans, false);
				}

				//バフ告知UI
				if (factoryBonusTimeUI != null && factoryBonusTimeUI.gameObject == null)
				{
					// The notice goes under the menu's Offset child so it moves with the menu;
					// without the menu it falls back to the view root.
					Transform parent = root;
					if (homeMenuUIRootTrans != null)
					{
						parent = homeMenuUIRootTrans.FindChild("Offset");
					}

					Transform rootTrans = factoryBonusTimeUI.Instantiate(parent).transform;
					rootTrans.localPosition = new Vector3(180, -84);

					// Kinds are tried H, then S, then W; the first with data inside its period
					// fills the notice and stops the chain. If none has data the notice is hidden
					// and this flag cleared, so DoChangeActive keeps it hidden.
					isBuildupBonusTime = true;

					//バフ告知の有無
					if (SetupFactoryBonusTimeUI(rootTrans, eBUILDUP_KIND.H))
					{
					}
					else if (SetupFactoryBonusTimeUI(rootTrans, eBUILDUP_KIND.S))
					{
					}
					else if (SetupFactoryBonusTimeUI(rootTrans, eBUILDUP_KIND.W))
					{
					}
					else
					{
						//バフ告知情報がないのでUIを非表示
						uiUtil.SetActive(factoryBonusTimeUI, false);
						isBuildupBonusTime = false;
					}
				}
			}

			// Every badge gets the same offset from its anchor and unit scale.
			Vector3[] locBdgIcoPos = new Vector3[]
				{
					new Vector3(32.0f, 28.0f),
					new Vector3(32.0f, 28.0f),
					new Vector3(32.0f, 28.0f),
					new Vector3(32.0f, 28.0f)
				};
			Vector3[] scaleBdgIco = new Vector3[]
				{
					Vector3.one,
					Vector3.one,
					Vector3.one,
					Vector3.one
				};
			// A positive entry raises that badge's depth by that amount; these entries start at
			// zero.
			int[] depBdgIco = new int[(int)Badge.Num];

			// Order follows Badge: News, Gift, Friend, then Achievement, which is anchored to the
			// reward button. Before the menu exists every badge anchors to the view root.
			Transform[] srcAnchor = new Transform[]
			{
				(homeMenuUIRootTrans == null) ? root : homeMenuUIRootTrans.FindChild(PATH_NewsButton),
				(homeMenuUIRootTrans == null) ? root : homeMenuUIRootTrans.FindChild(PATH_GiftButton),
				(homeMenuUIRootTrans == null) ? root : homeMenuUIRootTrans.FindChild(PATH_FriendButton),
				(homeMenuUIRootTrans == null) ? root : homeMenuUIRootTrans.FindChild(PATH_RewardButton),
			};
			for (int i = 0; i < (int)Badge.Num; ++i)
			{
				if (badgeUIes[i] != null)
				{
					badgeUIes[i].Initialize(locBdgIcoPos[i], srcAnchor[i]);
					badgeUIes[i].transform.localScale = scaleBdgIco[i];
					if (depBdgIco[i] > 0)
					{
						uiUtil.AddDepth(badgeUIes[i].transform, depBdgIco[i]);
					}
					// Badges start hidden; the count setters and DoChangeActive decide when they
					// show.
					badgeUIes[i].DispOff();
				}
			}
		}

        /// <summary>
        /// バフUIを設定する
        /// </summary>
        bool SetupFactoryBonusTimeUI(Transform uiRoot, eBUILDUP_KIND kind)
        {
            // Returns false for null or empty results, so the caller moves on to the next kind.
            var data = SingletonMonoBehaviour<dbBuildupMast>.instance.GetWithinThePeriodId(null, kind);
            //見つからない
            if (data == null) { return false; }
            if (data != null && data.Count == 0) { return false; }

            //各バフUIの共通UIを設定
            string upTypeKeyStr = "SYS_BLD_UP_SKILL";
            // H and S share the equipment label key; any other kind, such as W, keeps the skill
            // key.
            if (kind == eBUILDUP_KIND.H || kind == eBUILDUP_KIND.S)
            {
                upTypeKeyStr = "SYS_BLD_UP_EQUIP";
            }
            uiUtil.SetLabelMsg(uiRoot, "Offset/Target Label", upTypeKeyStr);
            uiUtil.SetActive(uiRoot, "Offset/Target Label", true);

            //取得率の設定
            int rate = (int)data[0].dispRate;
            // The int cast truncates the rate, so 12.9 shows as 12; the value is inserted under
            // num before the detail label is set.
            SingletonMonoBehaviour<msgMng>.instance.InsertMsg("num", rate);
            //取得率は既定の位置に作成
            uiUtil.SetLabelMsg(uiRoot, "Offset/Detail Label", "SYS_NUM_BLD_EVENT");

            //終了日時
            DateTime time = EarthUtil.FromUnixTime(data[0].endDt);
            // The end time is shown as month and day only.
            SingletonMonoBehaviour<msgMng>.instance.InsertMsg("mm", time.Month);
            SingletonMonoBehaviour<msgMng>.instance.InsertMsg("dd", time.Day);
            uiUtil.SetLabelMsg(uiRoot, "Offset/Term Label", "SYS_BLD_UP_DATE");
            uiUtil.SetActive(uiRoot, "Offset/Term Label", true);

            return true;
        }

        public override bool isLoaded
        {
            get
            {
                // Loaded only when every created part has loaded; null parts are skipped.
                if (homeMenuUI != null && !homeMenuUI.isLoaded) { return false; }
                if (factoryBonusTimeUI != null && !factoryBonusTimeUI.isLoaded) { return false; }

                for (int i = 0; i < (int)Badge.Num; i++)
                {
                    if (badgeUIes[i] != null && !badgeUIes[i].isLoaded) { return false; }
                }

                return true;
            }
        }

        public override bool isError
        {
            get
            {
                // Any failed part marks the whole view as failed.
                if (homeMenuUI != null && homeMenuUI.isError) { return true; }
                if (factoryBonusTimeUI != null && factoryBonusTimeUI.isError) { return true; }

                for (int i = 0; i < (int)Badge.Num; i++)
                {
                    if (badgeUIes[i] != null && badgeUIes[i].isError) { return true; }
                }

                return false;
            }
        }

        #endregion

        //-----------------------------------------------------------------------------------
        // 表示に関する処理
        //-----------------------------------------------------------------------------------
        #region 表示に関する処理

        protected override void OnChangeActive(bool isActive)
        {
            // Stopping first clears doChangeActive_, so the new state always starts and a quick
            // hide right after a show is not dropped.
            StopChangeActive();
            StartChangeActive(isActive);
        }

        void StartChangeActive(bool isActive)
        {
            // Ignored while a change is running; OnChangeActive stops the old one first.
            if (doChangeActive_ != null) { return; }
            doChangeActive_ = DoChangeActive(isActive);
            CoroutineMng.Start(doChangeActive_);
        }

        void StopChangeActive()
        {
            if (doChangeActive_ == null) { return; }
            CoroutineMng.Stop(doChangeActive_);
            doChangeActive_ = null;
        }

        IEnumerator DoChangeActive(bool isActive)
        {
            // Unity's object truth test waits while the root is null or destroyed, that is, until
            // OnLoadSucceeded has instantiated it.
            while (!this.homeMenuUIRootTrans)
            {
                yield return null;
            }
            uiUtil.SetActive(homeMenuUIRootTrans, isActive);

            // These are started, not waited on, so this coroutine finishes while their checks
            // continue.
            this.coroutineRunner.DoExec(DoUpdateNewsButton(isActive));
            this.coroutineRunner.DoExec(DoUpdatePresentButton(isActive));
            this.coroutineRunner.DoExec(DoUpdateFriendButton(isActive));

            // The achievement badge has no once-per-instance check and always follows the stored
            // count and the active state.
            bool bAchieveBadgeActive = isActive && (achievementCount_ > 0);
            SetBadgeActive(Badge.Achievement, bAchieveBadgeActive);


            // The open or close animation and the bonus notice change only while the layout is
            // displayed; the notice also needs a found bonus and the TUTORIAL flag.
            if (layout.IsDisp())
            {
                string anim = isActive ? "open" : "close";
                uiUtil.PlayAnim(homeMenuUIRootTrans, anim);
                uiUtil.SetActive(
                    factoryBonusTimeUI,
                    isActive && this.isBuildupBonusTime && User.FlagIsOn(eFLAGID.TUTORIAL)
                );
            }

            // Cleared so the next StartChangeActive call is not ignored.
            doChangeActive_ = null;
        }

        IEnumerator DoUpdateNewsButton( bool isActive )
        {
            if (this.isCheckedNoticeListInScene)
            {
                yield break;
            }
            // The flag is set before waiting, so another activation during the wait does not start
            // a second check.
            this.isCheckedNoticeListInScene = true; // お知らせ状態の更新は画面推移により一度だけしか行わないので、ここでフラグを立てる

            // The news button is untappable until the scene manager finishes updating home info.
            uiUtil.SetColliderEnabled(homeMenuNewsButtonTrans, false);
            while (SingletonMonoBehaviour<euiSceneMng>.instance.IsUpdatingUserHomeInfo)
            {
                yield return null;
            }
            uiUtil.SetColliderEnabled(homeMenuNewsButtonTrans, true);
        }

        /// <summary>
        /// Asks the server whether unreceived mail exists and updates the gift badge from the
        /// answer; the returned YieldInstruction lets a caller wait for it.
        /// </summary>
        public YieldInstruction ForceUpdatePresentList()
        {
            return this.coroutineRunner.DoExec(DoCheckForceUpdatePresentBadge());
        }

        IEnumerator DoUpdatePresentButton(bool isActive)
        {
            bool bHasPresent = true;
            if( !this.isCheckedPresentInScene )
            {
                this.isCheckedPresentInScene = true;    // プレゼント取得の更新は画面推移により一度だけしか行わないので、ここでフラグを立てる

                yield return this.coroutineRunner.DoExec(DoCheckRewards());
            }
            else
            {   // プレゼントBadge表示
                // bHasPresent is always true here, so the badge shows when the view is active and
                // presents exist.
                bool bGiftBadgeActive = isActive && (presentCount_ == bHasPresent );     // 新規で届いたプレゼントが存在する場合にBadgeを出す
                SetBadgeActive(Badge.Gift, bGiftBadgeActive);
            }
        }

        /// <summary>
        /// Homeシーン到達時の報酬チェック
        /// </summary>
        IEnumerator DoCheckRewards()
        {
            // The gift button stays untappable until the check ends. If no euiPartyTop scene
            // exists the loop is skipped and the button is re-enabled at once.
            uiUtil.SetColliderEnabled(homeMenuGiftButtonTrans, false);
            euiPartyTop home = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiPartyTop>();

            while (home != null)
            {
                // Waits until the home is ready, the login bonus has finished and no interrupt is
                // pending, then waits on the present check before leaving the loop.
                if (home.IsDispReady && home.CheckEndLoginBonus && !home.IsIntteraptTiming() )
                {
                    yield return this.coroutineRunner.DoExec(DoCheckPresentList());
                    break;
                }
                yield return null;
            }
            uiUtil.SetColliderEnabled(homeMenuGiftButtonTrans, true);
        }

        /// <summary>
        /// プレゼント取得状態の更新と反映
        /// </summary>
        IEnumerator DoCheckPresentList()
        {
            while ( SingletonMonoBehaviour<euiSceneMng>.instance.IsUpdatingUserHomeInfo)
            {
                yield return null;
            }

            // Without home info the gift state is left as it was.
            if (SingletonMonoBehaviour<euiSceneMng>.instance.homeInfo != null)
            {
                presentCount = SingletonMonoBehaviour<euiSceneMng>.instance.homeInfo.hasPresents;
            }
        }

        IEnumerator DoCheckForceUpdatePresentBadge()
        {
            CommData data = SingletonMonoBehaviour<SessionMng>.instance.MailboxExistsNotReceived(null);
            // Polled each frame; a failed request leaves both the badge and home info unchanged.
            while (data.IsConnecting())
            {
                yield return null;
            }

            if (!data.IsSuccess())
            {
                yield break;
            }

            bool ret = SessionUtil.JsonToMailboxExistsNotReceived(data);

            // The result goes into home info, so later checks see it, and into presentCount;
            // without home info neither is changed.
            if (SingletonMonoBehaviour<euiSceneMng>.instance.homeInfo != null)
            {
                SingletonMonoBehaviour<euiSceneMng>.instance.homeInfo.hasPresents = ret;
                presentCount = ret;
            }
        }

        IEnumerator DoUpdateFriendButton(bool isActive)
        {
            if( !IsCheckedFriendInScene )
            {
                // As with news, the flag is set before the wait so the check is not started twice.
                IsCheckedFriendInScene = true;           // フレンド申請状態の更新は画面推移により一度だけしか行わないので、ここでフラグを立てる

                uiUtil.SetColliderEnabled(homeMenuFriendButtonTrans, false);
            
                euiPartyTop home = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiPartyTop>();
                while (home != null)
                {
                    if (home.IsDispReady && home.CheckEndLoginBonus && !home.IsIntteraptTiming())
                    {
                        // homeInfoを更新したので
                        while (SingletonMonoBehaviour<euiSceneMng>.instance.IsUpdatingUserHomeInfo)
                        {
                            yield return null;
                        }
                        if (SingletonMonoBehaviour<euiSceneMng>.instance.homeInfo != null)
                        {
                            // The pending friend list is handed to the home scene and its size
                            // becomes the badge count.
                            home.friendPendingDataList = SingletonMonoBehaviour<euiSceneMng>.instance.homeInfo.friends;
                            
                            friendCount = 
                                SingletonMonoBehaviour<euiSceneMng>.instance.homeInfo.friends.Count;
                        }
                        break;
                    }
                    yield return null;
                }
                uiUtil.SetColliderEnabled(homeMenuFriendButtonTrans, true);

            }
            else 
            {   // フレンド申請BADGE表示
                // Later activations reuse the stored count instead of checking again.
                bool bFriendBadgeActive = isActive && (friendCount_ > 0);
                SetBadgeActive(Badge.Friend, bFriendBadgeActive);
            }

        }
		#endregion
        
        //-----------------------------------------------------------------------------------
        // 後処理
        //-----------------------------------------------------------------------------------
        #region 後処理
        
        protected override void OnDispose()
        {
            // Coroutines are stopped before the objects they use are unloaded.
            StopChangeActive();
            this.coroutineRunner.DoFinalize();

            if (homeMenuUI != null)
            {
                layout.UnloadObject(ref homeMenuUI);
            }

            if (factoryBonusTimeUI != null)
            {
                layout.UnloadObject(ref factoryBonusTimeUI);
            }

            for (int i = 0; i < (int)Badge.Num; i++)
            {
                badgeUIes[i].Unload();
            }
            badgeUIes = null;
            

        }
        #endregion
    }
}
