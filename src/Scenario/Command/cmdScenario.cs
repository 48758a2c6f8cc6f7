/*
 * Defines scenario commands that a SceneCmd runs. ImmediateCmd subclasses act once in Start, while
 * Cmd subclasses return a coroutine from Run that the runner advances frame by frame until a game
 * condition holds. Each parameter is stored with SetValue under its own name and read back with a
 * typed getter and a default, so a command built without a value reads -1, false, null or
 * eUnlock.MAX. Some waits poll singletons such as earthUI, nguiMng or navMng every frame. Others
 * set a flag in OnTouchObject, which the base class calls on touches, and their Run loop exits
 * once that flag is true.
 */
using System.Collections;
using UnityEngine;

namespace Scenario.Command
{
	[Description(author = "Taro Yamada", desc = "アンロック状況を設定")]
	public class SetUnlock : ImmediateCmd
	{
		public SetUnlock(eUnlock unlockType, bool unlock)
		{
			this.unlockType = unlockType;
			this.unlock = unlock;
		}
		/// <summary>
		/// Stored under the key "unlockType"; eUnlock.MAX is returned when no value was set.
		/// </summary>
		private eUnlock unlockType { get { return GetEUnlock("unlockType", eUnlock.MAX); } set { SetValue("unlockType", value); } }
		private bool unlock { get { return GetBool("unlock", false); } set { SetValue("unlock", value); } }

		public override void Start(SceneCmd sceneCmd, MonoBehaviour mono)
		{
			// Both parameters are read into locals before base.Start runs, and the manager is
			// updated only after base.Start returns.
			var _unlocktype = unlockType;
			var _unlock = unlock;

			base.Start(sceneCmd, mono);

			ScenarioMng.instance.SetUnlock(_unlocktype, _unlock);
		}
	}

	[Description(author = "Taro Yamada", desc = "シナリオ番号を設定")]
	public class SetScenarioNum : ImmediateCmd
	{
		public SetScenarioNum(int num)
		{
			this.num = num;
		}
		/// <summary>
		/// Defaults to -1 when unset, and that -1 is passed on to ScenarioMng unchanged.
		/// </summary>
		private int num { get { return GetInt("num", -1); } set { SetValue("num", value); } }

		public override void Start(SceneCmd sceneCmd, MonoBehaviour mono)
		{
			var _num = num;

			base.Start(sceneCmd, mono);

			ScenarioMng.instance.SetScenarioNum(_num);
		}
	}

	[Description(author = "Taro Yamada", desc = "nミリ秒待つ")]
	public class WaitForMiliSecond : Cmd
	{
		public WaitForMiliSecond(int miliSec)
		{
			this.miliSec = miliSec;
		}
		private int miliSec { get { return GetInt("miliSec", -1); } set { SetValue("miliSec", value); } }

		public override IEnumerator Run(SceneCmd sceneCmd, MonoBehaviour mono)
		{
			// Milliseconds convert to seconds by multiplying by 0.001, e.g. 1500 becomes a 1.5 s
			// wait; zero or the unset default -1 ends the coroutine without yielding.
			int time = miliSec;
			if (time > 0)
			{
				yield return new WaitForSeconds(time * 0.001f);
			}
		}
	}

	[Description(author = "Taro Yamada", desc = "n秒待つ")]
	public class WaitForSecond : Cmd
	{
		public WaitForSecond(float sec)
		{
			this.sec = sec;
		}
		private float sec { get { return GetFloat("sec", -1.0f); } set { SetValue("sec", value); } }

		public override IEnumerator Run(SceneCmd sceneCmd, MonoBehaviour mono)
		{
			float time = sec;
			// Zero, negative or the unset default -1 finish without yielding; otherwise
			// WaitForSeconds measures scaled game time, so a time scale other than 1 stretches or
			// shortens the wait.
			if (time > 0f)
			{
				yield return new WaitForSeconds(time);
			}
		}
	}

	[Description(author = "Taro Yamada", desc = "(廃止予定)ウィンドウのOKボタンを押すまで待つ")]
	public class WaitForTapWindowOK : Cmd
	{
		public WaitForTapWindowOK()
		{
		}

