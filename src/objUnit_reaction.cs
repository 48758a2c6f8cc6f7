/*
 * Plays an attack animation on the model each time it is tapped, once its map entry reaches
 * discovery 6. touchReaction only sets m_touch. The coroutine consumes that flag and retries the
 * StartAttack trigger each frame until it is accepted, then calls Dead when the unit is disabled.
 */
using UnityEngine;
using System.Collections;

/// <summary>
/// サメに表示されるリアクションエフェクトの処理.
/// </summary>
public class objUnit_reaction : objUnitExtension
{
	bool m_touch;

	/// <summary>
	/// 初期化.
	/// </summary>
	override public void Initialize(objUnit p_unit, objKind p_kind, objMap p_map)
	{
		base.Initialize(p_unit, p_kind, p_map);
		StartCoroutine(CoroutineUpdate());
	}

	private IEnumerator CoroutineUpdate()
	{
		while (m_map.discovery != 6)
		{
			yield return null;
			if (!isEnable())
			{
				Dead();
				yield break;
			}
		}

		objModel model = null;
		model = GetComponent<objModel>();
		while (isEnable())
		{
			while (isEnable() && !m_touch)
			{
				yield return null;
			}
			// Cleared before the animation, so a tap during the retries queues another attack
			// afterwards.
			m_touch = false;

			//サメをタッチした際の処理
           	if(model != null)
            {
				while (!model.AnimationTrigger("StartAttack"))
				{
					yield return null;
				}
			}
		}
		Dead();
    }

	/// <summary>
	/// サメにタッチしたとき.
	/// </summary>
	override public void touchReaction()
	{
		//サメをタッチしました
		if (!m_touch)
		{
			m_touch = true;
		}
	}
}
