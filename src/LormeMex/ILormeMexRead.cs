namespace LormeMex
{
	using System;
	using System.Runtime.InteropServices;

	using System.Diagnostics.CodeAnalysis;

	/// <summary>
	/// <para>Provides a means by which files can be read without
	/// needing to know what type of operating file system is being used.</para>
	/// </summary>
	/// <remarks>
	/// <para>All methods on this interface are optional since some file systems
	/// will be write only.</para>
	/// </remarks>
	[ComVisible(true)]
	[Guid("FE5911C6-E490-4e36-8C17-B6E5A8DD178B")]
	[InterfaceType(ComInterfaceType.InterfaceIsDual)]
	public interface ILormeMexRead
	{
		/// <summary>
		/// <para>Prepares for the reading of the specified file.</para>
		/// </summary>
		/// <param name="file">The file to pepare for reading.</param>
		/// <returns>A stream identifier.</returns>
		Guid BeginRead(Guid file);

		/// <summary>
		/// <para>Reads from the specified stream.</para>
		/// </summary>
		/// <param name="stream">A stream identifier.</param>
		/// <param name="count">The number of bytes to read.</param>
		/// <returns>An array of bytes.</returns>
		[SuppressMessage("Microsoft.Interoperability", "CA1406:AvoidInt64ArgumentsForVB6Clients", Justification="Not Supporting VB6")]
		byte[] Read(Guid stream, Int64 count);

		/// <summary>
		/// <para>Finishes with the specified stream.</para>
		/// </summary>
		/// <param name="stream">A stream identifier to complete.</param>
		void EndRead(Guid stream);

		/// <summary>
		/// <para>Positions the file pointer to a given location.</para>
		/// </summary>
		/// <param name="stream">The stream to operate on.</param>
		/// <param name="position">The position of the file pointer.</param>
		[SuppressMessage("Microsoft.Interoperability", "CA1406:AvoidInt64ArgumentsForVB6Clients", Justification="Not Supporting VB6")]
		void Seek(Guid stream, Int64 position);

		/// <summary>
		/// <para>Returns the current position of the file pointer.</para>
		/// </summary>
		/// <param name="stream">The stream to retrieve the position of.</param>
		/// <returns>The current position of the file pointer.</returns>
		Int64 Position(Guid stream);
	}
}