		public override IEnumerator Run(SceneCmd sceneCmd, MonoBehaviour mono)
		{
			// Runs the scene's own input wait as a nested coroutine on mono and resumes only after
			// that coroutine completes.
			yield return mono.StartCoroutine(sceneCmd.WaitForInput());
		}
	}

	[Description(author = "Taro Yamada", desc = "メッセージウィンドウのOKボタンを押すまで待つ")]
	public class WaitForTapMsgWindowOK : Cmd
	{
		public WaitForTapMsgWindowOK(euiMsgCommand command)
		{
			// The enum is stored as an int and cast back to euiMsgCommand in Run.
			this.command = (int)command;
		}
		private int command { get { return GetInt("command", -1); } set { SetValue("command", value); } }

		public override IEnumerator Run(SceneCmd sceneCmd, MonoBehaviour mono)
		{
			yield return mono.StartCoroutine(sceneCmd.WaitForMsgWindowInput((euiMsgCommand)command));
		}
	}


	[Description(author = "Taro Yamada", desc = "指定のオブジェクトをタップするまで待つ")]
	public class WaitForTapObject : Cmd
	{
		public WaitForTapObject(string objId)
		{
			this.objId = objId;
		}
		private string objId { get { return GetString("objId", null); } set { SetValue("objId", value); } }

		/// <summary>
		/// Set by OnTouchObject when the touched id equals objId; Run polls it once per frame.
		/// </summary>
		private bool touch;

		public override IEnumerator Run(SceneCmd sceneCmd, MonoBehaviour mono)
		{
			while (true)
			{
				if (touch == true) break;
				yield return 0;
			}
		}

		protected override void OnTouchObject(string objectId)
		{
			// Compares by string equality, so only an exact id match ends the wait.
			if (objectId.Equals(objId)){
				touch = true;
			}
		}
	}

	[Description(author = "Hanako Suzuki", desc = "有効にしたボタンをタップするまで待つ")]
	public class WaitForTapUI : Cmd
	{
		public WaitForTapUI()
		{
		}

		public override IEnumerator Run(SceneCmd sceneCmd, MonoBehaviour mono)
		{
			// The base scene is looked up once, before the loop; a null result disables the
			// fallback branch.
			BaseMng base_mng = nguiMng.instance.GetScene<BaseMng>();

			// While any valid button exists, only a touch on one of those buttons ends the wait;
			// the base scene's Tutorial_Touched check is consulted only when no valid button
			// exists.
			while (true)
			{
				//ボタン
				if (euiButtonMng.instance.IsExistsValidButton())
				{
					if (euiButtonMng.instance.IsTouchedValidButton())
					{
						break;
					}
				}
				//orモンスターサーチ
				else if (base_mng != null && base_mng.Tutorial_Touched())
				{
					break;
				}

				yield return 0;
			}
		}
	}

	[Description(author = "Taro Yamada", desc = "カメラの移動終了を待つ")]
	public class WaitForCamera : Cmd
	{
		public WaitForCamera()
		{
		}

		public override IEnumerator Run(SceneCmd sceneCmd, MonoBehaviour mono)
		{
			while (true)
			{
				// earthUI.instance is read again every frame, and the loop polls it until the
				// camera mode change reports finished.
				var earth = earthUI.instance;
				if (earth.IsFinishChangeCameraMode())
				{
					break;
				}
				yield return 0;
			}
		}
	}

	[Description(author = "Taro Yamada", desc = "キャラクタの移動終了を待つ")]
	public class WaitForTravel : Cmd
	{
		public WaitForTravel()
		{
		}

		public override IEnumerator Run(SceneCmd sceneCmd, MonoBehaviour mono)
		{
			// The active user is taken once; with no active user the command ends at once,
			// otherwise it polls IsTravel each frame until travel stops.
			var nav = navMng.instance.GetActiveUser();
			if (nav != null)
			{
				while (true)
				{
					if (nav.IsTravel() == false) break;
					yield return 0;
				}
			}
		}
	}

	[Description(author = "Taro Yamada", desc = "ダンジョン探索終了を待つ")]
	public class WaitForEndOfDungeon : Cmd
	{
		public WaitForEndOfDungeon()
		{
		}

		public override IEnumerator Run(SceneCmd sceneCmd, MonoBehaviour mono)
		{
			while (true)
			{
				if (SubPartyMng.instance.isDungeon == false) break;
				yield return 0;
			}
		}
	}

