using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// プレハブのリソース入れ替え情報
/// </summary>
/// <remarks>
/// Sits on a prefab that is not kept in the app: it names, per sprite and per label, the sprite,
/// blink texture and font to load in place of the ones the prefab was made with. nguiObject hands
/// it to uiUtil.SetResources after instancing and then removes it.
/// </remarks>
public class EarthUIResSetter : MonoBehaviour
{
	/// <summary>
	/// スプライトのリソース情報
	/// </summary>
	[System.Serializable]
	public class SpriteInfo
	{
		public EarthUISprite ui;
		public string spriteName;
		public string blinkName;
	}

	/// <summary>
	/// ラベルのリソース情報
	/// </summary>
	[System.Serializable]
	public class LabelInfo
	{
		public EarthUILabel ui;
		public string fontName;
		public bool trueType;
	}

	[SerializeField]
	private List<SpriteInfo> m_spriteInfo = null;

	[SerializeField]
	private List<LabelInfo> m_labelInfo = null;

	/// <summary>
	/// スプライト情報の取得
	/// </summary>
	public List<SpriteInfo> GetSpriteInfo()
	{
		return m_spriteInfo;
	}

	/// <summary>
	/// ラベル情報の取得
	/// </summary>
	public List<LabelInfo> GetLabelInfo()
	{
		return m_labelInfo;
	}

	/// <summary>
	/// 設定し終えたので情報ごと破棄
	/// </summary>
	public void Destroy()
	{
		m_spriteInfo = null;
		m_labelInfo = null;
		Object.Destroy(this);
	}
}
