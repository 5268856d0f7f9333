/*
 * Wraps one stored file. An AzureFileObject holds the file's guid, folder and metadata, and
 * AzureFile forwards attribute reads to it, following each property setter with Save so every
 * change is persisted at once. Content is kept apart from the metadata, as numbered data blobs
 * found by a guid prefix. WriteDataObject adds one of these blobs and grows the compressed size,
 * DataObjects lists them, and TruncateAndLock deletes them all. The lock flag doubles as
 * existence: after TruncateAndLock the file reports Exists false until Unlock runs.
 */
namespace LormeMex.AzureStorageProvider
{
    using System;
    using System.Collections.Generic;
    using System.Collections.Specialized;

    internal class AzureFile
    {
        #region AzureFile class Constructors

        /// <summary>
        /// Passes metadata and a last-modified time already known to the caller straight to the
        /// file object.
        /// </summary>
        internal AzureFile(LormeMexAzureStorageProvider lormeMexProvider, AzureFolder folder, Guid guid, NameValueCollection metadata, DateTime lastModified)
        {
            _folder = folder;
            _lormeMexProvider = lormeMexProvider;
            _fileObject = new AzureFileObject(_lormeMexProvider, folder, guid, metadata, lastModified);
        }

        /// <summary>
        /// Only the guid and folder are known here; the file object fills its metadata later
        /// through the LoadMetadata calls in its accessors.
        /// </summary>
        internal AzureFile(LormeMexAzureStorageProvider lormeMexProvider, AzureFolder folder, Guid guid)
        {
            _folder = folder;
            _lormeMexProvider = lormeMexProvider;
            _fileObject = new AzureFileObject(_lormeMexProvider, folder, guid);
        }

        /// <summary>
        /// Takes the folder from the file object, so both refer to the same folder at construction.
        /// </summary>
        internal AzureFile(LormeMexAzureStorageProvider lormeMexProvider, AzureFileObject fileObject)
        {
            _lormeMexProvider = lormeMexProvider;
            _fileObject = fileObject;
            _folder = fileObject.Folder;
        }

        #endregion AzureFile class Constructors
        #region Properties

        #region Public/Internal Properties

        internal AzureFolder Folder
        {
            get
            {
                return _folder;
            }
        }

