/*
 * Mutable RGBA color stored as a Color32. It is built from bytes or a six-digit hex tag and read
 * back as Color, Color32 or an RRGGBB string. The byte properties and the tag setter all write the
 * same m_color. Each named static color returns a new instance, so changing one never alters
 * another.
 */
using UnityEngine;
using System.Globalization;

public class nguiColor
{
	public nguiColor(byte r , byte g , byte b , byte a)
    {
        m_color = new Color32(r , g , b , a);
    }

    public nguiColor(byte r , byte g , byte b)
	{
        m_color = new Color32(r , g , b , 0xFF);
    }
    /// <summary>
    /// m_color starts at its all-zero default, so a tag that is empty or not six characters long
    /// leaves transparent black.
    /// </summary>
    public nguiColor(string tag)
    {
        this.tag = tag;
    }

    public nguiColor()
    {
        m_color = new Color32(0xFF , 0xFF , 0xFF , 0xFF);
    }

    public static nguiColor Black { get { return new nguiColor(0x00 , 0x00 , 0x00); } }
    public static nguiColor Blue { get { return new nguiColor(0x00 , 0x00 , 0xFF); } }
    public static nguiColor Red { get { return new nguiColor(0xFF , 0x00 , 0x00); } }
    public static nguiColor Magenta { get { return new nguiColor(0xFF , 0x00 , 0xFF); } }
    public static nguiColor Green { get { return new nguiColor(0x00 , 0xFF , 0x00); } }
    public static nguiColor Cyan { get { return new nguiColor(0x00 , 0xFF , 0xFF); } }
    public static nguiColor Yellow { get { return new nguiColor(0xFF , 0xEB , 0x04); } }
    public static nguiColor White { get { return new nguiColor(0xFF , 0xFF , 0xFF); } }

    public byte r
    {
        get { return m_color.r; }
        set { m_color.r = value; }
    }

    public byte g
    {
        get { return m_color.g; }
        set { m_color.g = value; }
    }

    public byte b
    {
        get { return m_color.b; }
        set { m_color.b = value; }
    }

    public byte a
    {
        get { return m_color.a; }
        set { m_color.a = value; }
    }

    public string tag
    {
        get 
        {
            // Uppercase RRGGBB with alpha omitted. For example, r=255, g=0, b=128 gives "FF0080".
            return r.ToString("X2") + g.ToString("X2") + b.ToString("X2");
        }
        set 
        {
            if (string.IsNullOrEmpty(value)) 
                return;
            //-------------
            int len = value.Length;
            // Any other length is ignored and the current color is kept. Six characters that are
            // not hex make byte.Parse throw.
            if (len == 6)
            {
                var style = NumberStyles.HexNumber | NumberStyles.AllowHexSpecifier;
                r = byte.Parse(value.Substring(0 , 2) , style);
                g = byte.Parse(value.Substring(2 , 2) , style);
                b = byte.Parse(value.Substring(4 , 2) , style);
                // A parsed tag always makes the color fully opaque.
                a = 0xFF;
            }
        }
    }

	public Color color
	{
		get 
		{
			// Unity's implicit Color32-to-Color conversion scales each channel from 0..255 to
			// 0..1.
			return m_color;
		}
	}

	public Color32 color32
	{
		get 
		{
			return m_color;
		}
	}
	//===========================================================

	private Color32 m_color;
}
