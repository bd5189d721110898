/*
 * Hosts the unlock screen and picks a passcode or password fragment according to
 * AppSetting.UseSimplePasscode. A cancellable flag decides whether the toolbar back button and the
 * system back key may close the screen with Result.Canceled. The flag comes from the intent on
 * first launch and from saved state after recreation. When the flag is off, back presses are
 * ignored.
 */
using Android.App;
using Android.Content.PM;
using Android.Views;
using itoken.Droid.View;

namespace itoken.Droid.Activity
{
    [Activity(Label = "UnlockActivity", ScreenOrientation = ScreenOrientation.Portrait, WindowSoftInputMode = SoftInput.AdjustResize)]
    public class UnlockActivity : AbstractActivity
    {
        public static readonly string IS_CANCELLABLE_STR = "IS_CANCELLABLE_STR";

        private Toolbar _toolbar;
        private bool _isCanncellable;

        protected override void OnCreate(Android.OS.Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            SetContentView(Resource.Layout.UnlockActivity);

            // Saved state is read first. OnSaveInstanceState writes the flag under the same key,
            // so the flag survives recreation.
            if (savedInstanceState != null)
            {
                _isCanncellable = savedInstanceState.GetBoolean(IS_CANCELLABLE_STR);
            }
            else
            {
                _isCanncellable = Intent.GetBooleanExtra(IS_CANCELLABLE_STR, false);
            }

            this.BindViews();

            this.InitView();

            var transaction = FragmentManager.BeginTransaction();
            if (AppSetting.UseSimplePasscode)
            {
                transaction.Add(Resource.Id.container, UnlockPasscodeFragment.Create());
            }
            else
            {
                transaction.Add(Resource.Id.container, UnlockPasswordFragment.Create());
            }

            transaction.Commit();
        }

        protected override void OnSaveInstanceState(Android.OS.Bundle outState)
        {
            base.OnSaveInstanceState(outState);
            outState.PutBoolean(IS_CANCELLABLE_STR, _isCanncellable);
        }

        private void BindViews()
        {
            this._toolbar = this.FindViewById<Toolbar>(Resource.Id.toolbar);
        }

        private void InitView()
        {
            this.InitToolbar();
        }

        private void InitToolbar()
        {
            if (_isCanncellable)
            {
                this._toolbar.SetBackButtonVisibility(true);
                this._toolbar.SetBackButtonClick((sender, e) => {
                    SetResult(Result.Canceled);
                    Finish();
                });
            }
        }

        /// <summary>
        /// This override never calls base, so when the screen is not cancellable the back key does
        /// nothing and the screen stays open.
        /// </summary>
        public override void OnBackPressed()
        {
            if (_isCanncellable)
            {
                SetResult(Result.Canceled);
                Finish();
            }
        }

        /// <summary>
        /// Returns false to the base class's check, so this screen requests no transition timer.
        /// </summary>
        protected override bool ShouldStartActivityTransitionTimer()
        {
            return false;
        }
    }
}
