/*
 * Holds status-change definitions (entityStatusChange) in a string-keyed cache in dbStatusChange.
 * Definitions come either from a JSON text file (LoadCache → AddFromJson) or from a MessagePack
 * array of cacheStatusChange_raw (LoadMessagePack → AddFromMsgPack → SetFromRaw). Both paths apply
 * the same conversions: percentages divided by 100, slot 2 of the per-status arrays fixed, clear
 * timings packed into a bit field, and three ids given a fixed message timing. Lookups fall back
 * to the entry with id NoneID, so that entry must be loaded before Get is called with an unknown
 * id. The entity's getters then map a signed rank or an eStep row to effect, loop-effect and sound
 * ids.
 */
using System.IO;
using System.Collections.Generic;
using System.Collections;
using System.Text;
using UnityEngine;

using MsgPack;
using MsgPack.Serialization;

//====================================================================================================
//====================================================================================================

public class entityStatusChange : ObjectBase
{    
    // 増減
    public enum eStep
    {
        Up = 0,
        Down,
    };
    
    // 段数パターン
    public enum ePattern
    {
        Step2 = 0,
        Step3,
		Step5,
    };

    // 効力値種類
    public enum eIconPattern
    {
        None = 0,
        Up1,
        Up2,
        Down1,
        Down2,
        Up1Down1,
        Up2Down2
    };
    
    /// <summary>
    /// Length of the per-status arrays valueRate, valueAdd, rate, turn and probability; index 2
    /// always holds fixed defaults (see SetStatusNum).
    /// </summary>
    public static readonly int statusNum = 5;    // パラメータ数
    
    public string id;                               // id（STRING）
    public int param;                              // 効力値種類
    public int[] paramAdd = new int[3];             // 効力値追加値
    /// <summary>
    /// The first index is side 0 or 1. The second index is a message kind from 0 to 9, in the slot
    /// order set in SetFromRaw and AddFromJson. GetStatusMessage reads it with the int value of
    /// eSTATUS_MESSAGE.
    /// </summary>
    public string[,] statusMsg = new string[2, 10]; // ステータス効力値増減時メッセージ
    public bool cantDefaultAttack;                 // 通常攻撃不能
    public eStatusChangeGroup kindUp;                  // 属性上限値(効果１）
    public eStatusChangeGroup kindDown;                // 属性下限値(効果２）
    /// <summary>
    /// The first index is the row, 0 for Pos and 1 for Neg, matching eStep.Up and eStep.Down. The
    /// second index is the level minus one, so level 1 or 2.
    /// </summary>
    public string[,] effectId = new string[2, 2];   // エフェクトID
    public string[,] loopEffectId = new string[2, 2]; // ループで表示するエフェクトID
    public int effectPriority;                     // エフェクト優先度
    public string[,] seId = new string[2, 2];       // SEID
    public int motionPattern;                      // モーション行動パタン
    public int invokeTiming;                       // 発動タイミング
    public int countTiming;                        // ターンカウントタイミング
    public int clearTiming;                        // 解除タイミング
    public int etcValue;                           // その他設定値
    public string iconId;                           // アイコンID
    public eIconPattern iconPattern;                    // パターン
    /// <summary>
    /// Stored as fractions: the source percentage divided by 100.
    /// </summary>
    public float[] valueRate = new float[statusNum] ;   // 効果値％
    public float[] valueAdd = new float[statusNum];     // 効果値固定値
    public float[] rate = new float[statusNum];         // 実行確率
    public int[] turn = new int[statusNum];             // 期間ターン数
    public int[] probability = new int[statusNum];      // ターン消去確率
    public int pattern;                        // ステータス増減パターン
    public eStatusChangeGroup targetKind;              // 効果対象属性
    public eStatusChangeTiming invokeMsgTiming;        // エフェクトのタイミング

