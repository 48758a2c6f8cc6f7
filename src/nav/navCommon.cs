/*
 * Defines the route graph's data types over cached persisted entities: navNode is a position with
 * its connected edges and search scratch fields, navEdge links two nodes and caches their length,
 * and navPath is an ordered list of node ids with playback timing. Edges resolve their endpoints
 * through the navRouteMng singleton and register themselves in the endpoints' edge dictionaries
 * when built, so nodes must be registered before their edges are constructed. Nodes on a
 * non-"global" continent keep an unrotated position in the entity and a current world position in
 * pos; SetupPos and SetupPosInitial convert between the two in opposite directions.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace nav
{
    /// <summary>
    /// Pairs a string id with the entity it was built from; gameObject starts null and is set
    /// elsewhere when the item is shown in the scene.
    /// </summary>
    public class navCommon<T>
    {
        public string id;
        public GameObject gameObject;
        public readonly T cache;

        public navCommon(string id, T cache)
        {
            this.id = id;
            this.cache = cache;
            this.gameObject = null;
        }

        public virtual T GetEntity() { return this.cache; }
        public virtual string GetID() { return this.id; }
    }

    /// <summary>
    /// Besides its position, a node carries fields that NavRoutePath writes during a search: cost,
    /// toGoal (the neighbour one step nearer the goal) and toTransport.
    /// </summary>
    public class navNode : navCommon<_entityRouteNode>
    {
        public Vector3 pos;
        /// <summary>
        /// Cartesian form of pos, exposed as xyz; Update measures edge lengths from it, so it must
        /// be current on both endpoints.
        /// </summary>
        private Vector3 pos2xyz;
        public Vector3 offset;
        public float cost;
        public navNode toGoal;
        public eTRANSPORT toTransport;
        public float camDistance;
        public float observeUser;
        public int lookNodeId;
        public float lookTime;
        /// <summary>
        /// Keyed by edge id and filled by navEdge's constructor.
        /// </summary>
        public Dictionary<string, navEdge> edges = new Dictionary<string, navEdge>();

        public navNode(string id, _entityRouteNode entity) : base(id, entity)
        {
            // 経度緯度汎用
            SetupPos();

            this.cost = 0;
            this.toGoal = null;
            this.toTransport = eTRANSPORT.WALK;

            this.offset.x = entity.offsetx;
            this.offset.y = entity.offsety;
            this.offset.z = entity.offsetz;

            this.camDistance = 0;
            this.observeUser = 0;

            this.lookNodeId = navUtil.IgnoreLookNodeId;
            this.lookTime = 1;
        }

        public navNode(string id, string continentid, Vector3 local_nwh) : this(id, new _entityRouteNode() { continentid = continentid, n = local_nwh.x, w = local_nwh.y, h = local_nwh.z })
        {
        }

        /// <summary>
        /// Marks a node a search has not reached yet; real costs are never negative.
        /// </summary>
        public static readonly int ResetCostNum = -1;

        public Vector3 nwh { get { return this.pos; } }
        public Vector3 xyz { get { return this.pos2xyz; } }

        public override string GetID()
        {
            // A cache id of 0 means the entity has no stored id, so the string id is used; a cache
            // id of 42 gives "42".
            return this.cache.id == 0 ? this.id : this.cache.id.ToString();
        }

        /// <summary>
        /// Returns the first of this node's edges joining both nodes in either direction, or null,
        /// which is also the result when either node is null.
        /// </summary>
        public navEdge GetEdge(navNode nodeA, navNode nodeB)
        {
            foreach (var eadge in this.edges.Values)
            {
                if (eadge.HaveNode(nodeA, nodeB))
                {
                    return eadge;
                }
            }
            return null;
        }

        public navEdge GetEdge(navNode target)
        {
            return GetEdge(this, target);
        }

        private bool IsGlobal()
        {
            return this.GetEntity().continentid == "global";
        }

        private void SetPosInitial(_entityRouteNode entity, Vector3 nwh)
        {
            entity.n = nwh.x;
            entity.w = nwh.y;
            entity.h = nwh.z;
        }

        /// <summary>
        /// Inverse of SetupPos: undoes the continent rotation on the current position and writes
        /// the result into the entity's n, w and h, so the entity keeps the unrotated value; global
        /// nodes, and nodes whose terrain info is missing, are written back unchanged.
        /// </summary>
        public void SetupPosInitial()
        {
            var entity = this.GetEntity();

            if (IsGlobal() == false)
            {
                TerrainBaseInfo info = SingletonMonoBehaviour<TerrainUpdater>.instance.GetTerrainInfo(entity.continentid);
                if (info != null)
                {
                    // 呼び出し時、現状把握のため保持
                    Vector3 offsetP = Quaternion.Inverse(info.continentLocalQuat) * EarthUtil.NWH2XYZ(this.pos);

                    // 初期化
                    SetPosInitial(entity, EarthUtil.XYZ2NWH(offsetP));
                    return;
                }
            }

            // 大陸子要素以外の初期化
            SetPosInitial(entity, this.pos);
        }

        /// <summary>
        /// Loads pos and pos2xyz from the entity's n, w and h; for a continent node with terrain
        /// info, the stored point is first rotated by continentLocalQuat, so pos is the current
        /// world position.
        /// </summary>
        public void SetupPos()
        {
            var entity = this.GetEntity();

            Vector3 nwh = new Vector3(entity.n, entity.w, entity.h);
            if (IsGlobal() == false)
            {
                TerrainBaseInfo info = SingletonMonoBehaviour<TerrainUpdater>.instance.GetTerrainInfo(entity.continentid);

                if (info != null)
                {
                    // 座標はworldから見てオフセット移動後の現在位置
                    Vector3 offsetP = info.continentLocalQuat * EarthUtil.NWH2XYZ(nwh);

                    // 大陸の座標を初期値(元の値)に戻し、回転計算をして位置算出した値を
                    // 大陸が元にいるとしてnwhに乗せなおす
                    this.pos = EarthUtil.XYZ2NWH(offsetP);
                    this.pos2xyz = offsetP;
                    return;
                }
            }

            this.pos = nwh;
            this.pos2xyz = EarthUtil.NWH2XYZ(nwh);
        }

        /// <summary>
        /// Writes the position back to the entity and recomputes edge lengths from the cached xyz
        /// values. It refreshes pos2xyz from pos first.
        /// </summary>
        public void Update()
        {

            // The write-back must come first because SetupPosInitial reads pos; xyz is then
            // rebuilt from pos and the scene object follows it.
            this.SetupPosInitial();
            this.pos2xyz = EarthUtil.NWH2XYZ(this.pos);

            if (this.gameObject != null)
            {
                this.gameObject.transform.localPosition = EarthUtil.NWH2XYZ(this.pos);
            }

            // Each connected edge is re-measured as the straight-line length between its
            // endpoints' xyz, so the other endpoint's xyz must already be up to date.
            foreach (var edge in this.edges.Values)
            {
                Vector3 nwh = edge.nodeA.xyz - edge.nodeB.xyz;
                edge.distance = nwh.magnitude;
            }
        }

        /// <summary>
        /// Copies offset back into the cached entity, the reverse of what the constructor reads.
        /// </summary>
        public void UpdateOffset()
        {
            this.cache.offsetx = offset.x;
            this.cache.offsety = offset.y;
            this.cache.offsetz = offset.z;
        }
    }

    /// <summary>
    /// An undirected link: nodeA and nodeB are interchangeable in every lookup, and distance is the
    /// Cartesian length between them.
    /// </summary>
    public class navEdge : navCommon<_entityRouteLink>
    {
        public navNode nodeA;
        public navNode nodeB;
        public float distance;
        public navParam.GroundType groundType;

        public navEdge(string id, _entityRouteLink entity, string srcid = null, string dstid = null) : base(id, entity)
        {
            // The entity's material integer is read as a GroundType here and as an eMATERIAL in
            // GetMaterial.
            groundType = (navParam.GroundType)this.GetEntity().material;


            // Explicit ids take precedence; otherwise the entity's numeric ids are turned into
            // strings for the lookup.
            srcid = srcid != null ? srcid : entity.srcid.ToString();
            dstid = dstid != null ? dstid : entity.dstid.ToString();

            nodeA = SingletonMonoBehaviour<navRouteMng>.instance.Node.Get(srcid);
            nodeB = SingletonMonoBehaviour<navRouteMng>.instance.Node.Get(dstid);

            distance = 0;

            if (nodeA != null)
            {
                // Rewrites the entity's endpoint ids to the found nodes' entity ids, so the stored
                // link follows the ids those nodes carry.
                entity.srcid = nodeA.GetEntity().id;
                // If an edge with this id is already registered on the node, the existing object
                // stays and this one is not added.
                if (nodeA.edges.ContainsKey(this.id) == false)
                {
                    nodeA.edges.Add(this.id, this);
                }
            }

            if (nodeB != null)
            {
                entity.dstid = nodeB.GetEntity().id;
                if (nodeB.edges.ContainsKey(this.id) == false)
                {
                    nodeB.edges.Add(this.id, this);
                }
            }

            // 距離算出
            if (nodeA != null && nodeB != null)
            {
                Vector3 nwh = (EarthUtil.NWH2XYZ(nodeA.pos) - EarthUtil.NWH2XYZ(nodeB.pos));
                distance = nwh.magnitude;
            }
        }

        public navEdge(string id, string srcid, string dstid) : this(id, new _entityRouteLink(), srcid, dstid)
        {
        }

        public static readonly int TestDefaultMoveCost = 10;
        public string srcid { get { return this.nodeA.id; } }
        public string dstid { get { return this.nodeB.id; } }

        public override string GetID()
        {
            return this.cache.id == 0 ? this.id : this.cache.id.ToString();
        }

        public eMATERIAL GetMaterial()
        {
            return (eMATERIAL)this.GetEntity().material;
        }

        public navNode GetAnotherNode(string id)
        {
            // Returns the opposite endpoint, or null when the id matches neither; when both ends
            // share the id, nodeB is returned.
            if (id == nodeA.id)
            {
                return nodeB;
            }
            if (id == nodeB.id)
            {
                return nodeA;
            }
            return null;
        }

        public navNode GetAnotherNode(navNode targetNode)
        {
            return this.GetAnotherNode(targetNode.id);
        }

        /// <summary>
        /// Valid only when the entity is non-null and both endpoint ids resolve in the node
        /// registry.
        /// </summary>
        public static bool IsNodeValidate(_entityRouteLink entity)
        {
            if (entity == null) return false;

            navNode nodeA = SingletonMonoBehaviour<navRouteMng>.instance.Node.Get(entity.srcid);
            navNode nodeB = SingletonMonoBehaviour<navRouteMng>.instance.Node.Get(entity.dstid);
            if (nodeA == null || nodeB == null)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Every transport costs the same 100 per unit of distance, so route costs depend only on
        /// edge lengths.
        /// </summary>
        public float GetMoveCost(eTRANSPORT transport)
        {
            return 100f;
        }

        public bool HaveNode(string id)
        {
            return (this.nodeA.id == id || this.nodeB.id == id);
        }

        // ノードオブジェクトを渡して判定
        public bool HaveNode(navNode node)
        {
            return this.HaveNode(node.id);
        }

        // 二つのノードが該当エッジに繋がっているか判定
        public bool HaveNode(navNode nodeA, navNode nodeB)
        {
            // Counts id matches between the two query nodes and the two endpoints: (A,B) and (B,A)
            // both score 2 and (A,C) scores 1, while passing the same endpoint twice also scores
            // 2.
            if (nodeA == null || nodeB == null)
            {
                return false;
            }
            int result = 0;
            result += (this.nodeA.id == nodeA.id) ? 1 : 0;
            result += (this.nodeA.id == nodeB.id) ? 1 : 0;
            result += (this.nodeB.id == nodeA.id) ? 1 : 0;
            result += (this.nodeB.id == nodeB.id) ? 1 : 0;

            return (result >= 2);
        }
    }

    /// <summary>
    /// Holds the ordered node ids an object follows and the timing navPathScript uses to resume:
    /// elapsedTime is the progress made, and stopTime records when the script was destroyed.
    /// </summary>
    public class navPath : navCommon<_entityRoutePath>
    {
        public navPathScript script;
        public float stopTime;
        public float elapsedTime;
        public string eventid;
        public List<string> nodes = new List<string>();

        public navPath(string id, _entityRoutePath entity, List<string> nodeList = null) : base(id, entity)
        {
            script = null;
            stopTime = 0;
            elapsedTime = 0;
            eventid = null;

            if (nodeList == null)
            {
                nodeList = entity.nodes;
            }

            SetupNodeList(nodeList);
        }

        public navPath(string id, string viewName, List<string> nodeList = null) : this(id, new _entityRoutePath() { viewName = viewName }, nodeList)
        {
        }

        /// <summary>
        /// While stopped, the time since stopTime is added to elapsedTime: elapsedTime 5, stopped
        /// at 10, now 13 gives 8; with stopTime 0 it is just elapsedTime.
        /// </summary>
        public float GameTime { get { return this.stopTime > 0 ? this.elapsedTime + (Time.time - this.stopTime) : this.elapsedTime; } }

        private void UpdateEntityNode()
        {
            // Re-resolves each stored id through the registry, drops ids that no longer exist and
            // writes the resulting list to both the entity and this path.
            var newIdNodeList = new List<string>();
            foreach (var node in nodes)
            {
                navNode target = SingletonMonoBehaviour<navRouteMng>.instance.Node.Get(node);
                if (target != null) newIdNodeList.Add(target.GetID());
            }

            this.GetEntity().nodes = new List<string>(newIdNodeList);
            this.nodes = new List<string>(newIdNodeList);
        }

        public override string GetID()
        {
            return this.cache.id == 0 ? this.id : this.cache.id.ToString();
        }

        private void SetupNodeList(List<string> nodeList)
        {
            // A null or empty list leaves the current nodes untouched; otherwise ids not found in
            // the registry are dropped and the rest are stored in their GetID form.
            if (nodeList == null) return;
            if (nodeList.Count <= 0) return;

            nodes.Clear();
            foreach (var nodeId in nodeList)
            {
                navNode node = SingletonMonoBehaviour<navRouteMng>.instance.Node.Get(nodeId);
                if (node != null)
                {
                    nodes.Add(node.GetID());
                }
            }
        }

        public void ApplyEntityNode()
        {
            this.cache.nodes = new List<string>(nodes);
        }

        public void AddNode(string id, int index = -1)
        {
            // A negative index appends; the id is inserted as given, without the lookup
            // SetupNodeList performs.
            if (index < 0) index = nodes.Count;
            nodes.Insert(index, id);
        }

        public void RemoveNode(int index)
        {
            nodes.RemoveAt(index);
        }

        public void ClearTime()
        {
            this.stopTime = 0;
            this.elapsedTime = 0;
        }

        /// <summary>
        /// Resets timing so the path starts over, points the script at the named object and queues
        /// Setup for its next ExecuteScript.
        /// </summary>
        public void RestartRunScript(string objectId)
        {
            ClearTime();
            if (script != null)
            {
                script.targetObject = SingletonMonoBehaviour<dbObjMap>.instance.Get(objectId);
                script.Run();
            }
        }
    }
}
