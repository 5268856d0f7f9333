namespace LormeMex
{
	using System;
	using System.Runtime.InteropServices;

	/// <summary>
	/// <para>Provides a means by which files can be modified without
	/// needing to know if read access is available.</para>
	/// </summary>
	/// <remarks>
	/// <para>All methods on this interface are optional.</para>
	/// </remarks>
	[ComVisible(true)]
	[Guid("CCF30C96-A681-4120-BD35-55256EB5A1A2")]
	[InterfaceType(ComInterfaceType.InterfaceIsDual)]
	public interface ILormeMexModify
	{
		void RenameFile(Guid file, String newName);

		void RenameFolder(Guid folder, String newName);

		/// <summary>
		/// Only creation returns an identifier. The renames take an existing one and return
		/// nothing.
		/// </summary>
		Guid CreateFolder(Guid parent, String newName);
	}
}
