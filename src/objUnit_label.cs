/*
 * Shows a repeating shine on a map label until the player taps it, then moves the map entry to its
 * next discovery stage. The coroutine loads the shine and waits until the KiraBuild unlock exists
 * and discovery is 3. It then replays the shine after a random 3 to 5 budget that is stretched by
 * LOD level. touchReaction sets discovery to 4, bumps touchCnt, rebuilds the label and runs
 * cor_Effect, unless the map is in its discovery effect. The nonzero touchCnt ends the loop; IsPin
 * then reports true, and cleanup runs once endEffect is set.
 */
using UnityEngine;
using System.Collections;

/// <summary>
/// MAP上のラベルオブジェクト.
/// </summary>
public class objUnit_label : objUnitExtension
{
	private bool m_touch;
	private bool m_pin;

	/// <summary>
	/// False only while cor_Effect runs; the coroutine's cleanup waits for it.
	/// </summary>
	private bool endEffect = true;
	/// <summary>
	/// 初期化.
	/// </summary>
	override public void Initialize(objUnit p_unit, objKind p_kind, objMap p_map)
	{
		base.Initialize(p_unit, p_kind, p_map);
		m_touch = false;
		StartCoroutine(CoroutineUpdate());
	}

	/// <summary>
	/// メインループ.
	/// </summary>
	private IEnumerator CoroutineUpdate()
	{
		ExternalRequest shineFile = null;
		float waitSecond = 0.0f;
		float waitScale = 1.0f;

		shineFile = SingletonMonoBehaviour<ExternalMng>.instance.LoadAsset("object_system/effect/ef_point_shine2.unity3d", "ef_point_shine2", typeof(GameObject), 40, eLOAD_PATH.APP_LOCAL);
		while (shineFile.IsLoading()) { yield return null; }
		SingletonMonoBehaviour<ExternalMng>.instance.ReleaseAssetBundle(shineFile);
		Vector3 pos = ((GameObject)shineFile.asset).transform.localPosition;
		ParticleController shineCtrl = ParticleController.Create((GameObject)shineFile.asset, this.transform, 1.0f, ParticleController.Type.Normal, ParticleController.DestroyType.None, pos);
		if (shineCtrl != null)
		{
			shineCtrl.Init(9);
			shineCtrl.size = 2.0f;
		}

		bool breaking = false;
		while (isEnable() && m_map.touchCnt == 0)
		{
			while (SingletonMonoBehaviour<ScenarioMng>.instance.IsUnlock(eUnlock.KiraBuild) == false || m_map.discovery != 3)
			{
				yield return null;

				// Checked after each yield so a disabled unit leaves both loops; breaking carries
				// that exit out of the inner loop.
				if (isEnable() == false)
				{
					breaking = true;
					break;
				}
			}
			if (breaking)
			{
				break;
			}

			waitSecond = Random.Range(3.0f, 5.0f);
			while (!m_touch && isEnable())
			{
				switch (SingletonMonoBehaviour<earthUI>.instance.GetLodLevel())
				{
				case 4:
					waitScale = 1.0f;
					break;
				case 3:
					waitScale = 2.0f;
					break;
				default:
					waitScale = 4.0f;
					break;
				}
				//リピート再生のインターバル計算
				if (waitSecond * waitScale <= 1.0f)
				{
					break;
				}
				waitSecond -= 1.0f / waitScale;
				yield return new WaitForSeconds(1.0f);
			}

			if (isEnable())
			{
				yield return new WaitForSeconds(waitSecond * waitScale);
				if (SingletonMonoBehaviour<ScenarioMng>.instance.IsUnlock(eUnlock.KiraBuild) == false)
				{
					// If the unlock is gone, the cycle restarts and the outer loop blocks again.
					continue;
				}
				if (m_touch) { break; }
				if (shineCtrl != null)
				{
					shineCtrl.Stop();
					shineCtrl.Play(-1);
				}
			}
		}
		// Set once the loop ends; IsPin reports it from here on.
		m_pin = true;

		while (endEffect == false)
		{
			yield return 0;
		}
		if (shineCtrl != null)
		{
			shineCtrl.MyDestroy();
		}
		SingletonMonoBehaviour<ExternalMng>.instance.Unload(shineFile);
		Dead();
	}

	override public bool IsPin()
	{
		return m_pin;
	}

	/// <summary>
	/// ラベルにタッチしたとき.
	/// </summary>
	override public void touchReaction()
	{
		if (m_map.eFind == eMAP_FIND.DISCOVERY_EFFECT)
		{
			return;
		}

		if (!m_touch)
		{
			m_touch = true;
			Kill();
			// Only a label at discovery 3 advances to 4 and counts the touch; m_touch is set
			// either way, so later taps do nothing.
			if (m_map.discovery == 3)
			{
				m_map.discovery = 4;
				m_map.touchCnt++;
				objUnit unit = GetComponent<objUnit>();
				if (unit != null)
				{
					unit.SetupLabel(((eDISCOVERY)m_map.discovery),false);
				}
				// Cleared before cor_Effect starts, so the main coroutine's cleanup waits for it.
				endEffect = false;
				StartCoroutine(cor_Effect());

				SingletonMonoBehaviour<ScenarioMng>.instance.CallTrigger(Scenario.TRIGGER_TYPE.UI_TAP, "BUILD_KIRAKIRA");
			}
		}
	}

	IEnumerator cor_Effect()
	{
		SingletonMonoBehaviour<SoundMng>.instance.PlayJingle("jingleTOUCH_KIRAKIRA");
		SingletonMonoBehaviour<navRouteMng>.instance.RefreshRoute();
		endEffect = true;
		yield break;
	}
}
