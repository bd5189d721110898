/*
 * Holds one token account's company, user and server details, and turns the persisted AccountRealm
 * record into this object and back. The TOTP is cached in a private field that the companyId,
 * username and code setters clear, so the next GetTOTP call rebuilds it from current values. The
 * logo and banner helpers resolve relative file names against the account's server, or the app's
 * service address when it has none. The name helpers fall back from localized short name to
 * default short name to localized full name.
 */
using System;

namespace itoken.Model
{
    public class Account
    {
        private long _companyId;
        public long companyId
        {
            get { return _companyId; }
            set
            {
                _companyId = value;
                // Dropping the cache makes GetTOTP build a new TOTP from the current companyId,
                // username, code and version; the username and code setters do the same.
                totp = null;
            }
        }

        public string companyName { get; set; }
        public string companyName_ZH_TW { get; set; }
        public string companyName_ZH_CN { get; set; }
        public string companyShortName { get; set; }
        public string companyShortName_ZH_TW { get; set; }
        public string companyShortName_ZH_CN { get; set; }

        public string companyLogo { get; set; }
        public string companyBanner { get; set; }

        public string accountNo { get; set; }
        public string nickname { get; set; }

        private string _username;
        public string username
        {
            get { return _username; }
            set
            {
                _username = value;
                totp = null;
            }
        }

        private string _code;
        public string code
        {
            get { return _code; }
            set
            {
                _code = value;
                totp = null;
            }
        }

        public string server { get; set; }

        public int version { get; set; }

        public long deviceId { get; set; }

        public long codeLastUpdatedTS { get; set; }

        public string newCode { get; set; }

        /// <summary>
        /// Null means it must be rebuilt before use. It is not part of AccountRealm, so an Account
        /// restored from storage starts without one.
        /// </summary>
        private TOTP totp;

        public Account()
        {

        }

        /// <summary>
        /// The companyId, username and code assignments pass through their setters, so totp stays
        /// null until GetTOTP is first called.
        /// </summary>
        public Account(AccountRealm rlmObj)
        {
            this.companyId = rlmObj.CompanyId;
            this.companyName = rlmObj.CompanyName;
            this.companyName_ZH_TW = rlmObj.CompanyName_ZH_TW;
            this.companyName_ZH_CN = rlmObj.CompanyName_ZH_CN;
            this.companyShortName = rlmObj.CompanyShortName;
            this.companyShortName_ZH_TW = rlmObj.CompanyShortName_ZH_TW;
            this.companyShortName_ZH_CN = rlmObj.CompanyShortName_ZH_CN;
            this.companyLogo = rlmObj.CompanyLogo;
            this.companyBanner = rlmObj.CompanyBanner;
            this.accountNo = rlmObj.AccountNo;
            this.username = rlmObj.Username;
            this.server = rlmObj.Server;
            this.version = rlmObj.Version;
            this.code = rlmObj.Code;
            this.deviceId = rlmObj.DeviceId;
            this.codeLastUpdatedTS = rlmObj.CodeLastUpdatedTS;
            this.newCode = rlmObj.NewCode;
            this.nickname = rlmObj.Nickname;
        }

        /// <summary>
        /// This is an overload, not an override of object.Equals, so collections using default
        /// equality don't call it. Company ids and usernames are compared ordinally and
        /// case-sensitively. Servers are compared only when this account's server is non-null; a
        /// null server here ignores the other account's server. A null account or account.username
        /// throws NullReferenceException.
        /// </summary>
        public bool Equals(Account account)
        {
            if (this.server == null)
            {
                return account.companyId == this.companyId && account.username.Equals(this.username);
            }
            else
            {
                return account.companyId == this.companyId && account.username.Equals(this.username) && this.server.Equals(account.server);
            }
        }

        /// <summary>
        /// The setters clear totp first, and then a fresh TOTP is built at once, so GetTOTP returns
        /// it without rebuilding.
        /// </summary>
        public void setInfo(long companyId, string username, string code, int version)
        {
            this.companyId = companyId;
            this.username = username;
            this.code = code;
            this.version = version;
            totp = new TOTP(this.companyId, this.username, this.code, this.version);
        }

