using System;
using System.Collections.Generic;
using System.IO;
using nav;
using UnityEngine;
using Xunit;

namespace Earth.Tests
{
	public class WorldTests
	{
		// ---- the route graph (cacheRoute.bin → dbRoute → navRouteMng → NavRoutePath/navMng) ----

		const float PlanetRadius = 100f;

		// dbm/cacheRoute.bin as dbRoute.LoadCache reads it: version, then nodes, links and paths, each
		// section led by its count. Nodes 1-2-3 run north in 10° steps, 4 is a detour east of them,
		// 5 stands alone; path 100 walks 1, 2, 3.
		static byte[] RouteFile()
		{
			var ms = new MemoryStream();
			var w = new BinaryWriter(ms);
			w.Write(1);

			var nodes = new (int id, float n, float wst)[] { (1, 0, 0), (2, 0, 10), (3, 0, 20), (4, 20, 10), (5, 60, 60) };
			w.Write(nodes.Length);
			foreach (var n in nodes)
			{
				w.Write(n.id);
				w.Write("global");
				w.Write(n.n); w.Write(n.wst); w.Write(0f);
				w.Write(0f); w.Write(0f); w.Write(0f);
			}

			var links = new (int id, int src, int dst)[] { (11, 1, 2), (12, 2, 3), (13, 1, 4), (14, 4, 3) };
			w.Write(links.Length);
			foreach (var l in links)
			{
				w.Write(l.id); w.Write(l.src); w.Write(l.dst); w.Write(0);
			}

			w.Write(1);
			w.Write(100);
			w.Write("walk");
			w.Write(true);
			w.Write(3);
			w.Write(1); w.Write(2); w.Write(3);
			return ms.ToArray();
		}

		/// <summary>
		/// Loads the route file the way objMng does, then registers the graph with navRouteMng as its
		/// Startup does once the tables it waits for are in.
		/// </summary>
		static navRouteMng LoadRoutes()
		{
			TestData.WritePersistent("dbm/cacheRoute.bin", RouteFile());
			EngineLoop.Reset();
			SingletonMonoBehaviour<Scene>.instance.m_planetEntity = new entityPlanet { radius = PlanetRadius, radius_rate = 1f };

			dbRoute db = SingletonMonoBehaviour<dbRoute>.instance;
			db.Setup("dbm/cacheRoute.bin");
			Assert.True(db.IsValid());

			navRouteMng mng = SingletonMonoBehaviour<navRouteMng>.instance;
			foreach (var entity in db.GetNodeAllItems()) mng.Node.Add(entity);
			foreach (var entity in db.GetLinkAllItems()) mng.Edge.Add(entity);
			foreach (var entity in db.GetPathAllItems()) mng.Path.Add(entity);
			return mng;
		}

		static objMap AddRoutePoint(string id, int routenodeid)
		{
			return SingletonMonoBehaviour<dbObjMap>.instance.Add(id, "route_point", "earth", "global", null, Vector3.zero, Vector3.zero, routenodeid: routenodeid);
		}

		[Fact]
		public void TheRouteFileLoadsIntoAGraphWhoseEdgesJoinTheirNodes()
		{
			navRouteMng mng = LoadRoutes();

			Assert.Equal(5, mng.Node.Count());
			Assert.Equal(4, mng.Edge.Count());
			navNode n1 = mng.Node.Get("1");
			navNode n2 = mng.Node.Get(2);
			Assert.Equal(new Vector3(0, 10, 0), n2.nwh);
			Assert.Equal(2, n1.edges.Count);
			Assert.Empty(mng.Node.Get("5").edges);

			// The edge length is the chord between the two points on the planet: 10° on radius 100.
			navEdge e12 = n1.GetEdge(n2);
			Assert.Equal("11", e12.id);
			Assert.Equal(2 * PlanetRadius * Mathf.Sin(5 * Mathf.Deg2Rad), e12.distance, 3);
			Assert.Same(n1, e12.GetAnotherNode(n2));

			navPath path = mng.Path.Get(100);
			Assert.Equal(new List<string> { "1", "2", "3" }, path.nodes);
			Assert.Equal("walk", path.GetEntity().viewName);
		}

