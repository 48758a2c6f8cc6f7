using System.IO;
using MsgPack;
using Xunit;

namespace Earth.Tests
{
	public class MasterDataTests
	{
		// A master table as the server ships it: an array of maps keyed by column name.
		static byte[] LevelTable(params long[][] rows)
		{
			var ms = new MemoryStream();
			var w = new MsgPackWriter(ms);
			w.WriteArrayHeader(rows.Length);
			foreach (long[] r in rows)
			{
				w.WriteMapHeader(4);
				w.Write("classId"); w.Write(r[0]);
				w.Write("level"); w.Write(r[1]);
				w.Write("point"); w.Write(r[2]);
				w.Write("maxHp"); w.Write(r[3]);
			}
			return ms.ToArray();
		}

		[Fact]
		public void LevelTableLoadsThroughTheGamesOwnReaderAndLooksUpByExperience()
		{
			long beginner = (long)eCLASS.BEGINNER;
			TestData.WritePersistent("dbm/level", LevelTable(
				new long[] { beginner, 1, 0, 30 },
				new long[] { beginner, 2, 100, 42 },
				new long[] { beginner, 3, 250, 55 }));

			UnityEngine.EngineLoop.Reset();
			dbLevel db = SingletonMonoBehaviour<dbLevel>.instance;
			Assert.True(db.LoadMessagePack("dbm/level"));

			Assert.Equal(1, db.GetLevel(eCLASS.BEGINNER, 99).level);
			Assert.Equal(2, db.GetLevel(eCLASS.BEGINNER, 100).level);
			Assert.Equal(42, db.GetLevel(eCLASS.BEGINNER, 249).maxhp);
			// The last row has no next level: any experience past it stays there.
			Assert.Equal(3, db.GetLevel(eCLASS.BEGINNER, 100000).level);
			// A class without rows of its own reads the beginner's.
			Assert.Equal(2, db.GetLevel((eCLASS)999, 150).level);
		}

		[Fact]
		public void AMissingTableFileLoadsNothing()
		{
			UnityEngine.EngineLoop.Reset();
			Assert.False(SingletonMonoBehaviour<dbLevel>.instance.LoadMessagePack("dbm/no_such_table"));
		}
	}
}
