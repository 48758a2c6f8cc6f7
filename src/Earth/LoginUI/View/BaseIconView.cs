/*
 * Shared base for the login reward icon views. It keeps the owning euiLoginIconItem so that sprite
 * indices can be turned into names. It applies a sprite by trying TrySetupSprite first and falling
 * back to StartSetupSprite, and it writes item and skill name labels through msgMng and uiUtil.
 */
using UnityEngine;
using Earth;
using Earth.PartyUI.View;

namespace Earth.LoginUI.View
{
	abstract class BaseIconView : BaseUIView
	{
		private euiLoginIconItem loginIconUI;

		public BaseIconView(euiLoginIconItem loginIconUI, Transform uiRoot)
			: base(loginIconUI, uiRoot)
		{
			this.loginIconUI = loginIconUI;
		}

		protected void SetupEquipIconSprite(Transform spriteTrans, string id)
		{
			SetupIconSprite(spriteTrans, id);
		}
		
		protected void SetupIconSprite(Transform spriteTrans, int id)
		{
			string name;
			// If the index has no name, or the owner has not started loading its sprites yet, the
			// sprite is left untouched.
			if (loginIconUI.TryGetIconSpriteName(id, out name))
			{
				SetupIconSprite(spriteTrans, name);
			}
		}
		
		protected void SetupIconSprite(Transform spriteTrans, string name)
		{
			if (!TrySetupSprite(spriteTrans, name))
			{
				StartSetupSprite(spriteTrans, name);
			}
		}

		// 装備の専用の名前表示処理.
		protected void SetEquipUniqueName( Transform labelTrans, ref euiLoginIconItem.Property property )
		{
			// 大精霊の守りの場合はレベルを表示する.
			int buildup = property.Get("buildup");
			if( buildup > 0 )
			{
				// Both values are inserted before SetLabelMsg, so the format key has its name and
				// number to fill in.
				msgMng.instance.InsertMsg( "name", property.nameId, eMsgKind.TEXT );
				msgMng.instance.InsertMsg( "num", buildup );
				uiUtil.SetLabelMsg( labelTrans, "SYS_EQUIP_BUILDUP_NAME" );
			}
			else 
			{
				uiUtil.SetLabelMsg( labelTrans, property.nameId );
			}
		}

		// スキルの専用の名前表示処理.
		protected void SetSkillUniqueName( Transform labelTrans, ref euiLoginIconItem.Property property )
		{
			uiUtil.SetLabelMsg( labelTrans, property.id );
		}
	}
}
