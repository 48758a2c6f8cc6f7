/// <summary>
/// Manages a set of item icon lists, one per recipe category slot, shown under tab buttons.
/// SetupList picks a slot range from the mode: MATERIAL uses slots 0 to 4, ACCESSORY slot 8, and
/// ACCESSORY2 or any other mode slots 5 to 7. For each slot it creates or refreshes a list whose
/// source returns that category's learned recipes, then opens the first slot with learned recipes.
/// After that, tab handlers route through DispEquipList, which shows one list, hides the rest and
/// treats a slot number as the category's integer value. Unload ends every list scene.
/// </summary>
public class euiProduceUtil
{
	/// <summary>
	/// m_iconListItem holds the current mode's lists in slot order starting at numSet, and
	/// m_iconListItemNow holds the one currently shown.
	/// </summary>
	public class TabList
	{
		public delegate void UpdateDispList();
		private eITEMCATEGORY				m_mode					= 0;
		private euiItemListFotter			m_listFooterUI			= null;
		private euiItemIconList				m_iconListItemNow		= null;
		private System.Collections.Generic.List<euiItemIconList>		m_iconListItem			= null;
		private UnityEngine.GameObject				m_go_List				= null;
		private UnityEngine.GameObject				m_anim_TabFood			= null;
		private UnityEngine.GameObject				m_anim_TabItem			= null;
		public UpdateDispList		m_cbUpdateDispList;
		public euiLadelFadeAnimControler			m_fadeControler;

