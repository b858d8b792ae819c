/*
 * Enumerates calendar activities over a range of days, newest first, and yields them lazily.
 * Enumerate walks the day numbers from endDate down to startDate. For each day it asks
 * OutlookCalendarImporter for the events in that day's window, shifted by the day start setting,
 * and yields them sorted by end time descending. The entity factory creates the Group and Activity
 * objects bound to the timeline.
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

namespace ClientPlugins.Timelines.OutlookCalendar;

public class OutlookCalendarActivityFetcher : IActivityFetcher
{
    private readonly ITimelineEntityFactory _timelineEntityFactory;
    private readonly GlobalAppSettings _globalAppSettings;

    public OutlookCalendarActivityFetcher(ITimelineEntityFactory timelineEntityFactory, GlobalAppSettings globalAppSettings)
    {
        _timelineEntityFactory = timelineEntityFactory;
        _globalAppSettings = globalAppSettings;
    }

    public IEnumerable<Activity> Enumerate(Timeline timeline, int startDate, int endDate, string? query, bool matchAdditionalData)
    {
        // Because this is an iterator, this cast runs only when enumeration starts; a timeline of
        // another type throws InvalidCastException at that point.
        var outlookCalendarTimeline = (OutlookCalendarTimeline)timeline;
        var dayStartShift = _globalAppSettings.GetSnapshot().GetDayStartShiftAsTimeSpan();

        // For startDate 5 and endDate 7, days 7, 6 and 5 are read in that order; if startDate is
        // greater than endDate, nothing is yielded.
        for (var i = endDate; i >= startDate; i--)
        {
            var events = OutlookCalendarImporter.GetEvents(outlookCalendarTimeline.OutlookCalendars, outlookCalendarTimeline.UseCategories,
                () => _timelineEntityFactory.Create<Group>(outlookCalendarTimeline),
                () => _timelineEntityFactory.Create<Activity>(outlookCalendarTimeline),
                WindowsDayStartShiftHelper.AsStartDateTime(i, dayStartShift),
                WindowsDayStartShiftHelper.AsStartDateTime(i + 1, dayStartShift), dayStartShift);

            foreach (var @event in events.OrderByDescending(x => x.EndTime))
            {
                yield return @event;
            }
        }
    }
}
