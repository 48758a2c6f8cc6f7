/*
 * Shows how a member's stats would change if the equipment in one slot were swapped or removed,
 * using two stat rows and a count label. Set records the slot, member and selected item, then
 * UpdateValue picks one of three previews: current stats only, removing the equipped item, or
 * changing to the selected item. The first row shows ATK for the weapon slot and DEF for every
 * other slot. The second row shows one other stat, chosen by comparing stat snapshots from
 * CreateWorkEquipParamData. A cached snapshot with the slot emptied is used to find the stat that
 * the slot's item contributes most.
 */
using UnityEngine;
using Earth.PartyUI.View;
using Earth.PartyUI.Extentions;

namespace Earth.PartyUI.EquipMainUIView
{
		using Param = EquipDiffInfoInternal.Param;
	
		public class EquipDiffInfo : BaseUIView
		{
				/// <summary>
				/// Local x that the first row moves to when the second row is hidden, so the lone
				/// row sits centered.
				/// </summary>
				private const float CenterXPos = -68.0f;
				private Param param1;
				private Param param2;
				private Transform countLabelTrans;
				private Transform dressUpTrans;
	
				private Transform param1Trans;
				/// <summary>
				/// Saved at construction so SetupDefaultLayout can restore the first row after it
				/// has been centered.
				/// </summary>
				private Vector3 param1DefaultPosition;
		
				private eEQUIPMENT_SLOT slot;
				private entityMember member;
				private infoEquipmentUnique selectInfo;
				/// <summary>
				/// Stats of the member with the current slot emptied; rebuilt only when the slot or
				/// member changes.
				/// </summary>
				private workObject currentSlotNoneEquipStatusWork;

				public EquipDiffInfo (euiLayoutBase layout, Transform uiRoot) : base (layout, uiRoot)
				{
						param1Trans = FindChildFromRoot ("Head1");
						param1DefaultPosition = param1Trans.localPosition;
						param1 = new Param (param1Trans);
						param1.Hide ();
						// The callback gets the second row's show flag: true puts the first row
						// back at its default position, false centers it.
						param2 = new Param (FindChildFromRoot ("Head2"), (show) => {
							if(show)
							{
									SetupDefaultLayout();
							}
							else
							{
									SetupCenterLayout();
							}
						
						});
						param2.Hide ();

						countLabelTrans = FindChildFromRoot ("Label");

			
						// Fills the count label once at construction.
						UpdateEquipCountInfo ();
			
						dressUpTrans = FindChildFromRoot ("Look_Back");
			
						uiUtil.SetActive (root, false);
				}

				protected override string RootPath {
						get { return "Offset/Performance_Info"; }
				}

				protected override bool InitialActive {
						get { return false; }
				}

				/// <summary>
				/// Hides both stat rows, shows the dress-up message in the count label and shows
				/// the Look_Back object.
				/// </summary>
				public void SetupDressupView ()
				{
						param1.Hide ();
						param2.Hide ();
						uiUtil.SetActive(this.countLabelTrans, true);
						uiUtil.SetLabelMsg(this.countLabelTrans, "SYS_DRESSUP_INFORMATION");
						uiUtil.SetActive (dressUpTrans, true);
				}

				/// <summary>
				/// Only resets the count text and hides Look_Back; the stat rows stay as they were
				/// until Set runs again.
				/// </summary>
				public void SetupEquipView ()
				{
						UpdateEquipCountInfo ();
						uiUtil.SetActive (dressUpTrans, false);
				}

				public void Set (eEQUIPMENT_SLOT slot, entityMember member)
				{
						Set (slot, member, null);
				}

