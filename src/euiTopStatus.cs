/*
 * Runs the top-of-screen status display: a rank panel on the left (star, rank number, progress
 * gauge) and a gem/gold panel on the right. SceneMain loads both as nguiObjects, waits for user
 * data, then Init instantiates them and seeds their values from dbUser item counts. Nested counter
 * classes animate value changes in coroutines: gem and gold labels count up, and the rank gauge
 * fills and triggers rank-up presentations through euiSceneMng. Each panel slides vertically
 * through an eui.Move.Param. UpdateVisible picks its target Y from the scene and per-side flags
 * and from whether a count or effect is running, and counters call UpdateVisible again when they
 * finish.
 */
using UnityEngine;
using System.Collections;

public class euiTopStatus : euiScene
{
	/////////////////////////////////////////////////////
	// 定数

	public	override int	loadPriority				{	get { return 10; }	}

	/// <summary>
	/// Seconds a Counter takes to run from its start value to its target: CountTime1 when the
	/// target is below 10000, CountTime2 otherwise. CountTime2 is also the gauge fill duration in
	/// RankCounter.
	/// </summary>
	private const	float	CountTime1					= 1f;		// 1万以下の時間
	private const	float	CountTime2					= 1f;		// 1万以上の時間

	/// <summary>
	/// Offset added to screenTop for a hidden panel; it scales with screen size, so at screenScale
	/// 2 it is 160.
	/// </summary>
	public	static	float	HideY						{	get { return 80f * uiUtil.screenScale; }	}	// 隠すときのY

	/// <summary>
	/// Ids that tie a Move.Param and its slide coroutine to one panel; OnMoveUpdate, StartMove and
	/// StopMove switch on them.
	/// </summary>
	private const	int		MoveIdL						= 1;	// 左
	private const	int		MoveIdR						= 2;	// 右

	/// <summary>
	/// Paths are relative to the gem/gold panel root and are resolved with FindChild; a missing
	/// child gives null.
	/// </summary>
	private	const	string	PathGemAnim					= "Frame_Gem_Gold/Icon_Gem";					// GEM全体アニメ
	private	const	string	PathGemNum					= "Frame_Gem_Gold/Icon_Gem/Icon_Gem_Anim/Gem_Num Label";	// GEM数
	private	const	string	PathGemUnit					= "Frame_Gem_Gold/Icon_Gem/Icon_Gem_Anim/Gem_Unit_Label";	// GEMユニット
	private const	string	PathGemImg					= "Frame_Gem_Gold/Icon_Gem/Icon_Gem_Img";		// GEMアイコン
	private	const	string	PathGoldAnim				= "Frame_Gem_Gold/Icon_Gold";					// GOLD全体アニメ
	private	const	string	PathGoldNum					= "Frame_Gem_Gold/Icon_Gold/Icon_Gold_Anim/Gold_Num Label";	// GOLD数
	private	const	string	PathGoldUnit				= "Frame_Gem_Gold/Icon_Gold/Icon_Gold_Anim/Gem_Unit_Label";	// GOLDユニット
	private const	string	PathGoldImg					= "Frame_Gem_Gold/Icon_Gold/Icon_Gold_Img";	// GOLDアイコン
	private	const	string	PathBuyGem					= "Frame_Gem_Gold/Plus";						// GEM購入ボタン
	/// <summary>
	/// Paths relative to the rank panel root.
	/// </summary>
	private const	string	PathRankStar				= "Offset/Rank_Star";						// 星アイコン
	private	const	string	PathRankNum					= "Offset/Rank_Star/Num_Label";				// 現在のランク数値
	private	const	string	PathRankGauge				= "Offset/Gauge_Offset/Gauge";				// ゲージ
	private	const	string	PathRankFrame				= "Offset/Gauge_Offset/Gauge_Frame";			// ゲージのフレーム

	/////////////////////////////////////////////////////
	// パラメータ

	private	nguiObject				m_rankUI				= null;	// ランクデータ
	private	nguiObject				m_gemGoldUI				= null;	// ジェム、ゴールドデータ
	private	GemCounter				m_gem					= null;	// ジェムカウンター
	private	GoldCounter				m_gold					= null;	// ゴールドカウンター
	private	RankCounter				m_rank					= null;	// ランクカウンター
	private	Vector3					m_goldIconPos			= Vector3.zero;	// ゴールドアイコン座標
	private	Vector3					m_gemIconPos			= Vector3.zero;	// ジェムアイコン座標
	private	Vector3					m_rankIconPos			= Vector3.zero;	// ランクアイコン座標
	/// <summary>
	/// posNow is the panel's current position and posNext its target. These are created at the end
	/// of Init; while null, SetActive toggles the panel without sliding.
	/// </summary>
	private	eui.Move.Param			m_moveParamL			= null;	// ランク座標移動
	private	eui.Move.Param			m_moveParamR			= null;	// ジェムとゴールド座標移動
	/// <summary>
	/// Handle of the running slide coroutine, or null; while non-null, StartMove will not start a
	/// second one for that side.
	/// </summary>
	private	IEnumerator				m_moveUpdateL			= null;	// ランク更新ルーチン
	private	IEnumerator				m_moveUpdateR			= null;	// ジェムとゴールド更新ルーチン
	/// <summary>
	/// Per-side flags, ANDed with the base m_visible and set through SetVisibleL/SetVisibleR.
	/// </summary>
	private	bool					m_visibleL				= true;	// ランク表示
	private	bool					m_visibleR				= true;	// ジェムとゴールド表示
	/// <summary>
	/// Last applied button states, so the buttons are only touched when the computed state changes.
	/// </summary>
	private	bool					m_validBuyGemButton		= true;	// ジェム購入ボタン状態
	private	bool					m_validRankButton		= true;	// ランクボタン状態

