using System.Linq;
using UnityEngine;
using Xunit;

namespace Earth.Tests
{
	public class BootTests
	{
		[Fact]
		public void TheSceneBootsToTheModuleCheckShowsTheBootErrorAndQuits()
		{
			EngineLoop.Reset();
			Program.LoadScene();

			int frames = EngineLoop.Run(300);

			// No hidden module: DynamicScriptMng fails, the boot shows its error and the game quits
			// two seconds (60 frames at the boot's 30 fps) after the scene woke.
			Assert.True(DynamicScriptMng.failure);
			Assert.True(EngineLoop.QuitRequested);
			Assert.InRange(frames, 60, 62);
			euiDialog dialog = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiDialog>();
			Assert.NotNull(dialog);
			string bootError = SingletonMonoBehaviour<msgMng>.instance.GetMsg("APP_ERR_BOOT_NOUSER");
			Assert.False(string.IsNullOrEmpty(bootError));
			Assert.Contains(dialog.GetComponentsInChildren<EarthUILabel>(true), label => label.text == bootError && label.gameObject.activeInHierarchy);
		}

		[Fact]
		public void ASoftResetEndsEverySubsystemAndStartsThemAgainInTheReloadedScene()
		{
			EngineLoop.Reset();
			EngineLoop.LevelLoader = Program.LoadScene;
			Program.LoadScene();
			EngineLoop.Run(5);
			FirstScript before = SingletonMonoBehaviour<FirstScript>.instance;
			Assert.True(before.isRunningScene);
			// State the subsystems hold during the scene.
			euiButtonMng buttons = euiButtonMng.instance;
			WwwUtil.currentWWW = new WWW("file:///nothing");

			EarthUtil.SoftResetImmediate();
			Assert.False(before.isRunningScene);
			EngineLoop.RunFrame();

			// The old scene is gone; the reloaded one registered and started its subsystems anew.
			Assert.True(before == null);
			FirstScript after = SingletonMonoBehaviour<FirstScript>.instance;
			Assert.True(after.isRunningScene);
			Assert.NotSame(buttons, euiButtonMng.instance);
			Assert.Null(WwwUtil.currentWWW);
		}
	}
}
