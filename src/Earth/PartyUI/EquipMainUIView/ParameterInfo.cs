/*
 * Shows a member's level, experience and stat values, with each stat as a level value plus the
 * difference the work object adds over it. Views are kept in a table keyed by name: three plain
 * number rows for lv, exp and nextexp, and one value-plus-difference row for each name in
 * ParamNames. Assigning member writes every row from the member's level data and from the work
 * object it creates, or zeroes every row for null. Open and close animations follow the same
 * pattern as the other panels, and close hides root when it ends.
 */
using UnityEngine;
using Earth.PartyUI.View;
using System.Collections.Generic;
using Earth.PartyUI.Extentions;

namespace Earth.PartyUI.EquipMainUIView
{
	public class ParameterInfo : BaseUIView {
		public ParameterInfo(euiLayoutBase layout, Transform uiRoot) : base(layout, uiRoot) {
			activePlayAnimIsOpen = true;
			pointViewTable = new Dictionary<string, BasePointView>() {
				{"lv",      new PointView(FindChildFromRoot("Offset/Status_Exp0"))},
				{"exp",     new PointView(FindChildFromRoot("Offset/Status_Exp1"))},
				{"nextexp", new PointView(FindChildFromRoot("Offset/Status_Exp2"))},
			};
			// ParamNames index i maps to child Status{i+1}, so str is Status1 and luck is
			// Status10.
			for(int i=0;i<ParamNames.Length;i++) {
				pointViewTable.Add(ParamNames[i], new PointPlusPointView(FindChildFromRoot(string.Format("Offset/Status{0}", i+1))));
			}
			uiUtil.InitAnim(root, null, new string[] {"idle_out", "open", "close", "idle"});
			uiUtil.RegisterAnimCallBack(root, OnUIAnimationEndCallback);
		}
		
		protected override string RootPath { get { return null; } }
		
		public bool activePlayAnimIsOpen {
			set {
				onActiveOpenAnimTag = value ? "open" : "idle";
				onActiveCloseAnimTag = value ? "close" : "idle_out";
			}
		}
		
		public entityMember member {
			set {
				member_ = value;
				if(member_ == null) {
					foreach(var pair in pointViewTable) {
						pair.Value.Identity();
					}
					return;
				}
				
				workObject work = member_.CreateWorkEquipParamData();
				
				pointViewTable["lv"].point = member_.GetLevel();
				pointViewTable["exp"].point = member_.GetExpPoint();
				// レベルキャップならば「---」表示
				if(member_.IsClassLevelBorder()) {
					// int.MinValue is a marker that PointView shows as the limit message instead
					// of a number.
					pointViewTable["nextexp"].point = int.MinValue;
				} else {
					pointViewTable["nextexp"].point = member_.GetNextLvExp();
				}
				
				pointViewTable["str"].point = member_.mLevel.str;
				// The difference is the work value minus the level value: str 50 with work.str 62
				// shows 12, and a difference of 0 hides the label.
				pointViewTable["str"].plusPoint = work.str - member_.mLevel.str;
				
				pointViewTable["vit"].point = member_.mLevel.vit;
				pointViewTable["vit"].plusPoint = work.vit - member_.mLevel.vit;
				
				pointViewTable["agi"].point = member_.mLevel.agi;
				pointViewTable["agi"].plusPoint = work.agi - member_.mLevel.agi;
				
				pointViewTable["dex"].point = member_.mLevel.dex;
				pointViewTable["dex"].plusPoint = work.dex - member_.mLevel.dex;
				
				pointViewTable["maxhp"].point = member_.mLevel.maxhp;
				// Max HP reads work.hp against mLevel.maxhp.
				pointViewTable["maxhp"].plusPoint = work.hp - member_.mLevel.maxhp;
				
				pointViewTable["matk"].point = member_.mLevel.matk;
				pointViewTable["matk"].plusPoint = work.matk - member_.mLevel.matk;
				
				pointViewTable["mheal"].point = member_.mLevel.mheal;
				pointViewTable["mheal"].plusPoint = work.mheal - member_.mLevel.mheal;
				
				pointViewTable["luck"].point = member_.mLevel.luck;
				pointViewTable["luck"].plusPoint = work.luck - member_.mLevel.luck;
				
				// atk and def show the work values only; their difference label is not written
				// here.
				pointViewTable["atk"].point = work.atk;
				pointViewTable["def"].point = work.def;
			}
		}
		
