using UnityEngine;
using System.Collections.Generic;

// Second copy of ROUTE_TYPE: the build uses the fuller copy in QuestSkillAndFlagEnums.cs (README, "Files left out").
#if EARTH_SECOND_COPY
public enum ROUTE_TYPE
{
	BLOWNIE,		//	路上で居眠り
	KOUBOU,			//	工房で作業
}
#endif

[System.Serializable]
public class BaseNpcBuilder : MonoBehaviour
{
	public bool PlayMove = true;
	public ROUTE_TYPE type = ROUTE_TYPE.BLOWNIE;
	public bool startSetup = true;				//	起動時にセットアップをするか？

	//-----------------------
	//	メンバ
	//-----------------------
	public NpcRoute npcRoute;						//	NPC移動情報
	public List<RouteNode> routeNode;				//	移動ノード情報（コード）
	public List<BaseNpcBuilder> checkTraffic;		//	交通整理をするノードのリスト
	public List<string> changeSpeedStateList;		//	アニメーションステートの変化のスピード変更をするノードのリスト
	public string InitAnimState;					//	初期のステート

	public Object usagi;							//	ヘッダ指定でうさぎを使用できるようにしておく
	public RuntimeAnimatorController charAnimationController;//  charのanimationcontoller格納用
	public bool moveLock;							//	移動・作業切り替えの固定

	//-----------------------
	//	クラス用
	//-----------------------
	List<string> routeChangeTemp;
	GameObject routeObject;							//	NPC移動用オブジェクト
	GameObject npcChar;								//	NPC表示オブジェクト
	GameObject npcCharShadow;						//	NPC影オブジェクト
	Animator routeAnimator;							//	NPC移動用アニメーター
	Animator charAnimator;							//	char用アニメーター
	Transform routeMovePoint;						//	NPC移動点情報
	Transform routeMovePointRot;					//	NPC移動点情報、向き
	AnimatorStateInfo stateInfo;					//	アニメーターステート
	Vector3 lastPos;								//	1フレーム前の位置（「移動フラグ」の管理に使用）
	bool isMove;									//	NPC移動フラグ
	float waitTime;									//	待機時間
	bool waitEnd;									//	トランジションチェック開始
	float transitWaitTime;							//	トランジション待ち
	bool init_change_speed_state;					//	アニメーションスピード初期化
	bool isBusy;
	float busyChangeTime;							//	チェック切替までの時間

	bool isSetup;
	bool isInitMoveSpeed;

	// 移動SE用ターゲット関係
	static Transform m_TargetMoveSe = null;					// 移動SE用ターゲットに設定しているモノ
	public static void ClearTargetMoveSe() { m_TargetMoveSe = null; }
	public static void SetSeMoveTarget(Transform trans) {
		if (m_TargetMoveSe == null) {
			m_TargetMoveSe = trans;
		}
	}
	public static void ResetSeMoveTarget(Transform trans) {
		if (m_TargetMoveSe == trans) {
			m_TargetMoveSe = null;
		}
	}
	public static bool IsSeMoveTarget(Transform trans) {
		return (m_TargetMoveSe == trans);
	}

	public int		workType;
	bool			dispAse;
	bool			dispYasai;
	bool			isResetEffect;
	Transform		effectOnpu;

	//***************************************************
	//	起動
	//***************************************************
	void Awake()
	{
		ClearTargetMoveSe();
		routeNode = new List<RouteNode>();
		routeChangeTemp = new List<string>();

		if( startSetup ){
			Setup();
		}
	}

	void Update()
	{
		// Awake runs Setup only when startSetup is already true, so setting the flag later defers
		// setup to the first Update.
		if( startSetup && !isSetup ){
			Setup();
		}
		if( isSetup ){
			if (PlayMove) {
				RouteChange();
			}
			MoveSpeed();
		}
	}

	/// <summary>
	/// Unity calls OnDestroy, not this spelling, so this cleanup runs only if another caller
	/// invokes it by name.
	/// </summary>
	void OnDestory()
	{
		if( npcRoute != null ){
			npcRoute.DestroyData();
			npcRoute = null;
		}

		if( routeNode != null ){	
			foreach( RouteNode node in routeNode ){
				node.DestroyData();
			}
			routeNode.Clear();
			routeNode = null;
		}

		if( checkTraffic != null ){
			checkTraffic.Clear();
			checkTraffic = null;
		}

		if( changeSpeedStateList != null ){
			changeSpeedStateList.Clear();
			changeSpeedStateList = null;
		}

		charAnimationController = null;
	}

