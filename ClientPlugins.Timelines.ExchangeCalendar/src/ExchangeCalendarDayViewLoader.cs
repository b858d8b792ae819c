/*
 * Loads Office 365 calendar entries for the day view on a worker thread. BeginLoad takes the first
 * timeline key, has the calendar service fetch the requested period, then reads the service's
 * Items and turns each item overlapping the period into an activity. Consecutive items with the
 * same subject share a group while each starts within TimeMaxGap of the group's start. The
 * activity array is handed to onLoadComplete for every timeline key; without a timeline, or on an
 * exception, each key maps to null instead.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Finkit.ManicTime.Client.Views.DayView;
using Finkit.ManicTime.Common.Servers.Repositories;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Folders;
using Finkit.ManicTime.Plugins.Groups;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared.AppSettings;
using Finkit.ManicTime.Shared.Helpers;

namespace ClientPlugins.Timelines.ExchangeCalendar
{
	public class ExchangeCalendarDayViewLoader : IDayViewLoader
    {
	    private readonly ITimelineEntityFactory timelineEntityFactory;
	    private readonly Office365Credentials credentials;
	    /// <summary>
	    /// GetCalendarItems fills this service's Items, so the fetch must finish before the loop
	    /// reads them.
	    /// </summary>
	    private readonly Office365CalendarService office365CalenderService;
	    private readonly IPE ipe;
	    private readonly GlobalAppSettings globalAppSettings;

	    public ExchangeCalendarDayViewLoader(
		    ITimelineEntityFactory timelineEntityFactory,
		    Office365Credentials credentials,
		    Office365CalendarService office365CalenderService,
		    IPE ipe,
		    GlobalAppSettings globalAppSettings)
	    {
		    this.timelineEntityFactory = timelineEntityFactory;
		    this.credentials = credentials;
		    this.office365CalenderService = office365CalenderService;
		    this.ipe = ipe;
		    this.globalAppSettings = globalAppSettings;
	    }

        /// <summary>
        /// Returns at once; the outcome arrives through onLoadComplete on a pool thread.
        /// </summary>
        public void BeginLoad(Dictionary<Timeline, object> timelinesWithTimestamps, DateTime fromLocalTime, DateTime toLocalTime, Action<Dictionary<Timeline, DayViewLoadResult>, Exception> onLoadComplete)
        {
            ThreadHelper.QueueUserWorkItem(delegate
            {
                try
                {
                    // Only the first key is fetched, but its activities are later reported for
                    // every key.
                    Timeline timeline = timelinesWithTimestamps.Keys.FirstOrDefault();

                    if (timeline != null)
                    {
                        // The period is read with the timeline's own credentials, which fills
                        // the service's Items.
                        office365CalenderService.GetCalendarItems(fromLocalTime, toLocalTime, (ExchangeCalendarTimeline)timeline).Wait();

                        Func<Group> groupFactory = () => timelineEntityFactory.Create<Group>(timeline);
                        Func<Activity> activityFactory = () => timelineEntityFactory.Create<Activity>(timeline);

                        List<Activity> calendarEvents = new List<Activity>();
                        Group group = null;

                        // The local times' ticks are taken as UTC, so 09:00 local becomes
                        // 09:00+00:00, and each item's instant is compared against that.
                        DateTimeOffset minStartDateTimeOffset = new DateTimeOffset(
                            fromLocalTime.Ticks,
                            TimeSpan.Zero);
                        DateTimeOffset maxEndDateTimeOffset = new DateTimeOffset(
                            toLocalTime.Ticks,
                            TimeSpan.Zero);

                        // Loop trough the calendar items and create ManicTime activities
                        foreach (Office365CalendarItem item in office365CalenderService.Items)
                        {
                            DateTimeOffset startTime = item.Start;
                            DateTimeOffset endTime = item.End;

                            // Inclusive overlap test: for a 00:00 to 24:00 range, a meeting from
                            // 23:30 to 00:30 the next day is kept, as is one ending exactly at
                            // 00:00.
                            if (endTime >= minStartDateTimeOffset &&
                                startTime <= maxEndDateTimeOffset)
                            {
                                // Create an activity
                                Activity activity = activityFactory();

                                // Set Activity Start/End Time
                                activity.StartTime = startTime;
                                activity.EndTime = endTime;

                                // Set Activity name
                                string itemName = item.Subject;

                                activity.Description = itemName;
                                activity.ResolvedDescription = itemName;

                                // Characterize activity
                                ipe.CharacterizeActivity(activity);

                                // Name of the group in this calendar event.
                                string groupName = item.Subject;

                                // Check if the new activity is less than maximum time away from the first one - we don't want that ManicTime splits up the group
                                if (group == null
                                    || !group.ResolvedName.Equals(groupName)
                                    || activity.StartTime > (group.StartTime + globalAppSettings.TimeMaxGap))
                                {
                                    // With TimeMaxGap of 10 minutes and a "Standup" group starting
                                    // at 09:00, a next "Standup" at 09:05 joins it while one at
                                    // 09:20 starts a new group; a different subject in between
                                    // also starts a new one.
                                    group = groupFactory();

                                    // Set the time of the first group that begins the collection of splitted activities.
                                    group.StartTime = activity.StartTime;
                                    group.ResolvedName = groupName;
                                    group.Description = groupName;
                                }

                                // The end is overwritten, not maximised: a 09:00 to 10:00 item
                                // followed by a 09:05 to 09:30 one in the same group leaves it
                                // ending at 09:30.
                                group.EndTime = activity.EndTime;
                                activity.Group = group;

                                calendarEvents.Add(activity);
                            }
                        }

                        Activity[] activities = calendarEvents.ToArray();

                        // Every key receives the same array, with no folders.
                        onLoadComplete(
                            timelinesWithTimestamps.Keys
                                .ToDictionary(a => a, a => new DayViewLoadResult(activities, new Folder[0], null)),
                            null);
                        // Keeps the null-result report below from running after a successful one.
                        return;
                    }

                    // Dictionary keys cannot be null, so this runs only with no keys, and the
                    // dictionary passed on is empty.
                    onLoadComplete(
                        timelinesWithTimestamps.Keys
                            .ToDictionary(a => a, a => ((DayViewLoadResult) null)),
                        null);
                }
                catch (Exception ex)
                {
                    // A failed fetch surfaces here as the AggregateException thrown by Wait,
                    // reported with a null result for each key.
                    onLoadComplete(
                        timelinesWithTimestamps.Keys
                            .ToDictionary(a => a, a => ((DayViewLoadResult) null)),
                        ex);
                }
            });
        }
    }
}
