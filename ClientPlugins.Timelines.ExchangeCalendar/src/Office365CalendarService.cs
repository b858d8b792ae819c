/*
 * Reads calendar events for a time range from Microsoft Graph's calendarview endpoint, follows its
 * paging to the last page, and keeps the combined result in Items. Before reading, a given
 * timeline's credentials are copied into the shared credentials object, and the token is renewed
 * if it is near expiry. After a renewal for a timeline, the new token, expiry and cache are
 * written back onto it and saved through the messaging client.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using Finkit.ManicTime.Client.Timelines.Messaging;
using Finkit.ManicTime.Shared.Helpers;
using Finkit.ManicTime.Shared.Json;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ClientPlugins.Timelines.ExchangeCalendar;

public class Office365CalendarService
{
    private readonly Office365Authentication _authentication;
    private readonly Office365Credentials _credentials;
    
    private readonly TimelinesMessageClient _timelinesMessageClient;

    /// <summary>
    /// The items that GetCalendarItems read last.
    /// </summary>
    public Office365CalendarItem[] Items { get; private set; } = new Office365CalendarItem[0];

    public Office365CalendarService(Office365Credentials globCredentials, Office365Authentication authentication, TimelinesMessageClient timelinesMessageClient)
    {
        _credentials = globCredentials;
        _authentication = authentication;
        _timelinesMessageClient = timelinesMessageClient;
    }

    public async Task<Office365CalendarItem[]> GetCalendarItems(DateTime @from, DateTime to, ExchangeCalendarTimeline timeline = null)
    {
        // A timeline's own stored credentials are the ones its period is read with.
        if (timeline != null)
            _credentials.SetGlobalCredentialsFromTimelineOptions(timeline);
        await TokenRefresh(timeline).ConfigureAwait(false);
        
        // The header is built once, after any renewal, and is reused for every page request.
        var authHeader = new AuthenticationHeaderValue("Bearer", _credentials.AccessToken);
        string resultContent;
        var items = new Office365CalendarItem[0];
        using (var client = new HttpClient())
        {
            client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
            client.DefaultRequestHeaders.Authorization = authHeader;
            // Asks Graph to return event times in UTC.
            client.DefaultRequestHeaders.Add("Prefer", "outlook.timezone=\"Etc/UTC\"");

            // The "o" format writes both bounds as round-trip ISO 8601 values. The events come a
            // page at a time; "@odata.nextLink" is the next page's address while more follow.
            var query = $"https://graph.microsoft.com/v1.0/me/calendarview?startDateTime={from:o}&endDateTime={to:o}";
            while (query != null)
            {
                var response = await client.GetAsync(query).ConfigureAwait(false);
                resultContent = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                if (!response.IsSuccessStatusCode)
                {
                    // A failing page throws before Items is assigned, so Items keeps the result of
                    // the last successful call and no partial list is kept.
                    throw new Exception($"Something went wrong. Result contents: {resultContent}, status code: {response.StatusCode}");
                }
                var jsonObject = JToken.Parse(resultContent);
                var valueObject = jsonObject["value"];
                // Pages are appended in order; for example, a first page of 10 events and a second
                // of 5 give 15 items.
                items = items.Concat(JsonConvert.DeserializeObject<Office365CalendarItem[]>(valueObject.ToString(), JsonSettings.Default)).ToArray();
                query = (string)jsonObject["@odata.nextLink"];
            }
        }
        Items = items;

        return items;
    }

    private async Task TokenRefresh(ExchangeCalendarTimeline timeline)
    {
        // This is true when the token expires less than five minutes from now or has already
        // expired; otherwise the method returns without renewing anything.
        var valid = _credentials.ValidUntilUtc < DateTime.UtcNow + TimeSpan.FromMinutes(5);
        if (!valid)
        {
            return;
        }
        // With no serialized cache there is nothing to refresh from, so full authentication runs;
        // otherwise a silent refresh is tried.
        if (_credentials.SerializedTokenCache == null)
        {
            await _authentication.AuthenticateAsync().ConfigureAwait(false);
        }
        else
        {
            await _authentication.RefreshTokenSilentlyAsync(false).ConfigureAwait(false);
        }

        if (timeline != null)
        {
            SaveTimeline(timeline);
        }
    }

    private void SaveTimeline(ExchangeCalendarTimeline timeline)
    {
        timeline.AccessToken = _credentials.AccessToken;
        timeline.ValidUntilUtc = SharedDateTimeHelper.FormatIso8601(_credentials.ValidUntilUtc);
        // The cache bytes are stored on the timeline as an array of ints, one per byte.
        timeline.SerializedTokenCache = _credentials.SerializedTokenCache.Select(b => (int) b).ToArray();
        timeline.SerializedTokenCacheFormat = _credentials.SerializedTokenCacheFormat;
        // Blocks until the save completes and keeps the timestamp the client returns.
        timeline.Timestamp = _timelinesMessageClient.SaveTimeline(timeline, CancellationToken.None).Result.Timestamp;
    }
}
