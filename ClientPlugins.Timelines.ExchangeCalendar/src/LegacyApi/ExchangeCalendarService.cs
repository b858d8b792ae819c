/*
 * Reads the calendar items of an Exchange mailbox over its SOAP web service, signing in with a
 * username and password. GetCalendarItems sets up an HTTPS client with Basic credentials and a
 * calendar view for the date range, capped at 10000 entries. It then hands the client and view to
 * FindCalendarItems, which sends one FindItem request for the calendar folder. FindCalendarItems
 * throws if the first response message is not a success, otherwise it returns the items cast to
 * calendar items.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;

using Exchange365WS;
using System.Net.Http;

namespace ClientPlugins.Timelines.ExchangeCalendar.LegacyApi
{
    public class ExchangeCalendarService
    {
        /// <summary>The name of the group that the mailbox's calendar items are put in.</summary>
        public const string Title = "Exchange";

        public static IEnumerable<CalendarItemType> GetCalendarItems(string username, string password, DateTime from, DateTime to)
        {
            var uri = new Uri(@"https://outlook.office365.com/EWS/Exchange.asmx");            
            var binding = new BasicHttpBinding();
            // Transport mode runs the call over HTTPS, and Basic sends the username and password
            // with each request.
            binding.Security.Mode = BasicHttpSecurityMode.Transport;
            binding.Security.Transport.ClientCredentialType = HttpClientCredentialType.Basic;

            var endpoint = new EndpointAddress(uri);

            var client = new ExchangeServicePortTypeClient(binding, endpoint);            

            client.ClientCredentials.UserName.UserName = username;
            client.ClientCredentials.UserName.Password = password;

            // MaxEntriesReturnedSpecified must be true, or the serializer leaves
            // MaxEntriesReturned out of the request and the cap is not sent.
            var view = new CalendarViewType {
                StartDate = from,
                EndDate = to,
                MaxEntriesReturned = 10000,
                MaxEntriesReturnedSpecified = true
            };            

            // The channel is closed once the items are read, or aborted when the call failed.
            try
            {
                var items = FindCalendarItems(client, view);
                client.Close();
                return items;
            }
            catch
            {
                // Abort is used instead of Close because Close on a faulted channel can throw
                // again; the bare throw rethrows the original exception with its stack.
                client.Abort();
                throw;
            }
        }

        private static IEnumerable<CalendarItemType> FindCalendarItems(ExchangeServicePortTypeClient client, CalendarViewType view)
        {
            var request = new FindItemType();
            // Shallow searches only the calendar folder itself, not its subfolders.
            request.Traversal = ItemQueryTraversalType.Shallow;

            request.ItemShape = new ItemResponseShapeType() { 
                BaseShape = DefaultShapeNamesType.Default,
            };

            request.ParentFolderIds = new DistinguishedFolderIdType[] {
                new DistinguishedFolderIdType()
            };
            // Picks the mailbox's well-known calendar folder by name instead of by folder id.
            request.ParentFolderIds[0].Id = DistinguishedFolderIdNameType.calendar;

            request.Item = view;

            var result = client.FindItem(new FindItemRequest(null, null, null, null, DateTimePrecisionType.Seconds, null, request));

            // The request names a single folder, so only the first response message is checked.
            if (result.FindItemResponse1.ResponseMessages.Items[0].ResponseClass != ResponseClassType.Success)
            {
                throw new Exception(string.Format("A request to Exchange ended with an error {0}: {1}.", result.FindItemResponse1.ResponseMessages.Items[0].ResponseCode, result.FindItemResponse1.ResponseMessages.Items[0].MessageText));
            }

            var findItemMessage = (result.FindItemResponse1.ResponseMessages.Items[0] as FindItemResponseMessageType);

            var folder = (findItemMessage.RootFolder.Item as ArrayOfRealItemsType);

            // Items is null when no entries fall in the range; an empty array is returned instead
            // of failing in Cast.
            if(folder.Items == null)
            {
                return new CalendarItemType[0];
            }

            return folder.Items.Cast<CalendarItemType>();
        }
    }
}
