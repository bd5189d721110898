/*
 * Binds one account row in a list: it shows the account's name, display name and profile picture,
 * and drives a check box that can flip between checked and unchecked images. The bound account is
 * kept so callers can get it back from the holder. Check state here is only visual; the caller
 * decides when to show the box and which state to apply.
 */
using Android.Graphics;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using itoken.Droid.View;
using itoken.Droid.Utility;

namespace itoken.Droid.View.ViewHolder
{
    public class AuthenticatorViewHolder : RecyclerView.ViewHolder
    {
        private Model.Account _account;

        public ImageView CheckBox { get; private set; }
        public TextView CompanyName { get; private set; }
        public TextView AccountNo { get; private set; }
        public ProfilePicView ProfilePic { get; private set; }

        /// <summary>
        /// Looks up the row's views once by id so every rebind reuses them.
        /// </summary>
        public AuthenticatorViewHolder(Android.Views.View itemView) : base(itemView)
        {
            CheckBox = itemView.FindViewById<ImageView>(Resource.Id.checkBox);
            CompanyName = itemView.FindViewById<TextView>(Resource.Id.companyName);
            AccountNo = itemView.FindViewById<TextView>(Resource.Id.accountNo);
            ProfilePic = itemView.FindViewById<ProfilePicView>(Resource.Id.profilePic);
        }

        public void SetAccount(Model.Account account)
        {
            _account = account;
            // Both names are resolved for the app's selected language.
            var localizedShortName = account.GetLocalizedShortName(AppSetting.SelectedLanguage);
            var localizedName = account.GetLocalizedName(AppSetting.SelectedLanguage);
            string fullName = null;
            // Name priority: a nickname wins, as in "Work (Acme)"; otherwise any of the three
            // short-name fields yields "short (full)"; otherwise the localized full name stands
            // alone.
            if (!string.IsNullOrEmpty(account.nickname))
            {
                fullName = string.Format("{0} ({1})", account.nickname, localizedName);
            }
            else if (!string.IsNullOrEmpty(account.companyShortName) || !string.IsNullOrEmpty(account.companyShortName_ZH_TW) || !string.IsNullOrEmpty(account.companyShortName_ZH_CN))
            {
                fullName = string.Format("{0} ({1})", localizedShortName, localizedName);
            }
            else
            {
                fullName = localizedName;
            }
            CompanyName.SetText(fullName, TextView.BufferType.Normal);

            if (!string.IsNullOrEmpty(account.accountNo))
            {
                AccountNo.SetText(account.accountNo, TextView.BufferType.Normal);
            }
            else
            {
                AccountNo.SetText(account.username, TextView.BufferType.Normal);
            }

            AccountNo.SetText(account.GetDisplayName(), TextView.BufferType.Normal);
            AccountNo.Visibility = ViewStates.Visible;

            ProfilePic.SetAccount(account);
        }

        public Model.Account GetAccount()
        {
            return _account;
        }

        public void SetCheckBoxVisibility(bool visible)
        {
            // Gone also removes the box from layout rather than leaving an empty space.
            CheckBox.Visibility = visible ? ViewStates.Visible : ViewStates.Gone;
        }

        public void SetChecked(bool isChecked, bool animated)
        {
            if (animated)
            {
                // To avoid the CheckBox image changes before the flipping animation starts (when the image state is highlighted) 
                SetCheckBoxState(!isChecked);
                // First half of flipping animation
                CheckBox.RotationY = 0;
                // Each half runs 200 ms, 400 ms in all; at 90 and 270 degrees the box is edge-on,
                // so the jump between those angles and the image swap happen while it cannot be
                // seen.
                CheckBox.Animate().SetDuration(200).RotationY(90).WithEndAction(new Java.Lang.Runnable(() =>
                {
                    // Second half of flipping animation
                    CheckBox.RotationY = 270;
                    CheckBox.Animate().SetDuration(200).RotationY(360);
                    SetCheckBoxState(isChecked);
                }));
            }
            else
            {
                SetCheckBoxState(isChecked);
            }
        }

        private void SetCheckBoxState(bool isChecked)
        {
            // The application context is enough here because only resources are read.
            var context = Android.App.Application.Context;
            if (isChecked)
            {
                ColorHelper.SetThemePrimaryTintColor(context, CheckBox);
                CheckBox.SetImageResource(Resource.Drawable.checkbox_checked);
            }
            else
            {
                // Clearing the filter matters because the holder is reused: without it a tint from
                // a checked state would stay on the unchecked image.
                CheckBox.SetColorFilter(null);
                CheckBox.SetImageResource(Resource.Drawable.checkbox_unchecked);
            }
        }
    }
}
