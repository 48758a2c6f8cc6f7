/*
 * Tracks one plant slot: its build and growth stage, a queue of items being produced, and a list
 * of finished items waiting to be collected. The SLOT_STATE values are ordered, so several checks
 * compare stages with < or <= rather than testing for equality. Items leave the head of the
 * production queue once their completion time has passed, are appended to the completed list, and
 * are read or taken from the front of that list. The nested productData saves only its recipe id
 * and completion time to the cache.
 */
using UnityEngine;
using System.Collections.Generic;

public class entityPlantUser : entityTemplate {
    /// <summary>
    /// Declaration order is the stage order (0 to 4); the range comparisons below depend on it, so
    /// a new stage must be inserted at its place in the sequence.
    /// </summary>
    public enum SLOT_STATE : int {
        NOT_GROWTH = 0,
        CONFIRMED_GROWTH,
        CONSTRUCTION,
        BUILD_COMP,
        RUN,
    }

    protected string plant_id;
    protected int slot_no;
    protected int open_slot;
    protected SLOT_STATE slot_state;

    protected List<productData> product_list;
    protected List<productData> complete_list;

    public entityPlantUser() : base() { }

    public entityPlantUser( string _id,
                            string _plant_id, int _slot_no, int _open_slot,
                            List<productData> _pro_list, List<productData> _comp_list ,SLOT_STATE _slot_state) : base() {
        // The entity keeps the passed lists themselves, so changes made through it are seen by
        // whoever else holds them.
        this.id = _id;
        this.plant_id = _plant_id;
        this.slot_no = _slot_no;
        this.open_slot = _open_slot;
        this.product_list = _pro_list;
        this.complete_list = _comp_list;
        this.slot_state = _slot_state;
    }

    /*=============================================*/
    public string PlantID {
        get { return plant_id; }
        set { plant_id = value; }
    }

    public int SlotNo {
        get { return slot_no; }
        set { slot_no = value; }
    }
    
    public int OpenSlot {
        get { return open_slot; }
        set { open_slot = value; }
    }

    /*=============================================*/
    public List<productData> ProductList {
        get { return product_list; }
        set { product_list = value; }
    }

    public List<productData> CompleteList {
        get { return complete_list; }
        set { complete_list = value; }
    }

    public bool  ConfirmedGrowth {
        get {
            // True for CONFIRMED_GROWTH and every later stage, including CONSTRUCTION, BUILD_COMP
            // and RUN.
            return SLOT_STATE.CONFIRMED_GROWTH <= SlotState;
        }
    }
    public bool IsRun {
        get {
            return SLOT_STATE.RUN <= SlotState;
        }
    }

    public SLOT_STATE SlotState {
        get { return slot_state; }
        set { slot_state = value; }
    }

    /*=============================================*/
    public bool IsEmpty() {
        return false;
    }

    public bool IsBuild() {
        return true;
    }

    public bool UnderConstruction() {
        return false;
    }

    public bool InStateEmpty() {
        return (SLOT_STATE.CONFIRMED_GROWTH == SlotState);
    }

    public bool InStateConstruction() {
        return (SLOT_STATE.CONSTRUCTION == SlotState);
    }

    public bool IsUnconfirmedCompletion() {
        return (SLOT_STATE.BUILD_COMP == SlotState);
    }

    public bool IsConfirmedBuildComp() {
        // Only RUN lies above BUILD_COMP, so this is true just while running.
        return (SLOT_STATE.BUILD_COMP < SlotState);
    }

    public void SetStateConstruction() {
        SlotState = SLOT_STATE.CONSTRUCTION;
    }

    public void SetStateBuildComp() {
        SlotState = SLOT_STATE.BUILD_COMP;
    }

    public void SetStateRun() {
        SlotState = SLOT_STATE.RUN;
    }

    public bool IsProduct() {
        // ProductList must be non-null here; unlike CompleteList, it is not checked.
        return (ProductList.Count > 0);
    }

    public int GetProductCount() {
        return ProductList.Count;
    }

    public bool IsCompleteCurrentProduct() {
        if (ProductList.Count > 0) {
            return GetProduct(0).IsCompleted();
        }
        return false;
    }

    public bool IsPossibleReserve() {
        // Equivalent to count <= OpenSlot: with OpenSlot 2, a queue of 2 may still take one more,
        // but a queue of 3 may not.
        return (GetProductCount() < OpenSlot+1 );
    }

	/// <summary>
	/// 現在の製作アイテムの入手時間を短縮する
	/// </summary>
	public void CurrentProductShorten() {
		productData p = GetProduct();
		if( p != null ) {
			// 現在の時間を取得.
	        System.DateTime nt = EarthUtil.FromUnixTime(EarthUtil.NowUnixTime());
		    System.DateTime t= nt;
		    // 待ち行列の先頭始発時間をセット
		    bool first= true;
		    foreach ( productData pd in ProductList) {
		        if ( first ) {
		            first= false;
		        }else {
					t+= pd.recipe.time;
				}
				pd.comp_time = t;
			}
		}
	}
	
