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
    [Guid("6DB517C1-E3DB-4c0b-AA07-05FCF41B4B72")]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface ILormeMexPermissions
    {
        /// <summary>
        /// <para>Returns the permissions granted to a
        /// given application specific credentials id against a folder.</para>
        /// </summary>
        /// <param name="sid">The application specified credentials.</param>
        /// <param name="folder">The GUID of the folder.</param>
        /// <returns>The granted permissions as <see cref="FolderPermissions"/> flags.</returns>
        uint FolderGetPermission(string sid, Guid folder);

        /// <summary>
        /// Returns a uint holding FilePermissions bits. The enum is int-based, so cast it, e.g.
        /// (FilePermissions)6 is ReadData | ReadAttributes. Bits above 2048 have no name.
        /// </summary>
        uint FileGetPermission(string sid, Guid file);
    }
}
