/*
 * Holds a calendar folder's name and id, both nullable and settable.
 */
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Shared;

namespace ClientPlugins.Timelines.OutlookCalendar
{
    public class OutlookCalendarFolder
    {
        public string? Name { get; set; }

        public string? Id { get; set; }
    }
}
