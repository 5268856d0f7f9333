/*
 * Keeps folder and file metadata as string pairs in a SortedList that is loaded lazily from the
 * provider by object key and written back whole. S3Object holds the shared load, dirty flag and
 * save logic. S3FolderObject and S3FileObject add typed properties that parse those strings, and
 * each keeps a static registry so one Guid maps to one in-memory instance. Setters only change the
 * cached list and set the dirty flag, so nothing reaches storage until Save. The exceptions are
 * creating a folder and moving either kind, which put and delete objects directly. Keys embed the
 * parent folder, so a move rewrites the object under a new key.
 */
using System.Security.Cryptography;  
using System; 
using System.Collections.Generic;
using System.Collections;


namespace LormeMex.S3Provider
{
    /// <summary>
    /// Base for metadata-backed records. The subclass supplies Key, and the list is fetched at most
    /// once, on first use, then kept by the instance.
    /// </summary>
    internal abstract class S3Object
    {
        /// <summary>
        /// Null until the first load; MetaDataLoaded tests exactly this.
        /// </summary>
        protected SortedList _metadata;
        /// <summary>
        /// Set by setters and cleared on load; Save writes only while it is set.
        /// </summary>
        protected bool _metaDataDirty;
        protected object _metalock = new object();
        protected object _metaDataLock = new object();
        protected LormeMexS3Provider _lormeMexS3Provider;
        internal S3Object(LormeMexS3Provider lormeMexS3Provider) { _lormeMexS3Provider = lormeMexS3Provider; }

        /// <summary>
        /// Reports whether the list has been fetched or built. Every load path returns early when
        /// this is true.
        /// </summary>
        internal bool MetaDataLoaded { get { return _metadata != null ? true : false; } }

        /// <summary>
        /// Loads by the object's current Key, so the fields Key is built from must be set before
        /// the first property access.
        /// </summary>
        protected void LoadMetadata()
        {
            if (MetaDataLoaded)
                return;
            LoadMetadata(Key);
        }
        protected void LoadMetadata(string key)
        {
            if (MetaDataLoaded)
                return;
            LoadMetadata(key, 11);
        }
        /// <summary>
        /// Fetches the list and the stored last-modified time in one provider call and clears the
        /// dirty flag, all under _metalock.
        /// </summary>
        protected void LoadMetadata(string key, int retries)
        {
            if (MetaDataLoaded)
                return;
            lock (_metalock) { _metadata = _lormeMexS3Provider.KeyGetMetadata(key, out _lastModified); _metaDataDirty = false; }
        }
        /// <summary>
        /// Puts the whole list under the current Key, replacing the stored record.
        /// </summary>
        private void WriteMetadata() { _lormeMexS3Provider.PutObject(Key, _metadata); }
        /// <summary>
        /// Storage time captured when the list was fetched or built; the HasChanged checks compare
        /// against it.
        /// </summary>
        protected DateTime _lastModified;
        internal abstract string Key { get; }

        /// <summary>
        /// Writes only when a setter marked the list dirty. The flag stays set after writing, so
        /// each later Save writes again.
        /// </summary>
        internal virtual void Save() { if (_metaDataDirty) WriteMetadata(); }
        /// <summary>
        /// Stores value as text under key, adding or replacing it. Loading first means a
        /// not-yet-fetched record gains the entry instead of being replaced by a list holding only
        /// that entry.
        /// </summary>
        internal virtual void Write(string key, string value)
        {
            LoadMetadata();
            if (!_metadata.ContainsKey(key)) // are we adding or updateing
                _metadata.Add(key, value.ToString()); // adding
            else
                _metadata[key] = value.ToString(); // updateing
            _metaDataDirty = true;
        }
        /// <summary>
        /// Loading first makes this the storage time captured at load, not a fresh read on each
        /// call.
        /// </summary>
        internal DateTime LastModified { get { LoadMetadata(); return _lastModified; } }
        /// <summary>
        /// Asks the provider for the stored time on every call and compares it with the time
        /// captured at load. Before any load, that captured value is DateTime.MinValue.
        /// </summary>
        internal bool HasChanged { get { return !_lormeMexS3Provider.KeyGetLastModified(Key).Equals(_lastModified); } }


    }

