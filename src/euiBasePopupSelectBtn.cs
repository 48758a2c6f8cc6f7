/*
 * Wraps the inherited Disp and DispOff by first calling nguiMng.instance.FadeTo at this object's
 * renderQueue.
 */
using Earth.BaseUI;
using UnityEngine;

/// <summary>
/// 口形状などの切り替えパーツ親クラス
/// </summary>
public class euiBasePopupSelectBtn : euiBaseSimpleObject
{
    public void DispAndFade()
    {
        nguiMng.instance.FadeTo(false, renderQueue, 0.01f, 0);
        Disp();
    }

    public void DispOffAndFade()
    {
        nguiMng.instance.FadeTo(false, renderQueue, 0, 0);
        DispOff();
    }
}
