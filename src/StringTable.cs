/// <summary>
/// メッセージID.
/// </summary>
public static class StringTable
{
	/// <summary>
	/// Message ids by name; each is looked up in the message files (msgMng) like any other id.
	/// </summary>
	public static class ID
	{
		public const string SYS_MENU_TOP_0010 = "SYS_MENU_TOP_0010";
		public const string SYS_TITLE_LEGAL = "SYS_TITLE_LEGAL";
		public const string SYS_MENU_INFO_0002 = "SYS_MENU_INFO_0002";
		public const string SYS_MENU_INFO_0003 = "SYS_MENU_INFO_0003";
	}
}
