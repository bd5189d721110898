/*
 * Lets the user replace the password stored in AppSetting.Password. OnCreate inflates the layout,
 * binds the views and then wires translated hints, a live format warning on the new-password field
 * and the submit triggers. Both the toolbar action and the keyboard's Done key on the confirm
 * field call ChangePassword. It checks the inputs in a fixed order and stops at the first failure,
 * showing a toast and reopening the keyboard on the field to correct. Only when every check passes
 * does it store the new password and close the screen.
 */
using System;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Text;
using Android.Util;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using itoken.Droid.View;
using itoken.Utility;
using Realms;
using Toolbar = itoken.Droid.View.Toolbar;

namespace itoken.Droid.Activity
{
    [Android.App.Activity(Label = "ChangePasswordActivity", ScreenOrientation = ScreenOrientation.Portrait, WindowSoftInputMode = SoftInput.AdjustResize)]
    public class ChangePasswordActivity : AbstractActivity
    {
        private Toolbar _toolbar;
        private EditText _currentPasswordInput;
        private EditText _newPasswordInput;
        private EditText _confirmPasswordInput;
        /// <summary>
        /// Error label that InitView shows or hides as the new password is typed; ChangePassword
        /// does not change it.
        /// </summary>
        private TextView _invalidPassword;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.view_change_password);
            // BindViews has to run before InitView, because InitView and its handlers use the
            // fields it fills.
            BindViews();
            InitView();
        }

        private void BindViews()
        {
            _toolbar = FindViewById<Toolbar>(Resource.Id.toolbar);
            _currentPasswordInput = FindViewById<EditText>(Resource.Id.et_currentPassword);
            _newPasswordInput = FindViewById<EditText>(Resource.Id.et_new_password);
            _confirmPasswordInput = FindViewById<EditText>(Resource.Id.et_confirmnew_password);
            _invalidPassword = FindViewById<TextView>(Resource.Id.tv_error_change_password);
        }

        private void InitView()
        {
            InitToolbar();
            _currentPasswordInput.Hint = I18NPortable.Extensions.Translate("ChangePasswordViewController.CurrentPassword");
            _newPasswordInput.Hint = I18NPortable.Extensions.Translate("ChangePasswordViewController.NewPassword");
            _confirmPasswordInput.Hint = I18NPortable.Extensions.Translate("ChangePasswordViewController.ConfirmPassword");
            _newPasswordInput.AfterTextChanged += (sender, e) =>
            {
                EditText editText = sender as EditText;
                // An empty field hides the warning, so the label shows only for text that is
                // present but fails IsPasswordValid.
                if (!string.IsNullOrEmpty(editText.Text) && !itoken.Utility.Utility.IsPasswordValid(editText.Text))
                {
                    _invalidPassword.Visibility = ViewStates.Visible;
                }
                else
                {
                    _invalidPassword.Visibility = ViewStates.Gone;
                }
            };
            _confirmPasswordInput.EditorAction += (s, e) =>
            {
                // Only the Done action submits and is marked handled; any other editor action is
                // left unhandled so its default behaviour still runs.
                if (e.ActionId == ImeAction.Done)
                {
                    ChangePassword();
                    e.Handled = true;
                }
                else
                {
                    e.Handled = false;
                }
            };
        }

        private void InitToolbar()
        {
            _toolbar.SetLogoVisibility(false);
            _toolbar.SetTitle(I18NPortable.Extensions.Translate("ChangePasswordViewController.Title"));
            _toolbar.SetAction(I18NPortable.Extensions.Translate("Done"), (sender, e) =>
            {
                ChangePassword();
            });
            _toolbar.SetBackButtonVisibility(true);
            _toolbar.SetBackButtonClick((sender, e) =>
            {
                // Back closes the screen without saving anything.
                Finish();
            });
        }

        private void ChangePassword()
        {
            var currentPassword = _currentPasswordInput.Text;
            var newPassword = _newPasswordInput.Text;
            var confirmNewPassword = _confirmPasswordInput.Text;
            // An empty current password is accepted here only when no password is stored yet; for
            // example, with a stored value of "abc" and an empty field, the user gets the
            // missing-current-password toast.
            if (string.IsNullOrEmpty(currentPassword) && !string.IsNullOrEmpty(AppSetting.Password))
            {
                PrintToast(I18NPortable.Extensions.Translate("Error.MissingCurrentPassword"));
                ShowKeyboard(_currentPasswordInput);
                return;
            }
            if (string.IsNullOrEmpty(newPassword))
            {
                PrintToast(I18NPortable.Extensions.Translate("Error.MissingNewPassword"));
                ShowKeyboard(_newPasswordInput);
                return;
            }
            if (string.IsNullOrEmpty(confirmNewPassword))
            {
                PrintToast(I18NPortable.Extensions.Translate("Error.MissingConfirmPassword"));
                ShowKeyboard(_confirmPasswordInput);
                return;
            }
            // This comparison runs after the empty-field checks, so a wrong entry is reported as
            // an incorrect password rather than as a missing one.
            if (!currentPassword.Equals(AppSetting.Password))
            {
                PrintToast(I18NPortable.Extensions.Translate("Error.IncorrectPassword"));
                ShowKeyboard(_currentPasswordInput);
                return;
            }
            // The same rule drives the live warning, but this check is what actually blocks
            // saving.
            if (!itoken.Utility.Utility.IsPasswordValid(newPassword))
            {
                PrintToast(I18NPortable.Extensions.Translate("Error.PasswordFormat"));
                ShowKeyboard(_newPasswordInput);
                return;
            }
            if (!newPassword.Equals(confirmNewPassword))
            {
                PrintToast(I18NPortable.Extensions.Translate("Error.PasswordNotMatch"));
                ShowKeyboard(_confirmPasswordInput);
                return;
            }
            // Every earlier check returns before this point, so the stored password changes only
            // after all of them pass.
            AppSetting.Password = newPassword;
            Finish();
        }
    }
}
