/*
 * Tracks a character's active status changes keyed by id, each holding a clamped rank, a turn
 * counter and the table row it was built from in dbStatusChange. Add creates or stacks an entry,
 * Count advances counters at a given timing and rolls whether each due status ends, and Delete and
 * the Clear methods remove entries. Whenever an entry is removed and statusChangeCb is called for
 * it, its rank is first set to 0, so a listener can apply whatever rank it receives, including 0
 * to undo the effect. The workStatus field is only scratch space reused by the loops.
 */
using UnityEngine;
using System.Collections.Generic;


/// <summary>
/// One active status: rank is its signed strength, count the turns counted since it was applied or
/// restacked, and entity the table row whose per-rank arrays are read at GetRankIndex.
/// </summary>
public class StatusAddition{
	public string id;  			// ID
	public int count;			// カウント値
	public int rank;			// ランク
	public entityStatusChange entity;

	public StatusAddition(){}

	public StatusAddition(StatusAddition src){
		id 		= src.id;
		count 	= src.count;
		rank 	= src.rank;
		entity 	= src.entity;
	}

	/// <summary>
	/// Maps rank -2..2 onto array slots 0..4, e.g. rank -1 reads slot 1 and rank 2 reads slot 4.
	/// </summary>
	public int GetRankIndex(){return rank + 2;}

	public bool IsRank( int n ){return rank == n; }
	public int GetRank(){return rank;}

    /// <summary>
    /// Adds num, then clamps by entity.pattern: 0 allows 0..1, 1 allows 0..2, 2 allows -2..2, and
    /// any other pattern keeps the 0..1 default. So on pattern 1, rank 1 plus 3 gives 2, and rank 1
    /// minus 3 gives 0.
    /// </summary>
    public void AddRank( int num ) {
        int max = 1;
        int min = 0;
		if (entity.pattern == 0) {
            max = 1;
            min = 0;
		}
		else if (entity.pattern == 1) {
            max = 2;
            min = 0;
		} 
		else if (entity.pattern == 2) {
            max = 2;
            min = -2;
		}

		rank += num;
		if( rank > max ) {
			rank = max;
		} else if( rank < min ) {
			rank = min;
		}
	}

	public float GetValueRate(){
		return entity.valueRate[GetRankIndex()];
	}

	public float GetValueAdd(){
		return entity.valueAdd[GetRankIndex()];
	}

	public int GetTurn(){
		return entity.turn[GetRankIndex()];
	}

	/// <summary>
	/// Turns left, never negative: turn 3 with count 1 gives 2, and with count 5 gives 0.
	/// </summary>
	public int GetRestTurn(){
		return Mathf.Max(GetTurn() - count, 0);
	}
		
	public float GetRate(){
		return entity.rate[GetRankIndex()];
	}

    /// <summary>
    /// A positive rank is matched against kindUp; a rank of 0 or below is checked against kindDown.
    /// </summary>
    public bool IsGroup( eStatusChangeGroup group ) {
        if (GetRank() > 0) {
            return entity.kindUp == group;
		}
		else {
			return entity.kindDown == group;
		}
	}
}

public class CharaStatusManager {

	/// <summary>
	/// Per-call callback for CheckInvoke and Count; kind 0 means the status fired, and 1 means only
	/// its message should be shown.
	/// </summary>
	public delegate void StatusChangeCb( StatusAddition stAdd, int kind );
    public delegate void StatusChangeTriggerCallback(StatusAddition status);
    public Dictionary<string, StatusAddition> status = new Dictionary<string, StatusAddition>();
    /// <summary>
    /// Notified after each add, stack or removal; listeners read the rank from the entry, which is
    /// 0 on removal.
    /// </summary>
    public StatusChangeTriggerCallback statusChangeCb;
    private StatusAddition workStatus;

    public CharaStatusManager() {}

    public void SetStatusChangeCallback(StatusChangeTriggerCallback cb) {
        statusChangeCb = cb;
    }

	/// <summary>
	/// Drops all entries and the listener without notifying anyone, unlike Clear.
	/// </summary>
	public void Init(){
        status.Clear();
		statusChangeCb = null;
	}

