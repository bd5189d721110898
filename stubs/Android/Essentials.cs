// Stand-in for the Android half of Xamarin.Essentials (Platform, Connectivity): the network state
// and permission answers come from the phone.
using System.Collections.Generic;
using System.Threading.Tasks;
using Android.Content.PM;

namespace Xamarin.Essentials
{
    public enum NetworkAccess { Unknown = 0, None = 1, Local = 2, ConstrainedInternet = 3, Internet = 4 }

    public static class Connectivity
    {
        /// <summary>
        /// Only Internet or None comes back, from the phone's on/off switch; the library can also
        /// report Local, ConstrainedInternet or Unknown.
        /// </summary>
        public static NetworkAccess NetworkAccess => Android.Host.Phone.Current.NetworkOn ? NetworkAccess.Internet : NetworkAccess.None;
    }

    public static class Platform
    {
        static readonly Dictionary<int, TaskCompletionSource<bool>> requests = new Dictionary<int, TaskCompletionSource<bool>>();
        static int nextCode = 1100;

        public static void Init(Android.App.Application application) { }

        public static void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults)
        {
            if (requests.Remove(requestCode, out var request))
                request.SetResult(grantResults.Length > 0 && grantResults[0] == Permission.Granted);
        }

        /// <summary>Asks the activity for a permission, answered through OnRequestPermissionsResult.</summary>
        internal static Task<bool> RequestAsync(Android.App.Activity activity, string permission)
        {
            if (activity.CheckSelfPermission(permission) == Permission.Granted)
                return Task.FromResult(true);
            var request = new TaskCompletionSource<bool>();
            requests[nextCode] = request;
            activity.RequestPermissions(new[] { permission }, nextCode++);
            return request.Task;
        }
    }
}
