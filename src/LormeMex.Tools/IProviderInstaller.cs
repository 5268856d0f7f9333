using System;
using System.Runtime.InteropServices;

namespace LormeMex.Tools
{
    /// <summary>
    /// The dual interface exposes these members to both scripting and vtable clients.
    /// </summary>
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    [Guid("B0FDD9E2-DA60-4743-86DF-0F03E5FD4F1A"), ComVisible(true)]
    public interface IProviderInstaller
    {
        /// <summary>
        /// The argument is an assembly display name; use InstallProviderFromFile for paths.
        /// </summary>
        void InstallProvider(string assemblyName, string licenseFile);

        void InstallProviderFromFile(string assemblyFile, string licenseFile);

        void UninstallProvider(string guidProvider);
    }
}
