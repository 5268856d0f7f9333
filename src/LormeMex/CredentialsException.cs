namespace LormeMex
{
	using System;
	using System.Runtime.InteropServices;
	using System.Security;
	using System.Runtime.Serialization;
	using System.Security.Permissions;

	/// <summary>
	/// <para>The credentials were not correct to access root object in provider</para>
	/// <para>This exception was thrown from <see cref="ILormeMexCredentials.CredentialsInitialize"/></para>
	/// </summary>
	/// <remarks>Not obligatory to implement ILormeMexCredentials</remarks>
	[Serializable, ComVisible(true)]
	public class CredentialsException : Exception
	{
		#region Exceptions

		/// <summary>
		/// Only this and the message constructor assign ErrorCode. The inner-exception and
		/// serialization constructors keep the HResult that base construction gives.
		/// </summary>
		public CredentialsException() { HResult = ErrorCode; }

		public CredentialsException(string message) : base(message) { HResult = ErrorCode; }

		public CredentialsException(string message, Exception innerException)
			: base(message, innerException)
		{
		}

		protected CredentialsException(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}

		#endregion Exceptions

		#region Properties

		/// <summary>
		/// Static, so an HRESULT coming back over COM can be matched without an instance.
		/// </summary>
		public static int ErrorCode
		{
			get { return unchecked((int)0x80131598); }
		}

		#endregion Properties
	}
}
