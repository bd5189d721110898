using Xamarin.Essentials;

namespace itoken.Utility
{
    //Contract
    // to provide method for implement OTP cache
    public interface ICachingProvider
    {
        /// <summary>
        /// Marks a single token of the given OTP type as cancelled in the cache.
        /// </summary>
        void CancelToken(OtpType type, string token);
        void CancelTokens(OtpType type, System.Collections.Generic.IEnumerable<string> tokens);
        /// <summary>
        /// Checks a token against the cache.
        /// </summary>
        bool ValidateToken(string token);
    }
}
