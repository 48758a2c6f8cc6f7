/*
 * Reads the list of converted terrains from a tagged text block. Each [terrain] entry inside the
 * outer TerrainConvertParam block becomes a TerrainFileInfo filled by DelTerrainFileInfos, and a
 * nested [list] block inside it becomes that entry's FileInfo array through DelFileInfos.
 */
using System;
using UnityEngine;

namespace NTerrain.Param
{
	public class TerrainConvertParam : ExternalParam
	{
		public static readonly ExternalParam.DataTag TAG_OC = new ExternalParam.DataTag("{TerrainConvertParam}", "{/TerrainConvertParam}");
		public static readonly ExternalParam.DataTag TAG_PARAM = new ExternalParam.DataTag("[param]", "[/param]");
		public static readonly ExternalParam.DataTag TAG_TERRAIN = new ExternalParam.DataTag("[terrain]", "[/terrain]");
		public static readonly ExternalParam.DataTag TAG_LIST = new ExternalParam.DataTag("[list]", "[/list]");
		/// <summary>
		/// terrainInfos stays null when the outer block is not found.
		/// </summary>
		public TerrainConvertParam(string text)
		{
			string tagText = ExternalParam.GetTagText(text, TerrainConvertParam.TAG_OC);
			if (tagText != null)
			{
				this.terrainInfos = ExternalParam.ParseArray<TerrainConvertParam.TerrainFileInfo>(tagText, TerrainConvertParam.TAG_TERRAIN, new ExternalParam.DataTag[]
				{
					TerrainConvertParam.TAG_LIST
				}, new ExternalParam.SetParamDelegate<TerrainConvertParam.TerrainFileInfo>(this.DelTerrainFileInfos<TerrainConvertParam.TerrainFileInfo>));
			}
		}
		[System.Reflection.Obfuscation(Exclude = true)]
		private void DelTerrainFileInfos<T>(ref T output, ExternalParam.DelParam param, ExternalParam.DelTag tag) where T : TerrainConvertParam.TerrainFileInfo
		{
			if (param != null)
			{
				switch (param.name)
				{
				case "terrainName":
					output.terrainName = param.param;
					break;
				case "terrainFilepath":
					output.terrainFilepath = param.param;
					break;
				case "lastConvertDate":
					output.lastConvertDate = param.param;
					break;
				}
			}
			// Assigns rather than appends, so each [list] block handled replaces fileInfos and
			// only one list survives per terrain.
			if (tag != null && tag.tag == TerrainConvertParam.TAG_LIST)
			{
				output.fileInfos = ExternalParam.ParseArray<TerrainConvertParam.FileInfo>(tag.enableText, tag.tag, null, new ExternalParam.SetParamDelegate<TerrainConvertParam.FileInfo>(this.DelFileInfos<TerrainConvertParam.FileInfo>));
			}
		}
		[System.Reflection.Obfuscation(Exclude = true)]
		private void DelFileInfos<T>(ref T output, ExternalParam.DelParam param, ExternalParam.DelTag tag) where T : TerrainConvertParam.FileInfo
		{
			if (param != null)
			{
				switch (param.name)
				{
				case "filepath":
					output.filepath = param.param;
					break;
				}
			}
		}
		public static string ToText(Edit.TerrainOutputParam outputParam)
		{
			return string.Empty;
		}
		public static TerrainConvertParam Load()
		{
			string path = "Assets/TerrainConvertParam.txt";
			return new TerrainConvertParam(string.Empty);
		}
		public TerrainConvertParam.TerrainFileInfo[] terrainInfos;
		public class TerrainFileInfo
		{
			/// <summary>
			/// These defaults apply to any key missing from the text. The date becomes
			/// DateTime.MinValue formatted by ToString in the current culture.
			/// </summary>
			public TerrainFileInfo()
			{
				this.terrainName = string.Empty;
				this.terrainFilepath = string.Empty;
				this.lastConvertDate = DateTime.MinValue.ToString();
			}
			public string terrainName;
			public string terrainFilepath;
			public string lastConvertDate;
			/// <summary>
			/// Null until a [list] block is parsed for this terrain.
			/// </summary>
			public TerrainConvertParam.FileInfo[] fileInfos;
		}
		public class FileInfo
		{
			public string filepath;
		}
	}
}
