/*
 * Shared numeric codes and settings: negative error codes, a support contact, a host for
 * reachability checks, and time values in milliseconds for the token progress display and periodic
 * refreshes.
 */
using System;
namespace itoken
{
    public class Constant
    {
		// common error code
		public const Int32 ERROR_NETWORK = -999;
		public const Int32 ERROR_JSON = -998;
		public const Int32 ERROR_SERVER_URL = -997;

		// http API error code
		public const Int32 ERROR_USER_NOT_FOUND = -102;
		public const Int32 ERROR_USER_DISABLED = -108;
		public const Int32 ERROR_INCORRECT_ACTIVATION_CODE = -105;
		public const Int32 ERROR_USER_ALREADY_ACTIVATED = -109;
		public const Int32 ERROR_QR_CODE_EXPIRED = -116;
		public const Int32 ERROR_FAIL_TO_SEND_REG_SUCCESS_EMAIL = -401; //A success email is sent if a registration succeeds

		public const Int32 ERROR_COMPANY_NOT_FOUND = -201;

        public static readonly String SUPPORT_EMAIL = "support@token-service.example";

		public static readonly string URL_FOR_REACHABILITY = "www.google.com";
	
		public const Int32 TOKEN_PROGRESS_REFRESH_TIME = 200;
		public const Int32 TOKEN_PROGRESS_ALERT_START = 5 * 1000;
        public const Int32 TOKEN_PROGRESS_ALERT_INTERVAL = 500;
        /// <summary>
        /// 10 × 24 × 3600 × 1000 = 864,000,000 ms, or ten days. Int32 holds up to about 24.8 days
        /// in milliseconds, so a longer constant interval would overflow and fail to compile.
        /// </summary>
        public const Int32 COMPANY_LIST_REFRESH_INTERVAL = 10 * 24 * 3600 * 1000;
        /// <summary>
        /// 8 × 24 × 3600 × 1000 = 691,200,000 ms, or eight days.
        /// </summary>
        public const Int32 TOKEN_SALT_REFRESH_INTERVAL = 8 * 24 * 3600 * 1000;
    }
}
