/*
 * Drives the field camera each LateUpdate. It picks a look point, places the camera behind a
 * followed map object using offsets from the current route nodes and vehicle, smooths position and
 * rotation toward those targets, adds a touch-driven tilt, and finally pulls the camera in front
 * of terrain. NodeCalculator holds the look-point state: it switches between route look nodes and
 * blends from the previous look point over each node's lookTime. CameraRotController turns drags
 * into a small Euler offset that is multiplied onto the smoothed rotation. Initialize must run
 * before the first LateUpdate, since it creates the touch controller and resolves both map
 * objects.
 */
using nav;
using System;
using System.Collections.Generic;
using UnityEngine;

public class LookupObj : MonoBehaviour
{
	public enum Mode
	{
		ZoomIn,
		LookObj,
		Follow,
		OP_Stop,
		OP_DistantView
	}

	/// <summary>
	/// Turns a drag that starts inside the touchable band into a tilt of at most ten degrees per
	/// axis. The target angle accumulates while a finger stays down, and euler eases toward it.
	/// </summary>
	private class CameraRotController
	{
		private const float X_MAX = 10f;

		private const float X_MIN = -10f;

		private const float Y_MAX = 10f;

		private const float Y_MIN = -10f;

		private const float SLIDE_AMOUNT_OF_MOVEMENT_MAX = 0.4f;

		private const float EULER_TO_TARGET_SPEED = 0.2f;

		private const float RETURN_TO_ORIGINAL_SPEED = 0.95f;

		public Vector3 euler;

		private Vector3 targetEuler;

		private PointingMng input;

		/// <summary>
		/// Set when Initialize adds the PointingMng itself, so Finalizee destroys only a component
		/// this controller created.
		/// </summary>
		private bool isPleaseDestroyInputMng;

		private Rect touchableRect;

		private bool touchEnable = true;

		public void SetTouchEnable(bool enable)
		{
			this.touchEnable = enable;
		}

		/// <summary>
		/// Adds a PointingMng to the given object. It limits touches to a rect spanning the full
		/// width and the y range from half the screen height to the full height. With a null object
		/// nothing is added.
		/// </summary>
		public void Initialize(GameObject parentObject)
		{
			this.touchableRect = new Rect(0f, uiUtil.screenHeight / 2f, uiUtil.screenWidth, uiUtil.screenHeight / 2f);
			if (parentObject != null)
			{
				this.input = null;
				if (this.input == null)
				{
					this.isPleaseDestroyInputMng = true;
					this.input = parentObject.AddComponent<PointingMng>();
				}
			}
		}

		public void Finalizee()
		{
			if (this.isPleaseDestroyInputMng && this.input != null)
			{
				UnityEngine.Object.Destroy(this.input);
			}
			this.input = null;
		}

		public void Update()
		{
			if (!this.touchEnable)
			{
				// While touch is off, the tilt shrinks by 5% a frame toward zero. targetEuler is
				// left unchanged, so the tilt moves back toward it once touch returns.
				this.euler *= 0.95f;
				return;
			}
			PointingMng.InputData inputData = this.input.Get();
			if (inputData != null && inputData.fingers.Length > 0)
			{
				PointingMng.InputFinger inputFinger = inputData.fingers[0];
				Vector2 downPos = inputFinger.downPos;
				if (this.touchableRect.Contains(downPos))
				{
					// The drag offset is added to the target on every frame the finger is held.
					// For example, a rightward drag of 0.2 screen widths gives ratio 0.2 and slide
					// 0.5, so yaw drops by 5 per frame until it is clamped at -10.
					Vector3 target = this.targetEuler;
					bool isRight = inputFinger.offsetPos.x >= 0f;
					float ratioX = Mathf.Abs(inputFinger.offsetPos.x) / uiUtil.screenWidth;
					float slideX = Mathf.Clamp01(ratioX / 0.4f);
					// Dragging right lowers the yaw target and dragging up raises the pitch
					// target.
					target.y = Mathf.Clamp(target.y + ((!isRight) ? 1 : -1) * (10f * slideX), -10f, 10f);
					bool isUp = inputFinger.offsetPos.y >= 0f;
					float ratioY = Mathf.Abs(inputFinger.offsetPos.y) / uiUtil.screenHeight;
					float slideY = Mathf.Clamp01(ratioY / 0.4f);
					target.x = Mathf.Clamp(target.x + ((!isUp) ? -1 : 1) * (10f * slideY), -10f, 10f);
					this.targetEuler = target;
				}
			}
			// Closes 20% of the remaining gap each frame; moving from 0 toward 10 reads 2, then
			// 3.6.
			this.euler += (this.targetEuler - this.euler) * 0.2f;
		}
	}

