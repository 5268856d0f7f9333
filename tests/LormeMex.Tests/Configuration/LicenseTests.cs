/*
 * Tests license signing and verification against RSA key files made fresh for each test instance.
 * The constructor writes three files: a password-encrypted private key, its public key, and the
 * public key of an unrelated pair. Dispose deletes them. Tests sign with the private file and
 * verify through a path, a stream or a provider. They also check that changed data or the wrong
 * key fails, and that a public-only blob is refused as a private key. Signature files store the
 * bytes in reverse order.
 */
using System;
using System.IO;
using System.Linq;
using System.Security;
using System.Security.Cryptography;
using LormeMex.Configuration;
using Xunit;

namespace LormeMex.Tests.Configuration
{
	public class LicenseTests : IDisposable
	{
		const string Password = "license password";
		static readonly byte[] Data = { 1, 2, 3, 4 };
		/// <summary>
		/// GetTempFileName creates each file empty; the constructor then fills it, and some tests
		/// overwrite _other.
		/// </summary>
		readonly string _private = Path.GetTempFileName(), _public = Path.GetTempFileName(), _other = Path.GetTempFileName();

		/// <summary>
		/// A key pair's files: the private one is the CSP blob encrypted with the password and
		/// block-encoded, as LoadPrivateKey reads it; the public one is the public blob block-encoded.
		/// </summary>
		public LicenseTests()
		{
			using (var rsa = new RSACryptoServiceProvider(1024))
			{
				LormeMexCrypto.EncodeToFile(_private, LormeMexCrypto.Encrypt(rsa.ExportCspBlob(true), Password));
				LormeMexCrypto.EncodeToFile(_public, rsa.ExportCspBlob(false));
			}
			// A second, independent pair whose public half goes to _other, so signatures made with
			// _private must not verify against it.
			using (var rsa = new RSACryptoServiceProvider(1024))
				LormeMexCrypto.EncodeToFile(_other, rsa.ExportCspBlob(false));
		}

		public void Dispose()
		{
			File.Delete(_private);
			File.Delete(_public);
			File.Delete(_other);
		}

		[Fact]
		public void SignaturesVerifyThroughAKeyFileAStreamAndAProvider()
		{
			Guid id = Guid.NewGuid();
			Assert.True(LormeMexLicense.VerifyData(Data, LormeMexLicense.Sign(Data, _private, Password), _public));
			// The same signature check, done through a provider built from the public key file
			// instead of the path.
			Assert.True(LormeMexLicense.VerifyData(Data, LormeMexLicense.Sign(Data, _private, Password), LormeMexLicense.PublicProvider(_public)));
			// Each stream is opened anew because a verification reads it from the start.
			using (Stream key = File.OpenRead(_public))
				Assert.True(LormeMexLicense.VerifyData("text", LormeMexLicense.Sign("text", _private, Password), key));
			using (Stream key = File.OpenRead(_public))
				Assert.True(LormeMexLicense.VerifyData(id, LormeMexLicense.Sign(id, _private, Password), key));
		}

		[Fact]
		public void AChangedByteOrAnotherKeyFailsVerification()
		{
			byte[] sign = LormeMexLicense.Sign(Data, _private, Password);
			// Only the last byte differs (4 becomes 5), and that is enough to fail.
			Assert.False(LormeMexLicense.VerifyData(new byte[] { 1, 2, 3, 5 }, sign, _public));
			Assert.False(LormeMexLicense.VerifyData(Data, sign, _other));
		}

		[Fact]
		public void PrivateProviderRefusesAPublicOnlyKey()
		{
			// The public-only blob is encrypted exactly as the private file is, so PrivateProvider
			// can decrypt it but finds no private key in it.
			LormeMexCrypto.EncodeToFile(_other, LormeMexCrypto.Encrypt(LormeMexCrypto.DecodeFromFile(_public), Password));
			Assert.Throws<SecurityException>(() => LormeMexLicense.PrivateProvider(_other, Password));
		}

		[Fact]
		public void SignatureFilesHoldTheSignatureReversed()
		{
			byte[] sign = LormeMexLicense.Sign(Data, _private, Password);
			// A copy is passed so that sign stays intact for the comparisons below, whatever
			// SignatureToFile does with the array it gets.
			LormeMexLicense.SignatureToFile(_other, (byte[])sign.Clone());
			Assert.Equal(sign.Reverse(), LormeMexCrypto.DecodeFromFile(_other));
			Assert.Equal(sign, LormeMexLicense.SignatureFromFile(_other));
		}
	}
}
