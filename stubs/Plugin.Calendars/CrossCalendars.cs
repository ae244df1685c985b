// Stands in for Plugin.Calendars.CrossCalendars: the device calendar as a real in-memory store. It starts as a phone's
// does, with the owner's two editable calendars (the phone's and the work account's) and a read-only holiday calendar;
// permission is granted. Each event written or deleted is also told on the console (a "!! CALENDARIO" line), where the
// text screen shows the phone.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Plugin.Calendars.Abstractions;

namespace Plugin.Calendars
{
    public static class CrossCalendars
    {
        public static ICalendars Current { get; set; } = new InMemoryCalendars();
    }

    public class InMemoryCalendars : ICalendars
    {
        private readonly object _lock = new object();
        private readonly List<Calendar> _calendars = new List<Calendar>();
        private readonly List<(string CalendarId, CalendarEvent Event)> _events = new List<(string, CalendarEvent)>();
        private int _nextId = 1;

        public InMemoryCalendars()
        {
            AddOrUpdateCalendarAsync(new Calendar { Name = "Calendario", AccountName = "Telefono", Color = "#1E88E5" }).Wait();
            AddOrUpdateCalendarAsync(new Calendar { Name = "Lavoro", AccountName = "lavoro@example.com", Color = "#F4511E" }).Wait();
            AddOrUpdateCalendarAsync(new Calendar { Name = "Festività in Italia", AccountName = "Telefono", Color = "#0B8043", CanEditCalendar = false, CanEditEvents = false }).Wait();
        }

        /// <summary>
        /// Permission is always granted here without asking. On a device, the user is prompted and
        /// may refuse.
        /// </summary>
        public Task<PermissionStatus> RequestPermissions() => Task.FromResult(PermissionStatus.Granted);

        public Task<IList<Calendar>> GetCalendarsAsync()
        {
            lock (_lock) return Task.FromResult<IList<Calendar>>(_calendars.Select(Copy).ToList());
        }

        public Task<Calendar> GetCalendarByIdAsync(string externalId)
        {
            lock (_lock) return Task.FromResult(Copy(_calendars.FirstOrDefault(c => c.ExternalID == externalId)));
        }

        public Task<IList<CalendarEvent>> GetEventsAsync(Calendar calendar, DateTime start, DateTime end)
        {
            lock (_lock)
            {
                FindCalendar(calendar);
                IList<CalendarEvent> found = _events
                    .Where(e => e.CalendarId == calendar.ExternalID && e.Event.Start < end && e.Event.End > start)
                    .OrderBy(e => e.Event.Start)
                    .Select(e => Copy(e.Event))
                    .ToList();
                return Task.FromResult(found);
            }
        }

        public Task<CalendarEvent> GetEventByIdAsync(string externalId)
        {
            lock (_lock) return Task.FromResult(Copy(_events.FirstOrDefault(e => e.Event.ExternalID == externalId).Event));
        }

        public Task AddOrUpdateCalendarAsync(Calendar calendar)
        {
            if (calendar == null) throw new ArgumentNullException(nameof(calendar));
            lock (_lock)
            {
                if (string.IsNullOrEmpty(calendar.ExternalID))
                {
                    calendar.ExternalID = (_nextId++).ToString();
                    _calendars.Add(Copy(calendar));
                }
                else
                {
                    var stored = FindCalendar(calendar);
                    if (!stored.CanEditCalendar) throw new UnauthorizedAccessException("Calendar " + stored.Name + " is read-only.");
                    _calendars[_calendars.IndexOf(stored)] = Copy(calendar);
                }
            }
            return Task.CompletedTask;
        }

