using UnityEngine;

//作業完了後のアイテムのデータを管理するクラス
//このスクリプトをつけるオブジェクトは作物のオブジェクトと
//作物の子になる「作業完了後の花びら」を表示するオブジェクト、
//作業完了後のアイテムを作成するオブジェクト、作業完了後のアイテムのオブジェクト（Title）に必要
public class BaseCompletedItemData : MonoBehaviour
{
    //エフェクト管理スクリプトをつける
    public nguiObject effectObject;
}
