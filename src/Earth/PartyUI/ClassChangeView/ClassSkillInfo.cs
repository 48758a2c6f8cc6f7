// ClassSkillを表示する
using UnityEngine;
using System.Collections.Generic;
using Earth.PartyUI.View;
using Earth.PartyUI.ClassParam;
using Earth.BattleUI;

namespace Earth.PartyUI.ClassChangeView {
	public class ClassSkillInfo : BaseUIView
	{
		private const string PATH_OffsetRoot = "Offset/Head_Offset/Offset/";
		private const string PATH_SkillIconRoot = "Skill_Icon_Set";
		private const string PATH_ClassLevelLabel = "Lv_Label";
		private const string PATH_SkillInfoLabel = "Label";
		private const string PATH_SkillIconSprite = "Skill_Icon";
		private const string PATH_SkillRankSprite = "Skill_Rank";

		private const string PATH_ArrowLeft = "Offset/Arrow_L";
		private const string PATH_ArrowRight = "Offset/Arrow_R";

		private int nowLevel;
		private int pageElementNum = 1;

		private Transform offsetRootTrans;

		private int currentViewPageNum = 1;
		private int maxPageNum = 1;

		private ClassSkillParam skillParam;
		private string onActiveOpenAnimTag, onActiveCloseAnimTag;

		public GameObject oriSkillDetail;
		public List<GameObject> skillDetailList;
		private static readonly float SKILLDETAIL_BUTTON_X = 160f; //ボタン位置を適当

		public ClassSkillInfo( euiLayoutBase layout, Transform uiRoot, int pageElementNum, GameObject skillDetail ) : base( layout, uiRoot ) {
			this.activePlayAnimIsOpen = true;
			this.nowLevel = 0;

			this.pageElementNum = pageElementNum;
			offsetRootTrans = FindChildFromRoot( PATH_OffsetRoot );

			// UIアニメの初期化
			uiUtil.InitAnim( root, null, "idle_out", "open", "close", "idle" );
			uiUtil.RegisterAnimCallBack( root, OnUIAnimationEndCallback );

			//タップイベント登録
			euiButton.AddTouchEvent( root, PATH_ArrowLeft, OnTapArrowLeft );
			euiButton.AddTouchEvent( root, PATH_ArrowRight, OnTapArrowRight );

			uiUtil.SetActive( root, false );

			this.oriSkillDetail = skillDetail;
			uiUtil.SetActive( oriSkillDetail, false );
		}

		/// <summary>
		/// Views ディレクトリのパス
		/// </summary>
		protected override string RootPath 
		{
			get{ return null; }
		}

		/// <summary>
		/// ディレクトリを初めから表示する
		/// </summary>
		protected override bool InitialActive 
		{
			get{ return false; }
		}

		public bool activePlayAnimIsOpen {
			set {
				onActiveOpenAnimTag = value ? "open" : "idle";
				onActiveCloseAnimTag = value ? "close" : "idle_out";
			}
		}

		public void SetupMemberInfo( entityMember member ) {
			// Takes the level from the member's own level and shows its current class; nowLevel is
			// set before classValue because that setter redraws at once and uses nowLevel to gray
			// out unlearned skills.
			nowLevel = member.GetLevel();
			this.classValue = member.classid;
		}

		public void SetupMemberInfo( entityMember member, eCLASS classValue ) {
			// Takes the level that matches the member's class points for the given class, so
			// another class can be previewed; if no level entry is found, it returns and leaves
			// the shown class and level as they were.
			entityLevel levelEntity = dbLevel.instance.GetLevel( classValue, member.classpoint[ (int)classValue ] );
			if ( null == levelEntity ) {
				return;
			}
			nowLevel = levelEntity.level;
			this.classValue = classValue;
		}

		public eCLASS classValue {
			set {
				// Setting a class rebuilds the skill list, goes back to page 1 and counts the
				// pages for pageElementNum slots per page before redrawing.
				skillParam = new ClassSkillParam( value );
				currentViewPageNum = 1;
				maxPageNum = skillParam.GetAllPageNum( pageElementNum );
				UpdateSkillInfoView();
			}
		}

