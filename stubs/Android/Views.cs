// Stand-in for Android.Views, Android.Widget, Android.Text and Android.Webkit: views are plain
// objects that keep their state (id, visibility, text, image, listeners) for the phone to read and tap.
using System;
using System.Collections.Generic;
using System.Net.Http;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Host;
using Android.Text;
using Android.Util;

namespace Android.Views
{
    public enum ViewStates { Visible = 0, Invisible = 4, Gone = 8 }

    [Flags]
    public enum SoftInput { AdjustResize = 16 }

    public class View : Java.Lang.Object
    {
        public View(Context context) { Context = context; }
        public View(Context context, IAttributeSet attrs) : this(context) { }

        public Context Context { get; }
        public int Id { get; set; } = -1;
        public ViewStates Visibility { get; set; }
        public Java.Lang.Object Tag { get; set; }
        public ViewGroup Parent { get; internal set; }
        public ViewGroup.LayoutParams LayoutParameters { get; set; }
        public float RotationY { get; set; }
        public float TranslationY { get; set; }
        /// <summary>
        /// These values are fixed, unlike Android, where Bottom, Width and padding come from
        /// measurement and layout and WindowToken belongs to the attached window.
        /// </summary>
        public int Bottom => 0;
        public int Width => 1080;
        public int PaddingLeft => 0;
        public int PaddingRight => 0;
        public Android.OS.IBinder WindowToken => null;
        public int BackgroundResource { get; private set; }

        public event EventHandler Click;

        public bool PerformClick()
        {
            Click?.Invoke(this, EventArgs.Empty);
            return Click != null;
        }

        /// <summary>
        /// Always true, while Android returns false when the view cannot take focus.
        /// </summary>
        public bool RequestFocus() { return true; }
        public void SetBackgroundResource(int resid) { BackgroundResource = resid; }
        /// <summary>
        /// The animation is ignored, whereas Android would run it on the view.
        /// </summary>
        public void StartAnimation(Animations.Animation animation) { }
        public ViewPropertyAnimator Animate() { return new ViewPropertyAnimator(this); }

        public virtual View FindViewById(int id) { return Id == id ? this : null; }
        public T FindViewById<T>(int id) where T : View { return (T)FindViewById(id); }
    }

    public class ViewPropertyAnimator : Java.Lang.Object
    {
        readonly View view;
        internal ViewPropertyAnimator(View view) { this.view = view; }
        public ViewPropertyAnimator SetDuration(long duration) { return this; }
        /// <summary>
        /// SetDuration is ignored and RotationY is set at once, and WithEndAction runs its action
        /// immediately rather than when the animation ends as on Android.
        /// </summary>
        public ViewPropertyAnimator RotationY(float value) { view.RotationY = value; return this; }
        public ViewPropertyAnimator WithEndAction(Java.Lang.IRunnable runnable) { runnable.Run(); return this; }
    }

    public class ViewGroup : View
    {
        readonly List<View> children = new List<View>();

        public ViewGroup(Context context) : base(context) { }
        public ViewGroup(Context context, IAttributeSet attrs) : base(context) { }

        public int ChildCount => children.Count;
        public View GetChildAt(int index) { return children[index]; }

        public void AddView(View child)
        {
            // There is no check for a child that already has a parent, where Android throws
            // IllegalStateException.
            children.Add(child);
            child.Parent = this;
        }

        /// <summary>
        /// Removed children keep their Parent here, while Android clears it.
        /// </summary>
        public void RemoveAllViews() { children.Clear(); }

        public override View FindViewById(int id)
        {
            if (Id == id) return this;
            foreach (var child in children)
            {
                var found = child.FindViewById(id);
                if (found != null) return found;
            }
            return null;
        }

        public class LayoutParams : Java.Lang.Object
        {
        }

        public class MarginLayoutParams : LayoutParams
        {
            public int BottomMargin { get; set; }
        }
    }

    public class LayoutInflater : Java.Lang.Object
    {
        readonly Context context;
        LayoutInflater(Context context) { this.context = context; }

        public static LayoutInflater From(Context context) { return new LayoutInflater(context); }
        public static LayoutInflater FromContext(Context context) { return From(context); }

        public View Inflate(int resource, ViewGroup root) { return Inflate(resource, root, root != null); }

