/*
 * Holds the per-file state shared by every request for one path: the open AssetBundle and its
 * reference count, or the loaded text or WWW, plus the per-name asset entries and every object
 * handed out, so that they can be destroyed together.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// ExternalMngが管理する１ファイル分の情報。パスごとに１つ作られ、そのファイルへの全リクエストで共有される。
/// </summary>
public class ExternalFile
{
	/// <summary>相対パス（ExternalMngの辞書のキー）</summary>
	public string path;
	/// <summary>実際に開くパス</summary>
	public string fullpath;
	public int size;
	public bool loading;
	/// <summary>読み込み方法（AssetBundle / テキスト / WWW）</summary>
	public eLOAD_MODE loadMode;

	/// <summary>開いているAssetBundle</summary>
	public AssetBundle ab;
	/// <summary>AssetBundleを参照しているリクエストの数。０でAssetBundleを閉じる</summary>
	public int countReferAssetBundle;
	/// <summary>最後のアンロードで読み込んだオブジェクトも破棄するか</summary>
	public bool isDeleteInstances;

	/// <summary>テキストファイルの内容</summary>
	public string text;
	/// <summary>特殊ファイルを読むWWW</summary>
	public WWW www;

	/// <summary>アセット名ごとの情報</summary>
	public Dictionary<string, ExternalAsset> assets;
	/// <summary>渡したオブジェクト全て（ファイル解放時にまとめて破棄する）</summary>
	public List<Object> assetList;
}