				public void Set (eEQUIPMENT_SLOT slot, entityMember member, infoEquipmentUnique selectInfo)
				{
						// True when the slot or member differs from the previous call, which is
						// exactly when the emptied-slot snapshot has to be rebuilt.
						bool isSame = false;
						isSame |= this.slot != slot;
						isSame |= this.member != member;
		
						if (isSame)
						{
								// The id array is cloned so that overwriting one slot leaves the
								// member's own list unchanged; the slot then gets the id from
								// Equip.GetNoneUniqueId.
								long[] equips = (long[])member.equipUniqueIdList.Clone ();
								equips [(int)slot] = Equip.GetNoneUniqueId (slot);
								currentSlotNoneEquipStatusWork = member.CreateWorkEquipParamData (equips);
						}
		
						this.slot = slot;
						this.member = member;
						this.selectInfo = selectInfo;
		
						UpdateValue ();
				}

				private void UpdateValue ()
				{
						// The count label is hidden while stats are shown.
						uiUtil.SetActive(countLabelTrans, false);
						workObject baseWork = member.CreateWorkEquipParamData ();
						infoEquipmentUnique info = member.GetEquipmentUniqueInfo(slot);
						// Selecting the item already in the slot previews taking it off; selecting
						// another item previews the swap; with no selection, current values are
						// shown without a diff.
						if (this.selectInfo != null) {
								if (info == this.selectInfo) {
										this.EquipOut ();
								} else {
										this.EquipChange (this.selectInfo);
								}
						} else {
								this.SetMainParam (baseWork);
								this.SetSecondParam (baseWork, info);
						}
				}

				private void EquipChange (infoEquipmentUnique info)
				{
						workObject baseWork = member.CreateWorkEquipParamData ();
						long[] equips = (long[])member.equipUniqueIdList.Clone ();
						equips [(int)slot] = info.uniqueId;
						workObject nextWork = member.CreateWorkEquipParamData (equips);
						// The second stat is the one the new item raises most over the emptied
						// slot. If it raises none, the stat the current item raises most is kept.
						// If neither exists, SetDiff picks the stat with the largest drop.
						byte paramType = this.GetSecondParamFromCurrentSlotNoneEquipStatusWork (nextWork);
						if(paramType == Param.NoneParamType)
						{
								paramType = this.GetSecondParamFromCurrentSlotNoneEquipStatusWork(baseWork);
						}

						if (paramType == Param.NoneParamType) {
								this.SetDiff (baseWork, nextWork);
						} else {
								this.SetDiff (baseWork, nextWork, paramType);
						}
				}

				private void EquipOut ()
				{
						workObject baseWork = member.CreateWorkEquipParamData ();
						long[] equips = (long[])member.equipUniqueIdList.Clone ();
						// Removal preview: same as the change preview, except the slot holds the
						// no-equipment id.
						equips [(int)slot] = Equip.GetNoneUniqueId (slot);
						workObject nextWork = member.CreateWorkEquipParamData (equips);
						this.SetDiff (baseWork, nextWork);
				}

				private void SetDiff (workObject baseWork, workObject nextWork)
				{
						this.SetMainParam (baseWork, nextWork);
						this.SetSecondParam (baseWork, nextWork);
				}

				/// <summary>
				/// Used when the second stat is fixed in advance, so it is shown even if it is not
				/// the largest drop.
				/// </summary>
				private void SetDiff (workObject baseWork, workObject nextWork, byte type2nd)
				{
						this.SetMainParam (baseWork, nextWork);
						this.SetSecondParam (baseWork, nextWork, type2nd);
				}

				private void SetMainParam (workObject baseWork)
				{
						if(this.slot == eEQUIPMENT_SLOT.WEAPON)
						{
								param1.Set(ParamType.ATK, baseWork.atk);
						}
						else
						{
								param1.Set (ParamType.DEF, baseWork.def);
						}
				}

				private void SetMainParam (workObject baseWork, workObject nextWork)
				{
						if(this.slot == eEQUIPMENT_SLOT.WEAPON)
						{
								param1.Set(ParamType.ATK, baseWork.atk, nextWork.atk);
						}
						else
						{
								param1.Set(ParamType.DEF, baseWork.def, nextWork.def);
						}
				}

