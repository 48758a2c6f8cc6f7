/// <summary>
/// マルチプレイのプロトコルID (MultiPlayMng.CreateProtocol の pid)
/// 受け側は euiMulti が同じ文字列で振り分ける
/// HC:親機→子機 CH:子機→親機 CC:子機→子機
/// </summary>
public static class PROTOCOLKEY
{
	/// <summary>
	/// Each value is spelt exactly as its constant name, so a key seen in traffic or logs maps
	/// straight back to its constant.
	/// </summary>
	public const string HC_MULTI_START				= "HC_MULTI_START";
	public const string HC_MULTI_BEGINENCOUNTER		= "HC_MULTI_BEGINENCOUNTER";
	public const string HC_MULTI_ENDENCOUNTER		= "HC_MULTI_ENDENCOUNTER";
	public const string HC_MULTI_GOAL				= "HC_MULTI_GOAL";
	public const string HC_MULTI_GETINCENTIVE		= "HC_MULTI_GETINCENTIVE";
	public const string HC_FORCE_END_MULTI			= "HC_FORCE_END_MULTI";
	/// <summary>
	/// This is the only child-to-parent key; both child-to-child keys follow.
	/// </summary>
	public const string CH_MULTI_BEGIN_REQUEST		= "CH_MULTI_BEGIN_REQUEST";
	public const string CC_PLAYER_TREASUREBOX		= "CC_PLAYER_TREASUREBOX";
	public const string CC_PLAYER_CHANGE_OFF		= "CC_PLAYER_CHANGE_OFF";
}
