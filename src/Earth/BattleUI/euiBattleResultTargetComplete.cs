/*
 * Shows a one-time "complete" reward popup over a battle target result, and handles tap-to-select
 * of enemy targets and a cursor that follows the chosen enemy. euiBattleResultTargetComplete loads
 * two prefabs and an item icon, then plays a timed open sequence when made visible. Tapping its
 * full-screen message passes the icon sprites to the parent's reward animation.
 * BattleWindowTapTarget turns screen taps into target selections and callbacks, and asks its
 * euiBattleWindow to show or hide cursors. euiBattleTargetCursor draws such a cursor;
 * TargetCursor.Enable toggles a party window's tap handling.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Earth.Battle;
using Earth.Util;
using Earth.Util.Extentions;

public class euiBattleResultTargetComplete : euiScene
{
	public euiBattleResultTarget	m_parent;

	/// <summary>
	/// Set in SceneMain only after Load starts; WaitVisible blocks on it, so a visibility change
	/// requested earlier still waits for the assets.
	/// </summary>
	private bool m_isLoadStart = false;

	private euiIconItem m_euiIcon = null;

	private nguiObject					m_nobjComp = null;
	private nguiObject					m_nobjCompMsg = null;
	private EffectBunch.Bunch			m_effect = null;

	/// <summary>
	/// Holds the one running WaitVisible sequence; StartVisible and StopVisible keep at most one
	/// alive, and WaitVisible nulls it when it ends.
	/// </summary>
	private System.Collections.IEnumerator m_WaitVisibleCor = null;

	protected override void FinalizeScene()
	{
		// Teardown order: fade, hide the parent, cancel any pending visibility sequence so it
		// cannot touch released objects, then release and destroy.
		SingletonMonoBehaviour<nguiMng>.instance.FadeIn(this, 0.375f);

		m_parent.DispOff();
		StopVisible();
		Unload();
	}

	public void Unload()
	{
		UnloadObject(ref m_nobjComp);
		UnloadObject(ref m_nobjCompMsg);
		if(m_effect != null){ m_effect.Destroy(); m_effect = null; }
		// Each field is nulled after release, so a second Unload skips them; the game object is
		// destroyed regardless.
		if(m_euiIcon != null){ m_euiIcon.Unload(); m_euiIcon = null; }

		GameObject.Destroy(gameObject);
	}

	public void SetLoadPriority(int pri)
	{
		if(m_nobjComp != null) euiLayoutBase.ChangeLoadPriority(m_nobjComp, pri);
		if(m_nobjCompMsg != null) euiLayoutBase.ChangeLoadPriority(m_nobjCompMsg, pri);
		if(m_euiIcon != null) m_euiIcon.ChangeLoadPriority(pri);
	}

	protected override System.Collections.IEnumerator SceneMain()
	{
		isInit = false;
		// Renders 100 queue steps above the parent result screen so the popup draws over it.
		renderQueue = m_parent.renderQueue + 100;
		m_transform.localScale = new Vector3(uiUtil.screenScale, uiUtil.screenScale, uiUtil.screenScale);
		Load();
		// Initial priority 50; WaitVisible changes it to 10 once loading has begun and to 40 after
		// init.
		SetLoadPriority(50);
		m_isLoadStart = true;

		while(!m_euiIcon.isEnable || !m_nobjComp.isLoaded || !m_nobjCompMsg.isLoaded) yield return new WaitForEndOfFrame();

		// Reached only after the icon is enabled and both prefabs are loaded, since InitComplete
		// instantiates them.
		InitComplete();

		isInit = true;
	}

	private void Load()
	{
		if(m_nobjComp == null) m_nobjComp = LoadObject("Result_Perfect_UI");
		if(m_nobjCompMsg == null) m_nobjCompMsg = LoadObject("Result_Perfect_Txt_UI");

		if(m_euiIcon == null)
		{
			m_euiIcon = AddLayout<euiIconItem>(this.m_transform);
			m_euiIcon.useSkillPanel = true;
			m_euiIcon.Load();
		}
	}

	private void InitComplete()
	{
		// Both objects are instantiated hidden with their animations and end callbacks registered;
		// WaitVisible later plays "open" on them.
		m_nobjComp.Instantiate(this.m_transform);
		m_nobjComp.transform.localPosition = new Vector3(0.0f, 240.0f);
		uiUtil.SetActive(m_nobjComp, false);
		uiUtil.InitAnim(m_nobjComp.transform, new string[]{"idle_out", "open", "close"});
		uiUtil.RegisterAnimCallBack(m_nobjComp.transform, OnEndWinAnimComp);

		m_nobjCompMsg.Instantiate(this.m_transform);
		m_nobjCompMsg.transform.localPosition = new Vector3(0.0f, -100.0f);
		uiUtil.SetLabelMsg(euiLayoutBase.FindComponent<EarthUILabel>(m_nobjCompMsg.transform, "Offset/Label"), "SYS_RSLT_TRGT_0202");
		uiUtil.SetActive(m_nobjCompMsg, false);
		uiUtil.InitAnim(m_nobjCompMsg.transform, new string[]{"idle_out", "open", "close", "loop"});
		uiUtil.RegisterAnimCallBack(m_nobjCompMsg.transform, OnEndWinAnimCompMsg);

		// A screen-sized collider on the message makes any tap on the popup reach TouchComplete,
		// registered once; colliders stay disabled until the open sequence finishes.
		BoxCollider collider = m_nobjCompMsg.gameObject.AddComponent<BoxCollider>();
		collider.size = new Vector3(uiUtil.screenBaseWidth, uiUtil.screenBaseHeight);
		euiButton.AddTouchEventOnce(m_nobjCompMsg.gameObject, TouchComplete);

		m_euiIcon.transform.localPosition = new Vector3(0.0f, 0.0f);
		m_euiIcon.transform.localScale = new Vector3(1.0f, 1.0f);
		m_euiIcon.dispSetting.dispName = false;
		m_euiIcon.dispSetting.touchEnable = true;
		m_euiIcon.dispSetting.depth = 200;
		m_euiIcon.DispOff();
		m_euiIcon.SetTouchEvent(null, true);
		m_euiIcon.SetTouchEventLong(null, true);

		IconCompleteLoad();
	}

	private void IconCompleteLoad()
	{
		// With no target-complete record on the parent, the icon keeps the no-name, no-count setup
		// from InitComplete.
		if(m_euiIcon == null || m_parent.m_targetComp == null) return;

		m_euiIcon.dispSetting.dispName = true;
		m_euiIcon.dispSetting.countNum = m_parent.m_targetComp.itemNum;
		m_euiIcon.dispSetting.dispCount = true;
		m_euiIcon.UpdateIconPanel(m_parent.m_targetComp.itemID, false);
		// Stores the icon sprite on the parent's record; TouchComplete later replaces it with the
		// panel sprite.
		m_parent.m_targetComp.itemSpr = euiLayoutBase.FindComponent<EarthUISprite>(m_euiIcon.transform, "Item_Panel2/Offset/Btn_Item/Icon_Item");
	}

	protected override void SetVisible(bool visible)
	{
		// Repeating the current value does nothing, so a running sequence is not restarted.
		if(m_visible == visible) return;
		m_visible = visible;
		StartVisible();
	}

	public override bool IsActive()
	{
		return uiUtil.IsActive(m_nobjComp);
	}

	private void StartVisible()
	{
		// Cancelling first means the null check below always passes and the newest visibility
		// request replaces any pending one.
		StopVisible();

		if(m_WaitVisibleCor == null)
		{
			m_WaitVisibleCor = WaitVisible();
			CoroutineMng.Start(m_WaitVisibleCor);
		}
	}

	private void StopVisible()
	{
		if(m_WaitVisibleCor != null)
		{
			CoroutineMng.Stop(m_WaitVisibleCor);
			m_WaitVisibleCor = null;
		}
	}

	private System.Collections.IEnumerator WaitVisible()
	{
		SingletonMonoBehaviour<nguiMng>.instance.FadeOut(this, 1.0f, 0.375f);
		while(!m_isLoadStart) yield return new WaitForEndOfFrame();
		SetLoadPriority(10);

		while(!isInit) yield return new WaitForEndOfFrame();
		SetLoadPriority(40);

		// Blocks taps until the message has begun opening (visible path) or permanently on the
		// hide path.
		SetEnabledColliders(false);

		if(m_visible)
		{
			// Cumulative timing: frame opens at 0.3s, shine effect at 0.4s, icon at 0.6s, message
			// at 1.0s, then taps are enabled.
			yield return new WaitForSeconds(0.3f);
			uiUtil.PlayAnim(m_nobjComp.gameObject, "open");

			yield return new WaitForSeconds(0.1f);
			euiEffectBunch effectBunch = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiEffectBunch>();
			if(effectBunch != null)
			{
				// Only one shine instance is kept; a replay destroys the previous one first.
				if(m_effect != null)
				{
					m_effect.Destroy();
					m_effect = null;
				}
				EffectBunch.Desc effectDesc = new EffectBunch.Desc(euiEffectBunch.eKind.COMMON_SHINING, null, null);
				m_effect = effectBunch.PlayInstance(effectDesc);
			}

			yield return new WaitForSeconds(0.2f);
			m_euiIcon.Disp();

			yield return new WaitForSeconds(0.4f);
			uiUtil.PlayAnim(m_nobjCompMsg.gameObject, "open");

			SetEnabledColliders(true);
		}
		else
		{
			// Waits one frame before hiding the icon.
			yield return 0;
			m_euiIcon.DispOff();

			yield return new WaitForSeconds(0.1f);
			if(m_parent.scatterEffect != null)
			{
				float timeoutCounter = 0.0f;
				// Waits while the parent's scatter effect has more instances playing than its
				// default count, giving up after 10s of accumulated frame time; a negative default
				// skips the wait.
				while(m_parent.scatterEffect.playingCount > m_parent.scatterDefaultNum && m_parent.scatterDefaultNum > -1)
				{
					timeoutCounter += UnityEngine.Time.deltaTime;
					if(timeoutCounter > 10.0f) break;
					yield return 0;
				}
				// Setting -99 makes the wait above end at once on any later hide.
				m_parent.scatterDefaultNum = -99;
			}

			// Adds a 0.3s pause only if the scatter effect exists and the popup is still hidden
			// after the waits.
			if(m_parent.scatterEffect != null && !m_visible) yield return new WaitForSeconds(0.3f);

		 	EndScene();
		}

		m_WaitVisibleCor = null;
		yield break;
	}

	private void TouchComplete(GameObject obj)
	{
		// Ignores taps before InitComplete has run.
		if(!isInit) return;
		SetEnabledColliders(false);

		// Hands the icon panel's sprites to the parent; item and skill sprite both receive the
		// same icon sprite.
		m_parent.m_targetComp.itemSpr = m_euiIcon.m_panel.sprIcon;
		m_parent.m_targetComp.skillSpr = m_euiIcon.m_panel.sprIcon;
		m_parent.m_targetComp.skillRank = m_euiIcon.m_panel.sprRank;

		// The parent's reward animation starts before this popup hides itself.
		m_parent.RewardAnimation(m_parent.m_targetComp);
		DispOff();
	}

	private void OnEndWinAnimComp(GameObject obj, string tag)
	{
		if(tag == "open")
		{
		}
		else if(tag == "close")
		{
			// Only the frame's "close" animation ends the scene; the message's animations never
			// do.
			EndScene();
		}
	}

	private void OnEndWinAnimCompMsg(GameObject obj, string tag)
	{
		if(tag == "open")
		{
			// Once the message finishes opening it switches to its looping animation.
			uiUtil.PlayAnim(m_nobjCompMsg.gameObject, "loop");
		}
		else if(tag == "close")
		{
		}
	}
}

/// <summary>
/// Maps released taps inside the battle window's area to enemy targets by horizontal position,
/// tracking one selected target at a time.
/// </summary>
public class BattleWindowTapTarget : MonoBehaviour
{
	public bool touchEnable = true;
	public SubPartyUI.CallBackOnTouchTarget onTouchTarget;

	private euiBattleWindow windowUI;
	/// <summary>
	/// Order changes over time: sorted by screen position to lay out hit spans, then by size
	/// descending for hit testing.
	/// </summary>
	[SerializeField] private List<Target> targetList = new List<Target>();
	[SerializeField] private Target currentTarget;
	[SerializeField] private Rect windowRect;

	private CoroutineRunner runner;
	/// <summary>
	/// Index of the pending DoSetupTarget run in the runner, or -1 when none is pending.
	/// </summary>
	private int setupTargetActionIndex = -1;
	private bool isPressed;
	private List<GameObject> ignoreTapObjectList = null;
	/// <summary>
	/// 0 means any target may be tapped; a positive value limits taps to the target with that order
	/// until it is selected.
	/// </summary>
	private int checkMarkedOrder;
	private bool checkMarked;

	private void Awake()
	{
		windowUI = GetComponent<euiBattleWindow>();
		runner = new CoroutineRunner(this);
	}

	private void OnEnable()
	{
		UICamera.onPress += OnPressedEvent;
	}

	private void OnDisable()
	{
		UICamera.onPress -= OnPressedEvent;
	}

	private void OnDestroy()
	{
		runner.DoFinalize();
		runner = null;
	}

	public void Initialize(Vector3 bl, Vector2 tr)
	{
		// 画面中心に対して、上と下のどっち寄りになるかをきめるため、
		// 原点からの距離を画面中央座標に対する距離にする.
		float halfScreenHeight = uiUtil.screenWidth / 2f;
		windowRect.position = new Vector2(halfScreenHeight + bl.x, halfScreenHeight + bl.y);
		windowRect.size = new Vector2(tr.x - bl.x, tr.y - bl.y);
	}

	public void SetupTargetInfo(Dictionary<eBATTLE_INDEX, Dictionary<string, object>> infos)
	{
		targetList.Clear();
		// One Target per entry; the dictionary key is unused because each Target takes its order
		// from info["index"].
		foreach (var kv in infos)
		{
			var info = kv.Value;
			targetList.Add(new Target(info));
		}

		SetupTarget();
	}

	public void SetupTarget()
	{
		// Stops a still-pending setup so only the latest request lays out the targets.
		runner.DoRequestStop(setupTargetActionIndex);
		runner.DoExec(DoSetupTarget(), out setupTargetActionIndex);
	}

	private System.Collections.IEnumerator DoSetupTarget()
	{
		yield return new WaitForEndOfFrame();
		// Cleared first thing after the wait, so a later SetupTarget will not stop this finished
		// run.
		setupTargetActionIndex = -1;

		ClearCurrentTarget();

		if (targetList.Count == 0)
		{
			yield break;
		}

		// Left-to-right by parent local x, so slot i matches the i-th enemy on screen.
		targetList.Sort(Target.PositionSortFunc);

		/// スケール分ウィンドウの幅を広げているため、幅はX軸の長さを基に
		/// ターゲット数で等分したものとする。
		/// なお、座標中心はウィンドウ中心なので、最左値はマイナス方向に
		/// 「X軸の長さの半分」ずらしておく。
		float targetAreaSizeX = windowRect.size.x;
		float left = windowRect.center.x - (targetAreaSizeX / 2);
		float w = targetAreaSizeX / targetList.Count;

		for (int i = 0; i < targetList.Count; i++)
		{
			var scale = targetList[i].sizeScale;
			// Each target gets an equal slot, then the left edge is divided and the right edge
			// multiplied by its scale. Example: left 300, w 200, i 1, scale 1.2 gives left 500/1.2
			// ≈ 416.7 and right 700*1.2 = 840.
			targetList[i].left = (left + (w * i)) / scale;
			targetList[i].right = (left + (w * (i + 1))) * scale;
		}

		// Larger sizes come first, so the first-hit break in OnPressedEvent favours them where
		// spans overlap.
		targetList.Sort(Target.SizeGreatorSortFunc);
	}

	public void ClearCurrentTarget()
	{
		currentTarget = null;
	}

	public void ClearTargetList()
	{
		ClearCurrentTarget();
		targetList.Clear();
	}

	public void IgnoreTargetCursor(int order)
	{
		var cursor = targetList.Find(tgt => tgt.order == order);
		if (cursor == null) { return; }

		// Deselecting a currently chosen target hides its cursor and reports the deselection
		// before it is marked ignored.
		if (currentTarget == cursor)
		{
			windowUI.HideTargetCursor(cursor.subChara, Earth.Battle.Multi.MyIndex);
			currentTarget = null;
			SendTouchCallback(cursor.order, false);
		}
		// Ignored targets fail CheckHit and are skipped by GetTargetTrans until ActiveTargetCursor
		// clears the flag.
		cursor.isIgnore = true;
	}

	public void ActiveTargetCursor(int order)
	{
		var cursor = targetList.Find(tgt => tgt.order == order);
		if (cursor == null) { return; }
		cursor.isIgnore = false;
	}

	public bool CheckShowCursor(Transform trans)
	{
		if (currentTarget == null) { return false; }
		if (currentTarget.trans != trans) { return false; }
		return true;
	}

	public bool CheckShowCursor(SubChara target)
	{
		if (currentTarget == null) { return false; }
		if (currentTarget.subChara != target) { return false; }
		return true;
	}

	public bool CheckShowCursor(int order)
	{
		if (currentTarget == null) { return false; }
		if (currentTarget.order != order) { return false; }
		return true;
	}

	private void OnPressedEvent(GameObject go, bool isPress)
	{
		if(!touchEnable) return;

		var touch = UICamera.currentTouch;
		var pos = touch.pos;

		// マウスの取りまわしを検証
		if (!CheckTap(go, isPress, touch)) { return; }

		// 対象エリアのタップかチェック
		if (!CheckTapContainsWindowRect(touch)) { return; }

		// 対象エリアをタップしていれば、各敵ターゲットとの当たり判定をする
		foreach (var tgt in targetList)
		{
			// While a mark check waits on a specific order, taps on every other target are
			// skipped.
			if (checkMarkedOrder > 0 && tgt.order != checkMarkedOrder) { continue; }
			if (!tgt.CheckHit(pos)) { continue; }

			// Tapping the already selected target toggles it off; any other hit switches the
			// selection.
			var isSelect = (currentTarget != tgt);
			if (isSelect)
			{
				windowUI.ShowTargetCursor(tgt);
				currentTarget = tgt;
			}
			else
			{
				windowUI.HideTargetCursor(tgt.subChara, Earth.Battle.Multi.MyIndex);
				currentTarget = null;
			}
			SendTouchCallback(tgt.order, isSelect);

			// Only the first hit in list order is handled.
			break;
		}
	}

	private bool CheckTap(GameObject go, bool isPress, UICamera.MouseOrTouch touch)
	{
		// The stored press state is updated on every event, so the transition check below compares
		// consecutive events.
		var preIsPress = isPressed;
		isPressed = isPress;

		if (preIsPress == isPressed) { return false; }
		if (touch.dragStarted) { return false; }
		// Together these accept only a press-to-release change that was not a drag and not on a
		// registered ignored object.
		if (isPress) { return false; }
		if ((ignoreTapObjectList != null) && (ignoreTapObjectList.Contains(go))) { return false; }

		return true;
	}

	private bool CheckTapContainsWindowRect(UICamera.MouseOrTouch touch)
	{
		// Only the vertical position is tested: the touch must be above screenHeight minus the
		// window height; x is left to the per-target spans.
		float windowTop = uiUtil.screenHeight - windowRect.size.y;
		var cc = (windowTop < touch.pos.y);
		if (!cc) { return false; }
		return true;
	}

	private void SendTouchCallback(int order, bool isSelect)
	{
		if (isSelect)
		{
			// A selection completes the mark check when any target was allowed or the required one
			// was chosen; deselections never complete it.
			if ((checkMarkedOrder == 0) || (checkMarkedOrder == order))
			{
				checkMarkedOrder = 0;
				checkMarked = true;
			}
		}

		if (onTouchTarget == null)
		{
			return;
		}

		// Reports the window's party number, the target order and whether it is now selected.
		onTouchTarget(this.windowUI.partyNum, order, isSelect);
	}

	public void VisibleName(bool bVisible)
	{
		if(windowUI != null)
		{
			if(windowUI.effectUI) windowUI.effectUI.SetTargetCursorNameVisible(bVisible);
		}
	}

	public void RegisterIgnoreTapObject(GameObject ignoreObject)
	{
		if (ignoreTapObjectList == null)
		{
			ignoreTapObjectList = new List<GameObject>();
		}

		if (ignoreTapObjectList.Contains(ignoreObject))
		{ // 重複チェック
			return;
		}

		ignoreTapObjectList.Add(ignoreObject);
	}

	public bool IsMarked()
	{
		return checkMarked;
	}

	public void StartCheckMarked()
	{
		checkMarkedOrder = 0;
		checkMarked = false;
	}

	/// <summary>
	/// Starts a check that only completes when the target with this order is selected.
	/// </summary>
	public void StartCheckMarked(int order)
	{
		foreach (var tgt in targetList)
		{
			if ((tgt.order == order) && (tgt.isIgnore))
			{ // 選択不可の敵はすぐに達成扱いで進める
				checkMarkedOrder = 0;
				checkMarked = true;
				return;
			}
		}

		checkMarkedOrder = order;
		checkMarked = false;
	}

	public Transform GetTargetTrans(int order)
	{
		foreach (var tgt in targetList)
		{
			// Returns the first non-ignored target with this order, or null.
			if ((tgt.order == order) && (!tgt.isIgnore))
			{
				return tgt.trans;
			}
		}
		return null;
	}

	[Serializable]
	public sealed class Target
	{
		/// <summary>
		/// Hit-span multiplier per enemy size.
		/// </summary>
		private static readonly float[] TargetSizeOfScales = new[] { 1.0f, 1.1f, 1.2f };

		/// <summary>
		/// Size is clamped to the table: size 5 uses 1.2, size -1 uses 1.0.
		/// </summary>
		public float sizeScale { get { return TargetSizeOfScales[Mathf.Clamp(size, 0, TargetSizeOfScales.Length - 1)]; } }

		public SubChara subChara;
		public Transform trans;
		public string monsterId;
		public string monsterName;
		public int order;
		public int size;
		public float left;
		public float right;
		public bool isIgnore;

		/// <summary>
		/// The info dictionary must hold "trans", "index", "size", "subChara", "id" and "name" of
		/// matching types; a missing key or wrong type throws.
		/// </summary>
		public Target(Dictionary<string, object> info)
			: this((Transform)info["trans"], (eBATTLE_INDEX)info["index"], (int)info["size"])
		{
			subChara = (SubChara)info["subChara"];
			monsterId = (string)info["id"];
			monsterName = (string)info["name"];
		}

		public Target(Transform trans, eBATTLE_INDEX battleIndex, int size)
		{
			subChara = null;
			this.trans = trans;
			this.order = (int)battleIndex;
			this.size = size;
			this.monsterId = string.Empty;
			this.monsterName = string.Empty;

			// Default span of ±0.5 times scale, replaced by DoSetupTarget once the layout runs.
			float scale = sizeScale;
			left = -0.5f * scale;
			right = 0.5f * scale;
		}

		public bool CheckHit(Vector2 hit)
		{
			if (isIgnore) { return false; }
			// Both edges are inclusive; spans are in the same units as touch.pos.x.
			return (left <= hit.x && right >= hit.x);
		}

		public static int OrderSortFunc(Target x, Target y)
		{
			// Ascending by order via subtraction; the size comparers work the same way, with
			// SizeGreatorSortFunc reversed for descending.
			return x.order - y.order;
		}

		public static int PositionSortFunc(Target x, Target y)
		{
			// Null targets or parentless transforms compare as equal, so they keep no defined
			// place.
			if (x == null || y == null) { return 0; }

			var xT = x.trans.parent;
			var yT = y.trans.parent;

			if (xT == null || yT == null) { return 0; }
			if (xT.localPosition.x > yT.localPosition.x) { return 1; }
			if (xT.localPosition.x < yT.localPosition.x) { return -1; }
			return 0;
		}

		public static int PositionGreatorSortFunc(Target x, Target y)
		{
			if (x == null || y == null) { return 0; }

			var xT = x.trans.parent;
			var yT = y.trans.parent;

			if (xT == null || yT == null) { return 0; }
			if (xT.localPosition.x > yT.localPosition.x) { return -1; }
			if (xT.localPosition.x < yT.localPosition.x) { return 1; }
			return 0;
		}

		public static int SizeSortFunc(Target x, Target y)
		{
			return x.size - y.size;
		}

		public static int SizeGreatorSortFunc(Target x, Target y)
		{
			return y.size - x.size;
		}
	}
}

/// <summary>
/// A cursor prefab that follows an enemy transform through the position updater and plays one of
/// three open animations by enemy size.
/// </summary>
[RequireComponent(typeof(Earth.BattleUI.EnemyStatus.EnemyStatusViewPositionUpdater))]
public class euiBattleTargetCursor : euiLayout
{
	nguiObject							cursorObject;
	Transform							cursorTrans;
	const int							CursorDepth = -100;

	bool								isVisibleName_ = true;
	GameObject							nameLabelObject;

	readonly string						NAMELABEL_PATH = "Offset_Label/Label";
	readonly string[] CursorAnimes = new string[] { "open1", "open2", "open3" };

	private Earth.BattleUI.EnemyStatus.EnemyStatusViewPositionUpdater followMod_;
	/// <summary>
	/// Adds the updater if absent on first use, so the property always returns a component.
	/// </summary>
	private Earth.BattleUI.EnemyStatus.EnemyStatusViewPositionUpdater followMod
	{
		get
		{
			if(followMod_ == null)
			{
				followMod_ = gameObject.AddMissingComponent<Earth.BattleUI.EnemyStatus.EnemyStatusViewPositionUpdater>();
			}
			return followMod_;
		}
	}

	public bool isVisibleName {
		// Stores the preference used when a cursor is shown and applies it to the label right
		// away.
		set { isVisibleName_ = value; uiUtil.SetActive(nameLabelObject, value); }
	}

	public void Load(int pri)
	{
		if(cursorObject == null) cursorObject = LoadObject("Target_UI", pri);

		// Following stays off after loading until ShowCursor supplies a transform.
		followMod.checkValidFollow = false;
		followMod.enabled = false;
	}

	public override void Unload()
	{
		UnloadObject(ref cursorObject);
		base.Unload();
	}

	public void Init(int partyNum, EarthUIWidget windowWidget)
	{
		// Instantiates only once the prefab is loaded and not yet instantiated, so repeated Init
		// calls are harmless.
		if(cursorObject != null && cursorObject.gameObject == null)
		{
			GameObject gameObj = cursorObject.Instantiate(this.m_transform);
			cursorTrans = gameObj.transform;

			/// ネームのラベルはcursorObject(持ち主なのでcursorObjectとしてます)の子なので、先にネームラベルの状態をかえないと消えなくなる.
			nameLabelObject = cursorTrans.FindChild(NAMELABEL_PATH).gameObject;
			uiUtil.SetActive(nameLabelObject, isVisibleName_);

			cursorTrans.localScale = Vector3.one * euiBattleWindow.WindowScale;
			uiUtil.SetDepth(cursorTrans, CursorDepth);

			followMod.Initialize(
				partyNum,
				null,
				m_transform,
				windowWidget,
				Vector3.zero,
				default(Bounds));

			gameObj.AddMissingComponent<BattleEffectPauseListener>();
			DispOff();
		}
	}

	public void ShowCursor(Transform trans, int size, string monsterId)
	{
		// 表示状態を確実に更新し、Update関数が動くようにする
		Disp();

		// Re-targets the follow updater and enables it; HideCursor disables it again.
		followMod.followTrans = trans;
		followMod.enabled = true;

		this.ShowCursorSharedImpl(size, monsterId);
	}

	/// <summary>
	/// 共通部分の実装
	/// </summary>
	/// <param name="size">敵の大きさ</param>
	/// <param name="monsterId">モンスターID</param>
	private void ShowCursorSharedImpl(int size, string monsterId)
	{
		if (cursorTrans == null) { return; }

		// Size picks the animation: 0 → "open1", 2 or larger → "open3", negative → "open1".
		size = Mathf.Clamp(size, 0, CursorAnimes.Length - 1);
		uiUtil.PlayAnim(cursorTrans, CursorAnimes[size]);

		// Without a monster id the name label is hidden whatever isVisibleName says.
		if (string.IsNullOrEmpty(monsterId))
		{
			uiUtil.SetActive(nameLabelObject, false);
		}
		else
		{
			uiUtil.SetActive(nameLabelObject, isVisibleName_);
			uiUtil.SetLabelMsg(nameLabelObject, monsterId);
		}
	}

	public void HideCursor()
	{
		followMod.enabled = false;
		DispOff();
	}

	public override void ChangeLoadPriority(int pri)
	{
		if(cursorObject != null) cursorObject.ChangeLoadPriority(pri);
	}


	public override bool isLoaded
	{
		get
		{
			// Not loaded until Load has created the object and its asset has finished loading.
			if(cursorObject == null) return false;
			if(!cursorObject.isLoaded) return false;
			return true;
		}
	}

	public override bool isError
	{
		get
		{
			if(cursorObject.isError) return true;
			return false;
		}
	}
}

namespace Earth.BattleUI
{
	public static class TargetCursor
	{
		/// <summary>
		/// Does nothing when the party's window is not found or has no tap logic.
		/// </summary>
		public static void Enable(int partyNum, bool enable)
		{
			euiBattleWindow window;
			if (Window.Get(partyNum, out window, false))
			{
				if (window.tapTargetLogic != null)
				{
					window.tapTargetLogic.touchEnable = enable;
				}
			}
		}
	}
}