    /// <summary>
    /// Fills every field from one MessagePack record, using the same layout rules as
    /// dbStatusChange.AddFromJson. Apart from paramAdd[0], the field names are the ones used as
    /// JSON keys.
    /// </summary>
    public void SetFromRaw(cacheStatusChange_raw raw)
    {
            id = raw.id;                                   // id（STRING）
            param = (int)raw.param;                       // 効力値種類
            // The raw record supplies only param2; slots 1 and 2 are zeroed, whereas the JSON path
            // reads param3 and param4 into them.
            paramAdd[0] = (int)raw.param2;                 // 効力値追加値
            paramAdd[1] = 0;
            paramAdd[2] = 0;
            statusMsg[0, 0] = raw.successUpMsg;     // ステータス効力値増減時メッセージ
            statusMsg[0, 1] = raw.successDownMsg;       // ステータス効力値増減時メッセージ
            statusMsg[0, 8] = raw.successUpMsgOwn;     // ステータス効力値増減時メッセージ
            statusMsg[0, 9] = raw.successDownMsgOwn;       // ステータス効力値増減時メッセージ

            statusMsg[0, 2] = raw.invokeMsg;        // ステータス効力発動時メッセージ
            statusMsg[0, 3] = raw.expireMsg;        // ステータス時間切れ時メッセージ
            statusMsg[0, 4] = raw.addUpMsg;         // ステータス効力値追加増減時メッセージ
            statusMsg[0, 5] = raw.addDownMsg;       // ステータス効力値追加増減時メッセージ
            statusMsg[0, 6] = raw.limitAddUpMsg;    // ステータス効力値追加増減時限界メッセージ
            statusMsg[0, 7] = raw.limitAddDownMsg;  // ステータス効力値追加増減時限界メッセージ

            statusMsg[1,0] = raw.successUpMsgE;        // ステータス効力値増減時メッセージ（敵)
            statusMsg[1,1] = raw.successDownMsgE;        // ステータス効力値増減時メッセージ（敵）
            statusMsg[1,8] = raw.successUpMsgEOwn;        // ステータス効力値増減時メッセージ
            statusMsg[1,9] = raw.successDownMsgEOwn;        // ステータス効力値増減時メッセージ

            statusMsg[1,2] = raw.invokeMsgE;			// ステータス効力発動時メッセージ（敵）
            statusMsg[1,3] = raw.expireMsgE;			// ステータス時間切れ時メッセージ（敵）
            statusMsg[1,4] = raw.addUpMsgE;             // ステータス効力値追加増減時メッセージ（敵）
            statusMsg[1,5] = raw.addDownMsgE;			// ステータス効力値追加増減時メッセージ（敵）
            statusMsg[1,6] = raw.limitAddUpMsgE;		    // ステータス効力値追加増減時限界メッセージ（敵）
            statusMsg[1,7] = raw.limitAddDownMsgE;		// ステータス効力値追加増減時限界メッセージ（敵）
            kindUp = (eStatusChangeGroup)((int)raw.kindUp);                   // 属性上限値(効果１）
            kindDown = (eStatusChangeGroup)((int)raw.kindDown);                  // 属性下限値(効果２）
            effectId[0, 0] = raw.effectPosId;      // エフェクトID
            effectId[1, 0] = raw.effectNegId;      // エフェクトID
            effectId[0, 1] = raw.effectPosId2;      // エフェクトID
            effectId[1, 1] = raw.effectNegId2;      // エフェクトID
            // Both level columns of a row get the same loop effect id, so GetLoopEffect returns
            // the same value for ranks 1 and 2 of one sign.
            loopEffectId[0, 0] = raw.loopEftPosId;      // ループで表示するエフェクトID
            loopEffectId[1, 0] = raw.loopEftNegId;      // ループで表示するエフェクトID
            loopEffectId[0, 1] = raw.loopEftPosId;      // ループで表示するエフェクトID
            loopEffectId[1, 1] = raw.loopEftNegId;      // ループで表示するエフェクトID
            effectPriority = (int)raw.effectPriority;               // エフェクト優先度
            seId[0, 0] = raw.sePosId;        // SEID
            seId[1, 0] = raw.seNegId;        // SEID
            seId[0, 1] = raw.sePosId2;        // SEID
            seId[1, 1] = raw.seNegId2;        // SEID
            motionPattern = (int)raw.motionPattern;             // モーション行動パタン
            invokeTiming = (int)raw.invokeTiming;              // 発動タイミング
            countTiming = (int)raw.countTiming;               // ターンカウントタイミング
            etcValue = (int)raw.etcValue;                  // その他設定値
            pattern = (int)raw.pattern;        // ステータス増減パターン
            iconId = raw.iconId;                      // アイコンID
            iconPattern = (eIconPattern)((int)raw.iconPattern);               // パターン

            // Each slot gets its own value, turn and probability fields, but every slot shares the
            // record's single executeRate.
            this.SetStatusNum(0, raw.valueRate0, raw.valueAdd0, 1.0f, (int)raw.turn0, (int)raw.probability0, raw.executeRate);
            this.SetStatusNum(1, raw.valueRate1, raw.valueAdd1, 1.0f, (int)raw.turn1, (int)raw.probability1, raw.executeRate);
            // Slot 2 is passed zeros, but SetStatusNum ignores the arguments for that slot anyway.
            this.SetStatusNum(2, 0, 0, 1.0f, 0, 0, 0.0f); // 現在使用されていないので固定
            this.SetStatusNum(3, raw.valueRate3, raw.valueAdd3, 1.0f, (int)raw.turn3, (int)raw.probability3, raw.executeRate);
            this.SetStatusNum(4, raw.valueRate4, raw.valueAdd4, 1.0f, (int)raw.turn4, (int)raw.probability4, raw.executeRate);

            // The target group is taken from the raw field named message.
            targetKind = (eStatusChangeGroup)((int)raw.message);               // 効果対象属性
        // Only motionPattern 1 blocks the default attack; every other value allows it.
        if (motionPattern == 1){
            cantDefaultAttack = true;
        } else {
            cantDefaultAttack = false;
        }
        //解除タイミング設定処理
        clearTiming = 0; //ビット値
        // The array is sized to the whole enum, but only Dead, EndBattle and Stop are ever filled.
        // The loop turns each true entry into one bit of clearTiming through SetClearTiming. On
        // this path a flag counts only when its raw value is exactly 1.
        bool[] exists = new bool[(int)eStatusChangeTiming.Max_Num];
        exists[(int)eStatusChangeTiming.Dead] = ((int)raw.clearDead == 1);
        exists[(int)eStatusChangeTiming.EndBattle] = ((int)raw.clearEndBattle == 1);
        exists[(int)eStatusChangeTiming.Stop] = ((int)raw.clearStop == 1);
        int maxNum = exists.Length;
        for (int idx = 0; idx < maxNum; ++idx)
        {
            if (exists[idx])
            {
                SetClearTiming((eStatusChangeTiming)idx);
            }
        }

        //エフェクトのタイミング設定処理
        invokeMsgTiming = (eStatusChangeTiming)countTiming;
        //歪みの指輪は行動前に表示したい
        if (id == "st029")
        {
            // This branch and the two below replace the countTiming-derived message timing for
            // three specific ids. AddFromJson applies the same three overrides, so both load paths
            // give equal results.
            invokeMsgTiming = eStatusChangeTiming.BeforeAction;
        }
        //癒やしの衣は行動選択開始で表示したい
        else if (id == "st016")
        {
            invokeMsgTiming = eStatusChangeTiming.BeforeAI;
        }
        //沈黙はスキルが使えないタイミングで表示したい
        else if (id == "st009")
        {
            invokeMsgTiming = eStatusChangeTiming.CantSkill;
        }
    }

