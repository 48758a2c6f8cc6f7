/*
 * Drives the standard item cell. The property setter shows the background, icon, name and, except
 * for currencies, a count badge. SetupPropertyInfo fills in only the name and count text, over an
 * icon that another view draws. Currency, equipment and plain items each take their own name and
 * sprite path.
 */
using UnityEngine;
using Earth;
using Earth.Primitive;
using Earth.PartyUI.View;

namespace Earth.LoginUI.View
{
	class ItemIconView : BaseIconView
	{
		private EarthUISprite bgSprite;
		private Transform nameTrans;
		private Transform iconTrans;
		private Transform countBgTrans;
		private Transform countNumTrans;

		public ItemIconView(euiLoginIconItem loginIconItem, Transform uiRoot)
			: base(loginIconItem, uiRoot)
		{
			bgSprite = root.GetComponent<EarthUISprite>();
			nameTrans = FindChildFromRoot("Name_Label");
			iconTrans = FindChildFromRoot("Icon_Item");
			countBgTrans = FindChildFromRoot("Num_Back");
			countNumTrans = FindChildFromRoot("Num_Label");
		}

		protected override string RootPath
		{
			get {
				return "Offset/Btn_Item";
			}
		}

		public euiLoginIconItem.Property property
		{
			set {
				// An invalid property returns here and leaves whatever the cell showed before.
				if (!value.IsValid())
				{
					return;
				}

				bgSprite.enabled = true;

				uiUtil.SetActive(iconTrans, true);

				uiUtil.SetActive(nameTrans, true);
				SetName(value);
				
				if (value.IsCurrency())
				{
					// アイテム(貨幣)は残数を特に表示しない
					uiUtil.SetActive(countBgTrans, false);
					uiUtil.SetActive(countNumTrans, false);
					SetupIconSprite( iconTrans, value.id );
				}
				else if (value.IsEquip())
				{
					int count = value.Get("count");
					bool bActive = true;
					uiUtil.SetActive(countBgTrans, bActive);
					uiUtil.SetActive(countNumTrans, bActive);
					if (bActive)
					{
						SetCount(count);
					}
					SetupEquipIconSprite(iconTrans, value.id);
				}
				else
				{
					uiUtil.SetActive(countBgTrans, true);
					uiUtil.SetActive(countNumTrans, true);
					int count = value.Get("count");
					SetCount( count );
					SetupIconSprite( iconTrans, value.id );
				}
			}
		}

		public void SetupPropertyInfo(euiLoginIconItem.Property property, bool showName)
		{
			// Background and icon are turned off because this call supplies only name and count
			// text. euiLoginIconItem pairs it with the stamp or skill view, which draws the icon.
			bgSprite.enabled = false;

			uiUtil.SetActive(iconTrans, false);
			
			uiUtil.SetActive(nameTrans, showName);
			SetName(property);
			
			int count = property.Get("count");

			// An Identity property fails IsValid, so the badge is hidden rather than showing the 0
			// that Get returns.
			bool bActive = property.IsValid() && !property.IsCurrency();
			uiUtil.SetActive(countBgTrans, bActive);
			uiUtil.SetActive(countNumTrans, bActive);
			
			if (bActive)
			{
				SetCount(count);
			}
		}

		public void SetName(euiLoginIconItem.Property property)
		{
			if (property.IsCurrency())
            {
			    string storeKey = "SYS_Tool_NUM_1";		// ジェム.
			    // Any other currency id keeps the default key.
			    if (property.id == "ITMG0002")
			    {
				    storeKey = "SYS_LOGIN_GEMCOUNT";	// 魔香石.
			    }
			    msgMng.instance.InsertMsg("num", property.Get("count"));
			    uiUtil.SetLabelMsg(nameTrans, storeKey);
            }
			else if (property.IsEquip())
			{
				// 装備の場合は専用の名前
				SetEquipUniqueName( nameTrans, ref property );
			}
			else
			{
				uiUtil.SetLabelMsg(nameTrans, property.id);
			}
		}

		public void SetCount( int count )
		{
			Point p			= getSpriteSizeFromDigits(count);
			uiUtil.SetSpriteSize(countBgTrans, p.x, p.y);
			uiUtil.SetLabelNum( countNumTrans, count );
		}

		private Point getSpriteSizeFromDigits(int count)
		{
			// The width grows by 32 for each character of the decimal text: 7 gives 128x64, and
			// 1200 gives 224x64. A minus sign also counts as a character.
			int digit = count.ToString().Length;
			return new Point(96+32*digit,64);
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
