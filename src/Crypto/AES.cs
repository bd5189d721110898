/*
 * Encrypts and decrypts strings with AES in CBC mode with PKCS7 padding. Text is UTF-8 encoded,
 * run through one TransformFinalBlock call and returned as Base64, and decryption reverses those
 * steps. Keys and IVs arrive as strings and become bytes through UTF-8, so their byte length, not
 * their character count, must suit AES. The 128 and 256 method pairs differ only in which factory
 * configures the cipher, and the QR pair uses the 128 factory.
 */
using System;
using System.Text;
using System.Security.Cryptography;

namespace itoken.Crypto
{
    public static class AES
    {
        /// <summary>
        /// Runs the same transform as encrypt128. PKCS7 always adds padding, so 5 plaintext bytes
        /// become 16 cipher bytes (24 Base64 characters), and 16 bytes become 32 (44 characters).
        /// </summary>
        internal static String encryptQR(String secretKey, String iv,
        String plainText)
        {
            byte[] bytes = System.Text.Encoding.UTF8.GetBytes(plainText);
            byte[] encData = GetRijndaelManaged128(secretKey, iv).CreateEncryptor().TransformFinalBlock(bytes, 0, bytes.Length);
            return Convert.ToBase64String(encData, 0, encData.Length);
        }

        /// <summary>
        /// Malformed Base64 throws FormatException, and a wrong key or IV usually fails the padding
        /// check with CryptographicException. Both are SystemException, which is what Crypto
        /// catches before it tries other keys.
        /// </summary>
        internal static String decryptQR(String secretKey, String iv,
        String base64Encrypted)
        {
            byte[] bytes = Convert.FromBase64String(base64Encrypted);
            byte[] plainData = GetRijndaelManaged128(secretKey, iv).CreateDecryptor()
                .TransformFinalBlock(bytes, 0, bytes.Length);

            return Encoding.UTF8.GetString(plainData);
        }

        internal static String encrypt128(String secretKey, String iv,
        String plainText)
        {
            byte[] bytes = System.Text.Encoding.UTF8.GetBytes(plainText);
            ICryptoTransform iCT = GetRijndaelManaged128(secretKey, iv).CreateEncryptor();
            String encryptData = Convert.ToBase64String(iCT.TransformFinalBlock(bytes, 0, bytes.Length));
            return encryptData;
        }

        internal static String decrypt128(String secretKey, String iv,
        String base64Encrypted)
        {
            byte[] bytes = Convert.FromBase64String(base64Encrypted);
            byte[] plainData = GetRijndaelManaged128(secretKey, iv).CreateDecryptor()
                .TransformFinalBlock(bytes, 0, bytes.Length);

            return Encoding.UTF8.GetString(plainData);
        }


        public static String encrypt256(String secretKey, String iv,
        String plainText)
        {
            byte[] bytes = System.Text.Encoding.UTF8.GetBytes(plainText);
            ICryptoTransform iCT = GetRijndaelManaged256(secretKey, iv).CreateEncryptor();
            String encryptData = Convert.ToBase64String(iCT.TransformFinalBlock(bytes, 0, bytes.Length));
            return encryptData;
        }

        internal static String decrypt256(String secretKey, String iv,
        String base64Encrypted)
        {
            byte[] bytes = Convert.FromBase64String(base64Encrypted);
            byte[] plainData = GetRijndaelManaged256(secretKey, iv).CreateDecryptor()
                .TransformFinalBlock(bytes, 0, bytes.Length);

            return Encoding.UTF8.GetString(plainData);
        }

        private static RijndaelManaged GetRijndaelManaged128(String secretKey, String iv)
        {
            byte[] keyBytes = System.Text.Encoding.UTF8.GetBytes(secretKey);
            byte[] IVBytes = System.Text.Encoding.UTF8.GetBytes(iv);
            // KeySize is set first, but the Key assignment after it must be 16, 24 or 32 bytes or
            // it throws, and that length decides the key size actually used. The IV must be
            // exactly 16 bytes to match the 128-bit block.
            var rijndaelManaged = new RijndaelManaged()
            {
                Mode = CipherMode.CBC,
                Padding = PaddingMode.PKCS7,
                KeySize = 128,
                BlockSize = 128,
                Key = keyBytes,
                IV = IVBytes
            };
            return rijndaelManaged;
        }

        private static RijndaelManaged GetRijndaelManaged256(String secretKey, String iv)
        {
            byte[] keyBytes = System.Text.Encoding.UTF8.GetBytes(secretKey);
            byte[] IVBytes = System.Text.Encoding.UTF8.GetBytes(iv);
            // Expects a 32-byte UTF-8 key. The block stays 128 bits, so the IV is still 16 bytes.
            var rijndaelManaged = new RijndaelManaged()
            {
                Mode = CipherMode.CBC,
                Padding = PaddingMode.PKCS7,
                KeySize = 256,
                BlockSize = 128,
                Key = keyBytes,
                IV = IVBytes
            };
            return rijndaelManaged;
        }
    }
}
