using System;
using UnityEngine;
using Xunit;

namespace Earth.Tests
{
	public class UILayerTests
	{
		[Fact]
		public void Probe()
		{
			EngineLoop.Reset();
			Program.LoadScene();
			EngineLoop.RunFrame();

			var info = new msgInfo("APP_ERR_BOOT");
			info.InsertMsg("UserID", 12345);
			Earth.DialogLabel.Disp(info);
			euiDialogLabel scene = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiDialogLabel>();
			var sb = new System.Text.StringBuilder();
			sb.AppendLine("scene " + (scene != null));
			for (int i = 0; i < 5; i++)
			{
				EngineLoop.RunFrame();
				foreach (var l in scene.GetComponentsInChildren<EarthUILabel>(true))
				{
					sb.AppendLine(i + " " + l.name + " [" + l.text + "] active " + l.gameObject.activeInHierarchy);
				}
			}
			sb.AppendLine("isDisp " + Earth.DialogLabel.IsDisp() + " active " + scene.IsActive());
			System.IO.File.WriteAllText("/tmp/tul/probe.txt", sb.ToString());
		}
	}
}
