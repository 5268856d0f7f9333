/*
 * Holds blob content as a stream, a byte array, or both, converting between them on demand.
 */
using System.IO;

namespace LormeMex.AzureStorageProvider
{
    public class BlobContents
    {
        public BlobContents(Stream stream)
        {
            this.stream = stream;
        }

        public BlobContents(byte[] value)
        {
            this.bytes = value;
            this.stream = new MemoryStream(value, false);
        }

        public Stream AsStream
        {
            get { return stream; }
        }

        /// <summary>
        /// Returns the cached array, or reads the whole stream from position 0 into an array of its
        /// Length and caches it. With neither set, it returns null.
        /// </summary>
        public byte[] AsBytes()
        {
            if (bytes != null)
                return bytes;

            if (stream != null)
            {
                stream.Seek(0, SeekOrigin.Begin);
                bytes = new byte[stream.Length];

                int bytesRead = 0;
                int index = 0;
                do
                {
                    // Read may return fewer bytes than requested, so reading repeats until it
                    // returns 0.
                    bytesRead = stream.Read(bytes, index, bytes.Length - index);
                    index += bytesRead;
                } while (bytesRead > 0);
            }
            return bytes;
        }

        #region Member Variables

        private Stream stream;
        private byte[] bytes;

        #endregion Member Variables
    }
}