        public View Inflate(int resource, ViewGroup root, bool attachToRoot)
        {
            var view = Phone.Current.Inflate(context, resource);
            // With attachToRoot true and a null root this throws NullReferenceException, whereas
            // Android then just returns the inflated view.
            if (attachToRoot)
            {
                root.AddView(view);
                return root;
            }
            return view;
        }
    }
}

namespace Android.Views.Animations
{
    public class Animation : Java.Lang.Object
    {
        public long StartOffset { get; set; }
        public long Duration { get; set; }
        public bool FillAfter { get; set; }
    }

    public class AlphaAnimation : Animation
    {
        public AlphaAnimation(float fromAlpha, float toAlpha) { }
    }
}

namespace Android.Views.InputMethods
{
    public enum ImeAction { None = 1, Go = 2, Search = 3, Send = 4, Next = 5, Done = 6 }

    [Flags]
    public enum ShowFlags { Implicit = 1, Forced = 2 }

    [Flags]
    public enum HideSoftInputFlags { None = 0, ImplicitOnly = 1, NotAlways = 2 }

    public class InputMethodManager : Java.Lang.Object
    {
        public bool ShowSoftInput(Android.Views.View view, ShowFlags flags) { return true; }
        public void ToggleSoftInput(ShowFlags showFlags, HideSoftInputFlags hideFlags) { }
        public bool HideSoftInputFromWindow(Android.OS.IBinder windowToken, HideSoftInputFlags flags) { return true; }
    }
}

namespace Android.Text
{
    [Flags]
    public enum InputTypes { ClassText = 1, ClassNumber = 2, TextVariationWebEmailAddress = 208, TextVariationPassword = 128 }

    public interface ISpanned : Java.Lang.ICharSequence { }

    public interface IInputFilter
    {
        Java.Lang.ICharSequence FilterFormatted(Java.Lang.ICharSequence source, int start, int end, ISpanned dest, int dstart, int dend);
    }

    public class AfterTextChangedEventArgs : EventArgs
    {
    }

    internal class Spanned : Java.Lang.String, ISpanned
    {
        public Spanned(string value) : base(value) { }
    }
}

namespace Android.Widget
{
    using Android.Views;

    public enum ToastLength { Short = 0, Long = 1 }

    public class Toast : Java.Lang.Object
    {
        readonly string text;
        Toast(string text) { this.text = text; }
        public static Toast MakeText(Context context, string text, ToastLength duration) { return new Toast(text); }
        /// <summary>
        /// Only records the text for the phone to read; the duration and context are ignored.
        /// </summary>
        public void Show() { Phone.Current.Toasts.Add(text); }
    }

    public class FrameLayout : ViewGroup
    {
        public FrameLayout(Context context) : base(context) { }
        public FrameLayout(Context context, IAttributeSet attrs) : base(context) { }
    }

    public class LinearLayout : ViewGroup
    {
        public LinearLayout(Context context) : base(context) { }
        public LinearLayout(Context context, IAttributeSet attrs) : base(context) { }
    }

    public class RelativeLayout : ViewGroup
    {
        public RelativeLayout(Context context) : base(context) { }
        public RelativeLayout(Context context, IAttributeSet attrs) : base(context) { }
    }

    public class TextView : View
    {
        public enum BufferType { Normal, Spannable, Editable }

        public class EditorActionEventArgs : EventArgs
        {
            public Android.Views.InputMethods.ImeAction ActionId { get; internal set; }
            public bool Handled { get; set; }
        }

        IInputFilter[] filters = new IInputFilter[0];
        string text = "";

        public TextView(Context context) : base(context) { }
        public TextView(Context context, IAttributeSet attrs) : base(context) { }

        public string Text
        {
            get { return text; }
            set { text = value ?? ""; AfterTextChanged?.Invoke(this, new AfterTextChangedEventArgs()); }
        }

        public string Hint { get; set; }
        public InputTypes InputType { get; set; }
        public event EventHandler<AfterTextChangedEventArgs> AfterTextChanged;
        public event EventHandler<EditorActionEventArgs> EditorAction;

        public void SetText(string text, BufferType type) { Text = text; }
        public void SetFilters(IInputFilter[] filters) { this.filters = filters; }

