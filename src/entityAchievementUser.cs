/*
 * Holds one user's progress on a single achievement: its master entry, a progress state and a
 * count capped at the master's clearNum. SetNum and AddNum set the state to DISP or RECEIVE from
 * the count, while Enable, Receive and Complete each advance the state one step, and only from the
 * state that step expects.
 */
using System;
using UnityEngine;

public class entityAchievementUser : entityTemplate
{
	public entityAchievement mAchievement;
	public eACHIEVEMENT_PROGRESS progress;
	public int num;
	public DateTime targetTime;
	public TimeSpan accumulatedTime;


	public entityAchievementUser()
	{
	}

	public entityAchievementUser( entityAchievement _achievement, eACHIEVEMENT_PROGRESS _progress, int _num, DateTime _targetTime, TimeSpan _accumulatedTime )
	{
		mAchievement = _achievement;

		// Needs a non-null master, since the entry's id is read from it.
		id			 			= _achievement.id;
		progress 				= _progress;
		num				 		= _num;
		targetTime 				= _targetTime;
		accumulatedTime 		= _accumulatedTime;
	}

	public void SetNum( int _num )
	{
		// Applies in any state, unlike AddNum, so it can also move a COMPLETE entry back to DISP
		// or RECEIVE; with clearNum 10 and _num 15, num becomes 10 and the state RECEIVE.
		num = _num;

		//達成値以下のモノはロックの状態に
		if ( num < mAchievement.clearNum )
		{
			progress = eACHIEVEMENT_PROGRESS.DISP;
		}
		//達成時の処理
		else if ( num >= mAchievement.clearNum )
		{
			//達成値が達成数を超えないようにする
			num = mAchievement.clearNum;

			progress = eACHIEVEMENT_PROGRESS.RECEIVE;
		}
	}

	public void AddNum( int _num )
	{
		// Counts only accrue while in DISP; with num 8 and clearNum 10, adding 5 caps num at 10
		// and sets RECEIVE.
		if ( progress != eACHIEVEMENT_PROGRESS.DISP )
			return;

		num += _num;

		if ( num >= mAchievement.clearNum )
		{
			//達成値が達成数を超えないようにする
			num = mAchievement.clearNum;

			progress = eACHIEVEMENT_PROGRESS.RECEIVE;
		}
	}

	public int GetNum()
	{
		return num;
	}

	public void Enable()
	{
		if ( progress != eACHIEVEMENT_PROGRESS.NONE )
			return;

		progress = eACHIEVEMENT_PROGRESS.DISP;
	}
	public void Receive()
	{
		if ( progress != eACHIEVEMENT_PROGRESS.DISP )
			return;

		progress = eACHIEVEMENT_PROGRESS.RECEIVE;
	}
	public void Complete()
	{
		if ( progress != eACHIEVEMENT_PROGRESS.RECEIVE )
			return;

		progress = eACHIEVEMENT_PROGRESS.COMPLETE;
	}

	public bool CheckEnable()
	{
		return true;
	}

	public bool IsDisp()
	{
		return progress != eACHIEVEMENT_PROGRESS.DISABLE;
	}

	public bool IsProgressing()
	{
		return progress == eACHIEVEMENT_PROGRESS.DISP;
	}
	public bool IsReceive()
	{
		return progress == eACHIEVEMENT_PROGRESS.RECEIVE;
	}
	public bool IsComp()
	{
		return progress == eACHIEVEMENT_PROGRESS.COMPLETE;
	}
}
