/*
 * Shows the top-left move-to-base icon with a vertical stack of event-location buttons below it.
 * SceneMain loads the icon prefab, waits for it and for euiTopMenu to finish initializing, then
 * Init instantiates and positions it. Each AddEvent loads a button prefab and sprite, keeps the
 * list sorted by chapterId, and starts CoroutineUpdate, which builds each button once its assets
 * arrive and restacks them with UpdateEventPos. Three flags work together: m_visible drives open
 * and close animations, m_eventVisible gates the event stack, and m_touchEnabled gates button
 * input.
 */
#define ENABLE_KIRAKIRA_UI
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Earth.TopUI;

public class euiTopPreLocation : euiScene
{
	// ===============================================================
	// 定数

	// ローカル＆世界マップ移動のアイコン
	private const float LeftMargin = 65f;
	/// <summary>
	/// Init scales this by screenScale and subtracts it from screenTop, so the icon sits this many
	/// units below the top edge.
	/// </summary>
	private const float TopMargin = 105f;
	// イベント地点の座標
	private const float RightMargin = 0f;
	/// <summary>
	/// UpdateEventPos subtracts this scaled value from the icon's y, so -7 raises the start point
	/// by 7 units. Each button then steps down by OffsetY. At scale 1 with the icon at y=Y, the
	/// first button lands at Y+7-82 = Y-75 and the second at Y-157.
	/// </summary>
	private const float BottomMargin = -7f;
	private const float OffsetX = 0f;
	private const float OffsetY = -82f;
	// ボタンの配色
	private const euiButton.eType ButtonType = euiButton.eType.LightGreen;
	private const euiButton.eType ButtonTypeEvent = euiButton.eType.Purple;
	// Prefab名
	private const string PrefabCurrent = "Current_Place";
	private const string PrefabEvent = "Event_Button";
	// オブジェクトパス
	private const string PathButton = "Offset/Btn_Win";
	private const string PathLabel = "Offset/Btn_Win/Label";
	private const string PathImage = "Offset/Btn_Win/Img";

	/// <summary>
	/// One event-location button. isInit stays false until CoroutineUpdate has seen its assets
	/// loaded and run InitEvent on it.
	/// </summary>
	private class EventBtn
	{
		public nguiObject obj;	// Prefabの管理
		public euiButton btn;	// ボタン処理
		public entityChapterMast entity;	// 管理用データ
		public bool isInit;	// 初期化済み
		public EventBtn()
		{
		}
		/// <summary>
		/// Moves the camera to the entity's lookObjectId. Does nothing when there is no entity or
		/// the id is empty.
		/// </summary>
		public void OnTouch(GameObject go)
		{
			if(entity == null)
			{
				return;
			}
			if(!string.IsNullOrEmpty(entity.lookObjectId))
			{
				EarthUtil.MoveCameraToObject(entity.lookObjectId, 2);
			}
		}
	}

	// ===============================================================
	// 変数

	private nguiObject m_obj;
	private euiButton m_btn;
	private string[] m_animTag;
	private List<EventBtn> m_events;

	/// <summary>
	/// Set when PlayAnim starts an animation and cleared in OnAnimEvent. Used to ignore repeat
	/// requests and to cut a running animation short on close.
	/// </summary>
	private bool m_playingAnim;

	/// <summary>
	/// Holds the running CoroutineUpdate, or null when none runs, so StartUpdate never starts a
	/// second one.
	/// </summary>
	private IEnumerator m_update;

	/// <summary>
	/// Effective event visibility is m_visible &amp;&amp; m_eventVisible, so this flag alone cannot
	/// show events while the scene is hidden.
	/// </summary>
	private bool m_eventVisible = true;
	private bool m_touchEnabled = true;

	// ===============================================================
	// override 関数

	public override int loadPriority { get { return 10; } }

	// ===============================================================
	// function

	protected override IEnumerator SceneMain()
	{
		// Stays false during loading; EventButton refuses to add or remove events until it is
		// true.
		isInit = false;
		Load();

		while(!IsLoaded()){ yield return null; }

		if(IsError())
		{
			this.EndScene();
			yield break;
		}

		euiTopMenu topMenuUI = null;

		// The euiTopMenu lookup is retried every frame until that scene exists and reports isInit,
		// and only then does Init run.
		while(true)
		{
			if(topMenuUI == null)
			{
				topMenuUI = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiTopMenu>();
			}
			if(topMenuUI != null && topMenuUI.isInit) { break; }

			yield return null;
		}

		Init();
		isInit = true;
	}

