/*
 * Interns strings, so equal text returns the first instance stored.
 */
using System;
using System.Collections.Generic;

/// <summary>文字列を同じ参照元を利用するようにする</summary>
public class SharedString
{
	private Dictionary<string, string> stringCashList = new Dictionary<string, string>();

	///<summary>共通の参照のある文字列取得</summary>
	public string Get(string str)
	{
		// Empty strings also come back as null.
		if (String.IsNullOrEmpty(str)) return null;
		if (stringCashList.ContainsKey(str)) return stringCashList[str];

		stringCashList.Add(str,str);

		return str;
	}

}
