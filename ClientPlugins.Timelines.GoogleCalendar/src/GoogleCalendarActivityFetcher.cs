/*
 * Streams Google Calendar events for a timeline as activities, walking day by day from the end
 * date back to the start date and asking the importer for each day's events, so results come
 * newest first.
 */
using Finkit.ManicTime.Client.Plugins;
using Finkit.ManicTime.Common;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Groups;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared.AppSettings;
using Finkit.ManicTime.Shared.DayStartShift;
using System.Collections.Generic;
using System.Linq;

namespace ClientPlugins.Timelines.GoogleCalendar;
public class GoogleCalendarActivityFetcher : IActivityFetcher
{
    public GoogleCalendarActivityFetcher(
        ITimelineEntityFactory timelineEntityFactory,
        GoogleCalendarImporter googleCalendarImporter,
        GlobalAppSettings globalAppSettings)
    {
        _timelineEntityFactory = timelineEntityFactory;
        _googleCalendarImporter = googleCalendarImporter;
        _globalAppSettings = globalAppSettings;
    }

    /// <summary>
    /// Runs lazily as an iterator, so the importer is called for a day only when enumeration
    /// reaches it; nothing is yielded when startDate exceeds endDate.
    /// </summary>
    public IEnumerable<Activity> Enumerate(Timeline timeline, int startDate, int endDate,
                                           string query, bool matchAdditionalData)
    {
        var day = endDate;
        var dayStartShift = _globalAppSettings.GetSnapshot().GetDayStartShiftAsTimeSpan();

        // For startDate 5 and endDate 7, the loop queries days 7, 6 and 5.
        while (day >= startDate)
        {
            // Throws InvalidCastException if the timeline is not a GoogleCalendarTimeline.
            var googleCalendarTimeline = (GoogleCalendarTimeline)timeline;
            // Each window runs from this day's shifted start to the next day's shifted start, so
            // consecutive windows meet end to start.
            var events = _googleCalendarImporter.GetEvents(googleCalendarTimeline.TimelineKey,
                () => _timelineEntityFactory.Create<Group>(timeline),
                () => _timelineEntityFactory.Create<Activity>(timeline),
                googleCalendarTimeline.CalendarsToShow,
                WindowsDayStartShiftHelper.AsStartDateTime(day, dayStartShift),
                WindowsDayStartShiftHelper.AsStartDateTime(day + 1, dayStartShift));

            // Sorting by descending end time keeps the newest-first order within each day too.
            foreach (var evt in events.OrderByDescending(a => a.EndTime))
                yield return evt;

            day = day - 1;
        }
    }
    private readonly ITimelineEntityFactory _timelineEntityFactory;
    private readonly GoogleCalendarImporter _googleCalendarImporter;
    private readonly GlobalAppSettings _globalAppSettings;
}
