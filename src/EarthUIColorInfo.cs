/*
 * Keeps an ordered table of colours keyed by unique string IDs, and converts it to and from the
 * line-based byte format of EarthUIInfoUtil. Two parallel lists hold IDs and colours at matching
 * positions, and every lookup, set and remove goes through the ID's index. Loading runs through
 * the base class, which calls SetInfoValue once per record. Saving writes a count record, then an
 * ID record and a colour record for each entry.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public partial class EarthUIColorInfo : EarthUIInfo
{
	/// <summary>
	/// Positions of the record tags in ChunkNames, as returned by EarthUIInfoUtil.GetChunk.
	/// </summary>
	private struct eChunk
	{
		public const int CNUM = 0;

		public const int COLI = 1;

		public const int COLV = 2;
	}

	private List<Color32> m_listColor;

	private List<string> m_listID;

	private static readonly string[] ChunkNames = new string[]
	{
		"CNUM",
		"COLI",
		"COLV"
	};

	public override void Clear()
	{
		base.Clear();
		if (this.m_listColor != null)
		{
			this.m_listColor.Clear();
			this.m_listColor = null;
		}
		if (this.m_listID != null)
		{
			this.m_listID.Clear();
			this.m_listID = null;
		}
	}

	public int GetCount()
	{
		// AddColor creates both lists together. A null list counts as empty, and the shorter list
		// bounds every index.
		return (this.m_listColor != null && this.m_listID != null) ? Mathf.Min(this.m_listColor.Count, this.m_listID.Count) : 0;
	}

	public int GetIndex(string id)
	{
		// AddColor never stores null or empty IDs, so these map straight to -1.
		return (this.m_listID != null && !string.IsNullOrEmpty(id)) ? this.m_listID.IndexOf(id) : -1;
	}

	public string GetID(int idx)
	{
		return (this.m_listID != null && 0 <= idx && idx < this.GetCount()) ? this.m_listID[idx] : null;
	}

	public bool GetColor(string id, out Color32 col)
	{
		return this.GetColor(this.GetIndex(id), out col);
	}

	/// <summary>
	/// An index outside the list gives false and a zero colour.
	/// </summary>
	public bool GetColor(int idx, out Color32 col)
	{
		if (this.m_listColor != null && 0 <= idx && idx < this.GetCount())
		{
			col = this.m_listColor[idx];
			return true;
		}
		col = default(Color32);
		return false;
	}

	public bool AddColor(string id, Color32 col)
	{
		if (!string.IsNullOrEmpty(id))
		{
			if (this.m_listColor == null)
			{
				this.m_listColor = new List<Color32>();
			}
			if (this.m_listID == null)
			{
				this.m_listID = new List<string>();
			}
			// Duplicate IDs are rejected, so the first colour added under an ID stays until
			// SetColor or RemoveColor.
			if (!this.m_listID.Contains(id))
			{
				this.m_listID.Add(id);
				this.m_listColor.Add(col);
				return true;
			}
		}
		return false;
	}

	public bool SetColor(string id, Color32 col)
	{
		if (this.m_listColor != null && this.m_listID != null)
		{
			int index = this.GetIndex(id);
			if (0 <= index && index < this.GetCount())
			{
				this.m_listColor[index] = col;
				return true;
			}
		}
		return false;
	}

	public bool RemoveColor(string id)
	{
		if (this.m_listColor != null && this.m_listID != null)
		{
			int index = this.GetIndex(id);
			if (0 <= index && index < this.GetCount())
			{
				// Both lists drop the same position, so later IDs stay aligned with their colours.
				this.m_listID.RemoveAt(index);
				this.m_listColor.RemoveAt(index);
				return true;
			}
		}
		return false;
	}

	protected override void SetInfoValue(byte[] data, ref int i, int length)
	{
		int chunk = EarthUIInfoUtil.GetChunk(data, ref i, EarthUIColorInfo.ChunkNames);
		// A count record (tag 0) has its number read and dropped. An ID record (tag 1) reads the
		// ID, then the next tag line without checking it, then four channel lines. Any other tag
		// consumes only its own line.
		if (chunk != 0)
		{
			if (chunk != 1)
			{
				return;
			}
			string colorId = EarthUIInfoUtil.GetText(data, ref i);
			EarthUIInfoUtil.GetChunk(data, ref i, EarthUIColorInfo.ChunkNames);
			Color32 col = default(Color32);
			col.r = (byte)EarthUIInfoUtil.GetInt(data, ref i);
			col.g = (byte)EarthUIInfoUtil.GetInt(data, ref i);
			col.b = (byte)EarthUIInfoUtil.GetInt(data, ref i);
			col.a = (byte)EarthUIInfoUtil.GetInt(data, ref i);
			this.AddColor(colorId, col);
		}
		else
		{
			EarthUIInfoUtil.GetInt(data, ref i);
		}
	}

	protected override void WriteInfoData(out List<byte> data)
	{
		data = new List<byte>();
		int count = this.GetCount();
		EarthUIInfoUtil.SetChunk(data, EarthUIColorInfo.ChunkNames[0]);
		EarthUIInfoUtil.SetValue(data, count);
		Color32 col;
		for (int i = 0; i < count; i++)
		{
			if (this.GetColor(i, out col))
			{
				EarthUIInfoUtil.SetChunk(data, EarthUIColorInfo.ChunkNames[1]);
				EarthUIInfoUtil.SetValue(data, this.m_listID[i]);
				EarthUIInfoUtil.SetChunk(data, EarthUIColorInfo.ChunkNames[2]);
				EarthUIInfoUtil.SetValue(data, (int)col.r);
				EarthUIInfoUtil.SetValue(data, (int)col.g);
				EarthUIInfoUtil.SetValue(data, (int)col.b);
				EarthUIInfoUtil.SetValue(data, (int)col.a);
			}
		}
	}
}
