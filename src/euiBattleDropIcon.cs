using System.Collections;

/// <summary>
/// バトルでアイテムアイコン表示
/// </summary>
public class euiBattleDropIcon : euiLayout
{
	/// <summary>
	/// ソート用優先度.
	/// </summary>
	public int itemPriority;

	// 深度の最小値.
	private const int DepthMin = 60;
	
	// パス UI_Battle_panel240/Icons.
	private const string PathIcon = "Offset/ItemIcon";
	private const string PathLabel = "Offset/Label";
	private const string PathNumLabel = "Offset/Num_Label";

	private const string PathLabelG = "Offset/G_Label";
	private const string PathNumLabelG = "Offset/GNum_Label";

	/// <summary>
	/// アイテムオブジェクト情報.
	/// </summary>
	private nguiObject m_objItem = null;

	/// <summary>
	/// アイテムID.
	/// </summary>
	private string m_itemId = null;

	/// <summary>
	/// アイテムアイコン名.
	/// </summary>
	private string m_itemIconName = null;

	/// <summary>
	/// アイテム数.
	/// </summary>
	private int m_itemNum = 0;

	/// <summary>
	/// 初期化済みか.
	/// </summary>
	private bool m_isInit = false;

	/// <summary>
	/// 移動情報.
	/// </summary>
	private eui.Move.Param m_moveParam = null;
	/// <summary>
	/// 移動の更新情報.
	/// </summary>
	private IEnumerator m_moveUpdate = null;

	/// <summary>
	/// ロード.
	/// </summary>
	/// <param name="_itemId"> アイテムID. </param>
	public void Load(string _itemId)
	{
		if (m_objItem == null)
		{
			m_objItem = LoadObject("Battle_Item_Info");
		}
		// Reloading with another id frees the old sprite first.
		UnloadItemSprite();
		m_itemId = _itemId;
		m_itemIconName = Earth.Item.GetItemIconName(m_itemId);
		if(!string.IsNullOrEmpty(m_itemIconName))
		{
			LoadSprite(m_itemIconName);
		}
	}

	/// <summary>
	/// アイテムスプライト解放.
	/// </summary>
	private void UnloadItemSprite()
	{
		if (!string.IsNullOrEmpty(m_itemIconName))
		{
			UnloadSprite(m_itemIconName);
			m_itemIconName = null;
		}
		m_itemId = null;
	}

	/// <summary>
	/// 解放.
	/// </summary>
	public override void Unload()
	{
		StopMove();
		UnloadItemSprite();
		UnloadObject(ref m_objItem);
		base.Unload();
	}

	/// <summary>
	/// ロード完了したか.
	/// </summary>
	public override bool isLoaded
	{
		get
		{
			if (m_objItem != null && !m_objItem.isLoaded)
			{	// 情報ステータスのアセットロード.
				return false;
			}

			// With no icon name there is no sprite to wait for.
			if (!string.IsNullOrEmpty(m_itemIconName) && !IsLoadedSprite(m_itemIconName))
			{	// アイテムアイコンのロード中.
				return false;
			}

			return true;
		}
	}

	/// <summary>
	/// ロード失敗したか.
	/// </summary>
	public override bool isError
	{
		get
		{
			if (m_objItem != null && m_objItem.isError)
			{
				return true;
			}
			if (!string.IsNullOrEmpty(m_itemIconName) && IsErrorSprite(m_itemIconName))
			{
				return true;
			}
			return false;
		}
	}

	/// <summary>
	/// ロード優先度を変更する.
	/// </summary>
	/// <param name="pri"> 優先度. </param>
	public override void ChangeLoadPriority(int pri)
	{
		if (m_objItem != null)
		{
			uiUtil.ChangeLoadPriority(m_objItem, pri);
		}
		if (!string.IsNullOrEmpty(m_itemIconName))
		{
			uiUtil.ChangeSpriteLoadPriority(m_itemIconName, pri);
		}
	}

	/// <summary>
	/// 表示設定.
	/// </summary>
	protected override void SetVisible(bool visible)
	{
		if (m_visible != visible)
		{
			m_visible = visible;
			UpdateVisible();
		}
	}

	/// <summary>
	/// アクティブ化判定.
	/// </summary>
	public override bool IsActive()
	{
		return gameObject.activeSelf;
	}

	/// <summary>
	/// 更新
	/// </summary>
	public void UpdateVisible()
	{
		// An icon with zero items stays inactive even when visible.
		bool active = (m_visible && !string.IsNullOrEmpty(m_itemId) && 0 < m_itemNum);
		SetActive(active);
	}

	/// <summary>
	/// アクティブ化.
	/// </summary>
	protected override void SetActive(bool active)
	{
		uiUtil.SetActive(gameObject, active);

		if (m_objItem != null && m_objItem.transform != null)
		{
			// Gold swaps in its own labels; only the visible number label gets the count.
			bool gold = isGold;
			uiUtil.SetActive(m_objItem.transform, PathLabel, !gold);
			uiUtil.SetActive(m_objItem.transform, PathNumLabel, !gold);
			uiUtil.SetActive(m_objItem.transform, PathLabelG, gold);
			uiUtil.SetActive(m_objItem.transform, PathNumLabelG, gold);

			if (gold)
			{
				uiUtil.SetLabelNum(m_objItem.transform, PathNumLabelG, m_itemNum);
			}
			else
			{
				uiUtil.SetLabelNum(m_objItem.transform, PathNumLabel, m_itemNum);
			}
		}
	}

	/// <summary>
	/// アイテムID.
	/// </summary>
	public string itemId
	{
		get { return m_itemId; }
	}

