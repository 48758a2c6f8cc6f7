/*
 * Draws one equipment slot's name label, and two subclasses add either a weapon icon and info line
 * or two passive-skill labels. The base info setter clears the naked state for non-null info,
 * recolors the label, shows the look icon from isDressup_, and writes either a no-equipment
 * message or the item name; both overrides call it first and then update their own widgets.
 * EquipAndSkillView looks up orbs through dbUser with the user code and class supplied by
 * SetupMember, so SetupMember must run before info for the class check to use the member's class.
 * PassiveSkillSet is a struct kept in fields and changed in place through them.
 */
using System.Text;
using UnityEngine;

using Earth.PartyUI.Extentions;

namespace Earth.PartyUI.View.Internal
	{
		public class EquipView
			{
				#region Constants

					/// <summary>
					/// Colors for an empty slot: dark grey text with a darker outline.
					/// </summary>
					protected static readonly Color BlankColorOutline   = new Color32( 48,  48,  48, 255 );
					protected static readonly Color BlankColorFont      = new Color32( 88,  88,  88, 255 );
					protected static readonly Color EquipColorOutline   = Color.black;
					protected static readonly Color EquipColorFont      = Color.white;
					protected static readonly Color DressupColorFont   = Color.yellow;

					/// <summary>
					/// Color pair used for the selected slot, which takes priority over every other
					/// state in updateLabelColor.
					/// </summary>
					protected static readonly Color SelectSlotColor      = new Color32( 0, 255, 255, 255 );
					protected static readonly Color SelectSlotColorOutline   = Color.black;


				#endregion

				#region Fields

					protected Transform     uiRoot;
					protected Transform     itemLabelTrans;
					protected Transform     lookIconTrans;

					protected BaseUIView  parentView;

					protected infoEquipmentUnique   info_;
					protected bool                  naked_;

					/// <summary>
					/// Changing dressupMode_ or isDressup_ triggers no redraw; they only affect the
					/// next info assignment or selection change.
					/// </summary>
					private   bool    dressupMode_;
					private   bool    isDressup_;
					private   bool    current_;

				#endregion

				#region Properties

					public bool    dressupMode
						{
							get { return dressupMode_; }
							set 
								{
									if( dressupMode_ != value )
										{
											dressupMode_ = value;
										}
								}
						}

					public bool    isDressup
						{
							get { return isDressup_; }
							set 
								{
									if( isDressup_ != value )
										{
											isDressup_ = value;
										}
								}
						}

					public  bool    current
						{
							set
								{
									// Acts only on a real change: recolors the label and scales
									// the slot up to 1.1 on x and y while selected.
									if( current_ != value )
										{
											current_ = value;
											updateLabelColor( value );
											uiRoot.localScale = (value) ? new Vector3( 1.1f, 1.1f ) : Vector3.one;
										}
								}

							get { return current_; }
						}

					public bool    naked
						{
							set
								{
									// Setting naked to true writes the naked message; false leaves
									// the label untouched until the next info assignment.
									if( naked_ == value )
									{
										return;
									}

									naked_ = value;
									
									if( value )
										{
											uiUtil.SetLabelMsg( itemLabelTrans, "SYS_DRESSUP_NAKED" );
										}
								}
						}

					public virtual infoEquipmentUnique info { set { 
						info_ = value; 
						// A null value does not clear naked, but the label is still overwritten
						// below with a no-equipment message.
						if( info_ != null )
							naked = false;
						
						updateLabelColor( current_ );
						uiUtil.SetActive( lookIconTrans, isDressup_ );

						if( info_ == null )
							{
								// Dressup mode shows its own no-equipment message for a null
								// value.
								if( !dressupMode_ )
									uiUtil.SetLabelMsg( itemLabelTrans, "SYS_EQUIP_NONEQUIP" );
								else
									uiUtil.SetLabelMsg( itemLabelTrans, "SYS_DRESSUP_NONEQUIP" );
								return;
							}

						// Info whose part and id Equip.IsNone reports as none shows the normal
						// no-equipment message even in dressup mode.
						if ( !Equip.IsNone( info_.uniquePart, info_.uniqueId ) )
							info_.SetItemNameLabelWithBuildup( itemLabelTrans );
						else
							uiUtil.SetLabelMsg( itemLabelTrans, "SYS_EQUIP_NONEQUIP" );
					} }

				#endregion
				#region Public

					public EquipView( Transform root , BaseUIView parentView )
						{
							this.uiRoot			= root;
							this.parentView     = parentView;
							this.itemLabelTrans	= root.FindChild( "Item_Label" );
							this.lookIconTrans	= root.FindChild( "Look_Icon" );
						}

					/// <summary>
					/// Color order: selected first, then dressup, then empty slot, then normal
					/// equipment.
					/// </summary>
					private void updateLabelColor( bool bSelect )
						{
							if( bSelect )
								{
									uiUtil.SetLabelOutlineColor( itemLabelTrans, SelectSlotColorOutline );
									uiUtil.SetLabelColor( itemLabelTrans, SelectSlotColor );
								}
							else if( isDressup )
								{
									uiUtil.SetLabelOutlineColor	( itemLabelTrans	, EquipColorOutline	);
									uiUtil.SetLabelColor		( itemLabelTrans	, DressupColorFont	);
								}
							else if( info_ == null )
								{
									uiUtil.SetLabelOutlineColor	( itemLabelTrans	, BlankColorOutline	);
									uiUtil.SetLabelColor		( itemLabelTrans	, BlankColorFont		);
								}
							else
								{
									uiUtil.SetLabelOutlineColor	( itemLabelTrans	, EquipColorOutline	);
									uiUtil.SetLabelColor		( itemLabelTrans	, EquipColorFont	);
								}
						}

				#endregion

				#region Public

					/// <summary>
					/// Does nothing in the base class; EquipAndSkillView overrides it to take the
					/// member's class and user id.
					/// </summary>
					public virtual void SetupMember( entityMember Member )
						{
						}

				#endregion
			}

		public class EquipWeaponView : EquipView
			{
				private Transform       spriteTrans;
				private Transform       infoTrans;
				
				private System.Action<Transform, string>  setupSpriteAction;

				/// <summary>
				/// setupSpriteAction is passed on to SetupCategoryIconSprite to load the weapon
				/// category icon.
				/// </summary>
				public EquipWeaponView( Transform root , BaseUIView parentView, System.Action<Transform,string> setupSpriteAction )
				 : base( root, parentView )
					{
						this.spriteTrans	= root.FindChild("Icon");
						this.infoTrans		= root.FindChild("Curse_Label");
						this.setupSpriteAction	= setupSpriteAction;
					}

				public override infoEquipmentUnique info
					{
						set
							{
								base.info = value;

								// For empty equipment the info line is hidden, and in dressup mode
								// the icon is left as it was.
								if( value.IsEmpty() )
									{
										if( !dressupMode )
											uiUtil.SetActive( spriteTrans, false );
										
										uiUtil.SetActive( infoTrans, false );
									}
								else
									{
										uiUtil.SetActive( spriteTrans, true );

										value.SetupCategoryIconSprite( spriteTrans, setupSpriteAction );

										// Curse_Label is optional in the layout, so the info line
										// is written only when it exists.
										if( infoTrans != null )
											{
												uiUtil.SetActive( infoTrans, true );
												uiUtil.SetLabelColor( infoTrans, nguiColor.White );

												info_.SetItemInfoMsg( infoTrans, Color.cyan );

											}
									}
							}
					}
			}

		public class EquipAndSkillView : EquipView
			{
				private PassiveSkillSet     passive1;
				private PassiveSkillSet     passive2;

				private string  userCode;

				private eCLASS memberClassId;

				public EquipAndSkillView( Transform root , BaseUIView parentView, string _userCode )
				 : base( root, parentView )
					{
						passive1 = new PassiveSkillSet( root.FindChild("Skill_Label1"), parentView );
						passive2 = new PassiveSkillSet( root.FindChild("Skill_Label2"), parentView );

						this.userCode       = _userCode;

						// Starts as -1 cast to eCLASS until SetupMember gives the member's class;
						// orbs checked before then are tested against -1.
						this.memberClassId	= (eCLASS)( -1 );
					}

				public override infoEquipmentUnique info
					{
						set
							{
								base.info = value;

								if( info_ == null )
									{
										passive1.skillId = null;
										passive2.skillId = null;
										return;
									}

								string skill1	= null;
								bool enable1	= true;
								string skill2	= null;
								bool enable2	= true;

								// Only positive ids are looked up; when the orb is not found the
								// skill stays null and enabled, and that label is hidden.
								if( info_.skillOrbIds[0] > 0 )
									{
										var orb1 = dbUser.instance.GetSkillOrb( userCode, info_.skillOrbCategorys[0], info_.skillOrbIds[0] );
										if( orb1 != null)
											{
												enable1 = orb1.IsEnableClassPassive( memberClassId );
												skill1  = orb1.skillId;
											}
									}

								if( info_.skillOrbIds[1] > 0 )
									{
										var orb2 = dbUser.instance.GetSkillOrb( userCode, info_.skillOrbCategorys[1], info_.skillOrbIds[1] );
										if( orb2 != null)
											{
												enable2 = orb2.IsEnableClassPassive( memberClassId );
												skill2  = orb2.skillId;
											}
									}

								// SetSkillId sets isEnable before the skillId setter runs, because
								// that setter picks the label color from it.
								passive1.SetSkillId( skill1, enable1 );
								passive2.SetSkillId( skill2, enable2 );
							}
					}

				/// <summary>
				/// Also replaces the user code given to the constructor, so later orb lookups use
				/// this member's userid.
				/// </summary>
				public override void SetupMember( entityMember member )
					{
						this.memberClassId   = member.classid;
						this.userCode        = member.userid;
					}

				public void UpdateVisible()
					{
						// Both passive labels follow the parent view's active state, and each
						// stays hidden while it has no skill id.
						bool visible = this.parentView.active;

						this.passive1.UpdateVisible( visible );
						this.passive2.UpdateVisible( visible );
					}
			}

		/// <summary>
		/// A struct: EquipAndSkillView calls its members through fields, so changes stay in that
		/// field; a copied value would change only the copy.
		/// </summary>
		struct PassiveSkillSet
			{
				private static readonly Color DisableColor = new Color32( 0x58, 0x58, 0x58, 255 );
				private static readonly Color EnableColor  = new Color32( 0x00, 0xff, 0xff, 255 );

				private BaseUIView info;
				private Transform root;
				private Transform labelTrans;

				private string          skillId_;
				private bool            isEnable;

				public PassiveSkillSet( Transform root, BaseUIView info )
					{
						this.root       = root;
						this.info       = info;
						// The label is the root transform itself, so showing or hiding the root
						// also shows or hides the label.
						this.labelTrans = root;
						// Starts with an empty id, so the set stays hidden until a skill is given.
						this.skillId_   = string.Empty;
						this.isEnable   = true;
						this.UpdateVisible( info.active );
					}

				public string skillId
					{
						set
							{
								skillId_ = value;

								// An empty id keeps the old label text, and UpdateVisible below
								// just hides it.
								if( isValid() )
									{
										string  label;
										int     rank;

										Color   color   = isEnable ? EnableColor : DisableColor;

										// The base label color is white, so the bracketed color
										// prefix built below decides the shown color.
										uiUtil.SetLabelColor( labelTrans, nguiColor.White );
										uiUtil.GetLabelMsg	( value, color, false, out label, out rank );
										StringBuilder sb = new StringBuilder( "[" ).Append( uiUtil.ColorToHex( color ) ).Append( "]" ).Append( label );

										uiUtil.SetLabelText( labelTrans, sb.ToString() );
									}

								UpdateVisible( info.active );
							}
					}

				public void SetSkillId( string skillId, bool enable )
					{
						isEnable = enable;
						this.skillId = skillId;
					}

				public bool isValid()
					{
						return ! string.IsNullOrEmpty( skillId_ );
					}

				public void UpdateVisible( bool visible )
					{
						// A set with no skill id stays hidden even when the parent asks for it to
						// be visible.
						visible = visible && !string.IsNullOrEmpty( skillId_ );
						uiUtil.SetActive( root, visible );
					}
			}
	}  // Earth.PartyUI.View.Internal
