/*
 * Shows a single icon in the stamp layout, picking the sprite source by property type. Items and
 * currency use the id itself, and equipment goes through the equipment path. Skills use the
 * item-database icon filename, or else the category index.
 */
using UnityEngine;
using Earth;
using Earth.Primitive;
using Earth.PartyUI.View;

namespace Earth.LoginUI.View
{
	class StampIconView : BaseIconView
	{
		private Transform iconTrans;

		public StampIconView(euiLoginIconItem loginIconItem, Transform uiRoot)
			: base(loginIconItem, uiRoot)
		{
			iconTrans = FindChildFromRoot("Icon_Item");
		}

		protected override string RootPath
		{
			get {
				return "Offset/Login_Item";
			}
		}

		public euiLoginIconItem.Property property
		{
			set {
				if (!value.IsValid())
				{
					return;
				}
				
				if (value.IsItem() || value.IsCurrency())
				{
					SetupIconSprite(iconTrans, value.id);
				}
				else if (value.IsEquip())
				{
					SetupEquipIconSprite(iconTrans, value.id);
				}
				else if (value.IsSkill())
				{
					string iconFilename = null;
					var ent = dbItem.instance.Get(value.id);
					if( ent != null )
					{
						iconFilename = ent.iconFilename;
					}
					if (!string.IsNullOrEmpty(iconFilename))
					{
						SetupIconSprite(iconTrans, iconFilename);
					}
					else
					{
						// Unlike in the skill cell, no rank badge is drawn here, only the category
						// sprite.
						SetupIconSprite(iconTrans, value.Get("category"));
					}
				}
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
