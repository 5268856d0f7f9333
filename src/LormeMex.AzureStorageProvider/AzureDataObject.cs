namespace LormeMex.AzureStorageProvider
{
    using System;
    using System.IO;

    /// <summary>
    /// One data blob of a file: the bytes of one Write, stored under DataKey(file, sequence) with
    /// their count as the "compressedSize" metadata. Data objects order by sequence. The folder
    /// is not needed, as the key names only the file.
    /// </summary>
    internal class AzureDataObject : AzureObject, IComparable<AzureDataObject>
    {
        #region AzureDataObject class Constructors

        internal AzureDataObject(LormeMexAzureStorageProvider lormeMexProvider, AzureFolder folder, AzureFile file, int sequence)
            : base(lormeMexProvider)
        {
            _file = file;
            _sequence = sequence;
        }

        #endregion AzureDataObject class Constructors
        #region Methods

        /// <summary>
        /// The blob's content, one request.
        /// </summary>
        internal byte[] Read()
        {
            using (var memoryStream = new MemoryStream())
            {
                _lormeMexProvider.BlobContainer.GetBlob(Key, new BlobContents(memoryStream), false);
                return memoryStream.ToArray();
            }
        }

        public int CompareTo(AzureDataObject other)
        {
            return _sequence.CompareTo(other._sequence);
        }

        #endregion Methods
        #region Properties

        internal override string Key
        {
            get { return LormeMexAzureStorageProvider.DataKey(_file.Guid, _sequence); }
        }

        /// <summary>
        /// The stored byte count, read from the blob's metadata.
        /// </summary>
        internal long Size
        {
            get
            {
                LoadMetadata();
                return long.Parse(_metadata["compressedSize"]);
            }
        }

        #endregion Properties
        #region Member Variables

        private AzureFile _file;
        private int _sequence;

        #endregion Member Variables
    }
}
