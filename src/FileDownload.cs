/// <summary>
/// ダウンロード・展開するファイルの名前の扱い。
/// </summary>
public static class FileDownload
{
	/// <summary>
	/// アーカイブのエントリー名から展開先の相対パスを得る。
	/// 区切りを "/" にそろえ、先頭の "/" とAPKの "assets/" フォルダを取り除く。
	/// 例: "assets/main.obb" → "main.obb"、"ab/cd.bin" → "ab/cd.bin"
	/// </summary>
	public static string GetTargetFilename(string entryName)
	{
		if (string.IsNullOrEmpty(entryName))
		{
			return entryName;
		}
		string name = entryName.Replace('\\', '/').TrimStart('/');
		if (name.StartsWith("assets/"))
		{
			name = name.Substring("assets/".Length);
		}
		return name;
	}
}
