/*
 * Drives an on-screen gauge for player HP, experience or multi-bar enemy HP. It loads a prefab and
 * a set of sprites that depends on the gauge type, instantiates them under its own transform, and
 * hands value tracking and bar animation to a euiGaugeAnimator child layout. The expected call
 * order is Load, waiting until isLoaded is true, Init, and then SetValue and the StartAnimation
 * methods. While it runs, the animator calls SetColorCallBack, which pulls a color type and a bar
 * count for each of the three bars and applies sprite and tint through SetColor. Unload releases
 * the same sprite set that Load chose from m_gaugeType.
 */
using System;
using UnityEngine;
using UnityEngine.Extentions;

public class euiGauge : euiLayout
{
	//==============================
	//ゲージタイプ
	//内容タイプ：HP、経験値、敵のHP
	public enum GaugeType
	{
		HP,        //HP
		EXP,       //経験値
		HP_ENEMY,  //敵のHP
	};

	//ダメージ時の色
	protected static readonly Color32[] ColorDamage = new Color32[]
    {
        //空
        Color.clear, 
        //赤
		new Color32(0xff, 0x00, 0x00, 0xff),
        //ピンク
        new Color32(0xb9, 0x19, 0x3c, 0xff),
        //#cd1428(img(21,21))
        new Color32(0xcd, 0x14, 0x28, 0xff),
        //淡赤色 #e10a14
        new Color32(0xe1, 0x0a, 0x14, 0xff),
        //赤色 #FF0000
        new Color32(0xff, 0x00, 0x00, 0xff),
	};

	//回復時の色
	protected static readonly Color32[] ColorHeal = new Color32[]
    {
        //空
        Color.clear, 
        //緑
        new Color32(0x78, 0xDC, 0xD2, 0xff),
        //#87e6dc
        new Color32(0x87, 0xE6, 0xDC, 0xff),
        //#b9f0e6(img(239,43))
        new Color32(0xB9, 0xF0, 0xE6, 0xff),
        //#d7fAf0(img(141,21))
        new Color32(0xD7, 0xFA, 0xF0, 0xff),
        //#f5fffa(img(0,21))
        new Color32(0xF5, 0xFF, 0xFA, 0xff),
	};
	
	//経験値の色
	protected static readonly Color32 ColorEXP = Color.clear;
	
	//スプライト名
	protected static readonly string GaugeSpriteHP = "gauge_hp";
	/// <summary>
	/// Only one of the HP, EXP or enemy sprite sets is loaded, so a gauge can only show the type it
	/// was loaded for.
	/// </summary>
	protected static readonly string GaugeSpriteEXP = "gauge_exp";
	protected static readonly string GaugeSpriteWhite = "gauge_white";
	/// <summary>
	/// Indexed by bar count from 1 to 5, with index 0 the plain white sprite, so the index lines up
	/// with the six-entry ColorDamage and ColorHeal tables.
	/// </summary>
	protected static readonly string[] GaugeSpriteEnemy = 
	{
		"gauge_white",
		"gauge_enemy1",
		"gauge_enemy2",
		"gauge_enemy3",
		"gauge_enemy4",
		"gauge_enemy5",
	};
	
	protected nguiObject m_objGauge;             //プレハブオブジェクト
	protected bool m_loadSprites = false;
	protected Transform m_offset = null;
	
	//インスタンス
	protected EarthUISprite m_frame;            //枠
	protected EarthUISprite m_back;             //背景色枠
	protected EarthUISprite m_gloss;            //光沢
	/// <summary>
	/// Index 0 is the main bar, 1 the sub bar and 2 the back bar, matching the animator's Init,
	/// InitSubGauge and InitBackGauge calls in Init.
	/// </summary>
	protected EarthUISprite[] m_gaugeSpr = new EarthUISprite[3];
	/// <summary>
	/// Parallel to m_gaugeSpr. It is used to switch off the back bar's object for the HP and EXP
	/// types.
	/// </summary>
	protected GameObject[] m_gaugeObj = new GameObject[3];