	/// <summary>
	/// アイテム数.
	/// </summary>
	public int itemNum
	{
		get { return m_itemNum; }
		set
		{
			if (m_itemNum != value)
			{
				m_itemNum = value;
			}
		}
	}

	/// <summary>
	/// アイコン.
	/// </summary>
	public EarthUISprite iconUI
	{
		get { return m_objItem == null ? null : uiUtil.FindComponent<EarthUISprite>(m_objItem.transform, PathIcon); }
	}
	/// <summary>
	/// ゴールドか.
	/// </summary>
	public bool isGold
	{
		get { return m_itemId == "ITMG0001"; }
	}

	/// <summary>
	/// 初期化.
	/// </summary>
	public void Init()
	{
		if (m_objItem != null)
		{
			if (m_objItem.gameObject == null)
			{	// 生成.
				// The object is made once; later calls only refresh the number.
				m_objItem.Instantiate(m_transform);
				uiUtil.SetLabelMsg(m_objItem.transform, PathLabel, "SYS_NUM_1");

				string msg = Earth.Item.GetUnitMsgID(eITEMUNIT.NUM);
				uiUtil.SetLabelMsg(m_objItem.transform, PathLabelG, msg);

				// アイコン.
				uiUtil.SetSprite(iconUI, m_itemIconName);

				// 基準値設定.
				uiUtil.SetDepthMin(m_transform, DepthMin);
			}
		}

		// 数値更新.
		UpdateVisible();
		m_isInit = true;
	}

	/// <summary>
	/// 初期化済みか.
	/// </summary>
	public bool isInit
	{
		get { return m_isInit; }
	}

	/// <summary>
	/// 指定座標へ移動.
	/// </summary>
	/// <param name="x"> 移動先X座標. </param>
	/// <param name="y"> 移動先Y座標. </param>
	/// <param name="anim"> 移動演出時は true. </param>
	public void MoveTo(float x, float y, bool anim)
	{
		if (m_moveParam == null)
		{
			m_moveParam = new eui.Move.Param();
			m_moveParam.posNow = UnityEngine.Vector3.zero;
			m_moveParam.posNext = m_moveParam.posNow;
			m_moveParam.time = 0f;
			m_moveParam.timeMax = euiProgressBar.SlideTimeMax;
			m_moveParam.onUpdate = OnMoveUpdate;
			m_moveParam.onEnd = OnMoveEnd;
		}

		// Moving to the same target again does nothing, which keeps a running slide from
		// restarting.
		if (m_moveParam.posNext.x != x ||
			m_moveParam.posNext.y != y)
		{
			m_moveParam.posNext.x = x;
			m_moveParam.posNext.y = y;

			m_moveParam.time = 0f;
			if (SingletonMonoBehaviour<system>.instance.speedBattleTrue != 0f)
			{
				// Slide time is shortened by battle speed; at speed 0 the base time is used to
				// avoid dividing by zero.
				m_moveParam.timeMax = euiProgressBar.SlideTimeMax / SingletonMonoBehaviour<system>.instance.speedBattleTrue;
			}
			else
			{
				m_moveParam.timeMax = euiProgressBar.SlideTimeMax;
			}

			if (anim)
			{	// 移動演出.
				StartMove();
			}
			else
			{	// 直接設定.
				m_moveParam.posNow = m_moveParam.posNext;
				// A snap runs the end callback, so the position and visibility are applied at
				// once.
				OnMoveEnd(0);
			}
		}
	}

	/// <summary>
	/// 指定座標へ移動.
	/// </summary>
	/// <param name="pos"> 移動先座標. </param>
	/// <param name="anim"> 移動演出時は true. </param>
	public void MoveTo(ref UnityEngine.Vector3 pos, bool anim)
	{
		MoveTo(pos.x, pos.y, anim);
	}

	/// <summary>
	/// 移動更新. ( MoveUpdate から呼ばれる. )
	/// </summary>
	/// <param name="i"> x か y. eui.Move.Param リストのインデックスになる. </param>
	private void OnMoveUpdate(int i)
	{
		if (m_moveParam != null)
		{
			m_transform.localPosition = m_moveParam.posNow;
		}
	}

	/// <summary>
	/// 移動終了. ( MoveUpdate から呼ばれる. )
	/// </summary>
	/// <param name="i"> x か y の値がリストのどちらのインデックスになる. </param>
	private void OnMoveEnd(int i)
	{
		OnMoveUpdate(i);

		m_moveUpdate = null;
		UpdateVisible();
	}

	/// <summary>
	/// 移動開始.
	/// </summary>
	private void StartMove()
	{
		if (m_moveUpdate == null && m_moveParam != null)
		{
			m_moveUpdate = eui.Move.Update(m_moveParam);
			CoroutineMng.Start(m_moveUpdate);
		}
	}

	/// <summary>
	/// 移動停止.
	/// </summary>
	private void StopMove()
	{
		if (m_moveUpdate != null)
		{
			CoroutineMng.Stop(m_moveUpdate);
			m_moveUpdate = null;
		}
		if (m_moveParam != null)
		{	// 目標地点に最終座標を設定する.
			// Stopping jumps to the target, so an unloaded or stopped icon never stays halfway.
			m_moveParam.posNow = m_moveParam.posNext;
			OnMoveEnd(0);
		}
	}

	/// <summary>
	/// 移動中か.
	/// </summary>
	/// <returns>移動中なら true.</returns>
	public bool IsMoving()
	{
		// True only while the slide coroutine is running; the end callback clears it.
		return m_moveUpdate != null;
	}
	
	/// <summary>
	/// 目標の移動座標取得.
	/// </summary>
	public UnityEngine.Vector3 posNext
	{
		get
		{
			return (m_moveParam != null) ? m_moveParam.posNext : UnityEngine.Vector3.zero;
		}
	}
}
