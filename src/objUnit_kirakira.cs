/*
 * Shows a sparkle on a map object and lets the player collect a facility item from it. Initialize
 * starts a coroutine that loads the shine particle and then loops while the unit is enabled. Each
 * pass waits a random interval that is stretched by the globe's LOD level. Once the map reports
 * production complete, it replays the shine at a size taken from the visible LOD model or from a
 * scale table. touchReaction sends the item request, and m_isCommReady blocks further taps until
 * CBTakeItem answers and places the item beside the object. When the unit is disabled, the
 * coroutine destroys the effect, unloads the asset and calls Dead.
 */
using UnityEngine;
using System.Collections;

/// <summary>
/// MAP上のきらきらオブジェクト.
/// </summary>
public class objUnit_kirakira : objUnitExtension
{
	private bool m_touch;
	/// <summary>
	/// Cleared when the item request is sent and set again in CBTakeItem, so a second tap cannot
	/// start another request while one is outstanding.
	/// </summary>
	private bool m_isCommReady = true;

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
		ExternalRequest shineFile = SingletonMonoBehaviour<ExternalMng>.instance.LoadAsset("object_system/effect/ef_point_shine.unity3d", "ef_point_shine", typeof(GameObject), 40, eLOAD_PATH.APP_LOCAL);
		while (shineFile.IsLoading()) { yield return null; }
		// shineFile.asset is still read below, and shineFile is passed to Unload when the loop
		// ends, so the request must be kept until then.
		SingletonMonoBehaviour<ExternalMng>.instance.ReleaseAssetBundle(shineFile);
		Vector3 pos = ((GameObject)shineFile.asset).transform.localPosition;
		ParticleController shineCtrl = ParticleController.Create((GameObject)shineFile.asset, this.transform, 35.0f, ParticleController.Type.Normal, ParticleController.DestroyType.None, pos);
		if (shineCtrl != null)
		{
			shineCtrl.Init(9);
			shineCtrl.size = 2.0f;
		}

		objKind kind = m_unit.GetKind();
		entityObjScale objScale = null;
		if (!string.IsNullOrEmpty(kind.lodScale[0]))
		{
			objScale = SingletonMonoBehaviour<dbObjScale>.instance.Get(kind.lodScale[0]);
		}
		// When both LOD scale keys are set, the second entry replaces the first.
		if (!string.IsNullOrEmpty(kind.lodScale[1]))
		{
			objScale = SingletonMonoBehaviour<dbObjScale>.instance.Get(kind.lodScale[1]);
		}

