/*
 * Targeting cursor for a battle enemy. It is a Target_UI prefab that follows the targeted
 * Transform through EnemyStatusViewPositionUpdater, shows the monster name, and displays one small
 * icon for each player index passed in. Load requests the prefab and four icon sprites. Init
 * instantiates the prefab, builds the cursor roots and the pool, and starts hidden; without a
 * loaded prefab it creates neither. Show and Hide add or remove icons kept in playerCursorTable.
 * The cursor stays up while any icon remains and plays an open animation chosen by size. Unload
 * disposes the pool and releases the resources.
 */
using System.Collections.Generic;
using UnityEngine;

using Earth;
using Earth.Primitive;
using Earth.BattleUI.EnemyStatus;

[RequireComponent(typeof(EnemyStatusViewPositionUpdater))]
public class euiBattleTargetCursorMulti : euiLayout
{
    #region 変数

    /// <summary>
    /// カーソルサイズ
    /// </summary>
	public const int   SizeSmall				= 0;
    public const int   SizeMidium				= 1;
    public const int   SizeLarge				= 2;
    /// <summary>
    /// Exclusive upper bound for sizes. PlayAnim clamps a size into 0..2, which indexes the three
    /// AnimTags.
    /// </summary>
    private const int  SizeLimit				= 3;

    /// <summary>
    /// カーソルの深度
    /// </summary>
    private const int CursorDepth				= -100;

    /// プレイヤーカーソルのアイコン系変数
    private static readonly string[] IconSprites = {
														"bt_ope_icon01",
														"bt_ope_icon02",
														"bt_ope_icon03",
														"bt_ope_icon04",
														};
    private static readonly string[] AnimTags = {
															"open1",
															"open2",
															"open3",
												};
	/// <summary>
	/// アイコンの表示最大数
	/// </summary>
	private const int IconMax = 4;

    /// <summary>
	/// プレイヤーカーソルの表示最大数
	/// </summary>
	private const int  PlayerCursorMax			= 4;
    /// <summary>
    /// プレイヤーカーソルのサイズ
    /// </summary>
    private const float PlayerCursorSize		= 36f;
    /// <summary>
    /// PlayerCursorSize is the horizontal spacing between icons, while this value sets each icon
    /// sprite to 48 by 22.
    /// </summary>
    private static Point PlayerIconSize			= new Point(48, 22);
    /// <summary>
	/// リソース
	/// </summary>
	private nguiObject targetMultiUI;

    /// <summary>
    /// ルート
    /// </summary>
    private Transform rootTrans;
    /// <summary>
    /// 名前ラベルルート
    /// </summary>
    private GameObject nameLabelObject;
    /// <summary>
    /// アイコンをロードしたかどうか
    /// </summary>
    private bool isLoadedIcons;
    /// <summary>
    /// 最後に渡されたモンスターのID
    /// </summary>
	public string lastSetMonsterId { get; private set; }

    /// <summary>
    /// 表示する対象のインデックスリスト
    /// </summary>
    private List<eBATTLE_INDEX> showIndexList;
	/// <summary>
	/// 追従更新用
	/// </summary>
	private EnemyStatusViewPositionUpdater followMod_;

	/// <summary>
	/// 追従してくれるやつ
	/// </summary>
	private EnemyStatusViewPositionUpdater followMod {
		get {
			// Caches the updater on first use and adds the component when it is missing.
			return followMod_ == null ? followMod_ = gameObject.AddMissingComponent<EnemyStatusViewPositionUpdater>() : followMod_;
		}
	}

    /// <summary>
    /// アニメ再生の為に一時保存しておく変数
    /// </summary>
    private int currentCursorSize;
    /// <summary>
    /// プレイヤーカーソルの元
    /// </summary>
    private GameObject playerCursorOrigin;

    /// <summary>
    /// 未使用カーソルのルート
    /// </summary>
    private GameObject unUsedCursorRoot;

    /// <summary>
    /// 使用中カーソルのルート
    /// </summary>
    private GameObject usedCursorRoot;

