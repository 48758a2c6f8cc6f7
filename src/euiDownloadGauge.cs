/*
 * A layout that loads one of two gauge prefabs, builds a FileCount and a Progress over it, and
 * forwards download updates to them. Calls made before Init or after Unload are ignored by the
 * null checks. The expected order is Load(mode), wait for isLoaded, Init(completeCheck), then the
 * update methods. Unload disposes the Progress and releases the asset. Showing and hiding play the
 * open/close animations on the instantiated root.
 */
using UnityEngine;

/**
 * DL用ゲージ
 */
public class euiDownloadGauge : euiLayout {
	// タイトル用
	private const string UI_TitleDLGauge = "Load_Gauge_UI";
	private const string UI_CommonDLGauge = "Download_Gauge_UI";
	
	public enum DispMode{
		Title,
		Common,
	}
	// 完了判定方法
	public enum CompleteCheck{
		// 要素数ベースの判定
		// (@note 要素数以上の進捗があった場合は無視する)
		ByElements,
		// ファイル数ベースの判定
		// (@note 100%になっても進捗が動いている場合はファイル数ベースの場合は99%にする)
		ByFileCount,
    }
	// 外部表示用Mode
	private DispMode mode;	// mode 書き込み
	
	// アセットバンドル用名
    private nguiObject gaugeUI;
    private Transform rootTrans;

	// ゲージ用
	[SerializeField]
	private Earth.DownloadUI.Internal.Progress progress;
	// ダウンロードカウント用
	private Earth.DownloadUI.Internal.FileCount fileCount;

	/**
	 * DL進捗状況更新
	 */
	public void UpdateProgress(long count) {
		if(this.progress != null) {
			this.progress.SetCount(count);
		}
	}
	
	public void UpdateProgress(float rate) {
		if(this.progress != null) {
			this.progress.SetRate(rate);
		}
	}
	
	/// <summary>
	/// The total is set before the count so the count's rate uses the new max; SetMax snaps the
	/// bar, then SetCount animates it.
	/// </summary>
	public void UpdateProgress(long count, long max) {
		if(this.progress != null) {
			this.progress.SetMax(max);
			this.progress.SetCount(count);
		}
	}
	
	/**
	 * ファイルの総数を更新
	 */
	public void UpdateFileCount(long count) {
		if(this.fileCount != null) {
			this.fileCount.count = count;
		}
	}

	public void UpdateFileCount(long count, long max) {
		if(this.fileCount != null) {
			this.fileCount.count = count;
			// The max setter also shows or hides the count row; a negative total hides it.
			this.fileCount.maxCount = max;
		}
	}

	/**
	 * タイトル更新
	 */
	public void UpdateTitle(Earth.DownloadUI.TitleMsg msg) {
		if(this.progress != null) {
			this.progress.SetTitle(msg);
		}
	}
	
	/**
	 * タイトル消去
	 */
	public void ClearTitle() {
		if(this.progress != null) {
			this.progress.SetTitle(Earth.DownloadUI.TitleMsg.Identity());
		}
	}

	public void SetComplete() {
		if(progress != null) {
			progress.Complete();
		}
	}

	public void Reset() {
		if(progress != null) {
			progress.Reset();
		}
		
		if(fileCount != null) {
			// A total of -1 hides the count row and lets CheckComplete pass until a new total is
			// given.
			fileCount.maxCount = -1;
		}
	}
	
	public void EnableProgressLabel(bool enable) {
		if(progress != null) {
			progress.EnableProgressLabel(enable);
		}
	}

	/**
	 * Progressが進む際に前回の値より後ろに戻らないように強制します
	 */
	public void SetForceForwardProgress() {
		if(progress != null) {
			progress.isForwardOnly = true;
		}
	}
	
	public void ResetForceForwardProgress() {
		if(progress != null) {
			progress.isForwardOnly = false;
		}
	}

	/**
	 * モード別でゲージを読み込む
	 * @note 読み込んだだけでは初期化されない
	 */
    public void Load(DispMode mode) {
		// A second Load while an asset is held is ignored, even with a different mode.
		if(gaugeUI == null) {
			this.mode = mode;
	        gaugeUI = LoadObject(mode == DispMode.Title ? UI_TitleDLGauge : UI_CommonDLGauge);
		}
    }

	/**
	 * 読み込んだゲージを初期化する
	 */
    // アセットバンドルをロードした後に呼び出します
    public void Init(CompleteCheck completeCheck) {
        // The instance is created only while the loaded asset has none, so repeated Init calls do
        // nothing.
        if(gaugeUI != null && gaugeUI.gameObject == null) {
            var obj = gaugeUI.Instantiate(m_transform);
            rootTrans = obj.transform;
			
			var property = (mode == DispMode.Title) ?
				Earth.DownloadUI.Internal.DLGaugeProperty.CreateFromTitleGaugeUI(rootTrans) :
				Earth.DownloadUI.Internal.DLGaugeProperty.CreateFromCommonGaugeUI(rootTrans);
			fileCount = new Earth.DownloadUI.Internal.FileCount(property);
			
			// This must be done before constructing Progress, which copies referenceFileCount from
			// the struct in its constructor.
			if(completeCheck == CompleteCheck.ByFileCount) {
				property.referenceFileCount = fileCount;
			}
			
			progress = new Earth.DownloadUI.Internal.Progress(obj, property);

			uiUtil.InitAnim(rootTrans, null, "idle_out", "open", "close", "idle");
			// The gauge starts hidden; SetVisible(true) later plays "open".
			uiUtil.SetActive(rootTrans, false);
        }
    }
    
    public override void Unload() {
        
		if(progress != null) {
			progress.Dispose();
			progress = null;
		}
		
		if(fileCount != null) {
			fileCount = null;
		}
		
        UnloadObject(ref gaugeUI);
        
        // 共通処理へ
        base.Unload();
    }

    protected override void SetVisible(bool visible) {
        // Repeated requests for the same visibility do not replay the animation.
        if(m_visible == visible) {
            return;
        }

        m_visible = visible;

        // アニメーション再生
        uiUtil.PlayAnim(rootTrans, visible ? "open" : "close");
    }

    public override bool isLoaded {
        get {
			// With no asset requested, the gauge reports loaded and not in error.
			if(this.gaugeUI != null && !this.gaugeUI.isLoaded) {
                return false;
            }

            return true;
        }
    }

    public override bool isError {
        get {
            if(this.gaugeUI != null && this.gaugeUI.isError) {
                return true;
            }

            return false;
        }
    }

    public override void ChangeLoadPriority(int pri) {
		if(this.gaugeUI != null) {
			this.gaugeUI.ChangeLoadPriority(pri);
        }
    }
}
