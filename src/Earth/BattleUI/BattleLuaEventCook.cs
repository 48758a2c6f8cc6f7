/*
 * Shows a list of cook info lines in a loaded window. The static CookInfoWindow front end opens,
 * closes and locks that window through the LockCookInfoWindow battle state. Disp does nothing when
 * the window is locked, the list is null or empty, or a window already exists. Setting Lock to
 * true also closes a window that is showing. The scene loads its prefab and quits if the load
 * fails or a lock was set meanwhile. Otherwise it fills the labels and shows the window; its
 * buttons respond only after the "open" animation event, and the "close" event ends the scene.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using Earth.Battle.LuaEvent;
using Earth.BattleUI;
using Earth.Battle;
using Earth.Battle.Extentions;

// ステートアクションエディタ：クックウィンドウ

public class euiBattleCookInfoWindow : euiScene
{
	/// <summary>
	/// The prefab has slots effect1_Label through effect9_Label, so entries past the ninth are
	/// never shown.
	/// </summary>
	private const int CookInfoSlotMax = 9;
	/// <summary>
	/// Each entry pairs a message with a highlight flag: true draws the label green, false draws it
	/// white.
	/// </summary>
	public List<KeyValuePair<msgInfo, bool>> cookInfoList;

	private nguiObject windowUI;
	private Transform rootTrans;

	protected override IEnumerator SceneMain()
	{
		isInit = false;

		windowUI = LoadObject("Battle_Cook_Confirm");
		if (!windowUI.isLoaded) yield return WaitLoadObject(windowUI);
		if (windowUI.isError)
		{
			EndScene();
			yield break;
		}

		// Lock is checked again after the asynchronous load because it may have been set while
		// waiting; in that case the scene ends without ever showing.
		if (Earth.BattleUI.CookInfoWindow.Lock)
		{
			EndScene();
			yield break;
		}

		rootTrans = windowUI.Instantiate(m_transform).transform;
		rootTrans.localScale = Vector3.one * euiLayoutBase.screenScale;

		uiUtil.InitAnim(rootTrans, null, new string[] { "idle_out", "idle", "open", "close" });
		uiUtil.RegisterAnimCallBack(rootTrans, OnAnimEvent);

		euiButton.AddTouchEventOnce(rootTrans, "Offset/Close_Button", OnTapCloseButton);

		// Colliders stay off until OnAnimEvent receives "open", so taps during the opening
		// animation are ignored.
		uiUtil.SetColliderEnabled(rootTrans, false);
		uiUtil.SetActive(rootTrans, false);

		UpdateCookInfo();

		isInit = true;
		Disp();
	}

	protected override void SetVisible(bool visible)
	{
		if (m_visible == visible) return;
		m_visible = visible;

		if (!visible)
		{
			// Colliders are dropped before the close animation plays, so the close button cannot
			// fire again while it runs.
			uiUtil.SetColliderEnabled(rootTrans, false);
		}

		uiUtil.PlayAnim(rootTrans, visible ? "open" : "close");
	}

	protected override void FinalizeScene()
	{
		UnloadObject(ref windowUI);
	}

	// アニメイベントコールバック
	private void OnAnimEvent(GameObject sender, string tag)
	{
		if (tag == "open")
		{
			uiUtil.SetColliderEnabled(rootTrans, true);
		}
		else if (tag == "close")
		{
			EndScene();
		}
	}

	private void OnTapCloseButton(GameObject sender)
	{
		DispOff();
	}

	private void UpdateCookInfo()
	{
		if (rootTrans == null) return;
		if (cookInfoList == null) return;
		if (cookInfoList.Count == 0) return;

		Transform effectTrans = rootTrans.Find("Offset/Paper4/Effect_Set");
		Transform label = null;
		// i indexes cookInfoList from 0 while cnt names the slot from 1. With 3 entries, slots 1-3
		// show entries 0-2 and slots 4-9 are hidden. A missing slot label is skipped but still
		// uses up its list index.
		for (int i = 0, cnt = 1; cnt <= CookInfoSlotMax; i++, cnt++)
		{
			label = effectTrans.FindChild(string.Format("effect{0}_Label", cnt));
			if (label == null)
			{
				continue;
			}

			if (i >= cookInfoList.Count)
			{
				uiUtil.SetActive(label, false);
			}
			else
			{
				uiUtil.SetActive(label, true);
				uiUtil.SetLabel(label, cookInfoList[i].Key);
				uiUtil.SetLabelColor(label, cookInfoList[i].Value ? Color.green : Color.white);
			}
		}
	}
}

namespace Earth.BattleUI
{
	public static class CookInfoWindow
	{
		public static bool Lock
		{
			get { return BattleStates.Is(BattleStates.LockCookInfoWindow); }
			set
			{
				BattleStates.Set(BattleStates.LockCookInfoWindow, value);

				if (value)
				{
					// Locking closes any window already on screen, so Lock = true both hides the
					// window and blocks new ones.
					DispOff();
				}
			}
		}

		public static void Disp(List<System.Collections.Generic.KeyValuePair<msgInfo, bool>> cookInfoList)
		{
			if (Lock) return;

			if (cookInfoList == null) return;
			if (cookInfoList.Count == 0) return;

			Switch.DispOffStampWindow();
			euiBattleCookInfoWindow	cook = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiBattleCookInfoWindow>();
			// Only one window exists at a time; if one is already open, the new list is dropped
			// rather than merged.
			if (cook != null) return;
			cook = SingletonMonoBehaviour<nguiMng>.instance.AddScene<euiBattleCookInfoWindow>();
			// UpdateCookInfo reads this list once during SceneMain, so later changes to the list
			// are not shown.
			cook.cookInfoList = cookInfoList;
			cook.StartScene();
		}

		public static void DispOff()
		{
			euiBattleCookInfoWindow cook = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiBattleCookInfoWindow>();
			if (cook == null) return;
			cook.DispOff();
		}

		public static bool IsDisp()
		{
			euiBattleCookInfoWindow cook = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiBattleCookInfoWindow>();
			if (cook == null) return false;
			return cook.IsDisp();
		}
	}
}
