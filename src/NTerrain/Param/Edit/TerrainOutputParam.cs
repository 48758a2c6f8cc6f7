/*
 * Holds terrain export settings read from a tagged text block. The constructor finds the outer
 * TerrainOutputParam block and ParseArray splits it into Param entries. DelParamArr fills each
 * entry's fields from key/value pairs and appends its nested [lv] and [splatlayer] blocks through
 * DelLvParamArr and DelSplatLayerParamArr. Once every entry is parsed, each Param is passed to its
 * terrain and splat-layer loaders. Inside Param, four cached static instances define the Full,
 * Splat, C_BAKE and None presets: SetPreset copies one onto an instance, and CheckPreset matches
 * an instance's flags back to a preset or returns Custom.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace NTerrain.Param.Edit
{
	public class TerrainOutputParam : ExternalParam
	{
		/// <summary>
		/// One export entry: output switches, level-of-detail settings, per-level bake sizes and
		/// splat layers. Fields prefixed edit_ have no key in DelParamArr, so parsing never sets
		/// them.
		/// </summary>
		public class Param
		{
			/// <summary>
			/// CheckPreset returns Custom when the flags match none of the four stored presets, and
			/// SetPreset has no case for Custom, so passing it leaves the instance unchanged.
			/// </summary>
			public enum Preset
			{
				None,
				Full,
				Splat,
				C_BAKE,
				Custom
			}
			/// <summary>
			/// InitTypeNormal and InitTypeAll create one of these for each level from 0 to
			/// prm_lodLevel, each with its own bake chip size.
			/// </summary>
			public class LvParam
			{
				public int level;
				public int bakeMapChipSize;
			}
			/// <summary>
			/// Only filepath through textureHeight come from [splatlayer] entries; the edit_
			/// textures and flag are never set by parsing.
			/// </summary>
			public class SplatLayerParam
			{
				public string filepath;
				public string lastUpdateTime = string.Empty;
				public bool useDirectWrite = true;
				public int splatIdx;
				public int textureWidth;
				public int textureHeight;
				public Texture2D edit_originalTexture;
				public Texture2D edit_splatMaterialTexture;
				public bool edit_forceUpdate;
			}
			public string path;
			public bool isOutputRaw;
			public bool isOutputSplatMap;
			public bool isOutputBake;
			public int uvatTexNum;
			public bool isHalfRaw;
			public bool onlyInst;
			public bool useExSplatMap;
			public string exSplatMapPath = string.Empty;
			public bool useLayer;
			public string lastConvertDate = string.Empty;
			public bool buildNormalMap;
			public bool buildBakeMap;
			public bool useBakeMap;
			public int prm_chipTextureResolution;
			public int prm_lodLevel;
			public int prm_minLodLevel;
			public string prm_planet;
			public string prm_country;
			public bool prm_existNormalMap;
			public bool prm_existOutlineMap;
			public float prm_textureMarginX;
			public float prm_textureMarginY;
			/// <summary>
			/// Parsing appends to both lists, so several [lv] or [splatlayer] blocks in one entry
			/// add up; a new Param starts with both lists empty.
			/// </summary>
			public List<TerrainOutputParam.Param.LvParam> lvParamList = new List<TerrainOutputParam.Param.LvParam>();
			public List<TerrainOutputParam.Param.SplatLayerParam> layerParamList = new List<TerrainOutputParam.Param.SplatLayerParam>();
			public bool edit_guiOpen;
			public TerrainData edit_td;
			/// <summary>
			/// Each preset instance is built the first time its getter is read and reused after
			/// that; SetPreset and CheckPreset only read from them.
			/// </summary>
			private static TerrainOutputParam.Param _PresetFull;
			private static TerrainOutputParam.Param _PresetSplat;
			private static TerrainOutputParam.Param _PresetCBake;
			private static TerrainOutputParam.Param _PresetNone;
			private GUILayoutOption[] PathOptions = new GUILayoutOption[]
			{
				GUILayout.Width(160f),
				GUILayout.Height(20f)
			};
			/// <summary>
			/// The Init methods index this array: index 2 (1024) for levels 0 and 1, and index 1
			/// (512) for deeper levels.
			/// </summary>
			private static readonly int[] bakemapTextureSizeArr = new int[]
			{
				256,
				512,
				1024
			};
			/// <summary>
			/// Differs from PresetCBake only in isOutputBake, and from PresetSplat also in
			/// buildBakeMap and useBakeMap. Because of this, no two of the four presets compare
			/// equal in PresetEqual.
			/// </summary>
			private static TerrainOutputParam.Param PresetFull
			{
				get
				{
					if (TerrainOutputParam.Param._PresetFull == null)
					{
						TerrainOutputParam.Param param = new TerrainOutputParam.Param();
						param.isOutputRaw = true;
						param.isOutputSplatMap = true;
						param.isOutputBake = true;
						param.uvatTexNum = 0;
						param.isHalfRaw = false;
						param.useExSplatMap = false;
						param.useLayer = false;
						param.onlyInst = false;
						param.buildNormalMap = true;
						param.buildBakeMap = true;
						param.useBakeMap = true;
						param.prm_chipTextureResolution = 64;
						param.prm_lodLevel = 4;
						TerrainOutputParam.Param._PresetFull = param;
					}
					return TerrainOutputParam.Param._PresetFull;
				}
			}
			private static TerrainOutputParam.Param PresetSplat
			{
				get
				{
					if (TerrainOutputParam.Param._PresetSplat == null)
					{
						TerrainOutputParam.Param param = new TerrainOutputParam.Param();
						param.isOutputRaw = true;
						param.isOutputSplatMap = true;
						param.isOutputBake = false;
						param.uvatTexNum = 0;
						param.isHalfRaw = false;
						param.useExSplatMap = false;
						param.useLayer = false;
						param.onlyInst = false;
						param.buildNormalMap = true;
						param.buildBakeMap = false;
						param.useBakeMap = false;
						param.prm_chipTextureResolution = 64;
						param.prm_lodLevel = 4;
						TerrainOutputParam.Param._PresetSplat = param;
					}
					return TerrainOutputParam.Param._PresetSplat;
				}
			}
			private static TerrainOutputParam.Param PresetCBake
			{
				get
				{
					if (TerrainOutputParam.Param._PresetCBake == null)
					{
						TerrainOutputParam.Param param = new TerrainOutputParam.Param();
						param.isOutputRaw = true;
						param.isOutputSplatMap = true;
						param.isOutputBake = false;
						param.uvatTexNum = 0;
						param.isHalfRaw = false;
						param.useExSplatMap = false;
						param.useLayer = false;
						param.onlyInst = false;
						param.buildNormalMap = true;
						param.buildBakeMap = true;
						param.useBakeMap = true;
						param.prm_chipTextureResolution = 64;
						param.prm_lodLevel = 4;
						TerrainOutputParam.Param._PresetCBake = param;
					}
					return TerrainOutputParam.Param._PresetCBake;
				}
			}
			/// <summary>
			/// Every preset sets prm_chipTextureResolution to 64 and prm_lodLevel to 4. PresetEqual
			/// does not compare these two values, so they matter only when Set copies them.
			/// </summary>
			private static TerrainOutputParam.Param PresetNone
			{
				get
				{
					if (TerrainOutputParam.Param._PresetNone == null)
					{
						TerrainOutputParam.Param param = new TerrainOutputParam.Param();
						param.isOutputRaw = false;
						param.isOutputSplatMap = false;
						param.isOutputBake = false;
						param.uvatTexNum = 0;
						param.isHalfRaw = false;
						param.useExSplatMap = false;
						param.useLayer = false;
						param.onlyInst = false;
						param.buildNormalMap = false;
						param.buildBakeMap = false;
						param.useBakeMap = false;
						param.prm_chipTextureResolution = 64;
						param.prm_lodLevel = 4;
						TerrainOutputParam.Param._PresetNone = param;
					}
					return TerrainOutputParam.Param._PresetNone;
				}
			}
			/// <summary>
			/// Copies the preset flags plus prm_lodLevel and prm_chipTextureResolution, but not
			/// useExSplatMap or useLayer. PresetEqual also compares useExSplatMap, so CheckPreset
			/// reports the preset just applied only while useExSplatMap is false, as it is in all
			/// four presets.
			/// </summary>
			public void Set(TerrainOutputParam.Param param)
			{
				this.isOutputRaw = param.isOutputRaw;
				this.isOutputBake = param.isOutputBake;
				this.isOutputSplatMap = param.isOutputSplatMap;
				this.uvatTexNum = param.uvatTexNum;
				this.isHalfRaw = param.isHalfRaw;
				this.onlyInst = param.onlyInst;
				this.buildNormalMap = param.buildNormalMap;
				this.buildBakeMap = param.buildBakeMap;
				this.useBakeMap = param.useBakeMap;
				this.prm_lodLevel = param.prm_lodLevel;
				this.prm_chipTextureResolution = param.prm_chipTextureResolution;
			}
			/// <summary>
			/// Compares only the output flags and uvatTexNum. Path, LOD numbers, planet, country
			/// and both lists have no effect on which preset matches.
			/// </summary>
			public bool PresetEqual(TerrainOutputParam.Param param)
			{
				return this.isOutputRaw == param.isOutputRaw && this.isOutputSplatMap == param.isOutputSplatMap && this.isOutputBake == param.isOutputBake && this.uvatTexNum == param.uvatTexNum && this.isHalfRaw == param.isHalfRaw && this.useExSplatMap == param.useExSplatMap && this.onlyInst == param.onlyInst && this.buildNormalMap == param.buildNormalMap && this.buildBakeMap == param.buildBakeMap && this.useBakeMap == param.useBakeMap;
			}
			/// <summary>
			/// Resets the flags to the None-preset values, restores the default LOD settings and
			/// rebuilds lvParamList. buildBakeMap, path, the texture margins and layerParamList
			/// keep whatever they held before.
			/// </summary>
			public void InitTypeNormal()
			{
				this.isOutputRaw = false;
				this.isOutputSplatMap = false;
				this.isOutputBake = false;
				this.uvatTexNum = 0;
				this.isHalfRaw = false;
				this.useExSplatMap = false;
				this.useLayer = false;
				this.onlyInst = false;
				this.buildNormalMap = false;
				this.useBakeMap = false;
				this.exSplatMapPath = string.Empty;
				this.prm_chipTextureResolution = 64;
				this.prm_lodLevel = 4;
				this.prm_minLodLevel = 0;
				this.prm_planet = null;
				this.prm_country = null;
				this.prm_existNormalMap = false;
				// Clearing first stops the list from growing when the method runs again on the
				// same instance.
				this.lvParamList.Clear();
				// The bound is inclusive, so there are prm_lodLevel + 1 entries. With prm_lodLevel
				// 4 the levels are 0 to 4: levels 0 and 1 get 1024, and levels 2, 3 and 4 get 512.
				for (int i = 0; i <= this.prm_lodLevel; i++)
				{
					TerrainOutputParam.Param.LvParam lvParam = new TerrainOutputParam.Param.LvParam();
					lvParam.level = i;
					if (i <= 1)
					{
						lvParam.bakeMapChipSize = TerrainOutputParam.Param.bakemapTextureSizeArr[2];
					}
					else
					{
						lvParam.bakeMapChipSize = TerrainOutputParam.Param.bakemapTextureSizeArr[1];
					}
					this.lvParamList.Add(lvParam);
				}
			}
			/// <summary>
			/// Applies the same resets and builds the same five-level list as InitTypeNormal.
			/// </summary>
			public void InitTypeAll()
			{
				this.isOutputRaw = false;
				this.isOutputSplatMap = false;
				this.isOutputBake = false;
				this.uvatTexNum = 0;
				this.isHalfRaw = false;
				this.useExSplatMap = false;
				this.useLayer = false;
				this.onlyInst = false;
				this.buildNormalMap = false;
				this.useBakeMap = false;
				this.exSplatMapPath = string.Empty;
				this.prm_chipTextureResolution = 64;
				this.prm_lodLevel = 4;
				this.prm_minLodLevel = 0;
				this.prm_planet = null;
				this.prm_country = null;
				this.prm_existNormalMap = false;
				this.lvParamList.Clear();
				for (int i = 0; i <= this.prm_lodLevel; i++)
				{
					TerrainOutputParam.Param.LvParam lvParam = new TerrainOutputParam.Param.LvParam();
					lvParam.level = i;
					if (i <= 1)
					{
						lvParam.bakeMapChipSize = TerrainOutputParam.Param.bakemapTextureSizeArr[2];
					}
					else
					{
						lvParam.bakeMapChipSize = TerrainOutputParam.Param.bakemapTextureSizeArr[1];
					}
					this.lvParamList.Add(lvParam);
				}
			}
			/// <summary>
			/// Checks Full, Splat, C_BAKE and None in that order. The presets differ in at least
			/// one compared flag, so at most one can match and the order does not change the
			/// result.
			/// </summary>
			public TerrainOutputParam.Param.Preset CheckPreset()
			{
				if (this.PresetEqual(TerrainOutputParam.Param.PresetFull))
				{
					return TerrainOutputParam.Param.Preset.Full;
				}
				if (this.PresetEqual(TerrainOutputParam.Param.PresetSplat))
				{
					return TerrainOutputParam.Param.Preset.Splat;
				}
				if (this.PresetEqual(TerrainOutputParam.Param.PresetCBake))
				{
					return TerrainOutputParam.Param.Preset.C_BAKE;
				}
				if (this.PresetEqual(TerrainOutputParam.Param.PresetNone))
				{
					return TerrainOutputParam.Param.Preset.None;
				}
				return TerrainOutputParam.Param.Preset.Custom;
			}
			public void SetPreset(TerrainOutputParam.Param.Preset preset)
			{
				switch (preset)
				{
				case TerrainOutputParam.Param.Preset.Full:
					this.Set(TerrainOutputParam.Param.PresetFull);
					break;
				case TerrainOutputParam.Param.Preset.Splat:
					this.Set(TerrainOutputParam.Param.PresetSplat);
					break;
				case TerrainOutputParam.Param.Preset.C_BAKE:
					this.Set(TerrainOutputParam.Param.PresetCBake);
					break;
				case TerrainOutputParam.Param.Preset.None:
					this.Set(TerrainOutputParam.Param.PresetNone);
					break;
				}
			}
			public bool DrawGUI(string name)
			{
				return false;
			}
			public void LoadTerrainData(string filepath)
			{
			}
			public void LoadSplatLayerTextures(List<TerrainOutputParam.Param.SplatLayerParam> layerParamList)
			{
			}
		}
		/// <summary>
		/// The constructor looks for this outer tag. TAG_PARAM separates entries inside it, and the
		/// LV and splat-layer tags mark the nested blocks handed to DelParamArr.
		/// </summary>
		public static readonly ExternalParam.DataTag TAG_OC = new ExternalParam.DataTag("{TerrainOutputParam}", "{/TerrainOutputParam}");
		public static readonly ExternalParam.DataTag TAG_PARAM = new ExternalParam.DataTag("{param}", "{/param}");
		public static readonly ExternalParam.DataTag TAG_LV_PARAM = new ExternalParam.DataTag("[lv]", "[/lv]");
		public static readonly ExternalParam.DataTag TAG_SPLAT_LAYER_PARAM = new ExternalParam.DataTag("[splatlayer]", "[/splatlayer]");
		/// <summary>
		/// Stays null when the constructor receives null or empty text.
		/// </summary>
		public TerrainOutputParam.Param[] paramArr;
		public TerrainOutputParam(string text)
		{
			if (!string.IsNullOrEmpty(text))
			{
				string tagText = ExternalParam.GetTagText(text, TerrainOutputParam.TAG_OC);
				// DelParamArr is the callback that fills each parsed Param, from either a
				// key/value pair or one of the two nested tags listed here.
				this.paramArr = ExternalParam.ParseArray<TerrainOutputParam.Param>(tagText, TerrainOutputParam.TAG_PARAM, new ExternalParam.DataTag[]
				{
					TerrainOutputParam.TAG_LV_PARAM,
					TerrainOutputParam.TAG_SPLAT_LAYER_PARAM
				}, new ExternalParam.SetParamDelegate<TerrainOutputParam.Param>(this.DelParamArr<TerrainOutputParam.Param>));
				// The loaders run only after parsing, so each entry already has its final path and
				// layerParamList. LoadTerrainData runs only for entries with useLayer set, while
				// LoadSplatLayerTextures runs for every entry.
				TerrainOutputParam.Param[] outputParams = this.paramArr;
				for (int i = 0; i < outputParams.Length; i++)
				{
					TerrainOutputParam.Param param = outputParams[i];
					if (param.useLayer)
					{
						param.LoadTerrainData(param.path);
					}
					param.LoadSplatLayerTextures(param.layerParamList);
				}
			}
		}
		public void OverwriteTerrainOutputParam()
		{
			TerrainOutputParam.Param[] outputParams = this.paramArr;
			for (int i = 0; i < outputParams.Length; i++)
			{
				TerrainOutputParam.Param param = outputParams[i];
				// The file goes in a Params folder under the directory that holds param.path and
				// is named from prm_country; for example, country "jp" gives jp_splatlayers.txt.
				string directoryName = Path.GetDirectoryName(param.path);
				string path = directoryName + "/Params/" + param.prm_country + "_splatlayers.txt";
			}
		}
		/// <summary>
		/// Each key maps to the field of the same name, and unknown keys are ignored. A failed
		/// TryParse still writes false or 0, replacing what the field held. Floats here are parsed
		/// with the current culture, so the decimal separator they accept depends on the machine's
		/// locale.
		/// </summary>
		private void DelParamArr<T>(ref T output, ExternalParam.DelParam param, ExternalParam.DelTag tag) where T : TerrainOutputParam.Param
		{
			// param and tag are checked separately, so one call can deliver a key/value pair, a
			// nested block, or both.
			if (param != null)
			{
				switch (param.name)
				{
				case "path":
					output.path = param.param;
					break;
				case "isOutputRaw":
					bool.TryParse(param.param, out output.isOutputRaw);
					break;
				case "isOutputSplatMap":
					bool.TryParse(param.param, out output.isOutputSplatMap);
					break;
				case "isOutputBake":
					bool.TryParse(param.param, out output.isOutputBake);
					break;
				case "uvatTexNum":
					int.TryParse(param.param, out output.uvatTexNum);
					break;
				case "isHalfRaw":
					bool.TryParse(param.param, out output.isHalfRaw);
					break;
				case "onlyInst":
					bool.TryParse(param.param, out output.onlyInst);
					break;
				case "buildNormalMap":
					bool.TryParse(param.param, out output.buildNormalMap);
					break;
				case "buildBakeMap":
					bool.TryParse(param.param, out output.buildBakeMap);
					break;
				case "useBakeMap":
					bool.TryParse(param.param, out output.useBakeMap);
					break;
				case "useExSplatMap":
					bool.TryParse(param.param, out output.useExSplatMap);
					break;
				case "exSplatMapPath":
					output.exSplatMapPath = param.param;
					break;
				case "useLayer":
					bool.TryParse(param.param, out output.useLayer);
					break;
				case "lastConvertDate":
					output.lastConvertDate = param.param;
					break;
				case "prm_chipTextureResolution":
					int.TryParse(param.param, out output.prm_chipTextureResolution);
					break;
				case "prm_lodLevel":
					int.TryParse(param.param, out output.prm_lodLevel);
					break;
				case "prm_minLodLevel":
					int.TryParse(param.param, out output.prm_minLodLevel);
					break;
				case "prm_planet":
					output.prm_planet = param.param;
					break;
				case "prm_country":
					output.prm_country = param.param;
					break;
				case "prm_textureMarginX":
					float.TryParse(param.param, out output.prm_textureMarginX);
					break;
				case "prm_textureMarginY":
					float.TryParse(param.param, out output.prm_textureMarginY);
					break;
				}
			}
			// Nested blocks are parsed with no further nested tags, and their results are appended
			// to the lists rather than assigned.
			if (tag != null)
			{
				if (tag.tag == TerrainOutputParam.TAG_LV_PARAM)
				{
					output.lvParamList.AddRange(ExternalParam.ParseArray<TerrainOutputParam.Param.LvParam>(tag.enableText, tag.tag, null, new ExternalParam.SetParamDelegate<TerrainOutputParam.Param.LvParam>(this.DelLvParamArr<TerrainOutputParam.Param.LvParam>)));
				}
				if (tag.tag == TerrainOutputParam.TAG_SPLAT_LAYER_PARAM)
				{
					output.layerParamList.AddRange(ExternalParam.ParseArray<TerrainOutputParam.Param.SplatLayerParam>(tag.enableText, tag.tag, null, new ExternalParam.SetParamDelegate<TerrainOutputParam.Param.SplatLayerParam>(this.DelSplatLayerParamArr<TerrainOutputParam.Param.SplatLayerParam>)));
				}
			}
		}
		/// <summary>
		/// Reads only level and bakeMapChipSize, and text that fails to parse becomes 0. The tag
		/// argument is never used, because [lv] blocks are parsed with no nested tags.
		/// </summary>
		[System.Reflection.Obfuscation(Exclude = true)]
		private void DelLvParamArr<T>(ref T output, ExternalParam.DelParam param, ExternalParam.DelTag tag) where T : TerrainOutputParam.Param.LvParam
		{
			if (param != null)
			{
				switch (param.name)
				{
				case "level":
					int.TryParse(param.param, out output.level);
					break;
				case "bakeMapChipSize":
					int.TryParse(param.param, out output.bakeMapChipSize);
					break;
				}
			}
		}
		/// <summary>
		/// useDirectWrite starts true but becomes false when its text fails to parse.
		/// lastUpdateTime stays empty when its key is absent.
		/// </summary>
		[System.Reflection.Obfuscation(Exclude = true)]
		private void DelSplatLayerParamArr<T>(ref T output, ExternalParam.DelParam param, ExternalParam.DelTag tag) where T : TerrainOutputParam.Param.SplatLayerParam
		{
			if (param != null)
			{
				switch (param.name)
				{
				case "filepath":
					output.filepath = param.param;
					break;
				case "lastUpdateTime":
					output.lastUpdateTime = param.param;
					break;
				case "useDirectWrite":
					bool.TryParse(param.param, out output.useDirectWrite);
					break;
				case "splatIdx":
					int.TryParse(param.param, out output.splatIdx);
					break;
				case "textureWidth":
					int.TryParse(param.param, out output.textureWidth);
					break;
				case "textureHeight":
					int.TryParse(param.param, out output.textureHeight);
					break;
				}
			}
		}
		public static string ToText(TerrainOutputParam prm)
		{
			return ExternalParam.AddTag(string.Empty, TerrainOutputParam.TAG_OC);
		}
		public static string ToTextLayerParam(TerrainOutputParam.Param prm)
		{
			return ExternalParam.AddTag(string.Empty, TerrainOutputParam.TAG_OC);
		}
	}
}
