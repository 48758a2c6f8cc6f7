/*
 * Adds wake effects to a ship and switches between idle and moving states by watching its map
 * position. Once discovery reaches 2, 5 or 6, it picks idle and moving effect assets from the map
 * id. Each frame it compares the position with the one from the frame before. No change means idle
 * scale, the start_idring trigger and the idle effect; any change sets absolute and switches to
 * move scale, start_move and the moving effect. On disable, both effects are hidden, the assets
 * unloaded and Dead called.
 */
using UnityEngine;
using System.Collections;

/// <summary>
/// 船に波エフェクトを追加する処理.
/// </summary>
public class objUnit_ship : objUnitExtension
{
	/// <summary>
	/// 初期化.
	/// </summary>
	override public void Initialize(objUnit p_unit, objKind p_kind, objMap p_map)
	{
		base.Initialize(p_unit, p_kind, p_map);
		StartCoroutine(CoroutineUpdate());
	}

	/// <summary>
	/// メインループ.
	/// </summary>
	private IEnumerator CoroutineUpdate()
	{
		// A unit disabled while waiting ends the coroutine before any asset is loaded.
		while (m_map.discovery != 5 && m_map.discovery != 6 && m_map.discovery != 2)
		{
			yield return null;
			if (!isEnable())
			{
				Dead();
				yield break;
			}
		}

		ExternalRequest waveIdlFile = null;
		GameObject waveIdlObj = null;
		bool waveIdlDisp = false;

		ExternalRequest waveMovFile = null;
		GameObject waveMovObj = null;
		bool waveMovDisp = false;

		objUnit unit = null;

		entityObjScale scaleIdl = SingletonMonoBehaviour<dbObjScale>.instance.Get(m_map.wObjKind.lodScale[0]);
		entityObjScale scaleMov = SingletonMonoBehaviour<dbObjScale>.instance.Get("avatar_ship");
		objModel model = null;
		Vector3 nwhPrev = default(Vector3);

		//船の種類別に波のエフェクトを設定
		if (m_map.id.Contains("Ship01") == true)
		{
			waveIdlFile = SingletonMonoBehaviour<ExternalMng>.instance.LoadAsset("object_map/Ship01/ef_Ship01_IDL001.unity3d", "ef_Ship01_IDL001", typeof(GameObject), 40, eLOAD_PATH.APP_LOCAL);
			waveMovFile = SingletonMonoBehaviour<ExternalMng>.instance.LoadAsset("object_map/Ship01/ef_Ship01_MOV001.unity3d", "ef_Ship01_MOV001", typeof(GameObject), 40, eLOAD_PATH.APP_LOCAL);
		} else if (m_map.id.Contains("Ship04") == true || m_map.id.Contains("Ship05") == true) {
			waveIdlFile = SingletonMonoBehaviour<ExternalMng>.instance.LoadAsset("object_map/Ship04/ef_Ship04_IDL001.unity3d", "ef_Ship04_IDL001", typeof(GameObject), 40, eLOAD_PATH.APP_LOCAL);
			waveMovFile = SingletonMonoBehaviour<ExternalMng>.instance.LoadAsset("object_map/Ship04/ef_Ship04_MOV001.unity3d", "ef_Ship04_MOV001", typeof(GameObject), 40, eLOAD_PATH.APP_LOCAL);
		}
		// Ids matching neither group load nothing, so the unit ends here without effects.
		if (waveIdlFile == null || waveMovFile == null)
		{
			Dead();
			yield break;
		}

		while (waveIdlFile.IsLoading()) { yield return null; }
		while (waveMovFile.IsLoading()) { yield return null; }
		SingletonMonoBehaviour<ExternalMng>.instance.ReleaseAssetBundle(waveIdlFile);
		SingletonMonoBehaviour<ExternalMng>.instance.ReleaseAssetBundle(waveMovFile);
		unit = GetComponent<objUnit>();
		model = GetComponent<objModel>();
		nwhPrev.x = m_map.pos.x;
		nwhPrev.y = m_map.pos.y;
		nwhPrev.z = m_map.pos.z;
		//エフェクトの回転するかどうかのフラグ
		bool effectIsRotate = true;

		while (isEnable())
		{
			// Movement below 0.00001 counts as standing still, and nwhPrev is refreshed every
			// frame, so each frame is compared with the one before.
			while (isEnable() && Vector3.Distance(m_map.pos, nwhPrev) < 0.00001f)
			{
				//静止中
				if (model != null)
				{
					unit.SetLodScale(0, scaleIdl);
					// The trigger is retried each frame until it is accepted or the unit is
					// disabled.
					while (isEnable() && !model.AnimationTrigger("start_idring"))
					{
						yield return null;
					}
					// The current state's effect follows unit.isDraw, while the other effect is
					// passed false.
					Disp(ref waveIdlObj, ref waveIdlDisp, unit.isDraw, waveIdlFile.asset, effectIsRotate);
					Disp(ref waveMovObj, ref waveMovDisp, false, waveMovFile.asset, effectIsRotate);
				}
				nwhPrev.x = m_map.pos.x;
				nwhPrev.y = m_map.pos.y;
				nwhPrev.z = m_map.pos.z;
				yield return null;
			}
			if (!isEnable()) {break;}

			// absolute stays true from the first movement until the coroutine ends.
			m_map.absolute = true;
			while (isEnable() && 0.00001f < Vector3.Distance(m_map.pos, nwhPrev))
			{
				//航行中
				if (model != null)
				{
					unit.SetLodScale(0, scaleMov);
					while (isEnable() && !model.AnimationTrigger("start_move"))
					{
						yield return null;
					}
					Disp(ref waveIdlObj, ref waveIdlDisp, false, waveIdlFile.asset, effectIsRotate);
					Disp(ref waveMovObj, ref waveMovDisp, unit.isDraw, waveMovFile.asset, effectIsRotate);
				}
				nwhPrev.x = m_map.pos.x;
				nwhPrev.y = m_map.pos.y;
				nwhPrev.z = m_map.pos.z;
				yield return null;
			}
			if (!isEnable()) { break; }
		}
		m_map.absolute = false;

		// Both effects get Disp with false and no asset before their requests are unloaded.
		Disp(ref waveIdlObj, ref waveIdlDisp, false, null, effectIsRotate);
		Disp(ref waveMovObj, ref waveMovDisp, false, null, effectIsRotate);

		SingletonMonoBehaviour<ExternalMng>.instance.Unload(waveIdlFile);
		SingletonMonoBehaviour<ExternalMng>.instance.Unload(waveMovFile);
		Dead();
	}
}