		[Fact]
		public void AMissionRouteSearchTakesTheShortestWayAndAnUnreachableGoalFindsNone()
		{
			navRouteMng mng = LoadRoutes();
			AddRoutePoint("base_a", 1);
			AddRoutePoint("base_c", 3);
			AddRoutePoint("island", 5);
			navMng nav = SingletonMonoBehaviour<navMng>.instance;

			var mission = new entityDungeon { objectId = "base_a", routeObjectIdS = "base_a", routeObjectIdE = "base_c" };
			navRouteSearchResult result = nav.Search(1, mission);

			Assert.NotNull(result);
			Assert.True(result.isSearchSuccess);
			Assert.Equal(new[] { "1", "2", "3" }, result.nodeList.ConvertAll(n => n.id));
			float leg = mng.Edge.Get("11").distance;
			Assert.Equal(2 * leg, result.totalDistance, 3);
			// Each node leads to the next; the goal leads nowhere.
			Assert.Same(result.nodeList[1], result.nodeList[0].toGoal);
			Assert.Null(result.nodeList[2].toGoal);
			Assert.Same(result, nav.GetSelectRoute(1));
			// The found route is kept as a path of its own, under the id the result names.
			Assert.Equal(new List<string> { "1", "2", "3" }, mng.Path.Get(result.routepathid).nodes);

			var toIsland = new entityDungeon { objectId = "base_a", routeObjectIdS = "base_a", routeObjectIdE = "island" };
			Assert.Null(nav.Search(1, toIsland));
			Assert.False(nav.GetSearchMap(1).GetRoute(0).isSearchSuccess);

			var nowhere = new entityDungeon { objectId = "base_a", routeObjectIdS = "base_a", routeObjectIdE = "base_a" };
			Assert.Null(nav.Search(1, nowhere));
			Assert.Null(nav.Search(1, new entityDungeon { routeObjectIdS = "base_a", routeObjectIdE = "no_such_object" }));
		}

		[Fact]
		public void APartyOnARoutePathReachesItsNextNodeOnTheEnginesFrames()
		{
			navRouteMng mng = LoadRoutes();
			objMap party = AddRoutePoint("party_1", 1);
			party.routepathid = 100;
			party.speed = 30f;
			navNode n1 = mng.Node.Get("1");
			navNode n2 = mng.Node.Get("2");
			navNode n3 = mng.Node.Get("3");
			float legSeconds = n1.GetEdge(n2).distance / party.speed;		// about 0.58 s

			navPathScript script = mng.AddCreateScript(party);
			mng.StartCoroutine(mng.ScriptExecute());
			pathMoveModule module = script.GetMoveModule();

			EngineLoop.Run(5);
			Assert.Same(n1, module.NowNode);
			Assert.Same(n2, module.NextNode);
			Assert.InRange(party.pos.y, 0.1f, 9.9f);
			Assert.True(party.update);

			EngineLoop.Run(Mathf.CeilToInt(legSeconds * 30) + 2);
			Assert.Same(n2, module.NowNode);
			Assert.Same(n3, module.NextNode);
			Assert.InRange(party.pos.y, 10f, 19.9f);
			Assert.False(script.IsGoal);

			EngineLoop.Run(Mathf.CeilToInt(legSeconds * 30) + 2);
			Assert.True(script.IsGoal);
			Assert.Same(n3, module.NowNode);
			Assert.Null(module.NextNode);
			Assert.Equal(n3.nwh, party.pos);
			Assert.InRange(mng.Path.Get(100).elapsedTime, 2 * legSeconds, 2 * legSeconds + 0.2f);
		}

		// ---- terrain mesh from a height map (GenerateTerrainMesh) ----

		static ApplyTerrainDesc Desc(byte[] data, int width, int height)
		{
			var desc = new ApplyTerrainDesc();
			desc.rawData = new RawData(data, width, height);
			desc.terrainWidth = 20f;
			desc.terrainDepth = 10f;
			desc.terrainMaxHeight = 255f;
			return desc;
		}

		[Fact]
		public void AHeightMapBecomesAGridMeshSplitIntoFourQuadrants()
		{
			EngineLoop.Reset();
			// 3x3, one byte a pixel: the sea level is half of 255.
			byte[] heights = { 128, 128, 128, 128, 255, 128, 0, 128, 128 };
			var gen = new GenerateTerrainMesh();
			gen.Initialize(new GenerateTerrainMesh.Work(), null);

			gen.Generate(Desc(heights, 3, 3), null, null, null);

			Assert.Equal(GenerateTerrainMesh.State.FINISH, gen.state);
			Vector3[] v = gen.meshData.vertices;
			Assert.Equal(9, v.Length);
			Assert.Equal(9, gen.meshData.mesh.vertices.Length);
			// x and y walk the grid (20 wide, 10 deep); z is minus the height above the sea.
			Assert.Equal(new Vector3(10f, 5f, -127.5f), v[4]);
			Assert.Equal(new Vector3(0f, 10f, 127.5f), v[6]);
			Assert.Equal(new Vector3(20f, 0f, -0.5f), v[2]);
			Assert.Equal(-0.5f, gen.mostOfHeight);

			// Quad (0,0) is two triangles in the upper left; each quadrant holds one quad here.
			Assert.Equal(new[] { 0, 4, 1, 0, 3, 4 }, gen.meshData.trianglesArr[0]);
			Assert.Equal(new[] { 4, 8, 5, 4, 7, 8 }, gen.meshData.trianglesArr[3]);
			Assert.Equal(24, gen.meshData.mesh.triangles.Length);
			Assert.Equal(new[] { 0, 1, 2, 3, 4, 5, 6, 7, 8 }, gen.indexConvertTable);

			// A flipped diagonal on the first quad.
			gen.Generate(Desc(heights, 3, 3), null, new[] { true, false, false, false }, null);
			Assert.Equal(new[] { 0, 3, 1, 1, 3, 4 }, gen.meshData.trianglesArr[0]);

			gen.Destroy();
			Assert.Equal(GenerateTerrainMesh.State.NONE, gen.state);
			Assert.Null(gen.meshData.vertices);
		}