	[Description(author = "Taro Yamada", desc = "キャラメイク画面が終了するのを待つ")]
	public class WaitForEndOfSceneCharaMake : Cmd
	{
		public WaitForEndOfSceneCharaMake()
		{
		}

		public override IEnumerator Run(SceneCmd sceneCmd, MonoBehaviour mono)
		{
			// The character-make scene is fetched once; if it isn't open the wait ends
			// immediately, otherwise the loop runs while this held reference compares non-null.
			var scene = nguiMng.instance.GetScene<euiCharaMake>();
			while (scene != null)
			{
				yield return 0;
			}
		}
	}

	[Description(author = "Taro Yamada", desc = "じゃらじゃらエフェクトが終了するまで待つ")]
	public class WaitForEndOfScatterEffect : Cmd
	{
		public WaitForEndOfScatterEffect()
		{
		}
		public override IEnumerator Run(SceneCmd sceneCmd, MonoBehaviour mono)
		{
			// Three phases run in order: wait for playingCount to reach 0 (skipped if the scatter
			// scene is absent), wait for the top menu scene to appear, then wait for its animation
			// to stop.
			var scene = nguiMng.instance.GetScene<euiScatterEffect>();
			if (scene != null)
			{
				while (scene.playingCount != 0)
				{
					yield return 0;
				}
			}

			// Real time is used, so the 10 s limit ignores time scale; if the top menu still isn't
			// open after that limit, topMenuUI stays null and the last loop is skipped.
			const float timeout = 10f;
			float startTime = Time.realtimeSinceStartup;

			euiTopMenu topMenuUI = nguiMng.instance.GetScene<euiTopMenu>();

			while (topMenuUI == null)
			{
				if (Time.realtimeSinceStartup - startTime > timeout) break;

				yield return null;

				topMenuUI = nguiMng.instance.GetScene<euiTopMenu>();
			}

			while (topMenuUI != null)
			{
				if (topMenuUI.IsPlayAnim() == false)
				{
					break;
				}
				yield return null;
			}
		}
	}

	[Description(author = "Taro Yamada", desc = "指定したオブジェクトのアイテムが1回タッチされるまで待つ")]
	public class WaitForGetItemOne : Cmd
	{

		/// <summary>
		/// Shared between Run and OnTouchObject: Run fills it with the child to wait on, and
		/// touches are matched against it.
		/// </summary>
		string childId;


		public WaitForGetItemOne(string objId, string itemId)
		{
			this.objId = objId;
			this.itemId = itemId;
		}

		private string objId { get { return GetString("objId", null); } set { SetValue("objId", value); } }
		private string itemId { get { return GetString("itemId", null); } set { SetValue("itemId", value); } }

		private bool touch;

		public override IEnumerator Run(SceneCmd sceneCmd, MonoBehaviour mono)
		{
			string id = objId;
			string itmId = itemId;
			// If objId has no map entry, nothing is shown and the touch restriction is left as it
			// was.
			objMap map = dbObjMap.instance.Get(id);
			if (map != null)
			{
				euiTutorialFinger tutoScene = nguiMng.instance.GetScene<euiTutorialFinger>();

				//まずは、キラキラが出てくるまで待つ
				const float timeout = 10f;
				float startTime = Time.realtimeSinceStartup;

				// Polls for up to 10 s of real time for the first child; on timeout childId stays
				// null and the item search below is skipped.
				while ((childId = map.GetTopChildId()) == null)
				{
					if (Time.realtimeSinceStartup - startTime > timeout) break;
					yield return 0;
				}
				if (childId != null)
				{
					bool loop = true;
					//キラキラを押したら、該当アイテムがタッチされるまで待つ
					while (loop)
					{
						// Scans touchChilds each frame for a child whose param_str1 equals itemId.
						// This loop has no timeout, and after a match it still yields one frame.
						// For example, with children A and B where only B's param_str1 matches,
						// childId becomes B.
						int maxCount = map.touchChilds.Count;
						int i = 0;
						while (i < maxCount)
						{
							string _childId = map.touchChilds[i];
							if (!string.IsNullOrEmpty(_childId))
							{
								objMap cMap = dbObjMap.instance.Get(_childId);
								if (cMap != null)
								{
									if (cMap.param_str1 == itmId)
									{
										childId = _childId;
										loop = false;
										break;
									}
								}
							}
							i += 1;
						}
						yield return 0;
					}
				}


				// With a child found, the finger points at it and earthUI.touchableObjectId is set
				// to its id. The command then waits for OnTouchObject to report that child and
				// clears the flag afterward.
				objMap child = dbObjMap.instance.Get(childId);
				if (child != null)
				{
					if (tutoScene != null)
					{
						tutoScene.DispPoint(child, false);
					}

					earthUI.instance.touchableObjectId = childId;
					while (true)
					{
						if (touch == true) break;
						yield return 0;
					}
					touch = false;
				}

				
				// This cleanup runs whether or not a child was found: the finger is hidden and the
				// touch restriction is cleared.
				if (tutoScene != null)
				{
					tutoScene.DispOff();
				}

				earthUI.instance.touchableObjectId = null;
			}
		}

