/*
 * Holds a per-scene singleton that tracks UI buttons and decides which touches are honoured. It
 * also dispatches accepted touches to scripts, sounds and the button itself.
 * euiButtonRegister.Regist records buttons, and GetButton finds one by the handler type and method
 * name behind its click. IsValidButton checks touches in this order: the global touch lock, then
 * callbackEnabled, then fade buttons, then a whitelist filled by AddValidButton. Adding to the
 * whitelist switches general callbacks off. In once mode, the first whitelisted click outside a
 * dialog blocks further ones until reset. OnTouchButton passes accepted triggers to
 * SendButtonCallBack, which notifies Lua with a hierarchy path, plays the matching sound effect
 * and sends the callback.
 */
using System;
using System.Reflection;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
/// <summary>
/// ボタンの管理
/// </summary>
public class euiButtonMng
{
	/// <summary>
	/// Drops the singleton at scene start and end, so the next access to instance builds one with
	/// empty lists.
	/// </summary>
	public class ResetableUtil : Resetable
	{ public override void OnStartScene_Impl(){ OnEndScene_Impl();} public override void OnEndScene_Impl(){ ClearInstance();}}

	private static euiButtonMng m_instance = null;
	public static euiButtonMng instance
	{
		get
		{
			if(m_instance == null){m_instance = new euiButtonMng();}
			return m_instance;
		}
	}
	public static void ClearInstance()
	{
		if(m_instance != null)
		{
			m_instance.Clear();
			m_instance = null;
		}
	}
	public List<GameObject> butons{get{return m_buttons;}}
	List<GameObject> m_buttons = new List<GameObject>();
	/// <summary>
	/// Leaves both lists null, so RegisterButton and ClearNull do nothing on this instance
	/// afterwards.
	/// </summary>
	public void Clear(){if(m_buttons != null){m_buttons.Clear(); m_buttons = null;}if(m_validButtons != null){m_validButtons.Clear(); m_validButtons = null;}}
	public void ClearNull()
	{
		int i;
		// Walks backwards so RemoveAt does not skip entries. Unity's null comparison also catches
		// destroyed objects.
		if(m_buttons != null){for(i = m_buttons.Count-1;0 <= i;--i){if(m_buttons[i] == null){m_buttons.RemoveAt(i);}}}
		if(m_validButtons != null){for(i = m_validButtons.Count-1;0 <= i;--i){if(m_validButtons[i] == null){m_validButtons.RemoveAt(i);}}}
	}
	/// <summary>
	/// Duplicates are ignored.
	/// </summary>
	public void RegisterButton(GameObject obj){if(m_buttons != null && !m_buttons.Contains(obj)){m_buttons.Add(obj);}}
	public GameObject GetButton(Type sceneType, string funcName, EarthUIButton.Trigger trigger)
	{
		if(m_buttons != null)
		{
			GameObject button;
			EarthUIButton uiButton;
			// Scans newest first, so the most recently registered button wins when several share a
			// click handler.
			for(int i = m_buttons.Count-1;0 <= i;--i)
			{
				button = m_buttons[i];
				if(button != null)
				{
					uiButton = button.GetComponent<EarthUIButton>();
					if(uiButton != null)
					{
						EarthUIButton.CallBack callBack = uiButton.GetCallBack(EarthUIButton.Trigger.OnClick);
						if(callBack != null)
						{
							// Matches on the method behind the OnClick callback: both its
							// declaring type and its name must be equal.
							MethodInfo method = callBack.action == null ? null : callBack.action.Method;
							if(method != null && method.DeclaringType == sceneType && method.Name == funcName)
							{
								return button;
							}
						}
					}
				}
			}
		}
		return null;
	}
	public bool IsValidButton(EarthUIButton btn)
	{
		if(btn == null){return false;}
		if(!SingletonMonoBehaviour<nguiMng>.instance.canTouch){return false;}
		if(callbackEnabled){return true;}
		euiFadeMng fadeMng = SingletonMonoBehaviour<nguiMng>.instance.fadeMng;
		if(fadeMng != null && fadeMng.IsButton(btn.gameObject)){return true;}//フェード用ボタンはOK
		// In once mode, a whitelisted button that has already been clicked blocks every later
		// whitelisted touch until the whitelist is reset.
		if(m_touchValidButtonOnce && m_touchedValidButton){return false;}
		if(m_validButtons != null)
		{
			for(int i = m_validButtons.Count-1;0 <= i;--i)
			{
				if(m_validButtons[i] == btn.gameObject)
				{
					return true;
				}
			}
		}
		return false;
	}
	public void OnTouchButton(EarthUIButton btn, EarthUIButton.Trigger trigger)
	{
		var trans = btn.transform;
		// Releasing any button in map mode outside the object info panel closes that panel, unless
		// a fade is running.
		if(trigger == EarthUIButton.Trigger.OnRelease && Earth.UI.SceneMode == eUISceneMode.Map && trans.GetComponentInParent<euiObjInfo>() == null && !SingletonMonoBehaviour<nguiMng>.instance.IsFade()){SingletonMonoBehaviour<nguiMng>.instance.DispOffScene<euiObjInfo>();}
		EarthUIButton.CallBack callback = btn.GetCallBack(trigger);
		if(callback != null)
		{
			// While general callbacks are off, press callbacks are dropped and other triggers
			// still go through.
			if(!m_callbackEnabled && trigger == EarthUIButton.Trigger.OnPress){/*押されている間は何もしない*/}
			else
			{
				// Only clicks outside a dialog count as using the whitelisted touch.
				if(trigger == EarthUIButton.Trigger.OnClick && trans.GetComponentInParent<euiDialog>() == null){m_touchedValidButton = true;}
				SendButtonCallBack(btn, callback);
			}
		}
	}
	void SendButtonCallBack(EarthUIButton btn, EarthUIButton.CallBack callback)
	{
		if(btn != null && callback != null)
		{
			//Luaがあればそっちを優先
			if(LuaMng.IsInstance())
			{
				var trans = btn.transform;
				var path = GetLuaFuncName(trans, callback);
				if(path != null)
				{
					LuaMng.instance.CreateFromUI(GetUISceneName(trans), path);
				}
			}
			//UI専用効果音
			if(SoundMng.IsInstance())
			{
				if(callback.trigger == EarthUIButton.Trigger.OnClick)
				{
					var obj = btn.gameObject;
					var sound = obj.GetComponent<euiButtonSound>();
					if(sound != null)
					{
						// A button carrying euiButtonSound never gets the default sounds; with an
						// empty sound name it stays silent.
						if(!string.IsNullOrEmpty(sound.sound)){SoundMng.instance.PlaySE(sound.sound, -1f, -1f);}
					}
					else
					{
						if(SingletonMonoBehaviour<nguiMng>.instance.IsBackButton(obj)){SoundMng.instance.PlaySE("seBACK_MENU", -1f,-1f);}
						else if(SingletonMonoBehaviour<nguiMng>.instance.IsCloseButton(obj)){SoundMng.instance.PlaySE("CLOSE_MENU", -1f,-1f);}
						else{SoundMng.instance.PlaySE("seCOMMAND", -1f,-1f);}
					}
				}
				else if(callback.trigger == EarthUIButton.Trigger.OnPress)
				{
					//押しっぱSE
					SoundMng.instance.PlaySE("HOLD_COMMAND", -1f,-1f);
				}
			}
			btn.Send(callback);
		}
	}
	static string GetUISceneName(Transform trans)
	{
		var grp = trans == null ? null : trans.GetComponentInParent<euiScene>();
		return grp == null ? null : grp.name;
	}
	static string GetLuaFuncName(Transform trans, EarthUIButton.CallBack callback)
	{
		if(trans == null){return null;}
		var grp = trans.GetComponentInParent<euiScene>();
		if(grp == null){return null;}
		if(grp.GetType() == typeof(euiObjInfo))
		{
			// Object info scenes report just the handler's method name.
			return GetCallBackFuncName(callback);//Lua側で事前に作成しているため
		}
		var root = grp.trans;
		// A touch on the scene root reports the root's own name.
		if(trans == root){return trans.name;}
		StringBuilder path = new StringBuilder();
		var panel = trans.GetComponentInParent<euiListPanelInterface>();
		if(panel == null)
		{
			// Joins names with '_' from the button up to and including the root, e.g. root Menu,
			// child Panel, button Ok gives "Menu_Panel_Ok".
			InsertPath(path, trans, root, '_', 0);
		}
		else
		{
			var table = trans.GetComponentInParent<euiListTableInterface>();
			if(table != null)
			{
				// Stops below the list's row object, e.g. a button Btn inside a row under Table
				// gives "__Table__Btn". A row touched directly gives the row's own name.
				InsertPath(path, trans, table.transform, '_', 2);
				if(0 < path.Length){path.Insert(0, "__Table__");}
			}
			// Prepends the list panel and its parents with no extra separator, e.g.
			// "Menu_ListPanel__Table__Btn". With no table it is just "Menu_ListPanel".
			InsertPath(path, panel.transform, root, '_', 0);
		}
		// Spaces and parentheses become '_', so "Item (Clone)" reads "Item__Clone_".
		return path.Replace(' ', '_').Replace('(', '_').Replace(')', '_').ToString();
	}
	static string GetLuaCommand(Transform trans, EarthUIButton.CallBack callback)
	{
		if(trans == null){return null;}
		var grp = trans.GetComponentInParent<euiScene>();
		if(grp == null){return null;}
		var type = grp.GetType();
		if(type == typeof(euiObjInfo))
		{
			return "UI.WaitTouchFunc(\""+grp.name+"\", \""+GetCallBackFuncName(callback)+"\")";
		}
		//マップ上の惑星
		if(type == typeof(euiMapObjMng))
		{
			var obj = trans.GetComponentInParent<euiMapObj>();
			var planetId = obj == null ? "[Unknown]" : obj.name;
			return "UI.WaitTouchObj(\""+planetId+"\")";
		}
		var root = grp.trans;
		if(trans == root){return "UI.WaitTouch(\""+grp.name+"\", \"\")";}//ここまで戻ってきたら、関係ないボタンなのでシーン名とボタン名のみ返す
		var listPanel = trans.GetComponentInParent<euiListPanelInterface>();
		var listTable = listPanel == null ? null : trans.GetComponentInParent<euiListTableInterface>();
		//リストに入っていた場合はリストの情報を特殊な文字列にして登録しておく
		if(listPanel != null && listTable != null)
		{
			StringBuilder path = null;
			var curr = trans;
			var tableTrans = listTable.transform;
			if(trans.parent == tableTrans)
			{
				path = new StringBuilder("\")");
			}
			else
			{
				path = new StringBuilder(trans.name+"\")");
				for(trans = trans.parent, curr = trans; trans != null; trans = trans.parent, curr = trans)
				{
					if(trans.parent == tableTrans){break;}
					path.Insert(0, '/').Insert(0, trans.name);
				}
			}
			path.Insert(0, ", \"").Insert(0, listPanel.GetItemIndex(curr).ToString());
			path.Insert(0, "\", ").Insert(0, listPanel.name);
			trans = listPanel.transform.parent;
			for(; trans != null; trans = trans.parent)
			{
				if(trans == root){break;}
				path.Insert(0, '/').Insert(0, trans.name);
			}
			path.Insert(0, "\", \"").Insert(0, grp.name);
			path.Insert(0, "UI.WaitTouchListItem(\"");
			return path.ToString();
		}
		StringBuilder p = new StringBuilder(trans.name+"\")");
		for(trans = trans.parent; trans != null; trans = trans.parent)
		{
			if(trans == root){break;}
			p.Insert(0, '/').Insert(0, trans.name);
		}
		p.Insert(0, "\", \"").Insert(0, grp.name).Insert(0, "UI.WaitTouch(\"");
		return p.ToString();
	}
	static string GetCallBackFuncName(EarthUIButton.CallBack callback)
	{
		// Returns null when there is no callback or no delegate.
		return callback == null ? null : callback.action == null ? null : callback.action.Method.Name;
	}
	static void InsertPath(StringBuilder path, Transform trans, Transform root, char c, int mode)
	{
		if(path != null && trans != null)
		{
			path.Insert(0, trans.name);
			for(trans = trans.parent; trans != null; trans = trans.parent)
			{
				if(mode == 2 && trans.parent == root){break;}//ルートの一つ手前で止める
				if(mode != 0 && trans == root){break;}//リスト項目の場合はリスト直下で止める
				path.Insert(0, c).Insert(0, trans.name);
				// In mode 0, the root is added and then the walk stops.
				if(trans == root){break;}
			}
		}
	}

