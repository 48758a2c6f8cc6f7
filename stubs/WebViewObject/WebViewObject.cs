// Stand-in for the unity-webview plugin's WebViewObject (with the game's patches: the error
// callback takes an object, ErrorCallBack): a web view that shows nothing and loads nothing. It
// keeps the callbacks, the last URL, margins and visibility; ErrorCallBack calls the error
// callback as a failed page would.
using System;
using System.Collections.Generic;
using UnityEngine;

public class WebViewObject : MonoBehaviour
{
	private Action<string> callback;
	private Action<object> errorCallback;
	private string url;
	private int left, top, right, bottom;
	private bool visibility;

	public void Init(Action<string> cb = null, Action<object> err = null)
	{
		this.callback = cb;
		this.errorCallback = err;
	}

	public void LoadURL(string url)
	{
		this.url = url;
	}

	public void LoadURL(string url, Dictionary<string, string> postData)
	{
		this.url = url;
	}

	public void EvaluateJS(string js)
	{
	}

	public void SetMargins(int left, int top, int right, int bottom)
	{
		this.left = left;
		this.top = top;
		this.right = right;
		this.bottom = bottom;
	}

	public void SetVisibility(bool v)
	{
		this.visibility = v;
	}

	public bool GetVisibility()
	{
		return this.visibility;
	}

	/// <summary>
	/// Reports a page error to the error callback given to Init, if any.
	/// </summary>
	public void ErrorCallBack()
	{
		if(this.errorCallback != null)
		{
			this.errorCallback(this.url);
		}
	}
}