    /// <summary>
    /// Folder record whose storage key is built from its parent folder and its own guid.
    /// </summary>
    internal class S3FolderObject : S3Object
    {
        // 1: make sure the folder Object is always the same for a given id
        // 2: allow to construct a root folder
        private static System.Collections.Generic.Dictionary<Guid, S3FolderObject> _masterDictionary = new System.Collections.Generic.Dictionary<Guid, S3FolderObject>();
        /// <summary>
        /// All four factories take this one lock around lookup and insert, so concurrent factory
        /// calls for one id register a single instance.
        /// </summary>
        private static object _masterDictionaryLock = new object();
        internal static S3FolderObject New(LormeMexS3Provider lormeMexS3Provider, string key)
        {
            lock (_masterDictionaryLock)
            {
                // The guid is the text starting three characters past the last DirectorySeparator.
                // An instance already registered for it is returned without reloading.
                int i = key.LastIndexOf(LormeMexS3Provider.DirectorySeparator);
                Guid id = new Guid(key.Substring(i + 3));
                if (_masterDictionary.ContainsKey(id))
                    return _masterDictionary[id];
                S3FolderObject folderObject = new S3FolderObject(lormeMexS3Provider, key);
                _masterDictionary.Add(id, folderObject);
                return folderObject;
            }
        }
        /// <summary>
        /// The root is registered under Guid.Empty and built with no parent folder.
        /// </summary>
        internal static S3FolderObject NewRoot(LormeMexS3Provider lormeMexS3Provider, string key)
        {
            lock (_masterDictionaryLock)
            {
                Guid id = Guid.Empty;
                if (_masterDictionary.ContainsKey(id))
                    return _masterDictionary[id];
                S3FolderObject folderObject = new S3FolderObject(lormeMexS3Provider, null, id);
                _masterDictionary.Add(id, folderObject);
                return folderObject;
            }
        }
        /// <summary>
        /// Registers an instance without touching storage; its metadata loads by Key on first
        /// property access.
        /// </summary>
        internal static S3FolderObject New(LormeMexS3Provider lormeMexS3Provider, S3Folder folder, Guid guid)
        {
            lock (_masterDictionaryLock)
            {
                if (_masterDictionary.ContainsKey(guid))
                    return _masterDictionary[guid];
                S3FolderObject folderObject = new S3FolderObject(lormeMexS3Provider, folder, guid);
                _masterDictionary.Add(guid, folderObject);
                return folderObject;
            }
        }
        /// <summary>
        /// Creates and stores a new folder record, unless an instance for guid is already
        /// registered. In that case the existing instance is returned unchanged and folderName is
        /// not applied.
        /// </summary>
        internal static S3FolderObject New(LormeMexS3Provider lormeMexS3Provider, S3Folder folder, Guid guid, string folderName)
        {
            lock (_masterDictionaryLock)
            {
                if (_masterDictionary.ContainsKey(guid))
                    return _masterDictionary[guid];
                S3FolderObject folderObject = new S3FolderObject(lormeMexS3Provider, folder, guid, folderName);
                _masterDictionary.Add(guid, folderObject);
                return folderObject;
            }
        }
        private Guid _nextObjectGuid = Guid.Empty;
        private Guid _guid;
        /// <summary>
        /// Parent folder; it is null for the root.
        /// </summary>
        protected S3Folder _folder;