	protected GaugeType m_gaugeType;        //ゲージタイプ

	protected int m_valueNow = 0;           //ゲージ表示値の現在値
	protected int m_valueMax = 100;         //ゲージ表示値の現在最大値
	/// <summary>
	/// Stored exactly as passed to Init, before that method's local clamp, and used directly as an
	/// index into GaugeSpriteEnemy.
	/// </summary>
	protected int m_countMax = 1;           //HPゲージ本数最大値
	protected float nowPercent = 0f;        //変数ゲージの現在割合
	protected int nowCount = 1;             //HPゲージの本数

	protected float oldPercent = -1f;
	protected int oldCount = -1;

	private euiGaugeAnimator m_animator = null;

	/// <summary>
	/// Last color type that SetColor applied to each of the three bars.
	/// </summary>
	private euiGaugeAnimator.ColorType[] gaugeColorType = new euiGaugeAnimator.ColorType[]{
		euiGaugeAnimator.ColorType.NORMAL,
		euiGaugeAnimator.ColorType.MINUS,
		euiGaugeAnimator.ColorType.NORMAL,
		};

	/// <summary>
	/// Last bar count that SetColor applied to each bar, in step with gaugeColorType.
	/// </summary>
	private int[] gaugeCount = new int[]{1,1,1};

	////////////////////////////////////////////////////////////////
	//
	// 内部用メソッド
	//
	////////////////////////////////////////////////////////////////
	private int FloatToInt(float f)
	{
		return Mathf.RoundToInt(f);
	}

	////////////////////////////////////////////////////////////////
	//
	//public methods.
	//
	////////////////////////////////////////////////////////////////

	//Load.
	public virtual void Load(GaugeType gaugeType)
	{
		// The prefab and the animator are each created once, so calling Load again does not reload
		// them.
		if(m_objGauge == null)
		{
			m_objGauge = LoadObject( "Gauge_UI" );
		}

		if( m_loadSprites == false )
		{
			// The gauge type is set only on the first sprite load. A later Load with a different
			// type keeps the first type and its sprites.
			m_gaugeType = gaugeType;
			
			LoadSprite( GaugeSpriteWhite );
			if(m_gaugeType == GaugeType.HP)
			{
				LoadSprite( GaugeSpriteHP );
			}
			
			if(m_gaugeType == GaugeType.EXP)
			{
				LoadSprite( GaugeSpriteEXP );
			}
			
			if(m_gaugeType == GaugeType.HP_ENEMY)
			{
				// The enemy set loads all six entries, including a second request for the white
				// sprite that was already loaded above.
				for(int idx = GaugeSpriteEnemy.Length-1; 0 <= idx; --idx)
				{
					LoadSprite( GaugeSpriteEnemy[idx] );
				}
			}
			
			m_loadSprites = true;
		}
		
		if(m_animator == null)
		{
			// The animator is added as a child layout. Init cannot run without it, and isError
			// reports an error while it is missing.
			m_animator = AddLayout<euiGaugeAnimator>();
		}
	}

	//Unload.
	public override void Unload()
	{
		UnloadObject( ref m_objGauge );

		// The sprites released are chosen by the stored m_gaugeType, so they match the set that
		// Load requested.
		if( m_loadSprites == true )
		{
			UnloadSprite( GaugeSpriteWhite );
			if(m_gaugeType == GaugeType.HP)
			{
				UnloadSprite( GaugeSpriteHP );
			}
			
			if(m_gaugeType == GaugeType.EXP)
			{
				UnloadSprite( GaugeSpriteEXP );
			}
			
			if(m_gaugeType == GaugeType.HP_ENEMY)
			{
				for(int idx = GaugeSpriteEnemy.Length-1; 0 <= idx; --idx)
				{
					UnloadSprite( GaugeSpriteEnemy[idx] );
				}
			}

			m_loadSprites = false;
		}
		
		if(m_animator != null)
		{
			m_animator.Unload();
		}
		
		base.Unload();
	}