		public		TabList()
		{
			// Capacity 6; at most five lists are created for one mode.
			m_iconListItem	= new System.Collections.Generic.List<euiItemIconList>(6);
			m_go_List		= null;
			m_anim_TabFood	= null;
			m_anim_TabItem	= null;
		}
		public euiItemIconList	CurrentList()
		{
			return m_iconListItemNow;
		}
		/// <summary>
		/// Ends each list's scene and empties the collection so the next SetupList creates lists
		/// again. m_iconListItemNow is left as it is.
		/// </summary>
		public void Unload()
		{
			if(m_iconListItem != null){
				foreach(euiItemIconList item in m_iconListItem)
				{
					item.EndScene();
				}
				m_iconListItem.Clear();
			}
			if(m_listFooterUI != null)
			{
				m_listFooterUI = null;
			}
		}
		/// <summary>
		/// The list root and tab events are bound only on the first call with a non-null goList;
		/// later calls update the mode, footer and lists. m_fadeControler must be set before lists
		/// are created, because each new list takes its GetAlpha.
		/// </summary>
		public void SetupList(
							  eITEMCATEGORY			mode,
							  UnityEngine.GameObject	goList,
							  euiItemListFotter		footer,
							  int						renderQueue,
							  euiIconItem.cbTouch		touch,
							  euiIconItem.cbTouch		longPress,
							  UpdateDispList			cbUpdateDispList = null)
		{
			if(goList == null)	return;
			float	startX		= 0;
			float	startY		= 0;
			int		numMax		= 0;
			int		numSet		= 0;
			float	listWidth	= 0.0f;

			m_listFooterUI	= footer;
			m_mode			= mode;

			//リストの初期化
			if(m_go_List == null)
			{
				m_go_List			= goList;
				SetupTabButtonEvent(m_go_List);
				SetupDispTab(m_mode);
				if(m_anim_TabFood == null)
					m_anim_TabFood	= uiUtil.FindGameObject( m_go_List.transform, "Offset/Tab_Food");
				if(m_anim_TabItem == null)
					m_anim_TabItem	= uiUtil.FindGameObject( m_go_List.transform, "Offset/Tab_Item");
			}

			// numSet is the first slot and numMax the number of slots. For example, MATERIAL
			// covers slots 0 to 4 at width 540, ACCESSORY only slot 8 at width 480, and ACCESSORY2
			// or any other mode slots 5 to 7 at width 540.
			switch(m_mode)
			{
				// アイテム装備
				case eITEMCATEGORY.ACCESSORY:
					numMax		= 1;
					numSet		= 8;
					listWidth	= 480.0f;
					break;
				// 食材補給
				case eITEMCATEGORY.MATERIAL:
					numMax		= 5;
					numSet		= 0;
					listWidth	= 540.0f;
					break;
				case eITEMCATEGORY.ACCESSORY2:
				default:
					numMax		= 3;
					numSet		= 5;
					listWidth	= 540.0f;
					break;
			}
			euiBaseCommon.GetListRectInfo(listWidth, 30, out startX, out startY);

			// Both arrays are indexed by slot: slot i gets source GetInfoListCate(i+1) and
			// callback tabCBs[i]. All nine entries are needed because slots run up to 8.
			euiItemIconList.GetInfoListFunc[]	listFuncs	= new euiItemIconList.GetInfoListFunc[9];
			listFuncs[0]	= this.GetInfoListCate1;
			listFuncs[1]	= this.GetInfoListCate2;
			listFuncs[2]	= this.GetInfoListCate3;
			listFuncs[3]	= this.GetInfoListCate4;
			listFuncs[4]	= this.GetInfoListCate5;
			listFuncs[5]	= this.GetInfoListCate6;
			listFuncs[6]	= this.GetInfoListCate7;
			listFuncs[7]	= this.GetInfoListCate8;
			listFuncs[8]	= this.GetInfoListCate9;

			tabCB[]	tabCBs	= new tabCB[9];
			tabCBs[0]		= this.OnTouchTab_FoodTab1;
			tabCBs[1]		= this.OnTouchTab_FoodTab2;
			tabCBs[2]		= this.OnTouchTab_FoodTab3;
			tabCBs[3]		= this.OnTouchTab_FoodTab4;
			tabCBs[4]		= this.OnTouchTab_FoodTab5;
			tabCBs[5]		= this.OnTouchTab_ToolTab1;
			tabCBs[6]		= this.OnTouchTab_ToolTab2;
			tabCBs[7]		= this.OnTouchTab_ToolTab3;
			tabCBs[8]		= this.OnTouchTab_AccessoryTab1;

			euiItemIconList		icon_list;
			// Starts at the first slot, so that tab opens when no category in the range has
			// learned recipes.
			int					lastDispListIdx		= numSet;
			bool				isSelectedList		= false;
			// New lists are created when the held count differs from numMax. Otherwise the held
			// lists, kept in slot order, are refreshed at index i - numSet.
			if(m_iconListItem.Count != numMax)
			{
				for(int i = numSet; i < numSet + numMax; ++i)
				{
					icon_list			= SingletonMonoBehaviour<nguiMng>.instance.AddScene<euiItemIconList>(renderQueue);

					icon_list.m_category		= m_mode;
					m_iconListItem.Add(icon_list);
					icon_list.m_msgNothing		= "レシピがありません";
					icon_list.m_panelBackPaper	= true;
					icon_list.SetListRectInfo(530.0f, startX, startY, 0);
					icon_list.SetUpdateCompleteCB(()=> {
														if(cbUpdateDispList != null){
															cbUpdateDispList();}
														});
					icon_list.m_getInfoListFunc		= listFuncs[i];

					icon_list.m_cbFadeAnimAlpha		= m_fadeControler.GetAlpha;
					icon_list.SetLongPressEventInfo(longPress);
					icon_list.SetTouchEventInfo(touch);
					icon_list.StartScene();
					icon_list.DispOff();
					// Named after the category whose integer value equals the slot.
					icon_list.name					= ((dbRecipe.CATEGORY)(i)).ToString();
					icon_list.StartUpdateItemList();

					// 覚えているレシピがある最初のリストを選択
					if(!isSelectedList && GetLearnedNum((dbRecipe.CATEGORY)i) > 0)
					{
						lastDispListIdx = i;
						isSelectedList	= true;
					}
				}
			}
			else
			{
				for(int i = numSet; i < numSet + numMax; ++i)
				{
					icon_list	= m_iconListItem[i - numSet];
					icon_list.StartUpdateItemList();

					if(!isSelectedList && GetLearnedNum((dbRecipe.CATEGORY)i) > 0)
					{
						lastDispListIdx = i;
						isSelectedList	= true;
					}
				}
			}

			m_cbUpdateDispList	= cbUpdateDispList;
			// Opening the chosen tab plays its animation and shows its list. The object passed is
			// null because no button was pressed. For example, MATERIAL with recipes learned only
			// in slot 2 invokes OnTouchTab_FoodTab3.
			tabCBs[lastDispListIdx](null);
		}
		/// <summary>
		/// The callback is stored for icons shown later and also applied at once to icons already
		/// shown.
		/// </summary>
		public void UpdateListDark(euiItemIconList.DispInCB callback)
		{
			if(m_iconListItem == null)	return;

			foreach(euiItemIconList item in m_iconListItem)
			{
				item.SetDsipInCB(callback);
				item.ActionToAllDispIcon(callback);
			}
		}
		/// <summary>
		/// Maps the category to its plant folder, then keeps learned recipes whose tabId text
		/// equals the category's integer in decimal (a value of 3 matches tabId "3"). Each kept
		/// product's item id is wrapped with a count of 1.
		/// </summary>
		private System.Collections.Generic.List<infoItem> GetInfoList(dbRecipe.CATEGORY category)
		{
			System.Collections.Generic.List<infoItem>	listInfo	= new System.Collections.Generic.List<infoItem>();
			string		folder;
			switch(category)
			{
			//料理
			case dbRecipe.CATEGORY.MEAT_EGG:
			case dbRecipe.CATEGORY.SEAFOOD:
			case dbRecipe.CATEGORY.RICE_BREAD_NOODLES:
			case dbRecipe.CATEGORY.SWEET_DRINK:
			case dbRecipe.CATEGORY.EXT_FOOD:
				folder		= "PLT_COOK";
				break;
			//アイテム
			case dbRecipe.CATEGORY.RECOVERY_TOOL:
			case dbRecipe.CATEGORY.SUPPORT_TOOL:
			case dbRecipe.CATEGORY.EXT_TOOL:
				folder		= "PLT_ITEM";
				break;
			//装備品
			case dbRecipe.CATEGORY.ACCESSORY:
			default:
				folder		= "PLT_ACCESSARY";
				break;
			}

			System.Collections.Generic.List<entityRecipe>	recipeList	= SingletonMonoBehaviour<dbRecipe>.instance.GetLearnedRecipe(folder);
			foreach(entityRecipe recipe in recipeList)
			{
				if(recipe.tabId != ((int)category).ToString())
					continue;
				
				var	info	= new infoItem(Earth.Item.GetItemId(recipe.ProductId), 1, null);
				if(info != null)
					listInfo.Add(info);
			}
			return	listInfo;
		}
		/// <summary>
		/// Uses the same folder mapping as GetInfoList but counts by GetCategory() instead of
		/// tabId. SetupList treats a nonzero count as the signal for the opening tab.
		/// </summary>
		private int		GetLearnedNum(dbRecipe.CATEGORY category)
		{
			string		folder;
			switch(category)
			{
			//料理
			case dbRecipe.CATEGORY.MEAT_EGG:
			case dbRecipe.CATEGORY.SEAFOOD:
			case dbRecipe.CATEGORY.RICE_BREAD_NOODLES:
			case dbRecipe.CATEGORY.SWEET_DRINK:
			case dbRecipe.CATEGORY.EXT_FOOD:
				folder		= "PLT_COOK";
				break;
			//アイテム
			case dbRecipe.CATEGORY.RECOVERY_TOOL:
			case dbRecipe.CATEGORY.SUPPORT_TOOL:
			case dbRecipe.CATEGORY.EXT_TOOL:
				folder		= "PLT_ITEM";
				break;
			//装備品
			case dbRecipe.CATEGORY.ACCESSORY:
			default:
				folder		= "PLT_ACCESSARY";
				break;
			}

			System.Collections.Generic.List<entityRecipe>	recipeList	= SingletonMonoBehaviour<dbRecipe>.instance.GetLearnedRecipe(folder);
			int	count	= 0;
			for(int i = 0, max = recipeList.Count; i < max; i++)
			{
				if(recipeList[i].GetCategory() == category)	count++;
			}
			return	count;
		}
		public System.Collections.Generic.List<infoItem> GetInfoListCate1()
		{
			return	GetInfoList(dbRecipe.CATEGORY.MEAT_EGG);
		}
		public System.Collections.Generic.List<infoItem> GetInfoListCate2()
		{
			return	GetInfoList(dbRecipe.CATEGORY.SEAFOOD);
		}
		public System.Collections.Generic.List<infoItem> GetInfoListCate3()
		{
			return	GetInfoList(dbRecipe.CATEGORY.RICE_BREAD_NOODLES);
		}
		public System.Collections.Generic.List<infoItem> GetInfoListCate4()
		{
			return	GetInfoList(dbRecipe.CATEGORY.SWEET_DRINK);
		}
		public System.Collections.Generic.List<infoItem> GetInfoListCate5()
		{
			return	GetInfoList(dbRecipe.CATEGORY.EXT_FOOD);
		}
		public System.Collections.Generic.List<infoItem> GetInfoListCate6()
		{
			return	GetInfoList(dbRecipe.CATEGORY.RECOVERY_TOOL);
		}
		public System.Collections.Generic.List<infoItem> GetInfoListCate7()
		{
			return	GetInfoList(dbRecipe.CATEGORY.SUPPORT_TOOL);
		}
		public System.Collections.Generic.List<infoItem> GetInfoListCate8()
		{
			return	GetInfoList(dbRecipe.CATEGORY.EXT_TOOL);
		}
		public System.Collections.Generic.List<infoItem> GetInfoListCate9()
		{
			return	GetInfoList(dbRecipe.CATEGORY.ACCESSORY);
		}

