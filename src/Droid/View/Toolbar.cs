/*
 * Inflates the toolbar layout into itself and keeps its four child views, which the setters then
 * change. Each visibility setter switches between visible and gone, and the click setters attach
 * handlers.
 */
using System;
using Android.Content;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace itoken.Droid.View
{
    /// <summary>
    /// The app bar of every screen: back button, logo, title and one text action. Back and action are
    /// hidden until set.
    /// </summary>
    public class Toolbar : LinearLayout
    {
        private ImageView _backButton;
        private ImageView _logo;
        private TextView _title;
        private Button _actionButton;

        public Toolbar(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            // With attachToRoot true, the layout's views go inside this LinearLayout, so the
            // FindViewById calls below find them.
            LayoutInflater.From(context).Inflate(Resource.Layout.toolbar, this, true);
            _backButton = FindViewById<ImageView>(Resource.Id.toolbar_back);
            _logo = FindViewById<ImageView>(Resource.Id.toolbar_logo);
            _title = FindViewById<TextView>(Resource.Id.toolbar_title);
            _actionButton = FindViewById<Button>(Resource.Id.toolbar_action);
        }

        public void SetTitle(string title)
        {
            _title.Text = title;
        }

        public void SetLogoVisibility(bool visible)
        {
            _logo.Visibility = visible ? ViewStates.Visible : ViewStates.Gone;
        }

        public void SetBackButtonVisibility(bool visible)
        {
            _backButton.Visibility = visible ? ViewStates.Visible : ViewStates.Gone;
        }

        public void SetBackButtonClick(EventHandler handler)
        {
            // Handlers are added, not replaced, so two calls make one tap run both handlers.
            _backButton.Click += handler;
        }

        public void SetAction(string title, EventHandler handler)
        {
            _actionButton.Text = title;
            _actionButton.Visibility = ViewStates.Visible;
            // The title and visibility are overwritten, but each call adds another click handler
            // alongside any earlier ones.
            _actionButton.Click += handler;
        }
    }
}
