using System;
using System.IO;

using System.Security.Cryptography;
using System.Text;

namespace Encryption {

    /// <summary>
    /// Encrypts and decrypts strings with the TripleDES symmetric algorithm.
    /// The data is converted with Unicode encoding before and after the transformation; the
    /// ciphertext is carried as UTF-16 code units, two bytes each.
    /// </summary>
    public class TripleDESEncryption
    {
        /// <summary>
        /// Encryption and Decryption functions start here
        /// 1.  Generate Key and IV
        /// 2.  Create Streams and Encode Data
        /// </summary>

        public static string EncryptData(string data, out byte[] desKey, out byte[] desIV)
        {
            //0.  Open Memory Stream for writing encrypted data
            MemoryStream enMemoryStream = new MemoryStream();

            //1.  Generate Key & IV for Encoding - Using Unicode Conversion.
            byte[] bufferedData = new UnicodeEncoding().GetBytes(data);
            // A new provider creates a random key and IV, so the caller must keep desKey and desIV
            // to decrypt.
            TripleDESCryptoServiceProvider algorithm = new TripleDESCryptoServiceProvider();

            //2.  Create encrypted Cryptostream
            CryptoStream enStream = new CryptoStream(
                enMemoryStream,
                algorithm.CreateEncryptor(),
                CryptoStreamMode.Write);

            desKey = algorithm.Key;
            desIV = algorithm.IV;

            // Write the bytes into the crypto stream so that they are encrypted bytes
            enStream.Write(bufferedData, 0, bufferedData.Length);
            // Closing the CryptoStream flushes the final padded block, so the output is only
            // complete after this. With 8-byte blocks, "abc" is 6 UTF-16 bytes and becomes 8 bytes
            // of ciphertext.
            enStream.Close();
            // ToArray still returns the contents after the MemoryStream is closed, so reading it
            // below is valid.
            enMemoryStream.Close();

            //Return encrypted string: each pair of ciphertext bytes becomes one UTF-16 code unit as
            //it is, since decoding them would replace the invalid sequences that random bytes form.
            byte[] encrypted = enMemoryStream.ToArray();
            char[] encryptedChars = new char[encrypted.Length / 2];
            Buffer.BlockCopy(encrypted, 0, encryptedChars, 0, encrypted.Length);
            return new string(encryptedChars);
        }

        /// <summary>
        /// The key and IV come before the data here, unlike the first overload.
        /// </summary>
        public static string EncryptData(byte[] desKey, byte[] desIV, string data)
        {
            //0.  Open Memory Stream for writing encrypted data
            MemoryStream enMemoryStream = new MemoryStream();

            //1.  Encode the data - Using Unicode Conversion.
            byte[] bufferedData = new UnicodeEncoding().GetBytes(data);
            TripleDESCryptoServiceProvider algorithm = new TripleDESCryptoServiceProvider();

            //2.  Create encrypted Cryptostream
            CryptoStream enStream = new CryptoStream(
                enMemoryStream,
                algorithm.CreateEncryptor(desKey, desIV),
                CryptoStreamMode.Write);

            // Write the bytes into the crypto stream so that they are encrypted bytes
            enStream.Write(bufferedData, 0, bufferedData.Length);
            enStream.Close();
            enMemoryStream.Close();

            //Return encrypted string: each pair of ciphertext bytes becomes one UTF-16 code unit as
            //it is, since decoding them would replace the invalid sequences that random bytes form.
            byte[] encrypted = enMemoryStream.ToArray();
            char[] encryptedChars = new char[encrypted.Length / 2];
            Buffer.BlockCopy(encrypted, 0, encryptedChars, 0, encrypted.Length);
            return new string(encryptedChars);
        }

        /// <summary>
        /// The data, key and IV must match an EncryptData call; otherwise removing the padding on
        /// Close throws CryptographicException.
        /// </summary>
        public static string DecryptData(string data, byte[] desKey, byte[] desIV)
        {
            //0.  Open Memory Stream for writing decrypted data
            MemoryStream deMemoryStream = new MemoryStream();

            //1.  Take the data's UTF-16 code units back as the ciphertext bytes, as EncryptData made them.
            byte[] bufferedData = new byte[data.Length * 2];
            Buffer.BlockCopy(data.ToCharArray(), 0, bufferedData, 0, bufferedData.Length);
            TripleDESCryptoServiceProvider algorithm = new TripleDESCryptoServiceProvider();

            //2.  Create decrypting Cryptostream
            CryptoStream enStream = new CryptoStream(
                deMemoryStream,
                algorithm.CreateDecryptor(desKey, desIV),
                CryptoStreamMode.Write);

            // Write the bytes into the crypto stream so that they are decrypted bytes
            enStream.Write(bufferedData, 0, bufferedData.Length);
            // The last block is decrypted and its padding removed only on this Close.
            enStream.Close();
            deMemoryStream.Close();

            //Return decrypted string
            return new UnicodeEncoding().GetString(deMemoryStream.ToArray());

        }

    }
}
