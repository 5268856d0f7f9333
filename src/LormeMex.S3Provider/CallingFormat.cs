namespace LormeMex.S3Provider
{
    /// <summary>
    /// Address styles used for requests to the object store.
    /// </summary>
    public enum CallingFormat
    {
        /// <summary>
        /// Calls will use format http://s3.amazonaws.com/bucket.
        /// </summary>
        PATH,
        /// <summary>
        /// Calls will use format http://bucket.s3.amazonaws.com.
        /// </summary>
        SUBDOMAIN,
        /// <summary>
        /// Calls will use format http://vanity/.
        /// </summary>
        VANITY
    }
    /// <summary>
    /// Storage regions for buckets; DEFAULT is null, meaning no region is given.
    /// </summary>
    public static class Location
    {
        public const string DEFAULT = null;
        public const string EU = "EU";
    }
}
