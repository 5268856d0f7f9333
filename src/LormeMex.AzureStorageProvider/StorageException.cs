using System;

namespace LormeMex.AzureStorageProvider
{
    /// <summary>
    /// A storage request that failed, with the StorageErrorCode it failed with. The two kinds,
    /// StorageServerException and StorageClientException, tell a failure worth retrying from one
    /// the same request would meet again.
    /// </summary>
    public abstract class StorageException : Exception
    {
        protected StorageException(StorageErrorCode errorCode, string message, Exception innerException)
            : base(message, innerException)
        {
            _errorCode = errorCode;
        }

        public StorageErrorCode ErrorCode
        {
            get { return _errorCode; }
        }

        #region Member Variables

        private StorageErrorCode _errorCode;

        #endregion Member Variables
    }
}
