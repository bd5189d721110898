// Stand-in for Android.Content, Android.OS, Android.Util, Android.Runtime and Android.Net: intents,
// bundles, the app's resources (read from its values XML and manifest) and device facts set by the phone.
using System;
using System.Collections.Generic;
using Android.Host;

namespace Android
{
    public static class Manifest
    {
        public static class Permission
        {
            public const string Camera = "android.permission.CAMERA";
            public const string ReadExternalStorage = "android.permission.READ_EXTERNAL_STORAGE";
            public const string ReadPhoneState = "android.permission.READ_PHONE_STATE";
        }
    }

    public static class Resource
    {
        public static class Attribute
        {
            public const int ListDivider = 16843284;
        }
    }
}

namespace Android.Content
{
    public class Context : Java.Lang.Object
    {
        public const string InputMethodService = "input_method";

        public virtual Java.IO.File FilesDir => new Java.IO.File(Phone.Current.FilesDir);
        public virtual Context ApplicationContext => Android.App.Application.Context;
        public string PackageName => Phone.Current.PackageName;
        public PM.PackageManager PackageManager => new PM.PackageManager();
        public Res.Resources Resources => new Res.Resources();
        public ContentResolver ContentResolver => new ContentResolver();

        public Java.Lang.Object GetSystemService(string name)
        {
            // Only the input-method name yields a service in this stub; every other name gives
            // null, whereas Android returns its system services for names such as connectivity or
            // notification.
            return name == InputMethodService ? new Android.Views.InputMethods.InputMethodManager() : null;
        }

        public Res.TypedArray ObtainStyledAttributes(int[] attrs)
        {
            return new Res.TypedArray();
        }
    }

    public class ContentResolver : Java.Lang.Object
    {
    }

    [Flags]
    public enum ActivityFlags
    {
        NewTask = 0x10000000,
        ClearTop = 0x4000000
    }

    public class DialogClickEventArgs : EventArgs
    {
        public int Which { get; internal set; }
    }

    public class Intent : Java.Lang.Object
    {
        public const string ActionSend = "android.intent.action.SEND";
        public const string ActionGetContent = "android.intent.action.GET_CONTENT";
        public const string ActionChooser = "android.intent.action.CHOOSER";
        public const string ExtraEmail = "android.intent.extra.EMAIL";
        public const string ExtraSubject = "android.intent.extra.SUBJECT";
        public const string ExtraText = "android.intent.extra.TEXT";
        public const string ExtraIntent = "android.intent.extra.INTENT";

        internal readonly Dictionary<string, object> extras = new Dictionary<string, object>();

        public Intent() { }
        public Intent(string action) { Action = action; }
        public Intent(Context context, Type type) { Component = type; }

        public Type Component { get; set; }
        public string Action { get; set; }
        public string Type { get; private set; }
        public Android.Net.Uri Data { get; set; }
        public ActivityFlags Flags { get; private set; }

        public Intent PutExtra(string name, string value) { extras[name] = value; return this; }
        public Intent PutExtra(string name, bool value) { extras[name] = value; return this; }
        public Intent PutExtra(string name, string[] value) { extras[name] = value; return this; }
        internal Intent PutExtra(string name, Intent value) { extras[name] = value; return this; }
        public string GetStringExtra(string name) { return extras.TryGetValue(name, out var v) ? v as string : null; }
        public bool GetBooleanExtra(string name, bool defaultValue) { return extras.TryGetValue(name, out var v) && v is bool b ? b : defaultValue; }
        internal object GetExtra(string name) { return extras.TryGetValue(name, out var v) ? v : null; }
        public Intent SetType(string type) { Type = type; return this; }
        public Intent SetAction(string action) { Action = action; return this; }
        public Intent AddFlags(ActivityFlags flags) { Flags |= flags; return this; }

        public static Intent CreateChooser(Intent target, string title)
        {
            return new Intent(ActionChooser).PutExtra(ExtraIntent, target).PutExtra("title", title);
        }
    }
}

namespace Android.Content.PM
{
    public enum ScreenOrientation { Unspecified = -1, Portrait = 1 }

    public enum Permission { Granted = 0, Denied = -1 }

    public class PackageInfo : Java.Lang.Object
    {
        public string VersionName { get; internal set; }
    }

    public class PackageManager : Java.Lang.Object
    {
        public PackageInfo GetPackageInfo(string packageName, int flags)
        {
            // The package name and flags are ignored, so any name gets the phone's version name,
            // where Android throws NameNotFoundException for a package that isn't installed.
            return new PackageInfo { VersionName = Phone.Current.VersionName };
        }
    }
}

namespace Android.Content.Res
{
    public class Resources : Java.Lang.Object
    {
        public int[] GetIntArray(int id) { return Phone.Current.Values.IntArray(id); }
        public int GetInteger(int id) { return Phone.Current.Values.Integer(id); }
        public Android.Util.DisplayMetrics DisplayMetrics => new Android.Util.DisplayMetrics();
    }

    public class TypedArray : Java.Lang.Object
    {
        /// <summary>
        /// Any index gives a new blank ColorDrawable here, where Android returns the drawable that
        /// the theme sets for that attribute.
        /// </summary>
        public Android.Graphics.Drawables.Drawable GetDrawable(int index) { return new Android.Graphics.Drawables.ColorDrawable(); }
        public void Recycle() { }
    }
}

namespace Android.OS
{
    public interface IBinder { }

    public enum BuildVersionCodes { M = 23, O = 26, Q = 29 }

    public class Bundle : Java.Lang.Object
    {
        readonly Dictionary<string, object> values = new Dictionary<string, object>();
        public void PutString(string key, string value) { values[key] = value; }
        public string GetString(string key) { return values.TryGetValue(key, out var v) ? v as string : null; }
        public void PutBoolean(string key, bool value) { values[key] = value; }
        public bool GetBoolean(string key) { return values.TryGetValue(key, out var v) && v is bool b && b; }
    }

    public static class Build
    {
        public static class VERSION
        {
            public static BuildVersionCodes SdkInt => (BuildVersionCodes)Phone.Current.SdkInt;
        }

        public static string Model => "Pixel 3";
        public static string Device => "blueline";
        public static string Manufacturer => "Google";
        public static string Serial => "8A3X0B1C2D";

        /// <summary>Needs the phone-state permission, as on API 26 to 28.</summary>
        public static string GetSerial()
        {
            // Only the phone-state permission is checked, whatever SdkInt is set to; on API 29 and
            // later Android throws for ordinary apps even when they hold it.
            if (!Phone.Current.Granted.Contains(Manifest.Permission.ReadPhoneState))
                throw new Java.Lang.SecurityException("getSerial: The user does not meet the requirements to access device identifiers.");
            return Serial;
        }
    }
}

namespace Android.Util
{
    public interface IAttributeSet { }

    public class DisplayMetrics : Java.Lang.Object
    {
        public float Density => 2.625f;
    }
}

namespace Android.Runtime
{
    [AttributeUsage(AttributeTargets.All)]
    public sealed class PreserveAttribute : Attribute
    {
        public bool AllMembers { get; set; }
    }

    public static class ResourceIdManager
    {
        public static void UpdateIdValues() { }
    }
}

namespace Android.Net
{
    public class Uri : Java.Lang.Object
    {
        readonly string value;
        Uri(string value) { this.value = value; }
        public static Uri Parse(string value) { return new Uri(value); }
        public string Path => value.StartsWith("file://") ? new System.Uri(value).LocalPath : value;
        public override string ToString() { return value; }
    }
}
