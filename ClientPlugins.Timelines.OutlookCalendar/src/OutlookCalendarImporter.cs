using Finkit.ManicTime.Common.Win32.COM;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Groups;
using Finkit.ManicTime.Shared.DayStartShift;
using System;
using System.Collections.Generic;
using System.Globalization;

namespace ClientPlugins.Timelines.OutlookCalendar
{
    /// <summary>
    /// Reads calendars and appointments from the running Outlook through late binding; must stay
    /// in step with the Exchange importer, which applies the same group, naming and clipping rules.
    /// </summary>
    public static class OutlookCalendarImporter
    {
        private const int OlFolderCalendar = 9;

        /// <summary>
        /// The default calendar folder followed by its sub-folders, depth first.
        /// </summary>
        public static List<OutlookCalendarFolder> GetAllCalendarFolders()
        {
            var folders = new List<OutlookCalendarFolder>();
            AddWithSubFolders(GetSession().GetDefaultFolder(OlFolderCalendar), folders);
            return folders;
        }

        private static void AddWithSubFolders(object folder, List<OutlookCalendarFolder> folders)
        {
            dynamic calendarFolder = ReflectionDynamicWrapperExtension.AsDynamic(folder);
            folders.Add(new OutlookCalendarFolder { Name = calendarFolder.Name, Id = calendarFolder.EntryID });

            dynamic subFolders = ReflectionDynamicWrapperExtension.AsDynamic(calendarFolder.Folders);
            // Outlook collections are indexed from 1.
            for (int i = 1; i <= subFolders.Count; i++)
                AddWithSubFolders(subFolders.Item(i), folders);
        }

        /// <summary>
        /// One group per calendar, holding its name, colour and id, and one activity per
        /// appointment that overlaps [from, to].
        /// </summary>
        public static Activity[] GetEvents(
            List<OutlookCalendar> calendars,
            bool useCategories,
            Func<Group> getNewGroup,
            Func<Activity> getNewActivity,
            DateTime from,
            DateTime to,
            TimeSpan dayStartShift)
        {
            dynamic session = GetSession();
            var result = new List<Activity>();
            foreach (var calendar in calendars)
            {
                var group = getNewGroup();
                group.DisplayName = calendar.Name;
                group.DisplayKey = group.DisplayName;
                group.SourceId = calendar.OutlookCalendarId;
                group.Color = calendar.Color;

                dynamic items = ReflectionDynamicWrapperExtension.AsDynamic(
                    ReflectionDynamicWrapperExtension.AsDynamic(session.GetFolderFromID(calendar.OutlookCalendarId)).Items);
                // Recurring appointments are expanded into their occurrences, which needs the
                // items sorted by start first.
                items.Sort("[Start]");
                items.IncludeRecurrences = true;
                dynamic inPeriod = ReflectionDynamicWrapperExtension.AsDynamic(items.Restrict(string.Format(CultureInfo.InvariantCulture,
                    "[Start] < '{0:g}' AND [End] > '{1:g}'", to, from)));

                for (object item = inPeriod.GetFirst(); item != null; item = inPeriod.GetNext())
                {
                    dynamic appointment = ReflectionDynamicWrapperExtension.AsDynamic(item);
                    bool isAllDay = appointment.AllDayEvent;
                    DateTime start = appointment.Start;
                    DateTime end = appointment.End;
                    string subject = appointment.Subject;
                    string location = appointment.Location;
                    string categories = appointment.Categories;

                    // An all-day appointment is taken once, for the period that starts on its day.
                    if (isAllDay && from.GetShiftedTime(dayStartShift) != start)
                        continue;

                    var activity = getNewActivity();
                    activity.SourceId = appointment.EntryID;
                    activity.DisplayName =
                        subject +
                        (string.IsNullOrEmpty(location) ? "" : " [" + location + "]") +
                        (!useCategories || string.IsNullOrEmpty(categories) ? "" : " {" + categories + "}");
                    activity.AdditionalData = subject;
                    activity.Group = group;

                    if (isAllDay)
                    {
                        activity.StartTime = from;
                        activity.EndTime = to;
                        activity.IsActive = false;
                    }
                    else
                    {
                        activity.StartTime = from > start ? from : start;
                        activity.EndTime = to < end ? to : end;
                    }

                    result.Add(activity);
                }
            }
            return result.ToArray();
        }

        private static dynamic GetSession() =>
            ReflectionDynamicWrapperExtension.AsDynamic(
                ReflectionDynamicWrapperExtension.AsDynamic(MarshalEx.GetActiveObject("Outlook.Application")).GetNamespace("MAPI"));
    }
}
