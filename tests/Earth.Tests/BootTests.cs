using UnityEngine;
using Xunit;

namespace Earth.Tests
{
	public class BootTests
	{
		[Fact]
		public void WithoutTheHiddenModuleTheBootFailsAndQuitsAfterTwoSeconds()
		{
			EngineLoop.Reset();
			var system = new GameObject("System");
			system.AddComponent<DynamicScriptMng>();

			Assert.True(DynamicScriptMng.failure);
			int frames = EngineLoop.Run(300);

			Assert.True(EngineLoop.QuitRequested);
			Assert.InRange(frames, 60, 62);
		}
	}
}
