/*
 * Shows a party member's stats under its current class next to the same stats under a target
 * class. The constructor maps each stat name to a small view object over its UI child.
 * DiffClassInfo builds two parameter sets with empty equipment, one for the current class and one
 * for the target class, and writes the first to point and the second to diffPoint. Each
 * PointDiffView compares the two values to show or hide an arrow and color the target value. The
 * open and close animations are handled like in the skill view.
 */
using UnityEngine;
using System.Collections.Generic;
using Earth.PartyUI.Extentions;
using Earth.PartyUI.View;

namespace Earth.PartyUI.ClassChangeView {
	public class ClassStatusInfo : BaseUIView {

		/// <summary>
		/// The order sets which child each stat uses: index i goes to "Status{i+1}", so "maxhp" at
		/// index 4 uses Status5.
		/// </summary>
		private static readonly string[] ParamNames = { "str", "agi", "vit", "dex", "maxhp", "matk", "mheal" };

		private Dictionary<string, BasePointView> paramTable;
		private string onActiveOpenAnimTag, onActiveCloseAnimTag;

		public ClassStatusInfo( euiLayoutBase layout, Transform uiRoot ) : base( layout, uiRoot ) {
			this.activePlayAnimIsOpen = true;

			Transform offsetRoot = root.FindChild( "Offset" );
			paramTable = new Dictionary<string, BasePointView>{
				{ "exp", new PointView( offsetRoot.FindChild( "Status_Exp1" ) ) },
				{ "nextexp", new PointView( offsetRoot.FindChild( "Status_Exp2" ) ) },
				{ "luck", new PointDiffView( offsetRoot.FindChild( "Status_Exp0" ), "Num_Label1", "Unit_Label", "Arrow" ) }
			};
			for ( int i = 0; i < ParamNames.Length; ++i ) {
				paramTable.Add( ParamNames[ i ], new PointDiffView( offsetRoot.FindChild( string.Format( "Status{0}", i + 1 ) ) ) );
			}

			// UIアニメの初期化
			uiUtil.InitAnim( root, null, "idle_out", "open", "close" );
			uiUtil.RegisterAnimCallBack( root, OnUIAnimationEndCallback );

			uiUtil.SetActive( uiRoot, false );
		}

		/// <summary>
		/// Views ディレクトリのパス
		/// </summary>
		protected override string RootPath {
			get { return null; }
		}

		/// <summary>
		/// ディレクトリを初めから表示する
		/// </summary>
		protected override bool InitialActive {
			get { return false; }
		}

		public bool activePlayAnimIsOpen {
			set {
				onActiveOpenAnimTag = value ? "open" : "idle";
				onActiveCloseAnimTag = value ? "close" : "idle_out";
			}
		}

		public void DiffClassInfo( entityMember member, eCLASS classValue = ( eCLASS ) ( -1 ) ) {
			// A null member resets every view to 0.
			if ( member == null ) {
				foreach ( var item in paramTable ) {
					item.Value.Identity();
				}
				return;
			}
			// The default value of -1 means the member's own class, so both sets then hold the
			// same stats and no arrows are shown.
			if ( classValue == ( eCLASS ) ( -1 ) ) {
				classValue = member.classid;
			}

			// Both sets are built with empty equipment, so the stats leave out what is equipped.
			long[] emptyEquip = Member.CreateEmptyEquipArray();
			workObject currSkillParam = member.CreateWorkEquipParamData( emptyEquip );
			workObject nextSkillParam = member.CreateWorkEquipParamData( emptyEquip, classValue );
			paramTable[ "exp" ].point = nextSkillParam.exp;
			if ( member.IsClassLevelBorder( classValue ) ) {
				// int.MinValue is a marker that PointView shows as SYS_EXP_LIMIT and not as a
				// number.
				paramTable[ "nextexp" ].point = int.MinValue;
			} else {
				// This is the exp still needed: with next 1200 and exp 1000, 200 is shown.
				paramTable[ "nextexp" ].point = nextSkillParam.mLevel.next - nextSkillParam.exp;
			}
			// point must be set before diffPoint, because diffPoint compares against the stored
			// point.
			paramTable[ "str" ].point = currSkillParam.str;
			paramTable[ "str" ].diffPoint = nextSkillParam.str;
			paramTable[ "vit" ].point = currSkillParam.vit;
			paramTable[ "vit" ].diffPoint = nextSkillParam.vit;
			paramTable[ "agi" ].point = currSkillParam.agi;
			paramTable[ "agi" ].diffPoint = nextSkillParam.agi;
			paramTable[ "dex" ].point = currSkillParam.dex;
			paramTable[ "dex" ].diffPoint = nextSkillParam.dex;
			paramTable[ "maxhp" ].point = currSkillParam.maxhp;
			paramTable[ "maxhp" ].diffPoint = nextSkillParam.maxhp;
			paramTable[ "matk" ].point = currSkillParam.matk;
			paramTable[ "matk" ].diffPoint = nextSkillParam.matk;
			paramTable[ "mheal" ].point = currSkillParam.mheal;
			paramTable[ "mheal" ].diffPoint = nextSkillParam.mheal;
			paramTable[ "luck" ].point = currSkillParam.luck;
			paramTable[ "luck" ].diffPoint = nextSkillParam.luck;
		}

