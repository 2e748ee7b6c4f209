// Stand-in for TNet's List<T>: a plain growable list exposing its buffer and size.
using System;
using System.Collections.Generic;

namespace TNet
{
/// <summary>
/// Growable list that exposes its buffer and size.
/// </summary>

[Serializable]
public class List<T> : IEnumerable<T>
{
	/// <summary>
	/// Backing array; only the first 'size' entries are valid.
	/// </summary>

	public T[] buffer;

	/// <summary>
	/// Number of valid entries.
	/// </summary>

	public int size = 0;

	/// <summary>
	/// Enumerate the valid entries.
	/// </summary>

	public IEnumerator<T> GetEnumerator ()
	{
		for (int i = 0; i < size; ++i) yield return buffer[i];
	}

	System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator () { return GetEnumerator(); }

	/// <summary>
	/// Access the entry at the specified index.
	/// </summary>

	public T this[int i]
	{
		get { return buffer[i]; }
		set { buffer[i] = value; }
	}

	/// <summary>
	/// Number of valid entries (same as size).
	/// </summary>

	public int Count { get { return size; } }

	void Grow ()
	{
		T[] b = new T[(buffer == null) ? 8 : buffer.Length * 2];
		if (buffer != null && size > 0) Array.Copy(buffer, b, size);
		buffer = b;
	}

	/// <summary>
	/// Clear the list, keeping the buffer.
	/// </summary>

	public void Clear ()
	{
		if (buffer != null) Array.Clear(buffer, 0, buffer.Length);
		size = 0;
	}

	/// <summary>
	/// Clear the list and release the buffer.
	/// </summary>

	public void Release () { size = 0; buffer = null; }

	/// <summary>
	/// Add an entry.
	/// </summary>

	public void Add (T item)
	{
		if (buffer == null || size == buffer.Length) Grow();
		buffer[size++] = item;
	}

	/// <summary>
	/// Add an entry; when 'unique', only if no equal entry is present. Returns whether it was added.
	/// </summary>

	public bool Add (T item, bool unique)
	{
		if (unique && Contains(item)) return false;
		Add(item);
		return true;
	}

	/// <summary>
	/// Insert an entry at the specified index.
	/// </summary>

	public void Insert (int index, T item)
	{
		if (buffer == null || size == buffer.Length) Grow();
		if (index < 0) index = 0;

		if (index < size)
		{
			Array.Copy(buffer, index, buffer, index + 1, size - index);
			buffer[index] = item;
			++size;
		}
		else Add(item);
	}

	/// <summary>
	/// Whether an equal entry is present.
	/// </summary>

	public bool Contains (T item) { return IndexOf(item) != -1; }

	/// <summary>
	/// Index of the first equal entry, or -1.
	/// </summary>

	public int IndexOf (T item)
	{
		for (int i = 0; i < size; ++i) if (Equals(buffer[i], item)) return i;
		return -1;
	}

	/// <summary>
	/// Remove the first equal entry. Returns whether one was found.
	/// </summary>

	public bool Remove (T item)
	{
		int i = IndexOf(item);
		if (i == -1) return false;
		RemoveAt(i);
		return true;
	}

	/// <summary>
	/// Remove the entry at the specified index.
	/// </summary>

	public void RemoveAt (int index)
	{
		if (index < 0 || index >= size) return;
		--size;
		if (index < size) Array.Copy(buffer, index + 1, buffer, index, size - index);
		buffer[size] = default(T);
	}

	/// <summary>
	/// Remove and return the last entry.
	/// </summary>

	public T Pop ()
	{
		if (size == 0) return default(T);
		T val = buffer[--size];
		buffer[size] = default(T);
		return val;
	}

	/// <summary>
	/// Copy the valid entries into a new array.
	/// </summary>

	public T[] ToArray ()
	{
		T[] arr = new T[size];
		if (size > 0) Array.Copy(buffer, arr, size);
		return arr;
	}

	/// <summary>
	/// Sort the valid entries (stable).
	/// </summary>

	public void Sort (Comparison<T> comparer)
	{
		for (int i = 1; i < size; ++i)
		{
			T item = buffer[i];
			int b = i - 1;
			while (b >= 0 && comparer(buffer[b], item) > 0) { buffer[b + 1] = buffer[b]; --b; }
			buffer[b + 1] = item;
		}
	}
}
}
