/*
 * Serves as a base for text parameter files made of tagged blocks that hold name=value lines.
 * Subclasses call GetTagText or ParseArray. ParseArray finds each block with GetTagTexts, splits
 * it into lines and runs GetParameters on each line. It then hands the result to a subclass setter
 * delegate that fills one new object per block. Static helpers also read and write vectors, colors
 * and comma lists, and trim asset path prefixes.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.IO;

namespace NTerrain.Param
{
	public abstract class ExternalParam
	{
		protected ExternalParam(){}

		/// <summary>
		/// Default for the one-argument path converters; false keeps the file extension.
		/// </summary>
		private static readonly bool			WITHOUT_EXT_FROM_FILEPATH = false;
		protected static string ConvFilepath(string s)
		{
			return ConvFilepath(s, WITHOUT_EXT_FROM_FILEPATH);
		}
		/// <summary>
		/// Null or empty input is returned unchanged. Otherwise the prefix's length is cut off
		/// without comparing the text, so s must start with it, e.g. Assets/Datas/Planets/a.png
		/// becomes Planets/a.png.
		/// </summary>
		protected static string ConvFilepath(string s, bool removeExt)
		{
			if(string.IsNullOrEmpty(s))
			 return s;
			 
			if(removeExt)
			{
				var ext = System.IO.Path.GetExtension(s);
				s = s.Replace(ext, string.Empty);
			}
			var sep = "Assets/Datas/";
			s = s.Substring(sep.Length, s.Length - sep.Length);

			return s;
		}
		protected static string ConvSplatTextureFilepath(string s)
		{
			return ConvSplatTextureFilepath(s, WITHOUT_EXT_FROM_FILEPATH);
		}
		/// <summary>
		/// s must be non-null and start with the Planets prefix, which is cut by length before
		/// Terrain/ is prepended, e.g. Assets/Datas/Planets/P1/s.png becomes Terrain/P1/s.png.
		/// </summary>
		protected static string ConvSplatTextureFilepath(string s, bool removeExt)
		{
			//拡張子除去
			if(removeExt)
			{
				var ext = System.IO.Path.GetExtension(s);
				s = s.Replace(ext, string.Empty);
			}

			var sep = "Assets/Datas/Planets/";
			s = "Terrain/" + s.Substring(sep.Length, s.Length - sep.Length);

			return s;
		}

		public class DelParam
		{
			public string name;
			public string param;
		}
		public class DelTag
		{
			public DataTag tag;
			public string enableText;
		}
		public class DataTag
		{
			public string OpenTag;
			public string CloseTag;
			public DataTag(string open, string close) { OpenTag = open; CloseTag = close; }
			/// <summary>
			/// A newline follows each tag only, so the text itself must end in a newline for the
			/// close tag to start its own line.
			/// </summary>
			public string AddTag(string text) { return OpenTag + "\n" + text + CloseTag + "\n"; }
		}

		/// <summary>
		/// ParseArray invokes this with exactly one of param or tag set: tag for a sub-tag block,
		/// param for a single line. output is passed by ref, so the setter may replace the object.
		/// </summary>
		protected delegate void SetParamDelegate<T>(ref T output, DelParam param, DelTag tag) where T: class, new();

		/// <summary>
		/// name takes the word characters just before an '=' and param takes the rest of that line.
		/// A line without '=' fails to match and its groups hold no text, so setters match no case.
		/// </summary>
		public static Match GetParameters(string text)
		{
			string check = "(?<name>[\\w]*)=(?<param>.*)";
			return Regex.Match(text, check);
		}

		public static string GetTagText(string text, DataTag tag)
		{
			if(text != null)
			{
				int open, close;
				open = text.IndexOf(tag.OpenTag);
				close = text.IndexOf(tag.CloseTag);
				// The returned text runs from just after the open tag through the end of the close
				// tag, e.g. {A}, then x=1, then {/A} on three lines gives the x=1 line followed by
				// {/A}.
				if(open >= 0 && close > 0)
				{
					open += tag.OpenTag.Length;
					close += tag.CloseTag.Length;

					return text.Substring(open, close - open);
				}
			}
			
			return null;
		}
		/// <summary>
		/// Collects every complete block from left to right, each including both tags. The next
		/// search starts after the previous close tag. Scanning stops at the first open tag with no
		/// close tag after it, and the method returns null rather than an empty array when nothing
		/// is found.
		/// </summary>
		public static string[] GetTagTexts(string text, DataTag tag)
		{
			if(text == null) return null;

			List<string> retList = new List<string>();
			for(int cnt = 0; ; )
			{
				int open = 0, close = 0;

				open = text.IndexOf(tag.OpenTag, cnt);
				if(open < 0) break;

				close = text.IndexOf(tag.CloseTag, open);
				if(close < 0) break;
				close += tag.CloseTag.Length;

				retList.Add(text.Substring(open, close - open));

				//次の候補位置
				cnt = close;
			}

			if(retList.Count > 0)
				return retList.ToArray();
			else
				return null;
		}

		protected static string AddTag(string text, DataTag tag)
		{
			return tag.AddTag(text);
		}

		/// <summary>
		/// Joins the elements with commas and leaves an empty slot for a null element, e.g. {1,
		/// null, 3} gives 1,,3.
		/// </summary>
		protected static string ToTextOneDimParam<T>(T[] arr)
		{
			string joined = string.Empty;
			bool isFirst = true;
			for(int t = 0, tl = arr.Length; t < tl; t++)
			{
				if(!isFirst)
					joined += ",";

				if(arr[t] != null)
					joined += arr[t].ToString();

				if(isFirst)
					isFirst = false;
			}

			return joined;
		}

		/// <summary>
		/// Builds one new T per tag block. Sub-tag blocks go to the setter first and are then cut
		/// out of the block text, so their lines are not read again as name=value pairs. Every
		/// remaining line, the tag lines included, goes through GetParameters. Returns null when no
		/// block is found.
		/// </summary>
		protected static T[] ParseArray<T>(string enableText, DataTag tag, DataTag[] subTags, SetParamDelegate<T> del) where T: class, new()
		{
			List<T> retList = new List<T>();
			string[] arrayTexts = GetTagTexts(enableText, tag);
			if(arrayTexts != null)
			{
				for(int t = 0, tl = arrayTexts.Length; t < tl; t++)
				{
					string arrayText = arrayTexts[t];
				
					T ret = new T();

					//Subタグの解析
					if(subTags != null)
					{
						foreach(var st in subTags)
						{
							var subTagTexts = GetTagTexts(arrayText, st);
							if(subTagTexts != null)
							{
								for(int i = 0, il = subTagTexts.Length; i < il; i++)
								{
									var subTagText = subTagTexts[i];
									DelTag dt = new DelTag(){ tag = st, enableText = subTagText };
									del.Invoke(ref ret, null, dt);
									var remIdx = arrayText.IndexOf(subTagText);
									arrayText = arrayText.Remove(remIdx, subTagText.Length);
								}
							}
						}
					}

					var paramparts = arrayText.Split('\n');
					foreach(var p in paramparts)
					{
						var result = GetParameters(p);
						var name = result.Groups["name"].Value;
						var param = result.Groups["param"].Value;
						DelParam dp = new DelParam(){ name = name, param = param };
						del.Invoke(ref ret, dp, null);
					}

					retList.Add(ret);
				}
			}
			
			if(retList.Count > 0)
				return retList.ToArray();
			return null;
		}

		/// <summary>
		/// Entries that are not integers are dropped, e.g. 1,,x,3 gives [1,3].
		/// </summary>
		protected static int[] ParseOneDimForInt(string text)
		{
			List<int> ret = new List<int>();
			string[] dats = GetSplitData(text);
			for(int c = 0; c < dats.Length; c++)
			{
				int data;
				if(int.TryParse(dats[c], out data))	{ ret.Add(data); }
			}
			return ret.ToArray();
		}
		protected static string[] ParseOneDimForString(string text)
		{
			return GetSplitData(text);
		}

		//Vector2パース : "(x,y)"
		protected static Vector2 ParseVector2(string text)
		{
			// Each component starts at zero and is set only when its group matched and its text
			// parses as a float.
			Vector2 ret = Vector2.zero;
			string pattern = "\\((?<x>[\\d-.]*),(?<y>[\\d-.]*)\\)";
			var result = System.Text.RegularExpressions.Regex.Match(text, pattern);

			//output
			//x
			{
				var key = "x";
				if(result.Groups[key].Success)
					float.TryParse(result.Groups[key].Value, out ret.x);
			}
			//y
			{
				var key = "y";
				if(result.Groups[key].Success)
					float.TryParse(result.Groups[key].Value, out ret.y);
			}
			
			return ret;
		}
		//"(x,y)" のテキスト生成
		protected static string Vector2ToText(Vector2 v)
		{
			return "(" + v.x.ToString() + "," + v.y.ToString() + ")";
		}

		//Vector3パース : "(x,y,z)"
		protected static Vector3 ParseVector3(string text)
		{
			Vector3 ret = Vector3.zero;
			string pattern = "\\((?<x>[\\d-.]*),(?<y>[\\d-.]*),(?<z>[\\d-.]*)\\)";
			var result = System.Text.RegularExpressions.Regex.Match(text, pattern);

			//output
			//x
			{
				var key = "x";
				if(result.Groups[key].Success)
					float.TryParse(result.Groups[key].Value, out ret.x);
			}
			//y
			{
				var key = "y";
				if(result.Groups[key].Success)
					float.TryParse(result.Groups[key].Value, out ret.y);
			}
			//z
			{
				var key = "z";
				if(result.Groups[key].Success)
					float.TryParse(result.Groups[key].Value, out ret.z);
			}
			
			return ret;
		}
		//"(x,y,z)" のテキスト生成
		protected static string Vector3ToText(Vector3 v)
		{
			return "(" + v.x.ToString() + "," + v.y.ToString() + "," + v.z.ToString() + ")";
		}

		//Vector4パース : "(x,y,z,w)"
		protected static Vector4 ParseVector4(string text)
		{
			Vector4 ret = Vector4.zero;
			string pattern = "\\((?<x>[\\d-.]*),(?<y>[\\d-.]*),(?<z>[\\d-.]*),(?<w>[\\d-.]*)\\)";
			var result = System.Text.RegularExpressions.Regex.Match(text, pattern);

			//output
			//x
			{
				var key = "x";
				if(result.Groups[key].Success)
					float.TryParse(result.Groups[key].Value, out ret.x);
			}
			//y
			{
				var key = "y";
				if(result.Groups[key].Success)
					float.TryParse(result.Groups[key].Value, out ret.y);
			}
			//z
			{
				var key = "z";
				if(result.Groups[key].Success)
					float.TryParse(result.Groups[key].Value, out ret.z);
			}
			//w
			{
				var key = "w";
				if(result.Groups[key].Success)
					float.TryParse(result.Groups[key].Value, out ret.w);
			}
			
			return ret;
		}
		//"(x,y,z,w)" のテキスト生成
		protected static string Vector4ToText(Vector4 v)
		{
			return "(" + v.x.ToString() + "," + v.y.ToString() + "," + v.z.ToString() + "," + v.w.ToString() + ")";
		}

		//Colorパース : "(a,r,g,b)"
		protected static Vector4 ParseColor(string text)
		{
			// The text stores alpha first, so (1,0.2,0.4,0.6) gives a=1, r=0.2, g=0.4 and b=0.6.
			// The Color is returned through Unity's Color-to-Vector4 conversion, which orders it
			// r,g,b,a.
			Color ret;
			var v4 = ParseVector4(text);
			ret.a = v4.x;
			ret.r = v4.y;
			ret.g = v4.z;
			ret.b = v4.w;

			return ret;
		}
		//"(a,r,g,b)" のテキスト生成
		protected static string ColorToText(Color c)
		{
			return "(" + c.a.ToString() + "," + c.r.ToString() + "," + c.g.ToString() + "," + c.b.ToString() + ")";
		}

		//単発データ読み込み
		private static string[] GetSplitData(string text)
		{
			// Empty pieces from doubled or trailing commas are discarded.
			return text.Split(new string[]{","}, StringSplitOptions.RemoveEmptyEntries);
		}
	}
}