    /// <summary>
    /// プレイヤーカーソルのプール
    /// </summary>
    private ObjectPool<PlayerCursor> playerCursorPool;
    /// <summary>
    /// プレイヤーカーソルのマップ
    /// </summary>
    private Dictionary<eBATTLE_INDEX, PlayerCursor> playerCursorTable;
    #endregion


    #region 初期化

    /// <summary>
    /// UI/リソースの読み込み
    /// </summary>
    public void Load(int loadPri)
    {
        if (targetMultiUI == null)
        {
            targetMultiUI = LoadObject("Target_UI", loadPri);
        }

        if(isLoadedIcons == false)
        {
            // The flag is set before the sprite loads are issued. This makes isLoaded and isError
            // check the sprites right away and stops a second Load from requesting them again.
            isLoadedIcons = true;
            for (int i = 0; i < IconMax; ++i)
            {
                LoadSprite(IconSprites[i], loadPri);
            }
        }

		//生存期間が伸びたのでターゲットリンクはこっちで削除っす
		followMod.checkValidFollow = false;
		// Following is switched off at load time and is only enabled again by Show.
		followMod.enabled = false;
    }

    /// <summary>
    /// 初期化
    /// </summary>
    public void Init(int partyNum, EarthUIWidget windowWidget)
    {
		// Instantiates only while targetMultiUI has no GameObject yet, so calling Init again
		// reuses the existing root.
		if(targetMultiUI != null && targetMultiUI.gameObject == null)
        {
            rootTrans = targetMultiUI.Instantiate(m_transform).transform;
            // The prefab must contain Offset_Label/Label. That name label starts hidden and is
            // toggled by UpdateNameLabel.
            nameLabelObject = rootTrans.FindChild("Offset_Label/Label").gameObject;
			rootTrans.localScale = Vector3.one * euiBattleWindow.WindowScale;
			uiUtil.InitAnim(rootTrans, null, AnimTags);
		}

        InitializePlayerCursorUI();

        // Setting m_visible directly keeps SetVisible's early return consistent with the cursor
        // starting hidden.
        m_visible = false;
        uiUtil.SetActive(m_transform, false);
        uiUtil.SetActive(nameLabelObject, false);
		uiUtil.SetDepth(rootTrans, CursorDepth);

		// The updater moves m_transform to follow followTrans. It stays disabled until Show
		// assigns a target.
		followMod.Initialize(partyNum, null, m_transform, windowWidget, default(Vector3), default(Bounds));
    }
    #endregion

    #region 状態変更
    /// <summary>
    /// 表示
    /// </summary>
    public void Show(Transform target, string monsterName, List<eBATTLE_INDEX> indexes)
    {
        Show(target, monsterName, SizeSmall, indexes);
    }

    /// <summary>
    /// 表示
    /// </summary>
    public void Show(Transform target, string monsterName, int size, List<eBATTLE_INDEX> indexes)
    {
        followMod.followTrans = target;
        followMod.enabled = true;
        ShowPlayerCursor(indexes);
        UpdateNameLabel(monsterName);

        // If the cursor is already visible, only the size animation is replayed. Otherwise the
        // size is stored first, so the parameterless PlayAnim, as called from SetVisible, uses it.
        if (IsDisp())
        {
            PlayAnim(size);
        }
        else
        {
            currentCursorSize = size;
            Disp();
        }
    }

    /// <summary>
    /// 非表示
    /// </summary>
    public void Hide(params eBATTLE_INDEX[] indexes)
    {
        HidePlayerCursor(indexes);

        // The cursor stays open while other players' icons remain and replays the current size's
        // animation. Only when none are left does it stop following and hide.
        if (IsShowPlayerCursor())
        {
            PlayAnim();
        }
        else
        {
            followMod.enabled = false;
            DispOff();
        }
    }

    /// <summary>
    /// モンスター名と一緒に解除
    /// </summary>
    public void HideWithName(params eBATTLE_INDEX[] indexes)
    {
        // Clearing the name hides the label but leaves lastSetMonsterId unchanged.
        UpdateNameLabel(string.Empty);
        Hide(indexes);
    }

