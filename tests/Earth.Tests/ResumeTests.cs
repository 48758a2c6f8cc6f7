// The resume methods carry [Conditional("EARTH_RESUME")]: a call to them stands only where the symbol is defined, as in Scene.cs.
#define EARTH_RESUME
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using Earth.Battle;
using UnityEngine;
using Xunit;

namespace Earth.Tests
{
	public class ResumeTests
	{
		// Resume data as SubParty.SaveResumeData leaves it before a save: a mission, an encounter, the bag, a food, the
		// party's HP and the skill gauges taken from the battle UI.
		static SubResumeParty Saved()
		{
			SubResumeParty saved = new SubResumeParty();
			saved.missionId = "OBJ01";
			saved.missionIndex = 2;
			saved.battleTiming = SubResumeParty.Timing.AfterBattle;
			saved.encounterNo = 2;
			saved.encounterStatus = 1;
			saved.item.Add("ITM0001", 5);
			saved.cooking.Add("CK0001");
			saved.hp = new int[] { 120, 80, 0, -1 };
			for (int i = 0; i < saved.skillGauge.Length; i++)
			{
				saved.skillGauge[i] = CharaUIContinueData.Identity();
			}
			return saved;
		}

		[Fact]
		public void ResumeDataRoundTripsThroughBase64AndADamagedOrCutCopyIsRefused()
		{
			string data = Saved().ToBase64();

			SubResumeParty loaded = new SubResumeParty();
			loaded.FromBase64(data);
			Assert.True(loaded.IsContinue());
			Assert.Equal("OBJ01", loaded.missionId);
			Assert.Equal(2, loaded.missionIndex);
			Assert.Equal(SubResumeParty.Timing.AfterBattle, loaded.battleTiming);
			Assert.Equal(2, loaded.encounterNo);
			Assert.Equal(1, loaded.encounterStatus);
			Assert.Equal(new Dictionary<string, int> { { "ITM0001", 5 } }, loaded.item);
			Assert.Equal(new[] { "CK0001" }, loaded.cooking);
			Assert.Equal(new[] { 120, 80, 0, -1 }, loaded.hp);

			// Just the bytes the header counts (ToBase64 also carries the stream's unused buffer): the data ends with the
			// empty mission-start block, which must be as long as Deserialize reads it.
			byte[] bytes = Convert.FromBase64String(data);
			SubResumeParty exact = new SubResumeParty();
			exact.FromBase64(Convert.ToBase64String(bytes, 0, BitConverter.ToInt32(bytes, 0)));
			Assert.True(exact.IsContinue());

			bytes[40] ^= 1;
			SubResumeParty damaged = new SubResumeParty();
			damaged.FromBase64(Convert.ToBase64String(bytes));
			SubResumeParty cut = new SubResumeParty();
			cut.FromBase64(data.Substring(0, 100));
			Assert.False(damaged.IsContinue());
			Assert.Null(damaged.missionId);
			Assert.False(cut.IsContinue());
			Assert.Null(cut.missionId);
		}

		[Fact]
		public void AMissionEndWhoseRewardsCannotBeLookedUpStillChecksItsTargets()
		{
			EngineLoop.Reset();
			// The party's progress is not in dbProgress, so the reward lookup finds nothing; the goal's target check,
			// as the mission's end runs it, goes on without the rewards.
			SubParty party = new GameObject("Party").AddComponent<SubParty>();
			object newClear = typeof(SubParty).GetMethod("CheckMissionTarget", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(party, null);
			Assert.Empty((List<string>)newClear);
		}

		[Fact]
		public void TheServerCopyOfTheResumeDataReachesResumeServerSaveData()
		{
			EngineLoop.Reset();
			Scene scene = new GameObject("Scene").AddComponent<Scene>();
			SubResumeParty saved = Saved();
			entityProgressDetails detail = new entityProgressDetails();
			detail.timespan = TimeSpan.FromSeconds(10);
			detail.type = (int)eDispDetailsType.REGULAR;
			detail.logid = "LOG01";
			saved.progressDetail.Add(detail);
			saved.detailId = detail.timespan;
			// USER_SYNC's explorationInfo: the party status saved at the third encounter, the enemy team met there,
			// its reward and treasure.
			IDictionary info = (IDictionary)MiniJSON.Json.Deserialize("{\"teamId\":\"TEAM9\",\"partyStatus\":\"" + saved.ToBase64()
				+ "\",\"encounterRewardList\":[{},{},{\"rewardItem\":[{\"itemId\":\"ITM0005\",\"itemCnt\":3,\"rare\":2}]}],"
				+ "\"treasure\":{\"rare\":1,\"treasureBox\":\"gold\",\"itemType\":\"item\",\"itemId1\":\"ITM0007\",\"itemNum1\":2}}");
			try
			{
				// As CBUserSync does with the party status it is sent; CBUserSync itself stops at its first read (dbUser's
				// tables come from the hidden module).
				SubResumeParty.instance.FromBase64((string)info["partyStatus"]);
				Assert.True(SubResumeParty.instance.IsContinue());
				typeof(Scene).GetMethod("ResumeServerSaveData", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(scene, new object[] { info, 2 });

				entityProgressDetails resumed = Assert.Single(SubResumeParty.instance.progressDetail);
				Assert.Equal("LOG01", resumed.logid);
				Assert.Equal("TEAM9", resumed.enemyTeamId);
				Assert.Equal("ITM0005", resumed.itemid1);
				Assert.Equal(3, resumed.itemnum1);
				Assert.Equal("ITM0007", resumed.commDungeonData.treasure.itemId1);
				Assert.Equal(new[] { 120, 80, 0, -1 }, SubResumeParty.instance.hp);
			}
			finally
			{
				// The scene's end drops the resume data, as between scenes.
				new SubResumeParty.ResetableUtil().OnEndScene_Impl();
			}
		}
	}
}
