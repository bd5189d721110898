using Android.Content;
using Android.Util;
using Android.Widget;
using FFImageLoading;

namespace itoken.Droid.View
{
    /// <summary>
    /// Shows the company logo of an account, loaded through the app's image service.
    /// </summary>
    public class ProfilePicView : ImageView
    {
        public ProfilePicView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public void SetAccount(Model.Account account)
        {
            var logoUrl = account.GetFullCompanyLogo();
            if (logoUrl != null)
            {
                ImageService.Instance.LoadUrl(logoUrl).Into(this);
            }
        }
    }
}
