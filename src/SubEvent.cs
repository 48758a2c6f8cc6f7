/*
 * Plays a scripted party event chosen by the event's log id: the dungeon walk-in, the mission
 * clear, an object discovery or arrival, the field mission start, or the opening movie. The
 * constructor maps each supported id to a start, exec and end handler. CoroutineUpdate waits until
 * the party's elapsed time reaches this event's time, then calls the handler held in execDirection
 * once per frame. Each handler moves the chain on by swapping execDirection to the next phase, and
 * the end phase sets it to null, which stops the loop. The walk-in and field-mission phases share
 * the mode and waitTime fields with FoodEffectCoroutine. That coroutine shows the eaten food and
 * its bonuses, then sets mode to the step that lets its caller finish.
 */
using UnityEngine;
using System.Collections;
using Earth.Battle;
using System.Collections.Generic;
using Time = Earth.Battle.Time;

public class SubEvent : SubScene
{
	/// <summary>
	/// Ids missing from this table are never played: CoroutineUpdate clears the event as soon as
	/// its time is reached.
	/// </summary>
	public SubEvent(System.TimeSpan _time,System.TimeSpan _logspan,string _logid ) : base( eKind.Event, _time, _logspan, _logid )
	{
		directFuncList = new Dictionary<string, SubEventFunc>
		{
			{ "START_DUNGEON", new SubEventFunc(StartWalkDirection, ExecWalkDirection, EndWalkDirection) },
			{ "FINISH", new SubEventFunc(StartEndingDirection, ExecEndingDirection, EndEndingDirection) },
			{ "DISCOVERY", new SubEventFunc(StartAppearObjectDirection, ExecAppearObjectDirection, EndAppearObjectDirection) },
			{ "ARRIVAL", new SubEventFunc(StartArrivalObjectDirection, ExecArrivalObjectDirection, EndArrivalObjectDirection) },
			{ "START_FIELD", new SubEventFunc(StartFieldMissionDirection, ExecFieldMissionDirection, EndFieldMissionDirection) },
			{ "MOVIE", new SubEventFunc(StartOPMovieDirection, ExecOPMovieDirection, EndOPMovieDirection) }
		};
	}

	/// <summary>
	/// Arms the first phase only. The start handler runs on the next call of execDirection in
	/// CoroutineUpdate's loop. Assigning null before += keeps execDirection holding one handler
	/// instead of a growing multicast chain.
	/// </summary>
	private void StartDirection( float time )
	{
		directionTime = time;
		execDirection = null;
		execDirection += this.directFuncList[ logid ].startFunc;
	}

	/// <summary>
	/// Each start handler calls this so that its exec handler runs from the following frame on.
	/// </summary>
	private void StartDirectionLast()
	{
		execDirection = null;
		execDirection += this.directFuncList[ logid ].execFunc;
	}

	/// <summary>
	/// An exec handler calls this once its work is done; the end handler then runs on the next
	/// frame.
	/// </summary>
	private void ExecDirectionLast()
	{
		execDirection = null;
		execDirection += this.directFuncList[ logid ].endFunc;
	}

	/// <summary>
	/// Setting execDirection to null is what ends the per-frame loop in CoroutineUpdate.
	/// </summary>
	private void EndDirectionLast()
	{
		execDirection = null;
		Clear();
	}

	/// <summary>
	/// True once the party's elapsed span has reached or passed this event's time.
	/// </summary>
	private bool CheckTiming( SubParty party )
	{
		if( party.GetTimeSpan() >= time )
		{
			return true;
		}
		return false;
	}

	public override IEnumerator CoroutineUpdate( SubParty party )
	{
		//Skipping the start waiting -------
		if(party == null)
		{
			yield break;
		}

		// Polls once per frame until the event's time is reached.
		while( true )
		{
			if( CheckTiming(party) )
			{
				break;
			}
			yield return new WaitForEndOfFrame();
		}
		//--------

		m_party = party;
		// m_party, set just above, is read by every handler, so it must be set before the first
		// handler runs.
		if(directFuncList.ContainsKey(logid))
		{
			// Passes the Seconds component of logspan as directionTime; StartWalkDirection
			// replaces that value with 3.0.
			StartDirection(logspan.Seconds);
		}
		else
		{
			Clear();
			yield break;
		}

		if ( party != null )
		{
			// The base scene's update runs to completion before any direction handler is called.
			yield return party.StartCoroutine( base.CoroutineUpdate( party ) );

			// Each pass calls whichever phase handler is current and ignores its return value. The
			// loop ends on the frame after an end handler has nulled execDirection.
			while( true )
			{
				if(this.execDirection != null)
				{
					this.execDirection();
				}
				else
				{
					Clear();
					break;
				}
				yield return new WaitForEndOfFrame();
			}
		}
	}
	public override void Clear()
	{
		base.Clear();
	}










	/// <summary>
	/// Sets the members 7 units left of their default x and plays Walk; ExecWalkDirection then
	/// walks them back. Example: SpeedXPS 1 gives speed 2 and waitTime 7 / 2 = 3.5. That exceeds
	/// directionTime 3, so speed becomes 7 / 3 and waitTime comes out as exactly 3.
	/// </summary>
	private bool StartWalkDirection()
	{
		float speed = SingletonMonoBehaviour<SubPartyMng>.instance.SpeedXPS * 2.0f;
		float vanishLimit = -7.0f;

		directionTime = 3.0f;
		if(directionTime <= 0.0f)
		{
			waitTime = 0.0f;
			m_party.isWalking = true;
			execDirection = null;
			return false;
		}

		waitTime = Mathf.Abs(vanishLimit) / speed;
		if(waitTime > directionTime)
		{
			speed = Mathf.Abs(vanishLimit) / directionTime;
			waitTime = Mathf.Abs(vanishLimit) / speed;
		}
		
		// Here waitTime only decides whether the members are placed. It is reset to 0 below, so
		// the exec handler's first step runs on its first frame.
		if(waitTime > 0.0f)
		{
			m_party.isWalking = false;
			SubModelAnimator.eTag walkTag = SubModelAnimator.eTag.Walk;
			for(int i = 1;i <= GAMEDEFINE.PARTY_MEMBER_MAX;i++)
			{
				SubChara member = m_party.GetMember(i);
				if(member == null) continue;
				if(member.isEndSetup == false) continue;
				Vector3 p = member.defaultPos;
				p.x += vanishLimit;
				member.transform.position = p;
				member.PlayAnim(walkTag, false, false);
			}
		}
		//---------
		waitTime = 0.0f;
		mode = 0;
		StartDirectionLast();
		return true;
	}



