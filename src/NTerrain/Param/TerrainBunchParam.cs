using UnityEngine;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;

namespace NTerrain.Param
{
	/// <summary>
	/// The set of land pieces that make up one terrain layer, read from a {TerrainBunchParam}
	/// block: a [param] block naming the layer and one [data] block per piece (parameter folder,
	/// placement rotation, scale and culling rotation).
	/// </summary>
	public class TerrainBunchParam : ExternalParam
	{
		public static readonly DataTag TAG_OC = new DataTag("{TerrainBunchParam}", "{/TerrainBunchParam}");
		public static readonly DataTag TAG_PARAM = new DataTag("[param]", "[/param]");
		public static readonly DataTag TAG_DATA = new DataTag("[data]", "[/data]");

		//param
		public string layerName;

		public Param[] dataList;
		public class Param
		{
			public string path;
			public Vector3 euler;
			public float scale = 1.0f;
			public Vector3 cullingEuler;
		}

		public TerrainBunchParam(string text)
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
							case "layerName": layerName = param.Trim(); break;
						}
					}
				}
			}

			// Stays null when the outer tag is missing or there are no [data] blocks.
			dataList = ParseArray<Param>(paramText, TAG_DATA, null, DelData<Param>);
		}

		[Obfuscation(Exclude=true)]
		private void DelData<T>(ref T output, DelParam param, DelTag tag) where T: Param
		{
			if(param != null)
			{
				switch(param.name)
				{
					case "path": output.path = param.param.Trim(); break;
					case "eulerX": float.TryParse(param.param, NumberStyles.Float, CultureInfo.InvariantCulture, out output.euler.x); break;
					case "eulerY": float.TryParse(param.param, NumberStyles.Float, CultureInfo.InvariantCulture, out output.euler.y); break;
					case "eulerZ": float.TryParse(param.param, NumberStyles.Float, CultureInfo.InvariantCulture, out output.euler.z); break;
					case "scale": float.TryParse(param.param, NumberStyles.Float, CultureInfo.InvariantCulture, out output.scale); break;
					case "cullingEulerX": float.TryParse(param.param, NumberStyles.Float, CultureInfo.InvariantCulture, out output.cullingEuler.x); break;
					case "cullingEulerY": float.TryParse(param.param, NumberStyles.Float, CultureInfo.InvariantCulture, out output.cullingEuler.y); break;
					case "cullingEulerZ": float.TryParse(param.param, NumberStyles.Float, CultureInfo.InvariantCulture, out output.cullingEuler.z); break;
				}
			}
		}
	}
}
