/*
 * Turns calendar items in a time range into activities that all share one new group. The public
 * GetEvents picks the source. If the timeline's Properties hold a username and password, it uses
 * the legacy ExchangeCalendarService; otherwise, if there is an access token, it uses the Office
 * 365 service; with neither, it throws. Each item type then goes through its own private overload,
 * and the two overloads run the same steps: build the group, skip some all-day items, and clip
 * timed items to the range.
 */
using Exchange365WS;
using ClientPlugins.Timelines.ExchangeCalendar.LegacyApi;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Groups;
using Finkit.ManicTime.Shared.DayStartShift;
using Finkit.ManicTime.Shared.Helpers;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ClientPlugins.Timelines.ExchangeCalendar
{
    public static class ExchangeCalendarImporter
    {
        public static Activity[] GetEvents(
            ExchangeCalendarTimeline timeline,
            Func<Group> getNewGroup,
            Func<Activity> getNewActivity,
            DateTime from,
            DateTime to,
            Office365CalendarService office365CalenderService,
            Func<string, string> decryptPassword,
            TimeSpan dayStartShift
        ) {
            // Both the Password and Username keys must be present for this path; if either is
            // missing, control falls through to the token check.
            if (timeline.Properties.TryGetValue("Password", out var password)
                && timeline.Properties.TryGetValue("Username", out var username))
            {
                var result = ExchangeCalendarService.GetCalendarItems((string)username, decryptPassword((string)password), from, to);

                return GetEvents(getNewActivity, getNewGroup, result.ToArray(), from, to, dayStartShift);
            }

            if (timeline.AccessToken != null)
            {
                // Result blocks until the asynchronous call completes, and a failure surfaces
                // wrapped in an AggregateException.
                var result = office365CalenderService.GetCalendarItems(from, to, timeline).Result;

                return GetEvents(getNewActivity, getNewGroup, result, from, to, dayStartShift);
            }

            throw new Exception("No login credentials, reauthentication required.");
        }

        private static Activity[] GetEvents(
            Func<Activity> getNewActivity,
            Func<Group> getNewGroup,
            Office365CalendarItem[] calendarItems,
            DateTime from,
            DateTime to,
            TimeSpan dayStartShift
        ) {
            var group = getNewGroup();
            // This must run before the next line, because DisplayKey keeps the group's original
            // DisplayName before it is replaced by the service title.
            group.DisplayKey = group.DisplayName;
            group.DisplayName = ExchangeCalendarService.Title;
            group.SourceId = ExchangeCalendarService.Title;
            group.Color = ColorHelper.RgbValuesToColor(5, 97, 200);

            var result = new List<Activity>();
            for (var i = 0; i < calendarItems.Length; i++)
            {
                var calendarItem = calendarItems[i];
                // An all-day item is kept only when its start equals the value GetShiftedTime
                // gives for from and dayStartShift; every other all-day item is dropped.
                if (calendarItem.isAllDay && from.GetShiftedTime(dayStartShift) != calendarItem.start.dateTime)
                    continue;

                var activity = getNewActivity();
                activity.SourceId = calendarItem.id;

                // For example, subject "Standup", location "Room 4" and categories Blue and Work
                // give "Standup [Room 4] {Blue, Work}"; an empty location or an empty category
                // list adds nothing.
                activity.DisplayName =
                    calendarItem.subject +
                    (string.IsNullOrEmpty(calendarItem.location.displayName) ? "" : " [" + calendarItem.location.displayName + "]") +
                    (calendarItem.categories == null || calendarItem.categories.Count <= 0 ? "" : " {" + string.Join(", ", calendarItem.categories) + "}");
                activity.AdditionalData = calendarItem.subject;
                activity.Group = group;

                // All-day items span the whole requested range and are marked inactive, instead of
                // using their own start and end.
                if (calendarItem.isAllDay)
                {
                    activity.StartTime = from;
                    activity.EndTime = to;
                    activity.IsActive = false;
                }
                else
                {
                    // Timed items are clipped to the range in local time; for example, from 9:00
                    // and to 17:00 with an event from 8:30 to 10:00 gives an activity from 9:00 to
                    // 10:00.
                    activity.StartTime = from > calendarItem.start.dateTime.ToLocalTime() ? from : calendarItem.start.dateTime.ToLocalTime();
                    activity.EndTime = to < calendarItem.end.dateTime.ToLocalTime() ? to : calendarItem.end.dateTime.ToLocalTime();
                }

                result.Add(activity);
            }
            return result.ToArray();
        }

        /// <summary>
        /// Handles legacy CalendarItemType results with the same steps, but converts Start to local
        /// time before the all-day comparison.
        /// </summary>
        private static Activity[] GetEvents(
            Func<Activity> getNewActivity,
            Func<Group> getNewGroup,
            CalendarItemType[] calendarItems,
            DateTime from,
            DateTime to,
            TimeSpan dayStartShift
        ) {
            var group = getNewGroup();
            group.DisplayKey = group.DisplayName;
            group.DisplayName = ExchangeCalendarService.Title;
            group.SourceId = ExchangeCalendarService.Title;
            group.Color = ColorHelper.RgbValuesToColor(5, 97, 200);

            var result = new List<Activity>();
            for (var i = 0; i < calendarItems.Length; i++)
            {
                var calendarItem = calendarItems[i];
                if (calendarItem.IsAllDayEvent && from.GetShiftedTime(dayStartShift) != calendarItem.Start.ToLocalTime())
                    continue;

                var activity = getNewActivity();
                activity.SourceId = calendarItem.ItemId.Id;

                activity.DisplayName =
                    calendarItem.Subject +
                    (string.IsNullOrEmpty(calendarItem.Location) ? "" : " [" + calendarItem.Location + "]") +
                    (calendarItem.Categories == null || calendarItem.Categories.Length == 0 ? "" : " {" + string.Join(", ", calendarItem.Categories) + "}");
                activity.AdditionalData = calendarItem.Subject;
                activity.Group = group;

                if (calendarItem.IsAllDayEvent)
                {
                    activity.StartTime = from;
                    activity.EndTime = to;
                    activity.IsActive = false;
                }
                else
                {
                    activity.StartTime = from > calendarItem.Start.ToLocalTime() ? from : calendarItem.Start.ToLocalTime();
                    activity.EndTime = to < calendarItem.End.ToLocalTime() ? to : calendarItem.End.ToLocalTime();
                }

                result.Add(activity);
            }
            return result.ToArray();
        }
    }
}
