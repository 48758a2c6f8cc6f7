/*
 * Loads the asset bundles one avatar element needs through ExternalMng and keeps the requests, the
 * instantiated object and the upper and lower body renderers. Requests live in exRequests, one
 * slot per ABRequest value and reached through the named properties, plus exRequest and
 * exSubRequest for single-asset loads. A Load coroutine starts the requests, yields until they
 * stop loading, then instantiates and sets isValid, so the getters need it to finish first.
 * ReleaseAssetBundles and Unload both walk every stored request, and Unload also destroys the
 * instantiated object. Subclasses override the Load variants; most base versions only invoke the
 * callback.
 */
using UnityEngine;
using System.Collections;

/// <summary>
/// 3DAvatorに必要なAssetBundleを読み込む。
/// １つのクラスが情報をひとまとめにして扱うといういまいち統一できていないクラスだが、
/// 装備品の部分部分を管理するパーツアバターを考慮して作られている。
/// </summary>
public class CElement
{
	/// <summary>
	/// Values index exRequests, which has MAX slots. The properties below name the first six.
	/// </summary>
	public enum ABRequest
	{
		CHARA_BASE = 0,
		RENDER_OBJECT,
		MATERIAL,
		TEXTURE,
		TEXTURE_NAME,
		MATERIAL_NAME,
		
		RESERVED_TO = 15,
		MAX = 16,
	}
	
	public string name;
	
	protected AvatarLoadObj loadObj;
	
	protected static readonly eLOAD_PATH def_path = eLOAD_PATH.AVATAR;
	
	protected ExternalRequest[] exRequests = new ExternalRequest[(int)ABRequest.MAX];
	

	
	protected ExternalRequest exRequest;
	protected ExternalRequest exSubRequest;
	
	protected ExternalRequest baseRequest
	{
		get{ return exRequests[(int)ABRequest.CHARA_BASE]; }
		set{ exRequests[(int)ABRequest.CHARA_BASE] = value; }
	}
	protected ExternalRequest renderObjectRequest
	{
		get{ return exRequests[(int)ABRequest.RENDER_OBJECT]; }
		set{ exRequests[(int)ABRequest.RENDER_OBJECT] = value; }
	}	
	protected ExternalRequest materialRequest
	{
		get{ return exRequests[(int)ABRequest.MATERIAL]; }
		set{ exRequests[(int)ABRequest.MATERIAL] = value; }
	}
	protected ExternalRequest materialNameRequest
	{
		get{ return exRequests[(int)ABRequest.MATERIAL_NAME]; }
		set{ exRequests[(int)ABRequest.MATERIAL_NAME] = value; }
	}
	protected ExternalRequest textureRequest
	{
		get{ return exRequests[(int)ABRequest.TEXTURE]; }
		set{ exRequests[(int)ABRequest.TEXTURE] = value; }
	}
	
	protected ExternalRequest textureNameRequest
	{
		get{ return exRequests[(int)ABRequest.TEXTURE_NAME]; }
		set{ exRequests[(int)ABRequest.TEXTURE_NAME] = value; }
	}
	
	protected string abPath;

	// ロードすると生成される
	protected GameObject m_gameObject = null;

	protected SkinnedMeshRenderer m_upper = null;
	protected SkinnedMeshRenderer m_lower = null;
	
	/// <summary>
	/// Load priority passed to ExternalMng for every request made through the three-argument
	/// LoadAsset.
	/// </summary>
	int priority = 40;
	
	public CElement( int prio, AvatarLoadObj obj ){
		
		// In high-priority mode every element loads at priority 10 and the prio argument is
		// ignored.
		if( SingletonMonoBehaviour<AvatarMng>.instance.isHIPriorityMode ){
			priority = 10;
			
		}else{
			priority = prio;
		}
		
		loadObj = obj;
	}
	
	// 有効かどうかのフラグ
	protected bool isValid = false;
	
	public delegate void cbLoad( int num );


    // 設定されているnameを設定する。SetNameで設定できる。
	public void SetName( string in_name )
	{
		 name= in_name;
	}
	
