namespace LormeMex.AzureStorageProvider
{
    using System;
    using System.Collections.Specialized;

    /// <summary>
    /// Base of the objects kept as one blob's metadata. The metadata is read on first use (or
    /// handed over from a listing), setters only mark it dirty, and Save writes it back as the
    /// blob, with empty content.
    /// </summary>
    internal abstract class AzureObject
    {
        #region AzureObject class Constructors

        internal AzureObject(LormeMexAzureStorageProvider lormeMexProvider)
        {
            _lormeMexProvider = lormeMexProvider;
        }

        internal AzureObject(LormeMexAzureStorageProvider lormeMexProvider, NameValueCollection metadata, DateTime lastModified)
        {
            _lormeMexProvider = lormeMexProvider;
            _metadata = metadata;
            _lastModified = lastModified;
            _metaDataLoaded = true;
        }

        #endregion AzureObject class Constructors
        #region Methods

        protected void LoadMetadata()
        {
            if (!_metaDataLoaded)
                LoadMetadata(Key);
        }

        /// <summary>
        /// Reads the metadata and last-modified time of the blob under key, once.
        /// </summary>
        protected void LoadMetadata(string key)
        {
            if (_metaDataLoaded)
                return;
            BlobProperties properties = _lormeMexProvider.BlobContainer.GetBlobProperties(key);
            if (properties == null)
                throw new ProviderException(new Guid("416448B4-1A19-46B5-9FEC-7849B7F3936E"),
                                            string.Format("The blob {0} doesn't exist.", key));
            _metadata = properties.Metadata;
            _lastModified = properties.LastModifiedTime;
            _metaDataDirty = false;
            _metaDataLoaded = true;
        }

        /// <summary>
        /// Writes nothing unless a setter marked the metadata dirty. The new last-modified time
        /// is kept, so HasChanged tells only of writes made elsewhere.
        /// </summary>
        internal void Save()
        {
            if (!_metaDataDirty)
                return;
            var properties = new BlobProperties(Key);
            properties.Metadata = _metadata;
            _lormeMexProvider.BlobContainer.CreateBlob(properties, new BlobContents(new byte[0]), true);
            _lastModified = properties.LastModifiedTime;
            _metaDataDirty = false;
        }

        #endregion Methods
        #region Properties

        internal abstract string Key { get; }

        internal DateTime LastModified
        {
            get
            {
                LoadMetadata();
                return _lastModified;
            }
        }

        #endregion Properties
        #region Member Variables

        protected LormeMexAzureStorageProvider _lormeMexProvider;
        protected NameValueCollection _metadata;
        protected bool _metaDataDirty;
        protected bool _metaDataLoaded;
        protected DateTime _lastModified;

        #endregion Member Variables
    }
}
