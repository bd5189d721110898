using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using AndroidX.AppCompat.App;
using Android.Views;
using Java.Lang;
using System.Threading.Tasks;

namespace itoken.Droid.Helpers
{
    public class PermissionCheck : AppCompatActivity
    {
        public const int RequestLocationId = 0;

        /// <summary>
        /// Despite its name this group holds camera, storage and phone state, not location.
        /// </summary>
        public static string[] PermissionsGroupLocation =
                        {
                            Android.Manifest.Permission.Camera,
                            Android.Manifest.Permission.ReadExternalStorage,
                            Android.Manifest.Permission.ReadPhoneState
                        };

        /// <summary>
        /// Runtime permission prompts exist only from API 23; below that permissions are granted at
        /// install, so this returns false. It never awaits, so it finishes at once.
        /// </summary>
        public async Task<bool> SDKVersionCheck()
        {
            if ((int)Android.OS.Build.VERSION.SdkInt >= 23)
            {
                return true;
            }

            return false;
        }
    }
} 
