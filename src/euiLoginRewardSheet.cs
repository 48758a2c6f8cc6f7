/*
 * Lays out a login reward set as a grid of reward items in one or two NGUI list tables, drawing
 * from a fixed pool of item layouts that move between a hidden holder and the tables. SceneMain
 * scales the sheet, builds the tables, holder and pool through Initialize, then waits until the
 * pool's items have loaded before setting isInit. Setup should come after that; it places rewards
 * from the pool in order and repositions both tables. SetVisible can reveal items one at a time or
 * slide the sheet horizontally, and IsBusy reports while either is running. FinalizeScene unloads
 * the pool and destroys the created objects.
 */
using System.Collections;
using System.Collections.Generic;
using Earth.Login;
using UnityEngine;

[RequireComponent(typeof (LoginRewardMover))]
public class euiLoginRewardSheet : euiScene
{
    /// <summary>
    /// Pool size; a set with more rewards than this gets only this many items, because Use returns
    /// null once the pool is empty.
    /// </summary>
    private const uint MaxLoginRewardCount = 10;

    public Vector4    clipRange          = new Vector4();     // クリッピング範囲
    public Vector3    positionOffset     = new Vector3();     // 座標オフセット

    private GameObject            hiddenObject;
    private GameObject            tableObject;                // nguiListTable.cs
    private GameObject            tableLowObject;             // nguiListTable.cs
    private nguiListTable         table;                      // 表示用テーブル
    private nguiListTable         tableLow;                   // 表示用テーブル(四つ星五つ星用。二列目以降)
    private RewardItemList        rewardItemList = null;
    private List<euiLoginRewardItem>  workList = null;
    /// <summary>
    /// Pre-incremented in AddLayoutAction, so the first created item gets index 1.
    /// </summary>
    private int                   rewardItemIndex = 0;        // 報酬アイテムにユニークなindexを設定するために使用する
    private LoginRewardMover      mover = null;
    private bool                  useGetLayout;
    /// <summary>
    /// In the get layout, the placed-item count above which an item goes to the lower table.
    /// </summary>
    private int                   tableUpperLimit;
    private int                   rewardItemCount;            // 配置した報酬数: 四つ星五つ星横並びの表示開始位置判定に使用する
    private LoginBonusSettings    settings = null;

    [System.NonSerialized]
    public float overrideScreenScale = 0.0f;
    /// <summary>
    /// Non-null while the delayed reveal coroutine runs; IsBusy reads it and StartDelayDisp uses it
    /// to avoid a second start.
    /// </summary>
    private IEnumerator doDelayDisp_ = null;

    /// <summary>
    /// Picks one of three show/hide behaviours for UpdateVisible; the default struct value has type
    /// 0, which is None.
    /// </summary>
    public struct DispExtention {
	    const int TypeNone               = 0;
	    const int TypeMoveRightInLeftOut = 1;
	    const int TypeDelayDisp          = 2;

	    int                extentionType;
        public System.Action  OnDispExtAction;

        private DispExtention(int type) {
            extentionType = type;
            OnDispExtAction = null;
        }

        public bool IsNone               { get { return extentionType == TypeNone;               } }
        public bool IsMoveRightInLeftOut { get { return extentionType == TypeMoveRightInLeftOut; } }
        public bool IsDelayDisp          { get { return extentionType == TypeDelayDisp;          } }

        public static DispExtention None               { get { return new DispExtention(TypeNone);               } }
        public static DispExtention MoveRightInLeftOut { get { return new DispExtention(TypeMoveRightInLeftOut); } }
        public static DispExtention DelayDisp          { get { return new DispExtention(TypeDelayDisp);          } }
    }

	public  DispExtention dispExtention = new DispExtention();

	public override int loadPriority { get { return 10; } }

	protected override IEnumerator SceneMain() {
        float scale = uiUtil.screenScale;   //< ダイアログをスマホ画面に合わせてスケーリングする
        if (overrideScreenScale > 0.0f) {
            scale = overrideScreenScale;
        }
        m_transform.localScale = Vector3.one * scale;

        Initialize(clipRange, positionOffset); //必ずClipReangeの設定を行う
        // Polled once per frame until the pool reports an error or everything is loaded. isLoaded
        // alone is true before a pool exists, so IsInitialized is what keeps the loop waiting in
        // that case.
        while( true ){
            if( isError ){
                EndScene(); //エラー発生時はシーンを終了してリスタートさせる
                break;
            }
            if( isLoaded && IsInitialized() ){
                break;
            }
            yield return 0;
        }

        isInit = true;
    }

