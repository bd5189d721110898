/*
 * Carries company, user, code, device and one-time-password strings together as public fields.
 */
namespace itoken.Model
{
    public class QRObject
    {
        public string companyId;
        public string username;
        public string code;
        public string deviceToken;
        public string deviceModel;
        public string deviceTime;
        public string otp;
    }
}
