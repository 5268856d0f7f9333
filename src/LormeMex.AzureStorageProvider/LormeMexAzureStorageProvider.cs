/*
 * Serves a file-and-folder drive out of one blob container, turning each interface call's Guid
 * into an AzureFolder or AzureFile and passing the work to that object. An id is looked for first
 * in two Guid-keyed caches, then by scanning the names of metadata blobs, whose layout the key
 * builders below produce and LookupFolder parses back. ExtensionInitialize must run before
 * anything else, since it sets the container and root that every other call uses. Reads and writes
 * are sessions keyed by a stream Guid: BeginRead or BeginWrite registers one, Read, Write and Seek
 * look it up, and EndRead, CommitWrite or RollbackWrite remove it.
 */
namespace LormeMex.AzureStorageProvider
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.InteropServices;

    using LormeMex.Configuration;

    /// <summary>
    /// The drive of one extension, kept in one blob container. Each folder and each file is a
    /// metadata blob keyed by its parent folder: "D_{parent}/D_{id}" and "D_{folder}/F_{id}" (ids
    /// upper-case; the root is "D_{empty}/D_{empty}"). A file's content lies in data blobs
    /// "F_{id}.{sequence}", one per Write.
    /// </summary>
    [ComVisible(true), Guid("5010C585-648E-445E-8074-89FC4217F899")]
    public class LormeMexAzureStorageProvider : ILormeMex, ILormeMexRead, ILormeMexWrite, ILormeMexDelete, ILormeMexModify, ILormeMexAttributes, ILormeMexCompression
    {
        #region LormeMexAzureStorageProvider class Constructors

        /// <summary>
        /// Leaves the container and root null, so ExtensionInitialize (or Initialize) must run
        /// before any other member is used.
        /// </summary>
        public LormeMexAzureStorageProvider()
        {
        }

        #endregion LormeMexAzureStorageProvider class Constructors
        #region Keys

        /// <summary>
        /// These three characters fix the shape of every key; LookupFolder, FindKey,
        /// AzureFileObject and AzureFile.DataObjects all count on them, so changing one leaves
        /// blobs already written unreachable by id.
        /// </summary>
        internal const char Separator = '_';
        internal const char SequenceSeparator = '.';
        internal const char DirectorySeparator = '/';

        /// <summary>
        /// "F", Separator, the upper-case file id, SequenceSeparator, the sequence: the prefix
        /// AzureFile.DataObjects lists, then the number it reads back.
        /// </summary>
        internal static string DataKey(Guid file, int sequence)
        {
            // Example: file id 3f2504e0-4f89-11d3-9a0c-0305e82c3301 with sequence 2 gives
            // "F_3F2504E0-4F89-11D3-9A0C-0305E82C3301.2". The sequence is written in decimal
            // without padding, so ".10" follows ".9".
            return string.Format("F{0}{1}{2}{3}", Separator, file.ToString().ToUpper(), SequenceSeparator, sequence);
        }

        /// <summary>
        /// Two characters, the folder id, DirectorySeparator, two characters, the file id: the
        /// layout AzureFileObject(provider, key) reads back.
        /// </summary>
        internal static string FileKey(AzureFolder folder, Guid file)
        {
            // The folder must not be null; the root is an AzureFolder whose Guid is Guid.Empty, so
            // a file in it gets "D_00000000-0000-0000-0000-000000000000/F_{ID}".
            return ChildPrefix(folder.Guid, "F") + file.ToString().ToUpper();
        }

        /// <summary>
        /// The root has no parent; its parent id and its own are Guid.Empty.
        /// </summary>
        internal static string FolderKey(AzureFolder parent, Guid folder)
        {
            // Example: a folder directly under the root gets
            // "D_00000000-0000-0000-0000-000000000000/D_{ID}", with 39 characters before its own
            // id. Passing null with Guid.Empty yields the root's own key, which Initialize and
            // ExtensionConnect probe.
            return ChildPrefix(parent == null ? Guid.Empty : parent.Guid, "D") + folder.ToString().ToUpper();
        }

        /// <summary>
        /// The common start of the keys of a folder's files ("F") or subfolders ("D").
        /// </summary>
        internal static string ChildPrefix(Guid folder, string kind)
        {
            // Format item {0} is used twice, giving "D_{FOLDER}/D_" or "D_{FOLDER}/F_". Ids are
            // upper-cased here and in every other key so that FindKey's ordinal match compares
            // like with like.
            return string.Format("D{0}{1}{2}{3}{0}", Separator, folder.ToString().ToUpper(), DirectorySeparator, kind);
        }

        #endregion Keys
        #region Public/Internal Members

        internal BlobContainer BlobContainer
        {
            // Null until Initialize has run.
            get { return _blobContainer; }
        }

        /// <summary>
        /// Read from the extension's installer when first needed (a shell call, so Windows only).
        /// </summary>
        internal string ExtensionName
        {
            get
            {
                // Cached after the first lookup; the setter lets a caller supply the name and skip
                // the installer call.
                if (_extensionName == null)
                    _extensionName = LormeMexInstaller.GetInstallerFromExtensionId(_extension).ExtensionGetName(_extension);
                return _extensionName;
            }
            set { _extensionName = value; }
        }

        /// <summary>
        /// What ExtensionInitialize does with the settings it read: opens the container, creating
        /// it when missing, and makes sure the root folder's blob exists. A key the service
        /// refuses gives CredentialsException.
        /// </summary>
        internal void Initialize(string accountName, string accountSharedKey, string blobStorageEndpoint, string container)
        {
            // A malformed endpoint makes new Uri throw UriFormatException before any request; it
            // is outside the try, so it is not turned into CredentialsException.
            _blobContainer = new BlobContainer(new Uri(blobStorageEndpoint), accountName, container, accountSharedKey);
            try
            {
                // The root's metadata blob is found by its fixed key; when absent,
                // AzureFolder.Create writes it, passing the container name, and otherwise the
                // existing blob is wrapped without writing anything.
                _blobContainer.CreateContainer(ContainerAccessControl.Private);
                if (_blobContainer.GetBlobProperties(FolderKey(null, Guid.Empty)) == null)
                    _root = AzureFolder.Create(this, null, Guid.Empty, container);
                else
                    _root = new AzureFolder(this, null, Guid.Empty);
            }
            catch (StorageClientException e) when (e.ErrorCode == StorageErrorCode.AuthenticationFailure || e.ErrorCode == StorageErrorCode.AccessDenied)
            {
                // The filter converts only authentication and access-denied errors; any other
                // exception propagates as thrown. By then _blobContainer is already set, while
                // _root may still be null.
                throw new CredentialsException(string.Format("The account {0} refused the key: {1}", accountName, e.Message));
            }
        }

        /// <summary>
        /// The root, a folder met before, or one found by its id among the container's keys.
        /// </summary>
        internal AzureFolder GetFolder(Guid folderId)
        {
            // Unlike LookupFolder, a missing id is an error here, carrying a fixed Guid for the
            // missing-folder case.
            AzureFolder folder = LookupFolder(folderId);
            if (folder == null)
                throw new ProviderException(new Guid("63C1B8C3-7889-4C8B-9263-6BE1D5942ACF"), string.Format("The folder {0} doesn't exist.", folderId));
            return folder;
        }

        internal void AddFolderToCache(AzureFolder folder)
        {
            // Indexer assignment, so caching a Guid already present replaces the older object
            // instead of throwing.
            _folders[folder.Guid] = folder;
        }

        internal void RemoveFolderFromCache(AzureFolder folder)
        {
            // Removing an id that is not cached does nothing.
            _folders.Remove(folder.Guid);
        }

        internal void AddFileToCache(AzureFile file)
        {
            // Same rules as the folder cache: a duplicate id replaces the older entry, and
            // removing a missing id does nothing.
            _files[file.Guid] = file;
        }

        internal void RemoveFileFromCache(AzureFile file)
        {
            _files.Remove(file.Guid);
        }

        #endregion Public/Internal Members
        #region Private Methods

        private AzureFolder LookupFolder(Guid folderId)
        {
            // The root is never put in _folders; Guid.Empty maps straight to _root, which also
            // ends the parent walk below.
            if (folderId == Guid.Empty)
                return _root;
            AzureFolder folder;
            if (_folders.TryGetValue(folderId, out folder))
                return folder;
            // On a cache miss, every metadata blob name is scanned, so the cost grows with the
            // number of folders and files in the container.
            string key = FindKey("D", folderId);
            if (key == null)
                return null;
            // The parent id is parsed from the key: in "D_{PARENT}/D_{ID}" the last '/' is at
            // index 38, so Substring(2, 36) is the parent's id. GetFolder on it recurses upward,
            // scanning once per uncached ancestor, until it reaches the root or a cached folder; a
            // parent whose blob is gone throws ProviderException.
            folder = new AzureFolder(this, GetFolder(new Guid(key.Substring(2, key.LastIndexOf(DirectorySeparator) - 2))), folderId);
            // Cached only after its parent resolved, so a folder reached this way always has a
            // cached or root parent.
            AddFolderToCache(folder);
            return folder;
        }

        private AzureFile LookupFile(Guid fileId)
        {
            AzureFile file;
            // A cached file is returned without checking the container until FolderRefresh or
            // RemoveFileFromCache drops it.
            if (_files.TryGetValue(fileId, out file))
                return file;
            string key = FindKey("F", fileId);
            if (key == null)
                return null;
            // AzureFileObject reads the folder and file ids back out of the key it was found
            // under.
            file = new AzureFile(this, new AzureFileObject(this, key));
            AddFileToCache(file);
            return file;
        }

        private AzureFile GetFile(Guid fileId)
        {
            AzureFile file = LookupFile(fileId);
            if (file == null)
                throw new ProviderException(new Guid("D8EB73DD-2E92-466D-918E-1A20DD2FEA85"), string.Format("The file {0} doesn't exist.", fileId));
            return file;
        }

        /// <summary>
        /// Looks through every folder's and file's metadata blob for the one with this id.
        /// </summary>
        private string FindKey(string kind, Guid id)
        {
            // Example: kind "F" and id 3f2504e0-4f89-11d3-9a0c-0305e82c3301 give
            // "/F_3F2504E0-4F89-11D3-9A0C-0305E82C3301". Every metadata key starts with "D_" and
            // every data key with "F_", so the listing prefix skips content blobs. The first match
            // is returned; the root's key matches only kind "D" with Guid.Empty, which
            // LookupFolder never passes here.
            string suffix = string.Format("{0}{1}{2}{3}", DirectorySeparator, kind, Separator, id.ToString().ToUpper());
            foreach (BlobProperties blob in _blobContainer.ListBlobs("D" + Separator, false))
                if (blob.Name.EndsWith(suffix, StringComparison.Ordinal))
                    return blob.Name;
            return null;
        }

        private static string Setting(ILormeMexInstallation installer, Guid extension, string name)
        {
            string value = installer.GetExtensionSetting(extension, name);
            // Null and empty both count as missing, so a blank setting fails at start-up rather
            // than at the first request.
            if (string.IsNullOrEmpty(value))
                throw new CredentialsException(string.Format("The setting {0} of extension {1} is missing.", name, extension));
            return value;
        }

        private AzureReadStream GetReadStream(Guid stream)
        {
            AzureReadStream readStream;
            // An unknown or already ended stream Guid gives MissingStreamException; GetWriteStream
            // below does the same for writes.
            if (!_readStreams.TryGetValue(stream, out readStream))
                throw new MissingStreamException(stream);
            return readStream;
        }

        private WriteStream GetWriteStream(Guid stream)
        {
            WriteStream writeStream;
            if (!_writeStreams.TryGetValue(stream, out writeStream))
                throw new MissingStreamException(stream);
            return writeStream;
        }

        #endregion Private Methods
        #region ILormeMex Members

        /// <summary>
        /// A container has no fixed size.
        /// </summary>
        public long ExtensionGetCapacity()
        {
            return long.MaxValue;
        }

        /// <summary>
        /// Reads the settings the installer lists through the extension's installer; a missing one
        /// gives CredentialsException.
        /// </summary>
        public void ExtensionInitialize(Guid extension)
        {
            // Stored first, so ExtensionName can still reach the installer when a setting turns
            // out to be missing.
            _extension = extension;
            ILormeMexInstallation installer = LormeMexInstaller.GetInstallerFromExtensionId(extension);
            // Arguments are evaluated left to right, so the first missing setting in this order is
            // the one reported, and Initialize is not reached.
            Initialize(Setting(installer, extension, "accountName"), Setting(installer, extension, "accountSharedKey"),
                       Setting(installer, extension, "blobStorageEndpoint"), Setting(installer, extension, "container"));
        }

        /// <summary>
        /// Whether the container answers with these settings.
        /// </summary>
        public bool ExtensionConnect
        {
            get
            {
                try
                {
                    // A probe of the root's metadata blob: false when the blob is absent or the
                    // service throws a StorageException; other exception types propagate.
                    return _blobContainer.GetBlobProperties(FolderKey(null, Guid.Empty)) != null;
                }
                catch (StorageException)
                {
                    return false;
                }
            }
        }

        public Guid[] Folders(Guid folder)
        {
            var results = new List<Guid>();
            // The ids are copied into a new array, so the caller's array does not change when the
            // folder's listing does.
            foreach (AzureFolder child in GetFolder(folder).Folders)
                results.Add(child.Guid);
            return results.ToArray();
        }

        public Guid[] Files(Guid folder)
        {
            var results = new List<Guid>();
            foreach (AzureFile file in GetFolder(folder).Files)
                results.Add(file.Guid);
            return results.ToArray();
        }

        public Guid FindFile(Guid folder, string fileName)
        {
            // Guid.Empty marks no match instead of an exception; FindFolder below does the same.
            AzureFile file = GetFolder(folder).FindFile(fileName);
            return file == null ? Guid.Empty : file.Guid;
        }

        public Guid FindFolder(Guid folder, string folderName)
        {
            AzureFolder child = GetFolder(folder).FindFolder(folderName);
            return child == null ? Guid.Empty : child.Guid;
        }

        public bool DoesFileExist(Guid folder, string fileName)
        {
            return GetFolder(folder).FindFile(fileName) != null;
        }

        public bool FileExists(Guid file)
        {
            // LookupFile rather than GetFile, so an unknown id answers false instead of throwing;
            // a file that is found is still asked whether it exists.
            AzureFile azureFile = LookupFile(file);
            return azureFile != null && azureFile.Exists;
        }

        public Guid FileGetParent(Guid file)
        {
            return GetFile(file).Folder.Guid;
        }

        /// <summary>
        /// The root's parent is Guid.Empty, as is the root.
        /// </summary>
        public Guid FolderGetParent(Guid folder)
        {
            AzureFolder parent = GetFolder(folder).Parent;
            return parent == null ? Guid.Empty : parent.Guid;
        }

        public bool DoesFolderExist(Guid folder, string folderName)
        {
            return GetFolder(folder).FindFolder(folderName) != null;
        }

        public bool FolderExists(Guid folder)
        {
            AzureFolder azureFolder = LookupFolder(folder);
            return azureFolder != null && azureFolder.Exists;
        }

        public long FileGetSize(Guid file)
        {
            return GetFile(file).FileSize;
        }

        public long FileGetSizeInStore(Guid file)
        {
            return GetFile(file).CompressedFileSize;
        }

        public string FileGetPath(Guid file)
        {
            return GetFile(file).FilePath;
        }

        public DateTime FileGetLastAccessedDate(Guid file)
        {
            return GetFile(file).LastAccessedDate;
        }

        public DateTime FileGetCreatedDate(Guid file)
        {
            return GetFile(file).CreatedDate;
        }

        public DateTime FileGetLastModifiedDate(Guid file)
        {
            return GetFile(file).LastModified;
        }

        public string FolderGetPath(Guid folder)
        {
            return GetFolder(folder).Path;
        }

        public DateTime FolderGetLastModifiedDate(Guid folder)
        {
            return GetFolder(folder).LastModified;
        }

        public DateTime FolderGetLastAccessedDate(Guid folder)
        {
            return GetFolder(folder).LastAccessedDate;
        }

        public DateTime FolderGetCreatedDate(Guid folder)
        {
            return GetFolder(folder).CreatedDate;
        }

        /// <summary>
        /// The folder lists its files and subfolders again when next asked, and its files are
        /// looked up again by id, so one deleted elsewhere no longer exists.
        /// </summary>
        public void FolderRefresh(Guid folder)
        {
            // The values are copied first because removing from a Dictionary while enumerating it
            // throws InvalidOperationException. Only files directly in this folder are dropped,
            // and files in its subfolders stay cached. This runs before GetFolder, so an unknown
            // folder id still clears matching entries before throwing.
            foreach (AzureFile file in new List<AzureFile>(_files.Values))
                if (file.Folder.Guid == folder)
                    RemoveFileFromCache(file);
            GetFolder(folder).Refresh();
        }

        #endregion ILormeMex Members
        #region ILormeMexRead Members

        public Guid BeginRead(Guid file)
        {
            // The session is keyed by the AzureReadStream's own Guid; Dictionary.Add throws
            // ArgumentException if that Guid is already open.
            AzureReadStream stream = GetFile(file).BeginRead();
            _readStreams.Add(stream.Guid, stream);
            return stream.Guid;
        }

        public byte[] Read(Guid stream, long count)
        {
            return GetReadStream(stream).Read(count);
        }

        public void EndRead(Guid stream)
        {
            // EndRead runs before the entry is removed, so if it throws, the stream stays
            // registered.
            GetReadStream(stream).EndRead();
            _readStreams.Remove(stream);
        }

        public void Seek(Guid stream, long position)
        {
            GetReadStream(stream).Seek(position);
        }

        public long Position(Guid stream)
        {
            return GetReadStream(stream).Position;
        }

        #endregion ILormeMexRead Members
        #region ILormeMexWrite Members

        /// <summary>
        /// Writes the new file's metadata, locked, so it stays out of listings until CommitWrite.
        /// </summary>
        public Guid BeginWrite(Guid folder, string fileName)
        {
            // The stream Guid is new and separate from the file's id; the caller learns the file's
            // id only from CommitWrite.
            var writeStream = new WriteStream(GetFolder(folder).BeginWrite(fileName));
            Guid stream = Guid.NewGuid();
            _writeStreams.Add(stream, writeStream);
            return stream;
        }

        /// <summary>
        /// Each Write stores one data object.
        /// </summary>
        public void Write(Guid stream, byte[] data, int count)
        {
            WriteStream writeStream = GetWriteStream(stream);
            // Postfix increment: the first Write uses sequence 0 and the next uses 1. The number
            // is taken before WriteDataObject runs, so a Write that throws leaves a gap, while
            // Size grows only after success. Example: writes of 4096, 4096 and 100 bytes store
            // F_{ID}.0, .1 and .2 and leave Size at 8292.
            writeStream.File.WriteDataObject(data, count, writeStream.Sequence++);
            writeStream.Size += count;
        }

        /// <summary>
        /// Sets the size, unlocks the file and shows it in its folder.
        /// </summary>
        public Guid CommitWrite(Guid stream)
        {
            WriteStream writeStream = GetWriteStream(stream);
            // The steps run in this order, and the stream entry is removed last, so if any step
            // throws it stays registered and RollbackWrite can still find it.
            writeStream.File.FileSize = writeStream.Size;
            writeStream.File.Unlock();
            writeStream.File.Folder.AddFile(writeStream.File);
            _writeStreams.Remove(stream);
            return writeStream.File.Guid;
        }

        /// <summary>
        /// Deletes what was written, the file's metadata blob included.
        /// </summary>
        public void RollbackWrite(Guid stream)
        {
            WriteStream writeStream = GetWriteStream(stream);
            // Goes through the file's folder, the same path DeleteFile takes; the stream entry is
            // removed only after Delete returns.
            writeStream.File.Folder.Delete(writeStream.File);
            _writeStreams.Remove(stream);
        }

        #endregion ILormeMexWrite Members
        #region ILormeMexDelete Members

        public void DeleteFile(Guid file)
        {
            AzureFile azureFile = GetFile(file);
            azureFile.Folder.Delete(azureFile);
        }

        /// <summary>
        /// Takes the folder's content with it.
        /// </summary>
        public void DeleteFolder(Guid folder)
        {
            AzureFolder azureFolder = GetFolder(folder);
            // Deletion goes through the parent folder, so the cached parent handles the removal.
            azureFolder.Parent.Delete(azureFolder);
        }

        #endregion ILormeMexDelete Members
        #region ILormeMexModify Members

        public void RenameFile(Guid file, string newName)
        {
            GetFile(file).Rename(newName);
        }

        public void RenameFolder(Guid folder, string newName)
        {
            GetFolder(folder).Rename(newName);
        }

        public Guid CreateFolder(Guid parent, string newName)
        {
            return GetFolder(parent).CreateFolder(newName).Guid;
        }

        #endregion ILormeMexModify Members
        #region ILormeMexAttributes Members

        public bool FileGetReadOnly(Guid file)
        {
            // Each attribute accessor resolves its id with GetFile or GetFolder, so an unknown id
            // throws ProviderException before the attribute is read or set.
            return GetFile(file).ReadOnly;
        }

        public bool FileGetSystem(Guid file)
        {
            return GetFile(file).SystemAttribute;
        }

        public bool FileGetArchived(Guid file)
        {
            return GetFile(file).Archived;
        }

        public bool FileGetHidden(Guid file)
        {
            return GetFile(file).Hidden;
        }

        public void FileSetHidden(Guid file, bool hide)
        {
            GetFile(file).Hidden = hide;
        }

        public void FileSetArchived(Guid file, bool archive)
        {
            GetFile(file).Archived = archive;
        }

        public void FileSetReadOnly(Guid file, bool value)
        {
            GetFile(file).ReadOnly = value;
        }

        public void FileSetSystem(Guid file, bool system)
        {
            GetFile(file).SystemAttribute = system;
        }

        public bool FolderGetHidden(Guid folder)
        {
            return GetFolder(folder).Hidden;
        }

        public bool FolderGetSystem(Guid folder)
        {
            return GetFolder(folder).SystemAttribute;
        }

        public bool FolderGetArchived(Guid folder)
        {
            return GetFolder(folder).Archived;
        }

        public void FolderSetHidden(Guid folder, bool hide)
        {
            GetFolder(folder).Hidden = hide;
        }

        public void FolderSetArchived(Guid folder, bool archive)
        {
            GetFolder(folder).Archived = archive;
        }

        public void FolderSetSystem(Guid folder, bool system)
        {
            GetFolder(folder).SystemAttribute = system;
        }

        #endregion ILormeMexAttributes Members
        #region ILormeMexCompression Members

        /// <summary>
        /// Compression is a flag only: the content is stored as written. A new file takes its
        /// folder's flag.
        /// </summary>
        public bool FolderGetCompressed(Guid folder)
        {
            return GetFolder(folder).Compressed;
        }

        public bool FileGetCompressed(Guid file)
        {
            return GetFile(file).Compressed;
        }

        public void FolderCompress(Guid folder)
        {
            GetFolder(folder).Compressed = true;
        }

        public void FileCompress(Guid file)
        {
            GetFile(file).Compressed = true;
        }

        public void FolderUncompress(Guid folder)
        {
            GetFolder(folder).Compressed = false;
        }

        public void FileUncompress(Guid file)
        {
            GetFile(file).Compressed = false;
        }

        #endregion ILormeMexCompression Members
        #region WriteStream class

        /// <summary>
        /// A write in progress: the locked file, the next data object's sequence, the bytes
        /// written so far.
        /// </summary>
        private class WriteStream
        {
            /// <summary>
            /// Sequence and Size start at zero, so the first data object is numbered 0.
            /// </summary>
            internal WriteStream(AzureFile file)
            {
                File = file;
            }

            /// <summary>
            /// Private setter: the file a stream writes stays the same from BeginWrite to commit or
            /// rollback.
            /// </summary>
            internal AzureFile File { get; private set; }
            internal int Sequence { get; set; }
            internal long Size { get; set; }
        }

        #endregion WriteStream class
        #region Member Variables

        /// <summary>
        /// Set by ExtensionInitialize; ExtensionName needs it to find the installer.
        /// </summary>
        private Guid _extension;
        private string _extensionName;
        private BlobContainer _blobContainer;
        /// <summary>
        /// Kept out of _folders; LookupFolder returns it for Guid.Empty.
        /// </summary>
        private AzureFolder _root;
        /// <summary>
        /// Folder and file caches keyed by id. They fill on lookup and through the Add methods, and
        /// they shrink through the Remove methods and FolderRefresh.
        /// </summary>
        private Dictionary<Guid, AzureFolder> _folders = new Dictionary<Guid, AzureFolder>();
        private Dictionary<Guid, AzureFile> _files = new Dictionary<Guid, AzureFile>();
        /// <summary>
        /// Open reads are keyed by the AzureReadStream's own Guid, and open writes by a Guid made
        /// in BeginWrite.
        /// </summary>
        private Dictionary<Guid, AzureReadStream> _readStreams = new Dictionary<Guid, AzureReadStream>();
        private Dictionary<Guid, WriteStream> _writeStreams = new Dictionary<Guid, WriteStream>();

        #endregion Member Variables
    }
}
