/*
 * Shows a production confirmation panel for one recipe: product name, time and details, up to
 * three material rows with owned and needed counts, and a create button that is disabled with a
 * warning balloon when production is blocked. Loading runs in stages. PreLoad registers the two UI
 * assets. Load queues icon loads and then instantiates the assets. Setup waits for both, fills the
 * panel and plays its open animation. Recipe must be set before Load, which uses it without a null
 * check. Pressing create hands production to the base scene and then runs a timed close, whose
 * coroutine field also blocks repeated presses.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class euiBaseListItemShort : euiBaseCommon
{
	private const string AB_PRODUCE_SHORT = "Pro_Short3";
	private const string AB_WARNING_BALOON = "Alchemy_Gold_Fail";
	/// <summary>
	/// baseMng and EuiBase look these scenes up from nguiMng on first access and cache them; a null
	/// result is looked up again on the next access.
	/// </summary>
	private BaseMng m_baseMng;
	private euiBase m_euiBase;
	private EarthUIButton m_co_ReturnButton;
	private EarthUIButton[] m_co_gemBtn = new EarthUIButton[3];
	private EarthUIButton m_co_CreateButton;
	public Transform m_tra_ProductIcon;
	private string m_plant_id;
	private int m_slot_no;
	private entityRecipe m_Recipe;
	/// <summary>
	/// One icon per material slot, at index material number minus one; an entry stays null when the
	/// recipe has no material in that slot.
	/// </summary>
	private euiBaseIconItem[] m_matPanel = new euiBaseIconItem[3];
	private euiBaseIconItem m_proPanel;
	private GameObject m_go_ShortUI;
	private GameObject m_go_WarningBalloon;
	private Transform m_backBtn;
	/// <summary>
	/// Holds the close-animation coroutine while it runs; UICloseAnim clears it at the end, and
	/// OnTouchButtonOK ignores presses while it is non-null.
	/// </summary>
	public IEnumerator m_closeAnimCor;
	private BaseMng baseMng
	{
		get
		{
			if (this.m_baseMng == null)
			{
				this.m_baseMng = SingletonMonoBehaviour<nguiMng>.instance.GetScene<BaseMng>();
			}
			return this.m_baseMng;
		}
	}
	private euiBase EuiBase
	{
		get
		{
			if (this.m_euiBase == null)
			{
				this.m_euiBase = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiBase>();
			}
			return this.m_euiBase;
		}
	}
	public string PlantID
	{
		get
		{
			return this.m_plant_id;
		}
		set
		{
			this.m_plant_id = value;
		}
	}
	public int SlotNo
	{
		get
		{
			return this.m_slot_no;
		}
		set
		{
			this.m_slot_no = value;
		}
	}
	public entityRecipe Recipe
	{
		get
		{
			return this.m_Recipe;
		}
		set
		{
			this.m_Recipe = value;
		}
	}
	private void OnDestroy()
	{
		if (this.m_co_gemBtn != null)
		{
			this.m_co_gemBtn = null;
		}
	}
	protected override void PreLoad()
	{
		// The same two constants are matched against the instantiated object names in
		// SetupObjectProc and RefreshObjectProc, so they must agree with the asset object names.
		Resources.EntryLoadObject(euiBaseListItemShort.AB_PRODUCE_SHORT, 40);
		Resources.EntryLoadObject(euiBaseListItemShort.AB_WARNING_BALOON, 40);
	}
	protected override void Load()
	{
		string matItemId = string.Empty;
		int matCount = 0;
		entityRecipe recipe = this.Recipe;
		// Material numbers run 1 to 3; an empty item id from GetMatData means the slot is unused
		// and no icon is queued for it.
		for (int i = 1; i <= 3; i++)
		{
			recipe.GetMatData(i, ref matItemId, ref matCount);
			if (!string.IsNullOrEmpty(matItemId))
			{
				this.m_matPanel[i - 1] = Instances.EntryLoadIcon(matItemId, 10);
			}
		}
		this.m_proPanel = Instances.EntryLoadIcon(recipe.ProductItemId, 40);
		// Until the preloaded assets are ready, return without changing State, so the assets are
		// not instantiated and SETUP is not entered from here.
		if (!Resources.IsLoadCompleted())
		{
			return;
		}
		base.StartCoroutine(base.EntryObject(new euiBaseCommon.BaseObject(), euiBaseListItemShort.AB_PRODUCE_SHORT, true));
		base.StartCoroutine(base.EntryObject(new euiBaseCommon.BaseObject(), euiBaseListItemShort.AB_WARNING_BALOON, true));
		this.State = euiBaseCommon.BASE_UI_STATE.SETUP;
	}
	protected override void RemoveProc()
	{
		// Frees the icons queued in Load and stops a pending close animation, so it cannot hide
		// the panel after removal.
		Instances.Unload();
		if (this.m_closeAnimCor != null)
		{
			CoroutineMng.Stop(this.m_closeAnimCor);
			this.m_closeAnimCor = null;
		}
		this.Play = false;
	}
	protected override void Setup()
	{
		// SetupProShort needs m_go_ShortUI and m_go_WarningBalloon, which SetupObjectProc fills,
		// and the icons queued in Load; until both checks pass the method returns and State stays
		// SETUP.
		if (!base.IsCompleteSetupObject())
		{
			return;
		}
		if (!Instances.IsLoadCompleted())
		{
			return;
		}
		this.SetupProShort();
		this.Refresh();
		this.SetActiveAll(true);
		base.PlayAnimAll("open");
		this.State = euiBaseCommon.BASE_UI_STATE.UPDATE;
	}
	public override void Refresh()
	{
		this.RefreshObjct();
	}
	public override void UIDispOff()
	{
		if (base.IsDisp())
		{
			base.PlayAnimAll("close");
		}
	}
	/// <summary>
	/// Waits waitTime seconds, plays the close animation, waits 0.5 seconds more, then hides the
	/// panel; with the 0.5 passed from OnTouchButtonOK the panel hides about one second after the
	/// press. The field is cleared even when the panel was not displayed, so the create button
	/// responds again.
	/// </summary>
	public IEnumerator UICloseAnim(float waitTime)
	{
		if (base.IsDisp())
		{
			yield return new WaitForSeconds(waitTime);
			this.UIDispOff();
			yield return new WaitForSeconds(0.5f);
			this.SetVisible(false);
		}
		this.m_closeAnimCor = null;
	}
	public override void SetupObjectProc(euiBaseCommon.BaseObject base_obj)
	{
		// Each asset object is set up once; m_setup marks it done, and RefreshObjectProc only acts
		// on objects already marked.
		if (base_obj.m_setup)
		{
			return;
		}
		switch (base_obj.m_go.name)
		{
		case euiBaseListItemShort.AB_PRODUCE_SHORT:
			this.SetupObjectProc_ProShort(base_obj);
			uiUtil.ResetfAlpha(base_obj.m_anim.transform, "idle_out");
			break;
		case euiBaseListItemShort.AB_WARNING_BALOON:
			this.SetupObjectProc_WarningBalloon(base_obj);
			break;
		}
		base_obj.m_setup = true;
	}
	/// <summary>
	/// Re-applies the same per-object setup as SetupObjectProc, which deactivates the object again
	/// and, for the balloon, resets its position and scale.
	/// </summary>
	public override void RefreshObjectProc(euiBaseCommon.BaseObject base_obj)
	{
		if (!base_obj.m_setup)
		{
			return;
		}
		string name = base_obj.m_go.name;
		if (name != null)
		{
			if (!(name == euiBaseListItemShort.AB_PRODUCE_SHORT))
			{
				if (name == euiBaseListItemShort.AB_WARNING_BALOON)
				{
					this.SetupObjectProc_WarningBalloon(base_obj);
				}
			}
			else
			{
				this.SetupObjectProc_ProShort(base_obj);
			}
		}
	}
	private void SetupObjectProc_ProShort(euiBaseCommon.BaseObject base_obj)
	{
		if (base_obj == null)
		{
			return;
		}
		this.m_go_ShortUI = base_obj.m_go;
		this.m_go_ShortUI.SetActive(false);
	}
	private void SetupObjectProc_WarningBalloon(euiBaseCommon.BaseObject base_obj)
	{
		if (base_obj == null)
		{
			return;
		}
		this.m_go_WarningBalloon = base_obj.m_go;
		this.m_go_WarningBalloon.SetActive(false);
		this.m_go_WarningBalloon.transform.localPosition = new Vector3(0f, 100f);
		this.m_go_WarningBalloon.transform.localScale = new Vector3(2f, 2f);
	}
	private void SetupProShort()
	{
		entityRecipe recipe = this.Recipe;
		if (recipe == null)
		{
			return;
		}
		// canProduce means production is possible, canReserve means the slot can take a
		// reservation, and isFull means the recipe is full. The warning text is chosen from these
		// values later, so canReserve and isFull keep their defaults when materials are short.
		bool canProduce = true;
		bool canReserve = true;
		bool isFull = false;
		string matItemId = null;
		// Anchors the panel to the bottom edge: half the screen height in UI units, negated. For
		// example, screenHeight 1280 with screenScale 2 gives 1280 / 2 / 2 = 320, so y = -320.
		float bottomY = uiUtil.screenHeight / euiLayoutBase.screenScale / 2f * -1f;
		this.m_go_ShortUI.transform.localPosition = new Vector3(0f, bottomY, 0f);
		// Opening the recipe clears its new mark, then the base list and every plant's new-recipe
		// indicator are updated to match.
		if (SingletonMonoBehaviour<dbRecipe>.instance.IsNew(recipe.id))
		{
			SingletonMonoBehaviour<dbRecipe>.instance.ResetNew(recipe.id);
			euiBase scene = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiBase>();
			if (scene != null)
			{
				scene.UpdateListDark();
			}
			if (this.baseMng != null)
			{
				this.baseMng.UpdatePlantNewRecipeAll();
			}
		}
		// Guarded by the null check, so the back handler is added on the first call only.
		if (this.m_co_ReturnButton == null)
		{
			this.m_backBtn = this.m_go_ShortUI.transform.FindChild("Offset/Button_Back");
			this.m_co_ReturnButton = euiButton.AddTouchEvent(this.m_backBtn.gameObject, EarthUIButton.Trigger.OnClick, new EarthUIButton.TouchAction(this.OnTouchButtonBack));
			euiButton.SetBackButton(this.m_co_ReturnButton.transform);
		}
		this.SetupProduct(this.m_go_ShortUI, this.Recipe);
		// Each slot's owned count is compared with the needed count, and any shortage clears
		// canProduce. An unused slot passes 0 and 0 to SetupMat, which hides its row. For example,
		// needing 5 with 3 owned shows the count in red and blocks production.
		for (int i = 1; i <= 3; i++)
		{
			int haveCount = 0;
			int needCount = 0;
			recipe.GetMatData(i, ref matItemId, ref needCount);
			if (!string.IsNullOrEmpty(matItemId))
			{
				haveCount = SingletonMonoBehaviour<dbUser>.instance.CountItem(matItemId);
				if (haveCount < needCount)
				{
					canProduce = false;
				}
			}
			this.SetupMat(this.m_go_ShortUI, i, haveCount, needCount, matItemId, ref this.m_co_gemBtn[i - 1]);
		}
		// Reservation and fullness are checked only when materials suffice; a refused reservation
		// or a full recipe then also blocks production.
		if (canProduce)
		{
			canReserve = SingletonMonoBehaviour<dbPlantUser>.instance.IsPossibleReserve(this.SlotNo);
			isFull = this.Recipe.IsFull();
			canProduce = (canReserve && !isFull);
		}
		// The create button, its enabled state and the warning balloon are set only when the
		// button is first created, so canProduce from that first call decides them.
		if (this.m_co_CreateButton == null)
		{
			this.m_co_CreateButton = euiButton.AddTouchEvent(this.m_go_ShortUI.transform.FindChild("Offset/Button_Break").gameObject, EarthUIButton.Trigger.OnClick, new EarthUIButton.TouchAction(this.OnTouchButtonOK));
			euiBaseCommon.SetButtonValid(this.m_go_ShortUI.transform.FindChild("Offset/Button_Break"), euiButton.eType.Yellow, canProduce, true);
			if (!canProduce)
			{
				Transform createBtn = this.m_co_CreateButton.transform;
				uiUtil.SetParent(this.m_go_WarningBalloon.transform, createBtn);
				uiUtil.SetActive(createBtn, true);
				string warningMsgId;
				// A refused reservation gives label 01 ahead of a full recipe, which gives 02 for
				// accessories and 03 otherwise; with neither, the block came from missing
				// materials and label 04 is used.
				if (!canReserve)
				{
					warningMsgId = "SYS_PRODUCT_WARNING_LABEL_01";
				}
				else if (isFull)
				{
					if (this.Recipe.GetCategory() == dbRecipe.CATEGORY.ACCESSORY)
					{
						warningMsgId = "SYS_PRODUCT_WARNING_LABEL_02";
					}
					else
					{
						warningMsgId = "SYS_PRODUCT_WARNING_LABEL_03";
					}
				}
				else
				{
					warningMsgId = "SYS_PRODUCT_WARNING_LABEL_04";
				}
				uiUtil.SetLabelMsg(this.m_go_WarningBalloon.transform, "Img_comment/Label", warningMsgId);
			}
		}
	}
	/// <summary>
	/// Returns without changes when the recipe has no product id or either label is missing.
	/// Equipment shows up to two parameters and its initial skills, with the owned count taken over
	/// all equipment items; other products show a description and the owned count of that one item.
	/// </summary>
	private void SetupProduct(GameObject go, entityRecipe recipe)
	{
		if (recipe == null || string.IsNullOrEmpty(recipe.ProductItemId))
		{
			return;
		}
		Transform nameLabel = go.transform.FindChild("Offset/Name Label");
		Transform timeLabel = go.transform.FindChild("Offset/Time_Offset/Time Label");
		if (nameLabel == null || timeLabel == null)
		{
			return;
		}
		string productItemId = recipe.ProductItemId;
		bool isEquipment = Earth.Item.IsEquipment(recipe.ProductId);
		int haveCount = 0;
		string haveHeadMsgId = null;
		Transform root = go.transform;
		uiUtil.SetLabelMsg(nameLabel, Earth.Item.GetNameMsgId(productItemId));
		uiUtil.SetUILabelTimeSpan(timeLabel, recipe.time, 0, false);
		uiUtil.SetActive(root, "Offset/Time_Offset2", false);
		if (isEquipment)
		{
			haveHeadMsgId = "SYS_PRODUCT_COMF_LABEL_01";
			Transform paramOffset = root.FindChild("Offset/Dtl_Offset/Param_Offset");
			if (paramOffset != null)
			{
				haveCount = SingletonMonoBehaviour<dbUser>.instance.GetItemCategoryCnt(eITEMCATEGORY.EQUIPMENT);
				entityEquipment equipment = SingletonMonoBehaviour<dbEquipment>.instance.Get(Earth.Item.GetItemId(recipe.ProductId));
				string mainParamMsgId = null;
				string topParamMsgId = null;
				int mainParamValue = 0;
				int topParamValue = 0;
				// Skills fill from index 0. The loop below stops at the first empty id, and the
				// nulls written after the last possible skill for each part end it there. A weapon
				// with skill ids A, B and empty yields the names of A and B, each followed by a
				// newline.
				string[] skillIds = new string[6];
				string skillText = string.Empty;
				if (equipment != null)
				{
					if (equipment.position == eEQUIPMENT_PART.WEAPON)
					{
						entityEquipmentWeapon weapon = SingletonMonoBehaviour<dbEquipmentWeapon>.instance.Get(recipe.ProductId);
						if (weapon != null)
						{
							equipment.GetMainParameter(ref mainParamMsgId, ref mainParamValue);
							equipment.GetTopParameter(ref topParamMsgId, ref topParamValue);
							skillIds[0] = weapon.initialSkillId[0];
							skillIds[1] = weapon.initialSkillId[1];
							skillIds[2] = weapon.initialSkillId[2];
						}
						skillIds[3] = null;
					}
					else
					{
						entityEquipmentProtectors protector = SingletonMonoBehaviour<dbEquipmentProtectors>.instance.Get(recipe.ProductId, equipment.position);
						if (protector != null)
						{
							equipment.GetMainParameter(ref mainParamMsgId, ref mainParamValue);
							equipment.GetTopParameter(ref topParamMsgId, ref topParamValue);
							skillIds[0] = protector.initialSkillId;
							skillIds[1] = protector.initialSkillId2;
						}
						skillIds[2] = null;
						skillIds[3] = null;
					}
					for (int i = 0; i < skillIds.Length; i++)
					{
						if (string.IsNullOrEmpty(skillIds[i]))
						{
							break;
						}
						string nameMsgId = Earth.Item.GetNameMsgId(skillIds[i]);
						skillText = skillText + SingletonMonoBehaviour<msgMng>.instance.GetMsg(nameMsgId) + "\n";
					}
				}
				// Each row is hidden when its message id is empty, so a missing equipment, weapon
				// or protector entry leaves the rows hidden and the values at 0.
				uiUtil.SetActive(paramOffset, "Param1", !string.IsNullOrEmpty(mainParamMsgId));
				uiUtil.SetLabelMsg(paramOffset, "Param1/Head Label", mainParamMsgId);
				uiUtil.SetLabelNum(paramOffset, "Param1/Num Label", mainParamValue);
				uiUtil.SetActive(paramOffset, "Param2", !string.IsNullOrEmpty(topParamMsgId));
				uiUtil.SetLabelMsg(paramOffset, "Param2/Head Label", topParamMsgId);
				uiUtil.SetLabelNum(paramOffset, "Param2/Num Label", topParamValue);
				uiUtil.SetActive(paramOffset, "Skill", !string.IsNullOrEmpty(skillText));
				uiUtil.SetLabelText(paramOffset, "Skill/Head Label", skillText);
			}
		}
		else
		{
			string exHeadMsgId;
			string exMsgId = null;
			haveHeadMsgId = "SYS_PRODUCT_COMF_LABEL_02";
			Transform exOffset = root.FindChild("Offset/Dtl_Offset/Ex_Offset");
			if (exOffset != null)
			{
				// Categories up to EXT_FOOD are the foods. Their description comes from the
				// food master, and every other item uses its id plus "_TEXT" as the message id.
				if (recipe.GetCategory() <= dbRecipe.CATEGORY.EXT_FOOD)
				{
					entityFoodMaster food = SingletonMonoBehaviour<dbFoodMaster>.instance.Get(productItemId);
					if (food != null)
					{
						exMsgId = food.invokeMsgId;
					}
					exHeadMsgId = "SYS_PRODUCT_COMF_LABEL_03";
				}
				else
				{
					exMsgId = productItemId + "_TEXT";
					exHeadMsgId = "SYS_PRODUCT_COMF_LABEL_04";
				}
				haveCount = SingletonMonoBehaviour<dbUser>.instance.CountItem(productItemId);
				uiUtil.SetLabelMsg(exOffset, "Head Label", exHeadMsgId);
				uiUtil.SetLabelMsg(exOffset, "Label", exMsgId);
			}
		}
		uiUtil.SetDepth(root, "Offset/Dtl_Offset/Have_Offset/Head Label", 50);
		uiUtil.SetLabelMsg(root, "Offset/Dtl_Offset/Have_Offset/Head Label", haveHeadMsgId);
		uiUtil.SetLabelNum(root, "Offset/Dtl_Offset/Have_Offset/Num Label", haveCount);
		// Exactly one of the two detail blocks is shown, matching isEquipment.
		uiUtil.SetActive(root, "Offset/Dtl_Offset/Param_Offset", isEquipment);
		uiUtil.SetActive(root, "Offset/Dtl_Offset/Ex_Offset", !isEquipment);
		if (this.m_proPanel != null)
		{
			Transform offset = go.transform.FindChild("Offset");
			if (offset != null)
			{
				uiUtil.SetParent(this.m_proPanel.gameObject, offset.gameObject);
			}
			this.m_proPanel.gameObject.name = "produceItemPanel";
			this.m_proPanel.transform.localPosition = new Vector3(-192f, 176f, 0f);
			this.m_proPanel.transform.localScale = new Vector3(0.9f, 0.9f, 0.9f);
			this.m_proPanel.dispSetting.dispName = false;
			this.m_proPanel.dispSetting.panelBackPaper = true;
			this.m_proPanel.SetTouchEvent(null, true);
			this.m_proPanel.SetTouchEventLong(null, true);
			this.m_proPanel.Disp();
			// Looked up only while unset, so a value already held is kept.
			if (this.m_tra_ProductIcon == null)
			{
				this.m_tra_ProductIcon = this.m_proPanel.transform.FindChild("Item_Panel2/Offset/Btn_Item/Icon_Item");
			}
		}
	}
	/// <summary>
	/// Fills material row no (1 to 3) under Offset/HeadN with the needed count, the owned count
	/// (red when short), the name and the icon from m_matPanel. A row with no item id is hidden.
	/// Returns the row Transform.
	/// </summary>
	private Transform SetupMat(GameObject go, int no, int have, int request, string item_id, ref EarthUIButton btn)
	{
		string headNo = no.ToString();
		Transform head = go.transform.FindChild("Offset/Head" + headNo);
		if (!string.IsNullOrEmpty(item_id))
		{
			uiUtil.SetLabelText(head, "Num Label1", request.ToString());
			if (request > have)
			{
				uiUtil.SetLabelColor(head, "Num Label2", Color.red);
			}
			else
			{
				uiUtil.SetLabelColor(head, "Num Label2", Color.white);
			}
			uiUtil.SetLabelText(head, "Num Label2", have.ToString());
			uiUtil.SetLabelMsg(head, "Name Label", item_id);
			int matIndex = no - 1;
			if (this.m_matPanel[matIndex] != null)
			{
				Transform offset = go.transform.FindChild("Offset");
				if (offset != null)
				{
					uiUtil.SetParent(this.m_matPanel[matIndex].gameObject, offset.gameObject);
				}
				// Rows stack downward 86 units apart: index 0 at y -14, index 1 at -100, index 2
				// at -186.
				this.m_matPanel[matIndex].transform.localPosition = new Vector3(-196f, -14f - (float)matIndex * 86f, 0f);
				this.m_matPanel[matIndex].transform.localScale = new Vector3(0.8f, 0.8f, 0.8f);
				this.m_matPanel[matIndex].dispSetting.touchEnable = false;
				this.m_matPanel[matIndex].SetTouchEvent(null, true);
				this.m_matPanel[matIndex].SetTouchEventLong(null, true);
				this.m_matPanel[matIndex].Disp();
			}
		}
		else
		{
			head.gameObject.SetActive(false);
		}
		return head;
	}
	public void OnTouchButtonBack(GameObject obj)
	{
		this.UICloseStart(false);
	}
	public override void OnFallThroughPress(bool isDown)
	{
		if (isDown)
		{
			return;
		}
	}
	public void OnTouchButtonOK(GameObject obj)
	{
		// Ignores the press while the base scene is missing, a production is already running or
		// the close animation is pending, so one panel cannot submit twice.
		if (this.EuiBase == null || this.EuiBase.IsProductExec() || this.m_closeAnimCor != null)
		{
			return;
		}
		// If the plant still holds completed products, the take-complete dialog is shown and
		// nothing is produced.
		if (SingletonMonoBehaviour<dbPlantUser>.instance.Get(this.PlantID).GetCompletedNum() > 0)
		{
			euiBase.DialogTakeComplete();
			return;
		}
		// The panel closes only when the base scene reports the production request succeeded,
		// starting the close after a 0.5 second wait.
		if (this.EuiBase.OnTouchButtonProductExecShort())
		{
			if (this.m_closeAnimCor != null)
			{
				CoroutineMng.Stop(this.m_closeAnimCor);
			}
			this.m_closeAnimCor = this.UICloseAnim(0.5f);
			CoroutineMng.Start(this.m_closeAnimCor);
		}
	}
}
