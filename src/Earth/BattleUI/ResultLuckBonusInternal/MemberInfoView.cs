/*
 * Builds one party member's slot on the luck-bonus result screen from a MemberLuckInfo. The
 * constructor finds three child transforms (luck balloon, character info and arrow) by adding "0"
 * and the member's order to fixed names. It then fills their labels and sprites and creates a
 * sprite helper for the player-number icon. The view starts hidden. OnChangeActive shows or hides
 * the balloon and info and plays an arrow animation chosen by the validity captured at
 * construction. OnDispose releases the icon helper.
 */
using System.Text;
using Earth.BattleUI.ResultLuckBonusInternal;
using Earth.PartyUI.View;
using Earth.SpriteUtil;
using UnityEngine;

namespace Earth.BattleUI.ResultLuckBonusInternal
{
	/// <summary>
	/// 結果画面時にパーティメンバーのラック情報（倍率）を表示するビュー。
	/// </summary>
	public sealed class MemberInfoView : BaseUIView
	{
		private const string PlayerIconFormat = "bt_ope_icon{0:00}";
		private const string PlayerNpcIcon = "bt_ope_icon05";

		private Transform luckInfoRootTrans;
		private Transform playerInfoRootTrans;
		private Transform arrowRootTrans;
		private SpriteUseHelper playerNumIcon;
		private bool useValidArrow = true;

		/// <summary>
		/// [MemberInfoView]型の新しいインスタンスを初期化します。
		/// </summary>
		/// <param name="layout">ViewTree.</param>
		/// <param name="root">描画先ルート.</param>
		/// <param name="info">パーティメンバ情報.</param>
		public MemberInfoView(euiLayoutBase layout, Transform root, MemberLuckInfo info) : base(layout, root)
		{
			StringBuilder path = new StringBuilder();

			GetPathFromMemberOrder(info.order, path, "Balloon_Luck/Baloon_Set");
			luckInfoRootTrans = FindChildFromRoot(path.ToString());
			uiUtil.SetActive(luckInfoRootTrans, "Baloon_Img", info.isValid);
			// The label name is built the same way as the paths. For example, order 3 gives
			// "Luck03_Label".
			string labelPath = "Luck0" + info.order + "_Label";
			uiUtil.SetActive(luckInfoRootTrans, labelPath, info.isValid);
			uiUtil.SetLabelNum(luckInfoRootTrans, "Baloon_Img/Luck_Num", info.luck);

			GetPathFromMemberOrder(info.order, path, "Chara_Set/Chara_Info");
			playerInfoRootTrans = FindChildFromRoot(path.ToString());
			uiUtil.SetSprite(playerInfoRootTrans, "Pr_Chara/Face_Img", info.faceSprite, true);
			uiUtil.SetLabelText(playerInfoRootTrans, "Pr_Chara/Name Label", info.name);
			// A playerNumber of 2 formats as "bt_ope_icon02". Zero or negative numbers (-1 for
			// other members) use the NPC icon.
			playerNumIcon = new SpriteUseHelper(playerInfoRootTrans, "Support_Mark",
					info.playerNumber > 0 ? string.Format(PlayerIconFormat, info.playerNumber) : PlayerNpcIcon,
					layout.loadPriority, true);
			uiUtil.SetLabelMsg(playerInfoRootTrans, "St_LV_Offset/Job_Label", info.jobName);
			uiUtil.SetActive(playerInfoRootTrans, "St_LV_Offset/Job_Label", true);
			uiUtil.SetLabelNum(playerInfoRootTrans, "St_LV_Offset/Num_Label", info.level);

			GetPathFromMemberOrder(info.order, path, "Luck_Arrow_Set/Luck_Arrow");
			arrowRootTrans = FindChildFromRoot(path.ToString());
			uiUtil.InitAnim(arrowRootTrans, null, "open", "close", "idle_out", "idle", "idle2", "idle3");

			// Kept because OnChangeActive runs later and needs it to pick the arrow animation.
			this.useValidArrow = info.isValid;
		}

		/// <summary>
		/// ルートのパスを取得します。
		/// </summary>
		protected override string RootPath
		{
			get { return "Offset"; }
		}

		/// <summary>
		/// 初期状態で表示するかどうかを取得します。
		/// </summary>
		protected override bool InitialActive
		{
			get { return false; }
		}

		/// <summary>
		/// 表示状態に変化があったときの処理
		/// </summary>
		protected override void OnChangeActive(bool isActive)
		{
			uiUtil.SetActive(luckInfoRootTrans, isActive);
			uiUtil.SetActive(playerInfoRootTrans, isActive);

			// Active and valid plays "idle", active and invalid plays "idle3", and inactive plays
			// "close".
			uiUtil.PlayAnim(arrowRootTrans, isActive ? this.useValidArrow ? "idle" : "idle3" : "close");
		}

		/// <summary>
		/// ViewTree破棄時の処理。
		/// </summary>
		protected override void OnDispose()
		{
			if (playerNumIcon != null)
			{
				playerNumIcon.Dispose();
				// Nulling the field makes a repeated OnDispose skip the second Dispose.
				playerNumIcon = null;
			}
		}

		private void GetPathFromMemberOrder(int order, StringBuilder path, params string[] prefiexes)
		{
			// Resetting the length lets one builder be reused across calls. Each prefix gets '0'
			// plus order, so order 2 turns "Chara_Set/Chara_Info" into "Chara_Set/Chara_Info02".
			path.Length = 0;
			for (int i = 0; i < prefiexes.Length; i++)
			{
				path.Append(prefiexes[i]).Append('0').Append(order);
			}
		}
	}
}
