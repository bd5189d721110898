// Stand-in for Realm (the Realm .NET database), written from the app's calls: configurations, instances sharing one live store per file, write transactions, migration, copies, encrypted file.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Realms.Exceptions;
using Realms.Schema;

namespace Realms
{
    [AttributeUsage(AttributeTargets.All, Inherited = false)]
    public sealed class PreserveAttribute : Attribute
    {
    }

    public class RealmObject
    {
    }

    public delegate void MigrationCallback(Migration migration, ulong oldSchemaVersion);

    public class Migration
    {
        public Realm NewRealm { get; internal set; }
    }

    public class RealmConfiguration
    {
        private byte[] encryptionKey;

        public RealmConfiguration(string name)
        {
            DatabasePath = Path.Combine(Android.App.Application.Context.FilesDir.AbsolutePath, name);
        }

        public string DatabasePath { get; }
        public ulong SchemaVersion { get; set; }
        public MigrationCallback MigrationCallback { get; set; }

        /// <summary>Null keeps the file plain; otherwise exactly 64 bytes (AES key, then HMAC key).</summary>
        public byte[] EncryptionKey
        {
            get => encryptionKey;
            set => encryptionKey = value == null || value.Length == 64 ? value : throw new FormatException("EncryptionKey must be 64 bytes");
        }
    }

    /// <summary>
    /// Instances of one file share one live store (cached per path until the file changes underneath).
    /// File: JSON { schemaVersion, objects: { typeName: [ {prop: value} ] } }; with a key it is
    /// "RLMSTUB1" | IV(16) | HMAC-SHA256(key[32..], IV + ciphertext) | AES-256-CBC(key[..32], json).
    /// </summary>
    public class Realm : IDisposable
    {
        private static readonly object Sync = new object();
        private static readonly Dictionary<string, Store> Cache = new Dictionary<string, Store>();
        private static readonly byte[] Magic = Encoding.ASCII.GetBytes("RLMSTUB1");
        private readonly Store store;

        private Realm(Store store)
        {
            this.store = store;
        }

        public static Realm GetInstance(RealmConfiguration config)
        {
            lock (Sync)
            {
                var path = config.DatabasePath;
                var store = new Store { Path = path, Key = config.EncryptionKey, Version = config.SchemaVersion };
                var realm = new Realm(store);
                var bytes = File.Exists(path) ? File.ReadAllBytes(path) : null;
                var data = bytes == null ? null : Decode(bytes, config.EncryptionKey, path);
                if (bytes != null && Cache.TryGetValue(path, out var cached) && cached.FileBytes.AsSpan().SequenceEqual(bytes) && cached.Version == config.SchemaVersion)
                {
                    return new Realm(cached);
                }
                store.FileBytes = bytes;
                store.Version = (ulong?)data?["schemaVersion"] ?? config.SchemaVersion;
                foreach (var pair in data?["objects"] as JObject ?? new JObject())
                {
                    store.Raw[pair.Key] = (JArray)pair.Value;
                }
                if (store.Version > config.SchemaVersion)
                {
                    throw new RealmMigrationNeededException($"Realm at path '{path}' has schema version {store.Version}, above the configured {config.SchemaVersion}");
                }
                if (store.Version < config.SchemaVersion)
                {
                    store.WriteDepth++;
                    config.MigrationCallback?.Invoke(new Migration { NewRealm = realm }, store.Version);
                    store.WriteDepth--;
                    store.Version = config.SchemaVersion;
                    realm.Save();
                }
                if (bytes == null)
                {
                    realm.Save();
                }
                Cache[path] = store;
                return realm;
            }
        }

        /// <summary>Deletes the file and forgets its shared store; returns whether a file was there.</summary>
        public static bool DeleteRealm(RealmConfiguration config)
        {
            // Gives back whether a file existed, where Realm's DeleteRealm returns nothing.
            lock (Sync)
            {
                Cache.Remove(config.DatabasePath);
                var existed = File.Exists(config.DatabasePath);
                File.Delete(config.DatabasePath);
                return existed;
            }
        }

