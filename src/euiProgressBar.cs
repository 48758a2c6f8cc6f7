/*
 * Draws a battle progress bar for one party. Load fetches the bar window, the player marker object
 * and the background sprite named by SetBG. Init tiles that background, measures a horizontal
 * track from the bar window's edges, places icons added by SetIcon and starts a per-frame
 * coroutine. The coroutine moves the marker to the party's GetTimeScale value, lets icons attach
 * loaded sprites and runs the slide requested by SlideIn or SlideOut. Call SetBG before Load and
 * Load before Init.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;


/// <summary>
/// バトル進行度のバー
/// </summary>
//----------------------------------------------------------
public class euiProgressBar : euiLayout
{
	/// <summary>
	/// Draw order of the pieces: background tiles at 60, bar window at 100, progress icons at 200
	/// and the player marker at 300, above the icons.
	/// </summary>
	public static readonly int	DepthBG				= 60;
	public static readonly int	DepthScene			= 100;
	public static readonly int DepthDummy			= 200;
	public static readonly int DepthPlayer			= 300;
	public static readonly int DepthReal			= 400;

	public static readonly int BarIconSize			= 48;
	/// <summary>
	/// Local y of the bar when slid out (35) and slid in (-45); UpdateSlide moves between them and
	/// hides the bar when it reaches the top.
	/// </summary>
	public static readonly float ProgressBarTop		= 35f;
	public static readonly float ProgressBarBottom	= -45f;

	public static readonly float SlideTimeMax		= 2f;

	private const int WindowWidth	= 512;
	private const int WindowHeight	= 320;

	private const int PlayerIconW	= 32;
	private const int PlayerIconH	= 128;
	private const float PlayerIconY	= 32f;

	private const float ProgressBarX	= 45f;

	public int partyNum = 0;

	private List<euiProgressBarIcon> m_icons = null;
	private nguiObject m_barWin;
	private nguiObject m_player;
	private string m_barBG = null;
	private float m_barMoveTime = 0f;
	/// <summary>
	/// Horizontal track in the bar's local space, measured in Init; progress 0 maps to Min and 1 to
	/// Max.
	/// </summary>
	private float m_iconXMin;
	private float m_iconXMax;
	private float m_playerXMin;
	private float m_playerXMax;
	/// <summary>
	/// Current and target bar positions; a slide is running whenever their y values differ.
	/// </summary>
	private Vector3 m_barPos = Vector3.zero;
	private Vector3 m_barPosNext = Vector3.zero;
	private EarthUISprite m_barSprite;

	/// <summary>
	/// Handle of the running update coroutine, null when stopped, so StartUpdate never starts a
	/// second one.
	/// </summary>
	private IEnumerator m_updateCor = null;

	/// <summary>
	/// 解放.
	/// </summary>
	public override void Unload()
	{
		// The coroutine is stopped first so it cannot touch icons or objects after they are
		// released.
		this.StopUpdate();
		this.UnloadIcons();

		DestroyObject(ref m_barWin);
		DestroyObject(ref m_player);
		UnloadSprite(m_barBG);

		base.Unload();
	}

	/// <summary>
	/// ロード.
	/// </summary>
	public void Load()
	{
		m_barWin = LoadObject("Dungeon_SubWin");
		m_player = LoadObject("Dungeon_SubPlayer");
		// Loads whatever name SetBG stored, so SetBG must run first for the background to be
		// fetched.
		LoadSprite(m_barBG);
	}

	/// <summary>
	/// ロードチェック.
	/// </summary>
	public override bool isLoaded
	{
		get {
			// A null object counts as loaded; readiness also needs the background sprite and every
			// icon.
			if (m_barWin != null && !m_barWin.isLoaded) return false;
			if (m_player != null && !m_player.isLoaded) return false;
			if (!IsLoadedSprite(m_barBG)) return false;
			
			if (!IsLoadedIcons()) return false;

			return true;
		}
	}

	public override bool isError
	{
		get{
			if (m_barWin != null && m_barWin.isError) return true;
			if (m_player != null && m_player.isError) return true;
			if (IsErrorSprite(m_barBG)) return true;

			if (IsErrorIcons()) return true;

			return false;
		}
	}

	public override void ChangeLoadPriority(int pri)
	{
		uiUtil.ChangeLoadPriority(m_barWin, pri);
		uiUtil.ChangeLoadPriority(m_player, pri);
		uiUtil.ChangeSpriteLoadPriority(m_barBG, pri);

		ChangeLoadPriorityIcons(pri);
	}

	//----------------------------------------------------------------

	protected override void SetVisible(bool visible)
	{
		if(m_visible != visible)
		{
			// 完全に切り替える
			this.ForceToSetVisible(visible);
		}
	}

	/// <summary>
	/// 可視状態を強制的に切り替える
	/// </summary>
	/// <param name="visible"></param>
	private void ForceToSetVisible(bool visible)
	{
		// 状態を切り替えて
		m_visible = visible;

		// 全体の有効状態を 見えている状態 && アクティブ状態 で切り替える
		bool isActive = isEnable && m_visible && true;
		// The root is active only when the layout is both enabled and visible; each icon then
		// reapplies its own state.
		uiUtil.SetVisible(m_transform, isActive);

		// アイコンの可視状態を戻す
		this.UpdateIcons();
	}

	/// <summary>
	/// 初期化処理
	/// </summary>
	public void Init()
	{
		// 2頂点の位置を求める
		m_barPos = new Vector3(ProgressBarX, ProgressBarTop);
		// Starts at the top with the bottom as target, so once the coroutine runs the bar slides
		// in.
		m_barPosNext = m_barPos;
		m_barPosNext.y = ProgressBarBottom;
		m_barMoveTime = 0f;

		// 現在位置を切り替える
		m_transform.localPosition = m_barPos;

		// プログレスバーのウィンドウ類の初期化
		if (m_barWin.gameObject == null)
		{
			// Needs Load to have run, since m_barWin is used directly; it is instantiated under
			// this layout only the first time.
			m_barWin.Instantiate(m_transform);
			uiUtil.SetDepth(m_barWin.gameObject, DepthScene);
		}
		uiUtil.SetActive(m_barWin.gameObject, true);

		// ひとまず非表示にしておく
		uiUtil.SetVisible(m_barWin.gameObject, false);

		// バールートの幅を決めておいて
		m_barSprite = m_barWin.gameObject.GetComponent<EarthUISprite>();

		// プログレスバーの背景のスプライト初期化
		if (!string.IsNullOrEmpty(m_barBG))
		{
			// まずスプライト自体の幅長さを知りたい
			Sprite sprite = SingletonMonoBehaviour<nguiSpriteMng>.instance.Get(m_barBG);
			if (sprite != null)
			{
				if(m_barSprite != null)
				{
					// 待機しているバーの「可視状態OFF」で作ったとしても、最初から「可視状態OFF」になるわけではない。なので、そのとき使う分の状態も「可視状態OFF」にしておく必要があります。
					// 左端のバーとして紐つける
					EarthUISprite backBarItem = EarthUISprite.Create(m_barWin.gameObject, sprite);
					backBarItem.depth = DepthBG;

					// 紐付け完了した先の Transform
					Transform backBarItemTrans = backBarItem.transform;

					// 小要素を親要素の幅に雑にフィットさせる
					uiUtil.FitToWidget(backBarItemTrans, uiUtil.Point.Left, m_barWin.transform, uiUtil.Point.Left);

					// オフセットを参考にして、次はずらしていく
					Vector3 pos = backBarItemTrans.localPosition;

					// 非表示にしておく
					uiUtil.SetVisible(backBarItemTrans, false);

					// Whole tiles are counted by integer division, e.g. a 500-wide bar and 64-wide
					// tile give 7 tiles covering 448, the first being the one already made.
					int backBarNum = m_barSprite.width / backBarItem.width;		// 背景を(固定バー幅)x(切り捨て整数の個数) 分取得する(ここからは、はみ出してる)
					for(int ii = 1; ii < backBarNum; ++ii)						// 最初に一つ作ってるのでその分減らす
					{
						pos.x += backBarItem.width;

						// 次の背景
						backBarItem = EarthUISprite.Create(m_barWin.gameObject, sprite);
						backBarItem.depth = DepthBG;

						backBarItemTrans = backBarItem.transform;
						backBarItemTrans.localPosition = pos;

						uiUtil.SetVisible(backBarItemTrans, false);
					}

					// はみ出し部分を作るかどうか
					int backBarOverSize = m_barSprite.width % backBarItem.width;
					// The remainder (500 % 64 = 52 in that example) gets one more tile after the
					// last, with a cutBorder of 64 - 52 = 12.
					if(0 < backBarOverSize)
					{
						// 横ずらし
						pos.x += backBarItem.width;

						// 次の背景								
						backBarItem = EarthUISprite.Create(m_barWin.gameObject, sprite);
						backBarItem.depth = DepthBG;

						// 最後は枠のポジションにアジャストしてね
						backBarItem.cutBorder = new Vector4(0, 0, backBarItem.width - backBarOverSize, 0);

						backBarItemTrans = backBarItem.transform;
						backBarItemTrans.localPosition = pos;

						uiUtil.SetVisible(backBarItemTrans, false);
					}
				}
			}
		}

		// 進行度アイコン(ダンジョンでいう所の、人型アイコン)
		if (m_player != null)
		{
			if (m_player.gameObject == null)
			{
				m_player.Instantiate(m_barWin.transform);
				uiUtil.SetDepth(m_player.gameObject, DepthPlayer);
			}
			m_player.gameObject.SetActive(true);

			// ひとまず非表示にしておく
			uiUtil.SetVisible(m_player.transform, false);

			if (m_player.transform != null)
			{
				UIWidget widget = m_player.transform.GetComponent<UIWidget>();
				if (widget != null)
				{
					// この中でバー移動用の値を取っておくために、一旦プレイヤーアイコンではないサイズにする(アイコンの片穴)
					widget.width = BarIconSize;
					widget.height = BarIconSize;

					// バーの範囲を取得
					uiUtil.FitToWidget(m_player.transform, uiUtil.Point.BottomLeft, m_barWin.transform, uiUtil.Point.BottomLeft);		// 左から(この段階でアイコン片穴サイズ用のを)
					// The track ends are taken with the widget temporarily 48 × 48, flush first
					// with the bar's bottom-left and then its bottom-right corner.
					m_iconXMin = m_player.transform.localPosition.x;
					uiUtil.FitToWidget(m_player.transform, uiUtil.Point.BottomRight, m_barWin.transform, uiUtil.Point.BottomRight);		// 右まで

					m_iconXMax = m_player.transform.localPosition.x;

					// プレイヤーアイコン専用のサイズにして
					widget.width = PlayerIconW;
					widget.height = PlayerIconH;
					// Copying the icon range means the marker and icons get the same x for the
					// same progress.
					m_playerXMin = m_iconXMin;
					m_playerXMax = m_iconXMax;

					// プレイヤー用は x を 0 に強制修正して
					m_player.transform.localPosition = new Vector3(0f, PlayerIconY);
				}
			}
		}

		// アイコン類もセットして
		if (m_icons != null)
		{
			// Only icons already added by SetIcon are adopted here: given this scene, parented
			// under the bar and placed by progress.
			for (int i = m_icons.Count - 1; 0 <= i; -- i)
			{
				if (m_icons[i] != null)
				{
					m_icons[i].scene = this.scene;
					uiUtil.SetParent(m_icons[i].trans, m_transform);

					this.SetIconPos(m_icons[i]);
				}
			}
		}

		// 現状態を採用してここで切り替えちゃう
		this.ForceToSetVisible(m_visible);

		// バトル状態更新フレームを再生成する
		StartUpdate();
	}

	//----------------------------------------------------------------

	/// <summary>
	/// プログレスバーが進行する時に必要な値が正しいか
	/// </summary>
	/// <returns></returns>
	public static bool IsCorrectProgress(float progress)
	{
		// Accepts 0 through 1 inclusive; callers ignore values outside, leaving the marker or icon
		// where it was.
		if(progress < 0f ||  1f < progress)
		{
			return false;
		}

		return true;
	}

	/// <summary>
	/// バーの土台を設定
	/// </summary>
	public void SetBG(string spriteName)
	{
		m_barBG = spriteName;
	}

	/// <summary>
	/// プレイヤーの進行度を設定
	/// </summary>
	/// <returns></returns>
	private void SetProgress(float progress)
	{
		// 正しい値じゃないと動かさない
		if(IsCorrectProgress(progress))
		{
			if(m_player != null)
			{
				if(m_player.transform != null)
				{
					// Progress here is the party's GetTimeScale value, read once per frame.
					this.SetIconPosX(m_player.transform, progress, true);
				}
			}
		}
	}

	//----------------------------------------------------------------
	//	更新処理 
	//----------------------------------------------------------------

	private IEnumerator CoroutineUpdate()
	{
		SubParty party = null;							//	現在動いているパーティ
		
		while (true)
		{
			// パーティが無いなら取得しておく
			if (party == null)
				party = SingletonMonoBehaviour<SubPartyMng>.instance.Get(partyNum);
			
			if (party != null)
			{
				// 進行度を反映
				this.SetProgress(party.GetTimeScale());
			}

			// アイコンの状態更新（新しく生まれたのも含む）
			this.UpdateIcons();

			// スライドの更新
			this.UpdateSlide();

			// Yielding null resumes next frame, so these updates run once per frame until
			// StopUpdate.
			yield return null;
		}
	}

	/// <summary>
	/// 更新を開始.
	/// </summary>
	public void StartUpdate()
	{
		if (m_updateCor == null)
		{
			m_updateCor = CoroutineUpdate();
			CoroutineMng.Start(m_updateCor);
		}
	}

	/// <summary>
	/// 更新を停止.
	/// </summary>
	public void StopUpdate()
	{
		if (m_updateCor != null)
		{
			CoroutineMng.Stop(m_updateCor);
			m_updateCor = null;
		}
	}

	//----------------------------------------------------------------
	//	アイコン系
	//----------------------------------------------------------------

	private void UnloadIcons()
	{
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
	}

	private bool IsLoadedIcons()
	{
		if (m_icons != null)
		{
			for (int i = m_icons.Count - 1; 0 <= i; --i)
			{
				if (m_icons[i] != null)
				{
					if (!m_icons[i].isLoaded)
					{
						return false;
					}
				}
			}
		}
		return true;
	}

	private bool IsErrorIcons()
	{
		if (m_icons != null)
		{
			for (int i = m_icons.Count - 1; 0 <= i; --i)
			{
				if (m_icons[i] != null)
				{
					if (m_icons[i].isError)
					{
						return true;
					}
				}
			}
		}
		return false;
	}

	private void ChangeLoadPriorityIcons(int pri)
	{
		if (m_icons != null)
		{
			for (int i = m_icons.Count - 1; 0 <= i; --i)
			{
				if (m_icons[i] != null)
				{
					m_icons[i].ChangeLoadPriority(pri);
				}
			}
		}
	}

	/// <summary>
	/// アイコンをセットする
	/// </summary>
	/// <param name="progress">進行度(0.0f〜1.0f)</param>
	/// <param name="kind">シーンの種類</param>
	/// <param name="entity"></param>
	public euiProgressBarIcon SetIcon(float progress, SubScene.eKind kind, entityProgressDetails entity)
	{
		// Returns null and adds nothing when progress is outside 0..1 or entity is null.
		euiProgressBarIcon icon = null;

		// 正常な状態の引数なら
		if(IsCorrectProgress(progress) && entity != null)
		{
			// スクリプト作ってデータ設定して
			icon = this.AddLayout<euiProgressBarIcon>();
			icon.progress = progress;

			// Only battle scenes request a sprite, 48 × 48 at depth 200 in the dummy slot; other
			// kinds get an icon with no sprite.
			if(kind == SubScene.eKind.Battle)
			{
				// ボスかどうか
				bool isBoss = (entity.eventid == "b");
				// An eventid of exactly "b" selects the boss sprite; any other value gets the
				// regular one.
				string iconName = (isBoss ? "icon_sub_monster_boss" : "icon_sub_monster");
				icon.LoadIcon(iconName, BarIconSize, BarIconSize, DepthDummy, true);
			}

			icon.Disp();

			// 管理クラスにデータも保存
			if(m_icons == null)
			{
				m_icons = new List<euiProgressBarIcon>();
			}
			// The icon is not parented or positioned here; only Init does that, so icons added
			// after Init are not placed by this class.
			m_icons.Add(icon);
		}

		return icon;
	}

	/// <summary>
	/// アイコン位置を進行率から位置を決める
	/// </summary>
	/// <param name="icon">アイコンの Transform</param>
	/// <param name="progress">進行度</param>
	/// <param name="player">プレイヤーかどうか</param>
	private void SetIconPosX(Transform icon, float progress, bool player = false)
	{
		// Linear map: with Min -200, Max 200 and progress 0.25, x = 400 × 0.25 - 200 = -100.
		if(IsCorrectProgress(progress) && icon != null)
		{
			// Transform 系は構造体 Vector3 なので、webengine2 系のように直接いじるのは禁止です
			Vector3 pos = icon.localPosition;

			if(player)
			{
				// プレイヤー用の計算
				pos.x = (m_playerXMax - m_playerXMin) * progress + m_playerXMin;
			}
			else
			{
				// 通常の位置決め
				pos.x = (m_iconXMax - m_iconXMin) * progress + m_iconXMin;
			}

			icon.localPosition = pos;
		}
	}

	/// <summary>
	/// アイコンの x 軸位置を自動でセットする
	/// </summary>
	/// <param name="icon">x 座標を状態から決める euiProgressBarIcon 系</param>
	private void SetIconPos(euiProgressBarIcon icon)
	{
		// 通常アイコン用の計算
		// ※ここでは X 軸位置しか計算しない
		this.SetIconPosX(icon.trans, icon.progress, false);

		// 親から y 軸は取る
		if (m_barWin != null &&
			m_barWin.transform != null)
		{
			// 現在の y 軸を取得して
			float y = m_barWin.transform.localPosition.y;
			if (icon.trans.localPosition.y != y)
			{
				// Transform 系は構造体 Vector3 なので、webengine2 系のように直接いじるのは禁止です
				Vector3 pos = icon.trans.localPosition;
				pos.y = y;
				icon.trans.localPosition = pos;
			}
		}
	}

	/// <summary>
	/// アイコンの可視状態を制御する
	/// </summary>
	private void UpdateIcons()
	{
		if(m_icons != null)
		{
			for(int ii = m_icons.Count - 1; 0 <= ii; --ii)
			{
				if(m_icons[ii] != null)
				{
					m_icons[ii].UpdateIcon();
				}
			}
		}		
	}

	//----------------------------------------------------------------
	//
	//----------------------------------------------------------------

	/// <summary>
	/// スライドアウト開始
	/// </summary>
	public void SlideOut()
	{
		// A repeat call while already heading to the top does nothing, so a running slide-out is
		// not restarted.
		if(m_barPosNext.y != ProgressBarTop)
		{
			// アウトを登録
			m_barPosNext.y = ProgressBarTop;
			m_barMoveTime = 0f;
		}
	}

	/// <summary>
	/// スライドイン開始
	/// </summary>
	public void SlideIn()
	{
		// The bar is shown before moving, since a finished slide-out leaves it hidden.
		if(m_barPosNext.y != ProgressBarBottom)
		{
			// インを登録
			m_barPosNext.y = ProgressBarBottom;
			m_barMoveTime = 0f;
			
			// 見えない状態になっているかもしれないので、先に見える状態に更新して
			this.ForceToSetVisible(true);
		}
	}

	/// <summary>
	/// スライド演出更新
	/// </summary>
	private void UpdateSlide()
	{
		// スライド予約が入って入れば
		if(m_barPos.y != m_barPosNext.y)
		{
			// バトル速度の倍率を反映
			float scale = SingletonMonoBehaviour<system>.instance.speedBattleTrue == 0f ? 1f : SingletonMonoBehaviour<system>.instance.speedBattleTrue;

			// 時間増やして
			m_barMoveTime += Time.deltaTime * scale;

			// 位置を移動させる
			m_barPos.y = Mathf.Lerp(m_barPos.y, m_barPosNext.y, m_barMoveTime / SlideTimeMax);
			// Each frame lerps from the current y, not the original start, with t = scaled elapsed
			// / 2 and a battle speed of 0 treated as 1; this eases toward the target, e.g. at 60
			// fps and speed 1 the first step covers about 0.8% of the 80-unit gap, and t reaches 1
			// after two scaled seconds at most. Once the gap is about zero, y snaps to the target,
			// and reaching the top hides the bar.
			if (MathUtil.IsApproximatelyEqual0 (m_barPosNext.y - m_barPos.y))
			{
				// 補間が終わったので、0 に扱う
				m_barPos.y = m_barPosNext.y;

				// スライドアウト演出終了チェック
				if (m_barPosNext.y == ProgressBarTop) {
					// 表示非表示切り替え
					this.ForceToSetVisible(false);
				}
			}

			// 位置計算結果を反映
			m_transform.localPosition = m_barPos;
		}
	}
}
