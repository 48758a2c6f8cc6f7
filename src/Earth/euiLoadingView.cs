/*
 * Shows a spinning loading icon with a status message, and the static Earth.LoadingView wrapper
 * finds, shows, hides and removes it through nguiMng. SceneMain loads the "Load_Icon" object,
 * waits for it, ends the scene on a load error, and otherwise runs Init, which instantiates the
 * object, sets up the "loop"/"close" animations and leaves it inactive. Visibility changes play
 * "loop" or "close". The "close" animation event either ends the scene, when m_unload was set by
 * DispOff(true), or just deactivates the object. Every frame, Update refreshes the message, turns
 * the icon, picks the screen position and hides the view while a dialog, caution screen or title
 * download scene is up.
 */
using UnityEngine;
using System.Collections;

// ローディングビュー.
public class euiLoadingView : euiScene
{
	public static readonly float ViewTimeMin = 0.5f;		// 表示は0.5秒だけ保証.
	public static readonly float SessionViewStart = 3.0f;	// 通信中は表示を3秒だけ保証.
	public static readonly float SessionViewEnd = 0.1f;		// 通信切断間際は表示を0.1秒だけ保証.

	private nguiObject m_obj;
	/// <summary>
	/// Set by DispOff(bool); when true, a finished close ends the whole scene instead of only
	/// deactivating the object.
	/// </summary>
	private bool m_unload = false;
	/// <summary>
	/// Counts UpdateLabel calls since connection activity was last seen; reset to 0 while
	/// connecting, so the old message is held for a short grace period.
	/// </summary>
	private int m_msgChangeTime = 0;
	private Transform m_rotTarget = null;
	/// <summary>
	/// Degrees added to the icon's z angle per frame; derived in Init.
	/// </summary>
	private float m_rotSpeed = 0f;
	/// <summary>
	/// True while DispOffByUpdate has forced the view hidden; Update clears it once no blocking
	/// screen remains.
	/// </summary>
	private bool m_hide = false;

	public uiUtil.Point point
	{
		get
		{
			return m_point;
		}

		private set
		{
			// Update assigns this every frame, so the change check keeps the transform from being
			// rewritten each time.
			if( m_point != value )
			{
				m_point = value;
				UpdatePoint();
			}
		}
	}

	private bool m_activeMsg = true;
	/// <summary>
	/// -1 means no message has been written yet, so the first UpdateLabel writes the label whatever
	/// type it picks.
	/// </summary>
	private int m_msgType = -1;
	private uiUtil.Point m_point = uiUtil.Point.Center;
	/// <summary>
	/// Accumulated rotation; z keeps growing by m_rotSpeed each frame.
	/// </summary>
	private Vector3 m_rot = Vector3.zero;

	// 初期化処理開始.
	protected override IEnumerator SceneMain()
	{
		// Cleared first so LoadingView.IsLoaded reports false until Init has finished.
		isInit = false;

		// Does nothing if LoadingView.Load already requested the object.
		Load();
		while( !IsLoaded() ) yield return null;

		if( IsError() == true )
		{
			EndScene();
			yield break;
		}

		Init();

		isInit = true;
		yield break;
	}

	// 終了処理.
	override protected void FinalizeScene()
	{
		Unload();
	}

	// モジュールを読み込み.
	public void Load()
	{
		if( m_obj == null )
		{
			m_obj = LoadObjectInApp("Load_Icon");
		}
	}

	// モジュールを破棄.
	public void Unload()
	{
		m_rotTarget = null;
		if( m_obj != null )
		{
			m_obj.Unload();
			m_obj = null;
		}
	}

	// ロード完了したか.
	public bool IsLoaded()
	{
		// A null object counts as loaded, so the wait loop in SceneMain cannot hang on it.
		if( m_obj != null && !m_obj.isLoaded )
		{
			return false;
		}
		return true;
	}

	// ロードエラーになったか.
	public bool IsError()
	{
		if( m_obj != null && m_obj.isError )
		{
			return true;
		}
		return false;
	}

	// 画面消去しモジュールを破棄.
	public void DispOff( bool unload )
	{
		// Stored before the base DispOff runs, because SetVisible(false) and the close event both
		// read it.
		m_unload = unload;
		DispOff();
	}

	// 表示状態の設定.
	// Reentrant非対応.
	protected override void SetVisible( bool visible )
	{
		if( m_visible != visible )
		{
			m_visible = visible;
			UpdateVisible();
		}
		else if( !visible && !IsActive() && m_unload )
		{
			// 表示を切る
			EndScene();
		}
	}