	/// <summary>
	/// 適応しているかどうかを聞く関数。
	/// </summary>
    /// <returns>有効かどうか</returns>
	public bool IsValid()
	{
		return isValid;
	}
	
	// ゲームオブジェクトを返す。
	public GameObject GetObject()
	{
		return m_gameObject;
	}
	
	// 上半身の mesh_rendererを返す
	public SkinnedMeshRenderer GetUpper()
	{
		return m_upper;
	}
	
	// 下半身の mesh_rendererを返す
	public SkinnedMeshRenderer GetLower()
	{
		return m_lower;
	}
	
	// 新しく gameObjectを生成する。
	public GameObject GetNewObject()
	{
		// Each call makes a new instance, owned by the caller, with all skinned renderers
		// disabled. It relies on baseRequest, which only Load(path, matIdx, cbload, num) sets.
		if( baseRequest.asset != null ){
			GameObject rttn_obj = GameObject.Instantiate( baseRequest.asset ) as GameObject;
			SkinnedMeshRenderer[] ren_arr = rttn_obj.GetComponentsInChildren<SkinnedMeshRenderer>();
			foreach( SkinnedMeshRenderer ren in ren_arr )
			{
				ren.enabled = false;
			}
			return rttn_obj;
		}
		return null;
	}

	protected ExternalRequest LoadAsset( string path, string name, System.Type type ){
		return LoadAsset( path, name, type, priority, def_path );
	}

    protected ExternalRequest LoadAsset(string path, string name, System.Type type, int prio, eLOAD_PATH load_path)
    {
        return SingletonMonoBehaviour<ExternalMng>.instance.LoadAsset(path, name, type, prio, load_path);
    }

    protected void ReleaseAB(ExternalRequest req)
    {
        // Null slots are skipped, so both release paths can walk the whole exRequests array.
        if (req == null) return;
        SingletonMonoBehaviour <ExternalMng>.instance.ReleaseAssetBundle(req );
    }

    protected void UnloadAB(ExternalRequest req)
    {
		if( req == null ) return ;
        SingletonMonoBehaviour<ExternalMng>.instance.Unload(req);
    }

	public virtual void ReleaseAssetBundles()
	{
		ReleaseAB( exRequest );
		ReleaseAB( exSubRequest );
		for( int i = 0; i < exRequests.Length; i++ ){
			ReleaseAB( exRequests[i] );
		}
	}
	
    /// <summary>
    /// Avatarが不要になった場合の削除処理
    /// </summary>
    public virtual void Unload(bool shallowUnload = false)
    {
        // Clears the renderer references and passes each request to ExternalMng.Unload before the
        // object is released and destroyed. shallowUnload is passed through to
        // SystemUtil.ReleaseGameObjectAsset.
        m_upper = null;
        m_lower = null;

        if (exRequest != null)
        {
            UnloadAB(exRequest);
        }
        if (exSubRequest != null)
        {
            UnloadAB(exSubRequest);
        }

        for (int i = 0; i < exRequests.Length; i++)
        {
            UnloadAB(exRequests[i]);
        }
		SystemUtil.ReleaseGameObjectAsset( m_gameObject, shallowUnload );
		GameObject.Destroy( m_gameObject );
    }

	public virtual IEnumerator Load( string path, string suffix, int matIdx, cbLoad cbload, int num ){
		
		// The base version loads nothing and invokes the callback at once; CElementHair overrides
		// it.
		if( cbload != null ){cbload( num );}
		yield break;
	}

