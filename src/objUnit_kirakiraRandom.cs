/*
 * Shows a sparkle that the player can pick up once, after a quest named in the variable table is
 * complete. Initialize runs only while m_initialized is false and starts a coroutine that loads
 * the particle. The coroutine pauses while Switcher is not in Field mode, then replays the effect
 * every short random interval at a size from GetScale, which follows camera distance and tilt.
 * touchReaction takes a lock from objMng, marks the entry taken, and either builds a tutorial item
 * locally or asks the server. CBTakeItem opens the found-item UI and places the item when that UI
 * closes. After the tap ends the loop, the coroutine waits for that flow to finish, releases the
 * lock and calls Dead.
 */
using UnityEngine;
using System.Collections;

public class objUnit_kirakiraRandom : objUnitExtension
{
	private bool m_touch;
	private bool m_isCommReady;
	/// <summary>
	/// Filled by objMng.LockKirakira on a tap; a nonzero value is handed back through
	/// UnlockKirakira before the unit dies.
	/// </summary>
	private	uint m_lock;
	/// <summary>
	/// Stops a second Initialize from starting another coroutine; cleared just before Dead.
	/// </summary>
	private bool m_initialized;

	/// <summary>
	/// 初期化.
	/// </summary>
	override public void Initialize(objUnit p_unit, objKind p_kind, objMap p_map)
	{
		if (m_initialized == false)
		{
			base.Initialize(p_unit, p_kind, p_map);
			m_touch = false;
			m_isCommReady = true;
			m_lock = 0;
			m_initialized = true;
			StartCoroutine(CoroutineUpdate());
		}
	}

	private IEnumerator CoroutineUpdate()
	{
		ExternalRequest shineFile = SingletonMonoBehaviour<ExternalMng>.instance.LoadAsset("object_system/effect/ef_kirakira.unity3d", "ef_kirakira", typeof(GameObject), 40, eLOAD_PATH.APP_LOCAL);
		while (shineFile.IsLoading()) { yield return null; }
		SingletonMonoBehaviour<ExternalMng>.instance.ReleaseAssetBundle(shineFile);
		Vector3 pos = ((GameObject)shineFile.asset).transform.localPosition;
		ParticleController shineCtrl = ParticleController.Create((GameObject)shineFile.asset, this.transform, 100.0f, ParticleController.Type.Normal, ParticleController.DestroyType.None, pos);
		if (shineCtrl != null)
		{
			shineCtrl.Init(9);
			shineCtrl.size = 2.0f;
		}
		entityObjScale scale = SingletonMonoBehaviour<dbObjScale>.instance.Get("kirakira");
		// m_touch is set by the first accepted tap, which ends this loop after the current wait.
		while (isEnable() && m_touch == false)
		{
			while (isEnable() && SingletonMonoBehaviour<Switcher>.instance.nowMode != Switcher.Mode.Field)
			{
				yield return null;
			}
			if (isEnable())
			{
				// The wait budget of about 0.49 to 0.7 is used up in 0.05-second steps, so
				// GetScale can retune the size as the camera moves.
				float waitSecond = Random.Range(0.48999998f, 0.7f);
				while (m_touch == false && isEnable() && 0.0f < waitSecond)
				{
					float waitScale;
					switch (SingletonMonoBehaviour<earthUI>.instance.GetLodLevel())
					{
					case 4:
						waitScale = 1.0f;
						break;
					case 3:
						waitScale = 1.2f;
						break;
					case 2:
						waitScale = 1.4f;
						break;
					case 1:
						waitScale = 1.6f;
						break;
					default:
						waitScale = 1.8f;
						break;
					}
					if (shineCtrl != null)
					{
						shineCtrl.size = GetScale(scale);
					}
					// For example, budget 0.5 at LOD level 1 (scale 1.6): each 0.05 s step uses
					// 0.03125, so the whole cycle takes 0.5 × 1.6 = 0.8 s.
					if (0.05f / waitScale <= waitSecond)
					{
						yield return new WaitForSeconds(0.05f);
						waitSecond -= 0.05f / waitScale;
					} else {
						yield return new WaitForSeconds(waitSecond * waitScale);
						waitSecond = 0.0f;
					}
				}
			}
			if (isEnable() && shineCtrl != null)
			{
				shineCtrl.Stop();
				shineCtrl.size = GetScale(scale);
				shineCtrl.Play(-1);
			}
		}
		if (shineCtrl != null)
		{
			shineCtrl.MyDestroy();
		}
		SingletonMonoBehaviour<ExternalMng>.instance.Unload(shineFile);
		// touchReaction clears m_isCommReady, and it is set again only after the found-item UI
		// closes or no item comes back, so Dead waits until then.
		while (!m_isCommReady)
		{
			yield return null;
		}
		if (0 < m_lock)
		{
			SingletonMonoBehaviour<objMng>.instance.UnlockKirakira(m_lock);
		}
		m_initialized = false;
		Dead();
	}

