/*
 * Loads one equipment, weapon or accessory model into an avatar slot and prepares it for display.
 * StartCreate cancels any running load and releases the current model, then runs Create on
 * LoadObj. Create loads an asset bundle into m_element_proc and moves it to m_element only once
 * the object is built. Body equipment is merged into a copy of avatar 0's skin object by Generate,
 * which combines submeshes and then calls Optimize to give head, upper and lower materials one
 * composited texture; weapons and accessories use the loaded object directly. StartPop and Update
 * then scale the part in along a quarter sine.
 */
using System.Collections;
using UnityEngine;

public class AvatarEquipmentPart : AvatarBase
{
	/// <summary>
	/// Clears the cached prefab at scene start and end, so the next CreateInstance loads it again.
	/// </summary>
	public class ResetableUtil : Resetable
	{
		public override void OnStartScene_Impl()
		{
			AvatarEquipmentPart.prefab = null;
		}

		public override void OnEndScene_Impl()
		{
			AvatarEquipmentPart.prefab = null;
		}
	}

	/// <summary>
	/// Shared by every instance; filled on the first CreateInstance call.
	/// </summary>
	private static GameObject prefab;

	private CElementPart m_element;

	/// <summary>
	/// Element still being loaded by Create; it becomes m_element when loading finishes or
	/// StopCreate interrupts it.
	/// </summary>
	private CElementPart m_element_proc;

	public string m_id;

	private bool m_isWeapon;

	private bool m_isAccessory;

	private bool m_isBoy;

	/// <summary>
	/// Set by Create when a head part's mesh name contains _kb, _bs or _zk; read through
	/// IsNeedHeadMesh.
	/// </summary>
	private bool m_isNeedHeadMesh;

	public GameObject m_object;

	public Renderer m_renderer;

	/// <summary>
	/// Seconds elapsed in the current pop; m_time is its total length.
	/// </summary>
	private float m_timer;

	private float m_time;

	private bool m_isPop;

	/// <summary>
	/// Offset-transform scale captured by StartPop, which Update grows back towards.
	/// </summary>
	private Vector3 m_scl = Vector3.one;

	/// <summary>
	/// Loads the prefab on first use, instantiates it and parents the copy under AvatarMng's root.
	/// </summary>
	public static AvatarEquipmentPart CreateInstance()
	{
		if (prefab == null)
		{
			prefab = (Resources.Load("Prefab/AvatarEquipmentPart", typeof(GameObject)) as GameObject);
		}
		GameObject instance = Object.Instantiate(prefab);
		AvatarEquipmentPart result = instance.GetComponent<AvatarEquipmentPart>();
		instance.transform.parent = SingletonMonoBehaviour<AvatarMng>.instance.root;
		return result;
	}

	/// <summary>
	/// Stopping LoadObj's coroutines also halts a running Create, so a half-loaded element is kept
	/// in m_element where DestroyModel can unload it.
	/// </summary>
	public void StopCreate()
	{
		LoadObj.StopAllCoroutines();
		if (m_element_proc != null)
		{
			m_element = m_element_proc;
		}
		m_element_proc = null;
		m_processing = false;
	}

	public void DestroyModel()
	{
		bool unloadResources = true;
		SystemUtil.ReleaseGameObjectAsset(m_object, unloadResources);
		if ((bool)m_object)
		{
			Object.Destroy(m_object);
		}
		if (m_element != null)
		{
			m_element.Unload(unloadResources);
			m_element = null;
		}
		m_ready = false;
	}

	/// <summary>
	/// Does nothing until Create has set m_ready; upbody and lowbody renderers stay hidden and all
	/// other skinned renderers are shown.
	/// </summary>
	public void StartDisp()
	{
		if (m_ready)
		{
			m_object.SetActive(true);
			foreach (SkinnedMeshRenderer skinnedMeshRenderer in m_object.GetComponentsInChildren<SkinnedMeshRenderer>())
			{
				if (skinnedMeshRenderer.name.Contains("upbody"))
				{
					skinnedMeshRenderer.enabled = false;
				}
				else if (skinnedMeshRenderer.name.Contains("lowbody"))
				{
					skinnedMeshRenderer.enabled = false;
				}
				else
				{
					skinnedMeshRenderer.enabled = true;
				}
			}
		}
	}

	private Color GetSkinColor()
	{
		return new Color(0f, 0f, 0f, 1f);
	}

	private Color GetInvisibleColor()
	{
		return new Color(0f, 0f, 0f, 0f);
	}

	/// <summary>
	/// StopCreate must run before DestroyModel so that an interrupted load's element is released
	/// too.
	/// </summary>
	public void StartCreate()
	{
		StopCreate();
		DestroyModel();
		LoadObj.StartCoroutine(Create());
	}

