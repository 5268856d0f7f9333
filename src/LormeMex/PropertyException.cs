/*
 * Exception for a file or folder property error, tagged with its own HResult through the static
 * ErrorCode.
 */
namespace LormeMex
{
	using System;
	using System.Runtime.InteropServices;
	using System.Security;
	using System.Runtime.Serialization;
	using System.Security.Permissions;

	/// <summary>
	/// <para>Exception for when we want to throw an property of a file or folder</para>
	/// </summary>
	[Serializable, ComVisible(true)]
	public class PropertyException : Exception
	{
		#region Exceptions

		public PropertyException()
		{
			HResult = ErrorCode;
		}

		public PropertyException(string message) : base(message)
		{
			HResult = ErrorCode;
		}

		/// <summary>
		/// Unlike the two constructors above, this one and the serialization one leave HResult as
		/// the base Exception sets it.
		/// </summary>
		public PropertyException(string message, Exception innerException)
			: base(message, innerException)
		{
		}

		protected PropertyException(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}

		#endregion Exceptions

		#region Properties

		public static int ErrorCode
		{
			// unchecked is needed because the literal exceeds int.MaxValue; the cast yields a
			// negative int.
			get { return unchecked((int)0x80131597); }
		}

		#endregion Properties
	}
}
