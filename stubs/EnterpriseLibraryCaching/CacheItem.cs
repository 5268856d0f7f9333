// Stands in for CacheItem of Enterprise Library's Caching Application Block
// (Microsoft.Practices.EnterpriseLibrary.Caching), which is not served here: the entry the cache
// keeps and hands to ICacheItemExpiration.Initialize.
namespace Microsoft.Practices.EnterpriseLibrary.Caching
{
    /// <summary>
    /// One cached value under its key, with the expirations that decide how long it is served.
    /// </summary>
    public class CacheItem
    {
        internal CacheItem(string key, object value, ICacheItemExpiration[] expirations)
        {
            Key = key;
            Value = value;
            Expirations = expirations ?? new ICacheItemExpiration[0];
        }

        internal string Key { get; private set; }
        internal object Value { get; private set; }
        internal ICacheItemExpiration[] Expirations { get; private set; }

        /// <summary>
        /// Expired as soon as any one of its expirations says so.
        /// </summary>
        internal bool HasExpired()
        {
            foreach (ICacheItemExpiration expiration in Expirations)
                if (expiration.HasExpired())
                    return true;
            return false;
        }
    }
}
