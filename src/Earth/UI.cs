/*
 * A static facade that forwards UI requests from game code to two singleton managers. Scene mode,
 * title flow, popup checks and clearing go to the scene manager. Lookups of open screens go to the
 * NGUI manager, which receives member status, face image, battle report and stamina updates. Each
 * update method fetches its screen by type and does nothing when that screen is not present, so
 * callers can send updates whatever is on display. Only the member and report methods first check
 * nguiMng.IsNULL; the stamina, IsDisp and IsActive methods use the instance directly.
 */
namespace Earth
{
	//------------------------------------------------------------------------------------
	/// <summary>
	/// UIシステムのAPIクラス
	/// </summary>
	public static class UI
    {
        /// <summary>
        /// Static, so the value lasts for the whole run and is shared by every caller; Clear below
        /// does not reset it.
        /// </summary>
        public static bool buyStamina = false;
        //------------------------------------------------------------------------------------
        /// <summary>
        /// 現在のシーンモードを取得/設定する
        /// </summary>
        public static eUISceneMode	SceneMode
		{
			// The mode is stored on the scene manager, not in this class, so reads and writes
			// always reflect that singleton.
			set{ SingletonMonoBehaviour<euiSceneMng>.instance.mode = value; }
			get{ return SingletonMonoBehaviour<euiSceneMng>.instance.mode; }
		}

		//------------------------------------------------------------------------------------
		/// <summary>
		/// シーンを変更中か調べる
		/// </summary>
		public static bool	IsSceneChanging()
		{
			return SingletonMonoBehaviour<euiSceneMng>.instance.IsChanging();
		}
		//------------------------------------------------------------------------------------
		/// <summary>
		/// ポップアップ可能か調べる
		/// </summary>
		public static bool	CanPopup()
		{
			return SingletonMonoBehaviour<euiSceneMng>.instance.CanPopup();
		}
		//------------------------------------------------------------------------------------
		/// <summary>
		/// UIのデータをクリアする
		/// </summary>
		public static void	Clear()
		{
			// Resets the scene manager and the NGUI manager first, then the static caches of
			// sprites, labels and texts, and Dialog last.
			SingletonMonoBehaviour<euiSceneMng>.instance.Clear();
			SingletonMonoBehaviour<nguiMng>.instance.Clear();
			EarthUISprite.Clear();
			EarthUILabel.Clear();
			EarthUIText.Clear();
			
			Dialog.Clear();
		}

		//------------------------------------------------------------------------------------
		/// <summary>
		/// タイトルシーンを開始する
		/// </summary>
		public static void	StartTitle(eUITitleMode titleMode, object arg=null)
		{
			// The optional arg is passed through unchanged, so its meaning depends on titleMode as
			// the scene manager interprets it.
			SingletonMonoBehaviour<euiSceneMng>.instance.StartTitle(titleMode, arg);
		}
		//------------------------------------------------------------------------------------
		/// <summary>
		/// タイトルシーンが更新中か
		/// </summary>
		public static bool	IsTitleUpdate()
		{
			// Forwards to the scene manager's IsUpdate, so the answer covers whatever scene that
			// manager is currently running.
			return SingletonMonoBehaviour<euiSceneMng>.instance.IsUpdate();
		}

		//------------------------------------------------------------------------------------
		/// <summary>
		/// タイトルのキャラ作成シーンだけ先に起動しておく
		/// </summary>
		public static void	LoadTitleCharaMake()
		{
			SingletonMonoBehaviour<euiSceneMng>.instance.LoadTitleCharaMake();
		}

		//------------------------------------------------------------------------------------
		/// <summary>
		/// シーンを開始する
		/// </summary>
		public static void	StartScenes()
		{
			// The scene start runs before dispOK is set to true on the NGUI manager.
			euiSceneStart.Start();
            SingletonMonoBehaviour<nguiMng>.instance.dispOK = true;
		}

