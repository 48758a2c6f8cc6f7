/*
 * Describes and plays per-hit battle feedback. BattleEventArgs is a value type that callers fill
 * through its builder-style methods after construction; each method sets a play flag together with
 * its data. SubBattleEvent.PlayEffect starts a coroutine on the party that walks an array of these
 * in order. The coroutine shows effects, damage numbers, misses, combos, motions and critical
 * marks, waits in battle time for delays, and runs the over-kill finish when the last attack ends.
 * The static isPlaying flag is set when such a coroutine starts and cleared when it reaches the
 * end.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Earth;

/// <summary>
/// バトルイベント
/// </summary>
public struct BattleEventArgs
{
	public enum DamageType
	{
		Normal, // 通常ダメージ
		Weak,   // 弱点属性
		Guard,  // 防御
		Critical,// クリティカル
	}

	/// <summary>
	/// バトルイベントパラメータの初期化
	/// </summary>
	/// <param name="party">プレイヤーのパーティ</param>
	/// <param name="delay">イベント終了からの遅延時間</param>
	public BattleEventArgs(SubParty party, float delay = 0f)
	{
		this.party = party;
		this.delay = delay;
		effectPlay = false;
		effectName = null;
		seId = null;
		effectPosition = Vector3.zero;
		effectSize = 0f;
		damagePlay = 0;
		damageValue = 0;
		damagePosition = Vector3.zero;
		damageTargetChara = null;
		damageDelay = 0f;
		damageType = DamageType.Normal;
		damageSeId = null;
		animPlay = false;
		animTargetChara = null;
		animTag = SubModelAnimator.eTag.None;
		kaishinPlay = false;
		kaishinPosition = Vector3.zero;
		effectDict = null;
		statusId = null;
		effectPriority = 0;
		statusRank = 0;
		target = null;
		combo = 0;
		comboRate = 0f;
		isProtect = false;
		protectPosition = Vector3.zero;
		isLastAttackBegin = false;
		isLastAttackEnd = false;
		isDeadAttack = false;
		isFocus = false;
		focusPosition = Vector3.zero;
		isBoss = false;
		worldPositionStays = true;
		isOverKill = false;
	}

	/// <summary>
	/// エフェクトの再生
	/// </summary>
	/// <param name="effectName">エフェクト名（idではなくファイル名）</param>
	/// <param name="seId">エフェクト再生時のSE名</param>
	/// <param name="effectPosition">仮削除</param>
	/// <param name="effectSize">エフェクトの大きさ</param>
	/// <param name="effectDict">ステータスエフェクトディクショナリ</param>
	/// <param name="statusId">ステータスID</param>
	/// <param name="effectPriority">エフェクトの優先度</param>
	/// <param name="statusRank">複数回掛けた場合の重複数</param>
	public void Effect(string effectName, string seId, Vector3 effectPosition, float effectSize = 1f, Dictionary<string, SubChara.StatusEffect> effectDict = null, string statusId = null, int effectPriority = 0, int statusRank = 0)
	{
		// Loads the effect into the party's manager immediately. It also resets the last-attack,
		// focus, boss and over-kill flags, so those flags must be set after calling Effect.
		party.effectManager.Load(effectName, 20);
		effectPlay = true;
		this.effectName = effectName;
		this.seId = seId;
		this.effectPosition = effectPosition;
		this.effectSize = effectSize;
		this.effectDict = effectDict;
		this.statusId = statusId;
		this.effectPriority = effectPriority;
		this.statusRank = statusRank;
		isLastAttackBegin = false;
		isLastAttackEnd = false;
		isFocus = false;
		focusPosition = Vector3.zero;
		isBoss = false;
		isOverKill = false;
	}

	/// <summary>
	/// ダメージ数値表示
	/// </summary>
	/// <param name="damageValue">ダメージ値</param>
	/// <param name="damagePosition">位置</param>
	/// <param name="damageTargetChara">ターゲットキャラ</param>
	/// <param name="delay">表示を遅らせる時間</param>
	public void Damage(int damageValue, Vector3 damagePosition, SubChara damageTargetChara, float delay = 0f, DamageType damageType = DamageType.Normal)
	{
		// damagePlay 1 selects the damage branch in CorPlayEffect, 2 selects the miss branch, and
		// 0 plays neither.
		damagePlay = 1;
		this.damageValue = damageValue;
		this.damagePosition = damagePosition;
		this.damageTargetChara = damageTargetChara;
		this.damageDelay = delay;
		this.damageType = damageType;
	}

	/// <summary>
	/// Miss表示
	/// </summary>
	public void Miss(Vector3 damagePosition, SubChara damageTargetChara, string seID)
	{
		// The miss SE goes into seId, the same field Effect uses for its SE, and
		// SubBattleEvent.Miss plays it.
		damagePlay = 2;
		damageValue = 0;
		this.damagePosition = damagePosition;
		this.damageTargetChara = damageTargetChara;
		damageDelay = 0f;
		seId = seID;
	}

	/// <summary>
	/// キャラアニメ
	/// </summary>
	/// <param name="animTargetChara">アニメもーしょんをキャラキャラ</param>
	/// <param name="animTag">/// 再生するアニメーション</param>
	public void Anim(SubChara animTargetChara, SubModelAnimator.eTag animTag)
	{
		animPlay = true;
		this.animTargetChara = animTargetChara;
		this.animTag = animTag;
	}
	/// <summary>
	/// クリティカル文字を出す
	/// </summary>
	/// <param name="kaishinPosition">クリティカル表示位置</param>
	public void Kaishin(Vector3 kaishinPosition)
	{
		kaishinPlay = true;
		this.kaishinPosition = kaishinPosition;
	}

	/// <summary>
	/// コンボ数とレート
	/// </summary>
	/// <param name="combo">何コンボ目か</param>
	/// <param name="rate">コンボレート</param>
	public void Combo(int combo, float rate)
	{
		// combo counts from zero: CorPlayEffect shows combo+1 and the rate as a rounded
		// percentage. For example, combo 2 with rate 1.254 displays 3 and 125, and a combo of 0
		// shows nothing.
		this.combo = combo;
		this.comboRate = rate;
	}

	/// <summary>
	/// バトル中にかばう演出
	/// </summary>
	/// <param name="position">かばう位置</param>
	public void Protect(Vector3 position)
	{
		isProtect = true;
		protectPosition = position;
	}

	/// <summary>
	/// ズームインする
	/// </summary>
	/// <param name="position"></param>
	public void Focus( Vector3 position )
	{
		isFocus = true;
		focusPosition = position;
	}

	public SubParty party;              // アイテムや技を使ったキャラがいるパーティ
	public float delay;                 // イベント終了からの遅延時間

	public bool effectPlay;             // エフェクトの再生フラグ
	public string effectName;           // エフェクト名
	public string seId;                 // SE ID
	public Vector3 effectPosition;      // エフェクトの再生位置
	public float effectSize;            // エフェクトの大きさ

	public int damagePlay;              // ダメージ数値再生対象
	public int damageValue;             // ダメージ数値
	public Vector3 damagePosition;      // ダメージ数値表示位置
	public SubChara damageTargetChara;  // ダメージを受けたキャラ
	public float damageDelay;           // ダメージ表示を遅らせる時間
	public DamageType damageType;       // 数値表示タイプ

	public string damageSeId;           // ダメージSEのID

	public bool worldPositionStays;     // それを設定したキャラのpositionを保持する

	public bool animPlay;               // キャラ演出フラグ
	public SubChara animTargetChara;    // キャラ演出を行うキャラ
	public SubModelAnimator.eTag animTag;      // キャラ演出アニメーションのタグ

	public bool kaishinPlay;            // 会心表示対象
	public Vector3 kaishinPosition;     // 会心表示位置

	public Dictionary<string, SubChara.StatusEffect> effectDict;	// ステータスエフェクトディクショナリ
	public string statusId;												// ステータスエフェクトを付けるキャラの名前
	public int effectPriority;											// ステータスエフェクトの優先度
	public int statusRank;												// ステータスエフェクトの重複数
	public Transform target;											// ステータスエフェクトを付ける対象

	public int combo;                   // コンボ数
	public float comboRate;             // コンボレート

	public bool isProtect;              // かばう判定
	public Vector3 protectPosition;     // かばう演出先

	public bool isLastAttackBegin;      // 魔神斬り開始
	public bool isLastAttackEnd;        // 魔神斬り終了

	public bool isDeadAttack;           // 撃破攻撃かどうか

	public bool isFocus;				/// ズーム判定
	public Vector3 focusPosition;		// ズーム座標

	public bool isBoss;					// ボスをターゲットにする

	public bool isOverKill;				// オーバーキル判定
}

/// <summary>
/// Static player for arrays of BattleEventArgs, plus camera helpers for focus and blur.
/// </summary>
public static class SubBattleEvent
{
	public static readonly float[] effectSizeFactor = new float[] {1.0f, 1.0f, 1.0f, 1.0f, 1.0f}; // 0:1P 1:2P 2:3P 3:4P 4:敵

	public static readonly Vector3 CriticalUIEffect_PositionOffset = new Vector3(0f, -2f, 0f);
	/// <summary>
	/// True from the start of a CorPlayEffect run until its last event has been processed.
	/// </summary>
	public static bool isPlaying = false;

	/// <summary>
	/// バトルイベントのエフェクト再生
	/// </summary>
	/// <param name="party">パーティー</param>
	/// <param name="args">バトルイベントパラメータ</param>
	public static void PlayEffect(SubParty party, BattleEventArgs[] args)
	{
		// A null party skips playback, since the coroutine needs the party as its MonoBehaviour
		// host.
		if (party == null)
		{
			return;
		}
		party.StartCoroutine(CorPlayEffect(args));
	}

	/// <summary>
	/// バトルイベントのエフェクト再生
	/// </summary>
	/// <param name="eventArgs">バトルイベントパラメータ</param>
	static System.Collections.IEnumerator CorPlayEffect(BattleEventArgs[] eventArgs)
	{
		// Nothing plays while the battle delta is 0 (paused), but isPlaying is already true during
		// that pause.
		isPlaying = true;

		// ポーズ中は止める
		while (EarthUtil.GetBattleDeltaTime() == 0f)
		{
			yield return null;
		}

		int maxCount = eventArgs.Length;
		for (int index = 0; index < maxCount; index++)
		{
			BattleEventArgs ea = eventArgs[index];
			// Over-kill entries trigger the blur and flash the target's enemy gauge, which
			// requires damageTargetChara to be set.
			if (ea.isOverKill)
			{
				ScalingBlur(ea.party);
				Earth.BattleUI.EnemyStatusUI.FlashGauge(ea.party.partyNum, ea.damageTargetChara.index, true);
			}

			// When the final attack ends without an over-kill, the target is marked finished right
			// away.
			if (ea.damageTargetChara != null && ea.isLastAttackEnd && !svBattleMng.instance.battle.IsOverKill())
			{
				ea.damageTargetChara.isOverKill = false;	// オーバーキル演出が終わる前にMSG_WAIT_BEATTACK_ECMDに行くので
				ea.damageTargetChara.isFinish = true;
			}

			// かばう
			if (ea.isProtect)
			{
				Protect(ea);
			}

			if (ea.effectPlay)
			{
				Effect(ea);
			}

			// ダメージ値の表示
			if (ea.damagePlay == 1)
			{
				// ダメージ表示を遅らせる
				if (0 < ea.damageDelay)
				{
					// The damage number is held back by damageDelay, measured in battle time,
					// after the effect has already started.
					yield return ea.party.StartCoroutine(WaitForSecond(ea.damageDelay));
				}

				Damage(ea);
			}
			// MISSの表示
			else if (ea.damagePlay == 2)
			{
				Miss(ea);
			}

			// Throws rather than skipping when the target has no hit point, which stops this
			// coroutine partway through the array.
			if (0 < ea.combo && ea.damageTargetChara != null)
			{
				SubPartyUI.ComboEffect(ea.party.partyNum, ea.combo + 1, (int)(ea.comboRate * 100 + 0.5f), ea.damagePosition);
				
				if (ea.damageTargetChara.offsetHit == null)
				{
					throw new UnityException("combo error: " + ea.damageTargetChara.ToString());
				}
				var pos = ea.damageTargetChara.offsetHit.position;
				ea.party.effectManager.PlayEffect("ef_linework", pos);
			}

			// キャラモーション
			if (ea.animPlay)
			{
				Anim(ea);
			}

			// 会心表示
			if (ea.kaishinPlay)
			{
				Critical(ea);
			}

			// delay is waited after each entry's feedback, which spaces out the array entries.
			if (0 < ea.delay)
			{
				yield return ea.party.StartCoroutine(WaitForSecond(ea.delay));
			}

			// Ends skill-rush input, notifies the other players when this client is the
			// multiplayer parent, and plays the finish UI and SE. After 0.5 s, if the target's
			// overKillHp is negative, it shows the overKillHp of the first enemy flagged isLast.
			if (ea.isLastAttackEnd && !svBattleMng.instance.battle.IsOverKill())
			{
				svBattleMng.instance.inputSkillRush = false;

				if (SingletonMonoBehaviour<SubPartyMng>.instance.IsMultiParent())
				{
					SingletonMonoBehaviour<SubPartyMng>.instance.connect.MultiSendOverKill(0);
				}
				SubPartyUI.SkillFinishEffect(ea.party.partyNum);
				SingletonMonoBehaviour<SoundMng>.instance.PlaySE("MISSION_SKILL_FINISH");
				yield return ea.party.StartCoroutine(WaitForSecond(0.5f));

				// オーバーキルのダメージ及びコンボ数の演出
				if (ea.damageTargetChara != null && ea.damageTargetChara.GetWorkObject().overKillHp < 0)
				{
					for (int i = 0; i < ea.party.m_enemies.Count; i++)
					{
						if (ea.party.m_enemies[i] != null && ea.party.m_enemies[i].GetWorkObject() != null && ea.party.m_enemies[i].GetWorkObject().isLast)
						{
							SubPartyUI.SkillRushDamageEffect(ea.party.partyNum, ea.party.m_enemies[i].GetWorkObject().overKillHp); // 差ダメージ
							break;
						}
					}
				}
			}
		}

		isPlaying = false;
	}

	static System.Collections.IEnumerator WaitForSecond(float sec)
	{
		float elapsedTime = 0f;
		// Counts battle delta time, so pauses stretch the wait, and a pause keeps it waiting even
		// after the time is reached. With sec 0.5 and 0.2 s frames, it ends after three frames,
		// when elapsed is 0.6.
		while (elapsedTime < sec || EarthUtil.GetBattleDeltaTime() == 0f)
		{
			elapsedTime += EarthUtil.GetBattleDeltaTime();
			yield return null;
		}
	}

	/// <summary>
	/// エフェクトを再生する
	/// </summary>
	/// <param name="party">1-4Pのパーティ</param>
	/// <param name="args">[in] バトルイベントパラメータ</param>
	static void Effect(BattleEventArgs ea)
	{
		if (!String.IsNullOrEmpty(ea.effectName))
		{
			ParticleController particle = ea.party.PlayEffect(ea.effectName, ea.effectPosition, ea.effectSize);
			// A status effect is attached only when statusId names an entry in effectDict and the
			// particle exists. The particle is reparented to target, stored in that entry, and
			// then the dictionary's status effects are set active.
			if (!String.IsNullOrEmpty(ea.statusId) && ea.effectDict != null && ea.effectDict.ContainsKey(ea.statusId) && particle != null)
			{
				particle.transform.SetParent(ea.target, ea.worldPositionStays);
				ea.effectDict[ea.statusId].effect = particle;
				SubChara.SetActiveStatusEffect(ea.effectDict, true);
			}
		}
		// The SE plays only when the party manager reports the display as on.
		if (!String.IsNullOrEmpty(ea.seId) && SingletonMonoBehaviour<SubPartyMng>.instance.IsDispOn())
		{
			SingletonMonoBehaviour<SoundMng>.instance.PlaySE(ea.seId);
		}
	}

	/// <summary>
	/// ダメージを反映して演出を表示
	/// </summary>
	/// <param name="party">1-4Pのパーティ</param>
	/// <param name="args">[in] バトルイベントパラメータ</param>
	static void Damage(BattleEventArgs ea)
	{
		// NONE is passed to the UI when there is no target.
		eBATTLE_INDEX targetIndex = ea.damageTargetChara != null ? ea.damageTargetChara.index : eBATTLE_INDEX.NONE;

		if (ea.damageValue != 0)
		{
			switch (ea.damageType)
			{
				case BattleEventArgs.DamageType.Normal:
					SubPartyUI.NormalDamageEffect(ea.party.partyNum, ea.damageValue, ea.damagePosition, targetIndex);
					break;
				case BattleEventArgs.DamageType.Weak:
					SubPartyUI.WeakDamageEffect(ea.party.partyNum, ea.damageValue, ea.damagePosition, targetIndex);
					break;
				case BattleEventArgs.DamageType.Guard:
					SubPartyUI.GuardDamageEffect(ea.party.partyNum, ea.damageValue, ea.damagePosition, targetIndex);
					break;
				case BattleEventArgs.DamageType.Critical:
					SubPartyUI.CriticalDamageEffect(ea.party.partyNum, ea.damageValue, ea.damagePosition, targetIndex);
					break;
			}
			if (!String.IsNullOrEmpty(ea.damageSeId))
			{
				SingletonMonoBehaviour<SoundMng>.instance.PlaySE(ea.damageSeId);
			}
		}
		// ダメージ値が0の場合はMISSだが、確率計算ないので0はノーダメ扱いでSE出さない
		else if (ea.damageTargetChara != null)
		{
			// Zero damage plays a miss SE chosen by the target's side.
			string data = ea.damageTargetChara.isEnemy ? "seMONMISS" : "seATTACKMISS";
			SingletonMonoBehaviour<SoundMng>.instance.PlaySE(data);
		}

		if (ea.damageTargetChara != null)
		{
			// Applies the HP change as well as showing it: members through dbMember by order,
			// enemies through the UI by battle index. A zero value still calls these with 0.
			if (!ea.damageTargetChara.isEnemy)
			{
				SingletonMonoBehaviour<dbMember>.instance.AddMemberHP(ea.party.partyNum, ea.damageTargetChara.order, -ea.damageValue);
			}
			else
			{
				SubPartyUI.AddEnemyHp(ea.party.partyNum, ea.damageTargetChara.index, -ea.damageValue);
			}
		}
	}

	/// <summary>
	/// MISS演出
	/// </summary>
	/// <param name="party">1-4Pのパーティ</param>
	/// <param name="args">[in] バトルイベントパラメータ</param>
	static void Miss(BattleEventArgs ea)
	{
		SubPartyUI.MissEffect(ea.party.partyNum, ea.damagePosition);
		SingletonMonoBehaviour<SoundMng>.instance.PlaySE(ea.seId);
	}

	/// <summary>
	/// キャラモーション再生
	/// </summary>
	/// <param name="party">1-4Pのパーティ</param>
	/// <param name="args">[in] バトルイベントパラメータ</param>
	static void Anim(BattleEventArgs ea)
	{
		// Passes isDeadAttack so the motion can differ for a killing blow.
		ea.animTargetChara.PlayAnim(ea.animTag, false, ea.isDeadAttack);
	}

	/// <summary>
	/// クリティカル演出
	/// </summary>
	/// <param name="party">1-4Pのパーティ</param>
	/// <param name="args">[in] バトルイベントパラメータ</param>
	static void Critical(BattleEventArgs ea)
	{
		SubPartyUI.CriticalHitEffect(ea.party.partyNum, ea.kaishinPosition);
	}

	/// <summary>
	/// かばう演出
	/// </summary>
	/// <param name="ea">[in] 1-4Pのパーティ</param>
	static void Protect(BattleEventArgs ea)
	{
		// Runs on CoroutineMng instead of the party, so CorPlayEffect does not wait for the
		// protect motion to finish.
		CoroutineMng.Start(CorProtect(ea.damageTargetChara, ea.protectPosition, 1f));
	}

	/// <summary>
	/// かばう演出
	/// </summary>
	/// <param name="target">[in] かばったキャラ</param>
	/// <param name="position">[in] かばう位置</param>
	/// <param name="time">かばう位置に留まる時間</param>
	static System.Collections.IEnumerator CorProtect(SubChara target, Vector3 position, float time)
	{
		// Saves defaultPos before moving, moves instantly to position, waits time seconds of
		// battle time, then moves instantly back.
		Vector3 defaultPos = target.defaultPos;
		target.GotoTargetPointTime(position, 0f);
		yield return CoroutineMng.Start(WaitForSecond(time));
		target.GotoTargetPointTime(defaultPos, 0f);
	}

	/// <summary>
	/// 魔神斬り演出
	/// </summary>
	/// <param name="party">1-4Pのパーティ</param>
	/// <param name="position">ズームする位置</param>
	public static void Focus(SubParty party, Vector3 position)
	{
		// カメラのズーム量を変更
		Camera cam = party.GetCamera();
		// Computes the yaw from the camera to the target with Atan2(x, z) in degrees, so a target
		// straight along +x gives 90. The camera turns only half of that yaw, and its FOV narrows
		// to 9.
		SubCamera subCamera = cam.GetComponent<SubCamera>();
		subCamera.SetCutPosFlag(false);
		// ターゲット方向のヨー角を計算
		Vector3 pos = subCamera.GetPosition();
		Vector3 targetVec = position - pos;
		float yaw = 180f / Mathf.PI * Mathf.Atan2(targetVec.x, targetVec.z);
		subCamera.SetTargetFov(9f);
		subCamera.SetTargetYaw(yaw * 0.5f);
		// スポットエフェクト有効
		SpotEffect spotEffect = cam.transform.GetChild(0).GetComponent<SpotEffect>();
		// Reuses targetVec as the spot parameter: z is fixed at 3, y at 0, and x is scaled by
		// 0.02.
		targetVec.z = 3f;
		targetVec.y = 0f;
		targetVec.x *= 0.02f;
		spotEffect.Show(0.3f, targetVec);
	}

	/// <summary>
	/// ScalingBlur演出
	/// </summary>
	public static void ScalingBlur(SubParty party)
	{
		// ブラー
		Camera cam = party.GetCamera();
		FeedbackEffect feedbackEffect = cam.GetComponent<FeedbackEffect>();
		if (feedbackEffect != null)
		{
			// Disabling and then re-enabling the component runs its OnDisable and OnEnable again,
			// restarting the blur.
			feedbackEffect.enabled = false;
			feedbackEffect.enabled = true;
		}
	}
}
