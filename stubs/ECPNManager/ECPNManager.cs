// Stand-in for ECPNManager (the Easy Cross-Platform Notifications plugin): a device without push.
// The token request answers at once with an empty token, which NotificationMng keeps out of the
// saved data; unregistering answers the same way.
using System;
using UnityEngine;

public class ECPNManager : MonoBehaviour
{
	public void RequestDeviceToken(Action<string> callback)
	{
		if(callback != null)
		{
			callback(string.Empty);
		}
	}

	public void RequestUnregisterDevice(Action<string> callback)
	{
		if(callback != null)
		{
			callback(string.Empty);
		}
	}
}
