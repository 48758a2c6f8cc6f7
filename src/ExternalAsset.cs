using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// ファイル内の１アセット。同じアセットへのリクエストをまとめ、読み込んだオブジェクトを共有する。
/// </summary>
public class ExternalAsset
{
	/// <summary>アセット名（空なら mainAsset）</summary>
	public string name;
	/// <summary>読み込んだオブジェクト</summary>
	public Object asset;
	/// <summary>このアセットへのリクエスト。０になるとアセット情報を削除する</summary>
	public List<ExternalRequest> requests;
}
