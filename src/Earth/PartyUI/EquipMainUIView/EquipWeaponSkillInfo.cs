/*
 * Shows one equipped weapon's icon, name, optional info message and a row of skill slots inside a
 * panel that opens and closes with animations. SetInfo stores the user code and then assigns info,
 * whose setter first rebuilds every skill slot and then fills the weapon row. Each slot is turned
 * into a DispInfo, taken either from an owned skill orb or from the weapon's own sub-slot data,
 * and setupFromDispInfo draws it. Activation changes pick an animation tag from the pair chosen
 * through activePlayAnimIsOpen, and the animation-end callback hides the root once "close" has
 * finished.
 */
using UnityEngine;

using Earth.PartyUI.Extentions;

namespace Earth.PartyUI.EquipMainUIView
	{
		public class EquipWeaponSkillInfo : View.BaseUIView
		{
			/// <summary>
			/// When this is set and has a member, that member's userid replaces the stored user
			/// code for orb lookups in setSkillInfo.
			/// </summary>
			public IEntityMemberHolder activeParent;

			private infoEquipmentUnique                info_;

			private string userCode_;

			private Transform arrowTrans;
			private Transform nameTrans;
			private Transform iconTrans;
			private Transform infoTrans;

			private string onActiveOpenAnimTag;
			private string onActiveCloseAnimTag;

			private bool dispWeaponInfoMsg;

			public EquipWeaponSkillInfo( euiLayoutBase layout, Transform uiRoot, bool dispWeaponInfoMsg ) : base( layout, uiRoot )
				{
					// Fills both animation tags before first use: with true, activating plays
					// "open" and deactivating plays "close".
					this.activePlayAnimIsOpen = true;
					this.dispWeaponInfoMsg = dispWeaponInfoMsg;

					arrowTrans = this.FindChildFromRoot( "Offset/Arrow" );
					iconTrans = FindChildFromRoot( "Offset/Weapon/Icon" );
					nameTrans = FindChildFromRoot( "Offset/Weapon/Item_Label" );
					infoTrans = FindChildFromRoot( "Offset/Weapon/Curse_Label" );

					// The panel starts hidden and inactive; the callback registered next hides the
					// root again when the close animation ends.
					uiUtil.InitAnim( root, null, new string[] { "idle_out", "open", "close", "idle" } );
					uiUtil.RegisterAnimCallBack( this.root, this.OnUIAnimationEndCallback );
					uiUtil.SetActive( root, false );
					this.active = false;
				}

			public EquipWeaponSkillInfo( euiLayoutBase layout, Transform uiRoot ) : this( layout, uiRoot, false )
				{
				}

			protected override string RootPath
				{
					get { return null; }
				}

			public bool activePlayAnimIsOpen
				{
					set
						{
							// With false, activating plays "idle" and deactivating plays
							// "idle_out", which OnChangeActive treats as an immediate hide.
							this.onActiveOpenAnimTag = (value) ? "open" : "idle";
							this.onActiveCloseAnimTag = (value) ? "close" : "idle_out";
						}
				}

			public infoEquipmentUnique info
				{
					set
						{
							// Assigning the same non-null instance again skips the redraw, but a
							// null value always redraws, so clearing twice still leaves the slots
							// hidden.
							if( info_ != null && object.ReferenceEquals( info_, value ) )
								{
									return;
								}

							info_ = value;

							// Slots are numbered from 1: slot n reads skillOrbIds[n - 1] and draws
							// into the child "Offset/Skill{n}".
							for( int i = 1; i <= GAMEDEFINE.EQUIPMENT_SKILL_NUM_MAX; ++ i )
								{
									setSkillInfo( i, userCode_ );
								}

							// A null value is shown as no equipment, as setSkillInfo also
							// tolerates null.
							if( info_ == null || info_.IsEmpty() )
								{
									uiUtil.SetActive( iconTrans, false );
									uiUtil.SetActive( infoTrans, false );
									uiUtil.SetLabelMsg( nameTrans, "SYS_EQUIP_NONEQUIP" );
								}
							else
								{
									uiUtil.SetActive( iconTrans, true );

									info_.SetupCategoryIconSprite( iconTrans, SetupIconSprite );

									info_.SetItemNameLabelWithBuildup( nameTrans );

									// infoTrans is shown only when dispWeaponInfoMsg is set, so
									// the message text and color are only written in that case.
									if( this.dispWeaponInfoMsg )
										{
											uiUtil.SetLabelColor( infoTrans, nguiColor.White );
											info_.SetItemInfoMsg( infoTrans, Color.cyan );
										}

									uiUtil.SetActive( infoTrans, this.dispWeaponInfoMsg );
								}

						}
				}


			/// <summary>
			/// The user code must be stored before the info setter runs, because that setter
			/// redraws the slots right away using userCode_.
			/// </summary>
			public void SetInfo( infoEquipmentUnique info, string userCode        )
				{
					userCode_ = userCode;
					this.info = info;
				}

			private void SetupIconSprite( Transform iconTrans, string name )
				{
					// Uses the sprite directly when TrySetupSprite succeeds, otherwise hands the
					// icon and name to StartSetupSprite.
					if( this.TrySetupSprite( iconTrans, name ) == false )
						{
							this.StartSetupSprite( iconTrans, name );
						}
				}

			private void setSkillInfo( int slot, string userCode )
				{
					// A slot child missing from the layout is skipped, so a layout with fewer
					// slots than the maximum still works.
					Transform skillTrans = FindChildFromRoot( string.Format( "Offset/Skill{0}", slot ) );

					if( skillTrans == null )
						{
							return;
						}

					if( info_ == null )
						{
							uiUtil.SetActive( skillTrans, false );
							return;
						}

					DispInfo dispInfo = null;
					long skillId = info_.skillOrbIds[slot - 1];

					// An orb id of 0 falls back to the weapon's own skill data, but only from slot
					// 2 on; for example, an empty slot 3 builds DispInfo(weapon, 2) from
					// skillCategory[2] and skillRank[2], while an empty slot 1 stays null and is
					// hidden.
					if( skillId == 0 )
						{
							if( info_.mEquipmentWeapon != null && slot >= 2 )
								{
									dispInfo = new DispInfo( info_.mEquipmentWeapon, slot - 1 );
								}
						}
					else
						{
							// Only the local parameter is replaced here; userCode_ keeps the value
							// given to SetInfo.
							if( activeParent != null && activeParent.member != null )
								{
									userCode = activeParent.member.userid;
								}

							var infoOrb = dbUser.instance.GetSkillOrb( userCode, true, skillId );

							if( infoOrb != null )
								{
									dispInfo = new DispInfo( infoOrb );
								}
						}

					setupFromDispInfo( skillTrans, dispInfo );
				}

			private void setupFromDispInfo( Transform skillTrans, DispInfo dispInfo )
				{
					// The slot is hidden when the orb was not found (dispInfo null) or its
					// category is NONE.
					uiUtil.SetActive( skillTrans, dispInfo != null && dispInfo.IsValid() );

					if( dispInfo == null )
						{
							return;
						}

					if( !dispInfo.IsValid() )
						{
							return;
						}

					Transform   skillIconTrans  = skillTrans.FindChild( "Skill_Icon_Set/Skill_Icon" );
					Transform   skillRankTrans  = skillTrans.FindChild( "Skill_Icon_Set/Skill_Rank" );
					Transform   skillLvTrans    = skillTrans.FindChild( "Lv_Label" );
					Transform   skillNameTrans  = skillTrans.FindChild( "Label" );

					if( skillIconTrans != null )
						{
							skillIconTrans.localScale = new Vector3( 1.3f , 1.3f , 1.3f );
						}

					// Weapon sub-slot entries have level 0, so they always draw as inactive: the
					// level label is hidden and the name is grey with a darker outline.
					bool        bActive         = dispInfo.IsActive();

					uiUtil.SetActive( skillLvTrans , bActive );

					uiUtil.SetSkillIconMini( skillIconTrans , dispInfo.category , false );

					string rankSpriteName = getSkillRankSpriteName( dispInfo );

					if( this.TrySetupSprite( skillRankTrans, rankSpriteName ) == false )
						{
							this.StartSetupSprite( skillRankTrans, rankSpriteName );
						}

					uiUtil.SetLabelMsg              ( skillNameTrans  , dispInfo.skillid );
					uiUtil.SetLabelColor            ( skillNameTrans  , bActive ? new Color32(255, 255, 255, 255) : new Color32(128, 128, 128, 255) );
					uiUtil.SetLabelOutlineColor     ( skillNameTrans  , bActive ? new Color32(0,   0,   0,   255) : new Color32(64,  64,  64,  255) );

					// The level is inserted first so the SYS_MEMBER_LV message written into
					// Lv_Label can use it.
					msgMng.instance.InsertMsg( "level" , dispInfo.level );
					uiUtil.SetLabelMsg              ( skillTrans      , "Lv_Label", "SYS_MEMBER_LV" );
				}

			private string getSkillRankSpriteName( DispInfo dispInfo )
				{
					if( !dispInfo.IsValid() )
						{
							return null;
						}

					// For example, rank 3 gives "yk_skill_rank_text_3".
					return string.Format( "yk_skill_rank_text_{0:0}", dispInfo.rank );
				}

			public void VisibleArrow( bool visible )
				{
					uiUtil.SetActive( arrowTrans, visible );
					// The depth is set again on every call, whether the arrow is being shown or
					// hidden.
					uiUtil.SetDepth( arrowTrans, 2000 );
				}

			protected override void OnChangeActive( bool isActive )
				{
					// While the layout is not displayed, the root is hidden and no animation is
					// played.
					if( layout.IsDisp() )
						{
							var animTag = isActive ? onActiveOpenAnimTag : onActiveCloseAnimTag;
							// "idle_out" hides the root at once instead of waiting for an end
							// callback.
							if( animTag == "idle_out" )
								{
									uiUtil.PlayAnim( root, animTag );
									uiUtil.SetActive( root, false );
								}
							else if( animTag != uiUtil.GetLastAnim( root ) )
								{
									// Only a tag that differs from the last one played is started,
									// so repeating the same state does not restart its animation.
									uiUtil.SetActive( root, true );
									uiUtil.PlayAnim( root, animTag );
								}
							else if( isActive )
								{
									// The tag matches the last one played, so on activation the
									// root is just made visible again without replaying.
									uiUtil.SetActive( root, true );
								}
						}
					else
						{
							uiUtil.SetActive( root, false );
						}
				}

			private void OnUIAnimationEndCallback( GameObject sender, string tag )
				{
					// Only the end of "close" hides the root; "open" and "idle" leave it visible.
					if( tag == "close" )
						{
							uiUtil.SetActive( root, false );
						}
				}

			protected override void OnDispose()
				{
				}

			/// <summary>
			/// Holds the values drawn for one skill slot; IsValid is true when the category is not
			/// NONE, and IsActive is true when the level is above 0 and there is a skill id.
			/// </summary>
			private class DispInfo
				{
					public string skillid;
					public int    level;
					public int    rank;

					public eSKILL_CATEGORY category;

					public DispInfo( infoSkillOrb infoOrb )
						{
							InitializeFromOrbInfo( infoOrb );
						}

					public DispInfo( long orbId, string userCode )
						{
							InitializeFromOrbInfo( dbUser.instance.GetSkillOrb( userCode, true, orbId ) );
						}

					/// <summary>
					/// subSlotNo is a zero-based index into the weapon's arrays; any category other
					/// than NONE is labelled with one fixed message id.
					/// </summary>
					public DispInfo( entityEquipmentWeapon ent, int subSlotNo )
						{
							int skillMastery = ent.skillCategory[subSlotNo];
							category = (eSKILL_CATEGORY)skillMastery;
							rank = ent.skillRank[subSlotNo];
							level = 0;

							if( category == eSKILL_CATEGORY.NONE )
								{
									skillid = null;
								}
							else
								{
									skillid = "SYS_ITEM_DETL_0104";
								}

						}

					private void InitializeFromOrbInfo( infoSkillOrb infoOrb )
						{
							// With a null orb, every field keeps its default value.
							if( infoOrb == null )
								{
									return;
								}

							this.skillid = infoOrb.skillId;
							this.level = infoOrb.level;
							this.rank = infoOrb.mTriggerSkill.skillRank;
							this.category = infoOrb.mTriggerSkill.skillCategory;
						}

					public bool IsValid()
						{
							return ( this.category != eSKILL_CATEGORY.NONE );
						}

					public bool IsActive()
						{
							return (this.level > 0 && string.IsNullOrEmpty( this.skillid ) == false);
						}
				}
		}
	}  // Earth.PartyUI.EquipMainUIView
