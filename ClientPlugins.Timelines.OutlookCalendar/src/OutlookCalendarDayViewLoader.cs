/*
 * Loads calendar events for day view timelines on a background work item and reports each timeline
 * through the callback as soon as it is done. Each timeline gets its own callback call with a
 * one-entry dictionary, so onLoadComplete can run several times and off the calling thread. A
 * failure for one timeline is logged and reported as a null result with the exception, and the
 * loop then moves on to the next timeline.
 */
using Finkit.ManicTime.Client.Views.DayView;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Folders;
using Finkit.ManicTime.Plugins.Groups;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared.AppSettings;
using Finkit.ManicTime.Shared.DayStartShift;
using Finkit.ManicTime.Shared.Helpers;
using Finkit.ManicTime.Shared.Logging;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ClientPlugins.Timelines.OutlookCalendar;

public class OutlookCalendarDayViewLoader : IDayViewLoader
{
    private readonly ITimelineEntityFactory _timelineEntityFactory;
    private readonly GlobalAppSettings _globalAppSettings;

    public OutlookCalendarDayViewLoader(ITimelineEntityFactory timelineEntityFactory, GlobalAppSettings globalAppSettings)
    {
        _timelineEntityFactory = timelineEntityFactory;
        _globalAppSettings = globalAppSettings;
    }

    public void BeginLoad(Dictionary<Timeline, object> timelinesWithTimestamps, DateTime fromLocalTime, DateTime toLocalTime, Action<Dictionary<Timeline, DayViewLoadResult?>, Exception?> onLoadComplete)
    {
        ThreadHelper.QueueUserWorkItem(() =>
        {
            try
            {
                // Only the keys are used. Each timeline is cast and queried for the whole
                // requested range with the current day start shift.
                foreach (var timeline in timelinesWithTimestamps.Keys)
                {
                    try
                    {
                        var outlookCalendarTimeline = (OutlookCalendarTimeline)timeline;

                        onLoadComplete(new[] { timeline }.ToDictionary(a => a, a => new DayViewLoadResult(
                        OutlookCalendarImporter.GetEvents(outlookCalendarTimeline.OutlookCalendars, outlookCalendarTimeline.UseCategories,
                        () => _timelineEntityFactory.Create<Group>(outlookCalendarTimeline),
                        () => _timelineEntityFactory.Create<Activity>(outlookCalendarTimeline),
                        fromLocalTime, toLocalTime, _globalAppSettings.GetSnapshot().GetDayStartShiftAsTimeSpan()), Array.Empty<Folder>(), null)), null);
                    }
                    catch (Exception ex)
                    {
                        ApplicationLog.WriteError(ex);
                        onLoadComplete(new[] { timeline }.ToDictionary(a => a, a => (DayViewLoadResult?)null), ex);
                    }
                }
            }
            catch (Exception ex)
            {
                ApplicationLog.WriteError(ex);
                onLoadComplete(timelinesWithTimestamps.Keys.ToDictionary(a => a, a => (DayViewLoadResult?)null), ex);
            }
        });
    }
}