		public bool ShowExp {
			set {
				// Does nothing after OnDispose has nulled the table; lv stays visible either way.
				if(pointViewTable == null) return;
				pointViewTable["exp"].SetActive(value);
				pointViewTable["nextexp"].SetActive(value);
			}
		}
		
		private static readonly string[] ParamNames = new string[] {
			"str",    "agi",  "vit",
			"dex",    "maxhp","matk",
			"mheal",  "atk",  "def", "luck"
		};
		
		// パラメータ表示クラス
		class BasePointView {
			/// <summary>
			/// Setters and methods default to no-ops, so a view ignores whatever it does not
			/// override, such as SetActive on PointPlusPointView.
			/// </summary>
			public virtual int point { set {} }
			public virtual int plusPoint { set {} }
			public virtual void Identity() {}
			public virtual void SetActive(bool flag) {}
		}
		// ポイント表示クラス
		class PointView : BasePointView {
			private Transform rootTrans;
			private Transform pointLabel;
			public PointView(Transform root) {
				rootTrans = root;
				pointLabel = root.FindChild("Num_Label1");
				// Starts at 0 until a member is assigned.
				point = 0;
			}
			public override int point {
				set {
					if(value == int.MinValue)
						uiUtil.SetLabelMsg(pointLabel, "SYS_EXP_LIMIT");
					else
						uiUtil.SetLabelNum(pointLabel, value);
				}
			}
			public override void Identity() {
				point = 0;
			}
			public override void SetActive(bool flag) {
				uiUtil.SetActive(rootTrans, flag);
			}
		}
		
		// ポイント+ポイント表示クラス
		class PointPlusPointView : BasePointView {
			private Transform pointLabel;
			private Transform plusPointLabel;
			public PointPlusPointView(Transform root) {
				pointLabel = root.FindChild("Num_Label1");
				plusPointLabel = root.FindChild("Num_Label2");
				point = 0;
				plusPoint = 0;
			}
			public override int point {
				set {
					uiUtil.SetLabelNum(pointLabel, value);
				}
			}
			public override int plusPoint {
				set {
					// Any non-zero value, negative included, is shown through a message.
					if(value == 0)
						uiUtil.SetActive(plusPointLabel, false);
					else {
						uiUtil.SetActive(plusPointLabel, true);
						// The value is stored under num before the message label is set.
						msgMng.instance.InsertMsg("num", value);
						uiUtil.SetLabelMsg(plusPointLabel, "SYS_EQUIP_BASE_PARAM");
					}
				}
			}
			public override void Identity() {
				point = 0;
				plusPoint = 0;
			}
		}
		
		private Dictionary<string, BasePointView> pointViewTable;
		private entityMember member_;
		private string onActiveOpenAnimTag;
		private string onActiveCloseAnimTag;
		
		protected override void OnDispose() {
			if(pointViewTable != null) {
				pointViewTable.Clear();
				pointViewTable = null;
			}
		}
		
		protected override void OnChangeActive(bool isActive) {
			// idle_out hides at once, other tags play only when they are not already the last one
			// played, and a hidden layout just hides root.
			if(layout.IsDisp()) {
				string tag = isActive ? onActiveOpenAnimTag : onActiveCloseAnimTag;
				if(tag == "idle_out") {
					uiUtil.PlayAnim(root, tag);
					uiUtil.SetActive(root, false);
				} else {
					if(tag != uiUtil.GetLastAnim(root)) {
						uiUtil.SetActive(root, true);
						uiUtil.PlayAnim(root, tag);
					}
				}
			} else {
				uiUtil.SetActive(root, false);
			}
		}
		
		private void OnUIAnimationEndCallback(GameObject sender, string tag) {
			if(tag == "close") {
				uiUtil.SetActive(root, false);
			}
		}
	}
}
