using System;
using System.Collections.Generic;
using System.IO;
using Earth.Battle.LuaEvent;
using MsgPack;
using UnityEngine;
using Xunit;

namespace Earth.Tests
{
	public class BattleTests
	{
		// ---- the battle direction script (SubBattleParser) ----

		[Fact]
		public void TheDirectionScriptBecomesCommandsWhoseArgumentsIndexTypedPools()
		{
			var commands = new List<SubBattleDirector.Command>();
			var args = new SubBattleDirector.Arguments();
			var parser = new SubBattleParser(commands, args);

			parser.Parse(
				"[boss_event]\r\n" +
				"# a comment\r\n" +
				"Load Background bg01\r\n" +
				"Wait 0.5\r\n" +
				"\r\n" +
				"   \r\n" +
				"Effect ef_hit 3 Bone01\r\n" +
				"Camera\r\n" +
				"  # indented: an unknown command\r\n" +
				"Teleport 1 2\r\n" +
				"Wait\r\n" +
				"Wait soon\r\n" +
				"ChangeCamera ForLarge 1.5 2 3\r\n");

			Assert.Equal(new[] {
				SubBattleDirector.CommandType.Load, SubBattleDirector.CommandType.Wait, SubBattleDirector.CommandType.Effect,
				SubBattleDirector.CommandType.Camera, SubBattleDirector.CommandType.Wait, SubBattleDirector.CommandType.Wait,
				SubBattleDirector.CommandType.ChangeCamera,
			}, commands.ConvertAll(c => c.type));
			// Line numbers count from 0 over every line, skipped ones too.
			Assert.Equal(new[] { 2, 3, 6, 7, 10, 11, 12 }, commands.ConvertAll(c => c.line));

			SubBattleDirector.Command load = commands[0];
			Assert.Equal((int)SubBattleDirector.ResourceType.Background, args.argInt[load.args[0]]);
			Assert.Equal("bg01", args.argString[load.args[1]]);
			Assert.Equal(0.5f, args.argFloat[commands[1].args[0]]);

			SubBattleDirector.Command effect = commands[2];
			Assert.Equal(3, effect.args.Length);
			Assert.Equal("ef_hit", args.argString[effect.args[0]]);
			Assert.Equal(3, args.argInt[effect.args[1]]);
			Assert.Equal("Bone01", args.argString[effect.args[2]]);

			// A Camera without its three values and a Wait without its time keep no arguments;
			// a Wait whose time is no number keeps its slot at 0 and adds nothing to the pool.
			Assert.Null(commands[3].args);
			Assert.Null(commands[4].args);
			Assert.Equal(new[] { 0 }, commands[5].args);

			SubBattleDirector.Command camera = commands[6];
			Assert.Equal((int)ePosType.ForLarge, args.argInt[camera.args[0]]);
			Assert.Equal(new[] { 0.5f, 1.5f, 2f, 3f }, args.argFloat.ToArray());

			// Parsing again starts from empty lists and pools.
			parser.Parse("StopBGM\n");
			Assert.Single(commands);
			Assert.Empty(args.argFloat);
			Assert.Empty(args.argInt);
			Assert.Empty(args.argString);

			// An unknown enum name is not an error flag but stops the parse.
			Assert.Throws<ArgumentException>(() => parser.Parse("Load Sound bgm01\n"));
		}

		// ---- the battle engine's bookkeeping that runs without the hidden module ----

