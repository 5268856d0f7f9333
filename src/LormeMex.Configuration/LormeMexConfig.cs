/*
 * Gives static access to the program's settings, which live in two places: a mapped configuration
 * file under the running runtime's directory, and values under LormeMexInstaller.RegistryKey. The
 * file is opened as a machine configuration on the first use of Configuration and cached in
 * _configuration. Refresh replaces that cache, and DeleteConfigurationFile only removes the file.
 * Opening the file when it is missing first sets up a machine-store RSA key container named by
 * KeyContainerName. The audit flag, application id and provider ids come from HKLM, while company,
 * user name and extension ids come from HKCU, and each read opens the key anew.
 */
namespace LormeMex.Configuration
{
    using System;
    using System.Collections.Generic;
    using System.Configuration;
    using System.Globalization;
    using System.IO;
    using System.Runtime.InteropServices;
    using System.Security.AccessControl;
    using System.Security.Cryptography;
    using Microsoft.Win32;

    /// <summary>
    /// Represents the lormemex configuration.
    /// </summary>
    public sealed class LormeMexConfig
    {
        /// <summary>
        /// The backing field for the configuration.
        /// </summary>
        private static System.Configuration.Configuration _configuration;

        /// <summary>
        /// Constrain construction.
        /// </summary>
        private LormeMexConfig()
        {
        }

        /// <summary>
        /// Gets the configuration file.
        /// </summary>
        /// <value>The configuration file.</value>
        public static string ConfigurationFile
        {
            get
            {
                // The result is the folder of the runtime this process runs on, so processes on
                // different runtimes, such as 32-bit and 64-bit, can resolve different files.
                string runtimeDirectory = RuntimeEnvironment.GetRuntimeDirectory();
                // For a runtime directory R the path is R\config\LormeMex.config, and it is
                // recomputed on every read.
                return Path.Combine(runtimeDirectory, @"config\LormeMex.config");
            }
        }

        /// <summary>
        /// Deletes the configuration file.
        /// </summary>
        public static void DeleteConfigurationFile()
        {
            // The check makes deleting a missing file a no-op. The cached configuration object is
            // not touched, so Refresh is needed to reload it.
            if (File.Exists(ConfigurationFile))
            {
                File.Delete(ConfigurationFile);
            }
        }

        /// <summary>
        /// Gets the name of the key container.
        /// </summary>
        /// <value>The name of the key container.</value>
        public static string KeyContainerName
        {
            // The same name is passed to the CSP parameters in GenerateConfigurationFile, so the
            // container is found again by name in the machine key store.
            get { return "LormeMexConfigurationKey"; }
        }

        /// <summary>
        /// Gets the configuration file map.
        /// </summary>
        /// <value>The configuration file map.</value>
        private static ConfigurationFileMap ConfigurationFileMap
        {
            get
            {
                if (!File.Exists(ConfigurationFile))
                {
                    // Only the key container is prepared here. The map below is built for the same
                    // path whether or not the file exists afterwards.
                    GenerateConfigurationFile();
                }

                return new ConfigurationFileMap(ConfigurationFile);
            }
        }

        /// <summary>
        /// Gets the internal configuration.
        /// </summary>
        /// <value>The internal configuration.</value>
        private static System.Configuration.Configuration InternalConfiguration
        {
            get
            {
                // Every read builds a new map and loads a new Configuration object.
                // OpenMappedMachineConfiguration treats the mapped file as the machine-level file
                // rather than as an application file.
                return ConfigurationManager.OpenMappedMachineConfiguration(ConfigurationFileMap);
            }
        }

        /// <summary>
        /// Generates the configuration file.
        /// </summary>
        private static void GenerateConfigurationFile()
        {
            RSACryptoServiceProvider rsaCryptoServiceProvider = null;
            // UseMachineKeyStore puts the named container in the machine store instead of the
            // current user's profile, so all users share the same key.
            CspParameters cspParameters = new CspParameters { KeyContainerName = KeyContainerName, Flags = CspProviderFlags.UseMachineKeyStore };
            try
            {
                var cryptoServiceSecurity = new CryptoKeySecurity();
                // The ACL gives Administrators read and write access to the key and gives Users
                // read access only.
                var accessRule1 = new CryptoKeyAccessRule("Administrators", CryptoKeyRights.ReadData | CryptoKeyRights.WriteData, AccessControlType.Allow);
                cryptoServiceSecurity.AddAccessRule(accessRule1);
                var accessRule2 = new CryptoKeyAccessRule("Users", CryptoKeyRights.ReadData, AccessControlType.Allow);
                cryptoServiceSecurity.AddAccessRule(accessRule2);
                cspParameters.CryptoKeySecurity = cryptoServiceSecurity;
                // Creating the provider opens the named container and creates it if needed. An
                // UnauthorizedAccessException from this block is caught, while any other exception
                // propagates.
                rsaCryptoServiceProvider = new RSACryptoServiceProvider(cspParameters);
            }
            catch (System.UnauthorizedAccessException)
            {
                rsaCryptoServiceProvider = null;
            }

            if (rsaCryptoServiceProvider == null)
            {
                // The security is cleared so that the retry does not request the ACL again, and
                // the key then keeps the provider's default permissions.
                cspParameters.CryptoKeySecurity = null;
                rsaCryptoServiceProvider = new RSACryptoServiceProvider(cspParameters);
            }
            // Only the handle is released; the named container keeps its key.
            rsaCryptoServiceProvider.Dispose();
        }

