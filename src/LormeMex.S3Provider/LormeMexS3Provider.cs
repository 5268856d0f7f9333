using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Runtime.InteropServices;
using System.Xml;
using System.Xml.XPath;
using LormeMex.Configuration;
using Microsoft.Practices.EnterpriseLibrary.Caching;

namespace LormeMex.S3Provider
{
    /// <summary>
    /// A drive kept in one Amazon S3 bucket: each folder and file is an empty object whose
    /// x-amz-meta-* headers hold its record, and a file's content is kept in numbered block
    /// objects. The host creates it through its id, the provider id LormeMexS3Installer registers.
    /// </summary>
    [ComVisible(true), Guid("0490E147-F2D2-4909-A4B8-3533D2F264D0")]
    public class LormeMexS3Provider : ILormeMex, ILormeMexRead, ILormeMexWrite, ILormeMexStream, ILormeMexDelete, ILormeMexModify, ILormeMexAttributes, ILormeMexCompression
    {
        public LormeMexS3Provider()
        {
        }

        #region Keys

        /// <summary>
        /// Separates a parent's part of a key from the item's part.
        /// </summary>
        internal const char DirectorySeparator = '/';

        const string FolderPrefix = "fo";
        const string FilePrefix = "fi";
        const string BlockPrefix = "bl";

        /// <summary>
        /// "fo&lt;parent id&gt;/fo&lt;id&gt;"; the root has no parent and stands under Guid.Empty, so its key is
        /// under its own folder prefix.
        /// </summary>
        internal static string FolderKey(S3Folder parent, Guid id)
        {
            return ItemKey(parent, FolderPrefix, id);
        }

        /// <summary>
        /// "fo&lt;folder id&gt;/fi&lt;id&gt;".
        /// </summary>
        internal static string FileKey(S3Folder folder, Guid id)
        {
            return ItemKey(folder, FilePrefix, id);
        }

        static string ItemKey(S3Folder parent, string prefix, Guid id)
        {
            return ChildPrefix(parent == null ? Guid.Empty : parent.Guid, prefix) + id.ToString();
        }

        static string ChildPrefix(Guid parentId, string prefix)
        {
            return FolderPrefix + parentId.ToString() + DirectorySeparator + prefix;
        }

        /// <summary>
        /// "bl&lt;file id&gt;/&lt;sequence&gt;".
        /// </summary>
        static string BlockKey(Guid fileId, int sequence)
        {
            return BlockKeys(fileId) + sequence.ToString();
        }

        static string BlockKeys(Guid fileId)
        {
            return BlockPrefix + fileId.ToString() + DirectorySeparator;
        }

        #endregion

        #region Settings

        private Guid _extension = Guid.Empty;
        private string _extensionName;

        internal string Bucket { get; private set; }
        internal string AccessKeyId { get; private set; }
        internal string SecretAccessKey { get; private set; }

        /// <summary>
        /// The root folder's path; asked of the extension's installer when first needed.
        /// </summary>
        internal string ExtensionName
        {
            get
            {
                if (_extensionName == null)
                    _extensionName = LormeMexInstaller.GetInstallerFromExtensionId(_extension).ExtensionGetName(_extension);
                return _extensionName;
            }
            set { _extensionName = value; }
        }

        /// <summary>
        /// Takes the settings ExtensionInitialize reads, refusing missing ones with a
        /// CredentialsException, and writes the root folder's object when the bucket lacks it.
        /// </summary>
        internal void Initialize(string bucket, string accessKeyId, string secretAccessKey)
        {
            if (string.IsNullOrEmpty(bucket) || string.IsNullOrEmpty(accessKeyId) || string.IsNullOrEmpty(secretAccessKey))
                throw new CredentialsException("The bucket, access key id and secret access key of this Amazon S3 drive are not all set.");
            Bucket = bucket;
            AccessKeyId = accessKeyId;
            SecretAccessKey = secretAccessKey;
            if (!KeyExists(FolderKey(null, Guid.Empty)))
                S3FolderObject.New(this, null, Guid.Empty, bucket);
        }

        #endregion

        #region Requests

