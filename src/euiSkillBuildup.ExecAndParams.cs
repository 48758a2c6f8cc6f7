/*
 * Drives the skill orb buildup screen. It fades or marks icons in the material, base and
 * set-equipment lists, checks whether any orb can serve as material or be socketed, sends buildup,
 * socket and unsocket requests, and plays the result and scene-change animations. ExecBuildup
 * works out cost and expected exp and sends the session request with CBCommData_Buildup as its
 * callback, then deducts money and deletes the materials locally. The callback turns the server
 * result into the exp actually added and clears the popup's isWaitSession flag, which StartBuildup
 * polls before it picks the result effects. The static helpers at the end turn before and after
 * orb data into gauge and label values, while the other methods share the selected orb, equipment
 * and slot fields.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public partial class euiSkillBuildup : euiBaseCommon
{
	/// <summary>
	/// isMax is recomputed before the per-icon callback is registered, because that overload reads
	/// it to fade unselected icons once the cap is reached. SetDsipInCB covers icons displayed
	/// later and ActionToAllDispIcon covers those already shown.
	/// </summary>
	private void UpdateMaterialListDark()
	{
		isMax = false;
		if (m_iconListSkillNow == null)
		{
			return;
		}
		// Example: with SelectMaxSkill 5 and five icons selected, isMax is true, so every icon not
		// yet picked turns dark.
		isMax = m_iconListSkillNow.iconSelectCount >= SelectMaxSkill;
		m_iconListSkillNow.SetDsipInCB(UpdateMaterialListDark);
		m_iconListSkillNow.ActionToAllDispIcon(UpdateMaterialListDark);
		UpateSelectInfoLabel(m_iconListSkillNow);
	}

	/// <summary>
	/// The first reason found to fade an icon wins: the cap is reached on an unpicked icon, the
	/// icon is the base orb itself, or the orb fails CanSkillSet or CanSkillBuildup for the current
	/// mode. Later checks run only while fadeForced is still false.
	/// </summary>
	private void UpdateMaterialListDark(euiIconItem icon, int index)
	{
		bool fadeForced = false;
		if (icon == null)
		{
			return;
		}
		infoSkillOrb infoSkill = icon.GetInfoSkill;
		if (infoSkill == null)
		{
			return;
		}
		// An icon with cursorSelect of 0 or more is already picked, so the cap never fades it.
		fadeForced = ((icon.dispSetting.cursorSelect >= 0) ? false : isMax);
		if (m_SelectSkillUnique != null && !fadeForced)
		{
			// The base orb is matched by both category and id, so it can never be offered as its
			// own material.
			fadeForced = infoSkill.uniqueCategory == m_SelectSkillUnique.uniqueCategory && infoSkill.uniqueId == m_SelectSkillUnique.uniqueId;
		}
		if (m_isSkillSet)
		{
			if (!fadeForced)
			{
				fadeForced = !euiBuildupUtil.CanSkillSet(infoSkill, m_SelectEquipmentUnique, m_selectSkillSlotNo);
			}
		}
		else if (!fadeForced)
		{
			fadeForced = !euiBuildupUtil.CanSkillBuildup(infoSkill, m_SelectSkillUnique);
		}
		// The panel is redrawn only when the flag changes, so repeated passes over the list cost
		// nothing for unchanged icons.
		if (icon.dispSetting.fadeForced != fadeForced)
		{
			icon.dispSetting.fadeForced = fadeForced;
			icon.UpdateIconPanel(false);
		}
		// In set mode the point label is fully opaque and in detail mode it is hidden. Otherwise
		// it uses the shared m_pointFadeControler, so every such label follows one alpha cycle.
		euiLabelFadeAnim label = uiUtil.FindComponent<euiLabelFadeAnim>(icon.m_panel.obj.transform);
		if (label != null)
		{
			if (m_isSkillSet)
			{
				label.SetupAlphaCB(euiLadelFadeAnimControler.GetAlphaOne, null, null);
			}
			else if (icon.dispSetting.detailMode)
			{
				label.SetupAlphaCB(euiLadelFadeAnimControler.GetAlphaZero, null, null);
			}
			else
			{
				label.SetupAlphaCB(m_pointFadeControler.GetAlpha, m_pointFadeControler.ResetAlpha, m_pointFadeControler.IsAdd);
			}
			float buildupExp = CalcBuildupExp(m_SelectSkillUnique, infoSkill);
			// Exp is rounded up for display. For example, 12.3 shows as "13".
			string expText = Mathf.CeilToInt(buildupExp).ToString();
			label.ResetContents();
			string itemId = null;
			string itemPlus = null;
			label.AddContents(icon.GetItemNameString(ref itemId, ref itemPlus, true));
			label.AddContents(expText);
		}
		// The select label is looked up by the prefab's name, so each icon creates it at most once
		// and reuses it. This check compares uniqueId only.
		Transform selectLabel = icon.transform.FindChild(m_go_SelectLabel.name);
		bool showSelectLabel = false;
		if (m_SelectSkillUnique != null && infoSkill.uniqueId == m_SelectSkillUnique.uniqueId)
		{
			if (selectLabel == null)
			{
				GameObject labelObj = UnityEngine.Object.Instantiate(m_go_SelectLabel) as GameObject;
				labelObj.name = m_go_SelectLabel.name;
				selectLabel = labelObj.transform;
				uiUtil.SetDepth(labelObj, 320);
				labelObj.transform.localPosition = new Vector3(0f, 3f);
				EarthUILabel labelText = FindComponent<EarthUILabel>(labelObj.transform, "Label");
				if (labelText != null)
				{
					labelText.fontSize = 19;
					labelText.SetDimensions(105, 20);
				}
			}
			uiUtil.SetParent(selectLabel, icon.transform);
			uiUtil.SetActive(selectLabel, true);
			showSelectLabel = true;
			uiUtil.SetLabelMsg(selectLabel, "Label", (!m_isSkillSet) ? "SYS_BLD_UP_SUBTITILE_S" : "SYS_BTN_SKILL_SET");
		}
		// An existing label is hidden when this icon no longer shows the base orb.
		if (selectLabel != null)
		{
			uiUtil.SetActive(selectLabel, showSelectLabel);
		}
	}

	private void UpdateBaseListDark()
	{
		// One callback handles equipment icons and the other handles skill icons in the base list.
		m_equipTabList.UpdateListDark(UpdateBaseListDark, UpdateBaseSkillListDark);
	}

	/// <summary>
	/// Icons without equipment data return early. The loop walks the socket slots and stops at the
	/// first socketed orb below its level cap, and the fade flag is written back only when it
	/// differs from the icon's setting.
	/// </summary>
	private void UpdateBaseListDark(euiIconItem icon, int index)
	{
		bool fadeForced = false;
		if (!(icon == null))
		{
			infoEquipmentUnique infoEquip = icon.GetInfoEquip;
			if (infoEquip == null)
			{
				return;
			}
			infoSkillOrb orb = null;
			if (!fadeForced)
			{
				for (int i = 0; i < GAMEDEFINE.EQUIPMENT_SKILL_NUM_MAX; i++)
				{
					if (infoEquip.skillOrbCategorys[i] != eSKILL_CATEGORY.NONE)
					{
						orb = SingletonMonoBehaviour<dbUser>.instance.GetSkillOrb(null, infoEquip.skillOrbCategorys[i], infoEquip.skillOrbIds[i]);
						if (orb.level < orb.GetLevelMax())
						{
							break;
						}
					}
				}
			}
			if (icon.dispSetting.fadeForced != fadeForced)
			{
				icon.dispSetting.fadeForced = fadeForced;
				icon.UpdateIconPanel(false);
			}
		}
	}

	/// <summary>
	/// Clears the fade on every skill icon in the base list, redrawing only icons that were faded.
	/// </summary>
	private void UpdateBaseSkillListDark(euiIconItem icon, int index)
	{
		bool fadeForced = false;
		if (!(icon == null))
		{
			infoSkillOrb infoSkill = icon.GetInfoSkill;
			if (infoSkill != null && icon.dispSetting.fadeForced != fadeForced)
			{
				icon.dispSetting.fadeForced = fadeForced;
				icon.UpdateIconPanel(false);
			}
		}
	}

	private void UpdateSetEquipListDark()
	{
		// No skill-icon callback is passed, and the per-icon callback leaves icons unchanged.
		m_setEquipTabList.UpdateListDark(UpdateSetEquipListDark, null);
	}

	private void UpdateSetEquipListDark(euiIconItem icon, int index)
	{
	}

	/// <summary>
	/// Opens the tab for the base orb's category or, with no base orb, the selected slot's
	/// category. isSetupPageSkill is raised for the duration of the tab handler call.
	/// </summary>
	private void SetupInitialPageSkill()
	{
		isSetupPageSkill = true;
		eSKILL_CATEGORY category;
		if (m_SelectSkillUnique != null)
		{
			category = m_SelectSkillUnique.uniqueCategory;
		}
		else
		{
			// With neither a base orb nor a selected equipment and slot, no tab is opened.
			if (!(m_SelectEquipmentUnique != null) || m_selectSkillSlotNo < 0)
			{
				return;
			}
			category = m_SelectEquipmentUnique.GetSkillSlotCategory(m_selectSkillSlotNo);
		}
		switch (category)
		{
		case eSKILL_CATEGORY.CHARGE:
			OnTouchTab_SkillTab1(null);
			break;
		case eSKILL_CATEGORY.CAST:
			OnTouchTab_SkillTab2(null);
			break;
		case eSKILL_CATEGORY.CATALYST:
			OnTouchTab_SkillTab3(null);
			break;
		case eSKILL_CATEGORY.EFFECT:
			OnTouchTab_SkillTab4(null);
			break;
		// Any other category, including NONE, opens tab 5.
		default:
			OnTouchTab_SkillTab5(null);
			break;
		}
		isSetupPageSkill = false;
	}

	/// <summary>
	/// Builds a new infoSkillOrb from src's uniqueId, skillId, exp and favorite only. src itself is
	/// not modified despite being passed by ref.
	/// </summary>
	public void CopySkillInfo(out infoSkillOrb dest, ref infoSkillOrb src)
	{
		dest = new infoSkillOrb(src.uniqueId, src.skillId, src.exp, src.favorite);
	}

	/// <summary>
	/// Counts usable slots and warns when there are none. On a weapon, slot 0 always counts and
	/// other slots count when their category is neither 0 nor 6. For example, categories {x,0,6,2}
	/// give 2, so the result is false. Equipment with neither weapon nor protector data yields
	/// true, and a selected equipment is required.
	/// </summary>
	private bool IsSkillWarning()
	{
		int slotCount = 0;
		entityEquipmentProtectors protector = m_SelectEquipmentUnique.mEquipmentProtector;
		entityEquipmentWeapon weapon = m_SelectEquipmentUnique.mEquipmentWeapon;
		if (weapon != null)
		{
			for (int i = 0; i < weapon.skillCategory.Length; i++)
			{
				if (i == 0)
				{
					slotCount++;
				}
				else if (weapon.skillCategory[i] != 0 && weapon.skillCategory[i] != 6)
				{
					slotCount++;
				}
			}
		}
		else if (protector != null)
		{
			if (!string.IsNullOrEmpty(protector.initialSkillId))
			{
				slotCount++;
			}
			if (!string.IsNullOrEmpty(protector.initialSkillId2))
			{
				slotCount++;
			}
		}
		return slotCount == 0;
	}

	/// <summary>
	/// True only when no orb of the base orb's category passes CanSkillBuildup. With no base orb it
	/// is false.
	/// </summary>
	private bool IsMatSkillWarning()
	{
		if (m_SelectSkillUnique == null)
		{
			return false;
		}
		List<infoSkillOrb> skillOrbs = SingletonMonoBehaviour<dbUser>.instance.GetSkillOrbs(null, m_SelectSkillUnique.uniqueCategory);
		foreach (infoSkillOrb item in skillOrbs)
		{
			if (euiBuildupUtil.CanSkillBuildup(item, m_SelectSkillUnique))
			{
				return false;
			}
		}
		return true;
	}

	private bool IsSetSkillWarning()
	{
		// Slot 0 and an unselected slot never raise this warning.
		if (m_selectSkillSlotNo <= 0)
		{
			return false;
		}
		List<infoSkillOrb> skillOrbs = SingletonMonoBehaviour<dbUser>.instance.GetSkillOrbs(null, m_SelectEquipmentUnique.GetSkillSlotCategory(m_selectSkillSlotNo));
		foreach (infoSkillOrb item in skillOrbs)
		{
			if (euiBuildupUtil.CanSkillSet(item, m_SelectEquipmentUnique, m_selectSkillSlotNo))
			{
				return false;
			}
		}
		return true;
	}

	private bool IsDispSetBtn()
	{
		// The set button shows only for a slot above 0 on a weapon tab that has at least one
		// usable slot.
		return m_selectSkillSlotNo > 0 && m_equipTabList.IsWeapon() && !IsSkillWarning();
	}

	public void SetupSkillRemoveBtn(Transform footer, bool valid)
	{
		// The button is found by a fixed path under the footer. Its size is reapplied after every
		// sprite change.
		Transform removeBtn = footer.FindChild("Alchemy_Footer_Offset/Button_Set");
		if (valid)
		{
			uiUtil.SetSprite(removeBtn, "wood_button_normal_lightgreen");
		}
		else
		{
			uiUtil.SetSprite(removeBtn, "wood_button_normal_gray");
		}
		uiUtil.SetSpriteSize(removeBtn, 300, 156);
	}

	/// <summary>
	/// Cost and expected exp are computed before the materials are deleted, because both read the
	/// current selection. The money and orb deletions happen locally right away, without waiting
	/// for the server reply.
	/// </summary>
	private void ExecBuildup()
	{
		if (m_SelectSkillUnique == null || FixSelectMaterials == null)
		{
			return;
		}
		int matCount = GetSelectMatCount();
		int cost = GetCost(m_SelectSkillUnique, matCount);
		// m_BuildupExp is kept so that CBCommData_Buildup can scale it by the result factor.
		CalcBuildupExpAll(m_SelectSkillUnique, FixSelectMaterials, out m_BuildupExp);
		SetButtonEventEnableAll(false);
		// Cursor selections are cleared before the material orbs are removed from the user data.
		m_iconListSkillNow.ResetCursorSelect();
		List<long> materialIds = new List<long>();
		foreach (infoSkillOrb material in FixSelectMaterials)
		{
			materialIds.Add(material.uniqueId);
		}
		SingletonMonoBehaviour<SessionMng>.instance.EquipmentBuildupSkillOrb(CBCommData_Buildup, m_SelectSkillUnique.isWeapon, m_SelectSkillUnique.uniqueId, materialIds);
		euiSkillBuildupPopup scene = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiSkillBuildupPopup>();
		if (scene != null)
		{
			// StartBuildup polls this flag, and CBCommData_Buildup clears it when the reply
			// arrives.
			scene.isWaitSession = true;
		}
		euiBaseUtil.SubHaveMoney(cost);
		foreach (infoSkillOrb material in FixSelectMaterials)
		{
			SingletonMonoBehaviour<dbUser>.instance.DelSkillOrb(null, material.uniqueCategory, material.uniqueId);
		}
		if (FixSelectMaterials != null)
		{
			FixSelectMaterialsClear();
		}
	}

	private void ExecSkillSet()
	{
		if (m_SelectSkillUnique.IsEqup())
		{
			infoEquipmentUnique equip = m_SelectSkillUnique.GetEquip();
			if (equip != null)
			{
				int equippedSlotNo = 0;
				// If the orb is already socketed on another weapon, it is removed from there
				// first. A match in slot 0 gives equippedSlotNo 0, so that orb is not removed by this
				// step. Server slot numbers are 1-based, hence the +1.
				for (int i = 0; i < GAMEDEFINE.EQUIPMENT_SKILL_NUM_MAX; i++)
				{
					infoSkillOrb skill = equip.GetSkill(null, i);
					if (skill != null && m_SelectSkillUnique.uniqueCategory == skill.uniqueCategory && m_SelectSkillUnique.uniqueId == skill.uniqueId)
					{
						equippedSlotNo = i;
						break;
					}
				}
				if (equippedSlotNo > 0)
				{
					SessionAPI.Regular.RemoveSkillOrb(equip.uniquePart, equip.uniqueId, equippedSlotNo + 1);
				}
			}
		}
		// The detail animation is played for the same 0-based slot. The selection is reset only
		// outside skill mode.
		SessionAPI.Regular.SetSkillOrb(m_SelectEquipmentUnique.uniquePart, m_SelectEquipmentUnique.uniqueId, m_selectSkillSlotNo + 1, m_SelectSkillUnique.uniqueCategory, m_SelectSkillUnique.uniqueId);
		StartSkillSet(m_SelectEquipmentUnique, m_equipDetail, m_selectSkillSlotNo);
		if (!m_isSkillMode)
		{
			ResetSelectSlot();
		}
	}

	private void ExecSkillRemove()
	{
		// The server slot is 1-based. The removal animation is started with wait set to true
		// before the slot selection is cleared.
		SessionAPI.Regular.RemoveSkillOrb(m_SelectEquipmentUnique.uniquePart, m_SelectEquipmentUnique.uniqueId, m_selectSkillSlotNo + 1);
		StartSkillRemove(m_SelectEquipmentUnique, m_equipDetail, m_selectSkillSlotNo, true);
		ResetSelectSlot();
	}

	/// <summary>
	/// Only slots 1 to 5 are unsocketed, so slot 0 is never removed here. Each occupied slot gets
	/// its own request and an animation without wait.
	/// </summary>
	private void ExecSkillRemoveAll()
	{
		for (int i = 1; i < 6; i++)
		{
			if (m_SelectEquipmentUnique.skillOrbCategorys[i] != 0)
			{
				SessionAPI.Regular.RemoveSkillOrb(m_SelectEquipmentUnique.uniquePart, m_SelectEquipmentUnique.uniqueId, i + 1);
				StartSkillRemove(m_SelectEquipmentUnique, m_equipDetail, i);
			}
		}
	}

	/// <summary>
	/// True when a weapon has any orb in slots 1 to 5. Non-weapons always give false.
	/// </summary>
	private bool IsSetSubSkill()
	{
		if (!m_SelectEquipmentUnique.isWeapon)
		{
			return false;
		}
		for (int i = 1; i < 6; i++)
		{
			if (m_SelectEquipmentUnique.skillOrbCategorys[i] != 0)
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Only slot 1's category decides the result.
	/// </summary>
	private bool IsSubSkillSlot()
	{
		if (!m_SelectEquipmentUnique.isWeapon)
		{
			return false;
		}
		if (m_SelectEquipmentUnique.GetSkillSlotCategory(1) != 0)
		{
			return true;
		}
		return false;
	}

	/// <summary>
	/// Exp added is ceil(m_BuildupExp × factor). For example, 33 exp with factor 1.25 gives 41.25,
	/// which becomes 42. The wait flag is cleared here so StartBuildup can continue.
	/// </summary>
	public void CBCommData_Buildup(CommData data)
	{
		this.buildResult = (eBUILD_RESULT)SessionUtil.JsonToEquipmentBuildupSkillOrb(data);
		int add_exp = Mathf.CeilToInt(m_BuildupExp * SingletonMonoBehaviour<Scene>.instance.GetBuildSuccessFactor(this.buildResult));
		m_SelectSkillUnique.AddExp(add_exp);
		euiSkillBuildupPopup scene = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiSkillBuildupPopup>();
		if (scene != null)
		{
			scene.isWaitSession = false;
		}
		SingletonMonoBehaviour<dbAchievementUser>.instance.AddCount(eACHIEVEMENT_TYPE.SKILLBUILD, 1);
		SingletonMonoBehaviour<dbAchievementUser>.instance.StartSyncSorcialAchievement();
	}

	/// <summary>
	/// Fades out and hides the top menu, waits for the session reply, then loads the result assets
	/// for buildResult and waits for them to load. It instantiates them hidden, waits for the fade
	/// to end, then hands control to UsagiAnim. changePopupState stays false until the animation's
	/// finish callback sets it.
	/// </summary>
	private IEnumerator StartBuildup()
	{
		euiBuildupUtil.UsagiAnim anim = new euiBuildupUtil.UsagiAnim();
		SingletonMonoBehaviour<nguiMng>.instance.FadeOut(renderQueue + 100, 1f, 0.375f);
		SingletonMonoBehaviour<nguiMng>.instance.DispOffScene<euiTopMenu>();
		changePopupState = false;
		euiSkillBuildupPopup popupUI = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiSkillBuildupPopup>();
		if (popupUI != null)
		{
			while (popupUI.isWaitSession)
			{
				yield return new WaitForEndOfFrame();
			}
		}
		string res_obj = null;
		string res_obj_ef = null;
		// Any result other than the three successes leaves both asset names null.
		switch (buildResult)
		{
		case eBUILD_RESULT.SUCCESS_NORMAL:
			res_obj = "Alchemy_Success_N";
			res_obj_ef = "ef_Alchemy_Success_N";
			break;
		case eBUILD_RESULT.SUCCESS_GOOD:
			res_obj = "Alchemy_Success_G";
			res_obj_ef = "ef_Alchemy_Success_G";
			break;
		case eBUILD_RESULT.SUCCESS_CRITICAL:
			res_obj = "Alchemy_Success_U";
			res_obj_ef = "ef_Alchemy_Success_U";
			break;
		}
		m_Result = LoadObject(res_obj, 10);
		m_Resultef = LoadObject(res_obj_ef, 10);
		// The coroutine ends without playing a result when either asset handle is missing.
		if (m_Result == null || m_Resultef == null)
		{
			yield break;
		}
		// Polls every frame until both assets report that they are loaded.
		while (!m_Result.isEnable || !m_Resultef.isEnable)
		{
			yield return null;
		}
		GameObject useResultObject = m_Result.Instantiate();
		GameObject useResultObjectEf = m_Resultef.Instantiate();
		// The copies start hidden so the animation decides when to reveal them.
		uiUtil.SetActive(useResultObject, false);
		uiUtil.SetActive(useResultObjectEf, false);
		uiUtil.SetParent(useResultObject, m_offset);
		while (SingletonMonoBehaviour<nguiMng>.instance.IsFadePlay())
		{
			yield return new WaitForEndOfFrame();
		}
		m_isTouch = false;
		DispConfirm(false);
		uiUtil.SetActive(m_go_UI, false);
		// The animation reads m_isTouch through the lambda below and resets it through this init
		// callback.
		anim.m_onTouchInitCB = delegate
		{
			m_isTouch = false;
		};
		// A critical result uses a different message key from the other successes.
		StartCoroutine(anim.StartWork(this, useResultObject, useResultObjectEf, (buildResult == eBUILD_RESULT.SUCCESS_CRITICAL) ? "HOME_BUILDUP_RESULT_B" : "HOME_BUILDUP_SKILLORB_A", null, () => m_isTouch, delegate
		{
			changePopupState = true;
		}, m_go_ItemRing, null, null, m_go_Combine, m_BufBuildupBeforeSkill.uniqueCategory, AnimSkillMatNum, m_SelectMatSkillPanels));
	}

	private void StartSkillSet(infoEquipmentUnique infoEquip, euiEquipDetail detail, int setSkillSlotNo)
	{
		// Nothing plays without a detail view or with a negative slot. The view is refreshed with
		// the equipment data before the set animation starts.
		if (!(detail == null) && setSkillSlotNo >= 0)
		{
			detail.SetInfo(infoEquip);
			detail.StartSetSkill(setSkillSlotNo);
		}
	}

	private void StartSkillRemove(infoEquipmentUnique infoEquip, euiEquipDetail detail, int setSkillSlotNo, bool wait = false)
	{
		if (!(detail == null) && setSkillSlotNo >= 0)
		{
			detail.StartTakeOffSkill(setSkillSlotNo, infoEquip, wait);
		}
	}

	/// <summary>
	/// Valid materials sort ahead of invalid ones, and two orbs with the same validity compare
	/// equal. List.Sort is unstable, so the order within each group is not preserved.
	/// </summary>
	public int cbSortSkillOrbMaterial(infoSkillOrb a, infoSkillOrb b)
	{
		bool aValid = cbCheckMaterial(a);
		bool bValid = cbCheckMaterial(b);
		if (aValid && !bValid)
		{
			return -1;
		}
		if (!aValid && bValid)
		{
			return 1;
		}
		return 0;
	}

	/// <summary>
	/// An orb is a valid material only when CanSkillBuildup holds and it is neither socketed (equip
	/// above 0) nor marked favorite.
	/// </summary>
	private bool cbCheckMaterial(infoSkillOrb info)
	{
		if (info == null)
		{
			return false;
		}
		if (m_SelectSkillUnique == null)
		{
			return false;
		}
		if (!euiBuildupUtil.CanSkillBuildup(info, m_SelectSkillUnique))
		{
			return false;
		}
		if (info.equip > 0)
		{
			return false;
		}
		if (info.favorite > 0)
		{
			return false;
		}
		return true;
	}

	public int cbSortSkillOrbSet(infoSkillOrb a, infoSkillOrb b)
	{
		bool aValid = cbCheckSet(a);
		bool bValid = cbCheckSet(b);
		if (aValid && !bValid)
		{
			return -1;
		}
		if (!aValid && bValid)
		{
			return 1;
		}
		return 0;
	}

	private bool cbCheckSet(infoSkillOrb info)
	{
		if (info == null)
		{
			return false;
		}
		if (m_SelectEquipmentUnique == null)
		{
			return false;
		}
		if (!info.isWeapon)
		{
			return false;
		}
		// An orb sitting in slot 0 of its weapon cannot be chosen. Orbs in other slots stay valid,
		// since ExecSkillSet removes them from their old weapon first.
		if (info.equip > 0)
		{
			infoEquipmentUnique equipmentWeapon = SingletonMonoBehaviour<dbUser>.instance.GetEquipmentWeapon(null, info.equip);
			infoSkillOrb skill = equipmentWeapon.GetSkill(null, 0);
			if (skill != null && skill.uniqueId == info.uniqueId)
			{
				return false;
			}
		}
		// Equipment category is restricted only when the trigger skill sets it above 0.
		if (info.mTriggerSkill != null && info.mTriggerSkill.equipmentCategory > 0 && m_SelectEquipmentUnique.mEquipment.category != info.mTriggerSkill.equipmentCategory)
		{
			return false;
		}
		if (m_selectSkillSlotNo < 0)
		{
			return false;
		}
		if (m_SelectEquipmentUnique.GetSkillSlotCategory(m_selectSkillSlotNo) != info.uniqueCategory)
		{
			return false;
		}
		// The slot rank must be at least the orb's skill rank. For example, a rank 3 slot rejects
		// a rank 4 orb, and an orb with neither trigger nor passive data is rejected.
		if (info.mTriggerSkill != null)
		{
			if (m_SelectEquipmentUnique.GetSkillSlotRank(m_selectSkillSlotNo) < info.mTriggerSkill.skillRank)
			{
				return false;
			}
		}
		else
		{
			if (info.mPassiveSkill == null)
			{
				return false;
			}
			if (m_SelectEquipmentUnique.GetSkillSlotRank(m_selectSkillSlotNo) < info.mPassiveSkill.skillRank)
			{
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// Stops slot animators so they don't fight the tweens, clones the selected slot and fades
	/// every detail widget to 0 over 0.4 seconds. After 0.2 seconds it moves the clone to y -125,
	/// and 0.2 seconds later it sets up the material view. After another 0.1 seconds it hides the
	/// detail view, snaps the alphas back instantly, re-enables the animators and changes state.
	/// </summary>
	private IEnumerator StartChangeScene()
	{
		DispOffSetupPopup();
		float to_alpha = 0f;
		float alpha_duration = 0.4f;
		float alpha_duration_wait = 0.2f;
		float move_duration = 0.3f;
		for (int i = 0; i <= 5; i++)
		{
			Transform trans = m_equipDetail.GetTransformSkill(i);
			if (!(trans == null))
			{
				Animator anim = trans.GetComponent<Animator>();
				if (!(anim == null))
				{
					anim.enabled = false;
				}
			}
		}
		Transform skillTrans = m_equipDetail.GetTransformSkill(m_selectSkillSlotNo);
		Vector3 skill_pos = skillTrans.position;
		// Dividing by the lossy scale on each axis turns the world position into UI units. For
		// example, world x 0.5 under scale 0.0025 gives 200.
		skill_pos.x /= skillTrans.lossyScale.x;
		skill_pos.y /= skillTrans.lossyScale.y;
		skill_pos.z /= skillTrans.lossyScale.z;
		Vector3 vec = m_offset.transform.localPosition - skill_pos;
		GameObject slot = CreateSkillSlot(m_selectSkillSlotNo, vec.y, false, true);
		uiUtil.SetActive(skillTrans, false);
		List<TweenAlpha> TweenAlphaList = new List<TweenAlpha>();
		UIWidget[] components = m_equipDetail.transform.GetComponents<UIWidget>();
		foreach (UIWidget w in components)
		{
			TweenAlphaList.Add(TweenAlpha.Begin(w.gameObject, alpha_duration, to_alpha));
		}
		// This second pass includes inactive children, so hidden widgets also end at alpha 0.
		components = m_equipDetail.transform.GetComponentsInChildren<UIWidget>(true);
		foreach (UIWidget w in components)
		{
			TweenAlphaList.Add(TweenAlpha.Begin(w.gameObject, alpha_duration, to_alpha));
		}
		yield return new WaitForSeconds(alpha_duration_wait);
		TweenPosition.Begin(slot, move_duration, new Vector3(0f, -125f, 0f));
		yield return new WaitForSeconds(0.2f);
		SetupSelectMatSkill(true);
		yield return new WaitForSeconds(0.1f);
		m_equipDetail.DispOff();
		foreach (TweenAlpha item in TweenAlphaList)
		{
			// A zero duration makes PlayReverse restore full alpha at once, so the detail view is
			// opaque the next time it shows.
			item.duration = 0f;
			item.PlayReverse();
		}
		for (int i = 0; i <= 5; i++)
		{
			Transform trans = m_equipDetail.GetTransformSkill(i);
			if (!(trans == null))
			{
				Animator anim = trans.GetComponent<Animator>();
				if (!(anim == null))
				{
					anim.enabled = true;
				}
			}
		}
		ChangeState(STATE.SKILL_BUILDUP_SELECT_MAT_SKILL);
		coroutineChangeScene = null;
	}

	/// <summary>
	/// Fills bParam[0] with the before state and bParam[1] with the after state, with exp relative
	/// to the start of the level. GetExp(level) is the cumulative threshold. For example, with
	/// thresholds 100 and 250, exp 130 plus 150 gives before exp 30 of 100..250 and an after total
	/// of 280. The array needs at least two entries.
	/// </summary>
	private static void CreateBuildupParam(ref buildupParam[] bParam, infoSkillOrb info_equip_before, int add_exp, infoSkillOrb info_equip_after = null)
	{
		int beforeMinExp = info_equip_before.mExp.GetExp(info_equip_before.level);
		int beforeMaxExp = info_equip_before.mExp.GetExp(info_equip_before.level + 1);
		int beforeExp = info_equip_before.exp - beforeMinExp;
		int afterTotalExp = info_equip_before.exp + add_exp;
		int afterLevel = info_equip_before.mExp.GetLevel(afterTotalExp);
		// A server-side after orb overrides the predicted level, and below it the predicted exp.
		if (info_equip_after != null)
		{
			afterLevel = info_equip_after.level;
		}
		int maxLevel = ((info_equip_before.mTriggerSkill != null) ? info_equip_before.mTriggerSkill.maxLv : info_equip_before.mPassiveSkill.maxLv);
		bool maxlv = false;
		// At the level cap, total exp is clamped to the cap's threshold, so the after exp becomes
		// 0 and both entries get maxlv true.
		if (afterLevel >= maxLevel)
		{
			afterLevel = maxLevel;
			afterTotalExp = info_equip_before.mExp.GetExp(afterLevel);
			maxlv = true;
		}
		int afterMinExp = info_equip_before.mExp.GetExp(afterLevel);
		int afterMaxExp = info_equip_before.mExp.GetExp(afterLevel + 1);
		int afterExp = afterTotalExp - afterMinExp;
		if (info_equip_after != null)
		{
			afterExp = info_equip_after.exp - afterMinExp;
		}
		if (bParam[0] == null)
		{
			bParam[0] = new buildupParam();
		}
		bParam[0].exp = beforeExp;
		bParam[0].min_exp = beforeMinExp;
		bParam[0].max_exp = beforeMaxExp;
		bParam[0].level = info_equip_before.level;
		bParam[0].maxlv = maxlv;
		if (bParam[1] == null)
		{
			bParam[1] = new buildupParam();
		}
		bParam[1].exp = afterExp;
		bParam[1].min_exp = afterMinExp;
		bParam[1].max_exp = afterMaxExp;
		bParam[1].level = afterLevel;
		bParam[1].maxlv = maxlv;
	}

	private static void UpdateExpGauge(buildupParam[] buildupParam, euiGaugeAnimator gaugeAnimator, bool first = false)
	{
		// The gauge keeps the before level's range. On a level-up it fills to the full range
		// instead of showing the after exp. For example, with range 150 and a higher after level,
		// it animates from the before exp to 150.
		int gaugeEnd = buildupParam[1].exp;
		int gaugeRange = buildupParam[0].max_exp - buildupParam[0].min_exp;
		gaugeEnd = ((buildupParam[1].level > buildupParam[0].level) ? gaugeRange : gaugeEnd);
		// The animation is skipped when nothing changed, unless first forces the initial draw.
		if (!gaugeAnimator.IsNoChange(gaugeEnd, gaugeRange) || first)
		{
			gaugeAnimator.SetValue(buildupParam[0].exp, false, gaugeRange);
			gaugeAnimator.SetValue(gaugeEnd, true, gaugeRange);
		}
	}

	private static void UpdateParamLabel(euiBaseCommon common, infoSkillOrb baseSkill, bool selectMat, string transOfsName, int beforeLv, int afterLv)
	{
		// After values show when a material is selected or the level rises, and the after level
		// turns green only on a level-up. The "num" and "max" inserts must be set before each
		// SetMsg call that uses them.
		bool isLevelUp = afterLv > beforeLv;
		bool showAfter = selectMat || isLevelUp;
		int maxLv = ((baseSkill.mTriggerSkill != null) ? baseSkill.mTriggerSkill.maxLv : baseSkill.mPassiveSkill.maxLv);
		SingletonMonoBehaviour<msgMng>.instance.InsertMsg("num", beforeLv);
		SingletonMonoBehaviour<msgMng>.instance.InsertMsg("max", maxLv);
		common.SetMsg(transOfsName + "BuildupLv1", "SYS_NUM_2");
		SingletonMonoBehaviour<msgMng>.instance.InsertMsg("num", afterLv);
		SingletonMonoBehaviour<msgMng>.instance.InsertMsg("max", maxLv);
		common.SetMsg(transOfsName + "BuildupLv2", "SYS_NUM_2", (!isLevelUp) ? Color.white : Color.green);
		common.SetTransActive(transOfsName + "BuildupLvArrow", showAfter);
		common.SetTransActive(transOfsName + "BuildupLv2", showAfter);
		// Trigger skills show up to three rows from GetSkillParamLabel. A row with an empty title
		// is hidden, and the after text turns green when it differs from the before text.
		if (baseSkill.mTriggerSkill != null || baseSkill.IsAddTriggerSkill())
		{
			string[,] skillParamLabel = GetSkillParamLabel(baseSkill, beforeLv, afterLv);
			string[] rowNames = new string[3] { "A", "B", "C" };
			for (int i = 0; i < 3; i++)
			{
				Transform titleTrans = common.GetTransform(transOfsName + "BuildupParam" + rowNames[i] + "Title");
				Transform beforeTrans = common.GetTransform(transOfsName + "BuildupParam" + rowNames[i] + "1");
				Transform arrowTrans = common.GetTransform(transOfsName + "BuildupParam" + rowNames[i] + "Arrow");
				Transform afterTrans = common.GetTransform(transOfsName + "BuildupParam" + rowNames[i] + "2");
				string titleText = skillParamLabel[i, 0];
				bool rowVisible;
				if (!string.IsNullOrEmpty(titleText))
				{
					string beforeText = skillParamLabel[i, 1];
					string afterText = skillParamLabel[i, 2];
					uiUtil.SetLabelMsg(titleTrans, titleText);
					uiUtil.SetLabelMsg(beforeTrans, beforeText);
					uiUtil.SetLabelMsg(afterTrans, afterText);
					uiUtil.SetLabelColor(afterTrans, (afterText.CompareTo(beforeText) == 0) ? Color.white : Color.green);
					rowVisible = true;
				}
				else
				{
					rowVisible = false;
				}
				uiUtil.SetActive(titleTrans, rowVisible);
				uiUtil.SetActive(beforeTrans, rowVisible);
				uiUtil.SetActive(arrowTrans, rowVisible && showAfter);
				uiUtil.SetActive(afterTrans, rowVisible && showAfter);
			}
		}
		else
		{
			// Additive values are floored. Rate values are shown as 100 minus the rounded percent,
			// so a rate of 0.85 shows as "15 %".
			bool isValueAdd = baseSkill.mPassiveSkill.IsValueAdd();
			float beforeValue;
			float afterValue;
			if (isValueAdd)
			{
				beforeValue = Mathf.FloorToInt(baseSkill.mPassiveSkill.GetValueAddWithLevel(beforeLv));
				afterValue = Mathf.FloorToInt(baseSkill.mPassiveSkill.GetValueAddWithLevel(afterLv));
			}
			else
			{
				beforeValue = 100f - (float)Mathf.RoundToInt(baseSkill.mPassiveSkill.GetValueRateWithLevel(beforeLv) * 100f);
				afterValue = 100f - (float)Mathf.RoundToInt(baseSkill.mPassiveSkill.GetValueRateWithLevel(afterLv) * 100f);
			}
			// The title key ends in two digits. For example, content 3 gives
			// "SYS_SKILL_PARAM_P_03".
			string titleKey = "SYS_SKILL_PARAM_P_" + baseSkill.mPassiveSkill.content.ToString("00");
			common.SetMsg(transOfsName + "BuildupParamATitle", titleKey);
			SingletonMonoBehaviour<msgMng>.instance.InsertMsg("num", string.Concat(beforeValue, (!isValueAdd) ? " %" : string.Empty));
			common.SetMsg(transOfsName + "BuildupParamA1", "SYS_NUM_3");
			SingletonMonoBehaviour<msgMng>.instance.InsertMsg("num", string.Concat(afterValue, (!isValueAdd) ? " %" : string.Empty));
			common.SetMsg(transOfsName + "BuildupParamA2", "SYS_NUM_3", (beforeValue == afterValue) ? Color.white : Color.green);
			common.SetTransActive(transOfsName + "BuildupParamAArrow", showAfter);
			common.SetTransActive(transOfsName + "BuildupParamA2", showAfter);
			// Passive skills show one row only, so rows B and C are always hidden.
			common.SetTransActive(transOfsName + "BuildupParamBTitle", false);
			common.SetTransActive(transOfsName + "BuildupParamB1", false);
			common.SetTransActive(transOfsName + "BuildupParamB2", false);
			common.SetTransActive(transOfsName + "BuildupParamBArrow", false);
			common.SetTransActive(transOfsName + "BuildupParamCTitle", false);
			common.SetTransActive(transOfsName + "BuildupParamC1", false);
			common.SetTransActive(transOfsName + "BuildupParamC2", false);
			common.SetTransActive(transOfsName + "BuildupParamCArrow", false);
		}
	}
}
