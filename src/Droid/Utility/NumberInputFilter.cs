/*
 * Input filter that lets only one digit at a time into a text field; any other insertion,
 * including a multi-character paste, is replaced by empty text.
 */
using Java.Lang;
using Android.Text;
using System;

namespace itoken.Droid.Utility
{
    public class NumberInputFilter : Java.Lang.Object, IInputFilter
    {
        public Java.Lang.ICharSequence FilterFormatted(Java.Lang.ICharSequence source, int start, int end, ISpanned dest, int dstart, int dend)
        {
            if (Equals(source, ""))
            {
                return source;
            }
            if (source.Length() == 1 && Char.IsDigit(source.CharAt(0)))
            {
                return source;
            }
            // Returning empty text discards the typed characters instead of inserting them.
            return new Java.Lang.String("");
        }
    }
}
