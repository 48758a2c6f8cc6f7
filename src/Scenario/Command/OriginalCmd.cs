/*
 * Immediate scenario commands that switch globe and UI input on or off by writing flags on the
 * earthUI, nguiMng and euiButtonMng singletons and on the current BaseMng scene. Each command
 * overrides the Start or End of ImmediateCmd, which SceneCmd.RunCmd calls around the command's
 * step. Parameters are kept through SetValue and the GetString/GetBool readers rather than in
 * fields. The enable/disable pairs act on Start when disabling and on End when enabling.
 */
using UnityEngine;
using Scenario;

namespace Scenario.Command
{
	[DescriptionAttribute(author = "Taro Yamada", desc = "地球儀のスライドなどの操作/地球儀上のオブジェクトタッチ をOFF")]
	public class EarthCtrlOff : ImmediateCmd
	{
		public EarthCtrlOff()
		{
		}

		public override void Start(SceneCmd sceneCmd, MonoBehaviour mono)
		{
			base.Start(sceneCmd, mono);
			// Blocks both dragging the globe and touching objects on it; the UI is left alone.
			SingletonMonoBehaviour<earthUI>.instance.enableTouchMove = false;
			SingletonMonoBehaviour<earthUI>.instance.enableTouchObject = false;
		}
	}

	[DescriptionAttribute(author = "Taro Yamada", desc = "地球儀上のオブジェクトのタッチ制限ON. (UIには影響しません)")]
	public class EarthTouchableObjectOn : ImmediateCmd
	{
		public EarthTouchableObjectOn(string objId)
		{
			// Stored under the key "objId" through SetValue; the getter falls back to null when
			// the key is absent.
			this.objId = objId;
		}

		// 地球儀のオブジェクトID
		string objId
		{
			get{ return GetString("objId", null); }
			set{ SetValue("objId", value); }
		}



		public override void End(SceneCmd sceneCmd, MonoBehaviour mono)
		{
			base.End(sceneCmd, mono);
			string id = objId;
			// Only one object id is touchable at a time; a null objId here clears the limit
			// exactly as EarthTouchableObjectOff does.
			SingletonMonoBehaviour<earthUI>.instance.touchableObjectId = id;
		}
	}


	[DescriptionAttribute(author = "Taro Yamada", desc = "地球儀上のオブジェクトのタッチ制限OFF. (UIには影響しません)")]
	public class EarthTouchableObjectOff : ImmediateCmd
	{
		public EarthTouchableObjectOff()
		{
		}

		public override void Start(SceneCmd sceneCmd, MonoBehaviour mono)
		{
			base.Start(sceneCmd, mono);
			SingletonMonoBehaviour<earthUI>.instance.touchableObjectId = null;
		}
	}

	[DescriptionAttribute(author = "Jiro Tanaka", desc = "UIのタッチ有効,無効")]
	public class UITouchEnable : ImmediateCmd
	{
		public UITouchEnable(bool enabled)
		{
			this.enabled = enabled;
		}

		// UIタッチの有効、無効
		bool enabled
		{
			get{ return GetBool("enabled", false); }
			set{ SetValue("enabled", value); }
		}



		public override void Start(SceneCmd sceneCmd, MonoBehaviour mono)
		{
			base.Start(sceneCmd, mono);
			
			bool isEnable = enabled;
			// Each instance writes canTouch only once: false is applied at Start and true at End.
			// So UITouchEnable(false) locks the UI before the step, and UITouchEnable(true)
			// unlocks it only after the step finishes.
			if(false == isEnable) SingletonMonoBehaviour<nguiMng>.instance.canTouch = isEnable;
		}

		public override void End(SceneCmd sceneCmd, MonoBehaviour mono)
		{
			base.End(sceneCmd, mono);
			
			bool isEnable = enabled;
			if(true == isEnable)  SingletonMonoBehaviour<nguiMng>.instance.canTouch = isEnable;
		}
	}

	[DescriptionAttribute(author = "Jiro Tanaka", desc = "UIのボタン遷移の有効,無効")]
	public class UIButtonEnable : ImmediateCmd
	{
		public UIButtonEnable(bool enabled)
		{
			this.enabled = enabled;
		}
		
		// UIボタンの有効、無効
		bool enabled
		{
			get{ return GetBool("enabled", false); }
			set{ SetValue("enabled", value); }
		}
		
		
		
		public override void Start(SceneCmd sceneCmd, MonoBehaviour mono)
		{
			base.Start(sceneCmd, mono);

			bool isEnable = enabled;
			// Disabling stops button callbacks and marks the current BaseMng scene as not
			// touchable; when GetScene returns null, only the callback flag changes.
			if(false == isEnable)
			{
				euiButtonMng.instance.callbackEnabled = isEnable;
				BaseMng mng = SingletonMonoBehaviour<nguiMng>.instance.GetScene<BaseMng>();
				if (mng != null) {
					mng.Tutorial_DontTouch(true);
				}
			}
		}

		public override void End(SceneCmd sceneCmd, MonoBehaviour mono)
		{
			base.End(sceneCmd, mono);

			bool isEnable = enabled;
			if(true == isEnable)
			{
				euiButtonMng.instance.callbackEnabled = isEnable;
				BaseMng mng = SingletonMonoBehaviour<nguiMng>.instance.GetScene<BaseMng>();
				if (mng != null) {
					mng.Tutorial_DontTouch(false);
				}
			}
		}
	}


	[DescriptionAttribute(author = "Jiro Tanaka", desc = "ボタンの当たり判定ON/OFFを元に戻す(ValidButtonOnly の設定を切る)")]
	public class RevertValidButton : ImmediateCmd
	{
		public RevertValidButton()
		{
		}

		public override void End(SceneCmd sceneCmd, MonoBehaviour mono)
		{
			base.End(sceneCmd, mono);
			// Unlike UIButtonEnable, this always re-enables callbacks, then resets the scene's
			// tutorial state before clearing its don't-touch flag.
			euiButtonMng.instance.callbackEnabled = true;
			BaseMng mng = SingletonMonoBehaviour<nguiMng>.instance.GetScene<BaseMng>();
			if (mng != null) {
				mng.Tutorial_Reset();
				mng.Tutorial_DontTouch(false);
			}
		}
	}
}
