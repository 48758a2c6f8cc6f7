/*
 * Tutorial finger pointer built on euiTutorialPointBase from the "Finger_Cursor" prefab.
 * UpdatePoint moves the finger, rotates it when the target lies near the screen bottom, flips it
 * for move animations on the right half, and keeps its label at the negated angle. DispMove starts
 * a coroutine that holds at the start point, slides to the end point, holds there, optionally
 * repeats, and then calls DispOff. m_animMode chooses the clip in PlayFingerAnim and also decides
 * whether UpdatePoint flips the finger.
 */
using UnityEngine;
using System.Collections;

/// <summary>
/// チュートリアル：指先
/// ※チュートリアルポインタ基底クラスから派生
/// </summary>
public class euiTutorialFinger : euiTutorialPointBase
{
    #region 定数

    /// <summary>エフェクトアニメモード</summary>
    public enum eAnimMode { Point, Move1, Move2 }

    /// <summary>指先下判定位置</summary>
    private const float FingerBottom = 96f;

    /// <summary>指先右判定位置</summary>
    private const float FingerRight = 96f;

    /// <summary>指移動待ち</summary>
    private const float FingerMoveSec1 = 0.1f;

    /// <summary>指移動アニメ：前のめり</summary>
    private const float FingerMoveSec2 = 0.75f;

    /// <summary>指移動アニメ：指曲げ</summary>
    private const float FingerMoveSec3 = 0.75f;

    /// <summary>描画パス</summary>
    private const string PathLabel = "Offset/Label";

    #endregion

    #region プライベート変数

    /// <summary>最後に設定した角度</summary>
    private Vector3 m_fingerRot;

    /// <summary>アニメモード</summary>
    private eAnimMode m_animMode;

    #endregion

    #region プロパティ
    /// <summary>プレハブ名</summary>
    protected override string PrefabName { get { return "Finger_Cursor"; } }
    #endregion
    #region メソッド

    /// <summary>
    /// 初期化
    /// </summary>
    protected override void Init()
    {
        // オブジェクト生成
        if (m_obj != null && m_obj.gameObject == null)
        {
            m_obj.Instantiate(m_transform);
            m_obj.transform.localScale = Vector3.one * uiUtil.screenScale;
            uiUtil.InitAnim(m_obj.transform, new string[] {
                                                "idle1",
                                                "idle2",
                                                "Finger_Up",
                                                "Finger_Down"
                                            });
            InitPoint();
        }
    }

    /// <summary>
    /// 指アニメ再生
    /// </summary>
    private void PlayFingerAnim(bool mirror)
    {
        if (m_visible)
        {
            if (m_obj != null && m_obj.transform != null)
            {
                string key = null;
                switch (m_animMode)
                {
                    // In Point mode the mirror flag picks idle2 over idle1. Move1 and Move2 ignore
                    // the flag.
                    case eAnimMode.Point: key = mirror ? "idle2" : "idle1"; break;
                    case eAnimMode.Move1: key = "Finger_Down"; break;
                    case eAnimMode.Move2: key = "Finger_Up"; break;
                }
                uiUtil.PlayAnim(m_obj.transform, key);
            }
        }
        else
        {
            // While not visible no clip is played, and UpdateVisible is called instead.
            UpdateVisible();
        }
    }

    /// <summary>
    /// ポインタ初期化
    /// </summary>
    protected override void InitPoint()
    {
        uiUtil.SetActive(m_obj, false);
        m_fingerRot = Vector3.zero;
        m_animMode = eAnimMode.Point;
    }

    /// <summary>
    /// ポインタ更新
    /// </summary>
    protected override void UpdatePoint(ref Vector3 pos)
    {
        Transform trans = (m_obj == null) ? null : m_obj.transform;
        if (trans != null)
        {
            // 更新時に画面判定
            bool nextRight = IsRight(pos.x);
            bool nextBottom = IsBottom(pos.y);

            // 更新前に右寄せかを確認
            bool rightLast = nextRight;
            if (trans.localPosition != pos)
            {
                rightLast = IsRight(trans.localPosition.x);

                // 移動先画面位置確認
                float euler = (m_animMode == eAnimMode.Point) ? 0f : nextRight ? 180f : 0f;
                float angle = nextBottom ? (nextRight ? -90f : 90f) : 0f;
                if (m_fingerRot.y != euler || m_fingerRot.z != angle)
                {
                    m_fingerRot.y = euler;
                    m_fingerRot.z = angle;
                    trans.localEulerAngles = m_fingerRot;
                    Transform label = trans.FindChild(PathLabel);
                    if (label != null)
                    {
                        // The label gets the negation of the finger's angles, turning it the
                        // opposite way to the finger.
                        label.localEulerAngles = -m_fingerRot;
                    }
                }

                // 座標更新
                trans.localPosition = pos;
            }

            // Point状態は右揃え更新
            if (m_animMode == eAnimMode.Point)
            {
                // The idle clip is replayed when the finger is inactive or the target has crossed
                // x=0, switching between idle1 and idle2.
                if (!uiUtil.IsActive(m_obj) || nextRight != rightLast)
                {
                    PlayFingerAnim(nextRight);
                }
            }
        }
    }