	/// <summary>
	/// スケール計算.
	/// </summary>
	private float GetScale(entityObjScale scale)
	{
		float ret = 1.0f;
		// Blends between the level limits (disMin/disMax) and the overhead limits
		// (disMinH/disMaxH) by camera tilt. From 0 to 68 degrees, objMng's m_angleParam weights
		// them; at 68 or more, the overhead limits and the unit's m_distance are used outright.
		float min = scale.disMin;
		float max = scale.disMax;
		float v = m_unit.m_distance;
		float camM = base.m_unit.m_objCamera.transform.localPosition.z;
		float camP = camM;
		float camRotaX = SingletonMonoBehaviour<objMng>.instance.m_camTrans2.parent.localEulerAngles.x;
		float rateH = 1.0f;
		float angleMin = 0.0f;
		float angleMax = 68.0f;

		if (camRotaX < angleMin)
		{
		} else if (camRotaX < angleMax) {
			rateH = SingletonMonoBehaviour<objMng>.instance.m_angleParam;
			// With m_angleParam 1, camP stays at the camera z; with 0.5, it lands halfway between
			// the camera z and m_distance.
			camP = camM + ((v - camM) * (1.0f - rateH));
			min += (scale.disMinH - min) * (1.0f - rateH);
			max += (scale.disMaxH - max) * (1.0f - rateH);
		} else {
			rateH = 0.0f;
			camP = v;
			min = scale.disMinH;
			max = scale.disMaxH;
		}

		if (camP < min)
		{
			ret = 1.0f;
		}
		else if (camP < max)
		{
			// A linear ramp from 1 at min to max/min at max. For example, min 10, max 30 and camP
			// 20 give 1 + 2 × 10/20 = 2.
			ret = 1.0f + ((max / min) - 1.0f) * (camP - min) / (max - min);
		}
		else
		{
			ret = 1.0f + ((max / min) - 1.0f);
		}
		return ret;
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
	/// きらきらにタッチしたとき.
	/// </summary>
	override public void touchReaction()
	{
		// Taps are ignored until the quest whose id is stored under KIRAKIRA_ENABLE_QUESTID
		// reaches COMPLETE.
		if (Glue.Quest.GetProgress(SingletonMonoBehaviour<dbVariableMast>.instance.GetString("KIRAKIRA_ENABLE_QUESTID")) < (int)eQUEST_PROGRESS.COMPLETE)
		{
			return;
		}

		// The tap proceeds only when objMng.LockKirakira returns true; that call also writes
		// m_lock, which the coroutine hands back to UnlockKirakira.
		if (m_touch == false && m_isCommReady == true && SingletonMonoBehaviour<objMng>.instance.LockKirakira(ref m_lock) == true)
		{
			SingletonMonoBehaviour<SoundMng>.instance.PlaySE("BUILD_ITEM_SPAWN");
			SingletonMonoBehaviour<SoundMng>.instance.PlayJingle("jingleTOUCH_KIRAKIRA");
			m_isCommReady = false;
			SingletonMonoBehaviour<dbKirakiraMast>.instance.Take(m_map.id);
			Earth.KirakiraUI.FindItem.FadeOut();
			// Without the DISTRIBUTE_KIRAKIRA flag, no request is sent and CBTakeItem builds the
			// item itself from the variable table.
			if (SingletonMonoBehaviour<dbUser>.instance.userFlags.Get(eFLAGID.DISTRIBUTE_KIRAKIRA) == false)
			{
				CBTakeItem(null);
			} else {
				SingletonMonoBehaviour<SessionMng>.instance.KirakiraPickup(new CBCommData(CBTakeItem), m_map.id);
			}
			// Setting m_touch ends the coroutine loop, which then waits on m_isCommReady.
			m_touch = true;
		}
	}

	/// <summary>
	/// きらきらアイテムゲットした.
	/// </summary>
	private void CBTakeItem(CommData data)
	{
		SessionUtil.commKirakiraItem itemInfo = null;
		// This flag check mirrors the one in touchReaction, so the null data passed there is never
		// parsed.
		if (SingletonMonoBehaviour<dbUser>.instance.userFlags.Get(eFLAGID.DISTRIBUTE_KIRAKIRA) == false)
		{
			itemInfo = new SessionUtil.commKirakiraItem();
			itemInfo.itemId = SingletonMonoBehaviour<dbVariableMast>.instance.GetString("TUTORIAL_3_ADD_ID_CNT");
			itemInfo.itemCnt = SingletonMonoBehaviour<dbVariableMast>.instance.GetInt("TUTORIAL_3_ADD_ID_CNT");
			itemInfo.rare = 1;
		}
		else
		{
			if (data != null)
			{
				itemInfo = SessionUtil.JsonToKirakiraPickup(data);
			}
		}
		if (itemInfo != null)
		{
			Earth.KirakiraUI.FindItem.Open (new Earth.KirakiraUI.FindItem.Property (itemInfo) {
				scatterOnMap = true,
				onCloseUIAction = delegate() {
					Vector3 pos = new Vector3();
					pos.x = m_map.pos.x;
					pos.y = m_map.pos.y;
					pos.z = m_map.pos.z + 5.0f;
					m_map.FindID = SingletonMonoBehaviour<objMng>.instance.PutItem(m_map, pos, itemInfo.itemId, (int)itemInfo.itemCnt, 0, Mathf.PI, 0.1f, null, 0);
					// Reopened only once the item is on the map, which releases the coroutine's
					// final wait.
					m_isCommReady = true;
				}
			});
		} else {
			m_isCommReady = true;
		}

		SingletonMonoBehaviour<Scene>.instance.SubKirakira();

		// Without DISTRIBUTE_KIRAKIRA, the scene's sparkle updating is also switched off after
		// this pickup.
		if (SingletonMonoBehaviour<dbUser>.instance.userFlags.Get(eFLAGID.DISTRIBUTE_KIRAKIRA) == false)
		{
			SingletonMonoBehaviour<Scene>.instance.DisableKirakiraUpdate();
		}
	}
}