	/// <summary>
	/// Runs on the party's coroutine. ExecWalkDirection starts it with dungeon true and
	/// ExecFieldMissionDirection with dungeon false, and each starts it only when CookingList is
	/// non-empty. Its last step sets mode to the caller's finishing step, so the caller waits until
	/// this coroutine ends.
	/// </summary>
	private IEnumerator FoodEffectCoroutine( bool dungeon )
	{

		bool multiFoods = m_party.CookingList.Count > 1;

		// The i < 1 bound allows a single announcement pass even when several foods are listed;
		// with several foods, the list overload receives the whole list.
		for(int i = 0;i < m_party.CookingList.Count && i < 1;i++)
		{
			if(multiFoods)
			{
				DrawAppearMessageMulti(m_party.partyNum, m_party.CookingList);
			}
			else if(SingletonMonoBehaviour<SubPartyMng>.instance.connect.IsMulti())
			{
				//multi without request
				var foodList = Earth.Multi.Scene.GetBaggageFood();

				if(foodList != null)
				{
					// foodindex becomes the 1-based slot of the first non-empty baggage entry. It
					// stays 0 when every entry is empty, and DrawAppearMessageMulti rejects 0.
					// Example: an empty entry followed by a non-empty one gives 2.
					int foodindex = 0;
					for(int j=0;j<foodList.Count;j++)
					{
						if(string.IsNullOrEmpty(foodList[j]) == false)
						{
							foodindex = j + 1;
							break;
						}
					}
					DrawAppearMessageMulti(m_party.partyNum, foodindex, m_party.CookingList[i]);
				}

			}
			else
			{
				DrawAppearMessage( m_party.partyNum, 0, m_party.CookingList[i] );
			}

			if( dungeon )
			{
				for(int j = 1;j <= GAMEDEFINE.PARTY_MEMBER_MAX;j++)
				{
					SubChara member = m_party.GetMember(j);
					if(member == null) continue;
					if(member.isEndSetup == false) continue;
					member.PlayAnim(SubModelAnimator.eTag.Idle, false, false);
				}
			}

			// Only member 1 plays the Item animation, as the one serving the food.
			if(m_party.GetMember(1) != null)
			{
				m_party.GetMember(1).PlayAnim(SubModelAnimator.eTag.Item, false, false);
			}

			// In a dungeon the wait is TIME_WAITCOOK minus 0.5, so with the 0.5 s wait after the
			// eat sound the total is TIME_WAITCOOK.
			if(dungeon)
			{
				yield return Time.WaitForBattleSecond(GAMEDEFINE.TIME_WAITCOOK - 0.5f);
			}
			else
			{
				yield return Time.WaitForBattleSecond(0.5f);
			}

			SingletonMonoBehaviour<SoundMng>.instance.PlaySE( "MISSION_EAT", -1f, -1f );

			yield return Time.WaitForBattleSecond(0.5f);
			// In multiplayer the per-food effect message is skipped; the MULTI block below shows
			// the bonuses instead.
			if(SingletonMonoBehaviour<SubPartyMng>.instance.connect.IsMulti() == false)
			{
				DrawAppearMessage( m_party.partyNum, 1, m_party.CookingList[i] );
			}

			if( dungeon )
			{
				for(int j = 1;j <= GAMEDEFINE.PARTY_MEMBER_MAX;j++)
				{
					SubChara member = m_party.GetMember(j);
					if(member == null) continue;
					if(member.isEndSetup == false) continue;
					m_party.effectManager.PlayEffect( "ef_food01", member.GetEffectPosition("ef_food01"), 1f, null, float.NegativeInfinity );
				}
				SingletonMonoBehaviour<SoundMng>.instance.PlaySE( "MISSION_EAT_EFFECT", -1f, -1f );
				yield return Time.WaitForBattleSecond(1.0f);
			}
			else
			{
				SubChara member = m_party.GetMember(1);
				AvatarModel avatar = SingletonMonoBehaviour<AvatarMng>.instance.GetAvatar(0);
				if((member != null) && (avatar != null))
				{
					entityEffect entEef = SingletonMonoBehaviour<dbEffect>.instance.Get( "ef_food01" );
					// The position is the effect's base point on member 1 plus the effect's own
					// offset. That sum is rotated into avatar 0's facing and added to the avatar's
					// position.
					Vector3 offset = member.GetTransData((SubChara.eTransList)entEef.basePos).localPosition + entEef.offset;
					offset = avatar.transform.rotation * offset;

					ParticleController particle = m_party.effectManager.PlayEffect( "ef_food01", avatar.transform.position + offset, 1f, null, float.NegativeInfinity );
					SingletonMonoBehaviour<SoundMng>.instance.PlaySE( "MISSION_EAT_EFFECT", -1f, -1f );

					if(particle != null)
					{
						particle.transform.rotation = avatar.transform.rotation;
						// Moves the particle onto the "object" layer so it is drawn with the
						// avatar.
						uiUtil.SetLayer(particle.gameObject,LayerMask.NameToLayer("object"));
					}
				}
				yield return Time.WaitForBattleSecond(1.75f);
			}
		}

		//MULTI
		if(SingletonMonoBehaviour<SubPartyMng>.instance.connect.IsMulti())
		{
			// Special foods only post their invoke message and trigger effect. Normal skill ids
			// are totalled per passive number below.
			SubPartyCookingUtil.FoodSkillIds foodSkillS = SubPartyCookingUtil.GetCookingListToFoodSkillIds(m_party.CookingList);
			foreach( string spFoodId in foodSkillS.specialFoodIds )
			{
				entityFoodMaster cook = SingletonMonoBehaviour<dbFoodMaster>.instance.Get(spFoodId);

				if(cook != null)
				{
					msgInfo setInfo = new msgInfo( cook.invokeMsgId, eMsgKind.MsgID);
					Earth.BattleUI.CookInfo.AddCookInfo(m_party.partyNum, setInfo, false);
					SubPartyUI.CookStartEffect( partyNum, cook.triggerMsgId, 0.0f, 0 );
				}
			}

			Dictionary<int,SubPartyCookingUtil.MultiFoodStateValuePMSet> foodCalcData = SubPartyCookingUtil.GetCalcMultiFoodState(foodSkillS.nomalSkillIds);

			const float FOOD_EFFECT_WAIT = 1.3f;
			int count = 0;
			foreach(int passiveNum in foodCalcData.Keys)
			{
				SubPartyCookingUtil.MultiFoodDataValue foodPlus = foodCalcData[passiveNum].plus;
				SubPartyCookingUtil.MultiFoodDataValue foodMinus = foodCalcData[passiveNum].minus;

				// Rate bonus, shown only when rate times multiplier is above 1.0. point is that
				// product as a percentage, rounded up: rate 1.2 with multiplier 1.0 gives 12000,
				// and (1200000 + 9999) / 10000 = 120.
				int addRateFinalPlus = (int)(foodPlus.rate * foodPlus.multiRateRate * 10000.0f);
				if(addRateFinalPlus > 10000)
				{
					int point = (addRateFinalPlus*100 + 10000-1) / 10000;
					// count numbers the bonuses shown so far; it sets each icon's alternating
					// offset and its overlay order.
					count++;
					SetupCookAction(point,SubPartyCookingUtil.PlusRatePref + passiveNum.ToString("D4"),CalcCookIconOffset(count),count);
					// Each bonus shown holds for FOOD_EFFECT_WAIT before the next one.
					yield return Time.WaitForBattleSecond(FOOD_EFFECT_WAIT);
				}
				
				// Rate penalty: the shortfall below 1.0, scaled by its multiplier. Rate 0.8 with
				// multiplier 1.0 gives (10000 - 8000) * 1 = 2000, so point = (200000 + 9999) /
				// 10000 = 20.
				int addRateFinalMinus = (int)((10000 - (int)(foodMinus.rate * 10000.0f))* foodMinus.multiRateRate);
				if(foodMinus.rate < 1.0f)
				{
					int point = (addRateFinalMinus*100 + 10000-1) / 10000;
					count++;
					SetupCookAction(point,SubPartyCookingUtil.MinusRatePref + passiveNum.ToString("D4"),CalcCookIconOffset(count),count);
					yield return Time.WaitForBattleSecond(FOOD_EFFECT_WAIT);
				}
				
				// Flat bonus: point is add times multiplier, rounded up to a whole number. Add 3.5
				// with multiplier 1.0 gives 35000, and (35000 + 9999) / 10000 = 4.
				int addAddFinalPlus = (int)(foodPlus.add * foodPlus.multiAddRate * 10000.0f);
				if(addAddFinalPlus > 0)
				{
					int point = (addAddFinalPlus + 10000-1) / 10000;
					count++;
					SetupCookAction(point,SubPartyCookingUtil.PlusPref + passiveNum.ToString("D4"),CalcCookIconOffset(count),count);
					yield return Time.WaitForBattleSecond(FOOD_EFFECT_WAIT);
				}
				
				// Flat penalty, rounded up the same way from the minus side's add and multiplier.
				int addAddFinalMinus = (int)(foodMinus.add * foodMinus.multiAddRate * 10000.0f);
				if(addAddFinalMinus > 0)
				{
					int point = (addAddFinalMinus + 10000-1) / 10000;
					count++;
					SetupCookAction(point,SubPartyCookingUtil.MinusPref + passiveNum.ToString("D4"),CalcCookIconOffset(count),count);
					yield return Time.WaitForBattleSecond(FOOD_EFFECT_WAIT);
				}
			}
			yield return Time.WaitForBattleSecond(1.0f);
		}

		//cook Set
		if(SingletonMonoBehaviour<SubPartyMng>.instance.connect.IsMulti())
		{
			// A set bonus applies when the eaten foods form a set valid at the current Unix time.
			// Its values are computed like the per-food ones, but they are only posted to the cook
			// info list with the flag true, without per-bonus effects or waits.
			string cookedFoodId = SingletonMonoBehaviour<dbFoodSetMast>.instance.GetSetFoodId( m_party.CookingList, EarthUtil.NowUnixTime() );

			if(string.IsNullOrEmpty(cookedFoodId) == false)
			{
				entityFoodMaster cook = SingletonMonoBehaviour<dbFoodMaster>.instance.Get(cookedFoodId);
				if(cook != null)
				{
					List<string> setSkillIds = new List<string>();
					setSkillIds.AddRange(cook.effective);
					// Null entries are removed before the ids go to GetCalcMultiFoodState.
					setSkillIds.RemoveAll(str => str == null);

					Dictionary<int,SubPartyCookingUtil.MultiFoodStateValuePMSet> setfoodCalcData = SubPartyCookingUtil.GetCalcMultiFoodState(setSkillIds);
					foreach(int passiveNum in setfoodCalcData.Keys)
					{
						SubPartyCookingUtil.MultiFoodDataValue foodPlus = setfoodCalcData[passiveNum].plus;
						SubPartyCookingUtil.MultiFoodDataValue foodMinus = setfoodCalcData[passiveNum].minus;

						int addRateFinalPlus = (int)(foodPlus.rate * foodPlus.multiRateRate * 10000.0f);
						if(addRateFinalPlus > 10000)
						{
							string msgId = SubPartyCookingUtil.PlusRatePref + passiveNum.ToString("D4");
							int point = (addRateFinalPlus*100 + 10000-1) / 10000;
							msgInfo setInfo = new msgInfo( msgId, eMsgKind.MsgID);
							setInfo.InsertMsg("point",point);
							Earth.BattleUI.CookInfo.AddCookInfo(m_party.partyNum, setInfo, true);
						}
						
						int addRateFinalMinus = (int)((10000 - (int)(foodMinus.rate * 10000.0f))* foodMinus.multiRateRate);
						if(foodMinus.rate < 1.0f)
						{
							string msgId = SubPartyCookingUtil.MinusRatePref + passiveNum.ToString("D4");
							int point = (addRateFinalMinus*100 + 10000-1) / 10000;
							msgInfo setInfo = new msgInfo( msgId, eMsgKind.MsgID);
							setInfo.InsertMsg("point",point);
							Earth.BattleUI.CookInfo.AddCookInfo(m_party.partyNum, setInfo, true);
						}
						
						int addAddFinalPlus = (int)(foodPlus.add * foodPlus.multiAddRate * 10000.0f);
						if(addAddFinalPlus > 0)
						{
							string msgId = null;
							// For flat values, passive numbers below PASSIVE_SERVER_CONTENT and
							// number 904 use the plain prefix; every other number uses the rate
							// prefix.
							if((passiveNum < GAMEDEFINE.PASSIVE_SERVER_CONTENT) || (passiveNum == 904))
							{
								msgId = SubPartyCookingUtil.PlusPref + passiveNum.ToString("D4");
							}
							else
							{
								msgId = SubPartyCookingUtil.PlusRatePref + passiveNum.ToString("D4");
							}
							int point = (addAddFinalPlus + 10000-1) / 10000;
							msgInfo setInfo = new msgInfo( msgId, eMsgKind.MsgID);
							setInfo.InsertMsg("point",point);
							Earth.BattleUI.CookInfo.AddCookInfo(m_party.partyNum, setInfo, true);
						}
						
						int addAddFinalMinus = (int)(foodMinus.add * foodMinus.multiAddRate * 10000.0f);
						if(addAddFinalMinus > 0)
						{
							string msgId = null;
							if((passiveNum < GAMEDEFINE.PASSIVE_SERVER_CONTENT) || (passiveNum == 904))
							{
								msgId = SubPartyCookingUtil.MinusPref + passiveNum.ToString("D4");
							}
							else
							{
								msgId = SubPartyCookingUtil.MinusRatePref + passiveNum.ToString("D4");
							}
							int point = (addAddFinalMinus + 10000-1) / 10000;
							msgInfo setInfo = new msgInfo( msgId, eMsgKind.MsgID);
							setInfo.InsertMsg("point",point);
							Earth.BattleUI.CookInfo.AddCookInfo(m_party.partyNum, setInfo, true);
						}
					}

					//Effect
					SubChara member = m_party.GetMember(2);
					// The set effect is anchored on member 2. When that slot is empty, no effect
					// plays and nothing is waited on.
					if(member != null)
					{
						entityItem entItem = SingletonMonoBehaviour<dbItem>.instance.Get(cookedFoodId);
						bool endEffect = false;
						// The icon comes from the item table when the set food has an item entry;
						// otherwise the food id itself is passed.
						if(entItem != null)
						{
							Earth.BattleUI.CookSetInfoEffect.Create(partyNum,
							                                        entItem.iconFilename,
							                                        cook.triggerMsgId,
							                                        member.transform,
							                                        delegate() { endEffect = true; });
						}
						else
						{
							Earth.BattleUI.CookSetInfoEffect.Create(partyNum,
							                                        cookedFoodId,
							                                        cook.triggerMsgId,
							                                        member.transform,
							                                        delegate() { endEffect = true; });
						}
						// Waits until the effect's completion callback sets endEffect; until then
						// the calling direction stays in its waiting mode.
						while(endEffect == false)
						{
							yield return new WaitForEndOfFrame();
						}
					}
				}
			}
			// Runs in every multiplayer case, including when no set food matched.
			Earth.BattleUI.CookInfo.SetActiveCookSetInfoUI(m_party.partyNum, true);
			yield return Time.WaitForBattleSecond(1.0f);
		}

		// Mode 6 is ExecWalkDirection's finishing step and mode 3 is ExecFieldMissionDirection's;
		// setting it releases the caller.
		if( dungeon )
		{
			mode = 6;
		}
		else
		{
			mode = 3;
		}
	}
	/// <summary>
	/// Posts one bonus line to the party's cook info list and registers point under the "point" tag
	/// with the global message manager. It then starts the on-screen effect at the given horizontal
	/// offset and overlay index.
	/// </summary>
	private void SetupCookAction(int point,string msgId,float offset,int overrayCount)
	{
		string nameTag = "point";
		msgInfo setInfo = new msgInfo( msgId, eMsgKind.MsgID);
		setInfo.InsertMsg(nameTag,point);
		Earth.BattleUI.CookInfo.AddCookInfo(m_party.partyNum, setInfo, false);
		SingletonMonoBehaviour<msgMng>.instance.InsertMsg(nameTag,point);
		SubPartyUI.CookStartEffect( m_party.partyNum, msgId, offset,overrayCount );
	}

