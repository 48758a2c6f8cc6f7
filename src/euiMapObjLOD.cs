/*
 * Decides whether a map label should be displayed, from the earth camera's LOD level, elevation
 * and zoom. UpdateInfo caches those values and a visibility distance. CheckDisp reads that cache,
 * so UpdateInfo has to run first each time the camera may have changed.
 */
using UnityEngine;

/// <summary>
/// マップ上のオブジェクトのLOD
/// </summary>
public class euiMapObjLOD
{
    int m_lod;
    float m_camElevation;
    float m_camFactor;
    float m_distance;

    public euiMapObjLOD()
    {
    }

    public void UpdateInfo()
    {
        m_lod = SingletonMonoBehaviour<earthUI>.instance.GetLodLevel();
        m_camElevation = SingletonMonoBehaviour<earthUI>.instance.getElevation();

        // 角度の大きさから距離の参照割合を決める
        m_camFactor = Mathf.Max(0f, m_camElevation - 50f) / (90f - 30f);

        // カメラから見える位置は画面端と画面端とカメラで三角を作る
        // 今回の場合 tan = 対辺 / 隣辺
        // 角度aで隣辺がdだとしたら、対辺h は tan=h/d より tan*d=h
        float max_dolly = SingletonMonoBehaviour<earthUI>.instance.CAM_DOLLY_MAX;
        // ズームの割合
        float now_dolly = Mathf.Max(0.03f, SingletonMonoBehaviour<earthUI>.instance.nowCameraDolly01);

        // カメラの角度で数値を調整
        float camera_correction = (1f - m_camFactor) * 2f;

        // The camera factor is max(0, elevation - 50) / 60. At elevation 80 the factor is 0.5, the
        // correction is 1, and the distance equals max_dolly * zoom. At elevation 50 or below the
        // correction is 2. Zoom is floored at 0.03, so the distance never collapses to zero from
        // zoom alone.
        m_distance = max_dolly * now_dolly * camera_correction;
    }

    public bool CheckIconLOD(euiMapObj objUI)
    {
        if (objUI == null)
        {
            return false;
        }

        // The icon level is exactly one LOD level below the object's lodMin. It passes CheckDisp
        // even though it lies outside lodMin..lodMax.
        return (m_lod == objUI.lodMin - 1);
    }

    public bool CheckDisp(euiMapObj objUI)
    {
        if (objUI == null)
        {
            return false;
        }

        // 表示しないと判断できるなら、もう手遅れなので、さよなら。。
        if (!objUI.IsDisp())
        {
            return false;
        }

        // アイコンのときはしてたら抜ける（そのままでOK）
        if (CheckIconLOD(objUI))
        {
        }
        // アイコン以外で範囲外は駄目
        else if (m_lod < objUI.lodMin || objUI.lodMax < m_lod)
        {
            return false;
        }

        // オブジェクト位置
        Transform objTrans = objUI.objTrans;
        if (objTrans == null)
        {
            return false;
        }

        // 真上の角度なら、距離確認は不要
        if (m_camFactor == 0f)
        {
            // The factor is zero whenever elevation is 50 or below, so every object that passes
            // the LOD checks is shown without any distance test.
            return true;
        }

        // オブジェクトがカメラ距離の範囲内ならOK
        float dist = Vector3.Distance(AppTerrainUtil.camPos, objTrans.position);

        // Measures from the terrain camera position to the unit's label offset transform.
        return dist < m_distance;
    }
}
