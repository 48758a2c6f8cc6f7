// Stand-in for the NGUI widget kit: NGUIMath, the kit's small maths helpers.
using UnityEngine;

public static class NGUIMath
{
	public static float Lerp(float from, float to, float factor)
	{
		return from * (1f - factor) + to * factor;
	}

	public static int ClampIndex(int val, int max)
	{
		return (val < 0) ? 0 : (val < max ? val : max - 1);
	}

	public static int RepeatIndex(int val, int max)
	{
		if (max < 1)
		{
			return 0;
		}
		while (val < 0)
		{
			val += max;
		}
		while (val >= max)
		{
			val -= max;
		}
		return val;
	}

	public static float WrapAngle(float angle)
	{
		while (angle > 180f)
		{
			angle -= 360f;
		}
		while (angle < -180f)
		{
			angle += 360f;
		}
		return angle;
	}

	public static float Wrap01(float val)
	{
		return val - Mathf.FloorToInt(val);
	}

	// ---- hexadecimal ----

	/// <summary>The value of one hex digit; anything else is 15 ('F').</summary>
	public static int HexToDecimal(char ch)
	{
		if (ch >= '0' && ch <= '9')
		{
			return ch - '0';
		}
		if (ch >= 'a' && ch <= 'f')
		{
			return ch - 'a' + 10;
		}
		if (ch >= 'A' && ch <= 'F')
		{
			return ch - 'A' + 10;
		}
		return 0xF;
	}

	public static char DecimalToHexChar(int num)
	{
		if (num > 15)
		{
			return 'F';
		}
		if (num < 10)
		{
			return (char)('0' + num);
		}
		return (char)('A' + num - 10);
	}

	public static string DecimalToHex8(int num)
	{
		num &= 0xFF;
		return num.ToString("X2");
	}

	public static string DecimalToHex24(int num)
	{
		num &= 0xFFFFFF;
		return num.ToString("X6");
	}

	public static string DecimalToHex32(int num)
	{
		return num.ToString("X8");
	}

	/// <summary>Packs a colour as 0xRRGGBBAA.</summary>
	public static int ColorToInt(Color c)
	{
		int retVal = 0;
		retVal |= Mathf.RoundToInt(c.r * 255f) << 24;
		retVal |= Mathf.RoundToInt(c.g * 255f) << 16;
		retVal |= Mathf.RoundToInt(c.b * 255f) << 8;
		retVal |= Mathf.RoundToInt(c.a * 255f);
		return retVal;
	}

	public static Color IntToColor(int val)
	{
		float inv = 1f / 255f;
		Color c = Color.black;
		c.r = inv * ((val >> 24) & 0xFF);
		c.g = inv * ((val >> 16) & 0xFF);
		c.b = inv * ((val >> 8) & 0xFF);
		c.a = inv * (val & 0xFF);
		return c;
	}

	public static Color HexToColor(uint val)
	{
		return IntToColor((int)val);
	}

	// ---- springs: a value that closes a share of its distance each frame ----

	/// <summary>
	/// The share of the distance that a spring of this strength closes over deltaTime, worked out in
	/// steps of a thousandth of a second so that the frame rate does not change the motion.
	/// </summary>
	static float SpringFactor(float strength, ref float deltaTime)
	{
		if (deltaTime > 1f)
		{
			deltaTime = 1f;
		}
		int ms = Mathf.RoundToInt(deltaTime * 1000f);
		deltaTime = 0.001f * strength;
		float keep = 1f;
		for (int i = 0; i < ms; ++i)
		{
			keep *= (1f - deltaTime);
		}
		return 1f - keep;
	}

	public static float SpringLerp(float strength, float deltaTime)
	{
		return SpringFactor(strength, ref deltaTime);
	}

	public static float SpringLerp(float from, float to, float strength, float deltaTime)
	{
		float f = SpringFactor(strength, ref deltaTime);
		return Mathf.Lerp(from, to, f);
	}

	public static Vector2 SpringLerp(Vector2 from, Vector2 to, float strength, float deltaTime)
	{
		float f = SpringFactor(strength, ref deltaTime);
		return Vector2.Lerp(from, to, f);
	}

	public static Vector3 SpringLerp(Vector3 from, Vector3 to, float strength, float deltaTime)
	{
		float f = SpringFactor(strength, ref deltaTime);
		return Vector3.Lerp(from, to, f);
	}

	public static Quaternion SpringLerp(Quaternion from, Quaternion to, float strength, float deltaTime)
	{
		float f = SpringFactor(strength, ref deltaTime);
		return Quaternion.Slerp(from, to, f);
	}

