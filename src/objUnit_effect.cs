/*
 * Plays a looping particle effect taken from the unit's LOD model and fades it out once the unit
 * is disabled. PreCache builds the controller array. The coroutine waits for that array, then
 * waits while the unit stays enabled. It then fades every controller's material color to
 * transparent over fadeTime, stops the controllers and marks the unit dead.
 */
using Earth;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class objUnit_effect : objUnitExtension
{
	private ParticleController[] ptclCtrlArr;

	private float fadeTimer;

	private float fadeTime = 1f;

	public override void Initialize(objUnit p_unit, objKind p_kind, objMap p_map)
	{
		base.Initialize(p_unit, p_kind, p_map);
		base.StartCoroutine(this.CoroutineUpdate());
	}

	public override bool PreCache()
	{
		GameObject[] lodObjArr = this.m_unit.GetLodObjArr();
		if (lodObjArr != null)
		{
			List<ParticleController> list = new List<ParticleController>();
			int i = 0;
			int lodCount = lodObjArr.Length;
			while (i < lodCount)
			{
				GameObject lodObj = lodObjArr[i];
				if (!(lodObj == null))
				{
					// Only the first LOD object with any objAnimEvent in its children is used, so
					// at most one controller is created. Its z offset comes from that LOD's scale
					// entry, or negative infinity if there is none.
					objAnimEvent[] animEvents = lodObj.GetComponentsInChildren<objAnimEvent>(true);
					if (animEvents != null && animEvents.Length > 0)
					{
						entityObjScale objScale = SingletonMonoBehaviour<dbObjScale>.instance.Get(this.m_kind.lodScale[i]);
						float zOffset = float.NegativeInfinity;
						if (objScale != null)
						{
							zOffset = objScale.zoffsetMax;
						}
						ParticleController particleController = ParticleController.Create(animEvents[0].gameObject, base.transform, zOffset, ParticleController.Type.Normal, ParticleController.DestroyType.Default, lodObj.transform.localPosition, lodObj.transform.localRotation);
						particleController.Play(-1);
						list.Add(particleController);
						break;
					}
				}
				i++;
			}
			// Returns true whenever the LOD array exists, even if no controller was made; an empty
			// array then skips the fade.
			this.ptclCtrlArr = list.ToArray();
			return true;
		}
		return false;
	}

	public IEnumerator CoroutineUpdate()
	{
		// If the unit is disabled before PreCache runs, the array stays null and the fade is
		// skipped.
		while (this.ptclCtrlArr == null)
		{
			if (!this.isEnable())
			{
				break;
			}
			yield return null;
		}
		while (this.isEnable())
		{
			yield return null;
		}
		if (this.ptclCtrlArr != null && this.ptclCtrlArr.Length > 0)
		{
			int maxCount = this.ptclCtrlArr.Length;
			while (true)
			{
				this.fadeTimer += Time.deltaTime;
				// Alpha falls linearly from 1. With fadeTime 1, after 0.25 s of frames alpha is
				// 0.75. It is clamped to 0 and applied once at 0 before the loop exits.
				float alpha = (this.fadeTime - this.fadeTimer) / this.fadeTime;
				if (alpha < 0f)
				{
					alpha = 0f;
				}
				this.SetMaterialColor(new Color(1f, 1f, 1f, alpha));
				if (alpha <= 0f)
				{
					break;
				}
				yield return null;
			}
			int i = 0;
			while (i < maxCount)
			{
				ParticleController ctrl = this.ptclCtrlArr[i];
				if (ctrl != null)
				{
					ctrl.Stop();
				}
				i++;
			}
		}
		base.Dead();
		yield break;
	}

	private void SetMaterialColor(Color col)
	{
		int i = 0;
		int ctrlCount = this.ptclCtrlArr.Length;
		while (i < ctrlCount)
		{
			ParticleController particleController = this.ptclCtrlArr[i];
			if (!(particleController == null))
			{
				Material[] materials = particleController.GetMaterials();
				if (materials != null)
				{
					int j = 0;
					int materialCount = materials.Length;
					while (j < materialCount)
					{
						materials[j].SetColor("_Color", col);
						j++;
					}
				}
			}
			i++;
		}
	}
}
