/*
 * Plays a one-shot staged effect on a map object. Play builds a PEffect and hands it to a
 * coroutine that loads the prefab, spawns and plays it, optionally plays a sound effect, then
 * waits and unloads it. Process defines the load, run and unload lifecycle: Load_Wrap must finish
 * before Run uses the loaded asset, and Unload_Wrap releases it. PEffect finds the parent object
 * by map ID, waiting each frame until the object manager returns it. It then places the particle
 * controller under that object's root or under its first LOD object.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Earth
{
	namespace Obj
	{
		public class Effect
		{
			/// <summary>
			/// 演出に使うエフェクトの再生
			/// いつマップを消すか解らない場合、手動で消してください
			/// </summary>
			/// <param name="useLabelOffset">マップデータのラベルのオフセットを使うかどうか</param>
			/// <param name="isDispChild">基点を子供にするかどうか</param>
			public static void Play(string mapId, string assetBundleName, string assetName, bool useLabelOffset, bool isDispChild, int priority, float rotY, string soundId, float destroyWait)
			{
				// No parent-ID source is passed, so the effect attaches to the object for mapId.
				// The only rotation is rotY around the Y axis, and the extra position offset is
				// zero.
				CoroutineMng.Start(PlayEffect(mapId,
					new PEffect(mapId, null,
					assetBundleName, assetName, useLabelOffset, isDispChild,
					priority, Vector3.zero, new Vector3(0, rotY, 0)),
					soundId, destroyWait
				));
			}

			private static IEnumerator PlayEffect(string mapId, PEffect effect, string soundId, float destroyWait)
			{
				yield return CoroutineMng.Start(effect.Load_Wrap());
				yield return CoroutineMng.Start(effect.Run());

				if (!string.IsNullOrEmpty(soundId))
				{
					SingletonMonoBehaviour<SoundMng>.instance.PlaySE(soundId, -1f, -1f);
				}

				// A positive destroyWait is a fixed lifetime in seconds. Zero or a negative value
				// keeps the effect until the object for mapId is gone, checked every 5 seconds, so
				// removal can lag by up to 5 seconds.
				if (destroyWait > 0)
				{
					yield return new WaitForSeconds(destroyWait);
				}
				else
				{
					// mapId から オブジェクト検索
					while (true)
					{
						objUnit unit = SingletonMonoBehaviour<objMng>.instance.GetUnit(mapId);
						if (unit == null) break;
						yield return new WaitForSeconds(5);
					}
				}

				effect.Unload_Wrap();
			}

			public abstract class Process
			{
				/// <summary>
				/// Set only after Load completes, so Unload_Wrap skips Unload for a load that never
				/// finished.
				/// </summary>
				protected bool isLoaded;
				protected string mapId;

				public Process(string mapId)
				{
					this.mapId = mapId;
				}

				virtual public bool IsLoaded()
				{
					return isLoaded;
				}

				virtual public IEnumerator Run()
				{
					yield return 0;
				}

				virtual public void Stop() { }

				virtual public void Disp(bool enable) { }

				public IEnumerator Load_Wrap()
				{
					yield return CoroutineMng.Start(Load());
					isLoaded = true;
				}

				virtual public void Unload_Wrap()
				{
					if (isLoaded) Unload();
					isLoaded = false;
				}

				protected abstract IEnumerator Load();
				protected abstract void Unload();
			}

			public class PEffect : Process
			{
				WritableParam<string> wpParentMapId;
				string assetBundleName;
				string assetName;
				ExternalRequest fileEffect;
				ParticleController ctrl;
				int priority;
				Vector3 localPos;
				Vector3 localEuler;
				bool useLabelOffset;
				bool isDispChild;

				public PEffect(string mapId, WritableParam<string> wpParentMapId,
					string assetBundleName, string assetName,
					bool useLabelOffset, bool isDispChild,
					int priority, Vector3 localPos, Vector3 localEuler)
					: base(mapId)
				{
					this.wpParentMapId = wpParentMapId;
					this.assetBundleName = assetBundleName;
					this.assetName = assetName;
					this.useLabelOffset = useLabelOffset;
					this.isDispChild = isDispChild;
					this.priority = priority;
					this.localPos = localPos;
					this.localEuler = localEuler;
				}

				protected override IEnumerator Load()
				{
					// Polled once per frame until the request reports loaded. The asset stays in
					// fileEffect for Run and is handed to ExternalMng.Unload in Unload.
					fileEffect = SingletonMonoBehaviour<ExternalMng>.instance.LoadAsset(assetBundleName, assetName, typeof(GameObject), 20, eLOAD_PATH.eLOAD_PATH_NONE);
					while (!fileEffect.IsLoaded())
					{
						yield return null;
					}
					SingletonMonoBehaviour<ExternalMng>.instance.ReleaseAssetBundle(fileEffect);
				}

				public override IEnumerator Run()
				{
					string tempMapId = mapId;
					// When a parent-ID source is given, its current value replaces this process's
					// own mapId.
					if (wpParentMapId != null) tempMapId = wpParentMapId.Get();

					float labelOffset = 0f;
					// The height offset comes from the kind of the map entry and stays 0 if either
					// lookup returns null.
					if (useLabelOffset)
					{
						objMap map = SingletonMonoBehaviour<dbObjMap>.instance.Get(tempMapId);
						if (map != null)
						{
							var kind = SingletonMonoBehaviour<dbObjKind>.instance.Get(map.kind);
							if (kind != null)
							{
								labelOffset = kind.labeloffset;
							}
						}
					}

					// The controller is created only on the first Run; later calls just play it
					// again.
					if (ctrl == null)
					{
						objUnit unit = null;
						if (!string.IsNullOrEmpty(tempMapId))
						{
							while ((unit = SingletonMonoBehaviour<objMng>.instance.GetUnit(tempMapId)) == null)
							{
								yield return null;
							}
						}

						Transform parentTransform = null;
						if (unit != null)
						{
							// Retried once a second. With isDispChild set and no non-null LOD
							// object, this keeps waiting.
							while ((parentTransform = GetParentTransform(unit, isDispChild)) == null)
							{
								yield return new WaitForSeconds(1);
							}
						}

						Quaternion offsetRot;
						if (localEuler != Vector3.zero)
						{
							offsetRot = Quaternion.Euler(localEuler);
						}
						else
						{
							offsetRot = Quaternion.identity;
						}

						// The final position is the prefab's own local position plus localPos,
						// raised by labelOffset. A prefab at (0,1,0) with zero localPos and a
						// label offset of 2 spawns at (0,3,0).
						Vector3 pos = ((GameObject)fileEffect.asset).transform.localPosition;
						pos += localPos;

						ctrl = ParticleController.Create((GameObject)fileEffect.asset,
							parentTransform, 5f, ParticleController.Type.WorldScaleY,
							ParticleController.DestroyType.Default, pos + new Vector3(0, labelOffset, 0),
							offsetRot);
					}

					ctrl.Play(priority);
				}

				public override void Stop()
				{
					if (ctrl != null)
					{
						ctrl.Stop();
					}
				}

				public override void Disp(bool enable)
				{
					if (ctrl != null)
					{
						ctrl.gameObject.SetActive(enable);
					}
				}

				protected override void Unload()
				{
					if (ctrl != null)
					{
						ctrl.MyDestroy();
						ctrl = null;
					}

					SingletonMonoBehaviour<ExternalMng>.instance.Unload(fileEffect);
					fileEffect = null;
				}

				/// <summary>
				/// Returns the first non-null LOD object's transform when isDispChild is set,
				/// otherwise the unit's root transform. A null result means there is no usable
				/// parent yet, so Run retries.
				/// </summary>
				private Transform GetParentTransform(objUnit unit, bool isDispChild)
				{
					if (unit == null) return null;

					if (isDispChild)
					{
						GameObject[] lodObjArr = unit.GetLodObjArr();
						if (lodObjArr != null)
						{
							int i = 0, lodCount = lodObjArr.Length;
							while (i < lodCount)
							{
								GameObject lodObj = lodObjArr[i];
								if (lodObj != null)
								{
									return lodObj.transform;
								}
								i++;
							}
						}
						return null;
					}
					else
					{
						return unit.transform;
					}
				}
			}

		}
	}
}
