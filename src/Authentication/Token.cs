using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using zalreTec.Utilities;

namespace zalreTec.Authentication
{
    /// <summary>
    /// The token is stored as ASCII bytes protected with machine scope, so any account on this
    /// machine can read it back but another machine cannot.
    /// </summary>
    public static class Token
    {
        //Path for storing token
        private static string DataRefreshPath => Path.Combine(Global.AppPath, "bin", "DataRefresh.dat");

        /// <summary>
        /// Stores token into local encrypted file
        /// </summary>
        /// <param name="token">access token</param>
        /// <returns>number of bytes encrypted</returns>
        public static int StoreToken(string token)
        {
            FileStream fStream = new FileStream(DataRefreshPath, FileMode.OpenOrCreate, FileAccess.ReadWrite);
            int encryptedBytes = Encryption.EncryptDataToStream(Encoding.ASCII.GetBytes(token), new byte[16], DataProtectionScope.LocalMachine, fStream);
            fStream.Close();

            return encryptedBytes;
        }


        /// <summary>
        /// Retrieves the token from the local encrypted file.
        /// </summary>
        /// <returns>String of the token, empty string if file is empty.</returns>
        public static string RetrieveToken()
        {
            FileStream outStream = new FileStream(DataRefreshPath, FileMode.OpenOrCreate);
            // An empty or just-created file means no token has been stored yet, so this returns an
            // empty string.
            if (outStream.Length == 0)
            {
                outStream.Close();
                return "";
            }

            // The whole file is treated as the protected payload. Decrypting needs the same
            // entropy bytes that StoreToken used.
            byte[] textOutput;
            try
            {
                textOutput = Encryption.DecryptDataFromStream(new byte[16], DataProtectionScope.LocalMachine, outStream, (int)outStream.Length);
            }
            finally
            {
                outStream.Close();
            }

            return Encoding.ASCII.GetString(textOutput);
        }
    }
}
