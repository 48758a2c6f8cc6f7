/// <summary>
/// 装飾文字（文字を絵にしたスプライト）
/// </summary>
/// <remarks>
/// Decorated captions are sprites rather than label text. Their sprite names are built from the
/// category's file name and the caption's id: "fontdeco_" + category (lower case) + "_" + id, e.g.
/// BattleMenuPage and "P00" give "fontdeco_battlemenupage_P00".
/// </remarks>
public static class FontDecoration
{
	/// <summary>
	/// 装飾文字のカテゴリー（ファイル名）
	/// </summary>
	public enum CategoryFileName
	{
		BattleMenuPage,	// バトルメニュー
	}

	/// <summary>
	/// 装飾文字のスプライト名を取得
	/// </summary>
	public static string GetSpriteName(CategoryFileName category, string id)
	{
		return "fontdeco_" + category.ToString().ToLowerInvariant() + "_" + id;
	}
}
