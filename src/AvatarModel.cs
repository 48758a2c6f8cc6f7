/*
 * Builds and shows a player avatar from separately loaded parts: skin, face, hair, head, upper and
 * lower gear, weapon, shield, two accessories, a transporter mount and three motion sets.
 * SetAvatarInfo, ChangeTransporter, OnDead and SetHeadConfigVisible raise per-part dirty flags.
 * The Create coroutine then loads only the dirty parts, in parallel, into the m_elements_proc
 * slots and waits on the m_creEnd flags. It merges the body meshes into one skinned mesh, hangs
 * items on bones and swaps the new elements into m_elements. Flags are cleared only when Create
 * ends, so changes made between runs add up, and SetDispMode then fits the finished avatar to a
 * scene context.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class AvatarModel : AvatarBase
{
	/// <summary>
	/// Releases the bundles of elements that the last Create replaced. It chooses them by the dirty
	/// flags, so it must run after RegisterElements and before the flags are cleared, which is the
	/// order Create uses. Face and hair are released only under the body flag. The three motion
	/// elements are released every time because CreateMotion reloads them on each run.
	/// </summary>
	private void ReleaseAssetBundles()
	{
		if (m_bodyDirtyFlag)
		{
			Release((int)PARTS.SKIN);
			Release((int)PARTS.FACE);
			Release((int)PARTS.HAIR);
			Release((int)PARTS.HEAD);
			Release((int)PARTS.UPPER);
			Release((int)PARTS.LOWER);
		}
		if (m_rightDirtyFlag)
		{
			Release((int)PARTS.WEAPON);
		}
		if (m_leftDirtyFlag)
		{
			Release((int)PARTS.SHIELD);
		}
		if (m_transporterDirtyFlag)
		{
			Release((int)PARTS.TRANSPORTER);
		}
		if (m_accessoryDirtyFlag[0])
		{
			Release((int)PARTS.ACCESSORY0);
		}
		if (m_accessoryDirtyFlag[1])
		{
			Release((int)PARTS.ACCESSORY1);
		}
		Release((int)PARTS.MOTION);
		Release((int)PARTS.EQUIP_MOTION);
		Release((int)PARTS.TPO_MOTION);
	}

	/// <summary>
	/// Null slots are skipped, so parts that were never loaded are ignored.
	/// </summary>
	private void Release(int idx)
	{
		if (m_elements[idx] == null) { return; }
		m_elements[idx].ReleaseAssetBundles();
	}

	/// <summary>
	/// Unloads and empties every slot from SKIN to ACCESSORY1, each with a full unload.
	/// </summary>
	private void Unload()
	{
		for (int i = 0; i < (int)PARTS.MAX; ++i)
		{
			Unload(i, false);
		}
	}

	/// <summary>
	/// Calls the element's Unload and then empties the slot, so a second call for the same index
	/// does nothing. shallowUnload is passed through unchanged.
	/// </summary>
	private void Unload(int idx, bool shallowUnload = false)
	{
		if (m_elements[idx] == null) { return; }
		m_elements[idx].Unload(shallowUnload);
		m_elements[idx] = null;
	}

	// CharaPartsModel.cs上に実装したかったがアタッチ有無にかかわらず呼び出せないといった可能性をなくすため本体に持たせる
	public void DestroyModels(bool immediate = true)
	{
		// A running Create is halted first, so no loader writes new objects after they are torn
		// down below. StopCreate also registers the proc elements that exist, so the Destroy calls
		// below unload them too.
		StopCreate();

		// Each call passes unload true, so the matching m_elements slots are emptied as well as
		// the scene objects.
		DestroyWeapon(true);
		DestroyShield(true);
		DestroyBody(true, immediate);
		DestroyAccessory(0, true);
		DestroyAccessory(1, true);
		DestroyTransporter(true);
		DestroyMotion(true);

		// These renderers belong to objects destroyed above. They are dropped so that
		// SetWholeVisible and Create skip them.
		m_renderer	= null;
		m_rightRenderer	= null;
		m_leftRenderer	= null;
		m_tpoRenderers	= null;
		m_accessoryRenderer[0] = null;
		m_accessoryRenderer[1] = null;

		// Every dirty flag is raised, the transporter's included, and the info is marked invalid.
		// The next SetAvatarInfo and Create therefore rebuild all parts instead of reusing any.
		m_ready = false;
		m_processing = false;
		m_bodyDirtyFlag	= true;
		m_faceDirtyFlag = true;
		m_rightDirtyFlag = true;
		m_leftDirtyFlag = true;
		m_transporterDirtyFlag = true;
		m_accessoryDirtyFlag[0] = true;
		m_accessoryDirtyFlag[1] = true;
		m_avatarInfoValid = false;
	}
	/// <summary>
	/// Tears down the merged body and, with unload true, the SKIN to LOWER elements. Before
	/// destroying it strips references: textures of hair and skin materials, shared meshes of
	/// children named upbody or lowbody, and the meshes and material of any child whose name
	/// contains acs. immediate picks SystemUtil.Destroy over the component Destroy, which Unity
	/// defers to the end of the frame.
	/// </summary>
	void DestroyBody(bool unload, bool immediate = true)
	{
		// Taken before anything is destroyed: with no body object, the SKIN element gets a shallow
		// unload.
		bool shallowUnload = (m_bodyObject == null);

		if(m_bodyObject != null)
		{
			{
				Material[] materials = SystemUtil.GetAllMaterial(m_bodyObject.gameObject);
				for(int n = 0, n_max = materials.Length; n < n_max; ++n)
				{
					if(materials[n] == null) { continue; }

					if(IsHairMaterial(materials[n]) || IsSkinMaterial(materials[n]))
					{
						materials[n].mainTexture = null;
					}
				}
			}
			{
				SkinnedMeshRenderer[] smrs = m_bodyObject.GetComponentsInChildren<SkinnedMeshRenderer>(true);
				for(int n = 0, n_max = smrs.Length; n < n_max; ++n)
				{
					SkinnedMeshRenderer smr = smrs[n];
					if(smr == null)				{ continue; }
					if(smr.sharedMesh == null)	{ continue; }
					// These names are compared in lower case, while the acs test below is case
					// sensitive.
					if(smr.gameObject.name.ToLower().Contains("upbody") || smr.gameObject.name.ToLower().Contains("lowbody"))
					{
						smr.sharedMesh = null;
					}
				}
			}
			{
				Transform[] transforms = m_bodyObject.GetComponentsInChildren<Transform>(true);
				if(transforms != null)
				{
					for(int i = 0, count = transforms.Length; i < count; ++i)
					{
						Transform trans = transforms[i];
						if(trans == null) { continue; }
						if(!trans.name.Contains("acs")) { continue; }
						{
							MeshFilter mf = trans.GetComponent<MeshFilter>();
							if(mf != null) { mf.sharedMesh = null; }
						}
						{
							SkinnedMeshRenderer smr = trans.GetComponent<SkinnedMeshRenderer>();
							if(smr != null) { smr.sharedMesh = null; }
						}
						{
							Renderer r = trans.GetComponent<Renderer>();
							if(r != null) { r.sharedMaterial = null; }
						}
					}
				}
			}
			SystemUtil.ReleaseGameObjectAsset(m_bodyObject, false);
			if(immediate)
			{
				SystemUtil.Destroy(m_bodyObject, false);
			}
			else
			{
				Destroy(m_bodyObject);
			}
		}

		if(unload)
		{
			// Walks SKIN, FACE, HAIR, HEAD, UPPER and LOWER in enum order; only SKIN can receive
			// the shallow unload.
			for(int index = (int)PARTS.SKIN; index <= (int)PARTS.LOWER; ++index)
			{
				Unload(index, (index == (int)PARTS.SKIN) ? shallowUnload : false);
			}
		}
	}

	/// <summary>
	/// Clears the mesh on any MeshFilter or SkinnedMeshRenderer whose object name contains wep and
	/// empties every material's main texture, then destroys the weapon. With unload true the WEAPON
	/// element is unloaded as well. m_rightObject is not reassigned here; CreateWeapon overwrites
	/// it.
	/// </summary>
	void DestroyWeapon(bool unload)
	{
		if(m_rightObject != null)
		{
			{
				MeshFilter[] mfs = m_rightObject.GetComponentsInChildren<MeshFilter>(true);
				for(int i = 0, count = mfs.Length; i < count; ++i)
				{
					MeshFilter mf = mfs[i];
					if(mf == null) { continue; }
					if(mf.sharedMesh == null) { continue; }
					if(mf.gameObject.name.ToLower().Contains("wep"))
					{
						mf.sharedMesh = null;
					}
				}
			}
			{
				SkinnedMeshRenderer[] smrs = m_rightObject.GetComponentsInChildren<SkinnedMeshRenderer>(true);
				for(int i = 0, count = smrs.Length; i < count; ++i)
				{
					SkinnedMeshRenderer smr = smrs[i];
					if(smr == null) { continue; }
					if(smr.sharedMesh == null) { continue; }
					if(smr.gameObject.name.ToLower().Contains("wep"))
					{
						smr.sharedMesh = null;
					}
				}
			}
			{
				Material[] materials = SystemUtil.GetAllMaterial(m_rightObject.gameObject);
				for(int n = 0, n_max = materials.Length; n < n_max; ++n)
				{
					if(materials[n] == null) { continue; }
					materials[n].mainTexture = null;
				}
			}
			Destroy(m_rightObject);
		}

		if(unload)
		{
			Unload((int)PARTS.WEAPON, false);
		}
	}

	/// <summary>
	/// Same steps as DestroyWeapon, applied to the shield object and the SHIELD slot, with the same
	/// wep name filter.
	/// </summary>
	void DestroyShield(bool unload)
	{
		if(m_leftObject != null)
		{
			{
				MeshFilter[] mfs	= m_leftObject.GetComponentsInChildren<MeshFilter>(true);
				for(int i = 0, count = mfs.Length; i < count; ++i)
				{
					MeshFilter mf = mfs[i];
					if(mf == null) { continue; }
					if(mf.sharedMesh == null) { continue; }
					if(mf.gameObject.name.ToLower().Contains("wep"))
					{
						mf.sharedMesh = null;
					}
				}
			}
			{
				SkinnedMeshRenderer[] smrs = m_leftObject.GetComponentsInChildren<SkinnedMeshRenderer>(true);
				for(int i = 0, count = smrs.Length; i < count; ++i)
				{
					SkinnedMeshRenderer smr = smrs[i];
					if(smr == null) { continue; }
					if(smr.sharedMesh == null) { continue; }
					if(smr.gameObject.name.ToLower().Contains("wep"))
					{
						smr.sharedMesh = null;
					}
				}
			}
			{
				Material[] materials = SystemUtil.GetAllMaterial(m_leftObject.gameObject);
				for(int n = 0, n_max = materials.Length; n < n_max; ++n)
				{
					if(materials[n] == null) { continue; }
					materials[n].mainTexture = null;
				}
			}
			Destroy(m_leftObject);
		}

		if(unload)
		{
			Unload((int)PARTS.SHIELD, false);
		}
	}

	/// <summary>
	/// Unlike the weapon and shield, every skinned mesh under the mount is cleared whatever its
	/// name. m_tpoRenderers is reset even when no mount existed, so the later visibility calls skip
	/// it.
	/// </summary>
	void DestroyTransporter(bool unload)
	{
		if(m_transporterObject != null)
		{
			{
				SkinnedMeshRenderer[] smrs = m_transporterObject.GetComponentsInChildren<SkinnedMeshRenderer>(true);
				for(int i = 0, count = smrs.Length; i < count; ++i)
				{
					SkinnedMeshRenderer smr = smrs[i];
					if(smr == null) { continue; }
					if(smr.sharedMesh == null) { continue; }
					smr.sharedMesh = null;
				}
			}
			{
				Material[] materials = SystemUtil.GetAllMaterial(m_transporterObject.gameObject);
				for(int n = 0, n_max = materials.Length; n < n_max; ++n)
				{
					if(materials[n] == null) { continue; }
					materials[n].mainTexture = null;
				}
			}
			Destroy(m_transporterObject);
		}

		if(unload)
		{
			Unload((int)PARTS.TRANSPORTER, false);
		}

		m_tpoRenderers = null;
	}

	/// <summary>
	/// n picks accessory slot 0 or 1, mapped to PARTS.ACCESSORY0 + n, so 1 gives ACCESSORY1. Only
	/// children whose name contains acs have their mesh and material cleared before the object is
	/// destroyed.
	/// </summary>
	void DestroyAccessory(int n, bool unload)
	{
		if(m_accessoryObject[n] != null)
		{
			Transform[] transforms	= m_accessoryObject[n].GetComponentsInChildren<Transform>(true);
			if(transforms != null)
			{
				for(int i = 0, count = transforms.Length; i < count; ++i)
				{
					Transform trans = transforms[i];
					if(trans == null) { continue; }
					if(!trans.name.Contains("acs")) { continue; }
					{
						MeshFilter mf = trans.GetComponent<MeshFilter>();
						if(mf != null) { mf.sharedMesh = null; }
					}
					{
						SkinnedMeshRenderer smr = trans.GetComponent<SkinnedMeshRenderer>();
						if(smr != null) { smr.sharedMesh = null; }
					}
					{
						Renderer r = trans.GetComponent<Renderer>();
						if(r != null) { r.sharedMaterial = null; }
					}
				}
			}
		}

		if (m_accessoryObject[n] != null) 
		{
			Destroy(m_accessoryObject[n]);
		}
		
		if (unload) 
		{
			Unload((int)PARTS.ACCESSORY0 + n, false);
		}

		m_accessoryRenderer[n] = null;
	}

	/// <summary>
	/// Motions have no scene object of their own, so this only unloads the three motion elements;
	/// with unload false it does nothing.
	/// </summary>
	void DestroyMotion(bool unload)
	{
		if(unload)
		{
			Unload((int)PARTS.MOTION, false);
			Unload((int)PARTS.EQUIP_MOTION, false);
			Unload((int)PARTS.TPO_MOTION, false);
		}
	}

	/// <summary>
	/// The kind is stored and also copied to the GameObject name. GetKind returns the stored value,
	/// not the name.
	/// </summary>
	public void SetKind(string kind)
	{
		m_kind = kind;
		gameObject.name = kind;
	}

	public string GetKind()
	{
		return m_kind;
	}

	/// <summary>
	/// Z offset for battle and most UI modes; the Field modes use 6 and the home and multi sub
	/// windows use 0.
	/// </summary>
	private const float DEFAULT_ZOFFSET = 0.05f;
	/// <summary>
	/// Passed to StartFadeIn as a speed. Update adds speed times deltaTime to alpha, so 2.0 takes
	/// alpha from 0 to 1 in 0.5 seconds.
	/// </summary>
	private const float FadeInSeconds = 2.0f;

	/// <summary>
	/// Shared by all instances. ResetableUtil clears it at scene start and end, so the next
	/// CreateInstance loads it again from Resources.
	/// </summary>
	private static GameObject prefab = null;

	/// <summary>
	/// Loads the AvatarObject prefab on first use, instantiates it and puts the copy under
	/// AvatarMng's root. Returns the copy's AvatarModel component, which is null if the prefab has
	/// none.
	/// </summary>
	public static AvatarModel CreateInstance()
	{
		if(prefab == null)
		{
			prefab = Resources.Load("Prefab/AvatarObject", typeof(GameObject)) as GameObject;
		}
		GameObject go = Instantiate(prefab);
		AvatarModel avatarModel = go.GetComponent<AvatarModel>();
		go.transform.parent = SingletonMonoBehaviour<AvatarMng>.instance.root;
		return avatarModel;
	}

	/* ----------------------------
	 * プロパティ
	 * ----------------------------*/