	public virtual IEnumerator Load( string path, int matIdx, cbLoad cbload, int num ){
		
		abPath = path;
		
		// All four requests start before any wait, so they load in parallel. The material and
		// texture requests are added later, once their name lists arrive.
		materialNameRequest = LoadAsset( path, "materialnames", typeof(StringHolder));
		textureNameRequest = LoadAsset( path, "texturenames", typeof(StringHolder));
	
		baseRequest = LoadAsset( path, "characterbase", typeof(GameObject));

		renderObjectRequest = LoadAsset( path, "rendererobject", typeof(GameObject));
		
		while( materialNameRequest.IsLoading() == true ){ yield return 0; }
		
		if( materialNameRequest.asset != null ){

			int idx = 0;
			
			StringHolder ml = materialNameRequest.asset as StringHolder;
			
			if( ml != null && ml.content != null && idx >= 0 && idx < ml.content.Length ){
				// idx stays 0, so the first material name is always taken.
				materialRequest = LoadAsset( path, ml.content[idx], typeof(Material));
			}
		}
		
		// テクスチャのデータを読み込むのですが、テクスチャも
		// マテリアルと同じようにデータを読み込まなくてはならない。
		while( textureNameRequest.IsLoading() == true ){ yield return 0; }
		
		if( textureNameRequest.asset != null ){
			
			StringHolder ml = textureNameRequest.asset as StringHolder;
			
			// The texture index is matIdx + 1 clamped to 1..4: matIdx 0 gives 1, 2 gives 3, 9
			// gives 4 and -3 gives 1. Entry 0 of the name list is never chosen here.
			matIdx = Mathf.Clamp( matIdx + 1, 1, 4 );
			
			if( ml != null && ml.content != null && matIdx >= 0 && matIdx < ml.content.Length ){
				textureRequest = LoadAsset( path, ml.content[matIdx] , typeof(Texture2D));
			}
		}
		
		// Waits on every non-null slot before instantiating, including the material and texture
		// requests added above.
		foreach( ExternalRequest pair in exRequests ){
			
			while( pair != null && pair.IsLoading() == true ){ yield return null; }
			
		}
		
		if( baseRequest.asset != null ){
			
			m_gameObject = GameObject.Instantiate( baseRequest.asset ) as GameObject;

			SkinnedMeshRenderer[] ren_arr = m_gameObject.GetComponentsInChildren<SkinnedMeshRenderer>();
			
			foreach( SkinnedMeshRenderer ren in ren_arr )
			{
				// Renderers are matched by name, the last one containing "upbody" or "lowbody"
				// wins, and all of them start disabled.
				if( ren.name.Contains( "upbody") ){
					m_upper = ren;
				}else if( ren.name.Contains( "lowbody") ){
					m_lower = ren;
				}
				ren.enabled = false;
			}

		}
		
		// isValid is set even when the character base asset is null and nothing was instantiated.
		isValid = true;
		
		if( cbload != null ){cbload( num );}
	}
	
	public virtual IEnumerator LoadSingle( string path , cbLoad cbload = null, int num = 0 ){
		
		abPath = path;
		
		// Requests the bundle's asset with a null name as a GameObject. On error the coroutine
		// ends without setting isValid or calling the callback.
		exRequest = LoadAsset( path, null  ,typeof(GameObject));
		
		while( exRequest.IsLoading()){ yield return null; }
		
		if( exRequest.IsError())yield break;
		
		m_gameObject = GameObject.Instantiate( exRequest.asset ) as GameObject;
		
		isValid = true;
		
		if( cbload != null ){cbload( num );}
	}
	
	public virtual IEnumerator Load( string path, string type ){
		yield break;
	}
	
	public virtual IEnumerator Load(string path, int skinColorIdx, int hairColorIdx, 
	                                 int decalTypeIdx, int decalColorIdx, int facialExpressionIdx, 
	                                 cbLoad cbload = null, int num = 0 ){
		
		if( cbload != null ){cbload( num );}
		yield break;
	}

	/// <summary>
	/// 歩行はreturnにしておいたほうがいいかも
	/// </summary>
	/// <returns></returns>
	public RuntimeAnimatorController GetMotion()
	{
		// Reads exRequest as an animator controller, which CElementMotion.LoadSingle loads. Where
		// exRequest holds a GameObject, the cast yields null.
		return exRequest.asset as RuntimeAnimatorController;
	}
	
	public virtual RuntimeAnimatorController GetWeaponController(){
		return null;
	}
	