	/// <summary>
	/// Chooses the camera's look point from the route. A node whose lookNodeId names another node
	/// makes that node's position the look point. Each switch is blended from the previous look
	/// point over the new node's lookTime, shaped by missionCameraCurve.
	/// </summary>
	private class NodeCalculator
	{
		private bool isContinue;

		private navNode _lastParentLookNavNode;

		private Vector3 lastLookNavNodeXYZ;

		private navNode beforeParentLookNavNode;

		/// <summary>
		/// Stays -1 until a node sets it. While it is not positive, GetLookPos returns the
		/// unblended point.
		/// </summary>
		private float targetTime = -1f;

		private float elapsedTime;

		/// <summary>
		/// Infinity means not fixed; otherwise it is the real time at which the fixed state began.
		/// </summary>
		private float fixedCameraTime = float.PositiveInfinity;

		/// <summary>
		/// Only the first look node blends from the caller's look target, because no earlier
		/// look-node position exists yet.
		/// </summary>
		private bool first = true;

		public bool _IsFixedCameraPos;

		/// <summary>
		/// Start point of the current blend, captured when the look node changes.
		/// </summary>
		private Vector3 saveBeforeOutput;

		/// <summary>
		/// Each assignment shifts the old value into beforeParentLookNavNode, so that field holds
		/// the previous parent node.
		/// </summary>
		private navNode lastParentLookNavNode
		{
			get
			{
				return this._lastParentLookNavNode;
			}
			set
			{
				this.beforeParentLookNavNode = this._lastParentLookNavNode;
				this._lastParentLookNavNode = value;
			}
		}

		/// <summary>
		/// Resolves the look node named by the current parent through the navRouteMng node table;
		/// null when there is no parent.
		/// </summary>
		private navNode lastLookNavNode
		{
			get
			{
				if (this.lastParentLookNavNode == null)
				{
					return null;
				}
				return SingletonMonoBehaviour<navRouteMng>.instance.Node.Get(this.lastParentLookNavNode.lookNodeId);
			}
		}

		private navNode beforeLookNavNode
		{
			get
			{
				if (this.beforeParentLookNavNode == null)
				{
					return null;
				}
				return SingletonMonoBehaviour<navRouteMng>.instance.Node.Get(this.beforeParentLookNavNode.lookNodeId);
			}
		}

		/// <summary>
		/// Turning it on stamps the current real time; turning it off resets to infinity, so
		/// fixedCameraFactor returns to 1.
		/// </summary>
		public bool IsFixedCameraPos
		{
			get
			{
				return this._IsFixedCameraPos;
			}
			set
			{
				this._IsFixedCameraPos = value;
				if (this._IsFixedCameraPos)
				{
					this.fixedCameraTime = Time.realtimeSinceStartup;
				}
				else
				{
					this.fixedCameraTime = float.PositiveInfinity;
				}
			}
		}

		/// <summary>
		/// Falls linearly from 1 to 0 over one real second after the fixed state starts; for
		/// example, 0.25 s later it is 0.75. LookupObj scales its position smoothing by this
		/// factor, so the camera's movement fades out.
		/// </summary>
		public float fixedCameraFactor
		{
			get
			{
				if (float.IsPositiveInfinity(this.fixedCameraTime))
				{
					return 1f;
				}
				return 1f - Mathf.Clamp01((Time.realtimeSinceStartup - this.fixedCameraTime) / 1f);
			}
		}

		/// <summary>
		/// Restarts the blend clock, with the node's lookTime as the blend length; a null node is
		/// ignored.
		/// </summary>
		private void UpdateLastParentNavNode(navNode node)
		{
			if (node != null)
			{
				this.elapsedTime = 0f;
				this.targetTime = node.lookTime;
			}
		}

		private void UpdateLastNavNode(navNode node)
		{
			if (node != null)
			{
				this.lastLookNavNodeXYZ = node.xyz;
			}
		}

		public void SetContinue()
		{
			this.isContinue = true;
		}

