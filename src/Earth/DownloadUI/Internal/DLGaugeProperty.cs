/*
 * Gathers the labels and gauge widgets of one download gauge prefab into a single value that
 * FileCount, Progress and ProgressBar each read their parts from. The two factories differ only in
 * child paths: the title layout is searched from the root, the common layout under "Offset".
 * Neither factory fills referenceProgress or referenceFileCount. The caller assigns
 * referenceFileCount afterwards. Because this is a struct, that assignment reaches only the copy
 * that is then handed on to Progress.
 */
using UnityEngine;

namespace Earth.DownloadUI.Internal {
	public struct DLGaugeProperty {
		// 「ファイル準備中。」のテキスト
		public Transform informLabel;
		// 「20%」等々のテキスト
		public Transform progressPerLabel;
		// 0/4 のテキスト群
		public Transform fileCountRoot;
		public Transform fileCountLabel;
		public Transform fileCountMaxLabel;
		// ゲージ
		public EarthUIWidget foreground;
		public EarthUIWidget background;
		
		// ゲージの計算用
		public Progress referenceProgress;
		public FileCount referenceFileCount;
		
		/**
		 * タイトルのゲージ表示用プロパティを作成
		 */
		public static DLGaugeProperty CreateFromTitleGaugeUI(Transform rootTrans) {
			var result = new DLGaugeProperty();
			result.informLabel          = uiUtil.FindTransform(rootTrans, " Label_Downloadl");
			result.progressPerLabel     = uiUtil.FindTransform(rootTrans, "Load_Gauge_Label/Label03");
			
			result.fileCountRoot        = uiUtil.FindTransform(rootTrans, "Label_File_Num");
			// The count labels are searched under fileCountRoot, not rootTrans, so they depend on
			// the Label_File_Num lookup above.
			result.fileCountLabel       = uiUtil.FindTransform(result.fileCountRoot, "Label03_Num");
			result.fileCountMaxLabel    = uiUtil.FindTransform(result.fileCountRoot, "Label01_Num");
			
			result.foreground           = uiUtil.FindComponent<EarthUIWidget>(rootTrans, "Load_Gauge_Frame/Load_Gauge");
			result.background           = uiUtil.FindComponent<EarthUIWidget>(rootTrans, "Load_Gauge_Frame/Load_Gauge_Back");
			
			return result;
		}

		/**
		 * 共通のゲージ表示用プロパティを作成
		 */
		public static DLGaugeProperty CreateFromCommonGaugeUI(Transform rootTrans) {
			var result = new DLGaugeProperty();
			result.informLabel          = uiUtil.FindTransform(rootTrans, "Offset/Label_Txt01");
			result.progressPerLabel     = uiUtil.FindTransform(rootTrans, "Offset/Label01");
			
			result.fileCountRoot        = uiUtil.FindTransform(rootTrans, "Offset/Label_File_Num");
			result.fileCountLabel       = uiUtil.FindTransform(result.fileCountRoot, "Label03_Num");
			result.fileCountMaxLabel    = uiUtil.FindTransform(result.fileCountRoot, "Label01_Num");
			
			result.foreground           = uiUtil.FindComponent<EarthUIWidget>(rootTrans, "Offset/Load_Gauge_Frame/Load_Gauge");
			result.background           = uiUtil.FindComponent<EarthUIWidget>(rootTrans, "Offset/Load_Gauge_Frame/Load_Gauge_Back");
			
			// 「ファイルを準備しています」の文言
			uiUtil.SetLabelMsg(rootTrans, "Offset/Label_Txt02", "APP_TITLE_DL_CAUTION");
			
			return result;
		}
	}
}
