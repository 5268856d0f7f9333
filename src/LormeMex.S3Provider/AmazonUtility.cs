using System;
using System.Collections;
using System.Globalization;
using System.Net;
using System.Security.Cryptography;
using System.Text;

namespace LormeMex.S3Provider
{
    /// <summary>
    /// Signs requests the way Amazon S3's signature version 2 asks: a string-to-sign made from the
    /// request, HMAC-SHA1 with the secret access key, Base64.
    /// </summary>
    internal static class AmazonUtility
    {
        /// <summary>
        /// The header that carries the request date when the Date header cannot be set.
        /// </summary>
        internal const string ALTERNATIVE_DATE_HEADER = "x-amz-date";

        /// <summary>
        /// The current time in RFC 1123 form, in UTC.
        /// </summary>
        internal static string GetHttpDate()
        {
            return DateTime.UtcNow.ToString("r", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The string to sign: verb, Content-MD5, Content-Type and Date lines (Date empty when
        /// x-amz-date is set), the x-amz-* headers lower-cased and sorted as "name:value" lines,
        /// then the resource "/bucket/key" ("/" for the service) with the sub-resources in query,
        /// e.g. "?location".
        /// </summary>
        internal static string MakeCanonicalString(string bucket, string key, SortedList query, WebRequest request)
        {
            WebHeaderCollection headers = request.Headers;
            StringBuilder buffer = new StringBuilder();
            buffer.Append(request.Method).Append('\n');
            buffer.Append(headers["Content-MD5"]).Append('\n');
            buffer.Append(headers["Content-Type"]).Append('\n');
            buffer.Append(headers[ALTERNATIVE_DATE_HEADER] == null ? headers["Date"] : null).Append('\n');

            SortedList amazonHeaders = new SortedList(StringComparer.Ordinal);
            foreach (string name in headers.AllKeys)
            {
                string lowerName = name.ToLowerInvariant();
                if (lowerName.StartsWith("x-amz-", StringComparison.Ordinal))
                    amazonHeaders[lowerName] = headers[name].Trim();
            }
            foreach (DictionaryEntry header in amazonHeaders)
                buffer.Append(header.Key).Append(':').Append(header.Value).Append('\n');

            buffer.Append('/');
            if (!string.IsNullOrEmpty(bucket))
                buffer.Append(bucket).Append('/').Append(key);
            if (query != null)
            {
                char separator = '?';
                foreach (DictionaryEntry parameter in query)
                {
                    buffer.Append(separator).Append(parameter.Key);
                    if (!string.IsNullOrEmpty(parameter.Value as string))
                        buffer.Append('=').Append(parameter.Value);
                    separator = '&';
                }
            }
            return buffer.ToString();
        }

        /// <summary>
        /// HMAC-SHA1 of data under the secret, Base64, URL-encoded when asked (for a query string).
        /// </summary>
        internal static string Encode(string secretAccessKey, string data, bool urlEncode)
        {
            using (HMACSHA1 hmac = new HMACSHA1(Encoding.UTF8.GetBytes(secretAccessKey)))
            {
                string signature = Convert.ToBase64String(hmac.ComputeHash(Encoding.UTF8.GetBytes(data)));
                // Uri's escaping, not HttpUtility's: under Mono the latter swaps in System.Web's
                // configuration, and the program's appSettings (AmazonUrl) are lost.
                return urlEncode ? Uri.EscapeDataString(signature) : signature;
            }
        }

        /// <summary>
        /// A query of one sub-resource without a value, such as "location".
        /// </summary>
        internal static SortedList NewSingleParam(string name)
        {
            SortedList query = new SortedList();
            query.Add(name, null);
            return query;
        }
    }
}