		[Fact]
		public void AnEventCommandIsAnEnemyFieldBattleEventAndTheLogKeepsOneListPerId()
		{
			EngineLoop.Reset();
			svBattleMng mng = svBattleMng.instance;

			SubBattleTurn turn = mng.CreateEventCommandTurn(TimeSpan.FromSeconds(2), "EVE_BOSS_START");
			Assert.Equal(SubBattleTurn.eCommand.BattleEvent, turn.command);
			Assert.Equal(eBATTLE_INDEX.ENEMYFIELD, turn.attacker);
			Assert.Equal(eBATTLE_INDEX.ENEMYFIELD, turn.defender);
			Assert.Equal("EVE_BOSS_START", turn.str1);
			Assert.Equal(TimeSpan.FromSeconds(2), turn.time);

			// No end event reserved: nothing to play.
			Assert.False(mng.IsBattleEndEvent());
			Assert.Null(mng.CreateBattleEndEventCommandTurn(TimeSpan.Zero));

			mng.battleLogRef.Add("log1", turn);
			mng.battleLogRef.Add("log1", mng.CreateEventCommandTurn(TimeSpan.FromSeconds(3), "EVE_2"));
			mng.battleLogRef.Add("log2", mng.CreateEventCommandTurn(TimeSpan.Zero, "EVE_3"));
			Assert.Equal(2, mng.battleLogRef.GetBattleLog("log1").Count);
			Assert.Single(mng.battleLogRef.GetBattleLog("log2"));
			Assert.Null(mng.battleLogRef.GetBattleLog("log3"));

			// Without a party set up there is nothing to run: the step answers at once and logs nothing.
			Assert.Null(mng.ExcecBattle(null, TimeSpan.Zero, null));
			Assert.Equal(2, mng.battleLogRef.GetBattleLog("log1").Count);
			Assert.Null(mng.GetWorkObject(eBATTLE_INDEX.FRIEND_0));
			Assert.Null(mng.GetWorkObject((eBATTLE_INDEX)8));
		}

		[Fact]
		public void OperationBandsAndGaugeGainFollowTheirThresholds()
		{
			EngineLoop.Reset();
			svBattleMng mng = svBattleMng.instance;

			Assert.Equal(eBATTLE_OPERATIONS.BOSS, mng.GetBattleOperations(10, true));
			Assert.Equal(eBATTLE_OPERATIONS.POWER, mng.GetBattleOperations(76));
			Assert.Equal(eBATTLE_OPERATIONS.DIFFICULT, mng.GetBattleOperations(75));
			Assert.Equal(eBATTLE_OPERATIONS.DIFFICULT, mng.GetBattleOperations(51));
			Assert.Equal(eBATTLE_OPERATIONS.EASY, mng.GetBattleOperations(50));
			Assert.Equal(eBATTLE_OPERATIONS.EASY, mng.GetBattleOperations(26));
			Assert.Equal(eBATTLE_OPERATIONS.VERY_EASY, mng.GetBattleOperations(25));

			Assert.Equal(0f, mng.GetHealGaugeWithDmg(-1));
			Assert.Equal(0.25f, mng.GetHealGaugeWithDmg(0));
			Assert.Equal(0.25f, mng.GetHealGaugeWithDmg(249));
			Assert.Equal(0.5f, mng.GetHealGaugeWithDmg(250));
			Assert.Equal(0.5f, mng.GetHealGaugeWithDmg(499));
			Assert.Equal(0.75f, mng.GetHealGaugeWithDmg(500));
		}

		// ---- a skill's targets (entityTriggerSkill over the skill and action tables) ----

		[Fact]
		public void AResurrectActionWithoutAStatusIdTargetsTheDead()
		{
			TestData.WritePersistent("dbm/cacheTriggerSkillAction", TestData.Table(
				new object[] { "id", "SA0000" },
				new object[] { "id", "SA0050", "range", (long)eSKILL_RANGE.friend, "content", (long)eSKILL_CONTENT.Resurrect, "statusId", "" }));
			TestData.WritePersistent("dbm/active_skill_mast", TestData.Table(
				new object[] { "id", "ac000" },
				new object[] { "id", "ac050", "actionId1", "SA0050", "actionId2", "SA0000" }));
			EngineLoop.Reset();
			Assert.True(SingletonMonoBehaviour<dbTriggerSkillAction>.instance.LoadMessagePack("dbm/cacheTriggerSkillAction"));
			Assert.True(SingletonMonoBehaviour<dbTriggerSkill>.instance.LoadMessagePack("dbm/active_skill_mast"));

			// The battle lets such a skill pick a dead member, as the AI counts it a resurrection.
			entityTriggerSkill skill = SingletonMonoBehaviour<dbTriggerSkill>.instance.Get("ac050");
			Assert.True(skill.IsResurrection());
			Assert.True(skill.IsTargetDead());
		}

