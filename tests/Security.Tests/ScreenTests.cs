/*
 * Exercises single screens on a phone booted per test. These are the change-password form and its
 * checks, the lock that follows time in the background, the web view screen, and Xamarin.Forms
 * pages and cells built in code. Fields are filled with Fill and toasts read with the Toast
 * helper. AppSetting then shows what each screen stored.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Android.Host;
using itoken;
using itoken.Droid.Activity;
using itoken.View;
using Xamarin.Forms;
using Xunit;

namespace Security.Tests
{
    public class ScreenTests
    {
        readonly Phone phone = TestPhone.Boot();

        /// <summary>
        /// Empties each field on the phone's thread before typing, so every case starts from blank
        /// fields filled in the same order.
        /// </summary>
        void Fill(string current, string password, string confirm)
        {
            foreach (var (id, text) in new[] { ("et_currentPassword", current), ("et_new_password", password), ("et_confirmnew_password", confirm) })
            {
                phone.Run(() => ((Android.Widget.EditText)phone.Top.FindViewById<Android.Views.View>(phone.Id(id))).Text = "");
                phone.Type(id, text);
            }
        }

        [Fact]
        public void ChangePasswordSetsTheFirstOneThenChecksEveryField()
        {
            phone.Start(typeof(ChangePasswordActivity));
            // Typing a weak new password shows the inline error view.
            phone.Type("et_new_password", "abc");
            Assert.Contains("tv_error_change_password", phone.Screen());
            // With no password stored yet, the current field is left empty. Done on the confirm
            // field saves the password and closes the screen, leaving nothing on top.
            Fill("", "abcD12", "abcD12");
            phone.Done("et_confirmnew_password");
            Assert.Null(phone.Top);
            Assert.Equal("abcD12", AppSetting.Password);

            phone.Start(typeof(ChangePasswordActivity));
            // Each row gives the current, new and confirm text and the toast it must produce. The
            // stored password here is the one set above.
            var cases = new[]
            {
                ("", "xyzW34", "xyzW34", "Please enter the current password."),
                ("abcD12", "", "xyzW34", "Please enter a new password."),
                ("abcD12", "xyzW34", "", "Please confirm the new password."),
                ("wrong1", "xyzW34", "xyzW34", "Incorrect password."),
                ("abcD12", "abcdef", "abcdef", "The password needs at least 6 characters, with a digit, a lowercase and an uppercase letter."),
                ("abcD12", "xyzW34", "xyzW35", "The new passwords do not match."),
            };
            foreach (var (current, password, confirm, message) in cases)
            {
                Fill(current, password, confirm);
                Assert.Equal(message, phone.Toast(() => phone.Tap("Done")));
            }
            // None of the failing cases changed the stored password.
            Assert.Equal("abcD12", AppSetting.Password);
            Fill("abcD12", "xyzW34", "xyzW34");
            phone.Tap("Done");
            Assert.Equal("xyzW34", AppSetting.Password);
        }

        [Theory]
        [InlineData(false, "abcD12", "abcD12")]
        [InlineData(true, "123456", "12a34x56")]
        public void TheAppLocksAfterTheBackgroundAndOpensOnlyWithThePassword(bool passcode, string password, string typed)
        {
            AppSetting.Password = password;
            AppSetting.UseSimplePasscode = passcode;
            phone.Launch();
            phone.Tap("Menu");
            phone.DialogButton("Change Password");
            Assert.IsType<ChangePasswordActivity>(phone.Top);
            // Leaving Change Password for Home inside the app must not lock it.
            phone.Back();
            Assert.IsType<HomeActivity>(phone.Top);

            phone.Home();
            // The test expects 2.5 seconds in the background to be enough for the lock to show on
            // the next launch.
            Thread.Sleep(2500);
            phone.Launch();
            Assert.IsType<UnlockActivity>(phone.Top);
            phone.Back();
            // Back cannot leave the unlock screen.
            Assert.IsType<UnlockActivity>(phone.Top);
            phone.Type("et_password", "9");
            Assert.Equal("Incorrect password.", phone.Toast(() => phone.Done("et_password")));
            phone.Type("et_password", typed);
            Assert.Contains("EditText#et_password \"" + password + "\"", phone.Screen());
            phone.Done("et_password");
            Assert.IsType<HomeActivity>(phone.Top);
            // Unlocking leaves Home as the only activity on the stack.
            Assert.Single(phone.Stack);
        }

        [Fact]
        public void AWebPageLoadsWithProgressAndAFailureShowsAToast()
        {
            using (var server = new TestServer())
            {
                // A file the local service serves. The page counts as loaded once the progress bar
                // is gone and the web view lists this address.
                var url = server.Url + "MobileAPI/images/logo1001.png";
                phone.Start(typeof(WebViewActivity), new Dictionary<string, object> { [WebViewActivity.EXTRA_URL_STR] = url });
                Assert.True(phone.WaitFor(() => !phone.Screen().Contains("ProgressBar")));
                Assert.Contains("WebView#webView " + url + " (", phone.Screen());
                Assert.Empty(phone.Toasts);
            }
            // By now the server is disposed and nothing is expected at local port 9, so the load
            // fails with one toast.
            phone.Start(typeof(WebViewActivity), new Dictionary<string, object> { [WebViewActivity.EXTRA_URL_STR] = "http://127.0.0.1:9/" });
            Assert.True(phone.WaitFor(() => phone.Toasts.Count == 1));
            phone.Tap("toolbar_back");
            // toolbar_back closes the failed page, leaving the first one.
            Assert.Single(phone.Stack);
        }

        [Fact]
        public void FormsPagesBuildWithTheirTitlesAndBoundValues()
        {
            // GetSettingPage wraps the settings page in a navigation page.
            var navigation = (Xamarin.Forms.NavigationPage)App.GetSettingPage();
            var settings = Assert.IsType<SettingPage>(navigation.CurrentPage);
            Assert.Equal("Settings", settings.Title);
            Assert.Equal("Edit", settings.ToolbarItems.Single().Text);

            var web = new WebViewPage("http://127.0.0.1:9/faq");
            var view = (Xamarin.Forms.WebView)((Xamarin.Forms.StackLayout)web.Content).Children.Single();
            Assert.Equal("http://127.0.0.1:9/faq", ((Xamarin.Forms.UrlWebViewSource)view.Source).Url);

            // The cell's bindable properties take their values from an anonymous object set as the
            // binding context.
            var cell = new AuthenticatorCell();
            cell.SetBinding(AuthenticatorCell.NameProperty, "Name");
            cell.SetBinding(AuthenticatorCell.AccountNoProperty, "AccountNo");
            cell.SetBinding(AuthenticatorCell.LogoUrlProperty, "LogoUrl");
            cell.BindingContext = new { Name = "HTB", AccountNo = "alice", LogoUrl = "logo1001.png" };
            Assert.Equal(("HTB", "alice", "logo1001.png"), (cell.Name, cell.AccountNo, cell.LogoUrl));
        }
    }
}
