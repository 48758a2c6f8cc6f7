namespace Earth.BattleUI
{
	/// <summary>
	/// バトルウィンドウ関連のメソッド群
	/// </summary>
	public static class Window
	{
		/// <summary>
		/// ロードして生成して再生
		/// </summary>
		public static void PreloadAndSetup()
		{
			// AddMissingScene is used so a second call reuses the existing battle window instead
			// of adding another one.
			euiBattleWindow ui = SingletonMonoBehaviour<nguiMng>.instance.AddMissingScene<euiBattleWindow>();
			ui.PreloadAndSetup();
		}

		/// <summary>
		/// 生成済みのバトルウィンドウを取得
		/// </summary>
		/// <param name="partyNum">パーティ番号</param>
		/// <param name="windowUI">バトルウィンドウ</param>
		/// <param name="logError">存在しなかった場合にエラーを出すとき true</param>
		public static bool Get(int partyNum, out euiBattleWindow windowUI, bool logError = true)
		{
			// 生成済みのバトルウィンドウを返す
			windowUI = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiBattleWindow>();
			// partyNum and logError are not consulted; the single registered battle window is
			// returned for every party, and nothing is logged when it is missing.
			if (windowUI != null)
				return true;

			return false;
		}

		/// <summary>
		/// バトルウィンドウを開く
		/// </summary>
		public static void Open(int partyNum)
		{
			// バトル画面も内部仕様を維持
			SingletonMonoBehaviour<euiSceneMng>.instance.OpenBattleWindow(partyNum);
		}

		/// <summary>
		/// バトルウィンドウを閉じる
		/// </summary>
		public static void Close(int partyNum)
		{
			// バトル画面も内部仕様を維持
			SingletonMonoBehaviour<euiSceneMng>.instance.CloseBattleWindow(partyNum);
		}

		/// <summary>
		/// バトルが終了した後に再生する演出が再生中か確認する
		/// </summary>
		/// <param name="partyNum">パーティ番号</param>
		/// <returns>(bool) true:まだ再生中  false:再生してない(勝敗確認タイミングによってはfalseの場合でもまだ再生中 ※予定)</returns>
		public static bool IsPlay(int partyNum)
		{
			// バトル画面も内部仕様を維持
			return SingletonMonoBehaviour<euiSceneMng>.instance.IsPlayMissionEffect();
		}

		/// <summary>
		/// 操作可能なボタンを操作可能にする(朧ローディングを消す)
		/// </summary>
		/// <param name="partyNum">パーティ番号</param>
		public static void SwitchOpen(int partyNum)
		{
			euiBattleWindow win;
			// Every helper below passes logError false and silently does nothing when no battle
			// window exists yet.
			if (Get(partyNum, out win, false)) {
				// オートスキル
				win.itemUI.canTouch = false;		// 一旦タッチ不可にして
				win.itemUI.canTouch = true;		// タッチ可能な状態にする
				win.itemUI.canUse = true;		// 使用可能状態にする
				win.itemUI.Disp();
				// 入れ替え
				win.switchUI.canTouch = false;	// 一旦タッチ不可にして
				win.switchUI.canTouch = true;	// タッチ可能な状態にする
				win.switchUI.Disp();
			}
		}

		/// <summary>
		/// 操作可能なボタンを操作不能にする(朧ローディングを出す)
		/// </summary>
		/// <param name="partyNum">パーティ番号</param>
		public static void SwitchClose(int partyNum)
		{
			euiBattleWindow win;
			if (Get(partyNum, out win, false)) {
				// オートスキル
				win.itemUI.DispOff();
				// 入れ替え
				win.switchUI.DispOff();
			}
		}

		/// <summary>
		/// ターゲットカーソルを表示する
		/// </summary>
		/// <param name="partyNum">パーティ番号</param>
		/// <param name="target">指定ターゲット案最下位の子キャラ</param>
		/// <param name="playerIndex">プレイヤーとして入力したバトルインデックス(ターゲットカーソルの位置決定に使用)</param>
		public static void ShowTargetCursor(int partyNum, SubChara target, eBATTLE_INDEX playerIndex)
		{
			euiBattleWindow win;
			if (Get(partyNum, out win, false)) {
				if (win.effectUI != null) {
					win.effectUI.ShowTargetCursor(target, playerIndex);
				}
			}
		}

		/// <summary>
		/// ターゲットカーソルを非表示にする
		/// </summary>
		/// <param name="partyNum">パーティ番号</param>
		/// <param name="playerIndex">どのプレイヤーに対しての操作なのか</param>
		public static void HideTargetCursor(int partyNum, eBATTLE_INDEX playerIndex)
		{
			euiBattleWindow win;
			if (Get(partyNum, out win, false)) {
				if (win.effectUI != null) {
					win.effectUI.HideTargetCursor(playerIndex);
				}
			}
		}
		/// <summary>
		/// ターゲットカーソルを表示する(敵専用メソッド)
		/// </summary>
		/// <param name="partyNum">パーティ番号</param>
		/// <param name="enemyOrder">敵順位(敵の場合 1〜)</param>
		/// <param name="playerIndex">プレイヤーとして入力したバトルインデックス(ターゲットカーソルの位置決定に使用)</param>
		public static void ShowTargetCursor(int partyNum, int enemyOrder, eBATTLE_INDEX playerIndex)
		{
			// Returns quietly when the party or the enemy cannot be found, so a stale enemy order
			// shows no cursor.
			SubParty party = SingletonMonoBehaviour<SubPartyMng>.instance.Get(partyNum);
			if (party == null)
				return;

			// ここで探し出して渡す
			SubChara target = party.GetSubCharaFromBattleID((eBATTLE_INDEX)(enemyOrder - 1));
			if (target == null)
				return;

			Window.ShowTargetCursor(partyNum, target, playerIndex);
		}


		/// <summary>
		/// キャラが選択されている状態をキャンセルする
		/// </summary>
		/// <param name="partyNum">パーティ番号</param>
		public static void CancelSelectChara(int partyNum)
		{
			euiBattleWindow win;
			if (Get(partyNum, out win, false)) {
				// null cancels the selection without naming a battle index; the overload below
				// passes one.
				win.OnCancelSelectChara(null);
			}
		}

		/// <summary>
		/// キャラが選択されている状態をキャンセルする
		/// </summary>
		/// <param name="partyNum">パーティ番号</param>
		public static void CancelSelectChara(int partyNum, eBATTLE_INDEX index)
		{
			euiBattleWindow win;
			if (Get(partyNum, out win, false)) {
				win.OnCancelSelectChara(index);
			}
		}

		/// <summary>
		/// リタイア結果を設定する
		/// </summary>
		/// <param name="partyNum">パーティ番号</param>
		public static void OnRetire(int partyNum, bool isRetire)
		{
			euiBattleWindow win;
			if (Get(partyNum, out win, false)) {
				if (win.onRetireCallback != null) {
					// リタイア結果は bool で返す（リタイアするとき true）
					win.onRetireCallback(isRetire);
				}
			}
		}

		/// <summary>
		/// スキル詳細ポップアップを開く
		/// </summary>
		/// <param name="partyNum">パーティ番号</param>
		/// <param name="button">スキルボタン</param>
		/// <param name="OnCloseDetailPopup">スキル詳細のポップアップを閉じたとき呼ばれるコールバック(nullを渡すと処理を行わない）</param>
		public static void OpenDetailPopup(int partyNum, infoSkillOrb info, euiBattleSkillButton button, System.Action OnCloseDetailPopup = null)
		{
			euiBattleWindow win;
			if (Get(partyNum, out win, false)) {
				//	表示
				int playerPos = UnityEngine.Mathf.Clamp(button.partyOrder - 1, 0, GAMEDEFINE.PARTY_MEMBER_MAX);
				var box = button.GetComponentInChildren<UnityEngine.BoxCollider>();
				UnityEngine.Vector3 pos = button.transform.localPosition;
				// Adding the collider centre and size moves the anchor to the button's far corner
				// so the popup's left edge sits beside the button.
				pos = pos + box.center + box.size;	//	ポップアップの左端に来るようにする
				uiUtil.LocalPosToScreenPos(ref pos, button.transform.parent);
				// The callback is wrapped so that a null OnCloseDetailPopup is never invoked.
				SkillDetailPopup.Open(info, playerPos, pos, () => {
					if (OnCloseDetailPopup != null)
						OnCloseDetailPopup();
				});
			}
		}

		/// <summary>
		/// アイテム詳細ポップアップを開く
		/// </summary>
		/// <param name="partyNum">パーティ番号</param>
		/// <param name="itemId">アイテムID</param>
		/// <param name="index">配置位置</param>
		/// <param name="itemObj">アイテムのオブジェクト</param>
		/// <param name="OnCloseDetailPopup">アイテム詳細のポップアップを閉じたとき呼ばれるコールバック(nullを渡すと処理を行わない）</param>
		public static void OpenDetailPopup(int partyNum, string itemId, int index, UnityEngine.GameObject itemObj, System.Action OnCloseDetailPopup = null)
		{
			//	イテム詳細ポップアップ
			euiItemDetail scene = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiItemDetail>();
			// The item detail scene is created on first use and reused afterwards.
			if (scene == null)
				scene = SingletonMonoBehaviour<nguiMng>.instance.AddScene<euiItemDetail>();

			// A popup already on screen is left as it is, so a second tap while it is open does
			// nothing.
			if(!scene.IsDisp())
			{
				if (!string.IsNullOrEmpty(itemId))
				{

					//	表示
					var box = itemObj.GetComponentInChildren<UnityEngine.BoxCollider>();
					UnityEngine.Vector3 pos = itemObj.transform.localPosition;
					pos += box.size;	//	ポップアップの左端に来るようにする
					uiUtil.LocalPosToScreenPos(ref pos, itemObj.transform.parent);

					// All fields are set before StartScene so the scene starts in battle mode with
					// this item.
					scene.m_euiList = null;
					scene.SetInfo(itemId);
					scene.m_isDispCount = false;					//	所持数を表示しない
					scene.m_isDispImplant = false;					//	威力表示を表示しない
					scene.m_BattleMode = true;						//	バトルモード
					scene.m_BattleDeployIndex = index;				//	配置位置
					scene.m_BattleDeployPosY = pos.y;				//	表示位置Y座標
					scene.m_CloseCallBack = () => {
						if (OnCloseDetailPopup != null)
							OnCloseDetailPopup();
					};

					scene.StartScene ();
					scene.ChangeLoadPriority (10);
					scene.Disp();

				}
			}
		}

		/// <summary>
		/// スキル詳細ポップアップを閉じる
		/// </summary>
		public static void CloseSkillDetailPopup()
		{
			SkillDetailPopup.Close();
		}

		/// <summary>
		/// アイテム詳細ポップアップを閉じる
		/// </summary>
		public static void CloseItemDetailPopup()
		{
			euiItemDetail scene = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiItemDetail>();
			if (scene != null)
				scene.DispOff();
		}

		/// <summary>
		/// フロントで動くコンテンツを管理する場所を取得する
		/// </summary>
		/// <param name="partyNum">パーティ番号</param>
		/// <param name="frontWindowUI">フロントで指定するコンテンツを管理する場所</param>
		/// <returns>成功時:true, 失敗時:false</returns>
		public static bool Front(int partyNum, out euiBattleWindowFront frontWindowUI)
		{
			frontWindowUI = null;
			euiBattleWindow win;
			// バトルウィンドウ取得
			Window.Get (partyNum, out win, false);
			if (win == null)
				return false;

			frontWindowUI = win.frontWindow;
			return true;
		}

		/// <summary>
		/// 発動速度の倍率系は仕様が複雑なので、クラス化する
		/// </summary>
		public static class MasterSkillCastSpeedRate
		{
			/// <summary>
			/// 速度倍率を変更する
			/// </summary>
			/// <param name="partyNum">パーティ番号</param>
			/// <param name="speedRate">倍率</param>
			public static void Set(int partyNum, float speedRate)
			{
				euiBattleWindow win;
				if (Window.Get(partyNum, out win, false))
				{
					win.masterSkillCastSpeedRate = speedRate;
				}
			}

			/// <summary>
			/// 速度を 100% に変更する
			/// </summary>
			/// <param name="partyNum">パーティ番号</param>
			public static void Reset(int partyNum)
			{
				euiBattleWindow win;
				if (Window.Get(partyNum, out win, false))
				{
					win.masterSkillCastSpeedRate = 1f;
				}
			}

			/// <summary>
			/// 味方側の発動速度倍率のみを標準に戻す
			/// 主に「発動速度アップ」を対象
			/// </summary>
			/// <param name="partyNum">パーティ番号</param>
			public static void ResetParty(int partyNum)
			{
				euiBattleWindow win;
				if (Window.Get(partyNum, out win, false))
				{
					win.partySkillCastMasterSpeedRate = 1f;
				}
			}

			/// <summary>
			/// 敵側の発動速度倍率のみを標準に戻す
			/// 主に「発動速度ダウン」を対象
			/// </summary>
			/// <param name="partyNum">パーティ番号</param>
			public static void ResetEnemy(int partyNum)
			{
				euiBattleWindow win;
				if (Window.Get(partyNum, out win, false))
				{
					win.enemySkillCastMasterSpeedRate = 1f;
				}
			}

			/// <summary>
			/// 味方側の発動速度倍率を取得する
			/// </summary>
			/// <param name="partyNum">パーティ番号</param>
			public static float GetParty(int partyNum)
			{
				euiBattleWindow win;
				if (Window.Get(partyNum, out win, false))
				{
					return win.partySkillCastMasterSpeedRate;
				}
				// 0 is returned when no window exists, which is not the 1 that Reset uses as the
				// normal rate.
				return 0f;
			}

			/// <summary>
			/// 敵側の発動速度倍率を取得する
			/// </summary>
			/// <param name="partyNum">パーティ番号</param>
			public static float GetEnemy(int partyNum)
			{
				euiBattleWindow win;
				if (Window.Get(partyNum, out win, false))
				{
					return win.enemySkillCastMasterSpeedRate;
				}
				return 0f;
			}
		} // END class MasterSkillCastSpeedRate
	} // END class Window
}
