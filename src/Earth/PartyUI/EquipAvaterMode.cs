/*
 * Opens, closes and checks one party equipment scene for a given party slot, in one of three view
 * modes. The three mode wrappers call Open, which reuses an existing scene or adds one, sets the
 * party number and mode, wraps the close callback, then starts and shows it. Close and
 * IsReadyClose look up the same scene.
 */
using System;

namespace Earth.PartyUI
{
	public static class EquipAvaterMode
	{
		static public void OpenWeaponMode(int partyNum, int partyOrder, Action onCloseUIAction)
		{
			Open(partyNum, partyOrder, onCloseUIAction, euiPartyEquipAvaterMode.EquipViewMode.Equip);
		}
		static public void OpenSupportMode(int partyNum, int partyOrder, Action onCloseUIAction)
		{
			Open(partyNum, partyOrder, onCloseUIAction, euiPartyEquipAvaterMode.EquipViewMode.Support);
		}
		static public void OpenDressUpMode(int partyNum, int partyOrder, Action onCloseUIAction)
		{
			Open(partyNum, partyOrder, onCloseUIAction, euiPartyEquipAvaterMode.EquipViewMode.DressUp);
		}

		static public void Open(int partyNum, int partyOrder, Action onCloseUIAction, euiPartyEquipAvaterMode.EquipViewMode mode)
		{
			euiPartyEquipAvaterMode scene = nguiMng.instance.GetScene<euiPartyEquipAvaterMode>();
			if (scene == null)
			{
				scene = nguiMng.instance.AddScene<euiPartyEquipAvaterMode>(-1);
			}
			scene.partyNum = partyNum;
			scene.equipMode = mode;
			// The wrapper skips the call when onCloseUIAction is null, so callers may pass null.
			scene.OnCloseAction = delegate ()
			{
				if (onCloseUIAction != null)
				{
					onCloseUIAction();
				}
			};
			scene.StartScene();
			// Support mode skips the target update, so partyOrder goes unused there.
			if (mode != euiPartyEquipAvaterMode.EquipViewMode.Support)
			{
				// アバター＆装備を着替えるキャラを更新
				scene.UpdateEquipTargetInfo(partyOrder);
			}
			scene.Disp();
		}

		static public void Close()
		{
			euiPartyEquipAvaterMode scene = nguiMng.instance.GetScene<euiPartyEquipAvaterMode>();
			if (scene != null)
			{
				scene.EndScene();
			}
		}

		static public bool IsReadyClose()
		{
			euiPartyEquipAvaterMode scene = nguiMng.instance.GetScene<euiPartyEquipAvaterMode>();
			// A missing scene also counts as ready, so this returns true.
			if (scene == null || scene.EquipmentAvaterIsReady())
				return true;

			return false;
		}
	}

}
