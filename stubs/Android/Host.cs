// Stand-in for the Android device itself (OS, launcher, screen): boots the app's Application class,
// runs its activities on a back stack on one UI thread, inflates its layouts, and records what the
// screen shows. examples/Phone and the tests play it through the public methods below.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Xml.Linq;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Views;
using Android.Widget;

namespace Android.Host
{
    public class Phone : SynchronizationContext
    {
        static readonly XNamespace A = "http://schemas.android.com/apk/res/android";

        public static Phone Current { get; private set; }

        readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
        readonly Thread thread;
        readonly Dictionary<(string, string), int> ids = new Dictionary<(string, string), int>();
        readonly Dictionary<int, string> names = new Dictionary<int, string>();
        readonly string resDir;
        readonly Type launcher;
        int shownToasts;

        public string FilesDir { get; }
        public string PackageName { get; }
        public string VersionName { get; }
        public int SdkInt { get; set; } = 29;
        public bool Rooted { get; set; }
        public bool NetworkOn { get; set; } = true;
        public HashSet<string> Granted { get; } = new HashSet<string>();
        public List<string> Toasts { get; } = new List<string>();
        public List<string> Errors { get; } = new List<string>();
        public List<Dialog> Dialogs { get; } = new List<Dialog>();
        public List<Activity> Stack { get; } = new List<Activity>();
        public List<(Activity activity, string[] permissions, int code)> PermissionRequests { get; } = new List<(Activity, string[], int)>();
        internal (Activity activity, int code)? Picker;
        internal ZXing.Mobile.ZXingScannerFragment Scanner;
        internal ValuesXml Values { get; }

        public Activity Top => Stack.LastOrDefault();

