/*
 * Holds one file's identity, a guid plus the folder it sits in. The file's attributes are read and
 * written as string entries in the metadata collection inherited from AzureObject. Every metadata
 * accessor calls LoadMetadata first, so the collection is filled before use. Setters only change
 * the collection and set _metaDataDirty, and the write happens when Save runs. The storage key is
 * built from the current folder and guid, so Move copies the blob to the new key and deletes the
 * old one before the folder field changes.
 */
namespace LormeMex.AzureStorageProvider
{
    using System;

    using System.IO;
    using System.Collections.Specialized;

    internal class AzureFileObject : AzureObject
    {
        #region AzureFileObject class Constructors

        internal AzureFileObject(LormeMexAzureStorageProvider lormeMexAzureProvider, string key)
            : base(lormeMexAzureProvider)
        {
            // Parses a stored key. The folder guid runs from index 2 up to the last
            // DirectorySeparator, and the file guid starts three characters past it. A key in any
            // other layout makes the Guid constructor throw.
            int pos = key.LastIndexOf(LormeMexAzureStorageProvider.DirectorySeparator);
            _guid = new Guid(key.Substring(pos + 3));
            _folder = _lormeMexProvider.GetFolder(new Guid(key.Substring(2, pos - 2)));
            LoadMetadata(key);
        }

        /// <summary>
        /// Sets only the identity; the metadata is loaded on first attribute access.
        /// </summary>
        internal AzureFileObject(LormeMexAzureStorageProvider lormeMexAzureProvider, AzureFolder folder, Guid guid)
            : base(lormeMexAzureProvider)
        {
            _guid = guid;
            _folder = folder;
        }

        /// <summary>
        /// Hands the known metadata and modification time to the base class along with the
        /// identity.
        /// </summary>
        internal AzureFileObject(LormeMexAzureStorageProvider lormeMexAzureProvider, AzureFolder folder, Guid guid, NameValueCollection metadata,
                                 DateTime lastModified): base(lormeMexAzureProvider, metadata, lastModified)
        {
            _guid = guid;
            _folder = folder;
        }

        #endregion
        #region Methods

        #region Public/Internal Methods

        internal void Unlock()
        {
            LoadMetadata();
            // The lock is cleared in memory only; like the setters, it reaches storage when Save
            // runs.
            _metadata["lock"] = "false";
            _metaDataDirty = true;
        }

        internal void Rename(string fileName)
        {
            LoadMetadata();
            _metadata["name"] = fileName;
            _metaDataDirty = true;
        }

        #endregion

        #endregion Methods

        #region Properties

        #region Public/Internal Properties

        internal bool IsLocked
        {
            get
            {
                LoadMetadata();
                // bool.Parse throws when lock is missing or is not true or false text.
                // AzureFile.Exists turns that exception into false.
                return bool.Parse(_metadata["lock"]);
            }
        }

        internal void Lock()
        {
            LoadMetadata();
            // Adds the entry when it is absent and overwrites it otherwise; every setter below
            // follows the same pattern.
            if (string.IsNullOrEmpty(_metadata["lock"]))
                _metadata.Add("lock", "true");
            else
                _metadata["lock"] = "true";
            _metaDataDirty = true;
        }

        /// <summary>
        /// Blob keys include the folder, so moving means reading the content, creating a blob under
        /// the new key and then deleting the old one.
        /// </summary>
        internal void Move(AzureFolder folder)
        {
            // A move within the same folder is skipped. The new key would equal Key, and the
            // delete that follows the create would then remove the file.
            if (folder.Guid == _folder.Guid)
                return;

            // The metadata must be loaded so that the new blob receives the file's full attribute
            // set.
            LoadMetadata();
            using (var memoryStream = new MemoryStream())
            {
                BlobContents blobContents = new BlobContents(memoryStream);
                _lormeMexProvider.BlobContainer.GetBlob(Key, blobContents, true);
                // Downloading into the stream leaves its position at the end, so it is rewound for
                // CreateBlob to read from the start.
                memoryStream.Position = 0;
                // The new blob is written before the old one is deleted, so a failed write leaves
                // the file where it was.
                BlobProperties azureBlob = new BlobProperties(LormeMexAzureStorageProvider.FileKey(folder, _guid));
                azureBlob.Metadata = _metadata;
                _lormeMexProvider.BlobContainer.CreateBlob(azureBlob, blobContents, false);
                _lormeMexProvider.BlobContainer.DeleteBlob(Key);
                // _folder changes only after the old blob, named by Key, is gone.
                _folder = folder;
            }
        }

        internal override string Key
        {
            // Derived on every read from the current folder and guid, so it changes once Move
            // updates _folder.
            get { return LormeMexAzureStorageProvider.FileKey(_folder, _guid); }
        }

        internal string FileName
        {
            get
            {
                LoadMetadata();
                // A file with no usable name entry raises ProviderException instead of returning
                // an empty name.
                if (string.IsNullOrEmpty(_metadata["name"]))
                    throw new ProviderException(new Guid("23A3046B-E643-4f99-9EFF-9083E9624689"),
                                                string.Format("The MetaData For {0} Doesn't Contain The Key name", Key));
                else
                    return _metadata["name"];
            }
        }

        internal Guid Guid { get { return _guid; } }

