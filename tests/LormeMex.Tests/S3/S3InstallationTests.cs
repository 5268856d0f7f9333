/*
 * Tests how the S3 installer and provider are reached through registry entries. RegisterProvider
 * writes an HKLM provider key under a fresh id that points at the S3 assembly. One test resolves
 * the installer from that id; another links an HKCU extension key to it and initializes the
 * provider. Both tests delete the keys they wrote in finally blocks.
 */
using System;
using LormeMex.Configuration;
using LormeMex.S3Provider;
using Microsoft.Win32;
using Xunit;

namespace LormeMex.Tests.S3
{
    /// <summary>
    /// Starts from the registry layout RegisterProvider and RegisterExtension write (under fresh
    /// ids), and removes it again.
    /// </summary>
    public class S3InstallationTests
    {
        /// <summary>
        /// The provider key is named by the upper-case Guid without braces; the Provider value
        /// inside it carries the braces.
        /// </summary>
        static string ProviderPath(Guid id) { return LormeMexInstaller.RegistryKey + @"\Providers\" + id.ToString().ToUpper(); }

        /// <summary>
        /// The values RegisterProvider writes before its COM lookup, which needs Windows.
        /// </summary>
        static Guid RegisterProvider()
        {
            Guid id = Guid.NewGuid();
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(ProviderPath(id)))
            {
                key.SetValue("", "LormeMex Amazon S3 Provider");
                key.SetValue("ShortName", "Amazon S3");
                // The assembly full name is what the installer lookup uses to find the S3
                // installer type.
                key.SetValue("Assembly", typeof(LormeMexS3Installer).Assembly.FullName);
                key.SetValue("Provider", "{" + id.ToString().ToUpper() + "}");
            }
            return id;
        }

        [Fact]
        public void InstallerFoundFromTheProviderId()
        {
            Guid id = RegisterProvider();
            try
            {
                // Both lookup routes get the same assertions.
                foreach (ILormeMexInstallation installer in new[] { LormeMexInstaller.LoadInstaller(id), LormeMexInstaller.GetInstallerFromProviderId(id) })
                {
                    Assert.IsType<LormeMexS3Installer>(installer);
                    // ProviderGuid is the S3 installer's own fixed id, not the fresh id the
                    // registry key was created under.
                    Assert.Equal(new Guid("0490E147-F2D2-4909-A4B8-3533D2F264D0"), installer.ProviderGuid);
                    Assert.Equal(new[] { "bucket", "accessKeyId", "secretAccessKey", "savePassword" }, installer.Settings());
                }
            }
            finally
            {
                Registry.LocalMachine.DeleteSubKeyTree(ProviderPath(id), false);
            }
        }

        [Fact]
        public void ExtensionInitializeWithoutStoredSettingsThrowsCredentialsException()
        {
            Guid id = RegisterProvider(), extension = Guid.NewGuid();
            string path = LormeMexInstaller.RegistryKey + @"\Extensions\" + extension.ToString().ToUpper();
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(path))
                key.SetValue("Provider", id.ToString().ToUpper());
            try
            {
                // No bucket or keys are stored in UserStorage for this extension, so
                // initialization has no credentials to read.
                Assert.Throws<CredentialsException>(() => new LormeMexS3Provider().ExtensionInitialize(extension));
            }
            finally
            {
                Registry.CurrentUser.DeleteSubKeyTree(path, false);
                // Passing false means a key that is already gone raises no error here.
                Registry.LocalMachine.DeleteSubKeyTree(ProviderPath(id), false);
                // UserStorage left an empty settings file in the Configuration assembly's store.
                LormeMex.Tests.Configuration.UserStorageTests.DeleteSettingsFile(extension);
            }
        }
    }
}
