/*
 * Encrypts, decrypts and text-encodes byte data in three ways. The first is a password-derived
 * Rijndael transform. The second is a hybrid scheme where a random Rijndael key is wrapped with
 * RSA. The third opens that RSA scheme on a key container named after the current Windows user's
 * SID. The container form backs the XML document encryption used by settings storage. Base64
 * output is written as fixed-width lines by WriteBlock, and ReadBlock joins the lines back, so
 * files written by the Encode helpers are read back by the Decode helpers.
 */
using System;
using System.Globalization;
using System.IO;
using System.Security.AccessControl;
using System.Security.Cryptography;
using System.Security.Principal;
using System.Text;
using System.Xml;
using System.Xml.XPath;

namespace LormeMex.Configuration {
    public sealed class LormeMexCrypto {
        /// <summary>
        /// Line width used by WriteBlock; ReadBlock does not use it and simply joins whatever lines
        /// it finds.
        /// </summary>
        const int _blockLineLength = 50;

        private LormeMexCrypto() { }

        /// <summary>
        /// Key and IV both come from PasswordDeriveBytes, seeded with the password and a salt made
        /// of the ASCII digits of its length. For "secret" that salt is the single byte "6".
        /// Decrypt(byte[], string) repeats exactly this derivation.
        /// </summary>
        public static byte[] Encrypt(byte[] input, string password) {
            RijndaelManaged alg = new RijndaelManaged();
            byte[] salt = System.Text.Encoding.ASCII.GetBytes(password.Length.ToString(CultureInfo.InvariantCulture));
            PasswordDeriveBytes pdb = new PasswordDeriveBytes(password, salt);
            // The first 32 derived bytes become a 256-bit key and the next 16 the IV, matching
            // Rijndael's default 128-bit block. The decrypt side must draw them in the same order,
            // or it builds a different transform.
            using(ICryptoTransform crypto = alg.CreateEncryptor(pdb.GetBytes(32), pdb.GetBytes(16))) {
                return Encrypt(input, crypto);
            }
        }

        /// <summary>
        /// Pushes the whole input through the transform into memory. FlushFinalBlock emits the
        /// last, padded block; without it the tail of the output would be missing.
        /// </summary>
        public static byte[] Encrypt(byte[] input, ICryptoTransform cryptoTransform) {
            byte[] result = null;
            using (new DESCryptoServiceProvider()) {
                using (MemoryStream _memoryStream = new MemoryStream()) {
#pragma warning disable 6031
                    using (CryptoStream _cryptoStream = new CryptoStream(_memoryStream, cryptoTransform, CryptoStreamMode.Write)) {
                        _cryptoStream.Write(input, 0, input.Length);
                        _cryptoStream.Flush();
                        _cryptoStream.FlushFinalBlock();
                        // Rewinds so the full buffered output is copied out from its start.
                        _memoryStream.Position = 0;
                        result = new byte[_memoryStream.Length];
                        _memoryStream.Read(result, 0, (int)_memoryStream.Length);
                    }
#pragma warning restore 6031
                }
            }

            return result;
        }

        /// <summary>
        /// A fresh random Rijndael key (256-bit key, 256-bit block, CBC) encrypts the data, and
        /// only that key is RSA-encrypted with PKCS#1 v1.5 padding, which is the false argument.
        /// Output layout is: 4-byte plaintext length, 4-byte encrypted-key length, 4-byte IV
        /// length, encrypted key, IV, then ciphertext. The lengths are in BitConverter's machine
        /// byte order.
        /// </summary>
        public static byte[] Encrypt(byte[] data, RSACryptoServiceProvider rsaCryptoServiceProvider) {
            using (MemoryStream _memoryStream = new MemoryStream()) {
                RijndaelManaged Key = new RijndaelManaged();
                Key.KeySize = 256;
                Key.BlockSize = 256;
                Key.Mode = CipherMode.CBC;
                ICryptoTransform transform = Key.CreateEncryptor();
                // The encrypted key is as long as the RSA modulus. With a 1024-bit key that is 128
                // bytes, giving a header of 12 + 128 + 32 = 172 bytes.
                byte[] encryptedKey = rsaCryptoServiceProvider.Encrypt(Key.Key, false);
                byte[] dataLength = new byte[4];
                byte[] keyLength = new byte[4];
                byte[] ivLength = new byte[4];
                int keyLen = encryptedKey.Length;
                keyLength = BitConverter.GetBytes(keyLen);
                int ivLen = Key.IV.Length;
                ivLength = BitConverter.GetBytes(ivLen);
                int pdataLength = data.Length;
                dataLength = BitConverter.GetBytes(pdataLength);
                _memoryStream.Write(dataLength, 0, 4);
                _memoryStream.Write(keyLength, 0, 4);
                _memoryStream.Write(ivLength, 0, 4);
                _memoryStream.Write(encryptedKey, 0, keyLen);
                _memoryStream.Write(Key.IV, 0, ivLen);
#pragma warning disable 6031
                // Ciphertext follows the header in the same stream. Default padding rounds it up
                // to a multiple of 32 bytes, so 40 bytes of data become 64.
                using (CryptoStream _cryptoStream = new CryptoStream(_memoryStream, transform, CryptoStreamMode.Write)) {
                    _cryptoStream.Write(data, 0, data.Length);
                    _cryptoStream.FlushFinalBlock();
                    _memoryStream.Flush();
                    // Position now marks the end of header plus ciphertext, so everything written
                    // is copied out.
                    byte[] temp_buffer = new byte[_memoryStream.Position];
                    _memoryStream.Position = 0;
                    _memoryStream.Read(temp_buffer, 0, temp_buffer.Length);
                    return temp_buffer;
#pragma warning restore 6031
                }
            }
        }

