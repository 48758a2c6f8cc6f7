/*
 * A one-shot overlay that shows a charge bonus percentage. Play starts a coroutine that loads the
 * prefab and waits each frame until it is loaded. It then instantiates the prefab, fills in the
 * text and displays it, or it unloads when loading fails. Any animation event from the
 * instantiated prefab unloads the whole layout. doPlay holds the running coroutine, so a second
 * Play during loading is ignored, and Unload stops it before the object is released.
 */
using UnityEngine;

public class euiBattleChargeBonusEffect : euiLayout
{
	const float OffsetY = -256f;

	nguiObject chargeBonusUI = null;
	Transform rootTrans = null;

	System.Collections.IEnumerator doPlay = null;

	public euiBattleChargeBonusEffect()
    {
	}

	public void Play( int percent )
    {
		StartPlay( percent );
	}

	public void PreLoad()
    {
		Load();
	}

	void StartPlay( int percent )
    {
		// Ignored while a play is pending, so the first percent wins.
		if ( doPlay != null ) return;
		doPlay = DoPlay( percent );
		CoroutineMng.Start( doPlay );
	}

	void StopPlay()
    {
		if ( doPlay == null ) return;
		CoroutineMng.Stop( doPlay );
		doPlay = null;
	}

    System.Collections.IEnumerator DoPlay( int percent )
    {
		Load();

        while ( !isLoaded )
        {
			yield return 0;
		}

        if ( isError )
        {
			Unload();
			yield break;
		}

		Init( percent );	
		Disp();

		// Cleared on completion so Play can run again and StopPlay becomes a no-op.
		doPlay = null;
	}

	void Load()
    {
		if ( chargeBonusUI == null )
        {
			chargeBonusUI = LoadObject( "Ct_Bonus_Info" );
		}
	}


	void Init( int percent )
    {
        // Instantiates only once; a repeated Init reuses rootTrans and the text set the first
        // time.
        if (chargeBonusUI != null && chargeBonusUI.gameObject == null)
        {
			rootTrans = chargeBonusUI.Instantiate( m_transform ).transform;

			//--- テキスト初期化
            // チャージ％
            msgMng.instance.InsertMsg("percent", percent);
            // The percent value is inserted just before the message id is applied to the label.
            uiUtil.SetLabelMsg( rootTrans, "Offset/Baloon/Label", "SYS_BTL_CHARGE_BONUS" );

            uiUtil.RegisterAnimCallBack( rootTrans, OnAnimEvent );
		}

		//--- 表示用初期化
        m_transform.localPosition = new Vector3(0f, OffsetY);
		// Reset to false so the later SetVisible(true) passes its no-change guard and activates
		// rootTrans.
		m_visible = false;

		uiUtil.SetActive( chargeBonusUI, false );
	}

	/// <summary>
	/// Stops a pending play first, so DoPlay cannot instantiate after the object is released.
	/// </summary>
	public override void Unload()
    {
		StopPlay();
		UnloadObject( ref chargeBonusUI );
        base.Unload();
	}

    /// <summary>
    /// Only activation is handled here; passing false just records the flag.
    /// </summary>
    protected override void SetVisible(bool visible)
    {
        if (m_visible == visible) return;

        m_visible = visible;

        if (visible)
        {
            uiUtil.SetActive(rootTrans, true);
        }
    }

	public override bool isLoaded
    {
		get
        {
			if ( chargeBonusUI != null && ! chargeBonusUI.isLoaded )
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
			if ( chargeBonusUI != null && chargeBonusUI.isError )
            {
				return true;
			}


			return false;
		}
	}

	public override void ChangeLoadPriority( int pri )
    {
		if ( chargeBonusUI != null )
        {
			chargeBonusUI.ChangeLoadPriority( pri );
		}
	}

	void OnAnimEvent( GameObject sender, string tag )
    {
		Unload();
	}

}
