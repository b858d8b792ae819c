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

        /// <summary>How far apart two activities of one group may start.</summary>
        public TimeSpan TimeMaxGap { get; set; } = TimeSpan.FromHours(2);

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

    public static class SharedDateTimeHelper
    {
        /// <summary>The time as UTC in round-trip ISO 8601, such as 2026-12-14T09:00:00.0000000Z.</summary>
        public static string FormatIso8601(DateTime time) => time.ToUniversalTime().ToString("o", CultureInfo.InvariantCulture);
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

namespace Finkit.ManicTime.Common.Servers.Repositories
{
    /// <summary>The host's activity characterisation (its tagging rules).</summary>
    public interface IPE
    {
        void CharacterizeActivity(Activity activity);
    }

    /// <summary>Stands in for the host's rules engine: no rules are set up here, so an activity stays as it is.</summary>
    public class PE : IPE
    {
        public void CharacterizeActivity(Activity activity)
        {
        }
    }
}

namespace Finkit.ManicTime.Client.Timelines.Messaging
{
    using System.Threading;
    using System.Threading.Tasks;

    public class SaveTimelineResult
    {
        public long Timestamp { get; set; }
    }

    /// <summary>Stands in for the host's timeline store: keeps each saved timeline by its key and answers a new timestamp.</summary>
    public class TimelinesMessageClient
    {
        private long _timestamp;

        public Dictionary<string, Timeline> Saved { get; } = new Dictionary<string, Timeline>();

        public Task<SaveTimelineResult> SaveTimeline(Timeline timeline, CancellationToken cancellationToken)
        {
            lock (Saved)
                Saved[timeline.TimelineKey ?? ""] = timeline;
            return Task.FromResult(new SaveTimelineResult { Timestamp = Interlocked.Increment(ref _timestamp) });
        }
    }
}

namespace Finkit.ManicTime.Shared.Json
{
    using Newtonsoft.Json;

    public static class JsonSettings
    {
        public static JsonSerializerSettings Default { get; } = new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore };
    }
}
