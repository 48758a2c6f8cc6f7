/*
 * Singleton component through which UI code loads and releases interface resources such as
 * atlases, fonts, sprites, prefabs and info text, either from the application's built-in Resources
 * or from asset bundles through ExternalMng. Load checks the built-in resource table first, then
 * maps name and type to a bundle path, and reuses a registered loader when one exists, counting
 * shares instead of loading twice. Unload lowers the share count; bundle loaders that reach zero
 * are parked in nguiResourceCache, where a later Load can revive them or memory pressure,
 * UnloadUnused or UnloadCache can discard them.
 */
using UnityEngine;

/// <summary>
/// UIの素材データ(アトラスデータ、フォントデータ等)を管理するクラス
/// </summary>
public class nguiResourceMng : SingletonMonoBehaviour<nguiResourceMng>
{
    /////////////////////////////////////////////////
    /// クラスメンバ
    
	public static EarthUIResInfo resInfoInApp = null;

	/// <summary>
	/// Registry of every live or cached loader; a bundle loader stays here while parked in the
	/// cache so Load can find it again.
	/// </summary>
	nguiLoaderMng m_loaders = new nguiLoaderMng();
    nguiResourceCache m_caches = new nguiResourceCache();


    /////////////////////////////////////////////////
	/// メソッド
	///

	///////////////////////////////////////////////////////////////////////////
	/// <summary>
	/// 開始イベント
	/// - シーン上に本オブジェクトを一つ作る
	/// </summary>
	void Start()
	{
        // Until this runs the cache is invalid, so loaders released earlier are unloaded at once
        // rather than cached.
        this.m_caches.Init();
	}

	///////////////////////////////////////////////////////////////////////////
	/// <summary>
	/// 終了イベント
	/// </summary>
	public override void OnDestroy()
	{
        this.UnloadAll();
		base.OnDestroy();
	}


    /////////////////////////////////////////////////
    /// 内部処理

    /// <summary>
    /// UI素材がApp内に存在しているか
    /// </summary>
    public static bool ContainsResInApp(string filename, eUIResType type)
    {
        // Without a table of built-in resources, everything is treated as bundle content.
        if (resInfoInApp == null) return false;

        // The number passed to Contains is 6 for most types and 11 for Prefab, and masks are
        // looked up under the Sprite type; type is a local copy, so the caller's value is
        // unchanged.
        int path = 6;
        switch (type)
        {
            case eUIResType.Prefab:
                path = 11;
                break;

            case eUIResType.SpriteMask:
                type = eUIResType.Sprite;
                break;
        }

        return resInfoInApp.Contains(filename, type, path);
    }

