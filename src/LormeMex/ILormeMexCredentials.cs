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
	Guid("7CBB5B0E-B570-4b56-83BD-DBABFCAE34F2"),
	InterfaceType(ComInterfaceType.InterfaceIsDual)]
	public interface ILormeMexCredentials
	{
		/// <summary>
		/// <para>Initializes the provider with credentials.</para>
		/// </summary>
		/// <param name="extension">The extension GUID.</param>
		/// <remarks>Only available with ILormeMexCredentials interface</remarks>
		void CredentialsInitialize(Guid extension);
	}
}
