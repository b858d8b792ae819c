using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Finkit.ManicTime.Client.Views.DayView;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared.Plugins;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>Loads every plug-in of the output folder as the host does.</summary>
    public static class Host
    {
        public static PluginHost Load(string contentRoot = null)
        {
            // The applications that COM would find running.
            Assembly.Load("Outlook");
            var host = new PluginHost();
            host.ContentRoot = contentRoot ?? host.ContentRoot;
            host.Load(Directory.GetFiles(AppContext.BaseDirectory, "*Plugins.*.dll").Select(Assembly.LoadFrom));
            return host;
        }

        public static T Retriever<T>() => Load().Container.GetAllInstances<ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking.IDocumentRetreiver>().OfType<T>().Single();

        public static string Data(string name) => Path.Combine(AppContext.BaseDirectory, "data", name);

        /// <summary>A timeline made by the registered factory, holding the given properties.</summary>
        public static Timeline Timeline(this PluginHost host, string typeName, params (string Name, object Value)[] properties)
        {
            var timeline = host.Registries.Create(typeName, "");
            foreach (var (name, value) in properties)
                timeline.Properties[name] = value;
            return timeline;
        }

        /// <summary>Every callback of the registered day view loader, once each timeline has had its answer.</summary>
        public static List<(Dictionary<Timeline, DayViewLoadResult> Results, Exception Error)> DayView(this PluginHost host, string typeName,
            DateTime from, DateTime to, params Timeline[] timelines)
        {
            var callbacks = new List<(Dictionary<Timeline, DayViewLoadResult>, Exception)>();
            var answered = new CountdownEvent(timelines.Length);
            host.Registries.DayViewLoaders[typeName].BeginLoad(timelines.ToDictionary(t => t, t => (object)null), from, to, (results, error) =>
            {
                lock (callbacks)
                    callbacks.Add((results, error));
                answered.Signal(results.Count);
            });
            Assert.True(answered.Wait(TimeSpan.FromSeconds(30)));
            return callbacks;
        }

        /// <summary>What the code under test writes to the error log while <paramref name="action"/> runs.</summary>
        public static string ErrorLog(Action action)
        {
            var log = new StringWriter();
            var saved = Console.Error;
            Console.SetError(log);
            try { action(); } finally { Console.SetError(saved); }
            return log.ToString();
        }
    }
}
