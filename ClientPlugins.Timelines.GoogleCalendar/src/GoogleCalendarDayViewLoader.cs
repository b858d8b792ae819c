/*
 * Loads Google Calendar events for the day view on a queued work item, turning each requested
 * timeline's calendars into activities through GoogleCalendarImporter. Results are reported per
 * timeline: for each key the callback receives a single-entry dictionary holding either the loaded
 * activities or a null result together with the exception that stopped that timeline.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Finkit.ManicTime.Client.Views.DayView;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared.Helpers;

namespace ClientPlugins.Timelines.GoogleCalendar;

public class GoogleCalendarDayViewLoader : IDayViewLoader
{
    private readonly Finkit.ManicTime.Plugins.ITimelineEntityFactory _timelineEntityFactory;
    private readonly GoogleCalendarImporter _googleCalendarImporter;        

    public GoogleCalendarDayViewLoader(
        Finkit.ManicTime.Plugins.ITimelineEntityFactory timelineEntityFactory,
        GoogleCalendarImporter googleCalendarImporter)
    {
        _timelineEntityFactory = timelineEntityFactory;
        _googleCalendarImporter = googleCalendarImporter;
    }

    /// <summary>
    /// Only the dictionary's keys are read; the timestamp values are ignored, and the local time
    /// range goes straight to the importer.
    /// </summary>
    public void BeginLoad(
        Dictionary<Timeline, object?> timelinesWithTimestamps,
        DateTime fromLocalTime,
        DateTime toLocalTime,
        Action<Dictionary<Timeline, DayViewLoadResult?>, Exception?> onLoadComplete)
    {
        ThreadHelper.QueueUserWorkItem(() =>
        {
            try
            {
                foreach (var timeline in timelinesWithTimestamps.Keys)
                {
                    // A failure here, including an InvalidCastException when a key is not a
                    // GoogleCalendarTimeline, is confined to this timeline, so the remaining
                    // timelines still load.
                    try
                    {
                        // The result pairs the imported activities with an empty second collection
                        // and a default third value, and groups and activities are created by the
                        // factory for this timeline.
                        onLoadComplete(new[] { timeline }.ToDictionary(
                            t => t,
                            t => (DayViewLoadResult?)new(
                                _googleCalendarImporter.GetEvents(
                                    ((GoogleCalendarTimeline)t).TimelineKey,
                                    () => _timelineEntityFactory.Create<Finkit.ManicTime.Plugins.Groups.Group>(timeline),
                                    () => _timelineEntityFactory.Create<Finkit.ManicTime.Plugins.Activities.Activity>(timeline),
                                    ((GoogleCalendarTimeline)t).CalendarsToShow,
                                    fromLocalTime,
                                    toLocalTime),
                                [],
                                default)),
                            null);
                    }
                    catch (Exception e)
                    {
                        onLoadComplete(
                            new[] { timeline }.ToDictionary(t => t, t => (DayViewLoadResult?)null),
                            e);
                    }
                }
            }
            catch (Exception e)
            {
                // If anything escapes the per-timeline handling, every timeline is reported with a
                // null result and the same exception.
                onLoadComplete(timelinesWithTimestamps.Keys.ToDictionary(t => t, t => (DayViewLoadResult?)null), e);
            }
        });
    }
}
