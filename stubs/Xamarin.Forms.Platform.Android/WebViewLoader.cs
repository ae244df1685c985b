// Stands in for Android's WebView loading a page, and for the PayPal checkout that such a page may post to (billing).
// When a shown page's WebView gets new HTML holding a form that submits itself, the WebView navigates to the form's
// action (Navigating, Navigated). PayPal's checkout (www.paypal.com) answers unpaid: it sends the browser on to the
// form's "cancel_return" page (Navigating, Navigated). Nothing here ever lands on "return": only a test's own call
// (IWebViewController.SendNavigating) may.
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;

namespace Xamarin.Forms.Platform.Android
{
    static class WebViewLoader
    {
        static readonly ConditionalWeakTable<WebView, string> loaded = new ConditionalWeakTable<WebView, string>();

        /// <summary>Loads the new HTML of the page's WebViews; true if one navigated.</summary>
        public static bool Load(Page page)
        {
            bool navigated = false;
            foreach (var web in page == null ? Enumerable.Empty<WebView>() : page.Descendants().OfType<WebView>())
            {
                string html = (web.Source as HtmlWebViewSource)?.Html ?? "";
                if (loaded.TryGetValue(web, out string before) && before == html) continue;
                loaded.AddOrUpdate(web, html);
                var form = Regex.Match(html, "<form[^>]*action=\"([^\"]+)\"[^>]*id=\"([^\"]+)\"", RegexOptions.IgnoreCase);
                if (!form.Success || !html.Contains("getElementById(\"" + form.Groups[2].Value + "\").submit()")) continue;
                string action = form.Groups[1].Value;
                Navigate(web, action);
                if (action.StartsWith("https://www.paypal.com/"))
                {
                    var cancel = Regex.Match(html, "name=\"cancel_return\"\\s+value=\"([^\"]+)\"", RegexOptions.IgnoreCase);
                    if (cancel.Success) Navigate(web, cancel.Groups[1].Value);
                }
                navigated = true;
            }
            return navigated;
        }

        static void Navigate(WebView web, string url)
        {
            TextScreen.Notice("!! WEB " + url);
            var controller = (IWebViewController)web;
            var args = new WebNavigatingEventArgs(WebNavigationEvent.NewPage, new UrlWebViewSource { Url = url }, url);
            controller.SendNavigating(args);
            if (!args.Cancel) controller.SendNavigated(new WebNavigatedEventArgs(WebNavigationEvent.NewPage, args.Source, url, WebNavigationResult.Success));
        }
    }
}
