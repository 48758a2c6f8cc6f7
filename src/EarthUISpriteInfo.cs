/*
 * Holds the display settings for one sprite: its type, four border widths, the packed file and
 * atlas names, and a mask flag. Every setter raises isChanged only when the value actually
 * changes. EarthUISpriteInfoMng fills these through the setters when loading and reads them back
 * when saving. Copy and Duplicate move the fields directly and do not touch isChanged.
 */
using UnityEngine;
using Earth.Util.Extentions;

[System.Serializable]
/// <summary>
/// スプライトに対するインフォシート
/// </summary>
public class EarthUISpriteInfo : EarthUIInfo
{
	public enum eType {
		Simple,			// シンプル
		Window,			// ウィンドウ
		WindowRepeat,	// ウィンドウ（繰り返し）
	}
	
	private eType m_spriteType = eType.Simple;

	private int   m_borderLeft   = 0;
	private int   m_borderRight  = 0;
	private int   m_borderTop    = 0;
	private int   m_borderBottom = 0;
	// ファイル名
	private string m_fileName;
	// アトラス名
	private string m_atlasName;

	// マスクを使用しているか？
	private bool m_hasMask	= false;

	/// <summary>
	/// インフォシート情報破棄
	/// </summary>
	public override void Clear()
	{
		base.Clear();

		// Resetting through the setters raises isChanged only where a value was not already the
		// default.
		spriteType = eType.Simple;
		SetBorder(0, 0, 0, 0);
	}

	//--------------------------------------------------------------
	//! @brief 	プロパティ操作
	//--------------------------------------------------------------
	public eType spriteType {
		get { return m_spriteType; }
		set {
			if (m_spriteType != value) {
				m_spriteType = value;
				isChanged = true;
			}
		}
	}

	public int   borderLeft {
		get { return m_borderLeft; }
		set {
			if (m_borderLeft != value) {
				m_borderLeft = value;
				isChanged = true;
			}
		}
	}	

	public int   borderRight {
		get { return m_borderRight; }
		set {
			if (m_borderRight != value) {
				m_borderRight = value;
				isChanged = true;
			}
		}
	}	

	public int   borderTop {
		get { return m_borderTop; }
		set {
			if (m_borderTop != value) {
				m_borderTop = value;
				isChanged = true;
			}
		}
	}	

	public int   borderBottom {
		get { return m_borderBottom; }
		set {
			if (m_borderBottom != value) {
				m_borderBottom = value;
				isChanged = true;
			}
		}
	}	

	public bool hasBorder {
		// Any non-zero side, negative values included, makes the OR non-zero, so borders 0,0,4,0
		// give true.
		get { return (borderLeft | borderRight | borderTop | borderBottom) != 0; }
	}

	/// <summary>
	/// The arguments come in the order left, bottom, right, top, matching the x, y, z, w order of
	/// border.
	/// </summary>
	public void SetBorder(int left, int bottom, int right, int top) {
		borderLeft = left;
		borderBottom = bottom;
		borderRight = right;
		borderTop = top;
	}
	
	public Vector4 border {
		get {
			return new Vector4(
				(float)borderLeft, 
				(float)borderBottom, 
				(float)borderRight, 
				(float)borderTop);
		}
	}

	public string fileName {
		get { return m_fileName; }
		set {
			// A change between null and "" is ignored and keeps the old value, so null stays null
			// when "" is assigned.
			if (m_fileName != value) {
				// 以下の条件でのみフラグを立てる
				// 以後、トップ側専用となるのでフラグは立てなくて良い
				if (!string.IsNullOrEmpty(m_fileName) || !string.IsNullOrEmpty(value)) {
					m_fileName = value;
					isChanged = true;
				}
			}
		}
	}

	public string atlasName {
		get { return m_atlasName; }
		set {
			if (m_atlasName != value) {
				// 以下の条件でのみフラグを立てる
				// 以後、トップ側専用となるのでフラグは立てなくて良い
				if(!string.IsNullOrEmpty(m_atlasName) || !string.IsNullOrEmpty(value)){
					m_atlasName = value;
					isChanged = true;
				}
			}
		}
	}

	public bool packed {
		get {
			// A sprite counts as packed whenever it names an atlas, and UpdateAtlasInfo groups
			// sprites by this.
			return !string.IsNullOrEmpty(m_atlasName);
		}
	}

	public bool hasMask {
		get { return m_hasMask; }
		set {
			if (m_hasMask != value) {
				m_hasMask = value;
				isChanged = true;
			}
		}
	}

	/// <summary>
	/// 複製を作成
	/// </summary>
	public EarthUISpriteInfo Duplicate()
	{
		EarthUISpriteInfo info = new EarthUISpriteInfo();
		info.Copy(this);
		return info;
	}

	/// <summary>
	/// 情報をコピー
	/// </summary>
	public void Copy(EarthUISpriteInfo info)
	{
		// Only the fields declared here are copied, straight into the backing fields, so isChanged
		// on this object stays as it was.
		m_spriteType = info.m_spriteType;
		m_borderLeft = info.m_borderLeft;
		m_borderBottom = info.m_borderBottom;
		m_borderRight = info.m_borderRight;
		m_borderTop = info.m_borderTop;
		m_fileName = info.m_fileName;
		m_atlasName = info.m_atlasName;
		m_hasMask = info.m_hasMask;
	}
}