	protected override void FinalizeScene()
	{
		Unload();
	}

	// ===============================================================
	// public 関数

	/// <summary>
	/// 初期化
	/// </summary>
	public void Load()
	{
		if(m_obj == null)
		{
			m_obj = LoadObject(PrefabCurrent);
		}
	}

	/// <summary>
	/// 開放
	/// </summary>
	public void Unload()
	{
		if(m_obj != null)
		{
			m_obj.Unload();
			m_obj = null;
		}
		m_btn = null;
		m_animTag = null;

		ClearEvents();
	}

	/// <summary>
	/// 読み込み完了
	/// </summary>
	/// <returns></returns>
	public bool IsLoaded()
	{
		if(m_obj != null && !m_obj.isLoaded) { return false; }
		return true;
	}

	/// <summary>
	/// 読み込みエラー
	/// </summary>
	/// <returns></returns>
	public bool IsError()
	{
		if(m_obj != null && m_obj.isError) { return true; }
		return false;
	}

	/// <summary>
	/// Objectの優先読み込みの切り替え
	/// </summary>
	/// <param name="pri"></param>
	public void ChangeLoadPriority(int pri)
	{
		if(m_obj != null)
		{
			m_obj.ChangeLoadPriority(pri);
		}
	}

	// ===============================================================
	// 内部関数群

	/// <summary>
	/// UIの設定
	/// </summary>
	private void Init()
	{
		if(m_obj != null)
		{
			// The prefab is instantiated only on the first Init; later calls just reposition it
			// and refresh visibility.
			if(m_obj != null && m_obj.gameObject == null)
			{
				m_obj.Instantiate(m_transform);
				m_obj.transform.localScale = Vector3.one * uiUtil.screenScale;

				EarthUILabel label = EarthUIUtil.FindComponent<EarthUILabel>(m_obj.transform, PathLabel);
				if(label != null)
				{
					uiUtil.SetLabelMsg(label, "SYS_TOP_PRE_LOCATION");
				}

				EarthUIButton eButton = euiButton.AddTouchEvent(m_obj.transform, PathButton, OnTouchIcon);
				EarthUISprite eSpr = EarthUIUtil.FindComponent<EarthUISprite>(m_obj.transform, PathButton);
				// The button starts valid only when touch is enabled and the scene is visible, the
				// same rule UpdateTouchEnabled applies.
				m_btn = euiButton.Set(eButton, eSpr, label, euiButton.eType.LightGreen, m_touchEnabled && m_visible);

				if(m_animTag == null)
				{
					m_animTag = new string[]{ "idle_out", "open", "close", };
				}
				uiUtil.InitAnim(m_obj.transform, m_animTag);
				uiUtil.RegisterAnimCallBack(m_obj.transform, OnAnimEvent);
			}

			m_obj.transform.localPosition = new Vector3(LeftMargin * uiUtil.screenScale + uiUtil.screenLeft, -TopMargin * uiUtil.screenScale + uiUtil.screenTop);
			// Starts inactive. When m_visible is already true, UpdateVisible then plays "open".
			uiUtil.SetActive(m_obj, false);

			// 表示切替
			if(m_visible)
			{
				UpdateVisible();
			}
		}
	}

