/*
 * Static helpers that let battle code reach the battle UI by party number. Switch drives the
 * euiBattleSwitch scene in two ways: Open, Close, SetHostPlayerFlag and DispOffStampWindow use the
 * single scene registered with nguiMng, while the touch, pause and enable helpers use the switchUI
 * held by the party's euiBattleWindow. Chara first resolves the party window with Window.Get, then
 * reaches each member's euiBattleChara either by party order (1 to PARTY_MEMBER_MAX) or by
 * eBATTLE_INDEX. Empty slots are skipped. When the window or character is missing, each helper
 * does nothing or returns false, null or an empty array, so callers do not need their own null
 * checks.
 */
using System;
using System.Collections.Generic;

namespace Earth.BattleUI
{
	/// <summary>
	/// 戦闘シーンの切り替え関連
	/// </summary>
	public static class Switch
	{
		/// <summary>
		/// 切り替えボタンを取得する
		/// </summary>
		/// <returns></returns>
		public static euiBattleSwitch Get()
		{
			// Returns the one scene instance registered with nguiMng, which is not tied to a
			// particular party; it can be null, which is why Open and Close check for it.
			return SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiBattleSwitch>();
		}

		/// <summary>
		/// 切り替えボタンを表示する
		/// </summary>
		/// <param name="partyNum">パーティ番号</param>
		public static void Open(int partyNum)
		{
			// 切り替えボタンを取得してみる
			euiBattleSwitch obj = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiBattleSwitch>();
            // 取得できなかったら終了
            if (obj == null)
			{
				// If the scene is not loaded, there is nothing to show, so the call is silently
				// ignored.
				return;
			}

			// パーティユニットオーダーが違う場合は終了
			if (obj.partyNum != partyNum)
			{
				// The scene carries its own partyNum, which defaults to 1. For example, Open(2)
				// does nothing while the scene still holds 1.
				return;
			}

			// 表示開始
			obj.Disp();
		}

		/// <summary>
		/// 切り替えボタンを非表示にする
		/// </summary>
		/// <param name="partyNum">パーティ番号</param>
		public static void Close(int partyNum)
		{
			// Close repeats Open's two checks (scene present, same partyNum) before hiding the
			// buttons.
			euiBattleSwitch obj = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiBattleSwitch>();
			// 取得できなかったら終了
			if (obj == null)
			{
				return;
			}

			// パーティユニットオーダーが違う場合は終了
			if (obj.partyNum != partyNum)
			{
				return;
			}

			// 表示終了
			obj.DispOff();
		}

		/// <summary>
		/// ボタンのタッチを有効/無効にする
		/// </summary>
		/// <param name="flag">有効にするなら<c>true</c></param>
		public static void SetTouchEnabledPause(int partyNum,  bool flag)
		{
			// パーティユニットを取得する
			euiBattleWindow partyUI;
			// Unlike Open and Close, this goes through the party's window and its switchUI rather
			// than through nguiMng.
			if (Window.Get(partyNum, out partyUI))
			{
				// 戦闘Switchを取得
				euiBattleSwitch obj = partyUI.switchUI;
				if (obj != null)
				{
					// ボタンのタッチを設定
					obj.SetTouchEnabledPause(flag);
				}
			}
		}

		/// <summary>
		/// ボタンのタッチが有効かどうか取得する
		/// </summary>
		/// <param name="partyNum">パーティ番号</param>
		/// <returns><c>true</c>なら有効</returns>
		public static bool GetTouchEnablePause(int partyNum)
		{
			// パーティユニットを取得する
			euiBattleWindow partyUI;
			// The result is false both when the button is untouchable and when the window or
			// switch cannot be found, so callers cannot tell these cases apart.
			if (Window.Get(partyNum, out partyUI))
			{
				// 戦闘Switchを取得
				euiBattleSwitch obj = partyUI.switchUI;
				if (obj != null)
				{
					// ボタンタッチの有効かどうか返す
					return obj.GetTouchEnabledPause();
				}
				// 戦闘switchが取得できない場合はfalseを返す
				return false;
			}
			// パーティUIが取得できない場合はfalseを返す
			return false;
		}

