using System;
using System.Threading;

namespace LormeMex.AzureStorageProvider
{
    /// <summary>
    /// Delegate used for pluggable retry policies.
    /// </summary>
    /// <param name="action">Action to perform, which may require retry should an exception be thrown.</param>
    public delegate void RetryPolicy(Action action);


    /// <summary>
    /// Retry policies passed as RetryPolicy delegates. Only StorageServerException and
    /// TableRetryWrapperException are retried; other exceptions propagate at once.
    /// </summary>
    public static class RetryPolicies
    {
        /// <summary>
        /// Unwraps TableRetryWrapperException so callers see the underlying exception.
        /// </summary>
        public static void NoRetry(Action action)
        {
            try
            {
                action();
            }
            catch (TableRetryWrapperException e)
            {
                throw e.InnerException;
            }
        }
        /// <summary>
        /// Retry n times with a fixed interval in between.
        /// </summary>
        /// <param name="numberOfRetries">Number of times to retry execution.</param>
        /// <param name="intervalBetweenRetries">Fixed timespan to wait inbetween reties.</param>
        /// <returns>A retry policy to indicate the retry should occur.</returns>
        public static RetryPolicy RetryN(int numberOfRetries, TimeSpan intervalBetweenRetries)
        {
            return action => RetryNImpl(action, numberOfRetries, intervalBetweenRetries);
        }

        /// <summary>
        /// numberOfRetries 3 allows up to 4 attempts, with counts 3, 2, 1 and 0. The last failure
        /// is rethrown.
        /// </summary>
        private static void RetryNImpl(Action action, int numberOfRetries, TimeSpan intervalBetweenRetries)
        {
            do
            {
                try
                {
                    action();
                    // Without the break, a success would rerun the action while retries remain.
                    break;
                }
                catch (StorageServerException)
                {
                    if (numberOfRetries == 0)
                        throw;
                    // A zero or negative interval retries immediately.
                    if (intervalBetweenRetries > TimeSpan.Zero)
                        Thread.Sleep(intervalBetweenRetries);
                }
                catch (TableRetryWrapperException e)
                {
                    if (numberOfRetries == 0)
                        throw e.InnerException;
                    if (intervalBetweenRetries > TimeSpan.Zero)
                        Thread.Sleep(intervalBetweenRetries);
                }
            } while (numberOfRetries-- > 0);
        }
    }
}
