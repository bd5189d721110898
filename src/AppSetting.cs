/*
 * Gives typed access to persisted settings, backed by the cross-platform settings plugin for plain
 * preferences and an Android key-chain helper for sensitive values. The password, last-updated
 * timestamp, realm key and AES key and IV call Hardware.CheckIfSimulator on each access: they use
 * the key chain on a device and the plain settings store on a simulator. On a device, the password
 * and timestamp getters also move a value still found in plain settings into the key chain and
 * remove the plain copy. One lazily created key-chain helper is shared by all members. Other
 * members read app resources through the application context.
 */
using System;
using Plugin.Settings.Abstractions;
using Plugin.Settings;
using KeyChain.Net.XamarinAndroid;
using KeyChain.Net;
using Android.Content;
using itoken.Crypto;
using itoken.Model;
using itoken.Utility;
using System.Globalization;
using Resource = itoken.Droid.Resource;
using I18NPortable;

namespace itoken
{

    public static class AppSetting
    {
        public const bool UseGetDeviceIdApi = true;

        private static readonly string PasswordDefault = string.Empty;
        private static readonly bool TouchIdEnabledDefault = false;

        /// <summary>
        /// Returned by WebServiceAddress until a value is stored; GetServiceAddress then adds
        /// scheme and trailing slash as needed.
        /// </summary>
        private static readonly string WebServiceAddressDefault = "https://www.token-service.example";
        private static readonly bool DemoModeEnabledDefault = false;
        private static readonly bool DebugModeEnabledDefault = false;
        private static readonly bool AdvancedModeEnabledDefault = false;
        private static readonly bool UseSimplePasscodeDefault = false;

        private const string PasswordKey = "password_key";
        private const string TouchIdEnabledKey = "touch_id_enabled_key";
        private const string LanguageKey = "language_key";
        private const string WebServiceAddressKey = "web_service_key";
        private const string DemoModeEnabledKey = "demo_mode_enabled_key";
        private const string DebugModeEnabledKey = "debug_mode_enabled_key";
        private const string AdvancedModeEnabledKey = "advanced_mode_enabled_key";
        private const string LastUpdatedTimeKey = "last_updated_time_key";

        /// <summary>
        /// Holds the realm encryption key as Base32 text, not raw bytes.
        /// </summary>
        private const string RealmKey = "realm_key";

        // AES setting stored in keychain for seed encryption
        private const string SettingAESKey = "setting_aes_key";
        private const string SettingAESIV = "setting_aes_iv";

        /// <summary>
        /// Read with a default of true, so a missing entry means first run.
        /// </summary>
        private const string IsFirstRunKey = "is_first_run_key";
        private const string LastRunVersionKey = "last_run_version_key";
        private const string UseSimplePasscodeKey = "use_simple_passcode";

        static ISettings AppSettings
        {
            get
            {
                return CrossSettings.Current;
            }

        }

        private static IKeyChainHelper keyChainHelper;

        /// <summary>
        /// Removes only key-chain entries: password, last-updated time, realm key and the AES key
        /// and IV. Values held in plain settings, as on a simulator, and all other preferences are
        /// kept.
        /// </summary>
        internal static void ClearKeyChainValues()
        {
            var keystore = GetKeyChainHelper();
            keystore.DeleteKey(PasswordKey);
            keystore.DeleteKey(LastUpdatedTimeKey);
            keystore.DeleteKey(RealmKey);
            keystore.DeleteKey(SettingAESKey);
            keystore.DeleteKey(SettingAESIV);
        }