	/// <summary>
	/// Odd counts get 100 scaled by the battle window scale and even counts get 0. Count 1 gives
	/// 100 * WindowScale and count 2 gives 0, so neighbouring icons alternate.
	/// </summary>
	private float CalcCookIconOffset(int count)
	{
		return (count%2)*100.0f*euiBattleWindow.WindowScale;
	}

	/// <summary>
	/// Advances mode each time waitTime runs out, and each step sets the next wait. Step 0 starts
	/// the walk back with 2.0 passed as its time. Step 1 adds 0.25 so that 1.75 + 0.25 matches that
	/// 2.0. Step 2 either stops to eat or finishes, and step 3 starts FoodEffectCoroutine.
	/// </summary>
	private bool ExecWalkDirection()
	{
		waitTime -= EarthUtil.GetBattleDeltaTime();

		//---
		if(waitTime <= 0.0f)
		{
			switch( mode )
			{
			case 0:
				for(int i = 1;i <= GAMEDEFINE.PARTY_MEMBER_MAX;i++)
				{
					SubChara member = m_party.GetMember(i);
					if(member == null) continue;
					if(member.isEndSetup == false) continue;
					member.GotoTargetPointTime( member.defaultPos, 2.0f );
				}

				waitTime = 1.75f;
				mode++;
				break;
			case 1:
				waitTime = 0.25f;
				mode++;
				break;
			case 2:
				// With no food, the party resumes walking and the direction ends here, skipping
				// modes 3 to 6.
				if( ( m_party.CookingList != null ) && ( m_party.CookingList.Count > 0 ) )
				{
					for(int i = 1;i <= GAMEDEFINE.PARTY_MEMBER_MAX;i++)
					{
						SubChara member = m_party.GetMember(i);
						if(member == null) continue;
						if(member.isEndSetup == false) continue;
						member.PlayAnim(SubModelAnimator.eTag.Idle, false, false);
					}

					waitTime = GAMEDEFINE.TIME_BEFOREWAITCOOK;
					mode++;
				}
				else
				{
					m_party.isWalking = true;
					ExecDirectionLast();
				}
				break;
			case 3:
				m_party.StartCoroutine( FoodEffectCoroutine(true) );
				mode++;
				break;
			// Modes 4 and 5 wait for FoodEffectCoroutine to set mode 6. waitTime is already at or
			// below 0, so mode is checked on every frame.
			case 4:
				break;
			case 5:
				break;
			case 6:
				m_party.isWalking = true;
				ExecDirectionLast();
				break;
			}
		}
		//---

		return true;
	}

