using UnityEngine;

//エフェクトのデータを管理するクラス
[System.Serializable]
public class effectData
{
    //エフェクトの親になるゲームオブジェクトを登録
    public GameObject parent;
    //エフェクトのプレハブ
    public Object prefab;
}
