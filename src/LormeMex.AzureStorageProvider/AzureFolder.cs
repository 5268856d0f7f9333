namespace LormeMex.AzureStorageProvider
{
    using System;
    using System.Collections.Generic;
    using System.Collections.Specialized;

    /// <summary>
    /// One folder, kept as its own metadata blob under FolderKey (the root's parent and id are
    /// Guid.Empty). Its files and subfolders are listed from the container on first use and kept
    /// until Refresh. Every setter saves at once.
    /// </summary>
    internal class AzureFolder : AzureObject
    {
        #region AzureFolder class Constructors

        internal AzureFolder(LormeMexAzureStorageProvider lormeMexProvider, AzureFolder parent, Guid guid)
            : base(lormeMexProvider)
        {
            _parent = parent;
            _guid = guid;
        }

        internal AzureFolder(LormeMexAzureStorageProvider lormeMexProvider, AzureFolder parent, Guid guid, NameValueCollection metadata, DateTime lastModified)
            : base(lormeMexProvider, metadata, lastModified)
        {
            _parent = parent;
            _guid = guid;
        }

        /// <summary>
        /// A new folder: its metadata blob is written at once, both dates set to now (UTC).
        /// </summary>
        internal static AzureFolder Create(LormeMexAzureStorageProvider lormeMexProvider, AzureFolder parent, Guid guid, string name)
        {
            string now = DateTime.Now.ToUniversalTime().ToString();
            var metadata = new NameValueCollection();
            metadata.Add("name", name);
            metadata.Add("createdDate", now);
            metadata.Add("lastAccessedDate", now);
            var folder = new AzureFolder(lormeMexProvider, parent, guid, metadata, DateTime.MinValue);
            folder._metaDataDirty = true;
            folder.Save();
            return folder;
        }

        #endregion AzureFolder class Constructors
        #region Methods

        #region Public/Internal Methods

        internal AzureFolder CreateFolder(string folderName)
        {
            AzureFolder folder = Create(_lormeMexProvider, this, Guid.NewGuid(), folderName);
            if (_folderList != null)
                _folderList[folder.Guid] = folder;
            _lormeMexProvider.AddFolderToCache(folder);
            return folder;
        }

        /// <summary>
        /// Writes a new file's metadata blob, locked, so the file counts as absent until its
        /// write is committed and it is unlocked. A new file takes this folder's compressed flag.
        /// </summary>
        internal AzureFile BeginWrite(string fileName)
        {
            Guid guid = Guid.NewGuid();
            string now = DateTime.Now.ToUniversalTime().ToString();
            var properties = new BlobProperties(LormeMexAzureStorageProvider.FileKey(this, guid));
            properties.Metadata.Add("lock", "true");
            properties.Metadata.Add("name", fileName);
            properties.Metadata.Add("createdDate", now);
            properties.Metadata.Add("lastAccessedDate", now);
            properties.Metadata.Add("compressed", Compressed.ToString());
            _lormeMexProvider.BlobContainer.CreateBlob(properties, new BlobContents(new byte[0]), false);
            return new AzureFile(_lormeMexProvider, this, guid, properties.Metadata, properties.LastModifiedTime);
        }

        /// <summary>
        /// Takes a committed file into the list, in place of any copy listed while it was locked.
        /// </summary>
        internal void AddFile(AzureFile file)
        {
            if (_fileList != null)
                _fileList[file.Guid] = file;
            _lormeMexProvider.AddFileToCache(file);
        }

        /// <summary>
        /// Deletes the file's data blobs, then its metadata blob.
        /// </summary>
        internal void Delete(AzureFile file)
        {
            foreach (AzureDataObject dataObject in file.DataObjects)
                _lormeMexProvider.BlobContainer.DeleteBlob(dataObject.Key);
            _lormeMexProvider.BlobContainer.DeleteBlob(file.Key);
            if (_fileList != null)
                _fileList.Remove(file.Guid);
            _lormeMexProvider.RemoveFileFromCache(file);
        }

        /// <summary>
        /// Deletes a subfolder with everything in it, locked files included, then its blob.
        /// </summary>
        internal void Delete(AzureFolder folder)
        {
            folder.FillFileList();
            foreach (AzureFile file in new List<AzureFile>(folder._fileList.Values))
                folder.Delete(file);
            foreach (AzureFolder child in folder.Folders)
                folder.Delete(child);
            _lormeMexProvider.BlobContainer.DeleteBlob(folder.Key);
            if (_folderList != null)
                _folderList.Remove(folder.Guid);
            _lormeMexProvider.RemoveFolderFromCache(folder);
        }

        /// <summary>
        /// Names match ignoring case, as they do on Windows; null when nothing matches.
        /// </summary>
        internal AzureFile FindFile(string fileName)
        {
            foreach (AzureFile file in Files)
                if (string.Equals(file.FileName, fileName, StringComparison.OrdinalIgnoreCase))
                    return file;
            return null;
        }

        internal AzureFolder FindFolder(string folderName)
        {
            foreach (AzureFolder folder in Folders)
                if (string.Equals(folder.Name, folderName, StringComparison.OrdinalIgnoreCase))
                    return folder;
            return null;
        }

        internal void Rename(string folderName)
        {
            LoadMetadata();
            _metadata["name"] = folderName;
            _metaDataDirty = true;
            Save();
        }

        /// <summary>
        /// Drops both lists and the folder's own metadata, so the next use reads the container
        /// again.
        /// </summary>
        internal void Refresh()
        {
            _metaDataLoaded = false;
            _fileList = null;
            _folderList = null;
        }

        #endregion

        /// <summary>
        /// Lists every file blob of this folder, locked ones too, each with its metadata.
        /// </summary>
        private void FillFileList()
        {
            if (_fileList != null)
                return;
            _fileList = new Dictionary<Guid, AzureFile>();
            foreach (BlobProperties blob in _lormeMexProvider.BlobContainer.ListBlobs(LormeMexAzureStorageProvider.ChildPrefix(_guid, "F"), false))
            {
                var file = new AzureFile(_lormeMexProvider, this, IdOf(blob.Name), blob.Metadata, blob.LastModifiedTime);
                _fileList.Add(file.Guid, file);
                _lormeMexProvider.AddFileToCache(file);
            }
        }

        private static Guid IdOf(string key)
        {
            return new Guid(key.Substring(key.LastIndexOf(LormeMexAzureStorageProvider.DirectorySeparator) + 3));
        }

        private bool GetFlag(string name)
        {
            LoadMetadata();
            return !string.IsNullOrEmpty(_metadata[name]) && bool.Parse(_metadata[name]);
        }

        private void SetFlag(string name, bool value)
        {
            LoadMetadata();
            _metadata[name] = value.ToString();
            _metaDataDirty = true;
            Save();
        }

        #endregion Methods
        #region Properties

        internal Guid Guid
        {
            get { return _guid; }
        }

        /// <summary>
        /// Null for the root.
        /// </summary>
        internal AzureFolder Parent
        {
            get { return _parent; }
        }

        internal override string Key
        {
            get { return LormeMexAzureStorageProvider.FolderKey(_parent, _guid); }
        }

        internal string Name
        {
            get
            {
                LoadMetadata();
                return _metadata["name"];
            }
        }

        /// <summary>
        /// The root is named by the extension; below it "{parent path}\{name}".
        /// </summary>
        internal string Path
        {
            get
            {
                if (_parent == null)
                    return _lormeMexProvider.ExtensionName;
                return string.Format("{0}\\{1}", _parent.Path, Name);
            }
        }

        internal DateTime CreatedDate
        {
            get
            {
                LoadMetadata();
                return DateTime.Parse(_metadata["createdDate"]);
            }
        }

        internal DateTime LastAccessedDate
        {
            get
            {
                LoadMetadata();
                return DateTime.Parse(_metadata["lastAccessedDate"]);
            }
        }

        internal bool Exists
        {
            get { return _lormeMexProvider.BlobContainer.GetBlobProperties(Key) != null; }
        }

        /// <summary>
        /// The files that exist: a locked file, one being written, is left out.
        /// </summary>
        internal IEnumerable<AzureFile> Files
        {
            get
            {
                FillFileList();
                var files = new List<AzureFile>();
                foreach (AzureFile file in _fileList.Values)
                    if (file.Exists)
                        files.Add(file);
                return files;
            }
        }

        /// <summary>
        /// The root's own blob lies among its children's keys, so it is left out.
        /// </summary>
        internal IEnumerable<AzureFolder> Folders
        {
            get
            {
                if (_folderList == null)
                {
                    _folderList = new Dictionary<Guid, AzureFolder>();
                    foreach (BlobProperties blob in _lormeMexProvider.BlobContainer.ListBlobs(LormeMexAzureStorageProvider.ChildPrefix(_guid, "D"), false))
                    {
                        Guid guid = IdOf(blob.Name);
                        if (guid == _guid)
                            continue;
                        var folder = new AzureFolder(_lormeMexProvider, this, guid, blob.Metadata, blob.LastModifiedTime);
                        _folderList.Add(guid, folder);
                        _lormeMexProvider.AddFolderToCache(folder);
                    }
                }
                return new List<AzureFolder>(_folderList.Values);
            }
        }

        internal bool Hidden
        {
            get { return GetFlag("hidden"); }
            set { SetFlag("hidden", value); }
        }

        internal bool SystemAttribute
        {
            get { return GetFlag("system"); }
            set { SetFlag("system", value); }
        }

        internal bool Archived
        {
            get { return GetFlag("archived"); }
            set { SetFlag("archived", value); }
        }

        internal bool Compressed
        {
            get { return GetFlag("compressed"); }
            set { SetFlag("compressed", value); }
        }

        #endregion Properties
        #region Member Variables

        private Guid _guid;
        private AzureFolder _parent;
        private Dictionary<Guid, AzureFile> _fileList;
        private Dictionary<Guid, AzureFolder> _folderList;

        #endregion Member Variables
    }
}