				/// <summary>
				/// With nothing equipped in the slot (info null), the second row is hidden.
				/// </summary>
				private void SetSecondParam (workObject baseWork, infoEquipmentUnique info)
				{
						if (info == null) {
								param2.Hide ();
								return;
						}

						// Shows the stat the equipped item contributes most, as a single value
						// without a diff.
						byte type = this.GetSecondParamFromCurrentSlotNoneEquipStatusWork (baseWork);
						if (type != Param.NoneParamType) {
								param2.Set (type, this.GetWorkParam (baseWork, type));
						} else {
								param2.Hide ();
						}
				}

				/// <summary>
				/// Picks the stat below that falls most from baseWork to nextWork. diff is base
				/// minus next and the threshold starts at 0, so stats that rise or stay equal are
				/// never chosen, and a tie keeps the earlier stat. Example: STR 10 to 7 (diff 3)
				/// and AGI 5 to 1 (diff 4) gives AGI.
				/// </summary>
				private void SetSecondParam (workObject baseWork, workObject nextWork)
				{
						byte type = Param.NoneParamType;
						DiffParamSet paramSet = new DiffParamSet();
						if (baseWork.str != nextWork.str) {
								DiffParamSet set = new DiffParamSet (baseWork.str, nextWork.str);
								if (paramSet.diff < set.diff) {
										paramSet = set;
										type = ParamType.STR;
								}
						}
						
						if (baseWork.agi != nextWork.agi) {
								DiffParamSet set = new DiffParamSet (baseWork.agi, nextWork.agi);
								if (paramSet.diff < set.diff) {
										paramSet = set;
										type = ParamType.AGI;
								}
						}
						
						if (baseWork.vit != nextWork.vit) {
								DiffParamSet set = new DiffParamSet (baseWork.vit, nextWork.vit);
								if (paramSet.diff < set.diff) {
										paramSet = set;
										type = ParamType.VIT;
								}
						}
						
						if (baseWork.dex != nextWork.dex) {
								DiffParamSet set = new DiffParamSet (baseWork.dex, nextWork.dex);
								if (paramSet.diff < set.diff) {
										paramSet = set;
										type = ParamType.DEX;
								}
						}
						
						if (baseWork.maxhp != nextWork.maxhp) {
								DiffParamSet set = new DiffParamSet (baseWork.maxhp, nextWork.maxhp);
								if (paramSet.diff < set.diff) {
										paramSet = set;
										type = ParamType.MAXHP;
								}
						}
						
						if (baseWork.matk != nextWork.matk) {
								DiffParamSet set = new DiffParamSet (baseWork.matk, nextWork.matk);
								if (paramSet.diff < set.diff) {
										paramSet = set;
										type = ParamType.MATK;
								}
						}
						
						if (baseWork.mheal != nextWork.mheal) {
								DiffParamSet set = new DiffParamSet (baseWork.mheal, nextWork.mheal);
								if (paramSet.diff < set.diff) {
										paramSet = set;
										type = ParamType.MHEAL;
								}
						}

						// ATK is a candidate only outside the weapon slot and DEF only in it,
						// because the first row already shows the other one.
						if(baseWork.atk != nextWork.atk && this.slot != eEQUIPMENT_SLOT.WEAPON)
						{
								DiffParamSet set = new DiffParamSet(baseWork.atk, nextWork.atk);
								if(paramSet.diff < set.diff)
								{
										paramSet = set;
										type = ParamType.ATK;
								}
						}

						if(baseWork.def != nextWork.def && this.slot == eEQUIPMENT_SLOT.WEAPON)
						{
								DiffParamSet set = new DiffParamSet(baseWork.def, nextWork.def);
								if(paramSet.diff < set.diff)
								{
										paramSet = set;
										type = ParamType.DEF;
								}
						}

						if (type != Param.NoneParamType) {
								param2.Set (type, paramSet.baseValue, paramSet.diffValue);
						} else {
								param2.Hide ();
						}
				}
		