        /// <summary>
        /// Signs the request as the bucket dialogs do: x-amz-date first, then "AWS id:signature".
        /// </summary>
        private void AddAuthorizationHeader(WebRequest request, string bucket, string key, SortedList query)
        {
            WebHeaderCollection headers = request.Headers;
            if (headers[AmazonUtility.ALTERNATIVE_DATE_HEADER] == null)
                headers.Add(AmazonUtility.ALTERNATIVE_DATE_HEADER, AmazonUtility.GetHttpDate());
            string canonicalString = AmazonUtility.MakeCanonicalString(bucket, key, query, request);
            string encodedCanonical = AmazonUtility.Encode(SecretAccessKey, canonicalString, false);
            headers.Add("Authorization", "AWS " + AccessKeyId + ":" + encodedCanonical);
        }

        /// <summary>
        /// Sends one signed request on the bucket, retried the way the dialogs retry: up to 11
        /// attempts, 2^n ms apart; codes a retry cannot mend, credential codes and the 11th failure
        /// go to HandleAmazonS3Exception. A missing object answers null when orNull is set.
        /// </summary>
        private HttpWebResponse Send(string method, string key, string query, SortedList subResources, Action<HttpWebRequest> prepare, byte[] body, bool orNull = false)
        {
            int retries = 0;
            while (true)
            {
                retries++;
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(LormeMexS3Credentials.AmazonBucketUrl(Bucket) + key + query);
                request.Method = method;
                if (prepare != null)
                    prepare(request);
                AddAuthorizationHeader(request, Bucket, key, subResources);
                try
                {
                    if (body != null)
                    {
                        request.ContentLength = body.Length;
                        using (Stream stream = request.GetRequestStream())
                            stream.Write(body, 0, body.Length);
                    }
                    return (HttpWebResponse)request.GetResponse();
                }
                catch (WebException webException)
                {
                    HttpWebResponse failed = webException.Response as HttpWebResponse;
                    if (orNull && failed != null && failed.StatusCode == HttpStatusCode.NotFound)
                    {
                        failed.Close();
                        return null;
                    }
                    AmazonException amazonException = new AmazonException(webException);
                    if (IsTerminalCode(amazonException.ClientCode) || IsCredentialsCode(amazonException.ClientCode) || retries >= 11)
                        HandleAmazonS3Exception(amazonException.ClientCode, amazonException);
                    System.Threading.Thread.Sleep((int)Math.Pow(2, retries));
                }
            }
        }

        /// <summary>
        /// Every key of the bucket that starts with prefix, read page by page.
        /// </summary>
        internal List<string> ListKeys(string prefix)
        {
            List<string> keys = new List<string>();
            while (true)
            {
                string query = string.Format("?prefix={0}&marker={1}", Uri.EscapeDataString(prefix), Uri.EscapeDataString(keys.Count == 0 ? string.Empty : keys[keys.Count - 1]));
                using (HttpWebResponse response = Send("GET", string.Empty, query, null, null, null))
                {
                    XPathNavigator navigator = new XPathDocument(response.GetResponseStream()).CreateNavigator();
                    XmlNamespaceManager manager = new XmlNamespaceManager(navigator.NameTable);
                    manager.AddNamespace("s3", "http://s3.amazonaws.com/doc/2006-03-01/");
                    int count = keys.Count;
                    foreach (XPathNavigator node in navigator.Select("/s3:ListBucketResult/s3:Contents/s3:Key", manager))
                        keys.Add(node.Value);
                    XPathNavigator truncated = navigator.SelectSingleNode("/s3:ListBucketResult/s3:IsTruncated", manager);
                    if (truncated == null || !truncated.ValueAsBoolean || keys.Count == count)
                        return keys;
                }
            }
        }

        /// <summary>
        /// The key of the folder or file (by its prefix) with this id, wherever its parent is, or
        /// null.
        /// </summary>
        private string FindKey(string prefix, Guid id)
        {
            string ending = DirectorySeparator + prefix + id.ToString();
            foreach (string key in ListKeys(FolderPrefix))
                if (key.EndsWith(ending, StringComparison.Ordinal))
                    return key;
            return null;
        }

