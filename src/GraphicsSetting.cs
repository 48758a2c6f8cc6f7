/*
 * Groups graphics quality switches into a value struct. GetDataByModel returns a struct filled
 * with the constructor's fixed defaults.
 */
using UnityEngine;

/// <summary>
/// グラフィック設定.
/// </summary>
public class GraphicsSetting
{
    /// <summary>
    /// 一部効果のオンオフ.
    /// </summary>
    public struct Data
    {
        /// <summary>
        /// Sets every field to a constant, reserved ones included, so no field of the struct is
        /// left unassigned when the constructor returns.
        /// </summary>
        public Data(int /*OSにより変更前提で*/ data)
        {
            /// 最重要効果(仰角低めが望ましい).
            useSSAO = false;

            /// オブジェクトの影を有効にする.
            objectShadow = true;

            /// キャラクタのセルフシャドウ有効（ハードシャドウを設定)
            hardShadow = true;

            /// キャラクタのシャドウ影響を受ける.
            charaReceiveShadow = false;

            /// 2=表裏、1=上、0=オフ
            seaBump = 2; /*水面のノーマルマップ*/

            /// 海上部の浅瀬表現.
            seaShoal = true; /*浅瀬オン*/

            /// 縁取り。.
            rim = true;

            /// 雲のレイヤー描画数. 2,3,4.
            cloudCount = 2;

            /// 高いほど高密度.
            terrainObjDensity = 7;

            // 将来を見据えた予約変数
            // int.
            revi00 = 0;
            // The reserved slots are zeroed only so that the struct is fully assigned.
            revi01 = 0;
            revi02 = 0;
            revi03 = 0;
            // float.
            revf00 = 0.0f;
            revf01 = 0.0f;
            revf02 = 0.0f;
            revf03 = 0.0f;
        }

        /// 最重要効果(仰角低めが望ましい）.
        public bool useSSAO;
        /// オブジェクトに当たる影.
        public bool objectShadow;

        /// キャラクタのセルフシャドウ有効（ハードシャドウを設定）.
        public bool hardShadow;

        /// キャラクタのシャドウ影響を受ける.
        public bool charaReceiveShadow;

        /// 2=表裏、1=上、0=オフ.
        public int seaBump;

        /// 海上部の浅瀬表現.
        public bool seaShoal;

        /// 縁取り.
        public bool rim;

        /// 雲のレイヤー描画数. 2,3,4
        public int cloudCount;

        /// 高いほど高密度.
        public int terrainObjDensity;


        // 将来を見据えた予約変数.
        /// 描画距離（島形態）.
        public int revi00;
        /// 描画距離（島オブジェクト）.
        public int revi01;
        /// <summary>
        /// revi02, revi03 and the four revf fields have no meaning in the code shown and always
        /// start at zero.
        /// </summary>
        public int revi02;
        public int revi03;
        public float revf00;
        public float revf01;
        public float revf02;
        public float revf03;
    };

    /// <summary>
    /// OSにより変更前提で.
    /// </summary>
    /// <returns></returns>
    public static Data GetDataByModel()
    {
        // Every value comes from the constructor. Callers therefore get SSAO off, object and hard
        // shadows on, character shadow receiving off, seaBump 2, shoal and rim on, 2 cloud layers
        // and density 7.
        Data r = new Data(0);

        // Data is a struct, so the caller gets its own copy and changes to it stay local.
        return r;
    }
}
