/*
 * Converts tree placements between Unity TreeInstance arrays, a compact ObjInstParam form and a
 * tagged text format. The text constructor reads autoPlacementIndex from [param] blocks and builds
 * one ObjInstParam per [instance] block, accepting both short and long key names. In ObjInstParam
 * the colour's alpha byte carries the prototype index. ToInstanceData(TreeInstance[]) packs it
 * there and drops trees at or below sea level; ToInstanceData(ObjInstParam[]) unpacks it into
 * prototypeIndex and restores alpha to 255. The ToText overloads emit one [instance] block per
 * tree.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;

namespace NTerrain
{
	namespace Param
	{
		public class TreeInstanceParam : ExternalParam
		{
			public int				autoPlacementIndex = 0;
			/// <summary>
			/// Stays null unless at least one [instance] block is read, so text without instances
			/// gives null rather than an empty array.
			/// </summary>
			public ObjInstParam[]	instances = null;

			public struct ObjInstHeader
			{
				public int		objCount;
			}
			/// <summary>
			/// In this record color.a holds the prototype index, not a colour channel, so only
			/// indices 0 to 255 fit.
			/// </summary>
			public struct ObjInstParam
			{
				public Vector3	position;
				public float	widthScale;
				public float	heightScale;
				public Color32	color;
				public float	rotY;
			}

			
			public static readonly DataTag	TAG_OC = new DataTag("{TreeInstanceParam}", "{/TreeInstanceParam}");
			public static readonly DataTag	TAG_PARAM = new DataTag("[param]", "[/param]");
			public static readonly DataTag	TAG_INST = new DataTag("[instance]", "[/instance]");


			/// <summary>
			/// コンストラクタ
			/// </summary>
			public TreeInstanceParam()
			{
			}


			public TreeInstanceParam(string text)
			{

				string	tree_inst_text = GetTagText(text, TAG_OC);
				if (tree_inst_text != null) {
					// パラメータ
					string[]	param_texts = GetTagTexts(tree_inst_text, TAG_PARAM);
					// Every [param] block is scanned, so an autoPlacementIndex in a later block
					// overrides an earlier one. With no block, the field stays 0.
					foreach (string one in param_texts ?? new string[0]) {
						Match	matches = GetParameters(one);
						string	tag = matches.Groups["name"].Value;
						string	value = matches.Groups["param"].Value;

						switch (tag)
						{
							// 非表示
						case	"autoPlacementIndex":
							// A bad number sets autoPlacementIndex to 0, since TryParse writes 0
							// on failure.
							int.TryParse(value, out autoPlacementIndex);
							break;
						}
					}//foreach(one in datas)

					// インスタンスデータ
					List<ObjInstParam>	instanceList = new List<ObjInstParam>();
					string[]	inst_texts = GetTagTexts(tree_inst_text, TAG_INST);
					if (inst_texts != null) {
						for (int i=0, length=inst_texts.Length; i < length; i++) {
							string	inst_text = inst_texts[i];
							ObjInstParam	objInst;
							// 初期化
							objInst = new ObjInstParam();
							// Defaults for keys the block omits: index 0, origin position, zero
							// width and height scale, white colour and no rotation.
							int		nProtIndex = 0;
							float	posX = 0.0f, posY = 0.0f, posZ = 0.0f;
							float	nWidthScale = 0.0f, nHeightScale = 0.0f;
							Color	col = Color.white;
							float	rotY = 0.0f;
							string[]	inst_texts2 = inst_text.Split('\n');
							// Lines are read one key at a time. Where a field has both a short and
							// a long name, such as pX and positionX, whichever appears last in the
							// block wins.
							foreach (string one in inst_texts2) {
								Match	matches = GetParameters(one);
								string	tag = matches.Groups["name"].Value;
								string	value = matches.Groups["param"].Value;

								switch (tag)
								{
									// 非表示
								case	"protIdx":
									int.TryParse(value, out nProtIndex);
									break;
								case	"pX":
									float.TryParse(value, out posX);
									break;
								case	"pY":
									float.TryParse(value, out posY);
									break;
								case	"pZ":
									float.TryParse(value, out posZ);
									break;
								case	"sW":
									float.TryParse(value, out nWidthScale);
									break;
								case	"sH":
									float.TryParse(value, out nHeightScale);
									break;
								case	"color":
									// ParseColor supplies the colour; its alpha byte is then
									// replaced by the prototype index, as ToInstanceData does.
									col = ParseColor(value);
									break;
								case	"rY":
									float.TryParse(value, out rotY);
									break;

								default:
									// Long key names are checked only after every short name has
									// missed; both sets write the same locals.
									switch (tag)
									{
										// 表示
									case	"prototypeIndex":
										int.TryParse(value, out nProtIndex);
										break;
									case	"positionX":
										float.TryParse(value, out posX);
										break;
									case	"positionY":
										float.TryParse(value, out posY);
										break;
									case	"positionZ":
										float.TryParse(value, out posZ);
										break;
									case	"widthScale":
										float.TryParse(value, out nWidthScale);
										break;
									case	"heightScale":
										float.TryParse(value, out nHeightScale);
										break;

									default:
										break;
									}
									break;
								}//switch(key)
							}//foreach(one in inst_texts)
							objInst.position = new Vector3(posX, posY, posZ);
							objInst.widthScale = nWidthScale;
							objInst.heightScale = nHeightScale;
							objInst.rotY = rotY;
							objInst.color = col;
							// The byte cast keeps the low 8 bits, so a prototype index of 300 is
							// stored as 44.
							objInst.color.a = (byte)nProtIndex;
							instanceList.Add(objInst);
						}//for (int i=0, length=inst_texts.Length; i < length; i++)
					}//if (inst_texts != null)
					if (instanceList.Count > 0) {
						instances = instanceList.ToArray();
					}
				}//if (tree_inst_text != null)
			}//public TreeInstanceParam(string text)

			/// <summary>
			/// Emits one [instance] block per tree from proto_list's entries. It then wraps the
			/// whole text in [param] and then in the outer tag, so the instance blocks sit inside
			/// [param].
			/// </summary>
			public static string	ToText(int autoPlacementIndex, TreeInstance[] trees)
			{
				string	text = string.Empty;
				string	paramText = string.Empty;
				Dictionary<string, string>	param_list = new Dictionary<string, string>{};
				foreach(var param in param_list)
				{
					paramText += param.Key + "=" + param.Value + "\n";
				}
				text += paramText;

				for (int i=0, length=trees.Length; i < length; i++) {
					TreeInstance	detailInst = trees[i];
					string	protoText = string.Empty;
					Dictionary<string, string>	proto_list = new Dictionary<string, string>{};
					foreach(var proto in proto_list)
					{
						protoText += proto.Key + "=" + proto.Value + "\n";
					}
					text += AddTag(protoText, TAG_INST);
				}

				text = AddTag(text, TAG_PARAM);
				text = AddTag(text, TAG_OC);
				return text;
			}

			public static string	ToText(ObjInstParam[] trees)
			{
				string	text = string.Empty;
				string	paramText = string.Empty;
				Dictionary<string, string>	param_list = new Dictionary<string, string>{};
				foreach(var param in param_list)
				{
					paramText += param.Key + "=" + param.Value + "\n";
				}
				text += paramText;
				for (int i=0, length=trees.Length; i < length; i++) {
					ObjInstParam	detailInst = trees[i];
					// Only trees strictly above TERRAIN_SEALEVEL_VALUE get a block, so a tree
					// exactly at sea level is left out, as in ToInstanceData.
					if (detailInst.position.y > ConstParam.TERRAIN_SEALEVEL_VALUE)	//海より上
					{
						string	protoText = string.Empty;
						Dictionary<string, string>	proto_list = new Dictionary<string, string>{};
						foreach(var proto in proto_list)
						{
							protoText += proto.Key + "=" + proto.Value + "\n";
						}
						text += AddTag(protoText, TAG_INST);
					}
				}

				text = AddTag(text, TAG_PARAM);
				text = AddTag(text, TAG_OC);
				return text;
			}

			public static ObjInstParam[]	ToInstanceData(TreeInstance[] trees)
			{
				// Null or empty input returns null, but input whose trees all lie at or below sea
				// level returns an empty array.
				if (trees == null || trees.Length <= 0) {
					return null;
				}
				int		total = trees.Length;
				List<ObjInstParam>	instList = new List<ObjInstParam>();
				for (int i = 0; i < total; i++) {
					TreeInstance	treeInstance = trees[i];
					ObjInstParam	objInstParam;
					// 初期化
					objInstParam = new ObjInstParam();
					// 海より下なら置かない
					if (treeInstance.position.y > ConstParam.TERRAIN_SEALEVEL_VALUE) {
						objInstParam.position = treeInstance.position;
						objInstParam.widthScale = treeInstance.widthScale;
						objInstParam.heightScale = treeInstance.heightScale;
						objInstParam.color = treeInstance.color;
						// The byte cast keeps only indices 0 to 255 intact;
						// ToInstanceData(ObjInstParam[]) reads the index back from here.
						objInstParam.color.a = (byte)treeInstance.prototypeIndex;
						// Each call draws a fresh angle from 0 to 360 with UnityEngine.Random, so
						// converting the same trees twice gives different rotY values.
						objInstParam.rotY = UnityEngine.Random.Range(0.0f, 360.0f);
						instList.Add(objInstParam);
					}
				}//for (int i = 0; i < total; i++)

				return instList.ToArray();
			}
			public static TreeInstance[]	ToInstanceData(ObjInstParam[] trees)
			{
				// Null input yields an empty array rather than null, unlike the other overload.
				List<TreeInstance>	treeList = new List<TreeInstance>();
				if (trees != null) {
					for (int i=0, length=trees.Length; i < length; i++) {
						ObjInstParam	objInstParam = trees[i];
						TreeInstance	treeInstance;
						// 初期化
						treeInstance = new TreeInstance();
						treeInstance.prototypeIndex = (int)objInstParam.color.a;
						// objInstParam is a copy of the struct element, so resetting alpha here
						// leaves the caller's array still carrying the index while the
						// TreeInstance gets an opaque colour. rotY is not copied.
						objInstParam.color.a = 255;
						treeInstance.position = objInstParam.position;
						treeInstance.widthScale = objInstParam.widthScale;
						treeInstance.heightScale = objInstParam.heightScale;
						treeInstance.color = objInstParam.color;
						// ObjInstParam stores no lightmap colour, so every converted tree gets
						// white.
						treeInstance.lightmapColor = Color.white;
						treeList.Add(treeInstance);
					}
				}
				return treeList.ToArray();
			}
		}//public class TreeInstanceParam : ExternalParam
	}
}
