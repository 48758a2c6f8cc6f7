/*
 * Transform and GameObject helpers that tolerate a null target. The active-state queries then
 * return false and the identity resets do nothing. SetSprite forwards to uiUtil.SetSprite.
 */
using UnityEngine;

namespace UnityEngine.Extentions
{
	/// <summary>
	/// Transformの拡張メソッド
	/// </summary>
	public static class TransformExtentions
	{
		/// <summary>
		/// ActiveSelfの状態を返す
		/// </summary>
		public static bool ActiveSelf(this Transform self)
		{
			if(self == null){
				return false;
			}
			return self.gameObject.activeSelf;
		}

		/// <summary>
		/// ActiveInHierarchyの状態を返す
		/// </summary>
		public static bool ActiveInHierarchy(this Transform self)
		{
			if(self == null){
				return false;
			}
			return self.gameObject.activeInHierarchy;
		}

		/// <summary>
		/// 移動，回転，スケールの初期化を一括で行う
		/// </summary>
		public static void SetIdentity(this Transform self)
		{
			if (self == null) {
				return;
			}
			// Resets the local position to the origin, the scale to one and the rotation to
			// identity, all relative to the parent.
			self.localPosition = Vector3.zero;
			self.localScale    = Vector3.one;
			self.localRotation = Quaternion.identity;
		}

		/// <summary>
		/// スプライトを設定する（uiUtil.SetSprite）
		/// </summary>
		public static void SetSprite(this Transform self, string spriteName)
		{
			uiUtil.SetSprite(self, spriteName);
		}

		public static void SetTransformIdentity(this GameObject self)
		{
			if (self == null) {
				return;
			}
			self.transform.SetIdentity();
		}
	}
}
