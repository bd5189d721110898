/*
 * Reuses the password unlock form and, once the base class has built the view, limits its input to
 * numbers, both by keyboard type and through NumberInputFilter.
 */
using Android.OS;
using Android.Text;
using Android.Views;
using itoken.Droid.Utility;

namespace itoken.Droid
{
    /// <summary>
    /// The password form for a simple passcode: only digits can be typed.
    /// </summary>
    public class UnlockPasscodeFragment : UnlockPasswordFragment
    {
        public static new UnlockPasscodeFragment Create()
        {
            return new UnlockPasscodeFragment();
        }

        public override Android.Views.View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = base.OnCreateView(inflater, container, savedInstanceState);
            // This must come after base.OnCreateView, because that call is what assigns
            // _passwordInput.
            _passwordInput.InputType = InputTypes.ClassNumber;
            _passwordInput.SetFilters(new IInputFilter[] { new NumberInputFilter() });
            return view;
        }
    }
}