    /// <summary>
    /// AssetBundleのパスを取得する
    /// </summary>
    public static bool GetAssetBundlePath(ref string prefabname, eUIResType type, out string path)
    {
    	path = null;

        // Besides returning the bundle path, InfoRes, InfoPrefab and SpriteMask rewrite prefabname
        // through ref into the asset name inside the bundle, so callers must use the updated name
        // afterwards, including as the loader key.
        if (string.IsNullOrEmpty(prefabname)) return false;

        switch (type)
        {
            case eUIResType.OldAssetBundle:
                path = "ui/AssetBundle/" + prefabname + ".unity3d";
                break;

            case eUIResType.Atlas:
                path = "ui/atlas/uiatlas_" + prefabname + ".unity3d";
                break;

            case eUIResType.Font:
                path = "ui/font/uifont_" + prefabname + ".unity3d";
                break;

            case eUIResType.BitmapFont:
                path = "ui/font/uifont_" + prefabname + ".unity3d";
                break;

            case eUIResType.InfoSprite:
                path = "ui/info/" + prefabname + ".unity3d";
                break;

            case eUIResType.InfoColor:
                path = "ui/info/" + prefabname + ".unity3d";
                break;

			case eUIResType.Animator:
				path = "ui/anim/uianim_" + prefabname + ".unity3d";
				break;

            case eUIResType.SpriteBlink:
                path = "ui/blink/uiblk_" + prefabname + ".unity3d";
                break;

            case eUIResType.EffectTexture:
                path = "ui/eftex/uieftex_" + prefabname + ".unity3d";
                break;

            case eUIResType.Prefab:
                // Names starting with "ef_" share one effect prefab bundle and all other prefabs
                // share a UI bundle; for example "ef_hit" maps to ui/prefab/uipfab_ef.unity3d.
                path = (prefabname.StartsWith("ef_")) ? "ui/prefab/uipfab_ef.unity3d" : "ui/prefab/uipfab_ui.unity3d";
                break;
			
			case eUIResType.InfoRes:
				path = "ui/info/uiinfo_res.unity3d";
				// Example: "abc" gives path ui/info/uiinfo_res.unity3d and asset name
				// "uiinfo_res_abc".
				prefabname = "uiinfo_res_" + prefabname;
				break;
			
            case eUIResType.InfoPrefab:
                path = "ui/info/uiinfo_prefab.unity3d";
				prefabname = "uiinfo_prefab_" + prefabname;
                break;

            case eUIResType.Sprite:
            case eUIResType.SpriteMask:
                // The bundle comes from the sprite's registered file name; an unregistered sprite
                // leaves path null, so the method returns false.
                EarthUISpriteInfo sInfo = EarthUISingleton<EarthUISpriteInfoMng>.instance.GetInfo(prefabname);
                if (sInfo != null)
                {
                    path = "ui/sprite/uispr_" + sInfo.fileName + ".unity3d";

                    if (type == eUIResType.SpriteMask)
                    {
                        // A mask uses the atlas name when the sprite is packed, otherwise the
                        // sprite's own name, each prefixed with "uimask_".
                        prefabname = (sInfo.packed) ? "uimask_" + sInfo.atlasName : "uimask_" + prefabname;
                    }
                }
                break;

            default:
                break;
        }

        // Any type without a case leaves path null and yields false.
        return (!string.IsNullOrEmpty(path));
    }

    /// <summary>
    /// アプリ内のリソースのパスを取得する
    /// </summary>
    public static bool GetAppPath(ref string prefabname, eUIResType type, out string path)
    {
        path = null;

        // Unlike the bundle mapping, prefabname is never rewritten here even though it is passed
        // by ref.
        if (string.IsNullOrEmpty(prefabname)) return false;

        switch (type)
        {
            case eUIResType.Font:
                path = "UI/Font/uiapp_font_" + prefabname;
                break;

            case eUIResType.BitmapFont:
                path = "UI/Font/uiapp_font_" + prefabname;
                break;

            case eUIResType.SpriteBlink:
                path = "UI/Blink/uiapp_" + prefabname;
                break;

            case eUIResType.EffectTexture:
                path = "UI/Effect/uiapp_" + prefabname;
                break;

            // Animators are loaded from the prefab folder, the same as prefabs.
            case eUIResType.Prefab:
            case eUIResType.Animator:
                path = "UI/Prefab/uiapp_pfab_" + prefabname;
                break;

            case eUIResType.InfoSprite:
            case eUIResType.InfoRes:
            case eUIResType.InfoPrefab:
            case eUIResType.InfoColor:
                path = "UI/Info/uiapp_" + prefabname;
                break;

            case eUIResType.Atlas:
                path = "UI/Atlas/uiapp_atlas_" + prefabname;
                break;

            case eUIResType.Sprite:
                EarthUISpriteInfo spriteInfo = EarthUISingleton<EarthUISpriteInfoMng>.instance.GetInfo(prefabname);
                if (spriteInfo != null)
                {
                    // Packed sprites load from their atlas resource, unpacked ones from their own
                    // file.
                    if (spriteInfo.packed)
                    {
                        path = "UI/Atlas/" + spriteInfo.atlasName;
                    }
                    else
                    {
                        path = "UI/Sprite/" + spriteInfo.fileName;
                    }
                }
                break;

            case eUIResType.SpriteMask:
                EarthUISpriteInfo spriteMaskInfo = EarthUISingleton<EarthUISpriteInfoMng>.instance.GetInfo(prefabname);
                if (spriteMaskInfo != null)
                {
                    if (spriteMaskInfo.packed)
                    {
                        // Insert puts "mask_" after the first six characters, so "abcdefgh"
                        // becomes "abcdefmask_gh"; a name shorter than six characters makes Insert
                        // throw.
                        path = "UI/Mask/" + spriteMaskInfo.atlasName.Insert(6, "mask_");
                    }
                    else
                    {
                        path = "UI/Mask/" + spriteMaskInfo.fileName.Insert(6, "mask_");
                    }
                }
                break;

            default:
                break;
        }

        return (!string.IsNullOrEmpty(path));
    }

