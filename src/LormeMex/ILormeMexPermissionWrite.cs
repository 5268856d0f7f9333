namespace LormeMex
{
    using System;
    using System.Runtime.InteropServices;

    /// <summary>
    /// <para>Provides a virtual file system with a pluggable provider.</para>
    /// </summary>
    /// <remarks>
    /// <para>Each method described on this interface is optional.</para>
    /// </remarks>
    [ComVisible(true)]
    [Guid("5A4DF319-4ED7-468d-B0AC-10447C13B9BC")]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface ILormeMexPermissionWrite
    {
        /// <summary>
        /// Permissions are passed here as a Guid, not as the FolderPermissions or FilePermissions
        /// flags that the getters return. The sid comes first and the target last.
        /// </summary>
        void FolderGivePermission(string sid, Guid permission, Guid folder);

        void FileGivePermission(string sid, Guid permission, Guid file);

        void FolderRemovePermission(string sid, Guid permission, Guid folder);

        void FileRemovePermission(string sid, Guid permission, Guid file);
    }
}