	/// <summary>
	/// True while RankCounter waits for LuaMng during a rank-up; while set, UpdateVisibleL no
	/// longer forces the rank panel to show for a running rank count.
	/// </summary>
	public	bool					isWaitingRankUp = false; // ランクアップ演出を待機しているかどうか

	/////////////////////////////////////////////////////

	private class AnimPlayer
	{
		/// <summary>
		/// Transform carrying the idle/get animations; subclasses assign it before calling
		/// InitAnim.
		/// </summary>
		protected	Transform			m_animTrans			= null;
		protected	euiTopStatus		m_scene				= null;
		private		bool				m_isPlayEffect		= false;
		/// <summary>
		/// True when no animation is considered playing; it gates "get" so a running get animation
		/// is not restarted.
		/// </summary>
		private		bool				m_stopAnim			= true;

		public AnimPlayer(euiTopStatus scene)	{	m_scene = scene;	}

		public bool isPlayEffect	// 演出確認
		{
			get	{	return m_isPlayEffect;	}
			set
			{
				// Only a real change calls UpdateVisible, so starting or ending an effect can show
				// or hide the panel.
				if(m_isPlayEffect != value)	{	m_isPlayEffect = value;	if(m_scene != null)	{	m_scene.UpdateVisible();	}	}
			}
		}
		public	virtual	void	ChangeValue(int value, bool anim = true)	{	}	// 数値変更

		/// <summary>
		/// Acts only while the animated object is active in the hierarchy. "get" plays only after
		/// the previous one has stopped. Any other name plays only if it is not already the last
		/// animation, and StopAnim then runs either way, so a following "get" is allowed.
		/// </summary>
		public void PlayAnim(string t)
		{
			if(m_animTrans.gameObject.activeInHierarchy)
			{
				if(t == "get")	// 取得演出
				{
					if(m_stopAnim)
					{
						m_stopAnim = false;
						uiUtil.PlayAnim(m_animTrans, t);
					}
				}
				else	// 待機
				{
					if(uiUtil.GetLastAnim(m_animTrans) != t)
					{
						m_stopAnim = false;
						uiUtil.PlayAnim(m_animTrans, t);
					}
					StopAnim();
				}
			}
		}
		public void StopAnim()			{	m_stopAnim = true;								uiUtil.StopAnim(m_animTrans);				}

		/// <summary>
		/// Registers the idle and get clips and routes animation events to OnAnimEvent; that resets
		/// m_stopAnim, which lets the next "get" play.
		/// </summary>
		protected void InitAnim()
		{
			if(m_animTrans != null)
			{
				uiUtil.InitAnim(m_animTrans, "idle", "get");
				uiUtil.RegisterAnimCallBack(m_animTrans, OnAnimEvent);
				m_stopAnim = true;
			}
		}
		protected void OnAnimEvent(GameObject obj, string t)	{	StopAnim();	}
	}

	/// <summary>
	/// Moves the displayed integer m_now toward m_next in a coroutine; subclasses write it to their
	/// label through SetValue.
	/// </summary>
	private class Counter : AnimPlayer
	{
		protected	int						m_now				= 0;		// 表示値

		private		int						m_countStart		= 0;		// カウント開始値
		protected	int						m_next				= 0;		// 次の値
		private		float					m_countNum			= 0f;		// カウント量
		private		float					m_countTime			= 0f;		// カウント時間

		private		IEnumerator				m_update			= null;		// 更新ルーチン
		private		bool					m_countPause		= false;	// カウントポーズ

		public Counter(euiTopStatus scene)	:	base(scene)	{}
		/// <summary>
		/// Stays true through the count and the one-second hold at the target, until the coroutine
		/// clears m_update.
		/// </summary>
		public bool isPlayCount		{	get	{	return m_update != null;	}	}

		/// <summary>
		/// With no count running, the new value is shown at once. Otherwise the count is retargeted
		/// from the current displayed value. Example: counting 100→200 with m_now at 150 and value
		/// 300 calls PlayCount(150), giving start 150 and target 300 with the timer reset.
		/// </summary>
		public override void ChangeValue(int value, bool anim)			// 数値変更
		{
			base.ChangeValue(value, anim);

			if(m_update == null)	// カウント中じゃない
			{
				m_now = value;
				SetValue(value);
				if(anim)	{	PlayAnim("get");	}	// 取得演出
			}
			else	// カウント中なら
			{
				// 同じ値なら変更しない

				if(m_next != value)	{	PlayCount(value - m_now);	}
			}
		}

		protected virtual void SetValue(int value)								{	}	// 値の設定

