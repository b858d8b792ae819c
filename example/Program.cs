// The host's part: loads the plug-ins as the host does, prints what each registered, then runs
// one command on the input given on the command line.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using System.Threading;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared.DayStartShift;
using Finkit.ManicTime.Shared.Plugins;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using Plugins.CustomTitle;

// The applications that COM would find running (stand-ins, see the README).
Assembly.Load("Outlook");

// Each plug-in's content folder is under ./content, where the plug-ins keep what they store.
var host = new PluginHost { ContentRoot = Path.GetFullPath("content") };
var assemblies = Directory.GetFiles(AppContext.BaseDirectory, "*Plugins.*.dll").Select(Assembly.LoadFrom);
host.Load(assemblies, (plugin, what) => Console.WriteLine($"{plugin.FullName} registered {what}"));

try
{
    switch (args.FirstOrDefault())
    {
        case "document" when args.Length >= 2:
            var application = new ApplicationInfo { ProcessName = args[1], WindowTitle = args.Length > 2 ? args[2] : "" };
            foreach (var retriever in host.Container.GetAllInstances<IDocumentRetreiver>())
            {
                string answer;
                try
                {
                    var document = retriever.GetDocument(application);
                    answer = document == null ? "null" : $"{document.DocumentType} | {document.DocumentGroupName} | {document.DocumentName}";
                }
                catch (Exception e)
                {
                    answer = $"error {e.GetType().Name}: {e.Message}";
                }
                Console.WriteLine($"{retriever.GetType().Name}: {answer}");
            }
            break;
        case "dayview" when args.Length == 4:
        {
            var timeline = ReadTimeline(args[1]);
            var loaded = new ManualResetEventSlim();
            host.Registries.DayViewLoaders[timeline.TimelineType.TypeName].BeginLoad(new Dictionary<Timeline, object> { [timeline] = null },
                DateTime.Parse(args[2]), DateTime.Parse(args[3]), (results, error) =>
                {
                    foreach (var result in results.Values)
                        Print(result?.Activities ?? Array.Empty<Activity>());
                    if (error != null)
                        Console.WriteLine($"error {error.GetType().Name}: {error.Message}");
                    loaded.Set();
                });
            loaded.Wait();
            break;
        }
        case "search" when args.Length == 4:
        {
            var timeline = ReadTimeline(args[1]);
            Print(host.Registries.ActivityFetchers[timeline.TimelineType.TypeName].Enumerate(timeline,
                DateTimeHelper.FromUnshiftedDateTime(DateTime.Parse(args[2])), DateTimeHelper.FromUnshiftedDateTime(DateTime.Parse(args[3])), null, false));
            break;
        }
        case "watch" when args.Length == 2:
            var watcher = new CustomTitleFileWatcher(Path.GetFullPath(args[1]));
            watcher.Changed += (sender, e) => Console.WriteLine($"{DateTime.Now:HH:mm:ss.fff} changed: {args[1]}");
            watcher.Start();
            Console.WriteLine($"watching {Path.GetFullPath(args[1])}; Ctrl+C stops");
            Thread.Sleep(Timeout.Infinite);
            break;
        default:
            Console.Error.WriteLine("usage: document <process name> [window title] | dayview <timeline.json> <from> <to> | search <timeline.json> <first day> <last day> | watch <file>");
            return 2;
    }
}
catch (Exception e)
{
    Console.WriteLine($"error {e.GetType().Name}: {e.Message}");
    return 1;
}
return 0;

// A timeline file: { "TimelineType": "...", "TimelineKey": "...", "Properties": { ... } }.
Timeline ReadTimeline(string path)
{
    var file = JsonDocument.Parse(File.ReadAllText(path)).RootElement;
    var timeline = host.Registries.Create(file.GetProperty("TimelineType").GetString(), "");
    if (file.TryGetProperty("TimelineKey", out var key))
        timeline.TimelineKey = key.GetString();
    if (file.TryGetProperty("Properties", out var properties))
        foreach (var property in properties.EnumerateObject())
            timeline.Properties[property.Name] = property.Value.Clone();
    return timeline;
}

// One line an activity; its group is numbered in order of appearance, so that groups of one name can be told apart.
static void Print(IEnumerable<Activity> activities)
{
    var groups = new List<object>();
    foreach (var activity in activities)
    {
        if (!groups.Contains(activity.Group))
            groups.Add(activity.Group);
        Console.WriteLine($"{activity.StartTime:yyyy-MM-dd HH:mm} - {activity.EndTime:yyyy-MM-dd HH:mm} | #{groups.IndexOf(activity.Group) + 1} {activity.Group?.DisplayName ?? activity.Group?.ResolvedName} | "
            + $"{activity.DisplayName ?? activity.Description} | {(activity.IsActive ? "active" : "inactive")}");
    }
}
