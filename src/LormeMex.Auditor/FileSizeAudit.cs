/*
 * Reports a file's size alongside its Guid under /Audit/FileSize; InvariantCulture writes the
 * Int64 as plain digits, for example 1048576, with a leading minus sign if it is negative.
 */
using System;
using System.Globalization;
namespace LormeMex.Auditor
{
    internal class FileSizeAudit : Audit
    {

        protected Guid _fileId = Guid.Empty;
        private Int64 _size = 0;

        internal FileSizeAudit(Guid fileId, Int64 size) : base(AuditTypeEnum.FileSizeAudit)
        {
            _fileId = fileId;
            _size = size;
        }

        internal override void Process()
        {
            string url = string.Format (CultureInfo.InvariantCulture, "{0}/Audit/FileSize/{1}/{2}", AuditWebSite, _fileId, _size);
            Post(url);
        }
    }
}
