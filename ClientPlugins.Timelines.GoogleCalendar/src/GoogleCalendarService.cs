using Google;
using Google.Apis.Auth.OAuth2;
using Google.Apis.Calendar.v3;
using Google.Apis.Calendar.v3.Data;
using Google.Apis.Services;
using Google.Apis.Util.Store;
using System;
using System.Linq;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Finkit.ManicTime.Common.Log;
using Finkit.ManicTime.Shared.Helpers;
using System.Windows.Media;
using ClientPlugins.Timelines.GoogleCalendar.Wizard;

namespace ClientPlugins.Timelines.GoogleCalendar
{
    public class GoogleCalendarService
    {
        private readonly FileDataStore _store;
        
        private readonly string _requestKey;
        private readonly string _clientKey;

        private IDictionary<string, ColorDefinition> _calendarColors;
        public IDictionary<string, ColorDefinition> CalendarColors { get => _calendarColors; set => _calendarColors = value; }

        public GoogleCalendarService(string keyPath)
        {
            _requestKey = "aHR0cHM6Ly93d3cuZ29vZ2xlYXBpcy5jb20vYXV0aC9jYWxlbmRhci5yZWFkb25seQ==";
            _clientKey = "MzkzMTIyNTI4MTA4LWRoYXExYm9uMzU5bWdnNTZ2OXI0Z2ZtdmMzcmpidjd1LmFwcHMuZ29vZ2xldXNlcmNvbnRlbnQuY29t";
            // The true flag makes keyPath a full folder path rather than one relative to the
            // user's application data folder.
            _store = new FileDataStore(keyPath, true);
        }

        public async Task GetColors(string timelineKey)
        {
            var credential =  await GetCredentialsAsync(timelineKey, CancellationToken.None);

            // Create Google Calendar API service.
            var service = new CalendarService(new BaseClientService.Initializer()
            {
                HttpClientInitializer = credential,
                ApplicationName = TimelineKey.GetString()
            });

            var cRequest = service.Colors.Get();
            var cResponse = await cRequest.ExecuteAsync();

            // Only the calendar palette is kept, keyed by colour id. The event palette in the
            // response is discarded.
            _calendarColors = cResponse.Calendar;
        }