		/// <summary>
		/// num is relative to m_now, and zero is ignored. The fields are rewritten even if a
		/// coroutine is already running, and that coroutine picks them up on its next frame. No
		/// coroutine starts when m_scene is null.
		/// </summary>
		public void PlayCount(int num)		// カウント演出
		{
			if(num != 0)
			{
				m_next				= m_now + num;
				m_countStart		= m_now;
				m_countNum			= num;
				m_countTime			= 0f;

				if(m_update == null && m_scene != null)	{	m_update = CoroutineCount();	CoroutineMng.Start(m_update);	}
			}
		}
		/// <summary>
		/// Freezes the timer and the label; the coroutine keeps yielding until resumed.
		/// </summary>
		public	void	PauseCount()	{	m_countPause	= true;		}		// カウントポーズ
		public	void	ResumuCount()	{	m_countPause	= false;	}		// カウント再開

		/// <summary>
		/// Each unpaused frame computes m_now = floor(num × clamp01(t / duration)) + start.
		/// Example: start 100, num 50, t = 0.5 s gives 125, and at 1 s it reaches 150. The timer
		/// then resets and the target is held for another second before the loop ends.
		/// </summary>
		private IEnumerator CoroutineCount()
		{
			while(true)
			{
				if(!m_countPause)
				{
					m_countTime += Time.deltaTime;
					// 加算
					if(m_now != m_next)
					{
						// Negative counts work the same way: start 100, num -50 at half time gives
						// floor(-25) + 100 = 75.
						m_now = Mathf.FloorToInt( m_countNum * Mathf.Clamp01(m_countTime / (m_next < 10000 ? CountTime1 : CountTime2)) ) + m_countStart;
						if(m_now == m_next)	{	m_countTime = 0f;	}
					}
					// 待機
					else
					{
						// The hold uses a fixed 1 second, not CountTime1/CountTime2.
						if(1f <= m_countTime)	{	break;	}
					}

					SetValue(m_now);
				}

				yield return	null;
			}
			// Clearing m_update makes isPlayCount false before UpdateVisible runs, so a panel
			// shown only for the count can now hide.
			SetValue(m_now);

			m_update = null;
			if(m_scene != null)	{	m_scene.UpdateVisible();	}
		}
	}

	private class GemCounter : Counter
	{
		private	Transform			m_valueTrans = null;	// 値
		private	Transform			m_unitTrans = null;		// ユニット

		public GemCounter(euiTopStatus scene, Transform trans)	: base(scene)
		{
			if(trans != null)
			{
				m_animTrans	= trans.FindChild(PathGemAnim);
				m_valueTrans	= trans.FindChild(PathGemNum);
				m_unitTrans		= trans.FindChild(PathGemUnit);
				// The unit label comes from the message for item "ITMG0002", the same id dbUser
				// counts as gems in Init.
				if(m_unitTrans != null)	{	uiUtil.SetLabelMsg(m_unitTrans, Earth.Item.GetUnitMsgID("ITMG0002"));	}

				InitAnim();
			}
		}

		/// <summary>
		/// Gems are shown with plain ToString, while gold uses currency formatting.
		/// </summary>
		protected override void SetValue(int value)						// 値表示
		{
			uiUtil.SetLabelText(m_valueTrans, value.ToString());
		}
	}

	private class GoldCounter : Counter
	{
		private	Transform			m_valueTrans = null;	// 値
		private	Transform			m_unitTrans = null;		// ユニット

		public GoldCounter(euiTopStatus scene, Transform trans)	: base(scene)
		{
			if(trans != null)
			{
				m_animTrans		= trans.FindChild(PathGoldAnim);
				m_valueTrans	= trans.FindChild(PathGoldNum);
				m_unitTrans		= trans.FindChild(PathGoldUnit);
				if(m_unitTrans != null)	{	uiUtil.SetLabelMsg(m_unitTrans, Earth.Item.GetUnitMsgID("ITMG0001"));	}

				InitAnim();
			}
		}

		protected override void SetValue(int value)						// 値表示
		{
			uiUtil.SetLabelCurrencyNum(m_valueTrans, value);
		}
	}

	/// <summary>
	/// m_point is the committed rank point total and m_pointAdd is points queued for animation; the
	/// gauge shows progress within the rank that m_point falls in.
	/// </summary>
	private class RankCounter : AnimPlayer
	{
		private	int						m_point				= 0;			// 現在獲得ポイント
		private	entityRank				m_rank				= null;			// 現在のランク情報

		private EarthUILabel			m_rankLabel			= null;			// ランクラベル
		private	euiGaugeAnimator		m_gaugeAnim			= null;			// ゲージ

		private	IEnumerator				m_update			= null;			// 加算更新ルーチン
		private	int						m_pointAdd			= 0;			// 加算ポイント

		/// <summary>
		/// m_point is still 0 here, so the gauge and label first show the rank for 0 points; Init
		/// then jumps them to the real count with ChangeCount(..., false). Without a scene no gauge
		/// is created, and AddValue then does nothing.
		/// </summary>
		public RankCounter(euiTopStatus scene, Transform trans)	: base(scene)
		{
			if(trans != null)
			{
				m_animTrans	= trans;
				InitAnim();

				int		modulo, divisor;
				GetValue(out modulo, out divisor);

				if(scene != null)
				{
					m_gaugeAnim		= scene.AddLayout<euiGaugeAnimator>(trans);
					m_gaugeAnim.Init(trans, PathRankGauge, PathRankFrame);
					m_gaugeAnim.SetValue(modulo, false, divisor);
					m_gaugeAnim.InitSELabel("RANK_BARUP", true);
				}

				m_rankLabel		= uiUtil.FindComponent<EarthUILabel>(trans, PathRankNum);
				if(m_rankLabel != null)
				{
					if(m_rank != null)	{	uiUtil.SetLabelNum(m_rankLabel, m_rank.rank);	}
				}
			}
		}
		public bool isPlayCount			{	get	{	return m_update != null;		}	}

