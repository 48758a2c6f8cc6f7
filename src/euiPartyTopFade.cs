/*
 * A scene with no work of its own whose active state mirrors parentScene, and inactive when none
 * is set.
 */
using UnityEngine;
using System.Collections;
using Earth;

public class euiPartyTopFade : euiScene
{
	public euiPartyTop parentScene = null;
	
	protected override IEnumerator SceneMain()
	{
		yield break;
	}
	
	public override bool IsActive()
	{
		return parentScene != null ? parentScene.IsActive() : false;
	}

	protected override void FinalizeScene()
	{
	}
}
