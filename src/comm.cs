/// <summary>
/// Plain data holders for values exchanged with the server. Most of them have a ToString that
/// writes their fields as comma-separated JSON key/value pairs without the outer braces, so the
/// caller or parent object supplies those braces. Parents nest child lists by wrapping each
/// element's ToString output in braces inside square brackets: commMissionItem embeds
/// commUniqueItem entries, which in turn embed commUniqueSkillOrb entries. Null or empty lists are
/// left out of the output. commMember hands face sprite loading and unloading to entityMember,
/// which fills or clears its private sprite field through a ref argument.
/// </summary>
public struct commUniqueSkillOrb
{
    public long id;
    public string itemId;

    public override string ToString()
    {
        System.Text.StringBuilder sb = new System.Text.StringBuilder();

        sb.Append("\"id\":");
        sb.Append(id.ToString());
        sb.Append(",");
        sb.Append("\"itemId\":\"");
        // itemId goes between the quotes as is; a null itemId appends nothing and leaves empty
        // quotes.
        sb.Append(itemId);
        sb.Append("\"");

        return sb.ToString();
    }
}

public struct commUniqueItem
{
    public long id;
    public string itemId;
    public System.Collections.Generic.List<commUniqueSkillOrb> skillOrbList;
    public int cnt;
    public long lastAvailableDt;

    public bool isUnique
    {
        // An id above zero marks a real unique item. Zero, which is the default of a fresh struct,
        // or a negative id counts as not unique.
        get { return ( id > 0 ); }
    }

    /// <summary>
    /// Builds a multi-line, human-readable dump rather than JSON, one field per line, with each
    /// orb's fields indented by a tab under a numbered header.
    /// </summary>
    public string GetOutputString()
    {
        string output = string.Empty;

        output += "id : " + id + "\n";
        output += "itemId : " + itemId + "\n";
        output += "--skillOrbList : " + skillOrbList + "\n";
        // When the list is null, the orb block and its end marker are skipped; an empty list still
        // prints the end marker.
        if( skillOrbList != null )
        {
            for( int l = skillOrbList.Count, k = 0; k < l; ++k )
            {
                commUniqueSkillOrb skillOrb = skillOrbList[k];

                output += "skillOrb[" + k + "]\n";
                output += "\tid : " + skillOrb.id + "\n";
                output += "\titemId : " + skillOrb.itemId + "\n";
            }

            output += "--skillOrb end\n";
        }

        output += "cnt : " + cnt + "\n";
        output += "lastAvailableDt : " + lastAvailableDt + "\n";

        return output;
    }

    public override string ToString()
    {
        System.Text.StringBuilder sb = new System.Text.StringBuilder();

        sb.Append("\"id\":");
        sb.Append(id.ToString());
        sb.Append(",");
        sb.Append("\"itemId\":\"");
        sb.Append(itemId);
        sb.Append("\"");

        // The skillOrbList key is omitted when the list is null or empty, so the output jumps from
        // itemId straight to cnt.
        if( skillOrbList != null )
        {
            int max = skillOrbList.Count;
            if( max > 0 )
            {
                sb.Append(",");
                sb.Append("\"skillOrbList\":");

                // The bracket opens with the first element and closes with the last. Two orbs give
                // "skillOrbList":[{"id":1,"itemId":"a"},{"id":2,"itemId":"b"}], and a single orb
                // gives [{...}].
                for( int i = 0 ; i < max ; ++i ) {
                    if( i == 0 ) {
                        sb.Append("[{");
                    }
                    else {
                        sb.Append("{");
                    }

                    // Append(object) calls the orb's ToString, which supplies only the inner
                    // key/value pairs; the braces come from this loop.
                    sb.Append(skillOrbList[i]);

                    if( i == (max - 1) ) {
                        sb.Append("}]");
                    }
                    else {
                        sb.Append("},");
                    }
                }
            }
        }

        sb.Append(",");
        sb.Append("\"cnt\":");
        sb.Append(cnt.ToString());
        sb.Append(",");
        sb.Append("\"lastAvailableDt\":");
        sb.Append(lastAvailableDt.ToString());

        return sb.ToString();
    }
}

public class commPositionId
{
    public int position;
    public long id;

    public commPositionId(int position, long id)
    {
        this.position = position;
        this.id = id;
    }

    public override string ToString()
    {
        // position is written as a quoted string while id stays a bare number, so position 3 and
        // id 10 give "position":"3","id":10.
        return "\"position\":\"" + position.ToString() + "\"," + "\"id\":" + id.ToString();
    }
}

public class commSkillOrb
{
    public string orbType;
    public long id;

    public commSkillOrb(bool isActive, long id)
    {
        // The flag picks the orbType text: true stores active, false stores passive.
        orbType = isActive ? "active" : "passive";
        this.id = id;
    }

    public override string ToString()
    {
        return "\"orbType\":\"" + orbType.ToString() + "\"," + "\"id\":" + id.ToString();
    }
}

