/*
 * Drives the account manager against local token servers through a booted test phone, checking
 * what it stores and answers for registration, company updates, token salts, device id recovery
 * and account ordering. Calls to the manager run on the phone through Call, which turns the
 * callback into a return value by waiting for a response. Register is the setup step most tests
 * use before they exercise the other requests, and it reads the stored account back so that
 * assertions see what the manager kept.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using Android.Host;
using itoken;
using itoken.Manager;
using itoken.Model;
using itoken.Utility;
using KeyChain.Net.XamarinAndroid;
using Xunit;

namespace Security.Tests
{
    public class AccountManagerTests : IDisposable
    {
        /// <summary>
        /// xUnit creates a new instance of the class for each test, so these fields give every test
        /// its own server and its own freshly booted phone; Dispose releases the server only.
        /// </summary>
        readonly TestServer server = new TestServer();
        readonly Phone phone = TestPhone.Boot();

        public void Dispose() { server.Dispose(); }

        static AccountManager Manager => AccountManager.Instance;

        static Account NewAccount(string server, long companyId, string username, string code = null)
        {
            return new Account { server = server, companyId = companyId, username = username, code = code, version = 2 };
        }

        /// <summary>
        /// Hands the manager a callback that records the response, runs the call on the phone and
        /// blocks until an answer arrives; if WaitFor gives false, the test fails with "no answer"
        /// instead of going on with null.
        /// </summary>
        Response Call(Action<Action<Response>> call)
        {
            Response response = null;
            phone.Run(() => call(r => response = r));
            Assert.True(phone.WaitFor(() => response != null), "no answer");
            return response;
        }

        /// <summary>
        /// Reads the account back from the manager's list instead of returning the object passed
        /// in, so callers check what was stored, such as the salt that replaces the activation
        /// code.
        /// </summary>
        Account Register(string url, long companyId, string username, string code)
        {
            var account = NewAccount(url, companyId, username, code);
            Assert.Equal(0, Call(done => Manager.Register(account, done)).errorCode);
            return Manager.GetAccountList().Single(a => a.username == username && a.server == url);
        }

        [Fact]
        public void RegisterStoresTheAccountWithTheServersSaltAndDeviceId()
        {
            var account = Register(server.Url, 1001, "alice", "ACT-123456");
            // After registration, code holds a salt of 32 lowercase hex digits instead of the
            // activation code that was sent, and the first device on a fresh server gets id 1.
            Assert.Matches("^[0-9a-f]{32}$", account.code);
            Assert.Equal(1, account.deviceId);
            // The update stamp is in Unix milliseconds and must fall within the last minute.
            Assert.InRange(DateTimeOffset.Now.ToUnixTimeMilliseconds() - account.codeLastUpdatedTS, 0, 60000);
        }

        [Fact]
        public void RegisterErrorsShowTheirMessageAndStoreNothing()
        {
            // Alice is registered first so that registering her again below gives -109.
            Register(server.Url, 1001, "alice", "ACT-123456");
            // The expected messages are the manager's own wording, with a trailing period or other
            // phrasing, and an address that is not a URL gives -997.
            var cases = new (Account account, int code, string message)[]
            {
                (NewAccount(server.Url, 9999, "alice", "x"), -201, "Company not found."),
                (NewAccount(server.Url, 1001, "nobody", "x"), -102, "User not found."),
                (NewAccount(server.Url, 1001, "carol", "ACT-345678"), -108, "This user is disabled."),
                (NewAccount(server.Url, 1001, "dave", "ACT-456789"), -116, "The QR code has expired."),
                (NewAccount(server.Url, 1001, "bob", "wrong"), -105, "Incorrect activation code."),
                (NewAccount(server.Url, 1001, "alice", "ACT-123456"), -109, "This account is already registered."),
                (NewAccount("not a server", 1001, "bob", "ACT-234567"), -997, "Invalid server address."),
            };
            foreach (var c in cases)
            {
                var response = Call(done => Manager.Register(c.account, done));
                Assert.Equal((c.code, c.message), (response.errorCode, response.errorMessage));
            }
            // Nothing is expected to listen on port 9 of the loopback address, so the connection
            // fails and the manager reports -999 with some non-empty text.
            var unreachable = Call(done => Manager.Register(NewAccount("http://127.0.0.1:9/", 1001, "bob", "ACT-234567"), done));
            Assert.Equal(-999, unreachable.errorCode);
            Assert.False(string.IsNullOrEmpty(unreachable.errorMessage));
            // A one-shot listener on a free port answers the first request with status 502 and an
            // HTML body, so the manager must report the status name instead of reading the body as
            // JSON.
            using (var gateway = new HttpListener())
            {
                var url = "http://127.0.0.1:" + TestServer.FreePort() + "/";
                gateway.Prefixes.Add(url);
                gateway.Start();
                gateway.GetContextAsync().ContinueWith(context =>
                {
                    var answer = context.Result.Response;
                    answer.StatusCode = 502;
                    answer.ContentType = "text/html";
                    answer.OutputStream.Write(Encoding.UTF8.GetBytes("<html>Bad Gateway</html>"));
                    answer.Close();
                });
                var badGateway = Call(done => Manager.Register(NewAccount(url, 1001, "bob", "ACT-234567"), done));
                Assert.Equal((-999, "HTTP Status: Bad Gateway"), (badGateway.errorCode, badGateway.errorMessage));
            }
            // None of the failed attempts may leave an account behind; only alice remains.
            Assert.Single(Manager.GetAccountList());
        }

        [Fact]
        public void CompanyDifferenceUpdatesAccountsOnEveryServer()
        {
            using (var second = new TestServer())
            {
                Register(server.Url, 1001, "alice", "ACT-123456");
                Register(second.Url, 1002, "erin", "ACT-567890");
                // Renames a company on the second server only, so the test can tell that the
                // update came from that server.
                second.Edit(data => data["companies"][1]["name"] = "Northwind Renamed");
                var answers = new List<Response>();
                // Passing 0 as the last update time asks for all companies of the listed accounts;
                // the callback answers once per server, hence the wait for two answers.
                phone.Run(() => Manager.GetCompanyDifference(Manager.GetAccountList(), 0, answers.Add));
                Assert.True(phone.WaitFor(() => answers.Count == 2));
                Assert.All(answers, r => Assert.Equal(0, r.errorCode));
                var accounts = Manager.GetAccountList();
                Assert.Equal("Harbour Trust Bank", accounts[0].companyName);
                Assert.Equal("logo1001.png", accounts[0].companyLogo);
                Assert.Equal("Northwind Renamed", accounts[1].companyName);
                Assert.Equal("北風", accounts[1].companyShortName_ZH_TW);
                // The banner is stored as a file name and expanded with the account's server URL
                // and the images path.
                Assert.Equal(second.Url + "MobileAPI/images/banner1002.png", accounts[1].GetFullCompanyBanner());
            }
        }

        [Fact]
        public void TokenSaltIsFetchedAsNewCodeThenConfirmedAsCode()
        {
            var account = Register(server.Url, 1001, "alice", "ACT-123456");
            var oldSalt = account.code;
            // With false, the fetched salt waits in newCode while code keeps the old salt.
            Assert.Equal(0, Call(done => Manager.GetNewTokenSalt(account, false, done)).errorCode);
            var pending = Manager.GetAccountList().Single();
            Assert.Equal(oldSalt, pending.code);
            Assert.Matches("^[0-9a-f]{32}$", pending.newCode);

            // With true, the pending salt is confirmed: it moves into code and newCode is cleared.
            Assert.Equal(0, Call(done => Manager.GetNewTokenSalt(account, true, done)).errorCode);
            var confirmed = Manager.GetAccountList().Single();
            Assert.Equal(pending.newCode, confirmed.code);
            Assert.Null(confirmed.newCode);

            // Device id 99 was never handed out, and the manager reports that answer as "User not
            // found.".
            var unknown = NewAccount(server.Url, 1001, "bob", "salt");
            unknown.deviceId = 99;
            Assert.Equal("User not found.", Call(done => Manager.GetNewTokenSalt(unknown, false, done)).errorMessage);
        }

        [Fact]
        public void DeviceIdIsRecoveredFromTheServerWhenAccountsExistWithoutOne()
        {
            // The id is read before registration so it can be compared with the value recovered
            // later.
            var id = Hardware.Default.DeviceId;
            Register(server.Url, 1001, "alice", "ACT-123456");
            var keychain = new KeyChainHelper(() => Android.App.Application.Context);
            Assert.Equal(id, keychain.GetKey("IDFV_key"));
            // Deleting the keychain entry and booting again over the same files folder keeps the
            // stored accounts but leaves the device id unset, the case the manager must repair
            // from the server.
            keychain.DeleteKey("IDFV_key");

            TestPhone.Boot(phone.FilesDir);
            Assert.Null(Hardware.Default.DeviceId);
            // Passes only once the key holds the old id again, and the account list must still
            // hold the one account.
            Assert.True(Phone.Current.WaitFor(() => keychain.GetKey("IDFV_key") == id));
            Assert.Single(AccountManager.Instance.GetAccountList());
        }

        [Fact]
        public void ApiDeviceSavesTheDeviceTokenFromTheServer()
        {
            var id = Hardware.Default.DeviceId;
            Register(server.Url, 1001, "alice", "ACT-123456");
            var keychain = new KeyChainHelper(() => Android.App.Application.Context);
            keychain.DeleteKey("IDFV_key");
            // An account matching alice's registration brings back her device id as the keychain
            // key, and isidnull stays false.
            phone.Run(() => Manager.GetApiDevice(NewAccount(server.Url, 1001, "alice"), r => { }));
            Assert.True(phone.WaitFor(() => keychain.GetKey("IDFV_key") == id));
            Assert.False(AccountManager.isidnull);

            // Bob has no registered device, so the same call sets isidnull.
            phone.Run(() => Manager.GetApiDevice(NewAccount(server.Url, 1001, "bob"), r => { }));
            Assert.True(phone.WaitFor(() => AccountManager.isidnull));
        }

        [Fact]
        public void StoreOperationsKeepTheOrderInRealm()
        {
            // Accounts are written straight into the database, with Index giving their order, so
            // ordering is tested apart from registration.
            var realm = App.GetRealmInstance();
            realm.Write(() =>
            {
                for (int i = 0; i < 4; i++)
                    realm.Add(new AccountRealm { CompanyId = 1001, Username = "user" + i, Server = server.Url, Index = i }, false);
            });
            // The usernames are user0 to user3, so the part after the first four characters names
            // each account in the order string.
            string Order() => string.Join(",", Manager.GetAccountList().Select(a => a.username.Substring(4)));

            Assert.Equal("0,1,2,3", Order());
            // MoveAccount takes an account out of its position and inserts it at the target:
            // 0,1,2,3 with (0, 2) gives 1,2,0,3, then (3, 0) brings 3 to the front, giving
            // 3,1,2,0.
            Manager.MoveAccount(0, 2);
            Assert.Equal("1,2,0,3", Order());
            Manager.MoveAccount(3, 0);
            Assert.Equal("3,1,2,0", Order());
            var list = Manager.GetAccountList();
            list.Reverse();
            // ReorderAccount keeps the order of the given list: reversing 3,1,2,0 gives 0,2,1,3.
            Manager.ReorderAccount(list);
            Assert.Equal("0,2,1,3", Order());

            // list keeps the accounts in the order 0,2,1,3, so list[0] is user0 and, below,
            // list[1] and list[3] are user2 and user3.
            Manager.UpdateAccountNickname(list[0], "main");
            Assert.Equal("main", Manager.GetAccountList()[0].nickname);
            Manager.RemoveAccount(list[0]);
            Assert.Equal("2,1,3", Order());
            // Removing a list deletes both accounts at once, leaving only user1.
            Manager.RemoveAccount(new List<Account> { list[1], list[3] });
            Assert.Equal("1", Order());
            Manager.ClearAccounts();
            Assert.Empty(Manager.GetAccountList());
        }
    }
}
