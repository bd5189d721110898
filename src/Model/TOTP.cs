/*
 * Generates time-based one-time passwords with SHA-256 from a key tied to this device. The
 * constructor derives the key once through getKey and configures an OtpAuthenticator with a
 * 30-second step. getOTP then returns the current code, and the two timeout methods report how
 * long until that code rolls over.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using itoken.Utility;


namespace itoken.Model
{
    internal class TOTP
    {
       
        public static readonly int TIME_INTERVAL_IN_SEC = 30;
        /// <summary>
        /// Lets the millisecond countdown use the same window: 30 * 1000 = 30000.
        /// </summary>
        public static readonly int TIME_INTERVAL_IN_MILLISEC = TIME_INTERVAL_IN_SEC * 1000;
        OtpAuthenticator otp;
        public TOTP(long companyId, String username, String salt, int version)
        {
            byte[] key = getKey(companyId, username, salt, version);
            otp = new OtpAuthenticator(OtpType.TOTP, OtpAlgorithm.SHA256, key);
            otp.TotpInterval = TIME_INTERVAL_IN_SEC;
        }

        /// <summary>
        /// Fills a fixed template and hashes its UTF-8 bytes with SHA-256, so the key is always 32
        /// bytes and changes with the device ID.
        /// </summary>
        private byte[] getKey(long companyId, String username, String salt, int version)
        {
            Hardware hardware = Hardware.Default;
            var deviceId = hardware.DeviceId;

            StringBuilder sb = new StringBuilder(25);
            string base_string = null;

            // Version 2 or later with a non-empty salt uses only the salt and device ID. Otherwise
            // the key comes from companyId, username, a fixed company value and the device ID.
            if (version >= 2 && !String.IsNullOrEmpty(salt))
            {
                sb.Append('b');
                sb.Append('g');
                sb.Append('A');
                sb.Append('E');
                sb.Append("{0}");//salt
                sb.Append('f');
                sb.Append('r');
                sb.Append('E');
                sb.Append('4');
                sb.Append("{1}");//deviceId
                sb.Append('g');
                sb.Append('l');
                sb.Append('L');
                sb.Append('0');
                sb.Append('D');
                sb.Append('d');
                sb.Append('1');
              
                base_string = String.Format(sb.ToString(), salt, deviceId);
            }
            else
            {
                sb.Append('d');
                sb.Append('g');
                sb.Append('h');
                sb.Append('1');
                sb.Append("{0}");//companyId
                sb.Append('f');
                sb.Append('D');
                sb.Append('l');
                sb.Append("{1}");//username
                sb.Append('g');
                sb.Append('4');
                sb.Append('3');
                sb.Append('x');
                sb.Append("{2}");//company
                sb.Append('_');
                sb.Append('_');
                sb.Append("{3}");//deviceId

                base_string = String.Format(sb.ToString(), companyId, username, "CONTOSO", deviceId);
            }
            
            byte[] buf = Encoding.UTF8.GetBytes(base_string);
            return new SHA256Managed().ComputeHash(buf);
        }

        public String getOTP()
        {
            return otp.GetOtp(0, null);
        }

        /// <summary>
        /// Example: at Unix second 95, 95 % 30 = 5, so 25 seconds remain. The result always lies
        /// between 1 and 30.
        /// </summary>
        public int getTimeOutInSec()
        {
            //TOTP TIME_INTERVAL = 30 seconds
            return TIME_INTERVAL_IN_SEC - (int)(DateTimeOffset.UtcNow.ToUnixTimeSeconds() % TIME_INTERVAL_IN_SEC);
        }
        public int getTimeOutInMilliseconds()
        {
            //TOTP TIME_INTERVAL = 30 seconds
            return TIME_INTERVAL_IN_MILLISEC - (int)(DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() % TIME_INTERVAL_IN_MILLISEC);
        }
        
    }
}
