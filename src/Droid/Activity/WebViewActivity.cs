/*
 * Shows a web page whose URL arrives as an intent extra, in a WebView with JavaScript enabled. Two
 * nested clients connect the page to the activity. The chrome client updates the progress bar and
 * hides it once loading is complete. The view client shows load errors as a long toast. The
 * toolbar back button simply finishes the activity.
 */
using System;
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using Android.Webkit;
using Android.Widget;
using itoken.Droid.View;
using Toolbar = itoken.Droid.View.Toolbar;

namespace itoken.Droid.Activity
{
    [Activity(Label = "WebViewActivity", ScreenOrientation = ScreenOrientation.Portrait)]
    public class WebViewActivity : AbstractActivity
    {
        public static readonly string EXTRA_URL_STR = "EXTRA_URL_STR";

        private Toolbar _toolbar;
        private WebView _webView;
        /// <summary>
        /// This is public so that MyWebChromeClient can set the bar's progress and visibility from
        /// outside the activity.
        /// </summary>
        public ProgressBar ProgressBar { get; private set; }

        private string _urlStr;

        protected override void OnCreate(Android.OS.Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            SetContentView(Resource.Layout.WebViewActivity);

            this.BindViews();

            // This must run before InitView, which loads _urlStr. If the extra is absent, the URL
            // is null and no page loads.
            this.ReadIntent();

            this.InitView();
        }

        private void BindViews()
        {
            this._toolbar = this.FindViewById<Toolbar>(Resource.Id.toolbar);
            this.ProgressBar = this.FindViewById<ProgressBar>(Resource.Id.progressBar);
            this._webView = this.FindViewById<WebView>(Resource.Id.webView);
        }

        private void InitView()
        {
            this.InitToolbar();
            _webView.SetWebViewClient(new MyWebViewClient(this));                                            //override WebViewClient
            _webView.SetWebChromeClient(new MyWebChromeClient(this));
            
            _webView.Settings.JavaScriptEnabled = true;   // enable JavaScript
            if (!string.IsNullOrEmpty(this._urlStr))
            {
                _webView.LoadUrl(_urlStr);          //load web
            }
        }

        private void InitToolbar()
        {
            this._toolbar.SetBackButtonVisibility(true);
            this._toolbar.SetBackButtonClick((sender, e) => Finish());
        }

        private void ReadIntent()
        {
            this._urlStr = Intent.GetStringExtra(EXTRA_URL_STR);
        }

        public class MyWebChromeClient : WebChromeClient
        {
            private WebViewActivity _activity;

            public MyWebChromeClient(WebViewActivity activity)
            {
                this._activity = activity;
            }

            public override void OnProgressChanged(WebView view, int newProgress)
            {
                base.OnProgressChanged(view, newProgress);

                this._activity.ProgressBar.Progress = newProgress;
                // Progress runs from 0 to 100, and the bar is hidden only at 100. Nothing in this
                // activity makes the bar visible again afterwards.
                if (newProgress == 100)
                {
                    this._activity.ProgressBar.Visibility = ViewStates.Gone;
                }
            }
        }

        public class MyWebViewClient : WebViewClient
        {
            private WebViewActivity _activity;

            public MyWebViewClient(WebViewActivity activity)
            {
                this._activity = activity;
            }

            public override void OnReceivedError(WebView view, IWebResourceRequest request, WebResourceError error)
            {
                // Shows the error description as a long toast. Base is not called, and the page is
                // left as it is.
                Toast.MakeText(this._activity, error.Description, ToastLength.Long).Show();
            }
        }
    }
}