		public	override	void	ChangeValue(int value, bool anim)
		{
			base.ChangeValue(value, anim);

			// Compares against committed plus queued points, so a target already reached or queued
			// is not added twice. Example: m_point 100, pending 20, value 150 → AddValue(30).
			if(m_point + m_pointAdd != value)	{	AddValue(value - m_point - m_pointAdd, anim);	}
		}

		/// <summary>
		/// With anim, points are queued and consumed by UpdateValue. Without anim, queued points
		/// are committed together with the new ones, and the gauge and label are redrawn at once.
		/// </summary>
		public	void	AddValue(int value, bool anim)								// ポイント加算
		{
			if(m_gaugeAnim != null && value != 0)
			{
				// ゲージアニメする
				if(anim)
				{
					m_pointAdd		+= value;
					if(m_update == null)	{	m_update = UpdateValue();	CoroutineMng.Start(m_update);	}
				}
				// ゲージ直接設定
				else
				{
					m_point			+= m_pointAdd + value;
					m_pointAdd		= 0;

					int		modulo, divisor;
					GetValue(out modulo, out divisor);
					m_gaugeAnim.SetValue(modulo, false, divisor);

					if(m_rankLabel != null)
					{
						if(m_rank != null)	{	uiUtil.SetLabelNum(m_rankLabel, m_rank.rank);	}
					}
				}
			}
		}

		/// <summary>
		/// Also caches m_rank for m_point. Example: rank spanning 100 to 300 with m_point 150 →
		/// modulo 50, divisor 200.
		/// </summary>
		private void GetValue(out int modulo, out int divisor)						// 値取得
		{
			m_rank			= SingletonMonoBehaviour<dbRank>.instance.GetRank(m_point);
			modulo			= m_point - m_rank.point;
			divisor			= m_rank.next_point - m_rank.point;
		}

		/// <summary>
		/// Loops until the queue is empty or the gauge is gone. Example: modulo 50, divisor 200,
		/// pending 300. Since 350 ≥ 200, the gauge fills, m_point becomes 300, pending drops to
		/// 150, and the rank-up plays. The next pass recomputes against the new rank.
		/// </summary>
		private IEnumerator UpdateValue()											// 加算更新
		{
			while(true)
			{
				if(m_gaugeAnim == null)	{	break;	}									// 消えている
				if(m_pointAdd == 0)		{	break;	}									// 加算なし

				int		modulo, divisor;
				GetValue(out modulo, out divisor);

				// 余剰ポイントの方が大きかったらランクアップ
				if(divisor <= modulo + m_pointAdd)
				{
					m_gaugeAnim.SetValue(modulo, false, divisor);			// アニメ開始位置
					m_gaugeAnim.SetValue(divisor, true, divisor);			// アニメ終了位置
					m_point			= m_rank.next_point;					// ポイントを反映
					m_pointAdd		-= divisor - modulo;					// 加算ポイントから引いておく

					m_gaugeAnim.StartAnimationTime(CountTime2);
					while(m_gaugeAnim != null)
					{
						if(!m_gaugeAnim.IsAnimation())	{	break;	}
						yield return	null;
					}

					// m_rank still holds the rank before m_point was advanced, because GetValue
					// has not run again yet, so the new rank is shown as rank + 1.
					if(m_rankLabel != null)	{	uiUtil.SetLabelNum(m_rankLabel, m_rank.rank + 1);	}

					// The rank-up presentation waits until LuaMng is no longer running.
					if(m_scene != null)	{	m_scene.isWaitingRankUp = true;	}
					while(SingletonMonoBehaviour<LuaMng>.instance.IsRunning())
					{
						yield return null;
					}
					if(m_scene != null)	{	m_scene.isWaitingRankUp = false; }

					// ランクアップ演出開始
					SingletonMonoBehaviour<euiSceneMng>.instance.PlayRankUp(m_rank.rank + 1);
					while(SingletonMonoBehaviour<euiSceneMng>.instance.IsPlayRankUp())	{	yield return	null;	}

					// 次のランクがあるならゲージを最初から
					if(SingletonMonoBehaviour<dbRank>.instance.GetRank2(m_rank.rank + 1) != null)
					{
						// Empties the gauge for the next pass, which recomputes the divisor; with
						// no further rank the gauge stays full.
						m_gaugeAnim.SetValue(0, false, divisor);
					}
				}
				// 加算ポイントの方が大きかったら最後まで加算してループ
				else
				{
					m_gaugeAnim.SetValue(modulo, false, divisor);			// アニメ開始位置
					m_gaugeAnim.SetValue(modulo + m_pointAdd, true, divisor);	// アニメ終了位置
					m_point			+= m_pointAdd;							// ポイントを反映
					m_pointAdd		= 0;									// 加算ポイントを反映

					m_gaugeAnim.StartAnimationTime(CountTime2);
					while(m_gaugeAnim != null)
					{
						if(!m_gaugeAnim.IsAnimation())	{	break;	}
						yield return	null;
					}
				}
			}

			m_update = null;
			if(m_scene != null)	{	m_scene.UpdateVisible();	}
			// UpdateVisible runs after m_update is cleared, so isPlayCount already reads false.
			if(m_gaugeAnim != null)	{	m_gaugeAnim.ResetSE();	}
		}
	}

