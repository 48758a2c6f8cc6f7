/*
 * Holds one map object's master fields, player-saved state and runtime state, with helpers over
 * them. The position helpers convert between the stored initial position and the current one using
 * the continent's terrain rotation. The production helpers take completion times from dbObjGrade
 * rows for the current grade, and grade-up spends an item and raises grade locally. objFlag is a
 * bit set saved as a decimal string. Display distance and the label minimum are overridden for
 * effect objects and some target icons before falling back to the object's own values.
 */
using System.Collections.Generic;
using MsgPack;
using UnityEngine;

public class objMap : ObjectBase
{
	public string id;
	public string kind;
	public string planetid;
	public string continentid;
	public string areaid;
	public Vector3 posInitial;
	public Vector3 rot;
	public int labelkind;
	public string labelid;
	public int labelmin;
	public int labelmax;
	public int discovery_master;	// マスタから取ってくるフラグ
	public int rankpoint;
	public int routenodeid;
	public int routepathid;
	public float speed;
	public float height;
	public bool roundtrip;
	public bool loop;
	public string bgid;
	public int camp;
	public bool facility;

	// 以下、プレイヤーセーブフラグ
	public int limited;	// 表示・非表示
	public int discovery;	// 状態
	public int touchCnt;
	public eOBJ_FLAG objFlag;

	// ゲーム中情報
	public objKind wObjKind;
	public Vector3 pos;
	private Vector3 _pos_xyz = Vector3.zero;
	public Vector3 pos_xyz { get { return _pos_xyz; } }
	public bool readygo;
	public bool unit;
	public float dis;
	/// <summary>
	/// 30 is also the value RevertLoadPriority restores, so the two must match.
	/// </summary>
	public int loadPriority = 30;
	public bool absolute;
	public bool fixture;
	public int labelIcon;
	public eTARGETICON targetIcon;		// 大きいターゲットアイコンのIDを持つ
	public bool missionNew;
	public bool missionClear;
	public bool missionComplete;
	public int missionLock;
	public bool firstAnim;
	public int m_handleInfo;
	public bool update;
	public bool isAlive;
	public float generateTime;
	public bool isBattle;
	public int grade;
	public long prodCompDt;
	public eMAP_FIND eFind;
	public int findPartyNum;
	public string FindID;
	public int ticket;
	public string param_str1;
	public string param_str2;
	public int param_i1;
	public int param_i2;
	public float param_f1;
	public float param_f2;
	public string touchParent;
	public List<string> touchChilds;
	public bool m_bInDict;
	public bool m_bInFixturesBounding;
	public Vector3 dirEarthToMap;
	public Vector3 rotInitial;

	public objMap()
	{
		touchChilds = new List<string>();
	}

	public bool isLimited
	{
		get { return limited > 0; }
		set { limited = value ? 1 : 0; }
	}
	public void SetDisp(bool enableDisp)
	{
		isLimited = !enableDisp;
	}
	/// <summary>
	/// The setter does nothing when limited is 0. Otherwise true writes 2 and false writes 1.
	/// Setting isLimited to true afterwards writes 1, which drops the in-period state.
	/// </summary>
	public bool isWithinThePeriod
	{
		get { return (limited == 2); }
		set
		{
			if (limited == 0)
			{
				return;
			}
			limited = (value ? 2 : 1);
		}
	}

	/// <summary>
	/// Also passes the priority to the live unit with the same id, if objMng has one.
	/// RevertLoadPriority only resets this field.
	/// </summary>
	public void ChangeLoadPriority(int priority)
	{
		this.loadPriority = priority;

		objUnit unit = SingletonMonoBehaviour<objMng>.instance.GetUnit(this.id);
		if (unit != null) unit.ChangeLoadPriority(priority);
	}

	public void RevertLoadPriority()
	{
		this.loadPriority = 30;
	}
	/// <summary>
	/// Works as the inverse of SetupPos: it undoes the continent's rotation on pos (yaw applied
	/// after pitch and roll) to get posInitial and caches that XYZ. Without terrain info,
	/// posInitial just copies pos.
	/// </summary>
	public void SetupPosInitial()
	{
		TerrainBaseInfo info = SingletonMonoBehaviour<TerrainUpdater>.instance.GetTerrainInfo(continentid);
		
		if (info != null)
		{
			Quaternion q = Quaternion.Euler(0, info.bunchInfo.euler.y, 0) * Quaternion.Euler(info.bunchInfo.euler.x, 0, info.bunchInfo.euler.z);
			Vector3 xyz = Quaternion.Inverse(q) * EarthUtil.NWH2XYZ(pos);
			this.posInitial = EarthUtil.XYZ2NWH(xyz);
			this._pos_xyz = xyz;
		}
		else
		{
			this.posInitial = this.pos;
		}
	}