	//DestroyOnly.
	public void DestroyOnly()
	{
		if(m_objGauge != null)
		{
			m_objGauge.DestroyOnly();
		}
	}

	//isLoaded.
	public override bool isLoaded{
	get {
		// A gauge whose prefab was never requested counts as loaded for this check, so only the
		// sprites decide the result.
		if(m_objGauge != null && !m_objGauge.isLoaded)
		{
			return false;
		}
		
		if(!IsLoadedSprite(GaugeSpriteWhite))
		{
			return false;
		}
		if(m_gaugeType == GaugeType.HP && !IsLoadedSprite(GaugeSpriteHP))
		{
			return false;
		}
		
		if(m_gaugeType == GaugeType.EXP && !IsLoadedSprite(GaugeSpriteEXP))
		{
			return false;
		}
		
		if(m_gaugeType == GaugeType.HP_ENEMY)
		{
			for(int idx = GaugeSpriteEnemy.Length-1; 0 <= idx; --idx)
			{
				if(!IsLoadedSprite(GaugeSpriteEnemy[idx]))
				{
					return false;
				}
			}
		}
		
		return true;
	}}

	//isError.
	public override bool isError{
	get {
		if(m_objGauge != null && m_objGauge.isError)
		{
			return true;
		}
		// A missing animator counts as an error because every value and animation call depends on
		// it.
		if(m_animator == null)
		{
			return true;
		}
		
		if(IsErrorSprite(GaugeSpriteWhite))
		{
			return true;
		}
		if(m_gaugeType == GaugeType.HP && IsErrorSprite(GaugeSpriteHP))
		{
			return true;
		}
		
		if(m_gaugeType == GaugeType.EXP && IsErrorSprite(GaugeSpriteEXP))
		{
			return true;
		}
		
		if(m_gaugeType == GaugeType.HP_ENEMY)
		{
			for(int idx = GaugeSpriteEnemy.Length-1; 0 <= idx; --idx)
			{
				if(IsErrorSprite(GaugeSpriteEnemy[idx]))
				{
					return true;
				}
			}
		}
		
		return false;
	}}

	//ChangeLoadPriority.
	public override void ChangeLoadPriority(int pri)
	{
		// Priority is changed for the same prefab and sprite set that Load requested for this
		// gauge type.
		uiUtil.ChangeLoadPriority( m_objGauge, pri );

		ChangeSpriteLoadPriority(GaugeSpriteWhite, pri);
		if(m_gaugeType == GaugeType.HP)
		{
			ChangeSpriteLoadPriority(GaugeSpriteHP, pri);
		}
		
		if(m_gaugeType == GaugeType.EXP)
		{
			ChangeSpriteLoadPriority(GaugeSpriteEXP, pri);
		}
		
		if(m_gaugeType == GaugeType.HP_ENEMY)
		{
			for(int idx = GaugeSpriteEnemy.Length-1; 0 <= idx; --idx)
			{
				ChangeSpriteLoadPriority(GaugeSpriteEnemy[idx], pri);
			}
		}
	}

	//isInstantiate.
	public bool isInstantiate()
	{
		// Instantiated means the assets are loaded, the animator exists and the prefab has a live
		// GameObject. Every visual change below is guarded by this check.
		if( isLoaded == true )
		{
			if(m_animator == null)
			{
				return false;
			}
			if(m_objGauge != null && m_objGauge.gameObject != null)
			{
				return true;
			}
		}
		return false;
	}

