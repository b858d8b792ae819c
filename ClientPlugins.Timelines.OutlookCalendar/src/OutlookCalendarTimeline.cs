/*
 * Timeline subclass that keeps its chosen calendars and category flag in the base Properties bag
 * under fixed keys.
 */
using System;
using System.Collections.Generic;
using Finkit.ManicTime.Plugins.Timelines;

namespace ClientPlugins.Timelines.OutlookCalendar
{
    public class OutlookCalendarTimeline : Timeline
    {
        public List<OutlookCalendar> OutlookCalendars
        {
            // With no stored list, a new empty list is written through the setter, so items added
            // to the returned list persist.
            get { return GetPropertyValueOrDefault<List<OutlookCalendar>>("OutlookCalendars") ?? (OutlookCalendars = new List<OutlookCalendar>()); }
            set { Properties["OutlookCalendars"] = value; }
        }

        public bool UseCategories
        {
            // A missing value defaults to false and is written back.
            get { return GetPropertyValueOrDefault<bool?>("UseCategories") ?? (UseCategories = false); }
            set { Properties["UseCategories"] = value; }
        }

        public OutlookCalendarTimeline(TimelineType timelineType, string typeName, string genericTypeName, Func<Timeline, string> getDefaultDisplayName) : base(timelineType, typeName, genericTypeName, getDefaultDisplayName)
        {
        }
    }
}
