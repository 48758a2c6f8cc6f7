/*
 * Scene that shows one dungeon's detail window and stacks the detail list on top of it. SceneMain
 * scales the root, loads the window prefab and the ObjIcon sprite, waits for both, and then runs
 * Init and sets isInit. SetVisible(true) starts DispWait, which darkens the background, waits for
 * isInit, fills the header from Dungeon and ObjIcon, plays "open" and opens euiDungeonDetailList
 * with the same Dungeon. SetVisible(false) stops a pending DispWait, and DispOffWait closes the
 * list, clears Dungeon and fades back in. ObjIcon must be set before SceneMain runs, and Dungeon
 * before the scene is shown.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Earth.DungeonUI;

/// <summary>
/// クエスト詳細
/// </summary>
public class euiDungeonDetail : euiScene
{
    /// <summary>
    /// ダンジョン詳細Ｕｉ
    /// </summary>
    private nguiObject m_DetailUi = null;

    /// <summary>
    /// トランスフォーム
    /// </summary>
    private Transform mTrans;

    /// <summary>
    /// Returns null until Init has instantiated the window.
    /// </summary>
    public Transform cachedTransform { get { return mTrans; } }

    /// <summary>
    /// 表示用ダンジョンデータ
    /// </summary>
    public entityDungeon Dungeon { get; set; }


    /// <summary>
    /// 施設アイコン
    /// </summary>
    public string ObjIcon { get; set; }

    /// <summary>
    /// 終了時のアクション
    /// </summary>
    public Action<GameObject> OnEndAction = null;

    /// <summary>
    /// ロードされたスプライト
    /// </summary>
    private List<string> m_nguiSpriteList = new List<string>();

    /// <summary>
    /// Releases the window prefab and every sprite recorded in m_nguiSpriteList.
    /// </summary>
    protected override void FinalizeScene()
    {
        Unload();
    }

    /// <summary>
    /// initialize scene
    /// </summary>
    protected override IEnumerator SceneMain()
    {
        this.m_transform.localScale = new Vector3(uiUtil.screenScale, uiUtil.screenScale, uiUtil.screenScale);
        // Cleared first so that DispWait keeps waiting until loading and Init have finished.
        isInit = false;

        Load();

        if (!m_DetailUi.isLoaded)
        {
            yield return WaitLoadObject(m_DetailUi);
        }

        // Iterates over a copy, because a List changed during foreach would throw while this
        // coroutine is suspended between waits.
        List<string> tmp = new List<string>(m_nguiSpriteList);
        foreach (string spr in tmp)
        {
            if (!IsLoadedSprite(spr))
            {
                yield return WaitLoadSprite(spr);
            }
        }

        // After a load error, Init is skipped and the scene ends itself.
        if (m_DetailUi.isError)
        {
            EndScene();
            yield break;
        }
      

        Init();

        isInit = true;
    }

    /// <summary>
    /// Holds the running DispWait, or null when none is running; this keeps a second show from
    /// starting another one and lets a hide stop it.
    /// </summary>
    private IEnumerator m_DispWaitCor = null;
  

    /// <summary>
    /// set visible
    /// </summary>
    /// <param name="visible"></param>
    protected override void SetVisible(bool visible)
    {
        // change visible.
        if (m_visible == visible) { return; }
        // The early return above means repeated calls with the same value do nothing.
        m_visible = visible;

        if (visible)
        {
            this.ChangeLoadPriority(m_DetailUi);

            if (m_DispWaitCor == null)
            {
                m_DispWaitCor = DispWait();
                CoroutineMng.Start(m_DispWaitCor);
            }
        }
        else
        {
            if (m_DispWaitCor != null)
            {
                // Stopped before DispOffWait, so that a DispWait still waiting on isInit cannot
                // open the list after the window is hidden.
                CoroutineMng.Stop(m_DispWaitCor);
                m_DispWaitCor = null;
            }
            DispOffWait();
        }
    }

    /// <summary>
    /// 表示
    /// </summary>
    /// <returns></returns>
    private IEnumerator DispWait()
    {
        // フィールドで背景を暗くする
        nguiMng.instance.FadeOut(this, 1.0f, 0.375f);

        // Polls once per frame until SceneMain has run Init.
        while (!this.isInit)
        {
            yield return null;
        }

        // Dungeon must be set by now, because UpdateDungeonInfo reads its caption.
        this.UpdateDungeonInfo();

        uiUtil.PlayAnim(mTrans, "open");
        

        // ダンジョン詳細一覧画面を表示
        euiDungeonDetailList SceneList = nguiMng.instance.AddMissingScene<euiDungeonDetailList>(-1);

        if (SceneList != null)
        {
            // ダンジョン詳細の上に表示するようオフセットをあてる
            SceneList.renderQueue = this.renderQueue + 100;
            // The list receives the same entityDungeon reference, not a copy.
            SceneList.Dungeon = this.Dungeon;
            SceneList.StartScene();
            SceneList.Disp();
        }

        // Cleared on completion so the next SetVisible(true) can start a fresh coroutine.
        m_DispWaitCor = null;
    }

    private void DispOffWait()
    {
        // ダンジョン詳細一覧画面を終了
        euiDungeonDetailList SceneList = nguiMng.instance.GetScene<euiDungeonDetailList>();

        if (SceneList != null)
        {
            SceneList.EndScene();
        }

        uiUtil.PlayAnim(mTrans, "close");
        // Dungeon is cleared on every hide, so the caller has to set it again before the next
        // show.
        this.Dungeon = null;
        uiUtil.SetActive(mTrans, false);
        // Pairs with the FadeOut that DispWait started.
        nguiMng.instance.FadeIn(this, 0.375f);
    }

    /// <summary>
    /// 画面の起動チェック
    /// </summary>
    /// <returns>true if window is active</returns>
    public override bool IsActive()
    {
        return uiUtil.IsActive(m_DetailUi);
    }

  

    /// <summary>
    /// load
    /// </summary>
    void Load()
    {
        // The prefab is requested only once per scene instance, while the icon sprite goes through
        // LoadSpriteAndAddList on each Load.
        if (m_DetailUi == null)
        {
            m_DetailUi = LoadObject("Dungeon_Dtl_Window");
        }

        LoadSpriteAndAddList(ObjIcon);
    }

    /// <summary>
    /// unload
    /// </summary>
    void Unload()
    {
        DestroyObject(ref m_DetailUi);
        UnloadSprites(ref m_nguiSpriteList);
    }

    /// <summary>
    /// スプライトをロードしてリストに存在していなければ加えます。
    /// </summary>
    /// <param name="spritename">スプライト名</param>
    void LoadSpriteAndAddList(string spritename)
    {
        // Null or empty names are ignored, and a name already in the list is not loaded a second
        // time.
        if (!string.IsNullOrEmpty(spritename))
        {
            // Rebuilds the list when it is null, so sprites can be recorded again after it has
            // been cleared.
            if (m_nguiSpriteList == null)
            {
                m_nguiSpriteList = new List<string>();
            }

            if (!m_nguiSpriteList.Contains(spritename))
            {
                LoadSprite(spritename, 10);
                m_nguiSpriteList.Add(spritename);
            }
        }
    }

    void Init()
    {
        m_DetailUi.Instantiate(gameObject);

        // From here on mTrans points at the instantiated window, and every child path below is
        // resolved from it.
        Transform trans = mTrans = m_DetailUi.transform;

        // The window starts inactive, and DispOffWait sets it inactive again on hide.
        uiUtil.SetActive(trans, false);

        uiUtil.SetActive(trans, "Offset/Head_Paper/Icon_Btn", false);
        uiUtil.SetActive(trans, "Offset/Window_out/Clear", false);

        FitWin(trans);

        // A tap on the close button goes to OnTouchBack, which hands it to OnEndAction.
        euiButton.AddTouchEventOnce(trans, "Offset/Window_out/Close_Button", OnTouchBack);
        euiButton.SetBackButton(trans, "Offset/Window_out/Close_Button");

        uiUtil.SetActive(trans, "Offset/Head_Paper", true);

        uiUtil.SetActive(trans, "Offset/Head_set", false);

        uiUtil.InitAnim(trans, "idle_out", "open", "close");

        uiUtil.SetActive(trans, "Offset/Plate/Info_Bossdrop/DropUp_Set", false);
    }

    /// <summary>
    /// 画面サイズにあわせる
    /// </summary>
    /// <param name="trans"></param>
    void FitWin(Transform trans)
    {
        // Puts the window at a fixed position and gives Window_out a fixed height of 1440, keeping
        // its current width.
        trans.localPosition = new Vector3(0, 430f);
        // 下の余りを減らす
        EarthUISprite sprite = euiLayoutBase.FindComponent<EarthUISprite>(trans, "Offset/Window_out");

        if (sprite != null)
        {
            sprite.SetDimensions(sprite.width, 1440);
        }
    }

    /// <summary>
    /// ダンジョン情報を更新
    /// </summary>
    void UpdateDungeonInfo()
    {
        string DungeonName = Dungeon.caption;

        uiUtil.SetLabelMsg(mTrans, "Offset/Head_Paper/Dg_Label", DungeonName);

        string imgName = ObjIcon;

        // A null ObjIcon shows Icon_Img instead of the facility image.
        if (imgName != null)
        {
            //施設画像
            uiUtil.SetActive(mTrans, "Offset/Head_Paper/Place_Img", true);
            uiUtil.SetActive(mTrans, "Offset/Head_Paper/Icon_Img", false);

            // The sprite is assigned only if Load recorded it, so an ObjIcon set after SceneMain
            // leaves Place_Img visible but without this sprite.
            if (m_nguiSpriteList.Contains(imgName))
            {
                uiUtil.SetSprite(mTrans, "Offset/Head_Paper/Place_Img", imgName);
            }
        }
        else
        {
            //施設画像
            uiUtil.SetActive(mTrans, "Offset/Head_Paper/Place_Img", false);
            uiUtil.SetActive(mTrans, "Offset/Head_Paper/Icon_Img", true);
        }
    }

    void OnTouchBack(GameObject obj)
    {
        // When no OnEndAction is set the tap does nothing; the scene does not end itself here.
        if (OnEndAction != null)
        {
            OnEndAction(obj);
        }
    }
}