		/// <summary>
		/// スキル情報画面の表示更新
		/// </summary>
		public void UpdateSkillInfoView() {
			// ページング設定
			UpdateArrowVisible();
			// Before any class has been set, every slot gets SkillData.Identity; detail buttons
			// are not destroyed on this path.
			if ( skillParam == null ) {
				for ( int i = 1; i <= pageElementNum; i ++ ) {
					setSkillInfo( i, SkillData.Identity, true, true );
				}
				return;
			}
			// Each redraw makes new detail buttons for trigger skills in Set, so the old ones are
			// destroyed first or they would pile up on the slots.
			SkillDetailListDestroy ();

			List<SkillData> pageSkillList = new List<SkillData>(); // 1ページあたりのスキルリスト
			//pageElementNumとlistCount、どちらが大きくても処理できるようにする
			skillParam.GetPageData ( currentViewPageNum, pageElementNum, pageSkillList );

			int maxClassLevel = 0;
			// i indexes the page's skill list, and j is the 1-based slot number that maps to the
			// child "Head{j}"; slots past the end of the list get SkillData.Identity.
			for ( int i = 0, j = 1; i < pageElementNum; i ++, j ++ ) {
				if ( i < pageSkillList.Count ) {
					bool dispLevel = false;
					// maxClassLevel starts at 0 on each page, so a class level label is shown only
					// when it is higher than every one before it on the page: levels 1, 1, 3 show,
					// hide, show, and a level of 0 is never shown.
					if ( maxClassLevel < pageSkillList[ i ].classLevel ) {
						maxClassLevel = pageSkillList[ i ].classLevel;
						dispLevel = true;
					}

					bool learn = true;
					// A nowLevel of 0 counts every skill as learned; otherwise a skill above the
					// level is grayed, so at level 5 a skill needing 8 is grayed and one needing 5
					// is white.
					if(nowLevel != 0){
						if (nowLevel < pageSkillList [i].classLevel) {
							learn = false;
						}
					}
					setSkillInfo( j, pageSkillList[ i ], dispLevel, learn);
				}else{
					setSkillInfo( j, SkillData.Identity, true, true );
				}
			}
		}

		private void UpdateArrowVisible() {
			// ページング設定
			bool visible = ( maxPageNum > 1 ) ? true : false;
			uiUtil.SetActive( root, PATH_ArrowLeft, visible );
			uiUtil.SetActive( root, PATH_ArrowRight, visible );
		}

		/// <summary>
		/// 次のページに遷移
		/// </summary>
		public void UpdateNextPage() {
			++currentViewPageNum;
			// Paging wraps: with 3 pages, next from page 3 goes to page 1.
			if ( currentViewPageNum > maxPageNum ) {
				currentViewPageNum = 1;
			}
			UpdateSkillInfoView();
		}

		/// <summary>
		/// 前のページに遷移
		/// </summary>
		public void UpdatePrevPage() {
			--currentViewPageNum;
			// With 3 pages, previous from page 1 goes to page 3.
			if ( currentViewPageNum < 1 ) {
				currentViewPageNum = maxPageNum;
			}
			UpdateSkillInfoView();
		}
			
		private void setSkillInfo( int slot, SkillData data, bool dispLevel = true, bool learn = true) {
			// A new SkillSetItem wrapper is made on each call, and it looks up its transforms
			// again under the slot's Head child.
			SkillSetItem item = GetSkillSetItem( slot );
			item.Set( data, dispLevel, learn );
		}