		protected override void OnTouchObject(string objectId)
		{
			// Matches against the child id chosen in Run, not against objId.
			if (objectId.Equals(childId))
			{
				touch = true;
			}
		}
	}

	[Description(author = "Taro Yamada", desc = "指定したオブジェクトのアイテムが、全て回収されるまで待つ")]
	public class WaitForGetItemAll : Cmd
	{

		public WaitForGetItemAll(string objId)
		{
			this.objId = objId;
		}

		private string objId { get { return GetString("objId", null); } set { SetValue("objId", value); } }

		public override void Start(SceneCmd sceneCmd, MonoBehaviour mono)
		{
			base.Start(sceneCmd, mono);
			// Touch is restricted to the parent object id in Start, before Run begins polling.
			earthUI.instance.touchableObjectId = objId;
		}

		public override IEnumerator Run(SceneCmd sceneCmd, MonoBehaviour mono)
		{
			string id = objId;
			var map = dbObjMap.instance.Get(id);
			if (map != null)
			{
				//まずは、キラキラが出てくるまで待つ
				const float timeout = 10f;
				float startTime = Time.realtimeSinceStartup;

				// Uses the same 10 s real-time wait for the first child as WaitForGetItemOne;
				// after it, the command waits with no timeout until touchChilds is null or empty.
				while (map.GetTopChildId() == null)
				{
					if (Time.realtimeSinceStartup - startTime > timeout) break;
					yield return 0;
				}

				//オブジェクトがなくなる(もしくはタッチ出来ない状態になる)まで待つ

				while (map.touchChilds != null && map.touchChilds.Count > 0)
				{
					yield return 0;
				}
			}
		}
	}

	[Description(author = "Taro Yamada", desc = "地球上にあるアイテムまたは建物のキラキラがタッチされるまで待つ")]
	public class WaitForTouchKirakira : Cmd
	{

		public WaitForTouchKirakira()
		{
		}

		public override IEnumerator Run(SceneCmd sceneCmd, MonoBehaviour mono)
		{
			while (true)
			{
				if (touch == true) break;
				yield return 0;
			}
		}

		private bool touch;
		protected override void OnTouchObject(string objectId)
		{
			base.OnTouchObject(objectId);

			// Either of the two fixed ids ends the wait; other touches only reach the base
			// handler.
			if (objectId == "ITEM_KIRAKIRA" || objectId == "BUILD_KIRAKIRA")
			{
				touch = true;
			}
		}
	}

	[Description(author = "Taro Yamada", desc = "地球儀を左方向にスライドするのを待つ")]
	public class WaitForEarthSlideLeft : Cmd
	{
		public WaitForEarthSlideLeft(float slideScreen)
		{
			this.slideScreen = slideScreen;
		}
		private float slideScreen { get { return GetFloat("slideScreen", -1f); } set { SetValue("slideScreen", value); } }

		public override void Start(SceneCmd sceneCmd, MonoBehaviour mono)
		{
			base.Start(sceneCmd, mono);
			// Resetting here makes the distance count from this command's start, so drags made
			// earlier are not counted.
			earthUI.instance.ResetTouchScrollDistance();
		}