        Phone(Assembly app, string filesDir, string appDir)
        {
            FilesDir = filesDir;
            Directory.CreateDirectory(filesDir);
            resDir = System.IO.Path.Combine(appDir, "Resources");
            var manifest = XDocument.Load(System.IO.Path.Combine(appDir, "Properties", "AndroidManifest.xml")).Root;
            PackageName = (string)manifest.Attribute("package");
            VersionName = (string)manifest.Attribute(A + "versionName");
            foreach (var kind in app.GetTypes().Single(t => t.Name == "Resource" && t.GetNestedType("Layout") != null).GetNestedTypes())
            {
                foreach (var field in kind.GetFields(BindingFlags.Public | BindingFlags.Static).Where(f => f.IsLiteral))
                {
                    var id = (int)field.GetRawConstantValue();
                    ids[(kind.Name.ToLowerInvariant(), field.Name)] = id;
                    names[id] = field.Name;
                }
            }
            Values = new ValuesXml(System.IO.Path.Combine(resDir, "values"), ids);
            launcher = app.GetTypes().Single(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
            thread = new Thread(Loop) { IsBackground = true, Name = "main" };
            thread.Start();
        }

        /// <summary>Starts the app's process: its Application class is created and its OnCreate runs.</summary>
        public static Phone Boot(Assembly app, string filesDir, string appDir = null)
        {
            Current?.queue.CompleteAdding();
            var phone = Current = new Phone(app, filesDir, appDir ?? System.IO.Path.Combine(AppContext.BaseDirectory, "Droid"));
            var type = app.GetTypes().Single(t => t.GetCustomAttribute<ApplicationAttribute>() != null);
            phone.Run(() =>
            {
                var application = (Application)Activator.CreateInstance(type);
                Application.Context = application;
                application.OnCreate();
            });
            return phone;
        }

        void Loop()
        {
            SetSynchronizationContext(this);
            foreach (var action in queue.GetConsumingEnumerable())
            {
                // A thrown exception is logged in Errors and the loop goes on to the next action,
                // where on Android an uncaught exception on the main thread ends the app's
                // process.
                try
                {
                    action();
                }
                catch (Exception e)
                {
                    Errors.Add(e.ToString());
                    Console.Error.WriteLine("CRASH: " + e);
                }
            }
        }

        /// <summary>
        /// Unlike the base SynchronizationContext, which queues to the thread pool, callbacks here
        /// run in order on this phone's single UI thread, and they are dropped once a later Boot
        /// has closed this queue.
        /// </summary>
        public override void Post(SendOrPostCallback d, object state) { Post(() => d(state)); }
        public override void Send(SendOrPostCallback d, object state) { Run(() => d(state)); }
        public void Post(Action action) { if (!queue.IsAddingCompleted) queue.Add(action); }

        /// <summary>Runs the action on the UI thread and waits for it, then for what it posted.</summary>
        public void Run(Action action)
        {
            if (Thread.CurrentThread == thread)
            {
                action();
                return;
            }
            Exception error = null;
            using (var done = new ManualResetEventSlim())
            {
                Post(() =>
                {
                    try { action(); }
                    catch (Exception e) { error = e; }
                    finally { done.Set(); }
                });
                done.Wait();
            }
            if (error != null) throw new InvalidOperationException(error.Message, error);
            WaitIdle();
        }

        public void WaitIdle()
        {
            do
            {
                using (var done = new ManualResetEventSlim())
                {
                    Post(() => done.Set());
                    done.Wait();
                }
            } while (queue.Count > 0);
        }

        /// <summary>Waits until the condition holds on the UI thread (background work such as HTTP).</summary>
        public bool WaitFor(Func<bool> condition, int seconds = 15)
        {
            var end = DateTime.UtcNow.AddSeconds(seconds);
            while (DateTime.UtcNow < end)
            {
                bool ok = false;
                Run(() => ok = condition());
                if (ok) return true;
                Thread.Sleep(50);
            }
            return false;
        }

        public int Id(string name) { return ids.TryGetValue(("id", name), out var id) ? id : throw new ArgumentException("no view id " + name); }
        internal string Name(int id) { return names.TryGetValue(id, out var name) ? name : null; }

        internal static string Affinity(Activity a)
        {
            return a.GetType().GetCustomAttribute<ActivityAttribute>()?.TaskAffinity ?? Current.PackageName;
        }

        // ---- the OS side of the activity calls ----

        internal void StartActivity(Activity from, Intent intent, int requestCode)
        {
            // Choosers open no app list here: a GET_CONTENT chooser becomes the pending album pick
            // that Pick answers, and any other chooser only adds a toast with its title and starts
            // nothing.
            if (intent.Action == Intent.ActionChooser)
            {
                if (((Intent)intent.GetExtra(Intent.ExtraIntent)).Action == Intent.ActionGetContent)
                {
                    Picker = (from, requestCode);
                    // The caller is only paused, not stopped, while the album is open, where on
                    // Android the full-screen picker would stop it too.
                    from.Pause();
                }
                else
                    Toasts.Add("(chooser: " + intent.GetStringExtra("title") + ")");
                return;
            }
            var activity = (Activity)Activator.CreateInstance(intent.Component);
            activity.Intent = intent;
            activity.resultTo = requestCode >= 0 ? from : null;
            activity.requestCode = requestCode;
            var top = Top;
            top?.Pause();
            Stack.Add(activity);
            activity.Create(null);
            activity.Start(false);
            activity.Resume();
            top?.Stop();
        }

        internal void Finish(IList<Activity> activities)
        {
            var top = Top;
            activities = activities.Where(Stack.Contains).ToList();
            foreach (var a in activities)
            {
                a.Pause();
                Stack.Remove(a);
            }
            if (activities.Contains(top) && Top != null && top.started)
            {
                if (top.resultTo == Top)
                    Top.DeliverResult(top.requestCode, top.resultCode, top.resultData);
                if (!Top.started) Top.Start(true);
                Top.Resume();
            }
            foreach (var a in activities)
            {
                a.Stop();
                a.Destroy();
            }
        }

        internal void FinishAffinity(Activity activity)
        {
            Post(() =>
            {
                var list = new List<Activity>();
                for (int i = Stack.IndexOf(activity); i >= 0 && Affinity(Stack[i]) == Affinity(activity); i--)
                    list.Add(Stack[i]);
                Finish(list);
            });
        }

        internal View Inflate(Context context, int layoutId)
        {
            // Layouts are read as raw XML from the Resources/layout folder by the id's field name;
            // qualified folders such as layout-land are never consulted, unlike Android's resource
            // selection.
            return Inflate(context, XDocument.Load(System.IO.Path.Combine(resDir, "layout", Name(layoutId) + ".xml")).Root);
        }

        View Inflate(Context context, XElement element)
        {
            var name = element.Name.LocalName;
            var type = name.Contains('.')
                ? AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetTypes().FirstOrDefault(t => string.Equals(t.FullName, name, StringComparison.OrdinalIgnoreCase))).First(t => t != null)
                : new[] { "Android.Widget.", "Android.Views.", "Android.Webkit." }.Select(ns => typeof(Phone).Assembly.GetType(ns + name)).First(t => t != null);
            // Views get a null attribute set, and only id, visibility, text, hint and src are
            // applied; sizes, styles and every other attribute are ignored, and text is taken
            // literally, so a @string reference stays as written where Android's inflater would
            // resolve it.
            var view = (View)Activator.CreateInstance(type, context, null);
            var id = (string)element.Attribute(A + "id");
            if (id != null) view.Id = ids[("id", id.Substring(id.IndexOf('/') + 1))];
            var visibility = (string)element.Attribute(A + "visibility");
            if (visibility != null) view.Visibility = visibility == "gone" ? ViewStates.Gone : ViewStates.Invisible;
            if (view is TextView text)
            {
                text.Text = (string)element.Attribute(A + "text");
                text.Hint = (string)element.Attribute(A + "hint");
            }
            var src = (string)element.Attribute(A + "src");
            if (src != null && view is ImageView image) image.SetImageResource(ids[("drawable", src.Substring(src.IndexOf('/') + 1))]);
            foreach (var child in element.Elements())
                ((ViewGroup)view).AddView(Inflate(context, child));
            return view;
        }