		/// <summary>
		/// Advances the blend clock and finds the current route node: from the player's path
		/// module, or else the start or end route node of sub-party 1's dungeon. It passes that
		/// node to Update and, while targetTime is positive, blends from saveBeforeOutput to the
		/// new point. With lookTime 2 and 0.5 s elapsed, t is 0.25 before missionCameraCurve
		/// reshapes it.
		/// </summary>
		public Vector3 GetLookPos(LookupObjParam param, bool isStart, float deltaTime, Vector3 lookTargetGlobalPos, Vector3 followTargetGlobalPos)
		{
			this.elapsedTime += deltaTime;
			Vector3 result = lookTargetGlobalPos;
			pathMoveModule playerScriptModule = navUtil.GetPlayerScriptModule();
			navNode currentNode = null;
			if (playerScriptModule != null)
			{
				currentNode = playerScriptModule.NowNode;
				// On a continued session, the selected route's nodes before the current one are
				// replayed so the look state matches where the player already is. The loop stops
				// at the current node, which is handled below.
				if (this.isContinue)
				{
					int mapID = 1;
					navRouteSearchMap searchMap = SingletonMonoBehaviour<navMng>.instance.GetSearchMap(mapID);
					if (searchMap != null)
					{
						navRouteSearchResult selectRoute = searchMap.GetSelectRoute();
						if (selectRoute != null)
						{
							for (int i = 0; i < selectRoute.nodeList.Count; i++)
							{
								if (selectRoute.nodeList[i] == currentNode)
								{
									break;
								}
								this.Update(selectRoute.nodeList[i], lookTargetGlobalPos, followTargetGlobalPos);
							}
						}
					}
					// Counts any look node set during the replay as fully blended.
					this.elapsedTime = float.MaxValue;
					this.isContinue = false;
				}
			}
			else
			{
				int subPartyId = 1;
				SubParty subParty = SingletonMonoBehaviour<SubPartyMng>.instance.Get(subPartyId);
				if (subParty != null && subParty.dungeonInfo != null)
				{
					if (isStart)
					{
						currentNode = subParty.dungeonInfo.GetRouteNodeS();
					}
					else
					{
						currentNode = subParty.dungeonInfo.GetRouteNodeE();
					}
				}
			}
			result = this.Update(currentNode, lookTargetGlobalPos, followTargetGlobalPos);
			if (this.targetTime > 0f)
			{
				float t = Mathf.Clamp01(this.elapsedTime / this.targetTime);
				t = param.missionCameraCurve.Evaluate(t);
				result = Vector3.Lerp(this.saveBeforeOutput, result, t);
			}
			return result;
		}

		/// <summary>
		/// Classifies the node and returns the look point. A null node, the current parent or an
		/// ignore id keeps the last look-node position. A fixed-position id also keeps it and
		/// starts the fixed state. An invalid id drops the look node and returns
		/// lookTargetGlobalPos, blending from the old look point. Any other id becomes the new
		/// parent. When no parent is set, keeping the last look falls back to lookTargetGlobalPos.
		/// </summary>
		private Vector3 Update(navNode node, Vector3 lookTargetGlobalPos, Vector3 followTargetGlobalPos)
		{
			Vector3 result = lookTargetGlobalPos;
			bool useLastLook = false;
			if (node == null)
			{
				useLastLook = true;
			}
			else if (node == this.lastParentLookNavNode)
			{
				useLastLook = true;
			}
			else if (node.lookNodeId == navUtil.IgnoreLookNodeId)
			{
				useLastLook = true;
			}
			else if (node.lookNodeId == navUtil.InvalidLookNodeId)
			{
				// The timer restarts before the parent is cleared. Because lastLookNavNode then
				// reads null, the following UpdateLastNavNode leaves the cached position
				// unchanged.
				this.UpdateLastParentNavNode(node);
				this.lastParentLookNavNode = null;
				this.saveBeforeOutput = this.lastLookNavNodeXYZ;
				this.UpdateLastNavNode(this.lastLookNavNode);
				this.IsFixedCameraPos = false;
			}
			else if (node.lookNodeId == navUtil.FixedPosLookNodeId)
			{
				// Repeated fixed nodes keep the first timestamp; only an invalid-id node clears
				// the fixed state.
				if (!this.IsFixedCameraPos)
				{
					this.IsFixedCameraPos = true;
				}
				useLastLook = true;
			}
			else
			{
				if (this.first)
				{
					this.first = false;
					this.saveBeforeOutput = lookTargetGlobalPos;
				}
				else
				{
					// The blend starts from the previous look-node position, read before it is
					// overwritten below.
					this.saveBeforeOutput = this.lastLookNavNodeXYZ;
				}
				useLastLook = true;
				// The parent must be set before lastLookNavNode is read, because that getter
				// resolves through it.
				this.lastParentLookNavNode = node;
				this.UpdateLastParentNavNode(node);
				this.UpdateLastNavNode(this.lastLookNavNode);
			}
			if (useLastLook && this.lastParentLookNavNode != null)
			{
				result = this.lastLookNavNodeXYZ;
			}
			return result;
		}
	}

