using UnityEngine;
using System;
using System.Collections.Generic;
using System.Reflection;

namespace NTerrain.Param
{
	/// <summary>
	/// Heightmap settings read from a {HeightmapParam} block: a [param] block of name=value lines
	/// (LOD range, offset level, root grid) and one [heightmap] block per chip saying whether its
	/// height map is generated.
	/// </summary>
	public class HeightmapParam : ExternalParam
	{
		public static readonly DataTag TAG_OC = new DataTag("{HeightmapParam}", "{/HeightmapParam}");
		public static readonly DataTag TAG_PARAM = new DataTag("[param]", "[/param]");
		public static readonly DataTag TAG_HEIGHTMAP = new DataTag("[heightmap]", "[/heightmap]");

		//param
		public int offsetLodLevel;
		public int minLodLevel;
		public int maxLodLevel;
		public int rootGridX;
		public int rootGridY;

		public HeightMapInfoMgr infoMgr = new HeightMapInfoMgr();

		/// <summary>
		/// One chip of the height map at a LOD level.
		/// </summary>
		public class HeightMapInfo
		{
			public int level;
			public int posX;
			public int posY;
			public bool generateHeightMap;
		}

		/// <summary>
		/// Chips keyed by level and grid position.
		/// </summary>
		public class HeightMapInfoMgr
		{
			private Dictionary<long, HeightMapInfo> dict = new Dictionary<long, HeightMapInfo>();

			private static long GetKey(int posX, int posY, int level)
			{
				return ((long)level << 48) | ((long)(posY & 0xffffff) << 24) | (long)(posX & 0xffffff);
			}

			public void Add(HeightMapInfo info)
			{
				dict[GetKey(info.posX, info.posY, info.level)] = info;
			}

			/// <summary>
			/// A chip not listed in the parameter file gives null.
			/// </summary>
			public HeightMapInfo Get(int posX, int posY, int level)
			{
				HeightMapInfo info;
				if(dict.TryGetValue(GetKey(posX, posY, level), out info))
				{
					return info;
				}
				return null;
			}

			public int Count { get { return dict.Count; } }
		}

		public HeightmapParam(string text)
		{
			string paramText = GetTagText(text, TAG_OC);
			if(paramText != null)
			{
				string paramlist = GetTagText(paramText, TAG_PARAM);
				if(paramlist != null)
				{
					var paramparts = paramlist.Split('\n');
					foreach(var p in paramparts)
					{
						var result = GetParameters(p);
						var name = result.Groups["name"].Value;
						var param = result.Groups["param"].Value;

						switch(name)
						{
							case "offsetLodLevel": int.TryParse(param, out offsetLodLevel); break;
							case "minLodLevel": int.TryParse(param, out minLodLevel); break;
							case "maxLodLevel": int.TryParse(param, out maxLodLevel); break;
							case "rootGridX": int.TryParse(param, out rootGridX); break;
							case "rootGridY": int.TryParse(param, out rootGridY); break;
						}
					}
				}

				HeightMapInfo[] infos = ParseArray<HeightMapInfo>(paramText, TAG_HEIGHTMAP, null, DelHeightMapInfo<HeightMapInfo>);
				if(infos != null)
				{
					foreach(var info in infos)
					{
						infoMgr.Add(info);
					}
				}
			}
		}

		[Obfuscation(Exclude=true)]
		private void DelHeightMapInfo<T>(ref T output, DelParam param, DelTag tag) where T: HeightMapInfo
		{
			if(param != null)
			{
				switch(param.name)
				{
					case "level": int.TryParse(param.param, out output.level); break;
					case "posX": int.TryParse(param.param, out output.posX); break;
					case "posY": int.TryParse(param.param, out output.posY); break;
					case "generateHeightMap": bool.TryParse(param.param.Trim(), out output.generateHeightMap); break;
				}
			}
		}
	}
}