	//Init.
	public virtual void Init(int valueNow = 0, int valueMax = 1, int countMax = 1, string seLabel = null, float minimumPlaySESeconds = -1f)
	{
		// The setup body runs only the first time, while the prefab exists but has not been
		// instantiated yet. Later calls only refresh visibility.
		if(m_objGauge != null && m_objGauge.gameObject == null)
		{
			m_objGauge.Instantiate( m_transform );
			m_offset = m_objGauge.transform.FindChild ("Offset");
			if(m_offset != null)
			{
				m_frame = m_offset.FindComponent<EarthUISprite>("Frame");
				m_back = m_offset.FindComponent<EarthUISprite>("Frame_Back");
				m_gloss = m_offset.FindComponent<EarthUISprite>("Gauge_Gloss");
				
				for(int idx = 0; idx < 3; ++idx)
				{
					m_gaugeSpr[idx] = m_offset.FindComponent<EarthUISprite>("Gauge" + (idx+1));
					// The bars are found by their fixed child names Gauge1 to Gauge3 under the
					// Offset child.
					m_gaugeObj[idx] = m_offset.FindChild("Gauge" + (idx+1)).gameObject;
				}
			}
			
			m_valueMax = valueMax;
			m_countMax = countMax;
			
			// A negative maximum becomes 1. A maximum of zero is kept as it is.
			if( m_valueMax < 0 )
			{
				m_valueMax = 1;
			}
			
			if( m_gaugeType != GaugeType.HP_ENEMY )
			{
				countMax = 1;
			}
			// This clamps only the local countMax to a range of 1 to 5. The stored m_countMax
			// keeps the original value.
			countMax = Mathf.Clamp(countMax, 1, 5);

			// Sprites must be assigned before the animator takes the bar references, and SetValue
			// must come after the animator is set up.
			Init_GaugeTexture();
			
			m_animator.Init(m_offset, m_gaugeSpr[0], m_frame, m_back, m_gloss);
			m_animator.InitSubGauge(m_gaugeSpr[1]);
			m_animator.InitBackGauge(m_gaugeSpr[2]);
			m_animator.InitColorChangeCallBack(SetColorCallBack);
			m_animator.InitSELabel(seLabel, false);
			m_animator.InitMinimumPlaySESeconds(minimumPlaySESeconds);
			
			// The starting value is clamped into the range 0 to m_valueMax and applied without
			// animation. For example, 150 with a maximum of 100 shows 100.
			valueNow = Mathf.Clamp( valueNow, 0, m_valueMax );
			SetValue( valueNow, false );
			
			// アニメーション初期化
			uiUtil.InitAnim( m_objGauge.transform, "idle_out", "open", "close" );

			// アニメーションイベント登録
			uiUtil.RegisterAnimCallBack( m_objGauge.transform, OnWindowAnimEvent );
		}

		UpdateVisible();
	}
	/// <summary>
	/// Assigns the starting sprite to each bar. HP and EXP use the type's bar sprite for the main
	/// bar, a tinted white sub bar and a hidden back bar. Enemy HP puts the sprite for m_countMax
	/// on both the main bar and the back bar. Nothing happens until the assets are loaded.
	/// </summary>
	private void Init_GaugeTexture()
	{
		if(isLoaded == true)
		{
			if(m_gaugeType == GaugeType.HP)
			{
				if(m_gaugeSpr[0] != null)
				{
					m_gaugeSpr[0].transform.SetSprite(GaugeSpriteHP);
				}
				if(m_gaugeSpr[1] != null)
				{
					m_gaugeSpr[1].transform.SetSprite(GaugeSpriteWhite);
					m_gaugeSpr[1].color = Color.red;
				}
				if(m_gaugeSpr[2] != null)
				{
					m_gaugeSpr[2].transform.SetSprite(GaugeSpriteWhite);
					if(m_gaugeObj[2].activeSelf)
					{
						uiUtil.SetActive(m_gaugeObj[2].gameObject, false);
					}
				}
			}
			if(m_gaugeType == GaugeType.EXP)
			{
				if(m_gaugeSpr[0] != null)
				{
					m_gaugeSpr[0].transform.SetSprite(GaugeSpriteEXP);
				}
				if(m_gaugeSpr[1] != null)
				{
					m_gaugeSpr[1].transform.SetSprite(GaugeSpriteWhite);
					m_gaugeSpr[1].color = new Color32(0x78, 0x78, 0x82, 0xff);
				}
				if(m_gaugeSpr[2] != null)
				{
					m_gaugeSpr[2].transform.SetSprite(GaugeSpriteWhite);
					if(m_gaugeObj[2].activeSelf)
					{
						uiUtil.SetActive(m_gaugeObj[2].gameObject, false);
					}
				}
			}
			if(m_gaugeType == GaugeType.HP_ENEMY)
			{
				if(m_gaugeSpr[0] != null)
				{
					m_gaugeSpr[0].transform.SetSprite(GaugeSpriteEnemy[m_countMax]);
				}
				if(m_gaugeSpr[1] != null)
				{
					m_gaugeSpr[1].transform.SetSprite(GaugeSpriteWhite);
					m_gaugeSpr[1].color = Color.red;
				}
				if(m_gaugeSpr[2] != null)
				{
					m_gaugeSpr[2].transform.SetSprite(GaugeSpriteEnemy[m_countMax]);
				}
			}
		}
	}
	
