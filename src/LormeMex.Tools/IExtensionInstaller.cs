/*
 * Dual COM interface, implemented by ExtensionInstaller, through which callers register extensions
 * and set their settings.
 */
using System;
using System.Runtime.InteropServices;

namespace LormeMex.Tools
{
    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    [Guid("089EB027-4647-43F4-A43F-846864ADA736")]
    public interface IExtensionInstaller
    {
        void SetExtensionSetting(string assemblyFileName, string extensionId, string name, string value);
        
        Guid InstallExtension(Guid providerId, string extensionName);
    }
}