    // 初期設定
    private void Initialize(Vector4 clipRange, Vector3 positionOffset) {
        // Each object is created only when missing, so a repeated call keeps what already exists;
        // the pool is built last because it needs all three parents.
        settings = LoginBonusSettings.Load();

        mover = GetComponent<LoginRewardMover>();
        
        m_transform.localPosition = positionOffset;
        if (table == null) {
            tableObject = nguiMng.instance.CreateGameObject("table", -1);
            uiUtil.SetParent(tableObject, gameObject);
            table = tableObject.AddComponent<nguiListTable>();
            // 実機でnullチェックの対象になることが発生しているので
            // 実機で発生した場合を再現できるまでnullならnull, という状態で動きます
            table.info = createListInfo(clipRange);
        }

        if (tableLow == null) {
            tableLowObject = nguiMng.instance.CreateGameObject("tableLow", -1);
            uiUtil.SetParent(tableLowObject, gameObject);
            tableLow = tableLowObject.AddComponent<nguiListTable>();
            // 実機でnullチェックの対象になることが発生しているので
            // 実機で発生した場合を再現できるまでnullならnull, という状態で動きます
            tableLow.info = createListInfo(clipRange);
        }

		if( hiddenObject == null ){
			hiddenObject = nguiMng.instance.CreateGameObject("hidden", -1);
            uiUtil.SetParent( hiddenObject, gameObject );
            hiddenObject.SetActive(false);
        }
        
		if( rewardItemList == null
                && tableObject != null && tableLowObject != null && hiddenObject != null ){
            rewardItemList = new RewardItemList(MaxLoginRewardCount,
                                                hiddenObject.transform,
                                                tableObject.transform,
                                                tableLowObject.transform,
                                                UseRootSelectAction,
                                                AddLayoutAction);
        }
	}

    // 四つ星以上は五つ星ログボ優先・五つ星と四つ星横並び用ルート選択関数
    private int UseRootSelectAction(int useCount) {
        // Returns 1 to place the item in the lower table and 0 for the upper one. useCount already
        // includes the item being placed. Pivots are set so that a split grid has its upper table
        // growing upward from the bottom and its lower table growing downward from the top.
        if (useGetLayout)  {
            if (rewardItemCount >= 4) {
                if (table != null) {
                    table.info.pivot = UIWidget.Pivot.Bottom;
                }
                if (tableLow != null) {
                    tableLow.info.pivot = UIWidget.Pivot.Top;
                }
            }
            else if (table != null) {
                table.info.pivot = UIWidget.Pivot.Center;
            }
            // Example: four rewards give a limit of 2, so items 1 and 2 go to the upper table and
            // items 3 and 4 go to the lower one. Five rewards give a limit of 3, which splits them
            // 3 and 2.
            return (useCount > tableUpperLimit)? 1: 0;
        } else if (useCount > 5) {
            if (table != null) {
                table.info.pivot = UIWidget.Pivot.Bottom;
            }
            if (tableLow != null) {
                tableLow.info.pivot = UIWidget.Pivot.Top;
            }
            return 1;
        }
        if (table != null) {
            table.info.pivot = UIWidget.Pivot.Center;
        }
        return 0;
    }

	private euiLoginRewardItem AddLayoutAction() {
		// Created under the sheet itself; the pool constructor then moves it under the hidden
		// holder.
		euiLoginRewardItem item = AddLayout<euiLoginRewardItem>( m_transform );
		nguiListItem       ni   = NGUITools.AddMissingComponent<nguiListItem>( item.gameObject );
		// The index gives the sort key the tables use, because sortByIndex is set.
		ni.index  = ++rewardItemIndex;
		ni.bounds = item.bounds;
		return item;
	}

	// ログインボーナスセットを与えて、シートを初期化する
	public void Setup( LoginRewardSet set )
	{
        Setup(set, true, true, false);
    }