	/// <summary>
	/// Slows a velocity down; returns how far it carries over deltaTime. The velocity is taken as
	/// units per 1/60 second and loses a share of strength/1000 every millisecond; it keeps what is
	/// left of it.
	/// </summary>
	public static Vector3 SpringDampen(ref Vector3 velocity, float strength, float deltaTime)
	{
		if (deltaTime > 1f)
		{
			deltaTime = 1f;
		}
		float keepPerMs = 1f - strength * 0.001f;
		int ms = Mathf.RoundToInt(deltaTime * 1000f);
		Vector3 travelled = Vector3.zero;
		for (int i = 0; i < ms; ++i)
		{
			velocity = velocity * keepPerMs;
			travelled += velocity * 0.06f;
		}
		return travelled;
	}

	public static Vector2 SpringDampen(ref Vector2 velocity, float strength, float deltaTime)
	{
		Vector3 v = new Vector3(velocity.x, velocity.y, 0f);
		Vector3 r = SpringDampen(ref v, strength, deltaTime);
		velocity = new Vector2(v.x, v.y);
		return new Vector2(r.x, r.y);
	}

	// ---- widgets ----

	/// <summary>Where the pivot sits in the widget: (0,0) is bottom-left, (1,1) top-right.</summary>
	public static Vector2 GetPivotOffset(UIWidget.Pivot pv)
	{
		Vector2 v = Vector2.zero;
		if (pv == UIWidget.Pivot.Top || pv == UIWidget.Pivot.Center || pv == UIWidget.Pivot.Bottom)
		{
			v.x = 0.5f;
		}
		else if (pv == UIWidget.Pivot.TopRight || pv == UIWidget.Pivot.Right || pv == UIWidget.Pivot.BottomRight)
		{
			v.x = 1f;
		}
		if (pv == UIWidget.Pivot.Left || pv == UIWidget.Pivot.Center || pv == UIWidget.Pivot.Right)
		{
			v.y = 0.5f;
		}
		else if (pv == UIWidget.Pivot.TopLeft || pv == UIWidget.Pivot.Top || pv == UIWidget.Pivot.TopRight)
		{
			v.y = 1f;
		}
		return v;
	}

	public static UIWidget.Pivot GetPivot(Vector2 offset)
	{
		int x = offset.x < 1f / 3f ? 0 : (offset.x < 2f / 3f ? 1 : 2);
		int y = offset.y < 1f / 3f ? 2 : (offset.y < 2f / 3f ? 1 : 0);
		return (UIWidget.Pivot)(y * 3 + x);
	}

	/// <summary>The bounds of every widget under the transform, in the transform's own space.</summary>
	public static Bounds CalculateRelativeWidgetBounds(Transform trans)
	{
		return CalculateRelativeWidgetBounds(trans, trans, false);
	}

	public static Bounds CalculateRelativeWidgetBounds(Transform trans, bool considerInactive)
	{
		return CalculateRelativeWidgetBounds(trans, trans, considerInactive);
	}

	public static Bounds CalculateRelativeWidgetBounds(Transform relativeTo, Transform content)
	{
		return CalculateRelativeWidgetBounds(relativeTo, content, false);
	}

	public static Bounds CalculateRelativeWidgetBounds(Transform relativeTo, Transform content, bool considerInactive)
	{
		if (content != null && relativeTo != null)
		{
			UIWidget[] widgets = content.GetComponentsInChildren<UIWidget>(considerInactive);
			bool found = false;
			Vector3 vMin = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
			Vector3 vMax = new Vector3(float.MinValue, float.MinValue, float.MinValue);
			for (int i = 0; i < widgets.Length; ++i)
			{
				UIWidget w = widgets[i];
				if (!considerInactive && !w.enabled)
				{
					continue;
				}
				Vector3[] corners = w.worldCorners;
				for (int j = 0; j < 4; ++j)
				{
					Vector3 v = relativeTo.InverseTransformPoint(corners[j]);
					vMin = Vector3.Min(vMin, v);
					vMax = Vector3.Max(vMax, v);
				}
				found = true;
			}
			if (found)
			{
				Bounds b = new Bounds(vMin, Vector3.zero);
				b.Encapsulate(vMax);
				return b;
			}
		}
		return new Bounds(Vector3.zero, Vector3.zero);
	}

	/// <summary>Moves the rectangle by whole pixels; its anchors move with it.</summary>
	public static void MoveRect(UIRect rect, float x, float y)
	{
		int ix = Mathf.FloorToInt(x + 0.5f);
		int iy = Mathf.FloorToInt(y + 0.5f);
		Transform t = rect.cachedTransform;
		t.localPosition += new Vector3(ix, iy, 0f);
		int anchored = 0;
		if (rect.leftAnchor.target)
		{
			++anchored;
			rect.leftAnchor.absolute += ix;
		}
		if (rect.rightAnchor.target)
		{
			++anchored;
			rect.rightAnchor.absolute += ix;
		}
		if (rect.bottomAnchor.target)
		{
			++anchored;
			rect.bottomAnchor.absolute += iy;
		}
		if (rect.topAnchor.target)
		{
			++anchored;
			rect.topAnchor.absolute += iy;
		}
		if (anchored != 0)
		{
			rect.UpdateAnchors();
		}
	}
}
