/*
 * Integration tests for LormeMexS3Provider against an S3-compatible server. The S3Bucket fixture
 * creates a uniquely named bucket over plain HTTP, builds a provider for it named "S3Test", and on
 * Dispose deletes every key and then the bucket. xUnit shares that one fixture across all tests in
 * S3ProviderTests, so tests use distinct folder and file names. Some compare whole key listings of
 * the bucket. The tests cover lookups, paths, sizes and dates, read and write sessions, streams
 * under each FileMode, renames and deletes, cached listings, stored attribute flags and the
 * connection check.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using LormeMex.S3Provider;
using Xunit;

namespace LormeMex.Tests.S3
{
    /// <summary>
    /// A fresh bucket on moto_server and the one provider of the class, given the settings
    /// ExtensionInitialize would read; everything is deleted afterwards.
    /// </summary>
    public sealed class S3Bucket : IDisposable
    {
        /// <summary>
        /// Twelve lower-case hex digits from a new Guid keep the name unique between runs and
        /// within S3 bucket naming rules.
        /// </summary>
        public readonly string Name = "lormemex-s3-" + Guid.NewGuid().ToString("N").Substring(0, 12);
        public readonly LormeMexS3Provider Provider;

        public S3Bucket()
        {
            // A PUT on the bucket URL creates the bucket before any provider call touches it.
            Call("PUT");
            Provider = NewProvider(Name);
            // ExtensionName becomes the first segment of the paths FileGetPath and FolderGetPath
            // return, hence the "S3Test\\" prefixes below.
            Provider.ExtensionName = "S3Test";
        }

        public static LormeMexS3Provider NewProvider(string bucket)
        {
            var provider = new LormeMexS3Provider();
            // Initialize takes the bucket and credentials directly, bypassing the stored settings
            // ExtensionInitialize would read.
            provider.Initialize(bucket, "AKIDEXAMPLE", "secret");
            return provider;
        }

        void Call(string method)
        {
            var request = (HttpWebRequest)WebRequest.Create(LormeMexS3Credentials.AmazonBucketUrl(Name));
            request.Method = method;
            // Bodiless request with an explicit zero length. GetResponse throws WebException on an
            // error status, and Close releases the connection.
            request.ContentLength = 0;
            request.GetResponse().Close();
        }

        public void Dispose()
        {
            // S3 refuses to delete a bucket that still holds objects, so every key goes first.
            foreach (string key in Provider.ListKeys(""))
                Provider.DeleteObject(key);
            Call("DELETE");
        }
    }

    public class S3ProviderTests : IClassFixture<S3Bucket>
    {
        readonly S3Bucket _bucket;
        /// <summary>
        /// A short alias for the shared provider, used in almost every assertion.
        /// </summary>
        readonly LormeMexS3Provider p;

        public S3ProviderTests(S3Bucket bucket)
        {
            _bucket = bucket;
            p = bucket.Provider;
        }

        static byte[] Bytes(string text) { return Encoding.ASCII.GetBytes(text); }

        /// <summary>
        /// Each part is sent with "ignored" appended but only part.Length bytes counted. The file
        /// therefore contains the parts alone, which shows Write takes just the given count from
        /// its buffer.
        /// </summary>
        Guid WriteFile(Guid folder, string name, params string[] parts)
        {
            Guid w = p.BeginWrite(folder, name);
            foreach (string part in parts)
                p.Write(w, Bytes(part + "ignored"), part.Length);
            return p.CommitWrite(w);
        }

        [Fact]
        public void FoldersAndFilesWrittenListedFoundAndReadBack()
        {
            // The date range is widened by a second on each side to absorb clock and rounding
            // differences.
            DateTime start = DateTime.UtcNow.AddSeconds(-1);
            Guid sub = p.CreateFolder(Guid.Empty, "Sub" + Guid.NewGuid().ToString("N"));
            // FolderGetPath returns "S3Test\\" plus the folder name, so stripping the prefix
            // yields the generated name.
            string subName = p.FolderGetPath(sub).Substring("S3Test\\".Length);
            // "hello " + "wor" + "ld" gives "hello world", the 11 bytes checked below.
            Guid f = WriteFile(sub, "a.txt", "hello ", "wor", "ld");

            Assert.Contains(sub, p.Folders(Guid.Empty));
            Assert.DoesNotContain(Guid.Empty, p.Folders(Guid.Empty));
            Assert.Equal(new[] { f }, p.Files(sub));
            // FindFolder, DoesFolderExist and FindFile match names ignoring case; DoesFileExist
            // matches case exactly.
            Assert.Equal(sub, p.FindFolder(Guid.Empty, subName.ToUpper()));
            Assert.True(p.DoesFolderExist(Guid.Empty, subName.ToLower()));
            Assert.Equal(Guid.Empty, p.FindFolder(sub, "none"));
            Assert.Equal(f, p.FindFile(sub, "A.TXT"));
            Assert.Equal(Guid.Empty, p.FindFile(sub, "b.txt"));
            Assert.True(p.DoesFileExist(sub, "a.txt"));
            Assert.False(p.DoesFileExist(sub, "A.TXT"));
            Assert.True(p.FileExists(f) && p.FolderExists(sub) && p.FolderExists(Guid.Empty));
            Assert.False(p.FileExists(Guid.NewGuid()) || p.FolderExists(Guid.NewGuid()));
            Assert.Equal(sub, p.FileGetParent(f));
            Assert.Equal(Guid.Empty, p.FolderGetParent(sub));
            Assert.Equal("S3Test\\" + subName + "\\a.txt", p.FileGetPath(f));
            Assert.Equal(11, p.FileGetSize(f));
            Assert.Equal(11, p.FileGetSizeInStore(f));
            foreach (DateTime date in new[] { p.FileGetCreatedDate(f), p.FileGetLastAccessedDate(f), p.FileGetLastModifiedDate(f),
                p.FolderGetCreatedDate(sub), p.FolderGetLastAccessedDate(sub), p.FolderGetLastModifiedDate(sub) })
                Assert.InRange(date, start, DateTime.UtcNow.AddSeconds(1));

            Guid r = p.BeginRead(f);
            // Seeking to 3 and reading 4 gives "lo w" and leaves the position at 7. Asking for 100
            // more returns only the remaining 4 bytes, "orld".
            p.Seek(r, 3);
            Assert.Equal("lo w", Encoding.ASCII.GetString(p.Read(r, 4)));
            Assert.Equal(7, p.Position(r));
            Assert.Equal("orld", Encoding.ASCII.GetString(p.Read(r, 100)));
            p.EndRead(r);
            // Once EndRead runs, the id is unknown to the provider, and read, stream read and
            // write calls all refuse it.
            Assert.Throws<MissingStreamException>(() => p.Read(r, 1));
            Assert.Throws<MissingStreamException>(() => p.StreamRead(r, 1));
            Assert.Throws<MissingStreamException>(() => p.Write(r, new byte[1], 1));
        }

        [Fact]
        public void NamesOutsideAsciiRoundTripInThisAndAFreshProvider()
        {
            // A fresh provider has no cached listing, so it must recover these non-ASCII names
            // from the objects stored in the bucket.
            Guid folder = p.CreateFolder(Guid.Empty, "Übersicht");
            Guid f = WriteFile(folder, "café.txt", "x");
            var fresh = S3Bucket.NewProvider(_bucket.Name);
            fresh.ExtensionName = "S3Test";
            foreach (LormeMexS3Provider provider in new[] { p, fresh })
            {
                Assert.Equal(folder, provider.FindFolder(Guid.Empty, "Übersicht"));
                Assert.Equal(f, provider.FindFile(folder, "café.txt"));
                Assert.Equal("S3Test\\Übersicht\\café.txt", provider.FileGetPath(f));
            }
        }

        [Fact]
        public void RollbackWriteLeavesNoFile()
        {
            // The key list before and after must match exactly, so a rolled-back write leaves no
            // object behind.
            var keys = p.ListKeys("");
            Guid w = p.BeginWrite(Guid.Empty, "rolled.txt");
            p.Write(w, Bytes("data"), 4);
            p.RollbackWrite(w);
            Assert.Equal(Guid.Empty, p.FindFile(Guid.Empty, "rolled.txt"));
            Assert.Equal(keys, p.ListKeys(""));
        }

        [Fact]
        public void StreamWritesSeeksTruncatesReadsAndHonoursFileModes()
        {
            Guid folder = p.CreateFolder(Guid.Empty, "streams");
            Func<string, FileMode, Guid> open = (name, mode) => p.InitializeStream(folder, name, mode, FileAccess.ReadWrite, FileShare.None, 4, FileOptions.None);
            Guid s = open("s.bin", FileMode.CreateNew);
            // Only the first 10 bytes, "0123456789", are written.
            p.StreamWrite(s, Bytes("0123456789xx"), 10);
            // Seeking past the end to 15 and writing "Z" there gives a length of 16, with bytes 10
            // to 14 as a gap.
            Assert.Equal(15, p.StreamSeek(s, 15));
            p.StreamWrite(s, Bytes("Z"), 1);
            Assert.Equal(16, p.StreamGetLength(s));
            // Cutting to 12 drops the "Z" and keeps bytes 10 and 11 as zeros. A read from 8
            // therefore returns "89\0\0" and stops at position 12.
            p.StreamSetLength(s, 12);
            p.StreamSetPosition(s, 8);
            Assert.Equal("89\0\0", Encoding.ASCII.GetString(p.StreamRead(s, 100)));
            Assert.Equal(12, p.StreamGetPosition(s));
            p.StreamFlush(s);
            p.StreamClose(s);
            // A closed stream's id is forgotten, so a second close throws.
            Assert.Throws<MissingStreamException>(() => p.StreamClose(s));

            // Closing committed the stream as a file of 12 bytes, gap zeros included.
            Guid f = p.FindFile(folder, "s.bin");
            Assert.Equal(12, p.FileGetSize(f));
            Guid r = p.BeginRead(f);
            Assert.Equal("0123456789\0\0", Encoding.ASCII.GetString(p.Read(r, 100)));
            p.EndRead(r);

            // CreateNew matches names ignoring case, so "S.BIN" collides with "s.bin".
            Assert.Throws<IOException>(() => open("S.BIN", FileMode.CreateNew));
            Assert.Throws<FileNotFoundException>(() => open("none", FileMode.Open));
            Assert.Throws<FileNotFoundException>(() => open("none", FileMode.Truncate));
            // Open keeps the content and starts at 0. Append starts at the end (12), so writing
            // "!" makes 13 bytes.
            s = open("s.bin", FileMode.Open);
            Assert.Equal(new long[] { 12, 0 }, new[] { p.StreamGetLength(s), p.StreamGetPosition(s) });
            p.StreamClose(s);
            s = open("s.bin", FileMode.Append);
            Assert.Equal(12, p.StreamGetPosition(s));
            p.StreamWrite(s, Bytes("!"), 1);
            p.StreamClose(s);
            Assert.Equal(13, p.FileGetSize(f));
            // Truncate and Create start empty. OpenOrCreate keeps the 3 bytes "abc" written in the
            // previous round. Each reopen keeps the same file Guid.
            foreach (FileMode mode in new[] { FileMode.Truncate, FileMode.Create, FileMode.OpenOrCreate })
            {
                s = open("s.bin", mode);
                Assert.Equal(mode == FileMode.OpenOrCreate ? 3 : 0, p.StreamGetLength(s));
                p.StreamWrite(s, Bytes("abc"), 3);
                p.StreamClose(s);
                Assert.Equal(f, p.FindFile(folder, "s.bin"));
            }
            // On names that do not exist yet, these modes create an empty file, named for example
            // "Create.new".
            foreach (FileMode mode in new[] { FileMode.Create, FileMode.OpenOrCreate, FileMode.Append })
            {
                p.StreamClose(open(mode + ".new", mode));
                Assert.Equal(0, p.FileGetSize(p.FindFile(folder, mode + ".new")));
            }
        }

        [Fact]
        public void RenameAndDeleteFilesAndFolders()
        {
            Guid folder = p.CreateFolder(Guid.Empty, "before");
            Guid inner = p.CreateFolder(folder, "inner");
            Guid f = WriteFile(folder, "old.txt", "x");
            Guid g = WriteFile(inner, "deep.txt", "y");
            // Ids survive both renames, and a file two levels down reports a path through the
            // folder's new name.
            p.RenameFile(f, "new.txt");
            p.RenameFolder(folder, "after");
            Assert.Equal(f, p.FindFile(folder, "new.txt"));
            Assert.Equal(Guid.Empty, p.FindFile(folder, "old.txt"));
            Assert.Equal("S3Test\\after\\inner\\deep.txt", p.FileGetPath(g));

            p.DeleteFile(f);
            Assert.False(p.FileExists(f));
            // The folder still holds the inner folder, but Files lists files only.
            Assert.Empty(p.Files(folder));
            // Deleting the folder takes the nested folder and its file with it. No key containing
            // any of the four ids remains.
            p.DeleteFolder(folder);
            Assert.False(p.FolderExists(folder) || p.FolderExists(inner) || p.FileExists(g));
            Assert.Equal(Guid.Empty, p.FindFolder(Guid.Empty, "after"));
            Assert.DoesNotContain(p.ListKeys(""), key => new[] { folder, inner, f, g }.Any(id => key.Contains(id.ToString())));
        }

        [Fact]
        public void AListingGoesOnWhileItsFolderIsRefreshed()
        {
            Guid folder = p.CreateFolder(Guid.Empty, "listing");
            WriteFile(folder, "1.txt", "a");
            WriteFile(folder, "2.txt", "b");
            p.CreateFolder(folder, "x");
            p.CreateFolder(folder, "y");
            // Both listings hold two entries. Enumerators opened before FolderRefresh must still
            // yield their second entry afterwards.
            S3Folder listed = p.GetFolder(folder);
            using (var files = listed.Files.GetEnumerator())
            using (var folders = listed.Folders.GetEnumerator())
            {
                Assert.True(files.MoveNext() && folders.MoveNext());
                p.FolderRefresh(folder);
                Assert.True(files.MoveNext() && folders.MoveNext());
            }
        }

        [Fact]
        public void AMovedFolderReloadedFromItsKeyNamesItsNewParent()
        {
            Guid from = p.CreateFolder(Guid.Empty, "from"), to = p.CreateFolder(Guid.Empty, "to"), moved = p.CreateFolder(from, "moved");
            // FolderKey gives the object key of the folder under its parent. The object loaded
            // from that key is moved, and reloading from the key under the new parent must name
            // that parent.
            string key = LormeMexS3Provider.FolderKey(p.GetFolder(from), moved);
            S3FolderObject.New(p, key).Move(p.GetFolder(to));
            Assert.False(p.KeyExists(key));
            Assert.Equal(to, new S3FolderObject(p, LormeMexS3Provider.FolderKey(p.GetFolder(to), moved)).Parent.Guid);
        }

        [Fact]
        public void AttributesAndCompressionFlagsAreStored()
        {
            Guid folder = p.CreateFolder(Guid.Empty, "flags");
            // Compression is set on the folder before the file is written, so the new file starts
            // compressed. The toggles below end with every file flag on and the folder
            // uncompressed.
            p.FolderCompress(folder);
            Guid f = WriteFile(folder, "f.txt", "z");
            Assert.True(p.FileGetCompressed(f));
            p.FileUncompress(f);
            p.FileSetHidden(f, true);
            p.FileSetArchived(f, true);
            p.FileSetReadOnly(f, true);
            p.FileSetSystem(f, true);
            p.FolderSetHidden(folder, true);
            p.FolderSetArchived(folder, true);
            p.FolderSetSystem(folder, true);
            p.FolderUncompress(folder);
            p.FileCompress(f);

            Assert.True(p.FileGetHidden(f) && p.FileGetArchived(f) && p.FileGetReadOnly(f) && p.FileGetSystem(f) && p.FileGetCompressed(f));
            Assert.True(p.FolderGetHidden(folder) && p.FolderGetArchived(folder) && p.FolderGetSystem(folder) && !p.FolderGetCompressed(folder));
            // The stored metadata holds each flag as the text of a Boolean; the date is discarded.
            SortedList file = p.KeyGetMetadata(LormeMexS3Provider.FileKey(p.GetFolder(folder), f), out DateTime _);
            SortedList dir = p.KeyGetMetadata(LormeMexS3Provider.FolderKey(p.GetFolder(Guid.Empty), folder), out DateTime _);
            Assert.Equal(new[] { "True", "True", "True", "True", "True" }, new[] { "hidden", "archived", "readonly", "system", "compressed" }.Select(n => (string)file[n]));
            Assert.Equal(new[] { "True", "True", "True", "False" }, new[] { "hidden", "archived", "system", "compressed" }.Select(n => (string)dir[n]));
        }

        [Fact]
        public void FolderRefreshSeesAFileAnotherProviderWroteAndTheCacheItsDeletion()
        {
            // Loads p's cached root listing before the other provider writes.
            p.Files(Guid.Empty);
            var other = S3Bucket.NewProvider(_bucket.Name);
            Guid id = Guid.NewGuid();
            // These fields are enough for a listing to pick up the object as a file.
            var record = new SortedList { { "name", "other.txt" }, { "lock", "false" }, { "filesize", "0" }, { "createddate", DateTime.UtcNow.ToString() } };
            other.PutObject(LormeMexS3Provider.FileKey(other.GetFolder(Guid.Empty), id), record);
            // p answers from its cache, so the new file stays invisible until the refresh.
            Assert.DoesNotContain(id, p.Files(Guid.Empty));
            p.FolderRefresh(Guid.Empty);
            Assert.Contains(id, p.Files(Guid.Empty));
            Assert.Equal(id, p.FindFile(Guid.Empty, "OTHER.txt"));

            // Deleted elsewhere: the cached file expires once its object is gone (checked at most once a second).
            other.DeleteObject(LormeMexS3Provider.FileKey(other.GetFolder(Guid.Empty), id));
            // Waits past that one-second interval so the next FileExists checks the bucket.
            System.Threading.Thread.Sleep(1100);
            Assert.False(p.FileExists(id));
        }

        [Fact]
        public void ConnectsOnlyToABucketThatAnswers()
        {
            // The fixture's bucket exists; a name with "-missing" appended has no bucket behind
            // it.
            Assert.True(p.ExtensionConnect);
            Assert.False(S3Bucket.NewProvider(_bucket.Name + "-missing").ExtensionConnect);
        }
    }
}