    /// <summary>
    /// 右寄せ判定
    /// </summary>
    private static bool IsRight(float x)
    {
        // x=0 counts as left.
        return 0f < x;
    }

    /// <summary>
    /// 下寄せ判定
    /// </summary>
    private static bool IsBottom(float y)
    {
        // Example: with screenScale 1 and screenBottom -568, any y below -472 counts as bottom.
        return (y < (FingerBottom * uiUtil.screenScale) + uiUtil.screenBottom);
    }

    /// <summary>
    /// 移動演出開始
    /// </summary>
    public void DispMove(float fromW01, float fromH01, float toW01, float toH01, bool repeat)
    {
        // 表示
        m_visible = true;
        // InitPoint hides the object and resets its rotation and mode, so each move starts from
        // Point state.
        InitPoint();

        // Ｗ判定は中央座標から左右に指定するのでスクリーン半サイズ
        const float BaseRate = 2f;
        // Example: with screenWidth 640, fromW01=0.5 gives x=160 and fromW01=-1 gives x=-320.
        float width = uiUtil.screenWidth / BaseRate;
        float height = uiUtil.screenHeight / BaseRate;
        Vector3 pos1 = new Vector3(width * fromW01, height * fromH01);
        Vector3 pos2 = new Vector3(width * toW01, height * toH01);

        StartUpdate(DispMoveCoroutine(pos1, pos2, repeat));
    }

    /// <summary>
    /// 移動演出
    /// </summary>
    private IEnumerator DispMoveCoroutine(Vector3 pos1, Vector3 pos2, bool repeat)
    {
        // 初期化待ち
        while (!isInit)
        {
            yield return null;
        }

        if (m_obj != null && m_obj.transform != null)
        {
            Vector3 pos = pos1;
            float time = 0f;
            int state = 0;

            // アニメ
            m_animMode = eAnimMode.Move1;
            // The mirror flag has no effect in Move1; only Point mode uses it.
            PlayFingerAnim(true);
            // UpdatePoint runs once here to set the rotation for pos1. The loop then writes
            // localPosition directly, so the rotation stays fixed for the rest of the move.
            UpdatePoint(ref pos);
            while (true)
            {
                // The loop exits if the object is unloaded or its transform disappears while
                // moving.
                if (m_obj == null)
                {
                    break;
                }

                if (m_obj.transform == null)
                {
                    break;
                }

                m_obj.transform.localPosition = pos;

                // 初期位置で待ち
                if (state == 0)
                {
                    // State 0 holds pos1 for 0.1 s, state 1 interpolates over 0.75 s and state 2
                    // holds pos2 for 0.75 s. For example, at time 0.375 in state 1 the finger is
                    // at the midpoint.
                    if (time < FingerMoveSec1)
                    {
                        pos = pos1;
                    }
                    else
                    {
                        state++;
                        time = 0f;
                    }
                }

                // 終点まで移動
                if (state == 1)
                {
                    if (time < FingerMoveSec2)
                    {
                        pos = Vector3.Lerp(pos1, pos2, time / FingerMoveSec2);
                    }
                    else
                    {
                        pos = pos2;
                        state++;
                        time = 0f;
                    }
                }

                // 終点で待ち
                if (state == 2)
                {
                    if (time < FingerMoveSec3)
                    {
                        // time is reset to 0 on the frame the state changes, and states are
                        // checked in order, so this runs once, on the frame state 2 is entered.
                        if (time == 0f)
                        {
                            // アニメ更新
                            m_animMode = eAnimMode.Move2;
                            PlayFingerAnim(true);
                        }
                        pos = pos2;
                    }
                    else
                    {
                        // 繰り返し確認
                        if (!repeat)
                        {
                            // Without repeat, the loop ends after the hold at pos2.
                            break;
                        }

                        // 初期化
                        pos = pos1;
                        state = 0;
                        time = 0f;
                        // アニメ更新
                        m_animMode = eAnimMode.Move1;
                        PlayFingerAnim(true);
                    }
                }

                // Time is added after the checks, so each state first runs with time 0.
                time += Time.deltaTime;
                yield return null;
            }
        }

        // 状態更新
        m_animMode = eAnimMode.Point;

        // The mode is restored to Point before the base DispOff is called.
        DispOff();
    }

    #endregion
}
