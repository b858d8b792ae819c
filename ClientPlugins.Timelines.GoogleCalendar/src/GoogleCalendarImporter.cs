/*
 * Converts Google Calendar events fetched by GoogleCalendarService into activities grouped by
 * calendar. GetEvents waits for the service's task and creates one group for each returned
 * calendar using the supplied factory. It then maps that calendar's events to activities that
 * point at the group. All-day events are kept only when they fall within the requested range,
 * compared against day-start-shifted dates from the global settings. Timed events are not
 * filtered.
 */
using System;
using System.Linq;
using Finkit.ManicTime.Common;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Groups;
using Finkit.ManicTime.Shared.AppSettings;
using Finkit.ManicTime.Shared.DayStartShift;

namespace ClientPlugins.Timelines.GoogleCalendar;

public class GoogleCalendarImporter
{
    private readonly GoogleCalendarService _googleCalendarService;
    private readonly GlobalAppSettings _globalAppSettings;

    public GoogleCalendarImporter(GoogleCalendarService googleCalendarService, GlobalAppSettings globalAppSettings)
    {
        _googleCalendarService = googleCalendarService;
        _globalAppSettings = globalAppSettings;
    }

    public Activity[] GetEvents(
        string timelineKey, 
        Func<Group> createGroup,
        Func<Activity> createActivity,
        string[] calendarIds,
        DateTime from,
        DateTime to)
    {
        // Blocking on Result means a failed fetch surfaces here as an AggregateException, which
        // the day view loader catches.
        return _googleCalendarService.GetCalendarEvents(timelineKey, from, to, calendarIds).Result
            .SelectMany(calendarGroup =>
            {
                var group = createGroup();
                group.Color = calendarGroup.Color;
                group.DisplayName = calendarGroup.Title;
                // DisplayKey reuses the calendar title, so two calendars with the same title end
                // up with the same key.
                group.DisplayKey = group.DisplayName;
                group.SourceId = calendarGroup.Id;

                var dayStartShift = _globalAppSettings.GetSnapshot(withSourceSnapshots: true).GetDayStartShiftAsTimeSpan();

                return calendarGroup.CalendarEvents
                    .Where(calendarEvent => calendarEvent.IsAllDay
                        ? DateTimeHelper.FromUnshiftedDateTime(calendarEvent.StartTime) >= from.AsStartDate(dayStartShift) &&
                          DateTimeHelper.FromUnshiftedDateTime(calendarEvent.EndTime) <= to.AsStartDate(dayStartShift)
                        : true)
                    .Select(calendarEvent =>
                    {
                        var activity = createActivity();
                        activity.SourceId = calendarEvent.Id;
                        activity.DisplayName = calendarEvent.Summary +
                            (string.IsNullOrEmpty(calendarEvent.Location) ? "" : $" [{calendarEvent.Location}]");
                        activity.Group = group;
                        activity.AdditionalData = calendarEvent.Description;
                        // Clamping to the range is kept only for all-day events. For example, with
                        // from at 06:00, an all-day event starting at 00:00 gets a StartTime of
                        // 06:00.
                        activity.StartTime = from > calendarEvent.StartTime ? from : calendarEvent.StartTime;
                        activity.EndTime = to < calendarEvent.EndTime ? to : calendarEvent.EndTime;

                        // Timed events discard the clamped values and keep their raw start and
                        // end, even when these extend past the range. They are also marked active.
                        if (!calendarEvent.IsAllDay)
                        {
                            activity.StartTime = calendarEvent.StartTime;
                            activity.EndTime = calendarEvent.EndTime;
                            activity.IsActive = true;
                        }

                        return activity;
                    });
            })
            .ToArray();
    }
}
