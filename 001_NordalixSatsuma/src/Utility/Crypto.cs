/*
 * Turns strings into Base64 ciphertext and back using Rijndael in CBC mode. The 256-bit key is
 * derived from key1, salted with the ASCII bytes of key2. Encrypt and Decrypt build the key, IV
 * and cipher the same way, so text only round-trips when both calls get the same key1 and key2.
 * Null or empty input gives an empty string in both directions.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Nordalix.Satsuma.Utility
{
    public sealed class Crypto
    {
        public static string Decrypt(string value, string key1, string key2)
        {
            if(string.IsNullOrEmpty(value))
                return string.Empty;
            // The fixed 16-character ASCII string gives the 16-byte IV that Rijndael's default
            // 128-bit block needs, and it must match the one in Encrypt.
            byte[] initVector = Encoding.ASCII.GetBytes("LimeSatsumaCoreX");
            byte[] salt = Encoding.ASCII.GetBytes(key2);
            RijndaelManaged cipher = new RijndaelManaged();
            cipher.Mode = CipherMode.CBC;
            byte[] dataToDecrypt = Convert.FromBase64String(value);
            PasswordDeriveBytes passwordBytes = new PasswordDeriveBytes(key1, salt, "SHA1", 2);
            // 256 / 8 = 32 bytes, which selects a 256-bit key. The password, salt, hash name and
            // iteration count of 2 must match Encrypt.
            byte[] secretKey = passwordBytes.GetBytes(256 / 8);
            ICryptoTransform decryptor = cipher.CreateDecryptor(secretKey, initVector);
            MemoryStream memoryStream = new MemoryStream(dataToDecrypt);
            CryptoStream cryptoStream = new CryptoStream(memoryStream, decryptor, CryptoStreamMode.Read);
            // Padded ciphertext is never shorter than its plaintext, so a buffer of the ciphertext
            // length holds the result. Only the byteCount bytes read are decoded.
            byte[] plainTextBytes = new byte[dataToDecrypt.Length];
            int byteCount = cryptoStream.Read(plainTextBytes, 0, plainTextBytes.Length);
            memoryStream.Close();
            cryptoStream.Close();

            return Encoding.UTF8.GetString(plainTextBytes, 0, byteCount);
        }

        public static string Encrypt(string value, string key1, string key2)
        {
            if(string.IsNullOrEmpty(value))
                return string.Empty;
            byte[] initVector = Encoding.ASCII.GetBytes("LimeSatsumaCoreX");
            byte[] salt = Encoding.ASCII.GetBytes(key2);
            RijndaelManaged cipher = new RijndaelManaged();
            cipher.Mode = CipherMode.CBC;
            byte[] dataToEncrypt = Encoding.UTF8.GetBytes(value);
            PasswordDeriveBytes passwordBytes = new PasswordDeriveBytes(key1, salt, "SHA1", 2);
            byte[] secretKey = passwordBytes.GetBytes(256/8);
            ICryptoTransform encryptor = cipher.CreateEncryptor(secretKey, initVector);
            MemoryStream memoryStream = new MemoryStream();
            CryptoStream cryptoStream = new CryptoStream(memoryStream, encryptor, CryptoStreamMode.Write);
            cryptoStream.Write(dataToEncrypt, 0, dataToEncrypt.Length);
            // Writes the final padded block; without it the last partial block would be missing
            // from memoryStream.
            cryptoStream.FlushFinalBlock();
            byte[] cipherTextBytes = memoryStream.ToArray();
            memoryStream.Close();
            cryptoStream.Close();

            return Convert.ToBase64String(cipherTextBytes);
        }
    }
}
