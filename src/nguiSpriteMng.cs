/*
 * Caches sprite loads by name and counts how many callers share each one, pairing each sprite
 * request to nguiResourceMng with an optional mask-texture request, and assigns the results to
 * EarthUISprite components. Load creates or reuses an entry in m_loaders. Each Unload by name
 * undoes one Load, and the resources are released only when the last sharer unloads. When a
 * SpriteLoader is still loading, SetSprite starts a polling coroutine, and m_setters keeps at most
 * one of these per EarthUISprite, so a newer call cancels an older one. Awake publishes GetMask
 * through EarthUISprite.GetMask, and OnDestroy clears that hook and unloads every entry.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class nguiSpriteMng : SingletonMonoBehaviour<nguiSpriteMng>
{
	/// <summary>
	/// Holds the sprite handle and the optional mask handle for one name. shared counts Load calls
	/// beyond the first, and Unload(SpriteLoader) sets it to -1, which pending set-sprite
	/// coroutines read as a stop signal.
	/// </summary>
	public class SpriteLoader
	{
		
		public nguiLoaderBase sprite;
		public nguiLoaderBase mask;
		public int shared;
		
		
		/// <summary>
		/// Absent handles count as loaded, so a loader with neither handle reports true.
		/// </summary>
		public bool isLoaded
		{
			get{
				if( sprite != null && !sprite.isLoaded ) return false;
				if( mask != null && !mask.isLoaded ) return false;
				return true;
			}
		}
		
		public bool isError
		{
			get{
				if( sprite != null && sprite.isError ) return true;
				if( mask != null && mask.isError ) return true;
				return false;
			}
		}
		
		/// <summary>
		/// Registered on both handles, so it runs once per completion and acts only after the later
		/// of the two finishes, and only when the sprite asset is a Sprite.
		/// </summary>
		public void OnLoaded(nguiLoaderBase loader)
		{
			if( sprite == null ) return;
			
			if( isLoaded ){
				Sprite spr = sprite.asset as Sprite;
				if( spr != null ){
					Release();
				}
			}
		}
		
		public void Release()
		{
			if( sprite != null ) SingletonMonoBehaviour<nguiResourceMng>.instance.Release(sprite as nguiLoader);
			if( mask != null ) SingletonMonoBehaviour<nguiResourceMng>.instance.Release(mask as nguiLoader);
		}
	}
	
	/// <summary>
	/// Keyed by sprite name, created lazily by Load and set back to null by UnloadAll.
	/// </summary>
	Dictionary<string, SpriteLoader> m_loaders;
	Dictionary<EarthUISprite, IEnumerator> m_setters;
	
	public Sprite dummyIcon;
	
	protected override void Awake()
	{
		base.Awake();
		
		// Lets EarthUISprite fetch mask textures without referring to this manager directly.
		EarthUISprite.GetMask = this.GetMask;
	}
	
	public override void OnDestroy()
	{
		EarthUISprite.GetMask = null;
		UnloadAll();
		
		base.OnDestroy();
	}
	
	/// <summary>
	/// Loads at priority 20 only when no entry exists. An existing entry's shared count is left
	/// unchanged.
	/// </summary>
	public void PreLoad(string spritename)
	{
		SpriteLoader loader;
		if( GetLoader(spritename, out loader) == false ){
			Load(spritename, 20);
		}
	}
	
	public bool GetLoader(string spritename, out SpriteLoader loader)
	{
		if( m_loaders != null && string.IsNullOrEmpty(spritename) == false ){
			return m_loaders.TryGetValue(spritename, out loader);
		}
		loader = null;
		return false;
	}
	
	/// <summary>
	/// On a cache hit, the pending request is moved only toward a smaller priority value. For
	/// example, an entry requested at 20 and loaded again with 5 is changed to 5, while loading it
	/// with 30 leaves it at 20.
	/// </summary>
	public SpriteLoader Load(string spritename, int pri)
	{
		SpriteLoader current;
		if( GetLoader(spritename, out current) ){
			if( current.sprite != null ){
				nguiLoader nl = current.sprite as nguiLoader;
				if( nl != null ){
					if( nl.externalRequest != null ){
						if( pri < nl.externalRequest.priority ){
							ChangePriority(current, pri);
						}
					}
				}
			}
			++current.shared;
			
			return current;
		}
		
		current = new SpriteLoader();
		
		if( m_loaders == null ){
			m_loaders = new Dictionary<string, SpriteLoader>();
		}
		// The entry is registered before the resource requests, so it stays cached even if the
		// sprite request returns null.
		m_loaders.Add(spritename, current);
		
		current.sprite = SingletonMonoBehaviour<nguiResourceMng>.instance.Load(spritename, eUIResType.Sprite, pri);
		
		// A mask is requested only when a sprite handle exists and the sprite info says it has a
		// mask.
		if( current.sprite != null && EarthUISingleton<EarthUISpriteInfoMng>.isInstance ){
			EarthUISpriteInfo info = EarthUISingleton<EarthUISpriteInfoMng>.instance.GetInfo(spritename);
			if( info != null && info.hasMask ){
				current.mask = SingletonMonoBehaviour<nguiResourceMng>.instance.Load(spritename, eUIResType.SpriteMask, pri);
			}
		}
		
		// If both handles are already complete, OnLoaded runs at once. Otherwise each handle calls
		// it back.
		if( current.isLoaded ){
			current.OnLoaded(current.sprite);
		}else{
			if( current.sprite != null ){
				current.sprite.RegisterCallBackOnLoaded(current.OnLoaded);
			}
			if( current.mask != null ){
				current.mask.RegisterCallBackOnLoaded(current.OnLoaded);
			}
		}
		
		return current;
	}
	
	/// <summary>
	/// Tolerates a destroyed nguiResourceMng, for example during shutdown, while still clearing the
	/// handles and marking the loader dead.
	/// </summary>
	void Unload(SpriteLoader loader)
	{
		if( loader != null ){
			if( loader.sprite != null ){
				if( SingletonMonoBehaviour<nguiResourceMng>.IsInstance() ){
					SingletonMonoBehaviour<nguiResourceMng>.instance.Unload(loader.sprite);
				}
				loader.sprite = null;
			}
			if( loader.mask != null ){
				if( SingletonMonoBehaviour<nguiResourceMng>.IsInstance() ){
					SingletonMonoBehaviour<nguiResourceMng>.instance.Unload(loader.mask);
				}
				loader.mask = null;
			}
			loader.shared = -1;
		}
	}
	
	public void Unload(string spritename)
	{
		SpriteLoader loader;
		
		if( m_loaders != null && spritename != null && spritename.Length > 0 && GetLoader(spritename, out loader) ){
			UnloadLoader(spritename, loader);
		}
	}
	
	/// <summary>
	/// Linear search by handle identity, which unloads only the first matching entry.
	/// </summary>
	public void Unload(nguiLoaderBase sprite)
	{
		if( m_loaders != null && sprite != null ){
			foreach( var pair in m_loaders ){
				var loader = pair.Value;
				if( loader != null && loader.sprite == sprite ){
					UnloadLoader(pair.Key, pair.Value);
					break;
				}
			}
		}
	}
	
	/// <summary>
	/// For example, two Loads of one name leave shared at 1. The first unload drops it to 0, and
	/// the second releases the handles and removes the entry.
	/// </summary>
	void UnloadLoader(string spritename, SpriteLoader loader)
	{
		if( loader.shared == 0 ){
			Unload(loader);
			m_loaders.Remove(spritename);
		}else{
			--loader.shared;
		}
	}
	
	/// <summary>
	/// Releases every entry regardless of its shared count.
	/// </summary>
	public void UnloadAll()
	{
		if( m_loaders != null ){
			foreach( SpriteLoader loader in m_loaders.Values ){
				Unload(loader);
			}
			m_loaders.Clear();
			m_loaders = null;
		}
	}
	
	public void ChangePriority(string spritename, int pri)
	{
		SpriteLoader loader;
		if( GetLoader(spritename, out loader) ){
			ChangePriority(loader, pri);
		}
	}
	
	void ChangePriority(SpriteLoader loader, int pri)
	{
		if( loader != null ){
			SingletonMonoBehaviour<nguiResourceMng>.instance.ChangePriority(loader.sprite as nguiLoader, pri);
			SingletonMonoBehaviour<nguiResourceMng>.instance.ChangePriority(loader.mask as nguiLoader, pri);
		}
	}
	
	/// <summary>
	/// The returned coroutine finishes at once for a name that is not cached. Otherwise it polls
	/// each frame until isLoaded becomes true.
	/// </summary>
	public YieldInstruction WaitForLoad(string spritename)
	{
		return StartCoroutine(CoroutineWaitForLoadSimple(spritename));
	}
	IEnumerator CoroutineWaitForLoadSimple(string spritename)
	{
		SpriteLoader loader;
		if( GetLoader(spritename, out loader) ){
			while( loader != null ){
				if( loader.isLoaded ) break;
				yield return null;
			}
		}
	}
	
	/// <summary>
	/// Unknown names report loaded and not in error, so callers waiting on them do not block.
	/// </summary>
	public bool IsLoaded(string spritename)
	{
		SpriteLoader loader;
		if( GetLoader(spritename, out loader) ){
			return loader.isLoaded;
		}
		return true;
	}
	public bool IsError(string spritename)
	{
		SpriteLoader loader;
		if( GetLoader(spritename, out loader) ){
			return loader.isError;
		}
		return false;
	}
	
	/// <summary>
	/// Reads directly from ExternalMng by asset-bundle name, without using or changing the cache.
	/// GetAssetBundlePath may rewrite spritename through ref.
	/// </summary>
	public Sprite Get(string spritename)
	{
		string abName;
		if( string.IsNullOrEmpty(spritename) == false && nguiResourceMng.GetAssetBundlePath(ref spritename, eUIResType.Sprite, out abName) ){
			return SingletonMonoBehaviour<ExternalMng>.instance.Get(abName, spritename) as Sprite;
		}
		return null;
	}
	
	/// <summary>
	/// A "uiapp_" prefix on info.fileName selects the in-app path: nguiResourceMng's in-app lookup
	/// first, then Resources.Load as a fallback. Any other name is read from an asset bundle.
	/// </summary>
	public Texture2D GetMask( string spritename, EarthUISpriteInfo info )
	{
		if( string.IsNullOrEmpty(spritename) == false && info != null && string.IsNullOrEmpty(info.fileName) == false ){
			string path;
			if( info.fileName.StartsWith("uiapp_") ){
				
				Texture2D tex = SingletonMonoBehaviour<nguiResourceMng>.instance.GetAssetInApp(spritename, eUIResType.SpriteMask) as Texture2D;
				if( tex == null && nguiResourceMng.GetAppPath(ref spritename, eUIResType.SpriteMask, out path) ){
					tex = Resources.Load<Texture2D>(path);
				}
				return tex;
				
			}else{
				string abName;
				if( nguiResourceMng.GetAssetBundlePath(ref spritename, eUIResType.SpriteMask, out abName) ){
					return SingletonMonoBehaviour<ExternalMng>.instance.Get(abName, spritename) as Texture2D;
				}
			}
		}
		return null;
	}
	
	public Texture2D GetMask( string spritename ){
		return GetMask(spritename, EarthUISprite.GetSpriteInfo(spritename));
	}
	
	/// <summary>
	/// A null loader shows the dummy sprite. Any coroutine already pending for this UI is stopped
	/// first, so a stale load cannot overwrite a newer assignment.
	/// </summary>
	void SetSprite(EarthUISprite spriteUI, SpriteLoader loader)
	{
		if( spriteUI == null ) return;
		
		if( loader == null ){
			uiUtil.SetSpriteDummy(spriteUI);
			
		}else{
			
			IEnumerator c = null;
			if( m_setters != null ){
				m_setters.TryGetValue(spriteUI, out c);
			}
			if( c != null ){
				m_setters.Remove(spriteUI);
				StopCoroutine(c);
			}
			
			if( loader.isLoaded ){
				Sprite sprite = null;
				if( loader.sprite != null && loader.sprite.asset != null ){
					sprite = loader.sprite.asset as Sprite;
				}
				uiUtil.SetSprite(spriteUI, sprite, true);
				
			}else{
				c = CoroutineSetSprite(spriteUI, loader);
				if( m_setters == null ){
					m_setters = new Dictionary<EarthUISprite, IEnumerator>();
				}
				m_setters.Add(spriteUI, c);
				StartCoroutine(c);
			}
		}
	}
	
	/// <summary>
	/// Uses only existing cache entries. It neither starts a load nor changes shared, so an
	/// uncached name shows the dummy sprite.
	/// </summary>
	public void SetSprite(EarthUISprite spriteUI, string spritename)
	{
		if( spriteUI == null ) return;
		
		SpriteLoader loader = null;
		if( m_loaders != null && string.IsNullOrEmpty(spritename) == false ){
			m_loaders.TryGetValue(spritename, out loader);
		}
		SetSprite(spriteUI, loader);
	}
	
	public void SetSprite(GameObject obj, string spritename)
	{
		SetSprite(obj.GetComponent<EarthUISprite>(), spritename);
	}
	
	public void SetSprite(Transform trans, string spritename)
	{
		if( trans != null ){
			SetSprite(trans.GetComponent<EarthUISprite>(), spritename);
		}
	}
	
	public void SetSprite(Transform trans, string path, string spritename)
	{
		if( trans != null ){
			if( string.IsNullOrEmpty(path) ){
				SetSprite(trans, spritename);
			}else{
				// An empty path targets trans itself. Otherwise the named child is used.
				SetSprite(trans.FindChild(path), spritename);
			}
		}
	}
	
	/// <summary>
	/// Clears the displayed sprite while waiting. The loop exits when the UI is destroyed or the
	/// loader has been unloaded (shared below 0). On completion it re-enters SetSprite, which
	/// removes this coroutine's m_setters entry before assigning.
	/// </summary>
	IEnumerator CoroutineSetSprite(EarthUISprite spriteUI, SpriteLoader loader)
	{
		if( spriteUI != null ){
			uiUtil.SetSprite(spriteUI, null, false);
			while( true ){
				if( spriteUI == null ) break;
				if( loader == null ) break;
				if( loader.shared < 0  ) break;
				if( loader.isLoaded ) {
					SetSprite(spriteUI, loader);
					break;
				}
				yield return null;
			}
		}
		// The dictionary is dropped once it is empty and is re-created lazily by SetSprite.
		if( m_setters != null ){
			m_setters.Remove(spriteUI);
			if( m_setters.Count == 0 ){
				m_setters = null;
			}
		}
	}
	
	/// <summary>
	/// For example, a 256x128 texture gives a full 256x128 rect with a centred pivot at 1 pixel per
	/// unit.
	/// </summary>
	public Sprite CreateDynamicSprite(Texture2D tex, string name = null){
		Sprite spr = null;
		if( tex != null ){
			Rect r = new Rect(0.0f, 0.0f, (float)tex.width, (float)tex.height);
			Vector2 pd = new Vector2(0.5f, 0.5f);
			spr = Sprite.Create(tex, r, pd, 1.0f);
			spr.hideFlags = (HideFlags.DontSaveInEditor | HideFlags.NotEditable);
			spr.name = string.IsNullOrEmpty(name) ? "DynamicSprite" : name;
		}
		return spr;
	}
	
	/// <summary>
	/// Also destroys the sprite's texture, so the texture passed to CreateDynamicSprite must not be
	/// used elsewhere afterwards.
	/// </summary>
	public void DestroyDynamicSprite(Sprite spr){
		if( spr != null ){
			SystemUtil.Destroy(spr.texture, false);
			SystemUtil.Destroy(spr, false);
		}
	}
}