        /// <summary>
        /// Loads metadata by the key passed in, because Key cannot be built until _folder is set.
        /// It then resolves the parent from the loaded folder entry.
        /// </summary>
        internal S3FolderObject(LormeMexS3Provider lormeMexS3Provider, string key) : base(lormeMexS3Provider)
        {
            int i = key.LastIndexOf(LormeMexS3Provider.DirectorySeparator);
            _guid = new Guid(key.Substring(i + 3));
            LoadMetadata(key);
            _folder = Folder;
        }
        internal S3FolderObject(LormeMexS3Provider lormeMexS3Provider, S3Folder folder, Guid guid)
            : base(lormeMexS3Provider)
        {
            _folder = folder;
            _guid = guid;

        }
        /// <summary>
        /// Builds a fresh record holding the name, creation and access times in UTC as text, and a
        /// block size of Int16.MaxValue (32767). For a non-root parent it also holds the parent
        /// guid in upper case.
        /// </summary>
        internal S3FolderObject(LormeMexS3Provider lormeMexS3Provider, S3Folder folder, Guid guid, string folderName)
            : base(lormeMexS3Provider)
        {
            DateTime now = DateTime.Now.ToUniversalTime();
            lock (_metalock)
            {
                _metadata = new SortedList();
                _metadata.Add("name", folderName);
                _metadata.Add("createddate", now.ToString());
                _metadata.Add("lastaccesseddate", now.ToString());
                _metadata.Add("blocksize", Int16.MaxValue.ToString());
                if (folder != null)
                    _metadata.Add("folder", folder.Guid.ToString().ToUpper());
                // Cleared because the complete record is put below during construction.
                _metaDataDirty = false;
                // Takes the local creation time, not a time read back from storage.
                _lastModified = now;
            }
            // _folder and _guid must be set before the put, because Key is built from them.
            _folder = folder;
            _guid = guid;
            _lormeMexS3Provider.PutObject(Key, _metadata);

        }

        internal S3Folder Parent { get { return _folder; } }

