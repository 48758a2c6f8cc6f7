/*
 * Runs the discovery presentation for one map object as a coroutine state machine. It loads a
 * shine effect and waits until the map entry's find state becomes DISCOVERY_EFFECT. It then plays
 * a timed sequence of shine, label effect, jingle and party win pose, marks the discovery done and
 * finalizes. The loop ends when the unit is disabled or the map's find state becomes NONE; the
 * shine is then hidden, the asset unloaded and the unit marked dead.
 */
using System.Collections;
using UnityEngine;
using Earth;

public class objUnit_discovery : objUnitExtension
{
	public eMAP_FIND eFind;

	public bool m_target;

	public objMap m_targetMap;

	public int m_targetParty;

	public float m_targetDis;

	public float m_targetElevation;

	private ExternalRequest kiraFile;

	private GameObject kiraObj;

	private bool kiraDisp;

	public override void Initialize(objUnit p_unit, objKind p_kind, objMap p_map)
	{
		base.Initialize(p_unit, p_kind, p_map);
		this.eFind = eMAP_FIND.DISCOVERY_NONE;
		base.StartCoroutine(this.CoroutineUpdate());
	}

	public IEnumerator CoroutineUpdate()
	{
		this.kiraFile = SingletonMonoBehaviour<ExternalMng>.instance.LoadAsset("object_system/effect/ef_fld_buildshine.unity3d", "ef_fld_buildshine", typeof(GameObject), 20, eLOAD_PATH.eLOAD_PATH_NONE);
		while (!this.kiraFile.IsLoaded())
		{
			yield return null;
		}
		SingletonMonoBehaviour<ExternalMng>.instance.ReleaseAssetBundle(this.kiraFile);
		// In DISCOVERY_FINALIZE no case matches, so the loop only yields each frame until one of
		// these conditions ends it.
		while (this.isEnable() && this.m_map.eFind != eMAP_FIND.NONE)
		{
			switch (this.eFind)
			{
			case eMAP_FIND.DISCOVERY_NONE:
				if (this.m_map.eFind == eMAP_FIND.DISCOVERY_EFFECT)
				{
					this.eFind = eMAP_FIND.DISCOVERY_EFFECT;
				}
				break;
			case eMAP_FIND.DISCOVERY_EFFECT:
			{
				if (SingletonMonoBehaviour<EarthViewSwitch>.instance.isMissionTypeField)
				{
					nav.navRouteUser activeUser = SingletonMonoBehaviour<navMng>.instance.GetActiveUser();
					if (activeUser != null)
					{
						activeUser.PauseEnvironmentSound();
					}
				}
				SingletonMonoBehaviour<navMng>.instance.DestroyGoalFlag(1);
				// Blocks and closes the pause menu, then waits for any running fade to finish
				// before showing the shine.
				Earth.BattleUI.PauseMenu.DontOpen = true;
				Earth.BattleUI.PauseMenu.Close(1);
				while (SingletonMonoBehaviour<nguiMng>.instance.IsFadePlay())
				{
					yield return new WaitForEndOfFrame();
				}
				base.Disp(ref this.kiraObj, ref this.kiraDisp, true, this.kiraFile.asset, false);
				// Timing from when the shine appears: the label effect at 1.5 s, the jingle at 1.8
				// s and the win animation at 2.0 s. The discovery is marked done 3.2 s later, at
				// 5.2 s.
				yield return new WaitForSeconds(0.5f);
				yield return new WaitForSeconds(1f);
				euiEffectBunch scene = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiEffectBunch>();
				if (scene != null && !string.IsNullOrEmpty(this.m_map.labelid))
				{
					bool isDiscovery = false;
					if (SingletonMonoBehaviour<svProgressMng>.instance.sessionData != null)
					{
						isDiscovery = SingletonMonoBehaviour<svProgressMng>.instance.sessionData.isDiscovery;
					}
					if (isDiscovery)
					{
						EffectBunch.Desc desc = new EffectBunch.Desc(euiEffectBunch.eKind.DISCOVERY, this.m_map.labelid, null);
						scene.PlayWithManageSelf(desc);
					}
				}
				yield return new WaitForSeconds(0.3f);
				SingletonMonoBehaviour<SoundMng>.instance.PlayJingle("jingleDISCOVERY", false, false, null);
				yield return new WaitForSeconds(0.2f);
				objUnit unitParty = SingletonMonoBehaviour<objMng>.instance.GetUnit(SingletonMonoBehaviour<objMng>.instance.GetObjectIDFromParty(this.m_map.findPartyNum));
				if (unitParty != null)
				{
					objModel model = unitParty.GetModel();
					model.AnimationTrigger("StartWin");
				}
				yield return new WaitForSeconds(0.2f);
				yield return new WaitForSeconds(3f);
				SingletonMonoBehaviour<objMng>.instance.ChangeDiscovery(this.m_map.id, eDISCOVERY.DONE);
				if (unitParty != null)
				{
					objModel model2 = unitParty.GetModel();
					model2.AnimationTrigger("StartIdle");
				}
				this.eFind = eMAP_FIND.DISCOVERY_FINALIZE;
				// Both the unit's state and the map's state move to FINALIZE, so neither enters
				// the effect case again.
				this.m_map.eFind = eMAP_FIND.DISCOVERY_FINALIZE;
				break;
			}
			}
			yield return null;
		}
		base.Disp(ref this.kiraObj, ref this.kiraDisp, false, null, false);
		SingletonMonoBehaviour<ExternalMng>.instance.Unload(this.kiraFile);
		this.kiraFile = null;
		base.Dead();
		yield break;
	}
}
