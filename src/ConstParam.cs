/*
 * Fixed terrain settings shared across the app: height bit depth, LOD thresholds for trees and
 * bump maps, sea-level placement, file name formats and the base Earth radius of 100 that
 * AppConstParam scales against.
 */
using UnityEngine;

public static class ConstParam
{
	public const int NUM_OF_BIT_OF_BYTE = 8;
    public static readonly int TERRAIN_BIT_NUM	 = 16;	// テライヤーのビット数	ハイト差なし：8　還流：16
	public static readonly float TERRAIN_GENERATE_PRIORITY_MAX = 60000.0f;	// テライヤー分割時のプライオリティ最大値
	public static readonly float TERRAIN_TREE_SIZE_FACTOR = 10.0f;	// テライヤー上の木のサイズ調整係数	// 木のサイズの倍率
	public static readonly int TERRAIN_OBJECT_ACTIVE_LOD_LEVEL = 1;		// テライヤー上の木を表示開始するLODレベル
	public static readonly int TERRAIN_TREE_DRAW_LOD_LEVEL = 2;			// テライヤー上の木をインポスター化表示するLODレベル	// 木を板にするレベル 1でやめる
	public static readonly float TERRAIN_TREE_DRAW_SQRDISTANCE = 4500.0f;	// テライヤー上の木を表示する距離で表示開始するLOD変更タイミングを調整	// 木の表示距離
	public static readonly int TERRAIN_BUMPMAP_APPLY_LOD_LEVEL = 4;		// テライヤー上のバンプマッピングを適応するLODレベル	// バンプマッピングをする最小LOD
	public static readonly float TERRAIN_SEALEVEL_VALUE = 0.5f;		// テライヤー海面をハイトマップ上で定義しなおした値	// ハイメットマップで定義した0m
	public static readonly float TERRAIN_IGUNORE_HEIGHT_VALUE = 0.45f;	// 周囲の地形とすこしの差であれば周囲の地形に合わせる（海とその他の地域の間の丸み調整用）

	public static readonly string TERRAIN_SPLATMAP_TAG = "a";	// 地形マテリアルバリエーション指定保存用画像ファイル名タグ
	public static readonly string TERRAIN_UVAT_TAG = "u";	// 地形マテリアルバリエーション指定保存用画像ファイル名タグ
	public static readonly string TERRAIN_BAKETEXTURE_TAG = "b";	// 地形マテリアルバリエーション指定保存用画像ファイル名タグ
	/// <summary>
	/// ("path/", "jp", 2, 5, 12, ".bin") gives "path/jp_l2_005_012.bin"; the FILENAME variant skips
	/// {0} and {5}, so the same arguments fit both.
	/// </summary>
	public static readonly string TERRAIN_HEIGHTMAP_FILEPATH_FORMAT = "{0}{1}_l{2}_{3:000}_{4:000}{5}";
	public static readonly string TERRAIN_HEIGHTMAP_FILENAME_FORMAT = "{1}_l{2}_{3:000}_{4:000}";
	/// <summary>
	/// {3} takes a tag such as "a" and {4} a two-digit index: ("dir", "jp", 2, "a", 3, 5, 12,
	/// ".png") gives "dir/jp_l2_a03_005_012.png".
	/// </summary>
	public static readonly string TERRAIN_TEXTURE_FILEPATH_FORMAT = "{0}/{1}_l{2}_{3}{4:00}_{5:000}_{6:000}{7}";
	public static readonly string TERRAIN_TEXTURE_FILENAME_FORMAT = "{1}_l{2}_{3}{4:00}_{5:000}_{6:000}";
	
	// テライヤーの地球の半径
	public static float EARTH_RADIUS
	{
		get { return 100.0f; }
	}

	// テライヤー隆起の最小サイズ
	public static float TERRAIN_MIN_HEIGHT_RAW
	{
		// With 16 bits this is -65535 * 0.5 = -32767.5, placing sea level at the middle of the raw
		// range.
		get { return -AppTerrainUtil.GetBitMaxValue(TERRAIN_BIT_NUM) * TERRAIN_SEALEVEL_VALUE; }
	}
}
