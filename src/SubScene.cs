/*
 * Base for the timed sub-events in a party's progress, holding each event's kind, start time, log
 * data and a fixed drop item. Subclasses override Init, Load/IsLoaded and CoroutineUpdate.
 * UpdateItem reads the drop from the progress entity and starts loading its display. PlayDropItem
 * later creates and plays that drop at m_dropPos, and IsPlayDropItem polls it, all keyed by
 * partyNum. OnEntrySetValue supplies partyNum and the bar icon. ForceFinish and Clear both go
 * through OnFinish, which requests the icon change and sets the flag that GetEnd returns.
 */
using UnityEngine;
using System;
using System.Collections;

/// <summary>
/// 事件演出ベース
/// 共通処理
/// </summary>
public class SubScene
{
	const float TIME_TREASUR_WAIT_BEFORE = 0.5f;	//!< 宝物開始待ち時間（演出開始時点を0とする）
	const float TIME_TREASUR_WAIT_CENTER = 1.0f;	//!< イベントスキップ待ち時間（TIME_TREASUR_WAITからの経過時間）
	const float TIME_TREASUR_WAIT_AFTER = 1.0f;		//!< 演出最後待ち時間（演出開始はTIME_TREASUR_WAIT_BEFORE、演出開始点を0とする、TIME_TREASUR_WAIT_CENTERは考慮に入らない）

	public SubScene(eKind _kind, TimeSpan _time, TimeSpan _logspan ,string _logid)
	{
		time = _time;
		kind = _kind;
		logid = _logid;
		logspan = _logspan;
	}

	public TimeSpan time{ get; protected set;}
	public eKind    kind{ get; protected set;}	//!< イベント種別（Eventのみサブクラス生成、サブクラス化するほどではない判定のみで使う場合はこっち）
	public string	logid{ get; protected set;}	//!< ログID
	public TimeSpan logspan{ get; protected set;}
	
	protected string	m_itemId;				//!< 固定ドロップアイテムID
	protected int		m_itemNum;				//!< 固定ドロップアイテム数
	public string		itemId{get{return m_itemId;}}
	public int			itemNum{get{return m_itemNum;}}

	/// <summary>
	/// Defaults to 1, so drop-item calls have a party number even before OnEntrySetValue runs.
	/// </summary>
	protected int m_partyNum = 1;
	public int partyNum{get{return m_partyNum;}}

	protected euiProgressBarIcon m_barIcon;
	public Vector3 m_dropPos;	//! ドロップオブジェクトの出現位置

	private bool isEnd;

	public enum eKind
	{
		Event,
		Battle,
		Treasure,
		System,
	}

	public virtual void Init(entityProgressDetails entity)
	{
	}

	public virtual void UpdateItem(entityProgressDetails entity)
	{
		// Both fields are overwritten from the entity; if the id comes back empty, loading is
		// skipped.
		entity.GetBattleDropItem(out m_itemId, out m_itemNum);
		LoadDropItem();
	}
    /// <summary>
    /// Builds the bundle filename as path, then the first LOD prefab name, then ".unity3d"; an
    /// empty id or an unknown kind yields false with both outs null.
    /// </summary>
    public static bool GetFileInfo(string objId, out string filename, out string prefabname)
    {
		if ( !string.IsNullOrEmpty(objId) )
		{
			objKind obj_kind = SingletonMonoBehaviour<dbObjKind>.instance.Get(objId);
			if ( obj_kind != null )
			{
				prefabname = obj_kind.lodPrefab[0];
				filename = obj_kind.path + prefabname + ".unity3d";

				// Because filename always ends in ".unity3d", only an empty prefab name makes this
				// false.
				return !string.IsNullOrEmpty(filename) && !string.IsNullOrEmpty(prefabname);
			}
		}
		filename	= null;
		prefabname	= null;
		return false;
    }

	public void OnEntrySetValue(int partyNum, euiProgressBarIcon icon)
	{
		m_partyNum	= partyNum;
		m_barIcon	= icon;
	}

	protected virtual void OnFinish()
	{
		// Repeated calls request the icon change again each time.
		if (m_barIcon != null)
		{
			m_barIcon.RequestChangeIcon();
		}
		isEnd = true;
	}

	//! 強制イベント演出終了
	public void ForceFinish()
	{
		OnFinish();
	}

	public virtual bool GetEnd()
	{
		return isEnd;
	}

	public virtual void Clear()
	{
		OnFinish();
	}
	public virtual void Load()
	{
	}
	
	public virtual bool IsLoaded()
	{
		return true;	//ロード必要なし
	}



	//! 演出更新
	public virtual IEnumerator CoroutineUpdate(SubParty party)
	{
		// Waits one end-of-frame and returns without setting the end flag.
		yield return new WaitForEndOfFrame();
	}

	protected virtual float GetNowDX(SubParty party)
	{
		if (party != null)
		{
			// Elapsed ticks are integer-divided to whole milliseconds before the float step. For
			// example, party time 12.5 s minus event time 10 s gives 2500 ms, which becomes 2.5,
			// then is multiplied by SpeedXPS.
			return (party.GetTimeSpan() - time).Ticks / TimeSpan.TicksPerMillisecond / 1000f * SingletonMonoBehaviour<SubPartyMng>.instance.SpeedXPS;
		}
		return 0;
	}

	//ドロップアイテム表示Load
	public void LoadDropItem()
	{
		if ( !string.IsNullOrEmpty(m_itemId) )
		{
			Earth.BattleUI.DropItem.Load(partyNum, m_itemId);
		}
	}

	//ドロップアイテム表示
	public void PlayDropItem(bool dropOnly)
	{
		if ( !string.IsNullOrEmpty(m_itemId) )
		{
			// The slot is fixed at 1, so Create and Play address the same drop.
			int No = 1;
			Earth.BattleUI.DropItem.Create(partyNum, No, m_itemId, m_itemNum, m_dropPos);
			Earth.BattleUI.DropItem.Play(partyNum, No, dropOnly);
		}
	}

    public void SetDropPos(Transform trans)
	{
        // A null transform places the drop at the world origin.
        m_dropPos = (trans != null) ? trans.position : Vector3.zero;
    }

    public void SetDropPos(Vector3 pos)
    {
        m_dropPos = pos;
    }

	// ドロップアイテムの演出が再生中か
	public bool IsPlayDropItem()
	{
		return Earth.BattleUI.DropItem.IsPlay(partyNum);
	}
}
