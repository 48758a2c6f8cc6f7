using UnityEngine;

namespace NCache
{
/// <summary>
/// Holds a GameObject and its transform; subclasses cache further components in FindCache.
/// </summary>
public class ObjCache
{
	public ObjCache(){}

	//--------------------------------
	/// <summary>
	/// キャッシュするオブジェクト参照
	/// </summary>
	public GameObject gameObject{get; private set;}
	public Transform transform{get; private set;}
	//--------------------------------

	/// <summary>
	/// 初期化
	/// </summary>
	/// <param name="go">GameObject.</param>
	public void Initialize(GameObject go)
	{
		this.gameObject = go;

		this.FindComponentCache();
	}
	/// <summary>
	/// 再度キャッシュ検索
	/// </summary>
	public void FindComponentCache()
	{
		if(this.gameObject != null)
		{
			this.transform = this.gameObject.transform;

			// オーバーライド前提にしているのでbaseを呼び出す必要はありません
			FindCache(gameObject);
		}
	}

	/// <summary>
	/// 継承クラスで Component 検索を受け持ってもらう
	/// </summary>
	/// <param name="go">GameObject</param>
	protected virtual void FindCache(GameObject go){}

	/// <summary>
	/// 子 Component 検索
	/// </summary>
	protected T FindChildComponent<T>(GameObject go, string childPath) where T : Component
	{
		Transform child = go.transform.FindChild(childPath);
		if(child != null)
		{
			return child.GetComponent<T>();
		}
		return null;
	}

	/// <summary>
	/// 子 GameObject 検索
	/// </summary>
	protected GameObject FindChildGameObject(GameObject go, string childPath)
	{
		Transform child = go.transform.FindChild(childPath);
		if(child != null)
		{
			return child.gameObject;
		}
		return null;
	}
}
}
