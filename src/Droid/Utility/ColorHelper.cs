/*
 * Tints image views by resolving a color resource through a context and applying it as a color
 * filter; one shortcut uses the theme's primary color.
 */
using Android.Content;
using Android.Graphics;
using Android.Widget;
using AndroidX.Core.Content;
using AndroidX.AppCompat.App;

using Resource = itoken.Droid.Resource;

namespace itoken.Droid.Utility
{
    public class ColorHelper
    {
        public static void SetThemePrimaryTintColor(Context context, ImageView imageView)
        {
            SetTintColor(context, imageView, Resource.Color.ThemePrimary);
        }

        public static void SetTintColor(Context context, ImageView imageView, int res)
        {
            var color = ContextCompat.GetColor(context, res);
            var pColor = new Android.Graphics.Color(color);
            // SrcIn keeps the image's alpha shape and paints its visible pixels in the tint color.
            imageView.SetColorFilter(pColor, PorterDuff.Mode.SrcIn);
        }
    }
}
