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

		[Fact]
		public void DisplayWindowsEndingAfter2038StayOpenAndAMissionReadsOnlyItsOwnWindow()
		{
			// Mission 1 of OBJ1 and the quest are open all day every day until past the 32-bit range
			// of Unix seconds; mission 2's window ended long ago.
			TestData.WritePersistent("dbm/dungeon_disp_mast", TestData.Table(
				new object[] { "id", "OBJ1", "index", 1, "startDt", 0, "endDt", 4000000000L, "sun", 1, "mon", 1, "tue", 1, "wed", 1, "thu", 1, "fri", 1, "sat", 1, "termMinute", 1440 },
				new object[] { "id", "OBJ1", "index", 2, "startDt", 0, "endDt", 1, "sun", 1, "mon", 1, "tue", 1, "wed", 1, "thu", 1, "fri", 1, "sat", 1, "termMinute", 1440 }));
			TestData.WritePersistent("dbm/quest_disp_mast", TestData.Table(
				new object[] { "id", "QST_OPEN", "valid", 1, "startDt", 0, "endDt", 4102444800L,
					"sun", 1, "mon", 1, "tue", 1, "wed", 1, "thu", 1, "fri", 1, "sat", 1,
					"startHour", 0, "startMinute", 0, "termMinute", 1440 }));
			UnityEngine.EngineLoop.Reset();
			UnityEngine.EngineLoop.Run(2);
			// The server's clock.
			EarthUtil.SetupTime(1700000000);
			dbDungeonDispMast dungeons = SingletonMonoBehaviour<dbDungeonDispMast>.instance;
			Assert.True(dungeons.LoadMessagePack("dbm/dungeon_disp_mast"));
			dbQuestDispMast quests = SingletonMonoBehaviour<dbQuestDispMast>.instance;
			Assert.True(quests.LoadMessagePack("dbm/quest_disp_mast"));

			Assert.True(dungeons.IsWithinThePeriod("OBJ1", 1));
			Assert.False(dungeons.IsWithinThePeriod("OBJ1", 2));
			Assert.True(quests.IsWithinThePeriod("QST_OPEN"));
		}
	}
}
