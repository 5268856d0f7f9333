/*
 * Records a file event as three Guid path segments (extension, folder and file) under /Audit/File
 * on the audit site; the Guids need no escaping because their default format uses only hex digits
 * and hyphens.
 */
using System;
using System.Globalization;
namespace LormeMex.Auditor
{
    internal class FileAudit : Audit
    {
        protected Guid _extensionId = Guid.Empty;
        protected Guid _folderId = Guid.Empty;
        protected Guid _fileId = Guid.Empty;

        internal FileAudit(Guid extensionId, Guid folderId, Guid fileId) : base(AuditTypeEnum.FileAudit)
        {
            _extensionId = extensionId;
            _folderId = folderId;
            _fileId = fileId;
        }

        internal override void Process()
        {
            string url = string.Format (CultureInfo.InvariantCulture, "{0}/Audit/File/{1}/{2}/{3}", AuditWebSite, _extensionId, _folderId, _fileId);
            Post(url);
        }
    }
}