        /// <summary>Writes the event into the calendar; a new event gets its ExternalID set, as on the device.</summary>
        public Task AddOrUpdateEventAsync(Calendar calendar, CalendarEvent calendarEvent)
        {
            if (calendarEvent == null) throw new ArgumentNullException(nameof(calendarEvent));
            if (calendarEvent.End < calendarEvent.Start) throw new ArgumentException("The event ends before it starts.", nameof(calendarEvent));
            lock (_lock)
            {
                var stored = FindCalendar(calendar);
                if (!stored.CanEditEvents) throw new UnauthorizedAccessException("Calendar " + stored.Name + " does not accept events.");
                int index = _events.FindIndex(e => e.Event.ExternalID == calendarEvent.ExternalID);
                // An event whose ExternalID is set but matches no stored event is added here as a
                // new event with a fresh id. The real plugin throws an ArgumentException when the
                // event is not found on the device.
                if (string.IsNullOrEmpty(calendarEvent.ExternalID) || index < 0)
                {
                    calendarEvent.ExternalID = (_nextId++).ToString();
                    _events.Add((stored.ExternalID, Copy(calendarEvent)));
                }
                else
                {
                    if (_events[index].CalendarId != stored.ExternalID) throw new ArgumentException("The event belongs to another calendar.", nameof(calendar));
                    _events[index] = (stored.ExternalID, Copy(calendarEvent));
                }
                Console.WriteLine($"!! CALENDARIO {stored.Name}: {calendarEvent.ExternalID} {calendarEvent.Start:yyyy-MM-dd HH:mm}-{calendarEvent.End:HH:mm} {calendarEvent.Name}");
            }
            return Task.CompletedTask;
        }

        public Task AddEventReminderAsync(CalendarEvent calendarEvent, CalendarEventReminder reminder)
        {
            lock (_lock)
            {
                int index = _events.FindIndex(e => e.Event.ExternalID == calendarEvent?.ExternalID);
                if (index < 0) throw new ArgumentException("No such event.", nameof(calendarEvent));
                var stored = _events[index].Event;
                stored.Reminders = (stored.Reminders ?? new List<CalendarEventReminder>()).Concat(new[] { Copy(reminder) }).ToList();
                calendarEvent.Reminders = stored.Reminders.Select(Copy).ToList();
            }
            return Task.CompletedTask;
        }

        public Task<bool> DeleteCalendarAsync(Calendar calendar)
        {
            lock (_lock)
            {
                var stored = _calendars.FirstOrDefault(c => c.ExternalID == calendar?.ExternalID);
                if (stored == null) return Task.FromResult(false);
                if (!stored.CanEditCalendar) throw new UnauthorizedAccessException("Calendar " + stored.Name + " is read-only.");
                _calendars.Remove(stored);
                _events.RemoveAll(e => e.CalendarId == stored.ExternalID);
                return Task.FromResult(true);
            }
        }

        public Task<bool> DeleteEventAsync(Calendar calendar, CalendarEvent calendarEvent)
        {
            if (calendarEvent == null) throw new ArgumentNullException(nameof(calendarEvent));
            lock (_lock)
            {
                var stored = FindCalendar(calendar);
                if (!stored.CanEditEvents) throw new UnauthorizedAccessException("Calendar " + stored.Name + " does not accept events.");
                int removed = _events.RemoveAll(e => e.CalendarId == stored.ExternalID && e.Event.ExternalID == calendarEvent.ExternalID);
                if (removed > 0) Console.WriteLine($"!! CALENDARIO {stored.Name}: {calendarEvent.ExternalID} cancellato");
                return Task.FromResult(removed > 0);
            }
        }

        private Calendar FindCalendar(Calendar calendar)
        {
            if (calendar == null) throw new ArgumentNullException(nameof(calendar));
            return _calendars.FirstOrDefault(c => c.ExternalID == calendar.ExternalID)
                ?? throw new ArgumentException("No calendar with id " + calendar.ExternalID + ".", nameof(calendar));
        }

        private static Calendar Copy(Calendar c) => c == null ? null : new Calendar
        {
            Name = c.Name, ExternalID = c.ExternalID, Color = c.Color, AccountName = c.AccountName,
            CanEditCalendar = c.CanEditCalendar, CanEditEvents = c.CanEditEvents
        };

        private static CalendarEventReminder Copy(CalendarEventReminder r) => new CalendarEventReminder { TimeBefore = r.TimeBefore, Method = r.Method };

        private static CalendarEvent Copy(CalendarEvent e) => e == null ? null : new CalendarEvent
        {
            Name = e.Name, Description = e.Description, Start = e.Start, End = e.End, AllDay = e.AllDay,
            Location = e.Location, ExternalID = e.ExternalID, Reminders = e.Reminders?.Select(Copy).ToList()
        };
    }
}
