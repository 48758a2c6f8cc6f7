/*
 * Keeps references to the main camera and to every WebViewObject in the scene, and hides and
 * restores those WebViews around UI that must show above them. Update rebuilds webViews each frame
 * from a scene search. DispOffWebView copies them into a hidden list and starts a coroutine that
 * makes them invisible and clears its handle at the end of the frame. DispWebView makes the hidden
 * list visible again and empties it.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// シーンに常駐するコンポーネントへの参照（メインカメラ、表示中のWebView）。
/// WebViewはUIの上に描かれるので、ダイアログを出す間は DispOffWebView で隠し、閉じたら DispWebView で戻す。
/// </summary>
public class StaticComponentMng : SingletonMonoBehaviour<StaticComponentMng>
{
	private Camera m_mainCamera = null;

	/// <summary>開いているWebView</summary>
	public List<WebViewObject> webViews = new List<WebViewObject>();

	/// <summary>DispOffWebView で隠したWebView</summary>
	private List<WebViewObject> m_hideWebViews = new List<WebViewObject>();

	private Coroutine m_dispOffCoroutine = null;

	/// <summary>メインカメラ（MainCameraタグのカメラ）</summary>
	public Camera mainCamera
	{
		get
		{
			if (m_mainCamera == null)
			{
				// Camera.main is looked up once and cached; a destroyed camera compares equal to
				// null, so the next get looks it up again.
				m_mainCamera = Camera.main;
			}
			return m_mainCamera;
		}
	}

	void Update()
	{
		// 開いているWebViewを集め直す
		webViews.Clear();
		// Because the list is rebuilt every frame, a WebView taken out with RemoveWebView comes
		// back next frame if it still exists.
		Object[] objs = FindObjectsOfType(typeof(WebViewObject));
		for (int i = 0; i < objs.Length; i++)
		{
			WebViewObject webView = objs[i] as WebViewObject;
			if (webView != null)
			{
				webViews.Add(webView);
			}
		}
	}

	/// <summary>
	/// 破棄するWebViewを管理から外す（Destroyの前に呼ぶ）。
	/// </summary>
	public void RemoveWebView(WebViewObject webView)
	{
		webViews.Remove(webView);
		m_hideWebViews.Remove(webView);
	}

	/// <summary>
	/// 開いているWebViewを隠す。隠し終わるまで IsRunningDispOffCoroutine が true。
	/// </summary>
	public void DispOffWebView()
	{
		for (int i = 0; i < webViews.Count; i++)
		{
			if (webViews[i] != null && !m_hideWebViews.Contains(webViews[i]))
			{
				m_hideWebViews.Add(webViews[i]);
			}
		}
		if (m_dispOffCoroutine == null)
		{
			m_dispOffCoroutine = StartCoroutine(CoroutineDispOff());
		}
	}

	private IEnumerator CoroutineDispOff()
	{
		for (int i = 0; i < m_hideWebViews.Count; i++)
		{
			if (m_hideWebViews[i] != null)
			{
				m_hideWebViews[i].SetVisibility(false);
			}
		}
		// 表示が消えるのはフレームの終わり
		yield return new WaitForEndOfFrame();
		m_dispOffCoroutine = null;
	}

	public bool IsRunningDispOffCoroutine()
	{
		return m_dispOffCoroutine != null;
	}

	/// <summary>
	/// DispOffWebView で隠したWebViewを戻す。
	/// </summary>
	public void DispWebView()
	{
		for (int i = 0; i < m_hideWebViews.Count; i++)
		{
			if (m_hideWebViews[i] != null)
			{
				m_hideWebViews[i].SetVisibility(true);
			}
		}
		m_hideWebViews.Clear();
	}
}
