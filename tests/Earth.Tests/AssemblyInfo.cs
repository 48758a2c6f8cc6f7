using System;
using System.IO;
using System.Runtime.CompilerServices;
using Xunit;

// The engine stand-in is one process-wide world (its frame loop, objects and time): tests take turns.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Earth.Tests
{
	static class TestData
	{
		// Every test run gets a data folder of its own (Application.persistentDataPath and the cache live under it).
		[ModuleInitializer]
		internal static void UseOwnDataFolder()
		{
			string dir = Path.Combine(Path.GetTempPath(), "earth-tests-" + System.Environment.ProcessId);
			System.Environment.SetEnvironmentVariable("EARTH_DATA_DIR", dir);
		}

		/// <summary>
		/// A master table as the server ships it: an array of maps keyed by column name. Each row is written
		/// as column, value, column, value, ...
		/// </summary>
		internal static byte[] Table(params object[][] rows)
		{
			var ms = new MemoryStream();
			var w = new MsgPack.MsgPackWriter(ms);
			w.WriteArrayHeader(rows.Length);
			foreach (object[] row in rows)
			{
				w.WriteMapHeader(row.Length / 2);
				for (int i = 0; i < row.Length; i += 2)
				{
					w.Write((string)row[i]);
					object value = row[i + 1];
					if (value == null)
					{
						w.WriteNil();
					}
					else if (value is string)
					{
						w.Write((string)value);
					}
					else if (value is float)
					{
						w.Write((float)value);
					}
					else
					{
						w.Write(Convert.ToInt64(value));
					}
				}
			}
			return ms.ToArray();
		}

		/// <summary>Writes a file under the persistent data folder, as a download would leave it.</summary>
		internal static string WritePersistent(string relativePath, byte[] bytes)
		{
			string path = Path.Combine(UnityEngine.Application.persistentDataPath, relativePath);
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			File.WriteAllBytes(path, bytes);
			return path;
		}
	}
}
