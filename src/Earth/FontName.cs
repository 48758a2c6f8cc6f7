/*
 * Maps the dynamic and bitmap font enums to font names, returning null for any enum value without
 * a mapping.
 */
using Earth;

namespace Earth
{
	public static class FontName
	{
		public static string Get(eFontDynamic font)
		{
			switch (font)
			{
			case eFontDynamic.DQ:
				return "TBUDRGoStd-Heavy";
			case eFontDynamic.Earth:
				return "EarthFont";
			default:
				return null;
			}
		}
		public static string Get(eFontBitmap font)
		{
			switch (font)
			{
			case eFontBitmap.Dot:
				return "dot_bitmap";
			case eFontBitmap.Number:
				return "number_bitmap";
			default:
				return null;
			}
		}
	}
}
