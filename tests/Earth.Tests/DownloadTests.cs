/*
 * Checks that FileExtractor, asked for one path, unpacks that path's entry from the archive
 * sitting at its cache path into the persistent data folder, leaving the other entry behind.
 */
using System.IO;
using System.Text;
using Ionic.Zip;
using UnityEngine;
using Xunit;

namespace Earth.Tests
{
	public class DownloadTests
	{
		[Fact]
		public void FileExtractorUnpacksTheDownloadedArchiveIntoTheDataFolder()
		{
			EngineLoop.Reset();
			// AssetSynchronizer leaves each downloaded archive at the file's cache path.
			string archive = ExternalUtil.CreateCacheFullpath("dbm/item");
			Directory.CreateDirectory(Path.GetDirectoryName(archive));
			using (var zip = new ZipFile())
			{
				// The entry names carry an "assets/" prefix ahead of the requested path.
				zip.AddEntry("assets/dbm/item", Encoding.UTF8.GetBytes("item table"));
				zip.AddEntry("assets/dbm/other", Encoding.UTF8.GetBytes("not asked for"));
				zip.Save(archive);
			}

			// Null means the callback has not run yet, so the loop below waits on it.
			bool? error = null;
			SingletonMonoBehaviour<FileExtractor>.instance.RequestExtract("dbm/item", (bool e) => error = e);
			for (int i = 0; i < 100 && error == null; i++)
			{
				EngineLoop.RunFrame();
			}

			Assert.False(error);
			Assert.Equal("item table", File.ReadAllText(Path.Combine(Application.persistentDataPath, "dbm/item")));
			Assert.False(File.Exists(Path.Combine(Application.persistentDataPath, "dbm/other")));
		}
	}
}
