// Stand-in for the NGUI widget kit: BetterList, a list whose buffer is open to the caller.
using System;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// A growable array. The first <see cref="size"/> items of <see cref="buffer"/> are the list; the
/// buffer may be longer, so callers walk it up to size.
/// </summary>
public class BetterList<T> : IEnumerable<T>
{
	public delegate int CompareFunc(T left, T right);

	public T[] buffer;

	public int size = 0;

	public T this[int i]
	{
		get { return buffer[i]; }
		set { buffer[i] = value; }
	}

	public IEnumerator<T> GetEnumerator()
	{
		if (buffer != null)
		{
			for (int i = 0; i < size; ++i)
			{
				yield return buffer[i];
			}
		}
	}

	IEnumerator IEnumerable.GetEnumerator()
	{
		return GetEnumerator();
	}

	void AllocateMore()
	{
		int length = (buffer != null) ? Math.Max(buffer.Length << 1, 32) : 32;
		T[] newList = new T[length];
		if (buffer != null && size > 0)
		{
			Array.Copy(buffer, newList, size);
		}
		buffer = newList;
	}

	void Trim()
	{
		if (size > 0)
		{
			if (size < buffer.Length)
			{
				T[] newList = new T[size];
				Array.Copy(buffer, newList, size);
				buffer = newList;
			}
		}
		else
		{
			buffer = null;
		}
	}

	/// <summary>Empties the list and keeps the buffer for reuse.</summary>
	public void Clear()
	{
		size = 0;
	}

	/// <summary>Empties the list and drops the buffer.</summary>
	public void Release()
	{
		size = 0;
		buffer = null;
	}

	public void Add(T item)
	{
		if (buffer == null || size == buffer.Length)
		{
			AllocateMore();
		}
		buffer[size++] = item;
	}

	public void Insert(int index, T item)
	{
		if (buffer == null || size == buffer.Length)
		{
			AllocateMore();
		}
		if (index > -1 && index < size)
		{
			Array.Copy(buffer, index, buffer, index + 1, size - index);
			buffer[index] = item;
			++size;
		}
		else
		{
			Add(item);
		}
	}

	public bool Contains(T item)
	{
		return IndexOf(item) != -1;
	}

	public int IndexOf(T item)
	{
		if (buffer == null)
		{
			return -1;
		}
		EqualityComparer<T> cmp = EqualityComparer<T>.Default;
		for (int i = 0; i < size; ++i)
		{
			if (cmp.Equals(buffer[i], item))
			{
				return i;
			}
		}
		return -1;
	}

	public bool Remove(T item)
	{
		int index = IndexOf(item);
		if (index == -1)
		{
			return false;
		}
		RemoveAt(index);
		return true;
	}

	public void RemoveAt(int index)
	{
		if (buffer != null && index > -1 && index < size)
		{
			--size;
			if (index < size)
			{
				Array.Copy(buffer, index + 1, buffer, index, size - index);
			}
			buffer[size] = default(T);
		}
	}

	public T Pop()
	{
		if (buffer != null && size != 0)
		{
			T val = buffer[--size];
			buffer[size] = default(T);
			return val;
		}
		return default(T);
	}

	public T[] ToArray()
	{
		T[] result = new T[size];
		if (size > 0)
		{
			Array.Copy(buffer, result, size);
		}
		return result;
	}

	/// <summary>A stable sort (insertion order kept for equal items).</summary>
	public void Sort(CompareFunc comparer)
	{
		for (int i = 1; i < size; ++i)
		{
			T item = buffer[i];
			int j = i - 1;
			while (j >= 0 && comparer(buffer[j], item) > 0)
			{
				buffer[j + 1] = buffer[j];
				--j;
			}
			buffer[j + 1] = item;
		}
	}
}
