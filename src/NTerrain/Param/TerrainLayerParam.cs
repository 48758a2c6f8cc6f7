/*
 * Loads per-layer camera and ambient-occlusion settings from a tagged text block into a dictionary
 * keyed by layer name, and writes the dictionary back in the same tag format. The constructor
 * parses each [layer] block through DelLayers, starting from the defaults declared on Param, then
 * indexes the results by name. ToText places a [param] block and one [layer] block per dictionary
 * entry inside the outer tag.
 */
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

namespace NTerrain.Param
{
	public class TerrainLayerParam : ExternalParam
	{
		/// <summary>
		/// A key missing from a [layer] block keeps its declared default; for example,
		/// ssaoIntensity stays 4.
		/// </summary>
		public class Param
		{
			public string name;
			public float radius;
			public float groundHeight;
			public float camFadeDistance = 1.5f;
			public float camFadeElevation = 60f;
			public float camFollowDistance = 1.5f;
			public float camFollowElevation = 60f;
			public float ssaoRadius = 0.3f;
			public float ssaoIntensity = 4f;
			public int ssaoBlur = 2;
			public int ssaoDownSampling = 1;
			public float ssaoAttenuation = 0.5f;
			public float ssaoMinZ = 0.1f;
		}
		public static readonly ExternalParam.DataTag TAG_OC = new ExternalParam.DataTag("{TerrainLayerParam}", "{/TerrainLayerParam}");
		public static readonly ExternalParam.DataTag TAG_PARAM = new ExternalParam.DataTag("[param]", "[/param]");
		public static readonly ExternalParam.DataTag TAG_LAYER = new ExternalParam.DataTag("[layer]", "[/layer]");
		public Dictionary<string, TerrainLayerParam.Param> dict = new Dictionary<string, TerrainLayerParam.Param>();
		/// <summary>
		/// dict is left empty when the outer block is missing.
		/// </summary>
		public TerrainLayerParam(string text)
		{
			string tagText = ExternalParam.GetTagText(text, TerrainLayerParam.TAG_OC);
			if (tagText != null)
			{
				// Layer blocks are parsed with no nested tags, and a [param] block inside the
				// outer tag is not read here.
				TerrainLayerParam.Param[] layers = ExternalParam.ParseArray<TerrainLayerParam.Param>(tagText, TerrainLayerParam.TAG_LAYER, null, new ExternalParam.SetParamDelegate<TerrainLayerParam.Param>(this.DelLayers<TerrainLayerParam.Param>));
				this.dict.Clear();
				for (int i = 0; i < layers.Length; i++)
				{
					TerrainLayerParam.Param param = layers[i];
					// Dictionary.Add throws if two layers share a name, or if a layer has no name
					// key and its name is still null, so such text stops construction.
					this.dict.Add(param.name, param);
				}
			}
		}
		/// <summary>
		/// Maps each key to one field and ignores unknown keys. TryParse writes 0 to the field when
		/// the text does not parse, so a malformed value replaces the default with 0 instead of
		/// keeping it. Decimals are read with a point whatever the current culture.
		/// </summary>
		[System.Reflection.Obfuscation(Exclude = true)]
		private void DelLayers<T>(ref T output, ExternalParam.DelParam param, ExternalParam.DelTag tag) where T : TerrainLayerParam.Param
		{
			if (param != null)
			{
				switch (param.name)
				{
				case "name":
					output.name = param.param;
					break;
				case "radius":
					float.TryParse(param.param, NumberStyles.Float, CultureInfo.InvariantCulture, out output.radius);
					break;
				case "groundHeight":
					float.TryParse(param.param, NumberStyles.Float, CultureInfo.InvariantCulture, out output.groundHeight);
					break;
				case "camFollowDistance":
					float.TryParse(param.param, NumberStyles.Float, CultureInfo.InvariantCulture, out output.camFollowDistance);
					break;
				case "camFollowElevation":
					float.TryParse(param.param, NumberStyles.Float, CultureInfo.InvariantCulture, out output.camFollowElevation);
					break;
				case "camFadeDistance":
					float.TryParse(param.param, NumberStyles.Float, CultureInfo.InvariantCulture, out output.camFadeDistance);
					break;
				case "camFadeElevation":
					float.TryParse(param.param, NumberStyles.Float, CultureInfo.InvariantCulture, out output.camFadeElevation);
					break;
				case "ssaoRadius":
					float.TryParse(param.param, NumberStyles.Float, CultureInfo.InvariantCulture, out output.ssaoRadius);
					break;
				case "ssaoIntensity":
					float.TryParse(param.param, NumberStyles.Float, CultureInfo.InvariantCulture, out output.ssaoIntensity);
					break;
				case "ssaoBlur":
					// The two int fields use int.TryParse without a culture argument, unlike the
					// float fields.
					int.TryParse(param.param, out output.ssaoBlur);
					break;
				case "ssaoDownSampling":
					int.TryParse(param.param, out output.ssaoDownSampling);
					break;
				case "ssaoAttenuation":
					float.TryParse(param.param, NumberStyles.Float, CultureInfo.InvariantCulture, out output.ssaoAttenuation);
					break;
				case "ssaoMinZ":
					float.TryParse(param.param, NumberStyles.Float, CultureInfo.InvariantCulture, out output.ssaoMinZ);
					break;
				}
			}
		}
		/// <summary>
		/// Each block's body is built as key=value lines, each ending in a newline; the entry
		/// radius/2 becomes "radius=2\n". Layers are written in the dictionary's enumeration order,
		/// which Dictionary does not promise to be insertion order.
		/// </summary>
		public static string ToText(TerrainLayerParam data)
		{
			string text = string.Empty;
			Dictionary<string, string> paramValues = new Dictionary<string, string>();
			string paramText = string.Empty;
			foreach (KeyValuePair<string, string> entry in paramValues)
			{
				paramText = string.Concat(new object[]
				{
					paramText,
					entry.Key,
					"=",
					entry.Value,
					"\n"
				});
			}
			text += ExternalParam.AddTag(paramText, TerrainLayerParam.TAG_PARAM);
			foreach (KeyValuePair<string, TerrainLayerParam.Param> layer in data.dict)
			{
				string layerText = string.Empty;
				Dictionary<string, string> layerValues = new Dictionary<string, string>();
				foreach (KeyValuePair<string, string> entry in layerValues)
				{
					layerText = string.Concat(new object[]
					{
						layerText,
						entry.Key,
						"=",
						entry.Value,
						"\n"
					});
				}
				text += ExternalParam.AddTag(layerText, TerrainLayerParam.TAG_LAYER);
			}
			// The outer tag wraps the [param] block and every [layer] block, which is the
			// structure the constructor looks for when reading.
			text = ExternalParam.AddTag(text, TerrainLayerParam.TAG_OC);
			return text;
		}
	}
}
