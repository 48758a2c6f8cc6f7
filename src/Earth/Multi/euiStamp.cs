/*
 * Shows stamp pop-ups over the party slot of the user who sent them. SceneMain loads the stamp
 * prefab, waits for it, and ends the scene if loading fails. Otherwise Init builds a hidden
 * template under the scene. StampPlay clones that template for each request into one shared
 * container, unless one of several screens is open, and sets its sprite, position, animation and
 * sound from the stamp master entry. The animation callback releases the sprite and destroys the
 * clone. StampDispOff, also reachable through the static Stamp class, removes the container with
 * every pop-up still in it.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;		// HashSet

/// <summary>
/// Shows stamp pop-ups above the party member who sent them; each pop-up is a copy of the loaded
/// prefab that destroys itself when its animation ends.
/// </summary>
public class euiStamp : euiScene
{
	#region member

	/// <summary>
	/// Loaded prefab handle; after Init its instance is the hidden template that StampPlay clones,
	/// and FinalizeScene releases it through Unload.
	/// </summary>
	nguiObject m_StampUi;
	/// <summary>
	/// Template transform, set by Init; stays null until Init has run.
	/// </summary>
	Transform mTrans;
    /// <summary>
    /// Pop-up container; null until the first shown stamp and again after StampDispOff.
    /// </summary>
    GameObject dispObject = null;

    /// <summary>
    /// Animation names registered on the template and on every pop-up; the template idles on
    /// "idle_out".
    /// </summary>
    string[] StampAnim = new string[]
    {
        "open", "close",
		"idle", "idle_out",
        "open0", "open2", "open3", "open4", "open5", "open6",
	};

	public Transform cachedTransform { get { return mTrans; } }

    /// <summary>
    /// Non-null while DispWait runs, so SetVisible neither starts it twice nor leaves it running
    /// after hiding.
    /// </summary>
    IEnumerator m_DispWaitCor = null;
    #endregion

    #region menber function

    // 破棄処理
    protected override void FinalizeScene()
	{
		Unload();
	}

    // 初期化処理　リソースロード 
	protected override IEnumerator SceneMain()
	{
        m_transform.localScale = new Vector3(uiUtil.screenScale, uiUtil.screenScale, uiUtil.screenScale);
        // Cleared first so DispWait keeps waiting until loading and Init have finished.
        isInit = false;

        Load();

        if (m_StampUi.isLoaded == false)
        {
            yield return this.WaitLoadObject(m_StampUi);
        }

        if (m_StampUi.isError)
        {
            // On a load error Init is skipped, so isInit stays false.
            this.EndScene();
            yield break;
        }

        Init();

        isInit = true;
    }
    
    // 表示切り替え
    protected override void SetVisible(bool visible)
    {
        // Repeated calls with the same value do nothing, so the wait coroutine is not restarted.
        if(m_visible == visible)
        {
            return;
        }
        m_visible = visible;

        if (visible)
        {
            ChangeLoadPriority(m_StampUi);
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
                CoroutineMng.Stop(m_DispWaitCor);
                m_DispWaitCor = null;
            }
            DispOffWait();
        }
    }

    // 表示待ち
    IEnumerator DispWait()
    {
        // 準備完了する
        while (isInit == false)
        {
            yield return null;
        }

        // Cleared so a later SetVisible(true) can start a fresh wait.
        m_DispWaitCor = null;
    }

    // 表示OFF待ち
    void DispOffWait()
    {
		// Hides only the template; pop-ups under dispObject are left as they are.
		uiUtil.SetActive(mTrans, false);
    }
    #endregion

    #region public function
    public override bool IsActive()
    {
        // Reports the template's active state, not whether any pop-up is showing.
        return uiUtil.IsActive(m_StampUi);
    }
    #endregion

    #region private function
	// リソースロード
    void Load()
    {
        // The null check keeps a second SceneMain run from loading the prefab again.
        if (m_StampUi == null)
        {
            m_StampUi = LoadObject("Multi_Stamp_UI");
        }
    }
	// リソース破棄
    void Unload()
    {
        DestroyObject(ref m_StampUi);
    }

	// 初期化
	void Init()
	{
        //本体オブジェクト
		m_StampUi.Instantiate(gameObject);
		// stampRoot and mTrans both refer to the template's transform.
		Transform stampRoot = mTrans = m_StampUi.transform;
        stampRoot.localPosition = new Vector3( 0.0f, 0.0f );

        uiUtil.SetActive(stampRoot, false);
        
		//アニメーション登録
        uiUtil.InitAnim(stampRoot, StampAnim);
		uiUtil.PlayAnim(stampRoot, "idle_out");

        // Hidden on the template so that every clone starts with the page label and select marker
        // off.
        uiUtil.SetActive(uiUtil.FindGameObject(stampRoot, "Offset/Slot_Frame/Label_Page"), false);
        uiUtil.SetActive(uiUtil.FindGameObject(stampRoot, "Offset/Slot_Select"), false);

    }
	#endregion

	// スタンプ再生(IDより直接検索)
	public void StampPlay( string userCode, string id)
	{
		// The pop-up is suppressed while any of the screens below is open.
		bool dispFlg = true;

		// 食材リセット
		euiMultiFoodResetting foodReset = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiMultiFoodResetting>();
		if(foodReset != null)
		{
			dispFlg = false;
		}
		// アイテム選択所
		euiDungeonItemSelect itemSelect = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiDungeonItemSelect>();
		if(itemSelect != null)
		{
			dispFlg = false;
		}
		// パーティダイアログ
		euiMultiReady multiReady = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiMultiReady>();
		if(multiReady != null)
		{
			dispFlg = false;
		}
		// 簡易ダンジョン詳細
		euiDungeonDetail dungeonDetail = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiDungeonDetail>();
		if(dungeonDetail != null)
		{
			dispFlg = false;
		}
        // メンバー表示
        euiMemberView memberView = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiMemberView>();
        if (memberView != null)
        {
            dispFlg = false;
        }

        if (dispFlg)
		{
            // All pop-ups share one container, created lazily, so StampDispOff can remove them
            // together.
            if (dispObject == null)
            {
            	dispObject = new GameObject("Stamp");
            	dispObject.transform.parent = this.trans;
            	dispObject.transform.localPosition = new Vector3( 0.0f, 0.0f, 0.0f );
                dispObject.transform.localScale = m_StampUi.gameObject.transform.localScale;
            }

			// 生成
			GameObject popup = GameObject.Instantiate(m_StampUi.gameObject);
			if(popup != null)
			{
                // 親に置く
				popup.transform.parent = dispObject.transform;
				popup.transform.localPosition = new Vector3( 0.0f, 0.0f, 0.0f );
                popup.transform.localScale = m_StampUi.gameObject.transform.localScale;
                // データ取得
				entityEmotionalStampMast mast = SingletonMonoBehaviour<dbEmotionalStampMast>.instance.Get(id);

                //画像ロード
                LoadSprite(id);
                // The sprite loaded just above is released in AnimCallBack once this pop-up's
                // animation ends.
                uiUtil.SetSprite(popup.transform, "Offset/Slot_Frame", mast.fileName);

				// アニメ登録
				uiUtil.InitAnim( popup.transform, StampAnim);

                // 座標指定
                int memberIndex = 0;
                // memberIndex stays 0 when the sender is in none of the four slots. Example: a
                // match on member 3 gives i = 2, so the pop-up uses the third table entry.
                for (int i = 0; i < 4; i++)
                {
                    // Party 1, member numbers 1 to 4 map to slot indexes 0 to 3 of the position
                    // tables.
                    entityMember member = SingletonMonoBehaviour<dbMember>.instance.GetMember(1, 1 + i);
                    if ((member != null)&&(member.userid == userCode))
                    {
                        memberIndex = i;
                        break;
                    }
                }
                // Battle and lobby use different position tables for the same slot index.
                if (SubPartyUI.IsActiveWindow(1))
                {
                    // Keeps the existing z and replaces only x and y.
                    popup.transform.localPosition = new Vector3(GAMEDEFINE.STAMP_BATTLE_X[memberIndex], GAMEDEFINE.STAMP_BATTLE_Y, popup.transform.localPosition.z);
                }
                else
                {
                    popup.transform.localPosition = new Vector3(GAMEDEFINE.STAMP_LOBBY_X[memberIndex], GAMEDEFINE.STAMP_LOBBY_Y, popup.transform.localPosition.z);
                }

                //コールバック登録
                uiUtil.RegisterAnimCallBack(popup.transform, AnimCallBack);

                // アニメ再生
                uiUtil.PlayAnim(popup, mast.anim);

				// SE再生
				if(string.IsNullOrEmpty(mast.seId) == false)
				{
					SingletonMonoBehaviour<SoundMng>.instance.PlaySE(mast.seId,mast.delayTime, -1.0f);
				}
			}
		}
	}

	// アニメーションコールバック
	void AnimCallBack(GameObject popup, string anim)
	{
        // The anim name is ignored; any callback releases the frame sprite and destroys that
        // pop-up.
        EarthUISprite spr = uiUtil.FindComponent<EarthUISprite>(popup.transform, "Offset/Slot_Frame");
        UnloadSprite(spr);
        GameObject.Destroy(popup);
	}

    //スタンプ表示OFF
    public void StampDispOff()
    {
        if (dispObject != null)
        {
            // Deactivated first because Destroy only takes effect at the end of the frame, so the
            // pop-ups vanish at once.
            dispObject.SetActive(false);
            GameObject.Destroy(dispObject);
            // Reset so the next StampPlay creates a new container.
            dispObject = null;
        }
    }
}





namespace Earth.Multi
{
	/// <summary>
	/// Static entry point so callers need not find the euiStamp scene themselves.
	/// </summary>
	public static class Stamp
	{
		//スタンプ表示OFF
		public static void StampDispOff()
		{
			// When no euiStamp scene is found, nothing happens.
			euiStamp ins = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiStamp>();
			if(ins != null)
			{
				ins.StampDispOff();
			}
		}
	}
}
