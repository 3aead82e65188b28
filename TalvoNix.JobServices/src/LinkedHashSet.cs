/*
 * Keeps a set whose enumeration follows insertion order by holding every item twice: once in a
 * linked list that fixes the order, and once as a dictionary key mapped to that item's list node.
 * Lookups go through the dictionary, and enumeration and CopyTo go through the list. Add, Remove
 * and Clear change both structures together, so they always hold the same items.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace TalvoNix.JobServices
{
	/// <summary>
	/// A hash set that maintains insertion order on enumeration.
	/// </summary>
	/// <remarks>
	/// This implementation is based on these posts:
	/// http://stackoverflow.com/q/2156525
	/// http://stackoverflow.com/a/2160163
	/// http://stackoverflow.com/a/2162038
	/// </remarks>
	/// <typeparam name="T"></typeparam>
	public class LinkedHashSet<T> : ICollection<T>
	{
		/// <summary>
		/// Maps each item to its node in mLinkedList, so Remove can unlink the node without
		/// scanning the list. Keys compare with the comparer given to the constructor, or the
		/// default one.
		/// </summary>
		readonly IDictionary<T, LinkedListNode<T>> mDictionary;
		readonly LinkedList<T> mLinkedList;

		public LinkedHashSet()
			: this(null, null)
		{ }

		public LinkedHashSet(IEqualityComparer<T> comparer)
			: this(null, comparer)
		{ }

		public LinkedHashSet(IEnumerable<T> collection)
			: this(collection, null)
		{ }

		public LinkedHashSet(IEnumerable<T> collection, IEqualityComparer<T> comparer)
		{
			if (comparer == null)
			{
				comparer = EqualityComparer<T>.Default;
			}

			// The list is filled first, so a starting collection keeps its own order.
			mLinkedList = (collection == null)
				? new LinkedList<T>()
				: new LinkedList<T>(collection);
			mDictionary = new Dictionary<T, LinkedListNode<T>>(mLinkedList.Count, comparer);

			// Indexes each starting node. Dictionary.Add throws on a repeated key, so the
			// collection must not hold duplicates under the comparer.
			for (LinkedListNode<T> current = mLinkedList.First; current != null; current = current.Next)
				mDictionary.Add(current.Value, current);
		}

		#region ICollection<T> implementation

		public int Count
		{
			get { return mDictionary.Count; }
		}

		public virtual bool IsReadOnly
		{
			get { return mDictionary.IsReadOnly; }
		}

		void ICollection<T>.Add(T item)
		{
			Add(item);
		}

		public bool Add(T item)
		{
			// A duplicate is rejected and keeps its first position: Add(a), Add(b), Add(a)
			// enumerates a, b.
			if (mDictionary.ContainsKey(item))
				return false;

			LinkedListNode<T> node = mLinkedList.AddLast(item);
			mDictionary.Add(item, node);
			return true;
		}

		public bool Remove(T item)
		{
			LinkedListNode<T> node;
			if (!mDictionary.TryGetValue(item, out node))
				return false;

			mDictionary.Remove(item);
			mLinkedList.Remove(node);
			return true;
		}

		public void Clear()
		{
			mLinkedList.Clear();
			mDictionary.Clear();
		}

		public IEnumerator<T> GetEnumerator()
		{
			return mLinkedList.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		public bool Contains(T item)
		{
			if (item == null)
				return false; // no value can match a null key!

			return mDictionary.ContainsKey(item);
		}

		public void CopyTo(T[] array, int arrayIndex)
		{
			mLinkedList.CopyTo(array, arrayIndex);
		}

		#endregion
	}
}
