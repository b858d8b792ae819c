using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Finkit.ManicTime.Client.Plugins;
using Finkit.ManicTime.Common.Servers.Repositories;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Groups;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared.AppSettings;
using Finkit.ManicTime.Shared.DayStartShift;

namespace ClientPlugins.Timelines.ExchangeCalendar
{
	/// <summary>
	/// Turns the cached Office 365 calendar items into timeline activities for a requested range,
	/// grouping consecutive meetings that share a subject.
	/// </summary>
	public class ExchangeCalendarActivityFetcher : IActivityFetcher
	{
		private readonly ITimelineEntityFactory timelineEntityFactory;
		private readonly Office365Credentials credentials;
		private readonly Office365CalendarService office365CalenderService;
		private readonly IPE ipe;
		private readonly GlobalAppSettings globalAppSettings;

		public ExchangeCalendarActivityFetcher(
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

		public IEnumerable<Activity> Enumerate(
			Timeline timeline,
			int startDate,
			int endDate,
			string query,
			bool matchAdditionalData)
		{
			Func<Group> groupFactory = () => timelineEntityFactory.Create<Group>(timeline);
			Func<Activity> activityFactory = () => timelineEntityFactory.Create<Activity>(timeline);

			// The int bounds are day numbers: the period runs from the start of the first day to
			// the start of the day after the last, read with the timeline's own credentials. As in
			// the day view, the local times' ticks are compared as UTC. An item is kept when it
			// overlaps the range at all, so a meeting that straddles either bound is still returned.
			TimeSpan dayStartShift = globalAppSettings.GetSnapshot().GetDayStartShiftAsTimeSpan();
			DateTime from = WindowsDayStartShiftHelper.AsStartDateTime(startDate, dayStartShift);
			DateTime to = WindowsDayStartShiftHelper.AsStartDateTime(endDate + 1, dayStartShift);
			office365CalenderService.GetCalendarItems(from, to, (ExchangeCalendarTimeline)timeline).Wait();

			DateTimeOffset minStartDateTimeOffset = new DateTimeOffset(
				from.Ticks,
				TimeSpan.Zero);
			DateTimeOffset maxEndDateTimeOffset = new DateTimeOffset(
				to.Ticks,
				TimeSpan.Zero);

			// Activities are buffered first so the whole set can be sorted before anything is
			// yielded. Because this is an iterator, none of this runs until the caller starts
			// enumerating.
			List<Activity> activities = new List<Activity>();
			// Grouping relies on the order of the service's items. Meetings with the same subject
			// that are not adjacent in that order get separate groups.
			Group group = null;

			// Loop trough the calendar items and create ManicTime activities
			foreach (Office365CalendarItem item in office365CalenderService.Items)
			{
				DateTimeOffset startTime = item.Start;
				DateTimeOffset endTime = item.End;

				// Check if activity not expired
				if (endTime >= minStartDateTimeOffset &&
					startTime <= maxEndDateTimeOffset)
				{
					Activity activity = activityFactory();

					// Set Activity Start/End Time
					activity.StartTime = startTime;
					activity.EndTime = endTime;

					// Set Activity name
					string itemName = item.Subject;

					activity.Description = itemName;
					activity.ResolvedDescription = itemName;

					// Name of the group in this calendar event.
					string groupName = item.Subject;

					// Check if the new activity is less than maximum time away from the first one - we don't want that ManicTime splits up the group
					if (group == null ||
						!group.ResolvedName.Equals(groupName) ||
						activity.StartTime > (group.StartTime + globalAppSettings.TimeMaxGap))
					{
						// A new group starts when the subject changes, or when this activity
						// starts more than TimeMaxGap after the group's first start. For example,
						// with a 2h gap and a group starting at 9:00, a same-subject meeting at
						// 11:30 opens a new group.
						group = groupFactory();

						// Set the time of the first group that begins the collection of splitted activities.
						group.StartTime = activity.StartTime;
						group.ResolvedName = groupName;
						group.Description = groupName;
					}

					// A group's end follows the last activity added to it, so it can move earlier
					// if that activity ends sooner than a previous one.
					group.EndTime = activity.EndTime;
					activity.Group = group;

					// Characterize activity
					ipe.CharacterizeActivity(activity);

					activities.Add(activity);
				}
			}

			// Sorting by end time can interleave activities from different groups. The group
			// assignments were already fixed in service order above.
			foreach (Activity activity in activities.OrderBy(a => a.EndTime))
			{
				yield return activity;
			}
		}
	}
}
