/*
 * Reads terrain settings from a {TerrainParam} block. Each name=value line of the block's [param]
 * section sets the matching field. Each [splatmap] block becomes one MapTextureInfo through
 * ParseArray and DelSplatmapInfos. ToText writes the same tagged layout back out. Unknown names
 * are ignored, and a later duplicate line overwrites an earlier one.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;

namespace NTerrain.Param
{
	public class TerrainParam : ExternalParam
	{
		public static readonly DataTag TAG_OC = new DataTag("{TerrainParam}", "{/TerrainParam}");
		public static readonly DataTag TAG_PARAM = new DataTag("[param]", "[/param]");
		public static readonly DataTag TAG_SPLATMAP = new DataTag("[splatmap]", "[/splatmap]");
		public static readonly DataTag TAG_UVMAP = new DataTag("[uvmap]", "[/uvmap]");

		//param
		public string terrainName;
		public string heightmapDir;
		public string alphamapDir;
		public string bakemapDir;
		public string objectDir;

		public bool useNormalMap;
		public string normalmapPath;

		public bool useBakeMap;

		public bool useOutlineMap;
		public string outlinemapPath;

		public int alphamapWidth;
		public int alphamapHeight;
		public int alphamapResolution;
		public int detailWidth;
		public int detailHeight;
		public int detailResolution;
		public int heightmapWidth;
		public int heightmapHeight;
		public int heightmapResolution;

		public int textureChipResolution;
		public int heightmapChipResolution
		{
			// One more than the texture chip size, e.g. 256 gives 257.
			get { return textureChipResolution + 1; }
		}
		public float sizeX;
		public float sizeY;
		public float sizeZ;
		public float sizeFactor;
		public float textureMarginX;
		public float textureMarginY;

		//var00
		public MapTextureInfo[] splatmapInfos;
		/// <summary>
		/// One splatmap texture; any scale or offset key missing from its block leaves that
		/// component at zero.
		/// </summary>
		public class MapTextureInfo
		{
			public string filepath;
			public string normalmapFilepath;
			public Vector2 textureScale;	//縦横分割数
			public Vector2 textureOffset;	//Mapでのオフセット
		}

		public TerrainParam(string text)
		{
			string paramText = GetTagText(text, TAG_OC);
			if(paramText != null)
			{
				// A {TerrainParam} block is expected to contain a [param] section, because its
				// text is split straight away.
				string paramlist = GetTagText(paramText, TAG_PARAM);
				var paramparts = paramlist.Split('\n');
				foreach(var p in paramparts)
				{
					var result = GetParameters(p);
					var name = result.Groups["name"].Value;
					var param = result.Groups["param"].Value;

					// Names are matched exactly and case-sensitively.
					switch(name)
					{
						case "terrainName": terrainName = param; break;
						case "heightmapDir": heightmapDir = param; break;
						case "alphamapDir": alphamapDir = param; break;
						case "bakemapDir": bakemapDir = param; break;
						case "objectDir": objectDir = param; break;

						// TryParse writes the default on failure, so an unreadable value sets the
						// field to false or 0 rather than keeping its earlier value. bool accepts
						// true or false in any letter case.
						case "useNormalMap": bool.TryParse(param, out useNormalMap); break;
						case "normalmapPath": normalmapPath = param; break;

						case "useBakeMap": bool.TryParse(param, out useBakeMap); break;

						case "useOutlineMap": bool.TryParse(param, out useOutlineMap); break;
						case "outlinemapPath": outlinemapPath = param; break;

						case "alphamapWidth": int.TryParse(param, out alphamapWidth); break;
						case "alphamapHeight": int.TryParse(param, out alphamapHeight); break;
						case "alphamapResolution": int.TryParse(param, out alphamapResolution); break;
						case "detailWidth": int.TryParse(param, out detailWidth); break;
						case "detailHeight": int.TryParse(param, out detailHeight); break;
						case "detailResolution": int.TryParse(param, out detailResolution); break;
						case "heightmapWidth": int.TryParse(param, out heightmapWidth); break;
						case "heightmapHeight": int.TryParse(param, out heightmapHeight); break;
						case "heightmapResolution": int.TryParse(param, out heightmapResolution); break;

						case "textureChipResolution": int.TryParse(param, out textureChipResolution); break;
						// Floats use the invariant culture, so the decimal point is a dot, while
						// the integer fields above parse with the current culture.
						case "sizeX": float.TryParse(param, NumberStyles.Float, CultureInfo.InvariantCulture, out sizeX); break;
						case "sizeY": float.TryParse(param, NumberStyles.Float, CultureInfo.InvariantCulture, out sizeY); break;
						case "sizeZ": float.TryParse(param, NumberStyles.Float, CultureInfo.InvariantCulture, out sizeZ); break;
						case "sizeFactor": float.TryParse(param, NumberStyles.Float, CultureInfo.InvariantCulture, out sizeFactor); break;
						case "textureMarginX": float.TryParse(param, NumberStyles.Float, CultureInfo.InvariantCulture, out textureMarginX); break;
						case "textureMarginY": float.TryParse(param, NumberStyles.Float, CultureInfo.InvariantCulture, out textureMarginY); break;
					}
				}
			}

			// Runs even when the outer block is missing; ParseArray then finds no blocks and
			// splatmapInfos stays null.
			splatmapInfos = ParseArray<MapTextureInfo>(paramText, TAG_SPLATMAP, null, DelSplatmapInfos<MapTextureInfo>);
		}

		/// <summary>
		/// ParseArray setter for one [splatmap] block. The X and Y keys write single components of
		/// the Vector2 fields in place, and sub-tag calls, which carry no param, are ignored.
		/// </summary>
		[Obfuscation(Exclude=true)]
		private void DelSplatmapInfos<T>(ref T output, DelParam param, DelTag tag) where T: MapTextureInfo
		{
			if(param != null)
			{
				switch(param.name)
				{
					case "filepath": output.filepath = param.param; break;
					case "normalmapFilepath": output.normalmapFilepath = param.param; break;
					case "textureScaleX":
						float.TryParse(param.param, NumberStyles.Float, CultureInfo.InvariantCulture, out output.textureScale.x); break;
					case "textureScaleY":
						float.TryParse(param.param, NumberStyles.Float, CultureInfo.InvariantCulture, out output.textureScale.y); break;
					case "textureOffsetX":
						float.TryParse(param.param, NumberStyles.Float, CultureInfo.InvariantCulture, out output.textureOffset.x); break;
					case "textureOffsetY":
						float.TryParse(param.param, NumberStyles.Float, CultureInfo.InvariantCulture, out output.textureOffset.y); break;
				}
			}
		}

		/// <summary>
		/// Writes layerList as name=value lines inside a [param] section and wraps that in the
		/// outer tag.
		/// </summary>
		public static string ToText(UnityEngine.TerrainData td, Edit.TerrainOutputParam.Param prm, int uvTexCount)
		{
			string text = string.Empty;
			//param
			{
				Dictionary<string, string> layerList = new Dictionary<string, string>()
				{
				};

				var p = string.Empty;
				foreach(var kv in layerList)
				{
					p += kv.Key + "=" + kv.Value + "\n";
				}
				text += AddTag(p, TAG_PARAM);
			}

			text = AddTag(text, TAG_OC);
			return text;
		}
	}
}
