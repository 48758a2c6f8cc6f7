/*
 * Describes a gauge title as a message key plus the label pivot and X offset. The static factories
 * are the only way to build one with content. Progress uses Setup to position the label and
 * SetLabel or its own loop to write it. Identity() gives a null id, which Progress treats as an
 * instruction to hide the title.
 */
using UnityEngine;

namespace Earth.DownloadUI {
	/**
	 * ゲージタイトル用
	 */
	public struct TitleMsg {
		public string id;
		public float deployX;
		public UIWidget.Pivot pivot;

		// 直接呼び出し禁止
		private TitleMsg(string id, float deployX, UIWidget.Pivot pivot) {
			this.id = id;
			this.deployX = deployX;
			this.pivot = pivot;
		}
		
		/**
		 * ゲージタイトルの配置を決める
		 */
		public void Setup(Transform labelTrans) {
			EarthUILabel label;
			
			// If the label component is not found, the position and pivot are left unchanged.
			if(uiUtil.TryFindComponent(out label, labelTrans, null)) {
				// 配置位置をまず初期化
				var pos = labelTrans.localPosition;
				pos.x = 0;
				labelTrans.localPosition = pos;
				
				// ピボットを更新
				label.pivot = this.pivot;
				
				// 配置位置を調整
				pos = labelTrans.localPosition;
				pos.x = this.deployX;
				labelTrans.localPosition = pos;
			}
		}
		
		public void SetLabel(Transform labelTrans) {
			if(labelTrans != null) {
				uiUtil.SetLabelMsg(labelTrans, id);
			}
		}

		/**
		 * タイトルを消すときは
		 * TitleMsg.Identity() で　null object pattern っぽくつかってみる
		 */
		public static TitleMsg Identity() {
			// This default struct has a null id, an offset of 0 and the default pivot.
			return new TitleMsg();
		}
		
		/**
		 * ダウンロード中はこのタイトル
		 */
		public static TitleMsg Download() {
			return new TitleMsg("APP_DOWNLOADING", -80, UIWidget.Pivot.TopLeft);
		}
		
		public static TitleMsg CommonDownload() {
			return new TitleMsg("APP_DOWNLOADING", -160, UIWidget.Pivot.TopLeft);
		}
		
		public static TitleMsg FileCheck() {
			// 文字数多いので横長くする
			return new TitleMsg("APP_FILECHECKING", -108, UIWidget.Pivot.TopLeft);
		}
		
		public static TitleMsg Connect() {
			return new TitleMsg("APP_CONNECTING", -80, UIWidget.Pivot.TopLeft);
		}
		
		public static TitleMsg Complete() {
			// The completion title is centred (Top pivot, offset 0), while the in-progress titles
			// are left-anchored with negative offsets.
			return new TitleMsg("APP_COMPLETE", 0, UIWidget.Pivot.Top);
		}
	}
}
