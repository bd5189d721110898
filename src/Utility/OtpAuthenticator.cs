/*
 * Computes a one-time password by taking an HMAC over the 8-byte big-endian counter. Dynamic
 * truncation then turns the hash into a 31-bit number, which is taken modulo a million and padded
 * with zeros to six digits. For TOTP the counter is replaced by the Unix time in seconds divided
 * by TotpInterval. The HMAC algorithm comes from the constructor, and any value not listed uses
 * SHA-1.
 */
using System;
using System.Security.Cryptography;

namespace itoken.Utility
{
    /// <summary>
    /// Six-digit one-time passwords: HOTP (RFC 4226) from a counter, or TOTP (RFC 6238) from the time
    /// step of TotpInterval seconds.
    /// </summary>
    public class OtpAuthenticator
    {
        private const int DIGITS = 6;

        private readonly OtpType _type;
        private readonly OtpAlgorithm _algorithm;
        private readonly byte[] _secret;

        public int TotpInterval { get; set; } = 30;

        public OtpAuthenticator(OtpType type, OtpAlgorithm algorithm, byte[] secret)
        {
            _type = type;
            _algorithm = algorithm;
            _secret = secret;
        }

        /// <summary>
        /// HOTP uses the counter; TOTP uses the time, now when null.
        /// </summary>
        public string GetOtp(long counter, DateTime? time)
        {
            if (_type == OtpType.TOTP)
            {
                var utc = (time ?? DateTime.UtcNow).ToUniversalTime();
                // For example, 90 seconds after the epoch with the default interval of 30 gives
                // counter 3; a TotpInterval of 0 throws DivideByZeroException.
                counter = new DateTimeOffset(utc).ToUnixTimeSeconds() / TotpInterval;
            }

            var message = BitConverter.GetBytes(counter);
            // The counter is hashed in big-endian order, so on a little-endian machine the bytes
            // are reversed first.
            if (BitConverter.IsLittleEndian)
            {
                Array.Reverse(message);
            }
            var hash = CreateHmac().ComputeHash(message);
            // The low 4 bits of the last hash byte give an offset from 0 to 15; the 4 bytes
            // starting there, with the top bit cleared, form the number.
            int offset = hash[hash.Length - 1] & 0x0f;
            int binary = (hash[offset] & 0x7f) << 24 | hash[offset + 1] << 16 | hash[offset + 2] << 8 | hash[offset + 3];
            // For example, 1234567890 % 1000000 gives 234567, and a result of 42 is padded to
            // 000042.
            return (binary % 1000000).ToString("D" + DIGITS);
        }

        private HMAC CreateHmac()
        {
            switch (_algorithm)
            {
                case OtpAlgorithm.MD5:
                    return new HMACMD5(_secret);
                case OtpAlgorithm.SHA256:
                    return new HMACSHA256(_secret);
                case OtpAlgorithm.SHA512:
                    return new HMACSHA512(_secret);
                default:
                    return new HMACSHA1(_secret);
            }
        }
    }
}
