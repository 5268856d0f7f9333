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
	Guid("F32FEC98-DCB7-41a9-A4A4-4F33F1C601F6"),
	InterfaceType(ComInterfaceType.InterfaceIsDual)]
	public interface ILormeMexDelete
	{
		/// <summary>
		/// Files and folders are deleted through separate calls, each keyed by identifier only.
		/// </summary>
		void DeleteFile(Guid file);

		void DeleteFolder(Guid folder);
	}
}