		// ---- the AI's rules (dbBattleAI, svBattleAI) ----

		// battle_ai_mast as the server ships it: an array of maps keyed by column name.
		static byte[] AiTable(params (string aiid, long type, long no, long prob)[] rows)
		{
			var ms = new MemoryStream();
			var w = new MsgPackWriter(ms);
			w.WriteArrayHeader(rows.Length);
			foreach (var r in rows)
			{
				w.WriteMapHeader(10);
				w.Write("aiid"); w.Write(r.aiid);
				w.Write("type"); w.Write(r.type);
				w.Write("no"); w.Write(r.no);
				w.Write("prob"); w.Write(r.prob);
				w.Write("who"); w.Write((long)eBAI_WHO.ENEMY);
				w.Write("plan"); w.Write((long)eBAI_PLAN.NONE);
				w.Write("planX"); w.Write(0L);
				w.Write("doAction"); w.Write((long)eBAI_DOACTION.SKILL);
				w.Write("doNum"); w.Write(1L);
				w.Write("doSkill"); w.Write("sk" + r.no);
			}
			return ms.ToArray();
		}

		[Fact]
		public void AiRulesLoadPerIdAndTypeAndAnUnknownIdFallsBackToTheZakoRules()
		{
			TestData.WritePersistent("dbm/battle_ai_mast", AiTable(
				("BAI_ZAKO", (long)eBAI_TYPE.NORMAL, 1, 100),
				("BAI_BOSS", (long)eBAI_TYPE.NORMAL, 1, 40),
				("BAI_BOSS", (long)eBAI_TYPE.NORMAL, 2, 100),
				("BAI_BOSS", (long)eBAI_TYPE.INTERRUPT, 1, 100)));

			EngineLoop.Reset();
			dbBattleAI db = SingletonMonoBehaviour<dbBattleAI>.instance;
			Assert.True(db.LoadMessagePack("dbm/battle_ai_mast"));

			List<entityBattleAI> boss = db.Get("BAI_BOSS");
			Assert.Equal(new[] { 1, 2 }, boss.ConvertAll(r => r.no));
			Assert.Equal(40, boss[0].prob);
			Assert.Equal("sk2", boss[1].doSkill);
			Assert.Single(db.Get("BAI_BOSS", eBAI_TYPE.INTERRUPT));
			Assert.True(db.Is("BAI_BOSS", eBAI_TYPE.INTERRUPT));
			Assert.False(db.Is("BAI_ZAKO", eBAI_TYPE.INTERRUPT));

			// An unknown or missing id reads the zako rules; interrupts have no such fallback.
			Assert.Equal("BAI_ZAKO", db.Get("BAI_NONE")[0].id);
			Assert.Equal("BAI_ZAKO", db.Get(null)[0].id);
			Assert.Null(db.Get("BAI_NONE", eBAI_TYPE.INTERRUPT));

			Assert.False(db.LoadMessagePack("dbm/no_such_table"));
			Assert.Equal(2, db.Get("BAI_BOSS").Count);
		}

		[Fact]
		public void WithoutInterruptRulesTheAiDeclinesWithoutDrawingAndNormalRulesStopAtTheModulesRoll()
		{
			TestData.WritePersistent("dbm/battle_ai_mast", AiTable(
				("BAI_ZAKO", (long)eBAI_TYPE.NORMAL, 1, 100)));

			EngineLoop.Reset();
			Assert.True(SingletonMonoBehaviour<dbBattleAI>.instance.LoadMessagePack("dbm/battle_ai_mast"));
			var ai = new svBattleAI();
			// A unit's work can't be built without the module (its gauge array is sized by a
			// GAMEDEFINE value), so the rules are asked for no unit in particular.
			workObject own = null;
			var teams = new List<workObject>();
			var enemys = new List<workObject>();

			ai.ioData.Init();
			Assert.False(ai.CalcInterruptAI(own, "BAI_ZAKO", teams, enemys, ai.ioData));
			Assert.Null(ai.ioData.target);
			Assert.Null(ai.ioData.id);
			Assert.Equal(0, ai.ioData.aiNo);

			// Each normal rule first rolls its probability through svBattleMngCore.Rand, which is the
			// hidden module: the choice runs up to that read and no further.
			Assert.ThrowsAny<Exception>(() => ai.CalcAI(own, "BAI_ZAKO", teams, enemys, ai.ioData));
			Assert.Null(ai.ioData.id);
		}

