namespace Earth.BattleUI
{
	/// <summary>
	/// 戦闘UIのボタンのSE
	/// </summary>
	public static class SE
	{
		public const string tap_open = "seCOMMAND";		// 開く
		public const string tap_close = "seBACK_MENU";	// 閉じる・戻る
	}
}
