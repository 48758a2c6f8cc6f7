/*
 * Util keeps a transform's local pose across reparenting, splits one rotation between two
 * transforms, and provides TimeCounter, which records the realtime and frame span of each tag and
 * appends a text table to a file. WebViewUtil turns a sprite's corners, or two given points, into
 * a Vector4 of margins scaled by the ratio of screen size to base size. EarthUIAlpha is an NGUI
 * widget that pushes fAlpha to itself, its own UIPanel and the clipping of its parent panels
 * whenever the value changes or after a new init.
 */
using UnityEngine;


using System.Collections.Generic;

/// <summary>
/// 共通
/// </summary>
public static class Util
{

	/// <summary>
	/// 親子付けした場合に位置と角度をトランスフォームが保障しない。
	/// 親子付けして位置と角度を前のまま保つ。
	/// </summary>
	public static void SetParent(Transform parent, Transform child)
	{
		// By default, setting Transform.parent keeps the world pose; reapplying the saved local
		// values keeps the same offsets relative to the new parent instead.
		Vector3 pos = child.localPosition;
		Quaternion rot = child.localRotation;
		Vector3 scale = child.localScale;

		child.parent = parent;

		child.localPosition = pos;
		child.localRotation = rot;
		child.localScale = scale;

	}

	public static void SetWLNL(Transform wl, Transform nl, Quaternion q)
	{
		// wl receives only the yaw and nl the pitch and roll of the same Euler decomposition;
		// Euler(10, 90, 5) gives wl (0, 90, 0) and nl (10, 0, 5). eulerAngles range over 0 to 360,
		// so -10 arrives as 350.
		wl.localRotation = Quaternion.Euler(0, q.eulerAngles.y, 0);
		nl.localRotation = Quaternion.Euler(q.eulerAngles.x, 0, q.eulerAngles.z);
	}
	
	public static void SetWLNL(Transform wl, Transform nl, Vector3 euler)
	{
		SetWLNL(wl, nl, Quaternion.Euler(euler));
	}
	
	public static void SetWLNL(Transform wl, Transform nl, float eulerX, float eulerY, float eulerZ)
	{
		SetWLNL(wl, nl, Quaternion.Euler(eulerX, eulerY, eulerZ));
	}



    public class TimeCounter
    {
        private class FloatSet
        {
            public FloatSet(float _fA)
            {
                fA = _fA;
                frameCountA = Time.frameCount;
            }

            public float fA;
            public float fB;
            public int frameCountA;
            public int frameCountB;
        }

        private string name = string.Empty;
        private Dictionary<string, FloatSet> dict = new Dictionary<string, FloatSet>();

        public TimeCounter(string _name)
        {
            name = _name;
        }

        // 時間計測開始
        public void Start(string tag)
        {
            // Starting a tag again replaces its record; the frame count is taken in the FloatSet
            // constructor.
            dict[tag] = new FloatSet(Time.realtimeSinceStartup);
        }

        // 時間計測ストップ
        public void Stop(string tag)
        {
            // Stop for a tag that was never started is ignored; a second Stop moves the end point.
            if (dict.ContainsKey(tag))
            {
                dict[tag].fB = Time.realtimeSinceStartup;
                dict[tag].frameCountB = Time.frameCount;
            }
        }

        public string GetOutputText()
        {
            string str = "TimeCounter : " + name + "\n";

            foreach (var d in dict)
            {
                // Each line holds tag, seconds to five decimals and frames, separated by tabs; a
                // tag never stopped still has fB and frameCountB at 0, so it prints the negated
                // start values.
                str += d.Key + "\t" + (d.Value.fB - d.Value.fA).ToString("f5") + "\t" + (d.Value.frameCountB - d.Value.frameCountA) + "\n";
            }
            return str;
        }

        // アウトプット
        public void Output()
        {
        }

        // ファイルセーブ
        public void SaveLog()
        {
            // Each call appends the whole current table.
            LocalFileUtil.AppendToFile("timecounter_log.txt", eLOAD_PATH.AUTO, GetOutputText(), false);
        }
    }
}


public static class WebViewUtil
{
    public static Vector4 GetSize(EarthUISprite sprWin, Vector4 hosei, bool sceneScale = true)
    {
        if (sprWin != null)
        {
            Vector3 velTopLeft = uiUtil.GetPointPos(sprWin, uiUtil.Point.TopLeft);    // 左上の座標
            Vector3 velBottomRight = uiUtil.GetPointPos(sprWin, uiUtil.Point.BottomRight);    // 右下の座標

            // A null sprite gives Vector4.zero.
            return GetSize(velTopLeft, velBottomRight, hosei, sceneScale);
        }
        return Vector4.zero;
    }
    public static Vector4 GetSize(Vector3 lt, Vector3 rb, Vector4 hosei, bool sceneScale = true)
    {
        Vector3 s = new Vector3(uiUtil.screenWidth / uiUtil.screenBaseWidth, uiUtil.screenHeight / uiUtil.screenBaseHeight, 0f);
        float sx = Mathf.Abs(lt.x - rb.x), sy = Mathf.Abs(lt.y - rb.y);
        // The margin is half of what is left after the truncated sprite size; for a screen width
        // of 1280 and a width of 800.6 it is (1280 - 800) / 2 = 240.
        float nullx = (uiUtil.screenWidth - (int)sx) / 2f;
        float nully = (uiUtil.screenHeight - (int)sy) / 2f;
        float x = nullx + (hosei.x * s.x);
        float y = nully + (hosei.y * s.y);
        // z and w are built the same way from hosei.z and hosei.w, so all four results are a
        // margin plus a scaled offset, and the sprite's size enters only through the margins.
        float w = nullx + (hosei.z * s.x);
        float h = nully + (hosei.w * s.y);
        return new Vector4(x, y, w, h);
    }
}

/// <summary>
/// 半透明対応
/// </summary>
[ExecuteInEditMode]
public class EarthUIAlpha : UIWidget
{
	public float fAlpha = 1f;

	/// <summary>
	/// 起動時の初期化
	/// </summary>
	protected override void Awake()
	{
		base.Awake();

		// May be null when this object has no UIPanel; LateUpdate checks for that.
		m_panel = GetComponent<UIPanel>();

		OnUpdate();
	}

	/// <summary>
	/// 初期化
	/// </summary>
	protected override void OnInit()
	{
		base.OnInit();

        // Inactive parents are included, and the search starts at this object itself.
        m_panelsInParent = GetComponentsInParent<UIPanel>(true);

		// Clearing the flag makes the next LateUpdate apply fAlpha even when it already equals the
		// widget's alpha.
		m_init = false;
	}

	protected void LateUpdate()
	{
        // The work runs only when fAlpha differs from the current color alpha or after a new init,
        // not every frame.
        if (mColor.a != fAlpha || !m_init)
        {
            alpha = fAlpha;
            m_init = true;

            if(m_panel != null && m_panel.alpha != fAlpha)
            {
                m_panel.alpha = fAlpha;
            }
            if (m_panelsInParent != null)
            {
                foreach (UIPanel panel in m_panelsInParent)
                {
                    if (panel.clipping != UIDrawCall.Clipping.None)
                    {
                        // Unity5用の対策
                        var now = panel.clipping;
                        // Setting None and then the saved mode leaves the clipping mode unchanged
                        // but passes through its setter twice.
                        panel.clipping = UIDrawCall.Clipping.None;
                        panel.clipping = now;
                    }
                }
            }
        }
	}

	bool m_init;
    UIPanel m_panel;
    UIPanel[] m_panelsInParent;
}