    /// <summary>
    /// Stacking an existing id adds num to its rank and restarts its count; a new id loads its row
    /// from dbStatusChange and starts from rank 0. isOwn starts count at -1, so the first Count
    /// call brings it to 0 instead of 1. An entry whose rank comes out 0 is never kept: a stacked
    /// one is deleted and a new one is dropped, e.g. Add(id, -1) on a pattern 0 row clamps to 0 and
    /// stores nothing.
    /// </summary>
    public void Add(string id, int num = 1, bool isOwn = false) {
        // ステータス追加
        // 既に変動中だった場合、ランクだけ追加する
        if (status.ContainsKey(id)) {
            status[id].AddRank(num);
            if (isOwn) {
                status[id].count = -1; // ターンを合わせる為に初めは-1でスタートする
            } else {
                status[id].count = 0;
            }
            // Opposite stacks cancel out, e.g. rank 1 plus -1 on a pattern 2 row, and Delete then
            // notifies with rank 0.
            if (status[id].IsRank(0)) {
                Delete(id);
            } else {
                if (statusChangeCb != null) {
                    statusChangeCb(status[id]);
                }
            }
        } else {
            StatusAddition st = new StatusAddition();
            st.entity = dbStatusChange.instance.Get(id);
            st.id = id;
            st.AddRank(num);

            if (isOwn) {
                st.count = -1; // ターンを合わせる為に初めは-1でスタートする
            } else {
                st.count = 0;
            }

            // Param 46 or 48, or param 40 whose rate at the new rank is exactly 1.0, first lifts
            // every status that clears on Stop; this runs before the new entry is stored, so it
            // cannot remove itself.
            bool isClear = false;
            switch (st.entity.param)
            {
                case 40:
                    isClear = (st.GetRate() == 1.0f);
                    break;

                case 46:
                case 48:
                    isClear = true;
                    break;
            }
            if (isClear)
            {
                ClearStop();
            }

            if (st.GetRank() != 0) {
                status.Add(id, st);
                if (statusChangeCb != null) {
                    statusChangeCb(st);
                }
            }
        }
    }

    /// <summary>
    /// Removes the entry; its rank is zeroed and the listener told only when a listener is set,
    /// otherwise the entry keeps its rank.
    /// </summary>
    public void Delete(string id) {
        // ステータス削除

        if (status.ContainsKey(id)) {
            StatusAddition st = status[id];
            status.Remove(id);
            if (statusChangeCb != null) {
                st.AddRank(-st.GetRank()); // 反映を解除する
                statusChangeCb(st);
            }
        }
    }
	
	/// <summary>
	/// Rank 0 never matches either direction; up picks positive ranks, otherwise negative ranks.
	/// </summary>
	public bool IsStatus( string id, bool up ) {
		foreach( string key in status.Keys ) {
			if( id == key ) {
				if( status[key].GetRank() > 0 && up) {
					return true;
				}
				else if( status[key].GetRank() < 0 && !up ) {
					return true;
				}
			}
		}
        return false;
    }

    /// <summary>
    /// True if any active status uses this param, whatever its rank.
    /// </summary>
    public bool IsStatusParam(int param)
    {
        foreach (string key in status.Keys) {
            if (status[key].entity.param == param) {
                return true;
			}
		}
        return false;
    }

