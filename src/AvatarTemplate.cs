using UnityEngine;

/// <summary>
/// アバターモデル作成に必要な情報
/// </summary>
public class AvatarTemplate{
    /// <summary>
    /// Single row of five template descriptors. Callers index it as [0,0] and [0,3], so reordering
    /// or removing entries changes which template a fallback avatar gets. Each equipment array
    /// holds seven IDs in slot order: main, sub, head, upper, lower, decoration 1, decoration 2,
    /// the order CreateAvatarInfo reads them back by slot index.
    /// </summary>
    public static readonly AvatarBase.DESC[,] debugAvatarModelDescArr = new AvatarBase.DESC[,]{
            {
                new AvatarBase.DESC(
					"plb_0000",	// 性別
					1,				// タイプ
                    0,              // スキンカラー
                    3,              // 髪カラー
                    7,              // 目カラー
                    7,
                    4,
                    new string[]{
						"ITME0004",    // メイン
						"ITME1002",	    // サブ
						"ITME9003",	    // 頭
						"ITME1086",	    // 上
						"ITME1112",	    // 下
						"ITME9006",    // 飾り1
						"ITME9006"    	// 飾り2
					},
					false),
					new AvatarBase.DESC(
					"plb_0000",	// 性別
					1,				// タイプ
					0,				// スキンカラー
					5,				// 髪カラー
					1,				// 目カラー
					0,
					3,
					new string[]{
						 "ITME0033",   	// メイン
                        "ITME1003",	    // サブ
						"ITME1018",	    // 頭
						"ITME1032",	    // 上
						"ITME1046",	    // 下
						"ITME9006",    // 飾り1
						"ITME9006"    // 飾り2
					},
					false),
					new AvatarBase.DESC(
					"plg_0000",	// 性別
					2,				// タイプ
					0,				// スキンカラー
					0,              // 髪カラー
                    2,              // 目カラー
                    2,
                    4,
					new string[]{
                        "ITME0169",    // メイン
                        "ITME1002",	    // サブ
						"ITME1063",	    // 頭
						"ITME1089",	    // 上
						"ITME1115",	    // 下
						"ITME9006",    // 飾り1
						"ITME9006"    // 飾り2
						},
					false),
					new AvatarBase.DESC(
					"plg_0000",	// 性別
					2,				// タイプ
					0,				// スキンカラー
					1,				// 髪カラー
					1,				// 目カラー
					5,
					5,
						new string[]{
						 "ITME0077",   	// メイン
                        "ITME1001",	    // サブ
						"ITME9003",	    // 頭
						"ITME1090",	    // 上
						"ITME1116",	    // 下
						"ITME9006",    // 飾り1
						"ITME9006"    // 飾り2
					},
					false),
					new AvatarBase.DESC(
					"plb_0000",	// 性別
					1,				// タイプ
                    2,              // スキンカラー
                    1,              // 髪カラー
                    0,              // 目カラー
                    1,
                    2,
					new string[]{
						"ITME0029",    // メイン
						"ITME1014",	    // サブ
						"ITME1023",	    // 頭
						"ITME1037",	    // 上
						"ITME1051",	    // 下
						"ITME9006",    // 飾り1
						"ITME9006"    // 飾り2
					},
					false
				)
            }
    };
}