    /// <summary>
    /// Writes slot num of the five per-status arrays. Percent inputs are divided by 100; for
    /// example, valueRate 150 becomes 1.5 and executeRate 80 becomes 0.8. The rate argument is not
    /// read.
    /// </summary>
    void SetStatusNum(int num, float valueRate, float valueAdd,
                      float rate, int turn, int probability, float executeRate)
    {
        if (num != 2){
            this.valueRate[num] = valueRate / 100.0f;
            this.valueAdd[num] = valueAdd;
            this.turn[num] = turn;
            this.probability[num] = probability;
            this.rate[num] = executeRate / 100.0f;
        } else {
            // Slot 2 ignores its inputs and becomes rate 1, add 0, 0 turns, probability 100 and
            // execute rate 1.
            this.valueRate[num] = 1.0f;
            this.valueAdd[num] = 0.0f;
            this.turn[num] = 0;
            this.probability[num] = 100;
            this.rate[num] = 1.0f;
        }
    }
	/// <summary>
	/// メッセージを取得
    /// </summary>
    public string GetStatusMessage(int side, eSTATUS_MESSAGE kind) 
	{
        // side must be 0 or 1, and kind's int value must be from 0 to 9, or the array index
        // throws.
        return this.statusMsg[side, (int)kind];
    }
    
    /// <summary>
    /// 指定した種類かどうか.
    /// </summary>
    public bool IsParam(eSTATUS_CHANGE_KIND kind)
    {
        // Compares against the raw int param, so any int stored there is accepted even if no enum
        // member matches.
        return (this.param ==  (int)kind);
    }
    
    /// <summary>
    /// カウント開始指定が一致しているかどうか.
    /// </summary>
    public bool IsCountTiming(eStatusChangeTiming kind)
    {
        return ((int)this.countTiming == (int)kind);
    }
        