	//***************************************************
	//	初期化
	//***************************************************
	void Setup()
	{
		isMove = false;
		lastPos = Vector3.zero;
		isInitMoveSpeed = false;
		Object prefabChar = null;
		int value = 0;

		if (usagi != null)
		{
			// A usagi object fills in the character prefab list only when the route supplies none
			// or an empty array.
			if (npcRoute.prefabChar == null || npcRoute.prefabChar != null && npcRoute.prefabChar.Length == 0)
			{
				npcRoute.prefabChar = new Object[1] { usagi };
			}
		}

		if (npcRoute.prefabChar != null && npcRoute.prefabChar.Length > 0)
		{
			if (npcRoute.prefabChar.Length > 1)
			{
				// Random.Range with ints excludes the upper bound, so every index from 0 to
				// Length-1 can be picked.
				value = UnityEngine.Random.Range(0, npcRoute.prefabChar.Length);
			}

			prefabChar = npcRoute.prefabChar[value];
		}

		//	NPC移動情報のセットアップ
		if( npcRoute.prefabRoute != null && npcRoute.animCtlrRoute != null ){

			routeObject = Instantiate( npcRoute.prefabRoute ) as GameObject;
			routeObject.transform.parent = this.transform;
			// The route prefab must have a child (the move point) that itself has a child (the
			// facing point), or GetChild throws.
			routeMovePoint    = routeObject.transform.GetChild(0);
			routeMovePointRot = routeMovePoint.transform.GetChild(0);
			InitGameObject(routeObject);

			routeObject.transform.localScale = new Vector3( npcRoute.scaleRoute, npcRoute.scaleRoute, npcRoute.scaleRoute );

			//	NPCビルボード設定
			BaseObjBillboard BillBoard = routeMovePoint.gameObject.AddComponent<BaseObjBillboard>();
			BillBoard.SetOffsetRotation(new Vector3(-90,0,0));

			//	NPCオブジェクト、影オブジェクト取得
			if( prefabChar != null){
				GameObject offSetChar = new GameObject("offset_char");
				offSetChar.transform.parent = routeMovePointRot;
				InitGameObject(offSetChar);
				offSetChar.transform.localEulerAngles = new Vector3(90,0,0);

				npcChar = Instantiate(prefabChar) as GameObject;
				npcChar.transform.parent = offSetChar.transform;
				InitGameObject(npcChar);

				float scale = npcRoute.scaleChar;
				if( scale > 0.0f ){
					Vector3 vScale = new Vector3(scale, scale, scale);
					npcChar.transform.localScale = vScale;
					// npcCharShadow is still unset during the first Setup, so the shadow scale set
					// below takes over from this one.
					if (npcCharShadow != null) {
						npcCharShadow.transform.localScale = vScale;
					}
				}
				npcChar.transform.localRotation = Quaternion.Euler(npcRoute.rotChar);

				if (charAnimationController != null)
				{
					Animator charAnimator2 = npcChar.GetComponent<Animator>();
					if (charAnimator2 != null)
					{
						charAnimator2.runtimeAnimatorController = charAnimationController;
					}
				}
			}

			//	NPC影オブジェクト取得
			if( npcRoute.prefabShadow != null ){
				npcCharShadow = Instantiate( npcRoute.prefabShadow ) as GameObject;
				npcCharShadow.transform.parent = routeMovePoint;
				InitGameObject(npcCharShadow);

				if( prefabChar != null){
					//	影	やや被っている状態が理想
					npcCharShadow.transform.localPosition = new Vector3(0, 0, -0.35f);
					npcCharShadow.transform.localScale = new Vector3(0.35f, 0.35f, 0.35f);
				}else{
					//	影	描画が被らないぎりぎりの位置
					npcCharShadow.transform.localPosition = new Vector3(0, -1.5f, -1.0f);
					npcCharShadow.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
				}
			}

			// The change-position object is reparented under the facing point, so a character
			// loaded into it later follows the route.
			if( npcRoute.ChangePosition != null ){
				//	ロード待ち対応のため、この位置に移動
				npcRoute.ChangePosition.transform.parent = routeMovePointRot;
				InitGameObject(npcRoute.ChangePosition.gameObject);
				npcRoute.ChangePosition.transform.localEulerAngles = npcRoute.offsetRotBillboard;
			}

			//	描画兄弟順制御(templeOrnamentの描画に重なるのを防ぐため1段手前に表示させる)
			BaseFbxBuilder.SetLayer(routeObject.transform, 31);

			//	描画順のZオフセットを書き換える
			GraphicsUtil.ReplaceShaders(gameObject, false, null, false, float.NegativeInfinity);

			routeAnimator = routeObject.GetComponent<Animator>();
			routeAnimator.runtimeAnimatorController = npcRoute.animCtlrRoute;

			// InitAnim needs routeAnimator to have its controller already, since it plays a state
			// on it.
			InitAnim();

			if( npcChar != null ){
				charAnimator = npcChar.GetComponent<Animator>();

				//	ランダム用コントローラを設定
				if (npcRoute.animCtlrChar != null) {
					charAnimator.runtimeAnimatorController = npcRoute.animCtlrChar;
				}

				//  キャラのZオフセットを設定
				SkinnedMeshRenderer skin = npcChar.GetComponentInChildren<SkinnedMeshRenderer>();
				if (skin != null)
				{
					skin.material.SetFloat("_ZOffset", 1.3f);
				}
			}

			// RouteNode arguments here are state name, work type, idle type, branch triggers, wait
			// time and z offset; nodes with branch lists are where a next trigger gets picked.
			switch( type ){
			case ROUTE_TYPE.BLOWNIE:	//	路上で居眠り
				routeNode.Add(new RouteNode("A", -1, -1, new List<string>(new string[5]{"AB", "AC", "AE", "AD", "AF"}), 0.0f, -1f));
				routeNode.Add(new RouteNode("B", -1, -1, new List<string>(new string[2]{"BA", "BC"}), 0.0f, -1f));
				routeNode.Add(new RouteNode("C", -1, -1, new List<string>(new string[2]{"CA", "CB"}), 0.0f, -1f));
				routeNode.Add(new RouteNode("D", -1, -1, new List<string>(new string[2]{"DA", "DE"}), 0.0f, -1f));
				routeNode.Add(new RouteNode("E", -1, -1, new List<string>(new string[2]{"EA", "ED"}), 0.0f, -1f));
				routeNode.Add(new RouteNode("F", -1, -1, new List<string>(new string[1]{"FA"}), 0.0f, -1f));
				break;

			case ROUTE_TYPE.KOUBOU:		//	工房で作業
				routeNode.Add(new RouteNode("A", -1, 1, new List<string>(new string[3] { "AB", "AG", "AD" }), 0.0f, 1.4f));
				routeNode.Add(new RouteNode("B", -1, 1, new List<string>(new string[4] { "BA", "BC", "BE", "BH" }), 0.0f, 1.4f));
				routeNode.Add(new RouteNode("C", -1, 1, new List<string>(new string[2] { "CB", "CF" }), 0.0f, 1.4f));
				routeNode.Add(new RouteNode("D", -1, -1, new List<string>(new string[1] { "DA" }), 6.0f, 1.3f));
				routeNode.Add(new RouteNode("E", -1, -1, new List<string>(new string[1] { "EB" }), 6.0f, 1.3f));
				routeNode.Add(new RouteNode("F", -1, -1, new List<string>(new string[1] { "FC" }), 6.0f, 1.3f));
				routeNode.Add(new RouteNode("G", -1, -1, new List<string>(new string[1] { "GA" }), 20.0f, 1.5f));
				routeNode.Add(new RouteNode("H", -1, -1, new List<string>(new string[1] { "HB" }), 20.0f, 1.5f));
				routeNode.Add(new RouteNode("I", -1, -1, new List<string>(new string[1] { "IC" }), 6.0f, 1.5f));

				routeNode.Add(new RouteNode("AD", 1, 0, null, 0.0f, 1.3f));
				routeNode.Add(new RouteNode("BE", 1, 0, null, 0.0f, 1.3f));
				routeNode.Add(new RouteNode("CF", 1, 0, null, 0.0f, 1.3f));
				routeNode.Add(new RouteNode("DA", 1, 1, null, 0.0f, 1.4f));
				routeNode.Add(new RouteNode("EB", 1, 1, null, 0.0f, 1.4f));
				// This entry is the return transition from F back to C.
				routeNode.Add(new RouteNode("FC", 1, 1, null, 0.0f, 1.4f));
				// These two transitions take the inspector workType, so the work animation on them
				// can be set per instance.
				routeNode.Add(new RouteNode("AG", workType, 2, null, 0.0f, 1.5f));
				routeNode.Add(new RouteNode("BH", workType, 2, null, 0.0f, 1.5f));
				routeNode.Add(new RouteNode("CI", 1, 2, null, 0.0f, 1.5f));
				routeNode.Add(new RouteNode("GA", 1, 1, null, 0.0f, 1.4f));
				routeNode.Add(new RouteNode("HB", 1, 1, null, 0.0f, 1.4f));
				routeNode.Add(new RouteNode("IC", 1, 1, null, 0.0f, 1.4f));

				routeObject.transform.localEulerAngles = new Vector3(-90, 0);
				routeObject.AddComponent<BaseMoveDir>();
				break;
			}
		}

		isSetup = true;
	}

