/*
 * Drives the home screen against a local token service. Each test gets its own server with a fresh
 * copy of the data and a phone booted on a new folder, and it stores accounts through
 * AccountManager. It then launches the app, sends it home or resumes it, and reads the rendered
 * screen text. Accounts must be registered before Launch so the list has something to show, and
 * Dispose stops the server after each test.
 */
using System;
using System.Linq;
using Android.Host;
using itoken;
using itoken.Droid.Activity;
using itoken.Manager;
using itoken.Model;
using Xunit;

namespace Security.Tests
{
    public class HomeTests : IDisposable
    {
        readonly TestServer server = new TestServer();
        readonly Phone phone = TestPhone.Boot();

        public void Dispose() { server.Dispose(); }

        void Register(long companyId, string username, string code)
        {
            // Runs the registration on the phone's thread and blocks until its callback sets a
            // response. Only the arrival of a response is checked, not its content.
            Response response = null;
            var account = new Account { server = server.Url, companyId = companyId, username = username, code = code, version = 2 };
            phone.Run(() => AccountManager.Instance.Register(account, r => response = r));
            Assert.True(phone.WaitFor(() => response != null));
        }

        [Fact]
        public void LaunchListsTheStoredAccountsAndATapShowsTheCode()
        {
            Register(1001, "alice", "ACT-123456");
            Register(1002, "erin", "ACT-567890");
            phone.Launch();
            // Company names come from the service, so the screen is polled for the first one
            // before it is read once.
            Assert.True(phone.WaitFor(() => phone.Screen().Contains("TextView#companyName \"Northwind (Northwind Securities)\"")), phone.Screen());
            var screen = phone.Screen();
            Assert.Contains("TextView#companyName \"HTB (Harbour Trust Bank)\"", screen);
            // Accounts are expected in the order they were registered.
            Assert.True(screen.IndexOf("\"alice\"") < screen.IndexOf("\"erin\""));
            Assert.True(phone.WaitFor(() => phone.Screen().Split('\n').Count(l => l.Contains("ProfilePicView#profilePic image 8x8")) == 2), phone.Screen());

            phone.Tap("alice");
            // The dialog shows the company's full name, a six-digit code and the seconds it stays
            // valid.
            Assert.Matches("dialog: Harbour Trust Bank \\| [0-9]{6}\nValid for [0-9]+ s \\[OK\\]", phone.Screen());
            Assert.Empty(phone.Errors);
        }

        [Fact]
        public void ResumeRefreshesCompaniesAndSaltsWhenTheyAreDue()
        {
            Register(1001, "alice", "ACT-123456");
            phone.Launch();
            // A nonzero timestamp means the first company refresh has finished. The account's code
            // at this point is the salt that the later refresh must replace.
            Assert.True(phone.WaitFor(() => AppSetting.LastUpdatedTimestamp > 0));
            var salt = AccountManager.Instance.GetAccountList().Single().code;

            server.Edit(data => { data["companies"][0]["shortname"] = "HTB2"; data["companies"][0]["updated"] = DateTimeOffset.Now.ToUnixTimeMilliseconds(); });
            // An immediate relaunch must not pick up the edited name, because the refresh is not
            // yet due.
            phone.Home();
            phone.Launch();
            Assert.Contains("\"HTB (Harbour Trust Bank)\"", phone.Screen());

            var realm = App.GetRealmInstance();
            // Zeroing the code timestamp and backdating the company timestamp by the refresh
            // interval plus one second make both due on the next resume.
            realm.Write(() => realm.All<AccountRealm>().Single().CodeLastUpdatedTS = 0);
            AppSetting.LastUpdatedTimestamp = DateTimeOffset.Now.ToUnixTimeMilliseconds() - Constant.COMPANY_LIST_REFRESH_INTERVAL - 1000;
            phone.Home();
            phone.Launch();
            Assert.True(phone.WaitFor(() => phone.Screen().Contains("\"HTB2 (Harbour Trust Bank)\"")), phone.Screen());
            Assert.True(phone.WaitFor(() => AccountManager.Instance.GetAccountList().Single().code != salt));
            var account = AccountManager.Instance.GetAccountList().Single();
            // A refreshed salt leaves no pending new code, and its timestamp falls within the last
            // minute.
            Assert.Null(account.newCode);
            Assert.InRange(DateTimeOffset.Now.ToUnixTimeMilliseconds() - account.codeLastUpdatedTS, 0, 60000);
        }

        [Fact]
        public void ARootedDeviceGetsTheAlertAndNoNetworkTheOfflineScreen()
        {
            phone.Rooted = true;
            phone.Launch();
            Assert.IsType<SecurityAlertActivity>(phone.Top);
            Assert.Contains("TextView#title \"This device is rooted\"", phone.Screen());
            phone.Back();
            Assert.IsType<SecurityAlertActivity>(phone.Top);

            // Booting on the same folder stands for a new process with the network off, and
            // Phone.Current is that new phone.
            TestPhone.Boot(phone.FilesDir).NetworkOn = false;
            var offline = Phone.Current;
            offline.Launch();
            Assert.IsType<OfflineActivity>(offline.Top);
            offline.Back();
            // With the network still off, Reload keeps the offline screen and shows the toast.
            // Once the network is back, it opens Home.
            offline.Tap("Reload");
            Assert.IsType<OfflineActivity>(offline.Top);
            Assert.Equal("Please check your network connection.", offline.Toasts.Last());
            offline.NetworkOn = true;
            offline.Tap("Reload");
            Assert.IsType<HomeActivity>(offline.Top);
        }

        [Fact]
        public void TheMenuOpensTheOtherScreens()
        {
            phone.Launch();
            phone.Tap("Menu");
            phone.DialogButton("Privacy policy");
            Assert.Contains("WebView#webView https://www.authapp.example/privacy?lang=en_US", phone.Screen());
            phone.Back();
            phone.Tap("Menu");
            phone.DialogButton("Change Password");
            Assert.IsType<ChangePasswordActivity>(phone.Top);
        }
    }
}
