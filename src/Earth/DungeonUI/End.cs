/*
 * Tears down the dungeon UI. Scene calls nguiMng.instance.EndScene for each dungeon scene type.
 * All runs Scene first, then ends the battle window if one exists, unloads preloaded sub-party
 * data and returns avatars to their field display.
 */
using Earth.DungeonUI;
using Earth.PartyUI;

namespace Earth.DungeonUI
{
    public static class End
    {
        /// <summary>
        /// 全て終了させます。
        /// </summary>
        public static void All()
        {
            Scene();
            //バトル画面を終了
            euiBattleWindow battle = nguiMng.instance.GetScene<euiBattleWindow>();
            // GetScene can return null when no battle window is open, so EndScene is called only
            // on one that exists.
            if (battle != null)
            {
                battle.EndScene();
            }

            // クエストフィールドのアバター表示を戻す
            SubPartyMng.instance.UnloadPreLoadedSubParty(1);
            // The equipment avatar view is closed before the display mode changes back to Field
            // and friend avatars are destroyed.
            EquipAvaterMode.Close();
            AvatarMng.instance.ChangeDispMode(AvatarModel.DispMode.Field);
            AvatarMng.instance.DestroyFriend();
        }


        /// <summary>
        /// 全てのシーンを終了させます。（ダンジョンで使われているものが対象です）
        /// </summary>
        public static void Scene()
        {
            // ダンジョン詳細箇所
            nguiMng.instance.EndScene<euiDungeon>();
            // This list covers the five types that Disp.preLoadDungeonEnd ends, plus every other
            // dungeon scene such as detail, item, party, return and room screens.
            nguiMng.instance.EndScene<euiDungeonDetail>();

            // 詳細一覧箇所
            nguiMng.instance.EndScene<euiDungeonDetailList>();

            // ダンジョンフレンド箇所
            nguiMng.instance.EndScene<euiDungeonFriend>();

            // 消費アイテム箇所
            nguiMng.instance.EndScene<euiDungeonItem>();

            // 増員箇所
            nguiMng.instance.EndScene<euiDungeonItemSelect>();

            // アイテム取得箇所
            nguiMng.instance.EndScene<euiDungeonItemTake>();

            // ダンジョン時間切れ箇所
            nguiMng.instance.EndScene<euiDungeonLimitOver>();

            // ダンジョン一覧箇所
            nguiMng.instance.EndScene<euiDungeonList>();

            // ダンジョンパーティー箇所
            nguiMng.instance.EndScene<euiDungeonParty>();

            // ダンジョン帰還
            nguiMng.instance.EndScene<euiDungeonReturn>();

            // 募集詳細箇所
            nguiMng.instance.EndScene<euiDungeonRoomDetail>();

            // 募集詳細一覧箇所
            nguiMng.instance.EndScene<euiDungeonRoomDetailList>();

            // 出発箇所
            nguiMng.instance.EndScene<euiDungeonStarting>();

            // アイテム使用箇所
            nguiMng.instance.EndScene<euiDungeonUseItem>();
        }
    }
}