	private bool EndWalkDirection()
	{
		EndDirectionLast();
		return false;
	}

	/// <summary>
	/// msg 0 reports member 1 using the food and, on field missions, shows a food icon at member
	/// 1's HP bar offset. msg 1 looks the food up and posts its invoke message and trigger effect.
	/// Any other msg value does nothing.
	/// </summary>
	public void DrawAppearMessage( int partyNum, int msg, string cooking )
	{
		entityReport output = new entityReport();
		switch( msg )
		{
			case 0:
				SubChara member = m_party.GetMember( 1 );
				output.partynum = partyNum;
				output.msgid = "RPT_BATTLE_USECOOKING";
				SubBattleTurn.SetReportCharaName( output, 1, "own", partyNum, member );
				output.ins2_tag = "skill";
				output.ins2_msg = cooking;
				output.ins2_kind = 0;

				Earth.UI.AddReport( output );

				if(m_party.dungeonInfo.type == eMISSION_TYPE.FIELD && member != null)
				{
					Earth.BattleUI.CookIcon.Create( partyNum, cooking, member.offsetHpBar, null);
				}
				break;
			case 1:
				entityFoodMaster cook = SingletonMonoBehaviour<dbFoodMaster>.instance.Get(cooking);

				if(cook != null)
				{
					string sef = cook.triggerMsgId;

					Earth.BattleUI.CookInfo.AddCookInfo(partyNum, cook.invokeMsgId);
					SubPartyUI.CookStartEffect( partyNum, sef, 0.0f, 0 );
				}
				break;
		}
	}

