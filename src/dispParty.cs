/*
 * Keeps the lead avatar's transport matched to the party's vehicle: Setup loads the party, and
 * Update calls Ride whenever the recorded id differs from the party's.
 */
using UnityEngine;

public class dispParty : SingletonMonoBehaviour<dispParty>
{
	/// <summary>パーティ情報．</summary>
	private entityParty		m_party;
	private string	vehicleId	= dbVehicle.defaultVehicleId ;



	/// <summary>パーティのユーザー情報でセットアップする．</summary>
	public void	Setup(int partynum)
	{
		// Resetting to the default id lets the next Update ride again if the party's vehicle
		// differs.
		vehicleId	= dbVehicle.defaultVehicleId ;
		m_party		= SingletonMonoBehaviour<dbParty>.instance.GetUser(partynum);
	}


	/// <summary>
	/// Returns false and leaves vehicleId unchanged when avatar 0 is not ready or no dispScale
	/// child exists, so Update tries again next frame.
	/// </summary>
	public		bool				Ride( string id )
	{
		AvatarModel avatar_model = SingletonMonoBehaviour<AvatarMng>.instance.GetAvatar(0);
		if( avatar_model.IsReady()	)
		{
			entityVehicle	vehicle_data	=	SingletonMonoBehaviour<dbVehicle>.instance.Get( id )		;
			if( vehicle_data != null )																			{
				avatar_model.ChangeTransporter( vehicle_data.transport )		;
			}																			}
		else
		{
			//	アバターが準備できてない
			return		false			;
		}

		dispScale	mycf	=	this.GetComponentInChildren< dispScale >()						;
		if(	 mycf != null	)																	{
			mycf.ChangeTransport( m_party.vehicleDBId )									;
		}																				else{
			return		false			;
		}
										
		vehicleId		= id	;
		return			true	;
	}

	public 	void Update()
	{
		if( vehicleId != m_party.vehicleDBId	)
			{
				Ride( m_party.vehicleDBId )		;
			}
	}
}
