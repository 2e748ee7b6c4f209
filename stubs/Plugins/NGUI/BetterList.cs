// Stand-in for NGUI's BetterList: a list exposing its buffer and size.
using System.Collections.Generic;

/// <summary>
/// Growable list whose buffer can be read directly (only the first 'size' items are used).
/// </summary>

public class BetterList<T>
{
	public T[] buffer;
	public int size = 0;

	/// <summary>
	/// Item by index.
	/// </summary>

	public T this[int i] { get { return buffer[i]; } set { buffer[i] = value; } }

	/// <summary>
	/// Enumerate the used items.
	/// </summary>

	public IEnumerator<T> GetEnumerator ()
	{
		for (int i = 0; i < size; ++i) yield return buffer[i];
	}

	void Grow ()
	{
		T[] newList = new T[(buffer == null) ? 32 : buffer.Length * 2];
		if (buffer != null && size > 0) System.Array.Copy(buffer, newList, size);
		buffer = newList;
	}

	/// <summary>
	/// Forget the items, keeping the buffer.
	/// </summary>

	public void Clear () { size = 0; }

	/// <summary>
	/// Forget the items and the buffer.
	/// </summary>

	public void Release () { size = 0; buffer = null; }

	/// <summary>
	/// Append an item.
	/// </summary>

	public void Add (T item)
	{
		if (buffer == null || size == buffer.Length) Grow();
		buffer[size++] = item;
	}

	/// <summary>
	/// Insert an item at the index.
	/// </summary>

	public void Insert (int index, T item)
	{
		if (buffer == null || size == buffer.Length) Grow();

		if (index >= 0 && index < size)
		{
			System.Array.Copy(buffer, index, buffer, index + 1, size - index);
			buffer[index] = item;
			++size;
		}
		else Add(item);
	}

	/// <summary>
	/// Whether the list holds the item.
	/// </summary>

	public bool Contains (T item) { return IndexOf(item) != -1; }

	/// <summary>
	/// Index of the item, or -1.
	/// </summary>

	public int IndexOf (T item)
	{
		if (buffer == null) return -1;
		return System.Array.IndexOf(buffer, item, 0, size);
	}

	/// <summary>
	/// Remove the item if present.
	/// </summary>

	public bool Remove (T item)
	{
		int i = IndexOf(item);
		if (i < 0) return false;
		RemoveAt(i);
		return true;
	}

	/// <summary>
	/// Remove the item at the index.
	/// </summary>

	public void RemoveAt (int index)
	{
		if (buffer == null || index < 0 || index >= size) return;
		--size;
		System.Array.Copy(buffer, index + 1, buffer, index, size - index);
		buffer[size] = default(T);
	}

	/// <summary>
	/// Remove and return the last item.
	/// </summary>

	public T Pop ()
	{
		if (buffer == null || size == 0) return default(T);
		T val = buffer[--size];
		buffer[size] = default(T);
		return val;
	}

	/// <summary>
	/// Copy of the used items.
	/// </summary>

	public T[] ToArray ()
	{
		T[] arr = new T[size];
		if (size > 0) System.Array.Copy(buffer, arr, size);
		return arr;
	}
}
