/*
 * Attaches a tap listener to a home character's object. On tap, it calls OnTapAction with that
 * character's party order, or 0 when no character is set.
 */
using UnityEngine;
using System;

namespace Earth.PartyUI
{
public class HomeCharaEventListener : MonoBehaviour
{
	HomeChara chara;
	public Action<int> OnTapAction;

	public static HomeCharaEventListener AddComponent( GameObject attachObject, HomeChara chara )
	{
		if ( attachObject == null ) {
			return null;
		}

		// Reuses a listener already on the object instead of adding a second one; a null object
		// yields null.
		var comp = NGUITools.AddMissingComponent<HomeCharaEventListener>( attachObject );
		comp.chara = chara;
		return comp;
	}

	public int partyOrder
	{
		get {
			if ( chara != null ) {
				return chara.partyOrder;
			}
			return 0;
		}
	}


	public void OnTap()
	{
		 if ( OnTapAction != null ) {
			 OnTapAction(partyOrder);
		 }
	}
}

}
