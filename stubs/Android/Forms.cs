// Stand-in for the Android half of Xamarin.Forms (Xamarin.Forms.Platform.Android's Forms.Init):
// gives the served Xamarin.Forms its platform services, running on the phone's UI thread. Renders nothing.
using System;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms
{
    public static class Forms
    {
        public static void Init(Android.Content.Context context, Android.OS.Bundle bundle)
        {
            Device.PlatformServices = new PlatformServices();
            Device.SetIdiom(TargetIdiom.Phone);
        }

        class PlatformServices : IPlatformServices
        {
            public bool IsInvokeRequired => SynchronizationContext.Current != Android.Host.Phone.Current;
            public string RuntimePlatform => Device.Android;
            public OSAppTheme RequestedTheme => OSAppTheme.Light;

            public void BeginInvokeOnMainThread(Action action) { Android.Host.Phone.Current.Post(action); }
            public Ticker CreateTicker() { throw new NotSupportedException(); }
            public Assembly[] GetAssemblies() { return AppDomain.CurrentDomain.GetAssemblies(); }
            public string GetHash(string input) { return Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(input))); }
            public string GetMD5Hash(string input) { return GetHash(input); }
            /// <summary>
            /// Every named size is 14 here, whatever the size or the element type.
            /// </summary>
            public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) { return 14; }
            public Color GetNamedColor(string name) { return Color.Default; }
            public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) { return new System.Net.Http.HttpClient().GetStreamAsync(uri, cancellationToken); }
            public IIsolatedStorageFile GetUserStoreForApplication() { throw new NotSupportedException(); }
            public void OpenUriAction(Uri uri) { }
            /// <summary>
            /// Does nothing, so a Device.StartTimer callback never runs, where Xamarin.Forms calls
            /// it each interval while it returns true.
            /// </summary>
            public void StartTimer(TimeSpan interval, Func<bool> callback) { }
            public void QuitApplication() { }
            public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) { return new SizeRequest(); }
        }
    }
}