		[Fact]
		public void SixteenBitHeightsAreBuiltOnTheOwnersFramesAndTooSmallMapsGiveNoMesh()
		{
			EngineLoop.Reset();
			var owner = new GameObject("terrain").AddComponent<TerrainNodeOwnerStandIn>();
			// 2x2, two bytes a pixel little-endian: 32768 is just above the sea (32767.5).
			byte[] heights = { 0x00, 0x80, 0xFF, 0xFF, 0x00, 0x00, 0x00, 0x80 };
			var gen = new GenerateTerrainMesh();

			gen.Generate(Desc(heights, 2, 2), null, null, owner);
			Assert.Equal(GenerateTerrainMesh.State.GENERATING, gen.state);
			EngineLoop.Run(3);

			Assert.Equal(GenerateTerrainMesh.State.FINISH, gen.state);
			Vector3[] v = gen.meshData.vertices;
			Assert.Equal(4, v.Length);
			Assert.Equal(-0.5f / 65535f * 255f, v[0].z, 5);
			Assert.Equal(-32767.5f / 65535f * 255f, v[1].z, 3);
			Assert.Equal(32767.5f / 65535f * 255f, v[2].z, 3);
			// With one quad a side there is no upper or left half: it falls to the lower right.
			Assert.Equal(new[] { 0, 3, 1, 0, 2, 3 }, gen.meshData.trianglesArr[3]);
			Assert.Empty(gen.meshData.trianglesArr[0]);

			var tiny = new GenerateTerrainMesh();
			tiny.Generate(Desc(new byte[] { 1, 2 }, 2, 1), null, null, null);
			Assert.Equal(GenerateTerrainMesh.State.FINISH, tiny.state);
			Assert.Null(tiny.meshData.mesh);
		}

		[Fact]
		public void ARayOnATerrainMeshHitsItsNearestTriangleAndTellsHowFarAlongTheRayItIs()
		{
			EngineLoop.Reset();
			// The first triangle stands across the ray at x=1; the second crosses it at x=2, tilted so
			// that its plane passes nearer the ray's start. The mesh is drawn at twice its size.
			var vertices = new[] {
				new Vector3(1f, -1f, -1f), new Vector3(1f, 1f, -1f), new Vector3(1f, 0f, 1f),
				new Vector3(1f, -1f, 0.1f), new Vector3(1f, 1f, 0.1f), new Vector3(3f, 0f, -0.1f) };
			int[] triangles = { 0, 1, 2, 3, 4, 5 };
			var mesh = new Mesh { vertices = vertices, triangles = triangles };
			mesh.RecalculateBounds();
			var terrain = new GameObject("terrain");
			terrain.AddComponent<MeshFilter>().sharedMesh = mesh;
			terrain.AddComponent<MeshRenderer>();
			terrain.transform.localScale = new Vector3(2f, 2f, 2f);

			NRaycastHit hit;
			Assert.True(MathUtil.RaycastMesh(terrain.transform, new Ray(Vector3.zero, Vector3.right), out hit, 10f, vertices, triangles));
			Assert.Equal(2f, hit.point.x, 4);
			Assert.Equal(2f, hit.distance, 4);
		}

		// Any behaviour runs a coroutine; GenerateTerrainMesh only asks its owner for one.
		class TerrainNodeOwnerStandIn : MonoBehaviour { }

		// ---- the object map (cacheObjMap.bin → dbObjMap, as objMng sets it up) ----

		[Fact]
		public void AnObjectMapWithoutRecordsLoadsAndAMissingOneLeavesTheMapInvalid()
		{
			EngineLoop.Reset();
			dbObjMap db = SingletonMonoBehaviour<dbObjMap>.instance;
			Assert.False(db.LoadCache("dbm/cacheObjMap.bin"));
			Assert.False(db.IsValid());

			TestData.WritePersistent("dbm/cacheObjMap.bin", BitConverter.GetBytes(0));
			Assert.True(db.LoadCache("dbm/cacheObjMap.bin"));
			Assert.True(db.IsValid());
			Assert.Equal(0, db.Count());
			File.Delete(Path.Combine(Application.persistentDataPath, "dbm/cacheObjMap.bin"));
		}