	/// <summary>
	/// InitAnimState must hold at least two space-separated words; the second names the Base Layer
	/// state, and one word makes s[1] throw.
	/// </summary>
	public void InitAnim()
	{
		if (!string.IsNullOrEmpty(InitAnimState))
		{
			string[] s = InitAnimState.Split(' ');
			routeAnimator.Play(Animator.StringToHash("Base Layer." + s[1]));
		}

		busyChangeTime = GetBusyChangeTime(true);
	}

	/// <summary>
	/// Only work type 1 keeps the current busy timer; every other value resets to not busy and
	/// hides the sweat effect.
	/// </summary>
	public void SetWorkType(int work_type)
	{
		charAnimator.SetInteger("work_type", work_type);
		ResetWork(work_type);
	}

	void ResetWork(int work_type)
	{
		if( work_type != 1 ){
			isBusy = false;
			busyChangeTime = GetBusyChangeTime(isBusy);
			DispEffectAse(false);
		}
	}

	/// <summary>
	/// Idle time comes out as 1.5 or 2.0 seconds (Range(1,3) gives 1 or 2); busy time comes out as
	/// 2 or 3 seconds.
	/// </summary>
	float GetBusyChangeTime(bool busy)
	{
		float result;
		if (!busy)
		{
			result = (float)UnityEngine.Random.Range(1, 3) * 0.5f + 1f;
		}
		else
		{
			result = (float)UnityEngine.Random.Range(2, 4) * 1f;
		}
		return result;
	}

	
	//***************************************************
	//	経路変更
	//***************************************************
	void RouteChange()
	{
        //---NPC移動制御アニメーションが設定されていない場合は何もしない---
        if( routeAnimator == null ){
			return;
		}
		
		//	アニメーション遷移中はステート取得しない
		stateInfo = routeAnimator.GetCurrentAnimatorStateInfo(0);
		if( charAnimator == null ){
			return;
		}
		// State reads are skipped during transitions so the walker never branches or resets timers
		// from a blended state.
		if( !routeAnimator.IsInTransition(0) ){
			//	ノードデータからステートを判定
			foreach( RouteNode node in routeNode ){
				if( stateInfo.IsName(node.stateName) ){
					if( node.workType != -1 ){
						//	移動中はランダム作業切り替えしない
						if( !moveLock && charAnimator.GetInteger("work_type") != node.workType ){
							charAnimator.SetInteger("work_type", node.workType);
							ResetWork(node.workType);
						}
					}
					
					if( node.idleType != -1 ){
						if( charAnimator.GetInteger("idle_type") != node.idleType ){
							int idleType = node.idleType;
							if( idleType == 2 ){
								// Idle type 2 means a random pick of 1 or 2, and it is picked
								// again whenever the current value differs, so after a pick of 1
								// or 2 it keeps re-rolling on every frame spent in that state.
								idleType = Random.Range(1, 3);
							}
							charAnimator.SetInteger("idle_type", idleType);
						}
					}

					if( node.branchNameList != null && !moveLock ){
						if( waitEnd ){
							List<string> list = node.branchNameList;
							if( node.branchNameList != null ){
								// When CheckTraffic finds clear branches, only those are offered;
								// when every branch is blocked, the full list is used anyway so
								// the walker never stalls.
								if( CheckTraffic(node) ){
									list = routeChangeTemp;
								}else{
									list = node.branchNameList;
								}
								if( list.Count > 0 ){
									AnimatorStateInfo stateInfoChar = charAnimator.GetCurrentAnimatorStateInfo(0);
									SetActiveEffectAse(stateInfoChar, false, node.stateName);
									SetActiveEffectYasai(stateInfoChar, false, node.stateName);
									ResetEffect();

									// Branch names double as route animator trigger names, so each
									// must exist as a trigger in the route controller.
									string nextName = list[Random.Range(0, list.Count)];//	次ノードを選ぶ
									routeAnimator.SetTrigger( nextName );
								}
							}

							waitEnd = false;
							transitWaitTime = 0.0f;
							waitTime = 0.0f;
						}else{
							if(waitTime == 0.0f){
								// The wait is the node time plus a random -2.5 to +2.0 seconds in
								// 0.5 steps; for example 6.0 gives 3.5 to 8.0. At 0.0 the result
								// is negative and the wait ends on the next frame, but a result of
								// exactly 0 is rolled again every frame.
								waitTime = node.waitTime - 2.5f + 0.5f*Random.Range(0, 10);
								// Runs only on the frame the wait is chosen, while transitWaitTime
								// is still zero, which UpdateUsagiZOffset requires.
								UpdateUsagiZOffset(node.zOffset);
							}
							transitWaitTime += Time.deltaTime;
							if( transitWaitTime > waitTime ){
								transitWaitTime = 0.0f;
								waitTime = 0.0f;
								waitEnd = true;
							}
						}
					}else{
						waitEnd = false;
						transitWaitTime = 0.0f;
					}
				}
			}

			UpdateUsagiBusyAnim();
		}
	}

