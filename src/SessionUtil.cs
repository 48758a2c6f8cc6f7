/*
 * Turns server replies into the client's data types and, for some commands, applies them directly
 * to shared game state. Most methods deserialize CommData.response with MiniJSON into nested
 * IDictionary and IList values. They then read each field through dbUtil getters that take a
 * default value. Shared helpers handle the shapes that repeat across commands: JsonToUniqueItem
 * for item entries, JsonToMember for player maps, PerthDropItem and PerthMissionReward for mission
 * rewards, PerthRoomInfo for rooms, and PerthInfoBody with CreateNoticeHtml for notices. The
 * multiplayer parsers first turn a hex string under data into bytes, pass them to
 * NetworkUtil.DecodeUsingKey_multi with the room password, and parse the UTF-8 result as a second
 * JSON document. Several methods write to singletons such as SessionMng, MultiPlayMng, Scene and
 * dbUser instead of, or as well as, returning data.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using MiniJSON;

/// <summary>
/// セッション用ユーティリティ
/// </summary>
public class SessionUtil
{
	/// <summary>
	/// 共通 Utility : JSON→commUniqueItem
	/// </summary>
	public static commUniqueItem JsonToUniqueItem(
		IDictionary map
	)
	{
		// Builds one item entry from a single map. Every idList, rewards and items array in this
		// class goes through here, so all parsed items share the same fields and defaults. The map
		// must not be null, because map.Contains is called on it directly.
		commUniqueItem comm = new commUniqueItem();

		comm.id = dbUtil.GetLong(map, "id", 0);
		comm.itemId = dbUtil.GetString(map, "itemId", null);
		comm.cnt = dbUtil.GetInt(map, "cnt", 0);
		// The server does not send this field, so every item parsed in one call gets the same
		// current time.
		comm.lastAvailableDt = dbUtil.GetLong(map, "lastAvailableDt", EarthUtil.NowUnixTime());	// サーバーから来ないので履歴ではなくアイテム毎の共通日時を設定する

        // skillOrbList is always created, even when the key is absent, so callers can loop over it
        // without a null check.
        comm.skillOrbList = new List<commUniqueSkillOrb>();
        if (map.Contains("skillOrbList"))
        {
            // The value is cast straight to IList and each element to IDictionary. A skillOrbList
            // that is not an array of objects therefore throws InvalidCastException, and no later
            // field of this item is read. Each orb keeps only its id and itemId.
            IList dic1 = (IList)map["skillOrbList"];

            foreach(IDictionary dic2 in dic1)
            {
                commUniqueSkillOrb comm_skillOrb;
                comm_skillOrb = new commUniqueSkillOrb();

                comm_skillOrb.id = dbUtil.GetLong(dic2, "id", 0);
                comm_skillOrb.itemId = dbUtil.GetString(dic2, "itemId", null);

                comm.skillOrbList.Add(comm_skillOrb);
            }
        }

        return comm;
	}

	public static void JsonToGeneralGetWorldId(CommData data)
	{
        // Writes the world URL into SessionMng.persistentData and returns nothing. The reply value
        // is used only when three checks all pass: the response is not empty, it holds a top-level
        // data map, and that map has a url key.
        if (!string.IsNullOrEmpty(data.response))
        {
            IDictionary dic = (IDictionary)Json.Deserialize(data.response);

            if (dic != null && dic.Contains("data"))
            {
                IDictionary dataDic = (IDictionary)dic["data"];

                if (dataDic != null && dataDic.Contains("url"))
                {
                    // The early return stops the fallback assignment below from overwriting the
                    // value just read.
                    SingletonMonoBehaviour<SessionMng>.instance.persistentData.url = dbUtil.GetString(dataDic, "url", null);
                    return;
                }
            }
        }

        // When the reply has no data.url, the world URL falls back to this fixed address.
        SingletonMonoBehaviour<SessionMng>.instance.persistentData.url = "http://w001.single.api.example";
	}

    /// コマンド : チケット取得
    public struct commTicketGet
    {
        /// <summary>
        /// The world and ticket fields stay null when the reply has no data map.
        /// </summary>
        public string world;
        public string ticket;
    }

	/// <summary>
	/// チケット取得 : JSON→commTicketGet
	/// </summary>
	public static commTicketGet JsonToTicketGet(CommData data)
	{
		// Parses the ticket reply and also stores the rv value on SessionMng. rv is written on
		// both branches, from the reply when data exists and 0 otherwise, so a value from an
		// earlier call never carries over.
		commTicketGet comm = new commTicketGet();

		// The result is used without a null check, so the response must deserialize to a JSON
		// object.
		IDictionary dic = (IDictionary)Json.Deserialize(data.response);
		if( dic.Contains("data") )
		{
			IDictionary dataDic = (IDictionary)dic["data"];
			comm.world = dbUtil.GetString(dataDic, "world", null);
			comm.ticket = dbUtil.GetString(dataDic, "ticket", null);
			// ミッションリザルト用 RV値
			SingletonMonoBehaviour<SessionMng>.instance.m_rv = dbUtil.GetInt(dataDic, "rv", 0);
		}
		else
		{
			// Both fields are already null on a new struct. These writes only mirror the data
			// branch.
			comm.world = null;
			comm.ticket = null;
			// ミッションリザルト用 RV値
			SingletonMonoBehaviour<SessionMng>.instance.m_rv = 0;
		}

		return comm;
	}

    /// コマンド : セッション作成
    public struct commSessionCreate
    {
        /// <summary>
        /// The s, c and sd fields hold the reply's values under the same keys, unchanged.
        /// </summary>
        public string s;
        public string c;
        public string sd;
    }

	/// <summary>
	/// セッション作成 : JSON→commSessionCreate
	/// </summary>
	public static commSessionCreate JsonToSessionCreate(CommData data)
	{
		// Unlike the ticket parser, this one reads its keys from the top level of the reply, not
		// from a data map. Every field stays null when the reply does not parse into a map.
		commSessionCreate comm = new commSessionCreate();

		IDictionary dic = (IDictionary)Json.Deserialize(data.response);
		if( dic != null )
		{
			comm.s = dbUtil.GetString(dic, "s", null);
			comm.c = dbUtil.GetString(dic, "c", null);
			comm.sd = dbUtil.GetString(dic, "sd", null);
		}

		return comm;
	}

    /// <summary>
    /// Syncs the client clock by passing the reply's unix_time to EarthUtil.SetupTime. An empty or
    /// non-map reply leaves the clock alone. A map without unix_time still calls SetupTime, with
    /// the default 0.
    /// </summary>
    public static void JsonToCommonTime(CommData data) {
        if (!string.IsNullOrEmpty(data.response)) {
            IDictionary dic = (IDictionary)Json.Deserialize(data.response);

            if (dic != null) {
                long unix_time = dbUtil.GetLong(dic, "unix_time", 0);
                EarthUtil.SetupTime( unix_time );
            }
        }
    }

	/// <summary>
	/// 魔石：JSON→コメント
	/// </summary>
    public static commGemInfo JsonToUserVcDetail(CommData data)
    {
        // Reads the three coin totals from the summary map. Without summary, all three keep the
        // values a new commGemInfo starts with.
        commGemInfo comm = new commGemInfo();

        IDictionary dic = (IDictionary)Json.Deserialize(data.response);
        if (dic.Contains("summary"))
        {
            IDictionary dic2 = (IDictionary)dic["summary"];

            comm.hasCoins = dbUtil.GetInt(dic2, "hasCoins", 0);
            comm.hasPaidCoins = dbUtil.GetInt(dic2, "hasPaidCoins", 0);
            comm.hasFreeCoins = dbUtil.GetInt(dic2, "hasFreeCoins", 0);
        }

        return comm;
    }
    
    /// <summary>
    /// 購入チャージ情報：JSON→コメント
    /// </summary>
    public static commChargeInfo JsonToUserChargeInfo(CommData data)
    {
        // Reads the monthly charge total and the charge limit from the top level, then splits
        // birthYearMonth into year and month.
        commChargeInfo comm = new commChargeInfo();

        IDictionary dic = (IDictionary)Json.Deserialize(data.response);
        comm.chargeMoneyThisMonth = dbUtil.GetInt(dic, "chargeMoneyThisMonth", 0);
        comm.chargeLimit = dbUtil.GetInt(dic, "chargeLimit", 0);

        // Year and month are reset to 0 first. An absent, empty or malformed birthYearMonth
        // therefore leaves both at 0.
        comm.birthYear = 0;
        comm.birthMonth = 0;
        string yMStr = dbUtil.GetString(dic, "birthYearMonth", null);
        if (!string.IsNullOrEmpty(yMStr))
        {
            char[] delimiterChars = {'-'}; // ハイフンで区切る

            string[] texts = yMStr.Split(delimiterChars);
            // A value with more than one hyphen still uses only the first two parts. A value with
            // no hyphen gives a single part and is ignored, so both fields stay 0.
            if (texts.Length >= 2)
            {
                // A value like "1990-04" gives year 1990 and month 4. A part that does not parse
                // leaves that field at 0.
                int.TryParse(texts[0], out comm.birthYear);
                int.TryParse(texts[1], out comm.birthMonth);
            }
        }
        
        return comm;
    }

    /// <summary>
    /// チュートリアル報酬を受け取る
    /// </summary>
    public static List<commUniqueItem> JsonToUserGetTutorialReward(CommData data)
    {
        // Collects every rewards entry through JsonToUniqueItem. A null, empty or reward-less
        // reply gives an empty list, never null.
        List<commUniqueItem> comm = new List<commUniqueItem>();

        IDictionary dicRes = (IDictionary)Json.Deserialize(data.response);

        if (dicRes != null && dicRes.Count > 0 && dicRes.Contains("rewards"))
        {
            IList rewards = (IList)dicRes["rewards"];

            foreach (IDictionary dicRewards in rewards)
            {
                comm.Add(JsonToUniqueItem(dicRewards));
            }
        }

        return comm;
    }

    /// <summary>
    /// コマンド : スタミナ全回復 : JSON→スタミナ : 購入以外
    /// </summary>
    public static void JsonToUserRefillStamina(CommData data)
    {
        // Applies the refilled stamina and its refill time to the Scene. A missing key passes the
        // default 0 to SetStamina.
        IDictionary dic = (IDictionary)Json.Deserialize(data.response);

        if (dic != null)
        {
            Scene.instance.SetStamina(dbUtil.GetInt(dic, "stamina", 0), dbUtil.GetLong(dic, "lastRefillDt", 0));
        }
        
        // This runs even when the reply cannot be parsed, so the stamina request state is always
        // released.
        Scene.instance.DisableStaminaComm();
    }

    /// <summary>
    /// コマンド : スタミナ購入 : スタミナ最大
    /// </summary>
    public static void JsonToUserPurchaseStamina(CommData data)
    {
        // The reply is not read at all. The new stamina is worked out locally from the user's rank
        // record and inventory count.
        entityRank rank = dbUser.instance.GetRank();

        // Without a rank record nothing changes, and buyStamina is not set either.
        if (rank != null)
        {
            Earth.UI.buyStamina = true; // 購入のメーターアニメのみ
            // Stamina after purchase is the held count of that item plus the rank maximum. For
            // example, 2 held and a maximum of 50 gives 52. The refill time is reset to now.
            Scene.instance.SetStamina(dbUser.instance.CountItem("ITMG0006") + rank.staminaMax, EarthUtil.NowUnixTime());
        }
    }

    /// <summary>
    /// 状態チェック・ランクアップ : JSON→スタミナ
    /// </summary>
    public static void JsonToUserCheckRankup(CommData data)
    {
        // Handles the rank check reply in a fixed order: stamina maximum and value first, then
        // unique-item rewards, then the gem box move for gained ranks, then tracking events for
        // milestone ranks. An empty response returns here with no state changed.
        if (string.IsNullOrEmpty(data.response))
        {
            return;
        }

        IDictionary dicRes = (IDictionary)Json.Deserialize(data.response);

        if (dicRes != null && dicRes.Count > 0)
        {
            // With a missing key, beforeRank and afterRank both default to 0, so the rank loop
            // below checks nothing.
            int beforeRank = dbUtil.GetInt(dicRes, "beforeRank", 0);
            int afterRank = dbUtil.GetInt(dicRes, "afterRank", 0);
            int stamina = dbUtil.GetInt(dicRes, "stamina", 0);
            long lastRefillDt = dbUtil.GetLong(dicRes, "lastRefillDt", 0);

            // The maximum is set before the current stamina, so the new value is judged against
            // the rank reached.
            Scene.instance.SetStaminaMax(dbRank.instance.GetRank2(afterRank));
            Scene.instance.SetStamina(stamina, lastRefillDt);

            // 報酬処理
            if (dicRes.Contains("rewardInfo"))
            {
                // Rewards from every rewardInfo entry are gathered into one list before any of
                // them is stored.
                List<commUniqueItem> comm = new List<commUniqueItem>();

                IList rewardInfo = (IList)dicRes["rewardInfo"];
                foreach (IDictionary dicRewardInfo in rewardInfo)
                {
                    if (dicRewardInfo.Contains("rewards"))
                    {
                        IList rewards = (IList)dicRewardInfo["rewards"];

                        foreach (IDictionary dicRewards in rewards)
                        {
                            comm.Add(JsonToUniqueItem(dicRewards));
                        }
                    }
                }

                // 処理
                foreach (commUniqueItem c in comm)
                {
                    // Only unique items are added to local storage here.
                    if (c.isUnique)
                    {
                        SessionAPI.Util.AddLocalItemFromCommUniqueItemAny(c);
                    }
                }
            }

            // 魔石箱へ
            bool gemFlag = false;
            // Every rank gained is checked, from beforeRank+1 through afterRank. For example,
            // going from 3 to 6 checks ranks 4, 5 and 6. When afterRank is not above beforeRank,
            // nothing is checked.
            for (int i = beforeRank + 1; i <= afterRank; i++)
            {
                // A rank missing from dbRank is skipped, and the scan goes on with the next rank.
                entityRank rankInfo = dbRank.instance.GetRank2(i);

                if (rankInfo != null)
                {
                    // Every reward slot of the rank is scanned. One slot holding ITMG0002 is
                    // enough to set the flag, and empty slots are passed over.
                    for (int j = 0; j < rankInfo.reward_id.Length; j++)
                    {
                        if (!string.IsNullOrEmpty(rankInfo.reward_id[j]) && rankInfo.reward_id[j].Equals("ITMG0002"))
                        {
                            gemFlag = true;
                        }
                    }
                }
            }
            // The gem box move runs at most once, however many gained ranks list the item.
            if (gemFlag)
            {
                SingletonMonoBehaviour<SessionMng>.instance.MoveGemBox();
            }

            // ランクアップトラッキング
            if (beforeRank < 5 && 5 <= afterRank)
            {
                // Each milestone event is sent only when the jump crosses it. For example, going
                // from 3 to 12 sends both the 5 and 10 events, while going from 5 to 9 sends none.
                EarthUtil.partyTrackSendEvent(ePT_EVENT_NAME.level05);
            }
            if (beforeRank < 10 && 10 <= afterRank)
            {
                EarthUtil.partyTrackSendEvent(ePT_EVENT_NAME.level10);
            }
            if (beforeRank < 15 && 15 <= afterRank)
            {
                EarthUtil.partyTrackSendEvent(ePT_EVENT_NAME.level15);
            }
            if (beforeRank < 20 && 20 <= afterRank)
            {
                EarthUtil.partyTrackSendEvent(ePT_EVENT_NAME.level20);
            }
        }
    }

    /// <summary>
    /// コマンド : SQEXブリッジアカウント登録状況を取得する
    /// </summary> 
    public static commDALTALORBridgeRegist JsonToUserGetDALTALORBridgeAccStatus(CommData data)
    {
        // The result keeps its default fields when the request failed or the response is empty.
        // Only a parsed reply sets isGetReward.
        commDALTALORBridgeRegist comm = new commDALTALORBridgeRegist();

        // 通信失敗
        if (!data.IsSuccess())
        {
            return comm;
        }

        // 返却値がnull
        if (string.IsNullOrEmpty(data.response))
        {
            return comm;
        }
        
        // 解析
        IDictionary dic = (IDictionary)Json.Deserialize(data.response);
        // isRegist is always false here. Only isGetReward depends on the reply.
        comm.isRegist = false;
        // Only the integer 1 counts as received. A missing key counts as not received.
        comm.isGetReward = dbUtil.GetInt(dic, "reward", 0) == 1 ? true : false;
        
        return comm;
    }
    
    /// <summary>
    /// コマンド : SQEXブリッジアカウント報酬獲得
    /// </summary> 
    public static bool JsonToUserGetDALTALORBridgeAccReward(CommData data)
    {
        // 通信失敗
        if (!data.IsSuccess())
        {
            // Both guard returns report false, the same value as a reply whose dist is not 1.
            return false;
        }
        
        // 返却値がnull
        if (string.IsNullOrEmpty(data.response))
        {
            return false;
        }
        
        // 解析
        IDictionary dic = (IDictionary)Json.Deserialize(data.response);
        // Only a dist value of exactly 1 counts as success.
        return dbUtil.GetInt(dic, "dist", 0) == 1 ? true : false;
    }

    /// <summary>
    /// HOME画面情報
    /// </summary>
    public static commHome JsonToUserHome(CommData data)
    {
        // Fills the home screen data from up to three optional sections: mailbox, friend and
        // informationList. Each section that is absent leaves its field at the value a new
        // commHome starts with. The reply must deserialize to a map.
        commHome ret = new commHome();
		IDictionary jsonDic = (IDictionary)Json.Deserialize(data.response);

		if (jsonDic.Contains("mailbox"))
		{
			IDictionary postMasterDic = (IDictionary)jsonDic["mailbox"];
			
            // hasPresents is set only when existsNotReceived equals 1. Any other value, including
            // the missing-key default 0, gives false.
            ret.hasPresents = dbUtil.GetInt(postMasterDic, "existsNotReceived", 0) == 1 ? true : false;
		}

		if (jsonDic.Contains("friend"))
		{
			//フレンド申請一覧
			IDictionary appliedListDic = (IDictionary)jsonDic["friend"];
			// The friend section reuses the map-based applied-list parser. It must itself hold an
			// appliedList array for any members to appear, and members without a userCode are left
			// out.
			JsonToFriendAppliedList(appliedListDic, out ret.friends);
		}

		if (jsonDic.Contains("informationList"))
		{
			// お知らせ一覧
			IDictionary infoListDic = (IDictionary)jsonDic["informationList"];
			commNoticeList infoList;
			// The notice section goes through the same map-based parser as the notice list
			// command, so its sorting and HTML building match that command.
			JsonToInfoList(infoListDic, out infoList);
            ret.noticeList = infoList;
		}

        return ret;
    }

	/// <summary>
	/// ログイン時の処理実行:JSON→Comm
	/// </summary>
	public static List<entityIdVal> JsonToLoginDoExec(CommData data)
	{
		// Returns one id/value pair per stamped card, with cardId as the id and totalStampCnt as
		// the value. An empty, non-map or card-less reply gives an empty list.
		List<entityIdVal> comm = new List<entityIdVal>();

		if (!string.IsNullOrEmpty(data.response))
		{
			IDictionary dic = (IDictionary) Json.Deserialize(data.response);
			if(dic != null && dic.Contains("stampedCardList"))
			{
				IList list = (IList)dic["stampedCardList"];
				if(list != null)
				{
					foreach (IDictionary map in list)
					{
						entityIdVal id = new entityIdVal();
						id.id = dbUtil.GetString(map, "cardId", null);
						id.val = dbUtil.GetInt(map, "totalStampCnt", 0);
						// Cards without a cardId are dropped. A card with a stamp count of zero is
						// kept.
						if(!string.IsNullOrEmpty(id.id))
						{
							comm.Add(id);
						}
					}
				}
			}
		}

		return comm;
	}

	/// <summary>
	/// キャラクター名の重複確認:JSON→Bool
	/// </summary>
	public static bool JsonToCharacterCheckName(CommData data)
	{
		IDictionary dic = (IDictionary)Json.Deserialize(data.response);
		// Any code key in the reply means the name cannot be used, whatever the code's value.
		if(dic.Contains("code"))
		{
			return false;
		}
		else
		{
		    return true;
		}
	}

	/// <summary>
	/// キャラクター名の登録:JSON→Long
	/// </summary>
	public static long JsonToCharacterCreate(CommData data)
	{
		// Returns 0 when characterId is absent, the same value as an explicit 0 from the server.
		long retId = 0;

		IDictionary dic = (IDictionary)Json.Deserialize(data.response);
		if(dic.Contains("characterId"))
		{
			retId = dbUtil.GetLong(dic, "characterId", 0);
		}

		return retId;
	}

	/// <summary>
	/// キャラクター所有状況の取得:JSON→bool
	/// </summary>
	public static bool JsonToCharacterCheckCharacter(CommData data)
	{
		// The result is true only when isCharacterMake equals 1. Any other value, or a missing
		// key, gives false.
		IDictionary dic = (IDictionary)Json.Deserialize(data.response);
		return dbUtil.GetInt(dic, "isCharacterMake", 0) == 1 ? true : false;
	}

	/// <summary>
	/// Member情報
	/// </summary>
	static bool JsonToMember(IDictionary map, out commMember member)
	{
		// Parses one player map into commMember and reports whether the member is usable. The out
		// parameter is assigned first, so callers always receive an object, even when false is
		// returned.
		member = new commMember();

		/* map不正 */
		if(map == null)
		{
			return false;
		}

		// status is read first because the name branch below depends on it.
		member.status = dbUtil.GetByte(map, "status", 0);
		member.userCode = dbUtil.GetString(map, "userCode", null);
		member.characterId = dbUtil.GetInt(map, "characterId", 0);

		// A non-zero status replaces the name with the suspended-account label.
		if (member.status == 0)
		{
			member.name = dbUtil.GetString(map, "name", null);
		}
		else
		{
			member.name = "アカウント停止中";
		}

		member.classId = dbUtil.GetInt(map, "classId", 0);
		member.exp = dbUtil.GetInt(map, "exp", 0);
		member.level = dbUtil.GetInt(map, "level", 0);
		// Both arrays are indexed by eEQUIPMENT_SLOT. Slots missing from the reply keep default
		// entries, and null dress entries.
		member.equipments = new commEquip[(int)eEQUIPMENT_SLOT.NUM];
		member.dressup = new string[(int)eEQUIPMENT_SLOT.NUM];

		// dicEquipment is looked up by both slot loops below. Each key is checked with Contains
		// before it is read, so a slot missing from the reply is skipped.
		IDictionary dicEquipment = (IDictionary)Json.Deserialize(dbUtil.GetString(map, "equipment", null));

		// The order of this list does not decide where a value lands. The switch maps each key to
		// its slot index, so weapon always goes to eEQUIPMENT_SLOT.WEAPON.
		List<string> slotName = new List<string>();
		slotName.Add("weapon");
		slotName.Add("shield");
		slotName.Add("head");
		slotName.Add("upbody");
		slotName.Add("lowbody");
		slotName.Add("accessary1");
		slotName.Add("accessary2");

		// 各装備状態
		foreach( string slotKey in slotName )
		{
			// The equipment string is parsed as a second JSON document.
			if(!dicEquipment.Contains(slotKey))
				continue;

			// part picks the empty-item id used as the default, and slot picks the array index.
			// The two accessory keys share one part but fill separate slots.
			eEQUIPMENT_PART part = 0;
			eEQUIPMENT_SLOT slot = 0;
			switch(slotKey)
			{
			case "weapon"	: part = eEQUIPMENT_PART.WEAPON		; slot = eEQUIPMENT_SLOT.WEAPON		; break;
			case "shield"	: part = eEQUIPMENT_PART.SHIELD		; slot = eEQUIPMENT_SLOT.SHIELD		; break;
			case "head"		: part = eEQUIPMENT_PART.HEAD		; slot = eEQUIPMENT_SLOT.HEAD		; break;
			case "upbody"	: part = eEQUIPMENT_PART.UPBODY		; slot = eEQUIPMENT_SLOT.UPBODY		; break;
			case "lowbody"	: part = eEQUIPMENT_PART.LOWBODY	; slot = eEQUIPMENT_SLOT.LOWBODY	; break;
			case "accessary1"	: part = eEQUIPMENT_PART.ACCESSARY	; slot = eEQUIPMENT_SLOT.ACCESSARY1; break;
			case "accessary2"	: part = eEQUIPMENT_PART.ACCESSARY	; slot = eEQUIPMENT_SLOT.ACCESSARY2; break;
			}

			IDictionary map2 = (IDictionary)dicEquipment[slotKey];

			member.equipments[(int)slot].id = dbUtil.GetLong(map2, "id", 0);			
			// A missing itemId falls back to the empty item for that part, so the avatar always
			// has a value.
			member.equipments[(int)slot].itemId = dbUtil.GetString(map2, "itemId", Earth.Equip.GetNoneId(part));
			member.equipments[(int)slot].exp = dbUtil.GetInt(map2, "exp", 0);
			// The three skill-orb lists are created even when skillInfo is absent, so a parsed
			// slot never has null lists.
			member.equipments[(int)slot].skillOrbId = new List<long>();
			member.equipments[(int)slot].skillOrbItemId = new List<string>();
			member.equipments[(int)slot].skillOrbExp = new List<int>();
			if (map2.Contains("skillInfo"))
			{
				IList list = (IList)map2["skillInfo"];

				foreach (IDictionary map3 in list)
				{
					long id = dbUtil.GetLong(map3, "id", 0);
					// An id of 0 or less still adds a placeholder, so the three skill-orb lists
					// stay the same length and keep the server's positions.
					if (id > 0)
					{
						member.equipments[(int)slot].skillOrbId.Add(id);
						member.equipments[(int)slot].skillOrbItemId.Add(dbUtil.GetString(map3, "itemId", null));
						member.equipments[(int)slot].skillOrbExp.Add(dbUtil.GetInt(map3, "exp", 0));
					}
					else
					{
						member.equipments[(int)slot].skillOrbId.Add(0);
						member.equipments[(int)slot].skillOrbItemId.Add(null);
						member.equipments[(int)slot].skillOrbExp.Add(0);
					}
				}
			}
        }

		// The dress keys carry a v prefix and map onto the same slots as the equipment keys. They
		// fill dressup instead of equipments.
		slotName = new List<string>();
		slotName.Add("vWeapon");
		slotName.Add("vShield");
		slotName.Add("vHead");
		slotName.Add("vUpbody");
		slotName.Add("vLowbody");
		slotName.Add("vAccessary1");
		slotName.Add("vAccessary2");

		// ドレス
		foreach( string slotKey in slotName )
		{
			if(!dicEquipment.Contains(slotKey))
				continue;

			eEQUIPMENT_PART part = 0;
			eEQUIPMENT_SLOT slot = 0;
			switch(slotKey)
			{
			case "vWeapon"	: part = eEQUIPMENT_PART.WEAPON		; slot = eEQUIPMENT_SLOT.WEAPON		; break;
			case "vShield"	: part = eEQUIPMENT_PART.SHIELD		; slot = eEQUIPMENT_SLOT.SHIELD		; break;
			case "vHead"	: part = eEQUIPMENT_PART.HEAD		; slot = eEQUIPMENT_SLOT.HEAD		; break;
			case "vUpbody"	: part = eEQUIPMENT_PART.UPBODY		; slot = eEQUIPMENT_SLOT.UPBODY		; break;
			case "vLowbody"	: part = eEQUIPMENT_PART.LOWBODY	; slot = eEQUIPMENT_SLOT.LOWBODY	; break;
			case "vAccessary1"	: part = eEQUIPMENT_PART.ACCESSARY	; slot = eEQUIPMENT_SLOT.ACCESSARY1; break;
			case "vAccessary2"	: part = eEQUIPMENT_PART.ACCESSARY	; slot = eEQUIPMENT_SLOT.ACCESSARY2; break;
			}

			IDictionary map2 = (IDictionary)dicEquipment[slotKey];

			// Only the itemId is kept for a dress slot. A dress key that is present but has no
			// itemId gets the empty item for that part. That value is not null, so it still takes
			// the place of the equipped item in the avatar below.
			member.dressup[(int)slot] = dbUtil.GetString(map2, "itemId", Earth.Equip.GetNoneId(part));
		}
		
		// アバター	
		int sex 	= dbUtil.GetInt(map, "sex", 0);
		// A sex value of 1 selects the plb base model. Any other value, including the missing-key
		// default 0, selects plg.
		bool isMan 	= (sex == 1);
		// Each of the seven parts takes the dress item when dressup has one for that slot, and the
		// equipped item otherwise. Both go through Earth.Item.GetItemId, in slot order from weapon
		// to the second accessory. For example, a member with a dress head and no dress weapon
		// shows the dress head and the equipped weapon.
		member.avatarDesc = new AvatarBase.DESC(
			isMan ? "plb_0000" : "plg_0000",
			sex,
			dbUtil.GetInt(map, "skinColorType", 0),
			dbUtil.GetInt(map, "hairColorType", 0),
			dbUtil.GetInt(map, "decalColorType", 0),
			dbUtil.GetInt(map, "hair", 0), 
			dbUtil.GetInt(map, "face", 0),
			new string[]{
				(member.dressup[(int)eEQUIPMENT_SLOT.WEAPON		] != null) ? Earth.Item.GetItemId(member.dressup[(int)eEQUIPMENT_SLOT.WEAPON		]) : Earth.Item.GetItemId(member.equipments[(int)eEQUIPMENT_SLOT.WEAPON		].itemId),
				(member.dressup[(int)eEQUIPMENT_SLOT.SHIELD		] != null) ? Earth.Item.GetItemId(member.dressup[(int)eEQUIPMENT_SLOT.SHIELD		]) : Earth.Item.GetItemId(member.equipments[(int)eEQUIPMENT_SLOT.SHIELD		].itemId),
				(member.dressup[(int)eEQUIPMENT_SLOT.HEAD		] != null) ? Earth.Item.GetItemId(member.dressup[(int)eEQUIPMENT_SLOT.HEAD		]) : Earth.Item.GetItemId(member.equipments[(int)eEQUIPMENT_SLOT.HEAD		].itemId),
				(member.dressup[(int)eEQUIPMENT_SLOT.UPBODY		] != null) ? Earth.Item.GetItemId(member.dressup[(int)eEQUIPMENT_SLOT.UPBODY		]) : Earth.Item.GetItemId(member.equipments[(int)eEQUIPMENT_SLOT.UPBODY		].itemId),
				(member.dressup[(int)eEQUIPMENT_SLOT.LOWBODY		] != null) ? Earth.Item.GetItemId(member.dressup[(int)eEQUIPMENT_SLOT.LOWBODY		]) : Earth.Item.GetItemId(member.equipments[(int)eEQUIPMENT_SLOT.LOWBODY		].itemId),
				(member.dressup[(int)eEQUIPMENT_SLOT.ACCESSARY1	] != null) ? Earth.Item.GetItemId(member.dressup[(int)eEQUIPMENT_SLOT.ACCESSARY1]) : Earth.Item.GetItemId(member.equipments[(int)eEQUIPMENT_SLOT.ACCESSARY1].itemId),
				(member.dressup[(int)eEQUIPMENT_SLOT.ACCESSARY2	] != null) ? Earth.Item.GetItemId(member.dressup[(int)eEQUIPMENT_SLOT.ACCESSARY2]) : Earth.Item.GetItemId(member.equipments[(int)eEQUIPMENT_SLOT.ACCESSARY2].itemId),
			},
			false	// AVSを取る場合はtrue
		);

		// A member counts as valid only when it has a userCode. Callers drop members without one.
		if(!string.IsNullOrEmpty(member.userCode))
		{
			return true;
		}

		return false;
	}

	/// <summary>
	/// フレンド情報取得:JSON→Comm詳細
	/// </summary>
	public static bool JsonToFriendGetDetail(CommData data, ref commMember member)
	{
		// member is replaced only when a detail map exists, because JsonToMember writes its out
		// parameter. When detail is missing, the caller's value stays as passed. When detail
		// exists but has no userCode, member is still overwritten with the partial parse and false
		// is returned.
		IDictionary dicRes = (IDictionary)Json.Deserialize(data.response);
		if(dicRes.Contains("detail"))
		{
			IDictionary dic = (IDictionary)dicRes["detail"];
			if(JsonToMember(dic, out member))
			{
				return true;
			}
		}

		return false;
	}

	/// <summary>
	/// フレンド管理画面フレンド数情報:JSON→コメント
	/// </summary>
	public static commFriendInfo JsonToFriendGetFriendInfo(CommData data)
	{
		// Counts start at 0 and the list starts empty, so a reply without friendInfo still yields
		// a usable empty result.
		commFriendInfo comm = new commFriendInfo();
		
		comm.friendCnt = 0;
		comm.applyCnt = 0;
		comm.maxFriendCnt = 0;
		comm.friends = new List<commMember>();

		IDictionary dicRes = (IDictionary)Json.Deserialize(data.response);
		if(dicRes.Contains("friendInfo"))
		{
			IDictionary dic = (IDictionary)dicRes["friendInfo"];

			if(dic.Contains("friendStatus"))
			{
				IDictionary dic2 = (IDictionary)dic["friendStatus"];
				
				comm.friendCnt = dbUtil.GetInt(dic2, "friendCnt", 0);
				comm.applyCnt = dbUtil.GetInt(dic2, "applyCnt", 0);
				comm.maxFriendCnt = dbUtil.GetInt(dic2, "maxFriendCnt", 0);
			}

			if(dic.Contains("friendList"))
			{
				IList list = (IList)dic["friendList"];

				foreach (IDictionary map in list)
				{
					// The member fields sit under each entry's friendInfo, while regDt is read
					// from the entry itself.
					IDictionary map2 = (IDictionary)map["friendInfo"];
					commMember member;
					if(JsonToMember(map2, out member))
					{
						// regDt is set only after JsonToMember succeeds, since members that fail
						// are never added.
						member.regDt = dbUtil.GetLong(map, "regDt", 0);
						comm.friends.Add(member);
					}
				}
			}
		}

		return comm;
	}
	
	/// <summary>
	/// フレンド管理画面承認依頼一覧:JSON→コメント
	/// </summary>
	public static List<commMember> JsonToFriendApplyList(CommData data)
	{
		// Uses the same entry shape as the friend list, a friendInfo map plus an outer regDt.
		// Members without a userCode are left out.
		List<commMember> comm = new List<commMember>();

		IDictionary dicRes = (IDictionary)Json.Deserialize(data.response);

		if(dicRes.Contains("applyList"))
		{
			IList list = (IList)dicRes["applyList"];

			foreach (IDictionary map in list)
			{
				IDictionary map2 = (IDictionary)map["friendInfo"];
				commMember member;
				if(JsonToMember(map2, out member))
				{
					member.regDt = dbUtil.GetLong(map, "regDt", 0);
					comm.Add(member);
				}
			}
		}

		return comm;
	}

    /// <summary>
    /// フレンド管理画面フレンド申請一覧取得:JSON→コメント
    /// </summary> 
    public static List<commMember> JsonToFriendAppliedList(CommData data)
    {
        // Public wrapper that deserializes the reply and hands it to the map-based overload.
        // JsonToUserHome also uses that overload for its friend section.
        List<commMember> comm;
        IDictionary dicRes = (IDictionary)Json.Deserialize(data.response);
        JsonToFriendAppliedList(dicRes, out comm);

        return comm;
    }
    /// <summary>
    /// Always returns true. result is a new list even when appliedList is absent or every member
    /// fails to parse.
    /// </summary>
    private static bool JsonToFriendAppliedList(IDictionary dicRes, out List<commMember> result)
    {
        result = new List<commMember>();

        if (dicRes.Contains("appliedList"))
        {
            // Each entry must hold a friendInfo map. Its regDt sits on the outer entry, not on the
            // member map.
            IList list = (IList)dicRes["appliedList"];

            foreach (IDictionary map in list)
            {
                IDictionary map2 = (IDictionary)map["friendInfo"];
                commMember member;
                if (JsonToMember(map2, out member))
                {
                    member.regDt = dbUtil.GetLong(map, "regDt", 0);
                    result.Add(member);
                }
            }
        }

        return true;
    }

	/// <summary>
	/// フレンド申請承認:JSON→コメント
	/// </summary>
	public static commFriendAccept JsonToFriendAccept(CommData data)
	{
		// All three lists start empty. error and failure are filled in step, so index i of each
		// describes the same failed request.
		commFriendAccept comm = new commFriendAccept();

		comm.success = new List<string>();
		comm.failure = new List<string>();
		comm.error = new List<string>();

		IDictionary dicRes = (IDictionary)Json.Deserialize(data.response);

		if(dicRes.Contains("failure"))
		{
			IList list = (IList)dicRes["failure"];

			foreach (IDictionary map in list)
			{
				// A failure's status goes to error and its user code goes to failure.
				comm.error.Add(dbUtil.GetString(map, "status", null));
				comm.failure.Add(dbUtil.GetString(map, "userCode", null));
			}
		}

		if(dicRes.Contains("success"))
		{
			IList list = (IList)dicRes["success"];

			// The success entries are plain user code strings, not maps.
			foreach (string map in list)
			{
				comm.success.Add(map);
			}
		}

		return comm;
	}


	/// <summary>
	/// ゲームオーバー推奨アイテム：JSON→アイテムリスト
	/// </summary>
	public static List<infoItem2> JsonToInfoItem2List(CommData data)
	{
		// Each items entry becomes an infoItem2 built from itemId and itemCnt. A reply without
		// items gives an empty list.
		List<infoItem2> comm = new List<infoItem2>();

		IDictionary dicRes = (IDictionary)Json.Deserialize(data.response);

		if(dicRes.Contains("items"))
		{
			IList list = (IList)dicRes["items"];

			foreach (IDictionary map in list)
			{
				comm.Add(new infoItem2(dbUtil.GetString(map, "itemId", null), dbUtil.GetInt(map, "itemCnt", 0)));
			}
		}

		return comm;
	}

	/// <summary>
	/// 施設：JSON→コメント
	/// </summary>
	public static infoItem JsonToFieldGetFacilityItem(CommData data)
	{
		// Reads a single item from the top level of the reply. The reply's lastRefillDt is carried
		// into lastAvailableDt of the returned infoItem.
		IDictionary dic = (IDictionary)Json.Deserialize(data.response);
		string id = dbUtil.GetString(dic, "itemId", null);
		int cnt = dbUtil.GetInt(dic, "itemCnt", 0);
		long lastRefillDt = dbUtil.GetLong(dic, "lastRefillDt", 0);

		// The object initializer runs after the constructor, so lastAvailableDt is set on top of
		// whatever the constructor assigns.
		return new infoItem(id, cnt, null){ lastAvailableDt = lastRefillDt};
	}

	/// <summary>
	/// 施設：生産開始：JSON→コメント
	/// </summary>
	public static void JsonToFieldBeginFacility(CommData data)
	{	
		// The reply is not read. Instead this calls SetProduce(0) on the map object named by the
		// request's objectId parameter. Nothing happens when the request had no objectId or the
		// object is not found.
		if(data.param.ContainsKey("objectId"))
		{
			objMap map = dbObjMap.instance.Get((string)data.param["objectId"]);
			if(map != null)
			{
				map.SetProduce(0);
			}
		}
	}

	/// <summary>
	/// 探索：宝箱抽選
	/// </summary>
	public class commTreasure
	{
		public int rare;						// レア度
		public string treasureBox;				// 宝箱の色 red yellow blue silver gold から辺り無い場合は無し
		public string itemType;					// 報酬タイプ [厳密には宝箱内の処理で使用 魔石取得判定]
		public string itemId1;					// 報酬アイテムID				
		public int itemNum1;					// 報酬アイテム数

		public commTreasure()
		{

		}

		/// <summary>
		/// Writes the fields as JSON members without surrounding braces, which
		/// commDungeonBeginencounter adds when it nests a treasure. String values are inserted as
		/// they are, without escaping.
		/// </summary>
		public override string ToString()
		{
			StringBuilder sb = new StringBuilder();
			sb.Append("\"rare\":");
			sb.Append(rare.ToString());
			sb.Append(",");
			sb.Append("\"treasureBox\":\"");
			sb.Append(treasureBox);
			sb.Append("\"");
			sb.Append(",");
			sb.Append("\"itemType\":\"");
			sb.Append(itemType);
			sb.Append("\"");
			sb.Append(",");
			sb.Append("\"itemId1\":\"");
			sb.Append(itemId1);
			sb.Append("\"");
			sb.Append(",");
			sb.Append("\"itemNum1\":");
			sb.Append(itemNum1.ToString());

            return sb.ToString();
        }
    }

    /// <summary>
    /// 探索：ボス処理
    /// </summary>
    public static commTreasure JsonToExplorationCheckBossDrop(CommData data)
    {
        // Passes the whole top-level reply to JsonToExplorationTreasure, so the treasure fields
        // are read from the root, not from a nested key.
        IDictionary dic = (IDictionary)Json.Deserialize(data.response);
        return JsonToExplorationTreasure(dic);
    }

	/// <summary>
	/// 探索：フィールドサポートメンバー
	/// </summary>
	public static List<commMember> JsonToExplorationFieldGetSupportMemberList(CommData data)
	{
		// Each supportMemberList entry is a member map itself. The friend lists, by contrast, wrap
		// each member in friendInfo.
		List<commMember> comm = new List<commMember>();
		
		IDictionary dicRes = (IDictionary)Json.Deserialize(data.response);
		if(dicRes.Contains("supportMemberList"))
		{
			IList list = (IList)dicRes["supportMemberList"];
			foreach (IDictionary dic in list)
			{
				commMember member;
				if(JsonToMember(dic, out member))
				{
					comm.Add(member);
				}
			}
		}

		return comm;
	}

	/// <summary>
	/// Returns null for a null map so callers can pass a missing treasure straight through.
	/// Otherwise each field is read with its own default.
	/// </summary>
	public static commTreasure JsonToExplorationTreasure(IDictionary map)
	{
		if (map == null)
		{
			return null;
		}
	
		return new commTreasure()
		{
			rare = dbUtil.GetInt(map, "rare", 0),							
			treasureBox = dbUtil.GetString(map, "treasureBox", null),		
			itemType = dbUtil.GetString(map, "itemType", null),				
			itemId1 = dbUtil.GetString(map, "itemId1", null),				
			itemNum1 = dbUtil.GetInt(map, "itemNum1", 0),			
		};
	}

	/// <summary>
	/// 正解の場合だけドロップ有り
	/// </summary>
	static void PerthDropItem(IDictionary dicReward, ref commMissionItem dropItem)
	{
        // Only the first dropItem entry is used, because the method returns inside the loop.
        if (dicReward.Contains("dropItem"))
        {
            IList list = (IList)dicReward["dropItem"];
            foreach (IDictionary dic in list)
            {
                // encounterNo is set to 0 in both outcomes. The drop path never reads an encounter
                // number.
                dropItem.encounterNo = 0;
                dropItem.itemId = dbUtil.GetString(dic, "itemId", null);
                dropItem.itemCnt = dbUtil.GetInt(dic, "itemCnt", 0);
                dropItem.rare = dbUtil.GetInt(dic, "rare", 0);

                // ids is always a new list, so an earlier list on the caller's item is never added
                // to.
                dropItem.ids = new List<commUniqueItem>();
                if (dic.Contains("idList"))
                {
                    IList idList = (IList)dic["idList"];
                    foreach (IDictionary dic2 in idList)
                    {
                        dropItem.ids.Add(JsonToUniqueItem(dic2));
                    }
                }

                return;	// 厳密には場所が異なる
            }
        }

        // When there is no drop, the item is reset to an empty result rather than left unchanged.
        dropItem.encounterNo = 0;
        dropItem.itemId = null;
        dropItem.itemCnt = 0;

        dropItem.ids = new List<commUniqueItem>();
	}

	/// <summary>
	/// 仕様変更：戦闘開始 > 探索中：JSON→コメント
	/// </summary>
	public static long JsonToExplorationFieldStart(CommData data)
	{
		// Returns 0 when the response is empty or has no progressId.
		long progressId = 0;
		if(!string.IsNullOrEmpty(data.response))
		{
			IDictionary dic = (IDictionary)Json.Deserialize(data.response);
			// The reply may or may not be wrapped in data. Both forms are accepted.
			if(dic.Contains("data")) { dic = (IDictionary)dic["data"]; }
            if (dic.Contains("progressId"))
			{
				progressId = dbUtil.GetLong(dic, "progressId", 0);
			}
		}

		return progressId;
	}

	/// <summary>
	/// 仕様変更：エンカウント終了 > 探索中に：JSON→コメント
	/// </summary>
	public static commMissionItem JsonToExplorationFieldEndencounter(CommData data)
	{
		// A reply without reward returns a new commMissionItem that PerthDropItem never touched,
		// so its fields keep their initial values.
		IDictionary dicRes = (IDictionary)Json.Deserialize(data.response);
		commMissionItem dropItem = new commMissionItem();
	
		if (dicRes.Contains("reward"))
		{
			IDictionary dicReward = (IDictionary)dicRes["reward"];
			PerthDropItem(dicReward, ref dropItem);
		}

		return dropItem;
	}

	/// <summary>
	/// 仕様変更：ゴール報酬 > 探索中：JSON→コメント
	/// </summary>
	public static commMissionReward JsonToExplorationFieldGoal(CommData data)
	{
		// The reward lists are created only inside PerthMissionReward. A reply without reward
		// leaves them as a new commMissionReward holds them.
		commMissionReward missionReward = new commMissionReward();
		
		IDictionary dicRes = (IDictionary)Json.Deserialize(data.response);

		/* 報酬 */
		if (dicRes.Contains("reward"))
		{
			IDictionary dicReward = (IDictionary)dicRes["reward"];
			PerthMissionReward(dicReward, ref missionReward);
		}

		return missionReward;
	}
	
	/// <summary>
	/// ダンジョン：開始時処理：JSON→コメント
	/// </summary>
	public class commDungeonStart
	{
		/// <summary>
		/// progressId comes from the start reply. encounters has one entry per encounters element,
		/// in server order.
		/// </summary>
		public long progressId;
		public List<commDungeonBeginencounter> encounters;

		public commDungeonStart()
		{
			
		}
		
		/// <summary>
		/// The first encounter's opening brace is written before the loop, and each later encounter
		/// adds its own. For example, two encounters A and B give
		/// {"progressId":7,"encounters":[{A},{B}]}.
		/// </summary>
		public override string ToString()
		{
			StringBuilder sb = new StringBuilder();
			sb.Append("{\"progressId\":");
			sb.Append(progressId.ToString());
			sb.Append(",");
			sb.Append("\"encounters\":[{");
			// Each encounter is wrapped in braces and separated by commas. This needs encounters
			// to be set.
			for(int i=0; i<encounters.Count; i++)
			{
				if(i != 0)
				{
					sb.Append(",{");
				}
				sb.Append(encounters[i].ToString());
				sb.Append("}");
			}
			sb.Append("]}");

			return sb.ToString();
		}
	}

	public static commDungeonStart JsonToMissionDungeonStart(CommData data)
	{
		commDungeonStart comm = new commDungeonStart();

		// A reply that is already being handled yields an empty result, with encounters left null.
		if (!string.IsNullOrEmpty(data.response) && !data.handling)
		{
			// JSON
			IDictionary dic = (IDictionary)Json.Deserialize(data.response);
			if (dic != null)
			{
				// encounters is created whenever the reply is a map, even without an encounters
				// key. Only the skipped cases leave it null.
				comm.progressId = dbUtil.GetLong(dic, "progressId", 0);
				comm.encounters = new List<commDungeonBeginencounter>();

				if (dic.Contains("encounters"))
				{
					IList list = (IList)dic["encounters"];
					foreach (IDictionary map in list)
					{
						commDungeonBeginencounter item = new commDungeonBeginencounter();
						item.teamId = dbUtil.GetString(map, "teamId", null);
						if(map.Contains("treasure"))
						{
							// A treasure key with a null value also gives null, through the null
							// check in JsonToExplorationTreasure.
							item.treasure = JsonToExplorationTreasure( (IDictionary) map["treasure"]);
						}
						else
						{
							item.treasure = null;
						}
						comm.encounters.Add(item);
					}
				}
			}
		}

		return comm;
	}

	public static commMissionItem JsonToMissionDungeonEndencounter(CommData data)
	{
		// Dungeon encounter ends use the same reply shape as exploration, so this forwards to the
		// field parser.
		return JsonToExplorationFieldEndencounter(data);
	}

	public static commMissionReward JsonToMissionDungeonGoal(CommData data)
	{
		// Dungeon goals use the same reply shape as exploration, so this forwards to the field
		// goal parser.
		return JsonToExplorationFieldGoal(data);
	}


	/// <summary>
	/// マルチダンジョン：開始時処理：JSON→コメント
	/// </summary>
	public class commMultiDungeonStart
	{
		/// <summary>
		/// Each encounter keeps one entry per user. ToSingleData reduces them to one encounter list
		/// for the local user code.
		/// </summary>
		public long progressId;
		public List<commMultiDungeonBeginencounter> encounters;

		public commMultiDungeonStart()
		{
			
		}
		
		public override string ToString()
		{
			StringBuilder sb = new StringBuilder();
			sb.Append("{\"progressId\":");
			sb.Append(progressId.ToString());
			sb.Append(",");
			sb.Append("\"encounters\":[{");
			// Uses the same brace layout as commDungeonStart.ToString, with each element written
			// by commMultiDungeonBeginencounter.ToString.
			for(int i=0; i<encounters.Count; i++)
			{
				if(i != 0)
				{
					sb.Append(",{");
				}
				sb.Append(encounters[i].ToString());
				sb.Append("}");
			}
			sb.Append("]}");
			
			return sb.ToString();
		}

		/// <summary>
		/// This turns the multiplayer start into the single-player form as seen by the local user.
		/// </summary>
		public commDungeonStart ToSingleData()
		{
			commDungeonStart comm = new commDungeonStart();

			// progressId is copied unchanged, and each encounter keeps its position, so both lists
			// have the same length.
			comm.progressId = this.progressId;
			comm.encounters = new List<commDungeonBeginencounter>();

			for (int i=0; i<this.encounters.Count; ++i)
			{
				Dictionary<string, commDungeonBeginencounter> dic = this.encounters[i].userList;
				if (dic != null)
				{
					// The local user's entry is taken by its user code. The dictionary indexer
					// throws KeyNotFoundException if that code is absent.
					comm.encounters.Add(dic[dbUser.instance.GetUserCode()]);
				}
				else
				{
					// Encounters with no per-user list keep their team id and have no treasure.
					commDungeonBeginencounter encounter = new commDungeonBeginencounter();
					encounter.teamId = this.encounters[i].teamId;
					encounter.treasure = null;
					comm.encounters.Add(encounter);
				}
			}

			return comm;
		}
	}

	/// <summary>
	/// マルチダンジョン：エンカウント情報
	/// </summary>
	public class commMultiDungeonBeginencounter
	{
		/// <summary>
		/// teamId is shared by the whole encounter. userList maps each user code to that user's own
		/// encounter and treasure.
		/// </summary>
		public string teamId;
		public Dictionary<string, commDungeonBeginencounter> userList;

		public commMultiDungeonBeginencounter()
		{
			
		}

		/// <summary>
		/// For example, teamId T with users a and b gives
		/// "teamId":"T","userList":[{"userCode":"a",...},{"userCode":"b",...}], with no outer
		/// braces.
		/// </summary>
		public override string ToString()
		{
			StringBuilder sb = new StringBuilder();
			sb.Append("\"teamId\":\"");
			sb.Append(teamId);
			sb.Append("\"");
			if (userList != null)
			{
				// Each user entry is written as {"userCode":"...", ...}. A null key still gets an
				// empty pair of braces, so the count of entries stays right.
				sb.Append(",\"userList\":[{");
				int count = 0;
				foreach (string userCode in userList.Keys)
				{
					if (count != 0)
					{
						sb.Append(",{");
					}
					if (userCode != null)
					{
						sb.Append("\"userCode\":\"");
						sb.Append(userCode);
						sb.Append("\"");
						commDungeonBeginencounter encounter = userList[userCode];
						if (encounter != null)
						{
							sb.Append(",");
							sb.Append(encounter.ToString());
						}
					}
					sb.Append("}");
					count++;
				}
				sb.Append("]");
			}

			return sb.ToString();
		}
	}

	/// <summary>
	/// ダンジョン：エンカウント情報
	/// </summary>
	public class commDungeonBeginencounter
	{
		public string teamId;
		public commTreasure treasure;

		public commDungeonBeginencounter()
		{
			
		}

		/// <summary>
		/// The treasure is wrapped in braces here because commTreasure.ToString writes none of its
		/// own.
		/// </summary>
		public override string ToString()
		{
			StringBuilder sb = new StringBuilder();
			sb.Append("\"teamId\":\"");
			sb.Append(teamId);
			sb.Append("\"");
			if (treasure != null)
			{
				sb.Append(",");
				sb.Append("\"treasure\":");
				sb.Append("{");
				sb.Append(treasure.ToString());
				sb.Append("}");
			}

			return sb.ToString();
		}
	}

	public static commMultiDungeonStart JsonToExplorationMultiStart(CommData data)
	{
		// progressId and encounters are set only when the decoded JSON has a progressId. Otherwise
		// encounters stays null. An empty response skips decoding entirely.
		commMultiDungeonStart comm = new commMultiDungeonStart();

		if (!string.IsNullOrEmpty(data.response))
		{
			IDictionary dicRes = (IDictionary)Json.Deserialize(data.response);

			// Multiplayer replies carry a hex string under data. It is decoded with the room
			// password and then parsed as UTF-8 JSON.
			byte[] resData = NetworkUtil.DecodeUsingKey_multi(
				BytesConverter.FromHexString(dicRes["data"].ToString()),
				NetworkUtil.GetRoomPassword());
			IDictionary dic = (IDictionary)Json.Deserialize(System.Text.Encoding.UTF8.GetString(resData));
			if (dic.Contains("progressId"))
			{
				comm.progressId = dbUtil.GetLong(dic, "progressId", 0);
				comm.encounters = new List<commMultiDungeonBeginencounter>();
				
				if (dic.Contains("encounters"))
				{
					IList list = (IList)dic["encounters"];
					foreach (IDictionary map in list)
					{
						commMultiDungeonBeginencounter item = new commMultiDungeonBeginencounter();
						item.teamId = dbUtil.GetString(map, "teamId", null);

						if (map.Contains("userList"))
						{
							IList list2 = (IList)map["userList"];
							// A userList key always gives a new dictionary, even if every entry is
							// skipped. Without the key, userList stays null, and ToSingleData
							// treats that encounter as one with no treasure.
							item.userList = new Dictionary<string, commDungeonBeginencounter>();

							foreach (IDictionary map2 in list2)
							{
								string userCode = dbUtil.GetString(map2, "userCode", null);
								// Users without a code are left out. A duplicate code makes
								// Dictionary.Add throw ArgumentException.
								if (userCode != null)
								{
									commDungeonBeginencounter encounter = new commDungeonBeginencounter();
									encounter.teamId = dbUtil.GetString(map2, "teamId", null);

									if (map2.Contains("treasure"))
									{
										encounter.treasure = JsonToExplorationTreasure((IDictionary)map2["treasure"]);
									}
																	
									item.userList.Add(userCode, encounter);
								}
							}
						}
						comm.encounters.Add(item);
					}
				}
			}
		}
		
		return comm;
	}

	/// <summary>
	/// Decodes the reply the same way as the multiplayer start and returns the one encounter read
	/// from the decoded top level. treasure is null when the key is absent.
	/// </summary>
	public static commDungeonBeginencounter JsonToExplorationMultiBeginencounter2(CommData data)
	{
		commDungeonBeginencounter encounter = new commDungeonBeginencounter();

		IDictionary dicRes = (IDictionary)Json.Deserialize(data.response);

		byte[] resData = NetworkUtil.DecodeUsingKey_multi(
			BytesConverter.FromHexString(dicRes["data"].ToString()),
			NetworkUtil.GetRoomPassword());
		IDictionary dic = (IDictionary)Json.Deserialize(System.Text.Encoding.UTF8.GetString(resData));
		
		encounter.teamId = dbUtil.GetString(dic, "teamId", null);

		if (dic.Contains("treasure"))
		{
			encounter.treasure = JsonToExplorationTreasure((IDictionary)dic["treasure"]);
		}
		else
		{
			encounter.treasure = null;
		}

		return encounter;
	}

	/// <summary>
	/// Returns the decoded userList array as raw maps, without converting its entries, or null when
	/// it is absent.
	/// </summary>
	public static IList JsonToExplorationMultiBeginencounter(CommData data)
	{
		IDictionary dicRes = (IDictionary)Json.Deserialize(data.response);
		
		byte[] resData = NetworkUtil.DecodeUsingKey_multi(
			BytesConverter.FromHexString(dicRes["data"].ToString()),
			NetworkUtil.GetRoomPassword());
		IDictionary dic = (IDictionary)Json.Deserialize(System.Text.Encoding.UTF8.GetString(resData));

		if (dic.Contains("userList"))
		{
			return (IList)dic["userList"];
		}

		return null;
	}

	public static Dictionary<string, commMissionItem> JsonToExplorationMultiEndencounter(CommData data)
	{
		// Builds one commMissionItem per userRewardList entry. An entry without reward gets an
		// item PerthDropItem never filled.
		Dictionary<string, commMissionItem> dropItem = new Dictionary<string, commMissionItem>();

		IDictionary dicRes = (IDictionary)Json.Deserialize(data.response);

		byte[] resData = NetworkUtil.DecodeUsingKey_multi(
			BytesConverter.FromHexString(dicRes["data"].ToString()),
			NetworkUtil.GetRoomPassword());
		IDictionary dic = (IDictionary)Json.Deserialize(System.Text.Encoding.UTF8.GetString(resData));

		if (dic != null && dic.Contains("userRewardList"))
		{
			IList list = (IList)dic["userRewardList"];
			foreach (IDictionary dic2 in list)
			{
				string userCode = null;
				if (dic2.Contains("userCode"))
				{
					userCode = dbUtil.GetString(dic2, "userCode", null);
				}

				commMissionItem comm;
				comm = new commMissionItem();

				/* 正解の場合だけ有り */
				if (dic2.Contains("reward"))
				{
					IDictionary dicReward = (IDictionary)dic2["reward"];
					PerthDropItem(dicReward, ref comm);
				}

				// Each entry is keyed by userCode. A missing code means a null key, which makes
				// Dictionary.Add throw ArgumentNullException. A repeated code makes it throw
				// ArgumentException.
				dropItem.Add(userCode, comm);
			}
		}

		return dropItem;
	}
	
	public static Dictionary<string, commMissionReward> JsonToExplorationMultiGoal(
		CommData data)
	{
		// Uses the same decoding and per-user keying as the encounter end, with each reward parsed
		// by PerthMissionReward. That call may run MoveGemBox once for each user whose rewards
		// hold ITMG0002.
		Dictionary<string, commMissionReward> comm = new Dictionary<string, commMissionReward>();
		
		/* 報酬 */
		IDictionary dicRes = (IDictionary)Json.Deserialize(data.response);

		byte[] resData = NetworkUtil.DecodeUsingKey_multi(
			BytesConverter.FromHexString(dicRes["data"].ToString()),
			NetworkUtil.GetRoomPassword());
		IDictionary dic = (IDictionary)Json.Deserialize(System.Text.Encoding.UTF8.GetString(resData));
		
		if (dic.Contains("userRewardList"))
		{
			IList list = (IList)dic["userRewardList"];
			
			foreach (IDictionary dic2 in list)
			{
				string userCode = null;
				if (dic2.Contains("userCode"))
				{
					userCode = dbUtil.GetString(dic2, "userCode", null);
				}
				
				commMissionReward comm2;
				comm2 = new commMissionReward();
				
				if (dic2.Contains("reward"))
				{
					IDictionary dicReward = (IDictionary)dic2["reward"];
					
					PerthMissionReward(dicReward, ref comm2);
				}
				
				// The same keying rule applies here: each userCode must be non-null and distinct.
				comm.Add(userCode, comm2);
			}
		}

		return comm;
	}

	public static commMultiGorlGet JsonToExplorationMultiGetIncentive(CommData data)
	{
		// Reads a plain reply with no encoded data. Each section is optional, and a field stays as
		// a new commMultiGorlGet holds it when its key is absent.
		commMultiGorlGet comm = new commMultiGorlGet();

		IDictionary dic = (IDictionary)Json.Deserialize(data.response);
		if (dic.Contains("distList"))
		{
			// distList is stored as the raw IList, without conversion.
			comm.idList = (IList)dic["distList"];
		}
		if (dic.Contains("firstContactUserCodeList"))
		{
			IList firtList = (IList)dic["firstContactUserCodeList"];
			// The first-contact list stays null when the server sends an empty list.
			if (firtList.Count > 0)
			{
				comm.firstContactUser = new List<string>();
				
				for(int i = 0; i < firtList.Count; ++i)
				{
					// Each entry is cast to string, so firstContactUserCodeList must hold strings
					// or nulls.
					comm.firstContactUser.Add((string)firtList[i]);
				}
			}
		}
		if (dic.Contains("distItemCnt"))
		{
			comm.itemCnt = dbUtil.GetInt(dic, "distItemCnt", 0);
		}

		if (dic.Contains("luckyTreasureContentsList"))
		{
			IList lotList = (IList)dic["luckyTreasureContentsList"];
			if (lotList.Count > 0)
			{
				comm.luckyList = new List<commTreasure>();
				comm.luckyListIds = new List<IList>();
				foreach (IDictionary map in lotList)
				{
					// map is an element of a non-empty list here. Any non-null element gives a
					// non-null treasure.
					commTreasure treasure = JsonToExplorationTreasure(map);
					comm.luckyList.Add(treasure);
					
					// idList entries are added only when present, so luckyListIds can be shorter
					// than luckyList and positions may not match.
					if (map.Contains("idList"))
					{
						comm.luckyListIds.Add((IList)map["idList"]);
					}
				}
				
			}
		}
		
		return comm;
	}

	public static IList JsonToExplorationMultiMissionGiveup(CommData data)
	{
		// Returns the raw returnItemList from the plain reply, or null when it is absent.
		IDictionary dic = (IDictionary)Json.Deserialize(data.response);
		if (dic.Contains("returnItemList"))
		{
			return (IList)dic["returnItemList"];
		}

		return null;
	}

	public static string JsonToMultibattleCreateToken(CommData data)
	{
		// Stores the multibattle host and token on SessionMng, then returns the token it just
		// stored.
		IDictionary dic = (IDictionary)Json.Deserialize(data.response);

		SingletonMonoBehaviour<SessionMng>.instance.m_multiFQDN 		= dbUtil.GetString(dic, "multibattleWorld", null);
		SingletonMonoBehaviour<SessionMng>.instance.m_multiToken		= dbUtil.GetString(dic, "token", null);

		return SingletonMonoBehaviour<SessionMng>.instance.m_multiToken;
	}

	public static IList JsonToExplorationMultiSyncUser(CommData data)
	{
		// Returns the decoded userTokenList, or null when the decoded JSON has no such key.
		IDictionary dicRes = (IDictionary)Json.Deserialize(data.response);
		
		byte[] resData = NetworkUtil.DecodeUsingKey_multi(
            BytesConverter.FromHexString(dicRes["data"].ToString()),
			NetworkUtil.GetRoomPassword());
		IDictionary dic = (IDictionary)Json.Deserialize(System.Text.Encoding.UTF8.GetString(resData));

		if (dic.Contains("userTokenList"))
		{
			return (IList)dic["userTokenList"];
		}

		return null;
	}

	public static string JsonToMultibattleGetRoomKey(CommData data)
	{
		// Reads key from the plain, unencoded reply.
		IDictionary dic = (IDictionary)Json.Deserialize(data.response);

		return dbUtil.GetString(dic, "key", null);
	}

	/// <summary>
	/// Parses a reward map into five lists of commMissionItem. The five sections share one entry
	/// shape with a few differences: clear rewards use encounterNo 0, the completion and leader
	/// bonuses are single maps, and rare is forced to 0 in every section.
	/// </summary>
	static void PerthMissionReward(IDictionary dicReward, ref commMissionReward missionReward)
	{
		missionReward.rewardItems = new List<commMissionItem>();
		missionReward.dropItems = new List<commMissionItem>();
		// All five lists are created before parsing, so callers get empty lists rather than null
		// for missing sections.
		missionReward.missionTargetItems = new List<commMissionItem>();			// ミッション別報酬
		missionReward.missionTargetAllCompletedItem = new List<commMissionItem>();	//コンプリートボーナス
		missionReward.leaderBounus = new List<commMissionItem>();			// リーダー報酬

		// 演出のためのフラグ
		bool exstGem = false;

		/* 報酬:帰宅報酬 */
		if (dicReward.Contains("clearRewardItems"))
		{
			IList list = (IList)dicReward["clearRewardItems"];

			foreach (IDictionary dic in list)
			{
				commMissionItem comm;
				comm = new commMissionItem();

				// Clear rewards set encounterNo to 0 rather than reading it from the entry.
				comm.encounterNo = 0;
				comm.itemId = dbUtil.GetString(dic, "itemId", null);
				comm.itemCnt = dbUtil.GetInt(dic, "itemCnt", 0);
				// Rarity is always 0 for these rewards, whatever the server sends.
				comm.rare = 0;										// 固定
				comm.missionTargetId = dbUtil.GetString(dic, "missionTargetId", null);	// 有り得ない

				comm.ids = new List<commUniqueItem>();
				if (dic.Contains("idList"))
				{
					IList idList = (IList)dic["idList"];
					foreach (IDictionary dic2 in idList)
					{
						comm.ids.Add(JsonToUniqueItem(dic2));
					}
				}

				// Entries are added in server order, one per array element, including entries
				// whose itemId is missing.
				missionReward.rewardItems.Add(comm);

				// ひやかし魔石演出用
				if (!string.IsNullOrEmpty(comm.itemId) && comm.itemId.Equals("ITMG0002"))
				{
					exstGem = true;
				}
			}
		}

		/* 報酬:ドロップ報酬 */
		if (dicReward.Contains("dropItems"))
		{
			IList list = (IList)dicReward["dropItems"];

			foreach (IDictionary dic in list)
			{
				commMissionItem comm;
				comm = new commMissionItem();

				// Unlike clear rewards, drop entries read encounterNo from the entry.
				comm.encounterNo = dbUtil.GetInt(dic, "encounterNo", 0);
				comm.itemId = dbUtil.GetString(dic, "itemId", null);
				comm.itemCnt = dbUtil.GetInt(dic, "itemCnt", 0);
				comm.rare = 0;										// 固定
				comm.missionTargetId = dbUtil.GetString(dic, "missionTargetId", null);	// 有り得ない

				comm.ids = new List<commUniqueItem>();
				if (dic.Contains("idList"))
				{
					IList idList = (IList)dic["idList"];
					foreach (IDictionary dic2 in idList)
					{
						comm.ids.Add(JsonToUniqueItem(dic2));
					}
				}

				missionReward.dropItems.Add(comm);

				// ひやかし魔石演出用
				if (!string.IsNullOrEmpty(comm.itemId) && comm.itemId.Equals("ITMG0002"))
				{
					exstGem = true;
				}
			}
		}

		/* 報酬:ミッション別報酬 */
		if (dicReward.Contains("missionTargetItems"))
		{
			IList list = (IList)dicReward["missionTargetItems"];

			foreach (IDictionary dic in list)
			{
				commMissionItem comm;
				comm = new commMissionItem();

				comm.encounterNo = dbUtil.GetInt(dic, "encounterNo", 0);
				comm.itemId = dbUtil.GetString(dic, "itemId", null);
				comm.itemCnt = dbUtil.GetInt(dic, "itemCnt", 0);
				comm.rare = 0;										// 固定
				comm.missionTargetId = dbUtil.GetString(dic, "missionTargetId", null);

				comm.ids = new List<commUniqueItem>();
				if (dic.Contains("idList"))
				{
					IList idList = (IList)dic["idList"];
					foreach (IDictionary dic2 in idList)
					{
						comm.ids.Add(JsonToUniqueItem(dic2));
					}
				}

				missionReward.missionTargetItems.Add(comm);

				// ひやかし魔石演出用
				if (!string.IsNullOrEmpty(comm.itemId) && comm.itemId.Equals("ITMG0002"))
				{
					exstGem = true;
				}
			}
		}

		/* 報酬:コンプリートボーナス */
		if (dicReward.Contains("missionTargetAllCompletedItem"))
		{
			// The completion bonus and the leader bonus are single objects, not lists. Each adds
			// at most one entry.
			IDictionary dic = (IDictionary)dicReward["missionTargetAllCompletedItem"];
			// A null value under the key adds nothing, so the list stays empty.
			if (dic != null)
			{
				commMissionItem comm;
				comm = new commMissionItem();

				comm.encounterNo = dbUtil.GetInt(dic, "encounterNo", 0);
				comm.itemId = dbUtil.GetString(dic, "itemId", null);
				comm.itemCnt = dbUtil.GetInt(dic, "itemCnt", 0);
				comm.rare = 0;										// 固定
				comm.missionTargetId = dbUtil.GetString(dic, "missionTargetId", null);

				comm.ids = new List<commUniqueItem>();
				if (dic.Contains("idList"))
				{
					IList idList = (IList)dic["idList"];
					foreach (IDictionary dic2 in idList)
					{
						comm.ids.Add(JsonToUniqueItem(dic2));
					}
				}

				missionReward.missionTargetAllCompletedItem.Add(comm);

				// ひやかし魔石演出用
				if (!string.IsNullOrEmpty(comm.itemId) && comm.itemId.Equals("ITMG0002"))
				{
					exstGem = true;
				}
			}
		}

		/* 報酬:リーダーボーナス報酬 */
		if (dicReward.Contains("leaderBounus"))
		{
			IDictionary dic = (IDictionary)dicReward["leaderBounus"];
			if (dic != null)
			{
				commMissionItem comm;
				comm = new commMissionItem();
				
				comm.encounterNo = dbUtil.GetInt(dic, "encounterNo", 0);
				comm.itemId = dbUtil.GetString(dic, "itemId", null);
				comm.itemCnt = dbUtil.GetInt(dic, "itemCnt", 0);
				comm.rare = 0;										// 固定
				comm.missionTargetId = dbUtil.GetString(dic, "missionTargetId", null);
				
				comm.ids = new List<commUniqueItem>();
				if (dic.Contains("idList"))
				{
					IList idList = (IList)dic["idList"];
					foreach (IDictionary dic2 in idList)
					{
						comm.ids.Add(JsonToUniqueItem(dic2));
					}
				}
				
				missionReward.leaderBounus.Add(comm);
				
				// ひやかし魔石演出用
				if (!string.IsNullOrEmpty(comm.itemId) && comm.itemId.Equals("ITMG0002"))
				{
					exstGem = true;
				}
			}
		}

		/* 魔石箱へ */
		if (exstGem)
		{
			// The gem box move runs once, after every section has been checked.
			SingletonMonoBehaviour<SessionMng>.instance.MoveGemBox();
		}
	}
	
	/// <summary>
	/// ルーム作成:JSON→コメント
	/// </summary>
	public static string JsonToExplorationRoomCreateRoom(CommData data)
	{
		// Stores the room id, websocket URL and sub port on MultiPlayMng, then returns the room id
		// it just stored.
		IDictionary dicRes = (IDictionary)Json.Deserialize(data.response);
		byte[] resData = NetworkUtil.DecodeUsingKey_multi(
			BytesConverter.FromHexString(dicRes["data"].ToString()),
			NetworkUtil.GetRoomPassword());
		IDictionary dic = (IDictionary)Json.Deserialize(System.Text.Encoding.UTF8.GetString(resData));

		SingletonMonoBehaviour<MultiPlayMng>.instance.sRoomName				= dbUtil.GetString(dic, "roomId", null);
		SingletonMonoBehaviour<MultiPlayMng>.instance.sSocketUrl			= dbUtil.GetString(dic, "websocketUrl", null);
		SingletonMonoBehaviour<MultiPlayMng>.instance.sSocketSubPort = dbUtil.GetString(dic, "websocketSubPort", null);

		return SingletonMonoBehaviour<MultiPlayMng>.instance.sRoomName;
	}

	/// <summary>
	/// ルーム変更:JSON→コメント
	/// </summary>
	public static string JsonToExplorationRoomModifyRoom(CommData data)
	{
		IDictionary dicRes = (IDictionary)Json.Deserialize(data.response);
		byte[] resData = NetworkUtil.DecodeUsingKey_multi(
			BytesConverter.FromHexString(dicRes["data"].ToString()),
			NetworkUtil.GetRoomPassword());
		IDictionary dic = (IDictionary)Json.Deserialize(System.Text.Encoding.UTF8.GetString(resData));
		// Only en is read from the decoded modify reply.
		return dbUtil.GetString(dic, "en", null);
	}

	/// <summary>
	/// ルーム検索:JSON→コメント
	/// </summary>
	public static List<commRoomInfo> JsonToExplorationMultiSearchRoomList(CommData data)
	{
		List<commRoomInfo> roomList = new List<commRoomInfo>();
		
		// At most 7 rooms come from the rank list, and the whole result holds at most 10 rooms.
		// Each rank room taken lowers totalCount, so the random list fills what is left. For
		// example, 4 usable rank rooms leave room for 6 from roomList.
		int rankCount = 7;
		int randomCount = 3;
		int totalCount = rankCount + randomCount;

		// 重複チェック用
		List<string> roomIds = new List<string>();
		
		IDictionary dic = (IDictionary)Json.Deserialize(data.response);
		// The room lists may sit under data or at the top level of the reply.
		if (dic.Contains("data")) { dic = (IDictionary)dic["data"]; }
		
		//ランクリスト処理:7
		if (dic.Contains("roomRankList"))
		{
			IList list = (IList)dic["roomRankList"];
			// Only the first 7 entries of roomRankList are looked at. Entries that fail to parse,
			// or repeat a roomId, still use up one of those 7 positions.
			for (int i = 0; i < list.Count; ++i)
			{
				if (i >= rankCount)
				{
					break;
				}

				IDictionary map = (IDictionary)list[i];
				commRoomInfo comm;
				if (PerthRoomInfo(map, out comm))
				{
					// 挿入
					if (!roomIds.Contains(comm.roomId))
					{
						roomList.Add(comm);
						// Rank rooms record their id, so a later entry with the same id is
						// skipped.
						roomIds.Add(comm.roomId);
						totalCount--;
					}
				}
			}
		}
		
		//通常リスト処理:３＋(7-i):ランクリストが足りない分は増やします
		if (dic.Contains("roomList"))
		{
			IList list = (IList)dic["roomList"];

			// シャッフルする(軽い)
			int n = list.Count;
			// This shuffles the deserialized list in place, swapping each slot with a random
			// earlier or equal slot. The rooms picked below therefore differ from call to call.
			while (n > 1)
			{
				n--;
				// Random.Range with integer bounds excludes the upper bound, so k runs from 0
				// through n and the current slot may stay in place.
				int k = UnityEngine.Random.Range(0, n + 1);
				System.Object value = list[k];
				list[k] = list[n];
				list[n] = value;
			}

			for (int i = 0; i < list.Count; ++i)
			{
				// The loop stops once the combined limit of 10 is reached.
				if (totalCount <= 0)
				{
					break;
				}
				
				IDictionary map = (IDictionary)list[i];
				commRoomInfo comm;
				if (PerthRoomInfo(map, out comm))
				{
					// 挿入
					if (!roomIds.Contains(comm.roomId))
					{
						roomList.Add(comm);
						totalCount--;
					}
				}
			}
		}
		
		return roomList;
	}

	private static bool PerthRoomInfo(IDictionary map, out commRoomInfo comm)
	{
		// comm is always assigned. A null map therefore returns false together with an empty room.
		comm = new commRoomInfo();
		
		/* map不正 */
		if(map == null)
		{
			return false;
		}
		
		comm.roomId = dbUtil.GetString(map, "roomId", null);
		comm.socketUrl = dbUtil.GetString(map, "websocketUrl", null);
		comm.socketSubPort = dbUtil.GetString(map, "websocketSubPort", null);
        comm.objectId = dbUtil.GetString(map, "objectId", null);
		comm.index = dbUtil.GetInt(map, "index", 0);
		comm.keyword = dbUtil.GetString(map, "magicWord", null);
		// offer and target are stored as sent.
		comm.recruiting = dbUtil.GetInt(map, "offer", 0);	// 背反
		comm.target = dbUtil.GetInt(map, "target", 0);	// 背反
		comm.storyLeader = dbUtil.GetString(map, "userCode1", null);
		comm.partyCount = dbUtil.GetInt(map, "partyCount", 0);
		
		// マルチ実装 暫定対応
		comm.character = new List<commMember>();
		comm.foodID = new List<string>();
		// world is read before the member slots and does not depend on them.
		comm.world = dbUtil.GetString(map, "world", null);
		
		// The slot keys run from 1 through PARTY_MEMBER_MAX. foodID always ends up with that many
		// entries, with null for missing ones. character holds only the valid members, so its
		// positions need not match the slots.
		for (int i = 1; i <= GAMEDEFINE.PARTY_MEMBER_MAX; ++i)
		{
			if (map.Contains("character" + i))
			{
				IDictionary map2 = (IDictionary)map["character" + i];
				
				commMember member;
				if(JsonToMember(map2, out member))
				{
					comm.character.Add(member);
				}
			}
			
			string foodId = null;
			if (map.Contains("foodId" + i))
			{
				// The food value is cast to string directly, so each foodId key must hold a string
				// or null.
				foodId = (string)map["foodId" + i];
			}
			
			comm.foodID.Add(foodId);
		}
		
		// The result is true whenever the map is not null, even if fields are missing.
		return true;
	}

	/// <summary>
	/// Writes pubmodules and pubexponent into the caller's variables. It reads them from data when
	/// that key exists and from the top level otherwise. A missing key passes the null default, and
	/// that overwrites the caller's value.
	/// </summary>
	public static void JsonToPublicKey(CommData data, ref string publicKey, ref string exponent)
	{
		IDictionary dic = (IDictionary)Json.Deserialize(data.response);

		if (dic.Contains("data"))
		{
			dic = (IDictionary)dic["data"];
		}

		publicKey = dbUtil.GetString(dic, "pubmodules", null);
		exponent = dbUtil.GetString(dic, "pubexponent", null);
	}

	/// <summary>
	/// スタジオ情報
	/// </summary>
	public static List<commStudioProduct> JsonToStudioGetStudioInfo(CommData data)
	{
		// Puts waiting entries first, then completed entries, in one list. Only completed entries
		// read rare, and beginDt is stored as startDt.
		List<commStudioProduct> comm = new List<commStudioProduct>();
		
		IDictionary dicRes = (IDictionary)Json.Deserialize(data.response);
		
		if(dicRes.Contains("waitingList"))
		{
			IList list = (IList)dicRes["waitingList"];

			foreach (IDictionary map in list)
			{
				commStudioProduct studio;
				studio = new commStudioProduct();

				studio.seqno = dbUtil.GetLong(map, "seqno", 0);
				studio.productItemId = dbUtil.GetString(map, "productItemId", null);
				studio.productItemCnt = dbUtil.GetInt(map, "productItemCnt", 0);
				studio.status = dbUtil.GetString(map, "status", null);
				studio.regdt = dbUtil.GetLong(map, "regdt", 0);
				studio.requiredTime = dbUtil.GetLong(map, "requiredTime", 0);
				studio.startDt = dbUtil.GetLong(map, "beginDt", 0);

				comm.Add(studio);
			}
		}

		if(dicRes.Contains("completeList"))
		{
			IList list = (IList)dicRes["completeList"];
			
			foreach (IDictionary map in list)
			{
				commStudioProduct studio;
				studio = new commStudioProduct();

				studio.seqno = dbUtil.GetLong(map, "seqno", 0);
				studio.productItemId = dbUtil.GetString(map, "productItemId", null);
				studio.productItemCnt = dbUtil.GetInt(map, "productItemCnt", 0);
				studio.rare = dbUtil.GetInt(map, "rare", 0);
				studio.status = dbUtil.GetString(map, "status", null);
				studio.regdt = dbUtil.GetLong(map, "regdt", 0);
				studio.requiredTime = dbUtil.GetLong(map, "requiredTime", 0);
				studio.startDt = dbUtil.GetLong(map, "beginDt", 0);

				comm.Add(studio);
			}
		}
		
		return comm;
	}

	/// <summary>
	/// Applies the same entry parsing as JsonToStudioGetStudioInfo to each studio under its own
	/// top-level key.
	/// </summary>
	public static Dictionary<string, List<commStudioProduct>> JsonToStudioGetStudioInfos(CommData data)
	{
		Dictionary<string, List<commStudioProduct>> comm = new Dictionary<string, List<commStudioProduct>>();
		
		IDictionary dicRes = (IDictionary)Json.Deserialize(data.response);

		// Every top-level key is expected to map to a studio object. Keys whose value is not a map
		// are skipped.
		foreach (string key in dicRes.Keys)
		{
			// Only a null value is skipped. The cast requires every other value to be a map.
			IDictionary dic = (IDictionary)dicRes[key];
			if (dic != null)
			{
				List<commStudioProduct> studioList = new List<commStudioProduct>();
				
				if(dic.Contains("waitingList"))
				{
					IList list = (IList)dic["waitingList"];
					
					foreach (IDictionary map in list)
					{
						commStudioProduct studio;
						studio = new commStudioProduct();
						
						studio.seqno = dbUtil.GetLong(map, "seqno", 0);
						studio.productItemId = dbUtil.GetString(map, "productItemId", null);
						studio.productItemCnt = dbUtil.GetInt(map, "productItemCnt", 0);
						studio.status = dbUtil.GetString(map, "status", null);
						studio.regdt = dbUtil.GetLong(map, "regdt", 0);
						studio.requiredTime = dbUtil.GetLong(map, "requiredTime", 0);
						studio.startDt = dbUtil.GetLong(map, "beginDt", 0);
						
						studioList.Add(studio);
					}
				}
				
				if(dic.Contains("completeList"))
				{
					IList list = (IList)dic["completeList"];
					
					foreach (IDictionary map in list)
					{
						commStudioProduct studio;
						studio = new commStudioProduct();
						
						studio.seqno = dbUtil.GetLong(map, "seqno", 0);
						studio.productItemId = dbUtil.GetString(map, "productItemId", null);
						studio.productItemCnt = dbUtil.GetInt(map, "productItemCnt", 0);
						studio.rare = dbUtil.GetInt(map, "rare", 0);
						studio.status = dbUtil.GetString(map, "status", null);
						studio.regdt = dbUtil.GetLong(map, "regdt", 0);
						studio.requiredTime = dbUtil.GetLong(map, "requiredTime", 0);
						studio.startDt = dbUtil.GetLong(map, "beginDt", 0);
						
						studioList.Add(studio);
					}
				}

				// The result is keyed by the same top-level keys as the reply.
				comm.Add(key, studioList);
			}
		}
		
		return comm;
	}

	public static long JsonToStudioProduce(CommData data)
	{
		IDictionary dicRes = (IDictionary)Json.Deserialize(data.response);

		// A missing seqno gives 0.
		return dbUtil.GetLong(dicRes, "seqno", 0);
	}

	/// <summary>
	/// Returns one item per idList entry, or an empty list when idList is absent.
	/// </summary>
	public static List<commUniqueItem> JsonToStudioTake(CommData data)
	{
		List<commUniqueItem> comm = new List<commUniqueItem>();

		IDictionary dicRes = (IDictionary)Json.Deserialize(data.response);

		if (dicRes.Contains("idList"))
		{
			IList list = (IList)dicRes["idList"];
			
			foreach (IDictionary map in list)
			{
				comm.Add(JsonToUniqueItem(map));
			}
		}

		return comm;
	}
	
	/// <summary>
	/// プレゼント有無判定
	/// </summary>
	public static bool JsonToMailboxExistsNotReceived(CommData data)
	{
		// false covers three cases: a failed request, an empty response, and an exists value other
		// than 1.
		bool exists = false;
		
		// 通信失敗
		if (!data.IsSuccess())
		{
			return exists;
		}
		
		// 返却値がnull
		if (string.IsNullOrEmpty(data.response))
		{
			return exists;
		}
		
		// 解析
		IDictionary dic = (IDictionary)Json.Deserialize(data.response);
		
		exists = (dbUtil.GetInt(dic, "exists", 0) == 1) ? true : false;

		// The parsed map is cleared once the flag has been read.
		dic.Clear();
		dic = null;

		return exists;
	}

	/// <summary>
	/// プレゼント一覧取得:JSON→コメント
	/// </summary>
	public static List<commPresentInfo> JsonToPresentGetList(CommData data)
	{
		// presentId is stored as id. limitDt and modDt are kept as raw numbers, with no
		// conversion.
		List<commPresentInfo> comm = new List<commPresentInfo>();

		IDictionary dicRes = (IDictionary)Json.Deserialize(data.response);

		if(dicRes.Contains("presentList"))
		{
			IList list = (IList)dicRes["presentList"];

			foreach (IDictionary map in list)
			{
				commPresentInfo present;
				present = new commPresentInfo();

				present.id = dbUtil.GetLong(map, "presentId", 0);
				present.limitDt = dbUtil.GetLong(map, "limitDt", 0);

				present.modDt = dbUtil.GetLong(map, "modDt", 0);
				present.itemId = dbUtil.GetString(map, "itemId", null);
				present.cnt = dbUtil.GetInt(map, "cnt", 0);
				present.title = dbUtil.GetString(map, "title", null);
				present.body = dbUtil.GetString(map, "body", null);

				comm.Add(present);
			}
		}

		return comm;
	}

	/// <summary>
	/// プレゼントを受け取る:JSON→コメント
	/// </summary>
	public static commPresentGet JsonToPresentGet(CommData data)
	{
		// All three collections start empty, so a missing section gives an empty result rather
		// than null.
		commPresentGet ret = new commPresentGet();

		ret.successList = new List<long>();
		ret.idList = new Dictionary<long, List<commUniqueItem>>();
		ret.failList = new Dictionary<long, string>();

		IDictionary dicRes = (IDictionary)Json.Deserialize(data.response);

		//info
		if(dicRes.Contains("successList"))
		{
			IList list = (IList)dicRes["successList"];
			foreach (IDictionary dic in list)
			{
				long presentId = dbUtil.GetInt(dic, "presentId", 0);
				// Every successful id goes into successList. Only ids whose entry has an idList
				// also get an entry in idList.
				ret.successList.Add(presentId);
				if (dic.Contains("idList"))
				{
					List<commUniqueItem> items = new List<commUniqueItem>();
					IList idList = (IList)dic["idList"];
					foreach (IDictionary idDic in idList)
					{
						items.Add(JsonToUniqueItem(idDic));
					}
					// A present id that appears twice makes Dictionary.Add throw
					// ArgumentException.
					ret.idList.Add(presentId, items);
				}
			}
		}

		if(dicRes.Contains("failList"))
		{
			IList list = (IList)dicRes["failList"];
			foreach (IDictionary dic in list)
			{
				string status = dbUtil.GetString(dic, "status", null);
				long presentId = dbUtil.GetLong(dic, "presentId", 0);
				// Failed presents are keyed by id, so a repeated id also throws here.
				ret.failList.Add(presentId, status);
			}
		}

		return ret;
	}

	/// <summary>
	/// DEBUG:武器取得:JSON→コメント
	/// </summary>
	public static List<commUniqueItem> JsonToDebugItemAddWeapon(CommData data)
	{
		// The debug weapon command shares the skill orb reply shape, so it forwards to
		// JsonToDebugItemDistSkillOrb.
		return JsonToDebugItemDistSkillOrb(data);		
	}

	/// <summary>
	/// DEBUG:防具情報取得:JSON→コメント
	/// </summary>
	public static List<commUniqueItem> JsonToDebugItemAddProtector(CommData data)
	{
		// The debug protector command forwards to the same idList parser as the weapon command.
		return JsonToDebugItemDistSkillOrb(data);
	}

	/// <summary>
	/// 装備／強化：JSON→コメント
	/// </summary>
	public static int JsonToEquipmentBuildup(CommData data)
	{
		// Returns buildResult as the server sends it, or 0 when the key is missing.
		IDictionary dic = (IDictionary)Json.Deserialize(data.response);

		return dbUtil.GetInt(dic, "buildResult", 0);
	}
    /// <summary>
    /// 装備／進化：JSON→コメント
    /// </summary>
    public static commUniqueItem JsonToEquipmentEvolve(CommData data)
    {
        if (data.IsSuccess())
        {
            IDictionary dic = (IDictionary)Json.Deserialize(data.response);
            if (dic.Contains("newItemInfo"))
            {
                IDictionary newItemDic = (IDictionary)dic["newItemInfo"];
                // The new item is parsed with the shared unique-item parser, so it gets a
                // skillOrbList and a lastAvailableDt like every other item.
                return JsonToUniqueItem(newItemDic);
            }
        }
        // A failed call, or a reply without newItemInfo, returns an empty item.
        return new commUniqueItem();
    }

	/// <summary>
	/// DEBUG:防具情報取得:JSON→コメント
	/// </summary>
	public static List<commUniqueItem> JsonToDebugItemDistSkillOrb(CommData data)
	{
		List<commUniqueItem> comm = new List<commUniqueItem>();

		// A failed call gives an empty list.
		if (data.IsSuccess())
		{
			IDictionary dic = (IDictionary)Json.Deserialize(data.response);

			if (dic.Contains("idList"))
			{
				IList idList = (IList)dic["idList"];
				foreach (IDictionary map in idList)
				{
					comm.Add(JsonToUniqueItem(map));
				}
			}
		}

		return comm;
	}

	/// <summary>
	/// 装備／強化(スキルオーブ)：JSON→コメント
	/// </summary>
	public static int JsonToEquipmentBuildupSkillOrb(CommData data)
	{
		IDictionary dic = (IDictionary)Json.Deserialize(data.response);
		
		// Reads buildResult the same way as the equipment buildup parser.
		return dbUtil.GetInt(dic, "buildResult", 0);
	}

	/// <summary>
	/// クジ情報：JSON→コメント
	/// </summary>
	public static List<commMysteryInfo> JsonToMysteryGetMysteryInfo(CommData data)
	{
		// Builds one commMysteryInfo per mysteryTreasureboxList entry, in server order. The
		// featureList and setList filters are always created, even when the entry has neither key.
		List<commMysteryInfo> comm = new List<commMysteryInfo>();

		IDictionary dicRes = (IDictionary)Json.Deserialize(data.response);
		
		if(dicRes.Contains("mysteryTreasureboxList"))
		{
			IList list = (IList)dicRes["mysteryTreasureboxList"];

			foreach (IDictionary map in list)
			{
				commMysteryInfo info;
				info = new commMysteryInfo();

				info.id = dbUtil.GetString(map, "id", null);
				info.order = dbUtil.GetInt(map, "order", 0);
				info.startDt = dbUtil.GetLong(map, "startDt", 0);
				info.endDt = dbUtil.GetLong(map, "endDt", 0);
				info.purchaseId = dbUtil.GetString(map, "purchaseId", null);
				info.cntA = dbUtil.GetInt(map, "cntA", 0);
				info.priceA = dbUtil.GetInt(map, "priceA", 0);
				info.cntB = dbUtil.GetInt(map, "cntB", 0);
				info.priceB = dbUtil.GetInt(map, "priceB", 0);
				info.infoId = dbUtil.GetInt(map, "infoId", 0);
				// balloonFlag is true for any non-zero value.
				info.balloonFlag = (dbUtil.GetInt(map, "balloonFlag", 0) != 0);

				// 追加フィルター:リスト
				info.featureList = new List<string>();
				if (map.Contains("featureList"))
				{
					IList featureList = (IList)map["featureList"];
					// Each feature entry is cast to string, so featureList must hold strings or
					// nulls.
					foreach (string featureId in featureList)
					{
						info.featureList.Add(featureId);
					}
				}

				// 追加フィルター:連想配列
				info.setList = new Dictionary<string, List<string>>();
				if (map.Contains("setList"))
				{
					IList setList = (IList)map["setList"];
					foreach (IDictionary setMap in setList)
					{
						string setId = dbUtil.GetString(setMap, "setId", null);
						if (setMap.Contains("items"))
						{
							List<string> arr = new List<string>();
							IList itemList = (IList)setMap["items"];
							foreach (string itemId in itemList)
							{
								arr.Add(itemId);
							}
							// Sets without items are skipped. A repeated setId throws
							// ArgumentException.
							info.setList.Add(setId, arr);
						}
					}
				}
				// firstTimeOnlyTypeB is kept as a byte.
				info.firstTimeOnlyTypeB = dbUtil.GetByte(map, "firstTimeOnlyTypeB", 0);

				comm.Add(info);
			}
		}

		return comm;
	}

	/// <summary>
	/// クジを開ける：JSON→コメント
	/// </summary>
	public static commMysteryOepn JsonToMysteryOpen(CommData data)
	{
		// Results from every mysteryResultList entry are merged into one idList and one
		// bonusItemList. Which draw each item came from is not kept.
		commMysteryOepn comm = new commMysteryOepn();
		comm.idList = new List<commUniqueItem>();
		comm.bonusItemList = new List<entityIdVal>();

		IDictionary dicRes = (IDictionary)Json.Deserialize(data.response);

		if(dicRes.Contains("mysteryResultList"))
		{
			IList list = (IList)dicRes["mysteryResultList"];

			foreach (IDictionary map in list)
			{
				if (map.Contains("idList"))
				{
					IList list2 = (IList)map["idList"];
					foreach (IDictionary map2 in list2)
					{
						comm.idList.Add(JsonToUniqueItem(map2));
					}
				}
				if (map.Contains("bonusItemList"))
				{
					IList list3 = (IList)map["bonusItemList"];
					foreach (IDictionary map3 in list3)
					{
						entityIdVal id = new entityIdVal();
						id.id = dbUtil.GetString(map3, "itemId", null);
						id.val = dbUtil.GetInt(map3, "cnt", 0);
						comm.bonusItemList.Add(id);
					}
				}
			}
		}
		
		return comm;
	}

	/// <summary>
	/// アイテム再抽選：JSON→コメント
	/// </summary>
	public static commMysteryItemList JsonToMysteryGetItemList(CommData data)
	{
		// rareList pairs each rarity with its point value. itemList keeps only item ids, including
		// null for entries without one.
		commMysteryItemList comm = new commMysteryItemList();
		comm.rareList = new List<commMysteryRareList>();
		comm.itemList = new List<string>();

		IDictionary dicRes = (IDictionary)Json.Deserialize(data.response);

		if(dicRes.Contains("rareList"))
		{
			IList list = (IList)dicRes["rareList"];
			foreach (IDictionary map in list)
			{
				commMysteryRareList rare;
				rare = new commMysteryRareList();

				rare.rare = dbUtil.GetInt(map, "rare", 0);
				rare.point = dbUtil.GetInt(map, "point", 0);

				comm.rareList.Add(rare);
			}
		}

		if(dicRes.Contains("itemList"))
		{
			IList list = (IList)dicRes["itemList"];
			foreach (IDictionary map in list)
			{
				string itemId = dbUtil.GetString(map, "itemId", null);
				
				comm.itemList.Add(itemId);
			}
		}

		return comm;
	}

	/// <summary>
	/// 引いた履歴
	/// </summary>
	public static void JsonToMysteryOpenHistory(CommData data, out List<string> historyList)
	{
		// historyList is always assigned, so callers get an empty list when the reply has no
		// history.
		historyList = new List<string>();
		
		IDictionary dicRes = (IDictionary)Json.Deserialize(data.response);
		
		if(dicRes.Contains("history"))
		{
			IList historyListComm = (IList)dicRes["history"];
			foreach (IDictionary history in historyListComm)
			{
				string mysteryId = dbUtil.GetString(history, "mysteryId", null);
				// Entries without a mystery id are dropped.
				if(!string.IsNullOrEmpty(mysteryId))
				{
					historyList.Add(mysteryId);
				}
			}
		}
	}

	/// <summary>
	/// ショップ情報:JSON→コメント
	/// </summary>
	public static List<commShopInfo> JsonToShopGetStoreItemList(CommData data)
	{
		// Keeps each store entry's itemId, productId, price, coin and coinFree as the server sends
		// them.
		List<commShopInfo> comm = new List<commShopInfo>();
		
		IDictionary dicRes = (IDictionary)Json.Deserialize(data.response);
		
		if(dicRes.Contains("storeItemList"))
		{
			IList list = (IList)dicRes["storeItemList"];
			
			foreach (IDictionary map in list)
			{
				commShopInfo shop;
				shop = new commShopInfo();
				
				shop.itemId = dbUtil.GetString(map, "itemId", null);
				shop.productId = dbUtil.GetString(map, "productId", null);
				shop.price = dbUtil.GetInt(map, "price", 0);
				shop.coin = dbUtil.GetInt(map, "coin", 0);
				shop.coinFree = dbUtil.GetInt(map, "coinFree", 0);

				comm.Add(shop);
			}
		}

		return comm;
	}

	/// <summary>
	/// CP情報取得（確認用）：JSON→コメント
	/// </summary>
	public static long JsonToShopGetLastActiveTransId(CommData data)
	{
		IDictionary dic = (IDictionary)Json.Deserialize(data.response);
		// Returns transId, or 0 when the key is absent.
		return dbUtil.GetLong(dic, "transId", 0);
	}
	
	public struct commActiveTransId
	{
		/// <summary>トランザクションID</summary>	
		public long transId;
		/// <summary>登録日時(mills)</summary>
		public long regDt;
	}
	
	/// <summary>
	/// CP情報一覧取得（購入完了確認・復元用）：JSON→コメント
	/// </summary>
	public static List<commActiveTransId> JsonToShopGetActiveTransIdList(CommData data)
	{
		// Builds one commActiveTransId per transIdList entry, in server order.
		List<commActiveTransId> comm = new List<commActiveTransId>();
		
		IDictionary dic = (IDictionary)Json.Deserialize(data.response);
		// transIdList must be present. The indexer returns no list when it is missing, and the
		// loop then fails.
		IList list = (IList)dic["transIdList"];
		
		foreach (IDictionary map in list)
		{
			commActiveTransId cpInfo;
			cpInfo = new commActiveTransId();
			
			cpInfo.transId = dbUtil.GetLong(map, "transId", 0);
			cpInfo.regDt = dbUtil.GetLong(map, "regDt", 0);

			comm.Add(cpInfo);
		}
		
		return comm;
	}

	/// <summary>
	/// 購入前登録コマンド：JSON→コメント
	/// </summary>
	public static long JsonToShopReadyForDeposit(CommData data)
	{
		IDictionary dic = (IDictionary)Json.Deserialize(data.response);
		// Returns the transId issued for the deposit, or 0 when absent.
		return dbUtil.GetLong(dic, "transId", 0);
	}

	/// <summary>
	/// 交換所：JSON→コメント
	/// </summary>
	public static List<commUniqueItem> JsonToTradeExchange(CommData data)
	{
		// An empty response gives an empty list without parsing.
		List<commUniqueItem> comm = new List<commUniqueItem>();

		if (!string.IsNullOrEmpty(data.response))
		{
			IDictionary dicRes = (IDictionary)Json.Deserialize(data.response);
			
			if(dicRes.Contains("items"))
			{
				IList list = (IList)dicRes["items"];
				
				foreach (IDictionary map in list)
				{
					comm.Add(JsonToUniqueItem(map));
				}
			}
		}
		
		return comm;
	}

	/// <summary>
	/// お知らせ情報
	/// </summary>
    public static commNoticeList JsonToInfoList(CommData data)
    {
        if (data.response == null)
        {
            // A null response returns the empty notice list without parsing.
            return commNoticeList.Identity;
        }
		commNoticeList result;
        IDictionary dicRes = (IDictionary)Json.Deserialize(data.response);
		JsonToInfoList(dicRes, out result);
		return result;
	}
	/// <summary>
	/// Always returns true. result starts from commNoticeList.Identity, so a reply with neither
	/// totalResults nor entry gives that value unchanged.
	/// </summary>
	private static bool JsonToInfoList(IDictionary dicRes, out commNoticeList result)
	{
		// 一覧
        result = commNoticeList.Identity;

        if (dicRes.Contains("totalResults"))
        {
            result.totalResults = dbUtil.GetInt(dicRes, "totalResults", 0);
        }
        if (dicRes.Contains("entry"))
        {
            IList list = (IList)dicRes["entry"];

            foreach (IDictionary map in list)
            {
                commNoticeInfo notice = new commNoticeInfo();
                notice.infoCategoryName = dbUtil.GetString(map, "infoCategoryName", null);
                notice.startAt = dbUtil.GetString(map, "startAt", null);
                notice.infoId = dbUtil.GetInt(map, "infoId", 0);
                notice.infoCategoryId = dbUtil.GetInt(map, "infoCategoryId", 0);
                notice.infoTitle = dbUtil.GetString(map, "infoTitle", null);

                // <!--〜...-->
                string str = dbUtil.GetString(map, "infoBody", null);
                // An empty infoBody skips PerthInfoBody, so the notice keeps the infoBody and
                // extension fields a new commNoticeInfo starts with.
                if (!string.IsNullOrEmpty(str))
                {
                    PerthInfoBody(str, ref notice);
                }

                // The HTML is built even when infoBody is null. In that case the page has an empty
                // body.
                notice.html = CreateNoticeHtml(notice.infoBody);

                result.infoList.Add(notice);
            }

            // enumの並び順を変えてしまうとnoticeCategoryのRedDot判定がダメになるので
            // ここで並び替え
            result.infoList.Sort(CompareNoticeOrder);
        }

        return true;
    }

	/// <summary>
	/// お知らせ詳細：JSON→コメント
	/// </summary>
	public static commNoticeInfo JsonToInfoDetail(CommData data)
	{
		// Each field is read only when its key exists, so absent keys keep the new object's
		// values. The HTML page is always built, even with no body.
		commNoticeInfo detail = new commNoticeInfo();

		IDictionary dicRes = (IDictionary)Json.Deserialize(data.response);

		if(dicRes.Contains("infoCategoryName"))
		{
			detail.infoCategoryName = dbUtil.GetString(dicRes, "infoCategoryName", null);
		}
		if(dicRes.Contains("startAt"))
		{
			detail.startAt = dbUtil.GetString(dicRes, "startAt", null);
		}
		if(dicRes.Contains("infoCategoryId"))
		{
			detail.infoCategoryId = dbUtil.GetInt(dicRes, "infoCategoryId", 0);
		}
		if(dicRes.Contains("infoTitle"))
		{
			detail.infoTitle = dbUtil.GetString(dicRes, "infoTitle", null);
		}
		// <!--〜-->
		if(dicRes.Contains("infoBody"))
		{
            string str = dbUtil.GetString(dicRes, "infoBody", null);
            if (!string.IsNullOrEmpty(str))
			{
				PerthInfoBody(str, ref detail);
			}
		}

		detail.html = CreateNoticeHtml(detail.infoBody);
		
		return detail;
	}

	/// <summary>
	/// お知らせ＞詳細のbodyパース処理
	/// </summary>
	private static void PerthInfoBody(string str, ref commNoticeInfo notice)
	{
		// <!--〜-->運用ツール拡張データ
		string[] infos = str.Split(new string[]{"<!--", "&", "-->"}, StringSplitOptions.None);

		// Splitting on the three markers gives the body first and then one piece per key=value
		// pair. For example, "Hello<!--Img=a.png&Order=3-->" gives "Hello", "Img=a.png", "Order=3"
		// and one trailing empty piece.
		if (infos.Length > 1)
		{
			// タグ削除
			notice.infoBody = infos[0];

			// In this branch, a field whose key does not appear keeps the value it already had.
			for (int i = 1; i < infos.Length; ++i)
			{
				// The empty pieces produced by adjacent or trailing markers are skipped.
				if (string.IsNullOrEmpty(infos[i]))
				{
					continue;
				}
			
				// Keys are tested in this order, so a piece holding both "Img=" and "StartDt=" is
				// treated as an image.
				if (infos[i].Contains("Img="))
				{
					// Only the text after the first "Img=" is kept. Each later piece with the same
					// key overwrites the earlier value.
					notice.infoImg = infos[i].Split(new string[] {"Img="}, StringSplitOptions.None)[1];
				}
				else if (infos[i].Contains("StartDt="))
				{
					notice.pickupSdt = infos[i].Split(new string[] {"StartDt="}, StringSplitOptions.None)[1];
				}
				else if (infos[i].Contains("EndDt="))
				{
					notice.pickupEdt = infos[i].Split(new string[] {"EndDt="}, StringSplitOptions.None)[1];
				}
				else if (infos[i].Contains("Order="))
				{
					// int.Parse throws FormatException when the value after "Order=" is not an
					// integer.
					notice.order = int.Parse(infos[i].Split(new string[] {"Order="}, StringSplitOptions.None)[1]);
				}
				else
				{
					// 丸ごと消す
				}
			}
		}
		else
		{
			// When there are no markers, the whole string is the body and every extension field is
			// reset.
			notice.infoBody = str;
			notice.infoImg = null;
			notice.pickupSdt = null;
			notice.pickupEdt = null;
			notice.order = 0;
		}
	}

	/// <summary>
	/// Wraps the body in a full HTML page with a fixed style block: white 14px text on a
	/// transparent background, and images scaled down to the view width.
	/// </summary>
	public static string CreateNoticeHtml(string infoBody)
	{
		// Markupは静的なのでString.Buildeinするメリットあまり無い
		StringBuilder bodyStyle = new StringBuilder();
		
		// body style
		bodyStyle.Append("<style type=\"text/css\">");
		bodyStyle.Append("body {");
		
		// LTCのフォントはアウトです
		bodyStyle.Append("font-family: 'Josefin Slab','ヒラギノ角ゴ Pro W3','Hiragino Kaku Gothic Pro','メイリオ',Meiryo,'ＭＳ Ｐゴシック',sans-serif;");
		
		bodyStyle.Append("font-size: 14px;");
		bodyStyle.Append("-webkit-text-size-adjust: 100%;");
		
		bodyStyle.Append("background-color: transparent;");
		bodyStyle.Append("color: #FFFFFF;");
		
		bodyStyle.Append("}");
		
		// ViewWidthにフィットさせる
		bodyStyle.Append("img {");
		bodyStyle.Append("max-width: 100%;");
		bodyStyle.Append("height: auto;");
		bodyStyle.Append("}");
		
		bodyStyle.Append("</style>");
		
		StringBuilder html = new StringBuilder();
		// The page is built as head first, then body, and the finished string is returned in one
		// piece.
		html.Append("<!DOCTYPE html>");
		html.Append("<html>");
		html.Append("<head>");
		
		// UTF-8の正しい書き方です。この表示で正しいです
		html.Append("<meta http-equiv=\"Content-Type\" content=\"text/html; charset=UTF-8\" />");
		
		// iOSで表示の際に端にくると画面遷移してしまうので、符号つき遷移を防ぐ
		html.Append("<meta name=\"viewport\" content=\"540px, initial-scale=1, user-scalable=no\" />");
		
		html.Append(bodyStyle.ToString());
		html.Append("</head>");
		
		html.Append("<body>");
		// The body is inserted as-is, so its markup is rendered by the view.
		html.Append(infoBody);
		html.Append("</body>");

		html.Append("</html>");

		return html.ToString();
	}

	/// <summary>
	/// Notices with a higher order sort first. Ties are broken by infoId, highest first. For
	/// example, (order 2, id 5), (order 2, id 9) and (order 3, id 1) sort as id 1, id 9, id 5.
	/// </summary>
	private static int CompareNoticeOrder(commNoticeInfo commX, commNoticeInfo commY)
	{
		if (commX.order < commY.order)
		{
			return 1;
		}
		if (commX.order > commY.order)
		{
			return -1;
		}

		if (commX.infoId > commY.infoId)
		{
			return -1;
		}
		else if (commX.infoId < commY.infoId)
		{
			return 1;
		}
		return 0;
	}

	/// <summary>
	/// メンテナンス情報取得
	/// </summary>
	public class commMaintenance
	{
		/// <summary>
		/// packageName names the package that a maintenance entry covers. The single-map parser
		/// sets it to all.
		/// </summary>
		public string packageName;
		public long beginDt;
		public long endDt;
		public string message;

		public commMaintenance()
		{
			
		}
	}	

	/// <summary>
	/// メンテナンス情報取得
	/// </summary>
	public static List<commMaintenance> JsonToInfoGetMaintenanceInfo(CommData data)
	{
		// Returns an empty list on a failed request, an empty response, or a reply without info.
		List<commMaintenance> comm = new List<commMaintenance>();
		
		// 通信失敗
		if (!data.IsSuccess())
		{
			return comm;
		}
		
		// 返却値がnull
		if (string.IsNullOrEmpty(data.response))
		{
			return comm;
		}
		
		// 解析
		IDictionary dic = (IDictionary) Json.Deserialize(data.response);
		
		if (dic.Contains("info"))
		{
			IList list = (IList)dic["info"];
			foreach (IDictionary map in list)
			{
				commMaintenance info = new commMaintenance();
				
				info.packageName = dbUtil.GetString(map, "packageName", null);
				info.beginDt = dbUtil.GetLong(map, "beginDt", 0);
				info.endDt = dbUtil.GetLong(map, "endDt", 0);
				info.message = dbUtil.GetString(map, "message", null);
				
				comm.Add(info);
			}
		}
		
		return comm;
	}

	/// <summary>
	/// A null map returns an entry with every field at its initial value, not null.
	/// </summary>
	public static commMaintenance JsonToInfoGetMaintenanceInfo(IDictionary map)
	{
		commMaintenance info = new commMaintenance();
		
		if (map != null)
		{
			// A maintenance entry read from a single map always applies to all packages.
			info.packageName = "all";
			info.beginDt = dbUtil.GetLong(map, "beginDt", 0);
			info.endDt = dbUtil.GetLong(map, "endDt", 0);
			info.message = dbUtil.GetString(map, "message", null);
		}
		
		return info;
	}

	/// <summary>
	/// インフォメーション：JSON→コメント
	/// </summary>
	public static commInquiryInfo JsonToInquiryGetInfo(CommData data)
	{
		// url is read from the top level, while tagname and k come from the optional params map.
		commInquiryInfo comm = new commInquiryInfo();
	
		IDictionary dicRes = (IDictionary)Json.Deserialize(data.response);

		comm.url = dbUtil.GetString(dicRes, "url", null);
		if (dicRes.Contains("params"))
		{
			IDictionary dic = (IDictionary)dicRes["params"];
			comm.tagname = dbUtil.GetString(dic, "tagname", null);
			comm.k = dbUtil.GetString(dic, "k", null);
		}
		return comm;
	}

	/// <summary>
	/// キラキラ回復
	/// </summary>
	public static void JsonToKirakiraRefill(CommData data)
	{
		// 通信失敗
		if (!data.IsSuccess())
		{
			return;
		}
		
		// 返却値がnull
		if (string.IsNullOrEmpty(data.response))
		{
			return;
		}
		
		// 解析
		IDictionary dic = (IDictionary)Json.Deserialize(data.response);
		
		// Sets the kirakira count and refill time on the Scene. The guards above leave the Scene
		// unchanged on failure or an empty response.
		Scene.instance.SetKirakira(dbUtil.GetInt(dic, "kirakiraCnt", 0), dbUtil.GetLong(dic, "lastRefillDt", 0));
	}
	
	public class commKirakiraItem
	{
		public string itemId;					// 報酬ID
		public int itemCnt;						// 報酬数
		public int rare;						// レア度
		public long lastAvailableDt;			// 表示用になくならないように

		public commKirakiraItem()
		{
			
		}
	}

	/// <summary>
	/// キラキラ消費：JSON→コメント
	/// </summary>
	public static commKirakiraItem JsonToKirakiraPickup(CommData data)
	{
		// Returns whatever JsonToKirakiraItem decides, including null when the reply holds no
		// valid pickup.
		IDictionary dic = (IDictionary)Json.Deserialize(data.response);

		return JsonToKirakiraItem(dic);
	}

	/// <summary>
	/// キラキラ消費共通Map：JSON→コメント
	/// </summary>
	public static commKirakiraItem JsonToKirakiraItem(IDictionary map)
	{
		if (map == null)
		{
			return null;
		}

		// lastAvailableDt is not read here and keeps the initial value of a new commKirakiraItem.
		commKirakiraItem comm = new commKirakiraItem();
		
		comm.itemId = dbUtil.GetString(map, "itemId", null);
		comm.itemCnt = dbUtil.GetInt(map, "itemCnt", 0);
		comm.rare = dbUtil.GetInt(map, "rare", 0);
		
		// An item with no id, or a count of zero or less, is treated as no pickup and returns
		// null.
		if (string.IsNullOrEmpty(comm.itemId) || comm.itemCnt <= 0)
		{
			return null;
		}
		
		return comm;
	}

	/// <summary>
	/// ガチャBOX移動
	/// </summary>
	public struct commCoinBoxMove
	{
		/// <summary>
		/// スーパー魔石の持ち数
		/// </summary>
		public int balance;
		/// <summary>
		/// 移動させた数
		/// </summary>
		public int moveAmount;
		/// <summary>
		/// 移動先のボックスに存在する数
		/// </summary>
		public int moveTo;
	}

	/// <summary>
	/// コムフロントを介さないコレクエへのコマンド対応
	/// 魔石箱に魔石を移動する
	/// </summary>
	public static SessionUtil.commCoinBoxMove JsonToCoinBoxMove(CommData data)
	{
		// Reads the three counts from the top level of the reply. A reply that does not
		// deserialize to a map also leaves them at 0.
		SessionUtil.commCoinBoxMove comm = new SessionUtil.commCoinBoxMove();
		
		// 返却値がnull
		if (string.IsNullOrEmpty(data.response))
		{
			// An empty reply returns all counts as 0.
			return comm;
		}

		IDictionary dic = (IDictionary)Json.Deserialize(data.response);
		if (dic != null)
		{
			comm.balance = dbUtil.GetInt(dic, "balance", 0);
			comm.moveAmount = dbUtil.GetInt(dic, "moveAmount", 0);
			comm.moveTo = dbUtil.GetInt(dic, "moveTo", 0);
		}

		return comm;
	}
}