	#region CallbackEnabled
	public bool callbackEnabled
	{
		get
		{
			// While a dialog is showing, callbacks always count as enabled.
			if(Earth.Dialog.IsDisp()){return true;}
			if(m_callbackEnabled)
			{
				// When earthUI exists, enabled callbacks still count as off while a touchable
				// object id is set.
				if(SingletonMonoBehaviour<earthUI>.IsInstance()){return string.IsNullOrEmpty(SingletonMonoBehaviour<earthUI>.instance.touchableObjectId);}
				return true;
			}
			return false;
		}
		set
		{
			// Remembers the requested value even when a forced touch overrides it, so
			// UpdateCallbackEnabled can apply it again later.
			m_callbackEnabledCache = value;
			if(SingletonMonoBehaviour<nguiMng>.instance.canTouchForce){m_callbackEnabled = true;}
			else
			{
				m_callbackEnabled = value;
				// Turning callbacks on discards the whitelist and the touched state.
				if(m_callbackEnabled){ClearValidButton();}
			}
		}
	}
	private bool m_callbackEnabled = true;
	private bool m_callbackEnabledCache = true;
	public void UpdateCallbackEnabled() { callbackEnabled = m_callbackEnabledCache; }
	public void AddValidButton(GameObject target)
	{
		if(target != null)
		{
			bool find = false;
			if(m_validButtons == null)
			{
				m_validButtons = new List<GameObject>();
			}
			else
			{
				for(int i = m_validButtons.Count-1;0 <= i;--i)
				{
					if(m_validButtons[i] == target)
					{
						find = true;
						break;
					}
				}
			}
			if(!find)
			{
				m_validButtons.Add(target);
				// A new whitelist entry switches general callbacks off and re-arms once mode.
				// Re-adding an existing entry changes nothing.
				callbackEnabled = false;
				m_touchedValidButton = false;
			}
		}
	}
	public void ClearValidButton()
	{
		if(m_validButtons != null)
		{
			m_validButtons.Clear();
			m_validButtons = null;
		}
		m_touchedValidButton = false;
	}
	public void OnTouchEarthObject(string objectId)
	{
		if(m_validButtons != null)
		{
			GameObject obj;
			for(int i = m_validButtons.Count-1;0 <= i;--i)
			{
				obj = m_validButtons[i];
				// Counts as a whitelisted touch only if some whitelisted button sits under the map
				// object manager.
				if(obj != null && obj.GetComponentInParent<euiMapObjMng>() != null)
				{
					m_touchedValidButton = true;
					break;
				}
			}
		}
	}
	private const int PathModeFunc = 0;
	private const int PathModeCommand = 1;
	private const int PathModeTable = 2;
	#endregion