        /// <summary>
        /// Method for getting close of user, but only when it is a first time that is calling. After that date is
        /// saved in storage and it is read.
        /// </summary>
        /// <param name="timelineKey">Organization key to create secure store for timeline</param>
        /// <param name="cancellationToken">object used to freeing resource</param>
        public async Task<UserCredential> GetCredentialsAsync(string timelineKey, CancellationToken cancellationToken)
        {
            try
            {
                var secrets = new ClientSecrets
                {
                    ClientId = _clientKey,
                    ClientSecret = _requestKey
                };

                // The read-only scope is part of the stored authorization. Changing it means a
                // token saved under the old scope no longer matches it.
                var scopes = new[] { CalendarService.Scope.CalendarReadonly };

                
                #pragma warning disable CA1416 // Validate platform compatibility
                // The broker looks up a stored token under timelineKey in _store first. Only when
                // none is found does it start an interactive sign-in and save the result there, so
                // each timeline key keeps its own sign-in.
                UserCredential credential = await GoogleWebAuthorizationBroker
                    .AuthorizeAsync(secrets, scopes, timelineKey, cancellationToken, _store)
                    .ConfigureAwait(continueOnCapturedContext: false);

                return credential;
            }
            catch (ArgumentException)
            {
                throw new Exception($@"Check your internet connection, if yes, try to fix problem manualy. 
See steps on <a href=""https://github.com/calnoria/ManicTime-GoogleCalendar/issues/61"">issue on github</a>.");
            }
        }

        /// <summary>
        /// Gets set of events for given date range.
        /// </summary>
        /// <param name="from">Start of date range</param>
        /// <param name="to">End of date range</param>
        /// <param name="calendarIds">If not null returns events only from calendars with these ids</param>
        public async Task<CalendarGroup[]> GetCalendarEvents(string timelineKey, DateTime from, DateTime to, string[] calendarIds)
        {
            // The colour palette is fetched only on the first call. After that it is reused for
            // the lifetime of this instance, or until CalendarColors is replaced.
            if (_calendarColors == null)
                await GetColors(timelineKey);

            var credential = await GetCredentialsAsync(timelineKey, CancellationToken.None);

            // Create Google Calendar API service.
            var service = new CalendarService(new BaseClientService.Initializer()
            {
                HttpClientInitializer = credential,
                ApplicationName = TimelineKey.GetString()
            });

            var calendarList = await service.CalendarList.List().ExecuteAsync();
            // A null calendarIds selects every listed calendar, while an empty array selects none
            // and yields an empty result.
            var calendars = calendarList.Items.Where(c => calendarIds == null || calendarIds.Contains(c.Id));
            var calendarGroups = new List<CalendarGroup>();

            foreach (var calendar in calendars)
            {
                // One events request is made per selected calendar, awaited one after another, so
                // the total time grows with the number of calendars.
                var events = await GetCalendarEvents(service, calendar.Id, from, to);

                var calendarGroup = new CalendarGroup()
                {
                    Id = calendar.Id,
                    Title = calendar.Summary,
                    Color = ColorHelper.ToRgb(_calendarColors[calendar.ColorId].Background),
                    CalendarEvents = events.Items.Select(CalendarEvent.FromGoogleEvent).ToArray()
                };

                calendarGroups.Add(calendarGroup);
            }

            return calendarGroups.ToArray();
        }

        /// <summary>
        /// Gets events for given calendar ID and given date range.
        /// </summary>
        /// <param name="service">Calendar service implementation</param>
        /// <param name="calendarId">Calendar ID</param>
        /// <param name="from">Start of date range</param>
        /// <param name="to">End of date range</param>
        public async Task<Events> GetCalendarEvents(CalendarService service, string calendarId, DateTime from, DateTime to)
        {
            // Define parameters of request.
            var request = service.Events.List(calendarId);
            request.TimeMin = from;
            request.TimeMax = to;
            // Recurring events are expanded into separate occurrences, so each occurrence inside
            // the range arrives as its own event instead of one master event with a recurrence
            // rule.
            request.SingleEvents = true;

            // List events. They come a page at a time, so each later page's events are added to the
            // first page's until no page follows.
            var events = await request.ExecuteAsync();
            while (events.NextPageToken != null)
            {
                request.PageToken = events.NextPageToken;
                var page = await request.ExecuteAsync();
                events.Items = events.Items.Concat(page.Items).ToList();
                events.NextPageToken = page.NextPageToken;
            }

            return events;
        }

        public async Task<GoogleCalendarListItem[]> GetCalendarList(string timelineKey)
        {
                var credential =  await GetCredentialsAsync(timelineKey, CancellationToken.None);

                // Create Google Calendar API service.
                var service = new CalendarService(new BaseClientService.Initializer()
                {
                    HttpClientInitializer = credential,
                    ApplicationName = TimelineKey.GetString()
                });

                var calendarList = await service.CalendarList.List().ExecuteAsync();

                return calendarList.Items.Select(ToGoogleCalendarListItem).ToArray();
        }

        private System.Windows.Media.Color ToWindowsMediaColor(int a)
        {
            // The int is read as 0xAARRGGBB. For example, 0xFF3366CC gives A=255, R=0x33, G=0x66
            // and B=0xCC, and these are copied one by one into the WPF colour type.
            var drawingColor = System.Drawing.Color.FromArgb(a);
            return System.Windows.Media.Color.FromArgb(drawingColor.A, drawingColor.R, drawingColor.G, drawingColor.B);
        }
        private GoogleCalendarListItem ToGoogleCalendarListItem(CalendarListEntry arg)
        {
            return new GoogleCalendarListItem()
            {
                IsChecked = false,
                Summary = arg.Summary,
                Id = arg.Id,
                Description = arg.Description,
                BackgroundColor = new SolidColorBrush(ToWindowsMediaColor(ColorHelper.ToArgb(arg.BackgroundColor)))
            };
        }

    }
}
