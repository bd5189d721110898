/*
 * Decodes scrambled offline QR codes and encrypts or decrypts user settings on top of the AES
 * helpers. A QR string is first unshuffled by position swaps keyed on its first character, then
 * decrypted with the current 256-bit key or, failing that, an older 128-bit pair. Settings use a
 * key and IV generated once and kept in AppSetting, with a fixed pair as the decryption fallback.
 */
using System;
using itoken.Utility;

namespace itoken.Crypto
{
    static class Crypto
    {
        /// <summary>
        /// Every use of this field and of the OLD and SETTING pairs goes through Utility.DeString
        /// first. The QR pair below is passed as-is.
        /// </summary>
        private static readonly String AES_KEY =  "\u0012\u0172\u024d\u0350\u0455\u054c\u0656\u0771\u0871\u095f\u0a20\u0b58\u0c25\u0d2a\u0e50\u0f66\u1064\u1178\u125c\u134c\u1445\u1543\u165a\u175b\u1845\u1962\u1a5c\u1b7c\u1c6a\u1d32\u1e6a\u1f70";
        private static readonly String AES_IV =  "\u0044\u0144\u0249\u036e\u0448\u0563\u065a\u0773\u084d\u0963\u0a73\u0b42\u0c31\u0d31\u0e73\u0f7b";
        private static readonly String AES_KEY_OLD = "";
        private static readonly String AES_IV_OLD = "";
        private static readonly String AES_KEY_SETTING =  "";
        private static readonly String AES_IV_SETTING =  "";
        private static readonly String AES_QR_KEY_128 = "YOUR_AES_QR_KEY_128";
        private static readonly String AES_QR_IV_128 = "YOUR_AES_QR_IV_128";

        //aes 128 bits for offline qr code
        //aes 128 for setting

        internal static String decrpytQRCode(String content)
        {
            // This character's code is the shuffle distance. Index 0 is never swapped, so it
            // survives unchanged. Empty input throws IndexOutOfRangeException here.
            int bits = content[0];
            int len = content.Length;
            // Trailing '=' characters are left out of len, so the swaps only touch what comes
            // before them, but they stay in the string that is decrypted.
            for (int i = len - 1; i >= 0; i--)
            {
                if (content[i] != '=')
                {
                    break;
                }
                len = len - 1;
            }
            char[] chars = content.ToCharArray();
            // With len 5 and a first character of 'B' (66), i=4 gives a=70%5=0, which is raised to
            // 1, and b=-62%5=-2, which plus 5 gives 3, so positions 1 and 3 swap.
            for (int i = len - 1; i > 0; i--)
            {
                int a = (i + bits) % len;
                if (a == 0)
                {
                    a = a + 1;
                }

                int b = (i - bits) % len;
                // C# % keeps the sign of the dividend with a magnitude below len, so adding len
                // once is enough.
                if (b < 0)
                {
                    b = b + len;
                }
                if (b == 0)
                {
                    b = b + 1;
                }
                char a1 = chars[a];
                chars[a] = chars[b];
                chars[b] = a1;
            }
            content = new String(chars);
            String result = null;
            try
            {
                result = AES.decrypt256(Utility.Utility.DeString(AES_KEY), Utility.Utility.DeString(AES_IV), content);
            }
            catch (System.SystemException e)
            {
                Console.WriteLine(e);
                // content already holds the unshuffled string, so V2 retries the 256-bit
                // decryption and then the old pair. An exception from that last attempt reaches
                // the caller.
                result = decrpytQRCodeV2(content);
            }
            return result;
        }

        internal static String decrpytQRCodeV2(String content)
        {
            String result = null;
            try
            {
                result = AES.decrypt256(Utility.Utility.DeString(AES_KEY), Utility.Utility.DeString(AES_IV), content);
            }
            catch (System.SystemException e)
            {
                Console.WriteLine(e);
                result = AES.decrypt128(Utility.Utility.DeString(AES_KEY_OLD), Utility.Utility.DeString(AES_IV_OLD), content);
            }
            return result;
        }

        /// <summary>
        /// 本地加密处理用户设置 AES128
        /// </summary>
        internal static String encrpytSetting(String setting)
        {
            String encryptKey = AppSetting.SettingAESEncryptionKey;
            if (encryptKey == null)
            {
                // The key is saved before encrypting so that later calls reuse it. Its UTF-8 form
                // must be a legal AES key length.
                encryptKey = Utility.Utility.RandomString(16);
                AppSetting.SettingAESEncryptionKey = encryptKey;
            }
            String encryptIv = AppSetting.SettingAESEncryptionIV;
            if (encryptIv == null)
            {
                encryptIv = Utility.Utility.RandomString(16);
                AppSetting.SettingAESEncryptionIV = encryptIv;
            }
            return AES.encrypt128(encryptKey, encryptIv, setting);
        }

        internal static String decryptSetting(String setting)
        {
            String encryptKey = AppSetting.SettingAESEncryptionKey;
            if (encryptKey == null)
            {
                encryptKey = Utility.Utility.RandomString(16);
                AppSetting.SettingAESEncryptionKey = encryptKey;
            }
            String encryptIv = AppSetting.SettingAESEncryptionIV;
            if (encryptIv == null)
            {
                encryptIv = Utility.Utility.RandomString(16);
                AppSetting.SettingAESEncryptionIV = encryptIv;
            }
             // If no key was stored, the freshly generated one cannot match existing data, so the
             // SETTING pair is tried. A failure there propagates.
             try {
            return AES.decrypt128(encryptKey, encryptIv, setting);
             }
             catch (Exception) {
                return AES.decrypt128(Utility.Utility.DeString(AES_KEY_SETTING), Utility.Utility.DeString(AES_IV_SETTING), setting);
             }
        }

        internal static String encrpytQRString(String qrString)
        {
            String key = AES_QR_KEY_128;
            String iv = AES_QR_IV_128;
            //aes 128 bits for offline qr code
            return AES.encrypt128(key, iv, qrString);
        }

    }
}
