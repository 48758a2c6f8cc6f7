/*
 * Stores GAMEDEFINE.WORKS_MAX integer values, each one byte wide, and converts them to and from a
 * hex string with two characters per value. It tracks whether any value changed since the last
 * ResetChange or ToHexString.
 */
using UnityEngine;
using System.Globalization;

public class UserWorks
{

	private const int BYTECNT =1;//暗号化では1バイト単位で送る
	private const int CHARCNT = BYTECNT*2;//   1バイト2文字

	public UserWorks()
	{

	}

	public bool IsChange()
	{
		return change;
	}
	
	public void ResetChange()
	{
		change = false;
	}


	public void FlagAll(int state)
	{
		for(int i=0; i<GAMEDEFINE.WORKS_MAX; i++)
		{
			Set( i, state );
		}
	}



	public void Setup( string text )
	{
		for( int i = 0; i < GAMEDEFINE.WORKS_MAX; i++)
		{
			// Parses two hex characters per value, in upper or lower case; unlike Set, this
			// neither marks a change nor applies Set's checks.
			works[i] = int.Parse( text.Substring( CHARCNT * i , CHARCNT ), 
			                     NumberStyles.HexNumber );
		}
	}

	public string ToHexString()
	{
		change = false;
		string ret = string.Empty;
		for( int i = 0; i < GAMEDEFINE.WORKS_MAX; i++)
		{
			// Pads with zeros and keeps the last two characters, so 10 becomes "0000a" and then
			// "0a"; the digits come out lowercase.
			string byteString = "0000" + System.Convert.ToString(works[i], 16);
			ret += byteString.Substring(byteString.Length - CHARCNT, CHARCNT);
		}
		return ret;
	}

	public void Set( int no , int state )
	{
		if( no < 0 || GAMEDEFINE.WORKS_MAX <= no )
		{
			return ;
		}
		// Values outside 0..255 are ignored, which keeps every stored value within two hex
		// characters.
		if( state < 0 || 255 < state )
		{
			return ;
		}
		if( works[no] != state )
		{
			change = true;
			works[no] = state;
		}
	}
	
	public void Set( eWORKID no , int state )
	{
		Set((int)no , state);
	}
	
	public int Get( int no )
	{
		if( no < 0 || GAMEDEFINE.WORKS_MAX <= no )
		{
			return 0;
		}
		return works[no];
	}
	
	public int Get( eWORKID no )
	{
		return Get((int)no);
	}
	
	bool change = false;					// cgi送信切り替え
	int[] works = new int[GAMEDEFINE.WORKS_MAX];
};
