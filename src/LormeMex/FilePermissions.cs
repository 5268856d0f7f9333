/*
 * Defines file access rights as bit flags, each a distinct power of two, so one permission value
 * can combine several rights; for example ReadData|WriteData is 18.
 */
namespace LormeMex
{
	using System;
	using System.Runtime.InteropServices;

	/// <summary>
	/// <para>Defines the access rights of a <see cref="ILormeMexPermissions.FileGetPermission"/>.</para>
	/// </summary>
	[Flags]
	[ComVisible(true)]
	public enum FilePermissions
	{
		/// <summary>
		/// None is zero, so test a single right with a bitwise AND, not with equality.
		/// </summary>
		None                    = 0,
		ExecuteFile             = 1,
		ReadData                = 2,
		ReadAttributes          = 4,
		ReadExtendedAttributes  = 8,
		WriteData               = 16,
		AppendData              = 32,
		WriteAttributes         = 64,
		WriteExtendedAttributes = 128,
		Delete                  = 256,
		ReadPermissions         = 512,
		ChangePermissions       = 1024,
		TakeOwnership           = 2048
	}
}