		/// <summary>
		/// ポーズ
		/// </summary>
		/// <param name="partyNum">パーティ番号</param>
		/// <param name="flag">設定情報</param>
		public static void Pause(int partyNum, bool flag)
		{
			euiBattleWindow partyUI;
			if (Window.Get(partyNum, out partyUI))
			{
				// 戦闘Switchを取得
				euiBattleSwitch obj = partyUI.switchUI;
				if (obj != null)
				{
					// This runs the switch's pause setter. Setting true pauses the window and
					// opens the pause menu. Setting false only clears the flag, because resuming
					// is done by the pause menu's callback.
					obj.pause = flag;
				}
			}
		}

		/// <summary>
		/// ポーズ状態かどうか取得する
		/// </summary>
		/// <returns><c>true</c>ならポーズ中</returns>
		public static bool IsPause(int partyNum)
		{
			// パーティユニットを取得する
			euiBattleWindow partyUI;
			if (Window.Get(partyNum, out partyUI))
			{
				// 戦闘Switchを取得
				euiBattleSwitch obj = partyUI.switchUI;
				if (obj != null)
				{
					// Reports the switch's stored flag, not whether the battle window itself is
					// paused.
					return obj.pause;
				}
			}
			// ないならfalse
			return false;
		}

		/// <summary>
		/// 有効化設定
		/// </summary>
		/// <param name="partyNum">パーティ番号</param>
		/// <param name="enableAi">AIの有効化</param>
		/// <param name="enableSpeed">高速化の有効化</param>
		/// <param name="enablePause">ポーズの有効化</param>
		public static void Enable(int partyNum, bool enableAi, bool enableSpeed, bool enablePause)
		{
			// パーティユニットを取得する
			euiBattleWindow partyUI;
			if (Window.Get(partyNum, out partyUI))
			{
				// 戦闘Switchを取得
				euiBattleSwitch obj = partyUI.switchUI;
				if (obj != null)
				{
					// These flags are still gated inside the switch: pause and speed are ANDed
					// with its canTouch, and speed also needs host status in multiplayer. Passing
					// true does not guarantee the button becomes touchable.
					obj.SetTouchEnabledAI(enableAi);
					obj.SetTouchEnabledSpeed(enableSpeed);
					obj.SetTouchEnabledPause(enablePause);
				}
			}
		}

		/// <summary>
		/// ホストプレイヤーかどうか
		/// </summary>
		/// <param name="isHost"> ホストならtrue</param>
		public static void SetHostPlayerFlag(int partyNum, bool isHost)
		{
			// Uses the nguiMng scene directly, with no partyNum comparison.
			euiBattleSwitch obj = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiBattleSwitch>();
			// 取得できなかったら終了
			if (obj == null)
			{
				return;
			}

			// Host status decides whether the speed button can be touched in multiplayer. The
			// switch reapplies its last requested speed-enable state when this changes.
			obj.SetHostPlayerFlag(isHost);
		}

		/// <summary>
		/// スタンプウィンドウ表示と画面未タッチオフ
		/// </summary>
		public static void DispOffStampWindow()
		{
			euiBattleSwitch obj = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiBattleSwitch>();
			// 取得できなかったら終了
			if (obj == null)
			{
				return;
			}

			// Calls the switch's overload with windowOnly left false, which is forwarded to the
			// multiplayer switch UI only when that UI exists.
			obj.DispOffStampWindow();
		}
	}

	/// <summary>
	/// キャラ関連
	/// </summary>
	public static class Chara
	{
		/// <summary>
		/// 掛け合い時間（1.7秒固定）
		/// </summary>
		public static float QuickChargeFixedSeconds { get { return 1.7f; } }

		/// <summary>
		/// キャラUIを取得
		/// </summary>
		/// <param name="partyNum">パーティ番号</param>
		/// <param name="index">戦闘インデックス</param>
		/// <param name="charaUI">吐き出しキャラUI</param>
		/// <param name="logError">エラー表示</param>
		/// <returns><c>true</c>なら正常取得</returns>
		public static bool Get(int partyNum, eBATTLE_INDEX index, out euiBattleChara charaUI, bool logError = true)
		{
			// Only this lookup passes logError through, so errors are logged by default; the other
			// Chara helpers pass false.
			euiBattleWindow partyUI;
			if (Window.Get(partyNum, out partyUI, logError))
			{
				// When the window is found but the slot is empty, the method falls through to the
				// null assignment below.
				charaUI = partyUI.GetChara(index);
				if (charaUI != null)
				{
					return true;
				}
			}

			// The out parameter is always assigned, so callers may test the result and use charaUI
			// without extra checks.
			charaUI = null;
			return false;
		}

