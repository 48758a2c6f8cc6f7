/*
 * Shows a rendered preview texture of one or more items on the Render_Test UI object, with two
 * shine effects drawn in front of it and behind it. SceneMain loads all three objects and
 * instantiates them, and DispWait shows them once isInit is set. UpdateFutureInfo starts
 * UpdateRenderTexture, which shrinks the panel to zero scale, has AvatarMng build a new texture
 * and waits until it is rendered. It then assigns the texture to the panel's UITexture and
 * restores the scale. Only one update runs at a time, and m_PendingIdList lets an update cut off
 * by hiding restart on the next show.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// ガチャシーン:特徴.
/// </summary>
public class euiGacyaFeature : euiScene
{
	private nguiObject m_FeatureUi;
	private Transform mTrans;
	private nguiObject m_efShine1;
	private nguiObject m_efShine2;

	private IEnumerator m_DispWaitCor;
	private IEnumerator m_UpdateCor;
	private IEnumerator m_UpdateWaitCor;
	/// <summary>
	/// Set when an update starts and cleared when it finishes; still non-null after a hide means
	/// the update was interrupted.
	/// </summary>
	private List<string> m_PendingIdList;
    
    public Transform cachedTransform{ get {return mTrans;} }
    
	//----------------------
	//シーン終了
	protected override void FinalizeScene()
	{
		Unload();
	}
	
	//シーンメイン
	protected override IEnumerator SceneMain()
	{
		{
			m_transform.localScale = new Vector3
				(
					uiUtil.screenScale,
					uiUtil.screenScale,
					uiUtil.screenScale
			        );
		}
		
		isInit = false;
			
		Load();

		if (!m_FeatureUi.isLoaded)
		{
			yield return WaitLoadObject(m_FeatureUi);
		}

		if (!m_efShine1.isLoaded)
		{
			yield return WaitLoadObject(m_efShine1);
		}
		
		if (!m_efShine2.isLoaded)
		{
			yield return WaitLoadObject(m_efShine2);
		}

		// Only the feature UI's error ends the scene; the shine effects are not checked.
		if (m_FeatureUi.isError)
		{
			EndScene();
			yield break;
		}
		
		Init();
		InitEffect();
		
		isInit = true;
	}
	
	//表示切替
	protected override void SetVisible(bool visible)
	{
		if (m_visible == visible) return;
		
		m_visible = visible;
		

		if(visible)
		{
			this.ChangeLoadPriority(m_FeatureUi);//ロードの優先順を戻す
			this.ChangeLoadPriority(m_efShine1);//ロードの優先順を戻す
			this.ChangeLoadPriority(m_efShine2);//ロードの優先順を戻す

			if (m_DispWaitCor == null)
			{
				m_DispWaitCor = DispWait();
				CoroutineMng.Start(m_DispWaitCor);
			}
			// Restarts an update that a previous hide interrupted.
			if (m_PendingIdList != null && m_UpdateCor == null)
			{
				m_UpdateCor = UpdateRenderTexture(m_PendingIdList);
				CoroutineMng.Start(m_UpdateCor);
			}
		}
		else
		{
			// The inner wait is stopped along with the update that started it, so neither resumes
			// while hidden.
			if (m_UpdateWaitCor != null)
			{
				CoroutineMng.Stop(m_UpdateWaitCor);
				m_UpdateWaitCor = null;
			}
			if (m_UpdateCor != null)
			{
				CoroutineMng.Stop(m_UpdateCor);
				m_UpdateCor = null;
			}
			if(m_DispWaitCor != null)
			{
				CoroutineMng.Stop(m_DispWaitCor);
				m_DispWaitCor = null;
			}
			DispOffWait();
		}
	}
	
	private IEnumerator DispWait()
	{
		while(!isInit)
		{
			yield return null;
		}

		uiUtil.SetActive(mTrans, true);
		uiUtil.SetActive(m_efShine1, true);
		uiUtil.SetActive(m_efShine2, true);
		m_DispWaitCor = null;
	}
	
	private void DispOffWait()
	{
		uiUtil.SetActive(mTrans, false);
		uiUtil.SetActive(m_efShine1, false);
		uiUtil.SetActive(m_efShine2, false);
	}
	
	/// <summary>
	/// 表示判定.
	/// </summary>
	public override bool IsActive()
	{
		return uiUtil.IsActive(m_FeatureUi);
	}
	
	//ロード
	private void Load()
	{
		if(m_FeatureUi == null)
		{
			m_FeatureUi = LoadObject("Render_Test");
		}
		if(m_efShine1 == null)
		{
			m_efShine1 = LoadObject("ef_Shop_Chest_ItemShine1");
		}
		if(m_efShine2 == null)
		{
			m_efShine2 = LoadObject("ef_Shop_Chest_ItemShine2");
		}
	}
	
	//アンロード
	//シーンの終了時に呼ばれる
	private void Unload()
	{
		DestroyObject (ref m_FeatureUi);
		DestroyObject (ref m_efShine1);
		DestroyObject (ref m_efShine2);

		// The item texture held by AvatarMng is released along with the prefabs.
		AvatarMng.instance.DestroyItemTexture();
	}
	
	//初期化
	private void Init()
	{
		m_FeatureUi.Instantiate(base.gameObject);
		Transform ub = mTrans = m_FeatureUi.transform;
		
		uiUtil.SetActive(ub, false);
	}

	/// <summary>
	/// ウィンドウサイズを合わせる
	/// </summary>
	/// <param name="cnt">個数</param>
	public void FitWin(int cnt)
	{
		// Example: cnt 1 puts the panel at y -40 and both shines at y -25; any other count uses
		// -85 and -75.
		if(m_FeatureUi == null || m_efShine1 == null || m_efShine2 == null)
		{
			return;
		}

		if(cnt == 1)
		{
			m_FeatureUi.transform.localPosition = new Vector3(50, -40);
			m_efShine1.transform.localPosition = new Vector3(-90, -25);
			m_efShine2.transform.localPosition = new Vector3(-90, -25);
		}
		else
		{
			m_FeatureUi.transform.localPosition = new Vector3(50, -85);
			m_efShine1.transform.localPosition = new Vector3(-90, -75);
			m_efShine2.transform.localPosition = new Vector3(-90, -75);
		}
	}

	private void InitEffect()
	{
		m_efShine1.Instantiate(base.gameObject);
		m_efShine2.Instantiate(base.gameObject);

		uiUtil.SetActive(m_efShine1, false);
		uiUtil.SetActive(m_efShine2, false);

		int rq = euiSceneRenderQueue.GetDefault< euiGacyaFeature >();
		// Shine1 is queued 50 above this scene's default render queue and shine2 50 below it.
		EffectUtil.SetRenderQueue(m_efShine1.transform, rq + 50);
		EffectUtil.SetRenderQueue(m_efShine2.transform, rq - 50);
	}

	/// <summary>
	/// 未来の装備情報の更新(武器、単品)
	/// </summary>
	public void UpdateFutureInfo(string equipId)
	{
		List<string> idList = new List<string>();
		idList.Add(equipId);
		
		// Requests made while an update is running are dropped, not queued.
		if(m_UpdateCor == null)
		{
			m_UpdateCor = UpdateRenderTexture(idList);
			CoroutineMng.Start(m_UpdateCor);
		}
	}

	/// <summary>
	/// 未来の装備情報の更新(複数、セット)
	/// </summary>
	public void UpdateFutureInfo(List<string> idList)
	{
		if(m_UpdateCor == null)
		{
			m_UpdateCor = UpdateRenderTexture(idList);
			CoroutineMng.Start(m_UpdateCor);
		}
	}

	private IEnumerator UpdateRenderTexture(List<string> idList)
	{
		m_PendingIdList = idList;
		// Hides the panel by scaling it to zero while the old texture is destroyed and a new one
		// is built.
		CloseRenderTex();
		
		AvatarMng.instance.DestroyItemTexture();

		RenderTexture render_tex = null;

		// One id uses the single-item texture with a weapon flag; several ids, or an empty list,
		// go to CreateItemsTexture.
		if(idList.Count == 1)
		{
			string item_id = Earth.Item.GetItemId(idList[0]);
			render_tex = AvatarMng.instance.CreateItemTexture(item_id, AvatarUtil.IsWeapon(item_id), true);
		}
		else
		{
			string[] itemIds = new string[idList.Count];

			for(int i = 0; i < idList.Count; i++)
			{
				itemIds[i] = Earth.Item.GetItemId(idList[i]);
			}
			
			render_tex = AvatarMng.instance.CreateItemsTexture(itemIds);
		}

		if(m_UpdateWaitCor == null)
		{
			m_UpdateWaitCor = UpdateWaitRenderTexture();
			yield return CoroutineMng.Start(m_UpdateWaitCor);
		}

		// The UITexture is expected on the panel's root transform.
		UITexture ui_tex = mTrans.GetComponent<UITexture>();
		
		if(ui_tex != null)
		{
			ui_tex.mainTexture = render_tex;
		}

		OpenRenderTex();

		m_PendingIdList = null;
		m_UpdateCor = null;
	}

	private IEnumerator UpdateWaitRenderTexture()
	{
		while( !AvatarMng.instance.IsItemTextureRendered() )
		{
			yield return null;
		}
		
		m_UpdateWaitCor = null;
	}
	
	private void OpenRenderTex()
	{
		mTrans.transform.localScale = new Vector3(1, 1, 1);
	}
	
	private void CloseRenderTex()
	{
		mTrans.transform.localScale = new Vector3(0, 0, 0);
	}

	/// <summary>
	/// アバターモデルテクスチャのアップデート中か判定
	/// </summary>
	public bool IsUpdateRenderTexture()
	{
		// True from the moment an update starts until its texture has been assigned.
		return (m_UpdateCor != null);
	}
}