	private IEnumerator Create()
	{
		m_processing = true;
		m_ready = false;
		m_isNeedHeadMesh = false;
		m_element_proc = new CElementPart(m_priority, LoadObj);
		if (m_isWeapon)
		{
			yield return LoadObj.StartCoroutine(m_element_proc.Load("object_chara/weapons/" + m_id + ".assetbundle", (!m_isBoy) ? "plg_0000" : "plb_0000"));
		}
		else
		{
			// For example, id "0001_head" for a girl loads
			// "object_chara/equipments/plg_0001_head.assetbundle" with "plg_0000".
			string prefix = (!m_isBoy) ? "plg_" : "plb_";
			if (m_isAccessory)
			{
				yield return LoadObj.StartCoroutine(m_element_proc.Load("object_chara/accessories/" + m_id + ".assetbundle", (!m_isBoy) ? "plg_0000" : "plb_0000"));
			}
			else
			{
				yield return LoadObj.StartCoroutine(m_element_proc.Load("object_chara/equipments/" + prefix + m_id + ".assetbundle", (!m_isBoy) ? "plg_0000" : "plb_0000"));
			}
		}
		Animator anim = null;
		// Body equipment is built on a new copy of avatar 0's skin object and stays inactive until
		// StartDisp.
		if (!m_isWeapon && !m_isAccessory)
		{
			AvatarModel avatar = SingletonMonoBehaviour<AvatarMng>.instance.GetAvatar(0);
			GameObject characterBase = avatar.GetSkinElement().GetNewObject();
			if (characterBase == null)
			{
				yield break;
			}
			characterBase.SetActive(false);
			characterBase.renderer.material.color = GetSkinColor();
			characterBase.renderer.material.SetColor("_SubColor", GetSkinColor());
			CElement[] elm = new CElement[1] { m_element_proc };
			Generate(characterBase, elm);
			m_object = characterBase;
			anim = m_object.GetComponent<Animator>();
			anim.runtimeAnimatorController = avatar.GetEquipMotionElement().GetMotion();
			Transform trans = m_object.transform;
			trans.localRotation = Quaternion.identity;
			trans.localScale = Vector3.one;
			// The id picks the vertical offset; an id containing both "_head" and "_up" takes the
			// head offset, since _head is tested first.
			if (m_id.Contains("_head"))
			{
				trans.localPosition = new Vector3(0f, SingletonMonoBehaviour<AvatarMng>.instance.HeadPartsOffset, 0f);
				string mesh_name = m_element_proc.GetMeshName();
				if (mesh_name.Contains("_kb") || mesh_name.Contains("_bs") || mesh_name.Contains("_zk"))
				{
					m_isNeedHeadMesh = true;
				}
			}
			else if (m_id.Contains("_up"))
			{
				trans.localPosition = new Vector3(0f, SingletonMonoBehaviour<AvatarMng>.instance.BodyPartsOffset, 0f);
			}
			else if (m_id.Contains("_low"))
			{
				trans.localPosition = new Vector3(0f, SingletonMonoBehaviour<AvatarMng>.instance.LegPartsOffset, 0f);
			}
			else
			{
				trans.localPosition = new Vector3(0f, 0f, 0f);
			}
			trans.parent = GetOffsetTransform();
		}
		else
		{
			// Weapons and accessories use the loaded object itself, tilted -90 degrees about X.
			m_object = m_element_proc.GetObject();
			if (m_object == null)
			{
				OnError();
				yield break;
			}
			Transform trans = m_object.transform;
			trans.localPosition = Vector3.zero;
			trans.localRotation = Quaternion.Euler(-90f, 0f, 0f);
			trans.localScale = Vector3.one;
			trans.parent = GetOffsetTransform();
			anim = m_object.GetComponent<Animator>();
			SkinnedMeshRenderer[] rens = m_object.GetComponentsInChildren<SkinnedMeshRenderer>(true);
			// Prefers the first skinned mesh renderer, inactive children included, and falls back
			// to the first mesh renderer; with neither, m_renderer keeps its earlier value.
			if (rens != null && rens.Length > 0)
			{
				m_renderer = rens[0];
			}
			else
			{
				MeshRenderer[] mrens = m_object.GetComponentsInChildren<MeshRenderer>(true);
				if (mrens != null && mrens.Length > 0)
				{
					m_renderer = mrens[0];
				}
			}
		}
		// The new element is promoted only now that m_object is built.
		m_element = m_element_proc;
		m_element_proc = null;
		GraphicsUtil.ReplaceShaders(m_object, false);
		m_processing = false;
		m_ready = true;
		// Plays Idle from its start, evaluates it, then sets speed 0 and evaluates again so the
		// pose stays on the first frame.
		if (anim != null)
		{
			anim.Play("Base Layer.Idle", 0, 0f);
			anim.Update(0f);
			anim.speed = 0f;
			anim.Update(0f);
		}
		StartDisp();
	}

