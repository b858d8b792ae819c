using System;
using System.Collections.Generic;
using System.Linq;
using ClientPlugins.Timelines.OutlookCalendar;
using ClientPlugins.Timelines.OutlookCalendar.Wizard;
using Finkit.ManicTime.Client.Views;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared.DayStartShift;
using Finkit.ManicTime.Shared.Plugins;
using Xunit;

namespace Tests
{
    public class OutlookCalendarTests
    {
        private const string Type = OutlookCalendarLoaderPlugin.TimelineTypeName;
        private static readonly DateTime Monday = new DateTime(2026, 12, 14);
        private readonly PluginHost _host;

        public OutlookCalendarTests()
        {
            Environment.SetEnvironmentVariable("OUTLOOK_DATA", Host.Data("outlook.json"));
            _host = Host.Load();
        }

        private Timeline Timeline(bool useCategories, params string[] calendarIds) => _host.Timeline(Type,
            ("UseCategories", useCategories),
            ("OutlookCalendars", calendarIds.Select((id, i) => new OutlookCalendar { OutlookCalendarId = id, Name = id, Color = 100 + i }).ToList()));

        private Activity[] DayView(Timeline timeline, DateTime from, DateTime to)
        {
            var (results, error) = _host.DayView(Type, from, to, timeline).Single();
            Assert.Null(error);
            return results[timeline].Activities;
        }

        private static string Line(Activity a) => $"{a.Group.DisplayName}:{a.Group.Color} {a.DisplayName} {a.StartTime:dd HH:mm}-{a.EndTime:dd HH:mm} {a.IsActive}";

        [Fact]
        public void Day_view_shows_the_chosen_calendars_appointments_in_the_period()
        {
            var activities = DayView(Timeline(true, "cal-main", "cal-project"), Monday, Monday.AddDays(1));

            Assert.Equal(new[]
            {
                "cal-main:100 Standup [Room 2] {Team, Daily} 14 09:00-14 09:15 True",
                "cal-main:100 Release 14 23:00-15 00:00 True",
                "cal-project:101 Review {Blue} 14 10:00-14 11:00 True",
            }, activities.Select(Line));
        }

        [Fact]
        public void Categories_only_with_use_categories_and_a_calendar_not_chosen_left_out()
        {
            var activities = DayView(Timeline(false, "cal-project"), Monday, Monday.AddDays(1));

            Assert.Equal(new[] { "cal-project:100 Review 14 10:00-14 11:00 True" }, activities.Select(Line));
        }

        [Fact]
        public void An_all_day_appointment_fills_only_the_period_of_its_own_day_start()
        {
            _host.Settings.DayStartShift = TimeSpan.FromHours(6);
            var timeline = Timeline(false, "cal-main");

            Assert.Equal(new[] { "cal-main:100 Holiday 15 06:00-16 06:00 False" },
                DayView(timeline, Monday.AddDays(1).AddHours(6), Monday.AddDays(2).AddHours(6)).Select(Line));
            Assert.DoesNotContain(DayView(timeline, Monday.AddHours(6), Monday.AddDays(1).AddHours(6)), a => a.DisplayName == "Holiday");
        }

        [Fact]
        public void Search_walks_the_days_newest_first_and_finds_nothing_when_the_first_day_is_after_the_last()
        {
            var fetcher = _host.Registries.ActivityFetchers[Type];
            var timeline = Timeline(false, "cal-main");
            var monday = DateTimeHelper.FromUnshiftedDateTime(Monday);

            Assert.Equal(new[]
            {
                "cal-main:100 Holiday 15 00:00-16 00:00 False",
                "cal-main:100 Release 15 00:00-15 01:00 True",
                "cal-main:100 Release 14 23:00-15 00:00 True",
                "cal-main:100 Standup [Room 2] 14 09:00-14 09:15 True",
            }, fetcher.Enumerate(timeline, monday, monday + 1, null, false).Select(Line));
            Assert.Empty(fetcher.Enumerate(timeline, monday + 1, monday, null, false));
        }

        [Fact]
        public void A_timeline_of_another_type_gets_a_null_result_and_its_error_while_the_others_load()
        {
            var other = new Timeline(new TimelineType("test", "Other", () => "Other"), "Other", "Other", t => "Other");
            var outlook = Timeline(false, "cal-project");

            var callbacks = _host.DayView(Type, Monday, Monday.AddDays(1), other, outlook);

            var failed = callbacks.Single(c => c.Results.ContainsKey(other));
            Assert.Null(failed.Results[other]);
            Assert.IsType<InvalidCastException>(failed.Error);
            Assert.Single(callbacks.Single(c => c.Results.ContainsKey(outlook)).Results[outlook].Activities);
        }

        [Fact]
        public void A_calendar_that_is_not_there_is_reported_with_its_error()
        {
            var timeline = Timeline(false, "cal-gone");

            var (results, error) = _host.DayView(Type, Monday, Monday.AddDays(1), timeline).Single();

            Assert.Null(results[timeline]);
            Assert.Contains("cal-gone", error.Message);
        }

        [Fact]
        public void Wizard_lists_the_default_calendar_and_its_sub_folders_and_ticks_the_only_one()
        {
            var wizard = (AddOutlookCalendarSourceTimelineViewModel)_host.Registries.AddTimelineViewModelFactories[Type]();
            wizard.State = new TimelineEditorWizardState();

            wizard.OnViewLoaded(false);

            Assert.Equal(new[] { "Calendar cal-main", "Project cal-project", "Archive cal-archive" },
                wizard.OutlookCalendars.Select(c => $"{c.OutlookCalendarFolder.Name} {c.OutlookCalendarFolder.Id}"));
            Assert.DoesNotContain(wizard.OutlookCalendars, c => c.IsChecked);

            var single = System.IO.Path.GetTempFileName();
            System.IO.File.WriteAllText(single, "{ \"name\": \"Calendar\", \"entryId\": \"only\" }");
            Environment.SetEnvironmentVariable("OUTLOOK_DATA", single);
            wizard.OnViewLoaded(false);

            Assert.True(wizard.OutlookCalendars.Single().IsChecked);
        }
    }
}
