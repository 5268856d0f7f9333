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
	Guid("4F93B40A-80A4-4e61-AF7C-1B3866C2E99E"),
	InterfaceType(ComInterfaceType.InterfaceIsDual)]
	public interface ILormeMexEncryption
	{
		bool FolderGetEncrypted(Guid folder);

		bool FileGetEncrypted(Guid file);

		/// <summary>
		/// User identity and key are both opaque byte arrays. SetKey returns a byte array as well
		/// as taking one.
		/// </summary>
		byte[] GetKey(byte[] user);

		byte[] SetKey(byte[] user, byte[] key);
	}
}