    /// <summary>
    /// 名前表示更新
    /// </summary>
    private void UpdateNameLabel(string monsterId)
    {
        if (string.IsNullOrEmpty(monsterId) == false)
        {
            uiUtil.SetActive(nameLabelObject, true);
            uiUtil.SetLabelText(nameLabelObject, monsterId);
            // lastSetMonsterId changes only when a non-empty name is shown.
            lastSetMonsterId = monsterId;
        }
        else
        {
            uiUtil.SetActive(nameLabelObject, false);
        }
    }
    /// <summary>
    /// 表示
    /// </summary>
    protected override void SetVisible(bool visible)
    {
        // The early return avoids replaying the open animation when visibility does not change.
        if (m_visible == visible)
        {
            return;
        }

        m_visible = visible;

        if (visible)
        {
            PlayAnim();
        }
        else
        {
            // Hiding deactivates m_transform directly, while showing only replays the animation at
            // the stored size.
            uiUtil.SetActive(m_transform, false);
        }
    }

    /// <summary>
    /// ロードプライオリティを変更する
    /// </summary>
    public override void ChangeLoadPriority(int pri)
    {
        if (targetMultiUI != null)
        {
            targetMultiUI.ChangeLoadPriority(pri);
        }
    }
    #endregion

    #region ロード状態/エラー確認
    /// <summary>
    /// 読み込みが完了しているかどうか
    /// </summary>
    public override bool isLoaded
    {
        get
        {
			if(targetMultiUI != null && targetMultiUI.isLoaded == false)
            {
                return false;
            }

            // Sprites are checked only after Load has requested them; before that, only the
            // prefab's state counts.
            if (isLoadedIcons)
            {
                for (int i = 0; i < IconMax; ++i)
                {
                    if (IsLoadedSprite(IconSprites[i]) == false)
                    {
                        return false;
                    }
                }
            }

            return true;
        }
    }

    /// <summary>
    /// 読み込みが失敗しているかどうか
    /// </summary>
    public override bool isError
    {
        get
        {
			if (targetMultiUI != null && targetMultiUI.isError)
            {
                return true;
            }

            if (isLoadedIcons)
            {
                for (int i = 0; i < IconMax; ++i)
                {
                    if (IsErrorSprite(IconSprites[i]))
                    {
                        return true;
                    }
                }
            }

            return false;
        }
    }
    #endregion

    #region 解放
    /// <summary>
    /// 解放
    /// </summary>
    public override void Unload()
    {
        FinalizePlayerCursorUI();
        UnloadObject(ref targetMultiUI);

        if (isLoadedIcons)
        {
            // Clearing the flag lets a later Load request the sprites again.
            isLoadedIcons = false;
            for (int i = 0; i < IconMax; ++i)
            {
                UnloadSprite(IconSprites[i]);
            }
        }

        base.Unload();
    }
    #endregion

    /// <summary>
    /// アニメを再生する
    /// </summary>
    private void PlayAnim(int size)
    {
        // Out-of-range sizes are clamped, so 5 becomes SizeLarge (2) and -1 becomes SizeSmall (0),
        // and AnimTags is never indexed out of bounds.
        size                    = Mathf.Clamp(size, SizeSmall, SizeLimit - 1);
        currentCursorSize       = size;

        uiUtil.PlayAnim(rootTrans, AnimTags[size]);
    }

    /// <summary>
    /// アニメを再生する
    /// </summary>
    private void PlayAnim()
    {
        PlayAnim(currentCursorSize);
    }

