using System.Linq;
using ZXing;

namespace itoken.Utility
{
    // Notes
    //ZXing didn't provide method to parsing rgba format to binarybitmap
    //  this helpers is a interface to Parsing stream bytes from rgba 
    public interface IImageHelper
    {
        /// <summary>
        /// Turns raw RGBA image bytes into a bitmap that ZXing can decode.
        /// </summary>
        BinaryBitmap GetBinaryBitmap(byte[] image);
    }
}
