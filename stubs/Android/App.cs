// Stand-in for Android.App: the Application, activities with their lifecycle (driven by the phone,
// Android.Host.Phone), platform fragments, and the dialogs the app shows, recorded for the screen.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Host;
using Android.OS;
using Android.Views;

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ApplicationAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public bool MainLauncher { get; set; }
        public Android.Content.PM.ScreenOrientation ScreenOrientation { get; set; }
        public SoftInput WindowSoftInputMode { get; set; }
        public string TaskAffinity { get; set; }
    }

    public enum Result { Canceled = 0, Ok = -1 }

    public class Application : Context
    {
        public static Context Context { get; internal set; }

        public virtual void OnCreate() { }
    }

    public class Activity : Context
    {
        internal bool resumed, started;
        internal Activity resultTo;
        internal int requestCode = -1;
        internal Result resultCode = Android.App.Result.Canceled;
        internal Intent resultData;
        internal ViewGroup content;

        public Intent Intent { get; internal set; }
        public Application Application => (Application)Android.App.Application.Context;
        public FragmentManager FragmentManager { get; }
        public LayoutInflater LayoutInflater => LayoutInflater.From(this);

        public Activity() { FragmentManager = CreateFragmentManager(); }

        internal virtual FragmentManager CreateFragmentManager() { return new FragmentManager(this); }

        protected virtual void OnCreate(Bundle savedInstanceState) { }
        protected virtual void OnStart() { }
        protected virtual void OnRestart() { }
        protected virtual void OnResume() { }
        protected virtual void OnPause() { }
        protected virtual void OnStop() { }
        protected virtual void OnDestroy() { }
        protected virtual void OnSaveInstanceState(Bundle outState) { }
        protected virtual void OnActivityResult(int requestCode, Result resultCode, Intent data) { }
        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, Android.Content.PM.Permission[] grantResults) { }
        public virtual void OnBackPressed() { Finish(); }

        internal void Create(Bundle state) { OnCreate(state); }
        internal void Start(bool restart) { if (restart) OnRestart(); OnStart(); started = true; }
        internal void Resume() { OnResume(); resumed = true; }
        internal void Pause() { if (resumed) { resumed = false; OnPause(); } }
        internal void Stop() { if (started) { OnSaveInstanceState(new Bundle()); started = false; OnStop(); } }
        internal void Destroy() { OnDestroy(); }
        internal void DeliverResult(int code, Result result, Intent data) { OnActivityResult(code, result, data); }

        public void SetContentView(int layoutResId)
        {
            content = new Android.Widget.FrameLayout(this);
            content.AddView(LayoutInflater.Inflate(layoutResId, null));
        }

        public T FindViewById<T>(int id) where T : View { return content?.FindViewById<T>(id); }

        public virtual void StartActivity(Intent intent) { Phone.Current.Post(() => Phone.Current.StartActivity(this, intent, -1)); }
        public void StartActivity(Type type) { StartActivity(new Intent(this, type)); }
        public void StartActivityForResult(Intent intent, int requestCode) { Phone.Current.Post(() => Phone.Current.StartActivity(this, intent, requestCode)); }
        public void Finish() { Phone.Current.Post(() => Phone.Current.Finish(new[] { this })); }
        public void FinishAffinity() { Phone.Current.FinishAffinity(this); }
        public void SetResult(Result resultCode) { this.resultCode = resultCode; }
        public void SetResult(Result resultCode, Intent data) { this.resultCode = resultCode; resultData = data; }
        public void RunOnUiThread(Action action) { Phone.Current.Post(action); }
        /// <summary>
        /// Does nothing here, where Android applies the given enter and exit animations.
        /// </summary>
        public void OverridePendingTransition(int enterAnim, int exitAnim) { }

        public Android.Content.PM.Permission CheckSelfPermission(string permission)
        {
            return Phone.Current.Granted.Contains(permission) ? Android.Content.PM.Permission.Granted : Android.Content.PM.Permission.Denied;
        }

        public void RequestPermissions(string[] permissions, int requestCode)
        {
            Phone.Current.Post(() => Phone.Current.PermissionRequests.Add((this, permissions, requestCode)));
        }
    }

    public class Fragment : Java.Lang.Object
    {
        public Activity Activity { get; internal set; }
        public Context Context => Activity;
        public Bundle Arguments { get; set; }
        public View View { get; internal set; }

        public virtual void OnCreate(Bundle savedInstanceState) { }
        public virtual View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState) { return null; }
        public virtual void OnViewCreated(View view, Bundle savedInstanceState) { }
        public virtual void OnResume() { }
        public virtual void OnPause() { }
    }

    public class FragmentManager : Java.Lang.Object
    {
        readonly Activity activity;
        internal readonly List<Fragment> fragments = new List<Fragment>();

        internal FragmentManager(Activity activity) { this.activity = activity; }

        public FragmentTransaction BeginTransaction() { return new FragmentTransaction(this); }

        /// <summary>
        /// Always returns true, because Commit has already run every action; Android returns
        /// whether any transaction was pending.
        /// </summary>
        public bool ExecutePendingTransactions() { return true; }

        /// <summary>Attaches the fragment's view into its container at once.</summary>
        internal void Attach(int containerId, Fragment fragment, bool replace)
        {
            var container = activity.FindViewById<ViewGroup>(containerId);
            if (replace)
            {
                container.RemoveAllViews();
                // Clears every fragment of the activity, not only those in this container as
                // Android's Replace does.
                fragments.Clear();
            }
            fragment.Activity = activity;
            fragments.Add(fragment);
            fragment.OnCreate(null);
            fragment.View = fragment.OnCreateView(activity.LayoutInflater, container, null);
            if (fragment.View != null)
            {
                container.AddView(fragment.View);
                fragment.OnViewCreated(fragment.View, null);
            }
            if (activity.resumed)
                fragment.OnResume();
        }
    }

    public class FragmentTransaction : Java.Lang.Object
    {
        readonly FragmentManager manager;
        readonly List<Action> actions = new List<Action>();

        internal FragmentTransaction(FragmentManager manager) { this.manager = manager; }

        public FragmentTransaction Add(int containerViewId, Fragment fragment) { actions.Add(() => manager.Attach(containerViewId, fragment, false)); return this; }
        public FragmentTransaction Replace(int containerViewId, Fragment fragment) { actions.Add(() => manager.Attach(containerViewId, fragment, true)); return this; }
        /// <summary>
        /// Runs the actions at once and returns 0, while Android schedules the commit on the main
        /// thread and returns a negative number unless the transaction was added to the back stack.
        /// </summary>
        public int Commit() { actions.ForEach(a => a()); return 0; }
    }

    public class Dialog : Java.Lang.Object
    {
        internal string title, message;
        internal readonly List<(string text, Action click)> buttons = new List<(string, Action)>();
        internal View view;

        public bool IsShowing => Phone.Current.Dialogs.Contains(this);
        public void Show() { if (!IsShowing) Phone.Current.Dialogs.Add(this); }
        public void Dismiss() { Phone.Current.Dialogs.Remove(this); }
        public void SetTitle(string title) { this.title = title; }
        public void SetMessage(string message) { this.message = message; }
    }

    public enum ProgressDialogStyle { Spinner = 0, Horizontal = 1 }

    public class ProgressDialog : Dialog
    {
        public ProgressDialog(Context context) { }
        public bool Indeterminate { get; set; }
        public event EventHandler CancelEvent;
        /// <summary>
        /// The style and cancelable settings are ignored, and CancelEvent is never raised by this
        /// stub, unlike Android's ProgressDialog.
        /// </summary>
        public void SetProgressStyle(ProgressDialogStyle style) { }
        public void SetCancelable(bool cancelable) { }
    }

    public class AlertDialog : Dialog
    {
        public class Builder : Java.Lang.Object
        {
            readonly AlertDialog dialog = new AlertDialog();

            public Builder(Context context) { }

            public Builder SetTitle(string title) { dialog.title = title; return this; }
            public Builder SetMessage(string message) { dialog.message = message; return this; }
            public Builder SetView(View view) { dialog.view = view; return this; }
            public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler) { return Button(text, handler, -1); }
            public Builder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler) { return Button(text, handler, -2); }

            public Builder SetItems(string[] items, EventHandler<DialogClickEventArgs> handler)
            {
                for (int i = 0; i < items.Length; i++)
                    Button(items[i], handler, i);
                return this;
            }

            Builder Button(string text, EventHandler<DialogClickEventArgs> handler, int which)
            {
                dialog.buttons.Add((text, () => handler?.Invoke(dialog, new DialogClickEventArgs { Which = which })));
                return this;
            }

            public AlertDialog Show() { dialog.Show(); return dialog; }
        }
    }
}
