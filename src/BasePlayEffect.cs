/*
 * Plays particle effects and sound effects in the base scene. Awake registers named entries, each
 * holding a child path, a scale and a parent-level count. Setup turns an entry into a scene object
 * or a loaded asset and wraps it in a ParticleController, after which PlayEffectProc can restart
 * it. LoadMapEffect is polled to fill an entry's asset before the parent-taking Setup uses it. The
 * other methods play sounds or toggle effects on components found a fixed number of parent levels
 * above this transform.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Reflection;
using Object = UnityEngine.Object;

//base以下で使用するモーション再生用
//mapと違ってモーションパラメータが取れないので注意



public class BasePlayEffect : MonoBehaviour
{
	/// <summary>
	/// Per-name effect state. Awake creates the entries, and Setup and LoadMapEffect fill them in
	/// later.
	/// </summary>
	Dictionary<string, Data> m_EffectData = new Dictionary<string, Data>();

	void OnDestroy()
	{
		if(m_EffectData != null)
		{
			m_EffectData.Clear();
			m_EffectData = null;
		}
	}

	[Obfuscation(Exclude = true)]
	public void PlayEffect(string target_obj)
	{
		// The argument is not used. This always restarts the HIBANA effect, which does nothing
		// until Setup has created its controller.
		PlayEffectProc("HIBANA");
		SingletonMonoBehaviour <SoundMng>.instance.PlaySEOneShotBySec ("HOME_MAKING_ACCESSORY", 0.5f, 0);
	}

	public void PlayStart(string target_obj)
	{
	}

	public void PlayEnd(string target_obj)
	{
	}


	[Obfuscation(Exclude = true)]
	public void EffectAseStart()
	{
	}
	[Obfuscation(Exclude = true)]
	public void EffectAseStop()
	{
		// Climbs exactly five parent levels, and BaseNpcBuilder is looked up only on that one
		// ancestor.
		Transform npc_bone = GetParent(transform, 5);

		BaseNpcBuilder ctrl = npc_bone.GetComponent<BaseNpcBuilder>();
		if(ctrl != null)
		{
			ctrl.DispEffectAse(false);
		}
	}

	[Obfuscation(Exclude = true)]
	public void EffectYasaiStart()
	{
		Transform npc_bone = GetParent(transform, 5);
		BaseNpcBuilder ctrl = npc_bone.GetComponent<BaseNpcBuilder>();
		if(ctrl != null)
		{
			ctrl.DispEffectYasai(true);
		}
	}



	[Obfuscation(Exclude = true)]
	public void EffectYasaiStop()
	{
		Transform npc_bone = GetParent(transform, 5);
		
		BaseNpcBuilder ctrl = npc_bone.GetComponent<BaseNpcBuilder>();
		if(ctrl != null)
		{
			ctrl.DispEffectYasai(false);
			// Stopping the yasai effect switches the character over to the ase effect in the same
			// step.
			ctrl.DispEffectAse(true);
		}
	}

	[Obfuscation(Exclude = true)]
	public void PlaySELamp()
	{
		if( BaseMng.IsBasePlay(false, true) == false )
			return;

		SingletonMonoBehaviour<SoundMng>.instance.PlaySE("HOME_MAKING_ACCESSORY_POT");
	}
	

	[Obfuscation(Exclude = true)]
	public void PlaySERenkin()
	{
		if( BaseMng.IsBasePlay(false, true) == false )
			return;

		SingletonMonoBehaviour<SoundMng>.instance.PlaySE("HOME_MAKING_ITEM");
	}
	
	[Obfuscation(Exclude = true)]
	public void PlaySEHoucho()
	{
		if( BaseMng.IsBasePlay(false, true) == false )
			return;

		SingletonMonoBehaviour<SoundMng>.instance.PlaySE("HOME_COOKING_KNIFE");
	}

	[Obfuscation(Exclude = true)]
	public void PlaySEFootSteps()
	{
		if( BaseMng.IsBasePlay(false, true) == false )
			return;

		// Footsteps sound only for the transform that BaseNpcBuilder reports as the sound target,
		// so other walking characters stay silent.
		if( BaseNpcBuilder.IsSeMoveTarget( transform ) )
		{
			SingletonMonoBehaviour<SoundMng>.instance.PlaySE("HOME_CHARA_STEP");
		}
	}
	[Obfuscation(Exclude = true)]
	public void PlaySEJump()
	{
		if( BaseMng.IsBasePlay(false, true) == false )
			return;
		
		// The BaseAnimatorController is expected eight levels up, deeper than the five levels used
		// for BaseNpcBuilder.
		Transform npc_bone = GetParent(transform,8);

		BaseAnimatorController anime_ctrl = npc_bone.GetComponent<BaseAnimatorController>();
		if( anime_ctrl == null )
			return;

		// Plays only when the animator is not focused and no jump sound is already playing, so
		// repeated events do not stack.
		if( anime_ctrl.IsFocus() == false )
		{
			if( !SingletonMonoBehaviour<SoundMng>.instance.IsPlaying("HOME_CHARA_JUMP") )
			{
				SingletonMonoBehaviour<SoundMng>.instance.PlaySE("HOME_CHARA_JUMP");
			}
		}
	}

	[Obfuscation(Exclude = true)]
	public void PlaySEEndJump()
	{
		if( BaseMng.IsBasePlay(false, true) == false )
			return;

		// Unlike PlaySEJump there is no focus check. The landing reuses the jump sound through the
		// timed one-shot call and is skipped while one is still playing.
		if( !SingletonMonoBehaviour<SoundMng>.instance.IsPlaying("HOME_CHARA_JUMP") )
		{
			SingletonMonoBehaviour<SoundMng>.instance.PlaySEOneShotBySec("HOME_CHARA_JUMP", 0.3f, 10);
		}
	}

	/// <summary>
	/// Walks count parents up by recursion. Example: with A under B under C, GetParent(A, 2) calls
	/// GetParent(B, 1), then GetParent(C, 0), which returns C. A count of zero or less returns
	/// trans itself, and if the chain ends early the result is null.
	/// </summary>
	public Transform GetParent(Transform trans, int count)
	{
		Transform ans = trans;
		if( count > 0 && trans != null )
		{
			ans = GetParent(trans.parent ,count-1);
		}
		return ans;
	}


	public Object GetRes(string target_obj)
	{
		// Returns null for unknown names, and also for known names whose res has not been set yet.
		if( m_EffectData.ContainsKey(target_obj) )
		{
			return m_EffectData[target_obj].res;
		}

		return null;
	}


	void Awake()
	{
		// HIBANA searches from six parents above this transform. CHIMNEY, with a count of 0,
		// searches under this transform itself.
		m_EffectData["HIBANA"]	= new Data("obj_offset02/obj_offset02_rot/ef_hibana001", 0.3f, 6);
		m_EffectData["CHIMNEY"]	= new Data("offset_service/offset_House/offset_effect/ef_smoke_house/smoke01", 1.0f, 0);
	}
	
	public void PlayEffectProc(string targetEffect)
	{
		// Unknown names are ignored, and so are entries whose controller Setup has not created
		// yet.
		if( !m_EffectData.ContainsKey(targetEffect) )
			return;

		Data data = m_EffectData[targetEffect];
		
		if( data.ctrl == null )
			return;

		// Stop comes before Play so a running effect restarts from the beginning instead of
		// continuing.
		data.ctrl.Stop();
		data.ctrl.Play();
	}




	/// <summary>
	/// Meant to be polled. The first call starts an asynchronous load and returns false, and later
	/// calls return false until the request reports loaded. Then the asset is copied into res and
	/// the call returns true. Unlike the other methods, an unknown name throws from the dictionary
	/// indexer.
	/// </summary>
	public bool LoadMapEffect(string targetEffect)
	{
		Data data = m_EffectData[targetEffect];

		string file_name = data.fileName;

		if( data.request == null )
		{
			data.request = SingletonMonoBehaviour<ExternalMng>.instance.LoadAsset(	
				"object_map/MapEffect01/" + file_name + ".unity3d",
				file_name,
				typeof(GameObject),
				10,
				eLOAD_PATH.APP );
		}
		else if( data.request.IsLoaded() == true )
		{
			data.res = data.request.asset;
			return true;
		}

		return false;
	}

	public bool Setup(string[] targetEffects)
	{
		// Each name goes through the single-name Setup, which silently skips failures, so the
		// result is true whatever happened.
		foreach(string setup in targetEffects)
		{
			Setup(setup);
		}
		return true;
	}

	public void Setup(string targetEffect)
	{
		if( !m_EffectData.ContainsKey(targetEffect) )
			return;
		
		Data data = m_EffectData[targetEffect];

		Transform offsetTrans = transform;
		// Climbs parentCount levels (six for HIBANA), and the child path is then searched from
		// that ancestor.
		for(int i=0; i<data.parentCount; ++i)
		{
			offsetTrans = offsetTrans.parent;
		}
		if( offsetTrans == null )
			return;
		offsetTrans = offsetTrans.FindChild(data.path);
		if( offsetTrans == null )
			return;
		// The found scene object itself becomes res, so GetRes returns it rather than a loaded
		// asset.
		data.res = (GameObject)offsetTrans.gameObject;

		Vector3 local_pos = offsetTrans.localPosition;

		// The controller is created under the found object's parent at that object's local
		// position, so the effect appears where the object was placed.
		data.ctrl = ParticleController.Create(offsetTrans.gameObject, offsetTrans.parent, 1.3f, ParticleController.Type.Normal, ParticleController.DestroyType.None, local_pos);

		data.ctrl.Init(30);
		// The entry's scale becomes the controller size: 0.3 for HIBANA and 1.0 for CHIMNEY.
		data.ctrl.size = data.scale;
	}

	public void Setup(string targetEffect, Transform parent)
	{
		if( !m_EffectData.ContainsKey(targetEffect) )
			return;
		
		Data data = m_EffectData[targetEffect];

		Vector3 vPos = Vector3.zero;
		// Needs res to already hold a GameObject, from LoadMapEffect or an earlier Setup. The
		// effect is placed at the origin of the given parent.
		data.ctrl = ParticleController.Create((GameObject)data.res, parent, 1.8f, ParticleController.Type.Normal, ParticleController.DestroyType.None, vPos);

		data.ctrl.Init(30);
		data.ctrl.size = data.scale;
	}
	
	
	public void SetupBillboard(string targetEffect)
	{
		if( !m_EffectData.ContainsKey(targetEffect) )
			return;
		
		Data data = m_EffectData[targetEffect];
		// ビルボードをアタッチ
		BaseObjBillboard billboard = data.ctrl.gameObject.AddComponent<BaseObjBillboard>();
		// ビルボードターゲットを作る
		GameObject billboard_target = new GameObject("billboard_target");
		// Requires ctrl to exist and its transform to have a grandparent, under which the
		// billboard target is created.
		Transform mother = data.ctrl.transform.parent.parent;
		billboard_target.transform.parent = mother;
		Vector3 offset_pos = billboard_target.transform.localPosition;
		// Example: mother at local x 2 with scale 0.5 gives an offset of -4. After mother's
		// scaling that becomes -2, which cancels mother's +2, so the target lines up with the x of
		// mother's parent's origin, ignoring rotation.
		offset_pos.x = -mother.localPosition.x / mother.localScale.x;//回転の中心点のため
		offset_pos.y = 0.0f;
		offset_pos.z = 0.0f;
		billboard_target.transform.localPosition = offset_pos;
		
		billboard.SetOffsetTarget(billboard_target.gameObject);
	}
	
	
	//ローカルクラス
	class Data
	{
		/// <summary>
		/// path, scale and parentCount are fixed per entry. request, res and ctrl are runtime state
		/// filled by LoadMapEffect and Setup.
		/// </summary>
		public string			path;
		public float			scale;
		public int				parentCount;
		public string			fileName;
		public ExternalRequest	request;
		public Object			res;
		public ParticleController ctrl;

		public Data(string _path, float _scale, int parent_count, string _file_name)
		{
			fileName = _file_name;
			path = _path;
			scale = _scale;

			request = null;
			res = null;
			parentCount = parent_count;
		}

		public Data( string _path, float _scale, int parent_count )
		{
			fileName = null;
			path = _path;
			scale = _scale;

			request = null;
			res = null;
			parentCount = parent_count;
		}

		public Object GetRes()
		{
			return res;
		}
	}
}
