/*
 * Forwards event-location additions and removals to the top pre-location scene. Each call returns
 * false and does nothing when that scene is missing or not yet initialized. Add also refuses until
 * the user flag marking the end of the tutorial battle is set.
 */
#define ENABLE_KIRAKIRA_UI
using UnityEngine;

namespace Earth.TopUI
{
	/// <summary>
	/// イベント地点遷移ボタン
	/// </summary>
	public static class EventButton
	{
		// 初期化済み
		public static bool IsInit()
		{
			euiTopPreLocation ui = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiTopPreLocation>();
			return ui != null ? ui.isInit : false;
		}

		// 追加
		public static bool Add(entityChapterMast entity)
		{
			euiTopPreLocation ui = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiTopPreLocation>();
			if(ui == null)
			{
				return false;
			}
			if(!ui.isInit)
			{
				return false;
			}
			// Removal has no such flag check, so events can still be taken away before the
			// tutorial ends.
			if(!SingletonMonoBehaviour<dbUser>.instance.userFlags.Get((int)USER_FLAG.TUTORIAL_BATTLE_END))
			{
				return false;
			}
			ui.AddEvent(entity);
			return true;
		}

		// 削除
		public static bool Remove(entityChapterMast entity)
		{
			euiTopPreLocation ui = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiTopPreLocation>();
			if(ui == null)
			{
				return false;
			}
			if(!ui.isInit)
			{
				return false;
			}
			ui.RemoveEvent(entity);
			return true;
		}
	}
}
