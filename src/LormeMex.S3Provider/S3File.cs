/*
 * Presents one stored file as a set of properties over a shared S3FileObject record, which holds
 * the file's metadata, while the block contents are reached through the provider. Each property
 * setter changes the record and calls Save straight away, so each change is written as it is made
 * rather than batched. Block listing, deletion and reading go through LormeMexS3Provider and are
 * keyed by the file's Guid. The parent folder is looked up by its id on each access.
 */
using System.Security.Cryptography;  
using System; 
using System.Collections.Generic;
using System.IO;

namespace LormeMex.S3Provider
{
    /// <summary>
    /// Common base giving each stored item a Guid identity.
    /// </summary>
    internal abstract class S3Item
    {
        internal abstract Guid Guid { get; }
    }

    internal class S3File : S3Item
    {
        /// <summary>
        /// Gets the registered instance for this guid from S3FileObject.New, so two S3File wrappers
        /// over the same id share one record and its unsaved changes.
        /// </summary>
        internal S3File(LormeMexS3Provider lormeMexS3Provider, Guid folderId, Guid guid) { _folderId = folderId; _lormeMexS3Provider = lormeMexS3Provider; _fileObject = S3FileObject.New(_lormeMexS3Provider, folderId, guid); }
        /// <summary>
        /// The parent id is taken from the record's Folder, which resolves the folder through the
        /// provider.
        /// </summary>
        internal S3File(LormeMexS3Provider lormeMexS3Provider, S3FileObject fileObject) { _lormeMexS3Provider = lormeMexS3Provider; _fileObject = fileObject; _folderId = fileObject.Folder.Guid; }

        S3FileObject _fileObject;
        LormeMexS3Provider _lormeMexS3Provider;
        Guid _folderId;
        /// <summary>
        /// Fetched again from the stored id on each access; nothing is cached here.
        /// </summary>
        internal S3Folder Folder { get { return S3Folder.Fetch(_folderId); } }
        internal bool Exists
        {
            get
            {
                try
                {
                    // A locked file counts as absent. So does any failure while loading or parsing
                    // the lock entry, including a record that has no lock entry at all.
                    return !_fileObject.IsLocked;
                }
                catch { return false; }
            }
        }
        internal bool IsLocked { get { return _fileObject.IsLocked; } }

        internal string FileName { get { return _fileObject.FileName; } }
        /// <summary>
        /// For example, a folder Path of \Docs and a name of a.txt give \Docs\a.txt.
        /// </summary>
        internal string FilePath { get { return string.Format(@"{0}\{1}", Folder.Path, _fileObject.FileName); } }
        /// <summary>
        /// Each setter writes the record immediately. Save skips the write only when nothing was
        /// marked dirty.
        /// </summary>
        internal long FileSize { get { return _fileObject.FileSize; } set { _fileObject.FileSize = value; Save(); } }
        internal int BlockSize { get { return _fileObject.BlockSize; } set { _fileObject.BlockSize = value; Save(); } }
        internal bool ReadOnly { get { return _fileObject.ReadOnly; } set { _fileObject.ReadOnly = value; Save(); } }
        internal bool Compressed { get { return _fileObject.Compressed; } set { _fileObject.Compressed = value; Save(); } }
        internal bool Archived { get { return _fileObject.Archived; } set { _fileObject.Archived = value; Save(); } }
        internal bool SystemAttribute { get { return _fileObject.SystemAttribute; } set { _fileObject.SystemAttribute = value; Save(); } }
        internal bool Hidden { get { return _fileObject.Hidden; } set { _fileObject.Hidden = value; Save(); } }
        internal DateTime LastModified { get { return _fileObject.LastModified; } }

        internal DateTime CreatedDate { get { return _fileObject.CreatedDate; } set { _fileObject.CreatedDate = value; Save(); } }
        internal DateTime LastAccessedDate { get { return _fileObject.LastAccessedDate; } set { _fileObject.LastAccessedDate = value; Save(); } }
        internal long CompressedFileSize { get { return _fileObject.CompressedFileSize; } set { _fileObject.CompressedFileSize = value; Save(); } }

        internal override Guid Guid { get { return _fileObject.Guid; } }
        internal void Unlock() { _fileObject.Unlock(); Save(); }

        internal string Key { get { return _fileObject.Key; } }

        internal void Rename(string fileName) { _fileObject.Rename(fileName); Save(); }
        /// <summary>
        /// No Save here, because S3FileObject.Move itself puts the record under the new key and
        /// deletes the old one.
        /// </summary>
        internal void Move(S3Folder folder) { _fileObject.Move(folder); }
        internal IEnumerable<int> BlockSequences()
        {
            // Block numbers come from the provider, looked up by this file's Guid.
            return _lormeMexS3Provider.FindFileSequences(Guid);
        }

        internal S3ReadStream BeginRead()
        {
            S3ReadStream readStream = new S3ReadStream();
            readStream.BeginRead(_lormeMexS3Provider, this);
            return readStream;
        }
        internal void Save()
        {
            _fileObject.Save();
        }

        /// <summary>
        /// Deletes every stored block first, then zeroes both sizes and sets the lock entry before
        /// a single Save. The record ends up locked with no data, so Exists reports false until
        /// Unlock is called.
        /// </summary>
        internal void TruncateAndLock()
        {
            foreach (int i in BlockSequences())
                _lormeMexS3Provider.DeleteBlock(this, i);
            _fileObject.FileSize = 0;
            _fileObject.CompressedFileSize = 0;
            _fileObject.Lock();
            Save();
        }
        internal bool HasChanged { get { return _fileObject.HasChanged; } }
    }
}