	/// <summary>
	/// When set, LateUpdate ends by pulling the camera in front of terrain.
	/// </summary>
	public bool isCameraCollision = true;

	private LookupObj.CameraRotController camCtrl;

	private nav.navRouteUser navUser;

	private LookupObj.NodeCalculator nodeCalc = new LookupObj.NodeCalculator();

	private LookupObj.Mode mode = LookupObj.Mode.Follow;

	private string lookTargetObjMapId;

	private string followTargetObjMapId;

	private objMap lookTargetObjMap;

	private objMap followTargetObjMap;

	public Vector3 offsetAdjustment;

	/// <summary>
	/// Rebuilt on every GetRouteCameraOffset call, starting from offsetAdjustment.
	/// </summary>
	public Vector3 FINAL_OFFSET;

	/// <summary>
	/// Look offset applied in the frame that faces from the follow target toward the look point.
	/// </summary>
	[SerializeField]
	private Vector3 targetLookOffset = new Vector3(0f, -2.3f, 0f);

	/// <summary>
	/// Camera placement relative to the follow target, in that same rotated frame. It is also the
	/// default follow offset when no vehicle offset applies.
	/// </summary>
	[SerializeField]
	private Vector3 targetPosFollowOffset = new Vector3(1f, 7f, -30f);

	private LookupObjParam param;

	private float elapsedTime;

	/// <summary>
	/// Touch tilt from CameraRotController, applied after the smoothed rotation.
	/// </summary>
	private Quaternion cameraRotationOffset = Quaternion.Euler(Vector3.zero);

	/// <summary>
	/// Smoothed rotation without the touch tilt. Each mode lerps this value and multiplies the tilt
	/// on afterwards, so the tilt never builds up inside the smoothing.
	/// </summary>
	private Quaternion latestCameraRotation;

	private static readonly float CAMERA_ROTATION_FACTOR = 0.2f;

	private static readonly float CAMERA_POSITION_FACTOR = 0.1f;

	/// <summary>
	/// True until a player path module exists. It selects the dungeon's start node rather than the
	/// end node, and the first edge rather than the last.
	/// </summary>
	private bool isStartNode = true;

	/// <summary>
	/// Length of the camera ray, measured from near the follow target, that CameraCollision does
	/// not test.
	/// </summary>
	public float maintenanceDistance = 20f;

	private Vector3 beforeStartVehicleOffset;

	/// <summary>
	/// Field mission route, searched once and reused afterwards.
	/// </summary>
	private navRouteSearchResult searchResult;

	/// <summary>
	/// Recomputed each LateUpdate from the route nodes' observeUser. At 0 the camera looks at the
	/// look point; at 1 it looks at the follow target.
	/// </summary>
	public float lerpWeight = 1f;

	/// <summary>
	/// Resets the elapsed time that LookObj mode measures its duration against.
	/// </summary>
	public void SetMode(LookupObj.Mode mode)
	{
		this.mode = mode;
		this.elapsedTime = 0f;
	}

	private void OnDestroy()
	{
		if (this.camCtrl != null)
		{
			this.camCtrl.Finalizee();
		}
	}

	/// <summary>
	/// Must run before LateUpdate, which uses camCtrl and both map objects. A continued session
	/// makes NodeCalculator replay the route on its next look-point query.
	/// </summary>
	public void Initialize(string lookTargetObjMapId, string followTargetObjMapId, navRouteUser navUser, bool isContinue)
	{
		if (isContinue)
		{
			this.nodeCalc.SetContinue();
		}
		this.lookTargetObjMapId = lookTargetObjMapId;
		this.followTargetObjMapId = followTargetObjMapId;
		this.navUser = navUser;
		// param stays null if the prefab or its component is missing; LookObj mode then falls back
		// to Follow.
		GameObject paramPrefab = (GameObject)Resources.Load("prefab/LookupObjParam_FieldMission");
		if (paramPrefab != null)
		{
			this.param = paramPrefab.GetComponent<LookupObjParam>();
		}
		this.lookTargetObjMap = SingletonMonoBehaviour<dbObjMap>.instance.Get(this.lookTargetObjMapId);
		this.followTargetObjMap = SingletonMonoBehaviour<dbObjMap>.instance.Get(this.followTargetObjMapId);
		this.camCtrl = new LookupObj.CameraRotController();
		this.camCtrl.Initialize(base.gameObject);
	}

