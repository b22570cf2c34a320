// Stand-in for NGUI's BetterList (NGUI can't be had here): written from the game's calls.
using System.Collections.Generic;

/// <summary>
/// A list whose backing array (buffer) and count (size) are open to the caller.
/// </summary>

public class BetterList<T> : IEnumerable<T>
{
	/// <summary>
	/// Backing array; only the first size items are in the list.
	/// </summary>

	public T[] buffer;

	/// <summary>
	/// Number of items.
	/// </summary>

	public int size = 0;

	public T this[int i]
	{
		get { return buffer[i]; }
		set { buffer[i] = value; }
	}

	public IEnumerator<T> GetEnumerator ()
	{
		for (int i = 0; i < size; ++i) yield return buffer[i];
	}

	System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator () { return GetEnumerator(); }

	void Grow ()
	{
		int max = (buffer == null) ? 32 : System.Math.Max(buffer.Length << 1, 32);
		T[] newList = new T[max];
		if (buffer != null && size > 0) System.Array.Copy(buffer, newList, size);
		buffer = newList;
	}

	/// <summary>
	/// Remove every item (the buffer is kept).
	/// </summary>

	public void Clear ()
	{
		if (buffer != null) System.Array.Clear(buffer, 0, buffer.Length);
		size = 0;
	}

	/// <summary>
	/// Remove every item and drop the buffer.
	/// </summary>

	public void Release ()
	{
		size = 0;
		buffer = null;
	}

	public void Add (T item)
	{
		if (buffer == null || size == buffer.Length) Grow();
		buffer[size++] = item;
	}

	public void Insert (int index, T item)
	{
		if (buffer == null || size == buffer.Length) Grow();

		if (index > -1 && index < size)
		{
			System.Array.Copy(buffer, index, buffer, index + 1, size - index);
			buffer[index] = item;
			++size;
		}
		else Add(item);
	}

	public bool Contains (T item) { return IndexOf(item) != -1; }

	public int IndexOf (T item)
	{
		if (buffer == null) return -1;
		EqualityComparer<T> cmp = EqualityComparer<T>.Default;
		for (int i = 0; i < size; ++i) if (cmp.Equals(buffer[i], item)) return i;
		return -1;
	}

	public bool Remove (T item)
	{
		int index = IndexOf(item);
		if (index == -1) return false;
		RemoveAt(index);
		return true;
	}

	public void RemoveAt (int index)
	{
		if (buffer == null || index < 0 || index >= size) return;
		--size;
		if (index < size) System.Array.Copy(buffer, index + 1, buffer, index, size - index);
		buffer[size] = default(T);
	}

	/// <summary>
	/// Remove and return the last item (default if the list is empty).
	/// </summary>

	public T Pop ()
	{
		if (buffer == null || size == 0) return default(T);
		T val = buffer[--size];
		buffer[size] = default(T);
		return val;
	}

	public T[] ToArray ()
	{
		T[] arr = new T[size];
		if (size > 0) System.Array.Copy(buffer, arr, size);
		return arr;
	}

	public void Sort (System.Comparison<T> comparer)
	{
		if (size > 1) System.Array.Sort(buffer, 0, size, Comparer<T>.Create(comparer));
	}
}
