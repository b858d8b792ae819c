// Stand-in for a running Outlook: the members of its object model that the calendar importer
// calls, over calendars read from the JSON file that OUTLOOK_DATA names. The file's top object
// is the default calendar folder; each folder holds "appointments" and sub-"folders":
// { "name": "Calendar", "entryId": "cal", "appointments": [ { "entryId": "a1", "subject": "Standup",
//   "location": "Room 2", "categories": "Team", "start": "2026-12-14T09:00", "end": "2026-12-14T09:15",
//   "allDayEvent": false } ], "folders": [ ... ] }
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.Json;
using System.Text.RegularExpressions;

namespace Outlook
{
    [ProgId("Outlook.Application")]
    public class Application
    {
        private readonly MAPIFolder _defaultCalendar;

        public Application()
        {
            var path = Environment.GetEnvironmentVariable("OUTLOOK_DATA")
                ?? throw new InvalidOperationException("OUTLOOK_DATA names no Outlook data file.");
            _defaultCalendar = JsonSerializer.Deserialize<MAPIFolder>(File.ReadAllText(path), new JsonSerializerOptions { PropertyNameCaseInsensitive = true });
        }

        public NameSpace GetNamespace(string type) => new NameSpace(_defaultCalendar);
    }

    public class NameSpace
    {
        private const int OlFolderCalendar = 9;
        private readonly MAPIFolder _defaultCalendar;

        public NameSpace(MAPIFolder defaultCalendar)
        {
            _defaultCalendar = defaultCalendar;
        }

        public MAPIFolder GetDefaultFolder(int folderType) =>
            folderType == OlFolderCalendar ? _defaultCalendar : throw new COMException("The attempted operation failed. An object could not be found.");

        public MAPIFolder GetFolderFromID(string entryId) =>
            _defaultCalendar.WithSubFolders().FirstOrDefault(f => f.EntryID == entryId)
            ?? throw new COMException($"The attempted operation failed. An object could not be found: {entryId}.");
    }

    public class MAPIFolder
    {
        public string Name { get; set; }

        public string EntryID { get; set; }

        public List<AppointmentItem> Appointments { get; set; } = new List<AppointmentItem>();

        [System.Text.Json.Serialization.JsonPropertyName("folders")]
        public List<MAPIFolder> SubFolders { get; set; } = new List<MAPIFolder>();

        [System.Text.Json.Serialization.JsonIgnore]
        public Folders Folders => new Folders(SubFolders);

        [System.Text.Json.Serialization.JsonIgnore]
        public Items Items => new Items(Appointments);

        internal IEnumerable<MAPIFolder> WithSubFolders() => new[] { this }.Concat(SubFolders.SelectMany(f => f.WithSubFolders()));
    }

    public class Folders
    {
        private readonly List<MAPIFolder> _folders;

        public Folders(List<MAPIFolder> folders)
        {
            _folders = folders;
        }

        public int Count => _folders.Count;

        /// <summary>Indexed from 1, as Outlook's collections are.</summary>
        public MAPIFolder Item(int index) => _folders[index - 1];
    }

    public class Items
    {
        private static readonly Regex Period = new Regex(@"^\[Start\] < '(?<to>[^']+)' AND \[End\] > '(?<from>[^']+)'$");
        private List<AppointmentItem> _items;
        private int _next;

        public Items(IEnumerable<AppointmentItem> items)
        {
            _items = items.ToList();
        }

        public bool IncludeRecurrences { get; set; }

        public void Sort(string property)
        {
            if (property != "[Start]")
                throw new COMException($"Sorting by {property} is not supported here.");
            _items = _items.OrderBy(i => i.Start).ToList();
        }

        /// <summary>The items that the filter keeps; the period filter "[Start] &lt; 'to' AND [End] &gt; 'from'" is the one understood.</summary>
        public Items Restrict(string filter)
        {
            var match = Period.Match(filter);
            if (!match.Success)
                throw new COMException($"Cannot parse condition: {filter}");
            var to = DateTime.Parse(match.Groups["to"].Value, CultureInfo.InvariantCulture);
            var from = DateTime.Parse(match.Groups["from"].Value, CultureInfo.InvariantCulture);
            return new Items(_items.Where(i => i.Start < to && i.End > from));
        }

        public AppointmentItem GetFirst()
        {
            _next = 0;
            return GetNext();
        }

        public AppointmentItem GetNext() => _next < _items.Count ? _items[_next++] : null;
    }

    public class AppointmentItem
    {
        public string EntryID { get; set; }

        public string Subject { get; set; }

        public string Location { get; set; }

        public string Categories { get; set; }

        public DateTime Start { get; set; }

        public DateTime End { get; set; }

        public bool AllDayEvent { get; set; }
    }
}
