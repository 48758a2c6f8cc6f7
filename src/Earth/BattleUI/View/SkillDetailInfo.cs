/*
 * Fills a skill detail panel with a skill's name, level, description, cast-time text, icon and
 * rank sprite. The panel can be filled from an infoSkillOrb or from a SkillData looked up in
 * dbTriggerSkill. Both paths set message parameters through msgMng just before each label that
 * uses them, then load the icon and rank sprites. If no sprite is ready yet, they fall back to
 * starting the sprite setup. Becoming active plays "open". Becoming inactive either plays "close"
 * or hides the root at once.
 */
using UnityEngine;
using Earth.PartyUI;
using Earth.PartyUI.View;
using Earth.PartyUI.ClassParam;
using Earth.PartyUI.Extentions;

namespace Earth.BattleUI.View
{
	/// <summary>
	/// SkillDetailInfo.
	/// </summary>
	public class SkillDetailInfo : BaseUIView
	{
		/// <summary>
		/// This keeps the last orb applied, so setting the same orb again does not rebuild the
		/// labels.
		/// </summary>
		private infoSkillOrb orbInfo_;		// 「実際に」表示中のスキル情報.

		private Transform nameLabelTrans;
		private Transform levelLabelTrans;
		private Transform detailLabelTrans;
		private Transform CTLabelTrans;
		private Transform mainSkillLabelTrans;
		private Transform iconTrans;
		private Transform rankTrans;

		#region BaseUIView implements members

		public SkillDetailInfo(euiLayoutBase layout, Transform uiRoot, EarthUIAnimator.CallBackAnimEvent onUIAnimEnd) : base(layout, uiRoot)
		{
			// 各子要素の取得.
			nameLabelTrans = FindChildFromRoot("Offset/Item_Dtl_Obj/Skill_Name_Label");
			levelLabelTrans = FindChildFromRoot("Offset/Item_Dtl_Obj/Skill_Level_Label");
			detailLabelTrans = FindChildFromRoot("Offset/Item_Dtl_Obj/Dtl_Info/Text Label");
			CTLabelTrans = FindChildFromRoot("Offset/Item_Dtl_Obj/CT_Icon/CT_Info_Label");
			mainSkillLabelTrans = FindChildFromRoot("Offset/Item_Dtl_Obj/Dtl_Info/Skill_Icon_Set/MainSkill_Label");
			iconTrans = FindChildFromRoot("Offset/Item_Dtl_Obj/Dtl_Info/Skill_Icon_Set/Skill_Icon");
			rankTrans = FindChildFromRoot("Offset/Item_Dtl_Obj/Dtl_Info/Skill_Icon_Set/Skill_Rank");

			uiUtil.InitAnim(root,
							null,
							new string[] { "open", "close", "idle_out" }
			);
			uiUtil.RegisterAnimCallBack(root, onUIAnimEnd);
			// The panel starts hidden until a caller activates it.
			active = false;
		}

		protected override string RootPath
		{
			get { return null; }
		}

		public infoSkillOrb orbInfo
		{
			set
			{
				// Only a repeat of the same non-null reference returns early. Any other orb
				// refreshes every label.
				if(orbInfo_ != null && orbInfo_ == value)
				{
					return ;
				}

				orbInfo_ = value;
				entityTriggerSkill ent = orbInfo_.mTriggerSkill;
				if(ent == null)
				{
					// Without a trigger skill the panel is hidden and the labels keep their
					// previous text.
					active = false;
					return ;
				}
				
				uiUtil.SetLabelMsg(nameLabelTrans, orbInfo_.skillId);
				// InsertMsg must come right before SetLabelMsg so the level text's "num"
				// placeholder uses this orb's level.
				msgMng.instance.InsertMsg("num", orbInfo_.level);
				uiUtil.SetLabelMsg(levelLabelTrans, "SYS_BTL_SKILL_LV");

				// The message tag is set from the level before the "_INFO" text is resolved, so
				// the description matches that level.
				ent.SetMessageTag(orbInfo_.level);
				uiUtil.SetLabelMsg(detailLabelTrans, orbInfo_.skillId + "_INFO");

				msgMng.instance.InsertMsg("ct", orbInfo_.GetRecastTime());
				uiUtil.SetLabelMsg(CTLabelTrans, "SYS_BTL_SKILL_CT");
				uiUtil.SetActive(mainSkillLabelTrans, false);

				this.LoadIconSprite(ent);
				this.LoadRankSprite(ent);
			}
		}

