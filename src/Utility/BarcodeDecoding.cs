/*
 * Decodes a barcode from image bytes with ZXing. Decode builds a reader through GetReader and gets
 * the image's width and height from the platform IImageHelper provided by the Xamarin.Forms
 * DependencyService. It then hands the bytes and dimensions to the reader as RGBA32 pixel data.
 * GetReader enables rotation, inverted-image and harder searching, optionally limits the reader to
 * one format, and copies in any extra hints.
 */
using System.Collections.Generic;
using ZXing;
using Android.Graphics;
using Xamarin.Forms;

namespace itoken.Utility
{
    public class BarcodeDecoding
    {
        IImageHelper _imageHelper;

        public BarcodeDecoding()
        {
            _imageHelper = DependencyService.Get<IImageHelper>();
        }

        public Result Decode(byte[] imageData, BarcodeFormat? format = null, KeyValuePair<DecodeHintType, object>[] aditionalHints = null)
        {
            var reader = GetReader(format, aditionalHints);

            //to data
            var binaryBitmap = _imageHelper.GetBinaryBitmap(imageData);
            var width = binaryBitmap.Width;
            var height = binaryBitmap.Height;

            // ZXing returns null from Decode when no barcode is found, so callers receive null
            // rather than an exception.
            return reader.Decode(imageData, width, height, RGBLuminanceSource.BitmapFormat.RGBA32);
        }

        private BarcodeReaderGeneric GetReader(BarcodeFormat? format, KeyValuePair<DecodeHintType, object>[] aditionalHints)
        {
            var reader = new BarcodeReaderGeneric
            {
                AutoRotate = true,
                TryInverted = true
            };
            reader.Options.TryHarder = true;

            if (format.HasValue)
            {
                // A new list replaces the default set, so only the requested format is tried.
                reader.Options.PossibleFormats = new List<BarcodeFormat>();
                reader.Options.PossibleFormats.Add(format.Value);
            }

            if (aditionalHints != null)
            {
                foreach (var hint in aditionalHints)
                {
                    // Hints go in through the indexer, so a repeated key keeps its last value
                    // instead of throwing.
                    reader.Options.Hints[hint.Key] = hint.Value;
                }
            }

            return reader;
        }
    }
}
