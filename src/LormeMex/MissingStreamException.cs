/*
 * Signals that a GUID names no known stream. It derives from ProviderException, so the GUID-based
 * constructors yield messages of the form "{context}: Unable To Find Stream with GUID of: id"
 * under one fixed context GUID.
 */
namespace LormeMex
{
	using System;
	using System.Globalization;
	using System.Runtime.InteropServices;
	using System.Runtime.Serialization;
	using System.Security;
	using System.Security.Permissions;

	/// <summary>
	/// <para>The specified GUID was not recognized as a valid stream.</para>
	/// </summary>
	[Serializable, ComVisible(true)]
	public class MissingStreamException : ProviderException
	{
		#region Exceptions

		/// <summary>
		/// With no argument, the reported stream id is Guid.Empty.
		/// </summary>
		public MissingStreamException()
			: base(new Guid("{45D7CF42-14F9-4989-B3CF-2CE0E53633D9}"),
			String.Format(System.Globalization.CultureInfo.CurrentCulture, "Unable To Find Stream with GUID of: {0}", Guid.Empty.ToString()))
		{
		}

		/// <summary>
		/// This constructor and the next pass the message through unchanged, without the context
		/// GUID prefix.
		/// </summary>
		public MissingStreamException(string message)
			: base(message)
		{
		}

		public MissingStreamException(string message, Exception innerException)
			: base(message, innerException)
		{
		}

		protected MissingStreamException(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}

		/// <summary>
		/// Pass the unrecognised stream id; it appears in its default hyphenated form after the
		/// fixed context GUID.
		/// </summary>
		public MissingStreamException(Guid stream)
			: base(new Guid("{45D7CF42-14F9-4989-B3CF-2CE0E53633D9}"),
			String.Format(System.Globalization.CultureInfo.CurrentCulture, "Unable To Find Stream with GUID of: {0}", stream.ToString()))
		{
		}


		#endregion Exceptions
	}
}
