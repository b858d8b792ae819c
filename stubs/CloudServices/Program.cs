// Stand-in for the cloud services that the calendar parts call at fixed addresses (their host
// names point at this machine): it answers their requests from the JSON data file that
// CLOUD_DATA names, and refuses a request without the token that the data accepts.
//
// Google Calendar ("google"): the colour palette, the calendar list and each calendar's events
// for timeMin/timeMax, in Google's own shapes and pages of pageSize events, and the token refresh:
// { "google": { "accessToken": "...", "refreshToken": "...", "pageSize": 250, "colors": { "1": "#ac725e" },
//   "calendars": [ { "id": "work", "summary": "Work", "description": "...", "colorId": "1",
//     "events": [ { "id": "e1", "summary": "Standup", "description": "...", "location": "Room 2",
//       "start": { "dateTime": "2026-12-14T09:00:00+00:00" }, "end": { "dateTime": "2026-12-14T09:15:00+00:00" } },
//       { "id": "e2", "summary": "Holiday", "start": { "date": "2026-12-15" }, "end": { "date": "2026-12-16" } } ] } ] } }
//
// Microsoft Graph ("graph"): the signed-in user's calendar view for startDateTime/endDateTime,
// with $orderby=start, in pages of $top or pageSize events, in Graph's own shape with their times in UTC:
// { "graph": { "accessToken": "...", "pageSize": 10, "events": [ { "id": "m1", "subject": "Planning", "isAllDay": false,
//   "start": { "dateTime": "2026-12-14T09:00:00", "timeZone": "UTC" }, "end": { "dateTime": "2026-12-14T10:00:00", "timeZone": "UTC" },
//   "location": { "displayName": "Room 1" }, "categories": [ "Blue" ] } ] } }
//
// Exchange Web Services ("ews"): FindItem with a calendar view of the mailbox that the basic
// credentials open, times in UTC:
// { "ews": { "username": "...", "password": "...", "items": [ { "id": "x1", "subject": "Review",
//   "location": "Room 3", "categories": [ "Red" ], "start": "2026-12-14T09:00:00Z", "end": "2026-12-14T10:00:00Z",
//   "isAllDayEvent": false } ] } }
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

var data = JsonNode.Parse(File.ReadAllText(Environment.GetEnvironmentVariable("CLOUD_DATA")
    ?? throw new InvalidOperationException("CLOUD_DATA names no data file.")));
var google = data["google"];
var graph = data["graph"];
var ews = data["ews"];

var app = WebApplication.Create(args);

bool Accepted(HttpRequest request, JsonNode service) =>
    service?["accessToken"] is JsonNode token && request.Headers.Authorization.ToString() == $"Bearer {token}";

IResult Refused(string message) => Results.Json(new JsonObject { ["error"] = new JsonObject { ["code"] = 401, ["message"] = message } }, statusCode: 401);

app.MapPost("/token", (HttpRequest request) =>
{
    var form = request.ReadFormAsync().Result;
    if (google?["refreshToken"] is JsonNode refresh && form["grant_type"] == "refresh_token" && form["refresh_token"] == refresh.ToString())
        return Results.Json(new JsonObject { ["access_token"] = google["accessToken"]?.ToString(), ["token_type"] = "Bearer", ["expires_in"] = 3600 });
    return Results.Json(new JsonObject { ["error"] = "invalid_grant" }, statusCode: 400);
});

app.MapGet("/calendar/v3/colors", (HttpRequest request) =>
{
    if (!Accepted(request, google))
        return Refused("Request had invalid authentication credentials.");
    var palette = new JsonObject();
    foreach (var (id, color) in google["colors"].AsObject())
        palette[id] = new JsonObject { ["background"] = color.ToString(), ["foreground"] = "#1d1d1d" };
    return Results.Json(new JsonObject { ["kind"] = "calendar#colors", ["calendar"] = palette, ["event"] = new JsonObject() });
});

