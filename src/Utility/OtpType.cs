/*
 * Selects counter-based HOTP (0) or time-based TOTP (1) one-time passwords.
 */
namespace itoken.Utility
{
    public enum OtpType
    {
        HOTP = 0,
        TOTP = 1
    }
}
