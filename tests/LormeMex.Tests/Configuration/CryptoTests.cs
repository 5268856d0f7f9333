/*
 * Round-trips data through LormeMexCrypto: encryption with a password, RSA encryption of data of
 * any length, and base64 files. The file test also checks that LormeMexLicense.ReadLicenseFile
 * returns the same text as LormeMexCrypto.ReadLicenseFile.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using LormeMex.Configuration;
using Xunit;

namespace LormeMex.Tests.Configuration
{
	public class CryptoTests
	{
		static readonly byte[] Data = Encoding.UTF8.GetBytes("Data long enough to fill more than one block of the cipher.");

		[Fact]
		public void PasswordEncryptionRoundTripsAndAWrongPasswordFails()
		{
			byte[] encrypted = LormeMexCrypto.Encrypt(Data, "secret");
			Assert.NotEqual(Data, encrypted);
			Assert.Equal(Data, LormeMexCrypto.Decrypt(encrypted, "secret"));
			// ThrowsAny also accepts subclasses of CryptographicException, so any kind of
			// decryption failure passes.
			Assert.ThrowsAny<CryptographicException>(() => LormeMexCrypto.Decrypt(encrypted, "wrong!"));
		}

		[Fact]
		public void RsaEncryptionRoundTripsAnyLength()
		{
			using (var rsa = new RSACryptoServiceProvider(1024))
			{
				byte[] encrypted = LormeMexCrypto.Encrypt(Data, rsa);
				// The plain text must not appear anywhere in the RSA output.
				Assert.DoesNotContain("Data long", Encoding.UTF8.GetString(encrypted));
				Assert.Equal(Data, LormeMexCrypto.Decrypt(encrypted, rsa));
				// Past 16 MB the length field's fourth byte counts.
				byte[] large = new byte[16 * 1024 * 1024 + 1];
				// A fixed seed gives the same bytes on every run.
				new Random(1).NextBytes(large);
				Assert.Equal(large, LormeMexCrypto.Decrypt(LormeMexCrypto.Encrypt(large, rsa), rsa));
			}
		}

		[Fact]
		public void FilesHoldBase64In50CharacterLinesReadBackWhole()
		{
			byte[] data = new byte[100];
			new Random(1).NextBytes(data);
			string file = Path.GetTempFileName();
			try
			{
				LormeMexCrypto.EncodeToFile(file, data);
				// 100 bytes make 34 groups of 4 base64 characters, 136 in all, split into lines of
				// 50, 50 and 36.
				Assert.Equal(new[] { 50, 50, 36 }, File.ReadAllLines(file).Select(line => line.Length));
				Assert.Equal(data, LormeMexCrypto.DecodeFromFile(file));
				// ReadLicenseFile returns the lines joined back into one base64 string, not the
				// decoded bytes.
				Assert.Equal(Convert.ToBase64String(data), LormeMexCrypto.ReadLicenseFile(file));
				Assert.Equal(Convert.ToBase64String(data), LormeMexLicense.ReadLicenseFile(file));
			}
			finally
			{
				File.Delete(file);
			}
		}
	}
}