		protected override void OnDispose() {
		}

		protected override void OnChangeActive( bool isActive ) {
			if ( layout.IsDisp() ) {
				string tag = isActive ? onActiveOpenAnimTag : onActiveCloseAnimTag;
				if ( tag == "idle_out" ) {
					uiUtil.PlayAnim( root, tag );
					uiUtil.SetActive( root, false );
				} else if ( tag != uiUtil.GetLastAnim( root ) ) {
					uiUtil.SetActive( root, true );
					uiUtil.PlayAnim( root, tag );
				}
			} else {
				uiUtil.SetActive( root, false );
			}
		}

		private void OnUIAnimationEndCallback( GameObject sender, string tag ) {
			if ( tag == "close" ) {
				uiUtil.SetActive( root, false );
			}
		}

		private class BasePointView {
			/// <summary>
			/// The base setters do nothing, so a view that does not override one ignores that
			/// value.
			/// </summary>
			public virtual int point {
				set { }
			}

			public virtual int diffPoint {
				set { }
			}

			public virtual void Identity() {
			}
		}

		private class PointView : BasePointView {
			private Transform pointLabel;

			public PointView( Transform root ) {
				pointLabel = root.FindChild( "Num_Label1" );
				point = 0;
			}

			public override int point {
				set {
					if ( value == int.MinValue ) {
						uiUtil.SetLabelMsg( pointLabel, "SYS_EXP_LIMIT" );
					} else {
						uiUtil.SetLabelNum( pointLabel, value );
					}
				}
			}

			public override void Identity() {
				point = 0;
			}
		}

		private class PointDiffView : BasePointView {
			private Transform pointLabel;
			private Transform diffPointLabel;
			private Transform arrowTrans;
			private int point_;

			public PointDiffView( Transform root, string pointLabelPath, string diffPointLabelPath, string arrowPath ) {
				pointLabel = root.FindChild( pointLabelPath );
				diffPointLabel = root.FindChild( diffPointLabelPath );
				arrowTrans = root.FindChild( arrowPath );
				point = 0;
				diffPoint = 0;
			}

			public PointDiffView( Transform root ) : this( root, "Num_Label1", "Num_Label2", "Arrow" ) { }

			public override int point {
				set { 
					point_ = value;
					uiUtil.SetLabelNum( pointLabel, value );
				}
			}

			public override int diffPoint {
				set {
					// The arrow and the target label are hidden when the two values are equal; a
					// lower target turns red and a higher one green, so 50 then 45 is red and 50
					// then 60 is green.
					bool visible = ( point_ != value );
					uiUtil.SetActive( arrowTrans, visible );
					uiUtil.SetActive( diffPointLabel, visible );
					if ( visible ) {
						uiUtil.SetLabelNum( diffPointLabel, value );
					}
					Color diffColor = Color.white;
					if ( point_ > value ) {
                        diffColor = Color.red;
					} else if ( point_ < value ) {
                        diffColor = Color.green;
					}
					uiUtil.SetLabelColor( diffPointLabel, diffColor );
				}
			}

			public override void Identity() {
				point = 0;
				diffPoint = 0;
			}
		}
	}
}
