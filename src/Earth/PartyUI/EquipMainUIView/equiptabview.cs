/*
 * Switches between six equipment category tabs, each with a button and an animation tag. Button
 * touches go to the layout's OnTouchTabButton. RequestSwitchOnTouchTab maps a touched button back
 * to its tab through the table filled at registration. SwitchTab records the tab, plays its
 * animation and reports the change through OnChangeTabAction.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Earth;
using Earth.PartyUI.View;

namespace Earth.PartyUI.EquipMainUIView
{
	public class EquipTabView : BaseUIView {
		// アニメ管理タグ
		private static readonly Dictionary<TabType, string> TabTypeToAnimTagTable = new Dictionary<TabType, string>() {
			{TabType.WEAPON,   "subtab1"},
			{TabType.HEAD,     "subtab2"},
			{TabType.UPBODY,   "subtab3"},
			{TabType.LOWBODY,  "subtab4"},
			{TabType.SHIELD,   "subtab5"},
			{TabType.ACCESSORY,"subtab6"},
		};
		
		public enum TabType {
			NONE = 0,
			WEAPON = 1,
			HEAD = 2,
			UPBODY = 3,
			LOWBODY = 4,
			SHIELD = 5,
			ACCESSORY = 6,
			NUM = 7, // 要素数計算用
		}
		
		public EquipTabView(euiPartyEquipMainUI layout, Transform uiRoot) : base(layout, uiRoot) {
			OnChangeTabAction = null;
			uiUtil.InitAnim(root, null, new string[] {"subtab1", "subtab2", "subtab3", "subtab4", "subtab5", "subtab6"});
			tabButtonToTabTypeTable = new Dictionary<GameObject, TabType>();
			registerTabButton("SubTab1", TabType.WEAPON, layout);
			registerTabButton("SubTab2", TabType.HEAD, layout);
			registerTabButton("SubTab3", TabType.UPBODY, layout);
			registerTabButton("SubTab4", TabType.LOWBODY, layout);
			registerTabButton("SubTab5", TabType.SHIELD, layout);
			registerTabButton("SubTab6", TabType.ACCESSORY, layout);
			// currentTab starts as NONE, so this switch to HEAD goes through; OnChangeTabAction is
			// still null at this point, so no callback fires.
			SwitchTab(TabType.HEAD, false);
		}
		
		protected override string RootPath { get { return "Offset/Home_Tab2_Obj"; } }
		public TabType currentTab { get; private set; }
		public Action<TabType> OnChangeTabAction;
		
		private Dictionary<GameObject, TabType> tabButtonToTabTypeTable;
		// タブボタン働き登録
		private void registerTabButton(string path, TabType type, euiPartyEquipMainUI callbackReciever) {
			GameObject tabButton = uiUtil.FindGameObject(root, "SubTab2_Obj/" + path);
			// A missing button is skipped.
			if(tabButton != null) {
				tabButtonToTabTypeTable[tabButton] = type;
				euiButton.AddTouchEvent(tabButton, callbackReciever.OnTouchTabButton);
				if(type == TabType.ACCESSORY) {
					uiUtil.SetLabelMsg(tabButton.transform, "SubTab_Label", "SYS_ITEM_CAT_12TAB");
				} else {
					// Label ids follow the tab number: WEAPON gives SYS_ITEM_CAT_7 and SHIELD
					// gives SYS_ITEM_CAT_11.
					uiUtil.SetLabelMsg(tabButton.transform, "SubTab_Label", "SYS_ITEM_CAT_" + (6 + (int)type));
				}
			}
		}
		
		protected override void OnDispose() {
		}
		
		protected override void OnChangeActive(bool isActive) {
			uiUtil.SetActive(root, isActive);
		}
		
		// タブボタンが反応したとき
		public void RequestSwitchOnTouchTab(GameObject sender) {
			TabType tabType;
			// Senders that were never registered are ignored.
			if(tabButtonToTabTypeTable.TryGetValue(sender, out tabType)) {
				SwitchTab(tabType);
			}
		}
		
		// 武具タブの変更
		public void SwitchTab(TabType type, bool forced = false) {
			// type must be one of the six tabs; NONE and NUM have no animation tag, and the lookup
			// below would throw for them.
			if(!forced && type == currentTab) {
				return;
			}
			currentTab = type;

			string animTag = TabTypeToAnimTagTable[type];
			// currentTab is already updated, so an early return here changes the tab without a
			// callback; forced replays the animation and always calls back.
			if(!forced && uiUtil.GetLastAnim(root) == animTag) {
				return;
			}
			uiUtil.PlayAnim(root, animTag);
			
			if(OnChangeTabAction != null) OnChangeTabAction(type);
		}
	}
}
