/*
 * Sets up app-wide state when the App object is constructed. On first run it clears stored
 * key-chain values; on later runs it resets the last-updated timestamp whenever the recorded app
 * version is missing or differs from the installed one. It then configures translations and the UI
 * locale from AppSetting. Next it opens and disposes one Realm instance, which runs any file move
 * and schema migration during construction. Last, it gives FFImageLoading an HttpClient with fixed
 * headers. GetRealmInstance is the shared database entry point: it builds both configurations,
 * copies or deletes the first file, and returns an open instance of the encrypted second file.
 */
using Android.App;
using Android.Content;
using FFImageLoading.Config;
using FFImageLoading;
using I18NPortable;
using Realms;
using System;
using System.IO;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using Xamarin.Forms;
using itoken.Model;
using itoken.View;

namespace itoken
{ 
    public class App
    {
        /// <summary>
        /// Name of the first database file; GetRealmInstance only opens it to copy its contents
        /// into the second file, or deletes it once the second file exists.
        /// </summary>
        private static readonly String REALM_NAME_V1 = "token.realm";
        private static readonly String REALM_NAME_V2 = "token_v2.realm";

        public App ()
        {
            var assembly = GetType ().GetTypeInfo ().Assembly;

            // App rely on realm instance
            if (AppSetting.IsFirstRun) {
                // Deleting the stored realm key here means GetRealmConfigV2, reached below through
                // GetRealmInstance, finds no key and generates and stores a new one.
                AppSetting.ClearKeyChainValues ();
                AppSetting.IsFirstRun = false;
                // Recording the version now makes the comparison in the else branch match on the
                // next launch, so no reset happens then.
                AppSetting.LastRunVersion = GetAppVersion ();
            } else {
                // Handle update application
                var oldVersion = AppSetting.LastRunVersion;
                // A missing stored version reads as an empty string, so both no record and a
                // different version count as an update.
                if (string.IsNullOrEmpty (oldVersion) || !oldVersion.Equals (GetAppVersion ())) {
                    // On a device the setter writes this to the key chain and removes any
                    // plain-settings copy, so the next read returns 0.
                    AppSetting.LastUpdatedTimestamp = 0;
                    AppSetting.LastRunVersion = GetAppVersion ();
                }
            }

            //Custom missing Translation
            I18N.Current.SetLogger((text) =>
            {
            }).SetNotFoundSymbol("⛔").SetFallbackLocale("en").Init(assembly); ;

            //Initialize Language for Localization
            I18N.Current.Locale = LanguageHelper.GetLocale (AppSetting.SelectedLanguage);

            // The instance is only needed for its side effects (migration, copy or delete of the
            // first file), so it is disposed at once.
            GetRealmInstance ().Dispose ();

            //Initialize Image Cache 
            var httpClient = new HttpClient();
            httpClient.DefaultRequestHeaders.Add("Accept", "application/json");
            // The installed version name goes into the User-Agent, so image requests identify the
            // running build.
            httpClient.DefaultRequestHeaders.Add ("User-Agent", "iToken/" + GetAppVersion ());

            var config = new Configuration()
            {
                VerboseLogging = false,
                VerbosePerformanceLogging = false,
                VerboseMemoryCacheLogging = false,
                VerboseLoadingCancelledLogging = false,
                HttpClient = httpClient
            };

            // FFImageLoading uses this configuration, including the shared HttpClient and its
            // headers, for its downloads.
            ImageService.Instance.Initialize(config);
        }

        public static Page GetSettingPage()
        {
            // Wrapping in a NavigationPage gives the settings page a navigation bar, where its
            // title and toolbar item are shown.
            return new NavigationPage (new SettingPage ());
        }