		/// <summary>
		/// キャラを非表示
		/// </summary>
		/// <param name="partyNum">パーティ番号</param>
		public static void DispOff(int partyNum)
		{
			euiBattleWindow partyUI;
			if (Window.Get(partyNum, out partyUI, false))
			{
				// Party orders are 1-based and the loop includes PARTY_MEMBER_MAX. GetChara
				// returns null for empty slots, and those are skipped.
				for (int i = 1; i <= GAMEDEFINE.PARTY_MEMBER_MAX; i++)
				{
					euiBattleChara charaUI = partyUI.GetChara(i);
					if(charaUI != null)
					{
						charaUI.DispOff();
					}
				}
			}
		}

		/// <summary>
		/// キャラを表示
		/// </summary>
		/// <param name="partyNum">パーティ番号</param>
		public static void Disp(int partyNum)
		{
			euiBattleWindow partyUI;
			if (Window.Get(partyNum, out partyUI, false))
			{
				for (int i = 1; i <= GAMEDEFINE.PARTY_MEMBER_MAX; i++)
				{
					euiBattleChara charaUI = partyUI.GetChara(i);
					if(charaUI != null)
					{
						charaUI.Disp();
					}
				}
			}
		}

		/// <summary>
		/// 変身演出表示リセット
		/// </summary>
		/// <param name="partyNum"></param>
		public static void ClearChangeStatusAll(int partyNum)
		{
			euiBattleWindow partyUI;
			if (Window.Get(partyNum, out partyUI, false))
			{
				for (int i = 1; i <= GAMEDEFINE.PARTY_MEMBER_MAX; i++)
				{
					// The outer lookup only gates the loop; the per-order overload looks up the
					// window again for each member.
					ClearChangeStatus(partyNum, i);
				}
			}
		}

		/// <summary>
		/// 変身演出表示リセット
		/// </summary>
		/// <param name="partyNum"></param>
		/// <param name="order"></param>
		public static void ClearChangeStatus(int partyNum, int order)
		{
			euiBattleWindow partyUI;
			if (Window.Get(partyNum, out partyUI, false))
			{
				var chara = partyUI.GetChara(order);
				if (chara != null)
				{
					// This order-based overload passes false to ClearChangeStatus, while the
					// eBATTLE_INDEX overload below calls it with no argument.
					chara.ClearChangeStatus(false);
				}
			}
		}
		/// <summary>
		/// 変身演出表示リセット
		/// </summary>
		/// <param name="partyNum"></param>
		/// <param name="index"></param>
		public static void ClearChangeStatus(int partyNum, eBATTLE_INDEX index)
		{
			euiBattleWindow partyUI;
			if (Window.Get(partyNum, out partyUI, false))
			{
				euiBattleChara chara = partyUI.GetChara(index);
				if (chara != null)
				{
					chara.ClearChangeStatus();
				}
			}
		}

		/// <summary>
		/// 調理演出表示
		/// </summary>
		/// <param name="partyNum"></param>
		public static void AddCookStatusAll(int partyNum)
		{
			euiBattleWindow partyUI;
			if (Window.Get(partyNum, out partyUI, false))
			{
				for (int i = 1; i <= GAMEDEFINE.PARTY_MEMBER_MAX; i++)
				{
					// Same pattern as ClearChangeStatusAll: the window check gates the loop, and
					// each order is handled by the single-member overload.
					AddCookStatus(partyNum, i);
				}
			}
		}

		/// <summary>
		/// 調理演出表示
		/// </summary>
		/// <param name="partyNum"></param>
		/// <param name="order"></param>
		public static void AddCookStatus(int partyNum, int order)
		{
			euiBattleWindow partyUI;
			if (Window.Get(partyNum, out partyUI, false))
			{
				var chara = partyUI.GetChara(order);
				if (chara != null)
				{
					chara.AddCookStatus();
				}
			}
		}

