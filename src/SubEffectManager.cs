using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 敵から使われるエフェクトの管理マネージャ
/// </summary>
public class SubEffectManager : MonoBehaviour {

	/// <summary>
	/// エフェクトの基準位置(entityEffect.basePos)。SelfBone は自分の nodeName の子に付ける
	/// </summary>
	public enum eTarget
	{
		SelfBone = 5,
	}

	// エフェクト情報
	Dictionary<string, ExternalRequest>	effectList = new Dictionary<string, ExternalRequest>();

	public SubEffectManager() {}

	/// <summary>
	/// 初期化
	/// </summary>
	public void Init() {
	}

	/// <summary>
	/// エフェクトをロード
	/// </summary>
	/// <param name="path"></param>
	/// <param name="id"></param>
	/// <param name="prio"></param>
	public void LoadFile(string path, string id, int prio=20) {
		// Ids are unique keys; an empty id or one already loaded is ignored, so the first path and
		// priority loaded win.
		if (String.IsNullOrEmpty(id)) return;
		if (effectList.ContainsKey(id)) return;
		ExternalRequest request = ExternalMng.instance.LoadAsset(path+id+".unity3d", id, typeof(GameObject), prio );
		effectList.Add(id, request);
	}

	/// <summary>
	/// すべてのアセットがロード済みか
	/// </summary>
	/// <returns>true:ロード済み</returns>
	public bool IsLoadedAll() {
		// True when the list is empty.
		bool isLoaded = true;
		foreach ( var effAsset in this.effectList ) {
			isLoaded &= effAsset.Value.IsLoaded();
		}

		return isLoaded;
	}

	/// <summary>
	/// エフェクトをロード（標準パス）
	/// </summary>
	/// <param name="id"></param>
	/// <param name="prio"></param>
	public void Load(string id, int prio=20) {
		LoadFile("object_system/BattleEffect/", id, prio);
	}

	/// <summary>
	/// エフェクトを再生
	/// </summary>
	/// <param name="id"></param>
	/// <param name="pos"></param>
	/// <param name="size"></param>
	/// <param name="target"></param>
	/// <param name="zOffset"></param>
	public ParticleController PlayEffect(string id, Vector3 pos, float size=1, Transform target=null, float zOffset=Single.NegativeInfinity) {
		// Returns null for an unknown id or one still loading, so callers must handle a skipped
		// effect.
		if (!effectList.ContainsKey(id)) return null;

		// ロード準備できていなかったら
		if (!effectList[id].IsLoaded()) return null;

		// With no target the effect is parented to this manager's transform.
		ParticleController ctrl = ParticleController.Create( (GameObject)effectList[id].asset, target?? this.transform, zOffset, ParticleController.Type.Normal, ParticleController.DestroyType.Default, pos );

		// 生成に失敗する場合.
		if ( ctrl == null ) {

			return null;
		}

		ctrl.Init(21);
		ctrl.size = size;
		ctrl.Play(-1);

		// エフェクトの再生速度調整
		AnimationUtil.SetSpeed(ctrl.gameObject);

		return ctrl;
	}

	/// <summary>
	/// すべてのエフェクトを解放する
	/// </summary>
	public void ReleaseAll() {
		foreach(string key in effectList.Keys) {
			ExternalMng.instance.Unload(effectList[key]);
		}
		// Requests are unloaded first and then forgotten, so a Load after this fetches the asset
		// again.
		effectList.Clear();
	}
}
