using System;

namespace LormeMex.AzureStorageProvider
{
    /// <summary>
    /// Wraps another exception so that the retry policies retry it; when they give up they throw
    /// the wrapped exception (InnerException), not this one.
    /// </summary>
    public class TableRetryWrapperException : Exception
    {
        public TableRetryWrapperException(Exception innerException)
            : base(innerException.Message, innerException)
        {
        }
    }
}
