/*
 * Download progress scene that implements IDownloadUpdater by forwarding each progress call to a
 * download gauge layout. SceneMain loads the gauge once and sets isInit. Showing the scene starts
 * DoDisp on the runner, which waits for init, shows the gauge and runs onUpdateDownload with this
 * screen as the updater. The delegate is cleared afterwards, and IsDownloading reports that state.
 * Hiding hides the gauge and ends the scene, and FinalizeScene stops the runner, unloads the gauge
 * and finally invokes onCloseUIAction.
 */
using System.Collections;
using Earth;
using Earth.Util;
using Earth.Util.Extentions;
using UnityEngine;

public class euiCommonDownload : euiScene, Earth.DownloadUI.IDownloadUpdater
{
	/// <summary>
	/// The coroutine receives the screen that should display its progress.
	/// </summary>
	public delegate IEnumerator OnUpdateDownload(Earth.DownloadUI.IDownloadUpdater updater);

	public euiCommonDownload.OnUpdateDownload onUpdateDownload;

	public System.Action onCloseUIAction;

	private euiDownloadGauge dlGaugeUI;

	private CoroutineRunner runner = new CoroutineRunner();

	protected override IEnumerator SceneMain()
	{
		// A rerun after init returns at once, so the gauge is never loaded twice.
		if (isInit)
		{
			yield break;
		}
		m_transform.localScale = Vector3.one * uiUtil.screenScale;
		dlGaugeUI = AddLayout<euiDownloadGauge>();
		dlGaugeUI.Load(euiDownloadGauge.DispMode.Common);
		while (!dlGaugeUI.isLoaded)
		{
			yield return 0;
		}
		// The gauge judges completion by file count.
		dlGaugeUI.Init(euiDownloadGauge.CompleteCheck.ByFileCount);
		isInit = true;
	}

	protected override void SetVisible(bool visible)
	{
		// A repeated call with the same visibility does nothing, so DoDisp is not started twice.
		if (m_visible != visible)
		{
			m_visible = visible;
			if (visible)
			{
				runner.DoExec(DoDisp());
			}
			else
			{
				DoDispOff();
			}
		}
	}

	public bool IsDownloading()
	{
		return onUpdateDownload != null;
	}

	public override bool IsPlayOpenAnim()
	{
		if (dlGaugeUI == null)
		{
			return false;
		}
		return dlGaugeUI.IsPlayOpenAnim();
	}

	private IEnumerator DoDisp()
	{
		while (!isInit)
		{
			yield return 0;
		}
		if (dlGaugeUI != null)
		{
			dlGaugeUI.Disp();
		}
		runner.DoExec(DoDownloading());
	}

	private IEnumerator DoDownloading()
	{
		// Runs the supplied download coroutine on the same runner. IsDownloading turns false once
		// the delegate is cleared on the next line.
		if (onUpdateDownload != null)
		{
			yield return runner.DoExec(onUpdateDownload(this));
		}
		onUpdateDownload = null;
	}

	private void DoDispOff()
	{
		if (dlGaugeUI != null)
		{
			dlGaugeUI.DispOff();
		}
		EndScene();
	}

	protected override void FinalizeScene()
	{
		runner.DoFinalize();
		runner = null;
		if (dlGaugeUI != null)
		{
			dlGaugeUI.Unload();
			dlGaugeUI = null;
		}
		// The close callback runs last, after the runner has finished and the gauge has been
		// unloaded.
		if (onCloseUIAction != null)
		{
			onCloseUIAction();
		}
	}

	public void UpdateTitle(string msgId)
	{
		if (dlGaugeUI != null)
		{
			dlGaugeUI.UpdateTitle(Earth.DownloadUI.TitleMsg.CommonDownload());
		}
	}

	/// <summary>
	/// Progress calls are dropped while the gauge is absent, that is, before SceneMain creates it
	/// or after FinalizeScene unloads it.
	/// </summary>
	public void UpdateProgress(float percentage)
	{
		if (dlGaugeUI != null)
		{
			dlGaugeUI.UpdateProgress(percentage);
		}
	}

	public void UpdateProgress(long size)
	{
		if (dlGaugeUI != null)
		{
			dlGaugeUI.UpdateProgress(size);
		}
	}

	public void UpdateProgress(long size, long maxSize)
	{
		if (dlGaugeUI != null)
		{
			dlGaugeUI.UpdateProgress(size, maxSize);
		}
	}

	public void UpdateFileCount(long count)
	{
		if (dlGaugeUI != null)
		{
			dlGaugeUI.UpdateFileCount(count);
		}
	}

	public void UpdateFileCount(long count, long maxCount)
	{
		if (dlGaugeUI != null)
		{
			dlGaugeUI.UpdateFileCount(count, maxCount);
		}
	}

	public void SetComplete()
	{
		if (dlGaugeUI != null)
		{
			dlGaugeUI.SetComplete();
		}
	}
}
