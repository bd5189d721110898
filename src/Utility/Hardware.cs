/*
 * Supplies a device identifier and model string through a lazily created shared instance. The
 * identifier is read from key-chain storage under "IDFV_key". When that storage is empty and no
 * accounts exist, a new id is generated and stored. When it is empty but accounts exist, a device
 * token is requested from the server through AccountManager instead. The first id obtained is
 * cached in a static field and written back to the key chain on every later access.
 */
using System;
using System.Collections.Generic;
using Android.OS;
using itoken.Manager;
using itoken.Model;
using KeyChain.Net.XamarinAndroid;


namespace itoken.Utility
{
    public class Hardware
    {
        private static Hardware _Default;
        /// <summary>
        /// Set only by the server callback in GetDeviceIdFromServer when the response carries an
        /// error message. A later success does not clear them.
        /// </summary>
        public static string errmsg;
        public static int errCode;

        public static Hardware Default
        {
            get
            {
                if (_Default == null)
                {
                    _Default = new Hardware();
                }

                return _Default;
            }
        }

        static string _DeviceId;
        /// <summary>
        /// The cache field is static, so every instance shares it. A null result from GetDeviceID
        /// leaves the cache null, and the next access repeats the lookup.
        /// </summary>
        public string DeviceId
        {
            get
            {
                if (_DeviceId == null)
                {
                    _DeviceId = GetDeviceID();
                }
                else
                {
                    // Each access after the first writes the cached id back to key-chain storage.
                    saveID(_DeviceId);
                }
                return _DeviceId;
            }
        }

        public string DeviceModel
        {
            get
            {
                return GetDeviceModel();
            }
        }

        private string GetDeviceIdInternal()
        {
            String id = null;
            List<Account> accountlist = AccountManager.Instance.GetAccountList();

            try
            {
                // API levels O through P read the hardware serial, Q and later always use a random
                // UUID, and older versions use Build.Serial.
                if (Build.VERSION.SdkInt >= BuildVersionCodes.O && Build.VERSION.SdkInt < BuildVersionCodes.Q)
                {
                    id = Build.GetSerial();
                }
                else if (Build.VERSION.SdkInt >= BuildVersionCodes.Q)
                {

                    if (accountlist.Count > 0)
                    {
                        // All stored accounts are removed before the random id is made, so none
                        // remain alongside it.
                        AccountManager.Instance.RemoveAccount(accountlist);
                    }
                    id = Java.Util.UUID.RandomUUID().ToString();
                }
                else
                {
                    id = Build.Serial;

                }
            }
            catch (Exception e)
            {
                // A failed serial read also removes all accounts and falls back to a random UUID.
                if (accountlist.Count > 0)
                {
                    AccountManager.Instance.RemoveAccount(accountlist);
                }
                Console.WriteLine(e.Message);
                id = Java.Util.UUID.RandomUUID().ToString();

            }
            Console.WriteLine("產生了新id:" + id);

            return id;
        }
        private void saveID(string id)
        {
            var accountlist = AccountManager.Instance.GetAccountList();

            var keyChainHelper = new KeyChainHelper(() => Android.App.Application.Context);
            keyChainHelper.SaveKey("IDFV_key", id);
        }

        private string GetDeviceID()
        {
            String id = null;
            var accountlist = AccountManager.Instance.GetAccountList();

            var keyChainHelper = new KeyChainHelper(() => Android.App.Application.Context);

            id = keyChainHelper.GetKey("IDFV_key");
            Console.WriteLine("讀取我的id：" + id);


            if (id == null || id == "")
            {


                if (accountlist.Count > 0)
                {
                    // The request completes through a callback, so id keeps the null or empty
                    // value read above and that value is returned.
                    GetDeviceIdFromServer(accountlist[0]);
                }
                else
                {

                    // Generated only when no accounts exist, then written to the key chain.
                    id = GetDeviceIdInternal();
                    Console.WriteLine("產生的id：" + id);
                    var isSaved = keyChainHelper.SetKey("IDFV_key", id);
                    Console.WriteLine(String.Format("有沒有存：{0}", isSaved));
                    keyChainHelper.SaveKey("IDFV_key", id);

                }
            }
            return id;
        }
        private void GetDeviceIdFromServer(Account account)
        {
            Console.WriteLine("GetDeviceIdFromServer");
            AccountManager.Instance.GetDeviceToken(account,
                    obj =>
                    {
                        // Only the error case records anything; a successful response is only
                        // logged.
                        if (obj.errorMessage != null)
                        {
                            errmsg = obj.errorMessage;
                            errCode = obj.errorCode;
                            Console.WriteLine(String.Format("看看錯了：{0},{1}", errCode, errmsg));

                        }
                        else
                        {
                            Console.WriteLine("沒有錯誤");
                        }

                    });

        }
        private string GetDeviceModel()
        {
            String model = Build.Model;
            if (String.IsNullOrEmpty(model))
            {
                model = Build.Device;
            }

            // Falls back to Build.Device when Model is empty, so model "M1" and manufacturer
            // "Maker" give "M1 (Maker)".
            return String.Format("{0} ({1})", model, Build.Manufacturer);
        }

        public static bool CheckIfSimulator()
        {
            
            return false;
        }
    }
}
