/*
 * Manages the label and icon UI shown above map units. SceneMain fills the static label style
 * configs, loads the label prefabs and sprites, and waits for each one, ending the scene on any
 * error. It then shows itself and hooks UpdateObjUI into nguiMng's late update. CreateObjUI builds
 * one euiMapObj per unit and registers it in m_listObjUI. On each late update, UpdateObjUI
 * refreshes the LOD data, tracks whether euiObjInfo is displayed, and updates every label's
 * visibility. FinalizeScene unloads everything, clears the static configs and unhooks the update.
 * ResetableUtil also clears those static configs when scenes start and end.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// マップ上のオブジェクトの管理
/// </summary>
public class euiMapObjMng : euiScene
{
    /// <summary>
    /// カテゴリのコンフィグ
    /// </summary>
    static Dictionary<int, Config> m_kindConfig;

    /// <summary>
    /// 状態のコンフィグ
    /// </summary>
    static Dictionary<int, Config> m_iconConfig;

    /// <summary>
    /// マップアイコンオブジェクトのリスト
    /// </summary>
    List<euiMapObj> m_listObjUI;

    /// <summary>
    /// マップアイコンオブジェクトの読み込み中アセット
    /// </summary>
    List<nguiObject> m_listAB;

    /// <summary>
    /// マップアイコンオブジェクトの読み込み中スプライト
    /// </summary>
    List<string> m_listSprite;

    /// <summary>
    /// マップアイコンオブジェクトのLOD
    /// </summary>
    euiMapObjLOD m_lod;

    /// <summary>
    /// マップアイコンの拡張状態
    /// </summary>
    bool m_isNavi;

    /// <summary>
    /// マップアイコンの拡張状態が変わったかどうか
    /// </summary>
    bool m_changed;

    /// <summary>
    /// 表示状態
    /// </summary>
    bool m_eventVisible = true;

    /// <summary>
    /// アセットのパス
    ///ラベル大きい版
    /// </summary>
    public static readonly string BigLabelFile = "Point_Place";

    /// <summary>
    /// アセットのパス
    ///ラベル
    /// </summary>
    public static readonly string LabelFile = "Point_Place2";

    /// <summary>
    /// アセットのパス
    ///ラベルイベント
    /// </summary>
    public static readonly string EventLabelFile = "Point_Event";

    /// <summary>
    /// アセットのパス
    ///アイコン
    /// </summary>
    public static readonly string UnknownIconFile = "Point_Unknown";

    /// <summary>
    /// アセットのパス
    ///生産物完成
    /// </summary>
    public static readonly string ProduceIconFile = "Special_Product_Remain_UI";

	public override int loadPriority { get { return 10; } }

    /// <summary>
    /// スプライト名
    /// </summary>
    public static string GetLabelIconFile(int icon)
    {
        // Ids 2 to 6 all share "point_icon03", and id 7 uses "point_icon02". Any other id returns
        // null, including CreateObjUI's default of 0.
        switch (icon)
        {
            case 2:         // 交易所
                return "point_icon03";
            case 3:         // 施設
                return "point_icon03";
            case 6:         // 修練場
                return "point_icon03";
            case 4:         // 情報
                return "point_icon03";
            case 5:         // 研究室
                return "point_icon03";
            case 7:         // 繁華街施設
                return "point_icon02";
        }
        return null;
    }

    /// <summary>
    /// スプライト名
    /// </summary>
    public static string GetUnknownIconFile(eUNKNOWNICON icon)
    {
        // Every challenge type maps to "point_unknown04", the event type maps to
        // "point_unknown05", and other values return null.
        switch (icon)
        {
            case eUNKNOWNICON.daily:    // デイリー 未挑戦
                return "point_unknown04";
            case eUNKNOWNICON.normal:    // ノーマル 未挑戦
                return "point_unknown04";
            case eUNKNOWNICON.elite:    // エリート 未挑戦
                return "point_unknown04";
            case eUNKNOWNICON.special:    // スペシャル 未挑戦
                return "point_unknown04";
            case eUNKNOWNICON.ship:    // 船団 未挑戦
                return "point_unknown04";
            case eUNKNOWNICON.@event:    // サブクエスト
                return "point_unknown05";
        }
        return null;
    }

    /// <summary>
    /// スプライト名
    /// </summary>
    public static string GetUnknownInfoFile(eUNKNOWNICON icon)
    {
        switch (icon)
        {
            case eUNKNOWNICON.daily:    // デイリー 未挑戦
            case eUNKNOWNICON.normal:    // ノーマル 未挑戦
            case eUNKNOWNICON.elite:    // エリート 未挑戦
            case eUNKNOWNICON.special:    // スペシャル 未挑戦
            case eUNKNOWNICON.ship:    // 船団 未挑戦
                return "info_newpoint_appear2";
            case eUNKNOWNICON.@event:    // サブクエスト
                return "info_subquest_appear2";
        }
        return null;
    }

    /// <summary>
    /// スプライト名
    /// </summary>
    public static string GetClearInfoFile(bool perfect)
    {
        return perfect ? "System_check2" : "System_check";
    }

    /// <summary>
    /// 大きさ
    /// </summary>
    public static float GetClearInfoScale(bool perfect)
    {
        // The scale is 0.4 whether or not the clear is perfect.
        return 0.4f;
    }

    /// <summary>
    /// 表示状態
    /// </summary>
    public bool objVisible { get; private set; }


    /// <summary>
    /// シーンのMain
    /// </summary>
    protected override IEnumerator SceneMain()
    {
        // The label configs are populated before loading starts, so they are available as soon as
        // labels are created.
        TestData.SetLabelKindConfig();
        TestData.SetLabelIconConfig();

        Load();

        // 読み込み完了を待つ
        if (m_listAB != null)
        {
            // Waits on each asset in turn, one frame per poll, and skips null entries. Any load
            // error ends the scene and stops SceneMain before isInit is set or the update is
            // hooked.
            for (int i = m_listAB.Count - 1; 0 <= i; i--)
            {
                nguiObject ab = m_listAB[i];
                while (ab != null)
                {
                    if (ab.isError)
                    {
                        EndScene();
                        yield break;
                    }
                    else if (ab.isLoaded)
                    {
                        break;
                    }
                    yield return null;
                }
            }
        }
        if (m_listSprite != null)
        {
            for (int i = m_listSprite.Count - 1; 0 <= i; i--)
            {
                string sprite = m_listSprite[i];
                // Empty or null sprite names are skipped rather than waited on.
                while (!string.IsNullOrEmpty(sprite))
                {
                    if (IsErrorSprite(sprite))
                    {
                        EndScene();
                        yield break;
                    }
                    else if (IsLoadedSprite(sprite))
                    {
                        break;
                    }
                    yield return null;
                }
            }
        }
        // isInit is set only after every asset and sprite has loaded without error.
        isInit = true;

        // 表示する
        this.Disp();

        // Hooked only after a successful load. FinalizeScene removes the same handler.
        SingletonMonoBehaviour<nguiMng>.instance.OnLateUpdate += this.UpdateObjUI;
    }

    /// <summary>
    /// 解放
    /// </summary>
    protected override void FinalizeScene()
    {
        Unload();

        // The configs are static, so clearing them here also affects every GetKindConfig and
        // GetIconConfig caller.
        if (m_kindConfig != null)
        {
            m_kindConfig.Clear();
            m_kindConfig = null;
        }
        if (m_iconConfig != null)
        {
            m_iconConfig.Clear();
            m_iconConfig = null;
        }

        m_lod = null;

        SingletonMonoBehaviour<nguiMng>.instance.OnLateUpdate -= this.UpdateObjUI;
    }

    /// <summary>
    /// 表示状態の設定
    /// </summary>
    protected override void SetVisible(bool visible)
    {
        // Only records the flag. It takes effect on the next UpdateObjUI pass through objVisible.
        m_visible = visible;
    }

    /// <summary>
    /// 有効状態かどうか
    /// </summary>
    public override bool IsActive()
    {
        // The scene counts as active while any of its labels reports active.
        if (m_listObjUI != null)
        {
            for (int i = m_listObjUI.Count - 1; 0 <= i; i--)
            {
                euiMapObj objUI = m_listObjUI[i];
                if (objUI != null && objUI.IsActive())
                {
                    return true;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// コンフィグの設定
    /// </summary>
    static void SetConfig(Dictionary<int, Config> dict, int key, int fontsize, byte textR, byte textG, byte textB, byte outlineR, byte outlineG, byte outlineB)
    {
        if (dict == null)
        {
            return;
        }

        // A repeated key updates the existing Config in place instead of throwing from Add.
        Config config = dict.ContainsKey(key) ? dict[key] : null;
        if (config == null)
        {
            config = new Config();
            dict.Add(key, config);
        }
        config.fontSize = fontsize;
        config.textColor = new nguiColor(textR, textG, textB);
        config.outlineColor = new nguiColor(outlineR, outlineG, outlineB);
    }

    /// <summary>
    /// コンフィグの取得
    /// </summary>
    static Config GetConfig(Dictionary<int, Config> dict, int key)
    {
        // Returns null when the dictionary hasn't been created yet or the key was never set.
        return (dict != null && dict.ContainsKey(key)) ? dict[key] : null;
    }

    /// <summary>
    /// カテゴリのコンフィグの設定
    /// </summary>
    public static void SetKindConfig(int labelkind, int fontsize, byte textR, byte textG, byte textB, byte outlineR, byte outlineG, byte outlineB)
    {
        // Created lazily, so configs can be set before SceneMain runs or after a reset has nulled
        // them.
        if (m_kindConfig == null)
        {
            m_kindConfig = new Dictionary<int, Config>();
        }
        SetConfig(m_kindConfig, labelkind, fontsize, textR, textG, textB, outlineR, outlineG, outlineB);
    }

    /// <summary>
    /// カテゴリのコンフィグの取得
    /// </summary>
    public static Config GetKindConfig(int labelkind)
    {
        return GetConfig(m_kindConfig, labelkind);
    }

    /// <summary>
    /// 状態のコンフィグの設定
    /// </summary>
    public static void SetIconConfig(int labelicon, int fontsize, byte textR, byte textG, byte textB, byte outlineR, byte outlineG, byte outlineB)
    {
        if (m_iconConfig == null)
        {
            m_iconConfig = new Dictionary<int, Config>();
        }
        SetConfig(m_iconConfig, labelicon, fontsize, textR, textG, textB, outlineR, outlineG, outlineB);
    }

    /// <summary>
    /// 状態のコンフィグの取得
    /// </summary>
    public static Config GetIconConfig(int labelicon)
    {
        return GetConfig(m_iconConfig, labelicon);
    }

    /// <summary>
    /// 読み込み開始
    /// </summary>
    void Load()
    {
        // Loads only once. Unload nulls the lists, so a later Load requests everything again.
        if (m_listAB == null)
        {
            m_listAB = new List<nguiObject>();
            m_listAB.Add(LoadObject(BigLabelFile));
            m_listAB.Add(LoadObject(LabelFile));
            m_listAB.Add(LoadObject(EventLabelFile));
            m_listAB.Add(LoadObject(UnknownIconFile));
            m_listAB.Add(LoadObject(ProduceIconFile));
        }
        if (m_listSprite == null)
        {
            m_listSprite = new List<string>();
            m_listSprite.Add(LoadSprite(GetUnknownIconFile(eUNKNOWNICON.ship)));
            m_listSprite.Add(LoadSprite(GetUnknownIconFile(eUNKNOWNICON.@event)));
            m_listSprite.Add(LoadSprite(GetUnknownInfoFile(eUNKNOWNICON.ship)));
            m_listSprite.Add(LoadSprite(GetUnknownInfoFile(eUNKNOWNICON.@event)));
            m_listSprite.Add(LoadSprite(GetLabelIconFile(2)));
            // Loads the base icon plus its "b", "c" and "e" variants, for example "point_icon03b".
            // Ids 2, 4 and 5 resolve to the same name as id 3, so that sprite gets several
            // entries, and Unload releases each entry once.
            string icon3 = GetLabelIconFile(3);
            m_listSprite.Add(LoadSprite(icon3));
            m_listSprite.Add(LoadSprite(icon3 + "b"));
            m_listSprite.Add(LoadSprite(icon3 + "c"));
            m_listSprite.Add(LoadSprite(icon3 + "e"));
            m_listSprite.Add(LoadSprite(GetLabelIconFile(4)));
            m_listSprite.Add(LoadSprite(GetLabelIconFile(5)));
            m_listSprite.Add(LoadSprite(GetLabelIconFile(7)));
            m_listSprite.Add(LoadSprite(GetClearInfoFile(false)));
            m_listSprite.Add(LoadSprite(GetClearInfoFile(true)));
        }
    }

    /// <summary>
    /// 読み込み解除
    /// </summary>
    void Unload()
    {
        // Releases the labels first, then the prefab assets, then the sprites, and nulls each
        // list.
        if (m_listObjUI != null)
        {
            foreach (euiMapObj objUI in m_listObjUI)
            {
                if (objUI != null)
                {
                    objUI.Unload();
                }
            }
            m_listObjUI.Clear();
            m_listObjUI = null;
        }
        if (m_listAB != null)
        {
            foreach (nguiObject ab in m_listAB)
            {
                if (ab != null)
                {
                    ab.Unload();
                }
            }
            m_listAB.Clear();
            m_listAB = null;
        }
        if (m_listSprite != null)
        {
            for (int i = m_listSprite.Count - 1; 0 <= i; i--)
            {
                UnloadSprite(m_listSprite[i]);
            }
            m_listSprite.Clear();
            m_listSprite = null;
        }
    }


    /// <summary>
    /// マップアイコンの作成
    /// </summary>
    public euiMapObj CreateObjUI(objUnit unit, int icon = 0)
    {
        // A missing unit, map or kind returns null and creates nothing.
        objMap map = ((unit != null) ? unit.GetMap() : null);
        objKind kind = ((unit != null) ? unit.GetKind() : null);
        if (unit == null || map == null || kind == null)
        {
            return null;
        }

        euiMapObj objUI = AddLayout<euiMapObj>();
        objUI.gameObject.name = map.id;

        if (m_listObjUI == null)
        {
            m_listObjUI = new List<euiMapObj>();
        }
        m_listObjUI.Add(objUI);

        if (map != null)
        {
            objUI.SetEvent(map.id);
            objUI.labelid = map.labelid;
            objUI.lodMin = map.GetLabelMin();
            objUI.lodMax = map.GetLabelMax();
            objUI.labelkind = map.labelkind;
        }

        // CROWD labels use the big prefab, EVENT labels use the event prefab, and every other kind
        // uses the normal label.
        switch ((eLABELKIND)map.labelkind)
        {
            case eLABELKIND.CROWD:
                objUI.LoadLabel(BigLabelFile);
                break;
            case eLABELKIND.EVENT:
                objUI.LoadLabel(EventLabelFile);
                break;
            default:
                objUI.LoadLabel(LabelFile);
                break;
        }
        objUI.labelIcon = icon;
        // Each label starts hidden with no display flags. The per-frame UpdateObjUI decides later
        // whether it appears.
        objUI.dispFlag = euiMapObj.eDispFlag.None;
        objUI.DispOff();

        // Creates an empty child under the unit, raised by kind.labeloffset. It becomes objTrans,
        // which the LOD distance check and the label's screen position use.
        GameObject offsetObj = new GameObject("labeloffset");
        Transform offset = offsetObj.transform;
        uiUtil.SetParent(offset, unit.transform);
        // 表示位置だけずらして、スクリーン位置を計算できるようにする。
        offset.localPosition = new Vector3(0, kind.labeloffset, 0);
        objUI.objTrans = offset;

        return objUI;
    }

    /// <summary>
    /// マップアイコンの削除
    /// </summary>
    public void DeleteObjUI(euiMapObj objUI)
    {
        if (objUI != null)
        {
            if (m_listObjUI != null)
            {
                m_listObjUI.Remove(objUI);
            }
            // Removes the label from the update list before unloading it, so later update passes
            // no longer visit it.
            objUI.Unload();
        }
    }

    /// <summary>
    /// イベント用の表示
    /// </summary>
    public void DispEvents()
    {
        // m_eventVisible only affects labels of the EVENT kind.
        m_eventVisible = true;
    }

    /// <summary>
    /// イベント用の非表示
    /// </summary>
    public void DispOffEvents()
    {
        m_eventVisible = false;
    }

    /// <summary>
    /// アニメ中かどうか
    /// </summary>
    public override bool IsPlay()
    {
        if (m_listObjUI != null)
        {
            for (int i = m_listObjUI.Count - 1; 0 <= i; i--)
            {
                if (m_listObjUI[i].IsPlay())
                {
                    return true;
                }
            }
        }
        return false;
    }


    /// <summary>
    /// マップアイコンの更新
    /// </summary>
    void UpdateObjUI()
    {
        if (m_listObjUI != null)
        {
            // LOD更新			
            if (m_lod == null)
            {
                // Created lazily and refreshed once before the loop, so every label in a pass is
                // judged against the same camera values.
                m_lod = new euiMapObjLOD();
            }
            m_lod.UpdateInfo();

            // 拡張状態の状態管理
            m_changed = !(m_isNavi == SingletonMonoBehaviour<nguiMng>.instance.IsDispScene<euiObjInfo>());
            if (m_changed)
            {
                m_isNavi = !m_isNavi;
            }

            bool isMap = (Earth.UI.SceneMode == eUISceneMode.Map);
            // Labels can only show while the scene is visible and the UI is in Map mode.
            this.objVisible = this.m_visible && isMap;

            int labelCount = m_listObjUI.Count;

            for (int i = 0; i < labelCount; i++)
            {
                UpdateObjUI(m_listObjUI[i]);
            }

            // Reset after the loop so that the new m_isNavi is pushed to labels in one pass only.
            m_changed = false;
        }
    }

    /// <summary>
    /// マップアイコンの更新
    /// </summary>
    public void UpdateObjUI(euiMapObj objUI)
    {
        if (objUI != null)
        {
            bool isVisible = this.objVisible;

            if (isVisible && objUI.labelkind == (int)eLABELKIND.EVENT)
            {
                // Event labels also need the event display switch on and the TUTORIAL flag set.
                isVisible = m_eventVisible && Earth.User.FlagIsOn(eFLAGID.TUTORIAL);
            }

            // 拡張状態が変わったら反映
            if (m_changed)
            {
                // Pushes the new state and refreshes the label only on the pass where it changed.
                objUI.isNavi = m_isNavi;
                objUI.UpdateDisp();
            }

            // 拡張状態より前にLODをかませる
            objUI.UpdateObjUI(m_lod, isVisible);
        }
    }

    /// <summary>
    /// Reset管理クラス
    /// </summary>
    public class ResetableUtil : Resetable
    {
        // シーン開始終了コールバック
        public override void OnStartScene_Impl()
        {
            // Starts each scene with no configs, so stale styles from an earlier scene are not
            // reused.
            m_kindConfig = null;
            m_iconConfig = null;
        }

        public override void OnEndScene_Impl()
        {
            Dictionary<int, Config> dict;

            dict = m_kindConfig;
            if (dict != null)
            {
                dict.Clear();
            }

            dict = m_iconConfig;
            if (dict != null)
            {
                dict.Clear();
            }

            m_kindConfig = null;
            m_iconConfig = null;
        }
    }

    /// <summary>
    /// コンフィグ
    /// </summary>
    public class Config
    {
        /// <summary>
        /// Set by SetConfig from the byte RGB values given to SetKindConfig or SetIconConfig.
        /// </summary>
        public int fontSize;
        public nguiColor textColor;
        public nguiColor outlineColor;
    }
}