    /// <summary>
    /// UI素材の型を取得する
    /// </summary>
    public static System.Type GetLoadType(eUIResType type)
    {
        switch (type)
        {
            case eUIResType.Font:
                return typeof(Font);

            case eUIResType.BitmapFont:
                return typeof(UIFont);

            case eUIResType.Sprite:
                return typeof(Sprite);

            case eUIResType.SpriteMask:
                return typeof(Texture2D);

            case eUIResType.SpriteBlink:
                return typeof(Texture2D);

            case eUIResType.EffectTexture:
                return typeof(Texture2D);

            case eUIResType.InfoRes:
                return typeof(TextAsset);

			case eUIResType.InfoSprite:
				return typeof(TextAsset);

			case eUIResType.InfoPrefab:
				return typeof(TextAsset);

			case eUIResType.InfoColor:
				return typeof(TextAsset);

			case eUIResType.Animator:
				return typeof(RuntimeAnimatorController);

            default:
                // Prefab, Atlas, OldAssetBundle and any other unlisted type load as GameObject.
                return typeof(GameObject);
        }
    }

    /// <summary>
    /// ローダーを取得する
    /// </summary>
    bool TryGetLoader(string filename, eUIResType resType, out nguiLoaderBase loader)
    {
        bool b = this.m_loaders.TryGet(filename, resType, out loader);

        return b;
    }

    /// <summary>
    /// アプリ内のリソースをロードする
    /// </summary>
    public nguiLoaderInApp LoadInApp(string prefabname, eUIResType type)
    {
        // ファイルパス取得
        string path;
        // Returns null when the name is empty or the type or sprite has no built-in path.
        if (!nguiResourceMng.GetAppPath(ref prefabname, type, out path)) return null;

        // ローダー探索
        nguiLoaderBase loader;
        // A failed lookup leaves loader null, so a new in-app loader is built below.
        this.TryGetLoader(prefabname, type, out loader);


        nguiLoaderInApp loaderInApp = loader as nguiLoaderInApp;

        // ロード開始
        if (loaderInApp == null)
        {
            if (type == eUIResType.Sprite)
            {
                // Loading every sprite at the path handles atlases holding many sprites: a single
                // result is taken as is, and among several the one named exactly prefabname is
                // chosen; if none matches or nothing loads, null is returned and nothing is
                // registered.
                Sprite[] objs = Resources.LoadAll<Sprite>(path);

                if (objs != null)
                {
                    int objCount = objs.Length;
                    if (objCount == 1)
                    {
                        loaderInApp = new nguiLoaderInApp(prefabname, type, objs[0]);
                    }
                    else if (0 < objCount)
                    {
                        // ファイル名とテクスチャ名が同じならそのテクスチャを採用
                        Sprite sprite;
                        for (int i = 0; i < objCount; i++)
                        {
                            sprite = objs[i];
                            if (sprite != null && sprite.name == prefabname)
                            {
                                loaderInApp = new nguiLoaderInApp(prefabname, type, sprite);
                                break;
                            }
                        }
                    }
                }
            }
            else
            {
                // The loader is created with whatever Resources.Load returns, which is null when
                // nothing exists at the path.
                loaderInApp = new nguiLoaderInApp(prefabname, type, Resources.Load(path, nguiResourceMng.GetLoadType(type)));
            }

            if (loaderInApp != null)
            {
                this.m_loaders.Add(loaderInApp);

                return loaderInApp;
            }
        }

        // ローダー設定
        else
        {
            // Reusing a registered in-app loader only raises its share count; the asset is not
            // loaded again.
            loaderInApp.AddSharedCount();
            return loaderInApp;
        }

        return null;
    }