		protected override void OnChangeActive( bool isActive ) {
			if ( layout.IsDisp() ) {
				string tag = isActive ? onActiveOpenAnimTag : onActiveCloseAnimTag;
				// idle_out hides the view at once and closes any open detail popup; for other
				// tags, the animation is played only if it differs from the last one, so an
				// animation that is already running does not restart.
				if ( tag == "idle_out" ) {
					uiUtil.PlayAnim( root, tag );
					uiUtil.SetActive( root, false );
					SkillDetailPopup.Close ();
				}else if ( tag != uiUtil.GetLastAnim( root ) ){
					uiUtil.SetActive( root, true );
					uiUtil.PlayAnim( root, tag );
				}

			} else {
				// While the layout is not displayed, the view is only hidden and no animation is
				// played.
				uiUtil.SetActive( root, false );
			}
		}
			
		private void OnUIAnimationEndCallback( GameObject sender, string tag ) {
			// Hiding waits until the close animation ends so that it can be seen; the detail
			// buttons are destroyed at the same point.
			if ( tag == "close" ) {
				SkillDetailListDestroy ();
				uiUtil.SetActive ( root, false );
			}
		}

		protected override void OnDispose () {
		}
			
		private void SkillDetailListDestroy(){
			if (skillDetailList != null) {
				for (int i = 0; i < skillDetailList.Count; i++) {
					uiUtil.Destroy (skillDetailList[i].transform);
				}
				skillDetailList.Clear ();
			}
			// The popup is closed even when the list was never created.
			SkillDetailPopup.Close ();
		}

		private void OnTapArrowLeft( GameObject sender ) {
			UpdatePrevPage();
		}

		private void OnTapArrowRight( GameObject sender ) {
			UpdateNextPage();
		}

		private SkillSetItem GetSkillSetItem (int element) {
			// With no offset root or no matching Head child, an empty wrapper with no transforms
			// is returned.
			if (offsetRootTrans == null) {
				return new SkillSetItem();
			}
			var child = offsetRootTrans.FindChild (string.Format ("Head{0}", element));
			if (child == null) {
				return new SkillSetItem();
			}
			return new SkillSetItem (child, this);
		}

		private sealed class SkillSetItem
		{
			private Transform root;
			private Transform classLevel, skillInfo;
			private Transform iconRoot;
			private Transform skillIcon;
			private Transform rankIcon;
			/// <summary>
			/// Holds the slot's skill so that the press handler on its detail button opens that
			/// slot's skill.
			/// </summary>
			private SkillData skillData = default(SkillData);

			private ClassSkillInfo parent;

			public SkillSetItem()
			{}

			public SkillSetItem(Transform root_, ClassSkillInfo parent_)
			{
				root = root_;
				classLevel = root_.FindChild (PATH_ClassLevelLabel);
				skillInfo = root_.FindChild (PATH_SkillInfoLabel);
				iconRoot = root_.FindChild( PATH_SkillIconRoot );
				skillIcon = iconRoot.FindChild( PATH_SkillIconSprite );
				rankIcon = iconRoot.FindChild( PATH_SkillRankSprite );
				parent = parent_;
				skillData = SkillData.Identity;
			}

