using System;
using System.Globalization;
namespace LormeMex.Auditor 
{
	internal class ApplicationInitializeAudit : Audit 
	{
        Guid _applicationId = Guid.Empty;
        string _companyName = string.Empty;
        string _userName = string.Empty;

        internal ApplicationInitializeAudit(Guid applicationId, string companyName, string userName) : base(AuditTypeEnum.ApplicationInitializeAudit)
        {
            _applicationId = applicationId;
            _companyName = companyName;
            _userName = userName;
        }

        internal override void Process()
        {
            // Company and user names are escaped as path segments (a space as %20) because they
            // are free text, a missing (null) name as an empty segment; the Guids need no encoding.
            string url = string.Format (CultureInfo.InvariantCulture, "{0}/Audit/ApplicationInitialize/{1}/{2}/{3}", AuditWebSite, _applicationId, Uri.EscapeDataString(_companyName ?? string.Empty), Uri.EscapeDataString(_userName ?? string.Empty));
            Post(url);
        }
   }
}
