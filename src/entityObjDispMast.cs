/*
 * Holds one object-appearance master row: a Unix time range, a daily start hour and minute with a
 * length in minutes, two flags, and a per-weekday setting, all copied from a raw MessagePack row
 * by SetFromRaw. IsDayOfWeek turns the weekday setting into a yes or no.
 */
using System;
using UnityEngine;
using MsgPack;

/** オブジェクト出現マスタのEntityクラス */
public class entityObjDispMast : ObjectBase
{
    public enum eBEBACK		//!< バックフラグ
	{
		Normal = 0,			//!< 通常
		Back = 1,			//!< バックフラグON
	}

	public enum eRANDOM		//!< ランダムフラグ
	{
		Normal = 0,			//!< 通常
        Random = 1,			//!< ランダムフラグON
	};

    public string    id;        //!< ID
	public long      startDt;       //!< 開始UnixTime
	public long      endDt;         //!< 終了UnixTime
	public int       startHour;    //!< 開始時
	public int       startMinute;    //!< 開始分
    public int       termMinute;      //!< 開始時刻からの有効時間(分)
    public int       beBack;        //!< 逆順フラグ : 0: 通常, 1: 逆順
	public int       random;        //!< ランダムフラグ : 0: 通常, 1: ランダム
	/// <summary>
	/// Indexed the way System.DayOfWeek numbers the days, Sunday 0 through Saturday 6, which the
	/// switch below maps one to one.
	/// </summary>
	public int[]     days  = new int[7];     //!< 0 - 6 日 - 土曜日

	/** コンストラクタ */
	public entityObjDispMast()
	{
	}

    /** FromRaw */
    public void SetFromRaw(obj_disp_mast_raw raw)
    {
        this.id = raw.id;
        this.startDt = raw.startDt;
        this.endDt = raw.endDt;
		
        this.days[0] = (int)raw.sun;
        this.days[1] = (int)raw.mon;
        this.days[2] = (int)raw.tue;
        this.days[3] = (int)raw.wed;
        this.days[4] = (int)raw.thu;
        this.days[5] = (int)raw.fri;
        this.days[6] = (int)raw.sat;

        this.startHour = (int)raw.startHour;
        this.startMinute = (int)raw.startMinute;
        this.termMinute = (int)raw.termMinute;
        this.beBack = (int)raw.beBack;
        this.random = (int)raw.random;
    }

	//! 曜日により適応可能指定取り出し
	private int DayOfWeek(DayOfWeek dayOfWeek)
	{
		switch(dayOfWeek)
		{
		case System.DayOfWeek.Sunday:		return this.days[0];	//!< 日曜日
		case System.DayOfWeek.Monday:		return this.days[1];
		case System.DayOfWeek.Tuesday:		return this.days[2];
		case System.DayOfWeek.Wednesday:	return this.days[3];
		case System.DayOfWeek.Thursday:		return this.days[4];
		case System.DayOfWeek.Friday:		return this.days[5];
		case System.DayOfWeek.Saturday:		return this.days[6];	//!< 土曜日
		}
		// Only reached for a value outside the seven named days.
		return -1;
	}

	//! 曜日により適応可能かどうかを返します。
	public bool IsDayOfWeek(DayOfWeek dayOfWeek)
	{
		// Any value above zero allows the day; 0, negative values and the -1 fallback all give
		// false.
		return (this.DayOfWeek(dayOfWeek) > 0);
	}
}