        /// <summary>
        /// The object's x-amz-meta-* headers under their lower-case names, their values decoded as
        /// PutObject encodes them, and its Last-Modified in UTC, as the records keep their dates.
        /// </summary>
        internal SortedList KeyGetMetadata(string key, out DateTime lastModified)
        {
            using (HttpWebResponse response = Send("HEAD", key, null, null, null, null))
            {
                SortedList metadata = new SortedList();
                foreach (string name in response.Headers.AllKeys)
                    if (name.StartsWith("x-amz-meta-", StringComparison.OrdinalIgnoreCase))
                        metadata[name.Substring("x-amz-meta-".Length).ToLowerInvariant()] = Uri.UnescapeDataString(response.Headers[name]);
                lastModified = response.LastModified.ToUniversalTime();
                return metadata;
            }
        }

        /// <summary>
        /// Writes an empty object carrying the list as x-amz-meta-* headers. Headers carry ASCII
        /// only, so each value goes percent-encoded.
        /// </summary>
        internal void PutObject(string key, SortedList metadata)
        {
            Action<HttpWebRequest> addMetadata = request =>
            {
                foreach (DictionaryEntry entry in metadata)
                    request.Headers.Add("x-amz-meta-" + entry.Key, Uri.EscapeDataString((string)entry.Value));
            };
            using (Send("PUT", key, null, null, addMetadata, new byte[0]))
            {
            }
        }

        internal void DeleteObject(string key)
        {
            using (Send("DELETE", key, null, null, null, null))
            {
            }
        }

        internal bool KeyExists(string key)
        {
            using (HttpWebResponse response = Send("HEAD", key, null, null, null, null, true))
                return response != null;
        }

        internal DateTime KeyGetLastModified(string key)
        {
            using (HttpWebResponse response = Send("HEAD", key, null, null, null, null))
                return response.LastModified.ToUniversalTime();
        }

        #endregion

        #region Errors

