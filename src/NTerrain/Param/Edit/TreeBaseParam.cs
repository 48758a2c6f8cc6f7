/*
 * Reads tree base settings from a {TreeBaseParam} block and looks them up by path. Each [list]
 * block becomes one TreeBaseParamValue through the shared ParseArray helper, which passes every
 * name=value line to a per-field setter. The constructor leaves settingParams null when the outer
 * block is missing or holds no [list] block.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;

namespace NTerrain.Param.Edit
{
	public class TreeBaseParam : ExternalParam
	{
		public static readonly DataTag TAG_OC = new DataTag("{TreeBaseParam}", "{/TreeBaseParam}");
		public static readonly DataTag TAG_PARAM = new DataTag("[param]", "[/param]");
		public static readonly DataTag TAG_LIST = new DataTag("[list]", "[/list]");

		//param00
		public class TreeBaseParamValue
		{
			public string path;
			public string name;
			public TreeBase_Kind kind;
			public TreeBase_ShaderKind shader;
			public float shadowSizeX;
			public float shadowSizeY;
			public float shadowAlpha;
			public int lodLevel;
			public float CrossDetectOffset;
			public float CrossDetectScale;
			public float WindPower;
			public float WindInterval;
		}
		/// <summary>
		/// Holds one entry per [list] block, in file order; that order decides which entry
		/// GetTreeBaseParam finds first.
		/// </summary>
		public TreeBaseParamValue[] settingParams;

		public TreeBaseParam(){}

		public TreeBaseParam(string text)
		{
			string paramText = GetTagText(text, TAG_OC);
			if(paramText != null)
			{
				settingParams = ParseArray<TreeBaseParamValue>(paramText, TAG_LIST, null, DelTreeBaseParamValues);
			}
		}
		
		/// <summary>
		/// ParseArray calls this once per line. Only the param form is handled, so sub-tag calls
		/// and unknown names change nothing. Integer and enum fields use int.Parse, which throws on
		/// non-numeric text. Floats are read with the invariant culture, so 0.5 must be written
		/// with a dot.
		/// </summary>
		[Obfuscation(Exclude=true)]
		private void DelTreeBaseParamValues<T>(ref T output, DelParam param, DelTag tag) where T: TreeBaseParamValue
		{
			if(param != null)
			{
				switch(param.name)
				{
					case "path": output.path = param.param; break;
					case "name": output.name = param.param; break;
					case "kind": output.kind = (TreeBase_Kind)(int.Parse(param.param)); break;
					case "shader": output.shader = (TreeBase_ShaderKind)(int.Parse(param.param)); break;
					case "shadowSizeX": output.shadowSizeX = float.Parse(param.param, CultureInfo.InvariantCulture); break;
					case "shadowSizeY": output.shadowSizeY = float.Parse(param.param, CultureInfo.InvariantCulture); break;
					case "shadowAlpha": output.shadowAlpha = float.Parse(param.param, CultureInfo.InvariantCulture); break;
					case "lodLevel": output.lodLevel = int.Parse(param.param); break;
					case "CrossDetectOffset": output.CrossDetectOffset = float.Parse(param.param, CultureInfo.InvariantCulture); break;
					case "CrossDetectScale": output.CrossDetectScale = float.Parse(param.param, CultureInfo.InvariantCulture); break;
					case "WindPower": output.WindPower = float.Parse(param.param, CultureInfo.InvariantCulture); break;
					case "WindInterval": output.WindInterval = float.Parse(param.param, CultureInfo.InvariantCulture); break;
				}
			}
		}
		
		/// <summary>
		/// Emits one [list] block per setting, built from layerList's name=value lines, and wraps
		/// them all in the outer tag, which is the layout the constructor reads back.
		/// </summary>
		public static string ToText(TreeBaseParam tsp)
		{
			string text = string.Empty;
			
			for(int i = 0, il = tsp.settingParams.Length; i < il; i++)
			{
				string param = string.Empty;
				Dictionary<string, string> layerList = new Dictionary<string, string>()
				{
				};
				
				foreach(var kv in layerList)
				{
					param += kv.Key + "=" + kv.Value + "\n";
				}
				
				text += AddTag(param, TAG_LIST);
			}

			text = AddTag(text, TAG_OC);
			return text;
		}

		/// <summary>
		/// Returns the first setting whose name occurs anywhere in path, e.g. name tree01 matches
		/// Trees/tree01_a.prefab; returns null when none match.
		/// </summary>
		public TreeBaseParam.TreeBaseParamValue GetTreeBaseParam(string path)
		{
			for(int i = 0, il = this.settingParams.Length; i < il; i++)
			{
				var tbp = this.settingParams[i];
				if(path.Contains(tbp.name))
				{
					return tbp;
				}
			}
			return null;
		}
		
		/// <summary>
		/// True for the enum's zero value and for Rock; every other kind gives false.
		/// </summary>
		public static bool IsDropShadow(TreeBaseParamValue param)
		{
			if(param.kind == default(TreeBase_Kind) || param.kind == TreeBase_Kind.Rock)
				return true;
			return false;
		}
	}

}