        /// <summary>Closes this instance. It holds no file handle here; the shared store stays cached.</summary>
        public void Dispose()
        {
        }

        /// <summary>A live query: each enumeration sees the stored objects as they are then.</summary>
        public IQueryable<T> All<T>() where T : RealmObject => Live<T>().AsQueryable();

        /// <summary>Runs the action as a write transaction, then saves the file (not saved if the action throws).</summary>
        public void Write(Action action)
        {
            lock (Sync)
            {
                // Nested calls only raise the depth and save once at the outermost level; Realm
                // instead throws when a write transaction is begun while one is already open on
                // the instance.
                store.WriteDepth++;
                try
                {
                    // If the action throws, the changes it made to the live lists stay in memory
                    // and reach the file with the next save, whereas Realm rolls back an aborted
                    // write transaction.
                    action();
                }
                finally
                {
                    store.WriteDepth--;
                }
                if (store.WriteDepth == 0)
                {
                    Save();
                }
            }
        }

        /// <summary>
        /// The update argument is ignored and no primary key is checked: an object already in the
        /// list by reference is skipped and any other is appended, where Realm replaces or rejects
        /// an object with the same primary key.
        /// </summary>
        public void Add(RealmObject obj, bool update)
        {
            var list = Objects((obj ?? throw new ArgumentNullException(nameof(obj))).GetType(), true);
            if (!list.Contains(obj))
            {
                list.Add(obj);
            }
        }

        public void Remove(RealmObject obj)
        {
            if (!Objects((obj ?? throw new ArgumentNullException(nameof(obj))).GetType(), true).Remove(obj))
            {
                throw new ArgumentException("The object is not managed by this realm", nameof(obj));
            }
        }

        public void RemoveAll()
        {
            CheckWrite();
            store.Live.Values.ToList().ForEach(list => list.Clear());
            store.Raw.Clear();
        }

        public void RemoveAll<T>() where T : RealmObject => Objects(typeof(T), true).Clear();

        /// <summary>Writes this store's content, at its current schema version, to target.DatabasePath keyed with target.EncryptionKey.</summary>
        public void WriteCopy(RealmConfiguration target)
        {
            lock (Sync)
            {
                WriteFile(target.DatabasePath, target.EncryptionKey);
            }
        }

        private IEnumerable<T> Live<T>() where T : RealmObject
        {
            foreach (var obj in Objects(typeof(T), false).ToList())
            {
                yield return (T)obj;
            }
        }

        /// <summary>The live list of a type, read from the file on first use; write: only inside a write transaction.</summary>
        private List<RealmObject> Objects(Type type, bool write)
        {
            CheckWrite(write);
            RealmSchema.Register(type);
            lock (Sync)
            {
                if (!store.Live.TryGetValue(type.Name, out var list))
                {
                    var stored = store.Raw.Remove(type.Name, out var array) ? array : new JArray();
                    // Objects are plain instances filled by reflection; setting their properties
                    // is not checked against a write transaction and only reaches the file on a
                    // later save, unlike Realm's managed objects.
                    store.Live[type.Name] = list = stored.Select(j => Populate((RealmObject)Activator.CreateInstance(type, true), (JObject)j)).ToList();
                }
                return list;
            }
        }

        private void CheckWrite(bool write = true)
        {
            if (write && store.WriteDepth == 0)
            {
                // This stub throws InvalidOperationException, not Realm's
                // RealmInvalidTransactionException, so code that catches the Realm type will not
                // catch it here.
                throw new InvalidOperationException("Cannot modify managed objects outside a write transaction.");
            }
        }

        private void Save() => store.FileBytes = WriteFile(store.Path, store.Key);

