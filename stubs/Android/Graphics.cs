// Stand-in for Android.Graphics and Android.Provider.MediaStore: colours, bitmaps decoded from image
// files (StbImageSharp), drawables; nothing is drawn.
using System.IO;
using StbImageSharp;

namespace Android.Graphics
{
    public struct Color
    {
        readonly int argb;
        public Color(int argb) { this.argb = argb; }
        public byte A => (byte)(argb >> 24);
        public byte R => (byte)(argb >> 16);
        public byte G => (byte)(argb >> 8);
        public byte B => (byte)argb;
        public int ToArgb() { return argb; }
        public static Color Rgb(int red, int green, int blue) { return new Color(unchecked((int)0xff000000) | (red & 0xff) << 16 | (green & 0xff) << 8 | (blue & 0xff)); }
        public override string ToString() { return "#" + argb.ToString("X8"); }
    }

    public class PorterDuff : Java.Lang.Object
    {
        public sealed class Mode : Java.Lang.Object
        {
            public static readonly Mode SrcIn = new Mode();
        }
    }

    public class ColorFilter : Java.Lang.Object
    {
        public Color Color { get; internal set; }
    }

    public class Canvas : Java.Lang.Object
    {
    }

    public class Bitmap : Java.Lang.Object
    {
        readonly int[] pixels;

        Bitmap(int width, int height, int[] pixels)
        {
            Width = width;
            Height = height;
            this.pixels = pixels;
        }

        public int Width { get; }
        public int Height { get; }
        public int GetPixel(int x, int y) { return pixels[y * Width + x]; }

        internal static Bitmap Decode(Stream stream)
        {
            var image = ImageResult.FromStream(stream, ColorComponents.RedGreenBlueAlpha);
            var pixels = new int[image.Width * image.Height];
            var d = image.Data;
            for (int i = 0; i < pixels.Length; i++)
            {
                pixels[i] = d[i * 4 + 3] << 24 | d[i * 4] << 16 | d[i * 4 + 1] << 8 | d[i * 4 + 2];
            }
            return new Bitmap(image.Width, image.Height, pixels);
        }
    }
}

namespace Android.Graphics.Drawables
{
    public class Drawable : Java.Lang.Object
    {
        public void SetBounds(int left, int top, int right, int bottom) { }
        /// <summary>
        /// Both do nothing in this stub, where Android draws the drawable into the canvas within
        /// its bounds.
        /// </summary>
        public void Draw(Canvas canvas) { }
    }

    public class ColorDrawable : Drawable
    {
    }

    public class BitmapDrawable : Drawable
    {
        public BitmapDrawable(Bitmap bitmap) { Bitmap = bitmap; }
        public Bitmap Bitmap { get; }
    }
}

namespace Android.Provider
{
    public static class MediaStore
    {
        public static class Images
        {
            public static class Media
            {
                public static Android.Graphics.Bitmap GetBitmap(Android.Content.ContentResolver cr, Android.Net.Uri url)
                {
                    // The resolver is ignored and the URI's path is opened as a local file, where
                    // Android opens content URIs through the ContentResolver.
                    using (var stream = File.OpenRead(url.Path))
                        return Android.Graphics.Bitmap.Decode(stream);
                }
            }
        }
    }
}