        /// <summary>
        /// Stores the password encrypted through Crypto.encrpytSetting and returns it decrypted;
        /// returns an empty string when nothing is stored.
        /// </summary>
        internal static string Password
        {
            get
            {
                if (!Hardware.CheckIfSimulator())
                {

                    var keyChain = GetKeyChainHelper();

                    // A plain-settings value is already encrypted; it is copied as is into the key
                    // chain, removed from settings and returned decrypted, so later reads take the
                    // key-chain path below.
                    string oldPassword = CrossSettings.Current.GetValueOrDefault(PasswordKey, PasswordDefault);
                    if (oldPassword.Length > 0)
                    {
                        keyChain.SaveKey(PasswordKey, oldPassword);
                        CrossSettings.Current.Remove(PasswordKey);
                        return Crypto.Crypto.decryptSetting(oldPassword);
                    }

                    // A null result means no key-chain entry, and the getter falls through to an
                    // empty string.
                    string password = keyChain.GetKey(PasswordKey);
                    if (password != null)
                    {
                        return Crypto.Crypto.decryptSetting(password);
                    }
                   

                } else
                {
                    string setting = CrossSettings.Current.GetValueOrDefault(PasswordKey, PasswordDefault);
                    if (setting.Length > 0)
                    {
                        return Crypto.Crypto.decryptSetting(setting);
                    }
                }

                return String.Empty;
            }
            set
            {
                if (!Hardware.CheckIfSimulator())
                {
                    var keyChain = GetKeyChainHelper();

                    // Removing the plain copy after saving matters: otherwise the getter's
                    // migration branch would find the old value and overwrite the key-chain entry
                    // with it.
                    keyChain.SaveKey(PasswordKey, Crypto.Crypto.encrpytSetting(value));

                    CrossSettings.Current.Remove(PasswordKey);

                }
                else
                {
                    CrossSettings.Current.AddOrUpdateValue(PasswordKey, Crypto.Crypto.encrpytSetting(value));
                }
            }
        }

        internal static bool TouchIdEnabled
        {
            get
            {
                return CrossSettings.Current.GetValueOrDefault(TouchIdEnabledKey, TouchIdEnabledDefault);
            }
            set
            {
                CrossSettings.Current.AddOrUpdateValue(TouchIdEnabledKey, value);
            }
        }

        internal static bool UseSimplePasscode
        {
            get
            {
                return CrossSettings.Current.GetValueOrDefault(UseSimplePasscodeKey, UseSimplePasscodeDefault);
            }
            set
            {
                CrossSettings.Current.AddOrUpdateValue(UseSimplePasscodeKey, value);
            }
        }

        internal static bool IsFirstRun
        {
            get
            {
                return CrossSettings.Current.GetValueOrDefault(IsFirstRunKey, true);

            }
            set
            {
                CrossSettings.Current.AddOrUpdateValue(IsFirstRunKey, value);
            }
        }

        internal static string LastRunVersion
        {
            get
            {
                return CrossSettings.Current.GetValueOrDefault(LastRunVersionKey, string.Empty);
            }
            set
            {
                CrossSettings.Current.AddOrUpdateValue(LastRunVersionKey, value);
            }
        }

        /// <summary>
        /// A stored choice wins; otherwise the language comes from the current UI culture by exact
        /// name. For example, "zh-TW" gives TChinese and "zh-CN" gives SChinese, while any name not
        /// listed, such as "fr-FR", stays English.
        /// </summary>
        internal static Langauge SelectedLanguage
        {
            get
            {
                var systemLanguage = Langauge.English;
                // ar,da,de,es,fi,fr,hi,it,ko,ms,nb,nl,"pt",ru,sv,th,tr, > English

                switch (CultureInfo.CurrentUICulture.Name)
                {
                    case "zh-CHT":
                        systemLanguage = Langauge.TChinese;
                        break;
                    case "zh-HK":
                        systemLanguage = Langauge.TChinese;
                        break;
                    case "zh-TW":
                        systemLanguage = Langauge.TChinese;
                        break;
                    case "zh-Hant":
                        systemLanguage = Langauge.TChinese;
                        break;
                    case "zh-CHS":
                        systemLanguage = Langauge.SChinese;
                        break;
                    case "zh-CN":
                        systemLanguage = Langauge.SChinese;
                        break;
                    case "zh-Hans":
                        systemLanguage = Langauge.SChinese;
                        break;
                }

                // The enum is saved as its integer value, so changing the enum's numbering changes
                // what existing saved choices mean.
                return (Langauge)CrossSettings.Current.GetValueOrDefault(LanguageKey, (int)systemLanguage);
            }
            set
            {
                CrossSettings.Current.AddOrUpdateValue(LanguageKey, (int)value);
                // The locale switches at once, so later translation lookups use the new language
                // without a restart.
                I18N.Current.Locale = LanguageHelper.GetLocale(value);
            }
        }

