using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Xml;

namespace LormeMex.AzureStorageProvider
{
    /// <summary>
    /// One container of the Blob service, reached through its REST API. Every request is signed
    /// with the account's Shared Key and goes through the retry policy, which retries a
    /// StorageServerException; a StorageClientException goes straight to the caller.
    /// </summary>
    public class BlobContainer
    {
        /// <summary>
        /// baseUri is the account's blob endpoint: "https://{account}.blob.core.windows.net", or
        /// path style "http://127.0.0.1:10000/devstoreaccount1" for the emulator.
        /// </summary>
        public BlobContainer(Uri baseUri, string accountName, string containerName, string accountSharedKey)
        {
            _baseUri = baseUri.AbsoluteUri.TrimEnd('/');
            _accountName = accountName;
            _containerName = containerName;
            _key = Convert.FromBase64String(accountSharedKey);
        }

        /// <summary>
        /// Creates the container; false when it already exists.
        /// </summary>
        public bool CreateContainer(ContainerAccessControl accessControl)
        {
            var headers = new NameValueCollection();
            if (accessControl == ContainerAccessControl.Public)
                headers.Add("x-ms-blob-public-access", "container");
            try
            {
                Send<object>("PUT", null, "restype=container", headers, new byte[0], null);
                return true;
            }
            catch (StorageClientException e) when (e.ErrorCode == StorageErrorCode.ContainerAlreadyExists)
            {
                return false;
            }
        }

        /// <summary>
        /// Every blob whose name starts with prefix, in name order, as BlobProperties with their
        /// metadata. With combineCommonPrefixes the names are cut at the next "/" after the prefix
        /// and each such common prefix comes once, as a string.
        /// </summary>
        public IEnumerable<object> ListBlobs(string prefix, bool combineCommonPrefixes)
        {
            var results = new List<object>();
            string marker = null;
            do
            {
                string query = "restype=container&comp=list&include=metadata&prefix=" + Uri.EscapeDataString(prefix);
                if (combineCommonPrefixes)
                    query += "&delimiter=%2F";
                if (!string.IsNullOrEmpty(marker))
                    query += "&marker=" + Uri.EscapeDataString(marker);
                XmlDocument document = Send("GET", null, query, null, null, response =>
                {
                    var xml = new XmlDocument();
                    xml.Load(response.GetResponseStream());
                    return xml;
                });
                foreach (XmlNode node in document.SelectNodes("/EnumerationResults/Blobs/*"))
                {
                    if (node.Name == "BlobPrefix")
                    {
                        results.Add(node["Name"].InnerText);
                        continue;
                    }
                    var properties = new BlobProperties(node["Name"].InnerText);
                    properties.LastModifiedTime = ParseDate(node["Properties"]["Last-Modified"].InnerText);
                    properties.ContentLength = long.Parse(node["Properties"]["Content-Length"].InnerText, CultureInfo.InvariantCulture);
                    if (node["Metadata"] != null)
                        foreach (XmlNode item in node["Metadata"].ChildNodes)
                            properties.Metadata.Add(item.Name, Uri.UnescapeDataString(item.InnerText));
                    results.Add(properties);
                }
                XmlNode next = document.SelectSingleNode("/EnumerationResults/NextMarker");
                marker = next == null ? null : next.InnerText;
            } while (!string.IsNullOrEmpty(marker));
            return results;
        }

        /// <summary>
        /// Uploads the blob with the metadata of blobProperties, each value percent-encoded since
        /// headers carry ASCII only (every read decodes them), and sets its LastModifiedTime from
        /// the answer. Without overwrite an existing blob is kept and the result is false.
        /// </summary>
        public bool CreateBlob(BlobProperties blobProperties, BlobContents contents, bool overwrite)
        {
            var headers = new NameValueCollection();
            headers.Add("x-ms-blob-type", "BlockBlob");
            if (!overwrite)
                headers.Add("If-None-Match", "*");
            foreach (string name in blobProperties.Metadata.AllKeys)
                headers.Add("x-ms-meta-" + name, Uri.EscapeDataString(blobProperties.Metadata[name]));
            try
            {
                blobProperties.LastModifiedTime = Send("PUT", blobProperties.Name, null, headers, contents.AsBytes(),
                                                       response => ParseDate(response.Headers["Last-Modified"]));
                return true;
            }
            catch (StorageClientException e) when (e.ErrorCode == StorageErrorCode.BlobAlreadyExists || e.ErrorCode == StorageErrorCode.ConditionFailed)
            {
                return false;
            }
        }