		// ---- the turn-limit missions (SubMissionTarget) ----

		[Fact]
		public void TheBattleFindsTheTurnLimitMissionsOfTheMissionTable()
		{
			TestData.WritePersistent("dbm/mission_mast", TestData.Table(
				new object[] { "id", "mit001", "valid", 1, "category", (long)eMIT_Category.CLR, "clrKind", 2, "clrNum", 5 },
				new object[] { "id", "mit002", "valid", 1, "category", (long)eMIT_Category.CLR, "clrKind", 3, "clrNum", 8 }));
			EngineLoop.Reset();
			Assert.True(SingletonMonoBehaviour<dbMissionTarget>.instance.LoadMessagePack("dbm/mission_mast"));
			var mission = new SubMissionTarget();
			mission.Init(new List<string> { "mit001", "mit002" }, 4);

			// The kinds SubBattle asks for at a battle's start: the boss battle's limit (kind 2), the battle's (kind 3).
			Assert.True(mission.IsClearTurnMission(eMIT_ClearKind.BOSS_KILL_TURN, out int bossTurn));
			Assert.Equal(5, bossTurn);
			Assert.True(mission.IsClearTurnMission(eMIT_ClearKind.ALL_KILL_TURN, out int turn));
			Assert.Equal(8, turn);
		}

		// ---- a battle event script through the game's Lua glue ----

		const string EventScript =
			"function battle_event()\n" +
			"  BTL_StartCheckActionEndChara(2)\n" +
			"  BTL_SetWaitScriptFlag(true)\n" +
			"  BTL_DisableBattleCallScript()\n" +
			"  BTL_FlagSet(1, true)\n" +
			"  return BTL_IsActionEndChara(2)\n" +
			"end\n" +
			"function is_end()\n" +
			"  return BTL_IsActionEndChara(2), BTL_FlagGet(1)\n" +
			"end\n";

		[Fact]
		public void ABattleEventScriptDrivesTheCheckModuleAndTheBattleFlagsThroughTheGlue()
		{
			EngineLoop.Reset();
			string path = TestData.WritePersistent("lua/battle/test_event.lua", System.Text.Encoding.UTF8.GetBytes(EventScript));
			Module.Enable();
			Assert.True(CallScript.IsEnableBattleStart());
			Assert.False(svBattleMng.instance.GetScriptFlag(svBattleMng.eBattleScriptFlag.NoFastAttack));

			using (var lua = new LuaInterface.Lua())
			{
				LuaMng.RegistCommonFunctions(lua);
				lua.DoFile(path);

				object[] result = lua.GetFunction("battle_event").Call();
				Assert.Equal(false, result[0]);

				Assert.True(FlowControl.ScriptIsRunning());
				Assert.False(CallScript.IsEnableBattleStart());
				Assert.False(CallScript.IsEnableBattleEnd());
				Assert.False(CallScript.IsEnableMissionEnd());
				Assert.True(svBattleMng.instance.GetScriptFlag(svBattleMng.eBattleScriptFlag.NoFastAttack));
				Assert.False(ActionOrderCheck.IsEnd(2));
				Assert.True(ActionOrderCheck.IsEnd(1));

				// The second member acts: the battle takes it off the watch list and the script sees it.
				ActionOrderCheck.Remove(Earth.Battle.Index.GetIndex(2, false));
				result = lua.GetFunction("is_end").Call();
				Assert.Equal(true, result[0]);
				Assert.Equal(true, result[1]);
			}
		}
	}
}