	// ログインボーナスセットを与えて、シートを初期化する
	public void Setup( LoginRewardSet set, bool visibleCount, bool useLoginBG, bool useGetLayout )
	{
        // On later calls every item goes back to the pool and is renumbered. That path needs the
        // pool to exist, which Initialize ensures.
        if (workList == null) {
            workList = new List<euiLoginRewardItem>();
        } else {
            // 一度使用中の報酬アイテムの表示設定
            // IsInitializedの判定に影響することがあるので、これより先に実施する
            workList.Clear();
            rewardItemList.UnuseAll();
            rewardItemList.ReIndex();
        }

        int dispIndex = set.rewardList.Count;
        this.useGetLayout = useGetLayout;
        tableUpperLimit = (int) MaxLoginRewardCount;
        rewardItemCount = dispIndex;

        // Only sets of four or five rewards split across two tables in the get layout. Other
        // counts keep the limit at MaxLoginRewardCount, so all their items stay in the upper
        // table.
        if (useGetLayout) {
            if (dispIndex == 4) {
                tableUpperLimit = 2;
            }
            else if (dispIndex == 5) {
                tableUpperLimit = 3;
            }
        }

        // Stops early if the pool runs out, leaving workList shorter than the reward list.
        for( var i = 0; i < dispIndex; ++i ){
			var item = rewardItemList.Use(set.rewardList[i], visibleCount, useLoginBG);
			if (item == null) {
				break;
			}
			workList.Add( item );
		}

        if (table != null) {
            table.Reposition();
        }
        if (tableLow != null) {
            tableLow.Reposition();
        }
    }

    /// <summary>
    /// 押していない(stampファーストの)ログインスタンプを押す
    /// </summary>
    /// <returns>押したの判定を受けたログインスタンプがスタンプされた日付</returns>
    public int AddStamp() {
        // Stamps the first unstamped item in display order and returns its day. Returns 0 when
        // Setup has not run or every item is already stamped.
        if(workList == null) {
            return 0;
        }
        foreach (euiLoginRewardItem item in workList) {
            if (!item.isStamp) {
                item.Stamp();
                return item.day;
            }
        }
        return 0;
    }

    protected override void SetVisible( bool visible ){
		// Acts only on a change, so repeated calls do not restart the slide or the delayed reveal.
		if( m_visible != visible ){
			m_visible = visible;
			UpdateVisible(visible);
		}
	}

	/// <summary>
	/// On hide, None turns items off at once, MoveRightInLeftOut turns them off after the slide
	/// ends, and DelayDisp leaves them as they are.
	/// </summary>
	private void UpdateVisible( bool visible )
	{
        if (workList != null) {
            if (visible) {
                 if (dispExtention.IsDelayDisp) {
                      // Items appear one at a time, settings.DelayDispSeconds apart.
                      StartDelayDisp();
                 } else {
                     foreach (euiLoginRewardItem item in workList) {
                         item.Disp();
                     }
                 }
            } else if (dispExtention.IsNone) {
                 foreach (euiLoginRewardItem item in workList) {
                     item.DispOff();
                 }
            }
        }
        
        if( visible ){
            // テーブルの再配置(クリッピング範囲内に来た項目を表示する)
            if (table != null) {
                table.Reposition();
            }
            if (tableLow != null) {
                tableLow.Reposition();
            }
        }

        // Showing slides from twice the screen width to 0, and hiding slides from 0 to minus that
        // distance, each over settings.ItemMoveSeconds. For example, a 720-wide screen starts the
        // sheet at x = 1440.
        if( mover != null && dispExtention.IsMoveRightInLeftOut ){
            float       moveSeconds 				= settings.ItemMoveSeconds;		// 移動する秒数
            float       outOfScreenSize = uiUtil.screenWidth * 2.0f;	// 画面外移動量

			if (visible)
            {
				// The callback is passed as is and not cleared on show. On hide it runs once and
				// is then cleared.
				mover.StartMoveH(outOfScreenSize, 0.0f, moveSeconds, dispExtention.OnDispExtAction );
			} else {
			    mover.StartMoveH( 0.0f, -outOfScreenSize, moveSeconds, () => {
                    foreach (euiLoginRewardItem item in workList) {
                        item.DispOff();
                    }
                    if (dispExtention.OnDispExtAction != null) {
                        dispExtention.OnDispExtAction();  // DispExtention.MoveRightInLeftOut の時のみの処理
                        dispExtention.OnDispExtAction = null;
                    }
			    });
			}
		}
	}

