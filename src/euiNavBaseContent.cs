/*
 * Wraps one scene-owned prefab load. Load asks the scene for the prefab only once. WaitLoad waits
 * a frame at a time until the prefab has loaded or failed. Setup instantiates it once under a
 * parent and leaves it hidden, and Disp and DispOff toggle it. Destroy removes the instance,
 * clears the transform table and hands the load back to the scene. Calling Setup before Load
 * leaves nothing to show.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// ナビ画面の部品（プレハブ一つ分）
/// Loads one prefab for a scene, instantiates it under the scene on Setup, and keeps the child
/// transforms the derived class looks up, by its own index numbers.
/// </summary>
public class euiNavBaseContent
{
	/// <summary>
	/// 番号で引く子トランスフォーム（書き込むと必要なだけ伸びる）
	/// </summary>
	public class TransformList
	{
		private List<Transform> list = new List<Transform>();

		public Transform this[int index]
		{
			// Reading past the end, or at a negative index, gives null instead of throwing.
			get { return (index >= 0 && index < list.Count) ? list[index] : null; }
			set
			{
				// Writing pads the list with nulls. Setting index 3 on an empty list adds four
				// entries, and only the last one is set.
				while (list.Count <= index)
				{
					list.Add(null);
				}
				list[index] = value;
			}
		}

		public void Clear()
		{
			list.Clear();
		}
	}

	private string prefabName;
	private nguiObject obj;

	protected euiScene scene;
	protected GameObject data;
	protected TransformList transform = new TransformList();

	public euiNavBaseContent(string prefabName)
	{
		this.prefabName = prefabName;
	}

	public void Load(euiScene scene, int priority)
	{
		this.scene = scene;
		if (this.obj == null)
		{
			this.obj = scene.LoadObject(this.prefabName, priority);
		}
	}

	public void LoadPriority(int priority)
	{
		if (this.obj != null)
		{
			this.obj.ChangeLoadPriority(priority);
		}
	}

	public bool IsLoaded()
	{
		return this.obj != null && this.obj.isLoaded;
	}

	public IEnumerator WaitLoad()
	{
		// A null object ends the wait at once, and so does a load error.
		while (this.obj != null && !this.obj.isLoaded && !this.obj.isError)
		{
			yield return new WaitForEndOfFrame();
		}
	}

	/// <summary>
	/// 読み込んだプレハブをparentの下に作る（表示は消した状態）
	/// </summary>
	public virtual void Setup(GameObject parent, int depth = 0)
	{
		// A second Setup is ignored while an instance exists, so Destroy must run before a new
		// instance can be made.
		if (this.obj == null || this.data != null)
		{
			return;
		}
		this.data = this.obj.Instantiate(parent);
		if (this.data != null)
		{
			if (depth != 0)
			{
				uiUtil.SetDepth(this.data, depth);
			}
			this.data.SetActive(false);
		}
	}

	public Transform GetThis()
	{
		return (this.data != null) ? this.data.transform : null;
	}

	public Transform FindChild(string path)
	{
		Transform trans = GetThis();
		return (trans != null) ? trans.FindChild(path) : null;
	}

	public Transform Get(int index)
	{
		return this.transform[index];
	}

	public void Disp()
	{
		if (this.data != null)
		{
			this.data.SetActive(true);
		}
	}

	public void DispOff()
	{
		if (this.data != null)
		{
			this.data.SetActive(false);
		}
	}

	public bool IsDisp()
	{
		return this.data != null && this.data.activeSelf;
	}

	public virtual void PlayAnimation(string animationName)
	{
		PlayAnimation(GetThis(), animationName);
	}

	public void PlayAnimation(Transform trans, string animationName)
	{
		if (trans != null)
		{
			uiUtil.PlayAnim(trans, animationName);
		}
	}

	public void SetLabel(Transform trans, string msgid)
	{
		if (trans != null)
		{
			euiLayoutBase.SetLabelMsg(trans, msgid);
		}
	}

	public void Destroy()
	{
		if (this.data != null)
		{
			Object.Destroy(this.data);
			this.data = null;
		}
		this.transform.Clear();
		if (this.scene != null)
		{
			// The scene releases the load through the ref field. obj is cleared afterwards in
			// every case, including when no scene was ever set.
			this.scene.UnloadObject(ref this.obj);
		}
		this.obj = null;
	}
}