	//***************************************************
	//	移動速度調整
	//***************************************************
	void MoveSpeed()
	{
		if( npcChar == null ){
			//	無い場合は、もう一回探す
			if( npcRoute.ChangePosition != null ){
				if( npcRoute.ChangePosition.childCount > 0 ){
					npcChar = npcRoute.ChangePosition.GetChild(0).gameObject;
					charAnimator = npcChar.GetComponent<Animator>();
					charAnimator.SetInteger("work_type", workType);
				}
			}
		}

		if( routeMovePoint == null || npcChar == null ){
			return;
		}

		//	移動しているかどうか
		Vector3 delta;
		delta = routeMovePoint.localPosition - lastPos;
		float sqrLen = delta.sqrMagnitude;
		bool check = false;

		// 0.000001 is a squared distance, so any move above about 0.001 local units in one frame
		// counts as moving.
		if( sqrLen > 0.000001f ){
			//	移動している
			if( !isMove ){
				isMove = true;
				check = true;
				// Only the first walker that starts moving gets the shared move sound target; it
				// is freed again only when that same walker stops.
				SetSeMoveTarget(npcChar.transform);
			}
		}else{
			//	移動が止まった
			if( isMove ){
				isMove = false;
				check = true;
				ResetSeMoveTarget(npcChar.transform);
			}
		}

		//	移動状態変化した
		if( check && (type == ROUTE_TYPE.BLOWNIE) && npcChar != null ){
			float speed = isMove ? 1.0f : 0.0f;
			// Until the route leaves state AB, the Speed value is held at zero so the walker does
			// not start in a walking pose.
			if( !isInitMoveSpeed ){
				if( !stateInfo.IsName("Base Layer.AB") ){
					isInitMoveSpeed = true;
				}
				speed = 0.0f;
			}
			charAnimator.SetFloat("Speed", speed);

			if( isMove ){
				isBusy = false;
				DispEffectAse(false);
			}

			//	移動中はオンプくん
			SetActiveEffectOnpu( isMove );
		}

		lastPos = routeMovePoint.localPosition;
	}