		public SkillData skillData
		{
			set
			{
				entityTriggerSkill entity = dbTriggerSkill.instance.Get(value.skillId);

				if(entity == null)
				{
					active = false;
					return ;
				}
				
				var lv = value.level;
				var skillId = entity.id;
				
				uiUtil.SetLabelMsg(nameLabelTrans, skillId);
				msgMng.instance.InsertMsg("num", lv);
				uiUtil.SetLabelMsg(levelLabelTrans, "SYS_BTL_SKILL_LV");
				
				entity.SetMessageTag(lv);
				uiUtil.SetLabelMsg(detailLabelTrans, skillId + "_INFO");
				
				// The cast time is worked out from the entity for the data's level and truncated
				// to an int before it fills "ct".
				msgMng.instance.InsertMsg("ct", (int)entity.GetRecastTimeWithLevel(lv));
				uiUtil.SetLabelMsg(CTLabelTrans, "SYS_BTL_SKILL_CT");
				uiUtil.SetActive(mainSkillLabelTrans, false);

				this.LoadIconSprite(entity);
				this.LoadRankSprite(entity);
			}
		}

		private void LoadIconSprite(entityTriggerSkill ent)
		{
			string filename = null;
			var item = dbItem.instance.Get(ent.id);
			// A class skill always uses button_skill07. Any other item uses its own icon filename.
			if (Earth.Item.IsClassSkill(item)) {
				// クラススキルアイコンは共通.
				filename = "button_skill07";
			} else if (item != null) {
				filename = item.iconFilename;
			}
			// When no filename was found, non-guard skills use their two-digit category, so
			// category 3 gives "button_skill03". Guard skills share button_skill06.
			if (string.IsNullOrEmpty(filename)) {
				// 特定アイテムではないのでカテゴリベースでアイコンを取得.
				if (!ent.IsGuardSkill()) {
					// ガードスキル以外はカテゴリベースのファイル名.
					filename = string.Format("button_skill{0:00}", (int)ent.skillCategory);
				} else {
					// ガードスキルはまとめて固定ファイル.
					filename = "button_skill06";
				}
			}

			// TrySetupSprite is tried first, and StartSetupSprite is the fallback when it returns
			// false.
			if(!this.TrySetupSprite(iconTrans, filename))
			{
				this.StartSetupSprite(iconTrans, filename);
			}
		}

		private void LoadRankSprite(entityTriggerSkill ent)
		{
			uiUtil.SetActive(rankTrans, true);
			// The rank value is formatted into the sprite name as it is, and the rank object is
			// shown before the sprite loads.
			var filename = string.Format("yk_skill_rank_text_{0}", ent.skillRank);
			if(!this.TrySetupSprite(rankTrans, filename))
			{
				this.StartSetupSprite(rankTrans, filename);
			}
		}

		protected override void OnChangeActive(bool isActive)
		{
			if(isActive)
			{
				// Openアニメーション.
				uiUtil.PlayAnim(root, "open");
			}
			else
			{
				// The "close" animation is played only if "open" was the last animation. Otherwise
				// the root is hidden without animation.
				if(uiUtil.GetLastAnim(root) == "open")
				{
					// @note Openアニメ中の場合はCloseアニメを再生する。
					uiUtil.PlayAnim(root, "close");
				}
				else
				{
					uiUtil.SetActive(root, false);
				}
			}
		}
		
		protected override void OnDispose()
		{
		}
		#endregion
	}
}
