/*
 * Holds the done and total file counts and writes each assignment straight onto its labels.
 * Progress queries CheckComplete to keep the gauge below 100% until every file is done. The
 * setters are write-only, so the stored values are read back only inside this class.
 */
using UnityEngine;

namespace Earth.DownloadUI.Internal {
	/**
	 * ファイルカウント管理
	 */
	public class FileCount {
		// ファイルカウント表示のラベル群
		private Transform rootTrans;
		private Transform countLabelTrans;
		private Transform maxCountLabelTrans;
		
		// ファイルカウント計算用
		private long count_;
		private long maxCount_;
		
		public FileCount(DLGaugeProperty property) {
			rootTrans = property.fileCountRoot;
			countLabelTrans = property.fileCountLabel;
			maxCountLabelTrans = property.fileCountMaxLabel;
			count_ = 0;
			maxCount_ = 0;
			// Assigning through the property rather than the field sets maxCount_ to -1 and hides
			// the count row until a real total arrives.
			maxCount = -1;
		}

		/**
		 * ファイルカウント
		 */
		public long count {
			set {
				this.count_ = value;
				uiUtil.SetLabelNum(countLabelTrans, value);
			}
		}
		/**
		 * ファイルの総数
		 * @note マイナスの場合はUI表示しない
		 */
		public long maxCount {
			set {
				this.maxCount_ = value;
				uiUtil.SetLabelNum(maxCountLabelTrans, value);
				uiUtil.SetActive(rootTrans, value >= 0);
			}
		}

		/**
		 * 完了数がファイルの総数に達したかチェックする
		 * @note 例：「0/3」の書式の3がファイルの総数、0が完了数。
		 */
		public bool CheckComplete() {
			// While maxCount_ is still -1, any count of 0 or more passes, so the file-count check
			// does not hold the gauge back.
			return count_ >= maxCount_;
		}
		
		/**
		 * ファイルカウントを完了にする
		 */
		public void Complete() {
			this.count = maxCount_;
		}
	}
}
