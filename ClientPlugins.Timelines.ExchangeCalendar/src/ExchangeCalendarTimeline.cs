/*
 * Timeline subclass whose typed properties each read and write the entry in the inherited
 * Properties dictionary that has the same name, so these values are stored with the timeline's
 * other properties. The importer checks AccessToken to choose the Office 365 path, while it reads
 * Password and Username straight from Properties.
 */
using Finkit.ManicTime.Plugins.Timelines;
using System;
using System.Collections.Concurrent;

namespace ClientPlugins.Timelines.ExchangeCalendar
{
    public class ExchangeCalendarTimeline : Timeline
    {
        public int Color
        {
            // Renaming a key string would stop existing stored values from being found under the
            // new name.
            get { return base.GetPropertyValueOrDefault<int>("Color"); }
            set { Properties["Color"] = value; }
        }

        public string AccessToken
        {
            get { return base.GetPropertyValueOrDefault<string>("AccessToken"); }
            set { Properties["AccessToken"] = value; }
        }

        public int[] SerializedTokenCache
        {
            get { return base.GetPropertyValueOrDefault<int[]>("SerializedTokenCache"); }
            set { Properties["SerializedTokenCache"] = value; }
        }

        public string ValidUntilUtc
        {
            get { return base.GetPropertyValueOrDefault<string>("ValidUntilUtc"); }
            set { Properties["ValidUntilUtc"] = value; }
        }

        public string SerializedTokenCacheFormat
        {
            get { return base.GetPropertyValueOrDefault<string>("SerializedTokenCacheFormat"); }
            set { Properties["SerializedTokenCacheFormat"] = value; }
        }

        public string ExchangeCalendarId
        {
            get { return base.GetPropertyValueOrDefault<string>("ExchangeCalendarId"); }
            set { Properties["ExchangeCalendarId"] = value; }
        }

        /// <summary>
        /// Only forwards its arguments to the base Timeline constructor.
        /// </summary>
        public ExchangeCalendarTimeline(
            TimelineType timelineType,
            string typeName,
            string genericTypeName,
            Func<Timeline, string> getDefaultDisplayName
        ) : base(timelineType, typeName, genericTypeName, getDefaultDisplayName) {}
    }
}
