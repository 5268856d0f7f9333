using System;

namespace LormeMex.AzureStorageProvider
{
    /// <summary>
    /// The service failed (a 5xx answer) or the request never got an answer (TransportError).
    /// RetryPolicies retries these.
    /// </summary>
    public class StorageServerException : StorageException
    {
        public StorageServerException(StorageErrorCode errorCode, string message, Exception innerException)
            : base(errorCode, message, innerException)
        {
        }
    }
}
