/*
 * Defines tutorial commands for the conversation window, the tutorial finger and arrow, the globe
 * camera and globe touch input. Most are ImmediateCmd subclasses that act once in Start, or in End
 * for the ON switches. UnloadWnd and CloseWndAll also wait in Run until their window has finished
 * closing. PushWnd turns the typing sound effect on and CloseWndAll turns it off. The camera
 * commands pass targets, dolly, elevation and smoothing times to earthUI.
 */
using System.Collections;
using UnityEngine;

namespace Scenario.Command
{
	[Description(author = "Taro Yamada", desc = "会話ウィンドウを表示.")]
	public class PushWnd : ImmediateCmd
	{
		public PushWnd(euiMsgCommand command, euiMsgParam param)
		{
			this.command = command;
			this.param = param;
		}

		/// <summary>
		/// Unset values fall back to euiMsgCommand.Open and a null param.
		/// </summary>
		private euiMsgCommand command { get { return GetValue<euiMsgCommand>("command", euiMsgCommand.Open); } set { SetValue("command", value); } }
		private euiMsgParam param { get { return GetValue<euiMsgParam>("param", null); } set { SetValue("param", value); } }

		public override void Start(SceneCmd sceneCmd, MonoBehaviour mono)
		{
			base.Start(sceneCmd, mono);
			// The typing sound flag is set before the window is requested; CloseWndAll clears it.
			SoundMng.instance.playTypingSE = true;
			Earth.MsgUI.RequestWindow(this.command, this.param);
		}
	}

	[Description(author = "Hanako Suzuki", desc = "会話ウィンドウをロード.")]
	public class LoadWnd : ImmediateCmd
	{
		public LoadWnd()
		{
		}

		public override void Start(SceneCmd sceneCmd, MonoBehaviour mono)
		{
			base.Start(sceneCmd, mono);
			Earth.MsgUI.Load();
		}
	}

	[Description(author = "Hanako Suzuki", desc = "会話ウィンドウをアンロード.")]
	public class UnloadWnd : Cmd
	{
		public UnloadWnd()
		{
		}

		public override IEnumerator Run(SceneCmd sceneCmd, MonoBehaviour mono)
		{
			// End is requested first, then the command waits while the message UI still reports
			// itself active.
			Earth.MsgUI.End();

			while (Earth.MsgUI.IsActive() == true)
			{
				yield return null;
			}
		}
	}

	[Description(author = "Taro Yamada", desc = "指をオブジェクトに設置する")]
	public class OpenWndFingerToObj : ImmediateCmd
	{
		public OpenWndFingerToObj(string objId)
		{
			this.objId = objId;
		}
		private string objId { get { return GetString("objId", null); } set { SetValue("objId", value); } }

		public override void Start(SceneCmd sceneCmd, MonoBehaviour mono)
		{
			base.Start(sceneCmd, mono);
			var _id = objId;

			// The finger scene is obtained through StartMissingScene; the finger is placed only if
			// both the scene and the object's map entry exist.
			euiTutorialFinger scene = nguiMng.instance.StartMissingScene<euiTutorialFinger>();
			if (scene != null)
			{
				objMap obj = dbObjMap.instance.Get(_id);
				if (obj != null)
				{
					scene.DispPoint(obj, false);
				}
			}
		}
	}

	[Description(author = "Taro Yamada", desc = "チュートリアルウィンドウを全部非表示. ウィンドウ/指が対象")]
	public class CloseWndAll : Cmd
	{
		public CloseWndAll()
		{
		}

		public override void Start(SceneCmd sceneCmd, MonoBehaviour mono)
		{
			base.Start(sceneCmd, mono);
			// Start hides the window and finger at once; Run then waits until the tutorial window
			// no longer reports itself displayed, and ends at once if that scene is absent.
			SoundMng.instance.playTypingSE = false;

			euiTutorial tutorialScene = nguiMng.instance.GetScene<euiTutorial>();
			if (tutorialScene != null)
			{
				tutorialScene.DispOffWindow();
			}
			nguiMng.instance.EndScene<euiTutorialFinger>();
		}

		public override IEnumerator Run(SceneCmd sceneCmd, MonoBehaviour mono)
		{
			euiTutorial tutorialScene = nguiMng.instance.GetScene<euiTutorial>();
			if (tutorialScene != null)
			{
				while (tutorialScene.IsDispWindow())
				{
					yield return null;
				}
			}
		}
	}

	[Description(author = "Taro Yamada", desc = "ウィンドウを非表示. 指は非表示にされないので注意")]
	public class CloseWnd : ImmediateCmd
	{
		public CloseWnd()
		{
		}

		public override void Start(SceneCmd sceneCmd, MonoBehaviour mono)
		{
			base.Start(sceneCmd, mono);
			euiTutorial tutorialScene = nguiMng.instance.GetScene<euiTutorial>();
			if (tutorialScene != null)
			{
				tutorialScene.DispOffWindow();
			}
		}
	}

