/*
 * Maps each Langauge value to a locale code and to a display name written in that language.
 */
namespace itoken.Model
{
    public static class LanguageHelper
    {
        /// <summary>
        /// TChinese maps to the Hong Kong locale zh-HK; any value other than the two Chinese
        /// members falls back to en.
        /// </summary>
        public static string GetLocale(Langauge lang)
        {
            switch(lang)
            {
                case Langauge.TChinese:
                    return "zh-HK";
                case Langauge.SChinese:
                    return "zh-CN";
                default:
                    return "en";
            }
        }
        /// <summary>
        /// Values outside the two Chinese members display as English.
        /// </summary>
        public static string ToString(Langauge lang)
        {
            switch (lang)
            {
                case Langauge.TChinese:
                    return "繁體中文";
                case Langauge.SChinese:
                    return "简体中文";
                default:
                    return "English";
            }
        }
    }
}