	/// <summary>
	/// Materials are appended in the same order as submeshes, so submesh k of the combined mesh
	/// matches material k. Each element's renderer object is destroyed once its submeshes are
	/// queued.
	/// </summary>
	private void Generate(GameObject root, CElement[] addObjects)
	{
		ArrayList combineList = new ArrayList();
		ArrayList materialList = new ArrayList();
		foreach (CElement cElement in addObjects)
		{
			SkinnedMeshRenderer skinnedMeshRenderer = cElement.GetSkinnedMeshRenderer();
			if (skinnedMeshRenderer == null)
			{
				continue;
			}
			Material[] materials = skinnedMeshRenderer.materials;
			if (materials != null)
			{
				int materialCount = materials.Length;
				for (int j = 0; j < materialCount; j++)
				{
					// Skin materials are reset to black, and every material gets the element name
					// as a prefix: material "cloth" of element "hat" becomes "hat_cloth".
					if (materials[j] != null && materials[j].name.ToLower().Contains("skin"))
					{
						materials[j].color = GetSkinColor();
						materials[j].SetColor("_SubColor", GetSkinColor());
					}
					if (cElement.name != null)
					{
						materials[j].name = cElement.name + "_" + materials[j].name;
					}
				}
				materialList.AddRange(materials);
			}
			// With mergeSubMeshes false each submesh stays separate, keeping the one-to-one match
			// with materialList; useMatrices false takes vertices without transforms.
			int subMeshCount = skinnedMeshRenderer.sharedMesh.subMeshCount;
			for (int k = 0; k < subMeshCount; k++)
			{
				CombineInstance combine = default(CombineInstance);
				combine.mesh = skinnedMeshRenderer.sharedMesh;
				combine.subMeshIndex = k;
				combineList.Add(combine);
			}
			Object.Destroy(skinnedMeshRenderer.gameObject);
		}
		SkinnedMeshRenderer rootRenderer = root.GetComponent<SkinnedMeshRenderer>();
		if (rootRenderer.sharedMesh != null)
		{
			// The previous combined mesh is destroyed before a new one replaces it.
			SystemUtil.Destroy(rootRenderer.sharedMesh, true);
		}
		rootRenderer.sharedMesh = new Mesh();
		rootRenderer.sharedMesh.name = "AvatarEquipmentMesh(Script)";
		rootRenderer.sharedMesh.CombineMeshes((CombineInstance[])combineList.ToArray(typeof(CombineInstance)), false, false);
		rootRenderer.materials = (Material[])materialList.ToArray(typeof(Material));
		rootRenderer.castShadows = false;
		rootRenderer.receiveShadows = false;
		rootRenderer.castShadows = true;
		rootRenderer.receiveShadows = true;
		m_renderer = rootRenderer;
		GraphicsUtil.ReplaceSkinShaders(root, false);
		GraphicsUtil.ReplaceShaders(root, false);
		Optimize();
	}

	/// <summary>
	/// Takes the first texture whose name contains _head, _upper or _lower, tested in that order,
	/// and passes all three to EquipmentTextureComposit. The result replaces every tagged, non-skin
	/// main texture; kinds that are not found are passed as null.
	/// </summary>
	public void Optimize()
	{
		Texture headTexture = null;
		Texture upperTexture = null;
		Texture lowerTexture = null;
		bool composite = true;
		foreach (Material material in m_renderer.sharedMaterials)
		{
			if (material.mainTexture == null)
			{
				continue;
			}
			if (material.mainTexture.name.Contains("_head"))
			{
				if (headTexture == null)
				{
					headTexture = material.mainTexture;
				}
			}
			else if (material.mainTexture.name.Contains("_upper"))
			{
				if (upperTexture == null)
				{
					upperTexture = material.mainTexture;
				}
			}
			else
			{
				if (!material.mainTexture.name.Contains("_lower"))
				{
					continue;
				}
				if (lowerTexture == null)
				{
					lowerTexture = material.mainTexture;
				}
			}
		}
		if (composite)
		{
			Texture2D compositeTexture = EquipmentTextureComposit(m_id, (Texture2D)headTexture, (Texture2D)upperTexture, (Texture2D)lowerTexture);
			lowerTexture = null;
			upperTexture = null;
			headTexture = null;
			foreach (Material material in m_renderer.sharedMaterials)
			{
				if (material.mainTexture == null || material.mainTexture.name.Contains("skin"))
				{
					continue;
				}
				if (material.mainTexture.name.Contains("_head") || material.mainTexture.name.Contains("_upper") || material.mainTexture.name.Contains("_lower"))
				{
					material.mainTexture = compositeTexture;
				}
			}
		}
	}

