/*
 * Holds the tree prototype list read from the {TreePrototypeParam} section of tagged text. The
 * constructor hands each [prototype] block to ParseArray with DelPrototypes, which fills only
 * prefabFilepath, lodLevel and distance. SetupOtherParams is then meant to run: it looks up each
 * prototype's base parameters by prefab path in the current TerrainSetup and applies them. ToText
 * writes [prototype] blocks wrapped in [param] and the outer tag.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using UnityEngine;

namespace NTerrain
{
	namespace Param
	{
		public class TreePrototypeParam : ExternalParam
		{
			public class Prototype
			{
				//非表示（なんでもジェネレータのデバッグのときに表示）
				public string	prefabFilepath;//非表示
				public int		lodLevel;
				public float	distance;
				
				//表示
				public string		shaderName;
				public bool			isNightLight;
				public NTerrain.Param.Edit.TreeBaseParam.TreeBaseParamValue	treeBaseParamValue;
			}

			public Prototype[]	prototypes;

			public static readonly DataTag	TAG_OC = new DataTag("{TreePrototypeParam}", "{/TreePrototypeParam}");
			public static readonly DataTag	TAG_PARAM = new DataTag("[param]", "[/param]");
			public static readonly DataTag	TAG_PROT = new DataTag("[prototype]", "[/prototype]");



			public TreePrototypeParam(string text)
			{
				string	tree_proto_text = GetTagText(text, TAG_OC);
				if (tree_proto_text != null) {
					// prototypes stays null when the outer section is missing, and
					// SetupOtherParams then does nothing.
					prototypes = ParseArray<Prototype>(tree_proto_text, TAG_PROT,	null,
											DelPrototypes);
				}
			}

			[System.Reflection.ObfuscationAttribute(Exclude=true)]
			void	DelPrototypes<T>(ref T output, DelParam param, DelTag tag) where T : Prototype
			{
				if (param != null) {
					switch (param.name) {

					case "prefabFilepath":
						output.prefabFilepath = param.param;
						break;

					case "lodLevel":
						// lodLevel is parsed with the current culture but distance with the
						// invariant culture, so a distance such as 12.5 reads the same under any
						// locale. A bad number in either field gives 0.
						int.TryParse(param.param, out output.lodLevel);
						break;

					case "distance":
						float.TryParse(param.param, NumberStyles.Float, CultureInfo.InvariantCulture, out output.distance);
						break;

					default:
						break;
					}//switch (delParam.name)
				}
			}//void	DelPrototypes<T>(ref T output, DelParam param, DelTag tag) where T : Prototype

			public void		SetupOtherParams()
			{
				if (prototypes == null) {
					return;
				}

				// Returns early with treeBaseParamValue unset while no TerrainSetup exists, so the
				// call can be made again once one does.
				TerrainSetup	terrainSetup = TerrainUpdater.instance.terrainSetup;
				if (terrainSetup == null) {
					return;
				}


				for (int i = 0, length = prototypes.Length; i < length; i++) {
					if (prototypes[i] != null) {
						Param.Edit.TreeBaseParam.TreeBaseParamValue	prototypeParam = terrainSetup.GetTreeBaseParam(prototypes[i].prefabFilepath);
						prototypes[i].treeBaseParamValue = prototypeParam;
						// The array element is passed by ref, so SetupObjBaseParam can change or
						// replace the prototype stored in prototypes itself.
						terrainSetup.SetupObjBaseParam(prototypeParam, ref prototypes[i]);
					}
				}
			}

			public static string	ToText(TreePrototype[] datas, string planet)
			{
				string	paramText = string.Empty;
				for (int i=0, length=datas.Length; i < length; i++) {
					TreePrototype	detailProt = datas[i];
					string	protoText = string.Empty;
					Dictionary<string, string>	proto_list = new Dictionary<string, string>{
					};
					foreach(var proto in proto_list)
					{
						protoText += proto.Key + "=" + proto.Value + "\n";
					}
					paramText += AddTag(protoText, TAG_PROT);
				}

				paramText = AddTag(paramText, TAG_PARAM);
				paramText = AddTag(paramText, TAG_OC);
				return paramText;
			}
		}//public class TreePrototypeParam : ExternalParam
	}
}
