/*
 * A turn counter panel that shows the current and target turn and changes its look as the target
 * gets close. UpdateTurnCount shows the previous count, writes the target as "/target", picks a
 * State from target minus now, and plays open2 or open3. The first open2 or open3 animation event
 * then swaps in the new count, and the second hides the panel. isFirstAnimEvent tracks which of
 * the two comes next and resets on each update and on any other tag.
 */
using System.Text;

using UnityEngine;

[RequireComponent( typeof( BattleEffectPauseListener ) )]
public class euiBattleTurnInfo : euiLayout
{
    /// <summary>
    /// Ordered by how close now is to target, as chosen in UpdateTurnCount; FourthChange means now
    /// has passed target.
    /// </summary>
    private enum State
    {
        Default = 0,
        FirstChange,
        SecondChange,
        ThirdChange,
        FourthChange,
    }

    private const float UIOffsetX = 206f;
    private const float UIOffsetY = -62f;

    nguiObject turnInfoUI = null;
    Transform rootTrans = null;

    EarthUILabel nowNumLabel = null;
    EarthUILabel targetNumLabel = null;
    Transform glowTrans = null;
    Transform clockTrans = null;

    int nowCount = 0;
    State nowState = State.Default;

    bool isFirstAnimEvent = true;

    public euiBattleTurnInfo()
    {
    }

    public void Load()
    {
        if (turnInfoUI == null)
        {
            turnInfoUI = LoadObject("Turn_Info");
        }
    }

    /// <summary>
    /// Repositions on every call but instantiates only once, leaving the panel inactive; each call
    /// resets nowCount and the state to Default.
    /// </summary>
    public void Init()
    {
        m_transform.localPosition = new Vector3( UIOffsetX, UIOffsetY );

        if (turnInfoUI != null && turnInfoUI.gameObject == null)
        {
            rootTrans = turnInfoUI.Instantiate(m_transform).transform;

            targetNumLabel = EarthUIUtil.FindComponent<EarthUILabel>(rootTrans, "Offset/Label");
            nowNumLabel = EarthUIUtil.FindComponent<EarthUILabel>(rootTrans, "Offset/Tokei/Num_Label");
            glowTrans = rootTrans.Find("Offset/Tokei/Glow");
            clockTrans = rootTrans.Find("Offset/Tokei");

            uiUtil.InitAnim( rootTrans, null, "idle_out", "open", "close", "open2", "open3" );

            uiUtil.RegisterAnimCallBack(rootTrans, OnAnimEvent);

            uiUtil.SetActive(rootTrans, false);
            m_visible = false;
        }

        nowCount = 0;
        nowState = State.Default;
    }

    public void RequestUpdateTurnCount( int now, int target )
    {
        UpdateTurnCount( now, target );
    }

    /// <summary>
    /// diff 0 or 1 gives ThirdChange, 2 or 3 SecondChange, 4 FirstChange, 5 or more Default.
    /// Example: now 7 and target 10 give diff 3, so SecondChange. TurnInfo drops now &gt; target
    /// before calling, so the negative branch is not reached through it.
    /// </summary>
    public void UpdateTurnCount(int now, int target)
    {
        // 記録

        isFirstAnimEvent = true;

        // nowCount keeps the new value for the first open event; until then the label shows now -
        // 1, clamped at 0, so now 7 first shows 6.
        nowCount = now;

        // 変数に反映
        SetNowCount(now - 1);
        SetTargetCount(target);

        // 差分
        int diff = target - now;

        // 状態の決定
        if (diff < 0)
        {
            nowState = State.FourthChange;
        }
        else if( diff <= 1 )
        {
            nowState = State.ThirdChange;
        }
        else if (diff <= 3)
        {
            nowState = State.SecondChange;
        }
        else if (diff < 5)
        {
            nowState = State.FirstChange;
        }
        else
        {
            nowState = State.Default;
        }

        UpdateVisibleFromState();
    }

    public override void ChangeLoadPriority( int pri )
    {
        if ( turnInfoUI != null )
        {
            turnInfoUI.ChangeLoadPriority( pri );
        }
    }

    public override bool isLoaded
    {
        get
        {
            if ( turnInfoUI != null && !turnInfoUI.isLoaded ) return false;
            return true;
        }
    }

    public override bool isError
    {
        get
        {
            if ( turnInfoUI != null && turnInfoUI.isError ) return true;
            return false;
        }
    }

    public override void Unload()
    {
        UnloadObject( ref turnInfoUI );
        base.Unload();
    }

