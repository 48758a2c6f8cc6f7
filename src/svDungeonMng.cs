/*
 * Loads the dungeon entries for a map object and hands them to caller callbacks over the following
 * frames. RequestDungeonData starts a coroutine. The coroutine waits for QuestMng to go idle,
 * targets the object's icon and checks whether the object is a random challenge. It then passes
 * each entry to cbAdd and finally calls cbEnd once. If the id is not known to dbDungeon, neither
 * callback is called.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class svDungeonMng : SingletonMonoBehaviour<svDungeonMng> {
	public delegate void callbackRequestDungeonDataAdd(paramRequestDungeonData request,bool comm,entityDungeon entity);
	public delegate void callbackRequestDungeonDataEnd(paramRequestDungeonData request,bool comm);
	public class paramRequestDungeonData{
		public string				objid;
		public callbackRequestDungeonDataAdd	cbAdd;
		public callbackRequestDungeonDataEnd	cbEnd;
		public paramRequestDungeonData(string objid,callbackRequestDungeonDataAdd cbAdd,callbackRequestDungeonDataEnd cbEnd){
			this.objid=objid;
			this.cbAdd=cbAdd;
			this.cbEnd=cbEnd;
		}
	}

	//========================================================================
	// GameObject.

	//========================================================================

	protected override void Awake() {
		base.Awake();
	}

	public bool ExistMission(string id) {
		return SingletonMonoBehaviour<dbDungeon>.instance.Is(id);
	}

	public void RequestDungeonData(paramRequestDungeonData request){
		// Both callbacks are required, and if either is null the request is dropped without any
		// callback.
		if(request.cbAdd==null || request.cbEnd==null){ return; }
		StartCoroutine(CoroutineDungeonData(request));
	}
	public IEnumerator CoroutineDungeonData(paramRequestDungeonData request){
		// Waiting one frame means the callbacks never run inside the RequestDungeonData call
		// itself.
		yield return null;
		if( SingletonMonoBehaviour<dbDungeon>.instance.Is(request.objid) ){
			//前のダンジョンがクリアされてないと見えない
			bool enable = true;
			// 挑戦マーク移動処理中は待ち
			while(SingletonMonoBehaviour<QuestMng>.instance.IsWorking())
				yield return null;
			SingletonMonoBehaviour<QuestMng>.instance.TargetIconObject(SingletonMonoBehaviour<dbObjMap>.instance.Get(request.objid));
			bool randomChallenge = false;
			objMap objMap = SingletonMonoBehaviour<dbObjMap>.instance.Get(request.objid);
			if(objMap != null){
				List<entityObjDispMast> evtListDMast = SingletonMonoBehaviour<dbObjDispMast>.instance.GetWithinThePeriodId(request.objid);
				if(evtListDMast != null && evtListDMast.Count > 0){
					// Only the first display-master entry in the period decides the random flag.
					if(evtListDMast[0].random == 1){
						randomChallenge = true;
					}
				}
			}
			List<entityDungeon> list = SingletonMonoBehaviour<dbDungeon>.instance.Get(request.objid, true);
			foreach(entityDungeon entity in list){
				// Entries are enabled in list order until one has an index beyond the clear index.
				// That entry is still enabled, and later entries are left as they were. Example:
				// clear index 2 and indices 1, 2, 3, 4 enable 1, 2 and 3 but leave 4 unchanged.
				if( !entity.enable && enable ){
					entity.enable = true;
				}
				// A random challenge never turns enable off, so every entry gets enabled.
				if(entity.index > SingletonMonoBehaviour<dbDungeon>.instance.GetClearIndex(request.objid) && !randomChallenge){
					enable = false;
				}
				// cbAdd receives every entry, including those left disabled, with comm always
				// true.
				request.cbAdd(request,true,entity);
			}
			if(request.cbEnd!=null){ request.cbEnd(request,true); }
		}
	}
}
