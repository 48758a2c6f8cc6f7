/// <summary>
/// Shows a badge with a number or short text over an image whose width grows with the text length.
/// Load requests the "Badge" object. Initialize then instantiates it under this transform,
/// optionally reparents and positions it, hides it and sets count to 0. Both setters do nothing
/// until Initialize has created uiRootTrans.
/// </summary>
public class euiBadge : euiLayout
{
	UnityEngine.Transform uiRootTrans = null;

	nguiObject badgeUI = null;

	public int count
	{
		set
		{
			if (uiRootTrans == null)
			{
				return;
			}
			var length = value.ToString()
				.Length;

			var sizeList = new int[]
			{
				64,
				84,
				116
			};

			// Width comes from the character count: 7 gives 64, 42 gives 84, and 100 or more gives
			// 116. The clamp keeps the index within 0 to 2.
			uiUtil.SetSpriteWidth(uiRootTrans, "Offset/Badge_Img", sizeList[UnityEngine.Mathf.Clamp(length - 1, 0, 2)]);

			// Three or more characters show the fixed limit message instead of the number.
			if (length >= 3)
			{
				uiUtil.SetLabelMsg(uiRootTrans, "Offset/Badge_Num Label", "SYS_HOME_BADGE_LIMIT");
			}
			else
			{
				uiUtil.SetLabelNum(uiRootTrans, "Offset/Badge_Num Label", value);
			}
		}
	}

	public string str
	{
		set
		{
			if (uiRootTrans == null)
			{
				return;
			}

			// An empty string gives length 0, which clamps to index 0 and a width of 64. Text
			// longer than three characters is still shown in full.
			var length = value.ToString()
				.Length;
			if (length >= 3)
			{
				length = 3;
			}
			var sizeList = new int[]
			{
				64,
				84,
				116
			};
			uiUtil.SetSpriteWidth(uiRootTrans, "Offset/Badge_Img", sizeList[UnityEngine.Mathf.Clamp(length - 1, 0, 2)]);
			uiUtil.SetLabelText(uiRootTrans, "Offset/Badge_Num Label", value);
		}
	}

	public void Load()
	{
		badgeUI = LoadObject("Badge");
	}

	public void Initialize()
	{
		Initialize(UnityEngine.Vector3.zero);
	}

	public void Initialize(UnityEngine.Vector3 position, UnityEngine.Transform rootTrans = null)
	{
		// 存在しないのであれば、作ります

		if (badgeUI != null && badgeUI.gameObject == null)
		{
			// The instance is only created if none exists yet, so calling Initialize again reuses
			// the existing badge.
			uiRootTrans = badgeUI.Instantiate(m_transform)
				.transform;
		}
		
		// 親の登録
		if (rootTrans != null)
		{
			uiUtil.SetParent(m_transform, rootTrans);
		}
		
		// 位置の登録

		m_transform.localPosition = position;

		// 設定の更新

		m_visible = false;
		count = 0;
	}

	public override bool isLoaded
	{
		get
		{
			if (badgeUI != null && !badgeUI.isLoaded)
			{
				return false;
			}
			return true;
		}
	}

	public override bool isError
	{
		get
		{
			if (badgeUI != null)
			{
				if (badgeUI.isError)
				{
					return true;
				}
			}
			return false;
		}
	}

	public override void ChangeLoadPriority(int pri)
	{
		if (badgeUI != null)
		{	
			badgeUI.ChangeLoadPriority(pri);
		}
	}

	public override void Unload()
	{
		base.Unload();
		UnloadObject(ref badgeUI);
	}
}