        /// <summary>
        /// Codes that come from the keys themselves: asking again cannot succeed.
        /// </summary>
        internal static bool IsCredentialsCode(string clientCode)
        {
            switch (clientCode)
            {
                case "Client.InvalidAccessKeyId":
                case "Client.SignatureDoesNotMatch":
                case "Client.NotSignedUp":
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Codes about the bucket, object or request that a retry cannot change.
        /// </summary>
        internal static bool IsTerminalCode(string clientCode)
        {
            switch (clientCode)
            {
                case "Client.AccessDenied":
                case "Client.NoSuchBucket":
                case "Client.NoSuchKey":
                case "Client.InvalidBucketName":
                case "Client.BucketAlreadyExists":
                case "Client.BucketAlreadyOwnedByYou":
                case "Client.InvalidArgument":
                case "Client.InvalidRange":
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Publishes the error, then throws it as a CredentialsException for a credentials code,
        /// else as a ProviderException; it never returns. A log that cannot be written does not
        /// stop the throw.
        /// </summary>
        internal static void HandleAmazonS3Exception(string clientCode, AmazonException amazonException)
        {
            try { ExceptionManager.Publish(amazonException); }
            catch (Exception) { }
            string message = string.Format("Amazon S3 answered {0}: {1}", clientCode, amazonException.ErrorMessage ?? amazonException.Message);
            if (IsCredentialsCode(clientCode))
                throw new CredentialsException(message);
            throw new ProviderException(new Guid("A1317CE2-4492-478E-A94E-6F3523B83AA2"), message, amazonException);
        }

        #endregion

        #region Folders and files

        /// <summary>
        /// The root through S3FolderObject.NewRoot; another folder from S3Folder's cache, else
        /// found in the bucket; null when there is none.
        /// </summary>
        internal S3Folder GetFolder(Guid folderId)
        {
            if (folderId == Guid.Empty)
                return S3Folder.New(this, S3FolderObject.NewRoot(this, FolderKey(null, Guid.Empty)));
            S3Folder folder = S3Folder.Fetch(folderId);
            if (folder != null)
                return folder;
            string key = FindKey(FolderPrefix, folderId);
            return key == null ? null : S3Folder.New(this, S3FolderObject.New(this, key));
        }

        /// <summary>
        /// The file from the file cache, else found in the bucket (and cached); null when there is
        /// none.
        /// </summary>
        internal S3File GetFile(Guid fileId)
        {
            S3File file = _fileCache.GetData(fileId.ToString()) as S3File;
            if (file != null)
                return file;
            string key = FindKey(FilePrefix, fileId);
            if (key == null)
                return null;
            S3Folder folder = GetFolder(new Guid(key.Substring(FolderPrefix.Length, key.LastIndexOf(DirectorySeparator) - FolderPrefix.Length)));
            file = new S3File(this, folder.Guid, fileId);
            AddFileToCache(file);
            return file;
        }

        private S3Folder FolderOf(Guid folderId)
        {
            S3Folder folder = GetFolder(folderId);
            if (folder == null)
                throw new GuidNotFoundException(folderId, "No folder has this id in the bucket.");
            return folder;
        }

        private S3File FileOf(Guid fileId)
        {
            S3File file = GetFile(fileId);
            if (file == null)
                throw new GuidNotFoundException(fileId, "No file has this id in the bucket.");
            return file;
        }

        /// <summary>
        /// Ids of the folder's subfolders; the root's own key, under its own prefix, is left out.
        /// </summary>
        internal IEnumerable<Guid> FindFolders(Guid folderId)
        {
            return FindChildren(folderId, FolderPrefix);
        }

        internal IEnumerable<Guid> FindFiles(Guid folderId)
        {
            return FindChildren(folderId, FilePrefix);
        }

        private List<Guid> FindChildren(Guid folderId, string prefix)
        {
            string childPrefix = ChildPrefix(folderId, prefix);
            List<Guid> children = new List<Guid>();
            foreach (string key in ListKeys(childPrefix))
            {
                Guid id = new Guid(key.Substring(childPrefix.Length));
                if (id != Guid.Empty)
                    children.Add(id);
            }
            return children;
        }

        internal S3Folder CreateFolder(S3Folder folder, string folderName)
        {
            return S3Folder.New(this, S3FolderObject.New(this, folder, Guid.NewGuid(), folderName));
        }

        private readonly CacheManager _fileCache = CacheFactory.GetCacheManager();

        /// <summary>
        /// Cached by id until the file's object changes in the bucket.
        /// </summary>
        internal void AddFileToCache(S3File file)
        {
            _fileCache.Add(file.Guid.ToString(), file, CacheItemPriority.Normal, null, new S3ObjectCacheExpiration(this, file.Key));
        }

        internal void RemoveFileFromCache(S3File file)
        {
            _fileCache.Remove(file.Guid.ToString());
        }

        #endregion

        #region Blocks

        /// <summary>
        /// The sequence numbers of the file's stored blocks, in no particular order.
        /// </summary>
        internal IEnumerable<int> FindFileSequences(Guid fileId)
        {
            List<int> sequences = new List<int>();
            string prefix = BlockKeys(fileId);
            foreach (string key in ListKeys(prefix))
                sequences.Add(int.Parse(key.Substring(prefix.Length)));
            return sequences;
        }

        internal void WriteBlock(S3File file, int sequence, byte[] bytes)
        {
            using (Send("PUT", BlockKey(file.Guid, sequence), null, null, null, bytes))
            {
            }
        }

        /// <summary>
        /// The whole block, zero-padded to the file's BlockSize.
        /// </summary>
        internal byte[] ReadBlock(S3File file, int sequence)
        {
            byte[] block = new byte[file.BlockSize];
            using (HttpWebResponse response = Send("GET", BlockKey(file.Guid, sequence), null, null, null, null))
                Fill(response, block, 0, block.Length);
            return block;
        }

        internal bool BlockExists(S3File file, int sequence)
        {
            using (HttpWebResponse response = Send("HEAD", BlockKey(file.Guid, sequence), null, null, null, null, true))
                return response != null;
        }

        internal void DeleteBlock(S3File file, int sequence)
        {
            using (Send("DELETE", BlockKey(file.Guid, sequence), null, null, null, null))
            {
            }
        }

        /// <summary>
        /// Up to count bytes from position, never past FileSize: a ranged GET of each block the
        /// span crosses; what a block lacks reads as zeros.
        /// </summary>
        internal byte[] ReadBytes(S3File file, long position, long count)
        {
            long end = Math.Min(position + count, file.FileSize);
            if (end <= position)
                return new byte[0];
            byte[] bytes = new byte[end - position];
            long blockSize = file.BlockSize;
            for (long at = position; at < end;)
            {
                int sequence = (int)(at / blockSize);
                long offset = at - sequence * blockSize;
                long take = Math.Min(blockSize - offset, end - at);
                using (HttpWebResponse response = Send("GET", BlockKey(file.Guid, sequence), null, null, request => request.AddRange(offset, offset + take - 1), null))
                    Fill(response, bytes, (int)(at - position), (int)take);
                at += take;
            }
            return bytes;
        }

        private static void Fill(HttpWebResponse response, byte[] buffer, int offset, int count)
        {
            using (Stream stream = response.GetResponseStream())
            {
                int read;
                while (count > 0 && (read = stream.Read(buffer, offset, count)) > 0)
                {
                    offset += read;
                    count -= read;
                }
            }
        }

        #endregion

        #region Streams

        private readonly Dictionary<Guid, S3ReadStream> _readStreams = new Dictionary<Guid, S3ReadStream>();
        private readonly Dictionary<Guid, S3WriteStream> _writeStreams = new Dictionary<Guid, S3WriteStream>();
        private readonly Dictionary<Guid, S3Stream> _streams = new Dictionary<Guid, S3Stream>();

        private static Guid Hold<T>(Dictionary<Guid, T> streams, Guid id, T stream)
        {
            lock (streams)
                streams.Add(id, stream);
            return id;
        }

        /// <summary>
        /// The stream held under the id, taken out of the table when remove is set.
        /// </summary>
        private static T Held<T>(Dictionary<Guid, T> streams, Guid id, bool remove = false)
        {
            lock (streams)
            {
                T stream;
                if (!streams.TryGetValue(id, out stream))
                    throw new MissingStreamException(id);
                if (remove)
                    streams.Remove(id);
                return stream;
            }
        }

        #endregion

        #region ILormeMex Members

        /// <summary>
        /// A bucket has no fixed size.
        /// </summary>
        public long ExtensionGetCapacity()
        {
            return long.MaxValue;
        }

        /// <summary>
        /// Reads "bucket", "accessKeyId" and "secretAccessKey" through the extension's installer; a
        /// secret the credentials dialog was not to save comes from what it kept for this process.
        /// </summary>
        public void ExtensionInitialize(Guid extension)
        {
            _extension = extension;
            ILormeMexInstallation installer = LormeMexInstaller.GetInstallerFromExtensionId(extension);
            Initialize(installer.GetExtensionSetting(extension, "bucket"), installer.GetExtensionSetting(extension, "accessKeyId"), LormeMexS3Credentials.SecretAccessKey(installer, extension));
        }

        /// <summary>
        /// Whether the bucket answers with these keys.
        /// </summary>
        public bool ExtensionConnect
        {
            get
            {
                try
                {
                    using (Send("GET", string.Empty, "?location", AmazonUtility.NewSingleParam("location"), null, null))
                        return true;
                }
                catch (CredentialsException) { return false; }
                catch (ProviderException) { return false; }
            }
        }

        public Guid[] Folders(Guid folder)
        {
            List<Guid> ids = new List<Guid>();
            foreach (S3Folder child in FolderOf(folder).Folders)
                ids.Add(child.Guid);
            return ids.ToArray();
        }

        public Guid[] Files(Guid folder)
        {
            List<Guid> ids = new List<Guid>();
            foreach (S3File file in FolderOf(folder).Files)
                ids.Add(file.Guid);
            return ids.ToArray();
        }

        public Guid FindFile(Guid folder, string fileName)
        {
            S3File file = FolderOf(folder).FindFile(fileName);
            return file == null ? Guid.Empty : file.Guid;
        }

        public Guid FindFolder(Guid folder, string folderName)
        {
            S3Folder found = FolderOf(folder).FindFolder(folderName);
            return found == null ? Guid.Empty : found.Guid;
        }

        public bool DoesFileExist(Guid folder, string fileName)
        {
            return FolderOf(folder).DoesFileExist(fileName);
        }

        public bool FileExists(Guid file)
        {
            S3File found = GetFile(file);
            return found != null && found.Exists;
        }

        public Guid FileGetParent(Guid file)
        {
            return FileOf(file).Folder.Guid;
        }

        public Guid FolderGetParent(Guid folder)
        {
            return FolderOf(folder).Folder.Guid;
        }

        public bool DoesFolderExist(Guid folder, string folderName)
        {
            return FolderOf(folder).FindFolder(folderName) != null;
        }

        public bool FolderExists(Guid folder)
        {
            S3Folder found = GetFolder(folder);
            return found != null && found.Exists;
        }

        public long FileGetSize(Guid file)
        {
            return FileOf(file).FileSize;
        }

        /// <summary>
        /// Contents are stored as written, so the size in the store is the file's size.
        /// </summary>
        public long FileGetSizeInStore(Guid file)
        {
            return FileOf(file).FileSize;
        }

        public string FileGetPath(Guid file)
        {
            return FileOf(file).FilePath;
        }

        public DateTime FileGetLastAccessedDate(Guid file)
        {
            return FileOf(file).LastAccessedDate;
        }

        public DateTime FileGetCreatedDate(Guid file)
        {
            return FileOf(file).CreatedDate;
        }

        public DateTime FileGetLastModifiedDate(Guid file)
        {
            return FileOf(file).LastModified;
        }

        public string FolderGetPath(Guid folder)
        {
            return FolderOf(folder).Path;
        }

        public DateTime FolderGetLastModifiedDate(Guid folder)
        {
            return FolderOf(folder).LastModified;
        }

        public DateTime FolderGetLastAccessedDate(Guid folder)
        {
            return FolderOf(folder).LastAccessedDate;
        }

        public DateTime FolderGetCreatedDate(Guid folder)
        {
            return FolderOf(folder).CreatedDate;
        }

        public void FolderRefresh(Guid folder)
        {
            FolderOf(folder).Refresh();
        }

        #endregion

        #region ILormeMexRead Members

        public Guid BeginRead(Guid file)
        {
            S3ReadStream stream = FileOf(file).BeginRead();
            return Hold(_readStreams, stream.Guid, stream);
        }

        public byte[] Read(Guid stream, long count)
        {
            return Held(_readStreams, stream).Read(count);
        }

        public void EndRead(Guid stream)
        {
            Held(_readStreams, stream, true).EndRead();
        }

        public void Seek(Guid stream, long position)
        {
            Held(_readStreams, stream).Seek(position);
        }

        public long Position(Guid stream)
        {
            return Held(_readStreams, stream).Position;
        }

        #endregion

        #region ILormeMexWrite Members

        public Guid BeginWrite(Guid folder, string fileName)
        {
            S3WriteStream stream = new S3WriteStream(this, FolderOf(folder).BeginWrite(fileName));
            return Hold(_writeStreams, stream.Guid, stream);
        }

        public void Write(Guid stream, byte[] data, int count)
        {
            Held(_writeStreams, stream).Write(data, count);
        }

        public Guid CommitWrite(Guid stream)
        {
            return Held(_writeStreams, stream, true).Commit().Guid;
        }

        public void RollbackWrite(Guid stream)
        {
            Held(_writeStreams, stream, true).Rollback();
        }

        #endregion

        #region ILormeMexStream Members

        /// <summary>
        /// Opens the file by name (case ignored) as FileMode asks: CreateNew refuses an existing
        /// file, Open and Truncate a missing one; Create and Truncate empty an existing file;
        /// Append starts at its end. A new file gets bufferSize as its block size.
        /// </summary>
        public Guid InitializeStream(Guid folder, string fileName, FileMode fileMode, FileAccess fileAccess, FileShare fileShare, int bufferSize, FileOptions fileOptions)
        {
            S3Folder s3Folder = FolderOf(folder);
            S3File file = s3Folder.FindFile(fileName);
            if (file != null && fileMode == FileMode.CreateNew)
                throw new IOException(string.Format("The file '{0}' already exists.", fileName));
            if (file == null && (fileMode == FileMode.Open || fileMode == FileMode.Truncate))
                throw new FileNotFoundException(string.Format("Could not find file '{0}'.", fileName), fileName);

            if (file == null)
                file = s3Folder.BeginWrite(fileName, bufferSize);
            else if (fileMode == FileMode.Create || fileMode == FileMode.Truncate)
                file.TruncateAndLock();
            S3Stream stream = new S3Stream(this, s3Folder, file, fileMode, fileAccess, fileShare, bufferSize, fileOptions);
            if (fileMode == FileMode.Append)
                stream.Seek(stream.Length);
            return Hold(_streams, stream.Guid, stream);
        }

        public void StreamWrite(Guid streamId, byte[] data, int count)
        {
            Held(_streams, streamId).Write(data, count);
        }

        public byte[] StreamRead(Guid streamId, long count)
        {
            return Held(_streams, streamId).Read(count);
        }

        public long StreamSeek(Guid streamId, long position)
        {
            return Held(_streams, streamId).Seek(position);
        }

        public long StreamGetPosition(Guid streamId)
        {
            return Held(_streams, streamId).Position;
        }

        public void StreamSetPosition(Guid streamId, long position)
        {
            Held(_streams, streamId).Position = position;
        }

        public long StreamGetLength(Guid streamId)
        {
            return Held(_streams, streamId).Length;
        }

        public void StreamSetLength(Guid streamId, long length)
        {
            Held(_streams, streamId).Length = length;
        }

        /// <summary>
        /// Writes reach the bucket at once; this stores a size a truncation left unsaved.
        /// </summary>
        public void StreamFlush(Guid streamId)
        {
            Held(_streams, streamId).File.Save();
        }

        public void StreamClose(Guid streamId)
        {
            Held(_streams, streamId, true).Close();
        }

        #endregion

        #region ILormeMexDelete Members

        public void DeleteFile(Guid file)
        {
            S3File s3File = FileOf(file);
            s3File.Folder.Delete(s3File);
        }

        /// <summary>
        /// Deleted through its parent, which takes it off its list; its content goes with it.
        /// </summary>
        public void DeleteFolder(Guid folder)
        {
            S3Folder s3Folder = FolderOf(folder);
            s3Folder.Folder.Delete(s3Folder);
        }

        #endregion

        #region ILormeMexModify Members

        public void RenameFile(Guid file, string newName)
        {
            S3File s3File = FileOf(file);
            s3File.Folder.Rename(s3File, newName);
        }

        public void RenameFolder(Guid folder, string newName)
        {
            FolderOf(folder).Rename(newName);
        }

        public Guid CreateFolder(Guid parent, string newName)
        {
            return FolderOf(parent).CreateFolder(newName).Guid;
        }

        #endregion

        #region ILormeMexAttributes Members

        public bool FileGetReadOnly(Guid file) { return FileOf(file).ReadOnly; }

        public bool FileGetSystem(Guid file) { return FileOf(file).SystemAttribute; }

        public bool FileGetArchived(Guid file) { return FileOf(file).Archived; }

        public bool FileGetHidden(Guid file) { return FileOf(file).Hidden; }

        public void FileSetHidden(Guid file, bool hide) { FileOf(file).Hidden = hide; }

        public void FileSetArchived(Guid file, bool archive) { FileOf(file).Archived = archive; }

        public void FileSetReadOnly(Guid file, bool value) { FileOf(file).ReadOnly = value; }

        public void FileSetSystem(Guid file, bool system) { FileOf(file).SystemAttribute = system; }

        public bool FolderGetHidden(Guid folder) { return FolderOf(folder).Hidden; }

        public bool FolderGetSystem(Guid folder) { return FolderOf(folder).SystemAttribute; }

        public bool FolderGetArchived(Guid folder) { return FolderOf(folder).Archived; }

        public void FolderSetHidden(Guid folder, bool hide) { FolderOf(folder).Hidden = hide; }

        public void FolderSetArchived(Guid folder, bool archive) { FolderOf(folder).Archived = archive; }

        public void FolderSetSystem(Guid folder, bool system) { FolderOf(folder).SystemAttribute = system; }

        #endregion

        #region ILormeMexCompression Members

        public bool FolderGetCompressed(Guid folder) { return FolderOf(folder).Compressed; }

        public bool FileGetCompressed(Guid file) { return FileOf(file).Compressed; }

        public void FolderCompress(Guid folder) { FolderOf(folder).Compressed = true; }

        public void FileCompress(Guid file) { FileOf(file).Compressed = true; }

        public void FolderUncompress(Guid folder) { FolderOf(folder).Compressed = false; }

        public void FileUncompress(Guid file) { FileOf(file).Compressed = false; }

        #endregion
    }
}