        // ---- what the person playing the phone does ----

        /// <summary>Taps the launcher icon: starts the launcher activity, or brings the app back.</summary>
        public void Launch()
        {
            Run(() =>
            {
                if (Top == null) StartActivity(null, new Intent(Application.Context, launcher), -1);
                else if (!Top.resumed) Return();
            });
        }

        public void Start(Type activity, IDictionary<string, object> extras = null)
        {
            var intent = new Intent(Application.Context, activity);
            foreach (var e in extras ?? new Dictionary<string, object>()) intent.extras[e.Key] = e.Value;
            Run(() => StartActivity(Top, intent, -1));
        }

        public void Back() { Run(() => Top?.OnBackPressed()); }

        public void Home() { Run(() => { Top?.Pause(); Top?.Stop(); }); }

        void Return()
        {
            if (!Top.started) Top.Start(true);
            Top.Resume();
        }

        public void Tap(string target)
        {
            Run(() =>
            {
                var view = Find(target);
                while (view != null && !view.PerformClick()) view = view.Parent;
                if (view == null) throw new ArgumentException("nothing to tap at " + target);
            });
        }

        public void Type(string target, string text) { Run(() => { foreach (var c in text) ((TextView)Find(target)).Type(c); }); }

        public void Done(string target) { Run(() => ((TextView)Find(target)).PressAction(Android.Views.InputMethods.ImeAction.Done)); }

        public void DialogButton(string text)
        {
            Run(() =>
            {
                var dialog = Dialogs.Last(d => d.buttons.Any(b => b.text == text));
                dialog.Dismiss();
                dialog.buttons.First(b => b.text == text).click();
            });
        }

        public void AnswerPermission(bool grant)
        {
            Run(() =>
            {
                var request = PermissionRequests[0];
                PermissionRequests.RemoveAt(0);
                if (grant) Granted.UnionWith(request.permissions);
                var results = request.permissions.Select(p => grant ? Content.PM.Permission.Granted : Content.PM.Permission.Denied).ToArray();
                request.activity.OnRequestPermissionsResult(request.code, request.permissions, results);
            });
        }

        /// <summary>Answers the album: an image file, or null for a cancelled pick.</summary>
        public void Pick(string file)
        {
            Run(() =>
            {
                var (activity, code) = Picker.Value;
                Picker = null;
                var data = file == null ? null : new Intent { Data = Android.Net.Uri.Parse(new Uri(System.IO.Path.GetFullPath(file)).AbsoluteUri) };
                activity.DeliverResult(code, file == null ? Result.Canceled : Result.Ok, data);
                activity.Resume();
            });
        }

        /// <summary>Shows the image to the camera; a scanning scanner decodes the frame.</summary>
        public void Camera(string file)
        {
            Bitmap frame;
            using (var stream = File.OpenRead(file)) frame = Bitmap.Decode(stream);
            Run(() => Scanner?.Frame(frame));
        }

        View Find(string target)
        {
            var roots = Dialogs.Where(d => d.view != null).Select(d => d.view).Reverse().Append(Top?.content).Where(v => v != null);
            var all = roots.SelectMany(r => Visible(r)).ToList();
            return all.FirstOrDefault(v => v.Id != -1 && Name(v.Id) == target)
                ?? all.FirstOrDefault(v => v is TextView t && t.Text == target)
                ?? throw new ArgumentException("no view " + target + " on the screen");
        }

