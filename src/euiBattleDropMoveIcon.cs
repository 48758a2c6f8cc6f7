/*
 * Holds the state of one drop icon that flies from where an item dropped in battle to its stacked
 * counter icon. The constructor loads the flying sprite, and euiBattleDrop's drop coroutine then
 * calls CalcCropScreenPos first. After that it either calls Drop for a short fall in place, or
 * calls MoveStart, Move and MoveEnd in order, polling IsMoving between steps.
 */
using UnityEngine;

/// <summary>
/// バトルドロップ用移動アイコン
/// </summary>
public class euiBattleDropMoveIcon
{
	/// <summary>
	/// 移動アイコンのレンダーキュー.
	/// </summary>
	public static int PanelRenderQueue
	{
		get { return euiSceneRenderQueue.GetDefault<euiBattleWindowFront>(); }
	}

	/// <summary>
	/// パネル名.
	/// </summary>
	private const string PanelName = "DropMoveIcon";

	public int dropId;					//!< DropUITransferデータのインデックス.
	public string itemId;				//!< アイテムID.
	public int itemNum;					//!< アイテム数.
	public Vector3 dropPos;				//!< ドロップ座標.
	public euiMoveIcon moveIcon;		//!< 移動アイコン.
	public Earth.BattleUI.DropItem.ePlayMode		playMode;	//!< 演出モード.
	/// <summary>
	/// Step counter advanced by euiBattleDrop.DropUpdate. Step 0 crops the position, step 1 starts
	/// the effect, steps 2 and 3 wait for motion, and any later step unloads. Play resets it to 0
	/// when the mode changes.
	/// </summary>
	public int state;
	/// <summary>
	/// Remaining drop time: GAMEDEFINE.TIME_ITEM_DROP divided by battle speed, reduced each frame
	/// by deltaTime times speed; at zero the mode returns to Idle.
	/// </summary>
	public float time;
	public euiBattleDropIcon dropIcon;

	/// <summary>
	/// コンストラクタ.
	/// </summary>
	/// <param name="dropId"> DropUITransferデータのインデックス. </param>
	/// <param name="itemId"> アイテムID. </param>
	/// <param name="itemNum"> アイテム数. </param>
	/// <param name="dropPos"> ドロップ座標. </param>
	/// <param name="loadPriority"> ロード優先度. </param>
	public euiBattleDropMoveIcon(int dropId, string itemId, int itemNum, Vector3 dropPos, int loadPriority)
	{
		this.dropId = dropId;
		this.itemId = itemId;
		this.itemNum = itemNum;
		this.dropPos = dropPos;
		this.moveIcon = null;

		// With an empty id or non-positive count no sprite exists, so loading reports done without
		// error and every motion method does nothing.
		if (!string.IsNullOrEmpty(itemId) && 0 < itemNum)
		{
			moveIcon = new euiMoveIcon(PanelName);
			moveIcon.renderQueue = PanelRenderQueue;
			moveIcon.speedType = euiMoveIcon.SpeedTypeBattle;
			moveIcon.SetActive(false);
			moveIcon.LoadIcon(Earth.Item.GetItemIconName(itemId), loadPriority);
		}
		playMode = Earth.BattleUI.DropItem.ePlayMode.Idle;
		state = 0;
		time = 0f;

		dropIcon = null;
	}

	/// <summary>
	/// 解放.
	/// </summary>
	public void Unload()
	{
		this.itemId = null;

		if (moveIcon != null)
		{
			moveIcon.Unload();
			moveIcon = null;
		}
	}

	/// <summary>
	/// ロード完了したか.
	/// </summary>
	public bool IsLoaded()
	{
		if (moveIcon != null && !moveIcon.IsLoaded()) { return false; }
		return true;
	}

	/// <summary>
	/// ロード失敗したか.
	/// </summary>
	public bool IsError()
	{
		if (moveIcon != null && moveIcon.IsError()) { return true; }
		return false;
	}

	/// <summary>
	/// ロード優先度を変更する.
	/// </summary>
	/// <param name="pri"> 優先度. </param>
	public void ChangeLoadPriority(int pri)
	{
		if (moveIcon != null)
		{
			moveIcon.ChangeLoadPriority(pri);
		}
	}

	/// <summary>
	/// 端のサイズ調整.
	/// </summary>
	public void CalcCropScreenPos()
	{
		if (moveIcon != null)
		{
			float screenScale = uiUtil.screenScale;
			Vector2 iconWH = Vector2.zero;
			iconWH.x = moveIcon.width * screenScale;
			iconWH.y = moveIcon.height * screenScale;

			// Rewrites dropPos in place, so it must run before Drop or MoveStart read it.
			Earth.Battle.WindowRect.CalcCropScreenPos(ref dropPos, iconWH);
		}
	}

	/// <summary>
	/// ドロップ.
	/// </summary>
	public void Drop()
	{
		if (moveIcon != null)
		{
			// Starts 50 units above the drop point, scaled to the screen. For example, with scale
			// 2 and dropPos (100,200) the icon falls from (100,300).
			Vector3 pos = new Vector3(0f, 50f) * uiUtil.screenScale;
			pos.x += dropPos.x;
			pos.y += dropPos.y;
			// Shrinks the icon to 75%, rounded, so 64 becomes 48; MoveStart restores the original
			// size.
			moveIcon.width = Mathf.RoundToInt(moveIcon.width * 0.75f);
			moveIcon.height = Mathf.RoundToInt(moveIcon.height * 0.75f);
			moveIcon.FadeTo(1f, 0.1f);
			moveIcon.SetPos(pos);
			moveIcon.SetActive(true);
			moveIcon.MoveToPos(dropPos, false, MathUtil.eBezier.NoAccel, MathUtil.eBezier.Slow1, 1f);
		}
	}

	/// <summary>
	/// ドロップ開始.
	/// </summary>
	public void MoveStart()
	{
		if (moveIcon != null)
		{
			moveIcon.SetSizeOriginal();
			moveIcon.FadeTo(1f, 0.1f);
			moveIcon.SetPos(dropPos);
			moveIcon.SetActive(true);
		}
	}

	/// <summary>
	/// ドロップ移動.
	/// </summary>
	public void Move()
	{
		if (moveIcon != null)
		{
			if (dropIcon != null)
			{
				// 箱アイテムをストックした時の特別な効果音.
				if (Earth.Item.IsBox(itemId))
				{
					SingletonMonoBehaviour<SoundMng>.instance.PlaySE("MISSION_BOX_STOCK", -1f, -1f);
				}

				moveIcon.MoveToPos(uiUtil.GetPointPos(dropIcon.iconUI, uiUtil.Point.Center), 1f);
			}
		}
	}

	/// <summary>
	/// ドロップ終了.
	/// </summary>
	public void MoveEnd()
	{
		if (dropIcon != null)
		{
			dropIcon.itemNum = dropIcon.itemNum + itemNum;
			dropIcon.UpdateVisible();
			// Zeroing the count keeps a repeated call from adding the items twice.
			itemNum = 0;
		}

		if (moveIcon != null)
		{
			moveIcon.FadeOut();
		}
	}

	/// <summary>
	/// 移動中か.
	/// </summary>
	public bool IsMoving()
	{
		if (moveIcon != null)
		{
			// Counts as moving until the fade-out also ends, so the coroutine unloads only after
			// the icon has vanished.
			if (!moveIcon.IsEndFade()) { return true; }
			if (!moveIcon.IsEndMove()) { return true; }
		}

		return false;
	}
}
