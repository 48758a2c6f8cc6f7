/*
 * Base for records stored as newline-separated text. SetInfoData skips the leading marker and
 * calls SetInfoValue while at least eight bytes remain, each call consuming records. The base hook
 * jumps to the end to stop the loop. GetInfoData prepends the marker to WriteInfoData's bytes.
 */
using System.Collections.Generic;
using UnityEngine;

public class EarthUIInfo
{
	private bool m_changed;

	public bool isChanged
	{
		get
		{
			return this.m_changed;
		}
		set
		{
			if (this.m_changed != value)
			{
				this.m_changed = value;
			}
		}
	}

	public virtual void Clear()
	{
		this.isChanged = false;
	}

	public void SetInfoData(byte[] data)
	{
		int i = 0;
		int length = data.Length;
		EarthUIInfoUtil.SkipBOM(data, ref i);
		while (i <= length - 8)
		{
			this.SetInfoValue(data, ref i, length);
		}
	}

	protected virtual void SetInfoValue(byte[] data, ref int i, int length)
	{
		i = length;
	}

	public byte[] GetInfoData()
	{
		List<byte> list;
		this.WriteInfoData(out list);
		EarthUIInfoUtil.SetBOM(list);
		return list.ToArray();
	}

	protected virtual void WriteInfoData(out List<byte> data)
	{
		data = new List<byte>();
	}
}
