/*
 * Checks the OTP building blocks. OtpAuthenticator is tested for TOTP with SHA-1 and SHA-256
 * against fixed vectors and against a hash computed here. Base32 is tested for encoding and
 * decoding, and Account and TOTP codes are shown to depend on salt and device.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using itoken.Model;
using itoken.Utility;
using Xunit;

namespace Security.Tests
{
    public class OtpTests
    {
        /// <summary>
        /// ASCII seeds of 20 and 32 bytes, the key lengths used by the SHA-1 and SHA-256 vectors.
        /// </summary>
        static readonly byte[] Seed20 = Encoding.ASCII.GetBytes("12345678901234567890");
        static readonly byte[] Seed32 = Encoding.ASCII.GetBytes("12345678901234567890123456789012");

        [Theory]
        [InlineData(59L, "287082", "119246")]
        [InlineData(1111111109L, "081804", "084774")]
        [InlineData(20000000000L, "353130", "737706")]
        public void TotpMatchesRfc6238Vectors(long unixTime, string sha1, string sha256)
        {
            var time = DateTimeOffset.FromUnixTimeSeconds(unixTime).UtcDateTime;
            Assert.Equal(sha1, new OtpAuthenticator(OtpType.TOTP, OtpAlgorithm.SHA1, Seed20).GetOtp(0, time));
            Assert.Equal(sha256, new OtpAuthenticator(OtpType.TOTP, OtpAlgorithm.SHA256, Seed32).GetOtp(0, time));
        }

        [Fact]
        public void TotpOfNowIsTheTruncatedHmacOfTheCurrentStep()
        {
            var otp = new OtpAuthenticator(OtpType.TOTP, OtpAlgorithm.SHA256, Seed32) { TotpInterval = 30 };
            var now = DateTimeOffset.UtcNow;
            // The step is Unix seconds divided by 30, taken as an 8-byte big-endian counter.
            // Reverse is there because BitConverter gives little-endian bytes on the usual
            // platforms. For example, second 59 gives step 1, bytes 00 00 00 00 00 00 00 01.
            var step = BitConverter.GetBytes(now.ToUnixTimeSeconds() / 30).Reverse().ToArray();
            var hash = new HMACSHA256(Seed32).ComputeHash(step);
            // The low four bits of the last byte pick the offset. For example, 0x5A gives offset
            // 10, so bytes 10 to 13 are read, the top bit is cleared, the value is taken mod
            // 1000000 and it is padded to six digits.
            int offset = hash[31] & 15;
            var expected = (((hash[offset] & 0x7f) << 24 | hash[offset + 1] << 16 | hash[offset + 2] << 8 | hash[offset + 3]) % 1000000).ToString("D6");
            Assert.Equal(expected, otp.GetOtp(0, now.UtcDateTime));
        }

        [Theory]
        [InlineData("", "")]
        [InlineData("f", "MY======")]
        [InlineData("fo", "MZXQ====")]
        [InlineData("foo", "MZXW6===")]
        [InlineData("foob", "MZXW6YQ=")]
        [InlineData("fooba", "MZXW6YTB")]
        [InlineData("foobar", "MZXW6YTBOI======")]
        public void Base32RoundTripsRfc4648Vectors(string text, string encoded)
        {
            var bytes = Encoding.ASCII.GetBytes(text);
            // Padded output fills to a multiple of eight characters: one byte is 8 bits, so two
            // characters plus six pad signs.
            Assert.Equal(encoded, Base32.Encode(bytes, true));
            Assert.Equal(encoded.TrimEnd('='), Base32.Encode(bytes, false));
            Assert.Equal(bytes, Base32.Decode(encoded));
            // Decode also accepts lowercase text without padding.
            Assert.Equal(bytes, Base32.Decode(encoded.TrimEnd('=').ToLowerInvariant()));
        }

        [Fact]
        public void Base32RejectsCharactersOutsideItsAlphabet()
        {
            // The digit 1 is outside the alphabet, which uses only A to Z and 2 to 7.
            Assert.Throws<FormatException>(() => Base32.Decode("MZ1W"));
        }

        [Fact]
        public void AccountTotpIsSixDigitsStableInItsStepAndDependsOnSaltAndDevice()
        {
            TestPhone.Boot();
            var account = new Account();
            account.setInfo(1001, "alice", "salt-one", 2);
            var code = account.GetTOTP().getOTP();
            Assert.Matches("^[0-9]{6}$", code);
            var left = account.GetTOTP().getTimeOutInSec();
            Assert.InRange(left, 1, 30);
            // With one second left, the step may roll over between calls, so equality is checked
            // only when more time remains.
            if (left > 1)
                Assert.Equal(code, account.GetTOTP().getOTP());

            var other = new Account();
            other.setInfo(1001, "alice", "salt-two", 2);
            Assert.NotEqual(code, other.GetTOTP().getOTP());

            // A fresh boot on a new folder drops the cached device id, and the same inputs must
            // then give another code.
            TestPhone.Boot();
            Assert.NotEqual(code, new TOTP(1001, "alice", "salt-one", 2).getOTP());
        }
    }
}