		/// <summary>
		/// MAX matches no slot because of the cate &lt; MAX check, so every list is hidden.
		/// m_iconListItemNow keeps the last list for ListDispResume.
		/// </summary>
		public void ListDispOff()
		{
			DispEquipList(dbRecipe.CATEGORY.MAX);
		}
		/// <summary>
		/// Shows the remembered list again, but only if it is still among the held lists.
		/// </summary>
		public void ListDispResume()
		{
			if(m_iconListItemNow == null)	return;
			for(int i = m_iconListItem.Count, j = 0; j < i; j++)
			{
				if(m_iconListItemNow == m_iconListItem[j])
					m_iconListItem[j].Disp();
			}
		}
		/// <summary>
		/// startIndex is the first slot of the range the category falls in, and the held lists are
		/// walked as slots from there. The list whose slot equals the category value is shown,
		/// becomes current and fires m_cbUpdateDispList; every other list is hidden. For example,
		/// with five food lists and a food category, slots 0 to 4 are checked and only the one
		/// matching the category value is shown.
		/// </summary>
		private void DispEquipList(dbRecipe.CATEGORY	cate)
		{
			if(m_iconListItem == null)	return;

			int				startIndex	= 0;
			if(cate <= dbRecipe.CATEGORY.EXT_FOOD)			startIndex	= 0;	// 食材
			else if(cate <= dbRecipe.CATEGORY.EXT_TOOL)		startIndex	= 5;	// 補給
			else if(cate <= dbRecipe.CATEGORY.ACCESSORY)	startIndex	= 8;	// 装備品
			else											startIndex	= 9;	// マテリアル

			int		curNum	= m_iconListItem.Count;
			int		setIdx	= 0;
			for(int i=startIndex; i<startIndex+curNum; ++i)
			{
				setIdx		= i-startIndex;
				if(i == (int)cate && cate < dbRecipe.CATEGORY.MAX)
				{
					m_iconListItem[setIdx].Disp();
					m_iconListItemNow	= m_iconListItem[setIdx];
					if(m_cbUpdateDispList != null)
						m_cbUpdateDispList();
				}
				else
				{
					m_iconListItem[setIdx].DispOff();
				}
			}
		}