    protected override void SetVisible(bool visible)
    {
        if (m_visible == visible) return;

        m_visible = visible;

        uiUtil.SetActive( rootTrans, visible );
    }

    /// <summary>
    /// Requires both the visible flag and an instantiated prefab.
    /// </summary>
    public override bool IsActive()
    {
        return ( m_visible && turnInfoUI != null && turnInfoUI.gameObject != null );
    }

    /// <summary>
    /// Only open2 and open3 advance the two-step sequence; any other tag resets it, so the next
    /// open event again updates the count.
    /// </summary>
    void OnAnimEvent( GameObject sender, string tag )
    {
        switch( tag )
        {
            case "open2":
            case"open3":
                if( isFirstAnimEvent )
                {
                    UpdateNowCount();
                    isFirstAnimEvent = false;
                }
                else
                {
                    isFirstAnimEvent = true;

                    DispOff();
                }
                break;
            default:
                isFirstAnimEvent = true;
                break;
        }
    }

    void SetNowCount(int count)
    {
        if( count < 0 )
        {
            count = 0;
        }

        uiUtil.SetLabelNum( nowNumLabel, count );
    }

    void UpdateNowCount()
    {
        SetNowCount(nowCount);
        SetupNowLabel();
    }

    /// <summary>
    /// Example: 10 becomes "/10", and a negative count shows "/0".
    /// </summary>
    void SetTargetCount(int count)
    {
        if( count < 0 )
        {
            count = 0;
        }

        // "/count" の形式
        StringBuilder    sb = new StringBuilder();
        sb.Append("/").Append(count);

        uiUtil.SetLabelText( targetNumLabel, sb.ToString() );
    }

    /// <summary>
    /// Sets m_visible directly rather than through SetVisible, so IsActive reports true right after
    /// an update.
    /// </summary>
    void UpdateVisibleFromState()
    {
        // オープンアニメ
        if( nowState == State.ThirdChange )
        {
            uiUtil.PlayAnim( rootTrans, "open3" );
        }
        else
        {
            uiUtil.PlayAnim( rootTrans, "open2" );
        }

        SetupNowLabel();
        SetupTargetLabel();
        SetupGlow();
        SetupClock();

        m_visible = true;
    }

    /// <summary>
    /// setDefault true keeps the default bottom color whatever the state; FirstChange to
    /// ThirdChange share one other color and FourthChange uses another.
    /// </summary>
    void SetupNowLabel(bool setDefault = false)
    {
        Color topColor      = Color.white;
        Color bottomColor   = ( Color )new Color32( 0, 255, 214, 255 );

        if (!setDefault)
        {
            switch (nowState)
            {
                case State.FirstChange:
                case State.SecondChange:
                case State.ThirdChange:
                bottomColor = ( Color )new Color32( 255, 168, 0, 255 );
                break;
                case State.FourthChange:
                bottomColor = ( Color )new Color32( 88, 88, 88, 255 );
                break;
            }
        }

        uiUtil.SetLabelGradient( nowNumLabel, topColor, bottomColor );
    }

    /// <summary>
    /// The target label is disabled in FourthChange; otherwise its outline stays black except in
    /// SecondChange and ThirdChange.
    /// </summary>
    void SetupTargetLabel()
    {
        if( targetNumLabel == null ) return;
        
        bool    exist = ( nowState != State.FourthChange );
        targetNumLabel.enabled = exist;

        if( !exist ) return;

        // 余裕があるうちは黒縁
        Color   outline = Color.black;

        switch( nowState )
        {
            case State.SecondChange:
            case State.ThirdChange:
            outline = ( Color )new Color32(255, 98, 0, 255);
            break;
        }
        
        uiUtil.SetLabelOutlineColor( targetNumLabel, outline );
    }

    void SetupGlow()
    {
        // The glow shows only in ThirdChange, the same state that plays open3.
        bool visible = ( nowState == State.ThirdChange );
        uiUtil.SetActive( glowTrans, visible );
    }

    void SetupClock()
    {
        // Default uses the first color, FirstChange to ThirdChange share a second and FourthChange
        // uses a third.
        Color   color = ( Color )new Color32(0, 255, 180, 255);
        switch( nowState )
        {
            case State.FirstChange:
            case State.SecondChange:
            case State.ThirdChange:
            color = ( Color )new Color32(255, 248, 0, 255);
            break;
            case State.FourthChange:
            color = ( Color )new Color32(128, 128, 128, 255);
            break;
        }
        uiUtil.SetSpriteColor( clockTrans, color );
    }
}
