using System;
using System.Configuration;
using System.Text.RegularExpressions;

namespace LormeMex.S3Provider
{
    /// <summary>
    /// The service addresses and Amazon's bucket naming rules, shared by the provider and the
    /// bucket dialogs.
    /// </summary>
    public class LormeMexS3Credentials
    {
        /// <summary>
        /// The service root: the running program's appSettings "AmazonUrl", else Amazon's own.
        /// </summary>
        internal static string AmazonUrl
        {
            get { return ConfigurationManager.AppSettings["AmazonUrl"] ?? "https://s3.amazonaws.com/"; }
        }

        /// <summary>
        /// A bucket's root, path style: "{AmazonUrl}{bucket}/".
        /// </summary>
        internal static string AmazonBucketUrl(string bucket)
        {
            return string.Format("{0}{1}/", AmazonUrl, bucket);
        }

        /// <summary>
        /// A name must start with a lower-case letter or a digit.
        /// </summary>
        internal static readonly Regex validateStart = new Regex("^[a-z0-9]");

        /// <summary>
        /// A name must not be an IP address such as 192.168.5.4.
        /// </summary>
        internal static readonly Regex invalidateIPAddress = new Regex(@"^\d{1,3}\.\d{1,3}\.\d{1,3}\.\d{1,3}$");

        /// <summary>
        /// A name must not end in a dash.
        /// </summary>
        internal static readonly Regex validateEnd = new Regex("[^-]$");

        /// <summary>
        /// Labels separated by single dots, each of lower-case letters, digits and dashes, neither
        /// starting nor ending with a dash.
        /// </summary>
        static readonly Regex validateLabels = new Regex(@"^[a-z0-9](-*[a-z0-9])*(\.[a-z0-9](-*[a-z0-9])*)*$");

        /// <summary>
        /// Amazon's bucket naming rules: 3 to 63 characters, dot-separated labels of lower-case
        /// letters, digits and dashes that start and end with a letter or digit, and not an IP
        /// address.
        /// </summary>
        internal static bool IsValidBucketName(string bucketName)
        {
            return bucketName != null
                && bucketName.Length >= 3 && bucketName.Length <= 63
                && validateLabels.IsMatch(bucketName)
                && !invalidateIPAddress.IsMatch(bucketName);
        }
    }
}
