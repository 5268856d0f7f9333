using System;
using System.Web;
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
            // Company and user names are URL-encoded because they are free text placed in path
            // segments; the Guids need no encoding.
            string url = string.Format (CultureInfo.InvariantCulture, "{0}/Audit/ApplicationInitialize/{1}/{2}/{3}", AuditWebSite, _applicationId, HttpUtility.UrlEncode(_companyName), HttpUtility.UrlEncode(_userName));
            Post(url);
        }
   }
}
