/*
 * Loads an animator controller into exRequest, where CElement.GetMotion reads it. On error,
 * neither isValid nor the callback is set.
 */
using UnityEngine;
using System.Collections;

/// <summary>
/// アバターにモーション（アニメーション）を適応するクラス
/// </summary>
public class CElementMotion : CElement
{
	public CElementMotion( int prio, AvatarLoadObj obj ) : base( prio, obj )
	{
		
	}
	
	public override IEnumerator LoadSingle( string path , cbLoad cbload = null, int num = 0 ){
		
		abPath = path;
		
		exRequest = LoadAsset( path, null  ,typeof(RuntimeAnimatorController));
		
		while( exRequest.IsLoading()){ yield return null; }
		
		if( exRequest.IsError())yield break;
		
		isValid = true;
		
		if( cbload != null ){cbload( num );}
	}
	
}
