/*
 * Gets the signed-in user's calendar entries between two dates from Microsoft Graph, using a
 * bearer token. The JSON reply is deserialized into GraphResult, and its value list is returned.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text.Json.Serialization;
using System.Text.Json;
using System.Threading.Tasks;

namespace ClientPlugins.Timelines.ExchangeCalendar
{
    public class OutlookCalendarService
    {
        public static async Task<IEnumerable<Office365CalendarItem>> GetCalendarItemsAsync(string accessToken, DateTime from, DateTime to)
        {            
            using (var httpClient = new HttpClient())
            {                
                // The o format writes the dates in round-trip ISO 8601; $select limits the fields
                // returned, and $top caps this one response at 2000 entries ordered by start.
                var serviceUri = new Uri(@$"https://graph.microsoft.com/v1.0/me/calendarview?$select=subject,bodypreview,start,end,isAllDay,id&$top=2000&$orderby=start&startdatetime={from:o}&enddatetime={to:o}");
                
                httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);

                var response = await httpClient.GetAsync(serviceUri);

                // A non-success status throws HttpRequestException before the body is read.
                response.EnsureSuccessStatusCode();                

                var content = await response.Content.ReadAsStringAsync();

                var items = JsonSerializer.Deserialize<GraphResult>(content).value;

                return items;
            }            
        }

        /// <summary>
        /// The property is lower-case because System.Text.Json matches names case-sensitively by
        /// default, and the reply's key is "value".
        /// </summary>
        class GraphResult
        {
            public IEnumerable<Office365CalendarItem> value { get; set; }
        }
    }    
}