	#region euiTopStatus初期化

	/// <summary>
	/// isInit stays false until both assets are loaded and dbUser is valid, because Init reads item
	/// counts from dbUser.
	/// </summary>
	protected	override	IEnumerator	SceneMain()			// 初期化
	{
		isInit = false;
		Load();
		if(!m_rankUI.isLoaded)			{	yield return WaitLoadObject(m_rankUI);		}
		if(!m_gemGoldUI.isLoaded)		{	yield return WaitLoadObject(m_gemGoldUI);	}
		if(m_rankUI.isError)	{	EndScene();	}
		if(m_gemGoldUI.isError)	{	EndScene();	}

		while(!SingletonMonoBehaviour<dbUser>.instance.IsValid())	{	yield return null;	}

		Init();
		UpdateVisible();
		isInit = true;
	}

	#endregion

	#region 読み込み・終了

	/// <summary>
	/// Only creates objects that do not exist yet, so later runs reuse the loaded ones.
	/// </summary>
	private void Load()				// 読み込み
	{
		if(m_gemGoldUI == null)		{	m_gemGoldUI			= LoadObject("Top_Gem_Gold_UI");	}		// ジェム、ゴールドデータ
		if(m_rankUI == null)		{	m_rankUI			= LoadObject("Top_Rank_UI");		}		// ランクデータ
	}

	protected	override	void	FinalizeScene()													// シーン終了前処理
	{
		Unload();
	}

	/// <summary>
	/// Stops both slide coroutines, snapping each panel to its target, before the panel objects are
	/// released.
	/// </summary>
	private void Unload()			// 後始末
	{
		StopMove(MoveIdL);
		StopMove(MoveIdR);

		UnloadObject(ref m_rankUI);			// ランクデータ
		UnloadObject(ref m_gemGoldUI);		// ジェム、ゴールドデータ
	}

	#endregion

	#region 初期化

	/// <summary>
	/// Panels and counters are created only once. Initial counts use anim false, so they appear
	/// without counting. The move params start at the hidden Y, so the first UpdateVisible slides
	/// the panels in from above.
	/// </summary>
	private void Init()					// 初期化
	{
		if(m_rankUI != null)
		{
			// 本体
			if(m_rankUI.gameObject == null)
			{
				m_rankUI.Instantiate(m_transform);
				m_rankUI.transform.localScale		= Vector3.one * screenScale;
				m_rankUI.transform.localPosition	= new Vector3(uiUtil.screenLeft, uiUtil.screenTop);							// 左上に配置

				// The rank panel's touch target is its "Offset" child; UpdateRankButton enables or
				// disables that target.
				euiButton.AddTouchEvent(m_rankUI.transform, "Offset", OnTouchRankUI);
				UpdateRankButton();
			}

			if(m_rank == null)	{	m_rank = new RankCounter(this, m_rankUI.transform);	}		// ランク情報

			// Icon positions are captured once, here, while the panel sits at the shown position
			// set above; later slides do not update them.
			SetIconPos(out m_rankIconPos, m_rankUI.transform.FindChild(PathRankStar));											// エフェクトスナップ位置

			ChangeCount(euiScatterEffect.eTYPE.RANK, SingletonMonoBehaviour<dbUser>.instance.CountItem("ITMG0004"), false);	// ランク数
		}

		if(m_gemGoldUI != null)
		{
			// 本体（このタイミングだとFlagデータがない。
			if(m_gemGoldUI.gameObject == null)
			{
				m_gemGoldUI.Instantiate(m_transform);
				m_gemGoldUI.transform.localScale				= Vector3.one * screenScale;
				m_gemGoldUI.transform.localPosition				= new Vector3(uiUtil.screenRight, uiUtil.screenTop);						// 右上に配置
			}

			if(m_gem == null)	{	m_gem					= new GemCounter(this, m_gemGoldUI.transform);	}		// ジェム
			if(m_gold == null)	{	m_gold					= new GoldCounter(this, m_gemGoldUI.transform);	}		// ゴールド

			SetIconPos(out m_gemIconPos, m_gemGoldUI.transform.FindChild(PathGemImg));											// ジェムスナップ位置
			SetIconPos(out m_goldIconPos, m_gemGoldUI.transform.FindChild(PathGoldImg));										// ゴールドスナップ位置

			euiButton.AddTouchEvent(m_gemGoldUI.transform, PathBuyGem, OnTouchBuyGem);

			UpdateBuyGemButton();

			ChangeCount(euiScatterEffect.eTYPE.GEM, SingletonMonoBehaviour<dbUser>.instance.CountItem("ITMG0002"), false);	// ジェム数
			ChangeCount(euiScatterEffect.eTYPE.GOLD, SingletonMonoBehaviour<dbUser>.instance.CountItem("ITMG0001"), false);	// ゴールド数
		}

		if(m_moveParamL == null)	{	m_moveParamL		= new eui.Move.Param();	InitMoveParam(m_moveParamL, MoveIdL, uiUtil.screenLeft);	}		// 左
		if(m_moveParamR == null)	{	m_moveParamR		= new eui.Move.Param();	InitMoveParam(m_moveParamR, MoveIdR, uiUtil.screenRight);	}		// 右
	}

