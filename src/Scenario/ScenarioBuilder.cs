/*
 * Each scenario is a public method tagged ScenarioDescriptionAttribute that fills in the
 * SceneCmdInfo it is given. Build finds those methods by reflection, invokes each one on a new
 * SceneCmdInfo and appends the result to listScene, which Get hands to ScenarioMng. The
 * initProcess and buildProcess delegates are only stored here; SceneCmd.Run calls them later, so
 * each run gets a fresh command array.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace Scenario
{
public class ScenarioBuilder
{
	List<SceneCmdInfo> listScene = new List<SceneCmdInfo>();
	// ※シナリオ設定はここから↓

	[ScenarioDescriptionAttribute(author = "Taro Yamada", 
	                              type = CmdSceneType.Event, 
	                              desc = "現在地ボタンの挙動")]
	public void Genzaichi(SceneCmdInfo cmdInfo)
	{
		// EXECONLY makes Check always false, so this entry starts only through ExecCmd by its id;
		// -1 means it is not tied to a scenario progress number.
		cmdInfo.SetValue("Genzaichi", 
		                 -1, 
		                 null, 
		                 TRIGGER_TYPE.EXECONLY, 
		                 string.Empty,
		                 false);
		// Returns an empty array, which makes SceneCmd.Run skip the init pass.
		cmdInfo.initProcess = delegate(ScenarioArgs args)
		{
			CmdWrapper command = new CmdWrapper();
			return command.Get();
		};
		cmdInfo.buildProcess = delegate(ScenarioArgs args)
		{
			CmdWrapper command = new CmdWrapper();

			// Globe and UI input stay locked for the whole camera move and are unlocked in reverse
			// order at the end; each short wait comes before a WaitForCamera.
			command.raw.EarthCtrlOff();
			command.raw.UITouchDisable();
			command.raw.CameraMoveParabolaToAvatar(1,true);
			command.raw.WaitForSecond(0.1f);
			command.raw.WaitForCamera();
			command.raw.CameraMoveToNorth();
			command.raw.WaitForSecond(0.1f);
			command.raw.WaitForCamera();
			command.raw.UITouchEnable();
			command.raw.EarthCtrlOn();
			return command.Get();
		};
	}

	[ScenarioDescriptionAttribute(author = "Taro Yamada", 
	                              type = CmdSceneType.Event, 
	                              desc = "現在地ボタンの挙動(アニメーション無しでワープします)")]
	public void GenzaichiWarp(SceneCmdInfo cmdInfo)
	{
		cmdInfo.SetValue("GenzaichiWarp", 
		                 -1, 
		                 null, 
		                 TRIGGER_TYPE.EXECONLY, 
		                 string.Empty,
		                 false);
		cmdInfo.initProcess = delegate(ScenarioArgs args)
		{
			CmdWrapper command = new CmdWrapper();
			return command.Get();
		};
		
		cmdInfo.buildProcess = delegate(ScenarioArgs args)
		{
			CmdWrapper command = new CmdWrapper();
			
			command.raw.EarthCtrlOff();
			command.raw.UITouchDisable();
			// Same as Genzaichi, but with a third argument of true and without the turn to north.
			command.raw.CameraMoveParabolaToAvatar(1,true, true);
			command.raw.WaitForSecond(0.1f);
			command.raw.WaitForCamera();
			command.raw.UITouchEnable();
			command.raw.EarthCtrlOn();
			return command.Get();
		};
	}

	
	// ※シナリオ設定 ここまで

	// 定義されたシナリオを set する
	public void Build()
	{	
		ScenarioBuilder builder = this;
		Type t = typeof(ScenarioBuilder);
		// GetMethods returns only public methods, so a tagged non-public scenario method would
		// never be built; reflection does not promise any method order.
		MethodInfo[] allMethod = t.GetMethods();
		
		foreach(var methodInfo in allMethod)
		{
			// メソッドの属性を取得
			var attributes = methodInfo.GetCustomAttributes(false);
			foreach(var attribute in attributes)
			{
				ScenarioDescriptionAttribute skillAttr = attribute as ScenarioDescriptionAttribute;
				if(skillAttr != null)
				{
					BuildCmdInfo(builder, methodInfo);
				}
			}
		}
	}

	public List<SceneCmdInfo> Get()
	{
		// The live list is returned, and ScenarioMng reverses it in place.
		return listScene;
	}

	[AttributeUsage(AttributeTargets.Struct | 
	                AttributeTargets.Method)]
	public class ScenarioDescriptionAttribute : Attribute
	{
		public string author;
		public string desc;
		public CmdSceneType type;
	};

	public enum CmdSceneType
	{
		Tutorial,		// チュートリアルシナリオ
		Event,			// イベントシナリオ
	}

	delegate DelegateBuildProcess ScenarioCmdDelegate(ref SceneCmdInfo cmdInfo);

	private void EntryCmdInfo(SceneCmdInfo cmdInfo)
	{
		listScene.Add(cmdInfo);
	}
	
	private static void BuildCmdInfo(ScenarioBuilder instance, MethodInfo methodInfo)
	{
		SceneCmdInfo cmdInfo = new SceneCmdInfo();
		methodInfo.Invoke(instance, new object[]{cmdInfo});
		instance.EntryCmdInfo(cmdInfo);
	}



} // class ScenarioBuilder

} // namespace Scenario
