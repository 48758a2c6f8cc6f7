using System.Collections.Generic;
using Earth.Battle.LuaEvent;
using UnityEngine;

namespace Earth.BattleUI.ResultLuckBonusInternal
{
	/// <summary>
	/// 各メンバのラック情報を表す構造体。
	/// </summary>
	public struct MemberLuckInfo
	{
		/// <summary>
		/// ラック。
		/// </summary>
		public int luck;

		/// <summary>
		/// 人数ボーナスによって加算されたラック。
		/// </summary>
		public int additionalLuck;

		/// <summary>
		/// パーティの表示順。(1～)
		/// </summary>
		public int order;

		/// <summary>
		/// プレイヤー番号。
		/// </summary>
		public int playerNumber;

		/// <summary>
		/// レベル。
		/// </summary>
		public int level;

		/// <summary>
		/// キャラクターの顔画像。
		/// </summary>
		public Sprite faceSprite;

		/// <summary>
		/// キャラクター名。
		/// </summary>
		public string name;

		/// <summary>
		/// ジョブ名。
		/// </summary>
		public string jobName;

		/// <summary>
		/// ユーザーID。
		/// </summary>
		public string userid;

		/// <summary>
		/// 有効なプレイヤーであるかどうか。
		/// </summary>
		public bool isValid;

		/// <summary>
		/// [MemberLuckInfo] 型の新しいインスタンスを初期化します。
		/// </summary>
		/// <param name="member">パーティメンバー.</param>
		/// <param name="battleWork">バトル終了時の情報.</param>
		public MemberLuckInfo(Dictionary<string, object> member, Dictionary<string, object> battleWork)
		{
			this.name = member["name"] as string;
			this.jobName = member["jobName"] as string;
			this.faceSprite = member["faceSprite"] as Sprite;
			this.userid = member["userid"] as string;
			this.order = (int)member["order"];
			this.level = (int)member["level"];

			// The explicit casts throw if a key is missing or the boxed value is not an int; the
			// "as" casts above yield null instead.
			int startLuck = (int)member["luck"];
			int endLuck = (int)battleWork["luck"];
			this.luck = endLuck;
			// This is the luck gained during battle, for example a start of 10 and an end of 15
			// gives 5.
			this.additionalLuck = endLuck - startLuck;

			bool isOnline = GoalMemberInfo.IsOnline(this.order);
			bool isLocal = this.userid == dbUser.instance.GetUserCode(null);
			bool isOther = (!isLocal && !isOnline);

			// GetRawPlayerNumber is treated as zero-based, and adding one makes it match the
			// one-based icon numbering.
			this.playerNumber = isOther ? -1 : Earth.Battle.Multi.GetRawPlayerNumber(userid) + 1;
			// A member who is online or local but whose player number is not positive is still
			// treated as invalid.
			this.isValid = ((isOnline || isLocal) && this.playerNumber > 0);
		}

		/// <summary>
		/// 現在自身が有効であるかどうかを設定する。
		/// ただし、もともとinvalidだったものを有効になどで戻すことはできない。
		/// </summary>
		/// <param name="isValid_"></param>
		public void SetValid(bool isValid_)
		{
			// This can only clear validity and never restore it, because an invalid member stays
			// invalid.
			if (!isValid) return;

			this.isValid = isValid_;
		}
	}
}
