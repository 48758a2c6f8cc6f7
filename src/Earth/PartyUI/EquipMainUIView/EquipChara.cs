/*
 * Shows three party members' faces and names around a center slot and rotates the selection on
 * tap. centerOrder picks the member shown in the middle; the left and right views take the next
 * two orders from GetNextOrder, each read from dbMember for this party. A tap disables the button
 * and plays "rotate". When that animation ends, the center advances one order,
 * OnTapChangeCharaAction receives the new order and the button is enabled again. The end of the
 * "open" animation also refreshes the three views.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using Earth.PartyUI.View;
using Earth.PartyUI.Extentions;

namespace Earth.PartyUI.EquipMainUIView
{
		public class EquipChara : BaseUIView
		{
	
			/// <summary>
			/// Keys are "center", "left" and "right"; UpdateMemberInfo fills them in that order.
			/// </summary>
			private Dictionary<string, FaceView> faceViewTable;
			private Transform tapObjectTrans;
	
			private int partyNum;
			private int centerOrder_;
	
			public Action<int> OnTapChangeCharaAction;
			/// <summary>
			/// Set by a tap and cleared when the "rotate" animation ends, so only rotations started
			/// by a tap advance the center.
			/// </summary>
			private bool isRotateAnim;
	
			public EquipChara (euiLayoutBase layout, Transform uiRoot, int partyNum) : base(layout, uiRoot)
			{
					this.partyNum = partyNum;
	
					faceViewTable = new Dictionary<string, FaceView> ();
	
					Transform offsetTrans = FindChildFromRoot ("Offset");
					faceViewTable.Add ("center", new FaceView (this, offsetTrans, "Chara1"));
					faceViewTable.Add ("left", new FaceView (this, offsetTrans, "Chara2"));
					faceViewTable.Add ("right", new FaceView (this, offsetTrans, "Chara3"));
		
					this.centerOrder_ = 0;
					uiUtil.InitAnim (root, null, new string[]{ "idle_out", "open", "close", "rotate" });
					uiUtil.RegisterAnimCallBack (root, OnUIAnimationEndAction);
					
					tapObjectTrans = FindChildFromRoot("Offset/Button_Change");
					euiButton.AddTouchEvent(tapObjectTrans, OnCharaTouchAction);
					
					uiUtil.SetActive (this.root, false);
					// The button stays unclickable until the view is activated.
					uiUtil.SetColliderEnabled(this.tapObjectTrans, false);
			}

			protected override string RootPath {
					get { return null; }
			}

			protected override bool InitialActive {
					get { return false; }
			}

			public int centerOrder {
					get { return centerOrder_; }
					set {
					this.centerOrder_ = value;
							UpdateMemberInfo ();
					}
			}

			/// <summary>
			/// Only views holding this exact member object, compared by reference, reload their
			/// face sprite.
			/// </summary>
			public void UpdateFaceIcon (entityMember member)
			{
				foreach (var pair in faceViewTable)
				{
					FaceView view = pair.Value;
					if (view.Is (member)) {
							view.UpdateFaceIcon ();
					}
				}
			}

			private void UpdateMemberInfo ()
			{
				// Order 0 means no selection: every view is emptied and so hidden.
				if (centerOrder_ == 0) {
						foreach (var pair in faceViewTable) {
								pair.Value.member = null;
						}

						return;
				}

				string[] keys = new string[]{ "center", "left", "right" };

				// Example: with centerOrder 2, center gets order 2, left gets the order
				// GetNextOrder returns after it, and right gets the one after that, each looked up
				// in partyNum.
				for (int count = 0, tempOrder = this.centerOrder_; count < 3; ++count, tempOrder = tempOrder.GetNextOrder ()) {
						var member = SingletonMonoBehaviour<dbMember>.instance.GetMember (partyNum, tempOrder);
						faceViewTable [keys [count]].member = member;
				}
		}

		protected override void OnDispose ()
		{
				faceViewTable.Clear ();
				faceViewTable = null;
		}

		protected override void OnChangeActive (bool isActive)
		{
			uiUtil.PlayAnim (root, isActive ? "open" : "close");
			uiUtil.SetColliderEnabled(tapObjectTrans, true);
		}

		private void OnUIAnimationEndAction (GameObject sender, string tag)
		{
				if (this.isRotateAnim == true && tag == "rotate")
				{
						this.isRotateAnim = false;
						this.centerOrder = centerOrder_.GetNextOrder ();

						if (OnTapChangeCharaAction != null)
						{
								OnTapChangeCharaAction (this.centerOrder_);
						}
						
						uiUtil.SetColliderEnabled(this.tapObjectTrans, true);
				}
				
				if(tag == "open")
				{
						this.UpdateMemberInfo();
				}

		}

		private void OnCharaTouchAction (GameObject sender)
		{
			uiUtil.SetColliderEnabled(this.tapObjectTrans, false);
				this.isRotateAnim = true;
				uiUtil.PlayAnim (this.root, "rotate");
				
		}

		private class FaceView
		{
			private EquipChara parentView;

			private Transform viewRootTrans;
			private Transform faceImageTrans;
			private Transform nameLabelTrans;

			private entityMember member_;

			public FaceView (EquipChara parentView, Transform uiRoot, string viewPath)
			{
				this.parentView = parentView;

				this.viewRootTrans = uiRoot.FindChild (viewPath);
				this.faceImageTrans = viewRootTrans.FindChild ("Face_Img");
				this.nameLabelTrans = viewRootTrans.FindChild ("Name Label");

				// Views start hidden; they appear only once a member is set while the parent view
				// is active.
				this.UpdateVisible (false);
			}

			public entityMember member {
				set {
					this.member_ = value;
					
					// A null member keeps the old label and sprite, but UpdateVisible then hides
					// the view.
					if (this.member_ != null) {
							uiUtil.SetLabelText (nameLabelTrans, member_.name);
							this.UpdateFaceIcon (member_.faceImage);
					}
					
					this.UpdateVisible(this.parentView.active);
				}
			}

			public void UpdateFaceIcon ()
			{
				if (this.member_ == null) {
						return;
				}

				UpdateFaceIcon (this.member_.faceImage);
			}
	
			private void UpdateVisible (bool visible)
			{
					visible = visible && this.member_ != null;
					uiUtil.SetActive (this.viewRootTrans, visible);
			}

			private void UpdateFaceIcon (Sprite icon)
			{
				// A null sprite leaves the previous face image in place.
				if (icon != null) {
						uiUtil.SetSprite (this.faceImageTrans, icon, true);
				}
			}

			public bool Is (entityMember member)
			{
					return this.member_ == member;
			}
		}
	}
}