	/// <summary>
	/// X stays fixed and both positions start at the hidden Y; the duration is the same constant
	/// euiTopMenu uses.
	/// </summary>
	private void InitMoveParam(eui.Move.Param param, int moveId, float x)									// 移動パラメータ初期化
	{
		if(param != null)
		{
			param.moveId	= moveId;
			param.posNow	= new Vector3(x, uiUtil.screenTop + HideY);
			param.posNext	= param.posNow;
			param.time		= 0f;
			param.timeMax	= euiTopMenu.MoveTimeMax;
			param.onUpdate	= OnMoveUpdate;
			param.onEnd		= OnMoveEnd;

		}
	}

	#endregion

	#region 表示非表示

	/// <summary>
	/// Only a real change triggers UpdateVisible.
	/// </summary>
	protected override void	SetVisible(bool visible)								// 表示非表示
	{
		if(m_visible != visible)	{	m_visible			= visible;	UpdateVisible();	}
	}

	private	void	UpdateVisible()													// 表示非表示更新
	{
		// 左（ランク）
		UpdateVisibleL();
		// 右（ジェム、ゴールド）
		UpdateVisibleR();
	}

	public	void	SetVisibleL(bool visible)
	{
		m_visibleL		= visible;
		UpdateVisibleL();
	}
	public	void	SetVisibleR(bool visible)
	{
		m_visibleR		= visible;
		UpdateVisibleR();
	}
	/// <summary>
	/// The rank panel is shown when the scene and left flag allow it, or while a rank count or
	/// effect runs outside a rank-up wait. The euiTopStamina scene is shown or hidden together with
	/// it.
	/// </summary>
	private	void	UpdateVisibleL()
	{
		bool		visible		= m_visible && m_visibleL;

		// ランク演出中は表示
		if(IsPlayCount(euiScatterEffect.eTYPE.RANK) && !isWaitingRankUp)
		{
			visible					= true;
		}

		SetActive(m_moveParamL, m_rankUI, visible);

		if(visible)
		{
			SingletonMonoBehaviour<nguiMng>.instance.DispScene<euiTopStamina>();
		}
		else
		{
			SingletonMonoBehaviour<nguiMng>.instance.DispOffScene<euiTopStamina>();
		}
	}
	/// <summary>
	/// Gem or gold activity forces the panel visible. The buy button is rechecked because
	/// CanOpenGemShop depends on m_visibleR.
	/// </summary>
	private	void	UpdateVisibleR()
	{
		bool		visible		= (m_visible && m_visibleR) || IsPlayCount(euiScatterEffect.eTYPE.GEM) || IsPlayCount(euiScatterEffect.eTYPE.GOLD);

		SetActive(m_moveParamR, m_gemGoldUI, visible);

		UpdateBuyGemButton();
	}

	/// <summary>
	/// When the target Y changes, the panel is activated first so the slide out is visible. Hiding
	/// happens later: OnMoveEnd calls UpdateVisible, this reaches the last branch, and the panel is
	/// deactivated once posNow equals the target.
	/// </summary>
	private	void	SetActive(eui.Move.Param param, nguiObject obj, bool visible)			// 表示非表示
	{
		float		targetY		= uiUtil.screenTop + (visible ? 0 : HideY);

		if(param == null)
		{
			SetActive(obj, visible);
		}
		else if(param.posNext.y != targetY)
		{
			param.posNext.y	= targetY;
			param.time		= 0f;
			// 表示されてなかったら表示
			SetActive(obj, true);
			StartMove(param.moveId);
		}
		else
		{
			// 一致してたら表示非表示を反映
			if(param.posNow.y == targetY)	{	SetActive(obj, visible);	}
		}
	}

	/// <summary>
	/// Acts only on a change of activeSelf; showing a panel resets its animators to idle.
	/// </summary>
	private void SetActive(nguiObject obj, bool visible)
	{
		if( obj != null && obj.gameObject != null && obj.gameObject.activeSelf != visible)
		{
			uiUtil.SetActive(obj, visible);
			if(visible)
			{
				// 表示した時はアニメを初期化
				if(obj == m_rankUI)
				{
					if(m_rank != null)	{	m_rank.PlayAnim("idle");	}
				}
				else if(obj == m_gemGoldUI)
				{
					if(m_gem != null)	{	m_gem.PlayAnim("idle");		}
					if(m_gold != null)	{	m_gold.PlayAnim("idle");	}
				}
			}
		}
	}
	
	/// <summary>
	/// True while either panel is active.
	/// </summary>
	public override bool IsActive()															// 表示中かどうか
	{
		if(uiUtil.IsActive(m_rankUI))		{	return true;	}
		if(uiUtil.IsActive(m_gemGoldUI))	{	return true;	}

		return false;
	}

	/// <summary>
	/// Maps the id to its param and panel and copies posNow into the panel's local position.
	/// </summary>
	private void OnMoveUpdate(int id)															// 座標移動更新
	{
		eui.Move.Param		param	= id == MoveIdL ? m_moveParamL : id == MoveIdR ? m_moveParamR : null;
		nguiObject			obj	= id == MoveIdL ? m_rankUI : id == MoveIdR ? m_gemGoldUI : null;

		if(param != null && obj != null && obj.transform != null)	{	obj.transform.localPosition = param.posNow;	}
	}