	private List<GameObject> m_validButtons;
	private bool m_touchedValidButton = false;
	public bool IsTouchedValidButton()
	{
		return m_touchedValidButton;
	}
	public void ResetTouchValidButton()
	{
		m_touchedValidButton = false;
	}
	private bool m_touchValidButtonOnce = true; public bool touchValidButtonOnce{get{return m_touchValidButtonOnce;}set{m_touchValidButtonOnce = value;}}
	public bool IsExistsValidButton()
	{
		// True only in whitelist mode, meaning callbacks are off and a whitelist exists.
		return !m_callbackEnabled && m_validButtons != null;
	}
	public GameObject GetValidButton()
	{
		// Gives the first whitelisted button, or null when the list is absent or empty.
		return m_validButtons == null ? null : m_validButtons.Count == 0 ? null : m_validButtons[0];
	}
}
/// <summary>
/// ボタン登録ヘルパー
/// </summary>
public static class euiButtonRegister
{
	/// <summary>
	/// Handlers on euiTopMenu, and euiMapObj.OnTouchIcon, get a euiButtonSound with no name, which
	/// makes SendButtonCallBack skip their click sound. Every object passed here is registered.
	/// </summary>
	public static void Regist(GameObject obj, EarthUIButton.Trigger trigger, EarthUIButton.TouchAction action)
	{
		var method = action.Method;
		var type = method.DeclaringType;
		var name = method.Name;
		if(type == typeof(euiTopMenu)){RegistSound(obj, null);}
		else if(type == typeof(euiMapObj) && name == "OnTouchIcon"){RegistSound(obj, null);}
		euiButtonMng.instance.RegisterButton(obj);
	}
	public static void RegistSound(GameObject obj, string sound)
	{
		if(obj != null)
		{
			// Reuses an existing euiButtonSound and overwrites its sound.
			obj.AddMissingComponent<euiButtonSound>().sound = sound;
		}
	}
}
/// <summary>
/// ボタンのクリック音再生
/// </summary>
[RequireComponent(typeof(EarthUIButton))]
public class euiButtonSound : MonoBehaviour
{
	public string sound;
}
