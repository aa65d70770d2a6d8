using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace zalreTec.Utilities
{
    public static class Encryption
    {
        /// <summary>
        /// Protects data with DPAPI and writes it to the stream.
        /// </summary>
        /// <returns>number of bytes written</returns>
        public static int EncryptDataToStream(byte[] data, byte[] entropy, DataProtectionScope scope, Stream stream)
        {
            byte[] encrypted = ProtectedData.Protect(data, entropy, scope);
            stream.SetLength(0);
            stream.Write(encrypted, 0, encrypted.Length);
            return encrypted.Length;
        }

        /// <summary>
        /// Reads length protected bytes from the stream and unprotects them.
        /// </summary>
        public static byte[] DecryptDataFromStream(byte[] entropy, DataProtectionScope scope, Stream stream, int length)
        {
            byte[] encrypted = new byte[length];
            stream.Read(encrypted, 0, length);
            return ProtectedData.Unprotect(encrypted, entropy, scope);
        }

        public static string Base64Encode(string plainText)
        {
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(plainText));
        }
    }
}