        /// <summary>
        /// Reverses the hybrid Encrypt: it reads the three lengths from the header, RSA-decrypts
        /// the key with the same padding flag, and decrypts the remainder with that key and the
        /// stored IV.
        /// </summary>
        public static byte[] Decrypt(byte[] encryptedData, RSACryptoServiceProvider rsaCryptoServiceProvider) {
            RijndaelManaged Key = new RijndaelManaged();
            Key.KeySize = 256;
            Key.BlockSize = 256;
            Key.Mode = CipherMode.CBC;
            // With no padding removal the pad bytes stay in the output, and the stored plaintext
            // length trims them. For 40 bytes of data, 64 bytes are decrypted and only the first
            // 40 are returned.
            Key.Padding = PaddingMode.None;

            byte[] dataLenValue = new byte[4];
            byte[] KeyLenValue = new byte[4];
            byte[] IVLenValue = new byte[4];

            Array.Copy(encryptedData, 0, dataLenValue, 0, 4);
            Array.Copy(encryptedData, 4, KeyLenValue, 0, 4);
            Array.Copy(encryptedData, 8, IVLenValue, 0, 4);

            int dataLength = BitConverter.ToInt32(dataLenValue, 0);
            int keyLength = BitConverter.ToInt32(KeyLenValue, 0);
            int ivLength = BitConverter.ToInt32(IVLenValue, 0);
            // Offset of the ciphertext. With a 128-byte encrypted key and a 32-byte IV it is 128 +
            // 32 + 12 = 172.
            int headerLength = keyLength + ivLength + 12;
            int encryptedDataLength = encryptedData.Length - (headerLength);

            byte[] encryptedKey = new byte[keyLength];
            byte[] IV = new byte[ivLength];

            Array.Copy(encryptedData, 12, encryptedKey, 0, keyLength);
            Array.Copy(encryptedData, (12 + keyLength), IV, 0, ivLength);

            // Needs the private key of the pair used to encrypt.
            byte[] DecryptedKey = rsaCryptoServiceProvider.Decrypt(encryptedKey, false);
            ICryptoTransform transform = Key.CreateDecryptor(DecryptedKey, IV);
            using (MemoryStream _memoryStream = new MemoryStream()) {
#pragma warning disable 6031
                using (CryptoStream _cryptoStream = new CryptoStream(_memoryStream, transform, CryptoStreamMode.Write)) {
                    _cryptoStream.Write(encryptedData, headerLength, encryptedDataLength);
					_cryptoStream.FlushFinalBlock();
                    _memoryStream.Flush();
                    // Sized from the header's plaintext length, not from the decrypted length,
                    // which is what strips the padding.
                    byte[] tempBuffer = new byte[dataLength];
                    _memoryStream.Position = 0;
                    _memoryStream.Read(tempBuffer, 0, dataLength);
					return tempBuffer;
#pragma warning restore 6031
                }
            }
        }

        /// <summary>
        /// Mirror of the password Encrypt: the same password yields the same salt, key and IV.
        /// </summary>
        public static byte[] Decrypt(byte[] input, string password) {
            RijndaelManaged alg = new RijndaelManaged();
            byte[] salt = System.Text.Encoding.ASCII.GetBytes(password.Length.ToString(CultureInfo.InvariantCulture));
            PasswordDeriveBytes pdb = new PasswordDeriveBytes(password, salt);
            using(ICryptoTransform crypto = alg.CreateDecryptor(pdb.GetBytes(32), pdb.GetBytes(16))) {
                return Decrypt(input, crypto);
            }
        }

