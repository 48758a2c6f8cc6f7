/*
 * Reads and writes terrain detail layers as tagged text. The constructor pulls every
 * detail-prototype block out of the outer `{DetailParam}` tag. For each block it reads the
 * name=value lines of the `[param]` section first, and then the comma-separated rows of the
 * `[map]` section, whose grid size comes from those parameters. `ToText` goes the other way: it
 * wraps each textured detail layer of a `TerrainData` in the same tags and masks out cells at or
 * below sea level.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;

namespace NTerrain.Param
{
	public	class	DetailParam	: ExternalParam
	{
		public	static	readonly DataTag	TAG_OC		= new DataTag("{DetailParam}", "{/DetailParam}");
		public	static	readonly DataTag	TAG_PROT	= new DataTag("[detailprototype]", "[/detailprototype]");
		public	static	readonly DataTag	TAG_PARAM	= new DataTag("[param]", "[/param]");
		public	static	readonly DataTag	TAG_MAP		= new DataTag("[map]", "[/map]");
		//------
		public	NDetailPrototype[]	detailPrototypes;

		/// <summary>
		/// If the outer tag is absent, or no prototype block is found, `detailPrototypes` stays
		/// null rather than becoming an empty array.
		/// </summary>
		public DetailParam(string text)
		{
			string t = ExternalParam.GetTagText(text, TAG_OC);

			if (t != null) {
				List<NDetailPrototype>	list = new List<NDetailPrototype>();

				string[] mkn = ExternalParam.GetTagTexts(t, TAG_PROT);
				if (mkn != null) {
					foreach (string s in mkn) {
						NDetailPrototype	p = new NDetailPrototype();

						// Names that no case handles are ignored. A value that fails to parse
						// leaves its field at 0, because `TryParse` writes the default on failure.
						// Floats use the invariant culture, so "0.5" parses the same under any
						// locale.
						string pt = ExternalParam.GetTagText(s, TAG_PARAM);
						string[] pk = pt.Split('\n');
						foreach (string pkv in pk) {
							Match	m = GetParameters(pkv);
							string	n = m.Groups["name"].Value;
							string	v = m.Groups["param"].Value;

							switch (n) {
								case	"texturePath":				p.texturePath = v;													break;
								case	"detailWidth":				int.TryParse	(v, out p.detailWidth);			break;
								case	"detailHeight":				int.TryParse	(v, out p.detailHeight);		break;
								case	"minWidth":					float.TryParse	(v, NumberStyles.Float, CultureInfo.InvariantCulture, out p.minWidth);			break;
								case	"minHeight":				float.TryParse	(v, NumberStyles.Float, CultureInfo.InvariantCulture, out p.minHeight);			break;
								case	"maxWidth":					float.TryParse	(v, NumberStyles.Float, CultureInfo.InvariantCulture, out p.maxWidth);			break;
								case	"maxHeight":				float.TryParse	(v, NumberStyles.Float, CultureInfo.InvariantCulture, out p.maxHeight);			break;
							}
						}

						//--------

						string	mt = ExternalParam.GetTagText(s, TAG_MAP);
						// The map is indexed [x, y] and sized from `detailWidth` and
						// `detailHeight`, so the parameters must be read before this line. For
						// example, width 3, height 2 and the rows "1,0,2" and "0,0,1" give
						// map[2,0] = 2 and map[2,1] = 1.
						p.map = new int[p.detailWidth, p.detailHeight];

						// Blank lines are dropped, so a newline right after the tag does not shift
						// the rows. Extra fields, such as the empty one after a trailing comma,
						// are never read because only `detailWidth` fields per row are parsed.
						string[] ctx = mt.Split(new char[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
						for (int y = 0; y < p.detailHeight; y++) {
							string[] vs = ctx[y].Split(',');

							for (int x = 0; x < p.detailWidth; x++) {
								int.TryParse(vs[x], out p.map[x, y]);
							}
						}

						list.Add(p);
					}
				}

				if ((list != null) && (list.Count > 0)) {
					detailPrototypes = list.ToArray();
				}
			}
		}
		//--------
		public struct NDetailPrototype
		{
			public	string	texturePath;
			public	int		detailWidth;
			public	int		detailHeight;
			public	float	minWidth;
			public	float	minHeight;
			public	float	maxWidth;
			public	float	maxHeight;
			//------
			public int[,] map { get; set; }
			//--------

			public int GetMapY(float f)
			{
				int h = detailHeight;

				// The result stays within the last index; for example f = 1 with h = 64
				// gives 63.
				return (Mathf.Clamp(((int)((h) * f)), 0, h - 1));
			}

			/// <summary>
			/// Uses the same truncate-then-clamp mapping as `GetMapY`, but along the width. A
			/// negative f clamps to 0: f = -0.2 with w = 32 gives (int)-6.4 = -6, which becomes 0.
			/// </summary>
			public int GetMapX(float f)
			{
				int w = detailWidth;

				return (Mathf.Clamp(((int)((w) * f)), 0, w - 1));
			}
		}
		//--------
		public	static string ToText(TerrainData td)
		{
			int	w	= td.detailWidth;
			int	h	= td.detailHeight;

			string txt = string.Empty;

			if ((td.detailPrototypes != null) && (td.detailPrototypes.Length > 0)) {
				int	n	= td.detailPrototypes.Length;
				// The whole heightmap is fetched once and reused as a sea-level mask for every
				// prototype.
				float[,]	heights = td.GetHeights(0, 0, td.heightmapWidth, td.heightmapHeight);

				for (int i = 0; i < n; i++) {
					DetailPrototype	dp	= td.detailPrototypes[i];

					int[,]	map = td.GetDetailLayer(0, 0, w, h, i);
					string	t	= string.Empty;

					//----
					if (dp.prototypeTexture == null) {
						// Prototypes without a texture produce no block, so the output can hold
						// fewer prototype blocks than the terrain has layers.
						continue;
					}
					//-------------------------------
					//---- Parameters ---------------
					//-------------------------------
					string	pt	= string.Empty;

					Dictionary<string, string>	dic = new	Dictionary<string, string>();

					foreach (KeyValuePair<string, string> kvp in dic) {
						pt += kvp.Key + "=" + kvp.Value + "\n";
					}
					t	+= AddTag(pt, TAG_PARAM);
				
					//-------------------------------
					//---- Map ----------------------
					//-------------------------------
					string	mt	= string.Empty;

					// Integer ratio from detail cells to heightmap samples. For example,
					// heightmapResolution 512 and detailResolution 256 give 2, so detail cell (x,
					// y) samples heights[2x, 2y].
					int	hr	= td.heightmapResolution / td.detailResolution;

					for (int x = 0; x < w; x++) {
						for (int y = 0; y < h; y++) {
							// Each written line holds one x and h values. A cell whose sampled
							// height is above sea level copies map[y, w - 1 - x]; any other cell
							// is written as 0.
							if (heights[x * hr, y * hr] > ConstParam.TERRAIN_SEALEVEL_VALUE) {
								mt	+= (map[y, w - 1 - x] + ",");
							} else {
								mt	+= ("0" + ",");
							}
						}

						mt	+= ("\n");
					}

					t	+= AddTag(mt, TAG_MAP);
					//-------------------------------
					//-------------------------------
					//-------------------------------
					txt	+= AddTag(t, TAG_PROT);
				}
			}

			// The outer tag is always added, so a terrain with no detail prototypes still yields
			// an empty tagged block.
			txt = AddTag(txt, TAG_OC);

			return	txt;
		}

	}
}
