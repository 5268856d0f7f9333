namespace LormeMex.AzureStorageProvider
{
    using System;
    using System.IO;

    /// <summary>
    /// Keeps a read position in one file, so each Read continues where the last one stopped,
    /// across the file's data objects in sequence order. The data object last read from is kept,
    /// so small reads cost no request each.
    /// </summary>
    internal class AzureReadStream
    {
        #region Methods

        /// <summary>
        /// Lists the file's data objects once, here. The provider is not needed beyond what the file
        /// holds.
        /// </summary>
        internal Guid BeginRead(LormeMexAzureStorageProvider lormeMexProvider, AzureFile file)
        {
            _dataObjects = file.DataObjects;
            _guid = Guid.NewGuid();
            return _guid;
        }

        /// <summary>
        /// The position is kept as given and takes effect on the next Read.
        /// </summary>
        internal void Seek(long position)
        {
            _position = position;
        }

        /// <summary>
        /// Up to count bytes from the position on; fewer at the end of the file, none past it.
        /// </summary>
        internal byte[] Read(long count)
        {
            using (var result = new MemoryStream())
            {
                long start = 0;
                foreach (AzureDataObject dataObject in _dataObjects)
                {
                    if (result.Length >= count)
                        break;
                    long end = start + dataObject.Size;
                    if (_position < end)
                    {
                        if (dataObject != _current)
                        {
                            _currentBytes = dataObject.Read();
                            _current = dataObject;
                        }
                        int offset = (int)(_position - start);
                        int length = (int)Math.Min(_currentBytes.Length - offset, count - result.Length);
                        result.Write(_currentBytes, offset, length);
                        _position += length;
                    }
                    start = end;
                }
                return result.ToArray();
            }
        }

        internal void EndRead()
        {
            _current = null;
            _currentBytes = null;
        }

        #endregion Methods
        #region Properties

        internal long Position
        {
            get { return _position; }
        }

        internal Guid Guid
        {
            get { return _guid; }
        }

        #endregion Properties
        #region Member Variables

        private Guid _guid = Guid.Empty;
        private AzureDataObject[] _dataObjects;
        private AzureDataObject _current;
        private byte[] _currentBytes;
        private long _position = 0;

        #endregion Member Variables
    }
}
