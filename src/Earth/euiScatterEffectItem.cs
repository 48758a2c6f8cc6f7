/*
 * Shows a bag object with open, get and close animations, and has static wrappers in Earth for
 * other code to call. SceneMain loads "Item_Bag" and waits for it. On a load error it ends the
 * scene; otherwise it instantiates the bag hidden, sets up the three animations and registers
 * OnAnimEvent. Open and close calls are counted in m_openCount, so nested opens play the open
 * sound and animation once, and only the last close plays "getclose". When that animation's event
 * arrives, the bag is hidden and the scene ends. Earth.ScatterEffect sends item pickups to the
 * euiScatterEffect scene, picking an effect category from the item id.
 */
using UnityEngine;
using System.Collections;

public class euiScatterEffectItem : euiScene
{
	private nguiObject m_objBag = null;
	/// <summary>
	/// Number of PlayAnimOpen calls not yet matched by a PlayAnimClose; zero means the bag is
	/// closed.
	/// </summary>
	private int m_openCount = 0;
	
	//----------------------------------------
	//	座標
	//----------------------------------------
	private static float BagY { get { return (Earth.TopUI.Menu.IsDisp() ? Earth.TopUI.Menu.GetHeight() * 1.5f : Earth.TopUI.Menu.GetHeight() * 1f) + uiUtil.screenBottom; } }
	/// <summary>
	/// BagY is recomputed on every read, so it follows the menu's current state. Example: scale 1,
	/// menu shown with height 100, screenBottom -400 gives BagY = 150 - 400 = -250, so y = 80 - 250
	/// = -170.
	/// </summary>
	public static Vector3 bagPos { get { return new Vector3(0,80.0f * uiUtil.screenScale + BagY,0); } }
	
	//--------------------------------
	//	シーン
	//--------------------------------
	protected override IEnumerator SceneMain()
	{
		// isInit stays false until Init runs, including when a load error ends the scene early.
		isInit = false;
	
		Load();
		// IsLoaded reports true when m_objBag is null, so this loop only waits on an object that
		// is loading.
		while(!IsLoaded()){ yield return null; }
		if(IsError()){
			EndScene();
			yield break;
		}
		Init();
	}
	
	protected override void FinalizeScene(){
		Unload();
	}

#region // アニメーション
	//--------------------------------
	// ロードする
	//--------------------------------
	public void Load()
	{
		// The guard keeps repeated Load calls from loading a second copy.
		if(m_objBag == null){ m_objBag = LoadObject("Item_Bag"); }
	}
	public void Unload()
	{
		// Nulled so a later Load starts a fresh load.
		if(m_objBag != null){ m_objBag.Unload();  m_objBag = null; }
	}
	public bool IsLoaded()
	{
		if(m_objBag != null && !m_objBag.isLoaded){ return false; }
		return true;
	}
	public bool IsError()
	{
		if(m_objBag != null && m_objBag.isError){ return true; }
		return false;
	}
	private void Init()
	{
		//	トランスフォーム
		if(m_objBag != null && m_objBag.gameObject == null)
		{
			// Instantiating only while gameObject is null keeps a second Init from creating
			// another instance.
			m_objBag.Instantiate(m_transform);
            float scale = uiUtil.screenScale;
			m_objBag.transform.localScale = Vector3.one * scale;
			m_objBag.transform.localPosition = new Vector3(0,BagY);
			
			//	アニメーション
			uiUtil.InitAnim(m_objBag.transform, new string[]{
				"getopen",
				"get",
				"getclose"
			});
			uiUtil.RegisterAnimCallBack(m_objBag.transform, OnAnimEvent);
			
			// The bag starts inactive.
			uiUtil.SetActive(m_objBag, false);
		}
		isInit = true;
	}
	protected override void SetVisible(bool visible)
	{
		// Work is done only when the state changes.
		if(m_visible != visible)
		{
			m_visible = visible;
			UpdateVisible();
		}
	}
	private void UpdateVisible()
	{
		//	非表示
		if(!m_visible)
		{
			// Only hiding is handled here; becoming visible does not activate the bag.
			uiUtil.SetActive(m_objBag, false);
		}
	}
	public override bool IsActive()
	{
		// The bag's active state also serves as the "get animation playing" answer through
		// IsPlayAnimGet.
		return uiUtil.IsActive(m_objBag);
	}
	
	//-------------------
	//	アニメーション関係
	//-------------------
	private void PlayAnim(string tag)
	{
		// With no bag, the tag goes straight to OnAnimEvent, so a close still ends the scene
		// instead of waiting for an event that never arrives.
		if(m_objBag == null)
		{
			//	ないなら即時完了させる
			OnAnimEvent(null, tag);
			return;
		}
		if(m_objBag.transform == null)
		{
			//	ないなら即時完了させる
			OnAnimEvent(null, tag);
			return;
		}
		uiUtil.PlayAnim(m_objBag.transform, tag);
	}
	private void OnAnimEvent(GameObject obj, string tag)
	{
		// Only the close animation's event acts; other tags are ignored.
		if(tag == "getclose")
		{
			if(m_objBag != null && m_objBag.transform != null) uiUtil.SetActive(m_objBag.transform, false);
			EndScene();
		}
	}
#endregion

