// Stands in for Plugin.Calendars.Abstractions: the calendar, event and reminder types and the ICalendars service.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Plugin.Calendars.Abstractions
{
    public enum PermissionStatus
    {
        Unknown,
        Denied,
        Disabled,
        Granted,
        Restricted
    }

    public enum CalendarReminderMethod
    {
        Default,
        Alert,
        Email,
        Sms
    }

    public class Calendar
    {
        public string Name { get; set; }
        public string ExternalID { get; set; }
        public string Color { get; set; }
        public string AccountName { get; set; }
        public bool CanEditCalendar { get; set; } = true;
        public bool CanEditEvents { get; set; } = true;
        public override string ToString() => Name;
    }

    public class CalendarEventReminder
    {
        public TimeSpan TimeBefore { get; set; } = TimeSpan.FromMinutes(15);
        public CalendarReminderMethod Method { get; set; } = CalendarReminderMethod.Default;
    }

    public class CalendarEvent
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public DateTime Start { get; set; }
        public DateTime End { get; set; }
        public bool AllDay { get; set; }
        public string Location { get; set; }
        public string ExternalID { get; set; }
        public IList<CalendarEventReminder> Reminders { get; set; }
        public override string ToString() => Name;
    }

    public interface ICalendars
    {
        Task<PermissionStatus> RequestPermissions();
        Task<IList<Calendar>> GetCalendarsAsync();
        Task<Calendar> GetCalendarByIdAsync(string externalId);
        Task<IList<CalendarEvent>> GetEventsAsync(Calendar calendar, DateTime start, DateTime end);
        Task<CalendarEvent> GetEventByIdAsync(string externalId);
        Task AddOrUpdateCalendarAsync(Calendar calendar);
        Task AddOrUpdateEventAsync(Calendar calendar, CalendarEvent calendarEvent);
        Task AddEventReminderAsync(CalendarEvent calendarEvent, CalendarEventReminder reminder);
        Task<bool> DeleteCalendarAsync(Calendar calendar);
        Task<bool> DeleteEventAsync(Calendar calendar, CalendarEvent calendarEvent);
    }
}