	// 新規マテリアル取得する
	public virtual Material GetMaterial()
	{
		if( materialRequest != null ) {
			// Assigning the texture also rewrites the main texture on every material of m_upper
			// and m_lower, where Load found them.
			Material mat = GameObject.Instantiate( materialRequest.asset) as Material;
			if( textureRequest != null ){
				mat.mainTexture = textureRequest.asset as Texture2D;
				if( m_upper != null ){
					foreach( Material mat1 in m_upper.materials ){
						mat1.mainTexture = mat.mainTexture;
					}
				}
				if( m_lower != null ){
					foreach( Material mat2 in m_lower.materials ){
						mat2.mainTexture = mat.mainTexture;
					}
				}
			}

			// Each call returns a new Material copy, so each caller owns its own.
			if( mat != null ) {
				return mat;
			}
		}

		return null;
	}
	
	// メッシュの名前取得する
	public string GetMeshName()
	{
		// Reads the render object prefab without instantiating it, and returns empty when it did
		// not load.
		GameObject go = renderObjectRequest.asset as GameObject;
		if( go == null ){
			return string.Empty;
		}

		SkinnedMeshRenderer smr = (SkinnedMeshRenderer)go.renderer;
		
		return smr.sharedMesh.name;
	}

	// 新しいSkinnedMeshRendererを作成して返す これはInstantiate毎に呼ぶ必要があり
	public SkinnedMeshRenderer GetSkinnedMeshRenderer()
	{
			if( renderObjectRequest.asset == null ) {
				return null;
			}

			// A new instance is made on each call and the caller owns it. The result is null if
			// its renderer is not a SkinnedMeshRenderer.
			GameObject go = GameObject.Instantiate( renderObjectRequest.asset ) as GameObject;
			if( go == null ) {
				return null;
			}

			if( go.renderer == null ) {
				return null;
			}
					
			// Without a material, the path decides the suffix appended to shared texture names.
			// These are shared assets, so a texture that already ends with the suffix is not changed
			// again. Textures with "_h" or "skin" in the name are left alone.
			if( materialRequest != null ) {
				Material mat = materialRequest.asset as Material;
				if( mat != null ) {
					go.renderer.material = mat;
				}
			}else{
			

				string postfix = null;
				
				// 装飾品のサフィックス
				if( abPath.Contains(   "head." ) ){
					postfix = "_head";
				}else if( abPath.Contains(   "upbody." ) ){
					postfix = "_upper";
				}else if( abPath.Contains(   "lowbody." ) ){
					postfix = "_lower";
				}

				Material[] mats = go.renderer.sharedMaterials;
				
				for( int i = 0; i < mats.Length; i++ ){
					
					if( mats[i] == null ){
						continue;
					}

					if( mats[i].mainTexture == null  ){
						continue;
					}

					// hになっている奴以外
					if( !mats[i].mainTexture.name.Contains( "_h")
					&& !mats[i].mainTexture.name.Contains( "skin")
					&& postfix != null && !mats[i].mainTexture.name.EndsWith( postfix )
					){
						mats[i].mainTexture.name += postfix;
					}

				}
			}

		return go.renderer as SkinnedMeshRenderer;
	}
	
	// テクスチャの取得
	public virtual Texture GetTexture( int idx )	//idx...1:skin 2:hair 3:decal 4:decalColor 5:[eye] 
	{
		return null;
	}
	
	public virtual Texture2D GetTexture()
	{
		return null;
	}
	
	public virtual bool HasMotion(){
		return false;
	}
	
	
	public bool IsIncludeShowMaterial()
	{
		GameObject go = renderObjectRequest.asset as GameObject;
		if( go == null ){
			return false;
		}


		// Checks the material names on the render object prefab; the hide variant below differs
		// only in the substring it looks for.
		foreach( Material mat in go.renderer.sharedMaterials ){
			if( mat.name.Contains( "show" )){
				return true;
			}
		}
		return false;
	}
	
	
	public bool IsIncludeHideMaterial()
	{
		GameObject go = renderObjectRequest.asset as GameObject;
		if( go == null ){
			return false;
		}
		
		
		foreach( Material mat in go.renderer.sharedMaterials ){
			if( mat.name.Contains( "hide" )){
				return true;
			}
		}
		return false;
	}
}