	/// <summary>
	/// Delegates to the animator. It reads 0, and ignores writes, until Load has created the
	/// animator.
	/// </summary>
	public int width
	{
		get
		{
			if(m_animator == null)
			{
				return 0;
			}
			return m_animator.width;
		}
		set
		{
			if(m_animator == null)
			{
				return;
			}
			m_animator.width = value;
		}
	}

	protected override void SetVisible(bool visible)
	{
		// UpdateVisible runs only when the flag actually changes.
		if( m_visible != visible )
		{
			m_visible = visible;
			UpdateVisible();
		}
	}

	//IsActive.
	public override bool IsActive()
	{
		if(!isInstantiate())
		{
			return false;
		}

		return m_objGauge.gameObject.activeSelf;
	}
	
	//UpdateVisible.
	public virtual void UpdateVisible()
	{
		if(isInstantiate())
		{
			// The stored flag is applied only once the prefab is instantiated. Init calls this
			// method again, so a flag set earlier still takes effect.
			uiUtil.SetActive(m_objGauge.gameObject, m_visible);
		}
	}

	public void OpenAnimation()
	{
		if(isInstantiate())
		{
			uiUtil.SetActive(m_objGauge.gameObject, true);
			uiUtil.PlayAnim( m_objGauge.transform, "open" );
		}
	}
	/// <summary>
	/// The object is not hidden here. It is switched off later by OnWindowAnimEvent when the close
	/// animation sends its close event.
	/// </summary>
	public void CloseAnimation()
	{
		if(isInstantiate())
		{
			uiUtil.PlayAnim( m_objGauge.transform, "close" );
		}
	}
	/// <summary>
	/// Receives the prefab's animation events. Open needs no action. Close deactivates the gauge
	/// after the animation finishes.
	/// </summary>
	private void OnWindowAnimEvent(GameObject obj, string tag)
	{
		// open
		if( tag == "open" )
		{
		}

		// close
		else if( tag == "close" )
		{
			if(isInstantiate())
			{
				uiUtil.SetActive( m_objGauge.gameObject, false );
			}
		}
	}

	//GetValue.
	public int GetValue()
	{
		// The getters below return 0 or false, and the actions do nothing, until Load has created
		// the animator.
		if(m_animator == null)
		{
			return 0;
		}
		return m_animator.GetValue();
	}

	//GetValueMax.
	public int GetValueMax()
	{
		if(m_animator == null)
		{
			return 0;
		}
		return m_animator.GetValueMax();
	}

	//GetCount.
	public int GetCount()
	{
		if(m_animator == null)
		{
			return 0;
		}
		return m_animator.GetCount();
	}

	//gaugeType.
	public GaugeType gaugeType{get{return m_gaugeType;}}

	//IsAnimation.
	public bool IsAnimation()
	{
		if(m_animator == null)
		{
			return false;
		}
		return m_animator.IsAnimation();
	}