				/// <summary>
				/// Shows the given stat's base and next values even when they are equal; a type not
				/// matched below leaves both values at 0.
				/// </summary>
				private void SetSecondParam (workObject baseWork, workObject nextWork, byte reservedType)
				{
						DiffParamSet set = new DiffParamSet();
						switch (reservedType) {
						case ParamType.STR:
								set = new DiffParamSet (baseWork.str, nextWork.str);
								break;
						
						case ParamType.AGI:
								set = new DiffParamSet (baseWork.agi, nextWork.agi);
								break;
						
						case ParamType.VIT:
								set = new DiffParamSet (baseWork.vit, nextWork.vit);
								break;
						
						case ParamType.DEX:
								set = new DiffParamSet (baseWork.dex, nextWork.dex);
								break;
						
						case ParamType.MAXHP:
								set = new DiffParamSet (baseWork.maxhp, nextWork.maxhp);
								break;
						
						case ParamType.MATK:
								set = new DiffParamSet (baseWork.matk, nextWork.matk);
								break;
						
						case ParamType.MHEAL:
								set = new DiffParamSet (baseWork.mheal, nextWork.mheal);
								break;

						case ParamType.ATK:
								set = new DiffParamSet (baseWork.atk, nextWork.atk);
								break;

						case ParamType.DEF:
								set = new DiffParamSet (baseWork.def, nextWork.def);
								break;
						}
				
						param2.Set (reservedType, set.baseValue, set.diffValue);
				}
		
				/// <summary>
				/// Returns 0 for any type not listed.
				/// </summary>
				private int GetWorkParam (workObject work, byte type)
				{
						switch (type) {
						case ParamType.STR:
								return work.str;
						
						case ParamType.AGI:
								return work.agi;
						
						case ParamType.VIT:
								return work.vit;
						
						case ParamType.DEX:
								return work.dex;
						
						case ParamType.MAXHP:
								return work.maxhp;
						
						case ParamType.MAXMP:
								return work.maxmp;
						
						case ParamType.MATK:
								return work.matk;
						
						case ParamType.MHEAL:
								return work.mheal;

						case ParamType.ATK:
								return work.atk;

						case ParamType.DEF:
								return work.def;
						
						default:
								return 0;
						}
				}

				/// <summary>
				/// The two counts are inserted under "num" and "count" before the label message is
				/// set.
				/// </summary>
				private void UpdateEquipCountInfo ()
				{
						int nowCount;
						int maxCount;
						EquipUtil.GetEquipmentTotalCount (out nowCount, out maxCount);
						SingletonMonoBehaviour<msgMng>.instance.InsertMsg ("num", nowCount);
						SingletonMonoBehaviour<msgMng>.instance.InsertMsg ("count", maxCount);
						uiUtil.SetLabelMsg (countLabelTrans, "SYS_EQUIP_DISP_HAVE_PER_MAX");
				}

