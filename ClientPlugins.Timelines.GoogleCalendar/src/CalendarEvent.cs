/*
 * Converts a Google Calendar API event into a plain event record, treating any event without a
 * start timestamp as all-day and reading its start and end from date-only strings instead.
 */
using Google.Apis.Calendar.v3.Data;
using System;
using System.Globalization;

namespace ClientPlugins.Timelines.GoogleCalendar;

public class CalendarEvent
{
    public string? Id { get; set; }
    public DateTime StartTime { get; set; }
    public DateTime EndTime { get; set; }
    public string? Summary { get; set; }
    public string? Description { get; set; }
    public string? Location { get; set; }
    public bool IsAllDay { get; set; }

    /// <summary>
    /// All-day times come from Date strings parsed exactly as yyyy-MM-dd, giving midnight of that
    /// day; a string in any other format throws.
    /// </summary>
    public static CalendarEvent FromGoogleEvent(Event googleEvent) =>
        new CalendarEvent
            {
                Id = googleEvent.Id,
                Summary = googleEvent.Summary,
                Description = googleEvent.Description,
                Location = googleEvent.Location,
                IsAllDay = googleEvent.Start.DateTime == default,
                StartTime = googleEvent.Start.DateTime ?? DateTime.ParseExact(
                            googleEvent.Start.Date, "yyyy-MM-dd", CultureInfo.InvariantCulture),
                EndTime = googleEvent.End.DateTime ?? DateTime.ParseExact(
                            googleEvent.End.Date, "yyyy-MM-dd", CultureInfo.InvariantCulture),
            };

}