	//EndAnimation.
	public void EndAnimation()
	{
		if(m_animator == null)
		{
			return;
		}
		m_animator.EndAnimation();
	}

	//RegisterGaugeCalculateAction.
	public void RegisterGaugeCalculateAction(euiGaugeAnimator.GaugeCalculateAction action)
	{
		if(m_animator == null)
		{
			return;
		}
		m_animator.RegisterGaugeCalculateAction(action);
	}

	//SetValue.
	public void SetValue(int valueNow, bool animation = false, int valueMax = -1, int countMax = -1 )
	{
		if(m_animator == null)
		{
			return;
		}
		// Negative defaults for valueMax and countMax are forwarded unchanged, and the animator
		// interprets them.
		m_animator.SetValue(valueNow, animation, valueMax, countMax );
	}

	//StartAnimation.
	public void StartAnimation(Action onOneShotAnimationEndAction = null)
	{
		if(m_animator == null)
		{
			return;
		}
		
		m_animator.StartAnimation(onOneShotAnimationEndAction);
	}
	public void StartAnimationSpeed(float speed, Action onOneShotAnimationEndAction = null)
	{
		if(m_animator == null)
		{
			return;
		}
		
		m_animator.StartAnimationSpeed(speed, onOneShotAnimationEndAction);
	}
	public void StartAnimationTime(float time, Action onOneShotAnimationEndAction = null)
	{
		if(m_animator == null)
		{
			return;
		}
		
		m_animator.StartAnimationTime(time, onOneShotAnimationEndAction);
	}
	public void StartAnimationSpeed_MaxTime(float speed, float timeMax, Action onOneShotAnimationEndAction = null)
	{
		if(m_animator == null)
		{
			return;
		}
		
		m_animator.StartAnimationSpeed_MaxTime(speed, timeMax, onOneShotAnimationEndAction);
	}


	/// <summary>
	/// Chooses a color state for each bar. The main bar is NONE when empty and NORMAL otherwise.
	/// The sub bar is MINUS when the bar count fell, or when the percent fell at the same count,
	/// and PLUS otherwise. For enemy HP with more than one bar, the back bar shows the next lower
	/// bar, so nowCount 3 gives the back bar count 2.
	/// </summary>
	private void SetGaugeColorCount()
	{
		if(nowPercent == 0)
		{
			SetColor(0, euiGaugeAnimator.ColorType.NONE);
		}
		else
		{
			SetColor(0, euiGaugeAnimator.ColorType.NORMAL);
		}
		
		if(nowPercent == 0)
		{
			SetColor(1, euiGaugeAnimator.ColorType.NONE);
		}
		else if(nowCount < oldCount || (nowPercent < oldPercent && nowCount == oldCount ))
		{
			SetColor(1, euiGaugeAnimator.ColorType.MINUS);
		}
		else
		{
			SetColor(1, euiGaugeAnimator.ColorType.PLUS);
		}
		
		if(nowCount <= 1 || m_gaugeType != GaugeType.HP_ENEMY)
		{
			SetColor(2, euiGaugeAnimator.ColorType.NONE);
		}
		else
		{
			SetColor(2, euiGaugeAnimator.ColorType.NORMAL, nowCount-1);
		}
	}