#region プロパティ
	public struct ATTRIBUTE
	{
		/// <summary>
		/// Values are bit positions, not masks: CheckAttribute tests 1 &lt;&lt; value, so DEAD is
		/// bit 1, mask 2.
		/// </summary>
		public const int NONE	= 0;
		public const int DEAD	= 1;	// 死亡中か？
		public const int TEST	= 2;
	}

	/// <summary>
	/// Set by SetDispMode through SetType. Update animates alpha only for PARTY and EQUIPMENT.
	/// </summary>
	private enum AVATAR_TYPE
	{
		DEFAULT,	// マップ歩行
		FRIEND,		// 釣りアバター
		PARTY,		// パーティ情報画面
		EQUIPMENT,	// 装備画面
	}

	/// <summary>
	/// SetDispMode ignores a request equal to the stored mode. Create resets the stored mode to
	/// None unless it is Equipment, so the next SetDispMode after a rebuild always applies. Default
	/// is an alias of Field.
	/// </summary>
	public enum DispMode
	{
		None,

		Field,			// マップ内シーン
		FieldEvent,		// マップ内イベントシーン

		Party,			// GS 画面(パーティ)
		Friend,			// GS 画面(透明)
		Equipment,		// GS 画面(装備)
		CharaMake,		// キャラメイクシーン
		SubWindow,		// サブシーン
		SubWindow_Home,	// SubWindow(我が家ワープ)
		SubWindow_Multi,// SubWindow(マルチ)
		Capture,		// キャプチャーシーン

		Hidden,			// 非表示

		Default = Field,
	}
	/// <summary>
	/// With NONE, Update forces alpha to 1 every frame for party and equipment avatars. FIXED keeps
	/// what SetFixedAlpha set, and the two fades step m_alpha and return to NONE at their end.
	/// </summary>
	private enum ALPHA_MODE
	{
		NONE,
		FADE_IN,
		FADE_OUT,
		FIXED,
	}

	/// <summary>
	/// Returns the registered skin element, which stays null until a Create that loaded the body
	/// has run RegisterElements.
	/// </summary>
	public CElement GetSkinElement()
	{
		return m_elements[(int)PARTS.SKIN];
	}

	public CElement GetEquipMotionElement()
	{
		return m_elements[(int)PARTS.EQUIP_MOTION];
	}

	/// <summary>
	/// Tests bit attr of m_attribute. For example, after AddAttribute(DEAD) the set holds 2 and
	/// CheckAttribute(1) is true.
	/// </summary>
	public bool CheckAttribute(int attr)
	{
		return ((m_attribute & (1 << attr)) != 0);
	}
	public void AddAttribute(int attr)
	{
		// attr is masked to 0..31 so the shift stays inside the int; attr 33 sets bit 1.
		m_attribute |= (1 << (attr & 0x1F));
	}
	public void DelAttribute(int attr)
	{
		m_attribute &= ~(1 << (attr & 0x1F));
	}

	public GameObject GetBodyObject()
	{
		return m_bodyObject;
	}
	/// <summary>
	/// The flag is stored so Create can reapply it to the renderers it builds later. Mount
	/// renderers change only while the transporter dirty flag is set. Outside Create that holds
	/// only after SetTransporterType and until the next Create finishes.
	/// </summary>
	public void SetWholeVisible(bool visible)
	{
		m_wholeVisible = visible;

		if(m_renderer != null)
		{
			m_renderer.enabled = m_wholeVisible;
		}
		if(m_rightRenderer != null)
		{
			m_rightRenderer.enabled	= m_wholeVisible;
		}
		if(m_leftRenderer != null)
		{
			m_leftRenderer.enabled	= m_wholeVisible;
		}
		if (m_tpoRenderers != null)
		{
			if (m_transporterDirtyFlag == true)
			{
				Utility.Enabled(m_tpoRenderers, m_wholeVisible);
			}
		}
		if (m_accessoryRenderer[0] != null)
		{
			m_accessoryRenderer[0].enabled = m_wholeVisible;
		}
		if (m_accessoryRenderer[1] != null)
		{
			m_accessoryRenderer[1].enabled = m_wholeVisible;
		}
	}
	public bool IsWholeVisible()
	{
		return m_wholeVisible;
	}

	/// <summary>
	/// True only when a weapon object exists and its element reported its own motion. That weapon
	/// is driven by animation from the avatar root instead of being attached to the hand bone.
	/// </summary>
	public bool HasWeaponMotion()
	{
		return m_rightObject != null && m_hasWeaponMotion;
	}

	/// <summary>
	/// A head counts only when the head config is visible and its type is non-empty and lacks 0000.
	/// CreateBody loads the head only then, and hair loading waits on the head result.
	/// </summary>
	bool IsHeadValid()
	{
		if(!m_headVisible)	{ return false; }
		if(string.IsNullOrEmpty(m_info.head.type))	{ return false; }
		return !m_info.head.type.Contains("0000");
	}
	/// <summary>
	/// Upper and lower use the same type test without a visibility switch. When false, the skin's
	/// own upper or lower mesh stays enabled instead.
	/// </summary>
	bool IsUpperValid()
	{
		if(string.IsNullOrEmpty(m_info.upper.type))	{ return false; }
		return !m_info.upper.type.Contains("0000");
	}
	bool IsLowerValid()
	{
		if(string.IsNullOrEmpty(m_info.lower.type))	{ return false; }
		return !m_info.lower.type.Contains("0000");
	}

	/// <summary>
	/// Toggles all part objects together; switching them on also runs AttachItems to put weapon,
	/// shield and accessories back on their bones. Create and OnBattleEnd call it with false and
	/// then true to restart the objects.
	/// </summary>
	void SetActive(bool flag)
	{
		if(m_bodyObject != null)
		{
			m_bodyObject.SetActive(flag);
		}

		if(m_rightObject != null)
		{
			m_rightObject.SetActive(flag);
		}
		if(m_leftObject != null)
		{
			m_leftObject.SetActive(flag);
		}

		if(m_transporterObject != null)
		{
			m_transporterObject.SetActive(flag);
		}
		if (m_accessoryObject[0] != null)
		{
			m_accessoryObject[0].SetActive(flag);
		}
		if (m_accessoryObject[1] != null)
		{
			m_accessoryObject[1].SetActive(flag);
		}

		if(flag)
		{
			AttachItems();
		}
	}

	public AvatarInfo GetAvatarInfo()
	{
		return m_info;
	}

	/// <summary>
	/// The last info given to SetAvatarInfo, against which the next one is compared to find dirty
	/// parts.
	/// </summary>
	private AvatarInfo m_info;
	/// <summary>
	/// False until the first SetAvatarInfo and again after DestroyModels. While it is false, the
	/// next SetAvatarInfo marks every part dirty and IsSameAvatarInfo returns false.
	/// </summary>
	private bool m_avatarInfoValid;

	private string m_kind;
	private AVATAR_TYPE m_type;

	/// <summary>
	/// Each flag marks a part the next Create must rebuild. Create and RegisterElements read them,
	/// and Create clears them all at its end.
	/// </summary>
	private bool m_bodyDirtyFlag;
	private bool m_rightDirtyFlag;
	private bool m_leftDirtyFlag;
	private bool m_transporterDirtyFlag;
	private bool m_faceDirtyFlag;

	/// <summary>
	/// The current mount, and the mount to restore after battle or after GetOffTransporter.
	/// </summary>
	private eTRANSPORT m_transporter = eTRANSPORT.NONE;
	private eTRANSPORT m_preTransporter = eTRANSPORT.NONE;

	private ALPHA_MODE m_alphaMode = ALPHA_MODE.NONE;
	/// <summary>
	/// m_alphaSpeed is the change in alpha per second that Update applies while fading.
	/// </summary>
	private float	m_alphaSpeed = 0.0f;
	private float	m_alpha = 1.0f;

	/// <summary>
	/// m_bodyObject is the merged character base. Attach parents weapon, shield and accessories to
	/// children of its renderer's transform.
	/// </summary>
	private GameObject m_bodyObject;
	private GameObject m_rightObject;
	private GameObject m_leftObject;
	private GameObject[] m_accessoryObject = new GameObject[2];
	/// <summary>
	/// Index into MOTION_NAME by TRANSPORTER_ID. m_preMotionId is saved by ChangeTransporter and
	/// OnRevive and restored by GetOnTransporter.
	/// </summary>
	private int m_motion_id;
	private GameObject m_transporterObject;
	private int m_preMotionId;
	/// <summary>
	/// The TRANSPORTER_NAME entry of the current mount, null when walking. CreateTransporter also
	/// uses it as the bundle name.
	/// </summary>
	private string m_transporterType;

	/// <summary>
	/// The combined body renderer, assigned in Generate. Attach uses its transform's children as
	/// bones.
	/// </summary>
	private SkinnedMeshRenderer m_renderer;
	private Renderer m_rightRenderer;
	private Renderer m_leftRenderer;
	private Renderer[] m_tpoRenderers;
	/// <summary>
	/// Child indices on the body root, found by name in Generate. -1 means no such child, and
	/// Attach then does nothing.
	/// </summary>
	private int m_rightHandIndex = -1;
	private int m_leftHandIndex = -1;
	private int m_headIndex = -1;
	private bool m_hasWeaponMotion = false;
	private Renderer[] m_accessoryRenderer = new Renderer[2];

	/// <summary>
	/// The parent stored by SetParent; Create applies it again after each rebuild.
	/// </summary>
	private Transform m_parent;

	// 非同期ロード前にセットされるのでフラグで管理する
	Transform m_fieldParent;
	/// <summary>
	/// Bit set read by CheckAttribute; bit numbers come from ATTRIBUTE.
	/// </summary>
	int m_attribute;
	/// <summary>
	/// Set by CreateBody when the upper part asks to hide the lower skirt. Generate then gives
	/// materials named with _hide the no-op shader.
	/// </summary>
	bool m_isHideBottom = false;

	Transform m_subParent;

	DispMode	m_dispMode;

	/// <summary>
	/// Whole visibility is reapplied by Create. m_charaVisible, false on the ship and casket, makes
	/// Create disable the body renderer and deactivate hand items and accessories.
	/// </summary>
	bool m_wholeVisible = true;
	// NOTE:	NGUIで使われているOnDisable()における副作用が大きすぎるのでそれ回避(m_renderer.enableへの外部からの操作禁止)
	bool m_charaVisible = true;
	/// <summary>
	/// Read by IsHeadValid and changed only through SetHeadConfigVisible, which also marks the body
	/// dirty.
	/// </summary>
	bool m_headVisible = true;

	/// <summary>
	/// One flag per accessory slot, with the same meaning as the part dirty flags.
	/// </summary>
	bool[]	m_accessoryDirtyFlag = new bool[2];
	/// <summary>
	/// m_elements holds the elements on show, indexed by PARTS. m_elements_proc holds those Create
	/// is loading until RegisterElements moves them over, so the old parts stay in use while new
	/// ones load.
	/// </summary>
	CElement[] m_elements = new CElement[(int)PARTS.MAX];
	CElement[] m_elements_proc = new CElement[(int)PARTS.MAX];
	/// <summary>
	/// One completion flag per Create task: 0 body, 1 weapon, 2 shield, 3 transporter, 4 and 5
	/// accessories, 6 motion. Create waits until all of them are true.
	/// </summary>
	bool[] m_creEnd = new bool[7];
	/// <summary>
	/// Per-part flags for CreateBody covering SKIN through LOWER, six entries; LoadCB sets one when
	/// its part finishes.
	/// </summary>
	bool[] m_creEndBody = new bool[(int)PARTS.LOWER+1];
	/// <summary>
	/// Slots 0, 1 and 2 for the walk, equip and mount motions, set by LoadCBMotion.
	/// </summary>
	bool[] m_creEndMotion = new bool[3];

	
	/// <summary>
	/// Cancel signal for DoLateEquipWeaponAttach. SetWeaponMotionController sets it, and
	/// SetEquipMotionController clears it before starting that coroutine.
	/// </summary>
	bool	isWeaponMotion = false;
	
	#endregion

	/* ----------------------------
	 * アクセッサ
	 * ----------------------------*/

	private void SetType(AVATAR_TYPE type)
	{
		m_type = type;
	}

	/// <summary>
	/// Shorthands for each part's on-show slot; the _proc set below addresses the loading slot.
	/// </summary>
	CElement ce_skin		{ get{ return m_elements[(int)PARTS.SKIN]; }        set{ m_elements[(int)PARTS.SKIN]= value; } }
	CElement ce_face		{ get{ return m_elements[(int)PARTS.FACE]; }        set{ m_elements[(int)PARTS.FACE]= value; } }
	CElement ce_hair		{ get{ return m_elements[(int)PARTS.HAIR]; }        set{ m_elements[(int)PARTS.HAIR]= value; } }
	CElement ce_head		{ get{ return m_elements[(int)PARTS.HEAD]; }        set{ m_elements[(int)PARTS.HEAD]= value; } }
	CElement ce_upper		{ get{ return m_elements[(int)PARTS.UPPER]; }       set{ m_elements[(int)PARTS.UPPER]= value; } }
	CElement ce_lower		{ get{ return m_elements[(int)PARTS.LOWER]; }       set{ m_elements[(int)PARTS.LOWER]= value; } }
	CElement ce_weapon		{ get{ return m_elements[(int)PARTS.WEAPON]; }      set{ m_elements[(int)PARTS.WEAPON]= value; } }
	CElement ce_shield		{ get{ return m_elements[(int)PARTS.SHIELD]; }      set{ m_elements[(int)PARTS.SHIELD]= value; } }
	CElement ce_tpo			{ get{ return m_elements[(int)PARTS.TRANSPORTER]; } set{ m_elements[(int)PARTS.TRANSPORTER]= value; } }
	CElement ce_accessory0	{ get { return m_elements[(int)PARTS.ACCESSORY0]; } set { m_elements[(int)PARTS.ACCESSORY0] = value; } }
	CElement ce_accessory1	{ get { return m_elements[(int)PARTS.ACCESSORY1]; } set { m_elements[(int)PARTS.ACCESSORY1] = value; } }
	CElement ce_motion		{ get{ return m_elements[(int)PARTS.MOTION]; }      set{ m_elements[(int)PARTS.MOTION]= value; } }
	CElement ce_equip_motion{ get{ return m_elements[(int)PARTS.EQUIP_MOTION]; }set{ m_elements[(int)PARTS.EQUIP_MOTION]= value; } }
	CElement ce_tpo_motion	{ get{ return m_elements[(int)PARTS.TPO_MOTION]; }  set{ m_elements[(int)PARTS.TPO_MOTION]= value; } }

	CElement ce_skin_proc		{ get{ return m_elements_proc[(int)PARTS.SKIN]; }        set{ m_elements_proc[(int)PARTS.SKIN]= value; } }
	CElement ce_face_proc		{ get{ return m_elements_proc[(int)PARTS.FACE]; }        set{ m_elements_proc[(int)PARTS.FACE]= value; } }
	CElement ce_hair_proc		{ get{ return m_elements_proc[(int)PARTS.HAIR]; }        set{ m_elements_proc[(int)PARTS.HAIR]= value; } }
	CElement ce_head_proc		{ get{ return m_elements_proc[(int)PARTS.HEAD]; }        set{ m_elements_proc[(int)PARTS.HEAD]= value; } }
	CElement ce_upper_proc		{ get{ return m_elements_proc[(int)PARTS.UPPER]; }       set{ m_elements_proc[(int)PARTS.UPPER]= value; } }
	CElement ce_lower_proc		{ get{ return m_elements_proc[(int)PARTS.LOWER]; }       set{ m_elements_proc[(int)PARTS.LOWER]= value; } }
	CElement ce_weapon_proc		{ get{ return m_elements_proc[(int)PARTS.WEAPON]; }      set{ m_elements_proc[(int)PARTS.WEAPON]= value; } }
	CElement ce_shield_proc		{ get{ return m_elements_proc[(int)PARTS.SHIELD]; }      set{ m_elements_proc[(int)PARTS.SHIELD]= value; } }
	CElement ce_tpo_proc		{ get{ return m_elements_proc[(int)PARTS.TRANSPORTER]; } set{ m_elements_proc[(int)PARTS.TRANSPORTER]= value; } }
	CElement ce_accessory0_proc { get { return m_elements_proc[(int)PARTS.ACCESSORY0]; } set { m_elements_proc[(int)PARTS.ACCESSORY0] = value; } }
	CElement ce_accessory1_proc { get { return m_elements_proc[(int)PARTS.ACCESSORY1]; } set { m_elements_proc[(int)PARTS.ACCESSORY1] = value; } }
	CElement ce_motion_proc		{ get{ return m_elements_proc[(int)PARTS.MOTION]; }      set{ m_elements_proc[(int)PARTS.MOTION]= value; } }
	CElement ce_equip_motion_proc{ get{ return m_elements_proc[(int)PARTS.EQUIP_MOTION]; }set{ m_elements_proc[(int)PARTS.EQUIP_MOTION]= value; } }
	CElement ce_tpo_motion_proc	{ get{ return m_elements_proc[(int)PARTS.TPO_MOTION]; }  set{ m_elements_proc[(int)PARTS.TPO_MOTION]= value; } }

	/// <summary>
	/// Moves freshly loaded elements into the on-show slots for each dirty part, then empties every
	/// proc slot so the next Create starts clean. Face and hair follow either the body or the face
	/// flag. The three motions are moved every time, because CreateMotion reloads them on each run.
	/// </summary>
	void RegisterElements()
	{
		if (m_bodyDirtyFlag)
		{
			ce_skin = ce_skin_proc;
			ce_head = ce_head_proc;
			ce_upper = ce_upper_proc;
			ce_lower = ce_lower_proc;
		}
		if (m_bodyDirtyFlag || m_faceDirtyFlag)
		{
			ce_face = ce_face_proc;
			ce_hair = ce_hair_proc;
		}
		if (m_rightDirtyFlag)
		{
			ce_weapon = ce_weapon_proc;
		}
		if (m_leftDirtyFlag)
		{
			ce_shield = ce_shield_proc;
		}
		if (m_transporterDirtyFlag)
		{
			ce_tpo = ce_tpo_proc;
		}
		if (m_accessoryDirtyFlag[0])
		{
			ce_accessory0 = ce_accessory0_proc;
		}
		if (m_accessoryDirtyFlag[1])
		{
			ce_accessory1 = ce_accessory1_proc;
		}

		ce_motion = ce_motion_proc;
		ce_equip_motion = ce_equip_motion_proc;
		ce_tpo_motion = ce_tpo_motion_proc;

		for (int i = 0; i < (int)PARTS.MAX; ++i) m_elements_proc[i] = null;
	}

	/// <summary>
	/// Parent used when SetDispMode enters Field or FieldEvent; storing it moves nothing.
	/// </summary>
	public void SetFieldParent(Transform parent)
	{
		m_fieldParent = parent;
	}
	public Transform GetFieldParent()
	{
		return m_fieldParent;
	}
	/// <summary>
	/// Parent used by the SubWindow modes.
	/// </summary>
	public void SetSubParent(Transform parent)
	{
		m_subParent = parent;
	}
	/// <summary>
	/// The parent is stored even when it cannot be applied yet; with no body, Create applies it
	/// later. Otherwise the avatar transform goes under parent. The body, the mount and an animated
	/// weapon are then re-parented to it with their local transforms reset.
	/// </summary>
	public void SetParent(Transform parent)
	{
		m_parent = parent;

		if(parent == null)
		{
			return;
		}

		if(m_bodyObject == null)
		{
			return;
		}

		Transform dest = GetTransform();
		EarthUtil.SetGameObjectParent(dest, parent);

		if(m_bodyObject != null)
		{
			Transform src = m_bodyObject.transform;
			src.parent = dest;
			GraphicsUtil.ResetTransform(src);
		}

		if(m_transporterObject != null)
		{
			Transform src = m_transporterObject.transform;
			src.parent = dest;
			src.localPosition = Vector3.zero;
			// The tpo_02 mount, the SHIP entry of TRANSPORTER_NAME, is turned 270 degrees about X;
			// every other mount gets no rotation.
			if(!string.IsNullOrEmpty(m_transporterType) && m_transporterType.Contains("tpo_02"))
			{
				src.localRotation = Quaternion.Euler(270.0f, 0.0f, 0.0f);
			}
			else
			{
				src.localRotation = Quaternion.identity;
			}
			src.localScale = Vector3.one;
		}
		// Only a weapon with its own motion hangs from the avatar root; otherwise AttachItems puts
		// it on the hand bone.
		if(m_hasWeaponMotion && m_rightObject != null)
		{
			Transform src = m_rightObject.transform;
			src.parent = dest;
			GraphicsUtil.ResetTransform(src);
		}
	}

	/* ----------------------------
	 * AvatarInfo
	 * ----------------------------*/

	public void SetAvatarInfo(AvatarInfo info)
	{
		// With earlier info, only parts whose fields changed are marked dirty. The body changes on
		// avatar type, any colour, hair type or material, face, head, upper or lower. The face
		// changes on colours or face type, and the weapon also on avatar type. Flags are only
		// raised here and the transporter flag is left alone. Without earlier info, every part but
		// the transporter becomes dirty.
		if(m_avatarInfoValid)
		{
			if(
				m_info.type        == info.type		&&
				m_info.skinColor   == info.skinColor	&&
				m_info.hairColor   == info.hairColor	&&
				m_info.eyeColor    == info.eyeColor		&&
				m_info.hair.type   == info.hair.type	&&
				m_info.hair.matIdx == info.hair.matIdx	&&
				m_info.face.type   == info.face.type	&&
				m_info.head.type   == info.head.type	&&
				m_info.upper.type  == info.upper.type	&&
				m_info.lower.type  == info.lower.type
			)
			{
			}
			else
			{
				m_bodyDirtyFlag = true;
			}
			if(
				m_info.skinColor != info.skinColor	||
				m_info.hairColor != info.hairColor	||
				m_info.eyeColor  != info.eyeColor	||
				m_info.face.type != info.face.type
			)
			{
				m_faceDirtyFlag = true;
			}
			if(
				m_info.weapon.type != info.weapon.type || 
				m_info.type != info.type
			)
			{
				m_rightDirtyFlag = true;
			}
			if(m_info.shield.type     != info.shield.type)
			{
				m_leftDirtyFlag = true;
			}
			if (m_info.accessory[0].type != info.accessory[0].type)
			{
				m_accessoryDirtyFlag[0] = true;
			}
			if (m_info.accessory[1].type != info.accessory[1].type)
			{
				m_accessoryDirtyFlag[1] = true;
			}
		}
		else
		{
			m_bodyDirtyFlag			= true;
			m_faceDirtyFlag			= true;
			m_rightDirtyFlag		= true;
			m_leftDirtyFlag			= true;
			m_accessoryDirtyFlag[0] = true;
			m_accessoryDirtyFlag[1] = true;
		}

		// Stored after the comparison, so the next call compares against this info.
		m_info				= info;
		m_avatarInfoValid	= true;
	}

	/// <summary>
	/// True only when every field SetAvatarInfo compares, plus weapon, shield and both accessories,
	/// is equal. Always false while no info is stored.
	/// </summary>
	public bool IsSameAvatarInfo(AvatarInfo info)
	{
		if(!m_avatarInfoValid)
		{
			return false;
		}

		if(
			m_info.type		   != info.type			||
			m_info.skinColor   != info.skinColor	||
			m_info.hairColor   != info.hairColor	||
			m_info.eyeColor    != info.eyeColor		||
			m_info.hair.type   != info.hair.type	||
			m_info.hair.matIdx != info.hair.matIdx	||
			m_info.face.type   != info.face.type	||
			m_info.head.type   != info.head.type	||
			m_info.upper.type  != info.upper.type	||
			m_info.lower.type  != info.lower.type
		)
		{
			return false;
		}
		if(m_info.weapon.type     != info.weapon.type)		{ return false; }
		if(m_info.shield.type     != info.shield.type)		{ return false; }
		if (m_info.accessory[0].type != info.accessory[0].type)		{ return false; }
		if (m_info.accessory[1].type != info.accessory[1].type)		{ return false; }
		return true;
	}
	/// <summary>
	/// Checks a DESC by rebuilding the type strings the loaded info would hold. Head, upper and
	/// lower are the equipment's abId with prefix plb_ when sex is 1 and plg_ otherwise, so abId x
	/// with sex 1 gives plb_x. Weapon, shield and accessories go through AvatarUtil. The first
	/// mismatch returns false.
	/// </summary>
	public bool IsSameAvatarInfo(AvatarBase.DESC desc)
	{
		if(!m_avatarInfoValid)
		{
			return false;
		}
		
		if (m_info.type != desc.type) { return false; }
		if (m_info.skinColor != desc.skinColor) { return false; }
		if (m_info.eyeColor != desc.eyeColor) { return false; }
		if (m_info.hair.type != desc._hair) { return false; }
		if (m_info.hairColor != desc.hairColor)	{ return false; }
		if (m_info.face.type != desc._face) { return false; }

		string header = (desc.sex == 1) ? "plb_" : "plg_";

		string type = header + SingletonMonoBehaviour<dbEquipment>.instance.Get(desc.GetEquipmentItemId(eEQUIPMENT_SLOT.HEAD)).abId;
		if (m_info.head.type != type) { return false; }

		type = header + SingletonMonoBehaviour<dbEquipment>.instance.Get(desc.GetEquipmentItemId(eEQUIPMENT_SLOT.UPPER)).abId;
		if (m_info.upper.type != type) { return false; }

		type = header + SingletonMonoBehaviour<dbEquipment>.instance.Get(desc.GetEquipmentItemId(eEQUIPMENT_SLOT.LOWER)).abId;
		if (m_info.lower.type != type) { return false; }

		type = AvatarUtil.GetWeaponID(SingletonMonoBehaviour<dbEquipment>.instance.Get(desc.GetEquipmentItemId(eEQUIPMENT_SLOT.WEAPON)));
		if (m_info.weapon.type != type) { return false; }

		type = AvatarUtil.GetWeaponID(SingletonMonoBehaviour<dbEquipment>.instance.Get(desc.GetEquipmentItemId(eEQUIPMENT_SLOT.SHIELD)));
		if (m_info.shield.type != type) { return false; }

		type = AvatarUtil.GetAccessoryID(SingletonMonoBehaviour<dbEquipment>.instance.Get(desc.GetEquipmentItemId(eEQUIPMENT_SLOT.ACCESSORY)));
		if (m_info.accessory[0].type != type) { return false; }

		type = AvatarUtil.GetAccessoryID(SingletonMonoBehaviour<dbEquipment>.instance.Get(desc.GetEquipmentItemId(eEQUIPMENT_SLOT.ACCESSORY2)));
		if (m_info.accessory[1].type != type) { return false; }

		return true;
	}

	/// <summary>
	/// Head visibility feeds IsHeadValid, so the body is marked dirty for the next Create; nothing
	/// is rebuilt here.
	/// </summary>
	public void SetHeadConfigVisible(bool visible)
	{
		m_headVisible = visible;
		m_bodyDirtyFlag = true;
	}

	/* ----------------------------
	 * 奥義
	 * ----------------------------*/
	public enum TRANSPORTER_ID
	{
		/// <summary>
		/// Values index MOTION_NAME and TRANSPORTER_NAME; the numbers 0 to 2 also serve as
		/// m_creEndMotion slots.
		/// </summary>
		WALK,
		HORSE,
		SHIP,
		DONKEY,
		CAMEL,
		REINDEER,
		PANTHER,
		CARPET,
		CASKET,
		MAX,
	}
	/// <summary>
	/// Motion suffix per TRANSPORTER_ID. For a null entry (SHIP, CASKET), CreateMotion loads no
	/// motions. GetTransporterMotionName uses the previous id for walking and ship.
	/// </summary>
	private static readonly string[] MOTION_NAME =
	{
		"human",
		"tpo01_01",
		null,
		"tpo03_01",
		"tpo04_01",
		"tpo05_01",
		"tpo06_01",
		"tpo07_01",
		null,
    };
	/// <summary>
	/// Mount bundle per TRANSPORTER_ID; WALK is null, so no mount is loaded.
	/// </summary>
	private static readonly string[] TRANSPORTER_NAME =
	{
		null,
		"tpo_01a",
		"tpo_02",
		"tpo_03a",
		"tpo_04a",
		"tpo_05a",
		"tpo_06a",
		"tpo_07a",
		"tpo_00a",
	};

	/// <summary>
	/// Slot indices for m_elements and m_elements_proc. The body parts SKIN to LOWER come first so
	/// that loops and m_creEndBody can use that range, and MAX sizes the arrays.
	/// </summary>
	private enum PARTS
	{
		SKIN,
		FACE,
		HAIR,
		HEAD,
		UPPER,
		LOWER,
		WEAPON,
		SHIELD,
		TRANSPORTER,
		MOTION,
		EQUIP_MOTION,
		TPO_MOTION,
		AVATARSHADOW,
		ACCESSORY0,
		ACCESSORY1,
		MAX,
	}

	/// <summary>
	/// Marks the mount dirty even when the name is unchanged, so the next Create rebuilds it.
	/// </summary>
	void SetTransporterType(TRANSPORTER_ID type)
	{
		m_transporterType = TRANSPORTER_NAME[(int)type];
		m_transporterDirtyFlag = true;
	}

	/// <summary>
	/// Only recorded here; Create reads it when finishing.
	/// </summary>
	void SetCharaVisible(bool visible)
	{
		m_charaVisible = visible;
	}
	
	/// <summary>
	/// Applies the default Z offset to held items and the avatar, then records the mount so
	/// OnBattleEnd can restore it. A mounted avatar is switched to walking and its parts activated,
	/// which also reattaches items.
	/// </summary>
	public void OnBattleStart()
	{
		if (m_leftObject)
		{
			GraphicsUtil.SetZOffset(m_leftObject, DEFAULT_ZOFFSET);
		}
		if (m_rightObject)
		{
			GraphicsUtil.SetZOffset(m_rightObject, DEFAULT_ZOFFSET);
		}
		if (m_accessoryObject[0])
		{
			GraphicsUtil.SetZOffset(m_accessoryObject[0], DEFAULT_ZOFFSET);
		}
		if (m_accessoryObject[1])
		{
			GraphicsUtil.SetZOffset(m_accessoryObject[1], DEFAULT_ZOFFSET);
		}

		GraphicsUtil.SetZOffset(this.gameObject, DEFAULT_ZOFFSET);

		m_preTransporter = m_transporter;
		if (m_preTransporter == eTRANSPORT.NONE)
		{
			return;
		}
		GetOffTransporter();
		SetActive(true);
    }

	/// <summary>
	/// Resets the shield scale, then remounts only when a mount was recorded and the avatar is not
	/// dead. The off-then-on toggle restarts the objects, and weapon and shield are hidden again as
	/// they are while mounted.
	/// </summary>
	public void OnBattleEnd()
	{
		SetShieldScale(1.0f);
		if (m_preTransporter == eTRANSPORT.NONE)
		{
			return;
		}
		if (CheckAttribute((int)ATTRIBUTE.DEAD))
		{
			return;
		}
		GetOnTransporter();
		SetActive(false);
		SetActive(true);
		if (m_rightObject != null)
		{
			m_rightObject.SetActive(false);
		}
		if (m_leftObject != null)
		{
			m_leftObject.SetActive(false);
		}
	}

	/// <summary>
	/// If the mount's renderers still exist, it is restored in place with the saved motion.
	/// Otherwise m_transporter is set to NONE, so ChangeTransporter does not return early on an
	/// equal value and rebuilds the mount through Create.
	/// </summary>
	public void GetOnTransporter()
	{
		if (m_preTransporter == eTRANSPORT.NONE)
		{
			return;
		}

		if (m_tpoRenderers != null)
		{
			SetMotionID((TRANSPORTER_ID)m_preMotionId);
			SetMotionController();
			Utility.Enabled(m_tpoRenderers, true);
			GraphicsUtil.ResetAnimation(m_transporterObject);
		}
		else
		{
			m_transporter = eTRANSPORT.NONE;
			ChangeTransporter(m_preTransporter);
		}

		if (m_rightObject != null)
		{
			m_rightObject.SetActive(false);
		}
		if (m_leftObject != null)
		{
			m_leftObject.SetActive(false);
		}
	}

	public eTRANSPORT GetTransporter()
	{
		return m_transporter;
	}

	/// <summary>
	/// m_transporter keeps its value, so GetTransporter still reports the mount while the avatar
	/// walks; only the motion and the mount renderers change.
	/// </summary>
	public void GetOffTransporter()
	{
		if (m_transporter == eTRANSPORT.NONE)
		{
			return;
		}

		m_preTransporter = m_transporter;

		SetMotionID(TRANSPORTER_ID.WALK);
		SetMotionController();

		if (m_tpoRenderers != null)
		{
			Utility.Enabled(m_tpoRenderers, false);
		}
	}

	/// <summary>
	/// Switches to the casket mount, hides the character and rebuilds. ce_skin must already be
	/// registered, so this expects a Create that has finished.
	/// </summary>
	public void OnDead()
	{
		AddAttribute((int)ATTRIBUTE.DEAD);
		SetTransporterType(TRANSPORTER_ID.CASKET);
		SetCharaVisible(false);
		// 肉体が見えない場合(Casket時)に完全に見えないようにする為の処理
		if(!IsUpperValid())
		{
			ce_skin.GetUpper().enabled	= false;
		}
		if(!IsLowerValid())
		{
			ce_skin.GetLower().enabled	= false;
		}
		LoadObj.StartCoroutine(Create());
	}

	/// <summary>
	/// Reverses OnDead: clears DEAD, returns to walking and stores the walk id as the previous
	/// motion before rebuilding.
	/// </summary>
	public void OnRevive()
	{
		DelAttribute((int)ATTRIBUTE.DEAD);
		gameObject.SetActive(true);
		SetTransporterType(TRANSPORTER_ID.WALK);
		SetMotionID(TRANSPORTER_ID.WALK);
		SetCharaVisible(true);
		// 肉体が見えない場合(Casket時)に見えるようにする為の処理
		if(!IsUpperValid())
		{
			ce_skin.GetUpper().enabled	= true;
		}
		if(!IsLowerValid())
		{
			ce_skin.GetLower().enabled	= true;
		}
		m_preMotionId = m_motion_id;
		LoadObj.StartCoroutine(Create());
	}

	/// <summary>
	/// Maps each mount to its motion id, transporter id and character visibility; the ship hides
	/// the character. COFFIN records the mount without changing motion or model, and an unknown
	/// value returns with nothing changed. A repeated value is ignored. Previous mount and motion
	/// are set to the new ones before Create starts.
	/// </summary>
	public void ChangeTransporter(eTRANSPORT transport)
	{
		if (transport == m_transporter)
		{
			return;
		}
		switch (transport)
		{
			case eTRANSPORT.NONE:		//	徒歩
				SetMotionID(TRANSPORTER_ID.WALK);
				SetTransporterType(TRANSPORTER_ID.WALK);
				SetCharaVisible(true);
				break;
			case eTRANSPORT.HORSE: 	//	馬
				SetMotionID(TRANSPORTER_ID.HORSE);
				SetTransporterType(TRANSPORTER_ID.HORSE);
				SetCharaVisible(true);
				break;
			case eTRANSPORT.SHIP: 	//	船
				SetMotionID(TRANSPORTER_ID.SHIP);
				SetTransporterType(TRANSPORTER_ID.SHIP);
				SetCharaVisible(false);
				break;
			case eTRANSPORT.DONKEY: 	//	ロバ
				SetMotionID(TRANSPORTER_ID.DONKEY);
				SetTransporterType(TRANSPORTER_ID.DONKEY);
				SetCharaVisible(true);
				break;
			case eTRANSPORT.CAMEL: 	//	ラクダ
				SetMotionID(TRANSPORTER_ID.CAMEL);
				SetTransporterType(TRANSPORTER_ID.CAMEL);
				SetCharaVisible(true);
				break;
			case eTRANSPORT.REINDEER: 	//	トナカイ
				SetMotionID(TRANSPORTER_ID.REINDEER);
				SetTransporterType(TRANSPORTER_ID.REINDEER);
				SetCharaVisible(true);
				break;
			case eTRANSPORT.PANTHER:	//	黒豹
				SetMotionID(TRANSPORTER_ID.PANTHER);
				SetTransporterType(TRANSPORTER_ID.PANTHER);
				SetCharaVisible(true);
				break;
			case eTRANSPORT.CARPET:	//	絨毯
				SetMotionID(TRANSPORTER_ID.CARPET);
				SetTransporterType(TRANSPORTER_ID.CARPET);
				SetCharaVisible(true);
				break;
			case eTRANSPORT.COFFIN:	//	棺桶(死亡時)
				break;
			default:
				return;
		}
		m_transporter = transport;
		m_preTransporter = m_transporter;
		m_preMotionId = m_motion_id;

		StartCreate();
	}

	/// <summary>
	/// Runs Create on LoadObj; overlapping calls wait inside Create on m_processing.
	/// </summary>
	public void StartCreate()
	{
		LoadObj.StartCoroutine(Create());
	}

	/// <summary>
	/// Acts only while a Create runs. Every coroutine on LoadObj stops, part loaders included, and
	/// the proc elements that exist are registered into the on-show slots. It does not clear
	/// m_processing; DestroyModels does.
	/// </summary>
	public void StopCreate()
	{
		if(m_processing)
		{
			LoadObj.StopAllCoroutines();
			RegisterElements();
		}
	}

	/// <summary>
	/// Rebuilds the dirty parts. It waits while another Create holds m_processing, so runs never
	/// overlap, then starts one loader per dirty part plus CreateMotion and waits for all m_creEnd
	/// slots. Afterwards it attaches items, reapplies the parent, registers elements, sets
	/// controller, visibility and layer, releases bundles and clears the dirty flags, in that
	/// order.
	/// </summary>
	IEnumerator Create()
	{
		//	準備中
		m_ready = false;

		//	処理中
		while(m_processing)
		{
			yield return null;
		}
		m_processing = true;

		// m_tpoRenderersも設定しなおす。
		// GetOnTransporter時、m_tpoRenderersで復旧させているので必要な処理
		if(m_transporterObject != null)
		{
			// The mount is unparented before loading; SetParent re-parents it once the loaders are
			// done.
			m_transporterObject.transform.parent = null;
		}

		// Every slot starts true so tasks that are not started pass the wait. Each loader sets its
		// own slot false in its first statement, which runs before StartCoroutine returns, so the
		// wait cannot pass early.
		for(int i = 0; i < m_creEnd.Length; ++i)
		{
			m_creEnd[i] = true;
		}
		// body
		if(m_bodyDirtyFlag)
		{
			LoadObj.StartCoroutine(CreateBody());
		}
		// right
		if(m_rightDirtyFlag)
		{
			LoadObj.StartCoroutine(CreateWeapon());
		}
		// left
		if(m_leftDirtyFlag)
		{
			LoadObj.StartCoroutine(CreateShield());
		}
		// Accessory0
		if (m_accessoryDirtyFlag[0])
		{
			LoadObj.StartCoroutine(CreateAccessory(0));
		}
		// Accessory1
		if (m_accessoryDirtyFlag[1])
		{
			LoadObj.StartCoroutine(CreateAccessory(1));
		}
		// tpo
		if(m_transporterDirtyFlag)
		{
			LoadObj.StartCoroutine(CreateTransporter());
		}

		// common
		LoadObj.StartCoroutine(CreateMotion());

		// waiter
		for(int i = 0; i < m_creEnd.Length; ++i)
		{
			// Slots are checked in index order; a slot already true costs no frame.
			while(!m_creEnd[i])
			{
				yield return null;
			}
		}

		// Items go onto the new body's bones first and SetParent then places the body. The new
		// elements are registered only afterwards, so the controller calls below read the new
		// motion elements.
		AttachItems();
		SetParent(m_parent);
		RegisterElements();

		// m_dispMode here is the mode from the last SetDispMode; party, equipment, character-make
		// and the home and multi sub windows get the equip motion.
		switch(m_dispMode)
		{
			case DispMode.Party:
			case DispMode.Equipment:
			case DispMode.CharaMake:
				SetEquipMotionController();
				break;
			case DispMode.SubWindow_Home:
			case DispMode.SubWindow_Multi:
				SetEquipMotionController();
				break;
			default:
				SetMotionController();
				break;
		}

		// Deactivating and then activating restarts the parts, and the activation runs AttachItems
		// again.
		SetActive(false);
		SetActive(true);
		SetAlwaysAnimation();
		ResetAnimation();
		SetWholeVisible(m_wholeVisible);
		// A hidden character keeps its mount shown but disables the body and deactivates hand
		// items and accessories. A shown character on a freshly built mount still has weapon and
		// shield deactivated.
		if(!m_charaVisible)
		{
			if(m_renderer)
			{
				m_renderer.enabled = false;

				if(m_rightObject)
				{
					m_rightObject.SetActive(false);
				}
				if(m_leftObject)
				{
					m_leftObject.SetActive(false);
				}
				if (m_accessoryObject[0])
				{
					m_accessoryObject[0].SetActive(false);
				}
				if (m_accessoryObject[1])
				{
					m_accessoryObject[1].SetActive(false);
				}
			}
		}
		else if(m_renderer)
		{
			m_renderer.enabled = true;

			if(m_transporter != eTRANSPORT.NONE && m_transporterDirtyFlag)
			{
				if(m_rightObject)
				{
					m_rightObject.SetActive(false);
				}
				if(m_leftObject)
				{
					m_leftObject.SetActive(false);
				}
			}
		}

		// 準備完了
		m_ready = true;

		//	処理終了
		m_processing = false;

		// The layer follows the display mode; Capture and None leave layers unchanged.
		switch(m_dispMode)
		{
			case DispMode.Field:
			case DispMode.FieldEvent:
				SetLayer("object");
				break;
			case DispMode.Party:
			case DispMode.Friend:
			case DispMode.Equipment:
			case DispMode.CharaMake:
				SetLayer("ui_3d");
				break;
			case DispMode.SubWindow:
			case DispMode.SubWindow_Home:
			case DispMode.SubWindow_Multi:
				SetLayer("sub1_scene");
				break;
			case DispMode.Hidden:
				SetLayer("hidden");
				break;
		}
		// Must come after RegisterElements and before the flag reset below, because it reads the
		// flags to pick which registered elements to release.
		ReleaseAssetBundles();

		m_bodyDirtyFlag		= false;
		m_faceDirtyFlag		= false;
		m_rightDirtyFlag	= false;
		m_leftDirtyFlag		= false;
		m_accessoryDirtyFlag[0]	= false;
		m_accessoryDirtyFlag[1]	= false;
		m_transporterDirtyFlag	= false;

		// 画面ロードに使うAvatarはボディに何も無いので必要
		if(m_bodyObject != null && m_bodyObject.GetComponent<objEvent>() == null)
		{
			m_bodyObject.AddComponent<objEvent>();
		}

		/*	///////////////////////////////////////////////////////////////////////////////////
			装備シーン終了時に映るアバター表示用Miniアバターの設定を
			装備シーンに入った際にMiniアバターのディスプレイ状態などを設定する
			
			"装備シーンから装備変更 → 装備シーンを抜けてから実装の予定"

			現状原因不明のバグにより装備シーン終了時にMiniアバターのディスプレイ状態が
			Hide or Default or Minimapになっているケースが存在する。
			⇒しらみつぶしに実施できない為、即時で効果を発揮する上の仕様に。
		  */
		if(m_dispMode != DispMode.Equipment) { m_dispMode = DispMode.None; }
		// Renderers built in this run did not get the earlier fixed alpha, so it is applied again.
		if(m_alphaMode == ALPHA_MODE.FIXED)
		{
			GraphicsUtil.SetObjectAlpha(gameObject, m_alpha);
		}
	}

	/// <summary>
	/// Loads only a face element into the proc slot, with the same arguments as the face load in
	/// CreateBody but without a completion callback.
	/// </summary>
	IEnumerator CreateFace()
	{
		ce_face_proc = new CElementFace(m_priority, LoadObj);
		yield return LoadObj.StartCoroutine(ce_face_proc.Load(
			"object_chara/faces/" + m_info.GetFaceBundleName(),
			m_info.skinColor,
			m_info.hairColor,
			0,
			m_info.eyeColor,
			0
		));
	}

	/// <summary>
	/// Completion callback for CreateBody's loaders; num is the PARTS index passed to Load.
	/// </summary>
	void LoadCB(int num)
	{
		m_creEndBody[num] = true;
	}



	/// <summary>
	/// Starts the skin and face loads every time, and head, upper and lower when valid, all in
	/// parallel. Hair waits for the head result, because the head mesh name picks a hair variant or
	/// skips hair. A polling loop collects each finished part once. Generate then merges the parts
	/// onto the skin base, and the old body is replaced.
	/// </summary>
	IEnumerator CreateBody()
	{
		m_creEnd[0] = false;

		Material skinMat			= null;
		Texture2D hairTex			= null;
		GameObject characterBase	= null;

		List<CElement> elements = new List<CElement>();

		int endBodyMaxCount = m_creEndBody.Length;

		// 初期化
		for (int ii = 0; ii < endBodyMaxCount; ++ii)
		{
			m_creEndBody[ii] = true;
		}
		// loadEnd marks parts the loop has collected; a part never requested starts true so it
		// cannot block completion. m_creEndBody marks parts whose loader has reported done.
		bool[] loadEnd = new bool[ endBodyMaxCount ];
		int loadEndMaxCount = loadEnd.Length;
		for (int ii = 0; ii < loadEnd.Length; ++ii)
		{
			loadEnd[ii] = true;
		}

		// bodyBase
		ce_skin_proc = new CElement(m_priority, LoadObj);
		m_creEndBody[(int)PARTS.SKIN] = false;
		loadEnd[(int)PARTS.SKIN] = false;
		LoadObj.StartCoroutine(ce_skin_proc.Load(
			"object_chara/skins/" + m_info.type + "_characterbase.assetbundle",
			m_info.skinColor,
			new CElement.cbLoad(this.LoadCB),
			(int)PARTS.SKIN));

		// face
		ce_face_proc = new CElementFace(m_priority, LoadObj);
		m_creEndBody[(int)PARTS.FACE] = false;
		loadEnd[(int)PARTS.FACE] = false;
		LoadObj.StartCoroutine(ce_face_proc.Load(
			"object_chara/faces/" + m_info.GetFaceBundleName(),
			m_info.skinColor,
			m_info.hairColor,
			0,
			m_info.eyeColor,
			0,
			new CElement.cbLoad(this.LoadCB),
			(int)PARTS.FACE));


		AvatarInfo.ModelInfo mi;

		if(m_processing)	// 割り込まれたらやめる
		{
			//head
			{
				if(IsHeadValid())
				{
					mi = m_info.head;

					ce_head_proc = new CElement(m_priority, LoadObj);
					ce_head_proc.SetName("head");
					m_creEndBody[(int)PARTS.HEAD] = false;
					loadEnd[(int)PARTS.HEAD] = false;
					LoadObj.StartCoroutine(ce_head_proc.Load(
						"object_chara/equipments/" + m_info.GetHeadBundleName() + ".assetbundle",
						mi.matIdx,
						new CElement.cbLoad(this.LoadCB),
						(int)PARTS.HEAD));
				}
			}

			//upper
			m_isHideBottom = false;

			if(IsUpperValid())
			{
				mi = m_info.upper;

				ce_upper_proc = new CElement(m_priority, LoadObj);
				ce_upper_proc.SetName("upper");
				m_creEndBody[(int)PARTS.UPPER] = false;
				loadEnd[(int)PARTS.UPPER] = false;
				LoadObj.StartCoroutine(ce_upper_proc.Load(
					"object_chara/equipments/" + m_info.GetUpperBundleName() + ".assetbundle",
					mi.matIdx,
					new CElement.cbLoad(this.LoadCB),
					(int)PARTS.UPPER));
			}
			
			// lower
			if(IsLowerValid())
			{
				mi = m_info.lower;

				ce_lower_proc = new CElement(m_priority, LoadObj);
				ce_lower_proc.SetName("lower");
				m_creEndBody[(int)PARTS.LOWER] = false;
				loadEnd[(int)PARTS.LOWER] = false;
				LoadObj.StartCoroutine(ce_lower_proc.Load(
					"object_chara/equipments/" + m_info.GetLowerBundleName() + ".assetbundle",
					mi.matIdx,
					new CElement.cbLoad(this.LoadCB),
					(int)PARTS.LOWER));
			}
		}

		string hair_suffix = string.Empty;
		bool isIgnoreHair = false;
		bool loadhair = false;

		bool loadend = false;
		// Each frame, every part whose callback has fired is collected once. Its callback flag is
		// cleared and its loadEnd set, so it cannot be added to elements twice.
		while( loadend == false )
		{
			//	basebody読み込み待ち
			if( m_creEndBody[(int)PARTS.SKIN] && !loadEnd[(int)PARTS.SKIN] )
			{
				// The base stays inactive until Create shows the merged body.
				characterBase = ce_skin_proc.GetObject();
				characterBase.SetActive(false);
				skinMat = ce_skin_proc.GetMaterial();
				m_creEndBody[(int)PARTS.SKIN] = false;
				loadEnd[(int)PARTS.SKIN] = true;
			}

			//	face読み込み待ち
			if( m_creEndBody[(int)PARTS.FACE] && !loadEnd[(int)PARTS.FACE] )
			{
				elements.Add(ce_face_proc);
				m_creEndBody[(int)PARTS.FACE] = false;
				loadEnd[(int)PARTS.FACE] = true;
			}

			//	head読み込み待ち
			if( m_creEndBody[(int)PARTS.HEAD] && !loadEnd[(int)PARTS.HEAD] )
			{
				mi = m_info.head;
				if(mi.visible)
				{
					elements.Add(ce_head_proc);
				}
				// The first of _kb, _bs and _zk found is passed to the hair loader. _no skips hair
				// entirely and leaves the hair loadEnd true.
				string mesh_name = ce_head_proc.GetMeshName();
				if(mesh_name.Contains("_kb"))		{ hair_suffix = "_kb"; }
				else if(mesh_name.Contains("_bs"))	{ hair_suffix = "_bs"; }
				else if(mesh_name.Contains("_zk"))	{ hair_suffix = "_zk"; }
				else if(mesh_name.Contains("_no")) { isIgnoreHair = true; }

				m_creEndBody[(int)PARTS.HEAD] = false;
				loadEnd[(int)PARTS.HEAD] = true;
			}

			// head読み込み待ち
			if( 
				loadEnd[(int)PARTS.HEAD] && 
				isIgnoreHair == false &&
				loadhair == false
			)
			{
				// Runs once. With no head requested, its loadEnd is already true and hair starts
				// on the first pass; otherwise hair waits for the head.
				m_creEndBody[(int)PARTS.HAIR] = false;
				loadEnd[(int)PARTS.HAIR] = false;

				//	髪読み込み開始
				ce_hair_proc = new CElementHair(m_priority, LoadObj);
				LoadObj.StartCoroutine(ce_hair_proc.Load(
					"object_chara/hairs/" + m_info.GetHairBundleName(),
					hair_suffix,
					m_info.hairColor,
					new CElement.cbLoad(this.LoadCB),
					(int)PARTS.HAIR));

				loadhair = true;
			}

			//	hair読み込み待ち
			if( m_creEndBody[(int)PARTS.HAIR] && !loadEnd[(int)PARTS.HAIR] )
			{
				// The hair texture is passed to Generate for the hair materials.
				elements.Add(ce_hair_proc);
				hairTex = ce_hair_proc.GetTexture();
				m_creEndBody[(int)PARTS.HAIR] = false;
				loadEnd[(int)PARTS.HAIR] = true;
			}
			
			//	upper読み込み待ち
			if( m_creEndBody[(int)PARTS.UPPER] && !loadEnd[(int)PARTS.UPPER] )
			{
				mi = m_info.upper;
				if(mi.visible)
				{
					elements.Add(ce_upper_proc);
				}
				m_creEndBody[(int)PARTS.UPPER] = false;
				loadEnd[(int)PARTS.UPPER] = true;
			}
			
			//	lower読み込み待ち
			if( m_creEndBody[(int)PARTS.LOWER] && !loadEnd[(int)PARTS.LOWER] )
			{
				mi = m_info.lower;
				if(mi.visible)
				{
					elements.Add(ce_lower_proc);
				}
				m_creEndBody[(int)PARTS.LOWER] = false;
				loadEnd[(int)PARTS.LOWER] = true;
			}

			// Done only when all six loadEnd entries are true; the yield below still runs once
			// more before the loop exits.
			for (int ii = 0; ii < loadEndMaxCount; ++ii)
			{
				if (!loadEnd[ii])
				{
					break;
				}
				else
				{
					if (ii + 1 == loadEndMaxCount)
					{
						loadend = true;
					}
				}
			}
			yield return null;
		}

		if(!m_processing)	// 割り込まれたら終了
		{
			m_creEnd[0] = true;
			yield break;
		}

		// 下スカート非表示処理
		if(IsUpperValid() && IsLowerValid() && ce_upper_proc.IsIncludeHideMaterial())
		{
			// A lower part that carries a show material keeps the skirt visible even when the
			// upper asks to hide it.
			if(!ce_lower_proc.IsIncludeShowMaterial()) { m_isHideBottom = true; }
		}

		// generate avtar
		Generate(
			characterBase,
			elements.ToArray(),
			hairTex,
			skinMat
		);

		// 独自コードを入れてオプティマイズ		必ずgenerate後に行うこと
		Optimize();

		// bodyの差し替え
		if(m_bodyObject != null)
		{
			// Items hang from the old body's bones, so they are detached first; otherwise
			// destroying the body would take them with it. DestroyBody(true) unloads the on-show
			// body elements while the new ones wait in the proc slots.
			DetachItems();
			DestroyBody(true);
		}
		m_bodyObject = characterBase;

		m_creEnd[0] = true;
	}

	/// <summary>
	/// Loads the new weapon before destroying the old one, so the old weapon stays until its
	/// replacement is ready. DestroyWeapon(true) unloads only the on-show WEAPON element, not the
	/// proc one. An empty weapon id destroys the weapon without loading anything.
	/// </summary>
	IEnumerator CreateWeapon()
	{
		m_creEnd[1] = false;
		m_hasWeaponMotion = false;

		//	武器なしならロードしない
		if(AvatarUtil.IsEmptyItemID(m_info.weapon.type))
		{
			DestroyWeapon(true);

			// 完了
			m_creEnd[1] = true;
			yield break;
		}

		//	武器のロード
		ce_weapon_proc = new CElementItem(m_priority, LoadObj);
		string filepath = "object_chara/weapons/" + m_info.GetWeaponBundleName() + ".assetbundle";
		yield return LoadObj.StartCoroutine(ce_weapon_proc.Load(filepath, m_info.type));

		DestroyWeapon(true);

		m_rightObject = ce_weapon_proc.GetObject();
		if(m_rightObject == null)
		{
			m_creEnd[1] = true;
			yield break;
		}
		// GetComponentInChildren skips inactive objects, so the weapon is active only long enough
		// to find its renderer.
		m_rightObject.SetActive(true);
		m_rightRenderer = m_rightObject.GetComponentInChildren<Renderer>();
		m_rightObject.SetActive(false);

		// モーションが有る場合はモーションで制御するのでアタッチしない
		m_hasWeaponMotion = ce_weapon_proc.HasMotion();

		// 新アニメからアニメ終了通知の機能を乗せられたのでこのメソッドに大人しく乗る
		WeaponAnimEvent anim_event = m_rightObject.AddComponent<WeaponAnimEvent>();
		anim_event.SetAvatar(this);

		GraphicsUtil.ReplaceShaders(m_rightObject);

		// 完了
		m_creEnd[1] = true;
	}

	/// <summary>
	/// Same order as CreateWeapon, but using LoadSingle without the avatar type and adding no
	/// animation event.
	/// </summary>
	IEnumerator CreateShield()
	{
		m_creEnd[2] = false;
		
		if(AvatarUtil.IsEmptyItemID(m_info.shield.type))
		{
			DestroyShield(true);

			// 完了
			m_creEnd[2] = true;
			yield break;
		}

		ce_shield_proc = new CElementItem(m_priority, LoadObj);
		yield return LoadObj.StartCoroutine(ce_shield_proc.LoadSingle("object_chara/weapons/" + m_info.GetShieldBundleName() + ".assetbundle"));

		DestroyShield(true);

		m_leftObject = ce_shield_proc.GetObject();
		if(m_leftObject == null)
		{
			m_creEnd[2] = true;
			yield break;
		}

		GraphicsUtil.ReplaceShaders(m_leftObject);

		// 完了
		m_leftRenderer = m_leftObject.GetComponentInChildren<Renderer>();
		m_creEnd[2] = true;
	}

	/// <summary>
	/// Unlike weapon and shield, the old mount is destroyed before the load starts, so no mount
	/// shows while it loads. Walking has no transporter name and loads nothing.
	/// </summary>
	IEnumerator CreateTransporter()
	{
		m_creEnd[3] = false;

		DestroyTransporter(true);

		//	移動コーチが無ければ読み込まない
		if(string.IsNullOrEmpty(m_transporterType))
		{
			// 完了
			m_creEnd[3] = true;
			yield break;
		}

		ce_tpo_proc = new CElementTransporter(m_priority, LoadObj);
		yield return LoadObj.StartCoroutine(ce_tpo_proc.LoadSingle("object_chara/transporters/" + GetTransporterBundleName(m_transporterType) + ".assetbundle"));

		m_transporterObject = ce_tpo_proc.GetObject();

		GraphicsUtil.ReplaceShaders(m_transporterObject);

		// Kept for the renderer toggling in SetWholeVisible, GetOnTransporter and
		// GetOffTransporter.
		m_tpoRenderers = m_transporterObject.GetComponentsInChildren<Renderer>();

		// Stays inactive until Create's SetActive(true) after all loaders finish.
		m_transporterObject.SetActive(false);

		// 完了
		m_creEnd[3] = true;
	}

	/// <summary>
	/// n is 0 or 1; completion uses m_creEnd slot 4 + n, and the element goes into proc slot
	/// ACCESSORY0 + n.
	/// </summary>
	IEnumerator CreateAccessory(int n)
	{
		m_creEnd[4 + n] = false;

		//	アクセサリなしならロードしない
		if (AvatarUtil.IsEmptyItemID(m_info.accessory[n].type))
		{
			DestroyAccessory(n, true);

			// 完了
			m_creEnd[4 + n] = true;
			yield break;
		}

		CElement proc = (n == 0) ? ce_accessory0_proc : ce_accessory1_proc;

		//	アクセサリのロード
		proc = m_elements_proc[(int)PARTS.ACCESSORY0 + n] = new CElementItem(m_priority, LoadObj);
		yield return LoadObj.StartCoroutine(proc.LoadSingle("object_chara/accessories/" + m_info.GetAccessoryBundleName(n) + ".assetbundle"));

		// Passing true also unloads the old element, while the new one stays in the proc slot.
		DestroyAccessory(n, true);

		m_accessoryObject[n] = proc.GetObject();
		if (m_accessoryObject[n] == null)
		{
			m_creEnd[4 + n] = true;
			yield break;
		}

		GraphicsUtil.ReplaceShaders(m_accessoryObject[n]);

		// 完了
		m_accessoryRenderer[n] = m_accessoryObject[n].GetComponentInChildren<Renderer>();
		m_creEnd[4 + n] = true;
	}

	/// <summary>
	/// Completion callback for CreateMotion; num is 0, 1 or 2 as passed to LoadSingle.
	/// </summary>
	void LoadCBMotion(int num)
	{
		m_creEndMotion[num] = true;
	}

	/// <summary>
	/// Unloads all three on-show motions, then loads the walk and equip motions and, when needed,
	/// the mount motion. Each LoadSingle is awaited in turn, and the final loop waits for the
	/// callbacks. An id with a null MOTION_NAME loads nothing.
	/// </summary>
	IEnumerator CreateMotion()
	{
		m_creEnd[6] = false;
		
		DestroyMotion(true);

		if(MOTION_NAME[m_motion_id] == null)
		{
			// 完了
			m_creEnd[6] = true;
			yield break;
		}

		// Slots not requested below stay true and never block the wait.
		for(int ii = 0; ii < m_creEndMotion.Length; ++ii)
		{
			m_creEndMotion[ii] = true;
		}

		// motion
		string dir = "object_chara/skins/";

		//	モーションのロード
		ce_motion_proc = new CElementMotion(m_priority, LoadObj);
		m_creEndMotion[(int)TRANSPORTER_ID.WALK] = false;
		yield return LoadObj.StartCoroutine(ce_motion_proc.LoadSingle(dir + GetMotionName() + ".assetbundle",
															new CElement.cbLoad(this.LoadCBMotion), 0));

		//	手持ちモーションのロード(回復・治療など)
		ce_equip_motion_proc = new CElementMotion(m_priority, LoadObj);
		m_creEndMotion[(int)TRANSPORTER_ID.HORSE] = false;
		yield return LoadObj.StartCoroutine(ce_equip_motion_proc.LoadSingle(dir + GetEquipMotionName() + ".assetbundle",
															new CElement.cbLoad(this.LoadCBMotion), 1));

		// tpo_motion
		if(m_transporterDirtyFlag || m_motion_id > 0 || m_preMotionId > 0)
		{
			// The transporter motion loads when either the current or the previous motion is
			// not walking.
			if(m_motion_id > 0 || m_preMotionId > 0)
			{
				ce_tpo_motion_proc = new CElementMotion(m_priority, LoadObj);
				m_creEndMotion[(int)TRANSPORTER_ID.SHIP] = false;
				yield return LoadObj.StartCoroutine(ce_tpo_motion_proc.LoadSingle(dir + GetTransporterMotionName() + ".assetbundle",
																		new CElement.cbLoad(this.LoadCBMotion), 2));
			}
		}

		// 待ち受け
		bool loadend = false;
		while(!loadend)
		{
			for(int ii = 0; ii < m_creEndMotion.Length; ++ii)
			{
				if(!m_creEndMotion[ii])
				{
					break;
				}
				else
				{
					if(ii + 1 == m_creEndMotion.Length)
					{
						loadend = true;
					}
				}
			}
			yield return null;
		}

		// 完了
		m_creEnd[6] = true;
	}

	// モーション名取得
	private string GetMotionName()
	{
		// The bundle name is the avatar type, an underscore and the weapon's motion id from
		// AvatarUtil.
		string name = m_info.type + "_";
		name += AvatarUtil.GetWeaponMotionID(m_info.weapon.type);
		return name;
	}

	/// <summary>
	/// Depends only on the avatar type, so a weapon change leaves this name unchanged.
	/// </summary>
	private string GetEquipMotionName()
	{
		return m_info.type + "_equip";
	}

	/// <summary>
	/// Walking and ship take the suffix of m_preMotionId; other ids use their own. For example, id
	/// 1 gives type_tpo01_01, and id 2 after id 3 gives type_tpo03_01.
	/// </summary>
	private string GetTransporterMotionName()
	{
		string name = m_info.type + "_";
		switch (m_motion_id)
		{
			case 0://徒歩から徒歩
			case 2://船のときは元の姿勢を引き継ぐ
				name += MOTION_NAME[m_preMotionId];
				break;
			default:
				name += MOTION_NAME[m_motion_id];
				break;
		}
        return name;
    }

	/// <summary>
	/// The name tests ignore case; DestroyBody and Generate use them to find hair and skin
	/// materials.
	/// </summary>
	bool IsHairMaterial(Material mat)
	{
		return mat.name.ToLower().Contains("h000");
	}
	bool IsSkinMaterial(Material mat)
	{
		return mat.name.ToLower().Contains("skin");
	}
	/// <summary>
	/// Merges the skinned meshes of the collected elements into one mesh on root's
	/// SkinnedMeshRenderer. Each submesh becomes its own CombineInstance and the element's
	/// materials are appended in the same order. CombineMeshes runs with merging off, so submesh i
	/// of the result pairs with material i. Each source renderer object is destroyed once queued.
	/// </summary>
	void Generate(GameObject root, CElement[] addObjects, Texture2D hairTex, Material skinMaterial)
	{
		List<CombineInstance> combineList	= new List<CombineInstance>();
		List<Material> materialList			= new List<Material>();

		// インスタンス用
		List<Material> matInstance = new List<Material>();

		foreach(CElement ce in addObjects)
		{
			SkinnedMeshRenderer src_smr = ce.GetSkinnedMeshRenderer();
			if(src_smr == null) { continue; }

			Material[] tmp_mats	= src_smr.sharedMaterials;
			int add_mat_idx		= 0;
			if(tmp_mats != null)
			{
				// Offset of this element's first material within the combined list, passed to
				// GetTexture.
				add_mat_idx = materialList.Count;
				for(int k = 0, k_max = tmp_mats.Length; k < k_max;  ++k)
				{
					if(tmp_mats[k] != null)
					{
						// Hair materials are tinted from AvatarMng's hair colour table, only for a
						// hair element, and given the loaded hair texture. They are kept so that
						// texture can be cleared at the end.
						if(hairTex != null && IsHairMaterial(tmp_mats[k]))
						{
							CElementHair hair = ce as CElementHair;
							if(hair != null)
							{
								tmp_mats[k].color = SingletonMonoBehaviour<AvatarMng>.instance.m_hairColors[hair.hairColorIndex];
							}

							tmp_mats[k].mainTexture = hairTex;
							matInstance.Add(tmp_mats[k]);
						}
						else if(skinMaterial != null && IsSkinMaterial(tmp_mats[k]))
						{
							// Skin submeshes get a copy of the base's skin material, with
							// _FresColor copied over when the shader has it.
							tmp_mats[k] = Instantiate(skinMaterial) as Material;
							if(tmp_mats[k].HasProperty("_FresColor"))
							{
								tmp_mats[k].SetColor("_FresColor", skinMaterial.GetColor("_FresColor"));
							}
						}
					}

					// Materials take the element name as a prefix; element upper and material m
					// give upper_m.
					if(ce.name != null && tmp_mats[k] != null) {
						tmp_mats[k].name = ce.name + "_" + tmp_mats[k].name;
					}
				}
				materialList.AddRange(tmp_mats);
			}

			// A texture from the element is renamed to the avatar type plus _face and becomes the
			// main texture of the element's first material.
			Texture texture = ce.GetTexture(add_mat_idx);
			if(texture != null)
			{
				texture.name = m_info.type + "_face";
				tmp_mats[0].mainTexture = texture;
			}

			for(int m = 0, m_max = src_smr.sharedMesh.subMeshCount; m < m_max; ++m)
			{
				CombineInstance ci = new CombineInstance();
				ci.mesh         = src_smr.sharedMesh;
				ci.subMeshIndex = m;
				combineList.Add(ci);
			}
			Destroy(src_smr.gameObject);
		}

		SkinnedMeshRenderer dest_smr = root.GetComponent<SkinnedMeshRenderer>();
		// The previous combined mesh is destroyed before a new one replaces it.
		if(dest_smr.sharedMesh != null)
		{
			SystemUtil.Destroy(dest_smr.sharedMesh, true);
		}
		dest_smr.sharedMesh      = new Mesh();
		dest_smr.sharedMesh.name = "AvatarMesh(Script)";
		dest_smr.sharedMesh.CombineMeshes(combineList.ToArray(), false, false);
		dest_smr.materials		 = materialList.ToArray();

		//	下スカートを見えなくする
		if(m_isHideBottom)
		{
			// Materials whose names contain _hide get the Custom/NoopFixed shader.
			var shader	= Shader.Find("Custom/NoopFixed");
			foreach(var material in dest_smr.materials)
			{
				if(material != null && material.name.Contains("_hide"))
				{
					material.shader	= shader;
				}
			}
		}
		//	外されていたので、追加
		dest_smr.castShadows	= true;
		dest_smr.receiveShadows = true;

		//	body
		m_renderer = dest_smr;

		//	skins下
		//	汎用モデル増設の影響で足が見えちゃうので追加
		if (!IsUpperValid())
		{
			// With no upper equipment, the skin's own upper mesh is shown, or hidden while the
			// character is hidden; the same applies to the lower part below.
			SkinnedMeshRenderer ce = ce_skin_proc.GetUpper();
			ce.enabled = m_charaVisible;
		}

		if (!IsLowerValid())
		{
			SkinnedMeshRenderer ce = ce_skin_proc.GetLower();
			ce.enabled = m_charaVisible;
		}

		//	各パーツへの返還作業
		for (int i = 0; i < root.transform.childCount; i++)
		{
			// Only direct children of root are scanned; a later child with a matching name
			// overwrites the index.
			string name = root.transform.GetChild(i).name;
			//	新アニメ移行にともないタグ入れなおし
			if (name.Contains("n_wep_r"))
			{
				m_rightHandIndex = i;
			}
			else if (name.Contains("n_wep_l"))
			{
				m_leftHandIndex = i;
			}
			else if (name.Contains("b_Head"))
			{
				m_headIndex = i;
			}

		}

		//skin shader
		GraphicsUtil.ReplaceSkinShaders(root);
		//cutoff shader
		GraphicsUtil.ReplaceShaders(root);

		// Runs after shader replacement: the hair materials collected above lose the hair texture
		// again.
		for(int n = 0, n_max = matInstance.Count; n < n_max;   ++n)
		{
			if(matInstance[n] == null) { continue; }
			matInstance[n].mainTexture = null;
		}

		// [collider]
		if(SingletonMonoBehaviour<AvatarMng>.instance.IsMapUnity())
		{
			// An existing collider is reused. Centre and size are scaled by 20, giving centre (0,
			// 1.6, 0) and size (2, 3.2, 2).
			BoxCollider boxCollider = root.GetComponent<BoxCollider>();
			if(boxCollider == null)	{ boxCollider = root.AddComponent<BoxCollider>(); }
			boxCollider.center	= new Vector3(0.0f, 0.08f, 0.0f) * 20.0f;
			boxCollider.size	= new Vector3(0.1f, 0.16f, 0.1f) * 20.0f;
			boxCollider.enabled	= true;
		}
	}

	/// <summary>
	/// Blends four face layers on the GPU. Texture 0 is the Blit source, textures 1 to 3 feed _T1
	/// to _T3, and colours 1, 2 and 0 go to _Color1, _Color2 and _Color3. The result is read back
	/// into a new RGB24 texture the size of texture 0. Fewer than four textures gives null, and
	/// colors needs at least three entries.
	/// </summary>
	public static Texture FaceTextureComposit(Texture2D[] textures, Color32[] colors)
	{
		if(textures == null || textures.Length < 4)
		{
			return null;
		}

		int w = textures[0].width;
		int h = textures[0].height;
		RenderTexture tmp = RenderTextureMng.GetTemporary(w, h, 0, RenderTextureFormat.ARGB32);
		tmp.filterMode = FilterMode.Bilinear;
		tmp.useMipMap  = false;

		Material mat = SingletonMonoBehaviour<AvatarMng>.instance.GetComposerMaterial();
		mat.SetTexture("_T1",    textures[1]);
		mat.SetTexture("_T2",    textures[2]);
		mat.SetTexture("_T3",    textures[3]);
		mat.SetColor("_Color1",  colors[1]) ;
		mat.SetColor("_Color2",  colors[2]) ;
		mat.SetColor("_Color3",  colors[0]) ;
		Graphics.Blit(textures[0], tmp, mat, 0);
		// The shared composer material is cleared so it holds no references to these textures.
		mat.mainTexture = null;
		mat.SetTexture("_T1", null);
		mat.SetTexture("_T2", null);
		mat.SetTexture("_T3", null);

		RenderTexture.active = tmp;
		Texture2D t = new Texture2D(w, h, TextureFormat.RGB24, false);
		t.ReadPixels(new Rect(0.0f, 0.0f, tmp.width, tmp.height), 0, 0);
		// Apply with makeNoLongerReadable true uploads the pixels and frees the CPU copy.
		t.Apply(false, true);

		RenderTextureMng.ReleaseTemporary(tmp);

		return t;
	}

	// command --------------------------
	void Update()
	{
		// Nothing runs until the avatar is ready and has a body, and only party and equipment
		// avatars animate alpha.
		if(!IsReady())
		{
			return;
		}
		if(m_bodyObject == null)
		{
			return;
		}

		switch(m_type)
		{
		case AVATAR_TYPE.DEFAULT:
			break;
		case AVATAR_TYPE.FRIEND:
			break;
		case AVATAR_TYPE.PARTY:
		case AVATAR_TYPE.EQUIPMENT:
			switch(m_alphaMode)
			{
			case ALPHA_MODE.NONE:
				GraphicsUtil.SetObjectAlpha(gameObject, 1.0f);
				break;
			case ALPHA_MODE.FIXED:
				break;
			case ALPHA_MODE.FADE_IN:
				// For example, speed 2 at 60 frames per second adds about 0.033 per frame and
				// reaches 1 after about 30 frames.
				m_alpha += m_alphaSpeed * Time.deltaTime;
				if(m_alpha >= 1.0f)
				{
					m_alpha     = 1.0f;
					m_alphaMode = ALPHA_MODE.NONE;
				}
				GraphicsUtil.SetObjectAlpha(gameObject, m_alpha);
				break;
			case ALPHA_MODE.FADE_OUT:
				m_alpha -= m_alphaSpeed * Time.deltaTime;
				if(m_alpha <= 0.0f)
				{
					m_alpha     = 0.0f;
					m_alphaMode = ALPHA_MODE.NONE;
				}
				
				GraphicsUtil.SetObjectAlpha(gameObject, m_alpha);
				break;
			}
			break;
		}
	}

	/// <summary>
	/// An animated weapon is driven from the avatar root, so then only shield and accessories go
	/// onto bones. Both accessories go on the head bone.
	/// </summary>
	public void AttachItems()
	{
		if (m_hasWeaponMotion == false)
		{
			Attach(m_rightHandIndex, m_rightObject);
		}
		Attach(m_leftHandIndex, m_leftObject);
		Attach(m_headIndex, m_accessoryObject[0]);
		Attach(m_headIndex, m_accessoryObject[1]);
	}
	public void DetachItems()
	{
		Detach(m_rightObject);
		Detach(m_leftObject);
		Detach(m_accessoryObject[0]);
		Detach(m_accessoryObject[1]);
	}

	/// <summary>
	/// Assigning transform.parent keeps the world pose, so local position and scale are saved first
	/// and restored under the bone. Rotation is always set to 90 degrees about X. A negative index
	/// means the bone was not found.
	/// </summary>
	private void Attach(int attach_to, GameObject attach_item)
	{
		//	表示が出来ないので、対象がなければ止める
		if (attach_to < 0) { return; }
		if (attach_item == null) { return; }
		if (m_renderer == null) { return; }

		Vector3 localPos = attach_item.transform.localPosition;
		Quaternion localRot = Quaternion.Euler(90.0f, 0.0f, 0.0f);
		Vector3 localScl = attach_item.transform.localScale;

		//	対象時につける位置を変える
		attach_item.transform.parent = m_renderer.transform.GetChild(attach_to);

		attach_item.transform.localPosition = localPos;
		attach_item.transform.localRotation = localRot;
		attach_item.transform.localScale = localScl;

	}

	/// <summary>
	/// Mirrors Attach: after unparenting, the saved local position and scale become the world ones,
	/// and rotation is again set to 90 about X.
	/// </summary>
	private void Detach(GameObject attach_item)
	{
		if (attach_item == null) { return; }

		Vector3 localPos = attach_item.transform.localPosition;
		Quaternion localRot = Quaternion.Euler(90.0f, 0.0f, 0.0f);
		Vector3 localScl = attach_item.transform.localScale;

		attach_item.transform.parent = null;

		attach_item.transform.localPosition = localPos;
		attach_item.transform.localRotation = localRot;
		attach_item.transform.localScale = localScl;

	}


	/* ----------------------------
	 * 他
	 * ----------------------------*/
	public static string GetTransporterBundleName(string type)
	{
		// The type string is used as the bundle name unchanged.
		return type;
	}

	/// <summary>
	/// Finds the first material textures named with _head, _upper and _lower and copies each once
	/// through EquipmentTextureCopy. Every matching non-skin material then points at the copy with
	/// tiling 2 by 2. Finally the mesh is optimised and uploaded with readability off, so scripts
	/// can no longer read its vertex data.
	/// </summary>
	public void Optimize()
	{
		Texture h = null;
		Texture u = null;
		Texture l = null;
		foreach(var material in m_renderer.sharedMaterials)
		{
			if(material.mainTexture == null) { continue; }
			if(material.mainTexture.name.Contains("_head"))
			{
				if(h == null)
				{
					h = material.mainTexture;
				}
				else
				{
					continue;
				}
			}
			else if(material.mainTexture.name.Contains("_upper"))
			{
				if(u == null)
				{
					u = material.mainTexture;
				}
				else
				{
					continue;
				}
			}
			else if(material.mainTexture.name.Contains("_lower"))
			{
				if(l == null)
				{
					l = material.mainTexture;
				}
				else
				{
					continue;
				}
			}
			else { continue; }
		}

		Texture2D h1 = null;
		if(h != null)	{ h1 = EquipmentTextureCopy(h as Texture2D); }
		Texture2D u1 = null;
		if(u != null)	{ u1 = EquipmentTextureCopy(u as Texture2D); }
		Texture2D l1 = null;
		if(l != null)	{ l1 = EquipmentTextureCopy(l as Texture2D); }

		foreach(var material in m_renderer.sharedMaterials)
		{
			if(material.mainTexture == null)	{ continue; }
			if(material.mainTexture.name.Contains("skin"))	{ continue; }
			if(h != null && material.mainTexture.name.Contains("_head"))
			{
				material.mainTextureScale	= new Vector2(2.0f, 2.0f);
				material.mainTexture		= h1;
			}
			if(u != null && material.mainTexture.name.Contains("_upper"))
			{
				material.mainTextureScale	= new Vector2(2.0f, 2.0f);
				material.mainTexture		= u1;
			}
			if(l != null && material.mainTexture.name.Contains("_lower"))
			{
				material.mainTextureScale	= new Vector2(2.0f, 2.0f);
				material.mainTexture		= l1;
			}
		}

		m_renderer.sharedMesh.Optimize();
		m_renderer.sharedMesh.UploadMeshData(true);
	}

	/// <summary>
	/// FIXED stops Update from changing alpha, and Create reapplies the value after a rebuild.
	/// </summary>
	public void SetFixedAlpha(float alpha)
	{
		m_alphaMode = ALPHA_MODE.FIXED;
		m_alpha = alpha;
		GraphicsUtil.SetObjectAlpha(gameObject, m_alpha);
	}

	public void StartFadeIn()
	{
		StartFadeIn(FadeInSeconds);
	}

	/// <summary>
	/// A fade-in already running is not restarted; otherwise alpha starts again from 0.
	/// </summary>
	public void StartFadeIn(float speed)
	{
		if(m_alphaMode == ALPHA_MODE.FADE_IN) { return; }
		m_alphaMode  = ALPHA_MODE.FADE_IN;
		m_alphaSpeed = speed;
		m_alpha      = 0.0f;
		GraphicsUtil.SetObjectAlpha(gameObject, m_alpha);
	}

	/// <summary>
	/// Alpha starts again from 1; Update writes it to the object from the next frame.
	/// </summary>
	public void StartFadeOut(float speed)
	{
		if(m_alphaMode == ALPHA_MODE.FADE_OUT) { return; }
		m_alphaMode  = ALPHA_MODE.FADE_OUT;
		m_alphaSpeed = speed;
		m_alpha      = 1.0f;
	}

	/*
	 * GS場面へのディスプレイ
	 */
	public bool SetDispMode(DispMode mode)
	{
		// Returns false without changes for the current mode or before the avatar is ready, and
		// true once the mode is applied. The GameObject is deactivated only for Hidden.
		if(m_dispMode == mode)
		{
			return false;
		}

		if(!IsReady())
		{
			return false;
		}

		SetAnimatorActive(true);

		gameObject.SetActive(mode != DispMode.Hidden);

		ResetAnimation();
        if(!enabled)
		{
			enabled = true;
		}

		if (SingletonMonoBehaviour<AvatarMng>.instance.IsAvatarDebug)
		{
			if (m_rightObject != null) { m_rightObject.SetActive(!CheckAttribute((int)ATTRIBUTE.DEAD)); }
			if (m_leftObject != null) { m_leftObject.SetActive(!CheckAttribute((int)ATTRIBUTE.DEAD)); }
		}
		else
		{
			// Weapon and shield show in every mode but Field and never while dead; with the avatar
			// debug switch they also show in Field.
			if (m_rightObject != null) { m_rightObject.SetActive(mode != DispMode.Field && !CheckAttribute((int)ATTRIBUTE.DEAD)); }
			if (m_leftObject != null)  { m_leftObject.SetActive(mode != DispMode.Field && !CheckAttribute((int)ATTRIBUTE.DEAD)); }
		}

		// Stored before the per-mode setup; Create resets it to None unless it is Equipment.
		m_dispMode = mode;

		switch(mode)
		{
			case DispMode.Field:
				SetMotionController();
				GraphicsUtil.ResetTransform(GetTransform());
				SetType(AVATAR_TYPE.DEFAULT);
				SetFixedAlpha(1.0f);
				SetLayer("object");
				SetParent(m_fieldParent);
				// Field modes use a Z offset of 6, most UI modes DEFAULT_ZOFFSET, and the home and
				// multi sub windows 0.
				SetZOffset(6.0f);
				dispScale script = GetComponentInParent<dispScale>();
				if (script != null)
				{
					script.Reset();
				}
				break;
			case DispMode.FieldEvent:
				GraphicsUtil.ResetTransform(GetTransform());

				SetEquipMotionController();

				SetType(AVATAR_TYPE.DEFAULT);
				SetFixedAlpha(1.0f);
				SetLayer("object");
				SetParent(m_fieldParent);
				SetZOffset(6.0f);
				if (m_rightObject != null) { m_rightObject.SetActive(false); }
				if(m_leftObject != null) { m_leftObject.SetActive(false); }
				break;
			case DispMode.Equipment:
				// GetOffTransporter switches to walking and hides the mount renderers before the
				// equip controller is set.
				GetOffTransporter();
				GraphicsUtil.ResetTransform(GetTransform());
				SetEquipMotionController();
				AnimationTrigger("Equip");
				SetType(AVATAR_TYPE.EQUIPMENT);
				SetLayer("ui_3d");
				SetParent(SingletonMonoBehaviour<AvatarMng>.instance.root);
				SetZOffset(DEFAULT_ZOFFSET);
				break;
			case DispMode.CharaMake:
				GraphicsUtil.ResetTransform(GetTransform());
				SetEquipMotionController();
				SetType(AVATAR_TYPE.EQUIPMENT);
				AnimationTrigger("Charamake");
				SetLayer("ui_3d");
				SetParent(SingletonMonoBehaviour<AvatarMng>.instance.root);
				SetZOffset(DEFAULT_ZOFFSET);
				break;
			case DispMode.Party:
				GetOffTransporter();
				GraphicsUtil.ResetTransform(GetTransform());
				SetEquipMotionController();
				AnimationTrigger("Equip");
				SetType(AVATAR_TYPE.PARTY);
				SetFixedAlpha(1.0f);
				SetLayer("ui_3d");
				SetParent(SingletonMonoBehaviour<AvatarMng>.instance.root);
				SetZOffset(DEFAULT_ZOFFSET);
				break;
			case DispMode.Friend:
				GraphicsUtil.ResetTransform(GetTransform());
				SetMotionController();
				AnimationTrigger("StartIdle");
				AnimationFloat("Speed", 0.0f);
				SetType(AVATAR_TYPE.FRIEND);
				SetFixedAlpha(1.0f);
				SetLayer("ui_3d");
				SetParent(SingletonMonoBehaviour<AvatarMng>.instance.root);
				SetZOffset(DEFAULT_ZOFFSET);
				break;
			case DispMode.SubWindow_Home:
			case DispMode.SubWindow_Multi:
				GetOffTransporter();
				SetEquipMotionController();
				SetType(AVATAR_TYPE.PARTY);
				SetFixedAlpha(1.0f);
				SetLayer("sub1_scene");
				SetParent(m_subParent);
				SetZOffset(0);
				break;
			case DispMode.SubWindow:
				SetMotionController();
				SetFixedAlpha(1.0f);
				SetLayer("sub1_scene");
				SetParent(m_subParent);
				SetZOffset(DEFAULT_ZOFFSET);
				break;
			case DispMode.Capture:
				SetEquipMotionController();
				SetFixedAlpha(1.0f);
				SetLayer("capture");
				SetParent(SingletonMonoBehaviour<AvatarMng>.instance.root);
				SetZOffset(DEFAULT_ZOFFSET);
				break;
			case DispMode.Hidden:
				SetLayer("hidden");
				SetParent(SingletonMonoBehaviour<AvatarMng>.instance.root);
				break;
			default:
				break;
		}
		return true;
	}
	/// <summary>
	/// Accessories and the mount are not included here.
	/// </summary>
	public void SetZOffset(float offset)
	{
		GraphicsUtil.SetZOffset(gameObject, offset);
		GraphicsUtil.SetZOffset(m_rightObject, offset);
		GraphicsUtil.SetZOffset(m_leftObject, offset);
	}
	/// <summary>
	/// An exception stops the remaining layer changes and is discarded, so callers never see it.
	/// </summary>
	void SetLayer(int layer)
	{
		try
		{
			GraphicsUtil.SetLayerRecursive(gameObject, layer);
			if(m_bodyObject)
			{
				GraphicsUtil.SetLayerRecursive(m_bodyObject, layer);
			}
			// Loadが終わっていない
			if (m_rightObject)
			{
				GraphicsUtil.SetLayerRecursive(m_rightObject, layer);
			}
			// Loadが終わっていない
			if (m_leftObject)
			{
				GraphicsUtil.SetLayerRecursive(m_leftObject, layer);
			}
			if(m_transporterObject)
			{
				GraphicsUtil.SetLayerRecursive(m_transporterObject, layer);
			}
		}
		catch
		{
		}
	}

	/// <summary>
	/// An unknown name gives NameToLayer's -1, which reaches the int overload unchanged.
	/// </summary>
	public void SetLayer(string layer)
	{
		SetLayer(LayerMask.NameToLayer(layer));
	}

	/// <summary>
	/// Clamped to the range 0 through MAX.
	/// </summary>
	public void SetMotionID(TRANSPORTER_ID motion_id)
	{
		m_motion_id = Mathf.Clamp((int)motion_id, 0, (int)TRANSPORTER_ID.MAX);
	}
	public Animator GetAnimator()
	{
		if(m_bodyObject == null) { return null; }

		return m_bodyObject.GetComponent<Animator>();
	}

	/// <summary>
	/// Walking uses the weapon motion set, any other id the mount motion set.
	/// </summary>
	public void SetMotionController()
	{
		if (m_motion_id == (int)TRANSPORTER_ID.WALK)
		{
			SetWeaponMotionController();
		}
		else
		{
			SetTransporterMotionController();
		}
	}

	/// <summary>
	/// The body gets ce_motion's controller. A weapon with its own motion is parented to the body
	/// object, reset and given ce_weapon's controller. isWeaponMotion is then set, so a pending
	/// DoLateEquipWeaponAttach stops.
	/// </summary>
	public void SetWeaponMotionController()
	{
		Animator anim = GetAnimator();
		if(anim != null)
		{
			anim.runtimeAnimatorController = ce_motion.GetMotion();
		}
		if(m_rightObject && m_hasWeaponMotion && m_bodyObject)
		{
			Transform t = m_rightObject.transform;
			t.parent    = m_bodyObject.transform;
			GraphicsUtil.ResetTransform(t);

			Animator anim2 = m_rightObject.GetComponent<Animator>();

			if (anim2)
			{
				anim2.runtimeAnimatorController = ce_weapon.GetWeaponController();
			}

			isWeaponMotion = true;
		}
	}

	/// <summary>
	/// The body gets the equip controller. An animated weapon is moved back to the hand bone by
	/// DoLateEquipWeaponAttach, which runs on CoroutineMng, so StopAllCoroutines on LoadObj does
	/// not stop it.
	/// </summary>
	public void SetEquipMotionController()
	{
		Animator anim = GetAnimator();
		if(anim != null)
		{
			anim.runtimeAnimatorController = ce_equip_motion.GetMotion();
		}

		//	武器モーション含みのトランスポートキーだけ処理する
		if (m_rightObject && m_hasWeaponMotion)
		{
			isWeaponMotion = false;

			CoroutineMng.Start(DoLateEquipWeaponAttach());
		}

	}

	/// <summary>
	/// Waits for the end of the frame and removes the weapon's controller so its animation no
	/// longer moves it, then waits again. The weapon's direct children are reset to zero position,
	/// -90 degrees about X and unit scale before it is reattached. A bow is finally turned to (90,
	/// -20, 0).
	/// </summary>
	IEnumerator DoLateEquipWeaponAttach()
	{
		yield return new WaitForEndOfFrame();

		if (m_rightObject && m_hasWeaponMotion)
		{
			//	先にbow判定を出しておく
			bool isBow = AvatarUtil.GetWeaponCategoryFromPath(m_info.weapon.type) == eEQUIPMENT_CATEGORY.BOW;

			var anim = m_rightObject.GetComponent<Animator>();
			anim.runtimeAnimatorController = null;

			yield return new WaitForEndOfFrame();

			//	非同期コンテンツの中で、ごくまれにループを抜けれなくなっているため、10回iterateしても反応がなければ止めてみる
			int retry = 10;
			while (m_rightObject == null && retry > 0)
			{
				retry--;
				yield return 0;
			}

			//	連打ですぐ切り替えた時に、クリスタルの向きが狂うので
			if (isWeaponMotion == true)
			{
				yield break;
			}

			//	アタッチ時に0が望ましい位置を保てていない時があるため、アタッチのたび0として強制する
			if (m_rightObject == null)
			{
				yield break;
			}
			Transform trans = m_rightObject.transform;
			Quaternion init_rot = Quaternion.Euler(-90.0f, 0.0f, 0.0f);
			for (int i = 0; i < trans.childCount; i++)
			{
				Transform bone = trans.GetChild(i);
				bone.localPosition = Vector3.zero;
				bone.localRotation = init_rot;
				bone.localScale = Vector3.one;
			}

			//	アタッチし直す
			Attach(m_rightHandIndex, m_rightObject);

			//　上記処理がなぜかobject cloneを表示させるので、保険をかける
			m_rightObject.SetActive(false);
			m_rightObject.SetActive(true);

			//	弓だった場合は向きを補正する
			if (isBow == true)
			{
				trans.localRotation = Quaternion.Euler(90.0f, -20.0f, 0.0f);
			}
		}
	}

	/// <summary>
	/// Applies only to an animated bow held in the right hand.
	/// </summary>
	public void RightHandEquipBowRotation(float x, float y, float z)
	{
		if (m_rightObject == null)
		{
			return;
		}

		if (!HasWeaponMotion())
		{
			return;
		}

		if(AvatarUtil.GetWeaponCategoryFromPath(m_info.weapon.type) != eEQUIPMENT_CATEGORY.BOW)
		{
			return;
		}

		m_rightObject.transform.localRotation = Quaternion.Euler(x, y, z);
	}

	/// <summary>
	/// The body gets ce_tpo_motion's controller, and the animations of all parts restart.
	/// </summary>
	public void SetTransporterMotionController()
	{
		Animator anim = GetAnimator();
		if(anim != null)
		{
			anim.runtimeAnimatorController = ce_tpo_motion.GetMotion();
		}
		ResetAnimation();
	}

	private void SetAlwaysAnimation()
	{
		GraphicsUtil.SetAlwaysAnimation(m_bodyObject);
		GraphicsUtil.SetAlwaysAnimation(m_rightObject);
		GraphicsUtil.SetAlwaysAnimation(m_leftObject);
		GraphicsUtil.SetAlwaysAnimation(m_transporterObject);
	}

	private void ResetAnimation()
	{
		GraphicsUtil.ResetAnimation(m_bodyObject);
		GraphicsUtil.ResetAnimation(m_rightObject);
		GraphicsUtil.ResetAnimation(m_leftObject);
		GraphicsUtil.ResetAnimation(m_transporterObject);
	}

	/// <summary>
	/// Affects the Animators on this object and its children; SetDispMode enables them.
	/// </summary>
	private void SetAnimatorActive(bool flag)
	{
		Animator[] anims = gameObject.GetComponentsInChildren<Animator>();
		if(anims != null)
		{
			foreach(Animator anim in anims)
			{
				anim.enabled = flag;
			}
		}
	}

	/// <summary>
	/// Sets the parameter on every active Animator under this object that has a controller. The
	/// result is true even when none has one, since GetComponentsInChildren returns an empty array
	/// rather than null.
	/// </summary>
	public bool AnimationInteger(string name, int value)
	{
		Animator[] anims = gameObject.GetComponentsInChildren<Animator>();
		if(anims != null)
		{
			foreach(Animator anim in anims)
			{
				if(anim.runtimeAnimatorController != null)
				{
					anim.SetInteger(name, value);
				}
			}
			return true;
		}
		return false;
	}

	/// <summary>
	/// Same pattern as AnimationInteger, as are the bool and trigger setters below.
	/// </summary>
	public bool AnimationFloat(string name, float value)
	{
		Animator[] anims = gameObject.GetComponentsInChildren<Animator>();
		if(anims != null)
		{
			foreach(Animator anim in anims)
			{
				if(anim.runtimeAnimatorController != null)
				{
					anim.SetFloat(name, value);
				}
			}
			return true;
		}
		return false;
	}

	public bool AnimationBool(string name, bool enable)
	{
		Animator[] anims = gameObject.GetComponentsInChildren<Animator>();
		if(anims != null)
		{
			foreach(Animator anim in anims)
			{
				if(anim.runtimeAnimatorController != null)
				{
					anim.SetBool(name, enable);
				}
			}
			return true;
		}
		return false;
	}

	public bool AnimationTrigger(string name)
	{
		Animator[] anims = gameObject.GetComponentsInChildren<Animator>();

		if (anims != null)
		{
			foreach (Animator anim in anims)
			{
				if (anim.runtimeAnimatorController != null)
				{
					anim.SetTrigger(name);
				}
			}
			return true;
		}
		return false;
	}

	//	animation関連をanimatorに置き換えてから一部実装できなかったコードを代替する
	public bool PlayAnimation(string stateName)
	{
		// Unlike the parameter setters, this returns true only when at least one Animator with a
		// controller played the state.
		bool result = false;
		Animator[] anims = gameObject.GetComponentsInChildren<Animator>();
		if (anims != null)
		{
			foreach (Animator anim in anims)
			{
				if (anim.runtimeAnimatorController != null)
				{
					anim.Play(stateName);
					result = true;
				}
			}
		}
		return result;
	}


	public bool PlayAnimation(string stateName, int layer, float normalizedTime)
	{
		// Same as the one-argument form, with the layer and normalised start time passed to
		// Animator.Play.
		bool result = false;
		Animator[] anims = gameObject.GetComponentsInChildren<Animator>();
		if (anims != null)
		{
			foreach (Animator anim in anims)
			{
				if (anim.runtimeAnimatorController != null)
				{
					anim.Play(stateName, layer, normalizedTime);
					result = true;
				}
			}
		}
		return result;
	}
	
	/// <summary>
	/// Uniform scale; OnBattleEnd sets it back to 1.
	/// </summary>
	public void SetShieldScale(float scale)
	{
		if (m_leftObject != null)
		{
			m_leftObject.transform.localScale = new Vector3(scale, scale, scale);
		}
	}

	/// <summary>
	/// Ignored while dead. Animator.Update(0) applies the current pose at once after activation.
	/// </summary>
	public void SetWeaponVisible(bool flag)
	{
		if (CheckAttribute((int)ATTRIBUTE.DEAD))
		{
			return;
		}
		if(m_rightObject != null && m_rightObject.activeSelf != flag)
		{
			m_rightObject.SetActive(flag);
			Animator anim = m_rightObject.GetComponent<Animator>();
			if (anim != null)
			{
				anim.Update(0.0f);
			}
		}
	}

	/// <summary>
	/// Clears the cached prefab at both scene start and scene end.
	/// </summary>
	public class ResetableUtil : Resetable
	{
		public override void OnStartScene_Impl()
		{
			AvatarModel.prefab = null;
		}

		public override void OnEndScene_Impl()
		{
			AvatarModel.prefab = null;
		}

	}
}
