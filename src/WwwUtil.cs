/*
 * Queues HTTP requests and runs them one at a time. The Request methods append entries, Update
 * starts the head entry once, and reqHttp polls it with a timeout and retry. wwwCallBack then
 * passes the result to the entry's own callback and removes the entry, which lets the next one
 * start. The static currentWWW points at the in-flight WWW and is cleared after each attempt and
 * at scene start and end.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class WwwUtil : SingletonMonoBehaviour<WwwUtil>
{
	private class wwwReq
	{
		public bool isWorking;

		public bool isGet = true;

		public string url = string.Empty;

		/// <summary>
		/// Sequence number copied from wwwCount when the request is queued.
		/// </summary>
		public int count;

		public httpDelegate callback;

		public WWWForm form;

		public byte[] data;

		public Hashtable headers;

		public Dictionary<string, string> headerDict;

		/// <summary>
		/// Extra seconds added to the base timeout for this request.
		/// </summary>
		public float timeOfs;
	}

	public delegate void httpDelegate(bool error, WWW www);

	public class ResetableUtil : Resetable
	{
		public override void OnStartScene_Impl()
		{
			currentWWW = null;
		}

		public override void OnEndScene_Impl()
		{
			currentWWW = null;
		}
	}

	public int wwwCount;

	private static float downloadTime;

	public ArrayList wwwReqList = new ArrayList();

	public static WWW currentWWW = null;

	protected override void Awake()
	{
		base.Awake();
		wwwReqList.Clear();
		wwwCount = 0;
	}

	private void Update()
	{
		// Only the head entry runs, and isWorking keeps it from being started again on later
		// frames.
		if (wwwReqList.Count > 0 && !(wwwReqList[0] as wwwReq).isWorking)
		{
			wwwReq req = wwwReqList[0] as wwwReq;
			StartCoroutine(reqHttp(req, wwwCallBack));
			req.isWorking = true;
		}
	}

	private void wwwCallBack(bool error, WWW www)
	{
		// The head is removed only after its callback runs, so Update starts the next request on a
		// later frame.
		if (wwwReqList.Count > 0 && (wwwReqList[0] as wwwReq).isWorking)
		{
			(wwwReqList[0] as wwwReq).callback(error, www);
			wwwReqList.RemoveAt(0);
		}
	}

	private static WWW NewWWWWrapper(wwwReq req)
	{
		WWW result;
		// Precedence is form first, then the header dictionary, then a plain GET when there is no
		// body, otherwise a POST of the raw data.
		if (req.form != null)
		{
			result = new WWW(req.url, req.form);
		}
		else if (req.headerDict != null)
		{
			result = new WWW(req.url, req.data, req.headerDict);
		}
		else if (req.data == null)
		{
			result = new WWW(req.url);
		}
		else
		{
			result = new WWW(req.url, req.data);
		}
		return result;
	}

	private static IEnumerator reqHttp(wwwReq req, httpDelegate func)
	{
		// Allows two attempts in total. A failed first attempt waits 3 seconds and retries, and a
		// second failure reports error=true.
		int retryCount = 1;
		bool retryFlg = true;
		do
		{
			WWW www = NewWWWWrapper(req);
			currentWWW = www;
			float comm_timeout_limit;
			if (SingletonMonoBehaviour<dbVariableMast>.IsInstance())
			{
				comm_timeout_limit = SingletonMonoBehaviour<dbVariableMast>.instance.comm_timeout_seconds;
			}
			else
			{
				comm_timeout_limit = 60f;
			}
			// For example, with no dbVariableMast instance and timeOfs 5, the limit is 60 + 5 = 65
			// seconds.
			comm_timeout_limit += req.timeOfs;
			float requestTime = Time.time;
			bool timedOut = false;
			SingletonMonoBehaviour<WwwUtil>.instance.wwwKick(www);
			yield return 0;
			while (!www.isDone)
			{
				if (Time.time >= requestTime + comm_timeout_limit)
				{
					timedOut = true;
					break;
				}
				yield return null;
			}
			if (!timedOut && www.error == null)
			{
				downloadTime += Time.realtimeSinceStartup - requestTime;
				retryFlg = false;
				func(false, www);
			}
			// After the first attempt the count is 0, so no error is reported yet. After the
			// second it is -1, so a still-pending failure is reported.
			retryCount--;
			if (retryCount < 0 && retryFlg)
			{
				retryFlg = false;
				func(true, www);
			}
			if (retryFlg)
			{
				yield return new WaitForSeconds(3f);
			}
			if (!timedOut)
			{
				www.Dispose();
				www = null;
			}
			currentWWW = null;
		}
		while (retryFlg);
	}

	private void wwwKick(WWW www)
	{
		StartCoroutine(wwwKickCoroutine(www));
	}

	private static IEnumerator wwwKickCoroutine(WWW www)
	{
		yield return www;
	}

	public static void ResetDownloadTime()
	{
		downloadTime = 0f;
	}

	public static float GetDownloadTime()
	{
		// Converts the accumulated total from seconds to milliseconds, so 0.25 becomes 250.
		return downloadTime * 1000f;
	}

	public void RequestGet(string url, httpDelegate callback, Dictionary<string, string> headerDictionary = null, float timeOfs = 0f)
	{
		wwwReq req = new wwwReq();
		req.url = url;
		req.isGet = true;
		req.callback = callback;
		req.isWorking = false;
		req.count = wwwCount;
		req.form = null;
		req.data = null;
		req.headers = null;
		req.headerDict = headerDictionary;
		req.timeOfs = timeOfs;
		wwwCount++;
		wwwReqList.Add(req);
	}

	public void RequestPost(string url, httpDelegate callback, byte[] body, Dictionary<string, string> additioanlHeader = null, float timeOfs = 0f)
	{
		wwwReq req = new wwwReq();
		req.url = url;
		req.isGet = false;
		req.callback = callback;
		req.isWorking = false;
		req.count = wwwCount;
		req.form = null;
		req.data = body;
		req.headers = null;
		req.headerDict = additioanlHeader;
		req.timeOfs = timeOfs;
		wwwCount++;
		wwwReqList.Add(req);
	}

	public void RequestPost(string url, httpDelegate callback, WWWForm form, float timeOfs = 0f)
	{
		wwwReq req = new wwwReq();
		req.url = url;
		req.isGet = false;
		req.callback = callback;
		req.isWorking = false;
		req.count = wwwCount;
		req.form = form;
		req.data = null;
		req.headers = null;
		// The header dictionary is left null here, so NewWWWWrapper chooses the form branch.
		req.timeOfs = timeOfs;
		wwwCount++;
		wwwReqList.Add(req);
	}
}
