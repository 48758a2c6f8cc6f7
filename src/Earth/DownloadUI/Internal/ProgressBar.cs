/*
 * Renders a value from 0 to 1 as the X scale of the foreground widget, and disables the widget
 * when the value is exactly 0. Progress sets value directly or through AddFewValue during its slow
 * creep phase.
 */
using UnityEngine;
using System;

namespace Earth.DownloadUI.Internal {
	[Serializable]
	public class ProgressBar {
		private EarthUIWidget view;
		private Transform trans;
		private Vector3 defaultScale;
		[SerializeField]
		private float value_;
		
		public ProgressBar(DLGaugeProperty property) {
			view = property.foreground;
			trans = view.transform;
			defaultScale = view.transform.localScale;
			// The -1 start makes the first assignment of 0 differ, so UpdateValue runs and the bar
			// starts hidden.
			value_ = -1.0f;
			value = 0f;
		}

		/**
		 * ゲージ進捗バーの値プロパティ
		 */
		public float value {
			get { return value_; }
			set {
				// The comparison uses the unclamped input, so assigning 1.5 again still reruns the
				// clamp and the redraw.
				if(value_ != value) {
					value_ = value;
					value_ = Mathf.Clamp(value_, 0f, 1f);
					
					UpdateValue();
				}
			}
		}

		/**
		 * 進捗値(value)プロパティ専用のNext
		 * @param limit  nextのプロパティがlimitを超えてる場合は、Falseを返却
		 * @note nextの値が1以上になると途端に1.0fまでいくため、スピード調整設定として使用。
		 */
		public bool AddFewValue(float limit) {
			// The check is strict, so a value equal to the limit still gets one more step.
			if(value_ > limit) {
				return false;
			}
			
			value += 0.001f;
			return true;
		}
		
		/**
		 * プログレスバーの描画更新
		 */
		private void UpdateValue() {
			if(value_ == 0f) {
				view.enabled = false;
			} else {
				view.enabled = true;
				// X軸は拡大率に応じて変動させる
				trans.localScale = new Vector3(value_, defaultScale.y, defaultScale.z);
			}
		}
	}
}
