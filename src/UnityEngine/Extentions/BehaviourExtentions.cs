using UnityEngine;

namespace UnityEngine.Extentions
{
	/// <summary>
	/// Behavior の拡張メソッド
	/// </summary>
	public static class BehaviourExtentions
	{
		/// <summary>
		/// enabled を ON/OFF する
		/// nullの場合は処理を行わない
		/// </summary>
		public static void SafeSetEnable(this Behaviour self, bool flag)
		{
			// Unity's == also treats destroyed components as null, so these calls skip them too.
			if (self == null) {
				return;
			}

			self.enabled = flag;
		}
	
	}
}
