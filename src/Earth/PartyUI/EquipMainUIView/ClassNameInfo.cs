/*
 * Shows a party member's name, class name and level on a name plate, and moves or animates that
 * plate. Assigning member fills the three labels, or hides the plate when the member is null.
 * Turning the view on or off plays the open or close animation.
 */
using UnityEngine;
using Earth.PartyUI.View;
using Earth.PartyUI.Extentions;

namespace Earth.PartyUI.EquipMainUIView
{
		public class ClassNameInfo : BaseUIView
		{
				private Transform labelOffsetRootTrans;
		
				private Transform playerNameTrans;
				private Transform classNameTrans;
				private Transform levelNumTrans;

				public ClassNameInfo (euiLayoutBase layout, Transform uiRoot) : base (layout, uiRoot)
				{
					
						this.labelOffsetRootTrans = FindChildFromRoot("Offset/Name_Plate");
					
						playerNameTrans = FindChildFromRoot ("Offset/Name_Plate/Name_Label");
						classNameTrans = FindChildFromRoot ("Offset/Name_Plate/Job_Label");
						levelNumTrans = FindChildFromRoot ("Offset/Name_Plate/Num_Label");

						uiUtil.InitAnim (root, null, new string[]{ "open", "close" , "idle", "idle_out"});
						
						// Passing null here hides the name plate until a member is assigned.
						member = null;
						uiUtil.SetActive (root, false);
						active = false;
				}

				protected override string RootPath {
						get { return null; }
				}
		
				public entityMember member {
						set {
					
								bool visible = value != null;
								// The plate is toggled before the null check, so a null member
								// leaves it hidden and skips the label updates.
								uiUtil.SetActive(this.labelOffsetRootTrans, visible);
								if(visible == false){
										return;
								}

								value.SetName (playerNameTrans);
								value.SetClassName (classNameTrans);
								value.SetClassLevel (levelNumTrans);
						}
				}
		
				public Vector3 dispPosition {
						set {
								this.root.localPosition = value;
						}
				}

				protected override void OnChangeActive (bool isActive)
				{
						uiUtil.PlayAnim (root, isActive ? "open" : "close");
				}

				protected override void OnDispose ()
				{
				}
	
		}
}
