/*
 * Opens the dungeon screens by getting the euiDungeon scene from nguiMng.instance.AddMissingScene,
 * configuring it, then calling StartScene followed by Disp. Dungeon, Friend, RoomCreate and
 * RoomSearch follow that pattern and differ only in the IsQuest, DispMode and IsMultiMode values
 * and mission IDs they write. The mission IDs go into shared fields on nguiMng.instance rather
 * than onto the scene, so each call overwrites what an earlier one stored. preLoadDungeon creates
 * five dungeon scenes and calls preLoad on each, and preLoadDungeonEnd ends those same five.
 */
using Earth.DungeonUI;

namespace Earth.DungeonUI
{
    public static class Disp
    {
        /// <summary>
        /// ダンジョン画面のプレロード
        /// </summary>
        public static void preLoadDungeon()
        {
            // ダンジョン詳細箇所
            euiDungeon Scene = nguiMng.instance.AddMissingScene<euiDungeon>(-1);
            Scene.preLoad();

            euiDungeonList SceneL = nguiMng.instance.AddMissingScene<euiDungeonList>(-1);
            SceneL.preLoad();

            // フレンド一覧箇所
            euiDungeonFriend Scene_F = nguiMng.instance.AddMissingScene<euiDungeonFriend>(-1);
            Scene_F.preLoad();

            // 増員箇所
            euiDungeonItemSelect Scene_S = nguiMng.instance.AddMissingScene<euiDungeonItemSelect>(-1);
            Scene_S.preLoad();

            // 出発箇所
            euiDungeonStarting Scene_E = nguiMng.instance.AddMissingScene<euiDungeonStarting>(-1);
            Scene_E.preLoad();
        }

        /// <summary>
        /// Ends the same five scene types that preLoadDungeon created, in the same order.
        /// </summary>
        public static void preLoadDungeonEnd()
        {
            // ダンジョン詳細箇所
            nguiMng.instance.EndScene<euiDungeon>();
            nguiMng.instance.EndScene<euiDungeonList>();

            // フレンド一覧箇所
            nguiMng.instance.EndScene<euiDungeonFriend>();

            // 増員箇所
            nguiMng.instance.EndScene<euiDungeonItemSelect>();

            //出発箇所
            nguiMng.instance.EndScene<euiDungeonStarting>();
        }


        /// <summary>
        /// ダンジョン詳細を開く
        /// </summary>
        /// <param name='objId'>
        /// オブジェクトＩＤ
        /// </param>
        /// <param name='msgId'>
        /// メッセージしＤ
        /// </param>
        /// <param name='isQuest'>
        /// クエスト情報フラグ
        /// </param>
        public static bool Dungeon(string objId, string msgId, bool isQuest)
        {
            euiDungeon Scene = nguiMng.instance.AddMissingScene<euiDungeon>(-1);

            // If no scene is obtained, this returns false without showing any dialog, the same
            // result as an expired period.
            if (Scene != null)
            {
                // 現在時刻であるか？
                if (dbObjDispMast.instance.IsWithinThePeriod(objId, true) == false)
                {
                    // エラーだったらダイアログを出して終了
                    Dialog.Disp(new msgInfo("SYS_OBJ_EVENT_TIME_OVER"), new msgInfo("SYS_OK"));
                    // Returning false lets the caller tell that the screen did not open, and
                    // nothing in the shared mission fields has changed yet.
                    return false;
                }

                // Stored on the shared manager, so a later RoomSearch, which sets neither ID,
                // leaves these values from the last call in place.
                nguiMng.instance.missionObjID = objId;
                nguiMng.instance.missionLabelID = msgId;
                Scene.IsQuest = isQuest;
                Scene.DispMode = euiDungeon.eDispMode.Dungeon;
                // Single-player detail; RoomCreate uses the same Dungeon mode but with IsQuest and
                // IsMultiMode set to true.
                Scene.IsMultiMode = false;

                Scene.StartScene();
                Scene.Disp();
                return true;
            }
            return false;
        }

        /// <summary>
        /// ダンジョン詳細を開く（フレンドからの読み込み）
        /// </summary>
        /// <param name='dungeon'>
        /// ダンジョン情報
        /// </param><param name="thruQuest">
        /// クエスト情報を通ってきたか？
        /// </param>
        public static void Friend(entityDungeon dungeon, bool thruQuest)
        {
            // No period check here, and missionLabelID is not written, so it keeps whatever an
            // earlier call stored.
            euiDungeon Scene = nguiMng.instance.AddMissingScene<euiDungeon>(-1);

            if (Scene != null)
            {
                // dungeon must not be null, because its objectId is read before anything else.
                nguiMng.instance.missionObjID = dungeon.objectId;
                Scene.IsQuest = false;
                Scene.ThruQuest = thruQuest;
                // Only this entry point passes a ready entityDungeon and a ThruQuest flag to the
                // scene.
                Scene.DungeonInfo = dungeon;
                Scene.DispMode = euiDungeon.eDispMode.Friend;
                Scene.IsMultiMode = false;

                Scene.StartScene();
                Scene.Disp();
            }
        }

        /// <summary>
        /// ルーム作成を開く
        /// </summary>
        /// <param name="objId">オブジェクトＩＤ</param>
        /// <param name='msgId'>
        /// メッセージしＤ
        /// </param>
        public static void RoomCreate(string objId, string msgId)
        {
            // Like Dungeon but with no period check and no return value, and it forces IsQuest and
            // IsMultiMode to true.
            euiDungeon Scene = nguiMng.instance.AddMissingScene<euiDungeon>(-1);

            if (Scene != null)
            {
                nguiMng.instance.missionObjID = objId;
                nguiMng.instance.missionLabelID = msgId;
                Scene.IsQuest = true;
                Scene.DispMode = euiDungeon.eDispMode.Dungeon;
                Scene.IsMultiMode = true;

                Scene.StartScene();
                Scene.Disp();
            }
        }

        /// <summary>
        /// 募集一覧を開く
        /// </summary>
        public static void RoomSearch()
        {
            // Opens the recruitment list in Party mode and leaves missionObjID and missionLabelID
            // untouched.
            euiDungeon Scene = nguiMng.instance.AddMissingScene<euiDungeon>(-1);

            if (Scene != null)
            {
                Scene.IsQuest = false;
                Scene.DispMode = euiDungeon.eDispMode.Party;
                Scene.IsMultiMode = true;

                Scene.StartScene();
                Scene.Disp();
            }
        }
    }
}
