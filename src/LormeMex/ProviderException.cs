namespace LormeMex
{
	using System;
	using System.Globalization;
	using System.Runtime.InteropServices;
	using System.Runtime.Serialization;
	using System.Security;
	using System.Security.Permissions;

	/// <summary>
	/// <para>Thrown when an error has occurred in a provider.</para>
	/// </summary>
	/// <remarks>
	/// <para>In addition to a message, this exception holds a <see cref="Guid"/>.
	/// Components may use the GUIDs, when they are non-empty, to give a 
	/// unique context for the exception.</para>
	/// <para>It's usually best to create a new Guid for each new context 
	/// used in the system; the recommended way to obtain an HRESULT for
	/// a "new" <c>ProviderException</c> is to use the <c>guidgen.exe</c> tool to 
	/// create a new (Guid,HRESULT) pair to add to the table for this
	/// class.</para>
	/// <para>One exception may wrap another to provide more context in the
	/// function.</para>
	/// </remarks>
	[Serializable, ComVisible(true)]
	public class ProviderException : Exception
	{
		#region Exceptions

		public ProviderException()
		{
			// Every constructor copies ErrorCode into HResult, so a COM caller sees this code as
			// the failing HRESULT. Subclasses get their override here, read before their own
			// constructor body runs, so an override must not depend on instance fields.
			HResult = ErrorCode;
		}

		public ProviderException(string message) : base(message)
		{
			HResult = ErrorCode;
		}

		public ProviderException(string message, Exception innerException) : base(
										message, innerException)
		{
			HResult = ErrorCode;
		}

		protected ProviderException(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
			HResult = ErrorCode;
		}

		/// <summary>
		/// The message is prefixed with the GUID in braces, giving "{xxxxxxxx-...}: text".
		/// Guid.ToString() adds no braces, hence the escaped "{{{0}}}".
		/// </summary>
		public ProviderException(Guid error, String message) :
			base(String.Format(System.Globalization.CultureInfo.CurrentCulture, "{{{0}}}: {1}", error.ToString(), message))
		{
			HResult = ErrorCode;
		}

		public ProviderException(Guid error, String message, Exception innerException) :
			base(String.Format(System.Globalization.CultureInfo.CurrentCulture, "{{{0}}}: {1}", error.ToString(), message), innerException)
		{
			HResult = ErrorCode;
		}

		#endregion Exceptions

		#region Properties

		/// <summary>
		/// Virtual so that a subclass can report its own HRESULT through every base constructor.
		/// </summary>
		public virtual int ErrorCode
		{
			get { return unchecked((int)0x80131599); }
		}

		#endregion Properties
	}
}