	[Description(author = "Taro Yamada", desc = "指を非表示")]
	public class CloseWndFinger : ImmediateCmd
	{
		public CloseWndFinger(bool finger = true)
		{
			this.finger = finger;
		}
		/// <summary>
		/// The constructor defaults to true, but an instance with no stored value reads false and
		/// hides the arrow instead of the finger.
		/// </summary>
		private bool finger { get { return GetBool("finger", false); } set { SetValue("finger", value); } }

		public override void Start(SceneCmd sceneCmd, MonoBehaviour mono)
		{
			var _fin = finger;

			// True ends the finger scene; false leaves the finger alone and hides the tutorial
			// arrow only if that scene exists.
			if (_fin)
			{
				nguiMng.instance.EndScene<euiTutorialFinger>();
			}
			else
			{
				euiTutorialArrow arrowScene = nguiMng.instance.GetScene<euiTutorialArrow>();
				if (arrowScene != null)
				{
					arrowScene.DispOff();
				}
			}
		}
	}

	[Description(author = "Taro Yamada", desc = "「現在地」ボタンの挙動。カメラを主人公まで移動します。")]
	public class CameraMoveParabolaToAvatar : ImmediateCmd
	{
		public CameraMoveParabolaToAvatar(int dollyIdx, bool lookDown, bool warp)
		{
			this.dollyIdx = dollyIdx;
			this.lookDown = lookDown;
			this.warp = warp;
		}

		private int dollyIdx { get { return GetInt("dollyIdx", -1); } set { SetValue("dollyIdx", value); } }

		private bool lookDown { get { return GetBool("lookDown", false); } set { SetValue("lookDown", value); } }

		private bool warp { get { return GetBool("warp", false); } set { SetValue("warp", value); } }

		public override void Start(SceneCmd sceneCmd, MonoBehaviour mono)
		{
			base.Start(sceneCmd, mono);

			var _dollyIdx = dollyIdx;
			var _lookDown = lookDown;
			var _warp = warp;

			// Nothing happens without the map scale bar scene, not even the camera target change.
			euiMapScaleBar mapScaleBar = nguiMng.instance.GetScene<euiMapScaleBar>();
			if (null != mapScaleBar)
			{
				// デフォルトは、もどる
				navUtil.SetCameraTargetParty(1);

				// Starts from the current dolly, which is replaced by the dolly for slot dollyIdx
				// only when the slider value is at or below that slot's value.
				float cameraDolly = earthUI.instance.nowCameraDolly;

			    // 演出的に移動してみる
			    if (mapScaleBar.GetSliderValue() <= mapScaleBar.GetIdxValue(_dollyIdx))
			    {
			        cameraDolly = earthUI.instance.CameraDollyToDistance(
                        mapScaleBar.SliderValueToCurveDorryValue(
                            mapScaleBar.GetIdxValue(_dollyIdx)));
			    }

				// lookDown pins the starting elevation to 0; otherwise the current elevation is
				// kept.
				if (_lookDown)
				{
					earthUI.instance.setTarget_InitParabolaUpdateMode(
						cameraDolly, 0f);
				}
				else
				{
					earthUI.instance.setTarget_InitParabolaUpdateMode(
						cameraDolly, earthUI.instance.getElevation());
				}

				// 一度離れさせて、しかも、ほんのちょっとずらす(絶対的な高さを得るため)
				earthUI.instance.setTarget_Distance(
					earthUI.instance.CameraDollyToDistance(
						mapScaleBar.SliderValueToCurveDorryValue(
							mapScaleBar.GetIdxValue(1))));
				// The elevation target is then set to 0 whatever lookDown was.
				earthUI.instance.setTarget_Elevation(0f);

				// Warp additionally calls UpdateCamera once with positive infinity as its
				// argument.
				if (_warp)
				{
					earthUI.instance.UpdateCamera(float.PositiveInfinity);
				}
			}
		}
	}

	public class CameraMoveToNorth : ImmediateCmd
	{
		public CameraMoveToNorth()
		{
		}

		public override void Start(SceneCmd sceneCmd, MonoBehaviour mono)
		{
			base.Start(sceneCmd, mono);

			// Follow is cleared by passing null before the north-facing rotation target is set;
			// rotation smoothing is then 0.5.
			earthUI.instance.ForceStartTarget_Follow(null);

			earthUI.instance.setTarget_Rot(earthUI.instance.GetLookAtDirection(earthUI.Direction.NORTH));
			earthUI.instance.trackingState.SetCamRotSmoothTime(0.5f);
		}
	}

	[Description(author = "Taro Yamada", desc = "指定したオブジェクトに向かってカメラを移動する")]
	public class CameraMoveToObj : ImmediateCmd
	{
		public CameraMoveToObj(string objId, float dolly, float elevation)
		{
			this.objId = objId;
			this.dolly = dolly;
			this.elevation = elevation;
		}
		private string objId { get { return GetString("objId", null); } set { SetValue("objId", value); } }
		private float dolly { get { return GetFloat("dolly", -1f); } set { SetValue("dolly", value); } }
		private float elevation { get { return GetFloat("elevation", -1f); } set { SetValue("elevation", value); } }

