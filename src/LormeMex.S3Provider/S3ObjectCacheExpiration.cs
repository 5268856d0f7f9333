/*
 * Decides whether a cached entry for an S3 object is stale by comparing the object's Last-Modified
 * time against a recorded time. The object's time is fetched with a signed HEAD request. The
 * constructor copies the bucket and credentials from the provider and records a first time, and
 * Initialize records it again. GetLastModified limits network use: within one second of the last
 * fetch it returns the recorded time instead of asking S3.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using System.Security.Cryptography;
using System.Web;
using System.Collections;
using System.Collections.Generic;
using System.Net;
using System.Diagnostics;
using Microsoft.Practices.EnterpriseLibrary.Caching;

namespace LormeMex.S3Provider
{
    internal class S3ObjectCacheExpiration : ICacheItemExpiration
    {
        internal string Key { get; set; }
        private DateTime LastModified { get; set; }
        private string SecretAccessKey { get; set; }
        private string AccessKeyId { get; set;}
        private string Bucket { get; set; }
        private Stopwatch Stopwatch { get; set; }

        internal S3ObjectCacheExpiration(LormeMexS3Provider lormeMexProvider, string key)
        {
            Key = key;
            SecretAccessKey = lormeMexProvider.SecretAccessKey;
            AccessKeyId = lormeMexProvider.AccessKeyId;
            Bucket = lormeMexProvider.Bucket;
            LastModified = GetLastModified();
        }

        /// <summary>
        /// Example: the constructor fetches at t=0. A check at t=0.4s sees 400 ms, restarts the
        /// watch and returns the recorded time, so HasExpired answers false without a request. At
        /// t=1.2s the watch is replaced and a new HEAD request is sent.
        /// </summary>
        private DateTime GetLastModified()
        {
            if (Stopwatch == null)
            { 
                Stopwatch = new Stopwatch();
                var lastModified = KeyGetLastModified(Key);
                Stopwatch.Start();
                return lastModified;
            }

            Stopwatch.Stop();
            if (Stopwatch.ElapsedMilliseconds < 1000)//1 second
            {
                Stopwatch.Start();
                return LastModified;
            }

            Stopwatch = new Stopwatch();
            var tempLastModified = KeyGetLastModified(Key);
            Stopwatch.Start();
            return tempLastModified;
        }

        private void AddAuthorizationHeader(WebRequest request, string bucket, string key, SortedList query)
        {
            var headers = request.Headers;

            // The date header is put on the request before the canonical string is built from it;
            // an existing one is kept.
            if (headers[AmazonUtility.ALTERNATIVE_DATE_HEADER] == null)
            {
                headers.Add(AmazonUtility.ALTERNATIVE_DATE_HEADER, AmazonUtility.GetHttpDate());
            }

            var canonicalString = AmazonUtility.MakeCanonicalString(bucket, key, query, request);
            var encodedCanonical = AmazonUtility.Encode(SecretAccessKey, canonicalString, false);

            // Header form is "AWS <AccessKeyId>:<signature>".
            headers.Add("Authorization", "AWS " + AccessKeyId + ":" + encodedCanonical);
        }

        internal DateTime KeyGetLastModified(string key)
        {
            HttpWebResponse response = null;
            try
            {
                var requestString = String.Format("{0}{1}", LormeMexS3Credentials.AmazonBucketUrl(Bucket), key);
                var request = (HttpWebRequest)WebRequest.Create(requestString);
                request.Method = "HEAD";

                AddAuthorizationHeader(request, Bucket, key, null);

                response = (HttpWebResponse)request.GetResponse();
                // Only the Last-Modified value is used; a failing request, such as for a missing
                // key, surfaces as a WebException.
                return response.LastModified;
            }
            catch (WebException webException)
            {
                // The error answer is closed too, so its connection goes back to the pool.
                if (webException.Response != null)
                {
                    webException.Response.Close();
                }
                throw;
            }
            finally
            {
                if (response != null)
                {
                    response.Dispose();
                }
            }
        }

        #region ICacheItemExpiration Members

        public bool HasExpired()
        {
            try
            {
                // The fetched time is not stored here; LastModified is set only in the constructor
                // and Initialize.
                return GetLastModified() != LastModified;
            }
            catch
            {
                // Any failure, including a network error or a missing object, counts as expired.
                return true;
            }
        }

        public void Notify()
        {
        }

        public void Initialize(CacheItem owningCacheItem)
        {
            LastModified = GetLastModified();
        }

        #endregion
    }
}