        internal static string WebServiceAddress
        {
            get
            {
                return CrossSettings.Current.GetValueOrDefault(WebServiceAddressKey, WebServiceAddressDefault);
            }
            set
            {
                CrossSettings.Current.AddOrUpdateValue(WebServiceAddressKey, value);
            }
        }

        internal static bool DemoModeEnabled
        {
            get
            {
                return CrossSettings.Current.GetValueOrDefault(DemoModeEnabledKey, DemoModeEnabledDefault);
            }
            set
            {
                CrossSettings.Current.AddOrUpdateValue(DemoModeEnabledKey, value);
            }
        }

        internal static bool DebugModeEnabled
        {
            get
            {
                return CrossSettings.Current.GetValueOrDefault(DebugModeEnabledKey, DebugModeEnabledDefault);
            }
            set
            {
                CrossSettings.Current.AddOrUpdateValue(DebugModeEnabledKey, value);
            }
        }

        internal static bool AdvancedModeEnabled
        {
            get
            {
                return CrossSettings.Current.GetValueOrDefault(AdvancedModeEnabledKey, AdvancedModeEnabledDefault);
            }
            set
            {
                CrossSettings.Current.AddOrUpdateValue(AdvancedModeEnabledKey, value);
            }
        }

        internal static string GetServiceAddress()
        {
            var serviceAddress = WebServiceAddress;
            if (!serviceAddress.StartsWith("http", StringComparison.Ordinal))
            {
                serviceAddress = string.Format("https://{0}", serviceAddress);
            }
            if (!serviceAddress.EndsWith("/", StringComparison.Ordinal))
            {
                serviceAddress += "/";
            }
            return serviceAddress;
        }

        /// <summary>
        /// Reads the plain-settings value first, 0 when absent; on a device a non-zero value is
        /// moved into the key chain, and otherwise the key-chain text is parsed.
        /// </summary>
        internal static long LastUpdatedTimestamp
        {
            get
            {
                var keystore = GetKeyChainHelper();

                long ts = CrossSettings.Current.GetValueOrDefault(LastUpdatedTimeKey, 0L);
                if (!Hardware.CheckIfSimulator())
                {
                    if (ts != 0)
                    {
                        // The moved value is returned directly; the removal makes the next read
                        // take the key-chain branch.
                        keystore.SaveKey(LastUpdatedTimeKey, ts.ToString());
                        CrossSettings.Current.Remove(LastUpdatedTimeKey);

                    }
                    else
                    {
                        string tsString = keystore.GetKey(LastUpdatedTimeKey);


                        if (tsString != null)
                        {
                            // TryParse sets ts to 0 when the text is not a valid long, so
                            // unreadable text reads as 0.
                            long.TryParse(tsString, out ts);
                        }
                    }
                }

                return ts;
            }
            set
            {
                if (!Hardware.CheckIfSimulator())
                {
                    
                    var keystore =  GetKeyChainHelper();

                    // Stored as decimal text because the key chain holds strings; the getter
                    // parses it back.
                    keystore.SaveKey(LastUpdatedTimeKey, value.ToString());
                    CrossSettings.Current.Remove(LastUpdatedTimeKey);
                    
                }
                else {
                    CrossSettings.Current.AddOrUpdateValue(LastUpdatedTimeKey, value);
                }

            }
        }