	/// <summary>
	/// Clearing the handle lets StartMove run again. UpdateVisible then either deactivates a panel
	/// that finished hiding or starts a new slide if visibility changed during this one.
	/// </summary>
	private void OnMoveEnd(int id)																// 座標移動終了
	{
		OnMoveUpdate(id);
		if(id == MoveIdL)		{	m_moveUpdateL = null;	}
		if(id == MoveIdR)		{	m_moveUpdateR = null;	}

		// 表示されたら見切れて見えないやつを隠す
		UpdateVisible();
	}

	private void StartMove(int id)																// 座標移動開始
	{
		switch(id)
		{
		case	MoveIdL:
			if(m_moveUpdateL == null && m_moveParamL != null)		{	m_moveUpdateL = eui.Move.Update(m_moveParamL);	CoroutineMng.Start(m_moveUpdateL);	}
			break;
		case	MoveIdR:
			if(m_moveUpdateR == null && m_moveParamR != null)		{	m_moveUpdateR = eui.Move.Update(m_moveParamR);	CoroutineMng.Start(m_moveUpdateR);	}
			break;
		}
	}

	/// <summary>
	/// Snaps posNow to posNext and ends the move as if it had finished normally.
	/// </summary>
	private void StopMove(int id)																// 座標移動停止
	{
		switch(id)
		{
		case	MoveIdL:		// 左
			if(m_moveUpdateL != null)			{	CoroutineMng.Stop(m_moveUpdateL);			m_moveUpdateL = null;							}	// 更新ルーチン
			if(m_moveParamL != null)			{	m_moveParamL.posNow	= m_moveParamL.posNext;		OnMoveEnd(id);					}
			break;
		case	MoveIdR:		// 右
			if(m_moveUpdateR != null)			{	CoroutineMng.Stop(m_moveUpdateR);			m_moveUpdateR = null;							}	// 更新ルーチン
			if(m_moveParamR != null)			{	m_moveParamR.posNow	= m_moveParamR.posNext;		OnMoveEnd(id);					}
			break;
		}
	}

	#endregion

	#region 演出フラグ設定

	/// <summary>
	/// Toggling isPlayEffect calls UpdateVisible only on change, which keeps a panel shown while an
	/// effect targets it.
	/// </summary>
	public	void	SetEffectMode(euiScatterEffect.eTYPE type, bool flag)							// 演出フラグ設定
	{
		switch(type)
		{
		case	euiScatterEffect.eTYPE.GEM:			if(m_gem != null)		{	m_gem.isPlayEffect		= flag;	}		break;		// ジェム
		case	euiScatterEffect.eTYPE.GOLD:		if(m_gold != null)		{	m_gold.isPlayEffect		= flag;	}		break;		// ゴールド
		case	euiScatterEffect.eTYPE.RANK:		if(m_rank != null)		{	m_rank.isPlayEffect		= flag;	}		break;		// ランク
		}
	}

	#endregion

	#region アニメ制御

	public	void	PlayAnim(euiScatterEffect.eTYPE type)		// アニメ再生
	{
		switch(type)
		{
		case	euiScatterEffect.eTYPE.GEM:			if(m_gem != null)		{	m_gem.PlayAnim("get");		}		break;		// ジェム
		case	euiScatterEffect.eTYPE.GOLD:		if(m_gold != null)		{	m_gold.PlayAnim("get");		}		break;		// ゴールド
		case	euiScatterEffect.eTYPE.RANK:		if(m_rank != null)		{	m_rank.PlayAnim("get");		}		break;		// ランク
		}
	}

	#endregion

	#region 値制御

	/// <summary>
	/// The amount is first limited by dbUser.AddableItemNum for the matching item. Gem and gold
	/// then start a count, and rank queues animated points.
	/// </summary>
	public	void	PlayCount(euiScatterEffect.eTYPE type, int num)				// 値をカウント加算
	{
		// 上限以上にならないように（念のため
		switch(type)
		{
		case	euiScatterEffect.eTYPE.GEM:			num = SingletonMonoBehaviour<dbUser>.instance.AddableItemNum("ITMG0002", num);		break;		// ジェム
		case	euiScatterEffect.eTYPE.GOLD:		num = SingletonMonoBehaviour<dbUser>.instance.AddableItemNum("ITMG0001", num);	break;		// ゴールド
		case	euiScatterEffect.eTYPE.RANK:		num = SingletonMonoBehaviour<dbUser>.instance.AddableItemNum("ITMG0004", num);		break;		// ランク
		}

		switch(type)
		{
		case	euiScatterEffect.eTYPE.GEM:			if(m_gem != null)		{	m_gem.PlayCount(num);	}		break;		// ジェム
		case	euiScatterEffect.eTYPE.GOLD:		if(m_gold != null)		{	m_gold.PlayCount(num);	}		break;		// ゴールド
		case	euiScatterEffect.eTYPE.RANK:		if(m_rank != null)		{	m_rank.AddValue(num, true);	}	break;		// ランク
		}
	}

	/// <summary>
	/// True while an effect flag is set or a count or gauge routine is running; unknown types give
	/// false.
	/// </summary>
	public	bool	IsPlayCount(euiScatterEffect.eTYPE type)					// 値をカウント加算
	{
		switch(type)
		{
		case	euiScatterEffect.eTYPE.GEM:			return	m_gem == null ? false : m_gem.isPlayEffect || m_gem.isPlayCount;			// ジェム
		case	euiScatterEffect.eTYPE.GOLD:		return	m_gold == null ? false : m_gold.isPlayEffect || m_gold.isPlayCount;			// ゴールド
		case	euiScatterEffect.eTYPE.RANK:		return	m_rank == null ? false : m_rank.isPlayEffect || m_rank.isPlayCount;			// ランク
		}

		return false;
	}

