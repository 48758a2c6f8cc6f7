/*
 * Each table test writes a small MessagePack master table to persistent storage with TestData,
 * calls EngineLoop.Reset so the singletons start fresh, then loads the file through the matching
 * db singleton and checks its lookups. The rest check item sorting, buildup factors, sound
 * settings parsing, message inserts, and a cache file written by CacheWriter and read back by
 * CacheReader in the same order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using MsgPack;
using UnityEngine;
using Xunit;

namespace Earth.Tests
{
	public class DataTests
	{
		/// <summary>
		/// One item row as alternating key/value pairs for TestData.Table; the icon name is built
		/// from the id and max is fixed at 99, so a lookup can check "icon_ITM0001" and 99.
		/// </summary>
		static object[] Item(string id, eITEMCATEGORY category, int rare, int referenceBookNo)
		{
			return new object[] { "id", id, "valid", 1, "category", (int)category, "iconFilename", "icon_" + id, "referenceBookNo", referenceBookNo, "max", 99, "rare", rare };
		}

		/// <summary>
		/// A variable row carries integer, float and string columns at once; each row below fills
		/// only the one it is about.
		/// </summary>
		static object[] Variable(string id, long i, float f, string s)
		{
			return new object[] { "id", id, "valid", 1, "i", i, "f", f, "s", s };
		}

		/// <summary>
		/// The reward count is rank * 100, so rank 2 gives the 200 that GetRank(249) is expected to
		/// carry.
		/// </summary>
		static object[] Rank(int rank, int point, int staminaMax)
		{
			return new object[] { "rank", rank, "valid", 1, "point", point, "staminaMax", staminaMax, "rewardId1", "ITMG0001", "rewardNum1", rank * 100 };
		}

		//------------------------------------------------------------------------
		// Master tables
		//------------------------------------------------------------------------
		[Fact]
		public void TheItemTableLoadsOneEntityPerRowAndALaterLoadReplacesIt()
		{
			// The file is written before the reset, so the fresh dbItem reads this table and
			// nothing from an earlier test.
			TestData.WritePersistent("dbm/item_mast", TestData.Table(
				Item("ITM0001", eITEMCATEGORY.TOOL, 2, 11),
				Item("ITM0002", eITEMCATEGORY.EQUIPMENT, 4, 0)));
			EngineLoop.Reset();
			dbItem db = SingletonMonoBehaviour<dbItem>.instance;

			Assert.True(db.LoadMessagePack("dbm/item_mast"));
			entityItem tool = db.Get("ITM0001");
			Assert.Equal((int)eITEMCATEGORY.TOOL, tool.category);
			Assert.Equal(2, tool.rare);
			Assert.Equal(11, tool.referenceBookNo);
			Assert.Equal("icon_ITM0001", tool.iconFilename);
			Assert.Equal(99, tool.max);
			Assert.True(db.Is("ITM0002"));
			Assert.Null(db.Get("ITM9999"));

			// The second file holds only ITM0003: a load replaces the earlier entries rather than
			// merging with them.
			TestData.WritePersistent("dbm/item_mast", TestData.Table(Item("ITM0003", eITEMCATEGORY.FOOD, 1, 0)));
			Assert.True(db.LoadMessagePack("dbm/item_mast"));
			Assert.False(db.Is("ITM0001"));
			Assert.True(db.Is("ITM0003"));
		}

		[Fact]
		public void TheVariableTableAnswersByIdAndGivesTheSessionItsTimeouts()
		{
			TestData.WritePersistent("dbm/variable_mast", TestData.Table(
				Variable("DL_CNT", 3, 0f, null),
				Variable("COMM_TIMEOUT_SECONDS", 0, 12.5f, null),
				Variable("COMM_TIMEOUT_RETRY", 4, 0f, null),
				Variable("URL_GOOGLEPLAYSTORE", 0, 0f, "http://127.0.0.1/store")));
			EngineLoop.Reset();
			dbVariableMast db = SingletonMonoBehaviour<dbVariableMast>.instance;
			// Before a load every lookup gives its default, and the settings keep theirs.
			Assert.Equal(7, db.GetInt("DL_CNT", 7));
			// Before any load, comm_timeout_retry is expected to hold its default of 1.
			Assert.Equal(1, db.comm_timeout_retry);

			Assert.True(db.LoadMessagePack("dbm/variable_mast"));
			Assert.Equal(3, db.GetInt("DL_CNT", 7));
			Assert.Equal("http://127.0.0.1/store", db.GetString("URL_GOOGLEPLAYSTORE"));
			Assert.Equal(12.5f, db.comm_timeout_seconds);
			Assert.Equal(4, db.comm_timeout_retry);
			// Unknown ids give the default; a known id gives its value even where that is 0.
			Assert.Equal(5, db.GetInt("NO_SUCH_ID", 5));
			// The store row was written with i = 0, so GetInt gives 0 rather than the default 5.
			Assert.Equal(0, db.GetInt("URL_GOOGLEPLAYSTORE", 5));
			Assert.Null(db.GetString("DL_CNT"));
			// The setting that wasn't in the table keeps its default.
			Assert.Equal(600, db.maintenance_sync_interval);
		}

		[Fact]
		public void EachRankEndsWhereTheNextRowStartsAndTheTopIsCappedByTheVariableTable()
		{
			// RANK_MAX is 3 while the rank table has four rows; the variable table is loaded first
			// because the rank table's top rank is expected to be capped by it.
			TestData.WritePersistent("dbm/variable_mast", TestData.Table(Variable("RANK_MAX", 3, 0f, null)));
			TestData.WritePersistent("dbm/rank_mast", TestData.Table(
				Rank(1, 0, 10),
				Rank(2, 100, 12),
				Rank(3, 250, 14),
				Rank(4, 400, 16)));
			EngineLoop.Reset();
			Assert.True(SingletonMonoBehaviour<dbVariableMast>.instance.LoadMessagePack("dbm/variable_mast"));
			dbRank db = SingletonMonoBehaviour<dbRank>.instance;

			Assert.True(db.LoadMessagePack("dbm/rank_mast"));
			Assert.Equal(3, db.MAX_VALUE);
			// next_point is the following row's point: rank 1 gets 100 and rank 2 gets 250, while
			// rank 4 has no following row and gets 0.
			Assert.Equal(100, db.GetRank2(1).next_point);
			Assert.Equal(250, db.GetRank2(2).next_point);
			Assert.Equal(0, db.GetRank2(4).next_point);
			// 99 points is short of rank 2's 100, so it stays rank 1; exactly 100 reaches rank 2,
			// and 249 is still rank 2 with staminaMax 12.
			Assert.Equal(1, db.GetRank(99).rank);
			Assert.Equal(2, db.GetRank(100).rank);
			Assert.Equal(12, db.GetRank(249).staminaMax);
			Assert.Equal("ITMG0001", db.GetRank(249).reward_id[0]);
			Assert.Equal(200, db.GetRank(249).reward_num[0]);
			// Points past the capped top rank stay at it.
			Assert.Equal(3, db.GetRank(5000).rank);
		}

		//------------------------------------------------------------------------
		// Item order
		//------------------------------------------------------------------------
		[Fact]
		public void DroppedItemsArePutWeaponsFirstAndTheSpecialItemsLast()
		{
			// The two ITMG ids are the special items the test name refers to, one a tool and one a
			// weapon.
			TestData.WritePersistent("dbm/item_mast", TestData.Table(
				Item("ITM0001", eITEMCATEGORY.TOOL, 1, 0),
				Item("ITM0002", eITEMCATEGORY.WEAPON, 1, 0),
				Item("ITMG1500", eITEMCATEGORY.TOOL, 1, 0),
				Item("ITMG1503", eITEMCATEGORY.WEAPON, 1, 0),
				Item("ITM0005", eITEMCATEGORY.MATERIAL, 1, 0)));
			EngineLoop.Reset();
			Assert.True(SingletonMonoBehaviour<dbItem>.instance.LoadMessagePack("dbm/item_mast"));

			var items = new List<infoItem>();
			foreach (string id in new[] { "ITMG1500", "ITM0001", "ITMG1503", "ITM0005", "ITM0002" })
			{
				items.Add(new infoItem(id, 1));
			}
			// A null entry in the list is expected to sort to the very front.
			items.Add(null);
			items.Sort(new ComparerPutItemsOrder());

			Assert.Null(items[0]);
			Assert.Equal("ITM0002", items[1].mItem.id);
			// The tool and the material may come in either order, so only the pair is compared as
			// a set.
			Assert.Equal(new HashSet<string> { "ITM0001", "ITM0005" }, new HashSet<string> { items[2].mItem.id, items[3].mItem.id });
			// Among the special items too, the weapon comes first.
			Assert.Equal("ITMG1503", items[4].mItem.id);
			Assert.Equal("ITMG1500", items[5].mItem.id);
		}

		//------------------------------------------------------------------------
		// Buildup results
		//------------------------------------------------------------------------
		[Fact]
		public void ABuildupResultGivesItsSuccessFactorAndLaterResultsClampToTheLast()
		{
			EngineLoop.Reset();
			Scene scene = SingletonMonoBehaviour<Scene>.instance;
			// SUCCESS1 to SUCCESS3 give 1.0, 1.5 and 2.0; every value past them is expected to
			// clamp to the last factor, 2.0.
			Assert.Equal(1.0f, scene.GetBuildSuccessFactor(eBUILD_RESULT.SUCCESS1));
			Assert.Equal(1.5f, scene.GetBuildSuccessFactor(eBUILD_RESULT.SUCCESS2));
			Assert.Equal(2.0f, scene.GetBuildSuccessFactor(eBUILD_RESULT.SUCCESS3));
			// The evolution popup's LEVEL, the skill popup's default and a server's later value.
			Assert.Equal(2.0f, scene.GetBuildSuccessFactor(eBUILD_RESULT.LEVEL));
			Assert.Equal(2.0f, scene.GetBuildSuccessFactor(eBUILD_RESULT.BUILDUP_NEW));
			// 4 is cast in as a raw value outside the named members.
			Assert.Equal(2.0f, scene.GetBuildSuccessFactor((eBUILD_RESULT)4));
		}

		//------------------------------------------------------------------------
		// Sound settings
		//------------------------------------------------------------------------
		[Fact]
		public void TheSoundSettingsKeepEachVolumeToTheHundredth()
		{
			// The [param] block sets only masterVolume and seVolume, so bgmVolume keeps its
			// default of 0.5.
			var param = new NTerrain.Param.SoundParam("{SoundParam}[param]\nmasterVolume=0.53\nseVolume=0.59\n[/param]"
				+ "[sound]\nsoundTag=bgm_title\nvolume=1\n[/sound]{/SoundParam}");

			Assert.Equal(0.53f, param.masterVolume);
			Assert.Equal(0.59f, param.seVolume);
			Assert.Equal(0.5f, param.bgmVolume);
		}

		//------------------------------------------------------------------------
		// Messages
		//------------------------------------------------------------------------
		[Fact]
		public void TheBuiltInMessageFileGivesTheBootErrorWithTheUserIdFilledIn()
		{
			EngineLoop.Reset();
			msgMng msg = SingletonMonoBehaviour<msgMng>.instance;
			Assert.True(msg.ExistsId("APP_ERR_BOOT"));

			string plain = msg.GetMsg("APP_ERR_BOOT");
			// The insert fills the UserID tag on the next GetMsg only.
			var info = new msgInsert("UserID", "U-0042", eMsgKind.Text);
			info.Insert();
			string filled = msg.GetMsg("APP_ERR_BOOT");

			Assert.DoesNotContain("U-0042", plain);
			Assert.Contains("U-0042", filled);
			// The text before the inserted id must match the start of the plain message, so the
			// insert lands where the tag stood and leaves the preceding text unchanged.
			Assert.StartsWith(filled.Substring(0, filled.IndexOf("U-0042")), plain);
			// An insert is used once: the next lookup is plain again.
			Assert.Equal(plain, msg.GetMsg("APP_ERR_BOOT"));
			// A message id inserts that message's text; an unknown id comes back as itself.
			string ok = msg.GetMsg("APP_OK");
			// With eMsgKind.MsgID, the value "APP_OK" is looked up as a message, so its text is
			// what gets inserted.
			msg.InsertMsg("UserID", "APP_OK", eMsgKind.MsgID);
			Assert.EndsWith(ok, msg.GetMsg("APP_ERR_BOOT"));
			Assert.Equal("NO_SUCH_MESSAGE", msg.GetMsg("NO_SUCH_MESSAGE"));
		}

		//------------------------------------------------------------------------
		// Cache files
		//------------------------------------------------------------------------
		[Fact]
		public void ACacheFileReadsBackWhatWasWrittenInOrder()
		{
			EngineLoop.Reset();
			// A fixed moment, so the written and read values can be compared exactly.
			var when = new DateTime(2020, 5, 6, 7, 8, 9);
			var writer = new CacheWriter();
			// The reader below opens the same name on the same eLOAD_PATH, which is how it finds
			// this file.
			writer.Initialize("cache_round_trip", eLOAD_PATH.COMMON);
			writer.Int(-7);
			writer.Long(1L << 40);
			writer.Float(1.25f);
			writer.Bool(true);
			writer.String("かな text");
			// A null string is written and must read back as null, not as an empty string.
			writer.String(null);
			writer.Vec3(new Vector3(1f, 2f, 3f));
			writer.DateTime(when);
			writer.TimeSpan(TimeSpan.FromMinutes(90));
			// Object(12) is read back with Int() and Object("object") with String(), so Object
			// must write each value in the same form as the typed writer.
			writer.Object(12);
			writer.Object("object");
			// Terminate ends the write before the reader opens the file.
			writer.Terminate();

			var reader = new CacheReader();
			reader.Initialize("cache_round_trip", eLOAD_PATH.COMMON, false);
			Assert.True(reader.Exist());
			// Reads must follow the exact order and types of the writes, because each call takes
			// the next value.
			Assert.Equal(-7, reader.Int());
			Assert.Equal(1L << 40, reader.Long());
			Assert.Equal(1.25f, reader.Float());
			Assert.True(reader.Bool());
			Assert.Equal("かな text", reader.String());
			Assert.Null(reader.String());
			Assert.Equal(new Vector3(1f, 2f, 3f), reader.Vec3());
			Assert.Equal(when, reader.DateTime());
			Assert.Equal(TimeSpan.FromMinutes(90), reader.TimeSpan());
			Assert.Equal(12, reader.Int());
			Assert.Equal("object", reader.String());
			// Past the end a string reads as null.
			Assert.Null(reader.String());
			reader.Terminate();

			// A name that was never written gives Exist() false.
			var missing = new CacheReader();
			missing.Initialize("no_such_cache", eLOAD_PATH.COMMON, false);
			Assert.False(missing.Exist());
		}
	}
}
