using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace ElreRex.MobConf.Security
{
    /// <summary>
    /// AES (CBC, PKCS7) over UTF-8 text. A key of any length is hashed to 256 bits with SHA-256;
    /// a random IV leads the encrypted bytes. Without a key the project's default key is used
    /// (Mob.Conf, MobLocal.Conf and the server's config downloads).
    /// </summary>
    public static class Cryptography
    {
        private static readonly byte[] DefaultKey = Encoding.UTF8.GetBytes("ElreRex.MobConf/default-key/2013");

        public static byte[] Encrypt(string text)
        {
            return Encrypt(text, DefaultKey);
        }

        public static byte[] Encrypt(string text, byte[] key)
        {
            if (text == null) throw new ArgumentNullException("text");
            using (Aes aes = Create(key))
            {
                aes.GenerateIV();
                MemoryStream ms = new MemoryStream();
                ms.Write(aes.IV, 0, aes.IV.Length);
                byte[] plain = Encoding.UTF8.GetBytes(text);
                byte[] cipher = aes.CreateEncryptor().TransformFinalBlock(plain, 0, plain.Length);
                ms.Write(cipher, 0, cipher.Length);
                return ms.ToArray();
            }
        }

        public static string Decrypt(byte[] data)
        {
            return Decrypt(data, DefaultKey);
        }

        /// <summary>
        /// Null data throws ArgumentNullException; short data or a wrong key throws
        /// CryptographicException.
        /// </summary>
        public static string Decrypt(byte[] data, byte[] key)
        {
            if (data == null) throw new ArgumentNullException("data");
            if (data.Length < 32) throw new CryptographicException("MobConf: encrypted data too short");
            using (Aes aes = Create(key))
            {
                byte[] iv = new byte[16];
                Array.Copy(data, iv, 16);
                aes.IV = iv;
                return Encoding.UTF8.GetString(aes.CreateDecryptor().TransformFinalBlock(data, 16, data.Length - 16));
            }
        }

        private static Aes Create(byte[] key)
        {
            if (key == null) throw new ArgumentNullException("key");
            Aes aes = Aes.Create();
            aes.Mode = CipherMode.CBC;
            aes.Padding = PaddingMode.PKCS7;
            aes.Key = SHA256.HashData(key);
            return aes;
        }
    }
}
