/*
 * Lists the hash choices for OTP codes; MD5 is numbered 10, separate from the others at 1 to 3.
 */
namespace itoken.Utility
{
    public enum OtpAlgorithm
    {
        MD5 = 10,
        SHA1 = 1,
        SHA256 = 2,
        SHA512 = 3
    }
}
