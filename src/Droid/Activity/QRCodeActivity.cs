/*
 * Shows an image the user picked from the gallery and decodes a QR code from it, then hands the
 * result to the inherited registration flow. The image URI comes from the launching intent or from
 * saved state, and is written back on save so a recreated activity reloads the same picture. The
 * album button opens the inherited gallery picker, whose result reaches HandleSelectImage and
 * replaces the shown image. The toolbar Ok action reads the bitmap back from the ImageView,
 * converts it to packed RGB bytes and runs a ZXing reader limited to QR codes on a background
 * thread. The outcome is posted back to the UI thread.
 */
using System;
using Android.App;
using Android.OS;
using Android.Provider;
using Android.Content.PM;
using Android.Net;
using System.Threading;
using Android.Graphics;
using itoken.Droid.Utility;
using ZXing;
using System.Collections.Generic;
using itoken.Droid.View;
using Android.Graphics.Drawables;
using Android.Widget;
using I18NPortable;
using Toolbar = itoken.Droid.View.Toolbar;

namespace itoken.Droid.Activity
{
    [Activity(Label = "QRCodeActivity", ScreenOrientation = ScreenOrientation.Portrait, TaskAffinity = "com.telvevex.itoken.qrcode")]
    public class QRCodeActivity : RegisterActivity
    {
        /// <summary>
        /// Key used both for the intent extra and for the saved-state bundle; the value is the
        /// image URI as a string.
        /// </summary>
        public static readonly string ARG_QR_CODE_URI = "ARG_QR_CODE_URI";
        Toolbar _toolbar;
        ImageView _qrCodeImageView;
        Button _albumButton;
        /// <summary>
        /// Kept so OnSaveInstanceState can persist the image currently shown.
        /// </summary>
        Android.Net.Uri _qrCodeUri;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.QRCodeView);
            BindViews();
            InitView();

            string uriString = Intent.GetStringExtra(QRCodeActivity.ARG_QR_CODE_URI);
            // Saved state wins over the intent extra, and the ?? keeps the intent value when the
            // bundle lacks the key.
            if (savedInstanceState != null)
                uriString = savedInstanceState.GetString(ARG_QR_CODE_URI) ?? uriString;
            if (uriString != null)
            {
                _qrCodeUri = Android.Net.Uri.Parse(uriString);
                // The bitmap is loaded synchronously on the UI thread.
                Bitmap bitmap = MediaStore.Images.Media.GetBitmap(this.ContentResolver, _qrCodeUri);
                _qrCodeImageView.SetImageBitmap(bitmap);
            }
        }

        protected override void OnSaveInstanceState(Bundle outState)
        {
            base.OnSaveInstanceState(outState);
            if (_qrCodeUri != null)
                outState.PutString(ARG_QR_CODE_URI, _qrCodeUri.ToString());
        }

        void BindViews()
        {
            _toolbar = FindViewById<Toolbar>(Resource.Id.Toolbar);
            _qrCodeImageView = FindViewById<ImageView>(Resource.Id.qrCodeImageView);
            _albumButton = FindViewById<Button>(Resource.Id.albumButton);
        }

        void InitView()
        {
            InitToolbar();
            _albumButton.Click += (sender, e) => ShowAlbum();
        }

        void InitToolbar()
        {
            _toolbar.SetTitle("QRCodeViewController.Title".Translate());
            _toolbar.SetLogoVisibility(false);
            _toolbar.SetBackButtonVisibility(true);
            _toolbar.SetBackButtonClick((sender, e) => Finish());
            _toolbar.SetAction("Ok".Translate(), (sender, e) => ImportQRCode());
        }

        void ImportQRCode()
        {
            // The bitmap is read back from the view, so the image decoded is whatever is
            // displayed; with nothing picked yet the method toasts and returns before the loading
            // indicator starts.
            BitmapDrawable bitmapDrawable = (BitmapDrawable)_qrCodeImageView.Drawable;
            if (bitmapDrawable == null || bitmapDrawable.Bitmap == null)
            {
                PrintToast("Error.NoImage".Translate());
                return;
            }

            Bitmap bitmap = bitmapDrawable.Bitmap;
            StartLoading();
            // Decoding runs off the UI thread; the loading indicator started above is stopped only
            // inside the RunOnUiThread callback.
            new Thread(() =>
            {
                BarcodeReaderGeneric reader = new BarcodeReaderGeneric();
                reader.AutoRotate = true;
                reader.TryInverted = true;
                reader.Options.CharacterSet = "UTF-8";
                reader.Options.TryHarder = true;
                reader.Options.PossibleFormats = new List<BarcodeFormat>();
                reader.Options.PossibleFormats.Add(BarcodeFormat.QR_CODE);
                // RGBLuminanceSource expects three bytes per pixel in row order, so the buffer
                // length must equal Width * Height * 3.
                LuminanceSource source = new RGBLuminanceSource(GetRgbBytes(bitmap), bitmap.Width, bitmap.Height);
                // Decode returns null when no QR code is found, which leads to the no-code toast
                // below.
                ZXing.Result result = reader.Decode(source);
                RunOnUiThread(() =>
                {
                    StopLoading();
                    if (result != null)
                        HandleScanResult(result);
                    else
                        PrintToast("QRCodeViewController.NoQRCode".Translate());
                });
            }).Start();
        }

        /// <summary>
        /// Called by the base OnActivityResult after a successful gallery pick; it replaces both
        /// the stored URI and the shown image.
        /// </summary>
        protected override void HandleSelectImage(Android.Net.Uri uri)
        {
            _qrCodeUri = uri;
            Bitmap bitmap = MediaStore.Images.Media.GetBitmap(this.ContentResolver, _qrCodeUri);
            _qrCodeImageView.SetImageBitmap(bitmap);
        }

        /// <summary>
        /// Walks rows top to bottom and pixels left to right, appending R, G, B and dropping alpha;
        /// a 2x1 bitmap of red then blue yields {255,0,0,0,0,255}.
        /// </summary>
        byte[] GetRgbBytes(Bitmap image)
        {
            List<byte> rgbBytes = new List<byte>();
            for (int h = 0; h < image.Height; h++)
            {
                for (int w = 0; w < image.Width; w++)
                {
                    Android.Graphics.Color color = new Android.Graphics.Color(image.GetPixel(w, h));
                    rgbBytes.AddRange(new byte[] { color.R, color.G, color.B });
                }
            }
            return rgbBytes.ToArray();
        }
    }
}