public struct commMissionItem
{
    public int encounterNo;
    public string itemId;
    public int itemCnt;
    public int rare;
    public string missionTargetId;
    public System.Collections.Generic.List<commUniqueItem> ids;
    public string userCode;//接触判定した相手、拾った相手（自動拾得以外は自分）
    public string treasureBox;//宝箱の種類

    public override string ToString()
    {
        System.Text.StringBuilder sb = new System.Text.StringBuilder();

        sb.Append("\"encounterNo\":");
        sb.Append(encounterNo.ToString());
        sb.Append(",");
        sb.Append("\"itemId\":\"");
        sb.Append(itemId);
        sb.Append("\"");
        sb.Append(",");
        sb.Append("\"itemCnt\":");
        sb.Append(itemCnt.ToString());
        sb.Append(",");
        sb.Append("\"rare\":");
        sb.Append(rare.ToString());
        sb.Append(",");
        sb.Append("\"missionTargetId\":\"");
        sb.Append(missionTargetId);
        sb.Append("\"");

        // Same nesting as skillOrbList: each unique item's pairs are wrapped in braces, and the
        // ids key is dropped when the list is null or empty.
        if( ids != null )
        {
            int max = ids.Count;
            if( max > 0 )
            {
                sb.Append(",");
                sb.Append("\"ids\":");

                for( int i = 0 ; i < max ; ++i ) {
                    if( i == 0 ) {
                        sb.Append("[{");
                    }
                    else {
                        sb.Append("{");
                    }

                    sb.Append(ids[i]);

                    if( i == (max - 1) ) {
                        sb.Append("}]");
                    }
                    else {
                        sb.Append("},");
                    }
                }
            }
        }

        // userCode closes the output; treasureBox is never written.
        sb.Append(",");
        sb.Append("\"userCode\":\"");
        sb.Append(userCode);
        sb.Append("\"");

        return sb.ToString();
    }

    // 製造機能作成に合わせて、ユニークアイテムが存在した場合は先頭要素のアイテムを参照（後続は未使用）
    public commUniqueItem uniqueItem {
        // Reads the first element directly, so ids must be non-null and non-empty before this
        // getter is used; isUnique checks both before calling it.
        get { return ids[0]; }
    }

    public bool isUnique {
        get {
            if( ids == null ) {
                return false;
            }

            if( ids.Count <= 0 ) {
                return false;
            }

            // Only the first entry decides uniqueness, through commUniqueItem.isUnique, which
            // requires an id above zero.
            return uniqueItem.isUnique;
        }
    }

    public bool isTargetItem
    {
        // An item counts as a mission target whenever missionTargetId is neither null nor empty.
        get { return !string.IsNullOrEmpty(missionTargetId); }
    }
}

public class commMember
{
    public byte status;
    public string userCode;
    public int characterId;
    public string name;
    public int classId;
    public int exp;
    public int level;
    public long regDt;
    public AvatarBase.DESC avatarDesc;
    public commEquip[] equipments;
    public string[] dressup;
    /// <summary>
    /// Holds the sprite that entityMember sets and clears through ref; faceImage exposes it
    /// read-only.
    /// </summary>
    UnityEngine.Sprite m_faceImage;
    public commMember()
    {
    }

    public UnityEngine.Sprite faceImage { get { return m_faceImage; } }

    public void UpdateFaceImage()
    {
        // avatarDesc and the sprite field are passed so entityMember can replace the stored sprite
        // in place; UnloadFaceImage hands the same field back to entityMember.
        entityMember.UpdateFaceImage( avatarDesc , ref m_faceImage );
    }

    public void UnloadFaceImage()
    {
        entityMember.UnloadFaceImage( ref m_faceImage );
    }

    /// <summary>
    /// Only userCode and characterId are written; the other member fields stay out of the output.
    /// </summary>
    public override string ToString()
    {
        System.Text.StringBuilder sb = new System.Text.StringBuilder();

        sb.Append("\"userCode\":\"");
        sb.Append(userCode);
        sb.Append("\"");
        sb.Append(",");
        sb.Append("\"characterId\":");
        sb.Append(characterId.ToString());

        return sb.ToString();
    }
}

public class commMultiSyncUser
{
    public string userCode;
    public int characterId;
    public string foodId;

    public commMultiSyncUser()
    {
    }

    public override string ToString()
    {
        System.Text.StringBuilder sb = new System.Text.StringBuilder();

        sb.Append("\"userCode\":\"");
        sb.Append(userCode);
        sb.Append("\"");
        sb.Append(",");
        sb.Append("\"characterId\":");
        sb.Append(characterId.ToString());

        // foodId is always written, so a null value yields "foodId":"".
        sb.Append(",");
        sb.Append("\"foodId\":\"");
        sb.Append(foodId);
        sb.Append("\"");

        return sb.ToString();
    }
}

public class commMonsterIdCnt
{
    public string monsterId;
    public int monsterCnt;

