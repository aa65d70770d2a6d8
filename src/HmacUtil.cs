using System;
using System.Security.Cryptography;
using System.Text;

namespace zalreTec
{
    /// <summary>
    /// Class used for API authentication utilities
    /// </summary>
    public static class HmacUtil
    {
        /// <summary>
        /// Calculates the md5 hash of a string.
        /// </summary>
        /// <param name="input">String to hash.</param>
        /// <returns>An MD5 hash of the input string.</returns>
        public static string CalculateMD5Hash(String input)
        {
            // Hashes the UTF-8 bytes of the input, so a null input throws.
            using (MD5 md5 = MD5.Create())
            {
                // convert the input text to array of bytes
                byte[] hashBytearray = Encoding.UTF8.GetBytes(input);

                // hash value is in array of bytes
                byte[] hashValue = md5.ComputeHash(hashBytearray);

                // Convert the value of a byte array to a string
                StringBuilder sb = new StringBuilder();
                for (int i = 0; i < hashValue.Length; i++)
                {
                    // "X2" gives two zero-padded upper-case hex digits per byte, such as 0x0A to
                    // "0A", so the 16-byte hash becomes 32 characters.
                    sb.Append(hashValue[i].ToString("X2"));
                }

                return sb.ToString();
            }
        }

        /// <summary>
        /// Generate the string to sign required in the authorization header.
        /// </summary>
        /// <param name="verb">The verb value.</param>
        /// <param name="contentType">The values of the content-type header.</param>
        /// <param name="contentMD5">The MD5 hash of the content body.</param>
        /// <param name="iso8601DateTime">The request date/time string.</param>
        /// <param name="resourcePath">The relative path and query string of the request.</param>
        /// <returns></returns>
        public static string GenerateStringToSign(string verb, string contentType, string contentMD5, string iso8601DateTime, string resourcePath)
        {
            // Every field, including the last, is followed by "\n". Any change to the order, the
            // separators or the trailing newline changes the digest. A null part becomes an empty
            // string.
            return verb + "\n" + contentType + "\n" + contentMD5 + "\n" + iso8601DateTime + "\n" + resourcePath + "\n";
        }

        /// <summary>
        /// Generate the HMAC SHA-256 digest string.
        /// </summary>
        /// <param name="secretKey">The secret key provided.</param>
        /// <param name="stringToSign">The string to sign.</param>
        /// <returns></returns>
        public static string GenerateHmacDigest(string secretKey, string stringToSign)
        {
            string digest = "";
            // Key and message are both UTF-8 encoded. The 32-byte SHA-256 result becomes a
            // 44-character Base64 string ending in "=".
            using (var hmac = new HMACSHA256(Encoding.UTF8.GetBytes(secretKey)))
            {
                byte[] stringBytes = Encoding.UTF8.GetBytes(stringToSign);
                digest = Convert.ToBase64String(hmac.ComputeHash(stringBytes));
            }

            return digest;
        }

        /// <summary>
        /// Builds the authorization header string value.
        /// </summary>
        /// <param name="accessKey">The access key.</param>
        /// <param name="hmacDigest">The HMAC digest string.</param>
        /// <returns></returns>
        public static string BuildAuthorizationString(string accessKey, string hmacDigest)
        {
            // The result looks like "CL-INT-API key:digest". The Base64 digest may contain '+' and
            // '/'.
            return String.Format("CL-INT-API {0}:{1}", accessKey, hmacDigest);
        }
    }
}
