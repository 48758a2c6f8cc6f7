/*
 * Caches a display string per enum value, creating the dictionary on first use. Names given to
 * SetName replace earlier ones, and a value never set falls back to its ToString, which GetName
 * stores for later lookups.
 */
using UnityEngine;
using System.Collections.Generic;

public class EnumNames<T>
{
	Dictionary<T, string> m_dict;
	
	/// <summary>
	/// 参照を取得
	/// </summary>
	public Dictionary<T, string> dict
	{
		// Returns null before the first SetName or GetName and after Clear.
		get
		{
			return m_dict;
		}
	}


	/// <summary>
	/// 文字列を設定
	/// </summary>
	/// <param name="e">enum値</param>
	/// <param name="name">文字列</param>
	public void SetName( T e, string name )
	{
		if ( m_dict == null )
		{
			m_dict = new Dictionary<T, string>();	
		}
		
		if ( m_dict.ContainsKey( e ) )
		{
			m_dict[ e ] = name;
		}
		else
		{
			m_dict.Add( e, name );
		}
	}
	
	
	/// <summary>
	/// 文字列を取得
	/// </summary>
	/// <param name="e">enum値</param>
	/// <returns>文字列</returns>
	public string GetName( T e )
	{
		if ( m_dict == null )
		{
			m_dict = new Dictionary<T, string>();	
		}

		string str;
		if ( !m_dict.TryGetValue( e, out str ) )
		{
			str = e.ToString();
			m_dict.Add( e, str );
		}
		
		return str;
	}
	

	/// <summary>
	/// 解放
	/// </summary>
	public void Clear()
	{
		if ( m_dict != null )
		{
			m_dict.Clear();
			// Nulling the field makes the next SetName or GetName start a fresh dictionary.
			m_dict = null;
		}
	}
}
