/*
 * Base activity shared by the app's screens: it runs an app-lock check on resume, starts the
 * application's transition timer on pause, adds slide animations to back and start navigation, and
 * keeps at most one progress dialog. On pause, MainApplication's timer is started unless a
 * subclass overrides ShouldStartActivityTransitionTimer to return false. On resume, every activity
 * except OfflineActivity calls CheckAppLock. CheckAppLock reads MainApplication's WasInBackground
 * flag, may open UnlockActivity, and always stops the timer. The single progress dialog is
 * replaced by each ShowProgressDialog call and cleared by DismissProgressDialog, StopLoading and
 * OnDestroy.
 */
using System;
using AndroidX.AppCompat.App;

using Android.App;
using Android.Content;
using Android.OS;
using AndroidX.Fragment.App;
using Android.Widget;
using Android.Views.InputMethods;
using I18NPortable;
using Xamarin.Essentials;

namespace itoken.Droid.Activity
{
	[Android.Runtime.Preserve(AllMembers = true)]
	public class AbstractActivity : AppCompatActivity
	{

		protected Context _context;
		ProgressDialog _progressDialog;

		protected override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
			// This is the application context, not this activity, so it lives beyond the activity;
			// toasts and dialogs below use this instead.
			_context = Android.App.Application.Context;
		}

		protected override void OnDestroy(){
			base.OnDestroy();

			DismissProgressDialog();
		}

		protected override void OnResume(){
			base.OnResume();

			// OfflineActivity skips the check, so it neither redirects to UnlockActivity nor stops
			// the transition timer.
			if (!(this is OfflineActivity))
				CheckAppLock();
		}

		protected override void OnPause(){
			base.OnPause();

			if (ShouldStartActivityTransitionTimer())
				((MainApplication)Application).StartActivityTransitionTimer();
		}

		protected void PrintToast(string message){
			Toast.MakeText(this, message, ToastLength.Long).Show();
		}

        public override void OnBackPressed()
        {
            base.OnBackPressed();
            OverridePendingTransition(Resource.Transition.slide_in_left, Resource.Transition.slide_out_right);
        }

        public override void StartActivity(Intent intent)
        {
            base.StartActivity(intent);
            // Every StartActivity(Intent) through this class, including ShowWebView, gets the same
            // slide animation as going back.
            OverridePendingTransition(Resource.Transition.slide_in_left, Resource.Transition.slide_out_right);
        }

        protected void StartLoading()
		{
			ShowProgressDialog("", "Loading".Translate(), true, false, null);
		}

		protected void StopLoading()
		{
			DismissProgressDialog();
		}

		protected void ShowProgressDialog(string title, string message, bool indeterminate,
									   bool cancelable, EventHandler cancelListener)
		{
			// An existing dialog is dismissed and dropped first, so repeated StartLoading calls
			// never stack dialogs.
			if (_progressDialog != null)
			{
				if (_progressDialog.IsShowing)
				{
					_progressDialog.Dismiss();
				}
				_progressDialog = null;
			}

			_progressDialog = new ProgressDialog(this);
			_progressDialog.SetProgressStyle(ProgressDialogStyle.Spinner);
			_progressDialog.SetTitle(title);
			_progressDialog.SetMessage(message);
			_progressDialog.Indeterminate = indeterminate;

			_progressDialog.SetCancelable(cancelable);
			_progressDialog.CancelEvent += cancelListener;

			_progressDialog.Show();
		}

		/// <summary>
		/// Does nothing when no dialog exists, so OnDestroy and StopLoading can call it
		/// unconditionally.
		/// </summary>
		protected void DismissProgressDialog()
		{
			if (_progressDialog != null)
			{
				if (_progressDialog.IsShowing)
				{
					_progressDialog.Dismiss();
				}
				_progressDialog = null;
			}
		}

		public void ShowKeyboard(EditText editText)
		{
			editText.RequestFocus();
			var imm = (InputMethodManager)this.GetSystemService(Context.InputMethodService);
			imm.ShowSoftInput(editText, ShowFlags.Forced);
			imm.ToggleSoftInput(ShowFlags.Forced, HideSoftInputFlags.ImplicitOnly);
		}

		public void HideKeyboard(EditText editText)
		{
			var imm = (InputMethodManager)this.GetSystemService(Context.InputMethodService);
			imm.HideSoftInputFromWindow(editText.WindowToken, HideSoftInputFlags.None);
		}

		protected bool IsNetworkAvailable()
		{
			// Only full internet access counts; local or constrained access returns false.
			return Xamarin.Essentials.Connectivity.NetworkAccess == NetworkAccess.Internet;
		}

		/// <summary>
		/// Returns true when the lock applies: the app was in background, the device has a secure
		/// lock, and an app password is set; an UnlockActivity is never relaunched on top of
		/// itself.
		/// </summary>
		protected bool CheckAppLock()
		{
            var isLocked = false;
			var mainApplication = (MainApplication)Application;
			if (mainApplication.WasInBackground && itoken.Utility.Utility.IsDeviceSecured() &&
				!string.IsNullOrEmpty(AppSetting.Password))
			{
                // If locked, then start the Unlock Activity
                if (!(this is UnlockActivity))
                    StartActivity(typeof(UnlockActivity));

                isLocked = true;
			}
			// Runs whether or not the lock applied.
			mainApplication.StopActivityTransitionTimer();

            return isLocked;
		}

		protected virtual bool ShouldStartActivityTransitionTimer() { return true; }

		protected void ShowWebView(string url)
		{
			var intent = new Intent(this, typeof(WebViewActivity));
			intent.PutExtra(WebViewActivity.EXTRA_URL_STR, url);
			this.StartActivity(intent);
		}

	}
}
