/*
 * Builds and shows the confirmation dialogs used on the party equipment screen. EquipMsgData
 * collects the main message and the yes and no button texts. Its factory methods fill in the text
 * keys and insert names. DialogChangeEquip then passes the collected messages to
 * Earth.Dialog.Disp.
 */
using Earth.PartyUI.Extentions;

public static class euiPartyEquipUtil
{
	public struct EquipMsgData
	{
		public msgInfo main;
		public msgInfo yes;
		public msgInfo no;

		public bool IsValid()
		{
			// Only main is checked; yes and no are not.
			return main != null;
		}

		public static EquipMsgData CreateChangeMsg( entityMember member, bool isEquip )
		{
			EquipMsgData equipmsgdata = new EquipMsgData();
			if ( isEquip )
			{
				// Equipping and dressing up use different confirmation texts. Both texts get the
				// member's name inserted under the key "name".
				equipmsgdata.main = new msgInfo( "SYS_EQUIP_CONFIRM_CHANGE_EQUIP", eMsgKind.NORMAL );
			}
			else
			{
				equipmsgdata.main = new msgInfo( "SYS_DRESSUP_CONFIRM_CHANGE_DRESSUP", eMsgKind.NORMAL );
			}
			equipmsgdata.main.InsertMsg( "name", member.name, eMsgKind.STR_DATA );
			equipmsgdata.yes = new msgInfo( "SYS_YES", eMsgKind.NORMAL );
			equipmsgdata.no = new msgInfo( "SYS_NO", eMsgKind.NORMAL );
			return equipmsgdata;
		}

		public static EquipMsgData CreateAcc2ChangeMsg( infoEquipmentUnique equipInfo, infoEquipmentUnique removeInfo )
		{
			EquipMsgData messageData = new EquipMsgData();
			messageData.main = new msgInfo( "SYS_EQUIP_CONFIRM_CHANGE_EQUIP_ACC", eMsgKind.NORMAL );
			// The item being equipped is inserted under "equip" and the item being removed under
			// "remove". Both names include their build-up text.
			messageData.main.InsertMsg( "equip", equipInfo.CreateItemNameWithBuildUpText(), eMsgKind.STR_DATA );
			messageData.main.InsertMsg( "remove", removeInfo.CreateItemNameWithBuildUpText(), eMsgKind.STR_DATA );
			messageData.yes = new msgInfo( "SYS_YES", eMsgKind.NORMAL );
			messageData.no = new msgInfo( "SYS_NO", eMsgKind.NORMAL );
			return messageData;
		}
	}
	public static void DialogChangeEquip( euiPartyEquipUtil.EquipMsgData msgData, euiDialog.CallBack callback = null )
	{
		Earth.Dialog.Disp( msgData.main, msgData.yes, msgData.no, callback );
	}

	public static void DialogCantEquip( entityMember member, euiDialog.CallBack callback = null )
	{
		// When member is null, no dialog opens and the callback is called right away with false.
		if ( member != null )
		{
			string msg_id = member.IsMale() ? "SYS_EQUIP_CANT_EQUIP_MALE" : "SYS_EQUIP_CANT_EQUIP_FEMALE";
			msgInfo main = new msgInfo( msg_id, eMsgKind.NORMAL );
			main.InsertMsg( "name", member.name, eMsgKind.STR_DATA );
			msgInfo yyes = new msgInfo( "SYS_OK", eMsgKind.NORMAL );
			// Only an OK button is given; the second button is null.
			Earth.Dialog.Disp( main, yyes, null, callback );
		}
		else if ( callback != null )
		{
			callback( false );
		}
	}
}