	/// <summary>
	/// Food i is shown on member i + 1, so a food with no matching member gets no icon.
	/// </summary>
	public void DrawAppearMessageMulti( int partyNum, List<string> cookingList )
	{
		Earth.UI.AddReport(new entityReport(){
			partynum = partyNum, msgid = "MULTI_FOOD_EAT_MESSAGE"
		});
		
		if(m_party.dungeonInfo.type == eMISSION_TYPE.FIELD)
		{
			for(int i=0;i<cookingList.Count;i++)
			{
				SubChara member = m_party.GetMember(1+i);
				if(member != null)
				{
					Earth.BattleUI.CookIcon.Create( partyNum, cookingList[i], member.offsetHpBar, null);
				}
			}
		}
	}

	public void DrawAppearMessageMulti( int partyNum, int index, string cooking )
	{
		// Only slots 1 to 4 are shown; the 0 from FoodEffectCoroutine's all-empty baggage case
		// returns here.
		if(index < 1 || index > 4) return;

		SubChara member = m_party.GetMember(index);
		if(member != null)
		{
			entityReport output = new entityReport();
			output.partynum = partyNum;
			output.msgid = "MULTI_FOOD_EAT_MESSAGE_2";
			SubBattleTurn.SetReportCharaName( output, 1, "own", partyNum, member );
			Earth.UI.AddReport(output);
			
			if(m_party.dungeonInfo.type == eMISSION_TYPE.FIELD)
			{
				Earth.BattleUI.CookIcon.Create( partyNum, cooking, member.offsetHpBar, null);
			}
		}
	}