    public commMonsterIdCnt(string monsterId, int monsterCnt)
    {
        this.monsterId = monsterId;
        this.monsterCnt = monsterCnt;
    }

    public override string ToString()
    {
        return "\"monsterId\":\"" + monsterId.ToString() + "\"" + ","
             + "\"monsterCnt\":" + monsterCnt.ToString();
    }
}

public class commHome
{
    public bool hasPresents;
    public System.Collections.Generic.List<commMember> friends;
    public commNoticeList noticeList;

    /// <summary>
    /// Starts with no presents and with friend and notice lists that are empty but not null, so
    /// counts and additions work on a fresh instance.
    /// </summary>
    public commHome()
    {
        hasPresents = false;
        friends = new System.Collections.Generic.List<commMember>();
        noticeList = new commNoticeList();
        noticeList.totalResults = 0;
        noticeList.infoList = new System.Collections.Generic.List<commNoticeInfo>();
    }
}

public class commNoticeInfo
{
    public string infoCategoryName;
    public string startAt;
    public int infoId;
    public int infoCategoryId;
    public string infoTitle;
    public string infoBody;
    public string infoImg;
    public string pickupSdt;
    public string pickupEdt;
    public int order;
    //WebView用のデータ
    public string html;

    public commNoticeInfo()
    {
    }
}

public struct commNoticeList
{
    public int totalResults;
    public System.Collections.Generic.List<commNoticeInfo> infoList;
    public static commNoticeList Identity
    {
        get
        {
            // Each read builds a new value with zero results and its own empty list, so two
            // callers never share one list.
            commNoticeList retVal = new commNoticeList();
            retVal.totalResults = 0;
            retVal.infoList = new System.Collections.Generic.List<commNoticeInfo>();
            return retVal;
        }
    }
}

public class commMultiGorlGet
{
    public System.Collections.IList idList;
    public System.Collections.Generic.List<System.Collections.IList> luckyListIds;
    public System.Collections.Generic.List<SessionUtil.commTreasure> luckyList;
    public System.Collections.Generic.List<string> firstContactUser;
    public int itemCnt;

    public commMultiGorlGet()
    {
    }

    public override string ToString()
    {
        System.Text.StringBuilder sb = new System.Text.StringBuilder();
        // idList and luckyList are written inside quotes using whatever their own ToString
        // returns, not element by element; luckyListIds is not written at all.
        sb.Append("\"idList\":\"");
        sb.Append(idList);
        sb.Append("\"");
        sb.Append(",");
        sb.Append("\"luckyList\":\"");
        sb.Append(luckyList);
        sb.Append("\"");
        sb.Append(",");

        sb.Append("\"itemCnt\":");
        sb.Append(itemCnt.ToString());

        // firstContactUser must be assigned before this call, because its Count is read without a
        // null check; an empty list omits the key.
        int max = firstContactUser.Count;
        if( max > 0 ) {

            sb.Append(",");
            sb.Append("\"firstContactUser\":");
            sb.Append("[");

            // Each user code is quoted, with commas between entries and the bracket closed after
            // the last, so two users give "firstContactUser":["u1","u2"].
            for( int i = 0 ; i < max ; ++i ) {
                sb.Append("\"");
                sb.Append(firstContactUser[i]);
                sb.Append("\"");

                if ( i == (max -1) ) {
                    sb.Append("]");
                }
                else {
                    sb.Append(",");
                }
            }
        }

        return sb.ToString();
    }
}

public class commMultiInfo
{
    public string userCode;
    public string food;
    public int openFlag;
    /// <summary>
    /// Initialised at declaration, so items.Count in ToString works on a fresh instance without a
    /// null check.
    /// </summary>
    public System.Collections.Generic.List<Earth.Json.Item> items = new System.Collections.Generic.List<Earth.Json.Item>();

    public commMultiInfo()
    {
    }

    public override string ToString() {
        System.Text.StringBuilder sb = new System.Text.StringBuilder();
        sb.Append("\"userCode\":\"");
        sb.Append(userCode);
        sb.Append("\"");
        sb.Append(",");

        sb.Append("\"openFlag\":");
        // openFlag is appended as a bare number with no quotes.
        sb.Append(openFlag);

        int max = items.Count;
        if( max > 0 )
        {
            sb.Append(",");
            sb.Append("\"items\":");

            for( int i = 0 ; i < max ; ++i ) {
                if( i == 0 ) {
                    sb.Append("[{");
                }
                else {
                    sb.Append("{");
                }

                sb.Append(items[i]);

                if( i == (max - 1) ) {
                    sb.Append("}]");
                }
                else {
                    sb.Append("},");
                }
            }
        }

        // food is written last and only when it is not null; an empty string still produces
        // "food":"".
        if( food != null ) {
            sb.Append(",");
            sb.Append("\"food\":\"");
            sb.Append(food);
            sb.Append("\"");
        }

        return sb.ToString();
    }
}
