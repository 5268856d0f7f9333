/*
 * Declares a handle-based stream API. InitializeStream opens a named file in a folder using the
 * System.IO FileMode, FileAccess, FileShare and FileOptions enums and returns a GUID. Every other
 * member takes that GUID to act on the stream.
 */
namespace LormeMex
{
    using System;
    using System.Runtime.InteropServices;
    using System.IO;

    [ComVisible(true),
    Guid("6E969A16-2876-46C5-979F-D505BBCA8CA4"),
    InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface ILormeMexStream
    {
        Guid InitializeStream(Guid folder, String fileName, FileMode fileMode, FileAccess fileAccess, FileShare fileShare, int bufferSize, FileOptions fileOptions);

        void StreamWrite(Guid streamId, byte[] data, int count);

        byte[] StreamRead(Guid streamId, Int64 count);

        Int64 StreamSeek(Guid streamId, Int64 position);

        Int64 StreamGetPosition(Guid streamId);

        void StreamSetPosition(Guid streamId, Int64 position);

        Int64 StreamGetLength(Guid streamId);

        void StreamSetLength(Guid streamId, Int64 length);

        void StreamFlush(Guid streamId);

        void StreamClose(Guid streamId);
    }
}
