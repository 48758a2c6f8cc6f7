/// <summary>
/// UIリソースの種類
/// </summary>
/// <remarks>
/// The values are written as numbers into the info sheets (EarthUIResInfo's RTYP) and
/// EarthUIResInfo.GetResInfoCsv indexes a table by them, so they run 0, 1, 2 … without gaps and
/// keep their order.
/// </remarks>
public enum eUIResType
{
	Unknown,			// 不明
	OldAssetBundle,		// 旧アセットバンドル
	Atlas,				// アトラス
	Prefab,				// プレハブ
	Font,				// ダイナミックフォント
	BitmapFont,			// ビットマップフォント
	BitmapFontTexture,	// ビットマップフォントのテクスチャ
	Sprite,				// スプライト
	SpriteMask,			// スプライトのマスク
	SpriteBlink,		// スプライトの明滅テクスチャ
	EffectTexture,		// エフェクトテクスチャ
	Texture,			// テクスチャ
	Animator,			// アニメーター
	Shader,				// シェーダー
	InfoSprite,			// スプライト情報
	InfoRes,			// リソース情報
	InfoPrefab,			// プレハブ情報
	InfoColor,			// カラー情報
}
