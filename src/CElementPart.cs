/*
 * Loads one avatar part. Paths containing "weapons" or "acs" load and instantiate a single prefab
 * right away. Other parts load material, texture and render object assets, which GetPart
 * instantiates on demand. isWeapon and abPath, both set in Load, decide which of the two kinds of
 * result GetPart returns.
 */
using UnityEngine;
using System.Collections;

/// <summary>
/// アバターの一部パーツ
/// </summary>
public class CElementPart : CElement
{
	// 攻撃・防御用の武器かどうか
	bool isWeapon;
	bool hasMotion;
	
	public CElementPart( int prio, AvatarLoadObj obj ) : base( prio, obj )
	{
	}
	
	public bool IsWeapon(){
		return isWeapon;
	}
	
	public override bool HasMotion(){
		return hasMotion;
	}
	
	// アクササリとかじゃないやつ。
	public override IEnumerator Load(string path, string type ){
		
		abPath = path;
		
		// isWeapon is only ever set to true, so a later Load on the same object does not clear it.
		if( path.Contains("weapons")){
			isWeapon = true;
		}
		
		if( isWeapon || path.Contains("acs")){
			yield return loadObj.StartCoroutine( LoadWeapon( path, type ));
		}else{
			yield return loadObj.StartCoroutine( LoadEquipment( path, type ));
		}
	}
	
	IEnumerator LoadWeapon( string path, string type){
		
		exRequest = LoadAsset( path, null  ,typeof(GameObject));
		
		while( exRequest.IsLoading()){ yield return null; }
		
		if( exRequest.IsError()){
			yield break;
		}
		
		m_gameObject = GameObject.Instantiate( exRequest.asset ) as GameObject;
		
		isValid = true;
	}
	
	IEnumerator LoadEquipment( string path, string type ){
		
		materialNameRequest = LoadAsset( path, "materialnames", typeof(StringHolder));
		textureNameRequest = LoadAsset( path, "texturenames", typeof(StringHolder));
		
		renderObjectRequest = LoadAsset( path, "rendererobject", typeof(GameObject));
		
		while( materialNameRequest.IsLoading() == true ){ yield return 0; }
		
		int idx = 0;
			
		{
			StringHolder ml = materialNameRequest.asset as StringHolder;
			
			// Takes the first material name, as CElement.Load does.
			if( ml != null && ml.content != null && idx >= 0 && idx < ml.content.Length ){
				materialRequest = LoadAsset( path, ml.content[idx], typeof(Material));
			}
		}
		
		// テクスチャのデータを読み込むのですが、テクスチャも
		// マテリアルと同じようにデータを読み込まなくてはならない。
		while( textureNameRequest.IsLoading() == true ){ yield return 0; }
		
		if( textureNameRequest.asset != null ){
			
			StringHolder ml = textureNameRequest.asset as StringHolder;
			
			int matIdx = 1;	// ケモノ用以外では 1固定。
			
			// Texture entry 1 is fixed here, while CElement.Load derives the entry from matIdx.
			if( ml != null && ml.content != null && matIdx >= 0 && matIdx < ml.content.Length ){
				textureRequest = LoadAsset( path, ml.content[matIdx] , typeof(Texture2D));
			}
		}
		
		// Waits for every non-null request, but instantiates nothing; isValid is set and no
		// callback runs.
		foreach( ExternalRequest pair in exRequests ){
			
			while( pair != null && pair.IsLoading() == true ){ yield return null; }
			
		}
		
		// Instantiationは、実体化させるタイミングで行う必要がある。
		
		isValid = true;
	}
	
	/// <summary>
	/// Weapons and accessories return the single shared instance. Armour parts return a new
	/// instance on every call, and the caller owns it.
	/// </summary>
	public GameObject GetPart()
	{
		// Weapons and "acs" paths get the instance made in LoadWeapon, which is null if that load
		// failed.
		if( isWeapon || ( abPath != null && abPath.Contains("acs") ) ){
			
			return GetObject();
		}else{
			if( renderObjectRequest == null || renderObjectRequest.asset == null ){
				return null;
			}
			
			GameObject go = (GameObject.Instantiate( renderObjectRequest.asset ) as GameObject);
			
			if( go == null ){
				// この落ち方はおとしてはいけないので、エラーで返しましょう。
				return null;
			}
			
			if( go.renderer == null ){
				// この落ち方はおとしてはいけないので、エラーで返しましょう。
				return null;
			}
			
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
					    ){
						mats[i].mainTexture.name += postfix;
					}
					
				}
			}
			
			if( go != null ){
				return go;
			}
		}
		
		return null;
	}
}