	/// <summary>
	/// Rotates posInitial by the same quaternion to get pos and the cached XYZ. Without terrain
	/// info, pos resets to posInitial only when globalToInitial is true, and pos_xyz keeps its old
	/// value.
	/// </summary>
	public void SetupPos(bool globalToInitial = true)
	{
		TerrainBaseInfo info = SingletonMonoBehaviour<TerrainUpdater>.instance.GetTerrainInfo(continentid);
		if (info != null)
		{
			// NWH値→XYZ値に変換
			// 回転情報を作成
			Quaternion q = Quaternion.Euler(0, info.bunchInfo.euler.y, 0) * Quaternion.Euler(info.bunchInfo.euler.x, 0, info.bunchInfo.euler.z);
			Vector3 xyz = q * EarthUtil.NWH2XYZ(this.posInitial);
			this.pos = EarthUtil.XYZ2NWH(xyz);
			this._pos_xyz = xyz;
		}
		else if (globalToInitial)
		{
			this.pos = this.posInitial;
		}
	}

	public string GetTopChildId()
	{
		if (this.touchChilds != null && this.touchChilds.Count > 0)
		{
			return this.touchChilds[0];
		}
		return null;
	}

	// 生産施設かどうかを返す
	public bool IsProductionFacility()
	{
		if (facility && SingletonMonoBehaviour<dbObjGrade>.instance.Is(id))
		{
			return true;
		}
		return false;
	}

	/// <summary>
	/// prodCompDt changes only when production is possible and a positive refill time is given.
	/// </summary>
	public void SetupProduce(long lastRefillDt)
	{
		if (this.CanProduce() && lastRefillDt > 0)
		{
			// 生産完了時刻をセットする
			this.prodCompDt = lastRefillDt + this.GetProduceTime();
		}
	}
	public long GetProduceTime()
	{
		if (this.CanProduce())
		{
			// マスタから時間を取得する
			entityObjGrade data = SingletonMonoBehaviour<dbObjGrade>.instance.Get(this.id, this.grade);
			// Needs dbObjGrade to hold a row for this id and grade.
			return data.time;
		}
		return 0;
	}

	public bool CanProduce()
	{
		if (this.discovery == 6 && this.IsProductionFacility())
		{
			return true;
		}
		return false;
	}

	public bool IsProduce() // 生産完了時刻が設定されていればtrue
	{
		if (this.prodCompDt > 0)
		{
			return true;
		}
		return false;
	}

	public void SetProduce(long startDt = 0)
	{
		// マスタから時間を取得する
		entityObjGrade data = SingletonMonoBehaviour<dbObjGrade>.instance.Get(this.id, this.grade);
		// A startDt of 0 means start now. Example: start 1000 and a grade time of 600 give 1600.
		this.prodCompDt = (startDt == 0? EarthUtil.NowUnixTime(): startDt) + data.time;
	}

	public long GetProduceStartDt()
	{
		// マスタから時間を取得する
		entityObjGrade data = SingletonMonoBehaviour<dbObjGrade>.instance.Get(this.id, this.grade);
		// Works as the inverse of SetProduce, so the result only has meaning after prodCompDt has
		// been set for the current grade.
		return this.prodCompDt - data.time;
	}

	public long GetProduceCompleteDt()
	{
		return this.prodCompDt;
	}

	public long GetProduceCompleteSpan()
	{
		long span = this.prodCompDt - EarthUtil.NowUnixTime();
		
		if (span < 0)
		{
			span = 0;
		}

		return span;
	}

	// 生産が終わっているかどうか
	public bool IsProductionComplete()
	{
		// 生産が開始されていなければ生成できるアイテムは無い
		if( this.prodCompDt == 0 ) return false;

		long now = EarthUtil.NowUnixTime();

		// Complete only once now is past prodCompDt. Example: prodCompDt 1000 is complete at 1001,
		// not at 1000.
		if( this.prodCompDt + 1 > now ) return false;

		return true;
	}