	/// <summary>
	/// Factors of 1 make both lerps land on their targets, snapping the camera in one step. The
	/// resulting rotation, touch tilt included, becomes the new smoothing base.
	/// </summary>
	public void Warp()
	{
		this.UpdateMode_Follow(1f, 1f, false);
		this.latestCameraRotation = base.transform.rotation;
	}

	/// <summary>
	/// Converts a map object's NWH position to global XYZ through EarthUtil.
	/// </summary>
	private static Vector3 GetGlobalPos(objMap map)
	{
		return EarthUtil.NWH2XYZ(map.pos);
	}

	private static Vector3 GetGlobalPos(Vector3 nwhPos)
	{
		return EarthUtil.NWH2XYZ(nwhPos);
	}

	public bool IsPlayingFieldMissionProduction()
	{
		return this.mode != LookupObj.Mode.Follow;
	}

	/// <summary>
	/// Each node's offset has its camDistance added to z, and the now and next values are lerped by
	/// TimeRate. For example, a z of 10 on the current node and 20 on the next, at rate 0.5, adds
	/// 15.
	/// </summary>
	public Vector3 GetRouteCameraOffset()
	{
		this.FINAL_OFFSET = this.offsetAdjustment;
		pathMoveModule playerScriptModule = navUtil.GetPlayerScriptModule();
		if (playerScriptModule != null)
		{
			navNode nowNode = playerScriptModule.NowNode;
			navNode nextNode = playerScriptModule.NextNode;
			Vector3 nowOffset = (nowNode != null) ? nowNode.offset : Vector3.zero;
			nowOffset.z += ((nowNode != null) ? nowNode.camDistance : 0f);
			Vector3 nextOffset = (nextNode != null) ? nextNode.offset : Vector3.zero;
			nextOffset.z += ((nextNode != null) ? nextNode.camDistance : 0f);
			// A missing node borrows the other's offset; with both missing, both are zero.
			if (nowNode == null)
			{
				nowOffset = nextOffset;
			}
			if (nextNode == null)
			{
				nextOffset = nowOffset;
			}
			float rate = playerScriptModule.TimeRate;
			this.FINAL_OFFSET += Vector3.Lerp(nowOffset, nextOffset, rate);
		}
		else
		{
			// Without a path module, the start or end node's offset replaces offsetAdjustment
			// instead of adding to it. Without a sub-party or dungeon, the result is
			// offsetAdjustment alone.
			int subPartyId = 1;
			SubParty subParty = SingletonMonoBehaviour<SubPartyMng>.instance.Get(subPartyId);
			if (subParty != null && subParty.dungeonInfo != null)
			{
				navNode routeNode;
				if (this.isStartNode)
				{
					routeNode = subParty.dungeonInfo.GetRouteNodeS();
				}
				else
				{
					routeNode = subParty.dungeonInfo.GetRouteNodeE();
				}
				Vector3 routeOffset = (routeNode != null) ? routeNode.offset : Vector3.zero;
				routeOffset.z += ((routeNode != null) ? routeNode.camDistance : 0f);
				this.FINAL_OFFSET = routeOffset;
			}
		}
		return this.FINAL_OFFSET;
	}