        /// <summary>
        /// Changes only the cached name; it is stored on the next Save.
        /// </summary>
        internal void Rename(string fileName) { LoadMetadata(); _metadata["name"] = fileName; _metaDataDirty = true; }
        /// <summary>
        /// Because the key embeds the parent, moving writes the record, naming its new parent, under
        /// the new key and then deletes the old object; a failed put leaves the old record.
        /// </summary>
        internal void Move(S3Folder folder)
        {
            try
            {
                // Returns early when the folder already sits in the target parent, so nothing is
                // written or deleted.
                if (folder.Guid == _folder.Guid) return;
                LoadMetadata();
                // Upper-case text matches the form the creating constructor writes.
                _metadata["folder"] = folder.Guid.ToString().ToUpper();
                _lormeMexS3Provider.PutObject(LormeMexS3Provider.FolderKey(folder, _guid), _metadata);
                _lormeMexS3Provider.DeleteObject(Key);
                // Changes only after the old object, named by Key, is deleted.
                _folder = folder;
            }
            catch (Exception ex) { throw ex; }  // fatal

        }
        /// <summary>
        /// Depends on _folder, so it names the new object only after Move completes.
        /// </summary>
        internal override string Key { get { return LormeMexS3Provider.FolderKey(_folder, _guid); } }
        internal string Name
        {
            get
            {
                LoadMetadata();
                // On a SortedList, Contains tests keys, just as ContainsKey does elsewhere.
                if (!_metadata.Contains("name"))
                    throw new ProviderException(new Guid("{E6F93C9D-A6CF-415c-B66B-AE5183346D28}"), "The folder name coming from LormeMex For Amazon S3 internal data structure is blank.");
                return (string)_metadata["name"];
            }
        }
        internal Guid Guid { get { return _guid; } }
        internal bool ReadOnly
        {

            get
            {

                // A failed load reads as false instead of throwing, and so does a missing entry.
                // The stored text is what bool.ToString wrote, such as True, which Boolean.Parse
                // accepts.
                try { LoadMetadata(); } catch { return false; }
                if (!_metadata.ContainsKey("readonly"))
                    return false;
                return Boolean.Parse((string)_metadata["readonly"]);
            }
            set
            {
                // Setters only change the cached list; the change reaches storage on the next
                // Save.
                LoadMetadata();
                if (!_metadata.ContainsKey("readonly")) // are we adding or updateing
                    _metadata.Add("readonly", value.ToString()); // adding
                else
                    _metadata["readonly"] = value.ToString(); // updateing
                _metaDataDirty = true;
            }
        }
        internal bool Hidden
        {

            get
            {
                // Same rule as ReadOnly: a load failure or a missing entry reads as false.
                try { LoadMetadata(); } catch { return false; }
                if (!_metadata.ContainsKey("hidden"))
                    return false;
                return Boolean.Parse((string)_metadata["hidden"]);
            }
            set
            {
                LoadMetadata();
                if (!_metadata.ContainsKey("hidden")) // are we adding or updateing
                    _metadata.Add("hidden", value.ToString()); // adding
                else
                    _metadata["hidden"] = value.ToString(); // updateing
                _metaDataDirty = true;
            }
        }
        internal bool Archived
        {
            get
            {
                // A load failure or a missing entry reads as false, as for the other attribute
                // flags.
                try { LoadMetadata(); } catch { return false; }
                if (!_metadata.ContainsKey("archived"))
                    return false;
                return Boolean.Parse((string)_metadata["archived"]);
            }
            set
            {
                LoadMetadata();
                if (!_metadata.ContainsKey("archived")) // are we adding or updateing
                    _metadata.Add("archived", value.ToString()); // adding
                else
                    _metadata["archived"] = value.ToString(); // updateing
                _metaDataDirty = true;
            }
        }
        internal bool Compressed
        {
            get
            {
                // A load failure or a missing entry reads as false.
                try { LoadMetadata(); } catch { return false; }
                if (!_metadata.ContainsKey("compressed"))
                    return false;
                return Boolean.Parse((string)_metadata["compressed"]);
            }
            set
            {
                LoadMetadata();
                if (!_metadata.ContainsKey("compressed")) // are we adding or updateing
                    _metadata.Add("compressed", value.ToString()); // adding
                else
                    _metadata["compressed"] = value.ToString(); // updateing
                _metaDataDirty = true;
            }
        }
        internal bool SystemAttribute
        {
            get
            {
                // Stored under the entry name system; a load failure or a missing entry reads as
                // false.
                try { LoadMetadata(); } catch { return false; }
                if (!_metadata.ContainsKey("system"))
                    return false;
                return Boolean.Parse((string)_metadata["system"]);
            }
            set
            {
                LoadMetadata();
                if (!_metadata.ContainsKey("system")) // are we adding or updateing
                    _metadata.Add("system", value.ToString()); // adding
                else
                    _metadata["system"] = value.ToString(); // updateing
                _metaDataDirty = true;
            }
        }
        internal DateTime CreatedDate
        {
            get
            {
                LoadMetadata();
                // A creation date is required, so a record without one throws instead of returning
                // a default.
                if (!_metadata.ContainsKey("createddate"))
                    throw new ProviderException(new Guid("{6170E18F-45FD-471d-AAFE-0E95095E4B26}"), string.Format("The Metadata for object {0} is missing createddate entry", Key));
                // Both this parse and the ToString that writes the value use the current culture.
                return System.DateTime.Parse((string)_metadata["createddate"]);
            }
            set
            {
                LoadMetadata();
                if (!_metadata.ContainsKey("createddate")) // are we adding or updateing
                    _metadata.Add("createddate", value.ToString()); // adding
                else
                    _metadata["createddate"] = value.ToString(); // updateing
                _metaDataDirty = true;
            }
        }
        internal DateTime LastAccessedDate
        {
            get
            {
                LoadMetadata();
                // A record with no access time falls back to its creation time, which throws if
                // that entry is also missing.
                if (!_metadata.ContainsKey("lastaccesseddate"))
                    return CreatedDate;
                return System.DateTime.Parse((string)_metadata["lastaccesseddate"]);
            }
            set
            {
                LoadMetadata();
                if (!_metadata.ContainsKey("lastaccesseddate")) // are we adding or updateing
                    _metadata.Add("lastaccesseddate", value.ToString()); // adding
                else
                    _metadata["lastaccesseddate"] = value.ToString(); // updateing
                _metaDataDirty = true;
            }
        }
        internal S3Folder Folder
        {
            get
            {
                LoadMetadata();
                // No folder entry means the parent is the root, fetched by Guid.Empty.
                if (!_metadata.ContainsKey("folder"))
                    return _lormeMexS3Provider.GetFolder(Guid.Empty);
                return _lormeMexS3Provider.GetFolder(new Guid((string)_metadata["folder"]));
            }
            set
            {
                LoadMetadata();
                if (!_metadata.ContainsKey("folder")) // are we adding or updateing
                    _metadata.Add("folder", value.Guid.ToString()); // adding
                else
                    _metadata["folder"] = value.Guid.ToString(); // updateing
                _metaDataDirty = true;
            }
        }
        /// <summary>
        /// Compares the stored time, read fresh on each call, with the one captured at load.
        /// </summary>
        internal bool HasChanged { get { return !_lormeMexS3Provider.KeyGetLastModified(Key).Equals(_lastModified); } }
        /// <summary>
        /// Asks storage whether the key exists on each call, without loading metadata.
        /// </summary>
        internal bool Exists { get { return _lormeMexS3Provider.KeyExists(Key); } }
    }
    /// <summary>
    /// File record. Its parent id is held separately in _folderId, and its attribute getters let
    /// load failures propagate instead of reading them as false.
    /// </summary>
    internal class S3FileObject : S3Object
    {
        private static System.Collections.Generic.Dictionary<Guid, S3FileObject> _masterDictionary = new System.Collections.Generic.Dictionary<Guid, S3FileObject>();
        private static object _masterDictionaryLock = new object();
        /// <summary>
        /// An instance already registered for the parsed guid is returned as is, without reloading.
        /// </summary>
        internal static S3FileObject New(LormeMexS3Provider lormeMexS3Provider, string key)
        {
            lock (_masterDictionaryLock)
            {
                int i = key.LastIndexOf(LormeMexS3Provider.DirectorySeparator);
                Guid id = new Guid(key.Substring(i + 3));
                if (_masterDictionary.ContainsKey(id))
                    return _masterDictionary[id];
                S3FileObject fileObject = new S3FileObject(lormeMexS3Provider, key);
                _masterDictionary.Add(id, fileObject);
                return fileObject;
            }
        }
        /// <summary>
        /// Registers an instance without touching storage; its metadata loads by Key on first
        /// property access.
        /// </summary>
        internal static S3FileObject New(LormeMexS3Provider lormeMexS3Provider, Guid folderId, Guid guid)
        {
            lock (_masterDictionaryLock)
            {
                if (_masterDictionary.ContainsKey(guid))
                    return _masterDictionary[guid];
                S3FileObject fileObject = new S3FileObject(lormeMexS3Provider, folderId, guid);
                _masterDictionary.Add(guid, fileObject);
                return fileObject;
            }
        }
        private Guid _nextObjectGuid = Guid.Empty;
        private Guid _guid;
        /// <summary>
        /// Parent folder id. Both constructors set it, and Move updates it.
        /// </summary>
        private Guid? _folderId = null;
        internal S3FileObject(LormeMexS3Provider lormeMexS3Provider, string key)
            : base(lormeMexS3Provider)
        {
            int i = key.LastIndexOf(LormeMexS3Provider.DirectorySeparator);
            _guid = new Guid(key.Substring(i + 3));
            // The folder guid is the text from index 2 up to the last DirectorySeparator. The file
            // guid starts three characters after that separator.
            _folderId = new Guid(key.Substring(2, i - 2));
            LoadMetadata(key);
        }
        internal S3FileObject(LormeMexS3Provider lormeMexS3Provider, Guid folderId, Guid guid)
            : base(lormeMexS3Provider)
        {
            _guid = guid;
            _folderId = folderId;
        }
        /// <summary>
        /// The SortedList indexer adds the entry when it is absent, so this also works on records
        /// that never had a lock entry.
        /// </summary>
        internal void Unlock()
        {
            LoadMetadata();
            _metadata["lock"] = "false";
            _metaDataDirty = true;
        }
        internal void Rename(string fileName) { LoadMetadata(); _metadata["name"] = fileName; _metaDataDirty = true; }

