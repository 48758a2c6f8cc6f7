/*
 * Fills the skill cell from a skill property. If the item database has an icon filename, that
 * sprite replaces the rank badge and category sprite. Otherwise the owner turns the stored rank
 * and category indices into sprite names. The name label uses the skill id as its message key.
 */
using UnityEngine;
using Earth;
using Earth.Primitive;
using Earth.PartyUI.View;

namespace Earth.LoginUI.View
{
	class SkillIconView : BaseIconView
	{
		private Transform nameTrans;
		private Transform categoryTrans;
		private Transform rankTrans;

		public SkillIconView(euiLoginIconItem loginIconItem, Transform uiRoot)
			: base(loginIconItem, uiRoot)
		{
			nameTrans		= FindChildFromRoot("Skill_Name");
			rankTrans		= FindChildFromRoot("Skill_Slot_Btn1/Rank_Icon");
			categoryTrans	= FindChildFromRoot("Skill_Slot_Btn1/Skill_Basic_Info");
		}

		protected override string RootPath
		{
			get {
				return "Offset/Skill_Btn";
			}
		}

		public euiLoginIconItem.Property property
		{
			set {
				if (!value.IsValid())
				{
					return;
				}
				
				// スキルアイテム.
				string iconFilename = null;
				var ent = dbItem.instance.Get(value.id);
				if( ent != null )
				{
					iconFilename = ent.iconFilename;
				}
				// A missing database entry and an empty filename both fall through to the
				// index-based sprites.
				if (!string.IsNullOrEmpty(iconFilename))
				{
					uiUtil.SetActive(rankTrans, false);
					SetupIconSprite(categoryTrans, iconFilename);
				}
				else
				{
					uiUtil.SetActive(rankTrans, true );
					SetupIconSprite(rankTrans, value.Get("rank"));
					SetupIconSprite(categoryTrans, value.Get("category"));
				}
				
				SetSkillUniqueName(nameTrans, ref value);
			}
		}

		protected override void OnChangeActive(bool isActive)
		{
			uiUtil.SetActive(root, isActive);
		}

		protected override void OnDispose()
		{
		}
	}
}