	// 表示状態の更新.
	public void UpdateVisible()
	{
		if( m_obj != null && m_obj.gameObject != null )
		{
			UpdateLabel();

			uiUtil.SetActive( m_obj.transform, PathLabel1, m_activeMsg );
			uiUtil.SetActive( m_obj.transform, PathLabel2, m_activeMsg );

			// While force-hidden, animations are skipped so "loop" cannot override the forced
			// close.
			if( !m_hide )
			{
				string toAnim = (m_visible == true)? "loop": "close";
				// This method is called repeatedly, so it only starts an animation when it differs
				// from the last one played.
				if( uiUtil.GetLastAnim(m_obj.transform) != toAnim )
				{
					uiUtil.PlayAnim( m_obj.transform, toAnim );
				}
			}
		}
	}

	// メッセージを表示するか.
	public void SetActiveMsg( bool active )
	{
		m_activeMsg = active;
		UpdateVisible();
	}

	// 子供のアクティブを設定.
	void SetChildrenActive( bool visible )
	{
		if( m_obj != null && m_obj.transform != null )
		{
			for( int i = 0; i < m_obj.transform.childCount; ++i )
			{
				m_obj.transform.GetChild(i).gameObject.SetActive(visible);
			}
		}
	}

	void Init()
	{
		if( m_obj != null )
		{
			// Setup runs only on first instantiation; a later Init only refreshes the label,
			// position and visibility.
			if( m_obj.gameObject == null )
			{
				m_obj.Instantiate( m_transform );
				uiUtil.InitAnim( m_obj.transform, new string[]{ "loop","close" } );
				uiUtil.RegisterAnimCallBack( m_obj.transform, OnAnimEvent );

				// バージョン表示はしない.
				uiUtil.Destroy( m_obj.transform.FindChild( PathLabelVer ) );

				uiUtil.SetLabelMsg( m_obj.transform, PathLabel2, "APP_COMPLETE" );

				// ローディングアイコンのぐるぐる.
				m_rotTarget = m_obj.transform.FindChild( "Icon_Obj/Icon_a" );
				// E.g. at a target of 30 fps, -360 / 30 = -12 degrees per frame, one full turn per
				// second.
				m_rotSpeed = RotZPerSec / Application.targetFrameRate;
			}

			UpdateLabel();
			UpdatePoint();

			// 最初に不可視にしておく.
			uiUtil.SetActive( m_obj, false );
			UpdateVisible();
		}
	}

	void UpdateLabel()
	{
		if( m_obj != null && m_obj.transform != null )
		{
			int toMsgType = -1;

			// Priority: an active session connection, then a synchronous asset download; either
			// one shows the connecting message.
			if( toMsgType == -1 && SingletonMonoBehaviour<SessionMng>.IsInstance() )
			{
				if( SingletonMonoBehaviour<SessionMng>.instance.isConnecting )
				{
					toMsgType = MsgTypeConnecting;
					m_msgChangeTime = 0;
				}
			}
			if( toMsgType == -1 && SingletonMonoBehaviour<AssetDownloader>.IsInstance() )
			{
				if( SingletonMonoBehaviour<AssetDownloader>.instance.GetSyncDownloading() )
				{
					toMsgType = MsgTypeConnecting;
					m_msgChangeTime = 0;
				}
			}
			
			if( toMsgType == -1 )
			{
				// With no activity, the previous message is kept for MsgChangeTimeMargin more
				// calls. After connecting stops, "connecting" stays for 30 calls and then switches
				// to loading.
				if( m_msgType != -1 && m_msgChangeTime < MsgChangeTimeMargin )
				{
					toMsgType = m_msgType;
					m_msgChangeTime++;
				}
				else
				{
					toMsgType = MsgTypeLoading;
				}
			}

			if( m_msgType != toMsgType )
			{
				m_msgType = toMsgType;
				string toMsgId = (m_msgType == MsgTypeConnecting)? MsgIdConnecting: MsgIdLoading;
				uiUtil.SetLabelMsg( m_obj.transform, PathLabel1, toMsgId );
			}
		}
	}

	void UpdatePoint()
	{
		if( m_obj != null && m_obj.transform != null )
		{
			float scale = uiUtil.screenScale;
			switch( m_point )
			{
			case uiUtil.Point.BottomRight:
				// Right-aligned by half of SizeX. With scale 1, screenRight 480 and screenBottom
				// -320, the position is (420, -260).
				m_obj.transform.localPosition = new Vector3( SizeX * -0.5f * scale + uiUtil.screenRight, PosY * scale + uiUtil.screenBottom );
				m_obj.transform.localScale = Vector3.one * scale;
				break;
			default:
				// The centered layout is also 1.25 times larger than the corner layout.
				m_obj.transform.localPosition = new Vector3( PosX * scale, PosY * scale );
				m_obj.transform.localScale = Vector3.one * scale * ScaleCenter;
				break;
			}
		}
	}