        /// <summary>
        /// Gets the configuration.
        /// </summary>
        /// <value>The configuration.</value>
        private static System.Configuration.Configuration Configuration
        {
            get
            {
                // The configuration is loaded on first access and then reused, so later edits to
                // the file are not seen until Refresh assigns a new object.
                if (_configuration == null)
                {
                    _configuration = InternalConfiguration;
                }

                return _configuration;
            }
        }

        /// <summary>
        /// Refreshes the configuration.
        /// </summary>
        public static void Refresh() { _configuration = InternalConfiguration; }

        /// <summary>
        /// Gets or sets a value indicating whether [audit on].
        /// </summary>
        /// <value><c>true</c> if [audit on]; otherwise, <c>false</c>.</value>
        public static bool AuditOn
        {
            get
            {
                using (var machineKey = Registry.LocalMachine)
                {
                    // The format string only copies LormeMexInstaller.RegistryKey, so keyName
                    // equals that path, relative to HKLM here.
                    string keyName = string.Format(CultureInfo.InvariantCulture, @"{0}", LormeMexInstaller.RegistryKey);
                    using (var driveRoot = machineKey.OpenSubKey(keyName, RegistryKeyPermissionCheck.ReadSubTree))
                    {
                        // A missing Audit value counts as on.
                        if (driveRoot.GetValue("Audit") == null)
                        {
                            return true;
                        }
                        else
                        {
                            // Only the string "0" turns auditing off. "1", any other string and a
                            // missing value all give true, and a value stored as a non-string type
                            // makes this cast throw.
                            switch ((string)driveRoot.GetValue("Audit"))
                            {
                                case "1": return true;
                                case "0": return false;
                                default: return true;
                            }
                        }
                    }
                }
            }

            set
            {
                // Because value is a bool, the two checks below cover every input: false stores
                // "0" and true stores "1", both as strings that the getter reads back.
                const bool DesiredValueForAudit = true;
                using (var machineKey = Registry.LocalMachine)
                {
                    string keyName = string.Format(CultureInfo.InvariantCulture, @"{0}", LormeMexInstaller.RegistryKey);
                    // ReadWriteSubTree is needed for SetValue. The key must already exist, because
                    // OpenSubKey does not create it.
                    using (var driveRoot = machineKey.OpenSubKey(keyName, RegistryKeyPermissionCheck.ReadWriteSubTree))
                    {
                        if (value == false)
                        {
                            driveRoot.SetValue("Audit", "0");
                            return;
                        }

                        if (value == DesiredValueForAudit)
                        {
                            driveRoot.SetValue("Audit", "1");
                            return;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets the company.
        /// </summary>
        /// <value>The company.</value>
        public static string Company
        {
            get
            {
                // The value is read from HKCU, so each Windows user has a separate company. A
                // missing value gives an empty string, which cannot be told apart from a stored
                // empty one.
                using (var currentUserKey = Registry.CurrentUser)
                {
                    string keyName = string.Format(CultureInfo.InvariantCulture, @"{0}", LormeMexInstaller.RegistryKey);
                    using (var driveRoot = currentUserKey.OpenSubKey(keyName, RegistryKeyPermissionCheck.ReadSubTree))
                    {
                        if (driveRoot.GetValue("Company") == null)
                        {
                            return string.Empty;
                        }

                        return (string)driveRoot.GetValue("Company");
                    }
                }
            }

            set
            {
                using (var currentUserKey = Registry.CurrentUser)
                {
                    string keyName = string.Format(CultureInfo.InvariantCulture, @"{0}", LormeMexInstaller.RegistryKey);
                    using (var driveRoot = currentUserKey.OpenSubKey(keyName, RegistryKeyPermissionCheck.ReadWriteSubTree))
                    {
                        // RegistryKey.SetValue rejects a null value with ArgumentNullException, so
                        // callers pass string.Empty to clear it.
                        driveRoot.SetValue("Company", value);
                    }
                }
            }
        }

        /// <summary>
        /// Gets the application id.
        /// </summary>
        /// <value>The application id.</value>
        public static Guid ApplicationId
        {
            get
            {
                using (var machineKey = Registry.LocalMachine)
                {
                    string keyName = string.Format(CultureInfo.InvariantCulture, @"{0}", LormeMexInstaller.RegistryKey);
                    using (var driveRoot = machineKey.OpenSubKey(keyName, RegistryKeyPermissionCheck.ReadSubTree))
                    {
                        // string.Empty addresses the key's default, unnamed value, which holds the
                        // id. When it is absent, the exception names the key path.
                        if (driveRoot.GetValue(string.Empty) == null)
                        {
                            const string Message = "Missing Application Id At: '{0}'.";
                            throw new InvalidOperationException(string.Format(CultureInfo.CurrentCulture, Message, LormeMexInstaller.RegistryKey));
                        }

                        // The Guid constructor accepts the usual text forms, such as 32 hex digits
                        // with or without hyphens and braces, and throws FormatException
                        // otherwise.
                        return new Guid((string)driveRoot.GetValue(string.Empty));
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets the name of the user.
        /// </summary>
        /// <value>The name of the user.</value>
        public static string UserName
        {
            get
            {
                using (var currentUserKey = Registry.CurrentUser)
                {
                    string keyName = string.Format(CultureInfo.InvariantCulture, @"{0}", LormeMexInstaller.RegistryKey);
                    // This follows the same pattern as Company under HKCU, with the value name
                    // Username.
                    using (var driveRoot = currentUserKey.OpenSubKey(keyName, RegistryKeyPermissionCheck.ReadSubTree))
                    {
                        if (driveRoot.GetValue("Username") == null)
                        {
                            return string.Empty;
                        }

                        return (string)driveRoot.GetValue("Username");
                    }
                }
            }

            set
            {
                using (var currentUserKey = Registry.CurrentUser)
                {
                    string keyName = string.Format(CultureInfo.InvariantCulture, @"{0}", LormeMexInstaller.RegistryKey);
                    using (var driveRoot = currentUserKey.OpenSubKey(keyName, RegistryKeyPermissionCheck.ReadWriteSubTree))
                    {
                        // As with Company, SetValue rejects null.
                        driveRoot.SetValue("Username", value);
                    }
                }
            }
        }

        /// <summary>
        /// Gets the identifiers of the lormemex providers.
        /// </summary>
        /// <returns>The providers.</returns>
        public static IEnumerable<Guid> Providers()
        {
            // As an iterator, nothing is opened until enumeration starts, and both keys stay open
            // until enumeration ends or the enumerator is disposed.
            using (var machineKey = Registry.LocalMachine)
            {
                string keyName = string.Format(CultureInfo.InvariantCulture, @"{0}\{1}", LormeMexInstaller.RegistryKey, "Providers");
                using (var driveRoot = machineKey.OpenSubKey(keyName, RegistryKeyPermissionCheck.ReadSubTree))
                {
                    // Subkey names are read once, and each must parse as a Guid, so a bad name
                    // throws FormatException only after the earlier ids have already been yielded.
                    string[] providerKeys = driveRoot.GetSubKeyNames();
                    foreach (var item in providerKeys)
                    {
                        yield return new Guid(item);
                    }
                }
            }
        }

        /// <summary>
        /// Gets the identifiers of the lormemex extensions.
        /// </summary>
        /// <returns>The extensions.</returns>
        public static IEnumerable<Guid> Extensions()
        {
            // This is the per-user counterpart of Providers: extension ids are the subkey names
            // under Extensions in HKCU, enumerated lazily with the same parsing rule.
            using (var currentUserKey = Registry.CurrentUser)
            {
                string keyName = string.Format(CultureInfo.InvariantCulture, @"{0}\{1}", LormeMexInstaller.RegistryKey, "Extensions");
                using (var driveRoot = currentUserKey.OpenSubKey(keyName, RegistryKeyPermissionCheck.ReadWriteSubTree))
                {
                    string[] extensionKeys = driveRoot.GetSubKeyNames();
                    foreach (var item in extensionKeys)
                    {
                        yield return new Guid(item);
                    }
                }
            }
        }
    }
}
