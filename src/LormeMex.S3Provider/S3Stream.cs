using System;
using System.IO;
using LormeMex.Configuration;

namespace LormeMex.S3Provider
{
    /// <summary>
    /// Create a virtual stream into the S3 file
    /// </summary>
    internal class S3Stream
    {
        /// <summary>
        /// Position and length are held locally. Writes copy the length into File.FileSize and save
        /// the file.
        /// </summary>
        long _position;
        long _length;

        /// <summary>
        /// The LormeMexS3Provider for this S3Stream
        /// </summary>
        internal LormeMexS3Provider LormeMexS3Provider { get; private set; }

        /// <summary>
        /// The FileMode related to this stream
        /// </summary>
        internal FileMode FileMode { get; private set; }

        /// <summary>
        /// The FileAccess related to this stream
        /// </summary>
        internal FileAccess FileAccess { get; private set; }

        /// <summary>
        /// The FileShare related to this stream
        /// </summary>
        internal FileShare FileShare { get; private set; }

        /// <summary>
        /// The buffer size related to this stream
        /// </summary>
        internal int BufferSize { get; private set; }

        /// <summary>
        /// The FileOptions related to this stream
        /// </summary>
        internal FileOptions FileOptions { get; private set; }

        /// <summary>
        /// The S3File related to this stream
        /// </summary>
        internal S3File File { get; private set; }

        /// <summary>
        /// The S3Folder related to this stream
        /// </summary>
        internal S3Folder Folder { get; private set; }

        /// <summary>
        /// A GUID that uniquely identifies us
        /// </summary>
        internal Guid Guid { get; private set; }

        object _lock = new object();

        /// <summary>
        /// Initializes a new instance of the S3Stream class with the specified
        /// Folder, S3File and FileMode.
        /// </summary>
        /// <param name="lormeMexS3Provider">The LormeMexS3Provider</param>
        /// <param name="s3Folder">The S3Folder</param>
        /// <param name="s3File">The S3File to open</param>
        /// <param name="fileMode">The FileMode to use</param>
        /// <param name="fileAccess">The FileAccess to use</param>
        /// <param name="fileShare">The FileShare to use</param>
        /// <param name="bufferSize">The BufferSize to use</param>
        /// <param name="fileOptions">The FileOptions</param>
        internal S3Stream(
            LormeMexS3Provider lormeMexS3Provider,
            S3Folder s3Folder,
            S3File s3File,
            FileMode fileMode,
            FileAccess fileAccess,
            FileShare fileShare,
            int bufferSize,
            FileOptions fileOptions)
        {
            this.LormeMexS3Provider = lormeMexS3Provider;
            this.Folder = s3Folder;
            this.File = s3File;
            // The stream starts with the stored file size and at position 0.
            _length = s3File.FileSize;
            this.FileMode = fileMode;
            this.FileAccess = fileAccess;
            this.FileShare = fileShare;
            this.BufferSize = bufferSize;
            this.FileOptions = fileOptions;
            this.Guid = Guid.NewGuid();
        }

        /// <summary>
        /// Gets the current position
        /// </summary>
        internal long Position
        {
            get
            {
                return _position;
            }
            set
            {
                // Any non-negative position is allowed, including one past Length; Read then
                // returns no bytes.
                if (value < 0)
                    throw new ArgumentOutOfRangeException();
                _position = value;
            }
        }

        /// <summary>
        /// Gets the current length
        /// </summary>
        internal long Length
        {
            get
            {
                return _length;
            }
            // Growing fills the gap from the old end with zeros and restores the caller's
            // position. Shrinking goes to Truncate, and an equal value does nothing.
            set
            {
                if (value > Length)
                {
                    long position = Position;
                    Position = Length;
                    WriteZeros(value - Length);
                    Position = position;
                }
                else
                    Truncate(value);
            }
        }

        /// <summary>
        /// Close the stream
        /// </summary>
        internal void Close()
        {
            // The strem is closed, unlock the file so it can bew opened again.
            this.File.Unlock();
            // Order used on close: unlock the file, add it to its folder, save the file, then save
            // the folder.
            this.File.Folder.AddFile(this.File);
            this.File.Save();
            this.File.Folder.Save();
        }

        /// <summary>
        /// Seek to position
        /// </summary>
        /// <param name="position">A long value representing the position</param>
        /// <returns>The current position of the Stream as a long value</returns>
        internal long Seek(long position)
        {
            // Seeking past the end extends the file. For example, with Length 100, Seek(150)
            // zero-fills bytes 100 to 149 and leaves Position and Length at 150.
            if ((position <= Length))
                Position = position;
            else
            {
                Position = Length;
                WriteZeros(position - Length);
            }
            return Position;
        }

        /// <summary>
        /// Read a byte[] from the Stream
        /// </summary>
        /// <param name="count"></param>
        /// <returns></returns>
        internal byte[] Read(long count)
        {
            // A position equal to Length passes this check, and ReadBytes is asked for 0 bytes.
            if (Position > Length)
                return new byte[] { };
            // Only read the remained of the file
            count = Math.Min(Length - Position, count);
            byte[] bytes = LormeMexS3Provider.ReadBytes(File, _position, count);
            // Advances by the bytes actually returned, which may be fewer than requested.
            _position += bytes.Length;
            return bytes;
        }

