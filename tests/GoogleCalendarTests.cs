using System;
using System.IO;
using System.Linq;
using System.Threading;
using ClientPlugins.Timelines.GoogleCalendar;
using ClientPlugins.Timelines.GoogleCalendar.Wizard;
using Finkit.ManicTime.Client.Views;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared.DayStartShift;
using Finkit.ManicTime.Shared.Plugins;
using Xunit;

namespace Tests
{
    /// <summary>Runs against the cloud services stand-in, started with tests/data/cloud.json.</summary>
    public class GoogleCalendarTests
    {
        private const string Type = GoogleCalendarLoaderPlugin.TimelineTypeName;
        private static readonly DateTime Monday = new DateTime(2026, 12, 14);
        private readonly string _content = Directory.CreateTempSubdirectory("content").FullName;
        private readonly PluginHost _host;

        public GoogleCalendarTests()
        {
            _host = Host.Load(_content);
        }

        /// <summary>A timeline with the token a finished sign-in leaves under its key: expired, so it is refreshed first.</summary>
        private Timeline Timeline(string refreshToken, params string[] calendars)
        {
            var key = Guid.NewGuid().ToString();
            var store = Directory.CreateDirectory(Path.Combine(_content, "ClientPlugins.Timelines.GoogleCalendar")).FullName;
            File.WriteAllText(Path.Combine(store, "Google.Apis.Auth.OAuth2.Responses.TokenResponse-" + key),
                $"{{\"access_token\":\"expired\",\"token_type\":\"Bearer\",\"expires_in\":3600,\"refresh_token\":\"{refreshToken}\",\"IssuedUtc\":\"2026-01-01T00:00:00Z\"}}");
            var timeline = _host.Timeline(Type, ("selected_calendars", calendars));
            timeline.TimelineKey = key;
            return timeline;
        }

        private static string Line(Activity a) =>
            $"{a.Group.DisplayName}:{a.Group.Color:x} {a.DisplayName} ({a.AdditionalData}) {a.StartTime.ToUniversalTime():dd HH:mm}-{a.EndTime.ToUniversalTime():dd HH:mm} {a.IsActive}";

        private Activity[] DayView(Timeline timeline, DateTime from, DateTime to)
        {
            var (results, error) = _host.DayView(Type, from, to, timeline).Single();
            Assert.Null(error);
            return results[timeline].Activities;
        }

        [Fact]
        public void Day_view_shows_the_chosen_calendars_events_grouped_by_calendar()
        {
            var activities = DayView(Timeline("google-refresh", "work", "home"), Monday, Monday.AddDays(1));

            Assert.Equal(new[]
            {
                "Work:ac725e Standup [Room 2] (Daily) 14 09:00-14 09:15 True",
                "Work:ac725e Release () 14 23:00-15 01:00 True",
                "Home:4986e7 Dentist () 14 16:00-14 17:00 True",
            }, activities.Select(Line));
            Assert.Same(activities[0].Group, activities[1].Group);
        }

        [Fact]
        public void Search_walks_the_days_newest_first()
        {
            var monday = DateTimeHelper.FromUnshiftedDateTime(Monday);

            var activities = _host.Registries.ActivityFetchers[Type].Enumerate(Timeline("google-refresh", "home", "work"), monday, monday + 1, null, false);

            Assert.Equal(new[] { "Holiday", "Release", "Release", "Dentist", "Standup [Room 2]" }, activities.Select(a => a.DisplayName));
        }

        [Fact]
        public void All_day_events_are_kept_only_inside_the_shifted_bounds()
        {
            _host.Settings.DayStartShift = TimeSpan.FromHours(6);
            var timeline = Timeline("google-refresh", "work");

            var tuesday = DayView(timeline, Monday.AddDays(1).AddHours(6), Monday.AddDays(2).AddHours(6));

            // The three-day trip reaches past the period and is left out; the holiday is clipped to it.
            Assert.Equal(new[] { "Work:ac725e Holiday () 15 06:00-16 00:00 True" }, tuesday.Select(Line));
        }

        [Fact]
        public void A_refused_token_is_reported_as_a_null_result_with_its_error()
        {
            var timeline = Timeline("not-accepted", "work");

            var (results, error) = _host.DayView(Type, Monday, Monday.AddDays(1), timeline).Single();

            Assert.Null(results[timeline]);
            Assert.Contains("invalid_grant", error.ToString());
        }

        [Fact]
        public void Editing_a_timeline_whose_token_is_refused_shows_the_error()
        {
            var wizard = (AddGoogleCalendarTimelineViewModel)_host.Registries.AddTimelineViewModelFactories[Type]();
            wizard.State = new TimelineEditorWizardState { EditedTimeline = Timeline("not-accepted", "work") };

            wizard.OnViewLoaded(false);

            Assert.True(SpinWait.SpinUntil(() => wizard.Error != null, TimeSpan.FromSeconds(30)));
            Assert.Contains("invalid_grant", wizard.Error.ToString());
        }
    }
}
