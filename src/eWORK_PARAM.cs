/// <summary>
/// 装備パラメータ
/// </summary>
public enum eWORK_PARAM
{
    /// <summary>
    /// NONE is zero so an unset parameter reads as none; real stats start at 1.
    /// </summary>
    NONE = 0,

    HP,       // HP
    MP,       // MP
    STR,
    VIT,
    AGI,
    DEX,
    MATK,     // 攻撃力
    MHEAL,    // 魔法力

    CRI,      // クリ率
    MAXHP,    // HP MAX
    MAXMP,    // MP MAX

    SUPATK,   // 物攻増加( 未使用 )
    SUPDEF,   // 物防増加( 未使用 )
    SUPMATK,  // 魔攻増加( 未使用 )
    SUPMDEF,  // 魔防増加( 未使用 )

    HIT,    // 命中
    REFATK, // 攻撃力減
    ABSATK, // 攻撃力無効
    REFMATK,// 魔攻減
    ABSMATK,// 魔攻無効
    GUARD,  // ガード補正
    RECAST, // リキャスト延長
    CRI_AVOID, //クリティカル回避
    AVOID,  //せんざい回避
    ITEMPOW,//アイテム効果
    SUPBATK, // 物理無効状態へ突入させる成功率
    SUPBDEF, // 物理成功状態へ突入させる成功を防ぐ率
    PHYSGAUSE,//物理状態異常に対する成功率
    MAGIGAUSE,//魔法状態異常に対する成功率

    ATKADD, //攻撃力増加
    DEFADD, //防御力増加
    ITEMUSE,//アイテム置き換え
    LUCK,//Perfect状態への移行を防ぐ
    /// <summary>
    /// 拡張用枠 新規に値を追加したい場合はこっちに。
	/// </summary>
	NOUSE34,
	NOUSE35,
	NOUSE36,
	NOUSE37,
	NOUSE38,
	NOUSE39,

    /// <summary>
    /// 最大数
    /// </summary>
    NUM

};
