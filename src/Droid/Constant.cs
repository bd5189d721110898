using Android.App;
using Android.Content.PM;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xamarin.Forms.PlatformConfiguration.AndroidSpecific;
using Plugin.CurrentActivity;
using Android.OS;
using AndroidX.Core.App;
using AndroidX.Core.Content;
using AndroidX.Biometric;
using itoken.Droid.Utility;
using Android.Content;
using Android;
using Xamarin.Essentials;
using Microsoft.AppCenter.Analytics;
using Plugin.Fingerprint;
using itoken.Localization;

namespace itoken.Droid
{
    public static class Constant
    {
        public static readonly int[] BANNER_BG_GRADIENT_LIST = new int[]{Resource.Drawable.BannerBackgroundGradient0, Resource.Drawable.BannerBackgroundGradient1, Resource.Drawable.BannerBackgroundGradient2,};
    }
}
