// Stands in for Microsoft.AppCenter (AppCenter, Analytics, Crashes): nothing is sent; events and errors are only recorded
// in memory, where a test can read them.
using System;
using System.Collections.Generic;

namespace Microsoft.AppCenter
{
    public static class AppCenter
    {
        public static bool Configured { get; private set; }
        public static string UserId { get; private set; }

        /// <summary>
        /// appSecret and services are ignored here. In the real SDK, Start starts only the listed
        /// services, and Analytics and Crashes track nothing until they are started. This stub
        /// records events and errors at all times.
        /// </summary>
        public static void Start(string appSecret, params Type[] services) => Configured = true;

        public static void SetUserId(string userId) => UserId = userId;
    }
}

namespace Microsoft.AppCenter.Analytics
{
    public sealed class TrackedEvent
    {
        public TrackedEvent(string name, IDictionary<string, string> properties)
        {
            Name = name;
            Properties = properties;
        }

        public string Name { get; }
        public IDictionary<string, string> Properties { get; }
        public override string ToString() => Name;
    }

    public static class Analytics
    {
        private static readonly List<TrackedEvent> _events = new List<TrackedEvent>();

        /// <summary>The events tracked so far, oldest first.</summary>
        public static IReadOnlyList<TrackedEvent> Events
        {
            get { lock (_events) return _events.ToArray(); }
        }

        public static void TrackEvent(string name, IDictionary<string, string> properties = null)
        {
            lock (_events) _events.Add(new TrackedEvent(name, properties == null ? null : new Dictionary<string, string>(properties)));
        }

        public static void Clear()
        {
            lock (_events) _events.Clear();
        }
    }
}

namespace Microsoft.AppCenter.Crashes
{
    public class ErrorAttachmentLog
    {
        public string Text { get; set; }
        public string FileName { get; set; }

        public static ErrorAttachmentLog AttachmentWithText(string text, string fileName)
            => new ErrorAttachmentLog { Text = text, FileName = fileName };
    }

    public sealed class TrackedError
    {
        public TrackedError(Exception exception, IDictionary<string, string> properties)
        {
            Exception = exception;
            Properties = properties;
        }

        public Exception Exception { get; }
        public IDictionary<string, string> Properties { get; }
    }

    public static class Crashes
    {
        private static readonly List<TrackedError> _errors = new List<TrackedError>();

        /// <summary>The errors tracked so far, oldest first.</summary>
        public static IReadOnlyList<TrackedError> Errors
        {
            get { lock (_errors) return _errors.ToArray(); }
        }

        /// <summary>
        /// The attachments are ignored here, whereas the real Crashes sends them along with the
        /// error report.
        /// </summary>
        public static void TrackError(Exception exception, IDictionary<string, string> properties = null, params ErrorAttachmentLog[] attachments)
        {
            lock (_errors) _errors.Add(new TrackedError(exception, properties == null ? null : new Dictionary<string, string>(properties)));
        }

        public static void Clear()
        {
            lock (_errors) _errors.Clear();
        }
    }
}
