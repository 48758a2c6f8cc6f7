/*
 * Pairs a user code and id as the key of MultiPlayMng's roster.
 */
using UnityEngine;

public struct PlayListKey{
	public string userCode;
	public long userId;

	public PlayListKey(string _userCode, long _userId){
		userCode = _userCode;
		userId = _userId;
	}

}