		/// <summary>
		/// スキルリキャスト強制解放リクエスト
		/// </summary>
		/// <param name="partyNum"></param>
		/// <param name="index"></param>
		public static void RequestSkillRecastLockRelease(int partyNum, eBATTLE_INDEX index)
		{
			euiBattleWindow partyUI;
			if (Window.Get(partyNum, out partyUI, false))
			{
				var chara = partyUI.GetChara(index);
				if (chara != null)
				{
					// If the character is missing, the lock release is skipped, but the
					// window-wide arrow refresh below still runs.
					chara.OnSkillRecastLockRelease();
				}
				// After a lock is released, the whole window's skill-frame arrows are refreshed,
				// except while the item-use window is open.
				bool isActiveSkillFrameArrowUpdate = true;
				if (partyUI.itemUI != null && partyUI.itemUI.isOpen)
				{ // アイテム使用ウインドウが開いているならスキルの操作不能マーク更新しない
					isActiveSkillFrameArrowUpdate = false;
				}
				if (isActiveSkillFrameArrowUpdate)
				{
					partyUI.UpdateActiveSkillFrameArrow();
				}
			}
		}

		/// <summary>
		/// 倒された時処理
		/// </summary>
		/// <param name="partyNum"></param>
		/// <param name="index"></param>
		public static void Kill(int partyNum, eBATTLE_INDEX index)
		{
			euiBattleWindow partyUI;
			if (Window.Get(partyNum, out partyUI, false))
			{
				var chara = partyUI.GetChara(index);
				if (chara != null)
				{
					// Kill and Revive have the same body. The difference comes only from the alive
					// state the character already holds when UpdateMemberStatus reads it.
					chara.UpdateMemberStatus();
				}
				partyUI.UpdateActiveSkillFrameArrow();
			}
		}

		/// <summary>
		/// 復活した時処理
		/// </summary>
		/// <param name="partyNum"></param>
		/// <param name="index"></param>
		public static void Revive(int partyNum, eBATTLE_INDEX index)
		{
			euiBattleWindow partyUI;
			if (Window.Get(partyNum, out partyUI, false))
			{
				var chara = partyUI.GetChara(index);
				if (chara != null)
				{
					chara.UpdateMemberStatus();
				}
				// The arrows are refreshed for the whole window because one member's death or
				// revival can change which skill frames are usable.
				partyUI.UpdateActiveSkillFrameArrow();
			}
		}