app.MapGet("/calendar/v3/users/me/calendarList", (HttpRequest request) =>
{
    if (!Accepted(request, google))
        return Refused("Request had invalid authentication credentials.");
    var items = new JsonArray(google["calendars"].AsArray().Select(c => (JsonNode)new JsonObject
    {
        ["kind"] = "calendar#calendarListEntry",
        ["id"] = c["id"]?.ToString(),
        ["summary"] = c["summary"]?.ToString(),
        ["description"] = c["description"]?.ToString(),
        ["colorId"] = c["colorId"]?.ToString(),
        ["backgroundColor"] = google["colors"][c["colorId"].ToString()]?.ToString(),
    }).ToArray());
    return Results.Json(new JsonObject { ["kind"] = "calendar#calendarList", ["items"] = items });
});

app.MapGet("/calendar/v3/calendars/{calendarId}/events", (HttpRequest request, string calendarId) =>
{
    if (!Accepted(request, google))
        return Refused("Request had invalid authentication credentials.");
    var calendar = google["calendars"].AsArray().FirstOrDefault(c => c["id"]?.ToString() == calendarId);
    if (calendar == null)
        return Results.Json(new JsonObject { ["error"] = new JsonObject { ["code"] = 404, ["message"] = "Not Found" } }, statusCode: 404);
    var timeMin = DateTimeOffset.Parse(request.Query["timeMin"].ToString());
    var timeMax = DateTimeOffset.Parse(request.Query["timeMax"].ToString());
    // An event is in the period when it overlaps it; a date without a time is that day's local midnight.
    static DateTimeOffset Time(JsonNode time) => time["dateTime"] is JsonNode dateTime
        ? DateTimeOffset.Parse(dateTime.ToString())
        : new DateTimeOffset(DateTime.Parse(time["date"].ToString()));
    var events = (calendar["events"]?.AsArray() ?? new JsonArray())
        .Where(e => Time(e["start"]) < timeMax && Time(e["end"]) > timeMin).ToArray();
    // The events come a page at a time, pageSize of them (250 unless the data says otherwise);
    // nextPageToken, the index the next page starts at, is there while more follow.
    var pageSize = (int?)google["pageSize"] ?? 250;
    int.TryParse(request.Query["pageToken"], out var first);
    var page = new JsonObject { ["kind"] = "calendar#events",
        ["items"] = new JsonArray(events.Skip(first).Take(pageSize).Select(e => e.DeepClone()).ToArray()) };
    if (first + pageSize < events.Length)
        page["nextPageToken"] = (first + pageSize).ToString();
    return Results.Json(page);
});

app.MapGet("/v1.0/me/calendarview", (HttpRequest request) =>
{
    if (!Accepted(request, graph))
        return Results.Json(new JsonObject { ["error"] = new JsonObject { ["code"] = "InvalidAuthenticationToken", ["message"] = "Access token validation failure." } }, statusCode: 401);
    // Query names are matched in any letter case; a time without an offset is UTC, as are the
    // data's times. An offset's "+" comes unencoded and reads as a space.
    DateTime Bound(string name) => DateTime.Parse(request.Query[name].ToString().Replace(' ', '+'), null,
        System.Globalization.DateTimeStyles.AdjustToUniversal | System.Globalization.DateTimeStyles.AssumeUniversal);
    var start = Bound("startDateTime");
    var end = Bound("endDateTime");
    static DateTime Utc(JsonNode time) => DateTime.Parse(time["dateTime"].ToString());
    var events = (graph["events"]?.AsArray() ?? new JsonArray()).Where(e => Utc(e["start"]) < end && Utc(e["end"]) > start);
    if (request.Query["$orderby"] == "start")
        events = events.OrderBy(e => Utc(e["start"]));
    // The events come a page at a time, $top of them, else pageSize (10 unless the data says
    // otherwise); "@odata.nextLink", the same request from the next page on, is there while more follow.
    var inView = events.ToArray();
    var size = int.TryParse(request.Query["$top"], out var top) ? top : (int?)graph["pageSize"] ?? 10;
    int.TryParse(request.Query["$skip"], out var skip);
    var page = new JsonObject { ["value"] = new JsonArray(inView.Skip(skip).Take(size).Select(e => e.DeepClone()).ToArray()) };
    if (skip + size < inView.Length)
        page["@odata.nextLink"] = $"https://{request.Host}{request.Path}?" + string.Join("&", request.Query.Where(q => q.Key != "$skip")
            .Select(q => $"{q.Key}={Uri.EscapeDataString(q.Value.ToString())}").Append($"$skip={skip + size}"));
    return Results.Json(page);
});

