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
