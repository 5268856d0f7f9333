/*
 * Records that an extension started by sending the application, provider and extension ids, its
 * four-part version and the Windows version to the audit site as path segments.
 */
using System;
using System.Globalization;
namespace LormeMex.Auditor 
{
	internal class ExtensionInitializeAudit : Audit 
	{
        protected int _majorVersion;
        protected int _minorVersion;
        protected int _buildVersion;
        protected int _intradayVersion;
        protected Guid _applicationId = Guid.Empty;
        protected Guid _providerId = Guid.Empty;
        protected Guid _extensionId = Guid.Empty;

        internal ExtensionInitializeAudit(Guid applicationId, Guid providerId, Guid extensionId, int majorVersion, int minorVersion, int buildVersion, int intradayVersion) : base(AuditTypeEnum.ExtensionInitializeAudit)
        {
            _applicationId = applicationId;
            _providerId = providerId;  
            _extensionId = extensionId;
            _majorVersion = majorVersion;
            _minorVersion = minorVersion;
            _buildVersion = buildVersion; 
            _intradayVersion = intradayVersion;

        }

        internal override void Process()
        {

            OperatingSystem os = Environment.OSVersion;
            int osVersion = 0;
            switch (os.Platform)
            {
                case PlatformID.Win32NT:
                    // Packs major and minor into one number: Windows 6.1 gives 6 * 100 + 1 = 601,
                    // and 10.0 gives 1000.
                    osVersion = os.Version.Major * 100 + os.Version.Minor;
                    break;
                default:
                    // Any non-NT platform throws here, so Process leaves before anything is sent.
                    throw new InvalidOperationException("Unknown Operating System");
            }
                        
            // InvariantCulture keeps the integers free of culture-specific formatting, and the
            // Guids appear in their default hyphenated form.
            string url = string.Format (CultureInfo.InvariantCulture, "{0}/Audit/ExtensionInitialize/{1}/{2}/{3}/{4}/{5}/{6}/{7}/{8}", AuditWebSite, _applicationId, _providerId, _extensionId, _majorVersion, _minorVersion, _buildVersion, _intradayVersion, osVersion);
            Post(url);
        }
   }
}
