/*
 * Base for screens that obtain a QR code and register the account it carries. HandleScanResult
 * decrypts the code text, deserializes an Account and, unless the app is shared, checks its
 * company id against the configured list. It then either registers at once or requests phone-state
 * permission, with OnRequestPermissionsResult resuming the flow. Register calls AccountManager and
 * on success opens SetupSuccessActivity. _isLoading blocks re-entry and is cleared on each failure
 * path; subclasses receive gallery picks through HandleSelectImage and success through
 * OnRegistered.
 */
using System;
using Android;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Net;
using Android.OS;
using Android.Provider;
using Android.Runtime;
using Android.Widget;
using I18NPortable;
using itoken.Manager;
using itoken.Model;
using Newtonsoft.Json;
using ZXing;

namespace itoken.Droid.Activity
{
    public class RegisterActivity : AbstractActivity
    {
        /// <summary>
        /// While false, ShouldStartActivityTransitionTimer reports false; ShowAlbum clears it and
        /// the gallery result restores it.
        /// </summary>
        protected bool shouldStartActivityTransitionTimer = true;
        /// <summary>
        /// Request code that ties the gallery chooser to its result in OnActivityResult.
        /// </summary>
        private static readonly int REQUEST_CODE_GALLERY = 1;
        private readonly string[] PermissionsPhone = { Manifest.Permission.ReadPhoneState };
        private const int RequestPhoneId = 0;
        protected bool _isLoading;
        /// <summary>
        /// Held in a field so the permission callback can register the account decoded before the
        /// request.
        /// </summary>
        protected Account account;

        /// <summary>
        /// The address typed into the dialog becomes the sole email recipient, and the shown text
        /// becomes both the message and the email body.
        /// </summary>
        void ShowQRCodeAlert(string str)
        {
            var input = new EditText(this);
            input.InputType = global::Android.Text.InputTypes.TextVariationWebEmailAddress;

            AlertDialog.Builder alert = new AlertDialog.Builder(this);
            alert.SetTitle("QRCodeViewController.DialogBoxResult".Translate());
            alert.SetMessage(str);
            alert.SetPositiveButton("QRCodeViewController.SendEmail".Translate(), (senderAlert, args) =>
            {
                Intent intent = new Intent(Intent.ActionSend);
                intent.PutExtra(Intent.ExtraEmail, new string[] { input.Text });
                intent.PutExtra(Intent.ExtraSubject, "QRCodeViewController.Result".Translate());
                intent.SetType("text/plain");
                intent.PutExtra(Intent.ExtraText, str);
                StartActivity(Intent.CreateChooser(intent, "Send e-mail"));
            });
            alert.SetNegativeButton("Cancel".Translate(), (senderAlert, args) => { });

            // Attaching the input and showing the dialog are posted to the UI thread whichever
            // thread calls this method.
            RunOnUiThread(() =>
            {

                alert.SetView(input);
                alert.Show();
            });
        }

        protected virtual void HandleScanResult(ZXing.Result result)
        {
            // Scans arriving while one is being processed or registered are dropped, as are empty
            // results, without any toast.
            if (_isLoading || result == null || string.IsNullOrEmpty(result.Text))
                return;

            // Stays true while a permission request is pending and is cleared by the permission
            // result, a failure toast or the register callback.
            _isLoading = true;
            try
            {
                // Errors from decryption, JSON parsing or a null account in the company check all
                // fall to the catch below and show the invalid-code toast.
                string decryptText = Crypto.Crypto.decrpytQRCode(result.Text);
                account = JsonConvert.DeserializeObject<Account>(decryptText);
                if (!AppSetting.IsSharedApp())
                {
                    // The account passes if its companyId matches any configured id; with ids {3,
                    // 7}, company 7 passes and company 5 is rejected.
                    bool result_check_company = false;
                    foreach (int v in AppSetting.GetCompanyId())
                    {
                        if (v == account.companyId)
                            result_check_company = true;
                    }

                    if (!result_check_company)
                    {
                        RunOnUiThread(() =>
                        {
                            PrintToast("Error.CompanyNotAllowed".Translate());
                            _isLoading = false;
                        });
                        return;
                    }
                }
                
                RunOnUiThread(() =>
                {
                    // Registers at once when phone-state permission is already granted; otherwise
                    // the flow continues in OnRequestPermissionsResult.
                    if (CheckSelfPermission(Manifest.Permission.ReadPhoneState) == Permission.Granted)
                        Register(account);
                    else
                        RequestPermissions(PermissionsPhone, RequestPhoneId);
                });
            }
            catch (Exception ex)
            {
                System.Console.WriteLine(ex.ToString());
                RunOnUiThread(() =>
                {
                    PrintToast("QRCodeViewController.InvalidQRCode".Translate());
                    _isLoading = false;
                });
            }
        }

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults)
        {
            if (requestCode == RequestPhoneId)
            {
                // Only a single granted result counts; a denial or an empty result array shows a
                // toast and clears _isLoading so another scan can proceed.
                if (grantResults.Length == 1 && grantResults[0] == Permission.Granted)
                    Register(account);
                else
                {
                    PrintToast("Error.NoPermission".Translate());
                    _isLoading = false;
                }
            }
        }

        protected void Register(Account account)
        {
            _isLoading = true;
            StartLoading();
            AccountManager.Instance.Register(account, delegate (Response obj)
            {
                StopLoading();
                _isLoading = false;
                // errorCode 0 means success; any other value shows the returned message and leaves
                // this screen open.
                if (obj.errorCode == 0)
                {
                    OnRegistered(account);
                    AppSetting.LastUpdatedTimestamp = 0;
                    string account_str = JsonConvert.SerializeObject(account);
                    Intent toSetupSuccess = new Intent(this, typeof(SetupSuccessActivity));
                    toSetupSuccess.PutExtra(SetupSuccessActivity.EXTRA_ACCOUNT_STR, account_str);
                    // The intent is built before FinishAffinity finishes this activity and those
                    // below it that share its affinity; NewTask starts the success screen outside
                    // that task.
                    toSetupSuccess.AddFlags(ActivityFlags.NewTask);
                    FinishAffinity();
                    StartActivity(toSetupSuccess);
                }
                else
                {
                    PrintToast(obj.errorMessage);
                }
            });
        }

        /// <summary>
        /// Hook called on success before navigation; the base does nothing.
        /// </summary>
        protected virtual void OnRegistered(Account account)
        {
            //OVERRIDE
        }

        protected void ShowAlbum()
        {
            // Keeps ShouldStartActivityTransitionTimer false while the picker is in front.
            shouldStartActivityTransitionTimer = false;
            Intent intent = new Intent();
            intent.SetType("image/*");
            intent.SetAction(Intent.ActionGetContent);
            StartActivityForResult(Intent.CreateChooser(intent, "QRCodeViewController.Title".Translate()), REQUEST_CODE_GALLERY);
        }

        protected override void OnActivityResult(int requestCode, Android.App.Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);
            if (requestCode == REQUEST_CODE_GALLERY)
            {
                if (resultCode == Android.App.Result.Ok)
                {
                    Android.Net.Uri uri = data.Data;
                    HandleSelectImage(uri);
                }
                // Restored whether the pick succeeded or was cancelled.
                shouldStartActivityTransitionTimer = true;
            }
        }

        protected override bool ShouldStartActivityTransitionTimer()
        {
            return shouldStartActivityTransitionTimer;
        }

        protected virtual void HandleSelectImage(Android.Net.Uri uri)
        {
            //OVERRIDE
        }
    }
}
