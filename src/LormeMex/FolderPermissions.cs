/*
 * Defines folder access rights as bit flags, each a distinct power of two. Values 4 and 64 through
 * 2048 carry the same names as in FilePermissions, while bits 1, 2, 16 and 32 are folder-specific.
 */
namespace LormeMex
{
	using System;
	using System.Runtime.InteropServices;

	/// <summary>
	/// <para>Defines the access rights of a <see cref="ILormeMexPermissions.FolderGetPermission"/></para>
	/// </summary>
	[ComVisible(true)]
	[Flags]
	public enum FolderPermissions
	{
		None                     = 0,
		TraverseFolder           = 1,
		ListFolder               = 2,
		ReadAttributes           = 4,
		ReadExtendedAttributes   = 8,
		CreateFiles              = 16,
		CreateFolders            = 32,
		WriteAttributes          = 64,
		WriteExtendedAttributes  = 128,
		Delete                   = 256,
		ReadPermissions          = 512,
		ChangePermissions        = 1024,
		TakeOwnership            = 2048,
		/// <summary>
		/// This bit lies past the file rights; TakeOwnership|DeleteSubfoldersFiles gives 6144.
		/// </summary>
		DeleteSubfoldersFiles    = 4096
	}
}