	//***************************************************
	//	遷移チェック手前で離れたところの状態で待機処理に行かせないためのチェックメソッド
	//	移動ステートが次にはいるものを除外
	//***************************************************
	bool CheckTraffic( RouteNode node )
	{
		//	返り値	交通整理したかどうか
		bool result = false;
		bool check;
		string nowName = null;
		string nextName = null;

		routeChangeTemp.Clear();

		//	次に選択出来る全てのノードに対する処理
		foreach(string name in node.branchNameList){
			check = true;
			// The current node is the second letter of a two-letter transition name (for example
			// "AB" gives B); a one-letter name is used as it is.
			nowName = "Base Layer." + ((name.Length == 1)? name: name.Substring(1, 1));
			nextName = "Base Layer." + name;

			//	他のノードの状態判定
			foreach( BaseNpcBuilder builder in checkTraffic ){
				if( builder.gameObject.activeSelf ){
					//	Aから出るパターンに対応するため
					//	1度A or A→に行ってしまっていたらチェック除外
					if( builder.stateInfo.IsName(nowName) || builder.stateInfo.IsName(nextName) ){
						check = false;
					}
				}
			}

			if( check ){
				routeChangeTemp.Add(name);
				result = true;
				//	リストに入れる
			}
		}

		return result;
	}

