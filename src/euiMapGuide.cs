/*
 * Shows a map window using a sprite named through Initialize, so Initialize must run before
 * SceneMain loads it. SceneMain loads the window, caches its children through CacheMap, then keeps
 * the window hidden while it scales and shifts it and loads the map sprite. It then shows the
 * window and loops forever, reapplying mapAlphaValue every frame so that changes to that public
 * field appear at once. The close button ends the scene. FinalizeScene frees the window and sprite
 * and calls Disp on the top menu if one exists.
 */
using UnityEngine;
using System.Collections;

public class euiMapGuide : euiScene
{
	private class CacheMap : NCache.ObjCache
	{
		public EarthUISprite mapSprite { get; private set; }
		public Transform rootTrans { get; private set; }
		public Transform closeButtonTrans { get; private set; }                
		public EarthUIButton closeButtonMessage { get; private set; }

		/// <summary>
		/// The close button is wired only when an euiMapGuide scene is found through nguiMng.
		/// Otherwise closeButtonMessage stays null too.
		/// </summary>
		protected override void FindCache( GameObject go )
		{
			var scene = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiMapGuide>();

			mapSprite = FindChildComponent<EarthUISprite>( go, "root/map" );
			rootTrans = go.transform.FindChild( "root" );
			closeButtonTrans = go.transform.FindChild( "root/closebtn" );
			if( closeButtonTrans != null && scene != null ){
				euiButton.AddTouchEvent( closeButtonTrans.gameObject, EarthUIButton.Trigger.OnClick, scene.Close_OnClick );
				closeButtonMessage = FindChildComponent<EarthUIButton>( go, "root/closebtn" );
			}
		}
	}

	private nguiObject m_win;

    public string m_mapSpriteName;
	/// <summary>
	/// Alpha for the map sprite, reapplied every frame by the loop in SceneMain.
	/// </summary>
	public float mapAlphaValue = 0.8f;
	private CacheMap m_cache = new CacheMap();

	public void Initialize( string mapSpriteFilename )
	{
		m_mapSpriteName = mapSpriteFilename;
	}

	protected override void FinalizeScene()
	{
		if (m_win != null)
		{
			m_win.Unload();
			m_win = null;
		}

		UnloadSprite(m_mapSpriteName);

		euiTopMenu menu = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiTopMenu>();
		if (menu != null)
		{
			menu.Disp ();
		}
	}

	protected override IEnumerator SceneMain()
	{
		m_win = LoadObject("Map_Win");
		if (!m_win.isLoaded)
		{
			yield return WaitLoadObject(m_win);
		}
		
		if (m_win.isError)
		{
			EndScene();
			yield break;
		}

		//処理開始
		m_win.Instantiate(gameObject);

		m_cache.Initialize(m_win.gameObject);

		// Kept hidden until the sprite is assigned, so the window never shows without its map.
		if (m_cache.gameObject != null)
		{
			m_cache.gameObject.SetActive(false);
		}

		if( m_cache.rootTrans != null ){
			// 中央配すると上部分がぱらつくので、縦0を中心にする
			float scaleFactor = uiUtil.screenScale;
			// Multiplies the existing scale rather than replacing it.
			m_cache.rootTrans.localScale = m_cache.rootTrans.localScale * scaleFactor;

			Vector3 lPos = m_cache.transform.localPosition;
			lPos.y -= uiUtil.screenHeight * 0.5f;
			m_cache.transform.localPosition = lPos;
		}

		if (m_cache.mapSprite != null) {
			m_cache.mapSprite.alpha = mapAlphaValue;
		}
                
		// テクスチャ
        LoadSprite(m_mapSpriteName);
        // Waits only if the sprite is not already loaded.
        if( !IsLoadedSprite( m_mapSpriteName ) ){
            yield return WaitLoadSprite( m_mapSpriteName );
        }
		if (m_cache.mapSprite != null) {
            SetSprite( m_cache.mapSprite, m_mapSpriteName );
		}

		if (m_cache.gameObject != null) {
			m_cache.gameObject.SetActive(true);
		}


        // メインループ
		for( ; ; ){
			if (m_cache.mapSprite != null) {
				m_cache.mapSprite.alpha = mapAlphaValue;
			}
			yield return new WaitForEndOfFrame();
		}
	}
        
	private void Close_OnClick( GameObject obj )
	{
        EndScene();
	}
}
