/*
 * Shows a page whose only content is a web view loading the given address, set to FillAndExpand so
 * it takes the page's full height.
 */
using Xamarin.Forms;

namespace itoken.View
{
  using UnderlyingWebView = Xamarin.Forms.WebView;

  /// <summary>
  /// My WebView class
  /// </summary>
  public class WebViewPage : ContentPage
  {
    public WebViewPage(string url)
    {
      var webView = new UnderlyingWebView
      {
        Source = new UrlWebViewSource { Url = url }, 
        VerticalOptions = LayoutOptions.FillAndExpand
      };

      Content = new StackLayout
      {
        Children = { webView }
      };
    }
  }
}