        internal bool IsLocked
        {
            get
            {
                LoadMetadata();
                // A missing lock entry gives Boolean.Parse a null, which throws. S3File.Exists
                // turns that into false.
                return Boolean.Parse((string)_metadata["lock"]);
            }
        }
        /// <summary>
        /// Sets lock to true in the cached list; the change is stored on the next Save, which
        /// S3File.TruncateAndLock calls.
        /// </summary>
        internal void Lock()
        {
            LoadMetadata();
            if (!_metadata.ContainsKey("lock"))
                _metadata.Add("lock", "true");
            else
                _metadata["lock"] = "true";
            _metaDataDirty = true;
        }

        internal void Move(S3Folder folder)
        {
            try
            {
                // Comparing with the nullable id returns early when the file already sits in the
                // target folder.
                if (folder.Guid == _folderId) return;
                LoadMetadata();
                // The record is written under the new key before the old object is deleted.
                _lormeMexS3Provider.PutObject(LormeMexS3Provider.FileKey(folder, _guid), _metadata);
                // Key still uses the old _folderId here, so this deletes the old object.
                _lormeMexS3Provider.DeleteObject(Key);
                // Updated last, so from here on Key names the new object.
                _folderId = folder.Guid;
            }
            catch (Exception ex) { throw ex; }  // fatal

        }
        /// <summary>
        /// Resolves the parent folder through the provider on each call, then builds the key from
        /// it.
        /// </summary>
        internal override string Key { get { return LormeMexS3Provider.FileKey(Folder, _guid); } }
        internal string FileName
        {
            get
            {
                LoadMetadata();
                if (!_metadata.ContainsKey("name"))
                    throw new ProviderException(new Guid("23A3046B-E643-4f99-9EFF-9083E9624689"), string.Format("The MetaData For {0} Doesn't Contain The Key name", Key));
                return (string)_metadata["name"];
            }
        }
        internal Guid Guid { get { return _guid; } }
        internal long FileSize
        {
            get
            {
                LoadMetadata();
                // A missing size entry reads as 0. Sizes are stored as decimal text and parsed as
                // long.
                if (!_metadata.ContainsKey("filesize"))
                    return 0;
                return long.Parse((string)_metadata["filesize"]);
            }
            set
            {
                LoadMetadata();
                if (!_metadata.ContainsKey("filesize")) // are we adding or updateing
                    _metadata.Add("filesize", value.ToString()); // adding
                else
                    _metadata["filesize"] = value.ToString(); // updateing
                _metaDataDirty = true;
            }
        }
        internal int BlockSize
        {
            get
            {
                LoadMetadata();
                // A record with no blocksize entry reports Int32.MaxValue.
                if (!_metadata.ContainsKey("blocksize"))
                    return Int32.MaxValue;
                return int.Parse((string)_metadata["blocksize"]);
            }
            set
            {
                LoadMetadata();
                if (!_metadata.ContainsKey("blocksize")) // are we adding or updateing
                    _metadata.Add("blocksize", value.ToString()); // adding
                else
                    _metadata["blocksize"] = value.ToString(); // updateing
                _metaDataDirty = true;
            }
        }
        internal bool ReadOnly
        {

            get
            {
                LoadMetadata();
                // A missing entry reads as false, but a load failure propagates to the caller.
                if (!_metadata.ContainsKey("readonly"))
                    return false;
                return Boolean.Parse((string)_metadata["readonly"]);
            }
            set
            {
                LoadMetadata();
                if (!_metadata.ContainsKey("readonly")) // are we adding or updateing
                    _metadata.Add("readonly", value.ToString()); // adding
                else
                    _metadata["readonly"] = value.ToString(); // updateing
                _metaDataDirty = true;
            }
        }
        internal bool Hidden
        {

            get
            {
                LoadMetadata();
                if (!_metadata.ContainsKey("hidden"))
                    return false;
                return Boolean.Parse((string)_metadata["hidden"]);
            }
            set
            {
                LoadMetadata();
                if (!_metadata.ContainsKey("hidden")) // are we adding or updateing
                    _metadata.Add("hidden", value.ToString()); // adding
                else
                    _metadata["hidden"] = value.ToString(); // updateing
                _metaDataDirty = true;
            }
        }
        internal bool Archived
        {
            get
            {
                LoadMetadata();
                if (!_metadata.ContainsKey("archived"))
                    return false;
                return Boolean.Parse((string)_metadata["archived"]);
            }
            set
            {
                LoadMetadata();
                if (!_metadata.ContainsKey("archived")) // are we adding or updateing
                    _metadata.Add("archived", value.ToString()); // adding
                else
                    _metadata["archived"] = value.ToString(); // updateing
                _metaDataDirty = true;
            }
        }
        internal bool SystemAttribute
        {
            get
            {
                LoadMetadata();
                if (!_metadata.ContainsKey("system"))
                    return false;
                return Boolean.Parse((string)_metadata["system"]);
            }
            set
            {
                LoadMetadata();
                if (!_metadata.ContainsKey("system")) // are we adding or updateing
                    _metadata.Add("system", value.ToString()); // adding
                else
                    _metadata["system"] = value.ToString(); // updateing
                _metaDataDirty = true;
            }
        }
        internal long CompressedFileSize
        {
            get
            {
                LoadMetadata();
                // A missing compressed size reads as 0, the value TruncateAndLock also writes.
                if (!_metadata.ContainsKey("compressedfilesize"))
                    return 0;
                return long.Parse((string)_metadata["compressedfilesize"]);
            }
            set
            {
                LoadMetadata();
                if (!_metadata.ContainsKey("compressedfilesize")) // are we adding or updateing
                    _metadata.Add("compressedfilesize", value.ToString()); // adding
                else
                    _metadata["compressedfilesize"] = value.ToString(); // updateing
                _metaDataDirty = true;
            }
        }
        internal DateTime CreatedDate
        {
            get
            {
                LoadMetadata();
                // Required entry: its absence throws with the object's key in the message.
                if (!_metadata.ContainsKey("createddate"))
                    throw new ProviderException(new Guid("{6170E18F-45FD-471d-AAFE-0E95095E4B26}"), string.Format("The Metadata for object {0} is missing the createddate entry", Key));
                return System.DateTime.Parse((string)_metadata["createddate"]);
            }
            set
            {
                LoadMetadata();
                if (!_metadata.ContainsKey("createddate")) // are we adding or updateing
                    _metadata.Add("createddate", value.ToString()); // adding
                else
                    _metadata["createddate"] = value.ToString(); // updateing
                _metaDataDirty = true;
            }
        }
        internal DateTime LastAccessedDate
        {
            get
            {
                LoadMetadata();
                // Falls back to the creation time when no access time was stored.
                if (!_metadata.ContainsKey("lastaccesseddate"))
                    return CreatedDate;
                return System.DateTime.Parse((string)_metadata["lastaccesseddate"]);
            }
            set
            {
                LoadMetadata();
                if (!_metadata.ContainsKey("lastaccesseddate")) // are we adding or updateing
                    _metadata.Add("lastaccesseddate", value.ToString()); // adding
                else
                    _metadata["lastaccesseddate"] = value.ToString(); // updateing
                _metaDataDirty = true;
            }
        }
        internal bool Compressed
        {
            get
            {
                LoadMetadata();
                if (!_metadata.ContainsKey("compressed"))
                    return false;
                return Boolean.Parse((string)_metadata["compressed"]);
            }
            set
            {
                LoadMetadata();
                if (!_metadata.ContainsKey("compressed")) // are we adding or updateing
                    _metadata.Add("compressed", value.ToString()); // adding
                else
                    _metadata["compressed"] = value.ToString(); // updateing
                _metaDataDirty = true;
            }
        }
        internal S3Folder Folder
        {
            get
            {
                // Only when no id is held does the parent come from metadata. The id read there is
                // then cached in _folderId.
                if (!_folderId.HasValue)
                {
                    LoadMetadata();
                    if (!_metadata.ContainsKey("folder"))
                        throw new ProviderException(new Guid("{D8A0754E-2C94-42f6-8CC3-5F92F00BCF02}"), string.Format("Object {0} doesn't contain a folder key in the metadata.", Key));
                    _folderId = new Guid((string)_metadata["folder"]);
                }
                return _lormeMexS3Provider.GetFolder(_folderId.Value);
            }
            set
            {
                // Records the new parent in metadata only; the stored key and _folderId stay
                // unchanged.
                LoadMetadata();
                if (!_metadata.ContainsKey("folder")) // are we adding or updateing
                    _metadata.Add("folder", value.Guid.ToString()); // adding
                else
                    _metadata["folder"] = value.Guid.ToString(); // updateing
                _metaDataDirty = true;
            }
        }
    }
}
