using UnityEngine;

public class WritableParam<T>
{
	public WritableParam(){}
	public WritableParam(T data){ m_prm = data; }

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
		Add(ref m_prm, data);
	}
	private void Add(ref int src, int data)
	{ src += data; }
	private void Add(ref float src, float data)
	{ src += data; }
	private void Add(ref string src, string data)
	{ src += data; }
	private void Add(ref T src, T data) // int float string 以外
	{}
}