				/// <summary>
				/// Returns the stat by which now most exceeds the emptied-slot snapshot, that is,
				/// the stat the slot's item adds most. Here diff is now minus snapshot, so only
				/// positive gains count. Example: snapshot STR 8 and now STR 12 gives a gain of 4.
				/// Returns NoneParamType when there is no snapshot or no stat is higher.
				/// </summary>
				private byte GetSecondParamFromCurrentSlotNoneEquipStatusWork (workObject now)
				{
						byte type = Param.NoneParamType;
						DiffParamSet paramSet = new DiffParamSet ();
						if (currentSlotNoneEquipStatusWork == null) {
								return type;
						}
						if (now.str != currentSlotNoneEquipStatusWork.str) {
								DiffParamSet set = new DiffParamSet (now.str, currentSlotNoneEquipStatusWork.str);
								if (paramSet.diff < set.diff) {
										paramSet = set;
										type = ParamType.STR;
								}
						}
						
						if (now.agi != currentSlotNoneEquipStatusWork.agi) {
								DiffParamSet set = new DiffParamSet (now.agi, currentSlotNoneEquipStatusWork.agi);
								if (paramSet.diff < set.diff) {
										paramSet = set;
										type = ParamType.AGI;
								}
						}
						
						if (now.vit != currentSlotNoneEquipStatusWork.vit) {
								DiffParamSet set = new DiffParamSet (now.vit, currentSlotNoneEquipStatusWork.vit);
								if (paramSet.diff < set.diff) {
										paramSet = set;
										type = ParamType.VIT;
								}
						}
						
						if (now.dex != currentSlotNoneEquipStatusWork.dex) {
								DiffParamSet set = new DiffParamSet (now.dex, currentSlotNoneEquipStatusWork.dex);
								if (paramSet.diff < set.diff) {
										paramSet = set;
										type = ParamType.DEX;
								}
						}
						
						if (now.maxhp != currentSlotNoneEquipStatusWork.maxhp) {
								DiffParamSet set = new DiffParamSet (now.maxhp, currentSlotNoneEquipStatusWork.maxhp);
								if (paramSet.diff < set.diff) {
										paramSet = set;
										type = ParamType.MAXHP;
								}
						}
						
						if (now.matk != currentSlotNoneEquipStatusWork.matk) {
								DiffParamSet set = new DiffParamSet (now.matk, currentSlotNoneEquipStatusWork.matk);
								if (paramSet.diff < set.diff) {
										paramSet = set;
										type = ParamType.MATK;
								}
						}
						
						if (now.mheal != currentSlotNoneEquipStatusWork.mheal) {
								DiffParamSet set = new DiffParamSet (now.mheal, currentSlotNoneEquipStatusWork.mheal);
								if (paramSet.diff < set.diff) {
										paramSet = set;
										type = ParamType.MHEAL;
								}
						}

						if(now.atk != currentSlotNoneEquipStatusWork.atk && this.slot != eEQUIPMENT_SLOT.WEAPON)
						{
								DiffParamSet set = new DiffParamSet(now.atk, currentSlotNoneEquipStatusWork.atk);
								if(paramSet.diff < set.diff)
								{
										paramSet = set;
										type = ParamType.ATK;
								}
						}

						if(now.def != currentSlotNoneEquipStatusWork.def && this.slot == eEQUIPMENT_SLOT.WEAPON)
						{
								DiffParamSet set = new DiffParamSet(now.def, currentSlotNoneEquipStatusWork.def);
								if(paramSet.diff < set.diff)
								{
										paramSet = set;
										type = ParamType.DEF;
								}
						}
		
						return type;
				}

				private void SetupCenterLayout ()
				{
						var pos = param1Trans.localPosition;
						pos.x = CenterXPos;
						param1Trans.localPosition = pos;
				}
		
				private void SetupDefaultLayout ()
				{
						param1Trans.localPosition = param1DefaultPosition;
				}

				/// <summary>
				/// Only toggles the root; no open or close animation is played here.
				/// </summary>
				protected override void OnChangeActive (bool isActive)
				{
						uiUtil.SetActive (root, isActive);
				}

				protected override void OnDispose ()
				{
						param1.Dispose();
						param1 = null;

						param2.Dispose ();
						param2 = null;
				}

				/// <summary>
				/// Pairs a base value with a compared value, and diff is base minus compared. The
				/// default instance has diff 0, which is the threshold any candidate must beat.
				/// </summary>
				private struct DiffParamSet
				{
						public int baseValue;
						public int diffValue;
			
						public DiffParamSet (int baseValue_, int diffValue_)
						{
								this.baseValue = baseValue_;
								this.diffValue = diffValue_;
						}
			
						public int diff {
								get { return this.baseValue - this.diffValue; }
						}

				}
		}
}
