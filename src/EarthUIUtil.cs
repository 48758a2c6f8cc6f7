/*
 * Caches shader property IDs for UI materials in static fields, and adds helpers that create a
 * UIWidget under a parent or find a component or game object by child path from a Transform.
 * InitNameId must run before the NameId fields are used. Until then the fields hold 0, and after
 * ClearNameId they hold -1.
 */
using UnityEngine;

public static class EarthUIUtil
{
	public static int NameId_Color = 0;
	public static int NameId_MaskTex = 0;
	public static int NameId_BlinkTex = 0;
	public static int NameId_Scroll = 0;
	public static int NameId_OffsetX = 0;
	public static int NameId_OffsetY = 0;
	public static int NameId_StartTime = 0;
	public static int NameId_MinUVX = 0;
	public static int NameId_MinUVY = 0;
	public static int NameId_AxcelUVX = 0;
	public static int NameId_AxcelUVY = 0;
	
	/// <summary>
	/// This flag makes InitNameId and ClearNameId idempotent: repeated calls do nothing until the
	/// other method has run.
	/// </summary>
	static bool m_isInitNameId = false;
	public static void InitNameId()
	{
		if(!m_isInitNameId)
		{
			NameId_Color = Shader.PropertyToID("_Color");
			NameId_MaskTex = Shader.PropertyToID("_MaskTex");
			NameId_BlinkTex = Shader.PropertyToID("_BlinkTex");
			NameId_Scroll = Shader.PropertyToID("_Scroll");
			NameId_OffsetX = Shader.PropertyToID("_OffsetX");
			NameId_OffsetY = Shader.PropertyToID("_OffsetY");
			NameId_StartTime = Shader.PropertyToID("_StartTime");
			NameId_MinUVX = Shader.PropertyToID("_MinUVX");
			NameId_MinUVY = Shader.PropertyToID("_MinUVY");
			NameId_AxcelUVX = Shader.PropertyToID("_AxcelUVX");
			NameId_AxcelUVY = Shader.PropertyToID("_AxcelUVY");
			m_isInitNameId = true;
		}
	}

	public static void ClearNameId()
	{
		if(m_isInitNameId)
		{
			NameId_Color = -1;
			NameId_MaskTex = -1;
			NameId_BlinkTex = -1;
			NameId_Scroll = -1;
			NameId_OffsetX = -1;
			NameId_OffsetY = -1;
			NameId_StartTime = -1;
			NameId_MinUVX = -1;
			NameId_MinUVY = -1;
			NameId_AxcelUVX = -1;
			NameId_AxcelUVY = -1;
			m_isInitNameId = false;
		}
	}

	/// <summary>
	/// The new object is named after T's full type name. With a parent, it takes the parent's layer
	/// and an identity local transform, so it sits at the parent's origin. Without a parent, it
	/// stays at the scene root. The widget always starts at 100 by 100 with depth 0.
	/// </summary>
	public static T CreateWidget<T>(GameObject parent) where T: UIWidget
	{
		GameObject widgetObject = new GameObject(typeof(T).ToString());

		if(parent != null)
		{
			Transform widgetTransform = widgetObject.transform;
			widgetTransform.parent = parent.transform;
			widgetTransform.localPosition = Vector3.zero;
			widgetTransform.localRotation = Quaternion.identity;
			widgetTransform.localScale = Vector3.one;
			widgetObject.layer = parent.layer;
		}

		T widget = widgetObject.AddComponent<T>();
		widget.width = 100;
		widget.height = 100;
		widget.depth = 0;
		
		return widget;
	}

	/// <summary>
	/// A null or empty path searches trans itself. A null trans, a missing child or a missing
	/// component each give null instead of throwing.
	/// </summary>
	public static T FindComponent<T>(this Transform trans, string path = null) where T: Component
	{
		if(trans == null)
		{
			return null;
		}
		
		if(!string.IsNullOrEmpty(path))
		{
			trans = trans.FindChild(path);
		}
		if(trans != null)
		{
			return trans.GetComponent<T>();
		}
		return null;
	}
	
	/// <summary>
	/// Does nothing when trans, the child at path or the component is missing.
	/// </summary>
	public static void ScriptEnable<T>(this Transform trans, string path, bool enable) where T: Behaviour
	{
		if(trans == null)
		{
			return;
		}
		
		if(!string.IsNullOrEmpty(path))
		{
			trans = trans.FindChild(path);
		}
		if(trans != null)
		{
			T script = trans.GetComponent<T>();
			if(script != null)
			{
				script.enabled = enable;
			}
		}
	}
	
	/// <summary>
	/// Uses the same path rules as FindComponent but returns the found transform's GameObject.
	/// </summary>
	public static GameObject FindGameObject(this Transform trans, string path)
	{
		if(trans == null)
		{
			return null;
		}
		
		if(!string.IsNullOrEmpty(path))
		{
			trans = trans.FindChild(path);
		}
		if(trans != null)
		{
			return trans.gameObject;
		}
		return null;
	}
}
