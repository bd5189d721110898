/*
 * Shows a screen that the user cannot leave while the network is unavailable. The toolbar has no
 * back button, and the system back press does nothing. The only way out is the toolbar's
 * translated Reload action. Reload closes the screen only when IsNetworkAvailable returns true.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using itoken.Droid.View;
using itoken.Utility;
using ZXing.Mobile;
using Toolbar = itoken.Droid.View.Toolbar;

namespace itoken.Droid.Activity
{
    [Android.App.Activity(Label = "OfflineActivity", ScreenOrientation = ScreenOrientation.Portrait)]
    public class OfflineActivity : AbstractActivity
    {
        private Toolbar _toolbar;
        private TextView _title;
        private TextView _detail;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.activity_offline);
            BindViews();
            InitView();
        }

        private void BindViews()
        {
            _toolbar = FindViewById<Toolbar>(Resource.Id.toolbar);
            _title = FindViewById<TextView>(Resource.Id.tv_network_inaccessibility_title);
            _detail = FindViewById<TextView>(Resource.Id.tv_network_inaccessibility_detail);
        }

        private void InitView()
        {
            InitToolbar();
            _title.Text = I18NPortable.Extensions.Translate("OfflineViewController.UnableToProceed");
            _detail.Text = I18NPortable.Extensions.Translate("OfflineViewController.PleaseCheck");
        }

        private void InitToolbar()
        {
            _toolbar.SetTitle(I18NPortable.Extensions.Translate("OfflineViewController.Title"));
            _toolbar.SetLogoVisibility(false);
            _toolbar.SetBackButtonVisibility(false);
            _toolbar.SetAction(I18NPortable.Extensions.Translate("OfflineViewController.Reload"), (sender, e) =>
            {
                Reload();
            });
        }

        /// <summary>
        /// Left empty so the back key cannot dismiss the screen and skip the network check.
        /// </summary>
        public override void OnBackPressed()
        {
        }

        private void Reload()
        {
            // When the network is back, CheckAppLock runs before Finish. When it is not, the
            // screen stays open and the toast repeats the advice to check the connection.
            if (IsNetworkAvailable())
            {
                CheckAppLock();
                Finish();
            }
            else
            {
                PrintToast(I18NPortable.Extensions.Translate("OfflineViewController.PleaseCheck"));
            }
        }
    }
}
