/*
 * Checks the message format and HResult of each provider error type. It shows which constructors
 * prefix the message with the context Guid in braces and which ones set a fixed code.
 */
using System;
using Xunit;

namespace LormeMex.Tests.Errors
{
	public class ErrorTypeTests
	{
		/// <summary>
		/// The code every ProviderException and MissingStreamException carries; unchecked because
		/// the value is larger than int.MaxValue.
		/// </summary>
		const int ProviderCode = unchecked((int)0x80131599);
		static readonly Guid Context = Guid.NewGuid();

		[Fact]
		public void ProviderErrorsPrefixTheirGuidAndCarryTheProviderCode()
		{
			Exception inner = new Exception();
			Assert.Equal("{" + Context + "}: failed", new ProviderException(Context, "failed").Message);
			Assert.Equal(ProviderCode, new ProviderException(Context, "failed", inner).HResult);
			// Even without a context Guid, ProviderException keeps the same code.
			Assert.Equal(ProviderCode, new ProviderException("failed", inner).HResult);
			Guid stream = Guid.NewGuid();
			var missing = new MissingStreamException(stream);
			Assert.Equal("{45d7cf42-14f9-4989-b3cf-2ce0e53633d9}: Unable To Find Stream with GUID of: " + stream, missing.Message);
			Assert.Equal(ProviderCode, missing.HResult);
			// The parameterless constructor reports Guid.Empty as the missing stream's id.
			Assert.EndsWith(Guid.Empty.ToString(), new MissingStreamException().Message);
			// The message-only constructor uses the text as given, with no prefix.
			Assert.Equal("failed", new MissingStreamException("failed").Message);
		}

		[Theory]
		[InlineData(typeof(CredentialsException), 0x80131598)]
		[InlineData(typeof(PropertyException), 0x80131597)]
		public void StaticCodeComesOnlyFromTheEmptyAndMessageConstructors(Type type, uint code)
		{
			// ErrorCode is a static property, so it is read by reflection with a null instance.
			Assert.Equal((int)code, (int)type.GetProperty("ErrorCode").GetValue(null));
			Assert.Equal((int)code, ((Exception)Activator.CreateInstance(type)).HResult);
			Assert.Equal((int)code, ((Exception)Activator.CreateInstance(type, "failed")).HResult);
			// The (message, inner) constructor leaves HResult at some other value.
			Assert.NotEqual((int)code, ((Exception)Activator.CreateInstance(type, "failed", new Exception())).HResult);
		}

		[Fact]
		public void GuidNotFoundCodeComesOnlyWithItsGuid()
		{
			var error = new GuidNotFoundException(Context, "unknown");
			Assert.Equal("{" + Context + "}: unknown", error.Message);
			Assert.Equal(unchecked((int)0x80131596), GuidNotFoundException.ErrorCode);
			Assert.Equal(GuidNotFoundException.ErrorCode, error.HResult);
			// A GuidNotFoundException built without a Guid does not get the code.
			Assert.NotEqual(GuidNotFoundException.ErrorCode, new GuidNotFoundException("unknown").HResult);
		}
	}
}
