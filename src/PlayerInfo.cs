/*
 * Holds one multiplayer participant's flags and data and writes some of them as JSON-style text.
 * ToString emits comma-separated "key":value pairs without outer braces. Optional items and food
 * follow, and a friend entry is always appended.
 */
using UnityEngine;
using System.Linq;
using System.Text;
using System.Collections.Generic;
using System;
using System.Security.Cryptography.X509Certificates;
using System.Net.Security;
using Earth.Json;


public class PlayerInfo{
	public string userCode;
	public long characterId;
	public bool host;
	public bool enable;
	public bool mySelf;
	public bool isEquip;
	public bool isEquipHost;
	public bool isActEnd;
    public bool OpenFlag;
    public bool standby;
    public bool pause;
    public bool npc;
    public int index;
	public int sendCount;
	public int seqCount;
	public string food;
	public List<Item> items = new List<Item>( );
	public Friend friend = new Friend();

	/// <summary>
	/// Only these six values plus food, OpenFlag and npc are set here. The other flags start false
	/// and the counters 0, and items and friend come from their initializers.
	/// </summary>
	public PlayerInfo (string _userCode, bool _host, bool _enable, bool _mySelf, int _index, long _characterId ){
		userCode = _userCode;
		host = _host;
		enable = _enable;
		mySelf = _mySelf;
		index = _index;
		food = null;
        OpenFlag = false;
		characterId = _characterId;
        npc = false;
	}

	/// <summary>
	/// For userCode u1, characterId 5, host and enable true, index 0, other flags false and no
	/// items or food, the text begins
	/// "userCode":"u1","characterId":5,"host":true,"enable":true,"mySelf":false,"index":0. Then
	/// isEquip, standby and npc follow as false, and the friend entry ends it.
	/// </summary>
	public override string ToString ()
	{
		StringBuilder buffer = new StringBuilder();

		buffer.Append( "\"userCode\":\"" );
		buffer.Append( userCode );
		buffer.Append( "\"" );
		
		buffer.Append( "," );
		buffer.Append( "\"characterId\":" );
		buffer.Append( characterId.ToString( ) );
		
		buffer.Append( "," );
		buffer.Append( "\"host\":" );
		// bool.ToString gives True or False, and ToLower turns that into JSON true or false.
		buffer.Append( host.ToString( ).ToLower( ) );
		
		buffer.Append( "," );
		buffer.Append( "\"enable\":" );
		buffer.Append( enable.ToString( ).ToLower( ) );
		
		buffer.Append( "," );
		buffer.Append( "\"mySelf\":" );
		buffer.Append( mySelf.ToString( ).ToLower( ) );
		
		buffer.Append( "," );
		buffer.Append( "\"index\":" );
		buffer.Append( index.ToString( ) );
		
		buffer.Append( "," );
		buffer.Append( "\"isEquip\":" );
		buffer.Append( isEquip.ToString( ).ToLower( ) );

        buffer.Append("," );
		buffer.Append("\"standby\":" );
		buffer.Append(standby.ToString( ).ToLower( ) );

        buffer.Append("," );
        buffer.Append("\"npc\":" );
        buffer.Append(npc.ToString( ).ToLower( ) );

        int itemCount = items.Count;
		// The items key appears only for a non-empty list. Each item's text is wrapped in braces,
		// so items A and B give "items":[{A},{B}].
		if ( itemCount != 0 )
		{
			buffer.Append( "," );
			buffer.Append( "\"items\":" );
			for (int i = 0; i < itemCount; i++)
			{
				if (i == 0)
				{
					buffer.Append( "[{" );
				}
				else
				{
					buffer.Append( "{" );
				}
			buffer.Append(items[i]);
				if (i == (itemCount-1))
				{
					buffer.Append( "}]" );
				}
				else
				{
					buffer.Append( "}," );
				}
			}
		}
		
		// Food is omitted when null and quoted otherwise.
		if ( food != null )
		{
			buffer.Append( "," );
			buffer.Append( "\"food\":\"" );
			buffer.Append( food );
			buffer.Append( "\"" );
		}
		
			// friend is always written as a one-element array holding its text in braces.
			buffer.Append( "," );
			buffer.Append( "\"friend\":" );
			buffer.Append( "[{" );
			buffer.Append( friend.ToString( ) );
			buffer.Append( "}]" );
		
		return buffer.ToString( );
	}
}
