/*
 * Reads and writes tree placement settings in the tag-block text format of ExternalParam. The
 * constructor takes the {TreeSettingParam} block, reads terrainDataPath from its [param] lines,
 * then passes the whole block to ParseArray, which builds one TreeTypeParam per [list] block by
 * feeding each name=value line to DelTreeTypeParams. ToText emits the matching tag skeleton.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Reflection;

namespace NTerrain.Param.Edit
{
	public class TreeSettingParam : ExternalParam
	{
		public static readonly DataTag TAG_OC = new DataTag("{TreeSettingParam}", "{/TreeSettingParam}");
		public static readonly DataTag TAG_PARAM = new DataTag("[param]", "[/param]");
		public static readonly DataTag TAG_LIST = new DataTag("[list]", "[/list]");
		
		//param00
		public string terrainDataPath = string.Empty;
		/// <summary>
		/// One tree prototype's random ranges; any field the text leaves unset keeps its default:
		/// 0, zero vectors, or a color of all zeros.
		/// </summary>
		public class TreeTypeParam
		{
			public int prototypeIndex;
			public Vector2 rndSizeMin;
			public Vector2 rndSizeMax;
			public Color rndColorMin;
			public Color rndColorMax;
		}
		public TreeTypeParam[] settingParams;
		
		public TreeSettingParam(){}
		
		/// <summary>
		/// Whenever the outer tag is present, a [param] block must be too, since its text is split
		/// without a null check.
		/// </summary>
		public TreeSettingParam(string text)
		{
			string paramText = GetTagText(text, TAG_OC);
			if(paramText != null)
			{
				//prm
				string prmText = GetTagText(paramText, TAG_PARAM);
				// The block text still ends with "[/param]"; that line has no '=', so the switch
				// ignores it.
				var paramparts = prmText.Split('\n');
				foreach(var p in paramparts)
				{
					var result = GetParameters(p);
					var name = result.Groups["name"].Value;
					var param = result.Groups["param"].Value;

					switch(name)
					{
						// A missing line leaves the initial empty string; if the line repeats, the
						// last value wins.
						case "terrainDataPath": terrainDataPath = param; break;
					}
				}
				
				// Searches the whole outer block, not only the text after [param]; settingParams
				// stays null when there is no [list] block.
				settingParams = ParseArray<TreeTypeParam>(paramText, TAG_LIST, null, DelTreeTypeParams);
			}
		}

		[Obfuscation(Exclude=true)]
		private void DelTreeTypeParams<T>(ref T output, DelParam param, DelTag tag) where T: TreeTypeParam
		{
			if(param != null)
			{
				switch(param.name)
				{
					case "prototypeIndex":
						// A value that does not parse stores 0.
						int.TryParse(param.param, out output.prototypeIndex);
						break;
					case "rndSizeMin":
						output.rndSizeMin = ParseVector2(param.param);
						break;
					case "rndSizeMax":
						output.rndSizeMax = ParseVector2(param.param);
						break;
					// Text order is a,r,g,b; the Vector4 result is converted to Color keeping that
					// order.
					case "rndColorMin":
						output.rndColorMin = ParseColor(param.param);
						break;
					case "rndColorMax":
						output.rndColorMax = ParseColor(param.param);
						break;
				}
			}
		}
		
		/// <summary>
		/// settingParams must be non-null; writes an empty [param] block and one empty [list] block
		/// per entry.
		/// </summary>
		public static string ToText(TreeSettingParam tsp)
		{
			string treeSettingText = string.Empty;
			
			//param
			{
				Dictionary<string, string> layerList = new Dictionary<string, string>()
				{
				};
				
				var param = string.Empty;
				foreach(var kv in layerList)
				{
					param += kv.Key + "=" + kv.Value + "\n";
				}
				// The dictionary is empty, so this appends "[param]\n[/param]\n", and reading that
				// text back gives an empty terrainDataPath.
				treeSettingText += AddTag(param, TAG_PARAM);
				
			}
			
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
				
				// Two entries give two "[list]\n[/list]\n" blocks, which read back as two
				// TreeTypeParam entries holding only defaults.
				treeSettingText += AddTag(param, TAG_LIST);
			}

			treeSettingText = AddTag(treeSettingText, TAG_OC);
			return treeSettingText;
		}
	}
}
