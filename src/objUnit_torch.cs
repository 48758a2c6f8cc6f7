/*
 * Attaches a torch fire effect loaded from the kind's asset path and keeps its display in step
 * with isDisp while the unit is enabled. The coroutine waits until IsLoaded reports the asset
 * ready, then calls Disp every frame with the current display state and no rotation. On disable it
 * calls Disp with false and a null asset, unloads the request and calls Dead.
 */
using UnityEngine;
using System.Collections;

// 松明の炎エフェクトを追加する処理.
public class objUnit_torch : objUnitExtension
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
	public IEnumerator CoroutineUpdate()
	{
		ExternalRequest effectFile = null;
		GameObject effectObj = null;
		bool effectDisp = false;
		effectFile = SingletonMonoBehaviour<ExternalMng>.instance.LoadAsset(
			m_kind.path + "sh_ef_torch_fire.unity3d",
			"sh_ef_torch_fire",
			typeof(GameObject),
			30,
			eLOAD_PATH.APP_LOCAL
			);
		while (!effectFile.IsLoaded()) { yield return null; }
		SingletonMonoBehaviour<ExternalMng>.instance.ReleaseAssetBundle(effectFile);
		//エフェクトの回転するかどうかのフラグ
		const bool EFFECT_IS_ROTATE = false;
		while (isEnable())
		{
			// Called every frame, so the effect shows and hides as isDisp changes.
			Disp(ref effectObj, ref effectDisp, isDisp(), effectFile.asset, EFFECT_IS_ROTATE);

			yield return null;
		}
		Disp(ref effectObj, ref effectDisp, false, null, EFFECT_IS_ROTATE);

		SingletonMonoBehaviour<ExternalMng>.instance.Unload(effectFile);
		Dead();
	}

}
