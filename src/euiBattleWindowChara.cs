/*
 * A scene whose IsActive mirrors the linked euiBattleWindow, and whose setup finishes at once.
 */
using System.Collections;

public class euiBattleWindowChara : euiScene
{
	public euiBattleWindow windowUI;

	protected override IEnumerator SceneMain()
	{
		// Marks the scene initialised on the first step; nothing is loaded or awaited.
		isInit = true;
		yield break;
	}

	/// <summary>
	/// 動作中か
	/// </summary>
	public override bool IsActive()
	{
		return windowUI != null ? windowUI.IsActive() : false;
	}

	protected override void FinalizeScene ()
	{

	}
}