	/// <summary>
	/// Locks the pause menu and the cook windows and disables the party's switch UI. It plays Win
	/// on every set-up member, starts the clear effect and the result music, then gives
	/// ExecEndingDirection 2 seconds.
	/// </summary>
	private bool StartEndingDirection()
	{
		Earth.BattleUI.PauseMenu.DontOpen = true;
		Earth.BattleUI.CookInfo.ResultLock = true;
		Earth.BattleUI.CookInfoWindow.Lock = true;
		Earth.BattleUI.CookInfo.SetActiveCookSetInfoUI( m_party.partyNum, false );

		if(Earth.Battle.Multi.Enable)
		{
			euiBattleSwitch switchUI = Earth.BattleUI.Switch.Get();
			if(switchUI != null)
			{
				switchUI.ignoreVisibleChangeMultiButtonUI = true;
			}
		}
		Earth.BattleUI.Window.SwitchClose(partyNum);
		Earth.BattleUI.Switch.Enable(partyNum, false, false, false);

		m_party.isWalking = false;

		SubModelAnimator.eTag winTag = SubModelAnimator.eTag.Win;
		for(int i = 1;i <= GAMEDEFINE.PARTY_MEMBER_MAX;i++)
		{
			SubChara member = m_party.GetMember(i);
			if(member == null) continue;
			if(member.isEndSetup == false) continue;
			member.PlayAnim(winTag, false, false);
		}
		Earth.BattleUI.Result.StartClearEffect();

		SingletonMonoBehaviour<SoundMng>.instance.SwapBGM(
			                                                        m_party.dungeonInfo.bgmResult,
			                                                        false,
			                                                        true,
			                                                1100
			                                                        );

		waitTime = 2.0f;
		StartDirectionLast();
		return true;
	}

	private bool ExecEndingDirection()
	{
		// Counts down with Unity's frame delta instead of the EarthUtil.GetBattleDeltaTime that
		// the other directions use.
		waitTime -= UnityEngine.Time.deltaTime;
		if(waitTime <= 0.0f)
		{
			ExecDirectionLast();
		}
		return true;
	}
	
	private bool EndEndingDirection()
	{
		EndDirectionLast();
		return false;
	}

	private void cbisExecAppearObjectDirection()
	{
		isExecAppearObjectDirection = false;
	}

	/// <summary>
	/// navMng.GoalDirection plays the discovery and calls cbisExecAppearObjectDirection when it is
	/// done. The flag is set before the call, so a callback made during the call is not
	/// overwritten.
	/// </summary>
	private bool StartAppearObjectDirection()
	{
		isExecAppearObjectDirection = true;
		SingletonMonoBehaviour<navMng>.instance.GoalDirection( m_party.partyNum, new System.Action( cbisExecAppearObjectDirection ), m_party.isBossBattle );

		StartDirectionLast();

		if( m_party.isBossBattle )
		{
			SubModelAnimator.eTag winTag = SubModelAnimator.eTag.Win;
			for(int i = 1;i <= GAMEDEFINE.PARTY_MEMBER_MAX;i++)
			{
				SubChara member = m_party.GetMember(i);
				if(member == null) continue;
				if(member.isEndSetup == false) continue;
				member.PlayAnim(winTag, false, false);
			}
		}
		return true;
	}

	/// <summary>
	/// Stays in the exec phase until the goal callback clears the flag.
	/// </summary>
	private bool ExecAppearObjectDirection()
	{
		if( !isExecAppearObjectDirection )
		{
			ExecDirectionLast();
		}
		return true;
	}
	
	private bool EndAppearObjectDirection()
	{
		EndDirectionLast();
		return false;
	}

	/// <summary>
	/// Besides clearing the flag, closes party 1's battle window, whatever this event's party
	/// number is.
	/// </summary>
	private void cbisExecArrivalObjectDirection()
	{
		Earth.BattleUI.Window.SwitchClose(1);
		isExecArrivalObjectDirection = false;
	}

	/// <summary>
	/// Same flow as the discovery direction, driven by navMng.ArrivalDirection and its callback.
	/// </summary>
	private bool StartArrivalObjectDirection()
	{
		isExecArrivalObjectDirection = true;
		SingletonMonoBehaviour<navMng>.instance.ArrivalDirection( m_party.partyNum, new System.Action( cbisExecArrivalObjectDirection ), m_party.isBossBattle );

		StartDirectionLast();
		
		if( m_party.isBossBattle )
		{
			SubModelAnimator.eTag winTag = SubModelAnimator.eTag.Win;
			for(int i = 1;i <= GAMEDEFINE.PARTY_MEMBER_MAX;i++)
			{
				SubChara member = m_party.GetMember(i);
				if(member == null) continue;
				if(member.isEndSetup == false) continue;
				member.PlayAnim(winTag, false, false);
			}
		}
		return true;
	}
	
	private bool ExecArrivalObjectDirection()
	{
		if( !isExecArrivalObjectDirection )
		{
			ExecDirectionLast();
		}
		return true;
	}
	
	private bool EndArrivalObjectDirection()
	{
		EndDirectionLast();
		return false;
	}

	private void cbisExecFieldMissionDirection()
	{
		isExecFieldMissionDirection = false;
	}

	/// <summary>
	/// Starts the field mission production. The countdown in ExecFieldMissionDirection begins only
	/// after the production's callback. With food queued the wait before eating is 4.0 s; otherwise
	/// the direction ends 0.5 s after the production.
	/// </summary>
	private bool StartFieldMissionDirection()
	{
		isExecFieldMissionDirection = true;
		SingletonMonoBehaviour<earthUI>.instance.StartFieldMissionProduction(new earthUI.cbFieldMissionProduction( cbisExecFieldMissionDirection ));
		//=============================
		if( ( m_party.CookingList != null ) && ( m_party.CookingList.Count > 0 ) )
		{
			waitTime = 4.0f;
		}
		else
		{
			waitTime = 0.5f;
		}
		//--------------------
		mode = 0;

		StartDirectionLast();

		return true;
	}

