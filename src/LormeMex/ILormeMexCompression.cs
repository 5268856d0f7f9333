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
	Guid("6647637B-FF12-4070-AF0B-CE886E1E0C41"),
	InterfaceType(ComInterfaceType.InterfaceIsDual)]
	public interface ILormeMexCompression
	{
		/// <summary>
		/// Compression is queried per item but changed through separate Compress and Uncompress
		/// calls, not a bool setter.
		/// </summary>
		bool FolderGetCompressed(Guid folder);

		bool FileGetCompressed(Guid file);

		void FolderCompress(Guid folder);

		void FileCompress(Guid file);

		void FolderUncompress(Guid folder);

		void FileUncompress(Guid file);
	}
}