        /// <summary>
        /// Returns null for a null or empty logo, builds a full URL for a bare file name, and
        /// returns absolute URLs as they are except for one host rewrite.
        /// </summary>
        public string GetFullCompanyLogo()
        {
            if (string.IsNullOrEmpty(companyLogo))
            {
                return null;
            }

            // The prefix check is case-insensitive and also matches "https".
            if (!companyLogo.StartsWith("http", StringComparison.InvariantCultureIgnoreCase))
            {
                string service = null;
                if (string.IsNullOrEmpty(server))
                {
                    service = AppSetting.GetServiceAddress();
                }
                else
                {
                    service = server;
                }


                if (!service.EndsWith("/", StringComparison.InvariantCultureIgnoreCase)) service += "/";

                if (!service.StartsWith("http", StringComparison.InvariantCultureIgnoreCase)) { service = "https://" + service; }

                return service + "MobileAPI/images/" + companyLogo;
            }
            else
            {
                // The rewritten value is stored back into companyLogo, so this getter changes the
                // field, and later calls and ToAccountRealm see the new value.
                companyLogo = companyLogo.Replace("https://203.0.113.10:9443/", "https://testing.tokenservice.example:9443/");
                return companyLogo;
            }
        }
        /// <summary>
        /// Resolves the banner the same way GetFullCompanyLogo resolves the logo, including writing
        /// a rewritten absolute URL back into companyBanner.
        /// </summary>
        public string GetFullCompanyBanner()
        {
            if (string.IsNullOrEmpty(companyBanner))
            {
                return null;
            }

            if (!companyBanner.StartsWith("http", StringComparison.InvariantCultureIgnoreCase))
            {
                string service = null;
                if (string.IsNullOrEmpty(server))
                {
                    service = AppSetting.GetServiceAddress();
                }
                else
                {
                    service = server;
                }


                if (!service.EndsWith("/", StringComparison.InvariantCultureIgnoreCase)) service += "/";

                if (!service.StartsWith("http", StringComparison.InvariantCultureIgnoreCase)) { service = "https://" + service; }

                return service + "MobileAPI/images/" + companyBanner;
            }
            else
            {
                companyBanner = companyBanner.Replace("https://203.0.113.10:9443/", "https://testing.tokenservice.example:9443/");
                return companyBanner;
            }
        }

        /// <summary>
        /// Fallback order: the short name for TChinese or SChinese, then the default short name,
        /// then GetLocalizedName for the same language. Other languages skip straight to the
        /// default short name.
        /// </summary>
        public string GetLocalizedShortName(Langauge lang)
        {
            switch (lang)
            {
                case Langauge.TChinese:
                    if (!string.IsNullOrEmpty(companyShortName_ZH_TW))
                    {
                        return companyShortName_ZH_TW;
                    }
                    break;
                case Langauge.SChinese:
                    if (!string.IsNullOrEmpty(companyShortName_ZH_CN))
                    {
                        return companyShortName_ZH_CN;
                    }
                    break;
            }

            if (!string.IsNullOrEmpty(companyShortName))
            {
                return companyShortName;
            }

            // Reached only when every short name that applies is null or empty.
            return GetLocalizedName(lang);
        }

        public string GetLocalizedName(Langauge lang)
        {
            switch (lang)
            {
                case Langauge.TChinese:
                    if (!string.IsNullOrEmpty(companyName_ZH_TW))
                    {
                        return companyName_ZH_TW;
                    }
                    break;
                case Langauge.SChinese:
                    if (!string.IsNullOrEmpty(companyName_ZH_CN))
                    {
                        return companyName_ZH_CN;
                    }
                    break;
            }

            // The result may be null or empty when companyName itself is unset.
            return companyName;
        }

        /// <summary>
        /// Prefers the account number and falls back to the username when accountNo is null or
        /// empty.
        /// </summary>
        public string GetDisplayName()
        {
            string acctInfo = null;
            if (!string.IsNullOrEmpty(this.accountNo))
            {
                acctInfo = accountNo;
            }
            else
            {
                acctInfo = username;
            }

            return acctInfo;
        }

        internal AccountRealm ToAccountRealm()
        {
            // Index is always written as 0.
            var account = new AccountRealm
            {
                AccountNo = this.accountNo,
                CompanyId = this.companyId,
                CompanyName = this.companyName,
                CompanyName_ZH_TW = this.companyName_ZH_TW,
                CompanyName_ZH_CN = this.companyName_ZH_CN,
                CompanyShortName = this.companyShortName,
                CompanyShortName_ZH_TW = this.companyShortName_ZH_TW,
                CompanyShortName_ZH_CN = this.companyShortName_ZH_CN,
                CompanyLogo = this.companyLogo,
                CompanyBanner = this.companyBanner,
                Username = this.username,
                Server = this.server,
                Version = this.version,
                Code = this.code,
                Index = 0,
                DeviceId = this.deviceId,
                CodeLastUpdatedTS = this.codeLastUpdatedTS,
                NewCode = this.newCode,
                Nickname = this.nickname
            };

            return account;
        }

        /// <summary>
        /// Built lazily and cached until a companyId, username or code setter clears it.
        /// </summary>
        internal TOTP GetTOTP()
        {
            if (totp == null)
            {
                totp = new TOTP(this.companyId, this.username, this.code, this.version);
            }
            return totp;
        }
    }
}
