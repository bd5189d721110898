/*
 * Holds the runtime permissions requested together for scanning, and checks whether the device's
 * Android version asks for such permissions at run time.
 */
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
        public const int RequestPermissionsId = 0;

        public static string[] PermissionsGroupScan =
                        {
                            Android.Manifest.Permission.Camera,
                            Android.Manifest.Permission.ReadExternalStorage,
                            Android.Manifest.Permission.ReadPhoneState
                        };

        public async Task<bool> SDKVersionCheck()
        {
            // BuildVersionCodes.M is API level 23; on earlier versions permissions are granted at
            // install time, so the method returns false there.
            if (Android.OS.Build.VERSION.SdkInt >= BuildVersionCodes.M)
            {
                return true;
            }

            return false;
        }
    }
} 
