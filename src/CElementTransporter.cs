/*
 * CElement subclass that adds nothing beyond the base constructor.
 */
using UnityEngine;

public class CElementTransporter : CElement
{
		
	public CElementTransporter( int prio, AvatarLoadObj obj ) : base( prio, obj )
	{
		
	}
	
}