	public bool IsLimitGrade()
	{
		return SingletonMonoBehaviour<dbObjGrade>.instance.IsLimitGrade(this.id, this.grade);
	}
	public bool CanPayCostGradeUp()
	{
		if( !IsLimitGrade() )
		{
			// Checks whether the next grade's cost can be paid with the held count of item
			// "ITMG0001".
			return SingletonMonoBehaviour<dbObjGrade>.instance.CanPayCost(this.id, this.grade+1, SingletonMonoBehaviour<dbUser>.instance.CountItem( "ITMG0001" )); 
		}
		return false;
	}
	public int CostGradeUp()
	{
		if (!this.IsLimitGrade())
		{
			return SingletonMonoBehaviour<dbObjGrade>.instance.Cost(this.id, this.grade+1);
		}
		return 0;
	}
	public void GradeUp()
	{
		if (this.IsLimitGrade())
		{
			return;
		}
		// Spends the item locally and asks SessionMng to upgrade. Then it raises grade and
		// restarts production from now, because the completion time depends on grade.
		int cost = this.CostGradeUp();
		// クライアント上でコスト支払い時に即時反映させる
		SingletonMonoBehaviour<dbUser>.instance.AddItem("ITMG0001", -cost);
		SingletonMonoBehaviour<SessionMng>.instance.FieldUpgradeFacility(this.id);
		// コールバックでgradeをインクリメント
		CBGradeUp(null);
	}
	private void CBGradeUp(CommData data)
	{
		++this.grade;

		// 生産済み時間に変化があるので、生産時間を0から計算し直さなければならない
		this.SetProduce(0);
	}

	public bool TryGetItemInfo(bool rare, out string item_id, out int item_cnt)
	{
		return SingletonMonoBehaviour<dbObjGrade>.instance.TryGetItemInfo(this.id, this.grade, rare, out item_id, out item_cnt);
	}

	public entityObjGrade GetObjGrade()
	{
		return SingletonMonoBehaviour<dbObjGrade>.instance.Get(this.id, this.grade);
	}

	/// <summary>
	/// Effect objects come first, then target icons, then dbKirakiraMast display, and finally the
	/// kind's own distance.
	/// </summary>
	public float GetDisDraw()
	{
		if (SingletonMonoBehaviour<objMng>.instance.IsEffectObject(this.id))
		{
			return 1600f;
		}
		switch (this.targetIcon)
		{
		case eTARGETICON.NIKUOJI:
		case eTARGETICON.NIKUMORI:
			return 8000f;
		case eTARGETICON.BLUEGATE:
			return 1600f;
		}

		if (SingletonMonoBehaviour<dbKirakiraMast>.instance.IsDisp(this.id))
		{
			return 8000;
		}

		return this.wObjKind.disDraw;
	}

	public int GetLabelMin()
	{
		if (SingletonMonoBehaviour<objMng>.instance.IsEffectObject(this.id))
		{
			return 2;
		}
		switch (this.targetIcon)
		{
		case eTARGETICON.NIKUOJI:
		case eTARGETICON.NIKUMORI:
			return 0;
		case eTARGETICON.BLUEGATE:
			return 2;
		}

		return this.labelmin;
	}

	public int GetLabelMax()
	{
		return this.labelmax;
	}

	/// <summary>
	/// Null or empty resets the flags to NONE. A non-numeric string leaves objFlag unchanged.
	/// </summary>
	public void GeneralDataToObjFlag(string generalData)
	{
		if (string.IsNullOrEmpty(generalData))
		{
			objFlag = eOBJ_FLAG.NONE;
		}
		else
		{
			int intFlag;
			if (int.TryParse(generalData, out intFlag))
			{
				objFlag = (eOBJ_FLAG)intFlag;
			}
		}
	}

	public string ObjFlagToGeneralData()
	{
		int intFlag = (int)this.objFlag;
		string generalData = intFlag.ToString();
		return generalData;
	}

	public bool GetFlag(eOBJ_FLAG flag)
	{
		// True only when every bit of flag is set.
		return (this.objFlag & flag) == flag;
	}

	/// <summary>
	/// Only sets bits and never clears them. When save is true, the whole flag value is sent as
	/// general data.
	/// </summary>
	public void SetFlag(eOBJ_FLAG flag, bool save = true)
	{
		this.objFlag |= flag;
		if (save)
		{
			SingletonMonoBehaviour<SessionMng>.instance.FieldUpdateGeneralData(null, id, this.ObjFlagToGeneralData());
		}
	}
}
