/*
 * Turns a reward id and count into an icon. Setup classifies the id as a skill, equipment or plain
 * item and stores a Property of sprite indices and counts. SetupSprites then hands that Property
 * to the item, stamp or skill view chosen by DispMode. Load must run first, because the panel can
 * only be instantiated from the loaded prefab; the panel and its three views are then built once
 * and reused. The views turn indices into names through TryGetIconSpriteName, which answers only
 * after the SpriteNames load has started.
 */
using UnityEngine;
using Earth;
using Earth.Primitive;
using Earth.LoginUI.View;

public class euiLoginIconItem : euiLayout
{
	/// <summary>
	/// Each value is a position in SpriteNames, so the constants and the array order must change
	/// together. Positions 0–3 are backgrounds, 4–8 are rank text from D up to S, and 9–13 are
	/// category buttons.
	/// </summary>
	private const int BgWeapon		= 0;
	private const int BgProtector	= 1;
	private const int BgItem 		= 2;
	private const int BgSkill		= 3;

	private const int SkillRankD	= 4;
	private const int SkillRankC	= 5;
	private const int SkillRankB	= 6;
	private const int SkillRankA	= 7;
	private const int SkillRankS	= 8;

	private const int SkillCategoryAttack		= 9;
	private const int SkillCategorySupport		= 10;
	private const int SkillCategoryAttackMagic	= 11;
	private const int SkillCategorySupportMagic	= 12;
	private const int SkillCategoryProtector	= 13;

	public enum DispMode
	{
		// 非表示.
		None,
		// スタンプUI.
		Stamp,
		// 通常UI.
		Item,
	}
	
	/// <summary>
	/// A small typed record: a type tag plus a list of string-keyed int values such as bg, rank,
	/// category, count and buildup. The list is a reference, so copies of the struct share the same
	/// values and updates made through any copy.
	/// </summary>
	public struct Property
	{
		private const int TypeSkill		= 1;
		private const int TypeEquip		= 2;
		private const int TypeItem		= 3;
		private const int TypeCurrency	= 4;

		public string nameId;
		public string id;
		/// <summary>
		/// This is 0 only in the default-constructed Identity value, which IsValid rejects.
		/// </summary>
		private int type;
		// "key" <-> value
		private System.Collections.Generic.List<entityIdVal> dataList;

		private Property(int type)
		{
			this.nameId = null;
			this.id = null;
			this.type = type;
			this.dataList = new System.Collections.Generic.List<entityIdVal>();
		}
		
		public bool IsValid()
		{
			return type > 0;
		}

		public bool IsSkill()
		{
			return type == TypeSkill;
		}

		public bool IsEquip()
		{
			return type == TypeEquip;
		}

		public bool IsItem()
		{
			return type == TypeItem;
		}

		public bool IsCurrency()
		{
			return type == TypeCurrency;
		}

		/// <summary>
		/// Uses the reserved key _0, which is the same slot the parameterless Get reads.
		/// </summary>
		public void Set(int val)
		{
			// On Identity the list is null, so both Set overloads silently drop the value.
			if (dataList == null)
			{
				return;
			}

			entityIdVal ent;
			if (exists("_0", out ent))
			{
				// Updating the found entry in place works because exists returns the list's own
				// element, which is a reference.
				ent.val = val;
			}
			else
			{
				dataList.Add(new entityIdVal("_0", val));
			}
		}

		public void Set(string id, int val)
		{
			if (dataList == null)
			{
				return;
			}

			entityIdVal ent;
			if (exists(id, out ent))
			{
				ent.val = val;
			}
			else
			{
				dataList.Add(new entityIdVal(id, val));
			}
		}

		public int Get()
		{
			entityIdVal ent;
			if (!exists("_0", out ent))
			{
				return 0;
			}
			else
			{
				return ent.val;
			}
		}

		/// <summary>
		/// Absent keys, and any key on Identity, read as 0.
		/// </summary>
		public int Get(string key)
		{
			entityIdVal ent;
			if (!exists(key, out ent))
			{
				return 0;
			}
			else
			{
				return ent.val;
			}
		}

