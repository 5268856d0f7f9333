/*
 * Runs LormeMexAzureStorageProvider end to end against a local blob endpoint, and checks how it
 * looks up stored settings through the registry. Each AzureProviderTests instance names a new
 * container, builds providers on it through NewProvider, and removes the container in Dispose.
 * Each test also uses BlobContainer to count the raw blobs. Two providers on one container act as
 * separate clients: lookups by id work at once, but listings and flags changed by the other
 * provider show only after FolderRefresh. AzureInitializeTests writes only the registry entries
 * needed to find the installer, then expects the missing account settings to be reported.
 */
using System;
using System.Linq;
using System.Text;
using LormeMex.AzureStorageProvider;
using LormeMex.Configuration;
using Microsoft.Win32;
using Xunit;

namespace LormeMex.Tests.Azure
{
    /// <summary>The Azure provider against Azurite (tests/run.sh starts it), in a container of its own per test.</summary>
    public class AzureProviderTests : IDisposable
    {
        const string Account = "devstoreaccount1", Endpoint = "http://127.0.0.1:10000/devstoreaccount1";
        const string Key = "Eby8vdM02xNOcqFlqUwJPLlmEtlCDXJ1OUzFT50uSRZ6IFsuFq2UVErCz4I6tq/K1SZFPTOtr/KBHBeksoGMGw==";
        /// <summary>
        /// The "N" format gives 32 hex digits with no dashes, so the name uses only lowercase
        /// letters, digits and hyphens.
        /// </summary>
        readonly string _container = "lormemex-azure-" + Guid.NewGuid().ToString("N");

        // The settings handed over as ExtensionInitialize would read them.
        LormeMexAzureStorageProvider NewProvider()
        {
            // ExtensionName becomes the first segment of every path the provider returns, for
            // example @"Azure Drive\Docs\Sub".
            var provider = new LormeMexAzureStorageProvider { ExtensionName = "Azure Drive" };
            provider.Initialize(Account, Key, Endpoint, _container);
            return provider;
        }

        /// <summary>
        /// A new handle on each use that goes straight to the container without the provider, so
        /// raw blob counts show what is actually stored.
        /// </summary>
        BlobContainer Container { get { return new BlobContainer(new Uri(Endpoint), Account, _container, Key); } }

        public void Dispose()
        {
            // A DELETE with restype=container removes the container together with all of its
            // blobs.
            Container.Send<object>("DELETE", null, "restype=container", null, null, null);
        }