        /// <summary>
        /// Exists is the inverse of the lock flag. Any exception while reading it, such as a
        /// missing or non-boolean lock value that bool.Parse rejects, gives false instead of
        /// propagating.
        /// </summary>
        internal bool Exists
        {
            get
            {
                try
                {
                    return !_fileObject.IsLocked;
                }
                catch
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Unlike Exists, this lets the bool.Parse exception through when the lock value is
        /// missing.
        /// </summary>
        internal bool IsLocked
        {
            get
            {
                return _fileObject.IsLocked;
            }
        }

        internal string FileName
        {
            get { return _fileObject.FileName; }
        }

        internal string FilePath
        {
            // Joins the folder path and the file name with a backslash, e.g. Path docs and name
            // a.txt give docs\a.txt.
            get { return string.Format("{0}\\{1}", _folder.Path, _fileObject.FileName); }
        }

        internal long FileSize
        {
            get
            {
                return _fileObject.FileSize;
            }
            set
            {
                // Each setter in this class writes into the file object's metadata and then saves,
                // so setting three attributes costs three Save calls.
                _fileObject.FileSize = value;
                Save();
            }
        }

        internal bool ReadOnly
        {

            get
            {
                return _fileObject.ReadOnly;
            }
            set
            {
                _fileObject.ReadOnly = value;
                Save();
            }
        }

        internal bool Compressed
        {

            get
            {
                return _fileObject.Compressed;
            }
            set
            {
                _fileObject.Compressed = value;
                Save();
            }
        }

        internal bool Archived
        {

            get
            {
                return _fileObject.Archived;
            }
            set
            {
                _fileObject.Archived = value;
                Save();
            }
        }

        internal bool SystemAttribute
        {

            get
            {
                return _fileObject.SystemAttribute;
            }
            set
            {
                _fileObject.SystemAttribute = value;
                Save();
            }
        }

        internal bool Hidden
        {

            get
            {
                return _fileObject.Hidden;
            }
            set
            {
                _fileObject.Hidden = value;
                Save();
            }
        }

        internal DateTime LastModified
        {
            get
            {
                return _fileObject.LastModified;
            }
        }

        internal DateTime CreatedDate
        {
            get
            {
                return _fileObject.CreatedDate;
            }
            set
            {
                _fileObject.CreatedDate = value;
                Save();
            }
        }

        internal DateTime LastAccessedDate
        {

            get
            {
                return _fileObject.LastAccessedDate;
            }
            set
            {
                _fileObject.LastAccessedDate = value;
                Save();
            }
        }

        internal long CompressedFileSize
        {
            get
            {
                return _fileObject.CompressedFileSize;
            }
            set
            {
                _fileObject.CompressedFileSize = value;
                Save();
            }
        }

        internal Guid Guid
        {
            get { return _fileObject.Guid; }
        }

        #endregion

        #endregion
        #region Methods

        #region Public/Internal Methods

        /// <summary>
        /// Clears the lock flag and saves, after which Exists reports true again.
        /// </summary>
        internal void Unlock()
        {
            _fileObject.Unlock();
            Save();
        }

        #endregion

        internal string Key
        {
            get { return _fileObject.Key; }
        }

        /// <summary>
        /// Only the name entry changes; the blob key is built from folder and guid, so the stored
        /// blob keeps its key.
        /// </summary>
        internal void Rename(string fileName)
        {
            _fileObject.Rename(fileName);
            Save();
        }

        internal void Move(AzureFolder folder)
        {
            // Delegates to the file object, which copies the blob to the new folder key and
            // deletes the old one.
            _fileObject.Move(folder);
        }

        internal AzureDataObject[] DataObjects
        {
            get
            {
                var results = new List<AzureDataObject>();
                // Argument order gives "F", Separator, the upper-case guid, then
                // SequenceSeparator. This must match DataKey, because blob names are
                // case-sensitive.
                string prefix =
                    string.Format("{0}{2}{1}{3}", "F", Guid.ToString().ToUpper(), LormeMexAzureStorageProvider.Separator,
                                  LormeMexAzureStorageProvider.SequenceSeparator);
                // Listing by this prefix returns only the data blobs of this file's guid.
                foreach (BlobProperties dataObject in _lormeMexProvider.BlobContainer.ListBlobs(prefix, false))
                {
                    // The last separator is used, so earlier occurrences in the name cannot be
                    // taken as the start of the sequence number.
                    int loc = dataObject.Name.LastIndexOf(LormeMexAzureStorageProvider.SequenceSeparator);
                    if (loc == -1)
                        throw new ProviderException(new Guid("{34A72DAB-5285-4649-A271-A215ECC996DE}"),
                                                    string.Format("Unable to find the squence number in: {0}", dataObject.Name));
                    // The sequence is the text after the last SequenceSeparator. int.Parse throws
                    // if it is not a number.
                    int sequence = int.Parse(dataObject.Name.Substring(loc + 1));
                    // Each blob becomes a data object bound to this file and its folder,
                    // identified by the parsed sequence.
                    results.Add(new AzureDataObject(_lormeMexProvider, _folder, this, sequence));
                }
                // Sorting uses AzureDataObject's own comparison, so the result does not depend on
                // the order ListBlobs returns.
                results.Sort();
                return results.ToArray();
            }
        }

        internal AzureReadStream BeginRead()
        {
            // The stream is started on this file before it is returned, so the caller receives a
            // stream that has already begun.
            var stream = new AzureReadStream();
            stream.BeginRead(_lormeMexProvider, this);
            return stream;
        }

        /// <summary>
        /// Stores the first count bytes of bytes as data blob number sequence, records count in the
        /// blob's compressedSize metadata, and adds count to the file's CompressedFileSize.
        /// </summary>
        internal void WriteDataObject(byte[] bytes, long count, int sequence)
        {
            var nameValueCollection = new NameValueCollection(1);
            nameValueCollection.Add("compressedSize", count.ToString());

            BlobProperties blobProperties = new BlobProperties(LormeMexAzureStorageProvider.DataKey(Guid, sequence));
            blobProperties.Metadata = nameValueCollection;

            byte[] writeBytes = null;
            // The buffer is reused when it is exactly full; otherwise its prefix is copied, e.g. a
            // 65536-byte buffer with count 1200 yields a 1200-byte array.
            if (count == bytes.Length)
                writeBytes = bytes;
            else
            {
                writeBytes = new byte[count];
                Array.Copy(bytes, writeBytes, count);
            }

            _lormeMexProvider.BlobContainer.CreateBlob(blobProperties, new BlobContents(writeBytes), false);
            // The running total grows by count for each blob, e.g. 5000 plus 1200 gives 6200, and
            // Save persists it on every write.
            _fileObject.CompressedFileSize += count;
            Save();
        }

        internal void Save()
        {
            _fileObject.Save();
        }

        /// <summary>
        /// Deletes every data blob, resets both sizes to zero and sets the lock, all persisted by
        /// one Save. The file then reads as not existing until Unlock.
        /// </summary>
        internal void TruncateAndLock()
        {
            // DataObjects is evaluated once here, so all the blobs are listed before any of them
            // is deleted.
            foreach(AzureDataObject dataObject in DataObjects)
            {
                _lormeMexProvider.BlobContainer.DeleteBlob(dataObject.Key);
            }
            _fileObject.FileSize = 0;
            _fileObject.CompressedFileSize = 0;
            _fileObject.Lock();
            Save();
        }

        /// <summary>
        /// True when the stored blob's modification time differs from the one held by the file
        /// object.
        /// </summary>
        internal bool HasChanged
        {
            get { return _fileObject.HasChanged; }
        }

        #endregion
        #region Member Variables

        private AzureFileObject _fileObject;
        private LormeMexAzureStorageProvider _lormeMexProvider;
        private AzureFolder _folder;

        #endregion Member Variables
    }
}
