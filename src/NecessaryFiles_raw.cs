/// <summary>
/// 必要ファイル定義調査エンティティ.
/// </summary>
public class NecessaryFiles_raw
{
	public string	path;		//!< ファイルパス.
	public long		version;	//!< バージョン.
}
