using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// ドロップアイテム表示.
/// </summary>
public class euiBattleDrop : euiLayout
{
	/// <summary>
	/// 1アイテムの縦幅
	/// </summary>
	private const float IconSize = 45f;

	/// <summary>
	/// アイテム情報.
	/// </summary>
	private List<euiBattleDropIcon> m_icons = null;

	/// <summary>
	/// アイテム移動情報.
	/// </summary>
	private List<euiBattleDropMoveIcon> m_moveIcons = null;

	/// <summary>
	/// コルーチン.
	/// </summary>
	private IEnumerator m_dropUpdate = null;

	/// <summary>
	/// 自身のウィジェット.
	/// </summary>
	private EarthUIWidget m_rootWidget = null;

	/// <summary>
	/// 表示設定のコルーチン.
	/// </summary>
	private IEnumerator m_visibleUpdate = null;

	/// <summary>
	/// アイコン座標（上）.
	/// </summary>
	private float IconTopY
	{
		get
		{
			return euiProgressBar.ProgressBarTop;
		}
	}
	/// <summary>
	/// アイコン座標（下）.
	/// </summary>
	private float IconBottomY
	{
		get
		{
			return euiProgressBar.ProgressBarBottom;
		}
	}


	/// <summary>
	/// アイテムロード.
	/// </summary>
	/// <param name="itemId"> アイテムID </param>
	public euiBattleDropIcon LoadItem(string itemId)
	{
		if (!string.IsNullOrEmpty(itemId))
		{
			// NOTE: 天命宝珠は表示しない。
			if ("ITMG1509" == itemId) { return null; }

			// NOTE: ボスなら表示しない.
			if (SingletonMonoBehaviour<svBattleMng>.IsInstance())
			{
				SubBattle battle = SingletonMonoBehaviour<svBattleMng>.instance.battle;
				// Boss battles show no drop column, and callers get null and must cope with it.
				if (battle != null && battle.IsBossEvent())
				{
					return null;
				}
			}

			if (m_icons == null)
			{
				m_icons = new List<euiBattleDropIcon>();
			}
			euiBattleDropIcon icon = GetIcon(itemId);
			if (icon == null)
			{
				// A new icon starts at count zero; only AddItem and a finished move raise the
				// count.
				icon = AddLayout<euiBattleDropIcon>();

				icon.itemNum = 0;
				icon.Load(itemId);
				
				// 登録
				m_icons.Add(icon);
			}

			// 順番決め
			if (icon.itemNum == 0)
			{
				// 優先順始め
				int pri;
				// A listed item keeps its fixed rank; any other item goes one past the highest
				// rank now held, with 6 as the floor.
				if (!GetItemPriority(itemId, out pri))
				{	// リストになければ一番後ろに.
					// With ranks 1, 5 and 6 already held, an unlisted item gets max(6, 2, 6, 7) =
					// 7, so it sorts below every earlier icon.
					for (int i = m_icons.Count - 1; 0 <= i; --i)
					{
						pri = System.Math.Max(pri, m_icons[i].itemPriority + 1);
					}
				}
				icon.itemPriority = pri;
			}

			return icon;
		}
		return null;
	}
	
	/// <summary>
	/// 解放.
	/// </summary>
	public override void Unload()
	{
		// ロード系を止める。
		StopVisibleCoroutine();
		StopDropUpdate();

		// 表示系解放.
		if (m_icons != null)
		{
			for (int i = m_icons.Count - 1; 0 <= i; --i)
			{
				if (m_icons[i] != null)
				{
					m_icons[i].Unload();
				}
			}
			m_icons.Clear();
			m_icons = null;
		}
		UnloadMoveIcon();
		if (m_rootWidget != null)
		{
			m_rootWidget.RemoveFromPanel();
			GameObject.Destroy(m_rootWidget);
			m_rootWidget = null;
		}
		base.Unload();
	}

	/// <summary>
	/// アイテム移動解放.
	/// </summary>
	private void UnloadMoveIcon()
	{
		if (m_moveIcons != null)
		{
			for (int i = m_moveIcons.Count - 1; 0 <= i; --i)
			{
				m_moveIcons[i].Unload();
				m_moveIcons[i] = null;
			}
			m_moveIcons = null;
		}
	}