        [Fact]
        public void Drive_walk()
        {
            var p = NewProvider();
            Assert.True(p.ExtensionConnect);
            // Guid.Empty stands for the drive's root folder.
            Guid root = Guid.Empty, docs = p.CreateFolder(root, "Docs"), sub = p.CreateFolder(docs, "Sub");
            Assert.Equal(new[] { docs }, p.Folders(root));
            Assert.Equal(new[] { sub }, p.Folders(docs));
            Assert.Equal(@"Azure Drive\Docs\Sub", p.FolderGetPath(sub));
            Assert.Equal(docs, p.FolderGetParent(sub));
            Assert.Equal(root, p.FolderGetParent(docs));
            // Name lookups ignore case ("SUB" finds Sub) and search only the children of the given
            // folder, so "Docs" is not found inside Docs.
            Assert.True(p.FolderExists(sub) && p.DoesFolderExist(docs, "SUB") && !p.DoesFolderExist(docs, "Docs"));
            Assert.Equal(sub, p.FindFolder(docs, "sub"));
            Assert.InRange(p.FolderGetCreatedDate(docs), DateTime.UtcNow.AddMinutes(-2), DateTime.UtcNow.AddMinutes(1));
            Assert.InRange(p.FolderGetLastModifiedDate(docs), DateTime.UtcNow.AddMinutes(-2), DateTime.UtcNow.AddMinutes(1));
            Assert.Equal(p.FolderGetCreatedDate(docs), p.FolderGetLastAccessedDate(docs));

            // Twelve Writes of 3 bytes each from longer buffers: twelve data objects, "10" listed before "2".
            byte[] content = Encoding.ASCII.GetBytes("0123456789abcdefghijklmnopqrstuvwxyz");
            // BeginWrite returns a stream id, which is not a file id. The file is not listed until
            // CommitWrite returns its own id.
            Guid stream = p.BeginWrite(docs, "a.txt");
            Assert.Empty(p.Files(docs));
            for (int i = 0; i < 12; i++)
                p.Write(stream, content.Skip(i * 3).Concat(new byte[5]).ToArray(), 3);
            Guid file = p.CommitWrite(stream);
            Assert.NotEqual(stream, file);
            Assert.Equal(new[] { file }, p.Files(docs));
            Assert.Equal(file, p.FindFile(docs, "A.TXT"));
            Assert.True(p.DoesFileExist(docs, "a.txt") && p.FileExists(file));
            Assert.Equal(Guid.Empty, p.FindFile(docs, "b.txt"));
            Assert.Equal(docs, p.FileGetParent(file));
            Assert.Equal(@"Azure Drive\Docs\a.txt", p.FileGetPath(file));
            Assert.Equal(36, p.FileGetSize(file));
            Assert.Equal(36, p.FileGetSizeInStore(file));
            Assert.InRange(p.FileGetLastModifiedDate(file), DateTime.UtcNow.AddMinutes(-2), DateTime.UtcNow.AddMinutes(1));
            Assert.Equal(p.FileGetCreatedDate(file), p.FileGetLastAccessedDate(file));

            Guid read = p.BeginRead(file);
            // Reading traced: bytes 0 to 3 give "0123". After Seek(20), seven bytes (indexes 20 to
            // 26) give "klmnopq" and leave the position at 27. A request for 100 bytes returns
            // only the 9 bytes left, and a read at the end returns empty.
            Assert.Equal("0123", Encoding.ASCII.GetString(p.Read(read, 4)));
            p.Seek(read, 20);
            Assert.Equal("klmnopq", Encoding.ASCII.GetString(p.Read(read, 7)));
            Assert.Equal(27, p.Position(read));
            Assert.Equal("rstuvwxyz", Encoding.ASCII.GetString(p.Read(read, 100)));
            Assert.Empty(p.Read(read, 10));
            p.EndRead(read);
            // After EndRead the stream id is unknown, so using it again throws
            // MissingStreamException.
            Assert.Throws<MissingStreamException>(() => p.Read(read, 1));

            stream = p.BeginWrite(docs, "b.txt");
            p.Write(stream, content, 5);
            p.RollbackWrite(stream);
            Assert.Equal(new[] { file }, p.Files(docs));
            // There are still twelve "F" blobs, one per Write of the committed file, so the
            // rolled-back Write left none behind.
            Assert.Equal(12, Container.ListBlobs("F", false).Count());
            Assert.Equal(4, Container.ListBlobs("D", false).Count());
            // After a rollback the stream id is gone, so committing it also throws
            // MissingStreamException.
            Assert.Throws<MissingStreamException>(() => p.CommitWrite(stream));

            // A second provider on the container finds all by id; the first sees its changes after FolderRefresh.
            var q = NewProvider();
            Assert.Equal(@"Azure Drive\Docs\a.txt", q.FileGetPath(file));
            q.RenameFile(file, "c.txt");
            q.RenameFolder(sub, "Sub2");
            Guid other = q.CreateFolder(docs, "Other");
            q.FileSetHidden(file, true); q.FileSetSystem(file, true); q.FileSetArchived(file, true); q.FileSetReadOnly(file, true);
            q.FolderSetHidden(sub, true); q.FolderSetSystem(sub, true); q.FolderSetArchived(sub, true);
            q.FolderCompress(docs); q.FileCompress(file);
            // Provider p still serves its cached listing and flags until FolderRefresh. After the
            // refresh, both Other and the renamed Sub show up. The lists are sorted before
            // comparing, so listing order does not matter.
            Assert.Equal(new[] { sub }, p.Folders(docs));
            Assert.False(p.FileGetHidden(file));
            p.FolderRefresh(docs);
            Assert.Equal(new[] { other, sub }.OrderBy(g => g), p.Folders(docs).OrderBy(g => g));
            Assert.Equal(new[] { file }, p.Files(docs));
            Assert.Equal(@"Azure Drive\Docs\c.txt", p.FileGetPath(file));
            Assert.Equal(@"Azure Drive\Docs\Sub2", p.FolderGetPath(sub));
            Assert.True(p.FileGetHidden(file) && p.FileGetSystem(file) && p.FileGetArchived(file) && p.FileGetReadOnly(file) && p.FileGetCompressed(file));
            Assert.True(p.FolderGetHidden(sub) && p.FolderGetSystem(sub) && p.FolderGetArchived(sub) && p.FolderGetCompressed(docs));
            q.FileUncompress(file); q.FolderUncompress(docs); q.FileSetHidden(file, false); q.FolderSetHidden(sub, false);
            Assert.False(q.FileGetCompressed(file) || q.FolderGetCompressed(docs) || q.FileGetHidden(file) || q.FolderGetHidden(sub));

            // A new file takes its folder's compressed flag.
            q.FolderCompress(sub);
            stream = q.BeginWrite(sub, "d.txt");
            q.Write(stream, content, 1);
            // The id returned by CommitWrite is used at once, so the flag is read from the new
            // file itself.
            Assert.True(q.FileGetCompressed(q.CommitWrite(stream)));

            p.DeleteFile(file);
            Assert.False(p.FileExists(file));
            Assert.Empty(p.Files(docs));
            p.DeleteFolder(docs);
            // Deleting Docs also removes its subfolders Sub and Other.
            Assert.False(p.FolderExists(docs) || p.FolderExists(sub) || p.FolderExists(other));
            Assert.Empty(p.Folders(root));
            Assert.Empty(Container.ListBlobs("F", false));
            // By the raw counts, no "F" blobs remain after the deletes, and exactly one "D" blob
            // is left.
            Assert.Single(Container.ListBlobs("D", false));
        }