XNamespace soap = "http://schemas.xmlsoap.org/soap/envelope/";
XNamespace messages = "http://schemas.microsoft.com/exchange/services/2006/messages";
XNamespace types = "http://schemas.microsoft.com/exchange/services/2006/types";

app.MapPost("/EWS/Exchange.asmx", async (HttpContext context) =>
{
    var expected = $"Basic {Convert.ToBase64String(Encoding.UTF8.GetBytes($"{ews?["username"]}:{ews?["password"]}"))}";
    if (ews == null || context.Request.Headers.Authorization.ToString() != expected)
    {
        context.Response.Headers.WWWAuthenticate = "Basic realm=\"EWS\"";
        return Results.StatusCode(401);
    }
    var request = await XDocument.LoadAsync(context.Request.Body, LoadOptions.None, context.RequestAborted);
    var view = request.Descendants(messages + "FindItem").Elements(messages + "CalendarView").FirstOrDefault();
    if (view == null)
        return FindItemResponse(new XAttribute("ResponseClass", "Error"), new XElement(messages + "MessageText", "Only a calendar view is supported here."),
            new XElement(messages + "ResponseCode", "ErrorInvalidRequest"));
    // A time without an offset is UTC, as are the data's times.
    static DateTime Utc(string time) => DateTime.Parse(time, null, System.Globalization.DateTimeStyles.AdjustToUniversal | System.Globalization.DateTimeStyles.AssumeUniversal);
    var start = Utc((string)view.Attribute("StartDate"));
    var end = Utc((string)view.Attribute("EndDate"));
    if (end < start)
        return FindItemResponse(new XAttribute("ResponseClass", "Error"),
            new XElement(messages + "MessageText", "EndDate is earlier than StartDate"),
            new XElement(messages + "ResponseCode", "ErrorCalendarEndDateIsEarlierThanStartDate"));
    var inView = (ews["items"]?.AsArray() ?? new JsonArray())
        .Where(i => Utc(i["start"].ToString()) < end && Utc(i["end"].ToString()) > start)
        .OrderBy(i => Utc(i["start"].ToString()))
        .Take((int?)view.Attribute("MaxEntriesReturned") ?? int.MaxValue)
        .Select(i => new XElement(types + "CalendarItem",
            new XElement(types + "ItemId", new XAttribute("Id", i["id"].ToString())),
            new XElement(types + "Subject", i["subject"]?.ToString()),
            i["categories"] is JsonArray categories && categories.Count > 0
                ? new XElement(types + "Categories", categories.Select(c => new XElement(types + "String", c.ToString())))
                : null,
            new XElement(types + "Start", Utc(i["start"].ToString()).ToString("yyyy-MM-ddTHH:mm:ssZ")),
            new XElement(types + "End", Utc(i["end"].ToString()).ToString("yyyy-MM-ddTHH:mm:ssZ")),
            new XElement(types + "IsAllDayEvent", (bool?)i["isAllDayEvent"] == true ? "true" : "false"),
            i["location"] == null ? null : new XElement(types + "Location", i["location"].ToString())))
        .ToArray();
    return FindItemResponse(new XAttribute("ResponseClass", "Success"), new XElement(messages + "ResponseCode", "NoError"),
        new XElement(messages + "RootFolder", new XAttribute("TotalItemsInView", inView.Length), new XAttribute("IncludesLastItemInRange", "true"),
            new XElement(types + "Items", inView)));
});

IResult FindItemResponse(params object[] message) => Results.Text(new XDocument(new XElement(soap + "Envelope",
    new XAttribute(XNamespace.Xmlns + "s", soap), new XAttribute(XNamespace.Xmlns + "m", messages), new XAttribute(XNamespace.Xmlns + "t", types),
    new XElement(soap + "Body", new XElement(messages + "FindItemResponse",
        new XElement(messages + "ResponseMessages", new XElement(messages + "FindItemResponseMessage", message)))))).ToString(), "text/xml; charset=utf-8");

app.Run();
