namespace LormeMex
{
	using System;
	using System.Runtime.InteropServices;

	/// <summary>
	/// <para>Provides a virtual file system for an pluggable provider.</para>
	/// </summary>
	/// <remarks>
	/// <para>Each method described on this interface is mandatory.</para>
	/// </remarks>
	[ComVisible(true),
	Guid("03AD5D2D-2AFD-439f-8713-A4EC0705B4D9"),
	InterfaceType(ComInterfaceType.InterfaceIsDual)]
	public interface ILormeMex
	{
		/// <summary>
		/// <para>How much total space is available on the provider.</para>
		/// </summary>
		long ExtensionGetCapacity();

		/// <summary>
		/// <para>Initializes the provider.</para>
		/// </summary>
		/// <param name="extension">The extension GUID.</param>
		void ExtensionInitialize(Guid extension);

		/// <summary>
		/// A read-only property, exposed as a property getter on the dual interface.
		/// </summary>
		bool ExtensionConnect { get; }
		
		/// <summary>
		/// <para>Returns the root folders content.</para>
		/// </summary>
		/// <returns>Returns an array of folders to the root of the file system.</returns>
		Guid[] Folders(Guid folder);

		/// <summary>
		/// <para>Returns the root folders content.</para>
		/// </summary>
		/// <returns>Returns an array of files to the root of the file system.</returns>
		Guid[] Files(Guid folder);

		/// <summary>
		/// Finds a file object by path.
		/// </summary>
		/// <param name="folder">The containing folder.</param>
		/// <param name="fileName">The name of the file to find.</param>
		/// <returns>The file corresponding to the path, or empty guid if not found.</returns>
		Guid FindFile(Guid folder, string fileName);

		/// <summary>
		/// Finds a folder object by path.
		/// </summary>
		/// <param name="folder">The containing folder.</param>
		/// <param name="folderName">The name of the folder to find.</param>
		/// <returns>The folder corresponding to the path, or empty guid if not found.</returns>
		Guid FindFolder(Guid folder, string folderName);

		/// <summary>
		/// Looks up a name inside a folder, while FileExists tests an identifier already held.
		/// DoesFolderExist and FolderExists split the same way.
		/// </summary>
		bool DoesFileExist(Guid folder, string fileName);

		bool FileExists(Guid file);

		Guid FileGetParent(Guid file);

		Guid FolderGetParent(Guid folder);

		bool DoesFolderExist(Guid folder, string folderName);

		bool FolderExists(Guid folder);

		/// <summary>
		/// Sizes are 64-bit, so files beyond 2 GB are representable. FileGetSizeInStore is reported
		/// through a separate call from FileGetSize.
		/// </summary>
		long FileGetSize(Guid file);

		long FileGetSizeInStore(Guid file);

		string FileGetPath(Guid file);

		DateTime FileGetLastAccessedDate(Guid file);

		DateTime FileGetCreatedDate(Guid file);

		DateTime FileGetLastModifiedDate(Guid file);

		string FolderGetPath(Guid folder);

		DateTime FolderGetLastModifiedDate(Guid folder);

		DateTime FolderGetLastAccessedDate(Guid folder);

		DateTime FolderGetCreatedDate(Guid folder);

		/// <summary>
		/// Takes a folder identifier and returns nothing, so callers learn of changes only by
		/// listing again through Folders and Files.
		/// </summary>
		void FolderRefresh(Guid folder);
	}
}
