using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace DraroVia.Utils
{
    /// <summary>
    /// Singleton manager that holds keyed items and enumerates them.
    /// </summary>
    public abstract class Manager<TSelf, TItem> : Singleton<TSelf>, IManager, IEnumerable<TItem>
        where TSelf : class
    {
        /// <summary>
        /// Keys compare with Equals, so a boxed int 1 and a boxed long 1 are different keys.
        /// </summary>
        protected ConcurrentDictionary<object, TItem> Items { get; } = new ConcurrentDictionary<object, TItem>();

        /// <summary>
        /// Adds the item; returns false if an item with the key already exists.
        /// </summary>
        protected bool AddItem(object key, TItem item)
        {
            return Items.TryAdd(key, item);
        }

        protected TItem GetItem(object key)
        {
            // A missing key returns default(TItem), so a stored default can't be told apart from
            // an absent item.
            return Items.TryGetValue(key, out var item) ? item : default;
        }

        public abstract void Initialize(object data = null);

        public virtual void Reset()
        {
        }

        public IEnumerator<TItem> GetEnumerator()
        {
            // Values is a snapshot, so enumeration neither sees nor fails on later changes.
            return Items.Values.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
