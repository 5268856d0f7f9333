namespace LormeMex.AzureStorageProvider
{
    using System;

    /// <summary>
    /// Registers this provider and its extensions: the public ILormeMexInstallation that
    /// LormeMexInstaller.LoadInstaller finds in the provider's assembly. There is no credentials
    /// dialog; the settings are the account, its key, the blob endpoint and the container.
    /// </summary>
    public class LormeMexAzureStorageInstaller : LormeMex.Configuration.LormeMexInstallation, ILormeMexInstallation
    {
        public LormeMexAzureStorageInstaller()
            : base("LormeMex Azure Storage Provider", "Azure Storage", new Guid("5010C585-648E-445E-8074-89FC4217F899"))
        {
        }

        /// <summary>
        /// Calls the base from this assembly, so that the Assembly.GetCallingAssembly() in
        /// LormeMexInstallation.RegisterProvider names the provider's assembly.
        /// </summary>
        public override void RegisterProvider(string license)
        {
            base.RegisterProvider(license);
        }

        /// <summary>
        /// Names of the settings this provider asks for.
        /// </summary>
        public override string[] Settings()
        {
            return new string[] { "accountName", "accountSharedKey", "blobStorageEndpoint", "container" };
        }
    }
}
