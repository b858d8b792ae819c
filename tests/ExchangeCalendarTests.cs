using System;
using System.Linq;
using ClientPlugins.Timelines.ExchangeCalendar;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Groups;
using Finkit.ManicTime.Shared.DayStartShift;
using Finkit.ManicTime.Shared.Plugins;
using Xunit;

namespace Tests
{
    /// <summary>Runs against the cloud services stand-in, started with tests/data/cloud.json.</summary>
    public class ExchangeCalendarTests
    {
        private const string Type = ExchangeCalendarLoaderPluginConstants.TimelineTypeName;
        private static readonly DateTime Monday = new DateTime(2026, 12, 14);
        private readonly PluginHost _host = Host.Load();

        /// <summary>A timeline holding the access token as the wizard saves it after a sign-in.</summary>
        private ExchangeCalendarTimeline Timeline(string accessToken = "graph-access") =>
            (ExchangeCalendarTimeline)_host.Timeline(Type, ("AccessToken", accessToken), ("ValidUntilUtc", "2099-01-01T00:00:00.0000000Z"));

        /// <summary>Each activity with the number of its group, in order of appearance.</summary>
        private static string[] Lines(Activity[] activities)
        {
            var groups = activities.Select(a => a.Group).Distinct().ToList();
            return activities.Select(a => $"#{groups.IndexOf(a.Group) + 1} {a.Group.ResolvedName ?? a.Group.DisplayName} {a.DisplayName ?? a.Description} " +
                $"{a.StartTime:dd HH:mm}-{a.EndTime:dd HH:mm} {a.IsActive}").ToArray();
        }

        private Activity[] Import(ExchangeCalendarTimeline timeline, DateTime from, DateTime to) =>
            ExchangeCalendarImporter.GetEvents(timeline, () => _host.Registries.Create<Group>(timeline), () => _host.Registries.Create<Activity>(timeline),
                from, to, _host.Container.GetInstance<Office365CalendarService>(), password => password, _host.Settings.DayStartShift);

        [Fact]
        public void Day_view_groups_meetings_of_one_subject_until_the_gap_is_passed()
        {
            var timeline = Timeline();

            var (results, error) = _host.DayView(Type, Monday, Monday.AddDays(1), timeline).Single();

            Assert.Null(error);
            Assert.Equal(new[]
            {
                "#1 Planning Planning 14 09:00-14 10:00 True",
                "#1 Planning Planning 14 10:30-14 11:00 True",
                "#2 Lunch Lunch 14 12:00-14 12:45 True",
                "#3 Planning Planning 14 11:30-14 14:00 True",
            }, Lines(results[timeline].Activities));
        }

        [Fact]
        public void Search_reads_the_days_from_the_first_to_the_last_ordered_by_end()
        {
            var monday = DateTimeHelper.FromUnshiftedDateTime(Monday);
            var fetcher = _host.Registries.ActivityFetchers[Type];

            Assert.Equal(new[] { "Planning", "Planning", "Lunch", "Planning", "Holiday" },
                fetcher.Enumerate(Timeline(), monday, monday + 1, null, false).Select(a => a.Description));
            Assert.Empty(fetcher.Enumerate(Timeline(), monday - 1, monday - 1, null, false));
        }

        [Fact]
        public void A_refused_token_is_reported_as_a_null_result_with_its_error()
        {
            var timeline = Timeline("not-accepted");

            var (results, error) = _host.DayView(Type, Monday, Monday.AddDays(1), timeline).Single();

            Assert.Null(results[timeline]);
            Assert.Contains("Unauthorized", error.ToString());
        }

        [Fact]
        public void Graph_calendar_view_for_a_token_comes_ordered_by_start()
        {
            var items = OutlookCalendarService.GetCalendarItemsAsync("graph-access", Monday, Monday.AddDays(1)).Result;

            Assert.Equal(new[] { "m1", "m2", "m3", "m4" }, items.Select(i => i.id));
            Assert.ThrowsAny<Exception>(() => OutlookCalendarService.GetCalendarItemsAsync("not-accepted", Monday, Monday.AddDays(1)).Result);
        }