	//***************************************************
	//	ステート スピード変更
	//***************************************************
	public void SetAnimStateSpeed(float speed){
		float attention_speed = 1.0f;

		// The "Base Layer." prefix is added to the inspector list only once, on the first call, so
		// later edits to the list stay without it.
		if (!init_change_speed_state)
		{
			init_change_speed_state = true;
			for (int i = 0; i < changeSpeedStateList.Count; i++)
			{
				changeSpeedStateList[i] = "Base Layer." + changeSpeedStateList[i];
			}
		}

		for (int i = 0; i < changeSpeedStateList.Count; i++)
		{
			if (stateInfo.nameHash == Animator.StringToHash(changeSpeedStateList[i]))
			{
				attention_speed = speed;
				break;
			}
		}

		// States not in the list always run at speed 1, so a speed change lasts only while the
		// route stays in a listed state.
		routeAnimator.speed = attention_speed;
	}

	public void UpdateUsagiBusyAnim(bool forced = false)
	{
		if (charAnimator == null)
		{
			return;
		}
		AnimatorStateInfo animatorStateInfo = charAnimator.GetCurrentAnimatorStateInfo(0);
		bool change = false;
		float nextTime = 0.0f;

		if (animatorStateInfo.IsName("Work.Action0") || 
			animatorStateInfo.IsName("Work.Action0Busy") || 
			animatorStateInfo.IsName("Work.Action2") || 
			animatorStateInfo.IsName("Work.Action2Busy"))
		{
			busyChangeTime -= Time.deltaTime;
			// forced triggers a toggle only while the character is in one of these work states;
			// anywhere else nothing happens.
			if (busyChangeTime <= 0.0f || forced)
			{
				change = true;
				nextTime = GetBusyChangeTime(isBusy);
			}
		}
		if (change)
		{
			int currentWorkType = charAnimator.GetInteger("work_type");
			if (currentWorkType == 2)
			{
				// Work type 2 replaces the alternating timer with a busy-length time plus 1.5
				// seconds, giving 3.5 or 4.5 seconds.
				nextTime = GetBusyChangeTime(true) + 1.5f;
			}
			else if (currentWorkType == 0)
			{
				DispEffectAse(!isBusy);
			}
			charAnimator.SetTrigger("busy");
			busyChangeTime = nextTime;
			// isBusy is flipped after nextTime is read, so the timer uses the state that is just
			// ending.
			isBusy = !isBusy;
		}
	}

	public bool IsResetEffect()
	{
		return isResetEffect;
	}

	public void ResetEffect()
	{
		isResetEffect = true;
	}

	public void ResetEffectEnd()
	{
		isResetEffect = false;
	}

	public void DispEffectYasai(bool disp)
	{
		if (charAnimator == null)
		{
			return;
		}

		if (disp != dispYasai)
		{
			AnimatorStateInfo stateInfoChar = charAnimator.GetCurrentAnimatorStateInfo(0);
			SetActiveEffectYasai(stateInfoChar, disp);
		}
	}

	public void DispEffectAse(bool disp)
	{
		if (charAnimator == null)
		{
			return;
		}

		if (disp != dispAse)
		{
			AnimatorStateInfo stateInfoChar = charAnimator.GetCurrentAnimatorStateInfo(0);
			SetActiveEffectAse(stateInfoChar, disp);
		}
	}