        /// <summary>
        /// Writes the blob's content to contents' stream and returns its properties. With
        /// transferAsChunks the content comes in ranges of ChunkSize bytes, one request each.
        /// </summary>
        public BlobProperties GetBlob(string name, BlobContents contents, bool transferAsChunks)
        {
            BlobProperties properties = null;
            byte[] bytes;
            if (!transferAsChunks)
            {
                bytes = Send("GET", name, null, null, null, response => ReadContent(name, response, out properties));
                contents.AsStream.Write(bytes, 0, bytes.Length);
                return properties;
            }
            properties = Send("HEAD", name, null, null, null, response => Properties(name, response));
            for (long offset = 0; offset < properties.ContentLength; offset += ChunkSize)
            {
                var headers = new NameValueCollection();
                headers.Add("x-ms-range", string.Format(CultureInfo.InvariantCulture, "bytes={0}-{1}", offset,
                                                        Math.Min(offset + ChunkSize, properties.ContentLength) - 1));
                BlobProperties ignored;
                bytes = Send("GET", name, null, headers, null, response => ReadContent(name, response, out ignored));
                contents.AsStream.Write(bytes, 0, bytes.Length);
            }
            return properties;
        }

        /// <summary>
        /// False when there was no such blob.
        /// </summary>
        public bool DeleteBlob(string name)
        {
            try
            {
                Send<object>("DELETE", name, null, null, null, null);
                return true;
            }
            catch (StorageClientException e) when (IsNotFound(e))
            {
                return false;
            }
        }

        /// <summary>
        /// Null when there is no such blob.
        /// </summary>
        public BlobProperties GetBlobProperties(string name)
        {
            try
            {
                return Send("HEAD", name, null, null, null, response => Properties(name, response));
            }
            catch (StorageClientException e) when (IsNotFound(e))
            {
                return null;
            }
        }

        /// <summary>
        /// Sends one signed request for the container (blobName null) or one of its blobs, through
        /// the retry policy, and reads the answer with read (which may be null). query is already
        /// escaped. A failure answer becomes a StorageServerException (5xx, or no answer) or a
        /// StorageClientException (4xx).
        /// </summary>
        internal T Send<T>(string method, string blobName, string query, NameValueCollection headers, byte[] body, Func<HttpWebResponse, T> read)
        {
            T result = default(T);
            _retryPolicy(() =>
            {
                string path = blobName == null ? _containerName : _containerName + "/" + blobName;
                var request = (HttpWebRequest)WebRequest.Create(string.Format("{0}/{1}{2}", _baseUri, path, query == null ? "" : "?" + query));
                request.Method = method;
                if (body != null)
                    request.ContentLength = body.Length;
                request.Headers.Add("x-ms-date", DateTime.UtcNow.ToString("R", CultureInfo.InvariantCulture));
                request.Headers.Add("x-ms-version", ServiceVersion);
                if (headers != null)
                    request.Headers.Add(headers);
                request.Headers.Add("Authorization", string.Format("SharedKey {0}:{1}", _accountName, Sign(request, query)));
                try
                {
                    if (body != null && body.Length > 0)
                        using (Stream stream = request.GetRequestStream())
                            stream.Write(body, 0, body.Length);
                    using (var response = (HttpWebResponse)request.GetResponse())
                        result = read == null ? default(T) : read(response);
                }
                catch (WebException e)
                {
                    throw Failure(e);
                }
                catch (IOException e)
                {
                    throw new StorageServerException(StorageErrorCode.TransportError, e.Message, e);
                }
            });
            return result;
        }

