/*
 * Static helpers for item icon panels: a readiness check over three manager singletons, a routine
 * that fills an icon panel's child nodes according to display flags, and a lookup for the panel's
 * background sprite name. The panel routine finds fixed child paths under "Btn_Item" and skips any
 * that are missing. Sprites are replaced only when already loaded without error.
 */
using UnityEngine;

public class euiItemUtil {
	/// <summary>
	/// Bits combine; each is tested as (flag &amp; bit)==bit, so All shows every element.
	/// </summary>
	[System.Flags]
	public enum eDispFlag {
		None	= 0,
		Name	= (1<<0),
		Count	= (1<<1),
		Rare	= (1<<2),
		Equip	= (1<<3),
		New		= (1<<4),
		All		= Name|Count|Rare|Equip|New,
	}

	/// <summary>
	/// Checks run in order and the first failing one returns false.
	/// </summary>
	public static bool IsEnable() {
		if ( !SingletonMonoBehaviour<nguiMng>.instance.isInit ) {		return false;	}
		if ( !SingletonMonoBehaviour<msgMng>.instance.isEnable ) {		return false;	}
		if ( !SingletonMonoBehaviour<dbUser>.instance.IsValid() ) {		return false;	}
		return true;
	}

	public static void  SetIconPanel( nguiObject iconPanel, string id, string icon, string ground, eDispFlag flag ) {
		// A null or disabled panel, or one without a transform, is left untouched.
		if ( iconPanel!=null && iconPanel.isEnable && iconPanel.transform!=null ) {
			Transform	t;
			bool		disp;
			t		= iconPanel.transform.FindChild( "Btn_Item/Name_Label" );
			disp	= (flag & eDispFlag.Name)==eDispFlag.Name;
			if ( t != null ) {
				if ( disp ) {
					uiUtil.SetLabelMsg( t, id );
				}
				t.gameObject.SetActive( disp );
			}
			t		= iconPanel.transform.FindChild( "Btn_Item/Num_Label" );
			disp	= (flag & eDispFlag.Count)==eDispFlag.Count;
			if ( t != null ) {
				if ( disp ) {
					int	ownedCount	= SingletonMonoBehaviour<dbUser>.instance.CountItem( id );
					// The owned count is inserted under "num" before the label is set, so the
					// message for that key can fill it in.
					SingletonMonoBehaviour<msgMng>.instance.InsertMsg( "num", ownedCount );
					uiUtil.SetLabelMsg( t, "SYS_NUM_3" );
				}
				t.gameObject.SetActive( disp );
			}
			t		= iconPanel.transform.FindChild( "Btn_Item/Star" );
			disp	= (flag & eDispFlag.Rare)==eDispFlag.Rare;
			if ( t != null ) {
				t.gameObject.SetActive( false );
			}
			t		= iconPanel.transform.FindChild( "Btn_Item/E_Mark" );
			disp	= (flag & eDispFlag.Equip)==eDispFlag.Equip;
			if ( t != null ) {
				t.gameObject.SetActive( disp );
			}
			t		= iconPanel.transform.FindChild( "Btn_Item/New" );
			disp	= (flag & eDispFlag.New)==eDispFlag.New;
			if ( t != null ) {
				t.gameObject.SetActive( disp );
			}
			t		= iconPanel.transform.FindChild( "Btn_Item/Icon_Item" );
			// If the icon name is null, not loaded or in error, the current sprite stays.
			if ( t != null && icon!=null && SingletonMonoBehaviour<nguiSpriteMng>.instance.IsLoaded( icon ) && !SingletonMonoBehaviour<nguiSpriteMng>.instance.IsError( icon ) ) {
				SingletonMonoBehaviour<nguiSpriteMng>.instance.SetSprite( t, icon );
			}
			t		= iconPanel.transform.FindChild( "Btn_Item" );
			if ( t != null && ground!=null && SingletonMonoBehaviour<nguiSpriteMng>.instance.IsLoaded( ground ) && !SingletonMonoBehaviour<nguiSpriteMng>.instance.IsError( ground ) ) {
				SingletonMonoBehaviour<nguiSpriteMng>.instance.SetSprite( t, ground );
			}
		}
	}

	public static string	GetIconPanelGroundName( string itemId ) {
		string	res;
		// Non-equipment ids keep this default; equipment gets red for the weapon part and blue for
		// any other part.
		res	= "button_item";
		if ( SingletonMonoBehaviour<dbEquipment>.instance.Is( itemId ) ) {
			entityEquipment		equip;
			eEQUIPMENT_PART		part;
			equip	= SingletonMonoBehaviour<dbEquipment>.instance.Get( itemId );
			part	= Earth.Equip.CategoryToPart( (eEQUIPMENT_CATEGORY)equip.category );
			if ( part == eEQUIPMENT_PART.WEAPON ) {
				res	= "button_item_red";
			} else {
				res	= "button_item_blue";
			}
		}
		return res;
	}
}