	/// <summary>
	/// Skin materials keep their shader; all others get the icon outline shader.
	/// </summary>
	public void ReplaceIconShader()
	{
		if (!(m_renderer == null))
		{
			foreach (Material material in m_renderer.materials)
			{
				if (!material.name.Contains("skin"))
				{
					material.shader = Shader.Find("Custom/Toon/Outline Unit Icon");
				}
			}
		}
	}

	/// <summary>
	/// Unlike ReplaceIconShader, this includes skin materials.
	/// </summary>
	public void ForceReplaceShader()
	{
		foreach (Material material in m_renderer.materials)
		{
			material.shader = Shader.Find("Custom/Toon/Outline Unit");
		}
	}

	/// <summary>
	/// Applies to every material, skin included.
	/// </summary>
	public void ForceSetBlack()
	{
		if (!(m_renderer == null))
		{
			foreach (Material material in m_renderer.materials)
			{
				material.SetColor("_SubColor", Color.black);
			}
		}
	}

	/// <summary>
	/// Only materials whose name contains "skin" are changed, back to opaque black.
	/// </summary>
	public void Black()
	{
		if (!(m_renderer == null))
		{
			foreach (Material material in m_renderer.materials)
			{
				if (material.name.Contains("skin"))
				{
					material.color = GetSkinColor();
					material.SetColor("_SubColor", GetSkinColor());
				}
			}
		}
	}

	/// <summary>
	/// Skin materials get alpha 0, so only the equipment stays visible.
	/// </summary>
	public void Invisible()
	{
		if (!(m_renderer == null))
		{
			foreach (Material material in m_renderer.materials)
			{
				if (material.name.Contains("skin"))
				{
					material.color = GetInvisibleColor();
					material.SetColor("_SubColor", GetInvisibleColor());
				}
			}
		}
	}

	/// <summary>
	/// Acts only for weapons with an Animator; each call adds another WeaponAnimEvent, and only the
	/// whip category is initialised.
	/// </summary>
	public void ForceAnimEvent()
	{
		Animator animator = m_object.GetComponent<Animator>();
		if (!(animator != null) || !m_isWeapon)
		{
			return;
		}
		WeaponAnimEvent weaponAnimEvent = m_object.AddComponent<WeaponAnimEvent>();
		eEQUIPMENT_CATEGORY weaponCategoryFromPath = AvatarUtil.GetWeaponCategoryFromPath(m_id);
		switch (weaponCategoryFromPath)
		{
		case eEQUIPMENT_CATEGORY.WHIP:
			weaponAnimEvent.WhipForceInit();
			break;
		}
	}

	/// <summary>
	/// Returns the first child when there is one, otherwise the part's own transform; models are
	/// parented here and pop scaling applies here.
	/// </summary>
	public Transform GetOffsetTransform()
	{
		Transform ownTransform = GetTransform();
		return (ownTransform.childCount <= 0) ? ownTransform : ownTransform.GetChild(0);
	}

	public bool IsWeapon()
	{
		return m_isWeapon;
	}

	public void SetAccessory(bool isAccessory)
	{
		m_isAccessory = isAccessory;
	}

	/// <summary>
	/// isBoy selects the plb_ rather than plg_ asset names and defaults to true.
	/// </summary>
	public void SetID(string id, bool isWeapon, bool isBoy = true)
	{
		m_id = id;
		m_isWeapon = isWeapon;
		m_isBoy = isBoy;
	}

	public string GetID()
	{
		return m_id;
	}

	public bool IsNeedHeadMesh()
	{
		return m_isNeedHeadMesh;
	}

	/// <summary>
	/// Saves the current scale, collapses it to zero and freezes the Idle pose; Update then grows
	/// the scale back over the given seconds.
	/// </summary>
	public void StartPop(float time = 0.25f)
	{
		m_timer = 0f;
		m_time = time;
		m_isPop = true;
		Transform offsetTransform = GetOffsetTransform();
		m_scl = offsetTransform.localScale;
		offsetTransform.localScale = m_scl * 0f;
		Animator animator = m_object.GetComponent<Animator>();
		if (animator != null)
		{
			animator.Play("Base Layer.Idle", 0, 0f);
			animator.Update(0f);
			animator.speed = 0f;
			animator.Update(0f);
		}
	}

	public bool IsEndPop()
	{
		return !m_isPop;
	}

	private void Update()
	{
		if (m_isPop)
		{
			m_timer += Time.deltaTime;
			// With time 0.25 and timer 0.125, rate is 0.5 and scale is sin(pi/4), about 0.707 of
			// m_scl. A time of zero or less ends the pop on the first frame at full scale.
			float rate = m_timer / m_time;
			if (m_timer >= m_time)
			{
				m_isPop = false;
				rate = 1f;
			}
			Transform offsetTransform = GetOffsetTransform();
			float scale = Mathf.Sin(rate * Mathf.PI * 0.5f);
			offsetTransform.localScale = m_scl * scale;
		}
	}
}
