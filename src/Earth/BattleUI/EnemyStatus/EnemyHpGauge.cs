/*
 * Wraps one enemy HP gauge layout and adds two components to its game object: a root widget and a
 * battle-effect pause listener. Visibility has two independent controls. Disp and DispOff act on
 * the gauge layout, while Show and Hide only set the root widget's alpha. The constructor leaves
 * that alpha at zero, so a new gauge is invisible until Show is called.
 */
using Earth.Battle;
using UnityEngine;

namespace Earth.BattleUI.EnemyStatus {
	/// <summary>
	/// 敵HPゲージクラス
	/// </summary>
	public class EnemyHpGauge {

		/// <summary>
		/// 既定のコンストラクタ
		/// </summary>
		public EnemyHpGauge(euiGauge gaugeUI) {
			this.gaugeUI = gaugeUI;
			rootWidget = NGUITools.AddMissingComponent<EarthUIWidget>(gaugeUI.gameObject);
			NGUITools.AddMissingComponent<BattleEffectPauseListener>(gaugeUI.gameObject);

			// 演算方法設定
			gaugeUI.RegisterGaugeCalculateAction(HpGaugeCalculateAction);

			trans = gaugeUI.trans;

			Hide();
		}

		/// <summary>
		/// 演算方法設定
		/// </summary>
		/// <param name="force">加算数</param>
		/// <param name="frameRate">フレーム毎の想定処理回数</param>
		/// <returns>アップデートで設定する値</returns>
		private float HpGaugeCalculateAction(float force, int frameRate) {
			// Scales the per-update step by battle speed; for example, force 30, speed 2 and
			// frameRate 60 give 1 per update.
			return force * system.instance.speedBattleTrue / frameRate;
		}

		public Transform trans { get; private set; }

		/// <summary>
		/// 初期化
		/// </summary>
		public void Init() {
			// 種類グリーン
			gaugeUI.Init(0, 1, 1, null);
			// 演算方法設定
			gaugeUI.RegisterGaugeCalculateAction(HpGaugeCalculateAction);
		}

		/// <summary>
		/// 初期化
		/// </summary> 
		public void Init(int gaugeKind) {
			gaugeUI.Init(1, 1, gaugeKind, null);
			// 演算方法設定
			gaugeUI.RegisterGaugeCalculateAction(HpGaugeCalculateAction);
		}

		public void Unload() {
			gaugeUI.Unload();
		}

		public void SetParent(Transform parent) {
			uiUtil.SetParent(gaugeUI.trans, parent);
			gaugeUI.trans.localPosition = Vector3.zero;
		}

		public void Attach(Transform child) {
			uiUtil.SetParent(child, gaugeUI.trans);
		}

		public void SetPosition(Vector3 position) {
			gaugeUI.trans.localPosition = position;
		}

		public void ApplyRootWidth(float sclX = 1f) {
			// Divides the root widget's width by the horizontal scale; a width of 200 with sclX 2
			// sets the gauge width to 100.
			gaugeUI.width = Mathf.RoundToInt(rootWidget.width / sclX);
		}

		public void ResetWidth() {
			gaugeUI.width = 100;
		}

		public EnemyStatusViewPositionUpdater GetStatusViewPositionUpdater() {
			// The updater is added only when missing, so repeated calls return the same component.
			return NGUITools.AddMissingComponent<EnemyStatusViewPositionUpdater>(gaugeUI.gameObject);
		}

		public EarthUIWidget GetRootWidget() {
			return rootWidget;
		}

		public bool isError { get { return gaugeUI.isError; } }

		public bool isLoaded { get { return gaugeUI.isLoaded; } }

		euiGauge gaugeUI;

		EarthUIWidget rootWidget;

		/// <summary>
		/// 開く挙動を実行
		/// </summary>
		public void OpenAnimation() {
			// Runs only when the gauge is inactive or hidden, so repeated calls do not restart an
			// open animation that is already showing.
			if (!gaugeUI.IsActive() || !gaugeUI.IsDisp()) {
				gaugeUI.Disp();
				gaugeUI.OpenAnimation();
			}
		}

		/// <summary>
		/// 閉じる挙動を実行
		/// </summary>
		public void CloseAnimation() {
			gaugeUI.CloseAnimation();
		}

		public void StartGaugeFlash() {
			gaugeUI.StartGaugeFlash();
		}

		public void StopGaugeFlash() {
			gaugeUI.StopGaugeFlash();
		}

		public void SetValue(int now, int max, int count) {

			// This passes true and then starts the HP animation, while SetValueDirect passes false
			// and skips the animation, jumping straight to the value.
			gaugeUI.SetValue(now, true, max, count);

			// HP演出
			euiGaugeUtil.StartAnimHP(gaugeUI);
		}

		public void SetValueDirect(int now, int max, int count) {
			gaugeUI.SetValue(now, false, max, count);
		}

		/**
		 * 表示
		 **/
		public void Disp() {
			gaugeUI.Disp();
		}

		/**
		 * 非表示
		 **/
		public void DispOff() {
			gaugeUI.DispOff();
		}

		/// <summary>
		/// HPゲージのRootWidgetを表示する
		/// </summary>
		public void Show() {
			rootWidget.alpha = 1f;
		}

		/// <summary>
		/// HPゲージのRootWidgetを表示しない
		/// </summary>
		public void Hide() {
			rootWidget.alpha = 0f;
		}
	}
}
