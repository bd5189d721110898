// Stand-ins for Xam.Plugins.Settings (Plugin.Settings) and KeyChain.Net: values kept in JSON files in
// the app's files folder, the keychain one file per key store name.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using Android.Content;

namespace Plugin.Settings.Abstractions
{
    public interface ISettings
    {
        string GetValueOrDefault(string key, string defaultValue);
        bool GetValueOrDefault(string key, bool defaultValue);
        int GetValueOrDefault(string key, int defaultValue);
        long GetValueOrDefault(string key, long defaultValue);
        bool AddOrUpdateValue(string key, string value);
        bool AddOrUpdateValue(string key, bool value);
        bool AddOrUpdateValue(string key, int value);
        bool AddOrUpdateValue(string key, long value);
        void Remove(string key);
    }
}

namespace Plugin.Settings
{
    using Plugin.Settings.Abstractions;

    /// <summary>A dictionary of strings saved as JSON after every change.</summary>
    internal class JsonStore
    {
        readonly string path;

        public JsonStore(string path) { this.path = path; }

        public Dictionary<string, string> Load()
        {
            return File.Exists(path) ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(path)) : new Dictionary<string, string>();
        }

        public bool Change(Action<Dictionary<string, string>> change)
        {
            var values = Load();
            change(values);
            File.WriteAllText(path, JsonSerializer.Serialize(values));
            return true;
        }
    }

    public static class CrossSettings
    {
        /// <summary>
        /// Each get builds a new Settings, unlike the plugin's single lazily created instance; as
        /// every read and change reloads the file, values still agree between them.
        /// </summary>
        public static ISettings Current => new Settings();

        class Settings : ISettings
        {
            readonly JsonStore store = new JsonStore(Path.Combine(Android.App.Application.Context.FilesDir.AbsolutePath, "settings.json"));

            T Get<T>(string key, T defaultValue, Func<string, T> parse)
            {
                return store.Load().TryGetValue(key, out var v) ? parse(v) : defaultValue;
            }

            public string GetValueOrDefault(string key, string defaultValue) { return Get(key, defaultValue, v => v); }
            public bool GetValueOrDefault(string key, bool defaultValue) { return Get(key, defaultValue, bool.Parse); }
            public int GetValueOrDefault(string key, int defaultValue) { return Get(key, defaultValue, int.Parse); }
            public long GetValueOrDefault(string key, long defaultValue) { return Get(key, defaultValue, long.Parse); }
            public bool AddOrUpdateValue(string key, string value) { return store.Change(d => d[key] = value); }
            public bool AddOrUpdateValue(string key, bool value) { return AddOrUpdateValue(key, value.ToString()); }
            public bool AddOrUpdateValue(string key, int value) { return AddOrUpdateValue(key, value.ToString()); }
            public bool AddOrUpdateValue(string key, long value) { return AddOrUpdateValue(key, value.ToString()); }
            public void Remove(string key) { store.Change(d => d.Remove(key)); }
        }
    }
}

namespace KeyChain.Net
{
    public interface IKeyChainHelper
    {
        bool SetKey(string name, string value);
        bool SaveKey(string name, string value);
        string GetKey(string name);
        bool DeleteKey(string name);
    }
}

namespace KeyChain.Net.XamarinAndroid
{
    using Plugin.Settings;

    public class KeyChainHelper : IKeyChainHelper
    {
        readonly Func<Context> context;
        readonly string keyStoreName;

        public KeyChainHelper(Func<Context> context, string keyStoreName = "DefaultKeyStore")
        {
            this.context = context;
            this.keyStoreName = keyStoreName;
        }

        JsonStore Store => new JsonStore(Path.Combine(context().FilesDir.AbsolutePath, "keychain-" + keyStoreName + ".json"));

        public bool SetKey(string name, string value) { return Store.Change(d => d[name] = value); }
        public bool SaveKey(string name, string value) { return SetKey(name, value); }
        public string GetKey(string name) { return Store.Load().TryGetValue(name, out var v) ? v : null; }
        public bool DeleteKey(string name) { return Store.Change(d => d.Remove(name)); }
    }
}
