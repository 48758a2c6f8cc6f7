// Stand-in for the Crittercism crash-report SDK: reports nothing to a service; a handled
// exception is written to the log.
using System;
using UnityEngine;

public static class Crittercism
{
	public static void Init(string appID)
	{
	}

	public static void SetUserName(string username)
	{
	}

	public static void LogHandledException(Exception e)
	{
		Debug.LogWarning("Crittercism: handled exception: " + e);
	}
}