		private bool exists(string key, out entityIdVal ent)
		{
			ent = null;
			if (dataList == null)
			{
				return false;
			}

			if (dataList.Count == 0)
			{
				return false;
			}

			foreach (entityIdVal e in dataList)
			{
				if (e.id == key)
				{
					ent = e;
					return true;
				}
			}
			return false;
		}
		
		public static Property Identity
		{
			get
			{
				return new Property();
			}
		}

		public static Property Skill
		{
			get
			{
				return new Property(TypeSkill);
			}
		}

		public static Property Equip
		{
			get
			{
				return new Property(TypeEquip);
			}
		}

		public static Property Item
		{
			get
			{
				return new Property(TypeItem);
			}
		}

		public static Property Currency
		{
			get
			{
				return new Property(TypeCurrency);
			}
		}
	}

	// 此処に定義しているプロパティ値を使用してテクスチャの切り替えを行う.
	static readonly string[] SpriteNames = new string[]
	{	// BgWeapon
		"itemframe_bg_weapon_none",
		// BgProtector
		"itemframe_bg_armor_none",
		// BgItem
		"itemframe_bg_item_none",
		// BgSkill
		"itemframe_bg_Skill_none",

		// SkillRankD
		"yk_skill_rank_text_0",
		// SkillRankC
		"yk_skill_rank_text_1",
		// SkillRankB
		"yk_skill_rank_text_2",
		// SkillRankA
		"yk_skill_rank_text_3",
		// SkillRankS
		"yk_skill_rank_text_4",

		// SkillCategoryAttack
		"button_skill01",
		// SkillCategorySupport
		"button_skill02",
		// SkillCategoryAttackMagic
		"button_skill03",
		// SkillCategorySupportMagic
		"button_skill04",
		// SkillCategoryProtector
		"button_skill05",
	};

	#region uiLoad.
	/// <summary>
	/// Prefab handle from LoadObject. It stays null until Load runs, and instantiateUI fails while
	/// it is null.
	/// </summary>
	private nguiObject loginItemPanelUI;
	#endregion

	#region uiRootTrans.
	private Transform uiRootTrans;
	#endregion
	
	#region UIView
	private Earth.LoginUI.View.ItemIconView itemIconView;
	private Earth.LoginUI.View.StampIconView stampIconView;
	private Earth.LoginUI.View.SkillIconView skillIconView;
	#endregion

	private Property property;
	private DispMode dispMode;

	/// <summary>
	/// Set when the sprite loads are queued and cleared on unload. Until it is set, name lookups
	/// and SetIconSprite do nothing.
	/// </summary>
	private bool isLoadStartIconSprite = false;

	public void Load()
	{
		if (loginItemPanelUI == null)
		{
			loginItemPanelUI = LoadObject( "Login_Item_Panel" );
		}
		LoadIconSprites();

		// Starting hidden means the first SetVisible(true) counts as a change and plays the open
		// animation.
		m_visible = false;
	}

	public void Setup(string itemId, int count, DispMode dispMode)
	{
		this.dispMode = dispMode;
		// Without a loaded panel, the mode becomes None and the earlier property stays in place.
		if (!instantiateUI())
		{
			this.dispMode = DispMode.None;
			return;
		}
		this.property = Property.Identity;

		// Order matters: skill is tried first, then equipment. setupItem accepts anything, so an
		// id matching neither is shown as an item or currency.
		if (setupSkill(itemId, count))
		{
			SetupSprites( ref property );
		}
		else if (setupEquip(itemId, count))
		{
			SetupSprites( ref property );
		}
		else if (setupItem(itemId, count))
		{
			SetupSprites( ref property );
		}
	}

	private bool instantiateUI()
	{
		if (loginItemPanelUI == null)
		{
			return false;
		}

		// An existing instance means the views were already built, so later calls reuse them.
		if (loginItemPanelUI.gameObject != null)
		{
			return true;
		}

		GameObject root = loginItemPanelUI.Instantiate(m_transform);
		uiRootTrans = root.transform;

		euiButton.SetTouchEventEnable(uiRootTrans, false, true);

		itemIconView = new Earth.LoginUI.View.ItemIconView(this, uiRootTrans);
		stampIconView = new Earth.LoginUI.View.StampIconView(this, uiRootTrans);
		skillIconView = new Earth.LoginUI.View.SkillIconView(this, uiRootTrans);

		uiUtil.InitAnim(uiRootTrans, null, new string[]{ "open", "close", "idle_out"});
		uiUtil.RegisterAnimCallBack(uiRootTrans, new EarthUIAnimator.CallBackAnimEvent(OnAnimationEndCallback));
		
		uiUtil.SetActive(uiRootTrans, false);

		m_visible = false;
		return true;
	}

