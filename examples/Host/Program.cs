namespace LormeMex.Host
{
    using System;
    using System.Text;
    using System.Threading;
    using LormeMex.Auditor;
    using LormeMex.Configuration;

    /// <summary>
    /// Does the LormeMex host's part for one extension: audits the start, creates and initializes
    /// the extension's provider, lists the root, writes a small file and reads it back.
    /// </summary>
    internal static class Program
    {
        private const string FileName = "LormeMexHost.txt";

        /// <summary>
        /// Runs the host for the extension id given as the only argument; returns 0 when done.
        /// </summary>
        internal static int Main(string[] args)
        {
            Guid extensionId;
            if (args.Length != 1 || !Guid.TryParse(args[0], out extensionId))
            {
                Console.Error.WriteLine("usage: LormeMex.Host <extension-id>");
                return 2;
            }

            if (Array.IndexOf(LormeMexInstaller.Extensions(), extensionId) < 0)
            {
                Console.Error.WriteLine("Extension {0} is not registered: install its provider and add the extension with the Tools first.", extensionId);
                return 1;
            }

            IAuditService audit = new AuditService();
            Guid applicationId = LormeMexConfig.ApplicationId;
            audit.ApplicationInitializeAudit(applicationId, LormeMexConfig.Company, LormeMexConfig.UserName);

            // Under Mono, activating the dummy COM type that Type.GetTypeFromCLSID returns aborts
            // the runtime, so the host stops before it.
            if (Environment.OSVersion.Platform != PlatformID.Win32NT)
            {
                Console.Error.WriteLine("Stopped: the provider of extension {0} is created through COM activation, which needs Windows.", extensionId);
                WaitForAudits();
                return 1;
            }

            ILormeMex provider = LormeMexInstaller.GetProviderInstanceFromExtensionGuid(extensionId);
            provider.ExtensionInitialize(extensionId);
            Version version = provider.GetType().Assembly.GetName().Version;
            audit.ExtensionInitializeAudit(applicationId, LormeMexInstaller.ProviderGetId(extensionId), extensionId, version.Major, version.Minor, version.Build, version.Revision);

            // The root folder's id is Guid.Empty.
            foreach (Guid folder in provider.Folders(Guid.Empty))
            {
                Console.WriteLine("folder {0}", provider.FolderGetPath(folder));
            }

            foreach (Guid file in provider.Files(Guid.Empty))
            {
                Console.WriteLine("file   {0} ({1} bytes)", provider.FileGetPath(file), provider.FileGetSize(file));
            }

            byte[] data = Encoding.UTF8.GetBytes("Written by the LormeMex host example.");
            ILormeMexWrite writer = (ILormeMexWrite)provider;
            Guid writeStream = writer.BeginWrite(Guid.Empty, FileName);
            writer.Write(writeStream, data, data.Length);
            Guid written = writer.CommitWrite(writeStream);
            long size = provider.FileGetSize(written);
            audit.FileAudit(extensionId, Guid.Empty, written);
            audit.FileSizeAudit(written, size);

            ILormeMexRead reader = (ILormeMexRead)provider;
            Guid readStream = reader.BeginRead(written);
            byte[] read = reader.Read(readStream, size);
            reader.EndRead(readStream);
            Console.WriteLine("wrote and read back {0}: {1}", provider.FileGetPath(written), Encoding.UTF8.GetString(read));

            WaitForAudits();
            return 0;
        }

        /// <summary>
        /// AuditService sends its queue on a one-second timer in this process; give it a tick
        /// before the process ends.
        /// </summary>
        private static void WaitForAudits()
        {
            Thread.Sleep(TimeSpan.FromSeconds(2));
        }
    }
}
