using Xunit;

namespace Earth.Tests
{
	public class MasterDataTests
	{
		[Fact]
		public void LevelTableLoadsThroughTheGamesOwnReaderAndLooksUpByExperience()
		{
			long beginner = (long)eCLASS.BEGINNER;
			TestData.WritePersistent("dbm/level", TestData.Table(
				new object[] { "classId", beginner, "level", 1, "point", 0, "maxHp", 30 },
				new object[] { "classId", beginner, "level", 2, "point", 100, "maxHp", 42 },
				new object[] { "classId", beginner, "level", 3, "point", 250, "maxHp", 55 }));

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
