/*
 * Builds asset bunch names, parses terrain and splat file names into planet, country and LOD level
 * with regular expressions, and writes text and binary files. Each parser returns null as soon as
 * any part fails to match, never a half-filled value.
 */
using UnityEngine;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

public class AssetUtil
{
	public class ParseTerrainFilenameValue
	{
		public string planet;
		public string country;
		public int lodLevel;
		public int minLodLevel;
	}

	public static string GetTerrainGridBunchName(int lodLevel, int gridX, int gridY)
	{
        // Above level 1, the grid coordinates are halved so that each 2 x 2 block of cells shares
        // one bunch: level 3 at (5, 12) gives "L3_002_006_bunch", while level 1 at (5, 12) gives
        // "L1_005_012_bunch".
        if (lodLevel > 1)
        {
            gridX /= 2;
            gridY /= 2;
        }

        return string.Format("L{0}_{1:000}_{2:000}_bunch", lodLevel, gridX, gridY);
	}

	public static string GetTerrainHeightMapBunchName(int lodLevel, int gridX, int gridY)
	{
        return "bunch";
	}

	public static ParseTerrainFilenameValue ParseTerrainFilename(string filepath, string planetPath)
	{
		ParseTerrainFilenameValue ret = new ParseTerrainFilenameValue();

		// 惑星
		string planetPattern = planetPath + @"(?<planet>[\w]*)";

		// 地域/ LODレベル
		string countryPattern = @"(?<country>[\w]*)_L(?<minlodlevel>\d)_L(?<lodlevel>\d)*";
		string filename = Path.GetFileNameWithoutExtension(filepath);
		Match match = Regex.Match(filename, countryPattern);
		if (match.Groups["country"].Success)
		{
			ret.country = match.Groups["country"].Value;
		}
		else
		{
			ret.country = string.Empty;
			return null;
		}
		if (match.Groups["minlodlevel"].Success)
		{
			ret.minLodLevel = int.Parse(match.Groups["minlodlevel"].Value);
		}
		else
		{
			ret.minLodLevel = -1;
			return null;
		}
		if (match.Groups["lodlevel"].Success)
		{
			ret.lodLevel = int.Parse(match.Groups["lodlevel"].Value);
		}
		else
		{
			ret.lodLevel = -1;
			return null;
		}

		// 惑星
		match = Regex.Match(filepath, planetPattern);
		if (match.Groups["planet"].Success)
		{
			ret.planet = match.Groups["planet"].Value;
		}
		else
		{
			ret.planet = string.Empty;
			return null;
		}

		return ret;
	}

	public static ParseTerrainFilenameValue ParseTerrainSplatFilename(string filepath, string planetPath)
	{
		ParseTerrainFilenameValue ret = new ParseTerrainFilenameValue();

		// 惑星
		string planetPattern = planetPath + @"(?<planet>[\w]*)";

		// 地域/ LODレベル
		string countryPattern = @"(?<country>[\w]*)_l(?<lodlevel>\d)*";
		string filename = Path.GetFileNameWithoutExtension(filepath);	// .unity3d
		Match match = Regex.Match(filename, countryPattern);
		if (match.Groups["country"].Success)
		{
			ret.country = match.Groups["country"].Value;
		}
		else
		{
			ret.country = string.Empty;
			return null;
		}
		if (match.Groups["lodlevel"].Success)
		{
			ret.lodLevel = int.Parse(match.Groups["lodlevel"].Value);
		}
		else
		{
			ret.lodLevel = -1;
			return null;
		}

		// 惑星
		match = Regex.Match(filepath, planetPattern);
		if (match.Groups["planet"].Success)
		{
			ret.planet = match.Groups["planet"].Value;
		}
		else
		{
			ret.planet = string.Empty;
			return null;
		}
		
		return ret;
	}

	public static string[] GetTerrainDependencies(string terrainPath)
	{
		
		return null;
	}

	public static string GetOSDirectoryName(string osName)
	{
		// The match is case-sensitive; any name lacking "Mac" gives "Android".
		if(osName.Contains("Mac"))
		{
			return "iPhone";
		}
		else
		{
			return "Android";
		}
	}

	public static void CreateDirectory(string directoryPath)
	{
		if(!Directory.Exists(directoryPath))
		{
			Directory.CreateDirectory(directoryPath);
		}
	}

	/// <summary>
	/// Appends ".txt" and returns 1 on success or -1 if writing throws. A read-only file is
	/// unlocked first and relocked afterwards, even when the write failed.
	/// </summary>
	public static int CreateTextFile(string filepath, string output, bool isReadonly = false)
	{
		const string EXT = ".txt";
		string path = filepath + EXT;
		int result = -1;

		if (isReadonly && File.Exists(path))
		{
			// Readonlyを解除する
			FileAttributes attr = File.GetAttributes(path);
			attr &= ~FileAttributes.ReadOnly;
			File.SetAttributes(path, attr);
		}
		
		try
		{
			using (FileStream fs = new FileStream(path, FileMode.OpenOrCreate, FileAccess.Write))
			{
				// OpenOrCreate keeps old content, so the stream is truncated before writing.
				fs.SetLength(0);
				BinaryWriter w = new BinaryWriter(fs);
				w.Write(Encoding.UTF8.GetBytes(output));
				w.Close();
				result = 1;
			}
		}
		catch
		{
			result = -1;
		}
		
		if (isReadonly && File.Exists(path))
		{
			FileAttributes attr = File.GetAttributes(path);
			attr |= FileAttributes.ReadOnly;
			File.SetAttributes(path, attr);
		}

		return result;
	}

	/// <summary>
	/// Appends ".bin" and truncates like CreateTextFile, but exceptions propagate to the caller.
	/// </summary>
	public static void CreateBinaryFile(string filepath, byte[] output)
	{
		const string EXT = ".bin";
		FileStream fs = new FileStream(filepath + EXT, FileMode.OpenOrCreate, FileAccess.Write);
		fs.SetLength(0);
		BinaryWriter w = new BinaryWriter(fs);
		w.Write(output);
		w.Close();
	}

    public static T LoadFromEditor<T>(string filepath) where T : Object
    {
        T res = null;
        
        return res;
    }
}
