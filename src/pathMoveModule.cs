/*
 * Loads a route path's nodes and advances a moving point along them over time. Setting Path loads
 * the node list; Startup, and ForceUpdateTime through it, rewinds to the first node and
 * fast-forwards by a given time. Each Update runs FrameUpdateDelegate, NormalUpdate by default or
 * BattleUpdate, which feeds the frame time into Advance, then recomputes Position and turns
 * Rotation. Advance spends time edge by edge through StepNode, which applies the Roundtrip and
 * Loop rules at the path's ends. UpdateGoalTime sets the current edge's duration and Transport,
 * and it must run whenever nowIndex, direction or speed changes.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using nav;

/// <summary>
/// ルートパスに沿った移動計算
/// Moves a point along the nodes of one route path with time. Each edge takes its distance
/// divided by Speed seconds; the position is the N/W/H point between the two nodes at the share
/// of that time already spent.
/// </summary>
public class pathMoveModule {

	private string				path;
	private List<navNode>		nodes = new List<navNode>();
	/// <summary>
	/// Index into nodes of the node the point last passed.
	/// </summary>
	private int					nowIndex;
	/// <summary>進行方向（往復の復路で-1）</summary>
	private int					direction = 1;
	/// <summary>
	/// Total time fed into Advance since Startup; ForceUpdateTime replays it from the first node.
	/// </summary>
	private float				elapsedTime;
	/// <summary>現在エッジに入ってからの経過時間</summary>
	private float				execTime;
	/// <summary>現在エッジの所要時間</summary>
	private float				goalTime;
	/// <summary>
	/// A speed of zero or less makes every edge's duration 0.
	/// </summary>
	private float				speed = 1.0f;
	/// <summary>
	/// Set once an end is reached; Advance then ignores further time until Startup or the NowNode
	/// setter clears it.
	/// </summary>
	private bool				isGoal;
	private Vector3				position;
	private Vector3				rotation;
	private Func<navEdge, eTRANSPORT>	cbGetTransport;

	public eTRANSPORT	Transport			{ get; set; }
	public bool			Roundtrip			{ get; set; }
	public bool			Loop				{ get; set; }
	/// <summary>向きの追従速度（0以下なら即時）</summary>
	public float		RotationDegPerSec	{ get; set; }
	/// <summary>フレーム毎の時間更新</summary>
	public Action		FrameUpdateDelegate	{ get; set; }

	/// <summary>
	/// New modules walk and advance by frame time until told otherwise.
	/// </summary>
	public pathMoveModule() {
		this.Transport = eTRANSPORT.WALK;
		this.FrameUpdateDelegate = this.NormalUpdate;
	}

	/// <summary>
	/// 経路のID。設定するとノード列を読み直す
	/// </summary>
	public string Path {
		get { return this.path; }
		set {
			this.path = value;
			// Node ids missing from the node table are skipped, so the list can be shorter than
			// the path.
			this.nodes.Clear();
			navPath navpath = SingletonMonoBehaviour<navRouteMng>.instance.Path.Get(value);
			if(navpath != null) {
				foreach(string id in navpath.nodes) {
					navNode node = SingletonMonoBehaviour<navRouteMng>.instance.Node.Get(id);
					if(node != null) {
						this.nodes.Add(node);
					}
				}
			}
			// Only an index past the new list's end is reset; direction and execTime are kept.
			if(this.nowIndex >= this.nodes.Count) {
				this.nowIndex = 0;
			}
			this.UpdateGoalTime();
		}
	}

	public float Speed {
		get { return this.speed; }
		set {
			// 経過割合を保ったまま、所要時間を付け替える
			float rate = this.TimeRate;
			this.speed = value;
			this.UpdateGoalTime();
			this.execTime = this.goalTime * rate;
		}
	}

	public float ElapsedTime {
		get { return this.elapsedTime; }
		set { this.elapsedTime = value; }
	}

	public float ExecTime {
		get { return this.execTime; }
		set { this.execTime = value; }
	}

	public float GoalTime {
		get { return this.goalTime; }
		set { this.goalTime = value; }
	}

	public bool IsGoal { get { return this.isGoal; } }

	public Vector3 Position { get { return this.position; } }

	public Vector3 Rotation {
		get { return this.rotation; }
		set { this.rotation = value; }
	}

	public navNode NowNode {
		get { return (this.nowIndex >= 0 && this.nowIndex < this.nodes.Count) ? this.nodes[this.nowIndex] : null; }
		set {
			// The first occurrence is used; a node not in the list changes nothing, otherwise the
			// point restarts at the start of that node's edge.
			int index = this.nodes.IndexOf(value);
			if(index >= 0) {
				this.nowIndex = index;
				this.UpdateGoalTime();
				this.execTime = 0.0f;
				this.isGoal = false;
			}
		}
	}

	public navNode NextNode {
		get {
			// On the way back direction is -1, so the next node is the previous list entry.
			int next = this.nowIndex + this.direction;
			return (next >= 0 && next < this.nodes.Count) ? this.nodes[next] : null;
		}
	}

	/// <summary>
	/// 現在エッジの進み具合（0～1）
	/// </summary>
	public float TimeRate {
		get {
			// A zero-length or missing edge counts as not started, which avoids dividing by zero.
			if(this.goalTime <= 0.0f) {
				return 0.0f;
			}
			return Mathf.Clamp01(this.execTime / this.goalTime);
		}
	}

	public navEdge NowEdge {
		get {
			navNode now = this.NowNode;
			navNode next = this.NextNode;
			if(now == null || next == null) {
				return null;
			}
			return now.GetEdge(next);
		}
	}

	public int Material {
		get {
			navEdge edge = this.NowEdge;
			return edge != null ? edge.GetEntity().material : 0;
		}
	}

	public string ContinentId {
		get {
			navNode now = this.NowNode;
			return now != null ? now.GetEntity().continentid : null;
		}
	}

	public void RegistTransport(Func<navEdge, eTRANSPORT> cbGetTransport) {
		this.cbGetTransport = cbGetTransport;
	}

	public void Clear() {
		this.path = null;
		this.nodes.Clear();
		this.nowIndex = 0;
		this.direction = 1;
		this.elapsedTime = 0.0f;
		this.execTime = 0.0f;
		this.goalTime = 0.0f;
		this.isGoal = false;
		this.position = Vector3.zero;
		this.rotation = Vector3.zero;
	}

	/// <summary>
	/// パス先頭から指定秒数だけ進めた位置で開始する
	/// </summary>
	public void Startup(float time) {
		// Startup(12) with 5-second edges leaves nowIndex at 2 and execTime at 2; the heading is
		// set at once instead of being turned gradually.
		this.nowIndex = 0;
		this.direction = 1;
		this.elapsedTime = 0.0f;
		this.execTime = 0.0f;
		this.isGoal = false;
		this.UpdateGoalTime();
		this.Advance(time);
		this.UpdatePosition();
		this.rotation = this.GetNextRot();
	}

	/// <summary>
	/// 毎フレーム更新
	/// </summary>
	public void Update() {
		// With no nodes neither time nor position changes.
		if(this.nodes.Count == 0) {
			return;
		}
		if(this.FrameUpdateDelegate != null) {
			this.FrameUpdateDelegate();
		}
		this.UpdatePosition();
		this.UpdateRotation();
	}

	/// <summary>
	/// 通常の時間更新
	/// </summary>
	public void NormalUpdate() {
		this.Advance(Time.deltaTime);
	}

	/// <summary>
	/// 戦闘中は進めない時間更新
	/// </summary>
	public void BattleUpdate() {
		// While the sub-party is in battle neither execTime nor elapsedTime grows.
		if(SingletonMonoBehaviour<SubPartyMng>.instance.m_battleStatus == eBattleStatus.Battle) {
			return;
		}
		this.Advance(Time.deltaTime);
	}

	/// <summary>
	/// 経過時間を今のノードから付け直す（戦闘割り込みの直後用）
	/// </summary>
	public void ForceUpdateTime() {
		// Startup zeroes elapsedTime, so the saved value is replayed and added back by Advance.
		float time = this.elapsedTime;
		this.Startup(time);
	}

	/// <summary>
	/// 現在エッジ上の割合を指定して位置を決める
	/// </summary>
	public void UpdateFromTimerate(float rate) {
		// NaN and infinite rates become 0, and the rest are clamped to 0..1.
		if(float.IsNaN(rate) || float.IsInfinity(rate)) {
			rate = 0.0f;
		}
		this.execTime = this.goalTime * Mathf.Clamp01(rate);
		this.UpdatePosition();
	}

	/// <summary>
	/// 次ノードへの向き
	/// </summary>
	public Vector3 GetNextRot() {
		navNode now = this.NowNode;
		navNode next = this.NextNode;
		if(now == null || next == null) {
			// At the ends of the path the last heading is kept.
			return this.rotation;
		}
		return navUtil.Direction(now.pos, next.pos);
	}

	/// <summary>
	/// 時間を進め、ノードを越えたら次のエッジへ移る
	/// </summary>
	private void Advance(float deltaTime) {
		// A path needs two nodes to have an edge.
		if(this.isGoal || this.nodes.Count < 2 || deltaTime <= 0.0f) {
			return;
		}
		this.elapsedTime += deltaTime;
		this.execTime += deltaTime;
		int zeroSteps = 0;
		// One large step can cross several edges: with 3-second edges, execTime 7 becomes 4 and
		// then 1 over two steps.
		while(this.execTime >= this.goalTime) {
			// With positive speed, a zero-duration edge is still stepped past, but after more than
			// twice the node count of such steps, for example the ninth on four nodes, time stops.
			if(this.goalTime <= 0.0f && (this.speed <= 0.0f || ++zeroSteps > this.nodes.Count * 2)) {
				// 速度0、または長さ0のエッジだけを周回している間は進まない
				this.execTime = 0.0f;
				break;
			}
			this.execTime -= this.goalTime;
			// On reaching the end the leftover time is dropped so the point rests exactly on the
			// final node.
			if(!this.StepNode()) {
				this.execTime = 0.0f;
				this.isGoal = true;
				break;
			}
		}
	}

	/// <summary>
	/// 次ノードへ進める。終点で止まるときはfalse
	/// </summary>
	private bool StepNode() {
		// Already at an end, there is no node to step to.
		int next = this.nowIndex + this.direction;
		if(next < 0 || next >= this.nodes.Count) {
			return false;
		}
		this.nowIndex = next;
		int after = this.nowIndex + this.direction;
		// After arriving, the code checks whether one more step is possible; with three nodes and
		// Roundtrip, 0→1→2 turns back at 2, and the return leg ends at 0 unless Loop.
		if(after < 0 || after >= this.nodes.Count) {
			if(this.Roundtrip) {
				// 往復：折り返す（Loop無しなら出発点で止まる）
				if(this.direction < 0 && !this.Loop) {
					return false;
				}
				this.direction = -this.direction;
			} else if(this.Loop) {
				// 周回：先頭へ戻る
				this.nowIndex = 0;
				this.direction = 1;
			} else {
				return false;
			}
		}
		this.UpdateGoalTime();
		return true;
	}

	private void UpdateGoalTime() {
		navEdge edge = this.NowEdge;
		if(edge == null) {
			this.goalTime = 0.0f;
			return;
		}
		if(this.cbGetTransport != null) {
			// The transport is reassigned per edge from the registered callback.
			this.Transport = this.cbGetTransport(edge);
		}
		// A 10-long edge at speed 2 takes 5 seconds.
		this.goalTime = (this.speed > 0.0f) ? edge.distance / this.speed : 0.0f;
	}

	private void UpdatePosition() {
		navNode now = this.NowNode;
		if(now == null) {
			return;
		}
		navNode next = this.NextNode;
		// With no next node, or at the goal, the point sits on the current node.
		if(next == null || this.isGoal) {
			this.position = now.pos;
			return;
		}
		float rate = this.TimeRate;
		Vector3 a = now.pos;
		Vector3 b = next.pos;
		// 経度緯度は360°を跨いでも近い方へ補間する
		this.position = new Vector3(
			a.x + Mathf.DeltaAngle(a.x, b.x) * rate,
			a.y + Mathf.DeltaAngle(a.y, b.y) * rate,
			Mathf.Lerp(a.z, b.z, rate));
	}

	private void UpdateRotation() {
		Vector3 target = this.GetNextRot();
		if(this.RotationDegPerSec <= 0.0f) {
			this.rotation = target;
			return;
		}
		// At 90 degrees per second and a 0.02-second frame the heading turns at most 1.8 degrees,
		// along the shorter way, and only y changes.
		float maxDelta = this.RotationDegPerSec * Time.deltaTime;
		this.rotation = new Vector3(
			this.rotation.x,
			Mathf.MoveTowardsAngle(this.rotation.y, target.y, maxDelta),
			this.rotation.z);
	}
}
