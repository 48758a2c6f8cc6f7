using UnityEngine;

/// <summary>
/// アプリ全体で使うファイル名とパス。
/// </summary>
public static class GlobalVar
{
	/// <summary>APKに同梱された拡張ファイル（メイン）</summary>
	public const string OBB_FILE_NAME_MAIN = "main.obb";
	/// <summary>APKに同梱された拡張ファイル（パッチ）</summary>
	public const string OBB_FILE_NAME_PATCH = "patch.obb";

	/// <summary>
	/// APKのパス。Androidでは Application.dataPath がAPKそのものを指す。
	/// </summary>
	public static string GetApkFilePath()
	{
		return Application.dataPath;
	}

	/// <summary>
	/// 展開先のルート。相対パスをそのまま後ろにつなげるので "/" で終わる。
	/// ExternalUtil.CreateFullpath が読むのと同じ場所。
	/// </summary>
	public static string ExtractPath()
	{
		return SystemUtil.cachePersistenrDataPath + "/";
	}
}
