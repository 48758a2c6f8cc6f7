using UnityEngine;
using System.Collections;

/// <summary>
/// Display frame.
/// フレーム ログ表示シーン.
/// </summary>
public class euiDisplayFPS : euiScene
{
	/// <summary>
	/// Marks itself ready at once since it has nothing to load.
	/// </summary>
	protected override IEnumerator SceneMain()
	{
		isInit = true;

		yield break;
	}

	protected override void FinalizeScene()
	{
	}
}
