/*
 * Registers accounts against a per-test token service by scanning QR codes made by Qr. The codes
 * come either through the camera or from an album image. The tests check the success screen, the
 * stored account and each failure's toast. OpenScanner reaches the scanner through the home menu,
 * and AssertSetupSuccess waits for the result, checks what was stored and taps Done.
 */
using System;
using System.Linq;
using Android.Host;
using itoken;
using itoken.Droid.Activity;
using itoken.Manager;
using Xunit;

namespace Security.Tests
{
    public class RegistrationTests : IDisposable
    {
        readonly TestServer server = new TestServer();
        readonly Phone phone = TestPhone.Boot();

        public void Dispose() { server.Dispose(); }

        void OpenScanner()
        {
            phone.Launch();
            phone.Tap("Menu");
            phone.DialogButton("Add account");
            Assert.IsType<ScanCodeActivity>(phone.Top);
        }

        void AssertSetupSuccess(string company, string username)
        {
            Assert.True(phone.WaitFor(() => phone.Top is SetupSuccessActivity), phone.Screen());
            var screen = phone.Screen();
            Assert.Contains("TextView#companyName \"" + company + "\"", screen);
            Assert.Contains("TextView#accountNo \"" + username + "\"", screen);
            // The banner named in the QR text loads after the screen appears, so it is polled.
            Assert.True(phone.WaitFor(() => phone.Screen().Contains("ImageView#bannerImageView image 16x4")), phone.Screen());
            var account = AccountManager.Instance.GetAccountList().Last();
            // The stored account keeps the scanned user and server and gets a nonzero device id.
            // Its code is 32 lowercase hex characters rather than the activation code from the QR
            // text.
            Assert.Equal((username, server.Url), (account.username, account.server));
            Assert.Matches("^[0-9a-f]{32}$", account.code);
            Assert.NotEqual(0, account.deviceId);
            phone.Tap("Done");
            // Done removes the success screen from the stack.
            Assert.DoesNotContain(phone.Stack, a => a is SetupSuccessActivity);
        }

        [Fact]
        public void ACameraScanRegistersTheAccount()
        {
            OpenScanner();
            Assert.Contains("camera: scanning", phone.Screen());
            phone.Camera(Qr.Image(Qr.Account(server.Url, 1001, "alice", "ACT-123456")));
            AssertSetupSuccess("Company 1001", "alice");
        }

        [Fact]
        public void AShortCodeWithoutAServerRegistersOnTheServiceAddress()
        {
            // This QR text has no server field, so the account must go to the configured service
            // address.
            AppSetting.WebServiceAddress = server.Url;
            OpenScanner();
            phone.Camera(Qr.Image(Qr.Text("{\"username\":\"bob\",\"companyId\":1001,\"code\":\"ACT-234567\",\"version\":2}")));
            Assert.True(phone.WaitFor(() => phone.Top is SetupSuccessActivity), phone.Screen());
            var account = AccountManager.Instance.GetAccountList().Single();
            Assert.Equal(("bob", server.Url), (account.username, account.server));
        }

        [Fact]
        public void AnAlbumImageRegistersTheAccount()
        {
            OpenScanner();
            phone.Tap("Album");
            Assert.Contains("album: choose an image", phone.Screen());
            phone.Pick(Qr.Image(Qr.Account(server.Url, 1002, "erin", "ACT-567890")));
            // A picked image is first previewed at the 300x300 size that Qr.Image draws, and
            // registration starts only on OK.
            Assert.IsType<QRCodeActivity>(phone.Top);
            Assert.Contains("ImageView#qrCodeImageView image 300x300", phone.Screen());
            phone.Tap("OK");
            AssertSetupSuccess("Company 1002", "erin");
            // After Done, the scanner is back on top.
            Assert.IsType<ScanCodeActivity>(phone.Top);
        }

        [Fact]
        public void EveryFailureShowsItsToastAndLetsTheNextScanThrough()
        {
            OpenScanner();
            void Scan(string text) { phone.Camera(Qr.Image(text)); }
            // Each Toast call waits for a new toast. Every failing scan must therefore be handled
            // after the previous one, which shows the scanner keeps accepting scans.
            Assert.Equal("Invalid QR code.", phone.Toast(() => Scan("not one of ours")));
            Assert.Equal("This company is not supported by the app.", phone.Toast(() => Scan(Qr.Account(server.Url, 1003, "frank", "ACT-678901"))));
            Assert.Equal("This user is disabled.", phone.Toast(() => Scan(Qr.Account(server.Url, 1001, "carol", "ACT-345678"))));
            Assert.Equal("Incorrect activation code.", phone.Toast(() => Scan(Qr.Account(server.Url, 1001, "bob", "wrong"))));
            Assert.Equal("Invalid server address.", phone.Toast(() => Scan(Qr.Account("no server", 1001, "bob", "ACT-234567"))));
            // Nothing is expected to listen on local port 9, so only the word in the connection
            // error is matched.
            Assert.Contains("refused", phone.Toast(() => Scan(Qr.Account("http://127.0.0.1:9/", 1001, "bob", "ACT-234567"))), StringComparison.OrdinalIgnoreCase);

            // Without the phone-state permission, a valid scan asks for it. Denying it gives a
            // toast and stores no account.
            phone.Granted.Remove(Android.Manifest.Permission.ReadPhoneState);
            Scan(Qr.Account(server.Url, 1001, "bob", "ACT-234567"));
            Assert.True(phone.WaitFor(() => phone.Screen().Contains("permission prompt: android.permission.READ_PHONE_STATE")));
            Assert.Equal("Permission is needed to register this device.", phone.Toast(() => phone.AnswerPermission(false)));
            Assert.Empty(AccountManager.Instance.GetAccountList());

            // A bad album image fails on OK, and Back returns to the scanner for the final scan.
            phone.Tap("Album");
            phone.Pick(Qr.Image("not one of ours"));
            Assert.Equal("Invalid QR code.", phone.Toast(() => phone.Tap("OK")));
            phone.Back();

            Scan(Qr.Account(server.Url, 1001, "bob", "ACT-234567"));
            // Waits for this scan's permission request, then grants it so registration completes.
            Assert.True(phone.WaitFor(() => phone.PermissionRequests.Count == 1));
            phone.AnswerPermission(true);
            AssertSetupSuccess("Company 1001", "bob");
        }

        [Fact]
        public void OkWithoutAnImageAsksForOne()
        {
            // Started directly, with no image picked.
            phone.Start(typeof(QRCodeActivity));
            Assert.Equal("Please choose an image first.", phone.Toast(() => phone.Tap("OK")));
        }
    }
}
