/*
 * Shows the detail panel for one equipment item drawn from the gacha, then plays a short item-icon
 * and scatter animation before closing. SceneMain loads the panel prefab, an item icon layout and
 * every sprite named in Load, waits for all of them, then calls Init to instantiate the panel and
 * wire its buttons. SetVisible starts DispWait, which waits for isInit, fills the panel from the
 * user's stored equipment through UpdateResultInfo and shows it. The back button, the one-more
 * confirmation and the inventory-full dialog all lead to GetItemEffectStart. Its scatter-effect
 * callback runs GetItemEffectEnd, which reports m_isOneMore and m_PushBtn through OnGacyaEndAction
 * and ends the scene.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

public class euiGacyaResult : euiScene
{
	/// <summary>
	/// Indexes into ParamTag, so the order of that array must match: ATK selects its first entry,
	/// DEF its second and OTHER its third.
	/// </summary>
	private enum eTag {
		ATK = 0,
		DEF,
		OTHER,
	};

	private nguiObject m_ResultUi = null;
	
	private Transform mTrans;
	
	private euiDungeonLimitOver euiLimitOver;
	
	/// <summary>
	/// Every sprite requested through LoadSpriteAndAddList is recorded here; SceneMain waits on
	/// these names and Unload releases them.
	/// </summary>
	private List<string> m_nguiSpriteList = new List<string>();

	private euiIconItem m_IconUi = null;
	
	private infoEquipmentUnique m_UniqueEquip = null;

	/// <summary>
	/// Set to true only by OnOneMore and reset by OnTouchBack; it becomes the first argument of
	/// OnGacyaEndAction.
	/// </summary>
	private bool m_isOneMore = false;

	/// <summary>
	/// Must be assigned before the scene runs, because Load reads itemId and Init reads both itemId
	/// and id.
	/// </summary>
	public commUniqueItem GetInfo{ get; set; }

	public Transform cachedTransform
	{
		get{ return mTrans; }
	}

	private string[] EquipMark;
	private string[] WeaponMark;
	private string[] SkillRank;
	private string[] ParamTag;

	/// <summary>
	/// Called with (false, 0) when the icon fails to load; otherwise called with (m_isOneMore,
	/// m_PushBtn) just before the scene ends.
	/// </summary>
	public System.Action<bool,int> OnGacyaEndAction;
	/// <summary>
	/// Button index from the limit-over dialog; after the scene ends, 1 opens the sell menu, 2
	/// opens the buildup menu, and the default 0 opens neither.
	/// </summary>
	private int m_PushBtn = 0;
	
	protected override void FinalizeScene()
	{
		Unload();
	}

	protected override IEnumerator SceneMain()
	{
		m_transform.localScale = new Vector3( uiUtil.screenScale,uiUtil.screenScale,uiUtil.screenScale );

		// DispWait polls this flag, so the panel is not filled until Init has run.
		isInit = false;

		Load();

		if ( !m_ResultUi.isLoaded ){
			yield return WaitLoadObject( m_ResultUi );
		}

		while ( !m_IconUi.isEnable ) {
			yield return new WaitForEndOfFrame();
		}

		//画像読み込み待機
		List<string> tmp_list = new List<string>(m_nguiSpriteList);

		foreach ( var spr in tmp_list ) {
			if ( !IsLoadedSprite( spr ) ) {
				yield return WaitLoadSprite( spr );
			}
		}
		
		// A failed panel load ends the scene without invoking OnGacyaEndAction, while a failed
		// icon load below reports (false, 0) first.
		if ( m_ResultUi.isError ) {
			EndScene();
			yield break;
		}
		
		if ( m_IconUi.isError ) {
			if (OnGacyaEndAction != null)
			{
				OnGacyaEndAction(false, 0);
			}
			EndScene();
			yield break;
		}

		Init();
		
		isInit = true;
	}

	/// <summary>
	/// Repeated calls with the same value are ignored. Showing starts at most one DispWait; hiding
	/// stops a pending DispWait so it cannot fill and show the panel afterwards.
	/// </summary>
	protected override void SetVisible( bool visible )
	{
		if ( m_visible == visible ) {
			return;
		}
		
		m_visible = visible;		
		
		if ( visible ) {
			this.ChangeLoadPriority( m_ResultUi );
			m_IconUi.ChangeLoadPriority(10);

			if ( m_DispWaitCor == null ) {
				m_DispWaitCor = DispWait();
				CoroutineMng.Start( m_DispWaitCor );
			}
		} else {
			if ( m_DispWaitCor != null ) {
				CoroutineMng.Stop( m_DispWaitCor );
				m_DispWaitCor = null;
			}
			
			DispOffWait();
		}
	}
	
	IEnumerator m_DispWaitCor = null;
	IEnumerator DispWait()
	{
		while( !isInit ) {
			yield return null;
		}

		UpdateResultInfo();

		// If no panel transform exists, control goes straight to the back path, which still plays
		// the end effect and ends the scene.
		if(this.mTrans != null)
		{
			uiUtil.SetActive(this.mTrans,true);
		}
		else
		{
			OnTouchBack(null);
		}
		SingletonMonoBehaviour<SoundMng>.instance.PlaySE("GACYA_OPEN_WINDOW", -1f, -1f);

		// Clearing the handle lets a later SetVisible(true) start a fresh DispWait.
		m_DispWaitCor = null;
	}
	
	void DispOffWait()
	{
		uiUtil.SetActive( mTrans,false );
	}

	void Load()
	{
		// The panel prefab is requested only once, even if Load runs again.
		if ( m_ResultUi == null )
		{
			m_ResultUi = LoadObject("Shop_Chest_GetItemDtl_UI");
			
		}

		// UpdateResultInfo indexes this array with the equipment part cast to int, so the entry
		// order must follow that enum.
		EquipMark = new string[]{
			"itemicon_red_weapon",
			"itemicon_blue_shield",
			"itemicon_blue_helm",
			"itemicon_blue_armor1",
			"itemicon_blue_armor2",
		};

		for(int i = 0;i<EquipMark.Length;i++)
		{
			LoadSpriteAndAddList(EquipMark[i]);
		}

		// UpdateResultInfo indexes this array with weapon category minus one, so category 1 maps
		// to the first entry and category 12 to the last.
		WeaponMark = new string[]{
			"itemicon_weapon_01",
			"itemicon_weapon_02",
			"itemicon_weapon_03",
			"itemicon_weapon_04",
			"itemicon_weapon_05",
			"itemicon_weapon_06",
			"itemicon_weapon_07",
			"itemicon_weapon_08",
			"itemicon_weapon_09",
			"itemicon_weapon_10",
			"itemicon_weapon_11",
			"itemicon_weapon_12",
		};

		for(int i = 0;i<WeaponMark.Length;i++)
		{
			LoadSpriteAndAddList(WeaponMark[i]);
		}

		SkillRank = new string[]{
			"yk_skill_rank_text_0",
			"yk_skill_rank_text_1",
			"yk_skill_rank_text_2",
			"yk_skill_rank_text_3",
			"yk_skill_rank_text_4",
		};

		for(int i = 0;i<SkillRank.Length;i++)
		{
			LoadSpriteAndAddList(SkillRank[i]);
		}

		ParamTag = new string[]{
			"yk_dtl_option_background3",
			"yk_dtl_option_background4",
			"yk_dtl_option_background1",
		};
		
		for(int i = 0;i<ParamTag.Length;i++)
		{
			LoadSpriteAndAddList(ParamTag[i]);
		}

		// SceneMain waits until this icon reports isEnable; GetItemEffectStart later uses it as
		// the visible item and as the scatter origin.
		m_IconUi = AddLayout<euiIconItem>();
		m_IconUi.Load();
		m_IconUi.UpdateIconPanel(Earth.Item.GetItemId(GetInfo.itemId), false );

	}
	
	void Unload()
	{
		DestroyObject( ref m_ResultUi );

		if(m_IconUi != null)
		{
			m_IconUi.Unload();
		}
		m_IconUi = null;

		UnloadSprites( ref m_nguiSpriteList );
	}

	/// <summary>
	/// Null or empty names and names already in the list are skipped, so each sprite is requested
	/// once, at priority 10, and recorded for Unload.
	/// </summary>
	void LoadSpriteAndAddList(string spritename)
	{
		if(!string.IsNullOrEmpty(spritename))
		{
			if(m_nguiSpriteList == null)
			{
				m_nguiSpriteList = new List<string>();
			}

			if(!m_nguiSpriteList.Contains(spritename))
			{
				LoadSprite(spritename,10);
				m_nguiSpriteList.Add(spritename);
			}
		}
	}

	void Init()
	{
		// The panel stays inactive until DispWait activates it. Button_Open1 is hidden, so only
		// Button_Open2 shows, moved to local Y 0. AddTouchEventOnce makes the return handler fire
		// once.
		m_ResultUi.Instantiate( gameObject );
		Transform tf = mTrans = m_ResultUi.transform;
		uiUtil.SetActive(tf,false);

		// 指定のもう一度
		uiUtil.SetActive(tf,"Offset/Open_Info/Button_Open1",false);

		tf.localPosition = new Vector3(0.0f,-220.0f);
		uiUtil.SetLocalPositionY( tf, "Offset/Open_Info/Button_Open2", 0.0f );

		euiButton.AddTouchEvent( tf,"Offset/Open_Info/Button_Open1",OnTouchOneMore);
		euiButton.AddTouchEventOnce( tf, "Offset/Open_Info/Button_Open2",OnTouchBack);
		euiButton.SetBackButton( tf, "Offset/Open_Info/Button_Open2" );

		uiUtil.InitAnim( tf, new string[]{ "idle_out", "open", "close" });


		// Looks up the user's owned instance by GetInfo.id. Weapons go through GetEquipmentWeapon;
		// every other part goes through GetEquipmentProtector with its position. If the master
		// record is missing, m_UniqueEquip stays null.
		entityEquipment equip = SingletonMonoBehaviour<dbEquipment>.instance.Get(Earth.Item.GetItemId(GetInfo.itemId));

		if(equip != null)
		{
			if(equip.position == eEQUIPMENT_PART.WEAPON){
				m_UniqueEquip = SingletonMonoBehaviour<dbUser>.instance.GetEquipmentWeapon(null,GetInfo.id);
			}else{
				m_UniqueEquip = SingletonMonoBehaviour<dbUser>.instance.GetEquipmentProtector(null,equip.position,GetInfo.id);
			}
		}
		
		uiUtil.SetActive(tf,"Offset/Dtl_Obj/Performance_Info/Head1/Head Label/Max_Label",false);
		uiUtil.SetActive(tf,"Offset/Dtl_Obj/Performance_Info/Head2/Head Label/Max_Label",false);
		uiUtil.SetActive(tf,"Offset/New",false);
		uiUtil.SetLabelMsg(tf,"Offset/Open_Info/Button_Open1/Label","SYS_GACYA_ONE_MORE");
		uiUtil.SetLabelMsg(tf,"Offset/Open_Info/Button_Open2/Label","SYS_BTN_RETURN_BASE");
		uiUtil.SetLabelMsg(tf,"Offset/Open_Info/Button_Gem/Label","SYS_GACYA_BUY_GEM");
		uiUtil.SetLabelMsg(tf,"Offset/Empty_Label","SYS_EQUIP_NONSKILL");
		uiUtil.SetLabelMsg(tf,"Offset/Skill_Info1/Head/Label","SYS_MAIN_SKILL");
		uiUtil.SetLabelMsg(tf,"Offset/Skill_Info2/Head/Label","SYS_MAIN_SKILL");
	}

	/// <summary>
	/// Fills the panel from m_UniqueEquip. The number of nonzero skill orb ids picks the layout: 0
	/// shows the empty label inside Skill_Info1 with its icon and head hidden; 1 fills Skill_Info1
	/// from the first slot; 2 or more use Skill_Info2 with one icon per slot.
	/// </summary>
	void UpdateResultInfo()
	{
		int cnt = 0;
		for(int i=0; i < m_UniqueEquip.skillOrbIds.Length; i++){
			if(m_UniqueEquip.skillOrbIds[i] != 0){
				cnt++;
			}
		}
		
		uiUtil.SetActive(mTrans,"Offset/Empty_Label",false);
		uiUtil.SetActive(mTrans,"Offset/Skill_Info1",false);
		uiUtil.SetActive(mTrans,"Offset/Skill_Info2",false);
		
		if(cnt == 0){
			uiUtil.SetActive(mTrans,"Offset/Empty_Label",true);
			uiUtil.SetActive(mTrans,"Offset/Skill_Info1",true);
			uiUtil.SetActive(mTrans,"Offset/Skill_Info1/Skill_Icon",false);
			uiUtil.SetActive(mTrans,"Offset/Skill_Info1/Head",false);

		}else if(cnt == 1){
			
			Transform InfoTrans = mTrans.FindChild("Offset/Skill_Info1");
			uiUtil.SetActive(InfoTrans,true);
			uiUtil.SetActive(InfoTrans,"Skill_Icon",true);
			infoSkillOrb skillOrb = SingletonMonoBehaviour<dbUser>.instance.GetSkillOrb(null,m_UniqueEquip.isWeapon,m_UniqueEquip.skillOrbIds[0]);
			if(skillOrb != null){
				// Weapon orbs show their trigger skill with its own category icon and color, and
				// the Head is shown. Other orbs show their passive skill: the GUARD icon when its
				// skillAction names a trigger skill whose IsGuardSkill is true, otherwise ETC, and
				// the Head is hidden.
				if(m_UniqueEquip.isWeapon == true){
					uiUtil.SetSkillIcon(InfoTrans,"Skill_Icon",skillOrb.mTriggerSkill.skillCategory);
					uiUtil.SetSkillIconRank(InfoTrans,"Skill_Icon/Rank",skillOrb.mTriggerSkill.skillRank);
					uiUtil.SetLabelMsg(InfoTrans,"Skill_Icon/Label",skillOrb.mTriggerSkill.id);
					uiUtil.SetSkillLabelColor(InfoTrans,"Skill_Icon/Label",skillOrb.mTriggerSkill.skillCategory);
					uiUtil.SetActive(InfoTrans,"Head",true);
				}else{
					if(string.IsNullOrEmpty(skillOrb.mPassiveSkill.skillAction)){
						uiUtil.SetSkillIcon(InfoTrans,"Skill_Icon",eSKILL_CATEGORY.ETC);
					}else{
						entityTriggerSkill eoo = SingletonMonoBehaviour<dbTriggerSkill>.instance.Get(skillOrb.mPassiveSkill.skillAction);
						if(eoo != null && eoo.IsGuardSkill() == true)
						{
							uiUtil.SetSkillIcon(InfoTrans,"Skill_Icon",eBATTLE_SKILL_CATEGORY.GUARD);							
						}
						else
						{
							uiUtil.SetSkillIcon(InfoTrans,"Skill_Icon",eSKILL_CATEGORY.ETC);
						}
					}
					uiUtil.SetSkillIconRank(InfoTrans,"Skill_Icon/Rank",skillOrb.mPassiveSkill.skillRank);					
					uiUtil.SetLabelMsg(InfoTrans,"Skill_Icon/Label",skillOrb.mPassiveSkill.id);
					uiUtil.SetSkillLabelColor(InfoTrans,"Skill_Icon/Label",eSKILL_CATEGORY.ETC);
					uiUtil.SetActive(InfoTrans,"Head",false);

				}
			}
		}else{
			Transform InfoTrans = mTrans.FindChild("Offset/Skill_Info2");
			uiUtil.SetActive(InfoTrans,true);

			if(m_UniqueEquip.isWeapon == true){
				uiUtil.SetActive(InfoTrans,"Head",true);
			}else{
				uiUtil.SetActive(InfoTrans,"Head",false);
			}

			// The icon suffix follows the array position, not the count. For ids {5, 0, 7}, if the
			// lookup for 0 returns null, Skill_Icon1 and Skill_Icon3 are filled and Skill_Icon2
			// keeps its previous state.
			for(int i=0; i < m_UniqueEquip.skillOrbIds.Length; i++){
				
				

				infoSkillOrb skillOrb = SingletonMonoBehaviour<dbUser>.instance.GetSkillOrb(null,m_UniqueEquip.isWeapon,m_UniqueEquip.skillOrbIds[i]);
				
				
				if(skillOrb != null){
					uiUtil.SetActive(InfoTrans,"Skill_Icon"+(i+1),true);
					if(m_UniqueEquip.isWeapon == true){
						uiUtil.SetSkillIcon(InfoTrans,"Skill_Icon"+(i+1),skillOrb.mTriggerSkill.skillCategory);
						uiUtil.SetSkillIconRank(InfoTrans,"Skill_Icon"+(i+1)+"/Rank",skillOrb.mTriggerSkill.skillRank);
						uiUtil.SetLabelMsg(InfoTrans,"Skill_Icon"+(i+1)+"/Label",skillOrb.mTriggerSkill.id);
						uiUtil.SetSkillLabelColor(InfoTrans,"Skill_Icon"+(i+1)+"/Label",skillOrb.mTriggerSkill.skillCategory);
					}else{
						
						if(string.IsNullOrEmpty(skillOrb.mPassiveSkill.skillAction)){
							uiUtil.SetSkillIcon(InfoTrans,"Skill_Icon"+(i+1),eSKILL_CATEGORY.ETC);
						}else{
							entityTriggerSkill eoo = SingletonMonoBehaviour<dbTriggerSkill>.instance.Get(skillOrb.mPassiveSkill.skillAction);
							if(eoo != null && eoo.IsGuardSkill() == true)
							{
								uiUtil.SetSkillIcon(InfoTrans,"Skill_Icon"+(i+1),eBATTLE_SKILL_CATEGORY.GUARD);
							}
							else
							{
								uiUtil.SetSkillIcon(InfoTrans,"Skill_Icon"+(i+1),eSKILL_CATEGORY.ETC);
							}
						}
						uiUtil.SetSkillIconRank(InfoTrans,"Skill_Icon"+(i+1)+"/Rank",skillOrb.mPassiveSkill.skillRank);						
						uiUtil.SetLabelMsg(InfoTrans,"Skill_Icon"+(i+1)+"/Label",skillOrb.mPassiveSkill.id);
						uiUtil.SetSkillLabelColor(InfoTrans,"Skill_Icon"+(i+1)+"/Label",eSKILL_CATEGORY.ETC);
					}
				}
			}
		}

		
		
		Transform head1Trans = mTrans.FindChild("Offset/Dtl_Obj/Performance_Info/Head1");

		if(m_UniqueEquip.mEquipment.position == eEQUIPMENT_PART.WEAPON){
			// Out-of-range categories fall back to the first weapon mark. For example, category 3
			// gives index 2 (itemicon_weapon_03), while category 0 or 13 gives index 0.
			int markIndex = m_UniqueEquip.mEquipment.category-1;
			if(markIndex < 0 || markIndex >= WeaponMark.Length){
				markIndex = 0;
			}
			uiUtil.SetSprite(mTrans,"Offset/Dtl_Obj/ItemName_Label/ItemCategory",WeaponMark[markIndex]);
		}else{
			uiUtil.SetSprite(mTrans,"Offset/Dtl_Obj/ItemName_Label/ItemCategory",EquipMark[(int)m_UniqueEquip.mEquipment.position]);
		}
		uiUtil.SetLabelMsg(mTrans,"Offset/Dtl_Obj/ItemName_Label",m_UniqueEquip.mEquipment.id);
		uiUtil.SetActive(mTrans,false);
		// Head1 shows the main stat, attack for weapons and defense otherwise. SetParam activates
		// it only when that value is positive.
		if(m_UniqueEquip.isWeapon == true){
			SetParam(head1Trans,m_UniqueEquip.mEquipment.atk,ParamTag[(int)eTag.ATK],"SYS_EQUIP_LABEL_ATK");
		}else{
			SetParam(head1Trans,m_UniqueEquip.mEquipment.def,ParamTag[(int)eTag.DEF],"SYS_EQUIP_LABEL_DEF");
		}
		
		
		Transform head2Trans = mTrans.FindChild("Offset/Dtl_Obj/Performance_Info/Head2");
		// Head2 starts hidden, and any positive secondary stat turns it on. Each call writes the
		// same sprite and labels, so the last positive stat in this order is the one shown: with
		// maxHp 10 and str 4 and the rest 0, it shows str 4.
		uiUtil.SetActive(head2Trans,false);
		if(m_UniqueEquip.isWeapon == true){
			SetParam(head2Trans,m_UniqueEquip.mEquipment.def,ParamTag[(int)eTag.DEF],"SYS_EQUIP_LABEL_DEF");
		}else{
			SetParam(head2Trans,m_UniqueEquip.mEquipment.atk,ParamTag[(int)eTag.ATK],"SYS_EQUIP_LABEL_ATK");
		}
		
		SetParam(head2Trans,m_UniqueEquip.mEquipment.maxHp,ParamTag[(int)eTag.OTHER],"SYS_SKILL_PARAM_P_01");
		SetParam(head2Trans,m_UniqueEquip.mEquipment.str,ParamTag[(int)eTag.OTHER],"SYS_SKILL_PARAM_P_03");
		SetParam(head2Trans,m_UniqueEquip.mEquipment.vit,ParamTag[(int)eTag.OTHER],"SYS_SKILL_PARAM_P_04");
		SetParam(head2Trans,m_UniqueEquip.mEquipment.agi,ParamTag[(int)eTag.OTHER],"SYS_SKILL_PARAM_P_05");
		SetParam(head2Trans,m_UniqueEquip.mEquipment.dex,ParamTag[(int)eTag.OTHER],"SYS_SKILL_PARAM_P_06");
		SetParam(head2Trans,m_UniqueEquip.mEquipment.mAtk,ParamTag[(int)eTag.OTHER],"SYS_SKILL_PARAM_P_07");
		SetParam(head2Trans,m_UniqueEquip.mEquipment.mHeal,ParamTag[(int)eTag.OTHER],"SYS_SKILL_PARAM_P_08");
		
		// When Head2 is visible, Head1 moves further left so both fit side by side.
		if(head2Trans.gameObject.activeSelf)
		{
			head1Trans.localPosition = new Vector3(-124.0f,6.0f);
		}
		else
		{
			head1Trans.localPosition = new Vector3(-40.0f,6.0f);
		}
		
		// Rarity is shown by hiding all five stars and then turning on the first item.rare of
		// them; rare 3 lights Star1 to Star3.
		uiUtil.SetActive(mTrans,"Offset/Rare_Offset/Star1",false);
		uiUtil.SetActive(mTrans,"Offset/Rare_Offset/Star2",false);
		uiUtil.SetActive(mTrans,"Offset/Rare_Offset/Star3",false);
		uiUtil.SetActive(mTrans,"Offset/Rare_Offset/Star4",false);
		uiUtil.SetActive(mTrans,"Offset/Rare_Offset/Star5",false);
		
		entityItem item = SingletonMonoBehaviour<dbItem>.instance.Get(m_UniqueEquip.mEquipment.id);
		for(int i=0; i < item.rare; i++){
			uiUtil.SetActive(mTrans,"Offset/Rare_Offset/Star"+(i+1),true);
		}
	}

	/// <summary>
	/// Values of zero or less change nothing, so the target keeps whatever active state it already
	/// had.
	/// </summary>
	void SetParam(Transform trans,int param,string spr,string msg)
	{
		if(param > 0)
		{
			uiUtil.SetActive(trans,true);
			uiUtil.SetSprite(trans,spr);
			uiUtil.SetLabelMsg(trans,"Head Label",msg);
			uiUtil.SetLabelText(trans,"Head Label/Num Label",param.ToString());
		}
	}

	void OnTouchOneMore(GameObject obj)
	{
		// If either the equipment or the skill orb inventory is full, the limit-over dialog opens
		// and its result goes to OnCbAction. Otherwise the confirm scene opens with OnOneMore as
		// its callback.
		bool isEquipSpace = SingletonMonoBehaviour<dbUser>.instance.IsItemCategoryFull(eITEMCATEGORY.EQUIPMENT);
		bool isSkillSpace = SingletonMonoBehaviour<dbUser>.instance.IsItemCategoryFull(eITEMCATEGORY.SKILL_ORB);
		if(isEquipSpace || isSkillSpace)
		{
			SingletonMonoBehaviour<SoundMng>.instance.PlaySE("OPEN_COMMON_WARNING", -1f, -1f);
			euiLimitOver = SingletonMonoBehaviour<nguiMng>.instance.StartMissingScene<euiDungeonLimitOver>();
			euiLimitOver.OnEndAction = OnCbAction;
			return;
		}
		var confirmScene = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiGacyaConfirm>();
		if(confirmScene != null)
		{
			confirmScene.OnOneMoreAction = OnOneMore;
			confirmScene.Disp();
		}
	}
	/// <summary>
	/// Detaches the callback and hides the confirm scene so it cannot fire again, records the
	/// one-more choice, hides this panel and starts the end effect.
	/// </summary>
	void OnOneMore()
	{
		var confirmScene = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiGacyaConfirm>();
		if(confirmScene != null)
		{
			confirmScene.OnOneMoreAction = null;
			confirmScene.DispOff();
		}
		m_isOneMore = true;
		DispOff();
		CoroutineMng.Start(GetItemEffectStart());
	}

	/// <summary>
	/// Stores the dialog button so GetItemEffectEnd can open the matching menu after the scene
	/// ends, then follows the normal back path.
	/// </summary>
	void OnCbAction(int btn)
	{
		m_PushBtn = btn;
		OnTouchBack(null);
	}
	
	void OnTouchBack(GameObject obj)
	{
		m_isOneMore = false;
		DispOff();
		CoroutineMng.Start(GetItemEffectStart());
		
	}

	/// <summary>
	/// Shows the item icon, not touchable, for one second, then hides it and scatters one item from
	/// the icon's world position. If no scatter scene exists, CallbackScatterEffectFinish is never
	/// called, so OnGacyaEndAction never fires.
	/// </summary>
	IEnumerator GetItemEffectStart()
	{
		m_IconUi.Disp();
		m_IconUi.dispSetting.touchEnable = false;
		m_IconUi.UpdatePanelColider();

		yield return new WaitForSeconds(1.0f);

		m_IconUi.DispOff();

		euiScatterEffect euiScatterEffect = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiScatterEffect>();
		if (euiScatterEffect != null)
		{
			string itemId = Earth.Item.GetItemId(GetInfo.itemId);
			int itemNum = 1;
			Vector3 pos = m_IconUi.transform.position;
			var genDesc = euiScatterEffect.GenerateDesc.Item.Generate(euiScatterEffect.GetItemType(itemId), pos, null, itemId, itemNum, null, null, null, CallbackScatterEffectFinish);
			euiScatterEffect.CreateFromUI(genDesc);
		}
	}
	void CallbackScatterEffectFinish(euiScatterEffect.Desc desc)
	{
		CoroutineMng.Start(GetItemEffectEnd());
	}
	/// <summary>
	/// Waits one second, reports the result, ends the scene, and only then opens the sell or
	/// buildup menu chosen in the limit-over dialog.
	/// </summary>
	IEnumerator GetItemEffectEnd()
	{
		yield return new WaitForSeconds(1.0f);

		if(OnGacyaEndAction != null)
			OnGacyaEndAction(m_isOneMore,m_PushBtn);

		EndScene();

		if(m_PushBtn == 1)
		{
			SingletonMonoBehaviour<euiSceneMng>.instance.OpenSellMenu();
		}
		else if(m_PushBtn == 2)
		{
			SingletonMonoBehaviour<euiSceneMng>.instance.OpenBuildupMenu();
		}
	}
}
