// Stand-in for TNet's List<T> (TNet can't be had here): a small working replacement written from the game's calls.
using System;
using System.Collections;
using System.Collections.Generic;

namespace TNet
{
	/// <summary>
	/// A growable list whose backing array and element count are public fields, so that loops can read them directly.
	/// Only the first 'size' entries of 'buffer' are in use.
	/// </summary>

	public class List<T> : IEnumerable<T>
	{
		/// <summary>
		/// Backing array. May be null while the list is empty; it is usually longer than 'size'.
		/// </summary>

		public T[] buffer;

		/// <summary>
		/// Number of elements in use.
		/// </summary>

		public int size = 0;

		public List () { }

		/// <summary>
		/// Number of elements in use (same as 'size').
		/// </summary>

		public int Count { get { return size; } }

		/// <summary>
		/// Element access; the index must be below 'size'.
		/// </summary>

		public T this[int i]
		{
			get { if (i < 0 || i >= size) throw new ArgumentOutOfRangeException("i"); return buffer[i]; }
			set { if (i < 0 || i >= size) throw new ArgumentOutOfRangeException("i"); buffer[i] = value; }
		}

		/// <summary>
		/// Enumerate the elements in use.
		/// </summary>

		public IEnumerator<T> GetEnumerator ()
		{
			for (int i = 0; i < size; ++i) yield return buffer[i];
		}

		IEnumerator IEnumerable.GetEnumerator () { return GetEnumerator(); }

		void Grow (int needed)
		{
			if (buffer != null && buffer.Length >= needed) return;
			int len = (buffer == null) ? 8 : buffer.Length * 2;
			if (len < needed) len = needed;
			T[] next = new T[len];
			if (buffer != null && size > 0) Array.Copy(buffer, next, size);
			buffer = next;
		}

		/// <summary>
		/// Append an element.
		/// </summary>

		public void Add (T item)
		{
			Grow(size + 1);
			buffer[size++] = item;
		}

		/// <summary>
		/// Insert an element at the specified index (clamped to the list's range).
		/// </summary>

		public void Insert (int index, T item)
		{
			if (index < 0) index = 0;
			if (index > size) index = size;
			Grow(size + 1);
			if (index < size) Array.Copy(buffer, index, buffer, index + 1, size - index);
			buffer[index] = item;
			++size;
		}

		/// <summary>
		/// Index of the first equal element, or -1.
		/// </summary>

		public int IndexOf (T item)
		{
			if (buffer == null) return -1;
			EqualityComparer<T> cmp = EqualityComparer<T>.Default;
			for (int i = 0; i < size; ++i) if (cmp.Equals(buffer[i], item)) return i;
			return -1;
		}

		/// <summary>
		/// Whether an equal element is in the list.
		/// </summary>

		public bool Contains (T item) { return IndexOf(item) != -1; }

		/// <summary>
		/// Remove the first equal element. Returns whether one was found.
		/// </summary>

		public bool Remove (T item)
		{
			int index = IndexOf(item);
			if (index == -1) return false;
			RemoveAt(index);
			return true;
		}

		/// <summary>
		/// Remove the element at the specified index, keeping the order of the rest.
		/// </summary>

		public void RemoveAt (int index)
		{
			if (index < 0 || index >= size) return;
			--size;
			if (index < size) Array.Copy(buffer, index + 1, buffer, index, size - index);
			buffer[size] = default(T);
		}

		/// <summary>
		/// Remove and return the last element (default if the list is empty).
		/// </summary>

		public T Pop ()
		{
			if (size == 0) return default(T);
			T item = buffer[--size];
			buffer[size] = default(T);
			return item;
		}

		/// <summary>
		/// Forget every element but keep the buffer.
		/// </summary>

		public void Clear ()
		{
			if (buffer != null && size > 0) Array.Clear(buffer, 0, size);
			size = 0;
		}

		/// <summary>
		/// Forget every element and the buffer.
		/// </summary>

		public void Release () { size = 0; buffer = null; }

		/// <summary>
		/// A new array holding exactly the elements in use.
		/// </summary>

		public T[] ToArray ()
		{
			T[] arr = new T[size];
			if (size > 0) Array.Copy(buffer, arr, size);
			return arr;
		}

		/// <summary>
		/// Sort the elements in use with the specified comparison (stable, as an insertion merge would be).
		/// </summary>

		public void Sort (Comparison<T> comparer)
		{
			if (size < 2) return;
			T[] arr = ToArray();
			// A stable sort keeps equal elements in their order, so runs are repeatable.
			T[] sorted = System.Linq.Enumerable.ToArray(System.Linq.Enumerable.OrderBy(arr, x => x, Comparer<T>.Create(comparer)));
			Array.Copy(sorted, buffer, size);
		}
	}
}