    public bool IsStatusParam(int param, bool up)
    {
        foreach (string key in status.Keys) {
            if (status[key].entity.param == param)
            {
                if (status[key].GetRank() > 0 && up)
                {
                    return true;
                }
                else if (status[key].GetRank() < 0 && !up)
                {
                    return true;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Same test as StatusAddition.IsGroup over all entries, except that rank 0 entries never
    /// match.
    /// </summary>
    public bool IsStatusGroup(eStatusChangeGroup group)
    {
        foreach (string key in status.Keys) {
            if (status[key].GetRank() > 0 && status[key].entity.kindUp == group) {
                return true;
            }
            else if(status[key].GetRank() < 0 && status[key].entity.kindDown == group) {
                return true;
            }
        }
        return false;
    }
    
    /// <summary>
    /// Zeroes every rank and notifies, except for entries whose param is 47, then empties the
    /// dictionary after the loop.
    /// </summary>
    public void Clear() {

        foreach (string key in status.Keys) {
            workStatus = status[key];
            workStatus.AddRank(-workStatus.GetRank());
            if (workStatus.entity.param != 47)
            {
                statusChangeCb(workStatus);
            }
        }
		status.Clear();
	}

    // 所属グループのステータス除外
    public List<string> ClearStatusWithGroup(eStatusChangeGroup group) {
        // Matches are collected first and deleted after the loop because a Dictionary cannot be
        // changed while it is enumerated. Each match is notified here with rank 0 and again by
        // Delete.
        List<string> list = new List<string>();
        foreach (string key in status.Keys) {
            workStatus = status[key];
            if ((workStatus.GetRank() > 0 && workStatus.entity.kindUp == group) ||
                workStatus.GetRank() < 0 && workStatus.entity.kindDown == group) {
                workStatus.AddRank(-workStatus.GetRank());
                statusChangeCb(workStatus);

                list.Add(key);
            }
        }
		foreach( string key in list ) {
			Delete( key );
		}

        return list;
	}

    // デフォルトアタック不可ステータス一括クリア
    public List<string> ClearStatusWithCantDefaultAttack()
    {
        // Removes every status whose row is flagged cantDefaultAttack and returns their ids.
        List<string> list = new List<string>();

        foreach (string key in status.Keys) {
            // デフォルトアタック制御対象ステータスの場合、クリア対象とする
            if (status[key].entity.cantDefaultAttack) {
                list.Add(key);
            }
        }

        foreach (string key in list) {
            Delete(key);
        }

        return list;
    }
    
    // 死亡クリア
	public void ClearDead(){
        // Statuses that clear on death are zeroed and notified here, then removed through Delete,
        // which notifies them again.
        List<string> list = new List<string>();
        foreach( string key in status.Keys ) {
            workStatus = status[key];
            if (workStatus.entity.IsClearTiming(eStatusChangeTiming.Dead)) {
                workStatus = status[key];
                workStatus.AddRank(-workStatus.GetRank());
                statusChangeCb(workStatus);

                list.Add(key);
            }
        }
		foreach( string key in list ) {
            if (status.ContainsKey(key)) {
                Delete(key);
            }
		}
	}

    // 戦闘終了時のクリア処理
	public List<string> ClearEndBattle(){
		
		// The list gathers two kinds of ids: first, for every status that fires at EndBattle with
		// kind STATUS_CHANGE, the entity ids of all statuses in its targetKind group; second, the
		// keys of statuses that clear at EndBattle. An id can appear more than once, and the
		// ContainsKey check skips the repeats once the first Delete has removed it.
		List<string> list = new List<string>();
        foreach( string key in status.Keys ) {
            workStatus = status[key];
            if (workStatus.entity.IsInvokeTiming(eStatusChangeTiming.EndBattle) &&
                workStatus.entity.IsParam(eSTATUS_CHANGE_KIND.STATUS_CHANGE)) {
                foreach( string k in status.Keys ) {
                    StatusAddition e = status[k];
                    if(e.IsGroup(workStatus.entity.targetKind)){
                        list.Add(e.entity.id);
                    }
                }
            }
        }

		foreach( string key in status.Keys ) {
			workStatus = status[key];
			if( workStatus.entity.IsClearTiming( eStatusChangeTiming.EndBattle ) ) {
				workStatus = status[key];
				workStatus.AddRank( -workStatus.GetRank() ); // 反映を解除する
				statusChangeCb( workStatus );
				list.Add( key );
			}
		}
		foreach( string key in list ) {
			if( status.ContainsKey( key ) ) {
				Delete( key );
			}
		}
		return list;
	}

    // 停止でクリアされるステータスを一括解除する
    public List<string> ClearStop(){
 		// Collects the keys of statuses that clear on Stop, then deletes them so each removal
 		// notifies statusChangeCb.
 		List<string> list = new List<string>();

 		foreach( string key in status.Keys ) {
 			if( key != null ) {
 				entityStatusChange workStatusChange = status[key].entity;
 				if( workStatusChange.IsClearTiming( eStatusChangeTiming.Stop ) ) {
 					list.Add( key );
 				}
 			}
 		}
 		
		foreach( string key in list ) {
			Delete( key );
		}
		return list;
	}

    /// <summary>
    /// Only reports; no count, rank or entry is changed.
    /// </summary>
    public void CheckInvoke( eStatusChangeTiming timing, StatusChangeCb cb ) {
        foreach( string key in status.Keys ) {
            workStatus = status[key];
            if( workStatus.entity.IsInvokeTiming( timing ) ) {
                cb(workStatus, 0);
            }
        }
    }
    public List<StatusAddition> GetStatusAdditionTiming( eStatusChangeTiming timing ) {
		List<StatusAddition> list = new List<StatusAddition>();
        foreach( string key in status.Keys ) {
            workStatus = status[key];
            if( workStatus.entity.IsInvokeTiming( timing ) ) {
                list.Add( status[key] );
            }
        }
		return list;
	}

    /// <summary>
    /// isEnemy picks message variant 1, otherwise variant 0.
    /// </summary>
    public List<string> GetInvokeMessage( eStatusChangeTiming timing, bool isEnemy ) {
        List<string> list = new List<string>();
        foreach( string key in status.Keys ) {
            workStatus = status[key];
            if( workStatus.entity.IsInvokeMessageTiming( timing ) ) {
                list.Add(workStatus.entity.GetStatusMessage( isEnemy?1:0, eSTATUS_MESSAGE.invokeMsg ));
            }
        }
        return list;
    }

    /// <summary>
    /// Advances count for statuses counted at this timing. Once count reaches the turn value at the
    /// current rank, the status ends if its chance beats svBattleMng.Rand(0, 100). Failed rolls and
    /// statuses not yet due get kind 1 only when they also have a message at this timing.
    /// </summary>
    public void Count( eStatusChangeTiming timing, StatusChangeCb cb ) {
        List<string> list = new List<string>();
        foreach( string key in status.Keys ) {
            workStatus = status[key];
            if( workStatus.entity.IsCountTiming( timing ) ) {
                workStatus.count += 1;
                // With turn 1, a status added with isOwn goes from -1 to 0 on the first call and
                // is due on the second; without isOwn it is due on the first.
                if( workStatus.count >= workStatus.entity.turn[workStatus.GetRankIndex()] ) {

                    int rate1 = (workStatus.entity.probability[workStatus.GetRankIndex()]);

                    //作成テーブルの規定値を満了した後は、ターンごとに確率＋10%毎ターン（発動ターンが来たときはまだ＋10%しない）
                    int rate2 = rate1
                        + ( rate1 * Mathf.Max(0, (workStatus.count-workStatus.entity.turn[workStatus.GetRankIndex()])) * 10 /100 );

                    // Example: probability 50 and turn 3 give 50 at count 3 and 50 + 50*2*10/100 =
                    // 60 at count 5. Integer division drops fractions, so probability 4 gains
                    // nothing until count minus turn reaches 3.
                    if( rate2 > svBattleMng.Rand( 0, 100 ) ) {
                        list.Add(workStatus.id);
                        cb(workStatus, 0);
                    }
                    else if( workStatus.entity.IsInvokeMessageTiming( timing ) ) {
                        cb(workStatus, 1);	// メッセージだけだす
                    }
                }
                else if( workStatus.entity.IsInvokeMessageTiming( timing ) ) {
                    cb(workStatus, 1);	// メッセージだけだす
                }
            }
        }
        // Fired statuses are removed after the loop, directly rather than through Delete, with the
        // same zero-rank notification.
        for ( int i = 0; i < list.Count; ++i ) {
            StatusAddition meStatus = status[list[i]];
            status.Remove(list[i]);
            if (statusChangeCb != null) {
                meStatus.AddRank(-meStatus.GetRank()); // 反映を解除する
                statusChangeCb(meStatus);
            }
        }
    }

    // ステータスの情報を取得する
	public StatusAddition GetStatusChangeData(string id)
	{
		// Returns null for a null or empty id, or for one with no active entry.
		if(string.IsNullOrEmpty(id))
		{
			return null;
		}

		if(status.ContainsKey(id))
		{
			return status[id];
		}
		return null;
	}

    // 指定のパラメータを持つステータスの情報を返す
    public StatusAddition GetActionStatusChange(eSTATUS_CHANGE_KIND kind)
	{
		// Returns the first entry whose param equals kind; with several matches, which one wins
		// depends on dictionary enumeration order.
		foreach( string key in status.Keys ) {
			workStatus = status[key];
			if( (int)kind == workStatus.entity.param ) {
				return workStatus;
			}
		}
		return null;
	}
}