        static IEnumerable<View> Visible(View view)
        {
            if (view.Visibility != ViewStates.Visible) yield break;
            yield return view;
            if (view is ViewGroup group)
                for (int i = 0; i < group.ChildCount; i++)
                    foreach (var v in Visible(group.GetChildAt(i))) yield return v;
        }

        /// <summary>What the screen shows: the top activity's visible views, then new toasts and dialogs.</summary>
        public string Screen()
        {
            var sb = new StringBuilder();
            Run(() =>
            {
                sb.AppendLine("== " + (Top == null ? "(home screen)" : Top.GetType().Name + (Top.resumed ? "" : " (in background)")) + " ==");
                foreach (var view in Top == null ? Enumerable.Empty<View>() : Visible(Top.content))
                {
                    var line = Describe(view);
                    if (line != null) sb.AppendLine("  " + view.GetType().Name + (view.Id != -1 ? "#" + Name(view.Id) : "") + line);
                }
                foreach (var t in Toasts.Skip(shownToasts)) sb.AppendLine("toast: " + t);
                shownToasts = Toasts.Count;
                foreach (var d in Dialogs)
                {
                    sb.AppendLine("dialog: " + string.Join(" | ", new[] { d.title, d.message }.Where(s => !string.IsNullOrEmpty(s)))
                        + string.Concat(d.buttons.Select(b => " [" + b.text + "]")));
                    if (d.view is TextView input) sb.AppendLine("  input: \"" + input.Text + "\"");
                }
                foreach (var r in PermissionRequests) sb.AppendLine("permission prompt: " + string.Join(", ", r.permissions) + " [grant] [deny]");
                if (Picker != null) sb.AppendLine("album: choose an image [pick FILE]");
                if (Scanner != null && Top?.FragmentManager.fragments.Contains(Scanner) == true) sb.AppendLine("camera: " + (Scanner.Scanning ? "scanning" : "stopped"));
                foreach (var e in Errors) sb.AppendLine("CRASH: " + e.Split('\n')[0]);
            });
            return sb.ToString();
        }

        string Describe(View view)
        {
            switch (view)
            {
                case EditText edit:
                    return " \"" + edit.Text + "\"" + (string.IsNullOrEmpty(edit.Hint) ? "" : " hint \"" + edit.Hint + "\"");
                case TextView text:
                    return string.IsNullOrEmpty(text.Text) ? null : " \"" + text.Text + "\"";
                case ImageView image:
                    return image.Drawable is Graphics.Drawables.BitmapDrawable b ? " image " + b.Bitmap.Width + "x" + b.Bitmap.Height
                        : image.ImageResource != 0 ? " image @" + Name(image.ImageResource) : view.BackgroundResource != 0 ? " background @" + Name(view.BackgroundResource) : " (no image)";
                case ProgressBar bar:
                    return " progress " + bar.Progress;
                case Android.Webkit.WebView web:
                    return " " + web.Url + (web.Page != null ? " (" + web.Page.Length + " chars loaded)" : "");
                default:
                    return view.BackgroundResource != 0 ? " background @" + Name(view.BackgroundResource) : null;
            }
        }
    }

    /// <summary>The app's values XML: integer arrays, integers and colours.</summary>
    internal class ValuesXml
    {
        readonly Dictionary<string, XElement> items = new Dictionary<string, XElement>();
        readonly Dictionary<int, string> names = new Dictionary<int, string>();

        public ValuesXml(string dir, Dictionary<(string, string), int> ids)
        {
            // Only the plain values folder is read, with no qualified folders such as values-fr,
            // and items are keyed by name alone, whatever their resource type.
            foreach (var file in Directory.GetFiles(dir, "*.xml"))
                foreach (var e in XDocument.Load(file).Root.Elements())
                    items[(string)e.Attribute("name")] = e;
            foreach (var id in ids) names[id.Value] = id.Key.Item2;
        }

        public int[] IntArray(int id) { return items[names[id]].Elements("item").Select(e => int.Parse(e.Value)).ToArray(); }
        public int Integer(int id) { return int.Parse(items[names[id]].Value); }

        /// <summary>
        /// Only the #RRGGBB and #AARRGGBB forms are read, with FF added as alpha for six digits, so
        /// #FF0000 gives 0xFFFF0000; Android also accepts #RGB and #ARGB, which are not expanded
        /// here.
        /// </summary>
        public int Color(int id)
        {
            var hex = items[names[id]].Value.Trim().TrimStart('#');
            return Convert.ToInt32(hex.Length == 6 ? "FF" + hex : hex, 16);
        }
    }
}
