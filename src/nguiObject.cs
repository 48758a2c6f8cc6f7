/*
 * Loads a UI prefab by name, along with the info resource that lists its dependencies and those
 * dependencies, then creates instances of it on demand. The constructor takes one of two paths.
 * The in-app path finishes synchronously. The asynchronous path goes through nguiResourceMng,
 * where OnLoadedPrefab, LoadRes and OnLoadedRes advance a shared counter until OnComplete or
 * OnError moves the status out of Loading and fires the callback. Every load callback returns
 * early once the status is no longer Loading, so Unload, which resets the status, silences loaders
 * that report late. Instantiate works only after completion, and only once until DestroyOnly or
 * Unload clears the instance.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// NGUI表示オブジェクト.
/// </summary>
public class nguiObject
{
	#region Delegate
	/// <summary>
	/// Receives this object once its load ends, whether it completed or failed.
	/// </summary>
	public delegate void CallBackOnLoaded(nguiObject obj);
	#endregion

	#region Var
	protected    string                m_prefabname;
	protected    nguiLoader.eStatus    m_status;
	protected    EarthUIResInfo        m_resInfo = null;
	protected    nguiLoaderBase        m_prefab  = null;
	protected    UnityEngine.Object    m_asset   = null;
	/// <summary>
	/// Loaders this object depends on. Index 0 is the info resource, followed by the entries it
	/// lists; a sprite adds both its sprite loader and its mask loader, and entries may be null.
	/// </summary>
	protected    List<nguiLoaderBase>  m_resList = null;
	/// <summary>
	/// Counts finished loaders. It is compared with 2 while waiting for the prefab and info
	/// resource, then with m_resList.Count while waiting for dependencies.
	/// </summary>
	protected    int                   m_loadedCount = 0;
	/// <summary>
	/// Priority passed to every Load request; Unload resets it to 50.
	/// </summary>
	protected    int                   m_loadPri = 50;
	protected    Transform             m_transform   = null;
	protected    CallBackOnLoaded      m_callback    = null;
	#endregion

	#region テスト用
	/// <summary>
	/// 設定するとインスタンス作成完了のタイミングで<br/>
	/// transformと、それがデフォルトリソースか否かをコールバックする
	/// </summary>
	public static Action<Transform, bool> onInstantiate = null;
	#endregion

	#region Property
	/// <summary>.</summary>
	public GameObject gameObject {
		get { return m_transform != null ? m_transform.gameObject : null; }
	}
	/// <summary>.</summary>
	public Transform transform {
		get { return m_transform; }
	}
	/// <summary>.</summary>
	public CallBackOnLoaded callback {
		set 
		{
			m_callback = value;
			// Setting a callback after loading has ended (completed, failed, or after Unload)
			// invokes it at once, so a caller is notified whether it subscribes before or after
			// the load finishes.
			if( isLoaded && m_callback != null ) m_callback( this );
		}
		get { return m_callback ;}
	}
	/// <summary>.</summary>
	public bool isLoaded {
		// True for every status other than Loading, including Error and the unloaded NULL state.
		get { return m_status != nguiLoader.eStatus.Loading; }
	}
	/// <summary>ダウンロード完了</summary>
	public bool isEnable {
		get { return m_status == nguiLoader.eStatus.Complete; }
	}
	/// <summary>.</summary>
	public bool isError {
		get { return m_status == nguiLoader.eStatus.Error; }
	}
	/// <summary>.</summary>
	public bool isUnloaded {
		get { return m_status == nguiLoader.eStatus.NULL; }
	}
	/// <summary>.</summary>
	public string prefabname {
		get { return m_prefabname; }
	}
	/// <summary>.</summary>
	public bool isInApp {
		// Also true when m_prefab is null; only an nguiLoader instance makes this false.
		get { return m_prefab as nguiLoader == null; }
	}
	/// <summary>.</summary>
	public bool isEffect {
		get { return m_prefabname.StartsWith( "ef_" ); }
	}
	#endregion

	#region Public
	/// <summary>コンストラクタ.</summary>
	public nguiObject( string prefabname, int loadPri )
	{
		m_prefabname = prefabname;
		m_loadPri    = loadPri;

		// Names held in the app load synchronously through LoadPrefabInApp; any other name goes
		// through the prioritized, callback-driven LoadPrefab.
		if( string.IsNullOrEmpty( prefabname ) ) {
			OnError();
		} else if( nguiResourceMng.ContainsResInApp( prefabname, eUIResType.Prefab ) ) {
			LoadPrefabInApp();
		} else {
			LoadPrefab();
		}
	}
	/// <summary>コンストラクタ.</summary>
	public nguiObject( string prefabname )
	{
		m_prefabname = prefabname;

		if( string.IsNullOrEmpty( prefabname ) ) {
			OnError();
		} else {
			// Skips the ContainsResInApp check and always takes the in-app path.
			LoadPrefabInApp();
		}
	}
	/// <summary>ロードの中断.</summary>
	public void Unload()
	{
		// コールバック削除
		m_callback = null;

		// The callback is dropped first, so nothing below notifies the caller; the instance is
		// destroyed before its resources are unloaded.
		DestroyOnly();
		
		// リソースアンロード
		if( m_prefab != null ) {
			// prefabアンロード
			if( SingletonMonoBehaviour< nguiResourceMng >.IsInstance() ) {
				SingletonMonoBehaviour< nguiResourceMng >.instance.Unload( m_prefab );
			}
			m_prefab = null;
			m_asset  = null;
		} else if( m_asset != null ) {
			// アプリ内prefabは何もしない
			m_asset  = null;
		}

		if( m_resInfo != null ) {
			m_resInfo.Clear();
			m_resInfo = null;
		}

		if( m_resList != null ) {
			// prefab以外リソースのアンロード
			if( SingletonMonoBehaviour< nguiResourceMng >.IsInstance()
				&&
				SingletonMonoBehaviour< nguiSpriteMng    >.IsInstance() ) {
				nguiLoaderBase liRes = null;
				// Walks the list in reverse. Sprites go back to nguiSpriteMng, masks are left to
				// automatic unloading, and everything else, including the info resource at index
				// 0, goes to nguiResourceMng. The list is cleared even when a manager is absent.
				for( int i = m_resList.Count - 1 ; i >= 0 ; i-- ) {
					liRes = m_resList[ i ];
					if( liRes != null ) {
						switch( liRes.resType ) {
						case eUIResType.Sprite:
							SingletonMonoBehaviour< nguiSpriteMng >.instance.Unload( liRes );
							break;
						case eUIResType.SpriteMask:
							// マスクは自動アンロード対象
							break;
						default:
							SingletonMonoBehaviour< nguiResourceMng >.instance.Unload( liRes );
							break;
						}
					}
				}
			}
			m_resList.Clear();
			m_resList = null;
		}
		m_loadedCount = 0;

		// Status NULL ends Loading, so OnLoadedPrefab and OnLoadedRes ignore any loader that
		// finishes afterwards.
		m_status    = nguiLoader.eStatus.NULL;
		m_loadPri   = 50;
		m_prefabname = null;
	}

	public void DestroyOnly()
	{
		if( m_transform != null ) {
			// インスタンス削除（prefab, resInfo, spriteMaskは自動アンロードに任せている）
			uiUtil.Destroy( m_transform );
			m_transform = null;
		}
	}

	/// <summary>ダウンロードの優先度を変更する.</summary>
	public void ChangeLoadPriority( int loadPri )
	{
		// Nothing is sent when the priority is unchanged; otherwise the prefab and every non-null
		// dependency loader are re-prioritized.
		if( m_loadPri != loadPri ) {
			m_loadPri = loadPri;

			if( m_prefab != null ) {
				SingletonMonoBehaviour< nguiResourceMng >.instance.ChangePriority( m_prefab as nguiLoader, loadPri );
			}
			if( m_resList != null ) {
				foreach( var res in m_resList ) {
					if( res != null ) {
						// アトラス ダウンロード優先度変更
						SingletonMonoBehaviour< nguiResourceMng >.instance.ChangePriority( res as nguiLoader, loadPri );
					}
				}
			}
		}
	}

	/// <summary>リソース解放.</summary>
	public void Release()
	{
		// Hands the prefab and dependency loaders back to nguiResourceMng without clearing any
		// field, so the object keeps its asset and status.
		if( m_prefab != null ) {
			SingletonMonoBehaviour< nguiResourceMng >.instance.Release( m_prefab as nguiLoader );
		}

		// prefabで使用している他のリソースを解放
		if( m_resList != null ) {
			foreach( var res in m_resList ) {
				if( res != null ) {
					SingletonMonoBehaviour< nguiResourceMng >.instance.Release( res as nguiLoader );
				}
			}
		}
	}

	/// <summary>インスタンス化.</summary>
	public virtual GameObject Instantiate( Transform parent = null )
	{
		// 生成済み or リソースなし時はインスタンス作成しない
		if( isEnable == false ) return null;
		// Only one live instance per object: a second call returns null until DestroyOnly or
		// Unload clears m_transform.
		if( m_transform != null ) return null;
		if( m_asset == null ) return null;

		GameObject liInst = null;

		// インスタンス作成
		liInst = UnityEngine.Object.Instantiate( m_asset ) as GameObject;

		if( liInst == null ) return null;

		// Copying the asset name drops the "(Clone)" suffix Unity appends to instantiated objects.
		liInst.name = m_asset.name;
		// 非表示状態で無効に
		bool bActiveSelf = liInst.activeSelf;
		// The clone stays inactive while fonts, resource swaps and the animator are applied, and
		// is reactivated only if it started active.
		if( bActiveSelf ) liInst.SetActive( false );

		// インスタンスのTransform取得
		m_transform = liInst.transform;

		// テスト用
		if( onInstantiate != null ) {
			onInstantiate( m_transform, isInApp );
		}
		
		// デフォルトリソースの場合はフォントリソースを探してセット（でふぉフォントはresources保存のものを流用）
		if( isInApp ) {
			// In-app prefabs get the default dynamic font on labels that have neither a bitmap nor
			// a TrueType font. The resource manager's copy is tried first, then the one under
			// Resources.
			EarthUILabel[] labels = m_transform.GetComponentsInChildren<EarthUILabel>( true );
			if( labels != null ) {
				// デフォルトフォントリソース
				string fontDefaultName = Earth.FontName.Get( eFontDynamic.DQ );
				Font   fontDefault     = SingletonMonoBehaviour< nguiResourceMng >.instance.GetAsset( fontDefaultName, eUIResType.Font ) as Font;
				if( fontDefault == null ) {
					fontDefault = Resources.Load< Font >( string.Format( "UI/Font/uiapp_font_{0}", fontDefaultName ) );
				}
				// 未設定のラベルにセット
				for( int i = labels.Length - 1 ; i >= 0 ; i-- ) {
					if( labels[ i ].bitmapFont == null && labels[ i ].trueTypeFont == null ) {
						labels[ i ].trueTypeFont = fontDefault;
					}
				}
			}
		} else {
			// デフォルトリソースではない場合、リソース入れ替え
			EarthUIResSetter setter = liInst.GetComponent< EarthUIResSetter >();
			if( setter != null ) {
				// Downloaded prefabs may carry an EarthUIResSetter; uiUtil.SetResources applies
				// it, and then the setter is removed.
				uiUtil.SetResources( setter );
				setter.Destroy();
			}
		}

		// アニメーターUIを付加
		uiUtil.AddAnimatorUI( m_transform );

		// 表示状態を戻す
		if( bActiveSelf ) liInst.SetActive( true );

		// coverTypeを考慮して親に置く
		if( setParentOfInstance != null ) {
			// The parent argument is used only through this delegate; if the delegate is unset,
			// the instance stays unparented.
			setParentOfInstance.Invoke( m_transform, parent );
		}

		return liInst;
	}

	// 親付きでインスタンス化
	public GameObject Instantiate( GameObject parent )
	{
		// The cast selects the Transform overload; a bare null would be ambiguous between the two
		// overloads.
		return parent != null ? Instantiate( parent.transform ) : Instantiate( (Transform)null );
	}

	/// <summary>Instance生成時に親に指定するコールバック.textureでない場合の自動判定用</summary>
	public static Action< Transform, Transform > setParentOfInstance = null;

	#endregion

	#region Private
	
	private void LoadPrefabInApp()
	{
		m_status = nguiLoader.eStatus.Loading;

		// Finishes synchronously: SetAssetInApp ends in OnError or OnComplete before the
		// constructor returns.
		m_prefab = SingletonMonoBehaviour< nguiResourceMng >.instance.LoadInApp( prefabname, eUIResType.Prefab );

		SetAssetInApp();
	}

	private void SetAssetInApp()
	{
		m_asset = m_prefab == null ? null : m_prefab.asset;

		if( m_asset == null ) {
			OnError();
		} else {
			OnComplete();
		}
	}

	protected void LoadPrefab()
	{
		// 開始（状態を「通信中」に）
		m_status = nguiLoader.eStatus.Loading;

		// prefab読み込み予約
		m_prefab = SingletonMonoBehaviour< nguiResourceMng >.instance.Load( m_prefabname, eUIResType.Prefab, m_loadPri );

		// A loader that is not an nguiLoader is an in-app copy and is handled synchronously.
		// Effects wait for the prefab alone; other prefabs wait for both the prefab and the info
		// resource.
		if( m_prefab == null ) {
			OnError();
		} else if( isInApp ) {
			// アプリ内最新版なら使用してOK
			SetAssetInApp();
		} else if( isEffect == true ) {
			// エフェクトはinfo不要
			m_loadedCount = 0;
			m_prefab.RegisterCallBackOnLoaded( OnLoadedPrefab );
		} else {
			// infores読み込み予約
			if( m_resList == null ) {
				// 使用するリソースリスト
				m_resList = new List<nguiLoaderBase>();
				// 0番目はinfoRes
				m_resList.Add( SingletonMonoBehaviour< nguiResourceMng >.instance.Load( m_prefabname, eUIResType.InfoRes, m_loadPri ) );
			}

			// Both loaders report to OnLoadedPrefab, which counts them; m_loadedCount reaches 2
			// once both have reported.
			if( m_resList[ 0 ] == null ) {
				// 読み込み失敗
				OnError();
			} else {
				m_loadedCount = 0;
				m_prefab.RegisterCallBackOnLoaded( OnLoadedPrefab );
				m_resList[ 0 ].RegisterCallBackOnLoaded( OnLoadedPrefab );
			}
		}
	}

	/// <summary>prefab&infores読み込み終了コールバック.</summary>
	protected void OnLoadedPrefab( nguiLoaderBase loader )
	{
		// 通信中じゃないならキャンセル、予約に使用したNGUIローダーは解放
		if( m_status != nguiLoader.eStatus.Loading ) return;

		// Counted before the null and error checks, so a failed loader still advances the count.
		++m_loadedCount;

		if( loader == null ) {
			// 通信失敗
			OnError();
			return;
		}

		// リーク防止
		SingletonMonoBehaviour< nguiResourceMng >.instance.Release( loader as nguiLoader );

		if( loader.isError ) {
			// 通信失敗
			OnError();
		} else if( isEffect == true ) {
			// エフェクトはinfo不要
			m_asset = m_prefab == null ? null : m_prefab.asset;
			OnComplete();
		} else if( m_loadedCount == 2 ) {
			// prefabとinforesが揃ったらinfo内容に基づいた読み込み

			// prefab情報取得
			m_asset = m_prefab == null ? null : m_prefab.asset;

			// With the prefab and info resource both in, the dependencies listed by the info
			// resource are requested next. m_asset is already set, but completion waits for them.
			LoadRes();
		}
	}

	/// <summary>prefabに使用している他のリソースの読み込み確認.</summary>
	protected void LoadRes()
	{
		// prefabのリソースは割愛

		if( m_resList != null && m_resList.Count == 1 ) {
			// infoResの表示情報を展開
			if( m_resInfo == null ) {
				// resInfoのTextAsset
				TextAsset asset = m_resList[ 0 ].asset as TextAsset;
				// If the info resource is not a TextAsset, m_resInfo stays null and no dependency
				// is requested.
				if( asset != null ) {
					m_resInfo = new EarthUIResInfo();
					m_resInfo.SetInfoData( asset.bytes );
				}
			}

			// それ以外のリソースを取得
			if( m_resInfo != null ) {
				int unCount = m_resInfo.resCount;
				string liPath;
				eUIResType liType;
				nguiSpriteMng.SpriteLoader liSprite = null;
				for( int i = 0 ; i < unCount ; i++ ) {
					// パスとタイプ取得
					m_resInfo.GetRes( i, out liPath, out liType );
					// 読み込みリストに追加
					switch( liType ) {
					case eUIResType.Sprite:
						// A sprite yields two entries, its sprite loader and its mask loader.
						// Shaders add nothing, and any other type adds the manager's loader even
						// if it is null.
						liSprite = SingletonMonoBehaviour< nguiSpriteMng >.instance.Load( liPath, m_loadPri );
						if( liSprite != null ) {
							// SpriteとMask
							m_resList.Add( liSprite.sprite );
							m_resList.Add( liSprite.mask   );
						}
						break;
					case eUIResType.Shader:
						// シェーダーはnguiResourceMngで読み込まない
						break;
					default:
						m_resList.Add( SingletonMonoBehaviour< nguiResourceMng >.instance.Load( liPath, liType, m_loadPri ) );
						break;
					}
				}
				
				// リソース読み込み確認
				unCount = m_resList.Count;
				// Example: the info resource plus one sprite gives three entries. The count
				// restarts at 1 for index 0, two OnLoadedRes calls bring it to 3, equal to Count,
				// and OnComplete runs. With no dependencies, the load completes at once.
				if( 1 < unCount ) {
					// 依存リソースがある場合、prefab/infores分の読み込み完了フラグを進める
					m_loadedCount = 1;
					nguiLoaderBase liRes;
					for( int i = 1 ; i < unCount ; i++ ) {
						liRes = m_resList[ i ];
						if( liRes != null ) {
							// A null entry is counted straight away through OnLoadedRes(null)
							// rather than waited on.
							liRes.RegisterCallBackOnLoaded( OnLoadedRes );
						} else {
							// 読み込み失敗
							OnLoadedRes( null );
						}
					}
				} else {
					// 読み込み完了
					OnComplete();
				}
			}
		}
	}

	/// <summary>依存リソース読み込み終了コールバック.</summary>
	protected void OnLoadedRes( nguiLoaderBase loader )
	{
		// 通信中じゃないならキャンセル、予約に使用したNGUIローダーは解放
		if( m_status != nguiLoader.eStatus.Loading ) return;

		// A null loader is not released but still counts toward completion.
		if( loader != null ) {
			// リーク防止
			SingletonMonoBehaviour< nguiResourceMng >.instance.Release( loader as nguiLoader );
		}

		++m_loadedCount;
		if( m_resList == null ) {
			// 読み込み失敗
			OnError();
			return;
		}

		int unCount = m_resList.Count;
		// Completion needs the count to equal the list size exactly; overshooting it ends in
		// OnError.
		if( unCount == m_loadedCount ) {
			// 読み込み完了
			OnComplete();
		} else if( unCount < m_loadedCount ) {
			// 依存リソース数より多い時に読まれた（レアケース：ロード中に連続でUnLoad）場合は読み込み失敗扱い
			OnError();
		}
	}

	/// <summary>ダウンロードエラー.</summary>
	protected void OnError()
	{
		// 通信中じゃないならキャンセル
		if( m_status != nguiLoader.eStatus.Loading ) return;

		// エラー状態に
		m_status = nguiLoader.eStatus.Error;

		// コールバック
		if( m_callback != null ) m_callback( this );
	}

	/// <summary>ダウンロード完了.</summary>
	protected void OnComplete()
	{
		// OnError and OnComplete fire at most once per load, because both require the Loading
		// status and leave it.
		if( m_status != nguiLoader.eStatus.Loading ) return;

		// 完了状態に
		m_status = nguiLoader.eStatus.Complete;
		
		// コールバック
		if( m_callback != null ) m_callback( this );
	}
	#endregion
}
