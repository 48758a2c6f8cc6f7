/*
 * Drives the percentage label, the animated gauge bar and the cycling title text of a download
 * gauge. Callers feed either counts (SetCount, SetMax, Add), which become now/max, or a direct
 * rate (SetRate). Each bar update stops the previous animation and starts a new coroutine on the
 * runner, while the percentage label is written at once. When a FileCount is attached, percent and
 * bar are held at 99% / 0.99 until it reports complete. Complete freezes the title until Reset
 * clears the flag.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Text;
using Earth.Util;
using Earth.Util.Extentions;
using Earth.DownloadUI;

namespace Earth.DownloadUI.Internal {
	/**
	 * ダウンロード進捗表示用
	 */
	[Serializable]
	public class Progress : IDisposable {
		// プログレスバー用
		[SerializeField]
		private ProgressBar progressBar;
		private CoroutineRunner runner;
		
		private Transform informLabelTrans;
		private Transform progressLabelTrans;
		
		// 完了フラグ
		private bool isComplete;
		
		// 進捗計算用
		private int now;
		private int max;

		private int currentValueUpdateId;
		private int infoTitleUpdateId;
		
		// ファイル数カウント
		private FileCount refFileCount;
		
        public Progress(GameObject componentRoot, DLGaugeProperty property) {
			informLabelTrans = property.informLabel;
			progressLabelTrans = property.progressPerLabel;
			refFileCount = property.referenceFileCount;
			
			progressBar = new ProgressBar(property);
			runner = new CoroutineRunner();
			Reset();
		}

		/**
		 * ゲージの進み方が逆行しないようにする
		 */
		public bool isForwardOnly { get; set; }
		
		/**
		 * ダウンロードの進行度を進める
		 * @param progress  前回とダウンロード後の進捗状況の差分
		 */
		public void Add(long progress) {
			// Large totals are capped before narrowing so the int cast cannot wrap them.
			if(progress > int.MaxValue) {
				progress = int.MaxValue;
			}
			Add( (int)progress );
		}

		public void Add(int progress) {
			// progress is a delta and may be negative (SetCount passes count - now), so now can go
			// backwards; only the bar, and only with isForwardOnly, refuses to move back.
			now += progress;
			UpdateValue();
			UpdatePercentage();
		}
		
		/**
		 * Progressを完了に変更する
		 */
		public void Complete() {
			if(isComplete) {
				return;
			}
			
			// Reset stops both coroutines and clears isComplete, so the flag must be set after it.
			Reset();
			isComplete = true;
			
			var msg = TitleMsg.Complete();
			msg.Setup(informLabelTrans);
			msg.SetLabel(informLabelTrans);
			
			// ファイル数カウントを完了に変更
			if(refFileCount != null) {
				refFileCount.Complete();
			}
			
			// 100%表示する
			UpdatePercentage(100);

			// now = max = 1 makes IsLimitOver true, so UpdateValueDirect snaps the bar to 1.0 with
			// no animation.
			now = 1;
			max = 1;
			UpdateValueDirect();
		}
		
		/**
		 * 値をバーに反映させるように変更する
		 * @param rate  0.0 ~ 1.0 の間
		 */
		public void SetRate(float rate) {
			UpdateValue(rate);
			// A rate of 0.457 shows 45%. now and max are untouched, so a later count update
			// recomputes from them.
			UpdatePercentage(Mathf.FloorToInt(rate * 100));
		}
		
		/**
		 * 現在の状態を設定する
		 */
		public void SetCount(long count) {
			if(count > int.MaxValue) {
				count = int.MaxValue;
			}
			SetCount( (int)count);
		}
		
		public void SetCount(int count) {
			// Turns an absolute count into a delta: now 30, count 50 gives Add(20).
			int diff = count - now;
			Add(diff);
		}
		
		
		/**
		 * 終点を設定する
		 */
		public void SetMax(long max) {
			if(max > int.MaxValue) {
				max = int.MaxValue;
			}
			SetMax( (int)max );
		}
		
		public void SetMax(int max) {
			// A floor of 1 keeps calcRate from dividing by zero. An unchanged max returns early,
			// so the bar is not snapped again.
			max = Mathf.Clamp(max, 1, int.MaxValue);
			if(this.max == max) {
				return;
			}
			
			this.max = max;
			// A new total rescales the bar immediately instead of animating.
			UpdateValueDirect();
		}
		
		/**
		 * ゲージタイトル設定
		 */
		public void SetTitle(TitleMsg msg) {
			if(isComplete) {
				return;
			}
			
			// ゲージタイトルが設定されてない場合は何もしない
			if(informLabelTrans == null) {
				return;
			}
			
			// ゲージタイトルは末端処理（キャンセル - 処理中 - 設定）
			runner.DoRequestStop(infoTitleUpdateId);
			infoTitleUpdateId = -1;
			
			// ラベルを隠す
			uiUtil.SetActive(informLabelTrans, false);
			
			// 空文字は弾く
			if(string.IsNullOrEmpty(msg.id)) {
				return;
			}
			
			// ラベルを表示
			uiUtil.SetActive(informLabelTrans, true);
			// ラベルを更新する処理
			runner.DoExec(DoUpdateProgressTitle(msg), out infoTitleUpdateId);
		}
		
		/**
		 * 進捗ラベル(%)を表示するかフラグ設定
		 */
		public void EnableProgressLabel(bool enable) {
			uiUtil.SetActive(progressLabelTrans, enable);
		}

		/**
		 * 進捗の終点まで進んだかチェック
		 * @note falseだと100%にならない。
		 */
		public bool IsLimitOver() {
			return now >= max;
		}

		/**
		 * Progressを初期化する
		 */
		public void Reset() {
			// 進捗をリセット
			isForwardOnly = false;
			
			// Reset shows the percentage label again even after EnableProgressLabel(false).
			uiUtil.SetActive(progressLabelTrans, true);
			now = 0;
			max = 1;

			runner.DoRequestStop(infoTitleUpdateId);
			runner.DoRequestStop(currentValueUpdateId);
			
			infoTitleUpdateId = -1;
			currentValueUpdateId = -1;
			
			isComplete = false;
			
			// With now 0 the label reads 0% and the bar is set to 0, which ProgressBar hides.
			UpdatePercentage();
			UpdateValueDirect();
		}
		
		/**
		 * Progress自体をdispose
		 */
		public void Dispose() {
			refFileCount = null;
			runner.Dispose();
			runner = null;
		}

		// 進捗テキストを更新する
		private void UpdatePercentage() {
			int value = 0;
			
			if(IsLimitOver()) {
				value = 100;
			} else {
				// 進捗が完了していない場合は 現在値 / 最大値 で計算する
				float work = calcRate() * 100.0f;

				value = Mathf.FloorToInt(work);
				if(value < 0) {
					value = 0;
				}
				
				// Float rounding of now/max with large values can floor to 100 before the count is
				// reached; the label then stays at 99.
				if(value >= 100 && now < max) {
					value = 99;
				}
			}
			
			UpdatePercentage(value);
		}
		
		private void UpdatePercentage(int percent) {
			// The number is registered under "num" before the label is set from the message key.
			msgMng.instance.InsertMsg("num", updatePercentageByFileCount(percent));
			uiUtil.SetLabelMsg(progressLabelTrans, "APP_PROGRESS_PER");
		}

		// 進捗バーを更新する
		private void UpdateValue(float next) {
			// The comparison is against the bar's displayed value, which may still be
			// mid-animation, not the last target.
			if(isForwardOnly && progressBar.value > next) {
				return;
			}
			
			// 進捗更新が走ってたら止める
			runner.DoRequestStop(currentValueUpdateId);

			// Starting from the bar's current value lets an interrupted animation continue from
			// where it was.
			runner.DoExec(DoUpdateValue(progressBar.value, updateValueByFileCount(next)), out currentValueUpdateId);
		}
		
		private void UpdateValue() {
			UpdateValue( calcRate() );
		}
		
		/**
		 * ゲージを直接更新
		 */
		private void UpdateValueDirect() {
			// Used where animation is not wanted: Reset, SetMax and Complete.
			progressBar.value = IsLimitOver() ? 1.0f : calcRate();
		}

		/**
		 * ゲージバーを更新する。
		 * 0%の場合はゲージを非表示にする。
		 * 最初のプログレスが大きく場合に大きく変動すると見栄えが悪く見えるため、0.1f以上の変動を検出した場合は時間をかけて更新する
		 */
		private IEnumerator DoUpdateValue(float from, float to) {
			// Jumps of 0.1 or more ease over 0.5 s, smaller ones over 0.2 s. The loop ends once
			// the velocity drops below 0.001.
			float smoothTime = (Mathf.Abs(from - to) >= 0.1f) ? 0.5f : 0.2f;
			float currentVelocity = 0f;
			
			progressBar.value = from;
			
			do {
				progressBar.value = Mathf.SmoothDamp(progressBar.value, to, ref currentVelocity, smoothTime);
				yield return 0;
			} while(Mathf.Abs(currentVelocity) >= 0.001f);
			
			progressBar.value = to;
			
			// プログレスを0.001ずつ加算していき、最大0.08（上限0.9）までバーを進める
			// 時間も1秒開ける
			float addLimit = Mathf.Min(progressBar.value + 0.08f, 0.9f);
			while(progressBar.AddFewValue(addLimit)) {
				yield return new WaitForSeconds(1f);
			}
			
			// The id is cleared only when the coroutine finishes on its own.
			currentValueUpdateId = -1;
		}
		
		// 進捗の割合を計算
		private float calcRate() {
			// This is not clamped: now above max gives a rate above 1, which ProgressBar clamps.
			return (float)now / (float)max;
		}
		
		// ゲージラベル更新・・・0.5秒ごとに...を一つずつ加算して表示する
		private IEnumerator DoUpdateProgressTitle(TitleMsg msg) {
			// The builder lives across iterations, so the suffix cycles "", ".", "..", "..." and
			// back.
			var progressProcessStr = new StringBuilder();
			msg.Setup(informLabelTrans);
			
			// Never ends by itself; it stops only through runner.DoRequestStop with
			// infoTitleUpdateId.
			while(true) {
				updateProgressTitleString(progressProcessStr, msg.id);
				yield return new WaitForSeconds(0.5f);
			}
		}
		
		private void updateProgressTitleString(StringBuilder progressProcessStr, string titleId) {
			msgMng.instance.InsertMsg("title", titleId, eMsgKind.UI);
			msgMng.instance.InsertMsg("process", progressProcessStr.ToString(), eMsgKind.Low);
			uiUtil.SetLabelMsg(informLabelTrans, "APP_PROGRESS_TITLE");
			
			// The third dot is shown once, then the suffix empties on the next tick.
			if(progressProcessStr.Length >= 3) {
				progressProcessStr.Length = 0;
			} else {
				progressProcessStr.Append(".");
			}
		}
		
		private int updatePercentageByFileCount(int value) {
			if(refFileCount == null) {
				return value;
			}
			
			if(refFileCount != null) {
				// 進捗率が100%以上になるのに対して、ファイル数ベースでは完了してない場合は100%にしない
				if(value >= 100 && !refFileCount.CheckComplete()) {
					value = 99;
				}
			}
			
			return value;
		}
		
		private float updateValueByFileCount(float value) {
			if(refFileCount == null) {
				return value;
			}
			
			if(refFileCount != null) {
				// 進捗率が100%以上になるのに対して、ファイル数ベースでは完了してない場合は100%にしない
				if(value >= 1f && !refFileCount.CheckComplete()) {
					value = 0.99f;
				}
			}
			
			return value;
		}
	}
}