		public override IEnumerator Run(SceneCmd sceneCmd, MonoBehaviour mono)
		{
			var slideLen = slideScreen;
			while (true)
			{
				var dragLen = earthUI.instance.GetTouchScrollDistanceLeft();
				// Ends once the leftward scroll distance reaches slideScreen; e.g. with
				// slideScreen 0.5, a reading of 0.5 ends it. The unset default -1 ends it on the
				// first check.
				if (dragLen >= slideLen) break;
				yield return 0;
			}
		}
	}

	[Description(author = "Taro Yamada", desc = "地球儀を右方向にスライドするのを待つ")]
	public class WaitForEarthSlideRight : Cmd
	{
		public WaitForEarthSlideRight(float slideScreen)
		{
			this.slideScreen = slideScreen;
		}
		private float slideScreen { get { return GetFloat("slideScreen", -1f); } set { SetValue("slideScreen", value); } }
		public override void Start(SceneCmd sceneCmd, MonoBehaviour mono)
		{
			base.Start(sceneCmd, mono);
			// Uses the same reset and threshold as the left variant, but with the rightward
			// distance.
			earthUI.instance.ResetTouchScrollDistance();
		}

		public override IEnumerator Run(SceneCmd sceneCmd, MonoBehaviour mono)
		{
			var slideLen = slideScreen;
			while (true)
			{
				var dragLen = earthUI.instance.GetTouchScrollDistanceRight();
				if (dragLen >= slideLen) break;
				yield return 0;
			}
		}
	}

	[Description(author = "Taro Yamada", desc = "マップ拡縮バーのカーソルが、指定の位置より上に来るまで待つ(0-4)")]
	public class WaitForMapScaleBarOver : Cmd
	{
		public WaitForMapScaleBarOver(int scaleIdx)
		{
			this.scaleIdx = scaleIdx;
		}
		private int scaleIdx { get { return GetInt("scaleIdx", -1); } set { SetValue("scaleIdx", value); } }

		/// <summary>
		/// Set only from OnTouchObject; Run just waits for it.
		/// </summary>
		private bool finish;
		public override IEnumerator Run(SceneCmd sceneCmd, MonoBehaviour mono)
		{
			while (!finish)
			{
				yield return null;
			}
		}

		protected override void OnTouchObject(string objectId)
		{
			base.OnTouchObject(objectId);
			if (objectId == "MAPSCALEBAR_SLIDER")
			{
				int _scaleIdx = scaleIdx;
				var mapScaleBar = nguiMng.instance.GetScene<euiMapScaleBar>();
				// A slider index less than or equal to scaleIdx counts as reached. With scaleIdx
				// 2, a slider at index 1 or 2 is snapped to index 2 and the wait ends, while index
				// 3 keeps waiting.
				if (mapScaleBar != null && mapScaleBar.GetSliderScaleIdx() <= _scaleIdx)
				{
					mapScaleBar.SetSnapIndex(_scaleIdx);
					finish = true;
				}
			}
		}
	}

	[Description(author = "Taro Yamada", desc = "フェード(モザイク)処理が終わるまで待つ")]
	public class WaitForFade : Cmd
	{
		public WaitForFade()
		{
		}

		public override void Start(SceneCmd sceneCmd, MonoBehaviour mono)
		{
			base.Start(sceneCmd, mono);
			// Resets the scroll distance before polling, like the slide commands do.
			earthUI.instance.ResetTouchScrollDistance();
		}

		public override IEnumerator Run(SceneCmd sceneCmd, MonoBehaviour mono)
		{
			while (true)
			{
				// Polls nguiMng.IsFade each frame and finishes on the first frame it returns
				// false.
				bool isFade = nguiMng.instance.IsFade();
				if (isFade == false) break;
				yield return 0;
			}
		}
	}

	public class WaitForBattleWindow : Cmd
	{
		public WaitForBattleWindow()
		{
		}

		public override void Start(SceneCmd sceneCmd, MonoBehaviour mono)
		{
			base.Start(sceneCmd, mono);
			earthUI.instance.ResetTouchScrollDistance();
		}

		public override IEnumerator Run(SceneCmd sceneCmd, MonoBehaviour mono)
		{
			// Waits while the battle window scene is active; if it isn't active at start, the
			// command ends at once.
			while (nguiMng.instance.IsActiveScene<euiBattleWindow>())
			{
				yield return 0;
			}
		}
	}
}
