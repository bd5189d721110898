/*
 * Shows a portrait alert screen with translated title and detail text that offers no way out by
 * navigation: the toolbar back button is hidden and the system back key is overridden to do
 * nothing. The layout is set and the views are bound before their text is filled in.
 */
using Android.App;
using Android.OS;
using Android.Content.PM;
using Android.Widget;
using itoken.Droid.View;
using I18NPortable;
using Toolbar = itoken.Droid.View.Toolbar;

namespace itoken.Droid.Activity
{
    [Activity(Label = "SecurityAlertActivity", ScreenOrientation = ScreenOrientation.Portrait)]
    public class SecurityAlertActivity : AbstractActivity
    {
        Toolbar _toolbar;
        TextView _title, _detail;
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.SecurityAlertView);
            BindViews();
            InitView();
        }

        void BindViews()
        {
            _toolbar = FindViewById<Toolbar>(Resource.Id.Toolbar);
            _title = FindViewById<TextView>(Resource.Id.title);
            _detail = FindViewById<TextView>(Resource.Id.detail);
        }

        void InitView()
        {
            InitToolbar();
            _title.Text = "SecurityAlertViewController.Alert".Translate();
            _detail.Text = "SecurityAlertViewController.Detail".Translate();
        }

        void InitToolbar()
        {
            _toolbar.SetTitle("SecurityAlertViewController.Title".Translate());
            _toolbar.SetLogoVisibility(false);
            _toolbar.SetBackButtonVisibility(false);
        }

        /// <summary>
        /// The empty body skips the base call, so pressing back never finishes this activity.
        /// </summary>
        public override void OnBackPressed()
        {
            //NOOP
        }
    }
}