    /// <summary>
    /// 発動タイミングが一致しているかどうか.
    /// </summary>
    public bool IsInvokeTiming(eStatusChangeTiming kind)
    {
        // Tests invokeTiming. IsInvokeMessageTiming tests invokeMsgTiming instead, which starts
        // from countTiming and can be overridden by id.
        return (this.invokeTiming == (int)kind);
    }

    /// <param name="kind">A kind.</param>
    public bool IsInvokeMessageTiming(eStatusChangeTiming kind)
    {
        return (this.invokeMsgTiming == kind);
    }
    
    /// <summary>
    /// 解除タイミングが指定したものとかを取得する.
    /// </summary>
    /// <returns><c>true</c>, if exists timing was ised, <c>false</c> otherwise.</returns>
    public bool IsClearTiming(eStatusChangeTiming timing)
    {
        // Tests the bit at the timing's int value. For example, a timing with value 3 checks 1 <<
        // 3 = 8.
        return ((this.clearTiming & (1 << (int)timing)) > 0);
    }
    
    /// <summary>
    /// 解除タイミングを追加する.
    /// </summary>
    /// <param name="timing">Timing.</param>
    public void SetClearTiming(eStatusChangeTiming timing)
    {
        // The mask keeps the shift within the 32 bits of an int; for example, a value of 33 sets
        // the same bit as 1. Bits only accumulate here; clearing to 0 is done by the loaders.
        this.clearTiming |= (1 << ((int)timing & 0x1F));
    }

    /// 効果値が指定したものかどうか.
    /// </summary>
    public string GetEffect(eStep step, int valu)
    {
        // Only levels 1 and 2 map to a column; any other valu returns null. For example,
        // (eStep.Down, 2) returns effectId[1, 1].
        if (valu > 0 && valu < 3)
        {
            return this.effectId[(int)step, valu - 1];
        }

        return null;
    }

    /// 効果値が指定したものかどうか.
    /// </summary>
    public string GetEffect(int rank)
    {
        // The sign picks the row (positive → 0, negative → 1) and the magnitude picks the level.
        // For example, rank −2 gives effectId[1, 1]. Rank 0 and magnitudes above 2 return null.
        int step = 0;
        int value = Mathf.Abs(rank);
        if (rank > 0) 
		{
			step = 0;
		}
		else if (rank < 0) 
		{
			step = 1;
		}
        if (value > 0 && value <= 2)
        {
            return this.effectId[step, value - 1];
        }

        return null;
    }

    /// 効果値が指定したものかどうか.
    /// </summary>
    public string GetSe(eStep step, int valu)
    {
        // Same mapping as GetEffect(eStep, int), applied to the sound id table.
        if (valu > 0 && valu < 3)
        {
            return this.seId[(int)step, valu - 1];
        }

        return null;
    }

    /// 効果値が指定したものかどうか.
    /// </summary>
    public string GetSe(int rank)
    {
        // Same sign and magnitude mapping as GetEffect(int), applied to seId; rank 0 or |rank| > 2
        // returns null.
        int step = 0;
        int value = Mathf.Abs(rank);
        if (rank > 0) 
		{
			step = 0;
		}
		else if (rank < 0) 
		{
			step = 1;
		}
        if (value > 0 && value <= 2)
        {
            return this.seId[step, value - 1];
        }

        return null;
    }

    /// 効果値が指定したものかどうかループで表示.
    /// </summary>
    public string GetLoopEffect(int rank)
    {
        // Same sign and magnitude mapping, applied to loopEffectId; both levels of one sign hold
        // the same id.
        int step = 0;
        int value = Mathf.Abs(rank);
        if (rank > 0) 
		{
			step = 0;
		}
		else if (rank < 0) 
		{
			step = 1;
		}
        if (value > 0 && value <= 2)
        {
            return this.loopEffectId[step, value - 1];
        }

        return null;
    }
    
    /// <summary>
    /// Appends " tag={" followed by each element and ", " (a trailing separator after the last one
    /// too), then "}". A null array appends nothing.
    /// </summary>
    private void BuildArrayString<T>(StringBuilder sb, string tag, T[] array)
    {
        if (array == null) return;
        
        sb.Append(" " + tag + "={");
        for (int ii = 0; ii < array.Length; ii++)
        {
            sb.Append(array[ii]);
            sb.Append(", ");
        }
        sb.Append("}");
    }
    