    public bool IsBusy()
    {
        // True while the sheet is sliding or the delayed reveal has not finished.
        if( mover != null && mover.IsMoving() ){
            return true;
        }
        if (doDelayDisp_ != null) {
            return true;
        }
        return false;
    }

    public bool IsInitialized() {
        // False until Initialize has built the pool; after that the pool decides.
        if( rewardItemList == null ){
            return false;
        }
        return rewardItemList.isInitialized();
    }

	protected override void FinalizeScene() {
        // The pool is disposed first, so items are unloaded before the table and holder objects
        // that parent them are destroyed.
        settings = null;
        if (rewardItemList != null) {
            rewardItemList.Dispose();
            rewardItemList = null;
        }
        if (table != null) {
            table = null;
            Destroy(tableObject);
            tableObject = null;
        }
        if (tableLow != null) {
            tableLow = null;
            Destroy(tableLowObject);
            tableLowObject = null;
        }
        if(hiddenObject != null) {
            Destroy(hiddenObject);
            hiddenObject = null;
        }
        if (mover != null) {
            // The mover is only disabled, not destroyed, because the class requires that
            // component.
            mover.enabled = false;
            mover = null;
        }
    }

	private bool isLoaded {
		get {
			// True when there is no pool yet. SceneMain pairs this with IsInitialized for that
			// reason.
			if( rewardItemList != null && !rewardItemList.isLoaded ){
				return false;
			}
			return true;
		}
	}

	private bool isError {
		get {
			// True only when a pool exists and reports an error.
			if( rewardItemList != null && rewardItemList.isError ){
				return true;
			}

			return false;
		}
	}

	private void ChangeLoadPriority( int pri ){
		// Only unused items are reprioritized.
		if( rewardItemList != null ){
			rewardItemList.ChangeLoadPriority( pri );
		}
	}

    private nguiListInfo createListInfo(Vector4 clipRange) {
        // Each table gets its own instance, so a pivot change in UseRootSelectAction affects just
        // one table. The grid is five columns wide, scrolls vertically and is sorted by item
        // index.
        nguiListInfo info = new nguiListInfo();
        info.clipRange = clipRange;
        info.xNum = 5;
        info.softness = Vector2.zero;
        info.movement = eNguiListMovement.Vertical;
        info.addPos = eNguiListAddPos.BottomRight;
        info.padding = Vector2.zero;
        info.pivot = UIWidget.Pivot.Center;
        info.sortByIndex = true;
        info.fitItem = false;
        info.scrollBar = false;
        return info;
    }

	/// <summary>
	/// A pool that keeps each item in exactly one of two lists. The item's parent follows that
	/// membership: unused items sit under the inactive hidden holder, and used items sit under one
	/// of the two table roots.
	/// </summary>
	private class RewardItemList : System.IDisposable
	{
        public delegate euiLoginRewardItem AddLayoutAction();
        public delegate int UseRootSelectAction(int validCount);

        private List<euiLoginRewardItem> unUsed;
		private List<euiLoginRewardItem> used;
        private Transform unUsedItemRoot;
        private Transform usedItemRoot;
        private Transform usedItemRoot2;
        private UseRootSelectAction checkUseRoot;

		public RewardItemList(uint initialCount, Transform unUsedItemRoot, Transform usedItemRoot, Transform usedItemRoot2,
                              UseRootSelectAction checkUseRootAction, AddLayoutAction addLayoutAction)
        {
            this.unUsedItemRoot = unUsedItemRoot;
            this.usedItemRoot = usedItemRoot;
            this.usedItemRoot2 = usedItemRoot2;
            checkUseRoot = checkUseRootAction;

            unUsed = new List<euiLoginRewardItem>();
            used = new List<euiLoginRewardItem>();

            // Creates every item up front, starts its load and parks it as unused.
            for (uint i = 0; i < initialCount; i++) {
                euiLoginRewardItem item = addLayoutAction();
                item.Load();
                setUnusedRoot(item);
                unUsed.Add(item);
            }
        }

