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
	[ComVisible(true)]
	public interface ILormeMexRestrictions
	{
		bool FolderCanCreate(Guid folder);

		/// <summary>
		/// Takes the folder the file would be created in, not a file identifier.
		/// </summary>
		bool FileCanCreate(Guid folder);

		/// <summary>
		/// A single 64-bit limit for the provider, not a per-folder or per-file value.
		/// </summary>
		Int64 FileMaximumSize { get; }

		bool FolderCanRename(Guid folder);

		bool FileCanRename(Guid file);
	}
}
