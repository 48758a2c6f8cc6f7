/// <summary>
/// 動作しているOSの種類（SystemUtil.os）
/// </summary>
public enum eOSKind
{
	Unkwnown,
	Android,
	iPhone,
	Mac,
	Windows,
	nx,

	/// <summary>
	/// The upper-case aliases share values: ANDROID equals Android, and IPHONE and IOS both equal
	/// iPhone.
	/// </summary>
	ANDROID = Android,
	IPHONE = iPhone,
	IOS = iPhone,
}
