// Stands in for ICacheItemExpiration of Enterprise Library's Caching Application Block
// (Microsoft.Practices.EnterpriseLibrary.Caching), which is not served here: the members
// S3ObjectCacheExpiration implements.
namespace Microsoft.Practices.EnterpriseLibrary.Caching
{
    /// <summary>
    /// An expiration policy for one cached item; the cache asks it on every read.
    /// </summary>
    public interface ICacheItemExpiration
    {
        /// <summary>
        /// True when the item must no longer be served; the cache then drops it.
        /// </summary>
        bool HasExpired();

        /// <summary>
        /// Told each time the item is read from the cache.
        /// </summary>
        void Notify();

        /// <summary>
        /// Called once when the item enters the cache.
        /// </summary>
        void Initialize(CacheItem owningCacheItem);
    }
}
