// Stand-in for ZXing.Net.Mobile: the scanner fragment takes its frames from the phone's camera and
// decodes them with the real ZXing.Net under the given options.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.Graphics;
using Android.OS;
using Android.Views;
using Android.Widget;

namespace ZXing.Mobile
{
    public class MobileBarcodeScanningOptions
    {
        public IEnumerable<BarcodeFormat> PossibleFormats { get; set; }
        public bool? AutoRotate { get; set; }
        public bool? TryHarder { get; set; }
        public bool? TryInverted { get; set; }
        public bool UseNativeScanning { get; set; }
        public string CharacterSet { get; set; }
        public int DelayBetweenContinuousScans { get; set; }
        public int DelayBetweenAnalyzingFrames { get; set; }
    }

    public class ZXingScannerFragment : AndroidX.Fragment.App.Fragment
    {
        Action<Result> handler;
        MobileBarcodeScanningOptions options;
        Task<bool> camera;

        public bool UseCustomOverlayView { get; set; }
        public View CustomOverlayView { get; set; }
        internal bool Scanning { get; private set; }

        /// <summary>
        /// Only the custom overlay, if any, is added; there is no camera preview, and no default
        /// overlay when UseCustomOverlayView is false.
        /// </summary>
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var frame = new FrameLayout(Activity);
            if (UseCustomOverlayView && CustomOverlayView != null)
                frame.AddView(CustomOverlayView);
            return frame;
        }

        /// <summary>Asks for the camera once; frames are decoded while scanning.</summary>
        public void StartScanning(Action<Result> scanResultHandler, MobileBarcodeScanningOptions options = null)
        {
            handler = scanResultHandler;
            this.options = options ?? new MobileBarcodeScanningOptions();
            camera ??= Xamarin.Essentials.Platform.RequestAsync(Activity, Android.Manifest.Permission.Camera);
            Scanning = true;
            Android.Host.Phone.Current.Scanner = this;
        }

        public void StopScanning() { Scanning = false; }

        internal void Frame(Bitmap frame)
        {
            if (!Scanning || !camera.IsCompleted || !camera.Result)
                return;
            var reader = new BarcodeReaderGeneric
            {
                AutoRotate = options.AutoRotate ?? false,
                TryInverted = options.TryInverted ?? false
            };
            reader.Options.TryHarder = options.TryHarder ?? false;
            reader.Options.CharacterSet = options.CharacterSet;
            reader.Options.PossibleFormats = options.PossibleFormats?.ToList();
            var pixels = new byte[frame.Width * frame.Height * 4];
            for (int y = 0; y < frame.Height; y++)
                for (int x = 0; x < frame.Width; x++)
                    BitConverter.GetBytes(frame.GetPixel(x, y)).CopyTo(pixels, (y * frame.Width + x) * 4);
            var source = new RGBLuminanceSource(pixels, frame.Width, frame.Height, RGBLuminanceSource.BitmapFormat.BGRA32);
            var callback = handler;
            // Each frame is decoded on a pool thread with a fresh reader, so one code can reach
            // the handler once per frame; DelayBetweenContinuousScans, DelayBetweenAnalyzingFrames
            // and UseNativeScanning are ignored.
            Task.Run(() =>
            {
                var result = reader.Decode(source);
                if (result != null) callback(result);
            });
        }
    }
}

namespace ZXing.Net.Mobile.Forms.Android
{
    public static class Platform
    {
        public static void Init() { }
    }
}
