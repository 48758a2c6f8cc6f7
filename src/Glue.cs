/*
 * Gives Lua scripts access to the game by exposing static C# entry points. Most nested classes
 * forward straight to singleton managers through SingletonMonoBehaviour<T>.instance or to Earth
 * helpers. Msg and Object also hold raw lua_State functions that read arguments off the Lua stack,
 * clear it and return how many results they pushed; their Register methods install these as
 * globals in _G. UI methods that need a scene, button or list item that may not exist yet start a
 * coroutine on LuaMng and return at once, and the coroutine polls each frame until the target
 * appears. Methods named WaitFor... or Is... are meant to be polled by scripts, and a WaitFor...
 * result of true means keep waiting.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using System.IO;
using LuaInterface;
using KopiLua;
using Lua = KopiLua.Lua;


/// <summary>
/// LuaとC#をつなぐ
/// </summary>
public static class Glue
{
	#region Basic C#->lua

	/// <summary>
	/// Passes the request id, completion flag and returned object unchanged to LuaMng, which owns
	/// whatever is waiting on that id.
	/// </summary>
	public static void ReturnFromLua(int uniqueId, bool completion, object returns)
	{
		SingletonMonoBehaviour<LuaMng>.instance.ReturnFromLua(uniqueId, completion, returns);
	}

	/// <summary>
	/// Appends "lua" straight onto the master-load full path of an empty relative path and inserts
	/// no separator, so the result is only a valid folder if CreateFullpath ends with one.
	/// </summary>
	public static string GetLuaRootPath()
	{
		return ExternalUtil.CreateFullpath("", eLOAD_PATH.MASTER) + "lua";
	}

	/// <summary>
	/// Lets a script test whether a value marshalled from Lua arrived as a C# string; a null
	/// argument gives false because `is` never matches null.
	/// </summary>
	public static bool CheckTypeOfString(object arg) {
		return(arg is string);
	}

	#endregion

	#region Debug C#->lua
	public static class LuaDebug {
		public static void UnityLog(string tag, string text) {
		}
		/// <summary>
		/// Shows the text in the common dialog with no close callback, so the script cannot learn
		/// when it was dismissed through this call.
		/// </summary>
		public static void DispDialog(string text) {
			Earth.Dialog.Disp(text, null);
		}
	}

	public static void PLog(string text) {
		// Every PLog line goes through UnityLog with the fixed tag "P:".
		LuaDebug.UnityLog("P:", text);
	}

	#endregion

	#region Flag
	public class Flag {
		/// <summary>
		/// The flag number is passed unchanged to dbUser.userFlags, so Lua and C# share one
		/// numbering; Usa.IsGrownTree reads one of these flags directly.
		/// </summary>
		public static void Set(int no, bool state) {
			SingletonMonoBehaviour<dbUser>.instance.userFlags.Set(no, state);
		}
		public static bool Get(int no) {
			return SingletonMonoBehaviour<dbUser>.instance.userFlags.Get(no);
		}
	}
	#endregion

	public static void SetForceNoStackLuaEvent(bool enable) {
		// Writes LuaMng.forceNoStackLuaEvent directly; the value stays in force until a later call
		// changes it.
		SingletonMonoBehaviour<LuaMng>.instance.forceNoStackLuaEvent = enable;
	}

	public static void SendPartyTrack(int eventId) {
		// Lua passes the enum's numeric value, which is cast to ePT_EVENT_NAME with no range check
		// before being sent.
		EarthUtil.partyTrackSendEvent((ePT_EVENT_NAME)eventId);
	}

	/// <summary>
	/// リストのソートルールを設定する
	/// </summary>
	public static void SetSortRule() {
		// Fetches the current user and resets two entries of its infoSorts array, slots 26 and 27,
		// to eLISTSORT.NEW; both slots must exist or the indexer throws.
		entityUser user = SingletonMonoBehaviour<dbUser>.instance.GetUser();
		infoSort sort = user.infoSorts[26];
		sort.SetSortRule(eLISTSORT.NEW);
		sort = user.infoSorts[27];
		sort.SetSortRule(eLISTSORT.NEW);
	}

	public static bool IsRankupReserved() {
		// True while a rank-up reservation is active; Quest.Complete is one place in this class
		// that enables it.
		return SingletonMonoBehaviour<dbUser>.instance.rankupReserved.IsEnable();
	}

	#region Input.ButtonName
	public class Input {
		public static bool Trigger(string buttonname)
		{
			// GetButtonDown is true only during the frame the named input button is pressed, so a
			// script has to poll this every frame to catch a press; Movie.WaitForMovieEnd uses it
			// with "Fire1".
			bool tri = UnityEngine.Input.GetButtonDown(buttonname);
			return tri;
		}
	}
	#endregion

	#region Define

	public class Define {
		public static void Register(KopiLua.Lua.lua_State L) {
			//nothing.
		}

		public static string GetOpeningMovieFilepath() {
			// Returns the same opening-movie file name constant that UI.DispDialogMovieDL uses to
			// build its download info.
			return GAMEDEFINE.MOVIE_OPENING_FILENAME;
		}
	}
	#endregion

	#region File
	public class File {
		/// <summary>
		/// 外部ファイル存在チェック
		/// </summary>
		/// <param name="filepath">ファイルパス</param>
		public static bool IsExist(string filepath) {
			// Checks the already-full path given by the script; no load-path prefix is added here.
			return ExternalUtil.IsExistFullpath(filepath);
		}
		/// <summary>
		/// 外部ファイル転送要求
		/// </summary>
		/// <param name="filepath">ファイルパス</param>
		public static void RequestDownload(string filepath) {
			// Asks ExternalMng to fetch the file at run time; the call returns before the transfer
			// ends, so scripts pair it with IsExist polling.
			SingletonMonoBehaviour<ExternalMng>.instance.RealtimeDownload(filepath);
		}
		public static bool IsNeedDownload(int pri) {
			// pri is cast to eLOAD_FILEMAP; the result is true while that file map has not been
			// downloaded yet.
			return !Earth.Download.IsDownloaded((eLOAD_FILEMAP)pri);
		}
		public static void DownloadPriority(int pri) {
			SingletonMonoBehaviour<AssetDownloader>.instance.DownloadByPriority((eLOAD_FILEMAP)pri);
		}
		public static bool WaitDownloadPriority() {
			// Returns true while the downloader's amountDownloadFileSize is negative, so a script
			// polling this keeps waiting until the downloader has reported a non-negative size.
			return SingletonMonoBehaviour<AssetDownloader>.instance.amountDownloadFileSize < 0;
		}
		public static void CancelDownload() {
			// Cancels priority downloading first and then calls SuspendRelease, the same call
			// StartDownload makes on its own.
			SingletonMonoBehaviour<AssetDownloader>.instance.CancelDownloadByPriority();
			SingletonMonoBehaviour<AssetDownloader>.instance.SuspendRelease();
		}
		public static void StartDownload() {
			SingletonMonoBehaviour<AssetDownloader>.instance.SuspendRelease();
		}
	}
	#endregion

	#region Data
	public class Data {
		public static void Tutorial_GiveBuildupEquipment() {
			// Each Data method forwards to the TestData tutorial helper of the same name with no
			// extra checks.
			TestData.Tutorial_GiveBuildupEquipment();
		}

		public static void Tutorial_GiveBuildupItem() {
			TestData.Tutorial_GiveBuildupItem();
		}

		public static void Tutorial_Revert() {
			TestData.Tutorial_Revert();
		}
	}
	#endregion

	#region UI
	public class UI {
		public static void UICtrl(bool enable) {
			// Sets the shared nguiMng.canTouch flag that IsUICtrl reads back; it stays set until
			// the next call.
			SingletonMonoBehaviour<nguiMng>.instance.canTouch = enable;
		}
		public static bool IsUICtrl() {
			return SingletonMonoBehaviour<nguiMng>.instance.canTouch;
		}
		/// <summary>
		/// Turning forced sliding off also resets the map scale bar if that scene exists; turning
		/// it on only sets the flag.
		/// </summary>
		public static void ForceSliderCtrl(bool enable) {
			SingletonMonoBehaviour<nguiMng>.instance.forceCanSlide = enable;
			if ( !enable ) {
				euiMapScaleBar mapbar = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiMapScaleBar>();
				if (mapbar != null) {
					mapbar.UIReset();
				}
			}
		}
		public static void ButtonCtrl(bool enable) {
			// ButtonCtrl and IsButtonCtrl share euiButtonMng.callbackEnabled, a single switch for
			// button callbacks.
			euiButtonMng.instance.callbackEnabled = enable;
		}
		public static bool IsButtonCtrl() {
			return euiButtonMng.instance.callbackEnabled;
		}

		private static euiScene GetScene(string sceneName) {
			// Null or empty names return null before nguiMng is asked, so every helper below
			// treats a missing name the same as a missing scene.
			if (string.IsNullOrEmpty(sceneName)) {
				return null;
			}
			return SingletonMonoBehaviour<nguiMng>.instance.GetScene(sceneName);
		}

		/// <summary>
		/// Resolves a transform inside a scene: null when the scene is missing, the scene root when
		/// btnPath is empty, otherwise the child found by FindChild at that path. For example, a
		/// scene name with path "Menu/Btn" returns the child named by that path, or null if it is
		/// not there yet.
		/// </summary>
		private static Transform GetButton(string sceneName, string btnPath) {
			euiScene scene = GetScene(sceneName);
			if (scene == null) {
				return null;
			}
			if (string.IsNullOrEmpty(btnPath)) {
				return scene.trans;
			}
			Transform trans = scene.trans.FindChild(btnPath);
			if (trans == null) {
				return null;
			}
			return trans;
		}

		/// <summary>
		/// UI > ボタンを有効にする
		/// </summary>
		public static void AddValidButton(string sceneName, string btnPath) {
			// Returns immediately; the coroutine runs on LuaMng so it lives as long as that
			// manager, and registers the button only once it exists.
			SingletonMonoBehaviour<LuaMng>.instance.StartCoroutine(AddValidButtonImpl(sceneName, btnPath));
		}
		private static IEnumerator AddValidButtonImpl(string sceneName, string btnPath) {
			Transform btnTrans = null;
			// Retries GetButton every frame until a transform is found, registers its GameObject
			// as a valid button, then ends; if the scene or path never appears the loop keeps
			// yielding indefinitely.
			while(true) {
				btnTrans = GetButton(sceneName, btnPath);
				if (btnTrans != null) {
					euiButtonMng.instance.AddValidButton(btnTrans.gameObject);
					break;
				}
				yield return null;
			}
		}
		/// <summary>
		/// UI > ボタンを触ったかどうか
		/// </summary>
		public static bool IsTouchValidButton() {
			// Reads euiButtonMng's record of whether a registered valid button was touched;
			// AddValidObj resets this record before it starts waiting.
			return euiButtonMng.instance.IsTouchedValidButton();
		}
		/// <summary>
		/// UI > ボタンの一つしか触れないようにする
		/// </summary>
		public static void ValidButtonOnce(bool once) {
			// Sets euiButtonMng.touchValidButtonOnce to the value given; the flag stays until
			// changed again.
			euiButtonMng.instance.touchValidButtonOnce = once;
		}
		/// <summary>
		/// UI > 有効なボタンをクリアする
		/// </summary>
		public static void ClearValidButton() {
			// Empties euiButtonMng's valid-button list; a running AddValidObj coroutine ends on
			// the next frame when it sees the list empty.
			euiButtonMng.instance.ClearValidButton();
		}


		/// <summary>
		/// Finds a button by the handler name bound to it rather than by hierarchy path, looking it
		/// up by the scene's runtime type and the OnRelease trigger.
		/// </summary>
		private static Transform GetButtonFunc(string sceneName, string funcName) {
			euiScene scene = GetScene(sceneName);
			if (scene == null) {
				return null;
			}
			GameObject gobj = euiButtonMng.instance.GetButton(scene.GetType(), funcName, EarthUIButton.Trigger.OnRelease);
			if (gobj == null) {
				return null;
			}
			return gobj.transform;
		}

		/// <summary>
		/// UI > ボタンを有効にする(右クリック等)
		/// </summary>
		public static void AddValidButtonFunc(string sceneName, string funcName) {
			// Same wait-then-register loop as AddValidButton, but the button is found through
			// GetButtonFunc.
			SingletonMonoBehaviour<LuaMng>.instance.StartCoroutine(AddValidButtonFuncImpl(sceneName, funcName));
		}
		private static IEnumerator AddValidButtonFuncImpl(string sceneName, string funcName) {
			Transform btnTrans = null;
			while(true) {
				btnTrans = GetButtonFunc(sceneName, funcName);
				if (btnTrans != null) {
					euiButtonMng.instance.AddValidButton(btnTrans.gameObject);
					break;
				}
				yield return null;
			}
		}

		/// <summary>
		/// Goes from object id to the objMng unit and then to its map label; either step missing
		/// yields null.
		/// </summary>
		private static euiMapObj GetObjLabel(string objId) {
			objUnit unit = SingletonMonoBehaviour<objMng>.instance.GetUnit(objId);
			if (unit == null) {
				return null;
			}
			euiMapObj label = unit.GetLabel();
			if (label == null) {
				return null;
			}
			return label;
		}

		/// <summary>
		/// Collects the transform of every BoxCollider under the object's label, inactive ones
		/// included because of the true argument. Returns null both when there is no label and when
		/// it has no colliders, so callers can treat null as not ready yet.
		/// </summary>
		private static Transform[] GetButtonObj(string objId) {
			euiMapObj map = GetObjLabel(objId);
			if (map != null) {
				BoxCollider[] cols = map.trans.GetComponentsInChildren<BoxCollider>(true);
				int size = cols == null ? 0 : cols.Length;
				if (0 < size) {
					Transform[] trans = new Transform[size];
					for (int i = 0; i < size; i++) {
						trans[i] = cols[i].transform;
					}
					return trans;
				}
			}
			return null;
		}
		/// <summary>
		/// UI > 3Dオブジェクトボタンを有効にする
		/// </summary>
		public static void AddValidObj(string objId) {
			// Starts the object-button coroutine on LuaMng and returns without waiting.
			SingletonMonoBehaviour<LuaMng>.instance.StartCoroutine(AddValidObjImpl(objId));
		}
		private static IEnumerator AddValidObjImpl(string objId) {
			Transform[] btnTrans = null;
			// Clears the touched state first so that a touch from an earlier step cannot end this
			// wait at once.
			euiButtonMng.instance.ResetTouchValidButton();
			// Keeps running until a valid button is touched. While btnTrans is null it tries to
			// fetch and register the label's colliders; once registered it only watches for the
			// label being replaced or the valid list being emptied.
			while(!euiButtonMng.instance.IsTouchedValidButton()) {
				if (btnTrans == null) {
					btnTrans = GetButtonObj(objId);
					if (btnTrans != null) {
						// Registers the collider objects from the last index down to the first.
						for (int i = btnTrans.Length - 1; 0 <= i; i--) {
							euiButtonMng.instance.AddValidButton(btnTrans[i].gameObject);
						}
					}
				} else {
					// A destroyed Unity object compares equal to null, so a null first entry means
					// the label was rebuilt; dropping the array makes the next frame fetch and
					// register the new colliders.
					if (btnTrans[0] == null) {
						//ラベルが消えた？
						btnTrans = null;
					} else {
						// When the valid list has been emptied elsewhere, for example by
						// ClearValidButton, the coroutine stops without waiting for a touch.
						if (!euiButtonMng.instance.IsExistsValidButton()) {
							//ボタンが無くなった
							break;
						}
					}
				}
				yield return null;
			}
		}

		/// <summary>
		/// VisibleをあててるとgetLabelされないので単独でこれを呼ぶため
		/// </summary>
		public static void UpdateObj(string objId) {
			// Acts only when objMng has a unit for the id and that unit has a map; QuestMng then
			// re-evaluates the target icon for that map.
			objUnit unit = SingletonMonoBehaviour<objMng>.instance.GetUnit(objId);
			if (unit != null) {
				objMap map = unit.GetMap();
				if (map != null) {
					SingletonMonoBehaviour<QuestMng>.instance.TargetIconObject(map);
				}
			}
		}

		/// <summary>
		/// UI > 3Dオブジェクトがアニメ再生中かどうか
		/// </summary>
		public static bool IsPlayAnimObj(string objId) {
			euiMapObj map = GetObjLabel(objId);
			// Reports false when the object has no unit or label, so a script waiting on the
			// animation moves on when the label is gone.
			return map == null ? false : map.IsPlayAnim();
		}

		private static euiListPanelInterface GetList(string sceneName, string listPath) {
			euiScene scene = GetScene(sceneName);
			if (scene == null) {
				return null;
			}
			// An empty listPath uses the scene root itself; the list component is then taken from
			// whichever transform was chosen.
			Transform trans = string.IsNullOrEmpty(listPath) ? scene.trans : scene.trans.FindChild(listPath);
			if (trans == null) {
				return null;
			}
			return trans.GetComponent<euiListPanelInterface>();
		}

		private static Transform GetListItem(string sceneName, string listPath, int index) {
			euiListPanelInterface list = GetList(sceneName, listPath);
			if (list == null) {
				return null;
			}
			// Index 0 and negative indices return null, so scripts must pass 1 or higher; the
			// value then goes unchanged to GetItem.
			if (index <= 0) {
				return null;
			}
			return list.GetItem(index);
		}

		private static Transform GetListButton(string sceneName, string listPath, int index, string btnPath) {
			Transform go = GetListItem(sceneName, listPath, index);
			if (go == null) return null;
			// An empty btnPath targets the list item itself; otherwise a child of the item is
			// looked up by path.
			return string.IsNullOrEmpty(btnPath) ? go : go.FindChild(btnPath);
		}

		public static bool IsDispList(string sceneName, string listPath) {
			// Gives false when the scene, path or list component is missing, rather than failing.
			euiListPanelInterface list = GetList(sceneName, listPath);
			return list == null ? false : list.IsDisp();
		}

		/// <summary>
		/// UI > リストのアイテムを有効にする
		/// </summary>
		public static void AddValidListItem(string sceneName, string listPath, int index, string btnPath) {
			// Same polling pattern as AddValidButton, retrying until the list item and its button
			// path can be resolved.
			SingletonMonoBehaviour<LuaMng>.instance.StartCoroutine(AddValidListItemImpl(sceneName, listPath, index, btnPath));
		}
		private static IEnumerator AddValidListItemImpl(string sceneName, string listPath, int index, string btnPath) {
			Transform btnTrans = null;
			while(true) {
				btnTrans = GetListButton(sceneName, listPath, index, btnPath);
				if (btnTrans != null) {
					euiButtonMng.instance.AddValidButton(btnTrans.gameObject);
					break;
				}
				yield return null;
			}
		}

		/// <summary>
		/// UI > お知らせ表示をOFFにする
		/// </summary>
		public static void NoticeOff() {
			// Clears the home screen's initial-boot flag; nothing here sets it back.
			Earth.PartyUI.Home.IsInitialBoot = false;
		}

		/// <summary>
		/// UI > シーンが初期化している
		/// </summary>
		public static bool IsInitScene(string sceneName) {
			// Unlike the private helper, this asks nguiMng directly, so null or empty names are
			// passed on to nguiMng.GetScene.
			euiScene scene = SingletonMonoBehaviour<nguiMng>.instance.GetScene(sceneName);
			return(scene != null && scene.isInit);
		}
		/// <summary>
		/// UI > シーンがアクティブかどうか
		/// </summary>
		public static bool IsActiveScene(string sceneName) {
			euiScene scene = SingletonMonoBehaviour<nguiMng>.instance.GetScene(sceneName);
			return(scene != null && scene.IsActive());
		}
		/// <summary>
		/// UI > シーンの表示があるかどうか？
		/// </summary>
		public static bool IsDispScene(string sceneName) {
			euiScene scene = SingletonMonoBehaviour<nguiMng>.instance.GetScene(sceneName);
			return scene == null ? false : scene.IsDisp();
		}
		/// <summary>
		/// UI > シーンのアニメを再生中かどうか？
		/// </summary>
		public static bool IsDispAnimScene(string sceneName) {
			euiScene scene = SingletonMonoBehaviour<nguiMng>.instance.GetScene(sceneName);
			return scene == null ? false : scene.IsPlayOpenAnim();	//	最初の一回しか見ていない
		}

		/// <summary>
		/// UI > フェードが動いている
		/// </summary>
		public static bool WaitForFade() {
			// True while a fade is running; scripts poll until it turns false.
			return SingletonMonoBehaviour<nguiMng>.instance.IsFade();
		}

		/// <summary>
		/// UI > 戦闘のウインドウが表示されている
		/// </summary>
		public static bool WaitForBattleWindow() {
			// True while the battle window scene is active, so a script polling it waits until the
			// window closes.
			return SingletonMonoBehaviour<nguiMng>.instance.IsActiveScene<euiBattleWindow>();
		}

		/// <summary>
		/// UI > UIのモードを変更する
		/// </summary>
		public static void ChangeUI(int mode) {
			// The integer is cast to eUISceneMode; GetUIMode returns the same numbering, so a
			// value read there can be passed back here.
			Earth.UI.SceneMode = (eUISceneMode)mode;
		}

		/// <summary>
		/// UI > 今のUIのモードを取得する
		/// </summary>
		public static int GetUIMode() {
			return (int)Earth.UI.SceneMode;
		}

		/// <summary>
		/// UI > UIが切り替わるまで待つか
		/// </summary>
		public static bool WaitForChangeUI() {
			// True while Earth.UI is still changing scene mode after a ChangeUI call.
			return Earth.UI.IsSceneChanging();
		}

		/// <summary>
		/// UI > トップのメニューを表示するか
		/// </summary>
		public static void DispTopUI(bool enable) {
			// Shows or hides the four top-bar scenes as a group through the Lua-specific display
			// calls, in the same order both ways.
			if (enable) {
				SingletonMonoBehaviour<nguiMng>.instance.DispSceneByLua<euiTopMenu>();
				SingletonMonoBehaviour<nguiMng>.instance.DispSceneByLua<euiMapScaleBar>();
				SingletonMonoBehaviour<nguiMng>.instance.DispSceneByLua<euiTopStatus>();
				SingletonMonoBehaviour<nguiMng>.instance.DispSceneByLua<euiTopPreLocation>();
			} else {
				SingletonMonoBehaviour<nguiMng>.instance.DispOffSceneByLua<euiTopMenu>();
				SingletonMonoBehaviour<nguiMng>.instance.DispOffSceneByLua<euiMapScaleBar>();
				SingletonMonoBehaviour<nguiMng>.instance.DispOffSceneByLua<euiTopStatus>();
				SingletonMonoBehaviour<nguiMng>.instance.DispOffSceneByLua<euiTopPreLocation>();
			}
		}

		/// <summary>
		/// UI > 指定したシーンを表示、非表示する（チュートリアルビルドアップで使用）
		/// </summary>
		public static void DispScene(string sceneName, bool visible) {
			euiScene scene = SingletonMonoBehaviour<nguiMng>.instance.GetScene(sceneName);
			// Does nothing when the named scene is not loaded, unlike DispEarthText, which starts
			// its scene on demand.
			if (scene != null) {
				if (visible) {
					scene.DispByLua();
				} else {
					scene.DispOffByLua();
				}
			}
		}

		/// <summary>
		/// UI > イベント系表示（チュートリアルビルドアップで使用）
		/// </summary>
		public static void DispEvents(bool visible) {
			// The two scenes are handled separately, so a missing pre-location scene does not stop
			// the map-object events from being toggled.
			euiTopPreLocation status = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiTopPreLocation>();
			if (status != null) {
				if (visible) {
					status.DispEvents();
				} else {
					status.DispOffEvents();
				}
			}
			euiMapObjMng mapObjMng = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiMapObjMng>();
			if (mapObjMng != null) {
				if (visible) {
					mapObjMng.DispEvents();
				} else {
					mapObjMng.DispOffEvents();
				}
			}
		}

		/// <summary>
		/// シーンのレンダリング優先度を最前面にする
		/// </summary>
		public static void SceneRenderQueueTop(string sceneName) {
			euiScene scene = SingletonMonoBehaviour<nguiMng>.instance.GetScene(sceneName);
			if (scene != null) {
				// Sets the scene to 20000, the same render queue value FadeOut, FadeIn and Fade
				// pass to FadeTo.
				scene.renderQueue = 20000;
			}
		}
		public static void SceneRenderQueueDefault(string sceneName) {
			euiScene scene = SingletonMonoBehaviour<nguiMng>.instance.GetScene(sceneName);
			if (scene != null) {
				// Restores the per-type default from euiSceneRenderQueue, undoing
				// SceneRenderQueueTop or SceneRenderQueueOnFade.
				scene.renderQueue = euiSceneRenderQueue.GetDefault(scene.GetType());
			}
		}
		public static void SceneRenderQueueOnFade(string sceneName) {
			euiScene scene = SingletonMonoBehaviour<nguiMng>.instance.GetScene(sceneName);
			if (scene != null) {
				int baseRenderQueue = 0;
				// Chooses the base queue by fade colour: during a black fade it comes from
				// nguiMng's fade render queue, otherwise it is euiMsg's default minus one.
				if (SingletonMonoBehaviour<nguiMng>.instance.IsFadeBlack()) {
					//白でフェードしてない黒
					SingletonMonoBehaviour<nguiMng>.instance.GetFadeRenderQueue(false, out baseRenderQueue);
				} else {
					//黒でフェードしてた白
					baseRenderQueue = euiSceneRenderQueue.GetDefault<euiMsg>() - 1;
				}
				// The scene lands one above the base, so in the non-black case it ends exactly at
				// euiMsg's default; if that default were 3000, the base would be 2999 and the
				// scene 3000.
				scene.renderQueue = baseRenderQueue + 1;
			}
		}

		#region CharaMake
		public static void LoadCharaMake(bool saloon, int partyOrder) {
			// Forwards to Earth.CharaMake.Load with the saloon flag and party order unchanged.
			Earth.CharaMake.Load(saloon, partyOrder);
		}
		public static void DispCharaMake() {
			Earth.CharaMake.Disp();
		}
		public static void ClearCharaMakeInfo() {
			Earth.CharaMake.ClearInfo();
		}
		public static bool IsCharaMaking() {
			// A polling script keeps waiting while character making is in progress or while the
			// made info is not yet valid; both must be settled before this turns false.
			return Earth.CharaMake.IsMaking() || !Earth.CharaMake.IsValidInfo();
		}
		public static void ApplyCharaMake() {
			Earth.CharaMake.ApplyInfo();
		}
		public static bool IsSessionCharaMake() {
			return Earth.CharaMake.IsUpdateInfo();
		}
		/// <summary>
		/// テロップでのイベント再生ができるかどうか
		/// </summary>
		public static bool HomeIntteraptTiming() {
			euiPartyTop partyTop = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiPartyTop>();
			// Reports true when the party top scene is absent, so an event check does not block
			// when that screen is not shown.
			if (partyTop == null) return true;
			return partyTop.IsIntteraptTiming();
		}
		public static bool HomeDressupActivated() {
			return Earth.PartyUI.Home.IsDressupActivated;
		}
		#endregion

		public static bool IsActiveClassChangeEffect() {
			// True while the class-change effect is still playing.
			return Earth.PartyUI.ClassChange.IsClassChanging();
		}

		public static void SetClassChangeTutorialMode(bool flag) {
			// SetClassChangeTutorialMode and SetClassChangeTutorialWait each write one euiSceneMng
			// flag; both stay as set until changed again.
			SingletonMonoBehaviour<euiSceneMng>.instance.HomeClassChangeTutorialMode = flag;
		}
		public static void SetClassChangeTutorialWait(bool flag) {
			SingletonMonoBehaviour<euiSceneMng>.instance.HomeClassChangeTutorialWait = flag;
		}

		/// <summary>
		/// UI > 戦闘リザルトのレベルアップ待ち
		/// </summary>
		public static bool IsEndResultLevelupFlow() {
			euiBattleResult result = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiBattleResult>();
			// Every result-flow check in this group returns true when the battle result scene is
			// absent, both the IsEnd... waits and the Has... queries.
			if (result == null) return true;
			return result.IsLevelupWait();
		}
		public static bool IsEndResultQuestRewardFlow() {
			euiBattleResult result = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiBattleResult>();
			if (result == null) return true;
			return result.IsQuestRewardGetWait();
		}
		public static bool IsEndResultTreasureRewardFlow() {
			euiBattleResult result = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiBattleResult>();
			if (result == null) return true;
			return result.IsTreasureRewardGetWait();
		}
		public static bool ResultHasQuestRewardFlow() {
			euiBattleResult result = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiBattleResult>();
			if (result == null) return true;
			return result.HasQuestRewardFlow();
		}
		public static bool ResultHasDropRewardFlow() {
			euiBattleResult result = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiBattleResult>();
			if (result == null) return true;
			return result.HasDropRewardFlow();
		}
		public static bool ResultHasTreasureOpenFlow() {
			euiBattleResult result = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiBattleResult>();
			if (result == null) return true;
			return result.HasTreasureOpenFlow();
		}
		public static bool ResultHasLuckyBonusTreasureOpenFlow() {
			euiBattleResult result = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiBattleResult>();
			if (result == null) return true;
			return result.HasLuckyBonusTreasureOpenFlow();
		}

		/// <summary>
		/// UI > 地球上のテキストを表示する
		/// </summary>
		public static void DispEarthText(string msg1, string msg2, float x, float y) {
			// Starts the tutorial earth scene if it is missing, then shows both messages at the
			// given x and y.
			euiTutorialEarth scene = SingletonMonoBehaviour<nguiMng>.instance.StartMissingScene<euiTutorialEarth>();
			scene.Disp(msg1, msg2, x, y);
		}
		public static void DispOffEarthText() {
			// Hiding is skipped when the scene is not loaded, so calling it twice is harmless.
			euiTutorialEarth scene = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiTutorialEarth>();
			if (scene != null) {
				scene.DispOff();
			}
		}
		public static bool IsDispEarthText() {
			return SingletonMonoBehaviour<nguiMng>.instance.IsActiveScene<euiTutorialEarth>();
		}

		private static void DispFinger(Transform trans) {
			if (trans != null) {
				// A null transform shows nothing; otherwise the finger scene is started if missing
				// and pointed at the transform.
				euiTutorialFinger scene = SingletonMonoBehaviour<nguiMng>.instance.StartMissingScene<euiTutorialFinger>();
				scene.DispPoint(trans, true, false);
			}
		}

		/// <summary>
		/// UI > ボタンに指を表示する
		/// </summary>
		public static void DispFingerBtn(string sceneName, string btnPath) {
			// The finger-pointing methods reuse the button, handler and list-item lookups and wait
			// each frame until the target exists before showing the finger.
			SingletonMonoBehaviour<LuaMng>.instance.StartCoroutine(DispFingerBtnImpl(sceneName, btnPath));
		}
		private static IEnumerator DispFingerBtnImpl(string sceneName, string btnPath) {
			Transform btnTrans = null;
			while(true) {
				btnTrans = GetButton(sceneName, btnPath);
				if (btnTrans != null) {
					DispFinger(btnTrans);
					break;
				}
				yield return null;
			}
		}
		public static void DispFingerBtnFunc(string sceneName, string funcName) {
			SingletonMonoBehaviour<LuaMng>.instance.StartCoroutine(DispFingerBtnFuncImpl(sceneName, funcName));
		}
		private static IEnumerator DispFingerBtnFuncImpl(string sceneName, string funcName) {
			Transform btnTrans = null;
			while(true) {
				btnTrans = GetButtonFunc(sceneName, funcName);
				if (btnTrans != null) {
					DispFinger(btnTrans);
					break;
				}
				yield return null;
			}
		}
		public static void DispFingerListItem(string sceneName, string listPath, int index, string btnPath) {
			SingletonMonoBehaviour<LuaMng>.instance.StartCoroutine(DispFingerListItemImpl(sceneName, listPath, index, btnPath));
		}
		private static IEnumerator DispFingerListItemImpl(string sceneName, string listPath, int index, string btnPath) {
			Transform btnTrans = null;
			while(true) {
				btnTrans = GetListButton(sceneName, listPath, index, btnPath);
				if (btnTrans != null) {
					DispFinger(btnTrans);
					break;
				}
				yield return null;
			}
		}
		/// <summary>
		/// UI > 3Dオブジェクトに指を表示する
		/// </summary>
		public static void DispFingerObj(string objId) {
			// Unlike the button variants, this acts at once with no coroutine and points at the
			// object's map record from dbObjMap instead of at a spawned transform.
			if (string.IsNullOrEmpty(objId)) {
				return;
			}
			objMap map = SingletonMonoBehaviour<dbObjMap>.instance.Get(objId);
			if (map == null) {
				return;
			}
			euiTutorialFinger scene = SingletonMonoBehaviour<nguiMng>.instance.StartMissingScene<euiTutorialFinger>();
			scene.DispPoint(map, false);
		}
		public static void DispOffFinger() {
			// Ends the finger scene whichever of the finger methods started it.
			SingletonMonoBehaviour<nguiMng>.instance.EndScene<euiTutorialFinger>();
		}

		private static void DispArrow(Transform trans) {
			if (trans != null) {
				// Same as DispFinger but with the arrow scene, so a finger and an arrow can be
				// shown at the same time.
				euiTutorialArrow scene = SingletonMonoBehaviour<nguiMng>.instance.StartMissingScene<euiTutorialArrow>();
				scene.DispPoint(trans, true, false);
			}
		}

		/// <summary>
		/// UI > ボタンに矢印を表示する
		/// </summary>
		public static void DispArrowBtn(string sceneName, string btnPath) {
			SingletonMonoBehaviour<LuaMng>.instance.StartCoroutine(DispArrowBtnImpl(sceneName, btnPath));
		}
		private static IEnumerator DispArrowBtnImpl(string sceneName, string btnPath) {
			Transform btnTrans = null;
			while(true) {
				btnTrans = GetButton(sceneName, btnPath);
				if (btnTrans != null) {
					DispArrow(btnTrans);
					break;
				}
				yield return null;
			}
		}
		public static void DispArrowBtnFunc(string sceneName, string funcName) {
			SingletonMonoBehaviour<LuaMng>.instance.StartCoroutine(DispArrowBtnFuncImpl(sceneName, funcName));
		}
		private static IEnumerator DispArrowBtnFuncImpl(string sceneName, string funcName) {
			Transform btnTrans = null;
			while(true) {
				btnTrans = GetButtonFunc(sceneName, funcName);
				if (btnTrans != null) {
					DispArrow(btnTrans);
					break;
				}
				yield return null;
			}
		}
		public static void DispArrowListItem(string sceneName, string listPath, int index, string btnPath) {
			SingletonMonoBehaviour<LuaMng>.instance.StartCoroutine(DispArrowListItemImpl(sceneName, listPath, index, btnPath));
		}
		private static IEnumerator DispArrowListItemImpl(string sceneName, string listPath, int index, string btnPath) {
			Transform btnTrans = null;
			while(true) {
				btnTrans = GetListButton(sceneName, listPath, index, btnPath);
				if (btnTrans != null) {
					DispArrow(btnTrans);
					break;
				}
				yield return null;
			}
		}
		/// <summary>
		/// UI > 3Dオブジェクトのラベルに矢印を表示する
		/// </summary>
		public static void DispArrowObj(string objId) {
			SingletonMonoBehaviour<LuaMng>.instance.StartCoroutine(DispArrowObjImpl(objId));
		}
		private static IEnumerator DispArrowObjImpl(string objId) {
			// An empty id ends the coroutine on its first step; otherwise it polls until the
			// object has both a unit and a label, then points the arrow at the label.
			if (!string.IsNullOrEmpty(objId)) {
				objUnit unit = null;
				euiMapObj label = null;
				while(true) {
					unit = SingletonMonoBehaviour<objMng>.instance.GetUnit(objId);
					if (unit != null) {
						label = unit.GetLabel();
						if (label != null) {
							DispArrow(label.trans);
							break;
						}
					}
					yield return null;
				}
			}
		}
		public static void DispOffArrow() {
			SingletonMonoBehaviour<nguiMng>.instance.EndScene<euiTutorialArrow>();
		}

		/// <summary>
		/// UI > 指を画面上で移動させる（0～1の画面比率）
		/// </summary>
		public static void FingerMove(float fromW01, float fromH01, float toW01, float toH01, bool repeat) {
			// StartMissingScene loads the finger scene if needed; the null check guards against it
			// failing to start.
			euiTutorialFinger scene = SingletonMonoBehaviour<nguiMng>.instance.StartMissingScene<euiTutorialFinger>();
			if (scene != null) {
				// Maps 0..1 screen ratios to the -1..1 range used by DispMove with v*2-1; for
				// example 0.25 becomes -0.5, 0.5 becomes 0 and 1 becomes 1.
				fromW01 = fromW01 * 2f - 1f;
				fromH01 = fromH01 * 2f - 1f;
				toW01 = toW01 * 2f - 1f;
				toH01 = toH01 * 2f - 1f;
				scene.DispMove(fromW01, fromH01, toW01, toH01, repeat);
			}
		}

		/// <summary>
		/// UI > マップバーのカーソルから指定位置まで指を移動させる
		/// </summary>
		public static void FingerMoveMapBar(int targetMapBarIdx, bool repeat) {
			euiMapScaleBar mapbar = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiMapScaleBar>();
			if (mapbar != null) {
				// The map bar reports positions relative to the screen centre, so half the screen
				// size is added to shift them to a bottom-left origin.
				Vector2 half = new Vector2(uiUtil.screenWidth / 2f, uiUtil.screenHeight / 2f);
				Vector3 from = mapbar.GetCursorScreenPos() + half;
				Vector3 to = mapbar.GetSliderScaleScreenPos(targetMapBarIdx) + half;
				// Dividing by the full screen size turns pixels into 0..1 ratios for FingerMove;
				// with a 1280-wide screen, a cursor x of -320 becomes 320 and then 0.25, which
				// FingerMove turns into -0.5.
				from.x /= half.x * 2f;
				from.y /= half.y * 2f;
				to.x /= half.x * 2f;
				to.y /= half.y * 2f;
				FingerMove(from.x, from.y, to.x, to.y, repeat);
			}
		}

		/// <summary>
		/// UI > マップバーが指定位置に来るまで待つ
		/// </summary>
		public static bool WaitForMapBar(int targetMapBarIdx, bool over) {
			// Returns true while the slider has not reached the target; once it has, it snaps the
			// bar to the target index and returns false. With no map bar it returns false so the
			// wait ends.
			euiMapScaleBar mapbar = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiMapScaleBar>();
			if (mapbar != null) {
				// With over set, the wait ends when the index drops to the target or below; for
				// target 2, an index of 4 keeps waiting and 2 snaps and ends. Without over, it
				// ends when the index rises to the target or above.
				if (over) {
					if (mapbar.GetSliderScaleIdx() <= targetMapBarIdx) {
						mapbar.SetSnapIndex(targetMapBarIdx);
						return false;
					}
				} else {
					if (mapbar.GetSliderScaleIdx() >= targetMapBarIdx) {
						mapbar.SetSnapIndex(targetMapBarIdx);
						return false;
					}
				}
				return true;
			}
			return false;
		}

		public static void ValidOnlyMapBar(bool enable) {
			euiMapScaleBar mapbar = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiMapScaleBar>();
			if (mapbar != null) {
				// Enabling limits the bar to its cursor; disabling re-enables all of its
				// colliders, which also undoes MapScaleBarCtrlCursorOnly.
				if (enable) {
					mapbar.SetOnlyCursorEnable();
				} else {
					mapbar.SetEnabledColliders(true);
				}
			}
		}

		/// <summary>
		/// UI > ダイアログを表示する
		/// </summary>
		public static void DispDialog(string msg, string ok, string cancel) {
			// An empty message shows nothing. The labels choose the dialog form: no ok text gives
			// the default dialog, ok alone gives one button, and ok with cancel gives two buttons.
			if (string.IsNullOrEmpty(msg)) {
				return;
			}
			if (string.IsNullOrEmpty(ok)) {
				Earth.Dialog.Disp(msg, null);
			} else if (string.IsNullOrEmpty(cancel)) {
				Earth.Dialog.Disp(msg, ok, null);
			} else {
				Earth.Dialog.Disp(msg, ok, cancel, null);
			}
		}
		public static void DispDialogDL(string msg) {
			if (string.IsNullOrEmpty(msg)) {
				return;
			}
			// Opens the download confirmation with the info for the current priority download,
			// while DispDialogMovieDL uses the opening movie's info instead.
			Earth.TitleUI.DownloadInfo info = Earth.TitleUI.DownloadInfo.GetPriorityInfo();
			Earth.TitleUI.ConfirmDownload.Open(msg, true, info, null);
		}
		public static void DispDialogMovieDL(string msg) {
			if (string.IsNullOrEmpty(msg)) {
				return;
			}
			Earth.TitleUI.DownloadInfo info = Earth.TitleUI.DownloadInfo.GetMovieInfo(GAMEDEFINE.MOVIE_OPENING_FILENAME);
			Earth.TitleUI.ConfirmDownload.Open(msg, true, info, null);
		}
		public static bool IsDispDialog() {
			// Also true while the dialog error flag is set, so a script waiting on a dialog keeps
			// waiting through an error.
			return Earth.Dialog.IsDisp() || Earth.Dialog.isError;
		}
		public static bool GetDialogResult() {
			// Reads the answer euiSceneMng stored for the last dialog; it only has meaning after
			// IsDispDialog has turned false.
			return SingletonMonoBehaviour<euiSceneMng>.instance.dialogResult;
		}

		/// <summary>
		/// UI > ダウンロード画面を表示する
		/// </summary>
		public static void DispDownload(int loadMap) {
			// A second request while a download update is running is ignored rather than stacked.
			if (Earth.DownloadUI.CommonDownload.IsUpdate()) {
				return;
			}
			// The integer is cast to eLOAD_FILEMAP and the update routine runs on LuaMng;
			// IsDispDownload reports when it ends.
			IEnumerator routine = Earth.DownloadUI.CommonDownload.CreateUpdate((eLOAD_FILEMAP)loadMap);
			SingletonMonoBehaviour<LuaMng>.instance.StartCoroutine(routine);
		}
		public static bool IsDispDownload() {
			return Earth.DownloadUI.CommonDownload.IsUpdate();
		}

		/// <summary>
		/// UI > フェード
		/// </summary>
		public static void FadeOut() {
			// All three fades use render queue 20000; FadeOut goes to alpha 1 over 0.375 seconds,
			// FadeIn to alpha 0 over 0.5 seconds, and Fade to any alpha over 0.375 seconds.
			int renderQueue = 20000;
			SingletonMonoBehaviour<nguiMng>.instance.FadeTo(false, renderQueue, 1f, 0.375f);
		}
		public static void FadeIn() {
			int renderQueue = 20000;
			SingletonMonoBehaviour<nguiMng>.instance.FadeTo(false, renderQueue, 0f, 0.5f);
		}
		public static void Fade(float alpha) {
			int renderQueue = 20000;
			SingletonMonoBehaviour<nguiMng>.instance.FadeTo(false, renderQueue, alpha, 0.375f);
		}
		public static bool WaitForFadePlay() {
			// True while the fade started by the calls above is playing.
			return SingletonMonoBehaviour<nguiMng>.instance.IsFadePlay();
		}

		public static bool WaitForScatterEffect() {
			return Earth.ScatterEffect.IsPlaying();
		}
		public static bool WaitForGemCount() {
			// The three count waits differ only in the scatter type passed, and each is true while
			// that counter on the top status bar is still animating.
			return Earth.TopUI.Status.IsPlayCount(euiScatterEffect.eTYPE.GEM);
		}
		public static bool WaitForGoldCount() {
			return Earth.TopUI.Status.IsPlayCount(euiScatterEffect.eTYPE.GOLD);
		}
		public static bool WaitForRankCount() {
			return Earth.TopUI.Status.IsPlayCount(euiScatterEffect.eTYPE.RANK);
		}

		public static void SuspendRankUp(bool enable) {
			// The flag is inverted: passing true suspends rank-up by setting canPlayRankUp to
			// false.
			SingletonMonoBehaviour<euiSceneMng>.instance.canPlayRankUp = !enable;
		}

		public static void MapScaleBarCtrlCursorOnly() {
			euiMapScaleBar mapbar = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiMapScaleBar>();
			if (mapbar != null) {
				mapbar.SetOnlyCursorEnable();
			}
		}

		public static void SuspendSupport(bool enable) {
			// Unlike SuspendRankUp, the value is stored as given, so passing true sets
			// tutorialSupport to true.
			SingletonMonoBehaviour<euiSceneMng>.instance.tutorialSupport = enable;
		}
	}
	#endregion

	#region Msg
	public static class Msg {
		/// <summary>
		/// メッセージの背景を取得する
		/// </summary>
		/// <param name="msgBGId">メッセージ背景リソースID</param>
		/// <param name="kind">情報（リソースID,絶対参照ファイル,大背景,中背景,前背景）</param>
		/// <returns>データが無ければ、nil</returns>
		public static string GetMsgBGInfo(string msgBGId, int kind) {
			// kind is 1-based from Lua and shifted by one to index MsgBGKind: 1 is the resource
			// id, 2 the outside file, and 3 to 5 the three dbBG file names. Any other value
			// reaches the default case and returns null.
			MsgBGKind bgKind = (MsgBGKind)(kind - 1);
			//外部テーブル
			entityMsgBG msgBGEntity = SingletonMonoBehaviour<dbMsgBG>.instance.Get(msgBGId);
			// An unknown message background id returns null, which the script sees as nil.
			if (msgBGEntity == null) {
				return null;
			}
			switch(bgKind) {
			case MsgBGKind.bgId:					//リソースID
				return msgBGEntity.bgId;
			case MsgBGKind.outsideFilename:			//絶対参照ファイル
				return msgBGEntity.outsideFilename;
			case MsgBGKind.dbBG_nearFilename:		//大背景ファイル
			case MsgBGKind.dbBG_midFilename:		//中背景ファイル
			case MsgBGKind.dbBG_farFilename:		//前背景のファイル
				{
					// The three file kinds go through the referenced dbBG entry; either a missing
					// id or a missing entry ends with null.
					if (!SingletonMonoBehaviour<dbBG>.instance.IsExist(msgBGEntity.bgId)) {
						//参照先のIDが無ければ
						return null;
					}
					entityBG bgEntity = SingletonMonoBehaviour<dbBG>.instance.Get(msgBGEntity.bgId);
					if (bgEntity == null) {
						//参照先のデータが無い
						return null;
					}
					//差し替え対応したファイル名
					string filename = null;
					// The chosen file name goes through GetReplacementId before being returned.
					switch(bgKind) {
					case MsgBGKind.dbBG_nearFilename:
						filename = SingletonMonoBehaviour<dbBG>.instance.GetReplacementId(bgEntity.nearFilename);
						break;
					case MsgBGKind.dbBG_midFilename:
						filename = SingletonMonoBehaviour<dbBG>.instance.GetReplacementId(bgEntity.midFilename);
						break;
					case MsgBGKind.dbBG_farFilename:
						filename = SingletonMonoBehaviour<dbBG>.instance.GetReplacementId(bgEntity.farFilename);
						break;
					}
					return filename;
				}
			default:
				return null;
			}
		}

		public static int DispWindow(KopiLua.Lua.lua_State L) {
			// Stack layout: 1 is the message id, 2 the window command as an integer, 3 an optional
			// table of display fields. With fewer than three values the stack is cleared and
			// nothing is shown.
			int count = Earth.Lua.Count(L);
			if (count < 3) {
				Earth.Lua.Clear(L);
				return 0;
			}
			euiMsgParam param = new euiMsgParam();
			param.msgId = Earth.Lua.ToString(L, 1);
			// lua_tointeger reads the command number, which is cast to euiMsgCommand without
			// validation.
			euiMsgCommand requestCommand = (euiMsgCommand)Lua.lua_tointeger(L, 2);
			//テーブルかどうか
			if (Earth.Lua.IsTable(L, 3)) {
				// Each field is read from the table by name; they are grouped as right speaker,
				// left speaker, talk sound, backgrounds, item and monster, image, and layout.
				param.bupImageR = Earth.Lua.ToString(L, 3, "bupImageR");
				param.nameIdR = Earth.Lua.ToString(L, 3, "nameIdR");
				param.nameIdR2 = Earth.Lua.ToString(L, 3, "nameIdR2");
				param.talkR = Earth.Lua.ToBool(L, 3, "talkR");

				param.bupImageL = Earth.Lua.ToString(L, 3, "bupImageL");
				param.nameIdL = Earth.Lua.ToString(L, 3, "nameIdL");
				param.nameIdL2 = Earth.Lua.ToString(L, 3, "nameIdL2");
				param.talkL = Earth.Lua.ToBool(L, 3, "talkL");

				param.seTalk = Earth.Lua.ToString(L, 3, "seTalk");

				param.bgImage = Earth.Lua.ToString(L, 3, "bgImage");
				param.bgImage2 = Earth.Lua.ToString(L, 3, "bgImage2");
				param.bgImage3 = Earth.Lua.ToString(L, 3, "bgImage3");

				param.bgSizeX = Earth.Lua.ToInt(L, 3, "bgSizeX");
				param.bgSizeY = Earth.Lua.ToInt(L, 3, "bgSizeY");
				param.bgFrame = Earth.Lua.ToBool(L, 3, "bgFrame");
				param.itemId = Earth.Lua.ToString(L, 3, "itemId");
				// The Lua key is "monsterKindId" while the field filled is monsterId.
				param.monsterId = Earth.Lua.ToString(L, 3, "monsterKindId");

				param.imageName = Earth.Lua.ToString(L, 3, "imageName");
				param.imageBlack = Earth.Lua.ToBool(L, 3, "imageBlack");
				param.hideClose = Earth.Lua.ToBool(L, 3, "hideClose");

				param.btnMsgId = Earth.Lua.ToString(L, 3, "btnMsgId");
				// The integer is cast to uiUtil.Point; MoveWindow and DispImage read anchor points
				// the same way.
				param.point = (uiUtil.Point)Earth.Lua.ToInt(L, 3, "point");
				param.marginX = Earth.Lua.ToInt(L, 3, "marginX");
				param.marginY = Earth.Lua.ToInt(L, 3, "marginY");
				param.fadeOut = Earth.Lua.ToBool(L, 3, "fadeOut");
				param.underBack = Earth.Lua.ToBool(L, 3, "underBack");
				param.choiceYesNo = Earth.Lua.ToBool(L, 3, "choiceYesNo");
				// The value is narrowed to a byte.
				param.bookState = (byte)Earth.Lua.ToInt(L, 3, "bookState");

				//insert
				int indexOfInsertTable = Earth.Lua.ToTable(L, 3, "insert");
				// A 0 from ToTable means there is no insert table, so param.insert stays null.
				if (indexOfInsertTable != 0) {
					// Walks the insert array by integer keys from 1 and stops at the first key
					// that yields no table, so a gap ends the list.
					for (int i = 1; ; i++) {
						int indexOfInsertInfo = Earth.Lua.ToTable(L, indexOfInsertTable, i);
						if (indexOfInsertInfo == 0) {
							break;
						}
						// A nil kind becomes 0; otherwise the integer is cast to eMsgKind.
						eMsgKind kind = (eMsgKind)(Earth.Lua.IsNull(L, indexOfInsertInfo, "kind") ? 0 : Earth.Lua.ToInt(L, indexOfInsertInfo, "kind"));
						// The msgInsert is created on first use, so a message without inserts
						// keeps a null insert.
						if (param.insert == null) {
							param.insert = new msgInsert();
						}
						param.insert.Add(
							Earth.Lua.ToString(L, indexOfInsertInfo, "tag"),
							Earth.Lua.ToString(L, indexOfInsertInfo, "msg"),
							kind);
						// Trims the stack back to the insert table after each entry, dropping the
						// entry table so the next index lookup starts from the same stack shape.
						Earth.Lua.SetCount(L, indexOfInsertTable);
					}
				}
				Earth.Lua.SetCount(L, 3);	//3番目のテーブルを残して他のスタックを削除する
			}

			// The typing sound is switched on and set to seTalk before the window is requested;
			// with no table, seTalk is null.
			SingletonMonoBehaviour<SoundMng>.instance.playTypingSE = true;
			SingletonMonoBehaviour<SoundMng>.instance.playTypingSEId = param.seTalk;

			Earth.MsgUI.RequestWindow(requestCommand, param);

			// Every path clears the stack and returns 0, so Msg_DispWindow gives the script no
			// values.
			Earth.Lua.Clear(L);
			return 0;
		}

		public static int RequestWindow(KopiLua.Lua.lua_State L) {
			// Sends only a command, with no parameters; Msg_CloseWindow and Msg_DispOffWindow are
			// fixed versions using Close and IdleOut.
			euiMsgCommand requestCommand = (euiMsgCommand)Lua.lua_tointeger(L, 1);
			Earth.MsgUI.RequestWindow(requestCommand, null);
			Earth.Lua.Clear(L);
			return 0;
		}

		public static int CloseWindow(KopiLua.Lua.lua_State L) {
			Earth.MsgUI.RequestWindow(euiMsgCommand.Close, null);
			Earth.Lua.Clear(L);
			return 0;
		}

		public static int DispOffWindow(KopiLua.Lua.lua_State L) {
			Earth.MsgUI.RequestWindow(euiMsgCommand.IdleOut, null);
			Earth.Lua.Clear(L);
			return 0;
		}
		public static int BustupOut(KopiLua.Lua.lua_State L) {
			// Passes the name at index 1 to BustupOut, which Lua calls as Msg_BupOut.
			string name = Earth.Lua.ToString(L, 1);
			Earth.MsgUI.BustupOut(name);
			Earth.Lua.Clear(L);
			return 0;
		}
		public static int IconOut(KopiLua.Lua.lua_State L) {
			Earth.MsgUI.IconOut();
			Earth.Lua.Clear(L);
			return 0;
		}

		public static int IsRequestWindow(KopiLua.Lua.lua_State L) {
			// The query functions clear the stack first and then push a single boolean, so
			// returning 1 gives the script exactly that value.
			Earth.Lua.Clear(L);
			Earth.Lua.PushValue(L, Earth.MsgUI.IsRequestWindow());
			return 1;
		}

		public static int IsDispWindow(KopiLua.Lua.lua_State L) {
			Earth.Lua.Clear(L);
			Earth.Lua.PushValue(L, Earth.MsgUI.IsActive());
			return 1;
		}
		public static int IsAnimWindow(KopiLua.Lua.lua_State L) {
			Earth.Lua.Clear(L);
			Earth.Lua.PushValue(L, Earth.MsgUI.IsAnimWindow());
			return 1;
		}

		public static int IsEndWindow(KopiLua.Lua.lua_State L) {
			Earth.Lua.Clear(L);
			Earth.Lua.PushValue(L, Earth.MsgUI.IsEnd());
			return 1;
		}
		public static int IsSkipWindow(KopiLua.Lua.lua_State L) {
			Earth.Lua.Clear(L);
			Earth.Lua.PushValue(L, Earth.MsgUI.IsSkip());
			return 1;
		}
		public static int CancelSkipWindow(KopiLua.Lua.lua_State L) {
			Earth.MsgUI.CancelSkip();
			Earth.Lua.Clear(L);
			return 0;
		}

		public static int StartWindow(KopiLua.Lua.lua_State L) {
			Earth.MsgUI.Load();
			Earth.Lua.Clear(L);
			return 0;
		}
		public static int EndWindow(KopiLua.Lua.lua_State L) {
			Earth.MsgUI.Unload();
			Earth.Lua.Clear(L);
			return 0;
		}
		public static int MoveWindow(KopiLua.Lua.lua_State L) {
			// Only acts when exactly three values are given, anchor point then x then y; any other
			// count just clears the stack.
			if (Earth.Lua.Count(L) == 3) {
				uiUtil.Point point = (uiUtil.Point)Earth.Lua.ToInt(L, 1);
				float x = Earth.Lua.ToFloat(L, 2);
				float y = Earth.Lua.ToFloat(L, 3);
				Earth.MsgUI.MoveWindow(point, x, y);
			}
			Earth.Lua.Clear(L);
			return 0;
		}
		public static int GetWindowIconItem(KopiLua.Lua.lua_State L) {
			// The type at index 1 is passed on, but nothing is pushed back, so the script gets no
			// value from this call.
			int type = Earth.Lua.ToInt(L, 1);
			Earth.MsgUI.GetWindowIconItem(type);
			Earth.Lua.Clear(L);
			return 0;
		}
		/// <summary>
		/// はい・いいえウィンドウ回答
		/// </summary>
		public static int GetYesNo(KopiLua.Lua.lua_State L) {
			Earth.Lua.Clear(L);
			Earth.Lua.PushValue(L, Earth.MsgUI.GetYesNo());
			return 1;
		}
		/// <summary>
		/// 本を閉じる
		/// </summary>
		public static int HideBook(KopiLua.Lua.lua_State L) {
			// Needs at least one value and it must be a boolean; otherwise the stack is cleared
			// and nothing happens.
			if (Earth.Lua.Count(L) < 1) {
				Earth.Lua.Clear(L);
				return 0;
			}
			if (!Earth.Lua.IsBool(L, 1)) {
				Earth.Lua.Clear(L);
				return 0;
			}
			Earth.MsgUI.HideBook(Earth.Lua.ToBool(L, 1));
			Earth.Lua.Clear(L);
			return 0;
		}

		/// <summary>
		/// 画像表示フレームをロード
		/// </summary>
		public static int LoadImage(KopiLua.Lua.lua_State L) {
			string imageName = Earth.Lua.ToString(L, 1);
			// A missing or empty image name is ignored.
			if (string.IsNullOrEmpty(imageName)) {
				Earth.Lua.Clear(L);
				return 0;
			}
			// Starts the image scene if it is missing, so LoadImage can be the first image call;
			// DispImage only works once the scene exists.
			euiMsgImage scene = SingletonMonoBehaviour<nguiMng>.instance.StartMissingScene<euiMsgImage>();
			if (scene != null) {
				scene.Load(imageName);
			}
			Earth.Lua.Clear(L);
			return 0;
		}
		/// <summary>
		/// 画像表示フレームのロードを確認
		/// </summary>
		public static int IsLoadedImage(KopiLua.Lua.lua_State L) {
			euiMsgImage scene = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiMsgImage>();
			// Reports loaded when there is no image scene, so a script polling after CloseImage
			// does not wait forever.
			bool isLoaded = scene == null ? true : scene.isLoaded;
			Earth.Lua.Clear(L);
			Earth.Lua.PushValue(L, isLoaded);
			return 1;
		}

		/// <summary>
		/// 画像解放
		/// </summary>
		public static int UnloadImages(KopiLua.Lua.lua_State L) {
			// Frees the loaded images but keeps the scene; CloseImage ends the scene itself.
			euiMsgImage scene = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiMsgImage>();
			if (scene != null) {
				scene.Unload();
			}
			Earth.Lua.Clear(L);
			return 0;
		}

		/// <summary>
		/// 画像表示フレームを閉じる
		/// </summary>
		public static int CloseImage(KopiLua.Lua.lua_State L) {
			SingletonMonoBehaviour<nguiMng>.instance.EndScene<euiMsgImage>();
			Earth.Lua.Clear(L);
			return 0;
		}

		/// <summary>
		/// 画像を表示する
		/// </summary>
		public static int DispImage(KopiLua.Lua.lua_State L) {
			// Needs a non-empty name and an existing image scene; either missing clears the stack
			// and returns.
			string imageName = Earth.Lua.ToString(L, 1);
			if (string.IsNullOrEmpty(imageName)) {
				Earth.Lua.Clear(L);
				return 0;
			}
			euiMsgImage scene = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiMsgImage>();
			if (scene == null) {
				Earth.Lua.Clear(L);
				return 0;
			}
			// Without a second value, or when it is not a table, the image is shown with no
			// transform.
			int topIndex = Earth.Lua.Count(L);
			if (topIndex < 2) {
				scene.Disp(imageName, null);
			} else {
				if (!Earth.Lua.IsTable(L, 2)) {
					scene.Disp(imageName, null);
				} else {
					// Starts from the scene's current spriteSRT, sets its anchor from "point",
					// and, when a "pos" table exists, sets x and y from its elements 1 and 2.
					euiMsgImage.SpriteSRT spriteSRT = scene.spriteSRT;
					spriteSRT.point = (uiUtil.Point)Earth.Lua.ToInt(L, 2, "point");
					int pos = Earth.Lua.ToTable(L, 2, "pos");
					if (pos != 0) {
						spriteSRT.translate.x = Earth.Lua.ToInt(L, pos, 1);
						spriteSRT.translate.y = Earth.Lua.ToInt(L, pos, 2);
					}
					Earth.Lua.SetCount(L, 2);	//pointスタックを削除する
					scene.Disp(imageName, spriteSRT);
				}
			}
			Earth.Lua.Clear(L);
			return 0;
		}
		/// <summary>
		/// 画像を非表示にする
		/// </summary>
		public static int DispOffImage(KopiLua.Lua.lua_State L) {
			// Hides the image scene without unloading it, unlike CloseImage.
			SingletonMonoBehaviour<nguiMng>.instance.DispOffScene<euiMsgImage>();
			Earth.Lua.Clear(L);
			return 0;
		}

		/// <summary>
		/// Installs the lua_State functions above as globals named Msg_...; some Lua names differ
		/// from the C# ones, such as Msg_BupOut, Msg_BookHide and Msg_UnloadImage.
		/// </summary>
		public static void Register(KopiLua.Lua.lua_State L) {
			//テーブルID指定のメッセージウインドウ
			KopiLua.Lua.luaL_Reg[] l = new KopiLua.Lua.luaL_Reg[] 
			{ 
				new Lua.luaL_Reg("Msg_DispWindow"    , DispWindow),
				new Lua.luaL_Reg("Msg_RequestWindow" , RequestWindow),
				new Lua.luaL_Reg("Msg_CloseWindow"   , CloseWindow),
				new Lua.luaL_Reg("Msg_DispOffWindow" , DispOffWindow),
				new Lua.luaL_Reg("Msg_IsRequestWindow" , IsRequestWindow),
				new Lua.luaL_Reg("Msg_IsDispWindow" , IsDispWindow),
				new Lua.luaL_Reg("Msg_IsAnimWindow" , IsAnimWindow),
				new Lua.luaL_Reg("Msg_IsEndWindow"   , IsEndWindow),
				new Lua.luaL_Reg("Msg_IsSkipWindow"  , IsSkipWindow),
				new Lua.luaL_Reg("Msg_CancelSkipWindow" , CancelSkipWindow),
				new Lua.luaL_Reg("Msg_StartWindow"   , StartWindow),
				new Lua.luaL_Reg("Msg_EndWindow" , EndWindow),
				new Lua.luaL_Reg("Msg_MoveWindow" , MoveWindow),
				new Lua.luaL_Reg("Msg_GetWindowIconItem" , GetWindowIconItem),
				new Lua.luaL_Reg("Msg_GetYesNo" , GetYesNo),
				new Lua.luaL_Reg("Msg_BupOut" , BustupOut),
				new Lua.luaL_Reg("Msg_IconOut" , IconOut),
				new Lua.luaL_Reg("Msg_BookHide" , HideBook),
				new Lua.luaL_Reg("Msg_LoadImage" , LoadImage),
				new Lua.luaL_Reg("Msg_IsLoadedImage" , IsLoadedImage),
				new Lua.luaL_Reg("Msg_UnloadImage" , UnloadImages),
				new Lua.luaL_Reg("Msg_CloseImage" , CloseImage),
				new Lua.luaL_Reg("Msg_DispImage" , DispImage),
				new Lua.luaL_Reg("Msg_DispOffImage" , DispOffImage),
				new Lua.luaL_Reg(null, null)
			};
			// The list ends with a null entry, the terminator luaL_register expects; registering
			// into "_G" makes each name a plain global function.
			Lua.luaL_register(L, "_G", l);
		}

		/// <summary>
		/// The member order must match the 1-based kind numbers GetMsgBGInfo receives, because it
		/// casts kind - 1 straight to this enum.
		/// </summary>
		private enum MsgBGKind {
			bgId,					//リソースID
			outsideFilename,		//絶対参照ファイル
			dbBG_nearFilename,		//大背景ファイル
			dbBG_midFilename,		//中背景ファイル
			dbBG_farFilename,		//前背景のファイル
		}
	}
	#endregion

	#region Usa
	public class Usa {
		private static BaseMng GetBaseMng() {
			// Usa works on the BaseMng and equipment buildup scenes; most of its methods do
			// nothing or return false when the scene is not loaded.
			return SingletonMonoBehaviour<nguiMng>.instance.GetScene<BaseMng>();
		}
		private static euiEquipmentBuildup GetEquipmentBUildup() {
			return SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiEquipmentBuildup>();
		}

		public static bool Exists() {
			return GetBaseMng() != null;
		}

		public static void Ctrl(bool enable) {
			// Both don't-touch switches receive the inverse of enable; the nguiMng flag is set
			// even when BaseMng is absent.
			BaseMng mng = GetBaseMng();
			if (mng != null) {
				mng.Tutorial_DontTouch(!enable);
			}
			SingletonMonoBehaviour<nguiMng>.instance.BaseDontTouch = !enable;
		}

		public static bool IsReadyPlant(string id) {
			BaseMng mng = GetBaseMng();
			// False when BaseMng is absent, so a polling script keeps waiting until the scene
			// appears and the plant is ready.
			return mng == null ? false : mng.Tutorial_IsReadyTouch(id);
		}

		public static void ValidPlant(string id) {
			BaseMng mng = GetBaseMng();
			if (mng != null) {
				mng.Tutorial_SetupTouch(id);
			}
		}

		public static void DispFinger(string id, bool plant) {
			BaseMng mng = GetBaseMng();
			if (mng != null) {
				// plant chooses between the plant cursor and the produce cursor; the finger is
				// shown only if the chosen setup returned an object.
				GameObject gobj = plant ? mng.Tutorial_SetupCursor(id) : mng.Tutorial_SetupCursorProduce(id);
				if (gobj != null) {
					euiTutorialFinger scene = SingletonMonoBehaviour<nguiMng>.instance.StartMissingScene<euiTutorialFinger>();
					scene.DispPoint(gobj, false, false);
				}
			}
		}

		public static void DispArrow(string id, bool plant) {
			BaseMng mng = GetBaseMng();
			if (mng != null) {
				// Same choice of cursor as DispFinger, but shown with the arrow scene.
				GameObject gobj = plant ? mng.Tutorial_SetupCursor(id) : mng.Tutorial_SetupCursorProduce(id);
				if (gobj != null) {
					euiTutorialArrow scene = SingletonMonoBehaviour<nguiMng>.instance.StartMissingScene<euiTutorialArrow>();
					scene.DispPoint(gobj, false, false);
				}
			}
		}

		public static bool IsTouchedPlant() {
			BaseMng mng = GetBaseMng();
			// False when BaseMng is absent, the same as not touched yet.
			return mng == null ? false : mng.Tutorial_Touched();
		}

		public static void ResetValidPlant() {
			BaseMng mng = GetBaseMng();
			if (mng != null) {
				// Clears the tutorial touch setup in BaseMng, if that scene is present.
				mng.Tutorial_Reset();
			}
		}

		public static bool IsDispGacyaResult() {
			// The three gacha checks read GacyaMng directly and do not depend on the Usa scenes.
			return SingletonMonoBehaviour<GacyaMng>.instance.IsDispResult();
		}
		public static bool IsDispGacyaPopItem() {
			return SingletonMonoBehaviour<GacyaMng>.instance.IsDispPopItem();
		}
		public static bool IsDispGacyaGetItem() {
			return SingletonMonoBehaviour<GacyaMng>.instance.IsGetItem();
		}

		public static bool IsUnlockedPlant(string id) {
			return SingletonMonoBehaviour<dbPlantUser>.instance.IsUnlocked(id);
		}

		public static bool IsGrownTree() {
			// Reads user flag 30 and returns its negation.
			return !SingletonMonoBehaviour<dbUser>.instance.userFlags.Get(30);	//1が未成熟の木で0が成熟の木
		}

		public static bool WaitBuildupEquip() {
			// Both buildup waits return false when the buildup scene is absent, which ends the
			// wait.
			euiEquipmentBuildup buildupUI = GetEquipmentBUildup();
			if (buildupUI != null) {
				return buildupUI.Tutorial_IsPlayBuildup();
			}
			return false;
		}
		public static bool WaitEquipBuildupPopupIsDisp() {
			euiEquipmentBuildup buildupUI = GetEquipmentBUildup();
			if (buildupUI != null) {
				return buildupUI.Tutorial_VisibleEquipmentBuildupPopup();
			}
			return false;
		}

		public static bool WaitEndGetItem() {
			// False without BaseMng, ending the wait.
			BaseMng mng = GetBaseMng();
			if (mng != null) {
				return mng.Tutorial_EndGetItem();
			}
			return false;
		}
	}

	#endregion

	#region Globe
	public class Globe {
		private static CBCommData cbRef = null;

		public static void SetIgnoreLua(bool enable) {
			// Sets earthUI.isIgnoreLua to the value given.
			SingletonMonoBehaviour<earthUI>.instance.isIgnoreLua = enable;
		}

		/// <summary>
		/// 地球のタッチ操作をするか
		/// </summary>
		public static void EarthCtrl(bool slideEnable) {
			// Controls only slide movement of the earth; object taps and multi-touch gestures have
			// their own switches below.
			SingletonMonoBehaviour<earthUI>.instance.enableTouchMove = slideEnable;
		}

		/// <summary>
		/// 地球のオブジェクトのタップ操作をするか
		/// </summary>
		public static void EarthCtrlObject(bool objectEnable, string touchableObjectId) {
			// Disabling object taps also clears the touchable id, so a later enable without an id
			// does not reuse an old one.
			if (!objectEnable) {
				touchableObjectId = null;
			}
			SingletonMonoBehaviour<earthUI>.instance.enableTouchObject = objectEnable;
			SingletonMonoBehaviour<earthUI>.instance.touchableObjectId = touchableObjectId;
		}

		/// <summary>
		/// 地球の回転、軌道傾き、距離操作をするか
		/// </summary>
		public static void MultiCtrl(bool rot, bool elevation, bool dolly) {
			// Each gesture is switched on its own; ResetMultiCtrl hands them back to earthUI's own
			// reset.
			SingletonMonoBehaviour<earthUI>.instance.enableTouchRot = rot;
			SingletonMonoBehaviour<earthUI>.instance.enableTouchElevation = elevation;
			SingletonMonoBehaviour<earthUI>.instance.enableTouchDolly = dolly;
		}

		public static void ResetMultiCtrl() {
			SingletonMonoBehaviour<earthUI>.instance.ResetMultiCtrl();
		}

		/// <summary>
		/// ある座標にカメラ移動する ... スクリプト制御のため立方とじ操作は無し
		/// </summary>
		/// <param name="objectId">座標源になるオブジェクトID</param>
		/// <param name="dolly">カメラの視点からの遠さ</param>
		/// <param name="elevation">ポラリス（自転別）からの角度</param>
		public static void CameraMoveToObj(string objectId, float dolly, float elevation, float smoothTime, float rotSmoothTime) {
			// An unknown object id leaves the camera untouched; otherwise it targets the object's
			// position with rotation 0 and applies both smoothing times.
			objMap map = SingletonMonoBehaviour<dbObjMap>.instance.Get(objectId);
			if (map != null) {
				SingletonMonoBehaviour<earthUI>.instance.setTarget(map.pos, dolly, elevation, 0f);
				SingletonMonoBehaviour<earthUI>.instance.trackingState.SetCamSmoothTime(smoothTime);
				SingletonMonoBehaviour<earthUI>.instance.trackingState.SetCamRotSmoothTime(rotSmoothTime);
			}
		}

		/// <summary>
		/// ある座標にカメラ移動する ... スクリプト制御のため立方とじ操作は無し
		/// </summary>
		/// <param name="objectId">座標源になるオブジェクトID</param>
		/// <param name="dolly">カメラの視点からの遠さ</param>
		/// <param name="elevation">ポラリス（自転別）からの角度</param>
		public static void CameraMoveAndRotToObj(string objectId, float dolly, float elevation, float rotation, float smoothTime, float rotSmoothTime) {
			objMap map = SingletonMonoBehaviour<dbObjMap>.instance.Get(objectId);
			if (map != null) {
				SingletonMonoBehaviour<earthUI>.instance.setTarget(map.pos, dolly, elevation, rotation);
				SingletonMonoBehaviour<earthUI>.instance.trackingState.SetCamSmoothTime(smoothTime);
				SingletonMonoBehaviour<earthUI>.instance.trackingState.SetCamRotSmoothTime(rotSmoothTime);
				// In the case of smoothTime exactly 1 and rotSmoothTime 0 or less, the camera is
				// also updated once right away with this frame's deltaTime.
				if (smoothTime == 1 && rotSmoothTime <= 0){
					SingletonMonoBehaviour<earthUI>.instance.UpdateCamera(Time.deltaTime);
				}
			}
		}

		/// <summary>
		/// ある座標にカメラ移動する
		/// </summary>
		/// <param name="objectId">座標源になるオブジェクトID</param>
		/// <param name="dollyIdx">マップバーの位置</param>
		public static void CameraMoveToObjGenzaichi(string objectId, int dollyIdx) {
			// Hands the object id and map-bar dolly index to EarthUtil; WaitForGenzaichi reports
			// while earthUI.isPlayGenzaichi is set.
			EarthUtil.MoveCameraToObject(objectId, dollyIdx);
		}
		public static bool WaitForGenzaichi() {
			return SingletonMonoBehaviour<earthUI>.instance.isPlayGenzaichi;
		}

		/// <summary>
		/// オブジェクトを向く
		/// </summary>
		/// <param name="objectId">向く座標になるオブジェクトID</param>
		/// <param name="dolly">theta開始時の視点からの遠さ</param>
		/// <param name="elevation">theta開始時のポラリス（自転別）からの角度</param>
		public static void CameraTrackingToObj(string objectId, float dolly, float elevation) {
			// Passes the object id, dolly and elevation unchanged to earthUI.setTargetTracking.
			SingletonMonoBehaviour<earthUI>.instance.setTargetTracking(objectId, dolly, elevation);
		}
		/// <summary>
		/// チュートリアル用カメラトラッキング.
		/// </summary>
		public static void CameraTrackingToTutorial(
			string stObjectId, float stDolly, float stRot, float stElevation,
			string edObjectId, float edDolly, float edRot, float edElevation) {
			SingletonMonoBehaviour<earthUI>.instance.setTargetTrackingToTutorial(stObjectId, stDolly, stRot, stElevation,
																				edObjectId, edDolly, edRot, edElevation);
		}

		/// <summary>
		/// ある視点に移動する
		 /// </summary>
		public static void CameraDolly(float dolly, float smoothTime) {
			// Keeps the current camera position and elevation and changes only the dolly, with
			// rotation reset to 0.
			SingletonMonoBehaviour<earthUI>.instance.setTarget(SingletonMonoBehaviour<earthUI>.instance.getCameraPos(), dolly, SingletonMonoBehaviour<earthUI>.instance.cameraElevation, 0f);
			SingletonMonoBehaviour<earthUI>.instance.trackingState.SetCamSmoothTime(smoothTime);
		}

		public static void CameraDollyFromMapBarIdx(int dollyIdx, float smoothTime) {
			// 10000 is used as the dolly when there is no map scale bar; otherwise the index goes
			// through the bar's index value, then its curve, then earthUI's distance conversion.
			float dolly = 10000f;
			euiMapScaleBar map = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiMapScaleBar>();
			if (map != null) {
				dolly = SingletonMonoBehaviour<earthUI>.instance.CameraDollyToDistance(
							map.SliderValueToCurveDorryValue(map.GetIdxValue(dollyIdx)));
			}
			SingletonMonoBehaviour<earthUI>.instance.setTarget(SingletonMonoBehaviour<earthUI>.instance.getCameraPos(), dolly, SingletonMonoBehaviour<earthUI>.instance.cameraElevation, 0f);
			SingletonMonoBehaviour<earthUI>.instance.trackingState.SetCamSmoothTime(smoothTime);
		}

		/// <summary>
		/// 点がゴールかどうか
		/// </summary>
		public static bool IsGoalObj(string objectId) {
			// Reports true when the object, its route path or the path script is missing, so a
			// script waiting for a goal does not hang; otherwise it reads the path script's
			// IsGoal.
			objMap map = SingletonMonoBehaviour<dbObjMap>.instance.Get(objectId);
			if (map == null) {
				//対象が無い？？
				return true;
			}
			//エンドターゲットを見る
			nav.navPath path = SingletonMonoBehaviour<navRouteMng>.instance.Path.Get(map.routepathid);
			if (path == null || path.script == null) {
				return true;
			}
			return path.script.IsGoal;
		}

		/// <summary>
		/// スライド量をリセット
		/// </summary>
		public static void ResetSlideDistance() {
			// Call before any WaitForEarthSlide... check, since those compare distances
			// accumulated since this reset.
			SingletonMonoBehaviour<earthUI>.instance.ResetTouchScrollDistance();
		}
		/// <summary>
		/// 特定の方向へスライド待ち
		/// </summary>
		public static bool WaitForEarthSlideLeft(float slideScreen) {
			// Each slide wait returns true while the scroll distance in its direction is still
			// below slideScreen.
			return SingletonMonoBehaviour<earthUI>.instance.GetTouchScrollDistanceLeft() < slideScreen;
		}
		public static bool WaitForEarthSlideRight(float slideScreen) {
			return SingletonMonoBehaviour<earthUI>.instance.GetTouchScrollDistanceRight() < slideScreen;
		}
		public static bool WaitForEarthSlideUp(float slideScreen) {
			return SingletonMonoBehaviour<earthUI>.instance.GetTouchScrollDistanceUp() < slideScreen;
		}
		public static bool WaitForEarthSlideDown(float slideScreen) {
			return SingletonMonoBehaviour<earthUI>.instance.GetTouchScrollDistanceDown() < slideScreen;
		}

		/// <summary>
		/// 位置がカメラ(Visible)で移動中かどうか
		/// </summary>
		public static bool WaitForCamera() {
			// Inverts IsFinishChangeCameraMode, so true means the camera change is still running.
			return !SingletonMonoBehaviour<earthUI>.instance.IsFinishChangeCameraMode();
		}

		/// <summary>
		/// カメラリミッターを操作する
		/// </summary>
		public static void Limiter(bool enable) {
			SingletonMonoBehaviour<earthUI>.instance.CameraLimiter(enable);
		}

		/// <summary>
		/// タイマーをするため
		/// </summary>
		public static float GetLuaDeltaTimer() {
			// Gives scripts Unity's frame delta so they can run their own timers.
			return Time.deltaTime;
		}

		public static void RunTerrainObjMng() {
			// Runs only when terrain object density is above 0.
			if (GraphicsUtil.terrainObjDensity > 0) {
				SingletonMonoBehaviour<TerrainUpdater>.instance.RunObjMng();
				//生成対象の木が出るまで
				SingletonMonoBehaviour<TerrainUpdater>.instance.GenerateTargetTree_while();
			}
		}

		public static void EnablePlaySound(bool enable) {
			// Stores enable and its inverse in two separate flags on earthUI.
			SingletonMonoBehaviour<earthUI>.instance.isEnablePlaySound = enable;
			SingletonMonoBehaviour<earthUI>.instance.isEnablePlaySoundChangeFromLua = !enable;
		}

		/// <summary>
		/// チュートリアルフェーズを更新すると共にサーバへ保存-ローカルは常に最新に -
		/// </summary>
		public static void UpdateTutorialPhase(int phase) {
			// Only moves the phase forward: with a stored phase of 5, a call with 3 does nothing
			// and a call with 6 saves 6 to the server and then locally.
			if(phase > SingletonMonoBehaviour<dbUser>.instance.tutorialPhase){
				SingletonMonoBehaviour<SessionMng>.instance.UserSaveTutorial(null, phase);
				SingletonMonoBehaviour<dbUser>.instance.tutorialPhase = phase;
			}
		}

		/// <summary>
		/// チュートリアルシナリオ報酬取得.
		/// </summary>
		/// <param name="id">Id.</param>
		public static void GetScenarioReward(string id){
			// The id is recorded in tutorialStatus before the request is sent, so later calls with
			// the same id return at once whatever the server answers.
			if(!SingletonMonoBehaviour<dbUser>.instance.tutorialStatus.Contains(id)){
				SingletonMonoBehaviour<dbUser>.instance.tutorialStatus.Add(id);
				// "T3" uses its own callback, which on success passes the count of one item to
				// Scene.SetKirakira; every other id applies the returned items.
				if(id == "T3"){
					//	ビルドアップ用のユニークな武器を付与
					SingletonMonoBehaviour<SessionMng>.instance.UserGetTutorialReward(new CBCommData( data_reward =>
						{
							if(data_reward.IsSuccess()){
								SingletonMonoBehaviour<Scene>.instance.SetKirakira(SingletonMonoBehaviour<dbUser>.instance.CountItem("ITMG0008"), 0);
							}
						}), id);
				}else{
					//	アイテムをもらうシナリオがそれぞれ違う
					SingletonMonoBehaviour<SessionMng>.instance.UserGetTutorialReward(new CBCommData( data_reward =>
					{
						//	もらった報酬はapplyすべし
						List<commUniqueItem> unlinkItemList = SessionUtil.JsonToUserGetTutorialReward(data_reward);
						//	アプリは開いていて、間に報酬付きのチュートリアルクエストが介在することを常に受け入れられるようにしておく.
						if(unlinkItemList != null){
							// Each returned item goes through iAddScenarioItem; a null list from
							// the parser skips this step.
							foreach(commUniqueItem ui in unlinkItemList){
								//	キャラメイクした時と同様にアイテムを追加適用します.
								//	APIを直に.
								iAddScenarioItem(ui, id);
							}
						}
					}), id);
				}
			}
		}
		/// <summary>
		/// チュートリアルシナリオでのアイテム付与はそれぞれ挙動がことなるのでべつの関数にわけました.
		/// </summary>
		/// <param name="getItem">Get item.</param>
		/// <param name="tutorial_id">Tutorial_id.</param>
		private static void iAddScenarioItem(commUniqueItem getItem, string tutorial_id ){
			// Unique items are added through SessionAPI, while stackable ones are added by id and
			// count.
			if(getItem.isUnique){
				SessionAPI.Util.AddLocalItemFromCommUniqueItemAny(getItem);
			}else{
				Earth.Item.Add(getItem.itemId, getItem.cnt);
			}
			// Only "T1" has extra work: the equipment matching the item's id is found and given
			// its own buildupExp as experience.
			switch(tutorial_id){
			case "T1":			//	Buildup_SWORD 経験値もっちゃって
			{
				infoEquipmentUnique indEquipUni = SingletonMonoBehaviour<dbUser>.instance.GetEquipment( null,  0 , getItem.id);
				if(indEquipUni != null){
					indEquipUni.AddExp(indEquipUni.mEquipment.buildupExp);
				}
			}
				break;
			}
		}
	}
	#endregion

	#region Obj
	public class Object {
		/// <summary>
		/// Shared counter for ids made by Place; it is incremented before use and never reset here,
		/// so the first id is "Object(from Lua Script)_001". "d3" pads to at least three digits, so
		/// the thousandth id ends in "1000".
		/// </summary>
		private static int PlaceObject_createCount = 0;

		/// <summary>
		/// チュートリアル用にStartしてる
		/// </summary>
		public static void ForceStartObjMngUpdate() {
			// Forces the object manager switch on through Switcher.
			SingletonMonoBehaviour<Switcher>.instance.ForceSetObjMng(true);
		}

		/// <summary>
		/// チュートリアル用にうさぎを配置する
		/// </summary>
		public static string PlaceUsagi(float n, float w, float h, float rot) {
			//うさぎ配置
			Vector3 pos = new Vector3(n, w, h);
			// Only Y rotation is taken from the script. The id is fixed and there is no existence
			// check, unlike PlaceFlyingUsagi.
			Vector3 euler = new Vector3(0f, rot, 0f);
			string objectId = "TUTORIAL_USAGI(script)";
			//うさぎを置く
			objMap map = SingletonMonoBehaviour<dbObjMap>.instance.Add(objectId,
																"mon0000a_c1",	//TUTORIAL_USAG
																"gotanda",		//領域ID
																null,
																null,
                                                                pos,
																euler,
																8,				//ラベル状態 : 表示
																null,
																0,				//ラベル種別
																0,				//任意表示ICON
																6,				//目標ICON
																true,			//任意移動Flag
																3202,			//ルートPATHID : 3202
																0,				//初期配置ID
																0f,				//Speed
																0f,				//GlideSpeed
																false,			//PathFind
																false,			//立方視 -> 地中視でもZにして地球のサイズはカメラからより近くして見てます
																null,			//BGOBJID
																0,				//見つかるスペシャル
																false			//再生成フラグ
																);
			// The placed object is marked absolute, so it uses the position exactly as given.
			SingletonMonoBehaviour<dbObjMap>.instance.SetAbsolute(map, true);
			return objectId;
		}

		/// <summary>
		/// うさぎ（飛ぶだけ）
		/// </summary>
		public static string PlaceFlyingUsagi()
        {
            //うさぎ配置
            Vector3 pos = new Vector3(29 , 113.5f, 579.3f);
            Vector3 euler = new Vector3(0f, -113.756f , 0f);
			// When an object with this id already exists, its id is returned at once, so the
			// flight path is not restarted.
			string objectId = "TUTORIAL_FLYINGUSAGI(script)";
			//うさぎを置く
			if (SingletonMonoBehaviour<dbObjMap>.instance.Get(objectId) != null) {
				//既に配置済み
				return objectId;
			}
			objMap usagi = SingletonMonoBehaviour<dbObjMap>.instance.Add(objectId,
																	     "tut_Usagi01",	//TUTORIAL_USAGI
																	     "gotanda",
																	     null,
																	     "global",
																		 pos,
																		 euler,
                    													 0,				//ラベル状態 : うさぎで親密度UP演出するので飛行中非表示
                    													 null,
                    													 0,				//ラベル種別
                    													 0,				//任意表示ICON : うさぎで親密度UP演出するので飛行中非表示
                    													 6,				//目標ICON
                    													 true,			//任意移動Flag
                    													 0,				//ルートPATHID : 0だが未設定.初期化ではNしか入らなくていい
                    													 22,			//初期配置ID
                    													 70f,			//Speed
                    													 0f,			//GlideSpeed
                    													 false,			//PathFind
                    													 false,			//立方視 -> 地中視でもZにして地球のサイズはカメラからより近くして見てます
                    													 "bgMapplain01",	//BGOBJID
                    													 0,				//見つかるスペシャル
                    													 false			//再生成フラグ
                    													 );
			SingletonMonoBehaviour<dbObjMap>.instance.SetAbsolute(usagi, true);
			
			//飛ぶ
			nav.navPath path = SingletonMonoBehaviour<navRouteMng>.instance.Path.Get(22);
			// Route 22 is the same number passed as the initial placement id; its timer is cleared
			// and, when the path has a script, the new object becomes its target and the script is
			// started.
			if (path != null) {
				path.ClearTime();
				if (path.script != null) {
					path.script.targetObject = usagi;
					path.script.Run();
				}
			}
			return objectId;
		}
		
		public static void DeleteUsagi() {
			// Removes only the walking object from PlaceUsagi; the flying object keeps its own id.
			SingletonMonoBehaviour<dbObjMap>.instance.Del("TUTORIAL_USAGI(script)");
		}

		/// <summary>
		/// オブジェクトの存在チェック
		/// </summary>
		public static bool Exists(string objId)
		{
			// Checks for a spawned unit in objMng, not a record in dbObjMap, so a placed object
			// that has not spawned yet reports false.
			objUnit unit = SingletonMonoBehaviour<objMng>.instance.GetUnit(objId);
			return unit != null ? true:false;
		}
		public static void Delete(string objId) {
			SingletonMonoBehaviour<dbObjMap>.instance.Del(objId);
		}

		/// <summary>
		/// オブジェクトの表示状態を一時的に更新する
		/// </summary>
		public static void Visible(string objId, bool visible) {
			// readygo on the record is set even when no unit has spawned; the unit's GameObject is
			// toggled only when it exists.
			objMap map = SingletonMonoBehaviour<dbObjMap>.instance.Get(objId);
			if (map != null) {
				map.readygo = visible;
				objUnit unit = SingletonMonoBehaviour<objMng>.instance.GetUnit(objId);
				if (unit != null) {
					unit.gameObject.SetActive(visible);
				}
			}
		}

		/// <summary>
		/// オブジェクトを置く
		/// </summary>
		public static string Place(string objectKindId, float n, float w, float h, float rot, bool absolute) {
			Vector3 pos = new Vector3(n, w, h);
			Vector3 euler = new Vector3(0f, rot, 0f);
			// Ids come from PlaceObject_createCount, so each Place call gets a new id and the
			// caller must keep the returned one.
			string objectId = "Object(from Lua Script)_" + (++PlaceObject_createCount).ToString("d3");
			objMap map = SingletonMonoBehaviour<dbObjMap>.instance.Add(objectId,
																objectKindId,
																"gotanda",
																null,
																null,
                                                                pos,
																euler,
																8,				//ラベル状態 : 表示
																null,
																0,				//ラベル種別
																0,				//任意表示ICON
																6,				//目標ICON
																true,			//任意移動Flag
																3202,			//ルートPATHID : 3202
																0,				//初期配置ID
																0f,				//Speed
																0f,				//GlideSpeed
																false,			//PathFind
																false,			//立方視 -> 地中視でもZにして地球のサイズはカメラからより近くして見てます
																null,			//BGOBJID
																0,				//見つかるスペシャル
																false			//再生成フラグ
																);
			SingletonMonoBehaviour<dbObjMap>.instance.SetAbsolute(map, absolute);
			return objectId;
		}

		/// <summary>
		/// オブジェクトをはてな状態をつけて置く
		/// </summary>
		public static string PlaceHatena(string objectKindId, float n, float w, float h, float rot) {
			// Places the object non-absolute and then overwrites the label, icon and discovery
			// fields on the record it just created.
			string objectId = Place(objectKindId, n, w, h, rot, false);
			objMap map = SingletonMonoBehaviour<dbObjMap>.instance.Get(objectId);
			if (map != null) {
				map.absolute = false;
				map.labelkind = 5;
				map.labelid = null;
				map.labelIcon = 0;
				map.labelmin = 0;
				map.labelmax = 4;
				map.targetIcon = eTARGETICON.must;
				map.discovery_master = 5;
				map.discovery = 5;
				map.firstAnim = true;
			}
			return objectId;
		}

		/// <summary>
		/// オブジェクトの設置場所を参照して、オブジェクトをはてな状態をつけて置く
		/// </summary>
		public static string PlaceHatenaFromObjectId(string objectId) {
			objMap baseMap = SingletonMonoBehaviour<dbObjMap>.instance.Get(objectId);
			if (baseMap != null) {
				// Copies the base object's position and Y rotation and passes the string "null" as
				// the kind; a missing base object returns null.
				return PlaceHatena("null", 
					baseMap.pos.x, 
					baseMap.pos.y, 
					baseMap.pos.z, 
					baseMap.rot.y);
			}
			return null;
		}

		public static bool WaitForPlace(string objectId) {
			objUnit unit = SingletonMonoBehaviour<objMng>.instance.GetUnit(objectId);
			// True until objMng has a unit for the id, so scripts poll this after Place.
			return unit == null;
		}

		/// <summary>
		/// オブジェクトを歩くのを停止する
		/// </summary>
		public static bool Pause(string objectId, bool pause) {
			return navUtil.SetPathScriptPause(objectId, pause);
		}

		/// <summary>
		/// オブジェクトを向く
		/// </summary>
		public static void Rot(string objectId, float rotY) {
			//Dbを更新する
			objMap map = SingletonMonoBehaviour<dbObjMap>.instance.Get(objectId);
			if (map == null) return;
			// Vector3 is a value type, so the rotation is copied, changed and stored back; update
			// then marks the record as changed.
			Vector3 rot = map.rot;
			rot.y = rotY;
			map.rot = rot;
			map.update = true;
		}
		
		/// <summary>
		/// オブジェクトのラベルにエモートを付与
		/// </summary>
		public static void Emotion(string mapId, LuaInterface.LuaTable table) {
			// Every key must be present with the expected type, since each value is cast directly.
			string assetBundleName = (string)table["assetBundleName"];
			string assetName = (string)table["assetName"];
			string soundId = (string)table["soundId"];
			bool isDispChild = (bool)table["isDispChild"];
			bool useLabelOffset = (bool)table["useLabelOffset"];
			// Lua numbers arrive as double, so they are unboxed as double first and then narrowed
			// to int or float.
			int priority = (int)(double)table["priority"];
			float rotY = (float)(double)table["rotY"];
			float effectTime = (float)(double)table["effectTime"];
			Earth.Obj.Effect.Play(mapId, assetBundleName, assetName, useLabelOffset, isDispChild, priority, rotY, soundId, effectTime);
		}

		/// <summary>
		/// オブジェクトの表示物に指定のアニメを引き当てて再生する
		/// </summary>
		public static void PlayAnimation(string mapId, string animationName) {
			objMap map = SingletonMonoBehaviour<dbObjMap>.instance.Get(mapId);
			// Needs both the record and its spawned unit; the animation is looked up by name on
			// the unit's GameObject.
			if (map == null) return;
			objUnit unit = SingletonMonoBehaviour<objMng>.instance.GetUnit(map.id);
			if (unit == null) return;
			EarthUtil.PlayAnimation(unit.gameObject, animationName);
		}

		/// <summary>
		/// ローラ（対象をカメラから隠す演出）
		/// </summary>
		public static void Loula(string objMapId) {
			// Runs through CoroutineMng rather than LuaMng; WaitForLoula polls its isPlaying flag.
			CoroutineMng.Start(Earth.Effect.Loula.Play(objMapId));
		}
		public static bool WaitForLoula() {
			return Earth.Effect.Loula.isPlaying;
		}

		/// <summary>
		/// オブジェクトフラグをONにする
		/// </summary>
		/// <param name="L">argument 1 : 対象オブジェクトID , 2 : 有効化するフラグ番号</param>
		public static int FlagOn(KopiLua.Lua.lua_State L) {
			// Needs a string id and an integer flag number; otherwise it clears the stack and
			// returns.
			if (Earth.Lua.Count(L) < 2) {
				Earth.Lua.Clear(L);
				return 0;
			}
			if (!Earth.Lua.IsString(L, 1)) {
				Earth.Lua.Clear(L);
				return 0;
			}
			if (!Earth.Lua.IsInt(L, 2)) {
				Earth.Lua.Clear(L);
				return 0;
			}
			string objectId = Earth.Lua.ToString(L, 1);
			eOBJ_FLAG objFlag = (eOBJ_FLAG)Earth.Lua.ToInt(L, 2);
			objMap map = SingletonMonoBehaviour<dbObjMap>.instance.Get(objectId);
			if (map != null) {
				// The flag is set only when it is currently off, so repeat calls change nothing.
				if (!map.GetFlag(objFlag)) {
					map.SetFlag(objFlag, true);
				}
			}
			Earth.Lua.Clear(L);
			return 0;
		}
		/// <summary>
		/// オブジェクトフラグが有効なら1を返す
		/// </summary>
		/// <param name="L">argument 1 : 対象オブジェクトID , 2 : 有効化を調べるフラグ番号</param>
		public static int FlagGet(KopiLua.Lua.lua_State L) {
			// On bad arguments it returns 0 and pushes nothing, so the script receives nil instead
			// of false.
			if (Earth.Lua.Count(L) < 1) {
				Earth.Lua.Clear(L);
				return 0;
			}
			if (!Earth.Lua.IsString(L, 1)) {
				Earth.Lua.Clear(L);
				return 0;
			}
			if (!Earth.Lua.IsInt(L, 2)) {
				Earth.Lua.Clear(L);
				return 0;
			}
			string objectId = Earth.Lua.ToString(L, 1);
			eOBJ_FLAG objFlag = (eOBJ_FLAG)Earth.Lua.ToInt(L, 2);
			// An unknown object id pushes false, the same result as a clear flag.
			bool isSet = false;
			objMap map = SingletonMonoBehaviour<dbObjMap>.instance.Get(objectId);
			if (map != null) {
				if (map.GetFlag(objFlag)) {
					isSet = true;
				}
			}
			Earth.Lua.Clear(L);
			Earth.Lua.PushValue(L, isSet);
			return 1;
		}
		/// <summary>
		/// オブジェクト.製造時間に現在時間を設定する
		/// </summary>
		public static void BeginFacility(string objectId) {
			//完成
			objMap map = SingletonMonoBehaviour<dbObjMap>.instance.Get(objectId);
			// Acts only when the object can produce and prodCompDt is 0: it notifies the server,
			// sets production to 0 locally and refreshes the label if a unit exists.
			if (map != null && map.CanProduce()) {
				if (map.prodCompDt == 0) {
					SingletonMonoBehaviour<SessionMng>.instance.FieldBeginFacility(objectId);
					map.SetProduce(0);
					objUnit unit = SingletonMonoBehaviour<objMng>.instance.GetUnit(map.id);
					if (unit != null) {
						unit.SetupLabel((eDISCOVERY)map.discovery, false);
					}
				}
			} else {
				//捜索中
			}
		}

		/// <summary>
		/// オブジェクトの3Dモデルを交換する
		/// </summary>
		public static void ChangeModel(string objectId) {
			// Deletes the spawned unit and marks the record with the CHANGE flag; the record
			// itself is kept.
			objMap map = SingletonMonoBehaviour<dbObjMap>.instance.Get(objectId);
			if (map != null) {
				SingletonMonoBehaviour<objMng>.instance.DeleteUnit(map);
				map.SetFlag(eOBJ_FLAG.CHANGE, true);
			}
		}

		/// <summary>
		/// 2つのオブジェクトの角度を求める
		/// </summary>
		public static float GetAngle(string objectId1, string objectId2) {
			objMap map1 = SingletonMonoBehaviour<dbObjMap>.instance.Get(objectId1);
			objMap map2 = SingletonMonoBehaviour<dbObjMap>.instance.Get(objectId2);
			if (map1 != null && map2 != null) {
				// Gives 0 when either object is missing, the same value as a real angle of 0.
				return EarthUtil.GetAngleFromNWH(map1.pos, map2.pos);
			}
			return 0;
		}

		/// <summary>
		/// カメラから対象オブジェクトの角度を求める
		/// </summary>
		public static float GetAngleBetweenCamera(string objectId) {
			objMap map = SingletonMonoBehaviour<dbObjMap>.instance.Get(objectId);
			if (map != null) {
				Vector3 holeCameraPos = SingletonMonoBehaviour<earthUI>.instance.getCameraPos();
				// The camera position has 180 added to its first component before the angle is
				// taken against the object.
				holeCameraPos += new Vector3(180f, 0f, 0f);
				return EarthUtil.GetAngleFromNWH(map.pos, holeCameraPos);
			}
			return 0;
		}

		/// <summary>
		/// オブジェクトにキラキラを割り振るリザーブ
		/// </summary>
		public static void ReserveKirakira(string objectId) {
			// The reservation is made only when the object exists; an unknown id is ignored.
			objMap map = SingletonMonoBehaviour<dbObjMap>.instance.Get(objectId);
			if (map != null) {
				//割り振るリストに追加したないようなら
				SingletonMonoBehaviour<dbKirakiraMast>.instance.ReserveObjectId(objectId);
			} else {
				//対象のオブジェクトIDが無ければ
			}
		}

		/// <summary>
		/// Only FlagOn and FlagGet are installed, as the globals Obj_FlagOn and Obj_FlagGet; the
		/// rest of Object is reached without registration.
		/// </summary>
		public static void Register(KopiLua.Lua.lua_State L) {
			KopiLua.Lua.luaL_Reg[] l = new KopiLua.Lua.luaL_Reg[]
			{
				new Lua.luaL_Reg("Obj_FlagOn"	, FlagOn),
				new Lua.luaL_Reg("Obj_FlagGet"	, FlagGet),
				new Lua.luaL_Reg(null, null)
			};
			Lua.luaL_register(L, "_G", l);
		}
	}
	#endregion

	#region Quest
	public class Quest {
		/// <summary>
		/// クエストの進捗を取得
		/// </summary>
		/// <returns>進捗の値(-1)クエストが無い(0)クエスト受注前(1)受注できる(2)達成(3)完了</returns>
		public static int GetProgress(string questId) {
			//存在確認
			if (SingletonMonoBehaviour<dbQuest>.instance.Is(questId)) {
				//進捗確認
				entityQuestUser user = SingletonMonoBehaviour<dbQuestUser>.instance.Get(questId);
				// A quest that exists but has no user entry yet gives NONE.
				if (user != null) {
					return (int)user.progress;
				} else {
					return (int)eQUEST_PROGRESS.NONE;
				}
			}
			// -1 means the quest id is unknown to dbQuest, which sets it apart from every progress
			// value.
			return -1;
		}

		/// <summary>
		/// 達成済みの完了
		/// </summary>
		public static void Complete(string objectId) {
			// Collects the quests in ACHIEVE state and completes each one; the reward effects are
			// extra, and they are skipped when the scatter scene is missing.
			List<entityQuestUser> users = new List<entityQuestUser>();
			SingletonMonoBehaviour<QuestMng>.instance.GetProgressList(ref users, eQUEST_PROGRESS.ACHIEVE);
			if (users == null) {
				return;
			}
			euiScatterEffect scatter = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiScatterEffect>();
			foreach(entityQuestUser user in users) {
				// Completion runs before the scatter check, so quests are completed even without
				// the effect scene.
				SingletonMonoBehaviour<QuestMng>.instance.iComplete(user);
				//クエスト完了したときのアイテムも演出する
				if (scatter == null) continue;
				Vector3 fromPos;
				objMap map = null;
				// Chooses where the effect starts: in party mode, the Multi menu button; with the
				// dungeon list open, the Quest menu button; otherwise a 3D map position.
				if(Earth.UI.SceneMode == eUISceneMode.Party) {
					fromPos = Earth.TopUI.Menu.GetPos(euiTopMenu.eMenu.Multi);
				} else if(SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiDungeonList>() != null) {
					fromPos = Earth.TopUI.Menu.GetPos(euiTopMenu.eMenu.Quest);
				} else {
					// The given object is tried first; for CLEAR_MISSION quests without it, the
					// first clear id and number find a dungeon, which supplies the route end
					// object for field missions and its own object for other types.
					if (!string.IsNullOrEmpty(objectId)) {
						map = SingletonMonoBehaviour<dbObjMap>.instance.Get(objectId);
					}
					if (map == null) {
						eQUEST_CLEAR clearType = (eQUEST_CLEAR)user.mQuest.clear;
						if (clearType == eQUEST_CLEAR.CLEAR_MISSION) {
							//任務完了条件の場合は、クエスト名と同じ、indexで検索し、見つかったmapをfromPosにする
							entityDungeon dungeon = SingletonMonoBehaviour<dbDungeon>.instance.Get(
								user.mQuest.clear_id[0],
								user.mQuest.clear_num[0]);
							if (dungeon != null) {			
								if (dungeon.type == eMISSION_TYPE.FIELD)
									map = SingletonMonoBehaviour<dbObjMap>.instance.Get(dungeon.routeObjectIdE);
								else
									map = SingletonMonoBehaviour<dbObjMap>.instance.Get(dungeon.objectId);
							}
						}
					}
					if(map != null) {
						fromPos = map.pos_xyz;
					} else {
						// With no map found, the effect starts from zero and, because map is null,
						// it is created as a UI effect.
						fromPos = Vector3.zero;
					}
				}
				// Pairs ids with counts only up to the shorter list; with 3 ids and 2 counts, only
				// the first two rewards are used.
				int min = Mathf.Min(user.mQuest.reward_id.Count, user.mQuest.reward_num.Count);
				for(int i = 0; i < min; i++) {
					string id = user.mQuest.reward_id[i];
					int rewardNum = user.mQuest.reward_num[i];
					// 何かあったら処理に入れる
					if(string.IsNullOrEmpty(id) || rewardNum <= 0) continue;
					// Only two item ids produce an effect; entries with an empty id or a count of
					// 0 or less were already skipped.
					if(id != "ITMG0004" && id != "ITMG0002") continue;
					if(id == "ITMG0004") {
						// For one of the two ids, a rank-up reservation is enabled when adding
						// this count would raise the rank; IsRankupReserved reads it.
						if(SingletonMonoBehaviour<dbUser>.instance.IsRankUpWhenAdded(rewardNum)) {
							SingletonMonoBehaviour<dbUser>.instance.rankupReserved.Enable();
						}
					}
					// A null map means fromPos is a UI position, so the UI variant is used;
					// otherwise the start point is a 3D position.
					if(map == null) {
						scatter.CreateFromUI(euiScatterEffect.GenerateDesc.Item.Generate(euiScatterEffect.GetItemType(id), fromPos, null, id, rewardNum, null, null, null, null, null));
					} else {
						scatter.CreateFrom3D(euiScatterEffect.GenerateDesc.Item.Generate(euiScatterEffect.GetItemType(id), fromPos, null, id, rewardNum, null, null, null, null, null));
					}
				}
			}
		}
		
		/// <summary>
		/// クエスト監視動いている
		/// </summary>
		public static bool IsWorking() {
			return SingletonMonoBehaviour<QuestMng>.instance.IsWorking();
		}
		/// <summary>
		/// 作成中オブジェクトのIDを返す
		/// </summary>
		public static string ProductionGet(string baseObjectId) {
			// Returns the id of the first effect object for the base object, or null when there is
			// none.
			objMap map = SingletonMonoBehaviour<objMng>.instance.GetEffectObjectHead(baseObjectId);  
			if (map != null) {
				return map.id;
			}
			return null;
		}
		/// <summary>
		/// 作成中オブジェクトかどうか
		/// </summary>
		public static bool ProductionIs(string objectId) {
			if (string.IsNullOrEmpty(objectId)) {
				// An empty id uses the string overload with null; otherwise the record is looked
				// up first, and it may be null.
				return SingletonMonoBehaviour<objMng>.instance.IsEffectObject((string)null);
			}
			return SingletonMonoBehaviour<objMng>.instance.IsEffectObject(SingletonMonoBehaviour<dbObjMap>.instance.Get(objectId));
		}
		/// <summary>
		/// オブジェクトを作る！
		/// </summary>
		public static void ProductionAdd(string objectId, string baseObjectId) {
			if (string.IsNullOrEmpty(objectId)) {
				return;
			}
			// An empty or unknown id adds nothing.
			objMap map = SingletonMonoBehaviour<dbObjMap>.instance.Get(objectId);
			if (map == null) {
				return;
			}
			SingletonMonoBehaviour<objMng>.instance.AddEffectObject(map, baseObjectId);
		}
		/// <summary>
		/// カメラをフォーカスする
		/// </summary>
		public static void ProductionFocus(float dolly, float elevation, string objectId) {
			objMap map = null;
			if (string.IsNullOrEmpty(objectId)) {
				// An empty id targets the head of the effect list with no base filter;
				// ProductionExecute picks its target the same way.
				map = SingletonMonoBehaviour<objMng>.instance.GetEffectObjectHead(null);
			} else {
				map = SingletonMonoBehaviour<dbObjMap>.instance.Get(objectId);
			}
			if (map == null) {
				return;
			}
			SingletonMonoBehaviour<earthUI>.instance.setTarget(map, dolly, elevation);
		}
		/// <summary>
		/// 作成中オブジェクトを開放し、アニメさせる
		/// </summary>
		public static void ProductionExecute(string objectId) {
			objMap map = null;
			if (string.IsNullOrEmpty(objectId)) {
				map = SingletonMonoBehaviour<objMng>.instance.GetEffectObjectHead(null);
			} else {
				map = SingletonMonoBehaviour<dbObjMap>.instance.Get(objectId);
			}
			if (map == null) {
				return;
			}
			// Removes the object from the effect list and sets firstAnim; the icon, label, display
			// and sound follow only when a unit has spawned.
			SingletonMonoBehaviour<objMng>.instance.DelEffectObject(map);
			map.firstAnim = true;
			//発見メッセージが発動しないかチェックし
			objUnit unit = SingletonMonoBehaviour<objMng>.instance.GetUnit(map.id);
			if (unit != null) {
				//発見マークを更新し
				SingletonMonoBehaviour<QuestMng>.instance.TargetIconObject(map);
				unit.SetupLabel((eDISCOVERY)map.discovery, false);
				//本当に発見したら
				unit.DispLabel();
				//音を鳴らす
				SingletonMonoBehaviour<SoundMng>.instance.PlaySE("NEXT_OBJECT");
			}
		}

		/// <summary>
		/// オブジェクトのクエストがいわゆる「シナリオ」に該当するものかどうか
		/// </summary>
		public static bool IsScenario(string objectId)
		{
			entityQuest q = SingletonMonoBehaviour<dbQuest>.instance.GetFromObjectId(objectId);
			if(q == null) return false;
			// Category 0 counts as a scenario; an object with no quest gives false.
			return q.category == 0;
		}


		/// <summary>汎用データを保存</summary>
		public static void SaveGeneralText()
		{
			// Forwards to dbUser.SaveGeneralText.
			SingletonMonoBehaviour<dbUser>.instance.SaveGeneralText();
		}
		/// <summary>
		/// 取れる限りのフラグとか込みで、判定するのにかかった時間をやりなおすよ
		/// </summary>
		public static void RunRankPointInitialize() {
			// Forwards to Scene.RunRankPointInitialize.
			SingletonMonoBehaviour<Scene>.instance.RunRankPointInitialize();
		}
	}
	#endregion

	#region Avatar
	public class Avatar {
		public static void SetFixedAlpha(int avatarIdx, float fixedAlpha) {
			// Lua avatar indices start at 1 and are moved to 0-based before lookup, so 1 means
			// avatar 0; the other Avatar methods do the same.
			avatarIdx--;
			AvatarModel avatar = SingletonMonoBehaviour<AvatarMng>.instance.GetAvatar(avatarIdx);
			if (avatar != null) {
				avatar.SetFixedAlpha(fixedAlpha);
			}
		}

		/// <summary>
		/// アバターのアニメを再生する
		/// </summary>
		public static bool PlayMotion(int avatarIdx, string motionName) {
			avatarIdx--;
			AvatarModel.DispMode mode = AvatarModel.DispMode.FieldEvent;
			// Switches AvatarMng to FieldEvent mode only when it is in another mode, then returns
			// whether the avatar accepted the motion; a missing avatar gives false.
			if (mode != SingletonMonoBehaviour<AvatarMng>.instance.GetDispMode()) {
				SingletonMonoBehaviour<AvatarMng>.instance.ChangeDispMode(mode);
			}
			AvatarModel avatar = SingletonMonoBehaviour<AvatarMng>.instance.GetAvatar(avatarIdx);
			if (avatar != null) {
				return avatar.PlayAnimation(motionName);
			}
			return false;
		}

		/// <summary>
		/// パーティに切り替える（モーションシーケンスからデフォルトモード）
		/// </summary>
		public static void RevertEventMode() {
			// Goes back to Field only from FieldEvent, so other modes are left alone.
			if (SingletonMonoBehaviour<AvatarMng>.instance.GetDispMode() == AvatarModel.DispMode.FieldEvent) {
				SingletonMonoBehaviour<AvatarMng>.instance.ChangeDispMode(AvatarModel.DispMode.Field);
			}
		}

		/// <summary>
		/// アバターを指定Objectに紐付ける（Event中のみ有効）
		/// </summary>
		public static void Attach(int avatarIdx, string objectId) {
			avatarIdx--;
			objUnit unit = SingletonMonoBehaviour<objMng>.instance.GetUnit(objectId);
			// Only the object's unit is checked; the avatar is then parented to the unit and put
			// in FieldEvent mode.
			if(unit == null) return;
			AvatarModel avatar = SingletonMonoBehaviour<AvatarMng>.instance.GetAvatar(avatarIdx);
			avatar.SetFieldParent(unit.transform);
			avatar.SetDispMode(AvatarModel.DispMode.FieldEvent);
		}

		/// <summary>
		/// アバターの紐付けを解除する（Event中のみ有効）
		/// </summary>
		public static void Detach(int avatarIdx, string objectId) {
			avatarIdx--;
			objUnit unit = SingletonMonoBehaviour<objMng>.instance.GetUnit(objectId);
			if(unit == null) return;
			// When the object has a unit, the whole manager goes back to Field mode; the avatar is
			// not unparented here.
			SingletonMonoBehaviour<AvatarMng>.instance.ChangeDispMode(AvatarModel.DispMode.Field);
		}

		/// <summary>
		/// アバターのイベントモードに切り替える
		/// </summary>
		public static void BeginEvent() {
			SingletonMonoBehaviour<AvatarMng>.instance.ChangeDispMode(AvatarModel.DispMode.FieldEvent);
		}

		/// <summary>
		/// 装備アバターの非同期更新処理の実行状態を取得
		/// </summary>
		/// <returns>実行中かどうか</returns>
		public static bool EquipAvatarIsReady() {
			// True when there is no equipment avatar, so the wait does not block.
			AvatarModel avatar = SingletonMonoBehaviour<AvatarMng>.instance.GetEquipmentAvatar();
			if (avatar == null) {
				return true;
			}
			return avatar.IsReady();
		}

		/// <summary>
		/// AMimator.WaitForAnimationがfalseになったときFadeInを確認するのに使用．
		/// </summary>
		/// <returns>Animatorが無いから何らかのフェードしているかどうか</returns>
		public static bool WaitForAnimationReady() {
			// Checks party slots 0 up to PARTY_PLAYER_MEMBER_MAX - 1 and returns true while any is
			// not ready, so true means keep waiting.
			for (int i = 0; i < GAMEDEFINE.PARTY_PLAYER_MEMBER_MAX; i++) {
				if (!SingletonMonoBehaviour<AvatarMng>.instance.IsAnimationReady(i)) {
					return true;
				}
			}
			return false;
		}
		/// <summary>
		/// OpenModemの時に構成パーツを切り文字アニメを適用する様にする
		/// </summary>
		public static bool SetActiveFadeModel_Main(bool enable) {
			// Returns true only when the avatar's record, unit and dispScale component all exist
			// and the fade setting was applied; _Sub does the same for any object id.
			objMap map = SingletonMonoBehaviour<dbObjMap>.instance.Get(GAMEDEFINE.AVATAR_OBJECT_ID);
			if (map == null) {
				return false;
			}
			objUnit unit = SingletonMonoBehaviour<objMng>.instance.GetUnit(map.id);
			if (unit == null) {
				return false;
			}
			dispScale ds = unit.transform.GetComponent<dispScale>();
			if (ds == null) {
				return false;
			}
			ds.SetActiveFadeModel(enable);
			return true;
		}
		/// <summary>
		/// OpenModemの時に構成パーツを切り文字アニメを適用する様にする
		/// </summary>
		public static bool SetActiveFadeModel_Sub(string objectId, bool enable) {
			objMap map = SingletonMonoBehaviour<dbObjMap>.instance.Get(objectId);
			if (map == null) {
				return false;
			}
			objUnit unit = SingletonMonoBehaviour<objMng>.instance.GetUnit(map.id);
			if (unit == null) {
				return false;
			}
			dispScale ds = unit.transform.GetComponent<dispScale>();
			if (ds == null) {
				return false;
			}
			ds.SetActiveFadeModel(enable);
			return true;
		}
	}
	#endregion

	#region Member
	public class Member {
		/// <summary>
		/// プレイヤー情報で募集のものと付け替えたものが入れ替わっているか
		/// </summary>
		public static bool IsInitialEquipment() {
			return SingletonMonoBehaviour<dbMember>.instance.IsInitialEquipment();
		}

		/// <summary>
		/// クラスをチェックする
		/// </summary>
		public static bool IsClass(int partyNum, int partyOrder, int classValue) {
			// A missing member gives false; otherwise the class id is compared as an integer.
			entityMember eM = SingletonMonoBehaviour<dbMember>.instance.GetMember(partyNum, partyOrder);
			if (eM == null) {
				return false;
			}
			return (int)eM.classid == classValue;
		}
	}
	#endregion

	public class Mission {
		/// <summary>
		/// フィールドで取ったIDからミッション開始回数を取得
		/// </summary>
		/// <returns>-1 : 指定されたものが無い</returns>
		public static int GetClearCount(string missionId, int index) {
			// -1 means no dungeon has that id and index.
			entityDungeon dungeon = SingletonMonoBehaviour<dbDungeon>.instance.Get(missionId, index);
			if (dungeon != null) {
				return dungeon.clear_count;
			}
			return -1;
		}

		/// <summary>
		/// オープニングミッションを遊んでいるかどうか
		/// </summary>
		public static bool IsOpeningMission() {
			// Looks at sub-party 1 and is true only while its dungeon is the opening mission and
			// not yet cleared.
			SubParty subParty = SingletonMonoBehaviour<SubPartyMng>.instance.Get(1);
			if (subParty == null) {
				return false;
			}
			if (subParty.dungeonInfo == null) {
				return false;
			}
			return subParty.dungeonInfo.IsOpeningMission() && !subParty.dungeonInfo.isCleared;
		}

		/// <summary>
		/// 遊んでいるミッションのIDを取得する
		/// </summary>
		public static string GetCurrentId() {
			// GetCurrentId and GetCurrentIndex give null and 0 when nguiMng holds no mission
			// entity.
			entityDungeon m = SingletonMonoBehaviour<nguiMng>.instance.missionEntity;
			return (m == null)?(null):(m.objectId);
		}
		public static int GetCurrentIndex() {
			entityDungeon m = SingletonMonoBehaviour<nguiMng>.instance.missionEntity;
			return (m == null)?(0):(m.index);
		}

		/// <summary>
		/// 起動ミッションを開始する
		/// </summary>
		public static void Start() {
			// Only field missions are started; anything else returns without action.
			entityDungeon dungeon = SingletonMonoBehaviour<nguiMng>.instance.missionEntity;
			if (dungeon == null) {
				return;
			}
			if (dungeon.IsFieldMission()) {
				// The UI mode becomes Map only when the field mission scene started.
				SingletonMonoBehaviour<EarthViewSwitch>.instance.isMissionTypeField = true;	//前もってフィールドの種類切り替えをする
				euiNavFieldMission scene = SingletonMonoBehaviour<nguiMng>.instance.StartMissingScene<euiNavFieldMission>();
				if (scene != null) {
					Earth.UI.SceneMode = eUISceneMode.Map;
					scene.Disp(dungeon);
				}
			}
		}
		
		/// <summary>
		/// バックボードの食事とセットアイテムリストを初期化する
		/// </summary>
		public static void ClearSetItemAndFood() {
			// Clears the baggage food and item lists 0 to 3.
			SingletonMonoBehaviour<dbUser>.instance.ClrBaggageFood();
			SingletonMonoBehaviour<dbUser>.instance.ClrBaggageItem(0);
			SingletonMonoBehaviour<dbUser>.instance.ClrBaggageItem(1);
			SingletonMonoBehaviour<dbUser>.instance.ClrBaggageItem(2);
			SingletonMonoBehaviour<dbUser>.instance.ClrBaggageItem(3);
		}
		
		/// <summary>
		/// キーダンジョンメニューのクエストボタンが有効か
		/// </summary>
		/// <returns>無効(false)有効(true)</returns>
		public static bool IsKeyDungeonEnabled() {
			euiDungeonList scene = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiDungeonList>();
			if (scene == null) {
				return false;
			}
			return scene.IsQuestEnabled();
		}
	}

	public class EnumGlue {
		/// <summary>
		/// 指定されたenumの値を取得する．Lua側のInvoke_getで使う．
		/// パラメータを取得できなかった場合省略値として0を入れる．
		/// </summary>
		/// <param name="enumName">対象とするenum名．ex) "eLOBBY_REQUEST" </param>
		/// <param name="key">取得したいenum内の定数名．ex)"START_GAME"</param>
		/// <returns>指定されたenumの値，もしくは失敗時は0</returns>
		public static int Get(string enumName, string key) {
			// Type.GetType is called so that it returns null instead of throwing, with
			// case-sensitive matching; a plain name resolves only for types in the calling
			// assembly or mscorlib.
			Type t = Type.GetType(enumName, false, false);
			// A non-enum type, an unknown name or an empty key all give 0, the same as a real
			// member whose value is 0.
			if (t == null || !t.IsEnum || string.IsNullOrEmpty(key)) {
				return 0;
			}
			// Enum members are public static fields, so GetField finds them by exact name and
			// GetValue(null) reads the value.
			System.Reflection.FieldInfo field = t.GetField(key);
			if (field != null) {
				// Convert.ToInt32 throws OverflowException for a member value outside the int
				// range.
				return Convert.ToInt32(field.GetValue(null));
			}
			return 0;
		}
	}

	#region Movie
	public class Movie {
		/// <summary>
		/// ムービーを再生
		/// </summary>
		public static void PlayMovie() {
			// Forwards to euiSceneMng.PlayMovie_A.
			SingletonMonoBehaviour<euiSceneMng>.instance.PlayMovie_A();
		}

		/// <summary>
		/// アセットバンドルからロードしたムービーが終了しているかどうか
		/// 終了してなければtrueが返る。
		/// </summary>
		/// <returns>終了していればfalse</returns>
		public static bool WaitForMovieEnd() {
			// A Fire1 press while waiting destroys the movie; the playing check comes after it.
			if (Glue.Input.Trigger("Fire1")) {
				SingletonMonoBehaviour<euiSceneMng>.instance.DestroyMovie(false);
			}
			return (SingletonMonoBehaviour<euiSceneMng>.instance.IsPlayingMovie());
		}

		/// <summary>
		/// アプリ起動時のオープニングムービーを再生するかどうかを設定する
		/// </summary>
		/// <param name="enable">再生を有効にするならtrue</param>
		public static void EnableOpeningMovie(bool enable) {
			// Sets Scene.isPlayOpeningMovie to the value given.
			SingletonMonoBehaviour<Scene>.instance.isPlayOpeningMovie = enable;
		}
	}
	#endregion

	#region Battle
	public class Battle {
		public static void FlagSet(int kind, bool flag) {
			// kind is cast to svBattleMng.eBattleScriptFlag for both setting and reading.
			SingletonMonoBehaviour<svBattleMng>.instance.SetScriptFlag((svBattleMng.eBattleScriptFlag)kind, flag);
		}
		public static bool FlagGet(int kind) {
			return SingletonMonoBehaviour<svBattleMng>.instance.GetScriptFlag((svBattleMng.eBattleScriptFlag)kind);
		}

		public static int GetSceneCount() {
			// Reads from sub-party 1 and gives 0 when it is missing; GetBattleCount turns the
			// current scene index into a battle index.
			SubParty subParty = SingletonMonoBehaviour<SubPartyMng>.instance.Get(1);
			if (subParty != null) {
				return subParty.sceneIndex;
			}
			return 0;
		}
		
		public static int GetBattleCount() {
			SubParty subParty = SingletonMonoBehaviour<SubPartyMng>.instance.Get(1);
			if (subParty != null) {
				return subParty.GetBattleIndex(subParty.sceneIndex);
			}
			return 0;
		}
	}
	#endregion

	#region BattleCtrl
	public static class BattleCtrl {
		/// <summary>
		/// All BattleCtrl calls act on party 1.
		/// </summary>
		private const int PartyNum = 1;

		/// <summary>
		/// 戦闘を一時停止する
		/// </summary>
		public static void Pause(bool pause3d, bool pauseUI) {
			//戦闘データを停止；ゲーム進行
			if (pause3d) {
				// Pausing the battle also pauses its effects; pauseUI disables all four button
				// groups.
				SingletonMonoBehaviour<SubPartyMng>.instance.PauseBattle(PartyNum, true);
				SubPartyUI.PauseEffect(PartyNum);
			}
			//ボタン類を操作禁止にする；操作許可
			if (pauseUI) {
				SetTouchEnableButtonUI(false, false, false, false);
			}
		}

		/// <summary>
		/// 戦闘を開始する
		/// </summary>
		public static void Resume(bool resumeUI) {
			//戦闘データを進行; ゲーム進行
			SingletonMonoBehaviour<SubPartyMng>.instance.ResumeBattle(PartyNum, true);
			// Resuming the battle and its effects always happens; the buttons are re-enabled only
			// when resumeUI is set.
			SubPartyUI.ResumeEffect(PartyNum);
			//ボタン類を操作禁止を解除する；操作許可
			if (resumeUI) {
				SetTouchEnableButtonUI(true, true, true, true);
			}
		}

		/// <summary>
		/// どちらかが全滅してミッションが終わったらを表す
		/// </summary>
		/// <returns>終わったかどうか</returns>
		public static bool IsEndOfMissionFirstTurnEffect() {
			// Asks the Lua battle event state for state 2.
			return (Earth.Battle.LuaEvent.BattleStates.Is(2));
		}

		/// <summary>
		/// 任意に一手の戦闘を進行する
		/// </summary>
		public static void StepTurn(bool enable) {
			if (enable) {
				// Enabling resumes with true and disabling pauses with false, unlike Pause, which
				// passes true.
				SingletonMonoBehaviour<SubPartyMng>.instance.ResumeBattle(PartyNum, true);
			} else {
				SingletonMonoBehaviour<SubPartyMng>.instance.PauseBattle(PartyNum, false);
			}
		}
		
		/// <summary>
		/// 戦闘中のUI操作を有効にする
		/// </summary>
		public static void SetTouchEnableButtonUI(bool enableAi, bool enableSpeed, bool enablePause, bool enableItem) {
			// The first three flags go to the switch buttons and the fourth to the item buttons.
			Earth.BattleUI.Switch.Enable(PartyNum, enableAi, enableSpeed, enablePause);
			Earth.BattleUI.Item.Enable(PartyNum, enableItem);
		}
		/// <summary>
		/// 戦闘の対象選択UIのUI操作を有効にする
		/// </summary>
		public static void SetTouchEnableTargetUI(bool enable) {
			Earth.BattleUI.TargetCursor.Enable(PartyNum, enable);
		}

		/// <summary>
		/// 戦闘の対象を全滅させるチェックを始める
		/// </summary>
		public static void StartCheckTargetMarked() {
			euiBattleWindow window;
			if (Earth.BattleUI.Window.Get(PartyNum, out window, false)) {
				// The component's bool conversion is false for both null and destroyed components,
				// so both cases return early.
				if (!window.tapTargetLogic) {
					//どっかでオブジェクトが消えていそう
					return;
				}
				window.tapTargetLogic.StartCheckMarked();
			}
		}
		
		/// <summary>
		/// 指定した順番の戦闘の対象を全滅させるチェックを始める
		/// </summary>
		public static void StartCheckTargetMarkedOrder(int order) {
			euiBattleWindow window;
			if (Earth.BattleUI.Window.Get(PartyNum, out window, false)) {
				if (!window.tapTargetLogic) {
					//どっかでオブジェクトが消えていそう
					return;
				}
				// The order goes through GetIndex with true before the check starts, as in the
				// other enemy-target calls.
				window.tapTargetLogic.StartCheckMarked((int)Earth.Battle.Index.GetIndex(order, true));
			}
		}
		
		/// <summary>
		/// 戦闘の対象を全滅させるチェックをしてるか
		/// </summary>
		/// <returns>全滅したかどうか</returns>
		public static bool IsTargetMarked() {
			euiBattleWindow window;
			if (Earth.BattleUI.Window.Get(PartyNum, out window, false)) {
				if (!window.tapTargetLogic) {
					//どっかでオブジェクトが消えていそう
					return true;
				}
				// Returns true both when the window is missing and when its target logic is gone,
				// which ends a script's wait.
				return window.tapTargetLogic.IsMarked();
			}
			return true;
		}

		/// <summary>
		/// 敵のあるオブジェクトに主点を合わせる指（ゲーム進行）
		/// </summary>
		public static void TargetFingerOn(int order) {
			euiBattleWindow window;
			if (Earth.BattleUI.Window.Get(PartyNum, out window, false)) {
				if (!window.tapTargetLogic) {
					//どっかでオブジェクトが消えていそう
					return;
				}
				// The finger appears only when both the target transform and the mission camera
				// exist, and it uses the mission camera to place itself.
				Transform trans = window.tapTargetLogic.GetTargetTrans((int)Earth.Battle.Index.GetIndex(order, true));
				Camera cam = SingletonMonoBehaviour<uiCameraMng>.instance.GetMissionCamera();
				if (trans != null && cam != null) {
					euiTutorialFinger scene = SingletonMonoBehaviour<nguiMng>.instance.StartMissingScene<euiTutorialFinger>();
					scene.DispPoint(trans, false, false, cam);
				}
			}
		}
		
		/// <summary>
		/// 敵の技ボタンコンポーネント（ゲーム進行）
		/// </summary>
		public static void SetSkillChargeEnableEnemy(int partyOrder, bool enable) {
			euiBattleEnemyStatus uiEnemyStatus;
			if (Earth.BattleUI.EnemyStatusUI.Get(PartyNum, out uiEnemyStatus)) {
				uiEnemyStatus.CanChargeSkillGauge(Earth.Battle.Index.GetIndex(partyOrder, true), enable);
			}
		}
		public static void SetSkillChargeEnableEnemyAll(bool enable) {
			euiBattleEnemyStatus uiEnemyStatus;
			// Walks every enemy index from ENEMY_START to ENEMY_END and fetches the enemy status
			// UI again for each index.
			for (eBATTLE_INDEX index = eBATTLE_INDEX.ENEMY_START; index <= eBATTLE_INDEX.ENEMY_END; ++index) {
				if (Earth.BattleUI.EnemyStatusUI.Get(PartyNum, out uiEnemyStatus)) {
					uiEnemyStatus.CanChargeSkillGauge(index, enable);
				}
			}
		}

		/// <summary>
		/// 任意技ボタンコンポーネント（ゲーム進行）
		/// </summary>
		public static void SetSkillButtonChargeEnable(int partyOrder, bool enable) {
			euiBattleChara uiChara;
			if (Earth.BattleUI.Chara.Get(PartyNum, Earth.Battle.Index.GetIndex(partyOrder, false), out uiChara, false)) {
				uiChara.CanChargeSkillButton(enable);
			}
		}
		
		/// <summary>
		/// 任意技ボタンコンポーネント全員（ゲーム進行）
		/// </summary>
		public static void SetSkillButtonChargeEnableAll(bool enable) {
			euiBattleWindow window;
			if (Earth.BattleUI.Window.Get(PartyNum, out window, false)) {
				for (int i = 1; i <= GAMEDEFINE.PARTY_MEMBER_MAX; i++) {
					euiBattleChara uiChara = window.GetChara(i);
					if (uiChara != null) {
						// Enabling sets the recast rate to 1.0 for every skill and disabling sets
						// it to 0.0.
						uiChara.SetSkillRecastSpeedRateAllSkills((enable)?(1.0f):(0.0f));
					}
				}
			}
		}

		/// <summary>
		/// 任意技ボタンタッチコンポーネント（ゲーム進行）
		/// </summary>
		public static void SetSkillButtonTouchEnable(int partyOrder, bool enable) {
			euiBattleChara uiChara;
			if (Earth.BattleUI.Chara.Get(PartyNum, Earth.Battle.Index.GetIndex(partyOrder, false), out uiChara, false)) {
				// Sets both touch flags together, so the skill list and the skill button follow
				// the same switch.
				uiChara.canTouchSkillList = enable;
				uiChara.extCanTouchSkillButton = enable;
			}
		}
		
		/// <summary>
		/// 任意技ボタンタッチコンポーネント全員（ゲーム進行）
		/// </summary>
		public static void SetSkillButtonTouchEnableAll(bool enable) {
			euiBattleWindow window;
			if (Earth.BattleUI.Window.Get(PartyNum, out window, false)) {
				for (int i = 1; i <= GAMEDEFINE.PARTY_MEMBER_MAX; i++) {
					euiBattleChara uiChara = window.GetChara(i);
					if (uiChara != null) {
						uiChara.canTouchSkillList = enable;
						uiChara.extCanTouchSkillButton = enable;
					}
				}
			}
		}

		/// <summary>
		/// 任意技を溜まった状態にする
		/// </summary>
		public static void SkillButtonForceCharge(int partyOrder) {
			euiBattleChara uiChara;
			if (Earth.BattleUI.Chara.Get(PartyNum, Earth.Battle.Index.GetIndex(partyOrder, false), out uiChara, false)) {
				// Passes 0 to ForceChargeSkill.
				uiChara.ForceChargeSkill(0);
			}
		}

		/// <summary>
		/// 任意技を溜まった状態にする
		/// </summary>
		public static void SkillButtonForceChargeAll() {
			euiBattleWindow window;
			if (Earth.BattleUI.Window.Get(PartyNum, out window, false)) {
				for (int i = 1; i <= GAMEDEFINE.PARTY_MEMBER_MAX; i++) {
					euiBattleChara uiChara = window.GetChara(i);
					if (uiChara != null) {
						uiChara.ForceChargeSkill(0);
					}
				}
			}
		}

		/// <summary>
		/// 任意技のボタンの溜まりを指定する
		/// </summary>
		public static void SetSkillButtonChargeRate(int partyOrder, int rate, int index) {
			euiBattleChara uiChara;
			// The rate is a percentage clamped to 0..1; 50 becomes 0.5, 150 becomes 1 and -10
			// becomes 0.
			float chargeRate = ((float)rate / 100.0f);
			if (Earth.BattleUI.Chara.Get(PartyNum, Earth.Battle.Index.GetIndex(partyOrder, false), out uiChara, false)) {
				uiChara.SetSkillChargedRate(index, Mathf.Clamp01(chargeRate));
			}
		}
		
		/// <summary>
		/// 任意技のボタンの溜まりを指定する
		/// </summary>
		public static void SetSkillButtonChargeRateAll(int rate, int index) {
			euiBattleWindow window;
			float chargeRate = ((float)rate / 100.0f);
			if (Earth.BattleUI.Window.Get(PartyNum, out window, false)) {
				chargeRate = Mathf.Clamp01(chargeRate);
				for (int i = 1; i <= GAMEDEFINE.PARTY_MEMBER_MAX; i++) {
					euiBattleChara uiChara = window.GetChara(i);
					if (uiChara != null) {
						uiChara.SetSkillChargedRate(index, chargeRate);
					}
				}
			}
		}
		
		/// <summary>
		/// 任意技のボタンに指を合わせた状態にする
		/// （指はゲーム進行管理）
		/// </summary>
		/// <param name="partyOrder">パーティ内順列</param>
		/// <param name="dispFinger">指を合わせた状態にするかどうか</param>
		/// <param name="index">ボタンの選択位置</param>
		public static void SetSkillButtonFingerOn(int partyOrder, bool dispFinger, int index) {
			euiBattleChara uiChara;
			if (Earth.BattleUI.Chara.Get(PartyNum, Earth.Battle.Index.GetIndex(partyOrder, false), out uiChara, false)) {
				euiBattleSkillButton[] skillButtons = uiChara.GetSkillButtons();
				// Returns unless dispFinger is set, at least one button exists and index is below
				// the button count.
				if (!(dispFinger && skillButtons.Length > 0 && index < skillButtons.Length)) {
					//今回はオフ or 引数が足りてない or ボタン数が足りてない
					return;
				}
				euiBattleSkillButton button = skillButtons[index];
				if (button.skillOrb == null) {
					//NULL Object
					return;
				}
				// The EarthUIButton child is registered as the valid button, while the finger
				// points at the skill button's own transform.
				EarthUIButton uiButton = button.GetComponentInChildren<EarthUIButton>();
				euiButtonMng.instance.AddValidButton(uiButton.gameObject);
				euiTutorialFinger scene = SingletonMonoBehaviour<nguiMng>.instance.StartMissingScene<euiTutorialFinger>();
				scene.DispPoint(button.transform, true, false);
			}
		}

		/// <summary>
		/// 指定した任意技ボタンが溜まっているか
		/// </summary>
		/// <returns>true がボタン位置が適正で溜まっている, それ以外が強めにはてなを出している</returns>
		public static bool IsSkillButtonCharged(int partyOrder, int index) {
			euiBattleWindow window;
			if (Earth.BattleUI.Window.Get(PartyNum, out window, false)) {
				// Uses partyOrder directly with GetChara, without GetIndex; an index outside the
				// buttons gives false.
				euiBattleChara uiChara = window.GetChara(partyOrder);
				if (uiChara != null) {
					euiBattleSkillButton[] skillButtons = uiChara.GetSkillButtons();
					if (0 <= index && index < skillButtons.Length) {
						return skillButtons[index].charged;
					}
				}
			}
			return false;
		}
		/// <summary>
		/// 各キャラ指定した任意技ボタンがたまっているかのチェックを開始する
		/// </summary>
		public static void StartCheckAllCharaSkillButtonCharged(int index) {
			euiBattleWindow window;
			if (Earth.BattleUI.Window.Get(PartyNum, out window, false)) {
				window.StartCheckChargedAllChara(index);
			}
		}
		/// <summary>
		/// 各キャラ指定した任意技ボタンがたまっているか
		/// </summary>
		/// <returns>true が全員ボタン位置が適正で溜まっている</returns>
		public static bool IsAllCharaSkillButtonCharged() {
			euiBattleWindow window;
			if (Earth.BattleUI.Window.Get(PartyNum, out window, false)) {
				// False when the window is missing, so a waiting script keeps waiting.
				return window.CheckChargedAllChara();
			}
			return false;
		}

		/// <summary>
		/// 指定キャラが技を実行するまでを監視する
		/// </summary>
		public static void StartCheckActionEndChara(int order) {
			// StartCheckActionEndChara adds one order to ActionOrderCheck, and the All form adds
			// orders 1 to PARTY_MEMBER_MAX.
			Earth.Battle.LuaEvent.ActionOrderCheck.Add(order);
		}
		/// <summary>
		/// 全キャラが技を実行するまでを監視する
		/// </summary>
		public static void StartCheckActionEndCharaAll() {
			for (int i = 1; i <= GAMEDEFINE.PARTY_MEMBER_MAX; i++) {
				Earth.Battle.LuaEvent.ActionOrderCheck.Add(i);
			}
		}

		/// <summary>
		/// 指定したキャラの技実行を終えたかどうか
		/// </summary>
		public static bool IsActionEndChara(int order) {
			return Earth.Battle.LuaEvent.ActionOrderCheck.IsEnd(order);
		}
		/// <summary>
		/// 全キャラの技実行を終えたかどうか
		/// </summary>
		public static bool IsActionEndCharaAll() {
			// True only when every order from 1 to PARTY_MEMBER_MAX has finished.
			for (int i = 1; i <= GAMEDEFINE.PARTY_MEMBER_MAX; i++) {
				if (!Earth.Battle.LuaEvent.ActionOrderCheck.IsEnd(i)) {
					return false;
				}
			}
			return true;
		}
		
		/// <summary>
		/// 技リストのスクロールを有効にする
		/// </summary>
		public static void SetGlobalSkillListScrollEnable(bool flag) {
			// Disabling also clears canTouchSkillList on every present character; enabling sets
			// only the global switch.
			Earth.Battle.LuaEvent.SkillListControl.SetTouchEnable(flag);
			euiBattleWindow window;
			if(!flag && Earth.BattleUI.Window.Get(PartyNum , out window , false)){
				for (int i = 1; i <= GAMEDEFINE.PARTY_MEMBER_MAX; i++) {
					euiBattleChara uiChara = window.GetChara(i);
					if (uiChara != null) {
						//高速化時の任意スクロール操作フィルター
						uiChara.canTouchSkillList = false;
					}
				}
			}
		}
		
		/// <summary>
		/// バトルのスクリプトの終了処理制御を操作する
		/// </summary>
		public static void SetWaitScriptFlag(bool bTrue) {
			// Forwards the flag to FlowControl.SetWaitScriptFlag.
			Earth.Battle.LuaEvent.FlowControl.SetWaitScriptFlag(bTrue);
		}

		/// <summary>
		/// ゲージの一斉再生を有効にする
		/// </summary>
		public static void SetPlayAllGaugeEnable(bool bTrue) {
			Earth.Battle.LuaEvent.FlowControl.SetPlayAllGaugeEnable(bTrue);
		}

		/// <summary>
		/// 戦闘に出ている全キャラをHPバーが満タン状態になるまで回復させる
		/// （ゲーム進行）
		/// </summary>
		public static void SubPartyPlayAllGauge() {
			Earth.Battle.LuaEvent.FlowControl.SubPartyPlayAllGauge();
		}

		/// <summary>
		/// バトルのスクリプト呼び出しを許可
		/// </summary>
		public static void EnableBattleCallScript() {
			// Enables the battle-start, battle-end and mission-end script calls together;
			// DisableBattleCallScript turns off the same three.
			Earth.Battle.LuaEvent.CallScript.EnableBattleStart();
			Earth.Battle.LuaEvent.CallScript.EnableBattleEnd();
			Earth.Battle.LuaEvent.CallScript.EnableMissionEnd();
		}
		/// <summary>
		/// バトルのスクリプト呼び出しを禁止
		/// </summary>
		public static void DisableBattleCallScript() {
			Earth.Battle.LuaEvent.CallScript.DisableBattleStart();
			Earth.Battle.LuaEvent.CallScript.DisableBattleEnd();
			Earth.Battle.LuaEvent.CallScript.DisableMissionEnd();
		}
	}
	#endregion

	#region Sound
	public static class Sound {
		/// <summary>
		/// SEを再生
		/// </summary>
		public static int PlaySE(String soundId, float delay, float fadesec) {
			// Returns the index SoundMng gives the sound, which is the value Stop expects.
			return SingletonMonoBehaviour<SoundMng>.instance.PlaySE(soundId, delay, fadesec);
		}
		
		/// <summary>
		/// SE停止
		/// </summary>
		public static void Stop(int soundIdx) {
			SingletonMonoBehaviour<SoundMng>.instance.Stop(soundIdx);
		}
		
		/// <summary>
		/// ジングル演奏
		/// </summary>
		public static void PlayME(String soundId) {
			// Plays the jingle with both flags false and no callback; WaitForME polls
			// IsJingle(true) to learn when it ends.
			SingletonMonoBehaviour<SoundMng>.instance.PlayJingle(soundId, false, false, null);
		}
		
		/// <summary>
		/// ジングル再生終了待ち
		/// </summary>
		public static bool WaitForME() {
			return SingletonMonoBehaviour<SoundMng>.instance.IsJingle(true);
		}
	}
	#endregion
}