	/// <summary>
	/// Takes an absolute count; each counter works out the difference itself.
	/// </summary>
	public	void	ChangeCount(euiScatterEffect.eTYPE type, int count, bool anim = true)		// 値を変更
	{
		switch(type)
		{
		case	euiScatterEffect.eTYPE.GEM:			if(m_gem != null)		{	m_gem.ChangeValue(count, anim);		}	break;		// ジェム
		case	euiScatterEffect.eTYPE.GOLD:		if(m_gold != null)		{	m_gold.ChangeValue(count, anim);	}	break;		// ゴールド
		case	euiScatterEffect.eTYPE.RANK:		if(m_rank != null)		{	m_rank.ChangeValue(count, anim);	}	break;		// ランク
		}
	}

	#endregion

	#region スナップポイント取得

	/// <summary>
	/// Gives the centre of the icon's EarthUISprite, or zero if the transform or sprite is missing.
	/// </summary>
	private	void	SetIconPos(out	Vector3	pos, Transform trans)									// 指定したアイコンの座標を取得
	{
		if(trans == null)	{	pos = Vector2.zero;		return;	}

		EarthUISprite		sprite			= trans.GetComponent<EarthUISprite>();		if(sprite == null)	{	pos = Vector2.zero;		return;	}

		pos = uiUtil.GetPointPos(sprite, uiUtil.Point.Center);
	}

	/// <summary>
	/// Drops z from the stored position.
	/// </summary>
	public Vector2	GetGoldIconPos()	{	Vector2	v = new Vector2(m_goldIconPos.x, m_goldIconPos.y);	return	v;	}		// ゴールドアイコンの座標
	public Vector2	GetGemIconPos()		{	Vector2	v = new Vector2(m_gemIconPos.x, m_gemIconPos.y);	return	v;	}		// ジェムアイコンの座標
	public Vector2	GetRankIconPos()	{	Vector2	v = new Vector2(m_rankIconPos.x, m_rankIconPos.y);	return	v;	}		// ランクアイコンの座標

	#endregion // スナップポイント取得

	#region ランクデータ

	/// <summary>
	/// The rank unlock UI may open only when the left side is visible, popups are allowed, and none
	/// of the rank-up or gem shop scenes is open.
	/// </summary>
	private bool CanOpenRankUI()				// 配置条件
	{
		return m_visible && m_visibleL
			&& Earth.UI.CanPopup()
			&& SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiRankUp>()		== null
			&& SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiRankUpUnlock>()	== null
			&& SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiGemShop>()		== null
			;
	}

	private void OnTouchRankUI(GameObject obj)	// ランクUIがタッチされた
	{
		if(CanOpenRankUI())	{	Earth.RankUp.OpenUnlock();	}
	}

	/// <summary>
	/// The touch event is changed only when the computed state differs from the cached one.
	/// </summary>
	public void UpdateRankButton()				// ランクアップボタン更新
	{
		if(m_rankUI != null && m_rankUI.transform != null)
		{
			bool		valid	= CanOpenRankUI();
			if(m_validRankButton != valid)	{	m_validRankButton = valid;	euiButton.SetTouchEventEnable(m_rankUI.transform, "Offset", m_validRankButton, false);	}
		}
	}

	#endregion

	#region ジェムショップ

	/// <summary>
	/// Also requires the BUY_GEM flag and euiSceneMng's canOpenGemShop.
	/// </summary>
	private bool CanOpenGemShop()				// 配置条件
	{
		return m_visible && m_visibleR && Earth.UI.CanPopup()
			&& Earth.User.FlagIsOn(eFLAGID.BUY_GEM)
			&& SingletonMonoBehaviour<euiSceneMng>.instance.canOpenGemShop
			&& SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiGemShop>()	== null
			&& SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiRankUp>()	== null
			&& SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiRankUpUnlock>()	== null
			;
	}

	public void UpdateBuyGemButton()			// ジェム購入ボタン更新
	{
		SetBuyGemButtonVisible(CanOpenGemShop());
	}

	/// <summary>
	/// Activates or deactivates the button object itself, and only on change.
	/// </summary>
	private void SetBuyGemButtonVisible(bool visible)	// ジェム購入ボタンの表示非表示（ボタンに対して行う
	{
		if(m_gemGoldUI != null && m_gemGoldUI.transform != null && m_validBuyGemButton != visible)
		{
			m_validBuyGemButton		= visible;
			uiUtil.SetActive(m_gemGoldUI.transform, PathBuyGem, m_validBuyGemButton);
		}
	}

	/// <summary>
	/// UpdateBuyGemButton is passed to Open, so the button state is recomputed when that callback
	/// is invoked.
	/// </summary>
	private void OnTouchBuyGem(GameObject obj)							// ジェム購入ボタンタッチ
	{
		if(CanOpenGemShop())
		{
			// 即SetActiveにするとSE再生前に終了してしまうので
			SetBuyGemButtonVisible(false);

			// ジェムショップを開く
			Earth.GemShop.Open(UpdateBuyGemButton);
		}
	}

	#endregion
}