        /// <summary>
        /// The Shared Key signature: HMAC-SHA256 with the account key over the verb, the standard
        /// headers (Content-Length empty when zero), the x-ms-* headers lower-cased and sorted, and
        /// the resource "/{account}{path}" followed by each query parameter as "\nname:value",
        /// sorted by name.
        /// </summary>
        private string Sign(HttpWebRequest request, string query)
        {
            var text = new StringBuilder(request.Method);
            foreach (string name in SignedHeaders)
            {
                text.Append('\n');
                if (name == "Content-Length")
                    text.Append(request.ContentLength > 0 ? request.ContentLength.ToString(CultureInfo.InvariantCulture) : "");
                else
                    text.Append(request.Headers[name]);
            }
            text.Append('\n');
            var storageHeaders = new List<string>();
            foreach (string name in request.Headers.AllKeys)
                if (name.StartsWith("x-ms-", StringComparison.OrdinalIgnoreCase))
                    storageHeaders.Add(name.ToLowerInvariant());
            storageHeaders.Sort(StringComparer.Ordinal);
            foreach (string name in storageHeaders)
                text.Append(name).Append(':').Append(request.Headers[name].Trim()).Append('\n');
            text.Append('/').Append(_accountName).Append(request.RequestUri.AbsolutePath);
            var parameters = new SortedList<string, string>(StringComparer.Ordinal);
            foreach (string pair in (query ?? "").Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
            {
                int equals = pair.IndexOf('=');
                parameters.Add(pair.Substring(0, equals).ToLowerInvariant(), Uri.UnescapeDataString(pair.Substring(equals + 1)));
            }
            foreach (KeyValuePair<string, string> parameter in parameters)
                text.Append('\n').Append(parameter.Key).Append(':').Append(parameter.Value);
            using (var hmac = new HMACSHA256(_key))
                return Convert.ToBase64String(hmac.ComputeHash(Encoding.UTF8.GetBytes(text.ToString())));
        }

        /// <summary>
        /// The error code comes from the x-ms-error-code header where it names a StorageErrorCode,
        /// otherwise from the status.
        /// </summary>
        private static StorageException Failure(WebException e)
        {
            var response = e.Response as HttpWebResponse;
            if (response == null)
                return new StorageServerException(StorageErrorCode.TransportError, e.Message, e);
            using (response)
            {
                string error = response.Headers["x-ms-error-code"];
                StorageErrorCode code;
                if (error == "AuthenticationFailed")
                    code = StorageErrorCode.AuthenticationFailure;
                else if (!Enum.TryParse(error, out code))
                {
                    switch (response.StatusCode)
                    {
                        case HttpStatusCode.Forbidden: code = StorageErrorCode.AccessDenied; break;
                        case HttpStatusCode.NotFound: code = StorageErrorCode.ResourceNotFound; break;
                        case HttpStatusCode.Conflict: code = StorageErrorCode.ResourceAlreadyExists; break;
                        case HttpStatusCode.PreconditionFailed: code = StorageErrorCode.ConditionFailed; break;
                        case HttpStatusCode.BadGateway: code = StorageErrorCode.BadGateway; break;
                        case HttpStatusCode.ServiceUnavailable:
                        case HttpStatusCode.GatewayTimeout: code = StorageErrorCode.ServiceTimeout; break;
                        default:
                            code = (int)response.StatusCode >= 500 ? StorageErrorCode.ServiceInternalError : StorageErrorCode.BadRequest;
                            break;
                    }
                }
                string message = string.Format("{0} {1} ({2})", (int)response.StatusCode, response.StatusDescription, error ?? code.ToString());
                if ((int)response.StatusCode >= 500)
                    return new StorageServerException(code, message, e);
                return new StorageClientException(code, message, e);
            }
        }

        private static bool IsNotFound(StorageException e)
        {
            return e.ErrorCode == StorageErrorCode.BlobNotFound || e.ErrorCode == StorageErrorCode.ResourceNotFound ||
                   e.ErrorCode == StorageErrorCode.ContainerNotFound;
        }

        private static BlobProperties Properties(string name, HttpWebResponse response)
        {
            var properties = new BlobProperties(name);
            properties.LastModifiedTime = ParseDate(response.Headers["Last-Modified"]);
            properties.ContentLength = long.Parse(response.Headers["Content-Length"] ?? "0", CultureInfo.InvariantCulture);
            foreach (string header in response.Headers.AllKeys)
                if (header.StartsWith("x-ms-meta-", StringComparison.OrdinalIgnoreCase))
                    properties.Metadata.Add(header.Substring("x-ms-meta-".Length), Uri.UnescapeDataString(response.Headers[header]));
            return properties;
        }

        /// <summary>
        /// Reads the whole answer before anything reaches the caller's stream, so a retried
        /// request never leaves part of a failed one behind.
        /// </summary>
        private static byte[] ReadContent(string name, HttpWebResponse response, out BlobProperties properties)
        {
            properties = Properties(name, response);
            using (var memoryStream = new MemoryStream())
            {
                response.GetResponseStream().CopyTo(memoryStream);
                return memoryStream.ToArray();
            }
        }

        private static DateTime ParseDate(string value)
        {
            return DateTime.Parse(value, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal);
        }

        #region Member Variables

        private const string ServiceVersion = "2019-02-02";
        private const long ChunkSize = 4 * 1024 * 1024;
        private static readonly string[] SignedHeaders =
            {
                "Content-Encoding", "Content-Language", "Content-Length", "Content-MD5", "Content-Type", "Date",
                "If-Modified-Since", "If-Match", "If-None-Match", "If-Unmodified-Since", "Range"
            };

        private string _baseUri;
        private string _accountName;
        private string _containerName;
        private byte[] _key;
        private RetryPolicy _retryPolicy = RetryPolicies.RetryN(3, TimeSpan.FromSeconds(1));

        #endregion Member Variables
    }
}
