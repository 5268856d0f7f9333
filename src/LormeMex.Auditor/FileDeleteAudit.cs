/*
 * Reports a file deletion by sending the file's Guid as the single path segment after
 * /Audit/FileDelete on the audit site.
 */
using System;
using System.Globalization;
namespace LormeMex.Auditor
{
    internal class FileDeleteAudit : Audit 
    {
        protected Guid _fileId = Guid.Empty;

        internal FileDeleteAudit(Guid fileId) : base(AuditTypeEnum.FileDeleteAudit)
        {
            _fileId = fileId;
        }

        internal override void Process()
        {
            string url = string.Format (CultureInfo.InvariantCulture, "{0}/Audit/FileDelete/{1}", AuditWebSite, _fileId);
            Post(url);
        }
    }
}