	private void OnAnimationEndCallback(GameObject sender, string tag)
	{
		// Only the end of close is handled. After it, the root plays idle_out and is deactivated.
		if ( tag == "close" )
		{
			uiUtil.PlayAnim (uiRootTrans, "idle_out");
			uiUtil.SetActive (uiRootTrans, false);
		}
	}

	private bool setupSkill(string id, int count)
	{
		// Skills that are listed as items are left for the equipment and item paths.
		if (dbTriggerSkill.isItemSkill(id))
		{
			return false;
		}

		entityTriggerSkill ent = dbTriggerSkill.instance.Get(id);
		if (ent == null)
		{
			return false;
		}

		// An entry whose id is NoneID is rejected just like a missing one.
		if (ent.id == dbTriggerSkill.NoneID)
		{
			return false;
		}

		property = Property.Skill;
		property.id = id;
		property.Set("bg", BgSkill);
		property.Set("rank", entityToSkillRank(ent));
		property.Set("category", entityToSkillCategory(ent));
		property.Set("count", count);

		return true;
	}

	private int entityToSkillRank(entityTriggerSkill ent)
	{
		if (ent == null)
		{
			return SkillRankD;
		}
		// skillRank is an offset from rank D: 0 gives 4 (yk_skill_rank_text_0), and 2 gives 6
		// (yk_skill_rank_text_2).
		return SkillRankD + ent.skillRank;
	}

	private int entityToSkillCategory(entityTriggerSkill ent)
	{
		if (ent == null)
		{
			return SkillCategoryAttack;
		}

		switch (ent.skillCategory)
		{
		case eSKILL_CATEGORY.SKILL_CATEGORY_ATTACK:
			return SkillCategoryAttack;

		case eSKILL_CATEGORY.SKILL_CATEGORY_RECOVER:
			return SkillCategorySupport;

		case eSKILL_CATEGORY.SKILL_CATEGORY_MAGIC:
			return SkillCategoryAttackMagic;

		case eSKILL_CATEGORY.SKILL_CATEGORY_MAGIC_RECOVER:
			return SkillCategorySupportMagic;

		case eSKILL_CATEGORY.SKILL_CATEGORY_PROTECTOR:
			return SkillCategoryProtector;
		}
		// Categories that are not in the switch fall back to the attack button.
		return SkillCategoryAttack;
	}

	private bool setupEquip(string id, int count)
	{
		// Both tables are checked. If an id is found in both, the protector values, written
		// second, replace the weapon ones.
		entityEquipmentWeapon entW = dbEquipmentWeapon.instance.Get(id);
		if (entW != null)
		{
			property = Property.Equip;
			property.nameId = Item.GetNameMsgId(id);
			property.id = entW.itemId;
			property.Set("bg", BgWeapon);
			property.Set("buildup", entW.initialBuildup);
		}

		entityEquipmentProtectors entP = dbEquipmentProtectors.instance.Get(id, dbEquipmentProtectors.instance.GetPart(id));
		if (entP != null)
		{
			property = Property.Equip;
			property.nameId = Item.GetNameMsgId(id);
			property.id = entP.itemId;
			property.Set("bg", BgProtector);
			property.Set("buildup", entP.initialBuildup);
		}
		// If neither table had the id, the property is still Identity. This Set is then dropped
		// and IsValid returns false.
		property.Set("count", count);

		return property.IsValid();
	}

	private bool setupItem(string id, int count)
	{
		// Only ITMG0001 and ITMG0002 are currencies; their counts go into the name label instead
		// of a badge.
		property = isCurrencyItem(id) ? Property.Currency : Property.Item;
		property.id = id;
		property.Set("bg", BgItem);
		property.Set("count", count);
		return true;
	}