        [Fact]
        public void Importer_reads_a_stored_token_into_one_group_with_location_and_categories_clipped_to_the_period()
        {
            var activities = Import(Timeline(), Monday.AddHours(9.5), Monday.AddHours(13));

            Assert.Equal(new[]
            {
                "#1 Exchange Planning [Room 1] {Blue, Team} 14 09:30-14 10:00 True",
                "#1 Exchange Planning 14 10:30-14 11:00 True",
                "#1 Exchange Lunch 14 12:00-14 12:45 True",
                "#1 Exchange Planning 14 11:30-14 13:00 True",
            }, Lines(activities));
            Assert.Equal(ClientPlugins.Timelines.ExchangeCalendar.LegacyApi.ExchangeCalendarService.Title, activities[0].Group.DisplayName);
        }

        [Fact]
        public void Importer_takes_an_all_day_item_only_for_the_period_that_starts_on_its_day()
        {
            var tuesday = Import(Timeline(), Monday.AddDays(1), Monday.AddDays(2));
            var fromMonday = Import(Timeline(), Monday, Monday.AddDays(2));

            Assert.Equal(new[] { "#1 Exchange Holiday 15 00:00-16 00:00 False" }, Lines(tuesday));
            Assert.DoesNotContain(fromMonday, a => a.DisplayName == "Holiday");
        }

        [Fact]
        public void Importer_without_credentials_asks_to_sign_in_again()
        {
            var timeline = (ExchangeCalendarTimeline)_host.Timeline(Type);

            var error = Assert.Throws<Exception>(() => Import(timeline, Monday, Monday.AddDays(1)));
            Assert.Equal("No login credentials, reauthentication required.", error.Message);
        }
    }
}

namespace Tests
{
    /// <summary>The legacy path: a stored user name and password through Exchange Web Services.</summary>
    public class ExchangeWebServicesTests
    {
        private static readonly DateTime Monday = new DateTime(2026, 12, 14);
        private readonly Finkit.ManicTime.Shared.Plugins.PluginHost _host = Host.Load();

        private Activity[] Import(string password, DateTime from, DateTime to)
        {
            var timeline = (ExchangeCalendarTimeline)_host.Timeline(ExchangeCalendarLoaderPluginConstants.TimelineTypeName,
                ("Username", "pat@example.com"), ("Password", "encrypted:" + password));
            return ExchangeCalendarImporter.GetEvents(timeline, () => _host.Registries.Create<Group>(timeline), () => _host.Registries.Create<Activity>(timeline),
                from, to, null, stored => stored.Substring("encrypted:".Length), TimeSpan.Zero);
        }

        private static string Line(Activity a) => $"{a.Group.DisplayName} {a.DisplayName} {a.StartTime:dd HH:mm}-{a.EndTime:dd HH:mm} {a.IsActive}";

        [Fact]
        public void Importer_reads_the_mailbox_with_the_decrypted_password()
        {
            Assert.Equal(new[]
            {
                "Exchange Review [Room 3] {Red} 14 09:00-14 10:00 True",
                "Exchange Late call 14 23:00-15 00:00 True",
            }, Import("s3cret", Monday, Monday.AddDays(1)).Select(Line));
            Assert.Equal(new[]
            {
                "Exchange Late call 15 00:00-15 01:00 True",
                "Exchange Offsite 15 00:00-16 00:00 False",
            }, Import("s3cret", Monday.AddDays(1), Monday.AddDays(2)).Select(Line));
        }

        [Fact]
        public void An_all_day_item_is_taken_only_for_the_period_that_starts_on_its_day()
        {
            Assert.DoesNotContain(Import("s3cret", Monday, Monday.AddDays(2)), a => a.DisplayName == "Offsite");
        }

        [Fact]
        public void A_period_without_items_gives_none()
        {
            Assert.Empty(Import("s3cret", Monday.AddDays(3), Monday.AddDays(4)));
        }

        [Fact]
        public void An_error_response_surfaces_as_the_importers_error()
        {
            var error = Assert.Throws<Exception>(() => Import("s3cret", Monday.AddDays(1), Monday));

            Assert.StartsWith("A request to Exchange ended with an error ErrorCalendarEndDateIsEarlierThanStartDate", error.Message);
        }

        [Fact]
        public void A_wrong_password_is_refused()
        {
            Assert.ThrowsAny<System.ServiceModel.CommunicationException>(() => Import("wrong", Monday, Monday.AddDays(1)));
        }
    }
}
