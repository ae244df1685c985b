// Stands in for Xamarin.Essentials' hand-offs to other apps (Browser, Launcher, Email) and Connectivity: nothing leaves
// this machine; what the app opens or composes is recorded in a static list, where a test can read it. The browser
// hands the address on to the device (Device.OpenUri), whose stand-in prints it and fetches it.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Xamarin.Essentials
{
    public enum BrowserLaunchMode
    {
        SystemPreferred,
        External
    }

    public class BrowserLaunchOptions
    {
        public BrowserLaunchMode LaunchMode { get; set; }
    }

    public static class Browser
    {
        private static readonly List<Uri> _opened = new List<Uri>();

        /// <summary>The addresses opened so far, oldest first.</summary>
        public static IReadOnlyList<Uri> Opened
        {
            get { lock (_opened) return _opened.ToArray(); }
        }

        public static Task OpenAsync(string uri) => OpenAsync(new Uri(uri));

        public static Task OpenAsync(string uri, BrowserLaunchMode launchMode) => OpenAsync(new Uri(uri));

        public static Task OpenAsync(Uri uri, BrowserLaunchMode launchMode) => OpenAsync(uri);

        public static Task OpenAsync(Uri uri)
        {
            lock (_opened) _opened.Add(uri ?? throw new ArgumentNullException(nameof(uri)));
            Device.OpenUri(uri);
            return Task.CompletedTask;
        }
    }

    public static class Launcher
    {
        private static readonly List<Uri> _opened = new List<Uri>();

        /// <summary>The addresses handed to other apps so far, oldest first.</summary>
        public static IReadOnlyList<Uri> Opened
        {
            get { lock (_opened) return _opened.ToArray(); }
        }

        public static Task<bool> CanOpenAsync(string uri) => Task.FromResult(true);

        public static Task<bool> CanOpenAsync(Uri uri) => Task.FromResult(true);

        public static Task OpenAsync(string uri) => OpenAsync(new Uri(uri));

        public static Task OpenAsync(Uri uri)
        {
            lock (_opened) _opened.Add(uri ?? throw new ArgumentNullException(nameof(uri)));
            return Task.CompletedTask;
        }
    }

    public enum EmailBodyFormat
    {
        PlainText,
        Html
    }

    public class EmailMessage
    {
        public string Subject { get; set; }
        public string Body { get; set; }
        public EmailBodyFormat BodyFormat { get; set; }
        public List<string> To { get; set; } = new List<string>();
        public List<string> Cc { get; set; } = new List<string>();
        public List<string> Bcc { get; set; } = new List<string>();
    }

    public static class Email
    {
        private static readonly List<EmailMessage> _composed = new List<EmailMessage>();

        /// <summary>The mails handed to the mail app so far, oldest first.</summary>
        public static IReadOnlyList<EmailMessage> Composed
        {
            get { lock (_composed) return _composed.ToArray(); }
        }

        public static Task ComposeAsync() => ComposeAsync(new EmailMessage());

        public static Task ComposeAsync(string subject, string body, params string[] to)
            => ComposeAsync(new EmailMessage { Subject = subject, Body = body, To = new List<string>(to ?? new string[0]) });

        public static Task ComposeAsync(EmailMessage message)
        {
            lock (_composed) _composed.Add(message ?? throw new ArgumentNullException(nameof(message)));
            return Task.CompletedTask;
        }
    }

    public enum NetworkAccess
    {
        Unknown,
        None,
        Local,
        ConstrainedInternet,
        Internet
    }

    /// <summary>The phone is online: the shop's server is reached over this machine's network.</summary>
    public static class Connectivity
    {
        public static NetworkAccess NetworkAccess => NetworkAccess.Internet;
    }

    public class FeatureNotSupportedException : NotSupportedException
    {
        public FeatureNotSupportedException() { }
        public FeatureNotSupportedException(string message) : base(message) { }
        public FeatureNotSupportedException(string message, Exception innerException) : base(message, innerException) { }
    }

    public class FeatureNotEnabledException : InvalidOperationException
    {
        public FeatureNotEnabledException() { }
        public FeatureNotEnabledException(string message) : base(message) { }
        public FeatureNotEnabledException(string message, Exception innerException) : base(message, innerException) { }
    }

    public class PermissionException : UnauthorizedAccessException
    {
        public PermissionException(string message) : base(message) { }
    }
}
