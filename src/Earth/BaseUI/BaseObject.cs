/*
 * Static helpers that create or reuse an euiBaseObject layout in a scene, copy the prefab name,
 * position, scale, initial animation tags, extra depth and setup callback onto it, and then call
 * its Setup and Disp. The copy must come before Setup, because Setup starts the loading coroutine
 * that reads these fields. Info bundles the same arguments for the one-parameter Disp overload.
 * SetupTrans changes the stored transform values, and SetParentPosKeep puts the object under a new
 * "offsetTrans" node.
 */
using UnityEngine;

namespace Earth.BaseUI
{
	public static class BaseObject
	{
		public class Info
		{
			public euiScene scene;
			public string prefabName;
			public Vector3 pos;
			public float scale;
			public Transform parent;
			public string[] initAnim;
			public int addDepth;
			public euiBaseObject baseObject;
			public float renderQueue;
			public Transform keepP;
			public Transform baseP;
			public euiBaseObject.SetupedCB setupedCB;

			/// <summary>
			/// renderQueue and setupedCB are not assigned here, so they keep their defaults of 0
			/// and null.
			/// </summary>
			public Info(euiScene _scene, string _prefabName)
			{
				scene			= _scene;
				prefabName		= _prefabName;
				pos 			= Vector3.zero;
				scale 			= 1.0f;
				parent 			= null;
				initAnim		= null;
				addDepth		= 0;
				baseObject 		= null;
				keepP			= null;
				baseP			= null;
			}
			//どのメソッドでも対応できるように上からなるべく使用順に書いてってくらーい
			public Info(euiScene _scene,
			            string _prefabName,
			            Vector3 _pos,
			            float _scale,
			            Transform _parent		= null,
			            string[] _initAnim		= null,
			            int _addDepth			= 0,
			            euiBaseObject _baseObject	= null
			            )
			{
				scene 			= _scene;
				prefabName 		= _prefabName;
				pos 			= _pos;
				scale 			= _scale;
				parent 			= _parent;
				initAnim		= _initAnim;
				addDepth		= _addDepth;
				baseObject 		= _baseObject;
				keepP			= null;
				baseP			= null;
			}
		}
		
		/// <summary>
		/// A null baseObject makes a new layout under parent. If a reused object has already
		/// finished init, Setup does nothing, so the new prefab name, position and scale only take
		/// effect on its next load. Unlike the Info overload, this overload leaves openAnim and
		/// closeAnim as they were.
		/// </summary>
		public static euiBaseObject Disp( euiScene scene, string prefabName, Vector3 pos, float scale, Transform parent = null, string[] initAnim = null, int addDepth = 0, euiBaseObject baseObject = null, euiBaseObject.SetupedCB setupedCB = null)
		{
			euiBaseObject o = baseObject;
			if (o == null)
			{
				o = scene.AddLayout<euiBaseObject>(parent);
			}

			if (o != null)
			{
				o.prefabName = prefabName;
				o.setupPos = pos;
				o.setupScale = scale;
				o.initAnim = initAnim;
				o.addDepth = addDepth;
				o.m_setupedCB = setupedCB;
			
				o.Setup();
				o.Disp();
			}
			
			return o;
		}

		/// <summary>
		/// A null info returns null without touching the scene.
		/// </summary>
		public static euiBaseObject Disp( BaseObject.Info info )
		{
			if (info == null)
				return null;
			euiBaseObject o = info.baseObject;
			if (o == null)
			{
				o = info.scene.AddLayout<euiBaseObject>(info.parent);
			}

			if (o != null)
			{
				o.prefabName = info.prefabName;
				o.setupPos = info.pos;
				o.setupScale = info.scale;
				o.initAnim = info.initAnim;
				o.addDepth = info.addDepth;
				o.m_setupedCB = info.setupedCB;
				// Clearing both animation names makes Disp and DispOff switch the object on and
				// off directly instead of playing an animation.
				o.openAnim = null;
				o.closeAnim = null;
				
				o.Setup();
				o.Disp();
			}
			
			return o;
		}
		
		public static void DispOff(euiBaseObject euiObj)
		{
			if (euiObj != null)
			{
				euiObj.DispOff();
			}
		}
		
		/// <summary>
		/// Before init the values are only stored, and euiBaseObject.Init applies them once the
		/// prefab is instantiated. After init they are also written to the live transform. euiObj
		/// is not null-checked.
		/// </summary>
		public static void SetupTrans(euiBaseObject euiObj, Vector3 pos, float scale)
		{
			euiObj.setupPos = pos;
			euiObj.setupScale = scale;
			if (euiObj.IsInit())
			{
				euiObj.cTransform.localPosition = pos;
				euiObj.cTransform.localScale = new Vector3 (scale, scale, scale);
			}
		}
		
		public static void SetParentPosKeep(euiBaseObject euiObj, Transform baseP, Transform keepP)
		{
			if (euiObj == null || baseP == null || keepP == null)
				return;
			
			// The old node is looked up before the new one is made, so the lookup cannot return
			// the new node.
			Transform oldKeep = baseP.FindChild("offsetTrans");
			
			GameObject offsetTrans = new GameObject("offsetTrans");
			offsetTrans.transform.localPosition = Vector3.zero;
			offsetTrans.transform.localRotation = Quaternion.identity;
			offsetTrans.transform.localScale = Vector3.one;
			
			uiUtil.SetParent(offsetTrans, keepP.gameObject);
			
			// Assigning Transform.parent keeps the world pose, so offsetTrans keeps keepP's world
			// placement while sitting under baseP.
			offsetTrans.transform.parent = baseP;
			
			uiUtil.SetParent(euiObj.transform, offsetTrans.transform);
			
			// The previous offset node is destroyed only after the object has been moved under the
			// new node.
			if(oldKeep != null)
			{
				Object.Destroy(oldKeep.gameObject);
			}
		}
	}
}
