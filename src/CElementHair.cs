/*
 * Loads a hair element: the mesh from path + suffix + "_hair.assetbundle" and the texture from
 * path + ".assetbundle", and waits for both together. matIdx is only recorded in hairColorIndex.
 */
using UnityEngine;
using System.Collections;

public class CElementHair : CElement
{
	public int hairColorIndex;

	public CElementHair( int prio, AvatarLoadObj obj ) : base( prio, obj )
	{
	}
	
	public override IEnumerator Load( string path, string suffix, int matIdx, cbLoad cbload, int num )
	{
		abPath = path + suffix + "_hair.assetbundle";
		
		string texPath = path + ".assetbundle";
		
		hairColorIndex = matIdx;
		
		renderObjectRequest = LoadAsset( abPath, "rendererobject", typeof(GameObject));
		
		textureRequest = LoadAsset( texPath, null , typeof(Texture2D));
		
		foreach( ExternalRequest pair in exRequests ){
			
			while( pair != null && pair.IsLoading() == true ){ yield return null; }
			
		}
		
		// The callback runs before isValid is set, so IsValid still reports false inside it.
		if( cbload != null ){cbload( num );}
		
		isValid = true;
	}
	
	public override Texture2D GetTexture()
	{
		Texture2D ret = textureRequest.asset as Texture2D;
		
		return ret;
	}
	
}
