/*
 * Represents a folder in an S3-backed store by wrapping an S3FolderObject that holds its metadata,
 * and keeps a process-wide registry so that New returns the already registered S3Folder for a Guid
 * when there is one. A folder's child files and subfolders are loaded lazily from the provider's
 * FindFiles and FindFolders on first use. They are held per instance under separate locks, and
 * Refresh discards them. Property setters write through to the folder object and call Save at
 * once. Deleting a folder is recursive: each file's blocks and metadata object go first, then each
 * subfolder, then the folder's own key, and finally its entries in the parent list and the
 * registry.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace LormeMex.S3Provider
{
    internal class S3Folder : S3Item
    {
        /// <summary>
        /// Static, so it is shared by every provider instance in the process and keyed only by
        /// Guid.
        /// </summary>
        private static Dictionary<Guid, S3Folder> _masterDictionary = new Dictionary<Guid, S3Folder>();

        private static object _masterDictionaryLock = new object();

        /// <summary>
        /// Builds the metadata object through S3FolderObject.New but does not register the result;
        /// only the static New methods add to the registry.
        /// </summary>
        internal S3Folder(LormeMexS3Provider lormeMexS3Provider, S3Folder folder, Guid guid)
            : this(lormeMexS3Provider, S3FolderObject.New(lormeMexS3Provider, folder, guid))
        {
        }

        /// <summary>
        /// The lookup and the add run under one lock, so concurrent calls for the same guid get one
        /// instance. For an existing guid, the provider and parent passed in later are ignored.
        /// </summary>
        internal static S3Folder New(LormeMexS3Provider lormeMexS3Provider, S3Folder folder, Guid guid)
        {
            S3Folder returnValue;
            lock (_masterDictionaryLock)
            {
                if (_masterDictionary.ContainsKey(guid))
                {
                    returnValue = _masterDictionary[guid];
                }
                else
                {
                    S3Folder newFolder = new S3Folder(lormeMexS3Provider, folder, guid);
                    _masterDictionary.Add(guid, newFolder);
                    returnValue = newFolder;
                }
            }
            return returnValue;
        }

        /// <summary>
        /// Same as the guid overload, but keyed by folderObject.Guid; when that guid is already
        /// registered, the passed folderObject is discarded.
        /// </summary>
        internal static S3Folder New(LormeMexS3Provider lormeMexS3Provider, S3FolderObject folderObject)
        {
            S3Folder returnValue;
            lock (_masterDictionaryLock)
            {
                if (_masterDictionary.ContainsKey(folderObject.Guid))
                {
                    returnValue = _masterDictionary[folderObject.Guid];
                }
                else
                {
                    S3Folder newFolder = new S3Folder(lormeMexS3Provider, folderObject);
                    _masterDictionary.Add(folderObject.Guid, newFolder);
                    returnValue = newFolder;
                }
            }
            return returnValue;
        }

        /// <summary>
        /// Only looks up the registry; it returns null for an unregistered id and never loads or
        /// creates a folder.
        /// </summary>
        internal static S3Folder Fetch(Guid folderId)
        {
            S3Folder returnValue;
            lock (_masterDictionaryLock)
            {
                if (_masterDictionary.ContainsKey(folderId))
                {
                    returnValue = _masterDictionary[folderId];
                }
                else
                {
                    returnValue = null;
                }
            }

            return returnValue;
        }

        /// <summary>
        /// Removing an unknown id does nothing, and only the registry entry is dropped, not
        /// anything in storage.
        /// </summary>
        internal static void Remove(Guid folderId)
        {
            lock (_masterDictionaryLock)
            {
                if (_masterDictionary.ContainsKey(folderId))
                {
                    _masterDictionary.Remove(folderId);
                }
            }
        }

        private LormeMexS3Provider _lormeMexS3Provider;
        private S3FolderObject _folderObject;

        /// <summary>
        /// Null means not yet loaded, which is different from an empty dictionary; FillFileList and
        /// FillFolderList use this to decide whether to load.
        /// </summary>
        private Dictionary<Guid, S3File> _fileList;
        private Dictionary<Guid, S3Folder> _folderList;

        internal S3Folder(LormeMexS3Provider lormeMexS3Provider, S3FolderObject folderObject)
        {
            _lormeMexS3Provider = lormeMexS3Provider;
            _folderObject = folderObject;
        }

        internal override Guid Guid { get { return _folderObject.Guid; } }
        internal DateTime LastModified { get { return _folderObject.LastModified; } }

        /// <summary>
        /// Each set calls Save, so every assignment is persisted right away.
        /// </summary>
        internal DateTime LastAccessedDate
        {
            get { return _folderObject.LastAccessedDate; }
            set
            {
                _folderObject.LastAccessedDate = value;
                Save();
            }
        }

        internal void Save()
        {
            _folderObject.Save();
        }


        internal DateTime CreatedDate
        {
            get { return _folderObject.CreatedDate; }
            set
            {
                _folderObject.CreatedDate = value;
                Save();
            }
        }

        /// <summary>
        /// File and folder lists have separate locks so they load independently. Monitor locks are
        /// reentrant, so AddFile can hold _fileLock and still call FillFileList, which takes it
        /// again.
        /// </summary>
        private object _folderLock = new object();
        private object _fileLock = new object();

        /// <summary>
        /// Returns early once loaded, so repeated calls are cheap. Each found guid gets a fresh
        /// S3File, which is also placed in the provider's file cache.
        /// </summary>
        private void FillFileList()
        {
            lock (_fileLock)
            {
                if (_fileList != null)
                {
                    return;
                }

                _fileList = new Dictionary<Guid, S3File>();

                foreach (Guid guid in _lormeMexS3Provider.FindFiles(this.Guid))
                {
                    S3File file = new S3File(_lormeMexS3Provider, this.Guid, guid);

                    if (file == null)
                    {
                        throw new Exception("Unable To Create S3File");
                    }

                    _fileList.Add(file.Guid, file);
                    _lormeMexS3Provider.AddFileToCache(file);
                }
            }
        }

        /// <summary>
        /// Loading first ensures _fileList is non-null and that a later lazy load cannot replace
        /// the added entry; a file whose Guid is already listed is skipped.
        /// </summary>
        internal void AddFile(S3File file)
        {
            lock (_fileLock)
            {
                FillFileList();

                if (!_fileList.ContainsKey(file.Guid))
                    _fileList.Add(file.Guid, file);
            }
        }


        private void FillFolderList()
        {
            lock (_folderLock)
            {
                if (_folderList != null)
                {
                    return;
                }

                _folderList = new Dictionary<Guid, S3Folder>();

                foreach (Guid guid in _lormeMexS3Provider.FindFolders(this.Guid))
                {
                    // Subfolders go through the registry, so a folder already known is reused
                    // rather than rebuilt.
                    S3Folder folder = S3Folder.New(_lormeMexS3Provider, this, guid);

                    if (folder == null)
                    {
                        throw new Exception("Unable To Create S3Folder");
                    }

                    _folderList.Add(folder.Guid, folder);
                }
            }
        }

        internal void AddFolder(S3Folder folder)
        {
            lock (_folderLock)
            {
                FillFolderList();

                if (!_folderList.ContainsKey(folder.Guid))
                    _folderList.Add(folder.Guid, folder);
            }
        }

        /// <summary>
        /// Only recorded as the "blocksize" metadata value by BeginWrite.
        /// </summary>
        static readonly int DefaultBufferSize = Int32.MaxValue;

        internal S3File BeginWrite(string fileName)
        {
            return BeginWrite(fileName, DefaultBufferSize);
        }

        /// <summary>
        /// A new Guid is generated on each call, so writing the same name twice creates two
        /// separate file records. The metadata stores "lock" as "true", inherits the folder's
        /// Compressed flag, and stores UTC timestamps formatted with ToString.
        /// </summary>
        internal S3File BeginWrite(string fileName, int bufferSize)
        {
            Guid guid = Guid.NewGuid();

            SortedList sortedList = new SortedList();
            {
                sortedList.Add("lock", "true");
                sortedList.Add("name", fileName);
                sortedList.Add("createddate", DateTime.Now.ToUniversalTime().ToString());
                sortedList.Add("lastaccesseddate", DateTime.Now.ToUniversalTime().ToString());
                sortedList.Add("compressed", this.Compressed.ToString());
                sortedList.Add("blocksize", bufferSize.ToString());
            }

            _lormeMexS3Provider.PutObject(LormeMexS3Provider.FileKey(this, guid), sortedList);

            // The new file is not put in _fileList here, so an already loaded list does not show
            // it until AddFile or Refresh.
            return new S3File(_lormeMexS3Provider, this.Guid, guid);
        }

        internal string Key { get { return _folderObject.Key; } }

        /// <summary>
        /// Removes every block by sequence number before the metadata object. The list removal
        /// tolerates an unloaded (null) list and does not trigger a load.
        /// </summary>
        internal void Delete(S3File file)
        {
            foreach (int i in file.BlockSequences())
            {
                _lormeMexS3Provider.DeleteBlock(file, i);
            }
            _lormeMexS3Provider.DeleteObject(file.Key);

            lock (_fileLock)
            {
                if (_fileList != null)
                {
                    if (_fileList.ContainsKey(file.Guid))
                    {
                        _fileList.Remove(file.Guid);
                    }
                }
            }

            _lormeMexS3Provider.RemoveFileFromCache(file);
        }

        /// <summary>
        /// Works on the child folder, recursing once per level of nesting. The file and subfolder
        /// values are copied into separate lists before deleting, because Delete removes entries
        /// from those dictionaries, and changing a Dictionary while enumerating it throws
        /// InvalidOperationException.
        /// </summary>
        internal void Delete(S3Folder folder)
        {
            folder.FillFileList();

            List<S3File> fileList = new List<S3File>();
            foreach (S3File file in folder._fileList.Values)
            {
                fileList.Add(file);
            }

            foreach (S3File file in fileList)
            {
                folder.Delete(file);
            }

            folder.FillFolderList();

            List<S3Folder> deletedFolderList = new List<S3Folder>();
            foreach (S3Folder subfolder in folder._folderList.Values)
            {
                deletedFolderList.Add(subfolder);
            }

            foreach (S3Folder subfolder in deletedFolderList)
            {
                folder.Delete(subfolder);
            }

            // The folder's own key is deleted only after its contents, then it is dropped from
            // this parent's list and from the static registry.
            _lormeMexS3Provider.DeleteObject(folder.Key);

            lock (_folderLock)
            {
                if (_folderList != null)
                {
                    if (_folderList.ContainsKey(folder.Guid))
                    {
                        _folderList.Remove(folder.Guid);
                    }
                }
            }

            S3Folder.Remove(folder.Guid);
        }

        /// <summary>
        /// Lazily loads on first enumeration; the caller iterates over a copy taken under the lock,
        /// which is not held while the caller iterates.
        /// </summary>
        internal IEnumerable<S3File> Files
        {
            // Because this is an iterator, the lock and the lazy load happen when enumeration
            // starts, not when the property is read.
            get
            {
                List<S3File> files;
                lock (_fileLock)
                {
                    FillFileList();
                    files = new List<S3File>(_fileList.Values);
                }
                foreach (S3File file in files)
                {
                    yield return file;
                }
            }
        }

        internal IEnumerable<S3Folder> Folders
        {
            get
            {
                List<S3Folder> folders;
                lock (_folderLock)
                {
                    FillFolderList();
                    folders = new List<S3Folder>(_folderList.Values);
                }
                foreach (S3Folder folder in folders)
                {
                    yield return folder;
                }
            }
        }

        /// <summary>
        /// The root is the folder whose Guid is Guid.Empty, and other paths are built recursively
        /// with backslashes. For example, with ExtensionName "S3", folder "Docs" under the root and
        /// "Photos" under it, Photos gives "S3\Docs\Photos".
        /// </summary>
        internal string Path
        {
            get
            {
                if (_folderObject.Guid == Guid.Empty)
                {
                    return _lormeMexS3Provider.ExtensionName;
                }

                else
                {
                    return string.Format(@"{0}\{1}", _folderObject.Parent.Path, this.FolderName);
                }
            }
        }

        internal void Move(S3File file, S3Folder folder)
        {
            file.Move(folder);
        }

        internal void Rename(S3File file, string fileName)
        {
            file.Rename(fileName);
        }

        internal void Rename(string folderName)
        {
            _folderObject.Rename(folderName);
            Save();
        }

        /// <summary>
        /// Setting the lists to null makes the next access reload from storage. Copies already
        /// handed out by Files or Folders are unaffected. Registry entries stay, so reloaded
        /// subfolders resolve to the same instances, and the provider's file cache is left as is.
        /// </summary>
        internal void Refresh()
        {
            lock (_folderLock)
            {
                if (_folderList != null)
                {
                    _folderList.Clear();
                }
                _folderList = null;
            }

            lock (_fileLock)
            {
                if (_fileList != null)
                {
                    _fileList.Clear();
                }
                _fileList = null;
            }
        }

        internal bool Exists { get { return _folderObject.Exists; } }

        /// <summary>
        /// Compares names with case-sensitive ==, unlike FindFile, which compares ToLower results;
        /// "Report.TXT" matches "report.txt" in FindFile but not here.
        /// </summary>
        internal bool DoesFileExist(string fileName)
        {
            foreach (S3File file in this.Files)
            {
                if (fileName == file.FileName)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Enumerating Files loads the list if needed; a null fileName throws
        /// NullReferenceException at ToLower.
        /// </summary>
        internal S3File FindFile(string fileName)
        {
            foreach (S3File file in this.Files)
            {
                if (fileName.ToLower() == file.FileName.ToLower())
                {
                    return file;
                }
            }

            return null;
        }

        internal S3Folder FindFolder(string folderName)
        {
            foreach (S3Folder folder in this.Folders)
            {
                if (folderName.ToLower() == folder.FolderName.ToLower())
                {
                    return folder;
                }
            }

            return null;
        }

        /// <summary>
        /// Listed files match only if they still exist. Otherwise an S3File is built directly for
        /// the guid and returned when Exists is true, without adding it to _fileList.
        /// </summary>
        internal S3File FindFile(Guid guid)
        {
            foreach (S3File file in this.Files)
            {
                if (guid == file.Guid && file.Exists)
                {
                    return file;
                }
            }

            S3File newFile = new S3File(_lormeMexS3Provider, this.Guid, guid);

            if (newFile.Exists)
            {
                return newFile;
            }

            return null;
        }

        internal string FolderName { get { return _folderObject.Name; } }

        internal S3Folder Folder { get { return _folderObject.Folder; } }

        /// <summary>
        /// AddFolder loads the list before adding, and if FindFolders already returns the new
        /// folder, the ContainsKey check stops a duplicate entry.
        /// </summary>
        internal S3Folder CreateFolder(string folderName)
        {
            S3Folder returnValue = _lormeMexS3Provider.CreateFolder(this, folderName);
            this.AddFolder(returnValue);
            return returnValue;
        }

        internal bool HasChanged { get { return _folderObject.HasChanged; } }

        /// <summary>
        /// BeginWrite reads this flag to stamp each new file's "compressed" metadata.
        /// </summary>
        internal bool Compressed
        {
            get { return _folderObject.Compressed; }
            set
            {
                _folderObject.Compressed = value;
                Save();
            }
        }

        internal bool Archived
        {
            get { return _folderObject.Archived; }
            set
            {
                _folderObject.Archived = value;
                Save();
            }
        }

        internal bool SystemAttribute
        {
            get { return _folderObject.SystemAttribute; }
            set
            {
                _folderObject.SystemAttribute = value;
                Save();
            }
        }

        internal bool Hidden
        {
            get { return _folderObject.Hidden; }
            set
            {
                _folderObject.Hidden = value;
                Save();
            }
        }
    }
}
