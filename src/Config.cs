/*
 * Builds the web addresses the app opens for a Langauge value: a company home page chosen by
 * language, and token site, FAQ, terms and privacy pages that each join a fixed base address to a
 * language query string from GetQuery. Nothing here keeps state, so every call builds a new
 * string.
 */
using itoken.Model;
namespace itoken
{
  /// <summary>
  /// my config.
  /// </summary>
  public static class Config
  {
    private static readonly string URL_IASIATOKEN = "https://www.authapp.example/";
    private static readonly string URL_IASIATOKEN_FAQ = "https://www.authapp.example/faq";
    private static readonly string URL_IASIATOKEN_TNC = "https://www.authapp.example/tnc";
    private static readonly string URL_IASIATOKEN_PRIVACY = "https://www.authapp.example/privacy";

    public static string UrlForiAsia(Langauge lang)
    {
      // Both Chinese variants go to the same traditional-Chinese company page; any other value
      // gets the English page.
      if ((lang == Langauge.SChinese) || (lang == Langauge.TChinese))
        return "http://www.company.example/zh-hant/index/main/index.html";
      return "http://www.company.example/en/index/main/index.html";
    }

    public static string UrlForiAsiaToken(Langauge lang)
    {
      return URL_IASIATOKEN + GetQuery(lang);
    }

    public static string UrlForFAQ(Langauge lang)
    {
      return URL_IASIATOKEN_FAQ + GetQuery(lang);
    }

    public static string UrlForTNC(Langauge lang)
    {
      return URL_IASIATOKEN_TNC + GetQuery(lang);
    }

    public static string UrlForPrivacy(Langauge lang)
    {
      return URL_IASIATOKEN_PRIVACY + GetQuery(lang);
    }

    /// <summary>
    /// The result starts with '?', so it only forms a valid address after a base that has no query
    /// of its own; TChinese gives zh_HK, SChinese zh_CN, anything else en_US.
    /// </summary>
    private static string GetQuery(Langauge lang)
    {
      switch (lang)
      {
        case Langauge.TChinese:
          return "?lang=zh_HK";
        case Langauge.SChinese:
          return "?lang=zh_CN";
        default:
          return "?lang=en_US";
      }
    }

    public static string UrlForAppStore()
    {
      return "itms-apps://itunes.apple.com/app/idYOUR_APP_ID";
    }
  }
}