	/// <summary>
	/// Blends the two nodes' observeUser values by TimeRate, or uses whichever node exists, and
	/// returns 0 when there is none. For example, 0.2 and 0.6 at rate 0.25 give 0.3.
	/// </summary>
	public float GetRouteLookTargetWeight()
	{
		pathMoveModule playerScriptModule = navUtil.GetPlayerScriptModule();
		float result = 0f;
		if (playerScriptModule != null)
		{
			navNode nowNode = playerScriptModule.NowNode;
			navNode nextNode = playerScriptModule.NextNode;
			if (nowNode != null && nextNode != null)
			{
				result = Mathf.Lerp(nowNode.observeUser, nextNode.observeUser, playerScriptModule.TimeRate);
			}
			else if (nowNode != null)
			{
				result = nowNode.observeUser;
			}
			else if (nextNode != null)
			{
				result = nextNode.observeUser;
			}
			// Once the player's path module appears, all later lookups use the dungeon's end node
			// and last edge.
			this.isStartNode = false;
		}
		else
		{
			int subPartyId = 1;
			SubParty subParty = SingletonMonoBehaviour<SubPartyMng>.instance.Get(subPartyId);
			if (subParty != null && subParty.dungeonInfo != null)
			{
				navNode routeNode;
				if (this.isStartNode)
				{
					routeNode = subParty.dungeonInfo.GetRouteNodeS();
				}
				else
				{
					routeNode = subParty.dungeonInfo.GetRouteNodeE();
				}
				if (routeNode != null)
				{
					result = routeNode.observeUser;
				}
			}
		}
		return result;
	}

	/// <summary>
	/// Chooses the base follow offset from the dungeon vehicle, the nav user's vehicle or
	/// targetPosFollowOffset, then adds the route offset.
	/// </summary>
	private Vector3 GetFollowOffset()
	{
		int subPartyId = 1;
		pathMoveModule playerScriptModule = navUtil.GetPlayerScriptModule();
		Vector3 offset = this.targetPosFollowOffset;
		if (playerScriptModule == null)
		{
			entityDungeon dungeonInfo = SingletonMonoBehaviour<SubPartyMng>.instance.Get(subPartyId).dungeonInfo;
			if (this.searchResult == null)
			{
				this.searchResult = SingletonMonoBehaviour<navMng>.instance.SearchFieldMission(dungeonInfo);
			}
			if (this.searchResult != null)
			{
				navEdge edge;
				if (this.isStartNode)
				{
					edge = this.searchResult.GetFirstEdge();
				}
				else
				{
					edge = this.searchResult.GetLastEdge();
				}
				// The vehicle offset is used only when that edge's material matches the dungeon
				// vehicle's material.
				if (edge != null && (int)edge.GetMaterial() == dungeonInfo.vehicleMaterial)
				{
					entityVehicle dungeonVehicle = dungeonInfo.GetEntityVehicle();
					if (dungeonVehicle != null)
					{
						offset = dungeonVehicle.cameraOffset;
					}
				}
			}
		}
		else if (this.navUser != null)
		{
			entityVehicle vehicle = this.navUser.GetVehicle();
			if (vehicle != null)
			{
				offset = vehicle.cameraOffset;
			}
		}
		return offset + this.GetRouteCameraOffset();
	}

	private Vector3 GetLookPos()
	{
		Vector3 lookPos = Vector3.zero;
		Vector3 followPos = Vector3.zero;
		if (this.lookTargetObjMap != null)
		{
			lookPos = LookupObj.GetGlobalPos(this.lookTargetObjMap);
		}
		if (this.followTargetObjMap != null)
		{
			followPos = LookupObj.GetGlobalPos(this.followTargetObjMap);
		}
		// A missing map object contributes a zero position. The blend clock steps by the system's
		// dtBattle, not Time.deltaTime.
		return this.nodeCalc.GetLookPos(this.param, this.isStartNode, SingletonMonoBehaviour<system>.instance.dtBattle, lookPos, followPos);
	}

