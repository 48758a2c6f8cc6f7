/*
 * Serializable per-item name, position, eular, scale and offset values for gacha results, kept in
 * a ScriptableObject asset.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

//-----------------------------------------------------------
// @brief   ガチャ結果用のオフセット情報
//-----------------------------------------------------------
[Serializable]
public class ItemOffset
{
    public String name;
    public Vector3 position;
    public Vector3 eular;
    public Vector3 scale;
    public Vector3 offset;

    //-----------------------------------------------------------
    // @brief   コンストラクタ
    //-----------------------------------------------------------
    public ItemOffset()
    {

    }
}

//-----------------------------------------------------------
// @brief   ガチャ結果用のScriptableObject
//-----------------------------------------------------------
public class GacyaItemOffset : ScriptableObject
{
    /// <summary>
    /// A new instance starts with 22 null slots, and data saved in the asset replaces this array
    /// when it loads; uniqueItems grows as needed.
    /// </summary>
    public ItemOffset[] items = new ItemOffset[22];
    public List<ItemOffset> uniqueItems = new List<ItemOffset>();

    //-----------------------------------------------------------
    // @brief   コンストラクタ
    //-----------------------------------------------------------
    public GacyaItemOffset()
    {

    }
}
