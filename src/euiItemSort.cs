/*
 * Shows a popup for filtering and sorting a list, driven by a shared infoSort object: SceneMain
 * loads the window, button and frame prefabs plus the needed sprites, waits until all are loaded,
 * then builds the buttons once in Init and GetObjectParts. Showing and hiding go through
 * SetVisible, which starts the WaitVisible coroutine; that coroutine waits until the UI is built
 * and infoSort is set, then calls Open or Close. Open redraws every section from infoSort and
 * records the starting values in the m_old fields. The touch handlers write each change straight
 * into infoSort. Close passes infoSort and an IsChange flag to the callback, saves, and clears the
 * per-show settings, so SetuUpDispBefore, category, m_sortScene and SetuUpDispDetailBtn must be
 * set again before the next show.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 絞り込みUI
/// </summary>
public class euiItemSort : euiScene
{
    /// <summary>
    /// Parts of one rarity or rank filter button. mark is the sprite on the button root. spr1 is
    /// the icon taken from Btn_Show and moved under spr2, the Btn_Hide sprite that receives
    /// touches.
    /// </summary>
    private class RareBtn
    {
        public GameObject obj;
        public EarthUISprite mark;
        public EarthUILabel name;
        public EarthUISprite spr1;
        public EarthUISprite spr2;
        public EarthUILabel label1;
        public EarthUILabel label2;
        public GameObject frame;
    }
    /// <summary>
    /// One copy of the Sort_Priority_Button prefab. spr carries the ItemSortBTN data and the touch
    /// event, and label shows a message key.
    /// </summary>
    private class SortBtn
    {
        public GameObject obj;
        public EarthUISprite spr;
        public EarthUILabel label;
    }
    /// <summary>
    /// The priority checkbox: obj is shown or hidden per scene, btn receives touches, and spr is
    /// the check mark, enabled while the sort priority flag is on.
    /// </summary>
    private class CheckBox
    {
        public GameObject obj;
        public GameObject btn;
        public EarthUILabel label;
        public EarthUISprite spr;
    }
	/// <summary>
	/// ボタンの色
	/// </summary>
	protected static readonly Color32[] ColorBtn = new Color32[]
	{
		new Color32(112,100,76,255),
		new Color32(255,255,255,255)
	};
	/// <summary>
	/// Tint applied to both sprites of a filter button whose filter is off. ColorBtn[1] is the
	/// label colour of a selected button and ColorBtn[0] that of an unselected one.
	/// </summary>
	private Color32 ColorBtnDark = new Color32(60,60,60,255);
	
	/// <summary>
	/// Called from Close with the edited infoSort and whether any setting differs from what was
	/// shown at open.
	/// </summary>
	public delegate void cbClose(infoSort infoSort, bool isChenge);
    private cbClose m_cbClose = null;
	
	/// <summary>
	/// Set by SetuUpDispBefore. WaitVisible will not open the window while this is null, and Close
	/// resets it to null.
	/// </summary>
	private infoSort m_infoSort = null;
	/// <summary>
	/// 戻るボタンタイプ
	/// </summary>
    private bool m_isDetailBtn = false;
	
	/// <summary>
	/// Starting values recorded while the window is laid out and compared by IsChange on close.
	/// m_oldDetail is written only when the detail section is shown, and m_oldCheck only when the
	/// checkbox is shown.
	/// </summary>
	private bool m_oldDetail = false;
	private List<bool> m_oldRank = new List<bool>();
	/// <summary>
	/// Replaced only if a sort button matches the current rule in InitDispSortType; otherwise it
	/// keeps its earlier value.
	/// </summary>
	private eLISTSORT m_oldSort = (eLISTSORT)1;
	private bool m_oldCheck = false;
    /// <summary>
    /// Chooses in SetDispCheckBox whether the checkbox appears and which text it shows; reset to
    /// NONE on Close.
    /// </summary>
    public eSORTSCENE m_sortScene = eSORTSCENE.NONE;
    /// <summary>
    /// Picks the extra sprites to load, rank or rarity icons, the list of sort types and the window
    /// size.
    /// </summary>
    public enum CATEGORY
    {
        tool,
        skill,
        weapon,
        protector
    }
    /// <summary>
    /// Reset to tool on every Close, so a caller must set it again before each show.
    /// </summary>
    public CATEGORY category = CATEGORY.tool;
    /// <summary>
    /// Must be called before the window can open, because WaitVisible waits for a non-null
    /// infoSort. Close calls it with nulls to clear both fields.
    /// </summary>
    public void SetuUpDispBefore(infoSort infoSort, cbClose cb)
    {
        m_infoSort = infoSort;
        m_cbClose = cb;
    }
    /// <summary>
    /// ソートボタンの表示（戻るボタンタイプ）
    /// </summary>
    public void SetuUpDispDetailBtn()
    {
        // Shows the skill-detail section and moves the other sections down; cleared again on
        // Close.
        m_isDetailBtn = true;
    }
	
	/// <summary>
	/// Prefab handles for the window, the sort button and the selection frame, released in Unload.
	/// </summary>
	private nguiObject m_win = null;
	private EarthUIAnimator m_winAnim = null;
	private EarthUILabel m_winLabelTitle = null;
	private Transform m_winOffset1 = null;
	private EarthUILabel m_winLabel1 = null;
	private Transform m_winOffset2 = null;
	private EarthUILabel m_winLabel2 = null;
	private Transform m_winOffset3 = null;
	private EarthUILabel m_winLabel3 = null;
	private GameObject m_btnOK = null;
    private nguiObject m_btn = null;
    private nguiObject m_frame = null;
    /// <summary>
    /// Selection highlights, moved under whichever detail or sort button is currently chosen.
    /// </summary>
    private GameObject frameDetail = null;
    private GameObject frameSort = null;
    private CheckBox m_check = null;
	
	private List<RareBtn> m_btnRare = new List<RareBtn>();
	private List<SortBtn> m_btnDetail = new List<SortBtn>();
	private List<SortBtn> m_btnSort = new List<SortBtn>();
    /// <summary>
    /// First sort button made from the prefab; every later sort button is cloned from it.
    /// </summary>
    private GameObject OriginalSortBtnObj = null;
    
	/// <summary>
	/// Names of every sprite this scene loaded, used to wait for loading and to release them in
	/// Unload.
	/// </summary>
	private List<string> m_spriteList = new List<string>();
	/// <summary>
	/// 解放する情報たち
	/// </summary>
    protected override void FinalizeScene()
    {
        // Releases everything and destroys this GameObject, so the scene object cannot be reused
        // afterwards.
        Unload();
	}
    public void Unload()
    {
        // The three prefabs are released first, then the sprites, and finally this GameObject is
        // destroyed.
        UnloadObject(ref m_win);
        UnloadObject(ref m_btn);
        UnloadObject(ref m_frame);
        UnloadSprites(ref m_spriteList);
		GameObject.Destroy(gameObject);
	}
    /// <summary>
    /// 下準備
    /// </summary>
    private void Load()
	{
		// Each prefab is loaded only when no handle exists yet, so repeated calls do not load it
		// twice. All loads use priority 10.
		if (m_win == null)
		{
			m_win = LoadObject("Sort_UI", 10);
		}
		if (m_btn == null)
		{
            m_btn = LoadObject("Sort_Priority_Button", 10);
		}
		if (m_frame == null)
		{
            m_frame = LoadObject("Sort_Btn_Selected", 10);
		}
		LoadSpr("wood_button_normal_red", 10);
		LoadSpr("yk_sort_button2", 10);
		LoadSpr("itemicon_star00", 10);
        if (category == CATEGORY.skill)
        {
            // Loads yk_skill_rank_text_0 through _4, the names GetSpriteNameRank returns for ranks
            // 1 to 5.
            for (int i = 0; i <= 4; i++)
            {
                string skillName = "yk_skill_rank_text_" + i;
                LoadSpr(skillName, 10);
            }
        }
		// Loads itemicon_star01 to 05, the rarity icons GetSpriteName(int) returns for rarities 1
		// to 5. star00 is loaded separately above.
		for(int i = 1; i <= 5;i++)
		{
			string name = "itemicon_star0" + i;
			LoadSpr(name, 10);
		}
	}
	private void LoadSpr(string spr, int pri)
	{
		// With no list, nothing is loaded or recorded, and SceneMain then has no sprites to wait
		// for.
		if (m_spriteList == null)
		{
			return;
		}
		// Duplicate names are skipped, so each sprite is loaded once and listed once for the
		// single release in Unload.
		if (!m_spriteList.Contains(spr))
		{
			LoadSprite(spr, pri);
			m_spriteList.Add(spr);
		}
	}
	/// <summary>
	/// Changes priority only for the three prefabs; sprites already requested keep their priority.
	/// </summary>
	public void ChangeLoadPriority(int pri)
	{
		if (m_win != null)
		{
			euiLayoutBase.ChangeLoadPriority(m_win, pri);
		}
		if (m_btn != null)
		{
			euiLayoutBase.ChangeLoadPriority(m_btn, pri);
		}
		if (m_frame != null)
		{
			euiLayoutBase.ChangeLoadPriority(m_frame, pri);
		}
	}

    /// <summary>
    /// シーン処理
    /// </summary>
    protected override IEnumerator SceneMain()
    {
		// Keeps the touch handlers and WaitVisible idle until the buttons exist.
		isInit = false;
		m_transform.localScale = Vector3.one * euiLayoutBase.screenScale;
		Load();
        if (m_win != null)
        {
            // Polls once per frame with no timeout, so a prefab that never loads keeps the scene
            // waiting.
            while (!m_win.isLoaded)
            {
                yield return new WaitForEndOfFrame();
            }
        }
		if (m_btn != null)
		{
			while (!m_btn.isLoaded)
			{
				yield return new WaitForEndOfFrame();
			}
		}
		if (m_frame != null)
		{
			while (!m_frame.isLoaded)
			{
				yield return new WaitForEndOfFrame();
			}
		}
		if (m_spriteList != null)
		{
			// Waits for each listed sprite in turn. Sprites added to the list later are not
			// covered by this wait.
			foreach (var spr in m_spriteList)
			{
				while (!IsLoadedSprite(spr))
				{
					yield return new WaitForEndOfFrame();
				}
			}
		}
		// Runs only after every asset is loaded, because it instantiates the window and assigns
		// sprites.
		Init();
		isInit = true;
        yield break;
    }
	
	private void Init()
	{
		// The window is placed under this scene and raised 120 units. GetObjectParts must run
		// before the frames below, since it creates m_btnDetail.
		m_win.Instantiate(m_transform);
		m_win.gameObject.transform.localPosition = new Vector3(0,120);
		GetObjectParts();
		uiUtil.InitAnim(m_winAnim.transform, new string[]{"idle_out", "open", "close"});
		uiUtil.RegisterAnimCallBack(m_winAnim.transform, OnEndWinAnim);
		euiButton.AddTouchEvent(m_btnOK, EarthUIButton.Trigger.OnClick, TouchOK);
		euiButton.SetBackButton(m_btnOK);
        euiButton.AddTouchEvent(m_check.btn, EarthUIButton.Trigger.OnClick, TouchCheckBox);

        // The detail highlight starts under the first detail button and is resized to fit it.
        frameDetail = (GameObject)m_frame.Instantiate(m_btnDetail[0].spr.transform);
        uiUtil.SetActive(frameDetail, true);
        var f1 = euiLayoutBase.FindComponent<EarthUISprite>(frameDetail.transform, "Offset/Frame");
        f1.transform.localScale = Vector3.one;
        f1.SetDimensions(286, 126);

        // The sort highlight is cloned from the detail highlight, then sized 288 by 126 and
        // shifted 3 units left. InitDispSortType later moves it onto the selected sort button.
        frameSort = Object.Instantiate(frameDetail) as GameObject;
        uiUtil.SetParent(frameSort.transform, m_win.transform);
        var f2 = euiLayoutBase.FindComponent<EarthUISprite>(frameSort.transform, "Offset/Frame");
        f2.transform.localScale = Vector3.one;
        f2.transform.localPosition = new Vector3(-3, 0);
        f2.SetDimensions(288, 126);

        // The window stays hidden after setup until Open.
        uiUtil.SetActive(m_win.gameObject, false);
    }
    /// <summary>
    /// オブジェクトパーツ分解
    /// </summary>
    private void GetObjectParts()
    {
        // Finds the named parts under the window root. Section 1 holds the skill-detail buttons,
        // section 2 the rarity or rank filters, and section 3 the sort types.
        var objCanvas = m_win.transform;
        m_winAnim = euiLayoutBase.FindComponent<EarthUIAnimator>(objCanvas, "Sort_UI_Offset");
        m_winLabelTitle = euiLayoutBase.FindComponent<EarthUILabel>(objCanvas, "Sort_UI_Offset/Sort_UI_Obj/Img_Title/Label");
        m_winOffset1 = objCanvas.Find("Sort_UI_Offset/Sort_UI_Obj/Sort_Skill_Offset");
        m_winLabel1 = euiLayoutBase.FindComponent<EarthUILabel>(m_winOffset1, "Sort_Rank_Title");
        //表示： スキルの詳細表示
        euiLayoutBase.SetLabelMsg(m_winLabel1, "SYS_SORT_WIN_1");
        m_winOffset2 = objCanvas.Find("Sort_UI_Offset/Sort_UI_Obj/Sort_Rank_Offset");
        m_winLabel2 = euiLayoutBase.FindComponent<EarthUILabel>(m_winOffset2, "Sort_Rank_Title");
        m_winOffset3 = objCanvas.Find("Sort_UI_Offset/Sort_UI_Obj/Sort_Priority_Offset");
        m_winLabel3 = euiLayoutBase.FindComponent<EarthUILabel>(m_winOffset3, "Sort_Rank_Title");
        m_btnOK = euiLayoutBase.FindGameObject(objCanvas, "Sort_UI_Offset/Sort_UI_Obj/Btn_Ok");
		{//スキル詳しい場合
            // The template's title name and its show/hide buttons are removed from section 1 and
            // replaced by the two detail buttons made below.
            EarthUILabel name = euiLayoutBase.FindComponent<EarthUILabel>(m_winOffset1, "Sort_Rank_Title/Rank_Name");
            if (name != null)
            {
                Destroy(name.gameObject);
            }

            // The first AddSortBtn call turns the prefab into OriginalSortBtnObj under section 3;
            // it is then moved into section 1. useForSort is false, so neither detail button is
            // added to m_btnSort.
            SortBtn b1 = AddSortBtn(TouchDetailBtn1, false);
            uiUtil.SetParent(b1.obj.transform, m_winOffset1);
            euiLayoutBase.SetLabelMsg(b1.label, "SYS_SORT_WIN_2");
            b1.obj.transform.localPosition = new Vector3(-90, 0);
            // Index 0 turns skill detail display on and index 1 turns it off; InitDispDetail and
            // the touch handlers rely on this order.
            m_btnDetail.Add(b1);

            SortBtn b2 = AddSortBtn(TouchDetailBtn2, false);
            uiUtil.SetParent(b2.obj.transform, m_winOffset1);
            euiLayoutBase.SetLabelMsg(b2.label, "SYS_SORT_WIN_3");
            b2.obj.transform.localPosition = new Vector3(90, 0);
            m_btnDetail.Add(b2);

            GameObject btn_Show = euiLayoutBase.FindGameObject(m_winOffset1, "Sort_Rank_Title/Btn_Show");
            if (btn_Show != null)
            {
                Destroy(btn_Show);
            }
            GameObject btn_Hide = euiLayoutBase.FindGameObject(m_winOffset1, "Sort_Rank_Title/Btn_Hide");
            if (btn_Hide != null)
            {
                Destroy(btn_Hide);
            }
		}

        // Builds buttons Rank1 to Rank5. Their index in m_btnRare matches the filter offset from
        // RARE_0.
        int RarityMax = 5;
		for(int i=1; i<=RarityMax; i++)
		{
			AddRankBtn(i,RarityMax);
		}
		//チェックボックス
		m_check = new CheckBox();
        // Checkbox parts are looked up under the animator, and the label is widened and shifted so
        // it sits beside the box.
        m_check.obj = euiLayoutBase.FindGameObject(m_winAnim.transform, "Sort_UI_Obj/Check01");
		m_check.btn = euiLayoutBase.FindGameObject(m_winAnim.transform, "Sort_UI_Obj/Check01/check_box");
        m_check.spr = euiLayoutBase.FindComponent<EarthUISprite>(m_winAnim.transform, "Sort_UI_Obj/Check01/check_box/Mshop_check");
        m_check.label = euiLayoutBase.FindComponent<EarthUILabel>(m_winAnim.transform, "Sort_UI_Obj/Check01/Label");
		m_check.label.SetDimensions(340,24);
		m_check.label.transform.localPosition = new Vector3(-140,16);
		m_check.btn.transform.localPosition = new Vector3(-180,8);
	}
    /// <summary>
    /// ボタンの複製後、設定
    /// </summary>
    private void AddRankBtn(int nowNum, int AllNum)
    {
        //nowNumは現在製作しているボタン
        //AllNumは作成するボタンの数
        //左から何個目か
		var rareBtn = new RareBtn();
        // Uses a RankN child already present in the window when there is one.
        rareBtn.obj = euiLayoutBase.FindGameObject(m_winOffset2, "Rank" + nowNum);
        Transform btn_show = null;
        if (rareBtn.obj != null)
        {
            // In a button from the window, Btn_Show is still a direct child of the root.
            btn_show = rareBtn.obj.transform;
        }
        if (rareBtn.obj == null && m_btnRare.Count > 0)
        {
            // Clones the first button, which this method has already rebuilt so that Btn_Show sits
            // under Btn_Hide; the search for it therefore starts from Btn_Hide.
            rareBtn.obj = (GameObject)Instantiate(m_btnRare[0].obj);
            rareBtn.obj.name = "Rank" + nowNum;
            uiUtil.SetParent(rareBtn.obj.transform, m_winOffset2);
            btn_show = rareBtn.obj.transform.Find("Btn_Hide");
        }
        else if (rareBtn.obj == null)
        {
            // With no existing object and no template the button is skipped, leaving m_btnRare
            // shorter than five.
            return;
        }
        rareBtn.mark = euiLayoutBase.FindComponent<EarthUISprite>(rareBtn.obj.transform, null);
        // Lays the buttons out right to left 85 units apart: nowNum 1 gives x 170, 3 gives 0, and
        // 5 gives -170, all at y -65 and half scale.
        rareBtn.obj.transform.localPosition = new Vector3(170 - 85 * (nowNum - 1), -65);
        rareBtn.obj.transform.localScale = Vector3.one * 0.5f;
        rareBtn.mark.SetDimensions(128, 168);
        // The root sprite is resized but kept disabled; InitDisCommon_RareRank and TouchRankBtn2
        // still set its sprite name.
        rareBtn.mark.enabled = false;

		rareBtn.name = euiLayoutBase.FindComponent<EarthUILabel>(rareBtn.obj.transform, "Rank_Name");
        rareBtn.spr1 = euiLayoutBase.FindComponent<EarthUISprite>(btn_show, "Btn_Show");
		rareBtn.label1 = euiLayoutBase.FindComponent<EarthUILabel>(btn_show, "Btn_Show/Btn_Name");
        
        rareBtn.spr1.gameObject.transform.localPosition = new Vector3(-2, 0);
        rareBtn.spr1.gameObject.transform.localScale = Vector3.one * 2;
        rareBtn.spr1.SetDimensions(64, 64);
        // The icon's collider is shrunk to zero, so touches land on the Btn_Hide collider, which
        // is sized 126 below.
        euiLayoutBase.FindComponent<BoxCollider>(rareBtn.spr1.transform, null).size = Vector3.one * 0;
        uiUtil.SetDepthMin(rareBtn.spr1.transform, 6);

        rareBtn.spr2 = euiLayoutBase.FindComponent<EarthUISprite>(rareBtn.obj.transform, "Btn_Hide");
        rareBtn.label2 = euiLayoutBase.FindComponent<EarthUILabel>(rareBtn.obj.transform, "Btn_Hide/Btn_Name");

        // Moving the icon under spr2 makes it follow that button's position while both are tinted
        // together.
        uiUtil.SetParent(rareBtn.spr1.transform, rareBtn.spr2.transform);
        rareBtn.spr2.gameObject.transform.localPosition = Vector3.zero;
        rareBtn.spr2.gameObject.transform.localScale = Vector3.one * 1;
        rareBtn.spr2.SetDimensions(136, 168);
        euiLayoutBase.FindComponent<BoxCollider>(rareBtn.spr2.transform, null).size = Vector3.one * 126;
        // A cloned button already carries an ItemSortBTN and reuses it. num is the zero-based
        // index into m_btnRare, and on is overwritten when the window is shown.
        var itemSort = rareBtn.spr2.gameObject.GetComponent<ItemSortBTN>();
        if (itemSort == null)
        {
            itemSort = rareBtn.spr2.gameObject.AddComponent<ItemSortBTN>();
        }
        itemSort.num = nowNum - 1;
        itemSort.on = true;
        // Each touch toggles this filter through TouchRankBtn2.
        euiButton.AddTouchEvent(rareBtn.spr2.gameObject, TouchRankBtn2);
		if (rareBtn.label1 != null)
		{
            //メッセージ：表示
            uiUtil.SetLabelMsg(rareBtn.label1, "SYS_MENU_SET_0403");
            rareBtn.label1.transform.localScale = Vector3.one;
            rareBtn.label1.transform.localPosition = new Vector3(8, -9);
			rareBtn.label1.color = new Color(220/255f, 200/255f, 200/255f);
			rareBtn.label1.effectStyle = UILabel.Effect.Outline;
			rareBtn.label1.applyGradient = true;
			rareBtn.label1.gradientBottom = new Color(130/255f, 80/255f, 80/255f);
		}
        if (rareBtn.name != null)
        {
            // The rank name and the Btn_Hide caption are destroyed, so name and label2 keep
            // references to destroyed objects.
            Destroy(rareBtn.name.gameObject);
        }
        if (rareBtn.label2 != null)
        {
            Destroy(rareBtn.label2.gameObject);
        }
		m_btnRare.Add(rareBtn);
    }
		
	private SortBtn AddSortBtn(EarthUIButton.TouchAction action, bool useForSort)
	{
		// The first call instantiates the prefab under section 3 and keeps it as the template;
		// later calls clone that template and move the clone into section 3.
		var sortBtn = new SortBtn();
        if (OriginalSortBtnObj == null)
        {
            OriginalSortBtnObj = m_btn.Instantiate(m_winOffset3);
            sortBtn.obj = OriginalSortBtnObj;
        }
        else
        {
            sortBtn.obj = (GameObject)Instantiate(OriginalSortBtnObj);
            uiUtil.SetParent(sortBtn.obj.transform, m_winOffset3);
        }
        sortBtn.spr = euiLayoutBase.FindComponent<EarthUISprite>(sortBtn.obj.transform, "Btn_Priority");
        sortBtn.label = euiLayoutBase.FindComponent<EarthUILabel>(sortBtn.obj.transform, "Btn_Priority/Btn_Name");
        // Gives each button the ItemSortBTN that InitDispSortType fills with its index and sort
        // type.
        sortBtn.spr.gameObject.AddComponent<ItemSortBTN>();
        euiButton.AddTouchEvent(sortBtn.spr.gameObject, action);
        // Only buttons added here count as sort-type buttons in InitDispSortType and TouchSortBtn.
        if (useForSort)
        {
            m_btnSort.Add(sortBtn);
        }
		return sortBtn;
	}
    #region ビジブル制御

    /// <summary>
    /// ビジブル制御
    /// </summary>
    protected override void SetVisible(bool visible)
    {
        // Nothing happens unless the value changes. The fade call runs at once, while Open or
        // Close waits in the coroutine until the UI is ready.
        if (m_visible != visible)
        {
            if (m_visible == true)
            {
                SingletonMonoBehaviour<nguiMng>.instance.FadeOut(this, 1, 0.375f);
            }
            else
            {
                SingletonMonoBehaviour<nguiMng>.instance.FadeIn(this, 0.375f);
            }
            m_visible = visible;
            StartVisible();
        }
    }
    /// <summary>
    /// 表示されているか？
    /// </summary>
    public override bool IsActive()
    {
        // Reports whether the window object is active, not the m_visible flag.
        return uiUtil.IsActive(m_win);
    }
	
	IEnumerator m_WaitVisibleCor = null;
	/// <summary>
	/// ビジブル制御：管理中
	/// </summary>
	private void StartVisible()
	{
		// Only one coroutine is pending at a time. It reads m_visible when it resumes, so only the
		// latest value decides between Open and Close.
		if (m_WaitVisibleCor == null)
		{
			m_WaitVisibleCor = WaitVisible();
			CoroutineMng.Start(m_WaitVisibleCor);
		}
	}
	/// <summary>
	/// ビジブル制御：管理終了
	/// </summary>
	private void StopVisible()
	{
		// Cancels a pending open or close and hides the window at once, with no close animation,
		// callback or save.
		if (m_WaitVisibleCor != null)
		{
			CoroutineMng.Stop(m_WaitVisibleCor);
			m_WaitVisibleCor = null;
		}
        m_visible = false;
        if (m_win != null && m_win.gameObject != null)
        {
            uiUtil.SetActive(m_win.gameObject, false);
        }
		SingletonMonoBehaviour<nguiMng>.instance.FadeIn(this,0.375f);
	}
	/// <summary>
	/// ビジブル制御：コルーチン
	/// </summary>
	IEnumerator WaitVisible()
	{
		// Blocks until setup has finished and SetuUpDispBefore has supplied an infoSort; without
		// it the window never opens.
		while (!isInit)
		{
			yield return new WaitForEndOfFrame();
		}
		while (m_infoSort == null)
		{
			yield return new WaitForEndOfFrame();
		}
		if (m_visible)
		{
			Open();
		}
		else
		{
			Close();
		}
		// Clearing the handle lets the next visibility change start a new coroutine.
		m_WaitVisibleCor = null;
		yield break;
	}
	/// <summary>
	/// ビジブル制御：開く
	/// </summary>
	private void Open()
	{
		// The layout is rebuilt from infoSort first, so the open animation shows current values.
		// Colliders stay off until the open animation ends.
		InitDispWindow();
		SingletonMonoBehaviour<nguiMng>.instance.FadeOut(this, 1, 0.375f);
		SetEnabledColliders(false);
		uiUtil.PlayAnim(m_winAnim.transform, "open");
	}
	/// <summary>
	/// ビジブル制御：閉じる
	/// </summary>
	private void Close()
	{
		// Colliders are turned off so no touch can change infoSort while it is handed to the
		// callback.
		SingletonMonoBehaviour<nguiMng>.instance.FadeIn(this,0.375f);
		SetEnabledColliders(false);
		uiUtil.PlayAnim(m_winAnim.transform, "close");
        if (m_cbClose != null)
        {
            // Called before the reset below, so IsChange still compares against this show's
            // recorded values.
            m_cbClose(m_infoSort, IsChange());
        }
		//変更した内容の保存、絞込み優先順
        SingletonMonoBehaviour<dbUser>.instance.SaveGeneralText();

        // Clears the per-show settings, so a caller must set category, scene, detail mode and
        // infoSort again for the next show.
        SetuUpDispBefore(null, null);
        m_isDetailBtn = false;
        category = CATEGORY.tool;
        m_sortScene = eSORTSCENE.NONE;
	}
	/// <summary>
	/// アニメイベント：ウインドウ
	/// </summary>
    private void OnEndWinAnim(GameObject obj, string tag)
    {
        // Touches are enabled only after the open animation finishes.
        if (tag == "open")
        {
            SetEnabledColliders(true);
        }
        if (tag == "close")
        {
            // After the close animation the window is hidden. The scene ends only if no reopen was
            // requested in the meantime.
            uiUtil.SetActive(m_win,false);
            if (!m_visible)
            {
                EndScene();
            }
        }
    }
    #endregion ビジブル制御
	/// <summary>
	/// 表示準備
	/// </summary>
	private void InitDispWindow()
	{
		// Returns without doing anything if called before Init.
		if (!isInit)
		{
            return;
		}

		//ウインドウのタイトル
        euiLayoutBase.SetLabelMsg(m_winLabelTitle, "SYS_SORT_WIN_4");

        // With the detail section the three sections sit at y 150, 30 and -110; without it section
        // 1 is hidden and the others move to 140 and 0.
        if (m_isDetailBtn)
        {
            uiUtil.SetActive(m_winOffset1, true);
            m_winOffset1.localPosition = new Vector3(0, 150);
            uiUtil.SetActive(m_winOffset2, true);
            m_winOffset2.localPosition = new Vector3(0, 30);
            uiUtil.SetActive(m_winOffset3, true);
            m_winOffset3.localPosition = new Vector3(0, -110);
        }
        else
        {
            uiUtil.SetActive(m_winOffset1, false);
            uiUtil.SetActive(m_winOffset2, true);
            m_winOffset2.localPosition = new Vector3(0, 140);
            uiUtil.SetActive(m_winOffset3, true);
            m_winOffset3.localPosition = new Vector3(0, 0);
        }

        // Both highlights go back to their default parents here; the InitDisp calls below move
        // them onto the selected buttons.
        uiUtil.SetParent(frameDetail.transform, m_winOffset1);
        uiUtil.SetParent(frameSort.transform, m_win.transform);

		if (m_isDetailBtn)
		{
			InitDispDetail();
		}
        
        // Skill lists show rank text icons; all other categories show rarity stars.
        if (category == CATEGORY.skill)
        {
            InitDispRankSort();
        }
        else
        {
            InitDispRareSort();
        }
		InitDispSortType();
		if (m_isDetailBtn)
		{
			InitDispDetailFrame();
		}
		// InitDispCheckBox decides the window size. With the checkbox: tool 1162 tall, skill 1262,
		// weapon or protector 1362. Without it: tool and skill 1162, others 1192. The OK button
		// and window offset change with the height.
		if (InitDispCheckBox())
		{
			if (category == CATEGORY.tool)
			{
                euiLayoutBase.FindComponent<EarthUISprite>(m_winAnim.transform, "Sort_UI_Obj/Item_Win").SetDimensions(1040, 1162);
                euiLayoutBase.FindComponent<EarthUISprite>(m_winAnim.transform, "Sort_UI_Obj/Item_InsideWin").SetDimensions(1000, 1038);
				m_btnOK.transform.localPosition = new Vector3(0,-374);
				m_win.transform.localPosition = new Vector3(0,120);
			}
			else if (category == CATEGORY.skill)
			{
                euiLayoutBase.FindComponent<EarthUISprite>(m_winAnim.transform, "Sort_UI_Obj/Item_Win").SetDimensions(1040, 1262);
                euiLayoutBase.FindComponent<EarthUISprite>(m_winAnim.transform, "Sort_UI_Obj/Item_InsideWin").SetDimensions(1000, 1138);
				m_btnOK.transform.localPosition = new Vector3(0,-424);
				m_win.transform.localPosition = new Vector3(0,140);
			}
			else
			{
                euiLayoutBase.FindComponent<EarthUISprite>(m_winAnim.transform, "Sort_UI_Obj/Item_Win").SetDimensions(1040, 1362);
                euiLayoutBase.FindComponent<EarthUISprite>(m_winAnim.transform, "Sort_UI_Obj/Item_InsideWin").SetDimensions(1000, 1238);
				m_btnOK.transform.localPosition = new Vector3(0,-474);
				m_win.transform.localPosition = new Vector3(0,158);
			}
		}
		else
		{
			if (category == CATEGORY.tool)
			{
                euiLayoutBase.FindComponent<EarthUISprite>(m_winAnim.transform, "Sort_UI_Obj/Item_Win").SetDimensions(1040, 1162);
                euiLayoutBase.FindComponent<EarthUISprite>(m_winAnim.transform, "Sort_UI_Obj/Item_InsideWin").SetDimensions(1000, 1038);
                m_btnOK.transform.localPosition = new Vector3(0, -374);
                m_win.transform.localPosition = new Vector3(0, 120);
            }
			else if (category == CATEGORY.skill)
			{
                euiLayoutBase.FindComponent<EarthUISprite>(m_winAnim.transform, "Sort_UI_Obj/Item_Win").SetDimensions(1040, 1162);
                euiLayoutBase.FindComponent<EarthUISprite>(m_winAnim.transform, "Sort_UI_Obj/Item_InsideWin").SetDimensions(1000, 1038);
                m_btnOK.transform.localPosition = new Vector3(0, -374);
                m_win.transform.localPosition = new Vector3(0, 120);
			}
			else
			{
                euiLayoutBase.FindComponent<EarthUISprite>(m_winAnim.transform, "Sort_UI_Obj/Item_Win").SetDimensions(1040, 1192);
                euiLayoutBase.FindComponent<EarthUISprite>(m_winAnim.transform, "Sort_UI_Obj/Item_InsideWin").SetDimensions(1000, 1068);
				m_btnOK.transform.localPosition = new Vector3(0,-394);
				m_win.transform.localPosition = new Vector3(0,126);
			}
		}
	}
	/// <summary>
	/// 表示準備：詳細ボタン
	/// </summary>
	private void InitDispDetail()
	{
        // The button that matches infoSort's detail setting gets the red sprite, and the other
        // gets the plain one.
        SetSprite(m_btnDetail[0].spr, GetSpriteName(m_infoSort.GetDispSkill()));
        SetSprite(m_btnDetail[1].spr, GetSpriteName(!m_infoSort.GetDispSkill()));
	}
	/// <summary>
	/// 表示準備：詳細ボタンフレーム
	/// </summary>
	private void InitDispDetailFrame()
	{
		// Moves the highlight onto the active button and records the starting value for IsChange.
		if (m_infoSort.GetDispSkill())
		{
			m_btnDetail[0].label.color = ColorBtn[1];
			m_btnDetail[1].label.color = ColorBtn[0];
			uiUtil.SetParent(frameDetail.transform, m_btnDetail[0].spr.transform);
			m_oldDetail = true;
		}
		else
		{
			m_btnDetail[0].label.color = ColorBtn[0];
			m_btnDetail[1].label.color = ColorBtn[1];
			uiUtil.SetParent(frameDetail.transform, m_btnDetail[1].spr.transform);
			m_oldDetail = false;
		}
	}
	/// <summary>
	/// 表示準備：レア度ボタン
	/// </summary>
	private void InitDispRareSort()
	{
        //メッセージ：表示
        euiLayoutBase.SetLabelMsg(m_winLabel2, "SYS_SORT_WIN_5");
		// Runs once for each built button, so a skipped button leaves fewer iterations.
		for (int i=0;i<m_btnRare.Count;i++)
		{
			InitDisCommon_RareRank(i,false);
		}
	}
	/// <summary>
	/// 表示準備：ランクボタン
	/// </summary>
	private void InitDispRankSort()
	{
        //メッセージ：表示
        euiLayoutBase.SetLabelMsg(m_winLabel2, "SYS_SORT_WIN_7");
		// Same as the rarity pass, but with rank text icons instead of stars.
		for (int i=0;i<m_btnRare.Count;i++)
		{
			InitDisCommon_RareRank(i,true);
		}
	}
	/// <summary>
	/// 表示準備：レア度、ランクボタン共通
	/// </summary>
	private void InitDisCommon_RareRank(int i, bool rank)
	{
		// The filter is treated as off when no infoSort is set. Buttons at index 5 or above would
		// be hidden, since only five filters from RARE_0 exist.
		bool on = false;
		if (m_infoSort != null)
		{
			if (i < 5)
			{
                on = m_infoSort.GetFilter((eITEMSORTFILTER)(eITEMSORTFILTER.RARE_0 + i));
				uiUtil.SetActive(m_btnRare[i].obj, true);
			}else
			if (i < m_btnRare.Count)
			{
				uiUtil.SetActive(m_btnRare[i].obj, false);
			}
		}
		// Appends this button's starting state to the list IsChange checks.
		m_oldRank.Add(on);
		var itemSort = m_btnRare[i].spr2.GetComponent<ItemSortBTN>();
		if (itemSort != null)
		{
            itemSort.on = on;
		}
		// Index i shows rank text i for skills, or star i+1 for rarity; for example index 2
		// becomes yk_skill_rank_text_2 or itemicon_star03.
		if (rank)
		{
            SetSprite(m_btnRare[i].spr1, GetSpriteNameRank(i+1));
		}
		else
		{
			SetSprite(m_btnRare[i].spr1, GetSpriteName(i+1));
		}
        SetSprite(m_btnRare[i].mark, GetSpriteName(on));
		// An active filter shows both sprites untinted with no caption; an inactive one is tinted
		// dark and shows its caption.
		if (on)
		{
			m_btnRare[i].spr1.color = Color.white;
			m_btnRare[i].spr2.color = Color.white;
			m_btnRare[i].label1.enabled = false;
		}
		else
		{
			m_btnRare[i].spr1.color = ColorBtnDark;
			m_btnRare[i].spr2.color = ColorBtnDark;
			m_btnRare[i].label1.enabled = true;
		}
	}
	/// <summary>
	/// 表示準備：並び順ボタン
	/// </summary>
	private void InitDispSortType()
	{
		// i counts the buttons placed so far, while sortType scans 0 to 16. GetSortType returns
		// MAX beyond each category's entries, giving six buttons for tool and skill and nine for
		// weapon or protector.
		int i = 0;
        int setFrame = 0;
        //メッセージ：表示
        euiLayoutBase.SetLabelMsg(m_winLabel3, "SYS_SORT_WIN_8");

        for (int sortType = 0; sortType < 17; sortType++)
        {
            eLISTSORT type = GetSortType(sortType);
            if (type != eLISTSORT.MAX)
            {
				// Three columns 155 units apart and rows 60 apart: i = 4 is column 1, row 1,
				// giving (0, -65).
				float x0 = 155 * (i % 3);
				float y0 = 60 * (i / 3);
				// Creates sort buttons only as needed and keeps them for later shows.
				if (m_btnSort.Count <= i)
                {
                    AddSortBtn(TouchSortBtn, true);
                }
				uiUtil.SetActive(m_btnSort[i].obj, true);
				m_btnSort[i].obj.transform.localPosition = new Vector3(-155 + x0 , -5 - y0 , 0);
                euiLayoutBase.SetLabelMsg(m_btnSort[i].label, GetSortTypeName(type));
				bool on = false;
                // Highlights the current rule. If no type matches, setFrame stays 0 and m_oldSort
                // keeps its earlier value.
                if (type == m_infoSort.GetSortRule())
                {
                    on = true;      
                }
                SetSprite(m_btnSort[i].spr, GetSpriteName(on));
				if (on)
				{
                    m_btnSort[i].label.color = ColorBtn[1];
					setFrame = i;
					m_oldSort = type;
				}
				else
				{
                    m_btnSort[i].label.color = ColorBtn[0];
                }
				// Stores the index and sort type that TouchSortBtn reads back.
				var sort = m_btnSort[i].spr.gameObject.GetComponent<ItemSortBTN>();
                sort.num = i;
                sort.sortType = type;
				i++;
			}
		}
		// Buttons left over from an earlier show with more types are destroyed from the end of the
		// list.
		if (i < m_btnSort.Count)
		{
			for (int j=m_btnSort.Count - 1;j>=i;j--)
			{
				Destroy(m_btnSort[j].obj);
				m_btnSort.Remove(m_btnSort[j]);
			}
		}
        if (i > 0)
        {
            // The highlight goes on the selected button, or on the first one if none matched.
            uiUtil.SetParent(frameSort.transform, m_btnSort[setFrame].spr.transform);
            uiUtil.SetActive(frameSort, true);
        }
        else
        {
            uiUtil.SetActive(frameSort, false);
        }
	}
    public string GetSortTypeName(eLISTSORT type)
    {
        // Builds a message key from the enum's numeric value.
        return "SYS_ITEM_SORT_" + (int)type;
    }
    public eLISTSORT GetSortType(int btnNum)
    {
        // Maps a button slot to a sort type for the current category. Any slot without an entry
        // returns MAX, which ends the list of buttons.
        int Y = btnNum;
        if (category == CATEGORY.tool)
        {
            switch (Y)
            {
                case 0: return eLISTSORT.TRIMING;
                case 1: return eLISTSORT.SPEED;
                case 2: return eLISTSORT.CHUNIT;
                case 3: return eLISTSORT.BUY_GOLD;
                case 4: return eLISTSORT.BUY_EGG;
                case 5: return eLISTSORT.GET;
            }
        }
        else if (category == CATEGORY.skill)
        {
            switch (Y)
            {
                case 0: return eLISTSORT.SKIL_NO;
                case 1: return eLISTSORT.FAVORITE;
                case 2: return eLISTSORT.SKIL_EFFECT;
                case 3: return eLISTSORT.SKILL_COPM;
                case 4: return eLISTSORT.CHUNIT;
                case 5: return eLISTSORT.BUY_GOLD;
            }
        }
        else
        {
            switch(Y)
            {
				// Slot 0 is the type sort matching the current category, weapon or protector.
				case 0: return (category == CATEGORY.weapon) ? eLISTSORT.WEAPON : eLISTSORT.PROTECTOR;
				case 1: return eLISTSORT.TRIMING;
				case 2: return eLISTSORT.SPEED;
				case 3: return eLISTSORT.SKIL_EFFECT;
				case 4: return eLISTSORT.SKILL_COPM;
				case 5: return eLISTSORT.STR_PLUS;
				case 6: return eLISTSORT.SKILL_PLUS;
                case 7: return eLISTSORT.CHUNIT;
                case 8: return eLISTSORT.BUY_GOLD;
            }
        }
        return eLISTSORT.MAX;
    }
	/// <summary>
	/// 表示準備：チェックボタン
	/// </summary>
	private bool InitDispCheckBox()
    {
		// Also sets the checkbox text as a side effect of SetDispCheckBox.
		bool disp = SetDispCheckBox();
        uiUtil.SetActive(m_check.obj, disp);
        if (!disp)
        {
            return false;
        }
        if (category == CATEGORY.tool)
        {
            m_check.obj.transform.localPosition = new Vector3(0, -250);
        }
		else if (category == CATEGORY.skill)
		{
			m_check.obj.transform.localPosition = new Vector3(0, -338);
		}
        else
        {
            m_check.obj.transform.localPosition = new Vector3(0, -388);
        }
		// Records the starting value of the priority flag for IsChange, and only while the
		// checkbox is shown.
		m_oldCheck = m_infoSort.GetSortPriority();
        m_check.spr.enabled = m_oldCheck;
		return true;
    }
    #region タッチイベント

    /// <summary>
    /// [OK]押した
    /// </summary>
    private void TouchOK(GameObject obj)
    {
		//フィルタが全OFFだったらダイアログ出して離脱
		if (CheckFilterAll())
		{
			// If no rarity filter is selected, a dialog is shown and the window stays open.
			return;
		}
		DispOff();
    }
	public override void OnFallThroughPress(bool isDown)
	{
    }
    /// <summary>
    /// Writes item.on into the filter without toggling it. Filters RARE_0 and RARE_1 are kept
    /// equal: setting either one also sets the other.
    /// </summary>
    public void TouchRankBtn(GameObject obj)
    {
        if (!isInit)
        {
            return;
        }
        var item = obj.GetComponent<ItemSortBTN>();
        if (item == null)
        {
            return;
        }
        // Rejects indexes with no matching button, since m_btnRare can hold fewer than five.
        if (item.num >= m_btnRare.Count)
        {
            return;
        }
        //フィルター設定
        if (item.num < 5)
        {
            m_infoSort.SetFilter((eITEMSORTFILTER)(eITEMSORTFILTER.RARE_0 + item.num), item.on);
            if (eITEMSORTFILTER.RARE_0 + item.num == eITEMSORTFILTER.RARE_0)
            {
                m_infoSort.SetFilter(eITEMSORTFILTER.RARE_1, item.on);
            }
            if (eITEMSORTFILTER.RARE_0 + item.num == eITEMSORTFILTER.RARE_1)
            {
                m_infoSort.SetFilter(eITEMSORTFILTER.RARE_0, item.on);
            }
        }
        SetSprite(m_btnRare[item.num].spr1, GetSpriteName(item.on));
        if (item.on)
        {
            m_btnRare[item.num].label1.color = ColorBtn[1];
        }
        else
        {
            m_btnRare[item.num].label1.color = ColorBtn[0];
        }
        SetSprite(m_btnRare[item.num].spr2, GetSpriteName(!item.on));
        if (!item.on)
        {
            m_btnRare[item.num].label2.color = ColorBtn[1];
        }
        else
        {
            m_btnRare[item.num].label2.color = ColorBtn[0];
        }

        if (item.on)
        {
            // Moves this button's frame under whichever of its two sprites is active.
            uiUtil.SetParent(m_btnRare[item.num].frame.transform, m_btnRare[item.num].spr1.transform);
        }
        else
        {
            uiUtil.SetParent(m_btnRare[item.num].frame.transform, m_btnRare[item.num].spr2.transform);
        }
    }
    public void TouchRankBtn2(GameObject obj)
    {
        if (!isInit)
        {
            return;
        }
		var item = obj.GetComponent<ItemSortBTN>();
		if (item == null)
		{
			return;
		}
        if (item.num >= m_btnRare.Count)
        {
            return;
        }
        // Toggles the stored state, then writes it into infoSort for the first five buttons only.
        item.on = !item.on;
		if (item.num < 5)
		{
            m_infoSort.SetFilter((eITEMSORTFILTER)(eITEMSORTFILTER.RARE_0 + item.num), item.on);
        }
        // Redraws the tint and caption the same way InitDisCommon_RareRank does.
        if (item.on)
        {
			m_btnRare[item.num].spr1.color = Color.white;
			m_btnRare[item.num].spr2.color = Color.white;
			m_btnRare[item.num].label1.enabled = false;
        }
        else
        {
			m_btnRare[item.num].spr1.color = ColorBtnDark;
			m_btnRare[item.num].spr2.color = ColorBtnDark;
			m_btnRare[item.num].label1.enabled = true;
        }
        SetSprite(m_btnRare[item.num].mark, GetSpriteName(item.on));
    }
	/// <summary>
	/// 並び順ボタンを押した
	/// </summary>
	public void TouchSortBtn(GameObject obj)
	{
        if (!isInit)
        {
            return;
		}
		var item = obj.GetComponent<ItemSortBTN>();
		if (item == null)
		{
			return;
		}
		if (item.num >= m_btnSort.Count)
		{
			return;
		}
        // Writes the new rule first, then repaints every sort button so only the touched index is
        // shown as selected.
        m_infoSort.SetSortRule(item.sortType);
        for (int i=0;i < m_btnSort.Count; i++)
		{
			if (i == item.num)
			{
                SetSprite(m_btnSort[i].spr, GetSpriteName(true));
                m_btnSort[i].label.color = ColorBtn[1];
			}
			else
			{
                SetSprite(m_btnSort[i].spr, GetSpriteName(false));
                m_btnSort[i].label.color = ColorBtn[0];
            }
        }
		// The touch event is registered on the spr object, so obj is the sprite the highlight
		// attaches to.
		uiUtil.SetParent(frameSort.transform, obj.transform);
	}
	/// <summary>
	/// スキル詳細ボタンを押した
	/// </summary>
	public void TouchDetailBtn1(GameObject obj)
	{
        if (!isInit)
        {
            return;
		}
		// Turns skill detail display on and moves the selection onto button 0.
		m_infoSort.SetDispSkill(true);
        SetSprite(m_btnDetail[0].spr, GetSpriteName(true));
        m_btnDetail[0].label.color = ColorBtn[1];
        SetSprite(m_btnDetail[1].spr, GetSpriteName(false));
        m_btnDetail[1].label.color = ColorBtn[0];
        uiUtil.SetParent(frameDetail.transform, m_btnDetail[0].spr.transform);
    }
	/// <summary>
	/// スキル詳細ボタンを押した
	/// </summary>
	public void TouchDetailBtn2(GameObject obj)
	{
        if (!isInit)
        {
            return;
		}
		// Turns skill detail display off and moves the selection onto button 1.
		m_infoSort.SetDispSkill(false);
        SetSprite(m_btnDetail[0].spr, GetSpriteName(false));
        m_btnDetail[0].label.color = ColorBtn[0];
        SetSprite(m_btnDetail[1].spr, GetSpriteName(true));
        m_btnDetail[1].label.color = ColorBtn[1];
        uiUtil.SetParent(frameDetail.transform, m_btnDetail[1].spr.transform);
    }
	/// <summary>
	/// チェックボタンを押した
	/// </summary>
	public void TouchCheckBox(GameObject obj)
	{
        if (!isInit)
        {
            return;
        }
		// Flips the stored priority flag, then shows the check mark to match the new value.
		m_infoSort.SetSortPriority(!m_infoSort.GetSortPriority());
        m_check.spr.enabled = m_infoSort.GetSortPriority();
    }
    #endregion タッチイベント
    private string GetSpriteName(int rare)
    {
        // Pads to two digits, so rarity 3 gives itemicon_star03.
        return "itemicon_star" + rare.ToString("00");
    }
    private string GetSpriteNameRank(int rank)
    {
        // Rank 1 maps to yk_skill_rank_text_0.
        return "yk_skill_rank_text_" + (rank - 1);
    }
    private string GetSpriteName(bool btnOn)
    {
        // Selected buttons use the red sprite; all others use the plain sort button sprite.
        string spriteName = "yk_sort_button2";
        if (btnOn)
        {
            spriteName = "wood_button_normal_red";
        }
        return spriteName;
    }
	/// <summary>
	/// Returns true on the first setting that differs from the recorded starting values, checking
	/// detail, sort rule, priority flag and then each filter.
	/// </summary>
	private bool IsChange()
	{
		//スキル詳細
        if (m_infoSort.GetDispSkill() != m_oldDetail)
        {
            return true;
        }
		//並び順
        if (m_infoSort.GetSortRule() != m_oldSort)
        {
            return true;
        }
		//絞り込みチェック
        if (m_infoSort.GetSortPriority() != m_oldCheck)
        {
			return true;
		}
		//絞込み
		for (int i=0; i<m_oldRank.Count; i++)
		{
            //レア度絞り込みの一つでもフラグが違ったら
            if (m_oldRank[i] != m_infoSort.GetFilter((eITEMSORTFILTER)(eITEMSORTFILTER.RARE_0 + i)))
			{
				return true;
			}
		}
		return false;
	}
    /// <summary>
    /// ソートシーンによって優先ソートの表示非表示を決める
    /// </summary>
    private bool SetDispCheckBox()
    {
        // Only the tool shop and warehouse scenes show the checkbox, each with its own text; every
        // other scene hides it.
        switch(m_sortScene)
        {
			case eSORTSCENE.TOOL_SHOP: // アイテム購入
				uiUtil.SetLabelMsg(m_check.label, "SYS_SORT_CHECKBOX_1");
				return true;
            case eSORTSCENE.WAREHOUSE: // アイテム使用
                uiUtil.SetLabelMsg(m_check.label, "SYS_SORT_CHECKBOX_2");
                return true;
        }
        return false;
    }
	/// <summary>
	/// フィルター選択しているか、どれも選択していなかったら、ダイアログをだす
	/// </summary>
	private bool CheckFilterAll()
	{
		bool isAll = true;
		// Checks the filter enum values 0 through 4 and stops at the first one that is set.
		for (int i = 0; i < 5; i++)
		{
			if (m_infoSort.GetFilter((eITEMSORTFILTER)i) == true)
			{
				isAll = false;
				break;
			}
		}
		// With none set, a message dialog with an OK button is shown, and true tells TouchOK to
		// keep the window open.
		if (isAll)
		{
			msgInfo m = new msgInfo("SYS_SORT_WIN_9");
			msgInfo b = new msgInfo("SYS_OK");
			Earth.Dialog.Disp(m, b, null);
		}
		return isAll;
	}
}
