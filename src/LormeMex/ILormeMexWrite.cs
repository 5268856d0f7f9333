namespace LormeMex
{
    using System;
    using System.Runtime.InteropServices;

    /// <summary>
    /// A write runs BeginWrite, then any number of Write calls on the returned stream Guid, then
    /// CommitWrite or RollbackWrite. Write sends only the first count bytes of data. CommitWrite
    /// returns the stored file's identifier, a different Guid from the stream's.
    /// </summary>
    [ComVisible(true)]
    [Guid("1D351E56-3F23-4cbe-A337-1767365B80E7")]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface ILormeMexWrite
    {
        /// <summary>
        /// <para>Prepares to Write a new file.</para>
        /// </summary>
        /// <param name="fileName">The file name.</param>
        /// <returns>A stream identifier.</returns>
        Guid BeginWrite(Guid folder, string fileName);

        /// <summary>
        /// <para>Writes data to the specified stream.</para>
        /// </summary>
        /// <param name="stream">A stream identifier.</param>
        /// <param name="data">A byte array to write.</param>
        /// <param name="count">The number of bytes from the buffer to write.</param>
        void Write(Guid stream, byte[] data, int count);

        /// <summary>
        /// <para>Commits the stored data to the object store.</para>
        /// </summary>
        /// <param name="stream">A stream identifier.</param>
        /// <returns>A GUID identifying the file in the store.</returns>
        Guid CommitWrite(Guid stream);

        /// <summary>
        ///  <para>Cancels writing the stored data.</para>
        /// </summary>
        /// <param name="stream"></param>
        void RollbackWrite(Guid stream);
    }
}
