/*
 * Loads a weapon prefab. For categories that HasWeaponMotion accepts, it also loads a motion
 * bundle and copies that bundle's animator controller onto the weapon instance.
 */
using UnityEngine;
using System.Collections;

public class CElementItem : CElement
{
	public CElementItem( int prio, AvatarLoadObj obj ) : base( prio, obj )
	{
		
	}
	
	// モーションがついてくるかどうか
	string		motionPath;
	bool		hasMotion;
	
	RuntimeAnimatorController	ctrl;

	public override IEnumerator Load(string path, string type)
	{
		exRequest = LoadAsset( path, null, typeof(GameObject) );
		
		while( exRequest.IsLoading() == true ){ yield return 0; }
		if( exRequest.IsError() == true ){
			yield break;
		}
		 
		eEQUIPMENT_CATEGORY category = AvatarUtil.GetWeaponCategoryFromPath( path );
		
		Animator animator = null;
		
		if( AvatarUtil.HasWeaponMotion( category ) ){
			
			// The type and the two-digit category value name the bundle: type "t" with a category
			// whose value is 4 gives "object_chara/weapons/t_weapon_04.assetbundle".
			string weapon_name = type + "_weapon_"+ ((int)category).ToString("00");
			
			motionPath = "object_chara/weapons/" + weapon_name + ".assetbundle";
			
			// Waits for the motion bundle before instantiating, because exSubRequest is read right
			// after.
			yield return loadObj.StartCoroutine(LoadWeaponMotion( motionPath, null ));
			
			m_gameObject = GameObject.Instantiate( exRequest.asset ) as GameObject;
			// Only this branch deactivates the instance. hasMotion and ctrl are set only when the
			// motion prefab's Animator carries a controller.
			m_gameObject.SetActive(false);
			
			animator = m_gameObject.GetComponent<Animator>();
			if( animator != null ){

				GameObject motion_base = exSubRequest.asset as GameObject;

				Animator anim = motion_base.GetComponent<Animator>();
				
				if( anim != null ){
					if( anim.runtimeAnimatorController != null ){
						animator.runtimeAnimatorController = anim.runtimeAnimatorController;
						ctrl = anim.runtimeAnimatorController;
						hasMotion = true;
					}
					anim.enabled = false;
				}

				motion_base.SetActive( false );
			}
		}else{
			m_gameObject = GameObject.Instantiate( exRequest.asset ) as GameObject;
		}
		
		animator = m_gameObject.GetComponent<Animator>();
		if( animator != null ){
			// アバターの移動をルートで行わないための処置
			animator.applyRootMotion = false;
		}
	}
	
	public override bool HasMotion(){
		return hasMotion;
	}
	
	public override RuntimeAnimatorController GetWeaponController(){
		return ctrl;
	}
	
	public IEnumerator LoadWeaponMotion( string path , string name ){
		exSubRequest = LoadAsset( path, name  ,typeof(GameObject));
		
		while( exSubRequest.IsLoading()){ yield return 0; }
		
		if( exSubRequest.IsError())yield break;
	}
}
