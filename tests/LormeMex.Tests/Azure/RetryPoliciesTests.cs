/*
 * Checks RetryPolicies with a zero delay. RetryN retries a StorageServerException up to the given
 * count and then rethrows the last one, but it gives up at once on a StorageClientException.
 * NoRetry rethrows the exception wrapped in TableRetryWrapperException.
 */
using System;
using LormeMex.AzureStorageProvider;
using Xunit;

namespace LormeMex.Tests.Azure
{
    public class RetryPoliciesTests
    {
        [Theory]
        [InlineData(0, 1)]
        [InlineData(2, 3)]
        public void RetryN_retries_a_StorageServerException_and_rethrows_the_last(int retries, int attempts)
        {
            int calls = 0;
            StorageServerException last = null;
            var thrown = Assert.Throws<StorageServerException>(() => RetryPolicies.RetryN(retries, TimeSpan.Zero)(() =>
            {
                calls++;
                // Each thrown exception is stored in last, so Assert.Same proves that the final
                // exception is rethrown, not an earlier one.
                throw last = new StorageServerException(StorageErrorCode.ServiceTimeout, "busy", null);
            }));
            Assert.Same(last, thrown);
            Assert.Equal(attempts, calls);

            calls = 0;
            // One more retry is allowed here, and the body fails attempts - 1 times before it
            // succeeds. So the call returns normally after exactly that many calls.
            RetryPolicies.RetryN(retries + 1, TimeSpan.Zero)(() => { if (++calls < attempts) throw new StorageServerException(StorageErrorCode.TransportError, "down", null); });
            Assert.Equal(attempts, calls);
        }

        [Fact]
        public void A_StorageClientException_is_not_retried()
        {
            int calls = 0;
            Assert.Throws<StorageClientException>(() => RetryPolicies.RetryN(3, TimeSpan.Zero)(() =>
            {
                calls++;
                throw new StorageClientException(StorageErrorCode.BlobNotFound, "missing", null);
            }));
            // A client error is thrown from the first call, even though three retries were
            // allowed.
            Assert.Equal(1, calls);
        }

        [Fact]
        public void NoRetry_unwraps_TableRetryWrapperException()
        {
            var inner = new InvalidOperationException("inner");
            Assert.Same(inner, Assert.Throws<InvalidOperationException>(() => RetryPolicies.NoRetry(() => { throw new TableRetryWrapperException(inner); })));
        }
    }
}