	/// <summary>
	/// リソース一括ロードする
    /// すでにロードリクエスト済みだったらそのローダーを返却する
	/// </summary>
	public nguiLoaderBase Load(string prefabname, eUIResType type, int pri = 30 )
	{
        // アプリ内に存在していたらアプリ内で作成したローダーを返却
        if (ContainsResInApp(prefabname, type))
        {
            // The built-in check uses the name as given, before the bundle mapping can rewrite it.
            return LoadInApp(prefabname, type);
        }

        string path;
        if (!nguiResourceMng.GetAssetBundlePath(ref prefabname, type, out path)) return null;

        // ローダー探索
        nguiLoaderBase loader;
        // The lookup key uses the possibly rewritten name, so an InfoRes request for "abc" is
        // keyed under "uiinfo_res_abc".
        this.TryGetLoader(prefabname, type, out loader);

        nguiLoader loaderFromBundle = loader as nguiLoader;
        entityEncryptFileMap info;

        // ロード開始
        if (loaderFromBundle == null)
        {
            // ファイル情報を取得
            info = SingletonMonoBehaviour<dbEncryptFileMap>.instance.Get(path);
            // File information is registered before the request starts, which can unload cached
            // loaders if the new size pushes the total over the limit.
            m_caches.AddInfo(info);

			// スプライトの場合はアトラスとして読む
			ExternalRequest req = null;
			// Sprites whose bundle path starts with ui/sprite/uispr_atlas_ go through the atlas
			// loader, which takes no type or load path.
			if( (type == eUIResType.Sprite) && (path.StartsWith("ui/sprite/uispr_atlas_")) ) {
				req = SingletonMonoBehaviour<ExternalMng>.instance.LoadAssetAtlas( 
					path,
					prefabname, 
					pri );
			} else {
				req = SingletonMonoBehaviour<ExternalMng>.instance.LoadAsset(
                		path,
                		prefabname,
                		nguiResourceMng.GetLoadType(type),
                   		pri,
                		eLOAD_PATH.AUTO);
			}

            if (req == null) return null;

            loaderFromBundle = new nguiLoader(prefabname, type, req, info );
            this.m_loaders.Add(loaderFromBundle);

            // The loader's OnLoaded is registered as the completion callback once the loader is
            // already in the registry.
            SingletonMonoBehaviour<ExternalMng>.instance.RegisterCallBack(req, new callbackLoaded(loaderFromBundle.OnLoaded));
            return loaderFromBundle;
        }

        // ローダー設定
        else
        {
            // A count of zero or less means Unload parked this loader in the cache; it is revived
            // by resetting its count and taking it out of the cache.
            if (loaderFromBundle.sharedCount <= 0)
            {
                // The request priority is changed only when the new pri is numerically smaller
                // than the current one; a loader without a request is left as is.
                if (loaderFromBundle.externalRequest == null) {}
                else if (pri < loaderFromBundle.externalRequest.priority)
                {
                    this.ChangePriority(loaderFromBundle, pri);
                }
                loaderFromBundle.ResetSharedCount();

                m_caches.Remove(loaderFromBundle);

                return loaderFromBundle;
            }
            
            if (loaderFromBundle.externalRequest == null) {}
            else if (pri < loaderFromBundle.externalRequest.priority)
            {
                this.ChangePriority(loaderFromBundle, pri);
            }

            // An active loader just gains a share, so each Load needs a matching Unload.
            loaderFromBundle.AddSharedCount();
            return loaderFromBundle;
        }
    }

    /// <summary>
    /// 読み込みが完了したら初回のみ呼ばれる
    /// </summary>
    public void OnLoaded(nguiLoader loader)
    {
        if (loader == null) return;
    }