	private bool isCurrencyItem(string id)
	{
		return id == "ITMG0001" || id == "ITMG0002";
	}
	
	public override void Unload()
	{
		if (itemIconView != null)
		{
			itemIconView.Dispose();
			itemIconView = null;
		}

		if (skillIconView != null)
		{
			skillIconView.Dispose();
			skillIconView = null;
		}

		if (stampIconView != null)
		{
			stampIconView.Dispose();
			stampIconView = null;
		}

		// The views are disposed first, then the panel, then the shared sprites, and finally the
		// base layout.
		UnloadObject( ref loginItemPanelUI );

		UnloadIconSprites();

		base.Unload();
	}

	public override bool isLoaded
	{
		get {
			// With no panel handle, only the sprites are checked, and they report not loaded until
			// Load has run.
			if (loginItemPanelUI != null && !loginItemPanelUI.isLoaded)
			{
				return false;
			}
			
			if (!IsLoadedIconSprites())
			{
				return false;
			}

			return true;
		}
	}

	public override bool isError
	{
		get {
			if (loginItemPanelUI != null && loginItemPanelUI.isError)
			{
				return true;
			}
			return false;
		}
	}

	public override void ChangeLoadPriority(int pri)
	{
		if (loginItemPanelUI != null)
		{
			loginItemPanelUI.ChangeLoadPriority( pri );
		}
	}

	protected override void SetVisible( bool visible )
	{
		if( m_visible == visible ) return;
		m_visible = visible;

		if( visible ) {
			uiUtil.PlayAnim( uiRootTrans, "open" );
		}
		else {
			uiUtil.PlayAnim( uiRootTrans, "close" );
		}
	}

	public bool TryGetIconSpriteName(int id, out string name)
	{
		name = null;
		if (!isLoadStartIconSprite)
		{
			return false;
		}
		
		// Array.GetValue throws for an index outside the array, and a null or empty entry returns
		// false.
		name = SpriteNames.GetValue(id) as string;
		return !string.IsNullOrEmpty(name);
	}

	private void SetupSprites( ref Property property )
	{
		// Stamp mode shows the stamp icon, with the item view supplying the name and count text;
		// the skill view stays off.
		if (this.dispMode == DispMode.Stamp)
		{
			itemIconView.active = true;
			skillIconView.active = false;
			stampIconView.active = true;

			itemIconView.SetupPropertyInfo(property, true);
			stampIconView.property = property;
		}
		else 
		if (this.dispMode == DispMode.Item)
		{
			stampIconView.active = false;
			// Skills combine the skill cell with the item view's count text, without a name. Other
			// valid types use the full item view, and an invalid property changes no view.
			if (property.IsSkill())
			{
				itemIconView.active = true;
				skillIconView.active = true;
				itemIconView.SetupPropertyInfo(property, false);
				skillIconView.property = property;
			}
			else if (property.IsValid())
			{
				itemIconView.active = true;
				skillIconView.active = false;
				itemIconView.property = property;
			}
		}
	}

	private void SetIconSprite(Transform spriteTrans, int id)
	{
		if (!isLoadStartIconSprite)
		{
			return;
		}

		string name = SpriteNames.GetValue(id) as string;
		if (string.IsNullOrEmpty(name))
		{
			return;
		}

		if (!IsLoadedSprite(name))
		{
			return;
		}
		uiUtil.SetSprite(spriteTrans, name);
	}

	private void LoadIconSprites()
	{
		if (isLoadStartIconSprite)
		{
			return;
		}
		isLoadStartIconSprite = true;
		foreach (string name in SpriteNames)
		{
			LoadSprite(name);
		}
	}

	private void UnloadIconSprites()
	{
		// The flag is cleared here, so Load after Unload queues the sprites again.
		if (!isLoadStartIconSprite)
		{
			return;
		}
		isLoadStartIconSprite = false;
		foreach (string name in SpriteNames)
		{
			UnloadSprite(name);
		}
	}

	private bool IsLoadedIconSprites()
	{
		if (!isLoadStartIconSprite)
		{
			return false;
		}
		foreach (string name in SpriteNames)
		{
			if (!IsLoadedSprite(name))
			{
				return false;
			}
		}
		return true;
	}
}
