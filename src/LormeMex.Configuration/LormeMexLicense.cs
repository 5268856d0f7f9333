/*
 * Signs and verifies data with RSA over SHA-1. Key material comes from Base64 CSP blob files: the
 * private-key file is additionally password-encrypted through LormeMexCrypto, and the public key
 * can come from a file or a stream. Signatures are stored in files as Base64 of their
 * byte-reversed form.
 */
using System;
using System.Globalization;
using System.IO;
using System.Security;
using System.Security.Cryptography;
using System.Text;

namespace LormeMex.Configuration {
  public sealed class LormeMexLicense  {
    private LormeMexLicense() { }

    /// <summary>
    /// Reverses the caller's array in place before writing, so the array passed in is left
    /// reversed; SignatureFromFile reverses it back.
    /// </summary>
    public static void SignatureToFile(string fileName, byte[] input) {
      Array.Reverse(input);
      LormeMexCrypto.EncodeToFile(fileName, input);
    }

    public static byte[] SignatureFromFile(string fileName) {
      byte[] result = LormeMexCrypto.DecodeFromFile(fileName);
      Array.Reverse(result);
      return result;
    }

    /// <summary>
    /// The file holds Base64 of a CSP blob encrypted with the password form of LormeMexCrypto.
    /// </summary>
    static byte[] LoadPrivateKey(string keyFile, string password) {
      return LormeMexCrypto.Decrypt(LormeMexCrypto.DecodeFromFile(keyFile), password);
    }
    
    static byte[] LoadPublicKey(string keyFile) {
      return LormeMexCrypto.DecodeFromFile(keyFile);
    }

    static byte[] LoadPublicKey(Stream stream) {
      return LormeMexCrypto.Decode(stream);
    }

    /// <summary>
    /// Throws SecurityException when the imported blob has only a public key.
    /// </summary>
    public static RSACryptoServiceProvider PrivateProvider(string keyFile, string password) {
      RSACryptoServiceProvider _cryptoProvider = new RSACryptoServiceProvider();
      _cryptoProvider.ImportCspBlob(LoadPrivateKey(keyFile, password));

      if(_cryptoProvider.PublicOnly) {
        throw new SecurityException("Must Specify Key File With A Private And Public Key");
      }

      return _cryptoProvider;
    }

    public static RSACryptoServiceProvider PublicProvider(string keyFile) {
      RSACryptoServiceProvider _cryptoProvider = new RSACryptoServiceProvider();
      _cryptoProvider.ImportCspBlob(LoadPublicKey(keyFile));
      return _cryptoProvider;
    }

    public static RSACryptoServiceProvider PublicProvider(Stream stream) {
      RSACryptoServiceProvider _cryptoProvider = new RSACryptoServiceProvider();
      _cryptoProvider.ImportCspBlob(LoadPublicKey(stream));
      return _cryptoProvider;
    }
      
    /// <summary>
    /// The signature uses a SHA-1 digest. The string overload signs UTF-8 bytes, and the Guid
    /// overload the uppercase hyphenated text, so verification must use the same form.
    /// </summary>
    public static byte[] Sign(byte[] input, string keyFile, string password) {
      RSACryptoServiceProvider _cryptoProvider = PrivateProvider(keyFile, password);
      return _cryptoProvider.SignData(input, new SHA1CryptoServiceProvider());
    }

    public static byte[] Sign(string input, string keyFile, string password) {
      return Sign(Encoding.UTF8.GetBytes(input), keyFile, password);
    }

    public static byte[] Sign(Guid input, string keyFile, string password) {
      return Sign(input.ToString().ToUpper(CultureInfo.InvariantCulture), keyFile, password);
    }

    public static bool VerifyData(byte[] data, byte[] sign, string keyFile) {
      return VerifyData(data, sign, PublicProvider(keyFile));
    }

    /// <summary>
    /// The stream carries the Base64 public-key blob, not a signature; reading it closes the
    /// stream.
    /// </summary>
    public static bool VerifyData(byte[] data, byte[] sign, Stream signature) {
      return VerifyData(data, sign, PublicProvider(signature));
    }

    public static bool VerifyData(string data, byte[] sign, Stream signature) {
      return VerifyData(Encoding.UTF8.GetBytes(data), sign, signature);
    }

    public static bool VerifyData(Guid data, byte[] sign, Stream signature) {
      return VerifyData(data.ToString().ToUpper(CultureInfo.InvariantCulture), sign, signature);
    }

    /// <summary>
    /// Returns false when the signature does not match the data under this public key.
    /// </summary>
    public static bool VerifyData(byte[] data, byte[] sign, RSACryptoServiceProvider rsaCryptoServiceProvider) {
      return rsaCryptoServiceProvider.VerifyData(data, new SHA1CryptoServiceProvider(), sign);
    }

    public static string ReadLicenseFile(string fileName) {
#pragma warning disable 6020
			using(Stream _stream = new FileStream(fileName, FileMode.Open, FileAccess.Read)) {
#pragma warning restore 6020
        return LormeMexCrypto.ReadBlock(_stream);
      }
    }
  }
}
