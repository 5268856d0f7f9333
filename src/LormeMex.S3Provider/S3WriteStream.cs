/*
 * Buffers bytes written for one S3File and sends them to the provider as numbered blocks of the
 * file's BlockSize. Commit sends the remainder as a last block, grows the file size, unlocks the
 * file and saves it with its folder. Write, Rollback and Commit share one lock. A stream finalized
 * without committing deletes the file through its folder.
 */
using System;
using System.IO;
using LormeMex;

namespace LormeMex.S3Provider
{
    class S3WriteStream
    {
        private S3File _file = null;
        private LormeMexS3Provider _lormeMexS3Provider;
        private Guid _guid = Guid.NewGuid();
        private bool _committed = false;
        private int _sequence = 0;
        private readonly object _lock = new object();
        private int _writtenBytes = 0;

        internal S3WriteStream(LormeMexS3Provider lormeMexS3Provider, S3File file)
        {
            _lormeMexS3Provider = lormeMexS3Provider;
            _file = file;
        }

        ~S3WriteStream()
        {
            if (!_committed)
            {
                Rollback();
            }
        }

        private MemoryStream _memoryStream = new MemoryStream();

        internal void Write(byte[] bytes, int count)
        {
            lock (_lock)
            {
                _memoryStream.Write(bytes, 0, count);

                // Strictly greater, so exactly BlockSize buffered bytes wait for the next write or
                // Commit. Example with BlockSize 4 and 10 bytes written: blocks 0 and 1 are sent
                // and 2 bytes stay buffered.
                while (_memoryStream.Position > _file.BlockSize)
                {
                    var block = new byte[_file.BlockSize];
                    _memoryStream.Position = 0;
                    _memoryStream.Read(block, 0, _file.BlockSize);
                    _lormeMexS3Provider.WriteBlock(_file, _sequence, block);
                    _writtenBytes = _writtenBytes + block.Length;
                    _sequence++;

                    var newMemoryStream = new MemoryStream();

                    // Reading the block left Position at BlockSize, so only the unsent tail is
                    // copied, and the new buffer's Position ends at the tail's length.
                    int nextByte = 0;
                    do
                    {
                        nextByte = _memoryStream.ReadByte();
                        if (nextByte != -1)
                        {
                            newMemoryStream.WriteByte((byte)nextByte);
                        }
                    } while (nextByte != -1);

                    _memoryStream = newMemoryStream;
                }
            }
        }

        internal void Rollback()
        {
            lock (_lock)
            {
                _file.Folder.Delete(_file);
                // Rolled back once: the finalizer must not delete it again.
                GC.SuppressFinalize(this);
            }
        }

        internal S3File Commit()
        {
            lock (_lock)
            {
                // Position equals the count of unsent bytes; the last block is written even when
                // it is empty.
                var amountRemaining = (int)_memoryStream.Position;
                var block = new byte[amountRemaining];
                _memoryStream.Position = 0;
                _memoryStream.Read(block, 0, amountRemaining);
                _lormeMexS3Provider.WriteBlock(_file, _sequence, block);
                _writtenBytes = _writtenBytes + block.Length;

                _file.FileSize = _file.FileSize + _writtenBytes;
                _file.Unlock();

                _file.Folder.AddFile(_file);
                _file.Save();
                _file.Folder.Save();
                // Set last, so if any save above throws, the finalizer still rolls the file back.
                _committed = true;
            }

            return _file;
        }

        internal Guid Guid
        {
            get { return _guid; }
        }
    }
}
