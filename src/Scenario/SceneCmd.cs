/*
 * SceneCmdInfo is a scenario definition: an id, the conditions that Check and CheckExec test, and
 * two delegates that produce command arrays. SceneCmd is one run of a definition: Run plays the
 * init commands and then the build commands through RunCmd, and finally calls the finish callback.
 * While a command plays, playingCmd receives object touches forwarded by ScenarioMng, and
 * finishCommand is the flag WaitForInput polls until WindowCloseCallback sets it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Scenario;
using Scenario.Command;

namespace Scenario
{
	public class SceneCmdInfo
	{
		public string id;
		public string prerequisiteCmdId;
		public TRIGGER_TYPE triggerType;
		public string triggerValue;
		public bool isOnce;
		public DelegateBuildProcess initProcess;
		public DelegateBuildProcess buildProcess;
		public DelegateSpecialCondition specialCondition;
		public int scenarioProgress = -1;			// シナリオ進行番号では指定しない

		public SceneCmdInfo()
		{
		}

		public void SetValue(string id, 
		                     int scenarioProgress, 
		                     string prerequisiteCmdId, 
		                     TRIGGER_TYPE triggerType, 
		                     string triggerValue,
		                     bool isOnce)
		{
			this.id = id;
			this.scenarioProgress = scenarioProgress;
			this.prerequisiteCmdId = prerequisiteCmdId;
			this.triggerType = triggerType;
			this.triggerValue = triggerValue;
			this.isOnce = isOnce;
		}

		public SceneCmd Get()
		{
			return new SceneCmd(this);
		}

		/// <summary>
		/// Returns true only when every set condition holds. EXECONLY never fires from a trigger,
		/// NONE accepts any type, a negative scenarioProgress accepts any progress, and a null
		/// or empty val skips the value match.
		/// </summary>
		public virtual bool Check(TRIGGER_TYPE type, string val, int nowScenarioProgress)
		{
			if (triggerType == TRIGGER_TYPE.EXECONLY)
			{
				return false;
			}
			
			// トリガータイプのチェック
			if (triggerType != TRIGGER_TYPE.NONE)
			{
				if (type != triggerType)
				{
					return false;
				}
			}

			// シナリオ進行番号のチェック
			if(scenarioProgress >= 0)
			{
				if (nowScenarioProgress != scenarioProgress)
				{
					return false;
				}
			}
			
			// 前提となるコマンドが実行済みかチェック
			if (string.IsNullOrEmpty(prerequisiteCmdId) == false)
			{
				if (SingletonMonoBehaviour<ScenarioMng>.instance.IsAlreadyExecuted(prerequisiteCmdId))
				{
					return false;
				}
			}
			
			// A non-empty val must equal triggerValue exactly, so val "A" against triggerValue "B"
			// fails; a null triggerValue fails any non-empty val.
			if (string.IsNullOrEmpty(val) == false)
			{
				if (val.Equals(triggerValue) == false)
				{
					return false;
				}
			}
			return true;
		}
		
		public virtual bool CheckExec(string val)
		{
			// Matches on id alone, ignoring trigger type and progress, so EXECONLY definitions are
			// reached here; a null val never matches.
			if (val != null)
			{
				return val.Equals(id);
			}
			return false;
		}
	}
}

namespace Scenario
{
	public class SceneCmd : ObjectBase
	{
		SceneCmdInfo sceneCmdInfo;
		Cmd playingCmd;
		TriggerCallback finishCallback;
		bool finishCommand;
		
		public string cmdId
		{
		    get { return sceneCmdInfo.id; }
		}

		public SceneCmd(SceneCmdInfo info)
		{
			this.sceneCmdInfo = info;
		}

		public void Set(TriggerCallback callback)
		{
			this.finishCallback = callback;
		}

		// コマンドを準備してループ再生
		public IEnumerator Run(MonoBehaviour mono, ScenarioArgs args)
		{
			List<Cmd> listCmd = new List<Cmd>();
			if(null != sceneCmdInfo.initProcess)
			{
				listCmd.AddRange( sceneCmdInfo.initProcess(args) );
				// Init commands run only when the list is non-empty, while the build pass runs
				// even with zero commands; a null array from either delegate throws in AddRange.
				if(listCmd.Count > 0)
				{
					yield return mono.StartCoroutine( RunCmd(mono, args, listCmd) );
				}
			}

			// Clearing keeps the init commands from playing again in the build pass.
			listCmd.Clear();

			if (null != sceneCmdInfo.buildProcess)
			{
				listCmd.AddRange( sceneCmdInfo.buildProcess(args) );
				yield return mono.StartCoroutine( RunCmd(mono, args, listCmd) );
			}

			// Cleared before the callback so later touches do not reach a finished command.
			playingCmd = null;

			if (finishCallback != null)
			{
				finishCallback();
			}
		}

		private IEnumerator RunCmd(MonoBehaviour mono, ScenarioArgs args, List<Cmd> listCmd)
		{
			int maxCount = listCmd.Count;
			for(int i = 0;i < maxCount;i++)
			{
				// Reset for each command so that a WindowCloseCallback from an earlier step cannot
				// end the next WaitForInput.
				finishCommand = false;
				playingCmd = listCmd[i];
				// Null entries are skipped. Every other command gets Start and End, and only a
				// non-immediate one also has its Run coroutine awaited between them.
				if(playingCmd != null)
				{
					playingCmd.Start(this, mono);
					if(playingCmd.isImmediate == false)
					{
						yield return mono.StartCoroutine( playingCmd.Run(this, mono) );
					}
					playingCmd.End(this, mono);
				}
			}

			playingCmd = null;
		}

		public void OnTouchObject(string objectId)
		{
			if(playingCmd != null)
			{
				playingCmd.TouchObject(objectId);
			}
		}

		public void WindowCloseCallback()
		{
			finishCommand = true;
		}

		// WaitForInput 用の関数
		public IEnumerator WaitForInput()
		{
			// Polls once per frame.
			while(false == finishCommand)
			{
				yield return 0;
			}
		}

		// 会話窓系用
		public IEnumerator WaitForMsgWindowInput(euiMsgCommand command)
		{
			while(Earth.MsgUI.IsRequestWindow())
				yield return null;
			
			// First waits out a pending window request; only Close then also waits until the
			// window is no longer active.
			if(command == euiMsgCommand.Close)
			{
				while(Earth.MsgUI.IsActive())
					yield return null;
			}
		}
	}
}
