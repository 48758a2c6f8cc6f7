using Earth.BaseUI;
using UnityEngine;

/// <summary>
/// ゴールド不足ダイアログ
/// </summary>
public class euiBaseGoldFail : euiBaseSimpleObject
{
}