	/// <summary>
	/// ロード完了したか.
	/// </summary>
	public override bool isLoaded
	{
		get
		{
			if (m_icons != null)
			{
				// アイコン.
				for (int i = m_icons.Count - 1; 0 <= i; --i)
				{
					if (!m_icons[i].isLoaded)
					{
						return false;
					}
				}
			}

			if (m_moveIcons != null)
			{
				// 移動アイコン.
				for (int i = m_moveIcons.Count - 1; 0 <= i; --i)
				{
					if (!m_moveIcons[i].IsLoaded())
					{
						return false;
					}
				}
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
			if (m_icons != null)
			{
				// アイコン.
				for (int i = m_icons.Count - 1; 0 <= i; --i)
				{
					if (m_icons[i].isError)
					{
						return true;
					}
				}
			}

			if (m_moveIcons != null)
			{
				// 移動アイコン.
				for (int i = m_moveIcons.Count - 1; 0 <= i; --i)
				{
					if (m_moveIcons[i].IsError())
					{
						return true;
					}
				}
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
		if (m_icons != null)
		{
			for (int i = m_icons.Count - 1; 0 <= i; --i)
			{
				m_icons[i].ChangeLoadPriority(pri);
			}
		}
		if (m_moveIcons != null)
		{
			for (int i = m_moveIcons.Count - 1; 0 <= i; --i)
			{
				m_moveIcons[i].ChangeLoadPriority(pri);
			}
		}
	}

	/// <summary>
	/// 初期化.
	/// </summary>
	public void Init()
	{
		if (m_rootWidget == null)
		{
			m_rootWidget = NGUITools.AddMissingComponent<EarthUIWidget>(this.gameObject);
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
	/// 更新
	/// </summary>
	public void UpdateVisible()
	{
		bool visible = m_visible;

		// ドロップ中は表示.
		if (IsDropUpdate())
		{
			visible = true;
		}

		if (m_icons != null)
		{
			// ソート.
			SortIcons();

			// 表示を更新.
			float y = 0f;
			for (int i = m_icons.Count - 1; 0 <= i; --i)
			{
				euiBattleDropIcon icon = m_icons[i];
				if (visible)
				{	// 表示を更新.
					if (icon.isLoaded)
					{
						// The list is sorted by rising rank, so index 0 sits at the bottom edge
						// and each later icon is IconSize (45) higher.
						y = (IconSize * -i) + IconBottomY;

						if (icon.isInit)
						{
							// An icon already placed slides to its new slot; a new icon snaps
							// there so it does not fly in from the origin.
							icon.MoveTo(0f, y, true);
						}
						else
						{	// 初期化
							icon.Init();
							icon.MoveTo(0f, y, false);
						}

						if (icon.IsDisp())
						{
							icon.UpdateVisible();
						}
						else
						{
							icon.Disp();
						}
					}
				}
				else
				{	// アイテムなしなら削除
					// The backward loop lets RemoveAt drop empty icons while hiding without
					// skipping an entry.
					if (icon.itemNum == 0)
					{
						icon.Unload();
						m_icons.RemoveAt(i);
					}
					else
					{
						// 最初の座標に
						if (icon.isInit)
						{
							// Icons that keep a count are parked at IconTopY while hidden, ready
							// to slide back when shown.
							icon.MoveTo(0f, IconTopY, true);
						}
					}
				}
			}
		}

		// Any pending hide is stopped first, so a show arriving during a hide wins.
		StopVisibleCoroutine();
		if (visible)
		{
            if (m_rootWidget != null)
            {
			    m_rootWidget.alpha = 1f;
            }
		}
		else
		{	// 動きが終わるまで非表示に出来ない.
			// The root widget keeps alpha 1 until every icon has stopped moving.
			StartVisibleCoroutine(visible);
		}
	}

	/// <summary>
	/// 表示更新コルーチン.
	/// </summary>
	/// <param name="visible"> 表示か. </param>
	private void StartVisibleCoroutine(bool visible)
	{
		if (m_visibleUpdate == null)
		{
			m_visibleUpdate = VisibleCoroutine(visible);
			CoroutineMng.Start(m_visibleUpdate);
		}
	}

	/// <summary>
	/// 表示更新停止.
	/// </summary>
	private void StopVisibleCoroutine()
	{
		if (m_visibleUpdate != null)
		{
			CoroutineMng.Stop(m_visibleUpdate);
			m_visibleUpdate = null;
		}
	}

	/// <summary>
	/// 表示更新コルーチン.
	/// </summary>
	/// <param name="visible"> 表示か. </param>
	private IEnumerator VisibleCoroutine(bool visible)
	{
		// Pending move icons are dropped before waiting, so only column icons are polled.
		if (!visible)
		{
			// アイテム移動解放.
			UnloadMoveIcon();

			// ドロップ移動が終わってから消す.
			bool moving = true;
			// If Unload clears m_icons during the wait, the loop ends and alpha is still set.
			while (m_icons != null)
			{
				moving = false;
				for (int i = m_icons.Count - 1; 0 <= i; --i)
				{
					if (m_icons[i].IsMoving())
					{
						moving = true;
						break;
					}
				}

				// もう動いてない
				if (!moving) { break; }
				yield return null;
			}
		}

		// 表示設定.
		if (m_rootWidget != null)
		{
			m_rootWidget.alpha = visible ? 1f : 0f;
		}
		// Clearing the handle lets the next hide start a new coroutine.
		m_visibleUpdate = null;
	}

	/// <summary>
	/// アイテムアイコン取得.
	/// </summary>
	/// <param name="itemId"> アイテムID. </param>
	/// <returns> アイコン. </returns>
	public euiBattleDropIcon GetIcon(string itemId)
	{
		if (m_icons != null)
		{
			for (int i = m_icons.Count - 1; 0 <= i; --i)
			{
				if (m_icons[i] != null && m_icons[i].itemId == itemId)
				{	// アイテム.
					return m_icons[i];
				}
			}
		}
		return null;
	}

	/// <summary>
	/// アイテム移動アイコン取得.
	/// </summary>
	/// <param name="dropId"> DropUITransferデータのインデックス. </param>
	/// <returns>見つからなかった場合は null. </returns>
	private euiBattleDropMoveIcon GetMoveIcon(int dropId)
	{
		if (m_moveIcons != null)
		{
			for (int i = 0, max = m_moveIcons.Count; i < max; ++i)
			{
				euiBattleDropMoveIcon moveIcon = m_moveIcons[i];
				if (moveIcon != null && moveIcon.dropId == dropId)
				{
					return moveIcon;
				}
			}
		}
		return null;
	}

	/// <summary>
	/// アイテム移動アイコン生成.
	/// </summary>
	/// <param name="dropId"> DropUITransferデータのインデックス. </param>
	/// <param name="itemId"> アイテムID. </param>
	/// <param name="itemNum"> アイテム数. </param>
	/// <param name="dropPos"> ドロップ位置. </param>
	public void CreateMoveIcon(int dropId, string itemId, int itemNum, Vector3 dropPos)
	{
		if (string.IsNullOrEmpty(itemId)) { return; }
		if (itemNum <= 0) { return; }

		euiBattleDropMoveIcon moveIcon = null;
		if (m_moveIcons == null)
		{	// アイテム移動アイコン生成.
			m_moveIcons = new List<euiBattleDropMoveIcon>();
		}
		else
		{	// 検索.
			// The same dropId is registered only once; later calls for it are ignored.
			moveIcon = GetMoveIcon(dropId);
		}

		// 発見
		if (moveIcon != null)
		{
			return;
		}

		// 未検出なので新規生成.
		euiBattleDropIcon dropIcon = LoadItem(itemId);
		moveIcon = new euiBattleDropMoveIcon(dropId, itemId, itemNum, dropPos, loadPriority);
		moveIcon.dropIcon = dropIcon;
		m_moveIcons.Add(moveIcon);
	}

	/// <summary>
	/// 演出開始.
	/// </summary>
	/// <param name="dropId"> DropUITransferデータのインデックス. </param>
	/// <param name="playMode"> 演出モード. </param>
	public void Play(int dropId, Earth.BattleUI.DropItem.ePlayMode playMode)
	{
		euiBattleDropMoveIcon moveIcon = GetMoveIcon(dropId);
		if (moveIcon != null)
		{
			if (moveIcon.playMode != playMode)
			{
				moveIcon.playMode = playMode;
				// A mode change restarts the steps at 0, so the crop step runs again.
				moveIcon.state = 0;
				StartDropUpdate();
			}
		}
	}

	/// <summary>
	/// ドロップアップデート開始.
	/// </summary>
	private void StartDropUpdate()
	{
		if (m_dropUpdate == null)
		{
			m_dropUpdate = DropUpdate();
			CoroutineMng.Start(m_dropUpdate);
		}
	}

	/// <summary>
	/// ドロップアップデート停止.
	/// </summary>
	private void StopDropUpdate()
	{
		if (m_dropUpdate != null)
		{
			CoroutineMng.Stop(m_dropUpdate);
			// The refresh runs only when a running update was stopped.
			m_dropUpdate = null;

			// 念のため更新.
			UpdateVisible();
		}
	}

	/// <summary>
	/// ドロップ更新.
	/// </summary>
	private IEnumerator DropUpdate()
	{
		euiBattleDropMoveIcon moveIcon = null;

		// 必ず表示.
		Disp();

		bool update = true;
		while (update && m_moveIcons != null)
		{
			int count = m_moveIcons.Count;
			// The loop ends once the list is empty or no icon has a mode other than Idle.
			if (count == 0) { break; }

			// 見つかったら終わり.
			update = false;

			for (int i = count - 1; 0 <= i; --i)
			{
				moveIcon = m_moveIcons[i];
				if (moveIcon == null)
				{	// 削除.
					m_moveIcons.RemoveAt(i);
					continue;
				}

				// 待機.
				if (moveIcon.playMode == Earth.BattleUI.DropItem.ePlayMode.Idle)
				{
					continue;
				}

				// An icon still loading counts as work, so the coroutine keeps running.
				update = true;
				if (!moveIcon.IsLoaded())
				{	// ロード中
					continue;
				}

				if (moveIcon.IsError())
				{	// ロード失敗
					moveIcon.Unload();
					moveIcon = null;
					m_moveIcons.RemoveAt(i);
					continue;
				}

				if (moveIcon.dropIcon == null)
				{	// ドロップアイコンが無い.
					moveIcon.Unload();
					moveIcon = null;
					m_moveIcons.RemoveAt(i);
					continue;
				}

				if (moveIcon.state == 0)
				{	// 見切れ座標に調整.
					moveIcon.CalcCropScreenPos();
					moveIcon.state += 1;
				}
				else if (moveIcon.playMode == Earth.BattleUI.DropItem.ePlayMode.Drop)
				{	// ドロップ演出.
					if (moveIcon.state == 1)
					{
						// At battle speed 0 the drop waits here, which avoids a divide by zero
						// below.
						if (SingletonMonoBehaviour<system>.instance.speedBattleTrue == 0f) { continue; }
						moveIcon.Drop();
						// The timer counts down in battle time; at speed 2 it is half of
						// TIME_ITEM_DROP, and it is reduced by twice the frame time.
						moveIcon.time = (GAMEDEFINE.TIME_ITEM_DROP / SingletonMonoBehaviour<system>.instance.speedBattleTrue);
						moveIcon.state += 1;
					}
					else if (0f < moveIcon.time)
					{
						moveIcon.time -= (Time.deltaTime * SingletonMonoBehaviour<system>.instance.speedBattleTrue);
					}
					else
					{
						moveIcon.playMode = Earth.BattleUI.DropItem.ePlayMode.Idle;
					}
				}
				else if (moveIcon.playMode == Earth.BattleUI.DropItem.ePlayMode.Move)
				{	// 移動演出.
					if (moveIcon.state == 1)
					{	// 移動開始.
						moveIcon.MoveStart();
						// The column is laid out again so the target icon takes its slot before
						// the move icon aims at it.
						UpdateVisible();
						moveIcon.state += 1;
					}
					else if (moveIcon.state == 2)
					{	// ドロップアイコンが到着待ち.
						// The move icon waits until the column icon stops sliding, so the target
						// it reads is final.
						if (moveIcon.dropIcon.IsMoving()) { continue; }
						moveIcon.Move();
						moveIcon.state += 1;
					}
					else if (moveIcon.state == 3)
					{	// 到着待ち.
						if (moveIcon.IsMoving()) { continue; }
						// MoveEnd adds the count to the column icon; the entry is removed only
						// after its fade ends.
						moveIcon.MoveEnd();
						moveIcon.state += 1;
					}
					else
					{	// 破棄。
						if (moveIcon.IsMoving()) { continue; }
						moveIcon.Unload();
						moveIcon = null;
						m_moveIcons.RemoveAt(i);
					}
				}
			}
			yield return null;
		}

		// Idle したら何もいない.
		m_dropUpdate = null;
		// 念のため更新.
		UpdateVisible();
	}

	/// <summary>
	/// 更新中か.
	/// </summary>
	/// <returns> 更新中なら true. </returns>
	public bool IsDropUpdate()
	{
		return m_dropUpdate != null;
	}

	/// <summary>
	/// アイテムが動いているか.
	/// </summary>
	private bool IsMoving()
	{
		if (m_icons != null)
		{
			for (int i = m_icons.Count - 1; 0 <= i; --i)
			{
				if (m_icons[i].IsMoving())
				{	// 動いてる.
					return true;
				}
			}
		}

		if (m_moveIcons != null)
		{
			for (int i = m_moveIcons.Count - 1; 0 <= i; --i)
			{
				euiBattleDropMoveIcon moveIcon = m_moveIcons[i];
				if (moveIcon != null && moveIcon.IsMoving())
				{
					return true;
				}
			}
		}

		return false;
	}
	/// <summary>
	/// アイテム数追加.
	/// </summary>
	/// <param name="itemId"> アイテムID. </param>
	/// <param name="num"> アイテム数. </param>
	/// <returns> コルーチンの待機コマンド. </returns>
	public UnityEngine.YieldInstruction AddItem(string itemId, int num)
	{
		// Callers may yield on the result to wait until the count is applied.
		return CoroutineMng.Start(UpdateAddItem(itemId, num));
	}

	/// <summary>
	/// アイテム数追加.
	/// </summary>
	/// <param name="itemId"> アイテムID. </param>
	/// <param name="num"> アイテム数. </param>
	private IEnumerator UpdateAddItem(string itemId, int num)
	{
		euiBattleDropIcon icon = LoadItem(itemId);
		// The count is added only once the icon has loaded, so a failed load that never finishes
		// waits forever.
		while (icon != null)
		{
			if (icon.isLoaded)
			{	// ロード完了
				break;
			}
			yield return null;
		}

		if (icon != null)
		{
			icon.itemNum = icon.itemNum + num;
			UpdateVisible();
			icon.UpdateVisible();
		}
	}

	/// <summary>
	/// アイコンソート.
	/// </summary>
	public void SortIcons()
	{
		if (m_icons != null)
		{
			m_icons.Sort(SortIconsImpl);
		}
	}

	/// <summary>
	/// アイコンソート処理.
	/// </summary>
	private static int SortIconsImpl(euiBattleDropIcon a, euiBattleDropIcon b)
	{
		// Equal ranks fall back to item id order, so the layout is stable between sorts.
		return (a.itemPriority == b.itemPriority) ? a.itemId.CompareTo(b.itemId) : a.itemPriority.CompareTo(b.itemPriority);
	}

	/// <summary>
	/// アイテム優先度取得.
	/// </summary>
	private static bool GetItemPriority(string itemId, out int pri)
	{
		// スペシャルボックス
		if (itemId == "ITMG1501") { pri = 1; return true; }
		// ゴールデンボックス
		if (itemId == "ITMG1503") { pri = 2; return true; }
		// プラチナボックス
		if (itemId == "ITMG1502") { pri = 3; return true; }
		// ブロンズボックス
		if (itemId == "ITMG1500") { pri = 4; return true; }
		// ゴールド
		if (itemId == "ITMG0001") { pri = 5; return true; }

		// 他
		pri = 6;
		// Returns false for unlisted ids; pri is still 6, which LoadItem uses as the starting
		// value.
		return false;
	}
}

namespace Earth
{
	namespace BattleUI
	{
		/// <summary>
		/// ドロップアイテム.
		/// </summary>
		public static class DropItem
		{
			/// <summary>
			///	ドロップUI取得
			/// </summary>
			/// <param name="partyNum"> パーティ数. </param>
			/// <param name="dropUI"> ドロップUI. </param>
			/// <param name="logError"> エラーログを吐くなら true. </param>
			/// <returns> 取得できたなら true. </returns>
			public static bool Get(int partyNum, out euiBattleDrop dropUI, bool logError = true)
			{
				euiBattleWindow window;
				if (Window.Get(partyNum, out window, logError))
				{
					dropUI = window.dropUI;
					if (dropUI != null) { return true; }
				}
				dropUI = null;
				return false;
			}

			/// <summary>
			/// ロード.
			/// </summary>
			/// <param name="partyNum"> パーティ数. </param>
			/// <param name="itemId"> アイテムID. </param>
			public static void Load(int partyNum, string itemId)
			{
				euiBattleDrop dropUI;
				if (Get(partyNum, out dropUI))
				{
					dropUI.LoadItem(itemId);
				}
			}

			/// <summary>
			/// ロード完了したか.
			/// </summary>
			/// <param name="partyNum"> パーティ数. </param>
			/// <returns> ロード完了したなら true. </returns>
			public static bool IsLoaded(int partyNum)
			{
				euiBattleDrop dropUI;
				if (Get(partyNum, out dropUI))
				{
					return dropUI.isLoaded;
				}
				// With no drop UI there is nothing to wait for, so this reports loaded.
				return true;
			}

			/// <summary>
			/// 生成.
			/// </summary>
			/// <param name="partyNum"> パーティ数. </param>
			/// <param name="dropId"> DropUITransferデータのインデックス. </param>
			/// <param name="itemId"> アイテムID. </param>
			/// <param name="itemNum"> アイテム数. </param>
			/// <param name="dropPos"> 発生場所. </param>
			public static void Create(int partyNum, int dropId, string itemId, int itemNum, Vector3 dropPos)
			{
				// UI取得.
				euiBattleWindow window;
				if (Window.Get(partyNum, out window))
				{
					euiBattleDrop dropUI = window.dropUI;
					if (dropUI == null) { return; }

					// 画面座標算出.
					dropPos = window.BattlePosToScreenPos(dropPos);

					// 発生.
					dropUI.CreateMoveIcon(dropId, itemId, itemNum, dropPos);
				}
			}

			/// <summary>
			/// 演出開始.
			/// </summary>
			/// <param name="partyNum"> パーティ数. </param>
			/// <param name="dropId"> DropUITransferデータのインデックス. </param>
			/// <param name="playMode"> 演出モード. </param>
			public static void Play(int partyNum, int dropId, ePlayMode playMode)
			{
				euiBattleDrop dropUI;
				if (Get(partyNum, out dropUI))
				{
					dropUI.Play(dropId, playMode);
				}
			}
			/// <summary>
			/// 演出開始.
			/// </summary>
			/// <param name="partyNum"> パーティ数. </param>
			/// <param name="dropId"> DropUITransferデータのインデックス. </param>
			/// <param name="dropOnly"> ドロップのみなら true. </param>
			public static void Play(int partyNum, int dropId, bool dropOnly)
			{
				Play(partyNum, dropId, dropOnly ? ePlayMode.Drop : ePlayMode.Move);
			}

			/// <summary>
			/// 演出中か
			/// </summary>
			public static bool IsPlay(int partyNum)
			{
				euiBattleWindow window;
				if (Window.Get(partyNum, out window))
				{
					euiBattleDrop dropUI = window.dropUI;
					if (dropUI != null)
					{
						return dropUI.IsDropUpdate();
					}
				}
				return false;
			}

			/// <summary>
			/// アイテム追加.
			/// </summary>
			/// <param name="partyNum"> パーティ数. </param>
			/// <param name="itemId"> アイテムID. </param>
			/// <param name="itemNum"> アイテム数. </param>
			/// <returns> コルーチンの待機コマンド. </returns>
			public static UnityEngine.YieldInstruction Add(int partyNum, string itemId, int itemNum)
			{
				if (!string.IsNullOrEmpty(itemId))
				{
					if (0 < itemNum)
					{
						euiBattleWindow window;
						if (Window.Get(partyNum, out window))
						{
							euiBattleDrop dropUI = window.dropUI;
							if (dropUI != null)
							{
								return dropUI.AddItem(itemId, itemNum);
							}
						}
					}
				}
				return null;
			}

			/// <summary>
			/// 演出モード.
			/// </summary>
			public enum ePlayMode : int
			{
				Idle = 0,	//!< 待機.
				Drop,		//!< ドロップ演出.
				Move,		//!< 移動演出.
			}
		}
	}
}