		/// <summary>
		/// Signature shared by the tab handlers, so SetupList can open a tab by slot through
		/// tabCBs.
		/// </summary>
		private delegate void tabCB(UnityEngine.GameObject obj);

		// ボタンイベント追加
		private void SetupTabButtonEvent(UnityEngine.GameObject root)
		{
			// 食材タブ
			euiButton.AddTouchEvent(root.transform, "Offset/Tab_Food/SubTab1", EarthUIButton.Trigger.OnClick,  OnTouchTab_FoodTab1);
			// Buttons are bound only for the food and item sub-tabs; OnTouchTab_AccessoryTab1 is
			// reached only through tabCBs in SetupList.
			euiButton.AddTouchEvent(root.transform, "Offset/Tab_Food/SubTab2", EarthUIButton.Trigger.OnClick,  OnTouchTab_FoodTab2);
			euiButton.AddTouchEvent(root.transform, "Offset/Tab_Food/SubTab3", EarthUIButton.Trigger.OnClick,  OnTouchTab_FoodTab3);
			euiButton.AddTouchEvent(root.transform, "Offset/Tab_Food/SubTab4", EarthUIButton.Trigger.OnClick,  OnTouchTab_FoodTab4);
			euiButton.AddTouchEvent(root.transform, "Offset/Tab_Food/SubTab5", EarthUIButton.Trigger.OnClick,  OnTouchTab_FoodTab5);
			// 補給タブ
			euiButton.AddTouchEvent(root.transform, "Offset/Tab_Item/SubTab1", EarthUIButton.Trigger.OnClick,  OnTouchTab_ToolTab1);
			euiButton.AddTouchEvent(root.transform, "Offset/Tab_Item/SubTab2", EarthUIButton.Trigger.OnClick,  OnTouchTab_ToolTab2);
			euiButton.AddTouchEvent(root.transform, "Offset/Tab_Item/SubTab3", EarthUIButton.Trigger.OnClick,  OnTouchTab_ToolTab3);
		}