	private void LateUpdate()
	{
		// No camera work happens in battle or outside the field camera mode.
		if (SingletonMonoBehaviour<SubPartyMng>.instance.isBattle || SingletonMonoBehaviour<earthUI>.instance.cameraMode != earthUI.CameraMode.FIELD)
		{
			return;
		}
		float deltaTime = Time.deltaTime;
		this.elapsedTime += deltaTime;
		// Refreshed first, so the mode update below uses this frame's weight and isStartNode.
		this.lerpWeight = this.GetRouteLookTargetWeight();
		this.camCtrl.Update();
		this.cameraRotationOffset = Quaternion.Euler(this.camCtrl.euler);
		// Position and rotation are captured before the call and written back after it, so any
		// change it makes to this transform's position or rotation is undone.
		Vector3 position = base.transform.position;
		Quaternion rotation = base.transform.rotation;
		SingletonMonoBehaviour<earthUI>.instance.ForceUpdateJointAngle(position);
		base.transform.position = position;
		base.transform.rotation = rotation;
		// ZoomIn has no case here, so in that mode only the collision step can move the camera.
		switch (this.mode)
		{
		case LookupObj.Mode.LookObj:
			this.UpdateMode_LookObj();
			break;
		case LookupObj.Mode.Follow:
			// Position smoothing is scaled by fixedCameraFactor, so after a fixed-position node it
			// fades to zero within one second.
			this.UpdateMode_Follow(LookupObj.CAMERA_POSITION_FACTOR * this.nodeCalc.fixedCameraFactor, LookupObj.CAMERA_ROTATION_FACTOR, false);
			break;
		case LookupObj.Mode.OP_Stop:
			// A position factor of 0 keeps the camera in place while it turns toward the follow
			// target.
			this.UpdateMode_Follow(0f, LookupObj.CAMERA_ROTATION_FACTOR, true);
			break;
		case LookupObj.Mode.OP_DistantView:
			this.UpdateMode_Follow(0.1f, LookupObj.CAMERA_ROTATION_FACTOR, false);
			break;
		}
		if (base.transform.parent != null)
		{
			SingletonMonoBehaviour<earthUI>.instance.ForceUpdateAngleElevation(SingletonMonoBehaviour<earthUI>.instance.CAM_ELEVATION_MAX);
		}
		// Runs last so it corrects the position the mode step just set.
		if (this.isCameraCollision)
		{
			this.CameraCollision();
		}
	}

	/// <summary>
	/// Casts from the follow target toward the camera and, on a terrain hit, moves the camera just
	/// before the hit. For example, with the camera 50 units from the ray origin and
	/// maintenanceDistance 20, the ray starts 20 units out and tests 30.
	/// </summary>
	private void CameraCollision()
	{
		Vector3 followPos = LookupObj.GetGlobalPos(this.followTargetObjMap);
		Transform cameraTrans = base.transform;
		if (cameraTrans == null)
		{
			return;
		}
		// Starts 3 units out from the follow target, along its direction from the global origin.
		Vector3 rayOrigin = followPos + followPos.normalized * 3f;
		Vector3 direction = cameraTrans.position - rayOrigin;
		float distance = direction.magnitude;
		direction.Normalize();
		// A camera closer than maintenanceDistance leaves a ray length of zero.
		float keepDistance = Mathf.Min(distance, this.maintenanceDistance);
		distance -= keepDistance;
		rayOrigin += direction * keepDistance;
		Ray ray = new Ray(rayOrigin, direction);
		List<TerrainRootNode> raycastInsideNode = SingletonMonoBehaviour<TerrainUpdater>.instance.GetRaycastInsideNode(ray, distance);
		if (raycastInsideNode == null)
		{
			return;
		}
		int i = 0;
		int count = raycastInsideNode.Count;
		while (i < count)
		{
			TerrainRootNode terrainRootNode = raycastInsideNode[i];
			NRaycastHit hit;
			if (terrainRootNode.RaycastFast(ray, out hit, distance))
			{
				// The first listed node that reports a hit wins; the camera is placed 0.05 units
				// before the hit point.
				cameraTrans.position = hit.point - direction * 0.05f;
				return;
			}
			i++;
		}
	}

	/// <summary>
	/// Frames the look target from the follow target with fixed smoothing of 0.1 for position and
	/// CAMERA_ROTATION_FACTOR for rotation, then returns to Follow once lookObjTime has passed.
	/// </summary>
	private void UpdateMode_LookObj()
	{
		Vector3 lookPos = LookupObj.GetGlobalPos(this.lookTargetObjMap);
		Vector3 followPos = LookupObj.GetGlobalPos(this.followTargetObjMap);
		if (this.param == null)
		{
			this.mode = LookupObj.Mode.Follow;
			return;
		}
		float lookObjTime = this.param.lookObjTime;
		Vector3 up = Vector3.up;
		up = MathUtil.UpVector(followPos, lookPos);
		float posFactor = 0.1f;
		Vector3 followOffset = this.GetFollowOffset();
		followOffset = Quaternion.LookRotation(lookPos - followPos, up) * followOffset;
		base.transform.position = Vector3.Lerp(base.transform.position, followPos + followOffset, posFactor);
		float rotFactor = LookupObj.CAMERA_ROTATION_FACTOR;
		Vector3 lookOffset = this.targetLookOffset;
		lookOffset = Quaternion.LookRotation(lookPos - followPos, up) * lookOffset;
		this.latestCameraRotation = Quaternion.Lerp(this.latestCameraRotation, Quaternion.LookRotation(lookPos + lookOffset - base.transform.position, up), rotFactor);
		base.transform.rotation = this.latestCameraRotation * this.cameraRotationOffset;
		// elapsedTime is reset by SetMode, so the duration counts from the mode switch.
		if (this.elapsedTime >= lookObjTime)
		{
			this.mode = LookupObj.Mode.Follow;
			this.elapsedTime = 0f;
		}
	}

