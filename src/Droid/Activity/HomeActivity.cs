/*
 * Shows the account list in a RecyclerView through AuthenticatorAdapter and, on each resume,
 * checks device security and then network before it reloads the accounts from AccountManager. When
 * there are accounts and the company data is older than its refresh interval, it asks
 * AccountManager for company differences and reloads if that succeeds. Each account whose token
 * salt is older than its interval gets two salt requests: a fetch, then a confirm, followed by a
 * reload. A tap on an account shows its current one-time password and the seconds it has left in a
 * dialog, and the toolbar action opens a menu to the other screens.
 */
using System;
using System.Linq;
using Android.App;
using Android.Content.PM;
using Android.OS;
using AndroidX.RecyclerView.Widget;
using I18NPortable;
using itoken.Droid.Adapter;
using itoken.Droid.View.Recyclerview;
using itoken.Manager;
using itoken.Model;
using Toolbar = itoken.Droid.View.Toolbar;

namespace itoken.Droid.Activity
{
    /// <summary>
    /// The launcher: the account list, its one-time passwords, and the menu to the other screens. On
    /// resume it refreshes company details and token salts that are due.
    /// </summary>
    [Activity(Label = "Security", MainLauncher = true, ScreenOrientation = ScreenOrientation.Portrait)]
    public class HomeActivity : AbstractActivity, AbstractRecArrayAdapter<Account>.OnItemClickListener
    {
        private Toolbar _toolbar;
        private AuthenticatorAdapter _adapter;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.HomeView);
            _toolbar = FindViewById<Toolbar>(Resource.Id.toolbar);
            _toolbar.SetTitle("HomeViewController.Title".Translate());
            _toolbar.SetAction("HomeViewController.Menu".Translate(), (sender, e) => ShowMenu());

            _adapter = new AuthenticatorAdapter();
            _adapter.SetOnItemClickListener(this);
            var recyclerView = FindViewById<RecyclerView>(Resource.Id.recyclerView);
            recyclerView.SetLayoutManager(new LinearLayoutManager(this));
            recyclerView.AddItemDecoration(new DividerItemDecoration(this) { DividerHeight = 1 });
            recyclerView.SetAdapter(_adapter);
        }

        protected override void OnResume()
        {
            base.OnResume();
            // The checks run in order and each returns early, so no reload or refresh happens
            // while the device is unsecured or offline.
            if (!itoken.Utility.Utility.IsDeviceSecured())
            {
                StartActivity(typeof(SecurityAlertActivity));
                return;
            }
            if (!IsNetworkAvailable())
            {
                StartActivity(typeof(OfflineActivity));
                return;
            }

            ReloadAccounts();
            // A snapshot taken before any callback calls ReloadAccounts; the refresh loops below
            // work on these account objects.
            var accounts = _adapter.GetList().ToList();
            // One timestamp serves both checks, and on success it is stored as the last update
            // instead of the time of the answer. For example, a last update at 1,000,000 ms and
            // now at 5,000,000 give a gap of 4,000,000, which is compared with
            // COMPANY_LIST_REFRESH_INTERVAL.
            long now = DateTimeOffset.Now.ToUnixTimeMilliseconds();
            // With no accounts, the company refresh is skipped and the stored timestamp stays as
            // it was.
            if (accounts.Count > 0 && now - AppSetting.LastUpdatedTimestamp > itoken.Constant.COMPANY_LIST_REFRESH_INTERVAL)
            {
                AccountManager.Instance.GetCompanyDifference(accounts, AppSetting.LastUpdatedTimestamp, response =>
                {
                    if (response.errorCode == 0)
                    {
                        AppSetting.LastUpdatedTimestamp = now;
                        ReloadAccounts();
                    }
                });
            }
            foreach (var account in accounts.Where(a => now - a.codeLastUpdatedTS > itoken.Constant.TOKEN_SALT_REFRESH_INTERVAL))
            {
                AccountManager.Instance.GetNewTokenSalt(account, false, response =>
                {
                    // The confirming call, with true, is made only when the first call returned
                    // error code 0 and account.newCode is set; its reload runs whatever that
                    // second response holds.
                    if (response.errorCode == 0 && !string.IsNullOrEmpty(account.newCode))
                    {
                        AccountManager.Instance.GetNewTokenSalt(account, true, confirmed => ReloadAccounts());
                    }
                });
            }
        }

        private void ReloadAccounts()
        {
            // Clear followed by AddAll replaces the whole list, so the rows show whatever
            // AccountManager holds at that moment.
            _adapter.Clear();
            _adapter.AddAll(AccountManager.Instance.GetAccountList());
        }

        public void OnClick(object sender, Account item)
        {
            // The code and its remaining seconds are read once, at tap time, and the dialog text
            // does not update afterwards.
            var totp = item.GetTOTP();
            new AlertDialog.Builder(this)
                .SetTitle(item.GetLocalizedName(AppSetting.SelectedLanguage))
                .SetMessage(string.Format("HomeViewController.Code".Translate(), totp.getOTP(), totp.getTimeOutInSec()))
                .SetPositiveButton("Ok".Translate(), (s, e) => { })
                .Show();
        }

        private void ShowMenu()
        {
            // The language is read once, when the menu opens, and is used for whichever page is
            // then chosen.
            var language = AppSetting.SelectedLanguage;
            var items = new[] { "HomeViewController.AddAccount", "ChangePasswordViewController.Title", "HomeViewController.FAQ", "HomeViewController.TNC", "HomeViewController.Privacy" };
            // The click index follows the order of items, and any index past 3 falls to default
            // and opens the privacy page; a new entry therefore needs a new case as well.
            new AlertDialog.Builder(this).SetItems(items.Select(item => item.Translate()).ToArray(), (sender, e) =>
            {
                switch (e.Which)
                {
                    case 0:
                        StartActivity(typeof(ScanCodeActivity));
                        break;
                    case 1:
                        StartActivity(typeof(ChangePasswordActivity));
                        break;
                    case 2:
                        ShowWebView(Config.UrlForFAQ(language));
                        break;
                    case 3:
                        ShowWebView(Config.UrlForTNC(language));
                        break;
                    default:
                        ShowWebView(Config.UrlForPrivacy(language));
                        break;
                }
            }).Show();
        }
    }
}
