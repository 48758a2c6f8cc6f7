/*
 * Runs a download for one file map behind a progress screen. CreateUpdate stores the map in static
 * state and returns an iterator that the caller must drive; IsUpdate reports true until that
 * iterator finishes. When the map is not yet downloaded, the iterator opens euiCommonDownload and
 * hands it an updater coroutine that polls Download.UpdateProgress. It then waits while the screen
 * initialises, plays its open animation and downloads, and closes the screen one second later.
 * Open shows the same screen with an updater supplied by the caller.
 */
using System;
using System.Collections;
using Earth;
using UnityEngine;

namespace Earth.DownloadUI
{
	public static class CommonDownload
	{
		private static eLOAD_FILEMAP m_loadMap;

		private static IEnumerator m_update = null;

		public static void Open(euiCommonDownload.OnUpdateDownload onUpdateDownload, Action onCloseUIAction, int renderQueue)
		{
			euiCommonDownload ui = SingletonMonoBehaviour<nguiMng>.instance.StartMissingScene<euiCommonDownload>(renderQueue);
			ui.onUpdateDownload = onUpdateDownload;
			ui.onCloseUIAction = onCloseUIAction;
			ui.Disp();
		}

		private static euiCommonDownload Load()
		{
			return SingletonMonoBehaviour<nguiMng>.instance.StartMissingScene<euiCommonDownload>(-1);
		}

		/// <summary>
		/// Both fields are static, so each call replaces the previous map and iterator; only one
		/// download is tracked at a time.
		/// </summary>
		public static IEnumerator CreateUpdate(eLOAD_FILEMAP loadMap)
		{
			m_loadMap = loadMap;
			m_update = Update();
			return m_update;
		}

		public static bool IsUpdate()
		{
			return m_update != null;
		}

		private static IEnumerator Update()
		{
			if (!Download.IsDownloaded(m_loadMap))
			{
				// The IDownloadUpdater overload is passed as the delegate; the screen later calls
				// it with itself as the updater.
				IEnumerator update = Update(new euiCommonDownload.OnUpdateDownload(Update));
				while (update.MoveNext())
				{
					yield return update.Current;
				}
			}
			// Cleared whether or not a download was needed, which ends IsUpdate.
			m_update = null;
		}

		private static IEnumerator Update(DownloadUI.IDownloadUpdater updater)
		{
			updater.UpdateTitle(null);
			// Loops one frame at a time while Download.UpdateProgress returns true.
			while (Download.UpdateProgress(updater, m_loadMap))
			{
				yield return null;
			}
		}

		private static IEnumerator Update(euiCommonDownload.OnUpdateDownload onUpdateDownload)
		{
			if (onUpdateDownload == null)
			{
				yield break;
			}
			euiCommonDownload downloadUI = Load();
			if (downloadUI != null)
			{
				downloadUI.onUpdateDownload = onUpdateDownload;
			}
			// Waits until the screen's SceneMain sets isInit. If the screen could not be created,
			// this ends after one frame.
			bool loading = true;
			while (loading)
			{
				loading = false;
				if (downloadUI != null && !downloadUI.isInit)
				{
					loading = true;
				}
				yield return null;
			}
			if (!SingletonMonoBehaviour<euiSceneMng>.instance.isTitle)
			{
				// Outside the title scene, fades using the download screen's default render queue
				// before showing it.
				int renderQueue = euiSceneRenderQueue.GetDefault<euiCommonDownload>();
				SingletonMonoBehaviour<nguiMng>.instance.FadeTo(false, renderQueue, 0.5f, 0.375f);
			}
			if (downloadUI != null)
			{
				downloadUI.Disp();
			}
			while (downloadUI != null && downloadUI.IsPlayOpenAnim())
			{
				yield return null;
			}
			// IsDownloading turns false once the screen has run the updater and cleared its
			// delegate.
			while (downloadUI != null && downloadUI.IsDownloading())
			{
				yield return null;
			}
			// Keeps the finished gauge on screen for one second before DispOff.
			yield return new WaitForSeconds(1f);
			if (downloadUI != null)
			{
				downloadUI.DispOff();
				downloadUI = null;
			}
		}
	}
}