	void OnAnimEvent( GameObject obj, string t )
	{
		if( t == "close" )
		{
			// 消去時は表示を切る.
			if( m_unload == true )
			{
				EndScene();
			}
			else
			{
				// 後で表示の場合は破棄しない.
				uiUtil.SetActive( m_obj, false );
			}
		}
	}

	void Update()
	{
		UpdateLabel();
		if( m_rotTarget != null )
		{
			m_rotTarget.localEulerAngles = m_rot;
			m_rot.z += m_rotSpeed;
		}

		// Moves to the bottom-right corner whenever any web view is registered, and back to the
		// center otherwise.
		point = (0 < SingletonMonoBehaviour<StaticComponentMng>.instance.webViews.Count)? uiUtil.Point.BottomRight: uiUtil.Point.Center;

		if( Earth.Dialog.IsDisp() || Earth.TitleUI.Caution.IsActive() || nguiMng.instance.GetScene<euiTitleDownloading>() != null )
		{
			DispOffByUpdate();
		}
		else if( m_hide )
		{
			m_hide = false;
			// The view was hidden without a close event ending it, so a pending unload is carried
			// out here; otherwise the normal animation is restored.
			if( !m_visible && m_unload )
			{
				EndScene();
			}
			else
			{
				UpdateVisible();
			}
		}
	}

	/// 強制的に画面を消す.
	private void DispOffByUpdate()
	{
		if( !m_hide )
		{
			m_hide = true;
			// Plays close and deactivates at once rather than waiting for the animation event.
			uiUtil.PlayAnim( m_obj.transform, "close" );
			uiUtil.SetActive( m_obj, false );
		}
	}

	private static readonly float PosX = 0f;
	private static readonly float PosY = 60f;

	private static readonly float SizeX = 120f;
	private static readonly float SizeY = 120f;

	private static readonly float RotZPerSec = -360f;
	private static readonly float ScaleCenter = 1.25f;

	private static readonly string PathLabel1 = "Mes Label1";
	private static readonly string PathLabel2 = "Mes Label2";
	private static readonly string PathLabelVer = "Ver_Label";

	private static readonly int MsgTypeLoading = 0;
	private static readonly int MsgTypeConnecting = 1;
	private static readonly string MsgIdLoading = "APP_LOADING";
	private static readonly string MsgIdConnecting = "APP_CONNECTING";
	/// <summary>
	/// Counted in UpdateLabel calls, which happen mostly once per frame from Update.
	/// </summary>
	private static readonly int MsgChangeTimeMargin = 30;
}

namespace Earth
{
	// ローディングビュー.
	public static class LoadingView
	{
		// 新しく読み込みを開始.
		public static euiLoadingView Load()
		{
			euiLoadingView ret = nguiMng.instance.AddMissingScene<euiLoadingView>( -1 );

			// 予め読み込んでおく.
			ret.Load();

			return ret;
		}

		// ロード完了したか.
		public static bool IsLoaded()
		{
			euiLoadingView lv = Get();
			// No scene counts as loaded, so callers waiting on this do not block.
			return (lv != null)? lv.isInit: true;
		}

		// 取得.
		public static euiLoadingView Get()
		{
			return nguiMng.instance.GetScene<euiLoadingView>();
		}

		// 画面表示のみ.
		public static void Disp( bool activeMsg = true )
		{
			SingletonMonoBehaviour<euiSceneMng>.instance.OnDispLoadingView();
			DispImpl( activeMsg );
		}

		// 画面表示のみ.
		public static void DispImpl( bool activeMsg = true )
		{
			euiLoadingView lv = nguiMng.instance.StartMissingScene<euiLoadingView>( -1 );
			if( lv != null )
			{
				lv.SetActiveMsg( activeMsg );
				lv.Disp();

			}
		}

		// 画面消去のみ.
		public static void DispOff( bool activeMsg = true )
		{
			euiLoadingView lv = nguiMng.instance.GetScene<euiLoadingView>();
			if( lv != null )
			{
				lv.SetActiveMsg( activeMsg );
				// Passes unload = true, so the scene is torn down once the close finishes.
				lv.DispOff( true );
			}
		}

		// モジュールを破棄.
		public static void Unload()
		{
			euiLoadingView lv = nguiMng.instance.GetScene<euiLoadingView>();
			if( lv != null )
			{
				lv.EndScene();
			}
		}

		// 表示中か.
		public static bool IsActive()
		{
			// Reports that the scene exists, not that it is visible; IsDisp covers display.
			return (Get() != null);
		}

		// 画面表示中か.
		public static bool IsDisp()
		{
			return nguiMng.instance.IsDispScene<euiLoadingView>();
		}
	}
}