	private bool ExecFieldMissionDirection()
	{
		if( !isExecFieldMissionDirection )
		{
			waitTime -= EarthUtil.GetBattleDeltaTime();

			//---
			if(waitTime <= 0.0f)
			{
				switch( mode )
				{
				case 0:
					if( ( m_party.CookingList != null ) && ( m_party.CookingList.Count > 0 ) )
					{
						m_party.StartCoroutine( FoodEffectCoroutine(false) );
						mode++;
					}
					else
					{
						ExecDirectionLast();
					}
					break;
				// Modes 1 and 2 wait for FoodEffectCoroutine(false) to set mode 3.
				case 1:
					break;
				case 2:
					break;
				case 3:
					ExecDirectionLast();
					break;
				}
			}
			//---
		}
		return true;
	}
	
	/// <summary>
	/// For DUNGEON missions, starts travel for the field dungeon. In field view, it re-enables
	/// environment sound for the active route user's vehicle before ending.
	/// </summary>
	private bool EndFieldMissionDirection()
	{
		if(m_party.dungeonInfo.type == eMISSION_TYPE.DUNGEON)
		{
			SingletonMonoBehaviour<navMng>.instance.StartTravel_for_FieldDungeon(
					m_party.partyNum, m_party.dungeonInfo
				);
		}

		if(SingletonMonoBehaviour<EarthViewSwitch>.instance.isMissionTypeField)
		{
			nav.navRouteUser navObj = SingletonMonoBehaviour<navMng>.instance.GetActiveUser();
			if(navObj != null)
			{
				navObj.canPlayEnvironmentSound = true;
				entityVehicle vehicle = navObj.GetVehicle();
				if(vehicle != null)
				{
					navObj.PlayEnvironmentSound(vehicle.transport, true);
				}
			}
		}
		EndDirectionLast();
		return false;
	}

	private void cbExecOPMovieDirection()
	{
		isExecOPMovieDirection = false;
	}
	
	/// <summary>
	/// Reuses the field mission production. Once its callback fires, ExecOPMovieDirection starts
	/// Cor_OPMovie.
	/// </summary>
	private bool StartOPMovieDirection()
	{
		isExecOPMovieDirection = true;
		SingletonMonoBehaviour<earthUI>.instance.StartFieldMissionProduction(new earthUI.cbFieldMissionProduction( cbExecOPMovieDirection ));

		m_party.isWalking = false;
		waitTime = 0.0f;
		mode = 0;

		StartDirectionLast();
		
		return true;
	}

	private bool ExecOPMovieDirection()
	{
		if( !isExecOPMovieDirection )
		{
			waitTime -= EarthUtil.GetBattleDeltaTime();

			//---
			if(waitTime <= 0.0f)
			{
				switch( mode )
				{
				case 0:
					// Cor_OPMovie runs on CoroutineMng apart from this event. The end phase
					// follows on the next frame, restoring walking and clearing the event while
					// the movie coroutine keeps running.
					CoroutineMng.Start( Cor_OPMovie() );
					ExecDirectionLast();
					mode++;
					break;
				}
			}
			//---
		}
		return true;
	}
	
