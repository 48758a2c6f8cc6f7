/*
 * Provides an assertion hook whose calls the compiler keeps only when EARTH_LOG is defined.
 */
using UnityEngine;
using System.Diagnostics;

namespace Earth
{
	public static class LuaAssertion
	{
		[Conditional("EARTH_LOG")]
		public static void Assert(bool isTrue, string msg = null)
		{
			if (isTrue == false) {
			}
		}

	}
}
