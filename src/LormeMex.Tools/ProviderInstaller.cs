/*
 * Forwards COM requests to LormeMexInstaller. It installs a provider from an assembly display name
 * or from a file path, and uninstalls one by its id string.
 */
using System;
using System.Runtime.InteropServices;
using System.Reflection;
using System.Security.Cryptography;
using LormeMex.Configuration;

namespace LormeMex.Tools
{
    [ComVisible(true),
    Guid("4C0E7439-7206-40eb-A294-DD3AD9D37C82"),
    ProgId("LormeMex.Tools.ProviderInstaller")]
    public class ProviderInstaller : IProviderInstaller
    {
        #region IProviderInstaller Members

        public void InstallProvider(string assemblyName, string licenseFile)
        {
            // new AssemblyName parses the display name here and throws before any install work if
            // it is malformed.
            LormeMexInstaller.InstallAssembly(new AssemblyName(assemblyName), licenseFile);
        }

        public void InstallProviderFromFile(string assemblyFile, string licenseFile)
        {
            LormeMexInstaller.InstallAssembly(assemblyFile, licenseFile);
        }

        public void UninstallProvider(string guidProvider)
        {
            // Throws FormatException if guidProvider is not a valid Guid string.
            Guid providerId = new Guid(guidProvider);

            ILormeMexInstallation provider = LormeMexInstaller.LoadInstaller(providerId);

            // A null result from LoadInstaller makes uninstalling a no-op, with no error reported.
            if (null != provider)
                provider.UnregisterProvider(); 
        }

        #endregion
    }
}