	private bool EndOPMovieDirection()
	{
		m_party.isWalking = true;
		EndDirectionLast();
		return false;
	}
	/// <summary>
	/// Suspend pause stays off through the whole sequence. Opening missions first run the Lua
	/// opening function with battle speed 0. When no opening movie is to play, speed and suspend
	/// pause are restored and the coroutine stops. Otherwise it runs the camera shots and the
	/// movie, then restores music, camera follow, UI, speed and pause.
	/// </summary>
	private IEnumerator Cor_OPMovie()
	{
		float eventBattleSpeed = 1.0f;
		SingletonMonoBehaviour<SubPartyMng>.instance.m_isEnableSuspendPause = false;
		//Open event music----
		if(m_party.dungeonInfo.IsOpeningMission())
		{
			SingletonMonoBehaviour<SoundMng>.instance.Mute(eSOUNDKIND.BGM,false);
			SingletonMonoBehaviour<system>.instance.speedBattle = 0.0f;

			LuaMng.LuaInfo luaInfo = SingletonMonoBehaviour<LuaMng>.instance.CreateFromBattle(LuaMng.eReservedFunction.Mission_OpeningMovie);
			if(luaInfo != null)
			{
				// Polls each frame until the Lua function reports it has finished; if no Lua info
				// was created, there is no wait.
				while( !luaInfo.isFinish )
				{
					yield return 0;
				}
			}
			SingletonMonoBehaviour<system>.instance.speedBattle = eventBattleSpeed;
			if(!SingletonMonoBehaviour<Scene>.instance.isPlayOpeningMovie)
			{
				SingletonMonoBehaviour<SoundMng>.instance.Unmute(eSOUNDKIND.BGM,false);
			}
		}
		//--------
		SingletonMonoBehaviour<system>.instance.speedBattle = eventBattleSpeed;
		if(!SingletonMonoBehaviour<Scene>.instance.isPlayOpeningMovie)
		{
			SingletonMonoBehaviour<SubPartyMng>.instance.m_isEnableSuspendPause = true;
			yield break;
		}

		IEnumerator itrPauseMenu = cor_ClosePauseMenu();
		CoroutineMng.Start(itrPauseMenu);
		Glue.UI.UICtrl(false);
		Glue.UI.ButtonCtrl(false);
		Camera cam = SingletonMonoBehaviour<StaticComponentMng>.instance.mainCamera;
		// camRoot is the main camera's grandparent; the opening Animator is added to it and
		// destroyed again later.
		Transform camRoot = cam.transform.parent.parent;
		LookupObj luo = SingletonMonoBehaviour<StaticComponentMng>.instance.mainCamera.GetComponent<LookupObj>();
		if(luo == null)
		{
			yield break;
		}

		luo.SetMode(LookupObj.Mode.OP_Stop);

		yield return Time.WaitForBattleSecond(5.0f);
		SingletonMonoBehaviour<nguiMng>.instance.FadeTo( false, 20000, 1.0f, 3.0f );
		yield return Time.WaitForBattleSecond(1.0f);

		// Battle speed drops to 0 and the camera is placed at a fixed pose for the movie start.
		// The waits that follow use Unity's WaitForSeconds instead of Time.WaitForBattleSecond.
		SingletonMonoBehaviour<system>.instance.speedBattle = 0.0f;
		//@note=================================================================
		cam.transform.position = new Vector3 (284.0f, -3164.6f, 1220.9f);
		cam.transform.eulerAngles = new Vector3 (8.9f, 257.7f, 29.8f);

		//=====================================================================
		yield return new WaitForSeconds(5.0f);

		// Continues only once the movie coroutine has finished.
		Coroutine cor = SingletonMonoBehaviour<euiSceneMng>.instance.PlayMovie_A();
		yield return cor;

		RuntimeAnimatorController rac = Resources.Load( "Opening/Root", typeof(RuntimeAnimatorController)) as RuntimeAnimatorController;
		Animator animator = camRoot.gameObject.AddComponent<Animator>();
		animator.runtimeAnimatorController = rac;

		SingletonMonoBehaviour<nguiMng>.instance.FadeTo( false, 20000, 0.0f, 3.0f );
		yield return new WaitForSeconds(1.0f);

		luo.SetMode(LookupObj.Mode.OP_DistantView);
		
		yield return new WaitForSeconds(3.0f);

		// Battle speed resumes at the mission speed, with the speed button taken as off, while the
		// distant view plays.
		SingletonMonoBehaviour<system>.instance.speedBattle = Earth.Battle.CurrentMission.GetMissionSpeed(false, SingletonMonoBehaviour<SubPartyMng>.instance.m_battleStatus);

		yield return new WaitForSeconds(6.0f);
		//----
		SingletonMonoBehaviour<SoundMng>.instance.SwapBGM( SingletonMonoBehaviour<SoundMng>.instance.latestPlayBGMTag, false, true, 1100 );
		SingletonMonoBehaviour<SoundMng>.instance.Unmute(eSOUNDKIND.BGM,false);

		//@note=================================================================
		luo.SetMode(LookupObj.Mode.Follow);
		UnityEngine.Object.Destroy(camRoot.gameObject.GetComponent<Animator>());

		// Resume data is saved at the BeforeBattle timing once the opening has played.
		m_party.SaveResumeData( m_party.sceneIndex, SubResumeParty.Timing.BeforeBattle, true );

		//=====================================================================
		//speed fold back
		SingletonMonoBehaviour<system>.instance.speedBattle = Earth.Battle.CurrentMission.GetMissionSpeed(Earth.BattleUI.Switch.Get().IsSpeedButtonOn(), SingletonMonoBehaviour<SubPartyMng>.instance.m_battleStatus);
		

		Glue.UI.UICtrl(true);
		Glue.UI.ButtonCtrl(true);
		
		m_party.StopAllGauge();
		
		SingletonMonoBehaviour<system>.instance.speedBattle = Earth.Battle.CurrentMission.GetMissionSpeed(Earth.BattleUI.Switch.Get().IsSpeedButtonOn(), SingletonMonoBehaviour<SubPartyMng>.instance.m_battleStatus);

		// The pause-menu watcher is stopped before DontOpen is cleared, so the watcher cannot set
		// it back afterwards.
		CoroutineMng.Stop(itrPauseMenu);
		Earth.BattleUI.PauseMenu.DontOpen = false;
		SingletonMonoBehaviour<SubPartyMng>.instance.m_isEnableSuspendPause = true;
		mode++;
	}

	/// <summary>
	/// Waits until party 1's pause menu is open, then sets DontOpen. Cor_OPMovie runs it during the
	/// opening movie and stops it at the end.
	/// </summary>
	private IEnumerator cor_ClosePauseMenu()
	{

		while(Earth.BattleUI.PauseMenu.IsOpened(1) == false)
		{
			yield return null;
		}
		Earth.BattleUI.PauseMenu.DontOpen = true;
	}


	/// <summary>
	/// Phase handler signature; CoroutineUpdate ignores the returned bool.
	/// </summary>
	public delegate bool ExecDirection();
	/// <summary>
	/// The phase handler currently running; null means no direction is active.
	/// </summary>
	public ExecDirection execDirection;
	/// <summary>
	/// Countdown in seconds for the current step. Exec handlers subtract frame time from it and act
	/// once it reaches 0 or below.
	/// </summary>
	private float waitTime;
	/// <summary>
	/// Set from StartDirection's argument; only StartWalkDirection reads it, after overwriting it
	/// with 3.0.
	/// </summary>
	private float directionTime;
	/// <summary>
	/// Step index for the multi-step exec handlers. FoodEffectCoroutine writes it to release the
	/// direction that started it.
	/// </summary>
	public int mode;
	/// <summary>
	/// The party this event plays on, set by CoroutineUpdate before the first handler runs.
	/// </summary>
	private SubParty m_party;
	/// <summary>
	/// Holds the start, exec and end handlers of one direction; the phase methods above swap
	/// execDirection between them in that order.
	/// </summary>
	public class SubEventFunc
	{
		public ExecDirection startFunc;
		public ExecDirection execFunc;
		public ExecDirection endFunc;
		public SubEventFunc(ExecDirection start, ExecDirection exec, ExecDirection end)
		{
			this.startFunc = start;
			this.execFunc = exec;
			this.endFunc = end;
		}
	};
	/// <summary>
	/// Keyed by the event's log id.
	/// </summary>
	public Dictionary<string, SubEventFunc> directFuncList;

	/// <summary>
	/// Each flag is true while its external sequence runs and is cleared by that sequence's
	/// callback.
	/// </summary>
	private bool isExecAppearObjectDirection = false;
	private bool isExecArrivalObjectDirection = false;
	private bool isExecFieldMissionDirection = false;
	private bool isExecOPMovieDirection = false;
}
