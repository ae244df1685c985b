// Stands in for Xamarin.Essentials.WebAuthenticator and AppleSignInAuthenticator (sign-in services): instead of the
// provider's web page, the text screen asks for each account field through Application.Current.MainPage.DisplayPromptAsync;
// a cancelled prompt throws TaskCanceledException, as closing the browser does.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Xamarin.Essentials
{
    public class WebAuthenticatorResult
    {
        public WebAuthenticatorResult()
        {
        }

        /// <summary>Reads the properties from the callback address's query and fragment.</summary>
        public WebAuthenticatorResult(Uri uri)
        {
            foreach (var part in (uri.Query.TrimStart('?') + "&" + uri.Fragment.TrimStart('#')).Split('&').Where(p => p.Length > 0))
            {
                var pair = part.Split(new[] { '=' }, 2);
                Properties[WebUtility.UrlDecode(pair[0])] = pair.Length > 1 ? WebUtility.UrlDecode(pair[1]) : "";
            }
        }

        public WebAuthenticatorResult(IDictionary<string, string> properties)
        {
            foreach (var p in properties)
                Properties[p.Key] = p.Value;
        }

        public DateTimeOffset Timestamp { get; set; } = DateTimeOffset.UtcNow;

        public Dictionary<string, string> Properties { get; } = new Dictionary<string, string>();

        public void Put(string key, string value) => Properties[key] = value;

        public string Get(string key) => Properties.TryGetValue(key, out var value) ? value : null;

        public string AccessToken => Get("access_token");
        public string RefreshToken => Get("refresh_token");
        public string IdToken => Get("id_token");
    }

    public static class WebAuthenticator
    {
        /// <summary>The account fields a provider hands back; an empty email means the provider gave none.</summary>
        private static readonly string[] AccountFields = { "name", "given_name", "family_name", "email", "id" };

        /// <summary>
        /// callbackUrl is ignored: the result holds the prompted account fields, not the properties
        /// of a redirect to that address, and an empty email answer is left out.
        /// </summary>
        public static async Task<WebAuthenticatorResult> AuthenticateAsync(Uri url, Uri callbackUrl)
        {
            if (url == null) throw new ArgumentNullException(nameof(url));
            var result = new WebAuthenticatorResult();
            foreach (var field in AccountFields)
            {
                string value = await AccountPrompt.AskAsync(url.ToString(), field);
                if (value.Length > 0 || field != "email")
                    result.Put(field, value);
            }
            return result;
        }
    }

    public static class AppleSignInAuthenticator
    {
        public class Options
        {
            public bool IncludeFullNameScope { get; set; }
            public bool IncludeEmailScope { get; set; }
        }

        /// <summary>
        /// With null options, all three fields are asked for in order: user_id, name, email. An
        /// empty name or email is left out, while user_id is kept even when empty.
        /// </summary>
        public static async Task<WebAuthenticatorResult> AuthenticateAsync(Options options = null)
        {
            options = options ?? new Options { IncludeFullNameScope = true, IncludeEmailScope = true };
            var fields = new List<string> { "user_id" };
            if (options.IncludeFullNameScope) fields.Add("name");
            if (options.IncludeEmailScope) fields.Add("email");
            var result = new WebAuthenticatorResult();
            foreach (var field in fields)
            {
                string value = await AccountPrompt.AskAsync("Apple", field);
                if (value.Length > 0 || field == "user_id")
                    result.Put(field, value);
            }
            return result;
        }
    }

    internal static class AccountPrompt
    {
        public static async Task<string> AskAsync(string title, string field)
        {
            var page = Application.Current?.MainPage
                ?? throw new InvalidOperationException("No Application.Current.MainPage to ask on.");
            string value = await page.DisplayPromptAsync(title, field, "OK", "Cancel",
                keyboard: field == "email" ? Keyboard.Email : Keyboard.Default);
            return value ?? throw new TaskCanceledException("Login canceled.");
        }
    }
}
