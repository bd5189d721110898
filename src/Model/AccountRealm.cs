/*
 * Stores one account record in a Realm database: company display names, logo and banner, server,
 * account number, code, version and device ID, plus QR data. UpdateCompanyInfo and UpdateAccount
 * copy fields from Company and Account objects into this record. Response is a plain class with an
 * error code and message, a device ID, a salt and a device token.
 */
using Newtonsoft.Json;
using System;
using Realms;
using PropertyChanged;
using itoken.Droid;
using itoken.View;

namespace itoken.Model
{
    public class AccountRealm : RealmObject
    {
        /// <summary>
        /// Every property here carries DoNotNotify, which keeps the PropertyChanged weaver from
        /// adding change notification to it.
        /// </summary>
        [DoNotNotify]
        public long CompanyId { get; set; }
        [DoNotNotify]
        public string CompanyName { get; set; }
        [DoNotNotify]
        public string CompanyName_ZH_TW { get; set; }
        [DoNotNotify]
        public string CompanyName_ZH_CN { get; set; }
        [DoNotNotify]
        public string CompanyShortName { get; set; }
        [DoNotNotify]
        public string CompanyShortName_ZH_TW { get; set; }
        [DoNotNotify]
        public string CompanyShortName_ZH_CN { get; set; }
        [DoNotNotify]
        public string CompanyLogo { get; set; }
        [DoNotNotify]
        public string CompanyBanner { get; set; }
        [DoNotNotify]
        public string Server { get; set; }
        [DoNotNotify]
        public string AccountNo { get; set; }
        [DoNotNotify]
        public string Nickname { get; set; }
        [DoNotNotify]
        public string Username { get; set; }
        [DoNotNotify]
        public string Code { get; set; }
        [DoNotNotify]
        public int Version { get; set; }
        [DoNotNotify]
        public long DeviceId { get; set; }
        [DoNotNotify]
        public long CodeLastUpdatedTS { get; set; }
        [DoNotNotify]
        public string NewCode { get; set; }
        [DoNotNotify]
        public string QrJson { get; set; }
        [DoNotNotify]
        public string QrRegisterJson { get; set; }
        [DoNotNotify]
        public string QrBmp { get; set; }
        [DoNotNotify]
        public int Index { get; set; }

        /// <summary>
        /// Copies only the eight logo, banner and name fields. Server, account fields and QR data
        /// keep their values. If this object is managed by a Realm, call this inside a write
        /// transaction or Realm throws.
        /// </summary>
        public void UpdateCompanyInfo(Company company)
        {
            this.CompanyLogo = company.logo;
            this.CompanyBanner = company.banner;
            this.CompanyName = company.name;
            this.CompanyName_ZH_CN = company.name_ZH_CN;
            this.CompanyName_ZH_TW = company.name_ZH_TW;
            this.CompanyShortName = company.shortname;
            this.CompanyShortName_ZH_CN = company.shortname_ZH_CN;
            this.CompanyShortName_ZH_TW = company.shortname_ZH_TW;
        }

        /// <summary>
        /// Copies four fields. CodeLastUpdatedTS and NewCode are left unchanged, so callers must
        /// set them separately.
        /// </summary>
        public void UpdateAccount(Account account)
        {
            this.AccountNo = account.accountNo;
            this.Code = account.code;
            this.Version = account.version;
            this.DeviceId = account.deviceId;
        }

    }
    public class Response
    {
        public int errorCode { get; set; }
        public string errorMessage { get; set; }
        public long deviceId { get; set; }
        public string salt { get; set; }
        public string device_token { get; set; }

        /// <summary>
        /// This parameterless constructor lets Newtonsoft.Json create an instance before it fills
        /// the properties.
        /// </summary>
        public Response() { }

        /// <summary>
        /// Sets only the error fields. deviceId stays 0, and salt and device_token stay null.
        /// </summary>
        public Response(int errorCode, string errorMessage)
        {
            this.errorCode = errorCode;
            this.errorMessage = errorMessage;
        }
    }
}