		// ---- quest states (QuestMng) ----

		static entityQuest StoryQuest(string id)
		{
			return new entityQuest {
				id = id, clear = (int)eQUEST_CLEAR.READ_STORY, disp = 0,
				disp_id = new List<string>(), dispNum = new List<int>(),
				clear_id = new List<string> { "story_" + id }, clear_num = new List<int> { 1 },
				reward_id = new List<string>(), reward_num = new List<int>(),
			};
		}

		[Fact]
		public void AReceivedQuestIsAchievedOnlyWhenItsCountsAreMetAndOnlyAnAchievedOneCompletes()
		{
			EngineLoop.Reset();
			TestData.WritePersistent("dbm/cacheObjMap.bin", BitConverter.GetBytes(0));
			Assert.True(SingletonMonoBehaviour<dbObjMap>.instance.LoadCache("dbm/cacheObjMap.bin"));
			File.Delete(Path.Combine(Application.persistentDataPath, "dbm/cacheObjMap.bin"));
			dbQuestUser users = SingletonMonoBehaviour<dbQuestUser>.instance;
			users.RequestSync(new List<object>());
			EngineLoop.Run(1);
			Assert.True(users.IsValid());
			// Each achieved quest counts toward the quest-clearing achievement.
			TestData.WritePersistent("dbm/achievement_mast", TestData.Table(
				new object[] { "id", "ACV_QUEST", "valid", 1, "clear", (int)eACHIEVEMENT_TYPE.CLEAR_QUEST, "clearNum", 10 }));
			Assert.True(SingletonMonoBehaviour<dbAchievement>.instance.LoadMessagePack("dbm/achievement_mast"));
			dbAchievementUser achievements = SingletonMonoBehaviour<dbAchievementUser>.instance;
			achievements.RequestSync();
			EngineLoop.Run(1);

			entityQuestUser unread = users.Add(StoryQuest("q1"), eQUEST_PROGRESS.RECEIVE, eQUEST_NOTICE.RECEIVE);
			entityQuestUser read = users.Add(StoryQuest("q2"), eQUEST_PROGRESS.RECEIVE, eQUEST_NOTICE.RECEIVE);
			entityQuestUser shown = users.Add(StoryQuest("q3"), eQUEST_PROGRESS.DISP, eQUEST_NOTICE.RECEIVE);
			entityQuestUser read2 = users.Add(StoryQuest("q4"), eQUEST_PROGRESS.RECEIVE, eQUEST_NOTICE.RECEIVE);
			read.num[0] = 1;
			shown.num[0] = 1;
			read2.num[0] = 1;

			QuestMng quests = SingletonMonoBehaviour<QuestMng>.instance;
			var calls = new List<string>();
			quests.ChangeProgress();
			EngineLoop.Run(2);
			// Nothing moves before a listener is registered.
			Assert.Equal(eQUEST_PROGRESS.RECEIVE, read.progress);
			Assert.False(quests.IsValid());

			quests.RegisterCallbackAchieve((progress, id) => calls.Add(progress + " " + id));
			EngineLoop.Run(2);

			Assert.Equal(eQUEST_PROGRESS.RECEIVE, unread.progress);
			Assert.Equal(eQUEST_PROGRESS.ACHIEVE, read.progress);
			Assert.Equal(eQUEST_NOTICE.RECEIVE | eQUEST_NOTICE.ACHIEVE, read.notice);
			Assert.Equal(eQUEST_PROGRESS.DISP, shown.progress);
			Assert.Equal(eQUEST_PROGRESS.ACHIEVE, read2.progress);
			Assert.Equal(new List<string> { "ACHIEVE q2", "ACHIEVE q4" }, calls);
			Assert.Equal(2, achievements.GetCount(eACHIEVEMENT_TYPE.CLEAR_QUEST));

			// Only an achieved quest completes.
			quests.Complete("q1");
			Assert.Equal(eQUEST_PROGRESS.RECEIVE, unread.progress);
			Assert.Equal(eQUEST_NOTICE.RECEIVE, unread.notice);
			quests.Complete("no_such_quest");
			quests.Complete("q2");
			Assert.Equal(eQUEST_PROGRESS.COMPLETE, read.progress);
			Assert.Equal(eQUEST_NOTICE.NONE, read.notice);
			Assert.Equal(new List<string> { "ACHIEVE q2", "ACHIEVE q4", "COMPLETE q2" }, calls);
		}
	}
}
