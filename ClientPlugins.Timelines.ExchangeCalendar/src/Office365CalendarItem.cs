using System;
using System.Collections.Generic;

namespace ClientPlugins.Timelines.ExchangeCalendar
{
    /// <summary>
    /// A Microsoft Graph calendar event, named as in Graph's JSON; Start, End and Subject are the
    /// times (read as UTC, which the services ask Graph for) and subject the loaders read.
    /// </summary>
    public class Office365CalendarItem
    {
        public string id { get; set; }

        public string subject { get; set; }

        public string bodyPreview { get; set; }

        public bool isAllDay { get; set; }

        public DateTimeTimeZone start { get; set; }

        public DateTimeTimeZone end { get; set; }

        public ItemLocation location { get; set; }

        public List<string> categories { get; set; }

        public DateTimeOffset Start => new DateTimeOffset(DateTime.SpecifyKind(start.dateTime, DateTimeKind.Utc));

        public DateTimeOffset End => new DateTimeOffset(DateTime.SpecifyKind(end.dateTime, DateTimeKind.Utc));

        public string Subject => subject;

        public class DateTimeTimeZone
        {
            public DateTime dateTime { get; set; }

            public string timeZone { get; set; }
        }

        public class ItemLocation
        {
            public string displayName { get; set; }
        }
    }
}