    #region プレイヤーカーソル初期化とか
    /// <summary>
    /// 初期化
    /// </summary>
    private void InitializePlayerCursorUI()
    {
        // Without an instantiated prefab there is nothing to attach cursors to. The table and pool
        // then stay null, and every cursor method returns early.
        if (rootTrans == null)
        {
            return;
        }

        // プールを作る
        if (playerCursorTable == null)
        {
            playerCursorTable = new Dictionary<eBATTLE_INDEX, PlayerCursor>();
        }

        // 子供の作成
        if (unUsedCursorRoot == null)
        {
            // Unused cursors are parked under an inactive root, so they stay hidden whatever their
            // own active state is.
            unUsedCursorRoot = new GameObject("_unUsed");
            uiUtil.SetParent(unUsedCursorRoot.transform, rootTrans);
            uiUtil.SetActive(unUsedCursorRoot, false);
        }

        if (usedCursorRoot == null)
        {
            usedCursorRoot = new GameObject("iconRoot");
            uiUtil.SetParent(usedCursorRoot.transform, uiUtil.FindTransform(rootTrans, "Offset_Label"));
            // In-use icons sit under Offset_Label, 14 units above it.
            usedCursorRoot.transform.localPosition = new Vector3(0, 14, 0);
        }

        // プレイヤーカーソルの元を作成
        if (playerCursorOrigin == null && unUsedCursorRoot != null)
        {
            // Template sprite that each pooled PlayerCursor clones.
            playerCursorOrigin = uiUtil.CreateSpriteObject("PlayerCursor_origin", unUsedCursorRoot, null).gameObject;
        }

        if (playerCursorPool == null)
        {
            // The pool is sized with PlayerCursorMax (4). Its callbacks move cursors between the
            // used and unused roots.
            playerCursorPool = new ObjectPool<PlayerCursor>(PlayerCursorMax, new ObjectPool<PlayerCursor>.Events(OnCreatePlayerCursor, OnLoadedPlayerCursor, OnUsePlayerCursor, OnUnUsePlayerCursor, OnDisposePlayerCursor));
        }
    }

    /// <summary>
    /// 破棄
    /// </summary>
    private void FinalizePlayerCursorUI()
    {
        if (playerCursorTable != null)
        {
            // The table only maps indexes to pooled cursors; the cursors themselves are released
            // through the pool below.
            playerCursorTable.Clear();
            playerCursorTable = null;
        }

        if (playerCursorPool != null)
        {
            playerCursorPool.Dispose();
            playerCursorPool = null;
        }
    }
    #endregion

    #region プレイヤーカーソルのUI表示
    /// <summary>
    /// プレイヤーカーソルの表示
    /// </summary>
    private void ShowPlayerCursor(List<eBATTLE_INDEX> indexList)
    {
        if (playerCursorTable == null)
        {
            return;
        }

        // 追加できるだけ追加する
        for (int i = 0; i < indexList.Count; ++i)
        {
            // Indexes already shown are skipped, so duplicates in indexList never add a second
            // icon.
            if (playerCursorTable.ContainsKey(indexList[i]) == true)
            {
                continue;
            }

            PlayerCursor cursor = playerCursorPool.Use();
            // A null from Use means the pool's limit has been reached, and any remaining indexes
            // are dropped.
            if (cursor == null)
            {
                // 上限きたらおしまい
                return;
            }
            playerCursorTable.Add(indexList[i], cursor);
            // The battle index value selects the icon sprite, and SetIconSprite clamps it into the
            // icon range.
            cursor.SetIconSprite((int)indexList[i]);
        }
        UpdatePlayerCursor();
    }

    /// <summary>
    /// プレイヤーのカーソルの非表示
    /// </summary>
    private void HidePlayerCursor(params eBATTLE_INDEX[] indexes)
    {
        if (playerCursorTable == null)
        {
            return;
        }

        // An empty argument list, as from Hide(), removes every player cursor.
        if (indexes.Length == 0)
        {
            HideAllPlayerCursor();
            return;
        }

        for (int i = 0; i < indexes.Length; ++i)
        {
            PlayerCursor cursor;
            if (playerCursorTable.TryGetValue(indexes[i], out cursor) == false)
            {
                continue;
            }

            // The cursor is removed from the table before it goes back to the pool, so the map
            // never holds an unused cursor.
            playerCursorTable.Remove(indexes[i]);
            playerCursorPool.UnUse(cursor);
        }

        UpdatePlayerCursor();
    }