        /// <summary>A typed character, passed through the input filters as the keyboard does.</summary>
        internal void Type(char c)
        {
            Java.Lang.ICharSequence source = new Java.Lang.String(c.ToString());
            foreach (var filter in filters)
                source = filter.FilterFormatted(source, 0, source.Length(), new Spanned(text), text.Length, text.Length) ?? source;
            Text = text + source;
        }

        internal bool PressAction(Android.Views.InputMethods.ImeAction action)
        {
            var args = new EditorActionEventArgs { ActionId = action };
            EditorAction?.Invoke(this, args);
            return args.Handled;
        }
    }

    public class EditText : TextView
    {
        public EditText(Context context) : base(context) { }
        public EditText(Context context, IAttributeSet attrs) : base(context) { }
    }

    public class Button : TextView
    {
        public Button(Context context) : base(context) { }
        public Button(Context context, IAttributeSet attrs) : base(context) { }
    }

    public class ImageView : View
    {
        public ImageView(Context context) : base(context) { }
        public ImageView(Context context, IAttributeSet attrs) : base(context) { }

        public Drawable Drawable { get; private set; }
        public int ImageResource { get; private set; }
        public ColorFilter ColorFilter { get; private set; }

        /// <summary>
        /// Any resource id gives a blank ColorDrawable rather than that resource's image.
        /// </summary>
        public void SetImageResource(int resId) { ImageResource = resId; Drawable = new ColorDrawable(); }
        public void SetImageBitmap(Bitmap bitmap) { ImageResource = 0; Drawable = new BitmapDrawable(bitmap); }
        public void SetImageDrawable(Drawable drawable) { ImageResource = 0; Drawable = drawable; }
        /// <summary>
        /// The PorterDuff mode is dropped.
        /// </summary>
        public void SetColorFilter(Color color, PorterDuff.Mode mode) { ColorFilter = new ColorFilter { Color = color }; }
        public void SetColorFilter(ColorFilter filter) { ColorFilter = filter; }
    }

    public class ProgressBar : View
    {
        public ProgressBar(Context context) : base(context) { }
        public ProgressBar(Context context, IAttributeSet attrs) : base(context) { }
        public int Progress { get; set; }
    }
}

namespace Android.Webkit
{
    using Android.Views;

    public interface IWebResourceRequest
    {
        Android.Net.Uri Url { get; }
    }

    public class WebResourceError : Java.Lang.Object
    {
        public string Description { get; internal set; }
    }

    public class WebSettings : Java.Lang.Object
    {
        public bool JavaScriptEnabled { get; set; }
    }

    public class WebViewClient : Java.Lang.Object
    {
        public virtual void OnReceivedError(WebView view, IWebResourceRequest request, WebResourceError error) { }
    }

    public class WebChromeClient : Java.Lang.Object
    {
        public virtual void OnProgressChanged(WebView view, int newProgress) { }
    }

    /// <summary>Fetches the page and reports progress and errors to its clients; renders nothing.</summary>
    public class WebView : View
    {
        class Request : IWebResourceRequest
        {
            public Android.Net.Uri Url { get; set; }
        }

        WebViewClient client = new WebViewClient();
        WebChromeClient chrome = new WebChromeClient();

        public WebView(Context context) : base(context) { }
        public WebView(Context context, IAttributeSet attrs) : base(context) { }

        public WebSettings Settings { get; } = new WebSettings();
        public string Url { get; private set; }
        public string Page { get; private set; }

        public void SetWebViewClient(WebViewClient client) { this.client = client; }
        public void SetWebChromeClient(WebChromeClient client) { chrome = client; }

        public async void LoadUrl(string url)
        {
            Url = url;
            // Progress is reported only as 10, then 100.
            chrome.OnProgressChanged(this, 10);
            try
            {
                using (var http = new HttpClient())
                {
                    var response = await http.GetAsync(url);
                    response.EnsureSuccessStatusCode();
                    Page = await response.Content.ReadAsStringAsync();
                }
            }
            catch (Exception e)
            {
                // Every failure, HTTP error statuses included, goes to OnReceivedError, while
                // Android reports HTTP status errors through OnReceivedHttpError;
                // JavaScriptEnabled has no effect.
                client.OnReceivedError(this, new Request { Url = Android.Net.Uri.Parse(url) }, new WebResourceError { Description = e.Message });
            }
            chrome.OnProgressChanged(this, 100);
        }
    }
}