        public bool isInitialized() {
            // Checks only unused items, so items already in use do not hold this back.
            foreach( euiLoginRewardItem item in unUsed){
                if (!item.isLoaded) {
                    return false;
                }
                if (!item.isEnable) {
                    return false;
                }
            }
            return true;
        }

        public bool isLoaded { get {
				foreach( euiLoginRewardItem item in unUsed){
					if( !item.isLoaded ){
						return false;
					}
				}
                return true;
			} }
		public bool isError { get { return false; } }

		public void ChangeLoadPriority(int pri){
			foreach( euiLoginRewardItem item in unUsed){
				item.ChangeLoadPriority( pri );
			}
		}

        public euiLoginRewardItem Use(Earth.Login.LoginReward data, bool visibleCount, bool useLoginBG) {
            // Takes items from the front, so after ReIndex they come out in index order; returns
            // null when the pool is empty.
            if (unUsed.Count == 0) {
                return null;
            }

            euiLoginRewardItem item = unUsed[0];
            unUsed.Remove(item);
            used.Add(item);
            // Runs after the item is added to used, so the root selector counts this item too.
            setUsedRoot(item);   // 使用数次第でどうレイアウトに並べられらるか決める
            item.Initialize(data, visibleCount, useLoginBG);
            return item;
        }

        public void Unuse(euiLoginRewardItem item) {
            // Items that are not in use are ignored, so calling this twice is harmless.
            if (!used.Contains(item)) {
                return;
            }
            
            used.Remove(item);
            unUsed.Add(item);
            setUnusedRoot(item);   // 未使用登録する
            item.DispOff();
        }

        public void UnuseAll() {
            // Returned items go after the ones still unused, keeping the existing order.
            foreach (euiLoginRewardItem item in used) {
                unUsed.Add(item);
                setUnusedRoot(item);   // 未使用登録する
                item.DispOff();
            }
            used.Clear();
        }

        //返却されたアイテムのindexに余りが出ないように番号を振りなおす
        public void ReIndex() {
            // Numbers used items first and unused items after them, consecutively from 1. For
            // example, 3 used and 7 unused items get 1–3 and 4–10.
            uint newIndex = 1;
            foreach (euiLoginRewardItem item in used) {
                item.listIndex = (int)newIndex;
                ++newIndex;
            }
            foreach (euiLoginRewardItem item in unUsed) {
                item.listIndex = (int)newIndex;
                ++newIndex;
            }
        }

        public void Dispose() {
            // Unloads every item in both lists.
            foreach(euiLoginRewardItem item in unUsed) {
                item.Unload();
            }
            unUsed.Clear();
            unUsed = null;
            
            foreach(euiLoginRewardItem item in used) {
                item.Unload();
            }
            used.Clear();
            unUsed = null;
        }

        private void setUnusedRoot(euiLoginRewardItem item) {
            uiUtil.SetParent(item.transform, unUsedItemRoot);
        }

        private void setUsedRoot(euiLoginRewardItem item) {
            // The selector's answer for the current used count picks the table: nonzero means the
            // lower table, zero means the upper.
            Transform newRoot = (checkUseRoot(used.Count) != 0)? usedItemRoot2: usedItemRoot;
            uiUtil.SetParent(item.transform, newRoot);
        }
    }

    private IEnumerator DoDelayDisp()
    {
        // Also waits after the last item, so IsBusy stays true until that final delay ends. For
        // example, seven items at 0.2 s keep it busy for about 1.4 s.
        for (int i = 0; i < workList.Count; i++) {
            workList[i].Disp();
            yield return new WaitForSeconds(settings.DelayDispSeconds);
        }
        // Clearing the handle lets IsBusy report false and allows the next reveal to start.
        doDelayDisp_ = null;
    }

    private void StartDelayDisp() {
        // A reveal already running is left alone instead of being restarted.
        if (doDelayDisp_ != null) {
            return;
        }
        doDelayDisp_ = DoDelayDisp();
        StartCoroutine(doDelayDisp_);
    }
}