		//------------------------------------------------------------------------------------
		/// <summary>
		/// メンバーのステータスを変更
		/// </summary>
		public static void	ChangeMemberStatus(entityMember member)
		{
			// Skips the update when the NGUI manager does not exist. If it exists but no battle
			// window is open, the update is also dropped.
			if( !nguiMng.IsNULL ){
				euiBattleWindow main = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiBattleWindow>();
				if( main != null ){
					main.UpdateMember(member);
				}
			}
		}

		//------------------------------------------------------------------------------------
		/// <summary>
		/// フェイスイメージの変更
		/// </summary>
		public static void	ChangeMemberFaceImage(entityMember member)
		{
			if( !nguiMng.IsNULL && member != null ){
				// Only the member at party 1, order 1 changes the top menu icon. For example,
				// partynum 2 with partyorder 1 skips it but still reaches the avatar screen below.
				if( member.partynum == 1 && member.partyorder == 1)
				{
					euiTopMenu main = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiTopMenu>();
					if (main != null)
					{
						main.SetPartyIconImage(member.faceImage);
					}
				}

				// Runs for any member, whatever its party position, whenever the avatar swap
				// screen is open.
				euiPartyEquipAvaterMode	userSwap = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiPartyEquipAvaterMode>();
				if (userSwap != null)
				{
					userSwap.UpdatefaceImage( member );
				}
			}
		}

		//------------------------------------------------------------------------------------
		/// <summary>
		/// レポートを追加
		/// </summary>
		public static void	AddReport(entityReport entity)
		{
			if( !nguiMng.IsNULL ){
				euiBattleWindow main = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiBattleWindow>();
				if( main != null ){
					main.AddReport(entity);
				}
			}
		}

		//------------------------------------------------------------------------------------
		/// <summary>
		/// クエスト進行状態変化
		/// </summary>
		public static void	UpdateQuest(eQUEST_PROGRESS progress, string questId)
		{
		}

		//------------------------------------------------------------------------------------
		/// <summary>
		/// モンスターの画像を取得する
		/// </summary>
		public static string	GetMonsterImage(string monsterId)
		{
			// The kind id from the monster table doubles as the image id. A null or empty kind
			// returns null without calling GetImageInfo.
			string imgId = SingletonMonoBehaviour<dbMonster>.instance.GetKindIdFromMonsterId(monsterId);
			return System.String.IsNullOrEmpty(imgId) ? null : Obj.File.GetImageInfo(imgId);
		}

        //------------------------------------------------------------------------------------
        /// <summary>
        /// 指定画面が表示されているか
        /// </summary>
        public static bool IsDisp<T>() where T : euiScene
        {
            return SingletonMonoBehaviour<nguiMng>.instance.IsDispScene<T>();
        }

        //------------------------------------------------------------------------------------
        /// <summary>
        /// 指定画面がアクティブか
        /// </summary>
        public static bool IsActive<T>() where T : euiScene
        {
            return SingletonMonoBehaviour<nguiMng>.instance.IsActiveScene<T>();
        }

        //------------------------------------------------------------------------------------
        /// <summary>
        /// スタミナの更新
        /// </summary>
        public static void	UpdateStamina(bool playAnim)
        {
            // Unlike the battle-window methods, this reaches the NGUI instance without an IsNULL
            // check first.
            euiTopStamina main = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiTopStamina>();
            if (main != null) {
                main.SyncValue(playAnim);
            }
        }

        //------------------------------------------------------------------------------------
        /// <summary>
        /// スタミナアニメ停止
        /// </summary>
        public static void StopStaminaAnim()
        {
            euiTopStamina main = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiTopStamina>();
            if (main != null) {
                main.StopMaxAnim();
            }
        }

        //------------------------------------------------------------------------------------
        /// <summary>
        /// スタミナのアニメ再生中か
        /// </summary>
        public static bool IsPlayStamina()
        {
            euiTopStamina main = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiTopStamina>();
            // When no stamina screen is found, the animation counts as not playing.
            return main != null ? main.IsPlayAnim() : false;
        }
    }
}
