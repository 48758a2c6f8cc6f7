/*
 * Advances one map object's eFind state each Update, based on straight-line distance to party 1's
 * map object and on party 1's strategy and event. Grass states roll a 40% chance to spawn a hidden
 * child enemy, release it when the party comes close, and reset after it dies or the party leaves.
 * Fruit-tree states roll a 55% chance and wait for the party to leave before allowing another
 * roll.
 */
using UnityEngine;

//!< 汎用ビヘイビア
public class objUpdate
{
	private objMap		m_map;				//!< 所属マップ
	/// <summary>
	/// Static, so every objUpdate shares it; calling Initialize on any instance clears it for all,
	/// and each then looks it up again.
	/// </summary>
	static private objMap	party1;


	public void Initialize( objMap map )
	{
		m_map = map;
		party1 = null;
	}

	//!< @brief 所属マップ取得
	public objMap GetObjMap()
	{
		return m_map;
	}


	public void Update()
	{
		//-------------------------------------
		// パーティ-1
		//-------------------------------------
		if( party1 == null )
		{
			objMng omng = SingletonMonoBehaviour<objMng>.instance;
			dbObjMap dbO = SingletonMonoBehaviour<dbObjMap>.instance;
			party1 = dbO.Get(omng.GetObjectIDFromParty(1));
			// If party 1's map object cannot be resolved, this frame is skipped and the lookup is
			// retried next call.
			if( party1 == null )
				return;
		}

		//-------------------------------------
		Vector3 mappos;
		Vector3 p1pos;
		float dist = 0.0f;
		int p1 = 1;
		int enemynum = 0;

		dbParty dbP = SingletonMonoBehaviour<dbParty>.instance;
		entityParty p1ent = SingletonMonoBehaviour<dbParty>.instance.GetUser( 1 );

		objMap aspc = null;

		mappos = EarthUtil.NWH2XYZ( m_map.pos );
		p1pos = EarthUtil.NWH2XYZ( party1.pos );
		dist = Vector3.Distance( mappos, p1pos );

	    switch( m_map.eFind )
		{
			// 発見
 			case eMAP_FIND.DISCOVERY_NONE:
			// Fires only when this map object is party 1's base object. Navigation stops, the
			// party enters PINCH, and the state moves to DISCOVERY_EFFECT, which this switch does
			// not handle.
			if( dbP.GetUser( p1 ).baseObjid == m_map.id )
				{
					// 待機 : ナヴィを止める
					nav.navRouteUser p1nav = SingletonMonoBehaviour<navMng>.instance.GetUser(p1);
					p1nav.Event.Stop();
					p1ent.eEvent = ePARTY_EVENT.PINCH;
					m_map.eFind = eMAP_FIND.DISCOVERY_EFFECT;
					m_map.findPartyNum = p1;
				}
				break;

			case eMAP_FIND.DISCOVERY_FINALIZE:
				// 待機 : ナヴィを動かす
				p1ent.eEvent = ePARTY_EVENT.NONE;
				nav.navRouteUser p1nav2 = SingletonMonoBehaviour<navMng>.instance.GetUser(p1);
				p1nav2.Event.Start();
				m_map.eFind = eMAP_FIND.NONE;
				break;

			// ガサガサ（草）
			case eMAP_FIND.RANGE_OUT:
				if( p1ent.eStrategy == ePARTY_STRATEGY.OPEN && p1ent.eEvent == ePARTY_EVENT.NONE && dist < GAMEDEFINE.MAP_TOUCH_IN )
				{
					// 解放判定
					if( SingletonMonoBehaviour<ScenarioMng>.instance.IsUnlock(eUnlock.GasaGrass) ||
						m_map.param_i1 == 1 )
					{
						// Random.Range with ints excludes the upper bound, giving 1 to 100, so 40
						// of the 100 values lead to RANGE_IN and the rest to RANGE_WAIT.
						enemynum = Random.Range(1,101);
						if( enemynum <= 40 )
						{
							m_map.eFind = eMAP_FIND.RANGE_IN;

							// 敵生成加味
							entityEncounterEnemy encEnemy = SingletonMonoBehaviour<dbEncounterEnemy>.instance.RandomGroupArea(
								m_map.param_str1,
								m_map.areaid,
								null);
							// If no encounter group is found, the state is still RANGE_IN, but no
							// child exists.
							if( encEnemy != null )
							{
								// The child's id is this map's id plus "_child", which the later
								// states use to find or delete it.
								Vector3 rot = new Vector3( m_map.rot.x, 180, m_map.rot.z );
								aspc = SingletonMonoBehaviour<dbObjMap>.instance.Add(
									m_map.id + "_child",
									encEnemy.enemy1,
									SingletonMonoBehaviour<Scene>.instance.m_planetID,
									string.Empty,
									string.Empty,
									m_map.pos,
									rot,
									7,
									encEnemy.enemy1,
									4,
									4,
									6,
									false, 0, 0, 0f, 0f, false, false, null, 0, false);
								// The child is held back until the party comes within
								// MAP_TOUCH_AUTO.
								aspc.readygo = false;
								aspc.param_str1 = encEnemy.teamId;
							}
						}
						else
						{
							m_map.eFind = eMAP_FIND.RANGE_WAIT;
						}
					}
				}
				break;
			case eMAP_FIND.RANGE_IN:
			if( p1ent.eStrategy == ePARTY_STRATEGY.OPEN && p1ent.eEvent == ePARTY_EVENT.NONE && dist < GAMEDEFINE.MAP_TOUCH_AUTO )
				{
					m_map.eFind = eMAP_FIND.RANGE_ACTION;
					aspc = SingletonMonoBehaviour<dbObjMap>.instance.Get( m_map.id + "_child" );
					if( aspc != null )
					{
						aspc.readygo = true;
					}
				}
				// Switching to HUNT or moving beyond MAP_TOUCH_OUT removes the child and allows a
				// fresh roll on the next approach.
				if( p1ent.eStrategy == ePARTY_STRATEGY.HUNT || dist > GAMEDEFINE.MAP_TOUCH_OUT )
				{
					m_map.eFind = eMAP_FIND.RANGE_OUT;
					SingletonMonoBehaviour<dbObjMap>.instance.Del( m_map.id + "_child" );
				}
				break;

			// ガサガサ（草）戦闘中
			case eMAP_FIND.RANGE_ACTION:
				// 生成対象がいなくなったら、待機に変える
				aspc = SingletonMonoBehaviour<dbObjMap>.instance.Get( m_map.id + "_child" );
				if( aspc == null || aspc.isAlive == false )
				{
					m_map.eFind = eMAP_FIND.RANGE_WAIT;
					SingletonMonoBehaviour<dbObjMap>.instance.Del( m_map.id + "_child" );
				}
				break;

			// ガサガサ草待機
			case eMAP_FIND.RANGE_WAIT:
				// A new grass roll requires leaving MAP_TOUCH_OUT range first.
				if( dist > GAMEDEFINE.MAP_TOUCH_OUT )
				{
					m_map.eFind = eMAP_FIND.RANGE_OUT;
				}
				break;

			// 実りの木
			case eMAP_FIND.FRUIT_NONE:
				if( p1ent.eStrategy == ePARTY_STRATEGY.OPEN && p1ent.eEvent == ePARTY_EVENT.NONE && dist < GAMEDEFINE.MAP_TOUCH_IN )
				{
					// 解放判定
					// 木になる果実
					if( SingletonMonoBehaviour<ScenarioMng>.instance.IsUnlock(eUnlock.GasaTree) ||
						m_map.param_i1 == 1 )
					{
						// 55 of the 100 values reach FRUIT_READY, which this switch does not
						// handle; a failed roll waits for the party to leave.
						if( Random.Range(1,101) <= 55 )
						{
							m_map.eFind = eMAP_FIND.FRUIT_READY;
						}
						else
						{
							m_map.eFind = eMAP_FIND.FRUIT_WAITOUTRANGE;
						}
					}
				}
				break;

			case eMAP_FIND.FRUIT_WAITDEAD:
				// まだ生きてるか
				if( string.IsNullOrEmpty(m_map.FindID) == false )
				{
					objMap aSM = SingletonMonoBehaviour<dbObjMap>.instance.Get( m_map.FindID );
					if( aSM == null || aSM.isAlive == false )
					{
						m_map.FindID = null;
						m_map.eFind = eMAP_FIND.FRUIT_WAITOUTRANGE;
					}
				}
				break;

			// 実りの木待機
			case eMAP_FIND.FRUIT_WAITOUTRANGE:
				// Once the party is beyond MAP_TOUCH_OUT, the tree can be rolled again.
				if( dist > GAMEDEFINE.MAP_TOUCH_OUT )
				{
					m_map.eFind = eMAP_FIND.FRUIT_NONE;
				}
				break;
		}
	}
}
