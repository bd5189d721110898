using System;
using itoken.Utility;

namespace itoken.Crypto
{
    static class Crypto
    {
        private static readonly String AES_KEY =  "";
        private static readonly String AES_IV =  "";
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
            int bits = content[0];
            int len = content.Length;
            for (int i = len - 1; i >= 0; i--)
            {
                if (content[i] != '=')
                {
                    break;
                }
                len = len - 1;
            }
            char[] chars = content.ToCharArray();
            for (int i = len - 1; i > 0; i--)
            {
                int a = (i + bits) % len;
                if (a == 0)
                {
                    a = a + 1;
                }

                int b = i - bits;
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
