/*
 * Converts bytes to and from base 32 by passing bits through an int buffer. Encode takes in 8 bits
 * per byte and writes one character per 5 bits; Decode takes in 5 bits per character and writes
 * one byte per 8 bits.
 */
using System;
using System.Text;

namespace itoken.Utility
{
    /// <summary>
    /// RFC 4648 base 32 with the standard alphabet.
    /// </summary>
    public static class Base32
    {
        private const string ALPHABET = "ABCDEFGHIJKLMNOPQRSTUVWXYZ234567";

        public static string Encode(byte[] data, bool padding)
        {
            var sb = new StringBuilder();
            int buffer = 0, bits = 0;
            foreach (var b in data)
            {
                // The buffer is never cleared: older bits shift out of the top of the int, and
                // only the low bits are read through the mask or the byte cast.
                buffer = buffer << 8 | b;
                bits += 8;
                while (bits >= 5)
                {
                    sb.Append(ALPHABET[buffer >> (bits - 5) & 31]);
                    bits -= 5;
                }
            }
            if (bits > 0)
            {
                // Leftover bits are shifted up and filled with zeros. For example, one byte gives
                // 8 bits: one character from the top 5, then the last 3 shifted left by 2 for a
                // second character.
                sb.Append(ALPHABET[buffer << (5 - bits) & 31]);
            }
            // Pads to a multiple of 8 characters; for example, 2 characters become 2 followed by 6
            // '='.
            while (padding && sb.Length % 8 != 0)
            {
                sb.Append('=');
            }
            return sb.ToString();
        }

        /// <summary>
        /// Padding is optional and case is ignored; any other character throws FormatException.
        /// </summary>
        public static byte[] Decode(string text)
        {
            text = text.TrimEnd('=').ToUpperInvariant();
            // Trailing partial bits are dropped: 2 characters carry 10 bits, so 10 * 5 / 8 per
            // character gives 1 byte.
            var result = new byte[text.Length * 5 / 8];
            int buffer = 0, bits = 0, index = 0;
            foreach (var c in text)
            {
                int value = ALPHABET.IndexOf(c);
                if (value < 0)
                {
                    throw new FormatException("Not a base 32 character: " + c);
                }
                buffer = buffer << 5 | value;
                bits += 5;
                if (bits >= 8)
                {
                    result[index++] = (byte)(buffer >> (bits - 8));
                    bits -= 8;
                }
            }
            return result;
        }
    }
}
