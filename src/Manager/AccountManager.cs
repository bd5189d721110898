/*
 * Keeps the device's token accounts in a local Realm database and exchanges their registration,
 * salt, company and device data with the token server over REST. The public async void methods
 * each build a RestSharp request against the account's server or the app-wide default address and
 * await it. Most of them report back by invoking the onDone callback on the main thread through
 * Device.BeginInvokeOnMainThread, and any database writes that follow a successful reply run on
 * that thread too. Stored accounts are matched by company id, username and server together, and
 * their display order is the Index field kept by AddAccount, ReorderAccount and MoveAccount. A
 * salt change takes two calls: GetNewTokenSalt without confirmation stores a pending NewCode, and
 * a confirming call then sends a token made from it and promotes it to Code.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RestSharp;
using Xamarin.Forms;
using System.Threading;
using Realms;
using KeyChain.Net;
using I18NPortable;
using itoken.Model;
using itoken.Utility;
using KeyChain.Net.XamarinAndroid;
using Android.App;
using Android.Content;
using System.Security.Cryptography;
using System.Text;

namespace itoken.Manager
{
    public class AccountManager
    {
        /// <summary>
        /// Backing field for Instance; it stays null until the first read of that property.
        /// </summary>
        private static AccountManager instance;

        /// <summary>
        /// The same object is returned by GetQrObject, so changes made through this public field
        /// and through that method are seen by both.
        /// </summary>
        public QRObject qRObject = new QRObject();
        
        /// <summary>
        /// 60 * 1000 = 60000 milliseconds, assigned to request.Timeout on every request this class
        /// builds.
        /// </summary>
        private readonly int REQUEST_TIMEOUT_IN_MS = 60 * 1000; //60s

        /// <summary>
        /// Written by GetApiDevice. It is set to true when the client can't be built, the request
        /// fails or the returned id is empty, and to false once a non-empty id is saved. On the
        /// success path it changes only inside the main-thread callback, so it may still hold its
        /// old value right after that method returns.
        /// </summary>
        public static bool isidnull;

        /// <summary>
        /// Private, so the only way to obtain an instance is the Instance property.
        /// </summary>
        private AccountManager()
        {
        }

        public static AccountManager Instance
        {
            get
            {
                // Created on the first read and reused for every later one.
                if (instance == null)
                {
                    instance = new AccountManager();
                }
                return instance;
            }
        }
    
        public QRObject GetQrObject()
        {
            return this.qRObject;
        }
    
        /// <summary>
        /// Reads every stored AccountRealm in ascending Index order and wraps each one in a new
        /// Account, so the list follows the order kept by AddAccount, ReorderAccount and
        /// MoveAccount. An empty database gives an empty list.
        /// </summary>
        public List<Account> GetAccountList()
        {
            var accounts = App.GetRealmInstance().All<AccountRealm>().OrderBy(p => p.Index);

            var list = new List<Account>();
            foreach (var account in accounts)
            {
                list.Add(new Account(account));
            }
            return list;
        }

        //设备注册
        public async void Register(Model.Account account, Action<Response> onDone)
        {
            // The server passes through ServerMapper.MapUATServer first, and the mapped value is
            // written back into account.server, so the request and the saved account both use the
            // mapped address.
            account.server = ServerMapper.MapUATServer(account.server);

            String serverAddress = null;
            // A null or empty server falls back to the app-wide service address for the request.
            // AddAccount applies the same fallback before it saves.
            if (!String.IsNullOrEmpty(account.server))
            {
                serverAddress = account.server;
            }
            else
            {
                serverAddress = AppSetting.GetServiceAddress();
            }

            RestClient client = null;   
            // If building the client throws, for example on a malformed address, the call ends
            // here with ERROR_SERVER_URL delivered on the main thread, and no request is sent.
            try
            {
                client = new RestClient(serverAddress);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
                Device.BeginInvokeOnMainThread(() =>
                {
                    onDone.Invoke(new Response(Constant.ERROR_SERVER_URL, "Error.InvalidServerUrl".Translate()));
                });
                return;
            }


            // Company id and username fill the path segments. The activation code, device token,
            // device model, current time and the fixed version 3 travel as request parameters.
            var request = new RestRequest("/MobileAPI/api/deviceservice/devices/registration/{company_id}/{username}", Method.Post);
            request.AddHeader("Content-Type", "application/x-www-form-urlencoded");
            request.AddHeader("Accept", "application/json");
            request.AddUrlSegment("company_id", account.companyId.ToString());
            request.AddUrlSegment("username", account.username);
            request.AddParameter("code", account.code);
            request.AddParameter("device_token", Hardware.Default.DeviceId);
            request.AddParameter("device_model", Hardware.Default.DeviceModel);
            // device_time is milliseconds since the Unix epoch, read from the local clock.
            long now = DateTimeOffset.Now.ToUnixTimeMilliseconds();
            request.AddParameter("device_time", now);
            request.AddParameter("version", 3);

            request.Timeout = REQUEST_TIMEOUT_IN_MS;
            var response = await client.ExecuteAsync(request);

            // In demo mode the response is ignored: the request still goes out, but the account is
            // saved as given and onDone receives a default Response whatever the server answered.
            if (!AppSetting.DemoModeEnabled)
            {
                // errorCode starts as ERROR_NETWORK. It changes only to ERROR_JSON when a body
                // fails to parse, or to the server's own code when an error body parses below.
                int errorCode = Constant.ERROR_NETWORK; 
                string errorMsg = null;
                if (response.ErrorException == null)
                {

                    // Only a ContentType string exactly equal to "application/json" is parsed. Any
                    // other value is reported as "HTTP Status" plus the status description.
                    if (response.ContentType.Equals("application/json"))
                    {
                        try
                        {
                            // The body is decoded as UTF-8 from RawBytes rather than taken from
                            // response.Content.
                            string content = System.Text.Encoding.UTF8.GetString(response.RawBytes);
                            var resp = Newtonsoft.Json.JsonConvert.DeserializeObject<Response>(content);

                            // The result handling, including the database write, is posted to the
                            // main thread. The return that follows keeps the generic error
                            // callback at the end of the method from firing as well.
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                if (resp.errorCode == 0)
                                {
                                    // On success, a non-empty salt from the server replaces the
                                    // code the user entered, together with the server's device id
                                    // and a fresh timestamp. Without a salt the account is saved
                                    // with its original code, and deviceId is left unchanged.
                                    if (!String.IsNullOrEmpty(resp.salt)) {
                                        account.code = resp.salt;
                                        account.deviceId = resp.deviceId;
                                        account.codeLastUpdatedTS = DateTimeOffset.Now.ToUnixTimeMilliseconds();
                                    }

                                    // AddAccount inserts a new row, or updates the existing one
                                    // with the same company id, username and server.
                                    AddAccount(account);
                                    
                                }
                                else
                                {
                                    // Known error codes get a translated message. For any other
                                    // code GetErrorMsg returns null, and the server's own
                                    // errorMessage is kept.
                                    var errorMessage = GetErrorMsg(resp.errorCode);
                                    Console.WriteLine(errorMessage);
                                    if (errorMessage != null) {
                                        resp.errorMessage = errorMessage;
                                    }

                                }

                                // The parsed Response goes to onDone on both the success and the
                                // error branch.
                                onDone.Invoke(resp);

                            });

                            return;
                        }
                        catch (Exception ex)
                        {
                            // This catch covers decoding, parsing and posting only. Code inside
                            // the posted lambda runs later on the main thread, so an exception
                            // thrown there is not caught here.
                            errorCode = Constant.ERROR_JSON;
                            errorMsg = ex.Message;
                        }
                    }
                    else
                    {
                        errorMsg = "HTTP Status: " + response.StatusDescription;
                    }
                }
                else
                {
                    // Transport failures are classified in order: a name-resolution failure
                    // (substring match) and one exact stream-read failure text get translated
                    // messages. A body that is still present is tried next, and the raw error
                    // message is the last resort.
                    if (response.ErrorMessage != null && response.ErrorMessage.Contains("NameResolutionFailure"))
                    {
                        errorMsg = "Error.NameResolutionFailure".Translate();
                    }
                    else if (response.ErrorMessage == "Error getting response stream (ReadAsync): ReceiveFailure Value cannot be null.\nParameter name: src")
                    {
                        errorMsg = "Error.InternalServiceError".Translate();
                    }
                    else if (!string.IsNullOrEmpty(response.Content))
                    {
                        //Check if HTTP status not succ
                        try
                        {
                            // A failed response that still carries a body is read as a Response,
                            // and its errorCode and its errorMessage, used as a translation key,
                            // are reported. If that throws, the HTTP status description is
                            // reported instead and errorCode stays ERROR_NETWORK.
                            var resp = Newtonsoft.Json.JsonConvert.DeserializeObject<Response>(response.Content);
                            errorCode = resp.errorCode;
                            errorMsg =resp.errorMessage.Translate();
                        }
                        catch (Exception)
                        {
                            errorMsg = "HTTP Status: " + response.StatusDescription;
                        }
                    }
                    else
                    {
                        errorMsg = response.ErrorMessage;
                    }
                }


                // Every non-demo failure path ends here; the success path has already returned.
                Device.BeginInvokeOnMainThread(() =>
                {
                    onDone.Invoke(new Response(errorCode, errorMsg));
                });

            }
            else
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    //Save Account
                    AddAccount(account);

                    onDone.Invoke(new Response());

                });
            }
        }

        /// <summary>
        /// Groups the accounts by server and asks each server which of its companies changed since
        /// latestUpdatedTimestamp, then writes the returned company data into the matching stored
        /// accounts. onDone fires once per server, either success or error, so accounts spread over
        /// two servers produce two callbacks. An empty accountList sends no request and produces no
        /// callback.
        /// </summary>
        public async void GetCompanyDifference(List<Account> accountList, long latestUpdatedTimestamp, Action<Response> onDone)
        {
            var defaultServer = AppSetting.GetServiceAddress();

            // Maps each server address to the distinct company ids used on it, with a null or
            // empty server counted under the default address. Example: accounts (default, 5),
            // (default, 7) and (server B, 5) give default→[5, 7] and B→[5].
            var serverCompanyMap = new Dictionary<string, List<long>>();
            foreach (var acc in accountList) {
                var server = acc.server;
                if (String.IsNullOrEmpty(server)) {
                    server = defaultServer;
                }

                List<long> companies = null;
                if (serverCompanyMap.ContainsKey(server)) {
                    companies = serverCompanyMap[server];
                }
                else {
                    companies = new List<long>();
                    serverCompanyMap.Add(server, companies);
                }

                // IndexOf keeps each company id once per server, even when several users share a
                // company.
                if (companies.IndexOf(acc.companyId) < 0) {
                    companies.Add(acc.companyId);
                }
            }

            foreach (var entry in serverCompanyMap) {
                String baseUrl = entry.Key;
                var companies = entry.Value;

                var client = new RestClient(entry.Key);

                var request = new RestRequest("/MobileAPI/api/companyservice/companys/diff", Method.Get);
                request.AddHeader("Content-Type", "application/x-www-form-urlencoded");
                request.AddHeader("Accept", "application/json");
                // Each company id is added as its own "id" parameter on this GET, so the ids are
                // sent as repeated keys such as id=5&id=7.
                request.AddParameter("last_updated_time", latestUpdatedTimestamp);
                foreach (var companyId in companies) {
                    request.AddParameter("id", companyId);
                }


                request.Timeout = REQUEST_TIMEOUT_IN_MS;
                var response = await client.ExecuteAsync(request);


                int errorCode = Constant.ERROR_NETWORK;
                string errorMsg = null;
                if (response.ErrorException == null)
                {
                    
                    if (response.ContentType.Equals("application/json"))
                    {
                        try
                        {
                            var companyList = Newtonsoft.Json.JsonConvert.DeserializeObject<IEnumerable<Company>>(System.Text.Encoding.UTF8.GetString(response.RawBytes));

                            // A null parse result skips the updates but is still reported as
                            // success.
                            if (companyList != null) {
                                // Update Account Logo
                                foreach (var acc in accountList)
                                {
                                    // An account belongs to this server if its server equals the
                                    // base URL, or if its server is null and the base URL is the
                                    // default address.
                                    if (baseUrl.Equals(acc.server) || (acc.server == null && baseUrl.Equals(defaultServer)))
                                    {
                                        foreach (var comp in companyList)
                                        {
                                            // Only the first company in the reply with a matching
                                            // id is applied; break stops the inner search there.
                                            if (acc.companyId == comp.id)
                                            {
                                                // Runs inside the try, so a database write that
                                                // throws is reported below as ERROR_JSON with the
                                                // exception text.
                                                UpdateAccountCompany(acc, comp);
                                                break;
                                            }
                                        }
                                    }
                                }
                            }

                            Device.BeginInvokeOnMainThread(() =>
                            {
                                onDone.Invoke(new Response(0, null));
                            });

                            // continue moves on to the next server, skipping the error callback
                            // below.
                            continue;
                        }
                        catch (Exception ex)
                        {
                            errorCode = Constant.ERROR_JSON;
                            errorMsg = ex.Message;
                        }
                    }
                    else
                    {
                        errorMsg = "HTTP Status: " + response.StatusDescription;
                    }
                }
                else
                {
                    errorMsg = response.ErrorMessage;
                }

                // A failing server still gets its own error callback, and the remaining servers
                // are requested afterwards.
                Device.BeginInvokeOnMainThread(() =>
                {
                    onDone.Invoke(new Response(errorCode, errorMsg));
                });
            }

        }


        //获取Token Salt
        public async void GetNewTokenSalt(Account account, bool isConfirm, Action<Response> onDone)
        {

            // The stored server is used as it is, without ServerMapper, and falls back to the
            // default address when empty.
            String serverAddress = null;

            if (!String.IsNullOrEmpty(account.server))
            {
                serverAddress = account.server;
            }
            else
            {
                serverAddress = AppSetting.GetServiceAddress();
            }

            var client = new RestClient(serverAddress);

            RestRequest request = null;
            // Both steps use the same path. GET asks for a new salt, and POST confirms the pending
            // one.
            if (isConfirm)
            {
                request = new RestRequest("/MobileAPI/api/deviceservice/salt/{device_id}", Method.Post);

           
            }
            else
            {
                request = new RestRequest("/MobileAPI/api/deviceservice/salt/{device_id}", Method.Get);
            }


            request.AddHeader("Content-Type", "application/x-www-form-urlencoded");
            request.AddHeader("Accept", "application/json");
            request.AddUrlSegment("device_id", account.deviceId);
            long now = DateTimeOffset.Now.ToUnixTimeMilliseconds();
            request.AddParameter("device_time", now);

            // The current token, from account.GetTOTP, is sent in every case and shows that the
            // device holds the current code.
            var totp = account.GetTOTP();
            request.AddParameter("token", totp.getOTP());

            if (isConfirm)
            {
                // On confirmation a second token goes as new_token. It is computed by TOTP from
                // the pending newCode with the same company id, username and version, so
                // account.newCode must already hold the salt stored by an earlier non-confirming
                // call.
                TOTP newTotp = new TOTP(account.companyId, account.username, account.newCode,account.version);
                request.AddParameter("new_token", newTotp.getOTP());
            }

            request.Timeout = REQUEST_TIMEOUT_IN_MS;
            var response = await client.ExecuteAsync(request);

            int errorCode = Constant.ERROR_NETWORK;
            string errorMsg = null;
            if (response.ErrorException == null)
            {
                if (response.ContentType.Equals("application/json"))
                {
                    try
                    {
                        var content = System.Text.Encoding.UTF8.GetString(response.RawBytes);
                        var resp = Newtonsoft.Json.JsonConvert.DeserializeObject<Response>(content);

                        Device.BeginInvokeOnMainThread(() =>
                        {
                            if (resp.errorCode == 0)
                            {
                                // A successful confirmation promotes the pending salt to the
                                // active code in both the database and the Account object.
                                if (isConfirm)
                                {
                                    //更新Code
                                    ConfirmAccountNewTokenSalt(account);
                                }
                                else {
                                    // A successful request with an empty salt leaves nothing
                                    // pending, so a later confirmation would have no newCode to
                                    // build new_token from.
                                    if (!String.IsNullOrEmpty(resp.salt)) {
                                        StoreAccountNewTokenSalt(account, resp.salt);
                                    }
                                }
                    
                            }else{
                                var errorMessage = GetErrorMsg(resp.errorCode);
                                if (errorMessage != null) {
                                    resp.errorMessage = errorMessage;
                                }

                            }

                            onDone.Invoke(resp);

                        });

                        // Prevents the generic error callback at the end from also firing after
                        // the parsed result has been posted.
                        return;
                    }
                    catch (Exception ex)
                    {
                        errorCode = Constant.ERROR_JSON;
                        errorMsg = ex.Message;
                    }
                }
                else
                {
                    errorMsg = "HTTP Status: " + response.StatusDescription;
                }
            }
            else
            {
                // Unlike Register, transport errors here report the raw error message with no
                // translated mapping.
                errorMsg = response.ErrorMessage;
            }

            Device.BeginInvokeOnMainThread(() =>
            {
                onDone.Invoke(new Response(errorCode, errorMsg));
            });
        }


        //将账户存储到本地数据库
        private void AddAccount(Account account)
        {
            // A null or empty server is replaced by the default and written back into account, so
            // later lookups keyed on account.server find the saved row.
            var serverAddress = account.server;

            if (String.IsNullOrEmpty(serverAddress)) {

                serverAddress = AppSetting.GetServiceAddress();

                account.server = serverAddress;
            }

            var realm = App.GetRealmInstance();
            // A row is identified by company id, username and server together; string Equals makes
            // the username and server matches exact.
            var accounts = realm.All<AccountRealm>().Where(
                d => d.CompanyId == account.companyId 
                && d.Username.Equals(account.username)
                && d.Server.Equals(serverAddress));

            // A new account goes to the end of the list: its Index is the highest existing Index
            // plus one, not the row count. Stored indexes 0, 1 and 4 give 5, and an empty table
            // gives 0.
            if (accounts.Count() == 0)
            {
                var rlmObj = account.ToAccountRealm();
                var list = realm.All<AccountRealm>().OrderBy(p => p.Index);
                if (list.Count() > 0)
                {
                    rlmObj.Index = list.Last().Index + 1;
                }
                else
                {
                    rlmObj.Index = 0;
                }

                // Realm changes must happen inside a Write transaction. The same rule holds for
                // each write below.
                realm.Write(() =>
                {
                    realm.Add(rlmObj, false);
                });

            }
            else
            {
                // When a match exists, UpdateAccount copies the new data into the first match
                // inside a transaction instead of adding a second row.
                var existingAcc = accounts.First();
                realm.Write(() =>
                {
                    existingAcc.UpdateAccount(account);
                });
            }
        }

        //更新公司信息
        private void UpdateAccountCompany(Account account, Company company)
        {
            // Looks the account up by company id, username and server. Only the first match is
            // updated, and a missing row is ignored without error.
            var realm = App.GetRealmInstance();
            var accounts = realm.All<AccountRealm>().Where(d => d.CompanyId == account.companyId && d.Username.Equals(account.username) && d.Server.Equals(account.server));

            if (accounts.Count() > 0)
            {
                var existingAcc = accounts.First();
                realm.Write(() =>
                {
                    existingAcc.UpdateCompanyInfo(company);
                });

            }

        }


        //存储新的TokenSalt
        private void StoreAccountNewTokenSalt(Account account, String newSalt)
        {
            // Writes the salt into the stored NewCode and mirrors it into account.newCode, so a
            // confirming GetNewTokenSalt call with the same Account object can build new_token
            // from it. If no row matches, neither copy changes.
            var realm = App.GetRealmInstance();
            var accounts = realm.All<AccountRealm>().Where(d => d.CompanyId == account.companyId && d.Username.Equals(account.username) && d.Server.Equals(account.server));

            if (accounts.Count() > 0)
            {
                var existingAcc = accounts.First();
                realm.Write(() =>
                {
                    existingAcc.NewCode = newSalt;
                });

                account.newCode = newSalt;
            }
        }

        /// <summary>
        /// Promotes the pending salt to the active code. The stored row takes its own NewCode and
        /// the Account object takes its newCode; the two agree when StoreAccountNewTokenSalt has
        /// set both.
        /// </summary>
        private void ConfirmAccountNewTokenSalt(Account account)
        {
            var realm = App.GetRealmInstance();
            var accounts = realm.All<AccountRealm>().Where(d => d.CompanyId == account.companyId
                && d.Username.Equals(account.username) && d.Server.Equals(account.server));
            if (accounts.Count() > 0)
            {
                // One timestamp is read before the write so that the database and the in-memory
                // account record the same update time.
                long nowTS = DateTimeOffset.Now.ToUnixTimeMilliseconds();
                var existingAcc = accounts.First();
                realm.Write(() =>
                {
                    existingAcc.Code = existingAcc.NewCode;
                    existingAcc.NewCode = null;
                    existingAcc.CodeLastUpdatedTS = nowTS;
                });

                account.code = account.newCode;
                account.newCode = null;
                account.codeLastUpdatedTS = nowTS;
            }
        }


        /// <summary>
        /// Removes the stored row found by GetAccount inside a transaction; an account with no
        /// stored row is ignored.
        /// </summary>
        public void RemoveAccount(Account account)
        {
            var accountRealm = GetAccount(account);
            if (accountRealm != null)
            {
                var realm = App.GetRealmInstance();
                realm.Write(() =>
                {
                    realm.Remove(accountRealm);
                });
            }
        }

        /// <summary>
        /// Every removal in the list happens in one write transaction, with each lookup done inside
        /// it. Accounts with no stored row are skipped.
        /// </summary>
        public void RemoveAccount(List<Account> list)
        {
            var realm = App.GetRealmInstance();
            realm.Write(() =>
            {
                for (var i = 0; i < list.Count; i++)
                {
                    var accountRealm = GetAccount(list[i]);
                    if (accountRealm != null)
                    {
                        realm.Remove(accountRealm);
                    }
                }
            });
        }

        /// <summary>
        /// Deletes every stored account in one transaction.
        /// </summary>
        public void ClearAccounts()
        {
            var realm = App.GetRealmInstance();
            realm.Write(() =>
            {
                realm.RemoveAll<AccountRealm>();
            });
        }

        /// <summary>
        /// Each account's list position becomes its Index, giving 0 to n-1 in list order, all in
        /// one transaction. Stored accounts that are not in the list keep their old Index.
        /// </summary>
        public void ReorderAccount(List<Account> list)
        {
            var realm = App.GetRealmInstance();
            realm.Write(() =>
            {
                for (var i = 0; i < list.Count; i++)
                {
                    var accountRealm = GetAccount(list[i]);
                    accountRealm.Index = i;
                }
            });
        }

        /// <summary>
        /// Moves the account stored at curIndex to newIndex and shifts the accounts in between by
        /// one to close the gap. Example with indexes 0 to 4: moving 1 to 3 sets it to 3 and turns
        /// 2 and 3 into 1 and 2. Moving 3 to 1 sets it to 1 and turns 1 and 2 into 2 and 3.
        /// Accounts outside the range keep their Index. The method works on Index values, not on
        /// list positions.
        /// </summary>
        public void MoveAccount(int curIndex, int newIndex)
        {
            // Equal indexes change nothing, so no transaction is opened.
            if (curIndex == newIndex)
            {
                return;
            }

            var realm = App.GetRealmInstance();

            var accounts = realm.All<AccountRealm>().OrderBy(p => p.Index);
            realm.Write(() =>
            {
                foreach (var existingAcc in accounts)
                {
                    // The moved account is tested first, so it is never shifted a second time by
                    // the range checks below.
                    if (existingAcc.Index == curIndex)
                    {
                        existingAcc.Index = newIndex;
                    }
                    else
                    {
                        if (curIndex < newIndex)
                        {
                            // Left shift when moving to greater index number
                            if (existingAcc.Index > curIndex && existingAcc.Index <= newIndex)
                            {
                                existingAcc.Index = existingAcc.Index - 1;
                            }
                        }
                        else
                        {
                            // Right shift when moving to smaller index number
                            if (existingAcc.Index < curIndex && existingAcc.Index >= newIndex)
                            {
                                existingAcc.Index = existingAcc.Index + 1;
                            }
                        }
                    }
                }
            });
        }

        /// <summary>
        /// Writes the nickname to the first stored row with the same company id, username and
        /// server.
        /// </summary>
        public void UpdateAccountNickname(Account account, String nickname)
        {
            var realm = App.GetRealmInstance();
            var accounts = realm.All<AccountRealm>().Where(d => d.CompanyId == account.companyId && d.Username.Equals(account.username) && d.Server.Equals(account.server));
            if (accounts.Count() > 0)
            {
                var existingAcc = accounts.First();
                realm.Write(() =>
                {
                    existingAcc.Nickname = nickname;
                });
            }
            // The in-memory nickname is set even when no stored row matched.
            account.nickname = nickname;
        }

        /// <summary>
        /// Finds the stored row with the same company id, username and server. If several match,
        /// the one with the lowest Index is returned, and null is returned when none match.
        /// RemoveAccount and ReorderAccount depend on this lookup.
        /// </summary>
        AccountRealm GetAccount(Account account)
        {
            var accounts = App.GetRealmInstance().All<AccountRealm>().Where(p => p.CompanyId == account.companyId && p.Username.Equals(account.username) && p.Server.Equals(account.server)).OrderBy(p => p.Index);
            if (accounts.Count() > 0)
            {
                return accounts.First();
            }
            else
            {
                return null;
            }
        }


        /// <summary>
        /// Maps seven known server error codes to translated messages. Every other code, including
        /// 0, returns null, and callers then keep the server's own message.
        /// </summary>
        private String GetErrorMsg(int errorCode)
        {
            switch (errorCode)
            {
                case Constant.ERROR_COMPANY_NOT_FOUND: return "Error.CompanyNotFound".Translate();
                case Constant.ERROR_USER_NOT_FOUND: return "Error.UserNotFound".Translate();
                case Constant.ERROR_USER_DISABLED: return "Error.UserDisabled".Translate();
                case Constant.ERROR_QR_CODE_EXPIRED: return "Error.QRCodeExpired".Translate();
                case Constant.ERROR_INCORRECT_ACTIVATION_CODE: return "Error.IncorrectActivationCode".Translate();
                case Constant.ERROR_USER_ALREADY_ACTIVATED: return "Error.AlreadyRegistered".Translate();
                case Constant.ERROR_FAIL_TO_SEND_REG_SUCCESS_EMAIL: return "Error.FailToSendRegSuccessEmail".Translate();
                default:
                    return null;
            }
        }

        //getdeviceID
        public async void GetApiDevice(Account account, Action<Response> onDone)
        {

            RestClient client = null;
            String serverAddress = null;
            //Datetime 修改格式yyyyMMddHHmmss
            string today = DateTime.Now.ToString("yyyyMMddHHmmss");
            String userId = account.username;
            String companyId = account.companyId.ToString();
            // auth is the lowercase hex SHA-256 of userId, then companyId, then the current date
            // as yyyyMMdd, concatenated with no separators. For user "u1" and company 5 the hashed
            // text is "u15" followed by eight date digits.
            string auth = Sha256Hex(String.Format("{0}{1}{2:yyyyMMdd}", userId, companyId, DateTime.Now));

            int errorCode = Constant.ERROR_NETWORK;
            string errorMsg = null;
            // The keychain helper is built on the Android application context and receives the
            // device id under the "IDFV_key" key.
            KeyChainHelper keyChainHelper = new KeyChainHelper(() => { return Android.App.Application.Context; });
            //save reqbody to midware and get deviceid
            if (!String.IsNullOrEmpty(account.server))
            {
                serverAddress = account.server;
            }
            else
            {
                serverAddress = AppSetting.GetServiceAddress();
            }
            // As in Register, a client that can't be built ends the call. Here isidnull is set to
            // true, and ERROR_SERVER_URL is reported on the main thread.
            try
            {
                client = new RestClient(serverAddress);
            }
            catch (Exception ex)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    isidnull = true;
                    Console.WriteLine(ex.ToString());
                    onDone.Invoke(new Response(Constant.ERROR_SERVER_URL, "Error.InvalidServerUrl".Translate()));
                });
                return;
            }
            // A GET to "db.php" relative to the server address, with the four values as
            // parameters. No Accept header is set, and the reply body is used as plain text, not
            // JSON.
            var request = new RestRequest("db.php", Method.Get);
            request.AddParameter("userId", userId);
            request.AddParameter("companyId", companyId);
            request.AddParameter("dateTime", today);
            request.AddParameter("auth", auth);
            
            request.Timeout = REQUEST_TIMEOUT_IN_MS;
            var response = await client.ExecuteAsync(request);
            if (response.ErrorException == null)
            {
                // The whole body is taken as the device id after every carriage return and line
                // feed is removed.
                var deviceId = response.Content;
                deviceId = deviceId.Replace("\r", "").Replace("\n", "");
                // On this path onDone is never invoked. An empty id only sets isidnull to true,
                // while a non-empty one sets it to false and is saved to the keychain.
                Device.BeginInvokeOnMainThread(() =>
                {
                    if ((deviceId == null) || (deviceId == ""))
                    {
                        isidnull = true;
                        return;
                    }
                    isidnull = false;
                    keyChainHelper.SaveKey("IDFV_key", deviceId);
                });
                return;
            }
            else
            {
                // On failure isidnull is set at once on the calling thread, not through the
                // main-thread dispatcher, and errorCode stays ERROR_NETWORK.
                isidnull = true;
                if (response.ErrorMessage != null && response.ErrorMessage.Contains("NameResolutionFailure"))
                {
                    errorMsg = "Error.NameResolutionFailure".Translate();
                }
                else if (response.ErrorMessage == "Error getting response stream (ReadAsync): ReceiveFailure Value cannot be null.\nParameter name: src")
                {
                    errorMsg = "Error.InternalServiceError".Translate();
                }
                else
                {
                    // Any other transport error gets a generic translated prompt instead of the
                    // raw message.
                    errorMsg = "OfflineViewController.PleaseCheck".Translate();
                }
            }

            Device.BeginInvokeOnMainThread(() =>
            {
                onDone.Invoke(new Response(errorCode, errorMsg));
            });

        }

        //algorithm
        private String Sha256Hex(String input)
        {
            // The input is hashed as UTF-8 bytes, and each of the 32 result bytes becomes two
            // lowercase hex digits, giving 64 characters; byte 0x0A, for example, becomes "0a".
            SHA256 sha256 = new SHA256Managed();
            Byte[] hashBytes = sha256.ComputeHash(Encoding.UTF8.GetBytes(input));//将字符串转换成字节数组存入字节数组中
            StringBuilder stringBuilder = new StringBuilder();
            for (int i = 0; i < hashBytes.Length; i++)
            {
                stringBuilder.Append(hashBytes[i].ToString("x2"));//将字节数组中每个元素替换成16进制表示
            }
            return stringBuilder.ToString();
        }

        //getdevicetoken
        public async void GetDeviceToken(Account account, Action<Response> onDone)
        {
            // The server passes through ServerMapper.MapOldServer, a different mapper from the one
            // Register uses, and the result is written back into account.server.
            account.server = ServerMapper.MapOldServer(account.server);

            String serverAddress = null;
            if (!String.IsNullOrEmpty(account.server))
            {
                serverAddress = account.server;
            }
            else
            {
                serverAddress = AppSetting.GetServiceAddress();
            }

            RestClient client = null;
            try
            {
                client = new RestClient(serverAddress);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
                Device.BeginInvokeOnMainThread(() =>
                {
                    onDone.Invoke(new Response(Constant.ERROR_SERVER_URL, "Error.InvalidServerUrl".Translate()));
                });
                return;
            }

            // Looks up device info by the company id and username in the path; no body parameters
            // are sent.
            var request = new RestRequest("MobileAPI/api/deviceservice/deviceinfo/{company_id}/{username}", Method.Get);
            request.AddHeader("Content-Type", "application/x-www-form-urlencoded");
            request.AddHeader("Accept", "application/json");
            request.AddUrlSegment("company_id", account.companyId.ToString());
            request.AddUrlSegment("username", account.username);

            request.Timeout = REQUEST_TIMEOUT_IN_MS;

            KeyChainHelper keyChainHelper = new KeyChainHelper(() => { return Android.App.Application.Context; });

            var response = await client.ExecuteAsync(request);


            // In demo mode the reply is ignored, and nothing is saved or removed.
            if (!AppSetting.DemoModeEnabled)
            {

                int errorCode = Constant.ERROR_NETWORK;
                string errorMsg = null;
                if (response.ErrorException == null)
                {

                    if (response.ContentType.Equals("application/json"))
                    {
                        try
                        {
                            string content = System.Text.Encoding.UTF8.GetString(response.RawBytes);
                            var resp = Newtonsoft.Json.JsonConvert.DeserializeObject<Response>(content);

                            Device.BeginInvokeOnMainThread(() =>
                            {
                                // A successful reply with an empty device_token removes the stored
                                // account through RemoveAccount. A non-empty token is saved under
                                // "IDFV_key", the same key GetApiDevice writes.
                                if (resp.errorCode == 0)
                                {
                                    String deviceToken = resp.device_token;
                                    Console.WriteLine("取得token：" + deviceToken);
                                    if ((deviceToken == null) || (deviceToken == ""))
                                    {
                                        RemoveAccount(account);
                                    }
                                    else
                                    {
                                        keyChainHelper.SaveKey("IDFV_key", deviceToken);
                                    }
                                }
                                else
                                {
                                    var errorMessage = GetErrorMsg(resp.errorCode);
                                    Console.WriteLine(errorMessage);
                                    if (errorMessage != null)
                                    {
                                        resp.errorMessage = errorMessage;
                                    }

                                }

                                // The parsed Response reaches onDone on both branches, after any
                                // removal or keychain write.
                                onDone.Invoke(resp);

                            });

                            return;
                        }
                        catch (Exception ex)
                        {
                            errorCode = Constant.ERROR_JSON;
                            errorMsg = ex.Message;
                        }
                    }
                    else
                    {
                        errorMsg = "HTTP Status: " + response.StatusDescription;
                    }
                }
                else
                {
                    if (response.ErrorMessage != null && response.ErrorMessage.Contains("NameResolutionFailure"))
                    {
                        errorMsg = "Error.NameResolutionFailure".Translate();
                    }
                    else if (response.ErrorMessage == "Error getting response stream (ReadAsync): ReceiveFailure Value cannot be null.\nParameter name: src")
                    {
                        errorMsg = "Error.InternalServiceError".Translate();
                    }
                    else
                    {
                        // Apart from the two mapped texts, the transport error message is reported
                        // as it is.
                        errorMsg = response.ErrorMessage;
                    }
                }


                Device.BeginInvokeOnMainThread(() =>
                {
                    onDone.Invoke(new Response(errorCode, errorMsg));
                });

            }
            else
            {
                // Demo mode reports a default Response without looking at the reply.
                Device.BeginInvokeOnMainThread(() =>
                {
                    onDone.Invoke(new Response());
                });
            }
        }
    }
}
