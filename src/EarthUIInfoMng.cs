/*
 * Singleton manager holding a dictionary of info objects by key, loaded from and saved to the same
 * newline-separated byte format as EarthUIInfo. Both loaders skip the leading marker and call the
 * SetInfoValue hook until fewer than eight bytes remain. A subclass supplies the actual record
 * parsing and writing. IsChanged and ResetAllChangeFlag read and clear the per-entry change flags.
 * ClearInfo drops the dictionary, so IsInfo turns false and GetInfoData returns null.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class EarthUIInfoMng<T, K, V> : EarthUISingleton<T> where T : MonoBehaviour where V : EarthUIInfo
{
	protected Dictionary<K, V> m_infoList;

	public bool IsInfo()
	{
		return this.m_infoList != null;
	}

	public V GetInfo(K k)
	{
		V result;
		if (this.m_infoList != null && this.m_infoList.TryGetValue(k, out result))
		{
			return result;
		}
		// A missing key or an absent table gives null, which the class constraint on V allows.
		return null;
	}

	public void SetInfo(K k, V info)
	{
		if (this.m_infoList == null)
		{
			this.m_infoList = new Dictionary<K, V>();
		}
		if (this.m_infoList.ContainsKey(k))
		{
			// An existing key is overwritten rather than rejected.
			this.m_infoList[k] = info;
		}
		else
		{
			this.m_infoList.Add(k, info);
		}
	}

	public void RemoveInfo(K k)
	{
		if (this.m_infoList != null && this.m_infoList.ContainsKey(k))
		{
			this.m_infoList.Remove(k);
		}
	}

	public void ClearInfo()
	{
		if (this.m_infoList != null)
		{
			this.m_infoList.Clear();
			this.m_infoList = null;
		}
	}

	public void SetInfoData(byte[] data)
	{
		if (this.m_infoList == null)
		{
			this.m_infoList = new Dictionary<K, V>();
		}
		else
		{
			// SetInfoData always starts from an empty table, while AddInfoData keeps the entries
			// already present.
			this.m_infoList.Clear();
		}
		int i = 0;
		int length = data.Length;
		EarthUIInfoUtil.SkipBOM(data, ref i);
		// info outlives each loop pass and is passed by ref, so a subclass can start an entry on
		// one record and keep filling it on later ones.
		V info = null;
		while (i <= length - 8)
		{
			this.SetInfoValue(ref info, data, ref i);
		}
	}

	public void AddInfoData(byte[] data)
	{
		if (this.m_infoList == null)
		{
			this.m_infoList = new Dictionary<K, V>();
		}
		int i = 0;
		int length = data.Length;
		EarthUIInfoUtil.SkipBOM(data, ref i);
		V info = null;
		while (i <= length - 8)
		{
			this.SetInfoValue(ref info, data, ref i);
		}
	}

	protected virtual void SetInfoValue(ref V info, byte[] data, ref int i)
	{
		// Moving i to the end stops the parse loops when no subclass overrides this hook.
		i = data.Length;
	}

	public byte[] GetInfoData()
	{
		if (this.m_infoList == null)
		{
			return null;
		}
		List<byte> list;
		this.WriteInfoData(out list);
		EarthUIInfoUtil.SetBOM(list);
		return list.ToArray();
	}

	protected virtual void WriteInfoData(out List<byte> data)
	{
		data = new List<byte>();
	}

	public bool IsChanged()
	{
		if (this.m_infoList != null)
		{
			foreach (KeyValuePair<K, V> entry in this.m_infoList)
			{
				if (entry.Value.isChanged)
				{
					return true;
				}
			}
		}
		return false;
	}

	public void ResetAllChangeFlag()
	{
		if (this.m_infoList != null)
		{
			foreach (KeyValuePair<K, V> entry in this.m_infoList)
			{
				if (entry.Value.isChanged)
				{
					entry.Value.isChanged = false;
				}
			}
			// Sprites are refreshed whenever a table exists, even if no flag was set.
			EarthUISprite[] sprites = UnityEngine.Object.FindObjectsOfType<EarthUISprite>();
			for (int i = 0; i < sprites.Length; i++)
			{
				sprites[i].UpdateSomething();
			}
		}
	}

	public void GetInfoKeys(out K[] list)
	{
		list = new K[this.m_infoList.Count];
		this.m_infoList.Keys.CopyTo(list, 0);
	}
}