	/// <summary>
	/// 作成中リストの最終アイテムの入手時間を取得する
	/// </summary>
	public long GetLastProductTime() {
		if( ProductList.Count > 0 ) {
			productData pd= ProductList[ProductList.Count-1];
			if( pd != null ) {
				return EarthUtil.ToUnixTime(pd.comp_time);
			}
		}
		// -1 means there is no queue, or its last entry is null.
		return -1L;
	}

    public void CompleteProduct() {
        // Only the head of the queue is checked, so an item behind an unfinished head stays queued
        // even if its own time has passed.
        if ( IsCompleteCurrentProduct() ) {
            productData pd = GetProduct(0);
            if (pd != null) {
                ProductList.Remove(pd);
                CompleteList.Add(pd);
            }
        }
    }

    public productData GetCompleteData( bool remove= true ) {
        // Takes from the front of the completed list; pass false to look at that item without
        // removing it.
        if (IsCompleted() ) {
            productData pd = GetComplete();
            if( remove ) {
				CompleteList.Remove(pd);
            }
            return pd;
        }
        return null;
    }

    public bool IsCompleted() {
        // Returns false rather than throwing when the list is null, which also keeps
        // GetCompleteData from reaching GetComplete with a null list.
        return ((CompleteList != null) && (0 < CompleteList.Count));
    }

    public productData GetProduct( int idx= 0 ) {
        if (ProductList.Count > idx) {
            return ProductList[idx];
        }
        return null;
    }

    public productData GetComplete( int idx=0 ) {
        if (CompleteList.Count > idx ) {
            return CompleteList[idx];
        }
        return null;
    }

    public productData GetCompleteLast() {
        if (CompleteList.Count>0) {
            return CompleteList[CompleteList.Count - 1];
        }
        return null;
    }

    public int   GetCompletedNum() {
        // Reports 0 when the list is null.
        return CompleteList == null ? 0 : CompleteList.Count;
    }

    public productData GetCompleteFromSeqNo( long seqNo ) {
        int cnt= CompleteList.Count;
        // A linear scan that returns the first item with a matching sequence number, or null if
        // none matches.
        for ( int i= 0; cnt > i; ++i ) {
            if ( CompleteList[i].seqno == seqNo) {
                return CompleteList[i];
            }
        }
        return null;
    }

    /// <summary>
    /// A single queued or completed item. The sequence number, product id, product count and rarity
    /// are held in memory only, because the cache methods do not write them.
    /// </summary>
    public class productData : entityListData {
        public long seqno;
        public entityRecipe recipe;
        public System.DateTime comp_time;

        public int rare;
        public string product_id;
        public int product_num;

        public productData() : base() { }
        public productData( long _seqno,    entityRecipe _recipe,   System.DateTime _comp_time,
                            string _product_id=null, int _product_num=0, int _rare= 0 ): base() {
            this.seqno = _seqno;
            this.recipe = _recipe;
            this.comp_time = _comp_time;
            this.product_id = _product_id;
            this.product_num= _product_num;
            this.rare= _rare;
        }

        protected override void SetListData(CacheReader file) {
            // The read order (recipe id, then time) must match WriteListData. An id the recipe
            // database does not know leaves recipe as whatever Get returns for it.
            string recipeId= file.String();
            recipe = SingletonMonoBehaviour<dbRecipe>.instance.Get(recipeId);
            comp_time = file.DateTime();
        }

        protected override void WriteListData(CacheWriter file) {
            // Needs a non-null recipe.
            file.String(recipe.id);
            file.DateTime(comp_time);
        }

        public bool IsCompleted() {
            if (recipe != null) {
                // Due at or after comp_time; an item with no recipe never counts as done.
                if (comp_time <= EarthUtil.FromUnixTime(EarthUtil.NowUnixTime())) {
                    return true;
                }
            }
            return false;
	    }

	    /// <summary>
	    /// 完成S品IDを取得する. パレット用有り.
	    /// </summary>
	    /// <returns>The product I.</returns>
        public string GetProductID() {
            // An explicit product id takes precedence over the recipe's product.
            if( !string.IsNullOrEmpty(product_id) ) {
                return product_id;
            }
            if (recipe != null) {
                return recipe.ProductId;
            }
            return null;
        }
    }

    public static void ClearList( List<productData> _list ) {
        if ( _list != null ) {
            _list.Clear();
        }
    }
    public static void AddList( List<productData> _list, long _seqno, entityRecipe _recipe, System.DateTime _time ) {
        // Appends an item with no product id, a count of 0 and a rarity of 0.
        _list.Add(new productData(_seqno, _recipe, _time));
    }

    // 生産物のダウンロードが完了したタイミングで、スロットを開放できるモードに切り替える
    public void GrowthConfirmed() {
        // Only moves NOT_GROWTH forward; a slot already past that stage is left as it is.
        if (SlotState == SLOT_STATE.NOT_GROWTH) {
            SlotState = SLOT_STATE.CONFIRMED_GROWTH;
        }
    }

    // 生産物ダウンロード前処理が完了したタイミングでスロットを解放不可能モードに切り替え
    public void ResetGrowthConfirmed() {
        // Only undoes CONFIRMED_GROWTH, so a slot that has begun construction or any later stage
        // is left unchanged.
        if (SlotState == SLOT_STATE.CONFIRMED_GROWTH) {
            SlotState = SLOT_STATE.NOT_GROWTH;
        }
    }
}
