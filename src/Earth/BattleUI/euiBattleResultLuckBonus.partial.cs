/*
 * Opens the luck bonus result scene through the scene manager, handing it the party number, reward
 * items and close callback before starting it. Both methods return without doing anything when a
 * scene of that type already exists. Test is marked Conditional on UI_UNIT_TEST, so calls to it
 * are kept only where that symbol is defined, and it also switches the scene to generated data.
 */
#define UI_UNIT_TEST

using System;
using System.Diagnostics;
using UnityEngine;


namespace Earth.BattleUI
{
	public static class ResultLuckBonus
	{
		/// <summary>
		/// 表示.
		/// </summary>
		/// <param name="partyNum">パーティ番号.</param>
		/// <param name="rewardItemList">報酬アイテム情報リスト.</param>
		/// <param name="onCloseUIAction">UI閉じた後のイベント.</param>
		public static void Open(int partyNum, System.Collections.Generic.List<infoItem2> rewardItemList, Action onCloseUIAction)
		{
			euiBattleResultLuckBonus ui = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiBattleResultLuckBonus>();
			if ( ui != null )
			{
				return;
			}

			ui = SingletonMonoBehaviour<nguiMng>.instance.AddScene<euiBattleResultLuckBonus>(-1);
			ui.partyNum = partyNum;
			ui.rewardItemList = rewardItemList;
			ui.onCloseUIAction = onCloseUIAction;
			ui.StartScene();
		}

		/// <summary>
		/// [デバッグ] 表示.
		/// </summary>
		/// <param name="partyNum">パーティ番号.</param>
		/// <param name="rewardItemList">報酬アイテム情報リスト.</param>
		/// <param name="onCloseUIAction">UI閉じた後のイベント.</param>
		[Conditional( "UI_UNIT_TEST" )]
		public static void Test(int partyNum, System.Collections.Generic.List<infoItem2> rewardItemList, Action onCloseUIAction)
		{
			euiBattleResultLuckBonus ui = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiBattleResultLuckBonus>();
			if ( ui != null )
			{
				return;
			}
			
			ui = SingletonMonoBehaviour<nguiMng>.instance.AddScene<euiBattleResultLuckBonus>(-1);
			ui.partyNum = partyNum;
			ui.rewardItemList = rewardItemList;
			ui.onCloseUIAction = onCloseUIAction;
			// Set before StartScene because SceneMain reads the flag to choose generated data over
			// the party lookup.
			ui.UseTestData(true);
			ui.StartScene();
		}
	}
}