        /// <summary>
        /// Returns an open instance of the second database; the caller owns it and must dispose it.
        /// Three cases: if the second file exists, a leftover first file is deleted; if only the
        /// first exists, its data is copied across; if neither exists, Realm creates the second
        /// file empty.
        /// </summary>
        public static Realms.Realm GetRealmInstance() {

            //Start Code clean up for realm upgrade
            RealmConfiguration realmConfigV1 = createRealmConfig(REALM_NAME_V1);
            // Building this configuration also generates and stores an encryption key when none is
            // saved, so the key exists before the file is opened or written.
            RealmConfiguration realmConfigV2 = GetRealmConfigV2();
            string realmConfigV1Path = realmConfigV1.DatabasePath;

            if (System.IO.File.Exists(realmConfigV2.DatabasePath))
            {
                if (System.IO.File.Exists(realmConfigV1Path))
                {
                    try
                    {
                        // Any exception is ignored so the second database still opens; the first
                        // file then stays on disk, and since this check runs on every call the
                        // deletion is tried again next time.
                        Realm.DeleteRealm(realmConfigV1);
                    }
                    catch (Exception)
                    {
                        //do nth
                    }
                }
            } else
            {
                if (System.IO.File.Exists(realmConfigV1Path))
                {
                    // Placeholder for the legacy realm encryption key
                    var keyBytes = new byte[64];
                    realmConfigV1.EncryptionKey = keyBytes;
                    // The first file is opened with the shared schema version, so its migration
                    // callback runs here before copying.
                    var realmV1 = Realm.GetInstance(realmConfigV1);
                    // WriteCopy writes the data to the second configuration's path, encrypted with
                    // that configuration's key.
                    realmV1.WriteCopy(realmConfigV2);
                    // Emptying and closing the first file leaves it on disk; the next call finds
                    // the second file present and deletes it through the branch above.
                    realmV1.Write(() => realmV1.RemoveAll());
                    realmV1.Dispose();

                }
            }
            // This always uses the second configuration, whichever branch ran above.
            return Realm.GetInstance(realmConfigV2);
        }

        /// <summary>
        /// Both database files share this schema version and migration, so data copied from the
        /// first file is already at the current version.
        /// </summary>
        private static RealmConfiguration createRealmConfig(String path)
        {
            var realmConfig = new RealmConfiguration(path);
            // Raising this number needs a matching new block in the callback below; Realm calls
            // the callback only when the file's stored version is lower.
            realmConfig.SchemaVersion = 8;
            // The blocks are cumulative: a file at version 4 runs the blocks for below 5, 6, 7 and
            // 8, and one at version 2 runs all six.
            realmConfig.MigrationCallback = (migration, oldSchemaVersion) =>
            {
                if (oldSchemaVersion < 3)
                {
                    // The normalised address from GetServiceAddress, with scheme and trailing
                    // slash, is written to every account.
                    var serverUrl = AppSetting.GetServiceAddress();
                    foreach (var item in migration.NewRealm.All<AccountRealm>())
                    {
                        item.Server = serverUrl;
                    }
                }
                if (oldSchemaVersion < 4)
                {
                    foreach (var item in migration.NewRealm.All<AccountRealm>())
                    {
                        item.Version = 1;
                    }
                }
                if (oldSchemaVersion < 5)
                {
                    foreach (var item in migration.NewRealm.All<AccountRealm>())
                    {
                        item.DeviceId = 0;
                        item.CodeLastUpdatedTS = 0;
                        item.NewCode = null;
                    }
                }
                if (oldSchemaVersion < 6)
                {
                    foreach (var item in migration.NewRealm.All<AccountRealm>())
                    {
                        item.Nickname = null;
                    }
                }
                if (oldSchemaVersion < 7)
                {
                    foreach (var item in migration.NewRealm.All<AccountRealm>())
                    {
                        item.QrBmp = null;
                        item.QrJson = null;
                        item.QrRegisterJson = null;
                    }
                }
                // A file at version 7 runs only this block; one at 6 or below runs this and the
                // previous block, which clear the same three fields.
                if (oldSchemaVersion < 8)
                {
                    foreach (var item in migration.NewRealm.All<AccountRealm>())
                    {
                        item.QrBmp = null;
                        item.QrJson = null;
                        item.QrRegisterJson = null;
                    }
                }
            };
            return realmConfig;
        }

        /// <summary>
        /// The key is created once and then read back from AppSetting on every later call, so both
        /// the copy and later opens use the same key.
        /// </summary>
        private static RealmConfiguration GetRealmConfigV2 ()
        {
            var realmConfig = createRealmConfig (REALM_NAME_V2);
            var key = AppSetting.RealmEncryptionKey;
            if (key is null) {
                key = GenerateRealmKey();
                AppSetting.RealmEncryptionKey = key;
            }
            realmConfig.EncryptionKey = key;

            return realmConfig;
        }

        private static byte[] GenerateRealmKey()
        {
            // Realm encryption keys are 64 bytes; the buffer is filled from the platform's
            // cryptographic random number generator.
            var key = new Byte[64];
            using (var rng = RandomNumberGenerator.Create())
            {
                rng.GetBytes(key);
            }
            return key;
        }

        /// <summary>
        /// Reads the versionName of this package from the Android package manager; used for the
        /// update check and the User-Agent header.
        /// </summary>
        public static string GetAppVersion() 
        {
            Context context = Android.App.Application.Context;
            return context.PackageManager.GetPackageInfo(context.PackageName, 0).VersionName;
        }
    }
}
