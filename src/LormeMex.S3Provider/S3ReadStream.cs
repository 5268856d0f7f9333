/*
 * Keeps a read cursor over one S3File. BeginRead binds the provider and file and issues a new GUID
 * handle. Read fetches bytes from the provider at the cursor and moves it on, and Seek sets the
 * cursor with no range check.
 */
using System;

namespace LormeMex.S3Provider
{
    class S3ReadStream
    {
        private Guid _guid = Guid.Empty;
        private LormeMexS3Provider _lormeMexS3Provider;
        private S3File _file;
        private long _position = 0;

        internal Guid BeginRead(LormeMexS3Provider lormeMexS3Provider, S3File file)
        {
           _lormeMexS3Provider = lormeMexS3Provider;
            _guid = Guid.NewGuid();
            _file = file;
            return _guid;
        }

        internal long Position
        {
            get { return _position; }
        }

        internal S3File File
        {
            get { return _file; }
        }

        internal void Seek(long position)
        {
            _position = position;
        }

        internal byte[] Read(long count)
        {
            var bytes = _lormeMexS3Provider.ReadBytes(_file, _position, count);
            // Advances by bytes.Length rather than count, so a short read moves the cursor only as
            // far as data came back.
            _position = _position + bytes.Length;

            return bytes ;
        }

        internal void EndRead()
        {
        }

        internal Guid Guid
        {
            get { return _guid; }
        }
    }
}