    /// <summary>
    /// リソースをアンロードする
    /// </summary>
    public bool Unload(nguiLoaderBase loader)
    {
        if (loader == null) return false;


        // Loaders with an empty file name are rejected before the count changes.
        if (string.IsNullOrEmpty(loader.filename)) return false;

        loader.SubSharedCount();

        // Returns true only when this call brings the share count to zero or below; otherwise the
        // loader stays in use and false is returned.
        if (loader.sharedCount <= 0)
        {
            nguiLoader loaderFromBundle = loader as nguiLoader;
            if (loaderFromBundle != null)
            {
                // Bundle loaders are not unloaded here; they stay registered and go to the cache,
                // which unloads them at once if it is invalid or the name contains "ef_".
                m_caches.Add(loaderFromBundle);

                return true;
            }

            // In-app loaders are removed from the registry and unloaded immediately.
            this.m_loaders.Remove(loader);
            loader.Unload();

            return true;
        }

        return false;
    }

    /// <summary>
    /// ローダーを解放する
    /// </summary>
    public void Release(nguiLoader loader)
    {
        if (loader == null) return;
        if (loader.externalRequest == null) return;
        // The released flag makes repeated calls release the bundle only once.
        if (loader.released) return;

        SingletonMonoBehaviour<ExternalMng>.instance.ReleaseAssetBundle(loader.externalRequest);
        loader.released = true;
        return;
    }

    /// <summary>
    /// すべてアンロードする
    /// </summary>
    public void UnloadAll()
    {
        nguiLoaderBase[] list = this.m_loaders.GetList();

        // Iterates a snapshot so the registry can be cleared afterwards; cached loaders are
        // unloaded here too because they remain registered.
        for (int i = list.Length - 1; 0 <= i; i--)
        {
            list[i].Unload();
        }
        list = null;

        this.m_loaders.Clear();

        this.m_caches.Clear();
        return;
    }

    /// <summary>
    /// 優先度を変更する
    /// </summary>
    public void ChangePriority(nguiLoader loader, int pri)
    {
        if (loader == null) return;
        if (loader.externalRequest == null) return;

        SingletonMonoBehaviour<ExternalMng>.instance.ChangePriority(loader.externalRequest, pri);
    }

    /// <summary>
    /// アセットを直接取得
    /// </summary>
    public Object GetAsset(string prefabname, eUIResType type)
    {
        // アプリ内に存在していたらアプリ内のアセットから取得
        if (ContainsResInApp(prefabname, type))
        {
            return GetAssetInApp(prefabname, type);
        }

        string path;
        // Reads straight from ExternalMng with the mapped name, without creating a loader or
        // touching share counts.
        if (nguiResourceMng.GetAssetBundlePath(ref prefabname, type, out path))
        {
            return SingletonMonoBehaviour<ExternalMng>.instance.Get(path, prefabname);
        }

        return null;
    }


    /// <summary>
    /// アセットを直接取得(UI.appから取る)
    /// </summary>
    public Object GetAssetInApp(string prefabname, eUIResType type)
    {
        // ローダー探索
        nguiLoaderBase loader;
        // Returns an asset only for a loader already registered under this name and type; nothing
        // is loaded here.
        if (this.TryGetLoader(prefabname, type, out loader))
        {
            return loader.asset;
        }

        return null;
    }

    /// <summary>
    /// UI
    /// </summary>
    public void DestroyUI(Transform trans)
    {
    }

    /// <summary>
    /// キャッシュをシステムから削除
    /// </summary>
    public void UnloadCache(nguiLoader loader)
    {
        if (loader != null)
        {
            // Drops the loader from the registry, the cache list and the file-size accounting, so
            // a later Load starts a fresh request.
            this.m_loaders.Remove(loader);
            this.m_caches.Remove(loader);
            this.m_caches.RemoveInfo(loader.fileInfo);
        }
    }

    /// <summary>
    /// 未使用のリソースをアンロード
    /// </summary>
    public void UnloadUnused()
    {
        // Unloads every loader currently parked in the cache.
        this.m_caches.Unload();
    }
}
