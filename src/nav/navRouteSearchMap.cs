/*
 * Keeps route search results for each party. navRouteSearchMap.AddRoute turns a found node list
 * into a navPath registered with navRouteMng, and into a navRouteSearchResult cut into sections
 * wherever the transport changes, with totals for time and distance. navRouteSearchMapParty
 * creates one map per party on request, and each map returns the result chosen by selectRouteNo.
 * Sections answer which transport an edge uses. navRouteMonster tracks enemies spawned on a route
 * and plays their appear and gasa effects once each.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

namespace nav
{
	/// <summary>
	/// A run of consecutive edges that share one transport. distance is their summed length, and
	/// material is the material of the last edge added.
	/// </summary>
	public class navRouteSearchSection
	{
		public eTRANSPORT			transport;
		public float				distance;
		public int					material;

		public List<navNode>		nodeList = new List<navNode>();
		public List<navEdge>		edgeList = new List<navEdge>();

		public navRouteSearchSection() {}

		/// <summary>
		/// The single-edge overload skips duplicates. The list overload replaces the whole contents
		/// with copies of the entries, so AddRoute can clear its working list afterwards without
		/// affecting the section.
		/// </summary>
		public void AddEdge(navEdge edge)
		{
			if (!IsEdge(edge))
			{
				edgeList.Add(edge);
			}
		}

		public void AddEdge(List<navEdge> edgeList)
		{
			this.edgeList.Clear();
			this.edgeList.AddRange(edgeList);
		}

		public bool IsEdge(navEdge edge)
		{
			return edgeList.Contains(edge);
		}

		public void AddNode(navNode node)
		{
			if (!IsNode(node))
			{
				nodeList.Add(node);
			}
		}

		public void AddNode(List<navNode> nodeList)
		{
			this.nodeList.Clear();
			this.nodeList.AddRange(nodeList);
		}

		public bool IsNode(navNode node)
		{
			return nodeList.Contains(node);

		}
	}

	// 存在消去・秒数到達にて出現
	public class navRouteMonster
	{
		/// <summary>
		/// Resolved through dbObjMap on every call rather than cached.
		/// </summary>
		private	string		objectId;
		private	float		seconds;
		/// <summary>
		/// One-shot guards so Appear and Gasa each run only once per monster.
		/// </summary>
		private	bool		isAppear;
		private	bool		isGasa;

		public navRouteMonster(string objectId, float seconds) {
			this.objectId = objectId;
			this.seconds = seconds;
		}

		public float Seconds { get {
			return seconds;
		} }

		public objMap Get() {
			return SingletonMonoBehaviour<dbObjMap>.instance.Get(objectId);
		}

		/// <summary>
		/// Returns null when the map object, its unit or the component is missing.
		/// </summary>
		public objUnit_enemy_mission GetMissionComponent() {
			objMap obj = Get ();
			if (obj != null) {
				objUnit targetUnit = SingletonMonoBehaviour<objMng>.instance.GetUnit(obj.id);
				if (targetUnit != null) {
					return targetUnit.GetComponent<objUnit_enemy_mission>();
				}
			}
			return null;
		}

		public void Delete() {
			objUnit_enemy_mission enemyComponent = GetMissionComponent ();
			if (enemyComponent != null) {
				enemyComponent.MyDestroy();
			}
		}

		public void Gasa() {
			if (isGasa) {
				return;
			}
			// The flag is set before the lookup, so a call that finds no component is not retried.
			isGasa = true;

			objUnit_enemy_mission enemyComponent = GetMissionComponent ();
			if (enemyComponent != null) {
				enemyComponent.PlayGasa();
			}
		}

		public void Appear() {
			if (isAppear) {
				return;
			}
			isAppear = true;

			objUnit_enemy_mission enemyComponent = GetMissionComponent ();
			if (enemyComponent != null) {
				enemyComponent.PlayAppear();

				// 出現したら移動パスの更新を停止する
				// 移動時にパスの再計算がされないため
				navRouteUser user = SingletonMonoBehaviour<navMng>.instance.GetActiveUser();
				if( user.IsTravel() ) {
					navRouteSearchMap searchMap = SingletonMonoBehaviour<navMng> .instance.GetSearchMap(user.partyNo);
					if(searchMap != null) {
						navRouteSearchResult routeResult = searchMap.GetSelectRoute();
						if(routeResult != null) {
							routeResult.isStopMonsterUpdate = true;
						}
					}
				}
			}
		}
	}

	public class navRouteSearchResult
	{
		public string						routepathid;
		private List<navRouteSearchSection>	sectionList = new List<navRouteSearchSection>();
		public List<navNode>				nodeList = new List<navNode>();
		public long							totalTravelTime;
		public float						totalDistance;
		public bool							isSearchSuccess;
		public bool							isArrive;
		public bool							isStopMonsterUpdate;
		public	Dictionary<string, navRouteMonster>	popMonsterList = new Dictionary<string, navRouteMonster>();


		/// <summary>
		/// Resets every field so AddRoute can reuse the same object. routepathid becomes an empty
		/// string, not null.
		/// </summary>
		public void Clear()
		{
			sectionList.Clear();
			nodeList.Clear();
			routepathid		= string.Empty;
			totalTravelTime	= 0L;
			totalDistance	= 0.0f;
			isSearchSuccess	= false;
			isArrive		= false;
			isStopMonsterUpdate = false;
			popMonsterList.Clear();
		}

		/*
		 *	平滑化後のセクション管理
		 */
		public void AddSection(navRouteSearchSection section)
		{
			sectionList.Add(section);
		}

		/// <summary>
		/// Returns the first section containing the edge, or null when none does.
		/// </summary>
		public navRouteSearchSection GetSection(navEdge edge)
		{
			return sectionList.Find(section => section.IsEdge(edge));
		}

		public List<navRouteSearchSection>	GetSection() {
			return sectionList;
		}

		/// <summary>
		/// index must be between 0 and Count-1.
		/// </summary>
		public navRouteSearchSection GetSection(int index)
		{
			if (sectionList != null)
				return sectionList[index];
			return null;
		}

		public int Count { get {
			if (sectionList != null)
				return sectionList.Count;
			return 0;
		} }

		/// <summary>
		/// Ignores a null id and keeps the first monster added under a given id.
		/// </summary>
		public void AddMonster(string logid, navRouteMonster monster) {
			if(logid != null) {
				if(!popMonsterList.ContainsKey(logid)) {
					popMonsterList.Add(logid, monster);
				}
			}
		}

		/// <summary>
		/// Destroys the monster's unit before removing its entry.
		/// </summary>
		public void DeleteMonster(string logid) {
			if(logid != null) {
				if(popMonsterList.ContainsKey(logid)) {
					popMonsterList[logid].Delete();
					popMonsterList.Remove(logid);
				}
			}
		}

		public void DeleteMonsterAll() {
			foreach(var mons in popMonsterList) {
				mons.Value.Delete();
			}
			popMonsterList.Clear();
		}

		/// <summary>
		/// True only for vehicle missions whose first route edge already lies on the vehicle's
		/// material.
		/// </summary>
		public bool IsRideFromBeginning(entityDungeon dungeon) {
			if(dungeon.IsVehicle()) {
				navEdge pickupEdge = GetFirstEdge();
				if(pickupEdge != null) {
					return (int)pickupEdge.GetMaterial() == dungeon.vehicleMaterial;
				}
			}
			return false;
		}

		/// <summary>
		/// Needs at least two nodes. The first edge runs from node 0 to node 1, and the last edge
		/// joins the final two nodes.
		/// </summary>
		public navEdge	GetFirstEdge() {
			return nodeList[0].GetEdge(nodeList[1]);
		}

		public navEdge	GetLastEdge() {
			int max = nodeList.Count;
			return nodeList[max - 2].GetEdge(nodeList[max - 1]);
		}
	}

	public class navRouteSearchMap
	{
		// 0:システム管理
		// 1~:パーティ管理
		public int						partyNo;
		/// <summary>
		/// Search results keyed by route index.
		/// </summary>
		private Dictionary<int, navRouteSearchResult> routes;
		public navUtil.OperationType	selectOperation;

		// Info
		public int selectRouteNo;

		public navRouteSearchMap(int partyNo)
		{
			this.partyNo = partyNo;
			routes = new Dictionary<int, navRouteSearchResult>();
		}

		public int Count { get {
			return routes.Count;
		} }

		/// <summary>
		/// An existing result object is reused and cleared, so holders of that reference see the
		/// new route. A failed search is stored as an empty result with isSearchSuccess false.
		/// </summary>
		public void AddRoute(int index, List<navNode> nodes, bool isSearchSuccess)
		{
			navRouteSearchResult searchResult = null;
			if (routes.ContainsKey(index))
			{
				searchResult = routes[index];
			}
			else
			{
				searchResult = new navRouteSearchResult();
			}
			searchResult.Clear();

			searchResult.isSearchSuccess = isSearchSuccess;
			if (!isSearchSuccess)
			{
				routes[index] = searchResult;
				return;
			}

			// The path id is the hash code of "__route_party_<partyNo>_<index>" turned into a
			// string. The path is created under that id if missing, then its nodes and times are
			// rebuilt from the given nodes.
			var routepath_id = "__route_party_" + partyNo + "_" + index;
			var new_id_num = (routepath_id).GetHashCode();
			var new_id = new_id_num.ToString();
			navPath path = SingletonMonoBehaviour<navRouteMng>.instance.Path.Get(new_id);
			if(path == null) {
				SingletonMonoBehaviour<navRouteMng>.instance.Path.Add(new_id, routepath_id);
				path = SingletonMonoBehaviour<navRouteMng>.instance.Path.Get(new_id);
			}
			if(path != null) {
				path.nodes.Clear();
				path.ClearTime();
				foreach(var node in nodes) {
					path.AddNode(node.id);
					searchResult.nodeList.Add(node);
				}
				searchResult.routepathid = path.id;
			}

			long totalTime = 0L;
			float totalDistance = 0.0f;

			// Requires at least one node. The first node's transport starts the first section.
			eTRANSPORT transport = searchResult.nodeList[0].toTransport;
			int preMaterial = 0;

			long sectionTime = 0L;
			float sectionDistance = 0.0f;
			List<navEdge> edgeSectionList = new List<navEdge>();
			List<navNode> nodeSectionList = new List<navNode>();

			int beforeEdgeSize = 0;

			// Each node adds the edge toward node.toGoal, and nodes without such an edge are
			// skipped. Example: A,B on foot, C by ship, D with no edge. C closes section [AB,BC]
			// with nodes [A,B,C]; after the loop, [CD] closes with nodes [C,D].
			foreach (navNode node in searchResult.nodeList) {
				navEdge edge = node.GetEdge(node.toGoal);
				if (edge == null) {
					continue;
				}
				if (edgeSectionList.Count > 0 && transport != node.toTransport) {
					// 輸送手段違いの区別
					navRouteSearchSection section = new navRouteSearchSection
					{
						transport = transport,
						distance = sectionDistance,
						material = preMaterial
					};

					// The node where the transport changes is added as the closing node and also
					// opens the next section, so neighbouring sections share it.
					nodeSectionList.Add(node);
					section.AddEdge(edgeSectionList);
					section.AddNode(nodeSectionList);

					totalTime += sectionTime;
					totalDistance += sectionDistance;

					searchResult.AddSection(section);
					sectionTime = 0L;
					sectionDistance = 0.0f;
					edgeSectionList.Clear();
					nodeSectionList.Clear();
					beforeEdgeSize = edgeSectionList.Count;	// 0
				}

				nodeSectionList.Add (node);
				edgeSectionList.Add (edge);

				// With speed fixed at 1, the section time is the edge distance converted to ticks.
				float speed = 1.0f;
				float time = edge.distance / speed;
				sectionTime += navUtil.ConvertSecondToTick(time);
				sectionDistance += edge.distance;
				preMaterial = edge.GetEntity().material;
				transport = node.toTransport;
			}

			if( beforeEdgeSize == 0 || beforeEdgeSize != edgeSectionList.Count ) {
				navRouteSearchSection section = new navRouteSearchSection
				{
					transport = transport,
					distance = sectionDistance,
					material = preMaterial
				};

				// The final section is closed with the route's last node as its end node.
				nodeSectionList.Add(searchResult.nodeList[searchResult.nodeList.Count - 1]);

				section.AddNode(nodeSectionList);
				section.AddEdge(edgeSectionList);

				totalTime += sectionTime;
				totalDistance += sectionDistance;

				searchResult.AddSection(section);
			}

			searchResult.totalTravelTime = totalTime;
			searchResult.totalDistance = totalDistance;
			// Totals are the sums over all sections, and a successful route is marked as arrived.
			searchResult.isArrive = true;

			routes[index] = searchResult;
		}

		public void Clear()
		{
			routes.Clear();
		}

		/// <summary>
		/// No check is made here. GetSelectRoute returns null when no route exists at this number.
		/// </summary>
		public void ChangeRoute(int routeNo)
		{
			selectRouteNo = routeNo;
		}

		public navRouteSearchResult GetSelectRoute()
		{
			if (routes.ContainsKey(selectRouteNo))
				return routes[selectRouteNo];
			return null;
		}

		public navRouteSearchResult GetRoute(int index)
		{
			if (routes.ContainsKey(index))
				return routes[index];
			return null;
		}
	}

	public class navRouteSearchMapParty
	{
		public Dictionary<int, navRouteSearchMap>	routeParty = new Dictionary<int, navRouteSearchMap>();

		public navRouteSearchMapParty() {
		}

		/// <summary>
		/// Creates and stores a map for a party number on its first request.
		/// </summary>
		public navRouteSearchMap Get(int partyNo) {
			if(routeParty.ContainsKey(partyNo)) {
				return routeParty[partyNo];
			}
			routeParty[partyNo] = new navRouteSearchMap(partyNo);
			return routeParty[partyNo];
		}
	}
}
