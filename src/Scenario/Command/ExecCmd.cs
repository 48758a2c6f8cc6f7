/*
 * ExecCmd looks up another scenario command by id through ScenarioMng and yields on the result.
 * StartTutorial and EndTutorial are immediate commands whose Start pushes or pops tutorial state
 * on ScenarioMng.
 */
using UnityEngine;
using System.Collections;

namespace Scenario.Command
{
    /// <summary>
    /// 指定したコマンドを実行、完了するまで待つ
    /// </summary>
    [Description(author = "Taro Yamada", desc = "指定したコマンドを実行、完了するまで待つ")]
    public class ExecCmd : Cmd
    {
        /// <summary>
        /// Both properties read and write the base Cmd argument dictionary under the keys "cmdId"
        /// and "args".
        /// </summary>
        private string cmdId { get { return GetString("cmdId", null); } set { SetValue("cmdId", value); } }
		private ScenarioArgs args { get { return GetValue("args", (ScenarioArgs)null); } set { SetValue("args", value); } }
        public ExecCmd(string cmdId, ScenarioArgs args)
        {
            this.cmdId = cmdId;
			this.args = args;
        }
        public override IEnumerator Run(SceneCmd sceneCmd, MonoBehaviour mono)
        {
            var id = cmdId;
            var tempArgs = args;
            // With an empty id, Run ends without executing anything.
            if(!string.IsNullOrEmpty(id)){
                // The value that ScenarioMng.ExecCmd returns is yielded, so the coroutine driving
                // this command waits on it before Run ends.
                yield return ScenarioMng.instance.ExecCmd(id, tempArgs);
            }
        }
    }
    /// <summary>
    /// チュートリアル開始
    /// </summary>
    [Description(author = "Taro Yamada", desc = "チュートリアル開始")]
    public class StartTutorial : ImmediateCmd
    {
        public StartTutorial()
        {
        }
        public override void Start(SceneCmd sceneCmd, MonoBehaviour mono)
        {
            base.Start(sceneCmd, mono);
            // The work is done in Start because the inherited Run ends immediately.
            ScenarioMng.instance.PushTutorial();
        }
    }
    /// <summary>
    /// チュートリアル完了
    /// </summary>
    [Description(author = "Taro Yamada", desc = "チュートリアル完了")]
    public class EndTutorial : ImmediateCmd
    {
        public EndTutorial()
        {
        }
        public override void Start(SceneCmd sceneCmd, MonoBehaviour mono)
        {
            base.Start(sceneCmd, mono);
            // EndTutorial pops the same tutorial state that StartTutorial pushes.
            ScenarioMng.instance.PopTutorial();
        }
    }
}