	void SetActiveEffectYasai(AnimatorStateInfo stateInfoChar, bool active, string stateName = null)
	{
		// Unlike the sweat effect, the vegetable effect is also frozen while a reset is pending,
		// until ResetEffectEnd is called.
		if( routeAnimator.IsInTransition(0) || IsResetEffect() ){
			return;
		}

		string eff_name = null;
		// When no state name is passed, the current route state decides which effect is meant; a
		// name passed by a caller uses the state being left.
		if (string.IsNullOrEmpty(stateName))
		{
			if (stateInfo.IsName("Base Layer.H"))
			{
				eff_name = "ef_offset03/ef_yasai01(Clone)";
			}
			else if (stateInfo.IsName("Base Layer.G"))
			{
				eff_name = "ef_offset04/ef_yasai02(Clone)";
			}
		}
		else
		{
			if (stateName.CompareTo("Base Layer.H") == 0)
			{
				eff_name = "ef_offset03/ef_yasai01(Clone)";
			}
			else if (stateName.CompareTo("Base Layer.G") == 0)
			{
				eff_name = "ef_offset04/ef_yasai02(Clone)";
			}
		}

		if (!string.IsNullOrEmpty(eff_name))
		{
			Transform eff;
			// Effects live under this object's parent, so the builder must never be a root object.
			eff = transform.parent.FindChild(eff_name);
			if (eff != null)
			{
				if (eff.gameObject.activeSelf != active)
				{
					eff.gameObject.SetActive(active);
				}
				dispYasai = active;
			}
		}
	}

	void SetActiveEffectAse(AnimatorStateInfo stateInfoChar, bool active, string stateName = null)
	{
		if( routeAnimator.IsInTransition(0) ){
			return;
		}

		string eff_name = null;
		if (string.IsNullOrEmpty(stateName))
		{
			if (stateInfo.IsName("Base Layer.H"))
			{
				eff_name = "ef_offset01/ef_ase01(Clone)";
			}
			else if (stateInfo.IsName("Base Layer.G"))
			{
				eff_name = "ef_offset02/ef_ase02(Clone)";
			}
		}
		else
		{
			if (stateName.CompareTo("Base Layer.H") == 0)
			{
				eff_name = "ef_offset01/ef_ase01(Clone)";
			}
			else if (stateName.CompareTo("Base Layer.G") == 0)
			{
				eff_name = "ef_offset02/ef_ase02(Clone)";
			}
		}

		if (!string.IsNullOrEmpty(eff_name))
		{
			Transform eff;
			eff = transform.parent.FindChild(eff_name);
			if (eff != null)
			{
				if (eff.gameObject.activeSelf != active)
				{
					eff.gameObject.SetActive(active);
				}
				dispAse = active;
			}
		}
	}

	public void StopEffectOnpu()
	{
		SetActiveEffectOnpu(false);
	}
	
	void SetActiveEffectOnpu( bool active )
	{
		if( effectOnpu == null && npcChar != null ){
			effectOnpu = npcChar.transform.FindChild("ef_onpu01(Clone)");
		}

		if( effectOnpu != null ){
			int rate = 50;		//	50＝50%で移動開始したとき表示
			// When moving starts, the note effect shows only about half the time (a roll of 0 to
			// 49 out of 0 to 99); hiding it is never skipped.
			if( active && Random.Range(0,100) >= rate ){
				return;
			}

			if( effectOnpu.gameObject.activeSelf != active ){
				effectOnpu.gameObject.SetActive( active );

				//	移動開始したら高さを少し戻す
				//	オンパの進行ステート予定がない為、動きがキャラから離れがちなのでかさ上げが必要
				Vector3 pos = effectOnpu.transform.localPosition;
				pos.y = 2.0f;
				effectOnpu.transform.localPosition = pos;
			}
		}
	}

	//***************************************************
	//	オブジェクト情報リセット
	//***************************************************
	void InitGameObject( GameObject obj )
	{
		obj.transform.localPosition = Vector3.zero;
		obj.transform.localScale = Vector3.one;
		obj.transform.localRotation = Quaternion.identity;
	}

	void UpdateUsagiZOffset(float z_offset)
	{
		// A z offset of zero or less leaves the current one unchanged.
		if (charAnimator != null
			&& z_offset > 0
			&& transitWaitTime == 0)
		{
			GraphicsUtil.SetZOffset(charAnimator.gameObject, z_offset);
		}
	}
}