		// 食材サブタブ1
		private void OnTouchTab_FoodTab1(UnityEngine.GameObject obj)
		{
			// Each food tab hides the item tab group, plays its numbered animation on the food
			// group and shows its category's list.
			uiUtil.SetActive(m_anim_TabItem, false);
			uiUtil.PlayAnim(m_anim_TabFood, "Tab1");
			DispEquipList(dbRecipe.CATEGORY.MEAT_EGG);
		}
		// 食材サブタブ2
		private void OnTouchTab_FoodTab2(UnityEngine.GameObject obj)
		{
			uiUtil.SetActive(m_anim_TabItem, false);
			uiUtil.PlayAnim(m_anim_TabFood, "Tab2");
			DispEquipList(dbRecipe.CATEGORY.SEAFOOD);
		}
		// 食材サブタブ3
		private void OnTouchTab_FoodTab3(UnityEngine.GameObject obj)
		{
			uiUtil.SetActive(m_anim_TabItem, false);
			uiUtil.PlayAnim(m_anim_TabFood, "Tab3");
			DispEquipList(dbRecipe.CATEGORY.RICE_BREAD_NOODLES);
		}
		// 食材サブタブ4
		private void OnTouchTab_FoodTab4(UnityEngine.GameObject obj)
		{
			uiUtil.SetActive(m_anim_TabItem, false);
			uiUtil.PlayAnim(m_anim_TabFood, "Tab4");
			DispEquipList(dbRecipe.CATEGORY.SWEET_DRINK);
		}
		// 食材サブタブ5
		private void OnTouchTab_FoodTab5(UnityEngine.GameObject obj)
		{
			uiUtil.SetActive(m_anim_TabItem, false);
			uiUtil.PlayAnim(m_anim_TabFood, "Tab5");
			DispEquipList(dbRecipe.CATEGORY.EXT_FOOD);
		}
		// 補給サブタブ1
		private void OnTouchTab_ToolTab1(UnityEngine.GameObject obj)
		{
			// Item tabs mirror the food tabs with the two groups swapped.
			uiUtil.SetActive(m_anim_TabFood, false);
			uiUtil.PlayAnim(m_anim_TabItem, "Tab1");
			DispEquipList(dbRecipe.CATEGORY.RECOVERY_TOOL);
		}
		// 補給サブタブ2
		private void OnTouchTab_ToolTab2(UnityEngine.GameObject obj)
		{
			uiUtil.SetActive(m_anim_TabFood, false);
			uiUtil.PlayAnim(m_anim_TabItem, "Tab2");
			DispEquipList(dbRecipe.CATEGORY.SUPPORT_TOOL);
		}
		// 補給サブタブ3
		private void OnTouchTab_ToolTab3(UnityEngine.GameObject obj)
		{
			uiUtil.SetActive(m_anim_TabFood, false);
			uiUtil.PlayAnim(m_anim_TabItem, "Tab3");
			DispEquipList(dbRecipe.CATEGORY.EXT_TOOL);
		}