			/// <summary>
			/// スキルデータの登録
			/// </summary>
			/// <param name="data">スキルデータ</param>
			/// <param name="dispLevel">ClassLevelの表示するかどうか スキル欄が１行目以降の場合はfalse。そうでなければtrueにして下さい</param>
			public void Set( SkillData data, bool dispLevel, bool learn ) {
				// An invalid skill hides the whole slot and keeps the earlier skillData.
				if ( data.IsValid() == false ) {
					uiUtil.SetActive( root, false );
					return;
				}
				skillData = data;
				uiUtil.SetActive( root, true );

				bool useSkillIcon = false;
				bool isTriggerSkill = ClassSkillParam.IsTypeTrigger( data.type );
				// The icon group is shown only for trigger skills that have a database entry; a
				// detail button is added for every trigger skill, with or without an entry.
				if ( isTriggerSkill ) {
					// トリガースキルの場合のみ、アイコンとレアリティを表示する
					entityTriggerSkill entity = dbTriggerSkill.instance.Get ( data.skillId );
					if ( entity != null ) {
						uiUtil.SetClassSkillIconMini( skillIcon, !learn );
						uiUtil.SetSkillIconRank( rankIcon, entity.skillRank, !learn );
						useSkillIcon = true;
					}
                    AddSkillDetail(parent.oriSkillDetail, root);
				}
				uiUtil.SetActive( iconRoot, useSkillIcon );

				string skillInfoMsg;
				// Label entries show their own text; other skills use the skill id as the message
				// key, and trigger skills instead fill the name and level into a formatted
				// message.
				if ( data.IsLabel() ) {
					skillInfoMsg = data.skillLabel;
				} else {
					// トリガースキル - 名前とレベル
					skillInfoMsg = data.skillId;
					if ( isTriggerSkill ) {
						msgMng.instance.InsertMsg( "name", data.skillId );
						msgMng.instance.InsertMsg( "lv", data.level );
						skillInfoMsg = "SYS_HOME_SKILL_NAME_LV";
					}
				}
				uiUtil.SetLabelMsg( skillInfo, skillInfoMsg );
				uiUtil.SetLabelColor( skillInfo, learn ? Color.white : Color.gray );

				// When dispLevel is false, the class level label is hidden rather than left with
				// old text.
				if ( dispLevel ) {
					msgMng.instance.InsertMsg( "level", data.classLevel );
					uiUtil.SetLabelMsg( classLevel, "SYS_MEMBER_LV" );
					uiUtil.SetLabelColor( classLevel, learn ? Color.white : Color.gray );
				}
				uiUtil.SetActive( classLevel, dispLevel );
		
			}

            public void AddSkillDetail(GameObject original,Transform headRoot){
				if (parent.skillDetailList == null) {
					parent.skillDetailList = new List<GameObject> ();
				}
				// Clones the detail button template and puts it under the slot; it is added to the
				// parent's list so that the next redraw or the close animation destroys it.
				GameObject buttonObj = MonoBehaviour.Instantiate (original) as GameObject;
                Transform buttonOffset = buttonObj.transform.FindChild("Offset");
                buttonOffset.transform.position = new Vector3(SKILLDETAIL_BUTTON_X, 0);    //ボタン位置が適当

                uiUtil.SetParent (buttonObj.transform, headRoot);
                // Pressing opens the popup and releasing closes it, so the details are shown only
                // while the button is held.
                euiButton.AddTouchEvent (buttonObj.transform, "Offset/Btn_Img", EarthUIButton.Trigger.OnPress, OnPressDetail); //Offset配下にコライダを設置
                euiButton.AddTouchEvent (buttonObj.transform, "Offset/Btn_Img", EarthUIButton.Trigger.OnRelease, OnReleaseDetail);
				uiUtil.SetActive (buttonObj, true);

				parent.skillDetailList.Add (buttonObj);
			}

			private void OnPressDetail( GameObject sender ) {
				OpenDetailPopup( skillData, sender.transform );
			}

			private void OnReleaseDetail( GameObject sender ) {
				SkillDetailPopup.Close ();
			}

			public static void OpenDetailPopup( SkillData data, Transform button, System.Action OnCloseDetailPopup = null) {
				if ( button == null ) {
					return;
				}

				BoxCollider cldr = button.GetComponentInChildren<BoxCollider>();
				Vector3 pos = button.parent.localPosition;
				Vector3 scale = button.localScale;
				// Lifts the anchor by the collider's top edge scaled by how far the button has
				// shrunk: scale.y 1 adds nothing, and scale.y 0.9 with center.y 0 and size.y 40
				// adds 4.
				pos.y += ( cldr.center.y + cldr.size.y ) * ( 1f - scale.y );
				uiUtil.LocalPosToScreenPos( ref pos, button.parent );
				// After the conversion to screen space, x is set back to the parent's local x.
				pos.x = button.parent.localPosition.x;

				// The close callback is optional, and it is invoked only when one was given.
				SkillDetailPopup.Open ( data, pos, () => {
					if (OnCloseDetailPopup != null)
						OnCloseDetailPopup.Invoke ();
				});
			}
		}
	}
}
