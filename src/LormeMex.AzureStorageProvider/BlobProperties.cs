using System;
using System.Collections.Specialized;

namespace LormeMex.AzureStorageProvider
{
    /// <summary>
    /// A blob's name and what the service keeps beside its content: the metadata (sent and read as
    /// x-ms-meta-* headers), the last-modified time in UTC, and the content's length.
    /// </summary>
    public class BlobProperties
    {
        public BlobProperties(string name)
        {
            _name = name;
            _metadata = new NameValueCollection();
        }

        public string Name
        {
            get { return _name; }
        }

        /// <summary>
        /// Names are case-insensitive, as they are in the headers that carry them.
        /// </summary>
        public NameValueCollection Metadata
        {
            get { return _metadata; }
            set { _metadata = value; }
        }

        /// <summary>
        /// Read from the service; CreateBlob sets it from the answer to the upload.
        /// </summary>
        public DateTime LastModifiedTime
        {
            get { return _lastModifiedTime; }
            internal set { _lastModifiedTime = value; }
        }

        public long ContentLength
        {
            get { return _contentLength; }
            internal set { _contentLength = value; }
        }

        #region Member Variables

        private string _name;
        private NameValueCollection _metadata;
        private DateTime _lastModifiedTime;
        private long _contentLength;

        #endregion Member Variables
    }
}
