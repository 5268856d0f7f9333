/*
 * Signals that a registered provider does not support the requested GUID. Only the GUID-taking
 * constructor tags the exception with its own HResult.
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
	/// <para>The provider was registered but the specified GUID is not supported by the provider</para>
	/// </summary>
	[Serializable, ComVisible(true)]
	public class GuidNotFoundException : Exception
	{
		#region Exceptions

		public GuidNotFoundException()
		{
		}

		public GuidNotFoundException(string message)
			: base(message)
		{
		}

		public GuidNotFoundException(string message, Exception innerException)
			: base(message, innerException)
		{
		}

		protected GuidNotFoundException(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}

		#endregion Exceptions

		/// <summary>
		/// Builds the message as "{guid}: message". The doubled braces print literal braces around
		/// the GUID's default hyphenated form.
		/// </summary>
		public GuidNotFoundException(Guid guid, string message)
			: base(String.Format(System.Globalization.CultureInfo.CurrentCulture, "{{{0}}}: {1}", guid.ToString(), message))
		{
			// The four standard constructors above leave HResult as the base Exception sets it.
			HResult = ErrorCode;
		}

		#region Properties

		public static int ErrorCode
		{
			// unchecked is needed because the literal exceeds int.MaxValue; the cast yields a
			// negative int.
			get { return unchecked((int)0x80131596); }
		}

		#endregion Properties
	}
}
