/*
 * Live camera scanner whose QR results feed the inherited registration flow. InitView inflates a
 * custom overlay. The first OnResume creates a ZXingScannerFragment that uses it, and each resume
 * starts scanning while each pause stops it. _isScanStopped gates HandleScanResult so results
 * arriving after a pause or a successful registration are dropped. The toolbar action opens the
 * gallery, and a picked image is handed to QRCodeActivity by URI. Permission results go to
 * Xamarin.Essentials first, then to the base handler for the phone-state request.
 */
using System;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using Android.Views.Animations;
using Android.Widget;
using AndroidX.Fragment.App;
using AndroidX.PercentLayout.Widget;
using I18NPortable;
using itoken.Droid.View;
using itoken.Utility;
using Xamarin.Essentials;
using ZXing;
using ZXing.Mobile;
using Toolbar = itoken.Droid.View.Toolbar;

namespace itoken.Droid.Activity
{
    [Activity(Label = "ScanCodeActivity", ScreenOrientation = ScreenOrientation.Portrait)]
    public class ScanCodeActivity : RegisterActivity
    {
        /// <summary>
        /// Static, so platform initialization runs once per process rather than once per activity
        /// instance.
        /// </summary>
        static bool isMobileBarcodeScannerInitialized;
        Toolbar _toolbar;
        Android.Views.View _view;
        ZXingScannerFragment _scanFragment;
        ImageView _scanImageView;
        PercentRelativeLayout _aimViewContainer;
        TextView _loginTextView, _positionTextView;
        /// <summary>
        /// Set by OnPause and OnRegistered, cleared by Scan.
        /// </summary>
        bool _isScanStopped;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.ScanCodeView);
            BindViews();
            InitView();

            if (!isMobileBarcodeScannerInitialized)
            {
                Platform.Init(Application);
                ZXing.Net.Mobile.Forms.Android.Platform.Init();
                isMobileBarcodeScannerInitialized = true;
            }
        }

        void BindViews()
        {
            _toolbar = FindViewById<Toolbar>(Resource.Id.Toolbar);
        }

        void InitView()
        {
            InitToolbar();
            string deviceId = Hardware.Default.DeviceId;
            System.Console.WriteLine("掃描頁面產生的id:" + deviceId);
            // The overlay is inflated without a parent and later handed to the scanner fragment;
            // its child views exist right away, so OnStart can animate them.
            _view = LayoutInflater.FromContext(this).Inflate(Resource.Layout.ScanCodeOverlay, null);
            _scanImageView = _view.FindViewById<ImageView>(Resource.Id.scanImageView);
            _aimViewContainer = _view.FindViewById<PercentRelativeLayout>(Resource.Id.aimViewContainer);
            _loginTextView = _view.FindViewById<TextView>(Resource.Id.loginTextView);
            _positionTextView = _view.FindViewById<TextView>(Resource.Id.positionTextView);
            _loginTextView.Text = "ScanCodeViewController.Login".Translate();
            _positionTextView.Text = "ScanCodeViewController.Postion".Translate();
        }

        void InitToolbar()
        {
            _toolbar.SetTitle("ScanCodeViewController.Title".Translate());
            _toolbar.SetLogoVisibility(false);
            _toolbar.SetBackButtonVisibility(true);
            _toolbar.SetBackButtonClick((sender, e) => Finish());
            _toolbar.SetAction("ScanCodeViewController.Album".Translate(), (sender, e) => ShowAlbum());
        }

        protected override void OnStart()
        {
            base.OnStart();
            // Both animations wait 1000 ms and run 500 ms: the scan image fades out and FillAfter
            // keeps it hidden, while the aim container fades in to full opacity.
            Animation scanImageViewShow = new AlphaAnimation(0, 1);
            scanImageViewShow.StartOffset = 1000;
            scanImageViewShow.Duration = 500;
            Animation scanImageViewDismiss = new AlphaAnimation(1, 0);
            scanImageViewDismiss.StartOffset = 1000;
            scanImageViewDismiss.Duration = 500;
            scanImageViewDismiss.FillAfter = true;
            _scanImageView.StartAnimation(scanImageViewDismiss);
            _aimViewContainer.StartAnimation(scanImageViewShow);
        }

        protected override void OnResume()
        {
            base.OnResume();
            // The fragment is created once and reused; ExecutePendingTransactions applies the
            // replace immediately so the fragment is attached before Scan calls StartScanning.
            if (_scanFragment == null)
            {
                _scanFragment = new ZXingScannerFragment();
                _scanFragment.UseCustomOverlayView = true;
                _scanFragment.CustomOverlayView = _view;
                SupportFragmentManager.BeginTransaction().Replace(Resource.Id.fragmentContainer, _scanFragment).Commit();
                SupportFragmentManager.ExecutePendingTransactions();
            }
            Scan();
        }

        protected override void OnPause()
        {
            // The flag is set before stopping so any late scan callback is ignored.
            _isScanStopped = true;
            _scanFragment?.StopScanning();
            base.OnPause();
        }

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults)
        {
            // Xamarin.Essentials handles results for its own requests; the base then handles the
            // phone-state request code.
            Platform.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
        }

        void Scan()
        {
            // Only QR codes, native scanning, 400 ms between continuous scans and 200 ms between
            // analysed frames.
            MobileBarcodeScanningOptions options = new MobileBarcodeScanningOptions
            {
                PossibleFormats = new[] { BarcodeFormat.QR_CODE },
                AutoRotate = true,
                TryHarder = true,
                TryInverted = true,
                UseNativeScanning = true,
                CharacterSet = "UTF-8",
                DelayBetweenContinuousScans = 400,
                DelayBetweenAnalyzingFrames = 200
            };

            _isScanStopped = false;
            // Each decoded result goes through the HandleScanResult override below.
            _scanFragment.StartScanning(HandleScanResult, options);
        }

        /// <summary>
        /// Stops the camera after a successful registration, before the base navigates away.
        /// </summary>
        protected override void OnRegistered(Model.Account account)
        {
            _isScanStopped = true;
            _scanFragment?.StopScanning();
        }

        protected override void HandleScanResult(ZXing.Result result)
        {
            if (!_isScanStopped)
                base.HandleScanResult(result);
        }

        protected override void HandleSelectImage(Android.Net.Uri uri)
        {
            // Instead of decoding here, the URI is passed to QRCodeActivity, which loads and
            // decodes the image itself.
            Intent intent = new Intent(this, typeof(QRCodeActivity));
            intent.PutExtra(QRCodeActivity.ARG_QR_CODE_URI, uri.ToString());
            StartActivity(intent);
        }
    }
}