	//--------------------------------
	//	外部呼び出し用
	//--------------------------------
	public void PlayAnimOpen()
	{
		// Example: open, open, close, close plays the open sound and animation once, and the close
		// only after the second close.
		if(m_openCount == 0){
			SoundMng.instance.PlaySE("seGET_ITEM_OPEN");
			PlayAnim("getopen");
		}
		++m_openCount;
	}
	public void PlayAnimGet()
	{
		PlayAnim("get");
	}
	public void PlayAnimClose()
	{
		// Clamped at zero so an extra close can't go negative; a close with the count already at
		// zero still plays getclose again.
		if(0 < m_openCount){
			--m_openCount;
		}
		if(m_openCount == 0){
			SoundMng.instance.PlaySE("seGET_ITEM_CLOSE");
			PlayAnim("getclose");
		}
	}
	public bool IsPlayAnimGet()
	{
		return IsActive();
	}
}



//--------------------------------------------------
//	
//	外部インターフェイス
//	
//--------------------------------------------------
namespace Earth
{
	public static class ScatterEffectItem
	{
		public static void Load()
		{
			nguiMng.instance.StartMissingScene<euiScatterEffectItem>();
		}
		public static bool IsLoaded()
		{
			euiScatterEffectItem obj = nguiMng.instance.GetScene<euiScatterEffectItem>();
			// A missing scene counts as loaded, so callers waiting on it are not blocked.
			return (obj != null) ? obj.IsLoaded() : true;
		}

		//---------------------------------------------
		//	座標取得
		//---------------------------------------------
		public static Vector3 GetPos()
		{
			return euiScatterEffectItem.bagPos;
		}
	
		//---------------------------------------------
		//	バッグ開くアニメーション開始
		//---------------------------------------------
		public static void PlayAnimOpen()
		{
			// These wrappers do nothing when the scene is not running.
			euiScatterEffectItem obj = nguiMng.instance.GetScene<euiScatterEffectItem>();
			if(obj != null)
			{
				obj.PlayAnimOpen();
			}
		}

		//---------------------------------------------
		//	収納するアニメーション開始
		//---------------------------------------------
		public static void PlayAnimGet()
		{
			euiScatterEffectItem obj = nguiMng.instance.GetScene<euiScatterEffectItem>();
			if(obj != null)
			{
				obj.PlayAnimGet();
			}
		}

		//---------------------------------------------
		//	バッグ閉じるアニメーション開始
		//---------------------------------------------
		public static void PlayAnimClose()
		{
			euiScatterEffectItem obj = nguiMng.instance.GetScene<euiScatterEffectItem>();
			if(obj != null)
			{
				obj.PlayAnimClose();
			}
		}
	
		//---------------------------------------------
		//	収納アニメーション中か
		//---------------------------------------------
		public static bool IsPlayAnimGet()
		{
			euiScatterEffectItem obj = nguiMng.instance.GetScene<euiScatterEffectItem>();
			// With no scene, the get animation is reported as not playing.
			return (obj != null) ? obj.IsPlayAnimGet() : false;
		}
	}
	
	public static class ScatterEffect
	{
		//---------------------------------------------
		//	エフェクト生成
		//---------------------------------------------
		public static void CreateFromUI(euiScatterEffect.Desc desc)
		{
			euiScatterEffect obj = nguiMng.instance.AddMissingScene<euiScatterEffect>();
			if(obj != null)
			{
				obj.CreateFromUI(desc);
			}
		}
		public static void CreateFromUI(string itemId, int num, Vector3 pos)
		{
			// Any id other than the three listed falls through to ITEM.
			euiScatterEffect.eTYPE category = 
				(itemId == "ITMG0001") ? euiScatterEffect.eTYPE.GOLD :
				(itemId == "ITMG0002") ? euiScatterEffect.eTYPE.GEM :
				(itemId == "ITMG0004") ? euiScatterEffect.eTYPE.RANK :
				euiScatterEffect.eTYPE.ITEM;
			CreateFromUI(euiScatterEffect.GenerateDesc.Item.Generate(category, pos, null, itemId, num, null));
		}

		//---------------------------------------------
		//	エフェクト再生中か
		//---------------------------------------------
		public static bool IsPlaying()
		{
			euiScatterEffect obj = nguiMng.instance.GetScene<euiScatterEffect>();
			// With no scene, nothing is reported as playing.
			return (obj == null) ? false : obj.isPlayingEffect;
		}
	}
}