    /// <summary>
    /// プレイヤーのカーソルの非表示
    /// </summary>
    private void HideAllPlayerCursor()
    {
        if (playerCursorTable == null)
        {
            return;
        }

        foreach (System.Collections.Generic.KeyValuePair<eBATTLE_INDEX, PlayerCursor> kv in playerCursorTable)
        {
            playerCursorPool.UnUse(kv.Value);
        }

        // The table is cleared after the loop because removing Dictionary entries while
        // enumerating it would throw.
        playerCursorTable.Clear();

        UpdatePlayerCursor();
    }

    /// <summary>
    /// プレイヤーカーソルが表示されているかを確認する
    /// </summary>
    /// <returns>表示されているならTrue、そうでないならFalse</returns>
    private bool IsShowPlayerCursor()
    {
        if (playerCursorTable == null)
        {
            return false;
        }

        return playerCursorTable.Count > 0;
    }
    /// <summary>
    /// プレイヤーカーソルが表示されているかを確認する
    /// </summary>
    /// <returns>表示されているならTrue、そうでないならFalse</returns>
    private bool IsShowPlayerCursor(eBATTLE_INDEX index)
    {
        if (playerCursorTable == null)
        {
            return false;
        }

        return playerCursorTable.ContainsKey(index);
    }

    /// <summary>
    /// プレイヤーカーソルの表示位置を変える
    /// </summary>
    private void UpdatePlayerCursor()
    {
        if (playerCursorTable == null)
        {
            return;
        }

        int count = playerCursorTable.Count;
        // There is nothing to lay out when the table is empty, because hidden cursors were already
        // moved back to the unused root by the pool callbacks.
        if (count == 0)
        {
            return;
        }

        float scale = 1f;
        // Centres the row of icons on 0. For example, with 3 cursors baseX starts at -36, giving x
        // = -36, 0, 36.
        float baseX = -PlayerCursorSize * (count - 1) * 0.5f * scale;
        int depth = 0;
        // Walks PLAYER_0 to PLAYER_3 in enum order, so icons are laid out left to right by player
        // index whatever order they were added in.
        for (eBATTLE_INDEX i = eBATTLE_INDEX.PLAYER_0; i <= eBATTLE_INDEX.PLAYER_3; ++i)
        {
            PlayerCursor cursor;
            if (playerCursorTable.TryGetValue(i, out cursor) == false)
            {
                continue;
            }

            cursor.SetPositionX(baseX);
            baseX += PlayerCursorSize * scale;
            // Depths step by 10 from CursorDepth (-100, -90, ...) in layout order.
            cursor.SetDepth(CursorDepth + depth * 10);
            ++depth;
        }
    }
    #endregion

    #region プール関係
    /// <summary>
    /// プレイヤーカーソルが生成されたら呼ばれる。
    /// </summary>
    /// <returns>プレイヤーカーソル</returns>
    private PlayerCursor OnCreatePlayerCursor()
    {
        // Each pooled cursor is a clone of playerCursorOrigin, created inactive under the unused
        // root.
        return new PlayerCursor(playerCursorOrigin, unUsedCursorRoot);
    }

    /// <summary>
    /// プレイヤーカーソルが完成したら呼ばれる。
    /// </summary>
    /// <param name="cursor">プレイヤーカーソル</param>
    private void OnLoadedPlayerCursor(PlayerCursor cursor)
    {
    }

    /// <summary>
    /// プレイヤーカーソルが使われ始めたら呼ばれる。
    /// </summary>
    /// <param name="cursor">プレイヤーカーソル</param>
    private void OnUsePlayerCursor(PlayerCursor cursor)
    {
        // Activating the cursor and reparenting it under usedCursorRoot is what makes a pooled
        // cursor visible.
        cursor.SetActive(true);
        cursor.SetParent(usedCursorRoot);
    }

    /// <summary>
    /// プレイヤーカーソルが使われなくなったら呼ばれる。
    /// </summary>
    /// <param name="cursor">プレイヤーカーソル</param>
    private void OnUnUsePlayerCursor(PlayerCursor cursor)
    {
        cursor.SetActive(false);
        cursor.SetParent(unUsedCursorRoot);
    }

