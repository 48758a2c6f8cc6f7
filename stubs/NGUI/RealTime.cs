// Stand-in for the NGUI widget kit: RealTime, time that runs on when the game's time scale is 0.
using UnityEngine;

/// <summary>
/// Unscaled time. A pause (Time.timeScale 0) stops Time.deltaTime, not this.
/// </summary>
public static class RealTime
{
	public static float time
	{
		get { return Time.realtimeSinceStartup; }
	}

	public static float deltaTime
	{
		get { return Time.unscaledDeltaTime; }
	}
}
