/*
 * Stores the account as JSON in the fragment's arguments when the fragment is created. On view
 * creation it reads the account back from them and fills in the banner, the company name and the
 * account name.
 */
using Android.OS;
using Android.Views;
using Android.Widget;
using FFImageLoading;
using itoken.Model;
using Newtonsoft.Json;

namespace itoken.Droid
{
    /// <summary>
    /// The new account: company banner (or a gradient when the company has none), company name and
    /// account.
    /// </summary>
    public class SetupSuccessFragment : Android.App.Fragment
    {
        private static readonly string ARG_ACCOUNT_STR = "ARG_ACCOUNT_STR";

        public static SetupSuccessFragment Create(Account account)
        {
            var arguments = new Bundle();
            // The account travels in the arguments bundle rather than a field, so OnCreateView
            // rebuilds it from JSON; only what JsonConvert serializes survives the trip.
            arguments.PutString(ARG_ACCOUNT_STR, JsonConvert.SerializeObject(account));
            return new SetupSuccessFragment { Arguments = arguments };
        }

        public override Android.Views.View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.SetupSuccessFragment, container, false);
            var account = JsonConvert.DeserializeObject<Account>(Arguments.GetString(ARG_ACCOUNT_STR));

            var banner = view.FindViewById<ImageView>(Resource.Id.bannerImageView);
            var bannerUrl = account.GetFullCompanyBanner();
            if (bannerUrl != null)
            {
                ImageService.Instance.LoadUrl(bannerUrl).Into(banner);
            }
            else
            {
                // Picks a gradient by company id modulo the list length, so a company always gets
                // the same one; for example, id 7 with 4 gradients gives index 3.
                banner.SetBackgroundResource(Constant.BANNER_BG_GRADIENT_LIST[account.companyId % Constant.BANNER_BG_GRADIENT_LIST.Length]);
            }

            view.FindViewById<TextView>(Resource.Id.companyName).Text = account.GetLocalizedName(AppSetting.SelectedLanguage);
            view.FindViewById<TextView>(Resource.Id.accountNo).Text = account.GetDisplayName();
            return view;
        }
    }
}