		public override void Start(SceneCmd sceneCmd, MonoBehaviour mono)
		{
			base.Start(sceneCmd, mono);

			// Unset dolly and elevation read as -1 and are passed on as they are; an unknown objId
			// leaves the camera unchanged.
			var pos = dbObjMap.instance.Get(objId);
			var _dolly = dolly;
			var _elevation = elevation;

			if (pos != null)
			{
				earthUI.instance.setTarget(pos.pos, _dolly, _elevation, 0f);
				// Sets position smoothing to 8 and rotation smoothing to 0.1, the same values
				// CameraMoveToAvatarLookDown uses; that command also sets a smooth factor of 10.
				earthUI.instance.trackingState.SetCamSmoothTime(8f);
				earthUI.instance.trackingState.SetCamRotSmoothTime(0.1f);
			}
		}
	}

	[Description(author = "Taro Yamada", desc = "アバターにカメラを追従させる")]
	public class CameraMoveToAvatar : ImmediateCmd
	{
		public CameraMoveToAvatar()
		{
		}

		public override void Start(SceneCmd sceneCmd, MonoBehaviour mono)
		{
			base.Start(sceneCmd, mono);

			// Party index 1 is the one this command and the other avatar camera commands target.
			int p = 1;

			navUtil.SetCameraTargetParty(p);
		}
	}

	[Description(author = "Taro Yamada", desc = "アバターにカメラを追従させる(距離を変えず、真上から見下ろす)")]
	public class CameraMoveToAvatarLookDown : ImmediateCmd
	{
		public CameraMoveToAvatarLookDown()
		{
		}

		public override void Start(SceneCmd sceneCmd, MonoBehaviour mono)
		{
			base.Start(sceneCmd, mono);

			int p = 1;

			// Looks up party 1's object on the map; without an entry the command does nothing.
			var pos = dbObjMap.instance.Get(objMng.instance.GetObjectIDFromParty(p));
			if (pos == null)
			{
				return;
			}

			float cameraDolly = earthUI.instance.nowCameraDolly;
			// Keeps the current dolly and sets elevation 0 for the straight-down view.
			earthUI.instance.setTarget(pos.pos, cameraDolly, 0f, 0f);
			earthUI.instance.trackingState.SetCamSmoothTime(8f);
			earthUI.instance.trackingState.SetCamRotSmoothTime(0.1f);
			earthUI.instance.trackingState.SetCamSmoothFactor(10f);
		}
	}

	[Description(author = "Taro Yamada", desc = "地球儀のスライドなどの操作をON")]
	public class EarthSlideCtrlOn : ImmediateCmd
	{
		public EarthSlideCtrlOn()
		{
		}
		/// <summary>
		/// Enabling happens in End, whereas EarthSlideCtrlOff disables in Start; the object-touch
		/// and combined ON commands split their work the same way.
		/// </summary>
		public override void End(SceneCmd sceneCmd, MonoBehaviour mono)
		{
			base.End(sceneCmd, mono);
			earthUI.instance.enableTouchMove = true;
		}
	}

	[Description(author = "Taro Yamada", desc = "地球儀のスライドなどの操作をOFF")]
	public class EarthSlideCtrlOff : ImmediateCmd
	{
		public EarthSlideCtrlOff()
		{
		}
		public override void Start(SceneCmd sceneCmd, MonoBehaviour mono)
		{
			base.Start(sceneCmd, mono);
			earthUI.instance.enableTouchMove = false;
		}
	}

	[Description(author = "Taro Yamada", desc = "地球儀上のオブジェクトタッチをON")]
	public class EarthObjCtrlOn : ImmediateCmd
	{
		public EarthObjCtrlOn()
		{
		}
		public override void End(SceneCmd sceneCmd, MonoBehaviour mono)
		{
			base.End(sceneCmd, mono);
			earthUI.instance.enableTouchObject = true;
		}
	}

	[Description(author = "Taro Yamada", desc = "地球儀上のオブジェクトタッチをOFF")]
	public class EarthObjCtrlOff : ImmediateCmd
	{
		public EarthObjCtrlOff()
		{
		}
		public override void Start(SceneCmd sceneCmd, MonoBehaviour mono)
		{
			base.Start(sceneCmd, mono);
			earthUI.instance.enableTouchObject = false;
		}
	}

	[Description(author = "Taro Yamada", desc = "地球儀のスライドなどの操作/地球儀上のオブジェクトタッチ をON")]
	public class EarthCtrlOn : ImmediateCmd
	{
		public EarthCtrlOn()
		{
		}
		/// <summary>
		/// Turns on both slide and object touch in End, like the single ON commands.
		/// </summary>
		public override void End(SceneCmd sceneCmd, MonoBehaviour mono)
		{
			base.End(sceneCmd, mono);
			earthUI.instance.enableTouchMove = true;
			earthUI.instance.enableTouchObject = true;
		}
	}
}
