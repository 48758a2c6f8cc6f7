/*
 * Runs the gacha top screen as a scene and provides static entry points that other code uses to
 * open the gacha screens. GacyaTop.Disp hands the info dictionary to euiGacya and starts it.
 * SceneMain loads the Shop_Chest_Top_UI prefab, waits until m_InfoList is non-null, then builds
 * the layout and raises isInit. SetVisible drives DispWait, which fades, waits for isInit and then
 * feeds the dictionary to the separate euiGacyaTop scene; hiding runs DispOffWait instead. The
 * remaining static classes mostly find or add one scene through nguiMng and either set its fields
 * and call StartScene then Disp, or hide or end it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// ガチャUIの処理クラス
/// </summary>
public class euiGacya : euiScene
{
	/// <summary>
	/// ガチャUI
	/// </summary>
	private nguiObject m_GacyaUi;

	/// <summary>
	/// Transform
	/// </summary>
	private Transform mTrans;

	/// <summary>
	/// ガチャTopUI
	/// </summary>
	private euiGacyaTop m_TopUi;

	/// <summary>
	/// ガチャを抜けるときの処理
	/// </summary>
	public Action OnGacyaEndAction = null;

	/// <summary>
	/// ウェイト中のコルーチン
	/// </summary>
	private IEnumerator m_DispWaitCor = null;

	/// <summary>
	/// ガチャ情報
	/// </summary>
	public Dictionary<string, commMysteryInfo> m_InfoList;

	/// <summary>
	/// TransformをPublic化
	/// </summary>
	public Transform cachedTransform { get { return mTrans; } }

	/// <summary>
	/// 終了時の後始末
	/// </summary>
	protected override void FinalizeScene()
	{
		// The top panel is a separate scene added through nguiMng in Load, and Unload does not
		// destroy it, so it is ended here first.
		SingletonMonoBehaviour<nguiMng>.instance.EndScene<euiGacyaTop>();

		Unload();

		// Forces a full garbage collection after Unload has released the prefab and the info
		// dictionary.
		SystemUtil.RunFullGC();
	}

	/// <summary>
	/// シーンのメイン
	/// </summary>
	/// <returns></returns>
	protected override IEnumerator SceneMain()
	{
		SingletonMonoBehaviour<Switcher>.instance.Set(Switcher.Mode.Menu);

		// 画面スケール計算
		m_transform.localScale = new Vector3(uiUtil.screenScale, uiUtil.screenScale, uiUtil.screenScale);

		// isInit stays false until Init has run. DispWait polls it, so showing the scene early
		// only fades and waits.
		isInit = false;

		Load();

		// 待合
		if(m_GacyaUi.isLoaded == false)
		{
			// Yields to the base-class loader only when the prefab is not yet loaded; an already
			// loaded prefab goes straight on.
			yield return WaitLoadObject(m_GacyaUi);
		}
		if(m_GacyaUi.isError == true)
		{
			// On a load error the scene ends itself and Init never runs, so isInit stays false.
			EndScene();
			yield break;
		}
		// Waits frame by frame until m_InfoList is assigned. GacyaTop.Disp assigns it before
		// StartScene, but its parameter defaults to null, and with null the scene stays here and
		// never becomes initialised.
		while(m_InfoList == null)
		{
			yield return null;
		}
		Init();

		isInit = true;
	}

	/// <summary>
	/// シーンのビジビリティ設定
	/// </summary>
	/// <param name="visible"></param>
	protected override void SetVisible(bool visible)
	{
		// 表示する状態が同じなら何もしないで終わる
		if(m_visible == visible)
		{
			// Repeated calls with the same visibility are ignored, so this path never starts the
			// show coroutine twice.
			return;
		}
		m_visible = visible;

		if(visible == true)
		{
			// ロードしてて、ロード完了していない物の優先度を高くする
			this.ChangeLoadPriority(m_GacyaUi);

			// m_DispWaitCor is non-null only while DispWait runs, because DispWait clears it at
			// its end, so it also marks that a show is in progress.
			if(m_DispWaitCor == null)
			{
				m_DispWaitCor = DispWait();
				CoroutineMng.Start(m_DispWaitCor);
			}
		}
		else
		{
			if(m_DispWaitCor != null)
			{
				// Hiding before Init has finished stops the pending show, so euiGacyaTop is not
				// started after the screen was hidden.
				CoroutineMng.Stop(m_DispWaitCor);
				m_DispWaitCor = null;
			}
			// Hiding runs in the same call, because DispOffWait is a plain method and not a
			// coroutine.
			DispOffWait();
		}
	}

	/// <summary>
	/// シーンの表示待ち→表示コルーチン
	/// </summary>
	/// <returns></returns>
	private IEnumerator DispWait()
	{
		//演出: ホワイトアウト
		SingletonMonoBehaviour<nguiMng>.instance.FadeOut(this, 1f, 0.375f);

		// Holds the reveal until SceneMain has loaded the prefab, received m_InfoList and run
		// Init.
		while(isInit == false)
		{
			yield return null;
		}

		//使い回しパネル：情報パネルを中央表示で出す(タップの生成はしない)
		SingletonMonoBehaviour<nguiMng>.instance.DispTopUI(this);

		//演出: アニメーション
		if(mTrans != null)
		{
			//ガチャの表示時は、このパネルをけす
			uiUtil.SetActive(mTrans, "Offset/Frend_Point_Info", false);
			uiUtil.PlayAnim(mTrans, "open");
		}

		//演出：表示実行かつアニメ完了後処理
		if((m_TopUi != null) && (m_InfoList.Count != 0))
		{
			// m_InfoList is non-null here because isInit is only set after SceneMain's null wait.
			// With an empty dictionary the top panel is not started at all.
			m_TopUi.SetRequestGacyaInfo(m_InfoList);
			m_TopUi.StartScene();
			m_TopUi.Disp();
		}

		// Clearing the handle lets a later SetVisible(true) start a fresh DispWait.
		m_DispWaitCor = null;
	}

	/// <summary>
	/// シーンの非表示待ち→非表示コルーチン
	/// </summary>
	private void DispOffWait()
	{
		//ガチャTopが消える
		SingletonMonoBehaviour<nguiMng>.instance.DispOffScene<euiGacyaTop>();

		//演出: アニメーション
		if(mTrans != null)
		{
			// Plays the close animation and deactivates the prefab in the same frame.
			uiUtil.PlayAnim(mTrans, "close");
			uiUtil.SetActive(mTrans, false);
		}

		//演出：非表示実行かつアニメ完了後処理
		SingletonMonoBehaviour<nguiMng>.instance.FadeIn(this, 0.375f);
	}

	/// <summary>
	/// シーン動作中か？
	/// </summary>
	/// <returns></returns>
	public override bool IsActive()
	{
		// Activity is delegated to uiUtil.IsActive on the loaded prefab.
		return uiUtil.IsActive(m_GacyaUi);
	}

	/// <summary>
	/// シーン再生中か？
	/// </summary>
	/// <returns></returns>
	public override bool IsPlay()
	{
		// Always reports playing, whatever the load or visibility state.
		return true;
	}

	//-----------------------------------------------------------

	/// <summary>
	/// リソースロード
	/// </summary>
	private void Load()
	{
		// The null checks keep an already loaded prefab or an existing top scene from being
		// created again.
		if (m_GacyaUi == null)
		{
			m_GacyaUi = LoadObject("Shop_Chest_Top_UI");
		}

		//使い回しパネル：情報パネル。Sceneにして、管理させる
		if (m_TopUi == null)
		{
			// The top panel is kept as its own scene in nguiMng rather than as part of this
			// prefab, which is why FinalizeScene ends it separately.
			m_TopUi = SingletonMonoBehaviour<nguiMng>.instance.AddMissingScene<euiGacyaTop>();
		}
	}

	/// <summary>
	/// リソースアンロード
	/// </summary>
	private void Unload()
	{
		// オブジェクト削除
		DestroyObject(ref m_GacyaUi);

		//オブジェクト削除：ガチャ情報用パネル
		if (m_InfoList != null)
		{
			// Clear empties the same dictionary the caller passed to GacyaTop.Disp, because
			// m_InfoList holds that reference and GacyaTop.Disp makes no copy.
			m_InfoList.Clear();
			m_InfoList = null;
		}
	}

	private void Init()
	{
		// Instantiates the loaded prefab under this scene's gameObject. mTrans is first set here
		// and is null before Init, which is why DispWait and DispOffWait check it.
		m_GacyaUi.Instantiate(gameObject);
		var trans = mTrans = m_GacyaUi.transform;

		// 初期化
		uiUtil.SetActive(trans, false);

		// FitWin has to run after Instantiate, because it positions and sizes parts of the
		// instance.
		FitWin(trans);

		// The prefab's own close button is removed, so this screen offers none.
		uiUtil.Destroy(trans.FindChild("Offset/Close_Button"));

		// Registers idle_out together with the open and close clips that DispWait and DispOffWait
		// play.
		uiUtil.InitAnim(trans, new string[] {
			"idle_out",
			"open",
			"close"
		});

		//--------------------------------------------------------

		//レイアウト
		uiUtil.SetLabelMsg(trans, "Offset/Title/label_Title", "SYS_GACYA");
	}

	/// <summary>
	/// ウインドウ微調整
	/// </summary>
	/// <param name="trans"></param>
	private void FitWin(Transform trans)
	{
		// Topの高さ分、ウインドウの位置をずらす
		trans.localPosition = new Vector3(0, 420);

		//ウインドウサイズ調整
		var window = euiLayoutBase.FindComponent<EarthUISprite>(trans, "Offset/Window_Offset/Message_Win");
		if (window != null)
		{
			// Keeps the window's width and sets its height to 1580. When the sprite is not found,
			// its size is left unchanged.
			window.SetDimensions(window.width, 1580);
		}
	}

	//-----------------------------------------------------------

	/// <summary>
	/// バックキー
	/// </summary>
	/// <param name="isDown"></param>
	public override void OnPressBackKey(bool isDown)
	{
		//ガチャメッセージポップアップがある場合は戻れない
		if (isDown == true)
		{
			//シーン状態を確認。ダイアログが開いてる場合には、戻れない
			if (!Earth.Dialog.CanDisp())
			{
				// Only a key press with isDown true is handled, and each guard below returns
				// without effect, starting with an open dialog. When none applies, the back key
				// quits the application instead of returning to another screen.
				return;
			}
			//ガチャ演出中は戻れない
			if( !SingletonMonoBehaviour<GacyaMng>.instance.IsSequenceEnd() )
			{
				// GacyaMng reports whether its draw sequence has ended; until it has, the key is
				// ignored.
				return;
			}
			//ガチャ演出選択中は戻れない
			if (SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiGacyaConfirm>() != null)
			{
				return;
			}
			//確率表示中は戻れない
			if (SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiGacyaRatioList>() != null)
			{
				return;
			}
			// An open notice detail scene also blocks the key.
			if (SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiNoticeDetail>() != null)
			{
				return;
			}
			//ランクアップ演出中は戻れない
			if (SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiRankUp>() != null)
			{
				return;
			}
			// Both rank-up scenes block the key, the unlock scene as well as the plain one.
			if (SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiRankUpUnlock>() != null)
			{
				return;
			}
			// ガチャ用ジェム購入UI表示中は戻れない
			if( SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiGemShop>() != null )
			{
				return;
			}

			//ポップアップが無い場合は処理が通る
			EarthUtil.QuitApplication();
		}
	}
}

namespace Earth.GacyaUI
{
	/// <summary>
	/// ガチャTop画面へのインターフェイス
	/// </summary>
	public static class GacyaTop
	{
		/// <summary>
		/// Both arguments default to null. With a null infoList the scene still loads, but
		/// SceneMain waits until m_InfoList is set.
		/// </summary>
		public static void Disp(Dictionary<string, commMysteryInfo> infoList = null, Action onGacyaEndAction = null)
		{
			var scene = SingletonMonoBehaviour<nguiMng>.instance.AddMissingScene<euiGacya>();
			if (scene != null)
			{
				// The fields are assigned before StartScene so that SceneMain finds m_InfoList
				// already set.
				scene.OnGacyaEndAction = onGacyaEndAction;
				scene.m_InfoList = infoList;
				scene.StartScene();
				scene.Disp();
			}
		}

		public static void DispOff()
		{
			SingletonMonoBehaviour<nguiMng>.instance.EndScene<euiGacya>();
			// Resets euiSceneMng.currentBtn to 0 once the gacha scene has been ended.
			SingletonMonoBehaviour<euiSceneMng>.instance.currentBtn = 0;
		}
	}

	/// <summary>
	/// ガチャ確認画面へのインターフェイス
	/// </summary>
	public static class GacyaConfirm
	{
		public static void OneMore()
		{
			// Does nothing unless a confirm scene exists. Otherwise it sends a draw request
			// flagged as one more, which skips GacyaSetup.
			var scene = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiGacyaConfirm>();
			if (scene != null)
			{
				scene.OneMoreRequestGacyaExec();
			}
		}
	}

	/// <summary>
	/// ガチャ演出へのインターフェイス
	/// </summary>
	public static class GacyaEffect
	{
		/// <summary>
		/// The item id defaults to a fixed literal. The matching record is taken from dbItem and
		/// set on the effect scene before it starts.
		/// </summary>
		public static void Start(Action onGacyaEndAction = null, string itemId = "ITME0001")
		{
			var scene = SingletonMonoBehaviour<nguiMng>.instance.AddMissingScene<euiGacyaResultEffect>();
			if (scene != null)
			{
				scene.Item = SingletonMonoBehaviour<dbItem>.instance.Get(itemId);
				scene.OnGacyaEndAction = onGacyaEndAction;
				scene.StartScene();
				scene.Disp();
			}
		}

		public static void End()
		{
			var scene = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiGacyaResultEffect>();
			if (scene != null)
			{
				scene.EndScene();
			}
		}
	}

	/// <summary>
	/// ガチャ結果画面へのインターフェイス
	/// </summary>
	public static class GacyaResult
	{
		/// <summary>
		/// Chooses the screen by the number of drawn ids. Exactly one shows euiGacyaResult with
		/// idList[0]; any other count, including zero, shows euiGacyaResultMultiple with the whole
		/// list.
		/// </summary>
		public static void Disp(commMysteryOepn getInfo, Action<bool, int> onGacyaEndAction = null)
		{
			//1個なら単体表示、複数なら一覧表示
			if (getInfo.idList.Count == 1)
			{
				var scene = SingletonMonoBehaviour<nguiMng>.instance.AddMissingScene<euiGacyaResult>();
				if (scene != null)
				{
					scene.GetInfo = getInfo.idList[0];
					scene.OnGacyaEndAction = onGacyaEndAction;
					scene.StartScene();
					scene.Disp();
				}
				else if (onGacyaEndAction != null)
				{
					// If no scene could be added, the callback still runs with (false, 0), so the
					// caller hears back even when nothing is shown.
					onGacyaEndAction(false, 0);
				}
			}
			else
			{
				var scene = SingletonMonoBehaviour<nguiMng>.instance.AddMissingScene<euiGacyaResultMultiple>();
				if (scene != null)
				{
					scene.GetInfo = getInfo.idList;
					scene.OnGacyaEndAction = onGacyaEndAction;
					scene.StartScene();
					scene.Disp();
				}
				else if (onGacyaEndAction != null)
				{
					onGacyaEndAction(false, 0);
				}
			}
		}
	}

	/// <summary>
	/// ガチャボーナス画面へのインターフェイス
	/// </summary>
	public static class GacyaResultBonus
	{
		/// <summary>
		/// Hands the bonus list and the end callback to euiGacyaResultBonus before starting it.
		/// </summary>
		public static void Disp(List<entityIdVal> bonusList, Action onGacyaEndAction = null)
		{
			var scene = SingletonMonoBehaviour<nguiMng>.instance.AddMissingScene<euiGacyaResultBonus>();
			if (scene != null)
			{
				scene.BonusList = bonusList;
				scene.OnGacyaEndAction = onGacyaEndAction;
				scene.StartScene();
				scene.Disp();
			}
		}
	}

	/// <summary>
	/// タッチで次へ表示へのインターフェイス
	/// </summary>
	public static class GacyaTouchNext
	{
		/// <summary>
		/// Reports false when no touch-next scene exists; otherwise it returns that scene's IsDisp.
		/// </summary>
		public static bool Is()
		{
			var scene = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiGacyaTouchNext>();
			if (scene != null)
			{
				return scene.IsDisp();
			}
			return false;
		}

		/// <summary>
		/// y defaults to -400 and is stored in m_PosY, together with colEnable, before the scene
		/// starts.
		/// </summary>
		public static void Disp(float y = -400f, bool colEnable = true)
		{
			var scene = SingletonMonoBehaviour<nguiMng>.instance.AddMissingScene<euiGacyaTouchNext>();
			if (scene != null)
			{
				scene.m_PosY = y;
				scene.m_ColEnable = colEnable;
				scene.StartScene();
				scene.Disp();
			}
		}

		/// <summary>
		/// DispOff hides an existing scene and End ends it; both do nothing when the scene is
		/// absent.
		/// </summary>
		public static void DispOff()
		{
			var scene = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiGacyaTouchNext>();
			if (scene != null)
			{
				scene.DispOff();
			}
		}

		public static void End()
		{
			var scene = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiGacyaTouchNext>();
			if (scene != null)
			{
				scene.EndScene();
			}
		}
	}

	/// <summary>
	/// ガチャスキップボタンへのインターフェイス
	/// </summary>
	public static class GacyaSkip
	{
		/// <summary>
		/// Stores the skip callback on euiGacyaSkip before starting it. DispOff and End below act
		/// only on a scene that already exists.
		/// </summary>
		public static void Disp(Action onGacyaSkipAction = null)
		{
			var scene = SingletonMonoBehaviour<nguiMng>.instance.AddMissingScene<euiGacyaSkip>();
			if (scene != null)
			{
				scene.OnGacyaSkipAction = onGacyaSkipAction;
				scene.StartScene();
				scene.Disp();
			}
		}

		public static void DispOff()
		{
			var scene = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiGacyaSkip>();
			if (scene != null)
			{
				scene.DispOff();
			}
		}

		public static void End()
		{
			var scene = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiGacyaSkip>();
			if (scene != null)
			{
				scene.EndScene();
			}
		}
	}
}
