/*
 * Preloads the base screen's ground parts, fixed objects, per-plant assets, two UI objects and
 * four signboard sprites through ExternalMng, keeping each request under its asset name so other
 * code can fetch it with GetRequest. SceneMain issues every load in one pass and yields once.
 * ReleaseAssetBundle is then polled until no request is still loading; it then releases the
 * bundles once, runs GC and sets isInit. FinalizeScene unloads each request, object and sprite,
 * then nulls both collections.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class BasePreLoad : euiScene
{
	/// <summary>
	/// Keyed by asset name, and for the ground by base_ALL plus a part suffix; a second load under
	/// the same key replaces the stored request.
	/// </summary>
	Dictionary<string, ExternalRequest> requestList = new Dictionary<string, ExternalRequest>();
	List<nguiObject> objList = new List<nguiObject>();
	/// <summary>
	/// Set by the first ReleaseAssetBundle call that finds no request loading, so the release and
	/// the GC run only once.
	/// </summary>
	bool releaseAssetBundle = false;

	public int DbgBaseSizeMax = -1;

	protected override void FinalizeScene()
	{
		if(requestList != null){
			foreach (var value in requestList){
				if(value.Value != null){
					SingletonMonoBehaviour<ExternalMng>.instance.Unload(value.Value);
				}
			}
			requestList.Clear();
			requestList = null;
		}

		if(objList != null){
			// Objects are unloaded in the reverse of the order they were added.
			for(int i = objList.Count-1; 0 <= i; i--){
				if(objList[i] != null){
					objList[i].Unload();
				}
			}
			objList.Clear();
			objList = null;
		}

		// Matches the sprites LoadSprite loaded in SceneMain; the "00" format gives
		// pro_signboard01 to pro_signboard04.
		for(int i = 1; i <= 4; i++){
			UnloadSprite("pro_signboard" + i.ToString("00"));
		}
	}
	
	protected override IEnumerator SceneMain(){
		requestList.Clear();

		// プレロード対象
		var pre_load_list = new string[]{
			"mon0000_usagi",
			"base_koubou_slot",
		};

		// 建物の個数を調べる
		int point = SingletonMonoBehaviour<dbUser>.instance.CountItem("ITMG0004");
		// The rank's basesize sets how many plant entries get their assets preloaded; a negative
		// value is clamped to 0, so no plant assets load.
		entityRank rank = SingletonMonoBehaviour<dbRank>.instance.GetRank(point);
		int base_size = rank.basesize;

		if(base_size < 0){
			base_size = 0;
		}

		//地面読み込み
		#region load_base_ALL
		{
			// The lower, upper and middle parts all come from the bundle
			// object_base/base_ALL/base_ALL.unity3d and are stored as base_ALL_lower,
			// base_ALL_upper and base_ALL_middle.
			string name_tmp = "base_ALL";

			//今は地面は1種類で額縁部分しか別種類なし　所持建物数変更で地面だけは読み込み必要がないのでのみプレロード
			requestList[name_tmp+"_lower"]  = SingletonMonoBehaviour<ExternalMng>.instance.LoadAsset("object_base/"+name_tmp + "/"+name_tmp+".unity3d", name_tmp+"_lower", typeof(GameObject), 40);
			requestList[name_tmp+"_upper"]  = SingletonMonoBehaviour<ExternalMng>.instance.LoadAsset("object_base/"+name_tmp + "/"+name_tmp+".unity3d", name_tmp+"_upper", typeof(GameObject), 40);
			requestList[name_tmp+"_middle"] = SingletonMonoBehaviour<ExternalMng>.instance.LoadAsset("object_base/"+name_tmp + "/"+name_tmp+".unity3d", name_tmp+"_middle", typeof(GameObject), 40);
		}
		#endregion

		foreach (string name in pre_load_list){
			// For mon0000_usagi the bundle path keeps that name but the asset loaded and the key
			// used are mon0000a; other names use one string for folder, asset and key.
			var asset_name = string.Compare(name, "mon0000_usagi") == 0 ?
				"mon0000a" : name;
			requestList[asset_name] = SingletonMonoBehaviour<ExternalMng>.instance.LoadAsset("object_base/"+name + "/"+name+".unity3d", asset_name, typeof(GameObject), 40);
		}

		string[] plant_id_list = SingletonMonoBehaviour<dbPlant>.instance.GetSortDispIDList();
		entityPlant entity_plant = null;
		// Loads the first base_size IDs of the display list; with base_size 5 and a 3-entry list
		// it loads three and breaks at i = 3, and IDs that Get returns null for are skipped.
		for (int i = 0; i < base_size; i++){
			// あえてソートの影響を受けない固定値を参照している
			// 現状では整地建物以外の情報は必要が無いので問題なし
			if(plant_id_list.Length <= i){
				break;
			}
			entity_plant = SingletonMonoBehaviour<dbPlant>.instance.Get(plant_id_list[i]);
			if (entity_plant != null){
				string name = "base_" + entity_plant.res_file;
				requestList[name] = SingletonMonoBehaviour<ExternalMng>.instance.LoadAsset("object_base/"+name + "/"+name+".unity3d", name, typeof(GameObject), 40);
			}
		}

		//名前とさし
		objList.Add(LoadObject("Pro_Shop_Name", 40));
		objList.Add(LoadObject("Pro_Remain", 40));

		//看板
		for(int i=1; i<=4;i++){
			LoadSprite("pro_signboard"+i.ToString("00"));
		}

		// Requests may still be loading when this single yield returns, which is why
		// ReleaseAssetBundle checks IsLoading.
		yield return null;
	}
	
	#region Public Get
	/// <summary>
	/// Returns null for a key that was never requested, such as a plant beyond base_size.
	/// </summary>
	public ExternalRequest GetRequest(string key){
		if (requestList.ContainsKey(key))
			return requestList[key];
		return null;
	}
	#endregion

	public override bool IsActive(){
		return false;
	}
	/// <summary>
	/// Returns false while any request is loading, so callers poll it; after the first release it
	/// returns true at once on every call.
	/// </summary>
	public bool ReleaseAssetBundle(){
		if(releaseAssetBundle == false){
			foreach (var value in requestList.Values){
				if(value.IsLoading() == true){
					return false;
				}
			}
			foreach (var value in requestList.Values){
				SingletonMonoBehaviour<ExternalMng>.instance.ReleaseAssetBundle(value);
			}

			SystemUtil.RunRegularlyGC();

			releaseAssetBundle = true;
			isInit = true;
		}
		return true;
	}
	// Update is called once per frame
	void Update () {
	}
}