        private byte[] WriteFile(string target, byte[] key)
        {
            var objects = new JObject(store.Raw.Select(p => new JProperty(p.Key, p.Value))
                .Concat(store.Live.Select(p => new JProperty(p.Key, new JArray(p.Value.Select(ToJson))))));
            var bytes = Encoding.UTF8.GetBytes(new JObject { ["schemaVersion"] = store.Version, ["objects"] = objects }.ToString(Formatting.None));
            if (key != null)
            {
                using var aes = Aes.Create();
                aes.Key = key[..32];
                var iv = RandomNumberGenerator.GetBytes(16);
                var cipher = aes.EncryptCbc(bytes, iv);
                bytes = Magic.Concat(iv).Concat(HMACSHA256.HashData(key[32..], iv.Concat(cipher).ToArray())).Concat(cipher).ToArray();
            }
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(target)));
            File.WriteAllBytes(target + ".tmp", bytes);
            File.Move(target + ".tmp", target, true);
            return bytes;
        }

        private static JObject Decode(byte[] bytes, byte[] key, string path)
        {
            var encrypted = bytes.Length >= 56 && bytes.AsSpan(0, 8).SequenceEqual(Magic);
            if (encrypted != (key != null) || encrypted && !CryptographicOperations.FixedTimeEquals(bytes.AsSpan(24, 32), HMACSHA256.HashData(key[32..], bytes[8..24].Concat(bytes[56..]).ToArray())))
            {
                throw new RealmFileAccessErrorException($"Unable to open a realm at path '{path}': Realm file decryption failed");
            }
            if (encrypted)
            {
                using var aes = Aes.Create();
                aes.Key = key[..32];
                bytes = aes.DecryptCbc(bytes[56..], bytes[8..24]);
            }
            try
            {
                var data = JsonConvert.DeserializeObject<JObject>(Encoding.UTF8.GetString(bytes), new JsonSerializerSettings { DateParseHandling = DateParseHandling.None });
                return data?["schemaVersion"] != null ? data : throw new JsonReaderException();
            }
            catch (JsonException)
            {
                throw new RealmFileAccessErrorException($"Unable to open a realm at path '{path}': not a Realm file");
            }
        }

        private static IEnumerable<PropertyInfo> Properties(Type type) => type.GetProperties(BindingFlags.Public | BindingFlags.Instance)
            .Where(p => p.GetGetMethod() != null && p.GetSetMethod() != null && p.GetIndexParameters().Length == 0);

        private static JObject ToJson(RealmObject obj) => new JObject(Properties(obj.GetType())
            .Select(p => new JProperty(p.Name, p.GetValue(obj) is object value ? JToken.FromObject(value) : JValue.CreateNull())));

        private static RealmObject Populate(RealmObject obj, JObject values)
        {
            foreach (var prop in Properties(obj.GetType()).Where(p => values.ContainsKey(p.Name)))
            {
                var token = values[prop.Name];
                if (token.Type != JTokenType.Null || !prop.PropertyType.IsValueType || Nullable.GetUnderlyingType(prop.PropertyType) != null)
                {
                    prop.SetValue(obj, token.ToObject(prop.PropertyType));
                }
            }
            return obj;
        }

        private sealed class Store
        {
            public string Path;
            public byte[] Key;
            public ulong Version;
            public int WriteDepth;
            public byte[] FileBytes;
            public readonly Dictionary<string, List<RealmObject>> Live = new Dictionary<string, List<RealmObject>>();
            public readonly Dictionary<string, JArray> Raw = new Dictionary<string, JArray>();
        }
    }
}

namespace Realms.Schema
{
    public static class RealmSchema
    {
        internal static readonly ConcurrentDictionary<string, Type> Types = new ConcurrentDictionary<string, Type>();

        /// <summary>Records the stored types, by type name.</summary>
        public static void AddDefaultTypes(IEnumerable<Type> types)
        {
            foreach (var type in types)
            {
                Register(type);
            }
        }

        internal static void Register(Type type)
        {
            if (!type.IsSubclassOf(typeof(RealmObject)))
            {
                throw new ArgumentException($"{type} does not derive from RealmObject");
            }
            Types[type.Name] = type;
        }
    }
}

namespace Realms.Exceptions
{
    public class RealmFileAccessErrorException : Exception
    {
        internal RealmFileAccessErrorException(string message) : base(message)
        {
        }
    }

    public class RealmMigrationNeededException : Exception
    {
        internal RealmMigrationNeededException(string message) : base(message)
        {
        }
    }
}
