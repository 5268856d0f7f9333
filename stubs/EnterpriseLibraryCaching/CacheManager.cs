// Stands in for CacheFactory, CacheManager, CacheItemPriority and ICacheItemRefreshAction of
// Enterprise Library's Caching Application Block (Microsoft.Practices.EnterpriseLibrary.Caching),
// which is not served here: an in-memory cache with the calls the S3 provider makes. Expirations
// are checked on every read; there is no scavenging and no refresh action is ever called.
using System.Collections.Generic;

namespace Microsoft.Practices.EnterpriseLibrary.Caching
{
    /// <summary>
    /// Scavenging priority of an item; kept with the item only, since this cache never scavenges.
    /// </summary>
    public enum CacheItemPriority
    {
        Normal = 3
    }

    /// <summary>
    /// Action run when an item expires; the S3 provider passes none.
    /// </summary>
    public interface ICacheItemRefreshAction
    {
    }

    /// <summary>
    /// Hands out the process's default cache.
    /// </summary>
    public static class CacheFactory
    {
        static readonly CacheManager _default = new CacheManager();

        public static CacheManager GetCacheManager()
        {
            return _default;
        }
    }

    /// <summary>
    /// Thread-safe keyed cache whose items are served until one of their expirations says they
    /// have expired.
    /// </summary>
    public class CacheManager
    {
        readonly Dictionary<string, CacheItem> _items = new Dictionary<string, CacheItem>();
        readonly object _lock = new object();

        internal CacheManager()
        {
        }

        /// <summary>
        /// Replaces any item under the same key; each expiration is initialized with the new item.
        /// </summary>
        public void Add(string key, object value, CacheItemPriority scavengingPriority, ICacheItemRefreshAction refreshAction, params ICacheItemExpiration[] expirations)
        {
            CacheItem item = new CacheItem(key, value, expirations);
            foreach (ICacheItemExpiration expiration in item.Expirations)
                expiration.Initialize(item);
            lock (_lock)
                _items[key] = item;
        }

        /// <summary>
        /// The value under the key, or null when there is none or it has expired (an expired item
        /// is removed); a value served notifies its expirations.
        /// </summary>
        public object GetData(string key)
        {
            CacheItem item;
            lock (_lock)
                if (!_items.TryGetValue(key, out item))
                    return null;
            if (item.HasExpired())
            {
                lock (_lock)
                    if (_items.TryGetValue(key, out CacheItem current) && current == item)
                        _items.Remove(key);
                return null;
            }
            foreach (ICacheItemExpiration expiration in item.Expirations)
                expiration.Notify();
            return item.Value;
        }

        public void Remove(string key)
        {
            lock (_lock)
                _items.Remove(key);
        }
    }
}
