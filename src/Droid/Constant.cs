/*
 * Lists the drawable resource IDs for the banner background gradients in a fixed order, so that
 * one can be picked by index.
 */
using Android.App;
using Android.Content.PM;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.AndroidSpecific;
using Android.OS;
using AndroidX.Core.Content;
using itoken.Droid.Utility;
using Android.Content;
using Android;
using Xamarin.Essentials;

namespace itoken.Droid
{
    public static class Constant
    {
        /// <summary>
        /// Holds three entries, indexes 0 to 2.
        /// </summary>
        public static readonly int[] BANNER_BG_GRADIENT_LIST = new int[]{Resource.Drawable.BannerBackgroundGradient0, Resource.Drawable.BannerBackgroundGradient1, Resource.Drawable.BannerBackgroundGradient2,};
    }
}