        internal long FileSize
        {
            get
            {
                LoadMetadata();
                // A missing size reads as 0, so a file with no fileSize entry counts as empty.
                if (string.IsNullOrEmpty(_metadata["fileSize"]))
                    return 0;
                return long.Parse(_metadata["fileSize"]);
            }
            set
            {
                LoadMetadata();
                if (string.IsNullOrEmpty(_metadata["fileSize"]))
                    _metadata.Add("fileSize", value.ToString());
                else
                    _metadata["fileSize"] = value.ToString();
                _metaDataDirty = true;
            }
        }

        internal bool ReadOnly
        {
            get
            {
                LoadMetadata();
                // Boolean attributes default to false when their entry is missing or empty; a
                // value that is present must parse with bool.Parse.
                if (string.IsNullOrEmpty(_metadata["readOnly"]))
                    return false;
                return bool.Parse(_metadata["readOnly"]);
            }
            set
            {
                LoadMetadata();
                if (string.IsNullOrEmpty(_metadata["readOnly"]))
                    _metadata.Add("readOnly", value.ToString());
                else
                    _metadata["readOnly"] = value.ToString();
                _metaDataDirty = true;
            }
        }

        internal bool Hidden
        {
            get
            {
                LoadMetadata();
                if (string.IsNullOrEmpty(_metadata["hidden"]))
                    return false;
                return bool.Parse(_metadata["hidden"]);
            }
            set
            {
                LoadMetadata();
                if (string.IsNullOrEmpty(_metadata["hidden"]))
                    _metadata.Add("hidden", value.ToString());
                else
                    _metadata["hidden"] = value.ToString();
                _metaDataDirty = true;
            }
        }

        internal bool Archived
        {
            get
            {
                LoadMetadata();
                if (string.IsNullOrEmpty(_metadata["archived"]))
                    return false;
                return bool.Parse(_metadata["archived"]);
            }
            set
            {
                LoadMetadata();
                if (string.IsNullOrEmpty(_metadata["archived"]))
                    _metadata.Add("archived", value.ToString());
                else
                    _metadata["archived"] = value.ToString();
                _metaDataDirty = true;
            }
        }

        internal bool SystemAttribute
        {
            get
            {
                LoadMetadata();
                if (string.IsNullOrEmpty(_metadata["system"]))
                    return false;
                return bool.Parse(_metadata["system"]);
            }
            set
            {
                LoadMetadata();
                if (string.IsNullOrEmpty(_metadata["system"]))
                    _metadata.Add("system", value.ToString());
                else
                    _metadata["system"] = value.ToString();
                _metaDataDirty = true;
            }
        }

        internal long CompressedFileSize
        {
            get
            {
                LoadMetadata();
                if (string.IsNullOrEmpty(_metadata["compressedFileSize"]))
                    return 0;
                return long.Parse(_metadata["compressedFileSize"]);
            }
            set
            {
                LoadMetadata();
                if (string.IsNullOrEmpty(_metadata["compressedFileSize"]))
                    _metadata.Add("compressedFileSize", value.ToString());
                else
                    _metadata["compressedFileSize"] = value.ToString();
                _metaDataDirty = true;
            }
        }

        internal DateTime CreatedDate
        {
            get
            {
                LoadMetadata();
                // Unlike the other attributes there is no default: a missing createdDate throws.
                if (string.IsNullOrEmpty(_metadata["createdDate"]))
                    throw new Exception("Missing CreatedDate");
                return DateTime.Parse(_metadata["createdDate"]);
            }
            set
            {
                LoadMetadata();
                if (string.IsNullOrEmpty(_metadata["createdDate"]))
                    _metadata.Add("createdDate", value.ToString());
                else
                    _metadata["createdDate"] = value.ToString();
                _metaDataDirty = true;
            }
        }

        internal DateTime LastAccessedDate
        {
            get
            {
                LoadMetadata();
                // A file that has never been accessed reports its creation date, which in turn
                // throws when createdDate is also missing.
                if (string.IsNullOrEmpty(_metadata["lastAccessedDate"]))
                    return CreatedDate;
                return DateTime.Parse(_metadata["lastAccessedDate"]);
            }
            set
            {
                LoadMetadata();
                if (string.IsNullOrEmpty(_metadata["lastAccessedDate"]))
                    _metadata.Add("lastAccessedDate", value.ToString());
                else
                    _metadata["lastAccessedDate"] = value.ToString();
                _metaDataDirty = true;
            }
        }

        internal bool Compressed
        {
            get
            {
                LoadMetadata();
                if (string.IsNullOrEmpty(_metadata["compressed"]))
                    return false;
                return bool.Parse(_metadata["compressed"]);
            }
            set
            {
                LoadMetadata();
                if (string.IsNullOrEmpty(_metadata["compressed"]))
                    _metadata.Add("compressed", value.ToString());
                else
                    _metadata["compressed"] = value.ToString();
                _metaDataDirty = true;
            }
        }

        internal bool HasChanged
        {
            get
            {
                // Before the metadata is loaded, this returns false without calling storage.
                if (!_metaDataLoaded)
                    return false;
                var properties = _lormeMexProvider.BlobContainer.GetBlobProperties(Key);
                // Any difference, earlier or later, counts as a change against the _lastModified
                // value held by the base class.
                if (properties.LastModifiedTime != _lastModified)
                    return true;
                return false;
            }
        }

        internal AzureFolder Folder { get { return _folder; } }

        #endregion

        #endregion
        #region Member Variables

        private Guid _guid;
        private AzureFolder _folder;

        #endregion Member Variables
    }
}
