/*
 * Checks what the app does when booted on a files folder and again on the same folder as a new
 * process. It covers first-run clearing of the keychain and keeping the Realm key and data across
 * runs. It also covers resetting the company timestamp on a version change and moving a
 * version-one database into the encrypted version-two file. The last checks are keeping the
 * password in the keychain and choosing the language and service address.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using itoken;
using itoken.Model;
using I18NPortable;
using itoken.Utility;
using KeyChain.Net.XamarinAndroid;
using Plugin.Settings;
using Realms;
using Xunit;

namespace Security.Tests
{
    public class StartupTests
    {
        /// <summary>
        /// A new helper on each use, opening the keychain under the name the app reads the password
        /// from.
        /// </summary>
        static KeyChainHelper KeyStore => new KeyChainHelper(() => Android.App.Application.Context, "briroLorTokenKeyStore");

        [Fact]
        public void FirstRunClearsTheKeychainAndLaterRunsKeepTheData()
        {
            var dir = TestPhone.NewFolder();
            // A keychain file written before the first boot stands for data from an earlier
            // install, and the first run must remove its key.
            File.WriteAllText(Path.Combine(dir, "keychain-briroLorTokenKeyStore.json"), "{\"password_key\":\"left from an old install\"}");
            var phone = TestPhone.Boot(dir);
            Assert.Null(KeyStore.GetKey("password_key"));
            // The first boot records the run, so the current version is stored and IsFirstRun
            // reads false.
            Assert.Equal("1.0.0", AppSetting.LastRunVersion);
            Assert.False(AppSetting.IsFirstRun);
            Assert.Equal("Settings", "SettingPage.Title".Translate());
            // A missing translation key comes back wrapped in marker signs.
            Assert.Equal("⛔No.Such.Key⛔", "No.Such.Key".Translate());
            var realmKey = AppSetting.RealmEncryptionKey;
            // The Realm key is a 64-character string created on the first run.
            Assert.Equal(64, realmKey.Length);

            var realm = App.GetRealmInstance();
            realm.Write(() => realm.Add(new AccountRealm { CompanyId = 1001, Username = "alice", Server = "http://127.0.0.1:1/" }, false));
            AppSetting.LastUpdatedTimestamp = 1234;

            // Booting again on the same folder must keep the key, the account and the timestamp.
            TestPhone.Boot(dir);
            Assert.Equal(realmKey, AppSetting.RealmEncryptionKey);
            Assert.Equal("alice", itoken.Manager.AccountManager.Instance.GetAccountList().Single().username);
            Assert.Equal(1234, AppSetting.LastUpdatedTimestamp);
            // phone is the first boot's phone, and its error list must stay empty.
            Assert.Empty(phone.Errors);
        }

        [Fact]
        public void AChangedVersionResetsTheCompanyTimestamp()
        {
            var dir = TestPhone.NewFolder();
            TestPhone.Boot(dir);
            AppSetting.LastUpdatedTimestamp = 1234;
            // An older stored version makes the next boot zero the company timestamp and store the
            // current version.
            AppSetting.LastRunVersion = "0.9";
            TestPhone.Boot(dir);
            Assert.Equal(0, AppSetting.LastUpdatedTimestamp);
            Assert.Equal("1.0.0", AppSetting.LastRunVersion);
        }

        [Fact]
        public void AVersionOneRealmMovesToTheEncryptedVersionTwoFile()
        {
            var dir = TestPhone.NewFolder();
            TestPhone.Boot(dir);
            AppSetting.WebServiceAddress = "tokens.example";
            var v1 = new RealmConfiguration("token.realm") { SchemaVersion = 2, EncryptionKey = new byte[64] };
            // The old file is deleted first so the version-one database starts empty.
            File.Delete(v1.DatabasePath);
            var old = Realm.GetInstance(v1);
            old.Write(() => old.Add(new AccountRealm { CompanyId = 1001, Username = "alice", Code = "c", Version = 1, DeviceId = 9, Nickname = "mine" }, false));
            // Removing the version-two file makes the next boot migrate.
            File.Delete(Path.Combine(dir, "token_v2.realm"));

            TestPhone.Boot(dir);
            var account = itoken.Manager.AccountManager.Instance.GetAccountList().Single();
            Assert.Equal("alice", account.username);
            // A bare host taken from the service address setting becomes an https address with a
            // trailing slash.
            Assert.Equal("https://tokens.example/", account.server);
            Assert.Equal(1, account.version);
            Assert.Equal(0, account.deviceId);
            // The version is kept, while the device id and nickname are not carried over.
            Assert.Null(account.nickname);
            Assert.Empty(Realm.GetInstance(v1).All<AccountRealm>());
            // The old database is emptied, and the username is not readable in the new file.
            Assert.DoesNotContain("alice", File.ReadAllText(Path.Combine(dir, "token_v2.realm")));

            TestPhone.Boot(dir);
            // The following boot deletes the emptied version-one file.
            Assert.False(File.Exists(v1.DatabasePath));
            Assert.Single(itoken.Manager.AccountManager.Instance.GetAccountList());
        }

        [Fact]
        public void PasswordIsStoredEncryptedInTheKeychainAndMovedThereFromSettings()
        {
            var dir = TestPhone.NewFolder();
            TestPhone.Boot(dir);
            Assert.Equal("", AppSetting.Password);
            AppSetting.Password = "abcD12";
            Assert.Equal("abcD12", AppSetting.Password);
            // The password starts empty, and once set, no file at the folder's top level holds it
            // in plain text.
            Assert.DoesNotContain("abcD12", string.Concat(Directory.GetFiles(dir).Select(File.ReadAllText)));

            var stored = KeyStore.GetKey("password_key");
            KeyStore.DeleteKey("password_key");
            // Puts the keychain value back into plain settings. Reading the password must move it
            // into the keychain and blank the setting.
            CrossSettings.Current.AddOrUpdateValue("password_key", stored);
            Assert.Equal("abcD12", AppSetting.Password);
            Assert.Equal("", CrossSettings.Current.GetValueOrDefault("password_key", ""));
            Assert.Equal(stored, KeyStore.GetKey("password_key"));
        }

        [Fact]
        public void LanguageFollowsTheSystemCultureUntilOneIsSaved()
        {
            TestPhone.Boot();
            var culture = CultureInfo.CurrentUICulture;
            try
            {
                CultureInfo.CurrentUICulture = new CultureInfo("zh-HK");
                // zh-HK maps to traditional Chinese, zh-CN to simplified and any other culture to
                // English, until a language is saved.
                Assert.Equal(Langauge.TChinese, AppSetting.SelectedLanguage);
                CultureInfo.CurrentUICulture = new CultureInfo("zh-CN");
                Assert.Equal(Langauge.SChinese, AppSetting.SelectedLanguage);
                CultureInfo.CurrentUICulture = new CultureInfo("fr-FR");
                Assert.Equal(Langauge.English, AppSetting.SelectedLanguage);
                AppSetting.SelectedLanguage = Langauge.TChinese;
                Assert.Equal(Langauge.TChinese, AppSetting.SelectedLanguage);
            }
            finally
            {
                // Restores the UI culture so later tests see the original one.
                CultureInfo.CurrentUICulture = culture;
            }
        }

        [Theory]
        [InlineData("tokens.example", "https://tokens.example/")]
        [InlineData("http://127.0.0.1:5080", "http://127.0.0.1:5080/")]
        [InlineData("https://tokens.example/", "https://tokens.example/")]
        public void ServiceAddressGetsSchemeAndSlash(string setting, string expected)
        {
            TestPhone.Boot();
            AppSetting.WebServiceAddress = setting;
            // A value without a scheme gets https, and each result ends in a single slash.
            Assert.Equal(expected, AppSetting.GetServiceAddress());
        }
    }
}