        /// <summary>
        /// Reads decrypted bytes one at a time until the crypto stream reports end of data,
        /// collecting them in a growable buffer.
        /// </summary>
        public static byte[] Decrypt(byte[] input, ICryptoTransform cryptoTransform) {
            byte[] result = null;
            using(new DESCryptoServiceProvider()) {
                using(MemoryStream _memoryStream = new MemoryStream(input)) {
                    using(CryptoStream _cryptoStream = new CryptoStream(_memoryStream, cryptoTransform, CryptoStreamMode.Read)) {
                        using(MemoryStream _temporaryStream = new MemoryStream()) {
                            int _byte = 0;
                            while((_byte = _cryptoStream.ReadByte()) != -1) {
                                _temporaryStream.WriteByte((byte)_byte);
                            }

                            _temporaryStream.Position = 0;
                            result = new byte[_temporaryStream.Length];
                            _temporaryStream.Read(result, 0, (int)_temporaryStream.Length);
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Builds new parameters on every read. The container is named by KeyContainerName, with an
        /// access rule granting the current Windows user read and write on the key.
        /// </summary>
        public static CspParameters CspParameters {
            get {
                CryptoKeySecurity sec = new CryptoKeySecurity();
                CryptoKeyAccessRule rule = new CryptoKeyAccessRule(WindowsIdentity.GetCurrent().Name, CryptoKeyRights.ReadData | CryptoKeyRights.WriteData, AccessControlType.Allow);
                sec.AddAccessRule(rule);

                CspParameters csp = new CspParameters();
                csp.KeyContainerName = KeyContainerName;
                csp.CryptoKeySecurity = sec;
                return csp;
            }
        }

        public static string KeyContainerName {
            get {
                WindowsIdentity id = WindowsIdentity.GetCurrent();
                // A built-in account such as LocalSystem has no account domain; its own SID then
                // names the container.
                return (id.User.AccountDomainSid ?? id.User).ToString();
            }
        }

        /// <summary>
        /// Opening the provider on the named container creates and persists a key pair there when
        /// none exists. Decrypt(byte[]) therefore only succeeds where that same container key is
        /// available.
        /// </summary>
        public static byte[] Encrypt(byte[] input) {
            using(RSACryptoServiceProvider _cryptoProvider = new RSACryptoServiceProvider(CspParameters)) {
                return Encrypt(input, _cryptoProvider);
            }
        }

        /// <summary>
        /// Serialises the node as UTF-32 text, four bytes per character; DecryptXmlDocument decodes
        /// with the same encoding.
        /// </summary>
        public static byte[] EncryptXmlDocument(IXPathNavigable ixPathNavigable) {
            XPathNavigator nav = ixPathNavigable.CreateNavigator();
            return Encrypt(Encoding.UTF32.GetBytes(nav.OuterXml));
        }

        public static byte[] Decrypt(byte[] input) {
            using(RSACryptoServiceProvider _cryptoProvider = new RSACryptoServiceProvider(CspParameters)) {
                return Decrypt(input, _cryptoProvider);
            }
        }

        /// <summary>
        /// Returns an XmlDocument; text that is not well-formed XML makes LoadXml throw.
        /// </summary>
        public static IXPathNavigable DecryptXmlDocument(byte[] input) {
            byte[] result = Decrypt(input);
            string s = Encoding.UTF32.GetString(result);
            XmlDocument _doc = new XmlDocument();
            _doc.LoadXml(s);

            return _doc;
        }


        /// <summary>
        /// Splits the text into lines of at most 50 characters; a 120-character input gives lines
        /// of 50, 50 and 20. Disposing the writer also closes the caller's stream.
        /// </summary>
        public static void WriteBlock(Stream stream, string input) {
            using(StreamWriter _writer = new StreamWriter(stream)) {
                for(int index = 0; index < input.Length; index += _blockLineLength) {
                    _writer.WriteLine(input.Substring(index, Math.Min(_blockLineLength, input.Length - index)));
                }
            }
        }

        /// <summary>
        /// Concatenates lines without separators, undoing WriteBlock. The reader's disposal closes
        /// the stream.
        /// </summary>
        public static string ReadBlock(Stream stream) {
            string block = string.Empty;
            StringBuilder buff = new StringBuilder();

            using(StreamReader _reader = new StreamReader(stream)) {
                while((block = _reader.ReadLine()) != null) {
                    buff.Append(block);
                }
            }

            return buff.ToString();
        }

        public static string ReadLicenseFile(string fileName) {
#pragma warning disable 6020
			using(Stream _stream = new FileStream(fileName, FileMode.Open, FileAccess.Read)) {
#pragma warning restore 6020
                return ReadBlock(_stream);
            }
        }

        public static string Encode(byte[] input) {
            return Convert.ToBase64String(input);
        }

        /// <summary>
        /// FileMode.Create replaces any existing file.
        /// </summary>
        public static void EncodeToFile(string fileName, byte[] input) {
#pragma warning disable 6020
            using(Stream _stream = new FileStream(fileName, FileMode.Create, FileAccess.Write)) {
#pragma warning restore 6020
                Encode(_stream, input);
            }
        }

        /// <summary>
        /// Base64 text wrapped into 50-character lines.
        /// </summary>
        public static void Encode(Stream stream, byte[] input) {
            WriteBlock(stream, Encode(input));
        }

        public static byte[] Decode(string input) {
            return Convert.FromBase64String(input);
        }


        /// <summary>
        /// Line breaks in the stream do not matter, since ReadBlock drops them before Base64
        /// decoding.
        /// </summary>
        public static byte[] Decode(Stream stream) {
            return Decode(ReadBlock(stream));
        }

        public static byte[] DecodeFromFile(string fileName) {
#pragma warning disable 6020
            using(Stream _stream = new FileStream(fileName, FileMode.Open, FileAccess.Read)) {
#pragma warning restore 6020
                return Decode(_stream);
            }
        }
    }
}