        /// <summary>
        /// Write a series of zeros at the current position
        /// </summary>
        /// <param name="count"></param>
        internal void WriteZeros(long count)
        {
            lock (_lock)
            {
                long startPosition = _position;
                long endPosition = _position + count;
                // Example with BlockSize 4096, position 5000 and count 10000: endPosition is 15000
                // and blocks 1 to 3 are visited. They take 3192, 4096 and 2712 bytes. If
                // endPosition lands exactly on a block boundary, the last iteration copies 0 bytes
                // but still writes that block.
                int startBlock = (int)(startPosition / File.BlockSize);
                int endBlock = ((int)(endPosition / File.BlockSize)) + 1; // Add one for maybe block, block exist verification will ensure we're not too greedy
                // Only the first block starts mid-block; later blocks start at 0.
                int startBlockPosition = (int)(Position - (startBlock * File.BlockSize));

                for (int currentBlock = startBlock; currentBlock < endBlock; currentBlock++)
                {
                    // get block
                    byte[] bytes = null;
                    // An existing block is read first so bytes outside the range are kept. A
                    // missing block starts as a zero-filled block.
                    if (LormeMexS3Provider.BlockExists(File, currentBlock))
                        bytes = LormeMexS3Provider.ReadBlock(File, currentBlock); // read a specific block...
                    else // the first or last block beyond current length
                        bytes = new byte[File.BlockSize];
                    // handle the last Block
                    int copyCount = File.BlockSize - startBlockPosition;
                    // Shortens the copy for the final block. The cast to int is guarded.
                    if (_position + copyCount > endPosition)
                    {
                        if (endPosition - _position > int.MaxValue)
                            throw new ProviderException(new Guid("B30F2233-2587-4125-A3CD-BE15223430D7"), "Internal Error Calculating Block Size");
                        copyCount = (int)(endPosition - _position);
                    }
                    for (int i = startBlockPosition; i < startBlockPosition + copyCount; i++)
                        bytes[i] = 0;
                    _position += copyCount;
                    // write a specific block...
                    LormeMexS3Provider.WriteBlock(File, currentBlock, bytes);
                    startBlockPosition = 0;
                }
                // Update size
                if (endPosition > _length)
                {
                    _length = endPosition;
                    File.FileSize = endPosition;
                }
                File.Save();
            }
        }

        internal void Write(byte[] bytes, int count)
        {
            lock (_lock)
            {
                // Only the first count bytes of the buffer are written.
                if (count > bytes.Length)
                    throw new ArgumentException(string.Format("bytes must have at least the length of count"), "bytes");
                long startPosition = _position;
                long endPosition = _position + count; // Int64
                int startBlock = (int)(startPosition / File.BlockSize);
                int endBlock = ((int)(endPosition / File.BlockSize)) + 1; // Add one for maybe block, block exist verification will ensure we're not too greedy
                int startBlockPosition = (int)(_position - (startBlock * File.BlockSize));

                for (int currentBlock = startBlock; currentBlock < endBlock; currentBlock++)
                {
                    // get block
                    byte[] block = null;
                    if (LormeMexS3Provider.BlockExists(File, currentBlock))
                        block = LormeMexS3Provider.ReadBlock(File, currentBlock);
                    else // the first or last block beyond current length
                        block = new byte[File.BlockSize];
                    // handle the last Block
                    int copyCount = File.BlockSize - startBlockPosition;
                    if (_position + copyCount > endPosition)
                    {
                        if (endPosition - _position > int.MaxValue)
                            throw new ProviderException(new Guid("B30F2233-2587-4125-A3CD-BE15223430D7"), "Internal Error Calculating Block Size");
                        copyCount = (int)(endPosition - Position);
                    }
                    // The source offset is the number of bytes already written in this call.
                    Array.Copy(bytes, (int)(_position - startPosition), block, startBlockPosition, copyCount);
                    _position += copyCount;
                    // write block
                    LormeMexS3Provider.WriteBlock(File, currentBlock, block);
                    startBlockPosition = 0;
                }
                // Update size
                if (endPosition > _length)
                {
                    _length = endPosition;
                    File.FileSize = endPosition;
                }
                File.Save();
            }
        }

        /// <summary>
        /// Truncates at the specified length. However it is not possible to
        /// make a file bigger then it currently is using the truncate method.
        /// </summary>
        /// <param name="length">Length to truncate to</param>
        internal void Truncate(long length)
        {
            // Truncate cannot grow a file, and an equal length returns before any block is
            // touched.
            if (length > this.Length)
                throw new System.InvalidOperationException(string.Format("Current Length is {0} unable to truncate to {1}.", this.Length, length));
            else if (length == this.Length)
                return; // nothing to do
            int startBlock = (int)(length / File.BlockSize);
            int endBlock = ((int)(this.Length / File.BlockSize)) + 1; // Add one for maybe block, block exist verification will ensure we're not too greedy
            // We'll need to Write Zeros here so long as this is not at the end of a block
            if (LormeMexS3Provider.BlockExists(File, startBlock))
            {
                byte[] zeroBytes = LormeMexS3Provider.ReadBlock(File, startBlock);
                int zeroIndex = (int)(length - (startBlock * File.BlockSize));
                for (int count = File.BlockSize; zeroIndex < count; zeroIndex++)
                    zeroBytes[zeroIndex] = 0;
                LormeMexS3Provider.WriteBlock(File, startBlock, zeroBytes);
            }
            // Deletes the blocks after that one. Going from 20000 to 5000 deletes blocks 2 to 4.
            for (int currentBlock = startBlock + 1; currentBlock < endBlock; currentBlock++)
                LormeMexS3Provider.DeleteBlock(File, currentBlock);
            // Position is not changed and may now lie past Length. FileSize is not saved here; a
            // later save, such as in Close, persists it.
            _length = length;
            File.FileSize = length;
        }
    }
}
