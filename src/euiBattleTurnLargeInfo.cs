/*
 * A large turn number panel. Init instantiates the prefab once at the layout's origin, hidden, and
 * registers OnAnimEvent. UpdateTurnCount stores the turn and writes it to the number label,
 * clamped at 0. Showing the panel is left to the caller, and the animation event that follows
 * hides it again and sets a battle state flag.
 */
using UnityEngine;

[RequireComponent(typeof(BattleEffectPauseListener))]
public class euiBattleTurnLargeInfo : euiLayout
{
    private const float UIOffsetX		= 0f;
    private const float UIOffsetY		= 0f;
	
	private nguiObject turnLargeInfoUI = null;
	private Transform rootTrans = null;

	private EarthUILabel nowNumLabel = null;
	private int nowCount = 0;

	public euiBattleTurnLargeInfo()
    {
	}

	public void Load()
    {
		if ( turnLargeInfoUI == null )
        {
			turnLargeInfoUI = LoadObject( "Turn_Large_Info" );
		}
	}

	/// <summary>
	/// Instantiates only once; every call resets nowCount to 0.
	/// </summary>
	public void Init()
    {
        m_transform.localPosition = new Vector3( UIOffsetX, UIOffsetY );

		if ( turnLargeInfoUI != null && turnLargeInfoUI.gameObject == null )
        {
			rootTrans = turnLargeInfoUI.Instantiate( m_transform ).transform;

            nowNumLabel = EarthUIUtil.FindComponent< EarthUILabel >( rootTrans, "Offset/Num_Label" );

            uiUtil.RegisterAnimCallBack(rootTrans, OnAnimEvent);

			uiUtil.SetActive( rootTrans, false );
			m_visible = false;
		}

		nowCount = 0;
	}

	public void RequestUpdateTurnCount( int now )
    {
		UpdateTurnCount( now );
	}

	public void UpdateTurnCount( int now )
    {
		// 記録

		nowCount = now;

		// 変数に反映
		SetNowCount(now);
	}

	public override void ChangeLoadPriority( int pri )
    {
		if ( turnLargeInfoUI != null )
        {
			turnLargeInfoUI.ChangeLoadPriority( pri );
		}
	}

	public override bool isLoaded
    {
		get
        {
			if ( turnLargeInfoUI != null && !turnLargeInfoUI.isLoaded ) return false;
			return true;
		}
	}

	public override bool isError
    {
		get
        {
			if ( turnLargeInfoUI != null && turnLargeInfoUI.isError ) return true;
			return false;
		}
	}

	public override void Unload()
    {
		UnloadObject( ref turnLargeInfoUI );
		base.Unload();
	}

    /// <summary>
    /// Returns early when nothing changes, so rootTrans is only touched on a real change.
    /// </summary>
    protected override void SetVisible(bool visible)
    {
        if (m_visible == visible) return;

        m_visible = visible;

        uiUtil.SetActive(rootTrans, visible);
    }

	/// <summary>
	/// True only while the layout is flagged visible and the prefab is instantiated.
	/// </summary>
	public override bool IsActive()
    {
		return ( m_visible && turnLargeInfoUI != null && turnLargeInfoUI.gameObject != null );
	}

	/// <summary>
	/// Any animation event hides the panel and sets IsFirstTurnEffectEnded, so the
	/// battle flow waits on this animation.
	/// </summary>
	void OnAnimEvent( GameObject sender, string tag )
    {
		DispOff();
		Earth.Battle.LuaEvent.BattleStates.Set(Earth.Battle.LuaEvent.BattleStates.IsFirstTurnEffectEnded);
	}

	/// <summary>
	/// Negative counts are shown as 0.
	/// </summary>
	void SetNowCount(int count)
    {
		if ( count < 0 ) count = 0;
		uiUtil.SetLabelNum( nowNumLabel, count );
	}

	/// <summary>
	/// Re-applies the stored count to the label.
	/// </summary>
	void UpdateNowCount()
    {
		SetNowCount(nowCount);
	}
}
