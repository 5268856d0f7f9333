/*
 * Checks the S3 helpers that need no server: AmazonUtility's canonical string and signature for a
 * signed request, how LormeMexS3Provider turns Amazon error codes into CredentialsException or
 * ProviderException, and LormeMexS3Credentials' bucket-name check. Each test builds its inputs
 * locally, so none depends on another or on any network.
 */
using System.Net;
using LormeMex.S3Provider;
using Xunit;

namespace LormeMex.Tests.S3
{
    /// <summary>
    /// Request signing, bucket names and how Amazon's errors end.
    /// </summary>
    public class S3RulesTests
    {
        /// <summary>
        /// A request whose Date header can be set as Amazon's example gives it.
        /// </summary>
        class Request : WebRequest
        {
            /// <summary>
            /// The base WebRequest members throw NotImplementedException, so Method and Headers are
            /// overridden as plain properties; Headers starts as an empty collection so tests can
            /// Add to it directly.
            /// </summary>
            public override string Method { get; set; }
            public override WebHeaderCollection Headers { get; set; } = new WebHeaderCollection();
        }

        [Fact]
        public void SignsAmazonsPublishedSignatureVersion2Example()
        {
            var request = new Request { Method = "GET" };
            request.Headers.Add("Date", "Tue, 27 Mar 2007 19:36:42 +0000");
            string canonical = AmazonUtility.MakeCanonicalString("johnsmith", "photos/puppy.jpg", null, request);
            // Lines are method, an empty Content-MD5, an empty Content-Type, the Date value, then
            // the resource as /bucket/key.
            Assert.Equal("GET\n\n\nTue, 27 Mar 2007 19:36:42 +0000\n/johnsmith/photos/puppy.jpg", canonical);
            // With false the keyed hash comes back as raw Base64, whose '+' and '=' characters the
            // next line expects URL-encoded.
            Assert.Equal("bWq2s1WEIj+Ydj0vQ697zp+IXMU=", AmazonUtility.Encode("wJalrXUtnFEMI/K7MDENG/bPxRfiCYEXAMPLEKEY", canonical, false));
            // With true the same Base64 text is URL-encoded: each '+' becomes %2B and the trailing
            // '=' becomes %3D.
            Assert.Equal("bWq2s1WEIj%2BYdj0vQ697zp%2BIXMU%3D", AmazonUtility.Encode("wJalrXUtnFEMI/K7MDENG/bPxRfiCYEXAMPLEKEY", canonical, true));
        }

        [Fact]
        public void AmazonDateEmptiesTheDateLineAndSubResourcesEndTheResource()
        {
            var request = new Request { Method = "PUT" };
            request.Headers.Add("Date", "Tue, 27 Mar 2007 19:36:42 +0000");
            request.Headers.Add("Content-Type", "text/plain");
            request.Headers.Add("X-Amz-Meta-Name", " a ");
            request.Headers.Add(AmazonUtility.ALTERNATIVE_DATE_HEADER, AmazonUtility.GetHttpDate());
            // Because x-amz-date is present the Date line is empty; amz headers are lowercased,
            // sorted (date before meta) and trimmed (" a " becomes "a"), and the location
            // subresource follows "/bucket/".
            Assert.Equal("PUT\n\ntext/plain\n\nx-amz-date:" + request.Headers["x-amz-date"] + "\nx-amz-meta-name:a\n/bucket/?location",
                AmazonUtility.MakeCanonicalString("bucket", "", AmazonUtility.NewSingleParam("location"), request));
            // An empty bucket and key leave only "/" as the resource.
            Assert.EndsWith("\n/", AmazonUtility.MakeCanonicalString("", "", null, request));
            Assert.EndsWith(" GMT", AmazonUtility.GetHttpDate());
        }

        [Fact]
        public void AmazonErrorsEndInCredentialsOrProviderExceptions()
        {
            var error = new AmazonException(new WebException("no answer"));
            Assert.Throws<CredentialsException>(() => LormeMexS3Provider.HandleAmazonS3Exception("Client.SignatureDoesNotMatch", error));
            // Any other code is rethrown as exactly ProviderException; IsType rejects subclasses
            // such as CredentialsException.
            Assert.IsType<ProviderException>(Record.Exception(() => LormeMexS3Provider.HandleAmazonS3Exception(error.ClientCode, error)));
            Assert.True(LormeMexS3Provider.IsCredentialsCode("Client.InvalidAccessKeyId") && LormeMexS3Provider.IsTerminalCode("Client.NoSuchKey"));
            // The code of an error built from a bare WebException counts as neither a credentials
            // nor a terminal code.
            Assert.False(LormeMexS3Provider.IsCredentialsCode(error.ClientCode) || LormeMexS3Provider.IsTerminalCode(error.ClientCode));
        }

        /// <summary>
        /// The last row is 64 characters long and is rejected; "a--b" shows that adjacent hyphens
        /// pass while dot-hyphen pairs, capitals, underscores and IP-address forms fail.
        /// </summary>
        [Theory]
        [InlineData("abc", true)]
        [InlineData("my.bucket-1.example", true)]
        [InlineData("a--b", true)]
        [InlineData("ab", false)]
        [InlineData("-abc", false)]
        [InlineData("abc-", false)]
        [InlineData("abc.", false)]
        [InlineData("my..bucket", false)]
        [InlineData("my-.bucket", false)]
        [InlineData("my.-bucket", false)]
        [InlineData("My-Bucket", false)]
        [InlineData("my_bucket", false)]
        [InlineData("192.168.5.4", false)]
        [InlineData("0123456789012345678901234567890123456789012345678901234567890123", false)]
        public void BucketNamesFollowAmazonsRules(string name, bool valid)
        {
            Assert.Equal(valid, LormeMexS3Credentials.IsValidBucketName(name));
        }
    }
}