	/// <summary>
	/// Applies a color state to one bar and records it. A count of -1 means nowCount, and a count
	/// of 0 forces NONE. A bar index outside 0 to 2, or a count outside 0 to 5, returns without
	/// recording anything, which keeps the count valid as an index into the six-entry sprite and
	/// color tables.
	/// </summary>
	private void SetColor(int barNum, euiGaugeAnimator.ColorType type, int count = -1)
	{
		if(!isInstantiate())
		{
			return;
		}
		
		if(count == -1)
		{
			count = nowCount;
		}
		if(count == 0)
		{
			type = euiGaugeAnimator.ColorType.NONE;
		}
		if(barNum < 0 || 3 <= barNum || count < 0 || 5 < count)
		{
			return;
		}

		gaugeColorType[barNum] = type;
		gaugeCount[barNum] = count;
		
		if(type == euiGaugeAnimator.ColorType.NONE)
		{
			// Each color is compared before it is assigned, so no write happens when the bar
			// already has that color.
			if(m_gaugeSpr[barNum].color != Color.white)
			{
				m_gaugeSpr[barNum].color = Color.white;
			}
		}
		else if(type == euiGaugeAnimator.ColorType.NORMAL)
		{
			if(m_gaugeType == GaugeType.HP_ENEMY)
			{
				// For enemy HP the NORMAL sprite depends on the bar count. For example, count 2
				// uses GaugeSpriteEnemy[2].
				SetSprite(m_gaugeSpr[barNum], GaugeSpriteEnemy[count]);
			}
			if(m_gaugeType == GaugeType.HP)
			{
				SetSprite(m_gaugeSpr[barNum], GaugeSpriteHP);
			}
			if(m_gaugeType == GaugeType.EXP)
			{
				SetSprite(m_gaugeSpr[barNum], GaugeSpriteEXP);
			}
			if(m_gaugeSpr[barNum].color != Color.white)
			{
				m_gaugeSpr[barNum].color = Color.white;
			}
		}
		else if(type == euiGaugeAnimator.ColorType.MINUS)
		{
			SetSprite(m_gaugeSpr[barNum], GaugeSpriteWhite);
			if(m_gaugeType == GaugeType.HP_ENEMY || m_gaugeType == GaugeType.HP)
			{
				// A single-bar gauge always uses the last damage color. Multi-bar gauges pick the
				// color by count, so count 3 uses ColorDamage[3].
				if(m_countMax == 1)
				{
					if(m_gaugeSpr[barNum].color != ColorDamage[5])
					{
						m_gaugeSpr[barNum].color = ColorDamage[5];
					}
				}
				else if(m_gaugeSpr[barNum].color != ColorDamage[count])
				{
					m_gaugeSpr[barNum].color = ColorDamage[count];
				}
			}
			if(m_gaugeType == GaugeType.EXP)
			{
				m_gaugeSpr[barNum].color = ColorEXP;
			}
		}
		else if(type == euiGaugeAnimator.ColorType.PLUS)
		{
			SetSprite(m_gaugeSpr[barNum], GaugeSpriteWhite);
			
			if(m_gaugeType == GaugeType.HP_ENEMY || m_gaugeType == GaugeType.HP)
			{
				// Heal colors are always picked by count, with no special case for single-bar
				// gauges.
				if(m_gaugeSpr[barNum].color != ColorHeal[count])
				{
					m_gaugeSpr[barNum].color = ColorHeal[count];
				}
			}
			if(m_gaugeType == GaugeType.EXP)
			{
				m_gaugeSpr[barNum].color = ColorEXP;
			}
		}
	}
	

	/// <summary>
	/// Registered with the animator in Init. It copies the animator's current color type and count
	/// for all three bars onto the sprites through SetColor, which also validates them.
	/// </summary>
	private void SetColorCallBack()
	{
		if(m_animator == null)
		{
			return;
		}
		
		if(!isInstantiate())
		{
			return;
		}
		
		for(int idx = 0; idx < 3; ++idx)
		{
			euiGaugeAnimator.ColorType type = m_animator.GetColorType(idx);
			int count = m_animator.GetColorCount(idx);

			SetColor(idx, type, count);
		}
	}


	//StartGaugeFlash.
	public void StartGaugeFlash()
	{
		if(m_animator == null)
		{
			return;
		}

		// Flashing is handled entirely by the animator. The flash calls do nothing until Load has
		// created it.
		m_animator.StartGaugeFlash();
	}


	//StopGaugeFlash.
	public void StopGaugeFlash()
	{
		if(m_animator == null)
		{
			return;
		}

		m_animator.StopGaugeFlash();
	}
}
