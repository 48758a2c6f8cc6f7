/*
 * Turns every renderer in an array on or off at once, and does nothing for a null array.
 */
using UnityEngine;

/// <summary>
/// 雑多な補助
/// </summary>
public static class Utility
{
	/// <summary>
	/// レンダラーをまとめて有効・無効にする(null は飛ばす)
	/// </summary>
	public static void Enabled(Renderer[] renderers, bool enabled)
	{
		if (renderers == null)
		{
			return;
		}
		for (int i = 0; i < renderers.Length; ++i)
		{
			// Null entries are skipped, and the loop carries on with the rest.
			if (renderers[i] != null)
			{
				renderers[i].enabled = enabled;
			}
		}
	}
}