		/// <summary>
		/// 生存しているプレイヤーキャラがいるか
		/// </summary>
		/// <param name="partyNum"></param>
		/// <returns></returns>
		public static bool IsAliveOwnChara(int partyNum)
		{
			var battleWindow = default(euiBattleWindow);
			if (!Window.Get(partyNum, out battleWindow, false))
			{
				return false;
			}
			// Each member is compared to the local user's code, because a party can contain
			// characters that IsUser reports as belonging to other users.
			string ownCode = SingletonMonoBehaviour<dbUser>.instance.GetUserCode();
			for (int i = 1; i <= GAMEDEFINE.PARTY_MEMBER_MAX; i++)
			{
				euiBattleChara chara = battleWindow.GetChara(i);
				if (chara == null)
				{
					continue;
				}
				// Returns true at the first member who is both alive and owned by the local user.
				// A missing window or no such member gives false.
				if (chara.isAlive && chara.IsUser(ownCode))
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// コンティニュー情報用キャラUIの有効化情報取得
		/// </summary>
		/// <param name="partyNum">パーティ番号</param>
		/// <returns>有効化情報リスト</returns>
		public static Earth.Battle.CharaUIContinueData[] GetCharaUIContinueDatas(int partyNum) {
			// The result is never null: a missing window yields an empty array.
			var retList = new List<Earth.Battle.CharaUIContinueData>();

			euiBattleWindow partyUI;
			if( Window.Get(partyNum, out partyUI, false) ) {
				// Empty slots are dropped, so array positions do not match party order. For
				// example, with slots 1 and 3 filled, the array has 2 entries and slot 3's data is
				// at index 1.
				for( int i = 1; i <= GAMEDEFINE.PARTY_MEMBER_MAX; ++i ) {
					var chara = partyUI.GetChara( i );
					if( chara == null ) { continue; }

					Earth.Battle.CharaUIContinueData data = chara.StoreCharaUIContinueData();
					retList.Add( data );
				}
			}
			return retList.ToArray();
		}

		/// <summary>
		/// アイテム/スキル使用系とキャラが同じ時の判定
		/// </summary>
		/// <param name="partyNum"></param>
		/// <param name="id"></param>
		/// <param name="chara"></param>
		/// <returns></returns>
		public static bool CheckUseItemSkill(int partyNum, string id, euiBattleChara chara)
		{
			// Converts the character's 1-based partyOrder to eBATTLE_INDEX for SubPartyMng. The
			// chara argument is dereferenced, so it must not be null.
			return SingletonMonoBehaviour<SubPartyMng>.instance.IsUseChara(partyNum, id, Earth.Battle.Index.GetIndex(chara.partyOrder));
		}

		/// <summary>
		/// キャラのLua実行中は自律タップ、スワイプ反応なし
		/// </summary>
		/// <param name="partyNum"></param>
		/// <param name="index"></param>
		/// <param name="orb"></param>
		public static void UseSkillJustTimeCall(int partyNum, eBATTLE_INDEX index, infoSkillOrb orb)
		{
			euiBattleChara chara;
			// The lookup does not log when the character is missing; in that case the call is
			// ignored.
			if (Get(partyNum, index, out chara, false))
			{
				chara.OnUseSkillJustTimeCall(orb);
			}
		}

		/// <summary>
		/// 全スキルボタンのクールタイム削除
		/// </summary>
		/// <param name="partyNum"></param>
		public static void ClearAllSkillCoolTime(int partyNum)
		{
			//パーティユニットを取得する
			euiBattleWindow partyUI;

			//全メンバーを順に処理する
			for (int i = 1; i <= GAMEDEFINE.PARTY_MEMBER_MAX; ++i)
			{
				//パーティユニットを取得できた場合
				if (Window.Get(partyNum, out partyUI, false))
				{
					//キャラクターを取得する
					euiBattleChara chara = partyUI.GetChara(i);

					//取得できた場合
					if (chara != null)
					{
						//すべてのスキルのクールタイムを削除する
						chara.ClearAllSkillCoolTime();
					}
				}
			}
		}

		/// <summary>
		/// レベルアップアニメーションアクションをセットする
		/// </summary>
		/// <param name="partyNum"></param>
		/// <param name="syncLevelupFunc"></param>
		/// <param name="onLevelup"></param>
		/// <param name="onStartExpAnim"></param>
		/// <param name="onGaugeAnimBreakAction"></param>
		public static void SetLevelupAnimActions(int partyNum, Func<bool> syncLevelupFunc, Action<entityMember, entityLevel> onLevelup, Action onStartExpAnim, Action<int> onGaugeAnimBreakAction)
		{
			//パーティユニットを取得する
			euiBattleWindow partyUI;

			//全メンバーを順に処理する
			for (int i = 1; i <= GAMEDEFINE.PARTY_MEMBER_MAX; ++i)
			{
				//パーティユニットを取得できた場合
				if (Window.Get(partyNum, out partyUI, false))
				{
					//キャラクターを取得する
					euiBattleChara chara = partyUI.GetChara(i);

					//取得できた場合
					if (chara != null)
					{
						//経験値アニメ開始時の処理を設定する
						chara.onStartExpAnim = onStartExpAnim;
						//レベルアップ時の処理を設定する
						chara.onLevelup = onLevelup;
						//レベルアップ同期判定を設定する
						chara.syncLevelupFunc = syncLevelupFunc;
						//ゲージアニメ中断時の処理を設定する
						chara.onGaugeAnimBreakAction = onGaugeAnimBreakAction;
					}
				}
			}
		}

		/// <summary>
		/// 更新終了判定
		/// </summary>
		/// <param name="partyNum"></param>
		/// <returns></returns>
		public static bool IsUpdatingExp(int partyNum)
		{
			//パーティユニットを取得する
			euiBattleWindow partyUI;

			//全メンバーを順に処理する
			for (int i = 1; i <= GAMEDEFINE.PARTY_MEMBER_MAX; ++i)
			{
				//パーティユニットを取得できた場合
				if (Window.Get(partyNum, out partyUI, false))
				{
					//キャラクターを取得する
					euiBattleChara chara = partyUI.GetChara(i);

					//取得できた場合
					if (chara != null && chara.IsExpUpdate())
					{
						//更新中はtrueを返す
						return true;
					}
				}
			}

			//終わってたらfalseを返す
			return false;
		}

		/// <summary>
		/// エフェクトのアニメーション速度をセットする
		/// </summary>
		/// <param name="partyNum"></param>
		/// <param name="speed"></param>
		public static void SetGaugeAnimationSpeed(int partyNum, float speed)
		{
			euiBattleWindow partyUI;
			if (Window.Get(partyNum, out partyUI, false))
			{
				// Unity's BroadcastMessage calls OnBattleEffectSetSpeed on every component of the
				// window transform and its children. DontRequireReceiver stops an error being
				// raised when no component defines it.
				partyUI.trans.BroadcastMessage("OnBattleEffectSetSpeed", speed, UnityEngine.SendMessageOptions.DontRequireReceiver);
			}
		}
		/// <summary>
		/// 限定パッシブ発動演出用にInfoSkillOrb情報取得
		/// </summary>
		/// <param name="partyNum"></param>
		/// <param name="usercode"></param>
		/// <param name="orbid"></param>
		public static infoSkillOrb GetInfoSkillOrb(int partyNum, string usercode, eSKILL_CATEGORY category, long orbid)
		{
			//全メンバーを順に処理する
			euiBattleWindow partyUI;
			// The window lookup repeats on each pass. The first member owned by usercode that has
			// a button for orbid supplies the result; if none does, the result is null.
			for (int i = 1; i <= GAMEDEFINE.PARTY_MEMBER_MAX; ++i)
			{
				//パーティユニットを取得できた場合
				if (Window.Get(partyNum, out partyUI, false))
				{
					//キャラクターを取得する
					euiBattleChara chara = partyUI.GetChara(i);

					if (chara == null)
					{
						continue;
					}
					if (!chara.IsUser(usercode))
					{
						continue;
					}
					//スキルボタンを取得する
					euiBattleSkillButton button = chara.GetSkillButton(orbid);

					//取得できなかった場合は次へ
					if (button == null)
					{
						continue;
					}
					// スキルのインフォ返す
					return button.skillOrb;
				}
			}
			// 取得失敗
			return null;
		}
		/// <summary>
		/// スキルボタンのタッチ可能状態をスキルボタンのそれに合わせて更新する
		/// </summary>
		/// <param name="partyNum"></param>
		public static void UpdateSkillButtonTouchStateFromGlobal(int partyNum)
		{
			euiBattleWindow partyUI;
			for (int i = 1; i <= GAMEDEFINE.PARTY_MEMBER_MAX; ++i)
			{
				// パーティユニットを取得できた場合
				if (Window.Get(partyNum, out partyUI, false))
				{
					// キャラクターを取得する
					euiBattleChara chara = partyUI.GetChara(i);

					if (chara == null)
					{
						continue;
					}
					// Party order i is turned into an eBATTLE_INDEX so the Lua event controls can
					// say whether this member's skill list and skill button accept touches.
					eBATTLE_INDEX index = Earth.Battle.Index.GetIndex(i);
					// スキルリストとスキルボタンのタッチ有効化
					chara.canTouchSkillList = Earth.Battle.LuaEvent.SkillListControl.IsTouchEnable(index);
					chara.extCanTouchSkillButton = Earth.Battle.LuaEvent.SkillButtonControl.IsTouchEnable(index);
				}
			}
		}

		/// <summary>
		/// マルチ時に見た目を変える
		/// </summary>
		/// <param name="partyNum"></param>
		public static void SetMultiMode(int partyNum) {
			// Only multiplayer battles change the character look.
			if(!SingletonMonoBehaviour<SubPartyMng>.instance.connect.IsMulti()) {
				return;
			}
			euiBattleWindow battleWindow;
			if (Window.Get(partyNum, out battleWindow, false)) {

				// The loop steps the enum from PC_1 to PC_4, so it relies on those values being
				// consecutive.
				for( eBATTLE_INDEX index = eBATTLE_INDEX.PC_1; index <= eBATTLE_INDEX.PC_4; ++index ) {
					var battleChara = battleWindow.GetChara( index );
					if( battleChara == null ) { continue; }

					// The local player's own characters get SetMultiMode(false); characters owned
					// by other players get true.
					if( SingletonMonoBehaviour<SubPartyMng>.instance.connect.IsMyChara(index) ) {
						battleChara.SetMultiMode(false);
					} else {
						battleChara.SetMultiMode(true);
					}
				}
			}
		}

		public static void SetNpc(int partyNum, string userCode, bool isNpc) {
			// Outside multiplayer, the NPC marking is skipped entirely.
			if( !Battle.Multi.Enable ) {
				return;
			}
			
			euiBattleWindow battleWindow;
			if (Window.Get(partyNum, out battleWindow, false)) {
				var retList = new List<euiBattleChara>();
				// Fills the list with every character whose user matches userCode, since one user
				// can own several members. Each one is then marked.
				battleWindow.GetChara( userCode, retList );

				for( int i = 0; i < retList.Count; ++i ) {
					retList[i].SetNpc(isNpc);
				}
			}
		}
	}
}