	/// <summary>
	/// Builds a target camera position behind the follow target, oriented toward the look point,
	/// and lerps toward it by posFactor. The rotation is lerped by lookFactor toward a point chosen
	/// between the look point and the follow target according to lerpWeight.
	/// </summary>
	private void UpdateMode_Follow(float posFactor = 0.1f, float lookFactor = 0.1f, bool isLookPosGlobal = false)
	{
		Vector3 lookPos;
		if (isLookPosGlobal)
		{
			lookPos = LookupObj.GetGlobalPos(this.followTargetObjMap);
			// Called only for its side effect: the look-point state and its blend clock keep
			// advancing while the camera looks at the follow target.
			this.GetLookPos();
		}
		else
		{
			lookPos = this.GetLookPos();
		}
		Vector3 followPos = LookupObj.GetGlobalPos(this.followTargetObjMap);
		Vector3 up = Vector3.up;
		up = MathUtil.UpVector(followPos, lookPos);
		Vector3 followBasePos = followPos;
		// LookRotation needs a nonzero direction, so a look point that sits on the follow target
		// gets the unrotated offset.
		if (lookPos - followPos == Vector3.zero)
		{
			lookPos += Quaternion.identity * this.targetLookOffset;
		}
		else
		{
			lookPos += Quaternion.LookRotation(lookPos - followPos, up) * this.targetLookOffset;
		}
		followPos += Quaternion.LookRotation(lookPos - followPos, up) * this.targetPosFollowOffset;
		up = MathUtil.UpVector(followPos, lookPos);
		Vector3 cameraPos = Vector3.zero;
		Quaternion cameraRotation = Quaternion.identity;
		float positionT = posFactor;
		Vector3 followOffset = this.GetFollowOffset();
		followOffset = Quaternion.LookRotation(lookPos - followPos, up) * followOffset;
		cameraPos = Vector3.Lerp(base.transform.position, followPos + followOffset, positionT);
		up = MathUtil.UpVector(cameraPos, lookPos);
		float rotationT = lookFactor;
		Vector3 lookOffset = Vector3.zero;
		Vector3 lookAt = Vector3.zero;
		Vector3 eye = cameraPos;
		Vector3 targetOffset = this.targetLookOffset;
		Vector3 targetLookAt = lookPos;
		Vector3 targetEye = cameraPos;
		Vector3 userOffset = Vector3.zero;
		// followBasePos is the follow target's position before the offset above moved followPos.
		Vector3 userLookAt = followBasePos;
		Vector3 userEye = cameraPos;
		// At weight 0.5, the camera aims midway between the look point and the follow target, with
		// half of targetLookOffset.
		lookOffset = Vector3.Lerp(targetOffset, userOffset, this.lerpWeight);
		lookAt = Vector3.Lerp(targetLookAt, userLookAt, this.lerpWeight);
		eye = Vector3.Lerp(targetEye, userEye, this.lerpWeight);
		lookOffset = Quaternion.LookRotation(lookAt - eye, up) * lookOffset;
		this.latestCameraRotation = Quaternion.Lerp(this.latestCameraRotation, Quaternion.LookRotation(lookAt + lookOffset - eye, up), rotationT);
		cameraRotation = this.latestCameraRotation * this.cameraRotationOffset;
		base.transform.position = cameraPos;
		base.transform.rotation = cameraRotation;
	}

	public void TouchEnable(bool enable)
	{
		this.camCtrl.SetTouchEnable(enable);
	}

	/// <summary>
	/// Reaches the LookupObj on the main camera held by StaticComponentMng, and does nothing if
	/// that camera has none.
	/// </summary>
	public static void SetTouchEnable(bool enable)
	{
		LookupObj lookupObj = SingletonMonoBehaviour<StaticComponentMng>.instance.mainCamera.GetComponent<LookupObj>();
		if (lookupObj != null)
		{
			lookupObj.TouchEnable(enable);
		}
	}
}
