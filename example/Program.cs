// The host's part: loads the plug-ins as the host does, prints what each registered, then runs
// one command on the input given on the command line.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Finkit.ManicTime.Shared.Plugins;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using Plugins.CustomTitle;

var host = new PluginHost();
var assemblies = Directory.GetFiles(AppContext.BaseDirectory, "*Plugins.*.dll").Select(Assembly.LoadFrom);
host.Load(assemblies, (plugin, what) => Console.WriteLine($"{plugin.FullName} registered {what}"));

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
    case "watch" when args.Length == 2:
        var watcher = new CustomTitleFileWatcher(Path.GetFullPath(args[1]));
        watcher.Changed += (sender, e) => Console.WriteLine($"{DateTime.Now:HH:mm:ss.fff} changed: {args[1]}");
        watcher.Start();
        Console.WriteLine($"watching {Path.GetFullPath(args[1])}; Ctrl+C stops");
        Thread.Sleep(Timeout.Infinite);
        break;
    default:
        Console.Error.WriteLine("usage: document <process name> [window title] | watch <file>");
        return 2;
}
return 0;
