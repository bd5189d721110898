using System;
using Android.Graphics;
namespace itoken
{
  /// <summary>
  /// consolidation of all app project colors.
  /// </summary>
  public struct Color
  {
    /// <summary>
    /// Black Color
    /// </summary>
    public static readonly Color Black = 0x000000;

    /// <summary>
    /// White Color
    /// </summary>
    public static readonly Color White = 0xffffff;

    /// <summary>
    /// BarTinColor
    /// </summary>
    public static readonly Color BarTinColor = 0xf8f8f8;

    /// <summary>
    /// The warm grey four.
    /// </summary>
    public static readonly Color WarmGreyFour = 0x8c8c8c;

    /// <summary>
    /// The warm grey three.
    /// </summary>
    public static readonly Color WarmGreyThree = 0x999999;

    /// <summary>
    /// The pale grey.
    /// </summary>
    public static readonly Color PaleGrey = 0xefeff4;

    /// <summary>
    /// The cool grey.
    /// </summary>
    public static readonly Color CoolGrey = 0xacb3bc;

    /// <summary>
    /// The slate grey.
    /// </summary>
    public static readonly Color SlateGrey = 0x6d6d72;

    /// <summary>
    /// The silver two.
    /// </summary>
    public static readonly Color SilverTwo = 0xceced2;

    /// <summary>
    /// The orange red three.
    /// </summary>
    public static readonly Color OrangeRedThree = 0xfe3824;

    public double R;
    public double G;
    public double B;

    /// <summary>
    /// Converts a 0xRRGGBB integer into channels stored as fractions from 0 to 1.
    /// </summary>
    public static Color FromHex(int hex)
    {
      // Takes bits 16-23, 8-15 or 0-7 of an RGB value such as 0x6d6d72, so c(16) gives 0x6d (109)
      // and R becomes 109/255, about 0.427. Bits above 23 are ignored.
      Func<int, int> c = (offset) => hex >> offset & 0xff;
      return new Color
      {
        R = c(16) / 255d,
        G = c(8) / 255d,
        B = c(0) / 255d
      };
    }

    /// <summary>
    /// Lets the palette above be written as plain hex literals.
    /// </summary>
    public static implicit operator Color(int hex)
    {
      return FromHex(hex);
    }

    public Xamarin.Forms.Color ToFormsColor()
    {
      // Scales each channel back to 0-255 and truncates, so 109/255 returns to 109.
      return Xamarin.Forms.Color.FromRgb((int)(255 * R), (int)(255 * G), (int)(255 * B));
    }

    public Android.Graphics.Color ToAndroidColor()
    {
      return Android.Graphics.Color.Rgb((int)(255 * R), (int)(255 * G), (int)(255 * B));
    }

    /// <summary>
    /// Lets a palette colour be passed straight to Android APIs that expect an
    /// Android.Graphics.Color.
    /// </summary>
    public static implicit operator Android.Graphics.Color(Color color)
    {
      return color.ToAndroidColor();
    }
  }
}
