/*
 * Shows the screen that follows a finished account setup. It rebuilds the Account from a JSON
 * intent extra and passes it to a SetupSuccessFragment placed in the container. The toolbar's Done
 * action closes the screen.
 */
using Android.App;
using Android.Content.PM;
using I18NPortable;
using itoken.Model;
using itoken.Droid.View;
using Newtonsoft.Json;

namespace itoken.Droid.Activity
{
    [Activity(Label = "SetupActivity", ScreenOrientation = ScreenOrientation.Portrait)]
    public class SetupSuccessActivity : AbstractActivity
    {
        public static readonly string EXTRA_ACCOUNT_STR = "EXTRA_ACCOUNT_STR";

        private Account _account;
        public Toolbar Toolbar { get; private set; }

        protected override void OnCreate(Android.OS.Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            SetContentView(Resource.Layout.SetupSuccessActivity);

            this.BindViews();

            this.ReadIntent();

            this.InitView();

            // ReadIntent has to run before this line, because the fragment is built from the
            // account that ReadIntent deserializes.
            var fragment = SetupSuccessFragment.Create(_account);
            var transaction = FragmentManager.BeginTransaction();
            transaction.Add(Resource.Id.container, fragment);
            transaction.Commit();
        }

        private void BindViews()
        {
            this.Toolbar = this.FindViewById<Toolbar>(Resource.Id.toolbar);
        }

        private void InitView()
        {
            this.InitToolbar();
        }

        private void InitToolbar()
        {
            this.Toolbar.SetTitle("SetupSuccessViewController.Title".Translate());
            this.Toolbar.SetLogoVisibility(false);
            this.Toolbar.SetAction("Done".Translate(), (sender, e) => Finish());
        }

        private void ReadIntent()
        {
            // The caller must put the account as JSON under this key; in this activity that extra
            // is the only source of _account.
            var accountJsonStr = Intent.GetStringExtra(EXTRA_ACCOUNT_STR);
            _account = JsonConvert.DeserializeObject<Account>(accountJsonStr);
        }
    }
}