    /// <summary>
    /// プレイヤーカーソルが破棄されたら呼ばれる。
    /// </summary>
    /// <param name="cursor">プレイヤーカーソル</param>
    private void OnDisposePlayerCursor(PlayerCursor cursor)
    {
        cursor.Dispose();
    }
    #endregion

    /// <summary>
    /// プレイヤのカーソル
    /// </summary>
    private sealed class PlayerCursor : System.IDisposable, Earth.ObjectPoolInterface.IManageObject
    {
        /// <summary>
        /// ゲームオブジェクト
        /// </summary>
        private GameObject gameObject;

        /// <summary>
        /// トランスフォーム
        /// </summary>
        private Transform transform;

        /// <summary>
        /// アイコンのスプライト
        /// </summary>
        private EarthUISprite iconSprite;

        //------------------------------------------------
        // 公開メソッド
        //------------------------------------------------
        /// <summary>
        /// 生成する。
        /// </summary>
        /// <param name="prefab">元のゲームオブジェクト</param>
        /// <param name="root">ルートのゲームオブジェクト</param>
        public PlayerCursor(GameObject prefab, GameObject root)
        {
            gameObject                      = GameObject.Instantiate(prefab) as GameObject;
            transform                       = gameObject.transform;
            gameObject.name                 = "PlayerCursor (Script)";
            uiUtil.SetParent(gameObject, root);
            uiUtil.SetActive(gameObject, false);
            // iconSprite is looked up once here from the clone's transform and is reused by
            // SetIconSprite.
            iconSprite = uiUtil.FindComponent<EarthUISprite>(transform, null);
        }

        /// <summary>
        /// X軸の位置をセットする。
        /// </summary>
        /// <param name="x">設定する座標</param>
        public void SetPositionX(float x)
        {
            transform.localPosition     = new Vector3(x, 0f, 0f);
        }

        /// <summary>
        /// 親をセットする。
        /// </summary>
        /// <param name="parent">親</param>
        public void SetParent(GameObject parent)
        {
            uiUtil.SetParent(gameObject, parent);
        }

        /// <summary>
        /// アイコンを設定する。
        /// </summary>
        /// <param name="no">アイコン番号</param>
        public void SetIconSprite(int no)
        {
            // Clamping keeps the array index within the four sprites, so any value above IconMax -
            // 1 (3) uses the last sprite.
            uiUtil.SetSprite(iconSprite, IconSprites[Mathf.Clamp(no, (int)eBATTLE_INDEX.PLAYER_0, IconMax - 1)]);
            uiUtil.SetSpriteSize(iconSprite, PlayerIconSize.x, PlayerIconSize.y);
        }

        /// <summary>
        /// Depthを設定する。
        /// </summary>
        /// <param name="depth">設定する値</param>
        public void SetDepth(int depth)
        {
            uiUtil.SetDepthMin(transform, depth);
        }

        /// <summary>
        /// Activeを設定する。
        /// </summary>
        /// <param name="active">設定する値</param>
        public void SetActive(bool active)
        {
            uiUtil.SetActive(gameObject, active);
        }

        /// <summary>
        /// 生成と読み込みが終わっているかを返す。
        /// </summary>
        /// <returns>終わっていればTrue、そうでない場合はFalse</returns>
        public bool IsLoadedManageObject()
        {
            // Cursors are built synchronously from an already created template, so they report
            // loaded and error-free at once.
            return true;
        }

        /// <summary>
        /// 読み込みでエラーが起きているかを返す。
        /// </summary>
        /// <returns>エラーがあればTrue、エラーがなければFalse</returns>
        public bool IsErrorManageObject()
        {
            return false;
        }

        /// <summary>
        /// 破棄する。
        /// </summary>
        public void Dispose()
        {
            // Destroys the clone and drops the references, so the instance must not be used
            // afterwards.
            GameObject.Destroy(gameObject);
            gameObject                 = null;
            iconSprite                 = null;
        }
    }
}
