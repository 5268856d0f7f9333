/*
 * Declares optional attribute flags for files and folders addressed by GUID. Each flag has a
 * getter returning bool and a setter taking the new bool. Files have read-only, system, archived
 * and hidden pairs. Folders have hidden, system and archived pairs but no read-only member.
 */
namespace LormeMex
{
    using System;
    using System.Runtime.InteropServices;

    /// <summary>
    /// <para>Provides a virtual file system for an pluggable provider.</para>
    /// </summary>
    /// <remarks>
    /// <para>Each method described on this interface is optional.</para>
    /// </remarks>
    [ComVisible(true),
    Guid("1DB72A83-8BFE-4abd-9DA0-09026EF5B7EC"),
    InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface ILormeMexAttributes
    {
        bool FileGetReadOnly(Guid file);

        bool FileGetSystem(Guid file);

        bool FileGetArchived(Guid file);

        bool FileGetHidden(Guid file);

        void FileSetHidden(Guid file, bool hide);

        void FileSetArchived(Guid file, bool archive);

        void FileSetReadOnly(Guid file, bool value);

        void FileSetSystem(Guid file, bool system);

        bool FolderGetHidden(Guid folder);

        bool FolderGetSystem(Guid folder);

        bool FolderGetArchived(Guid folder);

        void FolderSetHidden(Guid folder, bool hide);

        void FolderSetArchived(Guid folder, bool archive);

        void FolderSetSystem(Guid folder, bool system);
    }
}
