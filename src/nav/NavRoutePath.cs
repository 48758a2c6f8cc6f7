/*
 * Finds route-graph nodes near a position and computes node chains over the graph held by the
 * navRouteMng singleton. SearchNearNode scans every node by straight-line distance. SearchFast
 * spreads costs outward from the goal, leaves each node's toGoal pointing one step nearer the
 * goal, then walks the toGoal links from the start and hands the chain to a callback.
 * CalcParamater takes such a start-to-goal list and rewrites cost and toTransport along it, so it
 * relies on the toGoal links a search left behind. Both searches write cost and toGoal on the
 * shared node objects, so one search overwrites the scratch state of another.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace nav
{
    public static class NavRoutePath
    {
        // 引数nwhの座標からもっとも近い座標をもつノードを取得
        public static navNode SearchNearNode(Vector3 nwh, Vector3? nwhTarget = null, navNode skipNode = null, navUtil.OperationType? searchOperation = null)
        {
            // nodeMin stays null when no node qualifies, which is what the caller gets for an
            // empty graph or when every node is skipped or filtered out.
            navNode nodeMin = null;
            float nodeMinNum = float.MaxValue;
            // Height is forced to 0 for both the query and each node, so nodes are compared as
            // points on the surface whatever their elevation.
            Vector3 nwhNumRoutePos = EarthUtil.NWH2XYZ(new Vector3(nwh.x, nwh.y, 0));
            Vector3 nwhNodePos = Vector3.zero;

            var nodes = SingletonMonoBehaviour<navRouteMng>.instance.Node.GetAllItems();
            foreach (var item in nodes)
            {
                // The skipped node is matched by id, not by reference.
                if (skipNode != null && skipNode.id == item.id)
                {
                    continue;
                }

                nwhNodePos = EarthUtil.NWH2XYZ(new Vector3(item.nwh.x, item.nwh.y, 0));

                switch (searchOperation)
                {
                    // WalkOnly keeps only nodes with at least one edge whose walking cost is
                    // positive, so a node with no edges is dropped; a null searchOperation matches
                    // no case and filters nothing.
                    case navUtil.OperationType.WalkOnly:
                        bool walkNode = false;
                        foreach (var edge in item.edges.Values)
                        {
                            if (edge.GetMoveCost(eTRANSPORT.WALK) > 0) { walkNode = true; break; }
                        }
                        if (walkNode == false) { continue; }
                        break;
                }

                // 自分までの距離と
                float distance = Vector3.Distance(nwhNodePos, nwhNumRoutePos);

                // With a target, a node counts only if it is nearer the query point than the
                // target is; with the target 5 away and nodes at 3 and 7, only the node at 3 can
                // win, and if every node is at least 5 away the result is null.
                if (nwhTarget != null)
                {
                    Vector3 nwhTarget2 = (Vector3)nwhTarget;
                    Vector3 nwhNumTargetPos = EarthUtil.NWH2XYZ(new Vector3(nwhTarget2.x, nwhTarget2.y, 0));
                    float distanceToTarget = Vector3.Distance(nwhNumTargetPos, nwhNumRoutePos);

                    // 対象までの距離を比較
                    if (distance < nodeMinNum && distance < distanceToTarget)
                    {
                        nodeMin = item;
                        nodeMinNum = distance;
                    }
                }
                else if (distance < nodeMinNum)
                {
                    nodeMin = item;
                    nodeMinNum = distance;
                }
            }

            return nodeMin;
        }

        /// <summary>
        /// Relaxes edges in waves from the goal: each pass expands every node improved in the
        /// previous pass, so a node is revisited whenever a cheaper way to it appears. Returns
        /// false without calling cbSearchEnd when start or goal is null, they share an id, the
        /// start is not connected to the goal, or the node or edge count changed during the search.
        /// </summary>
        public static bool SearchFast(int id, navNode start, navNode goal, Action<List<navNode>> cbSearchEnd)
        {
            if (start == null || goal == null) return false;
            if (start.id == goal.id) return false;

            List<navNode> result = new List<navNode>();
            List<navNode> OPEN = new List<navNode>();
            // Two frontier lists alternate: the current one is enumerated while improved nodes go
            // into the other, so no list is changed during its own foreach.
            List<navNode> OPENBUF = new List<navNode>();
            List<navNode> TMP = new List<navNode>();

            List<navNode> tmpNodes = OPEN;
            List<navNode> tmpNodeBuf = OPENBUF;

            int nodeCountBefore = SingletonMonoBehaviour<navRouteMng>.instance.Node.Count();
            int edgeCountBefore = SingletonMonoBehaviour<navRouteMng>.instance.Edge.Count();

            var nodes = SingletonMonoBehaviour<navRouteMng>.instance.Node.GetAllItems();
            foreach (var item in nodes)
            {
                // Every node starts at ResetCostNum (-1), meaning unreached, and loses its old
                // link so a chain left by an earlier search cannot be followed.
                item.cost = navNode.ResetCostNum;
                item.toGoal = null;
            }

            // ゴールは０コスト
            goal.cost = 0;
            tmpNodes.Add(goal);

            while (tmpNodes.Count > 0)
            {
                foreach (var moveNode in tmpNodes)
                {
                    foreach (var edge in moveNode.edges.Values)
                    {
                        navNode targetNode = edge.GetAnotherNode(moveNode);

                        //（継続中エッジ＋エッジ役線距離×エッジ移動コスト）＜　（次候補ノードに積まれた最小値）
                        //なら、候補ノードを新しくしてターゲットノードに最小値（コスト）と現在位置を登録し、計算候補の幅に加える。
                        eTRANSPORT transport = eTRANSPORT.WALK;
                        // Only walking cost is used, and GetMoveCost gives 100 for any transport:
                        // goal 0, an edge of length 2 gives the neighbour 200, and a further edge
                        // of 1.5 gives 350.
                        float moveCost = edge.GetMoveCost(transport);

                        float newCost = (moveNode.cost + (edge.distance * moveCost));
                        // GetAnotherNode returns null for an edge that does not touch moveNode,
                        // and such edges are skipped.
                        if (targetNode != null)
                        {
                            // 新規設定
                            if (targetNode.cost == navNode.ResetCostNum || newCost < targetNode.cost)
                            {
                                targetNode.cost = newCost;
                                targetNode.toGoal = moveNode;
                                targetNode.toTransport = transport;

                                // バッファーに追加
                                tmpNodeBuf.Add(targetNode);
                            }
                        }
                    }
                }

                // 入れ替えてバッファをフラッシュ
                TMP = tmpNodes;
                // After the swap the list just processed becomes the buffer and is emptied; the
                // loop ends once a pass improves no node.
                tmpNodes = tmpNodeBuf;
                tmpNodeBuf = TMP;

                tmpNodeBuf.Clear();
            }

            // スタートからゴールまでのノードリストを組み立て
            {
                // Following toGoal from the start yields each next node and ends at the goal,
                // whose toGoal is null; an unreached start yields just the start and isGoal stays
                // false.
                navNode check = start;
                bool isGoal = false;
                while (check != null)
                {
                    if (goal.id == check.id)
                    {
                        isGoal = true;
                    }

                    result.Add(check);
                    check = check.toGoal;
                }

                if (goal.cost == navNode.ResetCostNum) return false;
                if (isGoal == false) { return false; }

                // Compared against the counts taken before the search, so a result computed over a
                // graph that changed meanwhile is dropped.
                if (nodeCountBefore != SingletonMonoBehaviour<navRouteMng>.instance.Node.Count()) { return false; }
                if (edgeCountBefore != SingletonMonoBehaviour<navRouteMng>.instance.Edge.Count()) { return false; }

                // 最終ノードに移行ノードがあったら消す
                result[result.Count - 1].toGoal = null;

                cbSearchEnd(result);
                return true;
            }
        }

        /// <summary>
        /// Accumulates walking cost along a start-to-goal list in list order: each node adds its
        /// edge to toGoal to its own cost and copies the total to toGoal, which the next node in
        /// the list starts from. Sea edges switch to OUTSIDE_SHIP_MOVE and its cost. The first node
        /// starts at ResetCostNum, so a first edge of length 2 gives -1 + 200 = 199.
        /// </summary>
        public static void CalcParamater(List<navNode> nodes, bool enableFuelMove, bool enableHaveItem)
        {
            // 徒歩を優先した計算
            foreach (var node in nodes)
            {
                node.cost = navNode.ResetCostNum;
                node.toTransport = eTRANSPORT.WALK;
            }

            eTRANSPORT transport;
            float moveCost;
            foreach (var node in nodes)
            {
                // For the node whose toGoal is null, normally the goal, GetEdge finds no edge,
                // which ends the loop.
                navEdge edge = node.GetEdge(node.toGoal);
                if (edge == null) break;

                // コスト、トランスポート算出のベース
                transport = eTRANSPORT.WALK;
                moveCost = edge.GetMoveCost(transport);

                if (edge.groundType == navParam.GroundType.Sea && transport != eTRANSPORT.OUTSIDE_SHIP_MOVE)
                {
                    // 海は問答無用に船移動
                    transport = eTRANSPORT.OUTSIDE_SHIP_MOVE;

                    // コスト計算
                    moveCost = edge.GetMoveCost(eTRANSPORT.OUTSIDE_SHIP_MOVE);
                }

                node.toTransport = transport;
                node.cost += (edge.distance * moveCost);
                node.toGoal.cost = node.cost;
            }
        }
    }
}
