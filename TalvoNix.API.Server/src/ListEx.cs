using System;
using System.Collections.Generic;

namespace TalvoNix.API.Server
{
    //Extend List<T> to take events

    /// <summary>
    /// An extension of generic list which provides events for adding and adding a collection of objects to the list.
    /// </summary>
    /// <typeparam name="T">Same type as the List used.</typeparam>
    public class ListEx<T> : List<T>
    {
        /// <summary>
        /// Occurs when a single object is added to the list.
        /// </summary>
        public event EventHandler OnAdd;

        /// <summary>
        /// Occurs when an IEnumerable collection of items are added to the list.
        /// </summary>
        public event EventHandler OnAddRange;

        /// <summary>
        /// Adds an object to the end of the <see cref="T:System.Collections.Generic.List`1"></see>.
        /// </summary>
        /// <param name="item">The object to be added to the end of the <see cref="T:System.Collections.Generic.List`1"></see>. The value can be null for reference types.</param>
        public new void Add(T item)
        {
            // Add hides the base method rather than overriding it, so calls through a List<T> or
            // IList<T> reference raise no event. The item is added first, so handlers already see
            // it in the list.
            base.Add(item);
            // Handlers receive null event args and must read the list itself to find the new item.
            if (OnAdd != null) OnAdd(this, null);
        }

        /// <summary>
        /// Adds the elements of the specified collection to the end of the <see cref="T:System.Collections.Generic.List`1"></see>.
        /// </summary>
        /// <param name="collection">The collection whose elements should be added to the end of the <see cref="T:System.Collections.Generic.List`1"></see>. The collection itself cannot be null, but it can contain elements that are null, if type <typeparamref name="T"/> is a reference type.</param>
        /// <exception cref="T:System.ArgumentNullException"><paramref name="collection"></paramref> is null.</exception>
        public new void AddRange(IEnumerable<T> collection)
        {
            // A null collection throws here, before any event fires. An empty collection still
            // raises OnAddRange.
            base.AddRange(collection);
            if (OnAddRange != null) OnAddRange(this, null);
        }
    }
}