		private void OnTouchTab_AccessoryTab1(UnityEngine.GameObject obj)
		{
			// No tab animation here, since SetupDispTab hides both tab groups in ACCESSORY mode.
			DispEquipList(dbRecipe.CATEGORY.ACCESSORY);
		}

		// リスト表示
		private void SetupDispTab(eITEMCATEGORY mode)
		{
			// Each mode shows at most one tab group. MATERIAL shows the food tabs, and any other
			// mode except ACCESSORY shows the item tabs. ACCESSORY shows neither; instead it moves
			// the list background to y 260 and resizes it to 1024 by 920.
			if(m_go_List == null)	return;

			bool	isDispFood 	= false;
			bool	isDispItem 	= false;
			switch(mode)
			{
			case eITEMCATEGORY.ACCESSORY:
				uiUtil.SetLocalPositionY(m_go_List.transform, "Offset/Tab_ListBack_set", 260.0f);
				uiUtil.SetSpriteSize(m_go_List.transform, "Offset/Tab_ListBack_set/Background_Main", 1024, 920);
				break;
			case eITEMCATEGORY.MATERIAL:
				isDispFood		= true;
				break;
			case eITEMCATEGORY.ACCESSORY2:
			default:
				isDispItem		= true;
				break;
			}
			uiUtil.SetActive(m_go_List.transform, "Offset/Tab_Food", 		isDispFood);
			uiUtil.SetActive(m_go_List.transform, "Offset/Tab_Item", 		isDispItem);
		}

		// プラントIDからリストの種類を返す
		public static eITEMCATEGORY	GetItemCategory(string plantId)
		{
			// Maps a plant id to the mode SetupList expects. Unknown ids give ACCESSORY2, the item
			// tab mode.
			switch(plantId)
			{
			case "PLT_COOK":
				return	eITEMCATEGORY.MATERIAL;
			case "PLT_ACCESSARY":
				return	eITEMCATEGORY.ACCESSORY;
			case "PLT_ITEM":
			default:
				return	eITEMCATEGORY.ACCESSORY2;
			}
		}

	}
}
