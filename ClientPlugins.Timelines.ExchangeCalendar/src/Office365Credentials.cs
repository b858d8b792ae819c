using System;
using System.Globalization;
using System.Linq;
using Microsoft.Identity.Client;

namespace ClientPlugins.Timelines.ExchangeCalendar
{
    /// <summary>
    /// The signed-in Office 365 credentials, shared by the plug-in's services.
    /// </summary>
    public class Office365Credentials
    {
        public string AccessToken { get; set; }

        public DateTime ValidUntilUtc { get; set; }

        public byte[] SerializedTokenCache { get; set; }

        public string SerializedTokenCacheFormat { get; set; }

        public void SetGlobalCredentials(AuthenticationResult result, byte[] serializedTokenCache, string serializedTokenCacheFormat)
        {
            AccessToken = result.AccessToken;
            ValidUntilUtc = result.ExpiresOn.UtcDateTime;
            SerializedTokenCache = serializedTokenCache;
            SerializedTokenCacheFormat = serializedTokenCacheFormat;
        }

        /// <summary>
        /// Reads back what Office365CalendarService.SaveTimeline stores on the timeline.
        /// </summary>
        public void SetGlobalCredentialsFromTimelineOptions(ExchangeCalendarTimeline timeline)
        {
            AccessToken = timeline.AccessToken;
            ValidUntilUtc = string.IsNullOrEmpty(timeline.ValidUntilUtc)
                ? DateTime.MinValue
                : DateTime.Parse(timeline.ValidUntilUtc, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal);
            SerializedTokenCache = timeline.SerializedTokenCache?.Select(b => (byte)b).ToArray();
            SerializedTokenCacheFormat = timeline.SerializedTokenCacheFormat;
        }
    }
}
