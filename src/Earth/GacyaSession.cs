/*
 * Asks the session manager for the gacha list and fills the caller's dictionary, keyed by id, from
 * a successful reply. Before the tutorial gacha flag is on, it takes only the tutorial gacha, and
 * only once the "user_own_party1" dungeon record has been cleared at least once. After the flag is
 * on, it takes every entry except the tutorial gacha. The callback gets true on success and false
 * otherwise.
 */
using System.Collections.Generic;

namespace Earth
{
	public static class GacyaSession
	{
		// チュートリアルガチャのID
		public static readonly string TutorialGacyaID = "GACHA_GEM_02";

		public static void GetList( Dictionary<string, commMysteryInfo> list, System.Action<bool> cb ){
			SingletonMonoBehaviour<SessionMng>.instance.MysteryGetMysteryInfo(
				new CBCommData( (data)=>{
					if (data.IsSuccess()) {
						if (list == null) {
							list = new Dictionary<string, commMysteryInfo>();
						}
						List<commMysteryInfo> infoList = SessionUtil.JsonToMysteryGetMysteryInfo (data);
						int cnt = infoList.Count;
						if (0 < cnt) {
							if (!Earth.User.FlagIsOn(eFLAGID.TUTORIAL_GACYA)) {
								// チュートリアルガチャが未消化の場合は
								entityDungeon back = dbDungeon.instance.Get("user_own_party1", 1);
								// If that record is missing or has zero clears, nothing is added,
								// yet the callback still gets true.
								if (back != null && 0 < back.clear_count) {
									// チュートリアルガチャのみを取り込む
									for (int i = 0; i < cnt; i++) {
										commMysteryInfo comm = infoList [i];
										if (comm.id == TutorialGacyaID) {
											// Dictionary.Add throws if the id is already a key, so
											// the caller's list should not already hold these ids.
											list.Add (comm.id, comm);
										}
									}
								}
							} else {
								// チュートリアルガチャが消化されている場合は
								// チュートリアルガチャ以外のデータを取り込む
								for (int i = 0; i < cnt; i++) {
									commMysteryInfo comm = infoList [i];
									if (comm.id != TutorialGacyaID) {
										list.Add (comm.id, comm);
									}
								}
							}
						}
						if( cb != null ) {
							cb(true);
						}
					} else {
						if( cb != null ) {
							cb(false);
						}
					}

				})
			);
		}
	}
}
