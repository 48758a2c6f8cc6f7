/*
 * Loads and plays the rarity glow for a treasure reward. Setup maps the reward's rarity to a pair
 * of idle and appear effect assets, loads both, and instantiates them hidden with the caller's
 * render queue. PlayIdle and PlayOpen queue coroutines on the same runner, and those wait until
 * the instances exist, so they work when called right after Setup. Opening turns the idle effect
 * off and the appear effect on.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Earth;
using Earth.Battle;
using Earth.Util;
using Earth.Util.Extentions;
using UnityEngine;

public class euiBattleTreasureEffect : euiLayout
{
	nguiObject idleEffectUI;
	nguiObject openEffectUI;
	Transform idleEffectUITrans;
	Transform openEffectUITrans;

	CoroutineRunner runner;

	public euiBattleTreasureEffect()
	{
		
	}

	public void Setup(infoItem2 info, int renderQueue)
	{
		// Releases earlier assets and the earlier runner first, so calling Setup again replaces
		// the effects.
		UnloadUI ();
		runner = new CoroutineRunner ();
		runner.DoExec (DoSetup(info, renderQueue));
	}

	IEnumerator DoSetup(infoItem2 info, int renderQueue)
	{
		var rarity = TreasureRewards.GetRarity (info, true);
		var table = new Dictionary<string, string[]> {
			{ "silver", new [] { "ef_Result_Item_Idle1", "ef_Result_Item_Appear1" } },
			{ "gold", new [] { "ef_Result_Item_Idle2", "ef_Result_Item_Appear2" } },
		};
		string[] values;
		// Any rarity other than silver or gold ends here with nothing loaded. The Play coroutines
		// then keep waiting on null transforms.
		if (!table.TryGetValue (rarity, out values))
			yield break;

		idleEffectUI = LoadObject(String.Format(values[0]));
		openEffectUI = LoadObject(String.Format(values[1]));

		// isLoaded covers both assets, so this waits until both are ready.
		while (!isLoaded)
			yield return null;

		// On a load error the transforms stay null.
		if (isError)
			yield break;

		idleEffectUITrans = idleEffectUI.Instantiate (this.m_transform).transform;
		// Sets the render queue on each instance so the effect draws in the order the box layout
		// asked for.
		EffectUtil.SetRenderQueue (idleEffectUITrans, renderQueue);
		uiUtil.SetActive (idleEffectUITrans, false);

		openEffectUITrans = openEffectUI.Instantiate (this.m_transform).transform;
		EffectUtil.SetRenderQueue (openEffectUITrans, renderQueue);
		uiUtil.SetActive (openEffectUITrans, false);
	}

	public void PlayIdle()
	{
		runner.DoExec (DoPlayIdle ());
	}
	IEnumerator DoPlayIdle()
	{
		while (idleEffectUITrans == null)
			yield return null;
		
		this.m_visible = true;

		uiUtil.SetActive (idleEffectUITrans, true);
		EffectUtil.Play (idleEffectUITrans);
	}
	
	public void PlayOpen()
	{
		runner.DoExec (DoPlayOpen ());
	}
	IEnumerator DoPlayOpen()
	{
		while (openEffectUITrans == null)
			yield return null;
		
		this.m_visible = true;

		// Turning the idle effect off leaves only the appear effect visible.
		uiUtil.SetActive (idleEffectUITrans, false);
		uiUtil.SetActive (openEffectUITrans, true);
		EffectUtil.Play (openEffectUITrans);
	}

	protected override void SetVisible(bool visible)
	{
		// There is no change guard here; hiding always deactivates both instances.
		this.m_visible = visible;

		if (!visible) {
			uiUtil.SetActive (idleEffectUITrans, false);
			uiUtil.SetActive (openEffectUITrans, false);
		}
	}

	public override void Unload()
	{
		UnloadUI ();

		base.Unload();
	}
	
	/// <summary>
	/// Used by both Setup and Unload to stop the runner and release both assets.
	/// </summary>
	void UnloadUI()
	{
		runner.DoFinalize ();
		runner = null;

		UnloadObject (ref idleEffectUI);
		UnloadObject (ref openEffectUI);
	}
	
	/// <summary>
	/// An effect that was never requested counts as loaded, so a rarity with no effect does not
	/// block waiting.
	/// </summary>
	public override bool isLoaded {
		get {
			if (idleEffectUI != null && !idleEffectUI.isLoaded) {
				return (false);
			}
			if (openEffectUI != null && !openEffectUI.isLoaded) {
				return (false);
			}
			return (true);
		}
	}
	
	public override bool isError {
		get {
			if (idleEffectUI != null && idleEffectUI.isError) {
				return (true);
			}
			if (openEffectUI != null && openEffectUI.isError) {
				return (true);
			}
			return (false);
		}
	}
	
	public override void ChangeLoadPriority(int pri)
	{
		if (idleEffectUI != null)
			idleEffectUI.ChangeLoadPriority(pri);
		if(openEffectUI != null)
			openEffectUI.ChangeLoadPriority(pri);
	}
}
