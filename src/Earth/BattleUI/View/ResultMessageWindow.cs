/*
 * Shows the queued battle-result messages about acquired job skills one at a time in a window that
 * opens and closes with animations. AddShowMessage builds a ShowMessage from a text template and
 * queues it. StartShowMessage runs DoShowMessage on a CoroutineRunner. That coroutine dequeues
 * each message, starts its typing display and yields every frame until the message's Update
 * reports it is done. The queue, the runner and the coroutine index are all created lazily and
 * reset when the window closes or the queue drains. Callers can use these to poll HasMessage and
 * IsShowMessage.
 */
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.Extentions;
using Earth.Util;
using Earth.Util.Extentions;
using Earth.PartyUI.View;

namespace Earth.BattleUI.View
{
	/// <summary>
	/// バトルリザルト処理中メッセージ表示ウィンドウ.
	/// </summary>
	public class ResultMessageWindow : BaseUIView
	{
		/// <summary>
		/// 表示対象ウィンドウのパス.
		/// </summary>
		private const string Path_UIRoot = "Offset/Job_Skill_Window";
		/// <summary>
		/// メッセージの表示時間.
		/// </summary>
		private const float MessageShowSeconds = 3.0f;

		/// <summary>
		/// 表示するメッセージ情報.
		/// </summary>
		private sealed class ShowMessage
		{
			/// <summary>
			/// テンプレートのメッセージID.
			/// </summary>
			private const string TemplateMsgId = "SYS_BTL_RESULT_GET_JOBSKILL";

			/// <summary>
			/// メッセージ情報.
			/// </summary>
			private msgInfo msgInfo;

			/// <summary>
			/// メッセージ表示するラベル.
			/// </summary>
			private EarthUILabel messageLabel;

			/// <summary>
			/// 表示時間.
			/// </summary>
			private float showSeconds;

			/// <summary>
			/// 生成.
			/// </summary>
			public ShowMessage(string nameText_, string skillId_, int skillLv_, EarthUILabel messageLabel_, float showSeconds_)
			{
				// The template's placeholders "name", "skillid" and "lv" are all filled before the
				// label is set.
				this.msgInfo = new msgInfo(ShowMessage.TemplateMsgId, eMsgKind.MSG);
				this.msgInfo.InsertMsg("name", nameText_, eMsgKind.SCRIPT);
				this.msgInfo.InsertMsg("skillid", skillId_);
				if(skillLv_ > 0)
				{
					// Skill level 3 gives " Lv3". Levels of 0 or below insert an empty string so
					// the "lv" placeholder is still filled.
					string lv_text = " " + "Lv" + skillLv_.ToString();	// @note 半角スペースを含める.
					this.msgInfo.InsertMsg("lv", lv_text, eMsgKind.SCRIPT);
				}
				else
				{
					// @note 念の為のフォロー.
					this.msgInfo.InsertMsg("lv", string.Empty, eMsgKind.SCRIPT);
				}
				this.showSeconds = showSeconds_;
				this.messageLabel = messageLabel_;
			}

			/// <summary>
			/// メッセージの表示を開始する.
			/// </summary>
			public void Show()
			{
				if(this.messageLabel == null)
				{
					return ;
				}
				
				this.msgInfo.SetLabel(this.messageLabel);
				
				// Typing mode is switched on here, and Update does not start counting display time
				// until the label clears isTyping.
				this.messageLabel.isTyping = true;
				this.messageLabel.enabled = true;
			}

			/// <summary>
			/// 更新.
			/// </summary>
			/// <returns> 更新継続の場合はtrue. </returns>
			public bool Update()
			{
				// Returning false ends this message at once. Returning true keeps DoShowMessage
				// yielding frames.
				if(this.messageLabel == null)
				{
					return false;
				}
				
				if(!this.messageLabel.enabled)
				{
					// @note 念のための対応.
					return true;
				}
				
				if(this.messageLabel.isTyping)
				{
					// @note タイピング中は終了しない.
					return true;
				}
				
				// The countdown only runs after typing ends. With 3 seconds at 60 frames per
				// second, the message stays about 180 more frames.
				this.showSeconds -= Time.deltaTime;
				return this.showSeconds >= 0.0f;
			}
		}
		
		/// <summary>
		/// メッセージ表示処理を実行するコルーチン.
		/// </summary>
		private CoroutineRunner coroutineRunner;
		
		/// <summary>
		/// @ ウィンドウ内のメッセージ表示を行うラベル.
		/// </summary>
		private EarthUILabel messageLabel;
		
		/// <summary>
		/// @ メッセージキュー.
		/// </summary>
		private Queue<ShowMessage> showMessageQueue;

		/// <summary>
		/// @ 表示処理のコルーチンIndex.
		/// </summary>
		private int showMessageIndex = -1;