    /// <summary>
    /// Appends the two-dimensional array after the tag in nested braces, in the same form as
    /// BuildArrayString. A null array appends nothing.
    /// </summary>
    private void BuildDoubleArrayString<T>(StringBuilder sb, string tag, T[,] array)
    {
        if (array == null) return;
        
        sb.Append(" " + tag + "={");
        for (int ii = 0; ii < array.Rank; ii++)
        {
            sb.Append("{");
            for (int jj = 0; jj < array.GetLength(ii); jj++)
            {
                sb.Append(array.GetValue(ii, jj));
                sb.Append(", ");
            }
            sb.Append("}, ");
        }
		sb.Append ("}");
	}
}

//------------------------------------------------------------------------------
//
//------------------------------------------------------------------------------
public class dbStatusChange : SingletonMonoBehaviour<dbStatusChange>
{
    //====================================================================================================
    //====================================================================================================

    public static readonly string NoneID = "st000"; // id

    //	データバージョン
    const int version = 1;	 

    //====================================================================================================
    //====================================================================================================
    Dictionary<string, entityStatusChange> m_cache = new Dictionary<string, entityStatusChange>();

	/// <summary>
	/// Exposes the live cache dictionary itself; changes made through it affect every lookup.
	/// </summary>
	public Dictionary<string, entityStatusChange> dict {
		get { return this.m_cache; }
	}

    public void Clear()
    {
		this.m_cache.Clear();
    }

