/*
 * Singleton that owns the scenario definitions built by ScenarioBuilder and starts them as
 * coroutines. Awake enables the manager, unlocks every feature slot and builds the list, but the
 * public entry points return null until Start has waited for dbUser to become valid and cached the
 * user. CallTrigger forwards the event to running scenes and starts the first definition whose
 * Check passes. ExecCmd starts a definition by id, and ExecScenario starts one by progress number.
 * runningList holds each SceneCmd from the moment it starts until its Run coroutine ends.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;
using Scenario;

public class ScenarioMng : SingletonMonoBehaviour<ScenarioMng> 
{
	/// <summary>
	/// Inspector values used only by the ContextMenu debug entries below.
	/// </summary>
	public Scenario.TRIGGER_TYPE debugTriggerType = Scenario.TRIGGER_TYPE.OBJECT_TOUCH;
	public string debugTriggerValue = "QST051400000";
	public int debugScenarioNum     = 1000;

	// Scenarioを進めるかどうか
	public bool enable = false;

	// チュートリアル実施状況
	int execTutorialCountUp = 0;

	bool initialized = false;
	entityUser cacheUser = null;

	public bool running{get;private set;}
	/// <summary>
	/// PushTutorial and PopTutorial form a nesting counter, so the calls must be paired for
	/// isTutorial to read correctly.
	/// </summary>
	public bool isTutorial{ get{ return execTutorialCountUp > 0; } } 
	/// <summary>
	/// cacheUser is null until Start finishes, so reading this earlier throws
	/// NullReferenceException.
	/// </summary>
	public int scenarioProgress{ get{ return cacheUser.scenarioProgress; } }

	// 機能解放用
	int[] unlockArr = new int[5];
	public void SetUnlock(eUnlock unlock, bool enable)
	{
		// Slots outside 0 to 4 are ignored; the array stores 1 for unlocked and 0 for locked.
		if((int)unlock >= 5) return;
		if((int)unlock < 0) return;

		unlockArr[(int)unlock] = (enable)? 1 : 0;
	}

	public bool IsUnlock(eUnlock unlock) 
	{ 
		if((int)unlock >= 5) return false;
		if((int)unlock < 0) return false;
		
		return !(unlockArr[(int)unlock]==0); 
	}

	private void InitializeUnlockState()
	{
		for(eUnlock unlock = eUnlock.MonsterGenerator;(int)unlock < 5;unlock++)
		{
			SetUnlock(unlock, true);
		}
	}

	public void SetScenarioNum(int num)
	{
		// シナリオ進行を手動で変更したら、変更に関わるデータも初期化しておく
		
		// シナリオ進行状況 変更
		cacheUser.scenarioProgress = num;
		
		// 進行状況に関わるデータを初期化する トリガー呼び出し
		CallTrigger(TRIGGER_TYPE.UPDATE_SCENARIO, null);
	}

	public void PushTutorial()
	{
		execTutorialCountUp++;
	}

	public void PopTutorial()
	{
		execTutorialCountUp--;
	}

	[ContextMenu("Call Trigger")]
	void DebugCallTrigger()
	{
		CallTrigger(debugTriggerType, debugTriggerValue);
	}

	[ContextMenu("Call ExecCmd")]
	void DebugExecCmd()
	{
		ExecCmd(debugTriggerValue, null);
	}

	[ContextMenu("Call ScenarioNum")]
	void DebugExecScenario()
	{
		ExecScenario(debugScenarioNum, null);
	}

	[ContextMenu("Call ScenarioInit")]
	void DebugExecScenarioInit()
	{
		ExecScenarioInit(debugScenarioNum, null);
	}

	[ContextMenu("Call CurrentScenario")]
	void DebugExecCurrentScenario()
	{
		ExecCurrentScenario(null);
	}

	[ContextMenu("Clear UserData")]
	void DebugClearUserData()
	{
		cacheUser.items.Clear();
	}

	List<SceneCmdInfo> listScene = new List<SceneCmdInfo>();
	List<SceneCmdInfo> listAlreadyExecuted = new List<SceneCmdInfo>();

	protected override void Awake()
	{
		base.Awake();

		enable = true;

		// とりあえず解放状況を初期化
		InitializeUnlockState();
		ResetScenario();
	}

	IEnumerator Start()
	{
		while(SingletonMonoBehaviour<dbUser>.instance.IsValid() == false)
		{
			yield return null;
		}

		cacheUser = SingletonMonoBehaviour<dbUser>.instance.GetUser();
		initialized = true;
	}

	[ContextMenu("Reset Scenario")]
	void ResetScenario()
	{
		listScene.Clear();
		listAlreadyExecuted.Clear();
		ScenarioBuilder builder = new ScenarioBuilder();
		builder.Build();
		listScene = builder.Get();
		// Reversed so the backward scans below visit entries in builder order, and the earliest
		// matching definition wins.
		listScene.Reverse();
	}

	List<SceneCmd> runningList = new List<SceneCmd>();

	Coroutine RunSceneCmd(SceneCmdInfo info, ScenarioArgs args)
	{
		SceneCmd scene = info.Get();

		// Without args there is no finish callback, and the delegates still receive a non-null,
		// empty ScenarioArgs.
		if(args != null)
		{
			scene.Set(args.finishCallback);
		}
		else
		{
			args = new ScenarioArgs();
		}

		// Added before the coroutine starts so ExecCmd sees the id as running at once;
		// Cor_RunScene removes it after Run completes.
		runningList.Add(scene);
		return StartCoroutine(Cor_RunScene(scene, args));
	}

	Coroutine RunScenarioInit(int scenarioProg, ScenarioArgs args)
	{
		return StartCoroutine(Cor_RunScene(null, args));
	}

	IEnumerator Cor_RunScene(SceneCmd scene, ScenarioArgs args)
	{
		if( null != scene )
		{
			yield return StartCoroutine(scene.Run(this, args));
			runningList.Remove(scene);
		}
	}

	public bool IsExist(string cmdId)
	{
		int count = listScene.Count;
		for(int i = count - 1;i >= 0;i--)
		{
			SceneCmdInfo sceneCmd = listScene[i];
			if(sceneCmd == null)
			{
				continue;
			}
			if(sceneCmd.id == cmdId)
			{
				return true;
			}
		}
		return false;
	}

	public Coroutine CallTrigger(TRIGGER_TYPE type, string id, ScenarioArgs args = null)
	{
		if(initialized == false)
		{
			return null;
		}

		if(enable == false)
		{
			return null;
		}

		int runCount = runningList.Count;
		for(int i = runCount - 1;i >= 0;i--)
		{
			SceneCmd cmd = runningList[i];
			
			if(cmd != null)
			{
				// Every running scene gets the id as an object touch, whatever the trigger type,
				// including the null id from SetScenarioNum.
				cmd.OnTouchObject(id);
			}
		}
		
		int count = listScene.Count;
		for(int i = count - 1;i >= 0;i--)
		{
			SceneCmdInfo sceneCmd = listScene[i];

			if(sceneCmd == null)
			{
				continue;
			}
			
			if(sceneCmd.Check(type, id, scenarioProgress))
			{
				// An isOnce definition leaves listScene before it starts, so no later trigger or
				// ExecCmd can reach it until ResetScenario rebuilds the list.
				if(sceneCmd.isOnce)
				{
					listScene.RemoveAt(i);
				}
				return RunSceneCmd(sceneCmd, args);
			}
		}
		
		return null;
	}

	public Coroutine ExecCmd(string cmdId, ScenarioArgs args = null)
	{
		if(initialized == false)
		{
			return null;
		}
		
		if(enable == false)
		{
			return null;
		}

		int runCount = runningList.Count;
		// A scene whose id is already running is not started twice; the caller gets null.
		for(int i = 0;i < runCount;i++)
		{
			SceneCmd cmd = runningList[i];
			
			if(cmd != null)
			{
				if(cmd.cmdId == cmdId)
				{
					return null;
				}
			}
		}

		int count = listScene.Count;
		for(int i = count - 1;i >= 0;i--)
		{
			SceneCmdInfo sceneCmd = listScene[i];
			
			if(sceneCmd == null)
			{
				continue;
			}
			
			// Unlike CallTrigger, this skips Check and isOnce, so trigger conditions do not apply.
			if(sceneCmd.CheckExec(cmdId))
			{
				return RunSceneCmd(sceneCmd, args);
			}
		}
		
		return null;
	}


	public Coroutine ExecCmd(SceneCmdInfo cmdInfo, ScenarioArgs args = null)
	{
		if(initialized == false)
		{
			return null;
		}
		
		if(enable == false)
		{
			return null;
		}

		int runCount = runningList.Count;
		for(int i = 0;i < runCount;i++)
		{
			SceneCmd cmd = runningList[i];
			
			if(cmd != null)
			{
				if(cmd.cmdId == cmdInfo.id)
				{
					return null;
				}
			}
		}
		
		// Runs the given definition even if it is not in listScene.
		return RunSceneCmd(cmdInfo, args);
	}

	public Coroutine ExecScenario(int scenarioProg, ScenarioArgs args = null)
	{
		if(initialized == false)
		{
			return null;
		}

		int count = listScene.Count;
		for(int i = count - 1;i >= 0;i--)
		{
			SceneCmdInfo sceneCmd = listScene[i];
			if(sceneCmd == null)
			{
				continue;
			}
			
			// Requires an exact match on the number, with no enable or already-running check; -1
			// would match any definition left at the default.
			if(sceneCmd.scenarioProgress == scenarioProg)
			{
				return RunSceneCmd(sceneCmd, args);
			}
		}
		
		return null;
	}

	public Coroutine ExecScenarioInit(int scenarioNum, Scenario.ScenarioArgs args = null)
	{
		if(initialized == false)
		{
			return null;
		}

		if(args == null)
		{
			args = new Scenario.ScenarioArgs();
		}

		return RunScenarioInit(scenarioNum, args);
	}
	public Coroutine ExecCurrentScenario(ScenarioArgs args = null)
	{
		if(initialized == false)
		{
			return null;
		}

		return ExecScenario(scenarioProgress, args);
	}

	public bool IsAlreadyExecuted(string sceneId)
	{
		// Matches by id through sceneId.Equals, so a null sceneId throws when the list has
		// entries.
		SceneCmdInfo cmdInfo = listAlreadyExecuted.Find(x => sceneId.Equals(x.id));
		return cmdInfo != null;
	}

	private void EntryCmdInfo(SceneCmdInfo cmdInfo, DelegateBuildProcess buildProcess)
	{
		cmdInfo.buildProcess = buildProcess;
		listScene.Add(cmdInfo);
	}
}
