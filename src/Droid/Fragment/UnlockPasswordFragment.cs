/*
 * Inflates the unlock form, and on the keyboard's Done action compares the typed text with
 * AppSetting.Password. A match sets the host activity's result to Ok and finishes it; a mismatch
 * clears the field and shows an error toast.
 */
using Android.App;
using Android.OS;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using I18NPortable;

namespace itoken.Droid
{
    /// <summary>
    /// Unlocks the app with the stored password: the right one closes the lock screen, a wrong one
    /// shows a toast.
    /// </summary>
    public class UnlockPasswordFragment : Android.App.Fragment
    {
        /// <summary>
        /// Protected so that UnlockPasscodeFragment can change the input type after this class has
        /// created the field.
        /// </summary>
        protected EditText _passwordInput;

        public static UnlockPasswordFragment Create()
        {
            return new UnlockPasswordFragment();
        }

        public override Android.Views.View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.UnlockFragment, container, false);
            view.FindViewById<TextView>(Resource.Id.title).Text = "UnlockViewController.Title".Translate();
            _passwordInput = view.FindViewById<EditText>(Resource.Id.et_password);
            _passwordInput.Hint = "UnlockViewController.Password".Translate();
            _passwordInput.EditorAction += (sender, e) =>
            {
                // Any editor action other than Done stays unhandled and does not try to unlock.
                e.Handled = e.ActionId == ImeAction.Done;
                if (e.Handled)
                {
                    Unlock();
                }
            };
            return view;
        }

        private void Unlock()
        {
            // An exact, case-sensitive comparison; if AppSetting.Password is null, no typed text
            // matches.
            if (_passwordInput.Text.Equals(AppSetting.Password))
            {
                Activity.SetResult(Result.Ok);
                Activity.Finish();
            }
            else
            {
                _passwordInput.Text = string.Empty;
                Toast.MakeText(Activity, "Error.IncorrectPassword".Translate(), ToastLength.Long).Show();
            }
        }
    }
}