		float sizeRate;
		if (objScale != null)
		{
			// This works out to disMax / disMin. For example, disMin 100 and disMax 300 give 1 +
			// (3 - 1) = 3, so the shine is drawn three times larger when no display model is
			// found.
			sizeRate = 1.0f + (objScale.disMax / objScale.disMin - 1.0f);
		} else {
			sizeRate = 1.0f;
		}
		while (isEnable())
		{
			while (IsRestriction()) { yield return null; }
			float waitSecond = Random.Range(1.0f, 1.5f);
			while (!m_touch && isEnable() && 0.0f < waitSecond)
			{
				float waitScale;
				// Lower LOD levels stretch the real wait: at level 4 one second uses one unit of
				// the 1 to 1.5 budget, and at level 1 it uses 0.4 units, so the shine repeats less
				// often.
				switch (SingletonMonoBehaviour<earthUI>.instance.GetLodLevel())
				{
				case 4:
					waitScale = 1.0f;
					break;
				case 3:
					waitScale = 1.5f;
					break;
				case 2:
					waitScale = 2.0f;
					break;
				case 1:
					waitScale = 2.5f;
					break;
				default:
					waitScale = 3.0f;
					break;
				}
				if (m_unit.m_label != null)
				{
					m_unit.m_label.UpdateProduceIcon();
				}

				// Waits in one-second steps so the label icon refreshes about once a second. For
				// example, budget 1.2 at level 2 (scale 2) gives 1 s, then 1 s, leaving 0.2, then
				// a final 0.4 s, 2.4 s in all.
				if (1.0f / waitScale <= waitSecond)
				{
					yield return new WaitForSeconds(1.0f);
					waitSecond -= 1.0f / waitScale;
				} else {
					yield return new WaitForSeconds(waitSecond * waitScale);
					waitSecond = 0.0f;
				}
			}
			if (isEnable() && m_map.IsProductionComplete())
			{
				//カウント完了.
				if (m_unit.m_label != null)
				{
					m_unit.m_label.UpdateProduceIcon();
				}
				// If the restriction has come back during the wait, the shine is skipped and the
				// outer loop blocks again at the restriction check.
				if (IsRestriction()) { continue; }
				if (shineCtrl != null)
				{
					shineCtrl.Stop();
					GameObject dispObj = GetDispObject();
					float size = 2.0f;
					if (dispObj != null)
					{
						// The active LOD model's x scale is preferred, so the shine follows the
						// model's current size.
						size *= dispObj.transform.localScale.x;
					} else {
						size *= sizeRate;
					}
					shineCtrl.size = size;
					shineCtrl.Play(-1);
				}
			} else {
				//画面から消えるまで待つ.
				if (m_unit.m_label != null)
				{
					m_unit.m_label.UpdateProduceIcon();
				}
				// While production is not complete, yields one frame and restarts the cycle.
				yield return new WaitForEndOfFrame();
			}
		}
		if (shineCtrl != null)
		{
			shineCtrl.MyDestroy();
		}
		SingletonMonoBehaviour<ExternalMng>.instance.Unload(shineFile);
		Dead();
	}

	/// <summary>
	/// 描画モデル取得.
	/// </summary>
	private GameObject GetDispObject()
	{
		GameObject ret = null;
		GameObject[] lodObjects = m_unit.GetLodObjArr();
		if (lodObjects != null)
		{
			if (1 < lodObjects.Length)
			{
				int size = lodObjects.Length;
				for(int i=0; i<size; i++)
				{
					if (lodObjects[i] != null && lodObjects[i].activeSelf)
					{
						ret = lodObjects[i];
					}
				}
			} else {
				ret = lodObjects[0];
			}
		}
		return ret;
	}

	/// <summary>
	/// キラキラにタッチしたとき.
	/// </summary>
	override public void touchReaction()
	{
		// A tap starts the item request only after production completes, outside the restriction,
		// and with no request pending.
		if (!m_touch && m_map.IsProductionComplete() && !IsRestriction() && m_isCommReady)
		{
			SingletonMonoBehaviour<SoundMng>.instance.PlaySE("BUILD_ITEM_SPAWN");
			FacilityItem();
			SingletonMonoBehaviour<ScenarioMng>.instance.CallTrigger(Scenario.TRIGGER_TYPE.UI_TAP, "ITEM_KIRAKIRA");
		}
	}

	/// <summary>
	/// 施設アイテムGET.
	/// </summary>
	private void FacilityItem()
	{
		SingletonMonoBehaviour<SoundMng>.instance.PlayJingle("jingleTOUCH_KIRAKIRA");
		m_isCommReady = false;
		SingletonMonoBehaviour<SessionMng>.instance.FieldGetFacilityItem(new CBCommData(CBTakeItem), m_map.id);
	}

	/// <summary>
	/// きらきらタッチの制限チェック.
	/// </summary>
	public bool IsRestriction()
	{
		// Restricted only when the KiraItem unlock is missing and param_i1 is zero; either
		// condition alone lifts the restriction.
		return (!SingletonMonoBehaviour<ScenarioMng>.instance.IsUnlock(eUnlock.KiraItem)) && (m_map.param_i1 == 0);
	}

	/// <summary>
	/// 施設アイテム入手通信のコールバック.
	/// </summary>
	private void CBTakeItem(CommData data)
	{
		// Reopened before parsing, so taps work again even if the response yields no item.
		m_isCommReady = true;
		infoItem itemInfo = SessionUtil.JsonToFieldGetFacilityItem(data);
		if (itemInfo != null)
		{
			if (itemInfo.mItem != null)
			{
				string itemId = itemInfo.mItem.id;
				int itemCnt = itemInfo.num;

				Vector3 pos = new Vector3();
				pos.x = m_map.pos.x;
				pos.y = m_map.pos.y;
				// The item is placed 5 units further along z than the object.
				pos.z = m_map.pos.z + 5.0f;
				m_map.FindID = SingletonMonoBehaviour<objMng>.instance.PutItem(m_map, pos, itemId, itemCnt, 0, Mathf.PI, 0.1f, null, 0);
				// Passes lastAvailableDt from the response to the map through SetProduce.
				m_map.SetProduce(itemInfo.lastAvailableDt);
			}
		}
	}
}