		/// <summary>
		/// @ 表示中のメッセージ.
		/// </summary>
		private ShowMessage currentShowMessage;


		#region BaseUIView implements members

		public ResultMessageWindow(euiLayoutBase layout_, Transform root_) : base(layout_, root_)
		{
			this.coroutineRunner = new CoroutineRunner();
			// The same label is passed to every queued ShowMessage, so messages replace each other
			// in one place.
			this.messageLabel = this.FindChildFromRoot<EarthUILabel>("Offset/Message_Label");

			uiUtil.InitAnim(this.root,
							null,
							new string[] { "idle_out", "open", "close", "idle" }
			);
			
			uiUtil.RegisterAnimCallBack(this.root, new EarthUIAnimator.CallBackAnimEvent(this.OnAnimEndAction));
			
			// @info 初期非表示.
			uiUtil.SetActive(this.root, false);
		}

		protected override string RootPath
		{
			get
			{
				return ResultMessageWindow.Path_UIRoot;
			}
		}
		
		protected override bool InitialActive
		{
			get
			{
				return false;
			}
		}

		/// <summary>
		/// The label is disabled on both open and close. OnAnimEndAction enables it again when the
		/// "open" animation ends.
		/// </summary>
		protected override void OnChangeActive(bool isActive)
		{
			uiUtil.PlayAnim(this.root, isActive ? "open" : "close");

			// @note SkillDetailInfoを参考に念の為初期化.
			this.messageLabel.SafeSetEnable(false);

			if(!isActive)
			{
				// Closing disposes the runner; AddShowMessage or StartShowMessage creates a new one
				// before the next start.
				this.coroutineRunner.DoFinalize();
				// This reset makes IsShowMessage false. The queue is left as it is, so HasMessage
				// stays true and a later StartShowMessage resumes with the messages not yet
				// dequeued.
				this.showMessageIndex = -1;
				this.coroutineRunner = null;				
			}
		}
		
		protected override void OnDispose()
		{
			this.coroutineRunner.DoFinalize();
			this.coroutineRunner = null;
		}

		#endregion

		/// <summary>
		/// アニメーション終了時の処理.
		/// </summary>
		private void OnAnimEndAction(GameObject sender, string tag)
		{
			if(tag == "open")
			{
				// @note Openアニメーション完了でメッセージ表記を有効にする.
				this.messageLabel.SafeSetEnable(true);
			}
		}

		/// <summary>
		/// @ 表示するメッセージを追加.
		/// </summary>
		public void AddShowMessage(string name, string skillId, int skillLv)
		{
			// A null queue means there are no pending messages, which is what HasMessage reports.
			if(this.showMessageQueue == null)
			{
				this.showMessageQueue = new Queue<ShowMessage>();
			}

			if(this.coroutineRunner == null)
			{
				this.coroutineRunner = new CoroutineRunner();
			}
			
			this.showMessageQueue.Enqueue(new ShowMessage(
				name,
				skillId,
				skillLv,
				this.messageLabel,
				ResultMessageWindow.MessageShowSeconds
			));
		}

		/// <summary>
		/// 追加されたメッセージの表示を開始する.
		/// </summary>
		public void StartShowMessage()
		{
			if(this.showMessageQueue == null)
			{
				return ;
			}

			// This check stops a second coroutine from starting while one is already running.
			if(this.IsShowMessage())
			{
				return ;
			}
			
			if(this.coroutineRunner == null)
			{
				this.coroutineRunner = new CoroutineRunner();
			}

			// The index written here is what IsShowMessage checks. DoShowMessage sets it back to
			// -1 when it finishes.
			this.coroutineRunner.DoExec(this.DoShowMessage(), out this.showMessageIndex);
		}

		/// <summary>
		/// 表示処理.
		/// </summary>
		private IEnumerator DoShowMessage()
		{
			while(this.showMessageQueue != null)
			{
				// Count is checked again on each pass, so messages added while others are showing
				// are still shown in this run.
				if(this.showMessageQueue.Count == 0)
				{
					break;
				}
				
				this.currentShowMessage = this.showMessageQueue.Dequeue();
				if(this.currentShowMessage != null)
				{
					// メッセージ表示開始.
					this.currentShowMessage.Show();
					while(this.currentShowMessage.Update())
					{
						yield return null;
					}
				}
				this.currentShowMessage = null;
			}

			// Clearing both fields makes HasMessage and IsShowMessage false, so a new batch can be
			// queued and started.
			this.showMessageQueue = null;
			this.showMessageIndex = -1;
		}

		public bool HasMessage()
		{
			return this.showMessageQueue != null;
		}

		/// <summary>
		/// 表示中かどうかを取得する.
		/// </summary>
		public bool IsShowMessage()
		{
			return this.showMessageIndex >= 0;
		}
	}
}
