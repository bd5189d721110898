// Stand-ins for I18NPortable (texts from the app's embedded locale files, "key = value" lines) and
// PropertyChanged.Fody's two attributes (no weaving).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace I18NPortable
{
    public interface II18N
    {
        string Locale { get; set; }
        II18N SetLogger(Action<string> logger);
        II18N SetNotFoundSymbol(string symbol);
        II18N SetFallbackLocale(string locale);
        II18N Init(Assembly hostAssembly);
        string Translate(string key);
    }

    public class I18N : II18N
    {
        public static II18N Current { get; } = new I18N();

        readonly Dictionary<string, Dictionary<string, string>> locales = new Dictionary<string, Dictionary<string, string>>();
        Action<string> logger = s => { };
        string notFound = "?", fallback, locale;

        public II18N SetLogger(Action<string> logger) { this.logger = logger; return this; }
        public II18N SetNotFoundSymbol(string symbol) { notFound = symbol; return this; }
        public II18N SetFallbackLocale(string locale) { fallback = locale; return this; }

        /// <summary>Reads every embedded "Locales/*.txt" of the assembly, the file name being its locale.</summary>
        public II18N Init(Assembly hostAssembly)
        {
            foreach (var name in hostAssembly.GetManifestResourceNames().Where(n => n.Contains(".Locales.") && n.EndsWith(".txt")))
            {
                var texts = new Dictionary<string, string>();
                using (var reader = new StreamReader(hostAssembly.GetManifestResourceStream(name)))
                    for (var line = reader.ReadLine(); line != null; line = reader.ReadLine())
                    {
                        var eq = line.IndexOf('=');
                        if (eq > 0 && !line.StartsWith("#"))
                            texts[line.Substring(0, eq).Trim()] = line.Substring(eq + 1).Trim().Replace("\\n", "\n");
                    }
                var parts = name.Split('.');
                locales[parts[parts.Length - 2]] = texts;
            }
            Locale = fallback;
            return this;
        }

        /// <summary>An unknown locale falls back to the fallback locale, as does its language alone.</summary>
        public string Locale
        {
            get { return locale; }
            set { locale = locales.ContainsKey(value) ? value : locales.ContainsKey(value.Split('-')[0]) ? value.Split('-')[0] : fallback; }
        }

        public string Translate(string key)
        {
            if (locale != null && locales[locale].TryGetValue(key, out var text))
                return text;
            logger("missing translation: " + key);
            return notFound + key + notFound;
        }
    }

    public static class Extensions
    {
        public static string Translate(this string key) { return I18N.Current.Translate(key); }
    }
}

namespace PropertyChanged
{
    [AttributeUsage(AttributeTargets.Assembly | AttributeTargets.Class)]
    public sealed class AddINotifyPropertyChangedInterfaceAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Class)]
    public sealed class DoNotNotifyAttribute : Attribute
    {
    }
}
