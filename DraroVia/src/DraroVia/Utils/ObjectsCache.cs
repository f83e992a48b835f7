/*
 * Keeps items by string id, filled by a caller-supplied delegate. Reads through GetItem or
 * GetItems reload synchronously when data is missing or at least one interval old. Refresh reloads
 * on demand, either inline or on a background task. Each reload fills a new dictionary under a
 * lock and then swaps it in.
 */
using System.Threading.Tasks;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.Concurrent;

namespace DraroVia.Utils
{
    /// <summary>
    /// Items keyed by id, reloaded through the update delegate when older than the update interval.
    /// </summary>
    public class ObjectsCache<T> where T : class
    {
        public delegate void UpdateDelegate(ref ConcurrentDictionary<string, T> items);

        private readonly UpdateDelegate _update;
        private readonly TimeSpan _updateInterval;
        private readonly object _syncObj = new object();
        private ConcurrentDictionary<string, T> _items;
        /// <summary>
        /// MinValue makes the first age check treat the cache as expired.
        /// </summary>
        private DateTime _updated = DateTime.MinValue;

        public ObjectsCache(UpdateDelegate update, int updateIntervalMs)
        {
            _update = update;
            _updateInterval = TimeSpan.FromMilliseconds(updateIntervalMs);
        }

        public T GetItem(string id)
        {
            return id != null && Items.TryGetValue(id, out var item) ? item : null;
        }

        public IEnumerable<T> GetItems()
        {
            return Items.Values.ToList();
        }

        public void Refresh(bool forceRefresh = true, bool updateSync = false)
        {
            // With forceRefresh false, no reload happens while the data is younger than the
            // interval.
            if (!forceRefresh && DateTime.UtcNow - _updated < _updateInterval)
                return;
            if (updateSync)
                Update();
            else
                Task.Run(Update);
        }

        private ConcurrentDictionary<string, T> Items
        {
            get
            {
                if (_items == null || DateTime.UtcNow - _updated >= _updateInterval)
                    Update();
                return _items;
            }
        }

        private void Update()
        {
            lock (_syncObj)
            {
                // Filling a fresh dictionary and then swapping it in keeps readers on the previous
                // complete set during a reload.
                var items = new ConcurrentDictionary<string, T>();
                _update(ref items);
                _items = items;
                _updated = DateTime.UtcNow;
            }
        }
    }
}