    /// <summary>
    /// Starts each instance with an empty cache after the base singleton setup.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();
        this.Clear();
    }

    public bool Is(string id)
    {
		if(this.m_cache.ContainsKey(id)) 
			return true ;
		return false;
    }

    /// <summary>
    /// Uses the indexer, so a later entry with the same id replaces the earlier one. This differs
    /// from dbTradeMast.Add, which keeps the first.
    /// </summary>
    public void Add(entityStatusChange entity)
    {
        this.m_cache[entity.id] = entity;
    }
    
    /// <summary>
    /// IDで取得.
    /// </summary>
    public entityStatusChange Get(string id)
    {
        // A null or unknown id falls back to the NoneID entry. An empty string is looked up as an
        // ordinary key here, unlike in the out overload.
        if (id != null && this.m_cache.ContainsKey(id))
        {
            return this.m_cache[id];
        }
        // If no entry with NoneID was loaded, this indexer throws KeyNotFoundException.
        return this.m_cache[NoneID];
    }
    
    /// <summary>
    /// IDで取得.
    /// </summary>
	public bool Get(string id, out entityStatusChange entity)
    {
        // Null, empty and unknown ids all yield the NoneID entry with a false result. The caller
        // still receives a usable entity, as long as NoneID is loaded.
        if (string.IsNullOrEmpty(id) || this.m_cache.TryGetValue(id, out entity) == false)
        {
            entity = this.m_cache[NoneID];
            return false;
        }
        return true;
    }

    /// 削除.
    public void Del(string id)
    {
        // Null and unknown ids are ignored rather than throwing.
        if (id != null && this.m_cache.ContainsKey(id))
        {
            this.m_cache.Remove(id);
        }
    }

    /// <summary>
    /// Matches on kindUp only, never on kindDown. When several entries match, which one is returned
    /// depends on dictionary enumeration order. Returns null if none match.
    /// </summary>
    public entityStatusChange GetByGroup(eStatusChangeGroup group)
    {
        foreach (var obj in this.m_cache)
        {
            if (obj.Value.kindUp == group)
                return obj.Value;
        }
        return null;
    }
    /// <summary>
    /// 全てのアイコン名を取得する
    /// </summary>
    public List<string> GetIconNameAll()
    {
        // An empty cache returns null rather than an empty list, so callers must handle null.
        if (dict == null) return null;
        if (dict.Count == 0) return null;

        List<string> nameList = new List<string>();        
        foreach (entityStatusChange data in dict.Values)
        {
            // Entries without an icon add nothing.
            if (string.IsNullOrEmpty(data.iconId)) continue;

            // Suffix "_a" marks up icons and "_b" marks down icons, followed by the level. For
            // example, iconId "ic" with Up2Down2 yields ic_a1, ic_a2, ic_b1 and ic_b2. Values
            // outside the enum add nothing, and names repeated across entries are not removed.
            switch (data.iconPattern)
            {
                case entityStatusChange.eIconPattern.None:
                    nameList.Add(data.iconId);
                    break;
                case entityStatusChange.eIconPattern.Up1:
                    nameList.Add(data.iconId + "_a1");
                    break;
                case entityStatusChange.eIconPattern.Up2:
                    nameList.Add(data.iconId + "_a1");
                    nameList.Add(data.iconId + "_a2");
                    break;
                case entityStatusChange.eIconPattern.Down1:
                    nameList.Add(data.iconId + "_b1");
                    break;
                case entityStatusChange.eIconPattern.Down2:
                    nameList.Add(data.iconId + "_b1");
                    nameList.Add(data.iconId + "_b2");
                    break;
                case entityStatusChange.eIconPattern.Up1Down1:
                    nameList.Add(data.iconId + "_a1");
                    nameList.Add(data.iconId + "_b1");
                    break;
                case entityStatusChange.eIconPattern.Up2Down2:
                    nameList.Add(data.iconId + "_a1");
                    nameList.Add(data.iconId + "_a2");
                    nameList.Add(data.iconId + "_b1");
                    nameList.Add(data.iconId + "_b2");
                    break;
            }
        }
        return nameList;
    }

    /// <summary>
    /// Expects the text to be a JSON array of objects. Each object becomes one entity through
    /// dbUtil getters, with a default for every missing key. Nothing is cleared here; LoadCache
    /// clears first.
    /// </summary>
    void AddFromJson(string text)
    {
        var list = MiniJSON.Json.Deserialize(text) as IList;
        var cache_num = list.Count;
        for (int ii = 0; ii < cache_num; ii++)
        {
            var dict = list[ii] as Dictionary<string, object>;
            var entity = new entityStatusChange();

            // Zeroes all three slots before reading param2 to param4, so missing keys leave 0.
            for (int ll = 0; ll < entity.paramAdd.Length; ll++)
            {
                entity.paramAdd[ll] = 0;
            }

            // The id defaults to null when the key is missing; Add then uses it as the dictionary
            // key, and a null key makes the indexer throw ArgumentNullException.
            entity.id = dbUtil.GetString(dict, "id", null);                            // id（STRING）

            entity.param = dbUtil.GetInt(dict, "param", 0);                                    // 効力値種類
            entity.paramAdd[0] = dbUtil.GetInt(dict, "param2", 0);                                // 効力値追加値
            entity.paramAdd[1] = dbUtil.GetInt(dict, "param3", 0);
            entity.paramAdd[2] = dbUtil.GetInt(dict, "param4", 0);

            entity.statusMsg[0, 0] = dbUtil.GetString(dict, "successUpMsg", string.Empty);      // ステータス効力値増減時メッセージ
            entity.statusMsg[0, 1] = dbUtil.GetString(dict, "successDownMsg", string.Empty);        // ステータス効力値増減時メッセージ
            entity.statusMsg[0, 8] = dbUtil.GetString(dict, "successUpMsgOwn", string.Empty);      // ステータス効力値増減時メッセージ
            entity.statusMsg[0, 9] = dbUtil.GetString(dict, "successDownMsgOwn", string.Empty);        // ステータス効力値増減時メッセージ
            
            entity.statusMsg[0, 2] = dbUtil.GetString(dict, "invokeMsg", string.Empty);           // ステータス効力発動時メッセージ
            entity.statusMsg[0, 3] = dbUtil.GetString(dict, "expireMsg", string.Empty);          // ステータス時間切れ時メッセージ
            entity.statusMsg[0, 4] = dbUtil.GetString(dict, "addUpMsg", string.Empty);       // ステータス効力値追加増減時メッセージ
            entity.statusMsg[0, 5] = dbUtil.GetString(dict, "addDownMsg", string.Empty);         // ステータス効力値追加増減時メッセージ
            entity.statusMsg[0, 6] = dbUtil.GetString(dict, "limitAddUpMsg", string.Empty);  // ステータス効力値追加増減時限界メッセージ
            entity.statusMsg[0, 7] = dbUtil.GetString(dict, "limitAddDownMsg", string.Empty);    // ステータス効力値追加増減時限界メッセージ

            entity.statusMsg[1, 0] = dbUtil.GetString(dict, "successUpMsgE", string.Empty);      // ステータス効力値増減時メッセージ
            entity.statusMsg[1, 1] = dbUtil.GetString(dict, "successDownMsgE", string.Empty);        // ステータス効力値増減時メッセージ
            entity.statusMsg[1, 8] = dbUtil.GetString(dict, "successUpMsgEOwn", string.Empty);      // ステータス効力値増減時メッセージ
            entity.statusMsg[1, 9] = dbUtil.GetString(dict, "successDownMsgEOwn", string.Empty);        // ステータス効力値増減時メッセージ

            entity.statusMsg[1, 2] = dbUtil.GetString(dict, "invokeMsgE", string.Empty);          // ステータス効力発動時メッセージ（敵）
            entity.statusMsg[1, 3] = dbUtil.GetString(dict, "expireMsgE", string.Empty);         // ステータス時間切れ時メッセージ（敵）
            entity.statusMsg[1, 4] = dbUtil.GetString(dict, "addUpMsgE", string.Empty);      // ステータス効力値追加増減時メッセージ（敵）
            entity.statusMsg[1, 5] = dbUtil.GetString(dict, "addDownMsgE", string.Empty);        // ステータス効力値追加増減時メッセージ（敵）
            entity.statusMsg[1, 6] = dbUtil.GetString(dict, "limitAddUpMsgE", string.Empty); // ステータス効力値追加増減時限界メッセージ（敵）
            entity.statusMsg[1, 7] = dbUtil.GetString(dict, "limitAddDownMsgE", string.Empty);   // ステータス効力値追加増減時限界メッセージ（敵）
            
            entity.kindUp = (eStatusChangeGroup)dbUtil.GetInt(dict, "kindUp", 0);                  // 属性上限値(効果１）
            entity.kindDown = (eStatusChangeGroup)dbUtil.GetInt(dict, "kindDown", 0);                // 属性下限値(効果２）
            // Effect and sound ids default to null, so the getters can return null even for valid
            // ranks.
            entity.effectId[0, 0] = dbUtil.GetString(dict, "effectPosId", null);    // エフェクトID
            entity.effectId[1, 0] = dbUtil.GetString(dict, "effectNegId", null);    // エフェクトID
            entity.effectId[0, 1] = dbUtil.GetString(dict, "effectPosId2", null);    // エフェクトID
            entity.effectId[1, 1] = dbUtil.GetString(dict, "effectNegId2", null);    // エフェクトID

            // As in SetFromRaw, both level columns read the same key per sign.
            entity.loopEffectId[0, 0] = dbUtil.GetString(dict, "loopEftPosId", null);    // ループで表示するエフェクトID
            entity.loopEffectId[1, 0] = dbUtil.GetString(dict, "loopEftNegId", null);    // ループで表示するエフェクトID
            entity.loopEffectId[0, 1] = dbUtil.GetString(dict, "loopEftPosId", null);    // ループで表示するエフェクトID
            entity.loopEffectId[1, 1] = dbUtil.GetString(dict, "loopEftNegId", null);    // ループで表示するエフェクトID

            entity.effectPriority = dbUtil.GetInt(dict, "effectPriority", 0);                                // エフェクト優先度
            entity.seId[0, 0] = dbUtil.GetString(dict, "sePosId", null);        // SEID
            entity.seId[1, 0] = dbUtil.GetString(dict, "seNegId", null);        // SEID
            entity.seId[0, 1] = dbUtil.GetString(dict, "sePosId2", null);        // SEID
            entity.seId[1, 1] = dbUtil.GetString(dict, "seNegId2", null);        // SEID
            
            entity.motionPattern = dbUtil.GetInt(dict, "motionPattern", 0);                       // モーション行動パタン
            entity.invokeTiming = dbUtil.GetInt(dict, "invokeTiming", 0);                        // 発動タイミング
            entity.countTiming = dbUtil.GetInt(dict, "countTiming", 0);                         // ターンカウントタイミング
            entity.etcValue = dbUtil.GetInt(dict, "etcValue", 0);                            // その他設定値
            entity.pattern = dbUtil.GetInt(dict, "pattern", 0);                             // ステータス増減パターン
            entity.iconId = dbUtil.GetString(dict, "iconId", null);                               // アイコンID
            entity.iconPattern = (entityStatusChange.eIconPattern)dbUtil.GetInt(dict, "iconPattern", (int)entityStatusChange.eIconPattern.None);                     // パターン
            
            // Keys carry the slot index, for example valueRate1 or turn3. Slot 2 is never read and
            // gets the same fixed defaults as SetStatusNum.
            for (int jj = 0; jj < entityStatusChange.statusNum; jj++)
            {
                if (jj != 2) {
                    entity.valueRate[jj] = dbUtil.GetFloat(dict, "valueRate" + jj.ToString(), 0) / 100.0f;    // 効果値％
                    entity.valueAdd[jj] = dbUtil.GetFloat(dict, "valueAdd" + jj.ToString(), 0.0f);  // 効果値固定値
                    entity.turn[jj] = dbUtil.GetInt(dict, "turn" + jj.ToString(), 0);           // 期間ターン数
                    entity.probability[jj] = dbUtil.GetInt(dict, "probability" + jj.ToString(), 0);    // ターン消去確率
                    // One shared executeRate key; when it is missing the default of 100 gives a
                    // rate of 1.0.
                    entity.rate[jj] = dbUtil.GetFloat(dict, "executeRate", 100.0f) / 100.0f;  	// 実行確率
                } else {
                    entity.valueRate[jj] = 1.0f;    // 効果値％
                    entity.valueAdd[jj] = 0.0f;  // 効果値固定値
                    entity.turn[jj] = 0;           // 期間ターン数
                    entity.probability[jj] = 100;    // ターン消去確率
                    entity.rate[jj] = 1.0f;  	// 実行確率
                }

            }
            
            // The target group comes from the key "message", matching the raw field used by
            // SetFromRaw.
            entity.targetKind = (eStatusChangeGroup)dbUtil.GetInt(dict, "message", 0);                       // 効果対象属性
            
            if (entity.motionPattern == 1)
            {
                entity.cantDefaultAttack = true;
            }
            else
            {
                entity.cantDefaultAttack = false;
            }
            
            //解除タイミング設定処理
            entity.clearTiming = 0; //ビット値
            bool[] exists = new bool[(int)eStatusChangeTiming.Max_Num];
            // These three keys default to 1, so an object that omits them is cleared on death, at
            // end of battle and on stop.
            exists[(int)eStatusChangeTiming.Dead] = (dbUtil.GetInt(dict, "clearDead", 1) == 1);
            exists[(int)eStatusChangeTiming.EndBattle] = (dbUtil.GetInt(dict, "clearEndBattle", 1) == 1);
            exists[(int)eStatusChangeTiming.Stop] = (dbUtil.GetInt(dict, "clearStop", 1) == 1);
            int maxNum = exists.Length;
            for (int idx = 0; idx < maxNum; ++idx)
            {
                if (exists[idx])
                {
                    entity.SetClearTiming((eStatusChangeTiming)idx);
                }
            }

            //エフェクトのタイミング設定処理
            entity.invokeMsgTiming = (eStatusChangeTiming)entity.countTiming;
            //歪みの指輪は行動前に表示したい
            if (entity.id == "st029")
            {
                // Same id-specific overrides as in SetFromRaw, applied after invokeMsgTiming is
                // copied from countTiming.
                entity.invokeMsgTiming = eStatusChangeTiming.BeforeAction;
            }
            //癒やしの衣は行動選択開始で表示したい
            else if (entity.id == "st016")
            {
                entity.invokeMsgTiming = eStatusChangeTiming.BeforeAI;
            }
            //沈黙はスキルが使えないタイミングで表示したい
            else if (entity.id == "st009")
            {
                entity.invokeMsgTiming = eStatusChangeTiming.CantSkill;
            }
            
            // A repeated id in the JSON overwrites the earlier entity.
            this.Add(entity);
        }
    }

    /// <summary>
    /// CSVデータベースをキャッシュから読み出す.
    /// </summary>
    /// <returns><c>true</c>, if cache was loaded, <c>false</c> otherwise.</returns>
    /// <param name="filename">Filename.</param>
    public bool LoadCache(string filename)
    {
		// Clears before checking the file, so a missing file leaves the cache empty and returns
		// false.
		this.Clear();
        string fullpath = ExternalUtil.CreateFullpath(filename, eLOAD_PATH.APPLICATION, false);
        TextReader r = new TextReader(fullpath, filename);
        if (r.Exist() == true)
        {
            this.AddFromJson(r.text);
            return true;
        }
        return false;
    }

    /// <summary>
    /// Expects the bytes to unpack to an array of cacheStatusChange_raw; each record is converted
    /// by SetFromRaw and added in array order.
    /// </summary>
    void AddFromMsgPack(byte[] bytes)
    {
        var ctx = new MsgPack.ObjectPacker();
        var csvs = ctx.Unpack<cacheStatusChange_raw[]>(bytes);
        for (int ii = 0; ii < csvs.Length; ii++)
        {
            var entity = new entityStatusChange();
            entity.SetFromRaw(csvs[ii]);
            this.Add(entity);
        }
    }

    public bool LoadMessagePack(string filename)
    {
        CacheReader reader = new CacheReader();
        reader.Initialize(filename, eLOAD_PATH.APPLICATION, true);
        if (reader.Exist() == true)
        {
            // Clearing happens only once the file is known to exist; a missing file leaves the
            // previous contents untouched.
            this.Clear();
            this.AddFromMsgPack(reader.GetAllBytes());
            reader.Terminate();
            return true;
        }
        reader.Terminate();
        return false;
    }
}
