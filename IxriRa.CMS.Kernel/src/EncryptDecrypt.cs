/*
 * Produces the Base64 AES ciphertext that passwords are stored and compared as.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace IxriRa.CMS.Kernel.Common
{
    /// <summary>
    /// 可逆且固定的加密 (AES，固定金鑰與 IV)：同一字串得到同一結果，登入時可直接比對。
    /// </summary>
    public static class EncryptDecrypt
    {
        /// <summary>
        /// SHA-256 gives 32 bytes, so AES runs with a 256-bit key. The key is computed once per
        /// application domain.
        /// </summary>
        private static readonly byte[] Key = SHA256.Create().ComputeHash(Encoding.UTF8.GetBytes("IxriRa.CMS.Kernel.EncryptDecrypt"));

        public static string Encrypt(string text)
        {
            using (Aes aes = Aes.Create())
            {
                aes.Key = Key;
                aes.IV = new byte[16];
                byte[] plain = Encoding.UTF8.GetBytes(text);
                // With the default CBC mode and PKCS7 padding, the ciphertext rounds up to whole
                // 16-byte blocks: a 5-byte input gives 16 bytes, or 24 Base64 characters.
                using (ICryptoTransform encryptor = aes.CreateEncryptor())
                    return Convert.ToBase64String(encryptor.TransformFinalBlock(plain, 0, plain.Length));
            }
        }
    }
}
