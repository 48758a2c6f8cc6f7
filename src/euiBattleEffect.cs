/*
 * Drives the one-shot battle overlay effects (damage and recovery numbers, combos, skill triggers,
 * critical hits, clear, game-over and similar banners) and the enemy target cursors on a clipped
 * battle panel. Each public Start method launches a coroutine. That coroutine registers an
 * EffectNObject through addOneShotEffect, waits for its prefab to load and ends the scene on a
 * load error. It then instantiates the prefab under m_transform, places it using the window data
 * captured in InitializeScene, and registers OnEndEffect or OnCloseEndEffect so the entry leaves
 * m_listLoad when its animation finishes. InitializeScene has no effect until SceneMain has loaded
 * everything and set isInit. In multiplayer, a pool of three cursor UIs is lent to MultiTarget
 * entries that track which players aim at which enemy.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Earth.Battle;
using Earth.Battle.LuaEvent;
using Earth.Util;
using Earth.Util.Extentions;
using Earth.BattleUI;
using Earth.BattleUI.EffectInternal;

/// <summary>
/// Scene that owns every battle overlay effect and the target cursors; it builds on the base
/// members m_transform, m_panel, LoadObject, WaitLoadObject, UnloadObjects and EndScene.
/// </summary>
public class euiBattleEffect : euiScene {
	/** <summary>通常エフェクト</summary> */
	public const int DamageTypeNormal = 0;
	/** <summary>ウィーク属性エフェクト</summary> */
	public const int DamageTypeWeak = 1;
	/** <summary>クリティカルエフェクト</summary> */
	public const int DamageTypeCritical = 2;
	/** <summary>ガードエフェクト</summary> */
	public const int DamageTypeGuard = 3;
	/** <summary>プレイヤーのクリティカルエフェクト</summary> */
	public const int DamageTypePlayerCritical = 4;

	// オーバーレイ表示させる為のパネルデプス(エフェクト系最前面)
	private const int HighPriorityEffectDepth = 3000;
	// オーバーレイ表示させる為のパネルデプス(クリティカルエフェクト最前面)
	private const int CriticalHitDepth = 2000;
	// オーバーレイ表示させる為のパネルデプス(ダメージ数字エフェクト最前面)
	private const int HitEffectDepth = 500;
	// オーバーレイ表示させる為のパネルデプス(ダメージ数字エフェクト加算デプス値)
	private const int HitEffectAddDepth = 50;
	// オーバーレイ表示させる為のパネルデプス(ComboEffect最前面)
	private const int ComboEffectDepth = 400;

	/** <summary>プリロード優先度</summary> */
	private const int PreLoadPri = 20;

	// ダメージ数字
	private const string FILE_Damage2 = "Damage_Info2";
	// 回復数字
	private const string FILE_Recover = "Recover_Info";
	// ボス登場
	private const string FILE_Boss = "Boss_Info";
	// 爆発、スキルトリガーエフェクト
	private const string FILE_Skill = "Skill_Name_Info";
	// クリティカルヒットエフェクト
	private const string FILE_CriticalHit = "CriticalHit_Info";
	// クリアエフェクト
	private const string FILE_Clear = "Dungeon_Clear_Info";
	// クリア時のキラキラエフェクト
	private const string FILE_ClearEffect = "ef_DugeonClearShine";
	// ゲームオーバーエフェクト
	private const string FILE_GameOver = "Destruct_Info";
	// ゲゴゴゴゴゴゴ(バトル開始時に表示される)
	private const string FILE_Gogogo = "Gion_Gogogo_Info";
	// ミスエフェクト
	private const string FILE_Miss = "Miss_Info";
	// クックスタートエフェクト
	private const string FILE_CookStart = "Battle_CookStart_Info";
	// コンボ数字
	private const string FILE_Combo = "Combo_Info";
	// スキルフィニッシュエフェクト
	private const string FILE_SkillFinish = "SkillFinish_Info";
	// 集中線エフェクト
	private const string FILE_Focus = "LineWork_Info";
	// スピードクリアエフェクト
	private const string FILE_SpeedClear = "Speedclear_Info";
	// ボスターゲットスピードクリアエフェクト
	private const string FILE_BossSpeedClear = "Turn_SpeedClear_Info";
	// スキルラッシュダメージエフェクト
	private const string FILE_SkillRushDamage = "Skill_Rush_Dmg_Info";
	// 先制攻撃発動エフェクト
	private const string FILE_InitiativeAttack = "Turn_Sente_Info";
	// 背後からの攻撃エフェクト
	private const string FILE_BackAttack = "Turn_Fui_Info";

	/** <summary>ダメージ数字へのパス</summary> */
	private const string PATH_Damage = "Offset/Num Label";
	/** <summary>ボスネーム表示ラベルへのパス</summary> */
	private const string PATH_BossName = "Offset/Name_Frame/Name_Label";
	/** <summary>クリティカルヒットデバッグ表示へのパス</summary> */
	private const string PATH_CritcalHit = "Offset/CriticalHit";
	/** <summary>クリアデバック表示へのパス</summary> */
	private const string PATH_Clear = "Offset/Clear";
	/** <summary>クックスタートデバック表示へのパス</summary> */
	private const string PATH_CookStartLabel = "Offset/Baloon_Cook/Label";
	/** <summary>コンボ数デバッグ表示へのパス</summary> */
	private const string PATH_ComboCount = "Offset/Hit_Offset/Num_Label";
	/** <summary>ダメージ率デバッグ表示へのパス</summary> */
	private const string PATH_ComboDamageRate = "Offset/Damage_Offset/Num_Label";
	/** <summary>スピードクリア成功数表示へのパス</summary> */
	private const string PATH_SpeedClearNumLabel = "Offset/Tokei/Num_Label";
	/** <summary>ボスターゲットスピードクリア成功数表示へのパス</summary> */
	private const string PATH_BossSpeedClearNumLabel = "Offset/Num_Label";
	/** <summary>スキルラッシュダメージ数表示へのパス</summary> */
	private const string PATH_SkillRushDamageNumLabel = "Offset/Baloon/Label";

	/** <summary>スキルトリガーエフェクトを出すパス</summary> */
	private static readonly string[] PATH_SkillTypes = new string[]
	{
		"",
		"Offset/Skill_Offset1",
		"Offset/Skill_Offset2",
		"Offset/Skill_Offset3",
		"Offset/Skill_Offset4",
		"Offset/Skill_Offset5"
	};

	/** <summary>スキルトリガーエフェクトを出すラベルのパス</summary> */
	private static readonly string[] PATH_Label_SkillTypes = new string[]
	{
		"",
		"Offset/Skill_Offset1/Skill_Attack1/Label",
		"Offset/Skill_Offset2/Skill_Attack1/Label",
		"Offset/Skill_Offset3/Skill_Attack1/Label",
		"Offset/Skill_Offset4/Skill_Assist1/Label",
		"Offset/Skill_Offset5/Skill_Assist1/Label",
	};

	/** <summary>最大展開敵数</summary> */
	private const int EnemyCountMax = 3;

	/** <summary>エフェクト縮小可能値</summary> */
	private const float SizeMin = 140.0f;

	/** <summary>味方パーティー数</summary> */
	public int partyNum;

	/** <summary>戦闘ウィンドウのスケール</summary> */
	public UnityEngine.Vector3 windowScale { get; private set; }

	/** <summary>プレロード済みエフェクト</summary> */
	private List<nguiObject> m_listPreLoad;
	/** <summary>ロード済みエフェクト</summary> */
	private List<EffectNObject> m_listLoad;
	/** <summary>ターゲットカーソルUI</summary> */
	private euiBattleTargetCursor m_targetCursorUI;

	/** <summary>ポーズ中</summary> */
	private bool isPause;
	/** <summary>クリア終了</summary> */
	private bool doClearEffectClose;
	/** <summary>ゲームオーバー終了</summary> */
	private bool doGameOverEffectClose;
	/** <summary>ゲームオーバーエフェクトのコルーチン参照</summary> */
	private IEnumerator m_StartGameOverEffectCoroutine;
	/// <summary>
	/// Captured from the battle window transform in InitializeScene; windowPosition is where the
	/// centered banners go and the default origin for StartFocusEffect() and the skill rush number.
	/// </summary>
	private Vector3 windowPosition = UnityEngine.Vector3.zero;
	/// <summary>
	/// windowSize is panelSize scaled by windowScale.x on both axes and windowSizeHalf is half of
	/// it; both stay at one until InitializeScene runs.
	/// </summary>
	private Vector2 windowSize = UnityEngine.Vector2.one;
	private Vector2 windowSizeHalf = UnityEngine.Vector2.one;
	/// <summary>
	/// Panel offset that AdjustIntoBattleWindow(Vector2) subtracts so positions are tested relative
	/// to the window.
	/// </summary>
	private Vector3 windowOffset = UnityEngine.Vector3.zero;

	/** <summary>ゲゴゴゴゴゴゴ終了</summary> */
	private bool doGogogoEffectClose;
	/** <summary>ゲゴゴゴゴゴゴエフェクトのコルーチン参照</summary> */
	private IEnumerator m_StartGogogoEffectCoroutine;

	/// <summary>デプス加算の参照カウンターリスト</summary>
	private List<DepthRefCounter> depthAddRefCountList;
	/// <summary>参照カウンター更新用</summary>
	private CoroutineRunner depthRefUpdater = new CoroutineRunner();

	/// <summary>
	/// 該当のターゲットをターゲッティングしているリスト
	/// </summary>
	private List<MultiTarget> multiTargetList;
	
	/// <summary>未使用かどうか</summary>
	private List<Earth.KeyValuePair<euiBattleTargetCursorMulti, bool>> multiTargetUIList;
	
	/// <summary>
	/// ターゲット表示に関係するUI機能収納クラス
	/// </summary>
	private class MultiTarget : IDisposable {
		/// <summary>
		/// The single enemy this entry tracks; lookups compare against it by reference.
		/// </summary>
		private SubChara target;
		private euiBattleTargetCursorMulti ui;
		/// <summary>
		/// Player indices currently aiming at target, with no duplicates because Set and UnSet
		/// check membership first.
		/// </summary>
		private List<eBATTLE_INDEX> list;
		/// <summary>
		/// Starts true, becomes false on the first Set and true again only when UnSet empties list;
		/// the owner disposes the entry when it reads true.
		/// </summary>
		private bool isEmpty;
		/// <summary>
		/// ターゲット対象や参加者がいないなどでターゲット表示しなくなった時の破棄処理を行うためのアクション
		/// </summary>
		private Action<euiBattleTargetCursorMulti> unUseUIAction;
		/// <summary>
		/// ui is a cursor borrowed from the pool, and unUseUIAction is how Dispose hands it back.
		/// </summary>
		public MultiTarget(SubChara target, euiBattleTargetCursorMulti ui, Action<euiBattleTargetCursorMulti> unUseUIAction) {
			this.target = target;
			this.ui = ui;
			this.unUseUIAction = unUseUIAction;
			this.list = new List<eBATTLE_INDEX>();
			isEmpty = true;
		}
		/// <summary>
		/// Ignores a player already in the list; otherwise adds it and redraws the cursor with the
		/// full list. The monster name is shown only while the local player (Multi.MyIndex) is
		/// among the targeters, and an empty monsterId then falls back to ui.lastSetMonsterId, so a
		/// teammate joining with no name keeps the name the local player set.
		/// </summary>
		public void Set(eBATTLE_INDEX index, int size, string monsterId) {
			if (list.Contains(index)) {
				return;
			}
			list.Add(index);
			isEmpty = false;
			// 参加者が含まれているならmonsterIdを表示し、
			if (list.Contains(Multi.MyIndex)) {
				if (string.IsNullOrEmpty(monsterId)) {
					monsterId = ui.lastSetMonsterId;
				}
			}
			// 参加者を含んでいないならmonsterIdを表示しない
			else {
				monsterId = string.Empty;
			}
			ui.Show(this.target.offsetHit, monsterId, size, list);
		}
		/// <summary>
		/// Does nothing for a player not in the list. After removal, if the local player still aims
		/// here only that player's marker is hidden via Hide; otherwise HideWithName also hides the
		/// name.
		/// </summary>
		public void UnSet(eBATTLE_INDEX index) {
			if (!list.Contains(index)) {
				return;
			}
			list.Remove(index);
			if (list.Count == 0) {
				isEmpty = true;
			}
			// 参加者が含まれているなら表示し、
			if (list.Contains(Multi.MyIndex)) {
				ui.Hide(index);
			}
			// 参加者を含んでいないなら名前を含めて非表示にする
			else {
				ui.HideWithName(index);
			}
		}
		/// <summary>
		/// Returns the cursor to the pool through unUseUIAction, which hides it and marks its slot
		/// free, then drops all references; the entry must not be used afterwards.
		/// </summary>
		public void Dispose() {
			list = null;
			unUseUIAction(ui);
			unUseUIAction = null;
			ui = null;
		}
		/// <summary>
		/// True only when the given player is in this entry and the entry is for the same target,
		/// which lets ShowMultiTargetCursor skip a repeated request.
		/// </summary>
		public bool IsTargeting(SubChara target, eBATTLE_INDEX index) {
			if (!Contains(index)) {
				return false;
			}
			return Contains(target);
		}
		public bool Contains(eBATTLE_INDEX index) {
			return (list.Contains(index));
		}
		public bool Contains(SubChara target) {
			return (this.target == target);
		}
		public bool IsEmpty { get { return isEmpty; } }
	}

	/// <summary>
	/// Overrides the base priority with a constant 10.
	/// </summary>
	public override int loadPriority { get { return 10; } }




	/// <summary>
	/// Scene teardown releases everything through Unload.
	/// </summary>
	protected override void FinalizeScene() {
		Unload();
	}

	/// <summary>
	/// Sets isInit only after Load has queued the preloads and every target cursor UI, single or
	/// pooled, reports isLoaded; InitializeScene and setupScenePanel do nothing until then.
	/// </summary>
	protected override System.Collections.IEnumerator SceneMain() {
		isInit = false;

		Load();

		// In multiplayer m_targetCursorUI stays null, so this loop is skipped and the next one
		// waits on the pool instead.
		while (m_targetCursorUI != null && !m_targetCursorUI.isLoaded) {
			yield return 0;
		}
		while (!IsLoadedMultiTargetCursorUI()) {
			yield return 0;
		}

		isInit = true;
	}

	/// <summary>
	/// Only records the flag in m_visible; no effect object is shown or hidden here.
	/// </summary>
	protected override void SetVisible(bool visible) {
		if (m_visible != visible) {
			m_visible = visible;
		}
	}

	/**
	 * <summary>プリロード</summary>
	 */
	public void Load() {
		// The preload list is built only once, so repeated Load calls do not request these five
		// prefabs again; they stay referenced until Unload passes the list to UnloadObjects.
		if (m_listPreLoad == null) {
			m_listPreLoad = new List<nguiObject>();
			m_listPreLoad.Add(LoadObject(FILE_Damage2, PreLoadPri));
			m_listPreLoad.Add(LoadObject(FILE_Recover, PreLoadPri));
			m_listPreLoad.Add(LoadObject(FILE_Skill, PreLoadPri));
			m_listPreLoad.Add(LoadObject(FILE_CriticalHit, PreLoadPri));
			m_listPreLoad.Add(LoadObject(FILE_Miss, PreLoadPri));
		}

		// Multiplayer uses the pool of three multi cursors; otherwise one single cursor layout is
		// created once and reused.
		if (Multi.Enable) {
			LoadMultiTargetCursor();
		} else if (m_targetCursorUI == null) {
			m_targetCursorUI = AddLayout<euiBattleTargetCursor>(null);
			m_targetCursorUI.Load(PreLoadPri);
		}
	}

	/**
	 * <summary>アンロード</summary>
	 */
	public void Unload() {
		// Depth bookkeeping is torn down first, then each live one-shot effect is unloaded, then
		// the preloads and cursors; every list is set to null, so a later Load rebuilds from
		// scratch.
		FinalizeRefEffectDepthControl();

		if (m_listLoad != null) {
			foreach (EffectNObject eff in m_listLoad) {
				eff.Unload(this);
			}
			m_listLoad.Clear();
			m_listLoad = null;
		}

		UnloadObjects(ref m_listPreLoad);

		if (m_targetCursorUI != null) {
			m_targetCursorUI.Unload();
			m_targetCursorUI = null;
		}

		FinalizeMultiTargetCursor();
	}

	/**
	 * <summary>ポーズ処理</summary>
	 */
	public void Pause() {
		// The isPause guard keeps repeated Pause or Resume calls from broadcasting the same state
		// twice; receivers under m_transform get true on pause and false on resume, and objects
		// without the handler are ignored.
		if (isPause) {
			return;
		}

		isPause = true;

		m_transform.BroadcastMessage("OnBattleEffectPause", true, SendMessageOptions.DontRequireReceiver);
	}

	/**
	 * <summary>ポーズ解除処理</summary>
	 */
	public void Resume() {
		if (!isPause) {
			return;
		}

		isPause = false;

		m_transform.BroadcastMessage("OnBattleEffectPause", false, SendMessageOptions.DontRequireReceiver);
	}

	/**
	 * <summary>スピード再生処理</summary>
	 */
	public void SetSpeed(float speed) {
		// BroadcastMessage reaches only the effect objects currently under m_transform; effects
		// created later do not receive this call.
		m_transform.BroadcastMessage("OnBattleEffectSetSpeed", speed, SendMessageOptions.DontRequireReceiver);

		// 速度1.xの場合に、ダメージ数字エフェクトの速度が0.9になってしまった為、処理を迂回させる
		BattleVariables.SetFloat(BattleVariables.EffectPlaySpeed, speed);
	}

	/**
	 * <summary>ダメージエフェクト出力</summary>
	 */
	public void StartDamageEffect(int damage, UnityEngine.Vector3 pos) {
		// Shorthand for a normal-type damage number, type 0, which plays open1.
		this.StartDamageEffect2(damage, 0, pos);
	}

	public void StartDamageEffect2(int damage, int type, UnityEngine.Vector3 pos) {
		StartCoroutine(DamageEffect2Coroutine(damage, type, pos));
	}
	private IEnumerator DamageEffect2Coroutine(int damage, int type, Vector3 pos)
	{
		// Zero and positive values use the damage prefab and negatives the recovery prefab, and
		// the label always shows the magnitude: -120 shows 120 with Recover_Info and no open
		// animation is chosen, while 0 shows 0 as damage.
		bool bDamage = (0 <= damage);

		// The entry joins m_listLoad before loading finishes, so IsActiveEffect already sees it
		// while the prefab is still loading.
		EffectNObject battleNObj = addOneShotEffect(bDamage ? FILE_Damage2 : FILE_Recover);
		if (battleNObj == null)
			yield break;

		nguiObject battleObj = battleNObj.nObject;
		damage = Mathf.Abs(damage);

		// Waits only when needed; a load error ends the whole scene rather than just this effect.
		if (!battleObj.isLoaded) {
			yield return WaitLoadObject(battleObj);
		}
		if (battleObj.isError) {
			EndScene();
			yield break;
		}

		var obj = battleObj.Instantiate(m_transform);

		Transform trans = obj.transform;

		if (bDamage) {
			// Registers the five open animations before the one chosen by getDamageAnim is played.
			uiUtil.InitAnim(trans, null, new string[] {
				"open1", "open2", "open3", "open4", "open5"
			});

			string tag = getDamageAnim(type);

			// ギザ以外は必要ない為削除
			var giza_critical = default(EarthUIWidget);
			// The GizaCritical widget is collapsed to zero size for every tag except open3, the
			// critical variant.
			if (tag != "open3" && uiUtil.TryFindComponent<EarthUIWidget>(out giza_critical, trans, "Offset/GizaCritical")) {
				giza_critical.width = 0;
				giza_critical.height = 0;
			}

			uiUtil.PlayAnim(trans, tag);
		}

		// Clamps pos using the instantiated widget bounds; damage numbers scale by
		// uiUtil.screenScale rather than windowScale.
		AdjustIntoBattleWindow(ref pos, trans);
		trans.localPosition = pos;
		trans.localScale = UnityEngine.Vector3.one * uiUtil.screenScale;

		// ラベルのデプスをパネルの最前面にする
		int depth = HitEffectDepth + GetEffectNextDepth(battleObj.gameObject);
		AddRefEffectDepth(battleObj.gameObject, HitEffectAddDepth);
		uiUtil.SetDepthMin(trans, depth);

		uiUtil.SetLabelNum(trans, PATH_Damage, damage);

		// When the animation ends, OnEndEffect drops this entry and schedules the delayed depth
		// decrement for this object name.
		battleNObj.RegisterAnimCallBack(trans, OnEndEffect);
	}

	/// <summary>
	/// Unknown types fall back to open1, the same as DamageTypeNormal.
	/// </summary>
	private string getDamageAnim(int type) {
		switch(type) {
			case 0: return "open1";
			case 1: return "open2";
			case 2: return "open3";
			case 3: return "open4";
			case 4: return "open5";
			default: return "open1";
		}
	}

	/**
	 * <summary>コンボエフェクト出力</summary>
	 */
	public void StartComboEffect(int combo, int damage_rate, UnityEngine.Vector3 pos) {
		StartCoroutine(ComboEffectCoroutine(combo, damage_rate, pos));
	}

	/// <summary>
	/// Same load-and-place flow as the damage numbers, but with a fixed depth of 400, no depth
	/// stacking, and the Bottom pivot passed to the window clamping.
	/// </summary>
	private IEnumerator ComboEffectCoroutine(int combo, int damage_rate, UnityEngine.Vector3 pos) {
		EffectNObject battleNObj = addOneShotEffect(FILE_Combo);
		if (battleNObj == null)
			yield break;

		nguiObject battleObj = battleNObj.nObject;

		if (!battleObj.isLoaded) {
			yield return WaitLoadObject(battleObj);
		}
		if (battleObj.isError) {
			EndScene();
			yield break;
		}

		battleObj.Instantiate(m_transform);

		// ラベルのデプスをパネルの最前面にする
		uiUtil.SetDepthMin(battleObj.transform, ComboEffectDepth);

		uiUtil.SetLabelNum(battleObj.transform, PATH_ComboCount, combo);
		uiUtil.SetLabelNum(battleObj.transform, PATH_ComboDamageRate, damage_rate);

		AdjustIntoBattleWindow(ref pos, battleObj.transform, UIWidget.Pivot.Bottom);

		battleObj.transform.localPosition = pos;
		battleObj.transform.localScale = UnityEngine.Vector3.one * uiUtil.screenScale;

		battleNObj.RegisterAnimCallBack(battleObj.transform, OnEndEffect);
	}

	/**
	 * <summary>ボス登場バトル開始エフェクト出力</summary>
	 */
	public void StartBossAppearEffect(string monsterId) {
		StartCoroutine(BossAppearEffectCoroutine(monsterId));
	}

	/// <summary>
	/// Plays the boss-appear sound once loading has succeeded, then centers the banner on the
	/// window and passes monsterId to the name label.
	/// </summary>
	private IEnumerator BossAppearEffectCoroutine(string monsterId) {
		EffectNObject effectNObj = addOneShotEffect(FILE_Boss);
		if (effectNObj == null)
			yield break;

		nguiObject effectObj = effectNObj.nObject;

		if (!effectObj.isLoaded) {
			yield return WaitLoadObject(effectObj);
		}
		if (effectObj.isError) {
			EndScene();
			yield break;
		}

		SingletonMonoBehaviour<SoundMng>.instance.PlaySE( "MISSION_BOSS_APPEAR", -1.0f, -1.0f );

		effectObj.Instantiate(m_transform);

		effectObj.transform.localPosition = windowPosition;
		effectObj.transform.localScale = windowScale;

		uiUtil.SetLabelMsg(effectObj.transform, PATH_BossName, monsterId);

		effectNObj.RegisterAnimCallBack(effectObj.transform, OnEndEffect);
	}

	/**
	 * <summary>スキルトリガーエフェクト出力</summary>
	 */
	public void StartTriggerSkillEffect(string skillId, int skillType, UnityEngine.Vector3 pos) {
		StartCoroutine(TriggerSkillEffectCoroutine(skillId, skillType, pos));
	}

	/// <summary>
	/// skillType picks one of the five offsets, 1 to 5, under the effect; index 0 of both path
	/// tables is an empty placeholder that the loop never visits.
	/// </summary>
	private IEnumerator TriggerSkillEffectCoroutine(string skillId, int skillType, UnityEngine.Vector3 pos) {
		EffectNObject effectNObj = addOneShotEffect(FILE_Skill);
		if (effectNObj == null)
			yield break;

		nguiObject effectObj = effectNObj.nObject;

		if (!effectObj.isLoaded) {
			yield return WaitLoadObject(effectObj);
		}
		if (effectObj.isError) {
			EndScene();
			yield break;
		}

		effectObj.Instantiate(m_transform);

		Transform trans = effectObj.transform;

		AdjustIntoBattleWindow(ref pos, effectObj.transform);
		trans.localPosition = pos;
		trans.localScale = windowScale;

		// Every offset other than skillType is deactivated, and only the active one receives the
		// skillId text and the end callback, so the entry is released when that offset's animation
		// ends; types 4 and 5 use the Assist label path.
		for (int i = 1; i < PATH_SkillTypes.Length; i++) {
			Transform targetT = trans.FindChild(PATH_SkillTypes[i]);
			bool active = (i == skillType);
			uiUtil.SetActive(targetT, active);
			if (active && targetT != null) {
				uiUtil.SetLabelMsg(trans, PATH_Label_SkillTypes[i], skillId);
				effectNObj.RegisterAnimCallBack(targetT, OnEndEffect);
			}
		}
	}

	/**
	 * <summary>クリティカルエフェクト出力</summary>
	 */
	public void StartCriticalHitEffect(UnityEngine.Vector3 position) {
		StartCoroutine(CriticalHitEffectCoroutine(position));
	}

	/// <summary>
	/// Without a position the effect starts at the center of the panel's clip region before
	/// clamping.
	/// </summary>
	public void StartCriticalHitEffect() {
		StartCoroutine(CriticalHitEffectCoroutine(new UnityEngine.Vector3(m_panel.finalClipRegion.x, m_panel.finalClipRegion.y)));
	}

	private IEnumerator CriticalHitEffectCoroutine(UnityEngine.Vector3 position) {
		EffectNObject effectNObj = addOneShotEffect(FILE_CriticalHit);
		if (effectNObj == null)
			yield break;

		nguiObject effectObj = effectNObj.nObject;

		if (!effectObj.isLoaded) {
			yield return WaitLoadObject(effectObj);
		}
		if (effectObj.isError) {
			EndScene();
			yield break;
		}

		effectObj.Instantiate(m_transform);

		// The minimum depth of 2000 is above the damage numbers (500 plus stacking) and the combos
		// (400).
		AdjustIntoBattleWindow(ref position, effectObj.transform);
		effectObj.transform.localPosition = position;
		effectObj.transform.localScale = windowScale;

		// ラベルのデプスをパネルの最前面にする
		uiUtil.SetDepthMin(effectObj.transform, CriticalHitDepth);

		effectNObj.RegisterAnimCallBack(effectObj.transform, OnEndEffect);
	}

	/**
	 * <summary>スキルフィニッシュエフェクト出力</summary>
	 */
	public void StartSkillFinishEffect() {
		StartCoroutine(SkillFinishEffectCoroutine());
	}

	/// <summary>
	/// Centered on windowPosition at windowScale and released by OnEndEffect like the other
	/// banners.
	/// </summary>
	private IEnumerator SkillFinishEffectCoroutine() {
		EffectNObject effectNObj = addOneShotEffect(FILE_SkillFinish);
		if (effectNObj == null)
			yield break;

		nguiObject effectObj = effectNObj.nObject;

		if (!effectObj.isLoaded) {
			yield return WaitLoadObject(effectObj);
		}
		if (effectObj.isError) {
			EndScene();
			yield break;
		}

		effectObj.Instantiate(m_transform);

		effectObj.transform.localPosition = windowPosition;
		effectObj.transform.localScale = windowScale;

		effectNObj.RegisterAnimCallBack(effectObj.transform, OnEndEffect);
	}

	/**
	 * <summary>スピードクリアエフェクト出力(ダンジョン)</summary>
	 */
	public void StartSpeedClearEffect(int turnCount) {
		StartCoroutine(SpeedClearEffectCoroutine(turnCount));
	}

	/// <summary>
	/// Waits for load and then for every skill rush damage number to leave m_listLoad, so this
	/// banner follows that number; the error check comes only after both waits.
	/// </summary>
	private IEnumerator SpeedClearEffectCoroutine(int turnCount) {
		EffectNObject effectNObj = addOneShotEffect(FILE_SpeedClear);
		if (effectNObj == null)
			yield break;

		nguiObject effectObj = effectNObj.nObject;

		// スピードクリアのSEはスキルラッシュダメージ表示終了後に鳴らしたいので終了まで待つ
		if (!effectObj.isLoaded) {
			yield return WaitLoadObject(effectObj);
		}
		while (IsActiveSkillRushDamageEffect()) {
			yield return 0;
		}

		if (effectObj.isError) {
			EndScene();
			yield break;
		}

		effectObj.Instantiate(m_transform);

		effectObj.transform.localPosition = windowPosition;
		effectObj.transform.localScale = windowScale;

		uiUtil.SetLabelNum(effectObj.transform, PATH_SpeedClearNumLabel, turnCount);

		effectNObj.RegisterAnimCallBack(effectObj.transform, OnEndEffect);
	}

	/**
	 * <summary>スピードクリアエフェクト出力(ボスターゲット)</summary>
	 */
	public void StartSpeedClearTargetTurnEffect(int turnCount) {
		StartCoroutine(SpeedClearTargetTurnCoroutine(turnCount));
	}

	/// <summary>
	/// Same as the dungeon version, but with its own prefab, no wait on skill rush numbers, and the
	/// count written to Offset/Num_Label.
	/// </summary>
	private IEnumerator SpeedClearTargetTurnCoroutine(int turnCount) {
		EffectNObject effectNObj = addOneShotEffect(FILE_BossSpeedClear);
		if (effectNObj == null)
			yield break;

		nguiObject effectObj = effectNObj.nObject;

		if (!effectObj.isLoaded) {
			yield return WaitLoadObject(effectObj);
		}
		if (effectObj.isError) {
			EndScene();
			yield break;
		}

		effectObj.Instantiate(m_transform);

		effectObj.transform.localPosition = windowPosition;
		effectObj.transform.localScale = windowScale;

		uiUtil.SetLabelNum(effectObj.transform, PATH_BossSpeedClearNumLabel, turnCount);

		effectNObj.RegisterAnimCallBack(effectObj.transform, OnEndEffect);
	}

	/**
	 * <summary>クリアエフェクト出力</summary>
	 */
	public void StartClearEffect() {
		StartCoroutine(StartClearEffectCoroutine(Vector3.zero));
	}

	public void StartClearEffect(Vector3 screenCenterOffset) {
		StartCoroutine(StartClearEffectCoroutine(screenCenterOffset));
	}

	/// <summary>
	/// Uses two prefabs: the clear banner, tracked through addOneShotEffect, and the shine, loaded
	/// directly and attached with AddChild to the banner's entry; if either reports a load error
	/// the scene ends.
	/// </summary>
	private IEnumerator StartClearEffectCoroutine(Vector3 screenCenterOffset) {
		EffectNObject clearNObj = addOneShotEffect(FILE_Clear);
		if (clearNObj == null)
			yield break;

		nguiObject effectObj = LoadObject(FILE_ClearEffect);
		if (effectObj == null)
			yield break;

		nguiObject clearObj = clearNObj.nObject;

		if (!clearObj.isLoaded) {
			yield return WaitLoadObject(clearObj);
		}
		if (!effectObj.isLoaded) {
			yield return WaitLoadObject(effectObj);
		}
		if (clearObj.isError) {
			EndScene();
			yield break;
		}
		if (effectObj.isError) {
			EndScene();
			yield break;
		}

		// The offset is in window units and is scaled first: (10, 20, 0) with windowScale (0.5,
		// 0.5, 1) becomes (5, 10, 0), and that is added to windowPosition for both objects.
		screenCenterOffset.Scale(windowScale);

		clearObj.Instantiate(m_transform);
		clearObj.transform.localPosition = windowPosition + screenCenterOffset;
		clearObj.transform.localScale = windowScale;

		effectObj.Instantiate(m_transform);
		effectObj.transform.localPosition = windowPosition + screenCenterOffset;
		effectObj.transform.localScale = windowScale;

		clearNObj.AddChild(effectObj);

		// OnCloseEndEffect ignores every animation except close, so the banner stays after its
		// open animation until EndClearEffect lets this coroutine play close.
		clearNObj.RegisterAnimCallBack(clearObj.transform, OnCloseEndEffect);

		// 	終了演出まで待ち
		doClearEffectClose = false;
		while (!doClearEffectClose) {
			yield return 0;
		}

		doClearEffectClose = false;
		uiUtil.PlayAnim(clearObj.transform, "close");
	}

	/**
	 * <summary>クリアエフェクト終了</summary>
	 */
	public void EndClearEffect() {
		// Only sets the flag that the clear coroutine polls each frame; the close animation starts
		// on its next resume.
		doClearEffectClose = true;
	}


	/**
	 * <summary>ゲームオーバーエフェクト出力</summary>
	 */
	public void StartGameOverEffect() {
		// While a game-over coroutine is stored, further calls are ignored; the reference is
		// cleared only after EndGameOverEffect releases the wait.
		if (m_StartGameOverEffectCoroutine != null)
			return;

		m_StartGameOverEffectCoroutine = StartGameOverEffectCoroutine();
		StartCoroutine(m_StartGameOverEffectCoroutine);
	}

	private IEnumerator StartGameOverEffectCoroutine() {
		EffectNObject effectNObj = addOneShotEffect(FILE_GameOver);
		if (effectNObj == null)
			yield break;

		nguiObject effectObj = effectNObj.nObject;

		if (!effectObj.isLoaded) {
			yield return WaitLoadObject(effectObj);
		}
		if (effectObj.isError) {
			EndScene();
			yield break;
		}

		// The end callback is registered before open plays, and through OnCloseEndEffect only the
		// later close animation releases the entry.
		Transform trans = effectObj.Instantiate(m_transform).transform;

		effectNObj.RegisterAnimCallBack(trans, OnCloseEndEffect);

		uiUtil.PlayAnim(trans, "open");

		trans.localPosition = windowPosition;
		trans.localScale = windowScale;

		// 終了演出まで待ち
		doGameOverEffectClose = false;
		while (!doGameOverEffectClose)
		{
			yield return 0;
		}

		m_StartGameOverEffectCoroutine = null;
		doGameOverEffectClose = false;
		uiUtil.PlayAnim(trans, "close");
	}

	/**
	 * <summary>ゲームオーバーエフェクト終了</summary>
	 */
	public void EndGameOverEffect()
	{
		doGameOverEffectClose = true;
	}

	/**
	 * <summary>ミスエフェクト出力</summary>
	 */
	public void StartMissEffect(UnityEngine.Vector3 position) {
		StartCoroutine(MissEffectCoroutine(position));
	}

	private IEnumerator MissEffectCoroutine(UnityEngine.Vector3 position) {
		EffectNObject effectNObj = addOneShotEffect(FILE_Miss);
		if (effectNObj == null)
			yield break;

		nguiObject effectObj = effectNObj.nObject;

		if (!effectObj.isLoaded) {
			yield return WaitLoadObject(effectObj);
		}

		if (effectObj.isError) {
			EndScene();
			yield break;
		}

		effectObj.Instantiate(m_transform);

		AdjustIntoBattleWindow(ref position, effectObj.transform);
		effectObj.transform.localPosition = position;
		effectObj.transform.localScale = windowScale;

		effectNObj.RegisterAnimCallBack(effectObj.transform, OnEndEffect);
	}

	/**
	 * <summary>地下でのクックスタートエフェクト出力</summary>
	 */
	public void StartCookStartEffectOnDungeon(string cookEffectId, UnityEngine.Vector3 offset, int overrayCount = 0)
	{
		// The dungeon variant shifts the bubble by (-116, 42) window units scaled by windowScale
		// and then adds the caller's offset: windowScale (0.5, 0.5) with a zero offset sends (-58,
		// 21, 0).
		UnityEngine.Vector3 sendOffset = new UnityEngine.Vector3(-116.0f * windowScale.x, 42.0f * windowScale.y, 0);
		sendOffset += offset;
		StartCookStartEffect(cookEffectId, sendOffset, overrayCount);
	}

	/**
	 * <summary>フィールドでのクックスタートエフェクト出力</summary>
	 */
	public void StartCookStartEffectOnField(string cookEffectId)
	{
		StartCookStartEffect(cookEffectId, new UnityEngine.Vector3(0, 0, 0), 0);
	}

	/**
	 * <summary>クックスタートエフェクト出力(ローカライズ)</summary>
	 */
	public void StartCookStartEffect(string cookEffectId, UnityEngine.Vector3 offset, int overrayCount = 0) {
		// The label text is applied through a callback, so it is set only once the prefab exists
		// and its label has been found.
		StartCoroutine(DoCookStartEffectCoroutine((label) => {
			uiUtil.SetLabelMsg(label, cookEffectId);
		}, offset, overrayCount));
	}

	private IEnumerator DoCookStartEffectCoroutine(System.Action<EarthUILabel> setLabelAction, UnityEngine.Vector3 offset, int overrayCount) {
		EffectNObject effectNObj = addOneShotEffect(FILE_CookStart);
		if (effectNObj == null)
			yield break;

		nguiObject effectObj = effectNObj.nObject;

		if (!effectObj.isLoaded) {
			yield return WaitLoadObject(effectObj);
		}
		if (effectObj.isError) {
			EndScene();
			yield break;
		}

		effectObj.Instantiate(m_transform);

		// The offset is relative to the panel's clip region center, so the field variant with its
		// zero offset lands exactly on that center.
		offset += new UnityEngine.Vector3(m_panel.finalClipRegion.x, m_panel.finalClipRegion.y);
		effectObj.transform.localPosition = offset;
		effectObj.transform.localScale = windowScale;

		// Overlapping bubbles are layered by count: overrayCount 2 sets the minimum depth to 400,
		// while zero or a negative count leaves the prefab depths unchanged.
		if(overrayCount > 0){
			uiUtil.SetDepthMin(effectObj.transform, overrayCount * 200);
		}

		// A prefab without the label path still plays; only the text step is skipped.
		var objLabel = effectObj.transform.FindChild(PATH_CookStartLabel);
		if (objLabel != null)
		setLabelAction(objLabel.GetComponent<EarthUILabel>());

		effectNObj.RegisterAnimCallBack(effectObj.transform, OnEndEffect);
	}

	/**
	 * <summary>ゲゴゴゴゴゴゴエフェクト出力</summary>
	 */
	public void StartGogogoEffect() {
		// Uses the same single-instance guard and open/close handshake as the game-over effect,
		// with EndGogogoEffect as the release signal.
		if (m_StartGogogoEffectCoroutine != null)
			return;

		m_StartGogogoEffectCoroutine = StartGogogoEffectCoroutine();
		StartCoroutine(m_StartGogogoEffectCoroutine);
	}

	private IEnumerator StartGogogoEffectCoroutine() {
		EffectNObject effectNObj = addOneShotEffect(FILE_Gogogo);
		if (effectNObj == null)
			yield break;

		nguiObject effectObj = effectNObj.nObject;

		if (!effectObj.isLoaded) {
			yield return WaitLoadObject(effectObj);
		}
		if (effectObj.isError) {
			EndScene();
			yield break;
		}

		var obj = effectObj.Instantiate(m_transform);
		// Adds BattleUIEffectGogogo to the instance unless it already has one.
		NGUITools.AddMissingComponent<BattleUIEffectGogogo>(obj);

		effectObj.transform.localPosition = windowPosition;
		effectObj.transform.localScale = windowScale;

		effectNObj.RegisterAnimCallBack(effectObj.transform, OnCloseEndEffect);

		uiUtil.PlayAnim(effectObj.transform, "open");

		// 終了演出まで待ち
		doGogogoEffectClose = false;
		while (!doGogogoEffectClose) {
			yield return 0;
		}

		m_StartGogogoEffectCoroutine = null;
		doGogogoEffectClose = false;
		uiUtil.PlayAnim(effectObj.transform, "close");
	}

	/// <summary>
	/// ゲゴゴゴゴゴゴエフェクト終了
	/// </summary>
	public void EndGogogoEffect() {
		doGogogoEffectClose = true;
	}

	/// <summary>
	/// 集中線エフェクト出力
	/// </summary>
	public void StartFocusEffect() {
		// Defaults to windowPosition; the position is never clamped to the window.
		StartCoroutine(FocusEffectCoroutine(windowPosition));
	}

	public void StartFocusEffect(Vector3 position) {
		StartCoroutine(FocusEffectCoroutine(position));
	}

	private IEnumerator FocusEffectCoroutine(Vector3 position) {
		EffectNObject effectNObj = addOneShotEffect(FILE_Focus);
		if (effectNObj == null)
			yield break;

		nguiObject effectObj = effectNObj.nObject;

		if (!effectObj.isLoaded) {
			yield return WaitLoadObject(effectObj);
		}
		if (effectObj.isError) {
			EndScene();
			yield break;
		}

		effectObj.Instantiate(m_transform);

		effectObj.transform.localPosition = position;
		effectObj.transform.localScale = windowScale;

		// Passes -100, the smallest depth value this class uses for any effect.
		uiUtil.SetDepthMin(effectObj.transform, -100);

		effectNObj.RegisterAnimCallBack(effectObj.transform, OnEndEffect);
	}

	/// <summary>
	/// スキルラッシュのダメージエフェクトを出力する
	/// </summary>
	/// <param name="damage">ダメージ</param>
	/// <param name="pos">表示位置</param>
	public void StartSkillRushDamageEffect(int damage, Vector3 pos) {
		StartCoroutine(SkillRushDamageEffectCoroutine(damage, pos));
	}
	/// <summary>
	/// Shows the magnitude of damage through a message key rather than a number label, at a fixed
	/// depth of 500 and without clamping or depth stacking.
	/// </summary>
	private IEnumerator SkillRushDamageEffectCoroutine(int damage, Vector3 pos) {
		EffectNObject battleNObj = addOneShotEffect(FILE_SkillRushDamage);
		if (battleNObj == null)
			yield break;

		nguiObject battleObj = battleNObj.nObject;
		damage = Mathf.Abs(damage);

		if (!battleObj.isLoaded) {
			yield return WaitLoadObject(battleObj);
		}
		if (battleObj.isError) {
			EndScene();
			yield break;
		}

		battleObj.Instantiate(m_transform);

		battleObj.transform.localPosition = pos;
		battleObj.transform.localScale = windowScale;

		// ラベルのデプスをパネルの最前面にする
		uiUtil.SetDepthMin(battleObj.transform, HitEffectDepth);

		// The number is registered under "num" before SetLabelMsg receives the message key, so the
		// value is in place when the key is resolved.
		SingletonMonoBehaviour<msgMng>.instance.InsertMsg("num", damage);
		uiUtil.SetLabelMsg(battleObj.transform, PATH_SkillRushDamageNumLabel, "SYS_BTL_SKILLRUSH_DAMAGE");

		battleNObj.RegisterAnimCallBack(battleObj.transform, OnEndEffect);
	}

	/// <summary>
	/// Default placement is 34 window units above the window center, so a windowScale.y of 0.5
	/// raises it by 17.
	/// </summary>
	public void StartSkillRushDamageEffect(int damage) {
		Vector3 pos = windowPosition;
		pos.y += 34.0f * windowScale.y;
		StartCoroutine(SkillRushDamageEffectCoroutine(damage, pos));
	}

	/// <summary>
	/// True from a skill rush number's addOneShotEffect until OnEndEffect removes it;
	/// SpeedClearEffectCoroutine polls this.
	/// </summary>
	private bool IsActiveSkillRushDamageEffect() {
		return IsActiveEffect(FILE_SkillRushDamage);
	}

	/// <summary>
	/// 先制攻撃発動エフェクトを出力
	/// </summary>
	public void StartInitiativeAttackEffect() {
		StartCoroutine(DoStartInitiativeAttackEffect());
	}
	private IEnumerator DoStartInitiativeAttackEffect() {
		EffectNObject effectNObj = addOneShotEffect(FILE_InitiativeAttack);
		if (effectNObj == null)
			yield break;

		nguiObject effectObj = effectNObj.nObject;

		if (!effectObj.isLoaded) {
			yield return WaitLoadObject(effectObj);
		}
		if (effectObj.isError) {
			EndScene();
			yield break;
		}

		effectObj.Instantiate(m_transform);

		effectObj.transform.localPosition = windowPosition;
		effectObj.transform.localScale = windowScale;

		effectNObj.RegisterAnimCallBack(effectObj.transform, OnEndEffect);
	}

	/// <summary>
	/// 背後からの攻撃エフェクトを出力する
	/// </summary>
	public void StartBackAttackEffect() {
		StartCoroutine(DoStartBackAttackEffect());
	}
	private IEnumerator DoStartBackAttackEffect() {
		EffectNObject effectNObj = addOneShotEffect(FILE_BackAttack);
		if (effectNObj == null)
			yield break;

		nguiObject effectObj = effectNObj.nObject;

		if (!effectObj.isLoaded) {
			yield return WaitLoadObject(effectObj);
		}
		if (effectObj.isError) {
			EndScene();
			yield break;
		}

		effectObj.Instantiate(m_transform);

		effectObj.transform.localPosition = windowPosition;
		effectObj.transform.localScale = windowScale;

		effectNObj.RegisterAnimCallBack(effectObj.transform, OnEndEffect);
	}

	/// <summary>
	/// エフェクトが消える時に呼ばれる
	/// </summary>
	private void OnEndEffect(GameObject obj, string tag) {
		// Finds the entry for the finished object, schedules the delayed depth decrement, unloads
		// and removes the entry, then raises end flags by object name; only the first match is
		// handled. The list becomes null once empty, and addOneShotEffect recreates it.
		if (m_listLoad != null) {
			for (int i = 0; i < m_listLoad.Count; i++) {
				if (m_listLoad[i].Equals(obj)) {
					RemoveRefEffectDepth(obj);

					m_listLoad[i].Unload(this);
					m_listLoad.RemoveAt(i);

					SetEffectEndFlag(obj.name);

					break;
				}
			}

			if (m_listLoad.Count == 0) {
				m_listLoad = null;
			}
		}
	}

	/// <summary>
	/// Effect終了時にエフェクト終了フラグを設定する
	/// </summary>
	private void SetEffectEndFlag(string name) {
		// Ending the initiative or back-attack banner marks the first-turn effect as finished in
		// BattleStates, and every other name is ignored; the match depends on the finished
		// object's name equaling the file name.
		switch(name) {
		case FILE_InitiativeAttack:
		case FILE_BackAttack:
			BattleStates.Set(BattleStates.IsFirstTurnEffectEnded);
			break;
		}
	}

	/// <summary>
	/// Used by the clear, game-over and gogogo effects so that the end of their open animation does
	/// not release them; only close does.
	/// </summary>
	private void OnCloseEndEffect(GameObject obj, string tag) {
		if (tag != "close") {
			return;
		}

		OnEndEffect(obj, tag);
	}

	/// <summary>
	/// Returns null when LoadObject gives nothing, and every caller then stops; otherwise it wraps
	/// the object in a new EffectNObject that stays in m_listLoad until OnEndEffect or Unload
	/// removes it. Two calls for the same prefab give two separate entries.
	/// </summary>
	private EffectNObject addOneShotEffect(string objectName) {
		nguiObject effNObj = LoadObject(objectName);

		if (effNObj == null)
			return null;

		if (m_listLoad == null) {
			m_listLoad = new List<EffectNObject>();
		}

		EffectNObject newEffect = new EffectNObject(effNObj);

		m_listLoad.Add(newEffect);

		return newEffect;
	}

	/// <summary>
	/// Compares the prefab name of each live entry, skipping null entries and entries without an
	/// object.
	/// </summary>
	private bool IsActiveEffect(string objectName) {
		if (m_listLoad != null) {
			foreach (var eff in m_listLoad) {
				if (eff != null) {
					if (eff.nObject != null) {
						if (eff.nObject.prefabname == objectName) {
							return true;
						}
					}
				}
			}
		}
		return false;
	}


	/// <summary>
	/// ターゲットカーソルを表示する(通常用)
	/// </summary>
	public void ShowTargetCursor(SubChara target, eBATTLE_INDEX playerIndex, int size, string monsterId) {
		// In single mode playerIndex is ignored and the one cursor moves to target; in multiplayer
		// the request goes to the pooled cursors.
		if (Multi.Enable) {
			ShowMultiTargetCursor(target, playerIndex, size, monsterId);
		} else {
			if (m_targetCursorUI != null) {
				m_targetCursorUI.ShowCursor(target.offsetHit, size, monsterId);
			}
		}
	}
	/// <summary>
	/// 複数人用の表示
	/// </summary>
	public void ShowTargetCursor(SubChara target, eBATTLE_INDEX playerIndex) {
		// Uses size 1 and an empty monsterId, which MultiTarget.Set replaces with the cursor's
		// last name while the local player is targeting.
		ShowTargetCursor(target, playerIndex, 1, string.Empty);
	}

	/// <summary>
	/// ターゲットカーソルを非表示する
	/// </summary>
	public void HideTargetCursor() {
		if (Multi.Enable) {
			HideAllMultiTargetCursor();
		} else {
			if (m_targetCursorUI != null) {
				m_targetCursorUI.HideCursor();
			}
		}
	}
	/// <summary>
	/// Outside multiplayer this and the target overload ignore their argument and simply hide the
	/// single cursor.
	/// </summary>
	public void HideTargetCursor(eBATTLE_INDEX index) {
		if (Multi.Enable) {
			HideMultiTargetCursor(index);
		} else {
			if (m_targetCursorUI != null) {
				m_targetCursorUI.HideCursor();
			}
		}
	}
	public void HideTargetCursor(SubChara target) {
		if (Multi.Enable) {
			HideMultiTargetCursor(target);
		} else {
			if (m_targetCursorUI != null) {
				m_targetCursorUI.HideCursor();
			}
		}
	}

	/// <summary>
	/// ターゲットカーソルの名前表示をセットする
	/// </summary>
	public void SetTargetCursorNameVisible(bool bVisible) {
		// Affects only the single cursor; multiplayer cursors decide name visibility in
		// MultiTarget.Set.
		if (m_targetCursorUI == null)
			return;
		m_targetCursorUI.isVisibleName = bVisible;
	}

	/// <summary>
	/// 複数モードでのカーソルのロード
	/// </summary>
	private void LoadMultiTargetCursor() {
		// Creates the pool once: EnemyCountMax (3) cursor layouts, each paired with false, meaning
		// free.
		if (multiTargetUIList == null) {
			multiTargetUIList = new List<Earth.KeyValuePair<euiBattleTargetCursorMulti, bool>>();
			for (int i = 0; i < EnemyCountMax; i++) {
				var newUI = AddLayout<euiBattleTargetCursorMulti>(null);
				newUI.Load(PreLoadPri);
				multiTargetUIList.Add(new Earth.KeyValuePair<euiBattleTargetCursorMulti, bool>(newUI, false));
			}
		}
	}
	/// <summary>
	/// 複数モードでのカーソルの初期化
	/// </summary>
	private void InitializeMultiTargetCursor(EarthUIWidget windowWidget) {
		// Existing entries are disposed first, which returns their cursors to the pool, then each
		// pooled cursor is initialised with partyNum; the loop expects exactly EnemyCountMax
		// cursors, as LoadMultiTargetCursor creates.
		if (multiTargetList == null) {
			multiTargetList = new List<MultiTarget>();
		} else {
			for (int i = 0; i < multiTargetList.Count; i++) {
				multiTargetList[i].Dispose();
			}
			multiTargetList.Clear();
		}

		if (multiTargetUIList != null) {
			for (int i = 0; i < EnemyCountMax; i++) {
				multiTargetUIList[i].Key.Init(partyNum, windowWidget);
			}
		}
	}
	/// <summary>
	/// 複数モードでのカーソルの破棄
	/// </summary>
	private void FinalizeMultiTargetCursor() {
		// Entries are disposed before the pool is unloaded, because Dispose hides each cursor and
		// marks its slot free through the pool list.
		if (multiTargetList != null) {
			for (int i = 0; i < multiTargetList.Count; i++) {
				multiTargetList[i].Dispose();
			}
			multiTargetList.Clear();
			multiTargetList = null;
		}

		if (multiTargetUIList != null) {
			for (int i = 0; i < multiTargetUIList.Count; i++) {
				multiTargetUIList[i].Key.Unload();
			}
			multiTargetUIList.Clear();
			multiTargetUIList = null;
		}
	}
	/// <summary>
	/// 複数モードでのカーソルのすべてのロードが終了しているかどうか
	/// </summary>
	private bool IsLoadedMultiTargetCursorUI() {
		// A missing pool, as in single mode, counts as loaded so SceneMain does not wait on it.
		if (multiTargetUIList == null) {
			return true;
		}
		for (int i = 0; i < multiTargetUIList.Count; i++) {
			if (!multiTargetUIList[i].Key.isLoaded) {
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// 複数用のターゲットカーソルを表示する
	/// </summary>
	private void ShowMultiTargetCursor(SubChara target, eBATTLE_INDEX playerIndex, int size, string monsterId) {
		// Repeating an existing pairing does nothing. Otherwise the player is first removed from
		// whatever enemy it aimed at, then joins the entry already tracking target, or rents a
		// free pooled cursor for a new entry; with all three cursors in use the request is
		// dropped.
		if (multiTargetUIList == null) {
			return;
		}
		if (multiTargetList == null) {
			return;
		}

		for (int i = 0; i < multiTargetList.Count; i++) {
			if (multiTargetList[i].IsTargeting(target, playerIndex)) {
				return;
			}
		}
		// Example: player 1 switching from enemy A to B leaves A's entry, which is disposed if
		// empty, freeing its cursor before B looks for one.
		HideMultiTargetCursor(playerIndex);
		for (int i = 0; i < multiTargetList.Count; i++) {
			if (multiTargetList[i].Contains(target)) {
				multiTargetList[i].Set(playerIndex, size, monsterId);
				return;
			}
		}

		// The slot is marked in use before the entry is built; the MultiTarget hands it back
		// through UnUseMultiTargetUIAction.
		var uiIdx = multiTargetUIList.FindIndex(FindUnUsedMultiTargetCursorUIFunc);
		if (uiIdx >= 0) {
			multiTargetUIList[uiIdx].Value = true;
			var newTargetCursorCtrl = new MultiTarget(target, multiTargetUIList[uiIdx].Key, UnUseMultiTargetUIAction);
			newTargetCursorCtrl.Set(playerIndex, size, monsterId);
			multiTargetList.Add(newTargetCursorCtrl);
		}
	}

	/// <summary>
	/// 複数用のターゲットカーソルを非表示にする
	/// </summary>
	private void HideMultiTargetCursor(eBATTLE_INDEX index) {
		// ShowMultiTargetCursor removes a player from other entries first, so a player is in at
		// most one entry; the loop stops at the first match and disposes that entry if it is left
		// empty.
		if (multiTargetUIList == null) {
			return;
		}
		if (multiTargetList == null) {
			return;
		}

		for (int i = 0; i < multiTargetList.Count; i++) {
			if (multiTargetList[i].Contains(index)) {
				multiTargetList[i].UnSet(index);
				if (multiTargetList[i].IsEmpty) {
					multiTargetList[i].Dispose();
					multiTargetList.Remove(multiTargetList[i]);
				}
				return;
			}
		}
	}
	/// <summary>
	/// Drops the whole entry for target, however many players were aiming at it.
	/// </summary>
	private void HideMultiTargetCursor(SubChara target) {
		if (multiTargetUIList == null) {
			return;
		}
		if (multiTargetList == null) {
			return;
		}

		for (int i = 0; i < multiTargetList.Count; i++) {
			if (multiTargetList[i].Contains(target)) {
				multiTargetList[i].Dispose();
				multiTargetList.Remove(multiTargetList[i]);
				return;
			}
		}
	}
	private void HideAllMultiTargetCursor() {
		if (multiTargetUIList == null) {
			return;
		}
		if (multiTargetList == null) {
			return;
		}

		// Walks backwards so removing an entry does not shift the entries still to be visited.
		for (int i = multiTargetList.Count - 1; i >= 0; i--) {
			multiTargetList[i].Dispose();
			multiTargetList.Remove(multiTargetList[i]);
		}
	}

	/// <summary>
	/// ターゲット表示しなくなったUIの破棄処理
	/// </summary>
	private void UnUseMultiTargetUIAction(euiBattleTargetCursorMulti rental) {
		// Hides the returned cursor and flags its slot free, matching by reference.
		if (multiTargetUIList == null) {
			return;
		}
		for (int i = 0; i < multiTargetUIList.Count; i++) {
			if (multiTargetUIList[i].Key == rental) {
				multiTargetUIList[i].Key.Hide();
				multiTargetUIList[i].Value = false;
			}
		}
	}

	/// <summary>
	/// FindIndex predicate: the first slot whose flag is false is free.
	/// </summary>
	private bool FindUnUsedMultiTargetCursorUIFunc(Earth.KeyValuePair<euiBattleTargetCursorMulti, bool> match) {
		return !match.Value;
	}

	/**
	 * <summary>戦闘画面初期化</summary>
	 */
	public void InitializeScene(Vector2 panelOffset, Vector2 panelSize, Transform windowTransform, EarthUIWidget windowWidget) {
		// Ignored until SceneMain has set isInit. Captures the window scale, position and offset
		// used by all later placement; windowSize uses windowScale.x on both axes, so panelSize
		// (640, 360) at scale 0.5 gives (320, 180) and windowSizeHalf (160, 90).
		if (!isInit)
			return;

		setupScenePanel(panelOffset, panelSize);

		windowScale = windowTransform.localScale;
		windowPosition = windowTransform.localPosition;
		windowSize = panelSize * windowScale.x;
		windowSizeHalf = windowSize * 0.5f;
		windowOffset = (Vector3)panelOffset;

		if (Multi.Enable) {
			InitializeMultiTargetCursor(windowWidget);
		} else if (m_targetCursorUI != null) {
			// The single cursor is reparented under this scene's transform before Init.
			uiUtil.SetParent(m_targetCursorUI.trans, m_transform);
			m_targetCursorUI.Init(partyNum, windowWidget);
		}
	}

	/**
	 * <summary>パネルの情報を更新する(戦闘)</summary>
	 */
	private void setupScenePanel(Vector2 offset, Vector2 size) {
		if (!isInit)
			return;

		// Clips the panel to the rectangle given by offset and size with zero softness.
		m_panel.clipping = UIDrawCall.Clipping.SoftClip;
		m_panel.clipSoftness = Vector2.zero;
		m_panel.SetRect(offset.x, offset.y, size.x, size.y);
	}

	/// <summary>
	/// 指定した表示位置がウィンドウサイズに収まるように調整する
	/// </summary>
	private void AdjustIntoBattleWindow(ref Vector3 position, Vector2 size) {
		// 縮小可能値
		if (size.x < SizeMin)
			size.x = SizeMin;
		// A size below SizeMin (140) on either axis is treated as 140 before the edges are
		// checked.
		if (size.y < SizeMin)
			size.y = SizeMin;

		// Edges are tested in window space, and any overshoot is added back. With windowSizeHalf
		// (160, 90), a zero offset and scale 1, x 150 and width 100 (raised to 140) give a right
		// edge of 220, so diffR is -60 and x becomes 90.
		Vector3 basePos = position - windowOffset;
		float halfEffectWidth = size.x * windowScale.x * 0.5f;
		float halfEffectHeight = size.y * windowScale.y * 0.5f;

		float diffL = (-windowSizeHalf.x) - (basePos.x + (-halfEffectWidth));
		float diffR = windowSizeHalf.x - (basePos.x + halfEffectWidth);
		float diffT = windowSizeHalf.y - (basePos.y + halfEffectHeight);
		float diffD = (-windowSizeHalf.y) - (basePos.y + (-halfEffectHeight));

		if (diffL > 0)
			position.x += diffL;
		if (diffR < 0)
			position.x += diffR;
		if (diffT < 0)
			position.y += diffT;
		if (diffD > 0)
			position.y += diffD;
	}

	/// <summary>
	/// 指定した表示位置がウィンドウサイズに収まるように調整する
	/// </summary>
	private void AdjustIntoBattleWindow(ref Vector3 position, Transform trans) {
		// Measures the instantiated widgets, scales the size by uiUtil.screenScale and lets
		// WindowRect.CalcCropScreenPos move position; the pivot overload passes its pivot to the
		// same call.
		Bounds bound = NGUIMath.CalculateRelativeWidgetBounds(trans);
		WindowRect.CalcCropScreenPos(ref position, bound.size * uiUtil.screenScale);
	}

	private void AdjustIntoBattleWindow(ref Vector3 position, Transform trans, UIWidget.Pivot pivot) {
		Bounds bound = NGUIMath.CalculateRelativeWidgetBounds(trans);
		WindowRect.CalcCropScreenPos(ref position, bound.size * uiUtil.screenScale, pivot);
	}

	/// <summary>
	/// 参照カウンターを考慮したdepthを返す
	/// </summary>
	private int GetEffectNextDepth(GameObject effect) {
		// Returns the accumulated extra depth for effects with this object's name, or 0 when no
		// counter exists.
		if (depthAddRefCountList == null)
			return 0;

		// CheckTag is a shared static that the CheckTagExists predicate reads, so it is set right
		// before each FindIndex.
		DepthRefCounter.CheckTag = effect.name;
		int idx = depthAddRefCountList.FindIndex(DepthRefCounter.CheckTagExists);
		if (idx < 0)
			return 0;

		return depthAddRefCountList[idx].addDepth;
	}

	/// <summary>
	/// 参照カウンターを追加する
	/// </summary>
	private void AddRefEffectDepth(GameObject effect, int add) {
		// Creates the counter for this name on first use; each call adds one reference and adds
		// add to the stored offset.
		if (depthAddRefCountList == null) {
			depthAddRefCountList = new List<DepthRefCounter>();
		}
		DepthRefCounter.CheckTag = effect.name;
		int idx = depthAddRefCountList.FindIndex(DepthRefCounter.CheckTagExists);
		if (idx < 0) {
			depthAddRefCountList.Add(new DepthRefCounter(effect.name));
			idx = depthAddRefCountList.Count - 1;
		}

		depthAddRefCountList[idx].AddRef(add);
	}

	/// <summary>
	/// 参照カウンターを減らす
	/// </summary>
	private void RemoveRefEffectDepth(GameObject effect) {
		// The decrement runs 0.5 s later on depthRefUpdater, so a number that has just ended still
		// holds its depth slot briefly.
		depthRefUpdater.DoExec(DelayRemoveRefEffectDepth(effect.name));
	}
	/// <summary>
	/// エフェクト終了から0.5s後カウントを減らす
	/// </summary>
	private IEnumerator DelayRemoveRefEffectDepth(string tag) {
		yield return new WaitForSeconds(0.5f);
		// Unload may have cleared the list during the wait, in which case there is nothing to
		// decrement.
		if (depthAddRefCountList == null)
			yield break;

		DepthRefCounter.CheckTag = tag;
		int idx = depthAddRefCountList.FindIndex(DepthRefCounter.CheckTagExists);
		if (idx < 0)
			yield break;

		// The offset does not shrink as references go; it resets only when the last reference goes
		// and the counter is deleted, so after three stacked numbers (offset 150) have all ended,
		// the next one starts at 500 again.
		if (!depthAddRefCountList[idx].RemoveRef()) {
			depthAddRefCountList.RemoveAt(idx);
		}
		if (depthAddRefCountList.Count == 0)
			depthAddRefCountList = null;
	}

	/// <summary>
	/// 参照カウンター関連の削除処理
	/// </summary>
	void FinalizeRefEffectDepthControl() {
		// Disposes the runner that holds the pending delayed decrements and drops all counters.
		if (depthRefUpdater != null) {
			depthRefUpdater.Dispose();
			depthRefUpdater = null;
		}
		if (depthAddRefCountList != null) {
			depthAddRefCountList.Clear();
			depthAddRefCountList = null;
		}
	}

	/// <summary>
	/// 参照カウンター
	/// </summary>
	private class DepthRefCounter {
		/// <summary>
		/// One counter per effect object name: refCount is how many numbers still hold it, and
		/// addDepth is the running total of increments, starting at 0.
		/// </summary>
		public static string CheckTag = null;

		private string tag;
		private int refCount;
		public int addDepth { get; private set; }
		public DepthRefCounter(string tag) {
			this.tag = tag;
			this.refCount = 0;
			this.addDepth = 0;
		}
		public void AddRef(int add) {
			refCount++;
			addDepth += add;
		}
		/// <summary>
		/// Returns false once the count reaches zero, which tells the caller to remove this
		/// counter.
		/// </summary>
		public bool RemoveRef() {
			refCount--;
			return (refCount > 0);
		}
		public static bool CheckTagExists(DepthRefCounter target)
		{
			return target.tag == CheckTag;
		}
	}

}
