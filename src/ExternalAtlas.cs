using UnityEngine;

/// <summary>
/// スプライトのアトラスを持つAssetBundle。テクスチャとスプライトはアトラスごとに一度だけ読み込まれ、
/// リクエストごとに名前で検索される。
/// </summary>
public class ExternalAtlas : ExternalFile
{
	/// <summary>アトラスのテクスチャ</summary>
	public Object texture;
	/// <summary>アトラス内の全スプライト</summary>
	public Object[] sprites;
}
