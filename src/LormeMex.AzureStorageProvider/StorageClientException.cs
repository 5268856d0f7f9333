using System;

namespace LormeMex.AzureStorageProvider
{
    /// <summary>
    /// The service refused the request (a 4xx answer: a missing blob, a refused key, a blob that
    /// already exists). Retrying would meet the same answer, so RetryPolicies lets it through.
    /// </summary>
    public class StorageClientException : StorageException
    {
        public StorageClientException(StorageErrorCode errorCode, string message, Exception innerException)
            : base(errorCode, message, innerException)
        {
        }
    }
}