	/// <summary>
	/// アニメ再生
	/// </summary>
	/// <param name="t"></param>
	private void PlayAnim(string t)
	{
		if(m_obj != null && m_obj.transform != null)
		{
			// Three cases. If the same animation is already playing, the request is ignored. A
			// "close" that interrupts any running animation calls OnAnimEvent directly, hiding
			// everything at once. Otherwise the animation plays on the icon and, when events are
			// visible, on every event button.
			if(m_playingAnim && uiUtil.GetLastAnim(m_obj.transform) == t)
			{
				// 再生中のを要求されたので何もしない
			}
			else
			{
				if(m_playingAnim && t == "close")
				{
					// 割り込みあり、強制的に閉じさせる
					OnAnimEvent(null, t);
				}
				else
				{
					// アニメ開始
					uiUtil.PlayAnim(m_obj.transform, t);
					m_playingAnim = true;
					// イベント
					if(m_events != null && m_eventVisible)
					{
						int lastIndex = m_events.Count - 1;
						for(int i = lastIndex; 0 <= i; i--)
						{
							if(m_events[i].obj != null && m_events[i].obj.transform != null)
							{
								uiUtil.PlayAnim(m_events[i].obj.transform, t);
							}
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// アニメーション再生時のイベント処理
	/// </summary>
	/// <param name="obj"></param>
	/// <param name="t"></param>
	private void OnAnimEvent(GameObject obj, string t)
	{
		// When "close" ends, the icon and every event object are deactivated. Any other tag only
		// clears m_playingAnim.
		if(t == "close")
		{
			uiUtil.SetActive(m_obj, false);

			if(m_events != null)
			{
				int lastIndex = m_events.Count - 1;
				for(int i = lastIndex; 0 <= i; i--)
				{
					uiUtil.SetActive(m_events[i].obj, false);
				}
			}
		}
		// 再生終了
		m_playingAnim = false;
	}

	/// <summary>
	/// 外左上の表示切替
	/// </summary>
	/// <param name="visible"></param>
	protected override void SetVisible(bool visible)
	{
		// Outside Map mode the scene is forced hidden whatever the caller asked.
		if(Earth.UI.SceneMode != eUISceneMode.Map)
		{
			// 閲覧不可
			visible = false;
		}

		if(m_visible != visible)
		{
			m_visible = visible;

			UpdateVisible();
			UpdateTouchEnabled();

			// Kirakira is shown with this scene's renderQueue when visible outside Party mode and
			// turned off otherwise. This happens only when visibility actually changes.
			bool hit = visible && Earth.UI.SceneMode != eUISceneMode.Party;
			if(hit)
			{
				Earth.TopUI.Kirakira.Disp(renderQueue);
			} else {
				Earth.TopUI.Kirakira.DispOff();
			}
		}
	}

	public void UpdateVisible()
	{
		PlayAnim(m_visible ? "open" : "close");
	}

	/// <summary>
	/// 表示されている
	/// </summary>
	/// <returns></returns>
	public override bool IsActive()
	{
		return uiUtil.IsActive(m_obj);
	}

	/// <summary>
	/// イベント地点の表示
	/// </summary>
	public void DispEvents()
	{
		SetEventVisible(true);
	}

	/// <summary>
	/// イベント地点の非表示
	/// </summary>
	public void DispOffEvents()
	{
		SetEventVisible(false);
	}

	/// <summary>
	/// イベント地点の表示切替
	/// </summary>
	/// <param name="visible"></param>
	private void SetEventVisible(bool visible)
	{
		// Per event, an inactive object animates only when becoming visible, and an active one
		// only when its last animation differs from the target. For example, calling DispEvents
		// while the scene is hidden gives a target of "close": inactive events are left alone, and
		// active ones whose last animation was "open" get "close".
		if(m_eventVisible != visible)
		{
			m_eventVisible = visible;
			visible = m_visible && m_eventVisible;
			string anim = visible ? "open" : "close";

			bool hit = false;
			if(m_events != null)
			{
				int lastIndex = m_events.Count - 1;
				for(int i = lastIndex; 0 <= i; i--)
				{
					if(m_events[i].btn != null)
					{
						m_events[i].btn.valid = visible;
					}
					if(m_events[i].obj != null && m_events[i].obj.transform != null)
					{
						hit = !uiUtil.IsActive(m_events[i].obj.gameObject) ? visible : uiUtil.GetLastAnim(m_events[i].obj.transform) != anim;
						if(hit)
						{
							// アニメ開始
							uiUtil.PlayAnim(m_events[i].obj.transform, anim);
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// 拠点移動ボタンが押された
	/// </summary>
	/// <param name="obj"></param>
	private void OnTouchIcon(GameObject obj)
	{
		if(obj != null)
		{
			// カメラを移動する
			EarthUtil.MoveCameraToParty(1);// 集合モード（邸内）へ移動する
		}
	}

	/// <summary>
	/// タッチによるイベント処理のフラグ切替
	/// </summary>
	/// <param name="flag"></param>
	public void SetTouchEnabled(bool flag)
	{
		if(m_touchEnabled != flag)
		{
			m_touchEnabled = flag;

			UpdateTouchEnabled();
		}
	}

	private void UpdateTouchEnabled()
	{
		// The icon and all event buttons accept touches only while touch is enabled and the scene
		// is visible.
		bool sw = m_touchEnabled && m_visible;
		if(m_btn != null)
		{
			m_btn.valid = sw;
		}
		if(m_events != null)
		{
			int lastIndex = m_events.Count - 1;
			for(int i = lastIndex; 0 <= i; i--)
			{
				if(m_events[i].btn != null)
				{
					m_events[i].btn.valid = sw;
				}
			}
		}
	}

	// ===============================================================
	// イベント管理

	private void LoadEvent(EventBtn eb, entityChapterMast entity)
	{
		// Starts asynchronous loads of the prefab and the entity's sprite. isInit is reset so
		// CoroutineUpdate builds the button once both are ready.
		eb.obj = LoadObject(PrefabEvent);
		eb.btn = null;
		eb.entity = entity;
		if(entity != null && !string.IsNullOrEmpty(entity.imageFilename))
		{
			LoadSprite(entity.imageFilename);
		}
		eb.isInit = false;
	}

	private void UnloadEvent(EventBtn eb)
	{
		if(eb.obj != null)
		{
			eb.obj.Unload();
			eb.obj = null;
		}
		if(eb.entity != null)
		{
			UnloadSprite(eb.entity.imageFilename);
		}
		eb.btn = null;
		eb.entity = null;
	}

	private bool IsLoadedEvent(EventBtn btn)
	{
		// Ready when the prefab has loaded and, if the entity names an image, that sprite has
		// loaded too.
		if(btn.obj != null && !btn.obj.isLoaded) { return false; }
		if(btn.entity != null && !string.IsNullOrEmpty(btn.entity.imageFilename) && !IsLoadedSprite(btn.entity.imageFilename)) { return false; }
		return true;
	}

	private void InitEvent(EventBtn btn)
	{
		nguiObject info = btn.obj;
		if(info != null)
		{
			// Without an image filename nothing is instantiated. isInit is still set, so the
			// coroutine stops waiting on this button, and UpdateEventPos skips it because it has
			// no instance.
			string spr = btn.entity != null ? btn.entity.imageFilename : null;
			if(!string.IsNullOrEmpty(spr))
			{
				if(info != null && info.gameObject == null)
				{
					info.Instantiate(m_transform);
					info.transform.localScale = Vector3.one * uiUtil.screenScale;
					uiUtil.SetSprite(info.transform, PathImage, spr);

					EarthUIButton eButton = euiButton.AddTouchEvent(info.transform, PathButton, btn.OnTouch);
					EarthUISprite eSpr = EarthUIUtil.FindComponent<EarthUISprite>(info.transform, PathButton);
					btn.btn = euiButton.Set(eButton, eSpr, null, euiButton.eType.Purple, m_touchEnabled && m_visible);

					if(m_animTag == null)
					{
						m_animTag = new string[]{ "idle_out", "open", "close", };
					}
					uiUtil.InitAnim(info.transform, m_animTag);
				}
				uiUtil.SetActive(info, false);

				// アニメ
				if(m_visible && m_eventVisible)
				{
					uiUtil.PlayAnim(info.transform, "open");
				}
			}
		}
		btn.isInit = true;
	}

	public void AddEvent(entityChapterMast entity)
	{
		if(entity != null)
		{
			// Duplicates are detected by reference, so adding an entity already in the list does
			// nothing.
			bool isNew = true;
			if(m_events == null)
			{
				m_events = new List<EventBtn>();
			} else {
				int lastIndex = m_events.Count - 1;
				for(int i = lastIndex; 0 <= i; i--)
				{
					if(m_events[i].entity == entity)
					{ isNew = false; break; }
				}
			}

			if(isNew)
			{
				EventBtn btn = new EventBtn();
				LoadEvent(btn, entity);

				m_events.Add(btn);
				// The list is kept in ascending chapterId order. UpdateEventPos stacks buttons in
				// list order, so lower chapter ids sit closer to the icon.
				m_events.Sort(CompareEvents);

				StartUpdate();
			}
		}
	}

	private int CompareEvents(EventBtn a, EventBtn b)
	{
		// Equal references give 0 and a null entity sorts first. With chapterIds 5 and 3,
		// CompareTo returns a positive value, so 5 is placed after 3.
		return a.entity == b.entity ? 0 : a.entity == null ? -1 : b.entity == null ? 1 : a.entity.chapterId.CompareTo(b.entity.chapterId);
	}

	public void RemoveEvent(entityChapterMast entity)
	{
		if(m_events != null)
		{
			int lastIndex = m_events.Count - 1;
			for(int i = lastIndex; 0 <= i; i--)
			{
				// Only the match nearest the end is closed and removed. An emptied list becomes
				// null, and AddEvent recreates it.
				if(m_events[i].entity == entity)
				{
					CloseEvent(m_events[i]);
					m_events.RemoveAt(i);
					break;
				}
			}
			if(m_events.Count == 0) { m_events = null; }
		}
	}

	public void ClearEvents()
	{
		// The coroutine is stopped first so it cannot initialize buttons that are being unloaded
		// here.
		StopUpdate();
		if(m_events != null)
		{
			int lastIndex = m_events.Count - 1;
			for(int i = lastIndex; 0 <= i; i--)
			{
				EventBtn btn = m_events[i];
				UnloadEvent(btn);
			}
			m_events.Clear();
			m_events = null;
		}
	}

	public void UpdateEventPos()
	{
		if(m_obj != null && m_obj.transform != null)
		{
			// Buttons without an instance take no slot, so the next one moves up into the gap. See
			// BottomMargin and OffsetY for the spacing arithmetic.
			Vector3 offset = m_obj.transform.localPosition;
			float scale = uiUtil.screenScale;
			offset.x += OffsetX * scale;
			offset.y -= BottomMargin * scale;
			if(m_events != null)
			{
				int end = m_events.Count;
				EventBtn btn;
				for(int i = 0; i < end; ++i)
				{
					btn = m_events[i];
					if(btn.obj != null && btn.obj.transform != null)
					{
						offset.y += OffsetY * scale;
						btn.obj.transform.localPosition = offset;
					}
				}
			}
		}
	}

	private void CloseEvent(EventBtn eb)
	{
		if(eb.btn != null)
		{
			eb.btn.valid = false;
		}

		bool anim = false;
		// An active button plays "close" and is unloaded in the animation callback, after which
		// the rest are restacked. An inactive one is unloaded at once. UnloadEvent nulls eb.obj,
		// so UpdateEventPos skips it even though RemoveEvent has not removed it from the list yet.
		if(eb.obj != null && eb.obj.transform != null && eb.obj.gameObject.activeSelf)
		{
			uiUtil.RegisterAnimCallBack(eb.obj.transform, (GameObject go, string t) => {
				UnloadEvent(eb);
				UpdateEventPos();
			});
			uiUtil.PlayAnim(eb.obj.transform, "close");
			anim = true;
		}

		if(!anim)
		{
			UnloadEvent(eb);
			UpdateEventPos();
		}
	}

	// ===============================================================
	// コルーチン

	private IEnumerator CoroutineUpdate()
	{
		// Runs once per frame until no uninitialized button is still waiting for assets. It then
		// clears m_update so a later AddEvent can start it again.
		bool loading;
		while(true)
		{
			loading = false;
			if(m_events != null)
			{
				int end = m_events.Count;
				EventBtn btn;
				for(int i = 0; i < end; ++i)
				{
					btn = m_events[i];
					if(!btn.isInit)
					{
						if(IsLoadedEvent(btn))
						{
							InitEvent(btn);
							UpdateEventPos();
						} else {
							loading = true;
						}
					}
				}
			}
			if(!loading) { break; }
			yield return null;
		}
	
		m_update = null;
	}

	/// <summary>
	/// Starts the coroutine only when none is running; StopUpdate stops it and clears the handle.
	/// </summary>
	private void StartUpdate()
	{
		if(m_update == null)
		{
			m_update = CoroutineUpdate();
			CoroutineMng.Start(m_update);
		}
	}

	private void StopUpdate()
	{
		if(m_update != null)
		{
			CoroutineMng.Stop(m_update);
			m_update = null;
		}
	}
}
