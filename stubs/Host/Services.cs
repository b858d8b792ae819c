// Stand-in for the host's services that the plug-ins are handed: translations (a key translates
// to itself), help topics, settings, the loader and fetcher contracts, and small helpers.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Folders;
using Finkit.ManicTime.Plugins.Timelines;

namespace Finkit.ManicTime.Common
{
    public interface ITranslator
    {
        string GetTranslation(string key);
    }

    public class Translator : ITranslator
    {
        public string GetTranslation(string key) => key;
    }

    public static class WebTopics
    {
        public const string HelpAddOutlookTimeline = "help/add-outlook-timeline";
        public const string HelpAddGoogleTimeline = "help/add-google-timeline";
        public const string HelpAddExchangeTimeline = "help/add-exchange-timeline";
    }
}

namespace Finkit.ManicTime.Common.Localization
{
    public class Translation
    {
        public static Translation Current { get; } = new Translation();

        public string this[string key] => key;
    }

    /// <summary>Translation keys.</summary>
    public static class Translations
    {
        public static class TimelineEditor
        {
            public const string CalendarNotSelected = "TimelineEditor_CalendarNotSelected";

            public static class Category
            {
                public const string GoogleCalendar = "TimelineEditor_Category_GoogleCalendar";
            }
        }

        public static class Wizard
        {
            public static class Step
            {
                public const string Name = "Wizard_Step_Name";
            }
        }
    }
}

namespace Finkit.ManicTime.Shared.AppSettings
{
    public class GlobalAppSettings
    {
        public TimeSpan DayStartShift { get; set; }

        public GlobalAppSettingsSnapshot GetSnapshot(string profile = null, bool withSourceSnapshots = false) => new GlobalAppSettingsSnapshot(DayStartShift);
    }

    public class GlobalAppSettingsSnapshot
    {
        private readonly TimeSpan _dayStartShift;

        public GlobalAppSettingsSnapshot(TimeSpan dayStartShift)
        {
            _dayStartShift = dayStartShift;
        }

        public TimeSpan GetDayStartShiftAsTimeSpan() => _dayStartShift;
    }
}

namespace Finkit.ManicTime.Shared.DayStartShift
{
    /// <summary>Day numbers count days from 0001-01-01; a day starts at its midnight plus the shift.</summary>
    public static class WindowsDayStartShiftHelper
    {
        public static DateTime AsStartDateTime(int day, TimeSpan dayStartShift) => new DateTime(day * TimeSpan.TicksPerDay) + dayStartShift;

        /// <summary>The day that <paramref name="time"/> falls in, once the shift is taken off.</summary>
        public static int AsStartDate(this DateTime time, TimeSpan dayStartShift) => DateTimeHelper.FromUnshiftedDateTime(time.GetShiftedTime(dayStartShift));

        public static DateTime GetShiftedTime(this DateTime time, TimeSpan dayStartShift) => time - dayStartShift;
    }

    public static class DateTimeHelper
    {
        public static int FromUnshiftedDateTime(DateTime time) => (int)(time.Ticks / TimeSpan.TicksPerDay);
    }
}

namespace Finkit.ManicTime.Shared.Helpers
{
    public static class ThreadHelper
    {
        public static void QueueUserWorkItem(Action action) => ThreadPool.QueueUserWorkItem(_ => action());
    }

    public static class Clock
    {
        public static DateTime Now() => DateTime.Now;
    }

    /// <summary>Colours as ints: 0xRRGGBB, or 0xAARRGGBB where an alpha is asked for.</summary>
    public static class ColorHelper
    {
        public static int RgbValuesToColor(byte red, byte green, byte blue) => (red << 16) | (green << 8) | blue;

        /// <summary>"#rrggbb" as 0xRRGGBB.</summary>
        public static int ToRgb(string color) => int.Parse(color.TrimStart('#'), NumberStyles.HexNumber);

        /// <summary>"#rrggbb" as an opaque 0xAARRGGBB.</summary>
        public static int ToArgb(string color) => unchecked((int)0xFF000000) | ToRgb(color);
    }

    public static class TimelineKey
    {
        /// <summary>The running program's own name.</summary>
        public static string GetString() => System.Reflection.Assembly.GetEntryAssembly()?.GetName().Name ?? AppDomain.CurrentDomain.FriendlyName;
    }
}

namespace Finkit.ManicTime.Shared
{
    public static class EnumerableExtensions
    {
        public static void Each<T>(this IEnumerable<T> items, Action<T> action)
        {
            foreach (var item in items)
                action(item);
        }
    }
}

namespace Finkit.ManicTime.Client.Views.DayView
{
    public class DayViewLoadResult
    {
        public DayViewLoadResult(Activity[] activities, Folder[] folders, object newTimestamp)
        {
            Activities = activities;
            Folders = folders;
            NewTimestamp = newTimestamp;
        }

        public Activity[] Activities { get; }

        public Folder[] Folders { get; }

        public object NewTimestamp { get; }
    }

    public interface IDayViewLoader
    {
        /// <summary>Loads the period off the calling thread, calling back once or more with results.</summary>
        void BeginLoad(Dictionary<Timeline, object> timelinesWithTimestamps, DateTime fromLocalTime, DateTime toLocalTime,
            Action<Dictionary<Timeline, DayViewLoadResult>, Exception> onLoadComplete);
    }
}

namespace Finkit.ManicTime.Client.Plugins
{
    public interface IActivityFetcher
    {
        IEnumerable<Activity> Enumerate(Timeline timeline, int startDate, int endDate, string query, bool matchAdditionalData);
    }
}
