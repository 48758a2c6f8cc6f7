/*
 * Holds one value of type T that can be read, replaced, or increased in place; Add adds for int
 * and float, appends for string, and leaves other types unchanged.
 */
using UnityEngine;

public class WritableParam<T>
{
	public WritableParam(){}
	public WritableParam(T data){ m_prm = data; }

	/// <summary>
	/// Starts as default(T), 0 for int and null for string, unless the constructor that takes data
	/// is used.
	/// </summary>
	private T m_prm;

	public T Get()
	{
		return m_prm;
	}

	public void Set(T data)
	{
		m_prm = data;
	}

	/// <summary>
	/// True when T is a reference type.
	/// </summary>
	public bool IsNullable()
	{
		return typeof(T).IsClass;
	}

	public void Add(T data)
	{
		object src = m_prm;
		// The casts through object let T reach the typed overloads; for example, an int holding 3
		// becomes 7 after Add(4), and a null string becomes "ab" after Add("ab").
		if (typeof(T) == typeof(int)) { int v = (int)src; Add(ref v, (int)(object)data); m_prm = (T)(object)v; }
		else if (typeof(T) == typeof(float)) { float v = (float)src; Add(ref v, (float)(object)data); m_prm = (T)(object)v; }
		else if (typeof(T) == typeof(string)) { string v = (string)src; Add(ref v, (string)(object)data); m_prm = (T)(object)v; }
		else Add(ref m_prm, data);
	}
	private void Add(ref int src, int data)
	{ src += data; }
	private void Add(ref float src, float data)
	{ src += data; }
	private void Add(ref string src, string data)
	{ src += data; }
	/// <summary>
	/// Every other T ends up here and is left unchanged.
	/// </summary>
	private void Add(ref T src, T data) // int float string 以外
	{}
}
