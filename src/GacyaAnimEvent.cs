/*
 * Receives box animation events: EventOpen passes the open moment to GacyaMng and EventLanding
 * plays the landing sound; both ignore their int argument.
 */
using UnityEngine;

// 箱アニメーションのキャラクター状態が変化したときAnimEventを使うとここへ
public class GacyaAnimEvent : MonoBehaviour
{
    //-----------------------------------------------------------------------------
    // 箱アニメーション完了のタイミング
    //-----------------------------------------------------------------------------
    public void EventOpen(int param)
    {
        SingletonMonoBehaviour<GacyaMng>.instance.OnEventOpen();
    }

    //-----------------------------------------------------------------------------
    // 落下地点：箱の着地時SE
    //-----------------------------------------------------------------------------
    public void EventLanding(int param)
    {
        SingletonMonoBehaviour<SoundMng>.instance.PlaySE("GACYA_LAND_BOX", -1f, -1f);
    }
}
