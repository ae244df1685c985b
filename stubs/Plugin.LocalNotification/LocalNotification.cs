// Stands in for Plugin.LocalNotification (the device's notification tray): notifications are recorded by id and can be
// listed as pending (due later) or delivered (due now or already past). Each one recorded or cancelled is also told on
// the console (a "!! NOTIFICA" line), where the text screen shows the phone.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Plugin.LocalNotification
{
    public enum NotificationRepeat
    {
        No,
        Daily,
        Weekly,
        TimeInterval
    }

    public class NotificationRequestSchedule
    {
        /// <summary>When to show it; null shows it at once.</summary>
        public DateTime? NotifyTime { get; set; }
        public DateTime? NotifyAutoCancelTime { get; set; }
        public NotificationRepeat RepeatType { get; set; } = NotificationRepeat.No;
        public TimeSpan? NotifyRepeatInterval { get; set; }
    }

    public class NotificationRequest
    {
        public int NotificationId { get; set; }
        public string Title { get; set; }
        public string Subtitle { get; set; }
        public string Description { get; set; }
        public int BadgeNumber { get; set; }
        public string ReturningData { get; set; }
        public NotificationRequestSchedule Schedule { get; set; } = new NotificationRequestSchedule();
        public override string ToString() => NotificationId + " " + Schedule?.NotifyTime?.ToString("yyyy-MM-dd HH:mm") + " " + Title + ": " + Description;
    }

    public interface INotificationService
    {
        Task<bool> Show(NotificationRequest request);
        bool Cancel(params int[] notificationIdList);
        bool CancelAll();
        bool Clear(params int[] notificationIdList);
        bool ClearAll();
        Task<IList<NotificationRequest>> GetPendingNotificationList();
        Task<IList<NotificationRequest>> GetDeliveredNotificationList();
        Task<bool> AreNotificationsEnabled();
        Task<bool> RequestNotificationPermission();
    }

    public static class LocalNotificationCenter
    {
        public static INotificationService Current { get; set; } = new RecordingNotificationService();
    }

    public class RecordingNotificationService : INotificationService
    {
        private readonly List<NotificationRequest> _requests = new List<NotificationRequest>();

        /// <summary>Every notification shown and not cancelled or cleared, in the order shown.</summary>
        public IReadOnlyList<NotificationRequest> All
        {
            get { lock (_requests) return _requests.ToArray(); }
        }

        /// <summary>Records the request; one with the same id replaces the earlier one, as on the device.</summary>
        public Task<bool> Show(NotificationRequest request)
        {
            if (request == null) throw new ArgumentNullException(nameof(request));
            lock (_requests)
            {
                _requests.RemoveAll(r => r.NotificationId == request.NotificationId);
                _requests.Add(request);
            }
            Console.WriteLine("!! NOTIFICA " + request);
            return Task.FromResult(true);
        }

        public bool Cancel(params int[] notificationIdList)
        {
            lock (_requests)
            {
                foreach (var r in _requests.Where(r => notificationIdList.Contains(r.NotificationId)))
                    Console.WriteLine("!! NOTIFICA annullata: " + r);
                _requests.RemoveAll(r => notificationIdList.Contains(r.NotificationId));
            }
            return true;
        }

        public bool CancelAll()
        {
            lock (_requests) _requests.Clear();
            return true;
        }

        public bool Clear(params int[] notificationIdList)
        {
            lock (_requests) _requests.RemoveAll(r => !IsPending(r) && notificationIdList.Contains(r.NotificationId));
            return true;
        }

        public bool ClearAll()
        {
            lock (_requests) _requests.RemoveAll(r => !IsPending(r));
            return true;
        }

        public Task<IList<NotificationRequest>> GetPendingNotificationList()
        {
            lock (_requests) return Task.FromResult<IList<NotificationRequest>>(_requests.Where(IsPending).ToList());
        }

        public Task<IList<NotificationRequest>> GetDeliveredNotificationList()
        {
            lock (_requests) return Task.FromResult<IList<NotificationRequest>>(_requests.Where(r => !IsPending(r)).ToList());
        }

        /// <summary>The device's setting for this app: off when $MELRONEX_NOTIFICHE is "off".</summary>
        public Task<bool> AreNotificationsEnabled() =>
            Task.FromResult(!string.Equals(Environment.GetEnvironmentVariable("MELRONEX_NOTIFICHE"), "off", StringComparison.OrdinalIgnoreCase));

        public Task<bool> RequestNotificationPermission() => Task.FromResult(true);

        private static bool IsPending(NotificationRequest r) => r.Schedule?.NotifyTime is DateTime time && time > DateTime.Now;
    }
}