        /// <summary>
        /// Returns null when no key is stored, which GetRealmConfigV2 treats as the signal to
        /// generate and save a new key.
        /// </summary>
        internal static byte[] RealmEncryptionKey
        {
            get
            {

                if (!Hardware.CheckIfSimulator())
                {
                    var keystore = GetKeyChainHelper();
                    string realmKeyString = keystore.GetKey(RealmKey);
                    if (realmKeyString != null)
                    {
                        return Base32.Decode(realmKeyString);
                    }

                }
                else {
                    string realmKeyString = CrossSettings.Current.GetValueOrDefault(RealmKey, PasswordDefault);
                    // Only a stored non-empty string is decoded; otherwise the getter returns
                    // null.
                    if (realmKeyString.Length > 0) {

                        return Base32.Decode(realmKeyString);

                    }
                }

                return null;
            }
            set
            {
                if (!Hardware.CheckIfSimulator())
                {
                    GetKeyChainHelper().SaveKey(RealmKey, Base32.Encode(value, false));
                }
                else {

                    CrossSettings.Current.AddOrUpdateValue(RealmKey, Base32.Encode(value, false));
                }
            }
        }
        /// <summary>
        /// The AES key text is stored and returned without conversion; on a simulator an empty or
        /// missing setting gives null, and on a device the key-chain result is returned as is.
        /// </summary>
        internal static string SettingAESEncryptionKey
        {
            get
            {

                if (!Hardware.CheckIfSimulator())
                {
                    return GetKeyChainHelper().GetKey(SettingAESKey);

                }
                else {
                    

                        string key = CrossSettings.Current.GetValueOrDefault(SettingAESKey, "");

                        if (key.Length > 0)
                        {

                            return key;

                        }
                    
                }

                return null;
            }
            set
            {
                if (!Hardware.CheckIfSimulator())
                {
                    GetKeyChainHelper().SaveKey(SettingAESKey, value);
                }
                else {

                    CrossSettings.Current.AddOrUpdateValue(SettingAESKey, value);
                }
            }


        }

        /// <summary>
        /// Same storage rules as SettingAESEncryptionKey, applied to the IV entry.
        /// </summary>
        internal static string SettingAESEncryptionIV
        {
            get
            {

                if (!Hardware.CheckIfSimulator())
                {
                    return GetKeyChainHelper().GetKey(SettingAESIV);

                }
                else {
                    

                        string iv = CrossSettings.Current.GetValueOrDefault(SettingAESIV, "");

                        if (iv.Length > 0)
                        {

                            return iv;

                        }
                    
                }

                return null;
            }
            set
            {
                if (!Hardware.CheckIfSimulator())
                {
                    GetKeyChainHelper().SaveKey(SettingAESIV, value);
                }
                else {

                    CrossSettings.Current.AddOrUpdateValue(SettingAESIV, value);
                }
            }


        }


        /// <summary>
        /// Creates the helper on first use and reuses it afterwards; GetContext is passed as a
        /// delegate rather than a Context object.
        /// </summary>
        static IKeyChainHelper GetKeyChainHelper()
        {
            if (keyChainHelper == null)
            {
                // The fixed alias names the Android key store used for every key-chain entry in
                // this class.
                keyChainHelper = new KeyChainHelper(GetContext, "briroLorTokenKeyStore");
            }

            return keyChainHelper;
        }

        static Context GetContext()
        {
            return Android.App.Application.Context;
        }

        public static int[] GetCompanyId()
        {
            // Company ids come from an integer-array resource packaged with the app.
            return GetContext().Resources.GetIntArray(Resource.Array.companyId);
        }

        public static bool IsSharedApp()
        {
            // Any non-zero value in the integer resource counts as true.
            return GetContext().Resources.GetInteger(Resource.Integer.isSharedApp) != 0;
        }

        public static bool ShowCusImage()
        {
            // Always returns false.
            return false;
        }
    }
}