        [Fact]
        public void Names_outside_ASCII_round_trip_in_this_and_a_fresh_provider()
        {
            var p = NewProvider();
            Guid folder = p.CreateFolder(Guid.Empty, "Übersicht");
            Guid stream = p.BeginWrite(folder, "café.txt");
            p.Write(stream, new byte[1], 1);
            Guid file = p.CommitWrite(stream);
            foreach (var provider in new[] { p, NewProvider() })
            {
                // A fresh provider reads the file by id first, then lists its folder.
                Assert.Equal(@"Azure Drive\Übersicht\café.txt", provider.FileGetPath(file));
                Assert.Equal(folder, provider.FindFolder(Guid.Empty, "Übersicht"));
                Assert.Equal(file, provider.FindFile(folder, "café.txt"));
            }
        }

        [Fact]
        public void A_file_deleted_by_another_provider_is_gone_after_FolderRefresh()
        {
            var p = NewProvider();
            Guid stream = p.BeginWrite(Guid.Empty, "memo.txt");
            p.Write(stream, new byte[1], 1);
            Guid file = p.CommitWrite(stream);
            Assert.True(p.FileExists(file));
            // The delete goes through a separate provider, so p learns of it only when
            // FolderRefresh runs.
            NewProvider().DeleteFile(file);
            p.FolderRefresh(Guid.Empty);
            Assert.Empty(p.Files(Guid.Empty));
            Assert.False(p.FileExists(file));
        }

        [Fact]
        public void A_wrong_account_key_is_refused()
        {
            // The container is first set up with the right key, so that only the key differs when
            // the second provider tries.
            NewProvider();
            var p = new LormeMexAzureStorageProvider();
            // This is valid base64 of a different value, so the key decodes but cannot sign
            // requests correctly.
            string wrong = Convert.ToBase64String(Encoding.ASCII.GetBytes("not the key of devstoreaccount1"));
            Assert.Throws<CredentialsException>(() => p.Initialize(Account, wrong, Endpoint, _container));
            // A failed Initialize leaves the provider unconnected.
            Assert.False(p.ExtensionConnect);
        }
    }

    public class AzureInitializeTests
    {
        [Fact]
        public void ExtensionInitialize_without_stored_settings_throws_CredentialsException()
        {
            Guid extension = Guid.NewGuid();
            // Registry key names use the Guid string in upper case.
            string provider = new LormeMexAzureStorageInstaller().ProviderGuid.ToString().ToUpper();
            string providerKey = LormeMexInstaller.RegistryKey + @"\Providers\" + provider;
            string extensionKey = LormeMexInstaller.RegistryKey + @"\Extensions\" + extension.ToString().ToUpper();
            try
            {
                // What RegisterProvider and RegisterExtension write for the lookup of the installer.
                using (RegistryKey key = Registry.LocalMachine.CreateSubKey(providerKey))
                    key.SetValue("Assembly", typeof(LormeMexAzureStorageProvider).Assembly.FullName);
                using (RegistryKey key = Registry.CurrentUser.CreateSubKey(extensionKey))
                    key.SetValue("Provider", provider);
                var e = Assert.Throws<CredentialsException>(() => new LormeMexAzureStorageProvider().ExtensionInitialize(extension));
                // The message is expected to name the missing accountName setting.
                Assert.Contains("accountName", e.Message);
            }
            finally
            {
                // Passing false makes DeleteSubKeyTree skip keys that do not exist instead of
                // throwing.
                Registry.LocalMachine.DeleteSubKeyTree(providerKey, false);
                Registry.CurrentUser.DeleteSubKeyTree(extensionKey, false);
            }
        }
    }
}
